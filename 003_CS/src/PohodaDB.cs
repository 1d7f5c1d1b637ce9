/*
 * Puts an accounting database behind one class. SQL text is built here, and when
 * nastaveniPohody.typDB is 3, queries, updates, XML imports, printing and file transfers go to an
 * XMLgateClient; for other typDB values most of these paths throw NotImplementedException. The
 * business routines sit on top of four primitives (sqlToOne, sqlToArray, sqlToDataTable,
 * sqlUpdate): exchange rates, purchase and selling price resolution with currency and VAT
 * conversion, pairing of imported rows with database IDs, order and stock bookkeeping after a
 * transfer, RFID and packing-list records, advance-invoice deductions, number series and document
 * folders. Every primitive call stamps lastActivity. Price routines read sazbyDPH, which holds
 * zero rates until NastavSazbyDPH runs. pairRecordID fills PolIDnew on document items; UlozTIDs
 * and UlozBalniListy call it themselves unless told it already ran, and pairDoklad skips items
 * where it left -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;

namespace TorteFen
{
    public class PohodaDB
    {
        public delegate void ZmenaJednotky(string novaDatabaze);

        /// <summary>
        /// Connection settings. typDB selects the backend: only 3 sends SQL to the XMLgateClient, 0
        /// is what IsMDB reports and makes date literals use '#', and jeValidniPortMserveru only
        /// checks ports when it is 1 or 2.
        /// </summary>
        public NastaveniPohody nastaveniPohody;
        internal string appName;
        internal string appNote;
        /// <summary>
        /// Cache of ports that jeValidniPortMserveru accepted. NajdiVhodnyMServer adds to it and
        /// skips the check for ports already listed. Rejected ports are not stored, so they are
        /// checked again on every call.
        /// </summary>
        internal List<int> validniPortyMServeru = new List<int>();
        public bool disableSQLlogging = false;
        public int SqlCommandTimeout = 600;
        /// <summary>
        /// VAT rates stored as fractions and keyed by rate class. Price code uses 1 + rate as the
        /// gross factor and rate × 100 as the percentage, so 0.21 gives a factor of 1.21 and 21 %.
        /// A cast to SazbaDPH that is not a key here throws KeyNotFoundException.
        /// </summary>
        public Dictionary<SazbaDPH, double> sazbyDPH = new Dictionary<SazbaDPH, double>();
        private string overrideDBname;
        private Timer tmrCheckDB = null;
        /// <summary>
        /// Set to DateTime.Now by each sqlToArray, sqlToDataTable, sqlToOne and sqlUpdate call,
        /// before the backend check. It stays at MaxValue until the first such call.
        /// </summary>
        internal DateTime lastActivity = DateTime.MaxValue;
        /// <summary>
        /// Folder searched for Maintenance.lck. The first constructor sets it from the executable
        /// path and PhDir.ini; it stays null when the executable is not found.
        /// </summary>
        public string dataFolder = null;

        public Logger logger;
        public string zdroj;
        private string sdfFile;
        private string sdfPass;
        /// <summary>
        /// Created only by the first constructor, and only when typDB is 3. Every typDB 3 branch
        /// dereferences it.
        /// </summary>
        private XMLgateClient xGC;
        public bool jeSlovak;
        public TypUcetnictvi typUcetnictvi;

        public string mServerXMLrequestFolder;
        public string mServerXMLresponseFolder;
        public int verzePohody;
        public bool operationRunning;

        /// <summary>
        /// Asks Verze.Release once and caches whether its upper-cased text contains SQL. If the
        /// query fails, nothing is cached, so the next read tries again, and true is returned in
        /// the meantime.
        /// </summary>
        public bool IsMSSQL
        {
            get
            {
                string val = "";
                if (!FIsMSSQL.HasValue && sqlToOne("select Release from Verze", out val)) FIsMSSQL = val.ToUpper().Contains("SQL");
                return FIsMSSQL ?? true;
            }
        }

        public bool VerboseLogging
        {
            get
            {
                return FVerboseLogging;
            }
            // The flag is passed on to the XMLgateClient only when one exists, that is with typDB
            // 3; otherwise it only affects logEvent here.
            set
            {
                FVerboseLogging = value;
                if (nastaveniPohody.typDB == 3 && xGC != null) xGC.VerboseLogging = value;
            }
        }

        private bool? FIsMSSQL = null;

        private bool naslednaJednotkaPriDatUzaverce = false;
        public bool DatabazeUzamcena = false;

        internal ZmenaJednotky zmenaJednotky = null;
        private bool FVerboseLogging = false;

        /// <summary>
        /// Stores the settings and options. For typDB 3 it also creates the XMLgateClient and gives
        /// it the same logger, so client-side logs go to the same sink.
        /// </summary>
        public PohodaDB(NastaveniPohody nastaveniPohody, Logger logger = null, string appName = "plusXMLgateClientApp", string overrideDBname = null, bool naslednaJednotkaPriDatUzaverce = false, string appNote = "Import plusSystem", ZmenaJednotky zmenaJednotky = null)
        {
            this.nastaveniPohody = nastaveniPohody; this.logger = logger; this.appName = appName; this.appNote = appNote; this.overrideDBname = overrideDBname; this.naslednaJednotkaPriDatUzaverce = naslednaJednotkaPriDatUzaverce; this.zmenaJednotky = zmenaJednotky;
            if (nastaveniPohody.typDB == 3)
            {
                xGC = new XMLgateClient(nastaveniPohody.serverIP, nastaveniPohody.serverPort, false, null, appName, "", "", null);
                xGC.FLogger = logger;
            }

            // dataFolder starts as the executable's directory. An "All=" line in PhDir.ini next to
            // the executable replaces it with the trimmed text after the prefix, and with several
            // such lines the last non-empty one wins. Any read error leaves the executable
            // directory in place.
            if (File.Exists(nastaveniPohody.cestaEXE))
            {
                try
                {
                    dataFolder = Path.GetDirectoryName(nastaveniPohody.cestaEXE);
                    string[] setFile = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(nastaveniPohody.cestaEXE), "PhDir.ini"));
                    foreach (string line in setFile) { if (line.StartsWith("All=") && line.Trim().Length > 4) { dataFolder = line.Substring(4).Trim(); } }
                }
                catch { }
            }

            // All four rate classes start at 0, so until NastavSazbyDPH is called, gross and net
            // prices come out equal and percentages read 0.
            sazbyDPH.Clear();
            sazbyDPH.Add(SazbaDPH.Nulova, 0.0);
            sazbyDPH.Add(SazbaDPH.Snizena, 0.0);
            sazbyDPH.Add(SazbaDPH.Zakladni, 0.0);
            sazbyDPH.Add(SazbaDPH.Treti, 0.0);

        }

        /// <summary>
        /// Keeps only a file path and a password. typDB is set to -1, no XMLgateClient is created,
        /// dataFolder stays null and sazbyDPH stays empty.
        /// </summary>
        public PohodaDB(string sdfFile, string sdfPass = null, Logger logger = null)
        {
            nastaveniPohody = new NastaveniPohody();
            nastaveniPohody.typDB = -1;
            this.sdfFile = sdfFile; this.sdfPass = sdfPass;
            this.logger = logger;
        }

        public bool TestMaintenanceLck()
        {
            // Also stores the answer in DatabazeUzamcena. A null or missing dataFolder gives
            // false, because Directory.Exists returns false for it.
            DatabazeUzamcena = Directory.Exists(dataFolder) && File.Exists(Path.Combine(dataFolder, "Maintenance.lck"));
            return DatabazeUzamcena;
        }

        public void NastavSazbyDPH(double Snizena, double Zakladni, double Treti)
        {
            // The table is cleared and refilled so that all four keys exist even if it started
            // empty. The zero class is fixed at 0 whatever the callers pass.
            sazbyDPH.Clear();
            sazbyDPH.Add(SazbaDPH.Nulova, 0.0);
            sazbyDPH.Add(SazbaDPH.Snizena, Snizena);
            sazbyDPH.Add(SazbaDPH.Zakladni, Zakladni);
            sazbyDPH.Add(SazbaDPH.Treti, Treti);
        }

        /// <summary>
        /// Reads a header row's subtype from the RelTp column that belongs to the given table. A
        /// table outside the five listed gives 0 without running any query; UlozDokument maps that
        /// 0 to -1 before looking up document types.
        /// </summary>
        public int ZjistiRelTpXX(string tabulka, int ID)
        {
            string sloupec = "";
            if (!Tools.isIN(tabulka, "OBJ", "FA", "NAB", "POP", "SKMV")) return 0;
            else
            {
                if (tabulka == "OBJ") sloupec = "RelTpObj";
                else if (tabulka == "FA") sloupec = "RelTpFak";
                else if (tabulka == "NAB") sloupec = "RelTpNab";
                else if (tabulka == "POP") sloupec = "RelTpPop";
                else if (tabulka == "SKMV") sloupec = "RelTpVyr";
                // Table and column names are pasted into the SQL text, so tabulka must be one of
                // the names checked above; ID is an integer and needs no quoting.
                return Tools.parseInt0(sqlToOne($"SELECT {sloupec} FROM {tabulka} WHERE ID={ID}"));
            }
        }

        /// <summary>
        /// Returns the exchange rate for a currency code as a Kurz built from the NBS value and the
        /// quantity. Both values come from separate scalar queries for the exact day.
        /// </summary>
        public Kurz GetKurzLast(string AMena, DateTime ADatum)
        {
            // typDB 0 needs #…# date literals; the other backends get quoted strings. The date
            // part is always yyyy-MM-dd.
            string dateDelimiter = nastaveniPohody.typDB == 0 ? "#" : "'";
            double mnozstvi = sqlToOne("SELECT SCKURSPOL.MNOZSTVI" + Environment.NewLine +
                "FROM SCKURS" + Environment.NewLine +
                "INNER JOIN SCKURSPOL ON SCKURSPOL.REFAG = SCKURS.ID" + Environment.NewLine +
                "WHERE SCKURS.DATUM = " + dateDelimiter + ADatum.ToString("yyyy-MM-dd") + dateDelimiter + " AND SCKURSPOL.KOD = " + AMena.ToStringMSSQL()).ParseAsDouble(0);
            double nbs = sqlToOne("SELECT SCKURSPOL.NBS " + Environment.NewLine +
                "FROM SCKURS" + Environment.NewLine +
                "INNER JOIN SCKURSPOL ON SCKURSPOL.REFAG = SCKURS.ID" + Environment.NewLine +
                "WHERE SCKURS.DATUM = " + dateDelimiter + ADatum.ToString("yyyy-MM-dd") + dateDelimiter + " AND SCKURSPOL.KOD = " + AMena.ToStringMSSQL()).ParseAsDouble(0);
            // If either value is 0 or missing for that day, both are read again from the latest
            // earlier day (TOP 1 … ORDER BY DATUM DESC). For example, with no rate list on the
            // requested day but one two days earlier, that earlier list is used.
            if (nbs == 0 || mnozstvi == 0)
            {
                mnozstvi = sqlToOne("SELECT TOP 1 SCKURSPOL.MNOZSTVI" + Environment.NewLine +
                    "FROM SCKURS" + Environment.NewLine +
                    "INNER JOIN SCKURSPOL ON SCKURSPOL.REFAG = SCKURS.ID" + Environment.NewLine +
                    "WHERE SCKURS.DATUM < " + dateDelimiter + ADatum.ToString("yyyy-MM-dd") + dateDelimiter + " AND SCKURSPOL.KOD = " + AMena.ToStringMSSQL() + Environment.NewLine +
                    "ORDER BY SCKURS.DATUM DESC").ParseAsDouble(0);
                nbs = sqlToOne("SELECT TOP 1 SCKURSPOL.NBS " + Environment.NewLine +
                    "FROM SCKURS" + Environment.NewLine +
                    "INNER JOIN SCKURSPOL ON SCKURSPOL.REFAG = SCKURS.ID" + Environment.NewLine +
                    "WHERE SCKURS.DATUM < " + dateDelimiter + ADatum.ToString("yyyy-MM-dd") + dateDelimiter + " AND SCKURSPOL.KOD = " + AMena.ToStringMSSQL() + Environment.NewLine +
                    "ORDER BY SCKURS.DATUM DESC").ParseAsDouble(0);
            }
            // Null means no day up to ADatum gave non-zero values for both fields.
            if (nbs == 0 || mnozstvi == 0) return null;
            return new Kurz(nbs, mnozstvi);
        }

        /// <summary>
        /// Same lookup as ZjistiRelTpXX, but an unsupported table gives -1 instead of 0 and the
        /// value is parsed with parseInt1.
        /// </summary>
        public int zjistiPodtypDokladu(string Tabulka, int ID)
        {
            int typ = -1;
            if (Tools.isIN(Tabulka, "FA", "OBJ", "NAB", "POP", "SKMV"))
            {
                string col = "";
                if (Tools.isIN(Tabulka, "OBJ")) col = "RelTpObj";
                else if (Tools.isIN(Tabulka, "FA")) col = "RelTpFak";
                else if (Tools.isIN(Tabulka, "NAB")) col = "RelTpNab";
                else if (Tools.isIN(Tabulka, "POP")) col = "RelTpPop";
                else if (Tools.isIN(Tabulka, "SKMV")) col = "RelTpVyr";

                typ = Tools.parseInt1(sqlToOne($"SELECT {col} FROM {Tabulka} WHERE ID={ID}"));
            }
            return typ;
        }

        /// <summary>
        /// Resolves the currency ID to its code first, then reads quantity and rate in one row.
        /// Only an empty same-day result triggers the earlier-day query. A same-day row holding
        /// zeros does not trigger it and ends as null at the zero check below.
        /// </summary>
        public Kurz GetKurzLast(int AMenaID, DateTime ADatum)
        {
            string kod = sqlToOne("SELECT KOD FROM sCmeny WHERE ID=" + AMenaID.ToString());
            string dateDelimiter = nastaveniPohody.typDB == 0 ? "#" : "'";
            // The code is wrapped in plain quotes here rather than passed through ToStringMSSQL as
            // in the string overload. Column 0 is MNOZSTVI and column 1 is NBS.
            string[,] vals = sqlToArray("SELECT SCKURSPOL.MNOZSTVI,SCKURSPOL.NBS FROM SCKURS INNER JOIN SCKURSPOL ON SCKURSPOL.REFAG = SCKURS.ID WHERE SCKURS.DATUM = " + dateDelimiter + ADatum.ToString("yyyy-MM-dd") + dateDelimiter + " AND SCKURSPOL.KOD = '" + kod + "'");
            if (vals.GetLength(0) == 0) vals = sqlToArray("SELECT TOP 1 SCKURSPOL.MNOZSTVI,SCKURSPOL.NBS FROM SCKURS INNER JOIN SCKURSPOL ON SCKURSPOL.REFAG = SCKURS.ID WHERE SCKURS.DATUM < " + dateDelimiter + ADatum.ToString("yyyy-MM-dd") + dateDelimiter + " AND SCKURSPOL.KOD = '" + kod + "' ORDER BY SCKURS.DATUM DESC");
            if (vals.GetLength(0) == 0) return null;

            double mn = vals[0, 0].ParseAsDouble(0);
            double nbs = vals[0, 1].ParseAsDouble(0);

            if (nbs == 0 || mn == 0) return null;

            return new Kurz(nbs, mn);
        }

        public bool IsE1()
        {
            return nastaveniPohody != null && nastaveniPohody.typDB == 1;
        }

        public bool IsMDB()
        {
            return nastaveniPohody != null && nastaveniPohody.typDB == 0;
        }

        /// <summary>
        /// With dbname, the query uses the three-part name dbname.dbo.SKONFIG to read another
        /// database on the same server. A failed query leaves ic null, because the out overload of
        /// sqlToOne sets null on failure.
        /// </summary>
        public string getIC(string dbname = null)
        {
            string ic = "";
            if (!string.IsNullOrWhiteSpace(dbname)) sqlToOne($"SELECT ICO FROM {dbname}.dbo.SKONFIG", out ic);
            else sqlToOne("SELECT ICO FROM SKONFIG", out ic);
            return ic;
        }

        public string GetLokalizace()
        {
            string res;
            // Returns the LC column of VERZE, or null when the query fails.
            if (sqlToOne("select LC from VERZE", out res))
                return res;
            return null;
        }

        /// <summary>
        /// Queries INFORMATION_SCHEMA, which exists only on the SQL backends; for IsMDB it throws
        /// instead.
        /// </summary>
        public string getDataType(string Tabulka, string Sloupec)
        {
            if (IsMDB())
            {
                throw new NotImplementedException();
            }
            else return sqlToOne($"select DATA_TYPE from INFORMATION_SCHEMA.COLUMNS IC where TABLE_NAME = {Tabulka.ToStringMSSQL()} and COLUMN_NAME = {Sloupec.ToStringMSSQL()}");
        }

        /// <summary>
        /// Maps numeric column-type codes, given as strings, to type names. Codes not listed come
        /// back unchanged, so a caller can tell an unknown code from a known name.
        /// </summary>
        private string mdbToDT(string cons)
        {
            switch (cons)
            {
                case "11":
                    return "bit";
                case "3":
                    return "long";
                case "2":
                    return "int";
                case "5":
                    return "float";
                case "7":
                    return "datetime";
                case "130":
                    return "varchar";
                case "203":
                    return "memo";
                default:
                    return cons;
            }
        }

        /// <summary>
        /// Loads record labels. AWhere is appended after "where" only when it is not empty. A
        /// failed query or no rows gives an empty list. Missing numeric columns default to -1, and
        /// a missing Color stays null instead of an empty string.
        /// </summary>
        public List<Stitek> GetStitky(string AWhere = null)
        {
            DataTable dtTmp;
            var lst = new List<Stitek>();

            if (sqlToDataTable("select * from sRecordLabels " + AWhere.ToSQLWhereIfNotEmpty("where"), out dtTmp) && dtTmp?.Rows?.Count > 0)
            {
                foreach (DataRow row in dtTmp.Rows)
                    lst.Add(new Stitek(
                        AId: row["ID"].ParseAsInt(-1),
                        AIds: row["IDS"].ToStringDef(""),
                        ANazev: row["SText"].ToStringDef(""),
                        AColor: row["Color"].ToStringDef(null),
                        AAgenda: row["RelAg"].ParseAsInt(-1)
                        ));
            }
            return lst;
        }

        /// <summary>
        /// Builds an ID → IDS map. Duplicate IDs keep the first row. Every ID that fails to parse
        /// becomes key -1, so only the first such row is kept.
        /// </summary>
        public Dictionary<int, string> sqlToDictIdIds(string table)
        {
            Dictionary<int, string> d = new Dictionary<int, string>();
            string[,] res = sqlToArray("SELECT ID, IDS FROM " + table);
            for (int j = 0; j < res.GetLength(0); j++)
            {
                if (!d.ContainsKey(res[j, 0].ParseAsInt(-1))) d.Add(res[j, 0].ParseAsInt(-1), res[j, 1]);
            }
            return d;
        }

        /// <summary>
        /// Takes column 0 of each row in result order. Values that fail to parse become -1 and are
        /// kept, so the list length equals the row count.
        /// </summary>
        public List<int> sqlToListInt(string command)
        {
            List<int> d = new List<int>();
            string[,] res = sqlToArray(command);
            for (int j = 0; j < res.GetLength(0); j++)
            {
                d.Add(res[j, 0].ParseAsInt(-1));
            }
            return d;
        }

        /// <summary>
        /// Convenience form: a failure gives a 0×0 array, so callers can test GetLength(0) without
        /// checking for null.
        /// </summary>
        public string[,] sqlToArray(string command)
        {
            string[,] output;
            if (sqlToArray(command, out output)) return output;
            return new string[0, 0];
        }

        /// <summary>
        /// Only typDB 3 is served. Any exception from the client becomes false plus a 0×0 array,
        /// and nothing is logged.
        /// </summary>
        public bool sqlToArray(string command, out string[,] output, bool escape = false)
        {
            lastActivity = DateTime.Now;
            if (nastaveniPohody.typDB == 3)
            {
                try
                {
                    output = xGC.getStringArray(command);
                    return true;
                }
                catch
                {
                    output = new string[0, 0];
                    return false;
                }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// On failure output is null, so callers must check the return value, or use ?., before
        /// touching Rows.
        /// </summary>
        public bool sqlToDataTable(string command, out DataTable output, string PrimaryKey = null)
        {
            lastActivity = DateTime.Now;
            if (nastaveniPohody.typDB == 3)
            {
                try
                {
                    output = xGC.getSqlToTable(command, PrimaryKey);
                    return true;
                }
                catch
                {
                    output = null;
                    return false;
                }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Returns defaultValue only when the query fails. A query that succeeds with a null value
        /// still returns null.
        /// </summary>
        public string sqlToOne(string command, string defaultValue = null)
        {
            string output;
            if (sqlToOne(command, out output)) return output;
            else return defaultValue;
        }

        /// <summary>
        /// Failures are logged through Tools.DoLog under the client's name, then reported as false
        /// with null output.
        /// </summary>
        public bool sqlToOne(string command, out string output, string defaultValue = null)
        {
            lastActivity = DateTime.Now;
            if (nastaveniPohody.typDB == 3)
            {
                try
                {
                    output = xGC.GetValueString(command);
                    return true;
                }
                catch (Exception e)
                {
                    Tools.DoLog("XMLgateClient.getResponse", e.Message);
                    output = null;
                    return false;
                }
            }
            else throw new NotImplementedException();

        }

        /// <summary>
        /// The command goes through string.Format, so {0}, {1}… are filled from AArgs and literal
        /// braces in the SQL must be doubled. GenerovatCislo builds its update this way.
        /// </summary>
        public int sqlUpdate(string ACommand, params object[] AArgs) => sqlUpdate(string.Format(ACommand, AArgs));

        /// <summary>
        /// Returns the count the client reports, or -1 when the call throws. Methods that sum these
        /// counts treat -1 as a failed statement.
        /// </summary>
        public int sqlUpdate(string command)
        {
            lastActivity = DateTime.Now;

            if (nastaveniPohody.typDB == 3)
            {
                try
                {
                    return xGC.updateSqlQuery(command);
                }
                catch
                {
                    return -1;
                }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Builds CREATE TABLE from a comma list of name/type specs, then one CREATE INDEX for each
        /// column marked with a trailing i. Example: "_ID/n,Nazev/50i,Cena/f" gives [_ID] int
        /// IDENTITY NOT NULL PRIMARY KEY, [Nazev] nvarchar(50) NULL and [Cena] float NULL, plus
        /// CREATE INDEX IDX_Nazev ON the table (Nazev).
        /// </summary>
        public bool createTableSDF(string tablename, string columnList)
        {
            string command = "CREATE TABLE [" + tablename + "] (";
            string[] columns = columnList.Split(',');
            List<string> indices = new List<string>();
            for (int i = 0; i < columns.Length; i++)
            {
                // Names and types are trimmed, so spaces around commas and slashes do not matter.
                string nazevSloupce = columns[i].Split('/')[0].Trim();

                // A name starting with * loses its first three characters.
                if (nazevSloupce.StartsWith("*")) nazevSloupce = nazevSloupce.Substring(3);

                // Every spec must contain '/'. Without it, index [1] throws
                // IndexOutOfRangeException and no SQL is sent.
                string typSloupce = columns[i].Split('/')[1].Trim();
                if (typSloupce == "f") { typSloupce = "float"; }
                else if (typSloupce == "n") { typSloupce = "int"; }
                else if (typSloupce == "l") { typSloupce = "bigint"; }
                else if (typSloupce == "d") { typSloupce = "int"; }
                else if (typSloupce == "t") { typSloupce = "datetime"; }
                else if (typSloupce == "b") { typSloupce = "bit"; }
                else
                {
                    // Any other type is taken as a text length. A trailing i marks the column for
                    // an index and is removed, so "50i" becomes nvarchar(50).
                    if (typSloupce.EndsWith("i"))
                    {
                        indices.Add(nazevSloupce);
                        typSloupce = typSloupce.TrimEnd('i');
                    }
                    typSloupce = "nvarchar(" + typSloupce + ")";
                }

                // _ID becomes an identity key only when its type is int, which both n and d
                // produce. ID becomes a key of any type. Every other column allows NULL.
                if (nazevSloupce == "_ID" && typSloupce == "int") command += "[" + nazevSloupce + "] " + typSloupce + " IDENTITY NOT NULL PRIMARY KEY,";
                else if (nazevSloupce == "ID") command += "[" + nazevSloupce + "] " + typSloupce + " NOT NULL PRIMARY KEY,";
                else command += "[" + nazevSloupce + "] " + typSloupce + " NULL,";
            }
            command = command.TrimEnd(',') + ")";
            // The result adds up the counts sqlUpdate reports for the table and for each index. A
            // failed statement adds -1, and true means the sum is positive.
            var ret = sqlUpdate(command);

            foreach (string s in indices)
            {
                command = "CREATE INDEX IDX_" + s + " ON " + tablename + " (" + s + ")";
                ret += sqlUpdate(command);
            }
            return ret > 0;
        }

        /// <summary>
        /// Inserts rows without a column list, so the array's column order must match the table's
        /// column order.
        /// </summary>
        public bool rawInsert(string tableName, string[,] data)
        {
            if (data == null) return false;
            int vlozeno = 0;
            for (int j = 0; j < data.GetLength(0); j++)
            {
                string command = "";
                for (int i = 0; i < data.GetLength(1); i++)
                {
                    // #TRUE# and #FALSE# become 1 and 0, and an empty cell or the text null (any
                    // case) becomes SQL NULL. Everything else is quoted by ToStringMSSQL.
                    if (data[j, i] == "#TRUE#") command += "1,";
                    else if (data[j, i] == "#FALSE#") command += "0,";
                    else if (data[j, i] == "" || data[j, i].ToLower() == "null") command += "NULL,";
                    else command += data[j, i].ToStringMSSQL() + ",";
                }
                command = command.TrimEnd(',');

                vlozeno += sqlUpdate("INSERT INTO " + tableName + " VALUES (" + command + ")");
            }
            // True only when the summed counts equal the row count, so each row is expected to
            // report exactly 1.
            return vlozeno == data.GetLength(0);
        }

        /// <summary>
        /// Same conversion as the array overload, applied to each cell's text from ToStringDef("").
        /// Quoting uses strictASCII false here.
        /// </summary>
        public bool rawInsert(string ATableName, DataTable AData)
        {
            if (AData == null) return false;
            int vlozeno = 0;
            foreach (DataRow row in AData.Rows)
            {
                string command = "";
                for (int i = 0; i < AData.Columns.Count; i++)
                {
                    if (row[i].ToStringDef("") == "#TRUE#") command += "1,";
                    else if (row[i].ToStringDef("") == "#FALSE#") command += "0,";
                    else if (row[i].ToStringDef("") == "" || row[i].ToStringDef("").ToLower() == "null") command += "NULL,";
                    else command += row[i].ToStringDef("").ToStringMSSQL(strictASCII: false) + ",";
                }
                command = command.TrimEnd(',');

                vlozeno += sqlUpdate("INSERT INTO " + ATableName + " VALUES (" + command + ")");
            }
            return vlozeno == AData.Rows.Count;
        }

        /// <summary>
        /// Writes only when a logger exists and either VerboseLogging or ALogovatVzdy is true. The
        /// source text is the zdroj field plus a space, followed by zdrojI.
        /// </summary>
        private void logEvent(int typ, string aktivita, string zdrojI, string text, bool ALogovatVzdy = true)
        {
            if (logger != null)
            {
                if (VerboseLogging | ALogovatVzdy)
                    logger.logEvent(typ, aktivita, (zdroj != null ? zdroj + " " : "") + (zdrojI != null ? zdrojI : ""), text);
            }
        }

        /// <summary>
        /// The exception variant passes the source unchanged, without the zdroj prefix.
        /// </summary>
        private void logEvent(int typ, string aktivita, string zdroj, Exception ex, bool ALogovatVzdy = true)
        {
            if (logger != null)
            {
                if (VerboseLogging | ALogovatVzdy)
                    logger.logEvent(typ, aktivita, zdroj, ex);
            }
        }

        /// <summary>
        /// Fills PolIDnew, and possibly SKzID, on each document item by matching it against the
        /// rows stored under doklad.IDdokladu. Matching is first-fit: each item takes the first
        /// unused row that fits, and the used list stops one row from being given to two items. For
        /// example, two items with the same stock card and quantity get the first and second
        /// matching rows in result order.
        /// </summary>
        internal void pairRecordID(PohodaDoklad doklad)
        {
            string tabulka = doklad.tabulkaDokladu;
            // The result columns are: 0 ID, 1 RefSKz, 2 Mnozstvi, 3 KcJedn, 4 Sleva, 5 RelSzDPH, 6
            // SDPH, 7 VCislo, 8 CmJedn, 9 the $$$ slot, 10 Kod, 11 SText. ### stands for the
            // header table and ###pol for its row table.
            string com = "SELECT ###pol.ID, ###pol.RefSKz, ###pol.Mnozstvi, ###pol.KcJedn, ###pol.Sleva, ###pol.RelSzDPH, ###pol.SDPH, ###pol.VCislo, ###pol.CmJedn, $$$, ###pol.Kod, ###pol.SText FROM ###, ###pol where ###.ID=###pol.RefAg and ###.ID=" + doklad.IDdokladu;
            // Tables without some columns get constant 0 in their place, so the column positions
            // above stay fixed for every table.
            if (Tools.isIN(tabulka, "PH", "SKMV", "SKMP"))
            {
                com = com.Replace("###pol.CmJedn", "0");
            }

            if (Tools.isIN(tabulka, "SKMV", "SKMP", "SKzInvSeznamy"))
            {
                com = com.Replace("###pol.KcJedn", "0").Replace("###pol.Sleva", "0").Replace("###pol.RelSzDPH", "0").Replace("###pol.SDPH", "0").Replace("###pol.CmJedn", "0");
            }

            // $$$ must be replaced before ### so that the inserted ###pol.RefSKz1 still gets the
            // table name. The earlier replacements also need ### still literal to find their
            // targets.
            if (tabulka == "SKMP") com = com.Replace("$$$", "###pol.RefSKz1");
            else com = com.Replace("$$$", "0");
            com = com.Replace("###", tabulka);
            string[,] vals;
            sqlToArray(com, out vals);
            if (vals != null)
            {
                List<int> used = new List<int>();
                foreach (PolozkaDokladu pol in doklad.polozky)
                {
                    for (int i = 0; i < vals.GetLength(0); i++)
                    {
                        // int.Parse throws on an ID that is not a number. The other columns use
                        // default-returning parsers.
                        int PolId = int.Parse(vals[i, 0]);
                        if (used.Contains(PolId)) continue;
                        int RefSKz = Tools.parseInt1(vals[i, 1]);
                        // Quantities are compared rounded to 4 places on both sides, so
                        // differences in float representation below that do not break a match.
                        double pocet = Math.Round(Tools.parseDouble(vals[i, 2]), 4);
                        // For foreign-currency documents, outside PH, SKMP and SKMV, the price
                        // column is CmJedn (8); otherwise it is KcJedn (3).
                        double cena = vals[i, (doklad.ciziMena != null && !Tools.isIN(tabulka, "PH", "SKMP", "SKMV") ? 8 : 3)].ParseAsDouble(0);
                        double sleva = vals[i, 4].ParseAsDouble(0);
                        int relDPH = vals[i, 5].ParseAsInt(0);
                        bool isDPH = vals[i, 6].ParseAsBool(false);
                        int refSKz1 = vals[i, 9].ParseAsInt(0);
                        string skzIDS = Tools.nullS(vals[i, 10], false);
                        string skzNazev = Tools.nullS(vals[i, 11], false);
                        string vCislo = Tools.nullS(vals[i, 7], true);

                        // General rule for tables other than SKMV, SKMP and SKzInvSeznamy. The
                        // stock card must match, or both sides have none and code and name agree.
                        // Quantity and serial must match. When the item carries a price, the VAT
                        // class and the VAT-inclusive flag must match too.
                        if ((!Tools.isIN(tabulka, "SKMV", "SKMP", "SKzInvSeznamy") &&
                            (RefSKz == pol.SKzID || (RefSKz == -1 && pol.SKzID == -1 && skzIDS == Tools.nullS(pol.SKzIDS, false) && skzNazev == Tools.nullS(pol.nazev, false))) &&
                            pocet == Math.Round(pol.mnozstvi, 4) &&
                            (pol.cena == null || relDPH == pol.cena.sazbaDPH) &&
                            (pol.cena == null || isDPH == pol.cena.sDPH) &&
                            vCislo == Tools.nullS(pol.vCislo, true)))
                        {
                            pol.PolIDnew = PolId;
                            // The item takes over the row's stock card, which fills SKzID for
                            // items that arrived without one.
                            if (RefSKz > -1) pol.SKzID = RefSKz;
                            used.Add(PolId);
                            break;
                        }
                        else if (tabulka == "SKMV" && RefSKz == pol.SKzID && pol.SKzID > -1 && pocet == Math.Round(pol.mnozstvi, 4) && vCislo == Tools.nullS(pol.vCislo, true))
                        {
                            pol.PolIDnew = PolId;
                            if (RefSKz > -1) pol.SKzID = RefSKz;
                            used.Add(PolId);
                            break;
                        }
                        else if (Tools.isIN(tabulka, "SKMP", "SKzInvSeznamy") && RefSKz == pol.SKzID && pol.SKzID > -1 && pocet == Math.Round(pol.mnozstvi * pol.MJkoef, 4) && vCislo == Tools.nullS(pol.vCislo, true))
                        {
                            if (RefSKz > -1) pol.SKzID = RefSKz;
                            pol.PolIDnew = PolId;
                            used.Add(PolId);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any client error is swallowed, so the caller gets no signal that closing the document
        /// failed.
        /// </summary>
        public void vyridObjednavku(PohodaDoklad doklad)
        {
            if (nastaveniPohody.typDB == 3)
            {
                try
                {
                    xGC.vyridDoklad(doklad, null);
                }
                catch { }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Records that a new document took over rows of a source document. The new rows are linked
        /// back, the transferred amount is added to the source row, and the reserved or ordered
        /// stock quantities are lowered. Only items where both PolIDorig and PolIDnew were set (by
        /// pairRecordID) are processed.
        /// </summary>
        internal void pairDoklad(PohodaDoklad doklad)
        {
            int relAgZdroje = -1;
            string tablePrenos = string.Empty;
            // Picks the RelAgID value written into the target rows and the row table of the source
            // document. Source types not listed leave -1, and the method returns further down.
            if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata)
            {
                relAgZdroje = 11;
                tablePrenos = "OBJpol";
            }
            else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_vydana)
            {
                relAgZdroje = 12;
                tablePrenos = "OBJpol";
            }
            else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Prijemka)
            {
                relAgZdroje = 6;
                tablePrenos = "SKPPpol";
            }
            else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Faktura_prijata)
            {
                relAgZdroje = -6;
                tablePrenos = "FApol";
            }
            else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Vydejka)
            {
                relAgZdroje = 7;
                tablePrenos = "SKPVpol";
            }
            else if (Tools.isIN(doklad.zdrojovy.typDokladu, TypZdrojovehoDokladu.Faktura_vydana, TypZdrojovehoDokladu.ODD_vydany, TypZdrojovehoDokladu.Dobropis_vydany))
            {
                relAgZdroje = 2;
                tablePrenos = "FApol";
            }
            else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Nabidka_vydana)
            {
                relAgZdroje = 92;
                tablePrenos = "NABpol";
            }
            else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Servis)
            {
                relAgZdroje = 145;
                tablePrenos = "Servpol";
            }

            string tableAktualizace = string.Empty;
            // Picks the row table of the new document. A receipt created from a received invoice
            // is recorded on FApol instead of SKPPpol.
            if (doklad.typDokladu == TypDokladu.Prijemka) { if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Faktura_prijata) tableAktualizace = "FApol"; else tableAktualizace = "SKPPpol"; }
            else if (doklad.typDokladu == TypDokladu.Prodejka) tableAktualizace = "PHpol";
            else if (doklad.typDokladu == TypDokladu.Vydejka) tableAktualizace = "SKPVpol";
            else if (doklad.typDokladu == TypDokladu.Prevodka) tableAktualizace = "SKMPpol";
            else if (doklad.typDokladu == TypDokladu.Vyroba) tableAktualizace = "SKMVpol";
            else if (Tools.isIN(doklad.typDokladu, TypDokladu.Objednavka_vydana, TypDokladu.Objednavka_prijata)) tableAktualizace = "OBJpol";
            else if (Tools.isIN(doklad.typDokladu, TypDokladu.Faktura_vydana, TypDokladu.Faktura_prijata, TypDokladu.ODD_vydany)) tableAktualizace = "FApol";

            string fieldObjednano = string.Empty;
            // Orders track the transferred amount in Dodano; every other source uses Prenes.
            if (Tools.isIN(doklad.zdrojovy.typDokladu, TypZdrojovehoDokladu.Objednavka_prijata, TypZdrojovehoDokladu.Objednavka_vydana)) fieldObjednano = "Dodano";
            else fieldObjednano = "Prenes";

            if (relAgZdroje == -1 || string.IsNullOrWhiteSpace(tableAktualizace)) return;

            List<long> prijataObjednavkaRezervace = new List<long>();
            if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata)
            {
                // Collects the rows of received orders that have Rezer set. For those rows, the
                // stock decrease goes to Rezer instead of ObjedP.
                string[,] rezervovanePolozky = sqlToArray("SELECT OBJpol.ID FROM OBJpol JOIN OBJ ON OBJ.ID=OBJpol.RefAg WHERE OBJ.Rezer<>0 AND OBJpol.ID IN (" + Tools.getCommaList(doklad.polozky.Where(x => x.PolIDorig > -1).Select(x => x.PolIDorig).ToList()) + ")");
                for (int j = 0; j < rezervovanePolozky.GetLength(0); j++)
                {
                    prijataObjednavkaRezervace.Add(rezervovanePolozky[j, 0].ParseAsInt(-1));
                }
            }

            foreach (var polozka in doklad.polozky)
            {
                if (polozka.PolIDorig <= -1 || polozka.PolIDnew <= -1) continue;  //prenos neproveden
                // For relAgZdroje -6 the link is written the other way round: the row PolIDorig in
                // tableAktualizace gets RefPol pointing to the new row, and the source quantity is
                // not updated.
                if (relAgZdroje == -6)
                {
                    sqlUpdate($"UPDATE {tableAktualizace} SET {tableAktualizace}.RelAgID={relAgZdroje}, {tableAktualizace}.RefPol={polozka.PolIDnew}  WHERE {tableAktualizace}.ID={polozka.PolIDorig}");
                }
                else
                {
                    sqlUpdate($"UPDATE {tableAktualizace} SET {tableAktualizace}.RelAgID={relAgZdroje}, {tableAktualizace}.RefPol={polozka.PolIDorig}  WHERE {tableAktualizace}.ID={polozka.PolIDnew}");
                    // A NULL transfer field is first set to 0. Otherwise the later "field = field
                    // + x" would stay NULL, because NULL plus a number is NULL in SQL.
                    sqlUpdate($"UPDATE {tablePrenos} SET {fieldObjednano}=0 WHERE {fieldObjednano} IS NULL AND {tablePrenos}.ID={polozka.PolIDorig}");
                }
                if (Tools.isIN(doklad.zdrojovy.typDokladu, TypZdrojovehoDokladu.Objednavka_prijata, TypZdrojovehoDokladu.Objednavka_vydana, TypZdrojovehoDokladu.Servis))
                {
                    // The remaining open amount is read before the transfer is added, in base
                    // units: (Mnozstvi - transferred) × MJkoef. The stock decrease is capped at
                    // this amount. Example: Mnozstvi 10, Dodano 7, MJkoef 1 leaves 3, so an item
                    // of 5 lowers the stock fields by 3 only.
                    double mnozstviPoPrenosu = Tools.parseDouble(sqlToOne($"SELECT ({tablePrenos}.Mnozstvi-{tablePrenos}.{fieldObjednano})*{tablePrenos}.MJkoef from {tablePrenos} WHERE {tablePrenos}.ID={polozka.PolIDorig}"));
                    if (polozka.mnozstvi * polozka.MJkoef < mnozstviPoPrenosu) mnozstviPoPrenosu = polozka.mnozstvi * polozka.MJkoef;

                    if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata)
                    {
                        // Reserved order rows reduce Rezer, the others ObjedP. The same amount is
                        // taken from SKz and from its SKzBuf row so that the two stay in step.
                        sqlUpdate($"UPDATE SKz SET {(prijataObjednavkaRezervace.Contains(polozka.PolIDorig) ? "Rezer" : "ObjedP")}={(prijataObjednavkaRezervace.Contains(polozka.PolIDorig) ? "Rezer" : "ObjedP")}-{mnozstviPoPrenosu.ToMSSQL()} WHERE SKz.ID={polozka.SKzID}");
                        sqlUpdate($"UPDATE SKzBuf SET {(prijataObjednavkaRezervace.Contains(polozka.PolIDorig) ? "Rezer" : "ObjedP")}={(prijataObjednavkaRezervace.Contains(polozka.PolIDorig) ? "Rezer" : "ObjedP")}-{mnozstviPoPrenosu.ToMSSQL()} WHERE SKzBuf.RefSKz={polozka.SKzID}");
                    }
                    else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_vydana)
                    {
                        sqlUpdate($"UPDATE SKz SET ObjedV=ObjedV-{mnozstviPoPrenosu.ToMSSQL()} WHERE SKz.ID={polozka.SKzID}");
                        sqlUpdate($"UPDATE SKzBuf SET ObjedV=ObjedV-{mnozstviPoPrenosu.ToMSSQL()} WHERE SKzBuf.RefSKz={polozka.SKzID}");
                    }
                    else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Servis)
                    {
                        sqlUpdate($"UPDATE SKz SET Servis=Servis-{mnozstviPoPrenosu.ToMSSQL()} WHERE SKz.ID={polozka.SKzID}");
                        sqlUpdate($"UPDATE SKzBuf SET Servis=Servis-{mnozstviPoPrenosu.ToMSSQL()} WHERE SKzBuf.RefSKz={polozka.SKzID}");
                    }
                }
                // Adds the transferred quantity converted to the source row's unit. Example: 2
                // units with MJkoef 12 are 24 base units; with a source MJkoef of 12 the field
                // grows by 2, with 1 it grows by 24.
                if (relAgZdroje != -6)
                    sqlUpdate($"UPDATE {tablePrenos} SET {fieldObjednano}={fieldObjednano}+({(polozka.mnozstvi * polozka.MJkoef).ToMSSQL()}/{tablePrenos}.MJkoef) WHERE {tablePrenos}.ID={polozka.PolIDorig}");
            }
            // The -6 case marks the receipt header doklad.IDdokladu as Vyrizeno; every other
            // source document is closed through the client.
            if (relAgZdroje == -6)
            {
                sqlUpdate($"UPDATE SKPP SET Vyrizeno=1 WHERE SKPP.ID={doklad.IDdokladu}");
            }
            else
            {
                vyridObjednavku(doklad);
            }
        }

        /// <summary>
        /// Formats for SQL text: NaN becomes empty, and a comma decimal separator from the current
        /// culture is turned into a dot.
        /// </summary>
        internal string s(double val)
        {
            if (double.IsNaN(val)) return string.Empty;
            return val.ToString().Replace(',', '.');
        }
        internal string s(string val)
        {
            if (string.IsNullOrEmpty(val)) return string.Empty;
            return val.Replace(',', '.');
        }
        /// <summary>
        /// Makes a value fit inside a T-SQL string literal by splitting at each apostrophe. O'Neil
        /// becomes O'+char(39)+'Neil, which inside quotes evaluates back to O'Neil. Null gives "".
        /// </summary>
        internal string str(string val)
        {
            if (val == null) return "";
            return val.Replace("'", "'+char(39)+'");
        }
        internal string s(DateTime? val)
        {
            if (val == null) return "";
            return val.Value.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Checks whether port is one of the ports configured for the given company in the shared
        /// _sys database. For a null setting or a typDB other than 1 or 2 it answers true without a
        /// query. No matching setting gives false, and any exception gives true.
        /// </summary>
        public bool jeValidniPortMserveru(string databaze, int port)
        {
            if (nastaveniPohody == null || !Tools.isIN(nastaveniPohody.typDB, 1, 2)) return true;
            else
            {
                try
                {
                    DataTable sets = null;
                    // The system database name is the part of sqlDB before its first '_' plus
                    // "_sys". For example, ABC_firma gives ABC_sys. A name without '_' makes
                    // Substring throw, and the catch then answers true.
                    string sysDB = nastaveniPohody.sqlDB.Substring(0, nastaveniPohody.sqlDB.IndexOf('_')) + "_sys";
                    if (sqlToDataTable($"SELECT {sysDB}.dbo.HttpServer.Settings FROM {sysDB}.dbo.HttpServer WHERE {sysDB}.dbo.HttpServer.Firma like {databaze.ToStringMSSQL()}", out sets) && sets?.Rows?.Count > 0)
                    {
                        for (int j = 0; j < sets.Rows.Count; j++)
                        {
                            string nf = String.Empty;
                            // The blob is turned into a string one byte per char. The port is the
                            // text starting 6 characters after the start of "nPort" (the 5-letter
                            // tag plus one more character) and ending before the next character
                            // with code 21. Text that does not parse as a number becomes -1 and
                            // never matches.
                            byte[] blob = (byte[])sets.Rows[j][0];
                            for (int i = 0; i < blob.Length; i++) nf += ((char)blob[i]).ToString();
                            if (port == nf.Substring(nf.IndexOf("nPort") + 6, nf.IndexOf((char)21, nf.IndexOf("nPort") + 6) - (nf.IndexOf("nPort") + 6)).ParseAsInt(-1)) return true;
                        }
                    }
                    return false;
                }
                catch { return true; }
            }
        }

        public string zjistiZkratkuUzivatele(string jmeno)
        {
            if (nastaveniPohody.typDB == 0) throw new NotImplementedException();
            // Looks up the user's IDS in the _sys database, matching the given text with LIKE
            // against either the full name or the IDS. This assumes sqlDB contains '_'.
            string sysDB = nastaveniPohody.sqlDB.Substring(0, nastaveniPohody.sqlDB.IndexOf('_')) + "_sys";
            return sqlToOne($"SELECT {sysDB}.dbo.USR.IDS FROM {sysDB}.dbo.USR WHERE ({sysDB}.dbo.USR.SText like {jmeno.ToStringMSSQL()} OR {sysDB}.dbo.USR.IDS like {jmeno.ToStringMSSQL()})");
        }

        public bool JePoDatoveUzaverce()
        {
            if (nastaveniPohody.typDB == 0) throw new NotImplementedException();
            string sysDB = nastaveniPohody.sqlDB.Substring(0, nastaveniPohody.sqlDB.IndexOf('_')) + "_sys";
            // The flag text is parsed against the listed true words; anything else, or a failed
            // query, gives false. The company file is matched by sqlDB with LIKE.
            return sqlToOne($"SELECT {sysDB}.dbo.Firma.JeDatUzav FROM {sysDB}.dbo.Firma WHERE ({sysDB}.dbo.Firma.Soubor like '{nastaveniPohody.sqlDB}')").ParseAsBool(false, "1;true;t;yes;y;ano;a");
        }

        public string JmenoFirmy(string JmenoSouboru)
        {
            if (nastaveniPohody.typDB == 0) throw new NotImplementedException();
            string sysDB = nastaveniPohody.sqlDB.Substring(0, nastaveniPohody.sqlDB.IndexOf('_')) + "_sys";
            return sqlToOne($"SELECT {sysDB}.dbo.Firma.Firma FROM {sysDB}.dbo.Firma WHERE ({sysDB}.dbo.Firma.Soubor like {JmenoSouboru.ToStringMSSQL()})");
        }

        /// <summary>
        /// Only typDB 3 can render a PDF; a client error gives null. The IČ lookups here do not
        /// affect the result.
        /// </summary>
        public string generujDokladDoPDF(string agenda, int reportID, int recordID, string user = "", string pass = "", string dbname = null)
        {
            string ic = getIC(dbname);
            if (dbname != null && dbname != "")
            {
                ic = sqlToOne($"SELECT ICO FROM {dbname}.dbo.SKONFIG");
            }

            logEvent(0, "LOG", "TORTEFEN.PohodaDB.generujDokladDoPDF", "start", false);

            if (nastaveniPohody.typDB == 3)
            {
                logEvent(0, "LOG", "TORTEFEN.PohodaDB.generujDokladDoPDF", "přesměrování na XG", false);
                try
                {
                    return xGC.generujDokladDoPDF(agenda, reportID, recordID, user, pass);
                }
                catch { return null; }
            }
            else throw new NotImplementedException();
        }
        /// <summary>
        /// Builds one XML import: a header from the first document, every document's body in list
        /// order, and the first document's footer. Before that it stamps each document with the
        /// company IČ, fills year tokens in number series, and records in sPrelom, for this user,
        /// whether the first document's date lies after an accounting year's end. Any exception,
        /// including one from an empty list, gives null.
        /// </summary>
        public string getDokladyXml(List<PohodaDoklad> doklady, string user = null)
        {
            try
            {
                string ic = getIC();
                foreach (PohodaDoklad doklad in doklady)
                {
                    doklad.ico = ic;
                    // yyyy is replaced first. Doing yy first would turn yyyy into two two-digit
                    // years.
                    if (doklad.ciselnaRada != null) doklad.ciselnaRada.IDS = doklad.ciselnaRada.IDS.Replace("yyyy", doklad.datumVystaveni.ToString("yyyy")).Replace("yy", doklad.datumVystaveni.ToString("yy"));
                }
                string userID = zjistiZkratkuUzivatele(user);
                string sql;
                // isPrelom is true when any sKonfig row has DatRokDo before the first document's
                // issue date. The other documents' dates are not checked.
                if (nastaveniPohody.typDB == 0) sql = "SELECT ID FROM sKonfig WHERE DatRokDo<#" + doklady[0].datumVystaveni.ToString("yyyy-MM-dd") + "#";
                else sql = "SELECT ID FROM sKonfig WHERE DatRokDo<'" + doklady[0].datumVystaveni.ToString("yyyy-MM-dd") + "'";
                var result = sqlToArray(sql);
                bool isPrelom = result.GetLength(0) > 0;
                // Update first, then insert when no row was affected. A failed update returns -1,
                // not 0, and so does not lead to the insert.
                if (sqlUpdate("UPDATE sPrelom SET IsPrelom=" + (isPrelom ? "1" : "0") + " WHERE UsIDS='" + userID + "'") == 0) sqlUpdate("INSERT INTO sPrelom (UsIDS, IsPrelom, UsRok) select TOP 1 '" + userID + "', " + (isPrelom ? "1" : "0") + ", sKonfig.Rok FROM sKonfig");

                StringBuilder sb = new StringBuilder(doklady[0].getXmlHeader(appName, appNote));

                foreach (PohodaDoklad doklad in doklady)
                    sb.Append(doklad.getDocumentBody());

                sb.Append(doklady[0].getXmlFooter());

                return sb.ToString();
            }
            catch { return null; }
        }
        /// <summary>
        /// Stamps every document with verzePohody, then hands the combined XML to performXMLimport.
        /// When user is null, the stored XML user and its decrypted password are used. For typDB 3
        /// nothing is sent and null is returned, and an empty list also gives null.
        /// </summary>
        public string odesliDoklady(List<PohodaDoklad> doklady, int secToWaitForExit = 0, bool killAfter = false, bool checkDuplicity = false, string user = null, string pass = null, string dbName = null, string xmlFolder = null)
        {
            if (doklady.Count == 0) return null;

            foreach (PohodaDoklad doklad in doklady)
            {
                doklad.verzePohody = verzePohody;
            }

            if (nastaveniPohody.typDB == 3)
            {
                return null;
            }
            else
            {
                try
                {
                    if (user == null)
                    {
                        user = nastaveniPohody.xmlUser;
                        pass = nastaveniPohody._xmlPass.Decrypt();
                    }
                    string data = getDokladyXml(doklady, user);
                    return data.ToStringDef("") == "" ? null : performXMLimport(data, appName, secToWaitForExit, killAfter, null, checkDuplicity, user, pass, dbName, xmlFolder);
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Sends one document through the client and copies the returned record ID onto the
        /// document. A client exception becomes an Error status with ID -1 and the full exception
        /// report, instead of being thrown.
        /// </summary>
        public StavImportuDokladu odesliDoklad(PohodaDoklad doklad, int secToWaitForExit = 0, bool killAfter = false, bool checkDuplicity = false, string user = null, string pass = null, string dbName = null, string xmlFolder = null)
        {
            doklad.verzePohody = verzePohody;
            if (nastaveniPohody.typDB == 3)
            {
                try
                {
                    StavImportuDokladu stav = xGC.odesliDoklad(doklad, secToWaitForExit, killAfter, checkDuplicity, user, pass, dbName);
                    doklad.IDdokladu = stav.dokladID;
                    return stav;
                }
                catch (Exception ex)
                {
                    return new StavImportuDokladu
                    {
                        dokladID = -1,
                        dokladCislo = null,
                        stav = StavImportu.Error,
                        exception = ex.GetFullReport()
                    };
                }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Records RFID tags against each document row in VTbRFIDpol and moves the tags' stored
        /// location. A named user agenda takes its ID from sVP and its RelOP from the caller.
        /// Otherwise both come from the document-type table.
        /// </summary>
        public void UlozTIDs(bool jeKontrolaZdrojoveho, PohodaDoklad doklad, bool recIDsparovano, string NazevUzivatelskeAgendy = null, int RelOPuzAg = 0)
        {
            if (!recIDsparovano)
                pairRecordID(doklad);

            int relAgId;
            int RelOP = 0;
            int idTerminalu = -1;
            if (!string.IsNullOrWhiteSpace(NazevUzivatelskeAgendy))
            {
                relAgId = sqlToOne("SELECT UsrAgId FROM sVP WHERE Nazev = " + NazevUzivatelskeAgendy.ToStringMSSQL()).ParseAsInt(-1);
                RelOP = RelOPuzAg;
            }
            else
            {
                InformaceDokladu idoklad;
                if (jeKontrolaZdrojoveho)
                {
                    // When checking the source, the type of the first original document is used,
                    // so a source made of several documents is typed by its first one.
                    idoklad = PohodaInfo.InformaceDokladu.Find(x => x.typDokladu == doklad.zdrojovy.puvodniDoklady.First().DokladOrig);
                }
                else
                    idoklad = PohodaInfo.InformaceDokladu.Find(x => x.typDokladu == doklad.typDokladu);
                if (idoklad != null)
                {
                    relAgId = idoklad.relAg;
                }
                else
                {
                    relAgId = -1;
                }
                // Receipts get RelOP 1, issues 2 and transfers 3; only a transfer uses the target
                // warehouse ID. A type that is not found leaves RelOP 0.
                switch (idoklad?.smerPohybu)
                {
                    case TypPohybu.Prijem:
                        RelOP = 1;
                        break;
                    case TypPohybu.Vydej:
                        RelOP = 2;
                        idTerminalu = -1;
                        break;
                    case TypPohybu.Prevod:
                        RelOP = 3;
                        idTerminalu = doklad.skladCil.ID;
                        break;
                }
            }

            // Without a known agenda ID nothing is written, not even the tag locations.
            if (relAgId == -1) return;

            foreach (var row in doklad.polozky)
            {
                // Source checks link to the original row IDs, new documents to the new ones, so
                // pairing must have filled the matching field.
                var relPol = jeKontrolaZdrojoveho ? row.PolIDorig : row.PolIDnew;

                // Tags flagged true and tags flagged false are inserted by two statements that
                // build their IN lists with different getCommaList options. Each list gets a
                // trailing value 1. Only rows with VPrNeplatny=0 are affected.
                sqlUpdate($"INSERT INTO VTbRFIDpol (RefAg, VPrRelOP, VPrRelAgId, VPrRefPol, VPrDatum) SELECT VTbRFID.ID, {RelOP},{relAgId},{relPol}, GETDATE() FROM VTbRFID WHERE VTbRFID.VPrTID IN ({Tools.getCommaList(row.TIDs.Where(x => x.Value).Select(y => y.Key).ToList(), true, false, ',')},1) AND VTbRFID.VPrNeplatny=0");
                sqlUpdate($"INSERT INTO VTbRFIDpol (RefAg, VPrRelOP, VPrRelAgId, VPrRefPol, VPrDatum) SELECT VTbRFID.ID, {RelOP},{relAgId},{relPol}, GETDATE() FROM VTbRFID WHERE VTbRFID.VPrTID IN ({Tools.getCommaList(row.TIDs.Where(x => !x.Value).Select(y => y.Key).ToList(), false, false, ',')},1) AND VTbRFID.VPrNeplatny=0");

                // Receipts place the tags in the stock card's warehouse. Transfers place them on
                // the card with the same IDS in the target warehouse. Anything else clears the
                // location to -1 and NULL.
                if (RelOP == 1)
                    sqlUpdate($"UPDATE VTbRFID SET VPrSklad=SKz.RefSklad, VPrID=SKz.ID FROM SKz WHERE SKz.ID={row.SKzID} AND VTbRFID.VPrTID IN ({Tools.getCommaList(row.TIDs.Keys.ToList(), true, false, ',')})  AND VTbRFID.VPrNeplatny=0");
                else if (RelOP == 3)
                    sqlUpdate($"UPDATE VTbRFID SET VPrSklad={idTerminalu}, VPrID=SKz.ID FROM SKz WHERE SKz.IDS={row.SKzIDS.ToStringMSSQL()} AND SKz.RefSklad={idTerminalu} AND VTbRFID.VPrTID IN ({Tools.getCommaList(row.TIDs.Keys.ToList(), true, false, ',')})  AND VTbRFID.VPrNeplatny=0");
                else
                    sqlUpdate("UPDATE VTbRFID SET VPrSklad=-1, VPrID=NULL WHERE VTbRFID.VPrTID IN (" + Tools.getCommaList(row.TIDs.Keys.ToList(), true, false, ',') + ")  AND VTbRFID.VPrNeplatny=0");
            }
        }

        /// <summary>
        /// Shifts Servis on the listed cards and their SKzBuf rows by a large constant. The restore
        /// step touches only rows below -1000, so calling it twice does not add the constant twice.
        /// Example: 5 becomes -999994, is restored to 5, and a second restore leaves 5 alone.
        /// </summary>
        private void OdectiServis(bool odecist, List<int> seznamZasob)
        {
            if (odecist)
            {
                sqlUpdate("UPDATE SKz SET Servis=Servis - 999999 WHERE ID IN (" + Tools.getCommaList(seznamZasob) + ")");
                sqlUpdate("UPDATE SKzBuf SET Servis=Servis - 999999 WHERE RefSKz IN (" + Tools.getCommaList(seznamZasob) + ")");
            }
            else
            {
                sqlUpdate("UPDATE SKz SET Servis=Servis + 999999 WHERE Servis<-1000 AND ID IN (" + Tools.getCommaList(seznamZasob) + ")");
                sqlUpdate("UPDATE SKzBuf SET Servis=Servis + 999999 WHERE Servis<-1000 AND RefSKz IN (" + Tools.getCommaList(seznamZasob) + ")");
            }
        }

        /// <summary>
        /// Makes sure every serial or batch item has a SKzVC record. Missing ones are inserted with
        /// their fields copied from the stock card and the expiry taken from the item. Existing
        /// batch records only get their expiry updated, and only when the item carries one.
        /// </summary>
        private void DoplnEvidencniCislaZInvSeznamu(PohodaDoklad doklad)
        {
            foreach (var pol in doklad.polozky)
            {
                if (pol.typEvCisla == TypEvidencnihoCisla.Zadne || string.IsNullOrWhiteSpace(pol.vCislo)) continue;
                // The lookup uses the trimmed serial. The strictASCII flag of the quoting follows
                // typDB 0.
                object idExistujiciIN = sqlToOne(string.Format("SELECT ID FROM SKzVC WHERE RefAg={0} AND VCislo={1}", pol.SKzID, pol.vCislo.Trim().ToStringMSSQL(strictASCII: nastaveniPohody.typDB == 0)));
                if (idExistujiciIN == null)
                {
                    sqlUpdate(string.Format("INSERT INTO SKzVC (Sel, RefAg, VCislo, StavVC, IDS, Nazev, RefStruct, RelSKzVC, DatExp, Reklam, Servis, mPohoda, Ucetni, Creator, DatCreate, DatSave) " +
                        "SELECT 0,SKz.ID, {0}, 0, SKz.IDS, SKz.Nazev, SKz.Refstruct, SKz.RelSKzVC, {1}, 0,0,0,'@','@',GETDATE(),GETDATE() FROM SKz WHERE SKz.ID={2}",
                                        pol.vCislo.ToStringMSSQL(strictASCII: nastaveniPohody.typDB == 0),
                                           pol.expirace.HasValue ? pol.expirace.Value.ToDateTimeMSSQL(strictASCII: nastaveniPohody.typDB == 0) : "null",
                                                                                                                                       pol.SKzID));
                }
                else
                {
                    if (pol.typEvCisla == TypEvidencnihoCisla.Sarze && pol.expirace.HasValue)
                        sqlUpdate(string.Format("UPDATE SKzVC set DatExp={0} WHERE RefAg={1} AND VCislo={2}", pol.expirace.Value.ToDateTimeMSSQL(strictASCII: nastaveniPohody.typDB == 0), pol.SKzID, pol.vCislo.ToStringMSSQL(strictASCII: nastaveniPohody.typDB == 0)));
                }
            }
        }

        /// <summary>
        /// Writes packing records: one VTbBalni header per labelled package, one VTbBalniPol row
        /// per item share, then DoplnHlavickuBaliku fills each header's documents, address and
        /// weights. Item shares that came from several source documents are split across those
        /// sources first.
        /// </summary>
        public void UlozBalniListy(bool jeKontrolaZdrojoveho, PohodaDoklad doklad, string Uzivatel, string CisloDokladu, bool recIDsparovano, string NazevUzivatelskeAgendy = null)
        {
            if (!recIDsparovano)
                pairRecordID(doklad);

            string nazevAg;
            int RelAgId;

            if (!string.IsNullOrWhiteSpace(NazevUzivatelskeAgendy))
            {
                nazevAg = NazevUzivatelskeAgendy;
                RelAgId = sqlToOne($"SELECT UsrAgId FROM sVP WHERE Nazev = {nazevAg.ToStringMSSQL()}").ParseAsInt(-1);
            }
            else
            {
                InformaceDokladu idoklad;
                if (jeKontrolaZdrojoveho)
                {
                    idoklad = PohodaInfo.InformaceDokladu.Find(x => x.typDokladu == doklad.zdrojovy.puvodniDoklady.First().DokladOrig);
                }
                else
                    idoklad = PohodaInfo.InformaceDokladu.Find(x => x.typDokladu == doklad.typDokladu);
                if (idoklad != null)
                {
                    nazevAg = idoklad.nazevAgendyCZ;
                    RelAgId = idoklad.relAg;
                }
                else
                {
                    nazevAg = "Neznámá agenda";
                    RelAgId = -1;
                }
            }

            // The agenda label gets a suffix naming the source kind, but only for new documents.
            if (!jeKontrolaZdrojoveho && doklad.zdrojovy != null)
            {
                if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_prijata) nazevAg += " dle obj.";
                else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Objednavka_vydana) nazevAg += " k obj.";
                else if (doklad.zdrojovy.typDokladu == TypZdrojovehoDokladu.Faktura_vydana) nazevAg += " k fakt.";
            }


            // Keyed by the package objects themselves. The items' package references are matched
            // to them by Oznaceni, not by reference.
            Dictionary<BalniList, List<PolozkaDokladu>> baliky = new Dictionary<BalniList, List<PolozkaDokladu>>();
            foreach (BalniList balik in doklad.balniListy)
            {
                baliky.Add(balik, new List<PolozkaDokladu>());
            }

            foreach (var polozka in doklad.polozky)
            {
                foreach (BalniListPol balikPolozky in polozka.balniListy)
                {
                    // Splits the package quantity across the item's source groupings in order.
                    // Each grouping gives up to its untransferred remainder, and the last one
                    // takes whatever is left. Example: 8 units over A (5 open) and B (10 open)
                    // gives A 5 and B 3. Groupings after the quantity runs out still get a clone
                    // with 0.
                    if (polozka.puvodniDoklady != null)
                    {
                        double rezervaceMnozstviProPrenos = balikPolozky.Mnozstvi;
                        foreach (var seskupeni in polozka.puvodniDoklady)
                        {
                            PolozkaDokladu novaPolozka = (PolozkaDokladu)polozka.Clone();
                            double noveMnozstvi = 0;
                            if (rezervaceMnozstviProPrenos < seskupeni.Mnozstvi - seskupeni.MnozstviPreneseno || seskupeni == polozka.puvodniDoklady.Last())
                            {
                                noveMnozstvi = rezervaceMnozstviProPrenos;
                                rezervaceMnozstviProPrenos = 0;
                                // MnozstviPreneseno is updated on the shared groupings, so the
                                // next package share of the same item continues where this one
                                // stopped.
                                seskupeni.MnozstviPreneseno += noveMnozstvi;
                            }
                            else
                            {
                                noveMnozstvi = seskupeni.Mnozstvi - seskupeni.MnozstviPreneseno;
                                rezervaceMnozstviProPrenos -= seskupeni.Mnozstvi - seskupeni.MnozstviPreneseno;
                                seskupeni.MnozstviPreneseno += noveMnozstvi;
                            }

                            novaPolozka.mnozstvi = noveMnozstvi;
                            novaPolozka.PolIDorig = seskupeni.IDradkuOrig;
                            // First() throws InvalidOperationException when no package on the
                            // document carries that label.
                            baliky.Where(x => x.Key.Oznaceni == balikPolozky.Oznaceni).First().Value.Add(novaPolozka);
                        }
                    }
                    else
                    {
                        // Without source groupings, the share is copied as is, and a positive
                        // PuvodniID sets the original row ID.
                        PolozkaDokladu novaPolozka = (PolozkaDokladu)polozka.Clone();
                        novaPolozka.mnozstvi = balikPolozky.Mnozstvi;
                        if (balikPolozky.PuvodniID > 0) novaPolozka.PolIDorig = balikPolozky.PuvodniID;
                        baliky.Where(x => x.Key.Oznaceni == balikPolozky.Oznaceni).First().Value.Add(novaPolozka);
                    }
                }
            }

            // True when the count query succeeds, since only a failed query makes sqlToOne return
            // null. An error such as a missing VPrSirka column therefore turns off the dimension
            // columns in the statements below.
            bool jeHmotMereni = sqlToOne("select count(VPrSirka) FROM VTbBalni") != null;

            // Depends on the returned array having at least one column. The failure path of
            // sqlToArray gives a 0×0 array, which turns off VPrUmisteni.
            bool maKlicoveUmisteni = sqlToArray("SELECT TOP 1 ID, VPrUmisteni FROM VTbBalni").GetLength(1) > 0;

            logEvent(0, "ALN-DBG", "UBN", "1", true);
            List<int> doplneno = new List<int>();
            string castiCislaDokladu = CisloDokladu;
            // Without a document number, a source check falls back to the number of the first
            // original document.
            if (string.IsNullOrWhiteSpace(castiCislaDokladu) & jeKontrolaZdrojoveho && doklad.zdrojovy != null && doklad.zdrojovy.puvodniDoklady != null)
            {
                castiCislaDokladu = doklad.zdrojovy.puvodniDoklady.First().CisloOrig;
            }

            foreach (var balik in baliky.Where(x => !string.IsNullOrWhiteSpace(x.Key.Oznaceni)))
            {
                logEvent(0, "ALN-DBG", "UBN", "2", true);
                // A label starting with _ is prefixed with the document number; "_1" on document
                // OV0042 becomes "OV0042_1". Then an open package (VPrUzavreni IS NULL) with that
                // label is looked up, and -1 means none exists.
                if (balik.Key.Oznaceni.StartsWith("_")) balik.Key.Oznaceni = castiCislaDokladu + balik.Key.Oznaceni;

                //kontrola, jestli již existuje záznam balíku
                balik.Key.PohodaID = sqlToOne("SELECT ID FROM VTbBalni WHERE VPrCisloBaliku = " + balik.Key.Oznaceni.ToStringMSSQL() + " AND VPrUzavreni IS NULL").ParseAsInt(-1);

                logEvent(0, "ALN-DBG", "UBN", "3", true);
                // Four statement variants cover whether VPrUmisteni and the dimension columns are
                // present. Existing packages are updated with new weight, time and notes; new ones
                // are inserted with the user as creator.
                if (maKlicoveUmisteni)
                {
                    if (balik.Key.PohodaID > -1)
                    {
                        if (jeHmotMereni)
                            sqlUpdate($"UPDATE VTbBalni SET VPrVahaBrutto={balik.Key.Brutto.ToMSSQL()}, VPrVytvoreno=GETDATE(), VprSirka={balik.Key.SirkaSQL}, VPrHloubka={balik.Key.HloubkaSQL}, VPrVyska={balik.Key.VyskaSQL}, Pozn={balik.Key.Poznamka.ToStringMSSQL()}, VPrUmisteni={balik.Key.Umisteni.ToStringMSSQL()}, VPrCisloZasilky={balik.Key.Zasilka.ToStringMSSQL()} WHERE ID={balik.Key.PohodaID}");
                        else
                            sqlUpdate($"UPDATE VTbBalni SET VPrVahaBrutto={balik.Key.Brutto.ToMSSQL()}, VPrVytvoreno=GETDATE(), Pozn={balik.Key.Poznamka.ToStringMSSQL()}, VPrUmisteni={balik.Key.Umisteni.ToStringMSSQL()}, VPrCisloZasilky={balik.Key.Zasilka.ToStringMSSQL()} WHERE ID={balik.Key.PohodaID}");
                    }
                    else
                    {
                        if (jeHmotMereni)
                            sqlUpdate("INSERT INTO VTbBalni (VPrCisloBaliku,VPrVytvoril,VPrVahaBrutto, VPrVytvoreno, VPrSirka, VPrVyska, VPrHloubka, Pozn, VPrUmisteni, VPrCisloZasilky) " +
                               "VALUES (" + balik.Key.Oznaceni.ToStringMSSQL() + "," + Uzivatel.ToStringMSSQL() + "," + balik.Key.Brutto.ToMSSQL() + ",GETDATE()," + balik.Key.SirkaSQL + "," + balik.Key.VyskaSQL + "," + balik.Key.HloubkaSQL + ", " + balik.Key.Poznamka.ToStringMSSQL() + ", " + balik.Key.Umisteni.ToStringMSSQL() + ", " + balik.Key.Zasilka.ToStringMSSQL() + ")");
                        else
                            sqlUpdate("INSERT INTO VTbBalni (VPrCisloBaliku,VPrVytvoril,VPrVahaBrutto, VPrVytvoreno, Pozn, VPrUmisteni, VPrCisloZasilky) " +
                               "VALUES (" + balik.Key.Oznaceni.ToStringMSSQL() + "," + Uzivatel.ToStringMSSQL() + "," + balik.Key.Brutto.ToMSSQL() + ",GETDATE(), " + balik.Key.Poznamka.ToStringMSSQL() + ", " + balik.Key.Umisteni.ToStringMSSQL() + "," + balik.Key.Zasilka.ToStringMSSQL() + ")");
                        // The new ID is read back by label, relying on at most one open package
                        // per label.
                        balik.Key.PohodaID = sqlToOne("SELECT ID FROM VTbBalni WHERE VPrCisloBaliku = " + balik.Key.Oznaceni.ToStringMSSQL() + " AND VPrUzavreni IS NULL").ParseAsInt(-1);
                    }
                }
                else
                {
                    if (balik.Key.PohodaID > -1)
                    {
                        if (jeHmotMereni)
                            sqlUpdate($"UPDATE VTbBalni SET VPrVahaBrutto={balik.Key.Brutto.ToMSSQL()}, VPrVytvoreno=GETDATE(), VprSirka={balik.Key.SirkaSQL}, VPrHloubka={balik.Key.HloubkaSQL}, VPrVyska={balik.Key.VyskaSQL}, Pozn={balik.Key.Poznamka.ToStringMSSQL()}, VPrCisloZasilky={balik.Key.Zasilka.ToStringMSSQL()} WHERE ID={balik.Key.PohodaID}");
                        else
                            sqlUpdate($"UPDATE VTbBalni SET VPrVahaBrutto={balik.Key.Brutto.ToMSSQL()}, VPrVytvoreno=GETDATE(), Pozn={balik.Key.Poznamka.ToStringMSSQL()}, VPrCisloZasilky={balik.Key.Zasilka.ToStringMSSQL()} WHERE ID={balik.Key.PohodaID}");
                    }
                    else
                    {
                        if (jeHmotMereni)
                            sqlUpdate("INSERT INTO VTbBalni (VPrCisloBaliku,VPrVytvoril,VPrVahaBrutto, VPrVytvoreno, VPrSirka, VPrVyska, VPrHloubka, Pozn, VPrCisloZasilky) " +
                               "VALUES (" + balik.Key.Oznaceni.ToStringMSSQL() + "," + Uzivatel.ToStringMSSQL() + "," + balik.Key.Brutto.ToMSSQL() + ",GETDATE()," + balik.Key.SirkaSQL + "," + balik.Key.VyskaSQL + "," + balik.Key.HloubkaSQL + ", " + balik.Key.Poznamka.ToStringMSSQL() + "," + balik.Key.Zasilka.ToStringMSSQL() + ")");
                        else
                            sqlUpdate("INSERT INTO VTbBalni (VPrCisloBaliku,VPrVytvoril,VPrVahaBrutto, VPrVytvoreno, Pozn, VPrCisloZasilky) " +
                               "VALUES (" + balik.Key.Oznaceni.ToStringMSSQL() + "," + Uzivatel.ToStringMSSQL() + "," + balik.Key.Brutto.ToMSSQL() + ",GETDATE(), " + balik.Key.Poznamka.ToStringMSSQL() + "," + balik.Key.Zasilka.ToStringMSSQL() + ")");
                        balik.Key.PohodaID = sqlToOne("SELECT ID FROM VTbBalni WHERE VPrCisloBaliku = " + balik.Key.Oznaceni.ToStringMSSQL() + " AND VPrUzavreni IS NULL").ParseAsInt(-1);
                    }
                }
                logEvent(0, "ALN-DBG", "UBN", "4", true);
                foreach (var row in balik.Value)
                {
                    // For source checks without a number, each row looks for the source grouping
                    // with its original row ID and takes that grouping's document number. When
                    // several match, the last one wins.
                    castiCislaDokladu = CisloDokladu;
                    if (string.IsNullOrWhiteSpace(castiCislaDokladu) & jeKontrolaZdrojoveho && doklad.zdrojovy != null && doklad.zdrojovy.puvodniDoklady != null)
                    {
                        foreach (var polozkaZdroje in doklad.zdrojovy.polozky)
                        {
                            foreach (var seskupeniZdroje in polozkaZdroje.puvodniDoklady)
                            {
                                if (seskupeniZdroje.IDradkuOrig == row.PolIDorig) castiCislaDokladu = doklad.zdrojovy.puvodniDoklady.First(t => t.IDorig == seskupeniZdroje.IDdokladuOrig).CisloOrig;
                            }
                        }
                    }
                    // Rows with a stock card copy name, text, unit and IDS from SKz. Rows without
                    // one use the item's own name, note and IDS, with NULL unit and serial.
                    if (row.SKzID > 0)
                        sqlUpdate($"INSERT INTO VTbBalniPol (RefAg, VPrRefSKz,VPrNazev,VPrSText,VPrMnozstvi,VPrMJ,VPrRelAgID,VPrCisloDokladu,VPrTypDokladu,VPrRefAgRad, VPrIDS, VPrVCislo, VPrVlozil, VPrVlozeno) " +
                                                $"SELECT  {balik.Key.PohodaID},{row.SKzID}, SKz.Nazev, SKz.SText, {row.mnozstvi.ToMSSQL()},SKz.MJ,{RelAgId},{castiCislaDokladu.ToStringMSSQL()},{nazevAg.ToStringMSSQL()},{(jeKontrolaZdrojoveho ? row.PolIDorig : row.PolIDnew)},SKz.IDS,{row.vCislo.ToStringMSSQL()},{Uzivatel.ToStringMSSQL()},GETDATE() FROM SKz WHERE ID={row.SKzID}");
                    else
                        sqlUpdate($"INSERT INTO VTbBalniPol (RefAg, VPrRefSKz,VPrNazev,VPrSText,VPrMnozstvi,VPrMJ,VPrRelAgID,VPrCisloDokladu,VPrTypDokladu,VPrRefAgRad, VPrIDS, VPrVCislo, VPrVlozil, VPrVlozeno) " +
                                                $"VALUES ({balik.Key.PohodaID},{row.SKzID}, {row.nazev.ToStringMSSQL()},{row.poznamka.ToStringMSSQL()}, {row.mnozstvi.ToMSSQL()},null,{RelAgId},{castiCislaDokladu.ToStringMSSQL()},{nazevAg.ToStringMSSQL()},{(jeKontrolaZdrojoveho ? row.PolIDorig : row.PolIDnew)},{row.SKzIDS.ToStringMSSQL()},null,{Uzivatel.ToStringMSSQL()},GETDATE())");
                    logEvent(0, "ALN-DBG", "UBN", "5", true);
                }
                // Collects each package once, so headers are refilled after all their rows are
                // written, not once per row.
                if (!doplneno.Contains(balik.Key.PohodaID))
                    doplneno.Add(balik.Key.PohodaID);
                logEvent(0, "ALN-DBG", "UBN", "6", true);
            }
            logEvent(0, "ALN-DBG", "UBN", "7", true);
            foreach (int idBaliku in doplneno)
            {
                logEvent(0, "ALN-DBG", "UBN", "8", true);
                DoplnHlavickuBaliku(idBaliku, doklad.jinePoleHmotnost);
            }
        }
        /// <summary>
        /// Fills a package header from its rows. The distinct document types and numbers go into
        /// two comma lists. A single shared delivery address is copied in, or blanks are written
        /// when the documents' addresses differ or none can be read. Then the weights are filled.
        /// </summary>
        private void DoplnHlavickuBaliku(int idBaliku, string jinePoleHmotnost = null)
        {
            List<string> dokladySeznam = new List<string>();
            List<string> cislaDokladuSeznam = new List<string>();

            bool adresySeLisi = false;
            Adresa dodaciAdresa = null;
            string[,] polozkyBaliku = sqlToArray($"SELECT DISTINCT VPrCisloDokladu, VPrTypDokladu, VPrRelAgID, VPrRefAgRad FROM VTbBalniPol WHERE VTbBalniPol.VPrRelAgID is not null AND VTbBalniPol.RefAg={idBaliku}");
            for (int i = 0; i < polozkyBaliku.GetLength(0); i++)
            {
                if (!String.IsNullOrWhiteSpace(polozkyBaliku[i, 1]) && !dokladySeznam.Contains(polozkyBaliku[i, 1])) dokladySeznam.Add(polozkyBaliku[i, 1]);
                if (!String.IsNullOrWhiteSpace(polozkyBaliku[i, 0]) && !cislaDokladuSeznam.Contains(polozkyBaliku[i, 0])) cislaDokladuSeznam.Add(polozkyBaliku[i, 0]);

                // The row's agenda ID selects the document table. Rows whose agenda is unknown or
                // has no table add to the lists but not to the address check.
                var idoklad = PohodaInfo.InformaceDokladu.Find(x => x.relAg == polozkyBaliku[i, 2].ParseAsInt(-1));
                if (idoklad == null || string.IsNullOrWhiteSpace(idoklad.tabulka))
                {
                    continue;
                }
                string tabulka = idoklad.tabulka;
                string com;
                // PH takes its main address columns; other tables take the second address set (…2
                // columns).
                if (tabulka == "PH") com = "SELECT " + tabulka + ".Firma, " + tabulka + ".Jmeno, " + tabulka + ".Ulice, " + tabulka + ".PSC, " + tabulka + ".Obec, " + tabulka + ".RefZeme FROM " + tabulka + "pol LEFT JOIN " + tabulka + " on " + tabulka + ".ID=" + tabulka + "pol.RefAg WHERE " + tabulka + "pol.ID=" + polozkyBaliku[i, 3];
                else com = "SELECT " + tabulka + ".Firma2, " + tabulka + ".Jmeno2, " + tabulka + ".Ulice2, " + tabulka + ".PSC2, " + tabulka + ".Obec2, " + tabulka + ".RefZeme2 FROM " + tabulka + "pol LEFT JOIN " + tabulka + " on " + tabulka + ".ID=" + tabulka + "pol.RefAg WHERE " + tabulka + "pol.ID=" + polozkyBaliku[i, 3];
                string[,] req = sqlToArray(com);
                if (req.GetLength(0) == 0) continue;
                Adresa adresa = new Adresa { firma = req[0, 0], jmeno = req[0, 1], ulice = req[0, 2], psc = req[0, 3], obec = req[0, 4], refZeme = req[0, 5].ParseAsInt(-1) };
                // The first readable address is kept. The first one that differs ends the loop, so
                // rows after it are not added to the two lists.
                if (dodaciAdresa == null) dodaciAdresa = adresa;
                else if (!dodaciAdresa.Equals(adresa))
                {
                    adresySeLisi = true;
                    break;
                }
            }

            // Non-short-circuit | is harmless here; both operands are plain values.
            if (dodaciAdresa == null | adresySeLisi)
                dodaciAdresa = new Adresa();

            sqlUpdate($"UPDATE VTbBalni SET VPrDoklady={Tools.getCommaList(dokladySeznam, false, false, ',').ToStringMSSQL()}, VPrCislaDokladu={Tools.getCommaList(cislaDokladuSeznam, false, false, ',').ToStringMSSQL()}, VPrFirma2={dodaciAdresa.firma.ToStringMSSQL()}, VPrJmeno2={dodaciAdresa.jmeno.ToStringMSSQL()},VPrUlice2={dodaciAdresa.ulice.ToStringMSSQL()},VPrpsc2={dodaciAdresa.psc.ToStringMSSQL()},VProbec2={dodaciAdresa.obec.ToStringMSSQL()},RefVPrzeme2={dodaciAdresa.refZeme.ToString()} WHERE ID={idBaliku}");
            // Net weight is the sum of row quantity × the card's Hmotnost, or the column named by
            // jinePoleHmotnost. Rows without a stock card drop out of the join and add nothing.
            sqlUpdate($"UPDATE VTbBalni SET VPrVahaNetto= (SELECT SUM(VTbBalnipol.VPrMnozstvi*SKz.{(string.IsNullOrWhiteSpace(jinePoleHmotnost) ? "Hmotnost" : jinePoleHmotnost)}) FROM VTbBalnipol join SKz ON SKz.ID=VTbBalniPol.VPrRefSKz AND VTbBalnipol.RefAg=VTbBalni.ID) WHERE VTbBalni.ID={idBaliku}");
            // Gross weight is set to net only when it is 0, so a weight entered in UlozBalniListy
            // is kept.
            sqlUpdate($"UPDATE VTbBalni SET VPrVahaBrutto=VPrVahaNetto WHERE VPrVahaBrutto=0 AND VTbBalni.ID={idBaliku}");
        }

        /// <summary>
        /// Only typDB 3 can check users; a client error gives null rather than an exception.
        /// </summary>
        public PrihlasenyUzivatel overUzivatele(string jmeno, string heslo, string pin, List<int> potrebneRole = null, bool vsechnyRole = false, string appName = null, string dbName = null, int secToWaitForExit = 20)
        {
            if (nastaveniPohody != null && nastaveniPohody.typDB == 3)
            {
                try
                {
                    return xGC.overUzivatele(jmeno, heslo, pin, potrebneRole, vsechnyRole, appName, dbName, secToWaitForExit);
                }
                catch (Exception) { return null; }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Turns a report specification into print jobs. A text containing "select" (any case) is
        /// first run as a query with #DOKLADID#, #ZDROJID#, #ADID# and #T# filled in, and its
        /// single value becomes the specification. A failed query gives an empty list.
        /// </summary>
        public List<TiskInfo> GetSestavyToPrint(string retezec, int idVytvorenehoDokladu, int idZdrojovehoDokladu, int idAdresare, TypDokladu typDokladu, string defPrinter, int idTerminalu = -1)
        {
            if (retezec.ToLower().Contains("select"))
            {
                string sql = retezec
                 .Replace("#DOKLADID#", idVytvorenehoDokladu.ToString())
                 .Replace("#ZDROJID#", idZdrojovehoDokladu.ToString())
                 .Replace("#ADID#", idAdresare.ToString())
                 .Replace("#T#", idTerminalu.ToString());
                sqlToOne(sql, out retezec, "");
            }
            List<TiskInfo> tisky = new List<TiskInfo>();
            if (retezec == null) return tisky;
            // Each comma-separated entry is [copies x]reportID[@printer]. For example,
            // "2x15@Laser,7" gives report 15 twice on Laser and report 7 once on defPrinter.
            string[] pole = retezec.Split(',');
            foreach (string sest in pole)
            {
                try
                {
                    int pocetKopii = 1;
                    int id = 0;
                    string printer = defPrinter;
                    // The x form is used only when the text before the first 'x' parses to a
                    // non-zero count. Otherwise the entry is read as ID[@printer] or as a bare ID.
                    if (sest.Contains("x") && Tools.parseInt0(sest.Split('x')[0]) != 0)
                    {
                        pocetKopii = Tools.parseInt0(sest.Split('x')[0]);
                        string zbytek = sest.Substring(sest.IndexOf('x') + 1);
                        if (zbytek.Contains("@"))
                        {
                            id = Tools.parseInt0(zbytek.Split('@')[0]);
                            printer = zbytek.Substring(zbytek.IndexOf('@') + 1);
                        }
                        else
                        {
                            id = Tools.parseInt0(zbytek);
                        }
                    }
                    else
                    {
                        if (sest.Contains("@") && Tools.parseInt0(sest.Split('@')[0]) != 0)
                        {
                            id = Tools.parseInt0(sest.Split('@')[0]);
                            printer = sest.Substring(sest.IndexOf('@') + 1);
                        }
                        else
                        {
                            id = Tools.parseInt0(sest);
                        }
                    }
                    // Entries with no valid ID or no copies are dropped silently, and a parse
                    // exception skips just that entry.
                    if (pocetKopii > 0 && id > 0)
                    {
                        tisky.Add(new TiskInfo(typDokladu, idVytvorenehoDokladu, id, printer, pocetKopii));
                    }
                }
                catch { }
            }
            return tisky;
        }

        public bool vytiskniDoklad(TiskInfo tiskInfo, string dbName = null, string user = null, string pass = null, string appNote = "plusSystem - tisk dokladu", string xmlFolder = null)
        {
            var tisky = new List<TiskInfo>() { tiskInfo };
            return vytiskniDoklad(tisky, dbName, user, pass, appNote, xmlFolder);
        }
        /// <summary>
        /// Only typDB 3 can print; a client exception becomes false.
        /// </summary>
        public bool vytiskniDoklad(List<TiskInfo> tiskInfo, string dbName = null, string user = null, string pass = null, string appNote = "plusSystem - tisk dokladu", string xmlFolder = null)
        {
            if (nastaveniPohody != null && nastaveniPohody.typDB == 3)
            {
                try
                {
                    return xGC.vytiskniDoklad(tiskInfo, dbName, user, pass);
                }
                catch { return false; }
            }
            else throw new NotImplementedException();
        }

        public List<string> nactiDostupneTiskarny(bool iPresmerovane = false)
        {
            if (nastaveniPohody != null && nastaveniPohody.typDB == 3)
            {
                try
                {
                    return xGC.nactiDostupneTiskarny();
                }
                catch { return null; }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Parks the document through the client; only typDB 3 is served, and errors become false.
        /// </summary>
        public bool odlozDoklad(PohodaDoklad doklad)
        {
            if (nastaveniPohody != null && nastaveniPohody.typDB == 3)
            {
                try
                {
                    return xGC.odlozDoklad(doklad);
                }
                catch { return false; }
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Price of one component inside a set for a customer. It uses the customer's price list
        /// when AD.CenyIDS points to one, otherwise the list with RelTpCeny=0. The amount is then
        /// converted to the document currency and split into net and gross.
        /// </summary>
        public Cena getPriceFromKompletForCustomer(int kompletID, int itemID, int customerID, int menaID, string domaciMena, double kurz, bool noVAT)
        {
            string sql;
            string mena = "";
            double cena = 0;
            bool sdph = false;
            int sazbaDPH = 0;
            double kurzHlava = 1;
            int menaCeny = -1;
            int zaokrouhleni = 0;
            string cenovaSkupina = "";
            double bezDPH = 0;
            double cenaSDPH = 0;
            string idsCeny = "";

            int skCenyID = -1;

            if (customerID > -1)
            {
                var cenikOdberatele = sqlToArray($"SELECT SkCeny.ID FROM AD, SkCeny WHERE SkCeny.ids=ad.CenyIDS and ad.id={customerID}");
                if (cenikOdberatele.GetLength(0) > 0)
                {
                    skCenyID = cenikOdberatele[0, 0].ParseAsInt(-1);
                }
            }

            // Columns: 0 price, 1/4 VAT-inclusive flag (list / group), 2/5 currency, 3 group
            // override flag, 6 VAT class, 7/8 rounding, 9/10 list rate. The query must return a
            // row, because res[0,…] is read without a length check.
            if (skCenyID == -1)
                sql = "SELECT SKzCnPol.ProdejC, SKCeny.SDPH, skCeny.RefCm, skcspol.UpravSEx, skcspol.sDPH, skcspol.refcm, skz.reldphp, skceny.RelTpZkr,skcspol.RelTpZkr,skceny.cmkurs ,skcspol.cmkurs FROM skz, skcspol, SKzCnPol, SkCeny where SkCeny.id=SKzCnPol.RefSkCeny and skceny.id=skcspol.refskceny and skz.refskskup=skcspol.refag and skz.id=" + itemID + " and SkCeny.id=SKzCnPol.RefSkCeny and skceny.RelTpCeny=0 AND SKzCnPol.RefAg=" + kompletID;
            else
                sql = "SELECT SKzCnPol.ProdejC, SKCeny.SDPH, skCeny.RefCm, skcspol.UpravSEx, skcspol.sDPH, skcspol.refcm, skz.reldphp, skceny.RelTpZkr,skcspol.RelTpZkr,skceny.cmkurs ,skcspol.cmkurs FROM skz, skcspol, SKzCnPol, SkCeny where SkCeny.id=SKzCnPol.RefSkCeny and SkCeny.id=SKcsPol.RefSkCeny and skz.refskskup=skcspol.refag and skz.id=" + itemID + "  and skceny.id=" + skCenyID + " AND SKzCnPol.RefAg=" + kompletID;

            var res = sqlToArray(sql);
            // When the stock group overrides the list, currency, VAT flag, rounding and rate come
            // from the group row instead of the list.
            bool upravaSkupiny = res[0, 3].ParseAsBool(false);
            if (upravaSkupiny)
            {
                if (res[0, 10] != "") kurzHlava = res[0, 10].ParseAsDouble();
                menaCeny = res[0, 5].ParseAsInt(-1);
                sdph = res[0, 4].ParseAsBool(false);
                zaokrouhleni = res[0, 8].ParseAsInt(-1);
            }
            else
            {
                if (res[0, 9] != "") kurzHlava = res[0, 9].ParseAsDouble();
                sdph = res[0, 1].ParseAsBool(false);
                menaCeny = res[0, 2].ParseAsInt(-1);
                zaokrouhleni = res[0, 7].ParseAsInt(-1);
            }
            mena = domaciMena;

            // int.Parse throws if the VAT class column is empty.
            sazbaDPH = int.Parse(res[0, 6]);

            var kodMenyCeny = sqlToArray("SELECT kod from scmeny where id=" + menaCeny);
            if (kodMenyCeny.GetLength(0) > 0) mena = kodMenyCeny[0, 0];

            string aktKod = "";
            var kodMenyDokladu = sqlToArray("SELECT kod FROM sCMeny WHERE iD=" + menaID);
            if (kodMenyDokladu.GetLength(0) > 0)
            {
                aktKod = kodMenyDokladu[0, 0];
            }


            cena = res[0, 0].ParseAsDouble(0);
            // Currency cases: same currency, no change. Foreign price on a domestic document:
            // multiply by the list rate, 10 at 25 gives 250. Domestic price on a foreign document:
            // divide by the document rate, 250 at 25 gives 10. Two different foreign currencies:
            // go through the domestic amount, 10 × 22 / 25 = 8.8.
            if (menaCeny == menaID)
            {
                //nic
            }
            else if (menaCeny != -1 && menaID == -1)
            {
                cena *= kurzHlava;
                menaCeny = -1;
                mena = domaciMena;
            }
            else if (menaCeny == -1 && menaID > -1)
            {
                cena /= kurz;
                menaCeny = menaID;
                mena = aktKod;
            }
            else if (menaCeny != -1 && menaID > -1 && menaCeny != menaID)
            {
                cena *= kurzHlava;
                cena /= kurz;
                menaCeny = menaID;
                mena = aktKod;
            }

            // For a VAT-inclusive price the factor becomes the inverse rounded to 4 places. At 21
            // % that is 0.8264, so 121 gross gives a net of 99.9944. With noVAT the net value
            // becomes the price and the rate drops to the zero class.
            double koefDPH = 1 + sazbyDPH[(SazbaDPH)sazbaDPH];
            if (sdph)
            {
                koefDPH = Math.Round(1 / koefDPH, 4);
                if (noVAT)
                {
                    cena = cena * koefDPH;
                    cena = cena.MyRound(-zaokrouhleni);
                    bezDPH = cena;
                    cenaSDPH = cena;
                    sdph = false;
                    sazbaDPH = (int)SazbaDPH.Nulova;
                }
                else
                {
                    cena = cena.MyRound(-zaokrouhleni);
                    bezDPH = cena * koefDPH;
                    cenaSDPH = cena;
                }
            }
            else
            {
                cena = cena.MyRound(-zaokrouhleni);
                if (noVAT)
                {
                    bezDPH = cena;
                    cenaSDPH = cena;
                    sazbaDPH = (int)SazbaDPH.Nulova;
                }
                else
                {
                    bezDPH = cena;
                    cenaSDPH = cena * koefDPH;
                }
            }
            return new Cena(jednotkovaCena: cena,
                sazbaDPH: sazbaDPH,
                procentaDPH: sazbyDPH[(SazbaDPH)sazbaDPH] * 100,
                sDPH: sdph,
                sleva: 0,
                idCiziMena: menaCeny,
                infoCenovaSkupina: cenovaSkupina,
                infoCena: bezDPH,
                infoCenaSDPH: cenaSDPH,
                infoSazbaDPH: "",
                infoKodCM: mena, jeIndividualniCena: false);
        }
        /// <summary>
        /// Returns the serial or batch state of a stock card. An existing SKzVC record gives its
        /// type, stock minus Reklam, expiry and the warehouse's SkMinus. Without one the serial is
        /// new: the type and SkMinus come from the card, the stock is 0 and the expiry is the one
        /// passed in.
        /// </summary>
        public VCinfo zjistiInfoVC(int SKzID, string serial, DateTime? exp = null)
        {
            string[,] slinfo = sqlToArray($"SELECT SKzVC.RelSKzVc, SKzVC.VCislo, SKzVC.StavVC-SKzVC.Reklam, SKzVC.DatExp, sSklad.SkMinus FROM SKzVC, SKz, sSklad WHERE SKzVC.RefAg={SKzID} AND SKzVC.VCislo={serial.ToStringMSSQL(strictASCII: IsMDB())} AND SKzVC.RefAg=SKz.ID AND SKz.RefSklad=sSklad.ID");
            VCinfo vcInfo = new VCinfo();

            if (slinfo.GetLength(0) > 0) //registrace existuje
            {
                vcInfo.TypVC = Tools.parseInt1(slinfo[0, 0]);
                vcInfo.VCislo = slinfo[0, 1];
                vcInfo.StavVC = Tools.parseDouble(slinfo[0, 2]);
                vcInfo.SkMinus = Tools.parseBool(slinfo[0, 4]);
                if (DateTime.TryParse(slinfo[0, 3], out DateTime expirace)) vcInfo.Expirace = expirace;
            }
            else //registrace neexistuje -> jedná se o PŘÍJEM [do] neexistující VC nebo SN/šarže
            {
                // This branch expects the card to exist; slinfo[0,…] is read without a length
                // check.
                slinfo = sqlToArray($"SELECT SKz.RelSKzVc, sSklad.SkMinus FROM SKz, sSklad WHERE SKz.ID={SKzID} AND sSklad.ID=SKz.RefSklad");

                vcInfo.TypVC = Tools.parseInt1(slinfo[0, 0]);
                vcInfo.VCislo = serial;
                vcInfo.StavVC = 0;
                vcInfo.Expirace = exp;
                vcInfo.SkMinus = Tools.parseBool(slinfo[0, 1]);
            }
            return vcInfo;
        }

        /// <summary>
        /// Purchase price of a stock card in the document currency, with net and gross split. Sets
        /// and derivatives are summed from their components, and other cards read their card or
        /// supplier price.
        /// </summary>
        public Cena zjistiNakupniCenu(int SKzID, int ADID, int menaID, string domaciMena, double kurz, bool prepocetNaDPH0)
        {
            double navrat = 0;
            string kodCM = "";
            string kodAktualni = "";
            double navratSDPH = 0;
            double navratBezDPH = 0;
            string infoSazbaDPH = "";
            double kurzCeniku = 1;
            string vCS = "Nákupní";
            int sazbaDPH = 0;
            int CMID = -1;
            bool sdph = false;

            // A zero rate is replaced by 1, so the divisions below never divide by zero.
            if (kurz == 0) kurz = 1;

            int relSkTyp = -1;
            var typRow = sqlToArray("SELECT SKz.RelSkTyp FROM SKz WHERE  ID=" + SKzID);
            if (typRow.GetLength(0) > 0) relSkTyp = Tools.parseInt1(typRow[0, 0]);

            // Component prices are computed by recursion and multiplied by their quantities, e.g.
            // 2 × 100 + 1 × 50 gives an infoCena of 250. jednotkovaCena stays 0, so only the info
            // fields carry the sum.
            if (Tools.isIN(relSkTyp, (int)TypZasoby.Komplet, (int)TypZasoby.Derivat))
            {
                var subrows = sqlToArray($"SELECT SKzPol.RefSKz, SKzPol.ID, SKzPol.Mnozstvi FROM SKzPol WHERE SKzPol.RefAg={SKzID} AND SKzPol.RelTypPol=0 ORDER BY SKzPol.OrderFld");
                for (int k = 0; k < subrows.GetLength(0); k++)
                {
                    int idPolozkyKompletu = int.Parse(subrows[k, 1]);
                    int idZasoby = int.Parse(subrows[k, 0]);
                    double mnozstviPolozky = subrows[k, 2].ParseAsDouble();


                    var subLine = zjistiNakupniCenu(idZasoby, ADID, menaID, domaciMena, kurz, prepocetNaDPH0);
                    if (subLine.idCiziMena != -1)
                    {
                        subLine.infoKodCM = sqlToOne("SELECT kod from scmeny where id=" + subLine.idCiziMena);
                    }
                    // Components in different currencies cannot be summed, so a zero price
                    // labelled "více"/"měn" is returned.
                    if (kodAktualni != "" && kodAktualni != subLine.infoKodCM)
                    {
                        return new Cena(jednotkovaCena: 0,
                                        sazbaDPH: 0,
                                        procentaDPH: 0,
                                        sDPH: false,
                                        sleva: 0,
                                        idCiziMena: -1,
                                        infoCenovaSkupina: "více",
                                        infoCena: 0,
                                        infoCenaSDPH: 0,
                                        infoSazbaDPH: "",
                                        infoKodCM: "měn",
                                        jeIndividualniCena: false);
                    }
                    kodAktualni = subLine.infoKodCM;
                    navratBezDPH += (subLine.infoCena * mnozstviPolozky);
                    navratSDPH += subLine.infoCenaSDPH * mnozstviPolozky;
                    infoSazbaDPH = "s DPH";
                }
                return new Cena(jednotkovaCena: navrat,
                                sazbaDPH: sazbaDPH,
                                procentaDPH: 0,
                                sDPH: sdph,
                                sleva: 0,
                                idCiziMena: CMID,
                                infoCenovaSkupina: vCS,
                                infoCena: navratBezDPH,
                                infoCenaSDPH: navratSDPH,
                                infoSazbaDPH: infoSazbaDPH,
                                infoKodCM: kodAktualni,
                                jeIndividualniCena: false);
            }
            else
            {
                // Columns: 0 net card price, 1 gross card price, 2 card foreign price, 3 group
                // currency, 4 group VAT flag, 5 VAT class, 6 rate per unit (cmkurs/cmmnoz).
                var row = sqlToArray("SELECT skz.nakupC, skz.NakupDPH, SKz.NakupCM, SkCs.RefCm, SkCS.SDPHNC, skz.reldphn, skcs.cmkurs/skcs.cmmnoz FROM SKz,skcs where skz.refSkSkup=skcs.id and skz.id=" + SKzID);

                sdph = row[0, 4].ParseAsBool();

                if (row[0, 6] != "") kurzCeniku = row[0, 6].ParseAsDouble();
                sazbaDPH = row[0, 5].ParseAsInt(0);
                CMID = row[0, 3].ParseAsInt(-1);
                navrat = 0;

                // A group with a currency uses the foreign price; otherwise the gross or net price
                // is picked by the group's VAT flag.
                if (CMID > -1)
                {
                    navrat = row[0, 2].ParseAsDouble();
                }
                else
                {
                    if (sdph)
                    {
                        navrat = row[0, 1].ParseAsDouble();
                    }
                    else
                    {
                        navrat = row[0, 0].ParseAsDouble();
                    }
                }

                // A supplier-specific row in SKzNC overrides price, currency, rate and VAT flag.
                // Its price is per MJkoefEAN units, so 120 with 12 gives 10. A failed TryParse
                // leaves the factor 0, and then the price is not divided.
                if (ADID > -1)
                {
                    var ncdata = sqlToArray("SELECT SKzNC.NakupC, RefCM, SDPH, cmkurs, MJkoefEAN FROM SKzNC Where RefAd=" + ADID + " And RefAg=" + SKzID);
                    if (ncdata.GetLength(0) > 0)
                    {
                        navrat = Tools.parseDouble(ncdata[0, 0]);
                        double koef = 1.0;
                        double.TryParse(ncdata[0, 4], out koef);
                        if (koef != 0) navrat /= koef;
                        CMID = Tools.parseInt1(ncdata[0, 1]);
                        if (ncdata[0, 3] != "" && CMID > 0) kurzCeniku = Tools.parseDouble(ncdata[0, 3]);
                        sdph = Tools.parseBool(ncdata[0, 2]);
                    }
                }

                // Currency ID 0 is treated as no currency, -1.
                if (CMID == 0) CMID = -1;
                kodCM = sqlToOne("SELECT kod FROM sCMeny WHERE ID=" + CMID);
                kodAktualni = sqlToOne("SELECT kod FROM sCMeny WHERE ID=" + menaID);
                // Same four currency cases as the sales price, but the no-change case requires a
                // supplier (ADID > -1).
                if (ADID > -1 && menaID == CMID)
                {
                    //nic
                }
                else if (CMID != -1 && menaID == -1)
                {
                    navrat *= kurzCeniku;
                    CMID = -1;
                    kodCM = domaciMena;
                }
                else if (CMID == -1 && menaID > -1)
                {
                    navrat /= kurz;
                    kodCM = kodAktualni;
                }
                else if (CMID != -1 && menaID > -1 && CMID != menaID)
                {
                    navrat *= kurzCeniku;
                    navrat /= kurz;
                    kodCM = kodAktualni;
                }

                // Same VAT split as getPriceFromKompletForCustomer, without rounding.
                // prepocetNaDPH0 turns a gross price into a zero-rate net price.
                double koefDPH = 1 + sazbyDPH[(SazbaDPH)sazbaDPH];
                if (sdph)
                {
                    koefDPH = Math.Round(1 / koefDPH, 4);
                    if (prepocetNaDPH0)
                    {
                        navrat = navrat * koefDPH;
                        navratBezDPH = navrat;
                        navratSDPH = navrat;
                        sdph = false;
                        sazbaDPH = (int)SazbaDPH.Nulova;
                    }
                    else
                    {
                        navratBezDPH = navrat * koefDPH;
                        navratSDPH = navrat;
                    }
                }
                else
                {
                    if (prepocetNaDPH0)
                    {
                        navratBezDPH = navrat;
                        navratSDPH = navrat;
                        sazbaDPH = (int)SazbaDPH.Nulova;
                    }
                    else
                    {
                        navratBezDPH = navrat;
                        navratSDPH = navrat * koefDPH;
                    }
                }
                // The label is the rate times 100 with a percent sign, e.g. "s DPH 21%".
                infoSazbaDPH = "s DPH " + (sazbyDPH[(SazbaDPH)sazbaDPH] * 100).ToString() + "%";


                return new Cena(jednotkovaCena: navrat,
                                    sazbaDPH: sazbaDPH,
                                    procentaDPH: sazbyDPH[(SazbaDPH)sazbaDPH] * 100,
                                    sDPH: sdph,
                                    sleva: 0,
                                    idCiziMena: CMID,
                                    infoCenovaSkupina: vCS,
                                    infoCena: navratBezDPH,
                                    infoCenaSDPH: navratSDPH,
                                    infoSazbaDPH: infoSazbaDPH,
                                    infoKodCM: kodCM,
                                    jeIndividualniCena: false);
            }
        }
        /// <summary>
        /// Selling price of a stock card. It starts from the base list, then applies the customer
        /// or fixed list, then individual discounts or prices, then the cheapest valid price
        /// action, then the currency conversion, VAT and rounding. Set types add up their
        /// components instead.
        /// </summary>
        public Cena zjistiProdejniCenu(int SKzID, int ADID, int menaID, string domaciMena, double kurz, bool prepocetNaDPH0, bool uvadetSlevu, int fixHladina = -1, bool prednostInd = false)
        {
            string navratVCS = "";
            double navrat = 0;
            bool sdph = false;
            int sazbaDPH = 0;
            double navratSleva = 0;
            int CMID = -1;
            string kodCM = "";
            double navratBezDPH = 0;
            double navratSDPH = 0;
            string infoSazbaDPH = "";
            int relSkTyp = -1;
            bool jeSlovenskaVerze = false;

            // Any localization other than CZ turns on jeSlovenskaVerze. That reverses the rate
            // direction: conversion to domestic divides by the list rate and conversion to a
            // foreign currency multiplies by the document rate.
            var lokalizace = sqlToArray("SELECT LC from Verze");
            if (lokalizace.GetLength(0) > 0)
            {
                if (lokalizace[0, 0] != "CZ")
                    jeSlovenskaVerze = true;
            }

            var typRow = sqlToArray("SELECT SKz.RelSkTyp FROM SKz WHERE  ID=" + SKzID);
            if (typRow.GetLength(0) > 0) relSkTyp = Tools.parseInt1(typRow[0, 0]);

            bool jeIndividualniSleva = false;

            if (relSkTyp == (int)TypZasoby.Komplet || relSkTyp == (int)TypZasoby.Souprava)
            {
                var subrows = sqlToArray($"SELECT SKzPol.RefSKz, SKzPol.ID, SKzPol.Mnozstvi FROM SKzPol WHERE  SKzPol.Mnozstvi<>0 and SKzPol.RefAg={SKzID} AND SKzPol.RelTypPol=0 ORDER BY SKzPol.OrderFld");
                for (int k = 0; k < subrows.GetLength(0); k++)
                {
                    var mnoz = subrows[k, 2].ParseAsDouble();
                    int idPolozkyKompletu = int.Parse(subrows[k, 1]);
                    int idZasoby = int.Parse(subrows[k, 0]);
                    Cena subLine;
                    // Komplet components use the price stored on the set row for that customer;
                    // Souprava components are priced again by recursion. Their net and gross
                    // amounts are summed, and jednotkovaCena stays 0.
                    if (relSkTyp == (int)TypZasoby.Komplet) subLine = getPriceFromKompletForCustomer(idPolozkyKompletu, idZasoby, ADID, menaID, domaciMena, kurz, prepocetNaDPH0);
                    else subLine = zjistiProdejniCenu(idZasoby, ADID, menaID, domaciMena, kurz, prepocetNaDPH0, uvadetSlevu, fixHladina, prednostInd);
                    if (subLine.idCiziMena != -1)
                    {
                        var kodMeny = sqlToArray("SELECT kod from scmeny where id=" + subLine.idCiziMena);
                        if (kodMeny.GetLength(0) > 0) subLine.infoKodCM = kodMeny[0, 0];
                    }
                    if (kodCM != "" && kodCM != subLine.infoKodCM)
                    {
                        return new Cena(jednotkovaCena: 0,
                                        sazbaDPH: 0,
                                        procentaDPH: 0,
                                        sDPH: false,
                                        sleva: 0,
                                        idCiziMena: -1,
                                        infoCenovaSkupina: "více",
                                        infoCena: 0,
                                        infoCenaSDPH: 0,
                                        infoSazbaDPH: "",
                                        infoKodCM: "měn",
                                        jeIndividualniCena: false);
                    }
                    kodCM = subLine.infoKodCM;
                    navratBezDPH += (subLine.infoCena * mnoz);
                    navratSDPH += (subLine.infoCenaSDPH * mnoz);
                    infoSazbaDPH = "s DPH";
                }
                return new Cena(jednotkovaCena: navrat,
                                sazbaDPH: sazbaDPH,
                                procentaDPH: 0,
                                sDPH: sdph,
                                sleva: 0,
                                idCiziMena: CMID,
                                infoCenovaSkupina: navratVCS,
                                infoCena: navratBezDPH,
                                infoCenaSDPH: navratSDPH,
                                infoSazbaDPH: infoSazbaDPH,
                                infoKodCM: kodCM,
                                jeIndividualniCena: false);
            }
            else
            {
                // Columns: 0 price, 1 list VAT flag, 2 VAT class, 3 list currency, 4 list IDS, 5
                // group override, 6/7 group VAT flag and currency, 8/9 rounding, 10/11 rate per
                // unit.
                var row = sqlToArray("SELECT skzcn.ProdejC, skceny.sdph, skz.reldphp, skceny.refcm, skceny.ids, skcspol.UpravSEx, skcspol.sDPH, skcspol.refcm, skceny.RelTpZkr,skcspol.RelTpZkr,skceny.cmkurs/skceny.cmmnoz ,skcspol.cmkurs/skcspol.cmmnoz from skcspol, skzcn, skceny, skz where skz.refskskup=skcspol.refag and skcspol.refskceny=skceny.id and skz.id=skzcn.refag and skzcn.refskceny=skceny.id and skceny.relTpCeny=0 and skzcn.refag=" + SKzID);
                // A card without a base-list price gets the "NESYNC" marker with zero price
                // instead of an exception.
                if (row.GetLength(0) == 0) return new Cena(jednotkovaCena: 0,
                                                           sazbaDPH: 0,
                                                           procentaDPH: 0,
                                                           sDPH: false,
                                                           sleva: 0,
                                                           idCiziMena: -1,
                                                           infoCenovaSkupina: "NESYNC",
                                                           infoCena: 0,
                                                           infoCenaSDPH: 0,
                                                           infoSazbaDPH: "",
                                                           infoKodCM: "",
                                                           jeIndividualniCena: false);
                navratVCS = row[0, 4];
                bool upravaSkupiny = row[0, 5].ParseAsBool();
                navratSleva = 0;
                double kurzCeniku = 1;
                int zaokrouhleni = 0;

                navrat = row[0, 0].ParseAsDouble();
                sazbaDPH = row[0, 2].ParseAsInt(-1);
                // The group override replaces VAT flag, currency, rounding and rate, but not the
                // price itself.
                if (upravaSkupiny)
                {
                    sdph = row[0, 6].ParseAsBool();
                    CMID = row[0, 7].ParseAsInt(-1);
                    zaokrouhleni = row[0, 9].ParseAsInt(-1);
                    if (row[0, 11] != "") kurzCeniku = row[0, 11].ParseAsDouble();
                }
                else
                {
                    sdph = row[0, 1].ParseAsBool();
                    CMID = row[0, 3].ParseAsInt(-1);
                    zaokrouhleni = row[0, 8].ParseAsInt(-1);
                    if (row[0, 10] != "") kurzCeniku = row[0, 10].ParseAsDouble();
                }

                kodCM = domaciMena;
                navratBezDPH = 0;
                navratSDPH = 0;
                infoSazbaDPH = "";

                bool cenaAkceTMP = false;

                // The customer's list (AD.cenyIDS) takes priority over fixHladina. If neither
                // yields a row, the base values stay.
                if (ADID > -1 || fixHladina > -1)
                {
                    string dotaz = "";
                    if (ADID > -1) dotaz = $"SELECT skzcn.ProdejC,skceny.sdph,skceny.refcm, skceny.ids, skceny.reltpceny, SKzCn.Sleva, SkCeny.ID, skceny.cmkurs/skceny.cmmnoz, SkCeny.RelTpZkr from skzcn, ad, skceny where ad.id={ADID} and ad.cenyIDS=skceny.ids and skzcn.refskceny=skceny.id and skzcn.refag={SKzID}";
                    else if (fixHladina > -1) dotaz = $"SELECT skzcn.ProdejC,skceny.sdph,skceny.refcm, skceny.ids, skceny.reltpceny, SKzCn.Sleva, SkCeny.ID, skceny.cmkurs/skceny.cmmnoz, SkCeny.RelTpZkr from skzcn, skceny where skceny.id={fixHladina} and skzcn.refskceny=skceny.id and skzcn.refag={SKzID}";
                    var ceniky = sqlToArray(dotaz);
                    if (ceniky.GetLength(0) > 0)
                    {
                        sdph = ceniky[0, 1].ParseAsBool();
                        CMID = ceniky[0, 2].ParseAsInt(-1);
                        navratVCS = ceniky[0, 3];
                        // cenaAkceTMP is true for every list type except "2". Those lists give
                        // their own price with no discount.
                        cenaAkceTMP = ceniky[0, 4] != "2";
                        kurzCeniku = ceniky[0, 7].ParseAsDouble();
                        zaokrouhleni = ceniky[0, 8].ParseAsInt(-1);

                        if (cenaAkceTMP)
                        {
                            navrat = ceniky[0, 0].ParseAsDouble();
                            navratSleva = 0;
                        }
                        else
                        {
                            // For list type 2, the price shown is the parent's or base list's
                            // price, and the discount is the difference to this list's price. For
                            // example, 200 against 150 gives 25 %. The query must return a row.
                            string[,] zpc = sqlToArray($"select hl.Prodejc, ve.ProdejC from skzcn hl, skzcn ve, skceny hls, skceny ves WHERE hl.refag=ve.refag and hl.refskceny=hls.id and ve.refskceny=ves.id and (ves.RefSPID=hls.ID OR (ves.RefSPID IS NULL and hls.reltpceny=0)) AND ves.RelTpCeny=2 and ve.refag={SKzID} and hl.refag={SKzID} AND ves.id={ceniky[0, 6]}");
                            navrat = zpc[0, 0].ParseAsDouble(); //ZPC
                            if (zpc[0, 0].ParseAsDouble() != 0) navratSleva = Math.Round((1 - zpc[0, 1].ParseAsDouble() / zpc[0, 0].ParseAsDouble()) * 100, 2);
                            else navratSleva = 0;
                        }
                    }

                    // Three individual terms are checked in order: the adcn rows with relagid
                    // 9999, then 22, then 20. Each hit overwrites the previous one, so the last
                    // hit decides price, discount and label.
                    if (ADID > -1 | prednostInd)
                    {
                        // A hit on a type-2 list goes back to the base row's price, VAT flag and
                        // currency before the percentage is applied. Otherwise only the discount
                        // changes.
                        var reqCen = sqlToArray($"SELECT adcn.sleva from adcn, skz where adcn.relagid=9999 and adcn.refag={ADID} and skz.id={SKzID}");
                        if (reqCen.GetLength(0) > 0)
                        {
                            if (cenaAkceTMP)
                            {
                                navratSleva = reqCen[0, 0].ParseAsDouble();
                            }
                            else
                            {
                                navrat = row[0, 0].ParseAsDouble();
                                sdph = row[0, 1].ParseAsBool();
                                CMID = row[0, 3].ParseAsInt(-1);
                                navratSleva = reqCen[0, 0].ParseAsDouble();
                            }
                            navratVCS = "Sl. na vše";

                            jeIndividualniSleva = true;
                        }

                        reqCen = sqlToArray($"SELECT adcn.sleva from adcn, skceny, skz where skz.refskskup=adcn.refpol and adcn.relagid=22 and adcn.refag={ADID} and skz.id={SKzID}");
                        if (reqCen.GetLength(0) > 0)
                        {
                            if (cenaAkceTMP)
                            {
                                navratSleva = reqCen[0, 0].ParseAsDouble();
                            }
                            else
                            {
                                navrat = row[0, 0].ParseAsDouble();
                                sdph = row[0, 1].ParseAsBool();
                                CMID = row[0, 3].ParseAsInt(-1);
                                navratSleva = reqCen[0, 0].ParseAsDouble();
                            }
                            navratVCS = "Ind. skup.";

                            jeIndividualniSleva = true;
                        }

                        reqCen = sqlToArray($"SELECT adcn.sleva, adcn.cena, adcn.sdph from adcn where adcn.relagid=20 and adcn.refag={ADID} and adcn.refpol={SKzID}");
                        if (reqCen.GetLength(0) > 0)
                        {
                            // An empty discount means a fixed individual price, in domestic
                            // currency with no discount. Otherwise the discount applies to the
                            // customer's list price, if one was found, or to the base price.
                            if (reqCen[0, 0] == "") //cena
                            {
                                navrat = reqCen[0, 1].ParseAsDouble();
                                sdph = reqCen[0, 2].ParseAsBool();
                                CMID = -1;
                                navratSleva = 0;
                            }
                            else //sleva
                            {
                                if (cenaAkceTMP && ceniky.GetLength(0) > 0)
                                {
                                    navrat = ceniky[0, 0].ParseAsDouble();
                                    sdph = ceniky[0, 1].ParseAsBool();
                                    CMID = ceniky[0, 2].ParseAsInt(-1);
                                    navratSleva = reqCen[0, 0].ParseAsDouble();
                                }
                                else
                                {
                                    navrat = row[0, 0].ParseAsDouble();
                                    sdph = row[0, 1].ParseAsBool();
                                    CMID = row[0, 3].ParseAsInt(-1);
                                    navratSleva = reqCen[0, 0].ParseAsDouble();
                                }
                            }
                            navratVCS = "Ind.";

                            jeIndividualniSleva = true;
                        }

                    }
                }

                // Price actions valid today are gathered from three sources: actions without a
                // group and without an address restriction; for a customer, actions bound to that
                // address; and actions whose group list shares an entry with the customer's
                // groups. The MDB variant uses date() instead of getdate().
                string sqlSelCA;
                if (IsMDB()) sqlSelCA = $"SELECT SkACnPol.ID from SkACn, SkACnPol where SkACnPol.RefAg=SkACn.ID AND  SkACn.Skupina is null AND SkACn.DatOd<=date() AND (SkACn.DatDo>=date() OR SkACn.DatDo IS NULL) AND SkACn.ID NOT IN (SELECT RefAg FROM SkACnAD) AND SkACnPol.RefSKz={SKzID}";
                else sqlSelCA = $"SELECT SkACnPol.ID from SkACn, SkACnPol where SkACnPol.RefAg=SkACn.ID AND  SkACn.Skupina is null AND SkACn.DatOd<=getdate() AND (SkACn.DatDo>=getdate() OR SkACn.DatDo IS NULL) AND SkACn.ID NOT IN (SELECT RefAg FROM SkACnAD) AND SkACnPol.RefSKz={SKzID}";

                var seznamCA = sqlToArray(sqlSelCA);

                List<int> cislaZaznamuCA = new List<int>();
                for (int j = 0; j < seznamCA.GetLength(0); j++)
                {
                    cislaZaznamuCA.Add(Tools.parseInt1(seznamCA[j, 0]));
                }

                if (ADID > -1)
                {
                    if (IsMDB()) sqlSelCA = $"SELECT SkACnPol.ID from SkACn, SkACnAD, SkACnPol where SkACnPol.RefAg=SkACn.ID AND SkACnAD.RefAg=SkACn.ID AND SkACnAD.RefAD={ADID} AND SkACn.DatOd<=date() AND (SkACn.DatDo>=date() OR SkACn.DatDo IS NULL) AND SkACnPol.RefSKz={SKzID}";
                    else sqlSelCA = $"SELECT SkACnPol.ID from SkACn, SkACnAD, SkACnPol where SkACnPol.RefAg=SkACn.ID AND SkACnAD.RefAg=SkACn.ID AND SkACnAD.RefAD={ADID} AND SkACn.DatOd<=getdate() AND (SkACn.DatDo>=getdate() OR SkACn.DatDo IS NULL) AND SkACnPol.RefSKz={SKzID}";

                    seznamCA = sqlToArray(sqlSelCA);
                    for (int j = 0; j < seznamCA.GetLength(0); j++)
                    {
                        cislaZaznamuCA.Add(Tools.parseInt1(seznamCA[j, 0]));
                    }

                    var cilovaSkupina_seznam = sqlToArray($"SELECT Skupina FROM AD Where ID={ADID}");
                    if (cilovaSkupina_seznam.GetLength(0) > 0)
                    {
                        List<string> skupinyOdberatele = cilovaSkupina_seznam[0, 0].getCommaListString(',');
                        if (skupinyOdberatele != null)
                        {
                            if (IsMDB()) sqlSelCA = $"SELECT SkACnPol.ID, SkACn.Skupina from SkACn, SkACnPol where SkACnPol.RefAg=SkACn.ID AND SkACn.DatOd<=date() AND (SkACn.DatDo>=date() OR SkACn.DatDo IS NULL) AND SkACn.Skupina is not null AND SkACnPol.RefSKz={SKzID}";
                            else sqlSelCA = $"SELECT SkACnPol.ID, SkACn.Skupina from SkACn, SkACnPol where SkACnPol.RefAg=SkACn.ID AND SkACn.DatOd<=getdate() AND (SkACn.DatDo>=getdate() OR SkACn.DatDo IS NULL) AND SkACn.Skupina is not null AND SkACnPol.RefSKz={SKzID}";
                            seznamCA = sqlToArray(sqlSelCA);
                            for (int j = 0; j < seznamCA.GetLength(0); j++)
                            {
                                List<string> skupinyAkce = seznamCA[j, 1].getCommaListString(',');
                                if (skupinyAkce == null) continue;
                                int id = Tools.parseInt1(seznamCA[j, 0]);
                                foreach (string s in skupinyAkce)
                                {
                                    if (skupinyOdberatele.Contains(s))
                                    {
                                        // Only the group step removes duplicates. Duplicates from
                                        // earlier steps do no harm, because an IN list does not
                                        // return a row twice.
                                        if (!cislaZaznamuCA.Contains(id)) cislaZaznamuCA.Add(id);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (cislaZaznamuCA.Count > 0)
                {
                    // The current price is brought to net domestic terms for the comparison. For
                    // example, 121 gross with 10 % off at 21 % VAT gives 121 × 0.9 / 1.21 = 90. An
                    // action line wins only when its PCKCbDPH is below the current minimum, so the
                    // cheapest line is kept.
                    double minimum = navrat * (1 - navratSleva / 100);
                    if (sdph) minimum /= (1 + sazbyDPH[(SazbaDPH)sazbaDPH]);
                    if (CMID > 0)
                    {
                        if (jeSlovenskaVerze) minimum /= kurzCeniku;
                        else minimum *= kurzCeniku;
                    }

                    var data = sqlToArray("SELECT SkACnPol.ProdejC, SkACnPol.sdph, SkACnPol.RefCM, SkACnPol.CmKurs/SkACnPol.CmMnoz, SkACnPol.PCKCbDPH,SkACnPol.RelTpFix,SkACnPol.ProdejZPC, SkACnPol.Sleva  from SkACnPol where ID IN (" + Tools.getCommaList(cislaZaznamuCA) + ")");
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        var originalPrice = data[i, 4].ParseAsDouble();
                        if (originalPrice < minimum)
                        {
                            minimum = originalPrice;
                            int IDtyp = data[i, 5].ParseAsInt(-1);

                            // & binds tighter than ||, so this reads IDtyp == 3 || (IDtyp == 0 &&
                            // uvadetSlevu). Those lines show the ZPC price with the action's
                            // discount; all others show the action price with no discount.
                            if (IDtyp == 3 || IDtyp == 0 & uvadetSlevu)
                            {
                                navrat = data[i, 6].ParseAsDouble(0);
                                navratSleva = data[i, 7].ParseAsDouble(0);
                            }
                            else
                            {
                                navrat = data[i, 0].ParseAsDouble(0);
                                navratSleva = 0;

                            }

                            sdph = data[i, 1].ParseAsBool();
                            CMID = data[i, 2].ParseAsInt(-1);
                            if (CMID != -1) kurzCeniku = data[i, 3].ParseAsDouble(0);
                            else kurzCeniku = 1;

                            navratVCS = "Cen. akce";

                        }
                    }
                }

                // When discounts are not shown separately, they are folded into the price: 200
                // with 10 % becomes 180 and 0 %.
                if (!uvadetSlevu)
                {
                    navrat *= (1 - navratSleva / 100);
                    navratSleva = 0;
                }

                var kodMenyCeny = sqlToArray("SELECT kod FROM sCMeny WHERE iD=" + CMID);
                if (kodMenyCeny.GetLength(0) > 0)
                {
                    kodCM = kodMenyCeny[0, 0];
                }
                string kodAktualni = "";
                var kodMenyDokladu = sqlToArray("SELECT kod FROM sCMeny WHERE iD=" + menaID);
                if (kodMenyDokladu.GetLength(0) > 0)
                {
                    kodAktualni = kodMenyDokladu[0, 0];
                }
                // Same four currency cases as the purchase price. Each rate is applied in the
                // direction that jeSlovenskaVerze selects. For example, with rate 2, CZ turns 100
                // domestic into 50 foreign, the other localization into 200.
                if (CMID == menaID)
                {
                    //nic
                }
                else if (CMID != -1 && menaID == -1)
                {
                    if (jeSlovenskaVerze) navrat /= kurzCeniku;
                    else navrat *= kurzCeniku;
                    CMID = -1;
                    kodCM = domaciMena;
                }
                else if (CMID == -1 && menaID > -1)
                {
                    if (jeSlovenskaVerze) navrat *= kurz;
                    else navrat /= kurz;
                    CMID = menaID;
                    kodCM = kodAktualni;
                }
                else if (CMID != -1 && menaID > -1 && CMID != menaID)
                {
                    if (jeSlovenskaVerze) navrat /= kurzCeniku;
                    else navrat *= kurzCeniku;
                    if (jeSlovenskaVerze) navrat *= kurz;
                    else navrat /= kurz;
                    CMID = menaID;
                    kodCM = kodAktualni;
                }

                // VAT split as in the purchase price, but the price is first rounded with MyRound
                // using the list's rounding setting.
                double koefDPH = 1 + sazbyDPH[(SazbaDPH)sazbaDPH];
                if (sdph)
                {
                    koefDPH = Math.Round(1 / koefDPH, 4);
                    if (prepocetNaDPH0)
                    {
                        navrat *= koefDPH;
                        navrat = navrat.MyRound(-zaokrouhleni);
                        navratBezDPH = navrat;
                        navratSDPH = navrat;
                        sdph = false;
                        sazbaDPH = (int)SazbaDPH.Nulova;
                    }
                    else
                    {
                        navrat = navrat.MyRound(-zaokrouhleni);
                        navratBezDPH = navrat * koefDPH;
                        navratSDPH = navrat;
                    }
                }
                else
                {
                    navrat = navrat.MyRound(-zaokrouhleni);
                    if (prepocetNaDPH0)
                    {
                        navratBezDPH = navrat;
                        navratSDPH = navrat;
                        sazbaDPH = (int)SazbaDPH.Nulova;
                    }
                    else
                    {
                        navratBezDPH = navrat;
                        navratSDPH = navrat * koefDPH;
                    }
                }
                infoSazbaDPH = "s DPH " + (sazbyDPH[(SazbaDPH)sazbaDPH] * 100).ToString() + "%";


                return new Cena(jednotkovaCena: navrat,
                                    sazbaDPH: sazbaDPH,
                                    procentaDPH: sazbyDPH[(SazbaDPH)sazbaDPH] * 100,
                                    sDPH: sdph,
                                    sleva: navratSleva,
                                    idCiziMena: CMID,
                                    infoCenovaSkupina: navratVCS,
                                    infoCena: navratBezDPH,
                                    infoCenaSDPH: navratSDPH,
                                    infoSazbaDPH: infoSazbaDPH,
                                    infoKodCM: kodCM,
                                    jeIndividualniCena: jeIndividualniSleva);
            }
        }
        /// <summary>
        /// Working copy of one candidate price: amount, VAT flag, currency and its rate, rounding,
        /// label, candidate type and, for actions, the ZPC reference price. The value-type
        /// semantics matter, because assignments in zjistiProdejniCenuNOVE copy it.
        /// </summary>
        internal struct CenaHelper
        {
            internal double Cena;
            internal bool SDPH;
            internal int Mena;
            internal double Kurz;
            internal int Zaokrouhleni;
            internal string CenaIDS;
            internal int CenaTyp;
            internal double ZPC;

            /// <summary>
            /// Converts to a net domestic amount so that candidates in different currencies and VAT
            /// modes can be compared. Example: 10 foreign at rate 25 gives 250 (CZ direction), and
            /// a VAT-inclusive price at 21 % gives 250 / 1.21 ≈ 206.61.
            /// </summary>
            internal double Domaci(double sazbaDPH, bool jeSlovak)
            {
                double val = Cena;
                if (Mena > -1)
                {
                    if (jeSlovak) val /= Kurz;
                    else val *= Kurz;
                }

                if (SDPH) val /= 1 + sazbaDPH;
                return val;
            }
        }
        /// <summary>
        /// Puts both prices on the VAT basis given by vypocetSlevyDPH: true adds VAT, false removes
        /// it, and prices already on that basis are unchanged. The argument must not be null, since
        /// .Value throws InvalidOperationException. Example: 121 gross and 100 net with target
        /// gross give 121 and 121.
        /// </summary>
        internal void PrepoctiDPH(ref CenaHelper Zakladni, ref CenaHelper Aktualni, bool? vypocetSlevyDPH, double sazbaDPH)
        {
            if (Zakladni.SDPH && !vypocetSlevyDPH.Value) Zakladni.Cena = Zakladni.Cena / (1 + sazbaDPH);
            else if (!Zakladni.SDPH && vypocetSlevyDPH.Value) Zakladni.Cena = Zakladni.Cena * (1 + sazbaDPH);
            if (Aktualni.SDPH && !vypocetSlevyDPH.Value) Aktualni.Cena = Aktualni.Cena / (1 + sazbaDPH);
            else if (!Aktualni.SDPH && vypocetSlevyDPH.Value) Aktualni.Cena = Aktualni.Cena * (1 + sazbaDPH);
            Aktualni.SDPH = Zakladni.SDPH = vypocetSlevyDPH.Value;
        }

        /// <summary>
        /// Brings Zakladni to the target currency. Null means no change. Domestic to foreign rounds
        /// first and uses Aktualni's rate. Foreign to domestic uses Zakladni's own rate. Foreign to
        /// another foreign goes through the domestic amount. The rate direction follows the
        /// jeSlovak field, not the localization read by the caller.
        /// </summary>
        internal void PrepoctiMenu(ref CenaHelper Zakladni, ref CenaHelper Aktualni, int? vypocetSlevyMena)
        {
            if (vypocetSlevyMena != null)
            {
                if (vypocetSlevyMena.Value > -1 && Zakladni.Mena == -1)
                {
                    Zakladni.Cena = Zakladni.Cena.MyRound(-Zakladni.Zaokrouhleni);
                    if (jeSlovak) Zakladni.Cena *= Aktualni.Kurz;
                    else Zakladni.Cena /= Aktualni.Kurz;

                    Zakladni.Mena = vypocetSlevyMena.Value;
                }
                else if (vypocetSlevyMena.Value == -1 && Zakladni.Mena > -1)
                {
                    if (jeSlovak) Zakladni.Cena /= Zakladni.Kurz;
                    else Zakladni.Cena *= Zakladni.Kurz;

                    Zakladni.Mena = -1;
                }
                else if (vypocetSlevyMena.Value > -1 && Zakladni.Mena > -1 && vypocetSlevyMena.Value != Zakladni.Mena)
                {
                    if (jeSlovak)
                    {
                        Zakladni.Cena /= Zakladni.Kurz;
                        Zakladni.Cena *= Aktualni.Kurz;
                    }
                    else
                    {
                        Zakladni.Cena *= Zakladni.Kurz;
                        Zakladni.Cena /= Aktualni.Kurz;
                    }
                    // The currency is set to Aktualni.Mena rather than to the requested ID.
                    Zakladni.Mena = Aktualni.Mena;
                }
            }
        }
        /// <summary>
        /// Newer sales-price resolution. ZAKLADNI holds the reference price the discount is
        /// measured against, AKTUALNI the currently winning price, and VYSLEDNA the one returned.
        /// The discount is ZAKLADNI compared to AKTUALNI, expressed in one VAT and currency basis.
        /// The optional datum chooses which price actions count as valid.
        /// </summary>
        public Cena zjistiProdejniCenuNOVE(int SKzID, int ADID, int menaID, string domaciMena, double kurzDoklad, bool prepocetNaDPH0, bool uvadetSlevu, int fixHladina = -1, bool prednostInd = false, DateTime? datum = null)
        {
            string navratVCS = "";
            double navratSleva = 0;
            int sazbaDPH = 0;
            string kodDomaci = "";
            double navratBezDPH = 0;
            double navratSDPH = 0;
            string infoSazbaDPH = "";
            int relSkTyp = -1;
            bool jeSlovenskaVerze = false;

            var lokalizace = sqlToArray("SELECT LC from Verze");
            if (lokalizace.GetLength(0) > 0)
            {
                if (lokalizace[0, 0] != "CZ")
                    jeSlovenskaVerze = true;
            }

            var typRow = sqlToArray("SELECT SKz.RelSkTyp FROM SKz WHERE  ID=" + SKzID);
            if (typRow.GetLength(0) > 0) relSkTyp = Tools.parseInt1(typRow[0, 0]);

            // Komplet and Derivat cards sum their components as in zjistiProdejniCenu. The result
            // has zero unit price, the label "aa" and only the info fields filled.
            if (Tools.isIN(relSkTyp, (int)TypZasoby.Komplet, (int)TypZasoby.Derivat))
            {
                var subrows = sqlToArray($"SELECT SKzPol.RefSKz, SKzPol.ID, SKzPol.Mnozstvi FROM SKzPol WHERE  SKzPol.Mnozstvi<>0 and SKzPol.RefAg={SKzID} AND SKzPol.RelTypPol=0 ORDER BY SKzPol.OrderFld");
                for (int k = 0; k < subrows.GetLength(0); k++)
                {
                    var mnoz = subrows[k, 2].ParseAsDouble();
                    int idPolozkyKompletu = int.Parse(subrows[k, 1]);
                    int idZasoby = int.Parse(subrows[k, 0]);
                    Cena subLine;
                    if (relSkTyp == (int)TypZasoby.Komplet) subLine = getPriceFromKompletForCustomer(idPolozkyKompletu, idZasoby, ADID, menaID, domaciMena, kurzDoklad, prepocetNaDPH0);
                    else subLine = zjistiProdejniCenuNOVE(idZasoby, ADID, menaID, domaciMena, kurzDoklad, prepocetNaDPH0, uvadetSlevu, fixHladina, prednostInd);
                    if (subLine.idCiziMena != -1)
                    {
                        var kodMeny = sqlToArray("SELECT kod from scmeny where id=" + subLine.idCiziMena);
                        if (kodMeny.GetLength(0) > 0) subLine.infoKodCM = kodMeny[0, 0];
                    }
                    if (kodDomaci != "" && kodDomaci != subLine.infoKodCM)
                    {
                        return new Cena(jednotkovaCena: 0,
                                        sazbaDPH: 0,
                                        procentaDPH: 0,
                                        sDPH: false,
                                        sleva: 0,
                                        idCiziMena: -1,
                                        infoCenovaSkupina: "více",
                                        infoCena: 0,
                                        infoCenaSDPH: 0,
                                        infoSazbaDPH: "",
                                        infoKodCM: "měn",
                                        jeIndividualniCena: false);
                    }
                    kodDomaci = subLine.infoKodCM;
                    navratBezDPH += (subLine.infoCena * mnoz);
                    navratSDPH += (subLine.infoCenaSDPH * mnoz);
                    infoSazbaDPH = "s DPH";
                }
                return new Cena(jednotkovaCena: 0,
                                sazbaDPH: sazbaDPH,
                                procentaDPH: 0,
                                sDPH: false,
                                sleva: 0,
                                idCiziMena: -1,
                                infoCenovaSkupina: "aa",
                                infoCena: navratBezDPH,
                                infoCenaSDPH: navratSDPH,
                                infoSazbaDPH: infoSazbaDPH,
                                infoKodCM: kodDomaci,
                                jeIndividualniCena: false);
            }
            else
            {
                //cena bez akce
                var row = sqlToArray("SELECT skzcn.ProdejC, skceny.sdph, skz.reldphp, skceny.refcm, skceny.ids, skcspol.UpravSEx, skcspol.sDPH, skcspol.refcm, skceny.RelTpZkr,skcspol.RelTpZkr,skceny.cmkurs/skceny.cmmnoz ,skcspol.cmkurs/skcspol.cmmnoz from skcspol, skzcn, skceny, skz where skz.refskskup=skcspol.refag and skcspol.refskceny=skceny.id and skz.id=skzcn.refag and skzcn.refskceny=skceny.id and skceny.relTpCeny=0 and skzcn.refag=" + SKzID);
                if (row.GetLength(0) == 0) return new Cena(jednotkovaCena: 0,
                                                           sazbaDPH: 0,
                                                           procentaDPH: 0,
                                                           sDPH: false,
                                                           sleva: 0,
                                                           idCiziMena: -1,
                                                           infoCenovaSkupina: "NESYNC",
                                                           infoCena: 0,
                                                           infoCenaSDPH: 0,
                                                           infoSazbaDPH: "",
                                                           infoKodCM: "",
                                                           jeIndividualniCena: false);
                bool skupinaSlevaAktivaceTMP = row[0, 5].ParseAsBool();
                navratSleva = 0;
                sazbaDPH = row[0, 2].ParseAsInt(-1);
                kodDomaci = domaciMena;
                navratBezDPH = 0;
                navratSDPH = 0;
                infoSazbaDPH = "";

                // The base list row becomes the starting point; the group override picks VAT flag,
                // rounding and rate, while the currency comes from the list.
                var ZAKLADNI = new CenaHelper
                {
                    Cena = row[0, 0].ParseAsDouble(0),
                    Mena = row[0, 3].ParseAsInt(-1),
                    SDPH = (skupinaSlevaAktivaceTMP ? row[0, 6] : row[0, 1]).ParseAsBool(),
                    Zaokrouhleni = (skupinaSlevaAktivaceTMP ? row[0, 9] : row[0, 8]).ParseAsInt(-1),
                    Kurz = (skupinaSlevaAktivaceTMP ? row[0, 11] : row[0, 10]).ParseAsDouble(0)
                };
                // Struct assignment copies the value, so the three prices can change independently
                // from here on.
                var AKTUALNI = ZAKLADNI;
                var VYSLEDNA = ZAKLADNI;

                bool? vypocetSlevyDPH = null;
                int? vypocetSlevyMena = null;

                if (ADID > -1 || fixHladina > -1)
                {
                    string dotaz = "";
                    if (ADID > -1) dotaz = $"SELECT skzcn.ProdejC,skceny.sdph,skceny.refcm, skceny.ids, skceny.refspid, skceny.reltpceny, skceny.cmkurs/skceny.cmmnoz, SkCeny.RelTpZkr from skzcn, ad, skceny where ad.id={ADID} and ad.cenyIDS=skceny.ids and skzcn.refskceny=skceny.id and skzcn.refag={SKzID}";
                    else if (fixHladina > -1) dotaz = $"SELECT skzcn.ProdejC,skceny.sdph,skceny.refcm, skceny.ids, skceny.refspid, skceny.reltpceny, skceny.cmkurs/skceny.cmmnoz, SkCeny.RelTpZkr from skzcn, skceny where skceny.id={fixHladina} and skzcn.refskceny=skceny.id and skzcn.refag={SKzID}";
                    var ceniky = sqlToArray(dotaz);
                    if (ceniky.GetLength(0) > 0)
                    {
                        AKTUALNI.Cena = ceniky[0, 0].ParseAsDouble();
                        AKTUALNI.Zaokrouhleni = ceniky[0, 7].ParseAsInt(-1);
                        AKTUALNI.Kurz = ceniky[0, 6].ParseAsDouble();
                        AKTUALNI.Mena = ceniky[0, 2].ParseAsInt(-1);
                        AKTUALNI.SDPH = ceniky[0, 1].ParseAsBool();
                        AKTUALNI.CenaIDS = ceniky[0, 3];
                        // A StandHodnota list fixes the VAT basis and currency used later for the
                        // discount, and marks type 1.
                        if (ceniky[0, 5].ParseAsInt(-1) == (int)TypCeny.StandHodnota)
                        {
                            vypocetSlevyDPH = AKTUALNI.SDPH;
                            vypocetSlevyMena = AKTUALNI.Mena;
                            AKTUALNI.CenaTyp = 1;
                        }

                        // A periodic action list becomes both reference and result (type 2).
                        // Otherwise a list with a parent (refspid) takes the parent's price as the
                        // reference; cenikyParent is read without a length check.
                        if (ceniky[0, 5].ParseAsInt(-1) == (int)TypCeny.AkcePeriodic)
                        {
                            ZAKLADNI = AKTUALNI;
                            VYSLEDNA = ZAKLADNI;
                            AKTUALNI.CenaTyp = 2;
                        }
                        else if (ceniky[0, 4].ParseAsInt(-1) != -1)
                        {
                            string dotSPID = $"SELECT SkCeny.SDph, SkCeny.RelTpZkr, SkCeny.ID, SkCeny.RefCM, skceny.cmkurs/skceny.cmmnoz,SKzCn.ProdejC FROM SkCeny JOIN SKzCn ON SKzCN.RefSkCeny=SkCeny.ID WHERE SkCeny.ID={ceniky[0, 4].ParseAsInt(-1)} AND SKzCn.RefAg={SKzID}";
                            var cenikyParent = sqlToArray(dotSPID);

                            ZAKLADNI.Cena = cenikyParent[0, 5].ParseAsDouble();
                            ZAKLADNI.SDPH = cenikyParent[0, 0].ParseAsBool();
                            ZAKLADNI.Mena = cenikyParent[0, 3].ParseAsInt(-1);
                            ZAKLADNI.Zaokrouhleni = cenikyParent[0, 1].ParseAsInt(-1);
                            ZAKLADNI.Kurz = cenikyParent[0, 4].ParseAsDouble();
                            VYSLEDNA = ZAKLADNI;
                        }
                    }

                    if (ADID > -1 | prednostInd)
                    {
                        // Percentage terms (relagid 9999, then 22) mark type 3. An individual
                        // price (relagid 20) overrides them as type 4 and fixes the VAT basis.
                        // procentoVychozi is non-null whenever type 3 survives.
                        double? procentoVychozi = null;
                        var reqCen = sqlToArray($"SELECT adcn.sleva from adcn, skz where adcn.relagid=9999 and adcn.refag={ADID} and skz.id={SKzID}");
                        if (reqCen.GetLength(0) > 0)
                        {
                            procentoVychozi = reqCen[0, 0].ParseAsDouble();
                            AKTUALNI.CenaTyp = 3;
                            AKTUALNI.CenaIDS = "Sl. na vše";
                        }
                        reqCen = sqlToArray($"SELECT adcn.sleva from adcn, skceny, skz where skz.refskskup=adcn.refpol and adcn.relagid=22 and adcn.refag={ADID} and skz.id={SKzID}");
                        if (reqCen.GetLength(0) > 0)
                        {
                            procentoVychozi = reqCen[0, 0].ParseAsDouble();
                            AKTUALNI.CenaIDS = "Ind. skup.";
                            AKTUALNI.CenaTyp = 3;
                        }

                        reqCen = sqlToArray($"SELECT adcn.sleva, adcn.cena, adcn.sdph, adcn.RefCM from adcn where adcn.relagid=20 and adcn.refag={ADID} and adcn.refpol={SKzID}");
                        if (reqCen.GetLength(0) > 0)
                        {
                            AKTUALNI.Cena = reqCen[0, 1].ParseAsDouble();
                            AKTUALNI.SDPH = reqCen[0, 2].ParseAsBool();
                            AKTUALNI.Mena = reqCen[0, 3].ParseAsInt(-1);
                            vypocetSlevyDPH = AKTUALNI.SDPH;
                            AKTUALNI.CenaTyp = 4;
                            AKTUALNI.CenaIDS = "Ind. pol.";
                        }

                        ZAKLADNI.Cena = ZAKLADNI.Cena.MyRound(-ZAKLADNI.Zaokrouhleni);
                        // For individual terms, the reference is moved to the chosen VAT and
                        // currency basis when one is set. A percentage then becomes the price
                        // itself, e.g. 200 with 10 % gives 180, net and in the reference currency.
                        if (Tools.isIN(AKTUALNI.CenaTyp, 3, 4))
                        {
                            if (vypocetSlevyDPH != null)
                            {
                                PrepoctiDPH(ref ZAKLADNI, ref AKTUALNI, vypocetSlevyDPH, sazbyDPH[(SazbaDPH)sazbaDPH]);
                                PrepoctiMenu(ref ZAKLADNI, ref AKTUALNI, vypocetSlevyMena);
                            }

                            if (AKTUALNI.CenaTyp == 3)
                            {
                                AKTUALNI.Cena = ZAKLADNI.Cena * (1 - procentoVychozi.Value / 100);
                                AKTUALNI.Mena = ZAKLADNI.Mena;
                                AKTUALNI.SDPH = false;
                            }
                        }
                    }
                }

                //cena akce
                var cenaAkceInfo = ZjistiCenuAkce(SKzID, ADID, sazbyDPH[(SazbaDPH)sazbaDPH], datum);
                // An action replaces the current price only when its net domestic value is lower.
                // Its ZPC, VAT flag, rate and currency become the new reference, and it fixes the
                // VAT basis.
                if (cenaAkceInfo != null && cenaAkceInfo.Value.Domaci(sazbyDPH[(SazbaDPH)sazbaDPH], jeSlovenskaVerze) < AKTUALNI.Domaci(sazbyDPH[(SazbaDPH)sazbaDPH], jeSlovenskaVerze))
                {
                    AKTUALNI = cenaAkceInfo.Value;
                    ZAKLADNI.Cena = AKTUALNI.ZPC;
                    ZAKLADNI.SDPH = AKTUALNI.SDPH;
                    ZAKLADNI.Kurz = AKTUALNI.Kurz;
                    ZAKLADNI.Mena = AKTUALNI.Mena;
                    vypocetSlevyDPH = AKTUALNI.SDPH;
                    VYSLEDNA = ZAKLADNI;
                }

                PrepoctiMenu(ref ZAKLADNI, ref AKTUALNI, vypocetSlevyMena);

                // With discounts shown, both prices are rounded and the discount is computed from
                // them. For example, reference 200 and current 150 give 100 - 150 / (200 / 100) =
                // 25 %. The returned price is the reference, labelled with the current price's
                // type.
                if (uvadetSlevu && ZAKLADNI.Cena != 0)
                {
                    if (Tools.isIN(AKTUALNI.CenaTyp, 0, 1, 2, 5) && vypocetSlevyDPH != null)
                    {
                        if (AKTUALNI.SDPH != vypocetSlevyDPH.Value) AKTUALNI.Cena = AKTUALNI.Cena.MyRound(-AKTUALNI.Zaokrouhleni);
                        PrepoctiDPH(ref ZAKLADNI, ref AKTUALNI, vypocetSlevyDPH, sazbyDPH[(SazbaDPH)sazbaDPH]);
                    }


                    ZAKLADNI.Cena = ZAKLADNI.Cena.MyRound(-ZAKLADNI.Zaokrouhleni);
                    VYSLEDNA.Cena = VYSLEDNA.Cena.MyRound(-VYSLEDNA.Zaokrouhleni);
                    if (AKTUALNI.CenaTyp != 0) AKTUALNI.Cena = AKTUALNI.Cena.MyRound(-AKTUALNI.Zaokrouhleni);
                    navratSleva = (100 - (AKTUALNI.Cena) / (ZAKLADNI.Cena / 100)).MyRound(2);
                    VYSLEDNA.CenaIDS = AKTUALNI.CenaIDS;
                    VYSLEDNA.CenaTyp = AKTUALNI.CenaTyp;
                }
                else
                {
                    // Without shown discounts, the winning price is returned and the discount is
                    // 0.
                    VYSLEDNA = AKTUALNI;
                    navratSleva = 0;
                }

                // Converts the returned price to the document currency. CZ direction example: 10
                // foreign at list rate 25 on a document whose rate is 20 gives 10 / 20 × 25 =
                // 12.5.
                if (VYSLEDNA.Mena == menaID)
                {
                    //nic
                }
                else if (VYSLEDNA.Mena > -1 && menaID == -1)
                {
                    if (jeSlovenskaVerze) VYSLEDNA.Cena /= VYSLEDNA.Kurz; else VYSLEDNA.Cena *= VYSLEDNA.Kurz;
                }
                else if (VYSLEDNA.Mena == -1 && menaID > -1)
                {
                    if (jeSlovenskaVerze) VYSLEDNA.Cena *= kurzDoklad; else VYSLEDNA.Cena /= kurzDoklad;
                }
                else if (VYSLEDNA.Mena > -1 && menaID > -1)
                {
                    if (jeSlovenskaVerze)
                    {
                        VYSLEDNA.Cena *= kurzDoklad;
                        VYSLEDNA.Cena /= VYSLEDNA.Kurz;
                    }
                    else
                    {
                        VYSLEDNA.Cena /= kurzDoklad;
                        VYSLEDNA.Cena *= VYSLEDNA.Kurz;
                    }

                }
                VYSLEDNA.Mena = menaID;
                VYSLEDNA.Cena = VYSLEDNA.Cena.MyRound(-VYSLEDNA.Zaokrouhleni);

                // Looks up the code of the final currency. For a domestic document (-1), when no
                // row matches, the domestic code passed in is kept.
                var kod = sqlToArray($"SELECT kod FROM sCMeny WHERE ID={VYSLEDNA.Mena}");
                if (kod.GetLength(0) > 0)
                {
                    kodDomaci = kod[0, 0];
                }
                string kodCizi = "";
                var kodMenyDokladu = sqlToArray($"SELECT kod FROM sCMeny WHERE iD={menaID}");
                if (kodMenyDokladu.GetLength(0) > 0)
                {
                    kodCizi = kodMenyDokladu[0, 0];
                }

                // Here a gross price is divided by 1 + rate rather than multiplied by a rounded
                // inverse. With prepocetNaDPH0, the net becomes the price and the rate becomes the
                // zero class.
                double koefDPH = 1 + sazbyDPH[(SazbaDPH)sazbaDPH];
                if (VYSLEDNA.SDPH)
                {
                    if (prepocetNaDPH0)
                    {
                        VYSLEDNA.Cena /= koefDPH;
                        VYSLEDNA.Cena = VYSLEDNA.Cena.MyRound(-VYSLEDNA.Zaokrouhleni);
                        navratBezDPH = navratSDPH = VYSLEDNA.Cena;
                        VYSLEDNA.SDPH = false;
                        sazbaDPH = (int)SazbaDPH.Nulova;
                    }
                    else
                    {
                        navratBezDPH = VYSLEDNA.Cena / koefDPH;
                        navratSDPH = VYSLEDNA.Cena;
                    }
                }
                else
                {
                    if (prepocetNaDPH0)
                    {
                        navratBezDPH = VYSLEDNA.Cena;
                        navratSDPH = VYSLEDNA.Cena;
                        sazbaDPH = (int)SazbaDPH.Nulova;
                    }
                    else
                    {
                        navratBezDPH = VYSLEDNA.Cena;
                        navratSDPH = VYSLEDNA.Cena * koefDPH;
                    }
                }

                infoSazbaDPH = "s DPH " + (sazbyDPH[(SazbaDPH)sazbaDPH] * 100).ToString() + "%";
                // The discount is applied to the info amounts only. For example, 200 net at 21 %
                // with 25 % off gives 150 net and 242 × 0.75 = 181.5 gross.
                navratBezDPH = (navratBezDPH * (1 - (navratSleva / 100))).MyRound(-VYSLEDNA.Zaokrouhleni);
                navratSDPH = (navratSDPH * (1 - (navratSleva / 100))).MyRound(-VYSLEDNA.Zaokrouhleni);

                return new Cena(jednotkovaCena: VYSLEDNA.Cena,
                                    sazbaDPH: sazbaDPH,
                                    procentaDPH: sazbyDPH[(SazbaDPH)sazbaDPH] * 100,
                                    sDPH: VYSLEDNA.SDPH,
                                    sleva: navratSleva,
                                    idCiziMena: VYSLEDNA.Mena,
                                    infoCenovaSkupina: VYSLEDNA.CenaIDS,
                                    infoCena: navratBezDPH,
                                    infoCenaSDPH: navratSDPH,
                                    infoSazbaDPH: infoSazbaDPH,
                                    infoKodCM: kodDomaci,
                                    jeIndividualniCena: Tools.isIN(VYSLEDNA.CenaTyp, 3, 4));
            }
        }

        /// <summary>
        /// Finds the cheapest price action valid on datum, or today, for the card and optionally
        /// the customer, using the same three sources as zjistiProdejniCenu. Returns null when none
        /// applies.
        /// </summary>
        internal CenaHelper? ZjistiCenuAkce(int SKzID, int ADID, double sazbaDPH, DateTime? datum)
        {
            CenaHelper? nejlevnejsiAkce = null;
            // The date literal is built with strictASCII for IsMDB, so the same text works on both
            // backends.
            string datumSQL = datum != null ? datum.Value.ToDateMSSQL(strictASCII: IsMDB()) : DateTime.Now.ToDateMSSQL(strictASCII: IsMDB());
            List<int> cislaZaznamuCA = new List<int>();
            var seznamCA = sqlToArray($"SELECT SkACnPol.ID from SkACn, SkACnPol where SkACnPol.RefAg=SkACn.ID AND  SkACn.Skupina is null AND SkACn.DatOd<={datumSQL} AND (SkACn.DatDo>={datumSQL} OR SkACn.DatDo IS NULL) AND SkACn.ID NOT IN (SELECT RefAg FROM SkACnAD) AND SkACnPol.RefSKz={SKzID}");
            for (int j = 0; j < seznamCA.GetLength(0); j++)
            {
                cislaZaznamuCA.Add(Tools.parseInt1(seznamCA[j, 0]));
            }

            if (ADID > -1)
            {
                seznamCA = sqlToArray($"SELECT SkACnPol.ID from SkACn, SkACnAD, SkACnPol where SkACnPol.RefAg=SkACn.ID AND SkACnAD.RefAg=SkACn.ID AND SkACnAD.RefAD={ADID} AND SkACn.DatOd<={datumSQL} AND (SkACn.DatDo>={datumSQL} OR SkACn.DatDo IS NULL) AND SkACnPol.RefSKz={SKzID}");
                for (int j = 0; j < seznamCA.GetLength(0); j++)
                {
                    cislaZaznamuCA.Add(Tools.parseInt1(seznamCA[j, 0]));
                }

                var cilovaSkupina_seznam = sqlToArray($"SELECT Skupina FROM AD Where ID={ADID}");
                if (cilovaSkupina_seznam.GetLength(0) > 0)
                {
                    List<string> skupinyOdberatele = cilovaSkupina_seznam[0, 0].getCommaListString(',');
                    if (skupinyOdberatele != null)
                    {
                        seznamCA = sqlToArray($"SELECT SkACnPol.ID, SkACn.Skupina from SkACn, SkACnPol where SkACnPol.RefAg=SkACn.ID AND SkACn.DatOd<={datumSQL} AND (SkACn.DatDo>={datumSQL} OR SkACn.DatDo IS NULL) AND SkACn.Skupina is not null AND SkACnPol.RefSKz={SKzID}");
                        for (int j = 0; j < seznamCA.GetLength(0); j++)
                        {
                            List<string> skupinyAkce = seznamCA[j, 1].getCommaListString(',');
                            if (skupinyAkce == null) continue;
                            int id = Tools.parseInt1(seznamCA[j, 0]);
                            foreach (string s in skupinyAkce)
                            {
                                if (skupinyOdberatele.Contains(s))
                                {
                                    if (!cislaZaznamuCA.Contains(id)) cislaZaznamuCA.Add(id);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (cislaZaznamuCA.Count > 0)
            {
                var data = sqlToArray("SELECT SkACnPol.ProdejC, SkACnPol.sdph, SkACnPol.RefCM, SkACnPol.CmKurs/SkACnPol.CmMnoz, SkACnPol.PCKCbDPH,SkACnPol.RelTpFix,SkACnPol.ProdejZPC, SkACnPol.Sleva, SkACn.UseZkr, SkACn.RelTpZkr, SkACn.RefSkCeny from SkACnPol JOIN SkACn ON SkACn.ID=SKaCnPol.RefAg where SKaCnPol.ID IN (" + Tools.getCommaList(cislaZaznamuCA) + ")");
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    // Rounding comes from the action itself when UseZkr is set, otherwise from its
                    // linked price list, otherwise from the base list. Every branch overwrites the
                    // initial -2.
                    int zaokrouhlovat = -2;
                    if (data[i, 8].ParseAsBool()) zaokrouhlovat = data[i, 9].ParseAsInt(-1);
                    else if (!string.IsNullOrWhiteSpace(data[i, 10])) zaokrouhlovat = sqlToOne($"SELECT SkCeny.RelTpZkr FROM SkCeny WHERE ID={data[i, 10]}").ParseAsInt(-1);
                    else zaokrouhlovat = sqlToOne("SELECT SkCeny.RelTpZkr FROM SkCeny WHERE RelTpCeny=0").ParseAsInt(-1);

                    var cenaAkce = new CenaHelper
                    {
                        Cena = data[i, 0].ParseAsDouble(0).MyRound(-zaokrouhlovat),
                        SDPH = data[i, 1].ParseAsBool(),
                        Mena = data[i, 2].ParseAsInt(-1),
                        Kurz = data[i, 3].ParseAsDouble(0),
                        Zaokrouhleni = zaokrouhlovat,
                        CenaIDS = "Cen. akce",
                        CenaTyp = 5,
                        ZPC = data[i, 6].ParseAsDouble(0).MyRound(-zaokrouhlovat)
                    };

                    // Candidates are compared by net domestic value, using the jeSlovak field for
                    // the rate direction. On a tie the earlier line is kept.
                    if (nejlevnejsiAkce == null || cenaAkce.Domaci(sazbaDPH, jeSlovak) < nejlevnejsiAkce.Value.Domaci(sazbaDPH, jeSlovak)) nejlevnejsiAkce = cenaAkce;
                }
            }

            return nejlevnejsiAkce;
        }

        /// <summary>
        /// Rounds an amount by a combined setting. Values 32–63 lose 32. Then (v % 256) / 64 picks
        /// the step: 0 whole units, 1 halves, 2 tenths. (v % 256) % 64 picks the mode: 0 none, 1
        /// round half away from zero, 2 ceiling, 3 floor. Example: 66 gives halves and ceiling, so
        /// 12.1 becomes 12.5; 130 gives tenths and ceiling, so 12.31 becomes 12.4.
        /// </summary>
        public double ZaokrouhliDleZaokrFV(double castka, int ZaokrFV)
        {
            if (ZaokrFV / 32 == 1) ZaokrFV -= 32;
            int celkVyraz = (ZaokrFV % 256) / 64;
            int typ = (ZaokrFV % 256) % 64;
            switch (typ)
            {
                case 0:
                    // Mode 0, or an unknown mode or step, returns the amount unchanged.
                    return castka;
                case 1:
                    switch (celkVyraz)
                    {
                        case 0:
                            return Math.Round(castka, 0, MidpointRounding.AwayFromZero);
                        case 1:
                            return (Math.Round(castka * 2, 0, MidpointRounding.AwayFromZero) / 2);
                        case 2:
                            return Math.Round(castka, 1, MidpointRounding.AwayFromZero);
                        default:
                            return castka;
                    }
                case 2:
                    switch (celkVyraz)
                    {
                        case 0:
                            return Math.Ceiling(castka);
                        case 1:
                            return (Math.Ceiling(castka * 2) / 2);
                        case 2:
                            return (Math.Ceiling(castka * 10) / 10);
                        default:
                            return castka;
                    }
                case 3:
                    switch (celkVyraz)
                    {
                        case 0:
                            return Math.Floor(castka);
                        case 1:
                            return (Math.Floor(castka * 2) / 2);
                        case 2:
                            return (Math.Floor(castka * 10) / 10);
                        default:
                            return castka;
                    }
            }
            return castka;
        }

        /// <summary>
        /// Builds the advance deductions for an order from its linked, uncancelled advance invoices
        /// in the order's currency. Amounts already covered by tax documents are split by VAT line;
        /// the rest becomes a single zero-rate line. Every amount is negated. maximalniCastka caps
        /// the total: with its NaN default, both comparisons below are false and nothing is capped.
        /// </summary>
        public List<Zaloha> nactiZalohy(int idObjednavky, bool pouzeUhrazene, double maximalniCastka = double.NaN)
        {
            List<Zaloha> odpoctyZaloh = new List<Zaloha>();
            int menaObjednavky = Tools.parseInt1(sqlToOne("SELECT RefCm FROM OBJ WHERE ID=" + idObjednavky));

            // Invoices are found through their rows pointing to the order's rows; fa.reltpfak 4
            // and 6 and RelAgID ±11 are the filter. #1# is the slot for the paid-only condition.
            string sqlQuery = "select distinct fa.id from objpol left join fapol on objpol.id=fapol.refpol, fa where fa.id=fapol.refag and fa.reltpfak in (4,6) and (fapol.RelAgID=11 OR fapol.RelAgID=-11) #1# and fa.datstorn is null and fa.tpstorn=0 and fa.relstorn is null and objpol.refag=" + idObjednavky;

            if (pouzeUhrazene) sqlQuery = sqlQuery.Replace("#1#", "and fa.datlikv is not null");
            else sqlQuery = sqlQuery.Replace("#1#", "");
            // A domestic order takes invoices with no currency; a foreign order takes invoices in
            // the same currency.
            if (menaObjednavky == -1) sqlQuery += "AND FA.RefCm is null";
            else sqlQuery += "AND FA.RefCm=" + menaObjednavky;

            //Nejprve se postupně získají všechna cizoměnová/tuzemská vystavené zálohové faktury.
            var hlavicky = sqlToArray(sqlQuery);
            List<int> hlavickyVztazene = new List<int>();
            for (int i = 0; i < hlavicky.GetLength(0); i++)
            {
                hlavickyVztazene.Add(Tools.parseInt1(hlavicky[i, 0]));
            }

            foreach (int dokladID in hlavickyVztazene)
            {
                List<UhradaZalohy> parovaneUhradyDane = new List<UhradaZalohy>();
                // Without the paid-only filter, the invoice total minus the payments already
                // paired with tax documents gives a remainder line with refDD -1. For example,
                // 1210 total with 605 paired leaves 605. A remainder of 0 or less adds nothing.
                if (!pouzeUhrazene)
                {
                    var castky = sqlToArray("SELECT kccelkem, cmcelkem from fa where id = " + dokladID);
                    double kcCelkem = Tools.parseDouble(castky[0, 0]);
                    double cmCelkem = Tools.parseDouble(castky[0, 1]);

                    var DPCrows = sqlToArray("SELECT RefDD, KcU, CmU from Uhrady WHERE RelAgH=43 and RelIdH=" + dokladID + " AND RefDD is not null");
                    for (int i = 0; i < DPCrows.GetLength(0); i++)
                    {
                        parovaneUhradyDane.Add(new UhradaZalohy { refDD = Tools.parseInt1(DPCrows[i, 0]), kccelkem = Tools.parseDouble(DPCrows[i, 1]), cmcelkem = Tools.parseDouble(DPCrows[i, 2]) });
                        kcCelkem -= Tools.parseDouble(DPCrows[i, 1]);
                        cmCelkem -= Tools.parseDouble(DPCrows[i, 2]);
                    }
                    if (kcCelkem > 0) parovaneUhradyDane.Add(new UhradaZalohy { refDD = -1, kccelkem = kcCelkem, cmcelkem = cmCelkem });
                }
                else
                {
                    // In paid-only mode, every payment row is taken as it is, including those
                    // without a tax document.
                    var DPCrows = sqlToArray("SELECT RefDD, KcU, CmU from Uhrady WHERE RelAgH=43 and RelIdH=" + dokladID);
                    for (int i = 0; i < DPCrows.GetLength(0); i++)
                    {
                        parovaneUhradyDane.Add(new UhradaZalohy { refDD = Tools.parseInt1(DPCrows[i, 0]), kccelkem = Tools.parseDouble(DPCrows[i, 1]), cmcelkem = Tools.parseDouble(DPCrows[i, 2]) });
                    }
                }

                foreach (var uhradaDPC in parovaneUhradyDane)
                {
                    if (uhradaDPC.refDD == -1)
                    {
                        //nikdy ze zálohy nejde odvést více, než je její celková suma
                        double castkaOdpoctuCelkem = menaObjednavky > 0 ? uhradaDPC.cmcelkem : uhradaDPC.kccelkem;
                        // With a numeric limit, each deduction is cut to what remains and then
                        // subtracted from it. For example, a limit of 1000 against 700 and 500
                        // gives 700 and 300, and later ones are skipped.
                        if (!(maximalniCastka == double.NaN))
                        {
                            if (maximalniCastka == 0)
                            {
                                continue; //již nemohu dál odvádět
                            }
                            else if (maximalniCastka < castkaOdpoctuCelkem)
                            {
                                castkaOdpoctuCelkem = maximalniCastka;
                            }
                            maximalniCastka -= castkaOdpoctuCelkem;
                        }

                        castkaOdpoctuCelkem = -castkaOdpoctuCelkem;

                        odpoctyZaloh.Add(new Zaloha
                        {
                            zdrojovyDoklad = new IdIdsPair(dokladID, string.Empty),
                            ciziMena = new IdIdsPair(menaObjednavky, string.Empty),
                            castkaZaklad = castkaOdpoctuCelkem,
                            castkaDPH = 0,
                            sazbaDPH = SazbaDPH.Nulova,
                            sDPH = false
                        });
                    }
                    else
                    {
                        //musí se hledat v dokladoostatnich (pInt) na závazkovém dokladu a zpětně se spojí s výchozím dokladem agendySkladu (OBJ/NAB)
                        string dotazDanovehoDokladu = string.Empty;
                        // Tax-document lines come in foreign or domestic amounts to match the
                        // order. Rounding lines, matched by SText, come first and the rest follow
                        // OrderFld.
                        if (menaObjednavky > -1) dotazDanovehoDokladu = "select pIntpol.Cm, pIntpol.CmDPH, pIntpol.sDPH, pINTpol.RelSzDPH, pINTpol.ProcentoDPH from pInt, pIntpol where pInt.ID = pIntpol.RefAg AND pInt.ID = " + uhradaDPC.refDD + " AND pInt.RefCm =" + menaObjednavky + " ORDER BY (CASE WHEN pINTpol.SText like '%zaokrouhlení%' THEN 0 ELSE 1 END), pINTpol.OrderFld";
                        else dotazDanovehoDokladu = "select pIntpol.Kc, pIntpol.KcDPH, pIntpol.sDPH, pINTpol.RelSzDPH, pINTpol.ProcentoDPH from pInt, pIntpol where pInt.ID = pIntpol.RefAg AND pInt.ID = " + uhradaDPC.refDD + " AND pInt.RefCm is null ORDER BY (CASE WHEN pINTpol.SText like '%zaokrouhlení%' THEN 0 ELSE 1 END), pINTpol.OrderFld";
                        var radkyDanovehoDokladu = sqlToArray(dotazDanovehoDokladu);
                        if (radkyDanovehoDokladu != null)
                        {
                            for (int i = 0; i < radkyDanovehoDokladu.GetLength(0); i++)
                            {
                                double vyskaZakladu = 0;
                                double vyskaDPH = 0;
                                bool sdphRadku = Tools.parseBool(radkyDanovehoDokladu[i, 2]);
                                int sazbaDPHRadku = Tools.parseInt1(radkyDanovehoDokladu[i, 3]);

                                vyskaZakladu = Tools.parseDouble(radkyDanovehoDokladu[i, 0]);
                                vyskaDPH = Tools.parseDouble(radkyDanovehoDokladu[i, 1]);
                                double procentaDPH = Tools.parseDouble(radkyDanovehoDokladu[i, 4]);

                                if (!(maximalniCastka == double.NaN))
                                {
                                    if (maximalniCastka == 0)
                                    {
                                        continue; //již nemohu dál odvádět
                                    }
                                    else if (maximalniCastka < vyskaZakladu + vyskaDPH)
                                    {
                                        // Over the limit, base and VAT are scaled by the same
                                        // factor. For example, 1000 + 210 against 605 gives 500
                                        // and 105.
                                        double koef = maximalniCastka / (vyskaZakladu + vyskaDPH);
                                        vyskaZakladu = Math.Round(vyskaZakladu * koef, 2);
                                        vyskaDPH = Math.Round(vyskaDPH * koef, 2);
                                    }
                                    maximalniCastka -= (vyskaZakladu + vyskaDPH);
                                }
                                vyskaZakladu = -vyskaZakladu;
                                vyskaDPH = -vyskaDPH;
                                // Lines with a zero base are dropped after negation, but they
                                // still counted against the limit.
                                if (vyskaZakladu == 0) continue;

                                odpoctyZaloh.Add(new Zaloha { zdrojovyDoklad = new IdIdsPair(dokladID, null), ciziMena = new IdIdsPair(menaObjednavky, null), castkaZaklad = vyskaZakladu, castkaDPH = vyskaDPH, sazbaDPH = (SazbaDPH)sazbaDPHRadku, sDPH = sdphRadku, procentaDPH = procentaDPH });
                            }
                        }
                    }
                }
            }

            return odpoctyZaloh;
        }

        /// <summary>
        /// Rebuilds the items of a parked document from VTbPLUSODpol. Item data comes from the
        /// source order row, the stock card, or the parked row's joined card. Prices come from the
        /// parked document or are resolved again, depending on prioritaCen. Quantities, serials,
        /// notes, inserting users and packing units come from the parked rows.
        /// </summary>
        public List<PolozkaDokladu> nactiPolozkyOdlozenehoDokladu(int idDokladu, int idAgendy, PrioritaCen prioritaCen = PrioritaCen.DokladZasobaOdlozeny)
        {
            Dictionary<int, PrihlasenyUzivatel> cachedUsers = new Dictionary<int, PrihlasenyUzivatel>();

            //načtení položek odloženého dokladu
            List<PolozkaDokladu> polozky = new List<PolozkaDokladu>();
            var dataPolozek = sqlToArray("SELECT vtbplusodpol.vprradekid,vtbplusodpol.vprskzid, vtbplusodpol.vprmnozstvi,vtbplusodpol.vprvcislo, vtbplusodpol.vprexpirace, vtbplusodpol.vprcena, vtbplusodpol.vprsdph, vtbplusodpol.vprsleva, vtbplusodpol.vprsazbadph, vtbplusodpol.vprprocentodph,vtbplusodpol.VPrpozn,vtbplusodpol.VPrVlozil, VTbPLUSODpol.ID, SKz.Hmotnost, SKz.MJ, skz.ids, skz.nazev, skz.stext, isnull(skz.relsktyp,2) from vtbplusod,vtbplusodpol left join skz on vtbplusodpol.vprskzid=skz.id where vtbplusodpol.refag=vtbplusod.id and vtbplusod.vprdokladid=" + idDokladu + " and vtbplusod.vprrelagid=" + idAgendy);
            // An empty first read is tried once more after 200 ms. Other columns used below: 12
            // parked row ID, 13–18 joined card weight, unit, IDS, name, text, type.
            if (dataPolozek.GetLength(0) == 0)
            {
                Thread.Sleep(200);
                dataPolozek = sqlToArray("SELECT vtbplusodpol.vprradekid,vtbplusodpol.vprskzid, vtbplusodpol.vprmnozstvi,vtbplusodpol.vprvcislo, vtbplusodpol.vprexpirace, vtbplusodpol.vprcena, vtbplusodpol.vprsdph, vtbplusodpol.vprsleva, vtbplusodpol.vprsazbadph, vtbplusodpol.vprprocentodph,vtbplusodpol.VPrpozn,vtbplusodpol.VPrVlozil, VTbPLUSODpol.ID, SKz.Hmotnost, SKz.MJ, skz.ids, skz.nazev, skz.stext, isnull(skz.relsktyp,2) from vtbplusod,vtbplusodpol left join skz on vtbplusodpol.vprskzid=skz.id where vtbplusodpol.refag=vtbplusod.id and vtbplusod.vprdokladid=" + idDokladu + " and vtbplusod.vprrelagid=" + idAgendy);
            }
            for (int j = 0; j < dataPolozek.GetLength(0); j++)
            {
                PolozkaDokladu novaPolozka = new PolozkaDokladu();
                int skzID = Tools.parseInt1(dataPolozek[j, 1]);
                novaPolozka.SKzID = skzID;
                int radekIDorig = Tools.parseInt1(dataPolozek[j, 0]);
                novaPolozka.PolIDorig = radekIDorig;
                bool jeZKatalogu = false;

                string[,] zdrojovePolozky = new string[0, 0];
                // Only agenda 11 looks up a source row, and only when an original row ID exists.
                if (radekIDorig > -1 && idAgendy == 11)
                {
                    zdrojovePolozky = sqlToArray("SELECT objpol.kod, objpol.stext, objpol.pozn, objpol.kcJedn, objpol.sdph, objpol.sleva, objpol.relszdph, objpol.procentodph, isnull(skz.relsktyp,2) from objpol left join skz on skz.id=objpol.refskz where objpol.id=" + radekIDorig);
                }

                // A row without a source entry but with a card is treated as taken from the
                // catalogue.
                if (zdrojovePolozky.GetLength(0) == 0 && skzID > -1)
                {
                    zdrojovePolozky = sqlToArray("SELECT skz.ids, skz.nazev, skz.stext,0,0,0,0,0, isnull(skz.relsktyp,2) from skz where skz.id=" + skzID);
                    if (zdrojovePolozky != null && zdrojovePolozky.GetLength(0) > 0) jeZKatalogu = true;
                }

                if (zdrojovePolozky != null && zdrojovePolozky.GetLength(0) > 0)
                {
                    novaPolozka.SKzIDS = zdrojovePolozky[0, 0];
                    novaPolozka.nazev = zdrojovePolozky[0, 1];
                    novaPolozka.poznamka = zdrojovePolozky[0, 2];
                    novaPolozka.typZasoby = (TypZasoby)Tools.parseInt0(zdrojovePolozky[0, 8]);
                }
                else //zdrojová položka neexistuje (v souhrnných dokladech)
                {
                    novaPolozka.SKzIDS = dataPolozek[j, 15];
                    novaPolozka.nazev = dataPolozek[j, 16];
                    novaPolozka.poznamka = dataPolozek[j, 17];
                    novaPolozka.typZasoby = (TypZasoby)Tools.parseInt0(dataPolozek[j, 18]);
                }

                novaPolozka.cena = new Cena();
                if (prioritaCen == PrioritaCen.DokladZasobaOdlozeny)
                {
                    //načtení jednotkové ceny z odloženého dokladu
                    novaPolozka.cena.jednotkovaCena = Tools.parseDouble(dataPolozek[j, 5]);
                    novaPolozka.cena.sDPH = Tools.parseBool(dataPolozek[j, 6]);
                    novaPolozka.cena.sleva = Tools.parseDouble(dataPolozek[j, 7]);
                    novaPolozka.cena.sazbaDPH = Tools.parseInt0(dataPolozek[j, 8]);
                    novaPolozka.cena.procentaDPH = Tools.parseDouble(dataPolozek[j, 9]);
                }
                else
                {
                    //načtení nové ceny podle kartotéky
                    string refAD = sqlToOne("SELECT RefAD from OBJ WHERE ID=" + idDokladu);
                    // Catalogue items are priced again for the customer found in OBJ.RefAD, in
                    // domestic CZK at rate 1, with discounts shown. Source-row items reuse that
                    // row's price columns.
                    if (jeZKatalogu)
                    {
                        novaPolozka.cena = zjistiProdejniCenu(skzID, Tools.parseInt1(refAD), -1, "CZK", 1, false, true, -1, false);
                    }
                    else
                    {
                        novaPolozka.cena.jednotkovaCena = Tools.parseDouble(zdrojovePolozky[0, 3]);
                        novaPolozka.cena.sDPH = Tools.parseBool(zdrojovePolozky[0, 4]);
                        novaPolozka.cena.sleva = Tools.parseDouble(zdrojovePolozky[0, 5]);
                        novaPolozka.cena.sazbaDPH = Tools.parseInt0(zdrojovePolozky[0, 6]);
                        novaPolozka.cena.procentaDPH = Tools.parseDouble(zdrojovePolozky[0, 7]);
                    }
                }

                novaPolozka.mnozstvi = Tools.parseDouble(dataPolozek[j, 2]);
                novaPolozka.vCislo = dataPolozek[j, 3];
                novaPolozka.expirace = Tools.parseDateTime(dataPolozek[j, 4]);
                novaPolozka.poznamka = dataPolozek[j, 10];
                novaPolozka.hmotnost = Tools.parseDouble(dataPolozek[j, 13]);
                novaPolozka.jednotka = dataPolozek[j, 14];
                // Weighed items are recognised by their unit, in any case: kg, g, q or t.
                novaPolozka.jeVazena = Tools.isIN(novaPolozka.jednotka.ToLower(), "kg", "g", "q", "t");

                // Users are cached per call, so each inserting user is read at most once.
                if (dataPolozek[j, 11].valS())
                {
                    int vlozil = Tools.parseInt1(dataPolozek[j, 11]);
                    if (cachedUsers.ContainsKey(vlozil)) novaPolozka.vlozil = cachedUsers[vlozil];
                    else
                    {
                        var userRow = sqlToArray("SELECT VTbPLUSUSR.VPrJmeno FROM VTbPlusUSR WHERE ID=" + vlozil);
                        if (userRow.GetLength(0) > 0)
                        {
                            cachedUsers.Add(vlozil, new PrihlasenyUzivatel { id = vlozil, celeJmeno = userRow[0, 0] });
                            novaPolozka.vlozil = cachedUsers[vlozil];
                        }
                    }
                }

                novaPolozka.balniJednotky.Clear();
                // Packing units point back to the parked row through a negated ID: row 57 is
                // stored as VPrIDradku -57.
                var balJednotky = sqlToArray("SELECT VTbPREP.VPrCislo, VTbPREPpol.VPrMnozstvi, VTbPREPpol.VPrVlozil, VTbPrepPol.VPrVlozeno, VTbPREPpol.ID FROM VTbPREP, VTbPREPpol WHERE VTbPREP.ID=VTbPREPpol.RefAg AND VTbPREPpol.VPrIDradku=-" + dataPolozek[j, 12]);
                for (int k = 0; k < balJednotky.GetLength(0); k++)
                {
                    novaPolozka.balniJednotky.Add(new BalniJednotka(balJednotky[k, 0], Tools.parseDouble(balJednotky[k, 1]), balJednotky[k, 2], Tools.parseDateTime(balJednotky[k, 3]), Tools.parseInt1(balJednotky[k, 4])));
                }

                polozky.Add(novaPolozka);
            }
            return polozky;
        }

        /// <summary>
        /// Runs a task through the client. Anything other than typDB 3, or any error, gives false.
        /// </summary>
        public bool runExternalTask(int task, string parameters)
        {
            bool finished = false;

            if (nastaveniPohody != null && nastaveniPohody.typDB == 3)
            {
                try
                {
                    finished = xGC.runExternalTask(task, parameters);
                }
                catch { finished = false; }
            }
            return finished;
        }
        /// <summary>
        /// Copies through a 4096-byte buffer until Read returns 0. Neither stream is disposed here.
        /// </summary>
        internal void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
        /// <summary>
        /// Encodes the text as Windows-1250 and gzips it.
        /// </summary>
        internal byte[] Zip(string str)
        {
            var bytes = System.Text.Encoding.GetEncoding(1250).GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray, so that its final block and
                // trailer reach mso.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Asks each port's /status page and picks a server. The first idle one is returned at
        /// once; otherwise the port with the fewest &lt;processing&gt; jobs wins. Ports that fail
        /// validation or do not answer within limit are skipped, and 0 means no port qualified.
        /// Example: two working ports at 3 and 1 jobs give the second.
        /// </summary>
        private int NajdiVhodnyMServer(string adresa, List<int> porty, int limit)
        {
            int nejmeneZpracovava = -1;
            int nejlepsiPort = 0;
            foreach (int port in porty)
            {
                // Outside typDB 0, a port is checked against the company's configuration once and
                // then trusted through the cache.
                if (nastaveniPohody.typDB != 0 && !validniPortyMServeru.Contains(port))
                {
                    if (jeValidniPortMserveru(nastaveniPohody.sqlDB, port)) validniPortyMServeru.Add(port);
                    else continue;
                }


                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + adresa + ":" + port + "/status");
                    request.Method = "GET";
                    request.ContentType = "text/xml";
                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                    request.KeepAlive = true;
                    request.Timeout = limit;
                    request.ReadWriteTimeout = limit;
                    request.UserAgent = "plusSystem - TorteFen";
                    using StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
                    string odpoved = reader.ReadToEnd();
                    if (odpoved.Contains("<status>idle</status>")) return port;
                    if (odpoved.Contains("<status>working</status>"))
                    {
                        // 12 is the length of "<processing>", so the substring is the number
                        // between the tags; unparsable text becomes -1.
                        int zpracovava = odpoved.Substring(odpoved.IndexOf("<processing>") + 12, odpoved.IndexOf("</processing>") - odpoved.IndexOf("<processing>") - 12).ParseAsInt(-1);
                        if (nejmeneZpracovava == -1 || zpracovava < nejmeneZpracovava)
                        {
                            nejmeneZpracovava = zpracovava;
                            nejlepsiPort = port;
                        }
                    }
                }
                catch { continue; }
            }

            return nejlepsiPort;
        }

        /// <summary>
        /// Sends XML to the client and returns its response, or the node picked by XPathToReturn. A
        /// null user falls back to the stored credentials, and a null password becomes "". Client
        /// errors give "", and other typDB values throw.
        /// </summary>
        public string performXMLimport(string data, string appName, int secToWaitForExit, bool killAfter, string XPathToReturn, bool checkDuplicity = false, string user = null, string pass = null, string dbName = null, string xmlFolder = null)
        {
            logEvent(0, "LOG", "TORTEFEN.PohodaDB.performXMLimport", "start", false);

            //ustanoveni uzivatele
            if (user == null)
            {
                user = nastaveniPohody.xmlUser;
                pass = nastaveniPohody._xmlPass.Decrypt();
            }
            if (pass == null) pass = "";

            if (nastaveniPohody != null && nastaveniPohody.typDB == 3)
            {
                string xmlResponse = "";
                try
                {
                    xmlResponse = xGC.getXMLresponse(data, XPathToReturn, user, pass);
                }
                catch
                {
                    xmlResponse = "";
                }
                return xmlResponse;
            }
            else throw new NotImplementedException();
        }
        /// <summary>
        /// Returns the printer name unchanged.
        /// </summary>
        public static string opravPresmerovanouTiskarnu(string puvodniNazev)
        {
            return puvodniNazev;
        }
        /// <summary>
        /// Exports a document with classISDOC into a temporary file and returns its path. An empty
        /// path means failure or an empty file. For typDB 3 it returns "" at once.
        /// </summary>
        public string GenerujISDOC(int AID, string IdentifikaceZasoby, eISDOCType AISDOCType, X509Certificate2 ACertificate = null, string AISDOCField = "")
        {
            if (nastaveniPohody.typDB == 3) return "";
            string errTxt = "";
            // GetTempFileName creates an empty .tmp file; it is renamed to .isdoc so that the
            // exporter writes to a file with that extension.
            string tmpFile = Path.GetTempFileName();
            File.Move(tmpFile, Path.ChangeExtension(tmpFile, ".isdoc"));
            tmpFile = Path.ChangeExtension(tmpFile, ".isdoc");
            classISDOC ISDOC = new classISDOC();
            if (ISDOC.DoExportISDOC(AISDOCType, this, AID, tmpFile, IdentifikaceZasoby, out errTxt, ACertificate, AISDOCField))
            {
                logEvent(0, "", nameof(GenerujISDOC), errTxt);
                if (File.Exists(tmpFile) && new FileInfo(tmpFile).Length > 0)
                    return tmpFile;
                else
                {
                    return "";
                }
            }
            else
            {
                logEvent(0, "False", nameof(GenerujISDOC), errTxt);
                return "";
            }
        }

        /// <summary>
        /// Delegates to the client without a try, so its exceptions reach the caller.
        /// </summary>
        public int GetSKzImageCount(int SKzID)
        {
            if (nastaveniPohody.typDB == 3)
            {
                return xGC.getSKzImageCount(SKzID);
            }
            else throw new NotImplementedException();
        }

        public XMLgateClient.MyBitmap? GetSKzImage(int SKzID, int imgNumber, int width, int height)
        {
            if (nastaveniPohody.typDB == 3)
            {
                return xGC.getSKzImage(SKzID, imgNumber, width, height);
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Looks for a user agenda whose main table is "VTb" + nazev. The counts compare its header
        /// columns (items=0) and row columns (items=1).
        /// </summary>
        public int UzivAgendaTest(string nazev, int sloupceAg, int sloupcePol)
        {
            var idAgendy = sqlToOne("SELECT ID FROM sVP WHERE TabMain=" + ("VTb" + nazev).ToStringMSSQL());

            if (idAgendy.valS())
            {
                var pocetSloupcuAg = sqlToOne("select count (id) from svppol where items=0 and refag=" + idAgendy).ParseAsInt(0);
                var pocetSloupcuPol = sqlToOne("select count (id) from svppol where items=1 and refag=" + idAgendy).ParseAsInt(0);
                if (pocetSloupcuAg != sloupceAg || pocetSloupcuPol != sloupcePol) return 2; //agenda existuje a obsahuje neadekvátní počet sloupců
                else return 1; //agenda existuje a obsahuje správný počet sloupců
            }
            else return 0; //agenda neexistuje
        }

        /// <summary>
        /// Issues the next number of the series with the given IDS. Exactly one series must match.
        /// The result is the IDS with year tokens filled in, followed by the stored Cislo, and
        /// Cislo is then advanced keeping its width. Example: Cislo "0099" is issued and "0100" is
        /// stored; "99" becomes "100".
        /// </summary>
        public string GenerovatCislo(string AIdsRady)
        {
            var data = sqlToArray("select ID, IDS, Cislo from sCRady where IDS = " + AIdsRady.ToStringMSSQL());
            if (data.GetLength(0) != 1) throw new Exception("Číselná řada nenalezena!");
            IdIdsNazevPair radaCisel = new IdIdsNazevPair(data[0, 0].ParseAsInt(-1), data[0, 1].ToStringDef(""), data[0, 2].ToStringDef(""));

            // The stored number must parse to 1 or more, otherwise an exception is thrown before
            // anything is issued.
            int cislo = radaCisel.nazev.ParseAsInt(-1);
            if (cislo < 1) throw new Exception("Chyba číselné řady!");

            string generovaneCislo = radaCisel.IDS.Replace("yyyy", DateTime.Today.ToString("yyyy")).Replace("yy", DateTime.Today.ToString("yy")) + radaCisel.nazev;
            if (generovaneCislo == "") throw new Exception("Nepodařilo se vygenerovat číslo dokladu!");

            // The update must report exactly one row. A failure after the number was built throws,
            // and the number is not returned.
            if (sqlUpdate("update sCRady " + Environment.NewLine +
                     "  set Cislo = '{0}' " + Environment.NewLine +
                     "  where (ID = {1})", (++cislo).ToString("D" + radaCisel.nazev.Length), radaCisel.ID) != 1)
                throw new Exception("Aktualizace generátoru číselné řady selhala!");

            return generovaneCislo;
        }

        /// <summary>
        /// Same issuing rule as the IDS overload, using the first series NacistCiselnouRadu picks
        /// for the agenda.
        /// </summary>
        public string GenerovatCislo(int AIdAgendy, bool AIgnorovatRokRady = false, string AVlastniPodminkaSql = null)
        {
            IdIdsNazevPair radaCisel = NacistCiselnouRadu(AIdAgendy, AIgnorovatRokRady, AVlastniPodminkaSql);

            int cislo = radaCisel.nazev.ParseAsInt(-1);
            if (cislo < 1) throw new Exception("Chyba číselné řady!");

            string generovaneCislo = radaCisel.IDS.Replace("yyyy", DateTime.Today.ToString("yyyy")).Replace("yy", DateTime.Today.ToString("yy")) + radaCisel.nazev;
            if (generovaneCislo == "") throw new Exception("Nepodařilo se vygenerovat číslo dokladu!");

            if (sqlUpdate("update sCRady " + Environment.NewLine +
                     "  set Cislo = '{0}' " + Environment.NewLine +
                     "  where (ID = {1})", (++cislo).ToString("D" + radaCisel.nazev.Length), radaCisel.ID) != 1)
                throw new Exception("Aktualizace generátoru číselné řady selhala!");

            return generovaneCislo;
        }

        /// <summary>
        /// Returns the first row of NacistCiselneRady: the agenda's default series comes first,
        /// then the latest year. Its Cislo must parse to 1 or more.
        /// </summary>
        public IdIdsNazevPair NacistCiselnouRadu(int AIdAgendy, bool AIgnorovatRokRady = false, string AVlastniPodminkaSql = null)
        {
            var data = NacistCiselneRady(AIdAgendy, AIgnorovatRokRady, AVlastniPodminkaSql);

            string cislo = data.Rows[0]["Cislo"].ToStringDef("");
            int cisloRadyCelkem = cislo.ParseAsInt(-1);

            if (cisloRadyCelkem < 1) throw new Exception("Chyba číselné řady!");

            return new IdIdsNazevPair(data.Rows[0]["ID"].ParseAsInt(-1), data.Rows[0]["IDS"].ToString(), cislo);
        }

        public alnenexDataTable NacistCiselneRady(int AIdAgendy, bool AIgnorovatRokRady = false, string AVlastniPodminkaSql = null)
        {
            alnenexDataTable data = new alnenexDataTable(this);
            // {0} stands for the current year and {1} for the agenda ID passed after the text. A
            // series without a year matches any year unless AIgnorovatRokRady drops the filter.
            // Ordering: series referenced as defaults from sVP first, then the newest year, then
            // IDS.
            if (!data.DBLoadSQL("select sCRady.*, (select count(*) from sVP where (sVP.RelCR = sCRady.ID)) as Vychozi " + Environment.NewLine +
                                "  from sCRady " + Environment.NewLine +
                                "  where (sCRady.RelCrAg = {1}) " + Environment.NewLine +
                                AVlastniPodminkaSql.ToSQLWhereIfNotEmpty("and") + Environment.NewLine +
                                (AIgnorovatRokRady ? "" :
                                "    and (coalesce(sCRady.Rok, {0}) = {0}) ") + Environment.NewLine +
                                "  order by Vychozi desc, coalesce(sCRady.Rok, 0) desc, sCRady.IDS", DateTime.Today.Year, AIdAgendy.ToString()))
                throw new Exception("Načítání číselných řad agendy selhalo!");


            // An empty result throws instead of returning an empty table, so NacistCiselnouRadu
            // can read Rows[0].
            if (data.Rows.Count == 0) throw new Exception("Nenalezena žádná vhodná číselná řada agendy!");
            return data;
        }

        /// <summary>
        /// Maps a table name and the record's subtype to a document type, then saves through the
        /// TypDokladu overload. The subtype 0 from ZjistiRelTpXX is stored in the type table as -1.
        /// </summary>
        public bool UlozDokument(string Tabulka, int idDokladu, string JmenoSouboru, byte[] ObsahSouboru)
        {
            int RelTpXX = ZjistiRelTpXX(Tabulka, idDokladu);
            if (RelTpXX == 0) RelTpXX = -1;
            var typDokladu = PohodaInfo.InformaceDokladu.Find(x => x.tabulka.ToLower() == Tabulka.ToLower() && x.relTpXX == RelTpXX);
            if (typDokladu == null) return false;
            return UlozDokument(typDokladu.typDokladu, idDokladu, JmenoSouboru, ObsahSouboru);
        }

        /// <summary>
        /// Writes a file into the record's document folder under cestaDocu. A missing DocDirs entry
        /// is created as folder\series IDS\document number, then read back. An existing file of the
        /// same name is overwritten.
        /// </summary>
        public bool UlozDokument(TypDokladu typDokladu, int idDokladu, string JmenoSouboru, byte[] ObsahSouboru)
        {
            var typDokladuZaznam = PohodaInfo.InformaceDokladu.Find(x => x.typDokladu == typDokladu);
            if (typDokladuZaznam == null) return false;

            int RelAgID = typDokladuZaznam.relAg;
            string dirPart = sqlToOne($"SELECT Dir FROM DocDirs WHERE RelAgId={RelAgID} AND RelID={idDokladu}");
            if (string.IsNullOrWhiteSpace(dirPart))
            {
                string setDir = jeSlovak ? typDokladuZaznam.NazevSlozkyDokumentySK : typDokladuZaznam.NazevSlozkyDokumentyCZ;
                string Tab = typDokladuZaznam.tabulka;
                var numRows = sqlToArray($"SELECT {Tab}.Cislo, sCrady.IDS FROM {Tab} LEFT JOIN sCrady ON {Tab}.RelCR=sCrady.ID WHERE {Tab}.ID={idDokladu}");
                if (numRows.GetLength(0) == 0) return false;


                string cislo = numRows[0, 0];
                string RadaIDS = numRows[0, 1];
                // The type's folder name depends on jeSlovak, and the series IDS and number come
                // from the record.
                string reqPath = Path.Combine(setDir, RadaIDS, cislo);
                sqlUpdate($"INSERT INTO DocDirs (RelAgID, RelID, Dir) VALUES ({RelAgID},{idDokladu},'{reqPath}')");
                dirPart = sqlToOne($"SELECT Dir FROM DocDirs WHERE RelAgId={RelAgID} AND RelID={idDokladu}");
            }
            var dir = Path.Combine(nastaveniPohody.cestaDocu, dirPart);
            if (string.IsNullOrWhiteSpace(dir)) return false;
            // Creating the folder and checking it again turns a failed creation into false instead
            // of a failed write.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (!Directory.Exists(dir)) return false;
            using (var fs = new FileStream(Path.Combine(dir, JmenoSouboru), FileMode.Create, FileAccess.Write)) { fs.Write(ObsahSouboru, 0, ObsahSouboru.Length); }
            return File.Exists(Path.Combine(dir, JmenoSouboru));
        }

        /// <summary>
        /// Writes to the given path, overwriting any existing file, and reports whether it exists
        /// afterwards.
        /// </summary>
        public bool UlozDokument(string CestaAJmenoSouboru, byte[] ObsahSouboru)
        {
            using (var fs = new FileStream(CestaAJmenoSouboru, FileMode.Create, FileAccess.Write)) { fs.Write(ObsahSouboru, 0, ObsahSouboru.Length); }
            return File.Exists(CestaAJmenoSouboru);
        }

        /// <summary>
        /// Saves a file for a stock card or an address-book entry. Its folder is named after the
        /// first non-empty of up to four identifying columns. A new folder must be empty or missing
        /// and not registered in DocDirs, and it is registered before writing.
        /// </summary>
        public bool UlozDokumentCiselniky(TypCiselniku typCiselniku, int idZaznamu, string JmenoSouboru, byte[] ObsahSouboru)
        {
            int RelAgID = 0;
            string setDir = string.Empty;
            string getNames = string.Empty;
            if (typCiselniku == TypCiselniku.Zasoby)
            {
                RelAgID = (int)CiselnikyRelAg.CiselnikZasoby;
                setDir = "Sklady\\Zásoby";
                getNames = $"SELECT IDS, Nazev,null,null FROM SKz WHERE ID={idZaznamu}";
            }
            else if (typCiselniku == TypCiselniku.Adresar)
            {
                RelAgID = (int)CiselnikyRelAg.CiselnikAdresar;
                setDir = jeSlovak ? "Adresár\\Adresár" : "Adresář\\Adresář";
                getNames = $"SELECT ICO, Cislo, Firma, Jmeno FROM AD WHERE ID={idZaznamu}";
            }

            string dirPart = sqlToOne($"SELECT Dir FROM DocDirs WHERE RelAgId={RelAgID} AND RelID={idZaznamu}");
            if (string.IsNullOrWhiteSpace(dirPart))
            {
                var sqlRows = sqlToArray(getNames);
                if (sqlRows.GetLength(0) == 0) return false;

                string dirParts = string.Empty;
                // Characters invalid in file names split the text and are joined back with _, so
                // "A/B" becomes "A_B".
                for (int i = 0; i < 4; i++)
                {
                    if (!string.IsNullOrWhiteSpace(sqlRows[0, i]))
                    {
                        dirParts = string.Join("_", sqlRows[0, i].Split(Path.GetInvalidFileNameChars()));
                        break;
                    }
                }

                // Tries the name itself, then subfolders "(1)", "(2)"… inside it, since
                // Path.Combine adds the suffix as a further path segment. The loop ends at the
                // first free path.
                int attempt = 0;
                while (true)
                {
                    string reqPath = Path.Combine(setDir, dirParts, attempt > 0 ? $"({attempt})" : string.Empty);
                    if ((!Directory.Exists(Path.Combine(nastaveniPohody.cestaDocu, reqPath)) || Directory.GetFiles(Path.Combine(nastaveniPohody.cestaDocu, reqPath)).Length == 0) && sqlToOne("SELECT ID FROM DocDirs WHERE Dir=" + reqPath.ToStringMSSQL()).ParseAsInt(-1) == -1)
                    {
                        sqlUpdate($"INSERT INTO DocDirs (RelAgID, RelID, Dir) VALUES ({RelAgID},{idZaznamu},{reqPath.ToStringMSSQL()})");
                        dirPart = sqlToOne($"SELECT Dir FROM DocDirs WHERE RelAgId={RelAgID} AND RelID={idZaznamu}");
                        break;
                    }
                    attempt++;
                }
            }
            var dir = Path.Combine(nastaveniPohody.cestaDocu, dirPart);
            if (string.IsNullOrWhiteSpace(dir)) return false;
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (!Directory.Exists(dir)) return false;
            using (var fs = new FileStream(Path.Combine(dir, JmenoSouboru), FileMode.Create, FileAccess.Write)) { fs.Write(ObsahSouboru, 0, ObsahSouboru.Length); }
            return File.Exists(Path.Combine(dir, JmenoSouboru));
        }

        /// <summary>
        /// Same folder logic as the byte overload, but the existing file is moved or copied in
        /// under its own name. Moving first deletes a file of that name in the target, since
        /// File.Move will not overwrite; copying overwrites.
        /// </summary>
        public bool UlozDokumentCiselniky(TypCiselniku typCiselniku, int idZaznamu, string puvodniSoubor, bool PresunoutMistoKopirovani)
        {
            int RelAgID = 0;
            string setDir = string.Empty;
            string getNames = string.Empty;
            if (typCiselniku == TypCiselniku.Zasoby)
            {
                RelAgID = (int)CiselnikyRelAg.CiselnikZasoby;
                setDir = "Sklady\\Zásoby";
                getNames = $"SELECT IDS, Nazev,null,null FROM SKz WHERE ID={idZaznamu}";
            }
            else if (typCiselniku == TypCiselniku.Adresar)
            {
                RelAgID = (int)CiselnikyRelAg.CiselnikAdresar;
                setDir = jeSlovak ? "Adresár\\Adresár" : "Adresář\\Adresář";
                getNames = $"SELECT ICO, Cislo, Firma, Jmeno FROM AD WHERE ID={idZaznamu}";
            }

            string dirPart = sqlToOne($"SELECT Dir FROM DocDirs WHERE RelAgId={RelAgID} AND RelID={idZaznamu}");
            if (string.IsNullOrWhiteSpace(dirPart))
            {
                var sqlRows = sqlToArray(getNames);
                if (sqlRows.GetLength(0) == 0) return false;

                string dirParts = string.Empty;
                for (int i = 0; i < 4; i++)
                {
                    if (!string.IsNullOrWhiteSpace(sqlRows[0, i]))
                    {
                        dirParts = string.Join("_", sqlRows[0, i].Split(Path.GetInvalidFileNameChars()));
                        break;
                    }
                }

                int attempt = 0;
                while (true)
                {
                    string reqPath = Path.Combine(setDir, dirParts, attempt > 0 ? $"({attempt})" : string.Empty);
                    if ((!Directory.Exists(Path.Combine(nastaveniPohody.cestaDocu, reqPath)) || Directory.GetFiles(Path.Combine(nastaveniPohody.cestaDocu, reqPath)).Length == 0) && sqlToOne("SELECT ID FROM DocDirs WHERE Dir=" + reqPath.ToStringMSSQL(), "-1").ParseAsInt(-1) == -1)
                    {
                        sqlUpdate($"INSERT INTO DocDirs (RelAgID, RelID, Dir) VALUES ({RelAgID},{idZaznamu},{reqPath.ToStringMSSQL()})");
                        dirPart = sqlToOne($"SELECT Dir FROM DocDirs WHERE RelAgId={RelAgID} AND RelID={idZaznamu}");
                        break;
                    }
                    attempt++;
                }
            }
            var dir = Path.Combine(nastaveniPohody.cestaDocu, dirPart);
            if (string.IsNullOrWhiteSpace(dir)) return false;
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (!Directory.Exists(dir)) return false;
            if (PresunoutMistoKopirovani)
            {
                if (File.Exists(Path.Combine(dir, Path.GetFileName(puvodniSoubor)))) File.Delete(Path.Combine(dir, Path.GetFileName(puvodniSoubor)));
                File.Move(puvodniSoubor, Path.Combine(dir, Path.GetFileName(puvodniSoubor)));
            }
            else File.Copy(puvodniSoubor, Path.Combine(dir, Path.GetFileName(puvodniSoubor)), true);

            return File.Exists(Path.Combine(dir, Path.GetFileName(puvodniSoubor)));
        }

        /// <summary>
        /// For typDB 3 the client uploads; the NotImplementedException for other values is caught
        /// like any error, logged and returned as false.
        /// </summary>
        public bool uploadFile(string pathLocal, string pathRemote, bool documents)
        {
            try
            {
                if (nastaveniPohody.typDB == 3) return xGC.uploadFile(pathLocal, pathRemote, documents);
                else throw new NotImplementedException();
            }
            catch (Exception e)
            {
                Tools.DoLog((nastaveniPohody.typDB == 3 ? "XMLgateClient" : "PohodaDB") + ".uploadFile", e.GetFullReport());
                return false;
            }
        }
        /// <summary>
        /// Outside typDB 3 this is a local copy from the documents folder when documents is true.
        /// File.Copy without overwrite fails if pathLocal exists, and that failure is logged and
        /// gives false.
        /// </summary>
        public bool downloadFile(string pathRemote, bool documents, string pathLocal)
        {
            try
            {
                if (nastaveniPohody.typDB == 3) return xGC.downloadFile(pathLocal, pathRemote, documents);
                else
                {
                    if (documents) pathRemote = Path.Combine(nastaveniPohody.cestaDocu, pathRemote);
                    var dir = Path.GetDirectoryName(pathLocal);
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    File.Copy(pathRemote, pathLocal);
                    return true;
                }
            }
            catch (Exception e)
            {
                Tools.DoLog((nastaveniPohody.typDB == 3 ? "XMLgateClient" : "PohodaDB") + ".downloadFile", e.GetFullReport());
                return false;
            }
        }
        /// <summary>
        /// Lists files recursively, or top level only, with names relative to the root. For
        /// example, root\A\b.pdf becomes A\b.pdf. A missing folder gives null, and so does any
        /// error, after logging.
        /// </summary>
        public List<ListFileInfo> listFiles(string pathRemote, bool documents, string mask = "*.*", bool topDirOnly = false)
        {
            try
            {
                if (nastaveniPohody.typDB == 3) return xGC.listFiles(pathRemote, documents, mask, topDirOnly);
                else
                {
                    if (documents) pathRemote = Path.Combine(nastaveniPohody.cestaDocu, pathRemote);
                    if (!Directory.Exists(pathRemote)) return null;
                    var soubory = Directory.GetFiles(pathRemote, mask, topDirOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
                    List<ListFileInfo> files = new List<ListFileInfo>();
                    foreach (var soubor in soubory)
                    {
                        files.Add(new ListFileInfo
                        {
                            Name = soubor.Replace(pathRemote, "").TrimStart('\\'),
                            Size = new FileInfo(soubor).Length
                        });
                    }
                    return files;
                }
            }
            catch (Exception e)
            {
                Tools.DoLog((nastaveniPohody.typDB == 3 ? "XMLgateClient" : "PohodaDB") + ".listFiles", e.GetFullReport());
                return null;
            }
        }

        /// <summary>
        /// Decodes the SKONFIG SETTINGS blob into name/value pairs. After the first 10 bytes, each
        /// name and each value is one length byte followed by that many bytes, decoded as
        /// Windows-1250. Empty names are skipped, and the first occurrence of a name wins.
        /// </summary>
        public alnenexXmlDictionary<string, string> GetGlobalSettings()
        {
            var dict = new alnenexXmlDictionary<string, string>();
            if (sqlToDataTable("SELECT top 1 SETTINGS FROM SKONFIG", out DataTable tbl) && tbl?.Rows?.Count == 1)
            {
                byte[] blob = (byte[])tbl.Rows[0][0];
                string nf = String.Empty; bool konec = false;
                // One char per byte keeps each byte's value, so Convert.ToByte below gets the
                // original bytes back.
                for (int i = 0; i < blob.Length; i++) nf += ((char)blob[i]).ToString();
                int pos = 10;
                while (!konec)
                {
                    if (pos < nf.Length)
                    {
                        // Example: bytes 3 a b c 2 x y give "abc" = "xy" and move pos forward by
                        // 7. A length that runs past the end throws IndexOutOfRangeException.
                        int charCount = nf[pos];
                        byte[] nameBytes = new byte[charCount];
                        for (int i = 0; i < charCount; i++) nameBytes[i] = Convert.ToByte(nf[pos + i + 1]);

                        pos += charCount + 1; charCount = nf[pos];
                        byte[] valBytes = new byte[charCount];
                        for (int i = 0; i < charCount; i++) valBytes[i] = Convert.ToByte(nf[pos + i + 1]);

                        if (nameBytes.Length != 0)
                        {
                            string name = Encoding.GetEncoding(1250).GetString(nameBytes);
                            string val = Encoding.GetEncoding(1250).GetString(valBytes);
                            if (!dict.ContainsKey(name)) dict.Add(name, val);
                        }
                        pos += charCount + 1;
                    }
                    else konec = true;
                }
            }
            return dict;
        }

        /// <summary>
        /// Runs the blocking update on a thread-pool thread. TaskCompletionSource passes the
        /// result, or the exception, to the awaiting caller.
        /// </summary>
        public async Task<int> SqlUpdateAsync(string ACommand)
        {
            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    tcs.SetResult(sqlUpdate(ACommand));
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return await tcs.Task;
        }

        public async Task<string> SqlToOneAsync(string ACommand)
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    tcs.SetResult(sqlToOne(ACommand));
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return await tcs.Task;
        }

        /// <summary>
        /// Unlike the synchronous form, a false from sqlToDataTable becomes an exception here, so
        /// the awaited task faults instead of yielding null.
        /// </summary>
        public async Task<DataTable> SqlToDataTableAsync(string ACommand)
        {
            TaskCompletionSource<DataTable> tcs = new TaskCompletionSource<DataTable>();
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    if (!sqlToDataTable(ACommand, out DataTable output)) throw new Exception("SqlToDataTable selhalo!");
                    tcs.SetResult(output);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return await tcs.Task;
        }

        public async Task<string[,]> SqlToArrayAsync(string ACommand)
        {
            TaskCompletionSource<string[,]> tcs = new TaskCompletionSource<string[,]>();
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    tcs.SetResult(sqlToArray(ACommand));
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return await tcs.Task;
        }
    }
}
