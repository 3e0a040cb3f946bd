/*
 * Turns named vector icons from the assembly's SvgIcons resource dictionary into System.Drawing
 * bitmaps of a requested size and colors, and caches them. GetBitmap loads that dictionary on
 * first use, looks up the geometry by key and fills in default colors. It then calls CreateBitmap,
 * which renders the geometry through an Avalonia render target, saves it to a memory stream and
 * reads it back as a System.Drawing bitmap. ResizeAndCenterBitmap then draws it onto a canvas of
 * the requested size. A successful result is stored in the cache, and any failure along the way is
 * logged and returns null.
 */
using Avalonia;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Avalonia.Media.Imaging;
using Checker.Lib;
using Avalonia.Controls;
using System.Reflection;

namespace Checker.UI
{
    public class UIIcon
    {
        /// <summary>
        /// Shared instance used by the helpers in UtilLib; assigning a new instance starts with an
        /// empty cache and an unloaded dictionary.
        /// </summary>
        public static UIIcon Instance { get; set; } = new UIIcon();

        /// <summary>
        /// Null until GetBitmap loads it; if loading yields null, the next GetBitmap call tries
        /// again.
        /// </summary>
        ResourceDictionary? mSvgIcons;
        /// <summary>
        /// Keyed by icon name, colors and size, so a request with other colors or size gets a
        /// bitmap of its own.
        /// </summary>
        Dictionary<string, System.Drawing.Bitmap> mBitmaps;

        public UIIcon()
        {
            mBitmaps = new Dictionary<string, System.Drawing.Bitmap>();
        }


        /// <summary>
        /// The foreground brush fills the geometry and the background brush only colors the final
        /// canvas. The geometry is rendered at its own bounds size and then scaled by
        /// ResizeAndCenterBitmap, so the returned bitmap is always width by height.
        /// </summary>
        public System.Drawing.Bitmap? CreateBitmap(Avalonia.Media.Geometry streamGeometry, SolidColorBrush forgroundBrush, SolidColorBrush backgroundBrush, int width = 96, int height = 96)
        {
            DrawingImage drawingImage = new DrawingImage()
            {
                Drawing = new GeometryDrawing()
                {
                    Geometry = streamGeometry,
                    Brush = forgroundBrush
                }
            };

            // Truncates the geometry bounds to whole pixels, e.g. 23.7x24.2 becomes 23x24.
            PixelSize pixelSize = new PixelSize((int)drawingImage.Size.Width, (int)drawingImage.Size.Height);


            System.Drawing.Bitmap? ret = null;
            using (MemoryStream ms = new MemoryStream())
            {
                Rect rect = new Rect(0, 0, drawingImage.Size.Width, drawingImage.Size.Height);
                // 96 DPI makes one geometry unit one pixel, matching the pixel size above.
                using (RenderTargetBitmap renderTargetBit = new RenderTargetBitmap(pixelSize, new Avalonia.Vector(96, 96)))
                {
                   
                    using (Avalonia.Media.DrawingContext context = renderTargetBit.CreateDrawingContext())
                    {
                        Rect srcRect = new Rect(drawingImage.Size);
                        context.DrawImage(drawingImage, srcRect, rect);
                    }
                    // Saving happens after the drawing context is disposed, so the saved image
                    // holds the finished drawing.
                    renderTargetBit.Save(ms);
                }
                // The stream position is at the end after saving; rewinding lets System.Drawing
                // read the image from the start.
                ms.Seek(0, SeekOrigin.Begin);
                using (System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(ms))
                {

                    // Converts the Avalonia background color channel by channel into a
                    // System.Drawing color for the canvas fill.
                    var c = backgroundBrush.Color;

                    // The result is drawn from a copy, which is released once it is drawn.
                    using var copy = new System.Drawing.Bitmap(bitMap);
                    ret = ResizeAndCenterBitmap(copy, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B), width, height);

                }
            }
            return ret;
        }

