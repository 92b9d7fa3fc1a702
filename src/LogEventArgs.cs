using System;

namespace DorbeVan.Manager
{
    public class LogEventArgs : EventArgs
    {
        public String Name;
        public String Type;
        public String Log;
        public String DateTime;

        public LogEventArgs(String name, String type, String log)
        {
            Name = name;
            Type = type;
            Log = log;
            // The timestamp is fixed when the event args are built, not when the log is shown.
            DateTime = BackController.Settings.Time();
        }
    }
}
