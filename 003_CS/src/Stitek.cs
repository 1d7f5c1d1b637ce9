/*
 * Describes a label that adds an optional hex colour string and an Agenda to the id, ids and name
 * kept by its base class. Its constructors take the id as an int or a string and the agenda as an
 * int or an Agenda.
 */
using System.Drawing;

namespace TorteFen
{
    public class Stitek : IdIdsNazevPair
    {
        public string ColorString { get; set; }
        public Color Color
        {
            get
            {
                try
                {
                    // Parses ColorString on every read; when ToStringDef gives "" or the parse
                    // throws, the getter returns default(Color) instead of failing.
                    return ColorString.ToStringDef("") == "" ? default(Color) : Tools.GetColorFromHex(ColorString);
                }
                catch
                {
                    return default(Color);
                }
            }
        }

        public Agenda Agenda { get; set; }

        public Stitek()
        {
        }

        public Stitek(int AId, string AIds, string ANazev, string AColor = null, int AAgenda = -1)
            : base(AId, AIds, ANazev)
        {
            this.ColorString = AColor;
            try
            {
                this.Agenda = (Agenda)AAgenda;
            }
            catch
            {
                this.Agenda = Agenda.Neurceno;
            }
        }

        public Stitek(int AId, string AIds, string ANazev, string AColor = null, Agenda AAgenda = Agenda.Neurceno)
             : base(AId, AIds, ANazev)
        {
            this.ColorString = AColor;
            this.Agenda = AAgenda;
        }

        public Stitek(string AId, string AIds, string ANazev, string AColor = null, Agenda AAgenda = Agenda.Neurceno)
             : base(AId, AIds, ANazev)
        {
            this.ColorString = AColor;
            this.Agenda = AAgenda;
        }
    }
}
