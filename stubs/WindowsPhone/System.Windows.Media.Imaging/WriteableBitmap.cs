// Stand-in for Silverlight's WriteableBitmap and the phone's SaveJpeg extension (Microsoft.Phone's System.Windows.Media.Imaging.Extensions): a blank bitmap of the element's size, written as a real JPEG.
using System.IO;
using StbImageWriteSharp;

namespace System.Windows.Media.Imaging
{
    /// <summary>Pixels are premultiplied ARGB, as on the phone. Nothing is drawn here, so an
    /// element rendered into the bitmap leaves it blank (transparent black).</summary>
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>A bitmap of the element's size (its ActualWidth/ActualHeight) with the element rendered.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)Math.Ceiling((element as FrameworkElement)?.ActualWidth ?? 0), (int)Math.Ceiling((element as FrameworkElement)?.ActualHeight ?? 0))
        {
            Render(element, transform);
        }

        public int[] Pixels { get; }

        public void Render(UIElement element, Transform transform) { }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap, scaled to the target size, as a baseline JPEG of the given quality (orientation is ignored, as on the phone).</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var rgb = new byte[targetWidth * targetHeight * 3];
            for (int y = 0; y < targetHeight; y++)
                for (int x = 0; x < targetWidth; x++)
                {
                    var argb = bitmap.Pixels[y * bitmap.PixelHeight / targetHeight * bitmap.PixelWidth + x * bitmap.PixelWidth / targetWidth];
                    var at = (y * targetWidth + x) * 3;
                    rgb[at] = (byte)(argb >> 16);
                    rgb[at + 1] = (byte)(argb >> 8);
                    rgb[at + 2] = (byte)argb;
                }
            new ImageWriter().WriteJpg(rgb, targetWidth, targetHeight, ColorComponents.RedGreenBlue, targetStream, quality);
        }
    }
}
