/*
 * Shows a list of jobs fetched from a service client and filtered by a date range plus state,
 * company and number criteria, held in static filters that every instance of the page shares. The
 * constructor sets the filter dates, either from saved settings or from defaults. OnAppearing then
 * syncs the date pickers and the search icon, and asks FillItems for a non-forced load. FillItems
 * refetches only when forced, when the local job-change flag is set, when the active filter
 * differs from the copy last used, or when the list has never been filled. Row selection and the
 * add button switch to the job page through the main page's menu navigation.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Titan.Storage;
using Titan.Models;
using ServiceException = Api.Class.ServiceException;
using Titan.Views;
using Titan.Services;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageJobList : ContentPage
    {

        #region Classes

        /// <summary>
        /// Holds the job list criteria; CompanyName is neither compared by IsChanged nor carried
        /// over by Copy, so changing only it does not count as a change.
        /// </summary>
        public class Filter
        {
            /// <summary>
            /// True when any of the five compared criteria differ; Number uses string value
            /// equality, and Compare must not be null.
            /// </summary>
            public bool IsChanged(Filter Compare)
            {
                return this.DateFrom != Compare.DateFrom ||
                        this.DateTo != Compare.DateTo ||
                        this.State != Compare.State ||
                        this.CompanyId != Compare.CompanyId ||
                        this.Number != Compare.Number;
            }
            /// <summary>
            /// Returns a separate instance, so that LastUsedFilter does not alias ActiveFilter; if
            /// both pointed to one object, IsChanged would never see a difference and filter edits
            /// would not trigger a reload.
            /// </summary>
            public Filter Copy()
            {
                return new Filter
                {
                    DateFrom = this.DateFrom,
                    DateTo = this.DateTo,
                    State = this.State,
                    CompanyId = this.CompanyId,
                    Number = this.Number
                };
            }
            public DateTime DateFrom { get; set; }
            public DateTime DateTo { get; set; }
            public int State { get; set; }
            public int CompanyId { get; set; }
            public string CompanyName { get; set; }
            public string Number { get; set; }
        }

        #endregion



        #region Global defintion

        /// <summary>
        /// Static, so the criteria outlive the page instance and are seen by any code that
        /// references the class.
        /// </summary>
        public static Filter ActiveFilter = new Filter();
        public static Filter LastUsedFilter = new Filter();

        /// <summary>
        /// Result count at or above which the "first N records" label is shown; it also supplies N
        /// in the label text.
        /// </summary>
        private int iMaxListItemsCount = 50;

        #endregion



        #region Action methods

        public PageJobList()
        {
            this.InitializeComponent();

            LblListMaxCount.Text = "zoznam prvých " + iMaxListItemsCount.ToString() + " záznamov";

            // Clearing SelectedItem lets the same row be tapped again; the second ItemSelected
            // event it raises carries null and exits at the first check.
            LvJob.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null) return;
                var item = e.SelectedItem as Api.Class.Job;
                LvJob.SelectedItem = null;
                EditItem(item.id);
            };

            // Only the two dates are set here; State, CompanyId and Number keep whatever the
            // static filter already holds.
            if (Titan.Storage.Settings.Instance.GenerallySaveFilterValues)
            {
                ActiveFilter.DateFrom = Titan.Storage.Settings.Instance.PageFilterJobListDateFrom;
                ActiveFilter.DateTo = Titan.Storage.Settings.Instance.PageFilterJobListDateTo;
            }
            else
            {
                ActiveFilter.DateFrom = new DateTime(DateTime.Now.Year, 1, 1);
                // Last day of the current month: the first of the month plus one month, minus one
                // day, so in a 30-day month this gives day 30.
                ActiveFilter.DateTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
            }

            TxFilterFrom.DateSelected += TxFilter_DateSelected;
            TxFilterTo.DateSelected += TxFilter_DateSelected;
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // The comparison filter has only the dates, so IsChanged is true exactly when
                // State, CompanyId or Number differ from their defaults; in that case the edit
                // variant of the search icon marks extra criteria as active.
                Filter cFilterForCompare = new Filter
                {
                    DateFrom = ActiveFilter.DateFrom,
                    DateTo = ActiveFilter.DateTo
                };
                BtnSearch.IconImageSource = !ActiveFilter.IsChanged(cFilterForCompare) ? ImageSource.FromFile("img_search_white.png") : ImageSource.FromFile("img_search_edit_white.png");


                // Suppresses TxFilter_DateSelected while the pickers are set from code; otherwise
                // each picker change would queue a forced FillItems(true) on top of the non-forced
                // load below.
                TxFilter_DateSelectedDisabled = true;
                this.TxFilterFrom.Date = ActiveFilter.DateFrom;
                this.TxFilterTo.Date = ActiveFilter.DateTo;
                TxFilter_DateSelectedDisabled = false;

                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems(false);
                });


            }
            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }
        }
        /// <summary>
        /// A forced reload with reload = true always refetches; with false it refetches only if one
        /// of the other conditions in the overview holds.
        /// </summary>
        public async Task FillItems(bool reload)
        {
            try
            {
                // The flag is reset here, so one set of changes causes exactly one reload.
                if (LocalData.Changes.Job)
                {
                    LocalData.Changes.Job = false;
                    reload = true;
                }

                if (ActiveFilter.IsChanged(LastUsedFilter))
                {
                    reload = true;
                }

                if (reload || this.LvJob.ItemsSource == null)
                {
                    try
                    {
                        // If the fetch throws, ItemsSource stays null and the next call reloads
                        // even without a filter change, although LastUsedFilter has already been
                        // updated.
                        this.LvJob.ItemsSource = null;
                        LastUsedFilter = ActiveFilter.Copy();

                        if (Titan.Storage.Settings.Instance.GenerallySaveFilterValues)
                        {
                            if (Titan.Storage.Settings.Instance.PageFilterJobListDateFrom != ActiveFilter.DateFrom) Titan.Storage.Settings.Instance.PageFilterJobListDateFrom = ActiveFilter.DateFrom; // ulozim len ked sa zmenia
                            if (Titan.Storage.Settings.Instance.PageFilterJobListDateTo != ActiveFilter.DateTo) Titan.Storage.Settings.Instance.PageFilterJobListDateTo = ActiveFilter.DateTo; // ulozim len ked sa zmenia
                        }

                        if (Device.RuntimePlatform == Device.Android)
                            await Task.Delay(100);

                        // GetList returns a List rather than a Task, so the calling thread waits
                        // until the server answers.
                        List<Api.Class.Job> lJobs = new Api.ServiceClient.Job().GetList(ActiveFilter.DateFrom, ActiveFilter.DateTo, ActiveFilter.State, ActiveFilter.CompanyId, ActiveFilter.Number);
                        this.LvJob.ItemsSource = lJobs;
                        // Each row is counted as 80 units tall, plus 5; for example, 12 jobs give
                        // 12 × 80 + 5 = 965.
                        this.LvJob.HeightRequest = Convert.ToDouble(lJobs.Count * 80) + 5;
                        // For example, 50 results show the label and 49 hide it.
                        LblListMaxCount.IsVisible = (lJobs.Count >= iMaxListItemsCount);

                        // The loading indicator is hidden only after a successful fetch, so after
                        // an error it remains visible.
                        if (AiInitialize.IsVisible)
                        {
                            AiInitialize.IsVisible = false;
                            AiInitialize.IsRunning = false;
                        }
                    }
                    catch (ServiceException e)
                    {
                        Utility.ApiExceptionAlert(e);
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }

                // This runs whether or not a reload took place, and also after a failed fetch.
                if (LvJob.IsRefreshing)
                    LvJob.EndRefresh(); // stopne inak sa nezastavi !                
            }
            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }
        }

        #endregion

        #region Events methods

        /// <summary>
        /// Pull-to-refresh always forces a refetch, whatever the filter state.
        /// </summary>
        private async void LvJob_Refreshing(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems(true);
                });
            }
            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }
        }

        /// <summary>
        /// Set only by OnAppearing around its programmatic picker updates.
        /// </summary>
        private bool TxFilter_DateSelectedDisabled;
        private void TxFilter_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                if (TxFilter_DateSelectedDisabled) return;

                // Only the bound date changes; the reload below is forced even if the picked value
                // equals the filter.
                if (sender is DatePicker && (DatePicker)sender == TxFilterFrom)
                    ActiveFilter.DateFrom = TxFilterFrom.Date;

                if (sender is DatePicker && (DatePicker)sender == TxFilterTo)
                    ActiveFilter.DateTo = TxFilterTo.Date;

                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems(true);
                });
            }
            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }
        }

        /// <summary>
        /// The current page of the job navigation stack is cast to PageJob and told to edit the id.
        /// A failure there is logged, and navigation to the job page happens anyway because it sits
        /// outside the inner try.
        /// </summary>
        private void EditItem(int id)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        NavigationPage np = MainPage.Instance.GetNavigationPage(MainPageMenuItem.ItemType.Job);
                        if (np != null) ((PageJob)np.CurrentPage).Edit(id);
                    }
                    catch (Exception eEx)
                    {
                        Utility.WriteError(eEx.ToString());
                    }
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Job);
                });
            }

            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }

        }

        private void BtnSearch_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The filter page opens modally inside its own NavigationPage; the push is not
                // awaited, so the handler returns at once.
                Navigation.PushModalAsync(new NavigationPage(new PageJobListFilter()));
            }
            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }
        }

        private void BtnAddJob_Clicked(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        NavigationPage np = MainPage.Instance.GetNavigationPage(MainPageMenuItem.ItemType.Job);
                        // Reset runs only when the job page shows a job with an id above zero, so
                        // a job whose id is zero or less is left as it is.
                        if (np != null) if (((PageJob)np.CurrentPage).iJob.id > 0) ((PageJob)np.CurrentPage).Reset();
                    }
                    catch (Exception eEx)
                    {
                        Utility.WriteError(eEx.ToString());
                    }
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Job);

                });
            }

            catch (Exception eEx)
            {
                Utility.WriteError(eEx.ToString());
            }

        }


        #endregion
    }
}
