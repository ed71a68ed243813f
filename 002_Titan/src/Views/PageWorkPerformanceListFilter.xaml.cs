/*
 * Edits the shared filter held in PageWorkPerformanceList.ActiveFilter from a modal page. The
 * constructor copies its dates and job name into the controls, and a job picked through PageFinder
 * is kept in the page's own fields. Save writes those values back into the filter, Reset replaces
 * the filter with a default date range, and Cancel writes nothing. Save, Reset and Cancel each
 * close the modal.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWorkPerformanceListFilter : ContentPage
    {
        /// <summary>
        /// These fields start from the filter's current job and are changed only by the finder
        /// callback, so a job picked here reaches the filter only if Save runs.
        /// </summary>
        private int iJobId = PageWorkPerformanceList.ActiveFilter.JobId;
        private string sJobName = PageWorkPerformanceList.ActiveFilter.JobName;
        public PageWorkPerformanceListFilter()
        {
            try
            {
                InitializeComponent();
                this.DpFilterFrom.Date = PageWorkPerformanceList.ActiveFilter.DateFrom;
                this.DpFilterTo.Date = PageWorkPerformanceList.ActiveFilter.DateTo;
                this.TxJobName.Text = PageWorkPerformanceList.ActiveFilter.JobName;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The new filter runs from January 1 of this year to the last day of this month.
                // Day 1 of the month, plus one month, minus one day gives day 30 in a 30-day
                // month. The job fields keep their defaults.
                PageWorkPerformanceList.ActiveFilter = new PageWorkPerformanceList.Filter() { DateFrom = new DateTime(DateTime.Now.Year, 1, 1), DateTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1) };
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The existing filter object is changed in place rather than replaced.
                PageWorkPerformanceList.ActiveFilter.DateFrom = this.DpFilterFrom.Date;
                PageWorkPerformanceList.ActiveFilter.DateTo = this.DpFilterTo.Date;
                PageWorkPerformanceList.ActiveFilter.JobId = iJobId;
                PageWorkPerformanceList.ActiveFilter.JobName = sJobName;
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        void BtnJobFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The callback updates only the local fields and the text box, not the shared
                // filter.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Job, (PageFinder.Result result) =>
                {
                    iJobId = result.id;
                    sJobName = result.name;
                    this.TxJobName.Text = sJobName;
                })));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
