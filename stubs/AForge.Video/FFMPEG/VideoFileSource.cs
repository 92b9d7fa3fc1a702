// Replacement for AForge.NET's AForge.Video.FFMPEG.VideoFileSource, written from how the
// program's callers use it (not from AForge's source): decodes a video file into frames with
// FFMpegCore (probing, command line, finding the program) and the system's ffmpeg.

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FFMpegCore;

namespace AForge.Video.FFMPEG
{
    /// <summary>
    /// Plays a video file from its start: ffprobe (through FFMpegCore) gives the size and frame
    /// rate, ffmpeg decodes the video into raw bgr24 frames read from its standard output, and
    /// each frame is raised as a bitmap at the file's frame rate. At the end of the file
    /// PlayingFinished(EndOfStreamReached) is raised; a file that cannot be read gives a source
    /// error and PlayingFinished(VideoSourceError).
    /// </summary>
    public class VideoFileSource : VideoSourceBase
    {
        private const double FallbackFrameRate = 25;

        private readonly object _processSync = new object();
        private Process _process;

        public VideoFileSource(string source) : base(source)
        {
        }

        private protected override ReasonToFinishPlaying Run()
        {
            var path = FFmpegTools.NativePath(Source ?? "");
            if (!File.Exists(path))
            {
                RaiseVideoSourceError("The video file " + Source + " does not exist.");
                return ReasonToFinishPlaying.VideoSourceError;
            }

            var options = FFmpegTools.Options();
            var analysis = FFProbe.Analyse(path, options);
            var video = analysis.PrimaryVideoStream;
            if (video == null || video.Width <= 0 || video.Height <= 0)
            {
                RaiseVideoSourceError("The file " + Source + " holds no video.");
                return ReasonToFinishPlaying.VideoSourceError;
            }

            // ffmpeg turns rotated videos upright while decoding, so a quarter turn swaps the sides.
            int width = video.Width;
            int height = video.Height;
            if (Math.Abs(video.Rotation) % 180 == 90)
            {
                width = video.Height;
                height = video.Width;
            }

            double frameRate = ValidRate(video.AvgFrameRate) ?? ValidRate(video.FrameRate) ?? FallbackFrameRate;

            // FFMpegCore builds the command line and finds the program; the process is run here
            // and its standard output read to the end. (FFMpegCore's own output pipe is closed
            // as soon as ffmpeg exits, which loses the frames still buffered in the pipe when
            // they are read at the file's pace.) Every decoded frame is passed on once, as bare
            // streams (H.263) carry no timestamps to convert a frame rate by.
            var arguments = FFMpegArguments
                .FromFileInput(path)
                .OutputToUrl("pipe:1", o => o
                    .ForceFormat("rawvideo")
                    .WithCustomArgument("-pix_fmt bgr24 -an -sn -dn -vsync passthrough"))
                .Arguments;

            var startInfo = new ProcessStartInfo(GlobalFFOptions.GetFFMpegBinaryPath(options), "-nostdin -v error " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            var errorText = new StringBuilder();
            using (var process = new Process { StartInfo = startInfo })
            {
                process.ErrorDataReceived += (sender, e) =>
                {
                    lock (errorText)
                    {
                        if (e.Data != null && errorText.Length < 4000)
                        {
                            errorText.AppendLine(e.Data);
                        }
                    }
                };

                lock (_processSync)
                {
                    if (StopRequested)
                    {
                        return ReasonToFinishPlaying.StoppedByUser;
                    }

                    process.Start();
                    _process = process;
                }

                try
                {
                    process.StandardInput.Close();
                    process.BeginErrorReadLine();

                    bool ended = ReadFrames(process.StandardOutput.BaseStream, width, height, frameRate);
                    if (!ended)
                    {
                        Kill(process);
                        process.WaitForExit();
                        return ReasonToFinishPlaying.StoppedByUser;
                    }

                    process.WaitForExit();
                    if (process.ExitCode != 0 && !StopRequested)
                    {
                        string detail;
                        lock (errorText)
                        {
                            detail = errorText.ToString().Trim();
                        }

                        RaiseVideoSourceError("ffmpeg could not decode " + Source + " (exit code " + process.ExitCode + ")" + (detail.Length > 0 ? ": " + detail : "."));
                        return ReasonToFinishPlaying.VideoSourceError;
                    }

                    return ReasonToFinishPlaying.EndOfStreamReached;
                }
                catch (Exception) when (StopRequested)
                {
                    return ReasonToFinishPlaying.StoppedByUser;
                }
                finally
                {
                    lock (_processSync)
                    {
                        _process = null;
                    }

                    Kill(process);
                }
            }
        }

        private protected override void OnStopSignalled()
        {
            lock (_processSync)
            {
                if (_process != null)
                {
                    Kill(_process);
                }
            }
        }

        private static void Kill(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
                // It ended meanwhile.
            }
        }

        /// <summary>
        /// Cuts the decoded stream into frames and raises them at the frame rate; a frame that is
        /// late goes out at once rather than being dropped. Returns true when the stream ended,
        /// false when a stop was asked for.
        /// </summary>
        private bool ReadFrames(Stream stream, int width, int height, double frameRate)
        {
            int rowBytes = width * 3;
            var buffer = new byte[rowBytes * height];
            var clock = Stopwatch.StartNew();
            long index = 0;

            while (!StopRequested)
            {
                if (!ReadExactly(stream, buffer))
                {
                    return true;
                }

                AddBytesReceived(buffer.Length);

                long due = (long)(index * 1000 / frameRate);
                long wait = due - clock.ElapsedMilliseconds;
                if (wait > 0 && WaitForStopSignal((int)Math.Min(wait, int.MaxValue)))
                {
                    return false;
                }

                RaiseNewFrame(ToBitmap(buffer, width, height));
                index++;
            }

            return false;
        }

        /// <summary>Fills the buffer; false when the stream ends first.</summary>
        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int filled = 0;
            while (filled < buffer.Length)
            {
                int read = stream.Read(buffer, filled, buffer.Length - filled);
                if (read <= 0)
                {
                    return false;
                }

                filled += read;
            }

            return true;
        }

        private static Bitmap ToBitmap(byte[] data, int width, int height)
        {
            int rowBytes = width * 3;
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data, y * rowBytes, locked.Scan0 + y * locked.Stride, rowBytes);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }

            return bitmap;
        }

        private static double? ValidRate(double rate)
        {
            return rate > 0 && rate < 1000 && !double.IsNaN(rate) ? rate : (double?)null;
        }
    }
}
