/*
 * Holds one address as public fields: company, department, contact person, street, postal code,
 * town, country and contact data. It can tell whether any address or contact data is filled in,
 * and it can compare the postal part of two addresses.
 */
namespace TorteFen
{
    public class Adresa
    {
        public int id = -1;
        public bool JeVyplnena
        {
            get
            {
                // True when at least one of firma, jmeno, utvar, ulice, psc, obec, tel or email is
                // not blank. ico, icdph, dic, gsm, fax and the notes are never checked, so an
                // address holding only an email counts as filled.
                return !(string.IsNullOrWhiteSpace(this.firma) && string.IsNullOrWhiteSpace(this.jmeno) && string.IsNullOrWhiteSpace(this.utvar) && string.IsNullOrWhiteSpace(this.ulice)
                    && string.IsNullOrWhiteSpace(this.psc) && string.IsNullOrWhiteSpace(this.obec) && string.IsNullOrWhiteSpace(this.tel)) || !string.IsNullOrWhiteSpace(this.email);
            }
        }
        /// <summary>
        /// Porovnáme obsah adresy.
        /// </summary>
        /// <param name="obj">adresa 2, která se bude porovnávat</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Only the postal fields and the country id and code are compared, with exact string
            // equality. Two addresses that differ only in tel, email, ico or the notes are equal.
            // The argument is cast directly and must be an Adresa.
            var adresa2 = (Adresa)obj;
            if (adresa2.firma != this.firma) return false;
            if (adresa2.utvar != this.utvar) return false;
            if (adresa2.jmeno != this.jmeno) return false;
            if (adresa2.ulice != this.ulice) return false;
            if (adresa2.psc != this.psc) return false;
            if (adresa2.obec != this.obec) return false;
            if (adresa2.refZeme != this.refZeme) return false;
            if (adresa2.kodZeme != this.kodZeme) return false;
            return true;
        }

        public string firma;
        public string utvar;
        public string jmeno; //jméno kontaktní osoby
        public string obec;
        public string ulice;
        public string psc;
        public string ico;
        public string icdph;
        public string dic;
        public string tel;
        public string gsm;
        public string fax;
        public string email;
        public string pozn;
        public string intPozn;

        /// <summary>
        /// Id země (adrBank, adrDodol, adrDoruc)
        /// vazba na phbCountry2
        /// </summary>
        public int refZeme = -1;
        public string kodZeme = null;
    }
}
