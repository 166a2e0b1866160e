/*
 * Parses an event that must carry no payload. It is valid only when the payload is empty and the
 * base Initialise returns a non-negative offset.
 */
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT : BmiAnswerPacket {
        public TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT) {

            // Any payload byte at all, even one, leaves the event invalid.
            if (data.Length - Constants.HEADER_LEN != 0)
                return;

            offset = base.Initialise(data);
            if (offset < 0) return;

            isValid = true;
        }

        public override List<string> Debug() {
            List<string> l = new List<string>() {
            };
            
            return l;
        }
    }
}
