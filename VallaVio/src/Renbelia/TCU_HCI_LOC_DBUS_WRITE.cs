/*
 * Defines the bus write request and its reply. The request places five parameter bytes after the
 * header from Init(0x03, 0xfc, len): a zero byte, the LocDbusWrite id, then address, lsb and msb.
 * The reply stores the length and payload behind an 0xff header, and Result is payload byte 3.
 */
using System;

namespace VallaVio
{
    public class TCU_HCI_LOC_DBUS_WRITE_REQ : GenericHciRequest
    {
        public TCU_HCI_LOC_DBUS_WRITE_REQ(byte address, byte lsb, byte msb)
            : base()
        {
            int len = 5;
            int baseindex = Init(0x03, 0xfc, len);

            buf[baseindex + 0] = 0x00;
            buf[baseindex + 1] = Hci_Information_Id.LocDbusWrite;
            buf[baseindex + 2] = address;
            buf[baseindex + 3] = lsb;
            buf[baseindex + 4] = msb;
        }
    }// TCU_HCI_LOC_DBUS_WRITE_REQ

    public class TCU_HCI_LOC_DBUS_WRITE_RESP : GenericHciEvent
    {
        public byte Result;

        protected int offset;

        public TCU_HCI_LOC_DBUS_WRITE_RESP() : base() { }
        public TCU_HCI_LOC_DBUS_WRITE_RESP(byte[] data)
        {
            offset = Init(0xff, data.Length + 1);
            buf[offset] = (byte)data.Length;
            Array.Copy(data, 0, this.buf, offset + 1, data.Length);

            Result = buf[offset + 4];
        }
    }// TCU_HCI_LOC_DBUS_WRITE_RESP
}
