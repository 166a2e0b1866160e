/*
 * Parses a read-RSSI response whose payload must be exactly nine bytes. It reads a status byte,
 * then a device address, then a signed 16-bit little-endian value. That value is divided by 100 to
 * give Rssi, which Debug prints in dBm.
 */
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_MNG_READ_RSSI_RESP : BmiAnswerPacket
	{
		private RenbeliaStatus _status;
		public RenbeliaStatus Status { get { return _status; } private set { _status = value; } }

		private BdAddress _bd_addr;
		public BdAddress Bd_addr { get { return _bd_addr; } private set { _bd_addr = value; } }
				
		private int _rssi;
		public int Rssi { get { return _rssi; } private set { _rssi = value; } }

		public TCU_MNG_READ_RSSI_RESP()
			: base(Constant_BmiOpCodes.TCU_MNG_READ_RSSI_RESP)
		{

		}

		public TCU_MNG_READ_RSSI_RESP(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_READ_RSSI_RESP)
		{
			// A payload of any other length leaves the packet invalid and every field unset.
			var dataLength = data.Length - Constants.HEADER_LEN;
			if (dataLength != 9)
				return;

			offset = Initialise(data);
			if (offset < 0)
				return;

			int i = offset;

			Status = new RenbeliaStatus(buf[i++]);
			Bd_addr = new BdAddress(buf, i);
			i += Bd_addr.Length;
			// The low byte comes first, and the short cast makes values from 0x8000 up negative.
			// For example, 0x18 0xFC gives -1000, and the integer division gives -10.
			short rssi = (short)(buf[i] + (buf[i + 1] << 8));
			Rssi = rssi / 100;
			i += 2;
			isValid = true;
		}

        public override List<string> Debug()
        {
			return new List<string>() {"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
									   "Bd_Addr: " + Bd_addr.ToString(),
									   "Rssi: " + Rssi + " dBm"
			};
        }
	}
}
