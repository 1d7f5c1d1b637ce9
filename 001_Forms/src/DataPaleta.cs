using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteFen;
using WelviNex;

namespace GarbeBex;

/// <summary> Paleta zadávané výroby: řádky se šaržemi surovin a obalů a jejich množstvím. </summary>
public partial class DataPaleta : ObservableObject {
  /// <summary> Výška jednoho řádku palety v seznamu. </summary>
  const int VYSKA_RADKU = 60;

  internal MainData FParent;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(LimitNaPalete), nameof(PrekrocenoMnozNaPalete))]
  int cislo;

  [ObservableProperty]
  string statusText;

  [ObservableProperty]
  string statusTextHint;

  public ObservableCollection<DataPaletaItem> Polozky { get; } = new ObservableCollection<DataPaletaItem>();

  public DataPaleta(MainData parent, int cislo, int mnozstvi) {
    FParent = parent;
    // číslování palet objednávky pokračuje za poslední uloženou paletou
    Cislo = System.Math.Max(cislo, (parent?.Objednavka?.PosledniPaleta ?? 0) + 1);
    AddPolozka(mnozstvi);
  }

  /// <summary> Maximální množství na paletě (počet obalů výrobku); u dorovnávané poslední palety objednávky jen to, co na ní chybí. </summary>
  public int LimitNaPalete => (FParent?.LimitNaPalete ?? 0) - (Cislo == FParent?.Objednavka?.PosledniPaleta ? FParent.Objednavka.MnozstviNaPosledniPalete : 0);
  public int SumNaPalete => Polozky.Sum(x => x.Mnozstvi);
  /// <summary> Vyrobeno = množství řádků se zadanou šarží suroviny. </summary>
  public int Vyrobeno => Polozky.Where(x => x.IsChanged).Sum(x => x.Mnozstvi);
  public bool IsChanged => Polozky.Any(x => x.IsChanged);
  public bool PrekrocenoMnozNaPalete => SumNaPalete > LimitNaPalete;
  public int VelikostPolozek => Polozky.Count * VYSKA_RADKU;

  public void AddPolozka(int AMnozstvi) {
    Polozky.Add(new DataPaletaItem(this, AMnozstvi));
    OnPropertyChanged(nameof(VelikostPolozek));
  }

  partial void OnCisloChanged(int value) {
    foreach (var oItem in Polozky) {
      oItem.DoPropertyChanged(nameof(DataPaletaItem.CisloPalety));
    }
    FParent?.DoPropertyChanged(nameof(MainData.ZobrazitDorovnani));
  }

  /// <summary> Změna řádku: přepočet součtů palety a předání změny formuláři. </summary>
  internal void DataChange() {
    OnPropertyChanged(nameof(SumNaPalete));
    OnPropertyChanged(nameof(Vyrobeno));
    OnPropertyChanged(nameof(IsChanged));
    OnPropertyChanged(nameof(PrekrocenoMnozNaPalete));
    FParent?.DataChange();
  }
}

/// <summary> Řádek palety: šarže suroviny a obalu, množství, kdo jej zadal. </summary>
public partial class DataPaletaItem : ObservableObject {
  readonly DataPaleta FPaleta;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsChanged))]
  string surovinaSarze = "";

  [ObservableProperty]
  string obalSarze;

  [ObservableProperty]
  Zasoba surovina;

  [ObservableProperty]
  int mnozstvi;

  [ObservableProperty]
  bool editaceMnozstvi;

  [ObservableProperty]
  string upravaMnozstvi;

  [ObservableProperty]
  string pracovnikJmeno;

  [ObservableProperty]
  string mistrJmeno;

  public DataPaletaItem(DataPaleta APaleta, int AMnozstvi) {
    FPaleta = APaleta;
    mnozstvi = AMnozstvi;
  }

  /// <summary> Řádek je zadán (je vložena šarže suroviny). </summary>
  public bool IsChanged => SurovinaSarze.ToStringDef() != "";
  public int CisloPalety => FPaleta.Cislo;

  internal void DoPropertyChanged(string APropertyName) => OnPropertyChanged(APropertyName);

  partial void OnSurovinaSarzeChanged(string value) {
    Surovina = null;
    PracovnikJmeno = IsChanged ? App.Pracovnik?.celeJmeno : null;
    MistrJmeno = IsChanged ? App.Mistr?.celeJmeno : null;
    FPaleta.DataChange();
  }

  partial void OnMnozstviChanged(int value) => FPaleta.DataChange();

  partial void OnEditaceMnozstviChanged(bool value) => FPaleta.FParent?.DoPropertyChanged(nameof(MainData.PovolitEditaci));

  /// <summary> Zahájí změnu množství řádku. </summary>
  [RelayCommand]
  void ZmenitMnozstvi() {
    if (!(FPaleta.FParent?.PovolitEditaci ?? false)) {
      return;
    }
    UpravaMnozstvi = Mnozstvi.ToString();
    EditaceMnozstvi = true;
  }

  /// <summary> Potvrdí nové množství; zbytek do původního množství připadne novému řádku téže palety. </summary>
  [RelayCommand]
  void PotvrditMnozstvi() {
    var iNove = UpravaMnozstvi.ParseAsInt(-1);
    if (iNove < 1) {
      App.Conf.DoLogError(nameof(PotvrditMnozstvi), "Zadejte kladné množství!");
      return;
    }
    var iZbytek = Mnozstvi - iNove;
    Mnozstvi = iNove;
    EditaceMnozstvi = false;
    if (iZbytek > 0) {
      FPaleta.FParent?.AddPolozka(FPaleta, iZbytek);
    }
  }

  /// <summary> Vymaže zadané šarže řádku. </summary>
  [RelayCommand]
  void Clear() {
    ObalSarze = "";
    SurovinaSarze = "";
  }
}
