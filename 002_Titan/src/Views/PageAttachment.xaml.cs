/*
 * Shows one attachment's name, description and preview on a modal page, and reports the user's
 * choice back through the callback given to the constructor. For an attachment already created on
 * the server, the preview is loaded from its file URL; otherwise it comes from the local source
 * file. Extensions not in Config.PreviewExtensions get a fixed download icon instead. Save copies
 * the edited text into the held attachment before calling back, while Cancel and Delete pass it
 * unchanged. Each handler calls back and then pops the modal page, and exceptions are written with
 * Utility.WriteError rather than rethrown.
 */
using System;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Titan.Services;
using Attachment = Titan.Database.Class.Attachment;

using Image = Xamarin.Forms.Image;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAttachment : ContentPage
    {
        /// <summary>
        /// Defaults to Cancel with a new empty Attachment, so a Result built without setting
        /// properties reads as a cancel.
        /// </summary>
        public class Result
        {
            public enum ResultType { Save, Cancel, Delete}
            public ResultType Type { get; set; } = ResultType.Cancel;
            public Attachment Attachment { get; set; } = new Attachment();
        }

        /// <summary>
        /// When true, the page is read-only and only lets the user go back.
        /// </summary>
        bool preview;
        Action<PageAttachment.Result> callback;
        Attachment attachment = new Attachment();
        public PageAttachment(Attachment attachment, Boolean preview, Action<PageAttachment.Result> callback)
        {
            try
            {
                InitializeComponent();
                this.attachment = attachment;
                this.callback = callback;
                this.preview = preview;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// The form is filled on every appearance rather than once in the constructor, so it always
        /// reflects the attachment's current fields.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                FillForm();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillForm()
        {
            try
            {
                TxName.Text = attachment.name;
                TxDesc.Text = attachment.desc;
                // Created attachments are checked by their server filename and new ones by their
                // local filesource; for "photo.jpg", Path.GetExtension yields ".jpg" (dot
                // included), which is looked up in the list.
                if((attachment.created && Config.PreviewExtensions.Contains(Path.GetExtension(attachment.filename)))
                   || (attachment.created==false && Config.PreviewExtensions.Contains(Path.GetExtension(attachment.filesource))))
                {
                    if(attachment.created)
                    {
                        // The server URL gets a resize query with Config.ImagePreviewSize; a null
                        // source leaves the image unset.
                        ImageSource im=Utility.ImageSourceFromUri(new Uri(TitanFiles.GetFileURL(attachment.filename) + "?resize=" + Config.ImagePreviewSize));

                        if (im != null)
                        {
                            ImgPreview.Source = im;
                        }
                    }
                    else
                    {
                        ImgPreview.Source = ImageSource.FromFile(attachment.filesource);
                    }
                }
                else
                {
                    // The generic icon is shrunk to 50 by 50.
                    ImgPreview.Source = ImageSource.FromFile("img_download.png");
                    ImgPreview.WidthRequest = 50;
                    ImgPreview.HeightRequest = 50;
                }
                // Only created attachments have a URL, so only they get a tap that opens the file.
                if(attachment.created)
                {
                    Uri uFileDownload = new Uri(TitanFiles.GetFileURL(attachment.filename));

                    // Clearing first stops repeated appearances from stacking several tap
                    // handlers.
                    SlPreview.GestureRecognizers.Clear();
                    SlPreview.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                        Device.OpenUri(uFileDownload);
                    }) });
                }

                // Preview mode locks both fields, removes the toolbar save item, hides Save and
                // Delete, and relabels Cancel.
                if(preview)
                {
                    TxName.IsReadOnly = true;
                    TxDesc.IsReadOnly = true;
                    ToolbarItems.Remove(BtnToolbarSave);
                    BtnCancel.Text = "Späť";
                    BtnSave.IsVisible = false;
                    BtnDelete.IsVisible = false;
                }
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
                // The attachment held by this page is updated before it is passed in the Save
                // result.
                attachment.name = TxName.Text;
                attachment.desc = TxDesc.Text;
                callback(new PageAttachment.Result { Type = PageAttachment.Result.ResultType.Save, Attachment = attachment });
                Navigation.PopModalAsync();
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
                callback(new PageAttachment.Result { Type = PageAttachment.Result.ResultType.Cancel, Attachment = attachment });
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // DisplayAlert returns true only for the accept button, so dismissing leaves the
                // page open and no callback is made.
                var answer = await DisplayAlert("Vymazať", "Naozaj chcete vymazať položku?", "Áno, vymazať", "Nie");

                if (answer)
                {
                    callback(new PageAttachment.Result { Type = PageAttachment.Result.ResultType.Delete, Attachment = attachment });
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
