using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using SOLLATRA.SeaTag.SeaLib.Tags.UI;
using SOLLATRA.SeaTag.SeaLib.Docks;
using static SOLLATRA.SeaTag.SeaLib.Docks.Protocol;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Represents a SOLLATRA Seatag
    /// 
    /// Depending on the tag type and firmware version, the number of parameters could be significantly different 
    /// over various firmware types. Members of this class attempt to describe a single tag, with parameter listing.
    /// The intent of this class is a standard interface for a tag.
    /// 
    /// A GUI grabs the <see cref="SupportedData"/> and <see cref="SupportedOptions"/> lists, which tell it what types of actions to perform,
    /// and calls several functions of this class, such as doWriteConfig(), doDownload(), etc.
    /// 
    /// To make a customized tag, derive from this class then, at a minimum, impliment doWriteConfig(), doReadConfig(), etc.
    /// 
    /// Additionally you may want to update the Supported*-array members.
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// The hardware tag number
        /// </summary>
        public int ID;

        #region "Lab user methods and members"


        //User defined options
        
            #region "Basic configuration. UID, Srate, etc."
            /// <summary>
            /// Useful class if you want to use a gui for parameter entry
            /// Gui usually dynamically sets this
            /// Wrapped to decouple functionality from GUI
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public virtual void UpdateBasicConfig(Object sender, EventArgs e)
            {
                int hour = 0;
                int min = 0;
                int sec = 0;

                // The sender must be a BasicTagConfig, otherwise the cast throws
                // InvalidCastException. This handler can be hooked to that control's events
                // without other wiring.
                BasicTagConfig config = (BasicTagConfig)sender;
                // Both fields are cleared first. A text box that fails to parse therefore leaves
                // 0, not the previous value.
                basicConfigUser.UID = 0;
                basicConfigUser.Srate = 0;
                int.TryParse(config.UID.Text, out basicConfigUser.UID);
                int.TryParse(config.SrateHours.Text, out hour);
                int.TryParse(config.SrateMins.Text, out min);
                int.TryParse(config.SrateSeconds.Text, out sec);
                
                // Sampling rate is stored as total seconds, e.g. 1 h 2 min 5 s gives 3600 + 120 +
                // 5 = 3725. Nothing here limits the range, so negative or oversized entries pass
                // through.
                basicConfigUser.Srate = (hour * 3600) + (min * 60) + (sec);
            }

            /// <summary>
            /// Validates that the user set parameters are valid.
            /// Derived classes should validate Tag specific settings.
            /// </summary>
            /// <returns></returns>
            public virtual bool checkConfig()
            {
                // The base tag accepts any configuration. Derived tags override this to reject bad
                // values.
                return true;
            }

            /// <summary>
            /// Writes the user set parameters to the tag, then reads them back for verification
            /// </summary>
            /// <param name="dock"></param>
            public virtual void doWriteConfig(DockControl dock)
            {
                // Each write is tried up to 3 times with a 3000 ms wait. The first failure clears
                // validConfigFlag and returns, so the fields after it, including the clock, are
                // not written.
                if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.UID, basicConfigUser.UID.ToString()), 3, 3000))
                {
                    validConfigFlag = false;
                    return;
                }

                // SGEO2 and SGEO2B models are not sent a sampling rate. For them
                // basicConfigUser.Srate never reaches the tag.
                if (_Model != TagModel.SGEO2 && _Model != TagModel.SGEO2B)
                {
                    if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.SRATE, basicConfigUser.Srate.ToString()), 3, 3000))
                    {
                        validConfigFlag = false;
                        return;
                    }
                }

                // The clock is sent as whole seconds since Packet.start in UTC. The int cast
                // truncates, so 90.7 s is sent as "90".
                if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.CLOCK, ((int)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds).ToString()), 3, 3000))
                {
                    validConfigFlag = false;
                    return;
                }

                // The flag tells doReadConfig not to copy the read values into basicConfigUser.
                // This keeps the written values available for comparison against the readback.
                dock.verifyingConfig = true;
                dock.doReadConfig();
            }

            /// <summary>
            /// Queries the tag for each supported data field and stores the answers
            /// </summary>
            /// <param name="dock"></param>
            /// <param name="worker"></param>
            /// <param name="e"></param>
            public virtual void doReadConfig(DockControl dock, BackgroundWorker worker, DoWorkEventArgs e)
            {
                // One slot per SupportedData entry, filled in the same order. setOptions depends
                // on that order.
                string[] values = new string[SupportedData.Length];
                string[] parms;
                int index = 0;
                List<DataField> failedFields = new List<DataField>();

                foreach (DataField field in SupportedData)
                {
                    bool received = false;
                    int attempts = 0;

                    // Up to 10 tries per field, each waiting 3000 ms for an RT reply. Any RT reply
                    // ends the retries, even one with no comma, which then counts as a failed
                    // field.
                    while (attempts++ < 10)
                    {
                        // Cancellation is checked before every request. A cancelled read returns
                        // before setOptions, so basicConfig is left untouched.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            worker.CancelAsync();
                            return;
                        }

                        dock.CmdOut(dock.protocol.cmd_Get(ID.ToString(), field));

                        if (dock.WaitCmd(Command.RT, 3000))
                        {
                            parms = dock.LastCmdReceived.Data.Split(new char[] { ',' });
                            if (parms.Length > 1)
                            {
                                // The value is the second comma-separated token of the reply.
                                // Further tokens are ignored.
                                values[index] = parms[1];
                                received = true;
                            }
                            break;
                        }
                    }

                    if (!received)
                    {
                        // A failed field becomes an empty string, so setOptions still receives one
                        // entry per field. That field then fails to parse there.
                        values[index] = "";
                        validConfigFlag = false;
                        failedFields.Add(field);
                    }
                    index++;
                }

                // Records when the tag last answered a full read, even if some fields failed.
                LastDetected = DateTime.Now;
                setOptions(values);

                if (!dock.verifyingConfig)
                {
                    // A copy, so the user's edits stay apart from what the tag holds and the read
                    // after a write has something to be compared with.
                    basicConfigUser = basicConfig.Copy();
                }

                // The dock is set idle before the warning, because MessageBox.Show blocks until
                // the user closes it.
                dock.opState = DockControl.OperationState.Idle;

                if (failedFields.Count > 0)
                {
                    string msg = "Tag failed to respond to the following commands: \r\n";
                    for (int i = 0; i < failedFields.Count; i++)
                    {
                        msg += failedFields[i].ToString() + "\r\n";
                    }
                    msg += "\r\nPlease update your tag to the latest firmware so that it supports all commands.";
                    MessageBox.Show(msg, "Tag configuration warning");
                }
            }

            /// <summary>
            /// Parses the values read from the tag into the basic configuration
            /// </summary>
            /// <param name="data"></param>
            public virtual void setOptions(string[] data)
            {
                bool valid = true;
                // PC time is taken in seconds since Packet.start, matching the tag clock's units.
                // Example: Clock 1000 and pcClock 995.2 give an offset of 4.8, meaning the tag is
                // ahead.
                double pcClock = DateTime.Now.ToUniversalTime().Subtract(Packet.start).TotalSeconds;

                // Indexes 5 to 9 follow the constructor's SupportedData order: LOGSIZE, LOGTOTAL,
                // DPSIZE, SPSIZE, CLOCK. The array needs at least 10 entries or this throws.
                // LOGSIZE is stored as ExpectedPacketCount.
                valid &= int.TryParse(data[5], out basicConfig.ExpectedPacketCount);
                valid &= int.TryParse(data[6], out basicConfig.LogTotal);
                valid &= int.TryParse(data[7], out basicConfig.DailyPacketSize);
                valid &= int.TryParse(data[8], out basicConfig.SensorPacketSize);
                // A failed TryParse sets its field to 0 and clears valid. The offset below is
                // still computed from whatever Clock holds.
                valid &= long.TryParse(data[9], out basicConfig.Clock);

                basicConfig.ClockOffset = basicConfig.Clock - pcClock;

                // UID, Srate, REV and FIRMWARE are not parsed here, so basicConfig keeps its
                // previous values for those.
                validConfigFlag = valid;

                // Listeners are told only when all five fields parsed.
                if (validConfigFlag)
                {
                    OnBasicDataChanged(new EventArgs());
                    OnBasicSettingsChanged(new EventArgs());
                }
            }

            /// <summary>
            /// Checks that the values read from the tag match the values set by the user
            /// </summary>
            /// <param name="dock"></param>
            /// <returns></returns>
            public virtual bool verifyConfig(DockControl dock)
            {
                // Uses the overloaded operator, which compares only UID and Srate.
                return basicConfig == basicConfigUser;
            }

            /// <summary>
            /// A metadata structure holding values set by user.
            /// These should be written to the tag.
            /// </summary>
            public BasicConfig basicConfig = new BasicConfig();

            /// <summary>
            /// A metadata structure holding values the user would like to be true for this tag.
            /// After writing the memebers of this, upon re-querying the tags values it shoud match this
            /// </summary>
            public BasicConfig basicConfigUser = new BasicConfig();
         
            /// <summary>
            /// A selection of basic configuration data that shoulb be present in each tag firmware model
            /// </summary>
            public class BasicConfig
            {
                /// <summary>
                /// The full tag memory, UID is not used on most tags.
                /// </summary>
                public int UID;

                /// <summary>
                /// Sampling rate in seconds
                /// </summary>
                public int Srate;

                /// <summary>
                /// S/N of the tag chip.
                /// Not supported by all tags
                /// SOLLATRA tags this can only be set once at the factory
                /// </summary>
                public string IDFactorySet;
                
                /// <summary>
                /// Hardware revision
                /// </summary>
                public double HWRev;
                
                /// <summary>
                /// Software revision
                /// </summary>
                public int SWRev;
                
                /// <summary>
                /// size of a single daily log
                /// </summary>
                public int DailyPacketSize;

                /// <summary>
                /// size of a single sampling log
                /// </summary>
                public int SensorPacketSize;
                
                /// <summary>
                /// How many packets the tag expects to log before being filled up
                /// </summary>
                public int ExpectedPacketCount;

                /// <summary>
                /// THe number of logs currently in memory
                /// </summary>
                public int LogTotal;

                /// <summary>
                /// Tag clock, UTC
                /// </summary>
                public long Clock;

                /// <summary>
                /// Tag clock offset from PC clock, (clock - pcclock). Positive means that the tag is ahead.
                /// </summary>
                public double ClockOffset;

                public BasicConfig()
                {
                    // -1 marks the revisions as not yet read from a tag.
                    HWRev = SWRev = -1;
                    UID = Srate = 0;
                    IDFactorySet = "";
                }

                public BasicConfig Copy()
                {
                    return (BasicConfig)MemberwiseClone();
                }

                /// <summary>
                /// Compares a list of basic parameters for differences
                /// </summary>
                /// <param name="a"></param>
                /// <param name="b"></param>
                /// <returns></returns>
                public static bool operator ==(BasicConfig a, BasicConfig b)
                {
                    // Reference check first, so two nulls compare equal. The casts to object keep
                    // the null tests from calling this operator again.
                    if (object.ReferenceEquals(a, b)) return true;
                    if (((object)a == null) || ((object)b == null)) return false;

                    // Only UID and Srate decide equality. Sizes, clock and revisions are ignored.
                    return ((a.UID == b.UID) && (a.Srate == b.Srate));
                }

                /// <summary>
                /// Compares a list of basic parameters for differences
                /// </summary>
                /// <param name="a"></param>
                /// <param name="b"></param>
                /// <returns></returns>
                public static bool operator !=(BasicConfig a, BasicConfig b)
                {
                    return !(a == b);
                }
            }
              
            #endregion  
        
            #region "I/O Functions"
            
            /// <summary>
            /// Writes config information to a file
            /// </summary>
            public virtual bool saveConfig()
            {
                int secs = 0;
                int mins = 0;
                int hours = 0;

                int srasec = basicConfig.Srate;

                // Splits the sampling rate into h:m:s, e.g. 3725 gives 1:2:5. Zero or negative
                // rates print 0:0:0.
                if (srasec > 0)
                {
                    mins = (basicConfig.Srate % 3600) / 60;
                    hours = basicConfig.Srate / 3600;
                    srasec = srasec - (3600 * hours);
                    srasec = srasec - (60 * mins);

                    if (srasec > 0)
                        secs = srasec;
                }

                StreamWriter infop;
                try
                {
                    // The log folder sits beside the executing assembly. Failures to create it or
                    // open the file are caught below and reported.
                    String dirpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs\\TagConfigs\\";
                    
                    if (!Directory.Exists(dirpath))
                    {
                        Directory.CreateDirectory(dirpath);
                    }

                    // Opened in append mode, so each save adds a block. Files are keyed by ID and
                    // UID, so a new UID starts a new file.
                    infop = new StreamWriter(dirpath + this.ID + "_" + this.basicConfig.UID + ".txt", true); 
                }
                catch
                {
                    MessageBox.Show("Failed to save config log");
                    return false;
                }

                String txt = "";

                txt += "Tidewater Instruments SeaTag Configuration Log File\r\n" +
                       "\r\n";
                txt += "Log from SeaLib version: " + this.GetType().Assembly.GetName().Version.ToString() + "\r\n";
                // A fixed en-US culture keeps the date text independent of the PC's regional
                // settings.
                txt += "Tag configured on(UTC): " + DateTime.UtcNow.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "\r\n";
                txt += "Tag Serial number: " + ID.ToString() + "\r\n";
                txt += "Tag User Identification number: " + this.basicConfig.UID.ToString() + "\r\n";
                txt += "Tag Model: " + this.Model + "\r\n";
                // The tag clock is shown as Packet.start plus the tag's seconds count.
                txt += "Tag clock (UTC): " + Packet.start.AddSeconds(this.basicConfig.Clock) + "\r\n";
                txt += "Tag clock offset from PC clock (in seconds): " + (Int32)this.basicConfig.ClockOffset + "\r\n";
                txt += "Tag HW version: " + this.basicConfig.HWRev + "\r\n";
                txt += "Tag SW version: "; 
                // SWRev prints as quotient and remainder by ERASE_TIME_SECONDS, which is 100. The
                // remainder is padded to two digits, so 205 prints as "2.05" and 210 as "2.10".
                txt += (basicConfig.SWRev / ERASE_TIME_SECONDS) + ".";
                // Only the padding "0" is conditional. The remainder and line break are always
                // appended.
                if ((basicConfig.SWRev % ERASE_TIME_SECONDS) < 10) txt += "0"; txt += (basicConfig.SWRev % ERASE_TIME_SECONDS) +"\r\n";
                txt += "Sampling rate(hh:mm:ss): " + hours + ":" + mins + ":" + secs +"\r\n";
                txt += "------------------------------------------------------------------------------\r\n\r\n";  
               
                infop.Write(txt);
                infop.Close();
                
                return true;
            }

            /// <summary>
            /// Returns a string containing the data metadata when logging
            /// </summary>
            /// <returns></returns>
            public virtual string header()
            {
                string txt = "";

                txt += " Tidewater Instruments SeaTag Log File\r\n\r\n";
                txt += " Log from SeaLib version: " + this.GetType().Assembly.GetName().Version.ToString() + "\r\n";
                txt += " Log downloaded on(UTC): " + DateTime.Now.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "\r\n" +
                        "\r\n";
                txt += " Tag Serial number: " + ID.ToString() + "\r\n";
                txt += " Tag User Identification number: " + this.basicConfig.UID.ToString() + "\r\n";
                txt += " Tag Model: " + this.Model + "\r\n";
                txt += " Tag clock offset (in seconds): " + (Int32)this.basicConfig.ClockOffset + "\r\n";
                txt += " Tag HW version: " + this.basicConfig.HWRev + "\r\n";
                txt += " Tag SW version: ";
                txt += (basicConfig.SWRev / ERASE_TIME_SECONDS) + ".";
                
                if ((basicConfig.SWRev % ERASE_TIME_SECONDS) < 10) txt += "0"; txt += (basicConfig.SWRev % ERASE_TIME_SECONDS) + "\r\n";
                txt += "\r\n";
                txt += " ------Download Options-------\r\n";
                txt += "Partial download supported by tag: " + _PartialDLOptions.Supported + "\r\n";
                txt += "Patial download enabled: " + _PartialDLOptions.Enabled + "\r\n";
                txt += "Starting packet: " + _PartialDLOptions.Start + "\r\n";
                txt += "Number of packets: " + _PartialDLOptions.Count + "\r\n";
                txt += "Sampling interval: " + _PartialDLOptions.sampleInterval + "\r\n";
                txt += "\r\n";
                
                txt += " ------Supported Packet definitions-------\r\n";
                // Each supported packet's format line is written so the rows below can be read
                // against it.
                if (this.SupportedPackets.Length > 0)
                {
                    for (int i = 0; i < this.SupportedPackets.Length; i++)
                    {
                        txt += this.SupportedPackets[i].format + "\r\n";
                    }
                }

                txt += "\r\n";
                // Everything written after this line is packet rows, one per line.
                txt += " ------Beginning of log (Import the following as a semi-comma delimited file into Excel or similar)-------\r\n";

                return txt;
            }

            /// <summary>
            /// Gets the user to provide a location and name for the log file to dump, then processes it.
            /// </summary>
            /// <param name="dock"></param>
            public virtual bool doDownload(DockControl dock)
            {
                //save file                        

                System.Windows.Forms.SaveFileDialog infoDialog = new System.Windows.Forms.SaveFileDialog();

                infoDialog.InitialDirectory = Log.DefaultLogFolder;
                infoDialog.FileName = this.Model + "_" + this.ID + "_" + this.basicConfig.UID.ToString() + "_" + "LOG";

                infoDialog.Filter = "csv log files (*.csv)|*.csv";
                infoDialog.FilterIndex = 1;
                infoDialog.RestoreDirectory = true;

                // Any earlier log stream is disposed before asking for a new file, so it is never
                // left open alongside the new one.
                if (log.logWriter != null) log.logWriter.Dispose();

                System.Windows.Forms.DialogResult diaresult = infoDialog.ShowDialog();

                if (diaresult == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // OpenFile is tried twice. If both fail, logWriter is null and the retry
                        // prompt below is shown.
                        log.logWriter = infoDialog.OpenFile();
                    }
                    catch
                    {
                        if (log.logWriter != null) log.logWriter.Close();
                        try
                        {
                            log.logWriter = infoDialog.OpenFile();
                        }
                        catch
                        {
                            log.logWriter = null;
                        }
                    }
                    if (log.logWriter != null)
                    {
                        // Returns true only with an open stream in log.logWriter, which the
                        // download workers write to directly.
                        return true;
                    }
                    else
                    {
                        dock.opState = DockControl.OperationState.Idle;

                        MessageBoxResult res = System.Windows.MessageBox.Show("The file you selected couldn't be opened. Retry?", "Failed to open a file.", MessageBoxButton.YesNo);

                        if (res == MessageBoxResult.Yes)
                        {
                            // Both answers return false. Only opState differs: Download lets the
                            // caller prompt again, Idle ends the operation.
                            dock.opState = DockControl.OperationState.Download;
                            return false;
                        }
                        else return false;
                    }
                }
                else if (diaresult == System.Windows.Forms.DialogResult.Cancel)
                {
                    // Cancel returns the dock to idle. Other dialog results leave opState as it
                    // was.
                    dock.opState = DockControl.OperationState.Idle;
                    return false;
                }
                else
                {
                    //All other responses, just retry
                    return false;
                }
            }

