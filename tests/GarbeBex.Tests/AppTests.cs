extern alias app;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.Bluetooth;
using TorteFen;
using TorteFen.Resources;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using XmlGate;
using Xunit;
using GApp = app::GarbeBex.App;
using cConfiguration = app::GarbeBex.cConfiguration;
using MainForm = app::GarbeBex.MainForm;
using frmData = app::GarbeBex.Forms.frmData;
using frmMain = app::GarbeBex.Forms.frmMain;
using frmNastaveni = app::GarbeBex.Forms.frmNastaveni;

namespace GarbeBex.Tests
{
    /// <summary>
    /// Úlohy aplikace GarbeBex tak, jak je spouští startovací program: skutečná App na textové obrazovce (TextScreen, příkazy
    /// tap/type/enter/scan/nfc jako uživatel) proti XMLgate stand-inu se svěžími demo daty; data aplikace v dočasné složce.
    /// </summary>
    [Collection("UI")]
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Device name that the barcode settings select and that the reader test scans through; the
        /// constructor pairs it only when it is missing, because the adapter's bonded list outlives
        /// each test.
        /// </summary>
        private const string CTECKA = "BT-Reader";
        private readonly string FSlozka = Path.Combine(Path.GetTempPath(), "garbebex-app-" + Guid.NewGuid().ToString("N"));
        private readonly XmlGateServer FServer;
        private readonly StringWriter FVystup = new StringWriter();
        private TextScreen FScreen;

        public AppTests()
        {
            // Port 0 is passed here, and the real port is then always read from FServer.Port, both
            // for the app's configuration and for Sql.
            FServer = XmlGateServer.Start(0, Path.Combine(FSlozka, "xmlgate"));
            FileSystem.AppDataDirectory = Path.Combine(FSlozka, "app");
            // statický stav aplikace z předchozích testů
            GApp.Pracovnik = null;
            GApp.Mistr = null;
            GApp.Nastaveni.Clear();
            // The Any check keeps repeated test runs from adding a second device with the same
            // name.
            var sparovana = BluetoothAdapter.DefaultAdapter.BondedDevices;
            if (!sparovana.Any(x => x.Name == CTECKA))
                sparovana.Add(new BluetoothDevice(CTECKA));
        }

        public void Dispose()
        {
            // Conf is null-checked because a test may end before the app has started; the reader
            // is stopped before the screen is disposed.
            GApp.Conf?.StopBTReader();
            FScreen?.Dispose();
            FServer.Stop();
            // Errors from deleting the folder are ignored so that cleanup cannot fail a test that
            // has already passed.
            try { Directory.Delete(FSlozka, true); } catch { }
        }

        /// <summary>Uloží konfiguraci (bez <paramref name="AAdresa"/> žádný server) a spustí aplikaci; vrací model hlavní stránky.</summary>
        private MainForm Spustit(bool AAdresa = true, Action<cConfiguration> AUprava = null)
        {
            // Without an address the app starts with no server; the settings test relies on this
            // to get err_conn_no_server and an empty list.
            var conf = AAdresa ? new cConfiguration { XGateAdresa = "127.0.0.1", XGatePort = FServer.Port } : new cConfiguration();
            // The change runs before SaveConfig, so the app reads the altered values when it
            // starts.
            AUprava?.Invoke(conf);
            conf.SaveConfig();
            FScreen = new TextScreen(FVystup);
            FScreen.Start(() => new GApp());
            // Once Start returns, the first page's BindingContext is the main page model; the cast
            // throws if the app opens on some other page.
            return (MainForm)Stranka.BindingContext;
        }

        private static Page Stranka => Application.Current.CurrentPage;
        /// <summary>
        /// Null when no popup is open; tests use this to check that a dialog has closed.
        /// </summary>
        private static object Navrchu => Application.Overlays.LastOrDefault();
        /// <summary>
        /// Only the newest toast is returned; checks on earlier toasts read ToastExtensions.Toasts
        /// directly.
        /// </summary>
        private static string Toast => ToastExtensions.Toasts.LastOrDefault();
        private string Vystup => FVystup.ToString();

        private void Prikaz(params string[] APrikazy)
        {
            foreach (var p in APrikazy)
                FScreen.Execute(p);
        }

