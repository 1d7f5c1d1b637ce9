/*
 * Pairs an integer ID with a string code IDS. The pair can be filled directly, from a string ID
 * that falls back to -1 when it does not parse, or by reading one row of a table through PohodaDB.
 */
using System.Xml.Serialization;

namespace TorteFen
{
    public class IdIdsPair
    {
        public int ID { get; set; }
        public string IDS { get; set; }

        /// <summary>
        /// Either part being usable is enough: ID 0 with null IDS is valid, while ID -1 with "  "
        /// is not.
        /// </summary>
        public bool IsValid => ID > -1 || !string.IsNullOrWhiteSpace(IDS);
        public IdIdsPair()
        {
        }

        public IdIdsPair(int ID, string IDS = null)
        {
            this.ID = ID;
            this.IDS = IDS;
        }

        public IdIdsPair(string ID, string IDS = null)
        {
            try
            {
                this.ID = int.Parse(ID);
            }
            catch
            {
                this.ID = -1;
            }

            this.IDS = IDS;
        }

        public override string ToString()
        {
            return IDS;
        }

        /// <summary>
        /// The table name and ID are written straight into the SQL text, and only the first row of
        /// the result is used. An empty result leaves ID -1 and IDS null, so IsValid is false.
        /// </summary>
        public IdIdsPair(PohodaDB pohodaDB, string table, int ID)
        {
            string[,] ids = pohodaDB.sqlToArray(string.Format("SELECT ID, IDS FROM {0} WHERE ID={1}", table, ID));
            if (ids.GetLength(0) > 0)
            {
                this.ID = int.Parse(ids[0, 0]);
                this.IDS = ids[0, 1];
            }
            else
            {
                this.ID = -1;
                this.IDS = null;
            }

        }
    }
}
