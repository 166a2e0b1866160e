/*
 * Builds a request that carries a raw HCI Write Class of Device command in its payload. The
 * payload holds opcode 0x0C24 low byte first, a parameter length of three, then the class value's
 * low three bytes, low byte first.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device : BmiPacket
	{
		// Write Class of Device
		int Class_of_Device;
		
		public TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device(int Class_of_Device)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
		{
			this.Class_of_Device = Class_of_Device;
			// There are six payload bytes: three for the command header and three for the class
			// value.
			offset = Initialise(6);
			
			int i = 0;
			buf[offset + i++] = 0x24;
            buf[offset + i++] = 0x0C;
            buf[offset + i++] = 0x3;
            // For example, 0x5A020C is written 0x0C, 0x02, 0x5A; any bits above 23 are dropped.
            buf[offset + i++] = (byte)(Class_of_Device & 0xFF);
            buf[offset + i++] = (byte)((Class_of_Device >> 8) & 0xFF);
            buf[offset + i++] = (byte)((Class_of_Device >> 16) & 0xFF);
		}

        public override List<string> Debug()
        {
            return new List<string>() {"Class_of_Device: " + String.Format("0x{0:x2}", Class_of_Device)
            };
        }
	}
}
