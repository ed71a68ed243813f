// Stand-in for ZXing.Net.Mobile(.Forms): MobileBarcodeScanningOptions, ZXingScannerView (the camera reads what the stand-in phone shows it)
// and ZXingDefaultOverlay. ZXing's own types (Result, BarcodeFormat) are the real ZXing.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool? AutoRotate { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView));
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty HasTorchProperty = BindableProperty.Create(nameof(HasTorch), typeof(bool), typeof(ZXingScannerView), true);
        /// <summary>
        /// In this stub a change of IsTorchOn is only written to PhoneLog, while the real view
        /// switches the camera's flash on or off.
        /// </summary>
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => PhoneLog.Write((bool)n ? "torch on" : "torch off"));

        public event ScanResultDelegate OnScanResult;

        /// <summary>
        /// This stub never reads the options, while the real view applies them to the camera when
        /// scanning starts.
        /// </summary>
        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        // The camera runs.
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        // Frames are decoded.
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        // The stand-in device (TC21) has a flash.
        public bool HasTorch
        {
            get => (bool)GetValue(HasTorchProperty);
            set => SetValue(HasTorchProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        // The stand-in camera is always in focus.
        public void AutoFocus()
        {
        }

        // Hook for the phone: the scanner views of the visible page whose camera runs.
        public static IReadOnlyList<ZXingScannerView> Visible => Find(Screen.VisiblePage()).Where(v => v.IsVisible && v.IsScanning).ToList();

        static IEnumerable<ZXingScannerView> Find(Element element)
        {
            if (element is ZXingScannerView view)
            {
                yield return view;
            }
            foreach (Element child in element?.LogicalChildren ?? Enumerable.Empty<Element>())
            {
                foreach (ZXingScannerView found in Find(child))
                {
                    yield return found;
                }
            }
        }

        // Hook for the phone: the camera sees a barcode with this text; every analyzing visible scanner reports it. Returns how many did.
        public static int Simulate(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            int count = 0;
            foreach (ZXingScannerView view in Visible.Where(v => v.IsAnalyzing))
            {
                view.OnScanResult?.Invoke(new Result(text, Encoding.UTF8.GetBytes(text), null, format));
                count++;
            }
            return count;
        }
    }

    /// <summary>
    /// All three children share the grid's single cell in this stub, unlike the real overlay, which
    /// lays out the texts and the button in rows around the viewfinder.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);
        public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);
        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        public event FlashButtonClickedDelegate FlashButtonClicked;

        // The texts above and below the viewfinder and the flash button.
        public ZXingDefaultOverlay()
        {
            BindingContext = this;
            Label top = new Label();
            top.SetBinding(Label.TextProperty, new Binding(nameof(TopText)));
            Button flash = new Button { Text = "Flash" };
            flash.SetBinding(IsVisibleProperty, new Binding(nameof(ShowFlashButton)));
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            Label bottom = new Label();
            bottom.SetBinding(Label.TextProperty, new Binding(nameof(BottomText)));
            Children.Add(top);
            Children.Add(flash);
            Children.Add(bottom);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
