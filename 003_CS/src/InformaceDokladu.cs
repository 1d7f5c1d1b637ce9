/*
 * Describes one document type. It holds the document and source-document kinds, the table name,
 * several rel* integers, the agenda code, agenda names in CZ, SK and PH forms with a PH
 * abbreviation, the price type, a stock-movement flag with its direction, and document folder
 * names. Every value arrives through the single constructor, and no parameterless constructor
 * exists. Two names are adjusted on the way in, and the rest are stored as given.
 */
using System;
using static TorteFen.Tisk;
using static TorteFen.XMLparser;

namespace TorteFen
{
    public class InformaceDokladu
    {
        public TypDokladu typDokladu { get; set; }
        public TypZdrojovehoDokladu typZdrojovehoDokladu { get; set; }
        public string tabulka { get; set; }
        public int relTpXX { get; set; }
        public int relAg { get; set; }
        public int relVpTb { get; set; }
        public string idsAgendy { get; set; }
        public int relCrAg { get; set; }
        public int relCrTyp { get; set; }
        public string nazevAgendyCZ { get; set; }
        public string nazevAgendySK { get; set; }
        public string nazevAgendyPH { get; set; }
        public string zkratkaAgendyPH { get; set; }
        public TypCen typCen { get; set; }
        public bool skladovyPohyb { get; set; }
        public TypPohybu smerPohybu { get; set; }
        public string NazevSlozkyDokumentyCZ { get; set; }
        public string NazevSlozkyDokumentySK { get; set; }

        /// <summary>
        /// The parameter order differs from the property order here: smerPohybu comes before
        /// skladovyPohyb, which comes before typCen. Callers must pass arguments in this order.
        /// </summary>
        public InformaceDokladu(TypDokladu typDokladu, TypZdrojovehoDokladu typZdrojovehoDokladu, string tabulka, int relTpXX, int relAg, int relVpTb, string idsAgendy, int relCrAg, int relCrTyp, string nazevAgendyCZ, string nazevAgendySK, string nazevAgendyPH, string zkratkaAgendyPH, TypPohybu smerPohybu, bool skladovyPohyb, TypCen typCen, string nazevSlozkyDokumentyCZ, string nazevSlozkyDokumentySK)
        {
            this.typDokladu = typDokladu;
            this.typZdrojovehoDokladu = typZdrojovehoDokladu;
            this.tabulka = tabulka;
            this.relTpXX = relTpXX;
            this.relAg = relAg;
            this.relVpTb = relVpTb;
            this.idsAgendy = idsAgendy;
            this.relCrAg = relCrAg;
            this.relCrTyp = relCrTyp;
            this.nazevAgendyCZ = nazevAgendyCZ;
            // An empty or whitespace SK name falls back to the CZ name. The SK folder name at the
            // end gets no such fallback.
            this.nazevAgendySK = String.IsNullOrWhiteSpace(nazevAgendySK) ? nazevAgendyCZ : nazevAgendySK;
            // The prefix is always added, so "Faktura" is stored as "TypDokladu.Faktura".
            this.nazevAgendyPH = "TypDokladu." + nazevAgendyPH;
            this.zkratkaAgendyPH = zkratkaAgendyPH;
            this.skladovyPohyb = skladovyPohyb;
            this.typCen = typCen;
            this.smerPohybu = smerPohybu;
            this.NazevSlozkyDokumentyCZ = nazevSlozkyDokumentyCZ;
            this.NazevSlozkyDokumentySK = nazevSlozkyDokumentySK;
        }
    }
}
