/*
 * Static helpers for a document-handling application. They generate written variants of an amount,
 * compare and round numbers to four decimals, and convert between document-type codes, table
 * names, enum values, numeric identifiers and agenda names. GetProperties flattens an object's
 * public properties into nested alnenexXmlDictionary instances, and SetProperties reads that same
 * shape back into a new or existing object. Other members build namespaced XML elements, join and
 * split delimited lists, clone objects through XML or JSON, and parse a length-prefixed settings
 * file. The class has no mutable state beyond a constant log prefix, so its methods can be called
 * in any order.
 */
using System;using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using System.Drawing;
using System.Globalization;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Messaging;

namespace TorteFen
{
    /// <summary>
    /// Every member is static, so the class is used only as a namespace for helper calls and is
    /// never instantiated here.
    /// </summary>
    public sealed class Tools
    {
        /// <summary>
        /// Prefix zpráv, které jdou do logu pro knihovnu ALNENEX XForms
        /// </summary>
        private const string cLogPrefix = "ALNENEX-";

        /// <summary>
        /// Vygeneruje všechny kombinace zápisu částky (0 až 2 desetinná místa, oddělovače tisíců, desetinná čárka/tečka a jednotky)
        /// </summary>
        /// <param name="value">Částka</param>
        /// <param name="units">Seznam jednotek (měn), které se připojí za částku</param>
        /// <returns>Množina všech zápisů</returns>
        public static HashSet<string> GenerujKombinaceZapisuCastky(double value, List<string> units)
        {
            // A null list is rejected up front. An empty list is accepted but produces an empty
            // set, because every written form is built inside the unit loop.
            if (units == null)
                throw new ArgumentNullException(nameof(units));

            // The set removes duplicates. Those appear whenever grouping has no visible effect,
            // for example an integer part of three digits or fewer, where all three group
            // separators return the same string.
            HashSet<string> results = new HashSet<string>(StringComparer.Ordinal);
            // The empty group separator gives the plain form 1234, the others give 1.234 and 1
            // 234.
            string[] groupSeparators = new string[] { "", ".", " " };
            string[] decimalSeparators = new string[] { ".", "," };
            // Each number is written both glued to the unit and with a single space before it,
            // such as 1234Kč and 1234 Kč.
            string[] unitSeparators = new string[] { "", " " };

            // Each precision from 0 to 2 decimals is written separately. For 1234.5 with one unit
            // this gives 6 forms at 0 decimals and 12 each at 1 and 2 decimals, 30 in all.
            for (int decimals = 0; decimals <= 2; decimals++)
            {
                // The value is rounded before formatting, so 1234.5 at zero decimals becomes 1235,
                // with midpoints going away from zero instead of to the even neighbour.
                double rounded = System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);

                string format;
                switch (decimals)
                {
                    case 0: format = "0"; break;
                    case 1: format = "0.0"; break;
                    case 2: format = "0.00"; break;
                    default: throw new InvalidOperationException();
                }

                // The invariant culture guarantees a dot as the decimal point, which the split
                // below relies on, whatever culture the device uses.
                string text = rounded.ToString(format, CultureInfo.InvariantCulture);
                string integerPart;
                string fractionPart = "";
                // No dot is present at zero decimals, so the whole text is the integer part and
                // the fraction stays empty.
                int dotIndex = text.IndexOf('.');
                if (dotIndex >= 0)
                {
                    integerPart = text.Substring(0, dotIndex);
                    fractionPart = text.Substring(dotIndex + 1);
                }
                else
                    integerPart = text;

                // The minus sign is removed before grouping and added back afterwards. Otherwise
                // -123 would count as four characters and come out as "- 123".
                bool negative = integerPart.StartsWith("-", StringComparison.Ordinal);
                string digitsOnly = negative ? integerPart.Substring(1) : integerPart;

                foreach (string groupSeparator in groupSeparators)
                {
                    string grouped = ApplyGrouping(digitsOnly, groupSeparator);
                    if (negative)
                        grouped = "-" + grouped;

                    // At zero decimals there is no fraction, so no decimal separator is added.
                    // Otherwise both the dot and the comma forms are produced, such as 1 234.50
                    // and 1 234,50.
                    if (decimals == 0)
                        AddNumberWithUnits(results, grouped, units, unitSeparators);
                    else
                    {
                        foreach (string decimalSeparator in decimalSeparators)
                            AddNumberWithUnits(results, grouped + decimalSeparator + fractionPart, units, unitSeparators);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Přidá číslo se všemi jednotkami a oddělovači mezi číslem a jednotkou
        /// </summary>
        private static void AddNumberWithUnits(HashSet<string> results, string number, List<string> units, string[] between)
        {
            // Units are combined with the number in list order. Each one multiplies the number of
            // results by the number of separators between number and unit.
            foreach (string unit in units)
            {
                // Null entries in the unit list are skipped rather than causing an exception. An
                // empty unit still yields the bare number and the number with a trailing space.
                if (unit == null)
                    continue;

                // Surrounding whitespace in a unit is removed, so the space variant always has
                // exactly one space between number and unit.
                string trimmedUnit = unit.Trim();
                foreach (string separator in between)
                    results.Add(number + separator + trimmedUnit);
            }
        }

        /// <summary>
        /// Rozdělí číslice do skupin po třech zadaným oddělovačem
        /// </summary>
        private static string ApplyGrouping(string digitsOnly, string sep)
        {
            // With an empty separator, or with three digits or fewer, grouping would change
            // nothing, so the input is returned as it is.
            if (string.IsNullOrEmpty(sep) || digitsOnly.Length <= 3)
                return digitsOnly;

            List<string> groups = new List<string>();
            // Groups are cut from the right, three digits at a time, so only the leftmost group
            // can be shorter. For 1234567 the groups are 567, 234 and 1.
            for (int end = digitsOnly.Length; end > 0; end -= 3)
            {
                int start = System.Math.Max(0, end - 3);
                groups.Add(digitsOnly.Substring(start, end - start));
            }
            // The groups were collected from the right, so they are reversed to restore reading
            // order before joining, giving 1 234 567.
            groups.Reverse();

            return string.Join(sep, groups);
        }

        /// <summary>
        /// Spočítá SHA256 hash vstupu a vrátí jeho začátek v hex podobě
        /// </summary>
        /// <param name="vstup">Vstupní text</param>
        /// <param name="delka">Délka výsledku</param>
        /// <returns></returns>
        public static string SpocitejHash(string vstup, int delka = 8)
        {
            // Null, empty or whitespace-only input is returned unchanged without hashing, so null
            // goes in and null comes out.
            if (string.IsNullOrWhiteSpace(vstup))
                return vstup;

            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                // UTF-8 is used here, so accented text gives a different hash than the ASCII
                // encoding used by GetMD5.
                byte[] data = Encoding.UTF8.GetBytes(vstup);
                byte[] hash = sha.ComputeHash(data);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("x2"));
                // The full hex string is 64 lowercase characters, two per byte of the 32-byte
                // hash. The default length of 8 therefore covers the first 4 bytes, and a length
                // above 64 or below 0 makes Substring throw ArgumentOutOfRangeException.
                return sb.ToString().Substring(0, delka);
            }
        }

        /// <summary>
        /// Vyhodnotí, zda v parametrech někde najdeme platnou hodnotu
        /// </summary>
        /// <param name="hodnoty">Kolekce hodnoty k posouzení</param>
        /// <returns></returns>
        public static bool JeNejakaHodnotaPlatna(params string[] hodnoty)
        {
            // A single non-blank value is enough to return true. An empty argument list, or one
            // with only null and whitespace strings, returns false.
            foreach (string hodnota in hodnoty)
            {
                if (!String.IsNullOrWhiteSpace(hodnota))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Zkontroluje, zda je aktuální zadaná hodnota větší než - rovná hodnotě kterou chci
        /// </summary>
        /// <param name="aktualni">Hodnota na výpočet, obvykle máme ve formu textu (percentage.Text.Trim().ParseAsDouble(0))</param>
        /// <param name="pozadovana">Hodnota pro výpočet, obvykle máme ve formu textu (kontrolovat_hodnotu.Text.Trim().ParseAsDouble(0))</param>
        /// <returns></returns>
        public static bool JeViceNeboRovno(double aktualni, double pozadovana)
        {
            // Both values are rounded to four decimals first, so 1.00004 and 1.0 count as equal.
            // For a required value of zero or more this checks actual >= required. For a negative
            // required value it checks actual <= required: with -5 required, -7 passes and -3
            // fails.
            if ((System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero) >= 0) && (System.Math.Round(aktualni, 4, MidpointRounding.AwayFromZero) >= System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero)))
                return true;
            // Negative requirements are compared by magnitude in the negative direction, so a
            // result only passes when it is at least as far below zero.
            if ((System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero) < 0) && (System.Math.Round(aktualni, 4, MidpointRounding.AwayFromZero) <= System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero)))
                return true;
            return false;
        }

