/*
 * Builds raw tag packets byte by byte and checks that each Packet subclass decodes them, verifies
 * checksums and writes text that its string constructor reads back unchanged. Put writes integers
 * in either byte order, Sealed sets the checksum byte, and ArgosRow fakes a 28-column Argos CSV
 * record whose last column holds the raw hex. Packet times are seconds since Packet.start, which
 * Seconds computes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLATRA.SeaTag.SeaLib.Tags;
using Xunit;

namespace SOLLATRA.Tests
{
    public class PacketTests
    {
        static readonly DateTime Noon = new DateTime(2024, 3, 7, 12, 5, 0, DateTimeKind.Utc);
        static uint Seconds(DateTime t) { return (uint)(t - Packet.start).TotalSeconds; }

        /// <summary>
        /// Writes the low count bytes of value at offset at. For example, 1234 (0x04D2) in 2 bytes
        /// is D2 04 little-endian and 04 D2 big-endian. Negative values come out in two's
        /// complement.
        /// </summary>
        static void Put(byte[] b, int at, long value, int count, bool littleEndian)
        {
            for (int i = 0; i < count; i++)
                b[littleEndian ? at + i : at + count - 1 - i] = (byte)(value >> (8 * i));
        }

        /// <summary>The checksum rule of Packet.checkSum: byte 30 is left out, the last byte holds the inverted sum.</summary>
        static byte[] Sealed(byte[] b)
        {
            // The byte sum wraps modulo 256.
            byte sum = 0;
            for (int i = 0; i < b.Length - 1; i++)
                if (i != 30) sum += b[i];
            b[b.Length - 1] = (byte)~sum;
            return b;
        }

        /// <summary>
        /// Columns 0–26 hold placeholders f0..f26. Columns 13, 14, 16 and 24 are given values that
        /// reappear in the position packets' text, and the raw hex becomes column 27.
        /// </summary>
        static List<string> ArgosRow(string rawHex)
        {
            var row = new List<string>();
            for (int i = 0; i < 27; i++)
                row.Add("f" + i);
            row[13] = "36.5";
            row[14] = "-75.25";
            row[16] = "2";
            row[24] = "2024-03-07 12:00:00";
            row.Add(rawHex);
            return row;
        }

        [Fact]
        public void ArgosCsvRowIsDecodedByItsRawDataType()
        {
            // Type 1, little-endian: 43200 at 2 is expected as a 12-hour day length, 1234 at 10 as
            // 12.34 and 4800 at 14 as 48000.
            var b = new byte[16];
            b[0] = 1;
            Put(b, 2, 43200, 2, true);
            Put(b, 6, Seconds(Noon), 4, true);
            Put(b, 10, 1234, 2, true);
            Put(b, 14, 4800, 2, true);
            // BitConverter separates the hex pairs with dashes; removing them gives the plain hex
            // the row carries.
            var row = new ArgosCSVPacket(ArgosRow(BitConverter.ToString(b).Replace("-", "")));

            var daily = Assert.IsType<GeoDaily>(row.rawDataPacket);
            Assert.Equal(TimeSpan.FromHours(12), daily.dayLength);
            Assert.Equal(Noon, daily.noonTime);
            Assert.Equal(12.34, daily.avgtemp, 3);
            Assert.Equal(48000, daily.avgmag_amplitude);
            Assert.StartsWith("SDPT_ARGOSCSV,f0,f1,", row.ToString());
        }

        [Fact]
        public void ArgosCsvRowDispatchesPositionsAndKeepsUnknownTypes()
        {
            var depth = new ArgosCSVPacket(ArgosRow("0C01C8")).rawDataPacket;
            Assert.Equal("SDPT_POSDPT,2024-03-07 12:00:00,36.5,-75.25,2,45.60,", depth.ToString());

            var mag = Assert.IsType<PosMag>(new ArgosCSVPacket(ArgosRow("16BB80")).rawDataPacket);
            Assert.Equal(48000, mag.m_avg);
            Assert.StartsWith("SDPT_POSMAG,48000", mag.ToString());

            var unknown = Assert.IsType<Undefined>(new ArgosCSVPacket(ArgosRow("FE0102")).rawDataPacket);
            Assert.Equal("254,1,2", unknown.ToString());

            // a row without raw data leaves no packet
            var shortRow = ArgosRow("00");
            // Removing the appended hex leaves only the 27 placeholder columns.
            shortRow.RemoveAt(27);
            Assert.Null(new ArgosCSVPacket(shortRow).rawDataPacket);
        }

        [Fact]
        public void SensorPacketHalvesDecode()
        {
            // Little-endian: -1500 as a signed 32-bit value at 6 is read as -1.5, and the axes
            // -20, 30 and 40 as -200, 300 and 400, ten times the stored value.
            var a = new byte[16];
            a[0] = 2;
            Put(a, 2, Seconds(Noon), 4, true);
            Put(a, 6, -1500, 4, true);
            Put(a, 10, -20, 2, true);
            Put(a, 12, 30, 2, true);
            Put(a, 14, 40, 2, true);
            var sns = new GeoSNSA(a);
            Assert.Equal(Noon, sns.time);
            Assert.Equal(-1.5, sns.temp, 3);
            Assert.Equal(new long[] { -200, 300, 400 }, new[] { sns.mag_x, sns.mag_y, sns.mag_z });
            Assert.False(sns.error);
            Assert.True(new GeoSNSA(new byte[16]).error);

            // Geo2Sns stores the same -1500 big-endian in a 19-byte payload.
            var b = new byte[19];
            b[0] = 15;
            Put(b, 6, -1500, 4, false);
            Assert.Equal(-1.5, new Geo2Sns(b).temp, 3);
        }

        [Fact]
        public void DailyModPacketDecodesAndChecksItsSum()
        {
            // ModDaily, big-endian: 21600 at 6 is expected as a day_length of 43200, twice the
            // stored value. The signed -2500 (3 bytes at 12) and -25 (2 bytes at 19) must both
            // give -2.5, for the average temperature and the average depth.
            var b = new byte[32];
            b[0] = 4;
            Put(b, 2, Seconds(Noon), 4, false);
            Put(b, 6, 21600, 2, false);
            Put(b, 12, -2500, 3, false);
            Put(b, 19, -25, 2, false);
            Put(b, 28, 1234, 2, false);
            var daily = new ModDaily(Sealed(b));
            Assert.Equal(43200u, daily.day_length);
            Assert.Equal(-2.5, daily.avgTemp, 3);
            Assert.Equal(-2.5, daily.depthAvg, 3);
            Assert.Equal(1234, daily.SN);
            Assert.True(daily.CheckSumOK);

            // Sealed changed b in place, so flipping one time bit now breaks a valid sum.
            b[5] ^= 1;
            Assert.False(new ModDaily(b).CheckSumOK);
        }

        [Fact]
        public void DepthHistogramBinsAreScaledToPercent()
        {
            // Depth histogram, big-endian: 150 at 5 prints as 2:30 (2×60+30), and 1237 at 7 as
            // 123. Bin bytes from 11 are scaled by 100/255, so 255 gives 100, 51 gives 20 and 0
            // gives 0. The text has six header fields and 19 bins.
            var b = new byte[32];
            b[0] = 7;
            Put(b, 1, Seconds(Noon), 4, false);
            Put(b, 5, 150, 2, false);
            Put(b, 7, 1237, 2, false);
            Put(b, 9, 25, 2, false);
            b[11] = 255;
            b[12] = 51;
            string text = new Hst_Depth(Sealed(b)).ToString();
            string[] f = text.Split(',');
            Assert.Equal("SDPT_HST_DEPTH", f[0]);
            Assert.Equal("True", f[1]);
            Assert.Equal("2:30", f[3]);
            Assert.Equal("123", f[4]);
            Assert.Equal(2.5, double.Parse(f[5]), 3);
            Assert.Equal(100.0, double.Parse(f[6]), 3);
            Assert.Equal(20.0, double.Parse(f[7]), 3);
            Assert.Equal(0.0, double.Parse(f[8]), 3);
            Assert.Equal(6 + 19, f.Length);
        }

        [Fact]
        public void EngineeringPacketDecodesOrFlagsAWrongType()
        {
            // ModEng, big-endian: 21600 at 14 is expected as 12 hours (43200 s, 2 s per unit),
            // -150 at 20 as -1.5 and 1234 at 28 as depth 123.4.
            var b = new byte[32];
            b[0] = 11;
            Put(b, 2, 77, 2, false);
            Put(b, 14, 21600, 2, false);
            Put(b, 20, -150, 2, false);
            Put(b, 28, 1234, 2, false);
            var eng = new ModEng(b);
            Assert.Equal(77, eng.sn);
            Assert.Equal(TimeSpan.FromHours(12), eng.dayLength);
            Assert.Equal(-1.5, eng.avgTemp, 3);
            Assert.Equal(123.4, eng.depth, 3);
            Assert.Equal(eng.format.Split(',').Length, eng.ToString().Split(',').Length);

            // the third-generation packet reads the same temperature signed
            b[0] = 20;
            Assert.Equal(-1.5, new ModEn3(b).avgTemp, 3);

            // Type byte 4 is the ModDaily type, so ModEng flags an error and leaves sn at 0.
            b[0] = 4;
            var wrong = new ModEng(b);
            Assert.True(wrong.error);
            Assert.Equal(0, wrong.sn);
        }

        [Fact]
        public void TextRowsReadBackAsWrittenUnderAnyCulture()
        {
            // The thread culture is shared, so it is restored in finally for later tests.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // dates in en-US and numbers with a decimal point, read on a day-first, decimal-comma machine
            var rows = new Dictionary<string, Func<string[], Packet>>
            {
                { "SDPT_GEO2DAILY,1,43200,3.3,3/7/2024 12:05:00 PM,-1.5,4.125,48000,7,True", r => new Geo2Daily(r) },
                { "SDPT_GEO2ENG,1,77,5,3/7/2024 12:05:00 PM,4.125,3.3,-1.5,48000,True", r => new Geo2Eng(r) },
                { "SDPT_GEO2SNS,1,3/7/2024 12:05:00 PM,-1.5,-200,300,400,4.125,True", r => new Geo2Sns(r) },
                { "SDPT_GEOSNS,3/7/2024 12:05:00 PM,-1.5,-200,300,400,48000,4100,3300", r => new GeoSNS(r) },
                { "SDPT_MODDAILY,True,1234,1,-2.5,100.5,0.5,0.125,-2.500,48000,43200,3/7/2024 12:05:00 PM,3.300,4.125,9,2", r => new ModDaily(r) },
                { "SDPT_MODSN2,True,5,3/7/2024 12:05:00 PM,12.34,3.300000,3.200,-1.500,-200,300,400,0.125,-0.250,1.000,0.500,3.200,", r => new ModSN2(r) },
                { "SDPT_POSDPT,2024-03-07 12:00:00,36.5,-75.25,2,45.60,", r => new ArgosPosDepth(r) },
                { "SDPT_POSMAG,2024-03-07 12:00:00,36.5,-75.25,2,48000.50", r => new ArgosPosMag(r) },
                { "SDPT_POSMAG,48000", r => new PosMag(r) },
                { "SDPT_HRA_TS," + Noon + ",0.5,3,1.000,-0.250,0.125,0.000,0.000,0.000,0.000,0.000,0.000,0.500,0.500,0.500", r => new Accel3AxisTS(r) },
                { "SDPT_HRA_3XMS,True," + Noon + ",0.3," + string.Join(",", Enumerable.Repeat("0.6,0.3,0,0,0,1.5", 4)), r => new AccelMeanStdTS(r) },
                { "SDPT_HRA_GS,True," + Noon + ",0.005,0.2,0.1," + string.Join(",", Enumerable.Repeat("0", 22)), r => new AccelGforceTS(r) },
            };
            try
            {
                foreach (var row in rows)
                {
                    Packet p = row.Value(row.Key.Split(','));
                    Assert.Equal(row.Key, p.ToString().TrimEnd('\r', '\n'));
                    Assert.Equal(p.format.Split(',').Length, row.Key.Split(',').Length - (row.Key.EndsWith(",") ? 1 : 0));
                }
                // The text constructors also set the numeric type: 15, 13 and 10 here.
                Assert.Equal(15, new Geo2Sns(rows.Keys.ElementAt(2).Split(',')).type);
                Assert.Equal(13, new Geo2Eng(rows.Keys.ElementAt(1).Split(',')).type);
                Assert.Equal(10, new GeoSNS(rows.Keys.ElementAt(3).Split(',')).type);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AccelerationSeriesDecodesEachSample()
        {
            // Big-endian samples: 500 at 5, 1000 at 7, -250 at 25 and 125 at 29 print as fields 2,
            // 4, 13 and 15, each value divided by 1000.
            var b = new byte[32];
            b[0] = 17;
            Put(b, 1, Seconds(Noon), 4, false);
            Put(b, 5, 500, 2, false);
            Put(b, 7, 1000, 2, false);
            Put(b, 25, -250, 2, false);
            Put(b, 29, 125, 2, false);
            var ts = new Accel3AxisTS(b);
            string[] f = ts.ToString().Split(',');
            Assert.Equal("SDPT_HRA_TS", f[0]);
            Assert.Equal(0.5, double.Parse(f[2]), 3);
            Assert.Equal(1.0, double.Parse(f[4]), 3);
            Assert.Equal(-0.25, double.Parse(f[13]), 3);
            Assert.Equal(0.125, double.Parse(f[15]), 3);

            // means and deviations start after the resolution byte
            b = new byte[32];
            // With the resolution byte 3, each count is worth 0.3: byte 6 = 2 gives the first x
            // mean of 0.6, and byte 29 = 5 the fourth z mean of 1.5.
            b[0] = 19;
            b[5] = 3;
            b[6] = 2;
            b[29] = 5;
            var ms = new AccelMeanStdTS(b);
            Assert.Equal(0.6f, ms.xMean[0], 3);
            Assert.Equal(1.5f, ms.zMean[3], 3);
        }
    }
}
