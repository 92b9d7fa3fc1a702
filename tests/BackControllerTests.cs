/*
 * Tests BackController's static frame, log, snapshot, automation, schedule and recording paths.
 * There is no real camera: frames are pushed straight into BackController.OnNewFrame, and effects
 * are read back from files under the folder TestEnv.Use returns or from BackController.Actions.
 * X10 commands are caught by a TcpListener on the loopback at X10.GatewayPort, which reads one
 * line per connection. All tests share BackController's static state, so each one removes the
 * media names it added in a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AForge.Video;
using DorbeVan.Manager.Automation;
using DorbeVan.Manager.Core;
using Xunit;

namespace DorbeVan.Manager.Tests
{
    public class BackControllerTests
    {
        /// <summary>
        /// The address is never served here; frames reach the camera only through SendFrame.
        /// </summary>
        static MJPEGCam AddCam(string name)
        {
            var cam = new MJPEGCam(name, "http://localhost:9/");
            BackController.AddMediaItem(name, cam);
            return cam;
        }

        static void SendFrame(Video video, Color color)
        {
            // Every frame is 160×120, the size the snapshot, X10 and recording checks expect back.
            BackController.OnNewFrame(video, new NewFrameEventArgs(TestEnv.Frame(160, 120, color)));
        }

        [Fact]
        public void ALogEventWritesACsvLineOfTimeNameTypeAndLog()
        {
            string folder = TestEnv.Use(Editions.Free, recordLog: true);
            var e = new LogEventArgs("cam", "Log", "lost, then found");

            BackController.WriteLog(null, e);
            // Closes BackController's writers before the log file is read back.
            BackController.WriterClose();

            string line = File.ReadAllLines(TestEnv.Files(folder, "cam", "Log").Single()).Single();
            // The expected line holds the time, name and type, then the log text. The log text is
            // quoted because it contains a comma.
            Assert.Equal(e.DateTime + ",cam,Log,\"lost, then found\"", line);
        }

        [Fact]
        public void ASnapshotWritesOneImageAndClearsItsFlag()
        {
            string folder = TestEnv.Use(Editions.Bronze);
            var cam = AddCam("snap");
            try
            {
                // Sets the SaveImageSource flag. The next frame writes one JPEG and clears the
                // flag, as the assert below checks.
                BackController.SnapSource("snap");
                SendFrame(cam, Color.Red);

                string file = TestEnv.Files(folder, "snap", "Image").Single();
                Assert.EndsWith(".jpg", file);
                Assert.Equal(new Size(160, 120), Image.FromFile(file).Size);
                Assert.False(BackController.Actions.Get("snap", Act.SaveImageSource, false));

                // With the first image deleted, an empty folder after the blue frame shows that
                // the cleared flag wrote no second image.
                File.Delete(file);
                SendFrame(cam, Color.Blue);
                Assert.Empty(TestEnv.Files(folder, "snap", "Image"));
            }
            finally { TestEnv.Remove("snap"); }
        }

        [Fact]
        public void EachFrameReleasesTheOutputFrameItReplaces()
        {
            TestEnv.Use(Editions.Free);
            var cam = AddCam("gdi");
            try
            {
                SendFrame(cam, Color.Red);
                Bitmap first = cam.OutputFrame;
                SendFrame(cam, Color.Blue);
                // A disposed GDI+ Bitmap throws ArgumentException on Width, so this shows
                // OnNewFrame disposed the red frame when the blue one replaced it.
                Assert.Throws<ArgumentException>(() => first.Width);
                Assert.Equal(Color.Blue.ToArgb(), cam.OutputFrame.GetPixel(0, 0).ToArgb());
            }
            finally { TestEnv.Remove("gdi"); }
        }

        [Fact]
        public void AnAutomationBlockEnumeratesItsStepsInOrderEachTimeAndOnceLoaded()
        {
            var block = new AutoBlock();
            block.Add(new AutoSecLogic("lamp", "on", "", AutoCond.Continue, 0));
            block.Add(new AutoSecLogic("lamp", "off", "", AutoCond.Continue, 1));
            // AutoSecLogic is passed as a known type so the serializer can write and read the
            // steps' concrete type.
            var serializer = new DataContractSerializer(typeof(AutoBlock), new[] { typeof(AutoSecLogic) });
            var stream = new MemoryStream();
            serializer.WriteObject(stream, block);
            stream.Position = 0;
            var loaded = (AutoBlock)serializer.ReadObject(stream);

            // Enumerating the same block twice checks that enumeration restarts from the first
            // step. The deserialized copy must enumerate the same way.
            foreach (AutoBlock each in new[] { block, block, loaded })
            {
                var commands = new System.Collections.Generic.List<string>();
                foreach (AutoSecLogic logic in each)
                    commands.Add(logic.Command);
                Assert.Equal(new[] { "on", "off" }, commands);
            }
        }

        [Fact]
        public async Task AnX10StepSendsItsCommandToTheGatewayAndTheFrameGoesOnWithout()
        {
            TestEnv.Use(Editions.Free);
            var cam = AddCam("door");
            BackController.AddMediaItem("lamp", new X10PLC("lamp", "A5"));
            BackController.ManMedia["door"].AutoBlock = new AutoBlock();
            BackController.ManMedia["door"].AutoBlock.Add(new AutoSecLogic("lamp", "on", "", AutoCond.Continue, 0));
            // Stands in for the X10 gateway. X10PLC "A5" with command "on" should arrive as the
            // line "plc A5 on".
            var gateway = new TcpListener(IPAddress.Loopback, X10.GatewayPort);
            try
            {
                gateway.Start();
                Task<string> received = Task.Run(() =>
                {
                    using (TcpClient client = gateway.AcceptTcpClient())
                        return new StreamReader(client.GetStream()).ReadLine();
                });

                SendFrame(cam, Color.Red);
                // The 5-second delay makes the test fail instead of hanging if no command ever
                // arrives.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(5000)));
                Assert.Equal("plc A5 on", await received);
                gateway.Stop();

                // With the gateway stopped, the block's send has nowhere to go. A new 160×120
                // OutputFrame shows the frame was still handled.
                cam.OutputFrame = null;
                SendFrame(cam, Color.Blue);
                Assert.Equal(new Size(160, 120), cam.OutputFrame.Size);
            }
            finally
            {
                gateway.Stop();
                TestEnv.Remove("door", "lamp");
            }
        }

        [Fact]
        public void AStepThatSkipsPassesOverTheNextAndAStepThatBreaksEndsTheBlock()
        {
            TestEnv.Use(Editions.Free);
            var cam = AddCam("hall");
            BackController.AddMediaItem("lamp", new X10RF("lamp", "B2"));
            var block = new AutoBlock();
            // Traced: step 0 "on" is sent and SkipNext passes over step 1 "off". Step 2 "dim 10"
            // is sent and Break ends the block, so step 3 "bright" never goes. Only two lines are
            // expected.
            block.Add(new AutoSecLogic("lamp", "on", "", AutoCond.SkipNext, 0));
            block.Add(new AutoSecLogic("lamp", "off", "", AutoCond.Continue, 1));
            block.Add(new AutoSecLogic("lamp", "dim", "10", AutoCond.Break, 2));
            block.Add(new AutoSecLogic("lamp", "bright", "", AutoCond.Continue, 3));
            BackController.ManMedia["hall"].AutoBlock = block;
            var gateway = new TcpListener(IPAddress.Loopback, X10.GatewayPort);
            var received = new System.Collections.Concurrent.ConcurrentQueue<string>();
            try
            {
                gateway.Start();
                Task.Run(() =>
                {
                    // Accepts connections until gateway.Stop in the finally makes AcceptTcpClient
                    // throw, which ends this task.
                    while (true)
                        using (TcpClient client = gateway.AcceptTcpClient())
                            received.Enqueue(new StreamReader(client.GetStream()).ReadLine());
                });

                SendFrame(cam, Color.Red);
                Assert.True(TestEnv.WaitFor(() => received.Count >= 2));
                // Waits a little longer so that a third command, if one were sent, would be queued
                // before the exact comparison.
                System.Threading.Thread.Sleep(200);
                Assert.Equal(new[] { "rf B2 on", "rf B2 dim 10" }, received.ToArray());
            }
            finally
            {
                gateway.Stop();
                TestEnv.Remove("hall", "lamp");
            }
        }

        [Fact]
        public void TheMinuteTickStartsAndStopsInputsByTheirSchedule()
        {
            TestEnv.Use(Editions.Free);
            DayOfWeek today = DateTime.Now.DayOfWeek;
            var on = AddCam("on");
            var off = AddCam("off");
            AddCam("none");
            BackController.ManMedia["on"].Schedule = new Schedule();
            // "on" is scheduled for all of today. "off" is scheduled only for tomorrow: (today +
            // 1) % 7, so Saturday (6) gives Sunday (0).
            BackController.ManMedia["on"].Schedule.Add(today, TimeSpan.Zero, TimeSpan.FromDays(1));
            BackController.ManMedia["off"].Schedule = new Schedule();
            BackController.ManMedia["off"].Schedule.Add((DayOfWeek)(((int)today + 1) % 7), TimeSpan.Zero, TimeSpan.FromDays(1));
            // Both ScheduleLimit flags start opposite to what the tick should leave, so the
            // asserts show the tick set them.
            BackController.Actions.Set("on", Act.ScheduleLimit, true);
            BackController.Actions.Set("off", Act.ScheduleLimit, false);
            BackController.RecordSource("off", true);
            BackController.Start("off");
            try
            {
                // Runs the minute handler directly with null arguments instead of waiting for its
                // timer.
                BackController.OnMinute_Elapsed(null, null);

                Assert.True(on.IsRunning);
                Assert.False(BackController.Actions.Get("on", Act.ScheduleLimit, true));
                Assert.False(off.IsRunning);
                // The stopped input gets its ScheduleLimit flag set and its RecordSource flag
                // cleared. An input without a schedule gets no Actions entry at all.
                Assert.True(BackController.Actions.Get("off", Act.ScheduleLimit, false));
                Assert.False(BackController.Actions.Get("off", Act.RecordSource, false));
                Assert.False(BackController.Actions.ContainsKey("none"));
            }
            finally { TestEnv.Remove("on", "off", "none"); }
        }

        [Fact]
        public void RecordingWritesAVideoFileOfTheFramesAndNothingAtTheFreeEdition()
        {
            foreach (Editions edition in new[] { Editions.Free, Editions.Bronze })
            {
                string folder = TestEnv.Use(edition);
                var cam = AddCam("rec");
                try
                {
                    BackController.RecordSource("rec", true);
                    for (int i = 0; i < 10; i++)
                        SendFrame(cam, i % 2 == 0 ? Color.Red : Color.Blue);
                    // Closes the writer so the video file is complete before it is read.
                    BackController.WriterClose();

                    string[] files = TestEnv.Files(folder, "rec", "Source");
                    if (edition == Editions.Free)
                    {
                        Assert.Empty(files);
                        continue;
                    }
                    Assert.EndsWith(".mp4", files.Single());

                    // Reads the recording back. At least ten frames of 160×120 show that the video
                    // holds the pushed frames at their size.
                    var back = new FFmpegStream("back", files.Single());
                    Size size = Size.Empty;
                    int frames = 0;
                    back.NewFrame += (s, e) => { size = e.Frame.Size; frames++; };
                    back.Start();
                    Assert.True(TestEnv.WaitFor(() => frames >= 10));
                    back.Stop();
                    Assert.Equal(new Size(160, 120), size);
                }
                finally { TestEnv.Remove("rec"); }
            }
        }
    }
}
