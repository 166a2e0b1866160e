/*
 * Builds the set-baud-rate message and passes it to the message-set Init under the BtlSetBaudRate
 * id. Its seven variable bytes are fixed, so every request is identical. The reply relies on the
 * base class for parsing and adds none of its own.
 */
namespace VallaVio
{
    public class TCU_HCI_M2_BTL_SET_BAUDRATE_REQ : TCU_HCI_M2_MESSAGE_SET_REQ
    {
        public TCU_HCI_M2_BTL_SET_BAUDRATE_REQ()
            : base()
        {
            byte[] VariableData = new byte[1 + 1 + 1 + 1 + 1 + 1 + 1];
            VariableData[0] = 0x1a;
            VariableData[1] = 0x00;
            VariableData[2] = 0x60;
            VariableData[3] = 0x00;
            VariableData[4] = 0x00;
            VariableData[5] = 0x00;
            VariableData[6] = 0x00;

            base.Init(Hci_Information_Id.BtlSetBaudRate, VariableData);
        }
    }// TCU_HCI_M2_BTL_SET_BAUDRATE_REQ

    public class TCU_HCI_M2_BTL_SET_BAUDRATE_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
    {
        public byte[] Data;

        public TCU_HCI_M2_BTL_SET_BAUDRATE_RESP() : base() { }
        public TCU_HCI_M2_BTL_SET_BAUDRATE_RESP(byte[] data) : base(data)
        {
            if (Result != 0x00)
                return;
        }
    }// TCU_HCI_M2_BTL_SET_BAUDRATE_RESP
}
