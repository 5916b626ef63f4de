// Stands in for the engine's dynamic SOAP client (DynamicProxy/DynamicWebMethod): calls a method by name at any URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace LogicBase.Core
{
    /// <summary>A web method's name and its parameters, in call order.</summary>
    public class DynamicWebMethod
    {
        internal readonly List<string> Parameters = new List<string>();

        public DynamicWebMethod(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void AddParameter(string name, Type type)
        {
            Parameters.Add(name);
        }
    }

    /// <summary>Calls added web methods at a URL as SOAP 1.1 document/literal requests; a SOAP fault is thrown.</summary>
    public class DynamicProxy
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly Dictionary<string, DynamicWebMethod> methods = new Dictionary<string, DynamicWebMethod>();
        private readonly string url;

        public DynamicProxy(string url)
        {
            this.url = url;
            Namespace = "http://tempuri.org/";
            Timeout = 100000;
        }

        public string Namespace { get; set; }
        public int Timeout { get; set; }

        public void AddMethod(DynamicWebMethod method)
        {
            methods[method.Name] = method;
        }

        /// <summary>Sends the values in the order the parameters were added; returns the result element's text (null if none).</summary>
        public object InvokeMethod(string name, params object[] values)
        {
            DynamicWebMethod method;
            if (name == null || !methods.TryGetValue(name, out method))
            {
                throw new ArgumentException("Method " + name + " was not added to the proxy.");
            }
            var body = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement(name, Namespace);
                for (int i = 0; i < method.Parameters.Count && i < values.Length; i++)
                {
                    if (values[i] != null)
                    {
                        w.WriteElementString(method.Parameters[i], Namespace, Convert.ToString(values[i], CultureInfo.InvariantCulture));
                    }
                }
                w.WriteEndDocument();
            }
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + Namespace.TrimEnd('/') + "/" + name + "\"";
            request.Timeout = Timeout;
            byte[] bytes = body.ToArray();
            request.ContentLength = bytes.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            var answer = new XmlDocument();
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    answer.Load(response.GetResponseStream());
                }
            }
            catch (WebException e)
            {
                if (e.Response == null || !(e.Response.ContentType ?? "").Contains("xml"))
                {
                    throw;
                }
                answer.Load(e.Response.GetResponseStream());
            }
            var ns = new XmlNamespaceManager(answer.NameTable);
            ns.AddNamespace("soap", SoapNs);
            XmlNode fault = answer.SelectSingleNode("/soap:Envelope/soap:Body/soap:Fault", ns);
            if (fault != null)
            {
                XmlNode text = fault.SelectSingleNode("faultstring");
                throw new Exception(text != null ? text.InnerText : fault.InnerText);
            }
            XmlNode result = answer.SelectSingleNode("/soap:Envelope/soap:Body/*/*", ns);
            return result == null ? null : result.InnerText;
        }
    }
}
