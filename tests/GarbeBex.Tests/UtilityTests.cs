/*
 * Exercises the Tools helpers in one test. A settings object is flattened to a property
 * dictionary, turned into alnenexConstants' string form and back, and written into a fresh
 * instance. After that, the Pohoda settings parser, XML and JSON cloning, CSV splitting, warranty
 * text, diacritics removal and rounding are each checked against fixed expectations. The nested
 * Zarizeni and Nastaveni types give the round trip a wide mix of members: scalars, a nullable, an
 * enum, an array, an Encoding, a list of objects, a get-only object and two members marked to be
 * skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    public class UtilityTests
    {
        public enum Rezim { Zadny, Bluetooth, Broadcast }

        public class Zarizeni
        {
            public string Name { get; set; }
            public int Kanal { get; set; }
        }

        public class Nastaveni
        {
            public string XGateAdresa { get; set; }
            public int XGatePort { get; set; }
            public bool XGateEncrypt { get; set; }
            public double Vaha { get; set; }
            public int? Limit { get; set; }
            public Rezim Ctecka { get; set; }
            public string[] Tiskarny { get; set; }
            public Encoding Kodovani { get; set; }
            public List<Zarizeni> Parovana { get; set; }
            /// <summary>
            /// Has no setter, so the round trip must fill the instance created here rather than
            /// assign a new one; the check at the end of the property block depends on that.
            /// </summary>
            public Zarizeni Vychozi { get; } = new Zarizeni();
            [JsonIgnore] public string Docasne { get; set; }
            [ConfigDontStore] public string _HesloNastaveni { get; set; }
        }

        [Fact]
        public void PropertyPersistenceRoundTrip_AndHelperRules()
        {
            var puvodni = new Nastaveni
            {
                XGateAdresa = "127.0.0.1", XGatePort = 3901, XGateEncrypt = true, Vaha = 12.5, Limit = 7, Ctecka = Rezim.Broadcast,
                Tiskarny = new[] { "Sklad", "Expedice" }, Kodovani = Encoding.GetEncoding(1250), Docasne = "x", _HesloNastaveni = "heslo",
                Parovana = new List<Zarizeni> { new Zarizeni { Name = "Čtečka 1", Kanal = 1 }, new Zarizeni { Name = "Čtečka 2", Kanal = 2 } },
            };
            puvodni.Vychozi.Name = "Čtečka 2";
            puvodni.Vychozi.Kanal = 2;

            var vlastnosti = Tools.GetProperties(puvodni);
            Assert.False(vlastnosti.ContainsKey("Docasne"));
            Assert.True(vlastnosti.ContainsKey("_HesloNastaveni")); // Tools ignores ConfigDontStore: its caller leaves such members out
            var nacteno = new Nastaveni();
            // Goes through the string form, not only the dictionary, so any value that cannot be
            // written to and read back from text fails here.
            Tools.SetProperties(nacteno, alnenexConstants.GetPropertiesFromString(alnenexConstants.GetStringFromProperties(vlastnosti)));
            // Kodovani is compared by WebName because a restored Encoding need not be the same
            // object. Docasne must come back null because JsonIgnore kept it out of the
            // dictionary.
            Assert.Equal(("127.0.0.1", 3901, true, 12.5, (int?)7, Rezim.Broadcast, "windows-1250", null, "heslo"),
                (nacteno.XGateAdresa, nacteno.XGatePort, nacteno.XGateEncrypt, nacteno.Vaha, nacteno.Limit, nacteno.Ctecka, nacteno.Kodovani?.WebName, nacteno.Docasne, nacteno._HesloNastaveni));
            Assert.Equal(puvodni.Tiskarny, nacteno.Tiskarny);
            Assert.Equal(new[] { ("Čtečka 1", 1), ("Čtečka 2", 2) }, nacteno.Parovana.Select(z => (z.Name, z.Kanal)));
            Assert.Equal(("Čtečka 2", 2), (nacteno.Vychozi.Name, nacteno.Vychozi.Kanal));

            var enc = Encoding.GetEncoding(1250);
            // Ten zero bytes lead the blob, then each string follows a single byte holding its
            // encoded length; the strings alternate key, value, key, value.
            var blob = new List<byte>(new byte[10]);
            foreach (string s in new[] { "plna_cesta_databaze_pohoda", @"C:\Účetnictví\Data", "ico", "12345678" })
            {
                blob.Add((byte)enc.GetByteCount(s));
                blob.AddRange(enc.GetBytes(s));
            }
            var pohoda = Tools.GetPohodaSettings(enc.GetString(blob.ToArray()));
            Assert.Equal(@"C:\Účetnictví\Data", pohoda["plna_cesta_databaze_pohoda"]);
            Assert.Equal("12345678", pohoda["ico"]);

            var kopieXml = Tools.CloneXML(puvodni.Vychozi);
            var kopieJson = Tools.CloneJSON(puvodni.Parovana);
            Assert.NotSame(puvodni.Vychozi, kopieXml);
            Assert.Equal(("Čtečka 2", 2), (kopieXml.Name, kopieXml.Kanal));
            Assert.NotSame(puvodni.Parovana[0], kopieJson[0]);
            Assert.Equal(new[] { "Čtečka 1", "Čtečka 2" }, kopieJson.Select(z => z.Name));

            // A quoted field keeps its inner comma, and two adjacent commas give an empty field
            // rather than being merged.
            Assert.Equal(new[] { "a", "b, c", "", "d" }, Tools.SplitCSV("a,\"b, c\",,d"));
            Assert.Equal(new[] { "", "b" }, Tools.SplitCSV(",b"));

            // Each pair is (count, unit selector). The expected texts show the Czech plural
            // changing with the count, e.g. 3 gives "měsíce" but 24 gives "měsíců", and 2 gives
            // "roky" but 5 gives "let".
            Assert.Equal(new[] { "neuvedeno", "není", "doživotní", "1 den", "3 měsíce", "24 měsíců", "2 roky", "5 let", "1 hodina" },
                new[] { (0, -1), (0, 1), (0, 5), (1, 2), (3, 3), (24, 3), (2, 4), (5, 4), (1, 6) }.Select(z => Tools.GetZaruka(z.Item1, z.Item2)));

            Assert.Equal("Prilis zlutoucky kun upel dabelske ody", Tools.RemoveDiacritics("Příliš žluťoučký kůň úpěl ďábelské ódy"));

            // Halves round away from zero in both signs (2.5 to 3, -2.5 to -3). A negative digit
            // count rounds left of the point: 1249 to 1200 but 1250 to 1300.
            Assert.Equal(new[] { 3, -3, 1.3, -1.3, 1.2, -1.2, 1200, 1300, -1300 },
                new[] { (2.5, 0), (-2.5, 0), (1.25, 1), (-1.25, 1), (1.24, 1), (-1.24, 1), (1249.0, -2), (1250.0, -2), (-1250.0, -2) }
                    .Select(z => Tools.MyRound(z.Item1, z.Item2)));
        }
    }
}
