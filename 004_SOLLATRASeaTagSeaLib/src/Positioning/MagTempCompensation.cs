namespace SOLLATRA.SeaTag.SeaLib.Positioning
{
    using System;
    using System.IO;

    /// <summary>
    /// Adjust the measured magnetometer values according to ambient
    /// temperature. This is necessary before the positioning step
    /// </summary>
    static public class MagTempCompensation
    {
        static public bool initialized = false;

        public struct calTableEntry
        {
            public int temp;
            public double mult;
        }

        static public calTableEntry[] calTable;

        /// <summary>
        /// Load the calibration file
        /// </summary>
        static public void init() {
            int i = 0;
            // One entry per whole degree from -100 to 100 C. Entries are found by position, not by
            // their temp field, so line n of the file must hold temperature n - 100.
            calTable = new calTableEntry[201];

            try {
                StreamReader rd = new StreamReader("resources/SGEO_StdMagTempCurve.txt");
                while (!rd.EndOfStream)
                {
                    String s = rd.ReadLine();
                    String[] sa = s.Split('\t');
                    // More than 201 lines, or a malformed line, throws and leaves initialized
                    // false. Entries read before that point stay in the table.
                    calTable[i++] = new calTableEntry
                    {
                        temp = Int32.Parse(sa[0]),
                        mult = System.Double.Parse(sa[1], System.Globalization.CultureInfo.InvariantCulture)
                    };
                }
                initialized = true;
            } catch {
                initialized = false;
            }
        }

        /// <summary>
        /// Adjust the measured value based on the temperature.
        /// </summary>
        /// <param name="temp">Temperature in C</param>
        /// <param name="mag">Uncorrected magnetometer value</param>
        /// <returns></returns>
        static public int compensate(double temp, int mag) {
            try {
                // The casts truncate. For example, 23.7 C reads entry 123 (23 C), and 1000 x
                // 1.0234 gives 1023. An index outside 0..200 or an unloaded table returns mag
                // unchanged.
                return (int)(mag * calTable[(int)(temp + 100.0)].mult);
            } catch {
                return mag;
            }
        }
    }
}
