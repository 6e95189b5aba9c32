// Stand-in for WSE 3 (Microsoft.Web.Services3) SOAP receivers: a registered SoapService answers
// SOAP 1.1 requests on its endpoint's http://localhost address through HttpListener.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Web.Services3.Addressing;

namespace Microsoft.Web.Services3.Addressing {
    public class EndpointReference {
        public EndpointReference(Uri address) {
            Address = address;
        }

        public Uri Address { get; private set; }
    }
}

namespace Microsoft.Web.Services3.Messaging {
    /// <summary>
    /// This stub's SoapService has no members. In WSE 3 it derives from SoapReceiver and dispatches
    /// messages itself. Here, SoapReceivers.Answer does the dispatch instead, picking the method
    /// whose SoapMethodAttribute matches the SOAPAction header or the body element's name.
    /// </summary>
    public class SoapService {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SoapMethodAttribute : Attribute {
        public SoapMethodAttribute(string action) {
            Action = action;
        }

        public string Action { get; private set; }
    }

    public static class SoapReceivers {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// Listens on the endpoint's address; each request is answered by a new instance of the
        /// service type, on the thread that registered it.
        /// </summary>
        public static void Add(EndpointReference endpoint, Type type) {
            var listener = new HttpListener();
            var prefix = endpoint.Address.GetLeftPart(UriPartial.Path);
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            listener.Start();
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            var thread = new Thread(() => {
                while (true) {
                    var request = listener.GetContext();
                    context.Send(_ => Answer(request, type), null);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Answer(HttpListenerContext request, Type type) {
            XElement body;
            int status = 200;
            try {
                string text;
                using (var reader = new StreamReader(request.Request.InputStream, Encoding.UTF8)) {
                    text = reader.ReadToEnd();
                }
                var call = XDocument.Parse(text).Root.Element(Soap + "Body").Elements().First();
                var action = (request.Request.Headers["SOAPAction"] ?? "").Trim('"');
                var method = type.GetMethods().FirstOrDefault(m => m.GetCustomAttributes(typeof(SoapMethodAttribute), false)
                    .Cast<SoapMethodAttribute>().Any(a => action == a.Action || action.EndsWith("/" + a.Action) || call.Name.LocalName == a.Action));
                if (method == null) {
                    throw new Exception("No method answers '" + call.Name.LocalName + "'.");
                }
                var args = call.Elements().Select(e => (object)e.Value).Take(method.GetParameters().Length).ToArray();
                object result;
                try {
                    result = method.Invoke(Activator.CreateInstance(type, true), args);
                } catch (TargetInvocationException e) {
                    throw e.InnerException;
                }
                var strings = result as string[] ?? new[] { (string)result };
                body = new XElement(call.Name.Namespace + (call.Name.LocalName + "Response"),
                    strings.Select(s => new XElement(call.Name.Namespace + "string", s)));
            } catch (Exception e) {
                status = 500;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString());
            request.Response.StatusCode = status;
            request.Response.ContentType = "text/xml; charset=utf-8";
            request.Response.OutputStream.Write(bytes, 0, bytes.Length);
            request.Response.Close();
        }
    }
}
