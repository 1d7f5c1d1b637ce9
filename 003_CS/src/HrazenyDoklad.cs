using System.Collections.Generic;

namespace TorteFen
{
    /// <summary>
    /// A document to be paid as one total amount, without VAT items.
    /// </summary>
    public class HrazenyDoklad
    {
        public TypHrazenehoDokladu typDokladu;              //typ dokladu z nez se cheme hradit

        public string cisloDokladu;                         //cislo dokladu
        public string variabilniSymbol;                     //variabilni symbol dokladu
        public double castka;							    //castka k uhrade
        /// <summary>
        /// -1 stays until an id from the COM interface is assigned.
        /// </summary>
        public int idDokladu = -1;				            //id z COM rozhrani
    }

    /// <summary>Doklad s položkami</summary>
    public class HrazenyDokladDPH
    {
        public TypHrazenehoDokladu typDokladu;              //typ dokladu z nez se cheme hradit
        public string cisloDokladu;                         //cislo dokladu
        public string variabilniSymbol;                     //variabilni symbol dokladu
        /// <summary>
        /// -1 stays until an id from the COM interface is assigned.
        /// </summary>
        public int idDokladu = -1;                          //id z COM rozhrani

        /// <summary>Položky dokladu, které mají být zahrnuty do položek uhrady</summary>
        public List<PolozkaHrazenehoDokladu> polozky = new List<PolozkaHrazenehoDokladu>();
    }
}
