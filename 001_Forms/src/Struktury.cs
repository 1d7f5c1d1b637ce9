/*
 * Holds two bindable models: an address that turns empty company or person names into null and
 * renders itself as an HTML fragment, and an order line with its customer, product and quantities.
 * The [ObservableProperty] fields become generated public properties that raise change
 * notifications, and the order line's HTML quantity text is refreshed whenever the requested or
 * received amount changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using static TorteFen.cExtensions;

namespace GarbeBex
{
    public partial class Adresa : ObservableObject
    {
        [ObservableProperty]
        string? firma;
        [ObservableProperty]
        string? jmeno;
        [ObservableProperty]
        string ulice;
        [ObservableProperty]
        string mesto;
        public int ID { get; set; }

        public Adresa(int AID, string AFirma, string AJmeno, string AUlice, string AMesto)
        {
            ID = AID;
            // Empty strings become null so that ToString can test for a missing name part with one
            // null check.
            if (AFirma == "")
                Firma = null;
            else
                Firma = AFirma;
            if (AJmeno == "")
                Jmeno = null;
            else
                Jmeno = AJmeno;
            Ulice = AUlice;
            Mesto = AMesto;
        }
        public override string ToString()
        {
            // The names are joined with " - " only when both are present, otherwise whichever is
            // not null is used. For example, Firma "A" with Jmeno null gives "<b>A</b>", and both
            // null gives "<b></b>".
            string S = (Firma == null || Jmeno == null) ? Firma ?? Jmeno : Firma + " - " + Jmeno;
            S = "<b>" + S + "</b>";
            // An empty street or city adds no text, so no stray ", " separator appears.
            if (Ulice.ToStringDef("") != "") S = S + ", " + Ulice;
            if (Mesto.ToStringDef("") != "") S = S + ", " + Mesto;
            return S;
        }
    }

    /// <summary>Farma (účetní jednotka); názvy jsou zároveň prefixy šarží surovin.</summary>
    public enum TypFarmy { CENT, FB, SL }

    /// <summary>Řádek objednávky k výrobě.</summary>
    public partial class Objednavka : ObservableObject
    {
        public int ID { get; }
        public int IDpol { get; }
        [ObservableProperty]
        string cislo;
        [ObservableProperty]
        Adresa zakaznik;
        [ObservableProperty]
        WelviNex.Zasoba produkt;
        /// <summary>
        /// Changing Pozadovano or Prijato also raises a change for MnozstviHtml, so bound views
        /// redraw the "received / requested" text.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MnozstviHtml))]
        int pozadovano;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MnozstviHtml))]
        int prijato;
        /// <summary>Číslo poslední palety zapsané k řádku objednávky (0 = žádná).</summary>
        [ObservableProperty]
        int posledniPaleta;
        [ObservableProperty]
        int mnozstviNaPosledniPalete;

        /// <summary>Vyrobeno / požadováno (HTML).</summary>
        public string MnozstviHtml => $"<b>{Prijato}</b> / {Pozadovano}";

        public Objednavka(int ID, int IDpol, string Cislo, Adresa Zakaznik, WelviNex.Zasoba Produkt, int Pozadovano, int Prijato)
        {
            this.ID = ID;
            this.IDpol = IDpol;
            // The constructor sets the generated properties, so each assignment raises a
            // notification, while PosledniPaleta and MnozstviNaPosledniPalete stay at 0.
            this.Cislo = Cislo;
            this.Zakaznik = Zakaznik;
            this.Produkt = Produkt;
            this.Pozadovano = Pozadovano;
            this.Prijato = Prijato;
        }
    }
}
