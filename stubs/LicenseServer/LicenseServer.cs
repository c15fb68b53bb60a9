// Stand-in for the licence server, which is not ours and can't be had here.
// It always refuses: every licence request is answered "not licensed". Nothing makes it grant.
// It speaks just enough SOAP 1.1 (WCF BasicHttpBinding) for ILicenseService.IsLicensed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Rendario.Applications.Licensing.Stubs {
    public static class LicenseServer {
        static readonly XNamespace Soap     = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri  = "http://tempuri.org/";
        static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Licensing";

        public static void Main(string[] args) {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8075;
            Start(port);
            Console.WriteLine("Stand-in licence server (always refuses) at http://localhost:{0}/LicenseService", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on the given port and answers requests in the background.
        /// </summary>
        public static void Start(int port) {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/LicenseService/", port));
            listener.Start();
            new Thread(() => {
                while (true) {
                    Answer(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context) {
            using (context.Response) {
                XElement request;
                using (var reader = new StreamReader(context.Request.InputStream)) {
                    request = XDocument.Parse(reader.ReadToEnd()).Descendants(Tempuri + "IsLicensed").FirstOrDefault();
                }
                Console.WriteLine("{0}, {1}, {2}: refused", (string)request.Element(Tempuri + "productId"), (string)request.Element(Tempuri + "applicationName"), (string)request.Element(Tempuri + "machineName"));

                var response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName),
                    new XElement(Soap + "Body",
                        new XElement(Tempuri + "IsLicensedResponse",
                            new XElement(Tempuri + "IsLicensedResult", new XAttribute(XNamespace.Xmlns + "a", Contract.NamespaceName),
                                new XElement(Contract + "IsLicensed", false),
                                new XElement(Contract + "VerificationCode", "")),
                            request.Element(Tempuri + "memento")))));
                var body = Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
