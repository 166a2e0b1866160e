/*
 * Builds and decodes manager packets for PIN pairing, incoming connection requests, connection
 * acceptance, connect cancel and RSSI reads. Event and response classes parse a received frame
 * through Initialise(data), read fields from the returned offset, and set isValid only after the
 * last field. Request classes size their payload with Initialise(len) and write fields from the
 * returned offset in wire order. Unlike the SSP classes, the cursor b here starts at the offset
 * itself rather than at zero.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace VallaVio
{
  public class TCU_MNG_PIN_REQUEST_EVENT : BmiAnswerPacket {

    public BdAddress Bd_addr { get; private set; }
    public int Length_of_Device_Name { get; private set; }
    public string Device_Name { get; private set; }

    /// <summary>
    /// Payload is the address, one name-length byte, then that many UTF-8 name bytes. Payloads
    /// outside 7 to 67 bytes past the header are dropped with isValid false.
    /// </summary>
    public TCU_MNG_PIN_REQUEST_EVENT(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_PIN_REQUEST_EVENT)
		{
			// lower/upper bounds checking
			if (data.Length - Constants.HEADER_LEN < 7 || data.Length - Constants.HEADER_LEN > 67) return;
			offset = Initialise(data);
			if (offset < 0) return;
      int b = offset; 

			Bd_addr = new BdAddress(buf, b);
      b += Bd_addr.Length;
			Length_of_Device_Name = buf[b];
			b++;
      // A zero length gives the placeholder "(unnamed)". Otherwise the length is a byte count
      // decoded as UTF-8, so one character may span several bytes.
      if (Length_of_Device_Name != 0)
				Device_Name = Encoding.UTF8.GetString(buf, b, Length_of_Device_Name);
			else
				Device_Name = "(unnamed)";

			isValid = true;
    }

    public override List<string> Debug() {
			List<string> ret = new List<string> ();
			ret.Add("Bd_addr: " + Bd_addr.ToString());
			ret.Add("Length_of_Device_Name: " + Length_of_Device_Name);
			// Debug skips the name line for zero-length names, so the placeholder is never
			// printed.
			if (Length_of_Device_Name != 0)
				ret.Add("Device_Name: '" + Device_Name + "'");
      return ret;
    }
  }




  public class TCU_MNG_PIN_WRITE_REQ : BmiPacket {

		private BdAddress Bd_Addr;
		private int Length_of_PIN_Code;
		private string PIN_Code;

    /// <summary>
    /// Layout is the address, a PIN byte-count byte, then the PIN bytes.
    /// </summary>
    public TCU_MNG_PIN_WRITE_REQ(BdAddress Bd_Addr, string PIN_Code)
			: base(Constant_BmiOpCodes.TCU_MNG_PIN_WRITE_REQ)
		{
			this.Bd_Addr = Bd_Addr;
			this.PIN_Code = PIN_Code;
			// The limit counts UTF-8 bytes, not characters: "1234" counts 4, while a PIN with
			// multi-byte characters reaches 16 sooner. The exception is thrown before any buffer
			// is set up.
			Length_of_PIN_Code  = Encoding.UTF8.GetByteCount(PIN_Code);
			if (Length_of_PIN_Code > 16) throw new ArgumentException ("Length_of_PIN_Code out of bounds");

			offset = Initialise(Bd_Addr.Length + 1 + Length_of_PIN_Code);
			int b = offset;

			// Bd_Addr
			Array.Copy(Bd_Addr.Data, 0, buf, b, Bd_Addr.Length);
			b += Bd_Addr.Length;

			// Length_of_PIN_Code
			buf[b] = (byte)Length_of_PIN_Code;
			b++;

			// PIN_Code can't be longer than 16 chars
			Encoding.UTF8.GetBytes (PIN_Code, 0, PIN_Code.Length, buf, b);
    }

    public override List<string> Debug() {
			List<string> ret = new List<string> ();
		  ret.Add("Bd_addr: " + Bd_Addr.ToString());
			ret.Add("Length_of_PIN_Code: " + Length_of_PIN_Code + string.Format(" (0x{0:x2})", Length_of_PIN_Code));

      string s = "PIN_Code: ";
			if (Length_of_PIN_Code == 0)
        s += "(unset)";
			else {
        s += PIN_Code;
      }
			ret.Add(s);
      return ret;
    }
	}




	public class TCU_MNG_PIN_WRITE_RESP : BmiAnswerPacket {

		public RenbeliaStatus Status { get; private set; }
		public BdAddress Bd_addr { get; private set; }

		public TCU_MNG_PIN_WRITE_RESP()
			: base(Constant_BmiOpCodes.TCU_MNG_PIN_WRITE_RESP)
		{
		}

		/// <summary>
		/// Reads a status byte followed by the address, with no length check before reading.
		/// </summary>
		public TCU_MNG_PIN_WRITE_RESP(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_PIN_WRITE_RESP)
		{
			offset = Initialise (data);
			if (offset < 0) return;
			int b = offset; 

			Status = new RenbeliaStatus(buf[b]);
			b++;
			Bd_addr = new BdAddress(buf, b);

			isValid = true;
		}

		public override List<string> Debug() {
			return new List<string>() {
				"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
			  "Bd_addr: " + Bd_addr.ToString(),
			};
		}
	}




  public class TCU_MNG_CONNECTION_REQUEST_EVENT : BmiAnswerPacket {

    public BdAddress Bd_addr { get; private set; }
    public int Class_of_Device { get; private set; }

    /// <summary>
    /// The payload past the header must be exactly 9 bytes: the address plus three class bytes.
    /// </summary>
    public TCU_MNG_CONNECTION_REQUEST_EVENT(byte[] data)
		: base(Constant_BmiOpCodes.TCU_MNG_CONNECTION_REQUEST_EVENT)
		{
			if (data.Length - Constants.HEADER_LEN != 9) return;
			offset = Initialise(data);
			if (offset < 0) return;
      int b = offset; 

      Bd_addr = new BdAddress(buf, b);
      b += Bd_addr.Length;
			// Class of device is three little-endian bytes: 0C 02 5A gives 0x5A020C.
			Class_of_Device = (buf[b+2] << 16) | (buf[b+1] << 8) | buf[b];
			b += 3;

			isValid = true;
    }

    public override List<string> Debug() {
      return new List<string>() {"Bd_addr: " + Bd_addr.ToString(), "Class_of_Device: " + string.Format("0x{0:x6}", Class_of_Device)};
    }
  }




  public class TCU_MNG_CONNECTION_ACCEPT_REQ : BmiPacket {

    private byte Response_Type;
		private BdAddress Bd_Addr;
		private LinkKey Link_Key;

    /// <summary>
    /// Payload is the response type, the address, a key-present flag, then the key only if
    /// Link_Key.isValid.
    /// </summary>
    public TCU_MNG_CONNECTION_ACCEPT_REQ(byte Response_Type, BdAddress Bd_Addr, LinkKey Link_Key)
			: base(Constant_BmiOpCodes.TCU_MNG_CONNECTION_ACCEPT_REQ)
    {
	    this.Response_Type = Response_Type;
			this.Bd_Addr = Bd_Addr;
			this.Link_Key = Link_Key;

      // With a six-byte address and no key the size is 1 + 6 + 1 = 8; a valid key adds its Length.
      int len = 1 + Bd_Addr.Length + 1;
			if (Link_Key.isValid)
				len += Link_Key.Length;
			offset = Initialise(len);
			int b = offset;

			//Response_Type
			buf[b] = Response_Type;
			b++;
			//Bd_Addr
      Array.Copy(Bd_Addr.Data, 0, buf, b, Bd_Addr.Length);
      b += Bd_Addr.Length;
			//Is_LinkKey_Present
      if (Link_Key.isValid == false)
			{
			  buf[b] = 0;
		  }
      else
			{
				// Flag 1 is followed by the key bytes, so only this branch moves the cursor past
				// the flag; with flag 0 the payload ends at the flag.
				buf[b] = 1;
				b++;
        //LinkKey
        Array.Copy(Link_Key.Data, 0, buf, b, Link_Key.Length);
      }
    }

    public override List<string> Debug() {
      List<string> ret = new List<string>();
      ret.Add("Response_Type: " + string.Format("0x{0:x2}", Response_Type));
      ret.Add("Bd_Addr: " + Bd_Addr.ToString());
			if (Link_Key != null)
        ret.Add("Link_Key: " + Link_Key.ToString());
      return ret;
    }
  }


	public class TCU_MNG_CONNECTION_ACCEPT_RESP : BmiAnswerPacket {
		public RenbeliaStatus Status { get; private set; }

		public TCU_MNG_CONNECTION_ACCEPT_RESP()
			: base(Constant_BmiOpCodes.TCU_MNG_CONNECTION_ACCEPT_RESP)
		{
		}

		/// <summary>
		/// The payload is a single status byte.
		/// </summary>
		public TCU_MNG_CONNECTION_ACCEPT_RESP(byte[] data)
			: base(Constant_BmiOpCodes.TCU_MNG_CONNECTION_ACCEPT_RESP)
		{
			offset = Initialise (data);
			if (offset < 0) return;

			Status = new RenbeliaStatus(buf[offset]);

			isValid = true;
		}

		public override List<string> Debug() {
			return new List<string>() {
				"Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
			};
		}
	}




	public class TCU_MNG_REMOTE_CONNECT_CANCEL_REQ : BmiPacket {
	
		public TCU_MNG_REMOTE_CONNECT_CANCEL_REQ()
			: base(Constant_BmiOpCodes.TCU_MNG_REMOTE_CONNECT_CANCEL_REQ)
		{
			// Zero-length payload; Debug therefore returns an empty list.
			offset = Initialise(0);
		}
	
		public override List<string> Debug() {
	  	List<string> ret = new List<string> ();
	  	return ret;
		}
	}


	public class TCU_MNG_READ_RSSI_REQ : BmiPacket {

		private BdAddress Bd_Addr;

		/// <summary>
		/// The payload is the address alone.
		/// </summary>
		public TCU_MNG_READ_RSSI_REQ(BdAddress Bd_Addr)
			: base(Constant_BmiOpCodes.TCU_MNG_READ_RSSI_REQ)
		{
			this.Bd_Addr = Bd_Addr;
			int len = Bd_Addr.Length;

			offset = Initialise(len);
			int b = offset;

			// Bd_Addr
			Array.Copy(Bd_Addr.Data, 0, buf, b, Bd_Addr.Length);
		}

		public override List<string> Debug() {
			return new List<string>() {
				"Bd_Addr: " + Bd_Addr.ToString(),
			};
		}
	}
}
