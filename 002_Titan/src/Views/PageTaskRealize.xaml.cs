/*
 * Records the completion of a task. The page shows the task's date and name, lets the user gather
 * local files from the camera or a picker, and on save reports the task as realized and then
 * uploads each file against the record the server returns. Add handlers append to lFiles, redraw
 * the tiles through FillFiles and open PageAttachment through EditNewFile. Saving disables the
 * page and runs BtnSave_ClickedAsync off the main thread; every outcome except success ends in
 * BtnSave_ClickedFinish. If an upload fails, the files already handled are dropped and the realize
 * result is kept in iRealizeState, so the next save skips the Realize call and sends only the
 * remaining files.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Titan.Services;
using Titan.Dependency;
using Plugin.Media;
using Plugin.Media.Abstractions;
using AttachmentService = Api.ServiceClient.Attachment;
using AttachmentDto = Api.Class.Attachment;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTaskRealize : ContentPage
    {
        /// <summary>
        /// True from the moment save starts until BtnSave_ClickedFinish runs. OnBackButtonPressed
        /// returns it, so a back press counts as handled while a save is running.
        /// </summary>
        private bool InProgress = false;

        /// <summary>
        /// Replaced by the constructor argument. Its id goes to Realize, and its date and name fill
        /// the labels.
        /// </summary>
        private Api.Class.Task iTask = new Api.Class.Task();

        /// <summary>
        /// Files waiting to be uploaded, in upload order. Add handlers skip a path that is already
        /// present, and EditNewFile matches entries by Guid.
        /// </summary>
        private List<Database.Class.Attachment> lFiles = new List<Database.Class.Attachment>();

        /// <summary>
        /// Server constants. Only id 170 is requested, and its text decides whether at least one
        /// attachment is required.
        /// </summary>
        private List<Api.Class.Constant> lConstant = new List<Api.Class.Constant>();

        /// <summary>
        /// Stays null until a save realizes the task and then fails on an attachment. After that it
        /// holds the realize result, so a retry reuses the same parent id instead of realizing
        /// again.
        /// </summary>
        private Api.Class.State iRealizeState = null;

        /// <summary>
        /// FillConstants makes a blocking server call while the page is being built. If that call
        /// throws, lConstant keeps its empty list and the attachment requirement reads as false.
        /// </summary>
        public PageTaskRealize(Api.Class.Task iTask)
        {
            try
            {
                InitializeComponent();

                this.iTask = iTask;

                FillConstants();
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

                // Runs on every appearance, including a return from the PageAttachment modal, so
                // the labels are refreshed each time.
                FillForm();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }

            // The base result is ignored. The platform sees only this value: true while saving,
            // false otherwise.
            return InProgress;
        }

        private void FillForm()
        {
            try
            {
                // Formats the date as a two-digit day, a two-digit month and a four-digit year,
                // separated by dots.
                LblDate.Text = iTask.date.ToString("dd.MM.yyyy");
                LblName.Text = iTask.name;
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
                // Rebuilds the whole tile strip from lFiles on each call, so adding, editing or
                // deleting a file only needs another call.
                FlFiles.Children.Clear();

                if (lFiles.Count > 0)
                {
                    foreach (Database.Class.Attachment file in lFiles)
                    {
                        StackLayout slDocFile = new StackLayout()
                        {
                            WidthRequest = 130,
                            Margin = new Thickness(0, 0, 0, 10),
                        };

                        // Uses the attachment name when one is set; otherwise it shows the last
                        // segment of the local path.
                        slDocFile.Children.Add(
                            new Label()
                            {
                                Text = !string.IsNullOrEmpty(file.name) ? file.name : Path.GetFileName(file.filesource),
                                FontSize = 11,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.Start,
                                LineBreakMode = LineBreakMode.TailTruncation
                            }
                        );

                        // Path.GetExtension keeps the leading dot and the original case, so
                        // photo.JPG is looked up as ".JPG". A match shows a 100 by 100 thumbnail
                        // of the file itself.
                        if (Config.PreviewExtensions.Contains(Path.GetExtension(file.filesource)))
                        {
                            slDocFile.Children.Add(
                                new Image()
                                {
                                    VerticalOptions = LayoutOptions.StartAndExpand,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HeightRequest = 100,
                                    WidthRequest = 100,
                                    Source = ImageSource.FromFile(file.filesource)
                                }
                            );
                        }
                        else
                        {
                            // Any other type gets a generic icon, pushed down 30 units instead of
                            // being given a fixed size.
                            slDocFile.Children.Add(
                                new Image()
                                {
                                    VerticalOptions = LayoutOptions.StartAndExpand,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(0, 30, 0, 0),
                                    Source = ImageSource.FromFile("img_download.png")
                                }
                            );
                        }

                        TapGestureRecognizer tgDocFile = new TapGestureRecognizer();
                        // The foreach variable is fresh on each iteration, so each tile's handler
                        // opens its own attachment.
                        tgDocFile.Tapped += (object sender, EventArgs e) =>
                        {
                            EditNewFile(file);
                        };

                        slDocFile.GestureRecognizers.Add(tgDocFile);

                        FlFiles.Children.Add(slDocFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void FillConstants()
        {
            try
            {
                // Asks only for constant 170, synchronously. Server errors get an alert, and any
                // other failure gets a generic alert.
                lConstant = new Api.ServiceClient.Constant().GetList(new int[] { 170 });
            }
            catch (Api.Class.ServiceException exs)
            {
                Utility.ApiExceptionAlert(exs);
            }
            catch (Exception)
            {
                _ = DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
            }
        }

        /// <summary>
        /// Opens PageAttachment modally for one file. The callback then applies the result to
        /// lFiles and redraws the tiles.
        /// </summary>
        private void EditNewFile(Database.Class.Attachment file)
        {
            try
            {
                _ = Navigation.PushModalAsync(new NavigationPage(new PageAttachment(file, false, (result) =>
                {
                    // A null result or a cancel leaves the list and the tiles as they were.
                    if (result == null || result.Type == PageAttachment.Result.ResultType.Cancel)
                    {
                        return;
                    }

                    if (result.Type == PageAttachment.Result.ResultType.Save)
                    {
                        // Copies name and description from the passed object to every list entry
                        // with the same Guid.
                        foreach (Database.Class.Attachment item in lFiles)
                        {
                            if (item.Guid == file.Guid)
                            {
                                item.name = file.name;
                                item.desc = file.desc;
                            }
                        }

                        FillFiles();

                        return;
                    }

                    if (result.Type == PageAttachment.Result.ResultType.Delete)
                    {
                        // FindAll builds a new list without the deleted Guid, and that list
                        // replaces the field.
                        lFiles = lFiles.FindAll(f => f.Guid != file.Guid) ?? new List<Database.Class.Attachment>();

                        FillFiles();

                        return;
                    }
                })));
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Stores the original caption in CommandParameter so BtnSave_ClickedFinish can restore it.
        /// It then disables and dims the page and moves the save to the thread pool, so the
        /// blocking service calls run off the UI thread.
        /// </summary>
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                InProgress = true;
                BtnSave.CommandParameter = BtnSave.Text;
                BtnSave.Text = "Čakajte prosím...";
                IsEnabled = false;
                Opacity = 0.5;

                _ = Task.Run(async () => { await BtnSave_ClickedAsync(); });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the main thread. The callback, such as an alert or a redraw, runs before the
        /// caption is restored and the page is enabled again.
        /// </summary>
        private void BtnSave_ClickedFinish(Action? callback)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                InProgress = false;

                callback?.Invoke();

                BtnSave.Text = BtnSave.CommandParameter.ToString();
                IsEnabled = true;
                Opacity = 1;
            });
        }

        private async Task BtnSave_ClickedAsync()
        {
            try
            {
                // The save stops early only when all three hold: constant 170 parses as true, no
                // files are queued, and no earlier partial save exists. A missing constant becomes
                // an empty string before parsing.
                if ((lConstant?.Find(constant => constant.id == 170)?.text ?? string.Empty).ToBoolean() && lFiles.Count == 0 && iRealizeState == null)
                {
                    BtnSave_ClickedFinish(() =>
                    {
                        _ = DisplayAlert("Chyba", "Musíte pridať prílohy!", "Ok");
                    });
                    return;
                }

                try
                {
                    // A retry reuses the stored state. Otherwise Realize is called with the task
                    // id and the note text.
                    Api.Class.State realizeState = iRealizeState ?? new Api.ServiceClient.Task().Realize(iTask.id, TxNote.Text, null);

                    // The result must parse to a positive integer. That number is the parent id
                    // used for every attachment upload.
                    if (realizeState.success && realizeState.result.ToInt() > 0)
                    {
                        Services.LocalData.Changes.WorkPerformance = true;
                        // Counts files handled so far, including ones skipped because they are
                        // missing from disk or empty. It is sent as each attachment's order.
                        int order = 0;

                        foreach (Database.Class.Attachment file in lFiles)
                        {
                            try
                            {
                                // A file that no longer exists is skipped without an error, but it
                                // still advances order.
                                if (File.Exists(file.filesource))
                                {
                                    byte[]? bytesFile = null;

                                    try
                                    {
                                        // Resizes to the size in settings. If resizing throws, the
                                        // error is logged and the raw file bytes are sent instead.
                                        bytesFile = DependencyService.Get<IDependencyCrossPlatform>().ResizeImage(file.filesource, Storage.Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
                                    }
                                    catch (Exception exx)
                                    {
                                        Utility.WriteError(exx.ToString());

                                        bytesFile = File.ReadAllBytes(file.filesource);
                                    }

                                    if (bytesFile != null && bytesFile.Length > 0)
                                    {
                                        Api.Class.State attachmentState = new AttachmentService().Create(new AttachmentDto()
                                        {
                                            id = 0,
                                            id_parent = realizeState.result.ToInt(),
                                            type_parent = (int)AttachmentDto.TypeParent.WorkPerformance,
                                            type_attachment = (int)AttachmentDto.TypeAttachment.None,
                                            name = file.name,
                                            desc = file.desc,
                                            order = order,
                                            filename = string.Empty,
                                            filename_original = Path.GetFileName(file.filesource),
                                            filebytes = bytesFile
                                        });
                                        // A rejected upload is turned into an exception so the
                                        // catch below handles it like any other upload failure.
                                        if (!attachmentState.success) throw new Exception(attachmentState.result);
                                    }
                                }

                                order += 1;
                            }
                            catch (Exception exx)
                            {
                                Utility.WriteError(exx.ToString());
                                // Removes the files already handled, which are the ones before the
                                // failed file. For example, if the third file fails, order is 2,
                                // so the first two are removed and the failed file and the rest
                                // stay queued for a retry.
                                lFiles.RemoveRange(0, order);
                                iRealizeState = realizeState;

                                BtnSave_ClickedFinish(() =>
                                {
                                    FillFiles();
                                    _ = DisplayAlert("Chyba", "Súbor: " + Path.GetFileName(file.filesource) + " nebolo možné odoslať!", "Ok");
                                });

                                return;
                            }
                        }

                        // On success the task list is refreshed and this modal closes. The page is
                        // not re-enabled, since it is leaving.
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            PageTaskList.Instance?.FillItems(true);
                        });

                        ThreadHelper.RunOnMainThread(async () => await Navigation.PopModalAsync());
                        return;
                    }

                    // A failed Realize or a non-positive id ends in the generic unknown-error
                    // alert below.
                    throw new Exception();
                }
                catch (Api.Class.ServiceException ex)
                {
                    // Service errors show the server's alert, then the button and page are
                    // restored without a further message.
                    Utility.ApiExceptionAlert(ex);

                    BtnSave_ClickedFinish(null);
                }
                catch (Exception)
                {
                    BtnSave_ClickedFinish(() =>
                    {
                        _ = DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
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
                _ = Navigation.PopModalAsync();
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
                // Initialize must finish before the availability flags can be read.
                _ = await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Kamera", "Kamera nie je dostupná! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                    return;
                }

                // The name is built from local time to the second, in the form
                // titan-day-month-year-hour-minute-second.jpg.
                string nameFile = "titan-" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".jpg";

                MediaFile? mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    SaveToAlbum = Storage.Settings.Instance.GenerallySaveTakenPhotoToDevice,
                    Name = nameFile
                });

                // TakePhotoAsync gives null when no photo was taken, and nothing is added.
                if (mediaFile == null)
                {
                    return;
                }

                // Only a path not already queued is added. A new photo opens its editor straight
                // away so it can be named.
                if (lFiles.Find(file => file.filesource == mediaFile.Path) == null)
                {
                    Database.Class.Attachment tfile = new Database.Class.Attachment()
                    {
                        filesource = mediaFile.Path
                    };

                    lFiles.Add(tfile);

                    FillFiles();
                    EditNewFile(tfile);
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
                _ = await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Vybrať súbor", "Výber súboru nie je možný! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                    return;
                }

                // When this setting is on, the user picks an attachment type first, then the
                // platform picker returns any number of paths through a callback.
                if (Storage.Settings.Instance.GenerallyAllMediaWithMultiSelect)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new PageAttachmentType(type =>
                    {
                        DependencyService.Get<IDependencyCrossPlatform>().MediaPickFiles(type, selectedFiles =>
                        {
                            if (selectedFiles == null || selectedFiles.Count == 0)
                            {
                                return;
                            }

                            foreach (string selectedFile in selectedFiles)
                            {
                                // Paths already queued are skipped; each new path becomes a new
                                // attachment.
                                if (lFiles.Find(file => file.filesource == selectedFile) == null)
                                {
                                    Database.Class.Attachment tfile = new Database.Class.Attachment()
                                    {
                                        filesource = selectedFile
                                    };

                                    lFiles.Add(tfile);

                                    // Counts every selected path, including skipped duplicates.
                                    // The editor opens only when exactly one file was chosen and
                                    // it was new.
                                    if (selectedFiles.Count == 1)
                                    {
                                        EditNewFile(tfile);
                                    }
                                }
                            }

                            // Redraws once after the whole selection is processed rather than once
                            // per file.
                            FillFiles();
                        });
                    })));

                    return;
                }

                // Without multi-select, a single photo is picked from the gallery and handled the
                // same way as a camera photo.
                MediaFile? mediaFile = await CrossMedia.Current.PickPhotoAsync();

                if (mediaFile == null)
                {
                    return;
                }

                if (lFiles.Find(file => file.filesource == mediaFile.Path) == null)
                {
                    Database.Class.Attachment tfile = new Database.Class.Attachment()
                    {
                        filesource = mediaFile.Path
                    };

                    lFiles.Add(tfile);

                    FillFiles();
                    EditNewFile(tfile);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
