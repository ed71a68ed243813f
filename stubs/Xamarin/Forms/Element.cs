// Stand-in for Xamarin.Forms: Element tree (Parent, logical children, resources lookup, DynamicResource, implicit styles).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        // Elements holding dynamic resources, re-resolved when a resource dictionary entry changes.
        static readonly List<WeakReference<Element>> s_dynamicHolders = new List<WeakReference<Element>>();

        Element _parent;
        bool _registeredDynamic;
        internal Style _appliedStyle;

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }
        /// <summary>
        /// A plain property here that raises no PropertyChanged, whereas Xamarin.Forms backs
        /// ClassId with ClassIdProperty, so it can be bound and styled there.
        /// </summary>
        public string ClassId { get; set; }
        /// <summary>
        /// This stub lets AutomationId be set any number of times, whereas Xamarin.Forms throws
        /// InvalidOperationException when it is set a second time.
        /// </summary>
        public string AutomationId { get; set; }

        public Element Parent
        {
            get { return _parent; }
            set
            {
                if (ReferenceEquals(_parent, value))
                    return;
                OnPropertyChanging(nameof(Parent));
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        protected virtual void OnParentSet()
        {
            RefreshResourcesInSubtree();
        }

        /// <summary>Children in the element tree (content, layout children, toolbar items, cells...).</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            object context = BindingContext;
            foreach (Element child in LogicalChildren.ToList())
                SetInheritedBindingContext(child, context);
        }

        // The element's own dictionary (VisualElement.Resources, Application.Resources); null if none was made.
        internal virtual ResourceDictionary OwnResources => null;

        /// <summary>Looks the key up in this element, its parents' Resources, then Application.Current.Resources.</summary>
        public bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                ResourceDictionary rd = e.OwnResources;
                if (rd != null && rd.TryGetValue(key, out value))
                    return true;
            }
            Application app = Application.Current;
            if (app != null && !IsInTreeOf(app) && app.OwnResources != null && app.OwnResources.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        bool IsInTreeOf(Element root)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (ReferenceEquals(e, root))
                    return true;
            return false;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicResource(property, key, false);
        }

        internal void SetDynamicResource(BindableProperty property, string key, bool fromStyle)
        {
            SetDynamicKey(property, key, fromStyle);
            if (!_registeredDynamic)
            {
                _registeredDynamic = true;
                lock (s_dynamicHolders)
                    s_dynamicHolders.Add(new WeakReference<Element>(this));
            }
            ResolveDynamic(property, key);
        }

        void ResolveDynamic(BindableProperty property, string key)
        {
            object value;
            if (!TryGetResource(key, out value))
                return;
            Slot s = GetSlot(property);
            bool fromStyle = s != null && s.DynamicFromStyle;
            if (fromStyle)
                SetValueFromStyle(property, value);
            else
                SetValueCore(property, value, true, false);
        }

        internal void ResolveDynamicResources(string onlyKey)
        {
            foreach (KeyValuePair<BindableProperty, Slot> kv in Slots)
            {
                string key = kv.Value.DynamicKey;
                if (key != null && (onlyKey == null || onlyKey == key))
                    ResolveDynamic(kv.Key, key);
            }
        }

        /// <summary>Called by ResourceDictionary when an entry is added, replaced or removed.</summary>
        internal static void OnResourceChanged(ResourceDictionary dictionary, string key)
        {
            List<Element> alive = new List<Element>();
            lock (s_dynamicHolders)
            {
                s_dynamicHolders.RemoveAll(w =>
                {
                    Element e;
                    if (!w.TryGetTarget(out e))
                        return true;
                    alive.Add(e);
                    return false;
                });
            }
            foreach (Element e in alive)
                e.ResolveDynamicResources(key);
            if (key != null && key.Contains("."))
            {
                Application app = Application.Current;
                if (app != null && dictionary != null && ReferenceEquals(dictionary, app.OwnResources))
                    app.RefreshResourcesInSubtree();
            }
        }

        /// <summary>Re-resolves dynamic resources and implicit styles of this element and everything below it.</summary>
        internal void RefreshResourcesInSubtree()
        {
            Stack<Element> todo = new Stack<Element>();
            HashSet<Element> seen = new HashSet<Element>();
            todo.Push(this);
            while (todo.Count > 0)
            {
                Element e = todo.Pop();
                if (!seen.Add(e))
                    continue;
                e.ResolveDynamicResources(null);
                (e as NavigableElement)?.UpdateStyle();
                foreach (Element c in e.LogicalChildren)
                    if (c != null)
                        todo.Push(c);
            }
        }

        // Sets the Parent of a child taken into this element (and clears it for a child leaving).
        internal void Adopt(Element child)
        {
            if (child != null)
                child.Parent = this;
        }

        internal void Release(Element child)
        {
            if (child != null && ReferenceEquals(child.Parent, this))
                child.Parent = null;
        }
    }
}
