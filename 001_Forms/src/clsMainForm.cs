/*
 * Main page model that lists open order lines in pages of 20 and reloads them every 60 seconds
 * through a timer. The timer stops whenever IsWorking turns true and restarts its full interval
 * when it turns false, so reloads never overlap another operation. Init waits for the
 * configuration on its first call and then loads. While the settings page is open, FIsNastaveni
 * blocks loading. Picking an order requires a logged-in Pracovnik, reads the last pallet for that
 * line, then opens the detail page. Dispose releases the timer.
 */
using GarbeBex;
using GarbeBex.Forms;
using WelviNex;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteFen;
using TorteFen.Resources;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static TorteFen.cExtensions;

namespace GarbeBex
{
    public partial class MainForm : BaseLogin, IDisposable
    {
        #region Pole

        /// <summary>
        /// Set before the config wait, so later calls take the refresh branch instead.
        /// </summary>
        private bool FInited = false;
        /// <summary>
        /// True while the settings page is shown; LoadData returns at once then, so timer ticks do
        /// nothing.
        /// </summary>
        private bool FIsNastaveni = false;
        private System.Timers.Timer FTimer;

        public string AppVer => $"v{AppInfo.VersionString}";

        [ObservableProperty] public partial string StatusText { get; set; } = "";
        public ObservableCollection<Objednavka> SeznamObjednavek { get; } = new ObservableCollection<Objednavka>();

        protected override void IsWorkingChanged(bool value)
        {
            // Stopping here and restarting with a fresh interval means the 60 seconds count from
            // the end of each operation.
            if (value)
                FTimer?.Stop();
            else
                RestartTimer();
        }

        #endregion
        #region Akce

        public async Task Init()
        {
            if (IsWorking)
                return;

            //pokud inicializaci provádím poprvé, načtu konfiguraci
            if (!FInited)
            {
                IsWorking = true;
                FInited = true;
                try
                {
                    int iTimer = 0;
                    // ++iTimer < 10 allows at most nine Wait(1000) calls: iTimer runs 1 to 9, and
                    // the loop stops at 10.
                    while (!App.IsConfigLoaded && ++iTimer < 10)
                        await BaseConfig.Wait(1000);
                    //pokud nemám údaje, upozorním
                    if (!App.IsConfigLoaded)
                    {
                        await MessageBoxEx.Show(FPage, "Nepodařilo se načíst nastavení aplikace, prosím zkontrolujte oprávnění, popř. kontaktujte technickou podporu.", "Chyba", MessageBoxButtons.OK);
                        // Exit ends the process; the return after it only satisfies flow.
                        Environment.Exit(0);
                        return;
                    }
                    // LoadData sees IsWorking already true, restores it to true, and the timer
                    // stays stopped until the finally below clears it.
                    await LoadData();
                }
                finally { IsWorking = false; }
            }
            //znovu načtu údaje
            else
            {
                // Another BaseLogin instance may have changed the shared App users, so bindings
                // are refreshed before reloading.
                OnPropertyChanged(nameof(Mistr));
                OnPropertyChanged(nameof(MistrJmeno));
                OnPropertyChanged(nameof(Pracovnik));
                OnPropertyChanged(nameof(PracovnikJmeno));
                await LoadData();
            }
        }

        public void RestartTimer()
        {
            if (FTimer == null)
                return;
            // Stop then Start resets the countdown instead of keeping the time already elapsed.
            FTimer.Stop();
            FTimer.Interval = 60 * 1000;
            FTimer.Start();
        }

