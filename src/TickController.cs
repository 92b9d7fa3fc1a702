/*
 * Wraps three System.Timers.Timer instances in a static class and republishes their Elapsed ticks
 * as static events. The timers are created and started in the static constructor, on first use of
 * the class. Because the timers are System.Timers.Timer instances, handlers run on thread-pool
 * threads, not the UI thread.
 */
using DorbeVan.Manager.Core;
using System.Timers;

namespace DorbeVan.Manager
{
    static class TickController
    {
        // Tick Writer
        static System.Timers.Timer _Writer;
        public static event ElapsedEventHandler Writer;

        static System.Timers.Timer _Hour;
        public static event ElapsedEventHandler Hour;

        static System.Timers.Timer _Minute;
        public static event ElapsedEventHandler Minute;

        static TickController()
        { 
            // Writer (every hour)
            _Writer = new System.Timers.Timer(3600000);
            _Writer.Enabled = true;
            _Writer.Elapsed += new ElapsedEventHandler(OnWriter_Elapsed);

            _Writer.Start();

            // Hour (every hour)
            _Hour = new System.Timers.Timer(3600000);
            // Setting Enabled to true already starts the timer, so this timer runs even without a
            // Start call.
            _Hour.Enabled = true;
            _Hour.Elapsed += new ElapsedEventHandler(OnHour_Elapsed);
  

            // Minute (every 30s)
            _Minute = new System.Timers.Timer(30000);
            _Minute.Enabled = true;
            _Minute.Elapsed += new ElapsedEventHandler(OnMinute_Elapsed);
            _Minute.Start();
        }

        public static void OnWriter_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick with no subscribers is dropped; the sender passed on is the underlying timer.
            if (Writer != null)
            {
                Writer(sender, e);
            }
        }

        public static void OnHour_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Hour != null)
            {
                Hour(sender, e);
            }
        }

        public static void OnMinute_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Minute != null)
            {
                Minute(sender, e);
            }
        }

        /// <summary>
        /// Converts minutes to milliseconds, so 5 gives 300000. Stop and Start restart the
        /// countdown from the new interval. A value of zero or less makes the Interval setter
        /// throw.
        /// </summary>
        public static void SetWriter(int intervalMin)
        {
            _Writer.Stop();
            _Writer.Interval = intervalMin * 60 * 1000;
            _Writer.Start();
        }
    }
}
