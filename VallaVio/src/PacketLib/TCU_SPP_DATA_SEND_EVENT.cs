/*
 * Accepts an SPP data-send event only when it carries no payload beyond the header.
 */
namespace VallaVio
{
	public class TCU_SPP_DATA_SEND_EVENT : SppAnswerPacket
	{
		public TCU_SPP_DATA_SEND_EVENT(byte[] data)
			: base(Constant_SppOpCodes.TCU_SPP_DATA_SEND_EVENT)
		{
			if (data.Length - Constants.HEADER_LEN != 0)
				return;

			offset = Initialise(data);

			if (offset < 0)
				return;

			isValid = true;
		}
	}
}
