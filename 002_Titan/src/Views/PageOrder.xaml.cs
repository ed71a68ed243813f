/*
 * Shows one order loaded from the service and turns the items the user checks into a new income or
 * negative income that is handed to the income page. Edit(id) replaces the shared iOrder field,
 * then FillForm copies it into the labels and wraps each item in OrderItemSource so the list can
 * carry a checked flag. The generate button collects the checked wrappers and runs CreateIncome on
 * a background task. That task looks up each product, builds income items for the missing
 * quantity, and switches to the main thread to prefill and open the income page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Titan.Models;
using static Titan.Services.LocalData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageOrder : ContentPage
    {
        /// <summary>
        /// Shared by FillForm and CreateIncome. It starts as an empty order, so the form has
        /// something to show before Edit runs.
        /// </summary>
        private Api.Class.Order iOrder = new Api.Class.Order();

        /// <summary>
        /// Adds a checked state to an order item. BtnAddToIncome_Clicked and CreateIncome read the
        /// checks back by casting LvItems.ItemsSource to List&lt;OrderItemSource&gt;.
        /// </summary>
        class OrderItemSource : Api.Class.Order.OrderItem
        {
            public OrderItemSource()
            {
            }

            /// <summary>
            /// Copies every item field and clears the check, so each reload of the form starts with
            /// nothing selected.
            /// </summary>
            public OrderItemSource(Api.Class.Order.OrderItem item)
            {
                this.id = item.id;
                this.id_order = item.id_order;
                this.id_product = item.id_product;
                this.name = item.name;
                this.code = item.code;
                this.quantity = item.quantity;
                this.quantity_instock = item.quantity_instock;
                this.price = item.price;
                this.unit = item.unit;
                this.vat = item.vat;
                this.isChecked = false;
            }

            public bool isChecked { get; set; }
        }

        public PageOrder()
        {
            InitializeComponent();
            ContentPreloader.PreloaderInit(this);

            // Clears the selection straight away, so tapping a row never leaves it selected;
            // checking happens through isChecked instead.
            LvItems.ItemSelected += delegate { LvItems.SelectedItem = null; };
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void Edit(int id)
        {
            try
            {
                // Resets first, so an id of zero or below gives a blank form. If loading fails,
                // the alert is shown and the blank order is still filled in.
                iOrder = new Api.Class.Order();

                if (id > 0)
                {
                    try
                    {
                        iOrder = new Api.ServiceClient.Order().Get(id);
                    }
                    catch (Api.Class.ServiceException exc)
                    {
                        Utility.ApiExceptionAlert(exc);
                    }
                    catch (Exception)
                    {
                        // The alert is not awaited, so FillForm runs while it is still on screen.
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }

                FillForm();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Async void, so Edit does not wait for it. Any exception, including one after the Android
        /// delay, is caught and logged here.
        /// </summary>
        public async void FillForm()
        {
            try
            {
                TxNumber.Text = iOrder.number;
                TxDate.Text = iOrder.date.ToString("dd.MM.yyyy");
                TxCompanyName.Text = iOrder.company;
                // Joins the two parts with " - " only when both are present. For example, "Z12"
                // and "Roof" give "Z12 - Roof", while an empty job_number gives just "Roof".
                TxJobName.Text = iOrder.job_number + ((!string.IsNullOrEmpty(iOrder.job_number) && !string.IsNullOrEmpty(iOrder.job)) ? " - " : "") + iOrder.job;

                // Type 0 picks the first label, which matches CreateIncome creating an
                // IncomeNegative for type 0 and an Income for any other type.
                BtnAddToIncome.Text = (iOrder.type == 0) ? "Generovať výdajku" : "Generovať príjemku";
                // Unbinds the old rows first. When the order has no items, the list stays empty
                // and keeps its previous HeightRequest.
                LvItems.ItemsSource = null;

                List<OrderItemSource> lItemsSource = new List<OrderItemSource>();

                if (iOrder.items != null && iOrder.items.Count > 0)
                {
                    lItemsSource = iOrder.items.Select(item => new OrderItemSource(item)).ToList();

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the new rows are bound 100 ms after the list was cleared.
                        await Task.Delay(100);
                    }

                    LvItems.ItemsSource = lItemsSource;
                    // Gives each row 80 units plus 5. For example, 3 items give 3 * 80 + 5 = 245.
                    LvItems.HeightRequest = Convert.ToDouble(lItemsSource.Count * 80) + 5;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #region PopupState

        private void PopupStateShow(string sDesc)
        {
            try
            {
                ThreadHelper.RunOnMainThread(() =>
                {
                    // The description label is hidden when the text is null or empty, but the
                    // overlay is shown either way.
                    LblStateDesc.IsVisible = (!String.IsNullOrEmpty(sDesc));
                    LblStateDesc.Text = sDesc;

                    AlState.IsVisible = true;
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void PopupStateHide()
        {
            try
            {
                // Hides the overlay only after a 150 ms pause on the main thread.
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await Task.Delay(150);

                    AlState.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        #endregion

        #region Buttons

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    // Goes back to the order list through the main page's menu navigation.
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.OrderList);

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

        private void BtnAddToIncome_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The type pattern only matches the list that FillForm bound, so with no items
                // bound the button does nothing.
                if (LvItems.ItemsSource != null && LvItems.ItemsSource is List<OrderItemSource> lItemsSource)
                {
                    var iSelectedList = lItemsSource.FindAll(item => item.isChecked);

                    if (iSelectedList.Count == 0)
                    {
                        DisplayAlert("Chyba", "Najskôr musíte označiť položky objednávky.", "Ok");
                        return;
                    }

                    // Runs the work on a thread pool task without awaiting it. Because of this,
                    // CreateIncome handles its own errors and sends UI calls through
                    // RunOnMainThread.
                    Task.Run(async () => await CreateIncome(iSelectedList));
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async Task CreateIncome(List<OrderItemSource> iSelectedList)
        {
            try
            {
                if (LvItems.ItemsSource != null && LvItems.ItemsSource is List<OrderItemSource> lItemsSource)
                {
                    ContentPreloader.PreloaderShow(this, "Čakajte prosím", "Spracovávam záznamy");

                    // Sets the change flag that matches the income type chosen just below.
                    if (this.iOrder.type == 0)
                        Changes.IncomeNegative = true;
                    else
                        Changes.Income = true;

                    // The income starts with id -1, and each item copies that value into
                    // id_income.
                    Database.Class.Income iIncome = new Database.Class.Income()
                    {
                        id = -1,
                        type = (this.iOrder.type == 0) ? (int)Database.Class.Income.IncomeType.IncomeNegative : (int)Database.Class.Income.IncomeType.Income,
                        id_company = this.iOrder.id_company,
                        id_job = this.iOrder.id_job,
                        company = this.iOrder.company,
                        job = this.iOrder.job,
                    };

                    foreach (OrderItemSource itemSource in iSelectedList)
                    {
                        Api.Class.Product iProduct = new Api.Class.Product();

                        // A ServiceException shows an alert and leaves iProduct empty with id 0,
                        // so that item is skipped and the loop goes on. Any other failure aborts
                        // the whole income after an alert.
                        try
                        {
                            iProduct = new Api.ServiceClient.Product().GetByID(itemSource.id_product);
                        }
                        catch (Api.Class.ServiceException exc)
                        {
                            Utility.ApiExceptionAlert(exc);
                        }
                        catch (Exception)
                        {
                            ThreadHelper.RunOnMainThread(() => 
                            {
                                DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                            });
                            ContentPreloader.PreloaderHide(this);
                            // The early return still runs the finally block, so the preloader is
                            // hidden a second time.
                            return;
                        }

                        if (iProduct.id > 0)
                        {
                            // Asks only for the shortfall. For example, 10 ordered with 4 in stock
                            // gives 6, and 10 ordered with 12 in stock gives -2, which is clamped
                            // to 0. The price comes from the order item, while the unit price,
                            // unit and VAT come from the product.
                            decimal quantity = itemSource.quantity - itemSource.quantity_instock;

                            if (quantity < 0)
                                quantity = 0;

                            iIncome.items.Add(new Database.Class.IncomeItem()
                            {
                                id_income = iIncome.id,
                                id_product = iProduct.id,
                                code = iProduct.code,
                                name = iProduct.name,
                                quantity = quantity,
                                price = itemSource.price,
                                price_unit = iProduct.price_average,
                                unit = iProduct.unit,
                                vat = iProduct.vat
                            });
                        }
                    }

                    // Navigation and page changes must happen on the main thread, because this
                    // method runs on a background task.
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        try
                        {
                            // If a navigation page for the income type already exists, its current
                            // page is prefilled before it is shown.
                            var iPage = MainPage.Instance.GetNavigationPage((iIncome.type == (int)Database.Class.Income.IncomeType.IncomeNegative) ? MainPageMenuItem.ItemType.IncomeNegative : MainPageMenuItem.ItemType.Income);

                            if (iPage != null)
                            {
                                // This cast assumes the current page is a PageIncome. If it fails,
                                // the error is logged and navigation still takes place.
                                var iPageIncome = (PageIncome)iPage.CurrentPage;
                                iPageIncome.Edit(iIncome, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteError(ex.ToString());
                        }

                        // Navigation runs even when prefilling failed or no page existed yet.
                        await MainPage.Instance.NavigateFromMenu((iIncome.type == (int)Database.Class.Income.IncomeType.IncomeNegative) ? MainPageMenuItem.ItemType.IncomeNegative : MainPageMenuItem.ItemType.Income);
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
            finally
            {
                // Runs on every exit, including when the list was not bound. The main-thread block
                // above may still be pending at that point.
                ContentPreloader.PreloaderHide(this);
            }
        }

        #endregion
    }
}
