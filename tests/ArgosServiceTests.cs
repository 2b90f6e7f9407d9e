/*
 * Starts a Node-based Argos service from stubs/argos once, as an xUnit class fixture shared by
 * every test in ArgosServiceTests. The tests then run ArgosServiceConnector against it. They check
 * CSV messages grouped by platform, KML positions, a rejected password, and direct parsing of a
 * reply text. The expected values come from messages.csv. The fixture's constructor waits for the
 * service's first output line, and Dispose kills the process after the class's tests finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using SOLLATRA.SeaTag.SeaLib.Connectors;
using Xunit;

namespace SOLLATRA.Tests
{
    /// <summary>Runs the Argos service stand-in from stubs/argos on the port that App.config names.</summary>
    public class ArgosService : IDisposable
    {
        public const string User = "tagger", Password = "s3cret";
        readonly Process node;

        public ArgosService()
        {
            string dir = Path.Combine(Paths.Root, "stubs", "argos");
            // User and Password are passed on the command line and reused by the tests, so both
            // sides hold the same credentials.
            node = Process.Start(new ProcessStartInfo("node", "argos_service.js messages.csv 8765 " + User + " " + Password)
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the process prints its first line, so no test starts before that
            // point.
            node.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The fixture lives for the whole test class, so the service is started and killed
            // once, not once per test.
            node.Kill();
        }
    }

    public class ArgosServiceTests : IClassFixture<ArgosService>
    {
        /// <summary>
        /// The parameter is unused; asking for it makes xUnit create the fixture before the first
        /// test.
        /// </summary>
        public ArgosServiceTests(ArgosService service) { }

        [Fact]
        public void ProgramMessagesComeBackGroupedByPlatform()
        {
            // Per the assertions below, each outer entry is one platform's messages, and each
            // message is a list of fields: the program number is at [0], the platform id at [1]
            // and a raw field at [26].
            List<List<List<string>>> groups = ArgosServiceConnector.GetArgosCSV(ArgosService.User, ArgosService.Password, 1234, 36500);

            Assert.Equal(2, groups.Count);
            Assert.Equal(2, groups[0].Count);
            Assert.All(groups[0], m => Assert.Equal("11111", m[1]));
            Assert.Equal("22222", Assert.Single(groups[1])[1]);
            Assert.Equal("1234", groups[1][0][0]);
            Assert.Equal("0F02", groups[1][0][26]);
        }

        [Fact]
        public void PlatformPositionsComeBackAsKml()
        {
            string kml = ArgosServiceConnector.GetArgosKML(ArgosService.User, ArgosService.Password, 11111, 36500);
            var doc = new XmlDocument();
            doc.LoadXml(kml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("k", "http://www.opengis.net/kml/2.2");
            XmlNodeList points = doc.SelectNodes("//k:Placemark/k:Point/k:coordinates", ns);
            Assert.Equal(2, points.Count);
            // KML lists coordinates as longitude,latitude,altitude, so this point is at longitude
            // -75.25, latitude 36.5.
            Assert.Equal("-75.25,36.5,0", points[0].InnerText);
        }

        [Fact]
        public void WrongPasswordIsAnApplicationException()
        {
            // A rejected login must surface as ApplicationException rather than as an empty
            // result.
            Assert.Throws<ApplicationException>(() => ArgosServiceConnector.GetArgosCSV(ArgosService.User, "wrong", 1234, 10));
        }

        [Fact]
        public void ReplyWithSeveralProgramsIsSplitIntoMessagesAndGrouped()
        {
            // The header row is not counted as a message. The two 11111 rows are not adjacent yet
            // end up in one group, and groups follow first appearance: 1234/11111 first, then
            // 5678/33333.
            string reply = "programNumber;platformId;rawData;\n" +
                           "1234;11111;0E01;\n" +
                           "5678;33333;0C04;\n" +
                           "1234;11111;1603;\n";
            List<List<List<string>>> groups = ArgosServiceConnector.ParseArgosCSV(reply);

            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { "1234", "11111", "0E01" }, groups[0][0].ToArray());
            Assert.Equal("1603", groups[0][1][2]);
            Assert.Equal(new[] { "5678", "33333", "0C04" }, Assert.Single(groups[1]).ToArray());

            // without the closing newline the last message is kept too
            Assert.Equal("1603", ArgosServiceConnector.ParseArgosCSV(reply.TrimEnd('\n'))[0][1][2]);
        }
    }
}
