namespace VallaVio
{
	public class TCU_MNG_M2_SET_EVENT : VendorAnswerPacket
	{
		public TCU_MNG_M2_SET_EVENT() :
		base(0x41)
		{
			
		}

		public TCU_MNG_M2_SET_EVENT(byte[] data) :
		base(0x41)
		{
			offset = Initialise(data);
			if (offset < 0)
				return;
			
			isValid = true;
		}
	}
}
