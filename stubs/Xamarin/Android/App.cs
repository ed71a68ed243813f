// Stand-in for Xamarin.Android: Android.App (Activity lifecycle as the stand-in phone drives it, activity results, permissions, application context).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Internals;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : ContextWrapper
    {
        // The running activity stands for the application's context.
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        // Every activity started (StartActivity: request code -1), for the phone to answer.
        public static List<(Intent intent, int requestCode)> Started = new List<(Intent intent, int requestCode)>();

        bool resumed;
        bool stopped;
        bool destroyed;

        public virtual Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        // The text phone does not rotate; the request is kept and shown.
        ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

        public virtual ScreenOrientation RequestedOrientation
        {
            get => requestedOrientation;
            set
            {
                requestedOrientation = value;
                PhoneLog.Write("orientation " + value);
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnUserInteraction()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        // Back is tracked on key down and acts on key up, as on Android.
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            return keyCode == Keycode.Back;
        }

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            PhoneLog.Write("app finished");
            // The activity is destroyed at once, before Finish returns, and OnPause and OnStop run
            // first only if it was resumed. On Android, Finish only asks the system to close the
            // activity, and the pause, stop and destroy callbacks come later from the main loop.
            PerformDestroy();
        }

        // Android grants everything here; the answer comes later on the main thread.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(p => Permission.Granted).ToArray();
            MainLoop.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void StartActivity(Intent intent)
        {
            Start(intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Start(intent, requestCode);
        }

        /// <summary>
        /// No activity is launched and nothing is resolved from the intent: the intent is only
        /// recorded and logged. On Android, StartActivity brings up the matching activity, and it
        /// throws when none is found.
        /// </summary>
        void Start(Intent intent, int requestCode)
        {
            Started.Add((intent, requestCode));
            PhoneLog.Write(("start " + intent.Action + " " + intent.Data).TrimEnd());
        }

        // Runs at once on the main thread, else is posted to it.
        public void RunOnUiThread(Action action)
        {
            if (MainLoop.IsMainThread)
            {
                action();
            }
            else
            {
                MainLoop.Post(action);
            }
        }

        // ---- what the stand-in phone (Android) calls ----

        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.Context = this;
            OnCreate(savedInstanceState);
            OnStart();
        }

        public void PerformResume()
        {
            if (resumed || destroyed)
            {
                return;
            }
            if (stopped)
            {
                stopped = false;
                OnRestart();
                OnStart();
            }
            resumed = true;
            OnResume();
        }

        // The activity leaves the screen (onPause, then onStop).
        public void PerformPause()
        {
            if (!resumed)
            {
                return;
            }
            resumed = false;
            OnPause();
            stopped = true;
            OnStop();
        }

        public void PerformDestroy()
        {
            if (destroyed)
            {
                return;
            }
            PerformPause();
            destroyed = true;
            OnDestroy();
            UnregisterReceivers();
        }

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        // A key event counts as user interaction before it reaches the activity.
        public bool PerformKeyDown(Keycode keyCode, KeyEvent e)
        {
            OnUserInteraction();
            return OnKeyDown(keyCode, e);
        }

        public bool PerformKeyUp(Keycode keyCode, KeyEvent e)
        {
            OnUserInteraction();
            return OnKeyUp(keyCode, e);
        }

        public void PerformUserInteraction()
        {
            OnUserInteraction();
        }

        public void PerformBackPressed()
        {
            OnBackPressed();
        }
    }
}
