/*
 * A Xamarin.Forms page where despatch packages loaded from the server are marked by scanning their
 * barcodes, and the marked ones are saved as negative income records, one per job. FillItems loads
 * the package list and then rebuilds the job filter picker, whose entries come from the server
 * filter or are derived from the loaded packages. FillItemsSource then binds the rows matching the
 * selected job to the ListView. The list in LvDespatchDataSource is shared by every handler, and
 * each row's background colour is its scan state: white means not scanned and yellow means
 * scanned. Scanner events go through Barcode_OnChanged to ManageDespatch, and the add-to-income
 * button passes the yellow rows to CreateIncome on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ServiceException = Api.Class.ServiceException;
using BarcodeZXing;
using System.Threading.Tasks;
using System.Net;
using Xamarin.Essentials;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDespatch : ContentPage
    {
        /// <summary>
        /// List row model that adds a background colour to the API despatch record; the colour is
        /// both what the row shows and the only record of whether the package has been scanned on
        /// this page.
        /// </summary>
        private class DespatchSource : Api.Class.Despatch
        {
            public DespatchSource()
            {
                // White is the unscanned state; FillItemsSource counts rows with this colour for
                // the title, and FillItemsClearColor resets rows to it.
                background = Color.White;
            }

            public Color background { get; set; }
        }
        /// <summary>
        /// Colour given to a row when its package is scanned; BtnAddToIncome_Clicked selects rows
        /// by comparing against it.
        /// </summary>
        private Color cListSelectedColor = Color.Yellow;
        /// <summary>
        /// When the shown list has at least this many rows, LblListMaxCount is made visible.
        /// </summary>
        private int iMaxListItemsCount = 999;
        /// <summary>
        /// Master list of all loaded packages, scanned or not; the picker filter only narrows the
        /// copy bound to the ListView, never this list.
        /// </summary>
        private List<DespatchSource> LvDespatchDataSource = new List<DespatchSource>();
        /// <summary>
        /// Maps a job id to the text shown in the job picker; FillItemsSource maps the picked text
        /// back to an id through it.
        /// </summary>
        private Dictionary<int, string> PckFilterJobDataSource = new Dictionary<int, string>();
        /// <summary>
        /// First picker entry; it is never a key value in PckFilterJobDataSource, so choosing it
        /// leaves the job id at 0 and shows every row.
        /// </summary>
        private String sFilterJobAllText = "Všetky zákazky";
        public PageDespatch()
        {
            try
            {
                InitializeComponent();
                ContentPreloader.PreloaderInit(this);
                // Native selection is cleared at once, so tapping a row never marks it; rows are
                // marked only through scanning, by colour.
                LvDespatch.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;
                Barcode.Changed += Barcode_OnChanged;
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // FillItems is called without reload, so returning to the page refetches only when
                // the Despatch change flag is set or nothing has been bound yet.
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems();
                });
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        private async Task FillItems(bool reload = false)
        {
            try
            {
                // The flag is consumed here, so a change recorded elsewhere (for example by
                // CreateIncome) causes exactly one forced reload.
                if (Services.LocalData.Changes.Despatch)
                {
                    Services.LocalData.Changes.Despatch = false;
                    reload = true;
                }
                if (reload || LvDespatch.ItemsSource == null)
                {
                    ContentPreloader.PreloaderShow(this, "Načítavam");
                    try
                    {
                        // A new list replaces the old one, so all scan marks (yellow rows) are
                        // lost on every reload.
                        this.LvDespatchDataSource = new List<DespatchSource>();
                        List<Api.Class.Despatch> apiList = new Api.ServiceClient.Despatch().GetList(false);
                        if (apiList != null && apiList.Count > 0)
                        {
                            apiList.ForEach(item =>
                            {
                                // Each API record is passed to Extension.Load together with a
                                // fresh white DespatchSource, and the result is stored as a row.
                                this.LvDespatchDataSource.Add((DespatchSource)Extension.Load(new DespatchSource(), item));
                            });
                        }
                        // Order matters: the filter may be built from the rows just loaded, the
                        // picker is filled from that filter, and FillItemsSource reads the
                        // picker's selection.
                        await FillItemsFilter();
                        this.FillItemsFilterSource();
                        await FillItemsSource();
                    }
                    catch (ServiceException e)
                    {
                        Utility.ApiExceptionAlert(e);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                    await Task.Delay(100);
                    ContentPreloader.PreloaderHide(this);
                }
                // Ends the pull-to-refresh spinner whether or not a reload happened or it failed.
                if (LvDespatch.IsRefreshing)
                {
                    LvDespatch.EndRefresh();
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        private async Task FillItemsFilter()
        {
            try
            {
                // The dictionary is emptied before fetching, so a failed request leaves the picker
                // with only the all-jobs entry.
                this.PckFilterJobDataSource.Clear();

                try
                {
                    List<Api.Class.Despatch.DespatchFilter> apiList = new Api.ServiceClient.Despatch().GetCustomFilter(false);
                    if (apiList != null && apiList.Count > 0)
                    {
                        apiList.ForEach(item =>
                        {
                            // Keys are job ids; a job id repeated by the server makes Add throw,
                            // which lands in the generic catch below and shows the error alert,
                            // leaving the entries added so far.
                            this.PckFilterJobDataSource.Add(
                                item.id_job,
                                item.job_number + " - " + item.value
                            );
                        });
                    }
                    else
                    {
                        // Fallback when the server returns no filter: one entry per distinct
                        // positive job id among loaded rows, built from that job's number and its
                        // distinct company names. For example, job 5 rows with companies A, B, A
                        // and job number J5 give "J5 - A, B".
                        this.LvDespatchDataSource.Where(i => i.id_job > 0).Select(i => i.id_job).Distinct().ToList().ForEach(id_job =>
                        {
                            try
                            {
                                String sItemCompanyList = String.Empty;
                                // Takes the job number from the last row of that job, or an empty
                                // string.
                                String sJob = this.LvDespatchDataSource.FindLast(i => i.id_job == id_job)?.job_number ?? String.Empty;

                                this.LvDespatchDataSource.Where(i => i.id_job == id_job && !String.IsNullOrEmpty(i.company)).Select(i => i.company).Distinct().ToList().ForEach(company =>
                                {
                                    // Joins the names with ", ", adding a separator only after the
                                    // first name.
                                    sItemCompanyList = sItemCompanyList + (!String.IsNullOrEmpty(sItemCompanyList) ? ", " : "") + company;
                                });
                                // Ids come from Distinct, so this check only guards against an
                                // entry already being present.
                                if (!this.PckFilterJobDataSource.ContainsKey(id_job))
                                {
                                    this.PckFilterJobDataSource.Add(id_job, sJob + " - " + sItemCompanyList);
                                }
                            }
                            catch (Exception e)
                            {
                                Utility.WriteError(e.ToString());
                            }
                        });
                    }
                }
                catch (ServiceException e)
                {
                    Utility.ApiExceptionAlert(e);
                }
                catch (Exception)
                {
                    await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        private async Task FillItemsSource()
        {
            try
            {
                int iSelectedCount = 0;
                // With no rows the list is unbound and the title shows 0.
                if (this.LvDespatchDataSource != null && this.LvDespatchDataSource.Count > 0)
                {
                    // Clearing ItemsSource before reassigning forces a rebind even when the same
                    // list instance is assigned again; colour changes on rows are not otherwise
                    // seen by the ListView, since the row class raises no change notifications.
                    LvDespatch.ItemsSource = null;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android a 100 ms pause is put between clearing and resetting the
                        // source.
                        await Task.Delay(100);
                    }
                    int iFilterJobID = 0;
                    if (!String.IsNullOrEmpty(PckFilterJob.SelectedItem?.ToString()))
                    {
                        String sFilterJob = PckFilterJob.SelectedItem?.ToString();
                        if (!String.IsNullOrEmpty(sFilterJob))
                        {
                            // The job id is found from the display text; if two jobs have the same
                            // text, FindLast takes the later entry. The all-jobs text never
                            // matches, so the id stays 0.
                            if (this.PckFilterJobDataSource.Values.Contains(sFilterJob))
                            {
                                iFilterJobID = this.PckFilterJobDataSource.ToList().FindLast(item => item.Value == sFilterJob).Key;
                            }
                        }
                    }
                    List<DespatchSource> SourceList = this.LvDespatchDataSource;
                    // A job id of 0 means no filter, and the master list itself is bound.
                    if (iFilterJobID > 0)
                    {
                        SourceList = this.LvDespatchDataSource.Where(item => item.id_job == iFilterJobID).ToList();
                    }
                    // Counts rows in the shown list that are still white, i.e. not yet scanned;
                    // this number goes into the page title.
                    iSelectedCount = SourceList.FindAll(item => item.background == Color.White).Count;
                    LvDespatch.ItemsSource = SourceList;
                    // The list is sized to its contents at 80 units per row plus 5, e.g. 3 rows
                    // give a height of 245.
                    LvDespatch.HeightRequest = Convert.ToDouble((SourceList.Count) * 80 + 5);
                    LblListMaxCount.IsVisible = SourceList.Count >= this.iMaxListItemsCount;
                }
                else
                {
                    LvDespatch.ItemsSource = null;
                    LvDespatch.HeightRequest = 0;
                }
                this.Title = "Výdaj bal: " + iSelectedCount.ToString();
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        private void FillItemsFilterSource()
        {
            try
            {
                // Disabling the picker makes PckFilterJob_SelectedIndexChanged return early, so
                // clearing and refilling Items does not set off a FillItemsSource for each change.
                PckFilterJob.IsEnabled = false;
                // Remembers the current choice so it can be restored after the rebuild; with
                // nothing selected it falls back to the all-jobs entry.
                String sSelectedValue = PckFilterJob.SelectedItem?.ToString() ?? sFilterJobAllText;
                PckFilterJob.Items.Clear();
                PckFilterJob.Items.Add(sFilterJobAllText);
                if (this.PckFilterJobDataSource != null && this.PckFilterJobDataSource.Count > 0)
                {
                    this.PckFilterJobDataSource.ToList().ForEach(item =>
                    {
                        PckFilterJob.Items.Add(item.Value);
                    });
                    // A choice whose job no longer exists falls back to all jobs; the all-jobs
                    // text itself also passes through here and is set back to itself.
                    if (!this.PckFilterJobDataSource.Values.Contains(sSelectedValue))
                    {
                        sSelectedValue = sFilterJobAllText;
                    }
                    // Runs only when the filter has entries; otherwise the picker holds only the
                    // all-jobs entry and no selection is set.
                    PckFilterJob.SelectedItem = sSelectedValue;
                }
                PckFilterJob.IsEnabled = true;
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        private async Task FillItemsClearColor()
        {
            try
            {
                if (LvDespatch.ItemsSource != null)
                {
                    // Only lists bound by FillItemsSource are handled; any other source type is
                    // left as it is.
                    if (LvDespatch.ItemsSource is List<DespatchSource>)
                    {
                        List<DespatchSource> list = (List<DespatchSource>)LvDespatch.ItemsSource;
                        // The default colour is read from a new row object, so it always matches
                        // the constructor's white.
                        Color cLightColor = new DespatchSource().background;
                        foreach (DespatchSource item in list)
                        {
                            item.background = cLightColor;
                        }
                        // The list is rebound the same way as in FillItemsSource so that the reset
                        // colours are drawn.
                        LvDespatch.ItemsSource = null;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(100);
                        }
                        LvDespatch.ItemsSource = list;
                    }
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        /// <summary>
        /// Pull-to-refresh forces a full reload; FillItems ends the refresh spinner.
        /// </summary>
        private async void LvDespatch_Refreshing(object sender, EventArgs e)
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
        /// Runs on a background task started by BtnAddToIncome_Clicked, which is why alerts are
        /// sent to the main thread through ThreadHelper.
        /// </summary>
        private async Task CreateIncome(List<DespatchSource> iSelectedList)
        {
            try
            {
                if (LvDespatch.ItemsSource != null)
                {
                    if (LvDespatch.ItemsSource is List<DespatchSource>)
                    {
                        ContentPreloader.PreloaderShow(this, "Čakajte prosím", "Spracovávam záznamy");

                        // One income record is created for each distinct job among the selected
                        // rows, e.g. rows from jobs 3, 3 and 8 produce two records.
                        List<int> jobIDs = new List<int>(iSelectedList.Select(i => i.id_job).Distinct().ToArray());

                        int iSavedCount = 0;

                        // Both change flags are set before any save, whatever the outcome, so the
                        // next FillItems on this page reloads its list.
                        Services.LocalData.Changes.IncomeNegative = true;
                        Services.LocalData.Changes.Despatch = true;
                        foreach (int iJobID in jobIDs)
                        {
                            // Company and job fields of the record are taken from the first row of
                            // the group.
                            List<DespatchSource> detailList = iSelectedList.FindAll(item => item.id_job == iJobID);
                            if (detailList.Count > 0)
                            {
                                Database.Class.Income saveRecord = new Database.Class.Income()
                                {
                                    id = -1,
                                    type = (int)Database.Class.Income.IncomeType.IncomeNegative, // Výdajka
                                    id_company = detailList[0].id_company,
                                    id_job = detailList[0].id_job,
                                    company = detailList[0].company,
                                    job = detailList[0].job
                                };
                                // If any product lookup fails, the loop stops and the whole job is
                                // skipped; other jobs are still processed.
                                bool bProductFailed = false;
                                foreach (DespatchSource detail in detailList)
                                {
                                    Api.Class.Product product = new Api.Class.Product();
                                    try
                                    {
                                        product = new Api.ServiceClient.Product().GetByID(detail.id_product);
                                    }
                                    catch (ServiceException e)
                                    {
                                        Utility.ApiExceptionAlert(e);
                                        bProductFailed = true;
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        ThreadHelper.RunOnMainThread(() =>
                                        {
                                            DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                        });
                                        ContentPreloader.PreloaderHide(this);
                                        bProductFailed = true;
                                        break;
                                    }

                                    // Products whose id is not positive are left out of the record
                                    // without stopping it.
                                    if (product.id > 0)
                                    {
                                        // Each item links back to the package through
                                        // id_delivery_place and code; the quantity defaults to 1
                                        // when the package has none or a negative one, and the
                                        // price comes from Services.Global.GetIncomeItemPrice for
                                        // the record's type and company.
                                        saveRecord.items.Add(new Database.Class.IncomeItem()
                                        {
                                            id_income = saveRecord.id,
                                            id_product = product.id,
                                            id_delivery_place = detail.id,
                                            code = detail.id.ToString(),
                                            name = product.name,
                                            quantity = (detail.quantity > 0 ? detail.quantity : 1),
                                            price = Services.Global.GetIncomeItemPrice(saveRecord.type, saveRecord.id_company, product),
                                            price_unit = product.price_average,
                                            unit = product.unit,
                                            vat = product.vat
                                        });
                                    }
                                }
                                if (bProductFailed)
                                {
                                    continue;
                                }

                                try
                                {
                                    ContentPreloader.PreloaderShow(this, "Čakajte prosím", "Ukladám výdajku: " + saveRecord.job);
                                    // Only records the server reports as successful are counted;
                                    // failures are alerted and the loop moves on to the next job.
                                    if (new Api.ServiceClient.Income().Create(saveRecord.ConvertToApi(false)).success)
                                    {
                                        iSavedCount++;
                                    }
                                }
                                catch (ServiceException e)
                                {
                                    Utility.ApiExceptionAlert(e);
                                }
                                catch (Exception e)
                                {
                                    Utility.WriteError(e.ToString());
                                    ThreadHelper.RunOnMainThread(() =>
                                    {
                                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                    });
                                }
                            }
                        }

                        // After at least one save the list is reloaded, which clears all scan
                        // marks, and the number of records created is shown; with no saves the
                        // marked rows stay as they are.
                        if (iSavedCount > 0)
                        {
                            ThreadHelper.RunOnMainThread(async () =>
                            {
                                await FillItems(true);
                                await DisplayAlert("Hotovo", "Označené miesta dodania boli z rôznych zákaziek. Výdajky boli preto automaticky uložené. Počet vytvorených výdajok: " + iSavedCount.ToString() + ".", "Ok");
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
            finally
            {
                // The preloader is hidden on every exit path, including early ones inside the
                // loop.
                ContentPreloader.PreloaderHide(this);
            }
        }
        private void BtnAddToIncome_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (LvDespatch.ItemsSource != null && LvDespatch.ItemsSource is List<DespatchSource>)
                {
                    // The selection is taken from the master list, so packages scanned under a
                    // different job filter are included as well.
                    List<DespatchSource> iSelectedList = this.LvDespatchDataSource.FindAll(item => item.background == cListSelectedColor);
                    if (iSelectedList.Count == 0)
                    {
                        DisplayAlert("Chyba", "Najskôr musíte označiť miesto dodania nasnímaním čiarového kódu. ", "Ok");
                        return;
                    }
                    // The save runs on a background task that is not awaited, so the handler
                    // returns at once and the preloader shows progress.
                    Task.Run(async () =>
                    {
                        await CreateIncome(iSelectedList);
                    });
                }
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
                Navigation.PushModalAsync(new ZXingBarcodePage((result) =>
                {
                    // Camera results are fed into the shared Barcode source tagged as "camera", so
                    // they reach Barcode_OnChanged like scanner input.
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void BtnGoToDespatchIncome_Clicked(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    // Navigation goes through the main page menu, on the main thread.
                    await MainPage.Instance.NavigateFromMenu(Models.MainPageMenuItem.ItemType.DespatchIncome);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Each barcode result is handled by one subscriber only; results already claimed
                // elsewhere are ignored, and so are RFID and NFC reads.
                if (e.result.processed)
                {
                    return;
                }
                if (e.result.type == "RFID" || e.result.type == "NFC")
                {
                    return;
                }
                // A result is claimed only while this page is visible, and it is claimed even when
                // its code turns out not to start with the package prefix.
                if (MainPage.Instance.IsPageVisible(this))
                {
                    e.result.processed = true;
                    if (e.result.code.StartsWith("777_"))
                    {
                        Barcode_Despatch(e);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void Barcode_Despatch(Barcode.BarcodeEventArgs e)
        {
            try
            {
                // The work runs on the main thread because it updates the list and shows dialogs.
                ThreadHelper.RunOnMainThread(() =>
                {
                    ManageDespatch();
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }

            #region Despatch

            // Local async function capturing the event args. Every exit path hides the preloader:
            // packages already delivered elsewhere, removed on the server or already scanned are
            // rejected, and a package outside the current job filter is marked only after the user
            // confirms.
            async void ManageDespatch()
            {
                if (e.result.code.StartsWith("777_") && LvDespatchDataSource != null)
                {
                    DespatchSource despatch = null;
                    int iDespatchID = 0;
                    ContentPreloader.PreloaderShow(this, "Čakajte", "Spracovávam záznam: " + e.result.code);

                    // The id is the code with every "777_" removed, converted with
                    // Extension.ToInt; for example "777_42" gives 42.
                    iDespatchID = Extension.ToInt(e.result.code.Replace("777_", ""));
                    try
                    {
                        // Any delivered quantity above zero on the server means the package was
                        // already issued in another document, so it is refused.
                        if (new Api.ServiceClient.Despatch().GetDeliveredQuantity(iDespatchID) > 0)
                        {
                            await DisplayAlert("Chyba", "Uvedené balenie už bolo vyskladnené v inom doklade.", "Ok");
                            ContentPreloader.PreloaderHide(this);
                            return;
                        }
                    }
                    catch (ServiceException se)
                    {
                        // A 404 means the package no longer exists on the server, so it is also
                        // removed from the master list and the shown list is rebuilt.
                        if (se.Status == HttpStatusCode.NotFound)
                        {
                            despatch = LvDespatchDataSource.FindLast(item => item.id == iDespatchID);
                            if (despatch != null)
                            {
                                LvDespatchDataSource.Remove(despatch);
                                ThreadHelper.RunOnMainThread(async () =>
                                {
                                    await FillItemsSource();
                                });
                            }
                            await DisplayAlert("Chyba", "Uvedené balenie bolo vymazané.", "Ok");
                            ContentPreloader.PreloaderHide(this);
                            return;
                        }
                        Utility.ApiExceptionAlert(se);
                        ContentPreloader.PreloaderHide(this);
                        return;
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                        ContentPreloader.PreloaderHide(this);
                        return;
                    }

                    despatch = LvDespatchDataSource.FindLast(item => item.id == iDespatchID);
                    if (despatch != null)
                    {
                        // Scanning the same package twice is refused, so each package appears at
                        // most once in the selection.
                        if (despatch.background == cListSelectedColor)
                        {
                            await DisplayAlert("Chyba", "Uvedené balenie už bolo v tomto doklade nasnímané.", "Ok");
                            ContentPreloader.PreloaderHide(this);
                            return;
                        }
                        else if (LvDespatch.ItemsSource != null &&
                                 LvDespatch.ItemsSource is List<DespatchSource> &&
                                 ((List<DespatchSource>)LvDespatch.ItemsSource).FindLast(item => item.id == iDespatchID) == null)
                        {
                            if (!await DisplayAlert("Filter", "Nasnímané balenie nezodpovedá vyfiltrovanej zákazke. Chcete aj tak označiť balenie? ", "Áno, označiť", "Nie"))
                            {
                                ContentPreloader.PreloaderHide(this);
                                return;
                            }
                        }

                        // Marking is only a colour change; FillItemsSource then rebinds the list
                        // and updates the title count.
                        despatch.background = cListSelectedColor;

                        await FillItemsSource();
                    }
                    else
                    {
                        await DisplayAlert("Chyba", "Uvedené balenie sa v zozname nenachádza.", "Ok");
                    }
                    ContentPreloader.PreloaderHide(this);
                }
            }

            #endregion
        }
        private void PckFilterJob_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignores selection changes made while FillItemsFilterSource is rebuilding the
                // picker.
                if (!PckFilterJob.IsEnabled)
                {
                    return;
                }
                ThreadHelper.RunOnMainThread(async () =>
                {
                    ContentPreloader.PreloaderShow(this, "Načítavam");
                    await FillItemsSource();
                    ContentPreloader.PreloaderHide(this);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void TxFilter_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // The filter entry cannot keep focus; as soon as it gets focus it gives it up.
                TxFilter.Unfocus();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void PckFilterJob_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // When the picker closes, focus moves to TxFilter, which TxFilter_Focused then
                // releases at once.
                TxFilter.Focus();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