        /// <summary>
        /// Zkontroluje, zda je aktuální zadaná hodnota větší než hodnotě kterou chci
        /// </summary>
        /// <param name="aktualni">Hodnota na výpočet, obvykle máme ve formu textu (percentage.Text.Trim().ParseAsDouble(0))</param>
        /// <param name="pozadovana">Hodnota pro výpočet, obvykle máme ve formu textu (kontrolovat_hodnotu.Text.Trim().ParseAsDouble(0))</param>
        /// <returns></returns>
        public static bool JeVice(double aktualni, double pozadovana)
        {
            // This is the strict form of JeViceNeboRovno, with the same four-decimal rounding on
            // both sides. For a non-negative requirement the actual value must be strictly
            // greater.
            if ((System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero) >= 0) && (System.Math.Round(aktualni, 4, MidpointRounding.AwayFromZero) > System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero)))
                return true;
            // Unlike JeViceNeboRovno, this branch also applies when the requirement is exactly
            // zero, so with 0 required both 0.5 and -0.5 return true and only 0 returns false.
            if ((System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero) <= 0) && (System.Math.Round(aktualni, 4, MidpointRounding.AwayFromZero) < System.Math.Round(pozadovana, 4, MidpointRounding.AwayFromZero)))
                return true;
            return false;
        }

        /// <summary>
        /// Zaokrouhlí hodnotu se a čtyřmi desetinnými místy
        /// </summary>
        /// <param name="cislo">Zadaná hodnota</param>
        /// <returns>Zaokrouohlená hodnota na čtyři desetiná místa</returns>
        public static double Zao4(double cislo)
        {
            // This uses the same four-decimal, away-from-zero rounding as the comparisons above,
            // so rounding a value here gives the number those methods compare.
            return System.Math.Round(cislo, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Konvertujen Hex Color string na standard color
        /// </summary>
        /// <param name="AHexColor">Barva ve formátu hex</param>
        /// <returns></returns>
        public static System.Drawing.Color GetColorFromHex(string AHexColor)
        {
            // https://api.xamarin.com/?link=F%3aXamarin.Essentials.ColorConverters.FromHex(System.String)
            return ColorConverters.FromHex(AHexColor);
        }

        /// <summary>
        /// Vyhodnotí, zda je barva ve formátu hex tmavá
        /// </summary>
        /// <param name="AHexColor">Barva ve formátu hex</param>
        /// <returns></returns>
        public static Boolean IsHexColorDark(string AHexColor)
        {
            // The hex string is first converted with GetColorFromHex, and the darkness test is
            // then applied to the resulting Color.
            return Tools.GetColorFromHex(AHexColor).IsDark();
        }

        /// <summary>
        /// Vrátí všechny vlastnosti jako alnenexXmlDictionary. Musí se jednat o vlastnosti!
        /// </summary>
        /// <param name="AObject"></param>
        /// <param name="ARecursive"></param>
        /// <returns></returns>
        public static alnenexXmlDictionary<string, object> GetProperties(object AObject, bool ARecursive = true, bool AStoreOnlyPrimitive = false)
        {
            // A null object gives an empty dictionary, not null, so callers can always read Count.
            alnenexXmlDictionary<string, object> result = new alnenexXmlDictionary<string, object>();

            if (AObject != null)
            {
                // Only readable public instance properties that lack Json.NET's JsonIgnore
                // attribute are visited. This is the same filter SetProperties uses, apart from
                // CanRead.
                foreach (System.Reflection.PropertyInfo prInfo in AObject.GetType().GetPropertiesRecursive(System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(x => x.CanRead && (!x.GetCustomAttributes(true).Any(y => y is Newtonsoft.Json.JsonIgnoreAttribute))))
                {
                    // Each property is read in its own try block. A getter that throws, or a
                    // duplicate name rejected by Add, skips just that property and is not
                    // reported.
                    try
                    {
                        // In primitive-only mode only strings, primitives, nullable primitives and
                        // enums are stored as raw values, and an Encoding is stored by its
                        // WebName. Anything else, including arrays, lists and nested objects, is
                        // left out.
                        if (AStoreOnlyPrimitive)
                        {
                            if ((prInfo.PropertyType == typeof(string)) || (prInfo.PropertyType.IsGenericType && prInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && prInfo.PropertyType.GetGenericArguments()[0].IsPrimitive) || (prInfo.PropertyType.IsPrimitive) || (prInfo.PropertyType.IsEnum))
                                result.Add(prInfo.Name, prInfo.GetValue(AObject));
                            else
                            if (prInfo.PropertyType == typeof(System.Text.Encoding))
                                result.Add(prInfo.Name, ((System.Text.Encoding)prInfo.GetValue(AObject))?.WebName);
                        }
                        else
                        {
                            // Arrays are stored as the array object itself. When ARecursive is
                            // false every property is stored raw, so nested objects are not
                            // expanded into dictionaries.
                            if ((prInfo.PropertyType == typeof(string)) || (prInfo.PropertyType.IsGenericType && prInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && prInfo.PropertyType.GetGenericArguments()[0].IsPrimitive) || (prInfo.PropertyType.IsPrimitive) || (prInfo.PropertyType.IsArray) || (prInfo.PropertyType.IsEnum) || (!ARecursive))
                                result.Add(prInfo.Name, prInfo.GetValue(AObject));
                            else
                            if (prInfo.PropertyType.InheritsFrom(typeof(System.Collections.IList)))
                            {
                                // A list is stored as an array of dictionaries, one per item,
                                // produced by a recursive call with default arguments. Null or
                                // empty lists are omitted, not stored as empty arrays. Array
                                // properties never reach this branch because they are taken by the
                                // raw branch above.
                                System.Collections.IList values = (System.Collections.IList)prInfo.GetValue(AObject);
                                if ((values?.Count ?? 0) > 0)
                                {
                                    List<alnenexXmlDictionary<string, object>> items = new List<alnenexXmlDictionary<string, object>>();
                                    foreach (object value in values)
                                        items.Add(Tools.GetProperties(value));
                                    result.Add(prInfo.Name, items.ToArray());
                                }
                            }
                            else
                            if (prInfo.PropertyType == typeof(System.Text.Encoding))
                                result.Add(prInfo.Name, ((System.Text.Encoding)prInfo.GetValue(AObject))?.WebName);
                            else
                            {
                                // Any other non-null value becomes a nested dictionary of its own
                                // properties. A null value is omitted, so SetProperties will later
                                // leave that property untouched.
                                if (prInfo.GetValue(AObject) != null)
                                    result.Add(prInfo.Name, Tools.GetProperties(prInfo.GetValue(AObject)));
                            }
                        }
                    }
                    catch
                    {}
                }
            }

            return result;
        }

        /// <summary>
        /// Nastaví a aplikuje nalezené vlastnosti
        /// </summary>
        /// <param name="AObject"></param>
        /// <param name="AProperties"></param>
        public static void SetProperties(object AObject, alnenexXmlDictionary<string, object> AProperties, bool ARecursive = true)
        {
            // Nothing happens for a null object, or for a null or empty dictionary. Only
            // properties whose names appear as keys and that lack JsonIgnore are considered, so
            // missing keys keep their current values.
            if ((AObject != null) && (AProperties != null) && (AProperties.Count > 0))
                foreach (System.Reflection.PropertyInfo prInfo in AObject.GetType().GetPropertiesRecursive(System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(x => AProperties.ContainsKey(x.Name) && (!x.GetCustomAttributes(true).Any(y => y is Newtonsoft.Json.JsonIgnoreAttribute))))
                    try
                    {
                        // Writable scalar-like properties are assigned directly. When ARecursive
                        // is false every writable property takes this path, which mirrors
                        // GetProperties storing everything raw in that mode.
                        if (prInfo.CanWrite && ((prInfo.PropertyType == typeof(string)) || (prInfo.PropertyType.IsGenericType && prInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && prInfo.PropertyType.GetGenericArguments()[0].IsPrimitive) || (prInfo.PropertyType.IsNumericType()) || (prInfo.PropertyType.IsPrimitive) || (prInfo.PropertyType.IsArray) || (prInfo.PropertyType.IsEnum) || (!ARecursive)))
                        {
                            // For a nullable property the conversions below are chosen by its
                            // underlying type, so int? is handled like int.
                            Type propCoreType = prInfo.PropertyType;
                            if (prInfo.PropertyType.IsGenericType && prInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                propCoreType = prInfo.PropertyType.GetGenericArguments()[0];

                            // A null entry clears the property. Otherwise enums are rebuilt with
                            // Enum.ToObject, long and int pass -1 to ParseAsLong and ParseAsInt,
                            // and decimal, float and double pass 0 to their ParseAs methods. A
                            // short is unboxed directly, so the stored value must already be a
                            // boxed short, otherwise the cast throws and the catch leaves the
                            // property unchanged. Strings, arrays and other types are assigned as
                            // they are.
                            if (AProperties[prInfo.Name] == null)
                                prInfo.SetValue(AObject, null);
                            else
                            if (propCoreType.IsEnum)
                                prInfo.SetValue(AObject, Enum.ToObject(propCoreType, AProperties[prInfo.Name]));
                            else
                            if (propCoreType == typeof(long))
                                prInfo.SetValue(AObject, AProperties[prInfo.Name].ParseAsLong(-1));
                            else
                            if (propCoreType == typeof(int))
                                prInfo.SetValue(AObject, AProperties[prInfo.Name].ParseAsInt(-1));
                            else
                            if (propCoreType == typeof(short))
                                prInfo.SetValue(AObject, (short)AProperties[prInfo.Name]);
                            else
                            if (propCoreType == typeof(decimal))
                                prInfo.SetValue(AObject, AProperties[prInfo.Name].ParseAsDecimal(0));
                            else
                            if (propCoreType == typeof(float))
                                prInfo.SetValue(AObject, AProperties[prInfo.Name].ParseAsFloat(0));
                            else
                            if (propCoreType == typeof(double))
                                prInfo.SetValue(AObject, AProperties[prInfo.Name].ParseAsDouble(0));
                            else
                                prInfo.SetValue(AObject, AProperties[prInfo.Name]);
                        }
                        else
                        if (prInfo.PropertyType.InheritsFrom(typeof(System.Collections.IList)))
                        {
                            // This expects the array of dictionaries that GetProperties produces
                            // for a list. Any other stored type fails the cast and is swallowed by
                            // the catch.
                            alnenexXmlDictionary<string, object>[] propValues = (alnenexXmlDictionary<string, object>[])AProperties[prInfo.Name];
                            // A null or empty array leaves the current list in place rather than
                            // replacing it with an empty one.
                            if ((propValues?.Length ?? 0) > 0)
                            {
                                // A fresh list is built through the property type's public
                                // parameterless constructor. Its first generic argument gives the
                                // item type, so a non-generic list type fails here and is skipped.
                                System.Collections.IList values = (System.Collections.IList)prInfo.PropertyType.GetConstructor(new Type[0]).Invoke(new object[0]);

                                Type type = values.GetType().GenericTypeArguments[0];
                                foreach (alnenexXmlDictionary<string, object> propValue in propValues)
                                {
                                    // Each item is created with a parameterless constructor and
                                    // then filled recursively with default arguments, so item
                                    // types need a public parameterless constructor.
                                    object item = type.GetConstructor(new Type[0]).Invoke(new object[0]);
                                    Tools.SetProperties(item, propValue);
                                    values.Add(item);
                                }

                                // The whole list is replaced, not merged. This branch does not
                                // test CanWrite, so a read-only list property throws here and the
                                // catch skips it.
                                prInfo.SetValue(AObject, values);
                            }
                        }
                        else
                        if (prInfo.CanWrite && (prInfo.PropertyType == typeof(System.Text.Encoding)) && (AProperties[prInfo.Name] != null))
                            prInfo.SetValue(AObject, System.Text.Encoding.GetEncoding(AProperties[prInfo.Name].ToString()));
                        else
                        if (AProperties[prInfo.Name] is alnenexXmlDictionary<string, object>)
                        {
                            // A writable property holding null gets a new instance from its
                            // parameterless constructor before it is filled. A read-only property
                            // is filled in place, which only works when its getter already returns
                            // an object.
                            if (prInfo.CanWrite && (prInfo.GetValue(AObject) == null))
                                prInfo.SetValue(AObject, prInfo.PropertyType.GetConstructor(new Type[0]).Invoke(new object[0]));
                            else
                            if (prInfo.GetValue(AObject) == null)
                                continue;

                            // Nested dictionaries are applied with default arguments, so recursion
                            // stays on at deeper levels even if the caller passed false.
                            Tools.SetProperties(prInfo.GetValue(AObject), (alnenexXmlDictionary<string, object>)AProperties[prInfo.Name]);
                        }
                    }
                    catch
                    {}
        }

        /// <summary>
        /// Vyhodnotí na základě připojených debugerů, zda je to DEBUG nebo RELEASE
        /// </summary>
        /// <returns></returns>
        public static bool IsInDebugMode()
        {
            // This only reports whether a debugger is attached at the moment of the call. A debug
            // build running without a debugger returns false.
            return System.Diagnostics.Debugger.IsAttached;
        }

        /// <summary>
        /// Ověří, zda je zadaný e-mail sodržen validním formátu nebo ne
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsEmailValid(string email)
        {
            // The pattern is not anchored, so on its own it would also accept text that merely
            // contains an address.
            string MatchEmailPattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

            // A null email throws ArgumentNullException from Regex.IsMatch instead of returning
            // false.
            if (Regex.IsMatch(email, MatchEmailPattern))
            {
                if (Regex.Replace(email, MatchEmailPattern, String.Empty).Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ověří, zda je zadaný telefon obsažen validním formátu nebo ne
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static bool IsPhoneValid(string phone)
        {
            // The ? after {1,4} and {1,3} makes those quantifiers lazy, not optional, so at least
            // five digits are needed in total. Separators may be a dash, dot or whitespace, and
            // "+420 123 456 789" matches.
            string MatchPhonePattern = @"^\+?\d{1,4}?[-.\s]?\(?\d{1,3}?\)?[-.\s]?\d{1,4}[-.\s]?\d{1,4}[-.\s]?\d{1,9}$";

            // The pattern is anchored with ^ and $, so the whole string must match. A null phone
            // throws ArgumentNullException.
            if(Regex.IsMatch(phone, MatchPhonePattern))
                return true;

            return false;
        }

        /// <summary>
        /// Vrací klasifikaci typu zboží kvuli ukládání do tabulek v PG databázi 
        /// </summary>
        /// <param name="RelSkTyp"></param>
        /// <returns></returns>
        public static TypZasoby GetTypZasoby(int RelSkTyp)
        {
            // Codes 1 to 6 map to their own members. Any other code returns the same value as code
            // 2.
            switch (RelSkTyp)
            {
                case 1: return TypZasoby.Karta;
                case 2: return TypZasoby.Textova; 
                case 3: return TypZasoby.Sluzba; 
                case 4: return TypZasoby.Komplet;
                case 5: return TypZasoby.Vyrobek; 
                case 6: return TypZasoby.Souprava;
                default: return TypZasoby.Textova;
            }
        }

        /// <summary>
        /// Vrací ID typu dokladu v Pohodě
        /// </summary>
        /// <param name="typDokladu"></param>
        /// <returns></returns>
        public static int GetRelAgID(TypDokladu typDokladu)
        {
            // Several invoice types share the identifier 2. Types not listed, such as received
            // invoices or cash documents, return -1.
            switch (typDokladu)
            {
                case TypDokladu.Prodejka: return 10;
                case TypDokladu.Faktura_vydana:
                case TypDokladu.ODD_vydany:
                case TypDokladu.Dobropis_vydany: return 2;
                case TypDokladu.Vydejka: return 7;
                case TypDokladu.Prijemka: return 6;
                case TypDokladu.Inventurni_seznam: return 153;
                case TypDokladu.Objednavka_prijata: return 11;
                case TypDokladu.Objednavka_vydana: return 12;
                case TypDokladu.Poptavka: return 213;
                case TypDokladu.Poptavka_vydana: return 97;
                case TypDokladu.Vyroba: return 9;
                case TypDokladu.Prevodka: return 8;
                case TypDokladu.Nabidka_prijata: return 212;
                case TypDokladu.Nabidka: return 92;
                // Callers receive -1 for any document type that has no identifier in this mapping.
                default: return -1;
            }
        }

        /// <summary>
        /// Vrací typ dokladu na základě Tabulka a PodtypDokladu
        /// </summary>
        /// <param name="Tabulka"></param>
        /// <param name="PodtypDokladu"></param>
        /// <returns></returns>
        public static TypDokladu GetTypDokladu(string Tabulka, int PodtypDokladu)
        {
            // The table name is compared in upper case, so "fa" and "FA" behave the same. A null
            // table name throws NullReferenceException.
            switch (Tabulka.ToUpper())
            {
                // This table ignores the subtype, so this method never returns Vydajovy_PD.
                case "HO": return TypDokladu.Prijmovy_PD;
                case "SKPP": return TypDokladu.Prijemka;
                case "SKPV": return TypDokladu.Vydejka;
                case "SKMP": return TypDokladu.Prevodka;
                // Only subtypes 1 and 2 are recognised. Any other subtype leaves the switch and
                // falls through to Neuvedeno.
                case "SKMV":
                switch(PodtypDokladu)
                {
                        case 1: return TypDokladu.Vyroba;
                        case 2: return TypDokladu.Vyrobni_pozadavek;
                        default: break;
                }
                break;
                case "PH": return TypDokladu.Prodejka;
                case "SKZINVSEZNAMY": return TypDokladu.Inventurni_seznam;
                // Codes from 11 upward are the received counterparts of the issued codes 1 to 8,
                // for example ("FA", 12) gives Dobropis_prijaty. Codes 7, 9, 10 and 17 are not
                // mapped and end as Neuvedeno.
                case "FA":
                switch (PodtypDokladu)
                {
                    case 1: return TypDokladu.Faktura_vydana;
                    case 2: return TypDokladu.Dobropis_vydany;
                    case 3: return TypDokladu.Vrubopis_vydany;
                    case 4: return TypDokladu.Zalohovka_vydana;
                    case 5: return TypDokladu.Ostatni_pohledavka;
                    case 6: return TypDokladu.Proforma_vydana;
                    case 8: return TypDokladu.ODD_vydany;
                    case 11: return TypDokladu.Faktura_prijata;
                    case 12: return TypDokladu.Dobropis_prijaty;
                    case 13: return TypDokladu.Vrubopis_prijaty;
                    case 14: return TypDokladu.Zalohovka_prijata;
                    case 15: return TypDokladu.Ostatni_zavazek;
                    case 16: return TypDokladu.Proforma_prijata;
                    case 18: return TypDokladu.ODD_prijaty;
                    default: break;
                }
                break;
                case "OBJ":
                switch (PodtypDokladu)
                {
                    case 1: return TypDokladu.Objednavka_prijata;
                    case 2: return TypDokladu.Objednavka_vydana;
                    default: break;
                }
                break;
                case "NAB":
                switch (PodtypDokladu)
                {
                    case 1: return TypDokladu.Nabidka_prijata;
                    case 2: return TypDokladu.Nabidka;
                    default: break;
                }
                break;
                // Subtypes other than 1 and 2 fall through to Neuvedeno like the other nested
                // switches.
                case "POP":
                switch (PodtypDokladu)
                {
                    case 1: return TypDokladu.Poptavka;
                    case 2: return TypDokladu.Poptavka_vydana;
                }
                break;
            }

            // Unknown tables, and known tables with unmapped subtypes, all end here.
            return TypDokladu.Neuvedeno;
        }

        // Typ referencovaneho dokladu
        internal static TypZdrojovehoDokladu GetTypZdrojovehoDokladu(TypDokladu typDokladu)
        {
            // Only six document types have a source-document counterpart. Nabidka is paired with
            // Nabidka_vydana, and everything else becomes Nedefinovan.
            switch (typDokladu)
            {
                case TypDokladu.Objednavka_prijata: return TypZdrojovehoDokladu.Objednavka_prijata;
                case TypDokladu.Objednavka_vydana: return TypZdrojovehoDokladu.Objednavka_vydana;
                case TypDokladu.Faktura_vydana: return TypZdrojovehoDokladu.Faktura_vydana;
                case TypDokladu.Prijemka: return TypZdrojovehoDokladu.Prijemka;
                case TypDokladu.Nabidka: return TypZdrojovehoDokladu.Nabidka_vydana;
                case TypDokladu.Vydejka: return TypZdrojovehoDokladu.Vydejka;
                default: return TypZdrojovehoDokladu.Nedefinovan;
            }
        }

        // Typ referencovaneho dokladu
        internal static TypDokladu GetTypDokladu(TypZdrojovehoDokladu typDokladu)
        {
            // This inverts exactly the six pairs of the method above. Other source types,
            // including ones the string overload can return such as Dobropis_vydany or
            // Vyrobni_pozadavek, map to Neuvedeno, so only those six survive a round trip.
            switch (typDokladu)
            {
                case TypZdrojovehoDokladu.Objednavka_prijata: return TypDokladu.Objednavka_prijata;
                case TypZdrojovehoDokladu.Objednavka_vydana: return TypDokladu.Objednavka_vydana;
                case TypZdrojovehoDokladu.Faktura_vydana: return TypDokladu.Faktura_vydana;
                case TypZdrojovehoDokladu.Prijemka: return TypDokladu.Prijemka;
                case TypZdrojovehoDokladu.Nabidka_vydana: return TypDokladu.Nabidka;
                case TypZdrojovehoDokladu.Vydejka: return TypDokladu.Vydejka;
                default: return TypDokladu.Neuvedeno;
            }
        }

        // Typ referencovaneho dokladu
        internal static TypZdrojovehoDokladu GetTypZdrojovehoDokladu(string Tabulka, int PodtypDokladu)
        {
            // This covers fewer tables and subtypes than GetTypDokladu: for example "PH" or
            // subtype 3 of "FA" give Nedefinovan here. The table name is upper-cased the same way.
            switch (Tabulka.ToUpper())
            {
                case "SKPP": return TypZdrojovehoDokladu.Prijemka;
                case "SKPV": return TypZdrojovehoDokladu.Vydejka;
                case "FA":
                switch (PodtypDokladu)
                {
                    case 1: return TypZdrojovehoDokladu.Faktura_vydana;
                    case 2: return TypZdrojovehoDokladu.Dobropis_vydany;
                    case 8: return TypZdrojovehoDokladu.ODD_vydany;
                    case 11: return TypZdrojovehoDokladu.Faktura_prijata;
                    case 12: return TypZdrojovehoDokladu.Dobropis_prijaty;
                    case 18: return TypZdrojovehoDokladu.ODD_prijaty;
                    default: break;
                }
                break;
                case "OBJ":
                switch (PodtypDokladu)
                {
                    case 1: return TypZdrojovehoDokladu.Objednavka_prijata;
                    case 2: return TypZdrojovehoDokladu.Objednavka_vydana;
                    default: break;
                }
                break;
                case "NAB":
                switch (PodtypDokladu)
                {
                    // Only subtype 2 is a source document for this table, so subtype 1 falls
                    // through to Nedefinovan.
                    case 2: return TypZdrojovehoDokladu.Nabidka_vydana;
                    default: break;
                }
                break;
                case "SKMV":
                switch (PodtypDokladu)
                {
                    case 2: return TypZdrojovehoDokladu.Vyrobni_pozadavek;
                    default: break;
                }
                break;
            }

            // Unknown tables, and known tables with unmapped subtypes, all end here.
            return TypZdrojovehoDokladu.Nedefinovan;
        } 

        /// <summary>
        /// Zapíše zprávu do ladicího výstupu
        /// </summary>
        /// <param name="AMethod">Název metody, ve které se loguje</param>
        /// <param name="ALog">Vstupní hodnota</param>
        public static void DoLog(string AMethod, string ALog)
        {
            // Debug.WriteLine is conditional on the DEBUG symbol, so in builds compiled without it
            // these calls produce no output.
            System.Diagnostics.Debug.WriteLine(cLogPrefix + AMethod + ": " + ALog);
        }

        /// <summary>
        /// Vrací cestu k dočasnému souboru pro operace s tímto souborem
        /// </summary>
        /// <param name="AExt">Pro jaký účel soubor chci</param>
        /// <returns></returns>
        public static string GetTempFileName(string AExt = "tmp")
        {
            // The loop runs until a usable name is found or 30 attempts have been made. Each
            // attempt builds a new random name.
            bool valid = false;
            int pokus = 0;
            string result = "";

            // Test: 30 generování má být víc než dost
            while (!valid && (pokus < 30))
            {
                // GetRandomFileName returns an 8.3 name, and its first seven characters are all
                // before the dot. An empty AExt produces a name without an extension.
                result = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName().Substring(0, 7) + (AExt == "" ? "" : "." + AExt);

                // An existing file is never reused, so an attempt whose name is already taken
                // moves straight on to the next try.
                valid = !System.IO.File.Exists(result);
                if (valid)
                {
                    // The file is created and closed to prove that the temp folder accepts a file
                    // under this name.
                    System.IO.File.Create(result).Close();
                    valid = System.IO.File.Exists(result);
                }

                if (valid)
                {
                    // The probe file is deleted again, so the returned path names a file that does
                    // not exist yet and the caller creates it.
                    System.IO.File.Delete(result);
                    valid = !System.IO.File.Exists(result);
                }

                ++pokus;
            }

            // If none of the 30 attempts succeeds, an IOException is thrown instead of returning
            // an unusable path.
            if (valid)
                return result;
            else
                throw new System.IO.IOException("Nepodařilo se vygenerovat dočasný soubor! Zkuste vyčistit složku s dočasnými soubory.");
        }

        /// <summary>
        /// Udělá to samé jako SQL COALESCE
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static Object Coalesce(params Object[] input)
        {
            // Null values and empty strings are skipped, but whitespace strings and non-string
            // values are returned. Coalesce(null, "", "x") returns "x".
            foreach (object current in input)
            {
                if (current == null) continue;
                // Pokud jsou prazdne stringy, zkus je prejit
                if (current.GetType() == typeof(String) && (string)current == "") continue;

                return current;
            }

            // When every entry was skipped, the last argument itself is returned, so
            // Coalesce(null, "") gives "". An empty argument list makes Last throw
            // InvalidOperationException.
            return input.Last();
        }

        /// <summary>
        /// Rozdělí položky v CSV
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string[] SplitCSV(string input)
        {
            // https://stackoverflow.com/a/18893443
            // 
            // Original: Single character delimiter: http://regexlib.com/REDetails.aspx?regexp_id=31 
            Regex csvSplit = new Regex("(?<=^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)", RegexOptions.Compiled);
            List<string> list = new List<string>();
            string curr = null;
            // The lookbehind anchors each field at the start of the text or just after a comma, so
            // an empty field between two commas still produces a match. For a,"b,c",,d the fields
            // are a, b,c, an empty string and d.
            foreach (Match match in csvSplit.Matches(input))
            {
                curr = match.Value;
                // Surrounding quotes are removed, but doubled quotes inside a quoted field are
                // kept, so "a""b" becomes a""b.
                list.Add(curr.TrimStart(',').Trim('"'));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Ověří, zda hodnota je v seznamu povolených hodnot nebo ne
        /// </summary>
        /// <param name="value"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool isIN(object value, params object[] list)
        {
            // Each element is compared with Equals on the boxed values, so numbers of different
            // types do not match. For example, isIN(1, 1L) is false.
            return list.Contains(value);
        }

        /// <summary>
        /// Vrací <true/> pokud je string naplněn hodnotou
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool valS(string val)
        {
            // Whitespace-only strings count as filled here, unlike string.IsNullOrWhiteSpace.
            return val != null && val != "";
        }

        /// <summary>
        /// Vrací <true/> pokud je list naplněn hodnotami 
        /// </summary>
        /// <param name="val"></param>
        public static bool valS(List<string> val)
        {
            // A list counts as filled even when all of its entries are null or empty.
            return val != null && val.Count > 0;
        }

        /// <summary>
        /// Vrací null nebo prázdný string
        /// Pokud je zadaný return text v malém, vrací string v malém
        /// </summary>
        /// <param name="val"></param>
        /// <param name="toLower"></param>
        /// <returns></returns>
        public static string nullS(string val, bool toLower = false)
        {
            // Null and empty both come back as null, while whitespace is returned as it is. The
            // lower-casing uses the current culture.
            return val == null || val == "" ? null : (toLower ? val.ToLower() : val);
        }

        /// <summary>
        /// Ponechá v textu jen čísla
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string jenCisla(string val)
        {
            if (!valS(val))
                return string.Empty;

            // Only the ASCII digits 0 to 9 are kept, so "+420 123-456" becomes "420123456". Null
            // or empty input gives an empty string, not null.
            string result = "";
            foreach (char ch in val)
                if (ch >= '0' && ch <= '9')
                    result += ch.ToString();

            return result;
        }

        /// <summary>
        /// Vrací <true/> pokud je objekt string naplněn hodnotou a není prázdný
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool valS(string[,] val)
        {
            // Only the first dimension is checked, so an array sized [2,0] counts as filled while
            // [0,3] does not.
            return val != null && val.GetLength(0) != 0;
        }

        /// <summary>
        /// A negative dec rounds to tens, hundreds and so on. MyRound(1250, -2) divides by 100 to
        /// get 12.5, rounds that to 13, and multiplies back to 1300.
        /// </summary>
        public static double MyRound(double num, int dec)
        {
            if (dec >= 0)
                return RoundAwayFromZero(num, dec);
            else
            {
                return RoundAwayFromZero((num / Math.Pow(10, -dec)), 0) * Math.Pow(10, -dec);
            }
        }
        
        /// <summary>
        /// Decides the rounding from the single digit just after the last kept place, with half
        /// going up. For 1.25 at one digit: 1.25 × 100 = 125, last digit 5, 12 + 1 = 13, result
        /// 1.3. For 1.249 the digit is 4, giving 1.2.
        /// </summary>
        public static double RoundAwayFromZero(double startValue, int digits)
        {
            if (startValue < 0) return -RoundAwayFromZero(-startValue, digits); // záporná čísla zrcadlově, jinak by Floor půlky posunul k nule


            // Scaling by one extra power of ten brings the deciding digit into the units place.
            startValue = startValue * (Math.Pow(10, digits + 1));
            // The units digit of the scaled value is its floor minus ten times the floor of a
            // tenth of it: 125 − 120 = 5.
            int lastDigit = /* Last digit */ (int)(Math.Floor(startValue) - Math.Floor(startValue / 10) * 10);
            // Dropping that deciding digit leaves the value truncated to the requested number of
            // digits, still scaled.
            startValue = Math.Floor(startValue / 10);

            // Only this one digit matters; further digits are already discarded, so 1.2499 rounds
            // the same as 1.24.
            if (lastDigit >= 5)
                startValue = startValue + 1;

            // Dividing by ten to the digits undoes the remaining scale, for example 13 / 10 = 1.3.
            startValue = startValue / (Math.Pow(10, digits));
            return startValue;
        }
        
        /// <summary>
        /// Builds a namespaced element such as &lt;pre:name&gt;text&lt;/pre:name&gt;, treating null
        /// data as empty.
        /// </summary>
        public static string getDef(string prefix, string name, string data, int maxLength)
        {
            if (data == null) data = "";
            // Truncation is applied to the raw text before escaping, so the escaped output can be
            // longer than maxLength: "a&b" with a limit of 3 becomes a&amp;b.
            if (data.Length > maxLength)
                data = data.Substring(0, maxLength);
            // SecurityElement.Escape replaces <, >, &, " and ' with entities, so the text cannot
            // break the element's markup.
            return "<" + prefix + ":" + name + ">" + System.Security.SecurityElement.Escape(data) + 
                "</" + prefix + ":" + name + ">";
        }

        /// <summary>
        /// The same element as the overload above, but without truncating the text.
        /// </summary>
        public static string getDef(string prefix, string name, string data)
        {
            if (data == null) data = "";
            return "<" + prefix + ":" + name + ">" + System.Security.SecurityElement.Escape(data) + 
                "</" + prefix + ":" + name + ">";
        }

        public static string getDef(string prefix, string name, double data)
        {
            // The number is formatted in the current culture, and any comma is then turned into a
            // dot, so in a Czech culture 1234,5 becomes 1234.5.
            return "<" + prefix + ":" + name + ">" + data.ToString().Replace(',', '.') +
                 "</" + prefix + ":" + name + ">";
        }

        public static string getDef(string prefix, string name, DateTime data)
        {
            // Only the date part is written; any time of day is dropped.
            return "<" + prefix + ":" + name + ">" + data.ToString("yyyy-MM-dd") +
                 "</" + prefix + ":" + name + ">";
        }

        public static string getDef(string prefix, string name, bool data)
        {
            // Lower-case true and false are used, as in XML boolean values.
            return "<" + prefix + ":" + name + ">" + (data ? "true" : "false")  +
                 "</" + prefix + ":" + name + ">";
        }

        /// <summary>
        /// Spaces are removed, and a result of exactly five characters is written as three plus
        /// two, so "11000" becomes "110 00". Other lengths are returned without spaces, and null
        /// stays null.
        /// </summary>
        public static string getPSC(string PSC)
        {
            if (PSC == null) return null;
            PSC = PSC.Replace(" ", "");
            if (PSC.Length == 5)
                return PSC.Substring(0, 3) + " " + PSC.Substring(3);
            else 
                return PSC;
        }

        /// <summary>
        /// Joins the numbers with commas and no spaces, for example "1,2,3". Null or empty lists
        /// give an empty string.
        /// </summary>
        public static string getCommaList(List<int> data)
        {
            if (data == null) return String.Empty;
            System.Text.StringBuilder buf = new StringBuilder();
            foreach(int item in data)
            {
                buf.Append(item.ToString() + ",");
            }
            // Every item appends a trailing comma, and TrimEnd removes the last one.
            return buf.ToString().TrimEnd(new char[]{','});
        }

        /// <summary>
        /// Works the same as the int overload, for long values.
        /// </summary>
        public static string getCommaList(List<long> data)
        {
            if (data == null) return String.Empty;
            System.Text.StringBuilder buf = new StringBuilder();
            foreach (long item in data)
            {
                buf.Append(item.ToString() + ",");
            }
            return buf.ToString().TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Builds a separated list of the non-empty strings. With quote and addSpaceAfterComma set,
        /// ["a", "b"] becomes 'a', 'b'.
        /// </summary>
        public static string getCommaList(List<string> data, bool quote, bool addSpaceAfterComma = false, char separator = ',')
        {
            if (data == null) return String.Empty;
            System.Text.StringBuilder buf = new StringBuilder();
            foreach (string item in data)
            {
                // Null and empty items are skipped entirely, so they leave no empty slot between
                // separators.
                if (!valS(item))
                {
                    continue;
                }
                // Quoting wraps each item in single quotes without changing the item's content.
                if (quote)
                    buf.Append("'" + item + "'" + separator);
                else 
                    buf.Append(item + separator);
                if (addSpaceAfterComma)
                    buf.Append(" ");
            }
            // The trim removes all trailing separator and space characters, not just the final
            // separator.
            if (addSpaceAfterComma)
                return buf.ToString().TrimEnd(new char[] { separator, ' ' });
            else
                return buf.ToString().TrimEnd(new char[] { separator });
        }

        /// <summary>
        /// Parses integers from text separated by commas, semicolons or pipes, for example "3;
        /// 1|3,x" gives [3, 1]. Null text throws NullReferenceException.
        /// </summary>
        public static List<int> getCommaList(string data)
        {
            List<int> result = new List<int>();
            string[] list = data.Split(new char[] { ',', ';', '|' });

            int n;
            foreach (string item in list)
            {
                // Entries that fail to parse are skipped, and repeated numbers keep only their
                // first position.
                if (int.TryParse(item.Trim(), out n))
                    if (!result.Contains(n)) 
                        result.Add(n);
            }

            // The result is null, not an empty list, when no entry could be parsed.
            if (result.Count == 0) return null;
            return result;
        }

        /// <summary>
        /// Splits by a single separator character and keeps trimmed, non-empty entries in order.
        /// Duplicates are kept, unlike the integer version.
        /// </summary>
        public static List<string> getCommaListString(string data, char separator = ',')
        {
            if (!valS(data)) return null;
            List<string> result = new List<string>();
            string[] list = data.Split(new char[] { separator });

            foreach (string item in list)
            {
                if (valS(item.Trim()))
                    result.Add(item.Trim());
            }

            // Null or empty input, or input with only blank entries, returns null rather than an
            // empty list.
            if (result.Count == 0) return null;
            return result;
        }

        /// <summary>
        /// Several document types share one agenda name, such as all issued invoice kinds or both
        /// cash document kinds.
        /// </summary>
        public static string getPrintAgenda(TypDokladu typDokladu)
        {
            switch (typDokladu)
            {
                // Faktury
                case TypDokladu.Faktura_vydana:
                case TypDokladu.ODD_vydany:
                case TypDokladu.Dobropis_vydany:
                case TypDokladu.Vrubopis_vydany:
                    return "vydane_faktury";

                case TypDokladu.Zalohovka_vydana:
                case TypDokladu.Proforma_vydana:
                    return "vydane_zalohove_faktury";

                case TypDokladu.Ostatni_pohledavka:
                    return "ostatni_pohledavky";

                case TypDokladu.Faktura_prijata:
                case TypDokladu.ODD_prijaty:
                case TypDokladu.Dobropis_prijaty:
                case TypDokladu.Vrubopis_prijaty:
                    return "prijate_faktury";

                case TypDokladu.Zalohovka_prijata:
                case TypDokladu.Proforma_prijata:
                    return "prijate_zalohove_faktury";

                case TypDokladu.Ostatni_zavazek:
                    return "ostatni_zavazky";

                // Ostatni
                case TypDokladu.Interni_doklad:
                    return "interni_doklady";

                // Obchod
                // Nabidky
                case TypDokladu.Nabidka:
                    return "vydane_nabidky";

                case TypDokladu.Nabidka_prijata:
                    return "prijate_nabidky";

                // Poptavky
                case TypDokladu.Poptavka:
                    return "prijate_poptavky";

                case TypDokladu.Poptavka_vydana:
                    return "vydane_poptavky";

                // Objednavky
                case TypDokladu.Objednavka_prijata:
                    return "prijate_objednavky";

                case TypDokladu.Objednavka_vydana:
                    return "vydane_objednavky";

                // Sklad
                case TypDokladu.Prevodka:
                    return "prevod";

                // Prijemky
                case TypDokladu.Prijemka:
                    return "prijemky";

                // Pokladna
                case TypDokladu.Prijmovy_PD:
                case TypDokladu.Vydajovy_PD:
                    return "pokladna";

                // Prodejky
                case TypDokladu.Prodejka:
                    return "prodejky";

                // Vydejky
                case TypDokladu.Vydejka:
                    return "vydejky";

                case TypDokladu.Vyroba:
                    return "vyroba";

                case TypDokladu.Vyrobni_pozadavek:
                    return "vyrobni_pozadavky";

                case TypDokladu.Inventurni_seznam:
                    return "inventurni_seznamy";
                // Types without an agenda name, including Neuvedeno, give an empty string, not
                // null.
                default:
                    return "";
            }
        }

        #region SERIALIZE

        /// <summary>
        /// Serializace proměnné do memory streamu
        /// </summary>
        /// <param name="o">objekt, ktery se ma serializovat</param>
        /// <returns></returns>
        public static MemoryStream SerializeToStream(object o)
        {
            MemoryStream stream = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, o);
            return stream;
        }

        /// <summary>
        /// Deserializace objektu z MemoryStreamu
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static object DeserializeFromStream(MemoryStream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            stream.Seek(0, SeekOrigin.Begin);
            return formatter.Deserialize(stream);
        }

        /// <summary>
        /// Klonování objektu přes XML
        /// </summary>
        /// <returns></returns>
        public static object CloneXML(object RealObject) => CloneXML<object>(RealObject);

        /// <summary>
        /// Klonování objektu přes JSON
        /// </summary>
        /// <returns></returns>
        public static object CloneJSON(object RealObject) => CloneJSON<object>(RealObject);

        /// <summary>
        /// Klonování objektu přes XML
        /// </summary>
        /// <returns></returns>
        public static T CloneXML<T>(T RealObject)
        {
            // A null input returns null straight away instead of being serialized.
            if (RealObject == null)
                return RealObject;

            using (System.IO.MemoryStream stream = new MemoryStream())
            {
                // The runtime type is used instead of T, so the members of a derived class are
                // copied too. That type must be serializable by XmlSerializer.
                XmlSerializer serializer = new XmlSerializer(RealObject.GetType());
                serializer.Serialize(stream, RealObject);
                // The stream is rewound so that deserialization reads the XML that was just
                // written.
                stream.Position = 0;

                // The result is cast to T, so the non-generic overload returns the copy as object.
                XmlSerializer clonator = new XmlSerializer(RealObject.GetType());
                return (T)clonator.Deserialize(stream);
            }
        }

        /// <summary>
        /// Klonování objektu přes JSON
        /// </summary>
        /// <returns></returns>
        public static T CloneJSON<T>(T RealObject)
        {
            // A null input returns the default value of T.
            if (RealObject == null) return default(T);
            // The copy is deserialized as T, not as the runtime type. When T is object, as in the
            // non-generic overload, Json.NET returns its own representation, such as a JObject for
            // a JSON object, not an instance of the original class.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(RealObject));
        }
        #endregion

        /// <summary>
        /// Vrací true, pokud seznam obsahuje některou ze zadaných hodnot
        /// </summary>
        /// <param name="seznam"></param>
        /// <param name="hodnoty"></param>
        /// <returns></returns>
        public static bool Contains(List<int> seznam, params int[] hodnoty)
        {
            // Returns on the first value found in the list. With no values it returns false
            // without touching the list, otherwise a null list throws.
            foreach (int check in hodnoty)
                if (seznam.Contains(check))
                    return true;

            return false;
        }

        /// <summary>
        /// Vrací text s apostrofy nahrazenými výrazem char(39)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string getString(string str)
        {
            if (str == null) return "";
            // Each apostrophe becomes '+char(39)+', so O'Neil inside quotes reads as
            // 'O'+char(39)+'Neil'. Null becomes an empty string.
            return str.Replace("'", "'+char(39)+'");
        }

        /// <summary>
        /// Vrací MD5 hash textu v hex podobě
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string GetMD5(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns every non-ASCII character into "?", so texts that differ only
            // in accented letters give the same hash.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte give a 32-character result.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Thin wrappers over the string parse extensions. The suffix 0 or 1 tells whether 0 or -1
        /// is passed to the extension as its second argument, and parseBool passes "true;1".
        /// </summary>
        public static DateTime? parseDateTime(string input, DateTime? defValue = null) { return input.ParseAsDateTime(defValue, null); }
        public static double parseDouble(string str) { return str.ParseAsDouble(0); }
        public static decimal parseDecimal(string str) { return str.ParseAsDecimal(0); }
        public static int parseInt0(string str) { return str.ParseAsInt(0); }
        public static long parseLong0(string str) { return str.ParseAsLong(0); }
        public static int parseInt1(string str) { return str.ParseAsInt(-1); }
        public static long parseLong1(string str) { return str.ParseAsLong(-1); }
        public static bool parseBool(string input) { return input.ParseAsBool(false, "true;1"); }

        /// <summary>
        /// Pokud se jedná o Pohoda ID, tak musíme odlišit, že se jedná o stránkované
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int getID2byID(List<IdId2Pair> pairs, int id) { return pairs.getID2byID(id); }

        /// <summary>
        /// Pokud se jedná o Pohoda ID, tak kvůli určení fixního, musíme si zjistit, o jaké že to stránce máme jde :)
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static int getIDbyIDS(List<IdIdsPair> pairs, string ids) { return pairs.getIDbyIDS(ids); }

        /// <summary>
        /// Pokud se jedná o Pohoda ID, tak musíme odlišit, že se jedná o stránkované
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static string getIDSbyID(List<IdIdsPair> pairs, int id) { return pairs.getIDSbyID(id); }

        /// <summary>
        /// Thin static forwards to extension methods, so callers can use them without the extension
        /// syntax.
        /// </summary>
        public static string Compress(string text) { return cExtensions.CompressToBase64(text); }
        public static string Decompress(string compressedText) { return cExtensions.DecompressFromBase64(compressedText); }

        public static string Encrypt(string input) { return input.Encrypt(); }
        public static string Encrypt(string input, string key) { return input.Encrypt(key); }
        public static string Decrypt(string input) { return input.Decrypt(); }
        public static string Decrypt(string input, string key) { return input.Decrypt(key); }

        public static string RemoveDiacritics(string myText) { return myText.RemoveDiacritics(); }

        /// <summary>
        /// Odstraní diakritiku a odstraní koncove mezery
        /// </summary>
        /// <param name="myText"></param>
        /// <returns></returns>
        public static string OdstranDiakritiku(string myText) { return myText.RemoveDiacritics().TrimEnd(new char[] { ' ' }); }

        #region XML List Deserializer

        /// <summary>
        /// This is a typed convenience over the non-generic method and casts its result to T.
        /// </summary>
        public static T DeserializeXmlString<T>(string AValue)
        {
            return (T)DeserializeXmlString(AValue, typeof(T));
        }

        /// <summary>
        /// The XmlSerializer(Type) constructor reuses its generated serializer for a given type, so
        /// creating one per call does not regenerate code each time.
        /// </summary>
        public static object DeserializeXmlString(string AValue, Type AObjectType)
        {
            // The reader is disposed as soon as deserialization returns, and a malformed document
            // throws InvalidOperationException.
            using (StringReader reader = new StringReader(AValue))
                return new XmlSerializer(AObjectType).Deserialize(reader);
        }
        #endregion

        /// <summary>
        /// Vrací format záruky
        /// </summary>
        /// <param name="zaruka"></param>
        /// <param name="relZaruka"></param>
        /// <returns></returns>
        public static string GetZaruka(int zaruka, int relZaruka)
        {
            string zarukaText = string.Empty;

            // Codes -1, 1 and 5 give fixed words with no number. All other codes print the number
            // followed by a unit.
            if (relZaruka == -1)
            {
                zarukaText = "neuvedeno";
            }
            else if (relZaruka == 1)
            {
                zarukaText = "není";
            }
            else if (relZaruka == 5)
            {
                zarukaText = "doživotní";
            }
            else
            {
                // A code outside 2, 3, 4 and 6 gets no unit word, so the result is just the number
                // and a trailing space.
                zarukaText = zaruka.ToString() + " ";
                // The Czech plural has three forms: 1 is singular, 2 to 4 use one plural form, and
                // 0, 5 and more, and negative numbers use the other. So (3, 3) gives "3 měsíce"
                // and (24, 3) gives "24 měsíců".
                if (zaruka >= 2 && zaruka <= 4)
                {
                    switch (relZaruka)
                    {
                        case 6: zarukaText += "hodiny"; break;
                        case 2: zarukaText += "dny"; break;
                        case 3: zarukaText += "měsíce"; break;
                        case 4: zarukaText += "roky"; break;
                    }
                }
                else if (zaruka == 1)
                {
                    // A count of exactly one uses the singular word, for example (1, 4) gives "1
                    // rok".
                    switch (relZaruka)
                    {
                        case 6: zarukaText += "hodina"; break;
                        case 2: zarukaText += "den"; break;
                        case 3: zarukaText += "měsíc"; break;
                        case 4: zarukaText += "rok"; break;
                    }
                }
                else
                {
                    // This form also covers 0, numbers from 5 up and negative numbers.
                    switch (relZaruka)
                    {
                        case 6: zarukaText += "hodin"; break;
                        case 2: zarukaText += "dnů"; break;
                        case 3: zarukaText += "měsíců"; break;
                        case 4: zarukaText += "let"; break;
                    }
                }
            }

            return zarukaText;
        }

        /// <summary>
        /// Ziska zaškrtnuté a odescknuté nastavení z xml souboru Pohody
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static System.Collections.Generic.Dictionary<string, string> GetPohodaSettings(string Data)
        {//https://webpixels.cz/vyvojove-zkusenosti-soubory-nastaveni-pohoda/

            //                     NAME  | VALUE
            //-------------------------------------------
            // plna_cesta_databaze_pohoda | 12 'C:\directory'
            //                       ico | 4 'user','H:\Obchodnicek.mdb'

            //// nacti cely soubor a prevedeme na binarni
            byte[] BinaryData = System.Text.Encoding.GetEncoding(1250).GetBytes(Data); // Encoding.Default je v .NET vždy UTF-8, data jsou text ve windows-1250

            //// odeber prvnich 10 bytu
            byte[] FileData = new byte[BinaryData.Length - 10];
            // The first 10 bytes are dropped before parsing, and the rest is decoded back with the
            // same code page. Input shorter than 10 bytes makes the array size negative and throws
            // before the try block is reached.
            System.Array.Copy(BinaryData, 10, FileData, 0, FileData.Length);
            //// binarni data jsou kodovany do windows-1250, dekoduj je
            string text = System.Text.Encoding.GetEncoding(1250).GetString(FileData);

            // Names map to values, and a name seen more than once keeps its first value.
            System.Collections.Generic.Dictionary<string, string> setting = new System.Collections.Generic.Dictionary<string, string>();

            // Any read past the end of the text ends parsing, and the pairs collected so far are
            // returned.
            try
            {
                // Each pair is a name and then a value. Each one is a character whose code is the
                // length, followed by that many characters, so [3,'a','b','c',2,'x','y'] gives abc
                // → xy.
                bool endOfFile = false;
                int Offset = 0;
                while (!endOfFile)
                {
                    // Parsing stops cleanly only when a pair ends exactly at the end of the text.
                    if (Offset < text.Length)
                    {
                        ////ziskat NAME
                        int Length = (int)text[Offset];//velikost dat
                        string Decoded = "";
                        // Reads the name characters that follow the length character; a length of
                        // zero gives an empty name.
                        for (int i = 1; i < Length + 1; i++)
                        {
                            Decoded += text[Offset + i];
                        }

                        // Skips past the length character and the name, so the offset now points
                        // at the value's length character.
                        Offset += Length + 1;// prepocitat pozici v souboru
                        //VALUE
                        Length = (int)text[Offset];// velikost dat
                        string Decoded2 = "";
                        // Reads the value characters in the same way as the name.
                        for (int i = 1; i < Length + 1; i++)
                        {
                            Decoded2 += text[Offset + i];
                        }

                        // Pairs with an empty name are read past but not stored.
                        if (Decoded != "")
                        {
                            if (!setting.ContainsKey(Decoded))
                                setting.Add(Decoded, Decoded2);
                        }

                        Offset += Length + 1;// prepocitat pozici v souboru
                    }
                    else endOfFile = true;
                }
            }
            catch (Exception)
            {
                // A truncated final pair is dropped. Everything read before it is still returned.
                return setting;
            }

            return setting;
        }

        public static string ReplaceInvalidChars(string filename)
        {
            // Every character that is invalid in a file name is replaced by an underscore, for
            // example "a:b" becomes "a_b" on Windows. The set of invalid characters depends on the
            // platform.
            return string.Join("_", filename?.Split(System.IO.Path.GetInvalidFileNameChars()));
        }
    }
}
