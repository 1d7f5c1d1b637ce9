// Stand-in for Xamarin.Forms BindableObject and BindableProperty: values with defaults and change callbacks,
// style values below local ones, and the binding that feeds each property.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        public bool IsAttached { get; private set; }
        internal ValidateValueDelegate Validate;
        internal BindingPropertyChangedDelegate Changed;
        internal Func<BindableObject, object> DefaultCreator;

        /// <summary>
        /// Unlike Xamarin.Forms, this stub does not check for a null name or return type, and does
        /// not check that the default value matches the return type. It also takes no
        /// propertyChanging, coerceValue or defaultValueCreator argument, so Create never sets
        /// DefaultCreator.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Validate = validateValue, Changed = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);
            p.IsAttached = true;
            return p;
        }

        // Compact form for the stand-in's own controls.
        internal static BindableProperty Make<TOwner, TValue>(string name, object defaultValue = null, BindingMode mode = BindingMode.OneWay,
            Action<TOwner> changed = null) where TOwner : BindableObject
            => Create(name, typeof(TValue), typeof(TOwner), defaultValue, mode, null,
                      changed == null ? null : (BindingPropertyChangedDelegate)((b, o, n) => changed((TOwner)b)));

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    public class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Local, Style, Default;
            public bool HasLocal, HasStyle, HasDefault;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        object inheritedContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject));

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot SlotOf(BindableProperty p, bool create)
        {
            if (!slots.TryGetValue(p, out var s) && create)
                slots[p] = s = new Slot();
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            var s = SlotOf(property, false);
            if (s != null && s.HasLocal) return s.Local;
            if (s != null && s.HasStyle) return s.Style;
            if (property == BindingContextProperty) return inheritedContext;
            if (property.DefaultCreator == null) return property.DefaultValue;
            s = SlotOf(property, true);
            if (!s.HasDefault) { s.Default = property.DefaultCreator(this); s.HasDefault = true; }
            return s.Default;
        }

        /// <summary>
        /// Xamarin.Forms removes a OneWay or OneTime binding when a value is set locally. Here the
        /// binding stays, so a later push from the source overwrites the local value.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false, false);

        public void ClearValue(BindableProperty property)
        {
            var s = SlotOf(property, false);
            if (s == null || !s.HasLocal) return;
            var old = GetValue(property);
            s.HasLocal = false; s.Local = null;
            Notify(property, old);
        }

        internal bool IsSetLocally(BindableProperty p) { var s = SlotOf(p, false); return s != null && (s.HasLocal || (s.Binding != null && !s.Binding.FromStyle)); }

        internal void SetValueCore(BindableProperty property, object value, bool fromStyle, bool fromBinding)
        {
            value = CoerceType(property, value);
            if (property.Validate != null && !property.Validate(this, value))
                throw new ArgumentException($"Value is not valid for {property}", nameof(value));
            var s = SlotOf(property, true);
            var old = GetValue(property);
            bool effective = !fromStyle || !s.HasLocal;
            if (effective && !Equals(old, value)) OnPropertyChanging(property.PropertyName);
            if (fromStyle) { s.Style = value; s.HasStyle = true; }
            else { s.Local = value; s.HasLocal = true; }
            if (effective && !Equals(old, value)) AfterChange(property, old, value);
            if (!fromBinding && !fromStyle && s.Binding != null) s.Binding.TargetChanged();
        }

        internal void ClearStyleValue(BindableProperty property)
        {
            var s = SlotOf(property, false);
            if (s == null || !s.HasStyle) return;
            var old = GetValue(property);
            s.HasStyle = false; s.Style = null;
            Notify(property, old);
        }

        void Notify(BindableProperty property, object old)
        {
            var now = GetValue(property);
            if (!Equals(old, now)) AfterChange(property, old, now);
        }

        void AfterChange(BindableProperty property, object old, object now)
        {
            property.Changed?.Invoke(this, old, now);
            OnPropertyChanged(property.PropertyName);
            if (property == BindingContextProperty) OnBindingContextChangedCore(true);
        }

        static object CoerceType(BindableProperty p, object value)
        {
            // Here a null for a non-nullable value type becomes the property's default value,
            // whereas Xamarin.Forms throws an ArgumentException.
            if (value == null)
                return p.ReturnType.IsValueType && Nullable.GetUnderlyingType(p.ReturnType) == null ? p.DefaultValue : null;
            if (p.ReturnType.IsInstanceOfType(value)) return value;
            if (TypeConversion.TryChange(value, p.ReturnType, out var r)) return r;
            throw new ArgumentException($"Value of type {value.GetType().Name} cannot be set to {p}");
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBindingCore(targetProperty, binding, false);

        internal void SetBindingCore(BindableProperty p, BindingBase binding, bool fromStyle)
        {
            RemoveBinding(p);
            if (binding == null) return;
            var s = SlotOf(p, true);
            s.Binding = binding.CreateExpression(this, p, fromStyle);
            s.Binding.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = SlotOf(property, false);
            if (s?.Binding == null) return;
            s.Binding.Unapply();
            s.Binding = null;
        }

        internal BindingExpression GetBindingExpression(BindableProperty p) => SlotOf(p, false)?.Binding;

        internal IEnumerable<BindingExpression> Bindings()
        {
            foreach (var s in new List<Slot>(slots.Values))
                if (s.Binding != null) yield return s.Binding;
        }

        internal void SetInheritedBindingContext(object context)
        {
            var s = SlotOf(BindingContextProperty, false);
            if (s?.Binding != null) s.Binding.Apply();   // a binding on BindingContext reads the parent's context
            if (s != null && (s.HasLocal || s.HasStyle)) return;
            if (ReferenceEquals(inheritedContext, context)) return;
            OnPropertyChanging(nameof(BindingContext));
            inheritedContext = context;
            OnPropertyChanged(nameof(BindingContext));
            OnBindingContextChangedCore(false);
        }

        void OnBindingContextChangedCore(bool local)
        {
            foreach (var b in Bindings())
                if (b.UsesContext) b.Apply();
            OnBindingContextChanged();
            if (local) OnLocalBindingContextChanged();
        }

        internal virtual void OnLocalBindingContextChanged() { }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }
}
