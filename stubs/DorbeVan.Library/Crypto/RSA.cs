// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (License signs and reads licences with it). The RSA work is done by the
// BouncyCastle.Cryptography package. No key ships with it. The name shadows
// System.Security.Cryptography.RSA in this namespace; no System crypto type is used here.
using System;
using System.IO;
using System.Text;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;

namespace DorbeVan.Library.Crypto
{
    /// <summary>
    /// Sign-style RSA: Encrypt uses the private key, Decrypt the public key, both with PKCS#1
    /// v1.5 padding (block type 1). The UTF-8 text is cut into blocks as large as the key
    /// allows; the output is Base64 of the encrypted blocks one after another, each as long as
    /// the key's modulus.
    /// </summary>
    public static class RSA
    {
        /// <summary>
        /// Encrypts with the private key of a PEM text ("RSA PRIVATE KEY" or PKCS#8 "PRIVATE KEY").
        /// </summary>
        public static string Encrypt(string text, string privatePem)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            AsymmetricKeyParameter key = ReadKey(privatePem, true);
            IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(true, key);
            return Convert.ToBase64String(Process(cipher, Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Decrypts with the public key of a PEM text ("PUBLIC KEY" or "RSA PUBLIC KEY"; a private
        /// key PEM also works, through its public half). Text not made by Encrypt with the
        /// matching private key throws.
        /// </summary>
        public static string Decrypt(string text, string publicPem)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            AsymmetricKeyParameter key = ReadKey(publicPem, false);
            IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(false, key);
            byte[] data = Convert.FromBase64String(text);
            if (data.Length % cipher.GetInputBlockSize() != 0)
            {
                throw new InvalidCipherTextException("The text is not a whole number of RSA blocks.");
            }
            return Encoding.UTF8.GetString(Process(cipher, data));
        }

        private static byte[] Process(IAsymmetricBlockCipher cipher, byte[] input)
        {
            int blockSize = cipher.GetInputBlockSize();
            using (var output = new MemoryStream())
            {
                for (int offset = 0; offset < input.Length; offset += blockSize)
                {
                    int length = Math.Min(blockSize, input.Length - offset);
                    byte[] block = cipher.ProcessBlock(input, offset, length);
                    output.Write(block, 0, block.Length);
                }
                return output.ToArray();
            }
        }

        private static AsymmetricKeyParameter ReadKey(string pem, bool wantPrivate)
        {
            if (string.IsNullOrEmpty(pem))
            {
                throw new ArgumentNullException(nameof(pem), "No RSA key was given.");
            }

            object read;
            using (var reader = new StringReader(pem))
            {
                read = new PemReader(reader).ReadObject();
            }

            AsymmetricKeyParameter key = null;
            var pair = read as AsymmetricCipherKeyPair;
            if (pair != null)
            {
                key = wantPrivate ? pair.Private : pair.Public;
            }
            else
            {
                key = read as AsymmetricKeyParameter;
            }

            // A PKCS#8 private key given where the public key is wanted: use its public half.
            var crt = key as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters;
            if (!wantPrivate && crt != null)
            {
                key = new Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters(false, crt.Modulus, crt.PublicExponent);
            }

            if (key == null || key.IsPrivate != wantPrivate)
            {
                throw new ArgumentException(wantPrivate ? "The PEM text holds no RSA private key." : "The PEM text holds no RSA public key.", nameof(pem));
            }
            return key;
        }
    }
}
