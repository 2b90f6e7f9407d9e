/*
 * Models one tag type as a Mod. It declares which data fields and packet decoders the tag
 * supports, fills its configuration from a list of strings read from the tag, and writes the
 * user's settings back through a DockControl. It also records configuration and erase events in a
 * per-tag text file. setOptions stores the read values in basicConfig and tagConfig and raises the
 * change events. checkConfig lets the user confirm unusual userConfig values, and doWriteConfig
 * sends them and ends by calling dock.doReadConfig with verifyingConfig set. saveConfig logs
 * tagConfig and basicConfig, and doEraseW runs as a background-work handler that appends an erase
 * record to the same file.
 */
using System;
using System.Windows;
using SOLLATRA.SeaTag.SeaLib.Docks;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class GeoPSAT : Mod
    {
        public GeoPSAT()
        {
            // The array positions match the data indices setOptions reads: slot 0 stays null
            // because data[0] holds the model name, and slots 1 to 20 line up with data[1] to
            // data[20], for example AID at 14 and SDET at 20.
            Protocol.DataField[] fields = new Protocol.DataField[21];
            fields[1] = Protocol.DataField.REV;
            fields[2] = Protocol.DataField.FIRMWARE;
            fields[3] = Protocol.DataField.UID;
            fields[4] = Protocol.DataField.SRATE;
            fields[5] = Protocol.DataField.LOGSIZE;
            fields[6] = Protocol.DataField.LOGTOTAL;
            fields[7] = Protocol.DataField.DPSIZE;
            fields[8] = Protocol.DataField.SPSIZE;
            fields[9] = Protocol.DataField.CLOCK;
            fields[10] = Protocol.DataField.MST;
            fields[11] = Protocol.DataField.RT;
            fields[12] = Protocol.DataField.DTM;
            fields[13] = Protocol.DataField.ADDC;
            fields[14] = Protocol.DataField.AID;
            fields[15] = Protocol.DataField.ATXPWR;
            fields[16] = Protocol.DataField.AVTXS;
            fields[17] = Protocol.DataField.AVTXE;
            fields[18] = Protocol.DataField.AVTXD;
            fields[19] = Protocol.DataField.ATXREP;
            fields[20] = Protocol.DataField.SDET;
            SupportedData = fields;
            // Undefined is built with its parameterless constructor here, which sets description
            // and format but no packet bytes.
            SupportedPackets = new Packet[] { new Undefined(), new ArgosPosDepth(), new Geo2Daily(), new Geo2Eng(), new Geo2Sns(), new PosMag() };
            log = new Log();
            tagConfig = new Mod.ModConfig();
            userConfig = new Mod.ModConfig();
        }

        /// <summary>
        /// Expects at least 21 strings in the order of SupportedData; an index past the end throws,
        /// and only the Argos ID read is inside a try block. Each TryParse runs even after an
        /// earlier one fails, because &amp;= does not short-circuit, and a failed parse leaves its
        /// field at 0. getTxMode is called only after every field is parsed.
        /// </summary>
        public override void setOptions(string[] data)
        {
            bool valid = true;
            // PC time in seconds since Packet.start, taken before parsing and later subtracted
            // from the tag clock.
            double pcClock = (DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds;

            Model = data[0];
            valid &= double.TryParse(data[1], out basicConfig.HWRev);
            valid &= int.TryParse(data[2], out basicConfig.SWRev);
            // Only the software revision is copied into basicConfigUser; the other user-side
            // values are left as they were.
            basicConfigUser.SWRev = basicConfig.SWRev;
            valid &= int.TryParse(data[3], out basicConfig.UID);
            valid &= int.TryParse(data[4], out basicConfig.Srate);
            valid &= int.TryParse(data[5], out basicConfig.ExpectedPacketCount);
            valid &= int.TryParse(data[6], out basicConfig.LogTotal);
            valid &= int.TryParse(data[7], out basicConfig.DailyPacketSize);
            valid &= int.TryParse(data[8], out basicConfig.SensorPacketSize);
            valid &= long.TryParse(data[9], out basicConfig.Clock);
            valid &= long.TryParse(data[10], out tagConfig.MissionStart);
            valid &= long.TryParse(data[11], out tagConfig.MissionEnd);
            valid &= byte.TryParse(data[12], out tagConfig.TxMode);
            valid &= int.TryParse(data[13], out tagConfig.TXDays);
            // data[14] is skipped here and read below as the string Argos ID.
            valid &= byte.TryParse(data[15], out tagConfig.TXPower);
            valid &= int.TryParse(data[16], out tagConfig.AVTXs);
            valid &= int.TryParse(data[17], out tagConfig.AVTXe);
            valid &= ushort.TryParse(data[18], out tagConfig.AVTXd);
            valid &= ushort.TryParse(data[19], out tagConfig.ATXrep);
            valid &= ushort.TryParse(data[20], out tagConfig.SurfaceDetect);
            try
            {
                // ToUpper throws on a null entry, which marks the config invalid and leaves the
                // previous Argos_ID in place.
                tagConfig.Argos_ID = data[14].ToUpper();
            }
            catch
            {
                valid = false;
            }

            // A mission end of 1000 s or less after Packet.start, including 0 from a failed parse,
            // is replaced in both tagConfig and userConfig with now plus 7 days.
            if (tagConfig.MissionEnd <= 1000)
            {
                tagConfig.MissionEnd = userConfig.MissionEnd = (long)(DateTime.Now.AddDays(7).ToUniversalTime() - Packet.start).TotalSeconds;
            }

            tagConfig.TXMode = getTxMode();
            // Positive when the tag runs ahead of the PC: a tag clock of 5010 s against a PC clock
            // of 5000 s gives +10.
            basicConfig.ClockOffset = basicConfig.Clock - pcClock;
            // Set before the events are raised, so handlers already see the new validity.
            validConfigFlag = valid;

            OnModConfigChanged(new EventArgs());
            OnBasicDataChanged(new EventArgs());
            OnBasicSettingsChanged(new EventArgs());
            OnArgosSettingsChanged(new EventArgs());
            OnHistogramSettingsChanged(new EventArgs());
        }

        /// <summary>
        /// Sends each setting as its own CmdOut_handshake call and stops at the first one that
        /// fails, clearing validConfigFlag; no later field is sent after a failure. Order matters
        /// for the mission start, which for real-time tracking is taken from the PC clock just
        /// before MST is sent.
        /// </summary>
        public override void doWriteConfig(DockControl dock)
        {
            // The UID comes from basicConfigUser and is sent first; if this handshake fails,
            // nothing else is sent.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.UID, basicConfigUser.UID.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            // SGEO2 and SGEO2B models never get the sampling rate: for them the && skips the
            // handshake and the check passes.
            if (_Model != Tag.TagModel.SGEO2 && _Model != Tag.TagModel.SGEO2B &&
                !dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.SRATE, basicConfigUser.Srate.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            // Sets the tag clock to the PC's current UTC time in whole seconds since Packet.start;
            // the int cast drops the fraction.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.CLOCK, ((int)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds).ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            // Real-time tracking starts at once, so the start is overwritten with now in both
            // configs before MST is sent.
            if (userConfig.MissionType == Mod.MissionTypes.RealTimeTracking)
            {
                tagConfig.MissionStart = userConfig.MissionStart = (long)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.MST, userConfig.MissionStart.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.RT, userConfig.MissionEnd.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            // The TX mode object is packed into one byte by Mod.DataTxModeToByte before it is
            // sent.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.DTM, Mod.DataTxModeToByte(userConfig.TXMode).ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.AID, userConfig.Argos_ID), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), Protocol.DataField.ADDC, userConfig.TXDays.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            // SDET and ATXREP go through cmd_SetProtected instead of cmd_Set.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), Protocol.DataField.SDET, userConfig.SurfaceDetect.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), Protocol.DataField.ATXREP, userConfig.ATXrep.ToString()), 3, 3000))
            {
                validConfigFlag = false;
                return;
            }
            // Reached only when every handshake succeeded; verifyingConfig is set before
            // doReadConfig is called, so it is already true during that read.
            dock.verifyingConfig = true;
            dock.doReadConfig();
        }

        /// <summary>
        /// Only PSATWithRT and RealTimeTracking are checked; Shelf, Unknown and any other type pass
        /// without a prompt. A false result means the user rejected the listed warnings.
        /// </summary>
        public override bool checkConfig()
        {
            switch (userConfig.MissionType)
            {
                case Mod.MissionTypes.PSATWithRT:
                    return checkConfigPSATwithRT();
                case Mod.MissionTypes.RealTimeTracking:
                    return checkConfigRTTrack();
                case Mod.MissionTypes.Shelf:
                    return true;
                case Mod.MissionTypes.Unknown:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Collects a line for each suspicious userConfig value and asks a Yes/No question only if
        /// at least one was found. No returns false, while Yes or an empty list returns true.
        /// </summary>
        public bool checkConfigPSATwithRT()
        {
            // Both stored times are seconds after Packet.start; missionLength turns negative when
            // the start is after the end, which also meets the under-30-days test.
            DateTime missionStart = Packet.start.AddSeconds(userConfig.MissionStart);
            DateTime missionEnd = Packet.start.AddSeconds(userConfig.MissionEnd);
            TimeSpan missionLength = new TimeSpan(missionEnd.Ticks - missionStart.Ticks);
            // missionEnd is UTC, so the remaining time is taken from the UTC clock.
            TimeSpan remaining = new TimeSpan(missionEnd.Ticks - DateTime.UtcNow.Ticks);
            string message = "";
            bool warn = false;

            // A rate of 0 gives no warning, 1 to 239 s warns as a test setting, and 240 to 3599 s
            // warns only when sensor packets are transmitted, for example 600 s with TxSensor set.
            if (basicConfigUser.Srate > 0 && basicConfigUser.Srate < 240)
            {
                warn = true;
                message += "# Sensor sampling rate is set to " + basicConfigUser.Srate + " seconds. This is normally only used for short tests. (warning threshold: >0)\r\n";
            }
            if (basicConfigUser.Srate >= 240 && basicConfigUser.Srate < 3600 && userConfig.TXMode.TxSensor)
            {
                warn = true;
                message += "# Sensor sampling rate is set to " + basicConfigUser.Srate + " seconds. Transmitting raw sensor packets can overload your argos data link\r\n";
            }
            // Compared as a string, so only the exact text "0" triggers this warning.
            if (userConfig.Argos_ID == "0")
            {
                warn = true;
                message += "# Argos ID set to \"0\"\r\n";
            }
            if (userConfig.TXDays < TX_DAYS_RMIN || userConfig.TXDays > TX_DAYS_RMAX)
            {
                warn = true;
                message += "# Transmit Days warning: ARGOS transmit days out of typical range. Too few days may limit data recovery unecessarily. Too many days can cause high ultimate transmit charges.\r\n";
            }
            // Either the planned length or the time still left counts: a 60-day mission whose end
            // is 20 days away warns, but only in archival or tracker mode.
            if (missionLength.TotalDays < 30 || remaining.TotalDays < 30)
            {
                if (userConfig.TXMode.Archival || userConfig.TXMode.Tracker)
                {
                    warn = true;
                    message += "# Time on animal is set to less than one month (warning threshold: <1 month).\r\n";
                }
            }
            // Unlike the short-mission check, this one warns whatever the TX mode.
            if (missionLength.TotalDays > 365 || remaining.TotalDays > 365)
            {
                warn = true;
                message += "# Time on animal is specified as more than one year.\r\n";
            }
            if (userConfig.MissionStart > userConfig.MissionEnd)
            {
                if (userConfig.TXMode.Archival || userConfig.TXMode.Tracker)
                {
                    warn = true;
                    message += "# Mission start date is after mission end date.\r\n";
                }
            }
            // Any start later than DateTime.Today is reported together with its date.
            if (missionStart > DateTime.Today)
            {
                warn = true;
                message += "# Mission set to start on: " + missionStart.ToShortDateString() + ".\r\n";
            }
            // AVTXd must lie within the current range constants, while ATXrep must equal
            // TX_REP_DEFAULT exactly, so any other repeat value warns.
            if (userConfig.AVTXd < TX_CURRENT_RMIN || userConfig.AVTXd > TX_CURRENT_RMAX)
            {
                warn = true;
                message += "# Transmit current out of typical range. Currents of more than 400mA can provide better protection against adverse circumstances, but tags should be individually tested. Currents of 200-250mA can maximize number of messages or position fixes, but elevate the risk of signal loss is signal degradation occurs.\r\n";
            }
            if (userConfig.ATXrep != TX_REP_DEFAULT)
            {
                warn = true;
                message += "# ARGOS transmit repeat period out of normal range. Please set as assigned by Service ARGOS to your program, typically 45 sec.\r\n";
            }
            message += "\r\nThis dialog is provided to help ensure your mission success by having you double check values that could cause your mission to be too short etc.\r\n\r\nAre you ok with these settings as they are?";

            // The && keeps the box from showing when nothing was flagged.
            if (warn && MessageBox.Show(message, "Config value verification", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return false;
            return true;
        }

        /// <summary>
        /// Runs the same checks as checkConfigPSATwithRT except the mission length, remaining time,
        /// start-after-end and future-start tests, which this mode does not make.
        /// </summary>
        public bool checkConfigRTTrack()
        {
            string message = "";
            bool warn = false;

            if (basicConfigUser.Srate > 0 && basicConfigUser.Srate < 240)
            {
                warn = true;
                message += "# Sensor sampling rate is set to " + basicConfigUser.Srate + " seconds. This is normally only used for short tests. (warning threshold: >0)\r\n";
            }
            if (basicConfigUser.Srate >= 240 && basicConfigUser.Srate < 3600 && userConfig.TXMode.TxSensor)
            {
                warn = true;
                message += "# Sensor sampling rate is set to " + basicConfigUser.Srate + " seconds. Transmitting raw sensor packets can overload your argos data link\r\n";
            }
            if (userConfig.Argos_ID == "0")
            {
                warn = true;
                message += "# Argos ID set to \"0\"\r\n";
            }
            if (userConfig.TXDays < TX_DAYS_RMIN || userConfig.TXDays > TX_DAYS_RMAX)
            {
                warn = true;
                message += "# Transmit Days warning: ARGOS transmit days out of typical range. Too few days may limit data recovery unecessarily. Too many days can cause high ultimate transmit charges.\r\n";
            }
            if (userConfig.AVTXd < TX_CURRENT_RMIN || userConfig.AVTXd > TX_CURRENT_RMAX)
            {
                warn = true;
                message += "# Transmit current out of typical range. Currents of more than 400mA can provide better protection against adverse circumstances, but tags should be individually tested. Currents of 200-250mA can maximize number of messages or position fixes, but elevate the risk of signal loss is signal degradation occurs.\r\n";
            }
            if (userConfig.ATXrep != TX_REP_DEFAULT)
            {
                warn = true;
                message += "# ARGOS transmit repeat period out of normal range. Please set as assigned by Service ARGOS to your program, typically 45 sec.\r\n";
            }
            message += "\r\nThis dialog is provided to help ensure your mission success by having you double check values that could cause your mission to be too short etc.\r\n\r\nAre you ok with these settings as they are?";

            if (warn && MessageBox.Show(message, "Config value verification", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return false;
            return true;
        }

        /// <summary>
        /// Appends a readable summary of what was read from the tag to a per-tag text file, using
        /// tagConfig and basicConfig rather than userConfig. The mode is recomputed by getTxMode
        /// instead of being taken from tagConfig.TXMode. Returns false only when the file cannot be
        /// opened.
        /// </summary>
        public override bool saveConfig()
        {
            Mod.DataTXMode txMode = getTxMode();
            // Both dates are rebuilt from seconds after Packet.start; for example, MissionEnd
            // 86400 is one day after it.
            DateTime releaseDate = Packet.start.AddSeconds(tagConfig.MissionEnd);
            DateTime missionStart = Packet.start.AddSeconds(tagConfig.MissionStart);
            StreamWriter writer;

            int minutes = 0;
            int hours = 0;
            int seconds = 0;
            // Splits Srate seconds into h:m:s without zero padding: 3725 gives hours 1, minutes
            // 125 / 60 = 2 and rest 3725 - 3600 - 120 = 5, printed as 1:2:5. A rate of 0 or less
            // prints 0:0:0.
            int rest = basicConfig.Srate;
            if (rest > 0)
            {
                minutes = basicConfig.Srate % 3600 / 60;
                hours = basicConfig.Srate / 3600;
                rest -= 3600 * hours;
                rest -= 60 * minutes;
                if (rest > 0)
                    seconds = rest;
            }

            try
            {
                // The file lives in Logs\TagConfigs next to the running assembly and is named from
                // the serial ID and UID, for example 123_45.txt. It is opened in append mode, so
                // each save adds a block.
                string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs\\TagConfigs\\";
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                writer = new StreamWriter(folder + ID + "_" + basicConfig.UID + ".txt", true);
            }
            catch
            {
                MessageBox.Show("Failed to save config log");
                return false;
            }

            string text = "";
            text += "Northwind Ocean Instruments LLC SeaTag Configuration Log File\r\n\r\n";
            text += "Log from SeaLib version:" + GetType().Assembly.GetName().Version.ToString() + "\r\n";
            text += "Tag configured on(UTC): " + DateTime.UtcNow.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "\r\n";
            text += "Tag Serial number: " + ID.ToString() + "\r\n";
            text += "Tag User Identification number: " + basicConfig.UID.ToString() + "\r\n";
            text += "Tag Model: " + Model + "\r\n";
            // The tag clock as read, turned into a UTC DateTime and printed in the current
            // culture's format, unlike the en-US timestamp above.
            text += "Tag clock (UTC): " + Packet.start.AddSeconds(basicConfig.Clock).ToString() + "\r\n";
            text += "Tag clock offset from PC clock (in seconds): " + (int)basicConfig.ClockOffset + "\r\n";
            text += "Tag HW version: " + basicConfig.HWRev + "\r\n";
            text += "Tag SW version: ";
            // Revision is printed as major.minor with two minor digits: 305 becomes 3.05 and 312
            // becomes 3.12.
            text += (basicConfig.SWRev / 100) + ".";
            if (basicConfig.SWRev % 100 < 10)
                text += "0" + (basicConfig.SWRev % 100);
            else
                text += (basicConfig.SWRev % 100);
            text += "\r\n";
            text += "Sampling rate(hh:mm:ss): " + hours + ":" + minutes + ":" + seconds + "\r\n";
            text += "Mission start date(UTC): " + missionStart.ToString() + "\r\n";
            // Non-archival modes write an empty line here, so every block has the same number of
            // lines.
            if (txMode.Archival)
                text += "Release date(UTC): " + releaseDate.ToString() + "\r\n";
            else
                text += "\r\n";
            text += "Argos ID: " + tagConfig.Argos_ID + "\r\n";
            text += "Argos mission mode: ";
            // Checked in order: tracker wins over archival, and archival with MissionStart 0 is
            // labelled as on the shelf.
            if (txMode.Tracker)
                text += "PSAT with Tracking\r\n";
            else if (txMode.Archival && tagConfig.MissionStart == 0)
                text += "On the Shelf\r\n";
            else if (txMode.Archival)
                text += "Standard PSAT\r\n";
            else
                text += "Real-time tracking\r\n";
            text += "Argos transmit daily summary: " + txMode.TxDaily + "\r\n";
            text += "Argos transmit sensor data: " + txMode.TxSensor + "\r\n";
            text += "Argos transmit position only on animal: " + txMode.TXPosOnly + "\r\n";
            text += "Argos transmit days: " + tagConfig.TXDays + "\r\n";
            text += "Argos transmit power: " + tagConfig.TXPower + "\r\n";
            text += "Argos transmit start voltage (mv): " + tagConfig.AVTXs + "\r\n";
            text += "Argos transmit stop voltage (mv): " + tagConfig.AVTXe + "\r\n";
            text += "Argos transmit current(mA): " + tagConfig.AVTXd + "\r\n";
            text += "Argos transmit delay(s): " + tagConfig.ATXrep + "\r\n";
            // Only the bit with value 2 of SurfaceDetect is reported, as True or False; 3 prints
            // True and 1 prints False.
            text += "Transmit using RF surface detection: " + ((tagConfig.SurfaceDetect & 2) == 2) + "\r\n";
            text += "Log usage(packets): " + basicConfig.ExpectedPacketCount + "\r\n";
            text += "Log capacity(packets): " + basicConfig.LogTotal + "\r\n";
            text += "------------------------------------------------------------------------------\r\n\r\n";

            writer.Write(text);
            writer.Close();
            return true;
        }

        /// <summary>
        /// Runs as a DoWork handler and talks to the dock through IOConnections.dockController and
        /// its current tag; this instance supplies only the log file name. Success is judged by
        /// reading back the log size, which must be exactly 0.
        /// </summary>
        public override void doEraseW(object sender, DoWorkEventArgs e)
        {
            DockControl dock = IOConnections.dockController;
            int logSize = -1;

            // The return value is ignored; the wait and the log-size read-back below decide the
            // outcome.
            dock.CmdOut_handshake(dock.tag, dock.protocol.cmd_AD(dock.tag.ID.ToString(), Protocol.DataField.E), 1, 3000);
            DateTime waitStart = DateTime.Now;
            // Waits up to ERASE_TIME_SECONDS (100 s) for the tag to answer OK or NO. Each pass
            // polls for up to 1 s, so it can run slightly past that.
            while ((DateTime.Now - waitStart).TotalSeconds < ERASE_TIME_SECONDS)
            {
                // OK is tried first and then NO, each with 500 as the wait. Either answer ends the
                // loop, and which one arrived is not used.
                if (dock.WaitCmd(Protocol.Command.OK, 500) || dock.WaitCmd(Protocol.Command.NO, 500))
                    break;
            }

            try
            {
                // The port is cleared before asking for LOGSIZE, and errors here are swallowed; a
                // failed request simply leads to no RT reply below.
                dock.port.Flush(true, true);
                dock.CmdOut(dock.protocol.cmd_Get(dock.tag.ID.ToString(), Protocol.DataField.LOGSIZE));
            }
            catch
            {
            }

            // Without an RT reply within 3000, or with a second field that does not parse, logSize
            // keeps -1.
            if (dock.WaitCmd(Protocol.Command.RT, 3000))
            {
                // The reply is comma-separated and the size is its second field.
                string[] fields = dock.LastCmdReceived.Data.Split(new char[] { ',' });
                try
                {
                    logSize = int.Parse(fields[1]);
                }
                catch
                {
                }
            }
            // Set on both the failure and the success path, before any message box.
            dock.opState = DockControl.OperationState.ReadConfig;

            // Any value other than 0, including -1, is reported as a failed erase.
            if (logSize != 0)
            {
                System.Windows.Forms.MessageBox.Show("Failed to erase tag.");
                return;
            }

            StreamWriter writer;
            try
            {
                string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs\\TagConfigs\\";
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                writer = new StreamWriter(folder + ID + "_" + basicConfig.UID + ".txt", true);
            }
            catch
            {
                // The erase itself was confirmed, so a log file that cannot be opened still
                // reports success, just without the record.
                System.Windows.Forms.MessageBox.Show("Tag successfully erased.");
                return;
            }
            // Written to the same file as saveConfig, so erase events appear between the
            // configuration blocks.
            writer.WriteLine("Northwind Ocean Instruments LLC SeaTag Configuration Log File(Erase event)");
            writer.WriteLine("Tag erased on(UTC): " + DateTime.UtcNow.ToString());
            writer.WriteLine("------------------------------------------------------------------------------\r\n");
            writer.Close();
            System.Windows.Forms.MessageBox.Show("Tag successfully erased.");
        }
    }
}
