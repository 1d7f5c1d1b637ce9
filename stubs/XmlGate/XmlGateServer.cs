// Stand-in for the XMLgate gateway (the server 003_CS/src/XmlGateClient.cs talks to) and for what stands behind it:
// POHODA's MS SQL databases (SqlDatabaze), its XML import (PohodaImport), its users, printers and reports, and the
// gateway's file store, external tasks, stock item images and offline databases – all kept in the data folder.
// One TCP connection per request on 127.0.0.1: the request text (Windows-1250, optionally Tools.Encrypt-ed with the
// gateway key) ends with </REQUEST>, the plain answer ends with </RESPONSE>.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using TorteFen;

namespace XmlGate
{
    public class XmlGateServer : IDisposable
    {
        private readonly string klic;
        private readonly object zamek = new object();
        private readonly CancellationTokenSource konec = new CancellationTokenSource();
        private TcpListener posluchac;
        private static Encoding Cp1250 => Encoding.GetEncoding(1250);
        private static Encoding Cp437 => Encoding.GetEncoding(437);

        public int Port { get; private set; }
        public SqlDatabaze Db { get; }
        public string DataFolder => Db.Slozka;

        private XmlGateServer(string slozka, string klic, string databaze)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            this.klic = klic;
            Db = new SqlDatabaze(Path.GetFullPath(slozka), databaze);
        }

        /// <summary>
        /// Spustí server na 127.0.0.1 (port 0 = volný port, viz <see cref="Port"/>); nová datová složka dostane demo data.
        /// </summary>
        public static XmlGateServer Start(int port, string dataFolder, string key = null, string database = "GB_CENT")
        {
            var s = new XmlGateServer(dataFolder, key, database);
            s.posluchac = new TcpListener(IPAddress.Loopback, port);
            s.posluchac.Start();
            s.Port = ((IPEndPoint)s.posluchac.LocalEndpoint).Port;
            _ = s.PrijimejAsync();
            return s;
        }

        public void Stop()
        {
            konec.Cancel();
            posluchac.Stop();
        }

        public void Dispose() => Stop();

        private async Task PrijimejAsync()
        {
            while (!konec.IsCancellationRequested)
            {
                TcpClient klient;
                try { klient = await posluchac.AcceptTcpClientAsync(konec.Token); }
                catch { return; }
                _ = Task.Run(() => ObsluzAsync(klient));
            }
        }

        private async Task ObsluzAsync(TcpClient klient)
        {
            using (klient)
                try
                {
                    NetworkStream s = klient.GetStream();
                    var data = new MemoryStream();
                    byte[] buf = new byte[65536];
                    string pozadavek = null;
                    using (var limit = new CancellationTokenSource(30000))
                        while (pozadavek == null)
                        {
                            int n = await s.ReadAsync(buf, limit.Token);
                            if (n == 0) return;
                            data.Write(buf, 0, n);
                            pozadavek = Cely(Cp1250.GetString(data.ToArray()));
                        }
                    string odpoved;
                    lock (zamek)
                        odpoved = Zpracuj(pozadavek);
                    await s.WriteAsync(Cp1250.GetBytes(odpoved));
                    klient.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("XMLgate: " + e.Message);
                }
        }

        /// <summary>Celý požadavek (zašifrovaný se nejdřív dešifruje klíčem brány), nebo null, dokud nedošel celý.</summary>
        private string Cely(string text)
        {
            string t = text.TrimStart().StartsWith("<") ? text : text.Decrypt(klic);
            return t.Trim().EndsWith("</REQUEST>") ? t : null;
        }

        private static string Odpoved(string obsah, string atributy = " STATE=\"OK\"") =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<RESPONSE" + atributy + ">" + obsah + "</RESPONSE>";

        private static string Chyba(string zprava) => Odpoved(SecurityElement.Escape(zprava), " STATE=\"ERROR\"");

        private static string Atribut(string jmeno, object hodnota) => " " + jmeno + "=\"" + SecurityElement.Escape(Convert.ToString(hodnota, CultureInfo.InvariantCulture)) + "\"";

