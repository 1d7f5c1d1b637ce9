/*
 * One EET submission as kept on a document: the security codes BKP, PKP and FIK, the premises and
 * register ids, the tax ids, the bases Z0–Z3 and taxes D1–D3, three timestamps and the mode.
 */
using System;

namespace TorteFen
{
    /// <summary>Údaje o evidenci tržby v EET uváděné v dokladu.</summary>
    public class EETinfo
    {
        public string BKP;
        public string PKP;
        public string FIK;
        public string cisloDokladu;
        public string provozovna;
        public string pokladna;
        public string DICpoplatnika;
        public string DICpoverujiciho;
        public double Z0, Z1, Z2, Z3;
        public double D1, D2, D3;
        public DateTime dateOfSend;
        public DateTime dateOfSale;
        public DateTime dateOfAcceptance;
        public EETSupport.EETRezimTrzby rezimEET;
    }
}
