namespace TorteFen
{
    /// <summary>
    /// One line of a paid document: base and tax under one VAT rate.
    /// </summary>
    public class PolozkaHrazenehoDokladu
    {
        public double zaklad;    //Základ dokladu
        public double dan;       //Daň dokladu
        public SazbaDPH sazbaDPH;//Tabulka DAN
    }
}
