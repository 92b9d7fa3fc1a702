/*
 * Checks that a whole saved setup survives a DataContractSerializer round trip. A Data is built
 * holding one input of each media kind, and one of them also carries a schedule, an automation
 * step and an action flag. A template view is added too. After the round trip, the test compares
 * names, concrete types, order and a field of each kind that has its own settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using DorbeVan.Library.Lib1.Collections;
using DorbeVan.Manager.Automation;
using DorbeVan.Manager.Core;
using DorbeVan.Manager.Template;
using Xunit;

namespace DorbeVan.Manager.Tests
{
    public class DataTests
    {
        [Fact]
        public void ASetupOfEveryKindOfInputComesBackFromItsSavedForm()
        {
            // The name with "ä" checks that a non-ASCII key comes back unchanged.
            var items = new List<MediaItem>
            {
                new MJPEGCam("Gäste", "http://localhost/mjpeg"), new JPEGCam("jpeg", "http://localhost/jpeg"),
                new WebCam("web", 1), new ScreenCapture("screen") { FrameDelay = 40 },
                new FFmpegStream("ffmpeg", "a.mp4"), new DirectShowStream("ds", "b.avi"), new VLC("vlc", "rtsp://localhost/x"),
                new AudioFile("file", "c.wav", "Alert"), new Microphone("mic", 0, 8000, "Music"), new MP3Stream("mp3", "http://localhost/s", "Music"),
                new X10PLC("plc", "A5") { Category = "Light" }, new X10RF("rf", "B2"), new X10SRF("srf", "C3", "1234"),
                new X10SHCRF("shcrf", "D4", "99"), new X10RawPLC("raw", "E5"), new X10QPLC("q", "F6"), new Service("svc")
            };
            var media = new Dictionary<string, ManagerMedia>();
            foreach (MediaItem item in items)
                media.Add(item.Name, new ManagerMedia { MediaItem = item, Schedule = new Schedule(), AutoBlock = new AutoBlock() });
            media["Gäste"].Schedule.Add(DayOfWeek.Monday, TimeSpan.FromHours(8), TimeSpan.FromHours(17));
            media["Gäste"].AutoBlock.Add(new AutoSecLogic("plc", "on", "p", AutoCond.SkipNext, 2));
            var data = new Data
            {
                ManMedia = media,
                Actions = new MultiList<string, Act, bool>(),
                TemplateViews = new Dictionary<string, TemplateView> { { "grid", new TemplateView { Name = "grid", Type = "Grid" } } }
            };
            data.Actions.Set("Gäste", Act.RecordSource, true);

            // No known types are passed here, so every media and logic subtype has to be declared
            // by Data's own contracts for the read to succeed.
            var serializer = new DataContractSerializer(typeof(Data));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, data);
            stream.Position = 0;
            var back = (Data)serializer.ReadObject(stream);

            Dictionary<string, ManagerMedia> loaded = back.ManMedia;
            // Compares name-and-type pairs in the order of items, so this relies on the loaded
            // dictionary enumerating its values in the order they were added.
            Assert.Equal(items.Select(i => i.Name + i.GetType().Name), loaded.Values.Select(m => m.Name + m.MediaItem.GetType().Name));
            Assert.Equal("http://localhost/mjpeg", ((MJPEGCam)loaded["Gäste"].MediaItem).URL);
            Assert.Equal(40, ((ScreenCapture)loaded["screen"].MediaItem).FrameDelay);
            Assert.Equal(1, ((WebCam)loaded["web"].MediaItem).DeviceIndex);
            Assert.Equal("a.mp4", ((FFmpegStream)loaded["ffmpeg"].MediaItem).File);
            Assert.Equal(8000, ((Microphone)loaded["mic"].MediaItem).SampleRate);
            Assert.Equal("http://localhost/s", ((MP3Stream)loaded["mp3"].MediaItem).URL);
            Assert.Equal("1234", ((X10SRF)loaded["srf"].MediaItem).SecurityCode);
            Assert.Equal("Light", ((X10PLC)loaded["plc"].MediaItem).Category);
            // The single schedule entry must keep its stop time of 17:00.
            Assert.Equal(TimeSpan.FromHours(17), loaded["Gäste"].Schedule.Schedules.Single().Stop);
            // Block holds the steps without their concrete type, so the single step is cast back
            // to AutoSecLogic.
            Assert.Equal("on", ((AutoSecLogic)loaded["Gäste"].AutoBlock.Block.Single()).Command);
            Assert.True(back.Actions.Get("Gäste", Act.RecordSource, false));
            Assert.Equal("Grid", back.TemplateViews["grid"].Type);
        }
    }
}
