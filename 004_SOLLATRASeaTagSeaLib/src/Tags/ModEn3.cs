using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
	/// <summary>
	/// Decodes engineering packet #3, type code 20; bytes 0 to 23 share their layout with ModEng.
	/// </summary>
	public class ModEn3 : Packet
	{
		private const string MODENG3_FORMAT = "SDPT_MODEN3,\"checksum OK\",\"tag status bitfield\",\"tag serial number\",\"argos transmission number\",\"reference date and time\",\"noon date and time\",\"day length\",\"solar panel voltage daily avg. (V)\",\"capacitor voltage daily avg. (V)\",\"temperature daily avg. (deg C)\",\"magnetic field magnitude daily avg (nT)\",\"CDR depth range (m)\",\"CDR release countdown (days)\",\"RFSD transmission attempt serial number\",\"depth (m)\"";
		private const string MODENG3_DESCRIPTION = "SeaTag Mod Engineering Packet #3";

		public int signalStrength;				//Signal Strength reported by the base
        public byte status = 0;                 //SeaTag status bitfield
        public ushort sn = 0;                   //SeaTag Serial Number
		public ushort argosTxSn = 0;			//SeaTag Argos Transmit Serial Number
        public DateTime time;                    //Date and Time
        public DateTime noonTime;                //Noon time
        public TimeSpan dayLength;               //Length of day
        public double vsol_avg = 0;             //Solar panel voltage (final voltage used)
        public double vcap_avg = 0;             //Capacitor voltage
        public double avgTemp = 0;               //Average tag temperature during prior day
        public uint avgmag_amplitude = 0;		//Average magnetic field strength that day

		public byte cdrRange = 0;				//CDR Range value
		public byte cdrCountDown = 0;			//CDR Release Countdown value
		public int rfsdSN = 0;					//RFSD serial number of transmit attempt
		public double depth = 0;                //Depth when entering water

        /// <summary>
        /// Parameterless constructor
        /// </summary>
		public ModEn3()
		{
			this.description = MODENG3_DESCRIPTION;
			this.size = 32;
			this.format = MODENG3_FORMAT;
            this.type = 20;
		}

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="str">str.  Contains packet data</param>
        public ModEn3(byte[] str)
        {
			this.size = 32;
			this.format = MODENG3_FORMAT;
			this.description = MODENG3_DESCRIPTION;
            this.type = 20;
			Parse(str);
        }

        /// <summary>
        /// Constructor with byte array and TAdd signal strength
        /// </summary>
        /// <param name="str">str.  Contains packet data</param>
        /// <param name="SignalStrength">signal strength recorded by the base receiver</param>
        public ModEn3(byte[] str, int SignalStrength)
        {
			this.size = 32;
			this.format = MODENG3_FORMAT;
			this.description = MODENG3_DESCRIPTION;
            this.type = 20;
            Parse(str);
			this.signalStrength = SignalStrength;
        }

        public void Parse(byte[] str)
        {
            try
            {
                // A type mismatch returns early with error set and CheckSumOK never computed.
                if (str[0] != type)
                {
                    error = true;
                    return;
                }

                status = str[1];
                sn = getuShort(str, 2, false);
                argosTxSn = getuShort(str, 4, false);
                time = start.AddSeconds(getuInt(str, 6, false));
                noonTime = start.AddSeconds(getuInt(str, 10, false));
                // Two-second units, so 21600 gives 43200 seconds.
                dayLength = new TimeSpan(0, 0, getuShort(str, 14, false) * 2);

                //NOTE: Vsol and Vcap are divided by 1e3, not 1e2!!
                vsol_avg = (double)getuShort(str, 16, false) / 1e3F;
                vcap_avg = (double)getuShort(str, 18, false) / 1e3F;
                // Signed, as in ModEng, so a sub-zero reading comes out negative.
                avgTemp = (double)getShort(str, 20, false) / 1e2F;      
                
                // Stored in tens, so 4800 gives 48000.
                avgmag_amplitude = (uint)getuShort(str, 22, false) * 10;

				// Single raw bytes, kept unscaled.
				cdrRange = str[24];
				cdrCountDown = str[25];
				rfsdSN = getuShort(str, 26, false);
				// Signed tenths of a metre, so -25 gives -2.5 m.
				depth = (double)getShort(str, 28, false) / 1e1F;
            }
            catch
            {
                error = true;
                CheckSumOK = false;
                return;
            }
            // Only reached when every field was read.
            CheckSumOK = checkSum(str);
        }

        /// <summary>
        /// Converts packet object to a string for display
        /// </summary>
        /// <returns>output: Formatted "CSV" string</returns>
        override public string ToString()
        {
            // Columns follow MODENG3_FORMAT in order.
            string output = "SDPT_MODEN3," +
                CheckSumOK + "," +
                status + "," +
                sn + "," +
                argosTxSn + "," +
                time.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "," +
                noonTime.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "," +
                dayLength.TotalSeconds + "," +
                vsol_avg.ToString("F3", CultureInfo.InvariantCulture) + "," +
                vcap_avg.ToString("F3", CultureInfo.InvariantCulture) + "," +
                avgTemp.ToString("F3", CultureInfo.InvariantCulture) + "," +
                avgmag_amplitude + "," +
                cdrRange.ToString() + "," +
                cdrCountDown.ToString() + "," +
                rfsdSN + "," +
                depth.ToString("F2", CultureInfo.InvariantCulture);

			return output;
        }//end ToString
    }
}
