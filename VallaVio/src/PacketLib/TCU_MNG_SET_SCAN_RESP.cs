/*
 * Parses a scan-mode response that carries one status byte. The parameterless constructor yields
 * an invalid answer with a null Status.
 */
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_SET_SCAN_RESP : BmiAnswerPacket {
        public RenbeliaStatus Status { get; private set; }

        public TCU_MNG_SET_SCAN_RESP()
            : base(Constant_BmiOpCodes.TCU_MNG_SET_SCAN_RESP) { 
        }

        public TCU_MNG_SET_SCAN_RESP(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_SET_SCAN_RESP)
        {
            // This constructor does no payload length check; it reads the first payload byte as
            // the status.
            offset = base.Initialise(data);
            if (offset < 0) return;

            Status = new RenbeliaStatus(buf[offset]);

            isValid = true;
        }

        public override List<string> Debug()
        {
            List<string> l = new List<string>() {
                "Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
            };
            return l;
        }
    }
}
