/*
 * Wraps the answer to the EEPROM write request; it adds nothing to the base set-maintenance answer
 * parsing.
 */
namespace VallaVio
{
	public class TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT : TCU_MNG_M2_SET_EVENT
	{
		public TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT(byte[] buf) :
		base(buf)
		{
		}
		
		
	}
}
