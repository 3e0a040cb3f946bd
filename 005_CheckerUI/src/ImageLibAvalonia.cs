using Avalonia.Controls;

namespace ImageLibAvalonia
{
    public static class ImageHelperAvalonia
    {
        /// <summary>
        /// A System.Drawing bitmap as an Avalonia bitmap (through a PNG stream); null stays null.
        /// </summary>
        public static Avalonia.Media.Imaging.Bitmap? BitmapToBitmap(System.Drawing.Bitmap? bitmap)
        {
            if (bitmap == null) return null;
            using var ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Seek(0, SeekOrigin.Begin);
            return new Avalonia.Media.Imaging.Bitmap(ms);
        }
    }

    public static class ScreenHelper
    {
        /// <summary>
        /// Working area (in pixels, with its origin) and scaling of the screen the window is on, else the primary one.
        /// </summary>
        public static (int WorkingAreaWidth, int WorkingAreaHeight, double Scaling, int WorkingAreaX, int WorkingAreaY)? GetScreenSize(Window window)
        {
            var screen = window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;
            if (screen == null) return null;
            return (screen.WorkingArea.Width, screen.WorkingArea.Height, screen.Scaling, screen.WorkingArea.X, screen.WorkingArea.Y);
        }
    }
}
