/*
 * Holds one product item: quantity, MJ, SKzID and SKzIDS, VCislo and an optional expiry date.
 */
using System;

namespace TorteFen
{
    public class PolozkaVyrobku
    {
        public double Mnozstvi { get; set; }
        public string MJ { get; set; }
        public int SKzID { get; set; }
        public string SKzIDS { get; set; }
        public string VCislo { get; set; }
        public DateTime? Expirace { get; set; }
    }
}
