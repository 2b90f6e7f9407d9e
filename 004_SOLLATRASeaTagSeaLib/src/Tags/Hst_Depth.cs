using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Depth histogram packet, type code 7, holding BIN_COUNT bins as percent of time.
    /// </summary>
    public class Hst_Depth : Packet
    {
        public static string HST_DEPTH_FORMAT
        {
            get
            {
                string format = "SDPT_HST_DEPTH,\"checksum OK\",\"histogram start time\",\"histogram duration\",\"depth daily minimum (m)\",\"depth bin size (m)\",";
                // Writes bins 1 to BIN_COUNT-1 each with a comma after it, then the last bin with
                // none.
                for (int i = 1; i <= BIN_COUNT - 1; i++)
                {
                    format = format + string.Format("\"bin #{0} (% of time)\"".ToString(), i) + ",";
                }
                format = format + string.Format("\"bin #{0} (% of time)\"".ToString(), BIN_COUNT);
                return format;
            }
            
        }

        private const byte BIN_COUNT = 19;
        private const byte maxUChar = byte.MaxValue;

        private DateTime histStart;
        private int duration;
        private int depthMin;
        private double binSize;
        private double[] bins;

        /**
         * Default constructor.
         */
        public Hst_Depth()
        {
            this.CheckSumOK = false;
            this.error = false;
            this.type = 7;
            this.bins = new double[BIN_COUNT];
            this.description = "Depth histogram packet";
            this.format = HST_DEPTH_FORMAT;
        }

        /**
         * Constructor with byte array.  Parses the input.
         * String is assumed to have correct size and contents as required by this.size and this.type.
         * @param str  Array containing packet data
         */
        public Hst_Depth(byte[] str)
        {
            this.CheckSumOK = false;
            this.error = false;
            this.type = 7;
            this.bins = new double[BIN_COUNT];
            this.description = "Depth histogram packet";
            this.format = HST_DEPTH_FORMAT;
            Parse(str);
        }

        /**
         * Constructor with CSV string array.  
         * 
         * The 1st element of the array must be the header (the 1st element is ignored).
         * The 2nd element must be "true" or "false", indicating whether or not the packet information was read correctly.  If it's false, all other input must be null.
         * The 3rd element must be the histogram start time, in short format : yyyy-mm-dd HH:mm:ss
         * The 4th element must be the histogram duration.
         * The 5th element must be the daily lower limit of depth values.
         * The 6th element must be the depth bin size.
         * 
         * @param str  Array containing packet data
         */
        public Hst_Depth(string[] str)
        {
            this.CheckSumOK = false;
            this.error = false;
            this.type = 7;
            this.bins = new double[BIN_COUNT];
            this.description = "Depth histogram packet";
            this.format = HST_DEPTH_FORMAT;
            Parse(str);
        }

        /**
         * Parses the raw byte array data into usable fields
         * 
         * 
         */
        public void Parse(byte[] str)
        {
            // This overload does no type or length check; a short array throws out of Parse.
            histStart = start.AddSeconds(getuInt(str, 1, false));
            duration = getuShort(str, 5, false);
            // Integer division drops the tenths, so 1237 gives 123.
            depthMin = getuShort(str, 7, false) / 10;
            binSize = (double)getuShort(str, 9, false) / 10F;

            for (int i = 0; i < BIN_COUNT; i++)
            {
                // Each bin byte is scaled so that maxUChar reads as 100 %.
                bins[i] = 100 * (str[i + 11] / (double)maxUChar);
            }

            CheckSumOK = checkSum(str);
        }

        /**
         * Parses the incoming header-less CSV string data into usable fields
         * 
         * Assumes the 1st element is the CheckSumOK, then the string is parsed in order.
         * 
         * @param str  String array according to the formatting contract
         */
        public void Parse(string[] str)
        {
            bool.TryParse(str[1], out this.CheckSumOK);
            // ToString writes the time in en-US and numbers with a decimal point.
            DateTime.TryParse(str[2], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out histStart);
                
            try
            {
                // Duration is read back as "h:m" and turned into minutes, so "2:30" gives 150; any
                // malformed text gives 0.
                string[] dur = str[3].Split(':');
                duration = int.Parse(dur[0]) * 60 + int.Parse(dur[1]);
            }
            catch
            {
                duration = 0;
            }
            int.TryParse(str[4], out depthMin);
            double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out binSize);

            // Bins start at element 6; fewer than 25 elements throws.
            for (int i = 6; i < 6 + BIN_COUNT; i++)
            {
                double.TryParse(str[i], NumberStyles.Float, CultureInfo.InvariantCulture, out bins[i - 6]);
            }
        }//end Parse

        /**
         * Converts the packet to a string for display using spreadsheet editors.
         */
        public override string ToString()
        {
            string output = "";
            int h = 0;
            int m = 0;

            // Minutes are printed as h:m with no zero padding, so 150 becomes "2:30" and 65
            // becomes "1:5".
            h = duration / 60;
            m = duration % 60;

            output += ("SDPT_HST_DEPTH,");
        
            output += (CheckSumOK.ToString() + ",");
            output += (histStart.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",");
            output += (h + ":" + m + ",");
            output += (depthMin + ",");
            output += (binSize.ToString("F1", CultureInfo.InvariantCulture) + ",");

            int i;
            for (i = 0; i < BIN_COUNT; i++)
            {
                output += bins[i].ToString("F1", CultureInfo.InvariantCulture);
                // Hard-coded to BIN_COUNT - 1, so it has to change along with BIN_COUNT.
                if ((i < 18))
                    output += ",";
            }

            return output;
        }//end ToString
    }//end Hst_Depth class
}
