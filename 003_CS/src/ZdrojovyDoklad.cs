using System;
using System.Collections.Generic;

namespace TorteFen
{
    /// <summary>
    /// All members are public fields with no checks. Only polozky, volitelneParametry and MOSSdukaz
    /// start as empty lists; the other reference fields stay null until the creator sets them.
    /// </summary>
    public class ZdrojovyDoklad
    {
        public TypZdrojovehoDokladu typDokladu;                         //typ dokladu z nez se cheme fakturovat
        public TypDokladu typKontrolovanehoDokladu;                     //aby FakturaPrijata nekontrolovala objednavky vydane, nabidky vydane atd
        public List<PuvodniDoklad> puvodniDoklady;
        public int RelTpXX;

        /// <summary>Číslo uložené v IdentifikaceDokladu.ID</summary>
        public int idDokladu;
        public string tabulkaDokladu { get; set; }                      //nazev tabulky s dokladem (npr dbo.PRJ4DIV_FP)

        public string cisloDokladu;                                     //cislo zakladniho dokladu
        public string dokladDokladu;                                    //doklad dokladu
        public string textDokladu;                                      //text dokladu z nejz chceme vystavit fakturu
        public string poznamka;                                         //poznamka zakladniho dokladu
        public string interniPoznamka;                                  //poznámka pro interní účely
        public IdIdsPair registraceDPHeu = null;                        //alternativni hodnota registrace v EU (pokud je potreba override)
        /// <summary>
        /// The three dates start as null, so readers must handle a missing value.
        /// </summary>
        public DateTime? datumVystaveni = null;                         //datum vystaveni
        public DateTime? datumVyriditOd = null;                         //datum vyridit od
        public DateTime? datumVyriditDo = null;                         //datum vyridit do
        public Adresa fakturacniAdresa;                                 //fakturacni adresa
        public Adresa dodaciAdresa;                                     //dodaci adresa
        public IdIdsPair stredisko;                                     //stredisko
        public IdIdsPair cinnost;                                       //cinnost
        public IdIdsPair zakazka;                                       //zakazka
        public IdIdsPair formaUhrady;                                   //forma uhrady
        public IdIdsPair dopravce;                                      //dopravce
        public IdIdsPair ciziMena;                                      //ciza mena z nabidky
        public double kurzCiziMeny;                                     //kurz ciziho menu z nabidky
        public int mnozstviCiziMeny;                                    //sume (?!)
        public List<PolozkaDokladu> polozky = new List<PolozkaDokladu>(); //polozky dokladu
        public double celkem;	                                        //doklad celkem bez DPH, v cizi mene
        public double celkemDPH;	                                    //doklad celkem vcetne DPH, v cizi mene
        public bool jeDodany;                                           //jestli je doklad Dodany (konkretně u Faktury vydané)

        public string MOSS = String.Empty;
        public List<string> MOSSdukaz = new List<string>();
        /// <summary>
        /// Unlike the nullable dates above, this is not nullable. It starts at DateTime.MinValue.
        /// </summary>
        public DateTime MOSSpuvodniDUZP = DateTime.MinValue;

        #region Volitelné parametry

        public List<VolitelnyParametr> volitelneParametry = new List<VolitelnyParametr>();

        #endregion Volitelné parametry

        /// <summary>
        /// When typKontrolovanehoDokladu is set, it alone decides. typDokladu is used only when
        /// that field is Neuvedeno, and it is checked against its own shorter list of outgoing
        /// types.
        /// </summary>
        public bool JeVydej => typKontrolovanehoDokladu != TypDokladu.Neuvedeno ? Tools.isIN(typKontrolovanehoDokladu, TypDokladu.Faktura_vydana, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Nabidka, TypDokladu.Prodejka, TypDokladu.Vydejka, TypDokladu.Prevodka, TypDokladu.Poptavka, TypDokladu.Objednavka_prijata) : Tools.isIN(typDokladu, TypZdrojovehoDokladu.Objednavka_prijata, TypZdrojovehoDokladu.Nabidka_vydana, TypZdrojovehoDokladu.Faktura_vydana, TypZdrojovehoDokladu.Vydejka);

        public int ZaokrFV = 0;
        public bool JeRezervovany = false;
    }
}
