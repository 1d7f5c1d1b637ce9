/*
 * Holds one packing list line: a label, a quantity and a source id.
 */
namespace TorteFen
{
    public class BalniListPol
    {
        public string Oznaceni { get; set; }
        public double Mnozstvi { get; set; }
        public int PuvodniID { get; set; }
    }

}
