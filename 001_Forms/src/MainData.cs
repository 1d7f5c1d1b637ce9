/*
 * Backs a page that records the output of one order (Objednavka) as numbered pallets (DataPaleta)
 * of items, each with a raw-material batch and a package batch, and posts the result as documents
 * through App.Conf.Pohoda. The pallet collection grows and shrinks in DataChange, which items call
 * back into, while FIgnoreChanges stops that logic from re-entering during programmatic edits.
 * Login state (Pracovnik, Mistr) feeds PovolitEditaci, which drives CanExecuteAct and so the
 * enabled state of the editing commands. Barcodes, typed batches and the confirm commands check
 * batches against the database. Ulozit validates every pallet, then builds and sends up to four
 * documents and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using WelviNex;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using TorteFen;

using System.Data;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace GarbeBex;

public partial class MainData: BaseLogin {
  public ObservableCollection<DataPaleta> Palety { get; } = new ObservableCollection<DataPaleta>();
  public ObservableCollection<Zasoba> ObalySeznam { get; } = new ObservableCollection<Zasoba>();

  /// <summary>
  /// Dialog width is 85 % of the screen width in device-independent units (pixels divided by
  /// density); e.g. 1080 px at density 2.5 gives 432, so the width is 367.2 and the height stays
  /// 250.
  /// </summary>
  static Size FDialogSize = new Size(0.85 * (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density), 250);

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(ZobrazitDorovnani), nameof(LimitNaPalete))]
  Objednavka objednavka;

  /// <summary>
  /// Chains notifications: a change of Mistr or Pracovnik re-raises PovolitEditaci, and that in
  /// turn copies its value into CanExecuteAct, whose generated setter refreshes the four guarded
  /// commands.
  /// </summary>
  protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e) {
    base.OnPropertyChanged(e);
    if (e.PropertyName.IsInSetOfValues(nameof(Mistr), nameof(Pracovnik))) {
      OnPropertyChanged(nameof(PovolitEditaci));
    }
    if (e.PropertyName == nameof(PovolitEditaci)) {
      CanExecuteAct = PovolitEditaci;
    }
  }

  /// <summary>
  /// While true, DataChange returns at once, so pallets are not added or removed while AddPaleta or
  /// AddPolozka is editing the collection.
  /// </summary>
  bool FIgnoreChanges;
  /// <summary>
  /// Set only for the duration of Ulozit so that PotvrditSarzi can run while IsWorking is already
  /// true and leaves IsWorking set for Ulozit to clear.
  /// </summary>
  bool FIsSaving;
  /// <summary>
  /// Lets LoadObaly preselect the product's package only on its first run, so later reloads keep
  /// the user's choice.
  /// </summary>
  bool FFirstLoad = true;


  public MainData(ContentPage APage, Objednavka AObjednavka): base(APage) {
    Objednavka = AObjednavka;
  }


  /// <summary>
  /// Returns the pallet limit, or the remaining quantity if smaller; e.g. limit 40, Pozadovano 100,
  /// Prijato 30, Vyrobeno 50 leaves 20, so 20 is returned.
  /// </summary>
  int GetMnozstviNaPalete() {
    var iMnoz = LimitNaPalete;
    if ((Objednavka.Pozadovano - Objednavka.Prijato - Vyrobeno) < LimitNaPalete) {
      iMnoz = Objednavka.Pozadovano - Objednavka.Prijato - Vyrobeno;
    }
    return iMnoz;
  }


  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(ShowPalety))]
  Zasoba obal;

  /// <summary>
  /// Choosing the first package creates pallet 1; changing it later resets the last item of the
  /// last pallet to the current per-pallet quantity.
  /// </summary>
  partial void OnObalChanged(Zasoba value) {
    if (Palety.Count == 0) {
      AddPaleta();
    } else {
      Palety.Last().Polozky.Last().Mnozstvi = GetMnozstviNaPalete();
    }
  }

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(ShowPalety))]
  string obalSarze;


  public double? KontrolniVazeniData { get; set; }
  public double? OdpadData { get; set; }
  public int LimitNaPalete => Objednavka?.Produkt?.PocetObalu ?? 0;

  /// <summary>
  /// True only when one pallet exists and its number is above the order's last pallet number, which
  /// is the case DorovnaniPalet renumbers.
  /// </summary>
  public bool ZobrazitDorovnani => (Palety.Count == 1) && (Objednavka.PosledniPaleta > 0) && (Palety[0].Cislo > Objednavka.PosledniPaleta);
  public bool EditovatObal => !Palety.Any(x => x.IsChanged);

  public void AddPaleta() {
    FIgnoreChanges = true;
    try {
      // The next pallet number is the highest existing number plus one, or 1 for an empty list.
      Palety.Add(new(this, (Palety.Count > 0 ? Palety.Max(x => x.Cislo) : 0) + 1, GetMnozstviNaPalete()));
    } finally {
      FIgnoreChanges = false;
    }
  }

  public void AddPolozka(DataPaleta APaleta, int AMnozstvi) {
    FIgnoreChanges = true;
    try {
      // Ignores a pallet that does not belong to this collection, so items cannot be added to a
      // detached pallet.
      if ((APaleta == null) || !Palety.Contains(APaleta)) {
        return;
      }
      APaleta.AddPolozka(AMnozstvi);
    } finally {
      FIgnoreChanges = false;
    }
  }

  /// <summary>
  /// Doubles single quotes so the value can be placed inside a quoted SQL string literal.
  /// </summary>
  static string SqlText(string AValue) => AValue.ToStringDef().Replace("'", "''");

  [RelayCommand]
  async Task LoadObaly() {
    // The list is cleared first, so on a failed or empty query it stays empty after the error is
    // logged.
    ObalySeznam.Clear();
    var oTable = new alnenexDataTable(App.Conf.Pohoda);
    if (!await oTable.DBLoadSQLAsync("select IDS, Nazev, MJ, VPrObalPocet from " + App.SET_Jednotka(TypFarmy.FB) + ".dbo.SKz " + App.SET_SqlObal(TypFarmy.FB).ToSQLWhereIfNotEmpty("where") +
                                     "union select IDS, Nazev, MJ, VPrObalPocet from " + App.SET_Jednotka(TypFarmy.SL) + ".dbo.SKz " + App.SET_SqlObal(TypFarmy.SL).ToSQLWhereIfNotEmpty("where")) ||
        (oTable.Rows.Count == 0)) {
      App.Conf.DoLogError(nameof(LoadObaly), "Nepodařilo se načíst seznam obalů!");
      return;
    }
    foreach (DataRow r in oTable.Rows) {
      var x = new Zasoba(-1,
                         r["Nazev"].ToStringDef(),
                         r["MJ"].ToStringDef(),
                         0,
                         0,
                         AKodSarze: null,
                         false,
                         r["VPrObalPocet"].ParseAsInt(0),
                         r["IDS"].ToStringDef());
      ObalySeznam.Add(x);
      // Preselects the package whose Kod equals the product's KodObalu, only while no package is
      // set and the product has a code.
      if (FFirstLoad && (Obal == null)) {
        if ((Objednavka.Produkt?.KodObalu ?? "") != "" && (x.Kod == Objednavka.Produkt.KodObalu)) {
          Obal = x;
        }
      }
    }
    FFirstLoad = false;
  }



  /// <summary>
  /// Mirrors PovolitEditaci; the generated setter raises CanExecuteChanged for the four commands
  /// listed, which all use it as their CanExecute.
  /// </summary>
  [ObservableProperty]
  [NotifyCanExecuteChangedFor(nameof(DorovnaniPaletCommand), nameof(KontrolniVazeniCommand), nameof(OdpadCommand), nameof(UlozitCommand))]
  bool canExecuteAct;


  [RelayCommand(CanExecute = nameof(CanExecuteAct))]
  void DorovnaniPalet() {
    if (!PovolitEditaci) {
      return;
    }
    // Turns the single pallet into the order's last pallet and fills its first item up to that
    // pallet's limit.
    Palety[0].Cislo = Objednavka.PosledniPaleta;
    Palety[0].StatusTextHint = $"Dorovnání palety ({Objednavka.MnozstviNaPosledniPalete})";
    Palety[0].Polozky[0].Mnozstvi = Palety[0].LimitNaPalete;
  }
  [RelayCommand]
  Task PotvrditSarzi(DataPaletaItem AItem) {
    return PotvrditSarzi(AItem, false);
  }

  /// <summary>
  /// Returns "" on success, an error text on failure, and null when skipped because another
  /// operation runs; with ASilent the result is not logged, which Ulozit relies on to report errors
  /// itself.
  /// </summary>
  async Task<string> PotvrditSarzi(DataPaletaItem AItem, bool ASilent) {
    if (IsWorking && !FIsSaving) {
      return null;
    }
    IsWorking = true;
    try {
      var sMsg = "";
      if (AItem.SurovinaSarze.ToStringDef() == "") {
        sMsg = "Šarže suroviny není zadána!";
      }
      // The unit to search is chosen by the batch prefix: "FB" selects TypFarmy.FB, anything else
      // TypFarmy.SL.
      var iFarma = AItem.SurovinaSarze.ToStringDef().StartsWith("FB") ? TypFarmy.FB : TypFarmy.SL;
      var dtZasoba = new alnenexDataTable(App.Conf.Pohoda);
      await dtZasoba.DBLoadSQLAsync("select SKz.ID, SKz.Nazev, SKz.MJ, SKzVC.StavVC from " + App.SET_Jednotka(iFarma) + ".dbo.SKzVC" +
        " inner join " + App.SET_Jednotka(iFarma) + ".dbo.SKz on (SKz.ID = SKzVC.RefAg)" +
        " where (SKzVC.VCislo = '" + SqlText(AItem.SurovinaSarze) + "')");
      // The empty-batch message set above takes precedence over the not-found message, so only one
      // of them is reported.
      if ((sMsg == "") && ((dtZasoba.Rows?.Count ?? 0) == 0)) {
        sMsg = "Šarže suroviny nebyla v Pohodě nalezena!";
      }
      if (sMsg != "") {
        if (!ASilent) {
          App.Conf.DoLogError(nameof(PotvrditSarzi), sMsg);
        }
      } else {
        if (!ASilent) {
          App.Conf.DoLogInfo(nameof(PotvrditSarzi), "Šarže potvrzena");
        }
        AItem.Surovina = new Zasoba(dtZasoba.Rows[0]["ID"].ParseAsInt(-1), dtZasoba.Rows[0]["Nazev"].ToStringDef(), dtZasoba.Rows[0]["MJ"].ToStringDef(), dtZasoba.Rows[0]["StavVC"].ToDoubleAndroid(), 0, AVCislo: AItem.SurovinaSarze);
      }
      return sMsg;
    } finally {
      // During a save IsWorking stays true so that Ulozit keeps exclusive control until its own
      // finally block.
      if (!FIsSaving) {
        IsWorking = false;
      }
    }
  }
  [RelayCommand]
  async Task PotvrditSarziObalu(DataPaletaItem AItem) {
    if (IsWorking) {
      return;
    }
    IsWorking = true;
    try {
      var sMsg = "";
      if (AItem.ObalSarze.ToStringDef() == "") {
        sMsg = "Šarže obalu nezadána!";
      } else if ((await App.Conf.Pohoda.SqlToOneAsync($"select count(*) from {App.SET_Jednotka(TypFarmy.CENT)}.dbo.SKzVC where (RefAg = (select ID from {App.SET_Jednotka(TypFarmy.CENT)}.dbo.SKz where IDS = '{SqlText(Obal.Kod)}')) and (VCislo = '{SqlText(AItem.ObalSarze)}')")).ParseAsInt(-1) == 0) {
        sMsg = "Šarže obalu nebyla v Pohodě nalezena!";
      }
      if (sMsg != "") {
        App.Conf.DoLogError(nameof(PotvrditSarziObalu), sMsg);
        return;
      }
      App.Conf.DoLogInfo(nameof(PotvrditSarziObalu), "Šarže obalu potvrzena");
    } finally {
      IsWorking = false;
    }
  }

  [RelayCommand(CanExecute = nameof(CanExecuteAct))]
  async Task KontrolniVazeni() {
    if (IsWorking || !PovolitEditaci) {
      return;
    }
    IsWorking = true;
    try {
      // Shows a numeric input prefilled with the current value; a null or empty result (for
      // example a cancelled dialog) keeps the previous value.
      var oArr = await MessageBoxEx.ConstructQuery(FPage, App.Conf, "Kontrolní vážení", false, FDialogSize)
        .AddControl(null, KontrolniVazeniData, -1, 1, false)
        .AsEdit(Keyboard.Numeric, null, false).ShowDialog(false);
      if ((oArr?.Length ?? 0) > 0) {
        KontrolniVazeniData = oArr[0].ParseAsNullableDouble();
      }
    } finally {
      IsWorking = false;
    }
  }

  [RelayCommand(CanExecute = nameof(CanExecuteAct))]
  async Task Odpad() {
    if (IsWorking || !PovolitEditaci) {
      return;
    }
    IsWorking = true;
    try {
      var oArr = await MessageBoxEx.ConstructQuery(FPage, App.Conf, "Odpad", false, FDialogSize)
        .AddControl(null, OdpadData, -1, 1, false)
        .AsEdit(Keyboard.Numeric, null, false).ShowDialog(false);
      if ((oArr?.Length ?? 0) > 0) {
        OdpadData = oArr[0].ParseAsNullableDouble();
      }
    } finally {
      IsWorking = false;
    }
  }


  /// <summary>
  /// Validates all pallets, warns about missing values, builds and sends documents per unit, then
  /// closes the page; any early return leaves the page open.
  /// </summary>
  [RelayCommand(CanExecute = nameof(CanExecuteAct))]
  async Task Ulozit() {
    if (IsWorking || !PovolitEditaci) {
      return;
    }
    IsWorking = true;
    FIsSaving = true;
    try {
      try {
        // An exception with an empty message marks a question the user declined; the catch below
        // returns silently for it and shows a dialog only for non-empty messages.
        if (!Palety.Any(x => x.IsChanged)) {
          throw new Exception("Nebyla zapsána žádná paleta, není co ukládat!");
        }
        // Over-production needs confirmation; e.g. Pozadovano 100 and Prijato 30 allow 70, so
        // Vyrobeno 75 asks.
        if (Vyrobeno > Objednavka.Pozadovano - Objednavka.Prijato) {
          if (await App.Conf.DoLogQuestion(nameof(Ulozit), $"Bylo vyrobeno více, než je požadováno (vyrobeno = {Vyrobeno}; požadováno = {Objednavka.Pozadovano - Objednavka.Prijato})! Pokračovat?") != DialogResult.Yes) {
            throw new Exception("");
          }
        }
        // Every pallet below the highest number must have all its items filled; only the highest
        // pallet may be partly filled, and then only after the user agrees.
        var iMaxPal = Palety.Max(x => x.Cislo);
        foreach (var oPal in Palety) {
          var sMsg = $"Paleta č. {oPal.Cislo}: ";
          if (oPal.PrekrocenoMnozNaPalete) {
            oPal.StatusText = "Překročeno maximální množství na paletě!";
            throw new Exception(sMsg + oPal.StatusText);
          }
          if (oPal.Cislo < iMaxPal) {
            if (oPal.Polozky.Any(x => !x.IsChanged)) {
              oPal.StatusText = "Šarže nejsou vloženy!";
              throw new Exception(sMsg + oPal.StatusText);
            }
          }
          if ((oPal.Cislo == iMaxPal) && oPal.IsChanged) {
            if (oPal.Polozky.Any(x => !x.IsChanged)) {
              oPal.StatusText = "Rozděleno množství, ale šarže nejsou vloženy!";
              if (await App.Conf.DoLogQuestion(nameof(Ulozit), sMsg + oPal.StatusText + " Přesto uložit doklad?") != DialogResult.Yes) {
                throw new Exception("");
              }
            }
          }
          var iPol = 0;
          foreach (var oPol in oPal.Polozky.Where(x => x.IsChanged)) {
            sMsg = sMsg.Replace(":", $", {++iPol}. řádek:");
            if (oPol.Surovina == null) {
              // Items whose raw material was never confirmed are checked silently here, and a
              // failure stops the save with the pallet and row prefix.
              var sTmp = await PotvrditSarzi(oPol, true);
              if (sTmp != "") {
                throw new Exception(sMsg + sTmp);
              }
            } else {
              if (oPol.ObalSarze.ToStringDef() == "") {
                if (await App.Conf.DoLogQuestion(nameof(Ulozit), sMsg + "Šarže obalu není zadána! Pokračovat?") != DialogResult.Yes) {
                  throw new Exception("");
                }
              }
            }
          }
        }
      } catch (Exception e) {
        if (e.Message != "") {
          await App.Conf.DoLogError(nameof(Ulozit), e.Message, null, LogMessageType.Dialog);
        }
        return;
      }
      // Builds a list of the missing optional values, e.g. both missing gives "'Kontrolní vážení'
      // a 'Odpad'", and asks once for all of them.
      var sChybi = "";
      if (!KontrolniVazeniData.HasValue) {
        sChybi = "'Kontrolní vážení'";
      }
      if (!OdpadData.HasValue) {
        sChybi += sChybi == "" ? "'Odpad'" : " a 'Odpad'";
      }
      if (sChybi != "") {
        if (await App.Conf.DoLogQuestion(nameof(Ulozit), "Hodnoty " + sChybi + " nebyly zadány, pokračovat?") != DialogResult.Yes) {
          return;
        }
      }
      // Runs four passes: odd i uses TypFarmy.FB and even i TypFarmy.SL; passes 1 and 2 write
      // production documents into that unit, passes 3 and 4 write receipt documents into the
      // TypFarmy.CENT unit.
      for (var i = 1; i < 5; i++) {
        var iFarma = i % 2 == 1 ? TypFarmy.FB : TypFarmy.SL;
        // A pass is skipped when no item's raw-material batch starts with the unit's name; the
        // data below then keeps only changed items on changed pallets.
        if (Palety.SelectMany(x => x.Polozky).Any(x => x.SurovinaSarze.ToUpper().StartsWith(iFarma.ToString()))) {
          // Items with the same pallet, raw material, batch, package batch, worker and foreman are
          // merged into one document line whose quantity is their sum.
          var aData = Palety.Where(x => x.IsChanged)
            .SelectMany(x => x.Polozky.Where(y => y.IsChanged && (y.Surovina?.VCislo).ToStringDef().ToUpper().StartsWith(iFarma.ToString())))
            .GroupBy(x => (x.CisloPalety, x.Surovina.RefSKz, x.Surovina.VCislo, x.ObalSarze, x.PracovnikJmeno, x.MistrJmeno));
          var iProdukt = 0;
          var aSlozeni = new List<PolozkaVyrobku>();
          // For production passes the product and package IDs are looked up in that unit; the
          // composition is one package per unit of product plus the product's own component rows.
          if (i < 3) {
            iProdukt = (await App.Conf.Pohoda.SqlToOneAsync("select ID from " + App.SET_Jednotka(iFarma) + ".dbo.SKz where (IDS = '" + SqlText(Objednavka.Produkt.Kod) + "') " + App.SET_SqlVyrobek(iFarma).ToSQLWhereIfNotEmpty("and"))).ParseAsInt(-1);
            var iObal = (await App.Conf.Pohoda.SqlToOneAsync("select ID from " + App.SET_Jednotka(iFarma) + ".dbo.SKz where (IDS = '" + SqlText(Obal.Kod) + "') " + App.SET_SqlObal(iFarma).ToSQLWhereIfNotEmpty("and"))).ParseAsInt(-1);
            if (iObal > 0) {
              aSlozeni.Add(new PolozkaVyrobku { SKzID = iObal, Mnozstvi = 1 });
            }
            var dtTmp = new alnenexDataTable(App.Conf.Pohoda);
            if (iProdukt > 0) {
              await dtTmp.DBLoadSQLAsync($"select RefSKz, Mnozstvi from {App.SET_Jednotka(iFarma)}.dbo.SKzPol where (RefAg = {iProdukt})");
              foreach (DataRow oRow in dtTmp.Rows) {
                aSlozeni.Add(new PolozkaVyrobku { SKzID = oRow["RefSKz"].ParseAsInt(-1), Mnozstvi = oRow["Mnozstvi"].ToDoubleAndroid() });
              }
            }
          }
          // Passes 3 and 4 create a receipt document, passes 1 and 2 an issue document; both carry
          // the order number as a parameter.
          var oDoklad = new PohodaDoklad
          {
            typDokladu = i.IsInSetOfValues(3, 4, 7, 8) ? TypDokladu.PrijemVyrobku : TypDokladu.VyrobaVydej,
            datumVystaveni = DateTime.Today,
            volitelneParametry = [new VolitelnyParametr("VPrObjCislo", DatovyTyp.Text.GetPohodaXML(true), Objednavka.Cislo)],
          };
          if (i < 3) {
            var oDokladVyroba = new PohodaDoklad
            {
              typDokladu = TypDokladu.Vyroba,
              datumVystaveni = DateTime.Today,
              ciselnaRada = GetCiselnaRada(App.SET_CRadaVyroba(iFarma)),
              textDokladu = "Výroba na " + Objednavka.Cislo,
            };
            oDoklad.ciselnaRada = GetCiselnaRada(App.SET_CRadaVyrobaVyd(iFarma));
            oDoklad.textDokladu = "Výdej výrobku na " + Objednavka.Cislo;
            var iPal = -1;
            // A text line "Paleta n" is inserted whenever the pallet number changes between
            // consecutive groups, so lines are headed by their pallet.
            foreach (var oItem in aData) {
              if (oItem.Key.CisloPalety != iPal) {
                iPal = oItem.Key.CisloPalety;
                oDoklad.polozky.Add(new PolozkaDokladu { nazev = $"Paleta {iPal}", jeTextova = true });
              }
              var vyrobek = NovaPolozka(iProdukt, oItem.Sum(y => y.Mnozstvi),
                                        oItem.Key.VCislo, oItem.Key.PracovnikJmeno, oItem.Key.MistrJmeno,
                                        Obal.Popis, oItem.Key.ObalSarze, iPal);
              oDoklad.polozky.Add(vyrobek);
              // Each line gets its own copy of the composition scaled by its quantity; e.g. 10
              // units with one package each gives 10 packages.
              vyrobek.polozkyVyrobku = aSlozeni.Select(x => new PolozkaVyrobku { SKzID = x.SKzID, Mnozstvi = x.Mnozstvi }).ToList();
              foreach (var oTmp in vyrobek.polozkyVyrobku) {
                oTmp.Mnozstvi *= vyrobek.mnozstvi;
              }
              // Raw material is added per line as MnozSuroviny times quantity; e.g. 0.5 and 10
              // units give 5.
              vyrobek.polozkyVyrobku.Add(new PolozkaVyrobku { SKzID = oItem.Key.RefSKz, Mnozstvi = (Objednavka?.Produkt?.MnozSuroviny ?? 0) * vyrobek.mnozstvi });
              oDokladVyroba.polozky.Add(vyrobek);
            }
            // The production document is attached to the issue document and sent together with it,
            // and it holds the same line objects as the issue document.
            oDoklad.pdPredImportem = oDokladVyroba;
          } else {
            oDoklad.ciselnaRada = GetCiselnaRada(App.SET_CRadaVyrobaPriCENT(iFarma));
            oDoklad.textDokladu = $"Příjem výrobků z {iFarma} na {Objednavka.Cislo}";
            var iPal = -1;
            foreach (var oItem in aData) {
              if (oItem.Key.CisloPalety != iPal) {
                iPal = oItem.Key.CisloPalety;
                oDoklad.polozky.Add(new PolozkaDokladu { nazev = $"Paleta {iPal}", jeTextova = true });
              }
              var oPolZbozi = NovaPolozka(Objednavka.Produkt.RefSKz,
                oItem.Sum(y => y.Mnozstvi), oItem.Key.VCislo, oItem.Key.PracovnikJmeno, oItem.Key.MistrJmeno, Obal.Popis, oItem.Key.ObalSarze, iPal);
              oPolZbozi.volitelneParametry.Add(new VolitelnyParametr("VPrIdObjPol", DatovyTyp.Numerace.GetPohodaXML(true), Objednavka.IDpol.ToString()));
              oDoklad.polozky.Add(oPolZbozi);
            }
          }
          StavImportuDokladu oStav;
          DialogResult iRetry;
          // Sending repeats until it does not report an error or the user picks Ignore; Abort
          // leaves the method, so later passes are not sent and the page stays open.
          do {
            oStav = App.Conf.Pohoda.odesliDoklad(oDoklad, 0, false, false, null, null, i < 3 ? App.SET_Jednotka(iFarma) : App.SET_Jednotka(TypFarmy.CENT), null);
            if (oStav.stav != StavImportu.Chyba) {
              break;
            }
            var sMsg = "Zápis dokladu '" + oDoklad.textDokladu + "' do Pohody selhal";
            if (oStav.exception != null) {
              sMsg += ": " + oStav.exception.ToMaxLength(300) + "!";
            } else if (oStav.detailImportu == null) {
              sMsg += ": zkontrolujte připojení k Pohodě!";
            } else if (oStav.detailImportu.Any(x => x.state.ToLower() == "error")) {
              sMsg += oStav.detailImportu.Where(x => x.state.ToLower() == "error").Select(x => $" ({x.errno}): {x.note}" + (x.XPath != "" ? $" ({x.XPath})!" : "!")).ToArray().JoinToString(Environment.NewLine).ToMaxLength(500);
            } else {
              sMsg += ": neznámá chyba!";
            }
            // The message names the exception, a missing import detail, or each error entry with
            // its number, note and path, cut to a maximum length.
            iRetry = await App.Conf.DoLogQuestion(nameof(Ulozit), sMsg, MessageBoxButtons.AbortRetryIgnore);
            if (iRetry == DialogResult.Abort) {
              return;
            }
          } while (iRetry != DialogResult.Ignore);
        }
      }
      // Reached only after all passes were sent or their errors ignored.
      await FPage.Navigation.PopAsync();
    } finally {
      IsWorking = false;
      FIsSaving = false;
    }
  }

  internal static IdIdsPair GetCiselnaRada(string ACRada) {
    if (ACRada.ToStringDef() == "") {
      return null;
    }
    // "yyyy" is replaced first with the four-digit current year, so the following "yy" replacement
    // only touches remaining two-letter markers, which get the last two digits.
    return new IdIdsPair(-1, ACRada?.Replace("yyyy", DateTime.Today.Year.ToString()).Replace("yy", DateTime.Today.Year.ToString().Substring(2)));
  }

  /// <summary>
  /// Optional parameters are added only when they have a value; control weighing and waste go onto
  /// every line, formatted with four decimals.
  /// </summary>
  PolozkaDokladu NovaPolozka(int ARefSKz, double AMnozstvi, string ASarze, string AObsluha, string AMistr, string AObal = null, string AObalSarze = null, int? APaleta = null) {
    var oPol = new PolozkaDokladu(ARefSKz, AMnozstvi, null, null, null) { vCislo = ASarze };
    oPol.volitelneParametry.Add(new VolitelnyParametr("VPrObsluha", DatovyTyp.Text.GetPohodaXML(true), AObsluha));
    oPol.volitelneParametry.Add(new VolitelnyParametr("VPrMistr", DatovyTyp.Text.GetPohodaXML(true), AMistr));
    if (AObal.ToStringDef() != "") {
      oPol.volitelneParametry.Add(new VolitelnyParametr("VPrObal", DatovyTyp.Text.GetPohodaXML(true), AObal));
    }
    if (AObalSarze.ToStringDef() != "") {
      oPol.volitelneParametry.Add(new VolitelnyParametr("VPrObalSarze", DatovyTyp.Text.GetPohodaXML(true), AObalSarze));
    }
    if (APaleta.HasValue) {
      oPol.volitelneParametry.Add(new VolitelnyParametr("VPrPaleta", DatovyTyp.Numerace.GetPohodaXML(true), APaleta.ToString()));
    }
    if (KontrolniVazeniData.HasValue) {
      oPol.volitelneParametry.Add(new VolitelnyParametr("VPrKontrVaha", DatovyTyp.DesetinneCislo.GetPohodaXML(true), KontrolniVazeniData.ToPohodaXML("F4")));
    }
    if (OdpadData.HasValue) {
      oPol.volitelneParametry.Add(new VolitelnyParametr("VPrOdpad", DatovyTyp.DesetinneCislo.GetPohodaXML(true), OdpadData.ToPohodaXML("F4")));
    }
    return oPol;
  }

  public async Task Prerusit() {
    if (IsWorking) {
      return;
    }
    IsWorking = true;
    try {
      // Closes without asking when no pallet has been filled in; otherwise the user must confirm.
      var bConf = !Palety.Any(x => x.IsChanged);
      if (!bConf) {
        bConf = await App.Conf.DoLogQuestion(nameof(Prerusit), "Přerušit zadávání a vrátit se na výběr objednávek?") == DialogResult.Yes;
      }
      if (bConf) {
        await FPage.Navigation.PopAsync();
      }
    } finally {
      IsWorking = false;
    }
  }

  /// <summary>
  /// Routes a scanned code: before pallets are shown it becomes the package batch; afterwards it
  /// fills the first item missing a batch.
  /// </summary>
  public async void OnBarcode(string ABarcode) {
    if (IsWorking) {
      return;
    }
    // Editing needs both logins; the error message names the first missing one, or blocked editing
    // when both are present.
    if (!ShowPalety) {
      ObalSarze = ABarcode;
      return;
    }
    if (!PovolitEditaci) {
      if (Pracovnik == null) {
        App.Conf.DoLogError(nameof(OnBarcode), "Obsluha není přihlášena!");
      } else if (Mistr == null) {
        App.Conf.DoLogError(nameof(OnBarcode), "Mistr není přihlášen!");
      } else {
        App.Conf.DoLogError(nameof(OnBarcode), "Editace blokována!");
      }
      return;
    }
    var oItem = Palety.SelectMany(x => x.Polozky).FirstOrDefault(x => x.ObalSarze.ToStringDef() == "" || x.SurovinaSarze.ToStringDef() == "");
    if (oItem == null) {
      return;
    }
    // The raw-material batch is filled before the package batch of the same item, and each is
    // confirmed right after it is set.
    if (oItem.SurovinaSarze.ToStringDef() == "") {
      oItem.SurovinaSarze = ABarcode;
      await PotvrditSarzi(oItem);
    } else {
      oItem.ObalSarze = ABarcode;
      await PotvrditSarziObalu(oItem);
    }
  }

  /// <summary>
  /// Lets pallets and items raise notifications on this object, as OnPropertyChanged is not
  /// accessible to them.
  /// </summary>
  internal void DoPropertyChanged(string APropertyName) {
    OnPropertyChanged(APropertyName);
  }

  /// <summary>
  /// Called back on item changes: once the last pallet is filled and the quantity on all pallets is
  /// still below what remains to produce, a new pallet is appended.
  /// </summary>
  internal void DataChange() {
    if (FIgnoreChanges) {
      return;
    }
    OnPropertyChanged(nameof(EditovatObal));
    if (Palety.Any() && Palety.Last().IsChanged) {
      if (Palety.Sum(x => x.SumNaPalete) < Objednavka.Pozadovano - Objednavka.Prijato) {
        AddPaleta();
        return;
      }
    }
    if (Palety.Count > 1) {
      // Two trailing unfilled pallets are reduced by removing the last one, after unhooking its
      // parent reference.
      if (!Palety.Last().IsChanged && !Palety.SkipLast(1).Last().IsChanged) {
        Palety.Last().FParent = null;
        Palety.Remove(Palety.Last());
      }
    }
  }

  /// <summary>
  /// Editing requires both logins and no item currently in quantity-edit mode.
  /// </summary>
  public bool PovolitEditaci => (Pracovnik != null) && (Mistr != null) && !Palety.SelectMany(x => x.Polozky).Any(x => x.EditaceMnozstvi);
  public bool ShowPalety => (Obal != null) && (ObalSarze.ToStringDef() != "");
  /// <summary>
  /// Only changed pallets count, so the automatically added empty pallet does not affect the
  /// produced total.
  /// </summary>
  public int Vyrobeno => Palety.Where(x => x.IsChanged).Sum(x => x.Vyrobeno);
}
