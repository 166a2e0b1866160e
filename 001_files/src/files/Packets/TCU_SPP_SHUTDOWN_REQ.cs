namespace VallaVio
{
	public class TCU_SPP_SHUTDOWN_REQ : SppPacket
	{
		public TCU_SPP_SHUTDOWN_REQ()
			: base((int)SPPPacketType.TCU_SPP_DOWN_REQ)
		{
			offset = Initialise(0);
		}
	}
}
