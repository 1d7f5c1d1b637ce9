// Stand-in for the EET portal of the Czech Financial Administration (SOAP web service EETServiceSOAP/v3, operation
// OdeslaniTrzby, https://prod.eet.cz / https://pg.eet.cz) that EETSupport.EETRequest posts receipts to.
// HTTP POST of a SOAP envelope with a WS-Security signature; it checks the XML signature of the Body against the
// certificate in wsse:BinarySecurityToken, the PKP (RSA-SHA256 of "dic|provozovna|pokladna|cislo|datum|celkem") with that
// certificate, BKP = SHA-1(PKP) and the required fields, and answers eet:Odpoved: eet:Potvrzeni with a new FIK, or
// eet:Chyba (3 required field/XML, 4 bad SOAP signature, 5 bad PKP/BKP; 0 for a good verification message overeni="true"),
// plus eet:Varovani kod_varov="6" when bases and VAT add up to more than the total. Answers carry test="true" like the
// playground; the answer itself is not signed. Start: dotnet run --project stubs/EetPortal -- [port] (0 = a free port).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

namespace EetPortalStub
{
    /// <summary>
    /// Serves one SOAP endpoint on a background thread, and each request body goes through Zpracuj.
    /// Zpracuj checks, in this order, the required fields, the WS-Security signature, PKP/BKP, the
    /// verification flag and the amounts. It returns a Chyba for the first check that fails, or
    /// otherwise a Potvrzeni with a random FIK.
    /// </summary>
    public class EetPortal : IDisposable
    {
        private const string NS_EET = "http://fs.mfcr.cz/eet/schema/v3";
        private HttpListener listener;

        public string Url { get; private set; }

        /// <summary>Spustí portál na 127.0.0.1; port 0 = volný port. Vrací adresu pro EETRequest.</summary>
        public string Start(int APort = 0)
        {
            if (APort == 0)
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                APort = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{APort}/");
            listener.Start();
            new Thread(Smycka) { IsBackground = true }.Start();
            return Url = $"http://127.0.0.1:{APort}/eet/services/EETServiceSOAP/v3";
        }

        private void Smycka()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string zprava;
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    zprava = sr.ReadToEnd();
                byte[] odpoved = Encoding.UTF8.GetBytes(Zpracuj(zprava));
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = odpoved.Length;
                ctx.Response.OutputStream.Write(odpoved, 0, odpoved.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener?.Close();
        }

        private static string Datum() => DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

        private static string Odpoved(string AUuid, string ABkp, string ADatum, string AVysledek)
        {
            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>"
                + "<eet:Odpoved xmlns:eet=\"" + NS_EET + "\"><eet:Hlavicka"
                + (AUuid == null ? "" : " uuid_zpravy=\"" + SecurityElement.Escape(AUuid) + "\"")
                + (ABkp == null ? "" : " bkp=\"" + SecurityElement.Escape(ABkp) + "\"") + " " + ADatum + "=\"" + Datum() + "\"/>"
                + AVysledek + "</eet:Odpoved></soapenv:Body></soapenv:Envelope>";
        }

        private static string Chyba(string AUuid, string ABkp, int AKod, string AText)
        {
            return Odpoved(AUuid, ABkp, "dat_odmit", "<eet:Chyba kod=\"" + AKod + "\" test=\"true\">" + AText + "</eet:Chyba>");
        }

