/*
 * Drives the home screen: eight tappable frames whose function comes from the PageHomeButton1 to
 * PageHomeButton8 settings, a title showing the logged-in user and offline state, and a barcode
 * handler that forwards scans to another page. The constructor wires up the tap, barcode and
 * connectivity events. OnAppearing then refreshes the title, rebuilds the buttons only when a
 * PageHomeButton setting has changed since the last rebuild, and recolors the work-performance
 * button from a background task. Taps and scans both resolve a menu item type and pass it to
 * MainPage.Instance.NavigateFromMenu; a scan is then handed on to the page that navigation opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BarcodeZXing;
using ZXing;
using Titan.Models;
using static Titan.Storage.Settings;
using Xamarin.Essentials;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageHome : ContentPage
    {
        /// <summary>
        /// Static reference assigned in the constructor, so other code can reach the most recently
        /// constructed home page; building a second page replaces it.
        /// </summary>
        public static PageHome Instance;

        /// <summary>
        /// Id of the user's active work-performance record, or 0 when there is none. It is written
        /// on a background task in FillWorkPerformance and read on the main thread when the buttons
        /// are colored.
        /// </summary>
        int iWorkPerformanceActiveId = 0;

        /// <summary>
        /// Catalogue that FillButton searches by ItemType to get each button's image and title.
        /// </summary>
        List<MainPageMenuItem> lPageMainMenuItems = MainPageMenuItem.GenerateMainMenu();

        /// <summary>
        /// Dirty flag. It starts true so the first OnAppearing builds the buttons, the settings
        /// listener sets it again, and FillButtons clears it before rebuilding.
        /// </summary>
        bool ReloadMenu = true;

        public PageHome()
        {
            try
            {
                Instance = this;
                InitializeComponent();

                // The listener only marks the menu dirty when a property whose name starts with
                // "PageHomeButton" changes; the rebuild itself waits for the next OnAppearing.
                Titan.Storage.Settings.Instance.PropertyChanged += (sender, e) =>
                {
					if (e.PropertyName.StartsWith("PageHomeButton"))
					{
                        ReloadMenu = true;
					}
				};

                // A single recognizer is shared by all eight frames, so TapHomeButtons_Tapped
                // identifies the tapped button by comparing the sender against each frame field.
                TapGestureRecognizer TapGestureRecognizer = new TapGestureRecognizer();
                TapGestureRecognizer.Tapped += TapHomeButtons_Tapped;

                FrBtn1.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn2.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn3.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn4.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn5.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn6.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn7.GestureRecognizers.Add(TapGestureRecognizer);
                FrBtn8.GestureRecognizers.Add(TapGestureRecognizer);

                // Scans arrive through this event; Barcode_OnChanged decides whether the home page
                // should react to them.
                Barcode.Changed += Barcode_OnChanged;

                // The title refresh adds or drops the OFFLINE suffix and touches the UI, so it is
                // marshalled onto the main thread whatever thread raised the connectivity event.
                Xamarin.Essentials.Connectivity.ConnectivityChanged += (s, e) =>
                {
                    ThreadHelper.RunOnMainThread(() => { FillUserName(); });
                };
            }
            catch (Exception ex)
            {
                // Construction errors are logged and swallowed, so the page can still be shown
                // with only some frames wired.
                Utility.WriteError(ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // FillButtons sets the default colors synchronously, and FillWorkPerformance
                // finishes later on the main thread, so its green highlight is applied on top of
                // them.
                FillUserName();
                FillButtons();
                FillWorkPerformance();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillUserName()
        {
            try
            {
				// The title reads "first last", with " - OFFLINE" appended when
				// App.Instance.IsOnline is false. Any exception other than a ServiceException
				// leaves the title unchanged.
				Title = App.Instance.Logged.user.firstname + " " + App.Instance.Logged.user.lastname + (App.Instance.IsOnline ? string.Empty : " - OFFLINE");
            }
            catch (Api.Class.ServiceException ex)
			{
                Utility.ApiExceptionAlert(ex);
			}
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds out on a background task whether the user has active work, then recolors every
        /// slot configured as WorkPerformance. The method returns immediately, so these catch
        /// blocks only see failures to start the task; lookup errors are logged inside it.
        /// </summary>
        private void FillWorkPerformance()
        {
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        // The id is reset before the lookup, so if neither branch finds a record,
                        // or the lookup throws, the button falls back to its default color.
                        iWorkPerformanceActiveId = 0;

                        // ONLINE
                        if (App.Instance.IsOnline)
                        {
                            // When online, the server list is filtered to entries with id_job > 0
                            // and the first match's id is used. For example, entries (id 5, id_job
                            // 0) and (id 9, id_job 3) give 9.
                            var result = new Api.ServiceClient.WorkPerformance().GetActiveList(App.Instance.Logged.user.id);
                            if (result.Where((i) => i.id_job > 0).ToList().Count > 0)
                            {
                                iWorkPerformanceActiveId = result.Where((i) => i.id_job > 0).ToList().First().id;
                            }
                        }

                        // OFFLINE ENABLED
                        else if (Storage.Settings.Instance.GenerallyEnableOffline)
                        {
                            // When offline with offline mode enabled, the first local record whose
                            // stop is still DateTime.MinValue supplies the id. When offline mode
                            // is disabled, the id stays 0.
                            List<Database.Class.WorkPerformance> records = Database.WorkPerformance.GetList(App.Instance.Logged.user.id);
                            if (records != null)
                            {
                                if (records.Count > 0)
                                {
                                    if (records.Find((item) => item.stop == DateTime.MinValue) != null) // Have active work
                                    {
                                        iWorkPerformanceActiveId = records.Find((item) => item.stop == DateTime.MinValue).id;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                    }

                    // This runs whether or not the lookup succeeded. All eight slots are checked
                    // because the WorkPerformance item may be assigned to any of them.
                    ThreadHelper.RunOnMainThread(() => 
                    { 
                        FillWorkPerformanceButton(FrBtn1, Storage.Settings.Instance.PageHomeButton1);
                        FillWorkPerformanceButton(FrBtn2, Storage.Settings.Instance.PageHomeButton2);
                        FillWorkPerformanceButton(FrBtn3, Storage.Settings.Instance.PageHomeButton3);
                        FillWorkPerformanceButton(FrBtn4, Storage.Settings.Instance.PageHomeButton4);
                        FillWorkPerformanceButton(FrBtn5, Storage.Settings.Instance.PageHomeButton5);
                        FillWorkPerformanceButton(FrBtn6, Storage.Settings.Instance.PageHomeButton6);
                        FillWorkPerformanceButton(FrBtn7, Storage.Settings.Instance.PageHomeButton7);
                        FillWorkPerformanceButton(FrBtn8, Storage.Settings.Instance.PageHomeButton8);
                    });
                });
            }
            catch (Api.Class.ServiceException ex)
            {
                Utility.ApiExceptionAlert(ex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Changes only frames whose slot is WorkPerformance: light green while
        /// iWorkPerformanceActiveId is non-zero, otherwise the default background, which is white
        /// for this type.
        /// </summary>
        private void FillWorkPerformanceButton(Frame FrBtnElement, MainPageMenuItem.ItemType eType)
        {
            try
            {
                if (eType == MainPageMenuItem.ItemType.WorkPerformance)
                {
                    FrBtnElement.BackgroundColor = iWorkPerformanceActiveId != 0 ? Color.LightGreen : GetButtonDefaultBackground(MainPageMenuItem.ItemType.WorkPerformance);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillButtons()
        {
            try
            {
                // Skipping the rebuild while the flag is false avoids reassigning images and
                // labels that have not changed on every appearance.
                if (ReloadMenu)
                {
                    ReloadMenu = false;

                    FillButton(FrBtn1, Storage.Settings.Instance.PageHomeButton1);
                    FillButton(FrBtn2, Storage.Settings.Instance.PageHomeButton2);
                    FillButton(FrBtn3, Storage.Settings.Instance.PageHomeButton3);
                    FillButton(FrBtn4, Storage.Settings.Instance.PageHomeButton4);
                    FillButton(FrBtn5, Storage.Settings.Instance.PageHomeButton5);
                    FillButton(FrBtn6, Storage.Settings.Instance.PageHomeButton6);
                    FillButton(FrBtn7, Storage.Settings.Instance.PageHomeButton7);
                    FillButton(FrBtn8, Storage.Settings.Instance.PageHomeButton8);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// An Empty slot, or a type missing from lPageMainMenuItems, hides the frame and resets it
        /// to white. Any other type shows the frame with the item's image, title and default
        /// background.
        /// </summary>
        private void FillButton(Frame FrBtnElement, MainPageMenuItem.ItemType eType)
        {
            try
            {
                if (eType != MainPageMenuItem.ItemType.Empty)
                {
                    MainPageMenuItem item = lPageMainMenuItems.Find((m) => m.Id == eType);
                    if (item != null)
                    {
                        FillButtonAttributes(FrBtnElement, true, item.Image, item.Title, GetButtonDefaultBackground(eType));
                    }
                    else
                    {
                        FillButtonAttributes(FrBtnElement, false, string.Empty, string.Empty, Color.White);
                    }
                }
                else
                {
                    FillButtonAttributes(FrBtnElement, false, string.Empty, string.Empty, Color.White);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Sets visibility and background, then, if the content is a StackLayout, writes the label
        /// to its first Label child and the image file to its first Image child. Empty label or
        /// image strings leave the existing text or source in place, so hidden slots keep their
        /// previous content.
        /// </summary>
        private void FillButtonAttributes(Frame FrBtnElement, bool bIsVisibled, string sImage, string sLabel, Color cBackground)
        {
            try
            {
                if (FrBtnElement != null)
                {
                    FrBtnElement.IsVisible = bIsVisibled;
                    FrBtnElement.BackgroundColor = cBackground;

                    if (FrBtnElement.Content is StackLayout)
                    {
                        if (!string.IsNullOrEmpty(sLabel))
                        {
                            if (((StackLayout)FrBtnElement.Content).Children.Where((e) => e is Label) != null)
                            {
                                ((Label)((StackLayout)FrBtnElement.Content).Children.Where((e) => e is Label).FirstOrDefault()).Text = sLabel;
                            }
                        }

                        if (!string.IsNullOrEmpty(sImage))
                        {
                            if (((StackLayout)FrBtnElement.Content).Children.Where((e) => e is Image) != null)
                            {
                                ((Image)((StackLayout)FrBtnElement.Content).Children.Where((e) => e is Image).FirstOrDefault()).Source = ImageSource.FromFile(sImage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Logout and Shutdown get a light grey background (hex f0f0f0); every other type gets
        /// white.
        /// </summary>
        private Color GetButtonDefaultBackground(MainPageMenuItem.ItemType eType)
        {
            Color cColor = Color.White;

            try
            {
                if (eType == MainPageMenuItem.ItemType.Logout || eType == MainPageMenuItem.ItemType.Shutdown)
                {
                    cColor = Color.FromHex("f0f0f0");
                }
            }
            catch
            {

            }

            return cColor;
        }

        /// <summary>
        /// Flashes the tapped frame silver for 20 ms as press feedback, then looks up the frame's
        /// configured slot type and navigates to it.
        /// </summary>
        private async void TapHomeButtons_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is Frame)
                {
                    Frame FrmBtn = (Frame)sender;

                    Color cColorUp = FrmBtn.BackgroundColor;
                    Color cColorDown = Color.Silver;

                    // A frame that is already silver is mid-flash from an earlier tap, so a second
                    // tap within those 20 ms returns without navigating again.
                    if (FrmBtn.BackgroundColor != cColorDown)
                    {
                        FrmBtn.BackgroundColor = cColorDown;
                        
                        await Task.Delay(20);

                        // Restores the color captured before the flash, so a light-green
                        // work-performance button stays green.
                        FrmBtn.BackgroundColor = cColorUp;
                    }
                    else
                    {
                        return;
                    }

                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        MainPageMenuItem.ItemType iType = MainPageMenuItem.ItemType.Empty;

                        // The frame is compared with all eight fields. A frame matching none of
                        // them leaves iType as Empty, and nothing happens.
                        if (FrmBtn == FrBtn1) { iType = Storage.Settings.Instance.PageHomeButton1; }
                        if (FrmBtn == FrBtn2) { iType = Storage.Settings.Instance.PageHomeButton2; }
                        if (FrmBtn == FrBtn3) { iType = Storage.Settings.Instance.PageHomeButton3; }
                        if (FrmBtn == FrBtn4) { iType = Storage.Settings.Instance.PageHomeButton4; }
                        if (FrmBtn == FrBtn5) { iType = Storage.Settings.Instance.PageHomeButton5; }
                        if (FrmBtn == FrBtn6) { iType = Storage.Settings.Instance.PageHomeButton6; }
                        if (FrmBtn == FrBtn7) { iType = Storage.Settings.Instance.PageHomeButton7; }
                        if (FrmBtn == FrBtn8) { iType = Storage.Settings.Instance.PageHomeButton8; }

                        if (iType != MainPageMenuItem.ItemType.Empty)
                        {
                            await MainPage.Instance.NavigateFromMenu(iType);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the camera scanner modally. Its callback passes the decoded text and format,
        /// labelled as coming from the camera, to Barcode.NewCode.
        /// </summary>
        private void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new ZXingBarcodePage((_result) =>
                {
                    Barcode.NewCode(_result.Text, _result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Scans already marked as processed are ignored here, as are RFID and NFC reads.
                if (e.result.processed) { return; }
                if (e.result.type == "RFID" || e.result.type == "NFC") { return; }

                // The handler acts only when MainPage reports the home page as visible; scans
                // taken while another page is shown are ignored here.
                if (MainPage.Instance.IsPageVisible(this))
                {
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        // Akcia po nasnímani čiarového kódu na úvode je vypnutá.
                        if (Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.Disabled)
                        {
                            await DisplayAlert("Nasnímaný čiarový kód", "Akcia po nasnímaní čiarového kódu na úvode je vypnutá.", "Ok");
                        }
                        else if ((Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.WorkPerformance) || e.result.code.StartsWith("111_") || e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_"))
                        {
                            // This branch runs when the home action is WorkPerformance or the code
                            // starts with 111_, 222_ or 666_, even if another action is
                            // configured. Disabled is checked first, so it still blocks these
                            // codes.
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.WorkPerformance);

                            // Only the exact code "111_000" is flagged as processed, and the flag
                            // is set before the scan is forwarded below.
                            if (e.result.code == "111_000") 
                            {
                                e.result.processed = true;
                            }

                            // On Android the code waits 100 ms after navigation before reading the
                            // current page. The scan then goes to the delivery-place page if that
                            // is on top, otherwise to the work-performance page; if neither is
                            // current, the scan goes nowhere.
                            if (Device.RuntimePlatform == Device.Android) { await Task.Delay(100); }
                            if (MainPage.Instance.GetCurrentPage() is PageWorkPerformanceDeliveryPlace iDeliveryPlace) iDeliveryPlace.Barcode_OnChanged(sender, e);
                            else if (MainPage.Instance.GetCurrentPage() is PageWorkPerformance iWorkPerformance) iWorkPerformance.Barcode_OnChanged(sender, e);
                        }
                        else if (Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.Income)
                        {
                            // The Income, IncomeNegative and IncomeDelivery branches differ only
                            // in the menu type passed to NavigateFromMenu. Each forwards the scan
                            // to a PageIncome if that is the current page.
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Income);

                            if (Device.RuntimePlatform == Device.Android) { await Task.Delay(100); }
                            if (MainPage.Instance.GetCurrentPage() is PageIncome iIncome) iIncome.Barcode_OnChanged(sender, e);
                        }
                        else if (Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.IncomeNegative)
                        {
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeNegative);

                            if (Device.RuntimePlatform == Device.Android) { await Task.Delay(100); }
                            if (MainPage.Instance.GetCurrentPage() is PageIncome iIncome) iIncome.Barcode_OnChanged(sender, e);
                        }
                        else if (Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.IncomeDelivery)
                        {
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeDelivery);

                            if (Device.RuntimePlatform == Device.Android) { await Task.Delay(100); }
                            if (MainPage.Instance.GetCurrentPage() is PageIncome iIncome) iIncome.Barcode_OnChanged(sender, e);
                        }
                        else if (Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.Products)
                        {
                            // Products forwards the scan to PageProduct after the same Android
                            // delay; any action value not matched by these branches does nothing.
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Products);

                            if (Device.RuntimePlatform == Device.Android) { await Task.Delay(100); }
                            if (MainPage.Instance.GetCurrentPage() is PageProduct iProduct) iProduct.Barcode_OnChanged(sender, e);
                        }
                        else if (Storage.Settings.Instance.InputDeviceHomeAction == InputDeviceHomeActionType.Attachments)
                        {
                            // Attachments forwards the scan to PageAttachments after the same
                            // Android delay.
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Attachments);

                            if (Device.RuntimePlatform == Device.Android) { await Task.Delay(100); }
                            if (MainPage.Instance.GetCurrentPage() is PageAttachments iAttachments) iAttachments.Barcode_OnChanged(sender, e);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors raised before the work is dispatched to the main thread are logged here.
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
