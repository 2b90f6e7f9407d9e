using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Daily summary packet, type code 26, 19 bytes long.
    /// </summary>
    public class SamDaily : Packet
    {

        public const string samDailyFormat = "SDPT_SAMDAILY,\"tag status bitfield\",Noon (ME),Daylength,\"capacitor voltage daily avg. (V)\",\"solar panel voltage daily avg. (V)\",Temp Average,Temp Max,Temp Min,\"checksum OK\"";

        public ushort SN = 0;
        public byte status = 0;                    //SeaTag status bitfield
        public const byte DSTAT8_NONOON = 0x01;      //No valid noon time found (or forced non-sensical); missing Noon packet(s)?  Not likely.
        public double TempAvg = 0;
        public double TempMax = 0;
        public double TempMin = 0;
        public TimeSpan noonTime;
        public TimeSpan day_length;
        public double vcap_avg = 0;             //Capacitor voltage
        public double vsol_avg = 0;             //Solar panel voltage (final voltage used)
        public byte chksum;

        /**
         * Default constructor
         */
        public SamDaily()
        {
            this.CheckSumOK = false;
            this.error = false;
            this.type = 26;

            this.status = 0;
            this.day_length = TimeSpan.Zero;
            this.noonTime = TimeSpan.Zero;

            this.TempAvg = 0;
            this.TempMax = 0;
            this.TempMin = 0;
            
            this.vcap_avg = 0;
            this.vsol_avg = 0;
            this.size = 19;
            this.format = samDailyFormat;
            this.description = "SeaTag SAM daily packet";
        }

        /**
         * Constructor with byte array.  Parses the input.
         * String is assumed to have correct size and contents as required by this.size and this.type.
         * @param str  Array containing packet data
         */
        public SamDaily(byte[] str)
        {
            this.CheckSumOK = false;
            this.error = false;
            this.type = 26;

            this.status = 0;
            this.day_length = TimeSpan.Zero;
            this.noonTime = TimeSpan.Zero;

            this.TempAvg = 0;
            this.TempMax = 0;
            this.TempMin = 0;
            
            this.vcap_avg = 0;
            this.vsol_avg = 0;
            this.size = 19;
            this.format = samDailyFormat;
            this.description = "SeaTag SAM daily packet";
            Parse(str);
        }

        /**
         * Constructor with CSV string array.  
         * 
         * The 1st element of the array must be the header (the 1st element is ignored).
         * 
         * @param str  Array containing packet data
         */
        public SamDaily(string[] data)
        {
            this.type = 26;
            this.format = samDailyFormat;
            this.description = "SeaTag Sam daily packet";

            byte.TryParse(data[1], out this.status);
            TimeSpan.TryParse(data[2], out this.noonTime);
            TimeSpan.TryParse(data[3], out this.day_length);

            double.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out this.vcap_avg);
            double.TryParse(data[5], NumberStyles.Float, CultureInfo.InvariantCulture, out this.vsol_avg);

            double.TryParse(data[6], NumberStyles.Float, CultureInfo.InvariantCulture, out this.TempAvg);
            double.TryParse(data[7], NumberStyles.Float, CultureInfo.InvariantCulture, out this.TempMax);
            double.TryParse(data[8], NumberStyles.Float, CultureInfo.InvariantCulture, out this.TempMin);
            
            byte.TryParse(data[9], out this.chksum);
            bool.TryParse(data[10], out this.CheckSumOK);
        }

        /**
         * Parses the raw byte array data into usable fields
         * 
         * 
         */
        public void Parse(byte[] str)
        {
            try
            {
                // Unlike the other packets, a type mismatch only sets error and decoding goes on.
                if (str[0] != type) 
                {
                    error = true;
                }

                status = str[1];
                noonTime = TimeSpan.FromSeconds(getuInt(str, 2, false));
                // Two-second units, so 21600 gives 12 hours.
                day_length = TimeSpan.FromSeconds(2 * getuShort(str, 6, false));

                // Capacitor voltage sits at offset 10 and solar at 8, the reverse of the field
                // order in the format line.
                vcap_avg = (double)getuShort(str, 10, false) / 1e3F;
                vsol_avg = (double)getuShort(str, 8, false) / 1e3F;

                // Kept as raw hundredths, not divided, so 2150 stays 2150 rather than 21.50.
                TempAvg = getShort(str, 12, false);    //Returns in hundreths degC
                TempMax = getShort(str, 14, false);
                TempMin = getShort(str, 16, false);

                chksum = getByte(str, 18);

            }
            catch
            {
                // CheckSumOK keeps its earlier value here, while the engineering packets clear it.
                error = true;
                return;
            }

            CheckSumOK = checkSum(str);
        }

        /**
         * Converts the packet to a string for display using spreadsheet editors.
         */
        public override string ToString()
        {
            string output = "";
        
            output += ("SDPT_SAMDAILY,");
            output += (status.ToString() + ",");
            output += (noonTime.ToString() + ",");
            output += (day_length.ToString() + ",");
            // Capacitor voltage is printed with one decimal; solar voltage gets three.
            output += (vcap_avg.ToString("F1", CultureInfo.InvariantCulture) + ",");
            output += (vsol_avg.ToString("F3", CultureInfo.InvariantCulture) + ",");
            output += (TempAvg.ToString("F3", CultureInfo.InvariantCulture) + ",");
            output += (TempMax.ToString("F3", CultureInfo.InvariantCulture) + ",");
            output += (TempMin.ToString("F3", CultureInfo.InvariantCulture) + ",");
            
            output += (chksum.ToString() + ",");
            // Every line ends with a trailing comma, so a split yields an extra empty element.
            output += (CheckSumOK.ToString() + ",");

            return output;
        }//end ToString

    }//end SamDaily class
}
