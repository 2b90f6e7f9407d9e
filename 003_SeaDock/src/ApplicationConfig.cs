using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace SeaDock
{
    /// <summary>
    /// Loads and stores the program settings in ApplicationConfigData between sessions, the same
    /// way SeaLib's DockConfig keeps the dock settings. The dock port itself is DockConfig's.
    /// </summary>
    public static class ApplicationConfig
    {
        // Internal store of config settings
        public static ApplicationConfigData data;

        // Set data to default on construction, then load what was saved
        static ApplicationConfig()
        {
            data = new ApplicationConfigData();
            Load();
        }

        // Load settings from disk (return true on success, false on failure)
        public static bool Load()
        {
            bool ret = true;
            StreamReader reader = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ApplicationConfigData));
                reader = new StreamReader(ConfigFileName);
                data = (ApplicationConfigData)serializer.Deserialize(reader);
            }
            catch
            {
                // Failed to load config file; data keeps the defaults
                ret = false;
            }

            if (reader != null)
                reader.Close();

            return ret;
        }

        // Save to disk
        public static void Save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationConfigData));
            StreamWriter writer = new StreamWriter(ConfigFileName);
            serializer.Serialize(writer, data);
            writer.Close();
        }

        // The file we store config in, beside the executable.
        static string ConfigFileName
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SeaTag_settings.config";
            }
        }
    }
}
