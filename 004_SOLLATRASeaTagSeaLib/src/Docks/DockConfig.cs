using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    /// <summary>
    /// XmlSerializer builds this with the parameterless constructor and then sets only the elements
    /// present in the file, so missing elements keep these defaults.
    /// </summary>
    [Serializable]
    [XmlRoot("SeaTag_Dock_Settings_Data")]
    public class DockConfigData
    {
        public int DefaultCommTimeout;      //(default 500 ms)  How many milliseconds to wait for a response to a command when establishing communications with the dock.
        public int DefaultCommRetryCount;   //(default 3)     How many times to attempt sending a command when establishing communications.
        public string DockCommPort;
        public Int32 DockBaudRate;          // (default 9600)
        public bool SaveRawFiles;
        public bool FactoryMode;            // (default = false)
        public bool ArgosTableLocked;
        
        public DockConfigData()
        {
            FactoryMode = false;
            DefaultCommTimeout = 500;
            DefaultCommRetryCount = 3;
            DockCommPort = "Closed";
            DockBaudRate = 9600;
            ArgosTableLocked = false;
            SaveRawFiles = true;
        }
    }

    [Serializable]
    [XmlRoot("SeaTag_Dock_Settings")]
    public static class DockConfig
    {
        // Internal store of config settings
        public static DockConfigData data;

        // Set data to default on construction
        static DockConfig()
        {
            // Defaults are set first, so a failed Load leaves a usable configuration.
            data = new DockConfigData();
            // Runs once, on first use of any DockConfig member.
            Load();
        }

        // Load settings from disk (return true on success, false on failure)
        public static bool Load()
        {
            // Any failure, including a missing file or malformed XML, returns false and leaves
            // data as it was.
            bool ret = true;
            StreamReader reader = null;
            string fn = ConfigFileName;

            try
            {
                // Deserialize xml into data
                XmlSerializer serializer = new XmlSerializer(typeof(DockConfigData));
                reader = new StreamReader(fn);
                
                // Create settings from config file
                DockConfigData data = (DockConfigData)serializer.Deserialize(reader);
                // data is replaced only after the whole file has deserialized.
                reader.Close();
                
                // Store loaded data
                DockConfig.data = data;
            }
            catch
            {
                // Failed to load config file
                ret = false;
            }

            // Make sure the stream is closed
            if (reader != null)
                reader.Close();

            return ret;
        }

        // Save to disk
        public static void Save()
        {
            // File to store in
            string fn = ConfigFileName;

            // Serialize
            XmlSerializer serializer = new XmlSerializer(typeof(DockConfigData));
            // Creates or overwrites the file; errors reach the caller.
            StreamWriter writer = new StreamWriter(fn);
            serializer.Serialize(writer, DockConfig.data);

            // Tidy up
            writer.Close();
        }

        // The file we store config in.
        static string ConfigFileName
        {
            get
            {
                // Settings live beside the executing assembly, one file per installation folder.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path + @"DockConfig_settings.config";
            }
        }

    }
}
