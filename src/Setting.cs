/*
 * Holds the user's interface, recording, plugin and account settings, and stores them in
 * set.ieyeset beside the executable. Save serializes the object to XML in memory and wraps that
 * text in a DataFile envelope tagged with Version. Load unwraps the envelope and deserializes the
 * inner XML only when the stored version equals Version. Any other case falls back to a fresh
 * default Setting. Credentials pass through private encrypted properties, and the time zone passes
 * through its id by way of the serialization callbacks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;
using DorbeVan.Library.Lib1;
using System.Windows;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using DorbeVan.Library.Crypto;

namespace DorbeVan.Manager
{
    
    /// <summary>
    /// Settings persisted with DataContractSerializer; only members marked DataMember reach the
    /// file, so Password, DorbeVanUser, DorbeVanPass and TimeZone travel only through their private
    /// encrypted or id counterparts.
    /// </summary>
    [KnownType(typeof(Dictionary<string, Dictionary<string, string>>))]
    [DataContract(Name = "Setting")]
    [KnownType(typeof(List<string>))]
    internal class Setting
    {
        #region "Properties"
        /// <summary>
        /// Capped at five entries by the Path setter, with the oldest at index 0.
        /// </summary>
        [DataMember()]
        public List<string> RecentFiles = new List<string>();
        [DataMember]
        public bool CheckUpdate = true;
        [DataMember]
        public int PlayerHeight = 500;
        [DataMember]
        public int PlayerWidth = 500;
        [DataMember()]
        public bool StartOnOpen = true;
        [DataMember()]
        public bool RecordLog;
        /// <summary>
        /// Stored as an id rather than TimeZoneInfo; OnSerializing takes it from TimeZone before
        /// saving and OnDeserialized rebuilds TimeZone from it after loading.
        /// </summary>
        [DataMember()]
        private string TimeZoneID = TimeZoneInfo.Local.Id;
        public TimeZoneInfo TimeZone = TimeZoneInfo.Local;
        [DataMember()]
        public string DateTimeFormat = "yyyyMMdd'.'HHmmss";
        [DataMember()]
        public string RecordImageFormat = "jpg";
        private int _RecordMaxMinute;
        [DataMember()]
        public int RecordCodec;
        private int _RecordVideoFPS;
        private string _OutputFolder;
        /// <summary>
        /// Used for encrypting and decrypting all three stored credentials; values saved under a
        /// different key fail to decrypt and the setters then leave the credential empty.
        /// </summary>
        private const string _Key = "ENCRYPTION_KEY_PLACEHOLDER";
        [DataMember]
        public bool Lock;
        public string Password;
        public string DorbeVanUser;
        public string DorbeVanPass;

        internal int SoftwareId
        {
            get
            {
                return 11;
            }
        }

        /// <summary>
        /// ToString uses the current culture, so the decimal separator may differ between machines.
        /// </summary>
        public string SoftVersion
        {
            get
            {
                return FileVersion.ToString();
            }
        }

        public double FileVersion
        {
            get
            {
                return 1.2;
            }
        }

        internal int SoftEdition;

        internal string SoftEditionName
        {
            get
            {
                return Enum.GetName(typeof(Editions), SoftEdition);
            }
        }

        /// <summary>
        /// Written into the DataFile envelope on save and compared on load; a file saved under any
        /// other value is ignored and defaults are used instead.
        /// </summary>
        public double Version
        {
            get
            {
                return 1;
            }
        }
        private string _Path;

        public string Path
        {
            get
            {
                return _Path;
            }
            // A non-empty value is appended without a duplicate check; the sixth addition drops
            // the entry at index 0. A null or empty value clears _Path but leaves the list
            // untouched.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                   RecentFiles.Add(value);
                    if (RecentFiles.Count > 5)
                    {
                        RecentFiles.RemoveAt(0);
                    }
                    ViewController.RecentFiles();
                }
                _Path = value;
            }
        }

        /// <summary>
        /// Zero or negative input is stored as 10, and an unset backing field also reads as 10.
        /// </summary>
        [DataMember]
        public int RecordMaxMinute
        {
            get
            {
                if (_RecordMaxMinute > 0)
                {
                    return _RecordMaxMinute;
                }
                return 10;
            }
            set
            {
                _RecordMaxMinute = (value <= 0) ? 10 : value;
            }
        }

        /// <summary>
        /// Same rule as RecordMaxMinute, with 25 as the fallback.
        /// </summary>
        [DataMember]
        public int RecordVideoFPS
        {
            get
            {
                if (_RecordVideoFPS > 0)
                {
                    return _RecordVideoFPS;
                }
                return 25;
            }
            set
            {
                _RecordVideoFPS = (value <= 0) ? 25 : value;
            }
        }

        /// <summary>
        /// An empty value falls back to a DorbeVanManager folder under the user's documents; saving
        /// writes that computed path into the file.
        /// </summary>
        [DataMember]
        public string OutputFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(_OutputFolder))
                {
                    return _OutputFolder;
                }
                return  Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\DorbeVanManager";
            }
            set
            {
                _OutputFolder = value;
            }
        }

        /// <summary>
        /// Private serialized counterpart of Password: encrypts on save and decrypts on load. A
        /// value that fails to decrypt silently becomes an empty password.
        /// </summary>
        [DataMember]
        private string _Password
        { 
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(Password))
                    {
                        return "";
                    }
                    return Rijndael.Encrypt(Password, _Key);
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        Password = "";
                    }
                    else
                    {
                        Password = Rijndael.Decrypt(value, _Key);
                    }
                }
                catch (Exception ex)
                {
                    Password = "";
                }
            }
        }

        /// <summary>
        /// Deserialization replaces these arrays, so after a load their lengths follow the file,
        /// not these defaults.
        /// </summary>
        [DataMember()]
        public string[] AutoProgram = { "", "", "", "","" };
        [DataMember()]
        public string[] AutoSwitch = { "", "", "", "", "", "","", "","","" };

        [DataMember()]
        public Dictionary<string, Dictionary<string, string>> PluginSettings = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Same encrypt-on-save, decrypt-on-load pattern as _Password, applied to DorbeVanUser.
        /// </summary>
        [DataMember]
        private string _DorbeVanUser
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(DorbeVanUser))
                    {
                        return "";
                    }
                    return Rijndael.Encrypt(DorbeVanUser, _Key);
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        DorbeVanUser = "";
                    }
                    else
                    {
                        DorbeVanUser = Rijndael.Decrypt(value, _Key);
                    }
                }
                catch (Exception ex)
                {
                    DorbeVanUser = "";
                }
            }
        }

        /// <summary>
        /// Same pattern, applied to DorbeVanPass.
        /// </summary>
        [DataMember]
        private string _DorbeVanPass
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(DorbeVanPass))
                    {
                        return "";
                    }
                    return Rijndael.Encrypt(DorbeVanPass, _Key);
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        DorbeVanPass = "";
                    }
                    else
                    {
                        DorbeVanPass = Rijndael.Decrypt(value, _Key);
                    }
                }
                catch (Exception ex)
                {
                    DorbeVanPass = "";
                }
            }
        }
        #endregion

        #region "Functions"
        /// <summary>
        /// Converts the current local time into TimeZone and formats it with DateTimeFormat; the
        /// default gives year, month, day, a literal dot, then 24-hour hours, minutes and seconds.
        /// An invalid format string returns "Time Error".
        /// </summary>
        public string Time()
        {
            string _Time;
            try
            {
                _Time = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZone).ToString(DateTimeFormat);
            }
            catch (Exception ex)
            {
                _Time = "Time Error";
            }
            return _Time;
        }

        #endregion

        #region "Deserialization"

        /// <summary>
        /// FindSystemTimeZoneById throws when the stored id is unknown on this machine; the
        /// exception leaves ReadObject and lands in Load's catch, which then returns defaults.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserialized(StreamingContext c)
        {
            TimeZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneID);
        }

        /// <summary>
        /// Runs before writing, so the saved id always matches the current TimeZone.
        /// </summary>
        [OnSerializing()]
        public void OnSerializing(StreamingContext c)
        {
            TimeZoneID = TimeZone.Id;
        }

        [OnSerialized()]
        public void OnSerialized(StreamingContext c)
        {
        }

        #endregion

        #region "Load and Save"
        /// <summary>
        /// Load the settings
        /// </summary>
        /// <returns>A new setting</returns>
        public Setting Load()
        {
            try
            {
                // The settings file lives in the executable's directory, not in a per-user folder.
                string path = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + @"/set.ieyeset";

                if (File.Exists(path))
                {
                    DataFile dfile = new DataFile();
                    DataFile _read = dfile.ReadObject(path);

                    // Success is false when the file could not be read or parsed.
                    if (_read.Success && _read != null)
                    {
                        if (_read.Version == Version)
                        {
                            // Data holds the inner Setting XML as text; it is turned back into
                            // UTF-8 bytes so the serializer can read it as a stream.
                            MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_read.Data));
                            ms.Position = 0;
                            XmlDictionaryReader reader =
                                XmlDictionaryReader.CreateTextReader(ms, new XmlDictionaryReaderQuotas());
                            DataContractSerializer ser = new DataContractSerializer(typeof(Setting));

                            // DataContractSerializer does not run the constructor or field
                            // initializers, so members absent from the file get type defaults; the
                            // RecordMaxMinute and RecordVideoFPS getters map a zero back to their
                            // fallbacks.
                            Setting result = (Setting)ser.ReadObject(reader);

                            reader.Close();
                            ms.Close();

                            return result;
                        }
                        else
                        {
                            return new Setting();
                        }

                    }
                    else
                    {
                        return new Setting();
                    }
                }
                else
                {
                    return new Setting();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an unknown time zone id, shows a message and falls back
                // to defaults.
                System.Windows.Forms.MessageBox.Show("Could not load settings");
                return new Setting();
            }
        }

        /// <returns>true if success</returns>
        public bool Save(Setting setting)
        {
            try
            {
                string path = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + @"/set.ieyeset";

                MemoryStream ms = new MemoryStream();
                XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(ms);
                DataContractSerializer ser = new DataContractSerializer(typeof(Setting));

                ser.WriteObject(writer, setting);
                // Flushed before ToArray so all the written XML is in the buffer.
                writer.Flush();
                ms.Position = 0;

                DataFile _dfile = new DataFile();
                _dfile.Type = "Setting";
                _dfile.Version = setting.Version;
                _dfile.Lock =false;
                // The inner XML is stored as a string member, so it ends up escaped as text inside
                // the envelope file.
                _dfile.Data = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                DataFile dfile = new DataFile();
                bool result = dfile.WriteObject(path, _dfile);

                writer.Close();
                ms.Close();

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion
    }

}
