using System;
using System.Linq;
using System.Globalization;


namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Joins an A packet (time, temperature, axes) and a B packet (magnitude, voltages) into one
    /// record.
    /// </summary>
    public class GeoSNS : Packet
    {
        const string geoSNSFormat = "SDPT_GEOSNS,\"reference date and time\",\"temperature (deg C)\",\"magnetic field X-axis (nT)\",\"magnetic field Y-axis (nT)\",\"magnetic field Z-axis (nT)\",\"magnetic field magnitude (nT)\",\"solar panel voltage (V)\",\"capacitor voltage (V)\"";

        private GeoSNSA packetA;
        private GeoSNSB packetB;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GeoSNS()
        {
            format = geoSNSFormat;
            type = 10;
        }

        public GeoSNS(GeoSNSA partA, GeoSNSB partB)
        {
            packetA = partA;
            packetB = partB;
            format = geoSNSFormat;
            type = 10;
        }


        /// <summary>
        /// Constructs a GeoSNS packet from a string
        /// </summary>
        /// <param name="str"></param>
        public GeoSNS(string[] str)
        {
            format = geoSNSFormat;
            type = 10;
            packetA = new GeoSNSA();
            packetB = new GeoSNSB();
            // Fills both parts from one row in header order; a field that fails to parse keeps its
            // default. ToString writes the time in en-US.
            DateTime.TryParse(str[1], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out packetA.time);
            Double.TryParse(str[2], NumberStyles.Float, CultureInfo.InvariantCulture, out packetA.temp);
            long.TryParse(str[3], out packetA.mag_x);
            long.TryParse(str[4], out packetA.mag_y);
            long.TryParse(str[5], out packetA.mag_z);
            long.TryParse(str[6], out packetB.mag_magnitude);
            ushort.TryParse(str[7], out packetB.voltage_solar);
            ushort.TryParse(str[8], out packetB.voltage_cap);
        }

        public override string ToString()
        {
            // packetA and packetB must be set, or this throws.
            string p = "SDPT_GEOSNS," + packetA.time.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "," + packetA.temp.ToString(CultureInfo.InvariantCulture) + "," + packetA.mag_x + "," + packetA.mag_y + "," +
                packetA.mag_z + "," + packetB.mag_magnitude + "," + packetB.voltage_solar + "," +
                packetB.voltage_cap;
            return p;
        }
    }


    /// <summary>
    /// Class to Parse a packet into GeoSNS Packet A form
    /// </summary>
    public class GeoSNSA : Packet
    {
        public const string geoSNSFormat = "SDPT_GEOSNSA,\"reference date and time\",\"temperature (deg C)\",\"magnetic field X-axis (nT)\",\"magnetic field Y-axis (nT)\",\"magnetic field Z-axis (nT)\"";
        public DateTime time;
        public double temp;
        public long mag_x, mag_y, mag_z;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GeoSNSA()
        {
            format = geoSNSFormat;
            type = 2;
        }

        public GeoSNSA(byte[] str)
        {
            format = geoSNSFormat;
            type = 2;
            Parse(str, 0);
        }

        public GeoSNSA(string[] str)
        {
            format = geoSNSFormat;
            type = 2;
            Parse(str);
        }

        /// <summary>
        /// Parses a packet to turn it into an actual GeoSNSA packet
        /// </summary>
        /// <param name="str"></param>
        /// <param name="i"></param>
        public void Parse(byte[] str, int i)
        {
            if (str[i] != type)
            {
                error = true;
            }
            // The offsets here are fixed and do not add i, so the fields are always read from the
            // start of the array.
            time = start.AddSeconds(getuInt(str, 2, true));
            // Temperature is stored in signed thousandths, so a raw 21500 gives 21.5.
            temp = getInt(str, 6, true) / 1000.0;
            // Each axis is a signed count of 10 nT.
            mag_x = (long)(10 * getShort(str, 10, true));
            mag_y = (long)(10 * getShort(str, 12, true));
            mag_z = (long)(10 * getShort(str, 14, true));
        }

        /// <summary>
        /// Parses a string to turn it into an actual GeoSNSA packet
        /// </summary>
        /// <param name="str"></param>
        public void Parse(string[] str)
        {
            DateTime.TryParse(str[1], out time);
            Double.TryParse(str[2], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);
            long.TryParse(str[3], out mag_x);
            long.TryParse(str[4], out mag_y);
            long.TryParse(str[5], out mag_z);
        }

        public override string ToString()
        {
            return "SDPT_GEOSNSA," + time.ToString(CultureInfo.CreateSpecificCulture("en-US")) + "," + temp.ToString(CultureInfo.InvariantCulture) + "," + mag_x + "," + mag_y + "," + mag_z;
        }
    }

    /// <summary>
    /// Class to parse packets into GeoSNS Packet B form
    /// </summary>
    public class GeoSNSB : Packet
    {
        public const string geoSNSFormat = "SDPT_GEOSNSB,\"magnetic field magnitude (nT)\",\"solar panel voltage (V)\",\"capacitor voltage (V)\"";
        public long mag_magnitude;
        public ushort voltage_solar, voltage_cap;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GeoSNSB()
        {
            format = geoSNSFormat;
            type = 3;
        }

        public GeoSNSB(byte[] str)
        {
            format = geoSNSFormat;
            type = 3;
            Parse(str, 0);
        }

        public GeoSNSB(string[] str)
        {
            format = geoSNSFormat;
            type = 3;
            Parse(str);
        }

        /// <summary>
        /// Parses a string to turn it into an actual GeoSNSB Packet
        /// </summary>
        /// <param name="str"></param>
        public void Parse(string[] str)
        {
            long.TryParse(str[1], out mag_magnitude);
            ushort.TryParse(str[2], out voltage_solar);
            ushort.TryParse(str[3], out voltage_cap);
        }

        /// <summary>
        /// Parses a packet to turn it into an actual GeoSNSB Packet
        /// </summary>
        /// <param name="str"></param>
        /// <param name="i"></param>
        public void Parse(byte[] str, int i)
        {
            if (str[i] != type)
            {
                error = true;
            }
            // Fixed offsets, not shifted by i; the magnitude is stored as a signed count of 10 nT.
            mag_magnitude = 10 * getShort(str, 10, true);
            // Voltages are kept as raw counts, without scaling.
            voltage_solar = getuShort(str, 12, true);
            voltage_cap = getuShort(str, 14, true);
        }

        public override string ToString()
        {
            return "SDPT_GEOSNSB," + mag_magnitude + "," + voltage_solar + "," + voltage_cap;
        }
    }
}
