/*
 * Offline page that keeps the user in place when back is pressed, showing an alert asking them to
 * check the connection.
 */
using System;
using Titan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageOffline : ContentPage
    {
        public PageOffline()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                base.OnBackButtonPressed();
                DisplayAlert("Offline", "Skontrolujte pripojenie!", "Ok");
              
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown, so true is still returned.
                Utility.WriteError(ex.ToString());
            }

            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
