/*
 * Shows one place and its stock divisions, fetching the division list from the Stock service
 * client off the UI thread and sizing the list view to fit its rows. The page's state is PlaceId
 * and PlaceName: -1 means no place was passed in, 0 means none is chosen yet, and a positive id
 * makes FillForm load the list. Picking a place in the finder stores it and refills the form,
 * Refresh reloads only the list, and Ok clears the state and returns to the home menu item.
 * Service failures are shown as alerts; other exceptions are logged through Utility.WriteError.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Titan.Models;

using ServiceException = Api.Class.ServiceException;
using Division = Api.Class.Stock.Division;
using Stock = Api.ServiceClient.Stock;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePlace : ContentPage
    {
        /// <summary>
        /// -1 is a sentinel that makes OnAppearing open the place finder; only values above 0 are
        /// treated as a real place.
        /// </summary>
        private int PlaceId = -1;
        private string PlaceName = string.Empty;

        public PagePlace(int? PlaceId, string PlaceName)
        {
            try
            {
                InitializeComponent();

                // A null id becomes -1; any supplied id is kept as is, so 5 stays 5 and 0 stays 0.
                this.PlaceId = (PlaceId != null) ? (PlaceId ?? 0) : -1;
                this.PlaceName = PlaceName ?? string.Empty;
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                CustomizeForm();
                FillForm();

                if (this.PlaceId == -1)
                {
                    // Setting 0 before opening the finder means a later OnAppearing does not open
                    // it again.
                    this.PlaceId = 0;

                    this.BtnFind_Clicked(null, null);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        private void CustomizeForm()
        {

        }

        private void FillForm()
        {
            try
            {
                ResetForm();

                // An id of 0 or -1 leaves the form in the cleared state from ResetForm.
                if (this.PlaceId > 0)
                {
                    TxName.Text = this.PlaceName;

                    ThreadHelper.RunOnMainThread(async () => { await FillFormStock(); });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        public async Task FillFormStock()
        {
            try
            {
                if (this.PlaceId > 0)
                {
                    try
                    {
                        // The old place's rows are cleared before the fetch, so they are not shown
                        // while the new list loads.
                        LvStockDivisionState.ItemsSource = null;
                        LvStockDivisionState.HeightRequest = 0;

                        // The service call runs on a worker thread so the UI stays responsive, and
                        // it uses the PlaceId value at the moment of the call.
                        List<Division> lStockDivisionList = await Task.Run(() => new Stock().GetPlaceDivisionList(this.PlaceId));
                        // A null or empty result leaves the list collapsed at height 0.
                        if (lStockDivisionList != null && lStockDivisionList.Count > 0)
                        {
                            if (Device.RuntimePlatform == Device.Android) 
                            {
                                await Task.Delay(100);    
                            }

                            LvStockDivisionState.ItemsSource = lStockDivisionList;
                            // Each row is given 80 units plus 5 in total, so 3 divisions give a
                            // height of 245.
                            LvStockDivisionState.HeightRequest = (Convert.ToDouble(lStockDivisionList.Count * 80)) + 5;
                        }
                    }
                    catch (ServiceException seEx)
                    {
                        Utility.ApiExceptionAlert(seEx);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        private void ResetForm()
        {
            try
            {
                TxName.Text = string.Empty;

                LvStockDivisionState.ItemsSource = null;
                LvStockDivisionState.HeightRequest = 0;
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        private void BtnFind_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // The finder opens modally inside a NavigationPage. The push is not awaited, so
                // this method returns at once and the callback later runs with the chosen item.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Place, (result) =>
                {
                    try
                    {
                        this.PlaceId = result.id;
                        this.PlaceName = result.name;
                        // FillForm resets the form, then loads the list only if the returned id is
                        // positive.
                        FillForm();
                    }
                    catch (ServiceException seEx)
                    {
                        Utility.ApiExceptionAlert(seEx);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                })));
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        private void BtnRefresh_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Refresh does nothing when no place is chosen; it reloads only the list, not the
                // name.
                if (this.PlaceId > 0)
                {
                    ThreadHelper.RunOnMainThread(async () => { await FillFormStock(); });
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }

        private void BtnOk_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // After this reset to -1, the next OnAppearing opens the finder again.
                this.PlaceId = -1;
                this.PlaceName = string.Empty;

                ResetForm();

                // Navigation to Home is queued on the main thread; on Android only, a 100 ms pause
                // follows it.
                ThreadHelper.RunOnMainThread(async () => { await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Home);
                if (Device.RuntimePlatform == Device.Android) 
                { 
                await Task.Delay(100); 
                } 
                    });
            }
            catch (Exception ex)
            {
                Utility.WriteError($"{ex}");
            }
        }
    }
}
