/*
 * Plain data holder pointing to a source document and one of its rows by table name and id, with
 * three quantities and a price.
 */
namespace TorteFen
{
    public class SeskupeniDokladu
    {
        public SeskupeniDokladu()
        {

        }
        public string TableOrig;
        public int IDdokladuOrig;
        public string TableOrigPol;
        public long IDradkuOrig;
        public double Mnozstvi;
        public double MnozstviKVyrizeni;
        public double MnozstviPreneseno;
        public Cena Cena;
    }

}
