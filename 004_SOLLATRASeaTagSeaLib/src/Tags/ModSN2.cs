/*
 * Decodes a sensor packet holding a transmission count, time, depth, voltages, temperature, and
 * three-axis magnetic and acceleration readings, and converts it to and from an SDPT_MODSN2 text
 * row. Parse reads fixed offsets starting at byte 1 and does not check byte 0; only the
 * string-array constructor sets type, to 6. temp is held in thousandths of a degree on every path:
 * Parse stores the raw count, the string constructor multiplies by 1000, and ToString divides by
 * 1000. The byte constructor keeps the input array in dataStr after parsing.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;



namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Class to parse MODSNS2 packets into current data.
    /// </summary>

    public class ModSN2 : Packet
    {
        public UInt16 argosTXSN;
        public DateTime time;
        public double solarV;
        public double solarV8;
        public double capV;
        /// <summary>
        /// Thousandths of a degree, not degrees.
        /// </summary>
        public double temp;
        public Int32 magX;
        public Int32 magY;
        public Int32 magZ;
        public double accelX;
        public double accelY;
        public double accelZ;
        public double accelDM;
        public double depth;

        /// <summary>
        /// The array passed to the byte constructor, kept by reference after Parse.
        /// </summary>
        private byte[] dataStr;
        String modSN2Format = "SDPT_MODSN2,\"checksum OK\",\"argos transmission number\",\"reference date and time\",\"depth (m)\",\"solar panel voltage (V)\",\"capacitor voltage low res (V)\",\"temperature (deg C)\",\"magnetic field X-axis (nT)\",\"magnetic field Y-axis (nT)\",\"magnetic field Z-axis (nT)\",\"acceleration X-axis (G)\",\"acceleration Y-axis (G)\",\"acceleration Z-axis (G)\",\"acceleration delta of magnitude daily average (G)\",\"solar panel voltage low res (V)\"";

        public ModSN2()
        {
            CheckSumOK = false;
            format = modSN2Format; 
        }

        public ModSN2(byte[] str)
        {
            CheckSumOK = false;
            format = modSN2Format;
            Parse(str);
            dataStr = str;
        }

        public ModSN2(string[] s)
        {
            type = 6;
            format = modSN2Format;
            // Row order follows the header and ToString: the checksum flag first, numbers with a
            // decimal point and the time in en-US.
            bool.TryParse(s[1], out CheckSumOK);
            UInt16.TryParse(s[2], out argosTXSN);
            DateTime.TryParse(s[3], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out time);
            Double.TryParse(s[4], NumberStyles.Float, CultureInfo.InvariantCulture, out depth);
            Double.TryParse(s[5], NumberStyles.Float, CultureInfo.InvariantCulture, out solarV);
            Double.TryParse(s[6], NumberStyles.Float, CultureInfo.InvariantCulture, out capV);
            Double.TryParse(s[7], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);
            // The row holds degrees; temp keeps thousandths, as Parse reads them.
            temp *= 1000.0;
            Int32.TryParse(s[8], out magX);
            Int32.TryParse(s[9], out magY);
            Int32.TryParse(s[10], out magZ);
            Double.TryParse(s[11], NumberStyles.Float, CultureInfo.InvariantCulture, out accelX);
            Double.TryParse(s[12], NumberStyles.Float, CultureInfo.InvariantCulture, out accelY);
            Double.TryParse(s[13], NumberStyles.Float, CultureInfo.InvariantCulture, out accelZ);
            Double.TryParse(s[14], NumberStyles.Float, CultureInfo.InvariantCulture, out accelDM);
            Double.TryParse(s[15], NumberStyles.Float, CultureInfo.InvariantCulture, out solarV8);
        }

        public void Parse(byte[] str)
        {
            try
            {
                // Byte 0 is skipped. The transmission count starts at byte 1 and the time at byte
                // 3.
                argosTXSN = getuShort(str, 1);
                UInt32 time2 = getuInt(str, 3);
                time = start.AddSeconds(time2);
                // Unsigned 24-bit microvolts: a raw 3300000 gives 3.3 V.
                solarV = (getuInt24(str, 7)) / 1000000.0;  // daily Voltage Solar Avg
                // One byte in steps of 16 mV: a raw 200 gives 3.2 V. solarV8 at byte 31 uses the
                // same scale.
                capV = (str[10] * 16) / 1000.0;            // daily Voltage Cap Avg

                // Kept as the raw signed count. ToString divides by 1000, so a raw 21500 prints as
                // 21.500.
                temp = getInt24(str, 11);                        // temperature from 24bit number

                magX = (Int32)(10 * getShort(str, 14));        // daily avg. magnetic field X
                magY = (Int32)(10 * getShort(str, 16));        // daily avg. magnetic field Y
                magZ = (Int32)(10 * getShort(str, 18));        // daily avg. magnetic field Z

                // Signed thousandths of a G: a raw -981 gives -0.981 G.
                accelX = (getShort(str, 20)) / 1000.0;          // daily avg. acceleration X
                accelY = (getShort(str, 22)) / 1000.0;          // daily avg. acceleration Y
                accelZ = (getShort(str, 24)) / 1000.0;          // daily avg. acceleration Z

                accelDM = (str[26]) / 100.0;                    // daily accelleration delta of magnitude

                // Signed 24-bit hundredths of a metre: a raw 1234 gives 12.34 m.
                depth = (getInt24(str, 27)) / 100.0;            // daily pressure AVG (depth)
            }
            catch
            {
                // Any exception in the block above sets error and returns, so solarV8 and
                // CheckSumOK are left untouched.
                error = true;
                return;
            }
            try
            {
                // When byte 31 exists, CheckSumOK is set to true without calling checkSum;
                // checkSum runs only when this read throws.
                solarV8 = (str[31] * 16) / 1000.0;            // daily Voltage Solar Avg
                CheckSumOK = true;
            }
            catch
            {
                CheckSumOK = checkSum(str);
            }
        }
        /// <summary>
        /// The columns follow the header, starting with the checksum flag. The row ends with a
        /// comma after solarV8 and has no newline.
        /// </summary>
        public override string ToString()
        {
            string p = "";
            p += "SDPT_MODSN2,";
            p += CheckSumOK.ToString() + ",";
            p += argosTXSN + ",";
            p += time.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
            p += depth.ToString("F2", CultureInfo.InvariantCulture) + ",";
            p += solarV.ToString("F6", CultureInfo.InvariantCulture) + ",";
            p += capV.ToString("F3", CultureInfo.InvariantCulture) + ",";
            p += (temp / 1000.0).ToString("F3", CultureInfo.InvariantCulture) + ",";
            p += magX + ",";
            p += magY + ",";
            p += magZ + ",";

            p += accelX.ToString("F3", CultureInfo.InvariantCulture) + ",";
            p += accelY.ToString("F3", CultureInfo.InvariantCulture) + ",";
            p += accelZ.ToString("F3", CultureInfo.InvariantCulture) + ",";
            p += accelDM.ToString("F3", CultureInfo.InvariantCulture) + ",";
            p += solarV8.ToString("F3", CultureInfo.InvariantCulture) + ",";
            return p;
        }
    }
}
