// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (BackController's log lines).
using System;

namespace DorbeVan.Library.Lib1.Files
{
    public static class Csv
    {
        /// <summary>
        /// One CSV field as RFC 4180 writes it: quoted when it holds a comma, a double quote, a
        /// carriage return or a line feed, with each double quote doubled. Null gives "".
        /// </summary>
        public static string Escape(string value)
        {
            if (value == null)
            {
                return "";
            }
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
