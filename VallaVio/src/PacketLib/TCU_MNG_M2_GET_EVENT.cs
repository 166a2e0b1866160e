/*
 * Parses a get-maintenance answer and marks it valid only when the base Initialise returns a
 * non-negative offset.
 */
namespace VallaVio
{
	public class TCU_MNG_M2_GET_EVENT : VendorAnswerPacket
	{
		public TCU_MNG_M2_GET_EVENT() :
		base(Constant_VendorOpCodes.TCU_VEN_GET_MODULE_MAINTENANCE_EVENT)
		{
		}

		public TCU_MNG_M2_GET_EVENT(byte[] data) :
		base(Constant_VendorOpCodes.TCU_VEN_GET_MODULE_MAINTENANCE_EVENT)
		{
			offset = Initialise(data);
			if (offset < 0)
				return;
			
			isValid = true;
		}
	}
}
