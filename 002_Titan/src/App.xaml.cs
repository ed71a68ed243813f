/*
 * Sets up the Xamarin.Forms application root: it restores the saved login, shows the login page,
 * and routes scanner input from a USB HID reader, an NFC reader and a Zebra scanner (via
 * MessagingCenter) into Barcode.NewCode on the main thread. Barcode_OnChanged then handles codes
 * seen outside the login page: a known employee card switches user, and an unknown RFID or NFC
 * card can be assigned to the current user. Two repeating timers drive inactivity logout and
 * background database synchronization. Connectivity changes recolor the navigation bar, show or
 * hide an offline modal, and then either start auto-login or push queued offline changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Titan.Services;
using System.Threading;
using Api;
using Login = Api.Class.Login;
using ServiceException = Api.Class.ServiceException;
using Api.ServiceClient;
using Task = System.Threading.Tasks.Task;
using Device = Xamarin.Forms.Device;
using Titan.Models;
using Titan.Dependency;
using Titan.Storage;
using Titan.Views;
using Plugin.NFC;

namespace Titan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application, IMessageSender
    {
        /// <summary>
        /// Backing store for Logged; stays null until Logged is first read or assigned.
        /// </summary>
        Login LoggedField { get; set; }
        public bool IsBackground;
        /// <summary>
        /// Caches the theme's original NavigationPrimary color on the first connectivity check, so
        /// the black offline color can be reverted later.
        /// </summary>
        static class DefaultTheme
        {
            public static Color? NavigationPrimary { get; set; }
        }

        /// <summary>
        /// The getter never returns null because it lazily creates an empty Login. The setter
        /// persists a serialized copy to Settings.Instance.SafeLogged, so only assignments are
        /// saved; changing fields of the returned object (auth_token, user.rfid) does not update
        /// SafeLogged until Logged is assigned again.
        /// </summary>
        public Login Logged
        {
            get
            {
                if (LoggedField == null) LoggedField = new Login();
                return LoggedField;
            }
            set
            {
                LoggedField = value;
                Settings.Instance.SafeLogged = Utility.Serialize(LoggedField);
            }
        }

        /// <summary>
        /// Static handle used by handlers and pages to reach the running App and its Logged state;
        /// set in the constructor.
        /// </summary>
        public static App Instance;

        public App()
        {
            try
            {
                App.Instance = this;
                InitializeComponent();

                // The Slovak culture is applied only to the thread running the constructor.
                Thread.CurrentThread.CurrentCulture = Utility.CreateCulture("sk-SK");

                this.MessageSenderSubscribe();
                // This is async void and is not awaited, so the constructor keeps going while
                // settings load; MainPage is set only after LoadAsync completes, and the timers
                // below may fire while Logged is still the empty default.
                this.InitializeComponentAsync();

                if (!IsOnline) Offline.SendFinish = false;
                Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

                // The NFC message handler is attached only if NFC is available and enabled at
                // startup; enabling NFC later does not attach it.
                if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled)
                {
                    CrossNFC.Current.OnMessageReceived += (tagInfo) =>
                    {
                        CardReaderNFC.OnChanged(tagInfo);
                    };
                }

                Barcode.Changed += Barcode_OnChanged;
                // Setting Processed stops other subscribers from handling the same args again. The
                // setting decides whether the code is fed in as "CODE" or "RFID"; only "RFID" (or
                // "NFC") codes can reach the card-assignment prompt in Barcode_OnChanged.
                BarcodeHID.Changed += (object sender, BarcodeHID.BarcodeHIDArgs e) =>
                {
                    if (e.Processed) return;
                    e.Processed = true;
                    string sCode = e.Code;
                    Task.Run(() =>
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            if (Settings.Instance.InputDeviceUseUsbDeviceAsBarcodeReader)
                            {
                                Barcode.NewCode(sCode, "CODE", "Device", "CardReaderRFID");
                            }
                            else
                            {
                                Barcode.NewCode(sCode, "RFID", "Device", "CardReaderRFID");
                            }
                        });

                    });
                };

                // The card serial number is passed on with type "NFC", after the same Processed
                // guard and the same move to the main thread as the HID reader.
                CardReaderNFC.Changed += (object sender, CardReaderNFC.CardReaderNFCArgs e) =>
                {
                    if (e.Processed) return;
                    e.Processed = true;
                    string sCode = e.SerialNumber;
                    Task.Run(() =>
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            Barcode.NewCode(sCode, "NFC", "Device", "CardReaderNFC");
                        });

                    });
                };

                // Runs every 5 seconds; returning true keeps the timer alive. The check is skipped
                // unless a user is logged in (id > 0) and the inactivity limit in seconds is
                // positive.
                Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    if (Logged.user.id > 0 && Settings.Instance.GenerallyLogoutInactive > 0)
                    {
                        this.CheckLogoutInactive();
                    }
                    return true;
                });

                // Every 120 seconds, while a user is logged in and offline mode is enabled, runs
                // the full synchronization on a background task without waiting for it.
                Device.StartTimer(TimeSpan.FromSeconds(120), () =>
                {
                    if (Logged.user.id > 0 && Settings.Instance.GenerallyEnableOffline)
                    {
                        Task.Factory.StartNew(() => Database.Synchronize.UpdateAll());
                    }
                    return true;
                });
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        /// <summary>
        /// Startup order matters: settings must load before SafeLogged can be read, the login page
        /// is shown only after that, and the offline handler is called by hand because
        /// ConnectivityChanged only fires on a later change.
        /// </summary>
        private async void InitializeComponentAsync()
        {
            try
            {
                await Settings.Instance.LoadAsync();

                if (!string.IsNullOrEmpty(Settings.Instance.SafeLogged))
                    Logged = (Login)Utility.Deserialize(Settings.Instance.SafeLogged, typeof(Login));

                // An empty token makes the online branch of Connectivity_ConnectivityChanged call
                // LoginAuto. Because this changes a field and does not assign Logged, the stored
                // copy keeps its old token.
                Logged.auth_token = string.Empty;
                this.InitializeComponentAsyncComplete();
                if (!IsOnline) Connectivity_ConnectivityChanged(null, null);
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        public void InitializeComponentAsyncComplete()
        {
            try
            {
                MainPage = new MainPageLogin();
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            try
            {
                // IsBackground is only a flag for other code to read; nothing here acts on it.
                IsBackground = true;
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        protected override void OnResume()
        {
            try
            {
                IsBackground = false;
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        /// <summary>
        /// Logs out when last activity plus GenerallyLogoutInactive seconds is earlier than now;
        /// with a limit of 300 and last activity at 10:00:00, a check at 10:05:01 triggers logout.
        /// The comparison runs on a worker task and Logout is sent back to the main thread;
        /// exceptions inside that task are not caught by this try block.
        /// </summary>
        private void CheckLogoutInactive()
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    if (DependencyService.Get<IDependencyCrossPlatform>().LastActivity().AddSeconds(Settings.Instance.GenerallyLogoutInactive) < DateTime.Now)
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            MainPageLogin.Instance.Logout();
                        });
                    }
                });
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        /// <summary>
        /// Asks the user to confirm before calling ShutDown; choosing "Nie" leaves the app running.
        /// </summary>
        public void ShutDownWithCancel()
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    if (await MainPage.DisplayAlert("Ukončenie", "Naozaj chcete ukončiť aplikáciu?", "Áno, ukončiť", "Nie"))
                    {
                        this.ShutDown();
                    }
                });
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        /// <summary>
        /// The process is killed in every case; the visible page only decides whether a navigation
        /// to Home and a 2-second wait come first. If Views.MainPage.Instance is null, the kill
        /// happens immediately.
        /// </summary>
        public void ShutDown()
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    // If we're on another page, we go home first.
                    if (Views.MainPage.Instance != null)
                    {
                        var home = true;
                        // Neither the login page nor the home page counts as "another page", so no
                        // navigation is needed when either one is visible.
                        if (MainPageLogin.Instance != null && Views.MainPage.Instance.IsPageVisible(MainPageLogin.Instance)) home = false;
                        if (PageHome.Instance != null && Views.MainPage.Instance.IsPageVisible(PageHome.Instance)) home = false;
                        if (home)
                        {
                            await Views.MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Home);
                            await Task.Delay(2000);
                        }
                    }
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                });
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Filters are checked in order: already handled, login page shown (the login page
                // handles codes itself), attendance system active, or the delivery-place page open
                // in delivery-place mode.
                if (e.result.processed) return;
                // Skip unimportant pages.
                if (Instance.MainPage == MainPageLogin.Instance) return;
                if (Settings.Instance.AttendanceSystemActive) return;
                if (Settings.Instance.WorkPerformanceMethodOfUse == Settings.WorkPerformanceMethodOfUseType.DeliveryPlace && (
                    ((Views.MainPage)Instance.MainPage).GetCurrentPage().GetType() == typeof(PageWorkPerformanceDeliveryPlace)) ) return;

                // A code belonging to a known employee either warns the user that this account is
                // already logged in, or logs the current user out and forwards the same event to
                // the login page's handler so that card logs in.
                if (LocalData.RFIDEmployeeList.Contains(e.result.code))
                {
                    if (Instance.Logged.user.rfid == e.result.code)
                    {
                        ThreadHelper.RunOnMainThread(async () =>
                        {
                            await Instance.MainPage.DisplayAlert("Opakované prihlásenie", "Pokúšate sa prihlásiť pod aktuálne prihlásený účet.", "Ok");
                        });
                    }
                    else
                    {
                        MainPageLogin.Instance.Logout();
                        MainPageLogin.Instance.Barcode_OnChanged(sender, e);
                    }
                    e.result.processed = true;
                }
                else if (e.result.type == "RFID" || e.result.type == "NFC")
                {
                    // For an unknown card, processed is set only when the callback runs on the
                    // main thread, and the user is then asked whether to assign the card.
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        e.result.processed = true;
                        var curRfid = !string.IsNullOrEmpty(Instance.Logged.user.rfid) ? " Aktuálne máte priradenú kartu: " + Instance.Logged.user.rfid + "." : "";
                        if (await Instance.MainPage.DisplayAlert("Nová " + e.result.type + " karta", "Zistila sa nová " + e.result.type + " karta: " + e.result.code + ". Chcete aby Vám bola táto karta priradená? " + curRfid, "Áno, priradiť", "Nie"))
                        {
                            try
                            {
                                // The server call runs inside the main-thread callback. Only after
                                // it succeeds is the local list changed: the new code is added,
                                // the previous card is removed, and user.rfid is replaced. This is
                                // done on the existing Logged object, so SafeLogged is not
                                // rewritten.
                                var result = new Partner().UpdRFID(e.result.code);
                                if (result.success)
                                {
                                    LocalData.RFIDEmployeeList.Add(e.result.code);
                                    // Previous card, we delete. 
                                    if (!string.IsNullOrEmpty(Instance.Logged.user.rfid) && LocalData.RFIDEmployeeList.Contains(Instance.Logged.user.rfid))
                                    {
                                        LocalData.RFIDEmployeeList.Remove(Instance.Logged.user.rfid);
                                    }
                                    Instance.Logged.user.rfid = e.result.code;
                                    await Instance.MainPage.DisplayAlert("Nová " + e.result.type + " karta", "Nová karta Vám bola úspešne priradená.", "Ok");
                                }
                                else
                                {
                                    await Instance.MainPage.DisplayAlert("Neznáma chyba", "Kartu sa nepodarilo priradiť Skúste pokus zopakovať neskôr prosím.", "Ok");
                                }
                            }
                            catch (ServiceException ex)
                            {
                                // Service errors are shown through the shared API alert, and any
                                // other failure gets the generic server-error dialog.
                                Utility.ApiExceptionAlert(ex);
                            }
                            catch
                            {
                                await Instance.MainPage.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                            }
                        }
                    });
                }
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        public void MessageSenderSubscribe()
        {
            try
            {
                // The subscription key is the name of the ZebraBarcodeCallBack enum member, and
                // the payload is a single string that ZebraBarcodeCallBack parses.
                MessagingCenter.Subscribe<IMessageSender, string>(this, MessageSender.ZebraBarcodeCallBack.ToString(), (sender, arg) =>
                {
                    this.ZebraBarcodeCallBack(arg);

                });
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        public void ZebraBarcode(string data, string type, string source) { }

        /// <summary>
        /// Expects "code~type~source"; for example "12345~CODE~Scanner" becomes NewCode("12345",
        /// "CODE", "Scanner", "ZEBRA"). Input that does not split into exactly three parts, such as
        /// a code containing '~', is ignored without an error.
        /// </summary>
        public void ZebraBarcodeCallBack(string arg)
        {
            try
            {
                if (!string.IsNullOrEmpty(arg) && arg.Split('~').Length == 3)
                {
                    Barcode.NewCode(arg.Split('~')[0], arg.Split('~')[1], arg.Split('~')[2], "ZEBRA");
                }
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        public bool IsOnline => Api.Dependency.IsOnline;

        private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            try
            {
                // The color is read from resources only once, so later calls always restore the
                // first color that was seen.
                if (!DefaultTheme.NavigationPrimary.HasValue) DefaultTheme.NavigationPrimary = (Color)Application.Current.Resources["NavigationPrimary"];
                if (IsOnline)
                {
                    Application.Current.Resources["NavigationPrimary"] = (Color)DefaultTheme.NavigationPrimary;
                }
                else
                {
                    Application.Current.Resources["NavigationPrimary"] = Color.Black;
                }
                // The blocking offline modal is used only when offline mode is disabled. Going
                // online pops it only when the top modal is a navigation page showing PageOffline.
                if (!Settings.Instance.GenerallyEnableOffline)
                {
                    if (IsOnline)
                    {
                        if (MainPage.Navigation.ModalStack.LastOrDefault() is NavigationPage pModal && pModal.CurrentPage is Titan.Views.PageOffline)
                        {
                            MainPage.DisplayAlert("Online", "Internetové pripojenie je znovu funkčné.", "Ok");
                            MainPage.Navigation.PopModalAsync();
                        }
                    }
                    else
                    {
                        MainPage.DisplayAlert("Offline", "Žiadne internetové pripojenie.", "Ok");
                        MainPage.Navigation.PushModalAsync(new NavigationPage(new Titan.Views.PageOffline()) { BarBackgroundColor = Color.Black });
                    }
                }
                // When offline, the else branch below still starts SendChanges; when online with a
                // token, queued offline changes are sent in the background.
                if (!IsOnline) Offline.SendFinish = false;
                if (IsOnline
                    && string.IsNullOrEmpty(Logged.auth_token)) MainPageLogin.Instance.LoginAuto();
                else
                    Task.Factory.StartNew(
                        () => // robime na pozadi, aby sa to spustilo ked sa otvori okno aplikacie a nemuselo sa na to cakat
                        Offline.SendChanges()
                        );
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }
    }
}
