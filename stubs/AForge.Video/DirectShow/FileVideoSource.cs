// Replacement for AForge.NET's AForge.Video.DirectShow.FileVideoSource, written from how the
// program's callers use it (not from AForge's source). DirectShow is not used: the file is
// played through the same FFMpegCore decoding as AForge.Video.FFMPEG.VideoFileSource.

using AForge.Video.FFMPEG;

namespace AForge.Video.DirectShow
{
    /// <summary>
    /// Plays a video file from its start at its frame rate; see VideoFileSource.
    /// </summary>
    public class FileVideoSource : VideoFileSource
    {
        public FileVideoSource(string fileName) : base(fileName)
        {
        }
    }
}
