/*
 * Builds a Xamarin.Forms page from its compiled XAML, and a button closes it by popping the modal
 * navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageSettingsZebra : ContentPage
    {
        public PageSettingsZebra()
        {
            InitializeComponent();
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            // This removes whichever page is topmost on the modal stack, so the page must have
            // been pushed modally.
            Navigation.PopModalAsync();
        }
    }
}
