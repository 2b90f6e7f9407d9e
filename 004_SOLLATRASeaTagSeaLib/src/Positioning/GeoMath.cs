/*
 * Computes the great-circle distance in kilometres between two points given in degrees, using the
 * spherical law of cosines on a 6378 km radius.
 */
using System;

namespace SOLLATRA.SeaTag.SeaLib.Positioning
{
    public class GeoMath
    {
        private const int EARTH_RADIUS = 6378;

        public static double DistLatLon(double latA, double lonA, double latB, double lonB) 
        {
            latA = degTorad(latA);
            lonA = degTorad(lonA);
            latB = degTorad(latB);
            lonB = degTorad(lonB);

            // The sum is the cosine of the central angle; 1 degree along the equator gives 0.01745
            // rad, about 111.3 km.
            return Math.Acos(Math.Cos(latA) * Math.Cos(lonA) * Math.Cos(latB) * Math.Cos(lonB)
                + Math.Cos(latA) * Math.Sin(lonA) * Math.Cos(latB) * Math.Sin(lonB)
               + Math.Sin(latA) * Math.Sin(latB)) * EARTH_RADIUS;
        }

        public static double degTorad(double angle)
        {
            return (angle * Math.PI / 180);
        }
    }
}
