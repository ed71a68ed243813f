/*
 * Shows a page laid out in XAML and opened modally, whose close button removes it from the modal
 * navigation stack.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAttendanceSystemInfo : ContentPage
    {
        public PageAttendanceSystemInfo()
        {
            InitializeComponent();
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Removes the topmost page on the modal stack, so this page must be the latest modal
            // page pushed.
            Navigation.PopModalAsync();
        }
    }
}
