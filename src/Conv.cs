/*
 * Converts a GDI+ Bitmap into a frozen WPF BitmapSource through a GDI bitmap handle, and deletes
 * the handle once the copy is made.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Turns a GDI+ frame into a picture WPF can show.
    /// </summary>
    static class Conv
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource ToBitmapSource(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                // GetHbitmap makes a GDI object that the GC does not free; the finally deletes it
                // even when the conversion throws.
                DeleteObject(hBitmap);
            }
        }
    }
}
