//<summary>Vendor specific packet</sumary>

namespace VallaVio
{
	public class TCU_MNG_M2_GET_REQ : GenericPacket
	{
		public TCU_MNG_M2_GET_REQ() :
		base(Constants_ServiceID.Vendor, Constant_VendorOpCodes.TCU_VEN_GET_MODULE_MAINTENANCE_REQ)
		{
		}

		/// <summary>
		/// Writes the five-byte maintenance header after the base header and returns the offset
		/// where the len parameter bytes begin; the buffer is sized for exactly those.
		/// </summary>
		public int Init(byte Information_Id, int len)
		{
			int offset = Initialise(len + 5);
			buf[offset] = (byte)Information_IdEnum.TCU_Configure_Single_Instance;
			buf[offset + 1] = Information_Id;
			buf[offset + 2] = 0xFF;
			buf[offset + 3] = 0x10;
			buf[offset + 4] = (byte)len;
			return offset + 5;
		}
	}
}
