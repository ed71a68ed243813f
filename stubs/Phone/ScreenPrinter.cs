// Stand-in phone: what is on the screen. Walks the visible page (and the menu when open), names its elements
// and prints them as plain text, one element a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace StandIn
{
    public class ScreenPrinter
    {
        public Page Page;
        public FlyoutPage Menu;
        public List<MenuItem> ContextMenu;
        readonly Dictionary<object, string> names = new Dictionary<object, string>();

        public ScreenPrinter(List<MenuItem> contextMenu = null)
        {
            Page = Screen.VisiblePage();
            FlyoutPage master = Screen.Root as FlyoutPage;
            if (master != null && master.IsPresented && Screen.Root.Navigation.ModalStack.Count == 0)
            {
                Menu = master;
            }
            ContextMenu = contextMenu;
            AddNames(Page);
            AddNames(Menu?.Master);
        }

        // The x:Name of an element: its StyleId, else the page's field that holds it (pages built in code).
        void AddNames(Page page)
        {
            for (Type t = page?.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(page);
                    if ((value is Element || value is MenuItem) && !names.ContainsKey(value) && !f.Name.Contains("<"))
                    {
                        names[value] = f.Name;
                    }
                }
            }
        }

        public string NameOf(object e)
        {
            string name = (e as Element)?.StyleId;
            if (string.IsNullOrEmpty(name))
            {
                names.TryGetValue(e, out name);
            }
            return name;
        }

        public static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ListView _:
                    return new Element[0];
                case ViewCell cell:
                    return cell.View == null ? new Element[0] : new Element[] { cell.View };
                case ContentPage page:
                    return page.Content == null ? new Element[0] : new Element[] { page.Content };
                case ScrollView scroll:
                    return scroll.Content == null ? new Element[0] : new Element[] { scroll.Content };
                case ContentView content:
                    return content.Content == null ? new Element[0] : new Element[] { content.Content };
                case Layout<View> layout:
                    return layout.Children.ToList();
                // Any other container, such as a TableView, gives no children here, so nothing
                // inside it is printed. On a phone its contents are still drawn.
                default:
                    return new Element[0];
            }
        }

        public static bool Visible(Element e)
        {
            return !(e is VisualElement v) || v.IsVisible;
        }

        // Visible elements of a root in tree order (not into list rows).
        public static IEnumerable<Element> Walk(Element root)
        {
            if (root == null || !Visible(root))
            {
                yield break;
            }
            yield return root;
            foreach (Element child in Children(root))
            {
                foreach (Element e in Walk(child))
                {
                    yield return e;
                }
            }
        }

        public IEnumerable<Element> All()
        {
            return Walk(Page).Concat(Walk(Menu?.Master));
        }

        // Toolbar items of the visible page and of the NavigationPages around it.
        public List<ToolbarItem> Toolbar()
        {
            List<ToolbarItem> items = new List<ToolbarItem>();
            for (Element e = Page; e != null; e = e.Parent)
            {
                if (e is Page p)
                {
                    items.AddRange(p.ToolbarItems);
                }
            }
            return items;
        }

        public static string LabelText(Label label)
        {
            if (label.Text == null && label.FormattedText != null)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }
            return label.Text ?? "";
        }

        // The text a person reads on an element, to find it by.
        public static string TextOf(object e)
        {
            switch (e)
            {
                case Label l: return LabelText(l);
                case Button b: return b.Text;
                case MenuItem m: return m.Text;
                default: return null;
            }
        }

        // A list row as its template shows it: the cell's visible labels.
        public static string RowText(Cell cell)
        {
            if (cell is TextCell text)
            {
                return string.Join(" | ", new[] { text.Text, text.Detail }.Where(s => !string.IsNullOrEmpty(s)));
            }
            return string.Join(" | ", Walk(cell).Select(e => e is Label l ? LabelText(l) : e is Switch sw ? (sw.IsToggled ? "on" : "off") : "").Where(s => s != ""));
        }

        public string Print()
        {
            StringBuilder sb = new StringBuilder();
            if (Page == null)
            {
                return "== (no page) ==\n" + Dialogs();
            }
            sb.Append("== " + (string.IsNullOrEmpty(Page.Title) ? "" : Page.Title + " ") + "(" + Page.GetType().Name + ") ==\n");
            if (Page.Parent is NavigationPage navigation)
            {
                sb.Append("Bar: " + navigation.BarBackgroundColor + "\n");
            }
            List<ToolbarItem> toolbar = Toolbar();
            if (toolbar.Count > 0)
            {
                sb.Append("Toolbar: " + string.Join(" | ", toolbar.Select(t => t.Text)) + "\n");
            }
            foreach (Element e in Walk(Page))
            {
                Line(sb, e);
            }
            if (Menu != null)
            {
                sb.Append("-- menu --\n");
                foreach (Element e in Walk(Menu.Master))
                {
                    Line(sb, e);
                }
            }
            if (ContextMenu != null)
            {
                sb.Append("Context: " + string.Join(" | ", ContextMenu.Select(m => m.Text)) + "\n");
            }
            return sb.ToString() + Dialogs();
        }

        static string Dialogs()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Dialog d in Dialog.Open)
            {
                sb.Append("!! " + d.Title + ":");
                if (!string.IsNullOrEmpty(d.Message))
                {
                    sb.Append(" " + d.Message.Replace("\n", " "));
                }
                if (d.Kind == "prompt")
                {
                    sb.Append(" \"" + d.Text + "\"");
                }
                foreach (string b in d.Buttons)
                {
                    sb.Append(" [" + b + "]");
                }
                sb.Append("\n");
            }
            return sb.ToString();
        }

        static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\n", " ") + "\"";
        }

        void Line(StringBuilder sb, Element e)
        {
            string name = NameOf(e);
            string n = string.IsNullOrEmpty(name) ? "" : "[" + name + "]";
            string line;
            string rows = "";
            switch (e)
            {
                case Label l:
                    line = "Label" + n + " " + Quote(LabelText(l));
                    break;
                case Entry en:
                    line = "Entry" + n + " " + (string.IsNullOrEmpty(en.Text) ? "(" + en.Placeholder + ")" : Quote(en.IsPassword ? new string('*', en.Text.Length) : en.Text));
                    break;
                case InputView i:
                    line = e.GetType().Name + n + " " + (string.IsNullOrEmpty(i.Text) ? "(" + i.Placeholder + ")" : Quote(i.Text));
                    break;
                case Button b:
                    line = "Button" + n + " " + (string.IsNullOrEmpty(b.Text) ? "(" + (b.ImageSource as FileImageSource)?.File + ")" : Quote(b.Text));
                    break;
                case Switch s:
                    line = "Switch" + n + (s.IsToggled ? " on" : " off");
                    break;
                case Picker p:
                    string selected = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                    line = "Picker" + n + " " + Quote(selected) + (string.IsNullOrEmpty(p.Title) ? "" : " (" + p.Title + ")");
                    break;
                case DatePicker d:
                    // The date is always printed as dd.MM.yyyy, and DatePicker.Format is ignored.
                    // A Xamarin.Forms DatePicker shows its date in that Format, which defaults to
                    // "d".
                    line = "DatePicker" + n + " " + d.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                    break;
                case TimePicker t:
                    // The time is always printed as hh:mm, and TimePicker.Format is ignored. A
                    // Xamarin.Forms TimePicker shows its time in that Format, which defaults to
                    // "t".
                    line = "TimePicker" + n + " " + t.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                    break;
                case Frame f when name != null:
                    line = "Frame" + n + " " + f.BackgroundColor;
                    break;
                case Image i:
                    string file = i.Source is StreamImageSource ? "stream" : (i.Source as FileImageSource)?.File;
                    line = "Image" + n + (string.IsNullOrEmpty(file) ? "" : " (" + System.IO.Path.GetFileName(file) + ")");
                    break;
                case ActivityIndicator a:
                    line = a.IsRunning ? "Busy" + n : null;
                    break;
                case SignaturePadView pad:
                    line = "SignaturePad" + n + (pad.IsBlank ? " blank" : " signed");
                    break;
                case ZXingScannerView scanner:
                    line = "Scanner" + n + (scanner.IsAnalyzing ? " scanning" : "") + (scanner.Options?.UseFrontCameraIfAvailable == true ? " (front camera)" : "");
                    break;
                case ListView list:
                    IReadOnlyList<Cell> cells = list.CreateRowCells();
                    line = "ListView" + n + " " + cells.Count + " rows" + (list.IsRefreshing ? " refreshing" : "");
                    for (int i = 0; i < cells.Count; i++)
                    {
                        rows += "  #" + i + " " + RowText(cells[i]) + "\n";
                    }
                    break;
                default:
                    line = null;
                    break;
            }
            if (line != null)
            {
                sb.Append(line + (e is VisualElement v && !v.IsEnabled ? " (disabled)" : "") + "\n" + rows);
            }
        }
    }
}
