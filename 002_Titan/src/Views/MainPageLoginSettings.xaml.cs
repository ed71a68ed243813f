/*
 * Modal page that edits the single API endpoint string in Settings.Instance.ApiEndPoint. The
 * constructor shows the stored value, Save writes the field back and closes the modal, and Cancel
 * closes it without writing.
 */
using System;
using Titan.Storage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageLoginSettings : ContentPage
    {
        public MainPageLoginSettings()
        {
            try
            {
                InitializeComponent();

                // A null stored endpoint is shown as an empty field.
                this.TxEndpoint.Text = Settings.Instance.ApiEndPoint ?? string.Empty;
            } catch(Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {         
            try
            {
                // Nothing is checked, so whatever the field holds, empty text included, is stored
                // as is.
                Settings.Instance.ApiEndPoint = TxEndpoint.Text;
                Navigation.PopModalAsync();
            } catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
