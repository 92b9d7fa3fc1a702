// Replacement for AForge.NET's AForge.Video.DirectShow.FilterInfoCollection, written from how the
// program's callers use it (not from AForge's source). Plain stand-in: capture devices are
// hardware, and this replacement finds none, so every category lists no device.

using System;
using System.Collections;

namespace AForge.Video.DirectShow
{
    public class FilterInfoCollection : ReadOnlyCollectionBase
    {
        public FilterInfoCollection(Guid category)
        {
            // No device enumeration here: the list stays empty.
        }

        public FilterInfo this[int index] => (FilterInfo)InnerList[index];
    }
}
