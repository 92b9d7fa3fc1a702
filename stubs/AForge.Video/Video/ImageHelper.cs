// Part of this replacement for AForge.NET's video sources: bitmap copying shared by the sources
// and the file writer. Written for this replacement, not from AForge's source.

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace AForge.Video
{
    internal static class ImageHelper
    {
        /// <summary>
        /// A new 24 bits per pixel bitmap of the given size holding the image, stretched if the
        /// sizes differ. The result owns its pixels, whatever the image was read from.
        /// </summary>
        public static Bitmap To24bpp(Image image, int width, int height)
        {
            return To24bpp(image, width, height, new Rectangle(0, 0, width, height));
        }

        public static Bitmap To24bpp(Image image)
        {
            return To24bpp(image, image.Width, image.Height);
        }

        /// <summary>
        /// A new black 24 bits per pixel bitmap of the given size with the image drawn into the
        /// target rectangle, stretched if the sizes differ.
        /// </summary>
        public static Bitmap To24bpp(Image image, int width, int height, Rectangle target)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            try
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    bool sameSize = image.Width == target.Width && image.Height == target.Height;
                    if (target.Width != width || target.Height != height)
                    {
                        graphics.Clear(Color.Black);
                    }

                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    graphics.InterpolationMode = sameSize ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBilinear;
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.DrawImage(image, target, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                }
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }

            return bitmap;
        }
    }
}
