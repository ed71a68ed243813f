/*
 * Shows a partner record in editable fields on a modal page and sends it to a server to be
 * created. The constructor stores the partner and a callback. Each time the page appears, FillForm
 * clears the fields, copies the partner's values in, and shows or hides the company section to
 * match the picker. On save, the field values are written back into the same partner object and
 * checked, then passed to a service Create call. On success the page closes and hands the partner,
 * now carrying the returned id, to the callback; each method logs its own exceptions through
 * Utility.WriteError.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePartner : ContentPage
    {
        /// <summary>
        /// Partner object that is edited in place; FillForm accepts null here and leaves every
        /// field blank.
        /// </summary>
        Api.Class.Partner iPartner;
        /// <summary>
        /// Receives the partner after a successful create; it may be null, because it is invoked
        /// with ?. below.
        /// </summary>
        Action<Api.Class.Partner> eCallback;

        public PagePartner(Api.Class.Partner iPartner, Action<Api.Class.Partner> eCallback)
        {
            try
            {
                InitializeComponent();

                this.iPartner = iPartner;
                this.eCallback = eCallback;
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Runs on every appearance, so if the page reappears, any unsaved edits are
                // replaced with the values from iPartner.
                FillForm();
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        void FillForm()
        {
            try
            {
                // Clearing first means that null partner properties end up as empty fields instead
                // of keeping text from an earlier fill.
                ResetForm();

                if (iPartner != null)
                {
                    // Picker index 0 means company and index 1 means person; any type other than
                    // Company maps to 1.
                    PckCompany.SelectedIndex = iPartner.type == Api.Class.Partner.PartnerType.Company ? 0 : 1;

                    TxName.Text = iPartner.company;
                    TxRegId.Text = iPartner.regid;
                    TxTaxId.Text = iPartner.taxid;
                    TxVatId.Text = iPartner.vatid;

                    TxFirstName.Text = iPartner.firstname;
                    TxLastName.Text = iPartner.lastname;

                    TxStreet.Text = iPartner.street;
                    TxCountry.Text = iPartner.country;
                    TxCity.Text = iPartner.city;
                    TxZip.Text = iPartner.zip;

                    TxEmail.Text = iPartner.email;
                    TxPhone.Text = iPartner.phone;
                }

                // Called directly so that FrCompany's visibility matches the index just set,
                // whether or not setting it raised the event.
                PckCompany_SelectedIndexChanged(null, null);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        void ResetForm()
        {
            try
            {
                PckCompany.SelectedIndex = 0;

                TxName.Text = string.Empty;
                TxRegId.Text = string.Empty;
                TxTaxId.Text = string.Empty;
                TxVatId.Text = string.Empty;

                TxFirstName.Text = string.Empty;
                TxLastName.Text = string.Empty;

                TxStreet.Text = string.Empty;
                TxCountry.Text = string.Empty;
                TxCity.Text = string.Empty;
                TxZip.Text = string.Empty;

                TxEmail.Text = string.Empty;
                TxPhone.Text = string.Empty;
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Index 0 maps to Company and every other index maps to Person.
                iPartner.type = PckCompany.SelectedIndex == 0 ? Api.Class.Partner.PartnerType.Company : Api.Class.Partner.PartnerType.Person;

                // For a person, the company, regid, taxid and vatid values already on the object
                // are left unchanged.
                if (iPartner.type == Api.Class.Partner.PartnerType.Company)
                {
                    iPartner.company = TxName.Text;
                    iPartner.regid = TxRegId.Text;
                    iPartner.taxid = TxTaxId.Text;
                    iPartner.vatid = TxVatId.Text;
                }

                iPartner.firstname = TxFirstName.Text;
                iPartner.lastname = TxLastName.Text;

                iPartner.street = TxStreet.Text;
                iPartner.country = TxCountry.Text;
                iPartner.city = TxCity.Text;
                iPartner.zip = TxZip.Text;

                iPartner.email = TxEmail.Text;
                iPartner.phone = TxPhone.Text;

                // A company needs a non-empty name, while a person needs at least one of first or
                // last name; for example, an empty first name with the last name "X" passes. Each
                // failing check returns before any server call, leaving the partially updated
                // object in place.
                if (iPartner.type == Api.Class.Partner.PartnerType.Company && string.IsNullOrEmpty(iPartner.company))
                {
                    DisplayAlert("Chyba", "Musíte vyplniť názov!", "Ok");
                    TxName.Focus();
                    return;
                }

                if (iPartner.type == Api.Class.Partner.PartnerType.Person && string.IsNullOrEmpty(iPartner.firstname) && string.IsNullOrEmpty(iPartner.lastname))
                {
                    DisplayAlert("Chyba", "Musíte vyplniť meno alebo priezvisko!", "Ok");
                    TxFirstName.Focus();
                    return;
                }

                try
                {
                    // A response with success false becomes a plain Exception, which leads to the
                    // generic alert, while a ServiceException gets its own alert.
                    var result = new Api.ServiceClient.Partner().Create(iPartner);
                    if (!result.success)
                        throw (new Exception());

                    // The result returned by the server is converted into the partner's integer
                    // id.
                    iPartner.id = Extension.ToInt(result.result);

                    // Closes the modal page before the callback runs.
                    BtnCancel_Clicked(null, null);

                    eCallback?.Invoke(iPartner);
                }
                catch (Api.Class.ServiceException sx)
                {
                    Utility.ApiExceptionAlert(sx);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }
            }
            catch (Exception ex)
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
            catch (Exception exc)
            {
                Utility.WriteError(exc.ToString());
            }
        }

        private void PckCompany_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The company section is visible only while the picker is on index 0.
                FrCompany.IsVisible = PckCompany.SelectedIndex == 0;
            }
            catch (Exception exc)
            {
                Utility.WriteError(exc.ToString());
            }
        }
    }
}
