// Stand-in for Xamarin.Forms.Xaml: Extensions.LoadFromXaml, which InitializeComponent calls to build a page from its
// XAML, found among the calling assembly's embedded resources by x:Class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        // x:Class -> XAML root element, per assembly; each resource is read once.
        static readonly Dictionary<Assembly, Dictionary<string, XElement>> s_xamlByClass = new Dictionary<Assembly, Dictionary<string, XElement>>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.LoadRoot(view, callingType.Assembly, FindXaml(callingType));
            return view;
        }

        /// <summary>
        /// Xamarin.Forms finds the resource through the assembly's XamlResourceId attributes. This
        /// stub instead parses each .xaml resource once per assembly and matches it by x:Class.
        /// </summary>
        static XElement FindXaml(Type callingType)
        {
            Assembly assembly = callingType.Assembly;
            Dictionary<string, XElement> map;
            lock (s_xamlByClass)
            {
                if (!s_xamlByClass.TryGetValue(assembly, out map))
                {
                    map = new Dictionary<string, XElement>();
                    List<string> names = new List<string>(assembly.GetManifestResourceNames());
                    names.Sort(StringComparer.Ordinal);
                    foreach (string name in names)
                    {
                        if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                            continue;
                        XElement root;
                        using (Stream stream = assembly.GetManifestResourceStream(name))
                            root = XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
                        string cls = ((string)root.Attribute(XamlLoader.X + "Class"))?.Trim();
                        if (cls == null || map.ContainsKey(cls))
                            continue;
                        root.AddAnnotation(name);
                        map.Add(cls, root);
                    }
                    s_xamlByClass.Add(assembly, map);
                }
            }
            XElement xaml;
            if (!map.TryGetValue(callingType.FullName, out xaml))
                throw new InvalidOperationException("No embedded XAML with x:Class=\"" + callingType.FullName + "\" in " + assembly.GetName().Name);
            return xaml;
        }
    }
}
