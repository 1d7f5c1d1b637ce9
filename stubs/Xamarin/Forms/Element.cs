// Stand-in for the Xamarin.Forms element tree: Element (Parent, name scope, dynamic resources, effects),
// VisualElement (resources, implicit/class styles, a simple "Disabled" visual state), View, ResourceDictionary,
// Style, Setter and the VisualStateManager types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms element tree. Setting Parent passes the binding context down and
    /// re-applies dynamic resources, styles and tree-relative bindings across the moved subtree.
    /// Resources are looked up from the element through its parents, then in Application.Current.
    /// ApplyStyles merges the implicit, explicit, class and Disabled-state setters, and it does not
    /// override locally set values.
    /// </summary>
    public class Effect
    {
        public Element Element { get; internal set; }
    }

    public class Element : BindableObject
    {
        Element parent;
        Dictionary<BindableProperty, string> dynamicResources;
        internal Dictionary<string, object> NameScope;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                OnPropertyChanged(nameof(Parent));
                SetInheritedBindingContext(parent?.BindingContext);
                OnParentSet();
                TreeChanged();
            }
        }

        public string AutomationId { get; set; }

        /// <summary>The x:Name given in XAML (as in Xamarin.Forms).</summary>
        public string StyleId { get; set; }

        /// <summary>
        /// This is a plain list in this stub: adding an effect neither sets its Element nor
        /// attaches it, unlike Xamarin.Forms, which attaches each effect added to the collection.
        /// </summary>
        public IList<Effect> Effects { get; } = new List<Effect>();

        /// <summary>The child elements shown by this one (content, children, item views, pages, popup content).</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        /// <summary>Children for inheritance (binding context, styles): logical children and gesture recognizers.</summary>
        internal virtual IEnumerable<Element> TreeChildren => LogicalChildren;

        /// <summary>All elements below this one, depth first in display order.</summary>
        public IEnumerable<Element> Descendants()
        {
            foreach (var c in LogicalChildren.ToList())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        IEnumerable<Element> SelfAndTree()
        {
            yield return this;
            foreach (var c in TreeChildren.ToList())
                foreach (var d in c.SelfAndTree()) yield return d;
        }

        protected virtual void OnParentSet() { }

        /// <summary>Registers a child (content, list item) under this element.</summary>
        internal void Adopt(Element child) { if (child != null) child.Parent = this; }

        internal void Release(Element child) { if (child != null && child.Parent == this) child.Parent = null; }

        /// <summary>
        /// Returns null when no ancestor has a name scope, unlike Xamarin.Forms, which throws
        /// InvalidOperationException when the element is not in a namescope.
        /// </summary>
        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null)
                    return e.NameScope.TryGetValue(name, out var v) ? v : null;
            return null;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            (dynamicResources ??= new Dictionary<BindableProperty, string>())[property] = key;
            ApplyDynamicResources();
        }

        void ApplyDynamicResources()
        {
            if (dynamicResources == null) return;
            foreach (var kv in dynamicResources)
                if (TryFindResource(kv.Value, out var v)) SetValue(kv.Key, v);
        }

        /// <summary>Looks a resource up from this element through its parents to Application.Current.</summary>
        internal bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var rd = e is VisualElement ve ? ve.ResourcesOrNull : (e as Application)?.ResourcesOrNull;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
            }
            var app = Application.Current?.ResourcesOrNull;
            value = null;
            return app != null && app.TryGetValue(key, out value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var c in TreeChildren.ToList()) c.SetInheritedBindingContext(BindingContext);
        }

        internal override void OnLocalBindingContextChanged()
        {
            foreach (var e in SelfAndTree().Skip(1)) e.RefreshTreeBindings();
        }

        /// <summary>After a move in the tree: styles, dynamic resources and relative bindings are looked up again.</summary>
        internal void TreeChanged()
        {
            foreach (var e in SelfAndTree().ToList()) e.OnTreeChanged();
        }

        internal virtual void OnTreeChanged()
        {
            ApplyDynamicResources();
            RefreshTreeBindings();
        }

        void RefreshTreeBindings()
        {
            foreach (var b in Bindings())
                if (b.UsesTree) b.Apply();
        }
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np;
                return NavigationPage.None;
            }
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement
    {
        ResourceDictionary resources;
        readonly Dictionary<BindableProperty, object> styleValues = new Dictionary<BindableProperty, object>();
        bool applyingStyles;

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Make<VisualElement, bool>("IsEnabled", true, changed: v => v.ApplyStyles());
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Make<VisualElement, bool>("IsVisible", true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Make<VisualElement, bool>("InputTransparent");
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Make<VisualElement, double>("HeightRequest", -1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Make<VisualElement, double>("WidthRequest", -1.0);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Make<VisualElement, Color>("BackgroundColor", Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Make<VisualElement, double>("Opacity", 1.0);
        public static readonly BindableProperty StyleProperty = BindableProperty.Make<VisualElement, Style>("Style", changed: v => v.ApplyStyles());
        public static readonly BindableProperty StyleClassProperty = BindableProperty.Make<VisualElement, IList<string>>("StyleClass", changed: v => v.ApplyStyles());
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Make<VisualElement, bool>("IsFocused");

        /// <summary>Enabled as set, and as the control itself allows (a Button whose command cannot execute is disabled).</summary>
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }
        protected virtual bool IsEnabledCore => true;
        protected void RefreshIsEnabled() { OnPropertyChanged(nameof(IsEnabled)); ApplyStyles(); }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<string> StyleClass { get => (IList<string>)GetValue(StyleClassProperty); set => SetValue(StyleClassProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Always succeeds in this stub by setting IsFocused and raising Focused itself.
        /// Xamarin.Forms instead asks the platform through FocusChangeRequested and returns false
        /// when nothing handles that request.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        internal ResourceDictionary ResourcesOrNull => resources;

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set { resources = value; OnPropertyChanged(); TreeChanged(); }
        }

        internal override void OnTreeChanged()
        {
            ApplyStyles();
            base.OnTreeChanged();
        }

        /// <summary>Implicit style (by type), Style and StyleClass styles, then the Disabled visual state if any.</summary>
        internal void ApplyStyles()
        {
            if (applyingStyles) return;
            applyingStyles = true;
            VisualStateGroupList groups = null;
            bool wasEnabled = IsEnabled;
            try
            {
                var values = new Dictionary<BindableProperty, object>();
                void Take(IEnumerable<Setter> setters) { foreach (var s in setters) if (s.Property != null) values[s.Property] = s.Value; }
                for (var t = GetType(); typeof(VisualElement).IsAssignableFrom(t); t = t.BaseType)
                    if (TryFindResource(ResourceDictionary.ImplicitKey(t), out var o) && o is Style st && (t == GetType() || st.ApplyToDerivedTypes))
                    {
                        Take(st.AllSetters());
                        break;
                    }
                if (Style != null) Take(Style.AllSetters());
                foreach (var cls in StyleClass ?? new List<string>())
                    if (TryFindResource(ResourceDictionary.ClassKey(cls), out var list))
                        foreach (var st in (List<Style>)list)
                            if (st.TargetType.IsInstanceOfType(this)) Take(st.AllSetters());
                groups = (values.TryGetValue(VisualStateManager.VisualStateGroupsProperty, out var g) ? g : GetValue(VisualStateManager.VisualStateGroupsProperty)) as VisualStateGroupList;
                if (groups != null && !IsEnabled)
                    foreach (var state in groups.SelectMany(x => x.States).Where(x => x.Name == "Disabled")) Take(state.Setters);

                foreach (var p in styleValues.Keys.Where(p => !values.ContainsKey(p)).ToList())
                {
                    if (GetBindingExpression(p) is BindingExpression b && b.FromStyle) RemoveBinding(p);
                    ClearStyleValue(p);
                    styleValues.Remove(p);
                }
                foreach (var kv in values)
                {
                    if (styleValues.TryGetValue(kv.Key, out var old) && ReferenceEquals(old, kv.Value) && kv.Value is BindingBase) continue;
                    styleValues[kv.Key] = kv.Value;
                    if (IsSetLocally(kv.Key)) continue;
                    if (kv.Value is BindingBase binding) SetBindingCore(kv.Key, binding, true);
                    else
                    {
                        if (GetBindingExpression(kv.Key) is BindingExpression b && b.FromStyle) RemoveBinding(kv.Key);
                        SetValueCore(kv.Key, kv.Value, true, false);
                    }
                }
            }
            finally { applyingStyles = false; }
            if (groups != null && IsEnabled != wasEnabled) ApplyStyles();
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Make<View, Thickness>("Margin");
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Make<View, LayoutOptions>("HorizontalOptions", LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Make<View, LayoutOptions>("VerticalOptions", LayoutOptions.Fill);

        public View() { GestureRecognizers = new ChildCollection<IGestureRecognizer>(this); }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        internal override IEnumerable<Element> TreeChildren => LogicalChildren.Concat(GestureRecognizers.OfType<Element>());
    }

    /// <summary>A list whose items become children of its owner.</summary>
    public class ChildCollection<T> : Collection<T>
    {
        readonly Element owner;
        internal ChildCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Adopt(item as Element); }
        protected override void SetItem(int index, T item) { owner.Release(this[index] as Element); base.SetItem(index, item); owner.Adopt(item as Element); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); owner.Release(old as Element); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var o in old) owner.Release(o as Element); }
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();

        internal static string ImplicitKey(Type t) => t.FullName;
        internal static string ClassKey(string cls) => "StyleClass:" + cls;

        public object this[string index]
        {
            get => items.TryGetValue(index, out var v) ? v : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set => items[index] = value;
        }

        public int Count => items.Count;
        public IEnumerable<string> Keys => items.Keys;
        /// <summary>
        /// Overwrites an existing key, whereas Xamarin.Forms throws ArgumentException when a
        /// resource with that key is already present.
        /// </summary>
        public void Add(string key, object value) => items[key] = value;

        /// <summary>A style without key: implicit for its TargetType, or a class style when Class is set.</summary>
        public void Add(Style style)
        {
            // A second implicit style for the same TargetType replaces the first here, while
            // Xamarin.Forms rejects the duplicate key with ArgumentException.
            if (string.IsNullOrEmpty(style.Class)) { items[ImplicitKey(style.TargetType)] = style; return; }
            var key = ClassKey(style.Class);
            if (!items.TryGetValue(key, out var list)) items[key] = list = new List<Style>();
            ((List<Style>)list).Add(style);
        }

        public bool ContainsKey(string key) => items.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => items.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public string Class { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public Style BasedOn { get; set; }

        internal IEnumerable<Setter> AllSetters() => BasedOn == null ? Setters : BasedOn.AllSetters().Concat(Setters);
    }

    [ContentProperty("Value")]
    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Visual state groups are kept; the "Disabled" state's setters apply while the element is disabled.</summary>
    public static class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => (b as VisualElement)?.ApplyStyles());

        public static VisualStateGroupList GetVisualStateGroups(VisualElement e) => (VisualStateGroupList)e.GetValue(VisualStateGroupsProperty);
        public static void SetVisualStateGroups(VisualElement e, VisualStateGroupList value) => e.SetValue(VisualStateGroupsProperty, value);
    }

    public class VisualStateGroupList : List<VisualStateGroup> { }

    [ContentProperty("States")]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty("Setters")]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
}
