/*
 * Runs a modal search page: the user types a keyword and presses search, the list fills with
 * matches for the source type given at construction, and tapping a row passes its id, name and
 * note to the caller's callback and closes the page. Online, the keyword goes to the server finder
 * for that type. Offline, and only when offline mode is enabled in settings, jobs and devices are
 * matched against locally stored lists. Exceptions are caught inside each handler and logged or
 * shown as an alert, so none leave the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageFinder : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read by every search to pick the server finder or the
        /// local list.
        /// </summary>
        private SourceType eSourceType;

        /// <summary>
        /// The callback is captured by the selection handler and runs only for a non-null
        /// selection, so closing through cancel gives the caller nothing. Errors during
        /// construction are logged and not rethrown.
        /// </summary>
        public PageFinder(SourceType eSourceType, Action<PageFinder.Result> eCallback)
        {
            try
            {
                this.InitializeComponent();

                this.eSourceType = eSourceType;

                this.LvItems.ItemSelected += delegate(object sender, SelectedItemChangedEventArgs e)
                {
                    // ItemSelected also fires with a null item when the selection is cleared;
                    // those events are ignored.
                    if (e.SelectedItem == null) return;

                    // Copies the three fields of the selected Finder row into a new Result for the
                    // caller.
                    eCallback(new PageFinder.Result()
                    {
                        id = ((Api.Class.Finder)e.SelectedItem).id,
                        name = ((Api.Class.Finder)e.SelectedItem).name,
                        note = ((Api.Class.Finder)e.SelectedItem).note
                    });

                    // Reuses the cancel handler to pop the modal after the callback has run; that
                    // handler ignores its null arguments.
                    this.BtnCancel_Clicked(null, null);
                };
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Puts focus in the keyword box each time the page appears.
                this.TxKeyword.Focus();
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private async void TxKeyword_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // An empty keyword clears the list instead of searching.
                if (string.IsNullOrEmpty(this.TxKeyword.Text))
                {
                    LvItems.ItemsSource = null;
                    return;
                }

                try
                {
                    // Starts empty, so a type with no matching branch (such as Tlgp, or any type
                    // other than Job and Device offline) shows an empty list, as does an offline
                    // search with offline mode disabled.
                    List<Api.Class.Finder> iFinderItems = new List<Api.Class.Finder>();

                    if (App.Instance.IsOnline)
                    {
                        // Each type calls its own finder with the raw keyword; a ServiceException
                        // from any of them is routed to ApiExceptionAlert below.
                        if (this.eSourceType == SourceType.Company) iFinderItems = new Api.ServiceClient.Finder().Company(this.TxKeyword.Text);
                        if (this.eSourceType == SourceType.Job) iFinderItems = new Api.ServiceClient.Finder().Job(this.TxKeyword.Text);
                        if (this.eSourceType == SourceType.Product) iFinderItems = new Api.ServiceClient.Finder().Product(this.TxKeyword.Text);
                        if (this.eSourceType == SourceType.Device) iFinderItems = new Api.ServiceClient.Finder().Device(this.TxKeyword.Text);
                        if (this.eSourceType == SourceType.Task) iFinderItems = new Api.ServiceClient.Finder().Task(this.TxKeyword.Text);
                        if (this.eSourceType == SourceType.Place) iFinderItems = new Api.ServiceClient.Finder().Place(this.TxKeyword.Text);
                    }
                    else if (Storage.Settings.Instance.GenerallyEnableOffline)
                    {
                        if (this.eSourceType == SourceType.Job)
                        {
                            Database.Job.GetList()
                            .FindAll(delegate(Database.Class.Job item)
                            {
                                // Case-insensitive substring match on job number, id as text,
                                // demand number, company or name; the first field that matches
                                // accepts the job.
                                if (item.number_job.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.id.ToString().IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.number_demand.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.company.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.name.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                return false;
                            })
                            .ForEach(delegate(Database.Class.Job item)
                            {
                                // The job number is preferred over the demand number, e.g.
                                // number_job "J-12" and name "Pump" give "J-12 - Pump"; with an
                                // empty job number and demand "D-7" it becomes "D-7 - Pump".
                                iFinderItems.Add(new Api.Class.Finder()
                                {
                                    id = item.id,
                                    name = (!string.IsNullOrEmpty(item.number_job) ? item.number_job : item.number_demand) + " - " + item.name,
                                    note = item.company
                                });
                            });
                        }

                        if (this.eSourceType == SourceType.Device)
                        {
                            Database.Device.GetList()
                            .FindAll(delegate(Database.Class.Device item)
                            {
                                // Devices match on code, id as text, name or EAN,
                                // case-insensitively.
                                if (item.code.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.id.ToString().IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.name.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                if (item.ean.IndexOf(this.TxKeyword.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
                                return false;
                            })
                            .ForEach(delegate(Database.Class.Device item)
                            {
                                // With code "A1" and EAN "859" the note is "A1, 859"; an empty EAN
                                // leaves just "A1".
                                iFinderItems.Add(new Api.Class.Finder()
                                {
                                    id = item.id,
                                    name = item.name,
                                    note = item.code + (!string.IsNullOrEmpty(item.ean) ? ", " + item.ean : "")
                                });
                            });
                        }
                    }
                    

                    // The source is cleared before the new list is set; on Android a 100 ms wait
                    // sits between the two assignments.
                    LvItems.ItemsSource = null;
                    if (Device.RuntimePlatform == Device.Android) await Task.Delay(100);
                    LvItems.ItemsSource = iFinderItems;
                }
                catch (Api.Class.ServiceException ex) { Utility.ApiExceptionAlert(ex); }
                catch (Exception)
                {
                    // Any other failure during the search shows a generic error alert; the alert
                    // is not awaited.
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Closes the topmost modal page without awaiting it.
            Navigation.PopModalAsync();
        }

        public enum SourceType { Company, Job, Product, Device, Place, Task, Tlgp };
        /// <summary>
        /// Data handed to the constructor's callback when a row is picked.
        /// </summary>
        public class Result
        {
            public int id { get; set; }
            public string name { get; set; }
            public string note { get; set; }
        }
    }
}
