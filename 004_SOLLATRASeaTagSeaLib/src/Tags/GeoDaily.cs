/*
 * Decodes a type-1, 16-byte daily packet and converts it to and from an SDPT_GEODAILY text row.
 * Parse sets no CheckSumOK, and both voltages stay as raw unsigned counts with no scaling. The
 * string-array constructor reads the columns in the order ToString writes them: status, day
 * length, noon time, temperature, magnitude, then the two voltages.
 */
using System;
using System.Globalization;


namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class GeoDaily : Packet
    {
        private const string geoFormat = "SDPT_GEODAILY,\"tag status bitfield\",\"day length\",\"noon date and time\",\"temperature daily avg. (deg C)\",\"magnetic field magnitude (nT)\",\"capacitor voltage daily avg. (V)\",\"solar panel voltage daily avg. (V)\"";

        public byte status;
        public DateTime noonTime;
        public TimeSpan dayLength;
        public double avgtemp;
        public ushort vcap_avg;
        public ushort vsol_avg;
        public int avgmag_amplitude;

        public GeoDaily()
        {
            format = geoFormat;
            size = 16;
            error = false;
            type = 1;
            status = 0;
            noonTime = new DateTime();
            avgtemp = 0;
            avgmag_amplitude = 0;
            vcap_avg = 0;
            vsol_avg = 0;
        }

        public GeoDaily(byte[] str)
        {
            size = 16;
            error = false;
            type = 1;
            status = 0;
            noonTime = new DateTime();
            avgtemp = 0;
            avgmag_amplitude = 0;
            vcap_avg = 0;
            vsol_avg = 0;
            format = geoFormat;
            Parse(str, 0);
        }

        /// <summary>
        /// Parses with the current culture; a value that fails to parse keeps its default.
        /// </summary>
        public GeoDaily(string[] str)
        {
            format = geoFormat;
            type = 1;
            byte.TryParse(str[1], out status);
            TimeSpan.TryParse(str[2], out dayLength);
            DateTime.TryParse(str[3], out noonTime);
            Double.TryParse(str[4], out avgtemp);
            int.TryParse(str[5], out avgmag_amplitude);
            ushort.TryParse(str[6], out vcap_avg);
            ushort.TryParse(str[7], out vsol_avg);

        }

        public void Parse(byte[] str, int i)
        {
            // A wrong type byte sets error, and decoding continues.
            if (str[i] != type)
            {
                error = true;
            }
            status = str[i + 1];
            // The raw value is whole seconds here, not the two-second units that Geo2Daily uses.
            dayLength = new TimeSpan(0, 0, (int)getuShort(str, i + 2, true));
            vcap_avg = getuShort(str, i + 4, true);
            noonTime = start.AddSeconds(getuInt(str, i + 6, true));
            // Signed hundredths of a degree: a raw 1825 gives 18.25 deg C.
            avgtemp = getShort(str, i + 10, true) / 100.0;
            vsol_avg = getuShort(str, i + 12, true);
            // The count is signed and each unit is 10 nT, so the result can be negative.
            avgmag_amplitude = getShort(str, i + 14, true) * 10;
        }

        public override string ToString()
        {
            // dayLength is written in TimeSpan form, such as 12:00:00, which the string-array
            // constructor reads back with TimeSpan.TryParse. avgtemp is written in the current
            // culture.
            return "SDPT_GEODAILY," + status + "," + dayLength + "," + noonTime.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "," + avgtemp + "," + avgmag_amplitude + "," + vcap_avg + "," + vsol_avg;
        }
    }
}
