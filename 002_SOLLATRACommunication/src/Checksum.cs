/*
 * Computes a 16-bit reflected CRC over a byte array, seeded with 0xFFFF and complemented at the
 * end, and returns it with its two bytes swapped.
 */
namespace SOLLATRA.Communication
{
	public class Checksum
	{
		private const ushort CRC16_POLY = 0x8408;

		public static ushort crc16(byte[] data_p) 
		{
			return crc16(data_p, (uint) data_p.Length);
		}

		public static ushort crc16(byte[] data_p, uint length) 
		{
			byte i;
			ushort data;
			ushort crc_16 = 0xffff;		//seed is ffff

			uint offset = 0;
			if (length == 0)
			{
				return (ushort)~crc_16;
			}

			do
			{
				data = (ushort) (0xff & data_p[offset++]);

				for (i = 0; i < 8; i++)
				{
					// Bits are taken least significant first, and the reflected polynomial is
					// XORed in when the CRC and data bits differ.
					if (((crc_16 & 0x0001) ^ (data & 0x0001)) == 0x0001)
						crc_16 = (ushort)((crc_16 >> 1) ^ CRC16_POLY);
					else 
						crc_16 >>= 1;

					data >>= 1;
				}
			} 
			while (--length > 0);

			crc_16 = (ushort) ~crc_16;

			data = crc_16;
			// The bytes are swapped, so 0x1234 becomes 0x3412.
			crc_16 = (ushort)((crc_16 << 8) | ((data >> 8) & 0xff));

			return (crc_16);		// Return 1's complement
		}
	}
}
