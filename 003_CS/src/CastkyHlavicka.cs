namespace TorteFen
{
    /// <summary>Částky uváděné v hlavičce dokladu (souhrn DPH).</summary>
    public class CastkyHlavicka
    {
        /// <summary>
        /// Every amount is nullable, so a missing value stays distinct from zero.
        /// </summary>
        public double? Osvobozeno;
        public double? Zaklad1, Zaklad2, Zaklad3;
        public double? Dan1, Dan2, Dan3;
        public double? Celkem1, Celkem2, Celkem3;
        public double? Zaokrouhleni;
    }
}
