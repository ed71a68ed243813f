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
                MediaPickFilesType fileTypeIncomed = MediaPickFilesType.image;
                if (sender == BtpTypeImage)
                {
                    fileTypeIncomed = MediaPickFilesType.image;
                }
                if (sender == BtpTypeAudio)
                {
                    fileTypeIncomed = MediaPickFilesType.audio;
                }
                if (sender == BtpTypeVideo)
                {
                    fileTypeIncomed = MediaPickFilesType.video;
                }
                if (sender == BtpTypePdf)
                {
                    fileTypeIncomed = MediaPickFilesType.pdf;
                }
                if (sender == BtpTypeDoc)
                {
                    fileTypeIncomed = MediaPickFilesType.doc;
                }
                if (sender == BtpTypePpt)
                {
                    fileTypeIncomed = MediaPickFilesType.ppt;
                }
                if (sender == BtpTypeXls)
                {
                    fileTypeIncomed = MediaPickFilesType.xls;
                }
                if (sender == BtpTypeZip)
                {
                    fileTypeIncomed = MediaPickFilesType.zip;
                }

                callback(fileTypeIncomed);
                Navigation.PopModalAsync();
            }
            catch (Exception ex) { Utility.WriteError(ex.ToString()); }
        }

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
