/*
 * Modal page that edits the static filter shared with PageOrderList. The constructor copies that
 * filter into the controls. Save writes the controls back, Reset replaces the filter with
 * defaults, and Cancel leaves it as it was; each then closes the modal. Job and company ids live
 * in fields because the text boxes show only names. The finder callbacks update those fields, and
 * choosing a job also sets its partner as the company.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageOrderListFilter : ContentPage
    {
        /// <summary>
        /// Seeded from the active filter when the page is created and written back only in Save, so
        /// ids picked through the finders are dropped on Cancel or Reset.
        /// </summary>
        private int iJobId = PageOrderList.ActiveFilter.JobId, iCompanyId = PageOrderList.ActiveFilter.CompanyId;

        public PageOrderListFilter()
        {
            try
            {
                InitializeComponent();

                DpFilterFrom.Date = PageOrderList.ActiveFilter.DateFrom;
                DpFilterTo.Date = PageOrderList.ActiveFilter.DateTo;
                // The filter's Type is stored as the picker's index, so it depends on the order of
                // the picker's items.
                PckType.SelectedIndex = PageOrderList.ActiveFilter.Type;
                TxNumber.Text = PageOrderList.ActiveFilter.Number;
                TxJobName.Text = PageOrderList.ActiveFilter.JobName;
                TxCompanyName.Text = PageOrderList.ActiveFilter.CompanyName;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                PageOrderList.ActiveFilter = new PageOrderList.Filter();
                // The reset range runs from 1 January of the current year to the last day of the
                // current month. The controls are not refreshed because the page closes right
                // after.
                PageOrderList.ActiveFilter.DateFrom = new DateTime(DateTime.Now.Year, 1, 1);
                // First day of this month, plus one month, minus one day. For February in a leap
                // year: 1 Feb becomes 1 Mar, then 29 Feb.
                PageOrderList.ActiveFilter.DateTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);

                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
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

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                PageOrderList.ActiveFilter.DateFrom = DpFilterFrom.Date;
                PageOrderList.ActiveFilter.DateTo = DpFilterTo.Date;
                PageOrderList.ActiveFilter.Type = PckType.SelectedIndex;
                PageOrderList.ActiveFilter.Number = TxNumber.Text;
                PageOrderList.ActiveFilter.JobId = iJobId;
                PageOrderList.ActiveFilter.JobName = TxJobName.Text;
                PageOrderList.ActiveFilter.CompanyId = iCompanyId;
                PageOrderList.ActiveFilter.CompanyName = TxCompanyName.Text;

                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnCompanyFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(
                    PageFinder.SourceType.Company,
                    (PageFinder.Result result) =>
                    {
                        // Choosing a company clears the job, so the filter cannot keep a job that
                        // was chosen under a different company.
                        iJobId = 0;
                        TxJobName.Text = string.Empty;

                        iCompanyId = result.id;
                        TxCompanyName.Text = result.name;
                    }
                )));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnJobFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(
                    PageFinder.SourceType.Job,
                    (PageFinder.Result result) =>
                    {
                        try
                        {
                            // An id of zero or less is treated as no selection, and the fields
                            // stay unchanged.
                            if (result.id > 0)
                            {
                                // The job is fetched again, synchronously, to get its numbers and
                                // its partner.
                                Api.Class.Job data_job = new Api.ServiceClient.Job().GetByID(result.id);
                                if (data_job.id > 0)
                                {
                                    iJobId = data_job.id;
                                    // Uses number_job, or number_demand when that is empty. For an
                                    // empty number_job, number_demand "D12" and name "Pump", the
                                    // result is "D12 - Pump".
                                    TxJobName.Text = (!string.IsNullOrEmpty(data_job.number_job) ? data_job.number_job : data_job.number_demand) + " - " + data_job.name;

                                    // The company follows the chosen job's partner.
                                    iCompanyId = data_job.partner.id;
                                    TxCompanyName.Text = data_job.partner.company;
                                }
                            }
                        }
                        catch (Api.Class.ServiceException exc)
                        {
                            // Service errors are shown to the user; any other error is only
                            // logged.
                            Utility.ApiExceptionAlert(exc);
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteError(ex.ToString());
                        }
                    }
                )));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
