/*
 * Mutable holder for one point: longitude, latitude and optional altitude, plus a name,
 * description and timestamp, each exposed as a read-write property.
 */
using System;

namespace SOLLATRA.SeaTag.SeaLib.Positioning
{
    public class KMLCoordinates
    {
        /// <summary>
        /// Unset numbers stay 0, so a default point can't be told apart from one at latitude 0,
        /// longitude 0. Unset strings are "" and the timestamp is DateTime.MinValue.
        /// </summary>
        double _Latitude, _Longitude, _Altitude;
        string _Description = "", _Name = "";
        DateTime _Timestamp = new DateTime();

        public KMLCoordinates(){}
        /// <summary>
        /// Every constructor takes longitude first, then latitude; both are double, so swapping
        /// them still compiles.
        /// </summary>
        public KMLCoordinates(double Longitude, double Latitude)
        {
            _Longitude = Longitude;
            _Latitude = Latitude;
        }

        public KMLCoordinates(double Longitude, double Latitude, string Name, string Description)
        {
            _Longitude = Longitude;
            _Latitude = Latitude;
            _Name = Name;
            _Description = Description;
        }

        public KMLCoordinates(double Longitude, double Latitude, string Name, string Description, DateTime TimeStamp)
        {
            _Longitude = Longitude;
            _Latitude = Latitude;
            _Name = Name;
            _Description = Description;
            _Timestamp = TimeStamp;
        }

        /// <summary>
        /// Name and Description stay "" with this overload.
        /// </summary>
        public KMLCoordinates(double Longitude, double Latitude, double Altitude)
        {
            _Longitude = Longitude;
            _Latitude = Latitude;
            _Altitude = Altitude;
        }

        public string Description { get { return _Description; } set { _Description = value; } }
        public DateTime TimeStamp { get { return _Timestamp; } set { _Timestamp = value; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public double Latitude { get { return _Latitude; } set { _Latitude = value; } }
        public double Longitude { get { return _Longitude; } set { _Longitude = value; } }
        public double Altitude { get { return _Altitude; } set { _Altitude = value; } }
    }
}
