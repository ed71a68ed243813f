// Stand-in for Xamarin.Forms: BindableProperty, BindableObject (value store, property change, binding context).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public sealed class BindableProperty
    {
        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool attached)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
                defaultValue = BindingExpression.ConvertTo(defaultValue, returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = attached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);
        }

        public override string ToString()
        {
            return DeclaringType.Name + "." + PropertyName;
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        // One slot per property that was ever set, bound or given a dynamic resource.
        internal sealed class Slot
        {
            public object Value;
            public bool IsSet;           // has a value other than the default
            public bool Manual;          // set by code/XAML (beats styles)
            public bool FromStyle;       // set by a style setter
            public BindingExpression Binding;
            public string DynamicKey;    // DynamicResource key, if any
            public bool DynamicFromStyle;
            public bool BeingSet;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;
        bool _applyingToSource;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.OnBindingContextPropertyChanged());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get
            {
                Slot s = GetSlot(BindingContextProperty);
                return s != null && s.IsSet ? s.Value : _inheritedContext;
            }
            set { SetValue(BindingContextProperty, value); }
        }

        internal Slot GetSlot(BindableProperty property)
        {
            Slot s;
            _slots.TryGetValue(property, out s);
            return s;
        }

        Slot GetOrCreateSlot(BindableProperty property)
        {
            Slot s = GetSlot(property);
            if (s == null)
            {
                s = new Slot { Value = property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue };
                _slots[property] = s;
            }
            return s;
        }

        internal IEnumerable<KeyValuePair<BindableProperty, Slot>> Slots => new List<KeyValuePair<BindableProperty, Slot>>(_slots);

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (ReferenceEquals(property, BindingContextProperty))
                return BindingContext;
            Slot s = GetSlot(property);
            if (s != null)
                return s.Value;
            if (property.DefaultValueCreator != null)
                return GetOrCreateSlot(property).Value;
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property)
        {
            Slot s = GetSlot(property);
            return s != null && s.IsSet;
        }

        /// <summary>Sets the value as code or XAML does: drops a one-way binding and a dynamic resource on the property.</summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            Slot s = GetSlot(property);
            if (s != null)
            {
                if (s.DynamicKey != null)
                    RemoveDynamicResource(property);
                if (s.Binding != null && s.Binding.RealizedMode == BindingMode.OneWay)
                    RemoveBinding(property);
            }
            SetValueCore(property, value, true, false);
        }

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            SetValueCore(property, value, false, true);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            SetValueCore(property, value, false, false);
        }

        internal void SetValueCore(BindableProperty property, object value, bool manual, bool fromStyle)
        {
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
            {
                object converted = BindingExpression.ConvertTo(value, property.ReturnType);
                // A value that cannot be converted throws here, unlike Xamarin.Forms, which logs a
                // warning and leaves the property unchanged.
                if (converted == null || !property.ReturnType.IsInstanceOfType(converted))
                    throw new ArgumentException("Value of type " + value.GetType().Name + " does not fit " + property + " (" + property.ReturnType.Name + ")");
                value = converted;
            }
            if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
                value = property.DefaultValue;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);

            Slot s = GetOrCreateSlot(property);
            s.Manual = manual || (s.Manual && !fromStyle);
            s.FromStyle = fromStyle;
            object old = ReferenceEquals(property, BindingContextProperty) ? BindingContext : s.Value;
            bool same = ReferenceEquals(property, BindingContextProperty) ? ReferenceEquals(old, value) : Equals(old, value);
            s.IsSet = true;
            if (same)
                return;
            if (s.BeingSet)
            {
                s.Value = value;
                return;
            }
            s.BeingSet = true;
            try
            {
                property.PropertyChanging?.Invoke(this, old, value);
                OnPropertyChanging(property.PropertyName);
                s.Value = value;
                property.PropertyChanged?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
            finally
            {
                s.BeingSet = false;
            }
            if (s.Binding != null && !_applyingToSource)
            {
                _applyingToSource = true;
                try
                {
                    s.Binding.UpdateSource();
                }
                finally
                {
                    _applyingToSource = false;
                }
            }
        }

        public void ClearValue(BindableProperty property)
        {
            Slot s = GetSlot(property);
            if (s == null)
                return;
            object old = s.Value;
            object def = property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue;
            s.IsSet = false;
            s.Manual = false;
            s.FromStyle = false;
            if (Equals(old, def))
            {
                s.Value = def;
                return;
            }
            property.PropertyChanging?.Invoke(this, old, def);
            OnPropertyChanging(property.PropertyName);
            s.Value = def;
            property.PropertyChanged?.Invoke(this, old, def);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            Slot s = GetOrCreateSlot(targetProperty);
            if (s.DynamicKey != null)
                RemoveDynamicResource(targetProperty);
            s.Binding = new BindingExpression(binding, this, targetProperty);
            s.Binding.Apply(BindingSourceFor(targetProperty));
        }

        public void RemoveBinding(BindableProperty property)
        {
            Slot s = GetSlot(property);
            if (s?.Binding == null)
                return;
            s.Binding.Unapply();
            s.Binding = null;
        }

        // The binding of BindingContext itself reads the context inherited from the parent.
        object BindingSourceFor(BindableProperty property)
        {
            return ReferenceEquals(property, BindingContextProperty) ? _inheritedContext : BindingContext;
        }

        internal void ApplyBindings(bool skipBindingContext)
        {
            foreach (KeyValuePair<BindableProperty, Slot> kv in Slots)
            {
                if (kv.Value.Binding == null)
                    continue;
                if (ReferenceEquals(kv.Key, BindingContextProperty))
                {
                    if (skipBindingContext)
                        continue;
                }
                kv.Value.Binding.Apply(BindingSourceFor(kv.Key));
            }
        }

        /// <summary>Gives a child the context of its parent unless the child has its own.</summary>
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            Slot s = bindable.GetSlot(BindingContextProperty);
            if (s != null && s.IsSet && s.Binding == null)
                return;
            if (ReferenceEquals(bindable._inheritedContext, value) && (s == null || s.Binding == null))
                return;
            bindable._inheritedContext = value;
            if (s != null && s.Binding != null)
            {
                s.Binding.Apply(value);
                return;
            }
            bindable.ApplyBindings(false);
            bindable.OnBindingContextChanged();
        }

        void OnBindingContextPropertyChanged()
        {
            ApplyBindings(true);
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        // Dynamic resources: the store lives here, the lookup in Element.
        internal void SetDynamicKey(BindableProperty property, string key, bool fromStyle)
        {
            RemoveBinding(property);
            Slot s = GetOrCreateSlot(property);
            s.DynamicKey = key;
            s.DynamicFromStyle = fromStyle;
        }

        internal void RemoveDynamicResource(BindableProperty property)
        {
            Slot s = GetSlot(property);
            if (s != null)
                s.DynamicKey = null;
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
        }
    }
}
