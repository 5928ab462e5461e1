/*
 * Holds the app's user settings as one shared instance and stores them as XML in isolated storage.
 * The file name includes the assembly version, so each version reads and writes its own file. Save
 * serializes the whole instance. Load deserializes a copy and copies its values into the shared
 * instance, falling back to defaults if the XML cannot be read. When the file does not exist, Load
 * only creates the Photos directory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization; 
using System.Reflection;

namespace FunShot
{
    public class Settings
    {
        static public string Version;

        public Settings()
        {
            ShotMode = SHOTMODE.SINGLESHOT;
            FrameType = 0;
            ShotCount = 0;
            ShowHelpInfo = true;
            UseTimer = true;
        }

        static public Settings Instance
        {
            get { return Nested.instance;}
        }

        /// <summary>
        /// The nested holder's static field builds the instance when Instance is first read.
        /// </summary>
        private class Nested
        {
            internal static readonly Settings instance = new Settings();
        }

        static Settings()
        {
            string[] nameInfo = Assembly.GetExecutingAssembly().FullName.Split('=');
            Version = nameInfo[1].Split(',')[0];
        }

        static private string SettingFileName
        {
            get
            {
                return string.Format("FunShotSettings.{0}.xml", Version);
            }
        }

        public SHOTMODE ShotMode { get; set; }
        public Int32 FrameType { get; set; }
        public Int32 ShotCount { get; set; }
        public Boolean ShowHelpInfo { get; set; }
        public Boolean UseTimer { get; set; }

        public void Save()
        {
            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            IsolatedStorageFileStream fileStream = appStorage.CreateFile(SettingFileName);
            
            //write XML
            StreamWriter writer = new StreamWriter(fileStream);

            XmlSerializer xml = new XmlSerializer(typeof(Settings));
            xml.Serialize(writer, this);
            writer.Close();

            appStorage.Dispose();
        }

        public void Load()
        {
            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            
            if (appStorage.FileExists(SettingFileName))
            {
                IsolatedStorageFileStream fileStream = appStorage.OpenFile(SettingFileName, FileMode.Open);

                //read XML
                StreamReader reader = new StreamReader(fileStream);
                XmlSerializer xml = new XmlSerializer(typeof(Settings));
                
                Settings settings = null;
                try
                {
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException, and in that case the defaults of a new instance
                    // are copied in.
                    settings = xml.Deserialize(reader) as Settings;
                }
                catch(InvalidOperationException)
                {
                    settings = new Settings();
                }

                // Values are copied one by one because the shared instance itself cannot be
                // replaced, so any new property needs a line here too.
                ShotMode = settings.ShotMode;
                FrameType = settings.FrameType;
                ShotCount = settings.ShotCount;
                ShowHelpInfo = settings.ShowHelpInfo;
                UseTimer = settings.UseTimer;
                
                reader.Close();
            }
            else
            {
                if (!appStorage.DirectoryExists("Photos"))
                {
                    appStorage.CreateDirectory("Photos");
                }
            }

            appStorage.Dispose();
        }
    }
}
