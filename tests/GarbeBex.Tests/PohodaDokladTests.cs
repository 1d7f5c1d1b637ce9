using System.IO;
using System.Xml;
using System.Xml.Serialization;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    public class PohodaDokladTests
    {
        // jako MainData.NovaPolozka: skladová položka se šarží a textovými volitelnými parametry
        static PolozkaDokladu Polozka(int skz, double mnozstvi, string sarze, string obsluha, string obal)
        {
            var p = new PolozkaDokladu(skz, mnozstvi, null, null, null) { vCislo = sarze };
            p.volitelneParametry.Add(new VolitelnyParametr("VPrObsluha", DatovyTyp.Text.GetPohodaXML(true), obsluha));
            p.volitelneParametry.Add(new VolitelnyParametr("VPrObal", DatovyTyp.Text.GetPohodaXML(true), obal));
            return p;
        }

        [Fact]
        public void PrijemkaDavaDataPackSPolozkamiAPrezijeXmlSerializer()
        {
            var doklad = new PohodaDoklad { typDokladu = TypDokladu.Prijemka, ico = "12345678", textDokladu = "Příjem výrobků z FB", commID = 4711 };
            doklad.polozky.Add(new PolozkaDokladu { nazev = "Paleta 1", jeTextova = true });
            doklad.polozky.Add(Polozka(101, 120, "FB-250114", "Jan Novák", "Karton 10 kg"));
            doklad.polozky.Add(Polozka(102, 2.5, null, "Eva Malá", "Fólie <PE>"));

            // cesta k XMLgate: XmlSerializer tam a zpět, server volá getDocument
            var ser = new XmlSerializer(typeof(PohodaDoklad));
            var sw = new StringWriter();
            ser.Serialize(sw, doklad);
            var kopie = (PohodaDoklad)ser.Deserialize(new StringReader(sw.ToString()));
            string xml = doklad.getDocument("GarbeBex", "Výroba");
            Assert.Equal(xml, kopie.getDocument("GarbeBex", "Výroba"));

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("dat", "http://www.stormware.cz/schema/version_2/data.xsd");
            ns.AddNamespace("pri", "http://www.stormware.cz/schema/version_2/prijemka.xsd");
            ns.AddNamespace("typ", "http://www.stormware.cz/schema/version_2/type.xsd");
            string Text(XmlNode n, string xpath) => n.SelectSingleNode(xpath, ns)?.InnerText;

            var pack = doc.SelectSingleNode("/dat:dataPack", ns);
            Assert.Equal("GarbeBex", pack.Attributes["application"].Value);
            Assert.Equal("Výroba", pack.Attributes["note"].Value);
            Assert.Equal("12345678", pack.Attributes["ico"].Value);
            var prijemka = pack.SelectSingleNode("dat:dataPackItem[@id='4711']/pri:prijemka", ns);
            Assert.Equal("Příjem výrobků z FB", Text(prijemka, "pri:prijemkaHeader/pri:text"));

            var polozky = prijemka.SelectNodes("pri:prijemkaDetail/pri:prijemkaItem", ns);
            Assert.Equal(3, polozky.Count);
            Assert.Equal("Paleta 1", Text(polozky[0], "pri:text"));
            Assert.Null(polozky[0].SelectSingleNode("pri:stockItem", ns));

            Assert.Equal("120", Text(polozky[1], "pri:quantity"));
            Assert.Equal("101", Text(polozky[1], "pri:stockItem/typ:stockItem/typ:id"));
            Assert.Equal("FB-250114", Text(polozky[1], "pri:stockItem/typ:serialNumber"));
            Assert.Equal("Jan Novák", Text(polozky[1], "pri:parameters/typ:parameter[typ:name='VPrObsluha']/typ:textValue"));
            Assert.Equal("Karton 10 kg", Text(polozky[1], "pri:parameters/typ:parameter[typ:name='VPrObal']/typ:textValue"));

            Assert.Equal("2.5", Text(polozky[2], "pri:quantity"));
            Assert.Equal("102", Text(polozky[2], "pri:stockItem/typ:stockItem/typ:id"));
            Assert.Null(Text(polozky[2], "pri:stockItem/typ:serialNumber"));
            Assert.Equal("Eva Malá", Text(polozky[2], "pri:parameters/typ:parameter[typ:name='VPrObsluha']/typ:textValue"));
            Assert.Equal("Fólie <PE>", Text(polozky[2], "pri:parameters/typ:parameter[typ:name='VPrObal']/typ:textValue"));

            // stejná položka jako poslední se sdružením s poslední položkou: přičte se k ní a vrátí se její index
            Assert.Equal(2, doklad.pridejPolozku(Polozka(102, 1, null, "Eva Malá", "Fólie <PE>"), ZpusobSdruzovani.Posledni_Polozka, 1, null, null));
            Assert.Equal(3.5, doklad.polozky[2].mnozstvi);

            // sleva položky 50 % nad maximální slevou 30 %: celkem jako po NastavSlevy (2 × 100 × 0,7, s DPH 21 %)
            var sl = new PohodaDoklad { typDokladu = TypDokladu.Vydejka };
            sl.polozky.Add(new PolozkaDokladu(101, 2, new Cena(100, 2, 21, false, 50), null, null));
            Assert.Equal((140.0, 169.4), (System.Math.Round(sl.ZjistiCelkemCastkaBezDPH(0, 0, true, false, 30), 2), System.Math.Round(sl.ZjistiCelkemCastkaSDPH(0, 0, true, false, 30), 2)));
            sl.NastavSlevy("Sleva", 0, 0, true, false, 30);
            Assert.Equal(140.0, sl.ZjistiCelkemCastkaBezDPH(), 6);

            Assert.Equal("POP", new PohodaDoklad { typDokladu = TypDokladu.Poptavka_vydana }.tabulkaDokladu);

            // faktura bez položek s částkami v hlavičce a prázdnou měnou (jako z NactiHlavicku): částky po sazbách v homeCurrency
            var fa = new PohodaDoklad { typDokladu = TypDokladu.Faktura_vydana, ciziMena = new IdIdsPair("", ""), castkyVhlavicce = new CastkyHlavicka { Zaklad2 = 100, Dan2 = 21 } };
            Assert.Matches("<inv:homeCurrency>\\s*<typ:priceHigh>100(\\.0+)?</typ:priceHigh>\\s*<typ:priceHighVAT>21", fa.getDocument("GarbeBex"));

            // vazby po přenesení zdrojové objednávky do dokladu (zdrojovy je pak null): doklad bez vazeb
            var vyd = new PohodaDoklad { typDokladu = TypDokladu.Vydejka, vazbyPresPohoduLink = true, zdrojovy = new ZdrojovyDoklad { typDokladu = TypZdrojovehoDokladu.Objednavka_prijata } };
            vyd.zdrojovy.polozky.Add(new PolozkaDokladu(101, 0, null, null, null) { PolIDorig = 3, mnozstviPozadovane = 5 });
            vyd.PrenesZdrojovyDoCiloveho();
            Assert.Contains("<vyd:quantity>5</vyd:quantity>", vyd.getDocument("GarbeBex"));
        }
    }
}
