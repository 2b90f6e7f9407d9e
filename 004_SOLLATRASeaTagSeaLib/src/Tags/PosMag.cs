/*
 * Decodes a type-22 packet that carries one field-magnitude value and writes it as a one-column
 * SDPT_POSMAG row. Parse takes an unsigned 16-bit count at i+1 without scaling and computes no
 * checksum.
 */
using System;
using System.IO;
using System.Windows;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class PosMag : Packet
    {
        private const string geoFormat = "SDPT_POSMAG,\"magnetic field magnitude daily avg (nT)\"";

        public byte status;
        public DateTime receptionTime;
        public double m_avg;

        public PosMag()
        {
            format = geoFormat;
            size = 19;
            error = false;
            type = 22;
            m_avg = 0;
        }

        public PosMag(byte[] str)
        {
            size = 19;
            error = false;
            type = 22;
            status = 0;
            receptionTime = new DateTime();
            m_avg = 0;
            format = geoFormat;
            Parse(str, 0);
        }
        /// <summary>
        /// Expects the magnitude at index 1, the one column that the header and ToString have.
        /// </summary>
        public PosMag(string[] str)
        {
            format = geoFormat;
            type = 22;
            Double.TryParse(str[1], out m_avg);
        }

        public void Parse(byte[] str, int i)
        {
            MemoryStream m = new MemoryStream(str, i, str.Length - i);
            BinaryReader r = new BinaryReader(m);
            // A wrong type byte sets error; the value is still read.
            if (getByte(str, i) != type)
            {
                error = true;
            }

            // Stored as the raw unsigned count, from 0 to 65535, without the times-ten scale the
            // other packets use for magnitude.
            m_avg = getuShort(str, i + 1);

            r.Dispose();
        }

        public override string ToString()
        {
            string p;
            // Writes the number in the current culture with a CRLF ending. The string-array
            // constructor reads it back with Double.TryParse in the current culture.
            p = "SDPT_POSMAG," + m_avg + "\r\n";
            return p;
        }
    }
}
