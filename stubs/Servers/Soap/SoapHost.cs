// Stands in for the web server (ASP.NET .asmx hosting) of the outside SOAP services: one SOAP 1.1 document/literal dispatcher on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Servers.Soap
{
    // Gives an operation a wire name other than the method name. Raw: the method takes the request wrapper
    // element (XmlElement) and returns the XmlElement written as the whole response body content. A raw operation
    // named "*" answers every operation name the service has no method for.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SoapOperationAttribute : Attribute
    {
        public SoapOperationAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool Raw { get; set; }
    }

    // A service is a plain class: its public methods are operations (wrapped document/literal), parameters and
    // the result ("<Op>Result", ref/out parameters after it) are mapped as a generated client proxy maps them;
    // XmlSerializer attributes on parameters and the return value are honoured.
    public sealed class SoapHost : IDisposable
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Dictionary<string, Operation>> services = new Dictionary<string, Dictionary<string, Operation>>(StringComparer.OrdinalIgnoreCase);
        Thread loop;

        sealed class Operation
        {
            public object Target;
            public MethodInfo Method;
            public bool Raw;
            public XmlSerializer Request, Response;
        }

        public SoapHost(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public int Port { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public ICollection<string> Paths
        {
            get { return services.Keys; }
        }

        public void Register(string path, object service, string xmlNamespace)
        {
            var importer = new XmlReflectionImporter(xmlNamespace);
            importer.IncludeTypes(service.GetType());
            var ops = new Dictionary<string, Operation>();
            foreach (MethodInfo m in service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                // Every public instance method becomes an operation unless it comes from object,
                // is an accessor or is named Dispose, whether or not it has [WebMethod]. ASP.NET
                // exposes only methods marked [WebMethod].
                if (m.DeclaringType == typeof(object) || m.IsSpecialName || m.Name == "Dispose")
                {
                    continue;
                }
                var attr = (SoapOperationAttribute)Attribute.GetCustomAttribute(m, typeof(SoapOperationAttribute));
                string name = attr != null ? attr.Name : m.Name;
                var op = new Operation { Target = service, Method = m, Raw = attr != null && attr.Raw };
                if (!op.Raw)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    var inputs = ps.Where(p => !p.IsOut).Select(p => Member(p.Name, p.ParameterType, p)).ToArray();
                    var outputs = ps.Where(p => p.ParameterType.IsByRef).Select(p => Member(p.Name, p.ParameterType, p)).ToList();
                    if (m.ReturnType != typeof(void))
                    {
                        outputs.Insert(0, Member(name + "Result", m.ReturnType, m.ReturnParameter));
                    }
                    var maps = new XmlMapping[] {
                        importer.ImportMembersMapping(name, xmlNamespace, inputs, true),
                        importer.ImportMembersMapping(name + "Response", xmlNamespace, outputs.ToArray(), true) };
                    maps[0].SetKey(path + ":" + name + ":Request");
                    maps[1].SetKey(path + ":" + name + ":Response");
                    XmlSerializer[] s = XmlSerializer.FromMappings(maps);
                    op.Request = s[0];
                    op.Response = s[1];
                }
                ops.Add(name, op);
            }
            lock (services)
            {
                services[path] = ops;
            }
        }

        static XmlReflectionMember Member(string name, Type type, ICustomAttributeProvider attributes)
        {
            return new XmlReflectionMember { MemberName = name, MemberType = type.IsByRef ? type.GetElementType() : type, XmlAttributes = new XmlAttributes(attributes) };
        }

        public void Start()
        {
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "SoapHost " + Port };
            loop.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                Dictionary<string, Operation> ops;
                lock (services)
                {
                    services.TryGetValue(context.Request.Url.AbsolutePath, out ops);
                }
                // Any method other than POST gets 405, and an unknown path gets 404. ASP.NET
                // answers a GET on an .asmx with its help page, or with the service description
                // for ?wsdl.
                if (ops == null || context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = ops == null ? 404 : 405;
                    response.Close();
                    return;
                }
                byte[] answer;
                try
                {
                    answer = Envelope(w => Dispatch(ops, context.Request, w));
                    response.StatusCode = 200;
                }
                catch (Exception e)
                {
                    // Every failure, including an unreadable or unknown request, gives faultcode
                    // soap:Server and the innermost exception's bare message with no detail
                    // element. ASP.NET gives soap:Client for requests it cannot read and prefixes
                    // server errors with its own text.
                    while (e is TargetInvocationException && e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    answer = Envelope(w =>
                    {
                        w.WriteStartElement("soap", "Fault", SoapNs);
                        w.WriteElementString("faultcode", "soap:Server");
                        w.WriteElementString("faultstring", e.Message);
                        w.WriteEndElement();
                    });
                    response.StatusCode = 500;
                }
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        static void Dispatch(Dictionary<string, Operation> ops, HttpListenerRequest request, XmlWriter writer)
        {
            var doc = new XmlDocument();
            doc.Load(request.InputStream);
            // The operation is chosen by the local name of the body's first element, whatever its
            // namespace and whatever the SOAPAction header says. ASP.NET routes by SOAPAction by
            // default.
            XmlElement body = doc.DocumentElement == null ? null : doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body" && e.NamespaceURI == SoapNs);
            XmlElement wrapper = body == null ? null : body.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            Operation op;
            if (wrapper == null || !ops.TryGetValue(wrapper.LocalName, out op) && !ops.TryGetValue("*", out op))
            {
                throw new InvalidOperationException(wrapper == null ? "No operation in the request body." : "Unknown operation " + wrapper.LocalName);
            }
            if (op.Raw)
            {
                ((XmlElement)op.Method.Invoke(op.Target, new object[] { wrapper })).WriteTo(writer);
                return;
            }
            ParameterInfo[] ps = op.Method.GetParameters();
            object[] inputs = (object[])op.Request.Deserialize(new XmlNodeReader(wrapper));
            object[] args = new object[ps.Length];
            for (int i = 0, k = 0; i < ps.Length; i++)
            {
                args[i] = ps[i].IsOut ? null : k < inputs.Length ? inputs[k++] : null;
            }
            object result = op.Method.Invoke(op.Target, args);
            var outputs = new List<object>();
            if (op.Method.ReturnType != typeof(void))
            {
                outputs.Add(result);
            }
            outputs.AddRange(ps.Where(p => p.ParameterType.IsByRef).Select(p => args[p.Position]));
            op.Response.Serialize(writer, outputs.ToArray());
        }

        static byte[] Envelope(Action<XmlWriter> writeBody)
        {
            var stream = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("soap", "Body", SoapNs);
                writeBody(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return stream.ToArray();
        }
    }
}
