/*
 * Runs a modal page where the user draws a signature and enters a name, then uploads the signature
 * as a JPEG attachment linked to a parent record and hands its URL back to the caller. The accept
 * handler checks the input, locks the page, captures the pad as an image stream and passes the
 * bytes to BtnAccept_ClickedAsync, which resizes, uploads, invokes the callback and closes the
 * page. BtnAccept_ClickedFinish unlocks the page on every path that keeps it open. It restores the
 * button caption from CommandParameter, which the lock step sets.
 */
using System;
using System.Threading.Tasks;
using Titan.Dependency;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageSign : ContentPage
    {
        /// <summary>
        /// Passed to the caller's callback only after a successful upload; image_url is built from
        /// the id the server returns.
        /// </summary>
        public class Result
        {
            public string image_url = string.Empty;
        }
        bool InProgress = false;
        Action<Result> eCallback;
        int iParentID;
        int iParentType;
        /// <summary>
        /// Exceptions here are logged, not rethrown, so construction always returns a page; the
        /// name field starts with defaultname.
        /// </summary>
        public PageSign(int parent_id, int parent_type, string defaultname, Action<Result> callback)
        {
            try
            {
                InitializeComponent();
                eCallback = callback;
                iParentID = parent_id;
                iParentType = parent_type;

                TxName.Text = defaultname;
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }
        void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Closing by cancel never invokes eCallback, so the caller gets no Result.
                Navigation.PopModalAsync();
            }
            catch (Exception er)
            {
                Utility.WriteError(er.ToString());
            }
        }
        async void BtnAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Both checks return before the page is locked, so nothing needs restoring.
                if (PvSign.IsBlank)
                {
                    await DisplayAlert("Chyba","Podpis je prázdny!","Ok");
                    return;
                }
                else if (string.IsNullOrEmpty(TxName.Text))
                {
                    await DisplayAlert("Chyba", "Musíte vyplniť meno!", "Ok");
                    return;
                }
                // The original caption is saved in CommandParameter so BtnAccept_ClickedFinish can
                // put it back.
                ThreadHelper.RunOnMainThread(() =>
                {
                    InProgress = true;
                    BtnAccept.CommandParameter = BtnAccept.Text;
                    BtnAccept.Text = "Čakajte prosím...";
                    IsEnabled = false;
                    Opacity = 0.5;
                });

                // Captures the drawing as a JPEG with black strokes on a white background.
                var image = await PvSign.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Jpeg, Color.Black, Color.White, true, true);
                if (image != null)
                {
                    await BtnAccept_ClickedAsync(Utility.StreamToByte(image));
                    return;
                }
                // A null stream just unlocks the page, with no upload and no alert.
                BtnAccept_ClickedFinish();
            }
            catch (Exception er)
            {
                Utility.WriteError(er.ToString());
                // Failures during capture or conversion unlock the page and show an error alert.
                BtnAccept_ClickedFinish(() => {
                    DisplayAlert("Chyba", "Podpis nebolo možné odoslať!", "Ok");
                });
            }
        }
        /// <summary>
        /// The optional callback runs on the main thread before the caption and enabled state are
        /// restored.
        /// </summary>
        void BtnAccept_ClickedFinish(Action callback=null)
        {
            ThreadHelper.RunOnMainThread(() => {
                InProgress = false;
                callback?.Invoke();
                BtnAccept.Text = BtnAccept.CommandParameter.ToString();
                IsEnabled = true;
                Opacity = 1;
            });
        }
        /// <summary>
        /// Non-service errors are logged and alerted in the inner catch; ServiceException is
        /// rethrown so the next level can show it with ApiExceptionAlert.
        /// </summary>
        async Task BtnAccept_ClickedAsync(byte[] bitmapData)
        {
            try
            {
                try
                {
                    try
                    {
                        // A failed resize is logged and the unresized bytes are kept.
                        try
                        {
                            //transform to specific resolution
                            bitmapData = DependencyService.Get<IDependencyCrossPlatform>(DependencyFetchTarget.GlobalInstance).ResizeImage(bitmapData, Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
                        }
                        catch (Exception er)
                        {
                            Utility.WriteError(er.ToString());
                        }
                        // If resizing yields null or empty data, nothing is uploaded, but the page
                        // still closes without calling eCallback.
                        if (bitmapData != null && bitmapData.Length > 0)
                        {
                            // The name has a local-time stamp to the second, so two signatures in
                            // the same second get the same file name.
                            var filename = "titan-sign-" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".jpg";
                            // The attachment takes its name from the entered text and is linked to
                            // the parent by iParentType and iParentID.
                            var iStateFile = new Api.ServiceClient.Attachment().Create(new Api.Class.Attachment
                            {
                                name = TxName.Text,
                                desc = "",
                                order = 0,
                                filename = string.Empty,
                                filename_original = filename,
                                filebytes = bitmapData,
                                type_attachment = (int)Api.Class.Attachment.TypeAttachment.Other,
                                type_parent = iParentType,
                                id_parent = iParentID,
                                id = 0
                            });
                            // A failed response becomes an exception handled at the catch below:
                            // it is logged, alerted and the page is unlocked and stays open.
                            if (iStateFile.success == false) throw new Exception("Nepodarilo sa odoslať podpis medzi prílohy.");
                            
                            ThreadHelper.RunOnMainThread(() =>
                            {
                                eCallback?.Invoke(new Result(){image_url = Services.TitanFiles.GetFileURL(iStateFile.result)});
                            });
                        }
                        // On success the page closes without unlocking, since it is leaving the
                        // stack.
                        await Navigation.PopModalAsync();
                        return;
                    }
                    catch (Api.Class.ServiceException)
                    {
                        throw;
                    }
                    catch (Exception er)
                    {
                        Utility.WriteError(er.ToString());
                        BtnAccept_ClickedFinish(() => {
                            DisplayAlert("Chyba", "Podpis nebolo možné odoslať!", "Ok");
                        });
                        return;
                    }
                }
                catch (Api.Class.ServiceException er)
                {
                    // Shows the service error, then unlocks the page so the user can retry.
                    Utility.ApiExceptionAlert(er);
                    BtnAccept_ClickedFinish();
                    return;
                }
                catch (Exception)
                {
                    BtnAccept_ClickedFinish(() => {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
                    return;
                }
            }
            catch (Exception er)
            {
                // Logs anything thrown by the handlers above.
                Utility.WriteError(er.ToString());
            }
        }
    }
}
