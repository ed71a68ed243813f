// Stand-in for Plugin.Media (Xam.Plugin.Media): the camera and the gallery give the photo the stand-in phone gives in MediaStandIn.NextPhoto.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Internals;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken));

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default(CancellationToken));
    }

    /// <summary>
    /// This stub keeps only the path, unlike the real MediaFile, which also offers GetStream,
    /// AlbumPath and Dispose.
    /// </summary>
    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class StoreMediaOptions
    {
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public static class MediaStandIn
    {
        static string next;
        static TaskCompletionSource<string> open;

        // Hook for the phone: the file the camera or the gallery gives. An open camera or gallery gets it at once (null = the person
        // backs out); otherwise the next one opened gives it without waiting.
        public static string NextPhoto
        {
            get => next;
            set
            {
                TaskCompletionSource<string> waiting = open;
                open = null;
                if (waiting != null)
                {
                    waiting.SetResult(value);
                }
                else
                {
                    next = value;
                }
            }
        }

        internal static Task<string> Open(string what)
        {
            string path = next;
            next = null;
            if (path != null)
            {
                return Task.FromResult(path);
            }
            PhoneLog.Write(what + " open");
            open = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return open.Task;
        }
    }

    internal sealed class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Fixed to true in this stub, whereas the real plugin reports whether the device has a
        /// camera and can take or pick photos.
        /// </summary>
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        // Stored in the app's Pictures folder under the asked name (made unique); SaveToAlbum also puts a copy in the public album.
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken))
        {
            string source = await MediaStandIn.Open("camera");
            if (source == null)
            {
                return null;
            }
            string name = string.IsNullOrEmpty(options?.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".jpg" : options.Name;
            string path = CopyUnique(source, global::Android.OS.Environment.Folder("external", "Pictures"), name);
            if (options?.SaveToAlbum == true)
            {
                CopyUnique(source, global::Android.OS.Environment.Folder("public", "Pictures"), name);
            }
            return new MediaFile(path);
        }

        // The picked file is copied into the app's Pictures/temp folder.
        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default(CancellationToken))
        {
            string source = await MediaStandIn.Open("gallery");
            if (source == null)
            {
                return null;
            }
            string path = CopyUnique(source, global::Android.OS.Environment.Folder("external", "Pictures", "temp"), Path.GetFileName(source));
            return new MediaFile(path);
        }

        static string CopyUnique(string source, string folder, string name)
        {
            string path = Path.Combine(folder, name);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            }
            File.Copy(source, path);
            return path;
        }
    }
}
