using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Titan.Storage;
using Titan.Services;
using Titan.Models;
using BarcodeZXing;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Partner = Api.Class.Partner;
using ServiceException = Api.Class.ServiceException;
using WorkPerformance = Api.Class.WorkPerformance;
using static Api.Class.WorkPerformance;
using System.Net;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAttendanceSystem : ContentPage
    {
        private int iDefaultKindID;
        private int iSelectedKindID;
        private string sDefaultKindName = string.Empty;
        private string sDefaultTitle = string.Empty;
        private string sSelectedKindName = string.Empty;
        private double dActivityTimer = 30;
        private Color cGreen = Color.FromHex("2ecc71");
        private Color cRed = Color.FromHex("c0392b");
        private Color cYellow = Color.FromHex("ffff3a");

        public PageAttendanceSystem()
        {
            try
            {
                this.InitializeComponent();

                Barcode.Changed += this.Barcode_OnChanged;

                try
                {
                    this.ToolbarItems.Remove(this.ToolbarItems.Where(t => t.StyleId == "BtnZoomOut").First());
                    this.ToolbarItems.Remove(this.ToolbarItems.Where(t => t.StyleId == "BtnZoomIn").First());
                }
                catch { }

                this.FillActivity(false);

                try
                {
                    this.sDefaultTitle = this.Title;

                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        try
                        {
                            ThreadHelper.RunOnMainThread(() =>
                            {
                                this.Title = DateTime.Now.ToString("HH:mm:ss") + " - " + this.sDefaultTitle;
                            });
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteError(ex.ToString());
                        }

                        return true;
                    });
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }

                try
                {
                    Device.StartTimer(TimeSpan.FromSeconds(this.dActivityTimer), () =>
                    {
                        try
                        {
                            this.FillActivity(true);
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteError(ex.ToString());
                        }

                        return true;
                    });
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                if (LocalData.Changes.AttendanceSystem)
                {
                    LocalData.Changes.AttendanceSystem = false;
                    this.FillItems();
                }

                this.FrmReadBarcode.IsVisible = !Settings.Instance.AttendanceSystemHideButtonCamera;
                this.FrmEntryPIN.IsVisible = !Settings.Instance.AttendanceSystemHideButtonEntryPIN;

                this.SvActivity.IsVisible = Settings.Instance.AttendanceSystemShowActivity;
                this.SvKindList.Padding = (Settings.Instance.AttendanceSystemShowActivity) ? new Thickness(5, 50, 5, 15) : new Thickness(5, 5, 5, 15);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void FillItems()
        {
            try
            {
                try
                {
                    List<WorkPerformanceKind> iKindList = new Api.ServiceClient.WorkPerformance().GetKindList();
                    if (iKindList != null && iKindList.Count > 0)
                    {
                        List<WorkPerformanceKindCustom> lSourceKindItems = new List<WorkPerformanceKindCustom>();
                        iKindList.FindAll(item => item.attendance).ForEach(item =>
                        {
                            lSourceKindItems.Add((WorkPerformanceKindCustom)new WorkPerformanceKindCustom().Load(item));
                        });

                        if (lSourceKindItems.Count > 0)
                        {
                            this.iDefaultKindID = lSourceKindItems.First().id;
                            this.sDefaultKindName = lSourceKindItems.First().name;

                            this.iSelectedKindID = this.iDefaultKindID;
                            this.sSelectedKindName = this.sDefaultKindName;

                            if (iSelectedKindID > 0)
                            {
                                (lSourceKindItems.FindLast(i => i.id == iSelectedKindID)
                                ?? new WorkPerformanceKindCustom()).styleGridBackground = WorkPerformanceKindCustom.backgroundSelected;
                            }

                            if (this.BindingContext != null)
                            {
                                this.BindingContext = null;

                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    await Task.Delay(100);
                                }
                            }

                            this.BindingContext = new BindingContextSource
                            {
                                kinddefault = lSourceKindItems.FindLast(i => i.id == iSelectedKindID),
                                kindlist = lSourceKindItems.FindAll(i => !(i.id == iSelectedKindID))
                            };
                        }
                    }
                }
                catch (ServiceException svex)
                {
                    Utility.ApiExceptionAlert(svex);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    return;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillActivity(bool bTimer)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await this.FillActivityAsync(bTimer);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async Task FillActivityAsync(bool bTimer)
        {
            try
            {
                if (!Settings.Instance.AttendanceSystemShowActivity)
                {
                    return;
                }

                if (App.Instance.Logged.user.id == 0)
                {
                    return;
                }

                if (bTimer && !MainPage.Instance.IsPageVisible(this))
                {
                    return;
                }

                try
                {
                    List<WorkPerformanceActivity> iActivityList = new Api.ServiceClient.WorkPerformance().GetActivityList(0, true);
                    if (iActivityList != null)
                    {
                        ThreadHelper.RunOnMainThread(async () =>
                        {
                            this.SlActivity.Children.Clear();
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await Task.Delay(100);
                            }

                            List<string> lUserNameList = iActivityList.Select(item => item.user).Distinct().ToList();
                            foreach (var sUserName in lUserNameList)
                            {
                                string sUserNameShort = string.Empty;
                                try
                                {
                                    string[] lFirstLast = sUserName.Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Split(' ');
                                    if (lFirstLast.Length > 1)
                                    {
                                        if (lFirstLast[1].Length >= 2)
                                        {
                                            sUserNameShort += lFirstLast[1].Substring(0, 2);
                                        }

                                        if (lFirstLast[0].Length >= 1)
                                        {
                                            sUserNameShort += lFirstLast[0].Substring(0, 1);
                                        }
                                    }
                                    else
                                    {
                                        if (sUserName.Length >= 3)
                                        {
                                            sUserNameShort = sUserName.Substring(0, 3);
                                        }
                                    }
                                }
                                catch { }

                                DateTime dStart = DateTime.MinValue;
                                try
                                {
                                    if (iActivityList.FindAll(item => item.job_number == string.Empty && item.user == sUserName).Count > 0)
                                    {
                                        dStart = iActivityList.FindAll(item => item.job_number == string.Empty && item.user == sUserName).First().start;
                                    }

                                    if (dStart == DateTime.MinValue)
                                    {
                                        if (iActivityList.FindAll(item => item.user == sUserName).Count > 0)
                                        {
                                            dStart = iActivityList.FindAll(item => item.user == sUserName).First().start;
                                        }
                                    }
                                }
                                catch { }

                                if (dStart > DateTime.MinValue && dStart < DateTime.Now)
                                {
                                    sUserNameShort += Environment.NewLine + dStart.FormatTimeSpan(DateTime.Now, 2);
                                }

                                this.SlActivity.Children.Add(new Label
                                {
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    Margin = new Thickness(0, 0, 2, 0),
                                    WidthRequest = 40,
                                    HeightRequest = 40,
                                    TextColor = Color.White,
                                    BackgroundColor = Color.FromHex("00A714"),
                                    FontAttributes = FontAttributes.Bold,
                                    FontSize = 12,
                                    Text = sUserNameShort.ToUpper()
                                });
                            }
                        });
                    }

                    return;
                }
                catch (ServiceException svex)
                {
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void TapItemsGrid_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is Grid && ((Grid)sender).BindingContext != null && ((Grid)sender).BindingContext is WorkPerformanceKindCustom)
                {
                    this.iSelectedKindID = ((WorkPerformanceKindCustom)((Grid)sender).BindingContext).id;
                    this.sSelectedKindName = ((WorkPerformanceKindCustom)((Grid)sender).BindingContext).name;

                    if (this.BindingContext != null && this.BindingContext is BindingContextSource)
                    {
                        var bindingContext = (BindingContextSource)this.BindingContext;

                        bindingContext.kinddefault.styleGridBackground = WorkPerformanceKindCustom.backgroundDefault;

                        bindingContext.kindlist.ForEach(i => i.styleGridBackground = WorkPerformanceKindCustom.backgroundDefault);
                        (bindingContext.kindlist.FindLast(i => i.id == iSelectedKindID)
                        ?? new WorkPerformanceKindCustom()).styleGridBackground = WorkPerformanceKindCustom.backgroundSelected;

                        if (bindingContext.kinddefault.id == iSelectedKindID)
                        {
                            bindingContext.kinddefault.styleGridBackground = WorkPerformanceKindCustom.backgroundSelected;
                        }

                        this.BindingContext = null;

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(100);
                        }

                        this.BindingContext = bindingContext;

                        if (Settings.Instance.AttendanceSystemItemAction == Settings.AttendanceSystemItemActionType.StartCamera)
                        {
                            this.BtnReadBarcode_Clicked(null, null);
                        }

                        if (Settings.Instance.AttendanceSystemItemAction == Settings.AttendanceSystemItemActionType.EntryPIN)
                        {
                            this.BtnEntryPIN_Clicked(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnEntryPIN_Clicked(object sender, EventArgs e)
        {
            try
            {
                var oPage = Utility.GetActiveModalPage();
                if (oPage != null && oPage is PageEntryPIN)
                {
                    return;
                }

                this.Navigation.PushModalAsync(new PageEntryPIN(pin =>
                {
                    Task.Run(async () => { await this.BtnEntryPIN_OnChangedAsync(pin); });
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async Task BtnEntryPIN_OnChangedAsync(string pin)
        {
            try
            {
                ThreadHelper.RunOnMainThread(() =>
                {
                    this.ShowPopupState(this.cYellow, "ČAKAJTE", "Overovanie PIN kódu");
                });

                try
                {
                    Partner iPartner = new Api.ServiceClient.Partner().GetByPIN(pin);
                    if (iPartner.id > 0)
                    {
                        this.StartStopWorkPerformance(iPartner);
                    }
                }
                catch (ServiceException svex)
                {
                    if (svex.Status == HttpStatusCode.NotFound)
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            this.ShowPopupState(this.cRed, "STOP", "Chybný PIN!");
                        });
                    }
                    else
                    {
                        Utility.ApiExceptionAlert(svex);
                    }
                }
                catch (Exception ex)
                {
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        this.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
                    #if DEBUG
                        Utility.WriteError(ex.ToString());
                    #endif
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                var oPage = Utility.GetActiveModalPage();
                if (oPage != null && oPage is ZXingBarcodePage)
                {
                    return;
                }

                this.Navigation.PushModalAsync(new ZXingBarcodePage(result =>
                {
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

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
                        var oPage = Utility.GetActiveModalPage();
                        if (oPage != null && oPage is PageEntryPIN)
                        {
                            this.Navigation.PopModalAsync();
                        }
                        if (oPage != null && oPage is ZXingBarcodePage)
                        {
                            this.Navigation.PopModalAsync();
                        }
                    }
                    catch { }

                    e.result.processed = true;
                    Task.Run(async () => { await this.Barcode_OnChangedAsync(e); });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private async Task Barcode_OnChangedAsync(Barcode.BarcodeEventArgs e)
        {
            try
            {
                e.result.processed = true;

                ThreadHelper.RunOnMainThread(() =>
                {
                    this.ShowPopupState(this.cYellow, "ČAKAJTE", "Overovanie karty");
                });

                try
                {
                    Partner iPartner = new Api.ServiceClient.Partner().GetByRFID(e.result.code);
                    if (iPartner.id > 0)
                    {
                        this.StartStopWorkPerformance(iPartner);
                        return;
                    }
                }
                catch (ServiceException svex)
                {
                    if (svex.Status != HttpStatusCode.NotFound)
                    {
                        Utility.ApiExceptionAlert(svex);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        this.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
                    #if DEBUG
                        Utility.WriteError(ex.ToString());
                    #endif
                    return;
                }

                ThreadHelper.RunOnMainThread(() =>
                {
                    this.ShowPopupState(this.cRed, "STOP", "Neznáme ID!");
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void StartStopWorkPerformance(Partner iPartner)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        int iWorkPerformanceID = 0;
                        List<Api.Class.WorkPerformance> lWP = new List<Api.Class.WorkPerformance>();
                        List<Api.Class.WorkPerformance> lWPJob = new List<Api.Class.WorkPerformance>();
                        bool bClose = false;
                        try
                        {
                            lWP = new Api.ServiceClient.WorkPerformance().GetActiveList(iPartner.id);
                            if (lWP.Count > 0)
                            {
                                if (lWP.Where(i => i.id_job == 0).ToList().Count > 0)
                                {
                                    iWorkPerformanceID = lWP.Where(i => i.id_job == 0).ToList().First().id;
                                }
                                lWPJob = lWP.Where(i => i.id_job > 0).ToList();
                            }
                        }
                        catch (Exception GetActiveListEx)
                        {
                            Utility.WriteError(GetActiveListEx.ToString());
                            throw;
                        }

                        if (iWorkPerformanceID > 0) // has started main job
                        {
                            if (lWPJob.Count > 0)
                            {
                                bClose = await this.DisplayAlert("Spustené výkony: " + lWPJob.Count.ToString(), "Chcete spolu s dochádzkou ukončiť všetky spustené výkony? Počet spustených výkonov: " + lWPJob.Count.ToString() + ".", "Áno, ukončiť", "Nie");
                            }

                            if (new Api.ServiceClient.WorkPerformance().Stop(iPartner.id, iWorkPerformanceID).success)
                            {
                                this.ShowPopupState(this.cRed, iPartner.firstname + " " + iPartner.lastname, "STOP");
                            }
                            else
                            {
                                throw new Exception();
                            }

                            if (bClose)
                            {
                                foreach (var wp in lWPJob)
                                {
                                    if (!new Api.ServiceClient.WorkPerformance().Stop(iPartner.id, wp.id).success)
                                    {
                                        var DisplayUnknownJobError = this.DisplayAlert("Neznáma chyba", "Nepodarilo sa ukončiť jeden zo spustených výkonov.", "Ok");
                                        if (!DisplayUnknownJobError.IsCompleted)
                                        {
                                            await DisplayUnknownJobError;
                                        }
                                    }
                                }
                            }
                        }
                        else // has not started job => start selected kind
                        {
                            if (this.iSelectedKindID == 0)
                            {
                                this.ShowPopupState(this.cRed, "CHYBA", "Najskôr vyberte druh výkonu!");
                                return;
                            }

                            WorkPerformance oWP = new WorkPerformance
                            {
                                id_kind = (byte)this.iSelectedKindID,
                                id_user = iPartner.id
                            };
                            if (new Api.ServiceClient.WorkPerformance().Create(oWP).success)
                            {
                                this.ShowPopupState(this.cGreen, iPartner.firstname + " " + iPartner.lastname, this.sSelectedKindName + " - ŠTART");
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        LocalData.Changes.WorkPerformance = true;

                        this.iSelectedKindID = 0;
                        this.sSelectedKindName = string.Empty;

                        if (Settings.Instance.AttendanceSystemAutoUseDefault)
                        {
                            this.iSelectedKindID = this.iDefaultKindID;
                            this.sSelectedKindName = this.sDefaultKindName;
                        }

                        if (this.BindingContext != null && this.BindingContext is BindingContextSource)
                        {
                            var bindingContext = (BindingContextSource)this.BindingContext;

                            bindingContext.kinddefault.styleGridBackground = WorkPerformanceKindCustom.backgroundDefault;

                            bindingContext.kindlist.ForEach(i => i.styleGridBackground = WorkPerformanceKindCustom.backgroundDefault);

                            if (this.iSelectedKindID > 0)
                            {
                                if (bindingContext.kinddefault.id == this.iSelectedKindID)
                                {
                                    bindingContext.kinddefault.styleGridBackground = WorkPerformanceKindCustom.backgroundSelected;
                                }

                                (bindingContext.kindlist.FindLast(i => i.id == iSelectedKindID)
                                ?? new WorkPerformanceKindCustom()).styleGridBackground = WorkPerformanceKindCustom.backgroundSelected;
                            }

                            this.BindingContext = null;

                            if (Device.RuntimePlatform == Device.Android)
                            {
                                var DelayTask = Task.Delay(100);
                                if (!DelayTask.IsCompleted)
                                {
                                    await DelayTask;
                                }
                            }

                            this.BindingContext = bindingContext;
                        }

                        this.FillActivity(false);
                    }
                    catch (ServiceException svex)
                    {
                        Utility.ApiExceptionAlert(svex);
                    }
                    catch (Exception ex)
                    {
                        var DisplayUnknownError = this.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                        if (!DisplayUnknownError.IsCompleted)
                        {
                            await DisplayUnknownError;
                        }
                        
                        #if DEBUG
                            Utility.WriteError(ex.ToString());
                        #endif
                        return;
                    }
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnZoom_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is ToolbarItem)
                {
                    int iZoomLevel = Settings.Instance.AttendanceSystemZoom;

                    if (((ToolbarItem)sender).Id == this.BtnZoomIn.Id)
                    {
                        iZoomLevel++;
                    }
                    else
                    {
                        iZoomLevel--;
                    }

                    if (iZoomLevel < 0)
                    {
                        iZoomLevel = 0;
                    }
                    if (iZoomLevel > 4)
                    {
                        iZoomLevel = 4;
                    }

                    if (iZoomLevel == Settings.Instance.AttendanceSystemZoom)
                    {
                        return;
                    }

                    Settings.Instance.AttendanceSystemZoom = iZoomLevel;

                    this.FillItems();
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnInfo_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.Navigation.PushModalAsync(new NavigationPage(new PageAttendanceSystemInfo()));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void BtnActivityList_Clicked(object sender, EventArgs e)
        {
            try
            {
                var oPage = Utility.GetActiveModalPage();
                if (oPage != null && oPage is PageAttendanceSystemActivity)
                {
                    return;
                }

                await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.AttendanceSystemActivity);
                ((PageAttendanceSystemActivity)((NavigationPage)MainPage.Instance.Detail).CurrentPage).Reset();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #region Items and classes

        private class WorkPerformanceKindCustom : WorkPerformanceKind
        {
            public static Color backgroundDefault => Color.FromHex("34495e");
            public static Color backgroundSelected => Color.FromHex("16a085");

            public WorkPerformanceKindCustom()
            {
                this.styleGridBackground = WorkPerformanceKindCustom.backgroundDefault;
            }

            public Color styleGridBackground { get; set; }

            public int styleGridWidthRequest
            {
                get
                {
                    var value = 0;

                    switch (Settings.Instance.AttendanceSystemZoom)
                    {
                        case 0:
                            value = 80;
                        break;
                        
                        case 1:
                            value = 120;
                        break;

                        case 2:
                            value = 180;
                        break;

                        case 3:
                            value = 250;
                        break;

                        case 4:
                            value = 450;
                        break;
                    }

                    return value;
                }
            }
            public int styleGridHeightRequest
            {
                get
                {
                    var value = 0;

                    switch (Settings.Instance.AttendanceSystemZoom)
                    {
                        case 0:
                            value = 55;
                        break;
                        
                        case 1:
                            value = 80;
                        break;

                        case 2:
                            value = 120;
                        break;

                        case 3:
                            value = 170;
                        break;

                        case 4:
                            value = 300;
                        break;
                    }

                    return value;
                }
            }
            public int styleShortNameFontSize
            {
                get
                {
                    var value = 0;

                    switch (Settings.Instance.AttendanceSystemZoom)
                    {
                        case 0:
                            value = 15;
                        break;
                        
                        case 1:
                            value = 25;
                        break;

                        case 2:
                            value = 30;
                        break;

                        case 3:
                            value = 35;
                        break;

                        case 4:
                            value = 45;
                        break;
                    }

                    return value;
                }
            }
            public int styleNameFontSize
            {
                get
                {
                    var value = 0;

                    switch (Settings.Instance.AttendanceSystemZoom)
                    {
                        case 0:
                            value = 9;
                        break;
                        
                        case 1:
                            value = 11;
                        break;

                        case 2:
                            value = 15;
                        break;

                        case 3:
                            value = 20;
                        break;

                        case 4:
                            value = 25;
                        break;
                    }

                    return value;
                }
            }
        }
        private class BindingContextSource
        {
            public WorkPerformanceKindCustom kinddefault { get; set; }

            public List<WorkPerformanceKindCustom> kindlist { get; set; }
        }

        #endregion

        #region Show state popup

        private int iPopupCloseTime = 0;
        private DateTime dPopupCloseTimeSession = DateTime.Now;

        private void ShowPopupState(Color cStateColor, string sTitle, string sDesc)
        {
            try
            {
                this.LblStateDesc.TextColor = cStateColor;
                this.LblStateDesc.Text = sDesc;

                this.LblStateTitle.Text = sTitle;

                this.AlState.IsVisible = true;
                this.iPopupCloseTime = 5;

                this.UpdatePopupCloseText();

                var dPopupSession = DateTime.Now;
                this.dPopupCloseTimeSession = dPopupSession;

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (dPopupSession != this.dPopupCloseTimeSession)
                    {
                        return false;
                    }

                    this.iPopupCloseTime--;
                    this.UpdatePopupCloseText();

                    if (this.iPopupCloseTime <= 0)
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            this.HidePopupState();
                        });
                    }

                    return this.iPopupCloseTime > 0;
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void UpdatePopupCloseText()
        {
            this.LblStateClose.Text = "Pokračovať (" + this.iPopupCloseTime.ToString() + ")";
        }

        private void HidePopupState()
        {
            try
            {
                this.iPopupCloseTime = 0;
                this.AlState.IsVisible = false;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnPopupStateClose_Tapped(object sender, EventArgs e)
        {
            try
            {
                this.HidePopupState();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #endregion
    }
}
