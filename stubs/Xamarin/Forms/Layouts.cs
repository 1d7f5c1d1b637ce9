// Stand-in for the Xamarin.Forms layouts: Layout, Layout<T>, Grid (definitions and attached Row/Column/spans),
// StackLayout and ScrollView. Nothing is measured or drawn; they hold their children.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds the view tree of layouts as plain objects. Layout&lt;T&gt; builds its child collection
    /// through the virtual CreateChildren, and Grid overrides it to get GridChildren. Grid keeps
    /// each child's row, column and spans as attached bindable properties, and nothing is measured
    /// or arranged.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Make<Layout, Thickness>("Padding");
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ChildCollection<T> children;

        protected Layout() { children = CreateChildren(); }

        internal virtual ChildCollection<T> CreateChildren() => new ChildCollection<T>(this);
        public IList<T> Children => children;
        public override IEnumerable<Element> LogicalChildren => children;
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public sealed class RowDefinitionCollection : List<RowDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Make<Grid, double>("RowSpacing", 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Make<Grid, double>("ColumnSpacing", 6.0);
        public static readonly BindableProperty ColumnDefinitionsProperty = Definitions<ColumnDefinitionCollection>("ColumnDefinitions");
        public static readonly BindableProperty RowDefinitionsProperty = Definitions<RowDefinitionCollection>("RowDefinitions");

        static BindableProperty Definitions<T>(string name) where T : new()
        {
            var p = BindableProperty.Create(name, typeof(T), typeof(Grid));
            p.DefaultCreator = b => new T();
            return p;
        }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        internal override ChildCollection<View> CreateChildren() => new GridChildren(this);
        public new GridChildren Children => (GridChildren)base.Children;

        /// <summary>Grid children, in row-major order of their cells when enumerated through LogicalChildren.</summary>
        public override IEnumerable<Element> LogicalChildren => Children.OrderBy(GetRow).ThenBy(GetColumn);

        public sealed class GridChildren : ChildCollection<View>
        {
            internal GridChildren(Grid owner) : base(owner) { }

            /// <summary>
            /// Sets the column, then the row, then adds the view. Unlike Xamarin.Forms, a negative
            /// left or top is not rejected with an ArgumentOutOfRangeException.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Make<StackLayout, StackOrientation>("Orientation");
        public static readonly BindableProperty SpacingProperty = BindableProperty.Make<StackLayout, double>("Spacing", 6.0);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        View content;

        public static readonly BindableProperty OrientationProperty = BindableProperty.Make<ScrollView, ScrollOrientation>("Orientation");
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Make<ScrollView, ScrollBarVisibility>("VerticalScrollBarVisibility");

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public View Content
        {
            get => content;
            set { Release(content); content = value; Adopt(value); OnPropertyChanged(); }
        }

        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
    }
}
