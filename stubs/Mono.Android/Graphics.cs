// Stand-in for Mono.Android's Android.Graphics bitmaps and colours, over SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) : this((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24)) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
    }

    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Skia;
        internal Bitmap(SKBitmap skia) { Skia = skia; }

        public sealed class CompressFormat
        {
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
        }

        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public int GetPixel(int x, int y) => (int)(uint)Skia.GetPixel(x, y);

        public bool Compress(CompressFormat format, int quality, Stream stream) => Skia.Encode(stream, format.Format, quality);

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // Non-positive sizes throw System.ArgumentException here, whereas Mono.Android
            // surfaces Android's check as Java.Lang.IllegalArgumentException, which a catch for
            // ArgumentException does not take.
            if (dstWidth <= 0 || dstHeight <= 0) throw new System.ArgumentException("width and height must be > 0");
            return new Bitmap(src.Skia.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Wrap(SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length)));

        public static Bitmap DecodeStream(Stream stream) => Wrap(SKBitmap.Decode(stream));

        static Bitmap Wrap(SKBitmap skia) => skia == null ? null : new Bitmap(skia);
    }
}
