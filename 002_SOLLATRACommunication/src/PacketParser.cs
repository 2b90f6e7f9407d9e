namespace SOLLATRA.Communication
{
	/// <summary>
	/// Rebuilds packets from one byte at a time. After any final status, flush() returns the parser
	/// to no_sync.
	/// </summary>
	public class PacketParser
	{
		public enum PacketStatus
		{
			PACKET_NOT_COMPLETE = 0, 
			PACKET_VALID = 1,
			PACKET_BAD_SYNC = 2,
			PACKET_BAD_HEADER_CHECK = 4,
			PACKET_BAD_PAYLOAD_HEADER_CHECK = 8
		}
		
		public Packet packet;
		
		public enum SyncState
		{
			no_sync = 0,
			phase1_sync = 1,
			header = 2,
			data = 3,
			data_chksum = 4
		}
		
		private SyncState syncState;
		private uint cRead;			// count of characters read

		// buffer for header
		byte[] headerBuffer;
		
		ushort dataChecksum;
		
		public PacketParser ()
		{
			flush ();
			headerBuffer = new byte[Packet.PACKET_HEADER_SIZE];
		}
		
		/// <summary>
		/// Returns PACKET_NOT_COMPLETE until a frame finishes or fails. cRead counts bytes after
		/// the two sync bytes.
		/// </summary>
		public PacketStatus parse (byte data)
		{
			switch (syncState) {
				case SyncState.no_sync:
					packet = null;
					
					if (data == Packet.SYNC_CHAR_1) {
						syncState = SyncState.phase1_sync;
						
					}
					break;
					
				case SyncState.phase1_sync:
					if (data == Packet.SYNC_CHAR_2) {
						syncState = SyncState.header;
						packet = new Packet ();
					} else {						
						// A first sync byte followed by anything else is reported, and hunting
						// restarts. The rejected byte may itself be the next frame's SYNC_CHAR_1.
						flush ();
						if (data == Packet.SYNC_CHAR_1)
							syncState = SyncState.phase1_sync;
						return PacketStatus.PACKET_BAD_SYNC;
					}
					break;
					
				case SyncState.header:
					headerBuffer [cRead] = data;
					cRead++;
					
					// The header checksum was written little-endian, and SetHeader reads it back
					// the same way, so the two values compare directly.
					if (cRead == Packet.PACKET_HEADER_SIZE) {	// wait for syncState.HEADER_SIZE chars to be reveived
						packet = new Packet ();
						packet.SetHeader (headerBuffer);
						
						// make sure the header checsum is correct
						if (packet.calcHeaderChecksum () != packet.headerCksum) {
							flush ();
							return PacketStatus.PACKET_BAD_HEADER_CHECK;
						}
						// the announced payload length must fit in a packet
						if (packet.len > Packet.MAX_PACKET_SIZE) {
							flush ();
							return PacketStatus.PACKET_BAD_HEADER_CHECK;
						}
						packet.AllocateDataBuf ();					// allocate space for data part
						// An empty payload skips the data state. Only the two checksum bytes
						// follow.
						if (packet.len == 0) {
							syncState = SyncState.data_chksum;
							dataChecksum = 0;
						} else {
							syncState = SyncState.data;
						}
					}
					break;
					
				case SyncState.data:
										
					packet.data [cRead - Packet.PACKET_HEADER_SIZE] = data;
					cRead++;
					if (cRead == Packet.PACKET_HEADER_SIZE + packet.len) {
						syncState = SyncState.data_chksum;	
						dataChecksum = 0;	
					}
					break;	
	
				case SyncState.data_chksum:
					// The first checksum byte received ends up in the high half.
					dataChecksum <<= 8;
					dataChecksum += data;
					cRead++;
					if (cRead == Packet.PACKET_HEADER_SIZE + packet.len + Packet.CHECKSUM_SIZE) {						
						// Undoes the swap from the shift above. It restores the value that
						// serialize wrote with BinaryWriter, which is the byte-swapped CRC from
						// crc16.
						ushort dck = (ushort)(dataChecksum >> 8);
						dck |= (ushort)(dataChecksum << 8);				
						if (packet.calcDataChecksum () != dck) {
							flush ();
							return PacketStatus.PACKET_BAD_PAYLOAD_HEADER_CHECK;
						}
						packet.chksum = dck;
						flush ();
						return PacketStatus.PACKET_VALID;	
					}
					break;
			} // switch
		
			return PacketStatus.PACKET_NOT_COMPLETE;
		}
		
		
		public SyncState stat 
		{
			get {
				return syncState;
			}
		}
		
		
		public void flush ()
		{
			cRead = 0;
			syncState = SyncState.no_sync;
		}
	}
}
