/*
 * Info page that shows the app version as "Verzia {name}.{code}", read from the platform through
 * DependencyService. A failure is logged with Utility.WriteError and leaves the label as the XAML
 * set it.
 */
using System;
using Titan.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageInfo : ContentPage
    {
        public PageInfo()
        {
            InitializeComponent();
            try
            {
                LblAppVersion.Text = "Verzia " + DependencyService.Get<IDependencyCrossPlatform>().AppVersion() + "." + DependencyService.Get<IDependencyCrossPlatform>().AppVersionBuild();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Closes the top modal page; the returned task is not awaited.
            Navigation.PopModalAsync();
        }
    }
}
