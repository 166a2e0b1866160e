/*
 * Parses an incoming event into an opcode byte, a parameter length byte and a 6-byte BD address.
 * The packet is marked valid only when the header parse succeeds and all fields fit. Debug renders
 * the fields as text.
 */
using System;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class HCI_IO_Capability_Request_Event : BmiAnswerPacket {
        public byte Op_Code { get; private set; }
        public int Parameter_Length { get; private set; }
        public BdAddress Bd_addr { get; private set; }

        public HCI_IO_Capability_Request_Event(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_SSP_INFO_EVENT) {

            // Payloads under 3 bytes are rejected before base parsing, and isValid stays false.
            if (data.Length - Constants.HEADER_LEN < 3)
                return;

            offset = base.Initialise(data);
            if (offset < 0) return;

            int i = 0;
            Op_Code = buf[offset + i];
            i++;
            Parameter_Length = buf[offset + i];
            i++;
            // After the two single-byte fields, 6 more bytes must remain for the address copy;
            // otherwise the event stays invalid.
            if (buf.Length - (offset + i) < 6)
                return;
            Bd_addr = new BdAddress(buf, offset + i);
            i += Bd_addr.Length;

            isValid = true;
        }

        public override List<string> Debug() {
            return new List<string>() { 
                "Op_Code: " + String.Format("0x{0:x2}", Op_Code),
                "Parameter_Length: " + Parameter_Length,
                "Bd_addr: " + Bd_addr.ToString(),
            };
        }
    }
}
