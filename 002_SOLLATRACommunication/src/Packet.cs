/*
 * Holds one framed message. A sender fills it with packetize and writes it out with serialize,
 * while a receiver fills it through SetHeader, then AllocateDataBuf, then byte writes into data. A
 * frame is two sync bytes, then a 14-byte little-endian header of dest, src, len and a CRC over
 * those 12 bytes. The payload and its CRC follow.
 */
using System;
using System.IO;

namespace SOLLATRA.Communication
{
	public class Packet : ICloneable
	{
		/// <summary>
		/// 0 is the ground station address
		/// </summary>
		public const uint SURFACE_ID = 0;
		public const uint BROADCAST_ID = 0xFFFFFFFF;
		public const int SYNC_CNT = 2;
		public const byte SYNC_CHAR_1 = 0xAA;
		public const byte SYNC_CHAR_2 = 0x55;
		public const int MAX_PACKET_SIZE = 1024;
		public const int PACKET_HEADER_SIZE = 14;
		public const int CHECKSUM_SIZE = 2;
	
		/// <summary>
		/// This is a struct, so the assignment in Clone copies it by value.
		/// </summary>
		PacketHeader header;
		byte[] _data;
		ushort _chksum;
		DateTime _timestamp;

		public Packet ()
		{
			_data = null;
			_timestamp = DateTime.UtcNow;
		}
		
		public void packetize (byte[] data, uint src, uint dest)
		{
			// The header fields must be set before calcHeaderChecksum, which reads them.
			header.src = src;
			header.dest = dest;
			header.len = (uint)data.Length;
			
			// The array is cloned, so later changes to the caller's array do not alter the
			// payload.
			_data = (byte[])data.Clone ();
			
			header.chksum = calcHeaderChecksum ();
			_chksum = Checksum.crc16 (data);
		}
		
		public void SetHeader (byte[] buf)
		{
			MemoryStream sci = new MemoryStream(buf);
			BinaryReader br = new BinaryReader(sci);
			
			header.dest = br.ReadUInt32 ();
			header.src = br.ReadUInt32 ();
			header.len = br.ReadUInt32 ();
			header.chksum = br.ReadUInt16 ();
		}

		public ushort calcHeaderChecksum ()
		{
			// put the first 12 bytes of header in a buffer and compute crc for them
			byte[] hbuf = new byte[PACKET_HEADER_SIZE - CHECKSUM_SIZE];
			// Twelve bytes hold exactly dest, src and len; the header checksum itself is excluded.
			MemoryStream sco = new MemoryStream(hbuf);
			
			BinaryWriter bw = new BinaryWriter(sco);
			bw.Write (header.dest);
			bw.Write (header.src);
			bw.Write (header.len);
			
			return Checksum.crc16 (hbuf);
		}
		
		public ushort calcDataChecksum ()
		{
			return Checksum.crc16 (data);
		}
		
		public uint serialize (out byte[] outBuf)
		{
			// The total size is 2 + 14 + len + 2, so a 3-byte payload gives 21 bytes.
			outBuf = new byte[SYNC_CNT + PACKET_HEADER_SIZE + header.len + CHECKSUM_SIZE];
			
			MemoryStream sco = new MemoryStream(outBuf);
			BinaryWriter bw = new BinaryWriter(sco);
	
			// Order of serialization
			// 1. Two bytes of sync
			bw.Write (Packet.SYNC_CHAR_1);
			bw.Write (Packet.SYNC_CHAR_2);
			// 2. header - source and dest addresses (4 bytes each)
			// and data length (4 bytes) + header checksum (2 bytes)
			bw.Write (header.dest);
			bw.Write (header.src);
			bw.Write (header.len);
			bw.Write (header.chksum);
			// 3. the payload
			bw.Write (data);
			// 4. payload checksum
			bw.Write (chksum);
	
			return (uint) outBuf.Length;			
		}

		public void AllocateDataBuf ()
		{
			// The buffer is sized from header.len, so SetHeader must be called first.
			_data =	new byte[ header.len ];
		}
	
		public uint src { 
			get {
				return header.src;
			}
		}
		
		public uint dest {
			get {
				return header.dest;
			}
		}

		public uint len {
			get {
				return header.len;
			}
		}
		
		public ushort headerCksum {
			get {
				return header.chksum;
			}
		}
		
		public ushort chksum {
			get {
				return _chksum;
			}
			
			set {
				_chksum = value;
			}
		}
		
		public DateTime timestamp {
			get {
				return _timestamp;
			}
		}
		
		public byte[] data {
			get {
				return _data;
			}
		}
		
		/// <summary>
		/// The timestamp is carried over rather than reset to the current time.
		/// </summary>
		public object Clone ()
		{
			Packet p = new Packet();
			p.header = header;
			p._data = (byte[]) data.Clone();
			p._chksum = chksum;
			p._timestamp = timestamp;	
			return p;
		}
	}
}
