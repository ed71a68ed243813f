using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using Titan.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(Titan.Droid.DependencyCrossPlatform))]
[assembly: Xamarin.Forms.Dependency(typeof(Titan.KeyboardEvent))]

namespace Titan.Droid
{
    /// <summary>
    /// Android side of IDependencyCrossPlatform: forwards to MainActivity, reads the app's manifest.
    /// </summary>
    public class DependencyCrossPlatform : IDependencyCrossPlatform
    {
        private static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";

        public void MediaPickFiles(MediaPickFilesType type, Action<List<string>> callback)
        {
            MainActivity.Instance.MediaPickFiles(type, callback);
        }

        public void RequestPermissionsCustom(string[] PermissionsList, Action fnCallback = null)
        {
            MainActivity.Instance.RequestPermissionsCustom(PermissionsList, fnCallback);
        }

        public DateTime LastActivity()
        {
            return MainActivity.Instance.dLastActivity;
        }

        public byte[] ResizeImage(string sFileName, int iMaxSize)
        {
            return ResizeImage(File.ReadAllBytes(sFileName), iMaxSize);
        }

        /// <summary>
        /// Scales the longer side down to iMaxSize, keeping the aspect ratio, and compresses as JPEG.
        /// </summary>
        public byte[] ResizeImage(byte[] bFileBytes, int iMaxSize)
        {
            using (Image image = Image.Load(bFileBytes))
            using (MemoryStream ms = new MemoryStream())
            {
                if (image.Width > iMaxSize || image.Height > iMaxSize)
                {
                    image.Mutate(x => x.Resize(new ResizeOptions { Mode = ResizeMode.Max, Size = new Size(iMaxSize, iMaxSize) }));
                }
                image.SaveAsJpeg(ms);
                return ms.ToArray();
            }
        }

        public int DisplayDPI()
        {
            // The stand-in phone's text screen has Android's baseline density (mdpi).
            return 160;
        }

        public string AppVersion()
        {
            return ManifestValue(AndroidNamespace + "versionName");
        }

        public int AppVersionBuild()
        {
            return int.Parse(ManifestValue(AndroidNamespace + "versionCode"));
        }

        public void LockScreenOrientation()
        {
            MainActivity.Instance.RequestedOrientation = ScreenOrientation.Locked;
        }

        public void UnlockScreenOrientation()
        {
            MainActivity.Instance.RequestedOrientation = ScreenOrientation.Unspecified;
        }

        public void OpenMarket()
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse("market://details?id=" + ManifestValue("package")));
            MainActivity.Instance.StartActivity(intent);
        }

        private static string ManifestValue(XName name)
        {
            using (Stream stream = typeof(DependencyCrossPlatform).Assembly.GetManifestResourceStream("AndroidManifest.xml"))
            {
                return XDocument.Load(stream).Root.Attribute(name).Value;
            }
        }
    }
}
