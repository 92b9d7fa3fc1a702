/*
 * Stores license data as a data-contract object with a version, a software id, a lock version and
 * a data string. Write serializes it as XML text to a path and returns whether that worked. Read
 * returns the object, or null if the file is missing or reading fails.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using DorbeVan.Library.Crypto;
using DorbeVan.Library.Lib1.Information;
using DorbeVan.Plugin.Manager;
using DorbeVan.Manager.Core;

namespace DorbeVan.License
{
    [DataContract]
    public class LicenseFile
    {
        [DataMember] public double Version;
        [DataMember] public int Software;
        [DataMember] public int LockVersion;
        [DataMember] public String Data;

        internal static bool Write(string path, LicenseFile data)
        {
            try
            {
                // FileMode.Create replaces any existing file at the path.
                FileStream fs = new FileStream(path, FileMode.Create);
                XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(fs);
                DataContractSerializer ser = new DataContractSerializer(typeof(LicenseFile));
                ser.WriteObject(writer, data);
                // The XML writer is closed before the stream, so its buffered output is flushed
                // into the file first.
                writer.Close();
                fs.Close();
                return true;
            }
            catch (Exception e0)
            {
                // Any exception during creating or serializing ends in false, not a thrown error.
                return false;
            }
        }

        internal static LicenseFile Read(string path)
        {
            try
            {
                // A missing file gives null.
                if (File.Exists(path))
                {
                    FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());
                    DataContractSerializer ser = new DataContractSerializer(typeof(LicenseFile));
                    LicenseFile lic = (LicenseFile)ser.ReadObject(reader);
                    fs.Close();
                    return lic;
                }
                return null;
            }
            catch (Exception e0)
            {
                // A malformed file or any read error also gives null, so callers see the same
                // result as for a missing file.
                return null;
            }
        }
    }
}
