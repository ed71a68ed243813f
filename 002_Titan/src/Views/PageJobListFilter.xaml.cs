/*
 * Edits the job list's shared filter, PageJobList.ActiveFilter, from a modal form. The constructor
 * copies the filter's current values into the controls. Save writes them back, Reset replaces the
 * filter with a fresh one, and Cancel leaves it untouched. A company chosen through the finder is
 * held in iCompanyId and reaches the filter only when Save is pressed.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageJobListFilter : ContentPage
    {
        /// <summary>
        /// Starts with the filter's company and changes only through the finder callback, so Cancel
        /// drops a newly picked company.
        /// </summary>
        private int iCompanyId = PageJobList.ActiveFilter.CompanyId;

        public PageJobListFilter()
        {
            try
            {
                InitializeComponent();
                // Must run before State is matched below, because it fills the ItemsSource that
                // the match searches.
                FillStateList();
                DpFilterFrom.Date = PageJobList.ActiveFilter.DateFrom;
                DpFilterTo.Date = PageJobList.ActiveFilter.DateTo;
                TxNumber.Text = PageJobList.ActiveFilter.Number;
                TxCompanyName.Text = PageJobList.ActiveFilter.CompanyName;
                // A negative State selects index 0. Otherwise the item whose Value string equals
                // State.ToString() is chosen, and an unmatched state, such as 7, falls back to the
                // first item.
                if (
                    PageJobList.ActiveFilter.State >= 0 &&
                    PckState.ItemsSource != null &&
                    PckState.ItemsSource is System.Collections.Generic.List<Models.PickerItem>
                    )
                    PckState.SelectedItem = (PckState.ItemsSource as System.Collections.Generic.List<Models.PickerItem>).Find(item => item.Value == PageJobList.ActiveFilter.State.ToString()) ?? (PckState.ItemsSource as System.Collections.Generic.List<Models.PickerItem>)[0];
                else
                    PckState.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #region List methode

        public void FillStateList()
        {
            try
            {
                // The Items list is cleared before ItemsSource is assigned.
                PckState.Items.Clear();
                var lStates = new System.Collections.Generic.List<Models.PickerItem>();
                // Each item's first argument is the string that Save converts into the filter's
                // State, so a new state needs its number added here.
                lStates.AddRange(new[]
                {
                    new Models.PickerItem("-1", "Všetko", ""),
                    new Models.PickerItem("0", "Dopyt", ""),
                    new Models.PickerItem("6", "Ponúknutá", ""),
                    new Models.PickerItem("1", "Aktívna", ""),
                    new Models.PickerItem("2", "V realizácii", ""),
                    new Models.PickerItem("3", "Ukončená", ""),
                    new Models.PickerItem("5", "Hotová", ""),
                    new Models.PickerItem("4", "Rezignovaná", "")
                });
                PckState.ItemsSource = lStates;
                PckState.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #endregion

        #region Form method

        private void BtnReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Replaces the whole filter object instead of editing it, then sets a default
                // range that runs from 1 January to the last day of the current month. The form's
                // controls are not read.
                PageJobList.ActiveFilter = new PageJobList.Filter();
                PageJobList.ActiveFilter.DateFrom = new DateTime(DateTime.Now.Year, 1, 1);
                // The first of the month plus one month, minus one day, gives the month's last
                // day. For February in a leap year, 1 Feb becomes 1 Mar and then 29 Feb.
                PageJobList.ActiveFilter.DateTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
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
                PageJobList.ActiveFilter.DateFrom = DpFilterFrom.Date;
                PageJobList.ActiveFilter.DateTo = DpFilterTo.Date;
                PageJobList.ActiveFilter.Number = TxNumber.Text;
                PageJobList.ActiveFilter.CompanyId = iCompanyId;
                PageJobList.ActiveFilter.CompanyName = TxCompanyName.Text;
                // With no PickerItem selected, the previous State is kept.
                if (PckState.SelectedItem != null && PckState.SelectedItem is Models.PickerItem)
                    PageJobList.ActiveFilter.State = (PckState.SelectedItem as Models.PickerItem).Value.ToInt();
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
                // The callback updates only the page's id field and the company name text, and the
                // filter changes only when Save is pressed.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Company, result =>
                {
                    iCompanyId = result.id;
                    TxCompanyName.Text = result.name;
                })));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #endregion
    }
}
