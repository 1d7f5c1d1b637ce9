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
        }
    }
}
