/*
 * Identifies a person either by a PIN typed into a PageEntryPIN modal or by a code arriving
 * through Barcode.Changed (camera scans go through ZXingBarcodePage), then looks the person up
 * through the Partner service and lists their active activities from the WorkPerformance service.
 * A successful lookup stores the id in id_user, and FillItems reads that id to load the list, so
 * the lookup must finish before the list can be filled. Lookups run on thread-pool tasks, and each
 * UI change is marshalled back through ThreadHelper.RunOnMainThread. A coloured status overlay
 * shows progress and errors and closes itself after a countdown. Reset returns the page to its
 * empty state and can open the camera or the PIN entry straight away.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Common;
using ZXing.QrCode;


using Titan.Storage;
using BarcodeZXing;
using ServiceException = Api.Class.ServiceException;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAttendanceSystemActivity : ContentPage
    {
        /// <summary>
        /// Id of the identified person; 0 means nobody, and FillItems then stops right after
        /// clearing the list.
        /// </summary>
        int id_user = 0;
        Color cGreen = Color.FromHex("2ecc71");
        Color cRed = Color.FromHex("c0392b");
        Color cYellow = Color.FromHex("ffff3a");
        /// <summary>
        /// Marks the latest ShowPopupState call; a countdown timer started by an earlier call sees
        /// a different value and stops.
        /// </summary>
        DateTime dPopupCloseTimeSession = DateTime.Now;
        /// <summary>
        /// Seconds left before the status overlay closes, shown on the close label.
        /// </summary>
        int iPopupCloseTime = 0;

        /// <summary>
        /// Subscribes to the shared Barcode.Changed event, so codes from any source reach this
        /// page.
        /// </summary>
        public PageAttendanceSystemActivity()
        {
            try
            {
                InitializeComponent();

                Barcode.Changed += Barcode_OnChanged;

                LvActivity.ItemSelected += async (sender, e) => {

                    // Clearing the selection straight away keeps rows from staying highlighted, so
                    // the list only displays data.
                    LvActivity.SelectedItem = null;
                };
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Forgets the current person and empties the list, then opens the camera or the PIN entry
        /// if the setting asks for it.
        /// </summary>
        public void Reset()
        {
            try
            {
                id_user = 0;
                ClearItems();

                // The two checks are separate ifs, so at most one dialog opens because the setting
                // holds one value.
                if (Settings.Instance.AttendanceSystemItemAction == Settings.AttendanceSystemItemActionType.StartCamera)
                {
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        BtnReadBarcode_Clicked(null, null);
                    });
                }
                if (Settings.Instance.AttendanceSystemItemAction == Settings.AttendanceSystemItemActionType.EntryPIN)
                {
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        BtnEntryPIN_Clicked(null, null);
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Shows the empty-list label and ends any pull-to-refresh spinner.
        /// </summary>
        private void ClearItems()
        {
            try
            {
                LblListState.IsVisible = true;
                LvActivity.ItemsSource = null;
                LvActivity.EndRefresh();

                if (Device.RuntimePlatform == Device.Android)
                {
                    Task.Delay(100);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the active activities of id_user into the list, or leaves it empty when nobody is
        /// identified.
        /// </summary>
        private void FillItems()
        {
            try
            {
                try
                {
                    ClearItems();

                    if (id_user <= 0)
                    {
                        return;
                    }

                    var sList = new Api.ServiceClient.WorkPerformance().GetActivityList(id_user, true);
                    // With no records the overlay is hidden and an alert shown, and the empty-list
                    // label stays visible.
                    if (sList.Count == 0)
                    {
                        HidePopupState();
                        DisplayAlert("Aktivity", "Neboli nájdené žiadne aktívne záznamy.", "Ok");
                        return;
                    }

                    // Builds the display text: job_number "12" and job "Paint" give "12 - Paint";
                    // without a number, kind replaces job.
                    foreach (var row in sList)
                    {
                        if (!string.IsNullOrEmpty(row.job_number))
                            row.job = row.job_number + " - " + row.job;
                        else
                            row.job = row.kind;
                    }

                    LvActivity.ItemsSource = sList;
                    // Gives each row 80 units plus 5 extra, e.g. 3 rows give 245, so the whole
                    // list fits without inner scrolling.
                    LvActivity.HeightRequest = Convert.ToDouble((sList.Count * 80)) + 5;

                    HidePopupState();
                    LblListState.IsVisible = false;
                }
                catch (ServiceException ex)
                {
                    Utility.ApiExceptionAlert(ex);
                }
                catch (Exception ex)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                // Stops the pull-to-refresh spinner whether loading worked or failed.
                if (LvActivity.IsRefreshing == true)
                    LvActivity.EndRefresh();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Pull-to-refresh reloads the list for the person already stored in id_user.
        /// </summary>
        async void LvActivity_Refreshing(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(() =>
                {
                    FillItems();
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the PIN entry unless it is already the top modal, so repeated taps or Reset calls
        /// don't stack dialogs.
        /// </summary>
        private void BtnEntryPIN_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Utility.GetActiveModalPage() != null)
                {
                    if (Utility.GetActiveModalPage() is Views.PageEntryPIN)
                        return;
                }

                Navigation.PushModalAsync(new PageEntryPIN((pin) =>
                {
                    // The lookup runs on a thread-pool task so the network call does not block the
                    // UI.
                    Task.Run(async () => {
                        await BtnEntryPIN_OnChangedAsync(pin);
                    });
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        /// <summary>
        /// Shows a waiting overlay, resolves the PIN through GetByPIN, and on a positive id stores
        /// it and loads the list.
        /// </summary>
        private async Task BtnEntryPIN_OnChangedAsync(string pin)
        {
            try
            {
                ThreadHelper.RunOnMainThread(() => {
                    ShowPopupState(cYellow, "ČAKAJTE", "Overovanie PIN kódu");
                });

                try
                {
                    var oResult = new Api.ServiceClient.Partner().GetByPIN(pin);
                    if (oResult.id > 0)
                    {
                        id_user = oResult.id;
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            FillItems();
                        });

                        return;
                    }
                }
                catch (ServiceException ex)
                {
                    // NotFound is the normal answer for an unknown PIN, so it gets no alert and
                    // ends in the red overlay below.
                    if (ex.Status != HttpStatusCode.NotFound)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                }
                catch (Exception ex)
                {
                    ThreadHelper.RunOnMainThread(() => {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
                }

                // Reached when the id is not positive or any exception was caught, so every failed
                // lookup ends on this overlay.
                ThreadHelper.RunOnMainThread(() => {
                    ShowPopupState(cRed, "STOP", "Chybný PIN!");
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the camera scanner unless it is already the top modal.
        /// </summary>
        private void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {

            try
            {
                if (Utility.GetActiveModalPage() != null)
                {
                    if (Utility.GetActiveModalPage() is ZXingBarcodePage)
                        return;
                }

                Navigation.PushModalAsync(new ZXingBarcodePage((result) =>
                {
                    // The scanned text and format go to Barcode.NewCode with the source labels
                    // "camera" and "ZXingBarcode".
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        
        /// <summary>
        /// Handles a code only while this page is visible and the code is not yet marked processed,
        /// so one scan is not handled twice.
        /// </summary>
        public void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                if (e.result.processed)
                {
                    return;
                }

                if (MainPage.Instance.IsPageVisible(this))
                {
                    try
                    {
                        var activeModalPage = Utility.GetActiveModalPage();
                        // Closes the PIN or scanner modal, because a code has arrived by another
                        // route or from the scanner itself; errors while closing are ignored so
                        // the lookup still runs.
                        if (activeModalPage != null)
                        {
                            if (activeModalPage is PageEntryPIN)
                            {
                                Navigation.PopModalAsync();
                            }

                            if (activeModalPage is ZXingBarcodePage)
                            {
                                Navigation.PopModalAsync();
                            }
                        }
                    }
                    catch { }

                    // Marked before the background lookup starts, so the same event raised again
                    // is skipped at once.
                    e.result.processed = true;

                    ThreadHelper.RunOnMainThread(() =>
                    {
                        Task.Run(async () => {
                            await Barcode_OnChangedAsync(e);
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        /// <summary>
        /// Same flow as the PIN lookup, but it resolves e.result.code through GetByRFID and reports
        /// "Neznáme ID!" on failure.
        /// </summary>
        private async Task Barcode_OnChangedAsync(Barcode.BarcodeEventArgs e)
        {
            try
            {
                e.result.processed = true;

                ThreadHelper.RunOnMainThread(() => {
                    ShowPopupState(cYellow, "ČAKAJTE", "Overovanie karty");
                });

                // On Android it waits 100 ms after asking for the overlay before the network call.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(100);
                }

                try
                {
                    var oResult = new Api.ServiceClient.Partner().GetByRFID(e.result.code);
                    if (oResult.id > 0)
                    {
                        id_user = oResult.id;

                        ThreadHelper.RunOnMainThread(() =>
                        {
                            FillItems();
                        });

                        return;
                    }
                }
                catch (ServiceException ex)
                {
                    if (ex.Status != HttpStatusCode.NotFound)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                }
                catch (Exception ex)
                {
                    ThreadHelper.RunOnMainThread(() => {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
                }
                
                ThreadHelper.RunOnMainThread(() => {
                    ShowPopupState(cRed, "STOP", "Neznáme ID!");
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Shows the overlay and starts a once-per-second countdown from 5; at 0 it hides the
        /// overlay and the timer stops.
        /// </summary>
        private void ShowPopupState(Color cStateColor, string sTitle, string sDesc)
        {
            try
            {
                LblStateDesc.TextColor = cStateColor;
                LblStateDesc.Text = sDesc;
                LblStateTitle.Text = sTitle;
                AlState.IsVisible = true;

                iPopupCloseTime = 5;
                vPopupChange();

                // The local copy and the field hold the same value only until the next call
                // replaces the field. If a second popup opens before the first expires, the old
                // timer returns false on its next tick, and only the new countdown goes on.
                DateTime dPopupSession = DateTime.Now;
                dPopupCloseTimeSession = dPopupSession;

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (dPopupSession != dPopupCloseTimeSession)
                        return false;

                    iPopupCloseTime -= 1;
                    vPopupChange();

                    if (iPopupCloseTime <= 0)
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            HidePopupState();
                        });
                    }

                    // Returning false ends Device.StartTimer; ticks go 4, 3, 2, 1, 0, and the
                    // timer stops after the overlay is hidden at 0.
                    return iPopupCloseTime > 0;
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Zeroing the counter makes a timer that is still running drop to or below 0 on its next
        /// tick, hide again and stop.
        /// </summary>
        private void HidePopupState()
        {
            try
            {
                iPopupCloseTime = 0;
                AlState.IsVisible = false;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Lets the user close the overlay before the countdown ends.
        /// </summary>
        private void BtnPopupStateClose_Tapped(object sender, EventArgs e)
        {
            try
            {
                HidePopupState();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes the close label with the seconds left, e.g. "Pokračovať (3)".
        /// </summary>
        private void vPopupChange()
        {
            LblStateClose.Text = "Pokračovať (" + iPopupCloseTime.ToString() + ")";
        }
    }
}
