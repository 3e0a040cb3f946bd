// Stand-in for GDI+ (System.Drawing.Bitmap / Graphics of System.Drawing.Common, which does not run off
// Windows in .NET 10): the members the Checker calls, done with SkiaSharp (the version Avalonia.Skia brings).
// Rectangle, Point, Size and Color are the real ones of .NET.
using SkiaSharp;

namespace System.Drawing
{
    public class Bitmap : IDisposable
    {
        internal readonly SKBitmap Skia;

        /// <summary>Decodes a PNG, JPEG, GIF, BMP or WebP image.</summary>
        public Bitmap(Stream stream) => Skia = SKBitmap.Decode(stream) ?? throw new ArgumentException("Parameter is not valid.");

        public Bitmap(Bitmap original) => Skia = original.Skia.Copy();

        /// <summary>A transparent 32-bit ARGB bitmap.</summary>
        public Bitmap(int width, int height)
        {
            Skia = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            Skia.Erase(SKColors.Transparent);
        }

        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public Size Size => new(Width, Height);

        public Color GetPixel(int x, int y)
        {
            var c = Skia.GetPixel(x, y);
            return Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
        }

        public void Save(Stream stream, Imaging.ImageFormat format) => Skia.Encode(stream, format.Encoded, 100);

        public void Dispose() => Skia.Dispose();
    }

    public sealed class Graphics : IDisposable
    {
        readonly SKCanvas canvas;

        Graphics(Bitmap image) => canvas = new SKCanvas(image.Skia);

        public static Graphics FromImage(Bitmap image) => new(image);

        public void Clear(Color color) => canvas.Clear(new SKColor(color.R, color.G, color.B, color.A));

        /// <summary>Draws the whole image scaled into the rectangle.</summary>
        public void DrawImage(Bitmap image, int x, int y, int width, int height)
        {
            using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
            canvas.DrawBitmap(image.Skia, new SKRect(x, y, x + width, y + height), paint);
        }

        public void Dispose()
        {
            canvas.Flush();
            canvas.Dispose();
        }
    }
}

namespace System.Drawing.Imaging
{
    public sealed class ImageFormat
    {
        internal readonly SKEncodedImageFormat Encoded;

        ImageFormat(SKEncodedImageFormat encoded) => Encoded = encoded;

        public static ImageFormat Png { get; } = new(SKEncodedImageFormat.Png);
        public static ImageFormat Jpeg { get; } = new(SKEncodedImageFormat.Jpeg);
    }
}
