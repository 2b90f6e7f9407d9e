/*
 * Holds a type-5 sensor packet mostly as raw counts and writes it as an SDPT_MODSNS text row,
 * scaling only at output. Parse reads fixed offsets starting at byte 1 and sets CheckSumOK only if
 * every read succeeds; any exception sets error instead. ToString turns the stored seconds into a
 * time using start and turns the accelerations into G; the other fields print as stored.
 */
using System;
using System.Globalization;
using System.Windows;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class ModSNS : Packet
    {
        private const string MODSNS_FORMAT = "SDPT_MODSNS,\"checksum OK\",\"reference date and time\",\"depth (m)\",\"temperature (deg C)\",\"argos transmission number\",\"solar panel voltage (V)\",\"capacitor voltage (V)\",\"magnetic field magnitude (nT)\",\"acceleration X-axis (G)\",\"acceleration Y-axis (G)\",\"acceleration Z-axis (G)\"";

        public UInt32 argosTXSN;
        /// <summary>
        /// Seconds after the Packet start epoch, converted to a time only in ToString.
        /// </summary>
        public UInt32 time;
        public UInt32 depth;
        public double temp;
        public UInt16 solarV;
        public UInt16 capV;
        public UInt32 mag;
        public Int16 accelX;
        public Int16 accelY;
        public Int16 accelZ;

        public ModSNS()
        {
            CheckSumOK = false;
            type = 5;
            argosTXSN = 0;
            time = 0;
            solarV = 0;
            capV = 0;
            temp = 0;
            mag = 0;
            accelX = 0;
            accelY = 0;
            accelZ = 0;
            depth = 0;
            format = MODSNS_FORMAT;
        }

        public ModSNS(byte[] str)
        {
            CheckSumOK = false;
            type = 5;
            argosTXSN = 0;
            time = 0;
            solarV = 0;
            capV = 0;
            temp = 0;
            mag = 0;
            accelX = 0;
            accelY = 0;
            accelZ = 0;
            depth = 0;
            format = MODSNS_FORMAT;
            Parse(str);
        }

        public void Parse(byte[] str)
        {
            try
            {
                // The transmission count is read as four bytes, so the time begins at byte 5.
                argosTXSN = getuInt(str, 1);
                time = getuInt(str, 5);
                solarV = getuShort(str, 9);
                capV = getuShort(str, 11);
                // Signed 24-bit raw count, stored unscaled in a double.
                temp = getInt24(str, 13);
                // Each count is 10 nT: a raw 4200 gives 42000.
                mag = (UInt32)(10 * getuShort(str, 16));
                accelX = getShort(str, 18);
                accelY = getShort(str, 20);
                accelZ = getShort(str, 22);
                // Unsigned 24-bit raw depth count, printed without scaling.
                depth = getuInt24(str, 24);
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
            DateTime t = start.AddSeconds(time);
            string p = "";
            p += "SDPT_MODSNS,";
            p += CheckSumOK.ToString() +  ",";
            p += t.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
            p += depth.ToString() + ",";
            p += temp.ToString() + ",";
            p += argosTXSN.ToString() + ",";
            p += solarV.ToString() + ",";
            p += capV.ToString() + ",";
            p += mag.ToString() + ",";
            // Acceleration counts are 1/256 G each, so a raw 128 prints as 0.5. These values and
            // the other numbers use the current culture.
            p += (accelX / 256.0).ToString() + ",";
            p += (accelY / 256.0).ToString() + ",";
            p += (accelZ / 256.0).ToString();
            
            return p;
        }
    }
}
