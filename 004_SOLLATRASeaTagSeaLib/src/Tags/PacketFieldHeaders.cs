/*
 * Holds the fixed header texts for decoded packet data fields, with one public constant per field.
 * They are grouped loosely by sensor: checksum, transmission counters, time, solar and capacitor
 * voltage, temperature, magnetometer, accelerometer, depth, release, status, histogram and serial
 * number. Each value carries its own surrounding double quotes, so a caller can write it out
 * as-is. Because the members are const, their text is copied into each calling assembly at compile
 * time, so a changed value only takes effect in assemblies rebuilt against this one.
 */
namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    /// <summary>
    /// Packet data string headers as defined in DSSPRO-379.
    /// New DataType
    /// handlers need to define their headers here.
    /// </summary>
    public static class PacketFieldHeaders
    {
        public const string XSUM8 = "\"checksum OK\"";

        /// <summary>
        /// ARGOS_TXSN32 and ARGOS_TXSN16 differ only in their numeric suffix and hold identical
        /// text, so a written header alone does not show which of the two constants produced it.
        /// </summary>
        public const string ARGOS_TXSN32 = "\"argos transmission number\"";
        public const string ARGOS_TXSN16 = "\"argos transmission number\"";
        public const string ARGOS_DDC16 = "\"argos transmit day countdown\"";

        public const string RFSD_TXSN16 = "\"RFSD transmission attempt serial number\"";
        public const string UTC32 = "\"reference date and time\"";
        public const string NOON_UTC32 = "\"noon date and time\"";
        public const string DAYLENGTH16 = "\"day length\"";
        /// <summary>
        /// VSOL24 and VSOL16 share the same text; VSOL8 is told apart only by its "low res"
        /// wording.
        /// </summary>
        public const string VSOL24 = "\"solar panel voltage (V)\"";
        public const string VSOL16 = "\"solar panel voltage (V)\"";
        public const string VSOL8 = "\"solar panel voltage low res (V)\"";
        public const string VSOL_AVG16 = "\"solar panel voltage daily avg. (V)\"";
        public const string VCAP16 = "\"capacitor voltage (V)\"";
        public const string VCAP8 = "\"capacitor voltage low res (V)\"";
        public const string VCAP_AVG16 = "\"capacitor voltage daily avg. (V)\"";
        /// <summary>
        /// TEMP24 and TEMP32 share one text, as do TEMP_AVG24 and TEMP_AVG16.
        /// </summary>
        public const string TEMP24 = "\"temperature (deg C)\"";
        public const string TEMP32 = "\"temperature (deg C)\"";
        public const string TEMP_AVG24 = "\"temperature daily avg. (deg C)\"";
        public const string TEMP_AVG16 = "\"temperature daily avg. (deg C)\"";
        public const string MAG_M16 = "\"magnetic field magnitude (nT)\"";
        public const string MAG_MAVG16 = "\"magnetic field magnitude daily avg (nT)\"";
        public const string MAG_X16 = "\"magnetic field X-axis (nT)\"";
        public const string MAG_Y16 = "\"magnetic field Y-axis (nT)\"";
        public const string MAG_Z16 = "\"magnetic field Z-axis (nT)\"";

        public const string ACCEL_M16 = "\"acceleration magnitude (G)\"";
        public const string ACCEL_X16 = "\"acceleration X-axis (G)\"";
        public const string ACCEL_Y16 = "\"acceleration Y-axis (G)\"";
        public const string ACCEL_Z16 = "\"acceleration Z-axis (G)\"";
        public const string ACCEL_DM8 = "\"acceleration delta of magnitude (G)\"";
        public const string ACCEL_DMAG16 = "\"acceleration delta of magnitude daily average (G)\"";
        public const string AXM8 = "\"acceleration X-axis avg (G)\"";       
        public const string AXS8 = "\"acceleration X-axis std dev (G)\"";
        public const string AYM8 = "\"acceleration Y-axis avg (G)\"";
        public const string AYS8 = "\"acceleration Y-axis std dev (G)\"";
        public const string AZM8 = "\"acceleration Z-axis avg (G)\"";
        public const string AZS8 = "\"acceleration Z-axis std dev (G)\"";
        /// <summary>
        /// GS8 contains a {0} placeholder, so it has to pass through composite formatting with an
        /// index before use; string.Format(GS8, 2) yields the std dev #2 header with its quotes
        /// intact, while unformatted output keeps the braces literally.
        /// </summary>
        public const string GS8 = "\"accleration magnitude std dev #{0} (G)\"";
        public const string GS_SCALE = "\"acceleration resolution (G)\"";

        public const string SFRQ16 = "\"acceleration sample rate (seconds)\"";
        public const string HRA_STAT = "\"HRA Status\"";
        /// <summary>
        /// DEPTH24 and DEPTH16 share text; among the 8-bit daily depth headers, only the "low res"
        /// wording separates them from their 16-bit counterparts.
        /// </summary>
        public const string DEPTH24 = "\"depth (m)\"";
        public const string DEPTH16 = "\"depth (m)\"";
        public const string DEPTH_AVG16 = "\"depth daily avg. (m)\"";
        public const string DEPTH_AVG8 = "\"depth daily avg. low res (m)\"";
        public const string DEPTH_MAX16 = "\"depth daily maximum (m)\"";
        public const string DEPTH_MAX8 = "\"depth daily maximum low res (m)\"";
        public const string DEPTH_MIN16 = "\"depth daily minimum (m)\"";

        public const string CDR_DEPTH_RANGE = "\"CDR depth range (m)\"";
        public const string CDR_DAY_DOWNCOUNTER = "\"CDR release countdown (days)\"";

        /// <summary>
        /// A single header covers the whole status byte; individual bits get no headers of their
        /// own.
        /// </summary>
        public const string DSTAT8 = "\"tag status bitfield\"";

        public const string HST_START_UTC32 = "\"histogram start time\"";
        public const string HST_DUR16 = "\"histogram duration\"";
        public const string HST_DEPTH_MIN16 = "\"first bin depth (m)\"";
        public const string HST_DEPTH_SIZE16 = "\"depth bin size (m)\"";
        public const string HST_ACCEL_MIN16 = "\"first bin acceleration (G)\"";
        public const string HST_ACCEL_SIZE16 = "\"acceleration bin size (G)\"";
        public const string HST_TEMP_MIN16 = "\"first bin temperature (deg C)\"";
        public const string HST_TEMP_SIZE16 = "\"temperature bin size (deg C)\"";
        /// <summary>
        /// BIN_X is a format template like GS8; string.Format(BIN_X, 0) gives the quoted header for
        /// bin #0, so one header is produced per bin index, alongside the separate first-bin and
        /// bin-size headers above.
        /// </summary>
        public const string BIN_X = "\"bin #{0} (% of time)\"";

        public const string SN16 = "\"tag serial number\"";
    }
}