        /// <summary>Číslo prvku obrazovky: <paramref name="AKolikaty"/>. řádek obsahující <paramref name="AText"/>.</summary>
        private string Prvek(string AText, int AKolikaty = 1) =>
            FScreen.Render().Split('\n').Where(x => x.Contains(AText)).Select(x => x.Trim().Split(' ')[0]).ElementAt(AKolikaty - 1);

        /// <summary>PIN na klávesnici otevřeného dlgLogin a přihlášení.</summary>
        private void Pin(string APin)
        {
            // Each digit is tapped as a keypad button whose label is that character, e.g. "1111"
            // becomes four taps on "1".
            foreach (var c in APin)
                Prikaz($"tap \"{c}\"");
            Prikaz("tap \"Přihlásit\"");
        }

        /// <summary>Otevře první objednávku (přihlášení obsluhy 1111), přihlásí mistra 9999 a zadá šarži obalu.</summary>
        private app::GarbeBex.MainData OtevritPrvniObjednavku(string AObalSarze)
        {
            // Opening an order asks for the operator's PIN first; the master is logged in
            // afterwards from the data page.
            Prikaz("tap " + Prvek("CollectionView item 1:"));
            Pin("1111");
            Prikaz("tap \"-mistr nepřihlášen-\"");
            Pin("9999");
            // The full transcript is the failure message, so a failed step shows what the screen
            // did.
            Assert.True(Stranka is frmData && GApp.Mistr != null, Vystup);
            // Passing null leaves the packaging batch empty, which the reader test fills by
            // scanning instead.
            if (AObalSarze != null)
                Prikaz("type edtGObalSarze " + AObalSarze);
            return ((frmData)Stranka).FormData;
        }

        /// <summary>Zapíše řádek první nezadané palety: šarži suroviny a šarži obalu (obě potvrdí Enterem).</summary>
        private void ZapsatRadek(string ASurovina, string AObal)
        {
            // Prvek returns the first token of the first trimmed rendered line containing the
            // text, e.g. a line "12 Entry (...)" gives "12", the element number that type and
            // enter need.
            string s = Prvek("Entry (Šarže suroviny')");
            Prikaz($"type {s} {ASurovina}", "enter " + s);
            // The packaging entry is found by AObal in parentheses on its rendered line, so AObal
            // must match the batch already typed for the order.
            string o = Prvek("Entry (" + AObal + ")");
            Prikaz($"type {o} {AObal}", "enter " + o);
        }

        private string[,] Sql(string ADotaz) =>
            new PohodaDB(new NastaveniPohody { typDB = 3, serverIP = "127.0.0.1", serverPort = FServer.Port }).sqlToArray(ADotaz);

        [Fact]
        public void Start_OrdersListFirst20ThenLoadMore()
        {
            var data = Spustit();

            // The first load shows a page of 20 order lines.
            Assert.Equal(20, data.SeznamObjednavek.Count);
            var prvni = data.SeznamObjednavek[0];
            // Order numbers carry the current two-digit year, so the expected value is built from
            // DateTime.Today.
            Assert.Equal($"OP{DateTime.Today:yy}0001", prvni.Cislo);
            Assert.Equal("BRM-25", prvni.Produkt.Kod);
            Assert.Equal("Brambory myté 25 kg", prvni.Produkt.Popis);
            Assert.Equal((120, 0), (prvni.Pozadovano, prvni.Prijato));
            // The order number is the assertion message, so a failure names the order that lacks a
            // customer or a description.
            Assert.All(data.SeznamObjednavek, x => Assert.True(x.Zakaznik.Firma != null && x.Produkt.Popis != "", x.Cislo));
            Assert.Equal("", data.StatusText);
            Assert.Equal($"OP{DateTime.Today:yy}0010", data.SeznamObjednavek[19].Cislo);

            // zbytek: objednávky 11 a 12 a nedodaný řádek objednávky 15 (trvalá 13 a vyřízená 14 ne)
            Prikaz("tap \"Načíst další\"");
            // IDpol is counted instead of Cislo because orders 11 and 12 each have two lines: 20 +
            // 5 = 25 distinct lines.
            Assert.Equal(25, data.SeznamObjednavek.Select(x => x.IDpol).Distinct().Count());
            // Substring(6) keeps the last two digits of "OPyy00nn", e.g. "OPyy0011" gives "11".
            Assert.Equal(new[] { "11", "11", "12", "12", "15" }, data.SeznamObjednavek.Skip(20).Select(x => x.Cislo.Substring(6)));
        }

