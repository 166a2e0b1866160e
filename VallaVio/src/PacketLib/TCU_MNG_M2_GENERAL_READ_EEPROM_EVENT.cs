using System;
using System.Collections.Generic;

namespace VallaVio
{
	/* From Datasheet Page 71, Version 2.5
	 * 
	 * Read one or more bytes from the EEPROM directly connected to Cool. Due to EEPROM’s
	 * open collector interface max. achievable SCL frequency shall be not
	 * more than 100kHz
	 */

	public class TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT : TCU_MNG_M2_GET_EVENT
	{
		public byte[] Data;

		public TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT(byte[] buf) :
		base(buf)
		{
			// The length byte sits at offset+4 and the data starts at offset+5. On a short buffer,
			// Data stays empty so Debug never sees null.
			if (offset < 0 || offset + 5 > buf.Length)
			{
				isValid = false;
				Data = new byte[0];
				return;
			}
			int len = buf[offset + 4];
			// Reject a declared length larger than the bytes left in buf.
			if (len > buf.Length - (offset + 5))
			{
				isValid = false;
				Data = new byte[0];
				return;
			}
			Data = new byte[len];
			Array.Copy(buf, offset + 5, Data, 0, len);
		}
		
        public override List<string> Debug()
        {
        	List<string> lines = new List<string>();
        	string data = "";
        	foreach (byte byteStr in Data)
        	{
	        	data += String.Format("0x{0:x2} ", byteStr);
        		
        	}
        	
        	lines.Add("Data: " + data);
        	return lines;
        }
	}
}
