// Stand-in for Xamarin.Android: Android.Graphics (Bitmap, BitmapFactory), real decoding, scaling and JPEG encoding with SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Android.Graphics
{
    public sealed class Bitmap : IDisposable
    {
        readonly Image<Rgba32> image;

        internal Bitmap(Image<Rgba32> image)
        {
            this.image = image;
        }

        public int Width => image.Width;

        public int Height => image.Height;

        // Bilinear when filtered, else nearest neighbour; the source itself when the size is its own, as on Android.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            if (dstWidth == src.Width && dstHeight == src.Height)
            {
                return src;
            }
            return new Bitmap(src.image.Clone(x => x.Resize(dstWidth, dstHeight, filter ? KnownResamplers.Triangle : KnownResamplers.NearestNeighbor)));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (quality < 0 || quality > 100)
            {
                throw new ArgumentException("quality must be 0..100");
            }
            image.SaveAsJpeg(stream, new JpegEncoder { Quality = Math.Max(1, quality) });
            return true;
        }

        public void Dispose()
        {
            image.Dispose();
        }

        public sealed class CompressFormat
        {
            CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    // Null for data that is not a picture, as Android's decoder gives.
    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            try
            {
                return new Bitmap(Image.Load<Rgba32>(pathName));
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException || e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                return new Bitmap(Image.Load<Rgba32>(new ReadOnlySpan<byte>(data, offset, length)));
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException)
            {
                return null;
            }
        }
    }
}
