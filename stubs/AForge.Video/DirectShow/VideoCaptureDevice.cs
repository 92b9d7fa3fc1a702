// Replacement for AForge.NET's AForge.Video.DirectShow.VideoCaptureDevice, written from how the
// program's callers use it (not from AForge's source). Plain stand-in: there is no capture device
// to open, so starting it reports a source error and that playing finished, and it never runs.

namespace AForge.Video.DirectShow
{
    public class VideoCaptureDevice : VideoSourceBase
    {
        public VideoCaptureDevice(string deviceMoniker) : base(deviceMoniker ?? "")
        {
        }

        /// <summary>
        /// Raises VideoSourceError ("no video capture device") and then PlayingFinished(DeviceLost)
        /// on the caller's thread; IsRunning stays false.
        /// </summary>
        public override void Start()
        {
            RaiseVideoSourceError("no video capture device");
            RaisePlayingFinished(ReasonToFinishPlaying.DeviceLost);
        }

        private protected override ReasonToFinishPlaying Run()
        {
            return ReasonToFinishPlaying.DeviceLost;
        }
    }
}
