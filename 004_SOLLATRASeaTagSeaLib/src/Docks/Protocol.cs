using System;
using System.Text;

namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    /// <summary>
    /// The class for holding received protocol commands of seaDog tag commands module
    /// </summary>
	public class ProtocolCmd
	{
        #region Fields
        // field strings
        public string Dest = null;
        public string Src = null;
        public string Cmd = null;
        public string Data = null;
        #endregion

        #region Method

        #region .ctor
        public ProtocolCmd(string dest, string src, string cmd, string data)
		{
			Dest = dest;
			Src = src;
            Cmd = cmd;
            Data = data;
		}

        /// <summary>
        /// Used for boot loader replies, which carry no addresses, so Dest and Src stay null.
        /// </summary>
        public ProtocolCmd(string cmd, string data)
        {
            Cmd = cmd;
            Data = data;
        }
        #endregion

        /// <summary>
        /// Shallow copy; strings are immutable, so the copy is independent of the source.
        /// </summary>
        public ProtocolCmd Clone()
        {
            ProtocolCmd cmd = new ProtocolCmd(Dest, Src, Cmd, Data);
            return cmd;
        }
        #endregion

    }


    /// <summary>
    /// The class for seaDog tag's command module communication protocol
    /// </summary>
    public class Protocol
    {
        #region Field
        /// <summary>
        /// Source address placed in every outgoing frame; Parse also passes only frames addressed
        /// to this value or to broadcast.
        /// </summary>
        public string MyID = "0"; // computer's ID
        private Parser parser = new Parser();


        // Command operation code
        public enum Command
        {
            ST,     // SeaTag command: SeaTag set
            SP,     // SeaTag command: SeaTag password
            GT,     // SeaTag command: SeaTag get
            RT,     // SeaTag command: SeaTag return
            GI,     // SeaTag command: SeaTag get ID
            ID,     // SeaTag command: SeaTag query ID
            OK,     // SeaTag command: SeaTag return OK
            NO,     // SeaTag command: SeaTag return NO
            ON,     // SeaTag command: SeaTag on command
            OFF,    // SeaTag command: SeaTag off command
            NTR,    // SeaTag command: No return
            AD,     // SeaTag command: Download device data
            RB,     // SeaTag command: Reboot command module
            PAUSE,  // SeaTag command: Suspend Rx processing during download
            RESUME, // SeaTag command: Resume Rx processing after download
            P,      // SeaTag boot loader ping
            E,      // SeaTag boot loader erase flash
            L,      // SeaTag boot loader load mot file
            R,      // SeaTag boot loader reset command
            ACK,    // SeaTag boot loader acknowledge
            NAK,     // SeaTag boot loader not acknowledge
            TM,        // SeaTag command: TurboMode enable
            TS,         // SeaTag command: SeaTag time set
            STANDBY,    // SeaTag command: SeaTag Standby Mode
            CONNECT,    // SeaTag command: SeaTag Connect Request
            HB,         // SeaTag command: SeaTag Heartbeat
            /// <summary>
            /// The name of each member is sent as text, so renaming a member changes the wire
            /// command.
            /// </summary>
            NT
        };

        // Command Data Field
        public enum DataField
        {
            MODEL,      // Device Model
            REV,        // Hardware revision
            FIRMWARE,   // Firmware version
            UID,	    // Device Serial Number
            SRATE,	    // Device Sample Rate
            LOGSIZE,    // Edit Data Log Size
            LOGTOTAL,   // Edit Data Log Total Number
            DPSIZE,     // Dive Profile Log Size
            SPSIZE,     // Sample Profile Log Size
            CLOCK,      //  Device real time clock
            SN,	    //  Logger Serial Number
            E,      //  Settings Exist
            LR,     //  Settings Last Record
            LN,     //  Settings Next Record
            LP,     //  Settings Period
            LS,     //  Settings Start
            M,      //  Settings Mode
            S,      //  Settings Status
            ON,     //  Settings On Command time
            OFF,    //  Settings Off Command time
            INVALID, // 	Setting command is invalid!
            DTM,    // 	Unix time instrument should set
            MST,    // Mission Start Time

            RT, //RT,60: This is the release timer between 0 and 999 minutes. There are two methods:
                //Send the command without the duration for a default release schedule
                //Send the command with the duration parameter to be overwritten
                //This is in minutes, and can be 0-999

            AID,    // Argos ID
            ADDC,   // Argos Duty-Cycle
            ATXPWR, // Argos TX power
            AVTXS,  // Argos start low-battery threshold
            AVTXE,  // Argos end low-battery threshold
            AVTXD,  // Argos duty-cycle at low-battery threshold
            ATXREP, // Argos message repeat period
            SDET_MD,    // Wet-detecting mode: 0: time-based; 1: current/salinity-based
            HD,     // Haul-out detection enable (0: disabled; 1: enabled)
            HST,    // Haul-out check start time (one day into the past)
            HS,     // Haul-out check period (0-24 hrs)
            SDET,   // Wet-detecting enable (0: disabled; 1: enabled)
            CDR_DAYS,   // Current Data Retention - Days
            CDR_DR,     // Current Data Retention - Data Rate
            CESR,        //CESR between 0 and 400 uA - this is what the tag sets the current to every transmit cycle
            PT_LOOPS, // Pre-deploy tx loops.  Number of times for a sweep transmission sequence to be sent prior to launch or gathering of seaturtle ground-truth data.
            PT_DAYS, // Pre-deploy tx days.  Maximum time to conduct pre-deployment transmissions to by hand-proxy or by magnet-switch removal detection (0 = until gathering of all GPS fixes, number of days = fixed period).
            HRA_CTL, // Haul Rate Adjustment Control (0 = Disabled, 1 = Enabled)
            /// <summary>
            /// As with Command, the member names are sent verbatim as field names on the wire.
            /// </summary>
            HRA_COMP // Haul Rate Adjustment N/W Compensation (0=nominal, 10=max)
        };

        // SPCode 
        public const string SPCode = "1776";
        // ERASECode
        public const string ERASECODE = "3D";
        // Broadcast address
        public const string ADR_BROADCAST = "B";
        // Start of the command frame
        public const char START = '$';
        // Boot loader command frame
        public const char STARTBOOT = '#';
        // Field delimieter
        public const char FD = ',';
        // Start of the checksum if exists
        public const char CHKSUM_START = '*';
        // End of line 
        public const string EOL = "\r\n";

        /* max buffer length */
        public const int MAXLEN = 100;
        /* max checksum field length */
        public const int MAXCHKSUM_FIELDLEN = 6;
        #endregion // Field

        #region Method
        /// <summary>
        /// Initialize the protocol
        /// </summary>
        public Protocol()
        {
            parser = new Parser();
        }

        public string cmd_RB(string address)
        {
            return BuildCommand(address, MyID, Command.RB.ToString());
        }

        public string cmd_AD(string address, DataField field)
        {
            return BuildCommand(address, MyID, Command.AD.ToString() + FD + field.ToString());
        }

        public string cmd_LS(string address, uint start)
        {
            // The start index goes under the download command AD, not ST, as field LS with the
            // value after it.
            return BuildCommand(address, MyID, Command.AD.ToString() + FD + DataField.LS.ToString() + FD + start.ToString());
        }

        public string cmd_GetID(string address, int delay)
        {
            return BuildCommand(address, MyID, Command.GI.ToString() + FD + delay.ToString());
        }

        /// <summary>
        /// Broadcast ID query with a delay argument of 1.
        /// </summary>
        public string cmd_Detect()
        {
            int delay = 1;
            return cmd_GetID(ADR_BROADCAST, delay);
        }

        public string cmd_Set(string address, DataField field, string value)
        {
            return BuildCommand(address, MyID, Command.ST.ToString() + FD + field.ToString() + FD + value);    
        }

        public string cmd_SetProtected(string address, DataField field, string value)
        {
            // Protected set: the fixed SPCode goes between SP and the field name.
            return BuildCommand(address, MyID, Command.SP.ToString() + FD + SPCode + FD + field.ToString() + FD + value);
        }

        public string cmd_Get(string address, DataField field)
        {
            return BuildCommand(address, MyID, Command.GT.ToString() + FD + field.ToString());
        }

        /// <summary>
        /// Boot loader frames start with '#', carry no addresses or checksum and end with CR LF.
        /// </summary>
        public string cmd_Ping()
        {
            return (STARTBOOT + Command.P.ToString() + EOL);
        }

        public string cmd_Erase()
        {
            // The erase command is followed directly by ERASECODE with no delimiter.
            return (STARTBOOT + Command.E.ToString() + ERASECODE + EOL);
        }

        public string cmd_Load(string data)
        {
            // The data is appended without a delimiter and is not checked; a CR or LF inside it
            // would end the frame early.
            return (STARTBOOT + Command.L.ToString() + data + EOL);
        }

        public string cmd_Reset()
        {
            return (STARTBOOT + Command.R.ToString() + EOL);
        }

        public string cmd_TurboMode(string address, bool on)
        {
            if (on)
            {
                return BuildCommand(address, MyID, Command.TM.ToString() + FD + Command.ON.ToString());
            }
            return BuildCommand(address, MyID, Command.TM.ToString() + FD + Command.OFF.ToString());
        }
        #endregion

        #region Method

        /// <summary>
        /// Calculate checksum. crc16
        /// </summary>
        /// <param name="str">String to be calculated.</param>
        /// <returns>a string that combines CHKSUM_START and the checksum result</returns>
        public string CheckSum(string str)
        {
            // The checksum is the decimal text of the CRC16 over the ASCII bytes of the frame up
            // to and including the last comma, so '$' is included. Parser.Parse compares it with
            // ushort.Parse, so it must stay decimal.
            return (Protocol.CHKSUM_START + Communication.Checksum.crc16(Encoding.ASCII.GetBytes(str)).ToString());
        }

        /// <summary>
        /// Build the command frame according to the protocol
        /// </summary>
        /// <param name="dest">command destination address, could be broadcast.</param>
        /// <param name="src">command source address</param>
        /// <param name="partialCmd">the rest part of the string without START, COMMA, and CHECKSUM</param>
        /// <returns>command to be sent out</returns>
        public string BuildCommand(string dest, string src, string partialCmd)
        {
            // A trailing comma always comes before '*', so the receiving Parser sees an empty last
            // token. For example, "$1,0,GT,MODEL,*" followed by the CRC and CR LF.
            string str = START.ToString() + dest + FD + src + FD + partialCmd + FD;
            str += CheckSum(str) + Protocol.EOL;
            return str;
        }

        /// <summary>
        /// Build the command frame according to the protocol
        /// </summary>
        /// <param name="str">partially built command (start includes the ending comma, delimieters between the command fields).</param>
        /// <returns>command to be sent out</returns>
        public string BuildCommand(string partialCmd)
        {
            string str = START.ToString() + partialCmd;
            str += Protocol.EOL;
            return str;
        }

        /// <summary>
        /// Parse the command buffer
        /// </summary>
        /// <param name="buf">Rx data</param>
        /// <returns>if checksum match, false if checksum does not match</returns>
        public bool Parse(byte[] buf, Action<ProtocolCmd> commandHandler)
        {
            // One Parser is shared by Parse and ParseBoot, so its partial-frame state carries over
            // between calls. Feeding both kinds of frame through one instance mixes that state.
            return parser.Parse(MyID, buf, commandHandler);
        }

        public bool ParseBoot(byte[] buf, Action<ProtocolCmd> commandHandler)
        {
            return parser.ParseBoot(buf, commandHandler);
        }

        public bool ParseSerialNet(byte[] buf, Action<ProtocolCmd> commandHandler)
        {
            return parser.ParseSerialNet(MyID, buf, commandHandler);
        }

        #endregion
    }
}
