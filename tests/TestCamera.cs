/*
 * Serves one green 320×240 JPEG over HTTP on the loopback so camera inputs can be tested without
 * real hardware. The constructor encodes the picture once, starts the listener on a port the
 * system picks, and starts a background accept thread. Each connection is answered on its own
 * thread. Dispose stops the listener, which ends the accept loop through the exception it causes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DorbeVan.Manager.Tests
{
    /// <summary>
    /// An HTTP camera on 127.0.0.1: /mjpeg sends a multipart stream of JPEG pictures, any other
    /// path one JPEG picture.
    /// </summary>
    sealed class TestCamera : IDisposable
    {
        public const int Width = 320, Height = 240;
        /// <summary>
        /// Port 0 lets the system choose a free port, and Url reads the chosen one back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly byte[] _Jpeg;

        public TestCamera()
        {
            using (Bitmap bitmap = TestEnv.Frame(Width, Height, Color.Green))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                _Jpeg = stream.ToArray();
            }
            _Listener.Start();
            // Background threads do not keep the test process alive after the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url
        {
            get { return "http://localhost:" + ((IPEndPoint)_Listener.LocalEndpoint).Port + "/"; }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // After Dispose stops the listener, this call throws, and the empty catch
                    // below ends the loop.
                    TcpClient client = _Listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Answer(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string request = reader.ReadLine();
                    // Reads and discards the header lines up to the blank line that ends the
                    // request.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                    // A client that closes before sending a line gives null here, and the
                    // exception that follows is swallowed by the catch.
                    if (request.Contains("/mjpeg"))
                    {
                        Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                        // Sends a part every 100 ms, about ten pictures a second. The loop ends
                        // only when a write fails after the client leaves.
                        while (true)
                        {
                            Write(stream, "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + _Jpeg.Length + "\r\n\r\n");
                            stream.Write(_Jpeg, 0, _Jpeg.Length);
                            Write(stream, "\r\n");
                            Thread.Sleep(100);
                        }
                    }
                    // Any other path gets one picture with its length, and the connection closes
                    // when the using block ends.
                    Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: image/jpeg\r\nContent-Length: " + _Jpeg.Length + "\r\n\r\n");
                    stream.Write(_Jpeg, 0, _Jpeg.Length);
                }
            }
            catch (Exception) { }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Only new connections stop here; streams already being served go on until their
            // clients disconnect.
            _Listener.Stop();
        }
    }
}
