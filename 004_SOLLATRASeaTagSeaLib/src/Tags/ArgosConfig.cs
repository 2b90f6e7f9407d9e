using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;
using SOLLATRA.SeaTag.SeaLib.Tags;
using System.ComponentModel;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Information about a particular transmitter
    /// </summary>
    public class Transmitter : INotifyPropertyChanged
    {
        /// <summary>
        /// Decimal ID
        /// </summary>
        private string _Dec_ID;
        /// <summary>
        /// Hex ID
        /// </summary>
        private string _Hex_ID;
        /// <summary>
        /// Bool show that the device has been deployed
        /// </summary>
        private bool _Deployed;
        /// <summary>
        /// Store the actual serial_number
        /// </summary>
        private int _Tag_SN;
        /// <summary>
        /// Store the UID of the device
        /// </summary>
        private int _Tag_UID;

        /// <summary>
        /// Store the TX Mode
        /// </summary>
        private Mod.DataTXMode TX_Mode;

        /// <summary>
        /// Store the Mission Start Date
        /// </summary>
        private DateTime _Mission_Start;

        /// <summary>
        /// Store the Mission End Date
        /// </summary>
        private DateTime _Mission_End;

        /// <summary>
        /// Number of TX days
        /// </summary>
        private int _TXDays; // Number of TX days

        /// <summary>
        /// Notes
        /// </summary>
        private string _Notes;
        // How Start and End are written, in the invariant culture.
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        //Observable Pattern for notifying property changes
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Typical constructor
        /// </summary>
        public Transmitter()
        {
            _Hex_ID = "";
            _Dec_ID = "";
            _Tag_SN = 0;
            _Tag_UID = 0;
            _TXDays = 0;
            // This goes through the property, which saves and notifies like the others.
            Notes = "None.";
        }

        /// <summary>
        /// Decimal ID
        /// </summary>
        public string Dec_ID
        {
            get 
            { 
                return _Dec_ID; 
            }
            set 
            { 
                _Dec_ID = value;
                // Each setter rewrites the whole config file. XmlSerializer also calls these
                // setters while Load rebuilds the list, before data is replaced.
                ArgosConfig.Save();
                NotifyPropertyChanged("Dec_ID");
            }
        }
        /// <summary>
        /// Hex ID
        /// </summary>
        public string Hex_ID
        {
            get 
            { 
                return _Hex_ID;
            }
            set 
            { 
                _Hex_ID = value;
                ArgosConfig.Save();
                NotifyPropertyChanged("Hex_ID");
            }
        }
        public int Tag_SN
        {
            get
            {
                return _Tag_SN;
            }
            set
            {
                _Tag_SN = value;
                ArgosConfig.Save();
                NotifyPropertyChanged("Tag_SN");
            }
        }

        public int Tag_UID
        {
            get
            {
                return _Tag_UID;
            }
            set
            {
                _Tag_UID = value;
                ArgosConfig.Save();
                NotifyPropertyChanged("Tag_UID");
            }
        }

        /// <summary>
        /// Get and Set the Mission Start Date
        /// </summary>
        public string Start
        {
            get 
            {
                // This string is what gets serialized, so it keeps the time of day and reads the
                // same under any culture.
                return _Mission_Start.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            set 
            {
                try
                {
                    // The text is parsed in the invariant culture. If it does not parse, the old
                    // date stays and nothing is saved or announced.
                    _Mission_Start = DateTime.Parse(value, CultureInfo.InvariantCulture);
                    ArgosConfig.Save();
                    NotifyPropertyChanged("Start");
                }
                catch { }
                finally { }
            }
        }

        /// <summary>
        /// Get and Set the Mission End Date
        /// </summary>
        public string End
        {
            get
            {
                return _Mission_End.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            set
            {
                try
                {
                    _Mission_End = DateTime.Parse(value, CultureInfo.InvariantCulture);
                    ArgosConfig.Save();
                    NotifyPropertyChanged("End");
                }
                catch { }
                finally { }
            }
        }

        /// <summary>
        /// Get and Set the TX Days
        /// </summary>
        public int TX_Days
        {
            get 
            { 
                return _TXDays; 
            }
            set 
            { 
                _TXDays = value;
                ArgosConfig.Save();
                NotifyPropertyChanged("TX_Days");
            }
        }

        public string Notes
        {
            get
            {
                return _Notes;
            }
            set
            {
                _Notes = value;
                ArgosConfig.Save();
                NotifyPropertyChanged("Notes");
            }
        }

        //Notify all Observers that this property has changed
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying to a local stops a handler removed on another thread from nulling the
            // delegate between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Allows the XML Serializer to work on the List of Radios.
    /// http://www.codeproject.com/KB/cs/listserialisation.aspx
    /// </summary>
    [Serializable()]
    [XmlRootAttribute("Argos_Radio_List")]
    public class ArgosConfigData
    {
        public delegate void UpdatedArgosConfig(EventArgs e);
        UpdatedArgosConfig UpdatedConfigHandler;

        public event EventHandler radiosChanged;
        /// <summary>
        /// XmlSerializer writes this because it is public. Each Transmitter is stored through its
        /// public read/write properties, not its private fields.
        /// </summary>
        public List<Transmitter> Radios;
        private Mod tag;

        public void On_radiosChanged(EventArgs e)
        {
            EventHandler temp = radiosChanged;
            if (temp != null) temp(this, e);
        } 


        public ArgosConfigData()
        {
            Radios = new List<Transmitter>();
        }

        /// <summary>
        /// Sender must be a Mod, or tag is null and tag.ID throws. Hex_ID must equal the tag's
        /// Argos ID exactly, case included, and only the first match is updated.
        /// </summary>
        public void TagConfigRead(object sender, EventArgs e)
        {
            tag = sender as Mod;
            foreach (Transmitter t in Radios)
            {
                int s = tag.ID;

                if (t != null)
                {
                    if (t.Hex_ID == tag.tagConfig.Argos_ID)
                    {
                        // Each assignment below saves the file, so one match can write it five
                        // times.
                        t.Tag_SN = s;
                        t.Tag_UID = tag.basicConfig.UID;
                        t.TX_Days = tag.tagConfig.TXDays;
                        // Mission times are seconds after Packet.start, so 86400 gives one day
                        // later. The value passes through a string, which Start parses back in the
                        // current culture.
                        t.Start = new DateTime(Packet.start.Ticks).AddSeconds(tag.tagConfig.MissionStart).ToString(Transmitter.DateFormat, CultureInfo.InvariantCulture);
                        t.End = new DateTime(Packet.start.Ticks).AddSeconds(tag.tagConfig.MissionEnd).ToString(Transmitter.DateFormat, CultureInfo.InvariantCulture);
                        // Raised once, and only when a matching transmitter was found.
                        On_radiosChanged(EventArgs.Empty);
                        break;
                    }
                }    
            }
        }
    }

    /// <summary>
    /// Configuration for the Argos Data Format.
    /// </summary>
    [Serializable()]
    [XmlRootAttribute("Argos_Radio_List")]
    public static class ArgosConfig
    {
        #region Static Methods You must call this file to load the file name line.
        public static ArgosConfigData data;

        /// <summary>
        /// Runs on first use of ArgosConfig. After Load the list always holds at least one
        /// transmitter, so a missing or empty file still gives one blank row.
        /// </summary>
        static ArgosConfig()
        {
            data = new ArgosConfigData();
            // An unreadable file is kept aside, so the next save does not lose its entries.
            if (!Load() && File.Exists(ConfigFileName))
            {
                try { File.Copy(ConfigFileName, ConfigFileName + ".bad", true); }
                catch { }
            }
            if (data.Radios.Count == 0)
                data.Radios.Add(new Transmitter());
        }


        /// <summary>
        /// Load the file
        /// </summary>
        public static bool Load()
        {
            bool success = true;
            StreamReader sr = null;
            string FileName = ConfigFileName;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ArgosConfigData));

                sr = new StreamReader(FileName);
                ArgosConfigData r = (ArgosConfigData)xmlSerializer.Deserialize(sr);
                sr.Close();

                if (r != null)
                    data = r;
            }
            catch (FileNotFoundException)
            {
                // Try to read the old file version
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ArgosConfigData));

                    // This is the fallback file in the user's application data folder. On success,
                    // Save copies it into the Settings file, so this path is read only while that
                    // file is absent.
                    string UserFileLoc = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SeaTag\";
                    UserFileLoc = UserFileLoc + "ArgosIDs.config";

                    sr = new StreamReader(UserFileLoc);
                    ArgosConfigData r = (ArgosConfigData)xmlSerializer.Deserialize(sr);
                    sr.Close();

                    if (r != null)
                    {
                        data = r;
                        Save();
                    }
                }
                catch
                {
                    success = false;
                }
            }
            catch 
            {
                success = false;
            }

            // Closes the reader when Deserialize threw before its own Close. Closing twice does no
            // harm.
            if (sr != null)
                sr.Close();

            return success;
        }

        /// <summary>
        /// Save the current information.
        /// </summary>
        public static void Save()
        {
            try
            {
                string FileName = ConfigFileName;

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ArgosConfigData));

                // Overwrites the file. Failures are swallowed, so callers cannot tell whether
                // anything was written.
                StreamWriter sw = new StreamWriter(FileName);
                xmlSerializer.Serialize(sw, data);

                sw.Close();
            }
            catch
            {
                // eat the exception
            }
        }
        #endregion

        /// <summary>
        /// Handles the name of the configuration file.
        /// </summary>
        private static string ConfigFileName
        {
            get
            {
                // The Settings folder sits beside the executing assembly and is created on first
                // use. Save needs write access there.
                string AssemblyLoc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Settings\";

                if (!Directory.Exists(AssemblyLoc))
                    Directory.CreateDirectory(AssemblyLoc);

                return AssemblyLoc + "ArgosIDs.config";
            }
        }
    }
}
