/*
 * Observable data model meant for UI binding. Each [ObservableProperty] field gets a generated
 * public property that raises change notifications. RefSKz, Skladem, MnozSuroviny and KodObalu are
 * plain auto-properties that do not notify. The constructor assigns everything through these
 * properties, and ToString returns Popis so list controls display it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace WelviNex
{
    public partial class Zasoba : ObservableObject
    {
        public int RefSKz { get; set; }

        /// <summary>
        /// The toolkit's generator capitalises the field name for the property, so kod becomes Kod,
        /// mJ becomes MJ and vCislo becomes VCislo.
        /// </summary>
        [ObservableProperty]
        string kod;

        [ObservableProperty]
        string popis;

        [ObservableProperty]
        string mJ;

        [ObservableProperty]
        string vCislo;
        
        [ObservableProperty]
        double hmotnost;

        [ObservableProperty]
        string kodSarze;

        [ObservableProperty]
        bool vychoziObal;

        [ObservableProperty]
        int pocetObalu;

        /// <summary>
        /// Plain property, so later changes do not update bound views.
        /// </summary>
        public double Skladem { get; set; }

        public double MnozSuroviny { get; set; }

        public string KodObalu { get; set; }

        /// <summary>
        /// Only ARefSKz and APopis are required; the other arguments default to null, zero or
        /// false.
        /// </summary>
        public Zasoba(int ARefSKz, string APopis, string AMJ = null, double ASkladem = 0, double AHmotnost = 0 , string AKodSarze = null, bool AVychoziObal = false, int APocetObalu = 0, string AKod = null, string AVCislo = null, double AMnozSuroviny = 0, string AKodObalu = null)
        {
            RefSKz = ARefSKz;
            Popis = APopis;
            MJ = AMJ;
            Skladem = ASkladem;
            Hmotnost = AHmotnost;
            KodSarze = AKodSarze;
            VychoziObal = AVychoziObal;
            PocetObalu = APocetObalu;
            Kod = AKod;
            VCislo = AVCislo;
            MnozSuroviny = AMnozSuroviny;
            KodObalu = AKodObalu;
        }

        public override string ToString()
        {
            // Returns null when Popis was never set.
            return Popis;
        }
    }
}
