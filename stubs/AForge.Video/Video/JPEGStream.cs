// Replacement for AForge.NET's AForge.Video.JPEGStream, written from how the program's callers
// use it (not from AForge's source): polls an HTTP URL that answers with one JPEG picture.

using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace AForge.Video
{
    /// <summary>
    /// A camera that answers each GET of its URL with one JPEG picture. The URL is fetched again
    /// FrameInterval milliseconds after the previous fetch started (at once when 0). A failed
    /// fetch is reported as a source error and tried again after a short wait until the source is
    /// stopped.
    /// </summary>
    public class JPEGStream : VideoSourceBase
    {
        private const int RetryDelayMilliseconds = 1000;

        private readonly HttpRequests _requests = new HttpRequests();

        public JPEGStream(string source) : base(source)
        {
        }

        /// <summary>Milliseconds between the starts of two fetches; 0 fetches as fast as the camera answers.</summary>
        public int FrameInterval { get; set; }

        private protected override ReasonToFinishPlaying Run()
        {
            var clock = new Stopwatch();
            while (!StopRequested)
            {
                clock.Restart();
                int wait;
                try
                {
                    var frame = Fetch();
                    if (frame != null)
                    {
                        RaiseNewFrame(frame);
                    }

                    wait = FrameInterval - (int)clock.ElapsedMilliseconds;
                }
                catch (Exception e)
                {
                    if (StopRequested)
                    {
                        break;
                    }

                    RaiseVideoSourceError(e.Message);
                    wait = Math.Max(RetryDelayMilliseconds, FrameInterval);
                }
                finally
                {
                    _requests.Forget();
                }

                if (WaitForStopSignal(wait))
                {
                    break;
                }
            }

            return ReasonToFinishPlaying.StoppedByUser;
        }

        private protected override void OnStopSignalled()
        {
            _requests.Abort();
        }

        private System.Drawing.Bitmap Fetch()
        {
            using (var response = _requests.Open(Source, () => StopRequested))
            {
                if (response == null)
                {
                    return null;
                }

                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    var buffer = new byte[64 * 1024];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        AddBytesReceived(read);
                        memory.Write(buffer, 0, read);
                    }

                    return HttpHelper.Decode(memory.GetBuffer(), 0, (int)memory.Length);
                }
            }
        }
    }
}
