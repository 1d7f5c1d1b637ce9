// Stand-in for Xamarin.Forms bindings: Binding (dotted paths watched through INotifyPropertyChanged at every
// level, Source, RelativeSource, modes, converter, StringFormat, TargetNullValue) and MultiBinding.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode; AncestorType = ancestorType; AncestorLevel = ancestorLevel;
        }

        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }

        /// <summary>
        /// TemplatedParent is not resolved here. It falls into the ancestor walk, which compares
        /// ancestors' BindingContext against AncestorType, so without an AncestorType it gives
        /// null, whereas Xamarin.Forms gives the templated parent.
        /// </summary>
        internal object Resolve(BindableObject target)
        {
            if (Mode == RelativeBindingSourceMode.Self) return target;
            int level = AncestorLevel;
            for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
            {
                object candidate = Mode == RelativeBindingSourceMode.FindAncestor ? e : e.BindingContext;
                if (AncestorType != null && AncestorType.IsInstanceOfType(candidate) && --level <= 0)
                    return candidate;
            }
            return null;
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property, bool fromStyle);

        internal object Finish(object value, Type targetType)
        {
            if (value == null && TargetNullValue != null) return TargetNullValue;
            if (StringFormat != null && (targetType == typeof(string) || targetType == typeof(object)))
                return string.Format(CultureInfo.CurrentCulture, StringFormat, value);
            return value;
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property, bool fromStyle)
            => new SingleBindingExpression(this, target, property, fromStyle);

        internal object SourceFor(BindableObject target, BindableProperty property)
        {
            if (Source is RelativeBindingSource rs) return rs.Resolve(target);
            if (Source != null) return Source;
            if (property == BindableObject.BindingContextProperty) return (target as Element)?.Parent?.BindingContext;
            return target.BindingContext;
        }
    }

    /// <summary>
    /// Unlike Xamarin.Forms, this MultiBinding has no IMultiValueConverter Converter and never
    /// writes back to its sources. Values are only formatted through StringFormat, or joined with
    /// spaces when StringFormat is null.
    /// </summary>
    [ContentProperty("Bindings")]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property, bool fromStyle)
            => new MultiBindingExpression(this, target, property, fromStyle);
    }

    /// <summary>A binding applied to one property of one object.</summary>
    internal abstract class BindingExpression
    {
        protected readonly BindableObject Target;
        protected readonly BindableProperty Property;
        internal readonly bool FromStyle;
        internal readonly BindingBase Binding;
        protected bool Updating;

        protected BindingExpression(BindingBase binding, BindableObject target, BindableProperty property, bool fromStyle)
        {
            Binding = binding; Target = target; Property = property; FromStyle = fromStyle;
        }

        internal abstract bool UsesContext { get; }
        internal abstract bool UsesTree { get; }
        internal abstract void Apply();
        internal abstract void Unapply();
        internal virtual void TargetChanged() { }

        protected void SetTarget(bool resolved, object value)
        {
            if (!resolved) value = Binding.FallbackValue ?? Property.DefaultValue;
            else if (value != null && !Property.ReturnType.IsInstanceOfType(value) && !TypeConversion.TryChange(value, Property.ReturnType, out value))
                value = Property.DefaultValue;
            Updating = true;
            try { Target.SetValueCore(Property, value, FromStyle, true); }
            finally { Updating = false; }
        }
    }

    internal sealed class SingleBindingExpression : BindingExpression
    {
        readonly Binding binding;
        readonly PathObserver observer;

        public SingleBindingExpression(Binding binding, BindableObject target, BindableProperty property, bool fromStyle)
            : base(binding, target, property, fromStyle)
        {
            this.binding = binding;
            observer = new PathObserver(binding.Path, OnSourceChanged);
        }

        BindingMode Mode => binding.Mode == BindingMode.Default ? Property.DefaultBindingMode : binding.Mode;
        internal override bool UsesContext => binding.Source == null;
        internal override bool UsesTree => binding.Source is RelativeBindingSource || (binding.Source == null && Property == BindableObject.BindingContextProperty);

        internal override void Apply()
        {
            observer.Attach(binding.SourceFor(Target, Property));
            if (Mode == BindingMode.OneWayToSource) TargetChanged();
            else PushToTarget();
        }

        internal override void Unapply() => observer.Attach(null);

        void OnSourceChanged()
        {
            if (!Updating && Mode != BindingMode.OneWayToSource && Mode != BindingMode.OneTime) PushToTarget();
        }

        void PushToTarget()
        {
            if (Updating) return;
            object v = observer.Value;
            if (observer.Resolved && binding.Converter != null)
                v = binding.Converter.Convert(v, Property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            SetTarget(observer.Resolved, observer.Resolved ? binding.Finish(v, Property.ReturnType) : null);
        }

        internal override void TargetChanged()
        {
            if (Updating || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)) return;
            object v = Target.GetValue(Property);
            if (binding.Converter != null)
                v = binding.Converter.ConvertBack(v, observer.LeafType ?? typeof(object), binding.ConverterParameter, CultureInfo.CurrentUICulture);
            Updating = true;
            try { observer.TrySet(v); }
            finally { Updating = false; }
        }
    }

    internal sealed class MultiBindingExpression : BindingExpression
    {
        readonly MultiBinding multi;
        readonly List<(Binding binding, PathObserver observer)> parts = new List<(Binding, PathObserver)>();

        public MultiBindingExpression(MultiBinding multi, BindableObject target, BindableProperty property, bool fromStyle)
            : base(multi, target, property, fromStyle)
        {
            this.multi = multi;
            foreach (Binding b in multi.Bindings)
                parts.Add((b, new PathObserver(b.Path, Push)));
        }

        internal override bool UsesContext => parts.Any(p => p.binding.Source == null);
        internal override bool UsesTree => parts.Any(p => p.binding.Source is RelativeBindingSource);

        internal override void Apply()
        {
            foreach (var p in parts) p.observer.Attach(p.binding.SourceFor(Target, Property));
            Push();
        }

        internal override void Unapply() { foreach (var p in parts) p.observer.Attach(null); }

        void Push()
        {
            if (Updating) return;
            var values = parts.Select(p =>
            {
                object v = p.observer.Resolved ? p.observer.Value : p.binding.FallbackValue;
                if (p.binding.Converter != null)
                    v = p.binding.Converter.Convert(v, typeof(object), p.binding.ConverterParameter, CultureInfo.CurrentUICulture);
                return p.binding.Finish(v, typeof(object));
            }).ToArray();
            string text = string.Format(CultureInfo.CurrentCulture, multi.StringFormat ?? string.Join(" ", values.Select((v, i) => "{" + i + "}")), values);
            SetTarget(true, text);
        }
    }

    /// <summary>Follows a dotted property path from a root object and reports any change along it.</summary>
    internal sealed class PathObserver
    {
        readonly string[] parts;
        readonly Action changed;
        readonly List<(INotifyPropertyChanged owner, PropertyChangedEventHandler handler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object root;

        public PathObserver(string path, Action changed)
        {
            path = (path ?? "").Trim();
            // Indexer steps such as Items[0], which Xamarin.Forms paths allow, are not parsed
            // here. A part like that finds no property, so the path stays unresolved.
            parts = path == "" || path == "." ? new string[0] : path.Split('.').Select(p => p.Trim()).ToArray();
            this.changed = changed;
        }

        public bool Resolved { get; private set; }
        public object Value { get; private set; }
        public Type LeafType { get; private set; }

        public void Attach(object newRoot)
        {
            root = newRoot;
            Evaluate();
        }

        void Evaluate()
        {
            foreach (var s in subscriptions) s.owner.PropertyChanged -= s.handler;
            subscriptions.Clear();
            object current = root;
            Resolved = parts.Length == 0 || root != null;
            LeafType = null;
            for (int i = 0; i < parts.Length && Resolved; i++)
            {
                if (current == null) { Resolved = false; break; }
                string name = parts[i];
                if (current is INotifyPropertyChanged npc)
                {
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) { Evaluate(); changed(); }
                    };
                    npc.PropertyChanged += h;
                    subscriptions.Add((npc, h));
                }
                var prop = FindProperty(current.GetType(), name);
                if (prop == null || !prop.CanRead) { Resolved = false; break; }
                LeafType = prop.PropertyType;
                try { current = prop.GetValue(current); }
                catch { Resolved = false; }
            }
            Value = Resolved ? current : null;
        }

        public bool TrySet(object value)
        {
            if (parts.Length == 0 || root == null) return false;
            object owner = root;
            for (int i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = FindProperty(owner.GetType(), parts[i])?.GetValue(owner);
            var prop = owner == null ? null : FindProperty(owner.GetType(), parts[parts.Length - 1]);
            if (prop == null || !prop.CanWrite) return false;
            if (value != null && !prop.PropertyType.IsInstanceOfType(value) && !TypeConversion.TryChange(value, prop.PropertyType, out value))
                return false;
            if (value == null && prop.PropertyType.IsValueType && Nullable.GetUnderlyingType(prop.PropertyType) == null) return false;
            prop.SetValue(owner, value);
            return true;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }
    }
}
