/*
 * Receives scan broadcasts on matching handheld scanners and hands each scan to a callback on the
 * UI thread. Start stores the callback, the activity and the intent action from app settings in
 * the static ZebraConfig, then registers the receiver for that action. OnReceive packs the source,
 * data and label type extras into a ZebraCode.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace Zebra
{
    [BroadcastReceiver(Enabled = true)]
    public class ZebraReceiver : BroadcastReceiver
    {
        /// <summary>
        /// True when the manufacturer string contains either of two names; the match is
        /// case-sensitive.
        /// </summary>
        public static bool IsZebraDevice
        {
            get
            {
                return DeviceInfo.Manufacturer.Contains("Zebra Technologies") || DeviceInfo.Manufacturer.Contains("Motorola Solutions");
            }
        }

        public void Start(Action<ZebraCode> callback, FormsAppCompatActivity activity)
        {
            // Nothing is registered unless the device matches and both arguments are set.
            if (IsZebraDevice && callback != null && activity != null)
            {
                ZebraConfig.callback = callback;
                ZebraConfig.activity = activity;                
                // The settings value replaces the default action before registering, and OnReceive
                // compares against this same field.
                ZebraConfig.activity_intent_filter_action = Titan.Storage.Settings.Instance.ZebraIntentAction;
                ZebraConfig.activity.RegisterReceiver(this, new IntentFilter(ZebraConfig.activity_intent_filter_action));
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals(ZebraConfig.activity_intent_filter_action))
            {
                ZebraConfig.activity.RunOnUiThread(delegate
                {
                    ZebraConfig.callback(new ZebraCode()
                    {
                        source = intent.GetStringExtra(ZebraConfig.datawedge_intent_key_source),
                        data = intent.GetStringExtra(ZebraConfig.datawedge_intent_key_data),
                        type = intent.GetStringExtra(ZebraConfig.datawedge_intent_key_label_type)
                    });
                });
            }
        }

        /// <summary>
        /// Static, so only the callback and activity from the latest Start are used.
        /// </summary>
        public static class ZebraConfig
        {
            public static string activity_intent_filter_action = "sk.eldalin.TITAN";
            public static string datawedge_intent_key_source = "com.symbol.datawedge.source";
            public static string datawedge_intent_key_label_type = "com.symbol.datawedge.label_type";
            public static string datawedge_intent_key_data = "com.symbol.datawedge.data_string";
            public static Action<ZebraCode> callback = null;
            public static FormsAppCompatActivity activity = null;
        }

        /// <summary>
        /// A field becomes null when the intent lacks that extra, since GetStringExtra replaces the
        /// empty defaults.
        /// </summary>
        public class ZebraCode
        {
            public string source = string.Empty;
            public string data = string.Empty;
            public string type = string.Empty;
        }
    }
}
