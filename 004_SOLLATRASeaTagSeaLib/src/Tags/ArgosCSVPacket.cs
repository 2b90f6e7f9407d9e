/*
 * Holds one row of an Argos CSV export as 28 text fields taken by position. The hex sensor data in
 * the last field is decoded into a typed packet, chosen by its first byte. Failures are swallowed:
 * a short row or bad hex leaves the later fields null and rawDataPacket unset, with no exception.
 * ToString writes the fields back behind the SDPT_ARGOSCSV tag in the header's column order.
 */
using System.Collections.Generic;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class ArgosCSVPacket : Packet
    {
        private const string PACKET_FORMAT = "SDPT_ARGOSCSV,\"programNumber\",\"platformId\",\"platformModel\",\"satellite\",\"duration\",\"bestMsgDate\",\"nBMessage\",\"message120\",\"bestLevel\",\"frequency\",\"locationDate\",\"latitude\",\"longitude\",\"altitude\",\"locationClass\",\"gpsSpeed\",\"gpsHeading\",\"bestDate\",\"compression\",\"type\",\"alarm\",\"concatenated\",\"date\",\"level\",\"doppler\",\"rawData (sensor data in hex)\"";

		/// <summary>
		/// Stays null when the row is short, the hex conversion fails, or the chosen packet's
		/// constructor throws.
		/// </summary>
		public Packet rawDataPacket;
		public string programNumber;
		public string platformId;
		public string platformType;
		public string platformModel;
		public string platformName;
		public string satellite;
		public string bestMsgDate;
		public string duration;
		public string nBMessage;
		public string message120;
		public string bestLevel;
		public string frequency;
		public string locationDate;
		public string latitude;
		public string longitude;
		public string altitude;
		public string locationClass;
		public string gpsSpeed;
		public string gpsHeading;
		public string bestDate;
		public string compression;
		public string aType;
		public string alarm;
		public string concatenated;
		public string date;
		public string level;
		public string doppler;
		public string rawData;

        public ArgosCSVPacket()
        {
			this.format = PACKET_FORMAT;
        }

        public ArgosCSVPacket(List<string> data)
        {
			this.format = PACKET_FORMAT;

			try
			{
				// Positions follow the input row. platformType and platformName are read here, but
				// ToString does not write them.
				programNumber = data[0];
				platformId = data[1];
				platformType = data[2];
				platformModel = data[3];
				platformName = data[4];
				satellite = data[5]; 
				bestMsgDate = data[6]; 
				duration = data[7];
				nBMessage = data[8];
				message120 = data[9];
				bestLevel = data[10]; 
				frequency = data[11]; 
				locationDate = data[12];
				latitude = data[13];
				longitude = data[14]; 
				altitude = data[15]; 
				locationClass = data[16];
				gpsSpeed = data[17];
				gpsHeading = data[18];
				bestDate = data[19];
				compression = data[20];
				aType = data[21];
				alarm = data[22]; 
				concatenated = data[23]; 
				date = data[24];
				level = data[25];
				doppler = data[26];
				rawData = data[27];
				// If rawData is null or the conversion throws, the outer catch ends the
				// constructor with rawDataPacket still null.
				byte[] rawDataBytes = hexStrToBytes(rawData.ToCharArray());
				try
				{
					// The first byte, cast to Packet.Types, picks the decoder. An empty array
					// throws here and is swallowed by the inner catch, and any value not listed
					// falls to Undefined.
					switch ((Packet.Types)rawDataBytes[0])
					{
						case Packet.Types.SDPT_GEODAILY:
							rawDataPacket = new GeoDaily(rawDataBytes);
							break;
						case Packet.Types.SDPT_GEOSNSA:
							rawDataPacket = new GeoSNSA(rawDataBytes);
							break;
						case Packet.Types.SDPT_GEOSNSB:
							rawDataPacket = new GeoSNSB(rawDataBytes);
							break;
						case Packet.Types.SDPT_MODDAILY:
							rawDataPacket = new ModDaily(rawDataBytes);
							break;
						case Packet.Types.SDPT_MODSNS:
							rawDataPacket = new ModSNS(rawDataBytes);
							break;
						case Packet.Types.SDPT_MODSN2:
							rawDataPacket = new ModSN2(rawDataBytes);
							break;
						case Packet.Types.SDPT_HST_DEPTH:
							rawDataPacket = new Hst_Depth(rawDataBytes);
							break;
						case Packet.Types.SDPT_MODENG:
							rawDataPacket = new ModEng(rawDataBytes);
							break;
						case Packet.Types.SDPT_POSDPT:
							// This packet's bytes carry only depth, so latitude, longitude,
							// location class and date are passed in from the CSV columns.
							rawDataPacket = new ArgosPosDepth(rawDataBytes, latitude, longitude, locationClass, date);
							break;
						case Packet.Types.SDPT_HRA_GS:
							rawDataPacket = new AccelGforceTS(rawDataBytes);
							break;
						case Packet.Types.SDPT_HRA_TS:
							rawDataPacket = new Accel3AxisTS(rawDataBytes);
							break;
						case Packet.Types.SDPT_HRA_3XMS:
							rawDataPacket = new AccelMeanStdTS(rawDataBytes);
							break;
						case Packet.Types.SDPT_MODEN3:
							rawDataPacket = new ModEn3(rawDataBytes);
							break;
						case Packet.Types.SDPT_GEO2DAILY:
							rawDataPacket = new Geo2Daily(rawDataBytes);
							break;
						case Packet.Types.SDPT_GEO2ENG:
							rawDataPacket = new Geo2Eng(rawDataBytes);
							break;
						case Packet.Types.SDPT_GEO2SNS:
							rawDataPacket = new Geo2Sns(rawDataBytes);
							break;
						case Packet.Types.SDPT_POSMAG:
							rawDataPacket = new PosMag(rawDataBytes);
							break;
						default:
							rawDataPacket = new Undefined(rawDataBytes);
							break;
					}//end switch(rawBytes[0])
				}//end try to parse raw data
				catch
				{
				}
			}//end try to parse Argos data
			catch
			{
			}
        }//end constructor


        /// <summary>
        /// Converts packet object to a string for display
        /// </summary>
        /// <returns>output: Formatted "CSV" string</returns>
        override public string ToString()
        {
            // Writes 26 values to match the header, with duration before bestMsgDate, the reverse
            // of the input order. Null fields come out as empty text.
            return "SDPT_ARGOSCSV," +
			programNumber + "," +
			platformId + "," +
			platformModel + "," +
			satellite + "," +
			duration + "," +
			bestMsgDate + "," +
			nBMessage + "," +
			message120 + "," +
			bestLevel + "," +
			frequency + "," +
			locationDate + "," +
			latitude + "," +
			longitude + "," +
			altitude + "," +
			locationClass + "," +
			gpsSpeed + "," +
			gpsHeading + "," +
			bestDate + "," +
			compression + "," +
			aType + "," +
			alarm + "," +
			concatenated + "," +
			date + "," +
			level + "," +
			doppler + "," +
			rawData;
        }//end ToString
    }
}
