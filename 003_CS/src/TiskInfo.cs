namespace TorteFen
{
    /// <summary>Požadavek na tisk sestavy dokladu (tělo úlohy PRINT_FAST).</summary>
    public class TiskInfo
    {
        public TypDokladu typDokladu;
        public int idDokladu;
        public int idSestavy;
        public string nazevTiskarny;
        /// <summary>
        /// One copy is the default when the parameterless constructor is used. The full constructor
        /// always overwrites it.
        /// </summary>
        public int pocetKopii = 1;
        /// <summary>Cesta k PDF, pokud se místo tisku ukládá do souboru.</summary>
        public string cestaPDF;

        public TiskInfo()
        {
        }

        /// <summary>
        /// cestaPDF is not set here. It stays null unless assigned afterwards.
        /// </summary>
        public TiskInfo(TypDokladu typDokladu, int idDokladu, int idSestavy, string nazevTiskarny, int pocetKopii)
        {
            this.typDokladu = typDokladu;
            this.idDokladu = idDokladu;
            this.idSestavy = idSestavy;
            this.nazevTiskarny = nazevTiskarny;
            this.pocetKopii = pocetKopii;
        }
    }
}
