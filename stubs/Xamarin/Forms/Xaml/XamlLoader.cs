// Stand-in for Xamarin.Forms.Xaml: the XAML reader behind LoadFromXaml (elements, attributes with type conversion,
// property elements, content properties, attached properties, x:Name, events, markup extensions, templates, styles).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    internal sealed class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";

        // A {DynamicResource key} met while reading an attribute.
        sealed class DynamicReference
        {
            public string Key;
        }

        readonly object _root;             // the x:Class instance: owner of the event handlers
        readonly Assembly _local;          // the calling assembly (clr-namespace without assembly=)
        readonly string _file;
        readonly List<object> _parents;    // objects being built, outermost first: where StaticResource looks
        readonly NameScope _scope;

        XamlLoader(object root, Assembly local, string file, List<object> parents, NameScope scope)
        {
            _root = root;
            _local = local;
            _file = file;
            _parents = parents;
            _scope = scope;
        }

        public static void LoadRoot(object view, Assembly local, XElement xaml)
        {
            NameScope scope = new NameScope();
            NameScope.SetNameScope(view, scope);
            new XamlLoader(view, local, xaml.Annotation<string>(), new List<object>(), scope).Fill(view, xaml);
        }

        // Creates the object an element stands for, with its attributes and content.
        object Build(XElement e)
        {
            Type type = ResolveType(e.Name, e);
            if (type == typeof(DataTemplate))
                return BuildTemplate(e);
            string text = TextOf(e);
            XElement arguments = e.Element(X + "Arguments");
            object obj;
            if (arguments != null)
                obj = Construct(type, arguments.Elements().Select(Build).ToArray(), e);
            else if (type == typeof(Style))
                obj = new Style(ResolveTypeName((string)e.Attribute("TargetType"), e));
            else if (text != null && ContentPropertyOf(type) == null)
                return Convert(text, type, null, e);
            else
                obj = Activator.CreateInstance(type);
            Fill(obj, e);
            return obj;
        }

        // Applies the element's attributes and children to obj (the root instance or a new object).
        void Fill(object obj, XElement e)
        {
            _parents.Add(obj);
            try
            {
                string name = (string)e.Attribute(X + "Name");
                if (name != null)
                {
                    _scope.RegisterName(name, obj);
                    Element element = obj as Element;
                    if (element != null && element.StyleId == null)
                        element.StyleId = name;
                }
                // A Setter's Value is converted to the type of its Property, so Property goes first.
                foreach (XAttribute a in e.Attributes().OrderBy(a => obj is Setter && a.Name.LocalName == "Value" ? 1 : 0))
                {
                    if (a.IsNamespaceDeclaration || a.Name.NamespaceName != "" || (obj is Style && a.Name.LocalName == "TargetType"))
                        continue;
                    SetAttribute(obj, a.Name.LocalName, a.Value, e);
                }
                foreach (XElement child in e.Elements())
                {
                    if (child.Name == X + "Arguments")
                        continue;
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot > 0)
                    {
                        Type owner = ResolveType(child.Name.Namespace + child.Name.LocalName.Substring(0, dot), child);
                        string property = child.Name.LocalName.Substring(dot + 1);
                        foreach (XElement value in child.Elements())
                            Assign(obj, owner, property, Build(value), value);
                    }
                    else
                        AddContent(obj, Build(child), child);
                }
                string text = TextOf(e);
                if (text != null)
                    SetAttribute(obj, ContentPropertyOf(obj.GetType()), text, e);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                Exception cause = (ex as TargetInvocationException)?.InnerException ?? ex;
                throw cause as XamlParseException ?? new XamlParseException(Where(e) + cause.GetType().Name + ": " + cause.Message, cause);
            }
            finally
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
        }

        // A DataTemplate re-reads its content each time CreateContent is called, with the resources seen here.
        object BuildTemplate(XElement e)
        {
            XElement content = e.Elements().Single();
            List<object> parents = new List<object>(_parents);
            return new DataTemplate(() =>
            {
                NameScope scope = new NameScope();
                object made = new XamlLoader(_root, _local, _file, new List<object>(parents), scope).Build(content);
                NameScope.SetNameScope(made, scope);
                return made;
            });
        }

        void AddContent(object obj, object value, XElement xml)
        {
            ResourceDictionary dictionary = obj as ResourceDictionary;
            if (dictionary != null)
            {
                string key = (string)xml.Attribute(X + "Key");
                if (key != null)
                    dictionary[key] = value;
                else if (value is Style)
                    dictionary.Add((Style)value);
                else
                    throw new XamlParseException(Where(xml) + "a resource needs x:Key");
                return;
            }
            string property = ContentPropertyOf(obj.GetType());
            if (property == null)
                throw new XamlParseException(Where(xml) + obj.GetType().Name + " has no content property");
            Assign(obj, obj.GetType(), property, value, xml);
        }

        // Sets a member from an attribute: an event, a markup extension or a literal converted to the member's type.
        void SetAttribute(object obj, string name, string text, XElement e)
        {
            Type owner = obj.GetType();
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                owner = ResolveTypeName(name.Substring(0, dot), e);
                name = name.Substring(dot + 1);
            }
            else
            {
                EventInfo ev = owner.GetEvent(name);
                if (ev != null)
                {
                    ev.AddEventHandler(obj, Handler(ev.EventHandlerType, text));
                    return;
                }
            }
            object value = text;
            if (text.StartsWith("{}", StringComparison.Ordinal))
                value = text.Substring(2);
            else if (text.StartsWith("{", StringComparison.Ordinal))
                value = Markup(text, e);

            Setter setter = obj as Setter;
            if (setter != null && name == "Property")
            {
                setter.Property = FindProperty(StyleTarget(), text) ?? throw new XamlParseException(Where(e) + "no bindable property " + text + " on " + StyleTarget().Name);
                return;
            }
            if (setter != null && name == "Value")
            {
                DynamicReference dynamicValue = value as DynamicReference;
                setter.Value = dynamicValue != null ? new DynamicResource(dynamicValue.Key)
                    : value is string ? Convert((string)value, setter.Property.ReturnType, StyleTarget(), e) : value;
                return;
            }

            BindableProperty property = FindProperty(owner, name);
            if (value is BindingBase || value is DynamicReference)
            {
                if (property == null)
                    throw new XamlParseException(Where(e) + "no bindable property " + name + " on " + owner.Name);
                if (value is BindingBase)
                    ((BindableObject)obj).SetBinding(property, (BindingBase)value);
                else
                    ((Element)obj).SetDynamicResource(property, ((DynamicReference)value).Key);
                return;
            }
            PropertyInfo clr = property == null ? ClrProperty(obj, owner, name) : null;
            if (property == null && clr == null)
                throw new XamlParseException(Where(e) + "no property " + name + " on " + owner.Name);
            if (value is string)
                value = Convert((string)value, property != null ? property.ReturnType : clr.PropertyType, obj.GetType(), e);
            if (property != null)
                ((BindableObject)obj).SetValue(property, value);
            else
                clr.SetValue(obj, value);
        }

        // Sets a property from an element value, or adds the value to the collection the property holds.
        void Assign(object obj, Type owner, string name, object value, XElement xml)
        {
            BindableProperty property = FindProperty(owner, name);
            PropertyInfo clr = ClrProperty(obj, owner, name);
            Type type = property != null ? property.ReturnType : clr?.PropertyType;
            if (type == null)
                throw new XamlParseException(Where(xml) + "no property " + name + " on " + owner.Name);
            if (value == null || type.IsInstanceOfType(value))
            {
                if (property != null)
                {
                    ((BindableObject)obj).SetValue(property, value);
                    return;
                }
                if (clr.CanWrite && clr.GetSetMethod() != null)
                {
                    clr.SetValue(obj, value);
                    return;
                }
            }
            object collection = clr != null ? clr.GetValue(obj) : ((BindableObject)obj).GetValue(property);
            MethodInfo add = collection?.GetType().GetMethods().Concat(collection.GetType().GetInterfaces().SelectMany(i => i.GetMethods()))
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add == null)
                throw new XamlParseException(Where(xml) + "cannot put " + value.GetType().Name + " into " + owner.Name + "." + name);
            add.Invoke(collection, new[] { value });
        }

        // {Binding ...}, {StaticResource key}, {DynamicResource key}, {x:Null}.
        object Markup(string text, XElement e)
        {
            string body = text.Trim();
            if (!body.EndsWith("}", StringComparison.Ordinal))
                throw new XamlParseException(Where(e) + "bad markup extension " + text);
            body = body.Substring(1, body.Length - 2).Trim();
            int end = 0;
            while (end < body.Length && body[end] != ' ' && body[end] != ',')
                end++;
            string extension = body.Substring(0, end);
            string positional = null;
            List<KeyValuePair<string, string>> named = new List<KeyValuePair<string, string>>();
            foreach (string part in SplitArguments(body.Substring(end)))
            {
                int eq = TopLevelIndex(part, '=');
                if (eq < 0)
                    positional = Unquote(part);
                else
                    named.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), Unquote(part.Substring(eq + 1))));
            }
            switch (extension)
            {
                case "Binding":
                    Binding binding = new Binding(positional ?? Binding.SelfPath);
                    foreach (KeyValuePair<string, string> arg in named)
                    {
                        PropertyInfo p = typeof(Binding).GetProperty(arg.Key) ?? throw new XamlParseException(Where(e) + "Binding has no " + arg.Key);
                        bool nested = arg.Value.StartsWith("{", StringComparison.Ordinal) && arg.Key != "StringFormat";
                        p.SetValue(binding, nested ? Markup(arg.Value, e) : Convert(arg.Value, p.PropertyType, null, e));
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(positional ?? named.Single(a => a.Key == "Key").Value, e);
                case "DynamicResource":
                    return new DynamicReference { Key = positional ?? named.Single(a => a.Key == "Key").Value };
                case "x:Null":
                    return null;
            }
            // Only Binding, StaticResource, DynamicResource and x:Null are read here.
            // Xamarin.Forms also handles x:Static, x:Type, x:Reference, TemplateBinding and
            // others, which this stub rejects with a XamlParseException.
            throw new XamlParseException(Where(e) + "markup extension " + extension + " is not supported");
        }

        static List<string> SplitArguments(string text)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ',';
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '{')
                    depth++;
                else if (!quoted && c == '}')
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    string part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                        parts.Add(part);
                    start = i + 1;
                }
            }
            return parts;
        }

        static int TopLevelIndex(string text, char wanted)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '{')
                    depth++;
                else if (!quoted && c == '}')
                    depth--;
                else if (!quoted && depth == 0 && c == wanted)
                    return i;
            }
            return -1;
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'' ? text.Substring(1, text.Length - 2) : text;
        }

        // StaticResource: the objects being built (innermost first), then the application's resources.
        object FindResource(string key, XElement e)
        {
            object value;
            for (int i = _parents.Count - 1; i >= 0; i--)
            {
                ResourceDictionary dictionary = _parents[i] as ResourceDictionary ?? (_parents[i] as Element)?.OwnResources;
                if (dictionary != null && dictionary.TryGetValue(key, out value))
                    return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new XamlParseException(Where(e) + "StaticResource not found for key " + key);
        }

        Type StyleTarget()
        {
            Style style = _parents.OfType<Style>().LastOrDefault();
            if (style == null)
                throw new XamlParseException(_file + ": a Setter outside a Style");
            return style.TargetType;
        }

        Delegate Handler(Type delegateType, string methodName)
        {
            for (Type t = _root.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName)
                        continue;
                    Delegate handler = Delegate.CreateDelegate(delegateType, _root, m, false);
                    if (handler != null)
                        return handler;
                }
            }
            throw new XamlParseException(_file + ": no method " + methodName + " on " + _root.GetType().Name + " fits " + delegateType.Name);
        }

        object Construct(Type type, object[] arguments, XElement e)
        {
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] ps = ctor.GetParameters();
                if (ps.Length == arguments.Length && ps.Select((p, i) => arguments[i] == null || p.ParameterType.IsInstanceOfType(arguments[i])).All(ok => ok))
                    return ctor.Invoke(arguments);
            }
            throw new XamlParseException(Where(e) + "no constructor of " + type.Name + " takes these x:Arguments");
        }

        static BindableProperty FindProperty(Type owner, string name)
        {
            FieldInfo field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as BindableProperty;
        }

        static PropertyInfo ClrProperty(object obj, Type owner, string name)
        {
            if (!owner.IsInstanceOfType(obj))
                return null;
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name);
        }

        static string ContentPropertyOf(Type type)
        {
            return type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
        }

        static string TextOf(XElement e)
        {
            string text = string.Concat(e.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            return text.Length == 0 ? null : text;
        }

        // A literal converted to the member's type (numbers and dates in the invariant culture).
        object Convert(string text, Type type, Type elementType, XElement e)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace('|', ','), true);
            if (type == typeof(Type))
                return ResolveTypeName(text, e);
            NamedSize named;
            double number;
            // Any double member accepts a NamedSize name such as Large here, while Xamarin.Forms
            // takes named sizes only where a font size converter is declared.
            if (type == typeof(double) && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                && Enum.TryParse(text.Trim(), out named))
                return Device.GetNamedSize(named, elementType);
            try
            {
                // Unlike Xamarin.Forms, this stub does not consult the TypeConverter declared on a
                // type or property. It tries these in order: a static Parse(string,
                // IFormatProvider), then Parse(string), then a static field or property named by
                // the text, then an implicit conversion from string.
                MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), typeof(IFormatProvider) }, null);
                if (parse != null && parse.ReturnType == type)
                    return parse.Invoke(null, new object[] { text.Trim(), CultureInfo.InvariantCulture });
                parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (parse != null && type.IsAssignableFrom(parse.ReturnType))
                    return parse.Invoke(null, new object[] { text.Trim() });
                MemberInfo member = type.GetMember(text.Trim(), BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
                if (member is FieldInfo && type.IsAssignableFrom(((FieldInfo)member).FieldType))
                    return ((FieldInfo)member).GetValue(null);
                if (member is PropertyInfo && type.IsAssignableFrom(((PropertyInfo)member).PropertyType))
                    return ((PropertyInfo)member).GetValue(null);
                MethodInfo implicitFromString = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(string));
                if (implicitFromString != null)
                    return implicitFromString.Invoke(null, new object[] { text });
            }
            catch (TargetInvocationException ex)
            {
                throw new XamlParseException(Where(e) + "cannot convert \"" + text + "\" to " + type.Name + ": " + ex.InnerException?.Message, ex);
            }
            throw new XamlParseException(Where(e) + "no conversion from \"" + text + "\" to " + type.Name);
        }

        Type ResolveTypeName(string name, XElement e)
        {
            int colon = name.IndexOf(':');
            XNamespace ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name.Substring(0, colon));
            return ResolveType(ns + name.Substring(colon + 1).Trim(), e);
        }

        // Default xmlns: the Forms stand-ins; x: the System primitives (x:String...); clr-namespace: the loaded assemblies.
        Type ResolveType(XName name, XElement e)
        {
            string ns = name.NamespaceName;
            Type type = null;
            if (ns == FormsNamespace)
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
            else if (ns == X.NamespaceName)
                type = typeof(string).Assembly.GetType("System." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string full = ns.Substring("clr-namespace:".Length).Split(';')[0].Trim() + "." + name.LocalName;
                type = _local.GetType(full) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
            }
            if (type == null)
                throw new XamlParseException(Where(e) + "unknown type " + name);
            return type;
        }

        string Where(XElement e)
        {
            IXmlLineInfo line = e;
            return _file + (line.HasLineInfo() ? "(" + line.LineNumber + "," + line.LinePosition + ")" : "") + ": ";
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
