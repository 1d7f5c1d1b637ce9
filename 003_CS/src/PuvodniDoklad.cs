using System.Collections.Generic;

namespace TorteFen
{
    public class PuvodniDoklad
    {
        /// <summary>Číslo dokladu v seznamu předchozích dokladů</summary>
        public string TableOrig;

        /// <summary>ID dokladu, ze kterého se bere stav rezervace v ISP</summary>
        public int IDorig;

        // Číslo dokladu, ze kterého se bere stav rezervace v ISP
        public string CisloOrig;

        // Čísla z Kontroly šarže, u kterých je třeba převzít šarže do nového pohybu
        public List<string> CislaKosu;

        // druh dokladu, na kterém byla položka naskladněna
        public TypDokladu DokladOrig;

        public bool Zpracovano;

        /// <summary>Určuje, na které straně pohybu se bude nacházet navázaný doklad v případě, že se jedná o převodku</summary>
        /// <param name="prevodDleCiloveho">Určuje, jestli se má převzít odchozí pohyb navázaného dokladu</param>
        public TypPohybu typPohybu(bool prevodDleCiloveho, bool zahrnoutVyrobu, bool jeRozpad)
        {
            // Issue-side types give Vydej. So does a transfer not taken by its target, and
            // production with jeRozpad when zahrnoutVyrobu is set.
            if (Tools.isIN(DokladOrig, TypDokladu.Objednavka_prijata, TypDokladu.Faktura_vydana, TypDokladu.Nabidka, TypDokladu.Poptavka, TypDokladu.Vydejka, TypDokladu.Prodejka) || (DokladOrig == TypDokladu.Prevodka && !prevodDleCiloveho) || (zahrnoutVyrobu && Tools.isIN(DokladOrig, TypDokladu.Vyrobni_pozadavek, TypDokladu.Vyroba) && jeRozpad))
                return TypPohybu.Vydej;
            else
                if (!Tools.isIN(DokladOrig, TypDokladu.Objednavka_vydana, TypDokladu.Faktura_prijata, TypDokladu.Nabidka_prijata, TypDokladu.Poptavka_vydana, TypDokladu.Prijemka, TypDokladu.Vyroba) && !(DokladOrig == TypDokladu.Prevodka && prevodDleCiloveho) && !(zahrnoutVyrobu && Tools.isIN(DokladOrig, TypDokladu.Vyrobni_pozadavek, TypDokladu.Vyroba) && !jeRozpad))
                    return TypPohybu.Zadny;
                else
                    return TypPohybu.Prijem;
        }
    }
}
