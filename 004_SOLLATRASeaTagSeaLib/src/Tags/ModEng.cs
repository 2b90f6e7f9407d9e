using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
	/// <summary>
	/// Decodes a 32-byte engineering packet whose first byte is the type code 11; all multi-byte
	/// fields are read with the last argument false.
	/// </summary>
	public class ModEng : Packet
	{
		private const string MODENG_FORMAT = "SDPT_MODENG,\"checksum OK\",\"tag status bitfield\",\"tag serial number\",\"argos transmission number\",\"reference date and time\",\"noon date and time\",\"day length\",\"solar panel voltage daily avg. (V)\",\"capacitor voltage daily avg. (V)\",\"temperature daily avg. (deg C)\",\"magnetic field magnitude daily avg (nT)\",\"magnetic field magnitude (nT)\",\"depth daily avg. (m)\",\"depth (m)\"";
		private const string MODENG_DESCRIPTION = "SeaTag Mod Engineering Packet";

		public int signalStrength;				//Signal Strength reported by the base
        public byte status = 0;                 //SeaTag status bitfield
        public UInt16 sn = 0;                   //SeaTag Serial Number
		public UInt16 argosTxSn = 0;			//SeaTag Argos Transmit Serial Number
        public DateTime time;                    //Date and Time
        public DateTime noonTime;                //Noon time
        public TimeSpan dayLength;               //Length of day
        public double vsol_avg = 0;             //Solar panel voltage (final voltage used)
        public double vcap_avg = 0;             //Capacitor voltage
        public double avgTemp = 0;               //Average tag temperature during prior day
        public UInt32 avgmag_amplitude = 0;		//Average magnetic field strength that day
        public UInt32 mag = 0;                  //Magnetic field strength
        public double depthAvg = 0;             //Average depth during dive
        public double depth = 0;                //Depth when entering water

        /// <summary>
        /// Parameterless constructor
        /// </summary>
		public ModEng()
		{
			this.description = MODENG_DESCRIPTION;
			this.size = 32;
			this.format = MODENG_FORMAT;
            this.type = 11;
	    }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="str">str.  Contains packet data</param>
        public ModEng(byte[] str)
        {
            
			this.size = 32;
			this.format = MODENG_FORMAT;
			this.description = MODENG_DESCRIPTION;
            this.type = 11;
            Parse(str);
        }

        /// <summary>
        /// Constructor with byte array and TAdd signal strength
        /// </summary>
        /// <param name="str">str.  Contains packet data</param>
        /// <param name="SignalStrength">signal strength recorded by the base receiver</param>
        public ModEng(byte[] str, int SignalStrength)
        {
			this.size = 32;
			this.format = MODENG_FORMAT;
			this.description = MODENG_DESCRIPTION;
            this.type = 11;
            Parse(str);
			this.signalStrength = SignalStrength;
        }

        public void Parse(byte[] str)
        {
            try
            {
                // A type byte mismatch sets error and leaves every field at its default, and
                // CheckSumOK is not computed.
                if (str[0] != type)
                {
                    error = true;
                    return;
                }

                status = str[1];
                sn = getuShort(str, 2, false);
                argosTxSn = getuShort(str, 4, false);
                // Offsets 6 and 10 hold seconds counted from the base class reference time start.
                time = start.AddSeconds(getuInt(str, 6, false));
                noonTime = start.AddSeconds(getuInt(str, 10, false));
                // The stored value counts two-second units, so 21600 gives 43200 seconds, a 12
                // hour day.
                dayLength = new TimeSpan(0, 0, getuShort(str, 14, false) * 2);

                //NOTE: Vsol and Vcap are divided by 1e3, not 1e2!!
                vsol_avg = (double)getuShort(str, 16, false) / 1e3F;
                vcap_avg = (double)getuShort(str, 18, false) / 1e3F;
                // Signed hundredths of a degree, so -150 gives -1.50 deg C.
                avgTemp = (double)getShort(str, 20, false) / 1e2F;      
                
                // Stored in tens, so 4800 gives 48000; the result stays in range because 65535 *
                // 10 fits a uint.
                avgmag_amplitude = (uint)getuShort(str, 22, false) * 10;
                mag = (uint)getuShort(str, 24, false) * 10;
                
				// Signed tenths of a metre, so 1234 gives 123.4 m.
				depthAvg = (double)getShort(str, 26, false) / 1e1F;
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
            // Columns follow MODENG_FORMAT in order; dates use en-US so the text does not change
            // with the machine culture.
            string output = "SDPT_MODENG," +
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
                mag + "," +
                depthAvg.ToString("F1", CultureInfo.InvariantCulture) + "," +
                depth.ToString("F2", CultureInfo.InvariantCulture);

			return output;
        }//end ToString
    }
}
