/*
 * Plain data holder for a received advance: the amount split into base and VAT, the rate and a VAT
 * flag, an optional foreign currency with its rate and quantity, and source links, with unset
 * references left null.
 */
using System;

namespace TorteFen
{
    /// <summary>
    /// Přijatá záloha
    /// </summary>
    public class Zaloha
    {
        //povinne
        public double
            castkaZaklad = 0,
            castkaDPH = 0;
        public SazbaDPH sazbaDPH;
        public double procentaDPH = 0;
        public bool sDPH = false;
        public IdIdsPair ciziMena = null;
        public IdIdsPair zdrojovyDoklad = null;

        //nepovinne
        public IdIdsPair
            stredisko = null,
            cinnost = null,
            zakazka = null,
            predkontace = null,
            cleneniDPH = null; //v tomto pripade nema smysl
        public double
            kurzCiziMeny = 0;
        public int
            kurzMnozstvi = 0;
        public string
            cisloZalohovky = null,
            cisloDD = null;
        /// <summary>
        /// Nullable so that a missing payment date stays distinct from any real date.
        /// </summary>
        public DateTime? datumUhrady = null;
    }
}
