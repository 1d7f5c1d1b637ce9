/*
 * Represents a value per quantity. For example, Hodnota 25 with Mnozstvi 100 gives VyslednyKurz
 * 0.25, and Tuzemsky gives 1/1 = 1.
 */
namespace TorteFen
{
    public class Kurz
    {
        public double Hodnota = 0;
        public double Mnozstvi = 0;

        public double VyslednyKurz
        {
            get {
                // A zero or negative quantity returns 0 instead of dividing.
                if (Mnozstvi > 0)
                    return Hodnota / Mnozstvi;
                else
                    return 0;
            }
        }

        public Kurz(double AHodnota, double AMnozstvi)
        {
            Hodnota = AHodnota;
            Mnozstvi = AMnozstvi;
        }
        public static Kurz Tuzemsky()
        {
            return new Kurz(1, 1);
       
        }
    }
          
}
