using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Time series of acceleration magnitude standard deviations: SAMPLES bytes times one
    /// resolution.
    /// </summary>
    public class AccelGforceTS : Packet
    {
		const int SAMPLES = 24;
		static string _FORMAT
		{
			get
			{
				string format = "SDPT_HRA_GS,\"checksum OK\",\"reference date and time\",\"acceleration resolution (G)\",";
				// One label per sample, numbered 0 to SAMPLES - 1; the last has no comma after it.
				for (int i = 0; i < SAMPLES - 1; i++)
				{
					format = format + string.Format("\"accleration magnitude std dev #{0} (G)\"", i) + ",";
				}
				format = format + string.Format("\"accleration magnitude std dev #{0} (G)\"", SAMPLES - 1);
				return format;
			}
		}

        private DateTime time;				//Time of measurement
		private float scale;				//Scale factor for array
		private float[] stdDeviations;

        /**
         * Default constructor
         */
        public AccelGforceTS()
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 18;
            this.description = "Accelerometer G-Force Standard Deviation Time Series";
			this.format = _FORMAT;
			this.stdDeviations = new float[SAMPLES];
			this.time = new DateTime();
        }

        /**
         * Constructor with byte array.  Parses the input.
         * String is assumed to have correct size and contents as required by this.size and this.type.
         * @param str  Array containing packet data
         */
        public AccelGforceTS(byte[] str)
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 18;
            this.description = "Accelerometer G-Force Standard Deviation Time Series";
			this.format = _FORMAT;
			this.stdDeviations = new float[SAMPLES];
			this.time = new DateTime();
            Parse(str);
        }

        /**
         * Constructor with CSV string array.  
         * 
         * The 1st element of the array must be the header (the 1st element is ignored).
         * The 2nd element must be the time in short format : yyyy-mm-dd HH:mm:ss
         * The 3rd element must be "true" or "false", indicating whether or not the packet information was read correctly.
         * 
         * @param str  Array containing packet data
         */
        public AccelGforceTS(string[] str)
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 18;
            this.description = "Accelerometer G-Force Standard Deviation Time Series";
			this.format = _FORMAT;
			this.stdDeviations = new float[SAMPLES];
			this.time = new DateTime();
            Parse(str);
        }

        public void Parse(byte[] str)
        {
			time = start.AddSeconds(getuInt(str, 1, false));
			// The resolution byte is in thousandths of G, so 5 gives 0.005 G.
			scale = (float)(str[5] * 1e-3);
			for (int i = 0; i < SAMPLES; i ++)
			{
				// Raw byte times resolution, so 40 * 0.005 gives 0.2 G.
				stdDeviations[i] = (float)(str[i + 6] * scale);
			}
			CheckSumOK = checkSum(str);
        }

        /**
         * Parses the incoming header-less CSV string data into usable fields
         * 
         * Assumes the 1st element is the checksum flag, then the time and the scale.
         * 
         * @param str  String array according to the formatting contract
         */
        public void Parse(string[] str)
        {
            // The field order is the one ToString writes: flag, time, scale, then the samples.
            bool.TryParse(str[1], out CheckSumOK);
            DateTime.TryParse(str[2], out time);
            float.TryParse(str[3], NumberStyles.Float, CultureInfo.InvariantCulture, out scale);
			for (int i = 0; i < SAMPLES; i++)
			{
				float.TryParse(str[i + 4], NumberStyles.Float, CultureInfo.InvariantCulture, out stdDeviations[i]);
			}
        }//end Parse

        /**
         * Converts the packet to a string for display using spreadsheet editors.
         */
        override public string ToString()
        {
			string output = "SDPT_HRA_GS,"
				+ CheckSumOK + ","
				+ time + ","
				+ scale.ToString(CultureInfo.InvariantCulture);
			for (int i = 0; i < SAMPLES; i++)
			{
				output = output + "," + stdDeviations[i].ToString(CultureInfo.InvariantCulture);
			}
			return output;
        }//end ToString
    }
}
