// Stand-in for Xamarin.Forms: Binding, BindingBase, IValueConverter and the binding engine (INotifyPropertyChanged both ways).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    // One applied binding: target property <- path on the source (and back for TwoWay).
    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _subscriptions =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        object _source;
        bool _applying;

        public BindingExpression(BindingBase binding, BindableObject target, BindableProperty property)
        {
            Binding = binding;
            _target = target;
            _property = property;
        }

        public BindingBase Binding { get; }

        public BindingMode RealizedMode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        Binding B => Binding as Binding;

        string[] Parts
        {
            get
            {
                string path = B?.Path;
                if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".")
                    return new string[0];
                // The path is split only on dots, and GetMember skips indexed properties, so a
                // segment such as Items[0] never resolves and the target gets FallbackValue or the
                // property default. Xamarin.Forms binding paths do accept indexers.
                return path.Trim().Split('.');
            }
        }

        public void Apply(object context)
        {
            Unapply();
            _source = B?.Source ?? context;
            BindingMode mode = RealizedMode;
            if (mode == BindingMode.OneWayToSource)
            {
                UpdateSource();
                return;
            }
            UpdateTarget(mode != BindingMode.OneTime);
        }

        public void Unapply()
        {
            foreach (KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler> kv in _subscriptions)
                kv.Key.PropertyChanged -= kv.Value;
            _subscriptions.Clear();
        }

        void UpdateTarget(bool subscribe)
        {
            Unapply();
            object current = _source;
            bool resolved = true;
            string[] parts = Parts;
            for (int i = 0; i < parts.Length; i++)
            {
                if (current == null)
                {
                    resolved = false;
                    break;
                }
                string name = parts[i];
                if (subscribe && current is INotifyPropertyChanged npc)
                {
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            MainThreadUpdate();
                    };
                    npc.PropertyChanged += h;
                    _subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(npc, h));
                }
                bool found;
                current = GetMember(current, name, out found);
                if (!found)
                {
                    resolved = false;
                    break;
                }
            }
            object value;
            if (!resolved || (_source == null && parts.Length == 0))
                value = Binding.FallbackValue ?? _property.DefaultValue;
            else
                value = ToTarget(current);
            _applying = true;
            try
            {
                _target.SetValueFromBinding(_property, value);
            }
            catch (ArgumentException)
            {
                _target.SetValueFromBinding(_property, _property.DefaultValue);
            }
            finally
            {
                _applying = false;
            }
        }

        // A change raised on a background thread reaches the target on the main thread, as in Xamarin.Forms.
        void MainThreadUpdate()
        {
            if (Internals.MainLoop.IsInstalled && !Internals.MainLoop.IsMainThread)
                Internals.MainLoop.Post(() => UpdateTarget(true));
            else
                UpdateTarget(true);
        }

        object ToTarget(object value)
        {
            Binding b = B;
            Type targetType = _property.ReturnType;
            if (b?.Converter != null)
                value = b.Converter.Convert(value, targetType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == null && Binding.TargetNullValue != null)
                value = Binding.TargetNullValue;
            if (Binding.StringFormat != null && (targetType == typeof(string) || targetType == typeof(object)))
                return string.Format(Binding.StringFormat, value);
            if (value == null)
                return null;
            return ConvertTo(value, targetType);
        }

        /// <summary>Writes the target's value back to the source (TwoWay / OneWayToSource).</summary>
        public void UpdateSource()
        {
            if (_applying)
                return;
            BindingMode mode = RealizedMode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)
                return;
            string[] parts = Parts;
            if (parts.Length == 0 || _source == null)
                return;
            object current = _source;
            for (int i = 0; i < parts.Length - 1 && current != null; i++)
            {
                bool found;
                current = GetMember(current, parts[i], out found);
            }
            if (current == null)
                return;
            string last = parts[parts.Length - 1];
            PropertyInfo pi = current.GetType().GetProperty(last, BindingFlags.Public | BindingFlags.Instance);
            FieldInfo fi = pi == null ? current.GetType().GetField(last, BindingFlags.Public | BindingFlags.Instance) : null;
            Type memberType = pi?.PropertyType ?? fi?.FieldType;
            if (memberType == null || (pi != null && !pi.CanWrite))
                return;
            object value = _target.GetValue(_property);
            Binding b = B;
            if (b?.Converter != null)
                value = b.Converter.ConvertBack(value, memberType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            object converted;
            if (!TryConvertBack(value, memberType, out converted))
                return;
            _applying = true;
            try
            {
                if (pi != null)
                    pi.SetValue(current, converted);
                else
                    fi.SetValue(current, converted);
            }
            finally
            {
                _applying = false;
            }
        }

        static bool TryConvertBack(object value, Type type, out object result)
        {
            result = value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return !type.IsValueType || underlying != type;
            if (type.IsInstanceOfType(value))
                return true;
            if (type == typeof(string))
            {
                result = value.ToString();
                return true;
            }
            try
            {
                if (value is string s && underlying != typeof(string) && string.IsNullOrWhiteSpace(s) && underlying != type)
                {
                    result = null;
                    return true;
                }
                if (underlying.IsEnum)
                    result = value is string es ? Enum.Parse(underlying, es) : Enum.ToObject(underlying, value);
                else
                    result = System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static object GetMember(object obj, string name, out bool found)
        {
            found = true;
            Type t = obj.GetType();
            PropertyInfo pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (pi != null && pi.GetIndexParameters().Length == 0)
                return pi.GetValue(obj);
            FieldInfo fi = t.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (fi != null)
                return fi.GetValue(obj);
            found = false;
            return null;
        }

        /// <summary>Converts a value to the type of a bindable property (ToString for strings, Parse for value types, ChangeType otherwise).</summary>
        internal static object ConvertTo(object value, Type targetType)
        {
            if (value == null || targetType.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying == typeof(string))
                return value.ToString();
            if (underlying == typeof(object))
                return value;
            try
            {
                if (value is string s)
                {
                    if (underlying == typeof(ImageSource))
                        return ImageSource.FromFile(s);
                    if (underlying.IsEnum)
                        return Enum.Parse(underlying, s, true);
                    MethodInfo parse = underlying.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                    if (parse != null && underlying != typeof(double) && underlying != typeof(float) && underlying != typeof(decimal))
                        return parse.Invoke(null, new object[] { s });
                }
                if (underlying.IsEnum)
                    return Enum.ToObject(underlying, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                    return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return value;
        }
    }
}
