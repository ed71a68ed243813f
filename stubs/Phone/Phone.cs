// Stand-in phone: plays Android's part for Titan. Starts MainActivity on a pumped main loop, turns each command line
// into what a person does at the phone (touches, typing, keys, scanner broadcasts, activity results) and returns the
// screen as text. Used by Program.Main and in-process by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Plugin.Media;
using Plugin.NFC;
using SignaturePad.Forms;
using Titan.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace StandIn
{
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message)
        {
        }
    }

    public class Phone
    {
        public MainActivity Activity { get; private set; }
        public string Home { get; private set; }
        public bool Ended { get { return quit || Activity == null || Activity.IsFinishing; } }
        // The "?? ..." line of the last command (null when it went through).
        public string LastError { get; private set; }
        bool quit;
        string mediaOpen;
        List<Xamarin.Forms.MenuItem> contextMenu;

        // home: the app's data folder (sets TITAN_HOME); null keeps TITAN_HOME, else LocalApplicationData.
        public Phone(string home = null)
        {
            if (home != null)
            {
                Environment.SetEnvironmentVariable("TITAN_HOME", home);
            }
        }

        public string Start()
        {
            Home = Environment.GetEnvironmentVariable("TITAN_HOME");
            if (string.IsNullOrEmpty(Home))
            {
                Home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            }
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            // TITAN_NETWORK=off: the phone starts with no connection (switched on later with "network on").
            Connectivity.SetNetworkAccess(Environment.GetEnvironmentVariable("TITAN_NETWORK") == "off" ? NetworkAccess.None : NetworkAccess.Internet);
            MainLoop.Install();
            MainLoop.Reset();
            Android.App.Activity.Started.Clear();
            PhoneLog.TakeAll();
            quit = false;
            mediaOpen = null;
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            Activity.PerformResume();
            return Settle(null);
        }

        public string Screen()
        {
            string waiting = Waiting();
            return new ScreenPrinter(contextMenu).Print() + (waiting == null ? "" : "-- " + waiting + " --\n");
        }

        // Another app in front of Titan, waiting for the person: the camera or gallery (photo FILE), a file chooser (files FILE...).
        string Waiting()
        {
            int chooser = Android.App.Activity.Started.FindLastIndex(s => s.requestCode >= 0);
            return mediaOpen ?? (chooser >= 0 ? "file chooser open (" + string.Join(" ", Offers(Android.App.Activity.Started[chooser].intent)) + ")" : null);
        }

        // The MIME types a chooser offers (GET_CONTENT's type, or its EXTRA_MIME_TYPES), and the type of a file by its extension.
        static string[] Offers(Intent intent)
        {
            Intent target = intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent;
            return target.GetStringArrayExtra(Intent.ExtraMimeTypes) ?? new[] { target.Type ?? "*/*" };
        }

        static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif", [".mp3"] = "audio/mpeg",
            [".wav"] = "audio/wav", [".mp4"] = "video/mp4", [".pdf"] = "application/pdf", [".doc"] = "application/msword",
            [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", [".ppt"] = "application/vnd.ms-powerpoint",
            [".pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation", [".xls"] = "application/vnd.ms-excel",
            [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", [".zip"] = "application/zip",
        };

        public string Do(string commandLine)
        {
            string error = null;
            List<Xamarin.Forms.MenuItem> menuOpen = contextMenu;
            contextMenu = null;
            try
            {
                Run(commandLine.Trim(), menuOpen);
            }
            catch (PhoneException e)
            {
                error = "?? " + e.Message;
            }
            catch (Exception e)
            {
                error = "?? " + e;
            }
            LastError = error;
            return Settle(error);
        }

        // Runs the loop until the app is idle. Work waiting for the person (an alert, the camera, a file chooser, awaited
        // in an async void handler) keeps the loop's work counter up, so it also counts as idle.
        string Settle(string error)
        {
            StringBuilder sb = new StringBuilder();
            Stopwatch total = Stopwatch.StartNew();
            while (true)
            {
                Stopwatch step = Stopwatch.StartNew();
                MainLoop.RunUntilIdle(300);
                bool idle = step.ElapsedMilliseconds < 300;
                foreach (string line in PhoneLog.TakeAll())
                {
                    sb.Append(">> " + line + "\n");
                    if (line == "camera open" || line == "gallery open")
                    {
                        mediaOpen = line;
                    }
                }
                if (idle || Dialog.Open.Count > 0 || Waiting() != null || total.ElapsedMilliseconds >= 10000)
                {
                    break;
                }
            }
            if (error != null)
            {
                sb.Append(error + "\n");
            }
            return sb + Screen();
        }

        static string First(ref string rest)
        {
            rest = rest.Trim();
            int space = rest.IndexOf(' ');
            string first = space < 0 ? rest : rest.Substring(0, space);
            rest = space < 0 ? "" : rest.Substring(space + 1).Trim();
            return first;
        }

        // Commands that touch the page (an open dialog covers it).
        static readonly string[] Touches = { "tap", "type", "enter", "pick", "toggle", "date", "time", "row", "pull", "hold", "menu", "sign" };

        void Run(string line, List<Xamarin.Forms.MenuItem> menuOpen)
        {
            string rest = line;
            string verb = First(ref rest).ToLowerInvariant();
            if (Array.IndexOf(Touches, verb) >= 0)
            {
                if (Dialog.Open.Count > 0)
                {
                    throw new PhoneException("a dialog is open (answer or back)");
                }
                if (Waiting() != null)
                {
                    throw new PhoneException(Waiting() + " (photo FILE / files FILE...)");
                }
                Activity.PerformUserInteraction();
            }
            else if (verb == "answer" || verb == "back")
            {
                Activity.PerformUserInteraction();
            }
            switch (verb)
            {
                case "":
                case "show":
                    break;
                case "tap":
                    Tap(rest, menuOpen);
                    break;
                case "type":
                    {
                        InputView input = Find<InputView>(First(ref rest));
                        input.Focus();
                        input.Text = rest;
                        input.Unfocus();
                        break;
                    }
                case "enter":
                    {
                        VisualElement input = Find<VisualElement>(rest);
                        if (input is Entry entry)
                        {
                            entry.SendCompleted();
                        }
                        else if (input is SearchBar search)
                        {
                            search.OnSearchButtonPressed();
                        }
                        else
                        {
                            throw new PhoneException("not an entry: " + rest);
                        }
                        break;
                    }
                case "pick":
                    {
                        Picker picker = Find<Picker>(First(ref rest));
                        IList<string> items = picker.Items;
                        int index = IndexOf(items, rest);
                        if (index < 0 && (!int.TryParse(rest, out index) || index < 0 || index >= items.Count))
                        {
                            throw new PhoneException("no item " + rest + " in " + string.Join(" | ", items));
                        }
                        picker.Focus();
                        picker.SelectedIndex = index;
                        picker.Unfocus();
                        break;
                    }
                case "toggle":
                    {
                        // toggle NAME, or toggle LIST ROW: the switch in that list row
                        string row = rest, name = First(ref row);
                        ScreenPrinter screen = new ScreenPrinter();
                        ListView list = row.Length == 0 ? null : screen.All().OfType<ListView>().FirstOrDefault(l => screen.NameOf(l) == name);
                        Switch sw = list == null ? Find<Switch>(rest) : ScreenPrinter.Walk(list.CreateRowCells()[RowIndex(list, row)]).OfType<Switch>().FirstOrDefault()
                            ?? throw new PhoneException("no switch in row " + row + " of " + name);
                        sw.IsToggled = !sw.IsToggled;
                        break;
                    }
                case "date":
                    {
                        DatePicker picker = Find<DatePicker>(First(ref rest));
                        picker.Focus();
                        picker.Date = DateTime.ParseExact(rest, "d.M.yyyy", CultureInfo.InvariantCulture);
                        picker.Unfocus();
                        break;
                    }
                case "time":
                    {
                        TimePicker picker = Find<TimePicker>(First(ref rest));
                        picker.Focus();
                        picker.Time = DateTime.ParseExact(rest, "H:mm", CultureInfo.InvariantCulture).TimeOfDay;
                        picker.Unfocus();
                        break;
                    }
                case "row":
                    {
                        ListView list = Find<ListView>(First(ref rest));
                        list.NotifyRowTapped(RowIndex(list, rest));
                        break;
                    }
                case "pull":
                    // pull LIST: pull to refresh
                    Find<ListView>(rest).BeginRefresh();
                    break;
                case "hold":
                    {
                        ListView list = Find<ListView>(First(ref rest));
                        Cell cell = list.CreateRowCells()[RowIndex(list, rest)];
                        contextMenu = cell.ContextActions.ToList();
                        if (contextMenu.Count == 0)
                        {
                            contextMenu = null;
                            throw new PhoneException("the row has no context actions");
                        }
                        break;
                    }
                case "answer":
                    Answer(rest);
                    break;
                case "back":
                    Activity.PerformBackPressed();
                    break;
                case "menu":
                    {
                        FlyoutPage master = Xamarin.Forms.Internals.Screen.Root as FlyoutPage;
                        if (master == null)
                        {
                            throw new PhoneException("no menu on this screen");
                        }
                        master.IsPresented = !master.IsPresented;
                        break;
                    }
                case "scan":
                    {
                        Intent intent = new Intent("sk.eldalin.TITAN");
                        intent.PutExtra("com.symbol.datawedge.data_string", First(ref rest));
                        intent.PutExtra("com.symbol.datawedge.label_type", rest == "" ? "LABEL-TYPE-CODE128" : rest);
                        intent.PutExtra("com.symbol.datawedge.source", "scanner");
                        Android.App.Application.Context.SendBroadcast(intent);
                        break;
                    }
                case "keys":
                    foreach (char c in rest)
                    {
                        Key(c);
                    }
                    Key('\n');
                    break;
                case "nfc":
                    if (!((NFCImplementation)CrossNFC.Current).Simulate(rest))
                    {
                        throw new PhoneException("nothing listens for NFC tags");
                    }
                    break;
                case "camera":
                    if (ZXingScannerView.Simulate(rest) == 0)
                    {
                        throw new PhoneException("no camera scanner is open");
                    }
                    break;
                case "photo":
                    Photo(rest);
                    break;
                case "files":
                    Files(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "sign":
                    {
                        SignaturePadView pad = new ScreenPrinter().All().OfType<SignaturePadView>().FirstOrDefault();
                        if (pad == null)
                        {
                            throw new PhoneException("no signature pad on this screen");
                        }
                        pad.DrawStroke();
                        break;
                    }
                case "network":
                    if (rest != "on" && rest != "off")
                    {
                        throw new PhoneException("network on|off");
                    }
                    Connectivity.SetNetworkAccess(rest == "off" ? NetworkAccess.None : NetworkAccess.Internet);
                    break;
                case "gps":
                    {
                        double lat = double.Parse(First(ref rest), CultureInfo.InvariantCulture);
                        Geolocation.SetLocation(lat, double.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    }
                case "wait":
                    MainLoop.Wait(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    quit = true;
                    break;
                default:
                    throw new PhoneException("unknown command: " + verb);
            }
        }

        static bool Same(string a, string b)
        {
            return a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static int IndexOf(IList<string> texts, string text)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                if (texts[i] == text)
                {
                    return i;
                }
            }
            for (int i = 0; i < texts.Count; i++)
            {
                if (Same(texts[i], text))
                {
                    return i;
                }
            }
            return -1;
        }

        // An element on the screen by x:Name, else by its text, else the first one after a label with that text.
        T Find<T>(string name) where T : class
        {
            ScreenPrinter screen = new ScreenPrinter();
            List<Element> elements = screen.All().ToList();
            List<T> all = elements.OfType<T>().ToList();
            int label = elements.FindIndex(e => e is Label l && Same(ScreenPrinter.LabelText(l), name));
            T found = all.FirstOrDefault(e => screen.NameOf(e) == name)
                ?? all.FirstOrDefault(e => ScreenPrinter.TextOf(e) == name)
                ?? all.FirstOrDefault(e => Same(ScreenPrinter.TextOf(e), name))
                ?? (label < 0 ? null : elements.Skip(label).OfType<T>().FirstOrDefault());
            if (found == null)
            {
                throw new PhoneException("no " + typeof(T).Name + " " + name + " on this screen");
            }
            for (Element e = found as Element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsEnabled || e is InputView i && i.IsReadOnly)
                {
                    throw new PhoneException("disabled: " + name);
                }
            }
            return found;
        }

        void Tap(string target, List<Xamarin.Forms.MenuItem> menuOpen)
        {
            ScreenPrinter screen = new ScreenPrinter();
            List<Xamarin.Forms.MenuItem> items = (menuOpen ?? new List<Xamarin.Forms.MenuItem>()).Concat(screen.Toolbar()).ToList();
            Xamarin.Forms.MenuItem item = items.FirstOrDefault(m => screen.NameOf(m) == target || m.Text == target) ?? items.FirstOrDefault(m => Same(m.Text, target));
            if (item != null)
            {
                if (!item.IsEnabled)
                {
                    throw new PhoneException("disabled: " + target);
                }
                item.Activate();
                return;
            }
            List<Element> all = screen.All().ToList();
            Element e = all.FirstOrDefault(x => screen.NameOf(x) == target)
                ?? all.FirstOrDefault(x => ScreenPrinter.TextOf(x) == target)
                ?? all.FirstOrDefault(x => Same(ScreenPrinter.TextOf(x), target));
            // tap LIST ROW: the button (or view with a tap gesture) in that list row
            string row = target, name = First(ref row);
            ListView rows = e != null || row.Length == 0 ? null : all.OfType<ListView>().FirstOrDefault(l => screen.NameOf(l) == name);
            if (rows != null)
            {
                e = ScreenPrinter.Walk(rows.CreateRowCells()[RowIndex(rows, row)]).FirstOrDefault(x => x is Button || x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            }
            if (e == null)
            {
                throw new PhoneException("nothing to tap: " + target);
            }
            for (Element x = e; x != null && !(x is Page); x = x.Parent)
            {
                if (x is VisualElement v && !v.IsEnabled)
                {
                    throw new PhoneException("disabled: " + target);
                }
                if (x is Button button)
                {
                    button.SendClicked();
                    return;
                }
                TapGestureRecognizer tap = (x as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)x);
                    return;
                }
            }
            throw new PhoneException("not tappable: " + target);
        }

        static int RowIndex(ListView list, string row)
        {
            IReadOnlyList<Cell> cells = list.CreateRowCells();
            List<string> texts = cells.Select(ScreenPrinter.RowText).ToList();
            int index = IndexOf(texts, row);
            if (index < 0)
            {
                index = texts.FindIndex(t => t.Split(" | ").Any(part => Same(part, row)));
            }
            if (index < 0)
            {
                index = texts.FindIndex(t => t.IndexOf(row, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            if (index < 0 && (!int.TryParse(row, out index) || index < 0 || index >= cells.Count))
            {
                throw new PhoneException("no row " + row + " in " + list.StyleId + " (" + cells.Count + " rows)");
            }
            return index;
        }

        void Answer(string text)
        {
            Dialog dialog = Dialog.Open.LastOrDefault();
            if (dialog == null)
            {
                throw new PhoneException("no dialog is open");
            }
            int index = IndexOf(dialog.Buttons, text);
            if (index < 0)
            {
                if (dialog.Kind != "prompt")
                {
                    throw new PhoneException("no button " + text + " in " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
                }
                dialog.Text = text;
                index = 0;
            }
            dialog.Answer(dialog.Buttons[index]);
        }

        // A USB/HID reader types the character: its key events (Shift around shifted ones) with Android's key codes.
        void Key(char c)
        {
            KeyEvent[] events = KeyCharacterMap.Load(KeyCharacterMap.VirtualKeyboard).GetEvents(new[] { c });
            if (events == null)
            {
                throw new PhoneException("no key types " + c);
            }
            foreach (KeyEvent e in events)
            {
                if (e.Action == KeyEventActions.Down)
                {
                    Activity.PerformKeyDown(e.KeyCode, e);
                }
                else
                {
                    Activity.PerformKeyUp(e.KeyCode, e);
                }
            }
        }

        // The camera app returns the photo (none: the person backs out): Plugin.Media's next result, and any camera
        // intent the activity started.
        void Photo(string file)
        {
            string path = file == "" ? null : Path.GetFullPath(file);
            if (path != null && !File.Exists(path))
            {
                throw new PhoneException("no file " + path);
            }
            mediaOpen = null;
            MediaStandIn.NextPhoto = path;
            int started = Android.App.Activity.Started.FindLastIndex(s => s.intent.Action == "android.media.action.IMAGE_CAPTURE");
            if (started >= 0)
            {
                int requestCode = Android.App.Activity.Started[started].requestCode;
                Android.App.Activity.Started.RemoveAt(started);
                Intent result = new Intent();
                if (path != null)
                {
                    result.SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
                }
                Activity.PerformActivityResult(requestCode, path == null ? Result.Canceled : Result.Ok, path == null ? null : result);
            }
        }

        // The file chooser returns these files (none: the person backs out) to the last chooser the activity started.
        void Files(string[] files)
        {
            int started = Android.App.Activity.Started.FindLastIndex(s => s.requestCode >= 0
                && (s.intent.Action == Intent.ActionChooser || s.intent.Action == Intent.ActionGetContent));
            if (started < 0)
            {
                throw new PhoneException("no file chooser is open");
            }
            int requestCode = Android.App.Activity.Started[started].requestCode;
            if (files.Length == 0)
            {
                Android.App.Activity.Started.RemoveAt(started);
                Activity.PerformActivityResult(requestCode, Result.Canceled, null);
                return;
            }
            List<Android.Net.Uri> uris = new List<Android.Net.Uri>();
            foreach (string file in files)
            {
                string path = Path.GetFullPath(file);
                if (!File.Exists(path))
                {
                    throw new PhoneException("no file " + path);
                }
                string type = MimeTypes.TryGetValue(Path.GetExtension(path).ToLowerInvariant(), out string known) ? known : "application/octet-stream";
                if (!Offers(Android.App.Activity.Started[started].intent).Any(o => o == "*/*" || o == type || (o.EndsWith("/*") && type.StartsWith(o.TrimEnd('*')))))
                {
                    throw new PhoneException("the chooser does not offer " + Path.GetFileName(path) + " (" + type + ")");
                }
                uris.Add(Android.Net.Uri.FromFile(new Java.IO.File(path)));
            }
            Android.App.Activity.Started.RemoveAt(started);
            Intent result = new Intent();
            if (uris.Count == 1)
            {
                result.SetData(uris[0]);
            }
            else
            {
                ClipData clip = new ClipData("files", new string[0], new ClipData.Item(uris[0]));
                foreach (Android.Net.Uri uri in uris.Skip(1))
                {
                    clip.AddItem(new ClipData.Item(uri));
                }
                result.ClipData = clip;
            }
            Activity.PerformActivityResult(requestCode, Result.Ok, result);
        }
    }
}
