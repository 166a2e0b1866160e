/*
 * Pairs a request with its accept answer: built from the request, it holds the service ID and
 * opcode waited for; built from received bytes, it parses status and the accepted IDs, and Matches
 * compares the two.
 */
using System;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    // Accept of a request whose outcome follows as an event
    public class TCU_ACCEPT : BmiAnswerPacket {
        public RenbeliaStatus Status { get; private set; }
        public byte Accepted_Service_ID { get; private set; }
        public byte Accepted_OpCode { get; private set; }

        public TCU_ACCEPT(GenericPacket request)
            : base(Constant_BmiOpCodes.TCU_ACCEPT) {
            Accepted_Service_ID = request.ServiceId;
            Accepted_OpCode = request.OpCode;
        }

        public TCU_ACCEPT(byte[] data)
            : base(Constant_BmiOpCodes.TCU_ACCEPT) {
            // Exactly three parameter bytes (status, service ID, opcode); any other size or a
            // failed Initialise leaves isValid false and the fields at their defaults.
            if (data.Length - Constants.HEADER_LEN != 3)
                return;

            offset = Initialise(data);
            if (offset < 0) return;

            Status = new RenbeliaStatus(buf[offset]);
            Accepted_Service_ID = buf[offset + 1];
            Accepted_OpCode = buf[offset + 2];

            isValid = true;
        }

        /// <summary>
        /// Compares the accepted IDs, not the answer's own opcode; an invalid or non-accept packet
        /// never matches.
        /// </summary>
        public override bool Matches(GenericPacket received) {
            TCU_ACCEPT accept = received as TCU_ACCEPT;
            if (accept == null || !accept.isValid)
                return false;
            return accept.Accepted_Service_ID == Accepted_Service_ID && accept.Accepted_OpCode == Accepted_OpCode;
        }

        public override List<string> Debug() {
            return new List<string>() {
                "Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
                "Accepted service ID: " + String.Format("0x{0:x2}", Accepted_Service_ID),
                "Accepted OpCode: " + String.Format("0x{0:x2}", Accepted_OpCode),
            };
        }
    }
}
