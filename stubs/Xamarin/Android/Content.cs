// Stand-in for Xamarin.Android: Android.Content (Context with the app's package and resources, intents, broadcast receivers, a content resolver over local files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Database;
using Xamarin.Forms.Internals;

namespace Android.Content
{
    public abstract class Context
    {
        public abstract ContentResolver ContentResolver { get; }

        public abstract Android.Content.PM.PackageManager PackageManager { get; }

        public abstract string PackageName { get; }

        public abstract Android.Content.Res.Resources Resources { get; }

        public abstract Java.IO.File GetExternalFilesDir(string type);

        public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);

        public abstract void SendBroadcast(Intent intent);
    }

    public class ContextWrapper : Context
    {
        static readonly List<(ContextWrapper context, BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(ContextWrapper, BroadcastReceiver, IntentFilter)>();
        static readonly ContentResolver resolver = new ContentResolver();
        static readonly Android.Content.PM.PackageManager packageManager = new Android.Content.PM.PackageManager();
        static readonly Android.Content.Res.Resources resources = new Android.Content.Res.Resources();

        public override ContentResolver ContentResolver => resolver;

        public override Android.Content.PM.PackageManager PackageManager => packageManager;

        public override string PackageName => Android.Content.PM.AppManifest.Package;

        public override Android.Content.Res.Resources Resources => resources;

        public override Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(Android.OS.Environment.Folder("external", type ?? ""));
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((this, receiver, filter));
            }
            // Always null in this stub, which keeps no sticky broadcasts. Android returns the
            // first sticky intent matching the filter, if there is one.
            return null;
        }

        // Delivered later on the main thread, as Android does, to every receiver whose filter has the action.
        public override void SendBroadcast(Intent intent)
        {
            List<(ContextWrapper context, BroadcastReceiver receiver, IntentFilter filter)> matching;
            lock (receivers)
            {
                matching = receivers.Where(r => r.filter.HasAction(intent.Action)).ToList();
            }
            foreach (var r in matching)
            {
                MainLoop.Post(() => r.receiver.OnReceive(r.context, intent));
            }
        }

        internal void UnregisterReceivers()
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.context == this);
            }
        }
    }

    // content:// and file:// addresses name local files by their path.
    public class ContentResolver
    {
        internal ContentResolver()
        {
        }

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string path = LocalPath(uri);
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            Dictionary<string, object> row = new Dictionary<string, object>
            {
                ["_display_name"] = Path.GetFileName(path),
                ["_size"] = new FileInfo(path).Length,
                ["_data"] = path,
            };
            string[] columns = projection ?? row.Keys.ToArray();
            return new MatrixCursor(columns, columns.Select(c => row.TryGetValue(c, out object v) ? v : null).ToArray());
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = LocalPath(uri);
            try
            {
                return File.OpenRead(path ?? throw new FileNotFoundException("No content provider: " + uri));
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                throw new Java.IO.FileNotFoundException(e.Message);
            }
        }

        static string LocalPath(Android.Net.Uri uri)
        {
            return uri.Scheme == "file" || uri.Scheme == "content" ? uri.Path : null;
        }
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public virtual string Action { get; }

        public virtual Android.Net.Uri Data { get; private set; }

        public virtual string Type { get; private set; }

        public virtual ClipData ClipData { get; set; }

        public virtual ICollection<string> Categories { get; } = new List<string>();

        public virtual Intent SetData(Android.Net.Uri data)
        {
            // Any type set earlier is kept in this stub. Android's setData clears the type.
            Data = data;
            return this;
        }

        public virtual Intent SetType(string type)
        {
            // Any data set earlier is kept in this stub. Android's setType clears the data.
            Type = type;
            return this;
        }

        public virtual Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public virtual Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public virtual Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public virtual Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public virtual string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as string : null;
        }

        public virtual string[] GetStringArrayExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as string[] : null;
        }

        public virtual object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value : null;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent(ActionChooser);
            chooser.extras[ExtraIntent] = target;
            chooser.extras[ExtraTitle] = title;
            return chooser;
        }
    }

    public class IntentFilter
    {
        readonly string action;

        public IntentFilter(string action)
        {
            this.action = action;
        }

        public bool HasAction(string action)
        {
            return action != null && action == this.action;
        }
    }

    public class ClipData
    {
        readonly List<Item> items = new List<Item>();

        public ClipData(string label, string[] mimeTypes, Item item)
        {
            // label and mimeTypes are ignored in this stub. Android keeps them in the ClipData's
            // description.
            items.Add(item);
        }

        public int ItemCount => items.Count;

        public Item GetItemAt(int index)
        {
            return items[index];
        }

        public void AddItem(Item item)
        {
            items.Add(item);
        }

        public class Item
        {
            public Item(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Android.Net.Uri Uri { get; }
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}
