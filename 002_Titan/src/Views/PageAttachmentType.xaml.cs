/*
 * Shows a modal page where the user picks a kind of file to attach, and hands that choice back
 * through a delegate supplied by the caller. Each type button shares one click handler, which maps
 * the tapped button to a MediaPickFilesType, passes it to the delegate and then closes the modal.
 * Cancel closes it without calling the delegate. Each method sends exceptions to
 * Utility.WriteError instead of letting them escape.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Titan.Dependency;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAttachmentType : ContentPage
    {
        private Action<MediaPickFilesType> callback;
        public PageAttachmentType(Action<MediaPickFilesType> callback)
        {
            try
            {
                InitializeComponent();
                this.callback = callback;

            }
            catch (Exception e) { Utility.WriteError(e.ToString()); }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception e) { Utility.WriteError(e.ToString()); }
        }

        private void BtnSelect_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Image is the default, so a sender that matches none of the buttons below still
                // reports Image.
                MediaPickFilesType fileTypeIncomed = MediaPickFilesType.Image;
                if (sender == BtpTypeImage)
                {
                    fileTypeIncomed = MediaPickFilesType.Image;
                }
                if (sender == BtpTypeAudio)
                {
                    fileTypeIncomed = MediaPickFilesType.Audio;
                }
                if (sender == BtpTypeVideo)
                {
                    fileTypeIncomed = MediaPickFilesType.Video;
                }
                if (sender == BtpTypePdf)
                {
                    fileTypeIncomed = MediaPickFilesType.PDF;
                }
                if (sender == BtpTypeDoc)
                {
                    fileTypeIncomed = MediaPickFilesType.Word;
                }
                if (sender == BtpTypePpt)
                {
                    fileTypeIncomed = MediaPickFilesType.PowerPoint;
                }
                if (sender == BtpTypeXls)
                {
                    fileTypeIncomed = MediaPickFilesType.Excel;
                }
                if (sender == BtpTypeZip)
                {
                    fileTypeIncomed = MediaPickFilesType.Zip;
                }

                // The delegate runs before the pop, so if it throws, the page stays open. The pop
                // is not awaited, so the handler returns before the page is dismissed.
                callback(fileTypeIncomed);
                Navigation.PopModalAsync();
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

        /// <summary>
        /// The caller's delegate is never invoked on this path, so it receives no value at all.
        /// </summary>
        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }
    }
}
