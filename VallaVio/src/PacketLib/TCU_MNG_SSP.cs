/*
 * Decodes and builds Secure Simple Pairing packets. Four event classes decode incoming SSP info
 * events, six request classes each build an SSP set request around an HCI command, and a response
 * base class with six subclasses checks the reply to each command. All four events pass
 * TCU_MNG_SSP_INFO_EVENT to the base, so that opcode alone does not tell them apart. Each decoder
 * gets an offset into buf from Initialise(data), then reads fields in wire order with a running
 * cursor b. It sets isValid only after the last field, so any early return leaves the packet
 * invalid. Each response subclass fixes the same two opcode bytes that its matching request writes
 * first, for example 0x2B, 0x04.
 */
using System;
using System.Collections.Generic;


namespace VallaVio
{
	/*
	 * TCU_MNG_SSP - Secure Simple Pairing 
	 */




  public class HCI_IO_Capability_Response_Event : BmiAnswerPacket {

		/// <summary>
		/// Op_Code and Parameter_Length are the first two payload bytes, stored as read; the
		/// constructor never compares Parameter_Length with the bytes that follow.
		/// </summary>
		public byte Op_Code { get; private set; }
    public int Parameter_Length { get; private set; }
    public BdAddress Bd_addr { get; private set; }
    public byte IO_Capability { get; private set; }
    public byte OOB_Data_Present { get; private set; }
    public byte Authentication_Requirement { get; private set; }

