/*
 * Decodes a type-15 sensor packet holding a time, a temperature, three magnetic axes and a solar
 * voltage, and converts it to and from one SDPT_GEO2SNS text row. The byte constructor sets
 * defaults and calls Parse at offset 0. The string-array constructor reads columns 1 to 7 in the
 * order ToString writes them. Parse checks the first byte against type, scales each field, and
 * computes CheckSumOK only when every read succeeds.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;


namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Class to calculate GEO2SNS from on binary packet of data, parse it to human format, save it and print out its content.
    /// </summary>
    public class Geo2Sns : Packet
    {
        private const string geoFormat = "SDPT_GEO2SNS,\"tag status bitfield\",\"reference date and time\",\"temperature (deg C)\",\"magnetic field X-axis (nT)\",\"magnetic field Y-axis (nT)\",\"magnetic field Z-axis (nT)\",\"solar panel voltage (V)\",\"checksum OK\"";

        public byte status;
        public DateTime receptionTime;
        /// <summary>
        /// temp is in deg C, and the three axes are in nT after scaling.
        /// </summary>
        public double temp, magX, magY, magZ;
        public double vSolar;

        public Geo2Sns()
        {
            format = geoFormat;
            size = 19;
            error = false;
            type = 15;
            status = 0;
            receptionTime = new DateTime();
            temp = 0;
            magX = 0;
            magY = 0;
            magZ = 0;
            vSolar = 0;
        }

        public Geo2Sns(byte[] str)
        {
            size = 19;
            error = false;
            type = 15;
            status = 0;
            receptionTime = new DateTime();
            temp = 0;
            vSolar = 0;
            magX = 0;
            magY = 0;
            magZ = 0;
            format = geoFormat;
            Parse(str, 0);
        }

        public Geo2Sns(string[] str)
        {
            format = geoFormat;
            type = 15;
            byte.TryParse(str[1], out status);
            DateTime dt;
            // ToString writes the time in en-US.
            DateTime.TryParse(str[2], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out dt);
            receptionTime = dt;
            Double.TryParse(str[3], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);
            Double.TryParse(str[4], NumberStyles.Float, CultureInfo.InvariantCulture, out magX);
            Double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out magY);
            Double.TryParse(str[6], NumberStyles.Float, CultureInfo.InvariantCulture, out magZ);
            Double.TryParse(str[7], NumberStyles.Float, CultureInfo.InvariantCulture, out vSolar);
        }

        /// <summary>
        /// Parse the data to human format
        /// </summary>
        /// <param name="str"></param>
        /// <param name="i"></param>
        public void Parse(byte[] str, int i)
        {
            MemoryStream m = new MemoryStream(str, i, str.Length - i);
            BinaryReader r = new BinaryReader(m);
            // A mismatch only sets error; the fields are decoded anyway.
            if (getByte(str, i) != type)
            {
                error = true;
            }
            status = getByte(str, i + 1);
            // Seconds after the Packet start epoch. The time takes four bytes, so temp starts at
            // i+6.
            receptionTime = start.AddSeconds(getuInt(str, i + 2));
            // Temperature is a signed 32-bit value in thousandths, so a raw 12345 gives 12.345 deg
            // C and a raw -1500 gives -1.5.
            temp = getInt(str, i + 6) * 0.001;
            // Signed counts of 10 nT each: a raw -320 gives -3200 nT.
            magX = getShort(str, i + 10) * 10;
            magY = getShort(str, i + 12) * 10;
            magZ = getShort(str, i + 14) * 10;
            try
            {
                // Millivolts become volts. If this read throws, vSolar keeps its earlier value and
                // Parse returns without computing the checksum.
                vSolar = getuShort(str, i + 16) * 0.001;
            }
            catch (Exception)
            {
                r.Dispose();
                return;
            }

            CheckSumOK = checkSum(str);
            r.Dispose();
        }

        /// <summary>
        /// Numbers use invariant culture and the time uses en-US, as the string-array constructor
        /// reads them; the row ends with a newline.
        /// </summary>
        public override string ToString()
        {
            string p;
            p = "SDPT_GEO2SNS,";
            p += status + ",";
            p += receptionTime.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
            p += temp.ToString(CultureInfo.InvariantCulture) + ",";
            p += magX.ToString(CultureInfo.InvariantCulture) + ",";
            p += magY.ToString(CultureInfo.InvariantCulture) + ",";
            p += magZ.ToString(CultureInfo.InvariantCulture) + ",";
            p += vSolar.ToString(CultureInfo.InvariantCulture) + ",";
            p += CheckSumOK + "\n";
            return p;
        }
    }
}
