// Stands in for an outside system's SOAP callback endpoint (/SD.Callback/Callback.asmx): accepts any method with string parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Servers.Soap;

namespace Servers.ServiceDesk
{
    public class CallbackServer
    {
        public const string ServicePath = "/SD.Callback/Callback.asmx";
        public const string Namespace = "http://tempuri.org/";

        /// <summary>Every call received: the method name and its parameters by name.</summary>
        public readonly List<KeyValuePair<string, Dictionary<string, string>>> Calls = new List<KeyValuePair<string, Dictionary<string, string>>>();

        [SoapOperation("*", Raw = true)]
        public XmlElement Receive(XmlElement request)
        {
            var parameters = new Dictionary<string, string>();
            foreach (XmlElement parameter in request.ChildNodes.OfType<XmlElement>())
            {
                if (parameter.ChildNodes.OfType<XmlElement>().Any())
                {
                    throw new ArgumentException("Parameter " + parameter.LocalName + " is not a string.");
                }
                parameters[parameter.LocalName] = parameter.InnerText;
            }
            lock (Calls)
            {
                Calls.Add(new KeyValuePair<string, Dictionary<string, string>>(request.LocalName, parameters));
            }
            Console.WriteLine("callback " + request.LocalName + "(" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray()) + ")");
            return request.OwnerDocument.CreateElement(request.LocalName + "Response", request.NamespaceURI);
        }
    }
}
