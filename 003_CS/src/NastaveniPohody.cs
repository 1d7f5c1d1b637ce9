namespace TorteFen
{
    /// <summary>Nastavení připojení k Pohodě.</summary>
    public class NastaveniPohody
    {
        /// <summary>Typ připojení; 3 = XMLgate (jediný implementovaný).</summary>
        public int typDB = 3;
        public string serverIP;
        /// <summary>
        /// Defaults to the XMLgate port constant.
        /// </summary>
        public int serverPort = alnenexConstants.XGATE_DEFAULT_PORT;
        public string cestaEXE;
        public string cestaDocu;
        /// <summary>Databáze účetní jednotky (tvar prefix_…).</summary>
        public string sqlDB;
        /// <summary>
        /// Pairs with _xmlPass, which callers pass through Decrypt before use.
        /// </summary>
        public string xmlUser;
        /// <summary>Heslo uživatele Pohody (šifrované).</summary>
        public string _xmlPass;
    }
}
