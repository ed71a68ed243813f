/*
 * Records the start and stop of work on an operation at a delivery place, driven entirely by
 * scanned codes. Every scan, from the camera button or any other source feeding the shared Barcode
 * object, arrives in Barcode_OnChanged. An employee RFID code fills the employee through a partner
 * lookup, and a "777_" code sets the delivery place. "111_" codes start work and "222_" or "666_"
 * codes stop it; these run on a background task and call the Api service clients. The three
 * selected IDs and the bClearForm flag are shared page state, and an employee must be chosen
 * before a start or stop code is accepted.
 */
using System;
using System.Threading.Tasks;
using Titan.Models;
using Titan.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BarcodeZXing;
using static Titan.Barcode;
using ServiceException = Api.Class.ServiceException;

namespace Titan.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageWorkPerformanceDeliveryPlace : ContentPage
	{
        /// <summary>
        /// Selected employee, job and delivery place IDs, where 0 means nothing is selected.
        /// ClearForm resets all three to 0. iSelectedJob is only ever reset here, while start and
        /// stop send the delivery place ID as it stands, even when it is 0.
        /// </summary>
        int iSelectedEmployee, iSelectedJob, iSelectedDeliveryPlace;
        /// <summary>
        /// Starts true so the first scan wipes the form. Successful start and stop set it again,
        /// which leaves the finished values visible until the next scan begins a fresh entry.
        /// </summary>
        bool bClearForm = true;

        public PageWorkPerformanceDeliveryPlace()
		{
            try
            {
                InitializeComponent();

                // Subscribes in the constructor, so scans reach this page as soon as it is
                // created, whether or not it is shown; the handler filters by visibility itself.
                Barcode.Changed += Barcode_OnChanged;
            }
            catch(Exception ex)
            {
                // Throughout the page, unexpected exceptions are logged through Utility.WriteError
                // and swallowed instead of crashing the UI.
                Utility.WriteError(ex.ToString());
            }
        }

		protected override void OnAppearing()
		{
            try
            {
                // Only the base call is wrapped, so a failure there is logged rather than
                // propagated.
                base.OnAppearing();
            }
            catch(Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

		protected override void OnDisappearing()
		{
            try
            {
                base.OnDisappearing();
            }
            catch(Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Empties the four text fields and zeroes the selected IDs. It is called from the scan
        /// handler when bClearForm is set and from the cancel button.
        /// </summary>
        void ClearForm()
        {
            try
            {
                TxEmployee.Text = string.Empty;
                TxJobName.Text = string.Empty;
                TxOperation.Text = string.Empty;
                TxPlaceOfDelivery.Text = string.Empty;

                iSelectedEmployee = 0;
                iSelectedJob = 0;
                iSelectedDeliveryPlace = 0;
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
                // Opens the camera scanner modally. Its callback hands the decoded text and format
                // to Barcode.NewCode, tagged with "camera" and "ZXingBarcode" as the source.
                Navigation.PushModalAsync(new ZXingBarcodePage((result) => Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode")));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void Barcode_OnChanged(object sender, BarcodeEventArgs e)
        {
            try
            {
                // The processed flag lets a scan be consumed once across all Changed subscribers;
                // a code already handled elsewhere is ignored.
                if (e.result.processed) return;

                // The reset is deferred until the first scan after a completed start or stop, so
                // the user can still read the last result.
                if(bClearForm)
                {
                    bClearForm = false;
                    ClearForm();
                }

                // Employee RFID codes are accepted before the visibility check below, so they are
                // handled even while this page is not shown, and are then marked consumed.
                if (LocalData.RFIDEmployeeList.Contains(e.result.code))
                {
                    this.Barcode_Partner(e);
                    e.result.processed = true;
                    return;
                }

                // Other codes are only taken while this page is visible; otherwise they stay
                // unprocessed for other subscribers.
                if (!MainPage.Instance.IsPageVisible(this)) return;

                // Marked as consumed before dispatch, so a code with an unknown prefix is also
                // swallowed here.
                e.result.processed = true;

                if (e.result.code.StartsWith("777_"))
                {
                    this.Barcode_PlaceOfDelivery(e);
                }
                else if (e.result.code.StartsWith("111_")
                    || e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_"))
                {
                    // Start and stop make blocking service calls, so they run on a worker thread.
                    // That is why their UI updates go through ThreadHelper.RunOnMainThread.
                    Task.Run(async () => {
                        await Barcode_TLGP(e);
                    });
                }

            } catch (Exception ex) {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Sets the delivery place from a "777_" code. For example, "777_15" gives 15 and shows
        /// "SN15". A result of 0 or less leaves the previous selection unchanged.
        /// </summary>
        void Barcode_PlaceOfDelivery(BarcodeEventArgs e)
        {
            try {
                if (e.result.code.StartsWith("777_"))
                {
                    int iSN = e.result.code.Replace("777_", "").ToInt();
                    if(iSN > 0)
                    {
                        this.iSelectedDeliveryPlace = iSN;

                        this.TxPlaceOfDelivery.Text = "SN" + this.iSelectedDeliveryPlace.ToString();
                    }
                }

            } catch (Exception ex) {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Looks up the partner for an employee RFID code and stores its id and full name as the
        /// selected employee. A 404 shows a "partner not found" alert naming the code. Other
        /// service errors go to ApiExceptionAlert, and any other failure shows a generic
        /// communication-error alert.
        /// </summary>
        public void Barcode_Partner(BarcodeEventArgs e)
        {
            try {
                // Redundant with the caller in normal flow, since processed is only set after this
                // method returns.
                if (e.result.processed) return;

                Api.Class.Partner iPartner = new Api.Class.Partner();

                try
                {
                    if (LocalData.RFIDEmployeeList.Contains(e.result.code))
                    {
                        iPartner = new Api.ServiceClient.Partner().GetByRFID(e.result.code);
                        this.iSelectedEmployee = iPartner.id;
                        this.TxEmployee.Text = iPartner.firstname + " " + iPartner.lastname;
                    }
                }
                catch (ServiceException ex)
                {
                    if (ex.Status == System.Net.HttpStatusCode.NotFound)
                    {
                        Utility.DisplayAlert("Chyba", "Partner s kódom: " + e.result.code + " nebol nájdený.", "Ok");
                    }
                    else
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                }
                catch (Exception)
                {
                    Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception ex) {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Refuses start and stop codes until an employee is selected, then dispatches by prefix:
        /// "111_" starts, while "222_" and "666_" stop.
        /// </summary>
        private async Task Barcode_TLGP(BarcodeEventArgs e)
        {
            try {
                if (this.iSelectedEmployee == 0)
                {
                    Utility.DisplayAlert("Chyba", "Najskôr musíte zvoliť zamestnanca!", "Ok");
                    return;
                }

                if (e.result.code.StartsWith("111_"))
                {
                    this.Barcode_TLGPStart(e);

                } else if (e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_")) {
                    
                    this.Barcode_TLGPStop(e);
                }
            }
            catch (Exception ex){
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Starts a work performance for the selected employee, operation and delivery place.
        /// "111_42" yields operation 42, and a value of 0 or less ends silently.
        /// </summary>
        void Barcode_TLGPStart(BarcodeEventArgs e)
        {
            Api.Class.WorkPerformance oWorkPerformance;
            int iOperationID;

            try
            {
                if (!e.result.code.StartsWith("111_")) return;

                iOperationID = e.result.code.Replace("111_", "").ToInt();

                if (iOperationID <= 0) return;

                try
                {
                    // Only a non-empty active list blocks the start with an "already working on
                    // this operation" alert. A 404 or any other error in this check lets the
                    // method go on to create the record.
                    var lIDActived = new Api.ServiceClient.WorkPerformance().GetActiveListByDeliveryPlace(this.iSelectedEmployee, iOperationID, this.iSelectedDeliveryPlace);

                    if (lIDActived != null && lIDActived.Count > 0)
                    {
                        Utility.DisplayAlert("Pracovný výkon", "Na tejto operácii už zvolený zamestnanec pracuje!", "Ok");
                        return;
                    }
                }
                catch (ServiceException ex)
                {
                    if (ex.Status != System.Net.HttpStatusCode.NotFound)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                }
                catch (Exception)
                {
                    Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Builds the record from the page selections; the job and product fields are
                    // filled below only when their lookups succeed.
                    oWorkPerformance = new Api.Class.WorkPerformance();
                    oWorkPerformance.id_user = this.iSelectedEmployee;
                    oWorkPerformance.id_operation = iOperationID;
                    oWorkPerformance.id_place_of_delivery = this.iSelectedDeliveryPlace;
                    oWorkPerformance.id_kind = 1;

                    try
                    {
                        // Job lookup by operation is optional: a 404 leaves the job fields unset
                        // without an alert, and a found job's "number - name" label is shown on
                        // the UI thread.
                        var oJob = new Api.ServiceClient.Job().GetByTlgpOperation(iOperationID);
                        if (oJob.id > 0)
                        {
                            oWorkPerformance.id_job = oJob.id;
                            oWorkPerformance.job = oJob.number_job + " - " + oJob.name;

                            ThreadHelper.RunOnMainThread(() =>
                            {
                                this.TxJobName.Text = oWorkPerformance.job;
                            });
                        }
                    }
                    catch (ServiceException exx)
                    {
                        if (exx.Status != System.Net.HttpStatusCode.NotFound)
                        {
                            Utility.ApiExceptionAlert(exx);
                        }
                    }
                    catch (Exception)
                    {
                        Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    try
                    {
                        // Product lookup works the same way as the job lookup; a found product
                        // supplies id_device and the operation label.
                        var oProduct = new Api.ServiceClient.Product().GetByTlgpOperation(iOperationID);
                        if (oProduct.id > 0)
                        {
                            oWorkPerformance.id_device = oProduct.id;
                            oWorkPerformance.device = oProduct.name;

                            ThreadHelper.RunOnMainThread(() =>
                            {
                                this.TxOperation.Text = oWorkPerformance.device;
                            });
                        }
                    }
                    catch (ServiceException exx2)
                    {
                        if (exx2.Status != System.Net.HttpStatusCode.NotFound)
                        {
                            Utility.ApiExceptionAlert(exx2);
                        }
                    }
                    catch (Exception)
                    {
                        Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    // Creation counts as success only when the service reports success and its
                    // result converts to a positive ID. Anything else throws a plain Exception,
                    // which the catch below turns into the generic alert.
                    var oState = new Api.ServiceClient.WorkPerformance().Create(oWorkPerformance);
                    if (oState.success && oState.result.ToInt() > 0)
                    {
                        Utility.DisplayAlert("Pracovný výkon", "Pracovný výkon bol úspešne spustený!", "Ok");
                        // Flags that work performance data changed, for other parts of the app
                        // that read LocalData.Changes.
                        LocalData.Changes.WorkPerformance = true;

                        bClearForm = true;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (ServiceException ex)
                {
                    Utility.ApiExceptionAlert(ex);
                }
                catch (Exception)
                {
                    Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Stops active work on an operation. "222_" only stops it, while "666_" also marks the
        /// operation realized. "666_42" becomes 42 after both prefixes are stripped.
        /// </summary>
        void Barcode_TLGPStop(BarcodeEventArgs e)
        {
            int iOperationID;
            try
            {
                if (!e.result.code.StartsWith("222_") && !e.result.code.StartsWith("666_")) return;

                iOperationID = e.result.code.Replace("222_", "").Replace("666_", "").ToInt();

                if (iOperationID <= 0) return;

                try
                {
                    // Fetches the employee's active records for this operation and place; an empty
                    // list means there is nothing to stop.
                    var lIDActived = new Api.ServiceClient.WorkPerformance().GetActiveListByDeliveryPlace(this.iSelectedEmployee, iOperationID, this.iSelectedDeliveryPlace);

                    if (lIDActived.Count == 0)
                    {
                        Utility.DisplayAlert("Pracovný výkon", "Operácia je už zastavená, alebo zvolený zamestnanec nemá spustený pracovný výkon na tejto operácii!", "Ok");
                        return;
                    }

                    // Holds the stop sequence so it can run directly or after confirmation. It
                    // refreshes the job and operation labels (404 is ignored), stops every record
                    // in the list at once, and for "666_" codes then checks and marks the
                    // operation realized.
                    var fnContinue = new Action<bool>(all =>
                    {
                        try
                        {
                            var oJob = new Api.ServiceClient.Job().GetByTlgpOperation(iOperationID);
                            if (oJob.id > 0)
                            {
                                ThreadHelper.RunOnMainThread(() =>
                                {
                                    this.TxJobName.Text = oJob.number_job + " - " + oJob.name;
                                });
                            }
                        }
                        catch (ServiceException exx0)
                        {
                            if (exx0.Status != System.Net.HttpStatusCode.NotFound)
                            {
                                Utility.ApiExceptionAlert(exx0);
                            }
                        }
                        catch (Exception)
                        {
                            Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                        }

                        try
                        {
                            var oProduct = new Api.ServiceClient.Product().GetByTlgpOperation(iOperationID);
                            if (oProduct.id > 0)
                            {
                                ThreadHelper.RunOnMainThread(() =>
                                {
                                    this.TxOperation.Text = oProduct.name;
                                });
                            }
                        }
                        catch (ServiceException exx)
                        {
                            if (exx.Status != System.Net.HttpStatusCode.NotFound)
                            {
                                Utility.ApiExceptionAlert(exx);
                            }
                        }
                        catch (Exception)
                        {
                            Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                        }

                        try
                        {
                            // A failed StopAll is turned into a plain Exception and reported
                            // through the generic alert below.
                            if (!new Api.ServiceClient.WorkPerformance().StopAll(lIDActived).success) throw new Exception();
                            LocalData.Changes.WorkPerformance = true;

                            // The realized check comes after the records are already stopped. An
                            // already realized operation therefore still has its work stopped, but
                            // the success message and the form reset are skipped.
                            if (e.result.code.StartsWith("666_"))
                            {
                                if (new Api.ServiceClient.Tlgp().OperationRealized(iOperationID))
                                {
                                    Utility.DisplayAlert("Chyba", "Vybraná operácia už bola vykonaná!", "Ok");
                                    return;
                                }

                                new Api.ServiceClient.Tlgp().OperationRealize(iOperationID);
                            }
                        }
                        catch (ServiceException exx2)
                        {
                            if (exx2.Status != System.Net.HttpStatusCode.NotFound)
                            {
                                Utility.ApiExceptionAlert(exx2);
                            }
                            // Any error here returns early, so neither the success alert nor
                            // bClearForm is reached.
                            return;
                        }
                        catch (Exception)
                        {
                            Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                            return;
                        }

                        Utility.DisplayAlert("Pracovný výkon", "Pracovný výkon bol úspešne ukončený!", "Ok");
                        bClearForm = true;
                    });

                    // With several active records, for example 3, the user is asked whether to end
                    // all 3 at once. Answering no leaves them all running, and a single record is
                    // stopped without asking.
                    if (lIDActived.Count > 1)
                    {
                        Utility.DisplayAlert("Pracovný výkon", "Na túto operáciu je viazaných " + lIDActived.Count.ToString() + " pracovných výkonov. Chcete ukončiť všetky naraz?", "Áno", "Nie", (b) =>
                        {
                            if (b)
                            {
                                fnContinue(true);
                            }
                        });
                    }
                    else
                    {
                        fnContinue(false);
                    }
                }
                catch (ServiceException ex)
                {
                    // A 404 from the active-list lookup is swallowed silently; other service
                    // errors are shown.
                    if (ex.Status != System.Net.HttpStatusCode.NotFound)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                }
                catch (Exception)
                {
                    Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Clears the form and navigates back to the home menu item on the UI thread. On Android it
        /// then waits 100 ms after the navigation.
        /// </summary>
        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                ClearForm();

                ThreadHelper.RunOnMainThread(async () =>
                {
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Home);
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(100);
                    }
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
