using System;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;

namespace DorbeVan.Manager
{
    [DataContract()]
    class DataFile
    {
        [DataMember()]
        public string Type;
        [DataMember() ]
        public double Version;
        [DataMember()]
        public string Data;
        [DataMember()]
        public bool Lock;

        /// <summary>
        /// Not a DataMember, so it is false in any DataFile not produced by a successful ReadObject
        /// and lets callers tell a real read from a fallback.
        /// </summary>
        public bool Success;

        public bool WriteObject(string path,DataFile data)
        {
            try
            {
                // FileMode.Create truncates any existing file, so a failed write can leave the
                // settings file empty; the file is closed again whether or not the write works.
                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    XmlDictionaryWriter writer =
                        XmlDictionaryWriter.CreateTextWriter(stream);
                    DataContractSerializer ser = new DataContractSerializer(typeof(DataFile));

                    ser.WriteObject(writer, data);
                    writer.Close();
                    stream.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file or any read or parse error returns an empty DataFile whose Success is
        /// false; the file is closed again either way.
        /// </summary>
        public DataFile ReadObject(string path)
        {
            try
            {
                    if (File.Exists(path))
                    {
                        using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate))
                        {
                            XmlDictionaryReader reader =
                                XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas());
                            DataContractSerializer ser = new DataContractSerializer(typeof(DataFile));

                            DataFile result = (DataFile)ser.ReadObject(reader);
                            result.Success = true;

                            stream.Close();
                            return result;
                        }
                }
                return new DataFile();
            }
            catch (Exception ex)
            {
                return new DataFile();
            }
        }
    }
}
