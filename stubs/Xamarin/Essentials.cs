// Stand-in for Xamarin.Essentials: only the members the project calls; the device values are settable
// (app version, network access, display metrics).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString { get; set; } = (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>Pixels and density of the display; a 10" tablet unless set otherwise.</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1200, 1920, 2);
    }

    public static class FileSystem
    {
        static string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GarbeBex");

        /// <summary>The app's private data folder (kept between starts); settable, e.g. to a temporary folder in tests.</summary>
        public static string AppDataDirectory
        {
            get { Directory.CreateDirectory(appData); return appData; }
            set => appData = value;
        }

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
