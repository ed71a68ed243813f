/*
 * A modal keypad page collects a fixed-length numeric PIN and passes it to the callback it was
 * built with. The constructor draws one dot per PIN position and attaches a single shared tap
 * handler to the twelve key frames. Each tap flashes the key, then clears the entry (Reset),
 * closes the page (Cancel) or appends a digit. Changed() then repaints the dots, and once the
 * entry is full it closes the page and invokes the callback. Errors at every stage are logged
 * through Utility.WriteError and swallowed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageEntryPIN : ContentPage {
        /// <summary>
        /// Sets both the number of dots drawn and the digit count that completes entry, so it must
        /// hold its final value before the constructor runs.
        /// </summary>
        private int iPinLength = 4;
        private string sPinCode = string.Empty;
        /// <summary>
        /// Set once the PIN is complete; from then on every tap returns immediately, so no further
        /// digit or second close can occur.
        /// </summary>
        private bool bPinSuccess = false;
        private Frame[] fPinDisplay = new Frame[0];
        private Action<string> iCallBack;

        public PageEntryPIN(Action<string> callback) {
            try {
                InitializeComponent();
                iCallBack = callback;

                // pin display
                fPinDisplay = new Frame[iPinLength];
                // Dot i is added to SlDisplay in order, so its colour tells whether digit i has
                // been entered.
                for(int i = 0; i < iPinLength; i++) {
                    fPinDisplay[i] = new Frame {
                        WidthRequest = 20,
                        HeightRequest = 20,
                        CornerRadius = 20,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Padding = 0,
                        Margin = 3,
                        BackgroundColor = Color.White,
                        BorderColor = Color.Silver
                    };

                    SlDisplay.Children.Add(fPinDisplay[i]);
                }

                // gestures
                var tapGestureRecognizerTap = new TapGestureRecognizer();
                // One recognizer serves all keys; the handler tells them apart only by the
                // sender's StyleId.
                tapGestureRecognizerTap.Tapped += TapButtons_Tapped;

                FrBtn0.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn1.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn2.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn3.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn4.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn5.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn6.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn7.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn8.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtn9.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtnReset.GestureRecognizers.Add(tapGestureRecognizerTap);
                FrBtnCancel.GestureRecognizers.Add(tapGestureRecognizerTap);
            } catch (Exception ex) {
                // Swallowing the exception here can leave the page shown with some keys unwired.
                Utility.WriteError(ex.ToString());
            }
        }

        private async void TapButtons_Tapped(object sender, EventArgs e) {
            try {
                /* success */
                if(bPinSuccess) {
                    return;
                }
                /* //success */


                if (sender is Frame) {
                    Frame FrmBtn = (Frame)sender;
                    // For example "FrBtn7" gives "7" and "FrBtnReset" gives "Reset", so every key
                    // frame's StyleId must follow this pattern.
                    string sBtnNumber = FrmBtn.StyleId.Replace("FrBtn", "");

                    /* color */
                    Color cColorUp = FrmBtn.BackgroundColor;
                    Color cColorDown = Color.Silver;
                    // Press feedback turns the key silver for 20 ms and then restores it; a key
                    // whose colour is already silver gets no flash.
                    if(FrmBtn.BackgroundColor != cColorDown) {
                        FrmBtn.BackgroundColor = cColorDown;
                        await Task.Delay(20);
                        FrmBtn.BackgroundColor = cColorUp;
                    }
                    /* //color */


                    /* actions */
                    switch(sBtnNumber) {
                        case "Reset":
                            sPinCode = string.Empty;
                            Changed();
                            break;
                        case "Cancel":
                            // Cancel closes the page without invoking the callback.
                            await Navigation.PopModalAsync();
                            break;
                        default:
                            // Digits beyond the PIN length are dropped, although reaching the
                            // length already ends entry through Changed().
                            if(sPinCode.Length < iPinLength) {
                                sPinCode = sPinCode + sBtnNumber;
                            }
                            Changed();
                            break;
                    }
                    /* //actions */
                }
            } catch (Exception ex) {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Called after every change to sPinCode, so the dots always mirror its length and
        /// completion is detected at once.
        /// </summary>
        private void Changed() {
            try {
                /* display */
                for(int i = 0; i < fPinDisplay.Length; i++) {
                    if(fPinDisplay[i] != null && fPinDisplay[i] != null) {
                        if(i < sPinCode.Length) {
                            fPinDisplay[i].BackgroundColor = Color.Black;
                            fPinDisplay[i].BorderColor = Color.Black;
                        } else {
                            fPinDisplay[i].BackgroundColor = Color.White;
                            fPinDisplay[i].BorderColor = Color.Silver;
                        }
                    }
                }
                /* //display */


                /* success */
                if(sPinCode.Length == iPinLength) {
                    bPinSuccess = true;

                    // The page is closed on the main thread, and the callback receives the code
                    // only after the modal pop has finished.
                    ThreadHelper.RunOnMainThread(async () => {
                        await Navigation.PopModalAsync();
                        iCallBack?.Invoke(sPinCode);
                    });
                }
                /* //success */
            } catch (Exception ex) {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
