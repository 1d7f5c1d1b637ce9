/*
 * Plain data holder for a VC entry: a type code, a number string, a stock amount, an optional
 * expiry date and a SkMinus flag.
 */
using System;

namespace TorteFen
{
    public class VCinfo
    {
        public int TypVC { get; set; }
        public string VCislo { get; set; }
        public Double StavVC { get; set; }
        public DateTime? Expirace { get; set; }
        public Boolean SkMinus { get; set; }
    }
}