        /// <summary>
        /// Without ANextBatch the list is cleared and rows start at offset 0. With it, the offset
        /// is the current count: 40 loaded lines fetch rows 41 to 60.
        /// </summary>
        [RelayCommand]
        public async Task LoadData(bool ANextBatch = false)
        {
            //pokud mám otevřený formulář s nastavením a vrátím se zpátky, informace nenačítám
            if (FIsNastaveni)
                return;

            //pokud zrovna probíhá čtení, nemůžu se znovu nastavit
            bool bOldLoading = IsWorking;
            // The previous value is restored in finally rather than false, so a caller that
            // already set IsWorking, like Init, stays busy.
            IsWorking = true;
            try
            {
                //pokud není další várka
                int iOffset = 0;
                if (!ANextBatch)
                    SeznamObjednavek.Clear();
                else
                    iOffset = SeznamObjednavek.Count();

                //zkontroluju připojení k internetu
                if (App.Conf.XGateAdresa.ToStringDef("") == "" || App.Conf.XGatePort < 1)
                    StatusText = Strings.err_conn_no_server;
                else if (Connectivity.NetworkAccess == NetworkAccess.None)
                    StatusText = Strings.err_conn_no_connection;
                else
                {
                    // e is a failure flag carried through each step; once true, later steps are
                    // skipped.
                    bool e;

                    //pokud nejsou načtená vnitřní nastavení, zkusím je načíst ještě jednou
                    e = !App.Nastaveni.Any();
                    if (e)
                        e = !await App.LoadNastaveni(true);
                    // A connection check only picks which message to show: an unreachable server
                    // or a settings load failure.
                    if (e)
                    {
                        //zkontroluju připojení
                        StatusText = !await App.Conf.CheckConnectionToPohodaAsync(true) ? "Nepodařilo se připojit! Zkontrolujte server!" : "Nepodařilo se načíst nastavení aplikace z Pohody!";
                    }

                    //načtu objednávky k vyrobení
                    if (!e)
                    {
                        alnenexDataTable oObj = new alnenexDataTable(App.Conf.Pohoda);
                        // Open, non-permanent orders with undelivered quantity. Mnozstvi is the
                        // remaining amount (ordered minus delivered). Vyrobeno sums SKPPpol rows
                        // tied to the same line and stock item. Rows are sorted by date and paged
                        // 20 at a time.
                        e = !await oObj.DBLoadSQLAsync($@"select OBJ.ID, OBJ.Cislo, OBJ.Datum, OBJ.RefAD, OBJ.Firma, OBJ.Jmeno, OBJ.Ulice, OBJ.Obec,
   SKz.VPrIdsObal, SKz.VPrMnozSur, SKz.VPrObalPocet,
   OBJpol.ID as PolID, OBJpol.RefSKz, OBJpol.Kod, OBJpol.SText, OBJpol.MJ, OBJpol.Mnozstvi - OBJpol.Dodano as Mnozstvi,
   (select sum(SKPPpol.Mnozstvi)
      from {App.SET_Jednotka(TypFarmy.CENT)}.dbo.SKPPpol
      where (SKPPpol.VPrIdObjPol = OBJpol.ID)
        and (SKPPpol.RefSKz = OBJpol.RefSKz)) as Vyrobeno
   from {App.SET_Jednotka(TypFarmy.CENT)}.dbo.OBJ
   inner join {App.SET_Jednotka(TypFarmy.CENT)}.dbo.OBJpol on (OBJpol.RefAg = OBJ.ID)
   left outer join {App.SET_Jednotka(TypFarmy.CENT)}.dbo.SKz on (OBJpol.RefSKz = SKz.ID)
   where (OBJ.TrvalyDok = 0)
     and (OBJ.Vyrizeno = 0)
     and (OBJpol.Dodano < OBJpol.Mnozstvi)
     {App.SET_SqlObj().ToSQLWhereIfNotEmpty("and")}
   order by OBJ.Datum offset ({iOffset}) rows fetch next (20) rows only");

                        //vyplním data
                        if (!e)
                        {
                            StatusText = "";
                            foreach (DataRow r in oObj.Rows)
                            {
                                // Rows are matched on the line ID. Offset paging by date can
                                // return a line already listed if data shifted, so a match is
                                // updated in place, keeping the object and its pallet values,
                                // instead of being added twice.
                                if (SeznamObjednavek.Any(x => x.IDpol == r["PolID"].ParseAsInt(-1)))
                                {
                                    Objednavka i = SeznamObjednavek.First(x => x.IDpol == r["PolID"].ParseAsInt(-1));
                                    i.Cislo = r["Cislo"].ToStringDef("");
                                    i.Pozadovano = r["Mnozstvi"].ParseAsInt(0);
                                    i.Prijato = r["Vyrobeno"].ParseAsInt(0);
                                    i.Zakaznik = new Adresa(r["RefAD"].ParseAsInt(-1), r["Firma"].ToStringDef(""), r["Jmeno"].ToStringDef(""), r["Ulice"].ToStringDef(""), r["Obec"].ToStringDef(""));
                                    i.Produkt = new WelviNex.Zasoba(r["RefSKz"].ParseAsInt(-1), r["SText"].ToStringDef(""), r["MJ"].ToStringDef(""), 0, 0, null, false, r["VPrObalPocet"].ParseAsInt(-1), r["Kod"].ToStringDef(""), null, r["VPrMnozSur"].ToDoubleAndroid(), r["VPrIdsObal"].ToStringDef(""));
                                }
                                else
                                    SeznamObjednavek.Add(new Objednavka(r["ID"].ParseAsInt(-1), r["PolID"].ParseAsInt(-1), r["Cislo"].ToStringDef(""), new Adresa(r["RefAD"].ParseAsInt(-1), r["Firma"].ToStringDef(""), r["Jmeno"].ToStringDef(""), r["Ulice"].ToStringDef(""), r["Obec"].ToStringDef("")), new Zasoba(r["RefSKz"].ParseAsInt(-1), r["SText"].ToStringDef(""), r["MJ"].ToStringDef(""), 0, 0, null, false, r["VPrObalPocet"].ParseAsInt(-1), r["Kod"].ToStringDef(""), null, r["VPrMnozSur"].ToDoubleAndroid(), r["VPrIdsObal"].ToStringDef("")), r["Mnozstvi"].ParseAsInt(0), r["Vyrobeno"].ParseAsInt(0)));
                            }
                        }
                        else
                            StatusText = "Nepodařilo se načíst data!!!";
                    }
                }
            }
            finally { IsWorking = bOldLoading; }
        }

        [RelayCommand]
        private async Task Nastaveni()
        {
            if (IsWorking || App.Conf == null)
                return;
            IsWorking = true;
            try
            {
                // An empty password skips the check. Otherwise e becomes true only when
                // CheckPassword fails, and the method returns.
                bool e = App.Conf._HesloNastaveni.ToStringDef("") != "";
                if (e)
                    //pokud existuje heslo, kontroluju nejdříve to
                    e = !await MessageBoxEx.CheckPassword(FPage, App.Conf, App.Conf._HesloNastaveni, true);
                if (e)
                    return;

                //zobrazím formulář s nastavením
                Forms.frmNastaveni oPage = new Forms.frmNastaveni();
                // Set before navigation so timer ticks during the push already skip loading.
                FIsNastaveni = true;
                await FPage.Navigation.PushAsync(oPage);
                // Restarts the timer when the settings page closes. The finally below has already
                // restarted it once, but the ticks in between returned early.
                oPage.Disappearing += delegate (object sender, EventArgs args)
                {
                    FIsNastaveni = false;
                    RestartTimer();
                };
            }
            finally { IsWorking = false; }
        }

        [RelayCommand]
        private async Task VybratObjednavku(Objednavka AObjednavka)
        {
            if (AObjednavka == null)
                return;

            //pokud není přihlášený pracovník, tak se přihlásím
            if (Pracovnik == null)
                await PrihlasitOdhlasitCommand.ExecuteAsync("pracovnik");
            // A cancelled login leaves Pracovnik null and nothing opens.
            if (Pracovnik == null)
                return;

            //načtu informace o poslední paletě (minimum paletizace funguje jen pro stejný produkt, takže nemusím zjišťovat, zda je to správný produkt)
            alnenexDataTable oTab = new alnenexDataTable(App.Conf.Pohoda);
            // Takes the row with the highest pallet number for this line. If the query fails or
            // finds no row, the object keeps its earlier pallet values.
            if (await oTab.DBLoadSQLAsync($@"select top 1 VPrPaleta, Mnozstvi
  from {App.SET_Jednotka(TypFarmy.CENT)}.dbo.SKPPpol
  where (VPrIdObjPol = {AObjednavka.IDpol}) 
  order by VPrPaleta desc ") && oTab.Rows.Count == 1)
            {
                AObjednavka.PosledniPaleta = oTab.Rows[0]["VPrPaleta"].ParseAsInt(0);
                AObjednavka.MnozstviNaPosledniPalete = oTab.Rows[0]["Mnozstvi"].ParseAsInt(0);
            }

            frmData frm = new frmData(AObjednavka);
            await FPage.Navigation.PushAsync(frm);
        }

		#endregion

		public MainForm(ContentPage APage) : base(APage)
		{
			// AutoReset is on by default, so Elapsed repeats every 60 seconds. The timer does not
			// start here; the first start comes from RestartTimer when IsWorking returns to false.
			FTimer = new System.Timers.Timer(60 * 1000);
			// Elapsed runs on a pool thread. The reload is marshalled to the main thread because
			// it changes the bound collection and properties.
			FTimer.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(async () => await LoadData());
		}

		public void Dispose()
        {
            FTimer.DisposeAndNull();
        }
    }
}
