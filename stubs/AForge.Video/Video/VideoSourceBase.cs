// Stand-in for the thread, stop and counter logic that AForge.NET's video sources share. Written
// for this replacement from the callers' needs (not from AForge's source); only the sources in
// this assembly can derive from it.

using System;
using System.Drawing;
using System.Threading;

namespace AForge.Video
{
    /// <summary>
    /// Runs a source's work on a background thread. Start resets the counters and starts the
    /// thread; SignalToStop asks it to end; WaitForStop joins it. When the work ends, for whatever
    /// reason, PlayingFinished is raised once from the source's thread: StoppedByUser after a stop
    /// request, otherwise the reason the work returned.
    /// </summary>
    public abstract class VideoSourceBase : IVideoSource
    {
        private readonly object _sync = new object();
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _thread;
        private int _framesReceived;
        private long _bytesReceived;

        private protected VideoSourceBase(string source)
        {
            Source = source;
        }

        public event NewFrameEventHandler NewFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;

        public string Source { get; }

        public int FramesReceived => Volatile.Read(ref _framesReceived);

        public long BytesReceived => Interlocked.Read(ref _bytesReceived);

        public bool IsRunning
        {
            get
            {
                lock (_sync)
                {
                    return _thread != null && _thread.IsAlive;
                }
            }
        }

        public virtual void Start()
        {
            lock (_sync)
            {
                if (_thread != null && _thread.IsAlive)
                {
                    return;
                }

                Interlocked.Exchange(ref _framesReceived, 0);
                Interlocked.Exchange(ref _bytesReceived, 0);
                _stopEvent.Reset();

                _thread = new Thread(Worker)
                {
                    IsBackground = true,
                    Name = GetType().Name + " " + Source
                };
                _thread.Start();
            }
        }

        public void SignalToStop()
        {
            _stopEvent.Set();
            try
            {
                OnStopSignalled();
            }
            catch (Exception)
            {
                // Breaking off blocking work is best effort; the thread sees the stop flag anyway.
            }
        }

        public void WaitForStop()
        {
            Thread thread;
            lock (_sync)
            {
                thread = _thread;
            }

            // A handler running on the source's own thread cannot wait for that thread.
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }

        /// <summary>True once a stop was asked for.</summary>
        private protected bool StopRequested => _stopEvent.WaitOne(0);

        /// <summary>Waits the given milliseconds; returns true if a stop was asked for meanwhile.</summary>
        private protected bool WaitForStopSignal(int milliseconds)
        {
            return _stopEvent.WaitOne(Math.Max(0, milliseconds));
        }

        /// <summary>The work of the source, run on its thread until it ends or a stop is asked for.</summary>
        private protected abstract ReasonToFinishPlaying Run();

        /// <summary>Called from SignalToStop to break off blocking work (an open request, a process).</summary>
        private protected virtual void OnStopSignalled()
        {
        }

        private protected void AddBytesReceived(long count)
        {
            Interlocked.Add(ref _bytesReceived, count);
        }

        /// <summary>
        /// Counts the frame and raises NewFrame. The bitmap is left to the collector, since a
        /// document shows it later on its dispatcher. A handler that throws is reported as a
        /// source error and the source goes on.
        /// </summary>
        private protected void RaiseNewFrame(Bitmap frame)
        {
            Interlocked.Increment(ref _framesReceived);
            try
            {
                NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
            }
            catch (Exception e)
            {
                RaiseVideoSourceError("NewFrame handler failed: " + e.Message);
            }
        }

        private protected void RaiseVideoSourceError(string description)
        {
            try
            {
                VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs(description));
            }
            catch (Exception)
            {
                // A failing error handler must not end the source's thread.
            }
        }

        private protected void RaisePlayingFinished(ReasonToFinishPlaying reason)
        {
            try
            {
                PlayingFinished?.Invoke(this, reason);
            }
            catch (Exception)
            {
                // Nothing is left to report to.
            }
        }

        private void Worker()
        {
            ReasonToFinishPlaying reason;
            try
            {
                reason = Run();
            }
            catch (Exception e)
            {
                RaiseVideoSourceError(e.Message);
                reason = ReasonToFinishPlaying.VideoSourceError;
            }

            if (StopRequested)
            {
                reason = ReasonToFinishPlaying.StoppedByUser;
            }

            RaisePlayingFinished(reason);
        }
    }
}
