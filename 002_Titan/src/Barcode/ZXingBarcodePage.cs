/*
 * Hosts a full-screen barcode scanner shown as a modal page, with a camera view and an overlay
 * stacked in one grid cell. The scanner and overlay are built lazily by their properties on first
 * access, which happens in the constructor. The first decoded result stops analysis, pops the
 * modal page and, about 500 ms later, hands the result to the callback on the main thread.
 * Scanning and screen-orientation locking follow the page's appear and disappear events.
 */
using System;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Mobile;
using ZXing;
using System.Threading.Tasks;

using Titan.Dependency;

namespace BarcodeZXing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class ZXingBarcodePage : ContentPage
    {
        private Action<Result> callbackField;

        private ZXingScannerView zxingField;

        private ZXingDefaultOverlay overlayField;

        public ZXingBarcodePage(Action<Result> callback)
        {
            // If the caller passes null, the getter below substitutes a fallback that shows the
            // result in an alert.
            this.callback = callback;
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            grid.Children.Add(zxing);
            grid.Children.Add(overlay);

            Content = grid;
        }

        protected Action<Result> callback
        {
            get
            {
                // Lazy fallback: it shows the barcode format as the title and the decoded text as
                // the message.
                if (callbackField == null)
                    callbackField = result => DisplayAlert(result.BarcodeFormat.ToString(), result.Text, "OK");
                return callbackField;
            }
            set
            {
                callbackField = value;
            }
        }

        protected ZXingScannerView zxing
        {
            get
            {
                if (zxingField == null)
                {
                    // The front camera is chosen from a stored user setting, read once when the
                    // view is first built.
                    zxingField = new ZXingScannerView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
						Options = new ZXing.Mobile.MobileBarcodeScanningOptions
						{
							UseFrontCameraIfAvailable = Titan.Storage.Settings.Instance.InputDeviceUseFrontCameraIfAvailable
						}
                    };
                    zxingField.Options.AutoRotate = false;

                    zxingField.AutoFocus();
                    zxingField.OnScanResult += (result) => {
						// Guards against result events that arrive after the first one has been
						// accepted, so the callback and the pop run once per scan.
						if (!zxingField.IsAnalyzing) return;
						zxingField.IsAnalyzing = false;
						// The pop below is queued at once, while the callback waits about 500 ms
						// and then stops scanning on the main thread before passing the result on.
						Task.Factory.StartNew(() => {
							System.Threading.Thread.Sleep(500);
							Device.BeginInvokeOnMainThread(() => { zxingField.IsAnalyzing = false; zxingField.IsScanning = false; callback(result); });
						});
                        Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsync());
                    };
                }
                return zxingField;
            }
        }

        protected ZXingDefaultOverlay overlay
        {
            get
            {
                if (overlayField == null)
                {
                    overlayField = new ZXingDefaultOverlay
                    {
						TopText = "Umiestnite čiarový kód do vnútra obdĺžnika hľadáčiku",
						BottomText = "Skenovanie sa vykoná automaticky",
						ShowFlashButton = zxing.HasTorch
					};

                    overlayField.FlashButtonClicked += (sender, e) =>
                    {
                        zxing.IsTorchOn = !zxing.IsTorchOn;
                    };
                }
                return overlayField;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            zxing.IsScanning = true;
            // Orientation stays locked while the scanner is visible and is unlocked again in
            // OnDisappearing.
            Xamarin.Forms.DependencyService.Get<IDependencyCrossPlatform>().LockScreenOrientation();
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            base.OnDisappearing();
            Xamarin.Forms.DependencyService.Get<IDependencyCrossPlatform>().UnlockScreenOrientation();
        }
    }
}
