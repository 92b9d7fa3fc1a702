/*
 * Appends text lines to CSV files, keeping one open writer for each name and plugin pair in the
 * BaseWriter cache.
 */
#region using

using System;
using System.IO;

#endregion

namespace DorbeVan.Manager {
    internal class LogWriter : BaseWriter<TextWriter> {
        #region Init

        public LogWriter() {
            Initialize();
        }

        #endregion

        #region Helper

        /// <summary>
        /// A null value creates no file. The first value for a pair opens the path from GetFile
        /// plus ".csv" and caches that writer. Any exception is swallowed, so a failed open is not
        /// cached and is tried again on the next value.
        /// </summary>
        public void Write(string name, string plugin, string value) {
            try {
                if (value != null) {
                    var writer = _Writers.Get(name, plugin);
                    if (writer != null) {
                        Write(writer, value);
                    } else {
                        #region New

                        var path = GetFile(name, plugin) + ".csv";

                        var txtw = new StreamWriter(path);
                        _Writers.Set(name, plugin, txtw);

                        Write(txtw, value);

                        #endregion
                    }
                }
            } catch (Exception) {}
        }

        private void Write(TextWriter writer, string value) {
            writer.WriteLine(value);
        }

        public override void Close(TextWriter writer) {
            writer.Close();
        }

        #endregion
    }
}
