/*
 * Fixed header fields carried by a Packet, serialized in declaration order.
 */
namespace SOLLATRA.Communication
{
	public struct PacketHeader
	{
		public uint dest;
		public uint src;		
		public uint len;
		public ushort chksum;
	}
}
