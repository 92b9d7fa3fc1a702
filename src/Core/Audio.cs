/*
 * Plays sound files and HTTP MP3 streams, or records a sound input device, and hands each 16-bit
 * PCM block to NewWave listeners. When anyone listens for them, the same blocks also feed a level
 * meter and a spectrum analysis. Start builds the player or recorder and keeps it in a field that
 * its own stop handler clears by compare-exchange, so IsRunning, Pause, Stop and Volume act on
 * whichever one is current. Played sources are read through Tap, and PacedPlayer takes over when
 * no output device opens. MP3Stream decodes on its own thread into a buffer the player drains, and
 * a per-Start token tells that thread when to quit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;

using NAudio.Dsp;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

using DorbeVan.Manager.NAudioWPF;

namespace DorbeVan.Manager.Core
{
    /// <summary>
    /// A block of sound an audio input played or captured: BytesRecorded bytes from Offset in
    /// Buffer, in the input's WaveFormat.
    /// </summary>
    public class NewWaveEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the array reference as given, with no copy, so handlers see the reader's buffer
        /// and should use the bytes before returning.
        /// </summary>
        public byte[] Buffer { get; private set; }
        public int Offset { get; private set; }
        public int BytesRecorded { get; private set; }

        public NewWaveEventArgs(byte[] buffer, int offset, int bytesRecorded)
        {
            Buffer = buffer;
            Offset = offset;
            BytesRecorded = bytesRecorded;
        }
    }

    /// <summary>
    /// An audio input. Start makes the player or recorder anew; NewWave and PlaybackStopped are
    /// raised with this item as the sender. WaveFormat is known once Start has run. A Start that
    /// fails (no sound device, a missing file) does not throw: it raises PlaybackStopped.
    /// </summary>
    [DataContract]
    public abstract class Audio : MediaItem
    {
        /// <summary>
        /// Raised on whatever thread reads or records the sound, not the UI thread.
        /// </summary>
        public event EventHandler<NewWaveEventArgs> NewWave;
        public event EventHandler PlaybackStopped;

        /// <summary>
        /// What the sound is used for, as the Add dialogs name it ("Alert", "Music").
        /// </summary>
        [DataMember] public string Type;

        /// <summary>
        /// Starts at 100 for new items. OnDeserializing sets it again for items read from a file,
        /// because a data contract does not run field initializers.
        /// </summary>
        private int _Volume = 100;

        protected Audio(string name, string type) : base(name)
        {
            Type = type;
        }

        /// <summary>
        /// Set from the source or recorder format before any block is raised, since RaiseNewWave
        /// and Add read it for each block.
        /// </summary>
        public WaveFormat WaveFormat { get; protected set; }

        public abstract bool IsRunning { get; }

        /// <summary>
        /// The output volume, 0 to 100; 100 plays the sound as it is.
        /// </summary>
        public int Volume
        {
            get { return _Volume; }
            set
            {
                // Clamps instead of rejecting: 150 becomes 100 and -5 becomes 0, so
                // OnVolumeChanged only ever sees 0 to 100.
                _Volume = Math.Max(0, Math.Min(100, value));
                OnVolumeChanged();
            }
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Pause();

        /// <summary>
        /// Releasing an item only stops it. Each player or recorder disposes itself in its own stop
        /// handler.
        /// </summary>
        public override void Dispose()
        {
            Stop();
        }

        protected virtual void OnVolumeChanged()
        {
        }

        /// <summary>
        /// NAudio overrides this to add the FFT and min/max analysis after the plain event.
        /// </summary>
        protected virtual void RaiseNewWave(byte[] buffer, int offset, int count)
        {
            // Copies the handler to a local so an unsubscribe on another thread between the check
            // and the call cannot leave it null.
            var handler = NewWave;
            if (handler != null)
                handler(this, new NewWaveEventArgs(buffer, offset, count));
        }

        protected void RaisePlaybackStopped()
        {
            var handler = PlaybackStopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reports why a Start or a playback ended early, then raises PlaybackStopped.
        /// </summary>
        protected void Fail(Exception error)
        {
            // Warns with the item name and message, then reports a stop, so callers of Start learn
            // of failure only through PlaybackStopped.
            Trace.TraceWarning("Audio {0}: {1}", Name, error.Message);
            RaisePlaybackStopped();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _Volume = 100;
        }
    }

    /// <summary>
    /// An audio input played or captured with NAudio as 16-bit PCM. Every block it passes on also
    /// goes through a 1024-point FFT (Hamming window) and a min/max per hundredth of a second,
    /// raised as FftCalculated and MaximumCalculated for the audio document.
    /// </summary>
    [DataContract, KnownType(typeof(MP3Stream))]
    public abstract class NAudio : Audio
    {
        /// <summary>
        /// Samples per FFT block. It must equal 2 to the power FftPower, since FFT is given the
        /// power and not the length.
        /// </summary>
        private const int FftLength = 1024;
        private const int FftPower = 10;

        public event EventHandler<FftEventArgs> FftCalculated;
        public event EventHandler<MaxSampleEventArgs> MaximumCalculated;

        /// <summary>
        /// The current player. It is set before Play and cleared by its own PlaybackStopped handler
        /// only while it is still the current one.
        /// </summary>
        private IWavePlayer _Player;
        /// <summary>
        /// Allocated on the first sample and reused. Each full block is cloned before it is raised,
        /// because the next samples overwrite it in place.
        /// </summary>
        private Complex[] _Fft;
        /// <summary>
        /// _FftPos is the next slot in _Fft. _Count is how many mixed samples the current min/max
        /// window holds.
        /// </summary>
        private int _FftPos, _Count;
        /// <summary>
        /// Reset to 0 after each report, so every window's range includes 0.
        /// </summary>
        private float _Min, _Max;

        protected NAudio(string name, string type) : base(name, type) { }

        public override bool IsRunning
        {
            get
            {
                // Reads the field once because another thread's stop handler may null it between
                // the check and the use.
                var player = _Player;
                return player != null && player.PlaybackState != PlaybackState.Stopped;
            }
        }

        public override void Pause()
        {
            var player = _Player;
            if (player != null && player.PlaybackState == PlaybackState.Playing)
                player.Pause();
        }

        public override void Stop()
        {
            var player = _Player;
            if (player != null)
                player.Stop();
        }

        protected override void OnVolumeChanged()
        {
            var player = _Player;
            if (player != null)
                player.Volume = Volume / 100f;
        }

        /// <summary>
        /// Plays on again after Pause; false when nothing is being played.
        /// </summary>
        protected bool Resume()
        {
            var player = _Player;
            // Returns false when there is no player or it has stopped, so Start builds a new one.
            // Otherwise Start on a paused or playing item plays the existing one rather than
            // opening a second.
            if (player == null || player.PlaybackState == PlaybackState.Stopped)
                return false;
            player.Play();
            return true;
        }

        /// <summary>
        /// Plays source on the default output device, passing on what is played; with no output
        /// device the source is read at its own pace instead. owned is disposed when play ends.
        /// </summary>
        protected IWavePlayer Play(IWaveProvider source, IDisposable owned)
        {
            // Set first, so RaiseNewWave has the format by the time the player's first read
            // reaches Tap.
            WaveFormat = source.WaveFormat;
            // Wrapping the source means every byte the player pulls is raised as NewWave and
            // analysed before it is played.
            IWaveProvider tap = new Tap(this, source);
            IWavePlayer player = new WaveOutEvent();
            // Init on WaveOutEvent throws when no output device can open. The catch then swaps in
            // PacedPlayer, so listeners still get the sound at real-time pace.
            try
            {
                player.Init(tap);
            }
            catch (Exception)
            {
                try { player.Dispose(); } catch (Exception) { }
                player = new PacedPlayer();
                player.Init(tap);
            }
            // Applies the current volume, since OnVolumeChanged only reaches a player that already
            // exists.
            player.Volume = Volume / 100f;
            // The lambda captures the variable player, so after the fallback it disposes the
            // PacedPlayer, not the failed WaveOutEvent.
            player.PlaybackStopped += (sender, e) =>
            {
                try { player.Dispose(); } catch (Exception) { }
                if (owned != null)
                    owned.Dispose();
                // Clears _Player only if it still holds this player, so a player made by a later
                // Start is kept.
                Interlocked.CompareExchange(ref _Player, null, player);
                if (e.Exception != null)
                    Fail(e.Exception);
                else
                    RaisePlaybackStopped();
            };
            // Stored before Play so IsRunning is true from the moment playback begins.
            _Player = player;
            player.Play();
            return player;
        }

        /// <summary>
        /// Raises NewWave, then feeds the 16-bit samples, channels mixed, to the FFT and min/max.
        /// </summary>
        protected override void RaiseNewWave(byte[] buffer, int offset, int count)
        {
            base.RaiseNewWave(buffer, offset, count);
            // Skips the mixing and FFT work entirely when no one listens for either result.
            if (FftCalculated == null && MaximumCalculated == null)
                return;

            int channels = WaveFormat.Channels;
            // Steps one frame (2 bytes per channel) at a time and drops a trailing partial frame.
            // For stereo with count 10, frames start at 0 and 4, and bytes 8–9 are skipped.
            for (int i = offset; i + 2 * channels <= offset + count; i += 2 * channels)
            {
                float sum = 0;
                for (int c = 0; c < channels; c++)
                    sum += BitConverter.ToInt16(buffer, i + 2 * c) / 32768f;
                // Averages the channels, so a stereo frame of 0.5 and -0.5 becomes 0.
                Add(sum / channels);
            }
        }

        private void Add(float value)
        {
            _Max = Math.Max(_Max, value);
            _Min = Math.Min(_Min, value);
            // Reports once per hundredth of a second: at 44100 Hz that is every 441 samples.
            // Max(1, …) keeps a rate below 100 Hz reporting every sample instead of dividing down
            // to zero.
            if (++_Count >= Math.Max(1, WaveFormat.SampleRate / 100))
            {
                var handler = MaximumCalculated;
                if (handler != null)
                    handler(this, new MaxSampleEventArgs(_Min, _Max));
                _Count = 0;
                _Min = _Max = 0;
            }

            if (_Fft == null)
                _Fft = new Complex[FftLength];
            // Applies the Hamming window as each sample arrives, so the whole block is ready for
            // FFT when its last slot fills.
            _Fft[_FftPos].X = (float)(value * FastFourierTransform.HammingWindow(_FftPos, FftLength));
            _Fft[_FftPos].Y = 0;
            if (++_FftPos >= FftLength)
            {
                _FftPos = 0;
                // FFT works in place. With 1024 samples at 44100 Hz, about 43 spectra are raised
                // per second.
                FastFourierTransform.FFT(true, FftPower, _Fft);
                var handler = FftCalculated;
                if (handler != null)
                    handler(this, new FftEventArgs((Complex[])_Fft.Clone()));
            }
        }

        /// <summary>
        /// Passes on to its owner what the player reads.
        /// </summary>
        private class Tap : IWaveProvider
        {
            private readonly NAudio _Owner;
            private readonly IWaveProvider _Source;

            public Tap(NAudio owner, IWaveProvider source)
            {
                _Owner = owner;
                _Source = source;
            }

            public WaveFormat WaveFormat { get { return _Source.WaveFormat; } }

            public int Read(byte[] buffer, int offset, int count)
            {
                // Passes on only the bytes actually read. A zero read raises nothing and tells the
                // player the source has ended.
                int read = _Source.Read(buffer, offset, count);
                if (read > 0)
                    _Owner.RaiseNewWave(buffer, offset, read);
                return read;
            }
        }

        /// <summary>
        /// Where no output device opens: reads the source on its own thread in real time, in
        /// blocks of a tenth of a second, and plays nothing.
        /// </summary>
        private class PacedPlayer : IWavePlayer
        {
            private IWaveProvider _Source;
            /// <summary>
            /// Volatile because Play, Pause and Stop set it from the caller's thread while Run
            /// polls it on its own thread.
            /// </summary>
            private volatile PlaybackState _State = PlaybackState.Stopped;

            public event EventHandler<StoppedEventArgs> PlaybackStopped;

            public float Volume { get; set; }
            public PlaybackState PlaybackState { get { return _State; } }

            public void Init(IWaveProvider waveProvider)
            {
                _Source = waveProvider;
            }

            /// <summary>
            /// Starts the read thread only from Stopped. Play after Pause just sets Playing, and
            /// the running loop picks that up.
            /// </summary>
            public void Play()
            {
                var state = _State;
                _State = PlaybackState.Playing;
                if (state == PlaybackState.Stopped)
                    new Thread(Run) { IsBackground = true, Name = "PacedPlayer" }.Start();
            }

            public void Pause()
            {
                if (_State == PlaybackState.Playing)
                    _State = PlaybackState.Paused;
            }

            public void Stop()
            {
                _State = PlaybackState.Stopped;
            }

            public void Dispose()
            {
                Stop();
            }

            private void Run()
            {
                WaveFormat format = _Source.WaveFormat;
                // Rounds a tenth of a second down to whole frames. For 44100 Hz 16-bit stereo:
                // 176400 / 10 = 17640, / 4 = 4410 frames, × 4 = 17640 bytes.
                var buffer = new byte[Math.Max(1, format.AverageBytesPerSecond / 10 / format.BlockAlign) * format.BlockAlign];
                // The clock and the played count together give how far reading has run ahead of
                // real time.
                var clock = Stopwatch.StartNew();
                long played = 0;
                Exception error = null;
                try
                {
                    while (_State != PlaybackState.Stopped)
                    {
                        // While paused, the clock and count restart, so resuming paces from that
                        // moment instead of reading fast to make up the paused time.
                        if (_State == PlaybackState.Paused)
                        {
                            Thread.Sleep(50);
                            clock.Reset();
                            clock.Start();
                            played = 0;
                            continue;
                        }
                        int read = _Source.Read(buffer, 0, buffer.Length);
                        // End of source ends the loop just as Stop does. Both fall through to the
                        // PlaybackStopped raise below.
                        if (read == 0)
                            break;
                        played += read;
                        // Converts the bytes read to milliseconds of sound and subtracts the time
                        // passed. After the first 17640-byte block at 176400 bytes per second, it
                        // is about 100 ms ahead, so the thread sleeps that long.
                        long ahead = played * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                        if (ahead > 0)
                            Thread.Sleep((int)ahead);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                // Set before the event so handlers see Stopped, which is what NAudio.Play's
                // handler and IsRunning check.
                _State = PlaybackState.Stopped;
                var handler = PlaybackStopped;
                if (handler != null)
                    handler(this, new StoppedEventArgs(error));
            }
        }
    }

    /// <summary>
    /// A sound file (WAV, MP3, AIFF or what Windows decodes), played once from its start.
    /// </summary>
    [DataContract]
    public class AudioFile : NAudio
    {
        [DataMember] public string File;

        public AudioFile(string name, string file, string type) : base(name, type)
        {
            File = file;
        }

        public override void Start()
        {
            // A paused or playing file goes on from where it is. Only a stopped or never-started
            // file is opened again from its start.
            if (Resume())
                return;
            try
            {
                // The reader gives float samples; SampleToWaveProvider16 turns them into the
                // 16-bit PCM that RaiseNewWave parses.
                var reader = new AudioFileReader(File);
                // The reader is passed as owned so the file is closed when play ends, whether it
                // ended by Stop, end of file or error.
                Play(new SampleToWaveProvider16(reader), reader);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }
    }

    /// <summary>
    /// The sound input device numbered Device (WaveIn numbering), recorded as 16-bit mono at
    /// SampleRate. Pause stops recording.
    /// </summary>
    [DataContract]
    public class Microphone : NAudio
    {
        [DataMember] public int Device;
        [DataMember] public int SampleRate;

        private WaveInEvent _WaveIn;

        public Microphone(string name, int device, int sampleRate, string type) : base(name, type)
        {
            Device = device;
            SampleRate = sampleRate;
        }

        /// <summary>
        /// Running means a recorder exists. Its RecordingStopped handler clears the field, so the
        /// value turns false once recording has really ended.
        /// </summary>
        public override bool IsRunning { get { return _WaveIn != null; } }

        public override void Start()
        {
            if (_WaveIn != null)
                return;
            // Always asks for mono 16-bit at the saved rate, so RaiseNewWave's loop takes one
            // 2-byte sample per frame.
            var waveIn = new WaveInEvent { DeviceNumber = Device, WaveFormat = new WaveFormat(SampleRate, 16, 1) };
            // Each recorded block goes straight into the same NewWave and analysis path that
            // played sound uses.
            waveIn.DataAvailable += (sender, e) => RaiseNewWave(e.Buffer, 0, e.BytesRecorded);
            waveIn.RecordingStopped += (sender, e) =>
            {
                waveIn.Dispose();
                // Clears the field only if it still holds this recorder, so a recorder from a
                // later Start is not lost.
                Interlocked.CompareExchange(ref _WaveIn, null, waveIn);
                if (e.Exception != null)
                    Fail(e.Exception);
                else
                    RaisePlaybackStopped();
            };
            // Set before StartRecording so the first DataAvailable finds WaveFormat for the
            // analysis.
            WaveFormat = waveIn.WaveFormat;
            _WaveIn = waveIn;
            try
            {
                waveIn.StartRecording();
            }
            catch (Exception e)
            {
                // Cleared on failure so a later Start tries the device again instead of returning
                // early.
                _WaveIn = null;
                try { waveIn.Dispose(); } catch (Exception) { }
                Fail(e);
            }
        }

        public override void Stop()
        {
            var waveIn = _WaveIn;
            if (waveIn != null)
                waveIn.StopRecording();
        }

        /// <summary>
        /// Recording cannot be held, so Pause ends it and the next Start opens the device anew.
        /// </summary>
        public override void Pause()
        {
            Stop();
        }
    }

    /// <summary>
    /// An MP3 stream read over HTTP from URL. A background thread decodes its frames (with the
    /// Windows ACM decoder) into a buffer of up to 20 seconds that the player plays from.
    /// </summary>
    [DataContract]
    public class MP3Stream : NAudio
    {
        [DataMember] public string URL;

        /// <summary>
        /// A fresh object per Start. The read thread keeps going only while the field still holds
        /// its own token, so Stop (null) or a newer Start ends it.
        /// </summary>
        private object _Token;
        /// <summary>
        /// Kept so Stop can abort the request from another thread and unblock a read waiting on the
        /// network.
        /// </summary>
        private WebRequest _Request;

        public MP3Stream(string name, string url, string type) : base(name, type)
        {
            URL = url;
        }

        /// <summary>
        /// True from Start, before any frame has arrived and so before a player exists.
        /// </summary>
        public override bool IsRunning { get { return _Token != null || base.IsRunning; } }

        public override void Start()
        {
            // A live token means a read thread is already connecting or playing, so a second Start
            // does nothing.
            if (Resume() || _Token != null)
                return;
            var token = new object();
            _Token = token;
            new Thread(() => Receive(token)) { IsBackground = true, Name = "MP3Stream " + Name }.Start();
        }

        public override void Stop()
        {
            _Token = null;
            var request = _Request;
            if (request != null)
            {
                try { request.Abort(); } catch (Exception) { }
            }
            base.Stop();
        }

        private void Receive(object token)
        {
            IMp3FrameDecompressor decompressor = null;
            IWavePlayer player = null;
            try
            {
                var request = WebRequest.Create(URL);
                _Request = request;
                // Disposing these at the end of the block closes the connection however the loop
                // ends.
                using (var response = request.GetResponse())
                using (var stream = new FullReadStream(response.GetResponseStream()))
                {
                    var buffer = new byte[65536];
                    BufferedWaveProvider provider = null;
                    Mp3Frame frame;
                    // Stops reading when the token changes, when the player has stopped, or when
                    // no more frames come.
                    while (_Token == token && (player == null || player.PlaybackState != PlaybackState.Stopped)
                        && (frame = Mp3Frame.LoadFromStream(stream)) != null)
                    {
                        // The decoder, buffer and player are built from the first frame's header,
                        // and later frames are decoded in that format.
                        if (decompressor == null)
                        {
                            int channels = frame.ChannelMode == ChannelMode.Mono ? 1 : 2;
                            decompressor = new AcmMp3FrameDecompressor(new Mp3WaveFormat(frame.SampleRate, channels, frame.FrameLength, frame.BitRate));
                            // Holds up to 20 seconds of decoded sound. When it is full, new
                            // samples are dropped instead of throwing.
                            provider = new BufferedWaveProvider(decompressor.OutputFormat) { BufferDuration = TimeSpan.FromSeconds(20), DiscardOnBufferOverflow = true };
                            // No owned object is passed, because the decompressor is disposed by
                            // this thread in finally.
                            player = Play(provider, null);
                        }
                        // Decodes one frame into the scratch buffer and queues only the bytes it
                        // produced.
                        provider.AddSamples(buffer, 0, decompressor.DecompressFrame(frame, buffer, 0));
                        // A stream faster than real time waits while less than a second is free.
                        while (_Token == token && player.PlaybackState != PlaybackState.Stopped
                            && provider.BufferLength - provider.BufferedBytes < provider.WaveFormat.AverageBytesPerSecond)
                            Thread.Sleep(100);
                    }
                    // After the last frame, waits until the queued sound has been played before
                    // stopping the player.
                    while (_Token == token && player != null && player.PlaybackState != PlaybackState.Stopped && provider.BufferedBytes > 0)
                        Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                // Only errors while the token is still current are logged, so errors caused by
                // Stop aborting the request are silent.
                if (_Token == token)
                    Trace.TraceWarning("Audio {0}: {1}", Name, e.Message);
            }
            finally
            {
                if (decompressor != null)
                    decompressor.Dispose();
                // Clears the token only if it is still this thread's, leaving a newer Start's
                // token in place.
                Interlocked.CompareExchange(ref _Token, null, token);
                // Stopping the player raises PlaybackStopped through the handler in Play. When no
                // player was built, the event is raised here directly.
                if (player != null)
                    player.Stop();
                else
                    RaisePlaybackStopped();
            }
        }

        /// <summary>
        /// Reads as much as asked unless the stream ends, and counts Position, as Mp3Frame needs.
        /// </summary>
        private class FullReadStream : Stream
        {
            private readonly Stream _Source;
            private long _Position;

            public FullReadStream(Stream source)
            {
                _Source = source;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { return _Position; } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Network streams can return fewer bytes than asked. This loop keeps reading until
                // count is filled or the source returns 0.
                int total = 0, read;
                while (total < count && (read = _Source.Read(buffer, offset + total, count - total)) > 0)
                    total += read;
                // Counts only bytes returned, since the source cannot report a position.
                _Position += total;
                return total;
            }

            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

            protected override void Dispose(bool disposing)
            {
                // Disposing this stream also disposes the response stream it wraps.
                if (disposing)
                    _Source.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
