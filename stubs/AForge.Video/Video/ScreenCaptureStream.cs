// Replacement for AForge.NET's AForge.Video.ScreenCaptureStream, written from how the program's
// callers use it (not from AForge's source): copies a region of the screen at an interval.

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace AForge.Video
{
    /// <summary>
    /// Copies the region of the screen every FrameInterval milliseconds (as fast as it can when
    /// 0) and raises each copy as a frame. A copy that fails is reported as a source error and the
    /// source goes on at the next interval.
    /// </summary>
    public class ScreenCaptureStream : VideoSourceBase
    {
        private const int ErrorDelayMilliseconds = 1000;

        private readonly Rectangle _region;

        public ScreenCaptureStream(Rectangle region, int frameInterval) : base("Screen " + region)
        {
            _region = region;
            FrameInterval = Math.Max(0, frameInterval);
        }

        /// <summary>Milliseconds between the starts of two copies.</summary>
        public int FrameInterval { get; set; }

        private protected override ReasonToFinishPlaying Run()
        {
            if (_region.Width <= 0 || _region.Height <= 0)
            {
                RaiseVideoSourceError("The screen region " + _region + " is empty.");
                return ReasonToFinishPlaying.VideoSourceError;
            }

            var problem = DisplayProblem();
            if (problem != null)
            {
                RaiseVideoSourceError(problem);
                return ReasonToFinishPlaying.VideoSourceError;
            }

            var clock = new Stopwatch();
            while (!StopRequested)
            {
                clock.Restart();
                int wait;
                Bitmap frame = null;
                try
                {
                    frame = new Bitmap(_region.Width, _region.Height, PixelFormat.Format24bppRgb);
                    using (var graphics = Graphics.FromImage(frame))
                    {
                        graphics.CopyFromScreen(_region.Location, Point.Empty, _region.Size, CopyPixelOperation.SourceCopy);
                    }

                    AddBytesReceived((long)_region.Width * _region.Height * 3);
                    var copied = frame;
                    frame = null;
                    RaiseNewFrame(copied);
                    wait = FrameInterval - (int)clock.ElapsedMilliseconds;
                }
                catch (Exception e)
                {
                    frame?.Dispose();
                    RaiseVideoSourceError("Cannot copy the screen: " + e.Message);
                    wait = Math.Max(ErrorDelayMilliseconds, FrameInterval);
                }

                if (WaitForStopSignal(wait))
                {
                    break;
                }
            }

            return ReasonToFinishPlaying.StoppedByUser;
        }

        /// <summary>
        /// Why the screen cannot be copied here, or null when it can. Mono copies the screen
        /// through X11 and crashes the whole process when no X display can be opened, so on
        /// Linux and other X11 systems the display is tried first.
        /// </summary>
        private static string DisplayProblem()
        {
            bool x11 = Environment.OSVersion.Platform == PlatformID.Unix &&
                !Directory.Exists("/System/Library/Frameworks");
            if (!x11)
            {
                return null;
            }

            var display = Environment.GetEnvironmentVariable("DISPLAY");
            if (string.IsNullOrEmpty(display))
            {
                return "Cannot copy the screen: there is no X display (DISPLAY is not set).";
            }

            try
            {
                var handle = XOpenDisplay(IntPtr.Zero);
                if (handle == IntPtr.Zero)
                {
                    return "Cannot copy the screen: the X display " + display + " cannot be opened.";
                }

                XCloseDisplay(handle);
                return null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return "Cannot copy the screen: the X11 library is missing (" + e.Message + ").";
            }
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
