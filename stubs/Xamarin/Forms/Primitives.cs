// Stand-in for Xamarin.Forms value types, enums, Device and the type converters (strings from XAML and
// bindings to Color, Thickness, GridLength, LayoutOptions, named font sizes, …).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Supplies the value types, enums and fixed device values the views use, and turns strings
    /// into them. Each converter class passes its target type to TypeConversion.FromString, which
    /// trims the string and picks a parser by type. TryChange adapts a bound value to the other
    /// side's type and returns false instead of throwing for the exception kinds it catches. Color
    /// clamps its channels to 0–1 in the public constructor, while Default goes through the private
    /// one to keep -1 as its marker.
    /// </summary>
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum TextType { Text, Html }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum LayoutAlignment { Start, Center, End, Fill }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public readonly struct Color : IEquatable<Color>
    {
        Color(double r, double g, double b, double a, bool raw) { R = r; G = g; B = b; A = a; }
        public Color(double r, double g, double b, double a = 1) : this(Clamp(r), Clamp(g), Clamp(b), Clamp(a), true) { }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => A < 0;

        static double Clamp(double v) => Math.Max(0, Math.Min(1, v));
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            var c = Essentials.ColorConverters.FromHex(hex);
            return FromRgba(c.R, c.G, c.B, c.A);
        }

        public static readonly Color Default = new Color(-1, -1, -1, -1, true);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);

        public string ToHex() => IsDefault ? "Default"
            : "#" + string.Concat(new[] { A, R, G, B }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")));

        public bool Equals(Color o) => R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Gives the hex form, for example "#FFFF0000" for Red. Xamarin.Forms' Color.ToString
        /// instead lists A, R, G, B, Hue, Saturation and Luminosity in brackets.
        /// </summary>
        public override string ToString() => ToHex();
    }

    public readonly struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");
    }

    public readonly struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Accepts any value here. In Xamarin.Forms a negative or NaN value throws
        /// ArgumentException.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? FormattableString.Invariant($"{Value}*") : FormattableString.Invariant($"{Value}");
    }

    public readonly struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public readonly struct Size : IEquatable<Size>
    {
        public Size(double width, double height) { Width = width; Height = height; }

        public double Width { get; }
        public double Height { get; }

        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => FormattableString.Invariant($"{Width}x{Height}");
    }

    /// <summary>
    /// Only five keyboards exist here. Xamarin.Forms also has Chat, Url and Plain, and
    /// Keyboard.Create for flag combinations.
    /// </summary>
    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public override string ToString() => name;
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        /// <summary>
        /// Is always Android in this stub. Xamarin.Forms reports the platform the app actually runs
        /// on.
        /// </summary>
        public static string RuntimePlatform => Android;

        /// <summary>The UI thread's context, if the start program has one; without it the action runs at once.</summary>
        public static System.Threading.SynchronizationContext MainThread { get; set; }

        public static void BeginInvokeOnMainThread(Action action)
        {
            // Runs the action on the caller's thread before BeginInvokeOnMainThread returns.
            // Xamarin.Forms always queues it on the platform's UI thread.
            if (MainThread == null) action();
            else MainThread.Post(_ => action(), null);
        }

        /// <summary>Font size in device-independent units of a named size.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            // Uses fixed numbers and ignores targetElementType. Xamarin.Forms asks the platform
            // services, so there the size can depend on the platform and the element type.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
    }

    public sealed class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(double));
    }

    public sealed class TextAlignmentConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(TextAlignment));
    }

    public sealed class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(Keyboard));
    }

    public sealed class TextDecorationConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(TextDecorations));
    }

    public sealed class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(ColumnDefinitionCollection));
    }

    public sealed class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(RowDefinitionCollection));
    }

    /// <summary>String → value conversion shared by XAML, the converters above and bindings.</summary>
    internal static class TypeConversion
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static double[] Numbers(string s) => s.Split(',').Select(p => double.Parse(p.Trim(), Inv)).ToArray();

        static GridLength ParseLength(string s)
        {
            s = s.Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), Inv), GridUnitType.Star);
            return new GridLength(double.Parse(s, Inv));
        }

        static object Static(Type t, string name)
        {
            var m = t.GetMember(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).FirstOrDefault();
            return m is FieldInfo f ? f.GetValue(null) : m is PropertyInfo p ? p.GetValue(null) : throw new FormatException($"{t.Name} has no '{name}'");
        }

        public static object FromString(string s, Type t)
        {
            var under = Nullable.GetUnderlyingType(t);
            if (under != null)
            {
                if (string.IsNullOrWhiteSpace(s)) return null;
                t = under;
            }
            if (t == typeof(string) || t == typeof(object)) return s;
            s = s.Trim();
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(double))
            {
                if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) return d;
                if (Enum.TryParse<NamedSize>(s, true, out var named)) return Device.GetNamedSize(named, null);
                return double.Parse(s.Replace(',', '.'), Inv);
            }
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s.Replace(',', '.'), t, Inv);
            // Reads only "#" hex strings and the named static colors declared on Color above.
            // Xamarin.Forms' ColorTypeConverter also reads rgb(), rgba(), hsl() and hsla() forms
            // and many more color names.
            if (t == typeof(Color)) return s.StartsWith("#") ? Color.FromHex(s) : Static(t, s);
            if (t == typeof(LayoutOptions) || t == typeof(Keyboard)) return Static(t, s);
            if (t == typeof(GridLength)) return ParseLength(s);
            if (t == typeof(ColumnDefinitionCollection))
            {
                var c = new ColumnDefinitionCollection();
                c.AddRange(s.Split(',').Select(p => new ColumnDefinition { Width = ParseLength(p) }));
                return c;
            }
            if (t == typeof(RowDefinitionCollection))
            {
                var c = new RowDefinitionCollection();
                c.AddRange(s.Split(',').Select(p => new RowDefinition { Height = ParseLength(p) }));
                return c;
            }
            if (t == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (t == typeof(Button.ButtonContentLayout))
            {
                var p = s.Split(',');
                return new Button.ButtonContentLayout((Button.ButtonContentLayout.ImagePosition)Enum.Parse(typeof(Button.ButtonContentLayout.ImagePosition), p[0].Trim(), true),
                    p.Length > 1 ? double.Parse(p[1].Trim(), Inv) : 10);
            }
            if (t == typeof(IList<string>)) return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            throw new FormatException($"Cannot convert '{s}' to {t.Name}");
        }

        /// <summary>Conversion of a bound value to the type of the other side; false when it cannot be converted.</summary>
        public static bool TryChange(object value, Type t, out object result)
        {
            result = null;
            try
            {
                if (value == null || t.IsInstanceOfType(value)) { result = value; return true; }
                if (t == typeof(string)) { result = Convert.ToString(value, Inv); return true; }
                if (value is string s)
                {
                    if (s.Trim() == "" && Nullable.GetUnderlyingType(t) == null && t.IsValueType) return false;
                    result = FromString(s, t);
                    return true;
                }
                var u = Nullable.GetUnderlyingType(t) ?? t;
                if (u.IsEnum) { result = Enum.ToObject(u, value); return true; }
                if (value is IConvertible && (u.IsPrimitive || u == typeof(decimal))) { result = Convert.ChangeType(value, u, Inv); return true; }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
            {
            }
            return false;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class EnumerableExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T item)
        {
            int i = 0;
            foreach (var x in enumerable)
            {
                if (Equals(x, item)) return i;
                i++;
            }
            return -1;
        }
    }
}
