/*
 * Checks that recording an audio input saves what it played. An AudioFile reads a generated wave
 * file, and every buffer it plays through NewWave is collected. At the Bronze edition, the
 * recorded wave must match the played bytes and format exactly. At the Free edition, no file may
 * be written at all.
 */
using System.IO;
using System.Linq;

using DorbeVan.Manager.Core;
using NAudio.Wave;
using Xunit;

namespace DorbeVan.Manager.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// A half-second 16-bit mono file.
        /// </summary>
        static byte[] MakeWave(string path, WaveFormat format)
        {
            // The length is half the bytes of one second: 8000 Hz × 2 bytes × 1 channel = 16000,
            // so the data is 8000 bytes. i * 7 wraps within a byte, which gives a varied pattern
            // rather than silence.
            byte[] data = Enumerable.Range(0, format.AverageBytesPerSecond / 2).Select(i => (byte)(i * 7)).ToArray();
            using (var writer = new WaveFileWriter(path, format))
                writer.Write(data, 0, data.Length);
            return data;
        }

        [Fact]
        public void RecordingAnAudioFileWritesItsBytesToAWaveAndNothingAtTheFreeEdition()
        {
            foreach (Editions edition in new[] { Editions.Free, Editions.Bronze })
            {
                string folder = TestEnv.Use(edition);
                var format = new WaveFormat(8000, 16, 1);
                byte[] data = MakeWave(Path.Combine(folder, "in.wav"), format);
                var audio = new AudioFile("bell", Path.Combine(folder, "in.wav"), "Alert");
                bool stopped = false;
                var played = new MemoryStream();
                audio.PlaybackStopped += (s, e) => stopped = true;
                // Every played buffer is gathered here so the recorded file can be compared with
                // it byte for byte.
                audio.NewWave += (s, e) => played.Write(e.Buffer, e.Offset, e.BytesRecorded);
                BackController.AddMediaItem("bell", audio);
                try
                {
                    BackController.RecordSource("bell", true);
                    BackController.Start("bell");
                    // Fails if playback has not stopped within WaitFor's wait. After playback
                    // stops, the recorder has been given every buffer.
                    Assert.True(TestEnv.WaitFor(() => stopped));

                    string[] files = TestEnv.Files(folder, "bell", "Source");
                    if (edition == Editions.Free)
                    {
                        Assert.Empty(files);
                        // Skips the byte checks for Free. The finally below still removes "bell"
                        // before the Bronze pass reuses the name.
                        continue;
                    }
                    // Equal lengths show that every byte of the input file passed through NewWave.
                    Assert.Equal(data.Length, played.Length);
                    using (var reader = new WaveFileReader(files.Single()))
                    {
                        Assert.Equal(audio.WaveFormat, reader.WaveFormat);
                        byte[] recorded = new byte[reader.Length];
                        reader.Read(recorded, 0, recorded.Length);
                        Assert.Equal(played.ToArray(), recorded);
                    }
                }
                finally { TestEnv.Remove("bell"); }
            }
        }
    }
}
