// Replacement for AForge.NET's AForge.Video.VideoSourceErrorEventArgs and
// VideoSourceErrorEventHandler, written from how the program's callers use them (not from
// AForge's source).

using System;

namespace AForge.Video
{
    /// <summary>
    /// Describes an error a video source met. ToString gives the description, since callers log
    /// the arguments by concatenation.
    /// </summary>
    public class VideoSourceErrorEventArgs : EventArgs
    {
        public VideoSourceErrorEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public override string ToString() => Description;
    }

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);
}
