using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Saves snapshots: one image file a call, in the writers' folder layout and the format the
    /// settings name (jpg, png or bmp).
    /// </summary>
    class ImageWriter : BaseWriter<Bitmap>
    {
        private static readonly ImageWriter _Writer = new ImageWriter();

        /// <summary>
        /// A failure loses that snapshot only, as with the other writers.
        /// </summary>
        public static void Write(string name, string plugin, Bitmap value)
        {
            try
            {
                string ext = BackController.Settings.RecordImageFormat;
                ImageFormat format = ext == "png" ? ImageFormat.Png : ext == "bmp" ? ImageFormat.Bmp : ImageFormat.Jpeg;
                using (var stream = new System.IO.FileStream(_Writer.GetFile(name, plugin) + "." + ext, System.IO.FileMode.Create))
                    value.Save(stream, format);
            }
            catch (Exception)
            { }
        }
    }
}
