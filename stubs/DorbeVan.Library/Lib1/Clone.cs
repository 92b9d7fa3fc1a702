// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (BackController.ProcessVideo).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace DorbeVan.Library.Lib1
{
    public static class Clone
    {
        /// <summary>
        /// A new bitmap of the same size and resolution, drawn from the source, sharing nothing
        /// with it. The pixel format is kept when GDI+ can draw into it; indexed and other such
        /// formats become 32bpp ARGB. Null gives null.
        /// </summary>
        public static Bitmap DeepCopy(Bitmap source)
        {
            if (source == null)
            {
                return null;
            }

            int width = source.Width;
            int height = source.Height;
            PixelFormat format = source.PixelFormat;
            if ((format & PixelFormat.Indexed) != 0
                || format == PixelFormat.Format16bppGrayScale
                || format == PixelFormat.Format16bppArgb1555
                || format == PixelFormat.Undefined)
            {
                format = PixelFormat.Format32bppArgb;
            }

            var copy = new Bitmap(width, height, format);
            try
            {
                // A bitmap made without a screen (Mono's GDI+) may report 0 dpi, which
                // SetResolution refuses; the copy then keeps its own default.
                if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
                {
                    copy.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                }
                using (Graphics graphics = Graphics.FromImage(copy))
                {
                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.SmoothingMode = SmoothingMode.None;
                    graphics.DrawImage(source, new Rectangle(0, 0, width, height), 0, 0, width, height, GraphicsUnit.Pixel);
                }
                return copy;
            }
            catch
            {
                copy.Dispose();
                throw;
            }
        }
    }
}
