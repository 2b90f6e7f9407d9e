/*
 * Frames a 3-byte payload and embeds two copies of it in a stream of random bytes. The stream is
 * fed to a PacketParser one byte at a time. Each status other than incomplete is printed, and so
 * are each valid packet's fields.
 */
using System;

namespace SOLLATRA.Communication
{
	public class Test
	{
		[MTAThread]
		static void Main ()
		{
			System.Console.WriteLine ("Testing Packet class");
			byte[] data = new byte[3];
	
			data[0] = 0xAA;
			data[1] = 0xBB;
			data[2] = 0xCC;
						
			Packet p = new Packet ();
			
			p.packetize (data, 1234, 5555);
			
			byte[] outBuf;
			p.serialize (out outBuf);
			
			// Each copy is preceded by 31 random bytes, so the stream is 31 + 21 + 31 + 21 = 104
			// bytes.
			uint leaderTrailerLen = 31;     // length of the noise
			byte[] stream = new byte[leaderTrailerLen + outBuf.Length + leaderTrailerLen + outBuf.Length];
			
			// set the stream to be garbage
			Random r = new Random ();
			// The random noise may hold 0xAA 0x55 by chance, so spurious sync or checksum failures
			// can be printed before a real frame.
			r.NextBytes(stream);
			for (int i = 0; i < outBuf.Length; i++)
			{
				stream [i + leaderTrailerLen] = outBuf [i];
				stream [i + leaderTrailerLen + outBuf.Length + leaderTrailerLen] = outBuf [i];
			}
			
			
			PacketParser pp = new PacketParser();
			
			for (int i = 0; i < stream.Length; i++)
			{
				PacketParser.PacketStatus ret = pp.parse (stream [i]);
				
				if (ret != PacketParser.PacketStatus.PACKET_NOT_COMPLETE)		
				{
					Console.WriteLine (i + ": " + ret + " " + pp.stat);				
				}
				
				if (ret == PacketParser.PacketStatus.PACKET_VALID)
				{
					Console.WriteLine ("Packet: ");
					Console.WriteLine (pp.packet.dest);
					Console.WriteLine (pp.packet.src);
					Console.WriteLine (pp.packet.len + " " + pp.packet.data.Length);
				
					for (int j = 0; j < pp.packet.data.Length; j++)
					{
						Console.Write (pp.packet.data [j].ToString("x") + " ");
					}
					
					Console.WriteLine ("\n\n");
				}
			}
		}
	}
}
