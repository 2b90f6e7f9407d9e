using System;
using System.Globalization;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
	/// <summary>
	/// Depth packet that takes its position, class and date from the Argos row rather than from the
	/// bytes.
	/// </summary>
	public class ArgosPosDepth : Packet
	{
		private const string PACKET_FORMAT = "SDPT_POSDPT,\"date\",\"latitude\",\"longitude\",\"locationClass\",\"depth daily avg. (m)\"";
		private const string ARGOSPOSDEPTH_DESCRIPTION = "Argos position and depth packet";
		private const short PACKET_SIZE = 3;

		string lat = "";
		string lon = "";
		string locationClass = "";
		public double depth;
		string date = "";

        /**
         * Parameterless constructor.
         */
        public ArgosPosDepth()
        {
			this.format = PACKET_FORMAT;
			this.size = PACKET_SIZE;
			this.description = ARGOSPOSDEPTH_DESCRIPTION;
            this.type = 12;
        }//end constructor

        /**
         * Constructor with byte array.  Parses the input.
         * String is assumed to have correct size and contents as required by this.size and this.type.
         * @param str  Array containing packet data
         */
        public ArgosPosDepth(byte[] str)
        {
			this.format = PACKET_FORMAT;
			this.size = PACKET_SIZE;
			this.description = ARGOSPOSDEPTH_DESCRIPTION;
            this.type = 12;
            Parse(str);
        }// end constructor

        /// <summary>
        /// Constructor with raw byte array and text lat/lon/class.
        /// </summary>
        /// <param name="str">str.  Contains packet data</param>
        public ArgosPosDepth(byte[] str, string _lat, string _lon, string _locationClass, string _date)
        {
			this.format = PACKET_FORMAT;
			this.size = PACKET_SIZE;
			this.description = ARGOSPOSDEPTH_DESCRIPTION;
            this.type = 12;
            // The text fields are set after Parse, so anything Parse had set would be overwritten.
            Parse(str);
			this.lat = _lat;
			this.lon = _lon;
			this.locationClass = _locationClass;
			this.date = _date;
        }

        /**
         * Constructor with CSV string array.  
         * 
         * The 1st element of the array must be the header (the 1st element is ignored).
         * The 2nd element must be the reference date of the tag
         * The 3rd element must be the latitude (in decimal degrees)
         * The 4th element must be the longitude (in decimal degrees)
         * The 5th element must be the Argos location class (0, 1, 2, 3)
         * The 6th element must be the daily average depth
         * 
         * @param str  Array containing packet data
         */
        public ArgosPosDepth(string[] str)
        {
			this.format = PACKET_FORMAT;
			this.size = PACKET_SIZE;
			this.description = ARGOSPOSDEPTH_DESCRIPTION;
            this.type = 12;
            Parse(str);
        }//end constructor

        /// <summary>
        /// Method to parse a byte array
        /// </summary>
        /// <param name="str">byte array containing tag data</param>
        public void Parse(byte[] str)
        {
			// Signed tenths of a metre from offset 1, so 456 gives 45.6 m; no type or checksum
			// check is made.
			depth = (double)getShort(str, 1, false) * 1e-1;
		}//end Parse

        /// <summary>
        /// Method to parse a string array (identical format to the Argos daily CSV output file)
        /// </summary>
        /// <param name="str">packet in string format</param>
        public void Parse(string[] str)
        {
			// Elements 1 to 4 are taken as text without checking; fewer than 6 elements throws.
			this.date = str[1];
			this.lat = str[2];
			this.lon = str[3];
			this.locationClass = str[4];
            // The depth has a decimal point, as ToString writes it, whatever the culture.
            double.TryParse(str[5], NumberStyles.Float, CultureInfo.InvariantCulture, out depth);
		}//end Parse

        /// <summary>
        /// Returns the formatted string used in XL reports
        /// </summary>
        /// <returns>"SDPT_POSDPT,date,latitude,longitude,locationClass,depth"</returns>
        public override string ToString()
        {
			string output = "SDPT_POSDPT,";
			output += this.date + ",";
			output += this.lat + ",";
			output += this.lon + ",";
			output += this.locationClass + ",";
			// Trailing comma after depth, as in SamDaily.
			output += depth.ToString("F2", CultureInfo.InvariantCulture) + ",";
			return output;
        }//end ToString
    }
}
