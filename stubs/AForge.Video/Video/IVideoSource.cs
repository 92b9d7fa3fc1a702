// Replacement for AForge.NET's AForge.Video.IVideoSource, written from how the program's callers
// use it (not from AForge's source).

namespace AForge.Video
{
    /// <summary>
    /// A source of frames that runs on its own thread once started.
    /// </summary>
    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;
        event VideoSourceErrorEventHandler VideoSourceError;
        event PlayingFinishedEventHandler PlayingFinished;

        /// <summary>The URL, file or device the frames come from.</summary>
        string Source { get; }

        /// <summary>Frames delivered since the last Start.</summary>
        int FramesReceived { get; }

        /// <summary>Bytes read from the source since the last Start.</summary>
        long BytesReceived { get; }

        bool IsRunning { get; }

        void Start();

        /// <summary>Asks the source to stop without waiting for it.</summary>
        void SignalToStop();

        /// <summary>Waits until the source's thread has ended.</summary>
        void WaitForStop();

        /// <summary>Stops the source and waits for it.</summary>
        void Stop();
    }
}
