// Tests of the XMLgate jobs through the library's real client (PohodaDB, alnenexDataTable, PrihlasenyUzivatelEx)
// against the XMLgate stand-in with its demo data.
using System;
using System.Data;
using System.Linq;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    public class XmlGateTests : IClassFixture<XmlGateFixture>
    {
        private readonly XmlGateFixture F;
        /// <summary>
        /// Two-digit year, matching the year part of the number series used when documents are
        /// sent.
        /// </summary>
        private static readonly string Rok = DateTime.Today.ToString("yy");

        public XmlGateTests(XmlGateFixture fixture)
        {
            F = fixture;
        }

        [Fact]
        public void SqlPristupAAlnenexDataTable()
        {
            PohodaDB p = F.Pohoda;
            // The three-part name reaches another company database through the same connection
            // that defaults to GB_CENT.
            Assert.Equal("Brambory surové", p.sqlToOne("select Nazev from GB_FB.dbo.SKz where IDS = 'SUR-BRA'"));
            string[,] a = p.sqlToArray("select top 2 IDS, VPrObalPocet, VPrMnozSur, RefStruct from SKz where RelSkTyp = 5 order by ID desc");
            // Every value comes back as a string: a decimal uses a dot ("5.2") and an empty
            // RefStruct gives "", not null.
            Assert.Equal(new[] { "CIB-05", "100", "5.2", "" }, new[] { a[0, 0], a[0, 1], a[0, 2], a[0, 3] });
            Assert.Equal(2, a.GetLength(0));

            var t = new alnenexDataTable(p);
            Assert.True(t.DBLoadSQL("select ID, VPrJmeno, VPrHeslo, VPrNFC from VTbPLUSUSR", new[] { "ID" }));
            Assert.Equal(3, t.Rows.Count);
            // The table name and the autoincrement flag let DBSaveTable build the writes and copy
            // the ID generated by the database back into each new row; the ID reads that follow
            // depend on this.
            t.SQLTableName = "VTbPLUSUSR";
            t.SQLTablePKAutoincDB = true;
            Func<string, string, DataRow> novy = (jmeno, heslo) =>
            {
                DataRow n = t.NewRow();
                n["VPrJmeno"] = jmeno;
                n["VPrHeslo"] = heslo;
                t.Rows.Add(n);
                return n;
            };
            DataRow r = novy("Zkušební Uživatel", "4444"), s = novy("Smazaný Uživatel", "5555");
            Assert.True(t.DBSaveTable());
            // -1 is only the fallback if the ID was not filled in, which would then make the
            // lookup below return nothing.
            int id = r["ID"].ParseAsInt(-1), idS = s["ID"].ParseAsInt(-1);
            Assert.Equal("Zkušební Uživatel", p.sqlToOne($"select VPrJmeno from VTbPLUSUSR where ID = {id}"));
            // úprava, nový řádek a smazání v jednom uložení
            r["VPrNFC"] = "4567890123";
            DataRow n = novy("Nový Uživatel", "6666");
            s.Delete();
            // A modified, an added and a deleted row all go out in one save.
            Assert.True(t.DBSaveTable());
            Assert.Equal("4444", p.sqlToOne("select VPrHeslo from VTbPLUSUSR where VPrNFC = 4567890123"));
            int idN = n["ID"].ParseAsInt(-1);
            Assert.Equal("6666", p.sqlToOne($"select VPrHeslo from VTbPLUSUSR where ID = {idN}"));
            Assert.Equal("0", p.sqlToOne($"select count(*) from VTbPLUSUSR where ID = {idS}"));
            // A successful save accepts the changes, so the updated row is Unchanged and the next
            // save does not send it again.
            Assert.Equal(DataRowState.Unchanged, r.RowState);
            r.Delete();
            n.Delete();
            Assert.True(t.DBSaveTable());
            Assert.Equal("0", p.sqlToOne($"select count(*) from VTbPLUSUSR where ID in ({id}, {idN})"));
            // šifrovaný sloupec se uloží; nový řádek po smazání jiného dostane klíč
            t.EncryptedFieldNames.Add("VPrHeslo");
            DataRow z = novy("Šifrovaný Uživatel", "7777");
            Assert.True(t.DBSaveTable());
            // The database holds the encrypted text, compared with the same Encrypt extension
            // rather than a fixed value.
            Assert.Equal("7777".Encrypt(), p.sqlToOne($"select VPrHeslo from VTbPLUSUSR where ID = {z["ID"]}"));
            z.Delete();
            DataRow d = novy("Další Uživatel", "8888");
            Assert.True(t.DBSaveTable());
            Assert.Equal("Další Uživatel", p.sqlToOne($"select VPrJmeno from VTbPLUSUSR where ID = {d["ID"]}"));
            d.Delete();
            Assert.True(t.DBSaveTable());
            // nový řádek smazaný před uložením v databázi nic nemaže
            novy("Neuložený Uživatel", "9999").Delete();
            Assert.True(t.DBSaveTable());
            // nepovedený řádek zůstane neuložený a jde uložit znovu
            var u = new alnenexDataTable(p);
            Assert.True(u.DBLoadTable("VTbPLUSUSR", "ID = 1"));
            DataRow dup = u.NewRow();
            dup["ID"] = 2;
            dup["VPrJmeno"] = "Duplicitní Uživatel";
            u.Rows.Add(dup);
            // ID 2 already exists, so the insert fails. The row stays pending, which is why
            // changing its ID and saving again stores it.
            Assert.False(u.DBSaveTable());
            dup["ID"] = 1000;
            Assert.True(u.DBSaveTable());
            Assert.Equal("Duplicitní Uživatel", p.sqlToOne("select VPrJmeno from VTbPLUSUSR where ID = 1000"));
            dup.Delete();
            Assert.True(u.DBSaveTable());
            // asynchronní načtení bez databáze skončí výjimkou v úloze
            Assert.ThrowsAny<Exception>(() => new alnenexDataTable().DBLoadTableAsync("VTbPLUSUSR").GetAwaiter().GetResult());

            // klient se šifrováním (klíč brány)
            Assert.Equal("3", new XMLgateClient("127.0.0.1", F.Port, true, XmlGateFixture.Klic).GetValueString("select count(*) from VTbPLUSUSR"));
        }

        [Fact]
        public void TsqlFormyDotazuAplikace()
        {
            PohodaDB p = F.Pohoda;
            // seznam objednávek z clsMainForm (po 20 řádcích, OFFSET/FETCH, db.dbo.tabulka)
            Func<int, DataTable> strana = offset =>
            {
                var t = new alnenexDataTable(p);
                Assert.True(t.DBLoadSQL($@"select OBJ.ID, OBJ.Cislo, OBJ.Datum, OBJ.RefAD, OBJ.Firma, OBJ.Jmeno, OBJ.Ulice, OBJ.Obec,
   SKz.VPrIdsObal, SKz.VPrMnozSur, SKz.VPrObalPocet,
   OBJpol.ID as PolID, OBJpol.RefSKz, OBJpol.Kod, OBJpol.SText, OBJpol.MJ, OBJpol.Mnozstvi - OBJpol.Dodano as Mnozstvi,
   (select sum(SKPPpol.Mnozstvi)
      from GB_CENT.dbo.SKPPpol
      where (SKPPpol.VPrIdObjPol = OBJpol.ID)
        and (SKPPpol.RefSKz = OBJpol.RefSKz)) as Vyrobeno
   from GB_CENT.dbo.OBJ
   inner join GB_CENT.dbo.OBJpol on (OBJpol.RefAg = OBJ.ID)
   left outer join GB_CENT.dbo.SKz on (OBJpol.RefSKz = SKz.ID)
   where (OBJ.TrvalyDok = 0)
     and (OBJ.Vyrizeno = 0)
     and (OBJpol.Dodano < OBJpol.Mnozstvi)
     {"".ToSQLWhereIfNotEmpty("and")}
   order by OBJ.Datum offset ({offset}) rows fetch next (20) rows only"));
                return t;
            };
            // The second page starts at offset 20, and 25 open order lines give 20 plus 5.
            // Distinct PolID values across both pages prove the two pages do not overlap.
            DataTable prvni = strana(0), druha = strana(20);
            Assert.Equal(20, prvni.Rows.Count);
            Assert.Equal(5, druha.Rows.Count);
            Assert.Equal(25, prvni.Rows.Cast<DataRow>().Concat(druha.Rows.Cast<DataRow>()).Select(x => x["PolID"]).Distinct().Count());
            // Datum must be typed as DateTime, not string, because callers work with it as a date.
            Assert.Equal(typeof(DateTime), prvni.Columns["Datum"].DataType);

            // ISNULL, GETDATE(), porovnání bez ohledu na velikost písmen (i s diakritikou)
            Assert.Equal("x", p.sqlToOne("select isnull(null, 'x')"));
            // Counts all orders dated up to the current moment on the server.
            Assert.Equal("15", p.sqlToOne("select count(*) from OBJ where Datum <= GETDATE()"));
            Assert.Equal("1", p.sqlToOne("select count(*) from GB_CENT.dbo.AD where Firma = 'VELKOOBCHOD ŘEPA A.S.'"));
            // chybný dotaz = null (knihovna tak zjišťuje existenci sloupce); prázdný výsledek SQLTABLE má schéma
            Assert.Null(p.sqlToOne("select count(VPrNeexistuje) from VTbBalni"));
            // Even with no rows, the result must carry the selected column names.
            Assert.True(p.sqlToDataTable("select ID, Cislo from OBJ where ID < 0", out DataTable prazdna));
            Assert.Equal(new[] { "ID", "Cislo" }, prazdna.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
        }

        [Fact]
        public void OvereniUzivatele()
        {
            // A PIN that matches no user gives null, not an exception.
            Assert.Equal("Jan Novák", PrihlasenyUzivatelEx.OveritUzivatelePohoda(F.Pohoda, "1111")?.celeJmeno);
            Assert.Null(PrihlasenyUzivatelEx.OveritUzivatelePohoda(F.Pohoda, "1234"));
            Assert.Equal("Karel Dvořák", PrihlasenyUzivatelEx.OveritUzivatelePohoda(F.Pohoda, "3456789012", true)?.celeJmeno);
            Assert.Null(PrihlasenyUzivatelEx.OveritUzivatelePohoda(F.Pohoda, "1234567899", true));

            // jméno a heslo s uvozovkami a & (v atributech požadavku jako entity)
            F.Pohoda.sqlUpdate("insert into GB_sys.dbo.USR (IDS, SText, Heslo, PIN, Role) values ('O\"Brien', 'Pat O\"Brien', 'a&b\"c', '', '1')");
            var c = new XMLgateClient("127.0.0.1", F.Port, false, null);
            Assert.True(c.testUserLogin("O\"Brien", "a&b\"c"));
            Assert.Equal("Pat O\"Brien", c.overUzivatele("O\"Brien", "a&b\"c", "")?.celeJmeno);
            // nedostupný server: neúspěch, ne výjimka
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var mimo = new XMLgateClient("127.0.0.1", ((System.Net.IPEndPoint)l.LocalEndpoint).Port, false, null);
            l.Stop();
            // Both calls must fail quietly: false for the login and null for the image.
            Assert.False(mimo.testUserLogin("novak", "novak"));
            Assert.Null(mimo.getSKzImage(1, 0, 100, 100));
        }

        [Fact]
        public void OdeslaniPrijemky()
        {
            PohodaDB p = F.Pohoda;
            var d = new PohodaDoklad
            {
                typDokladu = TypDokladu.PrijemVyrobku,
                datumVystaveni = DateTime.Today,
                ciselnaRada = new IdIdsPair(-1, "PFB" + Rok),
                textDokladu = "Příjem výrobků z FB",
                volitelneParametry = [new VolitelnyParametr("VPrObjCislo", DatovyTyp.Text.GetPohodaXML(true), "OP" + Rok + "0001")]
            };
            // A text line carries no stock item, so its stock reference and code come back empty.
            d.polozky.Add(new PolozkaDokladu { nazev = "Paleta 1", jeTextova = true });
            // Stock item 1 with quantity 40; the line check below expects RefSKz "1" and Mnozstvi
            // "40".
            var pol = new PolozkaDokladu(1, 40, null, null, null) { vCislo = "FB2601" };
            pol.volitelneParametry.Add(new VolitelnyParametr("VPrPaleta", DatovyTyp.Numerace.GetPohodaXML(true), "1"));
            pol.volitelneParametry.Add(new VolitelnyParametr("VPrIdObjPol", DatovyTyp.Numerace.GetPohodaXML(true), "1"));
            d.polozky.Add(pol);
            StavImportuDokladu s = p.odesliDoklad(d, 0, false, false, null, null, "GB_CENT", null);
            // The failure message joins the exception and each import note so a failed send shows
            // why.
            Assert.True(s.stav == StavImportu.Ok, s.exception + string.Join(";", s.detailImportu?.Select(x => x.note) ?? new string[0]));
            // The first document in the PFB series for this year gets the suffix 0001.
            Assert.Equal("PFB" + Rok + "0001", s.dokladCislo);
            Assert.Equal("OP" + Rok + "0001", p.sqlToOne($"select VPrObjCislo from SKPP where ID = {s.dokladID}"));
            string[,] r = p.sqlToArray($"select SText, RefSKz, Kod, Mnozstvi, VCislo, VPrPaleta, VPrIdObjPol from SKPPpol where RefAg = {s.dokladID} order by ID");
            Assert.Equal(new[] { "Paleta 1", "", "" }, new[] { r[0, 0], r[0, 1], r[0, 2] });
            Assert.Equal(new[] { "Brambory myté 25 kg", "1", "BRM-25", "40", "FB2601", "1", "1" }, Enumerable.Range(0, 7).Select(i => r[1, i]));

            var chybny = new PohodaDoklad { typDokladu = TypDokladu.Prijemka, ciselnaRada = new IdIdsPair(-1, "PFB" + Rok) };
            // Stock ID 999 does not exist, so the import must fail with a note naming that ID.
            chybny.polozky.Add(new PolozkaDokladu(999, 1, null, null, null));
            StavImportuDokladu e = p.odesliDoklad(chybny, 0, false, false, null, null, "GB_CENT", null);
            Assert.Equal(StavImportu.Error, e.stav);
            Assert.Contains("999", e.detailImportu.Single(x => x.state == "error").note);
            // Still one document, so the failed import left nothing behind in SKPP.
            Assert.Equal("1", p.sqlToOne("select count(*) from SKPP"));
        }

        [Fact]
        public void OdeslaniVyrobyFarmySPredImportem()
        {
            // tvar dokladů z MainData.Ulozit: výdej výrobku, před ním výrobní list s výrobním seznamem (pdPredImportem)
            PohodaDB p = F.Pohoda;
            var vyrobek = new PolozkaDokladu(1, 40, null, null, null) { vCislo = "FB2602" };
            vyrobek.volitelneParametry.Add(new VolitelnyParametr("VPrPaleta", DatovyTyp.Numerace.GetPohodaXML(true), "2"));
            // The production list has two components, stock items 4 and 7, for the 40 units of
            // product.
            vyrobek.polozkyVyrobku = [new PolozkaVyrobku { SKzID = 4, Mnozstvi = 40 }, new PolozkaVyrobku { SKzID = 7, Mnozstvi = 1060 }];
            var vyroba = new PohodaDoklad { typDokladu = TypDokladu.Vyroba, ciselnaRada = new IdIdsPair(-1, "VYR" + Rok), textDokladu = "Výroba" };
            vyroba.polozky.Add(vyrobek);
            // The production document is imported first, then the issue document that is sent
            // here.
            var vydej = new PohodaDoklad { typDokladu = TypDokladu.VyrobaVydej, ciselnaRada = new IdIdsPair(-1, "VYD" + Rok), pdPredImportem = vyroba };
            vydej.polozky.Add(vyrobek);
            StavImportuDokladu s = p.odesliDoklad(vydej, 0, false, false, null, null, "GB_FB", null);
            Assert.Equal(StavImportu.Ok, s.stav);
            Assert.Equal("VYD" + Rok + "0001", s.dokladCislo);
            Assert.Equal("1|40|2", string.Join("|", p.sqlToArray($"select RefSKz, Mnozstvi, VPrPaleta from GB_FB.dbo.SKPVpol where RefAg = {s.dokladID}").Cast<string>()));
            string[,] m = p.sqlToArray("select RefSKz, Mnozstvi, RefVyrobek, ID from GB_FB.dbo.SKMVpol order by ID");
            // Reads the 3×3 grid row by row. The product line has no RefVyrobek, and both
            // component lines point to its ID.
            Assert.Equal(new[] { "1", "40", "", "4", "40", m[0, 3], "7", "1060", m[0, 3] }, Enumerable.Range(0, 9).Select(i => m[i / 3, i % 3]));
            // šarže výrobku založená výrobním listem (+40) a vydaná výdejkou (-40)
            Assert.Equal("0", p.sqlToOne("select StavVC from GB_FB.dbo.SKzVC where RefAg = 1 and VCislo = 'FB2602'"));
        }
    }
}
