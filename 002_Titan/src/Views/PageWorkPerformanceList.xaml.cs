/*
 * Shows the logged-in user's work performance records for a date range and job, loaded through an
 * API client into a list view with a total-hours label. The static ActiveFilter holds the current
 * choice and LastUsedFilter a snapshot of the filter behind the last load. FillItems compares the
 * two, plus a local change flag, to decide whether to refetch. OnAppearing copies the filter dates
 * into the date pickers with a guard flag raised, then loads. Date picks and pull-to-refresh force
 * a reload on the main thread.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Titan.Models;
using Titan.Storage;
using Titan.Services;
using ServiceException = Api.Class.ServiceException;

namespace Titan.Views
{
	public partial class PageWorkPerformanceList : ContentPage
    {
        /// <summary>
        /// Sum of totalhours over the loaded records; it is reset to 0 at the start of every
        /// reload.
        /// </summary>
        protected decimal dTotalHours;

        /// <summary>
        /// Static, so the filter outlives page instances, although each constructor overwrites its
        /// dates.
        /// </summary>
        public static Filter ActiveFilter=new Filter();
        /// <summary>
        /// Copy of ActiveFilter taken at the start of each reload; FillItems reloads whenever
        /// ActiveFilter differs from it.
        /// </summary>
        public static Filter LastUsedFilter = new Filter();


        /// <summary>
        /// Set while OnAppearing assigns picker dates in code, so that TxFilter_DateSelected
        /// returns early instead of forcing a reload.
        /// </summary>
        private bool TxFilter_DateSelectedDisabled=false;

        // ak sa maju nacitat maximalne X riadkov
        int iMaxListItemsCount = 50;
        /// <summary>
        /// Filter criteria for the list; JobName is carried along for display but plays no part in
        /// comparison.
        /// </summary>
        public class Filter
        {            
            public DateTime DateFrom { get; set; }
            public DateTime DateTo { get; set; }
            public int JobId { get; set; }
            public string JobName { get; set; }
                        
            /// <summary>
            /// Compares only DateFrom, DateTo and JobId, so a filter differing only in JobName
            /// counts as unchanged; Compare must not be null.
            /// </summary>
            public bool IsChanged(Filter Compare)
		    {
                return
                DateFrom != Compare.DateFrom ||                
                DateTo != Compare.DateTo ||
                JobId != Compare.JobId
                ;
            }

            /// <summary>
            /// Field-by-field copy, so LastUsedFilter does not point at the same object as
            /// ActiveFilter; if it did, IsChanged would always return false.
            /// </summary>
            public Filter Copy()
		    {
                return new Filter()
                {
                    DateFrom = this.DateFrom,
                    DateTo = this.DateTo,
                    JobId  = this.JobId,
                    JobName = this.JobName
                };
            }

        }

        public PageWorkPerformanceList()
		{
			InitializeComponent();

            // The label is only made visible in FillItems when the result count reaches
            // iMaxListItemsCount.
            LblListMaxCount.Text = "zoznam prvých " + iMaxListItemsCount.ToString()+ " záznamov";

            // Clearing the selection raises ItemSelected again with a null item, which the null
            // check returns on, so rows act as taps without staying highlighted.
            LvWorkPerformance.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                LvWorkPerformance.SelectedItem = null;
            };            

            // Restores the saved dates when filter saving is on; otherwise the range runs from day
            // 1 of month 1 of the current year to the last day of the current month.
            if (Settings.Instance.GenerallySaveFilterValues)
            {
                ActiveFilter.DateFrom=Settings.Instance.PageFilterWorkPerformanceListDateFrom;
                ActiveFilter.DateTo = Settings.Instance.PageFilterWorkPerformanceListDateTo;                
            }
            else
            {
                ActiveFilter.DateFrom=new DateTime(DateTime.Now.Year,1,1);
                // Day 1 of the current month plus one month minus one day; when the current month
                // is 3, this gives day 1 of month 4 minus a day, the last day of month 3.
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

                
                // Only the dates are copied and JobId stays 0, so IsChanged is true only when a
                // job is filtered, and the button then shows the edited search icon.
                Filter FilterCompareChanged = new Filter();
                FilterCompareChanged.DateFrom = ActiveFilter.DateFrom;
                FilterCompareChanged.DateTo = ActiveFilter.DateTo;                   

                BtnSearch.IconImageSource = (ActiveFilter.IsChanged(FilterCompareChanged) == false) ? ImageSource.FromFile("img_search_white.png") : ImageSource.FromFile("img_search_edit_white.png");                
                
                // Raises the guard so the picker assignments below do not each trigger a forced
                // reload.
                TxFilter_DateSelectedDisabled = true;
                TxFilterFrom.Date = ActiveFilter.DateFrom;
                TxFilterTo.Date = ActiveFilter.DateTo;
                TxFilter_DateSelectedDisabled = false;



                // Not forced: FillItems reloads only if data changed, the filter changed, or
                // nothing has been loaded yet.
                ThreadHelper.RunOnMainThread(async () =>
                {                    
                    await FillItems(false);
                });
            }
			catch (Exception ex)
			{
                Utility.WriteError(ex.ToString());
            }
        }

        

        public async Task FillItems(bool reload)        
        {
            try
            {
                // Consumes the change flag so the reload it requests happens once.
                if (Titan.Services.LocalData.Changes.WorkPerformance)
                {
                    Titan.Services.LocalData.Changes.WorkPerformance = false;
                    reload = true;
                }
                if (ActiveFilter.IsChanged(LastUsedFilter))
                {
                    reload = true;
                }                
                // A null ItemsSource covers the first load after construction.
                if (reload == true || LvWorkPerformance.ItemsSource==null)
                {
                    try
                    {                        
                        dTotalHours = 0;                        
                        LblListTotalHours.IsVisible = false;

                        LvWorkPerformance.ItemsSource = null;

                        // Snapshot taken before the fetch, so the next unforced call compares
                        // against this filter.
                        LastUsedFilter = ActiveFilter.Copy();

                        // Settings are written only for dates that differ from the stored values.
                        if (Titan.Storage.Settings.Instance.GenerallySaveFilterValues)
                        {
                            if (Settings.Instance.PageFilterWorkPerformanceListDateFrom != ActiveFilter.DateFrom)
                            {
                                Settings.Instance.PageFilterWorkPerformanceListDateFrom = ActiveFilter.DateFrom;                                
                            }
                            if (Titan.Storage.Settings.Instance.PageFilterWorkPerformanceListDateTo != ActiveFilter.DateTo)
                            {
                                Settings.Instance.PageFilterWorkPerformanceListDateTo = ActiveFilter.DateTo;                                
                            }                            
                        }
                        
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(100);
                        }                        

                        // Filtered by date range, the logged user's id and JobId.
                        var dataWorkPerformance = new Api.ServiceClient.WorkPerformance().GetList(ActiveFilter.DateFrom, ActiveFilter.DateTo, App.Instance.Logged.user.id, ActiveFilter.JobId);


                        // One pass sums the hours and gives records with no stop time the current
                        // time, so open records show elapsed time.
                        dataWorkPerformance.ForEach(item =>
                        {                            
                            dTotalHours += item.totalhours;

                            // v pripade ze je otvoreny tak zobrazim aktualny cas
                            if (item.stop == DateTime.MinValue)
                            {
                                item.stop = DateTime.Now;
                            }                                
                        });
                        
                        // Records with 1.5 and 2.25 hours give the label "3.75"; a zero total
                        // leaves the label hidden.
                        if (dTotalHours > 0)
                        {
                            LblListTotalHours.Text = "celkový čas: "+dTotalHours.ToString("0.00")+" hodín";
                            LblListTotalHours.IsVisible = true;
                        }
                        
                        LvWorkPerformance.ItemsSource = dataWorkPerformance;
                        // Fixed 80 units per row plus 5, so 12 records request a height of 965.
                        LvWorkPerformance.HeightRequest = System.Convert.ToDouble((dataWorkPerformance.Count * 80)) + 5;



                        // Shown when 50 or more records came back.
                        LblListMaxCount.IsVisible = (dataWorkPerformance.Count>= iMaxListItemsCount);

                        // The loading indicator is switched off after the first successful load
                        // only.
                        if (AiInitialize.IsVisible == true)
                        {
                            AiInitialize.IsVisible = false;
                            AiInitialize.IsRunning = false;
                        }
                    }
                    catch (ServiceException sEx)
                    {
                        // API errors go to the shared alert helper; any other failure shows a
                        // generic alert below.
                        Utility.ApiExceptionAlert(sEx);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
                // Ends the pull-to-refresh spinner even when no reload was needed.
                if (LvWorkPerformance.IsRefreshing)
                {
                    LvWorkPerformance.EndRefresh();
                }

            }
			catch (Exception ex)
			{
                Utility.WriteError(ex.ToString());
            }
        }
        


        /// <summary>
        /// Pull-to-refresh always forces a reload.
        /// </summary>
        async void LvWorkPerformance_Refreshing(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems(true);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }        

        /// <summary>
        /// Handles both date pickers and writes the chosen date into ActiveFilter before forcing a
        /// reload.
        /// </summary>
        void TxFilter_DateSelected(object sender, DateChangedEventArgs e)
		{
            try
            {
                if (TxFilter_DateSelectedDisabled == true)
                {
                    return;
                }

                // Checks which picker raised the event, so only the matching bound of the range
                // changes.
                if (sender is DatePicker && (DatePicker)sender == TxFilterFrom)
                {
                    ActiveFilter.DateFrom = TxFilterFrom.Date;                    
                }
                if (sender is DatePicker && (DatePicker)sender == TxFilterTo)
                {
                    ActiveFilter.DateTo = TxFilterTo.Date;                    
                }

                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems(true);
                });
            }
			catch (Exception ex)
			{
                Utility.WriteError(ex.ToString());
            }
        }

		void EditItem (int id)
		{
        }

        /// <summary>
        /// Opens the filter page modally; when the page appears again, OnAppearing applies any
        /// filter change.
        /// </summary>
        void BtnSearch_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new PageWorkPerformanceListFilter()));                
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }            
        }

        /// <summary>
        /// Goes to the work performance entry of the main menu to add a record.
        /// </summary>
        void BtnAddWorkPerformance_Clicked(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.WorkPerformance);
                });

            }
			catch (Exception ex)
			{
                Utility.WriteError(ex.ToString());
            }
            

        }


    }
}
