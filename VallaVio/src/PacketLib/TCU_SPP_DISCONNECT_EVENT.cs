/*
 * Parses an SPP disconnect event whose payload must be exactly eight bytes. It reads the status,
 * the device address and a one-byte reason, in that order. Debug prints the reason in hex.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_SPP_DISCONNECT_EVENT : SppAnswerPacket
	{
		private RenbeliaStatus _status;
		public RenbeliaStatus Status
		{
			get
			{
				return _status;
			}
			private set
			{
				_status = value;
			}
		}

		private BdAddress _bd_addr;
		public BdAddress Bd_addr
		{
			get
			{
				return _bd_addr;
			}
			private set
			{
				_bd_addr = value;
			}
		}

		private byte _reason;
		public byte Reason
		{
			get
			{
				return _reason;
			}
			private set
			{
				_reason = value;
			}
		}


		public TCU_SPP_DISCONNECT_EVENT(byte[] data)
			: base(Constant_SppOpCodes.TCU_SPP_DISCONNECT_EVENT)
		{
			// Any other payload length leaves the packet invalid and every field unset.
			if (data.Length - Constants.HEADER_LEN != 8)
				return;

			offset = Initialise(data);
            
			if (offset < 0)
				return;
			int i = 0;

			Status = new RenbeliaStatus(buf[offset + i]);
			i++;

			Bd_addr = new BdAddress(buf, offset + i);
			i += Bd_addr.Length;

			// The reason is stored as the raw byte, without interpretation.
			Reason = buf[offset + i];
			i++;

			isValid = true;
		}
        public override List<string> Debug()
        {
			return new List<string>() {"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
									   "Bd_addr: " + Bd_addr.ToString(),
									   "Reason: " + String.Format("0x{0:x2}", Reason)
			};
        }
	}
}
