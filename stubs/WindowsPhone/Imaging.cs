// Stand-in for the phone's bitmaps (System.Windows.Media.Imaging): Pixels as packed ARGB ints,
// PNG and JPEG through SkiaSharp, and WriteableBitmap(element, transform) drawing the element kinds
// the app renders that way: Image, Canvas and Rectangle.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Shapes;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public abstract class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        /// <summary>Decodes a PNG or JPEG picture into the bitmap's pixels.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            using (SKBitmap bmp = Pictures.Decode(streamSource))
            {
                PixelWidth = bmp.Width;
                PixelHeight = bmp.Height;
                pixels = Pictures.ToPixels(bmp);
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }

        /// <summary>A picture named by a Uri alone is kept by name and not decoded.</summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            pixels = (int[])source.pixels.Clone();
        }

        /// <summary>Draws the element at its Width and Height, scaled by the transform.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            // Only a ScaleTransform is honoured; any other transform draws the element as if no
            // transform had been given, unlike the phone, which applies the full transform.
            using (SKBitmap bmp = Pictures.Render(element, transform as ScaleTransform))
            {
                PixelWidth = bmp.Width;
                PixelHeight = bmp.Height;
                pixels = Pictures.ToPixels(bmp);
            }
        }

        public int[] Pixels => pixels;

        public void Invalidate() { }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap as a JPEG of the given size and quality.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (SKBitmap src = Pictures.FromPixels(bitmap.pixels, bitmap.PixelWidth, bitmap.PixelHeight))
            using (SKBitmap sized = Pictures.Scale(src, targetWidth, targetHeight))
            using (SKData data = SKImage.FromBitmap(sized).Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(targetStream);
            }
        }
    }

    /// <summary>The stand-in's picture work, on SkiaSharp bitmaps laid out as the phone's Pixels.</summary>
    internal static class Pictures
    {
        internal static SKBitmap New(int width, int height) => new SKBitmap(new SKImageInfo(Math.Max(width, 1), Math.Max(height, 1), SKColorType.Bgra8888, SKAlphaType.Premul));

        internal static SKBitmap Decode(Stream stream)
        {
            using (SKBitmap decoded = SKBitmap.Decode(stream) ?? throw new Exception("The picture could not be decoded."))
            {
                SKBitmap bmp = New(decoded.Width, decoded.Height);
                using (var canvas = new SKCanvas(bmp)) canvas.DrawBitmap(decoded, 0, 0);
                return bmp;
            }
        }

        internal static int[] ToPixels(SKBitmap bmp)
        {
            var result = new int[bmp.Width * bmp.Height];
            Marshal.Copy(bmp.GetPixels(), result, 0, result.Length);
            return result;
        }

        internal static SKBitmap FromPixels(int[] pixels, int width, int height)
        {
            SKBitmap bmp = New(width, height);
            Marshal.Copy(pixels, 0, bmp.GetPixels(), Math.Min(pixels.Length, width * height));
            return bmp;
        }

        internal static SKBitmap Scale(SKBitmap src, int width, int height)
        {
            SKBitmap bmp = New(width, height);
            using (var canvas = new SKCanvas(bmp))
            using (SKImage image = SKImage.FromBitmap(src))
            {
                canvas.DrawImage(image, new SKRect(0, 0, width, height), new SKSamplingOptions(SKFilterMode.Linear));
            }
            return bmp;
        }

        internal static byte[] EncodePng(BitmapSource source)
        {
            using (SKBitmap bmp = FromPixels(source.pixels, source.PixelWidth, source.PixelHeight))
            using (SKData data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100))
            {
                return data.ToArray();
            }
        }

        internal static SKBitmap Render(UIElement element, ScaleTransform scale)
        {
            var fe = (FrameworkElement)element;
            Size size = SizeOf(fe);
            double sx = scale?.ScaleX ?? 1, sy = scale?.ScaleY ?? 1;
            SKBitmap bmp = New((int)Math.Round(size.Width * sx), (int)Math.Round(size.Height * sy));
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Scale((float)sx, (float)sy);
                Draw(canvas, fe, 0, 0);
            }
            return bmp;
        }

        private static Size SizeOf(FrameworkElement fe)
        {
            double w = fe.Width, h = fe.Height;
            if (fe is Image img && img.Source is BitmapSource src)
            {
                if (double.IsNaN(w)) w = src.PixelWidth;
                if (double.IsNaN(h)) h = src.PixelHeight;
            }
            return new Size(double.IsNaN(w) ? 0 : w, double.IsNaN(h) ? 0 : h);
        }

        private static SKColor ColorOf(Brush brush) => brush is SolidColorBrush b ? new SKColor(b.Color.R, b.Color.G, b.Color.B, b.Color.A) : SKColors.Transparent;

        private static void Draw(SKCanvas canvas, FrameworkElement fe, double x, double y)
        {
            if (fe.Visibility != Visibility.Visible) return;
            Size size = SizeOf(fe);
            var area = new SKRect((float)x, (float)y, (float)(x + size.Width), (float)(y + size.Height));
            if (fe is Canvas panel)
            {
                if (panel.Background != null) using (var paint = new SKPaint { Color = ColorOf(panel.Background) }) canvas.DrawRect(area, paint);
                foreach (UIElement child in panel.Children)
                {
                    if (child is FrameworkElement c) Draw(canvas, c, x + Canvas.GetLeft(c), y + Canvas.GetTop(c));
                }
            }
            else if (fe is Rectangle rect)
            {
                if (rect.Fill != null) using (var paint = new SKPaint { Color = ColorOf(rect.Fill) }) canvas.DrawRect(area, paint);
                if (rect.Stroke != null && rect.StrokeThickness > 0)
                {
                    float half = (float)rect.StrokeThickness / 2;
                    using (var paint = new SKPaint { Color = ColorOf(rect.Stroke), Style = SKPaintStyle.Stroke, StrokeWidth = (float)rect.StrokeThickness })
                        canvas.DrawRect(new SKRect(area.Left + half, area.Top + half, area.Right - half, area.Bottom - half), paint);
                }
            }
            else if (fe is Image image && image.Source is BitmapSource src && src.PixelWidth > 0)
            {
                using (SKBitmap bmp = FromPixels(src.pixels, src.PixelWidth, src.PixelHeight))
                using (SKImage picture = SKImage.FromBitmap(bmp))
                {
                    SKRect dest = area;
                    float fx = area.Width / src.PixelWidth, fy = area.Height / src.PixelHeight;
                    if (image.Stretch == Stretch.Uniform || image.Stretch == Stretch.UniformToFill || image.Stretch == Stretch.None)
                    {
                        float f = image.Stretch == Stretch.Uniform ? Math.Min(fx, fy) : image.Stretch == Stretch.UniformToFill ? Math.Max(fx, fy) : 1;
                        float w = src.PixelWidth * f, h = src.PixelHeight * f;
                        dest = new SKRect(area.MidX - w / 2, area.MidY - h / 2, area.MidX + w / 2, area.MidY + h / 2);
                    }
                    canvas.Save();
                    canvas.ClipRect(area);
                    canvas.DrawImage(picture, dest, new SKSamplingOptions(SKFilterMode.Linear));
                    canvas.Restore();
                }
            }
        }
    }
}
