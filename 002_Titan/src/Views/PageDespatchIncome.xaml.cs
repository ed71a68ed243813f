/*
 * Lets an operator assign despatch packages to a job by scanning barcodes, and then turn those
 * assignments into income records for a chosen supplier. The despatch list is loaded from the API
 * into LvDespatchDataSource, the page's shared state. A scan with the "444_" prefix sets the
 * current job fields. A later scan with the "777_" prefix looks up a package in that list and
 * stamps it with the current job, so a job must be scanned first. The add-to-income button opens a
 * company picker, and then CreateIncome builds one Income per distinct job from the assigned
 * packages and posts each one to the API.
 */
using Income = Titan.Database.Class.Income;
using IncomeItem = Titan.Database.Class.IncomeItem;
using Plugin.NFC;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Titan.Models;
using Titan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDespatchIncome : ContentPage
    {
        // ----- PRIVATE PROPERTY

        private Color cListSelectedColor = Color.Yellow;
        /// <summary>
        /// Current job set by the last successful job scan; 0 means no job is loaded yet, and
        /// package scans are refused until one is.
        /// </summary>
        private int iJobID = 0;
        /// <summary>
        /// Threshold for showing LblListMaxCount; with 999 or more rows the label becomes visible.
        /// </summary>
        private int iMaxListItemsCount = 999;
        /// <summary>
        /// In-memory despatch list shared by every method here; package scans change its items in
        /// place, and a reload replaces it with a fresh list from GetList.
        /// </summary>
        private List <Api.Class.Despatch> LvDespatchDataSource = new List <Api.Class.Despatch>();
        /// <summary>
        /// Name and number of the current job, copied onto each package assigned by a scan and
        /// shown together in LblJobName.
        /// </summary>
        private string sJobName = string.Empty;
        private string sJobNumber = string.Empty;

        // ----- CONSTRUCTOR

        public PageDespatchIncome()
        {
            try
            {
                InitializeComponent();

                // Sets up the loading overlay that PreloaderShow and PreloaderHide use later on
                // this page.
                ContentPreloader.PreloaderInit(this); // vstup animácií načítania

                // Clears the selection right away so tapping a row does not leave it highlighted;
                // the page acts on scans, not on selection.
                this.LvDespatch.ItemSelected += (sender, e) => {
                    this.LvDespatch.SelectedItem = null;
                }; // LvDespatch_ItemSelected

                // Barcode.Changed is shared across the app, so Barcode_OnChanged checks whether
                // this page is visible before it acts.
                Barcode.Changed += Barcode_OnChanged;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        // ----- PAGE EVENTS

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // FillItems calls the API only when a change flag is set or nothing is bound yet,
                // so coming back to the page does not refetch every time.
                ThreadHelper.RunOnMainThread(async() => {
                    await FillItems();
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // OnAppearing

        // ----- PRIVATE METHODS

        private async Task FillItems(bool reload = false)
        {
            try
            {
                // Another part of the app, or CreateIncome here, raises this flag to ask for a
                // fresh list; clearing it here means it is used once.
                if (LocalData.Changes.DespatchIncome)
                {
                    LocalData.Changes.DespatchIncome = false;
                    reload                           = true;
                }

                // A null ItemsSource means the first load after the page is built, so a fetch is
                // needed even if no reload was asked for.
                if (reload || this.LvDespatch.ItemsSource == null)
                {
                    ContentPreloader.PreloaderShow(this, "Načítavam");

                    try
                    {
                        // GetList runs synchronously; any exception leaves the old list in place,
                        // and the matching alert is shown.
                        LvDespatchDataSource =
                            (new Api.ServiceClient.Despatch()).GetList(true);
                        await FillItemsSource();
                    }
                    catch (Api.Class.ServiceException ex)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    // pockam kym sa doplni tabulka
                    await Task.Delay(100);

                    // The overlay is hidden whether or not the fetch worked, because both catch
                    // blocks fall through to here.
                    ContentPreloader.PreloaderHide(this);
                }

                // Ends the pull-to-refresh spinner even when no reload happened, so a refresh
                // gesture always completes.
                if (this.LvDespatch.IsRefreshing)
                {
                    this.LvDespatch.EndRefresh();
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // FillItems

        /// <summary>
        /// Binds LvDespatchDataSource to the list view, sizes the view to fit its rows and updates
        /// the page title. It is called after each fetch and after each package scan.
        /// </summary>
        private async Task FillItemsSource()
        {
            try
            {
                // Stays 0 for a null or empty list, so the title then reads a count of 0.
                var iDespatchListCount = 0;
                if (LvDespatchDataSource != null)
                {
                    if (LvDespatchDataSource.Count > 0)
                    {
                        // Setting null first, and the short delay on Android, makes the view
                        // rebind. Assigning the same list reference again would not count as a
                        // change and would not refresh the edited rows.
                        this.LvDespatch.ItemsSource = null;

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(100);
                        }

                        // Counts only packages with no job yet; the title shows how many are still
                        // waiting to be assigned.
                        iDespatchListCount =
                            LvDespatchDataSource.FindAll(item => item.id_job == 0).Count;
                        this.LvDespatch.ItemsSource = LvDespatchDataSource;

                        // Fixed 80 units per row plus 5, so the list never scrolls on its own; for
                        // example, 3 rows give 3 * 80 + 5 = 245.
                        this.LvDespatch.HeightRequest =
                            Convert.ToDouble(LvDespatchDataSource.Count * 80) + 5;
                        this.LblListMaxCount.IsVisible =
                            LvDespatchDataSource.Count >= iMaxListItemsCount;
                    }
                    else
                    {
                        this.LvDespatch.ItemsSource  = null;
                        this.LvDespatch.HeightRequest = 0;
                    }
                }
                else
                {
                    this.LvDespatch.ItemsSource = null;
                    this.LvDespatch.HeightRequest = 0;
                }

                Title = "Príjem bal: " + iDespatchListCount;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // FillItemsSource

        private async void LvDespatch_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // Pull-to-refresh always forces a fetch by passing true, ignoring the change flag.
                ThreadHelper.RunOnMainThread(async() => {
                    await FillItems(true);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // LvDespatch_Refreshing

        /// <summary>
        /// Groups assigned packages by job, builds an Income with one IncomeItem per package, and
        /// posts each Income on its own. It is started through Task.Run, so alerts are sent to the
        /// main thread. A failed job is skipped without stopping the jobs after it.
        /// </summary>
        private async Task CreateIncome(int iCompanyID, string sCompanyName)
        {
            try
            {
                if (LvDespatchDataSource != null)
                {
                    ContentPreloader.PreloaderShow(this, "Čakajte prosím", "Spracovávam záznamy");

                    // Only packages with a job greater than 0 take part; unassigned rows stay in
                    // the list untouched.
                    List <Api.Class.Despatch> LvDespatchItems =
                        LvDespatchDataSource.FindAll(item => item.id_job > 0);
                    if (LvDespatchItems.Count == 0)
                    {
                        ContentPreloader.PreloaderHide(this);
                        return;
                    }

                    // A picker result with id 0 ends the method quietly, with no alert.
                    if (iCompanyID == 0)
                    {
                        ContentPreloader.PreloaderHide(this);
                        return;
                    }

                    // Flags are raised before any save, so these pages reload on their next
                    // refresh even if only some of the saves succeed.
                    LocalData.Changes.Despatch       = true;
                    LocalData.Changes.DespatchIncome = true;
                    LocalData.Changes.Income         = true;

                    // One Income per distinct job; for example, packages with jobs 5, 5 and 8 give
                    // two incomes, one for job 5 and one for job 8.
                    List <int> LvDespatchJobs = new List <int>(LvDespatchItems.Select(item => item.id_job).Distinct().ToArray());

                    var iSavedCount = 0;

                    foreach (var iJobID in LvDespatchJobs)
                    {
                        List <Api.Class.Despatch> LvDespatchItemsJob =
                            LvDespatchItems.FindAll(item => item.id_job == iJobID);
                        if (LvDespatchItemsJob.Count > 0)
                        {
                            // id is 0 because the record is new; job and job id are taken from the
                            // first package, which is valid since every package in the group has
                            // the same job.
                            var iDespatchIncome = new Income {
                                id         = 0,
                                type       = (int)Income.IncomeType.Income,
                                id_company = iCompanyID,
                                id_job     = LvDespatchItemsJob[0].id_job,
                                company    = sCompanyName,
                                job        = LvDespatchItemsJob[0].job
                            };

                            // Set when any product lookup fails; the whole job is then dropped, so
                            // no income is posted with missing lines.
                            var bProductFailed = false;
                            foreach (var iDespatch in LvDespatchItemsJob)
                            {
                                ContentPreloader.PreloaderShow(this,
                                                               "Čakajte prosím",
                                                               "Spracovávam záznam: " + iDespatch.id_product);

                                var iProduct = new Api.Class.Product();
                                try
                                {
                                    // One product request per package, made one after another; the
                                    // overlay text shows which product is being fetched.
                                    iProduct =
                                        (new Api.ServiceClient.Product()).
                                        GetByID(iDespatch.id_product);
                                }
                                catch (Api.Class.ServiceException ex)
                                {
                                    Utility.ApiExceptionAlert(ex);
                                    bProductFailed = true;
                                    // break leaves this job's package loop only; the continue
                                    // below then moves on to the next job.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    ThreadHelper.RunOnMainThread(() =>
                                    {
                                        DisplayAlert("Neznáma chyba", "Nepodarilo sa získať produkt ID: " + iDespatch.id_product + ". Kontaktujte správcu systému.", "Ok");
                                    });
                                    bProductFailed = true;
                                    break;
                                }

                                // A product that comes back without a positive id adds no line,
                                // but the income is still posted with the other lines.
                                if (iProduct.id > 0)
                                {
                                    // Each package becomes one line, and its id is stored as both
                                    // the delivery place and the code. A quantity of 0 or less is
                                    // saved as 1; for example, quantity 0 becomes 1 and quantity 4
                                    // stays 4. The price depends on the income type, the company
                                    // and the product.
                                    iDespatchIncome.items.Add(new IncomeItem {
                                        id_income = iDespatchIncome.id,
                                        id_product = iProduct.id,
                                        id_delivery_place = iDespatch.id,
                                        code = iDespatch.id.ToString(),
                                        name = iProduct.name,
                                        quantity = iDespatch.quantity > 0
                                        ? iDespatch.quantity : 1,
                                        price = Global.GetIncomeItemPrice(iDespatchIncome.type,
                                                                          iDespatchIncome.id_company, iProduct),
                                        price_unit = iProduct.price_average,
                                        unit = iProduct.unit,
                                        vat  = iProduct.vat
                                    });
                                }
                            }

                            if (bProductFailed)
                            {
                                continue;
                            }

                            try
                            {
                                ContentPreloader.PreloaderShow(this,
                                                               "Čakajte prosím",
                                                               "Ukladám príjemku: " + iDespatchIncome.job);

                                // Only a response with success true counts toward iSavedCount; a
                                // false result is not reported on its own.
                                if ((new Api.ServiceClient.Income()).Create(iDespatchIncome.ConvertToApi(false)).success)
                                {
                                    iSavedCount++;
                                }
                            }
                            catch (Api.Class.ServiceException ex)
                            {
                                Utility.ApiExceptionAlert(ex);
                            }
                            catch (Exception ex)
                            {
                                Utility.WriteError(ex.ToString());
                                ThreadHelper.RunOnMainThread(() =>
                                {
                                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                });
                            }
                        }
                    }

                    // The list is reloaded and a summary shown only when at least one income was
                    // saved; otherwise the DespatchIncome flag stays set for the next load.
                    if (iSavedCount > 0)
                    {
                        ThreadHelper.RunOnMainThread(async() =>
                        {
                            await FillItems(true);
                            await DisplayAlert("Hotovo", "Zaradené miesta dodania boli úspešne spracované. Počet vytvorených príjemiek: " + iSavedCount + ".", "Ok");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
            finally
            {
                // Runs on every path, including the early returns, so the overlay never stays on
                // screen.
                ContentPreloader.PreloaderHide(this);
            }
        } // CreateIncome

        private void BtnAddToIncome_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null list does nothing, with no alert.
                if (LvDespatchDataSource != null)
                {
                    List <Api.Class.Despatch> LvDespatchItems =
                        LvDespatchDataSource.FindAll(item => item.id_job > 0);
                    if (LvDespatchItems.Count == 0)
                    {
                        DisplayAlert("Chyba",
                                     "Najskôr musíte označiť miesto dodania nasnímaním čiarového kódu. ",
                                     "Ok");
                        return;
                    }

                    // This notice is not awaited, so the company picker opens right after it is
                    // shown.
                    DisplayAlert("Dodávateľ",
                                 "Prosím vyberte v zozname dodávateľa.",
                                 "Ok");

                    // PageFinder calls back with the chosen company; confirmation is asked on the
                    // main thread before any income is built.
                    Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Company, result => {
                        ThreadHelper.RunOnMainThread(async() =>
                        {
                            if (await DisplayAlert("Generovať príjemky",
                                                   "Naozaj chcete vygenerovať príjemky pre dodávateľa: " + result.name + "?",
                                                   "Áno, pokračovať",
                                                   "Nie"))
                            {
                                // CreateIncome runs in the background, which keeps the UI free
                                // while many API calls are made one after another.
                                Task.Run(async() => await CreateIncome(result.id, result.name));
                            }
                        });
                    })));
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // BtnAddToIncome_Clicked

        private void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The camera result goes into Barcode.NewCode with the camera source labels, so it
                // reaches Barcode_OnChanged the same way other scans do.
                Navigation.PushModalAsync(new BarcodeZXing.ZXingBarcodePage(result => {
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera",
                                    "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // BtnReadBarcode_Clicked

        private void BtnGoToDespatch_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Moves to the despatch section through the main page's menu navigation.
                ThreadHelper.RunOnMainThread(async() =>
                {
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Despatch);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // BtnGoToDespatch_Clicked

        // ----- EVENTS

        private void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // A scan already handled by another subscriber is skipped, so one code is not
                // acted on twice.
                if (e.result.processed) return;

                // RFID and NFC readings are ignored here; only barcode-type results are handled.
                if (e.result.type == "RFID" || e.result.type == "NFC") return;

                // The result is marked processed only while this page is showing, so other pages
                // can still handle the scan otherwise.
                if (MainPage.Instance.IsPageVisible(this))
                {
                    e.result.processed = true;

                    // The prefix picks the handler: "444_" loads a job and "777_" assigns a
                    // package. Any other code is marked processed and then ignored.
                    if (e.result.code.StartsWith("444_"))
                    {
                        Barcode_Job(e);
                    }
                    else if (e.result.code.StartsWith("777_"))
                    {
                        Barcode_Despatch(e);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        } // Barcode_OnChanged

        // ----- BARCODE

        private void Barcode_Despatch(Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Assigns the scanned package to the current job in memory and rebinds the list;
                // no API call is made until CreateIncome.
                ThreadHelper.RunOnMainThread(async() =>
                {
                    ContentPreloader.PreloaderShow(this, "Čakajte", "Spracovávam záznam: " + e.result.code);

                    // A job scan has to come before any package scan, since iJobID is what gets
                    // written onto the package.
                    if (this.iJobID == 0)
                    {
                        await DisplayAlert("Chyba",
                                           "Najskôr musíte načítať zákazku, pod ktorú sa načítaný balík zaradí.",
                                           "Ok");
                        ContentPreloader.PreloaderHide(this);
                        return;
                    }

                    if (e.result.code.StartsWith("777_") && LvDespatchDataSource != null)
                    {
                        // The text after the prefix is the package id; for example, "777_15" gives
                        // 15.
                        int iDespatchID =
                            e.result.code.Replace("777_", "").ToInt();
                        // FindLast means that if the list holds the same id twice, the later entry
                        // is the one changed.
                        Api.Class.Despatch iDespatch =
                            LvDespatchDataSource.FindLast(item => item.id == iDespatchID);
                        if (iDespatch != null)
                        {
                            // A package already on the current job is refused; a package on
                            // another job is moved only if the operator agrees.
                            if (iDespatch.id_job > 0)
                            {
                                if (iDespatch.id_job == this.iJobID)
                                {
                                    await DisplayAlert("Chyba",
                                                       "Uvedené balenie už bolo zaradené k zákazke.",
                                                       "Ok");
                                    ContentPreloader.PreloaderHide(this);
                                    return;
                                }
                                else
                                {
                                    if (!await DisplayAlert("Chyba",
                                                            "Nasnímané balenie bolo zaradené pod zákazku: " + iDespatch.job + ". Chcete zmeniť zaradenie nasnímaného balíka?",
                                                            "Áno, zmeniť",
                                                            "Nie"))
                                    {
                                        ContentPreloader.PreloaderHide(this);
                                        return;
                                    }
                                }
                            }

                            // Changes the shared list item in place; FillItemsSource then rebinds
                            // so the row and the unassigned count in the title update.
                            iDespatch.id_job     = this.iJobID;
                            iDespatch.job        = this.sJobName;
                            iDespatch.job_number = this.sJobNumber;

                            await FillItemsSource();
                        }
                        else
                        {
                            await DisplayAlert("Chyba",
                                               "Uvedené balenie sa v zozname nenachádza.",
                                               "Ok");
                        }
                    }

                    ContentPreloader.PreloaderHide(this);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Fetches the job named by a "444_" code and, on success, makes it the target for the
        /// package scans that follow.
        /// </summary>
        private void Barcode_Job(Barcode.BarcodeEventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async() =>
                {
                    ContentPreloader.PreloaderShow(this, "Čakajte", "Spracovávam záznam: " + e.result.code);

                    // Starts as a fresh Job; if the lookup fails with anything other than a
                    // not-found status, this object is kept, and the id check below decides
                    // whether the current job changes.
                    Api.Class.Job iJob = new Api.Class.Job();
                    try
                    {
                        if (e.result.code.StartsWith("444_"))
                        {
                            iJob =
                                (new Api.ServiceClient.Job()).GetByID(e.result.code.Replace("444_",
                                                                                            "").ToInt());
                        }
                    }
                    catch (Api.Class.ServiceException ex)
                    {
                        // A not-found status gets its own message and ends the handler; other
                        // service errors use the general API alert and continue.
                        if (ex.Status == System.Net.HttpStatusCode.NotFound)
                        {
                            await DisplayAlert("Chyba",
                                               "Zákazka s kódom: " + e.result.code + " nebola nájdená.",
                                               "Ok");
                            ContentPreloader.PreloaderHide(this);
                            return;
                        }
                        else
                        {
                            Utility.ApiExceptionAlert(ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    try
                    {
                        // The previous job stays current unless a job with a positive id came
                        // back, so a failed lookup does not clear it.
                        if (iJob.id > 0)
                        {
                            this.iJobID      = iJob.id;
                            this.sJobName    = iJob.name;
                            this.sJobNumber  = iJob.number_job;
                            // Shown as "number - name"; the black text color marks that a job is
                            // loaded.
                            LblJobName.Text  = this.sJobNumber + " - " + this.sJobName;
                            LblJobName.TextColor = Color.Black;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                    }

                    ContentPreloader.PreloaderHide(this);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    } // PageDespatchIncome
}
