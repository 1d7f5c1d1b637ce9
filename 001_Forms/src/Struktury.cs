using CommunityToolkit.Mvvm.ComponentModel;
using static TorteFen.cExtensions;

namespace GarbeBex
{
    public partial class Adresa : ObservableObject
    {
        [ObservableProperty]
        string? firma;
        [ObservableProperty]
        string? jmeno;
        [ObservableProperty]
        string ulice;
        [ObservableProperty]
        string mesto;
        public int ID { get; set; }

        public Adresa(int AID, string AFirma, string AJmeno, string AUlice, string AMesto)
        {
            ID = AID;
            if (AFirma == "")
                Firma = null;
            else
                Firma = AFirma;
            if (AJmeno == "")
                Jmeno = null;
            else
                Jmeno = AJmeno;
            Ulice = AUlice;
            Mesto = AMesto;
        }
        public override string ToString()
        {
            bool B = Firma == null || Jmeno == null;

            string S = (B) ? Firma ?? Jmeno : Firma + " - " + Jmeno;
            S = "<b>" + S + "</b>";
            if (Ulice.ToStringDef("") != "") S = S + ", " + Ulice;
            if (Mesto.ToStringDef("") != "") S = S + ", " + Mesto;
            return S;
        }
    }
}
