using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SOLLATRA.SeaTag.SeaLib;
using SOLLATRA.SeaTag.SeaLib.Tags.UI;
using SOLLATRA.SeaTag.SeaLib.Docks;
using static SOLLATRA.SeaTag.SeaLib.Docks.Protocol;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class Geo : Tag
    {
        public Log log;

        public Geo()
        {
            // This tag has no turbo mode; the lists below limit which fields are read, which
            // options the user may set, and which packet types are decoded.
            Turbo.Supported = false;
            SupportedData = new DataField[] {DataField.MODEL,DataField.REV,DataField.FIRMWARE,DataField.UID,DataField.SRATE,
                                             DataField.LOGSIZE,DataField.LOGTOTAL,DataField.DPSIZE,DataField.SPSIZE,DataField.CLOCK};
            SupportedOptions = new DataField[] { DataField.UID, DataField.SRATE };
            SupportedPackets = new Packet[] { new GeoDaily(), new GeoSNS()};
            log = new Log();
            basicConfig.LogTotal = 0;
            basicConfig.DailyPacketSize = 0;
            basicConfig.ExpectedPacketCount = 0;
            basicConfig.Clock = 0;
            basicConfig.ClockOffset = 0.0;
            ID = 1;
            basicConfig.IDFactorySet = basicConfigUser.IDFactorySet = ID.ToString();
            basicConfig.UID = basicConfigUser.UID = 0;
            basicConfig.Srate = basicConfigUser.Srate = 0;
            basicConfig.HWRev = basicConfigUser.HWRev = 0;
            basicConfig.SWRev = basicConfigUser.SWRev = 0;
        }
        // Updates user config from user configure tab
        public override void UpdateBasicConfig(Object sender, EventArgs e) {
            int sHours = 0;
            int sMins = 0;
            int sSecs = 0;
            BasicTagConfig config_window = (BasicTagConfig)sender;

            // Cleared first so that an unparsable UID box leaves 0 rather than the previous value.
            basicConfigUser.UID = 0;
            basicConfigUser.Srate = 0;

            Int32.TryParse(config_window.UID.Text, out basicConfigUser.UID);
            Int32.TryParse(config_window.SrateHours.Text, out sHours);
            Int32.TryParse(config_window.SrateMins.Text, out sMins);
            Int32.TryParse(config_window.SrateSeconds.Text, out sSecs);
            // The three boxes combine into seconds, e.g. 1 h 2 min 5 s gives 3600 + 120 + 5 =
            // 3725. A box that fails to parse counts as 0.
            basicConfigUser.Srate = 3600 * sHours + 60 * sMins + sSecs;
        }

        // Sets the basic tag setup options
        public override void setOptions(string[] data)
        {
        // Seconds since Packet.start in UTC, taken before parsing so that the offset below
        // compares the tag clock against the moment the reply was handled.
        double now = DateTime.Now.ToUniversalTime().Subtract(SOLLATRA.SeaTag.SeaLib.Tags.Packet.start).TotalSeconds;
        bool flag = true;
        
            // The order of the setup responses is critical!. If changing the firmware this order must not be changed and the fields must not be moved around. Only appended. Refer to the firmware docu
            Model = data[0];
            // The tag's reply fields are positional: 0 model, 1 hardware revision, 2 firmware
            // revision, 3 UID, 4 sample rate, 5 expected packet count, 6 log total, 7 daily packet
            // size, 8 sensor packet size, 9 clock. Any field that fails to parse clears the flag,
            // so one bad field marks the whole setup invalid.
            flag &= Double.TryParse(data[1], out basicConfig.HWRev);
            flag &= Int32.TryParse(data[2], out basicConfig.SWRev);
            flag &= Int32.TryParse(data[3], out basicConfig.UID);
            flag &= Int32.TryParse(data[4], out basicConfig.Srate);
            flag &= Int32.TryParse(data[5], out basicConfig.ExpectedPacketCount);
            flag &= Int32.TryParse(data[6], out basicConfig.LogTotal);
            flag &= Int32.TryParse(data[7], out basicConfig.DailyPacketSize);
            flag &= Int32.TryParse(data[8], out basicConfig.SensorPacketSize);
            flag &= long.TryParse(data[9], out basicConfig.Clock);
            // Offset between the clock time returned from the tag and the local PCs clock is needed in several calcs.. therefor stored separately                                     
            basicConfig.ClockOffset = basicConfig.Clock - now; 
            
            validConfigFlag = flag;
            // Send the updated info to the GUI and user config tab
            if (validConfigFlag) {
                OnBasicDataChanged(new EventArgs());
                OnBasicSettingsChanged(new EventArgs());
            }
        }

        // Called to performs work specific to the tag when writing the tag configuration
        public override void doWriteConfig(DockControl dock)
        {
            // Write the UID
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.UID, basicConfigUser.UID.ToString()), 3, 3000)) {
                // Each write is tried up to 3 times with a 3000 ms wait. The first failure stops
                // the sequence, so any later fields stay unwritten.
                validConfigFlag = false;
                return;
            }

            // Write the sample rate
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.SRATE, basicConfigUser.Srate.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }

            // Write the clock
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.CLOCK, ((int)System.DateTime.Now.ToUniversalTime().Subtract(SOLLATRA.SeaTag.SeaLib.Tags.Packet.start).TotalSeconds).ToString() ), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }

            // Update the status fields (and basicData) using a readConfig
            dock.verifyingConfig = true;
            dock.doReadConfig();              
        }

        // Called to perform work specific to the data when reading a tag configuration
        public override void doReadConfig(DockControl sender, BackgroundWorker worker, DoWorkEventArgs e)
        {
            base.doReadConfig(sender, worker, e);
        }
    }
}
