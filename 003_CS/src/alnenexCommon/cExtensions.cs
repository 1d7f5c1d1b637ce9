using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TorteFen
{
    /// <summary>
    /// Rozšiřující metody knihovny (převody hodnot z DB a z uživatelského vstupu, SQL a XML literály,
    /// komprese a šifrování pro XMLgate, reflexe, drobnosti).
    /// </summary>
    public static class cExtensions
    {
        #region Převody hodnot

        /// <summary>
        /// Text hodnoty; null a DBNull vrací <paramref name="def"/>.
        /// </summary>
        public static string ToStringDef(this object v, string def = "")
        {
            if (v == null || v is DBNull)
                return def;
            // A ToString that returns null also gives def.
            return v.ToString() ?? def;
        }

        /// <summary>
        /// Je hodnota prázdná (null, DBNull nebo prázdný/bílý text)?
        /// </summary>
        private static bool IsEmptyValue(object v)
        {
            // Whitespace-only text counts as empty, so every parser returns its default for it.
            return v == null || v is DBNull || (v is string s && s.Trim() == "");
        }

        /// <summary>
        /// Je hodnota číselného typu (ne enum, ne text)?
        /// </summary>
        private static bool IsNumericValue(object v)
        {
            return v != null && !(v is Enum) && IsNumericType(v.GetType());
        }

        /// <summary>
        /// Připraví číslo z textu pro invariantní parsování: odstraní mezery, přijme '.' i ',' jako desetinný oddělovač
        /// (jsou-li oba, desetinný je ten poslední a druhý je oddělovač tisíců).
        /// </summary>
        private static string NormalizeNumber(string s)
        {
            // Spaces, no-break spaces and narrow no-break spaces are removed first, so "1 234,5"
            // becomes "1234,5" before the separators are examined.
            s = s.Trim().Replace(" ", "").Replace("\u00A0", "").Replace("\u202F", "");
            int iDot = s.LastIndexOf('.');
            int iComma = s.LastIndexOf(',');
            // When both separators occur, the later one is the decimal mark: "1.234,56" and
            // "1,234.56" both become "1234.56".
            if (iDot >= 0 && iComma >= 0)
            {
                if (iComma > iDot)
                    s = s.Replace(".", "").Replace(',', '.');
                else
                    s = s.Replace(",", "");
            }
            else if (iComma >= 0)
                s = s.Replace(',', '.');
            return s;
        }

        /// <summary>
        /// Převod na decimal (čísla, bool, text s '.' nebo ','); false, pokud to nejde.
        /// </summary>
        private static bool TryGetDecimal(object v, out decimal result)
        {
            result = 0;
            if (IsEmptyValue(v))
                return false;
            try
            {
                if (v is bool b)
                {
                    result = b ? 1 : 0;
                    return true;
                }
                // Convert.ToDecimal throws on NaN and infinity, so those are rejected here. Other
                // doubles beyond decimal range also throw and end in the catch below.
                if (v is double d && (double.IsNaN(d) || double.IsInfinity(d)))
                    return false;
                if (v is float f && (float.IsNaN(f) || float.IsInfinity(f)))
                    return false;
                // IsNumericValue excludes enums, so they are admitted explicitly here and convert
                // to their underlying number.
                if (IsNumericValue(v) || v is Enum)
                {
                    result = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                    return true;
                }
                return decimal.TryParse(NormalizeNumber(v.ToString()), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Převod na double (čísla, bool, text s '.' nebo ','); false, pokud to nejde.
        /// </summary>
        private static bool TryGetDouble(object v, out double result)
        {
            result = 0;
            if (IsEmptyValue(v))
                return false;
            try
            {
                // Unlike TryGetDecimal, a double is returned as it is, so NaN and infinity count
                // as success.
                if (v is double d)
                {
                    result = d;
                    return true;
                }
                if (v is bool b)
                {
                    result = b ? 1 : 0;
                    return true;
                }
                if (IsNumericValue(v) || v is Enum)
                {
                    result = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    return true;
                }
                return double.TryParse(NormalizeNumber(v.ToString()), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Převede hodnotu (z DB nebo z uživatelského vstupu) na int; desetinné číslo se zaokrouhlí, jinak vrací <paramref name="def"/>.
        /// </summary>
        public static int ParseAsInt(this object v, int def = 0)
        {
            if (v is int i)
                return i;
            // Only plain integer text takes this exact path. Text such as "12,7" or "1e3" goes
            // through the decimal conversion below.
            if (v is string s && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                return i;
            if (TryGetDecimal(v, out decimal d))
            {
                // Rounding is half away from zero: 2.5 gives 3 and -2.5 gives -3.
                d = Math.Round(d, 0, MidpointRounding.AwayFromZero);
                // The range check keeps the cast from overflowing; a value outside int range
                // yields def.
                if (d >= int.MinValue && d <= int.MaxValue)
                    return (int)d;
            }
            return def;
        }

        /// <summary>
        /// Převede hodnotu na long; desetinné číslo se zaokrouhlí, jinak vrací <paramref name="def"/>.
        /// </summary>
        public static long ParseAsLong(this object v, long def = 0)
        {
            if (v is long l)
                return l;
            if (v is string s && long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                return l;
            if (TryGetDecimal(v, out decimal d))
            {
                // This uses the same rounding as ParseAsInt, and a value outside long range yields
                // def.
                d = Math.Round(d, 0, MidpointRounding.AwayFromZero);
                if (d >= long.MinValue && d <= long.MaxValue)
                    return (long)d;
            }
            return def;
        }

        /// <summary>
        /// Převede hodnotu na double (desetinná tečka i čárka), jinak vrací <paramref name="def"/>.
        /// </summary>
        public static double ParseAsDouble(this object v, double def = 0)
        {
            return TryGetDouble(v, out double d) ? d : def;
        }

        /// <summary>
        /// Převede hodnotu na double?; prázdná nebo nečíselná hodnota dává null.
        /// </summary>
        public static double? ParseAsNullableDouble(this object v)
        {
            return TryGetDouble(v, out double d) ? d : null;
        }

        /// <summary>
        /// Převede hodnotu na decimal (desetinná tečka i čárka), jinak vrací <paramref name="def"/>.
        /// </summary>
        public static decimal ParseAsDecimal(this object v, decimal def = 0)
        {
            return TryGetDecimal(v, out decimal d) ? d : def;
        }

        /// <summary>
        /// Převede hodnotu na float (desetinná tečka i čárka), jinak vrací <paramref name="def"/>.
        /// </summary>
        public static float ParseAsFloat(this object v, float def = 0)
        {
            if (v is float f)
                return f;
            // A double beyond float range becomes infinity in this cast, not def.
            return TryGetDouble(v, out double d) ? (float)d : def;
        }

        /// <summary>
        /// Převede hodnotu na bool: true, je-li její text v seznamu <paramref name="trueValues"/> (oddělené ';', bez ohledu
        /// na velikost písmen), jinak false; prázdná hodnota vrací <paramref name="def"/>.
        /// </summary>
        public static bool ParseAsBool(this object v, bool def = false, string trueValues = "1;true")
        {
            if (v is bool b)
                return b;
            if (IsEmptyValue(v))
                return def;
            // Numbers are formatted invariantly, so a double 1 gives "1" whatever the current
            // culture is.
            string s = (v is IFormattable fmt ? fmt.ToString(null, CultureInfo.InvariantCulture) : v.ToString()).Trim();
            // s is never empty here because blank values returned above, so empty entries in
            // trueValues never match. A null trueValues falls back to "1;true".
            return (trueValues ?? "1;true").Split(';').Any(x => string.Equals(x.Trim(), s, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// České formáty data a času (z DB přes XMLgate a od uživatele).
        /// </summary>
        private static readonly string[] cCzechDateFormats = new string[]
        {
            "d.M.yyyy H:mm:ss", "d.M.yyyy H:mm", "d.M.yyyy", "d. M. yyyy H:mm:ss", "d. M. yyyy H:mm", "d. M. yyyy", "d.M.yy"
        };

        /// <summary>
        /// Převede hodnotu na datum a čas. Text se čte podle <paramref name="format"/> (je-li zadán), jinak jako ISO
        /// (yyyy-MM-dd…) nebo český zápis (d.M.yyyy H:mm:ss); jinak vrací <paramref name="def"/>.
        /// </summary>
        public static DateTime? ParseAsDateTime(this object v, DateTime? def = null, string format = null)
        {
            if (v is DateTime dt)
                return dt;
            // A DateTimeOffset is converted to local time and its offset is dropped.
            if (v is DateTimeOffset dto)
                return dto.LocalDateTime;
            if (IsEmptyValue(v))
                return def;
            string s = v.ToString().Trim();
            // An explicit format is tried first and takes precedence over every guess below.
            if (!string.IsNullOrEmpty(format) &&
                DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            // Year-first text is matched before any culture-dependent parse, so it is never read
            // in the current culture's field order.
            if (Regex.IsMatch(s, @"^\d{4}-\d{1,2}-\d{1,2}") &&
                DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            // Czech patterns are tried before the current culture, so d.M.yyyy text reads the same
            // on every machine.
            if (DateTime.TryParseExact(s, cCzechDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            return def;
        }

        #endregion

        #region XmlNode – atributy

        /// <summary>
        /// Atribut uzlu podle jména (i bez prefixu); null, pokud není.
        /// </summary>
        private static XmlAttribute GetAttribute(XmlNode node, string attr)
        {
            if (node?.Attributes == null || string.IsNullOrEmpty(attr))
                return null;
            // The indexer matches the qualified name. The fallback compares LocalName, so "attr"
            // also finds a prefixed "x:attr", and the first such attribute wins.
            return node.Attributes[attr] ?? node.Attributes.Cast<XmlAttribute>().FirstOrDefault(a => a.LocalName == attr);
        }

        /// <summary>
        /// Má uzel atribut daného jména?
        /// </summary>
        public static bool HasAttribute(this XmlNode node, string attr)
        {
            return GetAttribute(node, attr) != null;
        }

        /// <summary>
        /// Hodnota atributu; chybí-li atribut, vrací <paramref name="def"/>.
        /// </summary>
        public static string ParseAsString(this XmlNode node, string attr, string def)
        {
            XmlAttribute a = GetAttribute(node, attr);
            return a == null ? def : a.Value;
        }

        /// <summary>
        /// Hodnota atributu jako int; chybí-li nebo není číslem, vrací <paramref name="def"/>.
        /// </summary>
        public static int ParseAsInt(this XmlNode node, string attr, int def)
        {
            XmlAttribute a = GetAttribute(node, attr);
            return a == null ? def : a.Value.ParseAsInt(def);
        }

        /// <summary>
        /// Hodnota atributu jako long; chybí-li nebo není číslem, vrací <paramref name="def"/>.
        /// </summary>
        public static long ParseAsLong(this XmlNode node, string attr, long def)
        {
            XmlAttribute a = GetAttribute(node, attr);
            return a == null ? def : a.Value.ParseAsLong(def);
        }

        /// <summary>
        /// Hodnota atributu jako double; chybí-li nebo není číslem, vrací <paramref name="def"/>.
        /// </summary>
        public static double ParseAsDouble(this XmlNode node, string attr, double def)
        {
            XmlAttribute a = GetAttribute(node, attr);
            return a == null ? def : a.Value.ParseAsDouble(def);
        }

        /// <summary>
        /// Hodnota atributu jako bool (viz <see cref="ParseAsBool(object, bool, string)"/>); chybí-li, vrací <paramref name="def"/>.
        /// </summary>
        public static bool ParseAsBool(this XmlNode node, string attr, bool def, string trueValues = "1;true")
        {
            XmlAttribute a = GetAttribute(node, attr);
            return a == null ? def : a.Value.ParseAsBool(def, trueValues);
        }

        /// <summary>
        /// Hodnota atributu jako datum a čas (ISO, xs:dateTime, český zápis); chybí-li nebo nejde přečíst, vrací <paramref name="def"/>.
        /// </summary>
        public static DateTime? ParseAsDateTime(this XmlNode node, string attr, DateTime? def)
        {
            XmlAttribute a = GetAttribute(node, attr);
            return a == null ? def : a.Value.ParseAsDateTime(def, null);
        }

        /// <summary>
        /// Hodnota atributu jako počet ticků (DateTime.Ticks); chybí-li nebo není platná, vrací <paramref name="def"/>.
        /// </summary>
        public static DateTime? ParseAsDateTicks(this XmlNode node, string attr, DateTime? def)
        {
            XmlAttribute a = GetAttribute(node, attr);
            if (a == null)
                return def;
            // -1 is below DateTime.MinValue.Ticks (0), so a missing or unreadable number fails the
            // range check and returns def. The check also keeps the constructor from throwing.
            long ticks = a.Value.ParseAsLong(-1);
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                return def;
            return new DateTime(ticks);
        }

        #endregion

        #region SQL

        /// <summary>
        /// Textový literál pro SQL: apostrofy zdvojené, s <paramref name="quote"/> v apostrofech ('…'), null dává NULL
        /// (bez <paramref name="quote"/> prázdný text). <paramref name="strictASCII"/> odstraní diakritiku a ostatní znaky mimo ASCII nahradí '?'.
        /// </summary>
        public static string ToStringMSSQL(this string v, bool quote = true, bool strictASCII = false)
        {
            if (v == null)
                return quote ? "NULL" : "";
            string s = v;
            // Diacritics are removed before the ASCII filter, so "č" becomes "c" instead of '?'.
            // Each remaining UTF-16 unit above 127 becomes '?', so a surrogate pair gives "??".
            if (strictASCII)
                s = new string(s.RemoveDiacritics().Select(ch => ch < 128 ? ch : '?').ToArray());
            // Apostrophes are doubled after the filter, which never adds or removes them.
            s = s.Replace("'", "''");
            return quote ? "'" + s + "'" : s;
        }

        /// <summary>
        /// Číslo pro SQL v invariantním zápisu (desetinná tečka, bez exponentu); záporné v závorce, aby
        /// "x-{hodnota}" nedalo komentář "--"; NaN a nekonečno dává NULL.
        /// </summary>
        public static string ToMSSQL(this double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v))
                return "NULL";
            // The custom format never uses an exponent and keeps at most 15 decimals: 1.5E20 gives
            // "150000000000000000000" and 1E-20 gives "0".
            string s = v.ToString("0.###############", CultureInfo.InvariantCulture);
            // Wrapping -5 as "(-5)" makes "x-" plus the value read "x-(-5)" instead of "x--5".
            return s.StartsWith("-") ? "(" + s + ")" : s;
        }

        /// <summary>
        /// Datum pro SQL jako literál 'yyyy-MM-dd' (i s apostrofy).
        /// </summary>
        public static string ToDateMSSQL(this DateTime v, bool strictASCII = false)
        {
            return "'" + v.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// Datum a čas pro SQL jako literál 'yyyy-MM-dd HH:mm:ss' (i s apostrofy).
        /// </summary>
        public static string ToDateTimeMSSQL(this DateTime v, bool strictASCII = false)
        {
            return "'" + v.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// Podmínka připojená operátorem: prázdná podmínka dává "", jinak " op (cond) ".
        /// </summary>
        public static string ToSQLWhereIfNotEmpty(this string cond, string op)
        {
            if (string.IsNullOrWhiteSpace(cond))
                return "";
            // For example, "a = 1" with "AND" gives " AND (a = 1) ". The parentheses keep an OR
            // inside cond from binding to the outer condition.
            return " " + op + " (" + cond.Trim() + ") ";
        }

        #endregion

        #region Text a XML

        /// <summary>
        /// Text pro obsah XML elementu: null dává "", zkrátí na <paramref name="maxLen"/> znaků (0 = bez omezení),
        /// vynechá znaky v XML nepřípustné a nahradí speciální znaky entitami.
        /// </summary>
        public static string ToXML(this string v, int maxLen)
        {
            if (string.IsNullOrEmpty(v))
                return "";
            // Truncation happens before escaping, so maxLen counts source characters and the
            // output can be longer: a single "&" becomes 5 characters.
            string s = v.ToMaxLength(maxLen);
            StringBuilder sb = new StringBuilder(s.Length + 16);
            foreach (char ch in s)
            {
                switch (ch)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&apos;"); break;
                    default:
                        // Control characters other than tab, LF and CR are dropped because XML 1.0
                        // does not allow them, not even as entities.
                        if (ch >= ' ' || ch == '\t' || ch == '\n' || ch == '\r')
                            sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Číslo pro POHODA XML v invariantním zápisu podle <paramref name="fmt"/>.
        /// </summary>
        public static string ToPohodaXML(this double v, string fmt = "F4")
        {
            // "F4" writes exactly four decimals: 1.23456 gives "1.2346".
            return v.ToString(fmt, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Číslo pro POHODA XML v invariantním zápisu podle <paramref name="fmt"/>; null dává "".
        /// </summary>
        public static string ToPohodaXML(this double? v, string fmt = "F4")
        {
            return v.HasValue ? v.Value.ToPohodaXML(fmt) : "";
        }

        /// <summary>
        /// Logická hodnota pro POHODA XML ("true"/"false").
        /// </summary>
        public static string ToPohodaXML(this bool v)
        {
            return v ? "true" : "false";
        }

        /// <summary>
        /// Typ volitelného parametru pro <see cref="VolitelnyParametr"/>: s <paramref name="AXml"/> název typu v POHODA XML
        /// (textValue, integerValue, numberValue), jinak SQL typ sloupce (varchar, int, float).
        /// </summary>
        public static string GetPohodaXML(this DatovyTyp v, bool AXml)
        {
            switch (v)
            {
                case DatovyTyp.Numerace:
                    return AXml ? "integerValue" : "int";
                case DatovyTyp.DesetinneCislo:
                    return AXml ? "numberValue" : "float";
                default:
                    // Every other DatovyTyp falls back to text.
                    return AXml ? "textValue" : "varchar";
            }
        }

        /// <summary>
        /// Zaokrouhlí jako <see cref="Tools.MyRound"/> (záporný počet míst zaokrouhluje na desítky, stovky…).
        /// </summary>
        public static double MyRound(this double v, int digits)
        {
            return Tools.MyRound(v, digits);
        }

        /// <summary>
        /// Zkrátí text na nejvýše <paramref name="maxLength"/> znaků (0 a méně = bez omezení); null zůstává null.
        /// </summary>
        public static string ToMaxLength(this string v, int maxLength)
        {
            if (v == null || maxLength <= 0 || v.Length <= maxLength)
                return v;
            int len = maxLength;
            // Cutting between a high and a low surrogate would leave half a character. The high
            // one is dropped too, so the result then has maxLength - 1 characters.
            if (char.IsHighSurrogate(v[len - 1]))
                len--;
            return v.Substring(0, len);
        }

        /// <summary>
        /// Spojí položky oddělovačem; null dává "".
        /// </summary>
        public static string JoinToString<T>(this IEnumerable<T> items, string separator)
        {
            // Null elements are written as empty strings.
            return items == null ? "" : string.Join(separator ?? "", items);
        }

        /// <summary>
        /// Nahradí všechny výskyty textu bez ohledu na velikost písmen.
        /// </summary>
        public static string ReplaceCaseInsensitive(this string v, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(v) || string.IsNullOrEmpty(oldValue))
                return v;
            // A null newValue removes the matches.
            return v.Replace(oldValue, newValue ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Odstraní diakritiku (č → c, Ř → R …); null zůstává null.
        /// </summary>
        public static string RemoveDiacritics(this string v)
        {
            if (string.IsNullOrEmpty(v))
                return v;
            // FormD splits "č" into "c" plus a combining mark. The marks are dropped and FormC
            // recomposes the rest; letters with no canonical decomposition are kept unchanged.
            string normalized = v.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(normalized.Length);
            foreach (char ch in normalized)
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Rozdělí text oddělovačem na oříznuté neprázdné položky; nic nezbude-li, vrací null (jako <see cref="Tools.getCommaListString"/>).
        /// </summary>
        public static List<string> getCommaListString(this string v, char separator = ',')
        {
            return Tools.getCommaListString(v, separator);
        }

        /// <summary>
        /// Je text naplněn (není null ani "")?
        /// </summary>
        public static bool valS(this string v)
        {
            // Whitespace-only text counts as filled here, unlike in IsEmptyValue.
            return v != null && v != "";
        }

        #endregion

        #region Komprese a šifrování

        /// <summary>
        /// Zkomprimuje text: UTF-8 → GZip → Base64 (formát dat XMLgate); null a "" dávají "".
        /// </summary>
        public static string CompressToBase64(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen keeps ms usable after the GZip stream is disposed. Disposing writes
                // the final block and footer, so ToArray must come after this using.
                using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal, true))
                    gz.Write(data, 0, data.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Rozbalí text z <see cref="CompressToBase64"/>; null a "" dávají "", text, který není Base64 GZip, se vrací beze změny.
        /// </summary>
        public static string DecompressFromBase64(this string compressedText)
        {
            if (string.IsNullOrWhiteSpace(compressedText))
                return "";
            try
            {
                byte[] data = Convert.FromBase64String(compressedText.Trim());
                using (MemoryStream input = new MemoryStream(data))
                using (GZipStream gz = new GZipStream(input, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    gz.CopyTo(output);
                    // The strict decoder throws on invalid UTF-8, so bytes that are not UTF-8 text
                    // fall to the catch.
                    return new UTF8Encoding(false, true).GetString(output.ToArray());
                }
            }
            catch
            {
                // Any failure (not Base64, not GZip or not UTF-8) returns the input unchanged, so
                // plain text passes through.
                return compressedText;
            }
        }

        /// <summary>
        /// Vestavěný klíč pro šifrování bez zadaného klíče.
        /// </summary>
        private const string cDefaultKey = "TorteFen.cExtensions";

        /// <summary>
        /// AES-256 klíč (SHA-256 z textu klíče) a IV (prvních 16 bajtů SHA-256 z "IV:" + klíč); bez klíče vestavěný klíč.
        /// </summary>
        private static void GetKeyIV(string key, out byte[] aesKey, out byte[] aesIV)
        {
            if (string.IsNullOrEmpty(key))
                key = cDefaultKey;
            // SHA-256 yields 32 bytes, which is the AES-256 key size. The "IV:" prefix makes the
            // IV differ from the start of the key.
            aesKey = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            // The IV depends only on the key, so Decrypt can recompute it, and equal inputs under
            // one key give equal output.
            aesIV = SHA256.HashData(Encoding.UTF8.GetBytes("IV:" + key)).Take(16).ToArray();
        }

        /// <summary>
        /// Zašifruje text vestavěným klíčem (deterministicky: stejný vstup dává stejný výstup, Base64); null a "" dávají "".
        /// </summary>
        public static string Encrypt(this string input)
        {
            return input.Encrypt(null);
        }

        /// <summary>
        /// Zašifruje text klíčem (AES-256-CBC, klíč i IV odvozené z <paramref name="key"/>, výstup Base64);
        /// prázdný klíč = vestavěný klíč; null a "" dávají "".
        /// </summary>
        public static string Encrypt(this string input, string key)
        {
            if (string.IsNullOrEmpty(input))
                return "";
            GetKeyIV(key, out byte[] aesKey, out byte[] aesIV);
            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(input), aesIV, PaddingMode.PKCS7));
            }
        }

        /// <summary>
        /// Dešifruje text zašifrovaný <see cref="Encrypt(string)"/>; null a "" dávají "", nezašifrovaný text se vrací beze změny.
        /// </summary>
        public static string Decrypt(this string input)
        {
            return input.Decrypt(null);
        }

        /// <summary>
        /// Dešifruje text zašifrovaný <see cref="Encrypt(string, string)"/> stejným klíčem; null a "" dávají "",
        /// text, který nejde dešifrovat (např. nešifrovaná odpověď), se vrací beze změny.
        /// </summary>
        public static string Decrypt(this string input, string key)
        {
            if (string.IsNullOrEmpty(input))
                return "";
            try
            {
                byte[] data = Convert.FromBase64String(input.Trim());
                // CBC with PKCS7 always outputs whole 16-byte blocks, so any other length cannot
                // come from Encrypt and is returned without an attempt.
                if (data.Length == 0 || data.Length % 16 != 0)
                    return input;
                GetKeyIV(key, out byte[] aesKey, out byte[] aesIV);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    // A padding or UTF-8 error during decryption lands in the catch, which returns
                    // the input unchanged.
                    return new UTF8Encoding(false, true).GetString(aes.DecryptCbc(data, aesIV, PaddingMode.PKCS7));
                }
            }
            catch
            {
                return input;
            }
        }

        #endregion

        #region Množiny, výjimky, enumy, bajty

        /// <summary>
        /// Je hodnota jednou z hodnot <paramref name="set"/>?
        /// </summary>
        public static bool IsInSetOfValues<T>(this T v, params T[] set)
        {
            // A null set gives false. The default comparer is used, so strings match
            // case-sensitively.
            return set != null && set.Contains(v, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Obrácený zápis: obsahuje pole <paramref name="set"/> hodnotu <paramref name="v"/>?
        /// (cMessageBox: <c>cRequireAllowedControls.IsInSetOfValues(ControlType)</c>)
        /// </summary>
        public static bool IsInSetOfValues<T>(this T[] set, T v)
        {
            return set != null && set.Contains(v, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Úplná zpráva o výjimce: zprávy výjimky a všech vnitřních výjimek, pak jejich typy a výpisy zásobníku.
        /// </summary>
        public static string GetFullReport(this Exception ex)
        {
            if (ex == null)
                return "";
            List<Exception> chain = new List<Exception>();
            CollectExceptions(ex, chain);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < chain.Count; i++)
                sb.AppendLine((i == 0 ? "" : new string(' ', 2) + "-> ") + chain[i].Message);
            foreach (Exception e in chain)
            {
                sb.AppendLine();
                sb.AppendLine("[" + e.GetType().FullName + "] " + e.Message);
                if (!string.IsNullOrEmpty(e.StackTrace))
                    sb.AppendLine(e.StackTrace);
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Výjimka a všechny vnitřní výjimky (i z AggregateException) v pořadí od vnější.
        /// </summary>
        private static void CollectExceptions(Exception ex, List<Exception> chain)
        {
            // The Contains check stops at an exception already seen, so a repeated or cyclic
            // reference cannot recurse endlessly.
            if (ex == null || chain.Contains(ex))
                return;
            chain.Add(ex);
            // For an AggregateException only InnerExceptions are walked. Its InnerException is the
            // first of them, so nothing is skipped.
            if (ex is AggregateException agg)
                foreach (Exception inner in agg.InnerExceptions)
                    CollectExceptions(inner, chain);
            else
                CollectExceptions(ex.InnerException, chain);
        }

        /// <summary>
        /// Text atributu [Description] hodnoty výčtu, jinak její název.
        /// </summary>
        public static string GetDescription(this Enum v)
        {
            if (v == null)
                return "";
            string name = v.ToString();
            // A combination of flags formats as "A, B", which has no field, so the plain name is
            // returned.
            FieldInfo field = v.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            DescriptionAttribute attr = field?.GetCustomAttribute<DescriptionAttribute>(false);
            return attr?.Description ?? name;
        }

        /// <summary>
        /// Bajty jako hex text velkými písmeny bez oddělovačů; null dává "".
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            return data == null ? "" : Convert.ToHexString(data);
        }

        #endregion

        #region Reflexe

        /// <summary>
        /// Je typ číselný (celá i desetinná čísla, i Nullable&lt;číslo&gt;; ne enum)?
        /// </summary>
        public static bool IsNumericType(this Type type)
        {
            if (type == null)
                return false;
            // Nullable<T> is unwrapped first, so int? counts as numeric.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Enums are excluded before the TypeCode check because an enum reports the type code
            // of its underlying integer. Char and Boolean also fall to default and are not
            // numeric.
            if (type.IsEnum)
                return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Dědí typ od <paramref name="baseType"/> nebo jej implementuje (třída i rozhraní)?
        /// </summary>
        public static bool InheritsFrom(this Type type, Type baseType)
        {
            if (type == null || baseType == null)
                return false;
            return baseType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Vlastnosti typu včetně zděděných (u rozhraní i ze zděděných rozhraní); každý název jen jednou, nejodvozenější první.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertiesRecursive(this Type type, BindingFlags flags)
        {
            List<PropertyInfo> result = new List<PropertyInfo>();
            if (type == null)
                return result;
            // Names are recorded in visiting order, so a property on a more derived type hides a
            // same-named one further up.
            HashSet<string> names = new HashSet<string>();
            void Add(IEnumerable<PropertyInfo> props)
            {
                foreach (PropertyInfo p in props)
                    if (names.Add(p.Name))
                        result.Add(p);
            }
            Add(type.GetProperties(flags));
            // GetProperties on an interface omits members of inherited interfaces. GetInterfaces
            // returns all of them, including indirect ones.
            if (type.IsInterface)
                foreach (Type i in type.GetInterfaces())
                    Add(i.GetProperties(flags));
            else
                for (Type t = type.BaseType; t != null; t = t.BaseType)
                    Add(t.GetProperties((flags & ~BindingFlags.FlattenHierarchy) | BindingFlags.DeclaredOnly));
            return result;
        }

        #endregion

        #region Různé

        /// <summary>
        /// XML dokument jako text s deklarací v kódování <paramref name="encoding"/> (dokument se nemění).
        /// </summary>
        public static string SerializeToXmlString(this XmlDocument doc, Encoding encoding)
        {
            if (doc == null)
                return "";
            encoding = encoding ?? Encoding.UTF8;
            // The clone leaves the caller's document and its declaration unchanged.
            XmlDocument copy = (XmlDocument)doc.CloneNode(true);
            if (copy.FirstChild is XmlDeclaration decl)
                decl.Encoding = encoding.WebName;
            else
                copy.InsertBefore(copy.CreateXmlDeclaration("1.0", encoding.WebName, null), copy.FirstChild);
            using (StringWriterWithEncoding sw = new StringWriterWithEncoding(encoding))
            {
                copy.Save(sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// ID2 páru s daným ID; nenalezeno = -1.
        /// </summary>
        public static int getID2byID(this List<IdId2Pair> pairs, int id)
        {
            // -1 is the not-found value, so a pair whose ID2 is -1 cannot be told from no match.
            return pairs?.FirstOrDefault(p => p != null && p.ID == id)?.ID2 ?? -1;
        }

        /// <summary>
        /// ID páru s daným IDS (bez ohledu na velikost písmen, jako v POHODA SQL); nenalezeno = -1.
        /// </summary>
        public static int getIDbyIDS(this List<IdIdsPair> pairs, string ids)
        {
            // A null ids returns -1 at once, so pairs with a null IDS are never matched.
            if (ids == null)
                return -1;
            return pairs?.FirstOrDefault(p => p != null && string.Equals(p.IDS, ids, StringComparison.OrdinalIgnoreCase))?.ID ?? -1;
        }

        /// <summary>
        /// IDS páru s daným ID; nenalezeno = null.
        /// </summary>
        public static string getIDSbyID(this List<IdIdsPair> pairs, int id)
        {
            return pairs?.FirstOrDefault(p => p != null && p.ID == id)?.IDS;
        }

        /// <summary>
        /// Uvolní objekt, není-li null. (Proměnnou volajícího rozšiřující metoda vynulovat nemůže – to musí volající.)
        /// </summary>
        public static void DisposeAndNull(this IDisposable obj)
        {
            obj?.Dispose();
        }

        /// <summary>
        /// Je barva tmavá (jas 0.299 R + 0.587 G + 0.114 B pod polovinou)?
        /// </summary>
        public static bool IsDark(this System.Drawing.Color color)
        {
            // These are Rec. 601 luma weights. Pure red scores 0.299 and counts as dark; pure
            // green scores 0.587 and grey 128,128,128 scores about 0.502, so both count as light.
            return (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255.0 < 0.5;
        }

        #endregion
    }
}
