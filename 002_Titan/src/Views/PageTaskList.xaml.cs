/*
 * Shows the logged-in user's tasks in a pull-to-refresh list. Tapping a row opens a detail page
 * modally, and a row's button opens a realize page. FillItems loads the list: OnAppearing calls it
 * without forcing a reload, the refresh handler forces one, and a pending change flag in local
 * data also forces one. Failures are logged or shown as alerts instead of being thrown. Instance
 * holds the most recently constructed page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Titan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTaskList : ContentPage
    {
        public static PageTaskList Instance;

        /// <summary>
        /// Only used for the label text and to decide when to show that label; the fetch itself is
        /// not limited here.
        /// </summary>
        int iMaxListItemsCount = 50;

        public PageTaskList()
        {
            try
            {
                PageTaskList.Instance = this;

                InitializeComponent();

                LblListMaxCount.Text = "zoznam prvých " + iMaxListItemsCount.ToString() + " záznamov";

                this.LvTask.ItemSelected += async (sender, e) => {
                    if (e.SelectedItem == null)
                        return;

                    var oTask = e.SelectedItem as Api.Class.Task;
                    // Clearing the selection lets the same row be tapped again; the extra
                    // ItemSelected event this raises carries a null item and returns at the guard
                    // above.
                    LvTask.SelectedItem = null;

                    ThreadHelper.RunOnMainThread(async () => {
                        await Navigation.PushModalAsync(new NavigationPage(new PageTaskDetail(oTask)));
                    });
                };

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

                ThreadHelper.RunOnMainThread(async () =>
                {
                    await this.FillItems(false);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public async Task FillItems(bool reload)
        {
            try
            {
                if (Services.LocalData.Changes.Task)
                {
                    // The flag is reset before loading, so one recorded change causes a single
                    // reload.
                    Services.LocalData.Changes.Task = false;
                    reload = true;
                }

                // With reload false, as from OnAppearing, the server is only queried the first
                // time or after a recorded change.
                if (reload || LvTask.ItemsSource == null)
                    try
                    {
                        LvTask.ItemsSource = null;
                        if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                            await Task.Delay(100);

                        var lTasks = new Api.ServiceClient.Task().GetList(App.Instance.Logged.user.id, false);

                        LvTask.ItemsSource = lTasks;
                        // Each row is given 80 units plus 5 overall, e.g. 3 tasks give a height of
                        // 245.
                        LvTask.HeightRequest = Convert.ToDouble(lTasks.Count * 80) + 5;

                        // The label appears once the count reaches the maximum, e.g. 50 tasks show
                        // it and 49 do not.
                        LblListMaxCount.IsVisible = (lTasks.Count >= iMaxListItemsCount);

                        // The startup activity indicator is hidden only after a successful load,
                        // so it stays visible if the first fetch fails.
                        if (AiInitialize.IsVisible)
                        {
                            AiInitialize.IsVisible = false;
                            AiInitialize.IsRunning = false;
                        }
                    }
                    catch (Api.Class.ServiceException ex)
                    {
                        Utility.ApiExceptionAlert(ex);
                    }
                    catch (Exception)
                    {
                        await this.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                // Runs whether the load succeeded, failed or was skipped, so the pull-to-refresh
                // spinner always stops.
                if (LvTask.IsRefreshing)
                    LvTask.EndRefresh();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        async void LvTask_Refreshing(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await this.FillItems(true);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnTaskRealize_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Users without the task_write role get a role alert and no page opens.
                if (!App.Instance.Logged.user.roles.task_write)
                {
                    Global.ShowRoleDisplayAlert("Ukončiť úlohu");
                    return;
                }
                if (LvTask.ItemsSource != null)
                {
                    // The button's CommandParameter holds the task id, parsed to an integer; if
                    // several rows match, FindLast picks the last one.
                    var oTask = (LvTask.ItemsSource as List<Api.Class.Task>).FindLast(t => t.id == (sender as Button).CommandParameter.ToString().ToInt());
                    if (oTask != null && oTask.id > 0)
                    {
                        Navigation.PushModalAsync(new NavigationPage(new PageTaskRealize(oTask)));
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

    }
}
