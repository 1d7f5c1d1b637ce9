// Stand-in for POHODA's XML import behind XMLgate (tasks XML and POHODADOKLAD): each dataPackItem is written into its
// tables (header with partner and ship-to address; receipt → SKPP/SKPPpol, issue → SKPV/SKPVpol, production → SKMV/SKMVpol
// with the production list), numbered from sCRady, and answered with a responsePack / StavImportuDokladu computed from
// what was written. Parking (ODLOZIT) writes VTbPLUSOD/VTbPLUSODpol, fulfilling (VYRIDIT) closes a fully delivered order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.Data.Sqlite;
using TorteFen;

namespace XmlGate
{
    /// <summary>Výsledek importu jedné položky dataPacku.</summary>
    public class VysledekImportu
    {
        public string Id;
        public XmlElement Agenda;
        public TypDokladu Typ;
        public int DokladID = -1;
        public string Cislo;
        public List<ImportDetail> Detaily = new List<ImportDetail>();
        public bool Chyba => Detaily.Any(x => x.state == "error");
        public bool Varovani => Detaily.Any(x => x.state == "warning");
    }

    public class PohodaImport
    {
        /// <summary>Agendy dataPacku, které stand-in zapisuje, a jejich tabulky.</summary>
        private static readonly Dictionary<string, string> cAgendy = new Dictionary<string, string> { ["prijemka"] = "SKPP", ["vydejka"] = "SKPV", ["vyroba"] = "SKMV" };
        /// <summary>Zdrojové agendy vazby položky (typ:sourceAgenda) → RelAgID.</summary>
        private static readonly Dictionary<string, int> cZdroje = new Dictionary<string, int>
        { ["receivedOrder"] = 11, ["issuedOrder"] = 12, ["issuedInvoice"] = 2, ["receivedInvoice"] = 3, ["issuedOffer"] = 92, ["productRequirements"] = 245 };
        /// <summary>Sazby DPH položky (typ:rateVAT) → RelSzDPH.</summary>
        private static readonly Dictionary<string, int> cSazby = new Dictionary<string, int>
        { ["none"] = 0, ["low"] = 1, ["high"] = 2, ["third"] = 3, ["historyLow"] = 101, ["historyHigh"] = 102, ["historyThird"] = 103 };

        private readonly SqlDatabaze db;

        public PohodaImport(SqlDatabaze db)
        {
            this.db = db;
        }

        /// <summary>Importuje dataPack do databáze; každá položka ve vlastní transakci (chyba = nic nezapsáno).</summary>
        public List<VysledekImportu> Importuj(string dataPack, string databaze, bool zastavitPriChybe)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(dataPack);
            var vysledky = new List<VysledekImportu>();
            using (SqliteConnection con = db.Otevri(databaze))
            {
                int n = 0;
                foreach (XmlElement item in Deti(doc.DocumentElement, "dataPackItem"))
                {
                    var v = new VysledekImportu { Id = item.GetAttribute("id"), Agenda = item.ChildNodes.OfType<XmlElement>().FirstOrDefault() };
                    string xpath = "/dat:dataPack/dat:dataPackItem[" + ++n + "]/" + v.Agenda?.Name;
                    SqlDatabaze.Prikaz(con, "BEGIN", false);
                    try
                    {
                        // Only receipt, issue and production agendas are written in this stub: any
                        // other agenda, such as an invoice or an order, ends its item with error 3
                        // and nothing is stored, whereas the real XML import accepts those agendas
                        // as well.
                        if (v.Agenda == null || !cAgendy.ContainsKey(v.Agenda.LocalName))
                            Detail(v, "error", 3, "Agendu '" + v.Agenda?.Name + "' stand-in XMLgate neimportuje.", xpath);
                        else
                            ZapisDoklad(con, v.Agenda, cAgendy[v.Agenda.LocalName], v, xpath);
                    }
                    catch (Exception e)
                    {
                        Detail(v, "error", 1, e.Message, xpath);
                    }
                    SqlDatabaze.Prikaz(con, v.Chyba ? "ROLLBACK" : "COMMIT", false);
                    if (v.Chyba)
                    {
                        v.DokladID = -1;
                        v.Cislo = null;
                    }
                    vysledky.Add(v);
                    if (v.Chyba && zastavitPriChybe) break;
                }
            }
            return vysledky;
        }

