/*
 * Checks the framing layer. Packet.packetize followed by serialize turns a payload, source and
 * destination into a byte frame. PacketParser.parse consumes a frame one byte at a time and
 * returns PACKET_NOT_COMPLETE until the frame ends or fails. The Feed helper drops those
 * in-progress statuses, so each test compares only final outcomes. The tests cover resynchronising
 * after noise, each failure status, an empty payload, and Clone keeping its own payload.
 */
using System.Collections.Generic;
using SOLLATRA.Communication;
using Xunit;
using Status = SOLLATRA.Communication.PacketParser.PacketStatus;

namespace SOLLATRA.Tests
{
    public class CommunicationTests
    {
        static byte[] Frame(byte[] payload)
        {
            Packet p = new Packet();
            // The arguments are payload, source 1234 and destination 5555, as the src and dest
            // assertions below confirm.
            p.packetize(payload, 1234, 5555);
            byte[] buf;
            p.serialize(out buf);
            return buf;
        }

        static Status[] Feed(PacketParser pp, byte[] stream)
        {
            var results = new List<Status>();
            foreach (byte b in stream)
            {
                Status s = pp.parse(b);
                if (s != Status.PACKET_NOT_COMPLETE)
                    results.Add(s);
            }
            return results.ToArray();
        }

        [Fact]
        public void FramedPacketSurvivesNoise()
        {
            byte[] frame = Frame(new byte[] { 0xAA, 0xBB, 0xCC });
            // the noise ends in a first sync byte right before the frame's own
            var stream = new List<byte> { 0x01, 0x02, 0xAA };
            stream.AddRange(frame);
            // The trailing bytes after the frame must not produce a second valid packet;
            // Assert.Single checks that.
            stream.AddRange(new byte[] { 0x10, 0x20 });
            var pp = new PacketParser();
            var valid = new List<Packet>();
            foreach (byte b in stream)
                if (pp.parse(b) == Status.PACKET_VALID)
                    valid.Add(pp.packet);

            Packet got = Assert.Single(valid);
            Assert.Equal(5555u, got.dest);
            Assert.Equal(1234u, got.src);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, got.data);
        }

        [Fact]
        public void EachBrokenFrameGetsItsStatus()
        {
            // a first sync byte followed by something else
            Assert.Equal(new[] { Status.PACKET_BAD_SYNC }, Feed(new PacketParser(), new byte[] { 0xAA, 0x00 }));

            // a flipped bit in the header
            byte[] frame = Frame(new byte[] { 1, 2, 3 });
            frame[4] ^= 0x01;
            Assert.Equal(new[] { Status.PACKET_BAD_HEADER_CHECK }, Feed(new PacketParser(), frame));

            // a length above MAX_PACKET_SIZE, with a header checksum that matches it
            frame = Frame(new byte[Packet.MAX_PACKET_SIZE + 1]);
            // A length above the limit is reported with the same status as a bad header checksum,
            // even though the checksum matches.
            Assert.Equal(new[] { Status.PACKET_BAD_HEADER_CHECK }, Feed(new PacketParser(), frame));

            // a flipped bit in the payload
            frame = Frame(new byte[] { 1, 2, 3 });
            // The offset skips the sync bytes and the header and lands on the second payload byte;
            // its top bit is flipped.
            frame[Packet.SYNC_CNT + Packet.PACKET_HEADER_SIZE + 1] ^= 0x80;
            var pp = new PacketParser();
            Assert.Equal(new[] { Status.PACKET_BAD_PAYLOAD_HEADER_CHECK }, Feed(pp, frame));
            // After the failure the parser is back to no_sync, ready to look for the next frame.
            Assert.Equal(PacketParser.SyncState.no_sync, pp.stat);
        }

        [Fact]
        public void EmptyPayloadIsValid()
        {
            var pp = new PacketParser();
            Assert.Equal(new[] { Status.PACKET_VALID }, Feed(pp, Frame(new byte[0])));
            // A zero-length payload still completes as a frame, with len 0.
            Assert.Equal(0u, pp.packet.len);
        }

        [Fact]
        public void CloneDoesNotSharePayload()
        {
            Packet p = new Packet();
            p.packetize(new byte[] { 7, 8 }, 1, 2);
            Packet c = (Packet)p.Clone();
            c.data[0] = 99;
            // The clone's data array is separate, so writing 99 into it leaves the original's 7;
            // the checksum is copied unchanged.
            Assert.Equal(7, p.data[0]);
            Assert.Equal(p.chksum, c.chksum);
        }
    }
}
