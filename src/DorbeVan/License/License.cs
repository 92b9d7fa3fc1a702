/*
 * Describes a software license as a data contract and converts it to and from an RSA-protected
 * text form. Serialize writes the license to XML, reads the bytes back as ASCII text and encrypts
 * that text with a PEM key taken from the assembly's embedded WPF resources. Deserialize decrypts
 * with the other PEM key and rebuilds the License from the XML. Both methods return null on any
 * exception.
 */
using System;

using System.Collections;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using System.Linq;
using DorbeVan.Library.Crypto;

namespace DorbeVan.License
{
    [DataContract]
    public class License
    {
        private const Int32 LockVersion = 1;
        [DataMember]
        public Double Version = 1.0;
        [DataMember]
        public Int32 SoftwareId;
        [DataMember]
        public Double FileVersion;
        [DataMember]
        public Int32 SoftEdition;
        [DataMember]
        public String LicenseKey;
        [DataMember]
        public String ComputerID;
        [DataMember]
        public DateTime Signed;
        /// <summary>
        /// Startup compares Validate and Expire against DateTime.UtcNow, so both are read as UTC
        /// instants.
        /// </summary>
        [DataMember]
        public DateTime Validate;
        [DataMember]
        public DateTime Expire;

        #region Encrypt

        /// <summary>
        /// Opens the assembly's ".g.resources" container and returns the value of the first entry
        /// whose key matches. If no key matches, First throws InvalidOperationException, and the
        /// value is cast to UnmanagedMemoryStream.
        /// </summary>
        private static UnmanagedMemoryStream GetResourceStream(String resName)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var res = assembly.GetName().Name + ".g.resources";
            var stream = assembly.GetManifestResourceStream(res);
            var reader = new System.Resources.ResourceReader(stream);
            // Keys are compared with the requested name lowercased; for example, "Private.pem" is
            // looked up as "private.pem".
            var qry = reader.OfType<DictionaryEntry>().First(x => x.Key as String == resName.ToLower());
            return (UnmanagedMemoryStream)qry.Value;
        }

        /// <summary>
        /// Reads the PEM text from the embedded resource again on every access.
        /// </summary>
        private static String PvtK
        {
            get
            {
                UnmanagedMemoryStream s = License.GetResourceStream(@"Private.pem");
                String pemData = new StreamReader(s).ReadToEnd();
                return pemData;
            }
        }

        private static String Encrypt(String text)
        {
            return RSA.Encrypt(text, PvtK);
        }

        /// <summary>
        /// Returns null instead of throwing when serialization, key loading or encryption fails.
        /// </summary>
        public static String Serialize(License lic)
        {
            try
            {
                MemoryStream _MemoryStream = new MemoryStream();
                XmlDictionaryWriter _XmlDictionaryWriter = XmlDictionaryWriter.CreateTextWriter(_MemoryStream);

                DataContractSerializer _DataContractSerializer = new DataContractSerializer(typeof(License));
                _DataContractSerializer.WriteObject(_XmlDictionaryWriter, lic);

                _XmlDictionaryWriter.Flush();
                _MemoryStream.Position = 0;
                // The bytes are decoded as ASCII, so each byte above 127 becomes '?' before
                // encryption.
                String licstr = System.Text.Encoding.ASCII.GetString(_MemoryStream.ToArray());

                _XmlDictionaryWriter.Close();
                _MemoryStream.Close();

                return License.Encrypt(licstr);

            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Decrypt

        private static String PubK
        {
            get
            {
                UnmanagedMemoryStream s = License.GetResourceStream("License/Public.pem");
                String pemData = new StreamReader(s).ReadToEnd();
                return pemData;
            }
        }

        private static String Decrypt(String text)
        {
            return RSA.Decrypt(text, PubK);
        }

        /// <summary>
        /// Null text returns null without decrypting. Decryption or XML failures also return null,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public static License Deserialize(String text)
        {
            try
            {
                if (text != null)
                {
                    String licstr = Decrypt(text);

                    // The decrypted text is turned back into bytes with ASCII, matching the
                    // encoding used in Serialize.
                    MemoryStream _MemoryStream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(licstr));
                    _MemoryStream.Position = 0;

                    XmlDictionaryReader _XmlDictionaryReader = XmlDictionaryReader.CreateTextReader(_MemoryStream, new XmlDictionaryReaderQuotas());
                    DataContractSerializer _DataContractSerializer = new DataContractSerializer(typeof(License));

                    License lic = (License)_DataContractSerializer.ReadObject(_XmlDictionaryReader);

                    _XmlDictionaryReader.Close();
                    _MemoryStream.Close();

                    return lic;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
