/*
 * Holds the manager's whole configuration as a data contract and moves it between the running
 * controllers and a file. WriteObject builds a fresh Data object and calls Save, which copies the
 * state out of BackController and PluginController. It then serializes the object to XML, encrypts
 * the text when a password lock is set and wraps it in a DataFile. ReadObject reverses these
 * steps: it checks the file version, asks for the password if the file is locked, decrypts and
 * deserializes the text, and then calls Load on the result. Load tears down the current
 * controllers before refilling them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using System.Windows;
using System.Text;

using DorbeVan.Library.Lib1.Collections;
using DorbeVan.Plugin.Manager;
using DorbeVan.Manager.Automation;
using DorbeVan.Manager.Template;

namespace DorbeVan.Manager
{
    // DataContractSerializer can only write and read the concrete subclasses and generic
    // collections that the members below hold if those types are listed here. A stored runtime
    // type that is missing from this list makes serialization fail.
    [DataContract, KnownType(typeof(Core.Device)), KnownType(typeof(AutoAction)), KnownType(typeof(Core.X10SHCRF)), KnownType(typeof(Core.MJPEGCam))
        , KnownType(typeof(Core.WebCam)), KnownType(typeof(Core.JPEGCam))
        , KnownType(typeof(Dictionary<string, Dictionary<string, Dictionary<string, string>>>))
        , KnownType(typeof(MultiList<String, Act, bool>))
        , KnownType(typeof(Core.Service)), KnownType(typeof(ManagerMedia)), KnownType(typeof(Automation.Schedule)), KnownType(typeof(ScheduleDay)), KnownType(typeof(DayOfWeek)), KnownType(typeof(TimeSpan)), KnownType(typeof(AutoBlock))
        , KnownType(typeof(AutoLogic)), KnownType(typeof(AutoMediaLogic)), KnownType(typeof(AutoSecLogic)), KnownType(typeof(AutoServiceLogic))
        , KnownType(typeof(Act)), KnownType(typeof(AutoCond))
        , KnownType(typeof(Core.MediaItem)), KnownType(typeof(Core.Video)), KnownType(typeof(Core.CAM)),
        KnownType(typeof(Dictionary<String, ManagerMedia>)), KnownType(typeof(Core.Capture)), KnownType(typeof(Core.ScreenCapture))
         ,KnownType(typeof(Core.VLC)), KnownType(typeof(Core.VideoFile)), KnownType(typeof(Core.DirectShowStream))
        , KnownType(typeof(Core.FFmpegStream)), KnownType(typeof(Core.Audio)), KnownType(typeof(Core.NAudio))
         ,KnownType(typeof(Core.AudioFile)), KnownType(typeof(Core.Microphone))
         ,KnownType(typeof(Core.X10)), KnownType(typeof(Core.X10PLC)), KnownType(typeof(Core.X10RawPLC)), KnownType(typeof(Core.X10QPLC))
         ,KnownType(typeof(Core.X10RF)), KnownType(typeof(Core.X10SRF))
        ]
    class Data
    {
        private const Boolean _Debug = false;

        #region Initialize Localvariables

        [DataMember]
        public Dictionary<String, TemplateView> TemplateViews;
        [DataMember]
        public Dictionary<String, ManagerMedia> _ManMedia;
        [DataMember]
        public MultiList<String, Act, Boolean> Actions;
        [DataMember]
        public Dictionary<String, Dictionary<string, Dictionary<string, string>>> PluginItemSettings;

        #endregion

        // Copied into the DataFile header. ReadObject refuses any file whose version differs from
        // this value.
        [DataMember]
        public Double Version = 1.0;
        // FileLock and FilePassword carry no DataMember, so they never appear in the serialized
        // XML. WriteObject reads them to decide on encryption, and ReadObject restores them from
        // the file header and the password typed by the user.
        public Boolean FileLock = false;
        public String FilePassword = "";
        #region ManMedia

        public Dictionary<String, ManagerMedia> ManMedia
        {
            // Returns a new dictionary holding each entry's Load() result. A null or empty store
            // returns null, not an empty dictionary.
            get
            {
                if (_ManMedia != null && _ManMedia.Count > 0)
                {
                    Dictionary<String, ManagerMedia> value = new Dictionary<String, ManagerMedia>();
                    foreach (var item in _ManMedia)
                    {
                        value.Add(item.Key, item.Value.Load());
                    }

                    return value;
                }

                return null;
            }
            set
            {
                // A null or empty value leaves _ManMedia unchanged, so the previously stored media
                // remain.
                if (value != null && value.Count > 0)
                {
                    Dictionary<String, ManagerMedia> copy = new Dictionary<String, ManagerMedia>();
                    foreach (var item in value)
                    {
                        copy.Add(item.Key, item.Value.Save());
                    }

                    _ManMedia = copy;
                }
            }
        }

        #endregion

        // Fills this object from the live controllers. ManMedia is assigned through its setter, so
        // each media item is stored in its Save() form. ViewController.Save runs only after the
        // copy is complete.
        public void Save()
        {
            BackController.Save();
            TemplateViews = BackController.TemplateViews;
            ManMedia = BackController.ManMedia;
            Actions = BackController.Actions;

            PluginItemSettings = PluginController.ItemSettings;

            FileLock = BackController.FileLock;
            FilePassword = BackController.FilePassword;

            ViewController.Save();
        }

        // Disposes plugin items and both controllers before any of them loads. It then loads
        // plugins, the back end and the views, in that order, each reading from this object.
        public void Load()
        {
            PluginController.DisposeItems();
            BackController.Dispose();
            ViewController.Dispose();

            PluginController.Load(this);
            BackController.Load(this);
            ViewController.Load(this);
        }

        public void WriteObject(String path)
        {
            try
            {
                // Serializes a fresh instance filled by Save rather than this one, so the file
                // captures the controllers' current state.
                Data set = new Data();
                set.Save();

                MemoryStream _MemoryStream = new MemoryStream();
                XmlDictionaryWriter _XmlDictionaryWriter = XmlDictionaryWriter.CreateTextWriter(_MemoryStream);

                DataContractSerializer _DataContractSerializer = new DataContractSerializer(typeof(Data));
                _DataContractSerializer.WriteObject(_XmlDictionaryWriter, set);
                // Flush pushes the buffered XML into the memory stream before its bytes are read;
                // without it, the captured text could be cut short.
                _XmlDictionaryWriter.Flush();
                _MemoryStream.Position = 0;

                #region DataFile

                DataFile file = new DataFile();
                file.Type = "Data";
                file.Version = set.Version;

                // The text is encrypted only when the lock is on and a password exists. A lock
                // with an empty password is written as plain text, with Lock set to false.
                if (set.FileLock && !String.IsNullOrEmpty(set.FilePassword))
                {
                    file.Lock = true;
                    file.Data = Library.Crypto.Rijndael.Encrypt(Encoding.UTF8.GetString(_MemoryStream.ToArray()), set.FilePassword);
                }
                else
                {
                    file.Lock = false;
                    file.Data = Encoding.UTF8.GetString(_MemoryStream.ToArray());
                }

                DataFile write = new DataFile();
                // DataFile.WriteObject signals failure by returning false. Any exception thrown
                // earlier reaches the catch, which shows the same message.
                if (!write.WriteObject(path, file))
                    MessageBox.Show("Could not write file.");

                #endregion

                _XmlDictionaryWriter.Close();
                _MemoryStream.Close();
            }
            catch (Exception)
            {
                MessageBox.Show("Could not write file.");
            }
        }

        public void ReadObject(String path)
        {
            try
            {
                DataFile _DataFile = new DataFile();
                DataFile _DataFile_Load = _DataFile.ReadObject(path);

                if (_DataFile_Load.Success == true && _DataFile_Load != null)
                {
                    // Only an exact version match is read; for example, a file marked 1.1 is
                    // refused while Version is 1.0.
                    if (_DataFile_Load.Version == Version)
                    {
                        MemoryStream _MemoryStream;

                        String pass = "";
                        if (_DataFile_Load.Lock)
                        {
                            // A locked file prompts for a password, and an empty entry returns
                            // before any controller is touched. If decryption or deserialization
                            // throws, the catch shows the corrupted-file message.
                            pass = GetPassword();
                            if (!String.IsNullOrEmpty(pass))
                            {
                                _MemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(Library.Crypto.Rijndael.Decrypt(_DataFile_Load.Data, pass)));
                            }
                            else
                            {
                                MessageBox.Show("Could not read, need valid password");
                                return;
                            }
                        }
                        else
                        {
                            _MemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(_DataFile_Load.Data));
                        }
                        _MemoryStream.Position = 0;

                        XmlDictionaryReader _XmlDictionaryReader = XmlDictionaryReader.CreateTextReader(_MemoryStream, new XmlDictionaryReaderQuotas());
                        DataContractSerializer _DataContractSerializer = new DataContractSerializer(typeof(Data));
                        Data set = (Data)_DataContractSerializer.ReadObject(_XmlDictionaryReader);

                        // These two fields are not data members, so the deserialized object lacks
                        // them; they are filled from the file's Lock flag and the typed password
                        // before Load hands the object to the controllers.
                        set.FileLock = _DataFile_Load.Lock;
                        set.FilePassword = pass;

                        // Load runs on the deserialized object, so the fields of the instance that
                        // ReadObject was called on stay unchanged.
                        set.Load();

                        _XmlDictionaryReader.Close();
                        _MemoryStream.Close();
                    }
                    else
                    {
                        MessageBox.Show("Could not read, version not supported");
                    }
                }
                else
                {
                    // A failed read leaves the current configuration as it was.
                    MessageBox.Show("Could not read, file may be corrupted");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Could not read, file may be corrupted");
            }
        }

        private String GetPassword()
        {
            // Blocks on a modal prompt and returns whatever text was entered; ReadObject treats an
            // empty result as having no password.
            PasswordBox password = new PasswordBox("File Unlock Password");
            password.ShowDialog();

            return password.Password;
        }
    }
}
