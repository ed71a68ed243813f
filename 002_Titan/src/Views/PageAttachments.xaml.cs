using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing;

using BarcodeZXing;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Titan.Models;
using Titan.Services;
using Titan.Dependency;
using Titan.Storage;

using System.Net;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAttachments : ContentPage
    {
        /// <summary>
        /// 0 means no parent is selected. The type holds an Api.Class.Attachment.TypeParent value.
        /// </summary>
        private int iParentID = 0;
        private int iParentType = 0;

        /// <summary>
        /// lFiles holds local files waiting to be sent. lFilesSaved holds those the server already
        /// has for the current parent.
        /// </summary>
        private List<Database.Class.Attachment> lFiles = new List<Database.Class.Attachment>();
        private List<Api.Class.Attachment> lFilesSaved = new List<Api.Class.Attachment>();

        public PageAttachments()
        {
            try
            {
                InitializeComponent();

                Barcode.Changed += Barcode_OnChanged;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void PopupStateShow(string sDesc)
        {
            try
            {
                // The description label is hidden when the text is null or empty.
                LblStateDesc.IsVisible = !string.IsNullOrEmpty(sDesc) ? true : false;
                LblStateDesc.Text = sDesc;

                AlState.IsVisible = true;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void PopupStateHide()
        {
            try
            {
                AlState.IsVisible = false;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillParent(int id, int type, string name)
        {
            try
            {
                TxJobName.Text = string.Empty;
                TxDeviceName.Text = string.Empty;

                iParentID = id;
                iParentType = type;

                // An id of 0 or less clears both name fields. Otherwise the type decides whether
                // the job or the device field shows the name.
                if (id > 0)
                {
                    if (type == (int)Api.Class.Attachment.TypeParent.Job)
                    {
                        TxJobName.Text = name;
                    }
                    else if (type == (int)Api.Class.Attachment.TypeParent.Device)
                    {
                        TxDeviceName.Text = name;
                    }
                }

                // The saved list is reloaded on every parent change, including the reset to 0,
                // which hides it.
                FillFilesSaved();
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
                // The modal is not awaited. All follow-up work happens in the result callback.
                Navigation.PushModalAsync(new NavigationPage(new PageAttachment(file, false, delegate (PageAttachment.Result result)
                {
                    // A null result or Cancel leaves the list unchanged.
                    if (result == null || result.Type == PageAttachment.Result.ResultType.Cancel)
                    {
                        return;
                    }

                    if (result.Type == PageAttachment.Result.ResultType.Save)
                    {
                        // Entries are matched by Guid. The edited object's name and description
                        // are copied onto every list entry with that Guid.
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
                        // FindAll never returns null. The fallback only keeps lFiles non-null.
                        lFiles = lFiles.FindAll(f => f.Guid != file.Guid) ?? new List<Database.Class.Attachment>();

                        FillFiles();
                    }
                })));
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
                // Opens the saved file read-only (second argument true). The result is ignored
                // because nothing can change.
                Navigation.PushModalAsync(new NavigationPage(new PageAttachment(new Database.Class.Attachment()
                {
                    created = true,
                    filename = file.filename,
                    name = file.name,
                    desc = file.desc,
                }, true, delegate (PageAttachment.Result result) { })));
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
                FlFiles.Children.Clear();

                if (lFiles.Count > 0)
                {
                    foreach (Database.Class.Attachment file in lFiles)
                    {
                        StackLayout slFile = new StackLayout()
                        {
                            WidthRequest = 130,
                            Margin = new Thickness(0, 0, 0, 10),
                        };

                        slFile.Children.Add(new Label()
                        {
                            Text = string.IsNullOrEmpty(file.name) ? Path.GetFileName(file.filesource) : file.name,
                            FontSize = 11,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Start,
                            LineBreakMode = LineBreakMode.TailTruncation,
                        });

                        string sFileExtension = System.IO.Path.GetExtension(file.filesource);
                        // Path.GetExtension keeps the leading dot and the letter case, so the
                        // extension must match an entry in PreviewExtensions exactly.
                        if (Config.PreviewExtensions.Contains(sFileExtension))
                        {
                            slFile.Children.Add(new Image()
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 100,
                                WidthRequest = 100,
                                Source = ImageSource.FromFile(file.filesource),
                            });
                        }
                        else
                        {
                            slFile.Children.Add(new Image()
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 30, 0, 0),
                                Source = ImageSource.FromFile("img_download.png"),
                            });
                        }

                        TapGestureRecognizer tgpr = new TapGestureRecognizer();
                        // foreach gives each iteration its own file variable, so every tile opens
                        // its own attachment.
                        tgpr.Tapped += (sender, e) =>
                        {
                            EditNewFile(file);
                        };
                        slFile.GestureRecognizers.Add(tgpr);

                        FlFiles.Children.Add(slFile);
                    }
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
                FlFilesSaved.Children.Clear();

                FlFilesSaved.IsVisible = false;
                LblFilesSaved.IsVisible = false;

                // With no parent selected the saved section stays hidden and no request is made.
                if (iParentID == 0)
                {
                    return;
                }

                
                // Reset before the request so a failed call shows no list rather than the previous
                // parent's attachments.
                lFilesSaved = new List<Api.Class.Attachment>();
                try
                {
                    if (iParentID > 0)
                    {
                        lFilesSaved = new Api.ServiceClient.Attachment().GetList(iParentID, iParentType);
                    }
                }
                catch (Api.Class.ServiceException serviceEx)
                {
                    Utility.ApiExceptionAlert(serviceEx);
                }
                catch (Exception ex)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                FlFilesSaved.IsVisible = lFilesSaved.Count > 0;
                LblFilesSaved.IsVisible = lFilesSaved.Count > 0;

                if (lFilesSaved.Count > 0)
                {
                    foreach (Api.Class.Attachment file in lFilesSaved)
                    {
                        Uri uriFile = new Uri(TitanFiles.GetFileURL(file.filename));
                        // The thumbnail is the same file URL with a resize query of
                        // Config.ImagePreviewSize.
                        Uri uriThumb = new Uri(TitanFiles.GetFileURL(file.filename) + "?resize=" + Config.ImagePreviewSize.ToString());

                        StackLayout slFile = new StackLayout()
                        {
                            WidthRequest = 130,
                            Margin = new Thickness(0, 0, 0, 10),
                        };

                        slFile.Children.Add(new Label()
                        {
                            Text = file.name,
                            FontSize = 11,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Start,
                            LineBreakMode = LineBreakMode.TailTruncation,
                        });

                        string sFileExtension = Path.GetExtension(file.filename);
                        if (Config.PreviewExtensions.Contains(sFileExtension))
                        {
                            ImageSource imageSource = Utility.ImageSourceFromUri(uriThumb);
                            // If the thumbnail cannot be loaded, the whole tile for that file is
                            // skipped, not just its image.
                            if (imageSource == null)
                            {
                                continue;
                            }

                            slFile.Children.Add(new Image()
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 100,
                                WidthRequest = 100,
                                Source = imageSource,
                            });
                        }
                        else
                        {
                            slFile.Children.Add(new Image()
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 30, 0, 0),
                                Source = ImageSource.FromFile("img_download.png"),
                            });
                        }

                        TapGestureRecognizer tgpr = new TapGestureRecognizer();
                        tgpr.Tapped += (sender, e) =>
                        {
                            PreviewSavedFile(file);
                        };
                        slFile.GestureRecognizers.Add(tgpr);

                        FlFilesSaved.Children.Add(slFile);
                    }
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
                // iParentID 0 means no job or device is selected yet, so there is nothing to
                // attach the files to.
                if (iParentID == 0)
                {
                    DisplayAlert("Chyba", "Najskôr musíte vybrať nadradený záznam (zákazka, zariadenie, ...)!", "Ok");
                    BtnJobFind.Focus();

                    return;
                }
                if (lFiles.Count == 0)
                {
                    DisplayAlert("Chyba", "Najskôr musíte vybrať nové prílohy!", "Ok");
                    BtnFileAdd.Focus();

                    return;
                }

                PopupStateShow("Odosielanie príloh");
                // The overlay is shown here on the UI thread. BtnSave_ClickedAsync hides it on
                // every path except a ServiceException caught around the whole loop.
                Task.Run(async () => { await BtnSave_ClickedAsync(); });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private async Task BtnSave_ClickedAsync()
        {
            try
            {
                int iFileOrder = 0;
                foreach (Database.Class.Attachment file in lFiles)
                {
                    try
                    {
                        if (File.Exists(file.filesource))
                        {
                            byte[] bytes = null;
                            try
                            {
                                // On a resize error the original bytes are sent instead. If
                                // ResizeImage returns null or an empty array, nothing is uploaded
                                // for this file but it still counts as processed.
                                bytes = DependencyService.Get<IDependencyCrossPlatform>().ResizeImage(file.filesource, Storage.Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
                            }
                            catch (Exception ex)
                            {
                                Utility.WriteError(ex.ToString());
                                bytes = File.ReadAllBytes(file.filesource);
                            }

                            if (bytes != null && bytes.Length > 0)
                            {
                                Api.Class.State state = new Api.ServiceClient.Attachment().Create(new Api.Class.Attachment()
                                {
                                    id = 0,
                                    id_parent = iParentID,
                                    type_parent = iParentType,
                                    type_attachment = (int)Api.Class.Attachment.TypeAttachment.None,
                                    name = file.name,
                                    desc = file.desc,
                                    order = iFileOrder,
                                    filename = string.Empty,
                                    filename_original = Path.GetFileName(file.filesource),
                                    filebytes = bytes,
                                });
                                // A failed state is thrown into the per-file catch so the user is
                                // told which file could not be sent.
                                if (!state.success) throw new Exception(state.result);
                            }
                        }

                        // Counts every processed entry, including ones skipped because the file is
                        // missing or produced no bytes. So order follows list position, and such
                        // entries are also removed on a later failure.
                        iFileOrder++;
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                        // Drops the files already sent (those before the failing one) so a retry
                        // sends only the rest. For example, with 5 files and the third failing,
                        // iFileOrder is 2: the first two are removed and the failing file becomes
                        // index 0.
                        lFiles.RemoveRange(0, iFileOrder);

                        ThreadHelper.RunOnMainThread(() => 
                        {
                            FillFiles();
                            PopupStateHide();
                            DisplayAlert("Chyba", "Súbor: " + Path.GetFileName(file.filesource) + " nebolo možné odoslať!", "Ok");
                        });
                        return;
                    }
                }

                ThreadHelper.RunOnMainThread(() => 
                {
                    PopupStateHide();
                    DisplayAlert("Hotovo", "Prílohy boli úspešne odoslané!", "Ok");

                    // A null sender skips the discard confirmation, then resets the page and
                    // navigates home.
                    BtnCancel_Clicked(null, null);

                    // Logout happens after the success alert and the reset, and only when the
                    // setting is on.
                    if (Storage.Settings.Instance.GenerallyLogoutAfterSaveAttachments)
                    {
                        MainPageLogin.Instance.Logout();
                    }
                });
            }
            catch (Api.Class.ServiceException serviceEx)
            {
                Utility.ApiExceptionAlert(serviceEx);
            }
            catch (Exception ex)
            {
                ThreadHelper.RunOnMainThread(() => 
                {
                    PopupStateHide();
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                });
            }
        }
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The prompt appears only for a real button press while unsent files exist. Calls
                // with a null sender reset the page at once.
                if (sender != null && lFiles.Count > 0)
                {
                    var answer = await DisplayAlert("Zrusiť", "Naozaj chcete zrušiť prílohy bez uloženia?", "Áno, zrušiť", "Nie");
                    if (!answer)
                    {
                        return;
                    }
                }

                FillParent(0, 0, string.Empty);
                lFiles = new List<Database.Class.Attachment>();
                lFilesSaved = new List<Api.Class.Attachment>();
                
                FlFiles.Children.Clear();
                FlFilesSaved.Children.Clear();

                FlFilesSaved.IsVisible = false;
                LblFilesSaved.IsVisible = false;

                ThreadHelper.RunOnMainThread(async () =>
                {
                    await MainPage.Instance.NavigateFromMenu(MainPageMenuItem.ItemType.Home);
                });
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
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Kamera", "Kamera nie je dostupná! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                    return;
                }

                // Names have one-second resolution, so two photos taken in the same second get the
                // same requested name.
                string sTime = DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss");

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = Settings.Instance.GenerallySaveTakenPhotoToDevice,
                    Name = "titan-" + sTime + ".jpg",
                });
                
                if (file != null)
                {
                    // A path already in the list is not added again, and no editor opens for it.
                    Database.Class.Attachment fileFind = lFiles.Find(attachment => attachment.filesource == file.Path);
                    if (fileFind == null)
                    {
                        Database.Class.Attachment newFile = new Database.Class.Attachment()
                        {
                            filesource = file.Path,
                        };

                        lFiles.Add(newFile);
                        FillFiles();

                        EditNewFile(newFile);
                    }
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

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Vybrať súbor", "Výber súboru nie je možný! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                    return;
                }


                if (Settings.Instance.GenerallyAllMediaWithMultiSelect)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new PageAttachmentType(delegate (MediaPickFilesType type)
                    {
                        DependencyService.Get<IDependencyCrossPlatform>().MediaPickFiles(type, delegate (List<string> selectedFiles)
                        {
                            if (selectedFiles == null || selectedFiles.Count == 0)
                            {
                                return;
                            }

                            foreach (string selectedFile in selectedFiles)
                            {
                                Database.Class.Attachment fileFind = lFiles.Find(attachment => attachment.filesource == selectedFile);
                                if (fileFind == null)
                                {
                                    Database.Class.Attachment newFile = new Database.Class.Attachment()
                                    {
                                        filesource = selectedFile,
                                    };

                                    lFiles.Add(newFile);

                                    // The editor opens only when exactly one file was picked.
                                    // Multi-selections are just added to the list.
                                    if (selectedFiles.Count == 1)
                                    {
                                        EditNewFile(newFile);
                                    }

                                }
                            }

                            // Refreshed once after the whole selection, not per file.
                            FillFiles();
                        });
                    })));
                }
                else
                {
                    MediaFile file = await CrossMedia.Current.PickPhotoAsync();

                    if (file != null)
                    {
                        Database.Class.Attachment fileFind = lFiles.Find(attachment => attachment.filesource == file.Path);
                        if (fileFind == null)
                        {
                            Database.Class.Attachment newFile = new Database.Class.Attachment()
                            {
                                filesource = file.Path,
                            };

                            lFiles.Add(newFile);
                            FillFiles();

                            EditNewFile(newFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnJobFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Job, delegate (PageFinder.Result result)
                {
                    try
                    {
                        // An id of 0 or less means nothing was chosen in the finder.
                        if (result.id > 0)
                        {
                            Api.Class.Job job = new Api.ServiceClient.Job().GetByID(result.id);
                            if (job.id > 0)
                            {
                                // The label uses the job number and falls back to the demand
                                // number when the job number is empty. For example, "J-12 - Roof".
                                FillParent(job.id, (int)Api.Class.Attachment.TypeParent.Job, (string.IsNullOrEmpty(job.number_job) ? job.number_demand : job.number_job) + " - " + job.name);
                            }
                        }
                    }
                    catch (Api.Class.ServiceException serviceEx)
                    {
                        Utility.ApiExceptionAlert(serviceEx);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                })));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
        private void BtnDeviceFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Device, delegate (PageFinder.Result result)
                {
                    try
                    {
                        if (result.id > 0)
                        {
                            FillParent(result.id, (int)Api.Class.Attachment.TypeParent.Device, result.name);
                        }
                    }
                    catch { }
                })));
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
                Navigation.PushModalAsync(new ZXingBarcodePage(delegate (ZXing.Result result)
                {
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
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
                // A scan can reach several listeners. The processed flag keeps it from being
                // handled twice.
                if (e.result.processed)
                {
                    return;
                }

                // RFID and NFC reads are ignored on this page.
                if (e.result.type == "RFID" || e.result.type == "NFC")
                {
                    return;
                }

                if (MainPage.Instance.IsPageVisible(this))
                {
                    // Any code arriving while this page is visible is marked processed, even when
                    // it lacks the 444_ prefix and is ignored.
                    e.result.processed = true;

                    if (e.result.code.StartsWith("444_"))
                        Barcode_Job(e);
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
                Api.Class.Job job = new Api.Class.Job();
                
                try
                {
                    if (e.result.code.StartsWith("444_"))
                    {
                        // The 444_ prefix is removed and the rest is parsed as the job id. For
                        // example, "444_123" looks up job 123.
                        job = new Api.ServiceClient.Job().GetByID(Extension.ToInt(e.result.code.Replace("444_", "")));
                    }
                }
                catch (Api.Class.ServiceException serviceEx)
                {
                    // Only NotFound gets a message naming the scanned code. Other service errors
                    // use the shared alert.
                    if (serviceEx.Status == HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Zákazka s kódom: " + e.result.code + " nebola nájdená.", "Ok");
                        return;
                    }

                    Utility.ApiExceptionAlert(serviceEx);
                }
                catch (Exception ex)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // When the lookup failed, job is still the instance created above. It is used
                    // only if its id is positive.
                    if (job.id > 0)
                    {
                        FillParent(job.id, (int)Api.Class.Attachment.TypeParent.Job, (string.IsNullOrEmpty(job.number_job) ? job.number_demand : job.number_job) + " - " + job.name);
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
    }
}
