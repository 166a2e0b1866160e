/*
 * Builds a request to write bytes to an EEPROM through the set-maintenance command. Init writes
 * the five-byte header and returns where the parameters start. The constructor then writes six
 * parameter bytes and appends the data. It keeps the device address, bit length and address for
 * Debug.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_MNG_M2_GENERAL_WRITE_EEPROM_REQ : TCU_MNG_M2_SET_REQ
	{
		private byte EepromDeviceAddress;
		private byte AddressBitLength;
		private ushort Address;
	
		public TCU_MNG_M2_GENERAL_WRITE_EEPROM_REQ(byte EepromDeviceAddress, byte AddressBitLength, ushort Address, byte[] Data)
		{
			// The length counts six parameter bytes plus the data, and Init stores it in a single
			// byte.
			var offset = Init(Information_Id: Hci_Information_Id.BtlGeneralWriteEeprom, len : 6 + Data.Length);
			//Parameter
			buf[offset] = EepromDeviceAddress;
			buf[offset + 1] = AddressBitLength;
            //EEpromPageCount
            buf[offset + 2] = 1;
			buf[offset + 3] = (byte)Data.Length;
			// The address goes low byte first, so 0x1234 is written 0x34 then 0x12.
			buf[offset + 4] = (byte)(Address & 0xFF);
			buf[offset + 5] = (byte)((Address >> 8) & 0xFF);
			Array.Copy(Data, 0, buf, offset + 6, Data.Length);
			this.EepromDeviceAddress = EepromDeviceAddress;
			this.AddressBitLength = AddressBitLength;
			this.Address = Address;
		}
		
        public override List<string> Debug()
        {
        	return new List<string>() {"EepromDeviceAddress: " + String.Format("0x{0:x2}", EepromDeviceAddress),
        							   "AddressBitLength: " + String.Format("0x{0:x2}", AddressBitLength),
        							   "Address: " + String.Format("0x{0:x2}", Address)
        							  };
        }
	}
}
