using System;
using System.Linq;
using System.Globalization;
using System.Windows;



namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Class to calculate MODDAILY from on binary packet of data, parse it to current data, save it and print out its content.
    /// </summary>
    public class ModDaily : Packet
    {
        /// <summary>
        /// Header for ToString; the field order differs from the binary layout.
        /// </summary>
        public const string modDailyFormat = "SDPT_MODDAILY,\"checksum OK\",\"tag serial number\",\"tag status bitfield\",\"depth daily avg. (m)\",\"depth daily maximum (m)\",\"depth daily minimum (m)\",\"acceleration delta of magnitude daily average (G)\",\"temperature (deg C)\",\"magnetic field magnitude daily avg (nT)\",\"day length\",\"noon date and time\",\"capacitor voltage daily avg. (V)\",\"solar panel voltage daily avg. (V)\",\"argos transmit day countdown\",\"CDR depth range (m)\"";


        /// <summary>
        /// Status flag value; it is not tested anywhere in this class.
        /// </summary>
        public const byte DSTAT8_NONOON = 1;

        public ushort SN;                   // tag serial number
        public byte status;                 // tag status
        public double depthAvg;             // pressure daily avg. (depth)
        public double depthMax;             // pressure daily maximum (depth)
        public double depthMin;             // pressure daily minimum (depth)
        public double avgTemp;              // daily avg. temperature
        public double accelAvg;             // daily avg. accelleration
        public Int32 avgmag_amplitude;      // daily avg. magnetic field magnitude
        public DateTime noonTime;           // daily estimated
        public UInt32 day_length;           // day length
        public double vcap_avg;				// Voltage Cap Avg
        public double vsol_avg;             // Voltage Solar Avg
        public UInt16 argosDayCountDown;    // Argos day count down
        public byte cdr_depthRange;         // CDR depth range
        public byte chksum;                 // checksum (modulo 256)

        public ModDaily()
        {
            CheckSumOK = false;
            error = false;
            type = 4;
            status = 0;              // tag status bitfield
            day_length = 0;          // Day length
            noonTime = new DateTime();        // Date and Time for noon
            avgTemp = 0;             // daily avg. temperature
            avgmag_amplitude = 0;    // daily avg. magnetic field magnitude
            vcap_avg = 0;            // daily Voltage Cap Avg
            vsol_avg = 0;            // daily Voltage Solar Avg
            depthAvg = 0;            // daily pressure AVG (depth)
            depthMax = 0;            // daily pressure MAX (depth)
            depthMin = 0;            // daily pressure Min (depth)
            accelAvg = 0;            // daily avg. accelleration
            size = 32;
            format = modDailyFormat;
            description = "SeaTag Mod daily packet";
        }

        /// <summary>
        /// Constructor with the variable of byte array
        /// </summary>
        /// <param name="str">It contains ModDaily str</param>
        public ModDaily(byte[] str)
        {
            CheckSumOK = false;
            error = false;
            type = 4;
            status = 0;              // tag status bitfield
            day_length = 0;          // Day length
            noonTime = new DateTime();        // Date and Time for noon
            avgTemp = 0;             // daily avg. temperature
            avgmag_amplitude = 0;    // daily avg. magnetic field magnitude
            vcap_avg = 0;            // daily Voltage Cap Avg
            vsol_avg = 0;            // daily Voltage Solar Avg

            depthAvg = 0;            // daily pressure AVG (depth)
            depthMax = 0;            // daily pressure MAX (depth)
            depthMin = 0;            // daily pressure Min (depth)

            accelAvg = 0;            // daily avg. accelleration
            size = 32;
            format = modDailyFormat;
            description = "SeaTag Mod daily packet";
            Parse(str);
        }
        /// <summary>
        /// Constructor with variable of str
        /// </summary>
        /// <param name="data">It contains ModDaily strs</param>
        public ModDaily(string[] data)
        {
            // Row order follows the header: the checksum flag, then the serial number, status,
            // depths, acceleration and the remaining fields.
            type = 4;

            format = modDailyFormat;
            description = "SeaTag Mod daily packet";
            bool.TryParse(data[1], out CheckSumOK);
            ushort.TryParse(data[2], out SN);
            byte.TryParse(data[3], out status);
            // ToString writes numbers with a decimal point and the time in en-US.
            Double.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out depthAvg);
            Double.TryParse(data[5], NumberStyles.Float, CultureInfo.InvariantCulture, out depthMax);
            Double.TryParse(data[6], NumberStyles.Float, CultureInfo.InvariantCulture, out depthMin);
            Double.TryParse(data[7], NumberStyles.Float, CultureInfo.InvariantCulture, out accelAvg);
            Double.TryParse(data[8], NumberStyles.Float, CultureInfo.InvariantCulture, out avgTemp);
            int.TryParse(data[9], out avgmag_amplitude);
            uint.TryParse(data[10], out day_length);
            DateTime.TryParse(data[11], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out noonTime);
            Double.TryParse(data[12], NumberStyles.Float, CultureInfo.InvariantCulture, out vcap_avg);
            Double.TryParse(data[13], NumberStyles.Float, CultureInfo.InvariantCulture, out vsol_avg);
            ushort.TryParse(data[14], out argosDayCountDown);
            byte.TryParse(data[15], out cdr_depthRange);
        }

        /// <summary>
        /// The 32-byte layout starts with the type byte at 0, and the checksum byte sits at 30.
        /// </summary>
        public void Parse(byte[] str)
        {
            // An array that is too short sets error and returns with the checksum flag left false.
            try
            {
                if (str[0] != type)
                {
                    error = true;
                }

                status = str[1];              // tag status bitfield

                noonTime = start.AddSeconds(getuInt(str, 2));     // Date and Time for noon
                // Two-second units, so a raw 21600 gives 43200 s.
                day_length = (uint)(2 * getuShort(str, 6));             // Day length

                vsol_avg = (getuShort(str, 8)) / 1000.0;          // daily Voltage Solar Avg
                vcap_avg = (getuShort(str, 10)) / 1000.0;         // daily Voltage Cap Avg

                // A signed 24-bit field at offsets 12 to 14 in thousandths; the next field begins
                // at 15.
                avgTemp = (getInt24(str, 12)) / 1000.0;           // daily avg. temperature

                // Signed count of 10 nT; the cast back to Int32 keeps the sign.
                avgmag_amplitude = (getShort(str, 15))*10;        // daily avg. magnetic field magnitude

                accelAvg = (getuShort(str, 17)) / 100.0;          // daily avg. accelleration

                // Depths are signed tenths of a metre, so a raw -25 gives -2.5 m.
                depthAvg = (getShort(str, 19)) / 10.0;            // daily pressure AVG (depth)
                depthMax = (getShort(str, 21)) / 10.0;            // daily pressure MAX (depth)
                depthMin = (getShort(str, 23)) / 10.0;            // daily pressure Min (depth)

                argosDayCountDown = getuShort(str, 25);           // ARGOS day count down

                cdr_depthRange = getByte(str, 27);                // CDR depth range 

                SN = getuShort(str, 28);                          // tag serial number 

                chksum = str[30];
            }
            catch
            {
                error = true;
                return;
            }
            CheckSumOK = checkSum(str);
        }

        public override string ToString()
        {
            string str = "";
            str += "SDPT_MODDAILY,";
            str += CheckSumOK.ToString() + ",";
            str += SN + ",";
            str += status + ",";

            str += depthAvg.ToString("F1", CultureInfo.InvariantCulture) + ",";
            str += depthMax.ToString("F1", CultureInfo.InvariantCulture) + ",";
            str += depthMin.ToString("F1", CultureInfo.InvariantCulture) + ",";
            str += accelAvg.ToString("F3", CultureInfo.InvariantCulture) + ",";

            str += avgTemp.ToString("F3", CultureInfo.InvariantCulture) + ",";
            str += avgmag_amplitude + ",";
            str += day_length + ",";
            str += noonTime.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
            str += vcap_avg.ToString("F3", CultureInfo.InvariantCulture) + ",";
            str += vsol_avg.ToString("F3", CultureInfo.InvariantCulture) + ",";
            str += argosDayCountDown + ",";
            str += cdr_depthRange;
            
            return str;
        }
    }
}
