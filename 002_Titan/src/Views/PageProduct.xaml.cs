/*
 * Shows a product in one of two modes chosen by bReadOnly: a lookup screen that finds a product
 * through the finder or a barcode scan and lists its stock, or an edit screen that creates a new
 * product on the server. The constructor stores the product, callback and mode, and in lookup mode
 * subscribes to Barcode.Changed. Each OnAppearing runs CustomizeForm and then FillForm; FillForm
 * resets the controls, copies the product values and starts FillFormStock, which loads two stock
 * lists from the service. Finder choices and scans replace iProduct and call FillForm again, and
 * each method catches its own exceptions and logs them with Utility.WriteError.
 */
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Titan.Barcode;
using ServiceException = Api.Class.ServiceException;
using Titan.Storage;
using Titan.Services;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageProduct : ContentPage
    {
        /// <summary>
        /// The product on display. In lookup mode it starts null and is replaced by finder and
        /// barcode lookups, and BtnOk_Clicked clears it again.
        /// </summary>
        Api.Class.Product iProduct;
        /// <summary>
        /// Called only after a successful create in BtnSave_Clicked, receiving the product with its
        /// new id; null is allowed.
        /// </summary>
        Action<Api.Class.Product> eCallback;
        /// <summary>
        /// True gives the lookup screen (stock lists, scan handling, OK and find buttons); false
        /// gives editable fields with Save and Cancel.
        /// </summary>
        Boolean bReadOnly;

        public PageProduct(Api.Class.Product iProduct, Action<Api.Class.Product> eCallback, Boolean bReadOnly = false)
        {
            try
            {
                InitializeComponent();
                this.iProduct = iProduct;
                this.eCallback = eCallback;
                this.bReadOnly = bReadOnly;
                if (bReadOnly == true)
                {
                    // Only the lookup page listens for scans; Barcode_OnChanged also checks that
                    // this page is visible before it acts.
                    Barcode.Changed += Barcode_OnChanged;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                CustomizeForm();
                FillForm();

                // Assigning a blank product before opening the finder means the next appearance,
                // for example after the modal finder closes, does not open the finder again.
                if (bReadOnly == true && iProduct == null)
                {
                    iProduct = new Api.Class.Product();
                    BtnEanFind_Clicked(null, null);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void CustomizeForm()
        {
            try
            {
                // Fields are editable only in edit mode, while the average price, stock lists and
                // find button appear only in lookup mode.
                TxCode.IsEnabled = !bReadOnly;
                TxName.IsEnabled = !bReadOnly;
                TxPrice.IsEnabled = !bReadOnly;
                TxPriceAverage.IsEnabled = !bReadOnly;

                // The label suffix follows the settings flag: the "(s DPH)" text when it is true,
                // otherwise "(bez DPH)".
                LblPrice.Text = "Cena za MJ " + (Settings.Instance.IncomeNegativeItemSaleIsWithVAT == true ? "(s DPH)" : "(bez DPH)");
                LblPriceAverage.IsVisible = bReadOnly;
                TxPriceAverage.IsVisible = bReadOnly;
                SlStockState.IsVisible = bReadOnly;
                LvStockState.IsVisible = bReadOnly;
                BtnOk.IsVisible = bReadOnly;
                BtnEanFind.IsVisible = bReadOnly;
                BtnSave.IsVisible = !bReadOnly;
                BtnCancel.IsVisible = !bReadOnly;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillForm()
        {
            try
            {
                // Resetting first means a null iProduct leaves an empty form, and no values from
                // the previously shown product survive.
                ResetForm();

                if (iProduct != null)
                {
                    TxCode.Text = iProduct.code;
                    TxName.Text = iProduct.name;
                    TxPrice.Text = iProduct.price.ToString();
                    TxPriceAverage.Text = iProduct.price_average.ToString();

                    // Stock loading is started through ThreadHelper and not awaited, so FillForm
                    // returns before the lists are filled.
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        await FillFormStock();
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public async System.Threading.Tasks.Task FillFormStock()
        {
            try
            {
                // Only a product with an id above zero is queried; blank or unsaved products leave
                // both lists empty.
                if (iProduct != null && iProduct.id > 0)
                {
                    // The two lists load in separate try blocks, so a failed balance request still
                    // lets the division list load, and each failure shows its own alert.
                    try
                    {
                        // Clearing first hides stale rows; if the service returns null or an empty
                        // list, the list stays collapsed at height 0.
                        LvStockState.ItemsSource = null;
                        LvStockState.HeightRequest = 0;

                        // GetBalanceList returns the list directly rather than a Task, so the
                        // request runs on the calling thread before anything is bound.
                        List<Api.Class.Stock> lStockList = new Api.ServiceClient.Stock().GetBalanceList(iProduct.id);
                        if (lStockList != null && lStockList.Count > 0)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await System.Threading.Tasks.Task.Delay(100);
                            }

                            LvStockState.ItemsSource = lStockList;
                            // Height is 50 per row plus 5, so three stock rows give 3 * 50 + 5 =
                            // 155.
                            LvStockState.HeightRequest = Convert.ToDouble(lStockList.Count * 50) + 5;
                        }
                    }
                    catch (ServiceException e)
                    {
                        // Service errors go through Utility.ApiExceptionAlert; any other exception
                        // gets the generic server-error alert below.
                        Utility.ApiExceptionAlert(e);
                    }
                    catch (Exception e1)
                    {
                        await DisplayAlert(
                            "Neznáma chyba",
                            "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.",
                            "Ok"
                        );
                    }

                    try
                    {
                        LvStockDivisionState.ItemsSource = null;
                        LvStockDivisionState.HeightRequest = 0;

                        List<Api.Class.Stock.Division> lStockDivisionList = new Api.ServiceClient.Stock().GetProductDivisionList(iProduct.id);
                        if (lStockDivisionList != null && lStockDivisionList.Count > 0)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await System.Threading.Tasks.Task.Delay(100);
                            }

                            LvStockDivisionState.ItemsSource = lStockDivisionList;
                            // Division rows are taller: 80 per row plus 5, so two divisions give
                            // 165.
                            LvStockDivisionState.HeightRequest = Convert.ToDouble(lStockDivisionList.Count * 80) + 5;
                        }
                    }
                    catch (ServiceException e)
                    {
                        Utility.ApiExceptionAlert(e);
                    }
                    catch (Exception e1)
                    {
                        await DisplayAlert(
                            "Neznáma chyba",
                            "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.",
                            "Ok"
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Clears the four text fields and collapses both stock lists; FillForm and the lookup-mode
        /// OK both rely on it.
        /// </summary>
        private void ResetForm()
        {
            try
            {
                TxCode.Text = String.Empty;
                TxName.Text = String.Empty;
                TxPrice.Text = String.Empty;
                TxPriceAverage.Text = String.Empty;

                LvStockState.ItemsSource = null;
                LvStockState.HeightRequest = 0;

                LvStockDivisionState.ItemsSource = null;
                LvStockDivisionState.HeightRequest = 0;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnEanFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The push is not awaited, so this returns at once; the delegate runs later, when
                // the finder reports a choice.
                Navigation.PushModalAsync(
                    new NavigationPage(
                        new PageFinder(
                            PageFinder.SourceType.Product,
                            delegate (PageFinder.Result result)
                            {
                                try
                                {
                                    // The local iProduct shadows the field; only a fetched product
                                    // with an id above zero replaces this.iProduct and refills the
                                    // form, otherwise the current product stays.
                                    Api.Class.Product iProduct = new Api.ServiceClient.Product().GetByID(result.id);
                                    if (iProduct.id > 0 && iProduct.id > 0)
                                    {
                                        this.iProduct = iProduct;
                                        FillForm();
                                    }
                                }
                                catch (ServiceException error)
                                {
                                    Utility.ApiExceptionAlert(error);
                                }
                                catch
                                {
                                    DisplayAlert(
                                        "Neznáma chyba",
                                        "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.",
                                        "Ok"
                                    );
                                }
                            }
                        )
                    )
                );
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Reloads only the stock lists for the current saved product; the text fields are not
        /// refilled.
        /// </summary>
        private void BtnRefresh_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (iProduct != null && iProduct.id > 0)
                {
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        await FillFormStock();
                    });
                }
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
                // The processed flag lives on the shared scan result, so a scan already handled
                // elsewhere is skipped, and setting it below makes later handlers skip this one.
                if (e.result.processed == true)
                {
                    return;
                }

                // RFID and NFC readings are ignored here; only other code types are looked up as
                // products.
                if (e.result.type == "RFID" || e.result.type == "NFC")
                {
                    return;
                }

                if (MainPage.Instance.IsPageVisible(this) == true)
                {
                    try
                    {
                        // If the finder is the top modal page it is closed, so the scan takes over
                        // its role; errors here are swallowed so the scan is still processed.
                        Page ePage = Utility.GetActiveModalPage();
                        if (ePage != null && ePage is NavigationPage && ((NavigationPage)ePage).CurrentPage is PageFinder)
                        {
                            Navigation.PopModalAsync();
                        }
                    }
                    catch { }

                    e.result.processed = true;
                    Barcode_Product(e);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void Barcode_Product(BarcodeEventArgs e)
        {
            try
            {
                // The lookup, form refill and alerts all run through ThreadHelper.RunOnMainThread
                // because they touch controls.
                ThreadHelper.RunOnMainThread(async () =>
                {
                    String sEan = e.result.code;
                    Api.Class.Product iProduct = Global.GetProductByBarcode(sEan);

                    // A match needs an id above zero; otherwise the user gets a not-found alert.
                    if (iProduct.id > 0 && iProduct.id > 0)
                    {
                        this.iProduct = iProduct;
                        FillForm();
                    }
                    else
                    {
                        // Codes with the "999_" prefix are reported as product ids with the prefix
                        // removed, so "999_42" reports ID 42; other codes are reported in full.
                        if (sEan.StartsWith("999_") == true)
                        {
                            await DisplayAlert("Chyba", "Produkt s ID: " + sEan.Replace("999_", "") + " nebol nájdený.", "Ok");
                        }
                        else
                        {
                            await DisplayAlert("Chyba", "Produkt s kódom: " + sEan + " nebol nájdený.", "Ok");
                        }
                    }
                });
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
                Navigation.PushModalAsync(new BarcodeZXing.ZXingBarcodePage(delegate (ZXing.Result result)
                {
                    // The camera text is not looked up here; it is handed to Barcode.NewCode with
                    // its format name and the labels "camera" and "ZXingBarcode".
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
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
                // Needs iProduct from the constructor, because the edit page never creates one
                // itself. The form values are copied before validation, so a rejected save still
                // leaves them in iProduct.
                iProduct.code = TxCode.Text;
                iProduct.name = TxName.Text;
                iProduct.price = TxPrice.Text.ToDecimal();
                
                // An empty name stops the save: the alert is shown, the name field is focused, and
                // nothing is sent.
                if (String.IsNullOrEmpty(iProduct.name) == true)
                {
                    DisplayAlert(
                        "Chyba",
                        "Musíte vyplniť názov!",
                        "Ok"
                    );
                    TxName.Focus();
                    return;
                }

                try
                {
                    // A State with success false is turned into a plain Exception, so it ends in
                    // the generic error alert, not in ApiExceptionAlert.
                    Api.Class.State oState = new Api.ServiceClient.Product().Create(iProduct);
                    if (oState.success == false)
                    {
                        throw new Exception();
                    }

                    // The server's result becomes the new id; the page is closed first and the
                    // caller is notified afterwards with the saved product.
                    iProduct.id = oState.result.ToInt();
                    BtnOk_Clicked(null, null);
                    eCallback?.Invoke(iProduct);
                }
                catch (ServiceException error)
                {
                    Utility.ApiExceptionAlert(error);
                }
                catch
                {
                    DisplayAlert(
                        "Neznáma chyba",
                        "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.",
                        "Ok"
                    );
                }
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
                BtnOk_Clicked(null, null);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Save and Cancel both end here. In lookup mode the product and form are cleared and the
        /// app returns Home through the main menu; in edit mode the modal page is popped.
        /// </summary>
        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (bReadOnly == true)
                {
                    // With iProduct null, the next OnAppearing in lookup mode opens the finder
                    // again.
                    iProduct = null;
                    
                    ResetForm();
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        await MainPage.Instance.NavigateFromMenu(Models.MainPageMenuItem.ItemType.Home);
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await System.Threading.Tasks.Task.Delay(100);
                        }
                    });
                }
                else
                {
                    Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Switches to the Place menu item through the same main-page navigation used by the
        /// lookup-mode OK.
        /// </summary>
        private void BtnPlace_Clicked(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await MainPage.Instance.NavigateFromMenu(Models.MainPageMenuItem.ItemType.Place);
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await System.Threading.Tasks.Task.Delay(100);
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
