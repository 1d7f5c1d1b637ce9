/*
 * A document line item: identifiers, quantities, texts, price and tax data, classification
 * references, and owned lists of packaging units, packing lists, product parts, source documents
 * and optional parameters. Clone gives the copy its own lists and TID map, so they can be edited
 * without touching the original's. The comparisons build on each other: jeStejnaSklad checks stock
 * identity, jeStejnaCena checks price, and jeStejna combines both with batch and texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TorteFen
{
    /// <summary>Položka dokladu Pohody.</summary>
    public class PolozkaDokladu : ICloneable
    {
        /// <summary>ID původního řádku (zdrojového dokladu), -1 = není.</summary>
        public long PolIDorig = -1;
        /// <summary>ID nově vytvořeného řádku, -1 = není.</summary>
        public long PolIDnew = -1;
        /// <summary>
        /// -1 means no stock card. jeStejnaSklad compares it directly, so two lines that both hold
        /// -1 match on this field.
        /// </summary>
        public int SKzID = -1;
        public string SKzIDS;
        public string EAN;
        public int IDinterni = -1;
        public int IDinterniZdrojoveho = -1;
        public int poradiInterni = -1;
        public int OrderFld = -1;

        public double mnozstvi;
        /// <summary>Množství k vyřízení, NaN = neurčeno.</summary>
        public double mnozstviKvyrizeni = double.NaN;
        public double mnozstviPozadovane;
        public double mnozstviPreneseno;
        /// <summary>Koeficient měrné jednotky (0 se bere jako 1).</summary>
        public double MJkoef = 1;
        public double hmotnost;

        public string nazev;
        public string poznamka;
        public string puvodniNazev;
        public string puvodniPoznamka;
        public string jednotka;
        public string jednotkaZakladni;
        public string vCislo;
        public string MOSSDruh;
        public string PDPkod;
        public bool? PDP;

        public bool JeKompletni;
        public bool jeTextova;
        public bool jeSlevovaPolozka;
        public bool jeRezervovana;
        public bool jeVazena;
        public bool nahrazeno;

        public DateTime? expirace;
        public Cena cena;
        public double? slevaSamostatne;
        public TypEvidencnihoCisla typEvCisla = TypEvidencnihoCisla.Zadne;
        public TypZasoby typZasoby = TypZasoby.Karta;
        public PrihlasenyUzivatel vlozil;
        public RecyklacniPrispevek RecyklacniPrispevek;

        public IdIdsPair stredisko;
        public IdIdsPair cinnost;
        public IdIdsPair zakazka;
        public IdIdsPair predkontace;
        public IdIdsPair cleneniDPH;
        public IdIdsPair cleneniKVDPH;
        public IdIdsPair sklad;

        /// <summary>
        /// The lists start empty but can be replaced by null; Clone turns a null list into an empty
        /// one in the copy.
        /// </summary>
        public List<BalniJednotka> balniJednotky = new List<BalniJednotka>();
        public List<BalniListPol> balniListy = new List<BalniListPol>();
        public List<PolozkaVyrobku> polozkyVyrobku = new List<PolozkaVyrobku>();
        public List<SeskupeniDokladu> puvodniDoklady = new List<SeskupeniDokladu>();
        public List<VolitelnyParametr> volitelneParametry = new List<VolitelnyParametr>();

        /// <summary>Identifikátory (TID) navázané na položku; hodnota říká, zda je TID přidán (true) nebo odebrán (false).</summary>
        [XmlIgnore]
        public Dictionary<string, bool> TIDs = new Dictionary<string, bool>();

        public PolozkaDokladu()
        {
        }

        /// <summary>
        /// Only these five fields are set; all others keep their defaults: ids -1, MJkoef 1, empty
        /// lists.
        /// </summary>
        public PolozkaDokladu(int SKzID, double mnozstvi, Cena cena, string vCislo, DateTime? expirace)
        {
            this.SKzID = SKzID;
            this.mnozstvi = mnozstvi;
            this.cena = cena;
            this.vCislo = vCislo;
            this.expirace = expirace;
        }

        /// <summary>Kopie položky včetně vlastních seznamů.</summary>
        public object Clone()
        {
            // MemberwiseClone copies references, so the Cena object and the other object fields
            // stay shared with the original. Only the lists and TIDs get new containers below.
            var p = (PolozkaDokladu)MemberwiseClone();
            // ToList gives a new list holding the same element objects, so adding or removing
            // items is independent but editing an item affects both.
            p.balniJednotky = balniJednotky?.ToList() ?? new List<BalniJednotka>();
            p.balniListy = balniListy?.ToList() ?? new List<BalniListPol>();
            p.polozkyVyrobku = polozkyVyrobku?.ToList() ?? new List<PolozkaVyrobku>();
            p.puvodniDoklady = puvodniDoklady?.ToList() ?? new List<SeskupeniDokladu>();
            p.volitelneParametry = volitelneParametry?.ToList() ?? new List<VolitelnyParametr>();
            // A new dictionary with the same pairs, so marking TIDs on the copy leaves the
            // original untouched.
            p.TIDs = TIDs == null ? new Dictionary<string, bool>() : new Dictionary<string, bool>(TIDs);
            return p;
        }

        /// <summary>Stejná zásoba na stejném skladě ve stejné jednotce.</summary>
        public bool jeStejnaSklad(PolozkaDokladu p)
        {
            // Null texts compare as empty and a missing warehouse as ID -1 with an empty IDS. So a
            // null sklad equals a sklad with ID -1 and an empty IDS, and a null SKzIDS equals "".
            return p != null && SKzID == p.SKzID && (SKzIDS ?? "") == (p.SKzIDS ?? "") && (jednotka ?? "") == (p.jednotka ?? "")
                && (sklad?.ID ?? -1) == (p.sklad?.ID ?? -1) && (sklad?.IDS ?? "") == (p.sklad?.IDS ?? "");
        }

        /// <summary>Stejná cena (jednotková cena, sleva, sazba a způsob DPH).</summary>
        public bool jeStejnaCena(PolozkaDokladu p)
        {
            if (p == null) return false;
            // Two lines without a price count as the same price; if only one has a price, they
            // differ.
            if (cena == null || p.cena == null) return cena == null && p.cena == null;
            // The unit price is compared with Equals; the discount, the VAT rate and the sDPH flag
            // are compared with ==.
            return cena.jednotkovaCena.Equals(p.cena.jednotkovaCena) && cena.sleva == p.cena.sleva && cena.sazbaDPH == p.cena.sazbaDPH && cena.sDPH == p.cena.sDPH;
        }

        /// <summary>Identická položka (pro sdružování): stejná zásoba, sklad, šarže, cena, text a poznámka.</summary>
        public bool jeStejna(PolozkaDokladu p)
        {
            // jeStejnaSklad runs first and returns false for a null p, so the later p. accesses
            // are never reached with null. The cheap identity checks also short-circuit before the
            // price and texts are compared.
            return jeStejnaSklad(p) && (vCislo ?? "") == (p.vCislo ?? "") && jeStejnaCena(p) && jeTextova == p.jeTextova
                && (nazev ?? "") == (p.nazev ?? "") && (poznamka ?? "") == (p.poznamka ?? "");
        }
    }
}
