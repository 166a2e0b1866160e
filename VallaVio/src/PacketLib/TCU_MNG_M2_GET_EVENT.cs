namespace VallaVio
{
	public class TCU_MNG_M2_GET_EVENT : VendorAnswerPacket
	{
		public TCU_MNG_M2_GET_EVENT() :
		base(0x42)
		{
		}

		public TCU_MNG_M2_GET_EVENT(byte[] data) :
		base(0x42)
		{
			offset = Initialise(data);
			if (offset < 0)
				return;
			
			isValid = true;
		}
	}
}
