/*
 * Builds, in code, the view for one list row: a single-row grid where each cell pairs a small
 * glyph image with an entry, plus a quantity editor in the first column and a clear button in the
 * last. LoadDataTemplate creates each element, sets the grid's implicit styles and wires the
 * bindings. Most bindings read from the row's BindingContext, and some, through MainDataSource,
 * read from the nearest MainData ancestor. FindResource supplies the colors and the converter by
 * searching parentValues and then the application's resources. Each call returns a new element
 * tree and keeps no state between calls.
 */
using TorteFen; using Xamarin.Forms; using Xamarin.Forms.Xaml;

namespace GarbeBex.Forms 
{ 
public partial class frmData: ContentPage 
{ 
private sealed partial class PaletaTemplates 
{ 
internal sealed partial class PaletaRowTemplate 
{ 
/// <summary>
/// Elements are added to _grid.Children in order, and later children draw over earlier ones in the
/// same cell, so the BoxView added first stays behind the rest.
/// </summary>
internal object LoadDataTemplate () 
{ 
var _grid = new Grid (); 
var Resource1 = new ResourceDictionary (); 
// This style is added without a key, so it applies implicitly to every Entry in the grid; a local
// Margin, as on _entry1, overrides the 25-unit left margin set here.
var Style1 = new Style (typeof(Entry)) {Setters = { new Setter () { Property = Entry.FontSizeProperty, Value = new FontSizeConverter().ConvertFromInvariantString ("20")}, new Setter () { Property = View.MarginProperty, Value = new Thickness (25, 5, 5, 5)}, new Setter () { Property = Entry.ClearButtonVisibilityProperty, Value = ClearButtonVisibility.WhileEditing} }}; 
Resource1.Add(Style1); 
// Implicit style for the glyph images: 20 by 20, start-aligned with a left margin of 4, so in a
// cell shared with an Entry the image sits inside that Entry's 25-unit left margin (4 + 20 = 24).
var Style2 = new Style (typeof(alnenexAwesomeImage)) {Setters = { new Setter () { Property = View.MarginProperty, Value = new Thickness (4, 0, 0, 0)}, new Setter () { Property = alnenexAwesomeImage.GlyphColorProperty, Value = FindResource ("myTextDarkColor") }, new Setter () { Property = VisualElement.HeightRequestProperty, Value = 20d}, new Setter () { Property = VisualElement.WidthRequestProperty, Value = 20d}, new Setter () { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start}, new Setter () { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center} }}; 
Resource1.Add(Style2); 
// Star sizes split what is left after the fixed 44 column: for a 500-wide grid, 456 remain over
// 4.75 stars, so column 0 gets 72 and columns 1 to 4 get 96 each; ColumnSpacing 0 keeps that sum
// exact.
_grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString (".75*,*,*,*,*,44")); 
_grid.SetValue(Grid.ColumnSpacingProperty, 0d); 
_grid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString ("auto")); 
_grid.Resources = Resource1; 
var _boxView1 = new BoxView (); 
_boxView1.SetValue(View.MarginProperty, new Thickness (0, 5)); 
// With no Column set it starts at column 0 and spans all six columns as a full-width band behind
// the row.
_boxView1.SetValue(Grid.ColumnSpanProperty, 6); 
_grid.Children.Add (_boxView1); 
var _label1 = new Label (); 
_label1.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString ("20")); 
_label1.TextColor = (Color) FindResource ("button_text"); 
// Bindings given MainDataSource read from the nearest MainData ancestor rather than the row item;
// bindings without a source read from the row's BindingContext.
_label1.SetBinding(VisualElement.IsEnabledProperty, new Binding ("PovolitEditaci", source: MainDataSource ())); 
_label1.SetValue(Label.TextDecorationsProperty, new TextDecorationConverter().ConvertFromInvariantString ("Underline")); 
// The label and _entry1 share column 0 and switch on EditaceMnozstvi: the label's visibility
// passes through the converter found under this key, while the entry and the check button bind it
// directly.
_label1.SetBinding(VisualElement.IsVisibleProperty, new Binding ("EditaceMnozstvi", converter: (IValueConverter) FindResource ("InvertedBoolConverter"))); 
_label1.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString ("End")); 
_label1.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill); 
// Joins the row's Mnozstvi and the ancestor's unit with a space, so 12 and a unit text U show as
// "12 U".
var _multibinding1 = new MultiBinding () {StringFormat = "{0} {1}", Bindings = { new Binding ("Mnozstvi"), new Binding ("Objednavka.Produkt.MJ", source: MainDataSource ()) }}; 
_label1.SetBinding(Label.TextProperty, _multibinding1); 
var _tapGesture1 = new TapGestureRecognizer (); 
_tapGesture1.SetBinding(TapGestureRecognizer.CommandProperty, new Binding ("ZmenitMnozstviCommand")); 
_label1.GestureRecognizers.Add (_tapGesture1); 
_grid.Children.Add (_label1); 
var _entry1 = new Entry (); 
// The 30-unit right margin leaves room for the 30-wide check button, which is end-aligned in the
// same cell, so the two don't overlap.
_entry1.SetValue(View.MarginProperty, new Thickness (5, 5, 30, 5)); 
_entry1.SetValue(Entry.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString ("End")); 
_entry1.SetValue(InputView.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString ("Numeric")); 
_entry1.SetBinding(Entry.TextProperty, new Binding ("UpravaMnozstvi")); 
_entry1.SetBinding(VisualElement.IsVisibleProperty, new Binding ("EditaceMnozstvi")); 
// Pressing return here and tapping the check button both run the row's PotvrditMnozstviCommand.
_entry1.SetBinding(Entry.ReturnCommandProperty, new Binding ("PotvrditMnozstviCommand")); 
_grid.Children.Add (_entry1); 
var _button1 = new alnenexAwesomeButton (); 
_button1.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent); 
_button1.SetValue(View.MarginProperty, new Thickness (0)); 
_button1.GlyphColor = (Color?) FindResource ("Green"); 
_button1.SetValue(alnenexAwesomeButton.GlyphProperty, "check"); 
_button1.SetBinding(VisualElement.IsVisibleProperty, new Binding ("EditaceMnozstvi")); 
_button1.SetBinding(Button.CommandProperty, new Binding ("PotvrditMnozstviCommand")); 
_button1.SetValue(VisualElement.WidthRequestProperty, 30d); 
_button1.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End); 
_button1.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center); 
_grid.Children.Add (_button1); 
var _awesomeImage1 = new alnenexAwesomeImage (); 
_awesomeImage1.SetValue(Grid.ColumnProperty, 1); 
_awesomeImage1.SetBinding(VisualElement.IsEnabledProperty, new Binding ("PovolitEditaci", source: MainDataSource ())); 
_awesomeImage1.SetValue(alnenexAwesomeImage.GlyphProperty, "carrot"); 
_grid.Children.Add (_awesomeImage1); 
var _entry2 = new Entry (); 
_entry2.SetValue(Grid.ColumnProperty, 1); 
_entry2.SetValue(Entry.PlaceholderProperty, "Šarže suroviny'"); 
_entry2.SetBinding(Entry.TextProperty, new Binding ("SurovinaSarze")); 
_entry2.SetBinding(VisualElement.IsEnabledProperty, new Binding ("PovolitEditaci", source: MainDataSource ())); 
// Return runs the command on the MainData ancestor, and the "." binding passes the row item itself
// as the command parameter.
_entry2.SetBinding(Entry.ReturnCommandProperty, new Binding ("PotvrditSarziCommand", source: MainDataSource ())); 
_entry2.SetBinding(Entry.ReturnCommandParameterProperty, new Binding (".")); 
_grid.Children.Add (_entry2); 
var _awesomeImage2 = new alnenexAwesomeImage (); 
_awesomeImage2.SetValue(Grid.ColumnProperty, 2); 
_awesomeImage2.SetBinding(VisualElement.IsEnabledProperty, new Binding ("PovolitEditaci", source: MainDataSource ())); 
_awesomeImage2.SetValue(alnenexAwesomeImage.GlyphProperty, "box"); 
_grid.Children.Add (_awesomeImage2); 
var _entry3 = new Entry (); 
_entry3.SetValue(Grid.ColumnProperty, 2); 
// The placeholder shows the ancestor's ObalSarze, or the fixed text when that value is null, while
// Text holds the row's own ObalSarze.
_entry3.SetBinding(Entry.PlaceholderProperty, new Binding ("ObalSarze", source: MainDataSource ()) { TargetNullValue = "Šarže obalu" }); 
_entry3.SetBinding(Entry.TextProperty, new Binding ("ObalSarze")); 
_entry3.SetBinding(VisualElement.IsEnabledProperty, new Binding ("PovolitEditaci", source: MainDataSource ())); 
_entry3.SetBinding(Entry.ReturnCommandProperty, new Binding ("PotvrditSarziObaluCommand", source: MainDataSource ())); 
_entry3.SetBinding(Entry.ReturnCommandParameterProperty, new Binding (".")); 
_grid.Children.Add (_entry3); 
var _awesomeImage3 = new alnenexAwesomeImage (); 
_awesomeImage3.SetValue(Grid.ColumnProperty, 3); 
// The user glyphs and their entries are set disabled, so columns 3 and 4 only display names; their
// placeholders come from the ancestor and their text from the row.
_awesomeImage3.SetValue(VisualElement.IsEnabledProperty, false); 
_awesomeImage3.SetValue(alnenexAwesomeImage.GlyphProperty, "user"); 
_grid.Children.Add (_awesomeImage3); 
var _entry4 = new Entry (); 
_entry4.SetValue(Grid.ColumnProperty, 3); 
_entry4.SetBinding(Entry.PlaceholderProperty, new Binding ("PracovnikJmeno", source: MainDataSource ())); 
_entry4.SetBinding(Entry.TextProperty, new Binding ("PracovnikJmeno")); 
_entry4.SetValue(VisualElement.IsEnabledProperty, false); 
_grid.Children.Add (_entry4); 
var _awesomeImage4 = new alnenexAwesomeImage (); 
_awesomeImage4.SetValue(Grid.ColumnProperty, 4); 
_awesomeImage4.SetValue(VisualElement.IsEnabledProperty, false); 
_awesomeImage4.SetValue(alnenexAwesomeImage.GlyphProperty, "user-shield"); 
_grid.Children.Add (_awesomeImage4); 
var _entry5 = new Entry (); 
_entry5.SetValue(Grid.ColumnProperty, 4); 
_entry5.SetBinding(Entry.PlaceholderProperty, new Binding ("MistrJmeno", source: MainDataSource ())); 
_entry5.SetBinding(Entry.TextProperty, new Binding ("MistrJmeno")); 
_entry5.SetValue(VisualElement.IsEnabledProperty, false); 
_grid.Children.Add (_entry5); 
var _awesomeButton1 = new alnenexAwesomeButton (); 
_awesomeButton1.SetValue(Grid.ColumnProperty, 5); 
_awesomeButton1.BackgroundColor = (Color) FindResource ("myButtonBackColor"); 
_awesomeButton1.SetValue(alnenexAwesomeButton.GlyphProperty, "circle-xmark"); 
_awesomeButton1.GlyphColor = (Color?) FindResource ("Red"); 
_awesomeButton1.SetBinding(Button.CommandProperty, new Binding ("ClearCommand")); 
_awesomeButton1.SetValue(View.MarginProperty, new Thickness (0, 0, 4, 0)); 
// A corner radius of half the 40 by 40 size makes the button round; it sits in the fixed 44-wide
// last column with a right margin of 4 (40 + 4 = 44).
_awesomeButton1.SetValue(Button.CornerRadiusProperty, 20); 
_awesomeButton1.SetValue(VisualElement.HeightRequestProperty, 40d); 
_awesomeButton1.SetValue(VisualElement.WidthRequestProperty, 40d); 
_awesomeButton1.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start); 
_awesomeButton1.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center); 
_grid.Children.Add (_awesomeButton1); 
return _grid; 
} 
/// <summary>
/// Checks each entry of parentValues in order, using a VisualElement's Resources or the entry
/// itself when it is a ResourceDictionary, and returns the first match for the key; entries that
/// are neither are skipped.
/// </summary>
private object FindResource (string key) 
{ foreach (var parent in parentValues) 
{ var resources = parent is VisualElement element ? element.Resources : parent as ResourceDictionary; 
if (resources != null && resources.TryGetValue (key, out var value)) return value; } 
// Falls back to the application's resources and returns null when the key is found nowhere or
// there is no current application.
if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var appValue)) return appValue; 
return null; 
} 
/// <summary>
/// Builds a relative source that resolves to the closest ancestor of type MainData; ProvideValue is
/// called with a null service provider, and each call makes a new source.
/// </summary>
private static RelativeBindingSource MainDataSource () 
{ return ((IMarkupExtension<RelativeBindingSource>) new RelativeSourceExtension () { AncestorType = typeof(MainData) }).ProvideValue (null); 
} 
} 
} 
} 
}
