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

        // Bilinear when filtered, else nearest neighbour.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.image.Clone(x => x.Resize(dstWidth, dstHeight, filter ? KnownResamplers.Triangle : KnownResamplers.NearestNeighbor)));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format argument is ignored and JPEG is always written, and the method always
            // reports true. Android's Bitmap.compress encodes in the given format.
            image.SaveAsJpeg(stream, new JpegEncoder { Quality = quality });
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
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException)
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
