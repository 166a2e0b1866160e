/*
 * Parses the SPP shutdown response, whose payload must be a single status byte. Any other length,
 * or a negative offset from Initialise, leaves the packet invalid. Debug shows the status as text
 * and hex.
 */
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_SPP_SHUTDOWN_RESP : SppAnswerPacket
	{
		private RenbeliaStatus _status;
		public RenbeliaStatus Status { get { return _status; } private set { _status = value; } }

		public TCU_SPP_SHUTDOWN_RESP() : base(Constant_SppOpCodes.TCU_SPP_SHUTDOWN_RESP)
		{
		}

		public TCU_SPP_SHUTDOWN_RESP(byte[] data) :
		base(Constant_SppOpCodes.TCU_SPP_SHUTDOWN_RESP)
		{
			int dataLength = data.Length - Constants.HEADER_LEN;

			if (dataLength != 1)
				return;

			offset = Initialise(data);
			if (offset < 0)
				return;

			Status = new RenbeliaStatus(buf[offset]);
			isValid = true;
		}
        /// <summary>
        /// Status is set only on a valid parse; the parameterless constructor leaves it unset.
        /// </summary>
        public override List<string> Debug()
        {
			return new List<string>() {"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")" };
        }
	}
}
