/*
 * Checks longitude from the time of solar noon, both directly and through the daily log-line
 * parser. Also checks great-circle distance on a 6378 km sphere, KML export of a point list, and
 * magnetometer temperature compensation from a table loaded by init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SOLLATRA.SeaTag.SeaLib.Positioning;
using Xunit;

namespace SOLLATRA.Tests
{
    public class PositioningTests
    {
        [Fact]
        public void NoonTimeGivesLongitude()
        {
            // On 11 February solar noon at Greenwich falls near 12:14 UTC (equation of time).
            Assert.InRange(GeoMag.noonToLongitude(new DateTime(2024, 2, 11, 12, 14, 26)), -0.25, 0.25);
            // Five hours later the sun stands over 75 degrees west.
            Assert.InRange(GeoMag.noonToLongitude(new DateTime(2024, 2, 11, 17, 14, 26)), -75.25, -74.75);

            // a daily packet of the log hands the same longitude back
            var coordinate = new KMLCoordinates();
            // processLog fills coordinate through ref and returns text containing the 48000
            // reading with an nT suffix. The longitude matches the direct call for the same noon
            // time.
            string text = GeoMag.processLog("SDPT_PACKET_DAILY,1,2,3,4,5,6,7,8,9,2024-02-11 17:14:26,12:00:00,12345,3300,4000,48000", ref coordinate, 60, -60, 36000);
            Assert.Contains("48000nT", text);
            Assert.InRange(coordinate.Longitude, -75.25, -74.75);
        }

        [Fact]
        public void GreatCircleDistance()
        {
            // Both pairs are 90 degrees of arc apart: along the equator, and from the equator to
            // the pole. That gives 6378·π/2, about 10018.5 km.
            Assert.Equal(6378 * Math.PI / 2, GeoMath.DistLatLon(0, 0, 0, 90), 6);
            Assert.Equal(6378 * Math.PI / 2, GeoMath.DistLatLon(0, 0, 90, 45), 6);
        }

        [Fact]
        public void PointListWritesKmlThatLoads()
        {
            string file = Path.Combine(Path.GetTempPath(), "points-" + Guid.NewGuid() + ".kml");
            var coords = new List<KMLCoordinates>
            {
                new KMLCoordinates(-75.25, 36.5, "day 1", "first", new DateTime(2024, 3, 7)),
                new KMLCoordinates(-74.5, 35.75)
            };
            // Save writes to KMLFileName. The file is parsed in the KML 2.1 namespace and deleted
            // before the assertions.
            var list = new KMLPointList(coords, "Track", "Tag 5") { KMLFileName = file };
            list.Save();

            var doc = new XmlDocument();
            doc.Load(file);
            File.Delete(file);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("k", "http://earth.google.com/kml/2.1");
            XmlNodeList marks = doc.SelectNodes("/k:kml/k:Document/k:Placemark", ns);
            Assert.Equal(2, marks.Count);
            Assert.Equal("Track", doc.SelectSingleNode("/k:kml/k:Document/k:name", ns).InnerText);
            // Coordinates are written as longitude, latitude and altitude 0; the point built
            // without a time gets no TimeStamp.
            Assert.Equal("-75.25,36.5,0", marks[0].SelectSingleNode("k:Point/k:coordinates", ns).InnerText);
            Assert.Equal("2024-03-07", marks[0].SelectSingleNode("k:TimeStamp/k:when", ns).InnerText);
            Assert.Null(marks[1].SelectSingleNode("k:TimeStamp", ns));
        }

        [Fact]
        public void CurveFileLoadsAndCompensatesByWholeDegree()
        {
            // The 201 entries cover whole degrees from -100 to 100, with entry i holding i - 100.
            MagTempCompensation.init();
            Assert.True(MagTempCompensation.initialized);
            for (int i = 0; i < 201; i++)
                Assert.Equal(i - 100, MagTempCompensation.calTable[i].temp);

            // calTable is shared static state, so entry 125 (25 degrees) is restored in finally.
            // The fraction is dropped: 25.7 uses entry 125, giving 1000 × 1.5 = 1500, and 24.9
            // uses entry 124.
            double saved = MagTempCompensation.calTable[125].mult;
            MagTempCompensation.calTable[125].mult = 1.5;
            try
            {
                Assert.Equal(1500, MagTempCompensation.compensate(25.7, 1000));
                Assert.Equal((int)(1000 * MagTempCompensation.calTable[124].mult), MagTempCompensation.compensate(24.9, 1000));
                // outside -100..100 the reading is left as it is
                Assert.Equal(1000, MagTempCompensation.compensate(150, 1000));
            }
            finally
            {
                MagTempCompensation.calTable[125].mult = saved;
            }
        }
    }
}
