// Replacement for AForge.NET's AForge.Video.MJPEGStream, written from how the program's callers
// use it (not from AForge's source): reads an HTTP multipart/x-mixed-replace stream of JPEG
// pictures on a background thread.

using System;
using System.IO;
using System.Net;
using System.Text;

namespace AForge.Video
{
    /// <summary>
    /// A camera that sends a multipart/x-mixed-replace stream of JPEG pictures over HTTP. Each part
    /// is decoded and raised as a frame. A failed connection is reported as a source error and
    /// tried again after a short wait until the source is stopped; a stream the server ends is
    /// opened again.
    /// </summary>
    public class MJPEGStream : VideoSourceBase
    {
        private const int RetryDelayMilliseconds = 1000;

        private readonly HttpRequests _requests = new HttpRequests();

        public MJPEGStream(string source) : base(source)
        {
        }

        private protected override ReasonToFinishPlaying Run()
        {
            while (!StopRequested)
            {
                try
                {
                    ReadStream();
                }
                catch (Exception e)
                {
                    if (StopRequested)
                    {
                        break;
                    }

                    RaiseVideoSourceError(e.Message);
                }
                finally
                {
                    _requests.Forget();
                }

                if (WaitForStopSignal(RetryDelayMilliseconds))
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

        private void ReadStream()
        {
            using (var response = _requests.Open(Source, () => StopRequested))
            {
                if (response == null)
                {
                    return;
                }

                var stream = response.GetResponseStream();
                var reader = new PartReader(stream, AddBytesReceived);
                string boundary = GetBoundary(response.ContentType);
                if (boundary == null)
                {
                    throw new InvalidDataException("Not a multipart stream: " + response.ContentType);
                }

                ReadParts(reader, boundary);
            }
        }

        /// <summary>
        /// The boundary parameter of a multipart content type, or null when there is none.
        /// </summary>
        private static string GetBoundary(string contentType)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                return null;
            }

            foreach (var parameter in contentType.Split(';'))
            {
                var pair = parameter.Trim();
                if (pair.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    var value = pair.Substring("boundary=".Length).Trim().Trim('"');
                    return value.Length > 0 ? value : null;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads parts separated by the boundary: the boundary line, header lines up to an empty
        /// line, then the picture, whose length is the Content-Length header when given and
        /// otherwise runs to the next boundary. Some cameras name the boundary with its leading
        /// dashes and some without, so a line is taken as a boundary line when it holds the name.
        /// </summary>
        private void ReadParts(PartReader reader, string boundary)
        {
            var boundaryBytes = Encoding.ASCII.GetBytes(boundary);
            bool atPartHeaders = false;

            while (!StopRequested)
            {
                if (!atPartHeaders)
                {
                    // Skip to the next boundary line.
                    string line;
                    do
                    {
                        line = reader.ReadLine();
                        if (line == null)
                        {
                            return;
                        }
                    }
                    while (line.IndexOf(boundary, StringComparison.Ordinal) < 0);

                    if (line.EndsWith(boundary + "--", StringComparison.Ordinal))
                    {
                        return;
                    }
                }

                int contentLength = -1;
                string header;
                while ((header = reader.ReadLine()) != null && header.Length > 0)
                {
                    int colon = header.IndexOf(':');
                    if (colon > 0 && header.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        int.TryParse(header.Substring(colon + 1).Trim(), out contentLength);
                    }
                }

                if (header == null)
                {
                    return;
                }

                byte[] data;
                int length;
                if (contentLength >= 0)
                {
                    data = reader.ReadExactly(contentLength);
                    if (data == null)
                    {
                        return;
                    }

                    length = data.Length;
                    atPartHeaders = false;
                }
                else
                {
                    data = reader.ReadUntil(boundaryBytes, out length);
                    if (data == null)
                    {
                        return;
                    }

                    // The boundary is consumed; finish its line, which ends the stream if it
                    // closes with two dashes.
                    string rest = reader.ReadLine();
                    if (rest == null || rest.StartsWith("--", StringComparison.Ordinal))
                    {
                        Deliver(data, length);
                        return;
                    }

                    atPartHeaders = true;
                }

                Deliver(data, length);
            }
        }

        private void Deliver(byte[] data, int length)
        {
            // A part cut at the boundary still ends with the line break and dashes before it; a
            // JPEG ends with its 0xFF 0xD9 marker, so those trailing characters are dropped.
            // Anything before the picture's start marker is skipped by the decoder helper; a part
            // that is not a picture is reported and skipped.
            while (length > 0 && (data[length - 1] == '\n' || data[length - 1] == '\r' || data[length - 1] == '-'))
            {
                length--;
            }

            if (length == 0 || StopRequested)
            {
                return;
            }

            System.Drawing.Bitmap frame;
            try
            {
                frame = HttpHelper.Decode(data, 0, length);
            }
            catch (Exception e)
            {
                RaiseVideoSourceError("Cannot decode a picture of the stream: " + e.Message);
                return;
            }

            RaiseNewFrame(frame);
        }

        /// <summary>
        /// Buffered reading of lines, fixed lengths and runs up to a delimiter from the response,
        /// counting every byte read from the network.
        /// </summary>
        private sealed class PartReader
        {
            private readonly Stream _stream;
            private readonly Action<long> _counter;
            private byte[] _buffer = new byte[64 * 1024];
            private int _start;
            private int _end;

            public PartReader(Stream stream, Action<long> counter)
            {
                _stream = stream;
                _counter = counter;
            }

            /// <summary>A line without its CR LF, or null at the end of the stream.</summary>
            public string ReadLine()
            {
                int searchFrom = _start;
                while (true)
                {
                    int newline = Array.IndexOf(_buffer, (byte)'\n', searchFrom, _end - searchFrom);
                    if (newline >= 0)
                    {
                        int length = newline - _start;
                        if (length > 0 && _buffer[newline - 1] == '\r')
                        {
                            length--;
                        }

                        var line = Encoding.ASCII.GetString(_buffer, _start, length);
                        _start = newline + 1;
                        return line;
                    }

                    searchFrom = _end;
                    int before = _start;
                    if (!Fill())
                    {
                        return null;
                    }

                    searchFrom -= before - _start;
                }
            }

            /// <summary>Exactly count bytes, or null if the stream ends first.</summary>
            public byte[] ReadExactly(int count)
            {
                var result = new byte[count];
                int copied = Math.Min(count, _end - _start);
                Buffer.BlockCopy(_buffer, _start, result, 0, copied);
                _start += copied;

                while (copied < count)
                {
                    int read = _stream.Read(result, copied, count - copied);
                    if (read <= 0)
                    {
                        return null;
                    }

                    _counter(read);
                    copied += read;
                }

                return result;
            }

            /// <summary>
            /// The bytes before the delimiter, consuming the delimiter; null if the stream ends
            /// first. The returned array may be longer than length.
            /// </summary>
            public byte[] ReadUntil(byte[] delimiter, out int length)
            {
                int searchFrom = _start;
                while (true)
                {
                    int found = IndexOf(_buffer, searchFrom, _end, delimiter);
                    if (found >= 0)
                    {
                        length = found - _start;
                        var result = new byte[length];
                        Buffer.BlockCopy(_buffer, _start, result, 0, length);
                        _start = found + delimiter.Length;
                        return result;
                    }

                    // Keep the tail that could start a delimiter split across reads.
                    searchFrom = Math.Max(_start, _end - delimiter.Length + 1);
                    int before = _start;
                    if (!Fill())
                    {
                        length = 0;
                        return null;
                    }

                    searchFrom -= before - _start;
                }
            }

            /// <summary>Reads more bytes, moving the unread ones to the front and growing the buffer when full.</summary>
            private bool Fill()
            {
                if (_start > 0)
                {
                    Buffer.BlockCopy(_buffer, _start, _buffer, 0, _end - _start);
                    _end -= _start;
                    _start = 0;
                }

                if (_end == _buffer.Length)
                {
                    if (_buffer.Length >= 64 * 1024 * 1024)
                    {
                        throw new InvalidDataException("A part of the stream is larger than 64 MiB.");
                    }

                    Array.Resize(ref _buffer, _buffer.Length * 2);
                }

                int read = _stream.Read(_buffer, _end, _buffer.Length - _end);
                if (read <= 0)
                {
                    return false;
                }

                _counter(read);
                _end += read;
                return true;
            }

            private static int IndexOf(byte[] buffer, int from, int end, byte[] pattern)
            {
                for (int i = from; i <= end - pattern.Length; i++)
                {
                    if (buffer[i] != pattern[0])
                    {
                        continue;
                    }

                    int j = 1;
                    while (j < pattern.Length && buffer[i + j] == pattern[j])
                    {
                        j++;
                    }

                    if (j == pattern.Length)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }
    }
}
