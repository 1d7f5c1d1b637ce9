/*
 * Button whose image is one glyph drawn by FontImageSource from the font family "ico". A change to
 * Glyph, GlyphColor or GlyphSize rebuilds the image. While GlyphColor is null, a change to
 * TextColor rebuilds it too, so the glyph follows the text colour. A null or empty Glyph removes
 * the image.
 */
using Xamarin.Forms;

namespace TorteFen
{
    /// <summary>Button with a Font Awesome glyph (font "ico") as its image; the glyph takes the text colour unless GlyphColor is set.</summary>
    public class alnenexAwesomeButton : Button
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(alnenexAwesomeButton),
            propertyChanged: (b, o, n) => ((alnenexAwesomeButton)b).UpdateGlyph());
        /// <summary>
        /// The colour is nullable so that null can mean "no own colour" and fall back to TextColor.
        /// </summary>
        public static readonly BindableProperty GlyphColorProperty = BindableProperty.Create(nameof(GlyphColor), typeof(Color?), typeof(alnenexAwesomeButton),
            propertyChanged: (b, o, n) => ((alnenexAwesomeButton)b).UpdateGlyph());
        /// <summary>
        /// The default glyph size is 20.
        /// </summary>
        public static readonly BindableProperty GlyphSizeProperty = BindableProperty.Create(nameof(GlyphSize), typeof(int), typeof(alnenexAwesomeButton), 20,
            propertyChanged: (b, o, n) => ((alnenexAwesomeButton)b).UpdateGlyph());

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public Color? GlyphColor { get => (Color?)GetValue(GlyphColorProperty); set => SetValue(GlyphColorProperty, value); }
        public int GlyphSize { get => (int)GetValue(GlyphSizeProperty); set => SetValue(GlyphSizeProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Once GlyphColor is set, changes to TextColor no longer touch the image, because the
            // glyph keeps its own colour.
            if (propertyName == nameof(TextColor) && GlyphColor == null)
                UpdateGlyph();
        }

        void UpdateGlyph()
        {
            // The colour is fixed when the FontImageSource is built, so a later TextColor change
            // would leave the glyph in the old colour without the rebuild in OnPropertyChanged.
            ImageSource = string.IsNullOrEmpty(Glyph) ? null
                : new FontImageSource { Glyph = Glyph, FontFamily = "ico", Color = GlyphColor ?? TextColor, Size = GlyphSize };
        }
    }
}
