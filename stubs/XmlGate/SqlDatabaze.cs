// Stand-in for POHODA's MS SQL server behind XMLgate: every POHODA database (company file) is one SQLite file
// <name>.db in the data folder, attached under its own name; the T-SQL forms the library and the app send are
// rewritten here (a few regexes) or registered as functions.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using TorteFen;

namespace XmlGate
{
    /// <summary>Výsledek dotazu: názvy a typy sloupců, řádky (hodnoty převedené na typy sloupců, null = DBNull).</summary>
    public class SqlVysledek
    {
        public List<string> Sloupce = new List<string>();
        public List<Type> Typy = new List<Type>();
        public List<object[]> Radky = new List<object[]>();
        internal List<object[]> Surove = new List<object[]>();
    }

    public class SqlDatabaze
    {
        private const RegexOptions cOpt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        public string Slozka { get; }
        public string VychoziDB { get; }

        public SqlDatabaze(string slozka, string vychoziDB)
        {
            Slozka = slozka;
            VychoziDB = vychoziDB;
            Directory.CreateDirectory(slozka);
            if (!Directory.GetFiles(slozka, "*.db").Any())
                Zalozit();
        }

        /// <summary>Nová datová složka: firma.sql (schéma firmy) a zasoby.sql (společné zásoby) + &lt;db&gt;.sql pro každou databázi, ostatní soubory Demo se kopírují.</summary>
        private void Zalozit()
        {
            Assembly asm = typeof(SqlDatabaze).Assembly;
            string schema = Zdroj("firma.sql") + Zdroj("zasoby.sql");
            foreach (string res in asm.GetManifestResourceNames().Where(x => x.StartsWith("Demo/")))
            {
                string nazev = res.Substring(5);
                if (nazev == "firma.sql" || nazev == "zasoby.sql") continue;
                if (!nazev.EndsWith(".sql"))
                {
                    File.WriteAllText(Path.Combine(Slozka, nazev), Zdroj(nazev));
                    continue;
                }
                string db = Path.GetFileNameWithoutExtension(nazev);
                using (var con = new SqliteConnection(RetezecSpojeni(Path.Combine(Slozka, db + ".db"))))
                {
                    con.Open();
                    Registruj(con);
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = Kolace((db.EndsWith("_sys", StringComparison.OrdinalIgnoreCase) ? "" : schema) + Zdroj(nazev));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        private static string Zdroj(string nazev)
        {
            using (var s = typeof(SqlDatabaze).Assembly.GetManifestResourceStream("Demo/" + nazev))
            using (var r = new StreamReader(s))
                return r.ReadToEnd();
        }

        private static string RetezecSpojeni(string soubor) => new SqliteConnectionStringBuilder { DataSource = soubor, Pooling = false }.ToString();

        /// <summary>Soubor databáze podle jména (bez ohledu na velikost písmen); null, pokud není.</summary>
        public string Soubor(string databaze) =>
            Directory.GetFiles(Slozka, "*.db").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), databaze, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Spojení, jehož main je zadaná databáze (prázdná = výchozí); všechny ostatní databáze složky jsou připojené pod svým jménem.
        /// </summary>
        public SqliteConnection Otevri(string databaze)
        {
            string db = string.IsNullOrWhiteSpace(databaze) ? VychoziDB : databaze.Trim();
            string soubor = Soubor(db) ?? throw new Exception("Databáze '" + db + "' neexistuje.");
            var con = new SqliteConnection(RetezecSpojeni(soubor));
            con.Open();
            Registruj(con);
            foreach (string f in Directory.GetFiles(Slozka, "*.db").Where(f => f != soubor))
                Prikaz(con, "ATTACH DATABASE '" + f.Replace("'", "''") + "' AS \"" + Path.GetFileNameWithoutExtension(f) + "\"", false);
            return con;
        }

        /// <summary>Jméno databáze, která je v tomto spojení main.</summary>
        private static string Hlavni(SqliteConnection con) => Path.GetFileNameWithoutExtension(con.DataSource);

        /// <summary>Funkce a kolace, které MS SQL má a SQLite ne (porovnání textu bez ohledu na velikost písmen i pro češtinu).</summary>
        private static void Registruj(SqliteConnection con)
        {
            // Returns text formatted as yyyy-MM-dd HH:mm:ss with no fractional seconds, whereas
            // GETDATE in MS SQL returns a datetime value that carries milliseconds.
            con.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), false);
            // Compares by ordinal code points ignoring case, so the sort order differs from a
            // Czech MS SQL collation, where for example ch sorts after h.
            con.CreateCollation("NOCASE", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
            // Only % and _ act as wildcards here and square brackets are escaped and matched
            // literally, unlike MS SQL LIKE, where [abc] and [^abc] are character sets.
            con.CreateFunction("like", (string vzor, string hodnota) => vzor == null || hodnota == null ? (bool?)null :
                Regex.IsMatch(hodnota, "^" + Regex.Escape(vzor).Replace("%", ".*").Replace("_", ".") + "$", cOpt), true);
        }

        /// <summary>Textové sloupce v CREATE TABLE dostanou COLLATE NOCASE (jako MS SQL s kolací CI).</summary>
        private static string Kolace(string sql) =>
            Regex.Replace(sql, @"\bcreate\s+table\s[^;]*", t => Regex.Replace(t.Value, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*(\d+|max)\s*\))?", "$0 COLLATE NOCASE", cOpt), cOpt);

        /// <summary>T-SQL → SQLite: db.dbo.t, ISNULL, číslo slepené s klíčovým slovem (1AND), INFORMATION_SCHEMA.COLUMNS, OFFSET/FETCH, TOP n, OUTPUT INSERTED, UPDATE … SET t.sloupec, CREATE TABLE.</summary>
        public static string Prepis(string sql, string hlavni)
        {
            sql = Regex.Replace(sql, @"(\[?)(\w+)(\]?)\.(\[dbo\]|dbo)\.", m =>
                (string.Equals(m.Groups[2].Value, hlavni, StringComparison.OrdinalIgnoreCase) ? "main" : m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value) + ".", cOpt);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", cOpt);
            sql = Regex.Replace(sql, @"(?<![\w.])(\d+)(?=(and|or|order|group|union)\b)", "$1 ", cOpt);
            sql = Regex.Replace(sql, @"\binformation_schema\.columns\b", "(select m.name collate nocase as TABLE_NAME, c.name collate nocase as COLUMN_NAME, lower(substr(c.type, 1, instr(c.type || '(', '(') - 1)) " +
                "as DATA_TYPE from sqlite_master m join pragma_table_info(m.name) c where m.type = 'table')", cOpt);
            sql = Regex.Replace(sql, @"\boffset\s*\(?\s*(\d+)\s*\)?\s*rows\s+fetch\s+(next|first)\s*\(?\s*(\d+)\s*\)?\s*rows\s+only", "LIMIT $3 OFFSET $1", cOpt);
            Match top = Regex.Match(sql, @"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s", cOpt);
            if (top.Success)
                sql = (sql.Substring(0, top.Index) + "select " + top.Groups[1].Value + sql.Substring(top.Index + top.Length)).Trim().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            Match vystup = Regex.Match(sql, @"^(\s*insert\s+into\s+.*?)\boutput\s+(inserted\.\S+(\s*,\s*inserted\.\S+)*)\s+(.*?)[\s;]*$", cOpt);
            if (vystup.Success)
                sql = vystup.Groups[1].Value + vystup.Groups[4].Value + " RETURNING " + Regex.Replace(vystup.Groups[2].Value, @"inserted\.", "", cOpt);
            if (Regex.IsMatch(sql, @"^\s*update\s", cOpt))
                sql = Regex.Replace(sql, @"(\bset\s+|,\s*)\w+\.(\[?\w+\]?\s*=)", "$1$2", cOpt);
            return Kolace(sql);
        }

        /// <summary>Příkaz bez výsledku (SQL UPDATE="1"): počet změněných řádků.</summary>
        public static int Prikaz(SqliteConnection con, string sql, bool prepsat = true, params (string, object)[] parametry)
        {
            using (var cmd = Prikazem(con, sql, prepsat, parametry))
                return Math.Max(cmd.ExecuteNonQuery(), 0);
        }

        private static SqliteCommand Prikazem(SqliteConnection con, string sql, bool prepsat, (string, object)[] parametry)
        {
            var cmd = con.CreateCommand();
            cmd.CommandText = prepsat ? Prepis(sql, Hlavni(con)) : sql;
            foreach (var (jmeno, hodnota) in parametry)
                cmd.Parameters.AddWithValue(jmeno, hodnota ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Dotaz (i DML s RETURNING): první výsledková sada se sloupci; typy sloupců podle deklarace, jinak podle hodnot.</summary>
        public static SqlVysledek Dotaz(SqliteConnection con, string sql, bool prepsat = true, params (string, object)[] parametry)
        {
            var v = new SqlVysledek();
            var deklarace = new List<string>();
            using (var cmd = Prikazem(con, sql, prepsat, parametry))
            using (var r = cmd.ExecuteReader())
            {
                while (r.FieldCount == 0 && r.NextResult()) { }
                for (int i = 0; i < r.FieldCount; i++)
                {
                    string jmeno = r.GetName(i);
                    // A repeated column name gets its index appended, so ID at 0 and 2 gives ID
                    // and ID2, whereas a SqlDataReader against MS SQL keeps both names unchanged.
                    v.Sloupce.Add(v.Sloupce.Contains(jmeno, StringComparer.OrdinalIgnoreCase) ? jmeno + i : jmeno);
                }
                bool prvni = true;
                while (r.Read())
                {
                    object[] radek = new object[r.FieldCount];
                    r.GetValues(radek);
                    v.Surove.Add(radek);
                    if (prvni)
                        for (int i = 0; i < r.FieldCount; i++) deklarace.Add(Deklarace(r, i));
                    prvni = false;
                }
                if (prvni)
                    for (int i = 0; i < r.FieldCount; i++) deklarace.Add(Deklarace(r, i));
            }
            for (int i = 0; i < v.Sloupce.Count; i++)
                v.Typy.Add(Typ(deklarace[i], v.Surove.Select(x => x[i])));
            foreach (object[] s in v.Surove)
                v.Radky.Add(s.Select((x, i) => Preved(x, v.Typy[i])).ToArray());
            return v;
        }

        private static string Deklarace(SqliteDataReader r, int i)
        {
            try { return r.GetDataTypeName(i).ToLowerInvariant(); } catch { return ""; }
        }

        /// <summary>Typ sloupce jako u MS SQL: deklarovaný typ, u výrazů podle hodnot.</summary>
        private static Type Typ(string decl, IEnumerable<object> hodnoty)
        {
            if (decl == "bigint") return typeof(long);
            // smallint and tinyint come back as int here, whereas SqlClient reads them as Int16
            // and Byte.
            if (decl.IsInSetOfValues("int", "smallint", "tinyint")) return typeof(int);
            if (decl == "bit") return typeof(bool);
            // money, decimal and numeric become double here, whereas SqlClient reads them as
            // System.Decimal, so values such as 0.1 are no longer exact.
            if (decl.IsInSetOfValues("float", "double", "money", "decimal", "numeric")) return typeof(double);
            if (decl.StartsWith("date") || decl == "smalldatetime") return typeof(DateTime);
            if (decl.IsInSetOfValues("image", "varbinary", "binary")) return typeof(byte[]);
            if (decl.Contains("char") || decl == "ntext") return typeof(string);
            var h = hodnoty.Where(x => !(x is DBNull)).ToList();
            if (h.Count == 0) return decl == "integer" ? typeof(int) : decl == "real" ? typeof(double) : typeof(string);
            if (h.Any(x => x is byte[])) return typeof(byte[]);
            if (h.Any(x => x is string)) return typeof(string);
            if (h.Any(x => x is double)) return typeof(double);
            return h.All(x => (long)x >= int.MinValue && (long)x <= int.MaxValue) ? typeof(int) : typeof(long);
        }

        private static object Preved(object x, Type typ)
        {
            if (x is DBNull || x.GetType() == typ) return x;
            try
            {
                if (typ == typeof(bool)) return x is string s ? s.ParseAsBool(false) : Convert.ToInt64(x, CultureInfo.InvariantCulture) != 0;
                if (typ == typeof(DateTime)) return (object)x.ParseAsDateTime(null) ?? DBNull.Value;
                if (typ == typeof(string)) return Convert.ToString(x, CultureInfo.InvariantCulture);
                return Convert.ChangeType(x, typ, CultureInfo.InvariantCulture);
            }
            catch { return DBNull.Value; }
        }

        /// <summary>Výsledek jako string[,] pro JSON (NULL = "", bit = True/False jako .NET u MS SQL).</summary>
        public static string[,] NaPole(SqlVysledek v)
        {
            string[,] pole = new string[v.Surove.Count, v.Sloupce.Count];
            for (int j = 0; j < v.Surove.Count; j++)
                for (int i = 0; i < v.Sloupce.Count; i++)
                {
                    object x = v.Radky[j][i];
                    pole[j, i] = x is DBNull ? "" : x is bool b ? b.ToString() : x is byte[] ? Convert.ToBase64String((byte[])x)
                        : v.Typy[i] == typeof(DateTime) ? Convert.ToString(v.Surove[j][i], CultureInfo.InvariantCulture)
                        : Convert.ToString(x, CultureInfo.InvariantCulture);
                }
            return pole;
        }

        /// <summary>Výsledek jako DataTable (typované sloupce) – XML se schématem pro úlohu SQLTABLE.</summary>
        public static DataTable NaTabulku(SqlVysledek v)
        {
            var dt = new DataTable("Table");
            for (int i = 0; i < v.Sloupce.Count; i++)
                dt.Columns.Add(v.Sloupce[i], v.Typy[i]);
            foreach (object[] r in v.Radky)
                dt.Rows.Add(r);
            return dt;
        }

        /// <summary>Sloupce tabulky v main (bez ohledu na velikost písmen).</summary>
        public static HashSet<string> SloupceTabulky(SqliteConnection con, string tabulka) =>
            new HashSet<string>(Dotaz(con, "select name from pragma_table_info('" + tabulka + "')", false).Radky.Select(x => x[0].ToString()), StringComparer.OrdinalIgnoreCase);
    }
}
