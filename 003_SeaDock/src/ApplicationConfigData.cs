using System;
using System.Xml.Serialization;
using System.IO;
using SeaDock.User_Interface.Widgets;



namespace SeaDock
{
    /// <summary>
    /// This class contains the array used for storing opened files. It is used by the
    /// ApplicationConfig class used to load and store program settings between sessions
    /// of the program. 
    /// </summary>
    [Serializable()]
    [XmlRootAttribute("SeaTag_Settings_Data")]
    public class ApplicationConfigData
    {
        /// <summary>
        /// Public fields and a parameterless constructor let XmlSerializer read and write this
        /// class. Elements missing from a saved file keep the constructor defaults.
        /// </summary>
        public int DefaultCommTimeout;
        public int DefaultCommRetryCount;
        public string DockCommPort;
        public int DockBaudRate;
        public bool SaveRawFiles;
        public bool FactoryMode;
        public bool ArgosTableLocked;
        public string LastLogDirectory;
        public ArgosLogLoader.sensorPacketFormat argosSensorFormat;
        public ApplicationConfigData()
        {
            // The default is the working directory at the time the object is created, including
            // when it is deserialized.
            LastLogDirectory = Directory.GetCurrentDirectory();
            FactoryMode = false;
            DefaultCommTimeout = 500;
            DefaultCommRetryCount = 3;
            DockCommPort = "Closed";
            DockBaudRate = 9600;
            ArgosTableLocked = false;
            SaveRawFiles = true;
            argosSensorFormat = ArgosLogLoader.sensorPacketFormat.hex;
        }
    }
}
