/*
 * Drives each kind of video input through BackController as the program does: add, start, wait for
 * frames or an event, stop, remove. Each test first calls TestEnv.Use for fresh static settings
 * and an output folder. It removes its item in a finally block, so a failing assertion leaves
 * nothing registered for the next test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;

using AForge.Video;
using DorbeVan.Manager.Core;
using Xunit;

namespace DorbeVan.Manager.Tests
{
    public class VideoInputTests
    {
        /// <summary>
        /// Adds and starts the input as the program does, and gives the size of its first output
        /// frames (empty when none came) once it is stopped again.
        /// </summary>
        static Size Run(Video video, int frames = 3)
        {
            int count = 0;
            Size size = Size.Empty;
            // The handler is attached before the item is added and started, so no early frame is
            // missed; size keeps the latest frame's size.
            video.NewOutputFrame += (s, e) => { size = e.Frame.Size; count++; };
            BackController.AddMediaItem(video.Name, video);
            try
            {
                BackController.Start(video.Name);
                TestEnv.WaitFor(() => count >= frames, 20000);
                BackController.Stop(video.Name);
                Assert.False(video.IsRunning);
                return size;
            }
            finally { TestEnv.Remove(video.Name); }
        }

        [Theory]
        [InlineData("mjpeg")]
        [InlineData("jpeg")]
        public void ACameraDeliversOutputFramesOfItsSize(string kind)
        {
            TestEnv.Use(Editions.Free);
            using (var camera = new TestCamera())
            {
                Video cam = kind == "mjpeg" ? (Video)new MJPEGCam("cam", camera.Url + "mjpeg") : new JPEGCam("cam", camera.Url + "jpeg");
                Assert.Equal(new Size(TestCamera.Width, TestCamera.Height), Run(cam));
            }
        }

        [Fact]
        public void ACameraWhereNothingListensRaisesASourceErrorThatIsLogged()
        {
            string folder = TestEnv.Use(Editions.Free, recordLog: true);
            // Port 9 on localhost is expected to have no listener, so starting the camera fails
            // with a source error.
            var cam = new MJPEGCam("gone", "http://localhost:9/");
            bool failed = false;
            BackController.AddMediaItem("gone", cam);
            cam.VideoSourceError += (s, e) => failed = true;
            try
            {
                BackController.Start("gone");
                Assert.True(TestEnv.WaitFor(() => failed));

                // With RecordLog set, the error goes to a log file under the output folder's
                // gone/Log directory; Single fails unless exactly one file is there.
                string log = File.ReadAllText(TestEnv.Files(folder, "gone", "Log").Single());
                Assert.Contains(",gone,Log,VideoSourceError: ", log);
            }
            finally { TestEnv.Remove("gone"); }
        }

        [Fact]
        public void AScreenCaptureGivesFramesOfTheScreen()
        {
            TestEnv.Use(Editions.Free);
            Assert.Equal(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, Run(new ScreenCapture("screen") { FrameDelay = 100 }));
        }

        [Theory]
        [InlineData("ffmpeg")]
        [InlineData("vlc")]
        public void AVideoFilePlaysToItsEnd(string kind)
        {
            string folder = TestEnv.Use(Editions.Free);
            string file = Path.Combine(folder, "clip.mp4");
            // Makes a two-second 160x120 test pattern at 10 frames per second, 20 frames in all,
            // and waits so the file is complete before it plays.
            Process.Start("ffmpeg", "-loglevel error -f lavfi -i testsrc=size=160x120:rate=10 -t 2 -pix_fmt yuv420p " + file).WaitForExit();
            Video video = kind == "ffmpeg" ? (Video)new FFmpegStream("clip", file) : new VLC("clip", file);
            bool ended = false;
            // Any other finish reason sets ended back to false, so only a real end of stream
            // passes.
            video.PlayingFinished += (s, reason) => ended = reason == ReasonToFinishPlaying.EndOfStreamReached;
            BackController.AddMediaItem("clip", video);
            try
            {
                BackController.Start("clip");
                Assert.True(TestEnv.WaitFor(() => ended, 20000));
                Assert.Equal(new Size(160, 120), video.OutputFrame.Size);
                // At least 15 of the 20 frames must have been counted, which allows a few to be
                // dropped.
                Assert.True(video.FrameCount >= 15);
            }
            finally { TestEnv.Remove("clip"); }
        }
    }
}
