/*
 * Holds one price: a unit price with its VAT rate and percentage, a discount percentage and
 * currency and informational fields, and derives the final price without and with VAT on every
 * read from jednotkovaCena, sleva and procentaDPH, treating the unit price as gross when sDPH is
 * true and as net otherwise.
 */
using System;

namespace TorteFen
{
    public class Cena
    {
        public double jednotkovaCena;
        public int sazbaDPH;
        public double procentaDPH;
        public bool sDPH;
        public double sleva;
        public int idCiziMena;
        public string cenaIDS;
        public double infoCena;
        public double infoCenaSDPH;
        public String infoSazbaDPH;
        public String infoKodCM;
        public double? celkemCenaBezDPH;
        public double? celkemDPH;
        public double? celkemCena;
        public bool jeIndividualniCena;

        public double vyslednaCenaBezDPH
        {
            get
            {
                // Gross unit price: remove the discount, then divide out VAT; e.g. 121 with sleva
                // 10 and procentaDPH 21 gives 121 × 0.9 / 1.21 = 90.
                if (sDPH) return jednotkovaCena * (1 - (sleva / 100)) / (1 + (procentaDPH / 100));
                else return jednotkovaCena * (1 - (sleva / 100));
            }
        }

        public double vyslednaCenaSDPH
        {
            get
            {
                if (sDPH) return jednotkovaCena * (1 - (sleva / 100));
                else return jednotkovaCena * (1 - (sleva / 100)) * (1 + (procentaDPH / 100));
            }
        }

        public Cena()
        {
        }

        public Cena(double jednotkovaCena, int sazbaDPH, double procentaDPH, bool sDPH, double sleva, int idCiziMena, string infoCenovaSkupina, double infoCena, double infoCenaSDPH, string infoSazbaDPH, String infoKodCM, bool jeIndividualniCena) {
            this.jednotkovaCena = jednotkovaCena;
            this.sazbaDPH = sazbaDPH;
            this.procentaDPH = procentaDPH;
            this.sDPH = sDPH;
            this.sleva = sleva;
            this.idCiziMena = idCiziMena;
            this.cenaIDS = infoCenovaSkupina;
            this.infoCena = infoCena;
            this.infoCenaSDPH = infoCenaSDPH;
            this.infoSazbaDPH = infoSazbaDPH;
            this.infoKodCM = infoKodCM;
            this.jeIndividualniCena = jeIndividualniCena;
        }

        /// <summary>
        /// Leaves the currency, the info fields and the celkem totals at their defaults (0, null or
        /// false).
        /// </summary>
        public Cena(double price, int sazbaDPH, double procentaDPH, bool sDPH = false, double sleva = 0) {
            this.jednotkovaCena = price;
            this.sazbaDPH = sazbaDPH;
            this.procentaDPH = procentaDPH;
            this.sDPH = sDPH;
            this.sleva = sleva;
        }
    }
}
