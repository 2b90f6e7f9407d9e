using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace SOLLATRA.SeaTag.SeaLib.Config
{
    /// <summary>
    /// Program settings of the applications built on SeaLib. Missing elements keep these defaults.
    /// </summary>
    [Serializable]
    [XmlRoot("SeaTag_Application_Settings_Data")]
    public class ApplicationConfigData
    {
        public bool magTempCompensation;    // compensate magnetometer readings for temperature (default false)

        public ApplicationConfigData()
        {
            magTempCompensation = false;
        }
    }

    /// <summary>
    /// Loads ApplicationConfigData from its XML file, the same way DockConfig loads the dock
    /// settings.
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
                ApplicationConfigData loaded = (ApplicationConfigData)serializer.Deserialize(reader);
                data = loaded;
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

        // The file we store config in, beside the executing assembly.
        static string ConfigFileName
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + @"ApplicationConfig_settings.config";
            }
        }
    }
}
