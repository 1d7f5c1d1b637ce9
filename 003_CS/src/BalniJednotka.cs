/*
 * Describes one packaging unit: its quantity, who entered it and when, and its row id. The unit is
 * identified either by a numeric id or by a string id, held together in an IdIdsPair.
 */
using System;

namespace TorteFen
{
    public class BalniJednotka
    {
        /// <summary>
        /// When vlozeno is not given it becomes DateTime.MinValue, so the date field always holds a
        /// value. idRadku defaults to -1.
        /// </summary>
        public BalniJednotka(int id, double mnozstvi, string vlozil = null, DateTime? vlozeno = null, int idRadku = -1)
        {
            oznaceni = new IdIdsPair(ID: id, IDS: null);
            this.mnozstvi = mnozstvi;
            this.vlozil = vlozil;
            this.vlozeno = vlozeno ?? DateTime.MinValue;
            this.idRadku = idRadku;
        }
        public BalniJednotka(string ids, double mnozstvi, string vlozil = null, DateTime? vlozeno = null, int idRadku = -1)
        {
            // The string-id form stores -1 as the numeric part of the pair.
            oznaceni = new IdIdsPair(ID: -1, IDS: ids);
            this.mnozstvi = mnozstvi;
            this.vlozil = vlozil;
            this.vlozeno = vlozeno ?? DateTime.MinValue;
            this.idRadku = idRadku;
        }

        public BalniJednotka() { }

        public IdIdsPair oznaceni;
        public int idRadku;
        public double mnozstvi;
        public string vlozil;
        public DateTime vlozeno;
        /// <summary>
        /// Příznak, že jde o novou balící jednotku
        /// </summary>
        public bool nova = false;
    }
}
