/*
 * Decodes a type-14 daily summary packet into scaled values, and turns it into, and back from, one
 * SDPT_GEO2DAILY text row whose columns follow geoFormat. The byte constructor sets type and size
 * and then calls Parse at offset 0. The string-array constructor reads the columns that ToString
 * writes, skipping index 0, which holds the tag name. Parse scales the raw fields with the Packet
 * helpers and the start epoch, then sets CheckSumOK. A field that fails to parse from text keeps
 * its default value.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Class to calculate GEO2DAILY from on binary packet of data, parse it to readable and print out its content.
    /// </summary>
    public class Geo2Daily : Packet
    {
        /// <summary>
        /// Header row; its column order matches ToString and the string-array constructor.
        /// </summary>
        private const string geoFormat = "SDPT_GEO2DAILY,\"tag status bitfield\",\"day length\",\"capacitor voltage daily avg. (V)\",\"noon date and time\",\"temperature daily avg. (deg C)\",\"solar panel voltage (V)\",\"magnetic field magnitude (nT)\",\"argos transmission number\",\"checksum OK\"";

        public byte status;
        public DateTime noonTime;
        public TimeSpan dayLength;
        public double avgtemp;
        public double vcap_avg;
        public double vsol_avg;
        public double avgmag_amplitude;
        public ushort argosTxSns;

        public Geo2Daily()
        {
            format = geoFormat;
            size = 19;
            error = false;
            type = 14;
            status = 0;
            noonTime = new DateTime();
            avgtemp = 0;
            avgmag_amplitude = 0;
            vcap_avg = 0;
            vsol_avg = 0;
        }

        public Geo2Daily(byte[] str)
        {
            size = 19;
            error = false;
            type = 14;
            status = 0;
            noonTime = new DateTime();
            avgtemp = 0;
            avgmag_amplitude = 0;
            vcap_avg = 0;
            vsol_avg = 0;
            format = geoFormat;
            Parse(str, 0);
        }

        public Geo2Daily(string[] str)
        {
            format = geoFormat;
            type = 14;
            byte.TryParse(str[1], out status);
            int sec;
            // ToString writes dayLength as a plain count of seconds, so an integer is tried first.
            // Text in TimeSpan form such as 12:00:00 is tried next, and anything else gives zero.
            if (Int32.TryParse(str[2], out sec))
            {
                dayLength = new TimeSpan(0, 0, sec);
            }
            else
            {
                TimeSpan t;
                if(TimeSpan.TryParse(str[2], out t))
                    dayLength = t;
                else
                    dayLength = TimeSpan.FromSeconds(0.0);
            }
            // ToString writes numbers with a decimal point and the time in en-US.
            Double.TryParse(str[3], NumberStyles.Float, CultureInfo.InvariantCulture, out vcap_avg);
            DateTime.TryParse(str[4], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out noonTime);
            Double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out avgtemp);
            Double.TryParse(str[6], NumberStyles.Float, CultureInfo.InvariantCulture, out vsol_avg);
            Double.TryParse(str[7], NumberStyles.Float, CultureInfo.InvariantCulture, out avgmag_amplitude);
            
            ushort.TryParse(str[8], out argosTxSns);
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
            // A first byte other than type sets error but does not stop decoding; every field is
            // still read.
            if (r.ReadByte() != type)
            {
                error = true;
            }
            status = getByte(str, i + 1);
            // Raw units are two seconds each: a raw 21600 gives 43200 s, which is twelve hours.
            dayLength = new TimeSpan(0, 0, getuShort(str, i + 2) * 2);
            // Millivolt counts become volts: a raw 3300 gives 3.3 V. The solar voltage at i+12
            // uses the same scale.
            vcap_avg = getuShort(str, i + 4) * 0.001;
            // Seconds counted from the start epoch of Packet.
            noonTime = start.AddSeconds(getuInt(str, i + 6));
            // Signed hundredths of a degree: a raw -150 gives -1.5 deg C.
            avgtemp = getShort(str, i + 10) * 0.01;
            vsol_avg = getuShort(str, i + 12) * 0.001;
            // Each count is 10 nT: a raw 4500 gives 45000 nT.
            avgmag_amplitude = getuShort(str, i + 14) * 10;
            try //as argos transmission was added later
            {
                // If this read throws, argosTxSns becomes 0 and Parse returns before the checksum,
                // so CheckSumOK keeps its earlier value.
                argosTxSns = getuShort(str, i + 16);
            }
            catch (Exception)
            {
                r.Dispose();
                argosTxSns = 0;
                return;
            }

            CheckSumOK = checkSum(str);
            r.Dispose();
        }

        /// <summary>
        /// Writes the columns in header order, with numbers in invariant culture and the time in
        /// en-US, which is what the string-array constructor expects. The row ends with a newline.
        /// </summary>
        public override string ToString()
        {
            string p;
            p = "SDPT_GEO2DAILY,";
            p += status + ",";
            p += dayLength.TotalSeconds + ",";
            p += vcap_avg.ToString(CultureInfo.InvariantCulture) + ",";
            p += noonTime.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
            p += avgtemp.ToString(CultureInfo.InvariantCulture) + ",";
            p += vsol_avg.ToString(CultureInfo.InvariantCulture) + ",";
            p += avgmag_amplitude.ToString(CultureInfo.InvariantCulture) + ",";
            p += argosTxSns + ",";
            p += CheckSumOK + "\n";
            return p;
        }
    }
}
