/*
 * Builds an SPP disconnect request that has no payload bytes.
 */
namespace VallaVio
{
	public class TCU_SPP_DISCONNECT_REQ : SppPacket
	{
		public TCU_SPP_DISCONNECT_REQ()
			: base(Constant_SppOpCodes.TCU_SPP_DISCONNECT_REQ)
		{
			offset = Initialise(0);
		}
	}
}
