/*
 * Handles user actions on the income-document page: adding items from scans or the item form,
 * choosing partner and job, saving, cancelling and signing. Scans enter through Barcode_OnChanged,
 * which routes each code by prefix to Barcode_Job, Barcode_Partner or Barcode_IncomeItem.
 * Barcode_IncomeItem resolves a product, including two-step by-weight scans, and passes it to
 * AddItem. AddItem either opens the item form or merges into or appends to iIncome.items; when the
 * document already has a server id it also posts the line, then saves it locally and refreshes the
 * list. Every method works on the shared iIncome field, which ResetLocalAndFillForm replaces with
 * a fresh negative-id draft and LoadFromLocal replaces with a stored record. Saving and cancelling
 * both end by resetting the page and navigating to the list for the document type.
 */
using Product = Api.Class.Product;
using BarcodeZXing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Titan.Models;
using Titan.Services;
using Titan.Storage;
using Titan.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using static Titan.Barcode;
using static Titan.Storage.Settings;
using Class = Titan.Database.Class;

namespace Titan.Views
{
    public partial class PageIncome : ContentPage
    {
        /// <summary>
        /// Adds a resolved product to the document in the way chosen by the InputDeviceItemAction
        /// setting. dIncomeItemQuantity is 1 for a plain scan and a weight difference for by-weight
        /// scans. bAddToNewItem forces a separate line even in grouped mode. Any unexpected error
        /// is logged and swallowed.
        /// </summary>
        private void AddItem(Product iProduct, decimal dIncomeItemQuantity, bool bAddToNewItem)
        {
            try
            {
                // A product with id 0 or below adds nothing, so an empty product from a failed
                // lookup is ignored without a message.
                if (iProduct.id > 0)
                {
                    // The item-form path runs when either the setting asks for it or the
                    // SwOpenItem switch is on, so the switch overrides the list modes. The form
                    // gets a prefilled item and this page, and nothing is saved here.
                    if (Titan.Storage.Settings.Instance.InputDeviceItemAction == InputDeviceItemActionType.ItemForm || SwOpenItem.IsToggled)
                    {
                        // The inventory flag follows the selected kind; GetKindID falls back to a
                        // default kind when nothing is selected.
                        bool bInventory = (GetKindID() == (int)PageIncomeItem.KindType.Inventory);
                        // The prefill copies code, name, VAT and unit from the product, takes the
                        // price from Global.GetIncomeItemPrice using document type and partner,
                        // and keeps the product's average price in price_unit. PushModalAsync is
                        // not awaited.
                        Navigation.PushModalAsync(new NavigationPage(new PageIncomeItem(new Class.IncomeItem()
                        {
                            id_income = iIncome.id,
                            id_product = iProduct.id,
                            price = Titan.Services.Global.GetIncomeItemPrice(iIncome.type, iIncome.id_company, iProduct),
                            price_unit = iProduct.price_average,
                            quantity = dIncomeItemQuantity,
                            code = iProduct.code,
                            name = iProduct.name,
                            vat = iProduct.vat,
                            unit = iProduct.unit
                        }, this, bInventory)));
                    }
                    else if (Titan.Storage.Settings.Instance.InputDeviceItemAction == InputDeviceItemActionType.AddToListSeparately || Titan.Storage.Settings.Instance.InputDeviceItemAction == InputDeviceItemActionType.AddToListGrouped)
                    {
                        Class.IncomeItem iIncomeItem = null;

                        // In grouped mode an existing line with the same product and the same
                        // price is tried first, then any line with the same product. Find returns
                        // the first match in list order.
                        if (Titan.Storage.Settings.Instance.InputDeviceItemAction == InputDeviceItemActionType.AddToListGrouped)
                        {
                            //first match is  from last item
                            if (iIncomeItem == null)
                                iIncomeItem = iIncome.items.Find(i => { return (i.id_product == iProduct.id && i.price == iProduct.price); });

                            if (iIncomeItem == null)
                                iIncomeItem = iIncome.items.Find(i => { return (i.id_product == iProduct.id); });
                        }

                        // A matched line is reused only when it already has a positive id and no
                        // separate line was requested; in every other case a new line is built
                        // below.
                        if (iIncomeItem != null && iIncomeItem.id > 0 && bAddToNewItem == false)
                        {
                            iIncomeItem.updated = DateTime.Now;
                            // A reused line grows by exactly one, whatever dIncomeItemQuantity is,
                            // and updated is stamped with local time.
                            iIncomeItem.quantity++;
                        }
                        else
                        {
                            // A new line uses the same field mapping as the item-form prefill,
                            // with quantity taken from dIncomeItemQuantity.
                            iIncomeItem = new Database.Class.IncomeItem()
                            {
                                id_income = iIncome.id,
                                id_product = iProduct.id,
                                price = Titan.Services.Global.GetIncomeItemPrice(iIncome.type, iIncome.id_company, iProduct),
                                price_unit = iProduct.price_average,
                                quantity = dIncomeItemQuantity,
                                code = iProduct.code,
                                name = iProduct.name,
                                vat = iProduct.vat,
                                unit = iProduct.unit
                            };
                        }

                        // Only documents with a positive id are posted to the server right away.
                        // Drafts created by ResetLocalAndFillForm have negative ids and keep the
                        // line in local storage only.
                        if (this.iIncome.id > 0)
                        {
                            try
                            {
                                // The request carries the document head with a one-element item
                                // list holding just this line, so existing lines are not sent
                                // again.
                                Api.Class.Income iApiIncome = this.iIncome.ConvertToApi(false);
                                iApiIncome.items = new List<Api.Class.Income.IncomeItem>();
                                iApiIncome.items.Add(iIncomeItem.ConvertToApi(this.iIncome.type));

                                // A response with success false is turned into a plain exception
                                // so that it ends in the generic alert below.
                                var iApiState = new Api.ServiceClient.Income().CreateItem(iApiIncome);
                                if (iApiState.success == false)
                                    throw new Exception();

                                // A positive numeric result from the server becomes the line's
                                // id_item; a result of zero or less leaves id_item as it was.
                                if (iApiState.result.ToInt() > 0)
                                    iIncomeItem.id_item = iApiState.result.ToInt();

                                // The stock check runs only after the server has accepted the
                                // line, so the balance it reads already includes this item.
                                AddItemStockState(iIncomeItem);
                            }
                            catch (Api.Class.ServiceException http)
                            {
                                // Server errors are shown to the user, but the local save below
                                // still runs.
                                Utility.ApiExceptionAlert(http);
                            }
                            catch (Exception)
                            {
                                DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                            }
                        }

                        // The line is stored locally even when the server call failed. The list is
                        // then rebuilt through FillItems(true).
                        Database.IncomeItem.Save(iIncomeItem);

                        FillItems(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// For IncomeNegative documents, reads the product's balance in the selected stock in the
        /// background and warns the user when it is below zero. Other document types return at
        /// once.
        /// </summary>
        public void AddItemStockState(Class.IncomeItem iIncomeItem)
        {
            try
            {
                if (this.iIncome.type != (int)Class.Income.IncomeType.IncomeNegative)
                    return;

                // The task is started and not awaited, so AddItem continues without waiting for
                // the balance request.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        int iDefaultStockID = 0;
                        try
                        {
                            // A stock is taken from the picker only when the picker is visible,
                            // more than one stock exists and the selected index lies inside
                            // LocalData.StockList; for example, index 1 with two stocks uses
                            // StockList[1].id.
                            if (PckStock.IsVisible && LocalData.StockList.Count > 1 && PckStock.SelectedIndex >= 0 && PckStock.SelectedIndex < LocalData.StockList.Count)
                                iDefaultStockID = LocalData.StockList[PckStock.SelectedIndex].id;
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteError(ex.ToString());
                        }

                        // With no chosen stock or no product id, no request is made and no warning
                        // can appear.
                        if (iDefaultStockID == 0 || iIncomeItem.id_product == 0)
                            return;

                        decimal dInStockQuantity = new Api.ServiceClient.Stock().GetBalanceStock(iIncomeItem.id_product, iDefaultStockID);
                        // Only a strictly negative balance raises the alert, and zero passes. The
                        // alert is sent to the main thread because this code runs on a worker
                        // thread. Its text reports the balance, which already counts lines in this
                        // document.
                        if (dInStockQuantity < 0)
                        {
                            ThreadHelper.RunOnMainThread(async () =>
                            {
                                await DisplayAlert(iIncomeItem.name, "Pozor, výdaj do mínusu!" + Environment.NewLine + Environment.NewLine + "Aktuálny stav zásob, ktorý zahŕňa aj existujúce položky v tomto doklade je: " + dInStockQuantity.ToString() + " " + iIncomeItem.unit + ".", "Ok");
                            });
                        }
                    }
                    catch (Api.Class.ServiceException http)
                    {
                        // Any other exception inside the task is caught and ignored, so a failed
                        // balance lookup shows nothing.
                        Utility.ApiExceptionAlert(http);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the kind picker from the document type. Income offers Inland and Inventory,
        /// while IncomeNegative and IncomeDelivery offer one kind each. The first entry is
        /// selected.
        /// </summary>
        private void FillKindList()
        {
            try
            {
                // The id-to-label map and the picker items are both cleared first, so repeated
                // calls do not duplicate entries.
                PckKindDataSource.Clear();
                PckKind.Items.Clear();

                if (this.iIncome.type == (int)Class.Income.IncomeType.Income)
                {
                    // Labels are what the picker shows and what GetKindID maps back to ids. The
                    // IncomeNegative entry reuses the Inland label under a different id, which
                    // works because each type fills the map alone.
                    PckKindDataSource.Add((int)PageIncomeItem.KindType.Inland, "Tuzemsko");
                    PckKindDataSource.Add((int)PageIncomeItem.KindType.Inventory, "Inventúra");
                }
                if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeNegative)
                {
                    PckKindDataSource.Add((int)PageIncomeItem.KindType.ExpenseType, "Tuzemsko");
                }
                if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeDelivery)
                {
                    PckKindDataSource.Add((int)PageIncomeItem.KindType.DeliveryType, "Dodací list");
                }

                if (PckKindDataSource != null && PckKindDataSource.Count > 0)
                {
                    // Picker items follow the enumeration order of PckKindDataSource, and the
                    // first entry becomes the selection.
                    PckKindDataSource.ToList().ForEach(item =>
                    {
                        PckKind.Items.Add(item.Value);
                    });
                    PckKind.SelectedItem = PckKindDataSource.First().Value;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Maps the picker's selected label back to its kind id through PckKindDataSource. When
        /// nothing valid is selected it falls back to the default kind for the document type. It
        /// returns 0 for a type with no default or after an error.
        /// </summary>
        private int GetKindID()
        {
            int iKindID = 0;
            try
            {
                if (PckKindDataSource != null && PckKindDataSource.Count > 0 && PckKind.SelectedItem != null && string.IsNullOrEmpty(PckKind.SelectedItem?.ToString()) == false)
                {
                    string sKindName = PckKind.SelectedItem?.ToString();
                    if (string.IsNullOrEmpty(sKindName) == false && PckKindDataSource.Values.Contains(sKindName))
                    {
                        // FindLast takes the last entry with that label, so if two ids shared a
                        // label the later one would win.
                        iKindID = PckKindDataSource.ToList().FindLast(item => { return (item.Value == sKindName); }).Key;
                    }
                }

                // Fallback example: an IncomeNegative document with no selection yields
                // ExpenseType.
                if (iKindID == 0)
                {
                    if (this.iIncome.type == (int)Class.Income.IncomeType.Income)
                        iKindID = (int)PageIncomeItem.KindType.Inland;
                    if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeNegative)
                        iKindID = (int)PageIncomeItem.KindType.ExpenseType;
                    if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeDelivery)
                        iKindID = (int)PageIncomeItem.KindType.DeliveryType;
                }

            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
            return iKindID;
        }

        /// <summary>
        /// Replaces iIncome with a stored record. An unsaved draft of this type with a positive id
        /// takes priority; otherwise the record with the current id is loaded. If neither exists,
        /// the form stays unchanged.
        /// </summary>
        private void LoadFromLocal()
        {
            try
            {
                // A positive id on an unsaved record marks a draft that already exists on the
                // server, and that draft is resumed before anything else.
                Class.Income iIncomeDraft = Database.Income.GetList(this.iIncome.type).Find(i => i.saved == false && i.id > 0);
                Class.Income iIncomeLocal = Database.Income.Get(iIncomeDraft != null ? iIncomeDraft.id : this.iIncome.id);

                if (iIncomeLocal != null)
                {
                    this.iIncome = iIncomeLocal;
                    // Form fields are filled before the item list. FillItems gets false here,
                    // while AddItem and the refresh button pass true.
                    FillForm();
                    FillItems(false);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// FormToClass copies the controls into iIncome before storing, so the stored record
        /// matches what is on screen.
        /// </summary>
        private void SaveToLocal()
        {
            try
            {
                FormToClass();
                Database.Income.Save(this.iIncome);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes every locally stored document of this page's type, starts a fresh draft and
        /// refills all form sections. It runs after both saving and cancelling.
        /// </summary>
        public void ResetLocalAndFillForm()
        {
            try
            {
                //items
                List<Class.Income> iIncomeList = Database.Income.GetList(this.iIncome.type);
                // Every record returned for this type is removed, so LoadFromLocal can no longer
                // resume an earlier draft.
                if (iIncomeList != null && iIncomeList.Count > 0)
                {
                    foreach (var iIncomeLocalItem in iIncomeList)
                        Database.Income.Delete(iIncomeLocalItem);
                }

                //data
                this.iIncome = new Class.Income()
                {
                    id = this.iIncomeType * -1,
                    type = this.iIncomeType
                };
                // The new draft gets the negated type as its id (a type value t gives -t), which
                // keeps it below the positive range that AddItem posts to the server.
                // FormDefaultCompany runs last, after the form, items and files are filled.
                FillForm();
                FillItems(false);
                FillFiles();
                FormDefaultCompany();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Checks the form, sends the document head to the server, raises the change flag for this
        /// type, resets the page through BtnCancel_Clicked and may log out, depending on a per-type
        /// setting.
        /// </summary>
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Form values are copied into iIncome first, so the checks below see what the user
                // entered.
                FormToClass();

                // A missing partner blocks saving. The message names the supplier role for Income
                // and the customer role for the other types, and focus moves to the partner
                // button.
                if (this.iIncome.id_company == 0)
                {
                    DisplayAlert("Chyba", "Najskôr musíte vybrať " + ((iIncome.type == (int)Class.Income.IncomeType.Income ? "dodávateľa" : "odberateľa")) + "!", "Ok");
                    BtnCompanyFind.Focus();
                    return;
                }

                // A document needs at least one item before it can be sent.
                if (this.iIncome.items.Count == 0)
                {
                    DisplayAlert("Chyba", "Najskôr musíte pridať položky!", "Ok");
                    BtnItemAdd.Focus();
                    return;
                }

                try
                {
                    // An unsaved document, or one whose number is "-", is sent with an empty
                    // number.
                    if (this.iIncome.saved == false || this.iIncome.number == "-")
                        this.iIncome.number = string.Empty;

                    // Only the head is sent here, because AddItem has already posted the lines one
                    // by one for server-backed documents.
                    var iApiState = new Api.ServiceClient.Income().CreateHead(this.iIncome.ConvertToApi(false));
                    if (iApiState.success == false)
                        throw new Exception();

                    // The LocalData.Changes flag for this page's type is set only after a
                    // successful call.
                    if (this.iIncomeType == (int)Class.Income.IncomeType.Income)
                        LocalData.Changes.Income = true;
                    if (this.iIncomeType == (int)Class.Income.IncomeType.IncomeNegative)
                        LocalData.Changes.IncomeNegative = true;
                    if (this.iIncomeType == (int)Class.Income.IncomeType.IncomeDelivery)
                        LocalData.Changes.IncomeDelivery = true;

                    // A null sender skips both the confirmation and the server delete or rollback.
                    // There is also no await before the reset, so iIncome has already been
                    // replaced by a fresh draft when this call returns.
                    BtnCancel_Clicked(null, null);
                    MainPage.Instance.DisplayAlert("Hotovo", "Doklad bol úspešne uložený!", "Ok");

                    // The logout checks read iIncome.type after the reset. The fresh draft takes
                    // its type from iIncomeType, so the setting for this page's type still
                    // applies.
                    if (this.iIncome.type == (int)Class.Income.IncomeType.Income && Titan.Storage.Settings.Instance.GenerallyLogoutAfterCreateIncome == true)
                        MainPageLogin.Instance.Logout();
                    if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeNegative && Titan.Storage.Settings.Instance.GenerallyLogoutAfterCreateIncomeNegative == true)
                        MainPageLogin.Instance.Logout();
                    if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeDelivery && Titan.Storage.Settings.Instance.GenerallyLogoutAfterCreateIncomeDelivery == true)
                        MainPageLogin.Instance.Logout();
                }
                catch (Api.Class.ServiceException http)
                {
                    Utility.ApiExceptionAlert(http);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Cancels the document. It asks for confirmation when a control triggers it on an editable
        /// form. For the cancel button only, it deletes an unsaved server draft or rolls a saved
        /// document back from its local backup. It then resets the page and navigates to the
        /// matching list.
        /// </summary>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null sender (the call from BtnSave_Clicked) skips the question. Declining
                // leaves the document and page unchanged.
                if (sender != null && bIsEditable)
                {
                    if ((await DisplayAlert("Zrusiť", "Naozaj chcete zrušiť doklad bez uloženia?", "Áno, zrušiť", "Nie")) == false)
                        return;
                }

                // The server-side undo runs only when the sender is BtnCancel itself; other
                // senders go straight to the reset.
                if (sender != null && sender is Button && (Button)sender == BtnCancel)
                {
                    // An unsaved document with a positive id exists only as a server draft, so it
                    // is deleted in the background. Copying the id into a local keeps the task
                    // tied to this document even though ResetLocalAndFillForm replaces iIncome
                    // right after.
                    if (this.iIncome.saved == false && this.iIncome.id > 0)
                    {
                        int iIncomeID = this.iIncome.id;
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                if (new Api.ServiceClient.Income().Delete(iIncomeID).success == false)
                                    throw new Exception();
                            }
                            catch (Api.Class.ServiceException http)
                            {
                                Utility.ApiExceptionAlert(http);
                            }
                            catch (Exception)
                            {
                                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"); });
                            }
                        });
                    }

                    if (this.iIncome.saved == true && this.iIncome.id > 0)
                    {
                        // A saved document's backup is read from local storage under the id -id -
                        // 2; for example, document 57 is looked up under -59. With no backup,
                        // nothing is rolled back.
                        var iIncomeBackup = Database.Income.Get(this.iIncome.id * -1 - 2);
                        if (iIncomeBackup != null)
                        {
                            // The backup and each of its items are repointed to the real id, so
                            // the server receives the previous state under the document's own id.
                            iIncomeBackup.id = this.iIncome.id;
                            foreach (var item in iIncomeBackup.items)
                                item.id_income = iIncomeBackup.id;

                            // Like the delete above, the rollback is started and not awaited.
                            // Failures only show an alert on the main page, since this page is
                            // being left.
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    if (new Api.ServiceClient.Income().Rollback(iIncomeBackup.ConvertToApi(false)).success == false)
                                        throw new Exception();
                                }
                                catch (Api.Class.ServiceException http)
                                {
                                    Utility.ApiExceptionAlert(http);
                                }
                                catch (Exception)
                                {
                                    ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"); });
                                }
                            });
                        }
                    }
                }

                // The reset runs right after the background calls are scheduled, without waiting
                // for them.
                this.ResetLocalAndFillForm();

                // Navigation to the list for this type is queued on the main thread, followed by a
                // 100 ms delay on Android.
                ThreadHelper.RunOnMainThread(async () =>
                {
                    if (this.iIncomeType == (int)Class.Income.IncomeType.Income)
                        await MainPage.Instance.NavigateFromMenu(Titan.Models.MainPageMenuItem.ItemType.IncomeList);
                    if (this.iIncomeType == (int)Class.Income.IncomeType.IncomeNegative)
                        await MainPage.Instance.NavigateFromMenu(Titan.Models.MainPageMenuItem.ItemType.IncomeListNegative);
                    if (this.iIncomeType == (int)Class.Income.IncomeType.IncomeDelivery)
                        await MainPage.Instance.NavigateFromMenu(Titan.Models.MainPageMenuItem.ItemType.IncomeListDelivery);

                    if (Device.RuntimePlatform == Device.Android)
                        await Task.Delay(100);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Spustenie cancel metódy z obsluhy gesta zhora ak je otvorený
        /// ním volaný FormModal, čiže tento formulár.
        /// </summary>
        public void BtnCancel_ClickedPublic()
        {
            // Passing BtnCancel as the sender runs the full path: confirmation when the form is
            // editable, then the server delete or rollback.
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    BtnCancel_Clicked(BtnCancel, null);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the partner finder only on an editable form. Its callback writes the chosen id and
        /// name into iIncome and the text field, then runs FormDefaultCompany.
        /// </summary>
        private void BtnCompanyFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.FormIsEditable() == false)
                    return;

                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Company, new Action<PageFinder.Result>
                (result =>
                {
                    this.iIncome.id_company = result.id;
                    this.iIncome.company = result.name;
                    TxCompanyName.Text = this.iIncome.company;
                    FormDefaultCompany();
                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the job finder on an editable form. Its callback reloads the job from the server
        /// by id and copies the job label and the job's partner into the document.
        /// </summary>
        private void BtnJobFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.FormIsEditable() == false)
                    return;

                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Job, new Action<PageFinder.Result>
                (result =>
                {
                    try
                    {
                        if (result.id > 0)
                        {
                            var iApiJob = new Api.ServiceClient.Job().GetByID(result.id);
                            if (iApiJob.id > 0)
                            {
                                this.iIncome.id_job = iApiJob.id;
                                // The label prefers number_job and falls back to number_demand,
                                // joined to the name with " - "; for example, number_job "J-15"
                                // and name "Roof" give "J-15 - Roof".
                                this.iIncome.job = ((string.IsNullOrEmpty(iApiJob.number_job) == false) ? iApiJob.number_job : iApiJob.number_demand) + " - " + iApiJob.name;
                                TxJobName.Text = this.iIncome.job;

                                // Choosing a job also replaces the partner with the job's partner,
                                // overwriting any partner picked earlier.
                                this.iIncome.id_company = iApiJob.partner.id;
                                this.iIncome.company = iApiJob.partner.company;
                                TxCompanyName.Text = this.iIncome.company;
                            }
                        }
                    }
                    catch (Api.Class.ServiceException http)
                    {
                        Utility.ApiExceptionAlert(http);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// On an editable form, opens the camera scanner. Each result is handed to Barcode.NewCode
        /// with its text, format and source labels rather than being handled here.
        /// </summary>
        private void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.FormIsEditable() == false)
                    return;

                Navigation.PushModalAsync(new ZXingBarcodePage(result =>
                {
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// When the document has a server id, finds a contact person name for the signature page,
        /// then opens PageSign. After a signature image comes back, it sends the document again and
        /// refreshes the attachments.
        /// </summary>
        private void BtnCreateSign_Clicked(object sender, EventArgs e)
        {
            try
            {
                string sContactPersonName = string.Empty;
                try
                {
                    List<Api.Class.Income.IncomeContactPerson> iApiIncomeContactPersonList = new List<Api.Class.Income.IncomeContactPerson>();
                    if (this.iIncome.id > 0)
                        iApiIncomeContactPersonList = new Api.ServiceClient.Income().GetContactPersons(this.iIncome.id);

                    if (iApiIncomeContactPersonList != null && iApiIncomeContactPersonList.Count > 0)
                    {
                        // Takes the first contact with a non-empty name. If no contact has one,
                        // First throws, the exception is logged below and the name stays empty.
                        sContactPersonName = iApiIncomeContactPersonList?.Where(p => { return (string.IsNullOrEmpty(p.name) == false); })?.First()?.name;
                    }
                }
                catch (Api.Class.ServiceException)
                {
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }

                Navigation.PushModalAsync(new NavigationPage(new PageSign(this.iIncome.id, (int)Api.Class.Attachment.TypeParent.Income, sContactPersonName, new Action<PageSign.Result>
                (result =>
                {
                    // Only a non-empty image_url counts as a signature; leaving the signature page
                    // without one changes nothing.
                    if (result.image_url != null && string.IsNullOrEmpty(result.image_url) == false)
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            try
                            {
                                // The full document is sent with Create on the main thread.
                                // FillFiles runs afterwards whether or not the call succeeded.
                                new Api.ServiceClient.Income().Create(this.iIncome.ConvertToApi(false));
                            }
                            catch (Exception)
                            {
                                DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                            }

                            FillFiles();
                        });
                    }
                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// On an editable form, opens the item form with an empty item bound to this document. The
        /// inventory flag comes from the selected kind.
        /// </summary>
        private void BtnItemAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.FormIsEditable() == false)
                    return;

                bool bInventory = (GetKindID() == (int)PageIncomeItem.KindType.Inventory);
                Navigation.PushModalAsync(new NavigationPage(new PageIncomeItem(new Class.IncomeItem()
                {
                    id_income = this.iIncome.id
                }, this, bInventory)));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnItemRefresh_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the item list with the same FillItems(true) call that AddItem uses
                // after adding.
                FillItems(true);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// For IncomeNegative with a default partner configured, the field is cleared when it still
        /// shows the default name, so typing starts empty.
        /// </summary>
        private void TxCompanyName_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeNegative
                    && Titan.Storage.Settings.Instance.IncomeNegativeDefaultCompanyID > 0 && TxCompanyName.Text == Titan.Storage.Settings.Instance.IncomeNegativeDefaultCompanyName)
                {
                    TxCompanyName.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Restores the default partner name when the field is left empty. Only the displayed text
        /// changes; iIncome.id_company is not touched here.
        /// </summary>
        private void TxCompanyName_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeNegative
                    && Titan.Storage.Settings.Instance.IncomeNegativeDefaultCompanyID > 0 && TxCompanyName.Text == string.Empty)
                {
                    TxCompanyName.Text = Titan.Storage.Settings.Instance.IncomeNegativeDefaultCompanyName;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void PckStock_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // FormIsEditable is called only for its effect when the picker gains focus; its
                // result is ignored.
                if (PckStock.IsFocused)
                    this.FormIsEditable();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Entry point for every scan event. It skips results already processed, RFID and NFC
        /// reads, and scans that arrive while a finder or item form is on top or while this page is
        /// visible but not editable. Otherwise it marks the result processed and routes it.
        /// </summary>
        public void Barcode_OnChanged(object sender, BarcodeEventArgs e)
        {
            try
            {
                if (e.result.processed)
                    return;

                // A hidden page is not checked for editability here, but the routing below also
                // requires visibility, so a hidden page never handles the code.
                if (MainPage.Instance.IsPageVisible(this) && this.FormIsEditable() == false)
                    return;

                if (e.result.type == "RFID" || e.result.type == "NFC")
                    return;

                var iVisibleModalPage = Utility.GetActiveModalPage();
                if (iVisibleModalPage != null && iVisibleModalPage is NavigationPage)
                {
                    // When a finder or item form is on top, the result is left unprocessed and
                    // returned, so this page does not act on it.
                    if (((NavigationPage)iVisibleModalPage).CurrentPage is PageFinder)
                        return;
                    if (((NavigationPage)iVisibleModalPage).CurrentPage is PageIncomeItem)
                        return;
                }

                // The stock picker loses focus before the scan is handled.
                if (PckStock.IsFocused)
                    PckStock.Unfocus();

                if (MainPage.Instance.IsPageVisible(this) == true)
                {
                    // The result is marked before dispatch, so a repeated delivery of the same
                    // result is stopped by the check at the top.
                    e.result.processed = true;

                    // "444_" codes go to the job lookup and "333_" codes to the partner lookup.
                    // Any other code is first tried as a partner and becomes a product only when
                    // that reports no match; for example, "333_15" loads partner 15, while
                    // "8580001" becomes a product unless it is in the RFID customer list.
                    if (e.result.code.StartsWith("444_"))
                        Barcode_Job(e);
                    else if (e.result.code.StartsWith("333_"))
                        Barcode_Partner(e);
                    else
                    {
                        if (Barcode_Partner(e) == true)
                            return;
                        else
                            Barcode_IncomeItem(e);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Resolves a scanned code to a product on the main thread. A code that matches
        /// IncomeItemByWeightBarcodePattern opens the weighing page on the first scan. A second
        /// scan of the same product while that page is open adds the weight difference as a
        /// separate line. Other codes go through Global.GetProductByBarcode, and an unknown code
        /// offers to create a product.
        /// </summary>
        private void Barcode_IncomeItem(BarcodeEventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    string sBarcode = e.result.code;
                    Product iProduct = new Product();
                    decimal dIncomeItemQuantity = 1;
                    bool bAddToNewItem = false;

                    Match iMatch = Regex.Match(sBarcode, Titan.Services.Config.IncomeItemByWeightBarcodePattern);
                    if (iMatch.Success)
                    {
                        try
                        {
                            // Group 1 holds the product code and group 2 the weight digits. An
                            // empty code skips the by-weight path, and the whole barcode is then
                            // looked up as usual.
                            string sProductCode = iMatch.Groups[1].Value;
                            if (string.IsNullOrEmpty(sProductCode) == false)
                            {
                                // The weight digits are divided by 1000 and then by 10; for
                                // example, "12345" gives 12.345 and then 1.2345.
                                decimal dNewWeight = iMatch.Groups[2].Value.ToDecimal() / 1000;
                                dNewWeight = dNewWeight / 10;

                                // The static IsVisibled flag of the weighing page tells a first
                                // scan from a second one.
                                if (PageIncomeItemByWeight.IsVisibled == false)
                                {
                                    try
                                    {
                                        // After a ServiceException the alert is shown and
                                        // execution continues with the empty product, so the id
                                        // check below also reports it as not found.
                                        iProduct = new Api.ServiceClient.Product().GetByCode(sProductCode);
                                    }
                                    catch (Api.Class.ServiceException http)
                                    {
                                        Utility.ApiExceptionAlert(http);
                                    }
                                    catch (Exception)
                                    {
                                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                        return;
                                    }

                                    if (iProduct.id == 0)
                                    {
                                        await DisplayAlert("Chyba", "Produkt s kódom: " + sProductCode + " nebol nájdený.", "Ok");
                                        return;
                                    }

                                    // The first scan only opens the weighing page with the product
                                    // and its starting weight; nothing is added yet.
                                    await Navigation.PushModalAsync(new NavigationPage(new PageIncomeItemByWeight(iProduct, dNewWeight)));
                                    return;
                                }
                                else
                                {
                                    // The second scan must carry the product code held by the
                                    // weighing page. Otherwise it is rejected and the page stays
                                    // open.
                                    if (sProductCode != PageIncomeItemByWeight.iProduct.code)
                                    {
                                        await DisplayAlert("Chyba", "Čiarový kód '" + sProductCode + "' sa nezhoduje s čiarovým kódom '" + PageIncomeItemByWeight.iProduct.code + "', ktorý bol použitý pri počiatočnej hmotnosti.", "Ok");
                                        return;
                                    }

                                    // The quantity is the absolute difference: a starting weight
                                    // of 1.5 and a new one of 0.3 give 1.2, and 0.3 then 1.5 gives
                                    // -1.2, which is flipped to 1.2.
                                    dIncomeItemQuantity = PageIncomeItemByWeight.dProductWeight - dNewWeight;
                                    if (dIncomeItemQuantity < 0)
                                        dIncomeItemQuantity = dIncomeItemQuantity * -1;

                                    iProduct = PageIncomeItemByWeight.iProduct;
                                    // A new line is forced, so each weighing stays separate even
                                    // in grouped mode, and the weighing page is closed before the
                                    // item is added.
                                    bAddToNewItem = true;

                                    await Navigation.PopModalAsync();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteError(ex.ToString());
                        }
                    }

                    // When the by-weight path produced no product, the whole barcode is looked up
                    // the general way.
                    if (iProduct.id == 0)
                        iProduct = Titan.Services.Global.GetProductByBarcode(sBarcode);
                    if (iProduct != null && iProduct.id > 0)
                    {
                        AddItem(iProduct, dIncomeItemQuantity, bAddToNewItem);
                    }
                    else
                    {
                        // A "999_" code is reported as a missing product id with the prefix
                        // removed, and no product creation is offered.
                        if (sBarcode.StartsWith("999_"))
                        {
                            await DisplayAlert("Chyba", "Produkt s ID: " + sBarcode.Replace("999_", "") + " nebol nájdený.", "Ok");
                        }
                        else
                        {
                            // Any other unknown code offers a new product with the scanned code
                            // prefilled. Its callback adds the new product with the same quantity
                            // and new-line flag.
                            if ((await DisplayAlert("Chyba", "Produkt s kódom: " + sBarcode + " nebol nájdený. Chcete vytvoriť nový produkt?", "Áno, vytvoriť nový", "Nie")) == true)
                            {
                                await Navigation.PushModalAsync(new NavigationPage(new PageProduct(new Product()
                                {
                                    code = sBarcode
                                }, new Action<Product>((iNewProduct) =>
                                {
                                    if (iNewProduct != null && iNewProduct.id > 0)
                                    {
                                        // For Income documents the new product's price is copied
                                        // into price_average, which AddItem then stores as
                                        // price_unit.
                                        if (this.iIncome.type == (int)Class.Income.IncomeType.Income)
                                            iNewProduct.price_average = iNewProduct.price;

                                        AddItem(iNewProduct, dIncomeItemQuantity, bAddToNewItem);
                                    }
                                }), false)));
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the job named by a "444_" code, using the number after the prefix as its id. For
        /// IncomeNegative and IncomeDelivery it sets both job and partner; for Income it sets only
        /// the partner.
        /// </summary>
        private void Barcode_Job(BarcodeEventArgs e)
        {
            try
            {
                Api.Class.Job iApiJob = new Api.Class.Job();
                try
                {
                    if (e.result.code.StartsWith("444_"))
                        iApiJob = new Api.ServiceClient.Job().GetByID(e.result.code.Replace("444_", "").ToInt());
                }
                catch (Api.Class.ServiceException http)
                {
                    // A 404 response shows a not-found message and stops. Other errors show an
                    // alert and continue with the empty job, which the id check below skips.
                    if (http.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Zákazka s kódom: " + e.result.code + " nebola nájdená.", "Ok");
                        return;
                    }
                    else
                    {
                        Utility.ApiExceptionAlert(http);
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    if (iApiJob.id > 0)
                    {
                        if (this.iIncome.type == (int)Class.Income.IncomeType.IncomeNegative || this.iIncome.type == (int)Class.Income.IncomeType.IncomeDelivery)
                        {
                            this.iIncome.id_job = iApiJob.id;
                            this.iIncome.job = ((string.IsNullOrEmpty(iApiJob.number_job) == false) ? iApiJob.number_job : iApiJob.number_demand) + " - " + iApiJob.name;
                            TxJobName.Text = this.iIncome.job;
                        }

                        this.iIncome.id_company = iApiJob.partner.id;
                        this.iIncome.company = iApiJob.partner.company;
                        TxCompanyName.Text = this.iIncome.company;
                    }
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Tries to read the code as a partner: first through LocalData.RFIDCustomerList and
        /// GetByRFID, then through the "333_" prefix and GetByID. It returns true when the code was
        /// recognised as a partner code or a partner was found, and writes any found partner into
        /// the document.
        /// </summary>
        private bool Barcode_Partner(BarcodeEventArgs e)
        {
            bool bResult = false;
            try
            {
                Api.Class.Partner iApiPartner = new Api.Class.Partner();

                try
                {
                    // The lookup is made only for codes in the RFID customer list. bResult is set
                    // after the call returns, so a failed call leaves it false.
                    if (LocalData.RFIDCustomerList.Contains(e.result.code) == true)
                    {
                        iApiPartner = new Api.ServiceClient.Partner().GetByRFID(e.result.code);
                        bResult = true;
                    }
                }
                catch (Api.Class.ServiceException http)
                {
                    // On a 404 the method returns bResult as it stands: false at the RFID stage,
                    // because the flag is set only after the call.
                    if (http.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Partner s kódom: " + e.result.code + " nebol nájdený.", "Ok");
                        return bResult;
                    }
                    else
                    {
                        Utility.ApiExceptionAlert(http);
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    if (e.result.code.StartsWith("333_"))
                    {
                        bResult = true;
                        iApiPartner = new Api.ServiceClient.Partner().GetByID(e.result.code.Replace("333_", "").ToInt());
                    }
                }
                catch (Api.Class.ServiceException http)
                {
                    // Here bResult was set before the call, so a missing "333_" partner still
                    // returns true and the code is never treated as a product.
                    if (http.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Partner s kódom: " + e.result.code + " nebol nájdený.", "Ok");
                        return bResult;
                    }
                    else
                    {
                        Utility.ApiExceptionAlert(http);
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Any partner with a positive id marks the code as handled and replaces the
                    // document's partner.
                    if (iApiPartner.id > 0)
                    {
                        bResult = true;
                        this.iIncome.id_company = iApiPartner.id;
                        this.iIncome.company = iApiPartner.company;
                        TxCompanyName.Text = this.iIncome.company;
                    }
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }

                // FormDefaultCompany runs after every path that did not return early on a 404,
                // including codes that matched no partner at all.
                FormDefaultCompany();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
            return bResult;
        }
    }
}
