/*
 * Turns rapid keystrokes from a keyboard-emulating barcode scanner into whole codes. Adding or
 * removing a Changed handler hooks KeyDown to KeyboardEvent.KeyDown on first use. KeyDown then
 * gathers characters from one sending page into a static buffer while keys arrive within 100 ms of
 * each other. On Enter it raises Changed with the uppercased code. All scan state is static and
 * shared by every page.
 */
using System;
using Xamarin.Forms;
using Titan;

public class BarcodeHID
{
    public static event EventHandler<BarcodeHIDArgs> Changed
    {
        add
        {
            // Runs before the handler is stored, so the keyboard hook exists before any code can
            // be raised; the inited flag keeps it from subscribing twice.
            Initialize();
            lock (ChangedFieldLock)
                ChangedField += value;
        }
        remove
        {
            Initialize();
            lock (ChangedFieldLock)
                ChangedField -= value;
        }
    }
    static event EventHandler<BarcodeHIDArgs> ChangedField;

    static bool debug = true;

    static bool inited = false;
    static object ChangedFieldLock = new object();

    public BarcodeHID()
    {
    }

    static void Initialize()
    {
        if (!inited)
        {
            inited = true;
            KeyboardEvent.KeyDown += KeyDown;
        }
    }

    /// <summary>
    /// timer holds the previous key's time, timeOfPress the gap in milliseconds that ends a burst,
    /// and actived the page owning the current burst.
    /// </summary>
    private static class Values
    {
        public static DateTime timer = DateTime.Now;
        public static double timeOfPress = 100;
        public static string buffer = string.Empty;
        public static string bufferOriginal = string.Empty;
        public static ContentPage actived = null;
        public static int minLength = 6;
        public static int maxLength = 99;
    }

    public class BarcodeHIDArgs : System.EventArgs
    {
        public string Code { get; set; }
        public bool Processed { get; set; }
    }

    private static void KeyDown(object sender, KeyboardEvent.KeyboardEventArgs e)
    {
        try
        {
            double dCurrentTimer = (DateTime.Now - Values.timer).TotalMilliseconds;
            // A longer gap starts a new burst, so partial input and its owner are dropped; keys
            // arriving more than 100 ms apart never build up a code.
            if (dCurrentTimer > Values.timeOfPress)
            {
                Values.buffer = string.Empty;
                Values.bufferOriginal = string.Empty;
                Values.actived = null;
            }

            // The first key of a burst claims it for its sender; a sender that isn't a ContentPage
            // leaves actived null, which then matches the next such sender.
            if (Values.actived == null)
                Values.actived = sender as ContentPage;

            DebugChange("CharCode: " + ((int)e.KeyChar).ToString() + ", Char: " + KeyGetChar(e) + ", Delay: " + Math.Round(dCurrentTimer, 2));
            if (Values.actived == sender as ContentPage)
            {
                if (!KeyIsEnter(e))
                    Values.buffer += KeyGetChar(e);

                // Example: "ab12cd" and Enter, 10 ms apart, gives Code "AB12CD". An Enter after
                // fewer than 6 or more than 99 characters raises nothing, and the buffer waits for
                // the next gap to clear it.
                if (KeyIsEnter(e) && Values.buffer.Length >= Values.minLength && Values.buffer.Length <= Values.maxLength)
                {
                    if (ChangedField != null)
                        ChangedField(sender, new BarcodeHIDArgs { Code = Values.buffer.ToUpper(), Processed = false });
                    Values.buffer = string.Empty;
                }
            }

            if (Values.actived == sender as ContentPage)
                Values.bufferOriginal += e.KeyChar.ToString();
            // Set for every key, even ignored ones from other senders, so their keys also keep the
            // burst alive.
            Values.timer = DateTime.Now;
        }
        catch (Exception ex) { WriteError(ex.ToString()); }
    }

    private static bool KeyIsEnter(KeyboardEvent.KeyboardEventArgs e)
    {
        return e.KeyChar == '\r' || e.KeyChar == '\n';
    }

    private static string KeyGetChar(KeyboardEvent.KeyboardEventArgs e)
    {
        // A zero KeyChar adds nothing to the buffer.
        string result = e.KeyChar > 0 ? e.KeyChar.ToString() : string.Empty;

        try
        {
            //HANDHELD - NUMPAD
            //é           0
            //+           1
            //ľ           2
            //š           3
            //č           4
            //ť           5
            //ž           6
            //ý           7
            //á           8
            //í           9
            switch (e.KeyChar.ToString())
            {
                case "é": result = "0"; break;
                case "+": result = "1"; break;
                case "ľ": result = "2"; break;
                case "š": result = "3"; break;
                case "č": result = "4"; break;
                case "ť": result = "5"; break;
                case "ž": result = "6"; break;
                case "ý": result = "7"; break;
                case "á": result = "8"; break;
                case "í": result = "9"; break;
            }
        }
        catch (Exception ex) { WriteError(ex.ToString()); }

        return result;
    }

    public static event EventHandler<string> DebugChanged;
    static void DebugChange(string msg)
    {
        if (debug)
        {
            // Sender is null; the message holds the key code, the mapped character and the delay
            // since the previous key.
            if (DebugChanged != null)
                DebugChanged(null, msg);
        }
    }

    private static void WriteError(string msg)
    {
    }
}
