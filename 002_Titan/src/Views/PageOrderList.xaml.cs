/*
 * Displays a list of orders fetched through the order service client and filtered by a shared
 * static filter. The constructor wires row selection and the two date pickers, and seeds the date
 * range from saved settings or from defaults. OnAppearing copies the filter dates into the pickers
 * with their handler muted, then calls FillItems. FillItems reloads only when local order data is
 * flagged as changed, the filter differs from the last loaded snapshot, a reload is forced, or no
 * list is loaded yet. Picking a date or pulling to refresh forces a reload, tapping a row opens
 * that order, and the search button opens a filter page.
 */
using System;
using Titan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageOrderList : ContentPage
    {
        /// <summary>
        /// Holds the list criteria. CompanyName and JobName are carried along by Copy but ignored
        /// by IsChanged, so a change to a display name alone never triggers a reload.
        /// </summary>
        public class Filter
        {
            public DateTime DateFrom { get; set; }
            public DateTime DateTo { get; set; }
            public string Number { get; set; }
            public int Type { get; set; }
            public int CompanyId { get; set; }
            public string CompanyName { get; set; }
            public int JobId { get; set; }
            public string JobName { get; set; }

            /// <summary>
            /// Compare must not be null. Number is compared by string value, so two null numbers
            /// count as equal.
            /// </summary>
            public bool IsChanged(Filter Compare) => this.DateFrom != Compare.DateFrom
                                                  || this.DateTo != Compare.DateTo
                                                  || this.Type != Compare.Type
                                                  || this.Number != Compare.Number
                                                  || this.CompanyId != Compare.CompanyId
                                                  || this.JobId != Compare.JobId;

            /// <summary>
            /// Field-by-field copy. Strings are immutable, so later assignments to the source do
            /// not affect the copy.
            /// </summary>
            public Filter Copy() => new Filter()
            {
                DateFrom = this.DateFrom,
                DateTo = this.DateTo,
                Number = this.Number,
                Type = this.Type,
                CompanyId = this.CompanyId,
                CompanyName = this.CompanyName,
                JobId = this.JobId,
                JobName = this.JobName
            };
        }

        /// <summary>
        /// Static, so every instance of this page shares it. Each constructor call overwrites its
        /// dates.
        /// </summary>
        public static Filter ActiveFilter = new Filter();

        /// <summary>
        /// Snapshot of the filter used for the last load. It starts with default dates, so the
        /// first FillItems after the constructor sets real dates sees a change and reloads.
        /// </summary>
        public static Filter LastUsedFilter = new Filter();

        /// <summary>
        /// While true, TxFilter_DateSelected ignores events, so dates set by code in OnAppearing do
        /// not start extra loads.
        /// </summary>
        private bool TxFilter_DateSelectedDisabled = false;

        /// <summary>
        /// Used only for the label text and for the check that shows the label. It does not limit
        /// the request made here.
        /// </summary>
        private int iMaxListItemsCount = 50;

        // ####################################################################### Page main ####################################################################### 

        /// <summary>
        /// Page main constructor
        /// </summary>
        public PageOrderList()
        {
            // Must run first because the named controls used below are created by it.
            this.InitializeComponent();

            this.LblListMaxCount.Text = "zoznam prvých " + iMaxListItemsCount.ToString() + " záznamov";

            this.LvOrder.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with null, and this
                // check ends that second call.
                if (e.SelectedItem == null)
                    return;
                var SelectedItem = e.SelectedItem;
                // Clearing the selection lets the same row be tapped again later.
                this.LvOrder.SelectedItem = null;
                this.EditItem(((Api.Class.Order)SelectedItem).id);
            };

            // With saved values off, the range runs from 1 January of the current year to the last
            // day of the current month. For any day in a 30-day month, first of month plus one
            // month minus one day gives its 30th.
            if (Titan.Storage.Settings.Instance.GenerallySaveFilterValues)
            {
                ActiveFilter.DateFrom = Titan.Storage.Settings.Instance.PageFilterOrderListDateFrom;
                ActiveFilter.DateTo = Titan.Storage.Settings.Instance.PageFilterOrderListDateTo;
            }
            else
            {
                ActiveFilter.DateFrom = new DateTime(DateTime.Now.Year, 1, 1); //prvý deň aktuálneho roka
                ActiveFilter.DateTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1); //posledný deň aktuálneho mesiaca
            }

            this.TxFilterFrom.DateSelected += this.TxFilter_DateSelected;
            this.TxFilterTo.DateSelected += this.TxFilter_DateSelected;
        }

        /// <summary>
        /// Page main on visible
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                //************************
                Filter LocalFilter = new Filter();
                // Only dates and type are copied, so IsChanged is true exactly when Number,
                // CompanyId or JobId differ from their defaults. The icon then switches to the
                // edit variant.
                LocalFilter.DateFrom = ActiveFilter.DateFrom;
                LocalFilter.DateTo = ActiveFilter.DateTo;
                LocalFilter.Type = ActiveFilter.Type;
                this.BtnSearch.IconImageSource = ActiveFilter.IsChanged(LocalFilter) ? Xamarin.Forms.ImageSource.FromFile("img_search_edit_white.png") : Xamarin.Forms.ImageSource.FromFile("img_search_white.png");
                this.Title = ActiveFilter.Type == 0 ? "Odberateľské objednávky" : "Dodávateľské objednávky";
                this.TxFilter_DateSelectedDisabled = true;
                this.TxFilterFrom.Date = ActiveFilter.DateFrom;
                this.TxFilterTo.Date = ActiveFilter.DateTo;
                this.TxFilter_DateSelectedDisabled = false;
                // The load is not awaited, so OnAppearing returns before the list is filled.
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await this.FillItems(false);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        
        /// <summary>
        /// Načíta položky zoznamu
        /// </summary>
        public async System.Threading.Tasks.Task FillItems(bool reload)
        {
            try
            {
                if (Titan.Services.LocalData.Changes.Order)
                {
                    // The flag is reset here, so one data change causes only one reload.
                    Titan.Services.LocalData.Changes.Order = false;
                    reload = true;
                }

                if (ActiveFilter.IsChanged(LastUsedFilter))
                    reload = true;

                if (reload || this.LvOrder.ItemsSource == null)
                {
                    try
                    {
                        this.LvOrder.ItemsSource = null;
                        // The snapshot is taken before the request. If the request fails,
                        // ItemsSource stays null, so the next call still reloads even with an
                        // unchanged filter.
                        LastUsedFilter = ActiveFilter.Copy();

                        //ulož aktuálne hodnoty fiter dátumov
                        if (Titan.Storage.Settings.Instance.GenerallySaveFilterValues)
                        {
                            // Each setting is written only when its value differs, so unchanged
                            // dates are not stored again.
                            if (Titan.Storage.Settings.Instance.PageFilterOrderListDateFrom != ActiveFilter.DateFrom)
                                Titan.Storage.Settings.Instance.PageFilterOrderListDateFrom = ActiveFilter.DateFrom;
                            if (Titan.Storage.Settings.Instance.PageFilterOrderListDateTo != ActiveFilter.DateTo)
                                Titan.Storage.Settings.Instance.PageFilterOrderListDateTo = ActiveFilter.DateTo;
                        }

                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                            await System.Threading.Tasks.Task.Delay(100);

                        // The result is used directly without await. Its Count drives the height
                        // and the label below.
                        var model = (new Api.ServiceClient.Order()).GetList(ActiveFilter.Type, ActiveFilter.DateFrom, ActiveFilter.DateTo, ActiveFilter.JobId, ActiveFilter.CompanyId, ActiveFilter.Number);
                        this.LvOrder.ItemsSource = model;
                        // Each row gets 80 units plus 5 extra; for example, 50 orders give 4005.
                        this.LvOrder.HeightRequest = Convert.ToDouble(model.Count * 80) + 5;
                        // For example, 50 rows show the label and 49 hide it.
                        this.LblListMaxCount.IsVisible = model.Count >= this.iMaxListItemsCount;
                        // The initial activity indicator is hidden only after the first successful
                        // load.
                        if (this.AiInitialize.IsVisible)
                        {
                            this.AiInitialize.IsVisible = false;
                            this.AiInitialize.IsRunning = false;
                        }
                    }
                    catch (Api.Class.ServiceException ex)
                    {
                        // Service errors go to the shared alert helper, while any other error
                        // shows a generic message.
                        Utility.ApiExceptionAlert(ex);
                    }
                    catch (Exception ex)
                    {
                        await this.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
                // Runs whether or not a reload happened or failed, so the pull-to-refresh spinner
                // always stops.
                if (this.LvOrder.IsRefreshing)
                    this.LvOrder.EndRefresh();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        // ####################################################################### UI ####################################################################### 
        private async void LvOrder_Refreshing(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    // Passing true forces a reload even when the filter and data flags are
                    // unchanged.
                    await this.FillItems(true);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void TxFilter_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                //podmienka je na to aby sa vyhol blesk chybe ktorá nastáva pri inicializácií page od dátumu 1.1.2000 do dátumu Datetime.Now
                if (this.TxFilter_DateSelectedDisabled)
                    return;

                // Whichever picker raised the event updates its own end of the range, and a forced
                // reload follows.
                if (sender is DatePicker && (DatePicker)sender == this.TxFilterFrom) { PageOrderList.ActiveFilter.DateFrom = this.TxFilterFrom.Date; }
                if (sender is DatePicker && (DatePicker)sender == this.TxFilterTo) { PageOrderList.ActiveFilter.DateTo = this.TxFilterTo.Date; }
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await this.FillItems(true);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Finds the navigation page for orders and calls Edit on its current page, cast to
        /// PageOrder. A failure there is logged, and navigation to the order page still happens
        /// afterwards.
        /// </summary>
        private void EditItem(int id)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        //pre konkrétny item v detaile
                        var NavPage = MainPage.Instance.GetNavigationPage(MainPageMenuItem.ItemType.Order);
                        if (NavPage != null)
                            ((PageOrder)NavPage.CurrentPage).Edit(id);
                    }
                    catch (Exception ExDetails)
                    {
                        Utility.WriteError(ExDetails.ToString());
                    }
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Order);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnSearch_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The filter page is wrapped in its own NavigationPage and shown modally over this
                // one.
                this.Navigation.PushModalAsync(new NavigationPage(new PageOrderListFilter()));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        // #################################################################################################################################################### 
    }
}
