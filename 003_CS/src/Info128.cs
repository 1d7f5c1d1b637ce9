using System;

namespace TorteFen
{
    /// <summary>Informace přečtené z čárového kódu (GS1-128, HIBC, PPN, interní, vážený EAN-13).</summary>
    public class Info128
    {
        /// <summary>
        /// Defaults to GS1128, the first TypKodu member, until the reader sets it.
        /// </summary>
        public TypKodu typKodu;
        public string GTIN;
        public string GTINcontained;
        public string SSCC;
        public string PPN;
        public string batch;
        public string serial;
        public string note;
        public string ai91;
        public string ai92;
        public string customerOrderNumber;
        /// <summary>Expirace tak, jak byla v kódu přečtena (text).</summary>
        public string expRead;
        /// <summary>Datum expirace; neuvedeno = DateTime.MaxValue.</summary>
        public DateTime expiration = DateTime.MaxValue;
        /// <summary>Datum minimální trvanlivosti; neuvedeno = DateTime.MaxValue.</summary>
        public DateTime bestbefore = DateTime.MaxValue;
        /// <summary>Datum výroby; neuvedeno = DateTime.MaxValue.</summary>
        public DateTime manufactured = DateTime.MaxValue;
        /// <summary>Počet kusů; neuvedeno = NaN.</summary>
        public double count = double.NaN;
        /// <summary>Počet obsažených kusů; neuvedeno = NaN.</summary>
        public double countContained = double.NaN;
        /// <summary>Čistá hmotnost; neuvedeno = NaN.</summary>
        public double netto = double.NaN;
        /// <summary>
        /// length and both prices default to 0 rather than NaN, so a read value of 0 cannot be told
        /// apart from "not present".
        /// </summary>
        public double length;
        public double priceTotal;
        public double priceUnit;
        /// <summary>
        /// Stays null when the code carries no country of origin.
        /// </summary>
        public IdIdsPair countryOfOrigin;
        /// <summary>
        /// '\0' when the code carries no HIBC link character.
        /// </summary>
        public char hibcLinkChar;
        public int unitMeasure;
    }
}
