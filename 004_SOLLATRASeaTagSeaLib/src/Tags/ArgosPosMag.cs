/*
 * Holds one record of an Argos position together with a daily average magnetic field magnitude,
 * with the position kept as text and the magnitude as a double. A record is filled either from a
 * byte array, which sets only AvgMag, or from a split text line in the column order of
 * PACKET_FORMAT. ToString writes the fields back out in that same order.
 */
using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class ArgosPosMag : Packet
    {
        private const string PACKET_FORMAT = "SDPT_POSMAG,\"date\",\"latitude\",\"longitude\",\"locationClass\",\"magnetic field magnitude daily avg (nT)\"";
        private const string ARGOSPOSMAG_DESCRIPTION = "Argos position and depth packet";
        private const short PACKET_SIZE = 3;
        private string lat = "";
        private string lon = "";
        private string locationClass = "";
        private string date = "";
        /// <summary>
        /// Set by either Parse overload. It stays 0 when the text field cannot be parsed.
        /// </summary>
        public double AvgMag;


        public ArgosPosMag()
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSMAG_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSMAG;
        }

        public ArgosPosMag(byte[] str)
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSMAG_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSMAG;
            Parse(str);
        }

        /// <summary>
        /// The bytes supply only AvgMag. The date, position and location class come in as strings
        /// and are stored as given.
        /// </summary>
        public ArgosPosMag(byte[] str, string _lat, string _lon, string _locationClass, string _date)
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSMAG_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSMAG;
            Parse(str);
            lat = _lat;
            lon = _lon;
            locationClass = _locationClass;
            date = _date;
        }

        public ArgosPosMag(string[] str)
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSMAG_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSMAG;
            Parse(str);
        }

        public void Parse(byte[] str)
        {
            // Parse(byte[]) sets only this field from getShort(str, 1). The string fields keep
            // whatever values they already had.
            AvgMag = getShort(str, 1);
        }


        /// <summary>
        /// Needs at least six entries, because index 0 is the packet name column; fewer entries
        /// raise IndexOutOfRangeException. If TryParse fails, AvgMag is left at 0 and no exception
        /// is thrown.
        /// </summary>
        public void Parse(string[] str)
        {
            date = str[1];
            lat = str[2];
            lon = str[3];
            locationClass = str[4];
            Double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out AvgMag);
        }

        /// <summary>
        /// Writes the fields in the order Parse(string[]) reads them, after the packet name. For
        /// example, an AvgMag of 48213.456 is written as the last field, 48213.46.
        /// </summary>
        public override String ToString()
        {
            string outputString = "SDPT_POSMAG,";

            outputString = outputString + date + ",";
            outputString = outputString + lat + ",";
            outputString = outputString + lon + ",";
            outputString = outputString + locationClass + ",";
            // Two decimals with a decimal point whatever the culture, so no comma splits the field.
            outputString = outputString + AvgMag.ToString("F2", CultureInfo.InvariantCulture);

            return outputString;
        }
    }
}
