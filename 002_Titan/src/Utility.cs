/*
 * Shared helpers for the app: showing alerts on the main thread, hashing and truncating strings,
 * building number and date cultures, JSON serialization, error reporting and HTTP error alerts,
 * plus reading streams and images and finding the active page. KeyboardEvent is registered as the
 * DependencyService implementation of IKeyboardEventDependency, and it relays key presses to
 * static events with the top navigation page as sender. Most helpers catch their own exceptions
 * and return null, an empty string or the input unchanged. Logged failures go through WriteError,
 * which reports them in the background only when a user is logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Titan.Views;
using Titan.Dependency;

using Api.ServiceClient;
using ServiceException = Api.Class.ServiceException;
using Task = System.Threading.Tasks.Task;

[assembly: Xamarin.Forms.Dependency(typeof(Titan.KeyboardEvent))]
namespace Titan
{
    /// <summary>
    /// Calls to OnKeyDown and OnKeyUp on any instance raise the shared static events, so
    /// subscribers need no reference to the instance.
    /// </summary>
    public class KeyboardEvent : KeyboardEvent.IKeyboardEventDependency
    {
        public class KeyboardEventArgs : EventArgs
        {
            public char KeyChar { get; set; }
            public bool Handled { get; set; }
        }

        public interface IKeyboardEventDependency
        {

            void OnKeyUp(KeyboardEventArgs e);

            void OnKeyDown(KeyboardEventArgs e);
        }

        public static event EventHandler<KeyboardEventArgs> KeyDown;

        public static event EventHandler<KeyboardEventArgs> KeyUp;

        /// <summary>
        /// Returns the last page on the main page's navigation stack, or the main page itself when
        /// that stack is empty.
        /// </summary>
        private static Object Sender
        {
            get
            {
                Page CurrentPage = Xamarin.Forms.Application.Current.MainPage;
                if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                    CurrentPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1];
                return CurrentPage;
            }
        }

        public void OnKeyDown(KeyboardEventArgs e)
        {
            if (KeyboardEvent.KeyDown != null)
                KeyboardEvent.KeyDown(KeyboardEvent.Sender, e);
        }

        public void OnKeyUp(KeyboardEventArgs e)
        {
            if (KeyboardEvent.KeyUp != null)
                KeyboardEvent.KeyUp(KeyboardEvent.Sender, e);
        }
    }

    public static class Utility
    {
        /// <summary>
        /// Queues the alert on the main thread and does not wait for it to be closed.
        /// </summary>
        public static void DisplayAlert(string title, string message, string cancel)
        {
            try
            {
                ThreadHelper.RunOnMainThread(() => {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, cancel);
                });
            } catch (Exception exp) { WriteError(exp.ToString()); }
        }

        /// <summary>
        /// The callback gets true when the accept button is pressed and false for cancel. A null
        /// callback just shows the alert.
        /// </summary>
        public static void DisplayAlert(string title, string message, string accept, string cancel, Action<Boolean> callback)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () => {
                    Boolean Res = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
                    if (callback != null)
                    {
                        callback(Res);
                    }
                });
            } catch (Exception exp) { WriteError(exp.ToString()); }
        }

        /// <summary>
        /// The string is encoded as UTF-16 and each hash byte is appended as a decimal number with
        /// no padding or separator. For example, bytes 5 and 200 give "5200", so the length of the
        /// result varies. Any exception yields an empty string.
        /// </summary>
        public static string GetSHA256(string s)
        {
            string result = "";
            try
            {
                System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
                byte[] key = encoding.GetBytes(s);
                System.Security.Cryptography.SHA256Managed sha256 = new System.Security.Cryptography.SHA256Managed();
                byte[] hash = sha256.ComputeHash(key);
                foreach (byte h in hash)
                    result += h.ToString();
            } catch (Exception) {}
            return result;
        }

        public static string GetMD5(string s)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            bytes = md5.ComputeHash(bytes);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte becomes two lowercase hex digits, e.g. 10 gives "0a", so the result is
                // always 32 characters.
                sb.Append(b.ToString("x2").ToLower());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: "abcdef" with max 3 and end "..." gives "abc...". A string no longer than max,
        /// or null, comes back unchanged. A negative max makes Substring throw, and the exception
        /// is swallowed, so the input is returned as it was.
        /// </summary>
        public static string GetSubstringViaMax(string s, int max, string end)
        {
			try
			{
				if (s != null)
					if (s.Length > max)
						s = s.Substring(0, max) + end;
			} catch (Exception)	{ }
			return s;
        }

        /// <summary>
        /// Only "sk-SK", "en-US" and "cs-CZ" get custom separators, currency symbols and patterns.
        /// Any other name returns the plain culture from the constructor, and an unknown name
        /// throws from that constructor, which sits outside the try.
        /// </summary>
        public static CultureInfo CreateCulture(string CultureName)
        {
            CultureInfo culture = new CultureInfo(CultureName);
            try
            {
                if (CultureName == "sk-SK")
                {
                    culture = CultureInfo.CreateSpecificCulture("sk-SK");
                    culture.NumberFormat.CurrencyDecimalSeparator = ".";
                    culture.NumberFormat.NumberDecimalSeparator = ".";
                    culture.NumberFormat.CurrencySymbol = "EUR";
                    culture.DateTimeFormat.DateSeparator = ".";
                    culture.DateTimeFormat.TimeSeparator = ":";
                    culture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
                    culture.DateTimeFormat.ShortTimePattern = "HH:mm";
                }
                if (CultureName == "en-US")
                {
                    culture = CultureInfo.CreateSpecificCulture("en-US");
                    culture.NumberFormat.CurrencyDecimalSeparator = ".";
                    culture.NumberFormat.NumberDecimalSeparator = ".";
                    culture.NumberFormat.CurrencySymbol = "USD";
                    culture.DateTimeFormat.DateSeparator = ".";
                    culture.DateTimeFormat.TimeSeparator = ":";
                    culture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
                    culture.DateTimeFormat.ShortTimePattern = "HH:mm";
                }
                if (CultureName == "cs-CZ")
                {
                    // Unlike the other branches, this one also changes the culture of the calling
                    // thread, not just the returned object.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("cs-CZ");
                    culture = new CultureInfo("cs-CZ");
                    culture.NumberFormat.CurrencyDecimalSeparator = ",";
                    culture.NumberFormat.NumberDecimalSeparator = ".";
                    culture.NumberFormat.CurrencySymbol = "Kč";
                    culture.DateTimeFormat.DateSeparator = ".";
                    culture.DateTimeFormat.TimeSeparator = ":";
                    culture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
                    culture.DateTimeFormat.ShortTimePattern = "HH:mm";
                }
            } catch (Exception) { }
            return culture;
        }

        public static object Deserialize(byte[] data, Type type)
        {
            // The bytes are read as UTF-8 text and passed to the string overload, so the same
            // null-on-failure rule applies.
            return Deserialize(System.Text.Encoding.UTF8.GetString(data), type);
        }

        /// <summary>
        /// Uses the DataContract JSON serializer, so the type needs to be serializable by it. On
        /// bad JSON or a type mismatch the error is logged and null is returned.
        /// </summary>
        public static object Deserialize(string json, Type type)
        {
            object obj = null;
            try
            {
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(type);
                    obj = serializer.ReadObject(memoryStream);
                }
            } catch (Exception exp) { WriteError(exp.ToString()); }
            return obj;
        }

        /// <summary>
        /// Returns an empty string on any failure. A null argument also ends that way, because
        /// data.GetType() throws and the exception is caught.
        /// </summary>
        public static string Serialize(object data)
        {
            string result = String.Empty;
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(data.GetType());
                serializer.WriteObject(ms, data);
                ms.Position = 0;
                byte[] resultByteArray = ms.ToArray();
                result = System.Text.Encoding.UTF8.GetString(resultByteArray, 0, resultByteArray.Length);
                ms.Close();
            } catch (Exception) { }
            return result;
        }

        public static void WriteError(string error)
        {
            // Runs on the thread pool, so callers never block on the report. Feedback is only sent
            // when a logged-in user has a positive id.
            Task.Run(() =>
            {
                try
                {
                    if (App.Instance.Logged.user.id > 0)
                        new Generally().Feedback(error);
                }
                catch (Exception Exp)
                {
                    // Reached when reading the login state or sending feedback throws. Both that
                    // exception and the original text are passed on.
                    WriteErrorOffline(Exp.ToString());
                    WriteErrorOffline(error);
                }
            });
        }

        private static void WriteErrorOffline(string error)
        {
        }

        public static void ApiExceptionAlert(ServiceException exp)
        {
            // BadRequest, NotFound and Forbidden are treated as expected outcomes. They get only
            // an alert, while every other status is also logged through WriteError.
            List<System.Net.HttpStatusCode> AlertError = new List<System.Net.HttpStatusCode>();
            AlertError.Add(System.Net.HttpStatusCode.BadRequest);
            AlertError.Add(System.Net.HttpStatusCode.NotFound);
            AlertError.Add(System.Net.HttpStatusCode.Forbidden);
            if (!AlertError.Contains(exp.Status)) Utility.WriteError(exp.Status.ToString() + ": " + exp.ToString());

            if (exp.Status == System.Net.HttpStatusCode.BadRequest)
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Chybná požiadavka", "Nesprávna požiadavka!", "Ok"); });
            else if (exp.Status == System.Net.HttpStatusCode.NotFound)
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Nenájdené", "Záznam nebol nájdený!", "Ok"); });
            else if (exp.Status == System.Net.HttpStatusCode.Forbidden)
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Zamietnutá požiadavka", "Prístup zamietnutý!", "Ok"); });
            else if (exp.Status == System.Net.HttpStatusCode.Unauthorized)
            {
                // With both a client id and an auto-login token stored, an automatic re-login is
                // tried with no alert. Without either, the user is alerted and logged out.
                if (!String.IsNullOrEmpty(Titan.App.Instance.Logged.auth_cid) && !String.IsNullOrEmpty(Titan.App.Instance.Logged.auth_token_auto))
                {
                    MainPageLogin.Instance.LoginAuto();
                }
                else
                {
                    ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Neoprávnená požiadavka", "Neoprávnený prístup!", "Ok"); });
                    MainPageLogin.Instance.Logout();
                }
            }
            else if (exp.Status == System.Net.HttpStatusCode.RequestTimeout)
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Časový limit vypršal", "Server neodpovedá! Skúste pokus zopakovať neskôr prosím.", "Ok"); });
            else if (exp.Status == System.Net.HttpStatusCode.MethodNotAllowed)
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Metóda zamietnutá", "Požadovaná metóda nie je povolená!", "Ok"); });
            else
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"); });
        }

        public static byte[] StreamToByte(System.IO.Stream input)
        {
            try
            {
                // Copies the rest of the stream in 16 KB chunks until Read returns 0. The caller
                // keeps ownership of the input stream, and null is returned if reading fails.
                byte[] buffer = new byte[16 * 1024];
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return ms.ToArray();
                }
            } catch (Exception) { }
            return null;
        }

        public static ImageSource ImageSourceFromUri(Uri uri)
        {
            ImageSource result = null;
            try
            {
                // The download is synchronous and blocks the calling thread until the whole image
                // has arrived.
                using (var webClient = new System.Net.WebClient())
                {
                    var bImageBytes = webClient.DownloadData(uri);
                    if (bImageBytes != null)
                    {
                        // Each time the image source asks for a stream, it gets a new MemoryStream
                        // over the same downloaded byte array.
                        result = ImageSource.FromStream(() => { return new System.IO.MemoryStream(bImageBytes); });
                    }
                }
            } catch (Exception) {
                // Failure shows an alert naming the URL, and the method returns null.
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Chyba URL", "Požadovný súbor sa nepodarilo načítať. Chybné URL: " + uri.ToString(), "Ok"); });
            }
            return result;
        }

        public static string GetVersion()
        {
            string result = string.Empty;
            try
            {
                // Joins the platform's version and build number with a dot, e.g. "1.2" and "34"
                // give "1.2.34". It returns an empty string if the platform service call fails.
                result = DependencyService.Get<IDependencyCrossPlatform>().AppVersion() + "." + DependencyService.Get<IDependencyCrossPlatform>().AppVersionBuild();
            }
            catch (Exception) { }
            return result;
        }

        public static Object GetActivePage()
        {
            Page CurrentPage = Xamarin.Forms.Application.Current.MainPage;
            if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                CurrentPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1];
            return CurrentPage;
        }

        /// <summary>
        /// Same as GetActivePage, but it looks at the modal stack, so it finds pages pushed
        /// modally, such as the scanner page.
        /// </summary>
        public static Page GetActiveModalPage()
        {
            Page CurrentPage = Xamarin.Forms.Application.Current.MainPage;
            if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                CurrentPage = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack[Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count - 1];
            return CurrentPage;
        }

        public static String RemoveDiacritics(String s)
        {
            try
            {
                // FormD splits accented letters into a base letter and combining marks, e.g. "č"
                // becomes "c" plus a caron. Dropping the non-spacing marks then turns "čiarový"
                // into "ciarovy".
                String normalizedString = s.Normalize(System.Text.NormalizationForm.FormD);
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

                for (int i = 0; i < normalizedString.Length; i++)
                {
                    Char c = normalizedString[i];
                    if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                        stringBuilder.Append(c);
                }
                s = stringBuilder.ToString();
            }
            catch (Exception Exp)
            {
                // A null input throws at Normalize, gets logged here, and is returned as null.
                WriteError(Exp.ToString());
            }
            return s;
        }

        /// <summary>
        /// Lets a tap on the label toggle the first Switch in the same parent StackLayout. The tap
        /// does nothing if the parent is another layout or holds no Switch.
        /// </summary>
        public static void AddTapForSwitchLabel(Label lbl)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (object sender, EventArgs e) =>
            {
                if (sender is Label && ((Label)sender).Parent is StackLayout)
                {
                    Object curr = ((StackLayout)((Label)sender).Parent).Children.FirstOrDefault(c => c is Switch);
                    // switch to opposite state.
                    if (curr != null)
                        ((Switch)curr).IsToggled = !((Switch)curr).IsToggled;
                }
            };
            lbl.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
