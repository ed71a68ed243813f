/*
 * Main shell page: a master-detail page whose menu chooses which navigation page is shown as the
 * detail. Pages are created on first visit, cached per menu item in MenuPages and reused
 * afterwards, so their state survives switching between items until RemovePageInstance drops them.
 * Each navigation passes a role check against the logged-in user, and Home is redirected to the
 * attendance system when it is active. The constructor registers the instance and schedules the
 * first navigation; the back button closes subpages, cancels income entry, returns to the home
 * page or finally asks to shut down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Titan.Models;
using Titan.Services;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Overwritten by every constructor call, so Instance returns the most recently built page;
        /// the getter builds one when none exists yet.
        /// </summary>
        static MainPage InstanceField;

        public static MainPage Instance 
        { 
            get
            {
                if (InstanceField == null) 
                {
                    return new MainPage();
                }
                return InstanceField;
            }
            set 
            {
                InstanceField = value; 
            }
        }

        /// <summary>
        /// Cache of created detail pages by menu item; an item has an entry only after its page was
        /// created, and action items such as Logout, Shutdown and Help never get one.
        /// </summary>
        Dictionary<MainPageMenuItem.ItemType, NavigationPage> MenuPages = new Dictionary<MainPageMenuItem.ItemType, NavigationPage>();

        /// <summary>
        /// Item whose page is currently shown; used to restore the menu highlight after a denied or
        /// action-only selection and to decide what the back button does.
        /// </summary>
        MainPageMenuItem.ItemType MenuPagesActiveId = MainPageMenuItem.ItemType.Home;

        /// <summary>
        /// Destination for Home and for the back button; switched to the attendance system page by
        /// the constructor when that system is active.
        /// </summary>
        MainPageMenuItem.ItemType HomePage = MainPageMenuItem.ItemType.Home;

        public MainPage()
        {
            try
            {
                // Registered before anything else so the navigation scheduled below reaches this
                // page through Instance.
                InstanceField = this;
                InitializeComponent();
                // The detail declared in XAML becomes the cached Home page, so CreatePageInstance
                // never builds Home again for this instance.
                MenuPages.Add(MainPageMenuItem.ItemType.Home, (NavigationPage)Detail);
                MasterBehavior = MasterBehavior.Popover;
                // A configured start page is used only if the user's roles allow it; an active
                // attendance system then overrides both it and HomePage.
                MainPageMenuItem.ItemType StartupPage = HomePage;
                if (Settings.Instance.GenerallyHomePage != MainPageMenuItem.ItemType.Home)
                {
                    if (IsPageAllowedByRole(Settings.Instance.GenerallyHomePage))
                    {
                        StartupPage = Settings.Instance.GenerallyHomePage;
                    }
                }
                if (Settings.Instance.AttendanceSystemActive)
                {
                    HomePage = MainPageMenuItem.ItemType.AttendanceSystem;
                    StartupPage = MainPageMenuItem.ItemType.AttendanceSystem;
                }
                // Navigation is handed to ThreadHelper instead of being awaited, since a
                // constructor cannot await.
                ThreadHelper.RunOnMainThread(async () => 
                {
                    await Instance.NavigateFromMenu(StartupPage);
                });
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
        }

        /// <summary>
        /// Navigácia do podstránky
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public async Task NavigateFromMenu(MainPageMenuItem.ItemType Id)
        {
            try
            {
                // Example: with the attendance system active, choosing Home shows the
                // AttendanceSystem page instead.
                if (Id == MainPageMenuItem.ItemType.Home)
                {
                    Id = HomePage;
                }
                // A denied item shows an alert with the title of the matching menu entry, or empty
                // text when none matches, and moves the menu highlight back to the page still
                // shown.
                if (!IsPageAllowedByRole(Id))
                {
                    Global.ShowRoleDisplayAlert(MainPageMenuItem.GenerateMainMenu().FindLast(m => m.Id == Id)?.Title ?? string.Empty);
                    MainPageMenu.Instance.SelectMenuButton(this.MenuPagesActiveId);
                    return;
                }
                // Ensures a cached page exists; items that get no page, such as Logout, Shutdown
                // and Help, are then run as actions by the switch and leave the shown page
                // unchanged.
                CreatePageInstance(Id);
                if (!MenuPages.ContainsKey(Id))
                {
                    switch (Id)
                    {
                        case MainPageMenuItem.ItemType.Logout:
                            MainPageLogin.Instance.LogoutWithCancel();
                            break;
                        case MainPageMenuItem.ItemType.Shutdown:
                            App.Instance.ShutDownWithCancel();
                            break;
                        case MainPageMenuItem.ItemType.Help:
                            Device.OpenUri(new System.Uri("https://www.app-vendor.example/titan3android.pdf"));
                            break;
                    }
                }
                if (MenuPages.ContainsKey(Id))
                {
                    MenuPagesActiveId = Id;
                    NavigationPage page = MenuPages[Id];
                    // Detail is replaced only when it differs, so choosing the page already shown
                    // does nothing here; on Android a 100 ms pause comes before the menu is
                    // closed.
                    if ((page != null) && (Detail != page))
                    {
                        Detail = page;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(100);
                        }
                        IsPresented = false;
                    }
                }
                // Reached on every path except a denied item, so after an action item the
                // highlight returns to the page still active.
                MainPageMenu.Instance.SelectMenuButton(this.MenuPagesActiveId);
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
        }

        /// <summary>
        /// Returns whether the logged-in user may open the item, and administrators may open
        /// everything. General items are always allowed; list and detail pages need the read or
        /// write role of their area, while entry pages such as Income and WorkPerformance need the
        /// write role and WorkPerformanceList the read role; Place uses the product roles. Items
        /// not listed, and any exception such as missing login data, give false.
        /// </summary>
        public bool IsPageAllowedByRole(MainPageMenuItem.ItemType Id)
        {
            bool result = false;
            try
            {
                if (App.Instance.Logged.user.administrator)
                {
                    return true;
                }
                switch (Id)
                {
                    case MainPageMenuItem.ItemType.Logout:
                        result = true;
                        break;
                    case MainPageMenuItem.ItemType.Shutdown:
                        result = true;
                        break;
                    case MainPageMenuItem.ItemType.Home:
                        result = true;
                        break;
                    case MainPageMenuItem.ItemType.AttendanceSystem:
                        result = true;
                        break;
                    case MainPageMenuItem.ItemType.AttendanceSystemActivity:
                        result = true;
                        break;
                    case MainPageMenuItem.ItemType.Settings:
                        result = true;
                        break;
                    case MainPageMenuItem.ItemType.Help:
                        result = true;
                        break;

                    case MainPageMenuItem.ItemType.Order:
                        if (App.Instance.Logged.user.roles.order_read || App.Instance.Logged.user.roles.order_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.OrderList:
                        if (App.Instance.Logged.user.roles.order_read || App.Instance.Logged.user.roles.order_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.Job:
                        if (App.Instance.Logged.user.roles.job_read || App.Instance.Logged.user.roles.job_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.JobList:
                        if (App.Instance.Logged.user.roles.job_read || App.Instance.Logged.user.roles.job_write)
                        {
                            result = true;
                        }
                        break;

                    case MainPageMenuItem.ItemType.IncomeList:
                        if (App.Instance.Logged.user.roles.income_read || App.Instance.Logged.user.roles.income_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.IncomeListNegative:
                        if (App.Instance.Logged.user.roles.income_negative_read || App.Instance.Logged.user.roles.income_negative_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.IncomeListDelivery:
                        if (App.Instance.Logged.user.roles.income_delivery_read || App.Instance.Logged.user.roles.income_delivery_write)
                        {
                            result = true;
                        }
                        break;

                    case MainPageMenuItem.ItemType.Income:
                        if (App.Instance.Logged.user.roles.income_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.IncomeNegative:
                        if (App.Instance.Logged.user.roles.income_negative_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.IncomeDelivery:
                        if (App.Instance.Logged.user.roles.income_delivery_write)
                        {
                            result = true;
                        }
                        break;

                    case MainPageMenuItem.ItemType.TaskList:
                        if (App.Instance.Logged.user.roles.task_read || App.Instance.Logged.user.roles.task_write)
                        {
                            result = true;
                        }
                        break;

                    case MainPageMenuItem.ItemType.Despatch:
                        if (App.Instance.Logged.user.roles.despatch_read || App.Instance.Logged.user.roles.despatch_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.DespatchIncome:
                        if (App.Instance.Logged.user.roles.despatch_income_read || App.Instance.Logged.user.roles.despatch_income_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.WorkPerformance:
                        if (App.Instance.Logged.user.roles.work_performance_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.WorkPerformanceList:
                        if (App.Instance.Logged.user.roles.work_performance_read)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.Attachments:
                        if (App.Instance.Logged.user.roles.attachment_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.Products:
                        if (App.Instance.Logged.user.roles.product_read || App.Instance.Logged.user.roles.product_write)
                        {
                            result = true;
                        }
                        break;
                    case MainPageMenuItem.ItemType.Place:
                        if (App.Instance.Logged.user.roles.product_read || App.Instance.Logged.user.roles.product_write)
                        {
                            result = true;
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
            return result;
        }

        /// <summary>
        /// Creates the page for an item at most once; later calls return without rebuilding, so a
        /// page's constructor arguments and settings are fixed at its first creation.
        /// </summary>
        protected void CreatePageInstance(MainPageMenuItem.ItemType Id)
        {
            try
            {
                if (!MenuPages.ContainsKey(Id))
                {
                    switch (Id)
                    {
                        case MainPageMenuItem.ItemType.Home:
                            MenuPages.Add(Id, new NavigationPage(new PageHome()));
                            break;
                        case MainPageMenuItem.ItemType.AttendanceSystemActivity:
                            MenuPages.Add(Id, new NavigationPage(new PageAttendanceSystemActivity()));
                            break;
                        case MainPageMenuItem.ItemType.AttendanceSystem:
                            MenuPages.Add(Id, new NavigationPage(new PageAttendanceSystem()));
                            break;
                        case MainPageMenuItem.ItemType.Settings:
                            MenuPages.Add(Id, new NavigationPage(new PageSettings()));
                            break;

                        case MainPageMenuItem.ItemType.Order:
                            MenuPages.Add(Id, new NavigationPage(new PageOrder()));
                            break;
                        case MainPageMenuItem.ItemType.OrderList:
                            MenuPages.Add(Id, new NavigationPage(new PageOrderList()));
                            break;
                        case MainPageMenuItem.ItemType.Job:
                            MenuPages.Add(Id, new NavigationPage(new PageJob()));
                            break;
                        case MainPageMenuItem.ItemType.JobList:
                            MenuPages.Add(Id, new NavigationPage(new PageJobList()));
                            break;

                        case MainPageMenuItem.ItemType.IncomeList:
                            MenuPages.Add(Id, new NavigationPage(new PageIncomeList((int)Database.Class.Income.IncomeType.Income)));
                            break;
                        case MainPageMenuItem.ItemType.IncomeListNegative:
                            MenuPages.Add(Id, new NavigationPage(new PageIncomeList((int)Database.Class.Income.IncomeType.IncomeNegative)));
                            break;
                        case MainPageMenuItem.ItemType.IncomeListDelivery:
                            MenuPages.Add(Id, new NavigationPage(new PageIncomeList((int)Database.Class.Income.IncomeType.IncomeDelivery)));
                            break;

                        case MainPageMenuItem.ItemType.Income:
                            MenuPages.Add(Id, new NavigationPage(new PageIncome((int)Database.Class.Income.IncomeType.Income)));
                            break;
                        case MainPageMenuItem.ItemType.IncomeNegative:
                            MenuPages.Add(Id, new NavigationPage(new PageIncome((int)Database.Class.Income.IncomeType.IncomeNegative)));
                            break;
                        case MainPageMenuItem.ItemType.IncomeDelivery:
                            MenuPages.Add(Id, new NavigationPage(new PageIncome((int)Database.Class.Income.IncomeType.IncomeDelivery)));
                            break;

                        case MainPageMenuItem.ItemType.TaskList:
                            MenuPages.Add(Id, new NavigationPage(new PageTaskList()));
                            break;

                        case MainPageMenuItem.ItemType.Despatch:
                            MenuPages.Add(Id, new NavigationPage(new PageDespatch()));
                            break;
                        case MainPageMenuItem.ItemType.DespatchIncome:
                            MenuPages.Add(Id, new NavigationPage(new PageDespatchIncome()));
                            break;
                        case MainPageMenuItem.ItemType.WorkPerformance:
                            // The layout is picked from the setting at creation time; a later
                            // change of the setting takes effect only after RemovePageInstance
                            // drops the cached page.
                            if (Settings.Instance.WorkPerformanceMethodOfUse == Settings.WorkPerformanceMethodOfUseType.DeliveryPlace)
                            {
                                MenuPages.Add(Id, new NavigationPage(new PageWorkPerformanceDeliveryPlace()));
                            }
                            else
                            {
                                MenuPages.Add(Id, new NavigationPage(new PageWorkPerformance()));
                            }
                            break;
                        case MainPageMenuItem.ItemType.WorkPerformanceList:
                            MenuPages.Add(Id, new NavigationPage(new PageWorkPerformanceList()));
                            break;
                        case MainPageMenuItem.ItemType.Attachments:
                            MenuPages.Add(Id, new NavigationPage(new PageAttachments()));
                            break;
                        case MainPageMenuItem.ItemType.Products:
                            MenuPages.Add(Id, new NavigationPage(new PageProduct(null, null, true)));
                            break;
                        case MainPageMenuItem.ItemType.Place:
                            MenuPages.Add(Id, new NavigationPage(new PagePlace(null, null)));
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
        }

        /// <summary>
        /// Drops the cached page so the next navigation to that item builds a fresh one; the page
        /// currently shown as Detail is not changed.
        /// </summary>
        public void RemovePageInstance(MainPageMenuItem.ItemType Id)
        {
            try
            {
                if (MenuPages.ContainsKey(Id))
                {
                    MenuPages.Remove(Id);
                }
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Measured before the base call, which may pop the page; a stack deeper than one
                // means a subpage is open.
                bool bSubPage = (Detail as NavigationPage)?.Navigation.NavigationStack.Count > 1;
                // If a subpage was open and the base handler consumed the press, only that subpage
                // is closed.
                if (base.OnBackButtonPressed() && bSubPage)
                    return true;
                if (MenuPagesActiveId != HomePage)
                {
                    MainPageMenuItem.ItemType iBackToPage = HomePage;
                    // On an income entry page, back runs that page's cancel handling instead of
                    // leaving it, and the press is consumed.
                    if (
                        (MenuPagesActiveId == MainPageMenuItem.ItemType.Income)
                        ||
                        (MenuPagesActiveId == MainPageMenuItem.ItemType.IncomeNegative)
                        ||
                        (MenuPagesActiveId == MainPageMenuItem.ItemType.IncomeDelivery)
                    )
                    {
                        NavigationPage p = null;
                        if (MenuPagesActiveId == MainPageMenuItem.ItemType.Income)
                        {
                            p = Instance.GetNavigationPage(MainPageMenuItem.ItemType.Income);
                        }
                        if (MenuPagesActiveId == MainPageMenuItem.ItemType.IncomeNegative)
                        {
                            p = Instance.GetNavigationPage(MainPageMenuItem.ItemType.IncomeNegative);
                        }
                        if (MenuPagesActiveId == MainPageMenuItem.ItemType.IncomeDelivery)
                        {
                            p = Instance.GetNavigationPage(MainPageMenuItem.ItemType.IncomeDelivery);
                        }
                        if (p != null)
                        {
                            ((PageIncome)p.CurrentPage).BtnCancel_ClickedPublic();
                            return true;
                        }
                    }
                    // Any other page returns to HomePage; on HomePage itself back asks to shut
                    // down the app.
                    ThreadHelper.RunOnMainThread(async () =>
                    {
                        await NavigateFromMenu(iBackToPage);
                    });
                }
                else
                {
                    App.Instance.ShutDownWithCancel();
                }
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
            // Always true, so the platform's own back handling, such as closing the app, never
            // runs.
            return true;
        }

        /// <summary>
        /// Creates the page if needed and returns the cached navigation page, or null for items
        /// that never get a page.
        /// </summary>
        public NavigationPage GetNavigationPage(MainPageMenuItem.ItemType Id)
        {
            NavigationPage result = null;
            try
            {
                CreatePageInstance(Id);
                if (MenuPages.ContainsKey(Id))
                {
                    result = MenuPages[Id];
                }
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
            return result;
        }

        public bool IsPageVisible(Page root)
        {
            try
            {
                // True only when the given page is the top page of the shown navigation stack, so
                // a page lower in the stack counts as not visible.
                return (Instance.Detail != null) && (Instance.Detail is NavigationPage) && (((NavigationPage)Instance.Detail).CurrentPage == root);
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
            return false;
        }

        public Page GetCurrentPage()
        {
            try
            {
                // Returns the top page of the shown navigation stack, this MainPage when the
                // detail is not a navigation page, and null after an exception.
                return (Instance.Detail != null) && (Instance.Detail is NavigationPage) ? ((NavigationPage)Instance.Detail).CurrentPage : this;
            }
            catch (Exception error)
            {
                Utility.WriteError(error.ToString());
            }
            return null;
        }
    }
}
