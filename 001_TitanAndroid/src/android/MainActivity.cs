/*
 * Hosts the Xamarin.Forms app on Android and passes platform events into it. OnCreate sets up
 * Forms, Essentials and NFC, asks for the basic permissions and starts the barcode receiver. Scans
 * then go from ZebraReceiver through ZebraCallback and ZebraBarcode into a MessagingCenter
 * message, which MessageSenderSubscribe routes back to ZebraBarcodeCallBack. File picking is split
 * in two: MediaPickFiles stores the callback and type in fields and opens a chooser, and
 * OnActivityResult resolves each returned Uri to a local path through GetFileForUriAsync. When no
 * file path is available, that resolution copies the content stream into app storage. Key presses
 * go to a Forms dependency, and new intents go to the NFC plugin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Views;
using static Titan.KeyboardEvent;
using Plugin.NFC;
using Titan.Dependency;
using Titan.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Zebra;

namespace Titan.Droid
{
    [Activity(Label = "Titan", Icon = "@mipmap/img_icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity, IMessageSender
    {
        /// <summary>
        /// Checked together in OnCreate; if any one of them is missing, the whole list is requested
        /// again.
        /// </summary>
        private readonly string[] BasicPermissions =
        {
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.Camera,
            Manifest.Permission.Internet,
            Manifest.Permission.Nfc,
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
        };

        /// <summary>
        /// Request code passed to RequestPermissions; OnRequestPermissionsResult does not compare
        /// against it, so any permission result runs the pending callback.
        /// </summary>
        private const int RequiredId = 0;
        /// <summary>
        /// Set as the first step of OnCreate because RequestPermissionsCustom and ZebraInit use it
        /// as the context before OnCreate returns.
        /// </summary>
        public static MainActivity Instance;
        /// <summary>
        /// Refreshed in OnUserInteraction on every touch or key; holds the construction time until
        /// the first interaction.
        /// </summary>
        public DateTime dLastActivity = DateTime.Now;

        /// <summary>
        /// Pending action for the current permission request; it is cleared after it runs so it
        /// fires at most once, and a new request replaces it.
        /// </summary>
        private Action RequestPermissionsCallback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Any failure is logged and the activity stays up, without Forms loaded if the failure
            // came before LoadApplication.
            try
            {
                Instance = this;
                // Forms reads these layout resources while the base activity is created, so they
                // are assigned before base.OnCreate.
                FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
                FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

                // Has its own try block so a failure to go fullscreen does not skip the rest of
                // startup.
                try
                {
                    this.Window.AddFlags(WindowManagerFlags.Fullscreen);
                }
                catch { }

                base.OnCreate(savedInstanceState);
                // Essentials is initialized before permissions are requested, since
                // OnRequestPermissionsResult forwards results to it.
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);

                // An NFC setup failure is only logged, so startup continues.
                try
                {
                    CrossNFC.Init(this);
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }

                // Requested without a callback, so the result only reaches Essentials and the base
                // class.
                RequestPermissionsCustom(BasicPermissions);

                Xamarin.Forms.Forms.Init(this, savedInstanceState);

                LoadApplication(new App());

                // Subscribing before ZebraInit means the message handler exists before the first
                // scan can be delivered.
                MessageSenderSubscribe();
                ZebraInit();
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // Listening restarts on every resume, but only when NFC is both present and
                // switched on.
                if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled)
                {
                    CrossNFC.Current.StartListening();
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        public override void OnUserInteraction()
        {
            try
            {
                base.OnUserInteraction();
                dLastActivity = System.DateTime.Now;
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        #region RequestPermissions

        /// <summary>
        /// Checks each permission and stops at the first one not granted; the full list is then
        /// requested and fnCallback waits for OnRequestPermissionsResult. If all are granted,
        /// fnCallback runs right away. Exceptions here are swallowed without logging.
        /// </summary>
        public void RequestPermissionsCustom(string[] PermissionsList, Action fnCallback = null)
        {
            try
            {
                RequestPermissionsCallback = fnCallback;

                bool bPermissionsGranted = true;
                foreach (string sPermission in PermissionsList)
                {
                    if (ContextCompat.CheckSelfPermission(Instance, sPermission) != Android.Content.PM.Permission.Granted)
                    {
                        bPermissionsGranted = false;
                        break;
                    }
                }

                if (!bPermissionsGranted)
                {
                    RequestPermissions(PermissionsList, RequiredId);
                }
                else if (fnCallback != null)
                {
                    RequestPermissionsCallback = null;
                    fnCallback();
                }
            }
            catch { }
        }

        /// <summary>
        /// Results go to Essentials first so its own permission requests complete, then the stored
        /// callback runs whether or not anything was granted.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                if (RequestPermissionsCallback != null)
                {
                    RequestPermissionsCallback();
                    RequestPermissionsCallback = null;
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        #endregion

        #region MediaPickFiles

        /// <summary>
        /// Shared by MediaPickFiles and OnActivityResult; a new pick overwrites both, even if an
        /// earlier result has not arrived yet.
        /// </summary>
        private Action<List<string>> MediaCallback;
        private MediaPickFilesType MediaType;

        /// <summary>
        /// Stores the callback and type, builds the MIME list for the type and starts a chooser
        /// that allows multiple selection; the result arrives later in OnActivityResult. Types with
        /// no case here keep the image default.
        /// </summary>
        public void MediaPickFiles(MediaPickFilesType type, Action<List<string>> callback)
        {
            MediaCallback = callback;
            MediaType = type;

            try
            {
                string[] mimeTypes = new string[] { "image/*" };

                switch (type)
                {
                    case MediaPickFilesType.Image: mimeTypes = new string[] { "image/*" }; break;
                    case MediaPickFilesType.Audio: mimeTypes = new string[] { "audio/*" }; break;
                    case MediaPickFilesType.Video: mimeTypes = new string[] { "video/*" }; break;
                    case MediaPickFilesType.PDF: mimeTypes = new string[] { "application/pdf" }; break;
                    case MediaPickFilesType.Word: mimeTypes = new string[] { "application/msword", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }; break;
                    case MediaPickFilesType.PowerPoint: mimeTypes = new string[] { "application/vnd.ms-powerpoint", "application/vnd.openxmlformats-officedocument.presentationml.presentation" }; break;
                    case MediaPickFilesType.Excel: mimeTypes = new string[] { "application/vnd.ms-excel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }; break;
                    case MediaPickFilesType.Zip: mimeTypes = new string[] { "application/zip" }; break;
                }

                Intent intent = new Intent(Intent.ActionGetContent);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                intent.AddCategory(Intent.CategoryOpenable);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    intent.SetType(mimeTypes.Length == 1 ? mimeTypes[0] : "*/*");

                    if (mimeTypes.Length > 0)
                    {
                        intent.PutExtra(Intent.ExtraMimeTypes, mimeTypes);
                    }
                }
                else
                {
                    // Older versions get the types joined with a bar, e.g. the two Excel types
                    // become one string separated by |.
                    intent.SetType(string.Join("|", mimeTypes));
                }
                this.StartActivityForResult(Intent.CreateChooser(intent, "Vyberte súbory"), 1);
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Counter appended to generated names so that two names made in the same second differ; it
        /// is never reset while the process lives.
        /// </summary>
        private static int MediaGetUniqueFileNameIndex;

        /// <summary>
        /// Handles any OK result whatever its request code. Multiple selections arrive in ClipData
        /// and a single one in Data; each Uri is resolved in turn and unresolved ones are dropped.
        /// The callback runs only when at least one path was found.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, intent);
                if (resultCode != Result.Ok || intent == null)
                {
                    return;
                }

                List<string> mediaPaths = new List<string>();
                ClipData clipData = intent.ClipData;
                if (clipData != null)
                {
                    for (int i = 0; i < clipData.ItemCount; i++)
                    {
                        ClipData.Item item = clipData.GetItemAt(i);
                        Android.Net.Uri uri = item.Uri;
                        Tuple<string, string, bool> rs = await GetFileForUriAsync(this, uri, MediaType, false);
                        if (rs.Item1 != null)
                        {
                            mediaPaths.Add(rs.Item1);
                        }
                    }
                }
                else
                {
                    Android.Net.Uri uri = intent.Data;
                    Tuple<string, string, bool> rs = await GetFileForUriAsync(this, uri, MediaType, false);
                    if (rs.Item1 != null)
                    {
                        mediaPaths.Add(rs.Item1);
                    }
                }

                if (MediaCallback != null && mediaPaths.Count > 0)
                {
                    MediaCallback(mediaPaths);
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Resolves a Uri to a (path, name, flag) tuple whose flag is always false. A file Uri
        /// resolves at once. A content Uri is queried on a background task, and when there is no
        /// usable file path the stream is copied into the temp subfolder of app storage. Any other
        /// scheme, or an empty query, gives nulls.
        /// </summary>
        internal static Task<Tuple<string, string, bool>> GetFileForUriAsync(Context context, Android.Net.Uri uri, MediaPickFilesType type, bool saveToAlbum)
        {
            var tcs = new TaskCompletionSource<Tuple<string, string, bool>>();

            if (uri.Scheme == "file")
            {
                var file = new System.Uri(uri.ToString()).LocalPath;
                string name = Path.GetFileName(file);
                tcs.SetResult(new Tuple<string, string, bool>(file, name, false));
            }
            else if (uri.Scheme == "content")
            {
                Task.Factory.StartNew(() =>
                {
                    ICursor cursor = null;
                    try
                    {
                        string[] projection = null;
                        // From Lollipop MR1 on, only the _data column is requested; earlier
                        // versions pass null and get all columns.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
                        {
                            projection = new string[] { "_data" };
                        }
                        cursor = context.ContentResolver.Query(uri, projection, null, null, null);
                        // An empty cursor means there is nothing to resolve, so both path and name
                        // come back null.
                        if (cursor == null || !cursor.MoveToNext())
                        {
                            tcs.SetResult(new Tuple<string, string, bool>(null, null, false));
                            return;
                        }

                        int colIndex = cursor.GetColumnIndex("_data");
                        string path = null;
                        if (colIndex != -1)
                        {
                            path = cursor.GetString(colIndex);
                        }

                        string name = null;
                        // A path that does not start with file, including a missing one, is
                        // replaced by a copy; a path starting with file is returned as it is.
                        if (path == null || !path.StartsWith("file", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string filename = null;
                            try
                            {
                                // The name from _data, if any, is reused for the copy; with no
                                // path it is null and GetOutputMediaFile generates one.
                                filename = Path.GetFileName(path);
                                name = filename;
                            }
                            catch (Exception) { }

                            Android.Net.Uri outPath = GetOutputMediaFile(context, "temp", filename, type, false);
                            try
                            {
                                using (var stream = context.ContentResolver.OpenInputStream(uri))
                                using (var dest = File.Create(outPath.Path))
                                {
                                    stream.CopyTo(dest);
                                }
                                path = outPath.Path;
                            }
                            catch (Java.IO.FileNotFoundException)
                            { }
                        }
                        else
                        {
                            name = Path.GetFileName(path);
                        }
                        tcs.SetResult(new Tuple<string, string, bool>(path, name, false));
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                        // TrySetResult is used because the result may already have been set before
                        // the exception.
                        tcs.TrySetResult(new Tuple<string, string, bool>(null, null, false));
                    }
                    finally
                    {
                        // Closed in finally so the cursor is released on every exit, including the
                        // early return.
                        if (cursor != null)
                        {
                            cursor.Close();
                            cursor.Dispose();
                        }
                    }
                }, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }

            else
            {
                tcs.SetResult(new Tuple<string, string, bool>(null, null, false));
            }

            return tcs.Task;
        }

        /// <summary>
        /// Fallback extension for names that have none; types with no case here get .jpg.
        /// </summary>
        private static string MediaGetExtension(MediaPickFilesType type)
        {
            switch (type)
            {
                case MediaPickFilesType.Image: return ".jpg";
                case MediaPickFilesType.Audio: return ".mp3";
                case MediaPickFilesType.Video: return ".mp4";
                case MediaPickFilesType.PDF: return ".pdf";
                case MediaPickFilesType.Word: return ".docx";
                case MediaPickFilesType.PowerPoint: return ".ppt";
                case MediaPickFilesType.Excel: return ".xlsx";
                case MediaPickFilesType.Zip: return ".zip";
                default: return ".jpg";
            }
        }

        /// <summary>
        /// Builds a timestamp to the second, an underscore, the running counter and the type's
        /// extension, e.g. the third call for Video ends in _3.mp4.
        /// </summary>
        public static string MediaGetUniqueFileName(MediaPickFilesType type)
        {
            MediaGetUniqueFileNameIndex++;
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + "_" + MediaGetUniqueFileNameIndex + MediaGetExtension(type);
        }

        /// <summary>
        /// Builds a Uri for a new file under the Downloads folder plus subdir, with a name made
        /// unique by GetUniquePath. Below Android Q, saveToAlbum selects the public Downloads
        /// folder and otherwise the app's external one; from Q on, the app folder is always used.
        /// </summary>
        public static Android.Net.Uri GetOutputMediaFile(Context context, string subdir, string name, MediaPickFilesType type, bool saveToAlbum)
        {
            subdir = subdir ?? string.Empty;

            if (string.IsNullOrWhiteSpace(name))
            {
                name = MediaGetUniqueFileName(type);
            }

            Android.Net.Uri mediaFileUri;
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                string directoryDownloads = Android.OS.Environment.DirectoryDownloads;
                Java.IO.File mediaStorageDir = saveToAlbum
                    ? Android.OS.Environment.GetExternalStoragePublicDirectory(directoryDownloads)
                    : context.GetExternalFilesDir(directoryDownloads);

                using (Java.IO.File mediaStorageAndSubDir = new Java.IO.File(mediaStorageDir, subdir))
                {
                    // Only a newly created non-album folder gets a .nomedia marker; if Mkdirs
                    // fails, an IOException is thrown.
                    if (!mediaStorageAndSubDir.Exists())
                    {
                        if (!mediaStorageAndSubDir.Mkdirs())
                        {
                            throw new IOException("Couldn't create directory, have you added the WRITE_EXTERNAL_STORAGE permission?");
                        }

                        if (!saveToAlbum)
                        {
                            using (Java.IO.File nomedia = new Java.IO.File(mediaStorageAndSubDir, ".nomedia"))
                            {
                                nomedia.CreateNewFile();
                            }
                        }
                    }
                    mediaFileUri = Android.Net.Uri.FromFile(new Java.IO.File(GetUniquePath(mediaStorageAndSubDir.Path, name, type)));
                }
            }
            else
            {
                string directoryDownloads = Android.OS.Environment.DirectoryDownloads;
                Java.IO.File mediaStorageDir = context.GetExternalFilesDir(directoryDownloads);

                using (var storageDir = new Java.IO.File(mediaStorageDir, subdir))
                {
                    // Mkdirs and the .nomedia creation run on every call here; both leave an
                    // existing folder or file as it is.
                    storageDir.Mkdirs();
                    if (!saveToAlbum)
                    {
                        using (Java.IO.File nomedia = new Java.IO.File(storageDir, ".nomedia"))
                        {
                            nomedia.CreateNewFile();
                        }
                    }
                    mediaFileUri = Android.Net.Uri.FromFile(new Java.IO.File(GetUniquePath(storageDir.Path, name, type)));
                }

                // For album saves, the file Uri is replaced by the MediaStore images Uri with the
                // name appended.
                if (saveToAlbum)
                {
                    mediaFileUri = MediaStore.Images.Media.ExternalContentUri;
                    mediaFileUri = Android.Net.Uri.WithAppendedPath(mediaFileUri, name);
                }
            }

            return mediaFileUri;
        }
        /// <summary>
        /// Keeps the name's extension, or falls back to the type's, then adds _1, _2 and so on
        /// until no file with that name exists. For example, if scan.pdf is taken the result is
        /// scan_1.pdf, and if that is taken too, scan_2.pdf.
        /// </summary>
        private static string GetUniquePath(string folder, string name, MediaPickFilesType type)
        {
            string ext = Path.GetExtension(name);
            if (ext == string.Empty)
            {
                ext = MediaGetExtension(type);
            }

            name = Path.GetFileNameWithoutExtension(name);

            string nname = name + ext;
            int i = 1;
            while (System.IO.File.Exists(Path.Combine(folder, nname)))
            {
                nname = name + "_" + (i++) + ext;
            }

            return Path.Combine(folder, nname);
        }

        private void _MediaBackup()
        {
        }

        #endregion

        #region Zebra

        private ZebraReceiver iZebra;
        /// <summary>
        /// Creates the receiver once and registers it only on matching devices; on other devices
        /// nothing happens.
        /// </summary>
        private void ZebraInit()
        {
            try
            {
                if (ZebraReceiver.IsZebraDevice)
                {
                    if (iZebra == null)
                    {
                        iZebra = new ZebraReceiver();
                    }
                    iZebra.Start(ZebraCallback, MainActivity.Instance);
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Receives each decoded scan from ZebraReceiver, already on the UI thread, and passes its
        /// fields on.
        /// </summary>
        public void ZebraCallback(ZebraReceiver.ZebraCode iCode)
        {
            try
            {
                ZebraBarcode(iCode.data, iCode.type, iCode.source);
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        #endregion

        #region MessageSender

        /// <summary>
        /// Routes ZebraBarcodeCallBack messages from any IMessageSender into ZebraBarcodeCallBack
        /// on this activity.
        /// </summary>
        public void MessageSenderSubscribe()
        {
            try
            {
                MessagingCenter.Subscribe<IMessageSender, string>(this, MessageSender.ZebraBarcodeCallBack.ToString(), (sender, arg) =>
                {
                    ZebraBarcodeCallBack(arg);
                });
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Joins the fields with ~, e.g. data 123, type EAN13 and source scanner give
        /// 123~EAN13~scanner. The message is sent on the main thread, posted there first when the
        /// call comes from another thread.
        /// </summary>
        public void ZebraBarcode(string data, string type, string source)
        {
            try
            {
                if (Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread())
                {
                    MessagingCenter.Send<IMessageSender, string>(this, MessageSender.ZebraBarcodeCallBack.ToString(), data + "~" + type + "~" + source);
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        MessagingCenter.Send<IMessageSender, string>(this, MessageSender.ZebraBarcodeCallBack.ToString(), data + "~" + type + "~" + source);
                    });
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        public void ZebraBarcodeCallBack(string arg)
        {
        }

        #endregion

        #region KeyboardEvent

        /// <summary>
        /// Each key goes to the Forms keyboard dependency before default handling; UnicodeChar is 0
        /// for keys with no character. If anything throws, the key is reported as not handled.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            try
            {
                DependencyService.Get<IKeyboardEventDependency>().OnKeyDown(new KeyboardEventArgs { KeyChar = (char)e.UnicodeChar });
                return base.OnKeyDown(keyCode, e);
            }
            catch (Exception e2)
            {
                Utility.WriteError(e2.ToString());
            }
            return false;
        }

        /// <summary>
        /// Works like OnKeyDown, but for key releases.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                DependencyService.Get<IKeyboardEventDependency>().OnKeyUp(new KeyboardEventArgs { KeyChar = (char)e.UnicodeChar });
                return base.OnKeyUp(keyCode, e);
            }
            catch (Exception e2)
            {
                Utility.WriteError(e2.ToString());
            }
            return false;
        }

        #endregion

        #region NFC

        /// <summary>
        /// Forwards each new intent to the NFC plugin so that tag events delivered to the running
        /// activity reach it.
        /// </summary>
        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            CrossNFC.OnNewIntent(intent);
        }

        #endregion
    }
}