        /// <summary>
        /// Fits the longer side to the canvas's shorter side and scales the other one by aspect
        /// ratio, then insets both by a tenth of width on each side. Example: 200x100 into 96x96
        /// gives a 96x48 box, padding 9, drawn 78x30 at (9, 33).
        /// </summary>
        public System.Drawing.Bitmap ResizeAndCenterBitmap(System.Drawing.Bitmap originalImage, System.Drawing.Color backgroundColor, int width, int height)
        {
            // The longer side keeps ratio 1 and the shorter gets a fraction; a square image takes
            // the else branch and keeps both at 1.
            double widthRatio = 1;
            double heightRatio = 1;
            if (originalImage.Size.Width > originalImage.Size.Height)
            {
                heightRatio = (double)originalImage.Size.Height / originalImage.Size.Width;
            }
            else
            {
                widthRatio = (double)originalImage.Size.Width / originalImage.Size.Height;
            }


            Rect rect = new Rect(0, 0, Math.Min(width, height) * widthRatio, Math.Min(width, height) * heightRatio);

            // Padding depends on width only; a 24x24 canvas gets padding 2 and draws the image
            // 20x20.
            int padding = width / 10;
            int imageWidth = (int)rect.Width - padding * 2;
            int imageHeight = (int)rect.Height - padding * 2;


            int x = padding + (int)(width - rect.Width) / 2;
            int y = padding + (int)(height - rect.Height) / 2;


            // The new bitmap belongs to the caller; the whole canvas is first filled with the
            // background color.
            System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(width, height);

            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                graphics.Clear(backgroundColor);
                graphics.DrawImage(originalImage, x, y, imageWidth, imageHeight);
            }

            return newImage;
        }






        /// <summary>
        /// Returns the cached instance on a hit, so every caller asking for the same key, colors
        /// and size shares one bitmap.
        /// </summary>
        public System.Drawing.Bitmap? GetBitmap(string key, System.Drawing.Color? backgroundColor, System.Drawing.Color? foregroundColor, int width = 96, int height = 96)
        {
            try
            {
                var cacheKey = $"{key}|{backgroundColor}|{foregroundColor}|{width}x{height}";
                if (mBitmaps.ContainsKey(cacheKey))
                {
                    return mBitmaps[cacheKey];
                }

                System.Drawing.Bitmap? bitmap = null;
                if (mSvgIcons == null)
                {
                    // The resource URI uses the running assembly's name, so the icons come from
                    // this assembly's Assets folder.
                    var assetsSvgIcons = new Uri($"avares://{Assembly.GetExecutingAssembly().GetName().Name}/Assets/SvgIcons.axaml", UriKind.Absolute);
                    ResourceInclude resourceInclude = new ResourceInclude((Uri?)null) { Source = assetsSvgIcons };
                    mSvgIcons = (ResourceDictionary?)resourceInclude?.Loaded;
                }


                // A blank key, a dictionary that failed to load and an unknown key all end in the
                // catch below, giving null.
                if (string.IsNullOrWhiteSpace(key) || mSvgIcons == null || !mSvgIcons.ContainsKey(key))
                {
                    throw new Exception($"GetIcon 키 없음: {key}");
                }



                // With no foreground given, the icon is opaque black.
                Avalonia.Media.Color foreground = Avalonia.Media.Color.FromArgb(foregroundColor.HasValue ? foregroundColor.Value.A : (byte)255, foregroundColor.HasValue ? foregroundColor.Value.R : (byte)0, foregroundColor.HasValue ? foregroundColor.Value.G : (byte)0, foregroundColor.HasValue ? foregroundColor.Value.B : (byte)0);
                // With no background given, the canvas is fully transparent (alpha 0).
                Avalonia.Media.Color backgound = Avalonia.Media.Color.FromArgb(backgroundColor.HasValue ? backgroundColor.Value.A : (byte)0, backgroundColor.HasValue ? backgroundColor.Value.R : (byte)255, backgroundColor.HasValue ? backgroundColor.Value.G : (byte)255, backgroundColor.HasValue ? backgroundColor.Value.B : (byte)255);



                // A resource that is not a Geometry makes this cast throw, which is logged and
                // gives null.
                var streamGeometry = (Avalonia.Media.Geometry)mSvgIcons[key];
                if (streamGeometry == null)
                {
                    throw new Exception("SVG 파일이 올바르지 않습니다.");
                }



                if (streamGeometry != null)
                {
                    bitmap = CreateBitmap(streamGeometry, new SolidColorBrush(foreground, 1), new SolidColorBrush(backgound), width, height);
                }


                if (bitmap != null)
                {
                    // Only successful renders are cached, so a failed key is attempted again on
                    // the next call.
                    mBitmaps.Add(cacheKey, bitmap);
                }

                return bitmap;
            }
            catch (Exception exe)
            {
                Logger.Instance.LogException(exe);
            }
            return null;
        }
    }
}
