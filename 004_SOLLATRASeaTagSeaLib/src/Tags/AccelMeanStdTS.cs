/*
 * Decodes a 3-axis acceleration packet from raw bytes or from CSV fields and writes it back as one
 * CSV line. The packet holds four samples, each with an average and a standard deviation per axis.
 * The byte Parse scales each raw byte by a resolution taken from byte 5. The string Parse reads
 * the flag, time, scale and then six values per sample, in the order ToString writes them, so a
 * ToString line split on commas can be read back. All three constructors allocate the six arrays
 * before any Parse, which fills them in place.
 */
using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class AccelMeanStdTS : Packet
    {

		/// <summary>
		/// The same six labels repeat four times, once per sample, in the column order ToString
		/// writes.
		/// </summary>
		private const string _FORMAT = "SDPT_HRA_3XMS,\"checksum OK\",\"reference date and time\",\"acceleration resolution (G)\",\"acceleration X-axis std dev (G)\",\"acceleration X-axis avg (G)\",\"acceleration Y-axis std dev (G)\",\"acceleration Y-axis avg (G)\",\"acceleration Z-axis std dev (G)\",\"acceleration Z-axis avg (G)\",\"acceleration X-axis std dev (G)\",\"acceleration X-axis avg (G)\",\"acceleration Y-axis std dev (G)\",\"acceleration Y-axis avg (G)\",\"acceleration Z-axis std dev (G)\",\"acceleration Z-axis avg (G)\",\"acceleration X-axis std dev (G)\",\"acceleration X-axis avg (G)\",\"acceleration Y-axis std dev (G)\",\"acceleration Y-axis avg (G)\",\"acceleration Z-axis std dev (G)\",\"acceleration Z-axis avg (G)\",\"acceleration X-axis std dev (G)\",\"acceleration X-axis avg (G)\",\"acceleration Y-axis std dev (G)\",\"acceleration Y-axis avg (G)\",\"acceleration Z-axis std dev (G)\",\"acceleration Z-axis avg (G)\"";
		private const int SAMPLES = 4;

        public DateTime time;				//Time of measurement
		public float scale;					//Scale factor for array
		public float[] xStdDev;
		public float[] xMean;
		public float[] yStdDev;
		public float[] yMean;
		public float[] zStdDev;
		public float[] zMean;

        public AccelMeanStdTS()
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 19;
            this.description = "3-axis acceleration Mean and Standard Deviation Time Series";
			this.format = _FORMAT;
			this.time = new DateTime();
			this.xStdDev = new float[SAMPLES];
			this.xMean = new float[SAMPLES];
			this.yStdDev = new float[SAMPLES];
			this.yMean = new float[SAMPLES];
			this.zStdDev = new float[SAMPLES];
			this.zMean = new float[SAMPLES];
        }
        public AccelMeanStdTS(byte[] str)
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 19;
            this.description = "3-axis acceleration Mean and Standard Deviation Time Series";
			this.format = _FORMAT;
			this.time = new DateTime();
			this.xStdDev = new float[SAMPLES];
			this.xMean = new float[SAMPLES];
			this.yStdDev = new float[SAMPLES];
			this.yMean = new float[SAMPLES];
			this.zStdDev = new float[SAMPLES];
			this.zMean = new float[SAMPLES];
			// Parse writes into the arrays allocated above rather than creating them, so it must
			// come after them or it would throw on null.
			Parse(str);
        }
        public AccelMeanStdTS(string[] str)
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 19;
            this.description = "3-axis acceleration Mean and Standard Deviation Time Series";
			this.format = _FORMAT;
			this.time = new DateTime();
			this.xStdDev = new float[SAMPLES];
			this.xMean = new float[SAMPLES];
			this.yStdDev = new float[SAMPLES];
			this.yMean = new float[SAMPLES];
			this.zStdDev = new float[SAMPLES];
			this.zMean = new float[SAMPLES];
			Parse(str);
        }

        public void Parse(byte[] str)
        {
			time = start.AddSeconds(getuInt(str, 1, false));
			// Byte 5 times 0.1 gives the step per count: a 2 makes scale 0.2, and a sample byte of
			// 15 then becomes 3.0 G. Sample bytes are unsigned, so each value spans 0 to 255
			// steps.
			scale = (float)(str[5]*1e-1);
			for (int i = 0; i < SAMPLES; i ++)
			{
				// Sample i reads bytes 6i+6 to 6i+11, after the resolution byte.
				xMean[i] = (float)str[6 * i + 6] * scale;
				xStdDev[i] = (float)str[6 * i + 7] * scale;
				yStdDev[i] = (float)str[6 * i + 8] * scale;
				yMean[i] = (float)str[6 * i + 9] * scale;
				zStdDev[i] = (float)str[6 * i + 10] * scale;
				zMean[i] = (float)str[6 * i + 11] * scale;
			}
			// The result is only stored; the decoded values are kept even when the checksum does
			// not match.
			CheckSumOK = checkSum(str);
        }

        /**
         * Parses the incoming header-less CSV string data into usable fields
         * 
         * Assumes the 1st element is the checksum flag, then the time.
         * 
         * @param str  String array according to the formatting contract
         */
        public void Parse(string[] str)
        {
			// Element 0 holds the tag name and is skipped. A field that fails to parse leaves its
			// target at false, zero or DateTime.MinValue instead of throwing, but an array that is
			// too short throws IndexOutOfRangeException.
			bool.TryParse(str[1], out CheckSumOK);
            // ToString writes the time with the current culture too, so a round trip holds only
            // when both sides run under the same culture.
            DateTime.TryParse(str[2], out time);
			float.TryParse(str[3], NumberStyles.Float, CultureInfo.InvariantCulture, out scale);
			for (int i = 0; i < SAMPLES; i++)
			{
				// Sample i takes elements 6i+4 to 6i+9, so sample 3 ends at element 27 and the
				// array needs 28 elements.
				float.TryParse(str[6 * i + 4], NumberStyles.Float, CultureInfo.InvariantCulture, out xStdDev[i]);
				float.TryParse(str[6 * i + 5], NumberStyles.Float, CultureInfo.InvariantCulture, out xMean[i]);
				float.TryParse(str[6 * i + 6], NumberStyles.Float, CultureInfo.InvariantCulture, out yStdDev[i]);
				float.TryParse(str[6 * i + 7], NumberStyles.Float, CultureInfo.InvariantCulture, out yMean[i]);
				float.TryParse(str[6 * i + 8], NumberStyles.Float, CultureInfo.InvariantCulture, out zStdDev[i]);
				float.TryParse(str[6 * i + 9], NumberStyles.Float, CultureInfo.InvariantCulture, out zMean[i]);
			}
        }//end Parse

        /**
         * Converts the packet to a string for display using spreadsheet editors.
         */
        override public string ToString()
        {
			// Numbers have a decimal point whatever the culture, so no comma splits a field.
			string output = "SDPT_HRA_3XMS," + CheckSumOK + "," + time + "," + scale.ToString(CultureInfo.InvariantCulture);
			for (int i = 0; i < SAMPLES; i++)
			{
				// Every sample starts with a comma, so the columns follow the header.
				output = output + "," +
					xStdDev[i].ToString(CultureInfo.InvariantCulture) + ","
					+ xMean[i].ToString(CultureInfo.InvariantCulture) + ","
					+ yStdDev[i].ToString(CultureInfo.InvariantCulture) + ","
					+ yMean[i].ToString(CultureInfo.InvariantCulture) + ","
					+ zStdDev[i].ToString(CultureInfo.InvariantCulture) + ","
					+ zMean[i].ToString(CultureInfo.InvariantCulture);
			}
			return output;
        }//end ToString
    }
}
