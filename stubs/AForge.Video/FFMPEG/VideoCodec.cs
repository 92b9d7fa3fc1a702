// Replacement for AForge.NET's AForge.Video.FFMPEG.VideoCodec, written from how the program's
// callers use it (not from AForge's source). The integer values are what the settings store, so
// the order stays as it is.

namespace AForge.Video.FFMPEG
{
    public enum VideoCodec
    {
        Default = -1,
        MPEG4,
        WMV1,
        WMV2,
        MSMPEG4v2,
        MSMPEG4v3,
        H263P,
        FLV1,
        MPEG2,
        Raw
    }
}
