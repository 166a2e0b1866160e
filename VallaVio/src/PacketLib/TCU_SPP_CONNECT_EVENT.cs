/*
 * Parses the SPP connect event. It reads a status byte, a device address, a two-byte frame size
 * sent high byte first, a one-byte name length, and a UTF-8 device name of that length. Payloads
 * shorter than 10 or longer than 34 bytes are rejected before any parsing. If the name length runs
 * past the buffer, the packet stays invalid while status, address and frame size are already set.
 */
using System.Text;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_SPP_CONNECT_EVENT : SppAnswerPacket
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

		private int _negotiated_Frame_Size;
		public int Negotiated_Frame_Size
		{
			get
			{
				return _negotiated_Frame_Size;
			}
			private set
			{
				_negotiated_Frame_Size = value;
			}
		}

		private int _length_of_Device_Name;
		public int Length_of_Device_Name
		{
			get
			{
				return _length_of_Device_Name;
			}
			private set
			{
				_length_of_Device_Name = value;
			}
		}

		private string _Device_Name;
		public string Device_Name
		{
			get
			{
				return _Device_Name;
			}
			private set
			{
				_Device_Name = value;
			}
		}

		public TCU_SPP_CONNECT_EVENT(byte[] data)
			: base(Constant_SppOpCodes.TCU_SPP_CONNECT_EVENT)
		{
			int dataLength = data.Length - Constants.HEADER_LEN;
			// A payload outside these bounds leaves the packet invalid with no fields set.
			if (dataLength < 10 || dataLength > 34)
				return;

			offset = Initialise(data);

			if (offset < 0)
				return;
			int i = 0;

			Status = new RenbeliaStatus(buf[offset + i]);
			i++;

			Bd_addr = new BdAddress(buf, offset + i);
			i += Bd_addr.Length;

			// The frame size is read high byte first, unlike the little-endian fields elsewhere,
			// so bytes 0x01 0x00 give 256.
			Negotiated_Frame_Size = (buf[offset + i] << 8) | (buf[offset + i + 1]);
			i += 2;

			Length_of_Device_Name = (buf[offset + i]);
			i++;

			// This stops the name read from running past the end of the buffer.
			if (Length_of_Device_Name > buf.Length - (offset + i))
				return;

			// A zero length leaves Device_Name null, and Debug skips the name line in that case.
			if (Length_of_Device_Name != 0)
			{
				Device_Name = Encoding.UTF8.GetString(buf, offset + i, Length_of_Device_Name); 
			}

			isValid = true;
		}

        public override List<string> Debug()
        {
        	List<string> strList = new List<string>();
        	
			strList.Add("Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")");
			strList.Add("Bd_addr: " + Bd_addr.ToString());
			strList.Add("Negotiated_Frame_Size: " + Negotiated_Frame_Size);
			strList.Add("Length_of_Device_Name: " + Length_of_Device_Name);
			if (Length_of_Device_Name != 0)
			{
				strList.Add("Device_Name: '" + Device_Name + "'");
			}
			
			return strList;
        }
	}
}
