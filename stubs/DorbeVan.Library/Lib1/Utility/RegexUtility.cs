// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (AddX10's security code).
using System;
using System.Text.RegularExpressions;

namespace DorbeVan.Library.Lib1.Utility
{
    public static class RegexUtility
    {
        private static readonly Regex _Digits = new Regex(@"\A[0-9]+\z", RegexOptions.CultureInvariant);

        /// <summary>
        /// True when the text is one or more of the digits 0-9 and nothing else (no sign, point,
        /// space or line break). Null or empty gives false.
        /// </summary>
        public static bool IsNumeric(string text)
        {
            return !string.IsNullOrEmpty(text) && _Digits.IsMatch(text);
        }
    }
}
