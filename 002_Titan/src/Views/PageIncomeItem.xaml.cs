/*
 * Edits one income line item in a modal page: it shows the item's code, name, quantity, net price
 * and VAT rate, keeps the net and gross price boxes in step, and shows the product's stock
 * balances. The product is picked through a finder page, whose callback loads full product data
 * from the API and fills the form again. On save, the form values are written into the item and
 * checked. If the parent income already has a server id, the item is sent to the API first, then
 * saved locally and the page is closed. The parent page supplies the income context and is told
 * about items saved to the server.
 */
using System;
using SignaturePad.Forms;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Titan.Services;
using Xamarin.Essentials;

namespace Titan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageIncomeItem : ContentPage
	{
        public enum KindType { Inland = 1, Inventory = 2, ExpenseType = 3, DeliveryType = 4 } // Income.kind (0 = none)
        /// <summary>
        /// Source of the income context (id, type, company) and the target of AddItemStockState
        /// after a server save.
        /// </summary>
        private PageIncome ParentPage { get; set; }
        /// <summary>
        /// The item being edited; its fields are overwritten on save and by the product finder
        /// callback.
        /// </summary>
        private Database.Class.IncomeItem iItem = new Database.Class.IncomeItem();
        /// <summary>
        /// When true, Save accepts a quantity of zero or less.
        /// </summary>
        private bool bAllowEmptyQuantity = false;
        /// <summary>
        /// Re-entrancy guard for the price handlers: while one handler writes into the other price
        /// box, the change event that write raises returns at once instead of writing back.
        /// </summary>
        private bool bPriceLocked = false;


        public PageIncomeItem(Database.Class.IncomeItem iItem, PageIncome iParentPage, Boolean bAllowEmptyQuantity)
        {
            try
            {
                this.InitializeComponent();

                this.ParentPage = iParentPage;
                this.iItem = iItem;

                this.bAllowEmptyQuantity = bAllowEmptyQuantity;

                // Handlers are attached only after InitializeComponent, so building the page
                // raises no recalculation; values are loaded later in OnAppearing.
                this.TxPrice.TextChanged += new System.EventHandler<TextChangedEventArgs>(TxPrice_TextChanged);
                this.TxPriceWithVAT.TextChanged += new System.EventHandler<TextChangedEventArgs>(TxPriceWithVAT_TextChanged);
                this.TxPriceVAT.TextChanged += new System.EventHandler<TextChangedEventArgs>(TxPriceVAT_TextChanged);

            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

        /// <summary>
        /// Derives the gross price from the net price and the VAT percent, rounded to 2 places; for
        /// example 100 at 20 % gives 100 * 120 / 100 = 120.00.
        /// </summary>
        private void TxPrice_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if (bPriceLocked)
                {
                    return;
                }

                // Setting TxPriceWithVAT.Text below raises its TextChanged handler, which sees the
                // lock and leaves TxPrice alone.
                bPriceLocked = true;

                TxPriceWithVAT.Text = Math.Round((Extension.ToDecimal(TxPrice.Text) * ((100 + Extension.ToDecimal(TxPriceVAT.Text)) / 100)), 2).ToString();

                bPriceLocked = false;
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }

        }

        /// <summary>
        /// Reverse of the net-to-gross handler: it divides the gross price by (100 + VAT) / 100 and
        /// keeps 4 decimals, so 120 at 20 % gives 100.0000.
        /// </summary>
        private void TxPriceWithVAT_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if (bPriceLocked)
                {
                    return;
                }

                bPriceLocked = true;

                TxPrice.Text = Math.Round((Extension.ToDecimal(TxPriceWithVAT.Text) / ((100 + Extension.ToDecimal(TxPriceVAT.Text)) / 100)), 4).ToString();

                bPriceLocked = false;
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }

        }

        /// <summary>
        /// A VAT change recomputes from whichever price is present: the gross price from the net
        /// price when the net price has text, otherwise the net price from the gross price.
        /// </summary>
        private void TxPriceVAT_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if (bPriceLocked)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(TxPrice.Text))
                {
                    TxPrice_TextChanged(null, null);
                }
                else
                {
                    TxPriceWithVAT_TextChanged(null, null);
                }
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }

        }

        /// <summary>
        /// The form is loaded each time the page appears, so it shows the item's current field
        /// values.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                FillForm();
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }

        }

        /// <summary>
        /// Copies the item into the controls. The price is set before VAT, so the gross price is
        /// computed first with the old VAT text and then again when the VAT box changes.
        /// </summary>
        private void FillForm()
        {
            try
            {
                TxCode.Text = iItem.code;
                TxName.Text = iItem.name;
                TxQuantity.Text = iItem.quantity.ToString();
                TxPrice.Text = Math.Round(iItem.price, 4).ToString();
                TxPriceVAT.Text = iItem.vat.ToString();

                // Appends the item's unit in parentheses to the quantity label, only when a unit
                // is set.
                LblQuantity.Text = "Množstvo" + (!string.IsNullOrEmpty(iItem.unit) ? " (" + iItem.unit + ")" : "");

                // Delete is shown only for items that already have a local id.
                BtnDelete.IsVisible = (iItem.id > 0);


                // Loads stock balances; this does nothing until a product is chosen.
                BtnRefresh_Clicked(null, null);
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

        /// <summary>
        /// Form values are copied into iItem before validation, so a rejected save still leaves
        /// them on the item.
        /// </summary>
        private void BtnSave_Clicked(System.Object sender, EventArgs e)
        {
            try
            {
                iItem.updated = DateTime.Now;

                iItem.code = TxCode.Text;
                iItem.name = TxName.Text;
                iItem.price = Extension.ToDecimal(TxPrice.Text);
                iItem.vat = Extension.ToInt(TxPriceVAT.Text);
                iItem.quantity = Extension.ToDecimal(TxQuantity.Text);

                // A product must be chosen through the finder; the focus moves to the finder
                // button.
                if (iItem.id_product == 0)
                {
                    DisplayAlert("Chyba", "Musíte vybrať produkt (kód / názov)!", "Ok");
                    this.BtnEanFind.Focus();
                    return;
                }

                // With bAllowEmptyQuantity true, any quantity passes.
                if (iItem.quantity <= 0 && bAllowEmptyQuantity == false)
                {
                    DisplayAlert("Chyba", "Musíte vyplniť množstvo!", "Ok");
                    this.TxQuantity.Focus();
                    return;
                }

                // Only an income already stored on the server (id > 0) gets the item sent there;
                // otherwise the item is saved only locally.
                if (ParentPage.iIncome.id > 0)
                {
                    try
                    {
                        // Builds an API income from the parent with just this one item, converted
                        // using the income type.
                        Api.Class.Income iIncome = ParentPage.iIncome.ConvertToApi(false);
                        iIncome.items = new List<Api.Class.Income.IncomeItem>();
                        iIncome.items.Add(iItem.ConvertToApi(this.ParentPage.iIncome.type));

                        var state = new Api.ServiceClient.Income().CreateItem(iIncome);

                        if (!state.success)
                        {
                            // Any failed result falls through to the generic error alert below.
                            throw new Exception();
                        }

                        // A positive result is taken as the server's item id and stored in
                        // id_item.
                        if (Extension.ToInt(state.result) > 0)
                        {
                            iItem.id_item = Extension.ToInt(state.result);
                        }

                        ParentPage.AddItemStockState(iItem);
                    }
                    catch (Api.Class.ServiceException sErr)
                    {
                        // API and other errors only show an alert; execution still goes on to the
                        // local save and the page closes.
                        Utility.ApiExceptionAlert(sErr);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                }

                Database.IncomeItem.Save(iItem);

                Navigation.PopModalAsync();

            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

        private void BtnCancel_Clicked(System.Object sender, EventArgs e)
        {
            try
            {

                Navigation.PopModalAsync();

            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

        private async void BtnDelete_Clicked(System.Object sender, EventArgs e)
        {
            try
            {
                // Deletes locally only after the user confirms; no server call is made here.
                if (await DisplayAlert("Vymazať", "Naozaj chcete vymazať položku?", "Áno, vymazať", "Nie"))
                {
                    Database.IncomeItem.Delete(iItem);

                    await Navigation.PopModalAsync();
                }

            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

        private void BtnEanFind_Clicked(System.Object sender, EventArgs e)
        {
            try
            {
                // Opens the product finder as a modal page; the delegate runs with the chosen
                // product.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Product, delegate (PageFinder.Result result)
                {
                    // The id and name from the finder are kept even if the product lookup below
                    // fails.
                    iItem.id_product = result.id;
                    iItem.name = result.name;

                    try
                    {
                        Api.Class.Product aResult = new Api.ServiceClient.Product().GetByID(result.id);

                        iItem.code = aResult.code;
                        iItem.name = aResult.name;
                        iItem.vat = aResult.vat;
                        iItem.unit = aResult.unit;
                        // The price depends on the parent income's type and company, while
                        // price_unit takes the product's average price.
                        iItem.price = Global.GetIncomeItemPrice(ParentPage.iIncome.type, ParentPage.iIncome.id_company, aResult);
                        iItem.price_unit = aResult.price_average;
                    }
                    catch (Api.Class.ServiceException sErr)
                    {
                        Utility.ApiExceptionAlert(sErr);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    // Redisplays the item, which also reloads the stock list for the new product.
                    FillForm();
                })));
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }

        }

        private void BtnRefresh_Clicked(System.Object sender, EventArgs e)
        {
            try
            {
                if (iItem != null && iItem.id_product > 0)
                {
                    // The stock load runs as an async lambda on the main thread, since it changes
                    // list controls.
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        await FillFormStock();
                    });
                }
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

        public async Task FillFormStock()
        {
            try
            {
                // Without a product id there is nothing to query, and the list is left as it is.
                if (iItem != null && iItem.id_product > 0)
                {
                    try
                    {
                        // The list is cleared before the request, so a failed or empty result
                        // leaves it empty with zero height.
                        LvStockState.ItemsSource = null;
                        LvStockState.HeightRequest = 0;

                        List<Api.Class.Stock> lStockList = new Api.ServiceClient.Stock().GetBalanceList(iItem.id_product);

                        if (lStockList != null && lStockList.Count > 0)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await Task.Delay(100);
                            }

                            LvStockState.ItemsSource = lStockList;
                            // Height is 50 per row plus 5; for example 3 balances give 155.
                            LvStockState.HeightRequest = Convert.ToDouble((lStockList.Count * 50) + 5);
                        }
                    }
                    catch (Api.Class.ServiceException sErr)
                    {
                        Utility.ApiExceptionAlert(sErr);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
            }
            catch (Exception err)
            {
                Utility.WriteError(err.ToString());
            }
        }

    }
}
