namespace VallaVio
{
	public class TCU_SPP_DISCONNECT_REQ : SppPacket
	{
		public TCU_SPP_DISCONNECT_REQ()
			: base((int)SPPPacketType.TCU_SPP_DISCONN_REQ)
		{
			offset = Initialise(0);
		}
	}
}
