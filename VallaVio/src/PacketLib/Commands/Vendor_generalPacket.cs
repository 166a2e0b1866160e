/*
 * Defines the vendor-service packet base and its answer base. Both pass the vendor service ID and
 * an opcode to GenericPacket and forward each Initialise overload unchanged. The answer base adds
 * a validity flag that starts false.
 */
namespace VallaVio
{
    // Vendor Packet (Vendor specific)
    public class VendorPacket : GenericPacket
    {
        protected int offset;

        protected VendorPacket(byte OpCode) : base(Constants_ServiceID.Vendor, OpCode) {
            
        }

        public override int Initialise(int len) {
            return base.Initialise(len);
        }

        public override int Initialise(byte[] data) {
            return base.Initialise(data);
        }
    }

    // Base class for all answers of vendor packets
    public class VendorAnswerPacket : VendorPacket {

        private bool valid;
        public bool isValid {
            get { return valid; }
            protected set { valid = value; }
        }

	    protected VendorAnswerPacket(byte OpCode)
		    : base(OpCode) {
            // Starts invalid, so a subclass that returns early during parsing leaves the answer
            // marked invalid.
            isValid = false;
        }
    }
}
