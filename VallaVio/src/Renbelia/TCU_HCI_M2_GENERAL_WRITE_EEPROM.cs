/*
 * Packs an EEPROM write as six header bytes followed by the data: device address, maximum bytes
 * per write cycle, address bit length, data count, then the address low and high bytes. For
 * Address 0x0102 and three data bytes the array is 9 bytes long, with 0x02 and 0x01 at positions 4
 * and 5. The reply adds nothing to the base parse.
 */
using System;

namespace VallaVio
{
    public class TCU_HCI_M2_GENERAL_WRITE_EEPROM_REQ : TCU_HCI_M2_MESSAGE_SET_REQ
    {
        public TCU_HCI_M2_GENERAL_WRITE_EEPROM_REQ(byte EepromDeviceAddress, byte MaximumBytesPerWriteCycle, byte AddressBitLength, ushort Address, byte[] Data)
            : base()
        {
            byte[] VariableData = new byte[1 + 1 + 1 + 1 + 2 + Data.Length];
            VariableData[0] = EepromDeviceAddress;
            VariableData[1] = MaximumBytesPerWriteCycle;
            VariableData[2] = AddressBitLength;
            VariableData[3] = (byte)Data.Length;
            VariableData[4] = (byte)(Address & 0x00ff);
            VariableData[5] = (byte)(Address >> 8);
            Array.Copy(Data, 0, VariableData, 6, Data.Length);
            base.Init(Hci_Information_Id.BtlGeneralWriteEeprom, VariableData);
        }
    }// TCU_HCI_M2_GENERAL_WRITE_EEPROM_REQ

    public class TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
    {
        public TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP() : base() { }
        public TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP(byte[] data) : base(data) { }
    }// TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP
}
