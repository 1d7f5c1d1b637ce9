/*
 * Pairs a document's numeric id with its number string.
 */
namespace TorteFen
{
    public class IdentifikaceDokladu
    {
        public int id;
        public string cislo;
    }
}
