/*
 * Builds an SPP data transfer request. It copies len bytes of b, starting at b_offset, after a
 * two-byte length written low byte first.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_SPP_DATA_TRANSFER_REQ : SppPacket
	{	
	    int _length_of_Data;
		public int Length_of_Data { get { return _length_of_Data; } private set { _length_of_Data = value; } }
		public TCU_SPP_DATA_TRANSFER_REQ(byte[] b, int b_offset, int len)
			: base(Constant_SppOpCodes.TCU_SPP_DATA_TRANSFER_REQ)
		{
			Length_of_Data = len;

			offset = Initialise(len + 2);

			// If Initialise returns a negative offset, the constructor writes nothing.
			if (offset < 0)
				return;

			int i = 0;
			// For example, len 300 (0x012C) is written 0x2C, 0x01.
			buf[offset + i++] = (byte)(len & 0xFF);
			buf[offset + i++] = (byte)((len >> 8) & 0xFF);
			Array.Copy(b, b_offset, buf, offset + i, len);
		}
		
        public override List<string> Debug()
        {
        	return new List<string>() {"Length_of_Data: " + Length_of_Data
        	};
        }
	}
}