        private void ZapisDoklad(SqliteConnection con, XmlElement agenda, string tabulka, VysledekImportu v, string xpath)
        {
            string nazev = agenda.LocalName;
            InformaceDokladu info = PohodaInfo.InformaceDokladu.First(x => x.tabulka == tabulka);
            HashSet<string> sloupce = SqlDatabaze.SloupceTabulky(con, tabulka), sloupcePol = SqlDatabaze.SloupceTabulky(con, tabulka + "pol");
            XmlElement hlav = Dite(agenda, nazev + "Header");
            XmlElement adresa = Dite(Dite(hlav, "partnerIdentity"), "address");
            XmlElement dodaci = Dite(Dite(hlav, "partnerIdentity"), "shipToAddress");
            var h = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["Datum"] = Text(hlav, "date"), ["SText"] = Text(hlav, "text"), ["Pozn"] = Text(hlav, "note"), ["PoznInt"] = Text(hlav, "intNote"),
                ["RefAD"] = Text(Dite(hlav, "partnerIdentity"), "id"), ["Firma"] = Text(adresa, "company"), ["Jmeno"] = Text(adresa, "name"),
                ["Ulice"] = Text(adresa, "street"), ["Obec"] = Text(adresa, "city"), ["PSC"] = Text(adresa, "zip"), ["RelTpVyr"] = 1,
                ["Firma2"] = Text(dodaci, "company"), ["Jmeno2"] = Text(dodaci, "name"), ["Ulice2"] = Text(dodaci, "street"), ["Obec2"] = Text(dodaci, "city"),
                ["PSC2"] = Text(dodaci, "zip")
            };
            Parametry(hlav, h, sloupce, v, xpath + "/" + hlav?.Name);
            if (!Cislo(con, hlav, info, h, v, xpath + "/" + hlav?.Name)) return;
            long id = Vloz(con, tabulka, h, sloupce);

