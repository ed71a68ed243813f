/*
 * Form page that creates a job through the API, or shows an existing one loaded by Edit, together
 * with its file attachments. State lives in iJob and two attachment lists: lFilesSaved holds
 * attachments already on the server, and lFiles holds local files picked or photographed on this
 * page. FillForm and FillFiles redraw the controls from that state, and changes to the lists are
 * followed by FillFiles. The partner and the parent job can be set through finder pages, a
 * new-partner page or scanned codes routed through Barcode_OnChanged. BtnSave_Clicked creates the
 * job, uploads each local file against the returned id, then resets the page and returns to the
 * job list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BarcodeZXing;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Titan.Dependency;
using Titan.Models;
using Titan.Services;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace Titan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageJob : ContentPage
    {
        /// <summary>
        /// Job shown in the form. An id of 0 means a new, unsaved job, and FillForm uses that to
        /// pick the title and to show the parent-job picker.
        /// </summary>
        public Api.Class.Job iJob = new Api.Class.Job();
        /// <summary>
        /// Local files added on this page and not yet uploaded. Each entry holds a device path in
        /// filesource, and BtnSave_Clicked uploads them in list order.
        /// </summary>
        private List<Database.Class.Attachment> lFiles = new List<Database.Class.Attachment>();
        /// <summary>
        /// Attachments already stored on the server for a loaded job. Edit fills this list, and the
        /// files open read-only through PreviewSavedFile.
        /// </summary>
        private List<Api.Class.Attachment> lFilesSaved = new List<Api.Class.Attachment>();

        public PageJob()
        {
            try
            {
                InitializeComponent();
                // Scans reach Barcode_OnChanged for as long as the page exists. The handler itself
                // checks whether this page is visible before acting.
                Barcode.Changed += Barcode_OnChanged;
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
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void Edit(int id)
        {
            try
            {
                // Reloads only for a positive id that differs from the current one. For example,
                // Edit(7) while iJob.id is 7 leaves the form as it is, including any local files
                // added so far.
                if(id > 0 && id != iJob.id)
                {
                    try
                    {
                        Api.Class.Job job = new Api.ServiceClient.Job().GetByID(id);
                        // A null result, or one with id 0, keeps the previous state instead of
                        // clearing the form.
                        if (job != null && job.id > 0)
                        {
                            iJob = job;
                            // Saved attachments are requested by job id and the Job parent type,
                            // then both the form and the file strip are redrawn.
                            lFilesSaved = new Api.ServiceClient.Attachment().GetList(id, (int)Api.Class.Attachment.TypeParent.Job);

                            FillForm();
                            FillFiles();
                        }                        
                    }
                    catch (Api.Class.ServiceException wex)
                    {
                        // Service errors get the shared API alert. Any other failure gets the
                        // generic server-error message below.
                        Utility.ApiExceptionAlert(wex);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
            }
            catch(Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillForm()
        {
            try
            {
                // Title examples: id 0 gives "Nová zákazka", and number_job "Z-12" gives "Zákazka
                // Z-12". An empty number_job falls back to "Dopyt " plus number_demand.
                Title = iJob.id == 0 ? "Nová zákazka" : (!string.IsNullOrEmpty(iJob.number_job) ? "Zákazka " + iJob.number_job : "Dopyt " + iJob.number_demand);
                TxName.Text = iJob.name;
                TxDescription.Text = iJob.description;
                // The null-conditional chain shows an empty company name when the job has no
                // partner.
                TxCompanyName.Text = iJob?.partner?.company ?? "";
                TxDateProduction.Date = iJob.date_production;

                // The parent-job label and picker appear only for a new job. A loaded job keeps
                // its parent.
                LblJobParent.IsVisible = iJob.id == 0;
                SlParentJob.IsVisible = iJob.id == 0;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void Reset()
        {
            try
            {
                // Replaces the job and both lists with fresh objects, then redraws.
                // TxParentJobName is cleared here because FillForm never sets it.
                iJob = new Api.Class.Job();
                lFiles = new List<Database.Class.Attachment>();
                lFilesSaved = new List<Api.Class.Attachment>();
                TxParentJobName.Text = "";
                FillForm();
                FillFiles();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillFiles()
        {
            try
            {
                // Clears the strip and rebuilds it, with saved attachments first and local files
                // after them.
                FlFiles.Children.Clear();

                FillFilesSaved();

                foreach (Database.Class.Attachment file in lFiles)
                {
                    StackLayout sl = new StackLayout
                    {
                        WidthRequest = 130,
                        Margin = new Thickness(0, 0, 0, 10)
                    };

                    // A local file without a name falls back to the file name taken from its path.
                    sl.Children.Add(new Label
                    {
                        Text = !string.IsNullOrEmpty(file.name) ? file.name : System.IO.Path.GetFileName(file.filesource),
                        FontSize = 11,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.TailTruncation
                    });

                    // Shows a thumbnail only when the file extension is in
                    // Config.PreviewExtensions. Other files get a generic download icon, pushed
                    // down 30 units by its top margin.
                    if (Config.PreviewExtensions.Contains(System.IO.Path.GetExtension(file.filesource)))
                    {
                        sl.Children.Add(new Image
                        {
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            HeightRequest = 100,
                            WidthRequest = 100,
                            Source = ImageSource.FromFile(file.filesource)
                        });
                    }
                    else
                    {
                        sl.Children.Add(new Image
                        {
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 30, 0, 0),
                            Source = ImageSource.FromFile("img_download.png")
                        });
                    }

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // The lambda captures the foreach variable, which C# scopes per iteration, so
                    // each tile opens its own file.
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        EditNewFile(file);
                    };
                    sl.GestureRecognizers.Add(tapGestureRecognizer);

                    FlFiles.Children.Add(sl);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillFilesSaved()
        {
            try
            {
                // Nothing is added when no saved attachments were loaded, for example after Reset
                // or for a new job.
                if (lFilesSaved.Count > 0)
                {
                    foreach (Api.Class.Attachment file in lFilesSaved)
                    {
                        Uri uriFile = new Uri(TitanFiles.GetFileURL(file.filename));
                        // The thumbnail is requested from the server at Config.ImagePreviewSize
                        // through the resize query parameter, not as the full file.
                        Uri uResize = new Uri(TitanFiles.GetFileURL(file.filename) + "?resize=" + Config.ImagePreviewSize);

                        StackLayout sl = new StackLayout
                        {
                            WidthRequest = 130,
                            Margin = new Thickness(0, 0, 0, 10)
                        };

                        sl.Children.Add(new Label
                        {
                            Text = file.name,
                            FontSize = 11,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.TailTruncation
                        });

                        if (Config.PreviewExtensions.Contains(System.IO.Path.GetExtension(file.filename)))
                        {
                            ImageSource ims = Utility.ImageSourceFromUri(uResize);
                            // When no image source can be built, continue skips the whole tile, so
                            // that attachment is not listed at all.
                            if (ims == null)
                                continue;

                            sl.Children.Add(new Image
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 100,
                                WidthRequest = 100,
                                Source = ims
                            });
                        }
                        else
                        {
                            sl.Children.Add(new Image
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 30, 0, 0),
                                Source = ImageSource.FromFile("img_download.png")
                            });
                        }

                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped += (s, e) =>
                        {
                            // Saved attachments open in the read-only preview, not the editor used
                            // for local files.
                            PreviewSavedFile(file);
                        };
                        sl.GestureRecognizers.Add(tapGestureRecognizer);

                        FlFiles.Children.Add(sl);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void EditNewFile(Database.Class.Attachment file)
        {
            try
            {
                // Opens PageAttachment as a modal with the flag false, where PreviewSavedFile
                // passes true. The callback treats null or Cancel as no change. Save copies the
                // name and description onto the matching entry, and Delete removes the entry.
                Navigation.PushModalAsync(new NavigationPage(new PageAttachment(file, false, new Action<PageAttachment.Result>((PageAttachment.Result result) =>
                {
                    if (result == null || result.Type == PageAttachment.Result.ResultType.Cancel)
                        return;

                    if (result.Type == PageAttachment.Result.ResultType.Save)
                    {
                        // Entries are matched by Guid, and every entry with that Guid receives the
                        // name and description from the edited object.
                        foreach (Database.Class.Attachment f in lFiles)
                        {
                            if (f.Guid == file.Guid)
                            {
                                f.name = file.name;
                                f.desc = file.desc;
                            }
                        }

                        FillFiles();
                    }
                    else if (result.Type == PageAttachment.Result.ResultType.Delete)
                    {
                        // Rebuilds the list without the deleted Guid. The ?? fallback keeps lFiles
                        // non-null.
                        lFiles = lFiles.FindAll(f => f.Guid != file.Guid) ?? new List<Database.Class.Attachment>();
                        FillFiles();
                    }
                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void PreviewSavedFile(Api.Class.Attachment file)
        {
            try
            {
                // Wraps the server attachment in a local attachment with created set, filename
                // filled and no filesource. The empty callback means nothing on this page changes
                // when the preview closes.
                Navigation.PushModalAsync(new NavigationPage(new PageAttachment(new Database.Class.Attachment()
                {
                    created = true,
                    filename = file.filename,
                    name = file.name,
                    desc = file.desc,
                }, true, new Action<PageAttachment.Result>((PageAttachment.Result result) =>
                {

                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void BtnFileAddCamera_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The media plugin is initialized before its capability flags are read.
                await CrossMedia.Current.Initialize();                
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Default photo name: "titan-" plus a day-month-year-hour-minute-second
                    // timestamp and ".jpg".
                    string sFileNameDefault = "titan-" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".jpg";

                    MediaFile iMedia = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = Titan.Storage.Settings.Instance.GenerallySaveTakenPhotoToDevice,
                        Name = sFileNameDefault
                    });
                    // A null result means the user cancelled the camera.
                    if (iMedia == null) return;

                    // A photo whose path is already in lFiles is ignored. A new one is added,
                    // drawn, and opened at once so it can be named and described.
                    if (lFiles.Find(file => file.filesource == iMedia.Path) == null)
                    {
                        Database.Class.Attachment add = new Database.Class.Attachment()
                        {
                            filesource = iMedia.Path
                        };
                        lFiles.Add(add);
                        FillFiles();
                        EditNewFile(add);
                    }
                }
                else
                {
                    await DisplayAlert("Kamera", "Kamera nie je dostupná! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void BtnFileAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    // A setting chooses between a type-selection page followed by the platform
                    // multi-file picker, and the plugin's single-photo picker.
                    if (Storage.Settings.Instance.GenerallyAllMediaWithMultiSelect)
                    {
                        await Navigation.PushModalAsync(new NavigationPage(new PageAttachmentType((MediaPickFilesType type) =>
                        {
                            Xamarin.Forms.DependencyService.Get<IDependencyCrossPlatform>().MediaPickFiles(type, new Action<List<string>>((List<string> selectedFiles) =>
                            {
                                // A null or empty selection leaves the list unchanged.
                                if (selectedFiles == null || selectedFiles.Count == 0)
                                    return;

                                foreach (string selectedFile in selectedFiles)
                                {
                                    // Paths already in lFiles are skipped, so picking the same
                                    // file twice adds it once.
                                    if (lFiles.Find(file => file.filesource == selectedFile) == null)
                                    {
                                        Database.Class.Attachment add = new Database.Class.Attachment()
                                        {
                                            filesource = selectedFile
                                        };
                                        lFiles.Add(add);

                                        // The editor opens only when exactly one file was picked.
                                        // With several files, each is added without a name and its
                                        // label falls back to the file name.
                                        if (selectedFiles.Count == 1)
                                            EditNewFile(add);
                                    }
                                }

                                // The strip is redrawn once, after all picked files are added.
                                FillFiles();
                            }));
                        })));
                    }
                    else
                    {
                        MediaFile iMedia = await CrossMedia.Current.PickPhotoAsync();
                        // A null result means the user cancelled the picker.
                        if (iMedia == null) return;

                        if (lFiles.Find(file => file.filesource == iMedia.Path) == null)
                        {
                            Database.Class.Attachment add = new Database.Class.Attachment()
                            {
                                filesource = iMedia.Path
                            };
                            lFiles.Add(add);
                            FillFiles();
                            EditNewFile(add);
                        }
                    }                        
                }
                else
                {
                    await DisplayAlert("Vybrať súbor", "Výber súboru nie je možný! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private async void BtnCompanyAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the partner form with an empty partner. The callback applies the result
                // only if it has a positive id.
                await Navigation.PushModalAsync(new NavigationPage(new Titan.Views.PagePartner(new Api.Class.Partner(), new Action<Api.Class.Partner>((Api.Class.Partner iNewPartner) =>
                {
                    if(iNewPartner != null && iNewPartner.id > 0)
                    {
                        // Only the id and a display name are kept. A non-company partner shows
                        // "firstname lastname", for example "A" and "B" become "A B".
                        iJob.partner = new Api.Class.Partner() {id = iNewPartner.id, company = iNewPartner.type == Api.Class.Partner.PartnerType.Company ? iNewPartner.company : iNewPartner.firstname + " " + iNewPartner.lastname};
                        TxCompanyName.Text = iJob.partner.company;
                    }
                }))));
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
                // Decoded camera text and format go into Barcode.NewCode with source tags, so
                // camera scans take the same path through Barcode_OnChanged as other scanned
                // codes.
                Navigation.PushModalAsync(new ZXingBarcodePage((Result result) =>
                {                    
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnParentJobFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The finder returns only an id, so the full parent job is fetched here to get its
                // number, name and partner.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Job, new Action<PageFinder.Result>((PageFinder.Result result) =>
                {
                    try
                    {
                        if (result.id > 0)
                        {
                            Api.Class.Job iParentJob = new Api.ServiceClient.Job().GetByID(result.id);
                            if (iParentJob.id > 0)
                            {
                                // Display text is the job number, or the demand number when the
                                // job number is empty, then " - " and the name.
                                TxParentJobName.Text = (!string.IsNullOrEmpty(iParentJob.number_job) ? iParentJob.number_job : iParentJob.number_demand) + " - " + iParentJob.name;
                                iJob.id_parent = iParentJob.id;
                                // The parent's partner becomes this job's partner. A parent
                                // without a partner gives id 0 and a null company.
                                iJob.partner = new Api.Class.Partner() { id = iParentJob.partner?.id ?? 0, company = iParentJob.partner?.company };
                                TxCompanyName.Text = iJob.partner.company;
                            }
                        }                        
                    }
                    catch (Api.Class.ServiceException wex)
                    {
                        Utility.ApiExceptionAlert(wex);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnCompanyFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Company, new Action<PageFinder.Result>((PageFinder.Result result) =>
                {
                    // Takes the finder's id and name directly, with no id check.
                    iJob.partner = new Api.Class.Partner() {id = result.id, company = result.name};
                    TxCompanyName.Text = result.name;
                }))));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        public void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Codes that another handler has already processed are ignored.
                if (e.result.processed)
                    return;

                // RFID and NFC reads are not handled on this page.
                if (e.result.type == "RFID" || e.result.type == "NFC")
                    return;

                // Scans are acted on only while this page is the one shown.
                if (MainPage.Instance.IsPageVisible(this))
                {
                    try
                    {
                        // If a finder page is open as a modal, it is closed so the scan replaces
                        // the manual search. Any failure while checking or closing it is ignored.
                        if (Utility.GetActiveModalPage() is NavigationPage && ((NavigationPage) Utility.GetActiveModalPage()).CurrentPage is PageFinder)
                        {
                            Navigation.PopModalAsync();
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    // The code is marked processed before routing, so while this page is visible
                    // it consumes scans even when neither prefix matches.
                    e.result.processed = true;

                    // Codes starting with "444_" set the parent job, and codes starting with
                    // "333_" set the partner.
                    if (e.result.code.StartsWith("444_"))
                    {
                        Barcode_Job(e);
                    }
                    else if (e.result.code.StartsWith("333_"))
                    {
                        Barcode_Partner(e);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void Barcode_Job(Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Starts from an empty job with id 0, so a failed lookup reaches the apply step
                // below with nothing to apply.
                Api.Class.Job iParentJob = new Api.Class.Job();
                try
                {
                    if (e.result.code.StartsWith("444_"))
                    {
                        // Strips the prefix and converts the rest, so "444_25" looks up job 25.
                        iParentJob = new Api.ServiceClient.Job().GetByID(e.result.code.Replace("444_", "").ToInt());
                    }
                }
                catch (Api.Class.ServiceException wex)
                {
                    // A not-found response alerts and stops. Other service errors alert and fall
                    // through with the empty job, which changes nothing.
                    if (wex.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Zákazka s kódom: " + e.result.code + " nebola nájdená.", "Ok");
                        return;
                    }
                    else
                        Utility.ApiExceptionAlert(wex);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Applies the parent exactly as BtnParentJobFind_Clicked does: display text,
                    // parent id and the copied partner.
                    if (iParentJob.id > 0)
                    {
                        TxParentJobName.Text = (!string.IsNullOrEmpty(iParentJob.number_job) ? iParentJob.number_job : iParentJob.number_demand) + " - " + iParentJob.name;
                        iJob.id_parent = iParentJob.id;
                        iJob.partner = new Api.Class.Partner() { id = iParentJob.partner?.id ?? 0, company = iParentJob.partner?.company };
                        TxCompanyName.Text = iJob.partner.company;
                    }
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private bool Barcode_Partner(Barcode.BarcodeEventArgs e)
        {
            // Set to true once a lookup is attempted or a partner is applied.
            bool bOk = false;

            try
            {
                Api.Class.Partner iPartner = new Api.Class.Partner();

                try
                {
                    // A code that appears in LocalData.RFIDCustomerList is looked up by RFID.
                    if (LocalData.RFIDCustomerList.Contains(e.result.code))
                    {
                        iPartner = new Api.ServiceClient.Partner().GetByRFID(e.result.code);
                        bOk = true;
                    }
                }
                catch (Api.Class.ServiceException wex)
                {
                    if (wex.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Partner s kódom: " + e.result.code + " nebol nájdený.", "Ok");
                        return bOk;
                    }
                    else
                        Utility.ApiExceptionAlert(wex);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Codes with the "333_" prefix are then looked up by numeric id, for example
                    // "333_8" looks up partner 8. If both lookups run, this result replaces the
                    // RFID one.
                    if (e.result.code.StartsWith("333_"))
                    {
                        bOk = true;
                        iPartner = new Api.ServiceClient.Partner().GetByID(e.result.code.Replace("333_", "").ToInt());
                    }
                }
                catch (Api.Class.ServiceException wex)
                {
                    if (wex.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Partner s kódom: " + e.result.code + " nebol nájdený.", "Ok");
                        return bOk;
                    }
                    else
                        Utility.ApiExceptionAlert(wex);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Only a partner with a positive id is applied to the job and shown.
                    if (iPartner.id > 0)
                    {
                        bOk = true;
                        iJob.partner = new Api.Class.Partner() { id = iPartner.id, company = iPartner.company };
                        TxCompanyName.Text = iPartner.company;
                    }
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }

            return bOk;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Null control texts become empty strings before validation.
                iJob.name = TxName.Text ?? string.Empty;
                iJob.description = TxDescription.Text ?? string.Empty;
                // .Date drops the time part, keeping only the chosen day.
                iJob.date_production = TxDateProduction.Date.Date;

                // A name is required. An empty name alerts and focuses the field without calling
                // the server.
                if (string.IsNullOrEmpty(iJob.name))
                {
                    DisplayAlert("Chyba", "Musíte vyplniť názov!", "Ok");
                    TxName.Focus();
                    return;
                }
                
                try
                {
                    // An unsuccessful state throws into the generic error handler below. On
                    // success, the result string is parsed as the new job id.
                    Api.Class.State iState = new Api.ServiceClient.Job().Create(iJob);
                    if (!iState.success)
                        throw new Exception();

                    iJob.id = iState.result.ToInt();

                    // Files are uploaded only when the returned id is positive, because each
                    // attachment is linked to that id.
                    if (iJob.id > 0)
                    {
                        // iFileOrder is sent as each attachment's order. It counts every entry the
                        // loop passes, including skipped ones.
                        int iFileOrder = 0;
                        foreach (Database.Class.Attachment file in lFiles)
                        {
                            try
                            {
                                // Entries whose file no longer exists are skipped without an
                                // alert.
                                if (System.IO.File.Exists(file.filesource) == true)
                                {                                   
                                    byte[] bytes = null;
                                    try
                                    {
                                        // The photo is resized to the configured size by the
                                        // platform service. If resizing throws, the raw file bytes
                                        // are sent instead.
                                        bytes = Xamarin.Forms.DependencyService.Get<IDependencyCrossPlatform>().ResizeImage(file.filesource, Storage.Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utility.WriteError(ex.ToString());
                                        bytes = System.IO.File.ReadAllBytes(file.filesource);
                                    }

                                    // Empty or null byte arrays are not uploaded.
                                    if (bytes != null && bytes.Length != 0)
                                    {
                                        Api.Class.State iStateFile = new Api.ServiceClient.Attachment().Create(new Api.Class.Attachment
                                        {
                                            id = 0,
                                            id_parent = iJob.id,
                                            type_parent = (int)Api.Class.Attachment.TypeParent.Job,
                                            type_attachment = (int)Api.Class.Attachment.TypeAttachment.None,
                                            name = file.name,
                                            desc = file.desc,
                                            order = iFileOrder,
                                            filename = string.Empty,
                                            filename_original = (new System.IO.FileInfo(file.filesource)).Name,
                                            filebytes = bytes
                                        });
                                        // A failed upload throws into the catch below, carrying
                                        // the server's result text.
                                        if (!iStateFile.success) throw new Exception(iStateFile.result);
                                    }
                                }                                
                            }
                            catch(Exception err)
                            {
                                Utility.WriteError(err.ToString());
                                // Removes the first iFileOrder entries, the ones the loop already
                                // passed, so lFiles keeps the failed file and those after it. The
                                // page then redraws, alerts and stays open.
                                lFiles.RemoveRange(0, iFileOrder);
                                FillFiles();
                                DisplayAlert("Chyba", "Súbor: " + (new System.IO.FileInfo(file.filesource)).Name + " nebolo možné odoslať! Pracovný výkon bol spustený.", "Ok");
                                return;
                            }

                            iFileOrder++;
                        }
                    }

                    // Marks job data as changed, for code elsewhere that reads this flag.
                    LocalData.Changes.Job = true;

                    ThreadHelper.RunOnMainThread(() =>
                    {
                        // A null sender makes BtnCancel_Clicked skip its confirmation and reset
                        // the form straight away.
                        BtnCancel_Clicked(null, null);
                    });
                    // The success alert is shown through MainPage.Instance, not through this page.
                    MainPage.Instance.DisplayAlert("Hotovo", "Doklad bol úspešne uložený!", "Ok");
                }
                catch (Api.Class.ServiceException wex)
                {
                    Utility.ApiExceptionAlert(wex);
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
        
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null sender marks a call from code, such as after a save, so only user clicks
                // ask for confirmation.
                if (sender != null)
                {
                    if (!await DisplayAlert("Zrusiť", "Naozaj chcete zrušiť doklad bez uloženia?", "Áno, zrušiť", "Nie"))
                        return;
                }
                
                // Resets before navigating away, so the next visit starts with an empty new job.
                Reset();
                // Navigation to the job list is queued onto the main thread.
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.JobList);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
