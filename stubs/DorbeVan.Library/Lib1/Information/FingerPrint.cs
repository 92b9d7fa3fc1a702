// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (LicenseManager compares it with a licence's ComputerID).
using System;
using System.Text;

namespace DorbeVan.Library.Lib1.Information
{
    public static class FingerPrint
    {
        private static readonly Lazy<string> _Value = new Lazy<string>(Compute);

        /// <summary>
        /// An id of this computer: the SHA-256 of a few machine facts, as 64 upper-case hex
        /// digits. It stays the same between runs while those facts stay the same.
        /// </summary>
        public static string Value()
        {
            return _Value.Value;
        }

        private static string Compute()
        {
            string facts = string.Join("|", new[]
            {
                Safe(() => Environment.MachineName),
                Safe(() => Environment.UserDomainName),
                Safe(() => Environment.ProcessorCount.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Safe(() => Environment.OSVersion.Platform.ToString()),
                Safe(() => Environment.OSVersion.Version.ToString()),
                Safe(() => Environment.Is64BitOperatingSystem ? "64" : "32"),
            });

            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(facts));
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    text.Append(b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
                }
                return text.ToString();
            }
        }

        // A fact that cannot be read counts as empty rather than stopping the program.
        private static string Safe(Func<string> fact)
        {
            try
            {
                return fact() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
