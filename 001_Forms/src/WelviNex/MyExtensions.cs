/*
 * Converts an arbitrary object to a double and falls back to a default on null input, failed
 * parsing or any exception. Boxed doubles and types that cExtensions.IsNumericType accepts are
 * converted directly. Anything else is turned into a string whose decimal separator is swapped to
 * the one the current culture's double.TryParse accepts. That culture check runs once and is
 * cached in a static field.
 */
using System;
using TorteFen;

namespace WelviNex
{
    public static class MyExtensions
    {
        /// <summary>
        /// Stays null until the first string conversion, then holds true when "0,25" parses as
        /// 0.25, meaning the culture reads a comma as the decimal separator.
        /// </summary>
        private static bool? FTestConv;

        private static string ToNumStr(object AInput)
        {
            // test proveden jen jednou
            if (FTestConv == null)
            {
                double dTest = 0.0;
                double.TryParse("0,25", out dTest);
                FTestConv = dTest == 0.25;
            }

            // For example, with a comma culture "1.5" becomes "1,5", otherwise "1,5" becomes
            // "1.5".
            if (FTestConv.Value)
                return AInput.ToString().Replace(".", ",");
            else
                return AInput.ToString().Replace(",", ".");
        }

        public static double ToDoubleAndroid(this object obj, double ADefault = 0)
        {
            double dTmp;

            try
            {
                if (obj == null)
                    return ADefault;

                if (obj is double)                      // nedělá problém s konverzí
                    return (double)obj;

                if (cExtensions.IsNumericType(obj.GetType()))                      // nedělá problém s konverzí
                    return Convert.ToDouble(obj);


                if (double.TryParse(ToNumStr(obj), out dTmp))
                    return dTmp;
                else
                    return ADefault;
            }
            catch
            {
                // An exception from any step, including ToString, also yields ADefault.
                return ADefault;
            }
        }
    }
}
