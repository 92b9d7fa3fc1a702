// Replacement for AForge.NET's AForge.Video.FFMPEG.VideoFileWriter, written from how the
// program's callers use it (not from AForge's source): encodes frames into a video file through
// FFMpegCore and the system's ffmpeg.

using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using FFMpegCore;
using FFMpegCore.Pipes;

namespace AForge.Video.FFMPEG
{
    /// <summary>
    /// Writes frames into a video file. Open starts ffmpeg on a background task reading raw
    /// frames from a pipe; WriteVideoFrame copies each bitmap into a queue that feeds the pipe, so
    /// frames may come from any thread over any time; Close ends the queue and waits until ffmpeg
    /// has finished the file. Every frame lasts one frame period of the opened frame rate.
    ///
    /// Frames of another size than the opened one are stretched to it. Where a codec cannot
    /// encode the opened size, the picture is kept and the file's frames are larger: WMV1 and
    /// WMV2 need an even width, H263P a width and height that are multiples of 4 (no larger than
    /// 2048x1152, above which the picture is scaled down); the extra columns and rows are black.
    ///
    /// The file's extension picks the container as ffmpeg knows it (avi, mp4, wmv, flv, mpeg, ...);
    /// "h263" writes a bare H.263 stream, and "msmpeg4", "msmpeg4v2", "rawvideo" or an unknown
    /// extension an AVI file, which keeps raw frames readable with their size.
    /// </summary>
    public class VideoFileWriter : IDisposable
    {
        private static readonly string[] GuessableExtensions =
        {
            "avi", "mp4", "m4v", "mov", "mkv", "wmv", "asf", "flv", "mpeg", "mpg", "m1v", "m2v",
            "vob", "ts", "3gp", "3g2", "nut", "ogv", "webm", "dv", "h263", "yuv"
        };

        private readonly object _sync = new object();
        private BlockingCollection<RawFrame> _frames;
        private Task _encoding;
        private ConcurrentQueue<string> _errorLines;
        private string _fileName;
        private int _encodedWidth;
        private int _encodedHeight;
        private Rectangle _picture;
        private bool _anyFrame;

        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("The frame size must be positive: " + width + "x" + height + ".");
            }

            if (frameRate <= 0)
            {
                throw new ArgumentException("The frame rate must be positive: " + frameRate + ".", nameof(frameRate));
            }

            Close();

