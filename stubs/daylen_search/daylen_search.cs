// Stand-in for the day-length latitude search helper that SeaLib's GeoMag.latitudeMatch starts as
// Resources\daylen_search\daylen_search.exe. Arguments: year month day dayLength lon, with the
// day length in hours and the longitude in degrees east, written as GeoMag writes them (the
// current culture's decimal separator). It solves the standard sunrise equation (sun's centre
// 0.833 degrees below the horizon, declination for that date and longitude) for the latitudes
// where the day lasts dayLength, and prints one latitude per line with an invariant decimal point.
using System;
using System.Collections.Generic;
using System.Globalization;

class DaylenSearch
{
    static void Main(string[] args)
    {
        int year = int.Parse(args[0]), month = int.Parse(args[1]), day = int.Parse(args[2]);
        double dayLength = double.Parse(args[3]), lon = double.Parse(args[4]);
        double rad = Math.PI / 180;

        // Solar declination at local noon of the date, from the sunrise equation's solar coordinates.
        double unixDays = (new DateTime(year, month, day, 12, 0, 0) - new DateTime(1970, 1, 1)).TotalDays;
        double n = Math.Round(unixDays + 2440587.5 - 2451545.0 + 0.0008) - lon / 360;
        double M = (357.5291 + 0.98560028 * n) % 360;
        double C = 1.9148 * Math.Sin(M * rad) + 0.02 * Math.Sin(2 * M * rad) + 0.0003 * Math.Sin(3 * M * rad);
        double lambda = (M + C + 180 + 102.9372) % 360;
        double decl = Math.Asin(Math.Sin(lambda * rad) * Math.Sin(23.4397 * rad));

        // sin(h0) = sin(lat) sin(decl) + cos(lat) cos(decl) cos(w0), with w0 the half day as an hour angle.
        double w0 = dayLength / 2 * 15 * rad;
        double a = Math.Sin(decl), b = Math.Cos(decl) * Math.Cos(w0), c = Math.Sin(-0.833 * rad);
        double r = Math.Sqrt(a * a + b * b);
        if (Math.Abs(c / r) > 1)
            return;
        double phase = Math.Atan2(b, a);
        List<string> found = new List<string>();
        foreach (double s in new double[] { Math.Asin(c / r), Math.PI - Math.Asin(c / r) })
        {
            double lat = (s - phase) / rad;
            lat = ((lat + 180) % 360 + 360) % 360 - 180;
            string text = lat.ToString("F2", CultureInfo.InvariantCulture);
            if (lat >= -90 && lat <= 90 && !found.Contains(text))
                found.Add(text);
        }
        foreach (string lat in found)
            Console.WriteLine(lat);
    }
}