            int znamenko = info.smerPohybu == TypPohybu.Vydej ? -1 : 1, n = 0;
            XmlElement detail = Dite(agenda, nazev + "Detail");
            foreach (XmlElement pol in Deti(detail, nazev + "Item"))
            {
                string px = xpath + "/" + detail.Name + "/" + pol.Name + "[" + ++n + "]";
                var p = Polozka(con, pol, id, sloupcePol, v, px, znamenko);
                if (p == null) return;
                long polID = Vloz(con, tabulka + "pol", p, sloupcePol);
                XmlElement seznam = Dite(pol, "productionList");
                foreach (XmlElement slozka in Deti(seznam, "productionListItem"))
                {
                    var s = Polozka(con, slozka, id, sloupcePol, v, px + "/" + seznam.Name + "/" + slozka.Name, -1);
                    if (s == null) return;
                    s["RefVyrobek"] = polID;
                    Vloz(con, tabulka + "pol", s, sloupcePol);
                }
            }
            v.DokladID = (int)id;
            v.Cislo = h["Cislo"] as string;
            v.Typ = info.typDokladu;
        }

        /// <summary>Položka dokladu: zásoba podle id/ids (neexistuje = chyba), šarže do SKzVC, vazba na zdrojovou položku, cena (v cizí měně do CmJedn),
        /// sazba DPH, cena s DPH, sleva, parametry.</summary>
        private Dictionary<string, object> Polozka(SqliteConnection con, XmlElement el, long refAg, HashSet<string> sloupce, VysledekImportu v, string xpath, int znamenko)
        {
            double mnozstvi = Text(el, "quantity").ParseAsDouble(0);
            XmlElement cena = Dite(el, "homeCurrency") ?? Dite(el, "foreignCurrency");
            var p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["RefAg"] = refAg, ["Mnozstvi"] = mnozstvi, ["MJ"] = Text(el, "unit"), ["Pozn"] = Text(el, "note"),
                ["SText"] = Text(el, "text"), ["Kod"] = Text(el, "code"), [cena?.LocalName == "foreignCurrency" ? "CmJedn" : "KcJedn"] = Text(cena, "unitPrice"),
                ["RelSzDPH"] = cSazby.GetValueOrDefault(Text(el, "rateVAT") ?? ""), ["SDPH"] = Text(el, "payVAT").ParseAsBool(false) ? 1 : 0,
                ["Sleva"] = Text(el, "discountPercentage")
            };
            XmlElement sklad = Dite(el, "stockItem"), zasoba = Dite(sklad, "stockItem");
            if (zasoba != null)
            {
                string zid = Text(zasoba, "id"), zids = Text(zasoba, "ids");
                var z = SqlDatabaze.Dotaz(con, "select ID, IDS, Nazev, MJ from SKz where " + (zid != null ? "ID = $v" : "IDS = $v"), false, ("$v", zid ?? zids)).Radky;
                if (z.Count == 0)
                {
                    Detail(v, "error", 201, "Zásoba '" + (zid ?? zids) + "' v databázi neexistuje.", xpath + "/" + sklad.Name + "/" + zasoba.Name);
                    return null;
                }
                p["RefSKz"] = z[0][0];
                p["Kod"] = (string)p["Kod"] ?? z[0][1];
                p["SText"] = (string)p["SText"] ?? z[0][2];
                p["MJ"] = (string)p["MJ"] ?? z[0][3];
                string vc = Text(sklad, "serialNumber");
                if (vc != null)
                {
                    p["VCislo"] = vc;
                    p["DatExp"] = Text(el, "expirationDate");
                    SqlDatabaze.Prikaz(con, "insert into SKzVC (RefAg, VCislo, DatExp, StavVC, IDS, Nazev) select ID, $vc, $exp, 0, IDS, Nazev from SKz " +
                        "where ID = $id and not exists (select 1 from SKzVC where RefAg = $id and VCislo = $vc); " +
                        "update SKzVC set StavVC = ifnull(StavVC, 0) + $zmena where RefAg = $id and VCislo = $vc", false,
                        ("$vc", vc), ("$exp", p["DatExp"]), ("$id", z[0][0]), ("$zmena", znamenko * mnozstvi));
                }
            }
            XmlElement vazba = Dite(el, "link");
            if (vazba != null && cZdroje.TryGetValue(Text(vazba, "sourceAgenda") ?? "", out int relAg))
            {
                p["RelAgID"] = relAg;
                p["RefPol"] = Text(vazba, "sourceItemId");
            }
            Parametry(el, p, sloupce, v, xpath);
            return p;
        }

        /// <summary>Uživatelské parametry (typ:parameter) do sloupců VPr*, které tabulka má; chybějící sloupec = varování.</summary>
        private static void Parametry(XmlElement el, Dictionary<string, object> hodnoty, HashSet<string> sloupce, VysledekImportu v, string xpath)
        {
            XmlElement seznam = Dite(el, "parameters");
            foreach (XmlElement par in Deti(seznam, "parameter"))
            {
                string jmeno = Text(par, "name");
                XmlElement hodnota = par.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName != "name" && x.LocalName != "list");
                if (jmeno == null || !sloupce.Contains(jmeno))
                {
                    Detail(v, "warning", 0, "Uživatelské pole '" + jmeno + "' v agendě neexistuje, hodnota nebyla uložena.", xpath + "/" + seznam.Name);
                    continue;
                }
                string text = Text(hodnota, "id") ?? hodnota?.InnerText;
                hodnoty[jmeno] = hodnota?.LocalName == "booleanValue" ? (object)(text.ParseAsBool(false) ? 1 : 0) : text;
            }
        }

        /// <summary>Číslo dokladu: numberRequested, jinak další číslo řady (id / ids, bez řady první řada agendy).</summary>
        private static bool Cislo(SqliteConnection con, XmlElement hlav, InformaceDokladu info, Dictionary<string, object> h, VysledekImportu v, string xpath)
        {
            string rid = null, rids = null, pozadovane = null;
            foreach (XmlElement c in Deti(hlav, "number"))
            {
                rid = rid ?? Text(c, "id");
                rids = rids ?? Text(c, "ids");
                pozadovane = pozadovane ?? Text(c, "numberRequested");
            }
            var rada = SqlDatabaze.Dotaz(con, "select ID, IDS, Cislo from sCRady where " +
                (rid != null ? "ID = $v" : rids != null ? "IDS = $v" : "RelCrAg = $v and ifnull(Rok, $rok) = $rok order by ID limit 1"), false,
                ("$v", rid ?? rids ?? info.relCrAg.ToString()), ("$rok", DateTime.Today.Year)).Radky;
            if (rada.Count == 0 && (rid != null || rids != null || pozadovane == null))
            {
                Detail(v, "error", 105, "Číselná řada '" + (rid ?? rids ?? info.nazevAgendyCZ) + "' neexistuje.", xpath + "/number");
                return false;
            }
            h["RelCR"] = rada.Count > 0 ? rada[0][0] : null;
            if (pozadovane != null)
            {
                h["Cislo"] = pozadovane;
                return true;
            }
            string poradi = rada[0][2].ToStringDef("1");
            h["Cislo"] = rada[0][1].ToString().Replace("yyyy", DateTime.Today.ToString("yyyy")).Replace("yy", DateTime.Today.ToString("yy")) + poradi;
            SqlDatabaze.Prikaz(con, "update sCRady set Cislo = $c where ID = $id", false,
                ("$c", (poradi.ParseAsLong(0) + 1).ToString("D" + poradi.Length)), ("$id", rada[0][0]));
            return true;
        }

        /// <summary>INSERT hodnot do sloupců, které tabulka má; vrací nové ID.</summary>
        private static long Vloz(SqliteConnection con, string tabulka, Dictionary<string, object> hodnoty, HashSet<string> sloupce)
        {
            var s = hodnoty.Where(x => sloupce.Contains(x.Key) && x.Value != null).ToList();
            string sql = "insert into " + tabulka + " (" + string.Join(", ", s.Select(x => "[" + x.Key + "]")) + ") values (" +
                string.Join(", ", s.Select((x, i) => "$p" + i)) + ") returning ID";
            return Convert.ToInt64(SqlDatabaze.Dotaz(con, sql, false, s.Select((x, i) => ("$p" + i, x.Value)).ToArray()).Radky[0][0]);
        }

        private static void Detail(VysledekImportu v, string stav, int errno, string poznamka, string xpath) =>
            v.Detaily.Add(new ImportDetail { state = stav, errno = errno, note = poznamka, XPath = xpath });

        internal static XmlElement Dite(XmlNode n, string jmeno) => Deti(n, jmeno).FirstOrDefault();

        internal static IEnumerable<XmlElement> Deti(XmlNode n, string jmeno) =>
            n == null ? Enumerable.Empty<XmlElement>() : n.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == jmeno);

        /// <summary>Text dítěte (podle lokálního jména); prázdný nebo chybějící = null.</summary>
        internal static string Text(XmlNode n, string jmeno)
        {
            string t = Dite(n, jmeno)?.InnerText.Trim();
            return string.IsNullOrEmpty(t) ? null : t;
        }

        /// <summary>responsePack (úloha XML) z výsledků importu.</summary>
        public static string ResponsePack(List<VysledekImportu> vysledky, string id)
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.Append("<rsp:responsePack version=\"2.0\" id=\"" + SecurityElement.Escape(id) + "\" state=\"ok\" programVersion=\"XMLgate stand-in\"" +
                " xmlns:rsp=\"http://www.stormware.cz/schema/version_2/response.xsd\" xmlns:rdc=\"http://www.stormware.cz/schema/version_2/documentresponse.xsd\">");
            foreach (VysledekImportu v in vysledky)
            {
                string stav = v.Chyba ? "error" : "ok";
                string el = v.Agenda == null ? "rdc:importResponse" : v.Agenda.Name + "Response";
                string ns = v.Agenda == null ? "" : " xmlns:" + v.Agenda.Prefix + "=\"" + v.Agenda.NamespaceURI + "\"";
                sb.Append("<rsp:responsePackItem version=\"2.0\" id=\"" + SecurityElement.Escape(v.Id) + "\" state=\"" + stav + "\">");
                sb.Append("<" + el + ns + " version=\"2.0\" state=\"" + stav + "\">");
                if (v.Detaily.Count > 0)
                {
                    sb.Append("<rdc:importDetails>");
                    foreach (ImportDetail d in v.Detaily)
                        sb.Append("<rdc:detail><rdc:state>" + d.state + "</rdc:state><rdc:errno>" + d.errno + "</rdc:errno><rdc:note>" +
                            SecurityElement.Escape(d.note) + "</rdc:note><rdc:XPath>" + SecurityElement.Escape(d.XPath) + "</rdc:XPath></rdc:detail>");
                    sb.Append("</rdc:importDetails>");
                }
                if (!v.Chyba)
                    sb.Append("<rdc:producedDetails><rdc:id>" + v.DokladID + "</rdc:id><rdc:number>" + SecurityElement.Escape(v.Cislo) + "</rdc:number></rdc:producedDetails>");
                sb.Append("</" + el + "></rsp:responsePackItem>");
            }
            return sb.Append("</rsp:responsePack>").ToString();
        }

        /// <summary>StavImportuDokladu (úloha POHODADOKLAD) z výsledků: první chybná položka, jinak poslední (doklad sám, ne pdPredImportem).</summary>
        public static StavImportuDokladu Stav(List<VysledekImportu> vysledky)
        {
            VysledekImportu v = vysledky.FirstOrDefault(x => x.Chyba) ?? vysledky.LastOrDefault();
            if (v == null) return new StavImportuDokladu { dokladID = -1, stav = StavImportu.Error, exception = "Doklad neobsahuje žádnou položku dataPacku." };
            return new StavImportuDokladu
            {
                dokladID = v.DokladID,
                dokladCislo = v.Cislo,
                stav = v.Chyba ? StavImportu.Error : v.Varovani ? StavImportu.Warning : StavImportu.Ok,
                detailImportu = v.Detaily
            };
        }

        /// <summary>ODLOZIT: odložený doklad do VTbPLUSOD/VTbPLUSODpol (klíč = zdrojový doklad a jeho agenda; starší záznam se nahradí).</summary>
        public void Odloz(PohodaDoklad doklad, string databaze)
        {
            int relAg = (doklad.zdrojovy != null ? PohodaInfo.InformaceDokladu.FirstOrDefault(x => x.typZdrojovehoDokladu == doklad.zdrojovy.typDokladu)
                : PohodaInfo.InformaceDokladu.FirstOrDefault(x => x.typDokladu == doklad.typDokladu))?.relAg ?? -1;
            int dokladID = doklad.zdrojovy?.idDokladu ?? -1;
            using (SqliteConnection con = db.Otevri(databaze))
            {
                SqlDatabaze.Prikaz(con, "BEGIN; delete from VTbPLUSODpol where RefAg in (select ID from VTbPLUSOD where VPrDokladID = $d and VPrRelAgID = $a); " +
                    "delete from VTbPLUSOD where VPrDokladID = $d and VPrRelAgID = $a", false, ("$d", dokladID), ("$a", relAg));
                object id = SqlDatabaze.Dotaz(con, "insert into VTbPLUSOD (VPrDokladID, VPrRelAgID, VPrDatum) values ($d, $a, getdate()) returning ID", false,
                    ("$d", dokladID), ("$a", relAg)).Radky[0][0];
                foreach (PolozkaDokladu p in doklad.polozky)
                    SqlDatabaze.Prikaz(con, "insert into VTbPLUSODpol (RefAg, VPrRadekID, VPrSKzID, VPrMnozstvi, VPrVCislo, VPrExpirace, VPrCena, VPrSDPH, VPrSleva, " +
                        "VPrSazbaDPH, VPrProcentoDPH, VPrPozn, VPrVlozil) values ($r, $ri, $z, $m, $vc, $e, $c, $sd, $sl, $sa, $pr, $po, $vl)", false,
                        ("$r", id), ("$ri", p.PolIDorig), ("$z", p.SKzID), ("$m", p.mnozstvi), ("$vc", p.vCislo), ("$e", p.expirace?.ToString("yyyy-MM-dd")),
                        ("$c", p.cena == null || double.IsNaN(p.cena.jednotkovaCena) ? (object)null : p.cena.jednotkovaCena), ("$sd", p.cena?.sDPH == true ? 1 : 0),
                        ("$sl", p.cena?.sleva), ("$sa", p.cena?.sazbaDPH), ("$pr", p.cena?.procentaDPH), ("$po", p.poznamka), ("$vl", p.vlozil?.id));
                SqlDatabaze.Prikaz(con, "COMMIT", false);
            }
        }

        /// <summary>VYRIDIT: zdrojová objednávka se označí jako vyřízená, jsou-li všechny její položky dodané.</summary>
        public StavImportuDokladu Vyrid(PohodaDoklad doklad, string databaze)
        {
            int id = doklad.zdrojovy?.idDokladu ?? -1;
            using (SqliteConnection con = db.Otevri(databaze))
                SqlDatabaze.Prikaz(con, "update OBJ set Vyrizeno = 1 where ID = $id and not exists (select 1 from OBJpol where RefAg = OBJ.ID and ifnull(Dodano, 0) < Mnozstvi)",
                    false, ("$id", id));
            return new StavImportuDokladu { dokladID = id, stav = StavImportu.Ok, detailImportu = new List<ImportDetail>() };
        }
    }
}
