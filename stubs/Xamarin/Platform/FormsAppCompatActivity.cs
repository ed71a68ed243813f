// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity (loads the Forms application, maps the Android lifecycle to
// Application.SendStart/SendSleep/SendResume and the back button to Forms navigation).
using System;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        Application application;
        bool startSent;

        protected FormsAppCompatActivity()
        {
        }

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Only stores the application and sets Application.Current in this stub, whereas the real
        /// activity also builds the Android views for the application's main page.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!startSent && application != null)
            {
                startSent = true;
                application.SendStart();
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            application?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (!Screen.Back())
            {
                Finish();
            }
        }
    }
}
