/*
 * Builds two fixed lookup tables once, in the static constructor, and exposes them as shared
 * static lists: one row per document type with its codes, folder, labels, movement direction,
 * price kind and menu paths, and one row per stock item type. The static constructor runs before
 * the first access to either property, so readers get the filled lists unless a caller has
 * replaced or changed them, which affects every reader. Rows are appended in source order, and
 * nothing here looks rows up or checks them for uniqueness.
 */
using System.Collections.Generic;

namespace TorteFen
{
    public static class PohodaInfo
    {
        /// <summary>
        /// Public setter and a mutable List: any code can add, remove or swap rows, and the change
        /// is seen program-wide.
        /// </summary>
        public static List<InformaceDokladu> InformaceDokladu { get; set; }

        public static List<InformaceZasoby> InformaceZasoby { get; set; }

        static PohodaInfo()
        {
            // The first argument of each row is a distinct TypDokladu value; the second is
            // Nedefinovan except on seven rows (issued offer, both orders, issued invoice,
            // receipt, issue slip and production request), which name a matching
            // TypZdrojovehoDokladu.
            InformaceDokladu = new List<InformaceDokladu>();
            // Cash receipt and cash payment share the code "HO", the folder "pokladna" and both
            // menu paths; they differ in the numbers 1 and 2 and in selling versus purchase
            // prices. The last two strings of every row are the same menu path written in Czech
            // and in Slovak, with "\\" giving one backslash.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Prijmovy_PD, TypZdrojovehoDokladu.Nedefinovan, "HO", 1, 27, 3, "pokladna", 3, 1, "Příjmový pokl. d.", null, "PrijmovyPokladniDoklad", "PPD", TypPohybu.Zadny, false, TypCen.Prodejni, "Účetnictví\\Pokladna", "Podvojné účtovníctvo\\Pokladňa"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Vydajovy_PD, TypZdrojovehoDokladu.Nedefinovan, "HO", 2, 27, 3, "pokladna", 3, 2, "Výdajový pokl. d.", null, "VydajovyPokladniDoklad", "VPD", TypPohybu.Zadny, false, TypCen.Nakupni, "Účetnictví\\Pokladna", "Podvojné účtovníctvo\\Pokladňa"));
            // The internal document has no movement and no price kind, and passes -1 in positions
            // where most other rows hold numbers.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Interni_doklad, TypZdrojovehoDokladu.Nedefinovan, "pInt", -1, 29, 5, "interni", 7, -1, "Interní doklad", null, "InterniDoklad", "PINT", TypPohybu.Zadny, false, TypCen.Zadne, "Účetnictví\\Interní doklady", "Podvojné účtovníctvo\\Interné doklady"));
            // Offers, demands and orders come in received/issued pairs that share a code and a
            // folder; received offers, issued demands and issued orders are marked as receipts
            // with purchase prices, and the opposite members of each pair as issues with selling
            // prices.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Nabidka_prijata, TypZdrojovehoDokladu.Nedefinovan, "NAB", 1, 212, 6, "nabidky", 56, -1, "Nabídka přij.", null, "NabidkaPrijata", "PNAB", TypPohybu.Prijem, false, TypCen.Nakupni, "Fakturace\\Přijaté nabídky", "Fakturácia\\Prijaté ponuky"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Nabidka, TypZdrojovehoDokladu.Nabidka_vydana, "NAB", 2, 92, 6, "nabidky", 35, -1, "Nabídka vyd.", null, "NabidkaVydana", "VNAB", TypPohybu.Vydej, false, TypCen.Prodejni, "Fakturace\\Vydané nabídky", "Fakturácia\\Vydané ponuky"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Poptavka, TypZdrojovehoDokladu.Nedefinovan, "POP", 1, 213, 41, "poptavky", 57, -1, "Poptávka přij.", null, "PoptavkaPrijata", "PPOP", TypPohybu.Vydej, false, TypCen.Prodejni, "Fakturace\\Přijaté poptávky", "Fakturácia\\Prijaté dopyty"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Poptavka_vydana, TypZdrojovehoDokladu.Nedefinovan, "POP", 2, 97, 41, "poptavky", 36, -1, "Poptávka vyd.", null, "PoptavkaVydana", "VPOP", TypPohybu.Prijem, false, TypCen.Nakupni, "Fakturace\\Vydané poptávky", "Fakturácia\\Vydané dopyty"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Objednavka_prijata, TypZdrojovehoDokladu.Objednavka_prijata, "OBJ", 1, 11, 7, "objednavky", 21, -1, "Objednávka přij.", null, "ObjednavkaPrijata", "POBJ", TypPohybu.Vydej, false, TypCen.Prodejni, "Fakturace\\Přijaté objednávky", "Fakturácia\\Prijaté objednávky"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Objednavka_vydana, TypZdrojovehoDokladu.Objednavka_vydana, "OBJ", 2, 12, 7, "objednavky", 10, -1, "Objednávka vyd.", null, "ObjednavkaVydana", "VOBJ", TypPohybu.Prijem, false, TypCen.Nakupni, "Fakturace\\Vydané objednávky", "Fakturácia\\Vydané objednávky"));
            // The four received invoice kinds share the code "FA", the folder "faktury" and the
            // menu path; they differ in the fourth argument (11, 12, 13, 18), which each repeats
            // as its ninth, and in their labels and short codes.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Faktura_prijata, TypZdrojovehoDokladu.Nedefinovan, "FA", 11, 3, 8, "faktury", 11, 11, "Faktura přij.", null, "FakturaPrijata", "PFA", TypPohybu.Prijem, true, TypCen.Nakupni, "Fakturace\\Přijaté faktury", "Fakturácia\\Prijaté faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Dobropis_prijaty, TypZdrojovehoDokladu.Nedefinovan, "FA", 12, 3, 8, "faktury", 11, 12, "Dobropis přij.", null, "DobropisPrijaty", "PDOB", TypPohybu.Prijem, true, TypCen.Nakupni, "Fakturace\\Přijaté faktury", "Fakturácia\\Prijaté faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Vrubopis_prijaty, TypZdrojovehoDokladu.Nedefinovan, "FA", 13, 3, 8, "faktury", 11, 13, "Vrubopis přij.", null, "FakturaPrijata", "PVRU", TypPohybu.Prijem, true, TypCen.Nakupni, "Fakturace\\Přijaté faktury", "Fakturácia\\Prijaté faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.ODD_prijaty, TypZdrojovehoDokladu.Nedefinovan, "FA", 18, 3, 8, "faktury", 11, 18, "ODD přijatý", null, "OddPrijaty", "PODD", TypPohybu.Prijem, true, TypCen.Nakupni, "Fakturace\\Přijaté faktury", "Fakturácia\\Prijaté faktúry"));
            // Other liabilities here, and other receivables further down, carry no movement, false
            // and -1 as the ninth argument, unlike the invoice rows.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Ostatni_zavazek, TypZdrojovehoDokladu.Nedefinovan, "FA", 15, 19, 8, "faktury", 13, -1, "Ostatní závazek", null, "OstatniZavazek", "POST", TypPohybu.Zadny, false, TypCen.Nakupni, "Fakturace\\Ostatní závazky", "Fakturácia\\Ostatné záväzky"));
            // Advance and proforma invoices, received here and issued further down, share one
            // folder, menu path and set of numbers per direction, and differ only in the fourth
            // argument, labels and codes.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Zalohovka_prijata, TypZdrojovehoDokladu.Nedefinovan, "FA", 14, 44, 8, "faktury", 12, -1, "Zálohovka přij.", null, "ZalohovkaPrijata", "PZF", TypPohybu.Prijem, false, TypCen.Nakupni, "Fakturace\\Přijaté zálohové faktury", "Fakturácia\\Prijaté zálohové faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Proforma_prijata, TypZdrojovehoDokladu.Nedefinovan, "FA", 16, 44, 8, "faktury", 12, -1, "Proforma přij.", null, "ProformaPrijata", "PPF", TypPohybu.Prijem, false, TypCen.Nakupni, "Fakturace\\Přijaté zálohové faktury", "Fakturácia\\Prijaté zálohové faktúry"));
            // Issued invoice kinds mirror the received ones: they share a code, folder and menu
            // path, and the fourth argument (1, 2, 3, 8) is repeated as the ninth.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Faktura_vydana, TypZdrojovehoDokladu.Faktura_vydana, "FA", 1, 2, 8, "faktury", 22, 1, "Faktura vyd.", null, "FakturaVydana", "VFA", TypPohybu.Vydej, true, TypCen.Prodejni, "Fakturace\\Vydané faktury", "Fakturácia\\Vydané faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Dobropis_vydany, TypZdrojovehoDokladu.Nedefinovan, "FA", 2, 2, 8, "faktury", 22, 2, "Dobropis vyd.", null, "DobropisVydany", "VDOB", TypPohybu.Vydej, true, TypCen.Prodejni, "Fakturace\\Vydané faktury", "Fakturácia\\Vydané faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Vrubopis_vydany, TypZdrojovehoDokladu.Nedefinovan, "FA", 3, 2, 8, "faktury", 22, 3, "Vrubopis vyd.", null, "VrubopisVydany", "VVRU", TypPohybu.Vydej, true, TypCen.Prodejni, "Fakturace\\Vydané faktury", "Fakturácia\\Vydané faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.ODD_vydany, TypZdrojovehoDokladu.Nedefinovan, "FA", 8, 2, 8, "faktury", 22, 8, "ODD vydaný", null, "OddVydany", "VODD", TypPohybu.Vydej, true, TypCen.Prodejni, "Fakturace\\Vydané faktury", "Fakturácia\\Vydané faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Ostatni_pohledavka, TypZdrojovehoDokladu.Nedefinovan, "FA", 5, 18, 8, "faktury", 24, -1, "Ostatní pohled.", null, "OstatniPohledavka", "VOST", TypPohybu.Zadny, false, TypCen.Prodejni, "Fakturace\\Ostatní pohledávky", "Fakturácia\\Ostatné pohľadávky"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Zalohovka_vydana, TypZdrojovehoDokladu.Nedefinovan, "FA", 4, 43, 8, "faktury", 23, -1, "Zálohovka vyd.", null, "ZalohovkaVydana", "VZF", TypPohybu.Vydej, false, TypCen.Prodejni, "Fakturace\\Vydané zálohové faktury", "Fakturácia\\Vydané zálohové faktúry"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Proforma_vydana, TypZdrojovehoDokladu.Nedefinovan, "FA", 6, 43, 8, "faktury", 23, -1, "Proforma vyd.", null, "ProformaVydana", "VPF", TypPohybu.Vydej, false, TypCen.Prodejni, "Fakturace\\Vydané zálohové faktury", "Fakturácia\\Vydané zálohové faktúry"));
            // Stock documents use their own codes; the receipt, the issue slip and the rows after
            // them, except the inventory list, pass true.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Prijemka, TypZdrojovehoDokladu.Prijemka, "SKPP", -1, 6, 10, "prijemky", 26, -1, "Příjemka", null, "Prijemka", "SKPP", TypPohybu.Prijem, true, TypCen.Nakupni, "Sklady\\Příjemky", "Sklady\\Príjemky"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Vydejka, TypZdrojovehoDokladu.Vydejka, "SKPV", -1, 7, 11, "vydejky", 27, -1, "Výdejka", null, "Vydejka", "SKPV", TypPohybu.Vydej, true, TypCen.Prodejni, "Sklady\\Výdejky", "Sklady\\Výdajky"));
            // The production sheet and the production request share the code "SKMV", the folder
            // "vyroba" and the number 12, and are told apart by 1 and 2 in the fourth argument.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Vyroba, TypZdrojovehoDokladu.Nedefinovan, "SKMV", 1, 9, 12, "vyroba", 32, -1, "Výrobní list", null, "Vyroba", "SKMV", TypPohybu.Prijem, true, TypCen.Zadne, "Sklady\\Výroba", "Sklady\\Výroba"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Prevodka, TypZdrojovehoDokladu.Nedefinovan, "SKMP", -1, 8, 13, "prevod", 33, -1, "Převodka", null, "Prevodka", "SKMP", TypPohybu.Prevod, true, TypCen.Zadne, "Sklady\\Převod", "Sklady\\Prevod"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Vyrobni_pozadavek, TypZdrojovehoDokladu.Vyrobni_pozadavek, "SKMV", 2, 245, 12, "vyroba", 59, -1, "Výrobní požadavek", null, "VyrobniPozadavek", "SKMVVP", TypPohybu.Prijem, true, TypCen.Zadne, "Sklady\\Výrobní požadavky", "Sklady\\Výrobné požiadavky"));
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Prodejka, TypZdrojovehoDokladu.Nedefinovan, "PH", -1, 10, 30, "prodejky", 25, 1, "Prodejka", null, "Prodejka", "PH", TypPohybu.Vydej, true, TypCen.Prodejni, "Sklady\\Prodejky", "Sklady\\Predajky"));
            // The inventory list is the only row with a null folder, and it passes -1 for three of
            // its five numbers.
            InformaceDokladu.Add(new InformaceDokladu(TypDokladu.Inventurni_seznam, TypZdrojovehoDokladu.Nedefinovan, "SKzInvSeznamy", -1, 153, -1, null, 51, -1, "Inv. seznam", null, "InventurniSeznam", "INV", TypPohybu.Zadny, false, TypCen.Zadne, "Sklady\\Inventurní seznamy", "Sklady\\Inventúrne zoznamy"));


            // Stock item types are numbered 1 to 6, each with an English key and a Czech and a
            // Slovak label; the two labels are the same for the first four.
            InformaceZasoby = new List<InformaceZasoby>();
            InformaceZasoby.Add(new InformaceZasoby(1, "card", "Karta", "Karta"));
            InformaceZasoby.Add(new InformaceZasoby(2, "text", "Textová", "Textová"));
            InformaceZasoby.Add(new InformaceZasoby(3, "service", "Služba", "Služba"));
            InformaceZasoby.Add(new InformaceZasoby(4, "set", "Komplet", "Komplet"));
            InformaceZasoby.Add(new InformaceZasoby(5, "product", "Výrobek", "Výrobok"));
            InformaceZasoby.Add(new InformaceZasoby(6, "package", "Souprava", "Súprava"));
        }
    }
}
