/*
 * Implements the shared IDependencyCrossPlatform interface on Android. The assembly attribute
 * registers the class with Xamarin.Forms DependencyService, so shared code such as PageInfo
 * reaches it through DependencyService.Get. File picking, permissions, last activity and screen
 * orientation go to the static MainActivity.Instance. Version and display density are read from
 * the application context. Both public ResizeImage overloads decode to a Bitmap and share one
 * private method that shrinks it and re-encodes it as JPEG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Titan.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(Titan.Droid.DependencyCrossPlatform))]

namespace Titan.Droid
{
    /// <summary>
    /// Android side of IDependencyCrossPlatform: forwards to MainActivity and the application context.
    /// </summary>
    public class DependencyCrossPlatform : IDependencyCrossPlatform
    {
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
            return ResizeImage(BitmapFactory.DecodeFile(sFileName), iMaxSize);
        }

        public byte[] ResizeImage(byte[] bFileBytes, int iMaxSize)
        {
            return ResizeImage(BitmapFactory.DecodeByteArray(bFileBytes, 0, bFileBytes.Length), iMaxSize);
        }

        /// <summary>
        /// Scales the longer side down to iMaxSize, keeping the aspect ratio, and compresses as JPEG.
        /// A file that is not a picture decodes to null and throws here: the callers then send it as it is.
        /// </summary>
        private static byte[] ResizeImage(Bitmap bitmap, int iMaxSize)
        {
            int iWidth = bitmap.Width;
            int iHeight = bitmap.Height;
            // Worked example: a 4000×3000 picture with iMaxSize 1024 has a longer side of 4000, so
            // the width becomes 4000*1024/4000 = 1024 and the height 3000*1024/4000 = 768. A
            // picture already within iMaxSize keeps its size.
            int iLonger = Math.Max(iWidth, iHeight);
            if (iLonger > iMaxSize)
            {
                // Math.Max keeps a thin side from reaching zero: 5000×2 at 1000 gives 2*1000/5000
                // = 0, which is raised to 1.
                iWidth = Math.Max(1, iWidth * iMaxSize / iLonger);
                iHeight = Math.Max(1, iHeight * iMaxSize / iLonger);
            }

            // The decoded bitmap is disposed here as well, so this method owns what the overloads
            // pass in. Even an unshrunk picture goes through CreateScaledBitmap and comes back
            // re-encoded as JPEG at quality 90.
            using (bitmap)
            using (Bitmap scaled = Bitmap.CreateScaledBitmap(bitmap, iWidth, iHeight, true))
            using (MemoryStream ms = new MemoryStream())
            {
                scaled.Compress(Bitmap.CompressFormat.Jpeg, 90, ms);
                return ms.ToArray();
            }
        }

        public int DisplayDPI()
        {
            return (int)Android.App.Application.Context.Resources.DisplayMetrics.DensityDpi;
        }

        public string AppVersion()
        {
            Context context = Android.App.Application.Context;
            // VersionName is the text version. AppVersionBuild below reads the integer
            // VersionCode, and PageInfo shows the two joined as name.code.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public int AppVersionBuild()
        {
            Context context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
        }

        public void LockScreenOrientation()
        {
            // Locked keeps the orientation the screen has now; Unspecified lets the system choose
            // again.
            MainActivity.Instance.RequestedOrientation = ScreenOrientation.Locked;
        }

        public void UnlockScreenOrientation()
        {
            MainActivity.Instance.RequestedOrientation = ScreenOrientation.Unspecified;
        }

        public void OpenMarket()
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse("market://details?id=" + MainActivity.Instance.PackageName));
            MainActivity.Instance.StartActivity(intent);
        }
    }
}
