/*
 * Holds a packing list header with weights and three dimensions. The ...SQL properties turn each
 * dimension into text for an SQL statement.
 */
using System;

namespace TorteFen
{
    public class BalniList
    {
        public string Oznaceni { get; set; }
        public string Zasilka { get; set; }
        public string Poznamka { get; set; }
        public string Umisteni { get; set; }
        public int PohodaID { get; set; }
        public double Netto { get; set; }
        public double Brutto { get; set; }
        public double Sirka { get; set; }
        public double Vyska { get; set; }
        public double Hloubka { get; set; }
        public string SirkaSQL { get { return Null0(Sirka); } }
        public string VyskaSQL { get { return Null0(Vyska); } }
        public string HloubkaSQL { get { return Null0(Hloubka); } }
        private string Null0(double hodnota)
        {
            // Zero and NaN both become the SQL keyword null, so an unset dimension is written as
            // NULL. Any other value is formatted by ToMSSQL.
            if (hodnota == 0 || Double.IsNaN(hodnota))
                return "null";
            else
                return hodnota.ToMSSQL();
        }
    }
}
