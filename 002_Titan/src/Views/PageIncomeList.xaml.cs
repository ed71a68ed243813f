/*
 * Shows a list of income documents of one type, picked by the integer passed to the constructor
 * and compared with the Income, IncomeNegative and IncomeDelivery values of
 * Database.Class.Income.IncomeType. The list is fetched from the Api service client for the range
 * set in two date pickers. That range is either restored from per-type Settings values or defaults
 * to the start of the current year through the end of the current month. FillItems reloads when
 * asked to, when the shared LocalData.Changes flag for this type is set (it clears the flag), or
 * when no list is bound yet. Row taps, context-menu actions, the add button and barcode scans all
 * navigate through MainPage.Instance to the PageIncome detail page of the same type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Income = Api.Class.Income;
using ServiceException = Api.Class.ServiceException;
using State = Api.Class.State;
using Titan.Models;
using Titan.Services;
using Titan.Storage;
using Xamarin.Forms;

namespace Titan.Views
{
    public partial class PageIncomeList : ContentPage
    {
        /// <summary>
        /// Compared against the IncomeType enum values throughout; a value matching none of the
        /// three leaves the title empty and makes the selection, edit and navigation branches do
        /// nothing.
        /// </summary>
        int iIncomeType;

        /// <summary>
        /// Used only for the label text and to decide when that label is visible; it is not passed
        /// to the service call, so the list itself is not trimmed here.
        /// </summary>
        int iMaxListItemsCount = 50;

        /// <summary>
        /// The type is stored before anything else because the handlers and the date restore read
        /// it. The DateSelected handlers are attached only after the initial dates are set, so
        /// those assignments neither write back to Settings nor start a reload.
        /// </summary>
        public PageIncomeList(int type)
        {
            iIncomeType = type;

            InitializeComponent();

            LblListMaxCount.Text = "zoznam prvých " + iMaxListItemsCount.ToString() + " záznamov";

            LvIncome.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                // Reads LvIncome.SelectedItem, which at this point is the same row as
                // e.SelectedItem.
                Income item = (Income)LvIncome.SelectedItem;
                // Clearing the selection lets the same row be tapped again; it raises ItemSelected
                // once more with a null item, which the guard above ignores.
                LvIncome.SelectedItem = null;

                if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                    EditItem(MainPageMenuItem.ItemType.Income, item.id);

                if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                    EditItem(MainPageMenuItem.ItemType.IncomeNegative, item.id);

                if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                    EditItem(MainPageMenuItem.ItemType.IncomeDelivery, item.id);
            };

            if (Settings.Instance.GenerallySaveFilterValues)
            {
                if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                {
                    TxFilterFrom.Date = Settings.Instance.PageFilterIncomeListDateFrom;
                    TxFilterTo.Date = Settings.Instance.PageFilterIncomeListDateTo;
                }

                if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                {
                    TxFilterFrom.Date = Settings.Instance.PageFilterIncomeNegativeListDateFrom;
                    TxFilterTo.Date = Settings.Instance.PageFilterIncomeNegativeListDateTo;
                }

                if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                {
                    TxFilterFrom.Date = Settings.Instance.PageFilterIncomeDeliveryListDateFrom;
                    TxFilterTo.Date = Settings.Instance.PageFilterIncomeDeliveryListDateTo;
                }
            }
            else
            {
                TxFilterFrom.Date = new DateTime(DateTime.Now.Year, 1, 1);
                // First day of the current month plus one month minus one day gives the last day
                // of the current month. From any day in a 30-day month this lands on the 30th, and
                // in February it follows leap years.
                TxFilterTo.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
            }

            TxFilterFrom.DateSelected += TxFilter_DateSelected;
            TxFilterTo.DateSelected += TxFilter_DateSelected;

            Barcode.Changed += Barcode_OnChanged;
        }

        protected override void OnAppearing()
        {
            try
            {
                // The call below is fire-and-forget, so OnAppearing returns and the title is set
                // before the list has finished loading.
                base.OnAppearing();

                // musi sa kazdy krat nacitat
                // lebo pouzivatel moze perzistentne meniit filter hodnoty 
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await FillItems(false);
                });

                // Picks the title from the type; an unrecognised type gives an empty title.
                Title = iIncomeType == (int)Database.Class.Income.IncomeType.Income ? "Príjemky" :
                   (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative ? "Výdajky" :
                   (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery ? "Dodacie listy" : string.Empty));

            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Loads the list into LvIncome. Callers pass true to force a fetch. OnAppearing passes
        /// false, so the page keeps its current list unless something marked this type as changed.
        /// </summary>
        public async Task FillItems(bool reload)
        {
            try
            {
                // The change flag is cleared before fetching. If the fetch then fails, ItemsSource
                // has already been set to null, so the null check below still forces a reload on
                // the next call.
                if (iIncomeType == (int)Database.Class.Income.IncomeType.Income && LocalData.Changes.Income)
                {
                    LocalData.Changes.Income = false;
                    reload = true;
                }

                if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative && LocalData.Changes.IncomeNegative)
                {
                    LocalData.Changes.IncomeNegative = false;
                    reload = true;
                }

                if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery && LocalData.Changes.IncomeDelivery)
                {
                    LocalData.Changes.IncomeDelivery = false;
                    reload = true;
                }

                // A null ItemsSource covers the first appearance, when nothing has been loaded
                // yet.
                if (reload || LvIncome.ItemsSource == null)
                {
                    try
                    {
                        // Empties the view first so stale rows are not shown while the new list is
                        // fetched.
                        LvIncome.ItemsSource = null;

                        // Only on Android, a short pause gives the emptied list view time to
                        // settle before new items are assigned.
                        if (Device.RuntimePlatform == Device.Android)
                            await Task.Delay(100);

                        // GetList returns the list directly rather than a task, so the UI thread
                        // waits for the server reply here.
                        List<Income> list = new Api.ServiceClient.Income().GetList(iIncomeType, TxFilterFrom.Date, TxFilterTo.Date);

                        LvIncome.ItemsSource = list;

                        // Sizes the list view to fit all rows at 80 units each plus 5; for
                        // example, 50 rows give 4005. Convert.ToInt32 on an int leaves the value
                        // unchanged.
                        LvIncome.HeightRequest = Convert.ToInt32(list.Count * 80) + 5;

                        // The label appears once at least 50 rows come back, e.g. 50 or more but
                        // not 49.
                        LblListMaxCount.IsVisible = list.Count >= iMaxListItemsCount;

                        // The startup activity indicator is hidden only after a successful load,
                        // so it stays visible if the first fetch fails.
                        if (AiInitialize.IsVisible)
                        {
                            AiInitialize.IsVisible = false;
                            AiInitialize.IsRunning = false;
                        }
                    }
                    catch (ServiceException e)
                    {
                        // Service errors go to the shared API alert; any other failure falls
                        // through to the generic dialog below.
                        Utility.ApiExceptionAlert(e);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }

                // Runs whether or not a reload happened, so a pull-to-refresh spinner is always
                // stopped.
                if (LvIncome.IsRefreshing)
                    LvIncome.EndRefresh();
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Pull-to-refresh always forces a fetch, ignoring the change flags.
        /// </summary>
        async void LvIncome_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // musi sa spustit na mainthread lebo na threade ho nezvladame dat cancel ked je moc velke natiahnutie listu 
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
        /// Handles both date pickers. Only the picker that raised the event has its date saved,
        /// into the Settings pair for this page's type. A reload is started even when saving filter
        /// values is turned off.
        /// </summary>
        void TxFilter_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                if (sender != null && Settings.Instance.GenerallySaveFilterValues)
                {
                    if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                    {
                        // Reference comparison decides whether the event came from the from-picker
                        // or the to-picker.
                        if (sender is DatePicker && (DatePicker)sender == TxFilterFrom)
                            Settings.Instance.PageFilterIncomeListDateFrom = TxFilterFrom.Date;

                        if (sender is DatePicker && (DatePicker)sender == TxFilterTo)
                            Settings.Instance.PageFilterIncomeListDateTo = TxFilterTo.Date;
                    }

                    if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                    {
                        if (sender is DatePicker && (DatePicker)sender == TxFilterFrom)
                            Settings.Instance.PageFilterIncomeNegativeListDateFrom = TxFilterFrom.Date;

                        if (sender is DatePicker && (DatePicker)sender == TxFilterTo)
                            Settings.Instance.PageFilterIncomeNegativeListDateTo = TxFilterTo.Date;
                    }

                    if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                    {
                        if (sender is DatePicker && (DatePicker)sender == TxFilterFrom)
                            Settings.Instance.PageFilterIncomeDeliveryListDateFrom = TxFilterFrom.Date;

                        if (sender is DatePicker && (DatePicker)sender == TxFilterTo)
                            Settings.Instance.PageFilterIncomeDeliveryListDateTo = TxFilterTo.Date;
                    }
                }

                // Reloads with the new range; FillItems reads both pickers' current dates.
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
        /// Prepares the detail page before showing it. It looks up the navigation page for the type
        /// and calls Edit on its current page with false as the second argument. If the lookup
        /// returns null or the cast fails, the error is logged and navigation still happens.
        /// </summary>
        void EditItem(MainPageMenuItem.ItemType eType, int id)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        NavigationPage navigationPage = MainPage.Instance.GetNavigationPage(eType);

                        if (navigationPage != null)
                        {
                            PageIncome pageIncome = (PageIncome)navigationPage.CurrentPage;
                            pageIncome.Edit(id, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                    }

                    // Navigation runs after the detail page has been told which record to load.
                    await MainPage.Instance.NavigateFromMenu(eType);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// The context-menu item's BindingContext is the row's Income; anything else is ignored.
        /// Uses the same type-to-menu mapping as row selection.
        /// </summary>
        void BtnEdit_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (((MenuItem)sender).BindingContext != null && ((MenuItem)sender).BindingContext is Income item)
                {
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                            EditItem(MainPageMenuItem.ItemType.Income, item.id);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                            EditItem(MainPageMenuItem.ItemType.IncomeNegative, item.id);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                            EditItem(MainPageMenuItem.ItemType.IncomeDelivery, item.id);
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Unlike EditItem, this navigates first and only then calls Edit with true as the second
        /// argument.
        /// </summary>
        void BtnSign_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (((MenuItem)sender).BindingContext != null && ((MenuItem)sender).BindingContext is Income item)
                {
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Income);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeNegative);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeDelivery);

                        // Depends on the navigation above having made a PageIncome the current
                        // page of Detail; otherwise the cast throws and the outer handler does not
                        // see it, since it runs inside the queued lambda.
                        Page page = ((NavigationPage)MainPage.Instance.Detail).CurrentPage;
                        PageIncome pageIncome = (PageIncome)page;

                        pageIncome.Edit(item.id, true);
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Asks the server to email the selected document and reports the outcome. A null result
        /// shows nothing.
        /// </summary>
        async void BtnSendViaEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (((MenuItem)sender).BindingContext != null && ((MenuItem)sender).BindingContext is Income item)
                {
                    try
                    {
                        State result = new Api.ServiceClient.Income().SendViaEmail(item.id);

                        if (result != null)
                        {
                            // The two known failure codes get specific messages. Any other
                            // unsuccessful result throws a plain Exception, which the generic
                            // catch turns into the unknown-error dialog.
                            if (!result.success && result.result == "emptyemail")
                                await DisplayAlert("Chyba", "Email sa nepodario odoslať. Odberateľ nemá nastavenú emailovú adresu.", "Ok");
                            else if (!result.success && result.result == "emptyreport")
                                await DisplayAlert("Chyba", "Email sa nepodario odoslať. Skontrolujte, či existuje užívateľská šablóna pre report.", "Ok");
                            else if (!result.success)
                                throw new Exception();
                            else
                                await DisplayAlert("Odoslané", "Email bol úspešne odoslaný.", "Ok");
                        }
                    }
                    catch (ServiceException ex)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the detail page for a new document of this type.
        /// </summary>
        void BtnAddIncome_Clicked(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        NavigationPage navigationPage = null;

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                            navigationPage = MainPage.Instance.GetNavigationPage(MainPageMenuItem.ItemType.Income);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                            navigationPage = MainPage.Instance.GetNavigationPage(MainPageMenuItem.ItemType.IncomeNegative);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                            navigationPage = MainPage.Instance.GetNavigationPage(MainPageMenuItem.ItemType.IncomeDelivery);

                        if (navigationPage != null)
                        {
                            PageIncome pageIncome = (PageIncome)navigationPage.CurrentPage;

                            // The form is reset only when it holds an existing record that is
                            // already saved; an unsaved or new form is left as is, so its contents
                            // survive.
                            if (pageIncome.iIncome.id > 0 && pageIncome.iIncome.saved)
                                pageIncome.ResetLocalAndFillForm();
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                    }

                    // Navigation happens even when the lookup or reset above failed, because that
                    // block catches its own errors.
                    if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                        await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Income);

                    if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                        await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeNegative);

                    if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                        await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeDelivery);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Forwards a barcode scan to the detail page of this type so it can handle the scan.
        /// </summary>
        void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // tato vetva sa nachadza jednotsne v kazdej page co pouziva spracovanie barcode
                // su prepojene koli searche v hlavnej ponuke menu

                // ak uz bol eventArgs spracovany (zbehol tenhle event), tak nepokracuj ďalej
                if (e.result.processed)
                    return;

                // ak event args nie je barcode, tak ho vyraď rovno
                if (e.result.type == "RFID" || e.result.type == "NFC")
                    return;

                // spusti len ak je page aktivna
                if (MainPage.Instance.IsPageVisible(this))
                {
                    // Navigates to the detail page, then hands the same event args to its
                    // Barcode_OnChanged. This handler does not set processed itself.
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        if (iIncomeType == (int)Database.Class.Income.IncomeType.Income)
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Income);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeNegative)
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeNegative);

                        if (iIncomeType == (int)Database.Class.Income.IncomeType.IncomeDelivery)
                            await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.IncomeDelivery);

                        // As in BtnSign_Clicked, this requires Detail to show a PageIncome once
                        // navigation has finished.
                        Page page = ((NavigationPage)MainPage.Instance.Detail).CurrentPage;
                        PageIncome pageIncome = (PageIncome)page;

                        pageIncome.Barcode_OnChanged(sender, e);
                    });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
