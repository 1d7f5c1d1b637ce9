namespace TorteFen
{
    /// <summary>Typ dokladu Pohody.</summary>
    public enum TypDokladu
    {
        /// <summary>
        /// Neuvedeno is 0 and the following members count up from 1 in declaration order, so
        /// inserting a member shifts the value of every later one.
        /// </summary>
        Neuvedeno = 0,
        Faktura_vydana, ODD_vydany, Dobropis_vydany, Vrubopis_vydany, Zalohovka_vydana, Proforma_vydana, Ostatni_pohledavka,
        Faktura_prijata, ODD_prijaty, Dobropis_prijaty, Vrubopis_prijaty, Zalohovka_prijata, Proforma_prijata, Ostatni_zavazek,
        Prijmovy_PD, Vydajovy_PD, Interni_doklad,
        Nabidka, Nabidka_prijata, Poptavka, Poptavka_vydana, Objednavka_prijata, Objednavka_vydana,
        /// <summary>
        /// VyrobaVydej and PrijemVyrobku below are aliases with the same values as Vydejka and
        /// Prijemka. A switch cannot tell them apart, and ToString may print either name.
        /// </summary>
        Prijemka, Vydejka, Prodejka, Prevodka, Vyroba, Vyrobni_pozadavek, Inventurni_seznam,
        /// <summary>Výdej výrobku (výdejka výroby).</summary>
        VyrobaVydej = Vydejka,
        /// <summary>Příjem výrobku (příjemka výroby).</summary>
        PrijemVyrobku = Prijemka
    }

    /// <summary>Typ zdrojového dokladu (pro přenos / vyřízení).</summary>
    public enum TypZdrojovehoDokladu
    {
        /// <summary>
        /// Numbered from 0 in declaration order. The values do not line up with TypDokladu, so
        /// convert between the two by name or an explicit mapping, never by a cast.
        /// </summary>
        Nedefinovan = 0, Objednavka_prijata, Objednavka_vydana, Nabidka_vydana, Faktura_vydana, Faktura_prijata,
        Dobropis_vydany, Dobropis_prijaty, ODD_vydany, ODD_prijaty, Prijemka, Vydejka, Vyrobni_pozadavek, Servis
    }

    /// <summary>Typ hrazeného dokladu.</summary>
    public enum TypHrazenehoDokladu
    {
        /// <summary>
        /// Starts at 0 with Faktura_vydana. There is no "unset" member, so a default-initialised
        /// field already reads as an issued invoice.
        /// </summary>
        Faktura_vydana, Faktura_prijata, Zalohovka_vydana, Zalohovka_prijata, Proforma_vydana, Proforma_prijata, Ostatni_pohledavka, Ostatni_zavazek
    }

    /// <summary>Sazba DPH (index sazby v Pohodě).</summary>
    public enum SazbaDPH { Nulova = 0, Snizena = 1, Zakladni = 2, Treti = 3 }

    /// <summary>Agenda Pohody (RelAg).</summary>
    public enum Agenda { Neurceno = 0 }

    /// <summary>Směr skladového pohybu.</summary>
    public enum TypPohybu { Zadny, Prijem, Vydej, Prevod }

    /// <summary>Typ cen dokladu.</summary>
    public enum TypCen { Prodejni, Nakupni, Zadne }

    /// <summary>Typ ceny v ceníku (SkCeny.RelTpCeny).</summary>
    public enum TypCeny { StandHodnota = 1, AkcePeriodic = 2 }

    /// <summary>Typ číselníku.</summary>
    public enum TypCiselniku { Zasoby, Adresar }

    /// <summary>RelAgID číselníků pro dokumenty.</summary>
    public enum CiselnikyRelAg { CiselnikZasoby = 15, CiselnikAdresar = 1 }

    /// <summary>Datový typ volitelného parametru.</summary>
    public enum DatovyTyp { Text, Numerace, DesetinneCislo }

    /// <summary>Typ zásoby (SKz.RelSkTyp).</summary>
    public enum TypZasoby { Karta = 1, Textova = 2, Sluzba = 3, Komplet = 4, Vyrobek = 5, Souprava = 6, Derivat = 7 }

    /// <summary>Typ evidenčního čísla zásoby (SKz.RelSKzVC).</summary>
    public enum TypEvidencnihoCisla { Zadne = 0, Sarze = 1, Vyrobni_cislo = 2 }

    /// <summary>Typ přečteného čárového kódu.</summary>
    public enum TypKodu { GS1128, PPN, Interni, VazenyEAN13, HIBC }

    /// <summary>Stav importu dokladu.</summary>
    public enum StavImportu { Ok, Warning, Error, Chyba = Error }

    /// <summary>Stav EET dokladu.</summary>
    public enum StavEET { Externe, K_odeslani, Neodesilat, Nevstupuje }

    /// <summary>Priorita cen při načítání odloženého dokladu.</summary>
    public enum PrioritaCen { DokladZasobaOdlozeny }

    /// <summary>Způsob sdružování stejných položek.</summary>
    public enum ZpusobSdruzovani { Zadne = 0, Posledni_Polozka, Cely_doklad }

    /// <summary>Výsledek dialogu.</summary>
    public enum DialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }

    /// <summary>Tlačítka dialogu.</summary>
    public enum MessageBoxButtons { None, OK, OKCancel, YesNo, YesNoCancel, AbortRetryIgnore, RetryCancel }

    /// <summary>Ikona dialogu.</summary>
    public enum MessageBoxIcon { None, Error, Question, Warning, Information, Custom }

    /// <summary>Způsob zobrazení logované zprávy.</summary>
    public enum LogMessageType { Toast, Dialog }

    /// <summary>Uvozování hodnot při exportu do CSV (výchozí: jen hodnoty se zvláštními znaky).</summary>
    public enum CSVExportValueQuotting { OnlySpecial = 0 }

    /// <summary>Typ účetnictví.</summary>
    public enum TypUcetnictvi { }

    /// <summary>Typ exportu ISDOC.</summary>
    public enum eISDOCType { }
}
