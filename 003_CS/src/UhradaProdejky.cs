namespace TorteFen
{
    /// <summary>
    /// Přijatá záloha od zákazníka nebo platba od zákazníka s ODD
    /// </summary>
    public class UhradaProdejky
    {
        public IdIdsPair formaUhrady; // Forma úhrady
        public double castkaUhrady;   // Částka úhrady
        /// <summary>
        /// When set, payment details such as document number or card type must be entered.
        /// </summary>
        public bool podrobnaData;     // Příznak zda je if nutné zadávat podrobná data (např. číslo dokladu, typ karty ...)
        public bool platebniTerminal; // Platba přes platební terminál
        public IdIdsPair ucet;        // Účet/Pokladna
        public string variabilniSymbol;
        public string poznamka;
    }
}
