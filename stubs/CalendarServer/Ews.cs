// Stand-in for Exchange Web Services' FindItem over SOAP 1.1: the default calendar's items that overlap the
// requested calendar view, at most MaxEntriesReturned, for the user and password of the calendar data file.
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CalendarServer
{
    internal static class Ews
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

        public static async Task<IResult> FindItem(HttpRequest request, CalendarData data)
        {
            if (!IsAuthorized(request.Headers.Authorization.ToString(), data))
            {
                request.HttpContext.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
                return Results.StatusCode(401);
            }

            var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
            var view = envelope.Descendants(Messages + "FindItem").Elements(Messages + "CalendarView").Single();
            var max = (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue;
            var inView = data.InView(data.Calendars.Where(c => c.IsDefault).SelectMany(c => c.Items),
                CalendarData.ParseTime((string)view.Attribute("StartDate")!), CalendarData.ParseTime((string)view.Attribute("EndDate")!)).ToList();
            var items = inView.Take(max).Select(i => new XElement(Types + "CalendarItem",
                new XElement(Types + "ItemId", new XAttribute("Id", i.Id)),
                new XElement(Types + "Subject", i.Subject),
                i.Categories == null ? null : new XElement(Types + "Categories", i.Categories.Select(c => new XElement(Types + "String", c))),
                new XElement(Types + "Start", Utc(data.ToOffset(i.Start, i))),
                new XElement(Types + "End", Utc(data.ToOffset(i.End, i))),
                new XElement(Types + "IsAllDayEvent", i.IsAllDay ? "true" : "false"),
                i.Location == null ? null : new XElement(Types + "Location", i.Location)));

            var response = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body",
                    new XElement(Messages + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", Messages), new XAttribute(XNamespace.Xmlns + "t", Types),
                        new XElement(Messages + "ResponseMessages",
                            new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                                new XElement(Messages + "ResponseCode", "NoError"),
                                new XElement(Messages + "RootFolder",
                                    new XAttribute("TotalItemsInView", inView.Count),
                                    new XAttribute("IncludesLastItemInRange", inView.Count <= max ? "true" : "false"),
                                    new XElement(Types + "Items", items)))))));
            return Results.Text(response.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        private static bool IsAuthorized(string authorization, CalendarData data)
        {
            if (!authorization.StartsWith("Basic "))
                return false;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization["Basic ".Length..]));
            return data.UserName != null && credentials == data.UserName + ":" + data.Password;
        }

        private static string Utc(DateTimeOffset time) => time.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The server's certificate for 127.0.0.1 and localhost: self-signed, kept in the temporary folder, and put into
    /// the current user's root store, which .NET on this machine trusts, so that clients here accept it.
    /// </summary>
    internal static class LoopbackCertificate
    {
        private static readonly Lazy<X509Certificate2> Certificate = new(Load);

        public static X509Certificate2 Get() => Certificate.Value;

        private static X509Certificate2 Load()
        {
            var file = Path.Combine(Path.GetTempPath(), "calendar-server-loopback.pfx");
            var certificate = File.Exists(file) ? X509CertificateLoader.LoadPkcs12FromFile(file, null) : null;
            if (certificate == null || certificate.NotAfter < DateTime.Now.AddDays(1))
            {
                certificate = Create();
                File.WriteAllBytes(file, certificate.Export(X509ContentType.Pfx));
            }

            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            if (root.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                root.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
            return certificate;
        }

        private static X509Certificate2 Create()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=calendar server stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(System.Net.IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        }
    }
}
