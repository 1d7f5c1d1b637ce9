// Tests of the library's POHODA jobs beyond the app (shared/LIBRARY.md "Jobs by purpose" 2–8 and 10) through its own code
// (PohodaDB, PohodaDoklad, XMLgateClient) against the XMLgate stand-in; expected values come from the demo rows of
// stubs/XmlGate/Demo/GB_CENT.sql (the reasoning is in the comments).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    /// <summary>
    /// xUnit builds one fixture for all tests in this class but a new class instance for each test.
    /// Every test therefore gets its own temp folder, and Dispose runs after each test.
    /// </summary>
    public class PohodaJobsTests : IClassFixture<XmlGateFixture>, IDisposable
    {
        private readonly XmlGateFixture F;
        /// <summary>
        /// A fresh Guid per instance keeps each test's documents and downloads apart from the other
        /// tests.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "pohoda-jobs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read once per test run. The two-digit year in Rok builds expected document numbers such
        /// as "OP" + "26" + "0001" in 2026.
        /// </summary>
        private static readonly DateTime Dnes = DateTime.Today;
        private static readonly string Rok = Dnes.ToString("yy");

        public PohodaJobsTests(XmlGateFixture fixture)
        {
            F = fixture;
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            // Errors are swallowed, for example a file still held open, so cleanup never fails a
            // test that passed.
            try { Directory.Delete(temp, true); } catch { }
        }

        /// <summary>PohodaDB na GB_CENT se sazbami DPH 12 / 21 % a složkou dokumentů v dočasné složce testu.</summary>
        private PohodaDB Pohoda(string db = "GB_CENT")
        {
            PohodaDB p = F.NovaPohoda(db);
            // These VAT rates drive the expected prices below; for example 90 × 1.21 = 108.9.
            p.NastavSazbyDPH(0.12, 0.21, 0);
            // Documents are written under the test's temp folder so that Dispose removes them.
            p.nastaveniPohody.cestaDocu = Path.Combine(temp, "dokumenty");
            return p;
        }

        /// <summary>
        /// Joins one row of a 2-D SQL result with "|"; for example the columns novak, True and 2026
        /// give "novak|True|2026".
        /// </summary>
        private static string Radek(string[,] a, int r) => string.Join("|", Enumerable.Range(0, a.GetLength(1)).Select(i => a[r, i]));

        /// <summary>
        /// Invariant formatting keeps "." as the decimal separator on any culture, and "0.###"
        /// drops trailing zeros, so 108.90 prints as "108.9".
        /// </summary>
        private static string C(Cena c) =>
            FormattableString.Invariant($"{c.jednotkovaCena:0.###}|{c.sleva:0.##}|{c.cenaIDS}|{c.infoCena:0.###}|{c.infoCenaSDPH:0.###}|{c.sazbaDPH}|{c.infoKodCM}");

        [Fact]
        public void FirmaANastaveni()
        {
            PohodaDB p = Pohoda();
            Assert.Equal(("11111111", "66666666", "CZ"), (p.getIC(), p.getIC("GB_FB"), p.GetLokalizace()));
            Assert.True(p.IsMSSQL);
            // GB_sys.Firma.JeDatUzav: centrála ne, farma FB po datové uzávěrce
            Assert.False(p.JePoDatoveUzaverce());
            Assert.True(Pohoda("GB_FB").JePoDatoveUzaverce());
            Assert.Equal("GarbeBex farma SL", p.JmenoFirmy("GB_SL"));
            Assert.Equal(("novak", "dvorak"), (p.zjistiZkratkuUzivatele("Jan Novák"), p.zjistiZkratkuUzivatele("DVORAK")));
            var s = p.GetGlobalSettings();
            Assert.Equal(new[] { "Firma=GarbeBex centrála", "ICO=11111111", "Mena=CZK" }, s.Select(x => x.Key + "=" + x.Value));
            Assert.Equal(new[] { "EXP", "VIP" }, p.GetStitky().Select(x => x.IDS));
            Stitek st = Assert.Single(p.GetStitky("RelAg = 11"));
            Assert.Equal(("Expedovat", "#FF8000"), (st.nazev, st.ColorString));
            // agenda VTbPLUSUSR má 3 sloupce hlavičky a žádné položky; VTbBalni není v sVP
            Assert.Equal((1, 2, 0), (p.UzivAgendaTest("PLUSUSR", 3, 0), p.UzivAgendaTest("PLUSUSR", 4, 0), p.UzivAgendaTest("Balni", 0, 0)));
            Assert.Equal((1, 0), (p.ZjistiRelTpXX("OBJ", 1), p.ZjistiRelTpXX("SKPP", 1)));
        }

        [Fact]
        public void DokladyZPohody()
        {
            PohodaDB p = Pohoda();
            var d = new PohodaDoklad { typDokladu = TypDokladu.Vydejka };
            Assert.True(d.NactiZdrojovyDoklad(p, "OBJ", 1, true, true));
            ZdrojovyDoklad z = d.zdrojovy;
            Assert.Equal((TypZdrojovehoDokladu.Objednavka_prijata, "OP" + Rok + "0001", "OBJ-H-0815"), (z.typDokladu, z.cisloDokladu, z.dokladDokladu));
            Adresa a = d.fakturacniAdresa, da = d.dodaciAdresa;
            Assert.Equal("1|22222222|CZ22222222|Potraviny Hruška s.r.o.|Jana Hrušková|Dlouhá 12|11000|Praha|+420 222 111 000",
                string.Join("|", a.id, a.ico, a.dic, a.firma, a.jmeno, a.ulice, a.psc, a.obec, a.tel));
            Assert.Equal("Potraviny Hruška - prodejna Smíchov|Karel Hruška|Nádražní 8|15000|Praha 5", string.Join("|", da.firma, da.jmeno, da.ulice, da.psc, da.obec));
            Assert.Equal(("EXPEDICE", "Týdenní objednávka", "Dodat do 10:00", "Platí po dodání"), (d.stredisko.IDS, z.textDokladu, z.poznamka, z.interniPoznamka));
            // řádky objednávky 1: brambory myté 120 ks se šarží CB2601 (expirace ze SKzVC), loupané 160 ks
            PolozkaDokladu b = z.polozky[0], l = z.polozky[1];
            Assert.Equal(2, z.polozky.Count);
            Assert.Equal((1L, 1, "BRM-25", 120.0, 0.0, "CB2601", TypEvidencnihoCisla.Sarze, "CENT"),
                (b.PolIDorig, b.SKzID, b.SKzIDS, b.mnozstviPozadovane, b.mnozstviPreneseno, b.vCislo, b.typEvCisla, b.sklad.IDS));
            Assert.Equal(DateTime.Parse(p.sqlToOne("select DatExp from SKzVC where VCislo = 'CB2601'")), b.expirace);
            Assert.Equal((2L, "Brambory loupané 10 kg", 160.0, "ks"), (l.PolIDorig, l.nazev, l.mnozstviPozadovane, l.jednotka));

            // volitelné parametry agendy objednávek (sVP.RelVpTb 7): text, středisko z číselníku; VPrInterni (RelTyp 10) se vynechá
            d.NactiParametry(p, null);
            Assert.Equal(new[] { "VPrTrasa=Trasa Praha", "RefVPrStr=EXPEDICE" }, z.volitelneParametry.Select(x => x.nazev + "=" + x.hodnota));
            Assert.Equal("VPrBaleni=paleta EUR", string.Join(",", b.volitelneParametry.Select(x => x.nazev + "=" + x.hodnota)));
            Assert.Empty(l.volitelneParametry);

            // záloha ZF 12 100 Kč: úhrada 6 050 s daňovým dokladem (5 000 + DPH 1 050) a neuhrazený zbytek 12 100 − 6 050
            d.NactiZalohyKPOBJ(p, 1, true);
            Assert.Equal(new[] { "-5000|-1050|Zakladni|DZ" + Rok + "0001", "-6050|0|Nulova|" }, d.zalohy.Select(x => $"{x.castkaZaklad}|{x.castkaDPH}|{x.sazbaDPH}|{x.cisloDD}"));

            // After the transfer the source document is cleared, and the requested quantities (120
            // and 160) become the target quantities.
            d.PrenesZdrojovyDoCiloveho();
            Assert.Null(d.zdrojovy);
            Assert.Equal(new[] { 120.0, 160.0 }, d.polozky.Select(x => x.mnozstvi));
            Assert.Equal("Týdenní objednávka", d.textDokladu);

            // adresa odběratele 1 (s doplňkovými informacemi; na adrese dodací adresa není) a jeho dodací adresa z ADdodaci
            var ad = new PohodaDoklad();
            ad.NactiHlavicku(p, "AD", 1, true);
            ad.NactiDodaciAdresu(p, 1);
            Assert.Equal("1|22222222|Potraviny Hruška s.r.o.|Dlouhá 12|-1|1|Potraviny Hruška - prodejna Smíchov|Karel Hruška|15000|+420 222 111 222",
                string.Join("|", ad.fakturacniAdresa.id, ad.fakturacniAdresa.ico, ad.fakturacniAdresa.firma, ad.fakturacniAdresa.ulice, ad.zakazka.ID,
                    ad.dodaciAdresa.id, ad.dodaciAdresa.firma, ad.dodaciAdresa.jmeno, ad.dodaciAdresa.psc, ad.dodaciAdresa.tel));
            // hlavička z dodací adresy ADdodaci 1: odběratel z její adresy AD 1, dodací adresa z ADdodaci
            var dd = new PohodaDoklad();
            dd.NactiHlavicku(p, "ADdodaci", 1, true);
            Assert.Equal("1|22222222|Potraviny Hruška s.r.o.|1|Potraviny Hruška - prodejna Smíchov|Nádražní 8",
                string.Join("|", dd.fakturacniAdresa?.id, dd.fakturacniAdresa?.ico, dd.fakturacniAdresa?.firma, dd.dodaciAdresa?.id, dd.dodaciAdresa?.firma, dd.dodaciAdresa?.ulice));

            // dva doklady v jednom dataPacku; datum po konci účetního roku (SKONFIG.DatRokDo) zapíše přelom uživatele do sPrelom
            var doklady = new[] { 1, 2 }.Select(i =>
            {
                // 5 January of next year lies past the end of the accounting year. The "yy" series
                // then resolves to next year, for example "PRI27" in 2026.
                var x = new PohodaDoklad { typDokladu = TypDokladu.Prijemka, datumVystaveni = new DateTime(Dnes.Year + 1, 1, 5), ciselnaRada = new IdIdsPair(-1, "PRIyy") };
                x.polozky.Add(new PolozkaDokladu(i, 10, null, null, null));
                return x;
            }).ToList();
            string xml = p.getDokladyXml(doklady, "Jan Novák");
            Assert.Equal(2, Regex.Matches(xml, "<dat:dataPackItem ").Count);
            Assert.Equal(2, Regex.Matches(xml, "<typ:ids>PRI" + (Dnes.Year + 1) % 100 + "</typ:ids>").Count);
            Assert.Contains("ico=\"11111111\"", xml);
            // The user name "Jan Novák" is stored by its abbreviation "novak", as FirmaANastaveni
            // shows.
            Assert.Equal("novak|True|" + Dnes.Year, Radek(p.sqlToArray("select UsIDS, IsPrelom, UsRok from sPrelom"), 0));
        }

        [Fact]
        public void OdlozeniImportAEvidenceOdeslanehoDokladu()
        {
            PohodaDB p = Pohoda();
            // odložený doklad k objednávce 2 (řádky 3 a 4) se vrátí s texty z objednávky, cenou a pracovníkem, který položku vložil
            var odl = new PohodaDoklad { typDokladu = TypDokladu.Vydejka, zdrojovy = new ZdrojovyDoklad { typDokladu = TypZdrojovehoDokladu.Objednavka_prijata, idDokladu = 2 } };
            // Cena(100, 2, 21) comes back below as unit price 100, VAT rate 2 and 21 %. PolIDorig
            // ties each line to order rows 3 and 4.
            odl.polozky.Add(new PolozkaDokladu(2, 50, new Cena(100, 2, 21), null, null) { PolIDorig = 3, vlozil = new PrihlasenyUzivatel { id = 1 } });
            odl.polozky.Add(new PolozkaDokladu(3, 40, null, "CIB-0911", Dnes.AddDays(20)) { PolIDorig = 4 });
            Assert.True(p.odlozDoklad(odl));
            List<PolozkaDokladu> zpet = p.nactiPolozkyOdlozenehoDokladu(2, 11);
            Assert.Equal(2, zpet.Count);
            // The weight of 10 is per piece of the 10 kg bag. The same figure feeds the package
            // net weight below.
            Assert.Equal((3L, 2, "Brambory loupané 10 kg", 50.0, 100.0, 2, 21.0, "Jan Novák", 10.0),
                (zpet[0].PolIDorig, zpet[0].SKzID, zpet[0].nazev, zpet[0].mnozstvi, zpet[0].cena.jednotkovaCena, zpet[0].cena.sazbaDPH, zpet[0].cena.procentaDPH, zpet[0].vlozil?.celeJmeno, zpet[0].hmotnost));
            Assert.Equal((4L, "CIB-05", 40.0, "CIB-0911", Dnes.AddDays(20)), (zpet[1].PolIDorig, zpet[1].SKzIDS, zpet[1].mnozstvi, zpet[1].vCislo, zpet[1].expirace));

            // dataPack s příjemkou obalů: XPath odpovědi dává číslo dokladu, šarže je naskladněná
            var pri = new PohodaDoklad { typDokladu = TypDokladu.Prijemka, ciselnaRada = new IdIdsPair(-1, "PFB" + Rok), ico = "11111111" };
            pri.polozky.Add(new PolozkaDokladu(5, 100, null, "OBK-2602", null));
            // The XPath takes the produced document number from the import response. This is the
            // first number of the PFB series this year.
            Assert.Equal("PFB" + Rok + "0001", p.performXMLimport(pri.getDocument("GarbeBex"), "GarbeBex", 0, false, "//rdc:producedDetails/rdc:number"));
            // The batch stock equals the 100 received pieces.
            Assert.Equal("100", p.sqlToOne("select StavVC from SKzVC where RefAg = 5 and VCislo = 'OBK-2602'"));

            // výdejka 10 + 10 ks k objednávce 1 do balíku B1, s RFID štítky položek; po odeslání balní list a TIDy
            var vyd = new PohodaDoklad { typDokladu = TypDokladu.Vydejka, ciselnaRada = new IdIdsPair(-1, "VP" + Rok), vazbyPresPohoduLink = true };
            Assert.True(vyd.NactiZdrojovyDoklad(p, "OBJ", 1, false, true));
            vyd.balniListy.Add(new BalniList { Oznaceni = "B1" });
            foreach (PolozkaDokladu z in vyd.zdrojovy.polozky)
            {
                var pol = (PolozkaDokladu)z.Clone();
                pol.mnozstvi = 10;
                pol.balniListy.Add(new BalniListPol { Oznaceni = "B1", Mnozstvi = 10 });
                // Appending SKzID gives each line its own TID key, so the two lines do not share
                // one tag.
                pol.TIDs["E200000" + z.SKzID] = true;
                // Read back below as unit price 100, discount 5 %, VAT rate 2 and price including
                // VAT.
                pol.cena = new Cena(100, 2, 21, true, 5);
                vyd.polozky.Add(pol);
            }
            StavImportuDokladu s = p.odesliDoklad(vyd);
            Assert.Equal((StavImportu.Ok, "VP" + Rok + "0001"), (s.stav, s.dokladCislo));
            string[,] radky = p.sqlToArray($"select ID, KcJedn, Sleva, RelSzDPH, SDPH from SKPVpol where RefAg = {s.dokladID} order by ID");
            // The range starts at 1 to skip column 0, the generated line ID; that ID is only used
            // as a reference in the package and RFID rows.
            Assert.Equal("100|5|2|True", string.Join("|", Enumerable.Range(1, 4).Select(i => radky[0, i])));
            p.UlozBalniListy(false, vyd, "Jan Novák", s.dokladCislo, false);
            // hlavička balíku: doklady, dodací adresa výdejky (z objednávky), netto 10 × 25 kg + 10 × 10 kg = 350 (brutto nezadané = netto)
            Assert.Equal($"B1|Jan Novák|Výdejka dle obj.|VP{Rok}0001|Potraviny Hruška - prodejna Smíchov|Nádražní 8|350|350",
                Radek(p.sqlToArray("select VPrCisloBaliku, VPrVytvoril, VPrDoklady, VPrCislaDokladu, VPrFirma2, VPrUlice2, VPrVahaNetto, VPrVahaBrutto from VTbBalni"), 0));
            string[,] bp = p.sqlToArray("select VPrRefAgRad, VPrRefSKz, VPrMnozstvi, VPrIDS, VPrVCislo, VPrRelAgID from VTbBalniPol order by ID");
            Assert.Equal(new[] { radky[0, 0] + "|1|10|BRM-25|CB2601|7", radky[1, 0] + "|2|10|BRL-10||7" }, new[] { Radek(bp, 0), Radek(bp, 1) });

            // položka ze dvou zdrojových řádků po 10 ks v balících 5, 8 a 7: každý balík bere, co na řádcích zbývá
            var dva = new PohodaDoklad { typDokladu = TypDokladu.Vydejka };
            var pd = new PolozkaDokladu(1, 20, null, null, null) { puvodniDoklady = [new SeskupeniDokladu { Mnozstvi = 10 }, new SeskupeniDokladu { Mnozstvi = 10 }] };
            foreach (var (b, m) in new[] { ("B2", 5), ("B3", 8), ("B4", 7) })
            {
                dva.balniListy.Add(new BalniList { Oznaceni = b });
                pd.balniListy.Add(new BalniListPol { Oznaceni = b, Mnozstvi = m });
            }
            dva.polozky.Add(pd);
            p.UlozBalniListy(false, dva, "Jan Novák", "VP1", true);
            // Worked for 20 pieces over two rows of 10. B2 takes 5 from row one (5|0). B3 takes
            // the remaining 5 there and 3 from row two (5|3). B4 takes the 7 left on row two
            // (0|7).
            Assert.Equal("5|0|5|3|0|7", string.Join("|", p.sqlToArray("select VPrMnozstvi from VTbBalniPol where RefAg in (select ID from VTbBalni where VPrCisloBaliku in ('B2', 'B3', 'B4')) order by ID").Cast<string>()));

            p.UlozTIDs(false, vyd, true);
            string[,] t = p.sqlToArray("select RefAg, VPrRelOP, VPrRelAgId, VPrRefPol from VTbRFIDpol order by ID");
            Assert.Equal(new[] { "1|2|7|" + radky[0, 0], "2|2|7|" + radky[1, 0] }, new[] { Radek(t, 0), Radek(t, 1) });
            string[,] r = p.sqlToArray("select VPrSklad, VPrID from VTbRFID order by ID");
            Assert.Equal(new[] { "-1|", "-1|", "1|2" }, Enumerable.Range(0, 3).Select(i => Radek(r, i)));
        }

        [Fact]
        public void CenyKurzyZalohyASarze()
        {
            PohodaDB p = Pohoda();
            // loupané brambory (základní cena 100 bez DPH, DPH 21 %) pro odběratele 4 s ceníkem VO (90, odvozen od základního):
            // uvedená sleva = 100 − 90 / 1 = 10 %, bez DPH 90, s DPH 121 × 0,9 = 108,9; prošlá akce za 30 Kč se nepoužije
            Assert.Equal("100|10|VO|90|108.9|2|CZK", C(p.zjistiProdejniCenuNOVE(2, 4, -1, "CZK", 1, false, true)));
            // odběratel 2 bez ceníku se slevou 5 % na vše: 100 × 0,95 = 95, s DPH 114,95 (sleva započtená v ceně)
            Assert.Equal("95|0|Sl. na vše|95|114.95|2|CZK", C(p.zjistiProdejniCenuNOVE(2, 2, -1, "CZK", 1, false, false)));
            // cibule (50, VO 45) pro odběratele 4: běžící akce 40 < 45 vyhrává, ZPC 50 se slevou 100 − 40 / 0,5 = 20 %, s DPH 60,5 × 0,8 = 48,4
            Assert.Equal("50|20|Cen. akce|40|48.4|2|CZK", C(p.zjistiProdejniCenuNOVE(3, 4, -1, "CZK", 1, false, true)));
            // starý výpočet: cena ceníku VO přímo, 90 × 1,21 = 108,9
            Assert.Equal("90|0|VO|90|108.9|2|CZK", C(p.zjistiProdejniCenu(2, 4, -1, "CZK", 1, false, true)));
            // nákup surových brambor od dodavatele 3: 48 Kč za 10 kg → 4,8 Kč/kg, v EUR při kurzu 24: 0,2; DPH snížená 12 % → 0,224
            Assert.Equal("0.2|0|Nákupní|0.2|0.224|1|EUR", C(p.zjistiNakupniCenu(7, 3, 1, "CZK", 24, false)));
            // komplet BAL-MIX, řádek 4 (loupané brambory) v ceníku VO odběratele 4: 85, s DPH 102,85
            Assert.Equal("85|0||85|102.85|2|CZK", C(p.getPriceFromKompletForCustomer(4, 2, 4, -1, "CZK", 1, false)));
            // v EUR při kurzu 25: částka i měna ceny v EUR
            Cena eurVO = p.zjistiProdejniCenuNOVE(2, 4, 1, "CZK", 25, false, true), eurKomplet = p.getPriceFromKompletForCustomer(4, 2, 4, 1, "CZK", 25, false);
            // Worked: 100 / 25 = 4 and the VO price 90 / 25 = 3.6.
            Assert.Equal(("4|10|VO|3.6|4.36|2|EUR", 1), (C(eurVO), eurVO.idCiziMena));
            Assert.Equal(("3.4|0||3.4|4.114|2|EUR", 1), (C(eurKomplet), eurKomplet.idCiziMena));

            // kurz EUR dnes není, platí poslední dřívější (včera 24,6); HUF přesně ke dni kurzovního lístku 1: 6,5 za 100
            Kurz eur = p.GetKurzLast("EUR", Dnes);
            Assert.Equal((24.6, 1.0), (eur.Hodnota, eur.Mnozstvi));
            // 6.5 per 100 units gives a resulting rate of 0.065, compared to 6 decimal places.
            Assert.Equal(0.065, p.GetKurzLast(2, DateTime.Parse(p.sqlToOne("select DATUM from SCKURS where ID = 1"))).VyslednyKurz, 6);
            Assert.Null(p.GetKurzLast("USD", Dnes));

            // ZaokrFV: typ = % 64 (1 matematicky, 2 nahoru, 3 dolů), řád = (% 256) / 64 (0 koruny, 1 padesátníky, 2 desetníky)
            Assert.Equal(new[] { 13, 12.5, 12.4, 12 }, new[] { p.ZaokrouhliDleZaokrFV(12.5, 1), p.ZaokrouhliDleZaokrFV(12.3, 65), p.ZaokrouhliDleZaokrFV(12.31, 130), p.ZaokrouhliDleZaokrFV(12.9, 3) });

            // zálohy k objednávce 1 do 8 000: nejdřív daňový doklad k úhradě (5 000 + 1 050 = 6 050), z neuhrazené části zbývá 1 950
            Assert.Equal(new[] { "-5000|-1050|Zakladni|21", "-1950|0|Nulova|0" },
                p.nactiZalohy(1, false, 8000).Select(x => $"{x.castkaZaklad}|{x.castkaDPH}|{x.sazbaDPH}|{x.procentaDPH}"));

            VCinfo vc = p.zjistiInfoVC(4, "OBP-2501");
            Assert.Equal((1, "OBP-2501", 2000.0, false), (vc.TypVC, vc.VCislo, vc.StavVC, vc.SkMinus));
            vc = p.zjistiInfoVC(1, "NOVA", Dnes);   // šarže ještě není: typ ze zásoby, stav 0, zadaná expirace
            Assert.Equal((1, 0.0, (DateTime?)Dnes), (vc.TypVC, vc.StavVC, vc.Expirace));

            // ceník VO v EUR s kurzem 25 v hlavičce (skupina kurz nemá): komplet 85 EUR = 2 125 Kč
            p.sqlUpdate("update SkCeny set RefCM = 1, CmKurs = 25 where ID = 2");
            Assert.Equal("2125|0||2125|2571.25|2|CZK", C(p.getPriceFromKompletForCustomer(4, 2, 4, -1, "CZK", 1, false)));
            // VO s DPH: cibule 50 s DPH = 41,32 bez DPH, akce 40 bez DPH je levnější
            p.sqlUpdate("update SkCeny set RefCM = null, CmKurs = null, SDPH = 1 where ID = 2");
            p.sqlUpdate("update SKzCn set ProdejC = 50 where RefAg = 3 and RefSkCeny = 2");
            Assert.Equal("40|0|Cen. akce|40|48.4|2|CZK", C(p.zjistiProdejniCenu(3, 4, -1, "CZK", 1, false, true)));
            p.sqlUpdate("update SkCeny set SDPH = 0 where ID = 2");
            p.sqlUpdate("update SKzCn set ProdejC = 45 where RefAg = 3 and RefSkCeny = 2");
        }

        [Fact]
        public void CiselneRady()
        {
            PohodaDB p = Pohoda();
            // agenda přijatých objednávek (RelCrAg 21): výchozí řada z sVP.RelCR (OPyyyy) má přednost před letošní OPyy; OPSTARA je loňská
            IdIdsNazevPair r = p.NacistCiselnouRadu(21);
            Assert.Equal(("OPyyyy", "00001"), (r.IDS, r.nazev));
            Assert.Equal("OPyy", p.NacistCiselnouRadu(21, false, "sCRady.Rok is not null").IDS);
            // Generating consumes the number, so the next call on the same series returns 00002.
            // These asserts depend on their order.
            Assert.Equal("OP" + Dnes.Year + "00001", p.GenerovatCislo(21));
            Assert.Equal("OP" + Dnes.Year + "00002", p.GenerovatCislo("OPyyyy"));
            Assert.Equal("OP" + Rok + "0001", p.GenerovatCislo("OPyy"));
            // Assert.Throws needs the exact type, so an unknown series must throw a plain
            // Exception rather than a subclass.
            Assert.Throws<Exception>(() => p.GenerovatCislo("NENI"));
        }

        [Fact]
        public void SouboryAPrilohy()
        {
            PohodaDB p = Pohoda();
            // 2 + 256 = 258 bytes covering every byte value, so any text conversion on the way
            // would change the content.
            byte[] data = Encoding.ASCII.GetBytes("GB").Concat(Enumerable.Range(0, 256).Select(i => (byte)i)).ToArray();
            string soubor = Path.Combine(temp, "data.bin"), zpet = Path.Combine(temp, "zpet.bin");
            File.WriteAllBytes(soubor, data);
            Assert.True(p.uploadFile(soubor, "prenos/data.bin", false));
            // The .txt copy gives the "*.bin" filter something to exclude.
            Assert.True(p.uploadFile(soubor, "prenos/data.txt", false));
            ListFileInfo f = Assert.Single(p.listFiles("prenos", false, "*.bin"));
            Assert.Equal(("data.bin", 258L), (f.Name, f.Size));
            Assert.True(p.downloadFile("prenos/data.bin", false, zpet));
            Assert.Equal(data, File.ReadAllBytes(zpet));
            // A folder that does not exist yields null, not an empty list.
            Assert.Null(p.listFiles("neni", false));
            // velký soubor: odpověď o mnoha stech čtení ze socketu
            byte[] velky = new byte[20 << 20];
            new Random(1).NextBytes(velky);
            // Written straight into the gateway's data folder, bypassing upload, to test only the
            // download of a large reply.
            File.WriteAllBytes(Path.Combine(F.DataFolder, "prenos", "velky.bin"), velky);
            Assert.True(p.downloadFile("prenos/velky.bin", false, zpet));
            Assert.Equal(velky, File.ReadAllBytes(zpet));

            // přílohy objednávky 1: složka agendy / řada / číslo dokladu, zapsaná jednou do DocDirs
            Assert.True(p.UlozDokument("OBJ", 1, "objednavka.pdf", data));
            Assert.True(p.UlozDokument(TypDokladu.Objednavka_prijata, 1, "potvrzeni.pdf", data));
            string[,] dd = p.sqlToArray("select Dir from DocDirs where RelAgID = 11 and RelID = 1");
            // Both attachments of order 1 share one DocDirs row, and its folder is built from the
            // OPyy series and the document number.
            Assert.Equal(Path.Combine(@"Fakturace\Přijaté objednávky", "OPyy", "OP" + Rok + "0001"), Assert.Single(dd.Cast<string>()));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(p.nastaveniPohody.cestaDocu, dd[0, 0], "objednavka.pdf")));
            Assert.True(File.Exists(Path.Combine(p.nastaveniPohody.cestaDocu, dd[0, 0], "potvrzeni.pdf")));

            // přílohy adresáře: složka podle IČ (obsah zapsaný, soubor přesunutý)
            string vizitka = Path.Combine(temp, "vizitka.png");
            File.WriteAllBytes(vizitka, data);
            Assert.True(p.UlozDokumentCiselniky(TypCiselniku.Adresar, 1, "smlouva.pdf", data));
            Assert.True(p.UlozDokumentCiselniky(TypCiselniku.Adresar, 2, vizitka, true));
            // The last argument moves the file instead of copying it.
            Assert.False(File.Exists(vizitka));
            dd = p.sqlToArray("select Dir from DocDirs where RelAgID = 1 order by RelID");
            // The folders are named after the ICO of addresses 1 and 2.
            Assert.Equal(new[] { Path.Combine(@"Adresář\Adresář", "22222222"), Path.Combine(@"Adresář\Adresář", "33333333") }, dd.Cast<string>());
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(p.nastaveniPohody.cestaDocu, dd[0, 0], "smlouva.pdf")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(p.nastaveniPohody.cestaDocu, dd[1, 0], "vizitka.png")));

            // obrázky zásoby 1 v úložišti brány (images/<databáze>/<ID zásoby>)
            Assert.True(p.uploadFile(soubor, "images/GB_CENT/1/1.jpg", false));
            Assert.True(p.uploadFile(soubor, "images/GB_CENT/1/2.jpg", false));
            Assert.Equal((2, 0), (p.GetSKzImageCount(1), p.GetSKzImageCount(2)));
            Assert.Equal(data, (byte[])p.GetSKzImage(1, 1, 100, 100)?.Tag);
            Assert.Null(p.GetSKzImage(1, 2, 100, 100));
        }

        [Fact]
        public void TiskAPdf()
        {
            PohodaDB p = Pohoda();
            Func<TiskInfo, string> T = x => $"{x.typDokladu}|{x.idDokladu}|{x.idSestavy}|{x.nazevTiskarny}|{x.pocetKopii}";
            // "2x15@Printer,16" gives two jobs. The first is report 15 on Printer with 2 copies.
            // The second is report 16 on the default printer with 1 copy.
            List<TiskInfo> a = p.GetSestavyToPrint("2x15@Printer,16", 7, 1, 1, TypDokladu.Vydejka, "Tiskárna expedice");
            Assert.Equal(new[] { "Vydejka|7|15|Printer|2", "Vydejka|7|16|Tiskárna expedice|1" }, a.Select(T));
            // sestavy z SQL: objednávka #ZDROJID# = 1 odběratele #ADID# = 1 → 3 kopie sestavy 20 na tiskárnu etiket
            List<TiskInfo> b = p.GetSestavyToPrint("select top 1 '3x20@Tiskárna etiket' from OBJ where ID = #ZDROJID# and RefAD = #ADID#", 7, 1, 1, TypDokladu.Vydejka, "Tiskárna expedice");
            Assert.Equal(new[] { "Vydejka|7|20|Tiskárna etiket|3" }, b.Select(T));

            Assert.Equal(new[] { "Tiskárna expedice", "Tiskárna etiket" }, p.nactiDostupneTiskarny());
            Assert.False(p.vytiskniDoklad(a[0]));   // tiskárna "Printer" v POHODĚ není
            Assert.True(p.vytiskniDoklad(new List<TiskInfo> { a[1], b[0] }));
            // Sorted because Directory.GetFiles returns files in no guaranteed order.
            Assert.Equal(new[] { "printer=Tiskárna etiket|agenda=Vydejka|record=7|report=20|copies=3|", "printer=Tiskárna expedice|agenda=Vydejka|record=7|report=16|copies=1|" },
                Directory.GetFiles(Path.Combine(F.DataFolder, "prints"), "*.txt").Select(x => File.ReadAllText(x).Replace('\n', '|')).OrderBy(x => x));

            string pdf = p.generujDokladDoPDF("Vydejka", 15, 7);
            // Latin1 maps every byte to one character, so the binary PDF reads without decoding
            // errors.
            string obsah = File.ReadAllText(pdf, Encoding.Latin1);
            // Deleted before the asserts so a failing assert does not leave the file behind.
            File.Delete(pdf);
            Assert.StartsWith("%PDF-1.", obsah);
            Assert.EndsWith("%%EOF\n", obsah);
            Assert.Contains("(Agenda Vydejka, sestava 15, zaznam 7)", obsah);

            // příjemka odeslaná s tiskem: po importu sestava 30 nového záznamu na tiskárnu, sestava 31 do souboru PDF
            var pri = new PohodaDoklad { typDokladu = TypDokladu.Prijemka, cisloDokladu = "TISK1" };
            pri.polozky.Add(new PolozkaDokladu(5, 10, null, null, null));
            pri.tisk.Add(new TiskInfo { idSestavy = 30, nazevTiskarny = "Tiskárna etiket", pocetKopii = 2 });
            pri.tisk.Add(new TiskInfo { idSestavy = 31, cestaPDF = Path.Combine(temp, "prijemka.pdf") });
            StavImportuDokladu s = p.odesliDoklad(pri);
            Assert.Equal(StavImportu.Ok, s.stav);
            Assert.Contains($"printer=Tiskárna etiket|agenda=Prijemka|record={s.dokladID}|report=30|copies=2|",
                Directory.GetFiles(Path.Combine(F.DataFolder, "prints"), "*.txt").Select(x => File.ReadAllText(x).Replace('\n', '|')));
            Assert.Contains($"(Agenda Prijemka, sestava 31, zaznam {s.dokladID})", File.ReadAllText(Path.Combine(temp, "prijemka.pdf"), Encoding.Latin1));
        }

        [Fact]
        public void ExterniUlohyAOfflineDatabaze()
        {
            PohodaDB p = Pohoda();
            Assert.True(p.runExternalTask(1, "rok=2026 & sklad=\"CENT\""));
            Assert.False(p.runExternalTask(99, ""));

            // Worked: 3 + 256 = 259 bytes is the expected size. A database that does not exist
            // reports 0.
            byte[] sdf = Encoding.ASCII.GetBytes("SDF").Concat(Enumerable.Range(0, 256).Select(i => (byte)(255 - i))).ToArray();
            Directory.CreateDirectory(Path.Combine(F.DataFolder, "offline"));
            File.WriteAllBytes(Path.Combine(F.DataFolder, "offline", "TAB01.sdf"), sdf);
            var c = new XMLgateClient("127.0.0.1", F.Port, false, null);
            Assert.Equal((259.0, 0.0), (c.getOfflineDatabaseSize("TAB01"), c.getOfflineDatabaseSize("TAB99")));
            string f = c.getOfflineDatabaseFile("TAB01");
            Assert.Equal(sdf, File.ReadAllBytes(f));
            File.Delete(f);
        }
    }
}
