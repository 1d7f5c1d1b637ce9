/*
 * Pairs an integer ID with a double quantity. The string constructor falls back to -1 for an ID
 * that does not parse and to 0 for a quantity that does not parse.
 */
using System;
using System.Xml.Serialization;


namespace TorteFen
{
    public class IdQtyPair
    {
        public int ID { get; set; }
        public double Qty { get; set; }

        public IdQtyPair()
        {

        }

        public IdQtyPair(int ID, double Qty)
        {
            this.ID = ID;
            this.Qty = Qty;
        }

        public IdQtyPair(string ID, string Qty)
        {
            try
            {
                this.ID = int.Parse(ID);
            }
            catch
            {
                this.ID = -1;
            }

            try
            {
                // Commas become dots before parsing with the invariant culture, so "2,5" and "2.5"
                // both give 2.5. A null Qty throws on Replace and ends up as 0.
                this.Qty = double.Parse(Qty.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                this.Qty = 0;
            }
        }
    }
}
