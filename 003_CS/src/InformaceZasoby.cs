/*
 * Holds an ID together with an XML name and CZ and SK names. All four values are set through the
 * only constructor.
 */
namespace TorteFen
{
    public class InformaceZasoby
    {
        public int ID { get; set; }
        public string NazevXML { get; set; }
        public string NazevCZ { get; set; }
        public string NazevSK { get; set; }

        public InformaceZasoby(int ID, string NazevXML, string NazevCZ, string NazevSK)
        {
            this.ID = ID;
            this.NazevXML = NazevXML;
            this.NazevCZ = NazevCZ;
            this.NazevSK = NazevSK;
        }
    }
}
