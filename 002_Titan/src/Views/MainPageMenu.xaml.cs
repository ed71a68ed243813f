/*
 * Builds the side menu of the main screen and keeps its highlighted entry in step with navigation.
 * The constructor filters the generated menu items and binds them to the list. When the attendance
 * system is active, the list is narrowed to home, logout, shutdown and, for administrators,
 * settings. A user's selection is passed to MainPage.Instance.NavigateFromMenu. Other code changes
 * the highlight through SwitchMenu, which lets navigation follow, or through SelectMenuButton,
 * which raises a static lock so no navigation follows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Titan.Models;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class MainPageMenu : ContentPage
    {
        /// <summary>
        /// Set first in the constructor, so it always refers to the most recently built menu page.
        /// </summary>
        public static MainPageMenu Instance;
        /// <summary>
        /// While true, the ItemSelected handler returns at once, so a selection made by code does
        /// not navigate.
        /// </summary>
        private static bool ListViewMenuLock = false;
        public MainPageMenu()
        {
            try
            {
                Instance = this;

                InitializeComponent();

                List<MainPageMenuItem> menu = MainPageMenuItem.GenerateMainMenu().FindAll(m => m.ShowInPageMenu == true);
                if (Settings.Instance.AttendanceSystemActive)
                    menu = menu.FindAll(i => i.Id == MainPageMenuItem.ItemType.Home || i.Id == MainPageMenuItem.ItemType.Logout || i.Id == MainPageMenuItem.ItemType.Shutdown || (App.Instance.Logged.user.administrator && i.Id == MainPageMenuItem.ItemType.Settings));
                ListViewMenu.ItemsSource = menu;

                ListViewMenu.ItemSelected += async (sender, e) =>
                {
                    if (ListViewMenuLock)
                        return;
                    // Clearing the selection raises the event with a null item, and there is
                    // nothing to navigate to.
                    if (e.SelectedItem == null)
                        return;

                    await MainPage.Instance.NavigateFromMenu(((MainPageMenuItem)e.SelectedItem).Id);
                };

                LblLoggedName.Text = App.Instance.Logged.user.firstname + " " + App.Instance.Logged.user.lastname;

                try
                {
                    // ApiCID is read as name/id pairs, and the label shows the name whose id
                    // matches the logged-in auth_cid; a read failure is logged and the text is
                    // left unchanged.
                    LblLoggedCompanyAndVersion.Text = new Dictionary<string, string>().Deserialize(Settings.Instance.ApiCID).ToList().Find(item => item.Value == App.Instance.Logged.auth_cid).Key;
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }
                try
                {
                    // Any failure while getting the version is ignored, and the label keeps its
                    // company text.
                    LblLoggedCompanyAndVersion.Text += " [" + Utility.GetVersion() + "]";
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void SwitchMenu(MainPageMenuItem.ItemType itemType)
        {
            try
            {
                // The selection changes only when nothing is selected, or when the type is listed
                // and differs from the current one. With the lock off, the handler then navigates.
                if (ListViewMenu.SelectedItem == null || (((List<MainPageMenuItem>)ListViewMenu.ItemsSource).Find(i => i.Id == itemType) != null && ListViewMenu.SelectedItem != null && ((MainPageMenuItem)ListViewMenu.SelectedItem).Id != itemType))
                    ListViewMenu.SelectedItem = ((List<MainPageMenuItem>)ListViewMenu.ItemsSource).Find(i => i.Id == itemType);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void SelectMenuButton(MainPageMenuItem.ItemType itemType)
        {
            try
            {
                // The lock keeps the handler from navigating while the highlight is set below.
                ListViewMenuLock = true;
                // A type that is already selected is left alone, and a type missing from the list
                // clears the selection.
                if (ListViewMenu.SelectedItem == null || (ListViewMenu.SelectedItem != null && ((MainPageMenuItem)ListViewMenu.SelectedItem).Id != itemType))
                    if (((List<MainPageMenuItem>)ListViewMenu.ItemsSource).Find(i => i.Id == itemType) != null)
                        ListViewMenu.SelectedItem = ((List<MainPageMenuItem>)ListViewMenu.ItemsSource).Find(i => i.Id == itemType);
                    else
                        ListViewMenu.SelectedItem = null;
                ListViewMenuLock = false;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
