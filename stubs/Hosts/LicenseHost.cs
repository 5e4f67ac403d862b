/*
 * Stand-in for the licence server, under http://127.0.0.1:<port>/license/ (any path, e.g.
 * license/LicenseService.asmx): the SOAP 1.1 service of src/LicService/LicenseService.cs
 * (namespace http://tempuri.org/, document/literal wrapped). It always refuses: no licence types for
 * any activation code, no licence, no existing licence, no OEM code. No key is made.
 */
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Hosts
{
    internal class LicenseHost
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        public void Handle(HttpListenerContext context)
        {
            var envelope = XDocument.Parse(HostServer.ReadText(context.Request)).Root;
            var operation = envelope.Element(Soap + "Body")?.Elements().FirstOrDefault()?.Name.LocalName;

            XElement result;
            switch (operation)
            {
                case "GetExistedLicense":
                case "GetLicense":
                case "GetLicenseForOEM":
                    // Нет результата - null: лицензии нет.
                    result = new XElement(Tempuri + (operation + "Response"));
                    break;
                case "GetAvaibleLicenses":
                    result = new XElement(Tempuri + (operation + "Response"), new XElement(Tempuri + (operation + "Result")));
                    break;
                case "IsOEMActivationCode":
                    result = new XElement(Tempuri + (operation + "Response"), new XElement(Tempuri + (operation + "Result"), false));
                    break;
                default:
                    var fault = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Неизвестная операция: " + operation));
                    Reply(context, 500, fault);
                    return;
            }

            Reply(context, 200, result);
        }

        private static void Reply(HttpListenerContext context, int status, XElement body)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            HostServer.Reply(context, status, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope);
        }
    }
}
