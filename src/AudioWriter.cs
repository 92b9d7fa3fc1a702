/*
 * Appends recorded audio chunks to WAV files, one open writer for each name and plugin pair, kept
 * in the map that BaseWriter owns. The first chunk for a pair creates a timestamped .wav file in
 * that pair's folder and stores its writer. Later chunks for the same pair go to the stored
 * writer, so the format argument only takes effect when a file is created. The file is finished
 * when BaseWriter's Close overloads call the Close override here.
 */
using System;

using NAudio.Wave;

using DorbeVan.Library.Lib1.Collections;
using DorbeVan.Manager;
using DorbeVan.Manager.Core;
using DorbeVan.Plugin.Manager;
using DorbeVan.Plugin.Loader;

namespace DorbeVan.Manager
{
    class AudioWriter : BaseWriter<WaveFileWriter>
    {

        #region Constructor

        /// <summary>
        /// Initialize creates the empty writer map, and Write uses it at once.
        /// </summary>
        public AudioWriter()
        {
            Initialize();
        }

        #endregion

        public void Write(string name, string plugin, Wave value, WaveFormat format)
        {
            try
            {
                if (value != null)
                {
                    // A null result means no writer is open for this pair yet.
                    var writer = _Writers.Get(name, plugin, null); // NAudio.Wave.WaveFileWriter

                    if (writer != null) Write(writer, value);
                    else
                    {
                        var file = GetFile(name, plugin) + ".wav";
                        var newWriter = new WaveFileWriter(file, format);

                        _Writers.Set(name, plugin, newWriter);
                        Write(newWriter, value);
                    }

                }
            }
            catch (Exception e0)
            {
            }
        }

        private void Write(WaveFileWriter writer, Wave value)
        {
            // Only the first BytesRecorded bytes from Offset are written, so unused space in the
            // buffer never reaches the file.
            writer.Write(value.Buffer, value.Offset, value.BytesRecorded);
        }

        public override void Close(WaveFileWriter writer)
        {
            writer.Close();
        }
    }
}
