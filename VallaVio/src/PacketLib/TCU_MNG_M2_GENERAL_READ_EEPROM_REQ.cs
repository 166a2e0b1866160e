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

	public class TCU_MNG_M2_GENERAL_READ_EEPROM_REQ : TCU_MNG_M2_GET_REQ
	{
		private byte EepromDeviceAddress;
		private byte AddressBitLength;
		private ushort Address;
	
		public TCU_MNG_M2_GENERAL_READ_EEPROM_REQ(byte EepromDeviceAddress, byte AddressBitLength, ushort Address, byte[] Data)
		{
			// The six parameter bytes carry only the read count, not the data, so Data contributes
			// only its length. That length must fit in one byte, because the cast keeps only the
			// low 8 bits.
			var offset = Init(Information_Id: Hci_Information_Id.BtlGeneralReadEeprom, len : 6);
			//Parameter
			buf[offset] = EepromDeviceAddress;
			buf[offset + 1] = AddressBitLength;
            //EEpromPageCount
            buf[offset + 2] = 1;
			buf[offset + 3] = (byte)Data.Length;
			// Address goes out little-endian: 0x1234 is sent as 0x34 then 0x12.
			buf[offset + 4] = (byte)(Address & 0xFF);
			buf[offset + 5] = (byte)((Address >> 8) & 0xFF);
			this.EepromDeviceAddress = EepromDeviceAddress;
			this.AddressBitLength = AddressBitLength;
			this.Address = Address;
		}
		
        public override List<string> Debug()
        {
        	return new List<string>() {"EepromDeviceAddress: " + String.Format("0x{0:x2}", EepromDeviceAddress),
        							   "AddressBitLength: " + String.Format("0x{0:x2}", AddressBitLength),
        							   "Address: " + String.Format("0x{0:x2}", Address),
        							  };
        }
	}
}