#region "Download methods"

            /// <summary>
            /// Reads log data from the tag, uploads to the P/C, processes then into a logfile
            /// Eventually this may be where we provide multiple input types to the user for user defined logfile formats
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public virtual void doDownloadW(Object sender, DoWorkEventArgs e)
            {
                List<Packet> tmplist = new List<Packet>();
                List<Packet> postproc = new List<Packet>();

                BackgroundWorker worker = sender as BackgroundWorker;
                DockControl dock = IOConnections.dockController;
                String[] parms = { "", "", "" };
                char[] hexstr = new char[64];
                byte[] packet = new byte[32];

                dock.opState = DockControl.OperationState.DownloadInProcess;
                dock.progress = 0;

                // ExpectedPacketCount comes from LOGSIZE. Zero means nothing to read, and it also
                // guards the progress division below.
                if (this.basicConfig.ExpectedPacketCount == 0)
                {
                    dock.opState = DockControl.OperationState.Idle;
                    MessageBox.Show("Download failed, tag has no logs.");
                    return;
                }

                String txt = this.header();
                
                // Each char is cast to a single byte, so only characters up to 0xFF come out as
                // written.
                for (int i = 0; i < txt.Length; i++)
                {
                    log.logWriter.WriteByte((byte)txt[i]);
                }          

                //We can live with some errors. Try up to 10 times to find a state RT. If its not an RT its an ACK or NO, so not a problem.
                dock.CmdOut_handshake(this, dock.protocol.cmd_AD("B", DataField.LR), 10, 3000);

                // Counts packets received, not retries. The loop stops after ExpectedPacketCount
                // RT replies.
                int retryCount = 0;

                int timeoutcount = 0;

                bool timeout = true;

                // Turbo is entered before packets are requested. The PC port follows only if the
                // tag enabled turbo.
                Turbo = dock.doTurboMode(true);
                
                if (Turbo.Enabled == true) IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), Turbo.BaudRate);
                
                // One LN request is outstanding at a time. Each received RT is followed by the
                // next LN below.
                dock.CmdOut(dock.protocol.cmd_AD("B", DataField.LN));

                while (retryCount < this.basicConfig.ExpectedPacketCount)
                {
                    timeout = dock.WaitCmd(Command.RT, 3000);

                    // A set CommErrorFlag is treated as a timeout even if an RT arrived.
                    timeout &= !CommErrorFlag;

                    if (timeout == true)
                    {
                        retryCount++;

                        try
                        {
                            //Wipe the count
                            timeoutcount = 0;

                            parms = dock.LastCmdReceived.Data.Split(new char[] { ',' });

                            hexstr = parms[1].ToCharArray();

                            packet = Packet.hexStrToBytes(hexstr);

                            Packet pkt = null;

                            // The first byte is the packet type code that selects the decoder.
                            switch (packet[0])
                            {
                                case 14:
                                    pkt = new Geo2Daily(packet);
                                    break;

                                case 15:
                                    pkt = new Geo2Sns(packet);
                                    break;

                                case 13:
                                    pkt = new Geo2Eng(packet);
                                    break;
                                    
                                case 22:
                                    pkt = new PosMag(packet);
                                    break;

                                case 1:
                                    pkt = new GeoDaily(packet);
                                    break;

                                case 2:
                                    // Types 2 and 3 are halves held back in tmplist to be joined
                                    // after the loop. Other known types are written to the file at
                                    // once.
                                    tmplist.Add(new GeoSNSA(packet));
                                    break;

                                case 3:
                                    tmplist.Add(new GeoSNSB(packet));
                                    break;
                                    

                                case 4:
                                    pkt = new ModDaily(packet);
                                    break;

                                case 5:
                                    pkt = new ModSNS(packet);
                                    break;

                                case 6:
                                    pkt = new ModSN2(packet);
                                    break;

                                case 7:
                                    pkt = new Hst_Depth(packet);
                                    break;

                                case 11:
                                    pkt = new ModEng(packet);
                                    break;

                                case 12:
                                    pkt = new ModEng(packet);
                                    break;

                                case 17:
                                    pkt = new Accel3AxisTS(packet);
                                    break;

                                case 18:
                                    pkt = new AccelGforceTS(packet);
                                    break;

                                case 19:
                                    pkt = new AccelMeanStdTS(packet);
                                    break;

                                case 20:
                                    pkt = new ModEn3(packet);
                                    break;

                                // Unknown all-zero packets are dropped. Any other unknown packet
                                // is kept as Undefined.
                                default: //If we get here its an undefined packet. For now just bag them all
                                    bool defemp = true;
                                    for (int j = 0; j < packet.Length; j++)
                                    {
                                        if (packet[j] != 0)
                                        {
                                            defemp = false;
                                            break;
                                        }
                                    }
                                    if (defemp == false) tmplist.Add(new Undefined(packet));
                                    break;
                            }

                            if (pkt != null) //For whatever reason if we have a packet to write, write it directly instead of saving in a tmplist                                        
                            {
                                //Then write it out to the log file
                                txt = pkt.ToString() + "\r\n";

                                for (int i = 0; i < txt.Length; i++)
                                {
                                    log.logWriter.WriteByte((byte)txt[i]);
                                }
                                pkt = null;
                            }


                        }
                        catch
                        {
                            // Reached on a missing token, bad hex or decoder failure. The byte
                            // buffer is checked for all zeros the same way as unknown packets.
                            bool defemp = true;
                            for (int j = 0; j < packet.Length; j++)
                            {
                                if (packet[j] != 0)
                                {
                                    defemp = false;
                                    break;
                                }
                            }
                            if (defemp == false) tmplist.Add(new Undefined(packet));
                        }

                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            // The baud rate is restored only when the port is not already at the
                            // dock's configured rate.
                            if (dock.port.speed != DockConfig.data.DockBaudRate)
                            {
                                dock.doTurboMode(false);
                                IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), DockConfig.data.DockBaudRate);
                            }
                            return;
                        }
                        else
                        {
                            // Progress is received over expected, e.g. 50 of 200 reports 25.
                            worker.ReportProgress((int)(((double)(retryCount) / (double)this.basicConfig.ExpectedPacketCount) * 100));
                            dock.CmdOut(dock.protocol.cmd_AD("B", DataField.LN));
                        }

                    }
                    else
                    {
                        // More than 10 consecutive timeouts abort the download. Any good reply
                        // resets the count to 0.
                        if (timeoutcount > 10) //Comm failure, abort
                        {
                            log.logWriter.Close();
                            if (dock.port.speed != DockConfig.data.DockBaudRate)
                            {
                                // The one-second pause comes before leaving turbo mode.
                                System.Threading.Thread.Sleep(1000);
                                dock.doTurboMode(false);
                                IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), DockConfig.data.DockBaudRate);
                            }
                            return;
                        }
                        else
                        {
                            timeoutcount++;

                            // LP is sent only for the first four timeouts. After that the loop
                            // just waits again.
                            if (timeoutcount < 5) dock.CmdOut(dock.protocol.cmd_AD("B", DataField.LP));
                        }
                    }
                }

                // Each type 2 is joined with an immediately following type 3 into one GeoSNS. A
                // type 2 without one, including the last entry where i + 1 throws, is dropped.
                for (int i = 0; i < tmplist.Count; i++)
                {
                    if (tmplist[i].type == 2)
                    {
                        try
                        {
                            if (tmplist[i + 1].type == 3)
                            {
                                postproc.Add(new GeoSNS((GeoSNSA)tmplist[i], (GeoSNSB)tmplist[i + 1]));
                                // Skips the type 3 just consumed.
                                i++;
                            }
                        }
                        catch { }
                    }
                    else postproc.Add(tmplist[i]);
                }

                //Now just dump into a packets list, log.processLog() will do the rest of the work now
                log.logPacketsList = postproc;

                if (dock.port.speed != DockConfig.data.DockBaudRate)
                {
                    dock.doTurboMode(false);
                    IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), DockConfig.data.DockBaudRate);
                }
            }

            /// <summary>
            /// Read only some of log from the tag, uploads the P/C, processes then into a logfile
            /// Eventually this may be where we provide multiple input types to the user for user defined logfile formats
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public virtual void doDownloadPartialW(Object sender, DoWorkEventArgs e)
            {
                List<Packet> tmplist = new List<Packet>();
                List<Packet> postproc = new List<Packet>();

                BackgroundWorker worker = sender as BackgroundWorker;
                DockControl dock = IOConnections.dockController;
                String[] parms = { "", "", "" };
                char[] hexstr = new char[64];
                byte[] packet = new byte[32];

                // retryCount tracks the tag's log position. pktcnt counts packets received toward
                // Count.
                UInt32 retryCount = 0;
                UInt32 pktcnt = 0;

                dock.opState = DockControl.OperationState.DownloadInProcess;

                dock.progress = 0;

                String txt = this.header();

                for (int i = 0; i < txt.Length; i++)
                {
                    log.logWriter.WriteByte((byte)txt[i]);
                }

                dock.CmdOut_handshake(this, dock.protocol.cmd_AD("B", DataField.LR), 10, 3000);

                bool timeout = true;

                //We have to turbo first, there is a bug in the tag firmware that was fixed on 8/25/2010 regarding sampling rate changing when doTurbo is called
                Turbo = dock.doTurboMode(true);
                if (Turbo.Enabled == true) IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), Turbo.BaudRate);

                // LS sets the starting position. Only if OK arrives within 3000 ms does retryCount
                // start from Start; otherwise it stays 0.
                dock.CmdOut(dock.protocol.cmd_LS("B", dock.tag._PartialDLOptions.Start));
                timeout = dock.WaitCmd(Command.OK, 3000);

                if (timeout == true)
                {
                    retryCount = (uint)dock.tag._PartialDLOptions.Start;
                }
            
                dock.CmdOut(dock.protocol.cmd_AD("B", DataField.LN));		

                int noAckCount = 0;

                int timeoutcount = 0;

                // Stops after Count packets are received. Timeouts do not advance pktcnt.
                while (pktcnt < _PartialDLOptions.Count)
                {
                    timeout = dock.WaitCmd(Command.RT, 3000);

                    timeout &= !CommErrorFlag;

                    if (timeout == true)
                    {
                        retryCount++;
                        
                        try
                        {
                            //Wipe the count
                            timeoutcount = 0;

                            parms = dock.LastCmdReceived.Data.Split(new char[] { ',' });

                            hexstr = parms[1].ToCharArray();

                            packet = Packet.hexStrToBytes(hexstr);

                            Packet pkt = null;

                            switch (packet[0])
                            {
                                case 1:
                                    pkt = new GeoDaily(packet);
                                    break;

                                case 2:
                                    tmplist.Add(new GeoSNSA(packet));
                                    break;

                                case 3:
                                    tmplist.Add(new GeoSNSB(packet));
                                    break;

                                case 4:
                                    pkt = new ModDaily(packet);
                                    break;

                                case 5:
                                    pkt = new ModSNS(packet);
                                    break;

                                case 6:
                                    pkt = new ModSN2(packet);
                                    break;

                                case 7:
                                    pkt = new Hst_Depth(packet);
                                    break;

                                case 11:
                                    pkt = new ModEng(packet);
                                    break;

                                case 12:
                                    pkt = new ModEng(packet);
                                    break;

                                case 17:
                                    pkt = new Accel3AxisTS(packet);
                                    break;

                                case 18:
                                    pkt = new AccelGforceTS(packet);
                                    break;

                                case 19:
                                    pkt = new AccelMeanStdTS(packet);
                                    break;

                                case 20:
                                    pkt = new ModEn3(packet);
                                    break;

                                case 14:
                                    pkt = new Geo2Daily(packet);
                                    break;

                                case 13:
                                    pkt = new Geo2Eng(packet);
                                    break;

                                case 15:
                                    pkt = new Geo2Sns(packet);
                                    break;

                                default: //If we get here its an undefined packet. For now just bag them all
                                    bool defemp = true;
                                    for (int j = 0; j < packet.Length; j++)
                                    {
                                        if (packet[j] != 0)
                                        {
                                            defemp = false;
                                            break;
                                        }
                                    }
                                    if (defemp == false) tmplist.Add(new Undefined(packet));
                                    break;
                            }

                            if (pkt != null) //For whatever reason if we have a packet to write, write it directly instead of saving in a tmplist                                        
                            {
                                //Then write it out to the log file
                                txt = pkt.ToString() + "\r\n";

                                for (int i = 0; i < txt.Length; i++)
                                {
                                    log.logWriter.WriteByte((byte)txt[i]);
                                }
                                pkt = null;
                            }

                        }
                        catch
                        {
                        }

                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            if (dock.port.speed != DockConfig.data.DockBaudRate)
                            {
                                dock.doTurboMode(false);
                                IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), DockConfig.data.DockBaudRate);
                            }
                            return;
                        }
                        else
                        {
                            // Progress is taken before pktcnt is incremented, so the last packet
                            // reports just under 100.
                            worker.ReportProgress((int)(((double)(pktcnt) / (double)_PartialDLOptions.Count) * 100));

                            pktcnt++;

                            // With sampleInterval above 1, LS moves the read position to
                            // retryCount + sampleInterval before the next LN. The OK reply is
                            // awaited but not checked.
                            if (_PartialDLOptions.sampleInterval > 1 && timeoutcount == 0)
                            {
                                dock.CmdOut(dock.protocol.cmd_LS("B", retryCount + _PartialDLOptions.sampleInterval));
                                timeout = dock.WaitCmd(Command.OK, 3000);
                                
                                retryCount = retryCount + _PartialDLOptions.sampleInterval;

                                // Short pause after repositioning, before the next request.
                                System.Threading.Thread.Sleep(20);
                            }

                            dock.CmdOut(dock.protocol.cmd_AD("B", DataField.LN));
                        }
                    }
                    else
                    {
                        if (timeoutcount > 10) //Just abort if we cant communicate
                        {
                            log.logWriter.Close();
                            if (dock.port.speed != DockConfig.data.DockBaudRate)
                            {
                                dock.doTurboMode(false);
                                IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), DockConfig.data.DockBaudRate);
                            }
                            MessageBox.Show(String.Format("Max Retry Count Failed: {0} No Acks, {1} Other", noAckCount, 10 - noAckCount));
                            return;
                        }
                        else
                        {

                            // NO replies among the timeouts are counted for the abort message.
                            if (dock.LastCmdReceived.Cmd == "NO")
                            {
                                noAckCount++;
                            }

                            timeoutcount++;
 
                            if (timeoutcount < 5) dock.CmdOut(dock.protocol.cmd_AD("B", DataField.LP));
                        }
                    }
                }

                // Each type 2 is joined with an immediately following type 3 into one GeoSNS. A
                // type 2 without one, including the last entry where i + 1 throws, is dropped.
                for (int i = 0; i < tmplist.Count; i++)
                {
                    if (tmplist[i].type == 2)
                    {
                        try
                        {
                            if (tmplist[i + 1].type == 3)
                            {
                                postproc.Add(new GeoSNS((GeoSNSA)tmplist[i], (GeoSNSB)tmplist[i + 1]));
                                // Skips the type 3 just consumed.
                                i++;
                            }
                        }
                        catch { }
                    }
                    else postproc.Add(tmplist[i]);
                }

                //Now just dump into a packets list, log.processLog() will do the rest of the work now
                log.logPacketsList = postproc;

                if (dock.port.speed != DockConfig.data.DockBaudRate)
                {
                    // The loop body runs once: a one-second pause, then turbo off.
                    for (int i=0;i<1;i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        dock.doTurboMode(false);
                    }
                    IOConnections.UpdatePort(dock.port, dock.port.id.ToString(), DockConfig.data.DockBaudRate);
                }
            }
