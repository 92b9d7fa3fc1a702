/*
 * Records bitmaps into video files through the AForge FFMPEG writer, keeping one open
 * VideoFileWriter for each name and plugin pair in the BaseWriter cache.
 */
#region using

using System;
using System.Drawing;
using AForge.Video.FFMPEG;

#endregion

namespace DorbeVan.Manager {
    internal class VideoWriter : BaseWriter<VideoFileWriter> {
        #region Init

        public VideoWriter() {
            Initialize();
        }

        #endregion

        #region Helper

        /// <summary>
        /// Maps a codec to the file extension used in the output path. WMV1 and WMV2 share "wmv",
        /// and any codec not listed, including values outside the enum, falls back to "avi".
        /// </summary>
        public string Ext(VideoCodec codec) {
            switch (codec) {
                case VideoCodec.FLV1:
                    return "flv";
                case VideoCodec.H263P:
                    return "h263";
                case VideoCodec.MPEG2:
                    return "mpeg";
                case VideoCodec.MPEG4:
                    return "mp4";
                case VideoCodec.MSMPEG4v2:
                    return "msmpeg4v2";
                case VideoCodec.MSMPEG4v3:
                    return "msmpeg4";
                case VideoCodec.Raw:
                    return "rawvideo";
                case VideoCodec.WMV1:
                case VideoCodec.WMV2:
                    return "wmv";
                default:
                    return "avi";
            }
        }

        public void Write(string name, string plugin, Bitmap value) {
            try {
                if (value != null) {
                    var writer = _Writers.Get(name, plugin);
                    if (writer != null) {
                        Write(writer, value);
                    } else {
                        #region New

                        // The first frame fixes the file's settings. Its Width and Height become
                        // the video size, and RecordVideoFPS and RecordCodec are read at this
                        // point, so later changes to the settings do not affect a file that is
                        // already open. With MPEG4, for example, the path is the GetFile result
                        // plus ".mp4".
                        var codec = (VideoCodec)BackController.Settings.RecordCodec;
                        var path = GetFile(name, plugin) + "." + Ext(codec);

                        var vidw = new VideoFileWriter();
                        vidw.Open(path, value.Width, value.Height, BackController.Settings.RecordVideoFPS, codec);
                        // The writer is cached only after Open succeeds. If Open throws, the
                        // exception is swallowed and the next frame tries again.
                        _Writers.Set(name, plugin, vidw);

                        Write(vidw, value);

                        #endregion
                    }
                }
            } catch (Exception) {}
        }

        private void Write(VideoFileWriter writer, Bitmap value) {
            writer.WriteVideoFrame(value);
        }

        public override void Close(VideoFileWriter writer) {
            writer.Close();
        }

        #endregion
    }
}
