// Stand-in for Xamarin.Forms: the x:Name scope of a XAML root (Internals.NameScope) and FindByName, used by InitializeComponent.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public sealed class NameScope
    {
        static readonly ConditionalWeakTable<object, NameScope> s_scopes = new ConditionalWeakTable<object, NameScope>();

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        /// <summary>
        /// Xamarin.Forms keeps the scope in an attached bindable property of the element, whereas
        /// this stub holds it in a weak table for any object.
        /// </summary>
        public static NameScope GetNameScope(object bindable)
        {
            NameScope scope;
            return s_scopes.TryGetValue(bindable, out scope) ? scope : null;
        }

        public static void SetNameScope(object bindable, NameScope scope)
        {
            s_scopes.AddOrUpdate(bindable, scope);
        }

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
                throw new ArgumentException("An element with the name \"" + name + "\" already exists in this NameScope");
            _names.Add(name, scopedElement);
        }

        public object FindByName(string name)
        {
            object value;
            return _names.TryGetValue(name, out value) ? value : null;
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        /// <summary>The element named x:Name in the nearest name scope of this element or its parents.</summary>
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                NameScope scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return (T)scope.FindByName(name);
            }
            return default(T);
        }
    }
}
