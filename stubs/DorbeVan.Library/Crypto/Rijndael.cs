// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (Setting's stored password and account fields, Data's locked .ieyem files).
// The name shadows System.Security.Cryptography.Rijndael in this namespace, so the System
// types are written out in full here.
using System;
using System.IO;
using System.Text;

namespace DorbeVan.Library.Crypto
{
    /// <summary>
    /// Password-based AES. Encrypt gives Base64 text of: a format byte, a 16-byte random salt, a
    /// 16-byte random IV, the AES-256-CBC (PKCS7) cipher text of the UTF-8 text, and an
    /// HMAC-SHA256 of all that. The AES and HMAC keys come from the password and salt through
    /// PBKDF2 (HMAC-SHA256). Decrypt checks the HMAC first, so a wrong password or changed text
    /// always throws a CryptographicException.
    /// </summary>
    public static class Rijndael
    {
        private const byte Format = 1;
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int MacSize = 32;
        private const int Iterations = 10000;

        public static string Encrypt(string text, string password)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
                random.GetBytes(iv);
            }

            byte[] encKey;
            byte[] macKey;
            DeriveKeys(password, salt, out encKey, out macKey);

            byte[] cipher;
            using (System.Security.Cryptography.Aes aes = NewAes(encKey, iv))
            using (System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }

            using (var output = new MemoryStream())
            {
                output.WriteByte(Format);
                output.Write(salt, 0, salt.Length);
                output.Write(iv, 0, iv.Length);
                output.Write(cipher, 0, cipher.Length);
                byte[] mac = ComputeMac(macKey, output.GetBuffer(), (int)output.Length);
                output.Write(mac, 0, mac.Length);
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string text, string password)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            byte[] data;
            try
            {
                data = Convert.FromBase64String(text);
            }
            catch (FormatException e)
            {
                throw new System.Security.Cryptography.CryptographicException("The text is not encrypted data.", e);
            }

            int header = 1 + SaltSize + IvSize;
            if (data.Length < header + 16 + MacSize || data[0] != Format || (data.Length - header - MacSize) % 16 != 0)
            {
                throw new System.Security.Cryptography.CryptographicException("The text is not encrypted data.");
            }

            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 1, salt, 0, SaltSize);
            Buffer.BlockCopy(data, 1 + SaltSize, iv, 0, IvSize);

            byte[] encKey;
            byte[] macKey;
            DeriveKeys(password, salt, out encKey, out macKey);

            int signedLength = data.Length - MacSize;
            byte[] expected = ComputeMac(macKey, data, signedLength);
            int difference = 0;
            for (int i = 0; i < MacSize; i++)
            {
                difference |= expected[i] ^ data[signedLength + i];
            }
            if (difference != 0)
            {
                throw new System.Security.Cryptography.CryptographicException("Wrong password, or the encrypted text was changed.");
            }

            using (System.Security.Cryptography.Aes aes = NewAes(encKey, iv))
            using (System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(data, header, signedLength - header);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] encKey, out byte[] macKey)
        {
            using (var pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(
                Encoding.UTF8.GetBytes(password), salt, Iterations, System.Security.Cryptography.HashAlgorithmName.SHA256))
            {
                byte[] keys = pbkdf2.GetBytes(KeySize * 2);
                encKey = new byte[KeySize];
                macKey = new byte[KeySize];
                Buffer.BlockCopy(keys, 0, encKey, 0, KeySize);
                Buffer.BlockCopy(keys, KeySize, macKey, 0, KeySize);
            }
        }

        private static System.Security.Cryptography.Aes NewAes(byte[] key, byte[] iv)
        {
            System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create();
            aes.KeySize = KeySize * 8;
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }

        private static byte[] ComputeMac(byte[] key, byte[] data, int count)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(key))
            {
                return hmac.ComputeHash(data, 0, count);
            }
        }
    }
}
