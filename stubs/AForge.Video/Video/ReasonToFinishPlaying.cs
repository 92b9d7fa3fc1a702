// Replacement for AForge.NET's AForge.Video.ReasonToFinishPlaying and
// PlayingFinishedEventHandler, written from how the program's callers use them (not from AForge's
// source).

namespace AForge.Video
{
    /// <summary>
    /// Why a video source stopped.
    /// </summary>
    public enum ReasonToFinishPlaying
    {
        EndOfStreamReached,
        StoppedByUser,
        DeviceLost,
        VideoSourceError
    }

    public delegate void PlayingFinishedEventHandler(object sender, ReasonToFinishPlaying reason);
}
