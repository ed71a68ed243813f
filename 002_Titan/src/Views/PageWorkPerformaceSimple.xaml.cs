/*
 * Drives one work-performance form for the logged-in user. The form starts, edits and stops a
 * single record, using the Api service client when online and the local Database when offline. On
 * appearing, FillStarted looks for a running record, loads it with its attachments, and hands off
 * to FillForm, FillFiles and FillItems, which render the form, the attachment tiles and the other
 * records for the same job. Job, device and place of delivery come from finder pages or from
 * scanned codes that Barcode_OnChanged routes by prefix, and TLGP codes can start or stop a record
 * by themselves. Saving runs BtnSave_ClickedAsync on a background task while the page is disabled,
 * and its UI changes go back through BtnSave_ClickedFinish on the main thread. iWorkPerformance,
 * lFiles, lFilesSaved and bPlaceOfDeliveryEditable form the shared state, and BtnCancel_Clicked
 * resets all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Attachment = Api.Class.Attachment;
using Job = Api.Class.Job;
using Product = Api.Class.Product;
using ServiceException = Api.Class.ServiceException;
using State = Api.Class.State;
using WorkPerformance = Api.Class.WorkPerformance;
using BarcodeZXing;
using Titan.Dependency;
using Titan.Services;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Titan.Views
{
    /// <summary>
    /// Page representing work performance.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWorkPerformaceSimple : ContentPage
    {
        /// <summary>
        /// Whether we are loading any content.
        /// </summary>
        private bool InProgress = false;

        /// <summary>
        /// Work performance instance.
        /// </summary>
        private WorkPerformance iWorkPerformance = new WorkPerformance();

        /// <summary>
        /// Whether place of delivery fild can be edited.
        /// </summary>
        private bool bPlaceOfDeliveryEditable = true;

        /// <summary>
        /// A list of temporary added files from device.
        /// </summary>
        private List<string> lFiles = new List<string>();

        /// <summary>
        /// A list of saved files from API.
        /// </summary>
        private List<Attachment> lFilesSaved = new List<Attachment>();

        /// <summary>
        /// Initializes new instance of <see cref="PageWorkPerformaceSimple"/>.
        /// </summary>
        public PageWorkPerformaceSimple()
        {
            try
            {
                InitializeComponent();

                // Clearing SelectedItem right after every selection keeps rows from staying
                // highlighted, so the list acts as a read-only display of records.
                LvWorkPerformanceList.ItemSelected += (sender, e) =>
                {
                    LvWorkPerformanceList.SelectedItem = null;
                };

                // The subscription lasts for the life of this page instance, so events also arrive
                // while the page is hidden; Barcode_OnChanged checks page visibility itself before
                // acting on a code.
                Barcode.Changed += Barcode_OnChanged;
            }
            catch (Exception ex)
            {
                // Any failure here, including in InitializeComponent, is only logged, so the page
                // is still created even if some handlers were not wired.
                Utility.WriteError(ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Runs on every appearance, but FillStarted does nothing once iWorkPerformance has
                // a nonzero id, so coming back to the page keeps the form as it was left.
                FillStarted();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Only the base behaviour runs; the barcode subscription made in the constructor
                // stays in place while the page is hidden.
                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Finds started work performance after page has load.
        /// </summary>
        private void FillStarted()
        {
            try
            {
                // Resuming only happens for an empty form; id 0 is the state after construction
                // and after BtnCancel_Clicked.
                if(iWorkPerformance.id == 0)
                {
                    /// Try to load data.
                    try
                    {
                        // Stays 0 when nothing running is found, in which case loading,
                        // attachments and rendering below are all skipped and the form stays
                        // empty.
                        int iWorkPerformanceID = 0;

                        try
                        {
                            // Online, the running record is the first active one from the API that
                            // has a job attached (id_job above zero); active records without a job
                            // are not resumed.
                            if (App.Instance.IsOnline)
                            {
                                /// Load work performance list from api.
                                List<WorkPerformance> apiWorkPerformances = new Api.ServiceClient.WorkPerformance().GetActiveList(App.Instance.Logged.user.id);

                                if (apiWorkPerformances.Where(i => i.id_job > 0).ToList().Count > 0)
                                {
                                    iWorkPerformanceID = apiWorkPerformances.Where(i => i.id_job > 0).ToList().First().id;
                                }
                            }
                            else if (Settings.Instance.GenerallyEnableOffline)
                            {
                                /// Load work performances list from local db.
                                List<Database.Class.WorkPerformance> lWorkPerformances = Database.WorkPerformance.GetList(App.Instance.Logged.user.id);

                                // Offline, a record counts as running while its stop time is still
                                // DateTime.MinValue, meaning it was never stopped; the first such
                                // record in list order is taken.
                                if (lWorkPerformances != null && lWorkPerformances.Count > 0)
                                {
                                    if (lWorkPerformances.Find(item => item.stop == DateTime.MinValue) != null)
                                    {
                                        iWorkPerformanceID = lWorkPerformances.Find(item => item.stop == DateTime.MinValue).id;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed lookup is logged and then treated the same as finding no
                            // running record.
                            Utility.WriteError(ex.ToString());
                        }

                        if(iWorkPerformanceID != 0)
                        {
                            /// Try to load work performance data.
                            try
                            {
                                // The full record is loaded from the same source that supplied its
                                // id.
                                if (App.Instance.IsOnline)
                                {
                                    iWorkPerformance = new Api.ServiceClient.WorkPerformance().Get(iWorkPerformanceID);
                                }
                                else if (Settings.Instance.GenerallyEnableOffline)
                                {
                                    // The offline row is converted to the API class so the rest of
                                    // the page works with a single type.
                                    iWorkPerformance = Database.WorkPerformance.Get(iWorkPerformanceID).ConvertToApi(true);
                                }
                            }
                            catch (ServiceException exc)
                            {
                                Utility.ApiExceptionAlert(exc);
                            }
                            catch (Exception ex)
                            {
                                Utility.WriteError(ex.ToString());
                            }

                            // Guards against a failed load that left iWorkPerformance null or
                            // still without an id; in that case nothing is rendered.
                            if(iWorkPerformance != null && iWorkPerformance.id != 0)
                            {
                                /// Try to load attachments.
                                try
                                {
                                    if (App.Instance.IsOnline)
                                    {
                                        // Online attachments are server files. They are kept in
                                        // lFilesSaved and later shown by FillFiles as downloadable
                                        // URLs that cannot be removed from this page.
                                        lFilesSaved = new Api.ServiceClient.Attachment().GetList(iWorkPerformance.id, (int)Api.Class.Attachment.TypeParent.WorkPerformance);
                                    }
                                    else if (Settings.Instance.GenerallyEnableOffline)
                                    {
                                        // Offline attachments are stored as local file paths, so
                                        // they go into lFiles and show as removable local files.
                                        // An offline save later compares lFiles with these rows to
                                        // add or delete them.
                                        List<Database.Class.Attachment> lAttachments = Database.Attachment.GetList(iWorkPerformanceID, (int)Api.Class.Attachment.TypeParent.WorkPerformance);

                                        if (lAttachments != null && lAttachments.Count > 0)
                                        {
                                            lAttachments.ForEach(item => 
                                            {
                                                // Each stored filename is added as-is, with no
                                                // duplicate check, because lFiles starts empty for a
                                                // form being resumed.
                                                lFiles.Add(item.filename);
                                            });
                                        }
                                    }
                                }
                                catch (ServiceException exc)
                                {
                                    Utility.ApiExceptionAlert(exc);
                                }
                                catch (Exception ex)
                                {
                                    Utility.WriteError(ex.ToString());
                                }

                                /// Check if place of delivery can be editable in work performance.
                                if (iWorkPerformance.id_place_of_delivery > 0)
                                {
                                    // A record that already has a place of delivery locks it, and
                                    // Barcode_PlaceOfDelivery then refuses changes until
                                    // BtnCancel_Clicked sets the flag back to true.
                                    bPlaceOfDeliveryEditable = false;
                                }

                                /// Fill form.
                                FillForm();

                                /// Fire after content has render.
                                ThreadHelper.RunOnMainThread(async () =>
                                {
                                    // FillItems is awaited inside the main-thread callback, so the
                                    // list's ItemsSource and HeightRequest are set from the UI
                                    // thread.
                                    await FillItems();
                                });
                            }
                        }
                    }
                    catch (ServiceException exc)
                    {
                        Utility.ApiExceptionAlert(exc);
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Fill work performance form.
        /// </summary>
        private void FillForm()
        {
            try
            {
                // Copies the record's display fields into the form; for a reset form these are the
                // defaults of a fresh WorkPerformance.
                TxJobName.Text = iWorkPerformance.job;
                TxDeviceName.Text = iWorkPerformance.device;
                TxNote.Text = iWorkPerformance.note;

                // The start time is shown only for a saved record with a nonzero id, formatted as
                // dd.MM.yyyy HH:mm. For an unsaved record the row is hidden and its text cleared.
                LblTimeFrom.IsVisible = iWorkPerformance.id != 0;
                TxTimeFrom.IsVisible = iWorkPerformance.id != 0;
                TxTimeFrom.Text = iWorkPerformance.id != 0 ? iWorkPerformance.start.ToString("dd.MM.yyyy HH:mm") : string.Empty;

                // The place-of-delivery row appears only when an id above zero is set and shows
                // that raw number, the same way Barcode_PlaceOfDelivery displays a scanned value.
                LblPlaceOfDelivery.IsVisible = iWorkPerformance.id_place_of_delivery > 0;
                SlPlaceOfDelivery.IsVisible = iWorkPerformance.id_place_of_delivery > 0;
                TxPlaceOfDelivery.Text = iWorkPerformance.id_place_of_delivery > 0 ? iWorkPerformance.id_place_of_delivery.ToString() : string.Empty;

                // Attachments are re-rendered on every form fill, so a reset through
                // BtnCancel_Clicked also clears the tiles.
                FillFiles();

                // The save-and-stop button is hidden until the record has an id, so only an
                // existing record can be stopped from the form.
                BtnSaveAndStop.IsVisible = iWorkPerformance.id != 0;
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Fill attachments.
        /// </summary>
        private void FillFiles()
        {
            // Rebuilds the attachment strip from scratch on each call, so callers change lFiles or
            // lFilesSaved first and then call this again.
            try
            {
                /// Clear attached files.
                FlFiles.Children.Clear();

                /// Image Ext.
                List<string> lImageFiles = new List<string>(new string[] { ".jpg", ".jpeg", ".png" });
                // Local paths come first, then saved server files turned into URLs by
                // TitanFiles.GetFileURL; the http prefix test below is what tells the two kinds
                // apart.
                List<string> lAllFiles = new List<string>();

                /// Add unsaved files from device.
                if (lFiles.Count > 0)
                {
                    lAllFiles.AddRange(lFiles);
                }

                /// Add saved files from API.
                if (lFilesSaved.Count > 0)
                {
                    // Saved attachments are listed only by URL, so their other Attachment fields
                    // are not used for rendering.
                    lAllFiles.AddRange(lFilesSaved.Select(item => TitanFiles.GetFileURL(item.filename)).ToArray());
                }

                /// Render attachments.
                if (lAllFiles.Count > 0)
                {
                    foreach (string sFullFileName in lAllFiles)
                    {
                        // Any entry starting with http is treated as a saved server file: it is
                        // previewed from the server and opened on tap. Every other entry is a
                        // local file that can be removed.
                        bool bIsDownload = sFullFileName.StartsWith("http");

                        // Each attachment gets its own 130-wide tile holding a preview or icon,
                        // plus the tap handler added below.
                        StackLayout slFileLayout = new StackLayout
                        {
                            WidthRequest = 130,
                            Margin = new Thickness(0, 0, 0, 10)
                        };

                        // The extension test is case-sensitive against the lowercase list, so for
                        // example photo.JPG gets the generic icon instead of a preview.
                        if (lImageFiles.Contains(Path.GetExtension(sFullFileName)))
                        {
                            // Remote previews ask the server for a resized copy by adding ?resize=
                            // with Config.ImagePreviewSize. Local images load straight from the
                            // file path.
                            ImageSource imageSource = bIsDownload ? Utility.ImageSourceFromUri(new Uri(sFullFileName + "?resize=" + Config.ImagePreviewSize.ToString())) : ImageSource.FromFile(sFullFileName);

                            // If no image source could be built, the file is skipped entirely, so
                            // it gets no tile and no tap action.
                            if (imageSource == null)
                            {
                                continue;
                            }

                            slFileLayout.Children.Add(new Image
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 100,
                                WidthRequest = 100,
                                Source = imageSource
                            });
                        }
                        else
                        {
                            // Non-image files show a fixed icon with a 30-unit top margin instead
                            // of the 100 by 100 preview size.
                            slFileLayout.Children.Add(new Image
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 30, 0, 0),
                                Source = ImageSource.FromFile("img_download.png")
                            });
                        }

                        // Every tile gets exactly one tap action, chosen by whether the entry is
                        // remote or local.
                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

                        if (bIsDownload)
                        {
                            tapGestureRecognizer.Tapped += (sender, e) =>
                            {
                                // Opens the full URL, without the resize query, using the device's
                                // default handler.
                                Device.OpenUri(new Uri(sFullFileName));
                            };
                        }
                        else
                        {
                            // The loop variable is captured per iteration, so each tile removes
                            // its own path. After the user confirms, the path leaves lFiles and
                            // the strip is rebuilt.
                            tapGestureRecognizer.Tapped += async (sender, e) =>
                            {
                                if (await DisplayAlert("Vymazať prílohu", "Naozaj chcete vymazať vybranú prílohu?", "Áno, vymazať", "Nie"))
                                {
                                    lFiles.Remove(sFullFileName);

                                    FillFiles();
                                }
                            };
                        }

                        // The gesture sits on the whole tile layout, so tapping the icon or the
                        // space around it triggers the same action.
                        slFileLayout.GestureRecognizers.Add(tapGestureRecognizer);

                        FlFiles.Children.Add(slFileLayout);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Fills list of work performances.
        /// </summary>
        public async Task FillItems()
        {
            // Always clears and collapses the list first, so a record without a job, or an offline
            // device, ends up with an empty list.
            try
            {
                /// Load from api.
                try
                {
                    /// Clear list and hide it.
                    LvWorkPerformanceList.ItemsSource = null;
                    LvWorkPerformanceList.HeightRequest = 0;

                    // The list needs both a job and a connection, because no local query is used
                    // for it.
                    if (iWorkPerformance.id_job > 0 && App.Instance.IsOnline)
                    {
                        if(Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(100);
                        }

                        // The fixed 2000 to 3000 date range covers every record of this user for
                        // the selected job.
                        List<WorkPerformance> apiWorkPerformance = new Api.ServiceClient.WorkPerformance().GetList(new DateTime(2000, 1, 1), new DateTime(3000, 1, 1), App.Instance.Logged.user.id, iWorkPerformance.id_job);

                        LvWorkPerformanceList.ItemsSource = apiWorkPerformance;
                        // The height is set to 80 units per record plus 5. For example, 3 records
                        // give 245 and zero records give 5.
                        LvWorkPerformanceList.HeightRequest = System.Convert.ToDouble((apiWorkPerformance.Count * 80) + 5);
                    }
                }
                catch (ServiceException exc)
                {
                    Utility.ApiExceptionAlert(exc);
                }
                catch (Exception)
                {
                    // Any non-service error here shows the generic communication alert instead of
                    // only being logged.
                    await DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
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
                // Save-and-stop is recognised by comparing the sender's element Id with
                // BtnSaveAndStop. Calls with a null sender, such as those from Barcode_TLGP, save
                // without stopping.
                bool bStopAfterSave = (sender as Button) != null && (sender as Button).Id == BtnSaveAndStop.Id;

                // A new record must have a job before it can be saved; a record that already has
                // an id can be saved without one.
                if (iWorkPerformance.id == 0 && iWorkPerformance.id_job == 0)
                {
                    DisplayAlert("Chyba", "Najskôr musíte vybrať zákazku!", "Ok");
                    // The alert is not awaited, so focus moves to the job finder button while the
                    // alert is showing.
                    BtnJobFind.Focus();
                    return;
                }

                /// Disable page and show loader.
                InProgress = true;
                // The button's own caption is kept in CommandParameter so BtnSave_ClickedFinish
                // can restore it after the wait text.
                BtnSave.CommandParameter = BtnSave.Text;
                BtnSave.Text = "Čakajte prosím...";
                // The page stays disabled and dimmed, and InProgress makes Barcode_TLGP ignore
                // codes, until BtnSave_ClickedFinish runs. The success and error branches of
                // BtnSave_ClickedAsync each call it.
                IsEnabled = false;
                Opacity = 0.5;

                // The save runs on a thread-pool task so network and database calls do not block
                // the UI. The task is not awaited, so this handler returns at once.
                Task.Run(async () => {
                    await BtnSave_ClickedAsync(bStopAfterSave);
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnSaveAndStop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Passes the same sender on, so its Id makes BtnSave_Clicked take the
                // stop-after-save path.
                BtnSave_Clicked(sender, e);
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        private void BtnSave_ClickedFinish(Action callback)
        {
            // Dispatches to the main thread because it is called from the background save task and
            // touches page controls.
            ThreadHelper.RunOnMainThread(() => {
                /// Enable page and hide loader.
                InProgress = false;
                // The optional callback runs before the caption is restored and the page
                // re-enabled; it is used to show the result alert or reset the form, and may be
                // null.
                callback?.Invoke();
                // Reads the caption stored by BtnSave_Clicked, so it relies on that method having
                // run first.
                BtnSave.Text = BtnSave.CommandParameter.ToString();
                IsEnabled = true;
                Opacity = 1;
            });
        }

        private async Task BtnSave_ClickedAsync(bool bStopAfterSave)
        {
            try
            {
                /// Try to save data.
                try
                {
                    /// Fill API class.
                    iWorkPerformance.id_user = App.Instance.Logged.user.id;
                    // The user comes from the current login and the note from the form, while
                    // id_kind is always set to 1 by this page.
                    iWorkPerformance.id_kind = 1;
                    iWorkPerformance.note = TxNote.Text;

                    /// Save to local db if there is no Internet connection.
                    if (!App.Instance.IsOnline)
                    {
                        /// Add work performance to database.
                        bool isNew = false;

                        // Offline, a new record gets its start time from the device clock and its
                        // id from Database.WorkPerformance.NewId. isNew later decides whether GPS
                        // is recorded.
                        if (iWorkPerformance.id == 0)
                        {
                            iWorkPerformance.start = DateTime.Now;
                            iWorkPerformance.id = Database.WorkPerformance.NewId();
                            isNew = true;
                        }

                        /// Get saved attachments list.
                        List<Database.Class.Attachment> lAttachments = Database.Attachment.GetList(iWorkPerformance.id, (int)Api.Class.Attachment.TypeParent.WorkPerformance);

                        //--- Add attachments.
                        foreach (string sFullFileName in lFiles)
                        {
                            // Each local path not yet stored for this record is inserted, so
                            // saving twice does not duplicate rows. A failure on one file is
                            // logged and the remaining files continue.
                            try
                            {
                                /// Check if file already exists in stored as attachment.
                                if (lAttachments.Find(item => item.filename == sFullFileName) == null)
                                {
                                    /// Save attachment to database.
                                    Database.Attachment.Save(new Database.Class.Attachment
                                    {
                                        id_parent = iWorkPerformance.id,
                                        type_parent = (int)Api.Class.Attachment.TypeParent.WorkPerformance,
                                        filename = sFullFileName
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                Utility.WriteError(ex.ToString());
                            }
                        }

                        //--- Delete attachments.
                        if (lAttachments != null && lAttachments.Count > 0)
                        {
                            // Rows whose filename is no longer in lFiles were removed by the user
                            // and are deleted, so the stored set ends up matching lFiles. Example:
                            // stored A and B with lFiles B and C inserts C and deletes A.
                            lAttachments.ForEach(item =>
                            {
                                if (!lFiles.Contains(item.filename))
                                {
                                    /// Delete attachment from database.
                                    Database.Attachment.Delete(item);
                                }
                            });

                        }

                        /// Work is ending, stop it.
                        if (bStopAfterSave)
                        {
                            // Offline stopping only sets the stop time locally. FillStarted treats
                            // a record as running only while stop is DateTime.MinValue, so this
                            // record will not be resumed again.
                            iWorkPerformance.stop = DateTime.Now;
                        }

                        /// Save work performance.
                        Database.WorkPerformance.Save(new Database.Class.WorkPerformance().ConvertFromApi(iWorkPerformance));

                        /// Send gps location.
                        if (isNew)
                        {
                            // GPS is recorded only for a record created by this save, not on later
                            // saves of the same record.
                            ProcessGpsLocation(iWorkPerformance.id);
                        }

                        /// Enable page and reset form.
                        BtnSave_ClickedFinish(() => {
                            if (bStopAfterSave)
                            {
                                DisplayAlert("Hotovo", "Pracovný výkon bol uložený a ukončený.", "Ok");
                            }
                            else
                            {
                                DisplayAlert("Hotovo", "Pracovný výkon bol uložený.", "Ok");
                            }

                            // A null sender makes BtnCancel_Clicked skip its confirmation and only
                            // reset the form and go home.
                            BtnCancel_Clicked(null, null);
                        });

                        // Returning here means an offline save never reaches the server calls
                        // below.
                        return;
                    }

                    /// Save performance.
                    State rWorkperformance = new Api.ServiceClient.WorkPerformance().Create(iWorkPerformance);

                    // Create is used for both new and existing records. A successful State carries
                    // the record id in result; anything not giving a positive id reaches the throw
                    // below and ends as the generic error.
                    if (rWorkperformance.success && rWorkperformance.result.ToInt() > 0)
                    {
                        /// Send gps location.
                        if(iWorkPerformance.id <= 0)
                        {
                            // An id of 0 or less before the call marks a new record, so GPS is
                            // sent with the server's id before the local id is overwritten.
                            ProcessGpsLocation(rWorkperformance.result.ToInt());
                        }
                        iWorkPerformance.id = rWorkperformance.result.ToInt();

                        /// Save attachements.
                        int i = 0;

                        foreach (string sFullFileName in lFiles)
                        {
                            try
                            {
                                // Only files that still exist on the device are uploaded. Their
                                // bytes are first resized to the configured size.
                                if (File.Exists(sFullFileName))
                                {
                                    byte[] bytes = null;

                                    try
                                    {
                                        bytes = DependencyService.Get<IDependencyCrossPlatform>().ResizeImage(sFullFileName, Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
                                    }
                                    catch(Exception ex)
                                    {
                                        Utility.WriteError(ex.ToString());
                                        // If resizing throws, the unmodified file bytes are sent
                                        // instead.
                                        bytes = File.ReadAllBytes(sFullFileName);
                                    }

                                    // Empty or missing byte arrays are skipped without an alert.
                                    if (bytes != null && bytes.Length > 0)
                                    {
                                        // Each upload creates a new attachment (id 0) under the
                                        // returned record id. The server-side filename is left
                                        // empty and the device file name goes into
                                        // filename_original.
                                        new Api.ServiceClient.Attachment().Create(new Attachment
                                        {
                                            id = 0,
                                            id_parent = rWorkperformance.result.ToInt(),
                                            type_parent = (int)Api.Class.Attachment.TypeParent.WorkPerformance,
                                            type_attachment = (int)Api.Class.Attachment.TypeAttachment.None,
                                            name = "Príloha k pracovnému výkonu",
                                            desc = "",
                                            order = i,
                                            filename = string.Empty,
                                            filename_original = Path.GetFileName(sFullFileName),
                                            filebytes = bytes
                                        });

                                    }
                                }

                                // The order counter advances for every path in lFiles, including
                                // missing files, so order follows the position in lFiles. For
                                // example, with a missing first file, the second upload gets order
                                // 1.
                                i++;
                                
                            }
                            catch (Exception ex)
                            {
                                Utility.WriteError(ex.ToString());

                                // The first failing file stops the remaining uploads and the
                                // optional stop. The record itself has already been created by
                                // then.
                                BtnSave_ClickedFinish(() => {
                                    /// Fire after content has render.
                                    DisplayAlert("Chyba", "Súbor: " + Path.GetFileName(sFullFileName) + " nebolo možné odoslať! Pracovný výkon bol spustený.", "Ok");
                                });

                                // Returning here skips the form reset, so the user's files and
                                // record stay loaded.
                                return;
                            }
                        }

                        /// Stop work performance.
                        if (bStopAfterSave && !new Api.ServiceClient.WorkPerformance().Stop(App.Instance.Logged.user.id, rWorkperformance.result.ToInt()).success)
                        {
                            // Stopping is a separate API call after the uploads. If it reports
                            // failure, the record stays saved but running, and the form is left as
                            // it is.
                            BtnSave_ClickedFinish(() => {
                                /// Fire after content has render.
                                DisplayAlert("Chyba", "Nastala neznáma chyba! Pracovný výkon bol uložený, ale nebol ukončený.", "Ok");
                            });

                            return;
                        }

                        /// Enable page and reset form.
                        BtnSave_ClickedFinish(() => {

                            /// Update synchronization in background.
                            Task.Factory.StartNew(() =>
                            {
                                // The background synchronization of work performances is started
                                // and not awaited, so the alerts and reset below do not wait for
                                // it.
                                return Database.Synchronize.Update(Database.SynchronizeType.WorkPerformance);
                            });

                            if (bStopAfterSave)
                            {
                                DisplayAlert("Hotovo", "Pracovný výkon bol uložený a ukončený.", "Ok");
                            }
                            else
                            {
                                DisplayAlert("Hotovo", "Pracovný výkon bol uložený.", "Ok");
                            }

                            // Resets the form for the next record and navigates to the home menu
                            // item.
                            BtnCancel_Clicked(null, null);

                            // Logging out after a successful online save depends on a setting; the
                            // offline branch has no logout step.
                            if(Settings.Instance.GenerallyLogoutAfterStartWorkPerformance)
                            {
                                MainPageLogin.Instance.Logout();
                            }
                        });

                        return;
                    }
                    else
                    {
                        // An unsuccessful Create becomes a plain exception so it shares the
                        // generic error handling below.
                        throw new Exception();
                    }
                }
                catch (ServiceException exc)
                {
                    Utility.ApiExceptionAlert(exc);

                    // ApiExceptionAlert already shows the service error, so the finish call only
                    // restores the page.
                    BtnSave_ClickedFinish(null);
                }
                catch (Exception)
                {
                    BtnSave_ClickedFinish(() => {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    });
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
                // A real button tap (non-null sender) asks for confirmation first, while internal
                // calls pass null and reset at once.
                if (sender != null && !await DisplayAlert("Zrusiť", "Naozaj chcete zrušiť pracovný výkon bez uloženia?", "Áno, zrušiť", "Nie"))
                {
                    return;
                }

                // Replacing the record and both file lists returns the page to id 0, the state in
                // which FillStarted will try to resume a running record.
                iWorkPerformance = new WorkPerformance();
                lFilesSaved = new List<Api.Class.Attachment>();
                lFiles = new List<string>();
                bPlaceOfDeliveryEditable = true;

                LvWorkPerformanceList.ItemsSource = null;
                LvWorkPerformanceList.HeightRequest = 0;

                FillForm();

                // Navigation to the home menu item is queued on the main thread and not awaited by
                // this handler.
                ThreadHelper.RunOnMainThread(async () => {
                    await MainPage.Instance.NavigateFromMenu(Models.MainPageMenuItem.ItemType.Home);
                });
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
                Navigation.PushModalAsync(new ZXingBarcodePage(result =>
                {
                    // The scanner's text and format name are passed to Barcode.NewCode together
                    // with a camera source label.
                    Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
                }));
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
                // The finder page returns the chosen job through its callback. The job's id and
                // name replace the current ones, and the list of records is reloaded for that job.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Job, (result) =>
                {
                    iWorkPerformance.id_job = result.id;
                    iWorkPerformance.job = result.name;

                    // Here the job text is the plain name from the finder result, while
                    // Barcode_Job shows the job number plus the name.
                    TxJobName.Text = iWorkPerformance.job;

                    ThreadHelper.RunOnMainThread(async () => {
                        await FillItems();
                    });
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
                // Works like the job finder but for devices; the list is not reloaded because it
                // is filtered only by job.
                Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Device, (result) =>
                {
                    iWorkPerformance.id_device = result.id;
                    iWorkPerformance.device = result.name;

                    TxDeviceName.Text = iWorkPerformance.device;
                })));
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
                // The media plugin is initialised before its availability flags are read.
                await Plugin.Media.CrossMedia.Current.Initialize();

                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Kamera", "Kamera nie je dostupná! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                    return;
                }

                // The photo name is titan- followed by the local time in dd-MM-yyyy-HH-mm-ss
                // format, plus .jpg.
                string sName = "titan-" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".jpg";

                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    SaveToAlbum = Settings.Instance.GenerallySaveTakenPhotoToDevice,
                    Name = sName,

                });

                // A null result means no photo was taken, so nothing changes.
                if (file == null)
                {
                    return;
                }

                // The same path is never added twice, and the strip is re-rendered only when
                // something was added.
                if (!lFiles.Contains(file.Path))
                {
                    lFiles.Add(file.Path);
                    FillFiles();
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
                await Plugin.Media.CrossMedia.Current.Initialize();

                if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Vybrať súbor", "Výber súboru nie je možný! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok");
                    return;
                }

                // With multi-select enabled, the user first picks an attachment type on
                // PageAttachmentType, and the platform picker then returns a list of paths through
                // a callback.
                if (Settings.Instance.GenerallyAllMediaWithMultiSelect)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new PageAttachmentType((type) => {
                        DependencyService.Get<IDependencyCrossPlatform>().MediaPickFiles(type, (selectedFiles) => {

                            // Null or empty selections change nothing.
                            if(selectedFiles == null || selectedFiles.Count == 0)
                            {
                                return;
                            }

                            foreach (string file in selectedFiles)
                            {
                                if (!lFiles.Contains(file))
                                {
                                    lFiles.Add(file);
                                }
                            }
                                
                            // The strip is rebuilt even when every selected file was already
                            // attached.
                            FillFiles();
                        });
                    })));
                }
                else
                {
                    // Without multi-select, a single photo is picked, and a null result means the
                    // picker was cancelled.
                    var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();

                    if (file == null)
                    {
                        return;
                    }

                    if (!lFiles.Contains(file.Path))
                    {
                        lFiles.Add(file.Path);
                        FillFiles();
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Handles barcode changed event.
        /// </summary>
        public void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
        {
            try
            {
                // A result already marked processed is ignored, so a scan handled elsewhere is not
                // acted on again.
                if (e.result.processed)
                {
                    return;
                }

                /// Don't handle passwords.
                if(e.result.type == "RFID" || e.result.type == "NFC")
                {
                    // RFID and NFC reads return here without being marked processed.
                    return;
                }

                // Only the visible page handles codes. It marks the result processed even if no
                // prefix below matches, then dispatches: 444_ to the job, 999_ to the device, 777_
                // to place of delivery, and 111_, 222_ or 666_ to Barcode_TLGP.
                if (MainPage.Instance.IsPageVisible(this))
                {
                    e.result.processed = true;

                    /// Handle job code.
                    if (e.result.code.StartsWith("444_"))
                    {
                        Barcode_Job(e);
                        return;
                    }

                    /// Handle device code.
                    if (e.result.code.StartsWith("999_"))
                    {
                        Barcode_Device(e);
                        return;
                    }

                    /// Handle place of delivery code.
                    if (e.result.code.StartsWith("777_"))
                    {
                        Barcode_PlaceOfDelivery(e);
                        return;
                    }

                    /// Handle TLGP code.
                    if (e.result.code.StartsWith("111_") || e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_"))
                    {
                        Barcode_TLGP(e);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Handles incoming job code.
        /// </summary>
        private void Barcode_Job(Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Starts from an empty Job with id 0, so a failed or empty lookup leaves the form
                // unchanged.
                Job jobData = new Job();

                try
                {
                    if (e.result.code.StartsWith("444_"))
                    {
                        if (App.Instance.IsOnline)
                        {
                            // The part after the prefix is the job id, so 444_123 looks up job
                            // 123. Online it comes from the API; offline it comes from the local
                            // Job table when offline mode is enabled.
                            jobData = new Api.ServiceClient.Job().GetByID(e.result.code.Replace("444_", "").ToInt());
                        }
                        else if (Settings.Instance.GenerallyEnableOffline)
                        {
                            // The local row is used only when it exists with a positive id.
                            Database.Class.Job item = Database.Job.Get(e.result.code.Replace("444_", "").ToInt());

                            if (item != null && item.id > 0)
                            {
                                jobData = item.ConvertToApi(false);
                            }
                        }
                    }
                }
                catch(ServiceException exc)
                {
                    // A not-found status gets its own message showing the scanned code, while
                    // other service errors use the shared alert.
                    if(exc.Status == System.Net.HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Zákazka s kódom: " + e.result.code + " nebola nájdená.", "Ok");
                        return;
                    }

                    Utility.ApiExceptionAlert(exc);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Only a found job (id above zero) updates the record. Its display text joins
                    // the job number and name with a dash, and the record list is reloaded for the
                    // new job.
                    if (jobData.id > 0)
                    {
                        iWorkPerformance.id_job = jobData.id;
                        iWorkPerformance.job = jobData.number_job + " - " + jobData.name;

                        TxJobName.Text = iWorkPerformance.job;

                        ThreadHelper.RunOnMainThread(async () => {
                            await FillItems();
                        });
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

        /// <summary>
        /// Handles incoming device code.
        /// </summary>
        private void Barcode_Device(Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Mirrors Barcode_Job: the part after 999_ is the device id, so 999_45 looks up
                // device 45. Offline rows are converted into a Product with ConvertToApiAlter.
                Product deviceData = new Product();

                try
                {
                    if (e.result.code.StartsWith("999_"))
                    {
                        if (App.Instance.IsOnline)
                        {
                            deviceData = new Api.ServiceClient.Product().GetByID(e.result.code.Replace("999_", "").ToInt());
                        }
                        else if (Settings.Instance.GenerallyEnableOffline)
                        {
                            Database.Class.Device item = Database.Device.Get(e.result.code.Replace("999_", "").ToInt());

                            if (item != null && item.id > 0)
                            {
                                deviceData = item.ConvertToApiAlter(false);
                            }
                        }
                    }
                }
                catch (ServiceException exc)
                {
                    if (exc.Status == System.Net.HttpStatusCode.NotFound)
                    {
                        DisplayAlert("Chyba", "Zariadenie s kódom: " + e.result.code + " nebol nájdený.", "Ok");
                        return;
                    }

                    Utility.ApiExceptionAlert(exc);
                }
                catch (Exception)
                {
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                try
                {
                    // Only a found device changes the record, and no list reload follows.
                    if (deviceData.id > 0)
                    {
                        iWorkPerformance.id_device = deviceData.id;
                        iWorkPerformance.device = deviceData.name;

                        TxDeviceName.Text = iWorkPerformance.device;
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

        /// <summary>
        /// Handles incoming TLGP code.
        /// </summary>
        private void Barcode_TLGP(Barcode.BarcodeEventArgs e)
        {
            try
            {
                // Codes are ignored while a save is running, so a repeated scan cannot start a
                // second save on top of the first.
                if (InProgress)
                {
                    return;
                }

                /// Start pracovneho vykonu pre Generic operaciu, aktualny pracovny vykon sa ulozi len ak je spusteny.
                if (e.result.code.StartsWith("111_000"))
                {
                    // A 111_000 code saves the current form as it is, with no operation lookup and
                    // no stop.
                    BtnSave_Clicked(null, null);
                    return;
                }

                // All three prefixes are stripped to get the operation id, so 111_42, 222_42 and
                // 666_42 all give 42. A value of 0 or less skips the operation-specific checks
                // below.
                int iOperationID = e.result.code.Replace("111_", "").Replace("222_", "").Replace("666_", "").ToInt();

                // A 111_ code with an operation id starts a new record. It is refused when a
                // record is already loaded or when the API reports the operation as already
                // realized.
                if (e.result.code.StartsWith("111_") && iOperationID > 0)
                {
                    if (iWorkPerformance.id != 0)
                    {
                        DisplayAlert("Pracovný výkon", "Už existuje spustený pracovný výkon!", "Ok");
                        return;
                    }

                    if (new Api.ServiceClient.Tlgp().OperationRealized(iOperationID))
                    {
                        DisplayAlert("Chyba", "Vybraná operácia už bola vykonaná!", "Ok");
                        return;
                    }

                    // The operation id is kept on the record so a later 222_ or 666_ code can be
                    // checked against it.
                    iWorkPerformance.id_operation = iOperationID;

                    try
                    {
                        // Job and device are looked up from the operation, and a not-found status
                        // from either is silently ignored, leaving that field unchanged.
                        Job jobData = new Api.ServiceClient.Job().GetByTlgpOperation(iOperationID);

                        if (jobData.id > 0)
                        {
                            iWorkPerformance.id_job = jobData.id;
                            iWorkPerformance.job = jobData.number_job + " - " + jobData.name;

                            TxJobName.Text = iWorkPerformance.job;
                        }
                    }
                    catch (ServiceException exc)
                    {
                        if(exc.Status != System.Net.HttpStatusCode.NotFound)
                        {
                            Utility.ApiExceptionAlert(exc);
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    try
                    {
                        Product deviceData = new Api.ServiceClient.Product().GetByTlgpOperation(iOperationID);

                        if (deviceData.id > 0)
                        {
                            iWorkPerformance.id_device = deviceData.id;
                            iWorkPerformance.device = deviceData.name;

                            TxDeviceName.Text = iWorkPerformance.device;
                        }
                    }
                    catch (ServiceException exc)
                    {
                        if (exc.Status != System.Net.HttpStatusCode.NotFound)
                        {
                            Utility.ApiExceptionAlert(exc);
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    /// Save performance.
                    BtnSave_Clicked(null, null);

                    // The save started just above runs in the background without stopping. If
                    // neither lookup found a job, BtnSave_Clicked's job check refuses it with an
                    // alert.
                    return;
                }

                // 222_ and 666_ end the loaded record. Both need a running record, and an
                // operation id, when given, must match the one stored at start. Example: after
                // 111_42, 222_43 is rejected while 222_42 or 222_0 stops it.
                if (e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_"))
                {
                    if (iWorkPerformance.id == 0)
                    {
                        DisplayAlert("Pracovný výkon", "Nie je spustený žiadny pracovný výkon pre ukončenie!", "Ok");
                        return;
                    }

                    if (iOperationID > 0 && iWorkPerformance.id_operation != iOperationID) {
                        DisplayAlert("Chyba", "K ukončeniu ste použili nesprávnu operáciu!", "Ok");
                        return;
                    }

                    // 666_ also checks that the operation was not realized yet and then marks it
                    // realized through the API before stopping.
                    if (iWorkPerformance.id != 0 && iOperationID > 0 && e.result.code.StartsWith("666_"))
                    {
                        if (new Api.ServiceClient.Tlgp().OperationRealized(iOperationID))
                        {
                            DisplayAlert("Chyba", "Vybraná operácia už bola vykonaná!", "Ok");
                            return;
                        }

                        new Api.ServiceClient.Tlgp().OperationRealize(iOperationID);
                    }

                    try
                    {
                        // The stop goes straight to the API. On success the form is reset and the
                        // user may be logged out, depending on the setting; an unsuccessful result
                        // shows no alert.
                        if (new Api.ServiceClient.WorkPerformance().Stop(App.Instance.Logged.user.id, iWorkPerformance.id).success)
                        {
                            DisplayAlert("Pracovný výkon", "Pracovný výkon bol ukončený!", "Ok");

                            /// Reset data.
                            BtnCancel_Clicked(null, null);

                            /// Log user out.
                            if(Settings.Instance.GenerallyLogoutAfterEndWorkPerformance)
                            {
                                MainPageLogin.Instance.Logout();
                            }
                        }
                    }
                    catch (ServiceException exc)
                    {
                        Utility.ApiExceptionAlert(exc);
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Handles incoming place of delivery code.
        /// </summary>
        private void Barcode_PlaceOfDelivery(Barcode.BarcodeEventArgs e)
        {
            try
            {
                if (e.result.code.StartsWith("777_"))
                {
                    // The part after 777_ is the place id, so 777_12 sets place 12, and values of
                    // 0 or less are ignored.
                    int iPlaceOfDelivery = e.result.code.Replace("777_", "").ToInt();

                    if(iPlaceOfDelivery > 0)
                    {
                        // A place that came with a resumed record cannot be replaced. A place set
                        // by an earlier scan on a new record can be replaced, since only
                        // FillStarted sets the flag to false.
                        if (!bPlaceOfDeliveryEditable)
                        {
                            DisplayAlert("Chyba", "Uložené miesto dodania už nie je zmožné meniť.", "Ok");
                            return;
                        }

                        // Only the record and the visible row change here; the value is sent or
                        // stored on the next save.
                        iWorkPerformance.id_place_of_delivery = iPlaceOfDelivery;

                        LblPlaceOfDelivery.IsVisible = true;
                        SlPlaceOfDelivery.IsVisible = true;
                        TxPlaceOfDelivery.Text = iWorkPerformance.id_place_of_delivery.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        /// <summary>
        /// Process GPS location with sendiong to server or saving to local db.
        /// </summary>
        protected void ProcessGpsLocation(int id)
        {
            try
            {
                // GPS capture depends on a setting, and when it is off nothing is sent or stored.
                if (!Settings.Instance.WorkPerformanceGpsLocate)
                {
                    return;
                }

                /// Try to send gps to API or save in local db if there is no internet connection.
                Task.Factory.StartNew(async () => {

                    // The lookup runs on a background task that is not awaited, so the caller's
                    // save continues while the location is being resolved.
                    try
                    {
                        Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));

                        if(location != null)
                        {
                            // Stored as latitude;longitude, each rounded to 10 decimals in the
                            // current culture's number format, with ! appended for a mock-provider
                            // fix; for example, 48.15;17.11! for a mocked location.
                            string sGps = Math.Round(location.Latitude, 10).ToString() + ";" + Math.Round(location.Longitude, 10).ToString() + (location.IsFromMockProvider ? "!" : "");
                            
                            // Online, the GPS string is sent for the given record id. Offline, it
                            // is written into the local row when that row exists.
                            if (App.Instance.IsOnline)
                            {
                                /// Try to update API.
                                try
                                {
                                    new Api.ServiceClient.WorkPerformance().UpdateGps(id, sGps);
                                }
                                catch (ServiceException exc)
                                {
                                    Utility.ApiExceptionAlert(exc);
                                }
                                catch (Exception ex)
                                {
                                    Utility.WriteError(ex.ToString());
                                }
                            }
                            else
                            {
                                Database.Class.WorkPerformance dbWorkPerformance = Database.WorkPerformance.Get(id);

                                if (dbWorkPerformance != null && dbWorkPerformance.id != 0)
                                {
                                    dbWorkPerformance.gps = sGps;
                                    // The whole local row is saved again with only the gps field
                                    // changed.
                                    Database.WorkPerformance.Save(dbWorkPerformance);
                                }
                            }
                        }
                    }
                    catch(FeatureNotSupportedException)
                    {
                        // Missing GPS hardware, disabled location and denied permission each get
                        // their own alert through Utility.DisplayAlert, while any other error is
                        // only logged.
                        Utility.DisplayAlert("Pracovný výkon - GPS", "Nepodarilo sa získať GPS polohu. Zariadenie pravdepodobne neobsahuje GPS lokalizáciu.", "Ok");
                    }
                    catch (FeatureNotEnabledException)
                    {
                        Utility.DisplayAlert("Pracovný výkon - GPS", "Nepodarilo sa získať GPS polohu. Zariadenie má pravdepodobne vypnutú GPS lokalizáciu.", "Ok");
                    }
                    catch (PermissionException)
                    {
                        Utility.DisplayAlert("Pracovný výkon - GPS", "Nepodarilo sa získať GPS polohu. Aplikácia nemá dostatočné oprávnenia.", "Ok");
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.ToString());
                    }

                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
