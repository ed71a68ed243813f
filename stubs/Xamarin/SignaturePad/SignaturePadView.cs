// Stand-in for SignaturePad.Forms: SignaturePadView keeps the strokes drawn on it (the stand-in phone draws with DrawStroke) and renders
// them to a PNG or JPEG image with SixLabors.ImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg,
    }

    public class SignaturePadView : Grid
    {
        // The pad's drawing area in pixels.
        const int PadWidth = 400;
        const int PadHeight = 200;

        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), "sign above the line");
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "clear");
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        readonly List<List<(float X, float Y)>> strokes = new List<List<(float X, float Y)>>();
        readonly Label clearLabel;

        // The caption under the signature line and the "clear" label, shown once something is drawn; tapping it clears the pad.
        public SignaturePadView()
        {
            Label caption = new Label();
            caption.SetBinding(Label.TextProperty, new Binding(nameof(CaptionText)) { Source = this });
            clearLabel = new Label { IsVisible = false };
            clearLabel.SetBinding(Label.TextProperty, new Binding(nameof(ClearText)) { Source = this });
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Clear();
            clearLabel.GestureRecognizers.Add(tap);
            Children.Add(caption);
            Children.Add(clearLabel);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public bool IsBlank => strokes.Count == 0;

        /// <summary>
        /// No Cleared event is raised here, unlike SignaturePad, which raises one when the pad is
        /// cleared.
        /// </summary>
        public void Clear()
        {
            strokes.Clear();
            clearLabel.IsVisible = false;
        }

        // Hook for the phone: a stroke across the pad (a wave; each further stroke runs a little lower).
        public void DrawStroke()
        {
            List<(float X, float Y)> stroke = new List<(float X, float Y)>();
            for (int i = 0; i <= 30; i++)
            {
                stroke.Add((20 + i * 12, 90 + strokes.Count * 10 % 60 + (float)(35 * Math.Sin(i * 0.8 + strokes.Count))));
            }
            // No StrokeCompleted event is raised here, unlike SignaturePad after a drawn stroke.
            strokes.Add(stroke);
            clearLabel.IsVisible = true;
        }

        // The strokes in strokeColor on fillColor; shouldCrop cuts the image to the strokes. keepAspectRatio only matters when
        // scaling to a requested size, which this overload does not do. Null when nothing is drawn.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank)
            {
                return Task.FromResult<Stream>(null);
            }
            float radius = Math.Max(StrokeWidth / 2, 0.5f);
            // The uncropped image is always 400 by 200 pixels here, whereas SignaturePad renders
            // from the pad's own size.
            int left = 0, top = 0, right = PadWidth, bottom = PadHeight;
            if (shouldCrop)
            {
                List<(float X, float Y)> points = strokes.SelectMany(s => s).ToList();
                left = Math.Max(0, (int)Math.Floor(points.Min(p => p.X) - radius));
                top = Math.Max(0, (int)Math.Floor(points.Min(p => p.Y) - radius));
                right = Math.Min(PadWidth, (int)Math.Ceiling(points.Max(p => p.X) + radius) + 1);
                bottom = Math.Min(PadHeight, (int)Math.Ceiling(points.Max(p => p.Y) + radius) + 1);
            }
            Rgba32 ink = ToRgba(strokeColor);
            using (Image<Rgba32> image = new Image<Rgba32>(right - left, bottom - top, ToRgba(fillColor)))
            {
                foreach (List<(float X, float Y)> stroke in strokes)
                {
                    for (int i = 0; i < stroke.Count; i++)
                    {
                        (float X, float Y) a = stroke[Math.Max(0, i - 1)], b = stroke[i];
                        int steps = Math.Max(1, (int)(Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y)) * 2));
                        for (int s = 0; s <= steps; s++)
                        {
                            Dot(image, a.X + (b.X - a.X) * s / steps - left, a.Y + (b.Y - a.Y) * s / steps - top, radius, ink);
                        }
                    }
                }
                MemoryStream stream = new MemoryStream();
                if (format == SignatureImageFormat.Jpeg)
                {
                    image.SaveAsJpeg(stream);
                }
                else
                {
                    image.SaveAsPng(stream);
                }
                stream.Position = 0;
                return Task.FromResult<Stream>(stream);
            }
        }

        static void Dot(Image<Rgba32> image, float x, float y, float radius, Rgba32 ink)
        {
            for (int py = (int)Math.Floor(y - radius); py <= (int)Math.Ceiling(y + radius); py++)
            {
                for (int px = (int)Math.Floor(x - radius); px <= (int)Math.Ceiling(x + radius); px++)
                {
                    if (px >= 0 && py >= 0 && px < image.Width && py < image.Height && (px - x) * (px - x) + (py - y) * (py - y) <= radius * radius)
                    {
                        image[px, py] = ink;
                    }
                }
            }
        }

        static Rgba32 ToRgba(Color color)
        {
            return new Rgba32((float)Math.Clamp(color.R, 0, 1), (float)Math.Clamp(color.G, 0, 1), (float)Math.Clamp(color.B, 0, 1), (float)Math.Clamp(color.A, 0, 1));
        }
    }
}
