using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Three-axis acceleration series: SAMPLES triples of signed thousandths of G.
    /// </summary>
    public class Accel3AxisTS : Packet
    {
		const string _FORMAT = "SDPT_HRA_TS,\"reference date and time\",\"acceleration sample rate (seconds)\",\"tag status bitfield\",\"acceleration X-axis (G)\",\"acceleration Y-axis (G)\",\"acceleration Z-axis (G)\",\"acceleration X-axis (G)\",\"acceleration Y-axis (G)\",\"acceleration Z-axis (G)\",\"acceleration X-axis (G)\",\"acceleration Y-axis (G)\",\"acceleration Z-axis (G)\",\"acceleration X-axis (G)\",\"acceleration Y-axis (G)\",\"acceleration Z-axis (G)\"";
		const int SAMPLES = 4;

		private DateTime time;				//Time of measurement
		private byte status;
		private double sampleRate;
		private double[] accelX;			//X-axis acceleration array
		private double[] accelY;			//Y-axis acceleration array
		private double[] accelZ;			//Z-axis acceleration array


        /**
         * Default constructor
         */
        public Accel3AxisTS()
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 17;
            this.description = "3-axis acceleration time series";
			this.format = _FORMAT;
            this.time = new DateTime();
			this.sampleRate = 0;
			this.accelX = new double[SAMPLES];
			this.accelY = new double[SAMPLES];
			this.accelZ = new double[SAMPLES];
        }

        /**
         * Constructor with byte array.  Parses the input.
         * String is assumed to have correct size and contents as required by this.size and this.type.
         * @param str  Array containing packet data
         */
        public Accel3AxisTS(byte[] str)
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 17;
            this.description = "3-axis acceleration time series";
			this.format = _FORMAT;
            // The byte constructor never allocates the arrays itself and relies on Parse to do it.
            Parse(str);
        }

        /**
         * Constructor with CSV string array.  
         * 
         * The 1st element of the array must be the header (the 1st element is ignored).
         * The 2nd element must be the time in short format : yyyy-mm-dd HH:mm:ss
         * The 3rd element must be the sample rate
         * 
         * @param str  Array containing packet data
         */
        public Accel3AxisTS(string[] str)
        {
			this.CheckSumOK = false;
            this.error = false;
            this.type = 17;
            this.description = "3-axis acceleration time series";
			this.format = _FORMAT;
            Parse(str);
        }

        public void Parse(byte[] str)
        {
            // The arrays are reallocated so that values from an earlier parse do not carry over.
            accelX = new double[SAMPLES];
			accelY = new double[SAMPLES];
			accelZ = new double[SAMPLES];
			time = start.AddSeconds(getuInt(str, 1, false));
            // Thousandths of a second, so 500 gives 0.5 s.
            sampleRate = (double)getuShort(str, 5, false) / 1e3F;

			for (int i = 0; i < SAMPLES; i ++)
			{
				Console.WriteLine("{0} {1} {2}", 6 * i + 7, 6 * i + 9, 6 * i + 11);
				// Each sample takes 6 bytes from offset 7, so sample 3 covers bytes 25 to 30.
				accelX[i] = (double)getShort(str, 6 * i + 7, false) / 1e3F;
				accelY[i] = (double)getShort(str, 6 * i + 9, false) / 1e3F;
				accelZ[i] = (double)getShort(str, 6 * i + 11, false) / 1e3F;
			}
			try
			{
				// The status byte is optional; an array too short to hold it gives 0.
				status = str[31];
			}
			catch
			{
				status = 0;
			}
			CheckSumOK = checkSum(str);
        }

        /**
         * Parses the incoming header-less CSV string data into usable fields
         * 
         * Assumes the 1st element is the time, then the sample rate.
         * 
         * @param str  String array according to the formatting contract
         */
        public void Parse(string[] str)
        {
            accelX = new double[SAMPLES];
			accelY = new double[SAMPLES];
			accelZ = new double[SAMPLES];
            DateTime.TryParse(str[1], out time);
            double.TryParse(str[2], NumberStyles.Float, CultureInfo.InvariantCulture, out sampleRate);
            byte.TryParse(str[3], out status);

			for (int i = 0; i < SAMPLES; i++)
			{
				// Element n of sample i is at 4 + 3*i + n, after the status that ToString puts
				// at element 3.
				double.TryParse(str[4 + 3 * i], NumberStyles.Float, CultureInfo.InvariantCulture, out accelX[i]);
				double.TryParse(str[5 + 3 * i], NumberStyles.Float, CultureInfo.InvariantCulture, out accelY[i]);
				double.TryParse(str[6 + 3 * i], NumberStyles.Float, CultureInfo.InvariantCulture, out accelZ[i]);
			}

        }//end Parse

        /**
         * Converts the packet to a string for display using spreadsheet editors.
         */
        public override string ToString()
        {
            // The time uses the current culture, unlike the en-US dates in the engineering
            // packets.
            string output = "SDPT_HRA_TS," + time + "," + sampleRate.ToString(CultureInfo.InvariantCulture) + "," + status;
			for ( int i = 0; i < SAMPLES; i++)
			{
				output += "," + accelX[i].ToString("F3", CultureInfo.InvariantCulture) + ",";
				output += accelY[i].ToString("F3", CultureInfo.InvariantCulture) + ",";
				output += accelZ[i].ToString("F3", CultureInfo.InvariantCulture);
			}
            return output;
        }//end ToString
    }
}
