/*
 * Parses the response to the class-of-device command. After the status byte, it checks that the
 * wrapped HCI event is a Command Complete for opcode 0x0C24 with the expected lengths. Only then
 * does it read the HCI status and mark the packet valid.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_MNG_STANDARD_HCI_SET_RESP_Write_Class_of_Device : BmiAnswerPacket
	{
		RenbeliaStatus _status;
		public RenbeliaStatus Status { get { return _status; } private set { _status = value; } }
		
		byte OpCode_Low = 0x24;
		byte OpCode_High = 0x0C;

		byte _hci_Status;
		public byte Hci_Status { get { return _hci_Status; } private set { _hci_Status = value; } }

		public TCU_MNG_STANDARD_HCI_SET_RESP_Write_Class_of_Device()
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_RESP)
		{

		}

		public TCU_MNG_STANDARD_HCI_SET_RESP_Write_Class_of_Device(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_RESP)
		{

			offset = Initialise(data);
			if (offset < 0)
				return;

			int i = 0;

		    // Status is set before the checks, so it is readable even when a later check fails.
		    Status = new RenbeliaStatus(buf[offset + i++]);
			// Each check returns on a mismatch and leaves the packet invalid. The 6 counts the
			// bytes that follow: event code, parameter length and four parameters.
			if (buf[offset + i++] != 6)
				return;
			if (buf[offset + i++] != (int)GenericHciPacket.Events.Command_Complete)
				return;
			if (buf[offset + i++] != 4)
				return;
			// This is the command-packet count that Command Complete places before the opcode.
			if (buf[offset + i++] != 1)
				return;
			if (buf[offset + i++] != OpCode_Low)
				return;
			if (buf[offset + i++] != OpCode_High)
				return;
            Hci_Status = buf[offset + i++];
			isValid = true;
		}
		
        public override List<string> Debug()
        {
			return new List<string>() {"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
									   "Hci_Status: " + String.Format("0x{0:x2}", Hci_Status)
			};
        }
	}
}
