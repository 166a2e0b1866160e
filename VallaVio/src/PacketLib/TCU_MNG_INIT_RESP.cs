using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_INIT_RESP : BmiAnswerPacket {
        public BdAddress bd_addr { get; private set; }
        public RenbeliaStatus Status { get; private set; }

        /// <summary>
        /// Leaves Status and bd_addr null and isValid false.
        /// </summary>
        public TCU_MNG_INIT_RESP()
            : base(Constant_BmiOpCodes.TCU_MNG_INIT_RESP) {
        }

        /// <summary>
        /// Reads a status byte followed by a 6-byte address. This constructor does no payload
        /// length check.
        /// </summary>
        public TCU_MNG_INIT_RESP(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_INIT_RESP)
        {
            offset = base.Initialise(data);
            if (offset < 0) return;

            Status = new RenbeliaStatus(buf[offset]);
            bd_addr = new BdAddress(buf, offset + 1);

            isValid = true;
        }

        public override List<string> Debug()
        {
            List<string> l = new List<string>() {
                "Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
                "BD addr: " + bd_addr.ToString(),
            };

            return l;
        }
    }
}
