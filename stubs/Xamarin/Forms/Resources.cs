// Stand-in for Xamarin.Forms: ResourceDictionary, Style, Setter, ContentPropertyAttribute, Internals.DynamicResource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();

        /// <summary>
        /// Only this dictionary's own entries are searched here, whereas Xamarin.Forms also looks
        /// in MergedDictionaries, which this stub lacks.
        /// </summary>
        public object this[string key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set
            {
                _inner[key] = value;
                Element.OnResourceChanged(this, key);
            }
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value)
        {
            _inner.Add(key, value);
            Element.OnResourceChanged(this, key);
        }

        /// <summary>Adds an implicit style (key = TargetType.FullName).</summary>
        public void Add(Style style)
        {
            if (style?.TargetType == null)
                throw new ArgumentException("An implicit style needs a TargetType");
            this[style.TargetType.FullName] = style;
        }

        public bool ContainsKey(string key)
        {
            return _inner.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            bool removed = _inner.Remove(key);
            if (removed)
                Element.OnResourceChanged(this, key);
            return removed;
        }

        public bool TryGetValue(string key, out object value)
        {
            return _inner.TryGetValue(key, out value);
        }

        public void Clear()
        {
            _inner.Clear();
            Element.OnResourceChanged(this, null);
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            return Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target)
        {
            if (Property == null)
                return;
            BindableObject.Slot s = target.GetSlot(Property);
            if (s != null && ((s.IsSet && s.Manual && !s.FromStyle) || s.Binding != null || (s.DynamicKey != null && !s.DynamicFromStyle)))
                return;
            if (Value is DynamicResource dr)
            {
                if (target is Element e)
                    e.SetDynamicResource(Property, dr.Key, true);
                return;
            }
            if (Value is BindingBase binding)
            {
                // Every target gets the setter's own binding object here, whereas Xamarin.Forms
                // gives each target a clone of it.
                target.SetBinding(Property, binding);
                return;
            }
            target.SetValueFromStyle(Property, Value);
        }

        internal void UnApply(BindableObject target)
        {
            if (Property == null)
                return;
            BindableObject.Slot s = target.GetSlot(Property);
            if (s == null)
                return;
            if (s.DynamicKey != null && s.DynamicFromStyle)
                target.RemoveDynamicResource(Property);
            // Clearing leaves the property at its default here, whereas Xamarin.Forms puts back
            // the value the target had before the setter applied.
            if (s.FromStyle)
                target.ClearValue(Property);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        /// <summary>
        /// A null targetType is accepted here, whereas Xamarin.Forms throws ArgumentNullException.
        /// </summary>
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }

        IEnumerable<Setter> AllSetters()
        {
            IEnumerable<Setter> own = Setters;
            return BasedOn == null ? own : BasedOn.AllSetters().Concat(own);
        }

        /// <summary>
        /// Only setters are applied here, whereas Xamarin.Forms also attaches the style's Behaviors
        /// and Triggers, which this stub lacks.
        /// </summary>
        internal void Apply(BindableObject target)
        {
            foreach (Setter setter in AllSetters())
                setter.Apply(target);
        }

        internal void UnApply(BindableObject target)
        {
            foreach (Setter setter in AllSetters())
                setter.UnApply(target);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>A {DynamicResource key} value, e.g. as Setter.Value: the setter calls SetDynamicResource with the key.</summary>
    public sealed class DynamicResource
    {
        public DynamicResource(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
