/*
 * Rebuilds a command status event from its received payload. Init reserves the header, the length
 * byte and payload follow it, and Result, Ocf and OgfOcf are payload bytes 0, 2 and 3.
 */
using System;

namespace VallaVio
{
    public class TCU_HCI_COMMAND_STATUS_EVENT : GenericHciEvent
    {
        public byte Result;
        public byte Ocf;
        public byte OgfOcf;

        protected int offset;

        public TCU_HCI_COMMAND_STATUS_EVENT() : base() { }
        public TCU_HCI_COMMAND_STATUS_EVENT(byte[] data)
        {
            offset = Init((byte)Events.Command_Status, data.Length + 1);
            buf[offset] = (byte)data.Length;
            Array.Copy(data, 0, this.buf, offset + 1, data.Length);

            Result = buf[offset + 1];
            Ocf = buf[offset + 3];
            OgfOcf = buf[offset + 4];
        }
    }// TCU_HCI_COMMAND_STATUS_EVENT
}