        private static double Castka(XmlElement AData, string AJmeno)
        {
            return double.TryParse(AData.GetAttribute(AJmeno), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        /// <summary>Zpracuje zprávu Trzba a vrátí odpověď portálu.</summary>
        public static string Zpracuj(string AZprava)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.XmlResolver = null;
            try { doc.LoadXml(AZprava); }
            catch { return Chyba(null, null, 3, "XML zprava nevyhovela kontrole XML schematu"); }
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            ns.AddNamespace("e", NS_EET);
            XmlElement body = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body", ns);
            XmlElement hlavicka = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/e:Trzba/e:Hlavicka", ns);
            XmlElement data = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/e:Trzba/e:Data", ns);
            XmlElement pkp = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/e:Trzba/e:KontrolniKody/e:pkp", ns);
            XmlElement bkp = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/e:Trzba/e:KontrolniKody/e:bkp", ns);
            XmlElement token = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/wsse:BinarySecurityToken", ns);
            XmlElement podpis = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/ds:Signature", ns);
            string uuid = hlavicka?.GetAttribute("uuid_zpravy"), sBkp = bkp?.InnerText;
            // Only the presence of these attributes is checked, not their format or the rest of
            // the message, whereas the real service validates the whole message against its XML
            // schema and rejects malformed values with code 3.
            if (hlavicka == null || data == null || pkp == null || bkp == null || token == null || podpis == null
                || new[] { "uuid_zpravy", "dat_odesl", "prvni_zaslani" }.Any(a => hlavicka.GetAttribute(a) == "")
                || new[] { "dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba", "rezim" }.Any(a => data.GetAttribute(a) == ""))
                return Chyba(uuid, sBkp, 3, "XML zprava nevyhovela kontrole XML schematu");

            //podpis SOAP zprávy: jediný odkaz, a to na tělo, ověřený certifikátem z BinarySecurityToken
            X509Certificate2 cert;
            bool podpisOk;
            try
            {
                // Any certificate whose key verifies the signature is accepted here, with no
                // chain, validity or issuer check, whereas the real EET service accepts only
                // certificates issued for EET by the Financial Administration's own certification
                // authority.
                cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(token.InnerText));
                PodepsaneXml sx = new PodepsaneXml(doc);
                sx.LoadXml(podpis);
                string idBody = body.Attributes.Cast<XmlAttribute>().FirstOrDefault(a => a.LocalName == "Id")?.Value;
                podpisOk = sx.SignedInfo.References.Count == 1 && idBody != null && ((Reference)sx.SignedInfo.References[0]).Uri == "#" + idBody
                    && sx.SignedInfo.SignatureMethod == SignedXml.XmlDsigRSASHA256Url && sx.CheckSignature(cert, true);
            }
            catch { cert = null; podpisOk = false; }
            if (!podpisOk)
                return Chyba(uuid, sBkp, 4, "Neplatny podpis SOAP zpravy");

            //PKP = podpis kontrolního řetězce certifikátem poplatníka, BKP = SHA-1(PKP)
            string retezec = string.Join("|", new[] { "dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba" }.Select(a => data.GetAttribute(a)));
            byte[] rawPkp;
            try { rawPkp = Convert.FromBase64String(pkp.InnerText); } catch { rawPkp = new byte[0]; }
            if (!cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(retezec), rawPkp, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                || Convert.ToHexString(SHA1.HashData(rawPkp)) != sBkp.Replace("-", "").ToUpperInvariant())
                return Chyba(uuid, sBkp, 5, "Neplatny kontrolni bezpecnostni kod poplatnika (PKP/BKP)");

            if (hlavicka.GetAttribute("overeni") == "true")
                return Chyba(uuid, sBkp, 0, "Datovou zpravu evidovane trzby v overovacim modu se podarilo zpracovat");

            double soucet = new[] { "zakl_nepodl_dph", "zakl_dan1", "dan1", "zakl_dan2", "dan2", "zakl_dan3", "dan3" }.Sum(a => Castka(data, a));
            string varovani = Math.Abs(soucet) > Math.Abs(Castka(data, "celk_trzba")) + 0.005
                ? "<eet:Varovani kod_varov=\"6\">Soucet zakladu a dani je vyssi nez celkova castka trzby</eet:Varovani>" : "";
            string fik = Guid.NewGuid().ToString() + "-" + RandomNumberGenerator.GetInt32(256).ToString("x2");
            return Odpoved(uuid, sBkp, "dat_prij", "<eet:Potvrzeni fik=\"" + fik + "\" test=\"true\"/>" + varovani);
        }

        /// <summary>SignedXml, který najde i element s atributem wsu:Id.</summary>
        private class PodepsaneXml : SignedXml
        {
            public PodepsaneXml(XmlDocument ADoc) : base(ADoc) { }

            public override XmlElement GetIdElement(XmlDocument ADoc, string AId)
            {
                return base.GetIdElement(ADoc, AId) ?? ADoc.SelectSingleNode("//*[@*[local-name()='Id' and .='" + AId + "']]") as XmlElement;
            }
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (EetPortal portal = new EetPortal())
            {
                Console.WriteLine("EET portal stand-in: " + portal.Start(args.Length > 0 ? int.Parse(args[0]) : 0));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
