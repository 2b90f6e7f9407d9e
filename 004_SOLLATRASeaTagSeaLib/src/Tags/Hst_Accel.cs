/*
 * The constructor prepends the SDPT_HST_ACCEL type name to the inherited format. Parse reads no
 * bytes, and ToString returns a fixed message.
 */
namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class Hst_Accel : Packet
    {

		/**
         * Default Constructor
         */
        public Hst_Accel()
        {
			this.format = Packet.Types.SDPT_HST_ACCEL + "," + this.format;
        }

		public void Parse(byte[] str)
		{

		}

        public override string ToString()
        {
            return "ToString() not defined for HST_ACCEL";
        }
    }
}
