/*
 * Holds a pair of integer identifiers, set from ints or from strings. Each string that does not
 * parse as an integer becomes -1. ToString shows only the second identifier.
 */
using System.Xml.Serialization;

namespace TorteFen
{
    public class IdId2Pair
    {
        public int ID { get; set; }
        public int ID2 { get; set; }
        public IdId2Pair()
        {
        }

        public IdId2Pair(int ID, int ID2)
        {
            this.ID = ID;
            this.ID2 = ID2;
        }

        /// <summary>
        /// Each string is parsed on its own, so "12" and "x" give ID 12 and ID2 -1. A null string
        /// also ends up as -1, because the exception from int.Parse is caught.
        /// </summary>
        public IdId2Pair(string ID, string ID2)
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
                this.ID2 = int.Parse(ID2);
            }
            catch
            {
                this.ID2 = -1;
            }
        }

        public override string ToString()
        {
            return this.ID2.ToString();
        }
    }
}
