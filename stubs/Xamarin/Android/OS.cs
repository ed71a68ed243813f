// Stand-in for Xamarin.Android: Android.OS (Bundle, Build.VERSION, Environment folders under the app's data folder, Looper).
using System.IO;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        LollipopMr1 = 22,
        Q = 29,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            // The stand-in device runs Android 11; the phone may set another level.
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }

    public class Environment
    {
        public static string DirectoryDownloads = "Download";

        // The app's data folder: TITAN_HOME, else the user's local application data folder.
        internal static string AppHome
        {
            get
            {
                string home = System.Environment.GetEnvironmentVariable("TITAN_HOME");
                if (string.IsNullOrEmpty(home))
                {
                    home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                }
                Directory.CreateDirectory(home);
                return home;
            }
        }

        // A created folder under the app's data folder ("external" = the app's own files on the SD card, "public" = shared ones).
        internal static string Folder(params string[] parts)
        {
            string path = Path.Combine(AppHome, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Folder("public", type ?? ""));
        }
    }

    public sealed class Looper
    {
        Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();

        public Java.Lang.Thread Thread { get; private set; }

        // Called on the thread that runs the main loop (Xamarin.Forms.Forms.Init).
        public static void PrepareMainLooper()
        {
            MainLooper.Thread = Java.Lang.Thread.CurrentThread();
        }
    }
}
