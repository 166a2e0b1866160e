/*
 * Defines the SPP-service packet base and its answer base. Both pass the SPP service ID and an
 * opcode to GenericPacket and forward each Initialise overload unchanged. The answer base adds a
 * validity flag that starts false.
 */
namespace VallaVio
{
    // SPP Packet
    public class SppPacket : GenericPacket
    {
        protected int offset;

        

        protected SppPacket(byte OpCode) : base(Constants_ServiceID.SPP, OpCode) {
            
        }

        public override int Initialise(int len) {
            return base.Initialise(len);
        }

        public override int Initialise(byte[] data) {
            return base.Initialise(data);
        }
    }

    // Base class for all answers of SPP packets
    public class SppAnswerPacket : SppPacket {
        
        private bool valid;
        public bool isValid {
            get { return valid; }
            protected set { valid = value; }
        }

        protected SppAnswerPacket(byte OpCode)
			: base(OpCode) {

            // Answers start invalid, and subclass constructors set isValid only after their own
            // parse succeeds.
            isValid = false;
        }
    }
}
