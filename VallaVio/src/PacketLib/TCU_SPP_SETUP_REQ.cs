/*
 * Builds an SPP setup request that has no payload bytes.
 */
namespace VallaVio
{
	public class TCU_SPP_SETUP_REQ : SppPacket
	{
		public TCU_SPP_SETUP_REQ()
			: base(Constant_SppOpCodes.TCU_SPP_SETUP_REQ)
		{
			offset = Initialise(0);
		}
	}
}