        public string Zpracuj(string pozadavek)
        {
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(pozadavek);
                XmlElement r = doc.DocumentElement;
                string telo = r.InnerText.Trim();
                switch (r.GetAttribute("TASK").ToUpperInvariant())
                {
                    case "SQL":
                        using (SqliteConnection con = Db.Otevri(r.GetAttribute("DATABASE")))
                            return Odpoved(r.GetAttribute("UPDATE") == "1"
                                ? SqlDatabaze.Prikaz(con, telo.DecompressFromBase64()).ToString().CompressToBase64()
                                : JsonConvert.SerializeObject(SqlDatabaze.NaPole(SqlDatabaze.Dotaz(con, telo.DecompressFromBase64()))).CompressToBase64());
                    case "SQLTABLE":
                        using (SqliteConnection con = Db.Otevri(r.GetAttribute("DATABASE")))
                        using (var sw = new StringWriterWithEncoding(Encoding.UTF8))
                        {
                            SqlDatabaze.NaTabulku(SqlDatabaze.Dotaz(con, telo.DecompressFromBase64())).WriteXml(sw, XmlWriteMode.WriteSchema);
                            return Odpoved(sw.ToString().CompressToBase64());
                        }
                    case "XML":
                        return Xml(r, telo.DecompressFromBase64());
                    case "POHODADOKLAD":
                        return Doklad(r, telo.DecompressFromBase64());
                    case "LOGIN":
                        return Uzivatel(r.GetAttribute("USER"), r.GetAttribute("PASS"), "", "", "False") != null ? Odpoved("") : Chyba("Neplatné jméno nebo heslo.");
                    case "LOGIN_USER":
                        PrihlasenyUzivatel u = Uzivatel(r.GetAttribute("USER"), r.GetAttribute("PASS").Decrypt(), r.GetAttribute("PIN").Decrypt(),
                            r.GetAttribute("POTREBNEROLE"), r.GetAttribute("VSECHNYROLE"));
                        return Odpoved(u == null ? "" : JsonConvert.SerializeObject(u).CompressToBase64());
                    case "PRINTERS":
                        return Odpoved(JsonConvert.SerializeObject(Tiskarny()).CompressToBase64());
                    case "PRINT":
                        return Tisk(r.GetAttribute("PRINTER"), r.GetAttribute("AGENDA"), r.GetAttribute("RECORD_ID"), r.GetAttribute("REPORT_ID"), r.GetAttribute("COPIES"))
                            ? Odpoved("") : Chyba("Neznámá tiskárna.");
                    case "PRINT_FAST":
                        return JsonConvert.DeserializeObject<List<TiskInfo>>(telo.DecompressFromBase64())
                            .Select(t => Tisk(t.nazevTiskarny, t.typDokladu.ToString(), t.idDokladu.ToString(), t.idSestavy.ToString(), t.pocetKopii.ToString())).ToList()
                            .All(x => x) ? Odpoved("") : Chyba("Neznámá tiskárna.");
                    case "PDF":
                        return Odpoved(Cp437.GetString(Pdf(r.GetAttribute("AGENDA"), r.GetAttribute("REPORT_ID"), r.GetAttribute("RECORD_ID"))).CompressToBase64());
                    case "UPLOAD":
                        File.WriteAllText(Cesta(r, true), telo.DecompressFromBase64(), Cp437);
                        return Odpoved("1".CompressToBase64());
                    case "DOWNLOAD":
                        return Odpoved(File.ReadAllText(Cesta(r, false), Cp437).CompressToBase64());
                    case "FILES":
                        return Soubory(r);
                    case "EXTERNAL":
                        return Radky("external.txt").Any(x => x.Split(';')[0].Trim() == r.GetAttribute("ID"))
                            ? Odpoved("") : Chyba("Neznámá externí úloha.");
                    case "IMAGE":
                        return Obrazek(r);
                    case "OFFLINE":
                        string offline = Path.Combine(DataFolder, "offline", Path.GetFileName(r.GetAttribute("DEVICE")) + ".sdf");
                        if (r.GetAttribute("ACTION") == "INFO")
                            return Odpoved("", " STATE=\"OK\"" + Atribut("SIZE", File.Exists(offline) ? new FileInfo(offline).Length : 0));
                        return File.Exists(offline) ? Odpoved(File.ReadAllText(offline, Cp437).CompressToBase64()) : Chyba("Offline databáze zařízení neexistuje.");
                    default:
                        return Chyba("Neznámá úloha '" + r.GetAttribute("TASK") + "'.");
                }
            }
            catch (Exception e)
            {
                return Chyba(e.Message);
            }
        }

        /// <summary>Úloha XML: import dataPacku, odpověď responsePack (nebo hodnota XPATH z něj).</summary>
        private string Xml(XmlElement r, string dataPack)
        {
            string pack = PohodaImport.ResponsePack(Importuj(dataPack, r.GetAttribute("DATABASE"), false), DateTime.Now.Ticks.ToString());
            string xpath = r.GetAttribute("XPATH");
            if (xpath != "")
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(pack);
                var nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("rsp", "http://www.stormware.cz/schema/version_2/response.xsd");
                nsm.AddNamespace("rdc", "http://www.stormware.cz/schema/version_2/documentresponse.xsd");
                pack = doc.SelectSingleNode(xpath, nsm)?.InnerText ?? "";
            }
            return Odpoved(pack.CompressToBase64());
        }

        /// <summary>Import dataPacku; po něm tisk s dokladem (prn:print): každá sestava nového záznamu na tiskárnu (jako PRINT_FAST), nebo do souboru PDF.</summary>
        private List<VysledekImportu> Importuj(string dataPack, string databaze, bool zastavitPriChybe)
        {
            List<VysledekImportu> vysledky = new PohodaImport(Db).Importuj(dataPack, databaze, zastavitPriChybe);
            foreach (VysledekImportu v in vysledky.Where(x => !x.Chyba))
                foreach (XmlElement t in PohodaImport.Deti(PohodaImport.Dite(v.Agenda, "print"), "printerSettings"))
                {
                    string sestava = PohodaImport.Text(PohodaImport.Dite(t, "report"), "id"), pdf = PohodaImport.Text(PohodaImport.Dite(t, "pdf"), "fileName");
                    if (pdf != null)
                        File.WriteAllBytes(pdf, Pdf(v.Typ.ToString(), sestava, v.DokladID.ToString()));
                    else
                        Tisk(PohodaImport.Text(t, "printer"), v.Typ.ToString(), v.DokladID.ToString(), sestava, PohodaImport.Text(PohodaImport.Dite(t, "parameters"), "copy"));
                }
            return vysledky;
        }

        /// <summary>Úloha POHODADOKLAD: ODESLAT (getDocument včetně pdPredImportem → import), VYRIDIT, ODLOZIT.</summary>
        private string Doklad(XmlElement r, string xml)
        {
            var doklad = (TorteFen.PohodaDoklad)new XmlSerializer(typeof(TorteFen.PohodaDoklad)).Deserialize(new StringReader(xml));
            var import = new PohodaImport(Db);
            string db = r.GetAttribute("DATABASE");
            if (r.GetAttribute("ODLOZIT") == "1")
            {
                import.Odloz(doklad, db);
                return Odpoved("");
            }
            StavImportuDokladu stav;
            if (r.GetAttribute("VYRIDIT") == "1")
                stav = import.Vyrid(doklad, db);
            else
                try
                {
                    stav = PohodaImport.Stav(Importuj(doklad.getDocument(r.GetAttribute("APPNAME")), db, true));
                }
                catch (Exception e)
                {
                    stav = new StavImportuDokladu { dokladID = -1, stav = StavImportu.Error, exception = e.Message };
                }
            using (var sw = new StringWriter())
            {
                new XmlSerializer(typeof(StavImportuDokladu)).Serialize(sw, stav);
                return Odpoved(sw.ToString().CompressToBase64());
            }
        }

        /// <summary>Uživatel POHODY (tabulka USR systémové databáze &lt;prefix&gt;_sys): jménem a heslem, nebo PINem; s kontrolou rolí.</summary>
        private PrihlasenyUzivatel Uzivatel(string jmeno, string heslo, string pin, string potrebneRole, string vsechnyRole)
        {
            string sys = Db.VychoziDB.Split('_')[0] + "_sys";
            List<object[]> radky;
            using (SqliteConnection con = Db.Otevri(sys))
                radky = SqlDatabaze.Dotaz(con, "select ID, IDS, SText, Heslo, PIN, Role from USR", false).Radky;
            object[] u = radky.FirstOrDefault(x => jmeno != ""
                ? string.Equals(x[1].ToStringDef(), jmeno, StringComparison.OrdinalIgnoreCase) && x[3].ToStringDef() == heslo && (pin == "" || x[4].ToStringDef() == pin)
                : pin != "" && x[4].ToStringDef() == pin);
            if (u == null) return null;
            List<int> role = Tools.getCommaList(u[5].ToStringDef()) ?? new List<int>(), potrebne = Tools.getCommaList(potrebneRole ?? "") ?? new List<int>();
            if (potrebne.Count > 0 && !(vsechnyRole.ParseAsBool(false) ? potrebne.All(role.Contains) : potrebne.Any(role.Contains))) return null;
            return new PrihlasenyUzivatel { id = u[0].ParseAsInt(-1), uzJmeno = u[1].ToStringDef(), celeJmeno = u[2].ToStringDef(), pin = u[4].ToStringDef(), role = role };
        }

        /// <summary>Řádky datového souboru bez prázdných a komentářů (#).</summary>
        private IEnumerable<string> Radky(string soubor) =>
            File.ReadAllLines(Path.Combine(DataFolder, soubor)).Select(x => x.Trim()).Where(x => x != "" && !x.StartsWith("#"));

        private List<string> Tiskarny() => Radky("printers.txt").ToList();

        /// <summary>Tisková úloha: soubor ve složce prints (jen na známou tiskárnu).</summary>
        private bool Tisk(string tiskarna, string agenda, string zaznam, string sestava, string kopii)
        {
            // Unlike the real gateway, which sends the job to the named printer, this stub prints
            // nothing. A printer listed in printers.txt only gets a text file in the prints folder
            // with the printer, agenda, record, report and copies. Any other printer name gives
            // false.
            if (!Tiskarny().Contains(tiskarna)) return false;
            Directory.CreateDirectory(Path.Combine(DataFolder, "prints"));
            File.WriteAllText(Path.Combine(DataFolder, "prints", DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".txt"),
                $"printer={tiskarna}\nagenda={agenda}\nrecord={zaznam}\nreport={sestava}\ncopies={kopii}\n");
            return true;
        }

        /// <summary>Minimální platné PDF s jednou stránkou, které jmenuje agendu, sestavu a záznam (kopie jde i do složky prints).</summary>
        private byte[] Pdf(string agenda, string sestava, string zaznam)
        {
            // Unlike the real gateway, which renders the requested report, this stub builds a
            // one-page PDF by hand that only names the agenda, report and record. It returns that
            // PDF and also saves a copy in the prints folder.
            string text = ("Agenda " + agenda + ", sestava " + sestava + ", zaznam " + zaznam).RemoveDiacritics().Replace("\\", "").Replace("(", "").Replace(")", "");
            string obsah = "BT /F1 12 Tf 50 780 Td (" + text + ") Tj ET";
            string[] objekty =
            {
                "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>", "<</Length " + obsah.Length + ">>\nstream\n" + obsah + "\nendstream"
            };
            var sb = new StringBuilder("%PDF-1.4\n");
            var pozice = new List<int>();
            for (int i = 0; i < objekty.Length; i++)
            {
                pozice.Add(sb.Length);
                sb.Append(i + 1).Append(" 0 obj\n").Append(objekty[i]).Append("\nendobj\n");
            }
            int xref = sb.Length;
            sb.Append("xref\n0 6\n0000000000 65535 f \n");
            foreach (int p in pozice) sb.Append(p.ToString("D10")).Append(" 00000 n \n");
            sb.Append("trailer\n<</Size 6/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] pdf = Encoding.ASCII.GetBytes(sb.ToString());
            Directory.CreateDirectory(Path.Combine(DataFolder, "prints"));
            File.WriteAllBytes(Path.Combine(DataFolder, "prints", DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".pdf"), pdf);
            return pdf;
        }

        /// <summary>Cesta v úložišti brány: datová složka, s DOCUMENTS="1" její podsložka documents; mimo ně nelze.</summary>
        private string Cesta(XmlElement r, bool vytvorit)
        {
            string koren = r.GetAttribute("DOCUMENTS") == "1" ? Path.Combine(DataFolder, "documents") : DataFolder;
            string cesta = Path.GetFullPath(Path.Combine(koren, r.GetAttribute("PATH").Replace('\\', '/').TrimStart('/')));
            if (!cesta.StartsWith(koren)) throw new Exception("Cesta mimo úložiště.");
            if (vytvorit) Directory.CreateDirectory(Path.GetDirectoryName(cesta));
            return cesta;
        }

        private string Soubory(XmlElement r)
        {
            string slozka;
            try { slozka = Cesta(r, false); }
            catch { slozka = null; }
            if (slozka == null || !Directory.Exists(slozka)) return Odpoved("<STATE>ERROR</STATE>", "");
            string maska = r.GetAttribute("MASK") == "" ? "*" : r.GetAttribute("MASK");
            var soubory = Directory.GetFiles(slozka, maska, r.GetAttribute("TOPONLY") == "1" ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
            return Odpoved(string.Concat(soubory.Select(f => "<FILE" + Atribut("NAME", Path.GetRelativePath(slozka, f)) + Atribut("SIZE", new FileInfo(f).Length) + "/>")));
        }

        /// <summary>Obrázky zásoby: soubory ve složce images/&lt;databáze&gt;/&lt;ID zásoby&gt;.</summary>
        private string Obrazek(XmlElement r)
        {
            string db = r.GetAttribute("DATABASE") == "" ? Db.VychoziDB : r.GetAttribute("DATABASE");
            string slozka = Path.Combine(DataFolder, "images", Path.GetFileName(db), r.GetAttribute("ID").ParseAsInt(-1).ToString());
            string[] obrazky = Directory.Exists(slozka) ? Directory.GetFiles(slozka).OrderBy(x => x).ToArray() : new string[0];
            if (r.GetAttribute("ACTION") == "COUNT")
                return Odpoved("", " STATE=\"OK\"" + Atribut("COUNT", obrazky.Length));
            int cislo = r.GetAttribute("NUMBER").ParseAsInt(0);
            return cislo >= 0 && cislo < obrazky.Length ? Odpoved(Cp437.GetString(File.ReadAllBytes(obrazky[cislo])).CompressToBase64()) : Chyba("Obrázek neexistuje.");
        }
    }
}
