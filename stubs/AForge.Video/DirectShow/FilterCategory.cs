// Replacement for AForge.NET's AForge.Video.DirectShow.FilterCategory, written from how the
// program's callers use it (not from AForge's source). Plain stand-in: DirectShow is not used
// here, the GUID only names the category.

using System;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        /// <summary>The category of video capture devices (CLSID_VideoInputDeviceCategory).</summary>
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }
}
