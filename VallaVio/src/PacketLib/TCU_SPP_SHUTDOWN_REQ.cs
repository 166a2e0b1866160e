/*
 * Builds an SPP shutdown request that has no payload bytes.
 */
namespace VallaVio
{
	public class TCU_SPP_SHUTDOWN_REQ : SppPacket
	{
		public TCU_SPP_SHUTDOWN_REQ()
			: base(Constant_SppOpCodes.TCU_SPP_SHUTDOWN_REQ)
		{
			offset = Initialise(0);
		}
	}
}