    /// <summary>
    /// Layout after the offset is op code, parameter length, address, then one byte each for IO
    /// capability, OOB flag and authentication requirement.
    /// </summary>
    public HCI_IO_Capability_Response_Event(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_INFO_EVENT)
		{

      // A payload of fewer than three bytes past the header is dropped here, before Initialise
      // runs, so every property keeps its default and isValid stays false.
      if ( ( data.Length - Constants.HEADER_LEN ) < 3 ) return;

			offset = Initialise (data);
			// A negative offset from Initialise means the frame was refused; returning here leaves
			// isValid false.
			if (offset < 0) return;
      int b = 0; 

			Op_Code = buf[offset + b];
			b++;
			Parameter_Length = buf[offset + b];
			b++;

			// The cursor advances by Bd_addr.Length, taken from the parsed address, rather than by
			// a fixed count.
			Bd_addr = new BdAddress(buf, offset + b);
			b += Bd_addr.Length;
			IO_Capability = buf[offset + b];
			b++;
			OOB_Data_Present = buf[offset + b];
			b++;
			Authentication_Requirement = buf[offset + b];
			b++;

			isValid = true;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Op_Code: " + string.Format("0x{0:x2}",Op_Code),
				"Parameter_Length: " + Parameter_Length,
				"Bd_addr: " + Bd_addr.ToString(),
				"IO_Capability: " + string.Format("0x{0:x2}",IO_Capability),
				"OOB_Data_Present: " + string.Format("0x{0:x2}",OOB_Data_Present),
				"Authentication_Requirement: " + string.Format("0x{0:x2}",Authentication_Requirement),

      };
    }
  }


  /// <summary>
  /// Same header as the IO capability event, but a four-byte numeric value follows the address.
  /// </summary>
  public class HCI_IO_User_Confirmation_Request_Event : BmiAnswerPacket {

		public byte Op_Code { get; private set; }
    public int Parameter_Length { get; private set; }
    public BdAddress Bd_addr { get; private set; }
    public uint Numeric_Value { get; private set; }

    public HCI_IO_User_Confirmation_Request_Event(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_INFO_EVENT)
		{

      if ( ( data.Length - Constants.HEADER_LEN ) < 3 ) return;

			offset = Initialise (data);
			if (offset < 0) return;
      int b = 0; 

			Op_Code = buf[offset + b];
			b++;
			Parameter_Length = buf[offset + b];
			b++;

			Bd_addr = new BdAddress(buf, offset + b);
			b += Bd_addr.Length;
			// The four bytes are little-endian: bytes 40 E2 01 00 give 0x0001E240, which is
			// 123456.
			Numeric_Value = ((uint)buf[offset + b + 3] << 24) | ((uint)buf[offset + b + 2] << 16) | ((uint)buf[offset + b + 1] << 8) | (uint)buf[offset + b + 0];
			b += 4;

			isValid = true;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Op_Code: " + string.Format("0x{0:x2}",Op_Code),
				"Parameter_Length: " + Parameter_Length,
				"Bd_addr: " + Bd_addr.ToString(),
				"Numeric_Value: " + string.Format("0x{0:x8}",Numeric_Value),

      };
    }
  }


  /// <summary>
  /// Carries only op code, parameter length and address; no value follows the address.
  /// </summary>
  public class HCI_IO_User_Passkey_Request_Event : BmiAnswerPacket {

		public byte Op_Code { get; private set; }
    public int Parameter_Length { get; private set; }
    public BdAddress Bd_addr { get; private set; }

    public HCI_IO_User_Passkey_Request_Event(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_INFO_EVENT)
		{

      if ( ( data.Length - Constants.HEADER_LEN ) < 3 ) return;

			offset = Initialise (data);
			if (offset < 0) return;
      int b = 0; 

			Op_Code = buf[offset + b];
			b++;
			Parameter_Length = buf[offset + b];
			b++;

			Bd_addr = new BdAddress(buf, offset + b);
			b += Bd_addr.Length;

			isValid = true;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Op_Code: " + string.Format("0x{0:x2}",Op_Code),
				"Parameter_Length: " + Parameter_Length,
				"Bd_addr: " + Bd_addr.ToString(),

      };
    }
  }


  /// <summary>
  /// Unlike the other events, Status comes before the address here, so it is the third byte read.
  /// </summary>
  public class HCI_Simple_Pairing_Complete_Event : BmiAnswerPacket {

		public byte Op_Code { get; private set; }
    public int Parameter_Length { get; private set; }
    public byte Status { get; private set; }
    public BdAddress Bd_addr { get; private set; }

    public HCI_Simple_Pairing_Complete_Event(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_INFO_EVENT)
		{

      if ( ( data.Length - Constants.HEADER_LEN ) < 3 ) return;

			offset = Initialise (data);
			if (offset < 0) return;
      int b = 0; 

			Op_Code = buf[offset + b];
			b++;
			Parameter_Length = buf[offset + b];
			b++;
			Status = buf[offset + b];
			b++;

			Bd_addr = new BdAddress(buf, offset + b);
			b += Bd_addr.Length;

			isValid = true;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Op_Code: " + string.Format("0x{0:x2}",Op_Code),
				"Parameter_Length: " + Parameter_Length,
				"Status: " + string.Format("0x{0:x2}",Status),
				"Bd_addr: " + Bd_addr.ToString(),

      };
    }
  }


	/// <summary>
	/// Base for replies to SSP set requests. OpCode_Low and OpCode_High hold the command opcode
	/// that the reply must echo; the subclasses below supply fixed pairs.
	/// </summary>
	public class TCU_MNG_SSP_SET_RESP : BmiAnswerPacket {
		byte OpCode_Low;
		byte OpCode_High;

    public RenbeliaStatus Status { get; private set; }
    public BdAddress Bd_addr { get; private set; }
    public byte Hci_Status { get; private set; }


    /// <summary>
    /// Creates an instance holding only the expected opcode pair, with no fields parsed and isValid
    /// left unset.
    /// </summary>
    public TCU_MNG_SSP_SET_RESP(byte OpCode_Low, byte OpCode_High)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_RESP)
		{
			this.OpCode_Low = OpCode_Low;
			this.OpCode_High = OpCode_High;
		}

    /// <summary>
    /// Expected payload is a status byte, then an HCI Command Complete event, then the HCI status
    /// and the address. The event's length, code, parameter length and packet count must match the
    /// constants, and its opcode must equal the pair passed in.
    /// </summary>
    public TCU_MNG_SSP_SET_RESP(byte OpCode_Low, byte OpCode_High, byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_RESP)
		{
			this.OpCode_Low = OpCode_Low;
			this.OpCode_High = OpCode_High;

			offset = Initialise (data);
			if (offset < 0) return;

			int b = 0;
			Status = new RenbeliaStatus(buf[offset + b]);
			b++;
			// Each check returns at the first mismatch, so a reply to another command, or one with
			// unexpected lengths, stays invalid with Hci_Status and Bd_addr unset; Status is
			// already filled in by then.
			if (buf[offset + b] != (int)SspSetRespHciEvent.Length) return;
			b++;
			if (buf[offset + b] != (int)GenericHciPacket.Events.Command_Complete) return;
			b++;
			if (buf[offset + b] != (int)SspSetRespHciEvent.ParameterLength) return;
			b++;
			if (buf[offset + b] != (int)SspSetRespHciEvent.NumHciCommandPackets) return;
			b++;
			if (buf[offset + b] != OpCode_Low) return;
			b++;
			if (buf[offset + b] != OpCode_High) return;
			b++;
			Hci_Status = buf[offset + b];
			b++;

      Bd_addr = new BdAddress(buf, offset + b);
			b += Bd_addr.Length;

			isValid = true;
		}

		public override List<string> Debug() {
			return new List<string>() {
				"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
				"Hci_Status: " + string.Format("0x{0:x2}",Hci_Status),
				"Bd_addr: " + Bd_addr.ToString(),
			};
		}
	}


  /// <summary>
  /// Builds the IO capability request reply; the enum comments below list the byte values for each
  /// option.
  /// </summary>
  public class TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply : BmiPacket {
    // 'IO_Capability' is an ENUM:
    //    HCI_IO_CAPABILITY_DISPLAY_ONLY 0x00
    //    HCI_IO_CAPABILITY_DISPLAY_YES_NO 0x01
    //    HCI_IO_CAPABILITY_KEYBOARD_ONLY 0x02
    //    HCI_IO_CAPABILITY_NO_IO 0x03
    // 'OOB_Data_Present' is an ENUM:
    //    OOB_AUTHENTICATION_DATA_NOT_PRESENT 0x00
    //    OOB_AUTHENTICATION_DATA_FROM_REMOTE_DEVICE_PRESENT 0x01
    // 'Authentication_Requirement' is an ENUM:
    //    HCI_AUTHENTICATION_REQUIREMENTS_MITM_PROTECTION_NOT_REQUIRED_NO_BONDING 0x00
    //    HCI_AUTHENTICATION_REQUIREMENTS_MITM_PROTECTION_REQUIRED_NO_BONDING 0x01
    //    HCI_AUTHENTICATION_REQUIREMENTS_MITM_PROTECTION_NOT_REQUIRED_DEDICATED_BONDING 0x02
    //    HCI_AUTHENTICATION_REQUIREMENTS_MITM_PROTECTION_REQUIRED_DEDICATED_BONDING 0x03
    //    HCI_AUTHENTICATION_REQUIREMENTS_MITM_PROTECTION_NOT_REQUIRED_GENERAL_BONDING 0x04
    //    HCI_AUTHENTICATION_REQUIREMENTS_MITM_PROTECTION_REQUIRED_GENERAL_BONDING 0x05

    private BdAddress Bd_Addr;
    private byte IO_Capability;
    private byte OOB_Data_Present;
    private byte Authentication_Requirement;

    public TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(BdAddress Bd_Addr, byte IO_Capability, byte Authentication_Requirement)
    : base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
    {
      this.Bd_Addr = Bd_Addr;
      this.IO_Capability = IO_Capability;
      // The OOB flag is always sent as 0, since the constructor takes no value for it.
      this.OOB_Data_Present = 0;
      this.Authentication_Requirement = Authentication_Requirement;

      // Payload size is three leading bytes, the address, then the three option bytes.
      offset = Initialise(3 + Bd_Addr.Length + 3);
      int b = 0;

      // Opcode low byte then high byte, the pair that
      // TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Reply checks in the reply.
      buf[offset+b] = 0x2B;
      b++;
      buf[offset+b] = 0x04;
      b++;

      // Fixed length for the bytes that follow: a six-byte address plus three option bytes gives
      // 9.
      buf[offset+b] = 0x09;
      b++;

      Array.Copy(Bd_Addr.Data, 0, buf, offset+b, Bd_Addr.Length);
      b += Bd_Addr.Length;

      buf[offset+b] = IO_Capability;
      b++;
      buf[offset+b] = OOB_Data_Present;
      b++;
      buf[offset+b] = Authentication_Requirement;
      b++;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
				"IO_Capability: " + string.Format("0x{0:x2}",IO_Capability),
				"OOB_Data_Present: " + string.Format("0x{0:x2}",OOB_Data_Present),
				"Authentication_Requirement: " + string.Format("0x{0:x2}",Authentication_Requirement),
      };
    }
  }

  /// <summary>
  /// Builds the negative reply to an IO capability request: opcode, length, address and one reason
  /// byte.
  /// </summary>
  public class TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Negative_Reply : BmiPacket {

    private BdAddress Bd_Addr;
    private byte Error_Case;

    public TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Negative_Reply(BdAddress Bd_Addr)
    : base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
    {
      this.Bd_Addr = Bd_Addr;
			// The reason byte is fixed, so callers cannot choose it.
			this.Error_Case = 0x38;

      offset = Initialise(3 + Bd_Addr.Length + 1);
      int b = 0;

      buf[offset+b] = 0x34;
      b++;
      buf[offset+b] = 0x04;
      b++;

      // 7 counts a six-byte address plus the single reason byte.
      buf[offset+b] = 0x07;
      b++;

      Array.Copy(Bd_Addr.Data, 0, buf, offset+b, Bd_Addr.Length);
      b += Bd_Addr.Length;

      buf[offset+b] = Error_Case;
      b++;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
				"Error_Case: " + string.Format("0x{0:x2}",Error_Case),
      };
    }
  }

  /// <summary>
  /// Builds the passkey reply, which sends the passkey as a four-byte little-endian number after
  /// the address.
  /// </summary>
  public class TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply : BmiPacket {

    private BdAddress Bd_Addr;
    private uint PassKey;

    public TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply(BdAddress Bd_Addr, uint PassKey)
    : base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
    {
      this.Bd_Addr = Bd_Addr;
      this.PassKey = PassKey;

      offset = Initialise(3 + Bd_Addr.Length + 4);
      int b = 0;

      buf[offset+b] = 0x2E;
      b++;
      buf[offset+b] = 0x04;
      b++;

      // 0x0A, that is 10, counts a six-byte address plus four passkey bytes.
      buf[offset+b] = 0x0A;
      b++;

      Array.Copy(Bd_Addr.Data, 0, buf, offset+b, Bd_Addr.Length);
      b += Bd_Addr.Length;

			// Low byte first: 123456 (0x0001E240) is written as 40 E2 01 00, the inverse of how
			// Numeric_Value is read.
			buf[offset+b] = (byte)((PassKey) & 0xFF);
      b++;
			buf[offset+b] = (byte)((PassKey>>8) & 0xFF);
      b++;
			buf[offset+b] = (byte)((PassKey>>16) & 0xFF);
      b++;
			buf[offset+b] = (byte)((PassKey>>24) & 0xFF);
      b++;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
				"PassKey: " + PassKey,
      };
    }
  }

  /// <summary>
  /// Negative passkey reply: only the address follows the opcode and length.
  /// </summary>
  public class TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply : BmiPacket {

    private BdAddress Bd_Addr;

    public TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply(BdAddress Bd_Addr)
    : base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
    {
      this.Bd_Addr = Bd_Addr;

      offset = Initialise(3 + Bd_Addr.Length);
      int b = 0;

      buf[offset+b] = 0x2F;
      b++;
      buf[offset+b] = 0x04;
      b++;

      // 6 counts the address bytes alone.
      buf[offset+b] = 0x06;
      b++;

      Array.Copy(Bd_Addr.Data, 0, buf, offset+b, Bd_Addr.Length);
      b += Bd_Addr.Length;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
      };
    }
  }

  /// <summary>
  /// Confirmation reply: same shape as the negative passkey reply, differing only in the opcode low
  /// byte 0x2C.
  /// </summary>
  public class TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply : BmiPacket {

    private BdAddress Bd_Addr;

    public TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(BdAddress Bd_Addr)
    : base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
    {
      this.Bd_Addr = Bd_Addr;

      offset = Initialise(3 + Bd_Addr.Length);
      int b = 0;

      buf[offset+b] = 0x2C;
      b++;
      buf[offset+b] = 0x04;
      b++;

      buf[offset+b] = 0x06;
      b++;

      Array.Copy(Bd_Addr.Data, 0, buf, offset+b, Bd_Addr.Length);
      b += Bd_Addr.Length;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
      };
    }
  }

  /// <summary>
  /// Negative confirmation reply with opcode 0x2D, 0x04 and the address only.
  /// </summary>
  public class TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply : BmiPacket {

    private BdAddress Bd_Addr;

    public TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply(BdAddress Bd_Addr)
    : base(Constant_BmiOpCodes.TCU_MNG_SSP_SET_REQ)
    {
      this.Bd_Addr = Bd_Addr;

      offset = Initialise(3 + Bd_Addr.Length);
      int b = 0;

      buf[offset+b] = 0x2D;
      b++;
      buf[offset+b] = 0x04;
      b++;

      buf[offset+b] = 0x06;
      b++;

      Array.Copy(Bd_Addr.Data, 0, buf, offset+b, Bd_Addr.Length);
      b += Bd_Addr.Length;
    }

    public override List<string> Debug() {
      return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
      };
    }
  }




  /// <summary>
  /// Each subclass below fixes the opcode pair that its request writes. A reply decoded through the
  /// wrong subclass fails the opcode check and stays invalid.
  /// </summary>
  public class TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Reply : TCU_MNG_SSP_SET_RESP {

    /// <summary>
    /// The no-argument form creates an unparsed instance with only the opcode pair set.
    /// </summary>
    public TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Reply ()
			: base(0x2B, 0x04)
		{
    }

    public TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Reply (byte[] data)
			: base(0x2B, 0x04, data)
		{
    }
  }

  public class TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Negative_Reply : TCU_MNG_SSP_SET_RESP {

    public TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Negative_Reply ()
			: base(0x34, 0x04)
		{
    }

    public TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Negative_Reply (byte[] data)
			: base(0x34, 0x04, data)
		{
    }
  }

  public class TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Reply : TCU_MNG_SSP_SET_RESP {

    public TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Reply ()
			: base(0x2C, 0x04)
		{
    }

    public TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Reply (byte[] data)
			: base(0x2C, 0x04, data)
		{
    }
  }

  public class TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Negative_Reply : TCU_MNG_SSP_SET_RESP {

    public TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Negative_Reply ()
			: base(0x2D, 0x04)
		{
    }

    public TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Negative_Reply (byte[] data)
			: base(0x2D, 0x04, data)
		{
    }
  }

  public class TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Reply : TCU_MNG_SSP_SET_RESP {

    public TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Reply ()
			: base(0x2E, 0x04)
		{
    }

    public TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Reply (byte[] data)
			: base(0x2E, 0x04, data)
		{
    }
  }

  public class TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Negative_Reply : TCU_MNG_SSP_SET_RESP {

    public TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Negative_Reply ()
			: base(0x2F, 0x04)
		{
    }

    public TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Negative_Reply (byte[] data)
			: base(0x2F, 0x04, data)
		{
    }
  }

}
