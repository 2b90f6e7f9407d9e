/*
 * Base type and shared helpers for decoded tag packets. The static getters read signed and
 * unsigned 16-, 24- and 32-bit values from a byte array at an offset, big-endian by default and
 * little-endian when bEdian is true. hexStrToBytes turns hex text into such arrays, and checkSum
 * tests a packet's last byte. start anchors the time values seen here as seconds from 1970-01-01
 * UTC. Subclasses set type, size, description and format, getDefinitions gathers the format lines
 * of many subclasses, and Undefined keeps unknown packets as raw bytes.
 */
using System;
using System.Windows;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class Packet
    {
        public const string d = ",";

        public bool error = false;

        public byte type;

        public int size;
        public bool CheckSumOK = true;

        public string description;

        public string format;
        public enum Types
        {
            unknown = 0,
            SDPT_GEODAILY = 0x01,
            SDPT_GEOSNSA = 0x02,
            SDPT_GEOSNSB = 0x03,
            SDPT_MODDAILY = 0x04,
            SDPT_MODSNS = 0x05,
            SDPT_MODSN2 = 0x06,
            SDPT_HST_DEPTH = 0x07,
            SDPT_HST_ACCEL = 0x08,
            SDPT_HST_TEMP = 0x09,
            SDPT_GEOSNS = 0x0A,
            SDPT_MODENG = 0x0B,
            SDPT_POSDPT = 0x0C,
			SDPT_GEO2ENG = 0x0D,
			SDPT_GEO2DAILY = 0x0E,
			SDPT_GEO2SNS = 0x0F,
            SDPT_MODEN2 = 0x10,			
            SDPT_HRA_TS = 0x11,
			SDPT_HRA_GS = 0x12,
			SDPT_HRA_3XMS = 0x13,
            SDPT_MODEN3 = 0x14,
            SDPT_POSDP2 = 0x15,
            SDPT_POSMAG = 0x16,
            SDPT_HRA_HST = 0x17,
            SDPT_SAMDAILY = 0x1a,
        };

        //semi-universal definition start for seatag data. Used mostly for time calcs
        public static DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        /// <summary>
        /// Defaults kept until a subclass sets its own: size 16, placeholder texts and type 0.
        /// </summary>
        public Packet()
        {
            size = 16;
            description = "Description not defined";
            format = "Format not defined";
            type = (byte)0;
            error = false;
        }


        /// <summary>
        /// Each pair of characters becomes one byte, high nibble first: "1F" gives 1 &lt;&lt; 4 |
        /// 15 = 0x1F. Characters above '9' are mapped as if they were 'A' to 'F', and an odd length
        /// throws when the last pair is read.
        /// </summary>
        public static byte[] hexStrToBytes(char[] str)
        {
            byte[] dat = new byte[str.Length / 2];
            byte t = 0;
            for (int j = 0; j < str.Length; j += 2)
            {
                if (str[j] > '9')
                    t = (byte)(str[j] - 'A' + 10);
                else
                    t = (byte)(str[j] - '0');
                t = (byte)(t << 4);
                if (str[j + 1] > '9')
                    t = (byte)(t | (byte)(str[j + 1] - 'A' + 10));
                else
                    t = (byte)(t | (str[j + 1] - '0'));
                dat[(j / 2)] = t;
            }
            return (dat);
        }

        /// <summary>
        /// With bEdian false the first byte is most significant: bytes 01 02 03 04 give 0x01020304,
        /// and with true they give 0x04030201. Four bytes from i must exist.
        /// </summary>
        public static int getInt(byte[] str, int i, bool bEdian = false)
        {
            int x = 0;
            if (bEdian == true)
            {
                x = (int)(str[i] + (str[i + 1] << 8) + (str[i + 2] << 16) + (str[i + 3] << 24));
            }
            else
            {
                x = (int)((str[i] << 24) + (str[i + 1] << 16) + (str[i + 2] << 8) + (str[i + 3]));
            }
            return (x);
        }
        
        /// <summary>
        /// Same byte order as getInt; the int arithmetic is cast to uint in the default unchecked
        /// context, so a leading byte of 0x80 or more yields a value of 2^31 or above.
        /// </summary>
        public static uint getuInt(byte[] str, int i, bool bEdian = false)
        {
            uint x = 0;
            if(bEdian == true){
                x = (uint)(str[i] + (str[i + 1] << 8) + (str[i + 2] << 16) + (str[i + 3] << 24));
            }else{
                x = (uint)((str[i] << 24) + (str[i + 1] << 16) + (str[i + 2] << 8) + (str[i + 3]));
            }
            return (x);
        }
        
        /// <summary>
        /// Reads 3 bytes and sign-extends bit 23: FF FF FE gives 0xFFFFFE, which minus 0x1000000 is
        /// -2.
        /// </summary>
        public static int getInt24(byte[] str, int i, bool bEdian = false)
        {
            int x = 0;
            if (bEdian == true)
            {
                x = (int)(str[i] + (str[i + 1] << 8) + (str[i + 2] << 16));
            }
            else
            {
                x = (int)((str[i] << 16) + (str[i + 1] << 8) + (str[i + 2]));
            }

            if ((x & 0x800000) == 0x800000)//Is this a negative number?
                x += -0x1000000;
            return x;
        }

        /// <summary>
        /// Unsigned 3-byte read with no sign extension: FF FF FE gives 16777214.
        /// </summary>
        public static uint getuInt24(byte[] str, int i, bool bEdian = false)
        {
            uint x = 0;
            if (bEdian == true)
            {
                x = (uint)(str[i] + (str[i + 1] << 8) + (str[i + 2] << 16));
            }
            else
            {
                x = (uint)((str[i] << 16) + (str[i + 1] << 8) + (str[i + 2]));
            }
            return (x);
        }

        public static byte getByte(byte[] str, int i)
        {
            return (str[i]);
        }

        /// <summary>
        /// The 16-bit sum is cast to short, so big-endian FF FE wraps to -2 in the default
        /// unchecked context, while getuShort returns 65534 for the same bytes.
        /// </summary>
        public static short getShort(byte[] str, int i, bool bEdian = false)
        {
            short x = 0;
            if(bEdian == true){
                x = (short)(str[i] + (str[i + 1] << 8));
            }else{
                x = (short)((str[i] << 8) + (str[i + 1]));
            }
            return (x);
        }
        
        public static ushort getuShort(byte[] str, int i, bool bEdian = false)
        {
            ushort x = 0;
            if(bEdian == true){
                x = (ushort)(str[i] + (str[i+1] << 8));
            }else{
                x = (ushort)((str[i] << 8) + (str[i+1]));
            }
            return (x);
        }

       

        /// <summary>
        /// Adds every byte except the last and the one at index 30 into a byte that wraps at 256,
        /// inverts it and compares it with the last byte. For bytes 01 02 FC the sum is 3 and ~3 is
        /// 0xFC, so the check passes. Any exception, such as from an empty or null array, returns
        /// false.
        /// </summary>
        public static bool checkSum(byte[] str)
        {
            try
            {
                byte sum = 0;
                byte count;
                for (count = 0; count < str.Length - 1; count++)
                {
                    if (count == 30) continue;
                    sum += str[count];
                }
                sum = (byte)~(sum);//invert the value
                if (str[str.Length - 1] != sum)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one line per listed packet type by creating a default instance and taking its
        /// format; the output follows the order written here.
        /// </summary>
        public static string getDefinitions()
        {
            string retVal = "";
            ModDaily p1 = new ModDaily();
            retVal += p1.format + "\r\n";

            ModSN2 p1b = new ModSN2();
            retVal += p1b.format + "\r\n";

            ModSNS p1c = new ModSNS();
            retVal += p1c.format + "\r\n";

            Hst_Depth p1d = new Hst_Depth();
            retVal += p1d.format + "\r\n";

            ModEng p1e = new ModEng();
            retVal += p1e.format + "\r\n";

            ArgosPosDepth p1f = new ArgosPosDepth();
            retVal += p1f.format + "\r\n";

            ArgosPosDepth2 p1f2 = new ArgosPosDepth2();
            retVal += p1f2.format + "\r\n";

            ArgosCSVPacket p1f3 = new ArgosCSVPacket();
            retVal += p1f3.format + "\r\n";

            Hst_Accel p1g = new Hst_Accel();
            retVal += p1g.format + "\r\n";
            
            Accel3AxisTS p1h = new Accel3AxisTS();
            retVal += p1h.format + "\r\n";
            
            AccelGforceTS p1i = new AccelGforceTS();
            retVal += p1i.format + "\r\n";
            
            AccelMeanStdTS p1j = new AccelMeanStdTS();
            retVal += p1j.format + "\r\n";

            ModEn3 p1k = new ModEn3();
            retVal += p1k.format + "\r\n";

            Geo2Daily p1l = new Geo2Daily();
            retVal += p1l.format + "\r\n";

            Geo2Sns p1m = new Geo2Sns();
            retVal += p1m.format + "\r\n";

            Geo2Eng p1n = new Geo2Eng();
            retVal += p1n.format + "\r\n";

            PosMag p1o = new PosMag();
            retVal += p1o.format + "\r\n";

            return (retVal);
        }
        

    }


    /// <summary>
    /// Keeps an unrecognised packet as raw bytes, with its type taken from the first byte.
    /// </summary>
    public class Undefined : Packet
    {
        private byte[] data;
        public Undefined(byte[] str)
        {
            // data is a copy, so later changes to str do not affect it.
            type = str[0];
            data = new byte[str.Length];
            str.CopyTo(data, 0);
            description = "Undefined packet type";
            format = "Type,byte 1,byte 2,...,byte n";
        }

        public Undefined()
        {
            description = "Undefined packet type";
            format = "Type,byte 1,byte 2,...,byte n";
        }

        /// <summary>
        /// Prints each byte as a decimal number separated by commas, for example 1,255,0. It reads
        /// data, which only the byte-array constructor sets.
        /// </summary>
        public override string ToString()
        {
            String str = "";
            for (int i = 0; i < data.Length; i++)
            {
                str += data[i];
                if (i < data.Length - 1)//not the last value?
                    str += ",";
            }
            return (str);
        }
    }

}
