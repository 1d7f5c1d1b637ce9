/*
 * Holds one accounting document that is being built up, either read from the accounting database
 * or filled by the caller, and writes it out as an XML data pack for import. The Nacti* methods
 * read through PohodaDB: NactiZdrojovyDoklad loads a source document into zdrojovy and copies its
 * header onto this object, NactiPolozkyZdrojovehoDokladu appends the source lines, NactiParametry
 * attaches optional parameters and NactiZalohyKPOBJ collects advance invoices into zalohy.
 * pridejPolozku and PrenesZdrojovyDoCiloveho fill the target polozky, and the StavKVyrizeni
 * methods compare those lines with the source lines through IDinterniZdrojoveho or PolIDorig.
 * getDocument then writes header, items, advance payments, sale-voucher payments and footer. Every
 * XML helper reads the shared fields full and prefix, which only getDocument and getDocumentBody
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TorteFen {
    public class PohodaDoklad {
        /// <summary>
        /// Optional second document. When set, getDocument writes its complete dataPackItem body
        /// into the same data pack, ahead of this document's own body.
        /// </summary>
        public PohodaDoklad pdPredImportem;
        /// <summary>
        /// For issued invoices, issued corrective tax documents and issued credit notes, a set id
        /// or number is written as cancelDocument. Whenever this field is non-null, getDocFooter
        /// leaves out the summary and EET blocks.
        /// </summary>
        public IdentifikaceDokladu stornoDokladu;
        /// <summary>
        /// Written as correctiveDocument under the same type rules as stornoDokladu. A non-null
        /// value also shortens the footer, just as stornoDokladu does.
        /// </summary>
        public IdentifikaceDokladu opravaDokladu;
        public IdIdsPair dopravce;
        public string ico;
        public bool parovatIDpolozekDokladu;
        /// <summary>
        /// Changes only how getRoundingVAT maps code 7. With this set it gives "up2tenthEveryRate";
        /// otherwise it gives "noneEveryRate".
        /// </summary>
        public bool isSKpohoda;
        /// <summary>
        /// POHODA -> Primární zdroj informací o dokladu (faktura, výdejka, příjemka atd.).
        /// </summary>
        public TypDokladu typDokladu;
        /// <summary>
        /// Source document loaded by NactiZdrojovyDoklad and extended by
        /// NactiPolozkyZdrojovehoDokladu. StavVykryvani, StavKVyrizeni and StavKVyrizeniJednoduchy
        /// read it without a null check, so a source must be loaded before they are called.
        /// PrenesZdrojovyDoCiloveho sets it back to null.
        /// </summary>
        public ZdrojovyDoklad zdrojovy;
        /// <summary>
        /// A single settled document. For receipt and expense cash vouchers, this field or
        /// hrazeneDokladyDPH replaces the whole item list with liquidation items (see getItems).
        /// </summary>
        public HrazenyDoklad hrazeny;
        /// <summary>
        /// Settled documents split by VAT rate. Each one becomes one LiquidationItem with one
        /// liquidationItem per rate line.
        /// </summary>
        public List<HrazenyDokladDPH> hrazeneDokladyDPH;
        public string cisloDokladu;
        /// <summary>
        /// Written as originalDocument on received invoices and vouchers, as numberOrder on
        /// received orders, and as originalDocumentNumber on issued credit and debit notes.
        /// </summary>
        public string puvodniDoklad;
        public string vlastniCisloObjednavky;
        public DateTime? vlastniDatumObjednavky;
        public string varSym;
        public string parSym;
        /// <summary>
        /// Written as the acc element in the header and in every item, but only for receipts, issue
        /// slips and production documents.
        /// </summary>
        public string ucetA;
        public Adresa fakturacniAdresa;
        public Adresa dodaciAdresa;
        public double castka;
        public IdIdsPair stredisko;
        public IdIdsPair cinnost;
        public IdIdsPair zakazka;
        public IdIdsPair ciselnaRada;
        public IdIdsPair formaUhrady;
        public IdIdsPair ciziMena;
        public IdIdsPair ucet;
        public IdIdsPair pokladna;
        public IdIdsPair strediskoCil;
        public IdIdsPair skladCil;
        public IdIdsPair sklad;
        public IdIdsPair predkontace;
        public IdIdsPair cleneniDPH;
        public IdIdsPair cleneniKVDPH;
        public IdIdsPair prodejniCena;
        /// <summary>
        /// Document rounding code such as "math2half", set by nastavZaokrouhleni. getDocFooter
        /// writes it in the summary. getZalohy also uses it to round the item total before advances
        /// are capped against it.
        /// </summary>
        public string zaokrouhleniDokladu;
        /// <summary>
        /// VAT rounding code set by nastavZaokrouhleni. It is written as roundingVAT only when it
        /// is not empty.
        /// </summary>
        public string zaokrouhleniDPH;
        /// <summary>
        /// Nullable so that the summary can leave out calculateVAT completely. nastavZaokrouhleni
        /// always sets it to true or false.
        /// </summary>
        public bool? vypocetDPHzeZaokrouhleni;
        /// <summary>
        /// Makes the header carry empty dateOfReceipt elements for receipts and production
        /// documents, and also an empty timeOfReceipt for transfers.
        /// </summary>
        public bool odlozenyPrijem = false;
        /// <summary>
        /// Writes postponedIssue=true, but only on issued invoices, issued corrective tax documents
        /// and issued credit notes.
        /// </summary>
        public bool odlozenyVydej = false;
        public double toleranceMin;
        public double toleranceMax;
        public bool toleranceJenVazeneMerene;
        public string poznamka;
        public string interniPoznamka;
        public string textDokladu;
        public bool jeRezervovano;
        /// <summary>
        /// True only when a source document is loaded and it holds at least one line.
        /// </summary>
        public bool JsouZdrojovePolozky { get { return zdrojovy != null && zdrojovy.polozky != null && zdrojovy.polozky.Count > 0; } }
        public List<BalniList> balniListy = new List<BalniList>();
        /// <summary>
        /// Turns on the link element in each item that carries a source line id, so that the target
        /// line is tied to its source line.
        /// </summary>
        public bool vazbyPresPohoduLink = false;
        /// <summary>
        /// Value written into the link action element. The value "-1" switches to a per-item
        /// choice: 4 when the item reports JeKompletni, otherwise 2.
        /// </summary>
        public string vazbyPresPohoduVyridit = "2";
        public string poleNahrazeno;
        public EETinfo eetInfo;
        /// <summary>
        /// Set by NactiHlavicku and NactiZdrojovyDoklad to true when the invoicing address record
        /// has a non-empty RelSzDPHskz column.
        /// </summary>
        public bool DPH0skz;
        /// <summary>
        /// When set, getZalohy writes the stored exchange rate and amount of an advance as
        /// rateExcRateDiff and amountExcRateDiff. This happens only when the advance is in a
        /// foreign currency and its rate is not NaN.
        /// </summary>
        public bool UplatnitZalohovkyDleDataUhrady;
        public string XSLTdata = null;
        /// <summary>
        /// Stays null until NactiZalohyKPOBJ finds at least one advance invoice. Amounts in it are
        /// stored as negative numbers. Only issued and received invoices write these entries.
        /// </summary>
        public List<Zaloha> zalohy = null;
        /// <summary>
        /// When true, getZalohy deducts advances only up to the rounded item total including VAT.
        /// The last advance that does not fit is cut down proportionally, and any advances after it
        /// are skipped.
        /// </summary>
        public bool uplatnitZalohyDoVyseFaktury = false;
        /// <summary>
        /// Payments of a sale voucher, written as prodejkaPayments between the items and the
        /// footer. They are used only when typDokladu is Prodejka.
        /// </summary>
        public List<UhradaProdejky> uhradyProdejky;
        /// <summary>
        /// Namespace prefix including the colon, such as "inv:". It is derived from full and used
        /// by every element helper.
        /// </summary>
        internal string prefix;
        /// <summary>
        /// Full root element name, such as "inv:invoice". Header, item and detail element names are
        /// built by adding a suffix to it.
        /// </summary>
        internal string full;
        /// <summary>
        /// EU VAT registration, written as regVATinEU for invoices, orders, offers, enquiries,
        /// receipts and issue slips. NactiZdrojovyDoklad fills it from DICRegDPHEU.
        /// </summary>
        public IdIdsPair registraceDPHeu = null;
        /// <summary>
        /// One of four flags (with PolIDorig &gt; 0, a price object, or a separate discount) that
        /// let getItem write a price block for a line.
        /// </summary>
        public bool uvadetCeny;
        /// <summary>
        /// When true, empty centre, activity and contract values are written out explicitly. An
        /// empty IDS becomes an empty ids element and a null IDS becomes valueType nullValue,
        /// instead of the element being left out.
        /// </summary>
        public bool uvestPrazdneStrCinZak = false;
        /// <summary>
        /// Becomes the insertAttachStock attribute of every stockItem element.
        /// </summary>
        public bool vkladatSvazane = false;
        public CisloUctu cisloUctu = null;
        /// <summary>
        /// Summary amounts used only when the document has no items and no hrazeny. In a foreign
        /// currency only Osvobozeno is written, as priceSum.
        /// </summary>
        public CastkyHlavicka castkyVhlavicce = null;
        /// <summary>
        /// Foreign-currency rate written in the summary. A value of zero means the rate element is
        /// left out.
        /// </summary>
        public double kurzCiziMeny;
        /// <summary>
        /// Amount the foreign-currency rate refers to. A value of zero leaves out the amount
        /// element.
        /// </summary>
        public int mnozstviCiziMeny;
        public bool vyriditZdrojovy;
        /// <summary>
        /// Name of an item parameter that receives the full name of the user who inserted the line.
        /// It is written only for lines that have vlozil set.
        /// </summary>
        public string poleProJmenoUzivateleUPolozek = null;
        /// <summary>
        /// Name of an item parameter that receives the line quantity as a numberValue with a dot as
        /// decimal separator.
        /// </summary>
        public string poleProMnozstviUPolozek = null;
        public string poleProExpiraciUVC = null;
        public string jinePoleHmotnost = null;
        /// <summary>
        /// Nullable, so markRecord is written only when the caller has set a value.
        /// </summary>
        public bool? oznacitDoklad = null;
        /// <summary>Status EET pro neprovádění EET nebo EET již provedené</summary>
        public StavEET? statusEET = null;
        /// <summary>
        /// Data pack id. When it is 0, getXmlHeader or getDocHeader fills it from
        /// DateTime.Now.Ticks, so the pack and its first item share the same id.
        /// </summary>
        public long commID = 0;

        /// <summary>
        /// Written as the version attribute of dataPack, dataPackItem and the root document
        /// element.
        /// </summary>
        internal string version = "2.0";
        /// <summary>
        /// Version number of the target system. getAddress compares it with 13500 to decide whether
        /// a sale voucher may carry a delivery address.
        /// </summary>
        public int verzePohody = 0;
        /// <summary>
        /// POHODA -> sazby DPH (key = sazba DPH, value = Pohoda sazba) Dokumentace k dataType rateVATType http://www.stormware.cz/schema/version_2/type.xsd
        /// </summary>
        internal Dictionary<int, string> sazbyDPHproXML = new Dictionary<int, string>();
        /// <summary>
        /// Defaults to the moment the object was created. It is written as the date element, and
        /// for transfers also as the time element.
        /// </summary>
        public DateTime datumVystaveni = DateTime.Now;
        public DateTime? datumDUZP = null;
        public DateTime? datumUcPrip = null;
        public DateTime? datumVyriditOd = null;
        public DateTime? datumDodani = null;
        public DateTime? datumVyriditDo = null;
        public DateTime? datumSplatnosti = null;
        public DateTime? datumKHDPH = null;
        public DateTime? datumPlatnostDo = null;
        public DateTime? datumUplatDPH = null;
        public string ucetProplaceniCislo = null;
        public string ucetProplaceniBanka = null;
        public bool nevkladatSklad = false;
        /// <summary>
        /// Target lines. PrenesZdrojovyDoCiloveho replaces this list with the source list, and
        /// getItems replaces it with a list in which serial-numbered lines are split.
        /// </summary>
        public List<PolozkaDokladu> polozky = new List<PolozkaDokladu>();
        public List<TiskInfo> tisk = new List<TiskInfo>();
        public List<VolitelnyParametr> volitelneParametry = new List<VolitelnyParametr>();
        /// <summary>
        /// Copy of the line that pridejPolozku most recently created or increased. Its quantity is
        /// the amount added in that call, not the line's running total.
        /// </summary>
        public PolozkaDokladu posledniPolozka = null;
        /// <summary>
        /// Labels written in the header, except for inventory lists and transfers. NactiHlavicku
        /// fills it when AStitky is set.
        /// </summary>
        public List<Stitek> stitky = new List<Stitek>();
        /// <summary>
        /// MOSS code. When not empty, it makes the header write MOSS and evidence elements and
        /// makes each item write typeServiceMOSS, for the listed issued document types.
        /// </summary>
        public string MOSS = string.Empty;
        public List<string> MOSSdukaz = new List<string>();
        /// <summary>
        /// DateTime.MinValue means not set. In that case the MOSS header on issued credit, debit
        /// and corrective documents uses today's date instead.
        /// </summary>
        public DateTime MOSSpuvodniDUZP = DateTime.MinValue;
        /// <summary>
        /// Pro ukládní Vašich vlastních dat
        /// </summary>
        public object VlastniData = null;
        /// <summary>
        /// Written as liquidation, but only on internal documents.
        /// </summary>
        public bool intDocLikvidace = false;
        public int stav;
        /// <summary>
        /// Id dokladu ve výstupní databázi
        /// </summary>
        internal int IDdokladu = -1;

        //--------------------------------------------------------------------
        /// <summary>Konstruktor objektu PohodaDoklad</summary>
        public PohodaDoklad() {
            // Keys 0 to 3 are the rate codes stored in Cena.sazbaDPH, and AktualizujDPH and
            // NastavSlevy rely on exactly these codes. Keys above 100 are historic rates, for
            // which getItem and getZalohy also write percentVAT.
            sazbyDPHproXML.Add(0, "none");       //bez DPH
            sazbyDPHproXML.Add(1, "low");        //snížená
            sazbyDPHproXML.Add(2, "high");       //zakladni
            sazbyDPHproXML.Add(3, "third");      //třetí
            sazbyDPHproXML.Add(101, "historyLow");    //historické snížená
            sazbyDPHproXML.Add(102, "historyHigh");   //historické zakladni
            sazbyDPHproXML.Add(103, "historyThird");  //historické třetí
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Zda je doklad skladový (přebírá stavy skladu, respektive rezervace?)
        /// </summary>
        public bool JeSkladovy => !Tools.isIN(typDokladu, new object[] { TypDokladu.Inventurni_seznam, TypDokladu.Objednavka_prijata, TypDokladu.Objednavka_vydana, TypDokladu.Nabidka, TypDokladu.Nabidka_prijata, TypDokladu.Poptavka, TypDokladu.Poptavka_vydana });

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda pro hromadné nastavení sazby DPH v položkách na dané hodnoty
        /// </summary>
        /// <param name="zakladni"></param>
        /// <param name="snizena"></param>
        /// <param name="treti"></param>
        public void AktualizujDPH(double zakladni, double snizena, double treti) {
            // Array indexed by rate code (0 none, 1 reduced, 2 basic, 3 third). The arguments are
            // fractions, so basic 0.21 becomes 21 percent.
            double[] hodnotyDPH = new double[4] { 0.0, (snizena * 100), (zakladni * 100), (treti * 100) };
            foreach (PolozkaDokladu p in polozky) {
                // Only codes 1 to 3 are updated. Zero-rate lines and historic codes above 100 keep
                // their percentage.
                if (p.cena.sazbaDPH < 1 || p.cena.sazbaDPH > 3) continue;
                // A third rate of zero means the third rate does not exist. Such lines move to the
                // basic code 2 and then get the basic percentage on the next line.
                if (hodnotyDPH[3] == 0.0 && p.cena.sazbaDPH == 3) p.cena.sazbaDPH = 2;
                p.cena.procentaDPH = hodnotyDPH[p.cena.sazbaDPH];
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda pro zjištění celkové hmotnosti dokladu na základě zadaného SQL dotazu, na výstup nutné zadat výpočet celkové hmotnosti (POZOR viz parametry).
        /// </summary>
        /// <param name="pohodaDB">Instance PohodaDB</param>
        /// <param name="vlastniPoleHmotnost">Nepovinný, null/IsNullOrWhitespace pro výchozí hodnotu (Hmotnost) nebo SQL dotaz</param>
        /// <param name="vlastniPoleKoeficient">Nepovinný SQL výraz pro koeficient, kterým se hmotnost dělí</param>
        /// <returns></returns>
        public double ZjistiCelkovouHmotnost(PohodaDB pohodaDB, string vlastniPoleHmotnost, string vlastniPoleKoeficient) {
            // Maps each stock-item id to its weight per base unit, already divided by the
            // coefficient.
            Dictionary<int, double> slozeni = new Dictionary<int, double>();
            // One query for all distinct stock ids on the lines; lines without a stock item (SKzID
            // -1) are left out. Either argument may be an SQL expression that is placed directly
            // into the select list. When left empty they default to the Hmotnost column and the
            // constant 1.
            string[,] hodnoty = pohodaDB.sqlToArray("SELECT ID, " + (string.IsNullOrWhiteSpace(vlastniPoleHmotnost) ? "Hmotnost" : vlastniPoleHmotnost) + "," + (string.IsNullOrWhiteSpace(vlastniPoleKoeficient) ? "1" : vlastniPoleKoeficient) + "  FROM SKz WHERE ID IN (" + Tools.getCommaList(polozky.Where(x => x.SKzID > -1).Distinct().Select(x => x.SKzID).ToList()) + ")");
            for (int i = 0; i < hodnoty.GetLength(0); i++) {
                // The coefficient defaults to 1 when it cannot be parsed, and the next line also
                // turns a zero into 1, so the division never divides by zero.
                double d = hodnoty[i, 2].ParseAsDouble(1d);
                if (d == 0) d = 1;
                // Example: weight 500 with coefficient 1000 stores 0.5 per base unit. An
                // unparsable weight counts as 0.
                slozeni.Add(hodnoty[i, 0].ParseAsInt(-1), hodnoty[i, 1].ParseAsDouble(0d) / d);
            }
            double celkem = 0;
            foreach (var item in slozeni) {
                // The weight per unit is multiplied by the total base quantity of all lines with
                // that stock id. Example: 0.5 × (2 × MJkoef 6 + 3 × 1) = 0.5 × 15 = 7.5.
                celkem += item.Value * polozky.Where(x => x.SKzID == item.Key).Sum(x => x.mnozstvi * x.MJkoef);
            }
            return celkem;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda pro zjištění celkového množství ve vybrané jednotce v rámci jedné položky u seriového čísla nebo šarže, pro výrobní čísla má smysl pouze SKzID bez nutnosti zadání čísla výrobního čísla.
        /// </summary>
        /// <param name="SKzID">ID zboží</param>
        /// <param name="VCislo">Nepovinný VC (sériové, šarže)</param>
        /// <returns></returns>
        public double ZjistiCelkoveMnozstvi(int SKzID, string VCislo = null) {
            // Adds up base quantities of document lines and of production components for one stock
            // item, optionally limited to one serial or batch number.
            double celkem = 0;
            foreach (PolozkaDokladu p in polozky) {
                // In this loop only a null VCislo matches every serial number. An empty string
                // matches only lines whose vCislo is empty too.
                if (p.SKzID == SKzID && (VCislo == null || VCislo == p.vCislo))
                    celkem += p.mnozstvi * p.MJkoef;
            }
            // Production components are also counted. Here an empty or whitespace VCislo matches
            // every serial, and component quantities are added without any unit coefficient.
            foreach (PolozkaDokladu p in polozky.Where(x => x.polozkyVyrobku != null && x.polozkyVyrobku.Count > 0)) {
                foreach (PolozkaVyrobku pv in p.polozkyVyrobku.Where(x => x.SKzID == SKzID && (string.IsNullOrWhiteSpace(VCislo) || VCislo == x.VCislo))) {
                    celkem += pv.Mnozstvi;
                }
            }
            return celkem;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda pro zjištění celkového počtu MJ v rámci dokladu, nepodporuje seriová nebo šaržová čísla
        /// </summary>
        /// <returns></returns>
        public double ZjistiCelkemMJ() {
            double celkem = 0;
            foreach (PolozkaDokladu p in polozky) {
                // Adds up base quantities over all lines, whatever their serial number. Example: 2
                // × 6 + 3 × 1 = 15.
                celkem += p.mnozstvi * p.MJkoef;
            }
            return celkem;
        }


        //--------------------------------------------------------------------
        /// <summary>
        /// Přidá na konec seznamu položek volné řádky s výší slev (ve stejných sazbách DPH jako jsou položky slevované), pokud není sleva na položce zadaná, pak tato sleva se na ni nevztahuje (ze zdrojové databáze)
        /// </summary>
        /// <param name="textSlevy">Text před výší slevy, před ním se většinou objevuje znaménko mínus pro jasné rozeznání jestli se jedná o slevu nebo přirážku</param>
        /// <param name="slevaDoklad">x% slevy požadované na celkový doklad</param>
        /// <param name="slevaPolozky">x% procentuální sleva, která bude uplatněna - přičtena k již zadané - na stávajících položkách v dokladu</param>
        /// <param name="slevaPolozkyIZlevnene">True pokud se má sleva z položek aplikovat také na položky již zlevněné</param>
        /// <param name="slevyNaIndividualni">True pokud se má sleva aplikovat také na položky s individuální cenou</param>
        /// <param name="maximalniSleva">Maximální možná sleva na položku</param>
        public void NastavSlevy(string textSlevy, double slevaDoklad, double slevaPolozky, bool slevaPolozkyIZlevnene, bool slevyNaIndividualni, double? maximalniSleva) {
            // Puts the document percentage into the text used by every discount line. Example:
            // "Sleva" with 10 becomes "Sleva 10%".
            textSlevy = textSlevy + " " + Tools.MyRound(slevaDoklad, 4) + "%";
            // Seven running totals: the zero rate, plus for each of rates 1 to 3 separate totals
            // for prices with and without VAT, so that each discount line is added in the same
            // price mode as the lines it reduces.
            double slevaVZakladni = 0, slevaVSnizene = 0, slevaVTrete = 0, slevaVZakladniSdph = 0, slevaVSnizeneSdph = 0, slevaVTreteSdph = 0, slevaVNulove = 0;
            foreach (PolozkaDokladu p in polozky) {
                // A line takes the extra line discount only if it has no discount yet or
                // slevaPolozkyIZlevnene is set, and only if it has no individual price or
                // slevyNaIndividualni is set.
                if (((p.cena.sleva == 0) || slevaPolozkyIZlevnene) && ((!p.cena.jeIndividualniCena) || slevyNaIndividualni)) {
                    // Discounts compound rather than add up. Example: an existing 10% combined
                    // with 5% gives 1 − 0.9 × 0.95 = 0.145, which is 14.5%.
                    p.cena.sleva = (1 - ((1 - (p.cena.sleva / 100)) * (1 - (slevaPolozky / 100)))) * 100; //přepočet slev
                    // The cap applies only to lines without an individual price, even when
                    // slevyNaIndividualni let those lines take the discount.
                    if (maximalniSleva.HasValue && !p.cena.jeIndividualniCena && (p.cena.sleva > maximalniSleva)) p.cena.sleva = (double)maximalniSleva;
                }
                // Every line, whether or not it took the line discount, adds price × quantity ×
                // document percentage to its rate's total. Example: 100 × 3 × 10% = 30. Lines with
                // codes outside 0 to 3 add nothing.
                if (p.cena.sazbaDPH == 0) slevaVNulove += ((p.cena.vyslednaCenaBezDPH * p.mnozstvi) * (slevaDoklad / 100));
                else if (p.cena.sazbaDPH == 1) {
                    if (p.cena.sDPH) slevaVSnizeneSdph += ((p.cena.vyslednaCenaSDPH * p.mnozstvi) * (slevaDoklad / 100)); else slevaVSnizene += ((p.cena.vyslednaCenaBezDPH * p.mnozstvi) * (slevaDoklad / 100));
                }
                else if (p.cena.sazbaDPH == 2) {
                    if (p.cena.sDPH) slevaVZakladniSdph += ((p.cena.vyslednaCenaSDPH * p.mnozstvi) * (slevaDoklad / 100)); else slevaVZakladni += ((p.cena.vyslednaCenaBezDPH * p.mnozstvi) * (slevaDoklad / 100));
                }
                else if (p.cena.sazbaDPH == 3) {
                    if (p.cena.sDPH) slevaVTreteSdph += ((p.cena.vyslednaCenaSDPH * p.mnozstvi) * (slevaDoklad / 100)); else slevaVTrete += ((p.cena.vyslednaCenaBezDPH * p.mnozstvi) * (slevaDoklad / 100));
                }
            }
            // Each non-zero total becomes one text line with quantity 1, a negative price and the
            // rate code of its group. IDinterni continues from the current count. A second call
            // would also discount the lines added by the first call.
            if (slevaVNulove != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVNulove, 0, 0), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
            if (slevaVSnizene != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVSnizene, 1, 0), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
            // The fourth Cena argument marks this line as priced with VAT, matching the group that
            // was totalled from vyslednaCenaSDPH.
            if (slevaVSnizeneSdph != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVSnizeneSdph, 1, 0, true), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
            if (slevaVZakladni != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVZakladni, 2, 0), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
            if (slevaVZakladniSdph != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVZakladniSdph, 2, 0, true), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
            if (slevaVTrete != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVTrete, 3, 0), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
            if (slevaVTreteSdph != 0) polozky.Add(new PolozkaDokladu() { nazev = textSlevy, mnozstvi = 1, cena = new Cena(-slevaVTreteSdph, 3, 0, true), jeTextova = true, jeSlevovaPolozka = true, IDinterni = polozky.Count });
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda přepočítá celkovou cenu dokladu bez DPH
        /// </summary>
        /// <param name="slevaDoklad">x% procentuální slevy na doklad</param>
        /// <param name="slevaPolozky">x% procentuální sleva, která bude uplatněna - přičtena k již zadané - na stávajících položkách v dokladu</param>
        /// <param name="slevaPolozkyIZlevnene">True pokud se má sleva z položek aplikovat také na položky již zlevněné</param>
        /// <param name="slevyNaIndividualni">True pokud se má sleva aplikovat také na položky s individuální cenou</param>
        /// <param name="maximalniSleva">Maximální možná sleva na položku</param>
        /// <returns></returns>
        public double ZjistiCelkemCastkaBezDPH(double slevaDoklad, double slevaPolozky, bool slevaPolozkyIZlevnene, bool slevyNaIndividualni, double? maximalniSleva) {
            // Works out what the total without VAT would be under the given discounts, without
            // changing any line, unlike NastavSlevy.
            double celkem = 0;
            foreach (PolozkaDokladu p in polozky) {
                // Eligible lines are multiplied by the extra factor instead of having it
                // compounded into their stored discount. Example: a 5% extra discount gives a
                // factor of 0.95.
                double presnaSleva = (((p.cena.sleva == 0) || slevaPolozkyIZlevnene) && ((!p.cena.jeIndividualniCena) || slevyNaIndividualni)) ? 1 - (slevaPolozky / 100) : 1;
                // When the stored discount is above the cap, the factor is replaced by one that
                // brings the line back to the capped discount. This happens for eligible and
                // ineligible lines alike. Example: existing 30%, cap 20% gives 0.8 / 0.7 ≈ 1.143.
                if (maximalniSleva.HasValue && !p.cena.jeIndividualniCena && (p.cena.sleva > maximalniSleva)) presnaSleva = (1 - ((double)maximalniSleva / 100)) / (1 - (p.cena.sleva / 100));
                celkem += (p.mnozstvi * p.cena.vyslednaCenaBezDPH) * presnaSleva;
            }
            // The document discount is applied once to the sum. Example: 1000 with 10% gives 900.
            return celkem * (1 - (slevaDoklad / 100));
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda přepočítá celkovou cenu dokladu včetně DPH
        /// </summary>
        /// <param name="slevaDoklad">x% slevy požadované na celkový doklad</param>
        /// <param name="slevaPolozky">x% procentuální sleva, která bude uplatněna - přičtena k již zadané - na stávajících položkách v dokladu</param>
        /// <param name="slevaPolozkyIZlevnene">True pokud se má sleva z položek aplikovat také na položky již zlevněné</param>
        /// <param name="slevyNaIndividualni">True pokud se má sleva aplikovat také na položky s individuální cenou</param>
        /// <param name="maximalniSleva">Maximální možná sleva na položku</param>
        /// <returns></returns>
        public double ZjistiCelkemCastkaSDPH(double slevaDoklad, double slevaPolozky, bool slevaPolozkyIZlevnene, bool slevyNaIndividualni, double? maximalniSleva) {
            // Same calculation as the method without VAT, but built on vyslednaCenaSDPH.
            double celkem = 0;
            foreach (PolozkaDokladu p in polozky) {
                double presnaSleva = (((p.cena.sleva == 0) || slevaPolozkyIZlevnene) && ((!p.cena.jeIndividualniCena) || slevyNaIndividualni)) ? 1 - (slevaPolozky / 100) : 1;
                if (maximalniSleva.HasValue && !p.cena.jeIndividualniCena && (p.cena.sleva > maximalniSleva)) presnaSleva = (1 - ((double)maximalniSleva / 100)) / (1 - (p.cena.sleva / 100));
                celkem += (p.mnozstvi * p.cena.vyslednaCenaSDPH) * presnaSleva;
            }
            return celkem * (1 - (slevaDoklad / 100));
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda pro zjištění součtu doklady bez DPH z DB Pohoda, bez slev okolností
        /// </summary>
        /// <returns></returns>
        public double ZjistiCelkemCastkaBezDPH() {
            // Plain sum of quantity × price without VAT, with no extra discounts.
            double celkem = 0;
            foreach (PolozkaDokladu p in polozky) {
                celkem += p.mnozstvi * p.cena.vyslednaCenaBezDPH;
            }
            return celkem;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Metoda pro zjištění součtu dokladu včetně DPH z DB Pohoda, bez slev okolností
        /// </summary>
        /// <returns></returns>
        public double ZjistiCelkemCastkaSDPH() {
            // Plain sum of quantity × price including VAT, with no extra discounts.
            double celkem = 0;
            foreach (PolozkaDokladu p in polozky) {
                celkem += p.mnozstvi * p.cena.vyslednaCenaSDPH;
            }
            return celkem;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro naplnění atributu zalohy, je nutné nejprve nastavit ZdrojovyDoklad (DokladOrig)!
        /// </summary>
        /// <param name="pohodaDB">Objekt PohodaDB</param>
        /// <param name="IDobjednavky"></param>
        /// <param name="iNeuhrazene"></param>
        public void NactiZalohyKPOBJ(PohodaDB pohodaDB, int IDobjednavky, bool iNeuhrazene, string sqlDotaz = null) {
            // Column order of each row: 0 invoice id, 1 currency, 2 centre, 3 activity, 4 VAT
            // classification, 5 posting, 6 contract number, 7 currency amount, 8 number, 9 total
            // in home currency, 10 total in foreign currency.
            string[,] faktury;
            // Default search: advance invoices linked through their lines to lines of order
            // IDobjednavky, filtered by the RelTpFak and RelAgID values in the query, not
            // cancelled and with nothing applied yet. When iNeuhrazene is false it also requires
            // DatLikv to be set.
            if (string.IsNullOrWhiteSpace(sqlDotaz))
                faktury = pohodaDB.sqlToArray(
                    string.Format(
                        @"SELECT DISTINCT FA.id, FA.RefCM, FA.RefStr, FA.RefCin, FA.RelTpDph, FA.RelPK, FA.CisloZAK, FA.CmMnoz, FA.Cislo, FA.KcCelkem, FA.CmCelkem from OBJpol LEFT JOIN FApol ON OBJpol.ID=FApol.RefPol, FA where FA.ID=FApol.RefAg AND FA.RelTpFak IN (4,6) AND (FApol.RelAgID=11 OR FApol.RelAgID=-11) AND FA.DatStorn is null AND FA.TpStorn=0 AND FA.RelStorn IS NULL AND FA.KcUplat=0 AND OBJpol.RefAg={0} {1}", IDobjednavky, iNeuhrazene ? string.Empty : "AND FA.DatLikv IS NOT NULL"
                    )
                ); // 0 faktura.ID, 1 cm, 2 str, 3 cin, 4 dphtyp, 5 platby, 6 varsym, 7 cmMnoz, 8 Cislo
            else
                faktury = pohodaDB.sqlToArray(
                    @"SELECT DISTINCT FA.id, FA.RefCM, FA.RefStr, FA.RefCin, FA.RelTpDph, FA.RelPK, FA.CisloZAK, FA.CmMnoz, FA.Cislo, FA.KcCelkem, FA.CmCelkem from FA where FA.ID IN (" + sqlDotaz.Replace("#ID#", IDobjednavky + "") + ") AND FA.RelTpFak IN (4,6) AND FA.DatStorn is null AND FA.TpStorn=0 AND FA.RelStorn IS NULL AND FA.KcUplat=0"); // 0 faktura.ID, 1 cm, 2 str, 3 cin, 4 dphtyp, 5 platby, 6 varsym, 7 cmMnoz, 8 Cislo
            // When nothing is found, zalohy is left as it was, so it may still be null afterwards.
            if (faktury.GetLength(0) == 0) return;
            if (this.zalohy == null) this.zalohy = new List<Zaloha>();
            for (int i = 0; i < faktury.GetLength(0); i++) {
                int idFA = faktury[i, 0].ParseAsInt(-1);
                // Only in the custom-query mode are invoices already in zalohy skipped. With the
                // default query, a repeated call adds the same invoices again.
                if (!string.IsNullOrWhiteSpace(sqlDotaz) && this.zalohy.Count(x=>x.zdrojovyDoklad.ID == idFA)>0) continue;

                // pomer and ccmMnoz stay 1 for home-currency invoices. For a foreign-currency
                // invoice the currency amount comes from column 7, and -1 is used when it cannot
                // be parsed.
                int ccmMnoz = 1;
                double pomer = 1;
                if (!string.IsNullOrWhiteSpace(faktury[i, 1])) ccmMnoz = faktury[i, 7].ParseAsInt(-1);

                // Payments of this invoice from Uhrady. Column 0 is the amount in the invoice
                // currency (foreign for a foreign-currency invoice), 1 the linked tax document, 2
                // the home-currency amount, 3 the payment date.
                string[,] platby = pohodaDB.sqlToArray("SELECT " + ((string.IsNullOrWhiteSpace(faktury[i, 1])) ? "KcU" : "CmU") + ", RefDD, KcU, DatumU from Uhrady WHERE RelAgH=43 and RelIdH=" + faktury[i, 0]);
                if (platby.GetLength(0) > 0) {
                    // The remaining totals start at the invoice totals and are reduced by each
                    // payment. iNeuhrazene later uses what is left.
                    double zbyvajiciNaParovani = Tools.parseDouble(faktury[i, 9]);
                    double zbyvajiciNaParovaniCiz = Tools.parseDouble(faktury[i, 10]);
                    for (int p = 0; p < platby.GetLength(0); p++) {
                        // The exchange rate is calculated only for foreign-currency invoices where
                        // both amounts are non-zero. Otherwise pomer keeps the value from the
                        // previous payment of the same invoice.
                        if (!string.IsNullOrWhiteSpace(faktury[i, 1]) && platby[p, 0].ParseAsDouble(0) != 0 && platby[p, 2].ParseAsDouble(0) != 0) {
                            // When pohodaDB.jeSlovak is set, the rate is foreign per home.
                            // Otherwise it is home per foreign, then multiplied by the currency
                            // amount. Example: 2500 home for 100 foreign with amount 1 gives 25.
                            if (pohodaDB.jeSlovak)
                                pomer = platby[p, 0].ParseAsDouble(0) / platby[p, 2].ParseAsDouble(0);
                            else
                                pomer = (platby[p, 2].ParseAsDouble(0) / platby[p, 0].ParseAsDouble(0));
                            pomer = pomer * ccmMnoz;
                        }
                        zbyvajiciNaParovani -= platby[p, 2].ParseAsDouble(0);
                        zbyvajiciNaParovaniCiz -= platby[p, 0].ParseAsDouble(0);
                        // A payment without a tax document becomes a single zero-VAT line whose
                        // negative base is the whole paid amount.
                        if (string.IsNullOrWhiteSpace(platby[p, 1])) {
                            this.zalohy.Add(new Zaloha() {
                                castkaZaklad = -platby[p, 0].ParseAsDouble(0),
                                castkaDPH = 0,
                                stredisko = new IdIdsPair(faktury[i, 2], null),
                                cinnost = new IdIdsPair(faktury[i, 3], null),
                                ciziMena = new IdIdsPair(faktury[i, 1], null),
                                cleneniDPH = new IdIdsPair(faktury[i, 4], null),
                                predkontace = new IdIdsPair(faktury[i, 5], null),
                                sDPH = false,
                                sazbaDPH = SazbaDPH.Nulova,
                                zakazka = new IdIdsPair(-1, faktury[i, 6]),
                                procentaDPH = 0,
                                zdrojovyDoklad = new IdIdsPair(faktury[i, 0], null),
                                kurzCiziMeny = pomer, kurzMnozstvi = ccmMnoz, cisloZalohovky = faktury[i, 8], datumUhrady = Tools.parseDateTime(platby[p, 3], null)
                            });
                        }
                        else {
                            // A payment with a tax document takes that document's VAT lines
                            // instead. The document's own currency decides whether home-currency
                            // (Kc) or foreign-currency (Cm) columns are read.
                            string cdph = pohodaDB.sqlToOne("SELECT RefCM FROM pINT WHERE ID=" + platby[p, 1], null);
                            string[,] pol;
                            if (string.IsNullOrWhiteSpace(cdph))
                                pol = pohodaDB.sqlToArray("SELECT pINTpol.RelSzDPH, pINTpol.SDph, pINTpol.Kc, pINTpol.KcDPH, pINTpol.ProcentoDPH, pINT.Cislo FROM pINTpol, pINT WHERE pINT.ID=pINTpol.RefAg AND pINTpol.RefAg=" + platby[p, 1] + " ORDER BY (CASE WHEN pINTpol.SText like '%zaokrouhl%' THEN 0 ELSE 1 END),KcJedn");
                            else
                                pol = pohodaDB.sqlToArray("SELECT pINTpol.RelSzDPH, pINTpol.SDph, pINTpol.Cm, pINTpol.CmDPH, pINTpol.ProcentoDPH, pINT.Cislo FROM pINTpol, pINT WHERE pINT.ID=pINTpol.RefAg AND pINTpol.RefAg=" + platby[p, 1] + " ORDER BY (CASE WHEN pINTpol.SText like '%zaokrouhl%' THEN 0 ELSE 1 END),CmJedn");
                            for (int j = 0; j < pol.GetLength(0); j++) {
                                // Lines with a zero base are skipped, even if they carry VAT.
                                if (pol[j, 2].ParseAsDouble(0) == 0) continue;
                                this.zalohy.Add(new Zaloha() {
                                    castkaZaklad = -pol[j, 2].ParseAsDouble(0),
                                    castkaDPH = -pol[j, 3].ParseAsDouble(0),
                                    stredisko = new IdIdsPair(faktury[i, 2], null),
                                    cinnost = new IdIdsPair(faktury[i, 3], null),
                                    ciziMena = new IdIdsPair(cdph, null),
                                    cleneniDPH = new IdIdsPair(faktury[i, 4], null),
                                    predkontace = new IdIdsPair(faktury[i, 5], null),
                                    sDPH = pol[j, 1].ParseAsBool(false, "1;true;t;yes;y;ano;a"),
                                    sazbaDPH = (SazbaDPH)pol[j, 0].ParseAsInt(-1),
                                    zakazka = new IdIdsPair(-1, faktury[i, 6]),
                                    procentaDPH = pol[j, 4].ParseAsDouble(0),
                                    zdrojovyDoklad = new IdIdsPair(faktury[i, 0], null),
                                    kurzCiziMeny = pomer, kurzMnozstvi = ccmMnoz, cisloZalohovky = faktury[i, 8], datumUhrady = Tools.parseDateTime(platby[p, 3], null), cisloDD = pol[j, 5]
                                });
                            }
                        }
                    }
                    // Only when unpaid advances are wanted is the rest added, and only if it is
                    // positive. Example: total 1000, paid 600, so -400 is added as a zero-VAT
                    // line.
                    if (iNeuhrazene) {
                        // An empty currency column parses to -1, which selects the home-currency
                        // remainder; any currency id selects the foreign remainder.
                        if (((faktury[i, 1].ParseAsInt(-1) == -1) ? zbyvajiciNaParovani : zbyvajiciNaParovaniCiz) > 0) //zbývající neuhrazenou část přidáme jen pokud ještě něco zbývá
                            zalohy.Add(new Zaloha() {
                                castkaZaklad = -((faktury[i, 1].ParseAsInt(-1) == -1) ? zbyvajiciNaParovani : zbyvajiciNaParovaniCiz),
                                castkaDPH = 0,
                                stredisko = new IdIdsPair(faktury[i, 2], null),
                                cinnost = new IdIdsPair(faktury[i, 3], null),
                                ciziMena = new IdIdsPair(faktury[i, 1], null),
                                cleneniDPH = new IdIdsPair(faktury[i, 4], null),
                                predkontace = new IdIdsPair(faktury[i, 5], null),
                                sDPH = false,
                                sazbaDPH = SazbaDPH.Nulova,
                                zakazka = new IdIdsPair(-1, faktury[i, 6]),
                                procentaDPH = 0,
                                zdrojovyDoklad = new IdIdsPair(faktury[i, 0], null),
                                kurzCiziMeny = pomer, kurzMnozstvi = ccmMnoz, cisloZalohovky = faktury[i, 8]
                            });
                    }
                }
                else {
                    // An invoice without payments is deducted in full: the foreign total when
                    // RefCM is set, otherwise the home total.
                    string[,] zal = pohodaDB.sqlToArray("SELECT RefCM, KcCelkem, CmCelkem FROM FA WHERE ID=" + faktury[i, 0]);
                    double hodnota = zal[0, string.IsNullOrWhiteSpace(zal[0, 0]) ? 1 : 2].ParseAsDouble(0);
                    // NaN and 0 record that there is no payment rate. getZalohy checks for NaN
                    // before it writes any exchange-rate difference.
                    pomer = double.NaN;
                    ccmMnoz = 0;
                    zalohy.Add(new Zaloha() {
                        castkaZaklad = -hodnota,
                        castkaDPH = 0,
                        stredisko = new IdIdsPair(faktury[i, 2], null),
                        cinnost = new IdIdsPair(faktury[i, 3], null),
                        ciziMena = new IdIdsPair(faktury[i, 1], null),
                        cleneniDPH = new IdIdsPair(faktury[i, 4], null),
                        predkontace = new IdIdsPair(faktury[i, 5], null),
                        sDPH = false,
                        sazbaDPH = SazbaDPH.Nulova,
                        zakazka = new IdIdsPair(-1, faktury[i, 6]),
                        procentaDPH = 0,
                        zdrojovyDoklad = new IdIdsPair(faktury[i, 0], null),
                        kurzCiziMeny = pomer, kurzMnozstvi = ccmMnoz, cisloZalohovky = faktury[i, 8]
                    });
                }
            }
        }

        /// <summary>
        /// Funkce pro přenesení položek ze zdrojového dokladu do cílového dokladu a z timto aktualizuje hlavičku cílového dokladu, v zdrojový doklad se nuluje
        /// </summary>
        public void PrenesZdrojovyDoCiloveho() {
            // Does nothing when no source is loaded, so the target lines stay untouched.
            if (zdrojovy == null) return;
            foreach (PolozkaDokladu p in zdrojovy.polozky) {
                // Each source line's requested quantity becomes its actual quantity before the
                // lines move over.
                p.mnozstvi = p.mnozstviPozadovane;
            }
            // The target now uses the source's list object itself. Any lines that were in polozky
            // before are dropped.
            polozky = zdrojovy.polozky;
            // An empty IDS with no id is set to null. When uvestPrazdneStrCinZak is on, the header
            // then writes valueType nullValue instead of an empty ids element.
            if (zdrojovy.stredisko != null && zdrojovy.stredisko.ID == -1 && zdrojovy.stredisko.IDS == "") zdrojovy.stredisko.IDS = null;
            stredisko = zdrojovy.stredisko;
            if (zdrojovy.cinnost != null && zdrojovy.cinnost.ID == -1 && zdrojovy.cinnost.IDS == "") zdrojovy.cinnost.IDS = null;
            cinnost = zdrojovy.cinnost;
            if (zdrojovy.zakazka != null && zdrojovy.zakazka.ID == -1 && zdrojovy.zakazka.IDS == "") zdrojovy.zakazka.IDS = null;
            zakazka = zdrojovy.zakazka;
            this.textDokladu = zdrojovy.textDokladu;
            this.poznamka = zdrojovy.poznamka;
            this.interniPoznamka = zdrojovy.interniPoznamka;
            // The source is released. Later links in getItem and the StavKVyrizeni checks then see
            // no source.
            this.zdrojovy = null;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro zjištění volitelných parametrů u hlavičky dokladu
        /// </summary>
        /// <param name="pohodaDB">TorteFen.PohodaDB</param>
        /// <param name="vylouceneParametry">Seznam parametrů, které se nemají zahrnout do dokladu (název, popisek)</param>
        public void NactiParametry(PohodaDB pohodaDB, List<string> vylouceneParametry) {
            // vylouceneParametry by mělo obsahovat RefVPr1Items, RefVPr1Items, RefVPr3Items a RefVPr4Items, Kod, VCislo, MJ a pod, pokud by jsme do nich importovali a nechtěli mít vyplněny zde
            string tableExp = tabulkaZdrojovehoDokladu(); //získáme tabulku ze které budeme přebírat parametry (pro různé typy zdrojových dokladů)
            // Parameter agenda number used in every sVP query below. It is 7 for both order types
            // and 10 for receipts.
            int agendaVP = agendaVolitelnychParametru(); //zjistíme z jakého seznamu budeme čerpat parametry
            // No other source type has a table mapped here, so the method returns without adding
            // anything.
            if (tableExp == null) return;
            // First pass: header-level parameters (Items=0) of the agenda, leaving out type 10 and
            // the names in vylouceneParametry.
            string sql = string.Format("SELECT sVPpol.Nazev, sVPpol.RelTyp FROM sVPpol, sVP WHERE sVPpol.RefAg=sVP.ID AND sVP.RelVpTb={0} AND sVPpol.RelTyp<>10 AND sVPpol.Items=0", agendaVP);
            if (Tools.valS(vylouceneParametry))
                sql += " AND Nazev NOT IN (" + Tools.getCommaList(vylouceneParametry, true, false) + ")";
            string[,] parametry = pohodaDB.sqlToArray(sql);
            for (int i = 0; i < parametry.GetLength(0); i++) {
                string nazev = parametry[i, 0];
                string nazevSeznamu = null;
                string typ = parametry[i, 1];

                // Names starting with RefVPr are bound to a list. RelUL below 800 means a system
                // list, and 800 or more means a user-defined list.
                if (nazev.StartsWith("RefVPr")) { //pokud se jedná o číselníkový parametr
                    // Looks up which list the parameter uses. parseInt0 turns a missing value into
                    // 0, which leads to the system-list branch.
                    int RelUL = Tools.parseInt0(pohodaDB.sqlToOne(string.Format("SELECT sVPpol.RelUL FROM sVP, sVPpol WHERE sVP.id=sVPpol.RefAg and sVP.RelVpTb={0} AND sVPpol.Nazev='{1}' and sVPpol.Items=0", agendaVP, nazev)));
                    if (RelUL < 800) { // pokud to není číselníkový parametr (700) najskýtá číselník systém (v paramtru RelUL je ID číselníku)
                        // The header column with the parameter's name holds the id of the chosen
                        // list entry.
                        int id = pohodaDB.sqlToOne(string.Format("SELECT {0} FROM {1} WHERE ID={2}", nazev, tableExp, zdrojovy.idDokladu)).ParseAsInt(-1);
                        Dictionary<int, string> sys = null;
                        // Only RelUL 57, 37, 38 and 48 are mapped, to sSklad, sCin, sStr and
                        // sZeme. Any other system list leaves sys null, and nothing is added.
                        if (RelUL == 57) {
                            sys = pohodaDB.sqlToDictIdIds("sSklad");
                            nazevSeznamu = "Sklady";
                        }
                        if (RelUL == 37) {
                            nazevSeznamu = "Činnosti";
                            sys = pohodaDB.sqlToDictIdIds("sCin");
                        }
                        if (RelUL == 38) {
                            nazevSeznamu = "Střediska";
                            sys = pohodaDB.sqlToDictIdIds("sStr");
                        }
                        if (RelUL == 48) {
                            nazevSeznamu = "Země";
                            sys = pohodaDB.sqlToDictIdIds("sZeme");
                        }
                        // The stored id is turned into the entry's IDS text. An id that is not in
                        // the list adds nothing.
                        if (sys != null && sys.ContainsKey(id)) {
                            zdrojovy.volitelneParametry.Add(new VolitelnyParametr(nazev, typ, sys[id], nazevSeznamu, true, true));
                        }
                        continue;
                    }

                    //v else RelUL=800 (číselník váš)
                    bool pouzivatUUL = Tools.parseBool(pohodaDB.sqlToOne(string.Format("SELECT sVPUL.UseConstID FROM sVP, sVPpol, sVPUL WHERE sVP.ID=sVPpol.RefAg and sVP.RelVpTb={0} AND sVPpol.Nazev='{1}' AND sVPul.UsrAgId=sVPpol.RelUL and sVPpol.Items=0", agendaVP, nazev)));
                    string[,] hodnotaVUL;
                    if (pouzivatUUL)
                        hodnotaVUL = pohodaDB.sqlToArray(string.Format("SELECT sVPULpol.IDS, sVPUL.IDS FROM {0}, sVPUL, sVPULpol, sVP, sVPpol WHERE sVPpol.Items=0 AND sVP.ID=sVPpol.Refag AND sVPpol.Nazev='{1}' AND sVP.RelVpTb={2} AND {3}=sVPULpol.ConstID AND sVPULpol.Refag=sVPUL.ID AND {4}.ID={5}  AND sVPUL.UsrAgID={6}", tableExp, nazev, agendaVP, nazev, tableExp, zdrojovy.idDokladu, RelUL));
                    else
                        hodnotaVUL = pohodaDB.sqlToArray(string.Format("SELECT sVPULpol.IDS, sVPUL.IDS FROM {0}, sVPUL, sVPULpol WHERE sVPULpol.Refag=sVPUL.ID AND {1}=sVPULpol.ID AND sVPULpol.IDS IS NOT NULL AND {2}.ID={3}", tableExp, nazev, tableExp, zdrojovy.idDokladu));
                    // Only the first matching row is used. Its second column supplies the list
                    // name written with the parameter.
                    if (!Tools.valS(hodnotaVUL)) continue;
                    nazevSeznamu = hodnotaVUL[0, 1];
                    zdrojovy.volitelneParametry.Add(new VolitelnyParametr(nazev, typ, Tools.nullS(hodnotaVUL[0, 0], false), nazevSeznamu, true, true));
                    continue;
                }

                // A plain parameter is the header column value itself. Empty values are not added.
                string hodnota = Tools.nullS(pohodaDB.sqlToOne(string.Format("SELECT {0} FROM {1} WHERE id={2}", nazev, tableExp, zdrojovy.idDokladu)), false);
                if (!Tools.valS(hodnota)) continue;
                zdrojovy.volitelneParametry.Add(new VolitelnyParametr(nazev, typ, hodnota, nazevSeznamu, true, true));
            }

            // Second pass: item-level parameters (Items=1). Each one is read for all source lines
            // in one query.
            sql = string.Format("SELECT sVPpol.Nazev, sVPpol.RelTyp FROM sVPpol, sVP WHERE sVPpol.RefAg=sVP.ID AND sVP.RelVpTb={0} AND sVPpol.RelTyp<>10 AND sVPpol.Items=1", agendaVP);
            if (Tools.valS(vylouceneParametry))
                sql += " AND Nazev NOT IN (" + Tools.getCommaList(vylouceneParametry, true, false) + ")";
            parametry = pohodaDB.sqlToArray(sql);
            for (int i = 0; i < parametry.GetLength(0); i++) {
                string nazev = parametry[i, 0];
                string nazevSeznamu = null;
                string typ = parametry[i, 1];

                Dictionary<int, string> sys = null;
                int RelUL = -1;
                bool pouzivatUUL = false;
                if (nazev.StartsWith("RefVPr")) { //pokud se jedná o číselníkový parametr
                    // For item parameters the list type is looked up once per parameter, not per
                    // line.
                    RelUL = Tools.parseInt0(pohodaDB.sqlToOne(string.Format("SELECT sVPpol.RelUL FROM sVP, sVPpol WHERE sVP.id=sVPpol.RefAg and sVP.RelVpTb={0} AND sVPpol.Nazev='{1}' and sVPpol.Items=1", agendaVP, nazev)));
                    if (RelUL < 800) { // pokud to není číselníkový parametr (700) najskýtá číselník systém (v paramtru RelUL je ID číselníku)
                        if (RelUL == 57) {
                            sys = pohodaDB.sqlToDictIdIds("sSklad");
                            nazevSeznamu = "Sklady";
                        }
                        if (RelUL == 37) {
                            nazevSeznamu = "Činnosti";
                            sys = pohodaDB.sqlToDictIdIds("sCin");
                        }
                        if (RelUL == 38) {
                            nazevSeznamu = "Střediska";
                            sys = pohodaDB.sqlToDictIdIds("sStr");
                        }
                        if (RelUL == 48) {
                            nazevSeznamu = "Země";
                            sys = pohodaDB.sqlToDictIdIds("sZeme");
                        }
                    } else { //v else RelUL=800 (číselník váš)
                        string[,] seznam = pohodaDB.sqlToArray(string.Format("SELECT sVPUL.UseConstID, sVPUL.IDS FROM sVP, sVPpol, sVPUL WHERE sVP.ID=sVPpol.RefAg AND sVP.RelVpTb={0} AND sVPpol.Nazev='{1}' AND sVPUL.usragID=sVPpol.RelUL AND sVPpol.Items=1", agendaVP, nazev));
                        // A user-list parameter whose list definition cannot be found is skipped
                        // for every line.
                        if (seznam == null || seznam.GetLength(0) == 0) continue;
                        pouzivatUUL = Tools.parseBool(seznam[0, 0]);
                        nazevSeznamu = seznam[0, 1];
                    }
                }

                // Source line ids to query. They are also the keys used to give values back to the
                // lines.
                List<long> polozkyPohoda = zdrojovy.polozky.Select(x => x.PolIDorig).ToList();
                Dictionary<long, string> dataPol = new Dictionary<long, string>();
                string[,] hodnotyNPol;
                if (nazev.StartsWith("RefVPr")) {
                    if (RelUL < 800) { // pokud to není číselníkový parametr (700) najskýtá číselník systém (v paramtru RelUL je ID číselníku)
                        // Values come from the line table, whose name is the header table name
                        // plus "pol".
                        hodnotyNPol = pohodaDB.sqlToArray("SELECT ID, " + nazev + " FROM " + tableExp + "pol WHERE ID IN (" + Tools.getCommaList(polozkyPohoda) + ")");
                            for (int j = 0; j < hodnotyNPol.GetLength(0); j++) {
                                // System-list ids are turned into IDS text. Lines whose id is not
                                // in the list get no value.
                                if (sys != null && sys.ContainsKey(hodnotyNPol[j, 1].ParseAsInt(-1)))
                                    dataPol.Add(hodnotyNPol[j, 0].ParseAsInt(-1), sys[hodnotyNPol[j, 1].ParseAsInt(-1)]);
                            }
                    } else {
                        if (pouzivatUUL)
                            hodnotyNPol = pohodaDB.sqlToArray(string.Format("SELECT {0}pol.ID, sVPULpol.IDS FROM {1}pol, sVPUL, sVPULpol, sVP, sVPpol WHERE sVPpol.Items=1 AND sVP.ID=sVPpol.RefAg AND sVPpol.Nazev='{2}' AND sVP.RelVpTb={3} AND {4}=sVPULpol.ConstID AND sVPULpol.RefAg=sVPUL.ID AND {5}pol.ID IN ({6})  AND sVPUL.UsrAgID={7}",
                            tableExp, tableExp, nazev, agendaVP, nazev, tableExp, Tools.getCommaList(polozkyPohoda), RelUL));
                        else
                            hodnotyNPol = pohodaDB.sqlToArray("SELECT " + tableExp + "pol.ID, sVPULpol.IDS FROM " + tableExp + "pol, sVPUL, sVPULpol WHERE sVPULpol.RefAg=sVPUL.ID AND " + nazev + "=sVPULpol.ID AND sVPULpol.IDS is not null AND " + tableExp + "pol.ID IN (" + Tools.getCommaList(polozkyPohoda) + ")");
                        for (int j = 0; j < hodnotyNPol.GetLength(0); j++) {
                            // Lines with an empty value get no parameter.
                            if (!string.IsNullOrWhiteSpace(hodnotyNPol[j, 1]))
                                dataPol.Add(hodnotyNPol[j, 0].ParseAsInt(-1), hodnotyNPol[j, 1]);
                        }
                    }
                } else {
                    hodnotyNPol = pohodaDB.sqlToArray("SELECT ID, " + nazev + " FROM " + tableExp + "pol WHERE ID IN (" + Tools.getCommaList(polozkyPohoda) + ")");
                    for (int j = 0; j < hodnotyNPol.GetLength(0); j++) {
                        if (!string.IsNullOrWhiteSpace(hodnotyNPol[j, 1]))
                            dataPol.Add(hodnotyNPol[j, 0].ParseAsInt(-1), hodnotyNPol[j, 1]);
                    }
                }
                // Lines get their parameter lists created on demand, so lines without any value
                // keep volitelneParametry as it was.
                foreach (PolozkaDokladu p in zdrojovy.polozky) {
                    if (dataPol.ContainsKey(p.PolIDorig)) {
                        if (p.volitelneParametry == null) p.volitelneParametry = new List<VolitelnyParametr>();
                        p.volitelneParametry.Add(new VolitelnyParametr(nazev, typ, dataPol[p.PolIDorig], nazevSeznamu, true, true));
                    }
                }
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro načtení položek z libovolné tabulky s položkami v pohodě + vytvoření informace o zdrojovém dokladu, pokud je již zdrojový dokument načtený
        /// </summary>
        /// <param name="pohodaDB">TorteFen.PohodaDB</param>
        /// <param name="table">Tabulka ve které dokládáme hlavičku</param>
        /// <param name="idZaznamu"></param>
        /// <param name="vazbaNaSKz"></param>
        /// <param name="poleJineMnozstvi"></param>
        /// <param name="poleJineMnozstviPodminka"></param>
        /// <param name="poleNazev"></param>
        /// <param name="polePozn"></param>
        /// <param name="razeniPolozek"></param>
        /// <param name="vyloucitTextove"></param>
        /// <param name="vyloucitSluzby"></param>
        /// <param name="sdruzovatSkladove"></param>
        /// <param name="ignorovatPrenesene"></param>
        /// <param name="hlidatCeny"></param>
        /// <param name="rozdelitPoDokladech"></param>
        /// <param name="filtrPolozek"></param>
        /// <param name="poleOdecist">Pole pro odečtení od množství.</param>
        /// <returns></returns>
        public bool NactiPolozkyZdrojovehoDokladu(PohodaDB pohodaDB, string table, int idZaznamu, string vazbaNaSKz = null, string poleJineMnozstvi = null, string poleJineMnozstviPodminka = null, string poleNazev = "SText", string polePozn = "Pozn", string razeniPolozek = null, bool vyloucitTextove = false, bool vyloucitSluzby = false, bool sdruzovatSkladove = false, bool ignorovatPrenesene = false, bool hlidatCeny = false, bool rozdelitPoDokladech = false, string filtrPolozek = null, string poleOdecist = null, bool vyloucitHlavickyPolozkovych = true) {
            // The reservation flag is read only for order and SKMV headers, and every line read in
            // this call gets the same flag.
            bool rezervace = false; // jen pro OBJ a SKMV
            if (Tools.isIN(table.ToLower(), new string[] { "obj", "skmv" }))
                rezervace = Tools.parseBool(pohodaDB.sqlToOne(string.Format("SELECT Rezer FROM {0} WHERE ID={1}", table, idZaznamu)));

            string tablePol = table + "pol";
            // When no column is given, the line tables listed here link to stock items through
            // RefSKz0 and all others through RefSKz.
            if (vazbaNaSKz == null) {
                if (Tools.isIN(table, new string[] { "FA", "OBJ", "POP", "NAB", "SKPV", "SKPP", "PH" }))
                    vazbaNaSKz = "RefSKz0";
                else
                    vazbaNaSKz = "RefSKz";
            }
            // Shared FROM/WHERE part used by all the test queries and by the final query. The LEFT
            // JOIN keeps lines without a stock item unless a filter below removes them.
            string sqlSzboz = $" FROM {tablePol} LEFT JOIN SKz ON SKz.ID={tablePol}.{vazbaNaSKz} WHERE {tablePol}.RefAg={idZaznamu}";
            //pokud jde o typ služby
            if (vyloucitSluzby) sqlSzboz += " AND (SKz.RelSkTyp <> 3 OR SKz.RelSkTyp is null)";
            //pokud jde o textový řádek
            if (vyloucitTextove) sqlSzboz += " AND SKz.ID IS NOT NULL AND SKz.RelSkTyp<>2"; // RelSkTyp 2 = textová položka
            //pokud jde o nadřazené položce u kompletu vynecháváme
            if (vyloucitHlavickyPolozkovych && Tools.isIN(table, new string[] { "FA", "OBJ", "POP", "NAB", "SKPV", "SKPP", "PH" }) && (pohodaDB.verzePohody >= 13700))
                sqlSzboz += " AND (" + tablePol + ".ID <> " + tablePol + ".RefParentZ OR " + tablePol + ".RefParentZ IS NULL)";
            //pokud jde o systémové poznámky
            if (Tools.isIN(table, new string[] { "OBJ", "FA", "NAB", "POP", "SKPV", "SKPP", "PH" }))
                sqlSzboz += " AND (" + tablePol + ".RelAgID IS NULL OR " + tablePol + ".RelAgId<>-1001)";

            //pokud budeme filtrovat pro filtr položek
            if (!string.IsNullOrWhiteSpace(filtrPolozek))
                sqlSzboz += " AND (" + filtrPolozek + ")";

            // The requested ordering is used only if a test query with it returns rows. Otherwise,
            // or when the document has no lines, the lines are read without ORDER BY.
            string razeni = string.Empty;
            if (!string.IsNullOrEmpty(razeniPolozek)) {
                string[,] razeniT = pohodaDB.sqlToArray(string.Format("SELECT {0}.ID {1} ORDER BY {2}", tablePol, sqlSzboz, razeniPolozek));
                if (razeniT.GetLength(0) > 0)
                    razeni = string.Format(" ORDER BY {0}", razeniPolozek);
            }
            // A value in parentheses is an SQL expression, and every "@" in it is replaced by the
            // header table name. Any other value is a column of the line table. When the test
            // query returns no rows, the field is dropped.
            if (!string.IsNullOrEmpty(poleJineMnozstvi)) {
                if (poleJineMnozstvi.StartsWith("(") && poleJineMnozstvi.EndsWith(")") && pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}", poleJineMnozstvi.Replace("@", table)) + sqlSzboz).GetLength(0) == 0) poleJineMnozstvi = null;
                else if (!poleJineMnozstvi.StartsWith("(") && !poleJineMnozstvi.EndsWith(")") && pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}.{1}", tablePol, poleJineMnozstvi) + sqlSzboz).GetLength(0) == 0) poleJineMnozstvi = null;
            }
            // The field to subtract is tested the same way. When it is dropped, column 27 becomes
            // null and is not used.
            if (!string.IsNullOrEmpty(poleOdecist)) {
                if (poleOdecist.StartsWith("(") && poleOdecist.EndsWith(")") && pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}", poleOdecist.Replace("@", table)) + sqlSzboz).GetLength(0) == 0) poleOdecist = null;
                else if (!poleOdecist.StartsWith("(") && !poleOdecist.EndsWith(")") && pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}.{1}", tablePol, poleOdecist) + sqlSzboz).GetLength(0) == 0) poleOdecist = null;
            }
            // Becomes true only when the condition field survives its test. The alternative
            // quantity then applies only to lines whose condition parses as true.
            bool jineMnozstviSUvolnenim = false;
            if (!string.IsNullOrEmpty(poleJineMnozstviPodminka)) {
                if (poleJineMnozstviPodminka.StartsWith("(") && poleJineMnozstviPodminka.EndsWith(")") && pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}", poleJineMnozstviPodminka.Replace("@", table)) + sqlSzboz).GetLength(0) == 0) poleJineMnozstviPodminka = null;
                else if (!poleJineMnozstviPodminka.StartsWith("(") && !poleJineMnozstviPodminka.EndsWith(")") && pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}.{1}", tablePol, poleJineMnozstviPodminka) + sqlSzboz).GetLength(0) == 0) poleJineMnozstviPodminka = null;
                else jineMnozstviSUvolnenim = true;
            }
            // The default SText, an empty value, or an expression whose test returns nothing all
            // fall back to the line table's own SText column.
            if (((poleNazev == "SText") || (string.IsNullOrWhiteSpace(poleNazev))) || pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}", poleNazev) + sqlSzboz).GetLength(0) == 0) poleNazev = tablePol + ".SText";
            if (((polePozn == "Pozn") || (string.IsNullOrWhiteSpace(polePozn))) || pohodaDB.sqlToArray(string.Format("SELECT TOP 1 {0}", polePozn) + sqlSzboz).GetLength(0) == 0) polePozn = tablePol + ".Pozn";

            // Only these tables are checked for a document currency. When RefCM is set, unit
            // prices are taken from CmJedn instead of KcJedn.
            bool jeCiziMena = false;
            if (Tools.isIN(table, new string[] { "OBJ", "FA", "NAB", "POP", "SKPV", "SKPP" })) {
                string[,] mena = pohodaDB.sqlToArray(string.Format("SELECT RefCM FROM {0} WHERE ID={1}", table, idZaznamu));
                jeCiziMena = (mena.GetLength(0) > 0 && !string.IsNullOrEmpty(mena[0, 0]));
            }

            // Column map of the result: 0 line id, 1 stock id, 2 code, 3 serial, 4 serial type, 5
            // name, 6 note, 7 quantity, 8 delivered or transferred, 9 alternative quantity, 10
            // condition, 11 unit coefficient, 12 unit, 13 stock unit, 14 to 19 price data, 20 EAN,
            // 21 warehouse, 22 stock type, 23 raw text, 24 raw note, 25 order, 26 MOSS kind, 27
            // subtract field, 28 expiry.
            StringBuilder sb = new StringBuilder(string.Format("SELECT {0}.ID,SKz.ID, {0}.Kod,{0}.VCislo, SKz.RelSKzVC, {2}, {3}, {0}.Mnozstvi", tablePol, vazbaNaSKz, poleNazev, polePozn));
            // Orders read Dodano and FA and SKMV read Prenes. Every other table gets a constant 0,
            // so nothing counts as already transferred.
            if (Tools.isIN(table, new string[] { "OBJ" }))
                sb.Append(string.Format(", {0}.Dodano", tablePol));
            else if (Tools.isIN(table, new string[] { "FA", "SKMV" }))
                sb.Append(string.Format(", {0}.Prenes", tablePol));
            else
                sb.Append(", 0");
            if (!string.IsNullOrEmpty(poleJineMnozstvi)) {
                if (poleJineMnozstvi.StartsWith("(") && poleJineMnozstvi.EndsWith(")"))
                    sb.Append(string.Format(", {0}", poleJineMnozstvi.Replace("@", table)));
                else
                    sb.Append(string.Format(", {0}.{1}", tablePol, poleJineMnozstvi));
            } else sb.Append(", null");
            if (!string.IsNullOrEmpty(poleJineMnozstviPodminka)) {
                if (poleJineMnozstviPodminka.StartsWith("(") && poleJineMnozstviPodminka.EndsWith(")"))
                    sb.Append(string.Format(", {0}", poleJineMnozstviPodminka.Replace("@", table)));
                else
                    sb.Append(string.Format(", {0}.{1}", tablePol, poleJineMnozstviPodminka));
            } else sb.Append(", null");
            // Stock movement tables have no unit columns on the line, so coefficient 1 and the
            // stock item's unit are used. This keeps the stock unit at index 13.
            if (Tools.isIN(table, new string[] { "OBJ", "FA", "NAB", "POP", "SKPV", "SKPP", "PH" }))
                sb.Append(string.Format(", {0}.MJkoef, {0}.MJ", tablePol));
            else if (Tools.isIN(table, new string[] { "SKMP", "SKMV" }))
                sb.Append(", 1, SKz.MJ");
            sb.Append(", SKz.MJ");
            if (Tools.isIN(table, new string[] { "OBJ", "FA", "NAB", "POP", "SKPV", "SKPP" }))
                sb.Append(string.Format(", {0}.KcJedn, {0}.CmJedn, {0}.SDPH, {0}.RelSzDPH, {0}.ProcentoDPH, {0}.Sleva", tablePol));
            else if (Tools.isIN(table, new string[] { "PH" }))
                sb.Append(string.Format(", {0}.KcJedn, 0, {0}.SDPH, {0}.RelSzDPH, {0}.ProcentoDPH, {0}.Sleva", tablePol));
            else if (Tools.isIN(table, new string[] { "SKMP", "SKMV" }))
                sb.Append(", 0, 0, 0, 0, 0, 0");
            sb.Append(", SKz.EAN, SKz.RefSklad, SKz.RelSkTyp," + tablePol + ".SText, " + tablePol + ".Pozn, " + tablePol + ".OrderFld ");
            if (Tools.isIN(table, new string[] { "OBJ", "FA", "NAB", "POP", "SKPV" }))
                sb.Append(string.Format(", {0}.MOSSDruh", tablePol));
            else
                sb.Append(", null");
            if (!string.IsNullOrEmpty(poleOdecist))
                sb.Append(string.Format(", {0}.{1}", tablePol, poleOdecist));
            else
                sb.Append(", null");
            if (Tools.isIN(table, new string[] { "FA", "SKMV", "SKPP", "SKPV" }))
                sb.Append(string.Format(", {0}.DatExp", tablePol));
            else
                sb.Append(", null");
            sb.Append(sqlSzboz);
            sb.Append(razeni);

            string[,] tmp = pohodaDB.sqlToArray(sb.ToString());
            // A result with no columns means the query failed. An existing document without lines
            // still counts as success.
            if (tmp.GetLength(1) == 0) return false; // pokud se načtení nepovedlo v žádném případě pokud by tedy byl i dokument prázdný není to chyba tak může vrátit nepovedeno
            // A call made without NactiZdrojovyDoklad creates an empty source that only holds
            // lines.
            if (zdrojovy == null) zdrojovy = new ZdrojovyDoklad(); // pokud je to poprvé tak vytvoříme zdroj
            if (zdrojovy.polozky == null) zdrojovy.polozky = new List<PolozkaDokladu>();// pokus by nejsou v dokladu žádné předvyplnené položky tak je přidáme i zde
            List<IdIdsPair> listSklady = new List<IdIdsPair>();
            for (int i = 0; i < tmp.GetLength(0); i++) {// procházíme položky získané pomocí SQL
                PolozkaDokladu pol = new PolozkaDokladu();
                // Internal ids continue from the lines already loaded, so lines from several
                // source documents stay unique. Merged lines are not added, so the numbering has
                // no gaps.
                pol.IDinterni = zdrojovy.polozky.Count; // budeme je evidovat podle jejich pořadí pro lepší orientaci v párování
                pol.poradiInterni = zdrojovy.polozky.Count; // budeme je evidovat podle jejich pořadí pro info v párování
                pol.PolIDorig = Tools.parseInt1(tmp[i, 0]);
                pol.SKzID = Tools.parseInt1(tmp[i, 1]);
                pol.SKzIDS = tmp[i, 2];
                pol.EAN = tmp[i, 20];
                // Each warehouse id is resolved to an IdIdsPair once per call, and lines in the
                // same warehouse share that object.
                if (listSklady.Count(x => x.ID == Tools.parseInt1(tmp[i, 21])) == 0) listSklady.Add(new IdIdsPair(pohodaDB, "sSklad", Tools.parseInt1(tmp[i, 21])));
                pol.sklad = listSklady.First(x => x.ID == Tools.parseInt1(tmp[i, 21]));
                pol.vCislo = tmp[i, 3];
                pol.typEvCisla = (TypEvidencnihoCisla)Tools.parseInt0(tmp[i, 4]);
                // A batch line's expiry comes from the line's DatExp when present. Otherwise it is
                // looked up in SKzVc by stock id and batch number.
                if (pol.typEvCisla == TypEvidencnihoCisla.Sarze && !string.IsNullOrWhiteSpace(pol.vCislo)) {
                    if (!string.IsNullOrWhiteSpace(tmp[i, 28])) pol.expirace = Tools.parseDateTime(tmp[i, 28], null);
                    else pol.expirace = Tools.parseDateTime(pohodaDB.sqlToOne($"SELECT DatExp FROM SKzVc WHERE RefAg={pol.SKzID} AND VCislo={pol.vCislo.ToStringMSSQL(true, false)}"), null);
                }
                // When the chosen name or note column is empty, the line's own SText or Pozn is
                // used instead. The puvodni fields always keep those raw values.
                pol.nazev = tmp[i, 5].Trim();
                if (string.IsNullOrWhiteSpace(pol.nazev)) pol.nazev = tmp[i, 23].Trim();
                pol.poznamka = tmp[i, 6].Trim();
                if (string.IsNullOrWhiteSpace(pol.poznamka)) pol.poznamka = tmp[i, 24].Trim();
                pol.puvodniNazev = tmp[i, 23].Trim();
                pol.puvodniPoznamka = tmp[i, 24].Trim();
                // Order numbers are shifted by 10000 for each source document already listed, so
                // lines of later documents sort after earlier ones. NactiZdrojovyDoklad lists its
                // document first, so order 3 becomes 10003.
                if (zdrojovy != null && zdrojovy.puvodniDoklady != null) pol.OrderFld = tmp[i, 25].ParseAsInt(-1) + zdrojovy.puvodniDoklady.Count * 10000; else pol.OrderFld = tmp[i, 25].ParseAsInt(-1);
                pol.MOSSDruh = tmp[i, 26];
                // Alternative-quantity mode: the outstanding amount is ordered minus done, and the
                // requested amount is the alternative value. Example: ordered 10, delivered 4,
                // alternative 3 gives outstanding 6 and requested 3.
                if (!string.IsNullOrEmpty(tmp[i, 9]) && (!jineMnozstviSUvolnenim || Tools.parseBool(tmp[i, 10]))) { // pokud je nastaveno pole s jiným množstvím a je zadané, bere se v úvahu
                    pol.mnozstviKvyrizeni = tmp[i, 7].ParseAsDouble(0) - tmp[i, 8].ParseAsDouble(0);
                    pol.mnozstviPozadovane = tmp[i, 9].ParseAsDouble(0);
                    pol.mnozstviPreneseno = 0;
                } else if (ignorovatPrenesene) {
                    // pokud nebudeme brát prenesené tak mnozstviKVyrizeni je vlastně již netřeba
                    pol.mnozstviKvyrizeni = double.NaN;
                    pol.mnozstviPozadovane = tmp[i, 7].ParseAsDouble(0);
                    // In this mode only the subtract field counts as transferred; the delivered or
                    // transferred column is ignored.
                    if (!string.IsNullOrWhiteSpace(poleOdecist))
                        pol.mnozstviPreneseno = tmp[i, 27].ParseAsDouble(0);
                    else pol.mnozstviPreneseno = 0;
                } else {
                    // pokud jsou zapotřebí veškeré informace
                    pol.mnozstviKvyrizeni = double.NaN;
                    pol.mnozstviPozadovane = tmp[i, 7].ParseAsDouble(0);
                    // Full mode: transferred is the delivered or transferred column plus the
                    // subtract field when one is given.
                    pol.mnozstviPreneseno = tmp[i, 8].ParseAsDouble(0);
                    if (!string.IsNullOrWhiteSpace(poleOdecist)) pol.mnozstviPreneseno += tmp[i, 27].ParseAsDouble(0);
                }
                // An unparsable coefficient becomes 0. getItem later treats 0 as 1 when it writes
                // the line.
                pol.MJkoef = tmp[i, 11].ParseAsDouble(0);
                pol.jednotka = tmp[i, 12];
                // The base unit is the stock item's unit. For lines without a stock item the
                // line's own unit is used.
                if (!string.IsNullOrEmpty(tmp[i, 13])) pol.jednotkaZakladni = tmp[i, 13];
                else pol.jednotkaZakladni = tmp[i, 12];
                pol.typZasoby = Tools.GetTypZasoby(tmp[i, 22].ParseAsInt(-1));
                //cena - pokud je doklad v cizí měně, pak se bere cena v cizí měně, jinak tuzemská cena
                pol.cena = new Cena();
                pol.cena.jednotkovaCena = Tools.parseDouble(jeCiziMena ? tmp[i, 15] : tmp[i, 14]);
                pol.cena.sDPH = Tools.parseBool(tmp[i, 16]);
                pol.cena.sazbaDPH = tmp[i, 17].ParseAsInt(0);
                pol.cena.procentaDPH = tmp[i, 18].ParseAsDouble(0);
                // A zero stored percentage is filled from the database's rate table, which holds
                // fractions, so 0.21 becomes 21.
                if (pol.cena.procentaDPH == 0 && pohodaDB.sazbyDPH.ContainsKey((SazbaDPH)pol.cena.sazbaDPH))
                    pol.cena.procentaDPH = pohodaDB.sazbyDPH[(SazbaDPH)pol.cena.sazbaDPH] * 100;
                pol.cena.sleva = tmp[i, 19].ParseAsDouble(0);
                pol.jeRezervovana = rezervace;
                // pokud je potřeba sdružovat položky kontrolujeme to zde
                bool zpracovaneSdruzene = false;
                // Merging joins a line into an earlier line with the same stock data and the same
                // reservation flag, and also the same price when hlidatCeny is set.
                if (sdruzovatSkladove) {
                    foreach (PolozkaDokladu p in zdrojovy.polozky) {
                        if (zpracovaneSdruzene) break;
                        if (p.jeStejnaSklad(pol) && p.jeRezervovana == rezervace && ((!hlidatCeny) || (p.jeStejnaCena(pol)))) {
                            // With rozdelitPoDokladech, a line is merged only into lines that
                            // already hold a part of the same source document.
                            if ((!rozdelitPoDokladech) || (p.puvodniDoklady.Count(x => x.IDdokladuOrig == idZaznamu) > 0)) { //při rozdělení po dokladech se sdružuje jen v rámci stejného dokladu
                                // Each part records its outstanding quantity in base units.
                                // Example: (10 − 4) × 6 = 36.
                                p.puvodniDoklady.Add(new SeskupeniDokladu() { TableOrig = table, IDdokladuOrig = idZaznamu, TableOrigPol = tablePol, IDradkuOrig = pol.PolIDorig, Mnozstvi = (pol.mnozstviPozadovane - pol.mnozstviPreneseno) * pol.MJkoef, MnozstviKVyrizeni = pol.mnozstviKvyrizeni, Cena = pol.cena });
                                // When the existing outstanding amount is NaN it stays NaN, and
                                // StavKVyrizeni falls back to requested minus transferred.
                                p.mnozstviKvyrizeni += pol.mnozstviPozadovane - pol.mnozstviPreneseno;
                                p.mnozstviPozadovane += pol.mnozstviPozadovane;
                                p.mnozstviPreneseno += pol.mnozstviPreneseno;
                                zpracovaneSdruzene = true;
                            }
                        }
                    }
                }
                // A merged line is not added as a separate line.
                if (zpracovaneSdruzene) continue;
                pol.puvodniDoklady = new List<SeskupeniDokladu>();
                // A new line starts its list of parts with itself, so later merges can add to that
                // list.
                pol.puvodniDoklady.Add(new SeskupeniDokladu() { TableOrig = table, IDdokladuOrig = idZaznamu, TableOrigPol = tablePol, IDradkuOrig = pol.PolIDorig, Mnozstvi = (pol.mnozstviPozadovane - pol.mnozstviPreneseno) * pol.MJkoef, MnozstviKVyrizeni = pol.mnozstviKvyrizeni, Cena = pol.cena });
                zdrojovy.polozky.Add(pol);
            }
            return true; // vše v pořádku
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro načtení hlaviček dokladu
        /// </summary>
        /// <param name="pohodaDB">TorteFen.PohodaDB</param>
        /// <param name="table">Tabulka ze vyhledáváme hlavičku</param>
        /// <param name="idZaznamu">ID hledaného dokumentu</param>
        /// <param name="doplnkoveInformace">True pokud chceme vyhledat i další doplňkové informace typu středisko, činnost a pod.</param>
        public void NactiHlavicku(PohodaDB pohodaDB, string table, int idZaznamu, bool doplnkoveInformace, bool AStitky = false) {
            // Address tables are handled here. idDokladu may be redirected to a parent record,
            // while idZaznamu still names the record that was asked for.
            int idDokladu = idZaznamu;
            int idADdodaci = -1;
            int IDpuvodni = -1;

            // A delivery-address id is resolved to its owning address record, which supplies the
            // invoicing data. The delivery data is later read from the ADdodaci row itself.
            if (table.ToLower() == "addodaci") {
                idDokladu = pohodaDB.sqlToOne("SELECT RefAg FROM ADdodaci WHERE ID=" + idZaznamu).ParseAsInt(-1);
                idADdodaci = idZaznamu;
                table = "AD";
            } else if (table.ToLower() == "ad") {
                int IDnad = pohodaDB.sqlToOne("SELECT RefAD FROM AD WHERE ID=" + idZaznamu).ParseAsInt(-1);
                if (IDnad > -1) {
                    IDpuvodni = idDokladu;
                    idDokladu = IDnad;
                }
            }
            string[,] tmp;
            // tabulka SZAK neobsahuje některé položky, které v AD najdeme na stejném místě
            // ABY se nemuseli dělat podmínky v následujících provedeních přiřazujeme už zde do neexistujících pozic null při importu ze SZAK
            if (table.ToLower() == "szak")
                tmp = pohodaDB.sqlToArray(string.Format("SELECT RefAD, ICO, DIC, ICDPH, Firma, Jmeno, Utvar, Ulice, PSC, Obec, RefZeme, Tel, null, null, Email FROM {0} WHERE ID={1}", table, idDokladu));
            else
                tmp = pohodaDB.sqlToArray(string.Format("SELECT ID, ICO, DIC, ICDPH, Firma, Jmeno, Utvar, Ulice, PSC, Obec, RefZeme, Tel, Fax, GSM, Email FROM {0} WHERE ID={1}", table, idDokladu));
            if (tmp.GetLength(0) > 0) {
                this.fakturacniAdresa = new Adresa();
                this.fakturacniAdresa.id = Tools.parseInt1(tmp[0, 0]);
                this.fakturacniAdresa.ico = tmp[0, 1];
                this.fakturacniAdresa.dic = tmp[0, 2];
                this.fakturacniAdresa.icdph = tmp[0, 3];
                this.fakturacniAdresa.firma = tmp[0, 4];
                this.fakturacniAdresa.jmeno = tmp[0, 5];
                this.fakturacniAdresa.utvar = tmp[0, 6];
                this.fakturacniAdresa.ulice = tmp[0, 7];
                this.fakturacniAdresa.psc = tmp[0, 8];
                this.fakturacniAdresa.obec = tmp[0, 9];
                this.fakturacniAdresa.refZeme = Tools.parseInt1(tmp[0, 10]);
                this.fakturacniAdresa.tel = tmp[0, 11];
                this.fakturacniAdresa.fax = tmp[0, 12];
                this.fakturacniAdresa.gsm = tmp[0, 13];
                this.fakturacniAdresa.email = tmp[0, 14];
            }
            //tady existuje možnost že bude ID odpovídat pouze v AD nebo dodací adrese, ale ovlivní se tím pouze dodací
            if (idADdodaci > 0) // pokud načítáme adresu z ADdodaci
                tmp = pohodaDB.sqlToArray(string.Format("SELECT ID, Firma2, Jmeno2, Utvar2, Ulice2, PSC2, Obec2, RefZeme2, Tel2, Email2 FROM ADdodaci WHERE ID={0}", idADdodaci));
            // Otherwise, or when that row is missing, the second address block (Firma2 and so on)
            // of the record is used, with id -1.
            if (idADdodaci <= 0 || tmp.GetLength(0) == 0) // pokud v ADdodaci není nic k načtení nebo jsme do ní ani nekoukali
                tmp = pohodaDB.sqlToArray(string.Format("SELECT -1,Firma2, Jmeno2, Utvar2, Ulice2, PSC2, Obec2, RefZeme2, Tel2, Email2 FROM {0} WHERE ID={1}", table, idDokladu));
            // The child record's non-empty fields 1 to 9 overwrite the same positions of the
            // delivery address, while the id stays -1.
            if (IDpuvodni > -1) {
                string[,] dDod = pohodaDB.sqlToArray(string.Format("SELECT -1,Firma, Jmeno, Utvar, Ulice, PSC, Obec, RefZeme, Tel, Email FROM AD WHERE ID={0}", IDpuvodni));
                if (dDod.GetLength(0) == 1) {
                    for (int i = 1; i < 10; i++) {
                        if (!string.IsNullOrEmpty(dDod[0, i])) tmp[0, i] = dDod[0, i];
                    }
                }
            }
            if (tmp.GetLength(0) > 0) {
                this.dodaciAdresa = new Adresa();
                this.dodaciAdresa.id = Tools.parseInt1(tmp[0, 0]);
                this.dodaciAdresa.firma = tmp[0, 1];
                this.dodaciAdresa.jmeno = tmp[0, 2];
                this.dodaciAdresa.utvar = tmp[0, 3];
                this.dodaciAdresa.ulice = tmp[0, 4];
                this.dodaciAdresa.psc = tmp[0, 5];
                this.dodaciAdresa.obec = tmp[0, 6];
                this.dodaciAdresa.refZeme = Tools.parseInt1(tmp[0, 7]);
                this.dodaciAdresa.tel = tmp[0, 8];
                this.dodaciAdresa.email = tmp[0, 9];
            }

            //pokud chceme získat doplňkové informace (střed, činn, zakáz, měna atd.)
            if (doplnkoveInformace) {
                // For SZAK with a linked address, centre, activity, currency and payment come from
                // that address. Without one, only the contract is known.
                if (table.ToLower() == "szak") {
                    if (fakturacniAdresa != null && fakturacniAdresa.id > -1)
                        tmp = pohodaDB.sqlToArray(string.Format("SELECT sSTR.ID, sSTR.IDS, sCIN.ID, sCIN.IDS, sZAK.ID, sZAK.Cislo, sCMeny.ID, sCMeny.Kod, sFormUh.ID, sFormUh.IDS FROM ((((sZAK LEFT JOIN AD ON sZAK.RefAD=AD.ID) LEFT JOIN sCIN ON AD.RefCin=sCIN.ID) LEFT JOIN sSTR ON AD.RefStr=sSTR.ID) LEFT JOIN sCMeny ON AD.RefCM=sCMeny.ID) LEFT JOIN sFormUh ON AD.RelForUh=sFormUh.ID WHERE sZAK.ID={0}", idDokladu));
                    else
                        tmp = pohodaDB.sqlToArray(string.Format("SELECT null, null, null, null, sZAK.ID, sZAK.Cislo, null, null, null, null FROM sZAK WHERE ID={0}", idDokladu));
                } else if (IDpuvodni > -1) {
                    tmp = pohodaDB.sqlToArray(string.Format("SELECT sSTR.ID, sSTR.IDS, sCIN.ID, sCIN.IDS, sZAK.ID, sZAK.Cislo, sCMeny.ID, sCMeny.Kod, sFormUh.ID, sFormUh.IDS FROM ((((AD LEFT JOIN sSTR ON AD.RefStr=sSTR.ID) LEFT JOIN sCIN ON AD.RefCin=sCIN.ID) LEFT JOIN sZAK ON AD.CisloZak=sZAK.Cislo) LEFT JOIN sCMeny ON AD.RefCM=sCMeny.ID) LEFT JOIN sFormUh ON AD.RelForUh=sFormUh.ID WHERE AD.ID={0}", IDpuvodni));
                    string[,] nad = pohodaDB.sqlToArray(string.Format("SELECT sCMeny.ID, sCMeny.Kod, sFormUh.ID, sFormUh.IDS FROM (AD LEFT JOIN sCMeny ON AD.RefCM=sCMeny.ID) LEFT JOIN sFormUh ON AD.RelForUh=sFormUh.ID WHERE AD.ID={0}", idDokladu));
                    tmp[0, 6] = nad[0, 0]; tmp[0, 7] = nad[0, 1]; tmp[0, 8] = nad[0, 2]; tmp[0, 9] = nad[0, 3];
                } else
                    tmp = pohodaDB.sqlToArray(string.Format("SELECT sSTR.ID, sSTR.IDS, sCIN.ID, sCIN.IDS, sZAK.ID, sZAK.Cislo, sCMeny.ID, sCMeny.Kod, sFormUh.ID, sFormUh.IDS FROM (((({0} LEFT JOIN sSTR ON {0}.RefStr=sSTR.ID) LEFT JOIN sCIN ON {0}.RefCin=sCIN.ID) LEFT JOIN sZAK ON {0}.CisloZak=sZAK.Cislo) LEFT JOIN sCMeny ON {0}.RefCM=sCMeny.ID) LEFT JOIN sFormUh ON {0}.RelForUh=sFormUh.ID WHERE {0}.ID={1}", table, idDokladu));
                if (tmp.GetLength(0) > 0) {
                    this.stredisko = new IdIdsPair(tmp[0, 0], tmp[0, 1]);
                    this.cinnost = new IdIdsPair(tmp[0, 2], tmp[0, 3]);
                    this.zakazka = new IdIdsPair(tmp[0, 4], tmp[0, 5]);
                    this.ciziMena = new IdIdsPair(tmp[0, 6], tmp[0, 7]);
                    this.formaUhrady = new IdIdsPair(tmp[0, 8], tmp[0, 9]);
                }
            }
            // Checked again after loading, based on the invoicing address just read.
            if (fakturacniAdresa != null && fakturacniAdresa.id > 0)
                DPH0skz = !string.IsNullOrEmpty(pohodaDB.sqlToOne("SELECT RelSzDPHskz FROM AD WHERE ID=" + fakturacniAdresa.id));
            // pokud chceme stitky zjistime je
            if (AStitky) {
                // Labels are replaced, not added to.
                stitky.Clear();
                string ids = pohodaDB.sqlToOne($"select Labels from {table} where ID = {idDokladu}");
                // Labels are stored as "|"-separated ids. Example: "|3|7|" becomes the filter "ID
                // in (3,7)". Values of two characters or fewer count as empty.
                if (ids.ToStringDef("").Length > 2) stitky.AddRange(pohodaDB.GetStitky($"ID in ({ids.Trim('|').Replace('|', ',')})"));
            }
        }

        /// <summary>
        /// Metoda pro načtení dodací adresy z databáze, v případě více než jedné dodací adresy u jednoho záznamu (partnera)
        /// </summary>
        /// <param name="pohodaDB">Instance PohodaDB</param>
        /// <param name="ID">ID Dodací adresy nalezeného dokladu, případně z číselníku</param>
        public void NactiDodaciAdresu(PohodaDB pohodaDB, int ID) {
            if (ID <= 0) return;
            string[,] tmp = pohodaDB.sqlToArray(string.Format("SELECT ID, Firma2, Jmeno2, Utvar2, Ulice2, PSC2, Obec2, RefZeme2, Tel2, Email2 FROM ADdodaci WHERE ID={0}", ID));
            if (tmp.GetLength(0) > 0) {
                this.dodaciAdresa = new Adresa();
                this.dodaciAdresa.id = Tools.parseInt1(tmp[0, 0]);
                this.dodaciAdresa.firma = tmp[0, 1];
                this.dodaciAdresa.jmeno = tmp[0, 2];
                this.dodaciAdresa.utvar = tmp[0, 3];
                this.dodaciAdresa.ulice = tmp[0, 4];
                this.dodaciAdresa.psc = tmp[0, 5];
                this.dodaciAdresa.obec = tmp[0, 6];
                this.dodaciAdresa.refZeme = Tools.parseInt1(tmp[0, 7]);
                this.dodaciAdresa.tel = tmp[0, 8];
                this.dodaciAdresa.email = tmp[0, 9];
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro načtení zdrojového dokladu (XXMX + XXMXpol, kde XX je typ dokladu) - volat funkci hned po přiřazení parametrů !!!
        /// </summary>
        /// <param name="pohodaDB">TorteFen.PohodaDB</param>
        /// <param name="table">Tabulka ze které vyhledáváme zdrojový doklad</param>
        /// <param name="idZaznamu">ID vyhledávaného záznamu (kompletní doklad)</param>
        /// <param name="doplnkoveInformace">True pokud chceme vyhledat i doplňkové informace typu středisko, činnost a pod. (ATTR zdrojovyDoklad). Pozor pro skladové doklady, kde svázaná Pol se SKz v ODD najdeme cislo dokladu jinou metodu posílat false!</param>
        /// <param name="nacistPolozky">True pokud chceme naplnit i atribut zdrojovy.polozky. Jedna se o položky z XXMXpol, kde je záznam svázaný s SKz (resp. není to textový řádek) a zároveň je zdrojových dokladů tolik že stále ještě je klíčové nějaké množství na převedení ze zdroje do cíle.</param>
        /// <returns></returns>
        public bool NactiZdrojovyDoklad(PohodaDB pohodaDB, string table, int idZaznamu, bool doplnkoveInformace, bool nacistPolozky, List<string> cislaKosu = null, string poleStavajiciKose = null) {
            // Loads header, addresses, extra data, rounding, MOSS, texts, dates and currency of
            // one source document into a new zdrojovy, and copies the main header fields onto this
            // document.
            int idDokladu = idZaznamu;
            // dodací adresu u příjemek a prodejek nehledáme, protože tyto tabulky tento atribut nemají
            string[,] tmp;
            // The column lists differ by table, but unused positions are filled with null so index
            // 15 (RefAD) and 16 (Cislo) are the same for every table.
            if (Tools.isIN(table, new string[] { "OBJ", "NAB", "POP", "FA", "SKPV" }))
                tmp = pohodaDB.sqlToArray(string.Format("SELECT ID, ICO, DIC, ICDPH, Firma, Jmeno, Utvar, Ulice, PSC, Obec, RefZeme, Tel, Fax, GSM, Email, RefAD, Cislo FROM {0} WHERE ID={1}", table, idDokladu));
            else if (Tools.isIN(table, new string[] { "SKMP", "SKMV" }))
                tmp = pohodaDB.sqlToArray(string.Format("SELECT ID, ICO, DIC, ICDPH, Firma, Jmeno, Utvar, Ulice, PSC, Obec, RefZeme, Tel, null, null, Email, RefAD, Cislo FROM {0} WHERE ID={1}", table, idDokladu));
            else
                tmp = pohodaDB.sqlToArray(string.Format("SELECT ID, ICO, DIC, ICDPH, Firma, Jmeno, Utvar, Ulice, PSC, Obec, RefZeme, null, null, null, null, RefAD, Cislo FROM {0} WHERE ID={1}", table, idDokladu));
            // When the record does not exist, false is returned and any earlier source is left in
            // place.
            if (tmp.GetLength(0) == 0) return false;
            // A new source replaces the previous one together with its lines.
            zdrojovy = new ZdrojovyDoklad();
            zdrojovy.tabulkaDokladu = table;
            zdrojovy.idDokladu = idZaznamu;
            zdrojovy.cisloDokladu = tmp[0, 16];
            if (string.IsNullOrWhiteSpace(zdrojovy.cisloDokladu)) zdrojovy.cisloDokladu = null;
            zdrojovy.fakturacniAdresa = new Adresa();
            zdrojovy.fakturacniAdresa.id = Tools.parseInt1(tmp[0, 15]);
            zdrojovy.fakturacniAdresa.ico = tmp[0, 1];
            zdrojovy.fakturacniAdresa.dic = tmp[0, 2];
            zdrojovy.fakturacniAdresa.icdph = tmp[0, 3];
            zdrojovy.fakturacniAdresa.firma = tmp[0, 4];
            zdrojovy.fakturacniAdresa.jmeno = tmp[0, 5];
            zdrojovy.fakturacniAdresa.utvar = tmp[0, 6];
            zdrojovy.fakturacniAdresa.ulice = tmp[0, 7];
            zdrojovy.fakturacniAdresa.psc = tmp[0, 8];
            zdrojovy.fakturacniAdresa.obec = tmp[0, 9];
            zdrojovy.fakturacniAdresa.refZeme = Tools.parseInt1(tmp[0, 10]);
            zdrojovy.fakturacniAdresa.tel = tmp[0, 11];
            zdrojovy.fakturacniAdresa.fax = tmp[0, 12];
            zdrojovy.fakturacniAdresa.gsm = tmp[0, 13];
            zdrojovy.fakturacniAdresa.email = tmp[0, 14];
            // Receipts and sale vouchers are not read for a second address block.
            if (!Tools.isIN(table, new string[] { "SKPP", "PH" })) {
                tmp = pohodaDB.sqlToArray(string.Format("SELECT -1,Firma2, Jmeno2, Utvar2, Ulice2, PSC2, Obec2, RefZeme2, Tel2, Email2 FROM {1} WHERE ID={0}", idDokladu, table));
                if (tmp.GetLength(0) > 0) {
                    zdrojovy.dodaciAdresa = new Adresa();
                    zdrojovy.dodaciAdresa.id = Tools.parseInt1(tmp[0, 0]);
                    zdrojovy.dodaciAdresa.firma = tmp[0, 1];
                    zdrojovy.dodaciAdresa.jmeno = tmp[0, 2];
                    zdrojovy.dodaciAdresa.utvar = tmp[0, 3];
                    zdrojovy.dodaciAdresa.ulice = tmp[0, 4];
                    zdrojovy.dodaciAdresa.psc = tmp[0, 5];
                    zdrojovy.dodaciAdresa.obec = tmp[0, 6];
                    zdrojovy.dodaciAdresa.refZeme = Tools.parseInt1(tmp[0, 7]);
                    zdrojovy.dodaciAdresa.tel = tmp[0, 8];
                    zdrojovy.dodaciAdresa.email = tmp[0, 9];
                }
            }

            //pokud chceme získat doplňkové informace (střed, činn, zakáz, měna atd.)
            if (doplnkoveInformace) {
                // Stock movement tables have no currency or payment type, so those values end up
                // as nulls.
                if (Tools.isIN(table, new string[] { "SKMP", "SKMV" })) tmp = pohodaDB.sqlToArray(string.Format("SELECT sSTR.ID, sSTR.IDS, sCIN.ID, sCIN.IDS, sZAK.ID, sZAK.Cislo, null, null, null, null FROM ((({0} LEFT JOIN sSTR ON {0}.RefStr=sSTR.ID) LEFT JOIN sCIN ON {0}.RefCin=sCIN.ID) LEFT JOIN sZAK ON {0}.CisloZak=sZAK.Cislo)  WHERE {0}.ID={1}", table, idDokladu));
                else tmp = pohodaDB.sqlToArray(string.Format("SELECT sSTR.ID, sSTR.IDS, sCIN.ID, sCIN.IDS, sZAK.ID, sZAK.Cislo, sCMeny.ID, sCMeny.Kod, sFormUh.ID, sFormUh.IDS FROM (((({0} LEFT JOIN sSTR ON {0}.RefStr=sSTR.ID) LEFT JOIN sCIN ON {0}.RefCin=sCIN.ID) LEFT JOIN sZAK ON {0}.CisloZak=sZAK.Cislo) LEFT JOIN sCMeny ON {0}.RefCM=sCMeny.ID) LEFT JOIN sFormUh ON {0}.RelForUh=sFormUh.ID WHERE {0}.ID={1}", table, idDokladu));
                if (tmp.GetLength(0) > 0) {
                    zdrojovy.stredisko = new IdIdsPair(tmp[0, 0], tmp[0, 1]);
                    zdrojovy.cinnost = new IdIdsPair(tmp[0, 2], tmp[0, 3]);
                    zdrojovy.zakazka = new IdIdsPair(tmp[0, 4], tmp[0, 5]);
                    zdrojovy.ciziMena = new IdIdsPair(tmp[0, 6], tmp[0, 7]);
                    zdrojovy.formaUhrady = new IdIdsPair(tmp[0, 8], tmp[0, 9]);
                }
            }
            // The target document takes over the source's addresses and extra data, including null
            // values when they were not loaded.
            fakturacniAdresa = zdrojovy.fakturacniAdresa;
            dodaciAdresa = zdrojovy.dodaciAdresa;
            stredisko = zdrojovy.stredisko;
            cinnost = zdrojovy.cinnost;
            zakazka = zdrojovy.zakazka;
            ciziMena = zdrojovy.ciziMena;
            formaUhrady = zdrojovy.formaUhrady;

            // Subtype of the document, used for the rounding, reservation and type mapping below.
            int podtyp = pohodaDB.zjistiPodtypDokladu(table, idDokladu);
            if (Tools.isIN(table, new string[] { "FA", "OBJ", "NAB", "POP", "SKMV" })) {
                zdrojovy.RelTpXX = podtyp;
                if (!Tools.isIN(table, new string[] { "SKMV" })) {
                    // Rounding settings come from ZaokrFV, but only for FA, OBJ, NAB and POP
                    // headers.
                    int ZaokrFV = Tools.parseInt1(pohodaDB.sqlToOne(string.Format("SELECT ZaokrFV FROM {0} WHERE ID={1}", table, idDokladu)));
                    this.nastavZaokrouhleni(ZaokrFV); //zaokrouhlování
                    string[,] moss = pohodaDB.sqlToArray(string.Format("SELECT MOSS, MOSSDukaz FROM  {0} WHERE ID= {1}", table, idDokladu));
                    if (moss.GetLength(0) > 0) {
                        this.zdrojovy.MOSS = moss[0, 0];
                        // MOSS evidence is stored comma-separated, and each entry is trimmed.
                        string[] mossDukazy = moss[0, 1].Split(',');
                        foreach (string mdukaz in mossDukazy) {
                            zdrojovy.MOSSdukaz.Add(mdukaz.Trim());
                        }
                        this.MOSS = zdrojovy.MOSS;
                        this.MOSSdukaz = zdrojovy.MOSSdukaz;
                    }
                    string[,] regEU = pohodaDB.sqlToArray($"SELECT DICRegDPHEU FROM {table} WHERE ID= {idDokladu} AND DICRegDPHEU IS NOT NULL");
                    if (regEU.GetLength(0) > 0) {
                        // The same new object is given to both the source and this document.
                        zdrojovy.registraceDPHeu = registraceDPHeu = new IdIdsPair(-1, regEU[0, 0]);
                    }
                }
            }
            // The reservation flag is read only for orders of subtype 1 and SKMV of subtype 2.
            if ((table == "OBJ" && podtyp == 1) || ((table == "SKMV") && (podtyp == 2))) {
                zdrojovy.JeRezervovany = Tools.parseBool(pohodaDB.sqlToOne(string.Format("SELECT Rezer FROM {0} WHERE ID={1}", table, idDokladu)));
            }

            zdrojovy.typDokladu = Tools.GetTypZdrojovehoDokladu(table, podtyp);
            zdrojovy.typKontrolovanehoDokladu = Tools.GetTypDokladu(table, podtyp);
            // Basket numbers: those already stored in the given column (split on "|") come first,
            // then the given numbers that are not blank and not already present.
            List<string> kose = new List<string>();
            if (poleStavajiciKose != null) {
                string stavajiciKose = pohodaDB.sqlToOne(string.Format("SELECT {0} FROM {1} WHERE ID={2}", poleStavajiciKose, table, idDokladu));
                if (!string.IsNullOrWhiteSpace(stavajiciKose)) kose.AddRange(stavajiciKose.Split('|'));
            }
            if (cislaKosu != null) kose.AddRange(cislaKosu.Where(x => !string.IsNullOrWhiteSpace(x) && !kose.Contains(x)));
            zdrojovy.puvodniDoklady = new List<PuvodniDoklad>();
            // The first listed document is this one. This is what shifts the line order numbers in
            // NactiPolozkyZdrojovehoDokladu.
            zdrojovy.puvodniDoklady.Add(new PuvodniDoklad() { TableOrig = table, IDorig = idZaznamu, DokladOrig = Tools.GetTypDokladu(table, podtyp), CisloOrig = zdrojovy.cisloDokladu, CislaKosu = kose });

            // informace z hlavicek - text poznámku
            string[,] tmpText = pohodaDB.sqlToArray(string.Format("SELECT {0}.SText, {1}.Pozn, {2}.Pozn2 FROM {3} WHERE ID= {4}", table, table, table, table, idDokladu));
            if (tmpText.GetLength(0) > 0) {
                if (!string.IsNullOrWhiteSpace(tmpText[0, 0])) this.zdrojovy.textDokladu = tmpText[0, 0];
                if (!string.IsNullOrWhiteSpace(tmpText[0, 1])) this.zdrojovy.poznamka = tmpText[0, 1];
                if (!string.IsNullOrWhiteSpace(tmpText[0, 2])) this.zdrojovy.interniPoznamka = tmpText[0, 2];
            }
            // informace z hlavicek - datum vystaveni
            if (Tools.isIN(table, new string[] { "OBJ" })) {
                // For orders, PDoklad is also read into dokladDokladu. For all tables the number
                // read here replaces the one read at the start.
                string[,] tmpCislo = pohodaDB.sqlToArray(string.Format("SELECT {0}.Cislo, {1}.Datum, {2}.PDoklad FROM {3} WHERE ID= {4}", table, table, table, table, idDokladu));
                if (tmpCislo.GetLength(0) > 0) {
                    this.zdrojovy.cisloDokladu = tmpCislo[0, 0];
                    this.zdrojovy.datumVystaveni = tmpCislo[0, 1].ParseAsDateTime(null);
                    this.zdrojovy.dokladDokladu = tmpCislo[0, 2];
                }
            } else {
                string[,] tmpCislo = pohodaDB.sqlToArray(string.Format("SELECT {0}.Cislo, {1}.Datum FROM {2} WHERE ID= {3}", table, table, table, idDokladu));
                if (tmpCislo.GetLength(0) > 0) {
                    this.zdrojovy.cisloDokladu = tmpCislo[0, 0];
                    this.zdrojovy.datumVystaveni = tmpCislo[0, 1].ParseAsDateTime(null);
                }
            }
            if (fakturacniAdresa != null && fakturacniAdresa.id > 0)
                DPH0skz = !string.IsNullOrEmpty(pohodaDB.sqlToOne("SELECT RelSzDPHskz FROM AD WHERE ID=" + fakturacniAdresa.id));
            // With a foreign currency, rate and amount come from the header. When no row is found
            // both are set to 1.
            if (zdrojovy.ciziMena != null && zdrojovy.ciziMena.ID > -1) {
                string[,] cm = pohodaDB.sqlToArray(string.Format("SELECT CmKurs, CmMnoz FROM {0} WHERE ID={1}", table, idDokladu));
                if (cm.GetLength(0) > 0) {
                    this.zdrojovy.kurzCiziMeny = cm[0, 0].ParseAsDouble(0);
                    this.zdrojovy.mnozstviCiziMeny = cm[0, 1].ParseAsInt(-1);
                } else {
                    this.zdrojovy.kurzCiziMeny = this.zdrojovy.mnozstviCiziMeny = 1; // zde je to pro přivnášení údajů o cizí měně ze zdrojové do cílové!!!!
                }
            }
            // When lines are wanted, the result depends on reading them with default settings.
            if (nacistPolozky) return NactiPolozkyZdrojovehoDokladu(pohodaDB, table, idZaznamu);
            return true;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro přidání položky do dokladu (se sdružováním dle zvoleného způsobu)
        /// </summary>
        /// <param name="polozka">Přidávaná položka</param>
        /// <param name="mnozstvi"></param>
        /// <param name="VCislo"></param>
        public int pridejPolozku(PolozkaDokladu polozka, ZpusobSdruzovani zpusobSdruzeni, double mnozstvi, string VCislo, DateTime? expirace, string poznamka = null, PrihlasenyUzivatel uzivatel = null, string prepravka = null) {
            // Adds a line, or merges it into an existing line, and returns its index. It returns
            // -1 when an exception occurs.
            polozka.nahrazeno = false;
            if (uzivatel != null) polozka.vlozil = uzivatel;
            // The serial number argument is used only when the line has none.
            if (!Tools.valS(polozka.vCislo) && Tools.valS(VCislo)) polozka.vCislo = VCislo;
            // A line with a serial number of type Vyrobni_cislo that is already on the document is
            // not added again. The index of the existing line is returned, with a copy of quantity
            // 1 as posledniPolozka.
            if (Tools.valS(polozka.vCislo) && polozka.typEvCisla == TypEvidencnihoCisla.Vyrobni_cislo) {
                int i = 0;
                foreach (PolozkaDokladu p in polozky) {
                    if (p.SKzID == polozka.SKzID && p.vCislo == polozka.vCislo) {
                        PolozkaDokladu px = (PolozkaDokladu)polozka.Clone();
                        px.mnozstvi = 1;
                        posledniPolozka = px;
                        return i; // žádné multiplikátory se nepovolují, navrací se ihned
                    }
                    i++;
                }
                // Lines with this serial type keep only the sign of their quantity. Example: −3
                // becomes −1.
                if (Math.Abs(polozka.mnozstvi) != 1 && polozka.mnozstvi != 1)
                    polozka.mnozstvi = Math.Abs(polozka.mnozstvi) / polozka.mnozstvi; //výrobní číslo může mít jen množství 1 nebo -1
            }
            try {
                // Merging happens only when a merge mode is chosen and the document already has
                // lines.
                if (zpusobSdruzeni > ZpusobSdruzovani.Zadne && polozky.Count > 0) { //pokud je aktivní sdružování
                    if (zpusobSdruzeni == ZpusobSdruzovani.Posledni_Polozka) { //jen s poslední položkou
                        foreach (PolozkaDokladu p in polozky) {
                            // In this mode the new line is compared only with the last line of the
                            // document.
                            if (polozky.Last().jeStejna(polozka)) { //pokud se jednáné o identickou položku
                                // The quantity argument is added, not polozka.mnozstvi.
                                polozky.Last().mnozstvi += mnozstvi;
                                // A named crate is recorded as a packing unit with the added
                                // quantity, the user's full name and the time, marked as new.
                                if (Tools.valS(prepravka)) {
                                    BalniJednotka bj = new BalniJednotka(prepravka, mnozstvi);
                                    if (uzivatel != null) bj.vlozil = uzivatel.celeJmeno;
                                    bj.vlozeno = DateTime.Now;
                                    bj.nova = true;
                                    polozky.Last().balniJednotky.Add(bj);
                                }
                                // posledniPolozka is a copy of the merged line, but it carries
                                // only the quantity added now.
                                PolozkaDokladu ip = (PolozkaDokladu)polozky.Last().Clone();
                                ip.mnozstvi = mnozstvi;
                                posledniPolozka = ip;
                                return polozky.Count - 1;
                            }
                        }
                    }
                    // In this mode the first matching line in the whole document receives the
                    // quantity, and its index is returned.
                    if (zpusobSdruzeni == ZpusobSdruzovani.Cely_doklad) { //procházení celého dokladu
                        int j = 0;
                        foreach (PolozkaDokladu p in polozky) {
                            if (p.jeStejna(polozka)) { //pokud se jednáné o identickou položku
                                p.mnozstvi += mnozstvi;
                                if (Tools.valS(prepravka)) {
                                    BalniJednotka bj = new BalniJednotka(prepravka, mnozstvi);
                                    if (uzivatel != null) bj.vlozil = uzivatel.celeJmeno;
                                    bj.vlozeno = DateTime.Now;
                                    bj.nova = true;
                                    p.balniJednotky.Add(bj);
                                }
                                PolozkaDokladu ip = (PolozkaDokladu)p.Clone();
                                ip.mnozstvi = mnozstvi;
                                posledniPolozka = ip;
                                return j;
                            }
                            j++;
                        }
                    }
                }
                // A new line is added as a copy of polozka, not as polozka itself, with the
                // quantity argument.
                PolozkaDokladu pp = (PolozkaDokladu)polozka.Clone();
                pp.mnozstvi = mnozstvi;
                // Note, serial and expiry from the arguments are used only when the copy has none.
                if (Tools.valS(poznamka)) pp.poznamka = Tools.nullS(poznamka, false);
                if (!Tools.valS(pp.vCislo)) pp.vCislo = Tools.nullS(VCislo, false);
                if (!pp.expirace.HasValue && expirace.HasValue) pp.expirace = expirace;
                if (Tools.valS(prepravka)) {
                    BalniJednotka bj = new BalniJednotka(prepravka, mnozstvi);
                    if (uzivatel != null) bj.vlozil = uzivatel.celeJmeno;
                    bj.vlozeno = DateTime.Now;
                    bj.nova = true;
                    pp.balniJednotky.Add(bj);
                }
                polozky.Add(pp);
                posledniPolozka = (PolozkaDokladu)pp.Clone();
                return polozky.Count - 1; //pokud se položka do aplikace vložila a navrací se index položky
            } catch { return -1; } // pokud dojde k chybě navrací -1
        }

        #region StavKVyrizeni

        /// <summary>
        /// Coverage of source lines by target lines: 0 means all are fully covered, 1 means at
        /// least one is fully or partly covered, 2 means none are covered.
        /// </summary>
        public int StavVykryvani(double minTolerance, bool pouzeVazene, List<int> idSkladu = null) {
            int nevykryto = 0;
            int castecneVykryto = 0;
            int uplneVykryto = 0;
            foreach (PolozkaDokladu p in zdrojovy.polozky) {
                // With a warehouse list, lines in other warehouses are left out of the count.
                if (idSkladu != null && idSkladu.Count > 0 && (!idSkladu.Contains(p.sklad.ID))) continue;
                // On transfers and production documents, text lines and lines without a stock item
                // count as fully covered.
                if (Tools.isIN(typDokladu, new object[] { TypDokladu.Prevodka, TypDokladu.Vyroba }) && (p.typZasoby == TypZasoby.Textova || p.SKzID == -1)) {
                    uplneVykryto++; //textové položky se nevykrývají
                    continue;
                }
                double tolerance = minTolerance;
                // With pouzeVazene set, the tolerance applies only to lines in g, kg, m, cm or t;
                // every other unit needs the full quantity.
                if (!Tools.isIN(p.jednotkaZakladni, new object[] { "g", "kg", "m", "cm", "t" }) & pouzeVazene) tolerance = 0;
                // Required base quantity. Example: (10 × 0.95 − 2) × 1 = 7.5.
                double mnPoz = ((p.mnozstviPozadovane * (1 - tolerance / 100)) - p.mnozstviPreneseno) * p.MJkoef;
                // Target lines belong to a source line through IDinterniZdrojoveho, and are added
                // up in base units.
                double mnPohoda = polozky.Where(x => x.IDinterniZdrojoveho == p.IDinterni).Sum(x => x.mnozstvi * x.MJkoef);
                //kontrola mínusového množství žádost se vrací ke schválení, nelze vykrýt např. množství 5 žádostí -1 nebo obráceně
                if (((p.mnozstviPozadovane >= 0) && (mnPohoda >= mnPoz)) || ((p.mnozstviPozadovane < 0) && (mnPohoda <= mnPoz))) { uplneVykryto++; continue; }
                //kontrola mínusového množství opravné doklady vystavujeme na části dokladu, pokud je více opakovaní operace nelze uplatnit žádný z dokladů
                if (((mnPoz > 0) && (mnPohoda > 0)) || ((mnPoz < 0) && (mnPohoda < 0))) { castecneVykryto++; continue; }
                nevykryto++;
            }
            if ((nevykryto == 0) && (castecneVykryto == 0)) return 0;//všechny položky jsou vykryty v plném množství
            // When all three counts are zero (no lines counted), this also returns 2.
            if ((castecneVykryto > 0) || (uplneVykryto > 0)) return 1;//alespoň část položek je vykryta
            return 2; //žádná položka není vykryta
        }

        /// <summary>
        /// Funkce pro zjištění celkového stavu párování, respektive funkce zjistí, zda-li se aktuální doklad již vyčerpal nebo není
        /// </summary>
        /// <param name="pohodaDB">Instance PohodaDB</param>
        /// <returns>Funkce vrací TRUE pokud doklad je již vyčerpán</returns>
        public bool StavKVyrizeniJednoduchy(PohodaDB pohodaDB, double minTolerance, bool pouzeVazene) {
            // When the table name is missing, it is looked up from the source type in
            // PohodaInfo.InformaceDokladu.
            if (String.IsNullOrEmpty(zdrojovy.tabulkaDokladu))
                zdrojovy.tabulkaDokladu = PohodaInfo.InformaceDokladu.First(x => x.typZdrojovehoDokladu == zdrojovy.typDokladu).tabulka;

            // Source line ids referenced by the target lines. They are used only to find which
            // source documents are involved.
            List<long> idPolozekOrig = polozky.Where(x => x.PolIDorig > 0).Select(x => x.PolIDorig).Distinct().ToList();
            // Reads every line of every source document involved, so source lines the target does
            // not reference also count as uncovered. Orders read Dodano and other tables read
            // Prenes.
            string[,] dZdroj = pohodaDB.sqlToArray("SELECT ID, " + zdrojovy.tabulkaDokladu + "pol.Mnozstvi, " + zdrojovy.tabulkaDokladu + "pol." + ((zdrojovy.tabulkaDokladu == "OBJ") ? "Dodano" : "Prenes") + "," + zdrojovy.tabulkaDokladu + "pol.MJ FROM " + zdrojovy.tabulkaDokladu + "pol WHERE RefAg IN (SELECT DISTINCT RefAg FROM " + zdrojovy.tabulkaDokladu + "pol WHERE ID IN (" + Tools.getCommaList(idPolozekOrig) + ")) ");
            List<interniZdrojove> radkyZdroje = new List<interniZdrojove>();
            for (int i = 0; i < dZdroj.GetLength(0); i++) {
                radkyZdroje.Add(new interniZdrojove() { id = dZdroj[i, 0].ParseAsInt(-1), mnozstvi = dZdroj[i, 1].ParseAsDouble(0), mnozstviPrenes = dZdroj[i, 2].ParseAsDouble(0), mj = dZdroj[i, 3] });
            }
            int nevykryto = 0; int castecneVykryto = 0; int uplneVykryto = 0;
            foreach (interniZdrojove radek in radkyZdroje) {
                double toleranceTmp = minTolerance;
                if (!Tools.isIN(radek.mj, new object[] { "g", "kg", "m", "cm", "t" }) & pouzeVazene) toleranceTmp = 0;
                // Works in line units without a coefficient. Example: 10 × (1 − 5 / 100) − 2 =
                // 7.5.
                double mnozPoz = (radek.mnozstvi * (1 - toleranceTmp / 100)) - radek.mnozstviPrenes;
                // Target lines are matched by PolIDorig here, not by internal id.
                double mnozPohoda = polozky.Where(x => x.PolIDorig == radek.id).Sum(x => x.mnozstvi);
                //kontrola mínusového množství žádost se vrací ke schválení, nelze vykrýt např. množství 5 žádostí -1 nebo obráceně
                if (((Math.Round(radek.mnozstvi, 4) >= 0) && (Math.Round(mnozPohoda, 4) >= Math.Round(mnozPoz, 4))) || ((Math.Round(radek.mnozstvi, 4) < 0) && (Math.Round(mnozPohoda, 4) <= Math.Round(mnozPoz, 4)))) { uplneVykryto++; continue; }
                //kontrola mínusového množství opravné doklady vystavujeme na části dokladu, pokud je více opakovaní operace nelze uplatnit žádný z dokladů
                if (((Math.Round(mnozPoz, 4) > 0) && (Math.Round(mnozPohoda, 4) > 0)) || ((Math.Round(mnozPoz, 4) < 0) && (Math.Round(mnozPohoda, 4) < 0))) { castecneVykryto++; continue; }
                nevykryto++;
            }
            // True only when every source line is fully covered.
            return ((nevykryto == 0) && (castecneVykryto == 0));
        }

        /// <summary>
        /// Funkce pro zjištění STAVU PARÁROVÁNÍ, respektive funkce zjistí, zda-li se aktuální doklad již vyčerpal nebo není
        /// </summary>
        /// <returns>Funkce vrací TRUE pokud jsou všechny položky zdrojového dokladu vykryty v plném množství</returns>
        public bool StavKVyrizeni(double minTolerance, bool pouzeVazene) {
            // Same coverage rules as StavVykryvani, but over all source lines with no warehouse
            // filter, in line units rather than base units.
            int nevykryto = 0; int castecneVykryto = 0; int uplneVykryto = 0;
            foreach (PolozkaDokladu p in zdrojovy.polozky) {
                if (Tools.isIN(typDokladu, new object[] { TypDokladu.Prevodka, TypDokladu.Vyroba }) && (p.typZasoby == TypZasoby.Textova || p.SKzID == -1)) {
                    uplneVykryto++;
                    continue;
                }
                double tolerance = minTolerance;
                if (!Tools.isIN(p.jednotkaZakladni, new object[] { "g", "kg", "m", "cm", "t" }) & pouzeVazene) tolerance = 0;
                double mnozPoz;
                // NaN means nothing outstanding was stored, so it is requested with tolerance
                // minus transferred. A stored value is reduced by the tolerance instead. Example:
                // outstanding 6 with 10% gives 5.4.
                if (double.IsNaN(p.mnozstviKvyrizeni)) mnozPoz = (p.mnozstviPozadovane * (1 - tolerance / 100)) - p.mnozstviPreneseno;
                else mnozPoz = p.mnozstviKvyrizeni * (1 - tolerance / 100);
                // Target quantities are added up without the unit coefficient.
                double mnozPohoda = polozky.Where(x => x.IDinterniZdrojoveho == p.IDinterni).Sum(x => x.mnozstvi);
                if (((Math.Round(p.mnozstviPozadovane, 4) >= 0) && (Math.Round(mnozPohoda, 4) >= Math.Round(mnozPoz, 4))) || ((Math.Round(p.mnozstviPozadovane, 4) < 0) && (Math.Round(mnozPohoda, 4) <= Math.Round(mnozPoz, 4)))) { uplneVykryto++; continue; }
                if (((Math.Round(mnozPoz, 4) > 0) && (Math.Round(mnozPohoda, 4) > 0)) || ((Math.Round(mnozPoz, 4) < 0) && (Math.Round(mnozPohoda, 4) < 0))) { castecneVykryto++; continue; }
                nevykryto++;
            }
            return ((nevykryto == 0) && (castecneVykryto == 0));
        }

        #endregion

        #region ZaokrouhleniFomatovani
        /// <summary>
        /// Splits one packed rounding value into the three summary fields. -1 gives empty codes,
        /// which are not written, and a calculateVAT of false.
        /// </summary>
        public void nastavZaokrouhleni(int ZaokrFV) {
            this.zaokrouhleniDokladu = getRoundingDocument(ZaokrFV);
            this.zaokrouhleniDPH = getRoundingVAT(ZaokrFV);
            this.vypocetDPHzeZaokrouhleni = getCalculateVAT(ZaokrFV);
        }

        private bool? getCalculateVAT(int zaokrFV) {
            // True when the value divided by 32800 is exactly 1, or when bit 5 (value 32) of the
            // low byte is set. Example: 33 gives true and 1 gives false.
            return ((zaokrFV / 32800) == 1 || ((((zaokrFV % 256) % 64) / 32) == 1));
        }

        private string getRoundingVAT(int ZaokrFV) {
            if (ZaokrFV == -1) return "";
            // The VAT rounding code is the value divided by 256. Example: 259 gives 1, which is
            // "up2tenthEveryItem". Quotients above 9 give an empty code.
            int zDan = (ZaokrFV / 256);
            switch (zDan) {
                case 0: return "none";
                case 1: return "up2tenthEveryItem";
                case 2: return "up2tenthEveryRate";
                case 3: return "math2tenthEveryItem";
                case 4: return "math2halfEveryItem";
                case 5: return "math2tenthEveryRate";
                case 6: return "math2halfEveryRate";
                case 7:
                    if (this.isSKpohoda) return "up2tenthEveryRate";
                    return "noneEveryRate";
                case 8: return "math2intEveryItem";
                case 9: return "math2intEveryRate";
                default:
                    return "";
            }
        }

        private string getRoundingDocument(int ZaokrFV) {
            if (ZaokrFV == -1) return "";
            // The precision comes from bits 6 and 7 of the low byte, and the direction from its
            // lowest 5 bits. Example: 65 gives precision 1 and direction 1, which is "math2half".
            int zDok = ((ZaokrFV % 256) / 64);
            int zTyp = ((ZaokrFV % 256) % 32);
            switch (zTyp) {
                case 0: return "none";
                case 1: //zaokrouhlit
                    switch (zDok) {
                        case 0: return "math2one";
                        case 1: return "math2half";
                        case 2: return "math2tenth";
                        default: return "";
                    }
                case 2: //nahoru
                    switch (zDok) {
                        case 0: return "up2one";
                        case 1: return "up2half";
                        case 2: return "up2tenth";
                        default: return "";
                    }
                case 3: //dolů
                    switch (zDok) {
                        case 0: return "down2one";
                        case 1: return "down2half";
                        case 2: return "down2tenth";
                        default: return "";
                    }
                case 4:
                    return "math5cent";
                default:
                    return "";
            }
        }
        #endregion ZaokrouhleniFomatovani

        #region ExportDatFunctions

        /// <summary>
        /// Writes id and ids together inside the named element. It returns empty when there is
        /// neither an id nor an ids value.
        /// </summary>
        private string getDefinitionFull(string name, IdIdsPair value) {
            if (value == null || (value.ID == -1 && string.IsNullOrEmpty(value.IDS))) return string.Empty;
            StringBuilder sb = new StringBuilder();
            if (name != null) sb.AppendLine("<" + prefix + name + ">");
            if (value.ID > -1) sb.AppendLine("<typ:id>" + value.ID.ToString().ToXML(0) + "</typ:id>");
            if (!string.IsNullOrWhiteSpace(value.IDS)) sb.AppendLine("<typ:ids>" + value.IDS.ToXML(0) + "</typ:ids>");
            if (name != null) sb.AppendLine("</" + prefix + name + ">");
            return sb.ToString();
        }

        /// <summary>
        /// A null name writes only the inner typ element, so callers can put it inside wrappers
        /// they write themselves. An empty value is written only when emptyIDS is set.
        /// </summary>
        private string getDefinition(string name, string type, string value, bool emptyIDS = false) {
            if (value == null || (value == "" && !emptyIDS)) return string.Empty;
            StringBuilder sb = new StringBuilder();
            if (name != null) sb.AppendLine("<" + prefix + name + ">");
            sb.AppendLine("<typ:" + type + ">" + value.ToXML(0) + "</typ:" + type + ">");
            if (name != null) sb.AppendLine("</" + prefix + name + ">");
            return sb.ToString();
        }

        /// <summary>
        /// -1 means no value, and nothing is written.
        /// </summary>
        private string getDefinition(string name, string type, int value) {
            if (value == -1) return string.Empty;
            return getDefinition(name, type, value.ToString(), false);
        }

        /// <summary>
        /// Writes both id and ids when both are present, otherwise just one. With emptyIDS, an
        /// empty IDS writes an empty ids element and a null IDS writes valueType nullValue.
        /// </summary>
        private string getDefinition(string name, IdIdsPair value, bool emptyIDS = false) {
            if (value == null) return string.Empty;
            if (value.ID > -1 && !string.IsNullOrWhiteSpace(value.IDS)) return getDefinitionFull(name, value);
            if (value.ID > -1) return getDefinition(name, "id", value.ID.ToString(), false);
            if (value.IDS != null && value.IDS != "") return getDefinition(name, "ids", value.IDS, false);
            if ((value.IDS != null && value.IDS == "") && emptyIDS) return getDefinition(name, "ids", "", true);
            if ((value.IDS == null) && emptyIDS) return getDefinition(name, "valueType", "nullValue", true);
            return string.Empty;
        }

        /// <summary>
        /// Unlike the previous overload, this one ignores type and never writes nullValue.
        /// </summary>
        private string getDefinition(string name, string type, IdIdsPair value, bool emptyIDS = false) {
            if (value == null) return string.Empty;
            if (value.ID > -1 && !string.IsNullOrWhiteSpace(value.IDS)) return getDefinitionFull(name, value);
            if (value.ID > -1) return getDefinition(name, "id", value.ID.ToString(), false);
            if (value.IDS != null && value.IDS != "") return getDefinition(name, "ids", value.IDS, false);
            if ((value.IDS != null && value.IDS == "") && emptyIDS) return getDefinition(name, "ids", "", true);
            return string.Empty;
        }

        /// <summary>
        /// Ids of 0 or below count as missing, and then the code in idsValue is used.
        /// </summary>
        private string getDefinition(string name, int idValue, string idsValue) {
            if (idValue <= 0 && !Tools.valS(idsValue)) return string.Empty;
            if (idValue > 0) return getDefinition(name, "id", idValue.ToString(), false);
            return getDefinition(name, "ids", idsValue, false);
        }

        /// <summary>
        /// The number is formatted with the current culture and any decimal comma becomes a dot.
        /// Example: "12,5" becomes "12.5".
        /// </summary>
        private string getDefinition(string name, string type, double value) {
            return getDefinition(name, type, value.ToString().Replace(',', '.'), false);
        }

        private string getDefinition(string name, double value) {
            // Unlike the typed overload, this writes a plain named element through escape.
            return getDefinition(name, value.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Booleans are written in lower case as "true" or "false".
        /// </summary>
        private string getDefinition(string name, bool value) {
            return getDefinition(name, value.ToString().ToLower());
        }

        /// <summary>
        /// Writes a plain prefixed element. Null or empty values write nothing.
        /// </summary>
        private string getDefinition(string name, string value) {
            if (value == null || value == "") return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<" + prefix + name + ">" + escape(value) + "</" + prefix + name + ">");
            return sb.ToString();
        }

        private string getDefinitionString(string name, string value, int maxLength = 0) {
            if (value == null || value == "") return string.Empty;
            StringBuilder sb = new StringBuilder();
            // The text is cut to maxLength before escaping, so entities such as &amp; may make the
            // written text longer than maxLength.
            if (maxLength == 0 || value.Length <= maxLength) sb.AppendLine("<" + prefix + name + ">" + escape(value, 0) + "</" + prefix + name + ">");
            else sb.AppendLine("<" + prefix + name + ">" + escape(value.Substring(0, maxLength), 0) + "</" + prefix + name + ">");
            return sb.ToString();
        }

        private string getDefinition(string name, DateTime? value) {
            if (value == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            // Only the date part is written, as yyyy-MM-dd.
            sb.AppendLine("<" + prefix + name + ">" + ((DateTime)value).ToString("yyyy-MM-dd") + "</" + prefix + name + ">");
            return sb.ToString();
        }

        /// <summary>
        /// metoda vrací pokud hodnota je null prázdný řetězec
        /// </summary>
        /// <param name="name">název pole</param>
        /// <param name="value">hodnota pole</param>
        /// <param name="maxLength">maximální délka pole, -1 bez omezení</param>
        /// <returns>vrací xml element s daty dle pole</returns>
        internal string getDefinitionEmpty(string name, string value, int maxLength = -1, bool insertSpace = false) {
            // With insertSpace, a value that Tools.valS rejects still produces an element, with
            // empty content.
            if (!Tools.valS(value)) {
                if (insertSpace) value = "";
                else return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            // A maxLength of -1 means no limit. Otherwise longer values are cut before escaping.
            if ((value.Length > maxLength) && (maxLength > -1))
                sb.AppendLine("<" + prefix + name + ">" + escape(value.Substring(0, maxLength), 0) + "</" + prefix + name + ">");
            else
                sb.AppendLine("<" + prefix + name + ">" + escape(value, 0) + "</" + prefix + name + ">");
            return sb.ToString();
        }

        private string getPrefix() {
            // Maps the document type to its root element name. Types not listed give "x:x".
            switch (typDokladu) {
                case TypDokladu.Prodejka: return "pro:prodejka";
                case TypDokladu.Faktura_vydana:
                case TypDokladu.Faktura_prijata:
                case TypDokladu.Zalohovka_prijata:
                case TypDokladu.Proforma_prijata:
                case TypDokladu.ODD_prijaty:
                case TypDokladu.Dobropis_prijaty:
                case TypDokladu.Vrubopis_prijaty:
                case TypDokladu.Zalohovka_vydana:
                case TypDokladu.Proforma_vydana:
                case TypDokladu.ODD_vydany:
                case TypDokladu.Dobropis_vydany:
                case TypDokladu.Vrubopis_vydany:
                case TypDokladu.Ostatni_pohledavka:
                case TypDokladu.Ostatni_zavazek:
                    return "inv:invoice";
                case TypDokladu.Vydejka: return "vyd:vydejka";
                case TypDokladu.Prijemka: return "pri:prijemka";
                case TypDokladu.Objednavka_prijata: return "ord:order";
                case TypDokladu.Objednavka_vydana: return "ord:order";
                case TypDokladu.Vyroba: return "vyr:vyroba";
                case TypDokladu.Prevodka: return "pre:prevodka";
                case TypDokladu.Nabidka: return "ofr:offer";
                case TypDokladu.Nabidka_prijata: return "ofr:offer";
                case TypDokladu.Poptavka: return "enq:enquiry";
                case TypDokladu.Poptavka_vydana: return "enq:enquiry";
                case TypDokladu.Prijmovy_PD: return "vch:voucher";
                case TypDokladu.Vydajovy_PD: return "vch:voucher";
                case TypDokladu.Interni_doklad: return "int:intDoc";
                case TypDokladu.Inventurni_seznam: return "ilt:inventoryLists";
                default: return "x:x";
            }
        }

        /// <summary>
        /// Maps a document type to its database header table name. Types not listed give an empty
        /// string.
        /// </summary>
        public static string TabulkaDokladu(TypDokladu tD) {
            switch (tD) {
                case TypDokladu.Faktura_vydana:
                case TypDokladu.Faktura_prijata:
                case TypDokladu.Zalohovka_prijata:
                case TypDokladu.Proforma_prijata:
                case TypDokladu.ODD_prijaty:
                case TypDokladu.Dobropis_prijaty:
                case TypDokladu.Vrubopis_prijaty:
                case TypDokladu.Zalohovka_vydana:
                case TypDokladu.Proforma_vydana:
                case TypDokladu.ODD_vydany:
                case TypDokladu.Dobropis_vydany:
                case TypDokladu.Vrubopis_vydany:
                case TypDokladu.Ostatni_pohledavka:
                case TypDokladu.Ostatni_zavazek:
                    return "FA";
                case TypDokladu.Nabidka:
                case TypDokladu.Nabidka_prijata:
                    return "NAB";
                case TypDokladu.Poptavka:
                case TypDokladu.Poptavka_vydana:
                    return "POP";
                case TypDokladu.Objednavka_prijata:
                case TypDokladu.Objednavka_vydana:
                    return "OBJ";
                case TypDokladu.Prevodka:
                    return "SKMP";
                case TypDokladu.Prijemka:
                    return "SKPP";
                case TypDokladu.Prodejka:
                    return "PH";
                case TypDokladu.Vydejka:
                    return "SKPV";
                case TypDokladu.Vyroba:
                    return "SKMV";
                case TypDokladu.Interni_doklad:
                    return "pInt";
                case TypDokladu.Inventurni_seznam:
                    return "SKzInvSeznamy";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps a RelAgID agenda number to its header table name. Numbers not listed give an empty
        /// string.
        /// </summary>
        public static string TabulkaDokladu(int RelAgID) {
            switch (RelAgID) {
                case 29: return "pINT";
                case 92:
                case 212:
                    return "NAB";
                case 97:
                case 213:
                    return "POP";
                case 11:
                case 12:
                    return "OBJ";
                case 2://FAV/FP
                case 3://v zalohova faktura
                case 18://PrjFAV/prZF
                case 19://proforma faktura
                case 43://FAP
                case 44://PrjFAP
                    return "FA";
                case 6://příjemka
                    return "SKPP";
                case 7://výdejka
                    return "SKPV";
                case 9://výroba
                    return "SKMV";
                case 8://převodka
                    return "SKMP";
                case 10://prodejka
                    return "PH";
                case 153://inventurní seznam
                    return "SKzInvSeznamy";
            }
            return "";
        }

        /// <summary>
        /// Funkce pro získání tabulky databáze pohody, ze které se bude brát
        /// </summary>
        public string tabulkaDokladu {
            get {
                return TabulkaDokladu(typDokladu);
            }
        }

        /// <summary>
        /// Funkce pro získání tabulky zdrojového dokladu, ze které se berou informace
        /// </summary>
        /// <returns>Hodnota "null" pokud není tabulka dohledána. Jinak jeden z řetězců OBJ (objednávka) a SKPP (příjemka)</returns>
        internal string tabulkaZdrojovehoDokladu() {
            // Only both order types and receipts have a parameter table. Any other source gives
            // null, which makes NactiParametry return early.
            if (zdrojovy == null) return null;
            switch (zdrojovy.typDokladu) {
                case TypZdrojovehoDokladu.Objednavka_prijata: return "OBJ";
                case TypZdrojovehoDokladu.Objednavka_vydana: return "OBJ";
                case TypZdrojovehoDokladu.Prijemka: return "SKPP";
            }
            return null;
        }

        /// <summary>
        /// Vrací přiřazenou agendu do volitelných parametrů dle typu dokladu
        /// </summary>
        /// <returns>Zkratka agendy volitelných parametrů</returns>
        internal int agendaVolitelnychParametru() {
            // Returns the parameter agenda number for the same three source types, or -1.
            if (zdrojovy == null) return -1;
            switch (zdrojovy.typDokladu) {
                case TypZdrojovehoDokladu.Objednavka_prijata: return 7;
                case TypZdrojovehoDokladu.Objednavka_vydana: return 7;
                case TypZdrojovehoDokladu.Prijemka: return 10;
            }
            return -1;
        }

        private string escape(string t, int maxLength = 0) {
            bool cdata = false;
            // Text wrapped in CDATA keeps its wrapper and is not escaped. The 9 characters at the
            // front and the 3 at the end are removed before the length check and added back
            // afterwards.
            if (t != null && t.StartsWith("<![CDATA[")) {
                t = t.Substring(9, t.Length - 12);
                cdata = true;
            }
            t = t.ToStringDef("");
            if (maxLength > 0 && t.Length > maxLength) t = t.Substring(0, maxLength);
            // Unit separator characters (0x1F) are replaced with spaces before escaping.
            t = t.Replace('\x1F', ' ');
            if (cdata) return "<![CDATA[" + t + "]]>";
            // Escapes <, >, &, quotes and apostrophes as XML entities.
            return System.Security.SecurityElement.Escape(t);
        }

        /// <summary>
        /// Null numbers are written as "0". Otherwise the value is rounded half away from zero.
        /// Example: 1.125 with 2 decimals gives "1.13".
        /// </summary>
        private string escape(double? t, int decimals = 2) {
            if (t == null) return "0";
            return Math.Round((double)t, decimals, MidpointRounding.AwayFromZero).ToString().Replace(',','.');
        }
        #endregion

        #region ExportDatAdrDiv
        private string getAddress(Adresa adresa, Adresa dodaci) {
            // With neither address, no partnerIdentity element is written at all.
            if (adresa == null && dodaci == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<" + prefix + "partnerIdentity>");
            if (adresa != null) {
                // Only a real partner id (not -1 or 0) is written.
                if (adresa.id != -1 && adresa.id != 0) sb.AppendLine("<typ:id>" + adresa.id.ToString() + "</typ:id>");
                // The full address block is written when the address is filled in or when there is
                // no partner id. With an id and no details, only the id is written.
                if (adresa.JeVyplnena || adresa.id == -1 || adresa.id == 0) {
                    sb.AppendLine("<typ:address>");
                    sb.AppendLine("<typ:company>" + adresa.firma.ToXML(255) + "</typ:company>"); //Firma může mít až 255 chararkterů
                    sb.AppendLine("<typ:division>" + adresa.utvar.ToXML(32) + "</typ:division>"); //divize může mít až 32 chararkterů
                    sb.AppendLine("<typ:name>" + adresa.jmeno.ToXML(32) + "</typ:name>"); //jméno může mít až 32 chararkterů
                    // An empty city is written as "-" rather than being left out.
                    if (adresa.obec != null && adresa.obec != "") sb.AppendLine("<typ:city>" + adresa.obec.ToXML(45) + "</typ:city>"); //město může mít až 45 chararkterů
                    else sb.AppendLine("<typ:city>-</typ:city>"); // pokud nemáme město vložíme (nikoliv vypuštěným elementem) znak "-"
                    sb.AppendLine("<typ:street>" + adresa.ulice.ToXML(64) + "</typ:street>");  //ulice může mít až 64 chararkterů
                    sb.AppendLine("<typ:zip>" + adresa.psc.ToXML(15) + "</typ:zip>"); //PSČ omezeno na 15 znaků
                    sb.AppendLine("<typ:ico>" + adresa.ico.ToXML(15) + "</typ:ico>"); //IČO omezeno na 15 znaků
                    sb.AppendLine("<typ:icDph>" + adresa.icdph.ToXML(15) + "</typ:icDph>"); //IČDPH omezeno na 15 znaků
                    sb.AppendLine("<typ:dic>" + adresa.dic.ToXML(18) + "</typ:dic>");  //DIČ omezeno na 18 znaků
                    sb.AppendLine("<typ:phone>" + adresa.tel.ToXML(40) + "</typ:phone>");  //telefon může mít až 40 chararkterů
                    sb.AppendLine("<typ:mobilPhone>" + adresa.gsm.ToXML(40) + "</typ:mobilPhone>");  //mobil může mít až 40 chararkterů
                    sb.AppendLine("<typ:email>" + adresa.email.ToXML(98) + "</typ:email>");  //email může mít až 98 chararkterů !!!
                    if (adresa.refZeme > 0) sb.AppendLine("<typ:country><typ:id>" + adresa.refZeme.ToString() + "</typ:id></typ:country>");
                    else if (!string.IsNullOrWhiteSpace(adresa.kodZeme))
                        sb.AppendLine("<typ:country><typ:ids>" + adresa.kodZeme + "</typ:ids></typ:country>");
                    sb.AppendLine("</typ:address>");
                }
            }
            // A sale voucher gets a delivery address only when verzePohody is 13500 or higher.
            if (dodaci != null && (!Tools.isIN(typDokladu, new object[] { TypDokladu.Prodejka }) || (verzePohody >= 13500))) {
                sb.AppendLine("<typ:shipToAddress>");
                if (dodaci.id != -1 && dodaci.id != 0) {
                    sb.AppendLine("<typ:id>" + dodaci.id.ToString() + "</typ:id>");
                }
                // Empty delivery fields are written as empty elements, not left out.
                if (dodaci.JeVyplnena) {
                    if (!string.IsNullOrEmpty(dodaci.firma)) { sb.AppendLine("<typ:company>" + dodaci.firma.ToXML(255) + "</typ:company>"); } //Firma může mít až 255 chararkterů
                    else { sb.AppendLine("<typ:company></typ:company>"); }
                    if (!string.IsNullOrEmpty(dodaci.utvar)) { sb.AppendLine("<typ:division>" + dodaci.utvar.ToXML(32) + "</typ:division>"); } //divize může mít až 32 chararkterů
                    else { sb.AppendLine("<typ:division></typ:division>"); }
                    if (!string.IsNullOrEmpty(dodaci.jmeno)) { sb.AppendLine("<typ:name>" + dodaci.jmeno.ToXML(32) + "</typ:name>"); } //jméno může mít až 32 chararkterů
                    else { sb.AppendLine("<typ:name></typ:name>"); }
                    if (!string.IsNullOrEmpty(dodaci.obec)) { sb.AppendLine("<typ:city>" + dodaci.obec.ToXML(45) + "</typ:city>"); } //město může mít až 45 chararkterů
                    else { sb.AppendLine("<typ:city></typ:city>"); }
                    if (!string.IsNullOrEmpty(dodaci.ulice)) { sb.AppendLine("<typ:street>" + dodaci.ulice.ToXML(64) + "</typ:street>"); } //ulice může mít až 64 chararkterů
                    else { sb.AppendLine("<typ:street></typ:street>"); }
                    if (!string.IsNullOrEmpty(dodaci.psc)) { sb.AppendLine("<typ:zip>" + dodaci.psc.ToXML(15) + "</typ:zip>"); } //PSČ omezeno na 15 znaků
                    else { sb.AppendLine("<typ:zip></typ:zip>"); }
                    if (!string.IsNullOrEmpty(dodaci.tel)) { sb.AppendLine("<typ:phone>" + dodaci.tel.ToXML(40) + "</typ:phone>"); }  //telefon může mít až 40 chararkterů
                    else { sb.AppendLine("<typ:phone></typ:phone>"); }
                    if (!string.IsNullOrEmpty(dodaci.email)) { sb.AppendLine("<typ:email>" + dodaci.email.ToXML(98) + "</typ:email>"); } //email může mít až 98 chararkterů !!!
                    else { sb.AppendLine("<typ:email></typ:email>"); }
                    if (dodaci.refZeme > 0) sb.AppendLine("<typ:country><typ:id>" + dodaci.refZeme.ToString() + "</typ:id></typ:country>");
                    else if (!string.IsNullOrWhiteSpace(dodaci.kodZeme))
                        sb.AppendLine("<typ:country><typ:ids>" + dodaci.kodZeme + "</typ:ids></typ:country>");
                }
                sb.AppendLine("</typ:shipToAddress>");
            }
            sb.AppendLine("</" + prefix + "partnerIdentity>");
            return sb.ToString();
        }
        #endregion ExportDatAdrDiv

        #region exportDat
        private bool isIN(TypDokladu value, params TypDokladu[] list) {
            return list.Contains(value);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Hlavní funkce pro převod objektu Doklad a následný export do textového řetězce ve formátu .dat pro Pohodu
        /// </summary>
        /// <param name="appName">Pole jméno</param>
        /// <param name="appNote">Pole pozámka</param>
        /// <returns></returns>
        public string getDocument(string appName, string appNote = "Import plusSystem") {
            // Example: "inv:invoice" gives the prefix "inv:".
            full = this.getPrefix();
            prefix = full.Substring(0, full.IndexOf(':') + 1);
            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine(this.getXmlHeader(appName, appNote));

            // The embedded document writes its own body first, using its own prefix and commID.
            // This object's prefix is set again in its own getDocumentBody call.
            if (pdPredImportem != null) sb.Append(pdPredImportem.getDocumentBody());
            sb.AppendLine(this.getDocumentBody());
            sb.AppendLine(this.getXmlFooter());
            return sb.ToString();
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro export těla dokladu (celý element dat:dataPackItem)
        /// </summary>
        /// <returns></returns>
        internal string getDocumentBody() {
            // Set again here, so the body can also be produced when this object is the embedded
            // document.
            full = getPrefix();
            prefix = full.Substring(0, full.IndexOf(':') + 1);
            StringBuilder sb = new StringBuilder();
            // The order is fixed: header, detail lines, sale-voucher payments, then summary and
            // footer.
            sb.AppendLine(this.getDocHeader());
            sb.AppendLine(this.getItems());
            sb.AppendLine(this.getUhradyProdejek());
            sb.AppendLine(this.getDocFooter());
            return sb.ToString();
        }

        private string getUhradyProdejek() {
            // Only sale vouchers with at least one payment get this block.
            if (typDokladu != TypDokladu.Prodejka || uhradyProdejky == null || uhradyProdejky.Count == 0) return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<pro:prodejkaPayments>");
            foreach (UhradaProdejky u in uhradyProdejky) {
                sb.AppendLine("<pro:paymentItem>");
                sb.AppendLine(getDefinition("paymentType", u.formaUhrady));
                sb.AppendLine(getDefinition("received", u.castkaUhrady));
                if (u.podrobnaData) {
                    sb.AppendLine("<pro:paymentAdvanced>");
                    sb.AppendLine(getDefinition("paymentTerminal", u.platebniTerminal));
                    sb.AppendLine(getDefinition("symVar", u.variabilniSymbol));
                    sb.AppendLine(getDefinition("account", u.ucet));
                    sb.AppendLine("</pro:paymentAdvanced>");
                }
                sb.AppendLine(getDefinitionString("note", u.poznamka, 255));
                sb.AppendLine("</pro:paymentItem>");
            }
            sb.AppendLine("</pro:prodejkaPayments>");
            return sb.ToString();
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro export headru datdatového souboru
        /// </summary>
        /// <param name="appName">Název aplikace</param>
        /// <param name="appNote">Nepovinný popis aplikace</param>
        /// <returns></returns>
        internal string getXmlHeader(string appName, string appNote = "Import plusSystem") {
            // The tick-based id is kept, so the data pack and the item written by getDocHeader
            // share one id.
            if (this.commID == 0) this.commID = DateTime.Now.Ticks;
            StringBuilder sb = new StringBuilder();
            // The declared encoding is Windows-1250, so the caller has to save the string in that
            // code page for the declaration to be correct.
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"Windows-1250\"?>");
            sb.AppendLine("<dat:dataPack id=\"" + this.commID.ToString() + "\" ico=\"" + this.ico + "\" application=\"" + appName + "\" version = \"" + this.version + "\" note=\"" + appNote + "\"");
            sb.AppendLine("xmlns:dat=\"http://www.stormware.cz/schema/version_2/data.xsd\"");
            sb.AppendLine("xmlns:typ=\"http://www.stormware.cz/schema/version_2/type.xsd\"");
            sb.AppendLine("xmlns:pro=\"http://www.stormware.cz/schema/version_2/prodejka.xsd\"");
            sb.AppendLine("xmlns:pri=\"http://www.stormware.cz/schema/version_2/prijemka.xsd\"");
            sb.AppendLine("xmlns:vyd=\"http://www.stormware.cz/schema/version_2/vydejka.xsd\"");
            sb.AppendLine("xmlns:inv=\"http://www.stormware.cz/schema/version_2/invoice.xsd\"");
            sb.AppendLine("xmlns:enq=\"http://www.stormware.cz/schema/version_2/enquiry.xsd\"");
            sb.AppendLine("xmlns:ord=\"http://www.stormware.cz/schema/version_2/order.xsd\"");
            sb.AppendLine("xmlns:int=\"http://www.stormware.cz/schema/version_2/intDoc.xsd\"");
            sb.AppendLine("xmlns:vyr=\"http://www.stormware.cz/schema/version_2/vyroba.xsd\"");
            sb.AppendLine("xmlns:pre=\"http://www.stormware.cz/schema/version_2/prevodka.xsd\"");
            sb.AppendLine("xmlns:prn=\"http://www.stormware.cz/schema/version_2/print.xsd\"");
            sb.AppendLine("xmlns:ftr=\"http://www.stormware.cz/schema/version_2/filter.xsd\"");
            sb.AppendLine("xmlns:ilt=\"http://www.stormware.cz/schema/version_2/inventoryLists.xsd\"");
            sb.AppendLine("xmlns:adb=\"http://www.stormware.cz/schema/version_2/addressbook.xsd\"");
            sb.AppendLine("xmlns:vch=\"http://www.stormware.cz/schema/version_2/voucher.xsd\"");
            sb.AppendLine("xmlns:ofr=\"http://www.stormware.cz/schema/version_2/offer.xsd\"");
            sb.AppendLine(">");
            return sb.ToString();
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Funkce pro export headru doklad než se tento vloží do datového souboru
        /// </summary>
        /// <returns></returns>
        private string getDocHeader() {
            if (this.commID == 0) this.commID = System.DateTime.Now.Ticks;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<dat:dataPackItem id=\"" + commID.ToString() + "\" version=\"" + version + "\">");
            sb.AppendLine("<" + full + " version=\"" + version + "\">");
            // Cancel and corrective references are written only for issued invoices, issued
            // corrective tax documents and issued credit notes, and an id takes priority over a
            // number.
            if (isIN(typDokladu, TypDokladu.Dobropis_vydany, TypDokladu.ODD_vydany, TypDokladu.Faktura_vydana)) {
                if (stornoDokladu != null && (stornoDokladu.id > 0 || !string.IsNullOrWhiteSpace(stornoDokladu.cislo))) {
                    sb.AppendLine("<" + prefix + "cancelDocument>");
                    sb.AppendLine("<typ:sourceDocument>");
                    if (stornoDokladu.id > 0) sb.AppendLine("<typ:id>" + stornoDokladu.id.ToString() + "</typ:id>");
                    else if (!string.IsNullOrWhiteSpace(stornoDokladu.cislo)) sb.AppendLine("<typ:number>" + stornoDokladu.cislo + "</typ:number>");
                    sb.AppendLine("</typ:sourceDocument>");
                    sb.AppendLine("</" + prefix + "cancelDocument>");
                }
                if (opravaDokladu != null && (opravaDokladu.id > 0 || !string.IsNullOrWhiteSpace(opravaDokladu.cislo))) {
                    sb.AppendLine("<" + prefix + "correctiveDocument>");
                    sb.AppendLine("<typ:sourceDocument>");
                    if (opravaDokladu.id > 0) sb.AppendLine("<typ:id>" + opravaDokladu.id.ToString() + "</typ:id>");
                    else if (!string.IsNullOrWhiteSpace(opravaDokladu.cislo)) sb.AppendLine("<typ:number>" + opravaDokladu.cislo + "</typ:number>");
                    sb.AppendLine("</typ:sourceDocument>");
                    sb.AppendLine("</" + prefix + "correctiveDocument>");
                }
            }
            sb.AppendLine("<" + full + "Header>");
            sb.AppendLine(this.getDefinition("date", datumVystaveni));
            // Transfers also get the time of day, unless the date is DateTime.MaxValue.
            if (typDokladu == TypDokladu.Prevodka && datumVystaveni != DateTime.MaxValue) sb.AppendLine(getDefinition("time", datumVystaveni.ToString("HH:mm:ss")));
            // Production documents limit the text to 48 characters and all other types to 240. An
            // empty text still writes an empty element.
            if (isIN(typDokladu, TypDokladu.Vyroba)) sb.AppendLine(this.getDefinitionEmpty("text", textDokladu, 48, true)); //pole maximálně velké 48 znaků, jinak pokud je kratší vložit
            else sb.AppendLine(this.getDefinitionEmpty("text", textDokladu, 240, true)); //pole maximálně velké 240 znaků, jinak pokud je kratší vložit
            // The original document number goes into originalDocument for received documents and
            // cash vouchers, into numberOrder for received orders, and nowhere for other types.
            if (Tools.valS(this.puvodniDoklad)) {
                if (Tools.isIN(typDokladu, new object[] { TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_zavazek, TypDokladu.Prijmovy_PD, TypDokladu.Vydajovy_PD }))//doložené doklady přijaté
                    sb.AppendLine(getDefinitionEmpty("originalDocument", puvodniDoklad, 32, false)); //pole maximálně velké 32 znaků, jinak pokud není prázdné vložit
                else if (typDokladu == TypDokladu.Objednavka_prijata)
                    sb.AppendLine(getDefinitionEmpty("numberOrder", puvodniDoklad, 32, false)); //pole maximálně velké 32 znaků, jinak pokud není prázdné vložit
            }

            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany, TypDokladu.Objednavka_prijata, TypDokladu.Objednavka_vydana, TypDokladu.Ostatni_pohledavka, TypDokladu.Ostatni_zavazek, TypDokladu.Poptavka_vydana, TypDokladu.Poptavka, TypDokladu.Nabidka_prijata, TypDokladu.Nabidka, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty)) {
                switch (this.typDokladu) {
                    case TypDokladu.Faktura_vydana:
                        sb.AppendLine(getDefinition("invoiceType", "issuedInvoice"));
                        break;
                    case TypDokladu.ODD_vydany:
                        sb.AppendLine(getDefinition("invoiceType", "issuedCorrectiveTax"));
                        break;
                    case TypDokladu.Dobropis_vydany:
                        sb.AppendLine(getDefinition("invoiceType", "issuedCreditNotice"));
                        break;
                    case TypDokladu.Vrubopis_vydany:
                        sb.AppendLine(getDefinition("invoiceType", "issuedDebitNote"));
                        break;
                    case TypDokladu.Zalohovka_vydana:
                        sb.AppendLine(getDefinition("invoiceType", "issuedAdvanceInvoice"));
                        break;
                    case TypDokladu.Proforma_vydana:
                        sb.AppendLine(getDefinition("invoiceType", "issuedProformaInvoice"));
                        break;
                    case TypDokladu.Ostatni_pohledavka:
                        sb.AppendLine(getDefinition("invoiceType", "receivable"));
                        break;
                    case TypDokladu.Faktura_prijata:
                        sb.AppendLine(getDefinition("invoiceType", "receivedInvoice"));
                        break;
                    case TypDokladu.ODD_prijaty:
                        sb.AppendLine(getDefinition("invoiceType", "receivedCorrectiveTax"));
                        break;
                    case TypDokladu.Dobropis_prijaty:
                        sb.AppendLine(getDefinition("invoiceType", "receivedCreditNotice"));
                        break;
                    case TypDokladu.Vrubopis_prijaty:
                        sb.AppendLine(getDefinition("invoiceType", "receivedDebitNote"));
                        break;
                    case TypDokladu.Zalohovka_prijata:
                        sb.AppendLine(getDefinition("invoiceType", "receivedAdvanceInvoice"));
                        break;
                    case TypDokladu.Proforma_prijata:
                        sb.AppendLine(getDefinition("invoiceType", "receivedProformaInvoice"));
                        break;
                    case TypDokladu.Ostatni_zavazek:
                        sb.AppendLine(getDefinition("invoiceType", "commitment"));
                        break;
                    case TypDokladu.Objednavka_prijata:
                        sb.AppendLine(getDefinition("orderType", "receivedOrder"));
                        break;
                    case TypDokladu.Objednavka_vydana:
                        sb.AppendLine(getDefinition("orderType", "issuedOrder"));
                        break;
                    case TypDokladu.Nabidka_prijata:
                        sb.AppendLine(getDefinition("offerType", "receivedOffer"));
                        break;
                    case TypDokladu.Nabidka:
                        sb.AppendLine(getDefinition("offerType", "issuedOffer"));
                        break;
                    case TypDokladu.Poptavka_vydana:
                        sb.AppendLine(getDefinition("enquiryType", "issuedEnquiry"));
                        break;
                    case TypDokladu.Poptavka:
                        sb.AppendLine(getDefinition("enquiryType", "receivedEnquiry"));
                        break;
                }
                sb.AppendLine(this.getDefinition("regVATinEU", registraceDPHeu));
            } else if (this.isIN(this.typDokladu, TypDokladu.Vydejka, TypDokladu.Prijemka)) {
                sb.AppendLine(this.getDefinition("regVATinEU", registraceDPHeu));
            }
            // Postponed issue is written only when it is true and only for these three issued
            // types.
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany) && this.odlozenyVydej)
                sb.AppendLine(this.getDefinition("postponedIssue", true));
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Faktura_prijata, TypDokladu.Ostatni_zavazek)) {
                sb.AppendLine(this.getDefinition("dateKHDPH", datumKHDPH));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Faktura_prijata, TypDokladu.Ostatni_zavazek, TypDokladu.Ostatni_pohledavka, TypDokladu.ODD_prijaty, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_vydany, TypDokladu.Vrubopis_prijaty)) {
                sb.AppendLine(this.getDefinition("dateTax", datumDUZP));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Faktura_prijata, TypDokladu.Ostatni_zavazek, TypDokladu.Ostatni_pohledavka, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_prijaty, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(this.getDefinition("dateAccounting", datumUcPrip));
            }
            if (this.isIN(this.typDokladu, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(this.getDefinition("dateApplicationVAT", datumUplatDPH));
            }
            if (Tools.valS(this.puvodniDoklad) && this.isIN(this.typDokladu, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(this.getDefinition("originalDocumentNumber", puvodniDoklad));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Ostatni_pohledavka, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(this.getDefinition("account", ucet));
                sb.AppendLine(this.getDefinition("dateDue", datumSplatnosti));
            }
            //tab cisloUctu
            if (cisloUctu != null && Tools.valS(cisloUctu.cislo) && this.isIN(this.typDokladu, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_zavazek, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany)) {
                sb.AppendLine("<inv:paymentAccount>");
                sb.AppendLine(getDefinition(null, "accountNo", cisloUctu.cislo));
                sb.AppendLine(getDefinition(null, "bankCode", cisloUctu.kodBanky, true));
                sb.AppendLine("</inv:paymentAccount>");
            }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_zavazek)) {
                sb.AppendLine(this.getDefinition("dateDue", datumSplatnosti));
            }
            if (this.typDokladu.IsInSetOfValues(TypDokladu.Nabidka, TypDokladu.Nabidka_prijata, TypDokladu.Poptavka, TypDokladu.Poptavka_vydana)) {
                sb.AppendLine(this.getDefinition("validTill", datumPlatnostDo));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Objednavka_prijata)) {
                sb.AppendLine(this.getDefinition("dateTo", datumVyriditDo));
                sb.AppendLine(this.getDefinition("dateFrom", datumVyriditOd));
                sb.AppendLine(this.getDefinition("isReserved", jeRezervovano));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Objednavka_vydana, TypDokladu.Faktura_prijata, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty)) {
                sb.AppendLine(this.getDefinition("dateDelivery", datumDodani));
            }
            if (typDokladu == TypDokladu.Prijmovy_PD) {
                sb.AppendLine(this.getDefinition("voucherType", "receipt"));
                sb.AppendLine(this.getDefinition("cashAccount", pokladna));
            }
            if (typDokladu == TypDokladu.Vydajovy_PD) {
                sb.AppendLine(this.getDefinition("voucherType", "expense"));
                sb.AppendLine(this.getDefinition("cashAccount", pokladna));
            }
            sb.AppendLine(this.getAddress(fakturacniAdresa, dodaciAdresa));
            // Transfers and production documents use separate source and target centres. Every
            // other type writes a single centre.
            if (Tools.isIN(typDokladu, TypDokladu.Prevodka, TypDokladu.Vyroba)) {
                sb.AppendLine(this.getDefinition("centreSource", stredisko));
                sb.AppendLine(this.getDefinition("centreDestination", strediskoCil));
            } else {
                if (this.uvestPrazdneStrCinZak) sb.AppendLine(this.getDefinition("centre", stredisko, true));
                else sb.AppendLine(this.getDefinition("centre", stredisko));
            }
            if (this.uvestPrazdneStrCinZak) sb.AppendLine(this.getDefinition("activity", cinnost, true));
            else sb.AppendLine(this.getDefinition("activity", cinnost));
            if (this.uvestPrazdneStrCinZak) sb.AppendLine(this.getDefinition("contract", zakazka, true));
            else sb.AppendLine(this.getDefinition("contract", zakazka));
            if (this.isIN(this.typDokladu, TypDokladu.Interni_doklad)) {
                sb.AppendLine(this.getDefinition("liquidation", this.intDocLikvidace));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Vydejka)) {
                // An order date set by the caller takes priority. Otherwise the source document's
                // issue date is used, when a source is loaded.
                if (this.vlastniDatumObjednavky.HasValue) sb.AppendLine(this.getDefinition("dateOrder", vlastniDatumObjednavky));
                else if (this.zdrojovy != null) sb.AppendLine(this.getDefinition("dateOrder", zdrojovy.datumVystaveni));
            }
            // An order number set by the caller is written even when empty. Otherwise the source
            // document's number is used.
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Vydejka))
                if (this.vlastniCisloObjednavky != null)
                    sb.AppendLine(this.getDefinitionEmpty("numberOrder", vlastniCisloObjednavky, -1, true));
                else if (this.zdrojovy != null) {
                    sb.AppendLine(this.getDefinition("numberOrder", zdrojovy.cisloDokladu));
                }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_pohledavka, TypDokladu.Ostatni_zavazek, TypDokladu.Interni_doklad, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany))
                sb.AppendLine(this.getDefinition("symVar", Tools.jenCisla(varSym)));
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_pohledavka, TypDokladu.Ostatni_zavazek, TypDokladu.Interni_doklad, TypDokladu.Prijemka, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany, TypDokladu.Vydejka, TypDokladu.Prevodka, TypDokladu.Vyroba))
                sb.AppendLine(this.getDefinition("symPar", parSym));
            if (this.isIN(this.typDokladu, TypDokladu.Prijemka, TypDokladu.Vydejka, TypDokladu.Vyroba))
                sb.AppendLine(this.getDefinition("acc", ucetA));
            if (this.typDokladu == TypDokladu.Prevodka) {
                sb.AppendLine(this.getDefinition("store", skladCil));
                if (this.odlozenyPrijem) {
                    // Empty date and time elements request a postponed receipt on transfers.
                    sb.AppendLine("<pre:dateOfReceipt/>");
                    sb.AppendLine("<pre:timeOfReceipt/>");
                }
            } else if (Tools.isIN(typDokladu, TypDokladu.Prijemka, TypDokladu.Vyroba)) {
                if (odlozenyPrijem) {
                    sb.AppendLine("<" + prefix + "dateOfReceipt/>");
                }
            }
            // Inventory lists write their warehouse only when it has an id or a code.
            if (this.typDokladu == TypDokladu.Inventurni_seznam && this.sklad != null && (sklad.ID > 0 || !string.IsNullOrWhiteSpace(sklad.IDS)))
                sb.AppendLine(this.getDefinition("store", sklad));
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Vydejka, TypDokladu.Prodejka, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Objednavka_prijata, TypDokladu.Ostatni_zavazek, TypDokladu.Ostatni_pohledavka, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany, TypDokladu.Objednavka_vydana))
                sb.AppendLine(this.getDefinition("paymentType", formaUhrady));
            sb.AppendLine(this.getDefinitionEmpty("note", poznamka, -1, true));
            if (this.typDokladu != TypDokladu.Inventurni_seznam)
                sb.AppendLine(this.getDefinitionEmpty("intNote", this.interniPoznamka, -1, true));
            // The numbering series and the requested number are written through separate calls.
            // Each one writes nothing when it has no value.
            sb.AppendLine(this.getDefinition("number", ciselnaRada));
            sb.AppendLine(this.getDefinition("number", "numberRequested", cisloDokladu));
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Vydejka, TypDokladu.Objednavka_prijata, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(this.getDefinition("carrier", dopravce));
            }
            if (this.isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Prodejka, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_zavazek, TypDokladu.Ostatni_pohledavka, TypDokladu.Interni_doklad, TypDokladu.Prijmovy_PD, TypDokladu.Vydajovy_PD, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                // The posting is written with emptyIDS, so an empty posting still appears.
                sb.AppendLine(this.getDefinition("accounting", predkontace, true));
                if (typDokladu != TypDokladu.Prodejka) { //cleneni dph pryc pri prodejce
                    sb.AppendLine(this.getDefinition("classificationVAT", cleneniDPH));
                    sb.AppendLine(this.getDefinition("classificationKVDPH", cleneniKVDPH));
                }
            }
            if (this.isIN(this.typDokladu, TypDokladu.Objednavka_prijata, TypDokladu.Faktura_vydana, TypDokladu.Vydejka, TypDokladu.Prodejka, TypDokladu.Nabidka, TypDokladu.Proforma_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(this.getDefinition("priceLevel", prodejniCena));
            }
            if (this.oznacitDoklad.HasValue) sb.AppendLine(this.getDefinition("markRecord", this.oznacitDoklad.Value));
            if ((!string.IsNullOrEmpty(MOSS) && isIN(typDokladu, TypDokladu.Objednavka_prijata, TypDokladu.Nabidka, TypDokladu.Faktura_vydana, TypDokladu.Dobropis_vydany, TypDokladu.ODD_vydany, TypDokladu.Proforma_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Vydejka, TypDokladu.Poptavka))) {
                sb.AppendLine(this.getDefinition("MOSS", "ids", MOSS));
                if (isIN(typDokladu, TypDokladu.Dobropis_vydany, TypDokladu.ODD_vydany, TypDokladu.Vrubopis_vydany)) {
                    // When no original taxable date is set, today's date is written.
                    if (this.MOSSpuvodniDUZP == DateTime.MinValue) sb.AppendLine(this.getDefinition("dateTaxOriginalDocumentMOSS", DateTime.Today));
                    else sb.AppendLine(this.getDefinition("dateTaxOriginalDocumentMOSS", MOSSpuvodniDUZP));
                }
                if (MOSSdukaz != null && MOSSdukaz.Count > 0) {
                    sb.AppendLine("<" + prefix + "evidentiaryResourcesMOSS>");
                    foreach (String s in MOSSdukaz) {
                        sb.AppendLine("<typ:ids>" + s + "</typ:ids>");
                    }
                    sb.AppendLine("</" + prefix + "evidentiaryResourcesMOSS>");
                }
            }
            // Production documents and inventory lists get no header parameters.
            if (this.volitelneParametry.Count > 0 && !(Tools.isIN(typDokladu, TypDokladu.Vyroba, TypDokladu.Inventurni_seznam))) {
                sb.AppendLine("<" + prefix + "parameters>");
                foreach (VolitelnyParametr p in this.volitelneParametry) {
                    // List-bound parameters write their value and their list. ids wrappers that
                    // are already in the stored values are removed first, so the stored values end
                    // up without tags.
                    if (p.nazev.StartsWith("RefVPr")) {
                        sb.Append("<typ:parameter><typ:name>" + p.nazev + "</typ:name><typ:" + p.typ + ">");
                        if (p.hodnotaJeIds) {
                            p.hodnota = p.hodnota.Replace("<typ:ids>", string.Empty);
                            p.hodnota = p.hodnota.Replace("</typ:ids>", string.Empty);
                            sb.Append("<typ:ids>" + escape(p.hodnota) + "</typ:ids>");
                        } else sb.Append("<typ:id>" + p.hodnota + "</typ:id>");
                        sb.Append("</typ:" + p.typ + "><typ:list>");
                        if (p.idSeznamuJeIds) {
                            p.idSeznamu = p.idSeznamu.Replace("<typ:ids>", string.Empty);
                            p.idSeznamu = p.idSeznamu.Replace("</typ:ids>", string.Empty);
                            sb.Append("<typ:ids>" + escape(p.idSeznamu) + "</typ:ids>");
                        } else sb.Append("<typ:id>" + p.idSeznamu + "</typ:id>");
                        sb.AppendLine("</typ:list></typ:parameter>");
                    } else {
                        sb.AppendLine("<typ:parameter><typ:name>" + p.nazev + "</typ:name><typ:" + p.typ + ">" + escape(p.hodnota) + "</typ:" + p.typ + "></typ:parameter>");
                    }
                }
                sb.AppendLine("</" + prefix + "parameters>");
            }
            // Labels with neither an id nor a code are left out. Inventory lists and transfers get
            // no labels.
            if (this.stitky.Count > 0 && !(this.typDokladu.IsInSetOfValues(TypDokladu.Inventurni_seznam, TypDokladu.Prevodka))) {
                sb.AppendLine("<" + prefix + "labels>");
                foreach (Stitek s in this.stitky)
                    if (s.ID > 0 || s.IDS.ToStringDef("") != "") {
                        sb.AppendLine("<typ:label>");
                        if (s.ID > 0) sb.AppendLine("<typ:id>" + s.ID.ToString() + "</typ:id>");
                        else sb.AppendLine("<typ:ids>" + s.IDS + "</typ:ids>");
                        sb.AppendLine("</typ:label>");
                    }
                sb.AppendLine("</" + prefix + "labels>");
            }
            sb.AppendLine("</" + full + "Header>");
            return sb.ToString();
        }

        private string getItems() {
            if (polozky == null && zalohy == null) return string.Empty;

            List<PolozkaDokladu> newPolozky = new List<PolozkaDokladu>();
            foreach (PolozkaDokladu p in polozky) {
                // In stock documents, a line with a serial number of type Vyrobni_cislo and a
                // quantity other than −1, 0 or 1 is split into lines of ±1. Example: 3 gives three
                // lines of 1.
                if ((p.typEvCisla == TypEvidencnihoCisla.Vyrobni_cislo && p.mnozstvi != -1 && p.mnozstvi != 1 && p.mnozstvi != 0) && (JeSkladovy)) {
                    for (int j = 0; j < Math.Abs(p.mnozstvi); j++) {
                        PolozkaDokladu pd = (PolozkaDokladu)p.Clone();
                        pd.mnozstvi = p.mnozstvi / Math.Abs(p.mnozstvi);
                        newPolozky.Add(pd);
                    }
                } else newPolozky.Add(p);
            }
            // The split list replaces polozky for good, so a later export sees lines that are
            // already split.
            polozky = newPolozky;

            StringBuilder sb = new StringBuilder();
            // For cash vouchers with settled documents, only liquidation items are written; lines
            // and advances are left out.
            if ((hrazeny != null || hrazeneDokladyDPH != null) && isIN(typDokladu, TypDokladu.Prijmovy_PD, TypDokladu.Vydajovy_PD)) { //úhrady dokladů
                sb.AppendLine(getUhrady());
                return sb.ToString();
            } else if (polozky.Count + (zalohy?.Count ?? 0) == 0) return string.Empty;
            else {
                sb.AppendLine("<" + full + "Detail>");
                foreach (PolozkaDokladu p in polozky) {
                    sb.AppendLine(getItem(p));
                }
                sb.AppendLine(this.getZalohy());
                sb.AppendLine("</" + full + "Detail>");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Applies a document rounding code to an amount. Example: math2half turns 12.3 into 12.5
        /// and 12.2 into 12.0. math5cent turns 12.34 into 12.35. Unknown codes return the amount
        /// unchanged.
        /// </summary>
        private double zaokrouhlitCastku(double castka, string typZaokrouhleni) {
            switch (typZaokrouhleni) {
                case "none": return castka;
                case "math2one":
                    return Math.Round(castka, MidpointRounding.AwayFromZero);
                case "math2half":
                    return Math.Round(castka / 5, 1, MidpointRounding.AwayFromZero) * 5;
                case "math2tenth":
                    return Math.Round(castka, 2, MidpointRounding.AwayFromZero);
                case "up2one":
                    return Math.Ceiling(castka);
                case "up2half":
                    return Math.Ceiling(castka / 0.5) * 0.5;
                case "up2tenth":
                    return Math.Ceiling(castka * 100) / 100;
                case "down2one":
                    return Math.Floor(castka);
                case "down2half":
                    return Math.Floor(castka / 0.5) * 0.5;
                case "down2tenth":
                    return Math.Floor(castka * 100) / 100;
                case "math5cent":
                    return Math.Round(Math.Round(castka * 20, 0, MidpointRounding.AwayFromZero) / 20, 2, MidpointRounding.AwayFromZero);
            }
            return castka;
        }

        private string getZalohy() {
            // Advances are written only on issued and received invoices.
            if (zalohy == null || zalohy.Count == 0 || !isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Faktura_prijata)) return string.Empty;
            double celkem = 0;
            if (uplatnitZalohyDoVyseFaktury) {
                // The cap is the items' total including VAT, rounded like the document.
                celkem = polozky.Where(x => x.cena != null).Sum(x => x.cena.vyslednaCenaSDPH * x.mnozstvi);
                if (!string.IsNullOrWhiteSpace(zaokrouhleniDokladu)) celkem = zaokrouhlitCastku(celkem, zaokrouhleniDokladu);
            }
            StringBuilder sb = new StringBuilder();
            foreach (Zaloha z in zalohy) {
                // Advances with a zero base are skipped even if they carry VAT.
                if (z.castkaZaklad == 0) continue;
                // Stored amounts are negative, so they are made positive for the capping.
                double potrebaCastka = -z.castkaZaklad;
                double potrebaDPH = -z.castkaDPH;
                if (uplatnitZalohyDoVyseFaktury) {
                    if (celkem == 0) continue; // už nezbývá nic z položek na nastavování
                    if (celkem < potrebaCastka + potrebaDPH) { // základ i daň se krátí stejným poměrem
                        // Base and VAT are cut by the same ratio. Example: 600 left against 800 +
                        // 168 gives 0.6198, which makes 495.87 and 104.13.
                        double pomer = (celkem / (potrebaCastka + potrebaDPH)); // vypočítám se jaký vyžaduji podíl ze 100%
                        potrebaCastka = Math.Round(potrebaCastka * pomer, 2, MidpointRounding.AwayFromZero);
                        potrebaDPH = Math.Round(potrebaDPH * pomer, 2, MidpointRounding.AwayFromZero);
                    }
                    // What is left shrinks by each advance deducted. Once it reaches exactly 0,
                    // further advances are skipped.
                    celkem -= potrebaCastka + potrebaDPH;
                }
                // Back to negative for output, because an advance reduces the invoice.
                potrebaCastka = -potrebaCastka;
                potrebaDPH = -potrebaDPH;
                // The note is built from the advance number, the tax document number and the
                // payment date, and is cut to 90 characters when written.
                string poznamka = "č. " + z.cisloZalohovky;
                if (!string.IsNullOrWhiteSpace(z.cisloDD)) poznamka += ", daň. dokl. " + z.cisloDD;
                if (z.datumUhrady.HasValue) poznamka += " (platba přijata " + z.datumUhrady.Value.ToString("dd.MM.yyyy") + ")";
                sb.Append("<inv:invoiceAdvancePaymentItem>");
                if (z.zdrojovyDoklad != null && (z.zdrojovyDoklad.ID > 0 || Tools.valS(z.zdrojovyDoklad.IDS))) {
                    sb.Append("<inv:sourceDocument>");
                    if (z.zdrojovyDoklad.ID > 0)
                        sb.Append("<typ:id>" + z.zdrojovyDoklad.ID.ToString() + "</typ:id>");
                    else
                        sb.Append("<typ:number>" + z.zdrojovyDoklad.IDS + "</typ:number>");
                    sb.Append("</inv:sourceDocument>");
                }
                sb.AppendLine(getDefinition("centre", z.stredisko));
                sb.AppendLine(getDefinition("activity", z.cinnost));
                sb.AppendLine(getDefinition("contract", z.zakazka));
                if (isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Prodejka, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_zavazek, TypDokladu.Ostatni_pohledavka, TypDokladu.Interni_doklad, TypDokladu.Prijmovy_PD, TypDokladu.Vydajovy_PD, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                    sb.AppendLine(getDefinition("accounting", z.predkontace, true));
                    if (this.typDokladu != TypDokladu.Prodejka) sb.AppendLine(getDefinition("classificationVAT", z.cleneniDPH));
                }
                if ((!string.IsNullOrEmpty(MOSS) && isIN(typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Dobropis_vydany, TypDokladu.ODD_vydany))) {
                    sb.AppendLine(getDefinition("typeServiceMOSS", "ids", "OS"));
                }
                // Every advance line has quantity 1, with the full amount as the unit price.
                sb.Append("<inv:quantity>1.0</inv:quantity>"); //musí být vždy 1
                sb.Append("<inv:payVAT>" + z.sDPH.ToPohodaXML() + "</inv:payVAT>");
                sb.Append("<inv:rateVAT>" + this.sazbyDPHproXML[(int)z.sazbaDPH] + "</inv:rateVAT>");
                // Only historic rates (codes above 100) carry an explicit percentage.
                if ((int)z.sazbaDPH > 100) sb.Append("<inv:percentVAT>" + z.procentaDPH.ToPohodaXML("F4") + "</inv:percentVAT>");
                if (z.ciziMena == null || (z.ciziMena.ID < 0 && !Tools.valS(z.ciziMena.IDS))) sb.Append("<inv:homeCurrency>");
                else sb.Append("<inv:foreignCurrency>");
                // The unit price includes VAT when the advance is marked as priced with VAT.
                sb.Append("<typ:unitPrice>" + ((z.sDPH) ? (potrebaCastka + potrebaDPH) : potrebaCastka).ToPohodaXML("F4") + "</typ:unitPrice>");
                sb.Append("<typ:price>" + potrebaCastka.ToPohodaXML("F4") + "</typ:price>");
                sb.Append("<typ:priceVAT>" + potrebaDPH.ToPohodaXML("F4") + "</typ:priceVAT>");
                sb.Append("<typ:priceSum>" + (potrebaCastka + potrebaDPH).ToPohodaXML("F4") + "</typ:priceSum>");
                // The rate difference is written only when the flag is set, a rate is known (not
                // NaN) and the advance is in a foreign currency.
                if (UplatnitZalohovkyDleDataUhrady && !double.IsNaN(z.kurzCiziMeny) && z.ciziMena != null && (z.ciziMena.ID > 0 || Tools.valS(z.ciziMena.IDS)) ) {
                    sb.Append("<typ:rateExcRateDiff>" + z.kurzCiziMeny.ToPohodaXML("F4") + "</typ:rateExcRateDiff>");
                    sb.Append("<typ:amountExcRateDiff>" + z.kurzMnozstvi.ToString() + "</typ:amountExcRateDiff>");
                }
                if (z.ciziMena == null || (z.ciziMena.ID < 0 && !Tools.valS(z.ciziMena.IDS))) sb.Append("</inv:homeCurrency>");
                else sb.Append("</inv:foreignCurrency>");
                sb.Append(getDefinition("note", poznamka.ToMaxLength(90)));
                sb.Append("</inv:invoiceAdvancePaymentItem>");
            }
            return sb.ToString();
        }

        #region Uhrady
        /// <summary>
        /// A single settled document becomes one zero-VAT line that carries its whole amount.
        /// </summary>
        private string getUhrada(HrazenyDoklad hrazeny) {
            HrazenyDokladDPH hr = new HrazenyDokladDPH();
            hr.typDokladu = hrazeny.typDokladu;
            hr.variabilniSymbol = hrazeny.variabilniSymbol;
            hr.idDokladu = hrazeny.idDokladu;
            hr.cisloDokladu = hrazeny.cisloDokladu;
            PolozkaHrazenehoDokladu ph = new PolozkaHrazenehoDokladu();
            ph.sazbaDPH = SazbaDPH.Nulova;
            ph.zaklad = hrazeny.castka;
            ph.dan = 0;
            hr.polozky.Add(ph);
            return getUhradaDPH(hr);
        }

        private string getUhradaDPH(HrazenyDokladDPH hrazenyDPH) {
            StringBuilder sb = new StringBuilder();
            string zdroj = "";
            string textUhrady = "";
            // Only invoice-type documents are supported. Any other type produces nothing.
            switch (hrazenyDPH.typDokladu) {
                case TypHrazenehoDokladu.Faktura_vydana: zdroj = "issuedInvoice"; textUhrady = "faktury vydané"; break;
                case TypHrazenehoDokladu.Faktura_prijata: zdroj = "receivedInvoice"; textUhrady = "faktury přijaté"; break;
                case TypHrazenehoDokladu.Zalohovka_vydana: zdroj = "issuedAdvanceInvoice"; textUhrady = "zálohové faktury vydané"; break;
                case TypHrazenehoDokladu.Zalohovka_prijata: zdroj = "receivedAdvanceInvoice"; textUhrady = "zálohové faktury přijaté"; break;
                case TypHrazenehoDokladu.Proforma_vydana: zdroj = "issuedProformaInvoice"; textUhrady = "proforma faktury vydané"; break;
                case TypHrazenehoDokladu.Proforma_prijata: zdroj = "receivedProformaInvoice"; textUhrady = "proforma faktury přijaté"; break;
                case TypHrazenehoDokladu.Ostatni_pohledavka: zdroj = "receivable"; textUhrady = "ostatní pohledávky"; break;
                case TypHrazenehoDokladu.Ostatni_zavazek: zdroj = "commitment"; textUhrady = "ostatního závazku"; break;
                default: return string.Empty;
            }
            sb.AppendLine("<" + full + "LiquidationItem>");
            sb.AppendLine("<vch:settingsLiquidation>");
            sb.AppendLine("<vch:sourceAgenda>" + zdroj + "</vch:sourceAgenda>");
            sb.AppendLine("<vch:sourceDocument>");
            // The settled document is referenced by id when one is known, otherwise by its number.
            if (hrazenyDPH.idDokladu > 0) sb.AppendLine("<typ:id>" + hrazenyDPH.idDokladu.ToString() + "</typ:id>");
            else sb.AppendLine("<typ:number>" + hrazenyDPH.cisloDokladu + "</typ:number>");
            sb.AppendLine("</vch:sourceDocument>");
            sb.AppendLine("</vch:settingsLiquidation>");
            textUhrady = "Úhrada " + textUhrady + " č. " + hrazenyDPH.cisloDokladu;
            foreach (PolozkaHrazenehoDokladu p in hrazenyDPH.polozky) {
                sb.AppendLine("<vch:liquidationItem>");
                sb.AppendLine("<vch:text>" + escape(textUhrady, 0) + "</vch:text>");
                sb.AppendLine("<vch:quantity>1</vch:quantity>");
                sb.AppendLine("<vch:payVAT>false</vch:payVAT>");
                sb.AppendLine("<vch:rateVAT>" + this.sazbyDPHproXML[(int)p.sazbaDPH] + "</vch:rateVAT>");
                // Whether amounts are home or foreign currency follows this voucher's ciziMena id.
                // All amounts use 4 decimals, and VAT is never included in the unit price.
                if (ciziMena == null || ciziMena.ID == -1) sb.AppendLine("<vch:homeCurrency><typ:unitPrice>" + p.zaklad.ToPohodaXML("F4") + "</typ:unitPrice><typ:price>" + p.zaklad.ToPohodaXML("F4") + "</typ:price><typ:priceVAT>" + p.dan.ToPohodaXML("F4") + "</typ:priceVAT><typ:priceSum>" + (p.dan + p.zaklad).ToPohodaXML("F4") + "</typ:priceSum></vch:homeCurrency>");
                else sb.AppendLine("<vch:foreignCurrency><typ:unitPrice>" + p.zaklad.ToPohodaXML("F4") + "</typ:unitPrice><typ:price>" + p.zaklad.ToPohodaXML("F4") + "</typ:price><typ:priceVAT>" + p.dan.ToPohodaXML("F4") + "</typ:priceVAT><typ:priceSum>" + (p.dan + p.zaklad).ToPohodaXML("F4") + "</typ:priceSum></vch:foreignCurrency>");
                sb.AppendLine("</vch:liquidationItem>");
            }
            sb.AppendLine("</" + full + "LiquidationItem>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes the single settled document first, then every document split by VAT rate.
        /// </summary>
        private string getUhrady() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<" + full + "Detail>");
            if (hrazeny != null) sb.AppendLine(getUhrada(hrazeny));
            if (hrazeneDokladyDPH != null) {
                foreach (HrazenyDokladDPH h in hrazeneDokladyDPH) {
                    sb.AppendLine(getUhradaDPH(h));
                }
            }
            sb.AppendLine("</" + full + "Detail>");
            return sb.ToString();
        }
        #endregion

        internal string getItem(PolozkaDokladu p) {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<" + full + "Item>");
            // A zero coefficient is changed to 1 on the line itself, so the line keeps 1 after the
            // export.
            if (p.MJkoef == 0) p.MJkoef = 1; // nulový koeficient MJ se bere jako 1
            // Production, transfers and inventory lists get base quantities without a unit.
            // Example: 2 × 12 = 24. Other types get the line quantity and unit.
            if (Tools.isIN(typDokladu, TypDokladu.Vyroba, TypDokladu.Prevodka, TypDokladu.Inventurni_seznam)) { //pro výrobu a převodku se posílá pouze base množství, jinak množství v MJ
                sb.AppendLine(getDefinition("quantity", p.mnozstvi * p.MJkoef));
            } else {
                sb.AppendLine(getDefinition("quantity", p.mnozstvi));
                sb.AppendLine(getDefinition("unit", p.jednotka));
            }
            if (!Tools.isIN(typDokladu, TypDokladu.Vyroba, TypDokladu.Prevodka, TypDokladu.Inventurni_seznam)) { //zde není povinné nastavovat
                sb.AppendLine(getDefinition("centre", p.stredisko));
                sb.AppendLine(getDefinition("activity", p.cinnost));
                sb.AppendLine(getDefinition("contract", p.zakazka));
            }
            if (isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Prodejka, TypDokladu.Faktura_prijata, TypDokladu.Zalohovka_prijata, TypDokladu.Proforma_prijata, TypDokladu.ODD_prijaty, TypDokladu.Dobropis_prijaty, TypDokladu.Vrubopis_prijaty, TypDokladu.Ostatni_zavazek, TypDokladu.Ostatni_pohledavka, TypDokladu.Interni_doklad, TypDokladu.Prijmovy_PD, TypDokladu.Vydajovy_PD, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                sb.AppendLine(getDefinition("accounting", p.predkontace, true));
                if (typDokladu != TypDokladu.Prodejka) { //cleneni dph pryc pri prodejce
                    sb.AppendLine(getDefinition("classificationVAT", p.cleneniDPH));
                    sb.AppendLine(getDefinition("classificationKVDPH", p.cleneniKVDPH));
                }
            }
            if (isIN(this.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Ostatni_pohledavka, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) {
                if (p.PDP != null) sb.AppendLine(getDefinition("PDP", (bool)p.PDP));
                // The PDP code is cut to 4 characters.
                if (!string.IsNullOrWhiteSpace(p.PDPkod)) sb.AppendLine(getDefinition("CodePDP", p.PDPkod.ToMaxLength(4)));
            }
            // Recycling contributions are written only on issued invoice-type documents, sale
            // vouchers and issue slips.
            if (p.RecyklacniPrispevek != null && isIN(typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Proforma_vydana, TypDokladu.ODD_vydany, TypDokladu.Ostatni_pohledavka, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany, TypDokladu.Prodejka, TypDokladu.Vydejka)) {
                sb.AppendLine("<" + prefix + "recyclingContrib>");
                sb.AppendLine("<typ:recyclingContribType>");
                sb.AppendLine(getDefinition(null, p.RecyklacniPrispevek.Typ));
                sb.AppendLine("</typ:recyclingContribType>");
                sb.AppendLine("<typ:recyclingContribText>" + p.RecyklacniPrispevek.Text.ToMaxLength(64) + "</typ:recyclingContribText>");
                sb.AppendLine("<typ:recyclingContribAmount>" + p.RecyklacniPrispevek.Castka.ToPohodaXML("F4") + "</typ:recyclingContribAmount>");
                sb.AppendLine("<typ:recyclingContribUnit>" + p.RecyklacniPrispevek.Jednotka + "</typ:recyclingContribUnit>");
                sb.AppendLine("<typ:coefficientOfRecyclingContrib>" + p.RecyklacniPrispevek.Koeficient.ToPohodaXML("F4") + "</typ:coefficientOfRecyclingContrib>");
                sb.AppendLine("</" + prefix + "recyclingContrib>");
            }
            if (!Tools.isIN(typDokladu, TypDokladu.Interni_doklad, TypDokladu.Inventurni_seznam))
                sb.AppendLine(getDefinitionString("note", p.poznamka, 90));
            if (isIN(typDokladu, TypDokladu.Prijemka, TypDokladu.Vydejka, TypDokladu.Vyroba))
                sb.AppendLine(getDefinition("acc", ucetA));
            // A stock link is written only on non-internal documents, for lines with a stock id or
            // code that are not text lines.
            if (typDokladu != TypDokladu.Interni_doklad && (p.SKzID > -1 || p.SKzIDS != null) && !p.jeTextova) {
                sb.AppendLine("<" + prefix + "stockItem>");
                if (!this.vkladatSvazane) sb.AppendLine("<typ:stockItem insertAttachStock=\"false\">");
                else sb.AppendLine("<typ:stockItem insertAttachStock=\"true\">");
                sb.AppendLine(getDefinition(null, p.SKzID, p.SKzIDS));
                sb.AppendLine("</typ:stockItem>");
                // A warehouse is needed only when the stock item is named by its code instead of
                // its id.
                if (p.SKzID <= 0 && Tools.valS(p.SKzIDS)) {
                    sb.AppendLine("<typ:store>");
                    sb.AppendLine(getDefinition(null, p.sklad));
                    sb.AppendLine("</typ:store>");
                }
                sb.AppendLine(getDefinition(null, "serialNumber", p.vCislo));
                sb.AppendLine("</" + prefix + "stockItem>");
                // An expiry date is written only for lines with a serial number on these issuing
                // and receiving types.
                if (p.vCislo != null && p.vCislo != "" && isIN(typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Vydejka, TypDokladu.ODD_vydany, TypDokladu.Prodejka, TypDokladu.Vyroba, TypDokladu.Prijemka))
                    sb.AppendLine(this.getDefinition("expirationDate", p.expirace));
            }
            if (!Tools.isIN(typDokladu, TypDokladu.Vyroba, TypDokladu.Prevodka)) {
                if (Tools.valS(p.nazev)) sb.AppendLine(getDefinitionString("text", p.nazev, 90));
                if (Tools.valS(p.SKzIDS)) sb.AppendLine(getDefinitionString("code", p.SKzIDS, 90));
            }
            // Links need the switch, a source line id and a loaded source document.
            if (this.vazbyPresPohoduLink && p.PolIDorig > -1 && zdrojovy != null) {
                string source = getSourceAgenda();
                sb.AppendLine("<" + prefix + "link>");
                sb.AppendLine("<typ:sourceAgenda>" + source + "</typ:sourceAgenda>");
                sb.AppendLine(string.Format("<typ:sourceItemId>{0}</typ:sourceItemId>", p.PolIDorig));
                string actual = string.Empty;
                // Received orders turned into issued invoices, issue slips, corrective tax
                // documents, or credit or debit notes use the order-specific settings element.
                // Every other pairing uses the general one.
                if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata && isIN(typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Vydejka, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany))
                    sb.AppendLine("<typ:settingsSourceDocumentOrderItem>"); //je Fa vydaná nebo výdejka nebo ODD nebo DB
                else sb.AppendLine("<typ:settingsSourceDocumentItem>"); //vše ostatní
                if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata) {
                    switch (typDokladu) {
                        case TypDokladu.Faktura_vydana:
                        case TypDokladu.ODD_vydany:
                        case TypDokladu.Dobropis_vydany:
                        case TypDokladu.Vrubopis_vydany:
                            actual = "linkOrderItemToInvoice"; break;
                        case TypDokladu.Vydejka: actual = "linkOrderItemToIssueSlip"; break;
                        case TypDokladu.Prevodka: actual = "linkReceivedOrderItemToTransfer"; break;
                        case TypDokladu.Prodejka: actual = "linkReceivedOrderItemToSaleVoucher"; break;
                    }
                } else if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_vydana) {
                    switch (typDokladu) {
                        case TypDokladu.Prijemka: actual = "linkIssuedOrderToReceiptVoucher"; break;
                    }
                } else if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Faktura_vydana) {
                    switch (typDokladu) {
                        case TypDokladu.Vydejka: actual = "linkIssuedInvoiceToIssueSlip"; break;
                    }
                } else if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Faktura_prijata) {
                    switch (typDokladu) {
                        case TypDokladu.Prijemka: actual = "linkReceivedInvoiceToReceiptVoucher"; break;
                    }
                } else if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Vyrobni_pozadavek) {
                    switch (typDokladu) {
                        case TypDokladu.Vyroba: actual = "linkProductRequirementItemToProduction"; break;
                    }
                } else if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Nabidka_vydana) {
                    switch (typDokladu) {
                        case TypDokladu.Objednavka_prijata: actual = "linkIssueOfferItemToReceivedOrder"; break;
                    }
                }
                // Source and target pairs without a mapped action write no action element, only
                // the empty settings wrapper.
                if (actual != string.Empty) sb.AppendLine($"<typ:{actual}>{((vazbyPresPohoduVyridit != "-1") ? vazbyPresPohoduVyridit : (object)(p.JeKompletni ? 4 : 2))}</typ:{actual}>");
                if (zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata && isIN(typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Vydejka, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany))
                    sb.AppendLine("</typ:settingsSourceDocumentOrderItem>"); //je Fa vydaná nebo výdejka nebo ODD nebo DB
                else sb.AppendLine("</typ:settingsSourceDocumentItem>"); //vše ostatní
                sb.AppendLine("</" + prefix + "link>");
            }
            // The price block needs at least one of the four conditions. Transfers, production
            // documents and inventory lists never get one.
            if ((this.uvadetCeny | p.PolIDorig > 0 | p.cena != null | p.slevaSamostatne != null) && (!this.isIN(this.typDokladu, TypDokladu.Prevodka, TypDokladu.Vyroba, TypDokladu.Inventurni_seznam))) {
                if (p.cena != null) {
                    sb.AppendLine(getDefinition("discountPercentage", p.cena.sleva));
                    // Unknown rate codes leave out rateVAT. Historic codes above 100 also write
                    // their percentage.
                    if (this.sazbyDPHproXML.ContainsKey(p.cena.sazbaDPH))
                        sb.AppendLine(getDefinition("rateVAT", this.sazbyDPHproXML[p.cena.sazbaDPH]));
                    if (p.cena.sazbaDPH > 100) sb.AppendLine(getDefinition("percentVAT", p.cena.procentaDPH));
                    sb.AppendLine(getDefinition("payVAT", p.cena.sDPH));
                    // The currency block is left out only when there is no unit price and no
                    // total.
                    if (!(double.IsNaN(p.cena.jednotkovaCena) && p.cena.celkemCenaBezDPH == null && p.cena.celkemDPH == null && p.cena.celkemCena == null)) {
                        if (this.ciziMena != null && (this.ciziMena.ID > -1 || !string.IsNullOrWhiteSpace(this.ciziMena.IDS))) sb.AppendLine("<" + prefix + "foreignCurrency>");
                        //pokud cizi měna - foregnCurrency
                        else sb.AppendLine("<" + prefix + "homeCurrency>");
                        //pokud ne tuzemská měna - homeCurrency
                        if (!double.IsNaN(p.cena.jednotkovaCena)) sb.AppendLine("<typ:unitPrice>" + escape(p.cena.jednotkovaCena, 4) + "</typ:unitPrice>");
                        if (p.cena.celkemCenaBezDPH != null) sb.AppendLine("<typ:price>" + escape(p.cena.celkemCenaBezDPH, 2) + "</typ:price>");
                        if (p.cena.celkemDPH != null) sb.AppendLine("<typ:priceVAT>" + escape(p.cena.celkemDPH, 2) + "</typ:priceVAT>");
                        if (p.cena.celkemCena != null) sb.AppendLine("<typ:priceSum>" + escape(p.cena.celkemCena, 2) + "</typ:priceSum>");
                        if (this.ciziMena != null && (this.ciziMena.ID > -1 || !string.IsNullOrWhiteSpace(this.ciziMena.IDS))) sb.AppendLine("</" + prefix + "foreignCurrency>");
                        //pokud cizi měna - foregnCurrency
                        else sb.AppendLine("</" + prefix + "homeCurrency>");
                        //pokud ne tuzemská měna - homeCurrency
                    }
                } else if (p.slevaSamostatne != null) {
                    // Without a price object, only the separate discount percentage is written.
                    sb.AppendLine(getDefinition("discountPercentage", (double)p.slevaSamostatne));
                }
            }
            if (!string.IsNullOrEmpty(this.MOSS) && this.isIN(this.typDokladu, TypDokladu.Objednavka_prijata, TypDokladu.Nabidka, TypDokladu.Faktura_vydana, TypDokladu.Dobropis_vydany, TypDokladu.ODD_vydany, TypDokladu.Proforma_vydana, TypDokladu.Zalohovka_vydana, TypDokladu.Vydejka, TypDokladu.Poptavka)) {
                // Lines without their own MOSS kind use "OS".
                if (string.IsNullOrEmpty(p.MOSSDruh))
                    sb.AppendLine(this.getDefinition("typeServiceMOSS", "ids", "OS"));
                else sb.AppendLine(this.getDefinition("typeServiceMOSS", "ids", p.MOSSDruh));
            }
            // Component lists are written only for production documents and production
            // requirements.
            if (p.polozkyVyrobku != null && p.polozkyVyrobku.Count > 0 && isIN(typDokladu, TypDokladu.Vyroba, TypDokladu.Vyrobni_pozadavek)) {
                sb.AppendLine("<" + prefix + "productionList>");
                foreach (PolozkaVyrobku pv in p.polozkyVyrobku) {
                    sb.AppendLine("<" + prefix + "productionListItem>");
                    sb.AppendLine("<" + prefix + "stockItem>");
                    sb.AppendLine("<typ:stockItem>");
                    sb.AppendLine(getDefinition(null, pv.SKzID, pv.SKzIDS));
                    sb.AppendLine("</typ:stockItem>");
                    sb.AppendLine(getDefinition(null, "serialNumber", pv.VCislo));
                    sb.AppendLine("</" + prefix + "stockItem>");
                    sb.AppendLine(getDefinition("quantity", pv.Mnozstvi));
                    sb.AppendLine(getDefinition("unit", pv.MJ));
                    sb.AppendLine(getDefinition("expirationDate", pv.Expirace));
                    sb.AppendLine("</" + prefix + "productionListItem>");
                }
                sb.AppendLine("</" + prefix + "productionList>");
            }
            // Item parameters are written when the line has any, or when a user-name or quantity
            // parameter name is set, except on inventory lists and production documents.
            if (!Tools.isIN(typDokladu, TypDokladu.Inventurni_seznam, TypDokladu.Vyroba) && (p.volitelneParametry.Count > 0 || Tools.valS(this.poleProJmenoUzivateleUPolozek) || Tools.valS(this.poleProMnozstviUPolozek))) {
                sb.AppendLine("<" + prefix + "parameters>");
                foreach (VolitelnyParametr par in p.volitelneParametry) {
                    if (par.nazev.StartsWith("RefVPr")) {
                        sb.Append("<typ:parameter><typ:name>" + par.nazev + "</typ:name><typ:" + par.typ + ">");
                        if (par.hodnotaJeIds) {
                            par.hodnota = par.hodnota.Replace("<typ:ids>", string.Empty);
                            par.hodnota = par.hodnota.Replace("</typ:ids>", string.Empty);
                            sb.Append("<typ:ids>" + escape(par.hodnota) + "</typ:ids>");
                        } else sb.Append("<typ:id>" + par.hodnota + "</typ:id>");
                        sb.Append("</typ:" + par.typ + "><typ:list>");
                        if (par.idSeznamuJeIds) {
                            par.idSeznamu = par.idSeznamu.Replace("<typ:ids>", string.Empty);
                            par.idSeznamu = par.idSeznamu.Replace("</typ:ids>", string.Empty);
                            sb.Append("<typ:ids>" + escape(par.idSeznamu) + "</typ:ids>");
                        } else sb.Append("<typ:id>" + par.idSeznamu + "</typ:id>");
                        sb.AppendLine("</typ:list></typ:parameter>");
                    } else {
                        sb.AppendLine("<typ:parameter><typ:name>" + par.nazev + "</typ:name><typ:" + par.typ + ">" + escape(par.hodnota) + "</typ:" + par.typ + "></typ:parameter>");
                    }
                }
                if (Tools.valS(poleProJmenoUzivateleUPolozek) && p.vlozil != null) {
                    sb.AppendLine("<typ:parameter><typ:name>" + poleProJmenoUzivateleUPolozek + "</typ:name><typ:textValue>" + escape(p.vlozil.celeJmeno) + "</typ:textValue></typ:parameter>");
                }
                if (Tools.valS(poleProMnozstviUPolozek)) {
                    // The quantity is formatted with the current culture and any decimal comma
                    // becomes a dot.
                    sb.AppendLine("<typ:parameter><typ:name>" + poleProMnozstviUPolozek + "</typ:name><typ:numberValue>" + escape(p.mnozstvi.ToString().Replace(',','.')) + "</typ:numberValue></typ:parameter>");
                }
                sb.AppendLine("</" + prefix + "parameters>");
            }

            sb.AppendLine("</" + full + "Item>");
            return sb.ToString();
        }

        internal string getPrintFooter() {
            // With no print entries, no print element is written.
            if (tisk == null || tisk.Count == 0) return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<" + prefix + "print>");
            foreach (TiskInfo t in tisk) {
                // Entries with a negative report id, or with neither a printer nor a PDF path, are
                // skipped.
                if (t.idSestavy < 0) continue;
                if (!Tools.valS(t.nazevTiskarny) && string.IsNullOrWhiteSpace(t.cestaPDF)) continue;
                sb.AppendLine("<prn:printerSettings>");
                sb.AppendLine("<prn:report><prn:id>" + t.idSestavy.ToString() + "</prn:id></prn:report>");
                // A PDF path takes priority over a printer and always prints one copy. A printer
                // uses the entry's copy count.
                if (!string.IsNullOrWhiteSpace(t.cestaPDF)) {
                    sb.AppendLine("<prn:pdf>");
                    sb.AppendLine("<prn:fileName>" + t.cestaPDF + "</prn:fileName>");
                    sb.AppendLine("</prn:pdf>");
                    sb.AppendLine("<prn:parameters><prn:copy>1</prn:copy><prn:datePrint>" + System.DateTime.Now.ToString("yyyy-MM-dd") + "</prn:datePrint></prn:parameters>");
                } else {
                    sb.AppendLine("<prn:printer>" + PohodaDB.opravPresmerovanouTiskarnu(t.nazevTiskarny) + "</prn:printer>");
                    sb.AppendLine("<prn:parameters>");
                    sb.AppendLine("<prn:copy>" + t.pocetKopii.ToString() + "</prn:copy>");
                    sb.AppendLine("<prn:datePrint>" + System.DateTime.Now.ToString("yyyy-MM-dd") + "</prn:datePrint>");
                    sb.AppendLine("</prn:parameters>");
                }
                sb.AppendLine("</prn:printerSettings>");
            }
            sb.AppendLine("</" + prefix + "print>");
            return sb.ToString();
        }

        internal string getEET() {
            // EET is written only when a status or EET data is set, and only for sale vouchers,
            // issued invoice-type documents and receipt cash vouchers.
            if ((eetInfo == null) && (statusEET == null)) return string.Empty;
            if (!isIN(typDokladu, TypDokladu.Prodejka, TypDokladu.Faktura_vydana, TypDokladu.Prijmovy_PD, TypDokladu.ODD_vydany, TypDokladu.Dobropis_vydany, TypDokladu.Vrubopis_vydany)) return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append("<" + prefix + "EET>");
            if (statusEET == StavEET.Externe) sb.Append("<typ:stateEET>externally</typ:stateEET>");
            else if (statusEET == StavEET.K_odeslani) sb.Append("<typ:stateEET>forSending</typ:stateEET>");
            else if (statusEET == StavEET.Neodesilat) sb.Append("<typ:stateEET>notSend</typ:stateEET>");
            else if (statusEET == StavEET.Nevstupuje) sb.Append("<typ:stateEET>notEnter</typ:stateEET>");
            else sb.Append("<typ:stateEET>notSend</typ:stateEET>");
            // Details are written only when both BKP and PKP are present.
            if (eetInfo != null && Tools.valS(eetInfo.BKP) && Tools.valS(eetInfo.PKP)) {
                sb.Append("<typ:detailEET>");
                sb.Append("<typ:numberOfDocument>" + eetInfo.cisloDokladu.ToXML(0) + "</typ:numberOfDocument>");
                sb.Append(" <typ:dateOfSale>" + eetInfo.dateOfSale.ToString("yyyy-MM-dd'T'HH:mm:sszzz") + "</typ:dateOfSale>");
                sb.Append(" <typ:dateOfSend>" + eetInfo.dateOfSend.ToString("yyyy-MM-dd'T'HH:mm:sszzz") + "</typ:dateOfSend>");
                sb.Append(" <typ:dateOfAcceptance>" + eetInfo.dateOfAcceptance.ToString("yyyy-MM-dd'T'HH:mm:sszzz") + "</typ:dateOfAcceptance>");
                // The total price is the sum of all taxable bases and VAT amounts.
                sb.Append("<typ:price>" + (eetInfo.Z0 + eetInfo.Z1 + eetInfo.D1 + eetInfo.Z2 + eetInfo.D2 + eetInfo.Z3 + eetInfo.D3).ToPohodaXML("F4") + "</typ:price>");
                if (Tools.valS(eetInfo.BKP)) sb.Append("<typ:BKP>" + eetInfo.BKP.ToXML(0) + "</typ:BKP>");
                if (Tools.valS(eetInfo.PKP)) sb.Append("<typ:PKP>" + eetInfo.PKP.ToXML(0) + "</typ:PKP>");
                if (Tools.valS(eetInfo.FIK)) sb.Append("<typ:FIK>" + eetInfo.FIK.ToXML(0) + "</typ:FIK>");
                sb.Append("<typ:priceExempt>" + eetInfo.Z0.ToPohodaXML("F4") + "</typ:priceExempt>");
                sb.Append("<typ:priceBasic>" + eetInfo.Z2.ToPohodaXML("F4") + "</typ:priceBasic>");
                sb.Append("<typ:VATBasic>" + eetInfo.D2.ToPohodaXML("F4") + "</typ:VATBasic>");
                sb.Append("<typ:priceReduced>" + eetInfo.Z1.ToPohodaXML("F4") + "</typ:priceReduced>");
                sb.Append("<typ:VATReduced>" + eetInfo.D1.ToPohodaXML("F4") + "</typ:VATReduced>");
                sb.Append("<typ:priceSecondReduced>" + eetInfo.Z3.ToPohodaXML("F4") + "</typ:priceSecondReduced>");
                sb.Append("<typ:VATSecondReduced>" + eetInfo.D3.ToPohodaXML("F4") + "</typ:VATSecondReduced>");
                sb.Append("<typ:establishment>" + eetInfo.provozovna.ToXML(0) + "</typ:establishment>");
                sb.Append("<typ:cashDevice>" + eetInfo.pokladna.ToXML(0) + "</typ:cashDevice>");
                sb.Append("<typ:mode>" + ((eetInfo.rezimEET == EETSupport.EETRezimTrzby.Zjednoduseny) ? "simplifield" : "current") + "</typ:mode>");
                sb.Append("<typ:VATIdOfPayer>" + eetInfo.DICpoplatnika.ToXML(0) + "</typ:VATIdOfPayer>");
                if (Tools.valS(eetInfo.DICpoverujiciho)) sb.Append("<typ:VATIdOfAuthPayer>" + eetInfo.DICpoverujiciho + "</typ:VATIdOfAuthPayer>");
                sb.Append("</typ:detailEET>");
            }
            sb.Append("</" + prefix + "EET>");
            return sb.ToString();
        }

        internal string getSourceAgenda() {
            // Maps the source type to a link source agenda. getItem calls this only after it has
            // checked that zdrojovy is set.
            switch (zdrojovy.typDokladu) {
                case TypZdrojovehoDokladu.Objednavka_prijata: return "receivedOrder";
                case TypZdrojovehoDokladu.Objednavka_vydana: return "issuedOrder";
                case TypZdrojovehoDokladu.Faktura_vydana: return "issuedInvoice";
                case TypZdrojovehoDokladu.Faktura_prijata: return "receivedInvoice";
                case TypZdrojovehoDokladu.Vyrobni_pozadavek: return "productRequirements";
                case TypZdrojovehoDokladu.Nabidka_vydana: return "issuedOffer";
            }
            return string.Empty;
        }

        internal string getDocFooter() {
            StringBuilder sb = new StringBuilder();
            // Cancelling and corrective documents get no summary and no EET, only the print
            // settings and closing tags.
            if (this.stornoDokladu != null || this.opravaDokladu != null) {
                sb.AppendLine(this.getPrintFooter());
                sb.AppendLine("</" + full + ">");
                sb.AppendLine("</dat:dataPackItem>");
                return sb.ToString();
            }
            // Transfers, production documents and inventory lists have no summary.
            if (!isIN(typDokladu, TypDokladu.Prevodka, TypDokladu.Vyroba, TypDokladu.Inventurni_seznam)) {
                sb.AppendLine("<" + full + "Summary>");
                if (!string.IsNullOrWhiteSpace(zaokrouhleniDPH)) sb.AppendLine(getDefinition("roundingVAT", zaokrouhleniDPH));
                if (!string.IsNullOrWhiteSpace(zaokrouhleniDokladu)) sb.AppendLine(this.getDefinition("roundingDocument", zaokrouhleniDokladu));
                if (vypocetDPHzeZaokrouhleni != null) sb.AppendLine(this.getDefinition("calculateVAT", (bool)vypocetDPHzeZaokrouhleni));
                if (ciziMena != null && (ciziMena.ID > -1 || !string.IsNullOrWhiteSpace(ciziMena.IDS))) {
                    string ciziMenaXml = "";
                    // #1# and #2# are placeholders for rate and amount. Example: a rate of 25,5
                    // becomes "<typ:rate>25.5</typ:rate>", and a zero rate removes the
                    // placeholder.
                    if (ciziMena.ID > 0)
                        ciziMenaXml = "<" + prefix + "foreignCurrency><typ:currency><typ:id>" + ciziMena.ID.ToString() + "</typ:id></typ:currency>#1# #2#";
                    else
                        ciziMenaXml = "<" + prefix + "foreignCurrency><typ:currency><typ:ids>" + ciziMena.IDS + "</typ:ids></typ:currency>#1# #2#";
                    if (kurzCiziMeny != 0)
                        ciziMenaXml = ciziMenaXml.Replace("#1#", "<typ:rate>" + kurzCiziMeny.ToString().Replace(',', '.') + "</typ:rate>");
                    else
                        ciziMenaXml = ciziMenaXml.Replace("#1#", "");
                    if (mnozstviCiziMeny != 0)
                        ciziMenaXml = ciziMenaXml.Replace("#2#", "<typ:amount>" + mnozstviCiziMeny.ToString() + "</typ:amount>");
                    else
                        ciziMenaXml = ciziMenaXml.Replace("#2#", "");
                    sb.AppendLine(ciziMenaXml);
                } else sb.AppendLine("<" + prefix + "homeCurrency>");
                // Header amounts are used only for documents with no lines and no single settled
                // document.
                if (castkyVhlavicce != null && polozky.Count == 0 && hrazeny == null) {
                    if (ciziMena != null && (ciziMena.ID > -1 || !string.IsNullOrWhiteSpace(ciziMena.IDS))) {
                        if (castkyVhlavicce.Osvobozeno.HasValue) sb.AppendLine("<typ:priceSum>" + castkyVhlavicce.Osvobozeno.ToPohodaXML("F4") + "</typ:priceSum>");
                    } else {
                        if (castkyVhlavicce.Osvobozeno.HasValue) sb.AppendLine("<typ:priceNone>" + castkyVhlavicce.Osvobozeno.ToPohodaXML("F4") + "</typ:priceNone>");
                        if (castkyVhlavicce.Zaklad1.HasValue) sb.AppendLine("<typ:priceLow>" + castkyVhlavicce.Zaklad1.ToPohodaXML("F4") + "</typ:priceLow>");
                        if (castkyVhlavicce.Zaklad2.HasValue) sb.AppendLine("<typ:priceHigh>" + castkyVhlavicce.Zaklad2.ToPohodaXML("F4") + "</typ:priceHigh>");
                        if (castkyVhlavicce.Zaklad3.HasValue) sb.AppendLine("<typ:price3>" + castkyVhlavicce.Zaklad3.ToPohodaXML("F4") + "</typ:price3>");
                        if (castkyVhlavicce.Dan1.HasValue) sb.AppendLine("<typ:priceLowVAT>" + castkyVhlavicce.Dan1.ToPohodaXML("F4") + "</typ:priceLowVAT>");
                        if (castkyVhlavicce.Dan2.HasValue) sb.AppendLine("<typ:priceHighVAT>" + castkyVhlavicce.Dan2.ToPohodaXML("F4") + "</typ:priceHighVAT>");
                        if (castkyVhlavicce.Dan3.HasValue) sb.AppendLine("<typ:price3VAT>" + castkyVhlavicce.Dan3.ToPohodaXML("F4") + "</typ:price3VAT>");
                        if (castkyVhlavicce.Celkem1.HasValue) sb.AppendLine("<typ:priceLowSum>" + castkyVhlavicce.Celkem1.ToPohodaXML("F4") + "</typ:priceLowSum>");
                        if (castkyVhlavicce.Celkem2.HasValue) sb.AppendLine("<typ:priceHighSum>" + castkyVhlavicce.Celkem2.ToPohodaXML("F4") + "</typ:priceHighSum>");
                        if (castkyVhlavicce.Celkem3.HasValue) sb.AppendLine("<typ:price3Sum>" + castkyVhlavicce.Celkem3.ToPohodaXML("F4") + "</typ:price3Sum>");
                        if (castkyVhlavicce.Zaokrouhleni.HasValue) sb.AppendLine("<typ:round><typ:priceRound>" + ((double)castkyVhlavicce.Zaokrouhleni).ToPohodaXML("F4") + "</typ:priceRound></typ:round>");
                    }
                }
                if (ciziMena != null && (ciziMena.ID > -1 || !string.IsNullOrWhiteSpace(ciziMena.IDS))) sb.AppendLine("</" + prefix + "foreignCurrency>");
                else sb.AppendLine("</" + prefix + "homeCurrency>");
                sb.AppendLine("</" + full + "Summary>");
            }
            // EET comes before print settings, and the root and dataPackItem are closed last.
            sb.AppendLine(this.getEET());
            sb.AppendLine(this.getPrintFooter());
            sb.AppendLine("</" + full + ">");
            sb.AppendLine("</dat:dataPackItem>");
            return sb.ToString();
        }

        internal string getXmlFooter() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("</dat:dataPack>");
            return sb.ToString();
        }

        /// <summary>
        /// Source line quantities read by StavKVyrizeniJednoduchy, matched against target lines by
        /// id.
        /// </summary>
        internal class interniZdrojove {
            internal int id;
            internal double mnozstvi;
            internal double mnozstviPrenes;
            internal string mj;
        }

        #endregion ExportDat
    }
}
