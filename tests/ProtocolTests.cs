/*
 * Drives Protocol both ways. Frames are built as text, then fed back as ASCII bytes into Parse,
 * ParseBoot or ParseSerialNet. These hand each accepted frame to a callback as a ProtocolCmd and
 * return true when a bad frame was seen.
 */
using System.Collections.Generic;
using System.Text;
using SOLLATRA.SeaTag.SeaLib.Docks;
using Xunit;

namespace SOLLATRA.Tests
{
    public class ProtocolTests
    {
        static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

        [Fact]
        public void CommandGoesOutAndReplyComesBackThroughParser()
        {
            var protocol = new Protocol();
            // A frame starts with $, then destination 5 and source 0, the command fields, and *
            // followed by the checksum; it ends with CR LF.
            Assert.StartsWith("$5,0,GT,MODEL,*", protocol.cmd_Get("5", Protocol.DataField.MODEL));
            Assert.EndsWith("\r\n", protocol.cmd_Get("5", Protocol.DataField.MODEL));

            string reply = protocol.BuildCommand("0", "5", "RT,MODEL,101");
            var got = new List<ProtocolCmd>();
            bool error = protocol.Parse(Ascii(reply), got.Add);

            Assert.False(error);
            ProtocolCmd cmd = Assert.Single(got);
            Assert.Equal("0", cmd.Dest);
            Assert.Equal("5", cmd.Src);
            Assert.Equal("RT", cmd.Cmd);
            // Data holds the fields after the command code, so its field 1 is 101.
            Assert.Equal("101", cmd.Data.Split(',')[1]);
        }

        [Fact]
        public void OnlyGoodFramesForUsOrBroadcastReachTheHandler()
        {
            var protocol = new Protocol();
            string good = protocol.BuildCommand("0", "5", "OK");

            // a checksum digit changed
            string bad = good.Replace("*", "*9");
            var got = new List<ProtocolCmd>();
            Assert.True(protocol.Parse(Ascii(bad), got.Add));
            Assert.Empty(got);

            // another address: no error, but not handed on
            Assert.False(protocol.Parse(Ascii(protocol.BuildCommand("7", "5", "OK")), got.Add));
            Assert.Empty(got);

            // broadcast is handed on
            Assert.False(protocol.Parse(Ascii(protocol.BuildCommand(Protocol.ADR_BROADCAST, "5", "ID,5")), got.Add));
            Assert.Equal("ID", Assert.Single(got).Cmd);
        }

        [Fact]
        public void ABadFrameCostsOnlyItself()
        {
            var protocol = new Protocol();
            string good = protocol.BuildCommand("0", "5", "OK");
            // a wrong checksum, one too large for a ushort, and a good checksum on too few fields
            string stream = good.Replace("*", "*1") + "$0,5,OK,*99999\r\n" + "$0,5" + protocol.CheckSum("$0,5") + "\r\n" + good;
            var got = new List<ProtocolCmd>();
            Assert.True(protocol.Parse(Ascii(stream), got.Add));
            Assert.Equal("OK", Assert.Single(got).Cmd);
        }

        [Fact]
        public void BootLoaderAckAndNak()
        {
            var protocol = new Protocol();
            var got = new List<ProtocolCmd>();
            // Boot-loader replies begin with # and carry no address, so Dest stays null.
            Assert.False(protocol.ParseBoot(Ascii("#ACK\r\n#NAK\r\n"), got.Add));
            Assert.Equal(new[] { "ACK", "NAK" }, got.ConvertAll(c => c.Cmd).ToArray());
            Assert.Null(got[0].Dest);

            // a new frame before the last one ended is reported
            got.Clear();
            Assert.True(protocol.ParseBoot(Ascii("#AC#NAK\r\n"), got.Add));
        }

        [Fact]
        public void SerialNetFramesAreFoundInsideTheModuleText()
        {
            var protocol = new Protocol();
            string frame = protocol.BuildCommand("0", "5", "RT,LOGSIZE,12");
            var got = new List<ProtocolCmd>();
            // The frame follows a DATA header whose last number before the colon is the frame
            // length.
            Assert.False(protocol.ParseSerialNet(Ascii("OK\r\nDATA 0000,0," + frame.Length + ":" + frame), got.Add));
            Assert.Equal("RT", Assert.Single(got).Cmd);

            // The corrupt frame adds nothing, so got still holds only the earlier command.
            Assert.True(protocol.ParseSerialNet(Ascii(frame.Replace("*", "*1")), got.Add));
            Assert.Single(got);
        }
    }
}
