/*
 * Holds one position-and-depth record and writes it as a CSV row. The record is filled either from
 * a binary payload, which carries only the two depths, or from a split CSV row laid out as in
 * PACKET_FORMAT. With a binary payload, the date and position can be supplied through the
 * five-argument constructor. ToString writes the fields in the same order that Parse(string[])
 * reads them, so a printed row can be split and read back.
 */
using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class ArgosPosDepth2 : Packet
    {
        private const string PACKET_FORMAT = "SDPT_POSDP2,\"date\",\"latitude\",\"longitude\",\"locationClass\",\"depth daily avg. low res (m)\",\"depth daily maximum low res (m)\"";
        private const string ARGOSPOSDEPTH_DESCRIPTION = "Argos position and depth packet";
        private const short PACKET_SIZE = 3;
        /// <summary>
        /// These start empty, so a record built from bytes alone prints empty date and position
        /// fields.
        /// </summary>
        private string lat = "";
        private string lon = "";
        private string locationClass = "";
        private string date = "";
        public double AverageDepth;
        public double MaxDepth;


        public ArgosPosDepth2()
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSDEPTH_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSDPT;
        }

        public ArgosPosDepth2(byte[] str)
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSDEPTH_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSDPT;
            Parse(str);
        }

        /// <summary>
        /// The binary payload carries no date or position, so the caller supplies them.
        /// Parse(byte[]) sets only the depths, so it does not matter that it runs first.
        /// </summary>
        public ArgosPosDepth2(byte[] str, string _lat, string _lon, string _locationClass, string _date)
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSDEPTH_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSDPT;
            Parse(str);
            lat = _lat;
            lon = _lon;
            locationClass = _locationClass;
            date = _date;
        }

        public ArgosPosDepth2(string[] str)
        {
            format = PACKET_FORMAT;
            size = PACKET_SIZE;
            description = ARGOSPOSDEPTH_DESCRIPTION;
            type = (byte)Packet.Types.SDPT_POSDPT;
            Parse(str);
        }

        public void Parse(byte[] str)
        {
            // The depths are the raw getByte results at offsets 1 and 2; offset 0 is not read and
            // no scaling is applied here.
            AverageDepth = getByte(str, 1);
            MaxDepth = getByte(str, 2);
        }


        /// <summary>
        /// str[0] is the leading tag and is skipped. Fields 1 to 6 follow PACKET_FORMAT, so an
        /// array with fewer than 7 elements throws IndexOutOfRangeException.
        /// </summary>
        public void Parse(string[] str)
        {
            date = str[1];
            lat = str[2];
            lon = str[3];
            locationClass = str[4];
            // The invariant culture reads "12.5" as 12.5 whatever the machine's locale is. A value
            // that does not parse leaves 0, because TryParse sets its out argument to 0 on
            // failure.
            Double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out AverageDepth);
            Double.TryParse(str[6], NumberStyles.Float, CultureInfo.InvariantCulture, out MaxDepth);
        }

        public override String ToString()
        {
            // For example, depths 12.5 and 40 end the row with "12.50,40.00,". Splitting that row
            // on commas yields an empty eighth element, which Parse(string[]) ignores.
            string outputString = "SDPT_POSDP2,";

            outputString = outputString + date + ",";
            outputString = outputString + lat + ",";
            outputString = outputString + lon + ",";
            outputString = outputString + locationClass + ",";
            outputString = outputString + AverageDepth.ToString("F2", CultureInfo.InvariantCulture) + ",";
            outputString = outputString + MaxDepth.ToString("F2", CultureInfo.InvariantCulture) + ",";

            return outputString;
        }
    }
}
