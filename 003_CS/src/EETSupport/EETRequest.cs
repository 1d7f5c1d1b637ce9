/*
 * Builds and sends an EET sales record. The constructor derives the PKP signature and the BKP hash
 * from the request data. VytvorZpravu writes a SOAP envelope carrying the sale as attributes and
 * signs the body with the request's RSA key under WS-Security. SendRequest posts that message to
 * the portal chosen by Portal and returns the raw response text. Datum and Castka are used for
 * both the signed check string and the message attributes, so both carry the same text for date
 * and amount. PodepsaneXml lets the signature find the body by its wsu:Id.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace EETSupport
{
    /// <summary>Režim tržby EET.</summary>
    public enum EETRezimTrzby { Bezny = 0, Zjednoduseny = 1 }

    /// <summary>Portál EET, na který se posílá.</summary>
    public enum EETPortal { Produkcni, Testovaci }

    /// <summary>Požadavek na evidenci tržby (EET): PKP/BKP, SOAP zpráva, podpis a odeslání.</summary>
    public class EETRequest
    {
        /// <summary>
        /// Namespaces for SOAP, WS-Security, its utility schema and the EET schema. NS_WSSE is also
        /// used later to locate the Security header that receives the signature.
        /// </summary>
        public const string NS_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string NS_WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string NS_WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        public const string NS_EET = "http://fs.mfcr.cz/eet/schema/v3";
        /// <summary>
        /// Token type identifiers, used as attribute values on the BinarySecurityToken and on the
        /// reference that points to it.
        /// </summary>
        private const string TYP_X509 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        private const string TYP_BASE64 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";

        /// <summary>Adresa produkčního portálu EET (nastavení).</summary>
        public static string UrlProdukcni { get; set; } = "https://prod.eet.cz:443/eet/services/EETServiceSOAP/v3";
        /// <summary>Adresa testovacího portálu EET (playground, nastavení).</summary>
        public static string UrlTestovaci { get; set; } = "https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3";

        /// <summary>
        /// The default is production; only Testovaci makes SendRequest use UrlTestovaci.
        /// </summary>
        public EETPortal Portal { get; set; } = EETPortal.Produkcni;
        public EETRequestData RequestData { get; }

        /// <summary>
        /// The codes are written into AData itself, so the caller's object holds them afterwards.
        /// BKP is hashed from the PKP bytes, so PKP has to be settled first.
        /// </summary>
        public EETRequest(EETRequestData AData)
        {
            RequestData = AData;
            //PKP a BKP se počítají jen při prvním zaslání (opakované zaslání nese původní kódy)
            if (AData.RawPKP == null)
                AData.RawPKP = AData.Klic.SignData(Encoding.UTF8.GetBytes(KontrolniRetezec()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // BKP is the SHA-1 of the raw PKP signature bytes, not of any text.
            if (AData.RawBKP == null)
                AData.RawBKP = SHA1.HashData(AData.RawPKP);
        }

        /// <summary>Datum ve tvaru EET (yyyy-MM-ddTHH:mm:ss+hh:mm).</summary>
        public static string Datum(DateTime ADatum)
        {
            // zzz writes the offset with a colon. On a machine one hour ahead of UTC, 14:05:09
            // becomes ...T14:05:09+01:00.
            return ADatum.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>Částka ve tvaru EET (0.00).</summary>
        public static string Castka(double ACastka)
        {
            // Invariant culture gives a dot and exactly two decimals with no group separator:
            // 1234.5 becomes "1234.50" on any device locale.
            return ACastka.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Podpisový řetězec pro PKP: DIČ|provozovna|pokladna|číslo účtenky|datum tržby|celková tržba.</summary>
        private string KontrolniRetezec()
        {
            // The fields are joined by "|", e.g. DIC|11|A1|42|…T14:05:09+01:00|1234.50. This exact
            // text is signed, so any change in field order or formatting changes PKP.
            EETRequestData d = RequestData;
            return d.DicPoplatnika + "|" + d.IdProvozovny + "|" + d.IdPokladny + "|" + d.PoradoveCisloUctenky + "|" + Datum(d.DatumTrzby) + "|" + Castka(d.CelkovaTrzba);
        }

        /// <summary>
        /// Null gives an empty string, so optional attributes drop out of the message. Otherwise
        /// the value is escaped, so quotes, ampersands and angle brackets cannot break the
        /// hand-built XML.
        /// </summary>
        private static string Atr(string AJmeno, string AHodnota)
        {
            return AHodnota == null ? "" : " " + AJmeno + "=\"" + SecurityElement.Escape(AHodnota) + "\"";
        }

        /// <summary>
        /// Amounts go through Castka; a null amount omits the attribute entirely.
        /// </summary>
        private static string Atr(string AJmeno, double? AHodnota)
        {
            return AHodnota.HasValue ? Atr(AJmeno, Castka(AHodnota.Value)) : "";
        }

        /// <summary>Sestaví SOAP zprávu Trzba podepsanou certifikátem požadavku (WS-Security).</summary>
        public XmlDocument VytvorZpravu()
        {
            EETRequestData d = RequestData;
            // Two fresh ids tie the parts together: idCert names the certificate token that
            // KeyInfo points to, and idBody names the body the signature reference covers.
            string idCert = "X509-" + Guid.NewGuid().ToString("N"), idBody = "id-" + Guid.NewGuid().ToString("N");
            StringBuilder sb = new StringBuilder();
            sb.Append("<soap:Envelope xmlns:soap=\"" + NS_SOAP + "\"><soap:Header>");
            sb.Append("<wsse:Security xmlns:wsse=\"" + NS_WSSE + "\" xmlns:wsu=\"" + NS_WSU + "\" soap:mustUnderstand=\"1\">");
            // The certificate's raw encoded bytes go in as base64, so the receiver gets the
            // certificate inside the message.
            sb.Append("<wsse:BinarySecurityToken" + Atr("EncodingType", TYP_BASE64) + Atr("ValueType", TYP_X509) + Atr("wsu:Id", idCert) + ">" + Convert.ToBase64String(d.Certifikat.RawData) + "</wsse:BinarySecurityToken>");
            sb.Append("</wsse:Security></soap:Header>");
            sb.Append("<soap:Body xmlns:wsu=\"" + NS_WSU + "\"" + Atr("wsu:Id", idBody) + "><Trzba xmlns=\"" + NS_EET + "\">");
            // The sending time and the message uuid come from the moment the message is built,
            // unlike dat_trzby, so each rebuild gets new values.
            sb.Append("<Hlavicka" + Atr("uuid_zpravy", Guid.NewGuid().ToString()) + Atr("dat_odesl", Datum(DateTime.Now)) + Atr("prvni_zaslani", d.JePrvniZaslani ? "true" : "false") + Atr("overeni", d.JeOverovaciZprava ? "true" : "false") + "/>");
            // The delegating tax id is left out when it is empty as well as when it is null; other
            // attributes are left out only for null.
            sb.Append("<Data" + Atr("dic_popl", d.DicPoplatnika) + (string.IsNullOrEmpty(d.DicPoverujiciho) ? "" : Atr("dic_poverujiciho", d.DicPoverujiciho)));
            sb.Append(Atr("id_provoz", d.IdProvozovny) + Atr("id_pokl", d.IdPokladny) + Atr("porad_cis", d.PoradoveCisloUctenky) + Atr("dat_trzby", Datum(d.DatumTrzby)) + Atr("celk_trzba", d.CelkovaTrzba));
            sb.Append(Atr("zakl_nepodl_dph", d.ZakladDph0) + Atr("zakl_dan1", d.ZakladDphZa) + Atr("dan1", d.DphZa) + Atr("zakl_dan2", d.ZakladDphSn) + Atr("dan2", d.DphSn) + Atr("zakl_dan3", d.ZakladDph3) + Atr("dan3", d.Dph3));
            sb.Append(Atr("cest_sluz", d.CestovniSluzba) + Atr("pouzit_zboz1", d.PouziteZboziZa) + Atr("pouzit_zboz2", d.PouziteZboziSn) + Atr("pouzit_zboz3", d.PouziteZbozi3));
            sb.Append(Atr("urceno_cerp_zuct", d.Urceno_CerpaniZuctovani) + Atr("cerp_zuct", d.CerpaniZuctovani) + Atr("rezim", ((int)d.RezimTrzby).ToString()) + "/>");
            // PKP and BKP are inserted as already formatted text from the data, without passing
            // through Atr.
            sb.Append("<KontrolniKody><pkp digest=\"SHA256\" cipher=\"RSA2048\" encoding=\"base64\">" + d.FormatedPKP + "</pkp>");
            sb.Append("<bkp digest=\"SHA1\" encoding=\"base16\">" + d.FormatedBKP + "</bkp></KontrolniKody>");
            sb.Append("</Trzba></soap:Body></soap:Envelope>");

            // Whitespace is preserved so that nothing in the loaded document is changed between
            // loading and signing.
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(sb.ToString());

            //podpis těla zprávy (exc-c14n, RSA-SHA256), klíč odkazuje na BinarySecurityToken
            PodepsaneXml podpis = new PodepsaneXml(doc);
            // The same RSA key that produced PKP signs the message.
            podpis.SigningKey = d.Klic;
            podpis.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            podpis.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            // This "#id" reference is resolved through GetIdElement. The base lookup matches only
            // an unprefixed Id attribute, so the body's wsu:Id needs the PodepsaneXml override.
            Reference odkaz = new Reference("#" + idBody);
            odkaz.DigestMethod = SignedXml.XmlDsigSHA256Url;
            odkaz.AddTransform(new XmlDsigExcC14NTransform());
            podpis.AddReference(odkaz);
            // KeyInfo carries only a reference to the BinarySecurityToken by idCert, so the
            // verifier takes the key from the certificate sent in the header.
            XmlElement tokenRef = doc.CreateElement("wsse", "SecurityTokenReference", NS_WSSE);
            XmlElement tokenRefReference = (XmlElement)tokenRef.AppendChild(doc.CreateElement("wsse", "Reference", NS_WSSE));
            tokenRefReference.SetAttribute("URI", "#" + idCert);
            tokenRefReference.SetAttribute("ValueType", TYP_X509);
            podpis.KeyInfo = new KeyInfo();
            podpis.KeyInfo.AddClause(new KeyInfoNode(tokenRef));
            // The signature is computed only after the reference, the transforms and KeyInfo are
            // set. It is then appended to the Security header, outside the signed body, so adding
            // it does not change the digest.
            podpis.ComputeSignature();
            doc.GetElementsByTagName("Security", NS_WSSE)[0].AppendChild(doc.ImportNode(podpis.GetXml(), true));
            return doc;
        }

        /// <summary>Odešle požadavek na portál a vrátí odpověď (XML).</summary>
        public string SendRequest()
        {
            // Each call creates its own client and disposes it when the response has been read.
            using (HttpClient klient = new HttpClient())
            {
                HttpRequestMessage pozadavek = new HttpRequestMessage(HttpMethod.Post, Portal == EETPortal.Testovaci ? UrlTestovaci : UrlProdukcni);
                // The message is rebuilt and re-signed on every call, with new ids, a new uuid and
                // a new sending time.
                pozadavek.Content = new StringContent(VytvorZpravu().OuterXml, Encoding.UTF8, "text/xml");
                pozadavek.Headers.Add("SOAPAction", "http://fs.mfcr.cz/eet/OdeslaniTrzby");
                // Send blocks the caller until the response arrives. The body is read and returned
                // whatever the HTTP status, so error responses also come back as text.
                using (HttpResponseMessage odpoved = klient.Send(pozadavek))
                using (StreamReader sr = new StreamReader(odpoved.Content.ReadAsStream()))
                    return sr.ReadToEnd();
            }
        }

        /// <summary>SignedXml, který najde i element s atributem wsu:Id (tělo SOAP zprávy).</summary>
        private class PodepsaneXml : SignedXml
        {
            public PodepsaneXml(XmlDocument ADoc) : base(ADoc) { }

            /// <summary>
            /// The base lookup is tried first. The fallback accepts any element with an attribute
            /// whose local name is Id and whose value equals AId. The ids built above contain only
            /// letters, digits and dashes.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument ADoc, string AId)
            {
                return base.GetIdElement(ADoc, AId) ?? ADoc.SelectSingleNode("//*[@*[local-name()='Id' and .='" + AId + "']]") as XmlElement;
            }
        }
    }
}
