/*
 * Accepts an event without reading any fields. It becomes valid whenever the base Initialise
 * returns a non-negative offset. Debug prints "none".
 */
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT : BmiAnswerPacket {
        public TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT) {

            // This constructor does no payload length check, unlike the cancel result event.
            offset = base.Initialise(data);
            if (offset < 0) return;

            isValid = true;                
        }

        public override List<string> Debug() {
            return new List<string>(){
                "none"
            };
        }
    }

}