        [Fact]
        public void Settings_FirstStartWithoutServer_SavedOnLeavingReadBackAndUsed()
        {
            var data = Spustit(false);
            Assert.Equal(Strings.err_conn_no_server, data.StatusText);
            Assert.Empty(data.SeznamObjednavek);

            Prikaz("tap btnNastaveni");
            Assert.IsType<frmNastaveni>(Stranka);
            // Each entry is found by the default or placeholder text shown on its line before
            // anything is typed.
            Prikaz($"type {Prvek("Entry (" + Strings.conf_connection_address)} 127.0.0.1",
                   $"type {Prvek("Entry \"" + alnenexConstants.XGATE_DEFAULT_PORT)} {FServer.Port}",
                   $"type {Prvek("Entry \"" + alnenexConstants.DEFAULT_CONFIG_DEVICE)} Tablet-7",
                   "tap \"Jméno BT zařízení\"", "choose " + CTECKA);
            // "back" leaves the settings page, which is when the values are saved.
            Prikaz("tap cheReaderEnable", "back");

            Assert.IsType<frmMain>(Stranka);
            // A new cConfiguration is compared, so the values must have been written to the saved
            // configuration rather than only held in memory.
            var conf = new cConfiguration();
            Assert.Equal(("127.0.0.1", FServer.Port, "Tablet-7"), (conf.XGateAdresa, conf.XGatePort, conf.DeviceName));
            Assert.Equal((false, true, CTECKA), (conf.BarcodeEnable, conf.BarcodeUseBt, conf.BarcodeBtName));
            // Twenty orders on return show that the list was reloaded from the newly entered
            // address.
            Assert.Equal(20, data.SeznamObjednavek.Count);
        }

        [Fact]
        public void Settings_PasswordGuard_WrongKeepsClosedRightOpens()
        {
            // The guard password is stored encrypted, so the test encrypts the plain "x" the same
            // way.
            Spustit(AUprava: x => x._HesloNastaveni = "x".Encrypt());
            // The OK button text is matched upper-case, as it is rendered.
            string ok = Strings.btn_ok.ToUpper();

            Prikaz("tap btnNastaveni", "type Edit1 y", "tap " + ok);
            Assert.Equal(Strings.err_pswd_wrong, Toast);
            Assert.IsType<frmMain>(Stranka);
            // No overlay remains: the wrong password closed the dialog without opening the
            // settings.
            Assert.Null(Navrchu);

            Prikaz("tap btnNastaveni", "type Edit1 x", "tap " + ok);
            Assert.IsType<frmNastaveni>(Stranka);
        }

        [Fact]
        public void Login_PinWrongThenRight_LogoutByButton_Nfc()
        {
            var data = Spustit();

            Prikaz("tap btnPracovnik");
            Pin("1234");
            Assert.Equal(Strings.err_login_pin_wrong, Toast);
            Assert.Null(GApp.Pracovnik);
            // After a wrong PIN the login dialog stays open, so the next Pin call types into that
            // same dialog.
            Assert.IsType<app::GarbeBex.Forms.dlgLogin>(Navrchu);

            Pin("1111");
            Assert.Null(Navrchu);
            Assert.Equal("Jan Novák", GApp.Pracovnik?.celeJmeno);
            Assert.Contains("btnPracovnik \"Obsluha: Jan Novák\"", FScreen.Render());

            // Tapping the operator button while someone is logged in logs them out without opening
            // a dialog.
            Prikaz("tap btnPracovnik");
            Assert.Null(GApp.Pracovnik);
            Assert.Null(Navrchu);
            Assert.Contains("btnPracovnik \"Obsluha: nepřihlášen\"", FScreen.Render());

            // A card read through nfc logs the master in without any PIN entry.
            Prikaz("tap btnMistr", "nfc 3456789012");
            Assert.Null(Navrchu);
            Assert.Equal("Karel Dvořák", GApp.Mistr?.celeJmeno);
            Assert.Equal("Karel Dvořák", data.MistrJmeno);
        }

        [Fact]
        public void Production_TwoPalletsFromFB_SavedAsFarmAndCentralDocuments()
        {
            var seznam = Spustit();
            var objednavka = seznam.SeznamObjednavek[0];
            var data = OtevritPrvniObjednavku("OBP-2501");
            Assert.Equal("OB-PYT25", data.Obal?.Kod);

            // The first row ends with two confirmations: the raw batch toast first, then the
            // packaging batch toast.
            ZapsatRadek("FB2601", "OBP-2501");
            Assert.Equal("Šarže obalu potvrzena", Toast);
            Assert.Equal("Šarže potvrzena", ToastExtensions.Toasts.Reverse().Skip(1).First());
            ZapsatRadek("FB2602", "OBP-2501");
            // After two filled pallets a third, empty one is listed.
            Assert.Equal(new[] { 1, 2, 3 }, data.Palety.Select(x => x.Cislo));
            // 80 is two pallets of 40 each, the quantity the database rows below show.
            Assert.Equal(80, data.Vyrobeno);
            // receptura výrobku v centrále se liší od farmy: složení se čte z farmy
            new PohodaDB(new NastaveniPohody { typDB = 3, serverIP = "127.0.0.1", serverPort = FServer.Port })
                .sqlUpdate("update GB_CENT.dbo.SKzPol set Mnozstvi = 2 where RefAg = 1");

            Prikaz("tap \"Uložit\"");
            // Only the output after the last Save tap is searched, so an earlier prompt cannot
            // satisfy this check; the prompt is about the third, empty pallet.
            Assert.Contains("nebyly zadány", Vystup.Split("> tap \"Uložit\"").Last());
            Prikaz("tap \"Ano\"");
            Assert.True(Stranka is frmMain, Vystup);

            string parametry = "VCislo, VPrPaleta, VPrObsluha, VPrMistr, VPrObal, VPrObalSarze";
            string[] ocekavane = { "40|FB2601|1|Jan Novák|Karel Dvořák|Pytel 25 kg|OBP-2501", "40|FB2602|2|Jan Novák|Karel Dvořák|Pytel 25 kg|OBP-2501" };
            // výroba nese jen množství a šarži (PohodaDoklad u výroby parametry položek neposílá), výdej a příjem i parametry
            Assert.Equal(new[] { "40|FB2601", "40|FB2602" }, Radky(Sql("select Mnozstvi, VCislo from GB_FB.dbo.SKMVpol where RefVyrobek is null and RefSKz = 1 order by ID")));
            // Farm receipt lines carry the pallet parameters, ordered by pallet number.
            Assert.Equal(ocekavane, Radky(Sql($"select Mnozstvi, {parametry} from GB_FB.dbo.SKPVpol where RefSKz = 1 order by VPrPaleta")));
            // Central receipt lines have the same values plus the order line ID, e.g.
            // "...|OBP-2501|" followed by objednavka.IDpol.
            Assert.Equal(ocekavane.Select(x => x + "|" + objednavka.IDpol),
                Radky(Sql($"select Mnozstvi, {parametry}, VPrIdObjPol from GB_CENT.dbo.SKPPpol where RefSKz = {objednavka.Produkt.RefSKz} order by VPrPaleta")));
            // složení výrobku: obal a etiketa 1 ks, surovina 26,5 kg na kus
            Assert.Equal(new[] { "40|OB-PYT25", "40|ETK", "1060|SUR-BRA" }, Radky(Sql(
                "select p.Mnozstvi, p.Kod from GB_FB.dbo.SKMVpol p inner join GB_FB.dbo.SKMVpol v on (v.ID = p.RefVyrobek) where v.VCislo = 'FB2601' order by p.ID")));
            // Both pallets go into one farm production document, and the other database gets none.
            Assert.Equal("1", Sql("select count(*) from GB_FB.dbo.SKMV")[0, 0]);
            Assert.Equal("0", Sql("select count(*) from GB_SL.dbo.SKMV")[0, 0]);

            // The main page's order line now shows 80 of the 120 required.
            Assert.Equal(80, seznam.SeznamObjednavek.First(x => x.IDpol == objednavka.IDpol).Prijato);
            Assert.Contains("\"80 / 120\"", FScreen.Render());
        }

        [Fact]
        public void Production_UnknownRawBatch_RefusedAndNotSaved()
        {
            Spustit();
            var data = OtevritPrvniObjednavku("OBP-2501");

            // prázdná šarže suroviny: hlásí, že není zadána
            Prikaz("enter " + Prvek("Entry (Šarže suroviny')"));
            // Confirming an empty raw batch gives its own toast before any lookup.
            Assert.Equal("Šarže suroviny není zadána!", Toast);

            ZapsatRadek("FB9999", "OBP-2501");
            // The whole transcript is searched because later toasts may have replaced this one as
            // the newest.
            Assert.Contains("! toast: Šarže suroviny nebyla v Pohodě nalezena!", Vystup);
            Assert.Null(data.Palety[0].Polozky[0].Surovina);

            Prikaz("tap \"Uložit\"");
            // Saving with the unknown batch shows the same message as a dialog; after OK the data
            // page stays open.
            Assert.Contains("Šarže suroviny nebyla v Pohodě nalezena!", FScreen.Render());
            Prikaz("tap " + Strings.btn_ok.ToUpper());
            Assert.IsType<frmData>(Stranka);
            // Neither the central receipt nor the farm production document was written.
            Assert.Equal("0", Sql("select count(*) from GB_CENT.dbo.SKPPpol")[0, 0]);
            Assert.Equal("0", Sql("select count(*) from GB_FB.dbo.SKMV")[0, 0]);
        }

        [Fact]
        public void Barcode_BtReaderScan_PackagingBatchThenRawBatch()
        {
            // The Bluetooth reader is enabled in the saved configuration so that frmData connects
            // to CTECKA.
            Spustit(AUprava: x => { x.BarcodeEnable = true; x.BarcodeUseBt = true; x.BarcodeBtName = CTECKA; });
            var data = OtevritPrvniObjednavku(null);

            // With no packaging batch entered, the first scanned code fills it.
            Skenovat("OBP-2501", () => data.ObalSarze != null);
            Assert.Equal("OBP-2501", data.ObalSarze);
            Assert.Single(data.Palety);

            var radek = data.Palety[0].Polozky[0];
            // The next code goes to the first row's raw batch and is looked up there.
            Skenovat("FB2603", () => radek.Surovina != null);
            Assert.Equal("FB2603", radek.SurovinaSarze);
            Assert.Equal("Cibule surová", radek.Surovina?.Popis);
            Assert.Equal("Šarže potvrzena", Toast);

            // dva kódy těsně za sebou: první se předá jako první (ne druhý dvakrát)
            BluetoothAdapter.DefaultAdapter.BondedDevices.First(x => x.Name == CTECKA).Scan("OBP-2501\r\nFB2601");
            // The sleep lets the background reader deliver both codes before the screen processes
            // its queue.
            System.Threading.Thread.Sleep(200);
            Prikaz("wait 100");
            // The row's packaging batch holds the first of the two codes.
            Assert.Equal("OBP-2501", radek.ObalSarze);
        }

        /// <summary>Kód ze spárované čtečky (ta se připojuje na pozadí po otevření frmData); čeká, až jej aplikace zpracuje.</summary>
        private void Skenovat(string AKod, Func<bool> AZpracovano)
        {
            // One 10-second limit covers both loops; on timeout the method just returns and the
            // caller's assertions fail.
            var sw = Stopwatch.StartNew();
            do
            {
                // The output length before the scan lets only this scan's output be checked for
                // the not-connected message.
                int n = FVystup.GetStringBuilder().Length;
                Prikaz("scan " + AKod);
                // Until the reader has connected in the background, scans are refused, so the scan
                // is repeated every 100 ms.
                if (!Vystup.Substring(n).Contains("no barcode reader is connected"))
                    break;
                Prikaz("wait 100");
            } while (sw.ElapsedMilliseconds < 10000);
            while (!AZpracovano() && sw.ElapsedMilliseconds < 10000)
                Prikaz("wait 50");
        }

        /// <summary>
        /// Null data gives an empty array; each row's columns are joined with "|", e.g.
        /// {"40","FB2601"} becomes "40|FB2601".
        /// </summary>
        private static string[] Radky(string[,] AData) =>
            Enumerable.Range(0, AData?.GetLength(0) ?? 0)
                .Select(r => string.Join("|", Enumerable.Range(0, AData.GetLength(1)).Select(c => AData[r, c]))).ToArray();
    }
}
