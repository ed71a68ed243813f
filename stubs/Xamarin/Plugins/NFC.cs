// Stand-in for Plugin.NFC: a tag held to the phone reaches the listening activity as an intent (OnNewIntent) and is raised as OnMessageReceived.
using System;
using System.Text;
using Android.App;
using Android.Content;

namespace Plugin.NFC
{
    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public interface INFC
    {
        bool IsAvailable { get; }

        bool IsEnabled { get; }

        event NdefMessageReceivedEventHandler OnMessageReceived;

        void StartListening();
    }

    public interface ITagInfo
    {
        byte[] Identifier { get; }

        string SerialNumber { get; }

        NFCNdefRecord[] Records { get; set; }
    }

    public class NFCNdefRecord
    {
        public string Message { get; set; }
    }

    public static class CrossNFC
    {
        static NFCImplementation current;

        // As on Android, the plugin is usable only once an activity has called Init.
        public static INFC Current => current ?? throw new InvalidOperationException("CrossNFC.Init was not called");

        public static void Init(Activity activity)
        {
            (current ?? (current = new NFCImplementation())).Activity = activity;
        }

        public static void OnNewIntent(Intent intent)
        {
            ((NFCImplementation)Current).HandleNewIntent(intent);
        }
    }

    public class NFCImplementation : INFC
    {
        const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        const string ExtraId = "android.nfc.extra.ID";

        bool listening;

        internal Activity Activity;

        /// <summary>
        /// Always true here; Plugin.NFC checks the device's NFC adapter.
        /// </summary>
        public bool IsAvailable => true;

        public bool IsEnabled => true;

        public event NdefMessageReceivedEventHandler OnMessageReceived;

        // Foreground dispatch: tags go to the activity from now on.
        public void StartListening()
        {
            listening = true;
        }

        // Hook for the phone: a tag with this serial number (hex) is held to the phone. False when no activity listens for tags.
        public bool Simulate(string serial)
        {
            if (!listening || Activity == null)
            {
                return false;
            }
            Intent intent = new Intent(ActionTagDiscovered);
            intent.PutExtra(ExtraId, serial);
            Activity.PerformNewIntent(intent);
            return true;
        }

        internal void HandleNewIntent(Intent intent)
        {
            if (intent?.Action == ActionTagDiscovered)
            {
                OnMessageReceived?.Invoke(new TagInfo(intent.GetStringExtra(ExtraId)));
            }
        }

        sealed class TagInfo : ITagInfo
        {
            public TagInfo(string serial)
            {
                SerialNumber = serial;
                Identifier = Hex(serial) ?? Encoding.UTF8.GetBytes(serial);
            }

            static byte[] Hex(string s)
            {
                try
                {
                    return Convert.FromHexString(s);
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            public byte[] Identifier { get; }

            public string SerialNumber { get; }

            /// <summary>
            /// Always empty here; Plugin.NFC fills it with the tag's NDEF records.
            /// </summary>
            public NFCNdefRecord[] Records { get; set; } = new NFCNdefRecord[0];
        }
    }
}
