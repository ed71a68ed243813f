// Stand-in for Xamarin.Essentials: DeviceInfo (a Zebra TC21 on Android 11), MainThread, Platform, FileSystem, exception types.
using System;
using System.IO;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    /// <summary>
    /// These are fixed values in this stub. Xamarin.Essentials reads them from the device it runs
    /// on.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => "Zebra Technologies";

        public static string Model => "TC21";

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => new Version(11, 0);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class MainThread
    {
        public static bool IsMainThread => MainLoop.IsMainThread;
    }

    public static class Platform
    {
        // None of the Essentials members used here needs the activity.
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }

        // Essentials has no permission request of its own pending: permissions are granted.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => global::Android.OS.Environment.AppHome;

        public static string CacheDirectory => global::Android.OS.Environment.Folder("cache");
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
