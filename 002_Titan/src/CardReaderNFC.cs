/*
 * Relays NFC tag reads as a Changed event. Callers pass a read tag to OnChanged. It reports the
 * tag as coming from the page on top of the main page's navigation stack, with the first record's
 * message as Code and the uppercased serial number.
 */
using System;
using Plugin.NFC;
using Xamarin.Forms;

public class CardReaderNFC
{
    public class CardReaderNFCArgs : System.EventArgs
    {
        public string Code { get; set; }
        public string SerialNumber { get; set; }
        public bool Processed { get; set; }
    }

    public CardReaderNFC()
    {
    }

    static object Sender
    {
        get
        {
            Page result = (Application.Current.MainPage);
            // With an empty stack the main page itself is the sender.
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var max = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                result = Application.Current.MainPage.Navigation.NavigationStack[max];
            }
            return result;
        }
    }

    public static event EventHandler<CardReaderNFCArgs> Changed;

    public static void OnChanged(ITagInfo tagInfo)
    {
        // A tag without records, or whose first record message is null, gives an empty Code.
        if (Changed != null)
            Changed(Sender, new CardReaderNFCArgs() { Code = tagInfo.Records == null || tagInfo.Records.Length == 0 ? string.Empty : tagInfo.Records[0].Message ?? string.Empty, SerialNumber = tagInfo.SerialNumber.ToUpper(), Processed = false });
    }
}
