namespace VallaVio
{
    // BMI Packet (Bluetooth management interface)
    public class BmiPacket : GenericPacket
    {
        /// <summary>
        /// Parameter offset returned by Initialise; it is negative when an answer frame was
        /// rejected.
        /// </summary>
        protected int offset;

        protected BmiPacket(byte OpCode) : base(Constants_ServiceID.BluetoothManagementInterface, OpCode) {

        }
    }

    // Base class for all answers of BMI packets
    public class BmiAnswerPacket : BmiPacket {

        private bool valid;
        public bool isValid {
            get { return valid; }
            protected set { valid = value; }
        }

        /// <summary>
        /// Starts invalid; subclasses set isValid only after the whole frame has parsed.
        /// </summary>
        protected BmiAnswerPacket(byte OpCode)
            : base(OpCode) {
            isValid = false;
        }
    }
}
