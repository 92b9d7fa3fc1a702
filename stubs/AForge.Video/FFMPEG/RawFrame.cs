// Part of this replacement for AForge.NET's AForge.Video.FFMPEG: one raw bgr24 picture handed to
// FFMpegCore's raw-frame pipe. Written for this replacement, not from AForge's source.

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FFMpegCore.Pipes;

namespace AForge.Video.FFMPEG
{
    /// <summary>
    /// Rows of bgr24 pixels, top row first, with no padding between rows.
    /// </summary>
    internal sealed class RawFrame : IVideoFrame
    {
        private readonly byte[] _data;

        private RawFrame(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            _data = data;
        }

        public int Width { get; }

        public int Height { get; }

        public string Format => "bgr24";

        public int Length => _data.Length;

        public void Serialize(Stream pipe)
        {
            pipe.Write(_data, 0, _data.Length);
        }

        public Task SerializeAsync(Stream pipe, CancellationToken token)
        {
            return pipe.WriteAsync(_data, 0, _data.Length, token);
        }

        /// <summary>
        /// Copies a 24 bits per pixel bitmap row by row, skipping the padding at the end of each
        /// row of the bitmap's memory (its stride).
        /// </summary>
        public static RawFrame FromBitmap(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            int rowBytes = width * 3;
            var data = new byte[rowBytes * height];

            var locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    // A negative stride means the rows lie bottom-up in memory.
                    var row = locked.Scan0 + y * locked.Stride;
                    Marshal.Copy(row, data, y * rowBytes, rowBytes);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }

            return new RawFrame(width, height, data);
        }
    }
}
