/*
 * Shows a product's code and its weight before use, then lets the user either scan a barcode with
 * the camera or send a generated zero-balance code; both paths hand the code to Barcode.NewCode.
 * The product, the weight and IsVisibled are static, so every instance shares them and other code
 * can read them. Pushing the camera page fires OnDisappearing, so IsActiveBarcodeFromCamera keeps
 * IsVisibled true during a scan, and the scan callback then clears both flags.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageIncomeItemByWeight : ContentPage
    {
        /// <summary>
        /// Becomes true on appearing and false once a code has been produced, or when the page goes
        /// away outside a camera scan.
        /// </summary>
        public static Boolean IsVisibled = false;
        public static Api.Class.Product iProduct = new Api.Class.Product();
        public static Decimal dProductWeight = new decimal();
        static Boolean IsActiveBarcodeFromCamera = false;

        public PageIncomeItemByWeight(Api.Class.Product product, Decimal weight)
        {
            try
            {
                InitializeComponent();

                iProduct = product;
                dProductWeight = weight;

                Title = "Kód: " + iProduct.code;
                LblStartWeight.Text = "Hmotnosť pred použitím: " + dProductWeight.ToString("N2") + " Kg";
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

                IsVisibled = true;
                IsActiveBarcodeFromCamera = false;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();

                // This is skipped while the camera page is open, so the page still counts as
                // visible during a scan.
                if (IsActiveBarcodeFromCamera == false)
                {
                    IsVisibled = false;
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
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsActiveBarcodeFromCamera = true;

                // When the scanner page reports a result, the callback forwards its text and
                // format and marks this page as no longer visible.
                Navigation.PushModalAsync(new BarcodeZXing.ZXingBarcodePage(callback: (result) => {
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                    IsActiveBarcodeFromCamera = false;
                    IsVisibled = false;
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnZeroBalance_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The code is built as 77, then the product code, then six zeros, so code 123
                // gives 77123000000; it is sent with OTHER as its type and source.
                string sCodeValue = string.Empty;

                //Priprava syntetickeho ciarovehy kodu
                sCodeValue = "77" + iProduct.code + "000000";

                Barcode.NewCode(sCodeValue, "OTHER", "OTHER", "OTHER");
                IsVisibled = false;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
