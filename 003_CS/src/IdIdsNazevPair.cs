/*
 * Extends the ID/IDS pair with a name and reuses the base constructors for parsing. It displays as
 * the code and the name joined by " - ".
 */
using System.Xml.Serialization;

namespace TorteFen
{
    public class IdIdsNazevPair : IdIdsPair
    {
        public string nazev { get; set; }
        public IdIdsNazevPair() : base()
        { }
        public IdIdsNazevPair(int ID, string IDS, string nazev) : base(ID, IDS)
        {
            this.nazev = nazev;
        }

        public IdIdsNazevPair(string ID, string IDS, string nazev) : base(ID, IDS)
        {
            this.nazev = nazev;
        }

        /// <summary>
        /// For IDS "A1" and nazev "Box" this gives "A1 - Box".
        /// </summary>
        public override string ToString()
        {
            return IDS + " - " + nazev;
        }
    }
}
