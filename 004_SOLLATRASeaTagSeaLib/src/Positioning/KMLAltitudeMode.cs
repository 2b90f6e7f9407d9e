namespace SOLLATRA.SeaTag.SeaLib.Positioning
{
    /// <summary>
    /// This enum corresponds to Google KML's AltitudeMode. Values
    /// must match what KML expects exactly.
    /// </summary>
    public enum KMLAltitudeMode : byte
    {
        /// <summary>
        /// Interpret the altitude of the Point as Z values measured from the height of the earth.
        /// </summary>
        Absolute = 0,  // to kml::ALTITUDE_ABSOLUTE
        /// <summary>
        /// Interpret the altitude of the Point as Z values measured from the height of the
        /// ground below it. The ground height is calculated as the point's longitude and
        /// latitude.
        /// </summary>
        ClampToGround = 1,  // ALTITUDE_CLAMP_TO_GROUND,
        /// <summary>
        /// Comparable to ClampToGround with the addition that the underlying ground height
        /// is taken from a sampling instead of based on longitude and latitude.
        /// </summary>
        RelativeToGround = 2  // ALTITUDE_RELATIVE_TO_GROUND
    }
}
