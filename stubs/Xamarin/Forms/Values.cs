// Stand-in for Xamarin.Forms: value types and enums (Color, Thickness, GridLength, LayoutOptions, Rectangle, Keyboard, ImageSource...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = -1 }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexWrap { NoWrap = 0, Wrap = 1, Reverse = 2 }
    public enum FlexDirection { Column = 0, ColumnReverse = 1, Row = 2, RowReverse = 3 }
    public enum FlexAlignContent { Stretch = 1, Center = 2, Start = 3, End = 4, SpaceBetween = 5, SpaceAround = 6, SpaceEvenly = 7 }
    public enum FlexAlignItems { Stretch = 1, Center = 2, Start = 3, End = 4 }
    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum MasterBehavior { Default, SplitOnLandscape, Split, Popover, SplitOnPortrait }
    public enum SeparatorVisibility { Default, None }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum TextAlignment { Start, Center, End }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum LayoutAlignment { Start, Center, End, Fill }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public struct Color : IEquatable<Color>
    {
        readonly bool _isSet;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            _isSet = true;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        static double Clamp(double v)
        {
            return v < 0 ? 0 : v > 1 ? 1 : v;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => !_isSet;

        public static Color Default => default(Color);

        public static Color FromRgb(int r, int g, int b) { return new Color(r / 255.0, g / 255.0, b / 255.0, 1); }
        public static Color FromRgba(int r, int g, int b, int a) { return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0); }
        public static Color FromRgb(double r, double g, double b) { return new Color(r, g, b, 1); }
        public static Color FromRgba(double r, double g, double b, double a) { return new Color(r, g, b, a); }

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB, with or without '#'.</summary>
        public static Color FromHex(string hex)
        {
            string h = (hex ?? "").Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
                h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length == 6)
                h = "FF" + h;
            uint v;
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return Default;
            return FromRgba((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
        }

        /// <summary>Color names (Red, WhiteSmoke...), hex, "Default".</summary>
        public static Color Parse(string value)
        {
            string v = (value ?? "").Trim();
            if (v.StartsWith("#", StringComparison.Ordinal))
                return FromHex(v);
            if (v.StartsWith("Color.", StringComparison.Ordinal))
                v = v.Substring(6);
            // Only the sixteen Color fields declared below are found by name, so names
            // Xamarin.Forms defines beyond them, such as Purple, fall through to FromHex and throw
            // here.
            FieldInfo f = typeof(Color).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color))
                return (Color)f.GetValue(null);
            if (string.Equals(v, "Default", StringComparison.OrdinalIgnoreCase))
                return Default;
            Color c = FromHex(v);
            if (c.IsDefault)
                throw new FormatException("Cannot convert \"" + value + "\" into Xamarin.Forms.Color");
            return c;
        }

        public string ToHex()
        {
            int a = (int)Math.Round(A * 255), r = (int)Math.Round(R * 255), g = (int)Math.Round(G * 255), b = (int)Math.Round(B * 255);
            return a == 255 ? string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b) : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
        }

        /// <summary>The color's name when it is a named color, else its hex; "Default" for the default color.</summary>
        public override string ToString()
        {
            // Gives a field name, hex or Default; Xamarin.Forms' Color.ToString gives a bracketed
            // list of the A, R, G, B, hue, saturation and luminosity values instead.
            if (IsDefault)
                return "Default";
            Color me = this;
            FieldInfo named = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(Color) && me.Equals((Color)f.GetValue(null)));
            return named != null ? named.Name : ToHex();
        }

        public bool Equals(Color other)
        {
            if (IsDefault || other.IsDefault)
                return IsDefault == other.IsDefault;
            return Math.Abs(R - other.R) < 1e-6 && Math.Abs(G - other.G) < 1e-6 && Math.Abs(B - other.B) < 1e-6 && Math.Abs(A - other.A) < 1e-6;
        }

        public override bool Equals(object obj) { return obj is Color c && Equals(c); }
        public override int GetHashCode() { return IsDefault ? -1 : ToHex().GetHashCode(); }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color WhiteSmoke = FromHex("#F5F5F5");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color DarkRed = FromHex("#8B0000");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color LightGreen = FromHex("#90EE90");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Yellow = FromHex("#FFFF00");
        public static readonly Color Orange = FromHex("#FFA500");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color DarkGray = FromHex("#A9A9A9");
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color Silver = FromHex("#C0C0C0");
        public static readonly Color SlateGray = FromHex("#708090");
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) { return new Thickness(uniformSize); }

        /// <summary>"5", "5, 0" (horizontal, vertical) or "l,t,r,b".</summary>
        public static Thickness Parse(string value)
        {
            double[] p = (value ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                default: throw new FormatException("Cannot convert \"" + value + "\" into Xamarin.Forms.Thickness");
            }
        }

        public bool Equals(Thickness o) { return Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom; }
        public override bool Equals(object obj) { return obj is Thickness t && Equals(t); }
        public override int GetHashCode() { return (Left, Top, Right, Bottom).GetHashCode(); }
        public static bool operator ==(Thickness a, Thickness b) { return a.Equals(b); }
        public static bool operator !=(Thickness a, Thickness b) { return !a.Equals(b); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom); }
    }

    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public GridLength(double value, GridUnitType type)
        {
            // Negative and NaN values are stored as given; the Xamarin.Forms constructor throws
            // ArgumentException for them.
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) { return new GridLength(absoluteValue); }

        /// <summary>"*", "2*", "Auto" or a number.</summary>
        public static GridLength Parse(string value)
        {
            string v = (value ?? "").Trim();
            if (string.Equals(v, "Auto", StringComparison.OrdinalIgnoreCase))
                return Auto;
            if (v.EndsWith("*", StringComparison.Ordinal))
                return v.Length == 1 ? Star : new GridLength(double.Parse(v.Substring(0, v.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        public bool Equals(GridLength o) { return Value == o.Value && GridUnitType == o.GridUnitType; }
        public override bool Equals(object obj) { return obj is GridLength g && Equals(g); }
        public override int GetHashCode() { return (Value, GridUnitType).GetHashCode(); }
        public override string ToString() { return IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture); }
    }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public static LayoutOptions Parse(string value)
        {
            string v = (value ?? "").Trim();
            if (v.StartsWith("LayoutOptions.", StringComparison.Ordinal))
                v = v.Substring(14);
            FieldInfo f = typeof(LayoutOptions).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f == null)
                throw new FormatException("Cannot convert \"" + value + "\" into Xamarin.Forms.LayoutOptions");
            return (LayoutOptions)f.GetValue(null);
        }

        public bool Equals(LayoutOptions o) { return Alignment == o.Alignment && Expands == o.Expands; }
        public override bool Equals(object obj) { return obj is LayoutOptions l && Equals(l); }
        public override int GetHashCode() { return (Alignment, Expands).GetHashCode(); }
        public override string ToString() { return Alignment + (Expands ? "AndExpand" : ""); }
    }

    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>"x,y,w,h"; the token AutoSize means AbsoluteLayout.AutoSize (-1).</summary>
        public static Rectangle Parse(string value)
        {
            double[] p = (value ?? "").Split(',').Select(s => s.Trim())
                .Select(s => s == "AutoSize" ? AbsoluteLayout.AutoSize : double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            if (p.Length != 4)
                throw new FormatException("Cannot convert \"" + value + "\" into Xamarin.Forms.Rectangle");
            return new Rectangle(p[0], p[1], p[2], p[3]);
        }

        public bool Equals(Rectangle o) { return X == o.X && Y == o.Y && Width == o.Width && Height == o.Height; }
        public override bool Equals(object obj) { return obj is Rectangle r && Equals(r); }
        public override int GetHashCode() { return (X, Y, Width, Height).GetHashCode(); }
        /// <summary>
        /// Gives "x,y,w,h", which Parse reads back; Xamarin.Forms' Rectangle.ToString gives the
        /// form {X=.. Y=.. Width=.. Height=..}.
        /// </summary>
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height); }
    }

    public class Keyboard
    {
        readonly string _name;

        Keyboard(string name)
        {
            _name = name;
        }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Plain { get; } = new Keyboard("Plain");

        public static Keyboard Parse(string value)
        {
            string v = (value ?? "").Trim();
            if (v.StartsWith("Keyboard.", StringComparison.Ordinal))
                v = v.Substring(9);
            PropertyInfo p = typeof(Keyboard).GetProperty(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null)
                throw new FormatException("Cannot convert \"" + value + "\" into Xamarin.Forms.Keyboard");
            return (Keyboard)p.GetValue(null);
        }

        public override string ToString() { return _name; }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        public static ImageSource FromStream(Func<Stream> stream)
        {
            // Calls the stream factory synchronously whenever Stream is invoked and ignores the
            // token; Xamarin.Forms runs it through Task.Run with the token.
            return new StreamImageSource { Stream = token => Task.FromResult(stream()) };
        }

        public static ImageSource FromUri(Uri uri)
        {
            // Relative URIs are accepted; Xamarin.Forms throws ArgumentException when the URI is
            // not absolute.
            return new UriImageSource { Uri = uri };
        }

        public static implicit operator ImageSource(string source)
        {
            Uri uri;
            return Uri.TryCreate(source, UriKind.Absolute, out uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        }

        public virtual bool IsEmpty => false;
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

        public string File { get { return (string)GetValue(FileProperty); } set { SetValue(FileProperty, value); } }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public override string ToString() { return File; }
        public static implicit operator FileImageSource(string file) { return (FileImageSource)FromFile(file); }
        public static implicit operator string(FileImageSource file) { return file?.File; }
    }

    public sealed class StreamImageSource : ImageSource
    {
        /// <summary>
        /// IsEmpty is not overridden, so it stays false even when Stream is null; in Xamarin.Forms
        /// a null Stream makes it true.
        /// </summary>
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override string ToString() { return "(stream)"; }
    }

    public sealed class UriImageSource : ImageSource
    {
        /// <summary>
        /// Likewise IsEmpty stays false with a null Uri, which Xamarin.Forms treats as empty.
        /// </summary>
        public Uri Uri { get; set; }
        public override string ToString() { return Uri?.ToString(); }
    }
}
