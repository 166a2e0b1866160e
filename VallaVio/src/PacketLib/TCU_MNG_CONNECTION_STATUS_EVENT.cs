/*
 * Defines the types behind a connection-status event. LinkKey is a 16-byte RenbeliaBytes.
 * RenbeliaStatus and RenbeliaConnectionStatus wrap a raw byte and map it to text through
 * per-instance tables, falling back to "Unknown error". The event parses a status byte, a 6-byte
 * address and a connection-status byte. Only when that byte is 0x03 does it also read a 16-byte
 * key and a key-type byte.
 */
using System;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    // LinkKey Value
    public class LinkKey : RenbeliaBytes {
        /// <summary>
        /// Copies 16 bytes from b starting at offset, and the base marks the key valid once the
        /// copy completes.
        /// </summary>
        public LinkKey(byte[] b, int offset)
            : base(16, b, offset) {

        }

        /// <summary>
        /// Parses colon-separated hex text; the bytes are stored in reverse of their text order, as
        /// RenbeliaBytes.FromString does.
        /// </summary>
        public LinkKey(string s)
            : base(16, s) {

        }

        /// <summary>
        /// Creates a zeroed 16-byte key with isValid false.
        /// </summary>
        public LinkKey()
            : base(16) {

        }
    }

    // Parameter Status
    public class RenbeliaStatus {
        /// <summary>
        /// Only four codes are named here; any other byte value is still held as a cast and is
        /// described through ErrorStrings.
        /// </summary>
        public enum ErrorCode {
            Successful = 0x00,
            ParameterFailure = 0x01,
            PinCodeFailure = 0x84,
            LinkKeyFailure = 0x87,
        };

        /// <summary>
        /// Holds whatever byte was received, unchecked.
        /// </summary>
        private ErrorCode Status;
        
        /// <summary>
        /// Maps status codes to text and is built for each instance. Unnamed codes are keyed by
        /// casts, so a value absent from the table, such as 0x06, makes ToString return "Unknown
        /// error".
        /// </summary>
        private Dictionary<ErrorCode, string> ErrorStrings = new Dictionary<ErrorCode, string>() {
            { ErrorCode.Successful, "successful" },
            { ErrorCode.ParameterFailure, "parameter failure" },
	        { (ErrorCode)0x02, "device initialisation finished" },
	        { (ErrorCode)0x03, "no device initialisation" },
	        { (ErrorCode)0x04, "on device searching" },
	        { (ErrorCode)0x05, "on service searching" },
	        { (ErrorCode)0x08, "no setup profile" },
	        { (ErrorCode)0x09, "enable scan mode" },
	        { (ErrorCode)0x0a, "establish acl connection" },
	        { (ErrorCode)0x0c, "no connection established yet" },
	        { (ErrorCode)0x0d, "connection with multi-connection restricted device" },
	        { (ErrorCode)0x0e, "on progress of other profile connection" },
	        { (ErrorCode)0x10, "under connection setup of other profile" },
            { (ErrorCode)0x40, "setup SPP" },
            { (ErrorCode)0x41, "no setup SPP" },
            { (ErrorCode)0x42, "establish SPP connection" },
            { (ErrorCode)0x43, "on releasing SPP connection" },
            { (ErrorCode)0x44, "no SPP connection" },
            { (ErrorCode)0x80, "page timer-out" },
            { (ErrorCode)0x81, "local device connection reject" },
            { (ErrorCode)0x82, "link loss" },
            { (ErrorCode)0x83, "pin code input timer-out" },
            { ErrorCode.PinCodeFailure, "pin code failure" },
            { (ErrorCode)0x85, "local device pin code input reject" },
            { (ErrorCode)0x86, "remote device pin code input reject" },
            { ErrorCode.LinkKeyFailure, "link key failure" },
            { (ErrorCode)0x8c, "SDP connection failure" },
            { (ErrorCode)0x8d, "No supported SDP" },
            { (ErrorCode)0xd0, "SPP connection timer-out" },
            { (ErrorCode)0xd3, "SPP connection failure" },
        };

        /// <summary>
        /// Stores any byte without validation; unknown values only show up when formatted.
        /// </summary>
        public RenbeliaStatus(byte Status) {
            this.Status = (ErrorCode)Status;
        }

        public bool IsEqual(ErrorCode Status) {
            if (this.Status == Status)
                return true;
            else
                return false;
        }

        public override string ToString() {
            string s = "";
            // A failed lookup sets s to null, so the success flag, not s, decides the result.
            bool success = ErrorStrings.TryGetValue(Status, out s);
            if (!success)
                return "Unknown error";
            else return s;
        }

        public string ToStringHex() {
            // Casts back to the raw byte, so 0x84 formats as "0x84" whether or not it has a name.
            return String.Format("0x{0:x2}", (byte)Status);
        }
    }

    // Connection Status
    public class RenbeliaConnectionStatus {
        /// <summary>
        /// Code 0x03 is the only value that makes the event read the extra key fields.
        /// </summary>
        public enum Code {
            Connected = 0x00,
            Disconnected = 0x01,
            ConnectionFailure = 0x02,
            LinkKey = 0x03,
        };
        public Code Status { get; private set; }

        /// <summary>
        /// Codes 0x04 to 0x07 are keyed by casts, and any code not listed gives "Unknown error".
        /// </summary>
        private Dictionary<Code, string> ErrorStrings = new Dictionary<Code, string>() {
            { Code.Connected, "connected" },
            { Code.Disconnected, "disconnected" },
            { Code.ConnectionFailure, "connection failure" },
            { Code.LinkKey, "link key" },
            { (Code)0x04, "mode change active" },
            { (Code)0x05, "mode change hold" },
            { (Code)0x06, "mode change sniff" },
            { (Code)0x07, "mode change park" },
        };

        public RenbeliaConnectionStatus(byte Status) {
            this.Status = (Code)Status;
        }

        public override string ToString() {
            string s = "";
            bool success = ErrorStrings.TryGetValue(Status, out s);
            if (!success)
                return "Unknown error";
            else return s;
        }

        public string ToStringHex() {
            return String.Format("0x{0:x2}", (byte)Status);
        }
    }

    // All Event_Connection_Status events
    public class TCU_MNG_CONNECTION_STATUS_EVENT : BmiAnswerPacket {
        public RenbeliaStatus Status { get; private set; }
        public BdAddress Bd_addr { get; private set; }
        public RenbeliaConnectionStatus Connection_Status { get; private set; }

        public LinkKey Link_Key = null; // Only valid if Connection_Status = 3
        public int Link_Key_Type;  // Only valid if Connection_Status = 3
        
        public TCU_MNG_CONNECTION_STATUS_EVENT(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_CONNECTION_STATUS_EVENT) {

            // The payload must be either 8 bytes (1 status, 6 address, 1 connection status) or 25
            // bytes (those 8 plus a 16-byte key and 1 type byte); any other length is rejected
            // before parsing.
            if (data.Length - Constants.HEADER_LEN != 8 && data.Length - Constants.HEADER_LEN != 25)
                return;
            
            offset = base.Initialise(data);
            if (offset < 0) return;

            int i = 0;
            Status = new RenbeliaStatus(buf[offset + i]);
            i++;
            Bd_addr = new BdAddress(buf, offset + i);
            i += Bd_addr.Length;
            Connection_Status = new RenbeliaConnectionStatus(buf[offset + i]);
            i++;
            // Only connection status 0x03 carries a key. An 8-byte payload with status 0x03 fails
            // the 17-byte check below and stays invalid. A 25-byte payload with any other status
            // is accepted, and its last 17 bytes are not read.
            if (Connection_Status.Status == RenbeliaConnectionStatus.Code.LinkKey) {
                if (buf.Length - (offset + i) < 17)
                    return;
                Link_Key = new LinkKey(buf, offset + i);
                i += Link_Key.Length;
                Link_Key_Type = buf[offset + i];
                i++;
            }

            isValid = true;
        }

        /// <summary>
        /// Adds the key lines only for status 0x03, the only case in which the constructor fills
        /// Link_Key.
        /// </summary>
        public override List<string> Debug() {
            List<string> l = new List<string>();

            l.Add("Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")");
            l.Add("Bd_addr: " + Bd_addr.ToString());
            l.Add("Connection_Status: " + Connection_Status.ToString() + " (" + Connection_Status.ToStringHex() + ")");
            if (Connection_Status.Status == RenbeliaConnectionStatus.Code.LinkKey) {
                l.Add("Link_Key: " + Link_Key.ToString());
                l.Add("Link_Key_Status: " + String.Format("0x{0:x2}", Link_Key_Type));
            }

            return l;
        }
    }
}
