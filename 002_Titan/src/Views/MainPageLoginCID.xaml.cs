/*
 * Modal page that adds a named key to a map kept as a serialized string in
 * Settings.Instance.ApiCID. Save checks both fields, reads the stored map, refuses a name already
 * in it, adds the new pair, writes the map back and closes the modal. Cancel only closes it. Each
 * handler catches its exceptions and passes them to Utility.WriteError.
 */
using System;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageLoginCID : ContentPage
    {
        public MainPageLoginCID()
        {
            try
            {
                InitializeComponent();                
            } catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            } catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {   

                // Both empty checks return before the stored map is read, so a refused save leaves
                // ApiCID untouched.
                if (string.IsNullOrEmpty(this.TxName.Text)) 
                {
                    Utility.DisplayAlert("Chyba", "Musíte vyplniť názov účtu!", "Ok");
                    this.TxName.Focus();
                    return;
                }
                
                if (string.IsNullOrEmpty(this.TxCID.Text))
                {
                    Utility.DisplayAlert("Chyba", "Musíte vyplniť licenčný kľúč!", "Ok");
                    this.TxCID.Focus();

                    return;
                }

                var dict = Extension.Deserialize(new System.Collections.Generic.Dictionary<string, string>(), Settings.Instance.ApiCID);

                // Account names are the dictionary keys, so a repeated name is refused here;
                // otherwise Dictionary.Add would throw and end in the catch.
                if (dict.ContainsKey(this.TxName.Text))
                {
                    Utility.DisplayAlert("Chyba", "Účet s rovnakým názvom už v zozname existuje!", "Ok");
                    this.TxName.Focus();
                    return;
                }
                dict.Add(this.TxName.Text, this.TxCID.Text);

                // The whole map is written back, so the stored string now holds the earlier
                // entries plus this one.
                Settings.Instance.ApiCID = Extension.Serialize(dict);

                Navigation.PopModalAsync();
            } catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
