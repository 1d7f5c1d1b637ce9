// Stand-in for the Xamarin.Forms controls the project uses (Label, Button, Entry, CheckBox, Switch, Picker, Image,
// BoxView, ActivityIndicator, CollectionView), image sources, DataTemplate, TapGestureRecognizer and Command.
// The Send… methods are what a tap, a key press or a pick on the device would cause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Make<Label, string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Make<Label, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Make<Label, double>("FontSize", 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Make<Label, FontAttributes>("FontAttributes");
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Make<Label, int>("MaxLines", -1);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Make<Label, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Make<Label, TextAlignment>("VerticalTextAlignment");
        public static readonly BindableProperty PaddingProperty = BindableProperty.Make<Label, Thickness>("Padding");
        public static readonly BindableProperty TextTypeProperty = BindableProperty.Make<Label, TextType>("TextType");
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Make<Label, TextDecorations>("TextDecorations");

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextType TextType { get => (TextType)GetValue(TextTypeProperty); set => SetValue(TextTypeProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    public class Button : View
    {
        public sealed class ButtonContentLayout
        {
            public enum ImagePosition { Left, Top, Right, Bottom }
            public ButtonContentLayout(ImagePosition position, double spacing) { Position = position; Spacing = spacing; }
            public ImagePosition Position { get; }
            public double Spacing { get; }
            public override string ToString() => Position + "," + Spacing;
        }

        ICommand subscribed;

        public static readonly BindableProperty TextProperty = BindableProperty.Make<Button, string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Make<Button, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Make<Button, double>("FontSize", 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Make<Button, FontAttributes>("FontAttributes");
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Make<Button, double>("BorderWidth", -1.0);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Make<Button, int>("CornerRadius", -1);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Make<Button, Thickness>("Padding");
        public static readonly BindableProperty ContentLayoutProperty = BindableProperty.Make<Button, ButtonContentLayout>("ContentLayout",
            new ButtonContentLayout(ButtonContentLayout.ImagePosition.Left, 10));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Make<Button, ImageSource>("ImageSource");
        public static readonly BindableProperty CommandProperty = BindableProperty.Make<Button, ICommand>("Command", changed: b => b.CommandChanged());
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Make<Button, object>("CommandParameter", changed: b => b.RefreshIsEnabled());

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ButtonContentLayout ContentLayout { get => (ButtonContentLayout)GetValue(ContentLayoutProperty); set => SetValue(ContentLayoutProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        protected override bool IsEnabledCore => Gestures.CanExecute(Command, CommandParameter);

        void CommandChanged()
        {
            if (subscribed != null) subscribed.CanExecuteChanged -= OnCanExecuteChanged;
            subscribed = Command;
            if (subscribed != null) subscribed.CanExecuteChanged += OnCanExecuteChanged;
            RefreshIsEnabled();
        }

        void OnCanExecuteChanged(object sender, EventArgs e) => RefreshIsEnabled();

        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);

        /// <summary>A click: the Clicked event, then the command when it can execute.</summary>
        public void SendClicked()
        {
            // Xamarin.Forms runs the command before raising Clicked, and does neither when the
            // button is disabled. Here Clicked comes first, and only CanExecute guards the
            // command.
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command != null && Gestures.CanExecute(Command, CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Make<InputView, string>("Placeholder");
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Make<InputView, Keyboard>("Keyboard", Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Make<InputView, int>("MaxLength", int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Make<InputView, bool>("IsReadOnly");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Make<InputView, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Make<InputView, double>("FontSize", 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Make<InputView, FontAttributes>("FontAttributes");

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Make<Entry, bool>("IsPassword");
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Make<Entry, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Make<Entry, TextAlignment>("VerticalTextAlignment", TextAlignment.Center);
        public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Make<Entry, ClearButtonVisibility>("ClearButtonVisibility");
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Make<Entry, ICommand>("ReturnCommand");
        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Make<Entry, object>("ReturnCommandParameter");

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }

        public event EventHandler Completed;

        /// <summary>The return key: the Completed event, then ReturnCommand when it can execute.</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand != null && Gestures.CanExecute(ReturnCommand, ReturnCommandParameter)) ReturnCommand.Execute(ReturnCommandParameter);
        }
    }

    /// <summary>
    /// The Xamarin.Forms CheckBox also raises CheckedChanged, which this stub lacks.
    /// </summary>
    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Make<CheckBox, bool>("IsChecked", false, BindingMode.TwoWay);
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    /// <summary>
    /// The Xamarin.Forms Switch also raises Toggled, which this stub lacks.
    /// </summary>
    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Make<Switch, bool>("IsToggled", false, BindingMode.TwoWay);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
    }

    /// <summary>Picker: SelectedIndex and SelectedItem follow each other and the items (ToString is the shown text).</summary>
    public class Picker : View
    {
        INotifyCollectionChanged watched;
        bool syncing;

        /// <summary>
        /// Only ItemsSource supplies the choices here; the Xamarin.Forms Items list and
        /// ItemDisplayBinding are absent from this stub.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Make<Picker, IList>("ItemsSource", changed: p => p.ItemsSourceChanged());
        /// <summary>
        /// Xamarin.Forms coerces SelectedIndex into the range from -1 to the last item index. This
        /// stub does not, so an out-of-range index stays set while SelectedItem becomes null.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Make<Picker, int>("SelectedIndex", -1, BindingMode.TwoWay, p => p.IndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Make<Picker, object>("SelectedItem", null, BindingMode.TwoWay, p => p.ItemChanged());
        public static readonly BindableProperty TitleProperty = BindableProperty.Make<Picker, string>("Title");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Make<Picker, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Make<Picker, double>("FontSize", 14.0);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Make<Picker, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Make<Picker, TextAlignment>("VerticalTextAlignment", TextAlignment.Center);

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        public event EventHandler SelectedIndexChanged;

        void ItemsSourceChanged()
        {
            if (watched != null) watched.CollectionChanged -= OnCollectionChanged;
            watched = ItemsSource as INotifyCollectionChanged;
            if (watched != null) watched.CollectionChanged += OnCollectionChanged;
            OnCollectionChanged(null, null);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int index = SelectedItem == null || ItemsSource == null ? -1 : ItemsSource.IndexOf(SelectedItem);
            Sync(index, index < 0 ? null : SelectedItem);
        }

        void IndexChanged()
        {
            var items = ItemsSource;
            if (!syncing) Sync(SelectedIndex, items != null && SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null);
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void ItemChanged()
        {
            if (!syncing) Sync(SelectedItem == null || ItemsSource == null ? -1 : ItemsSource.IndexOf(SelectedItem), SelectedItem);
        }

        void Sync(int index, object item)
        {
            if (syncing) return;
            syncing = true;
            try { SelectedIndex = index; SelectedItem = item; }
            finally { syncing = false; }
        }
    }

    public class ImageSource
    {
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
            => new StreamImageSource { ResourceId = resource, Assembly = sourceAssembly };
    }

    /// <summary>An image from an embedded resource (only named; nothing is decoded).</summary>
    public class StreamImageSource : ImageSource
    {
        public string ResourceId { get; set; }
        public Assembly Assembly { get; set; }
        public override string ToString() => "resource:" + ResourceId;
    }

    public class FontImageSource : ImageSource
    {
        public string Glyph { get; set; }
        public Color Color { get; set; } = Color.Default;
        public string FontFamily { get; set; }
        public double Size { get; set; } = 30;
        public override string ToString() => "glyph:" + Glyph;
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Make<Image, ImageSource>("Source");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Make<BoxView, Color>("Color", Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Make<ActivityIndicator, bool>("IsRunning");
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    }

    public class DataTemplate
    {
        readonly Func<object> load;
        public DataTemplate(Func<object> loadTemplate) { load = loadTemplate; }
        public object CreateContent() => load();
    }

    /// <summary>Items view: one child view per item of ItemsSource, built from ItemTemplate and kept in step with the collection.</summary>
    public class ItemsView : View
    {
        INotifyCollectionChanged watched;
        List<(object item, View view)> items = new List<(object, View)>();

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Make<ItemsView, IEnumerable>("ItemsSource", changed: v => v.SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Make<ItemsView, DataTemplate>("ItemTemplate", changed: v => v.Sync(true));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        /// <summary>The views of the items, in the order of ItemsSource.</summary>
        public IReadOnlyList<View> ItemViews => items.Select(x => x.view).ToList();
        public override IEnumerable<Element> LogicalChildren => ItemViews;

        void SourceChanged()
        {
            if (watched != null) watched.CollectionChanged -= OnCollectionChanged;
            watched = ItemsSource as INotifyCollectionChanged;
            if (watched != null) watched.CollectionChanged += OnCollectionChanged;
            Sync(false);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync(false);

        void Sync(bool rebuild)
        {
            var old = items;
            if (rebuild) { foreach (var x in old) Release(x.view); old = new List<(object, View)>(); }
            var now = new List<(object, View)>();
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                int i = old.FindIndex(x => ReferenceEquals(x.item, item) || (item is ValueType && item.Equals(x.item)));
                if (i >= 0) { now.Add(old[i]); old.RemoveAt(i); continue; }
                var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                now.Add((item, view));
                Adopt(view);
            }
            foreach (var x in old) Release(x.view);
            items = now;
            OnPropertyChanged(nameof(ItemViews));
        }
    }

    /// <summary>
    /// The Xamarin.Forms CollectionView also has SelectedItem, SelectedItems, SelectionChanged and
    /// a selection command. This stub keeps only SelectionMode and does not act on it.
    /// </summary>
    public class CollectionView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Make<CollectionView, SelectionMode>("SelectionMode");
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Make<CollectionView, ItemSizingStrategy>("ItemSizingStrategy");

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Make<TapGestureRecognizer, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Make<TapGestureRecognizer, object>("CommandParameter");

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Tapped;

        /// <summary>A tap on <paramref name="sender"/>: the command when it can execute, then the Tapped event.</summary>
        public void SendTapped(View sender)
        {
            if (Command != null && Gestures.CanExecute(Command, CommandParameter)) Command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    internal static class Gestures
    {
        internal static bool CanExecute(ICommand command, object parameter)
        {
            if (command == null) return true;
            try { return command.CanExecute(parameter); }
            catch (ArgumentException) { return true; }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action execute) : this(o => execute()) { }
        /// <summary>
        /// Xamarin.Forms Command throws ArgumentNullException for a null execute action. This stub
        /// accepts it and fails only when Execute is called.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute = null) { this.execute = execute; this.canExecute = canExecute; }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// Xamarin.Forms Command&lt;T&gt; does not run the action when the parameter is not a T,
        /// such as null for a non-nullable value type. This stub runs it with default(T) instead.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(o is T t ? t : default)) { }
    }
}
