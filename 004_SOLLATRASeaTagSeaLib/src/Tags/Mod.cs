using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

using SOLLATRA.SeaTag.SeaLib.Tags.UI;
using SOLLATRA.SeaTag.SeaLib.Docks;
using DataField = SOLLATRA.SeaTag.SeaLib.Docks.Protocol.DataField;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Tag model with Argos transmit, histogram and mission settings
    /// </summary>
    public class Mod : Tag
    {

        /// <summary>
        /// Set for Archival transmitting. ON for originial PSATs, off for tracking
        /// </summary>
        public const byte TX_ARCHIVAL = (1 << 0);
        /// <summary>
        /// Set for transmitting Daily Summary
        /// </summary>
        public const byte TX_DAILY = (1 << 1);
        /// <summary>
        /// Set for transmitting Sensor
        /// </summary>
        public const byte TX_SENSOR = (1 << 2);
        /// <summary>
        /// Set for transmitting Histogram Depth
        /// </summary>
        public const byte TX_HIST_DEPTH = (1 << 3);
        /// <summary>
        /// Set for transmitting Histogram Activity
        /// </summary>
        public const byte TX_HIST_ACTIVITY = (1 << 4);
        /// <summary>
        /// Set for transmitting Tracker
        /// </summary>
        public const byte TX_TRACKER = (1 << 5);
        /// <summary>
        /// Set for transmitting Real-Time on Animal PosDepth Only
        /// </summary>
        public const byte TX_RT_POSDPT_ONLY = (1 << 6);
        /// <summary>
        /// set enables transmission of high-res accel stats
        /// </summary>
        public const byte TX_HRA_GSTAT = (1 << 7);

        /// <summary>
        /// Set for Controling surface detection with Vertical detection, either condition will terminate the transmission intervals
        /// </summary>
        public const byte SURF_DET_VERT = (1 << 0);
        /// <summary>
        /// Set for Controling surface detection with rf detection, either condition will terminate the transmission intervals
        /// </summary>
        public const byte SURF_DET_RF = (1 << 1);
        /// <summary>
        /// Set for Controling surface detection with depth limit, either condition will terminate the transmission intervals
        /// </summary>
        public const byte SURF_DET_DEPTH = (1 << 2);

        /// <summary>
        /// Argos transmit power written to the tag
        /// </summary>
        public const ushort ATXPWR = 255;
        /// <summary>
        /// Argos transmit start voltage (mV) written to the tag
        /// </summary>
        public const ushort ATXS = 3550;

        #region Knowledge about valid user input
        /// <summary>
        /// ARGOS Transmit mode true - archival mode, false - location and depth only
        /// </summary>
        public const bool ATR_DEFAULT = true;
        /// <summary>
        /// ARGOS Transmit position mode true - transmit only during surface transmision intervals
        /// </summary>
        public const bool POS_DEFAULT = true;
        /// <summary>
        /// ARGOS Transmit Histogram Activity Default mode
        /// </summary>
        public const bool TX_AHISTOGRAM_DEFAULT = false;
        /// <summary>
        /// ARGOS Transmit Histogram Depth Default mode
        /// </summary>
        public const bool TX_DHISTOGRAM_DEFAULT = false;
        /// <summary>
        /// ARGOS Transmit Raw Sensor Default mode
        /// </summary>
        public const bool TX_SENSOR_DEFAULT = false;
        /// <summary>
        /// ARGOS Transmit Summary Default mode
        /// </summary>
        public const bool TX_SUMMARY_DEFAULT = true;
        /// <summary>
        /// Histogram collection duration default
        /// </summary>
        public const short TX_HIST_DEPTH_DEFAULT = 1000;
        /// <summary>
        /// Histogram collection duration that gives user a warning
        /// </summary>
        public const short TX_HIST_DEPTH_MAX = 2000;
        /// <summary>
        /// Histogram collection duration that gives user a warning
        /// </summary>
        public const short TX_HIST_DEPTH_MIN = 10;
        /// <summary>
        /// Histogram collection duration that gives user a warning
        /// </summary>
        public const short TX_HIST_DEPTH_RMAX = 1000;
        /// <summary>
        /// Histogram collection duration that gives user a warning
        /// </summary>
        public const short TX_HIST_DEPTH_RMIN = 100;
        /// <summary>
        /// Histogram collection duration that gives user a warning
        /// </summary>
        public const string TX_HIST_DEPTH_WARNING = ("Review your histogram max. depth. The bin size will be 1/19th of the maximum depth. For example, a 1000m max. depth " +
                                                   "results in a bin size of 52m. Set max. depth to capture depth range of primary interest. Excess depths will show up in the last bin.");
        /// <summary>
        /// Transmit Days to start out
        /// </summary>
        public const ushort TX_DAYS_DEFAULT = 365;
        /// <summary>
        /// Give user a warning if they pick too many days to transmit
        /// </summary>
        public const ushort TX_DAYS_MAX = 10000;
        /// <summary>
        /// Give user a warning if they pick too few days to transmit
        /// </summary>
        public const ushort TX_DAYS_MIN = 1;
        /// <summary>
        /// Give user a warning if they pick too few days to transmit
        /// </summary>
        public const ushort TX_DAYS_RMAX = 365;
        /// <summary>
        /// Give user a warning if they pick too few days to transmit
        /// </summary>
        public const ushort TX_DAYS_RMIN = 60;
        /// <summary>
        /// warning about too few or too many transmit days
        /// </summary>
        public const string TX_DAYS_WARNING = "Transmit Days warning: ARGOS transmit days out of typical range. Too few days may " +
                                                   "limit data recovery unecessarily. Too many days can cause high ultimate transmit charges.";
        /// <summary>
        /// Set Transmit Repeat to 45s by default
        /// </summary>
        public const ushort TX_REP_DEFAULT = 45;
        /// <summary>
        /// Give user a warning if they pick too long a transmit repeat
        /// </summary>
        public const ushort TX_REP_MAX = 120;
        /// <summary>
        /// Give user a warning if they pick too short a transmit repeat
        /// </summary>
        public const ushort TX_REP_MIN = 2;
        /// <summary>
        /// Give user a warning if they pick too long a transmit repeat
        /// </summary>
        public const ushort TX_REP_RMAX = 120;
        /// <summary>
        /// Give user a warning if they pick too short a transmit repeat
        /// </summary>
        public const ushort TX_REP_RMIN = 45;
        /// <summary>
        /// warning about transmit repeat
        /// </summary>
        public const string TX_REP_WARNING = "ARGOS transmit repeat period out of normal range. " +
                                                   "Please set as assigned by Service ARGOS to your program, typically 45 sec.";

        /// <summary>
        /// Transmit current for argos Default
        /// </summary>
        public const ushort TX_CURRENT_DEFAULT = 300;
        /// <summary>
        /// Give user a warning if they pick too high a current
        /// </summary>
        public const ushort TX_CURRENT_MAX = 1000;
        /// <summary>
        /// Give user a warning if they pick too low a current
        /// </summary>
        public const ushort TX_CURRENT_MIN = 200;
        /// <summary>
        /// Give user a warning if they pick too high a current
        /// </summary>
        public const ushort TX_CURRENT_RMAX = 400;
        /// <summary>
        /// Give user a warning if they pick too low a current
        /// </summary>
        public const ushort TX_CURRENT_RMIN = 300;
        /// <summary>
        /// warning about transmit current
        /// </summary>
        public const string TX_CURRENT_WARNING = "Transmit current out of typical range. Currents of more than 400mA can provide better protection against" +
                                                   " adverse circumstances, but tags should be individually tested. Currents of 200-250mA can maximize " +
                                                   "number of messages or position fixes, but elevate the risk of signal loss is signal degradation occurs.";
        /// <summary>
        /// surface detection on ascent to surface Default
        /// </summary>
        public const bool SSD_VERTICAL_DEFAULT = false;
        /// <summary>
        /// surface detection if at depths 2m or shallower
        /// </summary>
        public const bool SSD_DEPTH_DEFAULT = false;
        /// <summary>
        /// surface detection looking for seawater conductivity
        /// </summary>
        public const bool SSD_RF_DEFAULT = false;

        /// <summary>
        /// constant depth release, default amount of time at constant depth before releasing
        /// </summary>
        public const ushort CDR_DAYS_DEFAULT = 10;
        /// <summary>
        /// constant depth release, maximum amount of time at depth before releasing
        /// </summary>
        public const ushort CDR_DAYS_MAX = 1000;
        /// <summary>
        /// constant depth release, minimum amount of time at depth before releasing
        /// </summary>
        public const ushort CDR_DAYS_MIN = 1;
        /// <summary>
        /// constant depth release, recommended maximum amount of time at depth before releasing
        /// </summary>
        public const ushort CDR_DAYS_RMAX = 30;
        /// <summary>
        /// constant depth release, recommended minimm amount of time at depth before releasing
        /// </summary>
        public const ushort CDR_DAYS_RMIN = 3;
        /// <summary>
        /// Warning about constant depth release setting
        /// </summary>
        public const string CDR_DAYS_WARNING = "Constant depth release days out of typical range. Too few days may " +
                                                   "cause tag to pop-off from a live animal; too many days may cause a tag without battery to loose power and never pop.";

        /// <summary>
        /// This is a Safety Feature that uses Priority Transmit Loop Count to repeat ARGOS messages continously for initial time period that
        /// otherwise would be missed while waiting on ARGOS messages to be uploaded for the day on the satellites
        /// number of packets that are identical that are transmitted at the top of the day, including tag clock overlap tx and manual release tx.
        /// All these PT loops have the same lastPostitionCache as provided by the dock, and all priority data in the provided forceDataCache
        /// </summary>
        public const ushort PT_LOOPS_DEFAULT = 7;
        /// <summary>
        /// ARGOS PT misson has been exceedingly out of range, about 2X the recommended limt
        /// </summary>
        public const ushort PT_LOOPS_MAX = 100;
        public const ushort PT_LOOPS_MIN = 1;
        public const ushort PT_LOOPS_RMAX = 10;
        public const ushort PT_LOOPS_RMIN = 5;
        public const string PT_LOOPS_WARNING =  "Check your priority transmit loop count. Reception of ARGOS messages is probabalistic depending on " +
                                                "satellite in view.  Assuming satellite availability 20% of the time, 5 loops will cause about 67% of priority packets " +
                                                "to be delivered and ten loops 89%.  High loop counts may have a diminishing return, while low loop counts may not provide " +
                                                "sufficient data delivery.";

        /// <summary>
        /// This is a Safety Feature that uses Priority Transmit Days to ensure priority messages are sent the last few days of a mission in the event that satellite conditions, etc are not in favor of 
        /// sending ARGOS messages, so the important data (last day) can be received and not lost due to poor condition.
        /// Defines the number of days a tag will show preference to the Priority messages in ARGOS message queues DEFAULT
        /// </summary>
        public const ushort PT_DAYS_DEFAULT = 3;
        /// <summary>
        /// ARGOS PT Days mission has been exceedingly out of range, about 2X the recommended limt
        /// </summary>
        public const ushort PT_DAYS_MAX = 100;
        public const ushort PT_DAYS_MIN = 1;
        public const ushort PT_DAYS_RMIN = 3;
        public const ushort PT_DAYS_RMAX = 21;
        public const string PT_DAYS_WARNING = "Check your priority transmit days. Too few days may cause loss of priority data (daily summaries and histograms) if transmit " +
                                             "conditions on those days are poor. Too many days may prevent non-priority data (sensor readings) from being transmitted before the " +
                                             "tag becomes fouled or a battery depeleted. Generally use 3-5 days.";

        /// <summary>
        /// High-res acceleration control bit: enabled
        /// </summary>
        public const byte HRA_ON = (1 << 0);
        /// <summary>
        /// High-res acceleration control bit: storing
        /// </summary>
        public const byte HRA_STORE = (1 << 1);
        /// <summary>
        /// High-res acceleration default state
        /// </summary>
        public const bool HRA_ON_DEFAULT = false;

        /// <summary>
        /// Histogram start time default and limits
        /// </summary>
        public static TimeSpan HIST_START_DEFAULT = new TimeSpan(6, 0, 0);
        public static TimeSpan HIST_START_MIN = new TimeSpan(0, 0, 0);
        public static TimeSpan HIST_START_MAX = new TimeSpan(23, 59, 59);
        /// <summary>
        /// Histogram duration default and limits
        /// </summary>
        public static TimeSpan HIST_DURATION_DEFAULT = new TimeSpan(12, 0, 0);
        public static TimeSpan HIST_DURATION_MIN = new TimeSpan(0, 1, 0);
        public static TimeSpan HIST_DURATION_MAX = new TimeSpan(23, 59, 59);

        #endregion


        /// <summary>
        /// Handler for tag data updates
        /// </summary>
        private delegate void UpdateTagData(object sender, EventArgs e);
        private UpdateTagData UpdateHandler;
        /// <summary>
        /// Events fired when the tag's settings have been read
        /// </summary>
        public event EventHandler ArgosSettingsChanged;
        public event EventHandler HistogramSettingsChanged;
        public event EventHandler ModConfigChanged;
        /// <summary>
        /// Basic user configuration
        /// </summary>
        public ModConfig userConfig;
        /// <summary>
        /// Tag configuration (read from dock)
        /// </summary>
        public ModConfig tagConfig;
        /// <summary>
        /// Tag log
        /// </summary>
        public Log log;

        /// <summary>
        /// Mission type selected by the user
        /// </summary>
        public enum MissionTypes : int
        {
            Unknown = 0,
            RealTimeTracking = 1,
            PSATWithRT = 2,
            Shelf = 3,
        }

        /// <summary>
        /// Transmit mode settings as individual flags
        /// </summary>
        public struct DataTXMode
        {
            private bool _archival;
            private bool _tracker;
            public bool TxDaily;
            public bool TxSensor;
            public bool TxHistDepth;
            public bool TxHistActivity;
            public bool TXPosOnly;
            public bool TxHraGstat;

            public bool Archival
            {
                get { return _archival; }
                set { _archival = value; }
            }

            public bool Tracker
            {
                get { return _tracker; }
                set { _tracker = value; }
            }
        }

        /// <summary>
        /// Mission, Argos and histogram configuration of a tag
        /// </summary>
        public class ModConfig
        {
            public MissionTypes MissionType;
            public byte TxMode;
            public DataTXMode TXMode;
            public int TXDays;
            public string Argos_ID;
            public long MissionStart;
            public long MissionEnd;
            public byte TXPower;
            public int AVTXs;
            public int AVTXe;
            public ushort AVTXd;
            public ushort ATXrep;
            public ushort SurfaceDetect;
            public ushort CDRDays;
            public ushort CESR;
            public ushort PT_Loops;
            public ushort PT_Days;
            public int HistDuration;
            public int HistStartTime;
            public bool HistLocalTime;
            public byte HighResAccelControl;
            public bool HighResAccelOn;
            public ushort HighResAccelCompression;

            public ModConfig()
            {
            }

            public ModConfig Copy()
            {
                return (ModConfig)MemberwiseClone();
            }

            public static bool operator ==(ModConfig a, ModConfig b)
            {
                // The same reference, including two nulls, counts as equal. The casts to object on
                // the next check keep the null test from calling this operator again.
                if (object.ReferenceEquals(a, b))
                {
                    return true;
                }
                if (((object)a == null) || ((object)b == null))
                {
                    return false;
                }
                // Equality covers only these fields. SurfaceDetect, ATXrep, AVTXd, CDRDays, CESR,
                // PT_Loops, PT_Days, HighResAccelControl and MissionType take no part, so
                // differences in them never make two configs unequal.
                return (a.Argos_ID == b.Argos_ID) &&
                       (a.HistDuration == b.HistDuration) &&
                       (a.HistLocalTime == b.HistLocalTime) &&
                       (a.HistStartTime == b.HistStartTime) &&
                       (a.MissionEnd == b.MissionEnd) &&
                       (a.MissionStart == b.MissionStart) &&
                       (a.TXDays == b.TXDays) &&
                       (a.TxMode == b.TxMode) &&
                       (a.TXPower == b.TXPower) &&
                       (a.AVTXs == b.AVTXs) &&
                       (a.AVTXe == b.AVTXe) &&
                       (a.HighResAccelOn == b.HighResAccelOn) &&
                       (a.HighResAccelCompression == b.HighResAccelCompression);
            }

            public static bool operator !=(ModConfig a, ModConfig b)
            {
                return !(a == b);
            }
        }

        protected virtual void OnArgosSettingsChanged(EventArgs e)
        {
            if (ArgosSettingsChanged != null)
                ArgosSettingsChanged(this, e);
        }
        protected virtual void OnHistogramSettingsChanged(EventArgs e)
        {
            if (HistogramSettingsChanged != null)
                HistogramSettingsChanged(this, e);
        }
        protected virtual void OnModConfigChanged(EventArgs e)
        {
            if (ModConfigChanged != null)
                ModConfigChanged(this, e);
        }
        /// <summary>
        /// Tag modle alternative 2 constructor.
        /// </summary>
        public Mod() : base()
        {
            // SupportedData lists the fields this model exchanges with the dock, and
            // SupportedPackets lists the packet decoders it accepts. Each list starts with an
            // empty or undefined entry.
            SupportedData = new DataField[] {   default(DataField),
                                                DataField.REV,
                                                DataField.FIRMWARE,
                                                DataField.UID,
                                                DataField.SRATE,
                                                DataField.LOGSIZE,
                                                DataField.LOGTOTAL,
                                                DataField.DPSIZE,
                                                DataField.SPSIZE,
                                                DataField.CLOCK,
                                                DataField.MST,
                                                DataField.RT,
                                                DataField.DTM,
                                                DataField.HD,
                                                DataField.HST,
                                                DataField.HS,
                                                DataField.ADDC,
                                                DataField.AID,
                                                DataField.ATXPWR,
                                                DataField.AVTXS,
                                                DataField.AVTXE,
                                                DataField.AVTXD,
                                                DataField.ATXREP,
                                                DataField.SDET,
                                                DataField.CDR_DAYS,
                                                DataField.CESR,
                                                DataField.PT_LOOPS,
                                                DataField.PT_DAYS,
                                                DataField.HRA_CTL,
                                                DataField.HRA_COMP
                                                };

            SupportedPackets = new SOLLATRA.SeaTag.SeaLib.Tags.Packet[]{  new Undefined(),
                                                                new ModDaily(),
                                                                new ModSN2(),
                                                                new Hst_Depth(),
                                                                new ModEng(),
                                                                new ArgosPosDepth(),
                                                                new Accel3AxisTS(),
                                                                new AccelGforceTS(),
                                                                new AccelMeanStdTS(),
                                                                new ArgosPosDepth2(),
                                                                new ArgosPosMag(),
                                                                new ModEn3()
                                                                };

            log = new Log();
            tagConfig = new ModConfig();
            userConfig = new ModConfig();
            basicConfig.LogTotal = 0;
            basicConfig.DailyPacketSize = 0;
            basicConfig.ExpectedPacketCount = 0;
            basicConfig.Clock = 0;
            basicConfig.ClockOffset = 0.0;

            ID = 1;
            basicConfig.IDFactorySet = basicConfigUser.IDFactorySet = ID.ToString();
            basicConfig.UID = basicConfigUser.UID = 0;
            basicConfig.Srate = basicConfigUser.Srate = 0;
            basicConfig.HWRev = basicConfigUser.HWRev = 0.0;
            basicConfig.SWRev = basicConfigUser.SWRev = 0;

            // Mission times are seconds since Packet.start in UTC. By default the mission starts
            // now and ends 7 days later.
            tagConfig.MissionStart = userConfig.MissionStart = (long)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds;
            tagConfig.MissionEnd = userConfig.MissionEnd = (long)(DateTime.Now.AddDays(7.0).ToUniversalTime() - Packet.start).TotalSeconds;
            tagConfig.HistDuration = userConfig.HistDuration = 0;
            tagConfig.Argos_ID = userConfig.Argos_ID = "0";
            tagConfig.TXDays = userConfig.TXDays = 60;

            Turbo.Supported = false;
            Turbo.Enabled = false;
            Turbo.DataFormat = TurboModeDataFormat.Text;
            Turbo.PacketsPerTx = 1;
            Turbo.BaudRate = 0;
        }

        /// <summary>
        /// gets the tags tx mode settings
        /// </summary>
        /// <returns></returns>
        public DataTXMode getTxMode()
        {
            DataTXMode j = new DataTXMode();
            // Each flag is true only when its bit in the TxMode byte is set. DataTxModeToByte is
            // the exact inverse.
            j.Archival  = ((tagConfig.TxMode & TX_ARCHIVAL) == (TX_ARCHIVAL));
            j.TxDaily   = ((tagConfig.TxMode & TX_DAILY) == (TX_DAILY));
            j.TxHistActivity = ((tagConfig.TxMode & TX_HIST_ACTIVITY) == (TX_HIST_ACTIVITY));
            j.TxHistDepth = ((tagConfig.TxMode & TX_HIST_DEPTH) == (TX_HIST_DEPTH));
            j.TxSensor  = ((tagConfig.TxMode & TX_SENSOR) == (TX_SENSOR));
            j.Tracker = ((tagConfig.TxMode & TX_TRACKER) == (TX_TRACKER));
            j.TXPosOnly = ((tagConfig.TxMode & TX_RT_POSDPT_ONLY) == (TX_RT_POSDPT_ONLY));
            j.TxHraGstat = ((tagConfig.TxMode & TX_HRA_GSTAT) == (TX_HRA_GSTAT));
            return j;
        }
        /// <summary>
        /// converts the tags tx boolean settings into bit field
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static byte DataTxModeToByte(DataTXMode t)
        {
            byte r = 0;
            if ( t.Archival ) {
                r |= TX_ARCHIVAL;
            }
            if ( t.TxDaily ) {
                r |= TX_DAILY;
            }
            if ( t.TxSensor ) {
                r |= TX_SENSOR;
            }
            if ( t.TxHistDepth ) {
                r |= TX_HIST_DEPTH;
            }
            if ( t.TxHistActivity ) {
                r |= TX_HIST_ACTIVITY;
            }
            if ( t.Tracker ) {
                r |= TX_TRACKER;
            }
            if ( t.TXPosOnly ) {
                r |= TX_RT_POSDPT_ONLY;
            }
            if ( t.TxHraGstat ) {
                r |= TX_HRA_GSTAT;
            }
            return r;
        }

        /// <summary>
        /// Broadcast out the usual config events using the values in data[]. data[] should contain each of the SOLLATRA.SeaLib.cmd_Getall() return string values in order.
        /// </summary>
        public override void setOptions(string []data)
        {
            // f collects every parse result. One unreadable field marks the whole config as
            // invalid through validConfigFlag, but parsing continues and the other fields are
            // still filled.
            bool f = true;

                //Not a user-changeable parameter
            this.Model = data[0];
            f &= double.TryParse(data[1],out this.basicConfig.HWRev);
            f &= Int32.TryParse(data[2],out this.basicConfig.SWRev);
            // Only the software revision is copied into the user-side basic config, because it is
            // not user-changeable.
            this.basicConfigUser.SWRev = this.basicConfig.SWRev;

            f &= Int32.TryParse(data[3],out this.basicConfig.UID);
            f &= Int32.TryParse(data[4],out this.basicConfig.Srate);
            f &= Int32.TryParse(data[5],out this.basicConfig.ExpectedPacketCount);
            f &= Int32.TryParse(data[6],out this.basicConfig.LogTotal);
            f &= Int32.TryParse(data[7],out this.basicConfig.DailyPacketSize);
            f &= Int32.TryParse(data[8],out this.basicConfig.SensorPacketSize);
            f &= Int64.TryParse(data[9],out this.basicConfig.Clock);

            f &= Int64.TryParse(data[10],out this.tagConfig.MissionStart);
            f &= Int64.TryParse(data[11],out this.tagConfig.MissionEnd);
            f &= byte.TryParse(data[12],out this.tagConfig.TxMode);

            f &= Int32.TryParse(data[13],out this.tagConfig.HistDuration);
            f &= Int32.TryParse(data[14],out this.tagConfig.HistStartTime);
            // Index 15 is the histogram time-base flag. It is parsed into a local so it can become
            // the HistLocalTime bool below.
            byte x = 0;
            f &= byte.TryParse(data[15],out x);
            f &= Int32.TryParse(data[16],out this.tagConfig.TXDays);
            // Index 17 is skipped here. It is the Argos ID and is stored as text below.
            f &= byte.TryParse(data[18],out this.tagConfig.TXPower);
            f &= Int32.TryParse(data[19],out this.tagConfig.AVTXs);
            f &= Int32.TryParse(data[20],out this.tagConfig.AVTXe);
            f &= ushort.TryParse(data[21],out this.tagConfig.AVTXd);
            f &= ushort.TryParse(data[22],out this.tagConfig.ATXrep);
            f &= ushort.TryParse(data[23],out this.tagConfig.SurfaceDetect);

            f &= ushort.TryParse(data[24],out this.tagConfig.CDRDays);
            f &= ushort.TryParse(data[25],out this.tagConfig.CESR);
            f &= ushort.TryParse(data[26],out this.tagConfig.PT_Loops);
            f &= ushort.TryParse(data[27],out this.tagConfig.PT_Days);
            f &= byte.TryParse(data[28],out this.tagConfig.HighResAccelControl);

            f &= ushort.TryParse(data[29],out this.tagConfig.HighResAccelCompression);
            try {
              // The Argos ID is kept upper-cased. A null entry throws, which marks the config
              // invalid instead of stopping the read.
              this.tagConfig.Argos_ID = data[17].ToUpper();
            } catch {
              f = false;
            }
            // A mission end of 1000 s or less after Packet.start is treated as unset. It is
            // replaced with now plus 7 days in both configs, the same default the constructor
            // uses.
            if ( tagConfig.MissionEnd <= 1000 ) {
              tagConfig.MissionEnd = userConfig.MissionEnd = (long)(DateTime.Now.AddDays(7.0).ToUniversalTime() - Packet.start).TotalSeconds;
            }

            if (x == 1) {
                tagConfig.HistLocalTime = true;
            }
            else {
                tagConfig.HistLocalTime = false;
            }
            // The bool flags are rebuilt from the TxMode byte just parsed, so TXMode and TxMode
            // agree after a read.
            tagConfig.TXMode = getTxMode();
            DateTime t = DateTime.Now;
            DateTime u = t.ToUniversalTime();
            TimeSpan v = u.Subtract(Packet.start);
            double currentUTCTime = v.TotalSeconds;
            // The clock offset is the tag clock minus PC UTC, in seconds, both measured from
            // Packet.start. For example, a tag clock 5 s ahead gives an offset of +5.
            this.basicConfig.ClockOffset = (this.basicConfig.Clock) - currentUTCTime;

            this.validConfigFlag = f;

            // The events fire only after all fields are stored, so listeners see a complete
            // config.
            this.OnModConfigChanged(new EventArgs());
            this.OnBasicDataChanged(new EventArgs());
            this.OnBasicSettingsChanged(new EventArgs());
            this.OnArgosSettingsChanged(new EventArgs());
            this.OnHistogramSettingsChanged(new EventArgs());

            return;
        }//setOptions
         #region BasicTag UI
         /// <summary>
         /// Sets the Tag's UID, Sample Rate, and Sample Rate Units from the UI
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
        public override void UpdateBasicConfig(Object sender, EventArgs e)
        {
            int H, M, S;
            H = M = S = 0;
            BasicTagConfig v = (BasicTagConfig)sender;

            //Clear out the old user-changable data
            basicConfigUser.UID = 0;
            basicConfigUser.Srate = 0;

            //Get the user-changeable vars and put them into the basic config structure
            Int32.TryParse(v.UID.Text,out basicConfigUser.UID);
            Int32.TryParse(v.SrateHours.Text, out H);
            Int32.TryParse(v.SrateMins.Text, out M);
            Int32.TryParse(v.SrateSeconds.Text, out S);
            // The sample rate is stored in seconds. For example, 1 h 2 m 5 s gives 3600 + 120 + 5
            // = 3725. An empty or unreadable box counts as 0.
            basicConfigUser.Srate = 3600 * H + 60 * M + S;

        }//BasicTag UI

        #endregion
        #region HistogramTab UI
        /// <summary>
        /// Sets the Histogram binsum start, duration and timezone from the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateHistogramConfig(Object sender, EventArgs e)
        {
            HistogramTab v = (HistogramTab)sender;

            short S, M, H;
            S = 0;
            short.TryParse(v.startTextS.Text,out S);
            M = 0;
            short.TryParse(v.startTextM.Text,out M);
            H = 0;
            short.TryParse(v.startTextH.Text,out H);
            short TS, TM, TH;
            TS = 0;
            short.TryParse(v.durationTextS.Text,out TS);
            TM = 0;
            short.TryParse(v.durationTextM.Text,out TM);
            TH = 0;
            short.TryParse(v.durationTextH.Text,out TH);
            // The start and duration are seconds since midnight. For example, 06:00:00 gives
            // 21600. The short parts are widened to int before multiplying, so 3600 × H cannot
            // overflow a short.
            this.userConfig.HistStartTime = S + 60 * M + 3600 * H;
            this.userConfig.HistDuration = TS + 60 * TM + 3600 * TH;
            // IsChecked.Value throws if the radio is in the indeterminate (null) state.
            this.userConfig.HistLocalTime = v.localRadio.IsChecked.Value;

        }//UpdateHistogram
        #endregion
        #region MissionSetting UI

        /// <summary>
        /// Configure the ModTag's tx and surface detection settings from the View (UI) based on the selected mission radio button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateArgosConfigGeo2(Object sender, EventArgs e)
        {
            MissionSettingsTab t = (MissionSettingsTab)sender;
            System.DateTime d;
            // The mission radio decides the transmit flags. The shelf mission clears every
            // transmit bit and sets the mission start to 0, which saveConfig reports as "On the
            // Shelf" when archival is set.
            if (t.ShelfMissionRadio.IsChecked.Value == true)
            {
                // shelfmission has none of the structures
                userConfig.TxMode = 0;
                userConfig.MissionStart = 0;
            }
            else if (t.ArchivalTrackingRadio.IsChecked.Value == true)
            {
                // get the mission end time from the UI
                try
                {
                    int s, m, h;
                    // UInt32.Parse rejects negatives and non-numbers. Any bad part, an
                    // out-of-range part or a missing end date falls to the catch and gives
                    // DateTime's default value.
                    s = (int)UInt32.Parse(t.MissionEndSeconds.Text);
                    m = (int)UInt32.Parse(t.MissionEndMinutes.Text);
                    h = (int)UInt32.Parse(t.MissionEndHours.Text);
                    if (s > 59)
                    {
                        throw new System.InvalidOperationException();
                    }
                    if (m > 59)
                    {
                        throw new System.InvalidOperationException();
                    }
                    if (h > 23)
                    {
                        throw new System.InvalidOperationException();
                    }
                    d = new DateTime(t.MissionEndCalendar.SelectedDate.Value.Year,
                                     t.MissionEndCalendar.SelectedDate.Value.Month,
                                     t.MissionEndCalendar.SelectedDate.Value.Day).Add(new TimeSpan(h, m, s));
                }
                catch (System.Exception)
                {
                    d = new DateTime();
                }
                // setup the start  time
                if (t.MissionStartCalendar.SelectedDate != null)
                {
                    userConfig.MissionStart = (long)(t.MissionStartCalendar.SelectedDate.Value - Packet.start).TotalSeconds;
                }
                // get the mission end time from the UI
                if (t.MissionEndCalendar.SelectedDate != null && d != new DateTime())
                {
                    // The mission end is stored only when an end date is selected and its time is
                    // valid, so a cleared calendar or a bad time keeps the previous end.
                    userConfig.MissionEnd = (long)(d - Packet.start).TotalSeconds;
                }

                // The surface-detect bits are rebuilt from scratch on every call, so an unchecked
                // box clears its bit.
                userConfig.SurfaceDetect = 0;

                if (t.SSD_VerticalCheck.IsChecked.Value == true)
                {
                    userConfig.SurfaceDetect |= SURF_DET_VERT;
                }
                if (t.SSD_RFCheck.IsChecked.Value == true)
                {
                    userConfig.SurfaceDetect |= SURF_DET_RF;
                }
                if (t.SSD_DepthCheck.IsChecked.Value == true)
                {
                    userConfig.SurfaceDetect |= SURF_DET_DEPTH;
                }
                // Archival tracking forces these flags. TxHistDepth, TxSensor and TxHraGstat keep
                // their earlier values.
                userConfig.TXMode.TXPosOnly = false;
                userConfig.TXMode.TxDaily = true;
                userConfig.TXMode.Tracker = true;
                userConfig.TXMode.Archival = true;
                userConfig.TXMode.TxHistActivity = false;
            }
            else
            {
                if (t.ArchivalRadio.IsChecked.Value == true)
                {
                    userConfig.TXMode.Tracker = false;
                    userConfig.TXMode.Archival = true;
                    userConfig.TXMode.TxHistActivity = false;
                    // Index 0 is archival only, 1 is archival with daily summaries over real time,
                    // 2 is position and depth only. Any other index leaves TxDaily and TXPosOnly
                    // unchanged.
                    switch (t.Geo2RTMode.SelectedIndex)
                    {
                        case 0:
                            // regular archival only
                            userConfig.TXMode.TxDaily = false;
                            userConfig.TXMode.TXPosOnly = false;
                            break;
                        case 1:
                            // regular archival and real-time argos
                            userConfig.TXMode.TxDaily = true;
                            userConfig.TXMode.TXPosOnly = false;
                            break;
                        case 2:
                            // position only
                            userConfig.TXMode.TxDaily = false;
                            userConfig.TXMode.TXPosOnly = true;
                            break;
                    }
                }
            }

            // The byte form is refreshed from the flags after every branch, so TxMode and TXMode
            // stay in step.
            userConfig.TxMode = DataTxModeToByte(userConfig.TXMode);

            if (t.ArgosIDList.SelectedItem != null)
            {
                // The first list entry stands for "no ID" and is stored as "0". The checks later
                // warn on that value.
                if (t.ArgosIDList.SelectedIndex == 0)
                {
                    userConfig.Argos_ID = "0";
                }
                else
                {
                    userConfig.Argos_ID = ((ComboBoxItem)t.ArgosIDList.SelectedItem).Content.ToString();
                }
            }//id Changed
        }

        /// <summary>
        /// Sets the Argos Related onfiguration - Date/Time, Toggle Buttons and Argos ID from the MisionSettingUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateArgosConfig(Object sender, EventArgs e)
        {
            // This variant sets Archival and Tracker from the radio buttons and takes the other
            // transmit flags straight from their check boxes.
            MissionSettingsTab t = (MissionSettingsTab)sender;
            System.DateTime d;
            try
            {
                //Get minute, second, hour IU
                int s, m, h;
                s = (int)UInt32.Parse(t.MissionEndSeconds.Text);
                m = (int)UInt32.Parse(t.MissionEndMinutes.Text);
                h = (int)UInt32.Parse(t.MissionEndHours.Text);
                //Throw: Seconds / minute / hour valid ranges
                if (s > 59)
                {
                    throw new System.InvalidOperationException();
                }
                if (m > 59)
                {
                    throw new System.InvalidOperationException();
                }
                if (h > 23)
                {
                    throw new System.InvalidOperationException();
                }

                //Create a new DataTime from Date/Minute/Second/Hour UI
                d = new DateTime(t.MissionEndCalendar.SelectedDate.Value.Year,
                                                                        t.MissionEndCalendar.SelectedDate.Value.Month,
                                                                        t.MissionEndCalendar.SelectedDate.Value.Day).Add(new TimeSpan(h, m, s));
            }
            catch (System.Exception)
            {
                //Catch any exception and set an invalid DateTime
                d = new DateTime();
            }

            //Set the tx toggle buttons as a unit - eitehr checked or cleared
            if (t.ArchivalTrackingRadio.IsChecked.Value == true)
            {
                userConfig.TXMode.Tracker = true;
                userConfig.TXMode.Archival = true;
            }
            else if (t.ArchivalRadio.IsChecked.Value == true)
            {
                userConfig.TXMode.Tracker = false;
                userConfig.TXMode.Archival = true;
            }
            else if (t.CurrentRadio.IsChecked.Value == true)
            {
                userConfig.TXMode.Tracker = true;
                userConfig.TXMode.Archival = false;
            }
            else
            {
                userConfig.TXMode.Archival = false;
                userConfig.TXMode.Tracker = false;
            }

            //Pack the individual toggle buttons into their own structure/variables
            userConfig.TXMode.TxDaily = t.TX_SummaryCheck.IsChecked.Value;
            // Activity histograms are always switched off from this screen.
            userConfig.TXMode.TxHistActivity = false;
            userConfig.TXMode.TxHistDepth = t.TX_DepthHistCheck.IsChecked.Value;
            userConfig.TXMode.TxSensor = t.TX_SensorCheck.IsChecked.Value;
            userConfig.TXMode.TXPosOnly = t.TX_PosOnlyCheck.IsChecked.Value;
            //Save these values again as a single byte variable
            userConfig.TxMode = DataTxModeToByte(userConfig.TXMode);

            //Reset the Surface Detect configuration byte
            userConfig.SurfaceDetect = 0;
            //Set the individual bits in the surface detect byte from UI and indivdudal fields
            if (t.SSD_VerticalCheck.IsChecked.Value == true)
            {
                userConfig.SurfaceDetect |= SURF_DET_VERT;
            }
            if (t.SSD_RFCheck.IsChecked.Value == true)
            {
                userConfig.SurfaceDetect |= SURF_DET_RF;
            }
            if (t.SSD_DepthCheck.IsChecked.Value == true)
            {
                userConfig.SurfaceDetect |= SURF_DET_DEPTH;
            }

            //Get the date/time values from their inidividual fields
            if (t.ShelfMissionRadio.IsChecked.Value == true)
            {
                // shelfmission has none of the structures
                userConfig.MissionStart = 0;
            }
            else
            {
                if (t.MissionStartCalendar.SelectedDate != null)
                {
                    userConfig.MissionStart = (long)(t.MissionStartCalendar.SelectedDate.Value - Packet.start).TotalSeconds;
                }
            }
            // A bad end time keeps the previous end.
            if (t.MissionEndCalendar.SelectedDate != null && d != new DateTime())
            {
                userConfig.MissionEnd = (long)(d - Packet.start).TotalSeconds;
            }
            if (t.ArgosIDList.SelectedItem != null)
            {
                if (t.ArgosIDList.SelectedIndex == 0)
                {
                    userConfig.Argos_ID = "0";
                }
                else
                {
                    userConfig.Argos_ID = ((ComboBoxItem)t.ArgosIDList.SelectedItem).Content.ToString();
                }
            }//id Changed
        }
        #endregion
        #region Experimental Features UI
        /// <summary>
        /// Sets the Advanced Experimental Features Configuration for this ModTag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateExperimentalOptions(Object sender, EventArgs e)
        {
            // Defaults are set first, so a box that fails to parse falls back to them instead of
            // keeping stale values.
            userConfig.TXPower = (byte)Mod.ATXPWR;
            userConfig.AVTXs = Mod.ATXS;
            userConfig.AVTXe = 3300;

            AdvancedSettingsTab g = sender as AdvancedSettingsTab;
            byte.TryParse(g.TxPowerTxt.Text,out userConfig.TXPower);
            int.TryParse(g.TxStartVTxt.Text,out userConfig.AVTXs);
            int.TryParse(g.TxEndVTxt.Text,out userConfig.AVTXe);
            ushort.TryParse(g.AVTXDText.Text,out userConfig.AVTXd);

            // A stop voltage outside 3200 to 3550 mV falls back to 3300, and a start voltage
            // outside that range falls back to ATXS (3550).
            if ((userConfig.AVTXe < 3200) || (userConfig.AVTXe > 3550))
            {
                userConfig.AVTXe = 3300;
            }
            if ((userConfig.AVTXs < 3200) || (userConfig.AVTXs > 3550))
            {
                userConfig.AVTXs = Mod.ATXS;
            }
            // AVTXd is ushort, so only the upper bound can trigger here. A current above
            // TX_CURRENT_MAX (1000) falls back to TX_CURRENT_DEFAULT (300).
            if ((userConfig.AVTXd < 0) || (userConfig.AVTXd > TX_CURRENT_MAX))
            {
                userConfig.AVTXd = TX_CURRENT_DEFAULT;
            }
        }

        #endregion
        #region Tag Config
        /// <summary>
        /// Send each of the individual fields to the dock, which will individually set the tag parameters
        /// </summary>
        /// <param name="dock"></param>
        public override void doWriteConfig(SOLLATRA.SeaTag.SeaLib.Docks.DockControl dock)
        {
            // Each field is sent as a separate handshake in this fixed order. The first failure
            // clears validConfigFlag and stops the write, so later fields keep whatever the tag
            // already had.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.UID, basicConfigUser.UID.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.SRATE, basicConfigUser.Srate.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            // The tag clock is set to the PC's current UTC time, in whole seconds since
            // Packet.start.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.CLOCK, ((int)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds).ToString())))
            {
                this.validConfigFlag = false;
                return;
            }

            // For real-time tracking, the mission start is replaced with the current time just
            // before MST is sent. Both configs get the new value, so the read-back comparison
            // still matches.
            if (userConfig.MissionType == Mod.MissionTypes.RealTimeTracking)
            {
                // real-time tracking starts the mission now
                tagConfig.MissionStart = userConfig.MissionStart = (long)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.MST, userConfig.MissionStart.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.RT, userConfig.MissionEnd.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            // DTM is rebuilt from the TXMode flags here, not taken from the TxMode byte, so the
            // flags are what the tag receives.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.DTM, DataTxModeToByte(userConfig.TXMode).ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.HD, userConfig.HistDuration.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.HST, userConfig.HistStartTime.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.AID, userConfig.Argos_ID)))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.ADDC, userConfig.TXDays.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            // Transmit power and start voltage are sent from the class constants.
            // userConfig.TXPower and userConfig.AVTXs do not reach the tag in this method.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.ATXPWR, Mod.ATXPWR.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.AVTXS, Mod.ATXS.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.AVTXE, userConfig.AVTXe.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.SDET, userConfig.SurfaceDetect.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            // HS carries the histogram time base as "1" for local time and "0" for UTC. setOptions
            // reads the same field back and treats only 1 as local.
            if (userConfig.HistLocalTime)
            {
                if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.HS, "1")))
                {
                    this.validConfigFlag = false;
                    return;
                }
            }
            else
            {
                if (!dock.CmdOut_handshake(this, dock.protocol.cmd_Set(ID.ToString(), DataField.HS, "0")))
                {
                    this.validConfigFlag = false;
                    return;
                }
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.AVTXD, userConfig.AVTXd.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.ATXREP, userConfig.ATXrep.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.CDR_DAYS, userConfig.CDRDays.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.CESR, userConfig.CESR.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.PT_LOOPS, userConfig.PT_Loops.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.PT_DAYS, userConfig.PT_Days.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.HRA_COMP, userConfig.HighResAccelCompression.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }
            // The high-res accel control byte is sent after the compression value.
            if (!dock.CmdOut_handshake(this, dock.protocol.cmd_SetProtected(ID.ToString(), DataField.HRA_CTL, userConfig.HighResAccelControl.ToString())))
            {
                this.validConfigFlag = false;
                return;
            }

            //Start the verification
            dock.verifyingConfig = true;
            dock.doReadConfig();
        }// doWriteConfig

        /// <summary>
        /// Thic checkconfig is in response to the user pressing the "write config" button the tab.  This version of check
        /// is called after data is transcribed into the user editable memory area
        /// </summary>
        /// <returns></returns>
        public override bool checkConfig()
        {
            // Only PSAT-with-RT and real-time tracking are checked. Shelf and Unknown missions
            // always pass.
            switch (userConfig.MissionType)
            {
                case (MissionTypes.PSATWithRT):
                    return (checkConfigPSATwithRT());
                case (MissionTypes.RealTimeTracking):
                    return (checkConfigRTTrack());
                case (MissionTypes.Shelf):
                    return (true);
                default:
                case (MissionTypes.Unknown):
                    return (true);
            }
        }

        public bool checkConfigPSATwithRT()
        {
            TimeSpan timeOnTag;
            TimeSpan daysTillRelease;
            System.DateTime now = System.DateTime.Now;
            
            System.DateTime startDate = Packet.start.AddSeconds((double)userConfig.MissionStart);
            System.DateTime endDate = Packet.start.AddSeconds((double)userConfig.MissionEnd);

            bool questionableValues = false;

            string verifyString = "";

            // The time on the animal is end minus start. The days till release are end minus the
            // local "now". Both are used as day counts for the one-month and one-year warnings.
            timeOnTag = new TimeSpan(endDate.Ticks - startDate.Ticks);
            daysTillRelease = new TimeSpan(endDate.Ticks - now.Ticks);
            //this section does some sanity checking on the values on subset of relevant fields
            //not necessarily ranges, which are determined in the UI, but common problems with settings
            //such as start date is after end time
            if ((this.basicConfigUser.Srate > 0) && (this.basicConfigUser.Srate < 240))
            {
                questionableValues = true;
                verifyString += "# Sensor sampling rate is set to " + this.basicConfigUser.Srate.ToString() + " seconds. This is normally only used for short tests. (warning threshold: >0)\r\n";
            }
            if ((this.basicConfigUser.Srate >= 240) && (this.basicConfigUser.Srate < 3600) && (this.userConfig.TXMode.TxSensor == true))
            {
                questionableValues = true;
                verifyString += "# Sensor sampling rate is set to " + this.basicConfigUser.Srate.ToString() + " seconds. \r\n";
            }
            if (userConfig.Argos_ID == "0")
            {
                questionableValues = true;
                verifyString += "# Argos ID set to \"0\"\r\n";
            }
            if ((this.userConfig.TXDays < TX_DAYS_RMIN) || (this.userConfig.TXDays > TX_DAYS_RMAX))
            {
                questionableValues = true;                      //out of the range of typical values
                verifyString += "# " + TX_DAYS_WARNING + "\r\n";
            }
            // The one-month warning applies only when archival or tracker transmission is set.
            if (((timeOnTag.TotalDays < 30.0f) || (daysTillRelease.TotalDays < 30.0f)) && (this.userConfig.TXMode.Archival || this.userConfig.TXMode.Tracker))
            {   // only for archival or tracker
                questionableValues = true;
                verifyString += "# Time on animal is set to less than one month (warning threshold: <1 month).\r\n";
            }
            if ((timeOnTag.TotalDays > 365.0f) || (daysTillRelease.TotalDays > 365.0f))
            {
                questionableValues = true;
                verifyString += "# Time on animal is specified as more than one year.\r\n";
            }
            if (userConfig.MissionStart > userConfig.MissionEnd)
            {   // only for archival or tracker
                if (this.userConfig.TXMode.Archival || this.userConfig.TXMode.Tracker)
                {
                    questionableValues = true;
                    verifyString += "# Mission start date is after mission end date.\r\n";
                }
            }
            if (startDate > System.DateTime.Today)
            {
                questionableValues = true;
                verifyString += "# Mission set to start on: " + startDate.ToShortDateString() + ".\r\n";
            }
            // AVTXd is checked against the typical current range of 300 to 400 mA.
            if ((this.userConfig.AVTXd < TX_CURRENT_RMIN) || (this.userConfig.AVTXd > TX_CURRENT_RMAX))
            {
                questionableValues = true;                      //out of the range of typical values
                verifyString += "# " + TX_CURRENT_WARNING + "\r\n";
            }
            // Any repeat period other than exactly 45 s triggers the warning.
            if (this.userConfig.ATXrep != TX_REP_DEFAULT)
            {
                questionableValues = true;                      //out of the range of typical values
                verifyString +=
                    "# ARGOS transmit repeat period out of normal range. " +
                    "Please set as assigned by Service ARGOS to your program, typically 45 sec.\r\n";
            }
            if (userConfig.SurfaceDetect != 0)
            {
                questionableValues = true;
                verifyString += "# Transmit condition(s) have been enabled. Default is no condition set, appropriate for transmissions while detached from the animal.\r\n";
            }
            // In this check a CDR setting of 0 falls below CDR_DAYS_RMIN and is warned about.
            if ((userConfig.CDRDays < CDR_DAYS_RMIN) || (userConfig.CDRDays > CDR_DAYS_RMAX))
            {
                questionableValues = true;
                verifyString += "# " + CDR_DAYS_WARNING + "\r\n";
            }
            if ((userConfig.PT_Days < PT_DAYS_RMIN) || (userConfig.PT_Days > PT_DAYS_RMAX))
            {
                questionableValues = true;
                verifyString += "# " + PT_DAYS_WARNING + "\r\n";
            }
            if ((userConfig.PT_Loops < PT_LOOPS_RMIN) || (userConfig.PT_Loops > PT_LOOPS_RMAX))
            {
                questionableValues = true;
                verifyString += "# " + PT_LOOPS_WARNING + "\r\n";
            }

            verifyString += "\r\nThis dialog is provided to help ensure your mission success by having you double check values that could cause your mission to be too short etc.\r\n\r\nAre you ok with these settings as they are?";
            if (questionableValues && (System.Windows.MessageBox.Show(verifyString, "Config value verification", MessageBoxButton.YesNo) == MessageBoxResult.No))
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        public bool checkConfigRTTrack()
        {
            TimeSpan timeOnTag; 
            TimeSpan daysTillRelease;
            System.DateTime now = System.DateTime.Now;

            System.DateTime startDate = Packet.start.AddSeconds((double)userConfig.MissionStart);
            System.DateTime endDate = Packet.start.AddSeconds((double)userConfig.MissionEnd);

            bool questionableValues = false;

            string verifyString = "";

            timeOnTag = new TimeSpan(endDate.Ticks - startDate.Ticks);
            daysTillRelease = new TimeSpan(endDate.Ticks - now.Ticks);
            //this section does some sanity checking on the values on subset of relevant fields
            //not necessarily ranges, which are determined in the UI, but common problems with settings
            if ((this.basicConfigUser.Srate > 0) && (this.basicConfigUser.Srate < 240))
            {
                questionableValues = true;
                verifyString += "# Sensor sampling rate is set to " + this.basicConfigUser.Srate.ToString() + " seconds. This is normally only used for short tests. (warning threshold: >0)\r\n";
            }
            if ((this.basicConfigUser.Srate >= 240) && (this.basicConfigUser.Srate < 3600) && (this.userConfig.TXMode.TxSensor == true))
            {
                questionableValues = true;
                verifyString += "# Sensor sampling rate is set to " + this.basicConfigUser.Srate.ToString() + " seconds. Transmitting raw sensor packets can overload your argos data link\r\n";
            }
            if (userConfig.Argos_ID == "0")
            {
                questionableValues = true;
                verifyString += "# Argos ID set to \"0\"\r\n";
            }
            if ((this.userConfig.TXDays < TX_DAYS_RMIN) || (this.userConfig.TXDays > TX_DAYS_RMAX))
            {
                questionableValues = true;                      //out of the range of typical values
                verifyString += "# " + TX_DAYS_WARNING + "\r\n";
            }
            if ((this.userConfig.AVTXd < TX_CURRENT_RMIN) || (this.userConfig.AVTXd > TX_CURRENT_RMAX))
            {
                questionableValues = true;                      //out of the range of typical values
                verifyString += "# " + TX_CURRENT_WARNING + "\r\n";
            }
            if (this.userConfig.ATXrep != TX_REP_DEFAULT)
            {
                questionableValues = true;                      //out of the range of typical values
                verifyString +=
                    "# ARGOS transmit repeat period out of normal range. " +
                    "Please set as assigned by Service ARGOS to your program, typically 45 sec.\r\n";
            }
            if (userConfig.SurfaceDetect != 0)
            {
                questionableValues = true;
                verifyString += "# Transmit condition(s) have been enabled. Default is no condition set, appropriate for transmissions while detached from the animal.\r\n";
            }
            if ((userConfig.PT_Days < PT_DAYS_RMIN) || (userConfig.PT_Days > PT_DAYS_RMAX))
            {
                questionableValues = true;
                verifyString += "# " + PT_DAYS_WARNING + "\r\n";
            }
            // For tracking, only a CDR setting of 0 is flagged, because 0 switches constant-depth
            // release off.
            if (userConfig.CDRDays == 0)
            {
                questionableValues = true;
                verifyString += "# Constant Depth Release is switched OFF.  Tag shedding or dead animal will not be detected and tag will not trigger the release or transmit archived data until the programmed release date\r\n";
            }
            if ((userConfig.PT_Loops < PT_LOOPS_RMIN) || (userConfig.PT_Loops > PT_LOOPS_RMAX))
            {
                questionableValues = true;
                verifyString += "# " + PT_LOOPS_WARNING + "\r\n";
            }
            if (userConfig.TXMode.TxHistDepth)
            {
                // This text is added without setting questionableValues, so on its own it never
                // brings up the dialog.
                if ((this.basicConfig.Srate > 240) || (this.basicConfig.Srate == 0))
                {
                    verifyString = verifyString + "# Sensor sampling rate is faster than the best energy efficieny point of 4-minutes.  Please verify the battery and solar power budget to assure it supports your mission\r\n";
                }

            }

            verifyString += "\r\nThis dialog is provided to help ensure your mission success by having you double check values that could cause your mission to be too short etc.\r\n\r\nAre you ok with these settings as they are?";
            if (questionableValues && (System.Windows.MessageBox.Show(verifyString, "Config value verification", MessageBoxButton.YesNo) == MessageBoxResult.No))
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }
        #endregion Tag Config
        #region Tag Setup Tab UI
        /// <summary>
        /// Reads the configuration from the tag and sets the userConfig to the tagConfig
        /// </summary>
        /// <param name="dock"></param>
        /// <param name="worker"></param>
        /// <param name="e"></param>
        public override void doReadConfig(SOLLATRA.SeaTag.SeaLib.Docks.DockControl dock, BackgroundWorker worker, DoWorkEventArgs e)
        {
            base.doReadConfig(dock, worker, e);
            // After the base read fills tagConfig, userConfig gets a copy of it, so the screens
            // start from what the tag holds. The read after a write leaves it for verifyConfig.
            if (!dock.verifyingConfig)
                userConfig = tagConfig.Copy();
        }//doReadConfig

        /// <summary>
        /// Determines if the tagConfig and userConfig are equal.  Used after a write to see if write was successful.
        /// </summary>
        /// <param name="dock"></param>
        /// <returns></returns>
        public override bool verifyConfig(SOLLATRA.SeaTag.SeaLib.Docks.DockControl dock)
        {
            // Verification passes only if the base check passes and the user and tag configs
            // compare equal. Equality uses the ModConfig == operator, which looks at a subset of
            // fields.
            bool rval = ((base.verifyConfig(dock)) && (this.userConfig == this.tagConfig));
            return rval;
        }//verifyConfig
        #endregion
        #region Save Functions
        /// <summary>
        /// Appends the tag's configuration to a text log file in the Logs\TagConfigs folder
        /// </summary>
        /// <returns>success</returns>
        public override bool saveConfig()
        {
            DataTXMode c = this.getTxMode();
            // Mission times are seconds after Packet.start, converted back to dates for the log.
            System.DateTime endMission = new System.DateTime(SOLLATRA.SeaTag.SeaLib.Tags.Packet.start.Ticks);
            endMission = endMission.AddSeconds((double)this.tagConfig.MissionEnd);
            System.DateTime startMission = new System.DateTime(SOLLATRA.SeaTag.SeaLib.Tags.Packet.start.Ticks);
            startMission = startMission.AddSeconds((double)this.tagConfig.MissionStart);

            // The sample rate is split into h:m:s. For example, 3725 s gives 1:2:5. Fields are not
            // zero-padded, and 0 or a negative value prints 0:0:0.
            int hr = 0, min = 0, sec = 0, r = this.basicConfig.Srate;
            if ( r > 0 ) {
                min = (this.basicConfig.Srate % 3600) / 60;
                hr = (this.basicConfig.Srate / 3600);
                r = r - 3600 * hr;
                r = r - 60 * min;
                if ( r > 0 ) {
                    sec = r;
                }
            }

            StreamWriter sw;
            try {
                string logpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs\\TagConfigs\\";
                if ( !Directory.Exists(logpath) ) {
                    Directory.CreateDirectory(logpath);
                }

                // The log is opened in append mode under Logs\TagConfigs next to the assembly, one
                // file per ID and UID pair. Any failure creating the folder or file shows a
                // message and returns false.
                sw = new StreamWriter(logpath + this.ID + "_" + this.basicConfig.UID + ".txt", true);
            }
            catch {
                System.Windows.MessageBox.Show("Failed to save config log");
                return false;
            }

            string log = "";

            log = log + "Harbor Instruments Co. SeaTag Configuration Log File\r\n\r\n";
            log = log + "Log from SeaLib version:" + this.GetType().Assembly.GetName().Version.ToString() + "\r\n";
            log = log + "Tag configured on(UTC): " + System.DateTime.UtcNow.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "\r\n";
            log = log + "Tag Serial number: " + this.ID.ToString() + "\r\n";
            log = log + "Tag User Identification number: " + this.basicConfig.UID.ToString() + "\r\n";
            log = log + "Tag Model: " + this.Model + "\r\n";
            log = log + "Tag clock (UTC): " + Packet.start.AddSeconds(this.basicConfig.Clock).ToString() + "\r\n";
            log = log + "Tag clock offset from PC clock (in seconds): " + ((int)(this.basicConfig.ClockOffset)).ToString() + "\r\n";
            log = log + "Tag HW version: " + this.basicConfig.HWRev.ToString() + "\r\n";
            log = log + "Tag SW version: ";
            // The software revision is printed as major.minor with two minor digits. For example,
            // 105 prints "1.05" and 112 prints "1.12".
            log = log + (this.basicConfig.SWRev / 100).ToString() + ".";
            if ( (this.basicConfig.SWRev % 100) < 10 ) {
                log = log + "0" + (this.basicConfig.SWRev % 100) + "\r\n";
            } else {
                log = log + (this.basicConfig.SWRev % 100) + "\r\n";
            }
            log = log + "Sampling rate(hh:mm:ss): " + hr + ":" + min + ":" + sec + "\r\n";
            log = log + "Mission start date(UTC): " + startMission.ToString() + "\r\n";
            // The release date is printed only for archival modes. Otherwise a blank line keeps
            // the layout.
            if ( c.Archival ) {
                log = log + "Release date(UTC): " + endMission.ToString() + "\r\n";
            } else {
                log += "\r\n";
            }
            log = log + "Argos ID: " + this.tagConfig.Argos_ID + "\r\n";
            log = log + "Argos mission mode: ";
            // Tracker wins over archival. Archival with a mission start of 0 is how a shelf
            // mission is recognised.
            if ( c.Tracker ) {
                log = log + "PSAT with Tracking\r\n";
            } else if ( c.Archival && this.tagConfig.MissionStart == 0 ) {
                log = log + "On the Shelf\r\n";
            } else if ( c.Archival ) {
                log = log + "Standard PSAT\r\n";
            } else {
                log = log + "Real-time tracking\r\n";
            }

            log = log + "Argos transmit daily summary: " + c.TxDaily.ToString() + "\r\n";
            log = log + "Argos transmit depth histogram: " + c.TxHistDepth.ToString() + "\r\n";
            log = log + "Argos transmit sensor data: " + c.TxSensor.ToString() + "\r\n";
            log = log + "Argos transmit position only on animal: " + c.TXPosOnly.ToString() + "\r\n";
            log = log + "Argos transmit days: " + this.tagConfig.TXDays.ToString() + "\r\n";
            log = log + "Argos transmit power: " + this.tagConfig.TXPower.ToString() + "\r\n";
            log = log + "Argos transmit start voltage (mv): " + this.tagConfig.AVTXs.ToString() + "\r\n";
            log = log + "Argos transmit stop voltage (mv): " + this.tagConfig.AVTXe.ToString() + "\r\n";
            log = log + "Argos transmit current(mA): " + this.tagConfig.AVTXd.ToString() + "\r\n";
            log = log + "Argos transmit delay(s): " + this.tagConfig.ATXrep.ToString() + "\r\n";
            log = log + "Transmit when tag is vertical: " + ((this.tagConfig.SurfaceDetect & Mod.SURF_DET_VERT) == (Mod.SURF_DET_VERT)).ToString() + "\r\n";
            log = log + "Transmit using depth limit: " + ((this.tagConfig.SurfaceDetect & Mod.SURF_DET_DEPTH) == (Mod.SURF_DET_DEPTH)).ToString() + "\r\n";
            log = log + "Transmit using RF surface detection: " + ((this.tagConfig.SurfaceDetect & Mod.SURF_DET_RF) == (Mod.SURF_DET_RF)).ToString() + "\r\n";
            log = log + "Constant depth release days (0 for disabled): " + this.tagConfig.CDRDays.ToString() + "\r\n";
            log = log + "Histogram timeframe(local/UTC): ";
            if ( this.tagConfig.HistLocalTime ) {
                log = log + "Local\r\n";
            } else {
                log = log + "UTC\r\n";
            }
            // The histogram start and duration are split into h:m:s the same way as the sample
            // rate. For example, 21600 gives 6:0:0.
            r = tagConfig.HistStartTime;
            hr = min = sec = 0;
            if ( r > 0 ) {
                min = (this.tagConfig.HistStartTime % 3600) / 60;
                hr = (this.tagConfig.HistStartTime / 3600);
                r = r - 3600 * hr;
                r = r - 60 * min;
                if ( r > 0 ) {
                    sec = r;
                }
            }

            log = log + "Histogram start time: " + hr + ":" + min + ":" + sec + "\r\n";
            r = tagConfig.HistDuration;
            hr = min = sec = 0;
            if ( r > 0 ) {
                min = (this.tagConfig.HistDuration % 3600) / 60;
                hr = (this.tagConfig.HistDuration / 3600);
                r = r - 3600 * hr;
                r = r - 60 * min;
                if ( r > 0 ) {
                    sec = r;
                }
            }

            log = log + "Histogram duration(hh:mm:ss): " + hr + ":" + min + ":" + sec + "\r\n";
            log = log + "Log usage(packets): " + this.basicConfig.ExpectedPacketCount + "\r\n";
            log = log + "Log capacity(packets): " + this.basicConfig.LogTotal + "\r\n";
            log = log + "CESR(capacitor and battery equivalent series resistance in mOhm): " + this.tagConfig.CESR + "\r\n";
            log = log + "Battery type: ";
            // The battery type is chosen from userConfig.CESR, while the line above prints
            // tagConfig.CESR. Values other than the four listed leave the line without a type.
            switch ( this.userConfig.CESR ) {
                case 400:
                    log += "No Battery\r\n";
                    break;
                case 200:
                    log += "ST-MRPC buffer battery\r\n";
                    break;
                case 395:
                    log += "ST-MRPS small lithium\r\n";
                    break;
                case 389:
                    log += "ST-MRPL large lithium\r\n";
                    break;
            }

            log = log + "PT_Loops (priority transmission): " + this.tagConfig.PT_Loops + "\r\n";
            log = log + "PT_Days (priority transmission): " + this.tagConfig.PT_Days + "\r\n";

            log = log + "High-res acceleration compression: " + this.tagConfig.HighResAccelCompression + "\r\n";
            log = log + "High-res acceleration enabled: " + ((this.tagConfig.HighResAccelControl & HRA_ON) == HRA_ON) + "\r\n";
            log = log + "High-res acceleration storing: " + ((this.tagConfig.HighResAccelControl & HRA_STORE) == HRA_STORE) + "\r\n";
            log = log + "High-res acceleration statistics argos transmission: " + this.tagConfig.TXMode.TxHraGstat + "\r\n";

            log += "------------------------------------------------------------------------------\r\n\r\n";
            sw.Write(log);
            sw.Close();
            return true;
        }// saveConfig
        #endregion

        #region Miscellaneous Functions

        /// <summary>
        /// Special function used in ReleaseTest. Programs the tag's transmit mode, mission start, clock and a release
        /// time ten minutes from now.
        /// </summary>
        public override void doReleaseTestW(object sender, DoWorkEventArgs e)
        {
            // The release test uses the shared dock controller, ignores each handshake result and
            // puts the dock to sleep afterwards.
            SOLLATRA.SeaTag.SeaLib.Docks.DockControl d = SOLLATRA.SeaTag.SeaLib.Docks.IOConnections.dockController;
            userConfig.TXMode.Archival = true;
            userConfig.TXMode.Tracker = false;
            // mission start is set one day in the past
            userConfig.MissionStart = (long)(DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToUniversalTime() - Packet.start).TotalSeconds;

            d.CmdOut_handshake(this, d.protocol.cmd_Set(ID.ToString(), DataField.DTM, DataTxModeToByte(userConfig.TXMode).ToString()));
            d.CmdOut_handshake(this, d.protocol.cmd_Set(ID.ToString(), DataField.MST, userConfig.MissionStart.ToString()));
            d.CmdOut_handshake(this, d.protocol.cmd_Set(ID.ToString(), DataField.CLOCK, ((int)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds).ToString()));
            // The release time is set to the current tag clock value plus 600 s, so the release is
            // due ten minutes after the clock is set.
            d.CmdOut_handshake(this, d.protocol.cmd_Set(ID.ToString(), DataField.RT, ((int)(DateTime.Now.ToUniversalTime() - Packet.start).TotalSeconds + 600).ToString()));

            d.opState = DockControl.OperationState.Sleep;
            return;
        }//doReleaseTestW
        #endregion
    }
}
