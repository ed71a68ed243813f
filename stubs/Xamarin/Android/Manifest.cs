// Stand-in for Xamarin.Android: Android.Manifest permission names, Android.Runtime attributes, Android.Content.PM enums.
using System;

namespace Android
{
    public sealed class Manifest
    {
        /// <summary>
        /// Only these seven of Android's permission names exist in this stub.
        /// </summary>
        public sealed class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string Nfc = "android.permission.NFC";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // Library resource ids need no renumbering here: the app's Resource constants are final.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    /// <summary>
    /// Only two of Android's configuration-change flags are defined here.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Locked = 14,
    }
}
