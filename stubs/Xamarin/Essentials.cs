// Stand-in for Xamarin.Essentials: only the members the project calls.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's cache folder (on Android the app-private cache; here a folder under the temp path).</summary>
        public static string CacheDirectory
        {
            get
            {
                var dir = Path.Combine(Path.GetTempPath(), "GarbeBex", "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class ColorConverters
    {
        /// <summary>Colour from "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".</summary>
        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
                return Color.Empty;
            return Color.FromArgb(unchecked((int)argb));
        }
    }
}
