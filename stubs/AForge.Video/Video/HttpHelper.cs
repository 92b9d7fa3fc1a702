// Part of the replacement for AForge.NET's HTTP video sources (MJPEGStream, JPEGStream): request
// set-up, abort on stop and JPEG decoding shared by both. Written for this replacement, not from AForge's source.

using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace AForge.Video
{
    /// <summary>
    /// The request an HTTP source has under way, so that a stop can abort it.
    /// </summary>
    internal sealed class HttpRequests
    {
        private readonly object _sync = new object();
        private HttpWebRequest _request;

        /// <summary>
        /// Sends a GET for the URL and gives its response, or null when the source is stopping.
        /// </summary>
        public HttpWebResponse Open(string url, Func<bool> stopRequested)
        {
            var request = HttpHelper.CreateRequest(url);
            lock (_sync)
            {
                if (stopRequested())
                {
                    return null;
                }

                _request = request;
            }

            return (HttpWebResponse)request.GetResponse();
        }

        public void Abort()
        {
            lock (_sync)
            {
                _request?.Abort();
            }
        }

        public void Forget()
        {
            lock (_sync)
            {
                _request = null;
            }
        }
    }

    internal static class HttpHelper
    {
        public const int TimeoutMilliseconds = 10000;

        /// <summary>
        /// A GET request for the URL, with the user and password of the URL (user:password@host)
        /// as credentials.
        /// </summary>
        public static HttpWebRequest CreateRequest(string url)
        {
            var uri = new Uri(url);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            request.KeepAlive = false;
            request.AllowAutoRedirect = true;

            // A stream holds its connection for as long as it runs, so the framework's default of
            // two connections per host would starve a third camera on the same host.
            if (request.ServicePoint.ConnectionLimit < 64)
            {
                request.ServicePoint.ConnectionLimit = 64;
            }

            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                var parts = uri.UserInfo.Split(new[] { ':' }, 2);
                var user = Uri.UnescapeDataString(parts[0]);
                var password = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                request.Credentials = new NetworkCredential(user, password);
                request.PreAuthenticate = true;
            }

            return request;
        }

        /// <summary>
        /// Decodes a picture held in the bytes into a bitmap that owns its pixels, starting at the
        /// JPEG start marker when there is junk before it.
        /// </summary>
        public static Bitmap Decode(byte[] data, int offset, int count)
        {
            for (int i = offset; i + 1 < offset + count; i++)
            {
                if (data[i] == 0xFF && data[i + 1] == 0xD8)
                {
                    count -= i - offset;
                    offset = i;
                    break;
                }
            }

            using (var stream = new MemoryStream(data, offset, count, false))
            using (var image = Image.FromStream(stream))
            {
                return ImageHelper.To24bpp(image);
            }
        }
    }
}
