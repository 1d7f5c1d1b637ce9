/*
 * Image whose Source is one glyph drawn by FontImageSource from the font family named in
 * GlyphFont, "ico" by default. A change to any of the four bindable properties rebuilds the source
 * from all four current values, so the order in which they are set does not matter. A null or
 * empty Glyph clears the image. Unlike the button, the colour has no fallback: GlyphColor defaults
 * to Color.Default and is passed on as it is.
 */
using Xamarin.Forms;

namespace TorteFen
{
    /// <summary>Image showing one Font Awesome glyph (font "ico" unless GlyphFont says otherwise).</summary>
    public class alnenexAwesomeImage : Image
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(alnenexAwesomeImage),
            propertyChanged: (b, o, n) => ((alnenexAwesomeImage)b).UpdateGlyph());
        public static readonly BindableProperty GlyphColorProperty = BindableProperty.Create(nameof(GlyphColor), typeof(Color), typeof(alnenexAwesomeImage), Color.Default,
            propertyChanged: (b, o, n) => ((alnenexAwesomeImage)b).UpdateGlyph());
        public static readonly BindableProperty GlyphSizeProperty = BindableProperty.Create(nameof(GlyphSize), typeof(int), typeof(alnenexAwesomeImage), 20,
            propertyChanged: (b, o, n) => ((alnenexAwesomeImage)b).UpdateGlyph());
        /// <summary>
        /// Setting another family name draws the same glyph code from that font instead of "ico".
        /// </summary>
        public static readonly BindableProperty GlyphFontProperty = BindableProperty.Create(nameof(GlyphFont), typeof(string), typeof(alnenexAwesomeImage), "ico",
            propertyChanged: (b, o, n) => ((alnenexAwesomeImage)b).UpdateGlyph());

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public Color GlyphColor { get => (Color)GetValue(GlyphColorProperty); set => SetValue(GlyphColorProperty, value); }
        public int GlyphSize { get => (int)GetValue(GlyphSizeProperty); set => SetValue(GlyphSizeProperty, value); }
        public string GlyphFont { get => (string)GetValue(GlyphFontProperty); set => SetValue(GlyphFontProperty, value); }

        void UpdateGlyph()
        {
            // A new FontImageSource is made on each change rather than the old one being altered.
            Source = string.IsNullOrEmpty(Glyph) ? null : new FontImageSource { Glyph = Glyph, FontFamily = GlyphFont, Color = GlyphColor, Size = GlyphSize };
        }
    }
}
