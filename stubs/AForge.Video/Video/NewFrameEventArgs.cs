// Replacement for AForge.NET's AForge.Video.NewFrameEventArgs and NewFrameEventHandler, written
// from how the program's callers use them (not from AForge's source).

using System;
using System.Drawing;

namespace AForge.Video
{
    /// <summary>
    /// Carries one frame of a video source. The source does not dispose the bitmap; it is left to
    /// the collector.
    /// </summary>
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}
