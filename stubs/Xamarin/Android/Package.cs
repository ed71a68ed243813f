// Stand-in for Xamarin.Android: Android.Content.PM.PackageManager (the app's own package, read from the AndroidManifest.xml its assembly embeds).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
    }

    public class PackageManager
    {
        internal PackageManager()
        {
        }

        // The phone has only the app installed.
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = AppManifest.VersionName, VersionCode = AppManifest.VersionCode };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }

        [Obsolete("deprecated")]
        public int VersionCode { get; set; }
    }

    // <manifest package android:versionCode android:versionName> of the loaded assembly that embeds AndroidManifest.xml (the app's head).
    internal static class AppManifest
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Lazy<XElement> root = new Lazy<XElement>(Load);

        internal static string Package => (string)root.Value.Attribute("package");

        internal static string VersionName => (string)root.Value.Attribute(android + "versionName");

        internal static int VersionCode => (int)root.Value.Attribute(android + "versionCode");

        static XElement Load()
        {
            Assembly app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"))
                ?? throw new InvalidOperationException("No loaded assembly embeds AndroidManifest.xml");
            using (Stream stream = app.GetManifestResourceStream("AndroidManifest.xml"))
            {
                return XDocument.Load(stream).Root;
            }
        }
    }
}
