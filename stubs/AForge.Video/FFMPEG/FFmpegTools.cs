// Part of this replacement for AForge.NET's AForge.Video.FFMPEG: finding the ffmpeg programs for
// FFMpegCore and mending paths. Written for this replacement, not from AForge's source.

using System;
using System.IO;
using FFMpegCore;

namespace AForge.Video.FFMPEG
{
    internal static class FFmpegTools
    {
        private static readonly object Sync = new object();
        private static string _foundFolder;

        /// <summary>
        /// FFMpegCore options for one run: the global options, and when those name no binary
        /// folder, the folder of ffmpeg beside the program or on the PATH (FFMpegCore alone would
        /// run a bare "ffmpeg" and look for it in the working folder first).
        /// </summary>
        public static FFOptions Options()
        {
            var options = GlobalFFOptions.Current.Clone();
            if (string.IsNullOrEmpty(options.BinaryFolder))
            {
                var folder = FindFolder();
                if (folder != null)
                {
                    options.BinaryFolder = folder;
                }
            }

            return options;
        }

        /// <summary>
        /// The path as the native ffmpeg needs it. Callers written for Windows build paths with
        /// backslashes; on a system whose separator is '/', those become '/'.
        /// </summary>
        public static string NativePath(string path)
        {
            if (Path.DirectorySeparatorChar == '/' && path.IndexOf('\\') >= 0)
            {
                path = path.Replace('\\', '/');
            }

            return path;
        }

        private static string FindFolder()
        {
            lock (Sync)
            {
                if (_foundFolder != null)
                {
                    return _foundFolder.Length > 0 ? _foundFolder : null;
                }

                bool windows = Path.DirectorySeparatorChar == '\\';
                string name = windows ? "ffmpeg.exe" : "ffmpeg";

                var folders = new System.Collections.Generic.List<string>
                {
                    AppDomain.CurrentDomain.BaseDirectory
                };
                var pathVariable = Environment.GetEnvironmentVariable("PATH") ?? "";
                folders.AddRange(pathVariable.Split(Path.PathSeparator));
                if (!windows)
                {
                    folders.Add("/usr/bin");
                    folders.Add("/usr/local/bin");
                }

                _foundFolder = "";
                foreach (var folder in folders)
                {
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        continue;
                    }

                    try
                    {
                        if (File.Exists(Path.Combine(folder.Trim(), name)))
                        {
                            _foundFolder = folder.Trim();
                            break;
                        }
                    }
                    catch (ArgumentException)
                    {
                        // A malformed PATH entry is skipped.
                    }
                }

                return _foundFolder.Length > 0 ? _foundFolder : null;
            }
        }
    }
}
