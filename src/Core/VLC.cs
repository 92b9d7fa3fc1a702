/*
 * Plays URL through libvlc and raises each decoded picture as a 32bpp Bitmap in an AForge
 * NewFrame, so a VLC item runs like any other Video input. Start builds a LibVLC, Media and
 * MediaPlayer and registers callbacks: OnFormat picks the size, OnLock hands libvlc one unmanaged
 * buffer and OnDisplay copies each picture out under _Sync. End of stream, player errors, failed
 * starts and user stops all pass through Finish, which raises the end events once, and then
 * through Release, which frees the native objects on the thread pool and sets _Done.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using AForge.Video;

using VLCLib = LibVLCSharp.Shared;

namespace DorbeVan.Manager.Core
{
    /// <summary>
    /// A stream or file played through libvlc (LibVLCSharp): every new picture it decodes is copied
    /// into a new 32bpp Bitmap and handed on as a frame. Sound is not played.
    /// </summary>
    [DataContract]
    public class VLC : Video
    {
        [DataMember] public string URL;

        public VLC(string name, string url) : base(name)
        {
            URL = url;
        }

        protected override IVideoSource CreateSource()
        {
            return new VLCSource(URL);
        }

        /// <summary>
        /// One playback of URL. libvlc calls back on its own threads, where libvlc must not be
        /// called again, so stopping and freeing the player runs on the thread pool.
        /// </summary>
        private class VLCSource : IVideoSource
        {
            private static readonly object InitLock = new object();
            private static bool _Initialized;
            /// <summary>
            /// Per thread: true only while this source raises its events from Finish or OnDisplay,
            /// so a handler that calls WaitForStop on that thread returns at once.
            /// </summary>
            [ThreadStatic] private static bool _InCallback;

            // libvlc holds these delegates as native pointers: the fields keep them from the GC.
            private readonly VLCLib.MediaPlayer.LibVLCVideoFormatCb _FormatCb;
            private readonly VLCLib.MediaPlayer.LibVLCVideoCleanupCb _CleanupCb;
            private readonly VLCLib.MediaPlayer.LibVLCVideoLockCb _LockCb;
            private readonly VLCLib.MediaPlayer.LibVLCVideoUnlockCb _UnlockCb;
            private readonly VLCLib.MediaPlayer.LibVLCVideoDisplayCb _DisplayCb;

            private readonly object _Sync = new object();
            /// <summary>
            /// Set whenever no playback holds libvlc objects, so it starts set; Start resets it and
            /// only Release sets it again.
            /// </summary>
            private readonly ManualResetEvent _Done = new ManualResetEvent(true);
            private VLCLib.LibVLC _LibVLC;
            private VLCLib.Media _Media;
            private VLCLib.MediaPlayer _Player;
            private IntPtr _Buffer;
            private byte[] _Pixels;
            /// <summary>
            /// _Width and _Height are the size libvlc writes in, _Visible the size frames are
            /// handed on at, and _Unsized counts pictures shown while _Visible is unknown.
            /// </summary>
            private int _Width, _Height, _Unsized;
            private Size _Visible;
            private volatile bool _Running, _Stopping;
            /// <summary>
            /// _Finished is 0 or 1 and is swapped with Interlocked so the end events fire once per
            /// Start.
            /// </summary>
            private int _Finished, _FramesReceived;
            private long _BytesReceived;

            public event NewFrameEventHandler NewFrame;
            public event VideoSourceErrorEventHandler VideoSourceError;
            public event PlayingFinishedEventHandler PlayingFinished;

            public VLCSource(string source)
            {
                Source = source;
                _FormatCb = OnFormat;
                _CleanupCb = OnCleanup;
                _LockCb = OnLock;
                _UnlockCb = (opaque, picture, planes) => { };
                _DisplayCb = OnDisplay;
            }

            public string Source { get; private set; }
            public int FramesReceived { get { return _FramesReceived; } }
            public long BytesReceived { get { return Interlocked.Read(ref _BytesReceived); } }
            public bool IsRunning { get { return _Running; } }

            public void Start()
            {
                // A new playback waits until the last one has been released; Start while Release
                // is still running does nothing.
                if (_Running || !_Done.WaitOne(0))
                    return;
                _Running = true;
                _Stopping = false;
                _Finished = 0;
                _Done.Reset();
                try
                {
                    lock (InitLock)
                    {
                        if (!_Initialized)
                            global::LibVLCSharp.Shared.Core.Initialize();
                        _Initialized = true;
                    }
                    // Sound, title and OSD are off and decoding stays in software, so libvlc only
                    // delivers pictures to the callbacks.
                    _LibVLC = new VLCLib.LibVLC("--quiet", "--no-audio", "--aout=adummy", "--no-xlib",
                        "--avcodec-hw=none", "--no-video-title-show", "--no-osd");
                    // A source containing "://" is opened as a location; anything else is opened
                    // as a local file path.
                    _Media = new VLCLib.Media(_LibVLC, Source, Source.Contains("://") ? VLCLib.FromType.FromLocation : VLCLib.FromType.FromPath);
                    _Player = new VLCLib.MediaPlayer(_Media);
                    _Player.SetVideoFormatCallbacks(_FormatCb, _CleanupCb);
                    _Player.SetVideoCallbacks(_LockCb, _UnlockCb, _DisplayCb);
                    // These events come on libvlc's threads, so Finish only raises events and
                    // queues the release instead of calling libvlc there.
                    _Player.EndReached += (s, e) => Finish(ReasonToFinishPlaying.EndOfStreamReached, null);
                    _Player.EncounteredError += (s, e) => Finish(ReasonToFinishPlaying.VideoSourceError, "VLC could not play " + Source);
                    if (!_Player.Play())
                        throw new InvalidOperationException("VLC could not start " + Source);
                }
                catch (Exception ex)
                {
                    // Finish also queues Release, which disposes whatever part of the player was
                    // made and sets _Done, so a later Start can try again.
                    Finish(ReasonToFinishPlaying.VideoSourceError, ex.Message);
                }
            }

            public void SignalToStop()
            {
                lock (_Sync)
                {
                    // Checked under _Sync so two callers queue Release only once; once _Done is
                    // set there is nothing left to release.
                    if (_Stopping || _Done.WaitOne(0))
                        return;
                    _Stopping = true;
                }
                // Release runs on the thread pool because stopping the player waits for libvlc's
                // threads, and this may be called from one of them.
                ThreadPool.QueueUserWorkItem(state => Release());
            }

            public void WaitForStop()
            {
                // Inside a libvlc callback, stopping the player would wait for this very thread.
                if (!_InCallback)
                    _Done.WaitOne();
            }

            public void Stop()
            {
                SignalToStop();
                WaitForStop();
            }

            private void Finish(ReasonToFinishPlaying reason, string error)
            {
                // Only the first caller goes on, whether end of stream, an error or Release; later
                // calls return at once.
                if (Interlocked.Exchange(ref _Finished, 1) == 1)
                    return;
                _Running = false;
                _InCallback = true;
                try
                {
                    if (error != null && VideoSourceError != null)
                        VideoSourceError(this, new VideoSourceErrorEventArgs(error));
                    if (PlayingFinished != null)
                        PlayingFinished(this, reason);
                }
                finally
                {
                    _InCallback = false;
                }
                // Finish always ends by asking for the release, so a stream that ends by itself
                // also frees its player.
                SignalToStop();
            }

            private void Release()
            {
                // Stopping the player waits for its playback threads, so the callbacks are done
                // before the objects and buffer below are freed.
                if (_Player != null)
                    _Player.Stop();
                // On a user stop this raises PlayingFinished with StoppedByUser; after an end or
                // an error it does nothing.
                Finish(ReasonToFinishPlaying.StoppedByUser, null);
                lock (_Sync)
                {
                    if (_Player != null)
                        _Player.Dispose();
                    if (_Media != null)
                        _Media.Dispose();
                    if (_LibVLC != null)
                        _LibVLC.Dispose();
                    _Player = null;
                    _Media = null;
                    _LibVLC = null;
                    FreeBuffer();
                    _Running = false;
                    _Done.Set();
                }
            }

            /// <summary>
            /// The picture's visible size as the media's video track tells it, or Size.Empty while
            /// unknown (a stream without headers tells it after its first decoded picture).
            /// </summary>
            private Size TrackSize()
            {
                foreach (VLCLib.MediaTrack track in _Media.Tracks)
                {
                    if (track.TrackType == VLCLib.TrackType.Video && track.Data.Video.Width > 0 && track.Data.Video.Height > 0)
                        return new Size((int)track.Data.Video.Width, (int)track.Data.Video.Height);
                }
                return Size.Empty;
            }

            private uint OnFormat(ref IntPtr opaque, IntPtr chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
            {
                // libvlc offers the decoder's padded size and scales the visible picture to the size
                // asked for: ask for the visible size when it is known.
                Size visible = TrackSize();
                if (!visible.IsEmpty)
                {
                    width = (uint)visible.Width;
                    height = (uint)visible.Height;
                }
                // RV32 asks for 4 bytes a pixel in one plane, which is why pitches is width * 4
                // and the Bitmap below is 32bpp.
                Marshal.Copy(Encoding.ASCII.GetBytes("RV32"), 0, chroma, 4);
                pitches = width * 4;
                lines = height;
                lock (_Sync)
                {
                    FreeBuffer();
                    _Width = (int)width;
                    _Height = (int)height;
                    _Visible = visible;
                    _Unsized = 0;
                    _Pixels = new byte[_Width * 4 * _Height];
                    // Spare rows: some converters write a little past the last line.
                    _Buffer = Marshal.AllocHGlobal(_Width * 4 * (_Height + 32));
                }
                return 1;
            }

            /// <summary>
            /// With the buffer gone, OnDisplay drops pictures until OnFormat allocates a new one.
            /// </summary>
            private void OnCleanup(ref IntPtr opaque)
            {
                lock (_Sync)
                    FreeBuffer();
            }

            private void FreeBuffer()
            {
                if (_Buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(_Buffer);
                _Buffer = IntPtr.Zero;
            }

            private IntPtr OnLock(IntPtr opaque, IntPtr planes)
            {
                // Every picture is written into the one buffer from OnFormat; the returned picture
                // id is unused, since OnDisplay ignores it.
                Marshal.WriteIntPtr(planes, _Buffer);
                return IntPtr.Zero;
            }

            private void OnDisplay(IntPtr opaque, IntPtr picture)
            {
                Bitmap frame;
                lock (_Sync)
                {
                    if (_Buffer == IntPtr.Zero || _Stopping)
                        return;
                    // Without a known size the picture was stretched to the padded size: wait a few
                    // pictures for the track to tell the real one, then shrink frames back to it.
                    if (_Visible.IsEmpty)
                    {
                        _Visible = TrackSize();
                        // _Unsized goes from 1 to 24 over the skipped pictures; the 25th without a
                        // size gives up and keeps libvlc's size.
                        if (_Visible.IsEmpty && ++_Unsized < 25)
                            return;
                        if (_Visible.IsEmpty)
                            _Visible = new Size(_Width, _Height);
                    }
                    // The buffer is copied to managed memory first; the loop then copies row by
                    // row because the Bitmap's Stride need not equal _Width * 4.
                    Marshal.Copy(_Buffer, _Pixels, 0, _Pixels.Length);
                    frame = new Bitmap(_Width, _Height, PixelFormat.Format32bppRgb);
                    BitmapData data = frame.LockBits(new Rectangle(0, 0, _Width, _Height), ImageLockMode.WriteOnly, frame.PixelFormat);
                    for (int y = 0; y < _Height; y++)
                        Marshal.Copy(_Pixels, y * _Width * 4, data.Scan0 + y * data.Stride, _Width * 4);
                    frame.UnlockBits(data);
                    // For example, a picture decoded at 1920x1088 before the track reported
                    // 1920x1080 is redrawn scaled to 1920x1080, and the padded copy is disposed.
                    if (_Visible.Width != _Width || _Visible.Height != _Height)
                    {
                        Bitmap padded = frame;
                        frame = new Bitmap(_Visible.Width, _Visible.Height, PixelFormat.Format32bppRgb);
                        using (Graphics graphics = Graphics.FromImage(frame))
                            graphics.DrawImage(padded, 0, 0, _Visible.Width, _Visible.Height);
                        padded.Dispose();
                    }
                    _FramesReceived++;
                    Interlocked.Add(ref _BytesReceived, frame.Width * frame.Height * 4);
                }
                // The frame is not disposed after the event: DocVideo still shows it later.
                _InCallback = true;
                try
                {
                    // Raised after the lock is released, so a handler does not hold up libvlc's
                    // other callbacks or Release.
                    if (NewFrame != null)
                        NewFrame(this, new NewFrameEventArgs(frame));
                }
                finally
                {
                    _InCallback = false;
                }
            }
        }
    }
}
