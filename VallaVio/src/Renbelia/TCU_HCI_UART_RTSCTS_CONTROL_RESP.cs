/*
 * Parses the reply to the RTS/CTS control request. The constructor accepts only a five-byte
 * payload, stores it with its length behind an 0xff header, and requires payload bytes 0x08, 0x00
 * and 0x93 in that order. It then takes Status and Setting from the last two bytes. Any mismatch
 * throws, which RenbeliaHci.ReceiveHciResponse reports as an unexpected response.
 */
using System;

namespace VallaVio
{
    public class TCU_HCI_UART_RTSCTS_CONTROL_RESP : GenericHciEvent
    {
        private byte _Status;
        public byte Status
        {
            get { return _Status; }
            private set { _Status = value; }
        }

        private byte _Setting;
        public byte Setting
        {
            get { return _Setting; }
            private set { _Setting = value; }
        }

        public TCU_HCI_UART_RTSCTS_CONTROL_RESP() { }
        public TCU_HCI_UART_RTSCTS_CONTROL_RESP(byte[] data)
        {
            if (data.Length != 5)
                throw new Exception("Received event length mismatch.");

            int base_pos = Init(0xff, 6);
            buf[base_pos] = (byte)data.Length;
            Array.Copy(data, 0, buf, base_pos + 1, data.Length);

            if (buf[base_pos] != 0x05)
                throw new Exception("Expected command length 0x05.");

            if (buf[base_pos + 1] != 0x08)
                throw new Exception("Expected ocf 0x08.");

            if (buf[base_pos + 2] != 0x00)
                throw new Exception("Expected 0x00.");

            if (buf[base_pos + 3] != 0x93)
                throw new Exception("Expected command 0x93");

            Status = buf[base_pos + 4];
            Setting = buf[base_pos + 5];
        }
    }// TCU_HCI_UART_RTSCTS_CONTROL_RESP
}
