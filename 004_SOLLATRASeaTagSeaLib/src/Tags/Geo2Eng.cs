/*
 * Decodes a type-13 engineering packet (status, serial number, transmission count, time, voltages,
 * temperature and field magnitude), and turns it into, and back from, one SDPT_GEO2ENG text row.
 * The byte constructors call Parse at offset 0. One of them also stores a signal strength, which
 * neither the header nor ToString carries. Parse reads fixed offsets from i, scales them and sets
 * CheckSumOK. The string-array constructor reads columns 1 to 8 in ToString order and leaves the
 * checksum column unread.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Class to calculate GEO2ENG from on binary packet of data, parse it to current data, save it and print out its content.
    /// </summary>    
    public class Geo2Eng : Packet
    {
        private const string geoFormat = "SDPT_GEO2ENG,\"tag status bitfield\",\"tag serial number\",\"argos transmission number\",\"reference date and time\",\"solar panel voltage daily avg. (V)\",\"capacitor voltage daily avg. (V)\",\"temperature daily avg. (deg C)\",\"magnetic field magnitude daily avg (nT)\",\"checksum OK\"";

        public byte status;
        public int serialNumber;
        public int ArgosTxSn;
        public DateTime receptionTime;
        public double vsol_avg;
        public double vcap_avg;
        public double avgtemp;
        public double avgmag_amplitude;
        /// <summary>
        /// Set only by the two-argument constructor; it is not part of the text row.
        /// </summary>
        public int SignalStrength;

        public Geo2Eng()
        {
            format = geoFormat;
            size = 19;
            error = false;
            type = 13;
            status = 0;
            receptionTime = new DateTime();
            avgtemp = 0;
            avgmag_amplitude = 0;
            vcap_avg = 0;
            vsol_avg = 0;
        }

        public Geo2Eng(byte[] str)
        {
            size = 19;
            error = false;
            type = 13;
            status = 0;
            receptionTime = new DateTime();
            avgtemp = 0;
            avgmag_amplitude = 0;
            vcap_avg = 0;
            vsol_avg = 0;
            format = geoFormat;
            Parse(str, 0);
        }

        /// <summary>
        /// Runs the byte constructor first, so Parse has finished before SignalStrength is stored.
        /// </summary>
        public Geo2Eng(byte[] str, int SignalStrength) : this(str)
        {
            this.SignalStrength = SignalStrength;
        }

        public Geo2Eng(string[] str)
        {
            format = geoFormat;
            type = 13;
            byte.TryParse(str[1], out status);
            int.TryParse(str[2], out serialNumber);
            int.TryParse(str[3], out ArgosTxSn);

            DateTime dt;
            // ToString writes numbers with a decimal point and the time in en-US.
            DateTime.TryParse(str[4], CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out dt);
            receptionTime = dt;

            Double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out vsol_avg);
            Double.TryParse(str[6], NumberStyles.Float, CultureInfo.InvariantCulture, out vcap_avg);
            Double.TryParse(str[7], NumberStyles.Float, CultureInfo.InvariantCulture, out avgtemp);
            Double.TryParse(str[8], NumberStyles.Float, CultureInfo.InvariantCulture, out avgmag_amplitude);
        }


        /// <summary>
        ///  Parse the data to human format
        /// </summary>
        /// <param name="str"></param>
        /// <param name="i"></param>
        public void Parse(byte[] str, int i)
        {
            MemoryStream m = new MemoryStream(str, i, str.Length - i);
            BinaryReader r = new BinaryReader(m);
            // A wrong first byte sets error, and decoding continues anyway.
            if (r.ReadByte() != type)
            {
                error = true;
            }
            status = getByte(str, i + 1);
            // The serial number and the transmission count are both unsigned 16-bit values, so
            // each stays in the range 0 to 65535.
            serialNumber = getuShort(str, i + 2);
            ArgosTxSn = getuShort(str, i + 4);
            // Seconds after the Packet start epoch.
            receptionTime = start.AddSeconds(getuInt(str, i + 6));
            // Both voltages are in millivolts: a raw 12800 gives 12.8 V.
            vsol_avg = getuShort(str, i + 10) * 0.001;
            vcap_avg = getuShort(str, i + 12) * 0.001;
            // Signed hundredths of a degree: a raw 2150 gives 21.5 deg C.
            avgtemp = getShort(str, i + 14) * 0.01;
            try
            {
                // Each count is 10 nT. If this read throws, the magnitude is 0 and Parse returns
                // before the checksum, leaving CheckSumOK as it was.
                avgmag_amplitude = getuShort(str, i + 16) * 10;
            }
            catch (Exception)
            {
                r.Dispose();
                avgmag_amplitude = 0;
                return;
            }

            CheckSumOK = checkSum(str);
            r.Dispose();
        }



        /// <summary>
        /// Uses the same column order as geoFormat. Numbers use invariant culture and the time uses
        /// en-US, matching the string-array constructor, and the row ends with a newline.
        /// </summary>
        public override string ToString()
        {
            string p;
            p = "SDPT_GEO2ENG,";
            p += status + ",";
            p += serialNumber + ",";
            p += ArgosTxSn + ",";
            p += receptionTime.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
            p += vsol_avg.ToString(CultureInfo.InvariantCulture) + ",";
            p += vcap_avg.ToString(CultureInfo.InvariantCulture) + ",";
            p += avgtemp.ToString(CultureInfo.InvariantCulture) + ",";
            p += avgmag_amplitude.ToString(CultureInfo.InvariantCulture) + ",";
            p += CheckSumOK + "\n";
            return p;
        }
    }
}
