/*
 * Static helpers that read a named value from an XmlNode through the ParseAs* extension methods.
 * Each one supplies a fixed fallback: null for strings, -1 for int and long, 0 for double, false
 * for bool, and today's date for both date readers. getStringForDB passes a string to
 * ToStringMSSQL with both flags false.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace TorteFen
{
    public static class XMLparser
    {
        public static string getStringForDB(string str)
        {
            return str.ToStringMSSQL(false, false);
        }

        public static string getValue(XmlNode xn, string name)
        {
            return xn.ParseAsString(name, null);
        }

        public static int getValueInt(XmlNode xn, string name)
        {
            return xn.ParseAsInt(name, -1);
        }

        public static long getValueLong(XmlNode xn, string name)
        {
            return xn.ParseAsLong(name, -1L);
        }

        public static double getValueDouble(XmlNode xn, string name)
        {
            return xn.ParseAsDouble(name, 0d);
        }

        public static bool getValueBool(XmlNode xn, string name)
        {
            return xn.ParseAsBool(name, false, "true;1");
        }

        public static DateTime getValueDate(XmlNode xn, string name)
        {
            // The ?? handles a null result from the nullable parser, so callers always receive a
            // DateTime and never null.
            return xn.ParseAsDateTime(name, DateTime.Today) ?? DateTime.Today;
        }

        public static DateTime getValueDateTicks(XmlNode xn, string name)
        {
            // Same fallback as getValueDate, but it goes through the ticks-based parser.
            return xn.ParseAsDateTicks(name, DateTime.Today) ?? DateTime.Today;
        }
    }
}
