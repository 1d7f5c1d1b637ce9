/*
 * Builds an optional parameter from a name, a type and a value, normalizing them on the way in.
 * Names starting with "VPr" get their type mapped from a database type name, an already-normalized
 * name or a numeric code to one canonical ...Value name, and the value is reformatted to match.
 * Any other name becomes a list reference that keeps the two ids flags.
 */
using System;

namespace TorteFen
{
    public class VolitelnyParametr
    {
        public String nazev;
        public String typ;
        public String hodnota;
        public bool hodnotaJeIds;
        public String idSeznamu;
        public bool idSeznamuJeIds;

        public VolitelnyParametr(String nazev, String typ, String hodnota, String idSeznamu = null, bool hodnotaJeIds = false, bool idSeznamuJeIds = false) {
            this.hodnota = hodnota;
            // A null nazev throws here. For "VPr" names the hodnotaJeIds and idSeznamuJeIds
            // arguments are not stored, and a typ that matches no case leaves this.typ null with
            // hodnota unchanged.
            if (nazev.StartsWith("VPr"))
            {
                switch (typ)
                {
                    case "bit":
                    case "booleanValue":
                    case "3":
                        this.typ = "booleanValue"; 
                        this.hodnota = Tools.parseBool(hodnota) ? "true" : "false";
                        break;
                    case "varchar":
                    case "textValue":
                    case "1":
                        this.typ = "textValue"; 
                        break;
                    case "text":
                    case "memoValue":
                    case "9":
                        this.typ = "memoValue"; 
                        break;
                    case "int":
                    case "integerValue":
                    case "8":
                        this.typ = "integerValue"; 
                        break;
                    case "float":
                    case "numberValue":
                    case "4":
                        this.typ = "numberValue"; 
                        // Swaps the decimal comma for a dot, so "12,5" becomes "12.5"; a null
                        // hodnota throws here.
                        this.hodnota = hodnota.Replace(',', '.');
                        break;
                    case "money":
                    case "currencyValue":
                    case "2":
                        this.typ = "currencyValue"; 
                        this.hodnota = hodnota.Replace(',', '.');
                        break;
                    case "datetime":
                    case "datetimeValue":
                    case "5":
                        this.typ = "datetimeValue"; 
                        DateTime dhodnota;
                        // Parses with the current culture and keeps only the date part as
                        // yyyy-MM-dd; a value that fails Tools.valS or the parse becomes null.
                        if (Tools.valS(hodnota) && DateTime.TryParse(hodnota, out dhodnota))
                            this.hodnota = dhodnota.ToString("yyyy-MM-dd");
                        else
                            this.hodnota = null;
                        break;
                }
            }
            else
            {
                this.typ = "listValueRef";
                this.hodnotaJeIds = hodnotaJeIds;
                this.idSeznamuJeIds = idSeznamuJeIds;
            }
            this.nazev = nazev;
            this.idSeznamu = idSeznamu;
        }

        public VolitelnyParametr () {          
        }
    }
}
