// Replacement for AForge.NET's AForge.Video.DirectShow.FilterInfo, written from how the program's
// callers use it (not from AForge's source). Plain stand-in: no device is ever listed.

namespace AForge.Video.DirectShow
{
    /// <summary>A device listed by FilterInfoCollection: its display name and moniker string.</summary>
    public class FilterInfo
    {
        internal FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }

        public string MonikerString { get; }
    }
}
