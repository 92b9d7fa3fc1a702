/*
 * Base of every video input: a subclass only chooses which AForge IVideoSource to make, and Video
 * owns that source's lifetime and re-raises its frames, errors and end with the item as sender.
 * Start drops any earlier source, makes a new one and subscribes before starting it. Stop signals
 * the source and waits for it, and Dispose stops the source and then drops it. Frames are counted
 * as they pass, and OutputFrame carries the processed frame to NewOutputFrame listeners.
 */
using System.Drawing;
using System.Runtime.Serialization;

using AForge.Video;

namespace DorbeVan.Manager.Core
{
    /// <summary>
    /// A video input. Start makes the source anew and hands its frames, errors and end on with this
    /// item as the sender; OutputFrame holds what the automation block made of the last frame.
    /// </summary>
    [DataContract]
    public abstract class Video : MediaItem
    {
        public event NewFrameEventHandler NewFrame;
        public event NewFrameEventHandler NewOutputFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;

        /// <summary>
        /// Null until the first Start and after Dispose; replaced on each Start.
        /// </summary>
        private IVideoSource _Source;
        private Bitmap _OutputFrame;

        /// <summary>
        /// FrameCount and ByteCount keep adding up across every Start, since nothing resets them.
        /// </summary>
        public int FrameCount { get; private set; }
        public long ByteCount { get; private set; }
        /// <summary>
        /// Reads the current source's own count, so it starts over with each new source and is 0
        /// when there is none.
        /// </summary>
        public long BytesReceived { get { return _Source != null ? _Source.BytesReceived : 0; } }

        protected Video(string name) : base(name) { }

        protected abstract IVideoSource CreateSource();

        public bool IsRunning
        {
            get { return _Source != null && _Source.IsRunning; }
        }

        public Bitmap OutputFrame
        {
            get { return _OutputFrame; }
            // The event is raised on every set, null included, on the setter's thread.
            set
            {
                _OutputFrame = value;
                if (NewOutputFrame != null)
                    NewOutputFrame(this, new NewFrameEventArgs(value));
            }
        }

        public void Start()
        {
            // A source that has finished reports that it is not running, so Start after an end or
            // an error makes a new source.
            if (IsRunning)
                return;

            // The old source's handlers come off first, so a late event from it cannot reach this
            // item's listeners; Release does not stop that source.
            Release();
            _Source = CreateSource();
            _Source.NewFrame += OnNewFrame;
            _Source.VideoSourceError += OnVideoSourceError;
            _Source.PlayingFinished += OnPlayingFinished;
            // Subscribed before Start so the first frame, or an error raised during Start itself,
            // is not missed.
            _Source.Start();
        }

        public void Stop()
        {
            if (_Source != null)
            {
                // SignalToStop and then WaitForStop; a VLC source returns from the wait at once
                // when called from one of its own events.
                _Source.SignalToStop();
                _Source.WaitForStop();
            }
        }

        public override void Dispose()
        {
            // Stop waits for the source first, and Release then unhooks it, so the item gets no
            // more frames from it.
            Stop();
            Release();
        }

        private void Release()
        {
            if (_Source != null)
            {
                _Source.NewFrame -= OnNewFrame;
                _Source.VideoSourceError -= OnVideoSourceError;
                _Source.PlayingFinished -= OnPlayingFinished;
                _Source = null;
            }
        }

        private void OnNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            FrameCount++;
            // Bytes per pixel times pixels, in integer math: a 640x480 Format24bppRgb frame adds
            // 24 / 8 * 640 * 480 = 921,600.
            ByteCount += Image.GetPixelFormatSize(eventArgs.Frame.PixelFormat) / 8 * eventArgs.Frame.Width * eventArgs.Frame.Height;
            if (NewFrame != null)
                NewFrame(this, eventArgs);
        }

        private void OnVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            if (VideoSourceError != null)
                VideoSourceError(this, eventArgs);
        }

        private void OnPlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            if (PlayingFinished != null)
                PlayingFinished(this, reason);
        }
    }

    /// <summary>
    /// A camera reached by URL.
    /// </summary>
    [DataContract]
    public abstract class CAM : Video
    {
        [DataMember] public string URL;

        protected CAM(string name, string url) : base(name)
        {
            URL = url;
        }
    }

    /// <summary>
    /// A camera that sends a multipart stream of JPEG pictures.
    /// </summary>
    [DataContract]
    public class MJPEGCam : CAM
    {
        public MJPEGCam(string name, string url) : base(name, url) { }

        protected override IVideoSource CreateSource()
        {
            return new MJPEGStream(URL);
        }
    }

    /// <summary>
    /// A camera that answers each request with one JPEG picture.
    /// </summary>
    [DataContract]
    public class JPEGCam : CAM
    {
        public JPEGCam(string name, string url) : base(name, url) { }

        protected override IVideoSource CreateSource()
        {
            return new JPEGStream(URL);
        }
    }

    /// <summary>
    /// A picture taken on this computer: a capture device or the screen.
    /// </summary>
    [DataContract]
    public abstract class Capture : Video
    {
        protected Capture(string name) : base(name) { }
    }

    /// <summary>
    /// The capture device at DeviceIndex in the list of video input devices.
    /// </summary>
    [DataContract]
    public class WebCam : Capture
    {
        [DataMember] public int DeviceIndex;

        public WebCam(string name, int deviceIndex) : base(name)
        {
            DeviceIndex = deviceIndex;
        }

        protected override IVideoSource CreateSource()
        {
            var devices = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);
            // An index past the end of the device list passes an empty moniker to
            // VideoCaptureDevice.
            string moniker = DeviceIndex < devices.Count ? devices[DeviceIndex].MonikerString : "";
            return new AForge.Video.DirectShow.VideoCaptureDevice(moniker);
        }
    }

    /// <summary>
    /// The whole primary screen, copied every FrameDelay milliseconds.
    /// </summary>
    [DataContract]
    public class ScreenCapture : Capture
    {
        [DataMember] public int FrameDelay;

        public ScreenCapture(string name) : base(name) { }

        protected override IVideoSource CreateSource()
        {
            // The bounds are read at each Start, so a change to the primary screen takes effect on
            // the next Start.
            return new ScreenCaptureStream(System.Windows.Forms.Screen.PrimaryScreen.Bounds, FrameDelay);
        }
    }

    /// <summary>
    /// A video file, played from its start.
    /// </summary>
    [DataContract]
    public abstract class VideoFile : Video
    {
        [DataMember] public string File;

        protected VideoFile(string name, string file) : base(name)
        {
            File = file;
        }
    }

    /// <summary>
    /// A video file read through AForge's FFmpeg file reader.
    /// </summary>
    [DataContract]
    public class FFmpegStream : VideoFile
    {
        public FFmpegStream(string name, string file) : base(name, file) { }

        protected override IVideoSource CreateSource()
        {
            return new AForge.Video.FFMPEG.VideoFileSource(File);
        }
    }

    /// <summary>
    /// A video file played through AForge's DirectShow file source.
    /// </summary>
    [DataContract]
    public class DirectShowStream : VideoFile
    {
        public DirectShowStream(string name, string file) : base(name, file) { }

        protected override IVideoSource CreateSource()
        {
            return new AForge.Video.DirectShow.FileVideoSource(File);
        }
    }
}
