/*
 * Runs a Xamarin.Forms page for starting and stopping a work performance record of the logged-in
 * user. The constructor loads activity types and two constants from the API before FillForm copies
 * the current iWorkPerformance into pickers, switches, entries and date/time fields. Each time the
 * page appears it may take job and task from the static iWorkPerformanceEmpty handoff. FillStarted
 * then looks for a running record, online through the API or offline from the local database when
 * offline mode is enabled, loads it with its attachments and refills the form. Every method body
 * is wrapped in try/catch, so failures are logged or shown as alerts and not passed to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceException = Api.Class.ServiceException;
using Tlgp = Api.Class.Tlgp;
using Plugin.Media;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWorkPerformance : ContentPage
    {
        /// <summary>
        /// Read by FillForm to turn id_operation back into picker text; while it is empty the two
        /// operation pickers are not touched.
        /// </summary>
        private List<Tlgp> lTlgpList = new List<Tlgp>();
        /// <summary>
        /// Holds activity types from the API in the same order as the picker items, which are
        /// shifted by one because of the leading blank item.
        /// </summary>
        private List<Api.Class.WorkPerformance.WorkPerformanceActivityType> lActivityTypeList = new List<Api.Class.WorkPerformance.WorkPerformanceActivityType>();
        private List<Api.Class.Constant> lConstant = new List<Api.Class.Constant>();
        /// <summary>
        /// Local attachments of the record, edited through EditNewFile; lFilesSaved below holds
        /// attachments fetched from the server.
        /// </summary>
        private List<Database.Class.Attachment> lFiles = new List<Database.Class.Attachment>();
        private List<Api.Class.Attachment> lFilesSaved = new List<Api.Class.Attachment>();
        /// <summary>
        /// Becomes false once a loaded record already has a place of delivery.
        /// </summary>
        private bool bPlaceOfDeliveryEditable = true;
        /// <summary>
        /// Record shown on the page; an id of 0 means a new record that has not been started yet.
        /// </summary>
        private Api.Class.WorkPerformance iWorkPerformance = new Api.Class.WorkPerformance();
        private bool InProgress;
        /// <summary>
        /// Static handoff, read once in OnAppearing and then cleared.
        /// </summary>
        public static Api.Class.WorkPerformance iWorkPerformanceEmpty;
        
        public PageWorkPerformance()
        {
            try
            {
                InitializeComponent();
                // Clearing the selection right away stops rows from staying highlighted and lets a
                // tap on the same row be handled again.
                LvWorkPerformanceList.ItemSelected += (sender, e) => { LvWorkPerformanceList.SelectedItem = null; };
                Barcode.Changed += Barcode_OnChanged;
                Utility.AddTapForSwitchLabel(LblNoBilling);
                Utility.AddTapForSwitchLabel(LblOperationRealized);
                // Activity types must be loaded before FillForm, because FillForm looks up
                // id_kind2 in lActivityTypeList.
                FillActivityType();
                FillConstants();
                FillForm();
            }
            catch(Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Only job and task are taken from the handoff; it is set to null afterwards so a
                // later OnAppearing does not apply it again.
                if (iWorkPerformanceEmpty != null)
                {
                    FillJob(iWorkPerformanceEmpty.id_job, iWorkPerformanceEmpty.job); //mame param id_job=x
                    FillTask(iWorkPerformanceEmpty.id_task, iWorkPerformanceEmpty.task);
                    
                    iWorkPerformanceEmpty = null;
                }

                // Runs on every appearing, but it searches for a running record only while the
                // shown record has id 0.
                FillStarted();
            }
            catch(Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        protected override void OnDisappearing()
        {
            try { base.OnDisappearing(); }
            catch(Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void FillStarted()
        {
            try
            {
                // With no record loaded yet, look for a running one; otherwise only refresh the
                // shown stop time.
                if (iWorkPerformance.id == 0)
                {
                    try
                    {
                        var nIdWorkPerformance = 0;
                        try
                        {
                            if (App.Instance.IsOnline)
                            {
                                var iWorkPerformanceList = new Api.ServiceClient.WorkPerformance().GetActiveList(App.Instance.Logged.user.id);
                                // Online, the first active record that has a job is taken as the
                                // running one.
                                if (iWorkPerformanceList.Where(i => i.id_job > 0).ToList().Count > 0)
                                    nIdWorkPerformance = iWorkPerformanceList.Where(i => i.id_job > 0).ToList().First().id;
                            }
                            else if (Titan.Storage.Settings.Instance.GenerallyEnableOffline)
                            {
                                var dbWorkPerformanceList = Database.WorkPerformance.GetList(App.Instance.Logged.user.id);

                                if (dbWorkPerformanceList != null && dbWorkPerformanceList.Count > 0)
                                {
                                    // Offline, a record whose stop equals DateTime.MinValue has no
                                    // stop time and counts as running.
                                    if (dbWorkPerformanceList.Find(item => item.stop == DateTime.MinValue) != null)
                                    {
                                        nIdWorkPerformance = dbWorkPerformanceList.Find(item => item.stop == DateTime.MinValue).id;
                                    }
                                }
                            }
                        }
                        catch (Exception ex) { Utility.WriteError(ex.ToString()); }

                        // If no running record was found, the start fields default to the current
                        // moment.
                        if (nIdWorkPerformance != 0)
                        {
                            try
                            {
                                if (App.Instance.IsOnline)
                                {
                                    iWorkPerformance = new Api.ServiceClient.WorkPerformance().Get(nIdWorkPerformance);
                                }
                                else if (Titan.Storage.Settings.Instance.GenerallyEnableOffline)
                                {
                                    // The local database record is converted to the API type so
                                    // the rest of the page handles both sources the same way.
                                    iWorkPerformance = Database.WorkPerformance.Get(nIdWorkPerformance).ConvertToApi(true);
                                }
                            }
                            catch (ServiceException ex) { Utility.ApiExceptionAlert(ex); }
                            catch (Exception ex) { Utility.WriteError(ex.ToString()); }

                            // If the load threw, iWorkPerformance still holds the id 0 object, so
                            // attachments and the list are skipped.
                            if (iWorkPerformance != null && iWorkPerformance.id != 0)
                            {
                                try
                                {
                                    if (App.Instance.IsOnline)
                                    {
                                        lFilesSaved = new Api.ServiceClient.Attachment().GetList(iWorkPerformance.id, (int)Api.Class.Attachment.TypeParent.WorkPerformance);
                                    }
                                    else if (Titan.Storage.Settings.Instance.GenerallyEnableOffline)
                                    {
                                        // Offline attachments are appended to lFiles, so they show
                                        // up like local files rather than server ones.
                                        var dbFileList = Database.Attachment.GetList(nIdWorkPerformance, (int)Api.Class.Attachment.TypeParent.WorkPerformance);
                                        if (dbFileList != null && dbFileList.Count > 0)
                                        {
                                            dbFileList.ForEach(item => { lFiles.Add(item); });
                                        }
                                    }
                                }
                                catch (ServiceException ex) { Utility.ApiExceptionAlert(ex); }
                                catch (Exception ex) { Utility.WriteError(ex.ToString()); }

                                if (iWorkPerformance.id_place_of_delivery > 0)
                                {
                                    bPlaceOfDeliveryEditable = false;
                                }

                                // Run on the main thread because it sets ListView properties; it
                                // is not awaited, so FillForm below can run before the list is
                                // filled.
                                ThreadHelper.RunOnMainThread(async () => { await FillWorkPerformanceList(); }); //recordy
                            }
                            // Refills the whole form from the loaded record, which also switches
                            // the visible fields from start time to stop time.
                            FillForm();    



                        }
                        else
                        {
                            TxDateFrom.Date = DateTime.Now;
                            TxTimeFrom.Time = DateTime.Now.TimeOfDay;
                        }
                    }

                    catch (ServiceException ex) { Utility.ApiExceptionAlert(ex); }
                    catch (Exception ex) { Utility.WriteError(ex.ToString()); }

                    
                }
                else
                {
                    // For a record already loaded, the stop fields show its stop time, or now
                    // while stop is still DateTime.MinValue.
                    TxDateTo.Date = iWorkPerformance.stop > DateTime.MinValue ? iWorkPerformance.stop : DateTime.Now;
                    TxTimeTo.Time = (iWorkPerformance.stop > DateTime.MinValue ? iWorkPerformance.stop : DateTime.Now).TimeOfDay;
                }
            }
            catch(Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void FillForm()
        {
            try
            {
                FillJob(iWorkPerformance.id_job, iWorkPerformance.job);
                FillDevice(iWorkPerformance.id_device, iWorkPerformance.device);
                FillTask(iWorkPerformance.id_task, iWorkPerformance.task);

                if (iWorkPerformance.id_operation > 0 && lTlgpList.Count > 0)
                {
                    // Finds the Tlgp group whose operations contain the record's operation id.
                    var iTlgp = lTlgpList.Find(t => t.operations.Find(o => o.id == iWorkPerformance.id_operation) != null);

                    if (iTlgp != null)
                    {
                        var iTlgpOperation = iTlgp.operations.Find(o => o.id == iWorkPerformance.id_operation);
                        // Picker text is built as "number - name", so it has to match the exact
                        // item strings in the pickers to select anything.
                        PckTlgp.SelectedItem = iTlgp.number + " - " + iTlgp.name;
                        PckTlgpOperation.SelectedItem = iTlgpOperation.number.ToString() + " - " + iTlgpOperation.name;
                    }
                }

                // The activity is selected by name, so id_kind2 must match an id in
                // lActivityTypeList.
                if (iWorkPerformance.id_kind2 > 0 && lActivityTypeList.Find(activity => activity.id == iWorkPerformance.id_kind2) != null)
                {
                    PckTypeOfActivity.SelectedItem = lActivityTypeList.Find(activity => activity.id == iWorkPerformance.id_kind2).name;
                }

                SwNoBilling.IsToggled = iWorkPerformance.nobilling;

                TxNote.Text = iWorkPerformance.note;

                TxValue1.Text = iWorkPerformance.value1;
                TxValue2.Text = iWorkPerformance.value2;

                TxAmountUsed.Text = iWorkPerformance.amountused.ToString();
                TxAmountBroken.Text = iWorkPerformance.amountbroken.ToString();
                TxAmountWasted.Text = iWorkPerformance.amountwaste.ToString();

                // DateTime.MinValue means the time is not set; the field then shows the current
                // date and time.
                TxDateFrom.Date = iWorkPerformance.start > DateTime.MinValue ? iWorkPerformance.start : DateTime.Now;
                TxTimeFrom.Time = (iWorkPerformance.start > DateTime.MinValue ? iWorkPerformance.start : DateTime.Now).TimeOfDay;

                TxDateTo.Date = iWorkPerformance.stop > DateTime.MinValue ? iWorkPerformance.stop : DateTime.Now;
                TxTimeTo.Time = (iWorkPerformance.stop > DateTime.MinValue ? iWorkPerformance.stop : DateTime.Now).TimeOfDay;

                // A new record shows only start fields and an existing one only stop fields, so a
                // record is started with a from time and finished later with a to time.
                if (iWorkPerformance.id == 0)
                {
                    SlDateFrom.IsVisible = true;
                    SlTimeFrom.IsVisible = true;
                    SlDateTo.IsVisible = false;
                    SlTimeTo.IsVisible = false;                    
                }
                else
                {
                    SlDateTo.IsVisible = true;
                    SlTimeTo.IsVisible = true;
                    SlDateFrom.IsVisible = false;
                    SlTimeFrom.IsVisible = false;
                }

                // The place of delivery section and its text appear only for a positive id;
                // otherwise the text is emptied.
                LblPlaceOfDelivery.IsVisible = iWorkPerformance.id_place_of_delivery > 0;
                SlPlaceOfDelivery.IsVisible = iWorkPerformance.id_place_of_delivery > 0;
                TxPlaceOfDelivery.Text = iWorkPerformance.id_place_of_delivery > 0 ? iWorkPerformance.id_place_of_delivery.ToString() : string.Empty;

                FillFiles();

                // Stopping makes sense only for a record that already exists.
                BtnSaveAndStop.IsVisible = iWorkPerformance.id != 0;
            }
            catch(Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void FillActivityType()
        {
            try
            {
                lActivityTypeList = new Api.ServiceClient.WorkPerformance().GetActivityTypeList();
                PckTypeOfActivity.Items.Clear();

                // The whole activity section is hidden when the server returns no types.
                SlTypeOfActivity.IsVisible = lActivityTypeList.Count > 0;

                if (lActivityTypeList.Count > 0)
                {
                    // The blank first item lets the user pick no activity, so picker index equals
                    // list index plus one.
                    PckTypeOfActivity.Items.Add(string.Empty);
                    foreach (Api.Class.WorkPerformance.WorkPerformanceActivityType iActivityType in lActivityTypeList)
                    {
                        PckTypeOfActivity.Items.Add(iActivityType.name);
                    }
                }
            }
            catch (ServiceException ex) { Utility.ApiExceptionAlert(ex); }
            catch (Exception) { DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"); }
        }

        private void FillConstants()
        {
            try
            {
                // Requests two constants by id; the text of each becomes the label of a free value
                // field, and a missing or empty text hides that field.
                lConstant = new Api.ServiceClient.Constant().GetList(new int[] { 151, 152 });

                // The ?. and ?? operators turn a null list or a missing constant into an empty
                // label.
                var sValue1 = lConstant?.Find(constant => constant.id == 151)?.text ?? string.Empty;
                var sValue2 = lConstant?.Find(constant => constant.id == 152)?.text ?? string.Empty;

                SlValue1.IsVisible = !String.IsNullOrEmpty(sValue1);
                SlValue2.IsVisible = !String.IsNullOrEmpty(sValue2);

                LblValue1.Text = sValue1;
                LblValue2.Text = sValue2;
            }
            catch (ServiceException ex) { Utility.ApiExceptionAlert(ex); }
            catch (Exception) { DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"); }
        }

        public async Task FillWorkPerformanceList()
        {
            try
            {
                try
                {
                    // Clears the list first, so it stays empty at height 0 when offline or when
                    // the record has no job.
                    LvWorkPerformanceList.ItemsSource = null;
                    LvWorkPerformanceList.HeightRequest = 0;

                    if (iWorkPerformance.id_job > 0 && App.Instance.IsOnline)
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                             await Task.Delay(100); //aby ukazal novy material - bez delay stale zostava podla predchadzajuceho
                        }

                        // The wide date range keeps only the user and job filters in effect.
                        var lWorkPerformance = new Api.ServiceClient.WorkPerformance().GetList(new DateTime(2000, 1, 1), new DateTime(3000, 1, 1), App.Instance.Logged.user.id, iWorkPerformance.id_job);
                        LvWorkPerformanceList.ItemsSource = lWorkPerformance;
                        // Each row gets 80 units plus 5 extra; for example 3 records give a height
                        // of 3 * 80 + 5 = 245.
                        LvWorkPerformanceList.HeightRequest = System.Convert.ToDouble(lWorkPerformance.Count * 80 + 5); //riadky davat tak, aby nezostal stary/biely
                    }
                }
                catch (ServiceException ex) { Utility.ApiExceptionAlert(ex); }
                catch (Exception) { await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"); }
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void EditNewFile(Database.Class.Attachment file)
        {
            try
            {
                // Opens the attachment page modally; the callback applies its result to lFiles and
                // redraws the files.
                Navigation.PushModalAsync(new NavigationPage(new PageAttachment(file, false, result =>
                {
                    // A null result or Cancel leaves lFiles unchanged.
                    if (result == null || result.Type == PageAttachment.Result.ResultType.Cancel)
                        return;
                    if (result.Type == PageAttachment.Result.ResultType.Save)
                    {
                        // Copies name and desc from the passed file onto every entry with the same
                        // Guid.
                        foreach (Database.Class.Attachment iAtt in lFiles)
                        {
                            if (iAtt.Guid == file.Guid)
                            {
                                iAtt.name = file.name;
                                iAtt.desc = file.desc;
                            }
                        }

                        FillFiles();
                    }
                    else if (result.Type == PageAttachment.Result.ResultType.Delete)
                    {
                        // Deleting keeps every entry with a different Guid, so all duplicates of
                        // that Guid are removed.
                        lFiles = lFiles.FindAll(f => f.Guid != file.Guid) ?? new List<Database.Class.Attachment>();
                        FillFiles();
                    }
                })));
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        private void PreviewSavedFile(Api.Class.Attachment file)
        {
            try
            {
                // Wraps the server attachment in a local Attachment so PageAttachment can show it;
                // it passes true instead of false and an empty callback, so any result is ignored.
                Navigation.PushModalAsync(new NavigationPage(new PageAttachment(new Database.Class.Attachment { created = true, filename = file.filename, name = file.name, desc = file.desc }, true, result =>
                {
                })));
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }
    }
}