#endregion
        #endregion
       #endregion
        //*************************************************************************************//

        #region "Heartbeat functions"

        private Tag.HeartBeat _Heart;

        public Tag.HeartBeat Heart
        {
            get
            {
                return _Heart;
            }
            set
            {
                _Heart = value;
                // The event fires on every assignment, even if the value is unchanged.
                OnHeartBeatChanged(EventArgs.Empty);
            }
        }

        public struct HeartBeat
        {
            public enum LightState { ON, OFF, INVALID };

            public DateTime LastHeartBeat;

            public LightState Light;

            public double CapacitorVoltage;
        }

        #endregion

        #region "Erase method"
        /// <summary>
        /// Erase a tag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void doEraseW(Object sender, DoWorkEventArgs e)
        {
            DockControl dock = IOConnections.dockController;
            int result = -1;

            // The erase command is sent once with a 3000 ms handshake wait.
            dock.CmdOut_handshake(dock.tag, dock.protocol.cmd_AD(dock.tag.ID.ToString(), DataField.E), 1, 3000);
            DateTime sent = DateTime.Now;

            // Waits up to ERASE_TIME_SECONDS (100 s) for OK or NO. Each pass waits up to 500 ms
            // for each, so one pass can take about 1 s.
            while ((DateTime.Now - sent).TotalSeconds < ERASE_TIME_SECONDS)
            {
                if (dock.WaitCmd(Command.OK, 500) == true || dock.WaitCmd(Command.NO, 500) == true) break;
            }
            //erase has (supposedly) completed, wait for tag response:
            try
            {
                // The port is flushed first so stale replies are not read as the log size answer.
                // Flush errors are ignored.
                dock.port.Flush(true, true);
                dock.CmdOut(dock.protocol.cmd_Get(dock.tag.ID.ToString(), DataField.LOGSIZE));
            }
            catch
            {
            }
            if (dock.WaitCmd(Command.RT, 3000))
            {

                char[] comma = { ',' };
                string[] parms = dock.LastCmdReceived.Data.Split(comma);
                try
                {
                    // Success is only a log size of exactly 0. No reply or an unparsable value
                    // keeps -1 and reports failure.
                    result = Int32.Parse(parms[1]);
                }
                catch //failure actually means log total != 0
                {
                }
            }
            //back to idle
            dock.opState = DockControl.OperationState.ReadConfig;
            if (result == 0)
            {
                //Log the erase activity
                StreamWriter infop;
                try
                {
                    string dirpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs\\TagConfigs\\";

                    if (!Directory.Exists(dirpath))
                    {
                        Directory.CreateDirectory(dirpath);
                    }

                    infop = new StreamWriter(dirpath + this.ID + "_" + this.basicConfig.UID + ".txt", true);

                }
                catch
                {
                    // If the history file cannot be opened, the erase is still reported
                    // successful. Only the log entry is skipped.
                    System.Windows.Forms.MessageBox.Show("Tag successfully erased.");
                    return;
                }

                // The entry is appended to the same ID_UID file used by saveConfig.
                infop.WriteLine("Tidewater Instruments SeaTag Configuration Log File(Erase event)");

                infop.WriteLine("Tag erased on(UTC): " + DateTime.UtcNow.ToString());

                infop.WriteLine("------------------------------------------------------------------------------\r\n");
                infop.Close();

                System.Windows.Forms.MessageBox.Show("Tag successfully erased.");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Failed to erase tag.");
            }
        }
        #endregion

        #region "Test release function"
        /// <summary>
        /// Command the tag to release from mooring. This is a destructive operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void doReleaseTestW(Object sender, DoWorkEventArgs e)
        {
        }
        #endregion

        #region "Data analysis"
        /// <summary>
        /// Takes the packets in the log packet list, and converts them to tag data
        /// </summary>
        /// <returns></returns>
        public virtual bool processLog()
        {
            // Decoding is delegated to the Log instance, which reads log.logPacketsList filled by
            // the download.
            return log.processLog(this);
        }


        #endregion


        //Events to use for notification when tag basic settings or options are changed
        #region "Notifications"
        /// <summary>
        /// Event for notifications when tag basic options or settings change
        /// </summary>
        public event EventHandler TagChanged;

        /// <summary>
        /// Event for notifications when tag heatbeat values change
        /// </summary>
        public event EventHandler HeartBeatChanged;

        public event EventHandler BasicDataChanged;

        public event EventHandler BasicSettingsChanged;

        /// <summary>
        /// Fires off the TagChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTagChanged(EventArgs e)
        {
            if (TagChanged != null)
                TagChanged(this, e);
        }

        /// <summary>
        /// Fires off the HeartBeatChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnHeartBeatChanged(EventArgs e)
        {
            if (HeartBeatChanged != null)
                HeartBeatChanged(this, e);
        }

        protected virtual void OnBasicDataChanged(EventArgs e)
        {
            if (BasicDataChanged != null)
                BasicDataChanged(this, e);
        }

        protected virtual void OnBasicSettingsChanged(EventArgs e)
        {
            if (BasicSettingsChanged != null)
                BasicSettingsChanged(this, e);
        }
        #endregion

        //Generic members that each tag needs to have
        #region "Core members"
        /// <summary>
        /// Sent in "ci" string so hardware knows how many models are possible
        /// Changes at the firmware level, when this tag class is updated this must be changed too
        /// </summary>
        public const int TagModelCount = 8;
        /// <summary>
        /// Standard/Default constructor for this tag type
        /// </summary>
        public Tag()
        {
            // NA until a model number is assigned through Model.
            _Model = TagModel.NA;
            // The leading default entry keeps CLOCK and the size fields at indexes 5 to 9, where
            // setOptions reads them. Reorder both together.
            SupportedData = new DataField[] {default(DataField),
                                       DataField.REV,
                                       DataField.FIRMWARE,
                                       DataField.UID,
                                       DataField.SRATE,
                                       DataField.LOGSIZE,
                                       DataField.LOGTOTAL,
                                       DataField.DPSIZE,
                                       DataField.SPSIZE,
                                       DataField.CLOCK
                                      };
            SupportedOptions = new DataField[] { DataField.UID,
                                           DataField.SRATE
                                          };
            SupportedPackets = new Packet[] { new Undefined(), 
                                            new GeoDaily(), 
                                            new ModDaily(), 
                                            new ModSNS(), 
                                            new ModSN2(), 
                                            new Hst_Accel(),
                                            new Hst_Depth()
                                          };

            // Partial download defaults to one packet from position 1 with step 1.
            _PartialDLOptions.Supported = false;
            _PartialDLOptions.Start = 1;
            _PartialDLOptions.Count = 1;
            _PartialDLOptions.sampleInterval = 1;

            this.configWriteTries = 0;

            basicConfig.LogTotal = 0;
            basicConfig.DailyPacketSize = 0;
            basicConfig.ExpectedPacketCount = 0;
            basicConfig.Clock = 0;
            basicConfig.ClockOffset = 0;
            // New instances start with Default_ID and zero counts, so a full download refuses to
            // run until a read sets ExpectedPacketCount.
            ID = Default_ID;

            // Turbo stays off with baud 0 until a derived tag or the dock enables it.
            Turbo.Supported = false;
            Turbo.Enabled = false;
            Turbo.DataFormat = TurboModeDataFormat.Text;
            Turbo.PacketsPerTx = 1;
            Turbo.BaudRate = 0;
        }

        /// <summary>
        /// Defines a turbo mode descriptor for the tag
        /// </summary>
        public enum TurboModeDataFormat { Text, Binary };

        public struct TurboMode
        {
            /// <summary>
            /// This tag instance supports turbo mode
            /// </summary>
            public bool Supported;

            /// <summary>
            /// Enabled the tag to switch into turbo mode
            /// </summary>
            public bool Enabled;

            /// <summary>
            /// The baudrate to use for turbo mode
            /// </summary>
            public int BaudRate;

            /// <summary>
            /// The number of packets to send per transmission from the tag
            /// </summary>
            public int PacketsPerTx;

            /// <summary>
            /// The format the tag will send data in during turbo mode
            /// </summary>
            public TurboModeDataFormat DataFormat;
        }
        /// <summary>
        /// Defines what options this instance of the tag supports when downloading partially a subset of a complelte tag log
        /// </summary>
        public struct PartialDownloadOptions
        {
            /// <summary>
            /// This tag instance supports partial downloads
            /// </summary>
            public bool Supported;

            /// <summary>
            /// Enables doing a partial download
            /// </summary>
            public bool Enabled;

            /// <summary>
            /// The packet to start retrieving data
            /// </summary>
            public UInt32 Start;

            /// <summary>
            /// The number of packets to retrieve
            /// </summary>
            public UInt32 Count;

            /// <summary>
            /// The packet step used when sampling the log during a partial download
            /// </summary>
            public UInt32 sampleInterval;
        }
        /// <summary>
        /// Enumerates available Model numbers
        /// </summary>
        public enum TagModel:int { NA = -1, UNKNOWN = 0, SGEO = 2, 
                                  /// <summary>
                                  /// Unnumbered members continue from the previous value: GEO 91,
                                  /// GEO_B 92, CAM 93, SMOD_B 102, SMOD_C 103, ST_MOD_CS 104,
                                  /// SGEO2B 112.
                                  /// </summary>
                                  SDOC = 90, GEO, GEO_B, CAM, 
                                  SMOD = 101, SMOD_B, SMOD_C, ST_MOD_CS,
                                  SGEO2=111,SGEO2B,SGEO2_TT=121,MOD_PERC1=132
                                 };
        /// <summary>
        /// Holds the tag's model number, setting this member also notifies listening objects
        /// <see cref="TagChanged"/>
        /// </summary>
        public String Model
        {
            get
            {
                return _Model.ToString();
            }
            set
            {
                try
                {
                    // Model is set from a numeric string. Non-numbers give NA. A number with no
                    // enum member is stored as is, and the getter then returns the digits.
                    _Model = (TagModel)Int32.Parse(value);
                }
                catch
                {
                    _Model = TagModel.NA;
                }

                // Listeners are notified even when parsing fell back to NA.
                OnTagChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A set of data fields this tag supports downloading, such as SRATE or DPSIZE.
        /// This is also used for a GUI to flow through to automatically build dialogs depending on the types of data.
        /// </summary>
        public DataField[] SupportedData;

        /// <summary>
        /// A set of data fields this tag supports setting off, such as SRATE or UID.
        /// </summary>
        public DataField[] SupportedOptions;

        /// <summary>
        /// A definition of the packet types this tag instance supports, used to decode the data when a log is processed
        /// </summary>
        public Packet[] SupportedPackets;

        /// <summary>
        /// Defines the turbomode options
        /// </summary>
        public TurboMode Turbo;
        
        /// <summary>
        /// Defines the partial download options
        /// </summary>
        public PartialDownloadOptions _PartialDLOptions;
        /// <summary>
        /// Defines the tag's model number
        /// </summary>
        public TagModel _Model;
        /// <summary>
        /// Default sampling rate in seconds
        /// </summary>
        public const int Default_Srate = 0;
        /// <summary>
        /// Default tag or "airchip" number assigned
        /// </summary>
        public const int Default_ID = 1;
        /// <summary>
        /// Default User configurable Id
        /// </summary>
        public const int Default_UID = 0;
        /// <summary>
        /// Flag indicates if the tag is communicating. Connection flag only.
        /// </summary>
        public bool CommErrorFlag;

        /// <summary>
        /// Flag indicated if the tag's configuration is valid
        /// </summary>
        public bool validConfigFlag = false;

        /// <summary>
        /// Number of attempts to write the configuration, used to prevent an infinate retry loop
        /// </summary>
        public int configWriteTries;

        /// <summary>
        /// Defines the timestamp of the last communication from a tag
        /// </summary>
        public DateTime LastDetected = DateTime.MinValue;

        /// <summary>
        /// Defines the current log file configured for this tag instance
        /// </summary>
        public Log log = new Log();

        /// <summary>
        /// The firmware revision this tag is currently running
        /// </summary>
        public const Double SeaTagGeoRev = 0x0;

        /// <summary>
        /// Defines the minimum battery voltage this tag supports.
        /// </summary>
        public const Double minConnectVoltage = 2.2;

        /// <summary>
        /// Defines the maximum voltage the tag can have.
        /// </summary>
        public const Double maxVoltage = 3.0;

        /// <summary>
        /// The maximum value allowed for the unique ID number
        /// </summary>
        public const ushort UID_MAX = 0xffff;

        /// <summary>
        /// The default value for UID when new from factory
        /// </summary>
        public const ushort UID_DEFAULT = 0x0;

        // In order to distinguish between Erase Command Error and Erase Time Expiration
        public const int ERASE_TIME_SECONDS = 100;

        #endregion

    }
}