            var path = FFmpegTools.NativePath(fileName);
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("The folder of " + fileName + " does not exist.");
            }

            string encoder = Encoder(codec);
            string format = ContainerFormat(path, encoder);
            string arguments = encoder == "rawvideo" ? "" : "-pix_fmt yuv420p -q:v 4";
            FitSize(encoder, width, height, out _encodedWidth, out _encodedHeight, out _picture);

            // Keep at most about 256 MiB of frames waiting for ffmpeg; a writer then waits.
            long frameBytes = (long)_encodedWidth * _encodedHeight * 3;
            int capacity = (int)Math.Max(8, Math.Min(256, 256L * 1024 * 1024 / frameBytes));

            var frames = new BlockingCollection<RawFrame>(capacity);
            var options = FFmpegTools.Options();
            var errorLines = new ConcurrentQueue<string>();

            // The pipe source reads the first frame to learn the stream's format, so everything
            // from building the arguments on runs on the background task.
            var encoding = Task.Run(() =>
            {
                var source = new RawVideoPipeSource(frames.GetConsumingEnumerable())
                {
                    FrameRate = frameRate
                };

                return FFMpegArguments
                    .FromPipeInput(source)
                    .OutputToFile(path, true, o =>
                    {
                        o.WithVideoCodec(encoder);
                        if (format != null)
                        {
                            o.ForceFormat(format);
                        }

                        if (arguments.Length > 0)
                        {
                            o.WithCustomArgument(arguments);
                        }
                    })
                    .WithLogLevel(FFMpegCore.Enums.FFMpegLogLevel.Error)
                    .NotifyOnError(line =>
                    {
                        errorLines.Enqueue(line);
                        while (errorLines.Count > 10 && errorLines.TryDequeue(out _))
                        {
                        }
                    })
                    .ProcessAsynchronously(true, options);
            });

            lock (_sync)
            {
                _frames = frames;
                _encoding = encoding;
                _errorLines = errorLines;
                _fileName = fileName;
                _anyFrame = false;
            }
        }

        public void WriteVideoFrame(Bitmap frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            lock (_sync)
            {
                if (_frames == null)
                {
                    throw new InvalidOperationException("The video file writer is not open.");
                }

                ThrowIfEncodingEnded();

                RawFrame raw;
                if (frame.Width == _encodedWidth && frame.Height == _encodedHeight &&
                    _picture.Width == _encodedWidth && _picture.Height == _encodedHeight &&
                    frame.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    raw = RawFrame.FromBitmap(frame);
                }
                else
                {
                    using (var fitted = ImageHelper.To24bpp(frame, _encodedWidth, _encodedHeight, _picture))
                    {
                        raw = RawFrame.FromBitmap(fitted);
                    }
                }

                // The queue is bounded; while it is full, wait, unless ffmpeg has stopped reading.
                while (!_frames.TryAdd(raw, 200))
                {
                    ThrowIfEncodingEnded();
                }

                _anyFrame = true;
            }
        }

        /// <summary>
        /// Ends the file and waits for ffmpeg to finish it. Throws an IOException when ffmpeg
        /// failed on frames that were written; a writer closed before any frame writes no file.
        /// </summary>
        public void Close()
        {
            BlockingCollection<RawFrame> frames;
            Task encoding;
            bool anyFrame;
            string fileName;
            ConcurrentQueue<string> errorLines;
            lock (_sync)
            {
                frames = _frames;
                encoding = _encoding;
                anyFrame = _anyFrame;
                fileName = _fileName;
                errorLines = _errorLines;
                _frames = null;
                _encoding = null;
            }

            if (frames == null)
            {
                return;
            }

            frames.CompleteAdding();
            try
            {
                encoding.Wait();
            }
            catch (AggregateException e)
            {
                if (anyFrame)
                {
                    var inner = e.GetBaseException();
                    throw new IOException("Writing the video file " + fileName + " failed: " + Describe(inner, errorLines), inner);
                }
            }
            finally
            {
                frames.Dispose();
            }
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            catch (IOException)
            {
                // Dispose cannot report; Close does.
            }
        }

        private void ThrowIfEncodingEnded()
        {
            if (_encoding.IsCompleted)
            {
                var error = _encoding.Exception?.GetBaseException();
                throw new IOException("ffmpeg stopped writing " + _fileName + ": " + Describe(error, _errorLines), error);
            }
        }

        /// <summary>What ffmpeg said on its error output, or else the exception's message.</summary>
        private static string Describe(Exception error, ConcurrentQueue<string> errorLines)
        {
            var said = string.Join(" ", errorLines ?? new ConcurrentQueue<string>()).Trim();
            if (said.Length > 0)
            {
                return said;
            }

            return error != null ? error.Message : "it ended early.";
        }

        /// <summary>The ffmpeg encoder for each codec (all of them in Debian's ffmpeg).</summary>
        private static string Encoder(VideoCodec codec)
        {
            switch (codec)
            {
                case VideoCodec.WMV1:
                    return "wmv1";
                case VideoCodec.WMV2:
                    return "wmv2";
                case VideoCodec.MSMPEG4v2:
                    return "msmpeg4v2";
                case VideoCodec.MSMPEG4v3:
                    return "msmpeg4";
                case VideoCodec.H263P:
                    return "h263p";
                case VideoCodec.FLV1:
                    return "flv";
                case VideoCodec.MPEG2:
                    return "mpeg2video";
                case VideoCodec.Raw:
                    return "rawvideo";
                default:
                    return "mpeg4";
            }
        }

        /// <summary>
        /// The muxer to force, or null when ffmpeg guesses it from the extension.
        /// </summary>
        private static string ContainerFormat(string path, string encoder)
        {
            var extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            if (extension == "h263")
            {
                // The bare H.263 muxer takes only H.263 streams.
                return encoder == "h263p" ? "h263" : "avi";
            }

            return Array.IndexOf(GuessableExtensions, extension) >= 0 ? null : "avi";
        }

        /// <summary>
        /// The size of the encoded frames and where the picture lies in them, for the limits of
        /// the encoder.
        /// </summary>
        private static void FitSize(string encoder, int width, int height, out int encodedWidth, out int encodedHeight, out Rectangle picture)
        {
            int pictureWidth = width;
            int pictureHeight = height;
            int widthStep = 1;
            int heightStep = 1;

            if (encoder == "wmv1" || encoder == "wmv2")
            {
                widthStep = 2;
            }
            else if (encoder == "h263p")
            {
                widthStep = 4;
                heightStep = 4;
                const int maxWidth = 2048;
                const int maxHeight = 1152;
                if (width > maxWidth || height > maxHeight)
                {
                    double scale = Math.Min((double)maxWidth / width, (double)maxHeight / height);
                    pictureWidth = Math.Max(1, (int)Math.Floor(width * scale));
                    pictureHeight = Math.Max(1, (int)Math.Floor(height * scale));
                }
            }

            encodedWidth = (pictureWidth + widthStep - 1) / widthStep * widthStep;
            encodedHeight = (pictureHeight + heightStep - 1) / heightStep * heightStep;
            picture = new Rectangle(0, 0, pictureWidth, pictureHeight);
        }
    }
}
