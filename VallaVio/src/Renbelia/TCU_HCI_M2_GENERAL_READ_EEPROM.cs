/*
 * Requests a read of EEPROM bytes and parses the reply. The six request bytes are the device
 * address, the address bit length, a constant 0x01, the count taken from the caller's buffer
 * length, and the address. The reply fills Data only when Result is zero and the byte at offset +
 * 10 is 0x10; its length comes from the next byte, and the data follows.
 */
using System;

namespace VallaVio
{
    public class TCU_HCI_M2_GENERAL_READ_EEPROM_REQ : TCU_HCI_M2_MESSAGE_GET_REQ
    {
        public TCU_HCI_M2_GENERAL_READ_EEPROM_REQ(byte EepromDeviceAddress, byte AddressBitLength, ushort Address, byte[] Data)
            : base()
        {
            byte[] VariableData = new byte[1 + 1 + 1 + 1 + 2];
            VariableData[0] = EepromDeviceAddress;
            VariableData[1] = AddressBitLength;

            VariableData[2] = 0x01;

            VariableData[3] = (byte)Data.Length;

            // The address goes low byte first: Address 0x1234 gives 0x34 then 0x12.
            VariableData[4] = (byte)(Address & 0x00ff);
            VariableData[5] = (byte)(Address >> 8);

            base.Init(Hci_Information_Id.BtlGeneralReadEeprom, VariableData);
        }
    }// TCU_HCI_M2_GENERAL_READ_EEPROM_REQ

    public class TCU_HCI_M2_GENERAL_READ_EEPROM_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
    {
        public byte[] Data;

        public TCU_HCI_M2_GENERAL_READ_EEPROM_RESP() : base() { }
        public TCU_HCI_M2_GENERAL_READ_EEPROM_RESP(byte[] data) : base(data)
        {
            if (Result != 0x00)
                return;

            if (buf[offset + 10] != 0x10)
                return;

            Data = new byte[buf[offset + 11]];

            Array.Copy(buf, offset + 12, Data, 0, Data.Length);
        }
    }// TCU_HCI_M2_GENERAL_READ_EEPROM_RESP
}
