/*
 * Parses received SPP data. It reads a two-byte little-endian length, then copies that many
 * following bytes into Data. Debug reports only the length.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_SPP_DATA_RECEIVE_EVENT : SppAnswerPacket
	{
		byte[] _data;
		public byte[] Data { get { return _data; } private set { _data = value; } }
		
		int _length_of_Data;
		public int Length_of_Data { get { return _length_of_Data; } private set { _length_of_Data = value; } }
		
		public TCU_SPP_DATA_RECEIVE_EVENT(byte[] data)
			: base(Constant_SppOpCodes.TCU_SPP_DATA_RECEIVE_EVENT)
		{
			int dataLength = data.Length - Constants.HEADER_LEN;
			// At least three payload bytes are required: two for the length and one more.
			if (dataLength < 3)
				return;

			offset = Initialise(data);
			if (offset < 0)
				return;

			int i = 0;
			// The low byte comes first, so 0x10 0x00 gives 16.
			Length_of_Data = (buf[offset + i + 1] << 8) | (buf[offset + i]);
			i += 2;
			// If the length runs past the buffer, Data stays null and the packet stays invalid.
			if (Length_of_Data > buf.Length - (offset + i))
				return;
			Data = new byte[Length_of_Data];
			Array.Copy(buf, offset + i, Data, 0, Length_of_Data);

			isValid = true;
		}
		
        public override List<string> Debug()
        {
        	return new List<string>() {"Length_of_Data: " + Length_of_Data
        	};
        }
	}
}
