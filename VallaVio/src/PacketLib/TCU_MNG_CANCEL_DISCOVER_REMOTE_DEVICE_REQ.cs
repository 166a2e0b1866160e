/*
 * Builds a request that carries only this opcode and an empty payload. Debug returns an empty list
 * because there are no parameters.
 */
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ : BmiPacket {
        public TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ()
            : base(Constant_BmiOpCodes.TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ)
        {
            offset = base.Initialise(0);
        }

        public override List<string> Debug()
        {
            List<string> l = new List<string>() {
            };

            return l;
        }
    }
}
