/*
 * Builds and parses HCI-style packets as byte arrays. GenericHciPacket holds the buffer with a
 * packet indicator in byte 0, and each Init layer allocates or fills its part and returns the
 * offset where the next field goes, so subclasses chain base Init calls and then write parameters
 * at that offset. Requests carry 0x01, two opcode bytes and a length byte; events carry 0x04 and
 * an event code. Response classes take only the received data bytes, rebuild a full event buffer
 * around them and read fields such as status, Result, an address or a version string at fixed
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VallaVio
{
	public class GenericHciPacket
	{
		public enum Events
		{
			Command_Complete = 0x0E,
			Command_Status = 0x0F,
		}
		/// <summary>
		/// Stays null until an Init runs; Length, Debug and ToBytes depend on it.
		/// </summary>
		protected byte[] buf;
		/// <summary>
		/// Allocates len plus one byte for the packet indicator and returns 1, the index of the
		/// first byte after it.
		/// </summary>
		public int Init(byte id, int len)
		{
			buf = new byte[len + 1];
			buf[0] = id;
			return 1;
		}
		/// <summary>
		/// Adopts the caller's array itself as the buffer, so later changes to either are shared.
		/// </summary>
		public void Init(byte [] b)
		{
			buf = b;
		}
		public byte [] ToBytes()
		{
			return buf;
		}
		public int Length
		{
			get { return buf.Length; }
		}
		/// <summary>
		/// Returns two lines: the length in decimal and as six hex digits, e.g. "Length: 7
		/// (0x000007)", then every byte as 0xNN separated by spaces with no trailing space.
		/// </summary>
		public List<string> Debug()
		{
			List<string> p = new List<string>();
			string m = "";
			p.Add("Length: " + Length + String.Format(" (0x{0:x6})", Length));
			m = "Data: ";
			for (int i = 0; i < Length - 1; i++)
			{
				m += String.Format("0x{0:x2} ", buf[i]);
			}
			m += String.Format("0x{0:x2}", buf[Length - 1]);
			p.Add(m);
			return p;
		}
	}
	public class GenericHciRequest : GenericHciPacket
	{
		/// <summary>
		/// Lays out [0x01, opcode1, opcode2, len, parameters] and returns 4, the index of the first
		/// parameter; len 3 gives a 7-byte buffer. The length byte keeps only the low 8 bits of
		/// len.
		/// </summary>
		public int Init(byte opcode1, byte opcode2, int len)
		{
			int offset = Init(0x01, 3 + len);
			buf[offset] = opcode1;
			buf[offset + 1] = opcode2;
			buf[offset + 2] = (byte)len;
			return offset + 3;
		}
		public GenericHciRequest() : base() { }
		public GenericHciRequest(byte [] b) : base()
		{
			Init(b);
		}
	}
	public class GenericHciEvent : GenericHciPacket
	{
		/// <summary>
		/// Lays out [0x04, event_code, then len more bytes] and returns 2, where callers write the
		/// parameter count.
		/// </summary>
		public int Init(byte event_code, int len)
		{
			int offset = base.Init(0x04, len + 1);
			buf[offset] = event_code;
			return offset + 1;
		}
	}
	public class TCU_HCI_COMMAND_COMPLETE_EVENT : GenericHciEvent
	{
		protected byte status;

		public TCU_HCI_COMMAND_COMPLETE_EVENT()
		{
		}

		/// <summary>
		/// Accepts exactly 4 data bytes and builds [0x04, 0x0E, 4, data0..data3]; status is buf[6],
		/// the last data byte.
		/// </summary>
		public TCU_HCI_COMMAND_COMPLETE_EVENT(byte opcode1, byte opcode2, byte[] data)
		{
			if (data.Length != (4)) throw new Exception("Received event length mismatch.");

			int offset = base.Init((byte)Events.Command_Complete, 5);
			buf[offset] = (byte)(data.Length);

			Array.Copy(data, 0, buf, offset + 1, data.Length);

			status = buf[offset + 4];
		}
	}
	public class TCU_HCI_RESET_REQ : GenericHciRequest
	{
		public TCU_HCI_RESET_REQ() : base()
		{
			// Opcode bytes 0x03 and 12 (0x0C) with no parameters give the 4-byte request 0x01 0x03
			// 0x0C 0x00.
			base.Init(0x03, 12, 0);
		}
	}
	public class TCU_HCI_RESET_RESP : TCU_HCI_COMMAND_COMPLETE_EVENT
	{
		public TCU_HCI_RESET_RESP() : base()
		{ }
		public TCU_HCI_RESET_RESP(byte[] data) : base(0x03, 12, data)
		{
		}
	}
	public class TCU_HCI_WRITE_BD_ADDR_REQ : GenericHciRequest
	{
		/// <summary>
		/// The parameters are the address bytes as BdAddress holds them, with their count as the
		/// length byte.
		/// </summary>
		public TCU_HCI_WRITE_BD_ADDR_REQ(BdAddress address)
		{
			int offset = base.Init(0x13, 0x10, address.Length);

			Array.Copy(address.Data, 0, buf, offset, address.Length);
		}
	}
	public class TCU_HCI_WRITE_BD_ADDR_RESP : TCU_HCI_COMMAND_COMPLETE_EVENT
	{
		public TCU_HCI_WRITE_BD_ADDR_RESP() : base() { }
		public TCU_HCI_WRITE_BD_ADDR_RESP(byte[] data) : base(0x13, 0x10, data)
		{ }
	}
	public class TCU_HCI_SET_MODE_REQ : GenericHciRequest
	{
		public TCU_HCI_SET_MODE_REQ() : base()
		{
			// Three parameter bytes make a 7-byte request.
			int offset = base.Init(0x08, 0xFC, 3);
			buf[offset] = 0x00;
			buf[offset + 1] = 0x99; // - with advertising
			buf[offset + 2] = 0x01;
		}
	}
	public class TCU_HCI_SET_MODE_RESP : GenericHciEvent
	{
		protected byte status;
		public TCU_HCI_SET_MODE_RESP() : base() { }

		/// <summary>
		/// Accepts exactly 5 data bytes, which must read 0x08, 0x00, 0x99, status, 0x01; any other
		/// value at a checked position throws.
		/// </summary>
		public TCU_HCI_SET_MODE_RESP(byte[] data) : base()
		{
			if (data.Length != (5)) throw new Exception("Received event length mismatch.");

			int offset = base.Init(0xFF, 6); // FF - ver spec
			buf[offset] = (byte)(data.Length); //05
			Array.Copy(data, 0, buf, offset + 1, data.Length);

			if (buf[offset] != 0x05) throw new Exception("Expected command length 0x05.");
			if (buf[offset + 1] != 0x08) throw new Exception("Expected ocf 0x08.");
			if (buf[offset + 2] != 0x00) throw new Exception("Expected 0x00.");
			if (buf[offset + 3] != 0x99) throw new Exception("Expected set mode command.");
			status = buf[offset + 4];
			if (buf[offset + 5] != 0x01) throw new Exception("Expected 0x01");
		}
	}
	public class TCU_HCI_READ_BD_ADDR_REQ : GenericHciRequest
	{
		public TCU_HCI_READ_BD_ADDR_REQ() : base()
		{
			base.Init(0x09, 0x10, 0);
		}
	}
	public class TCU_HCI_READ_BD_ADDR_RESP : GenericHciEvent
	{
		public BdAddress BdAddr;
		public TCU_HCI_READ_BD_ADDR_RESP() : base() { }

		public TCU_HCI_READ_BD_ADDR_RESP(byte[] data) : base()
		{
			// Accepts exactly 10 data bytes; the address is read from buf index 7, which is
			// data[4].
			if (data.Length != (10)) throw new Exception("Received event length mismatch.");

			int offset = base.Init(0xFF, 11);
			buf[offset] = (byte)(data.Length);

			Array.Copy(data, 0, buf, offset + 1, data.Length);

			BdAddr = new BdAddress(buf, offset + 5);
		}
	}
	public class TCU_HCI_M2_MESSAGE_xET_REQ : GenericHciRequest
	{
		public TCU_HCI_M2_MESSAGE_xET_REQ() : base() { }
		/// <summary>
		/// Builds a 9-byte parameter block: type at index 1, 0x14 at 5, information_id at 6, 0xFF
		/// at 7 and 0x00 at 8. Indices 0 and 2 to 4 keep the zero a new array starts with.
		/// </summary>
		public void Init(byte type, byte information_id)
		{
			int len = 9;
			int offset = base.Init(0x08, 0xFC, len);
			buf[offset + 1] = type;
			buf[offset + 5] = 0x14;
			buf[offset + 6] = information_id;
			buf[offset + 7] = 0xFF;
			buf[offset + 8] = 0x00;
		}
		/// <summary>
		/// Same block with 0x10 at index 8, the data count at 9 and the data from 10, so three data
		/// bytes give 13 parameters and a 17-byte buffer.
		/// </summary>
		public void Init(byte type, byte information_id, byte[] data)
		{
			int len = data.Length + 10;
			int offset = base.Init(0x08, 0xFC, len);
			buf[offset + 1] = type;
			buf[offset + 5] = 0x14;
			buf[offset + 6] = information_id;
			buf[offset + 7] = 0xFF;
			buf[offset + 8] = 0x10;
			buf[offset + 9] = (byte)data.Length;
			Array.Copy(data, 0, buf, offset + 10, data.Length);
		}
		/// <summary>
		/// Same block with 0x02 at index 8 and the value big-endian at 9 and 10: 0x1234 is written
		/// as 0x12, 0x34.
		/// </summary>
		public void Init(byte type, byte information_id, UInt16 data)
		{
			int offset = base.Init(0x08, 0xFC, 0x0b);
			buf[offset + 1] = type;
			buf[offset + 5] = 0x14;
			buf[offset + 6] = information_id;
			buf[offset + 7] = 0xFF;
			buf[offset + 8] = 0x02;
			buf[offset + 9] = (byte)((data >> 8) & 0xff);
			buf[offset + 10] = (byte)(data & 0xff);
		}
	}
	public class TCU_HCI_M2_MESSAGE_SET_REQ : TCU_HCI_M2_MESSAGE_xET_REQ
	{
		public TCU_HCI_M2_MESSAGE_SET_REQ() : base() { }
		/// <summary>
		/// Each overload fixes the type to the setting request constant and forwards to the
		/// matching base Init.
		/// </summary>
		public void Init(byte information_id)
		{
			base.Init(Hci_Request_Command_Type.InformationSettingRequestCommand, information_id);
		}
		public void Init(byte information_id, byte[] data)
		{
			Init(Hci_Request_Command_Type.InformationSettingRequestCommand, information_id, data);
		}
		public void Init(byte information_id, UInt16 data)
		{
			Init(Hci_Request_Command_Type.InformationSettingRequestCommand, information_id, data);
		}
	}
	public class TCU_HCI_M2_MESSAGE_GET_REQ : TCU_HCI_M2_MESSAGE_xET_REQ
	{
		public TCU_HCI_M2_MESSAGE_GET_REQ() : base() { }
		/// <summary>
		/// Each overload fixes the type to the getting request constant and forwards to the
		/// matching base Init.
		/// </summary>
		public void Init(byte information_id)
		{
			base.Init(Hci_Request_Command_Type.InformationGettingRequestCommand, information_id);
		}
		public void Init(byte information_id, byte[] data)
		{
			Init(Hci_Request_Command_Type.InformationGettingRequestCommand, information_id, data);
		}
		public void Init(byte information_id, UInt16 data)
		{
			Init(Hci_Request_Command_Type.InformationGettingRequestCommand, information_id, data);
		}
	}
	public class TCU_HCI_M2_MESSAGE_xET_RESP : GenericHciEvent
	{
		public byte Result;
		protected int offset;
		public TCU_HCI_M2_MESSAGE_xET_RESP() : base() { }
		/// <summary>
		/// Rebuilds [0x04, 0xFF, count, data...] and reads Result from buf[11], which is data[8],
		/// so data needs at least 9 bytes.
		/// </summary>
		public TCU_HCI_M2_MESSAGE_xET_RESP(byte[] data) : base()
		{
			offset = base.Init(0xFF, data.Length + 1);
			buf[offset] = (byte)(data.Length);
			Array.Copy(data, 0, buf, offset + 1, data.Length);
			Result = buf[offset + 9];
		}
	}
	public class TCU_HCI_M2_BTL_SET_I2C_ENABLE_REQ : TCU_HCI_M2_MESSAGE_SET_REQ
	{
		public TCU_HCI_M2_BTL_SET_I2C_ENABLE_REQ(byte SclFrequencySetting, byte SetSpikeRemovalFilterNumber) : base()
		{
			// SclFrequencySetting goes into the high byte and so is sent first: 0x02 and 0x05 give
			// 0x0205, sent as 0x02 0x05.
			UInt16 value = (UInt16)((SclFrequencySetting << 8) | SetSpikeRemovalFilterNumber);
			base.Init(Hci_Information_Id.BtlSetI2cEnable, value);
		}
	}
	public class TCU_HCI_M2_BTL_SET_I2C_ENABLE_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
	{
		public TCU_HCI_M2_BTL_SET_I2C_ENABLE_RESP() : base() { }
		public TCU_HCI_M2_BTL_SET_I2C_ENABLE_RESP(byte[] data) : base(data) { }
	}
	public class TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_REQ : TCU_HCI_M2_MESSAGE_GET_REQ
	{
		public TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_REQ(byte EepromDeviceAddress, byte EepromSize, byte ReadStartAddress) : base()
		{
			// The three values form the data block in argument order.
			byte[] data = new byte[3];
			data[0] = EepromDeviceAddress;
			data[1] = EepromSize;
			data[2] = ReadStartAddress;
			base.Init(Hci_Information_Id.BtlGetAlldataReadEeprom, data);
		}
	}
	public class TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
	{
		public TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_RESP() : base() { }
		public TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_RESP(byte[] data) : base(data) { }
	}
	public class TCU_HCI_M2_BTL_SET_WRITE_RAM_REQ : TCU_HCI_M2_MESSAGE_SET_REQ
	{
		public TCU_HCI_M2_BTL_SET_WRITE_RAM_REQ(byte offset, byte[] buf) : base()
		{
			// Prepends offset to the bytes to write, so n bytes give an (n + 1)-byte data block.
			byte[] data = new byte[buf.Length + 1];
			data[0] = offset;
			Array.Copy(buf, 0, data, 1, buf.Length);
			base.Init(Hci_Information_Id.BtlSetWriteRam, data);
		}
	}
	public class TCU_HCI_M2_BTL_SET_WRITE_RAM_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
	{
		public TCU_HCI_M2_BTL_SET_WRITE_RAM_RESP() : base() { }
		public TCU_HCI_M2_BTL_SET_WRITE_RAM_RESP(byte[] data) : base(data) { }
	}
	public class TCU_HCI_M2_BTL_SET_WRITE_EEPROM_REQ : TCU_HCI_M2_MESSAGE_SET_REQ
	{
		public TCU_HCI_M2_BTL_SET_WRITE_EEPROM_REQ(byte DeviceAddress, byte NumberOfWritableInWriteCycle, byte RamStartAddress, byte SizeOfWrite) : base()
		{
			// The four values form the data block in argument order.
			byte[] data = new byte[4];
			data[0] = DeviceAddress;
			data[1] = NumberOfWritableInWriteCycle;
			data[2] = RamStartAddress;
			data[3] = SizeOfWrite;
			base.Init(Hci_Information_Id.BtlSetWriteEeprom, data);
		}
	}
	public class TCU_HCI_M2_BTL_SET_WRITE_EEPROM_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
	{
		public TCU_HCI_M2_BTL_SET_WRITE_EEPROM_RESP() : base() { }
		public TCU_HCI_M2_BTL_SET_WRITE_EEPROM_RESP(byte[] data) : base(data) { }
	}
	public class TCU_HCI_GET_FIRMWARE_VERSION_REQ : TCU_HCI_M2_MESSAGE_GET_REQ
	{
		public TCU_HCI_GET_FIRMWARE_VERSION_REQ() : base()
		{
			base.Init(Hci_Information_Id.GetFirmwareVersion);
		}
	}
	public class TCU_HCI_GET_FIRMWARE_VERSION_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
	{
		public string Version;
		public TCU_HCI_GET_FIRMWARE_VERSION_RESP() : base() { }
		public TCU_HCI_GET_FIRMWARE_VERSION_RESP(byte[] data) : base(data)
		{
			// Takes data from index 10 up to but not including the last byte: 20 data bytes give a
			// 9-character string.
			Version = ASCIIEncoding.ASCII.GetString(data, 10, data.Length - 11);
		}
	}
	public class TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_REQ : TCU_HCI_M2_MESSAGE_SET_REQ
	{
		public TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_REQ() : base()
		{
			base.Init(Hci_Information_Id.BtlEepromWriteProtectionEnable);
		}
	}
	public class TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_RESP : TCU_HCI_M2_MESSAGE_xET_RESP
	{
		public TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_RESP() : base() { }
		public TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_RESP(byte[] data) : base(data) { }
	}
	public class TCU_HCI_UART_RTSCTS_CONTROL_REQ : GenericHciRequest
	{
		public TCU_HCI_UART_RTSCTS_CONTROL_REQ(bool enable)
		{
			// The parameters 0x00, 0x93 and the flag byte follow the 0x08 0xFC opcode, giving a
			// 7-byte request.
			int offset = base.Init(0x08, 0xFC, 3);
			buf[offset] = 0x00;
			buf[offset + 1] = 0x93;
			// 0x00 is off, 0xff is on
			if (enable)
				buf[offset + 2] = 0xff;
			else
				buf[offset + 2] = 0x00;
		}
	}
}
