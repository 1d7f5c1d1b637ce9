/*
 * Plain data holder with a type id pair, text, amount, unit and coefficient.
 */
namespace TorteFen
{
    public class RecyklacniPrispevek
    {
        public RecyklacniPrispevek()
        {

        }
        public IdIdsPair Typ;
        public string Text;
        public double Castka; //castka
        public string Jednotka; //jednotka
        public double Koeficient; //koeficient
    }

}
