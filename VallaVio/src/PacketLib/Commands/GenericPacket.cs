/*
 * Builds and checks the byte frames sent to and received from the module. UartTransportPacket owns
 * the buffer and its 3-byte little-endian length, which counts itself; GenericPacket adds service
 * ID, opcode and a 2-byte parameter length. Either Initialise overload fills buf: the int one
 * allocates and writes the header, returning where parameters go, the byte[] one adopts a received
 * frame, and ToBytes returns buf itself.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
    // UART transport layer: total length (3 bytes, counting itself) and the rest of the frame
    public class UartTransportPacket
    {
        protected byte[] buf;

        /// <summary>
        /// len counts everything after the length field: len 4 gives a 7-byte buf starting 07 00
        /// 00, and 3 is the offset after it.
        /// </summary>
        public virtual int Initialise(int len) {
            buf = new byte[3 + len];
            buf[0] = (byte)(buf.Length & 0xFF);
            buf[1] = (byte)((buf.Length >> 8) & 0xFF);
            buf[2] = (byte)((buf.Length >> 16) & 0xFF);
            return 3;
        }

        public virtual int Initialise(byte[] data) {
            buf = data;
            return 3;
        }

        public byte[] ToBytes() {
            return buf;
        }

        public List<string> DebugUartTransportPacket() {
            List<string> l = new List<string>();
            if (buf == null)
                return l;
            l.Add("Length: " + buf.Length + String.Format(" (0x{0:x6})", buf.Length));
            string s = "Data:";
            foreach (byte b in buf)
                s += String.Format(" 0x{0:x2}", b);
            l.Add(s);
            return l;
        }
    }

    // TCU frame: service ID, opcode, parameter length (2 bytes) and parameters
    public class GenericPacket : UartTransportPacket
    {
        public byte ServiceId { get; private set; }
        public byte OpCode { get; private set; }

        public GenericPacket(byte serviceId, byte opCode) {
            ServiceId = serviceId;
            OpCode = opCode;
        }

        // a custom command: one whole frame
        public GenericPacket(byte[] command) {
            if (command.Length < Constants.HEADER_LEN)
                throw new ArgumentException("Command shorter than the " + Constants.HEADER_LEN + " byte header");
            // The first three bytes, least significant first, must equal the whole command length,
            // so a 9-byte command starts 09 00 00; bytes 5 and 6 give the parameter count.
            if ((command[0] | (command[1] << 8) | (command[2] << 16)) != command.Length)
                throw new ArgumentException("Packet length does not match the command length " + command.Length);
            if ((command[5] | (command[6] << 8)) != command.Length - Constants.HEADER_LEN)
                throw new ArgumentException("Parameter length does not match the parameters");
            ServiceId = command[3];
            OpCode = command[4];
            buf = command;
        }

        /// <summary>
        /// For len 2: buf is 9 bytes, 09 00 00, ServiceId, OpCode, 02 00, and the returned 7 is
        /// where a subclass writes the two parameter bytes.
        /// </summary>
        public override int Initialise(int len) {
            int offset = base.Initialise(4 + len);
            buf[offset] = ServiceId;
            buf[offset + 1] = OpCode;
            buf[offset + 2] = (byte)(len & 0xFF);
            buf[offset + 3] = (byte)((len >> 8) & 0xFF);
            return offset + 4;
        }

        // returns the offset of the parameters, negative when data is not a frame of this packet
        public override int Initialise(byte[] data) {
            // Rejects frames of another service or opcode, so each packet type only parses its own
            // answers.
            if (data.Length < Constants.HEADER_LEN || data[3] != ServiceId || data[4] != OpCode)
                return -1;
            if ((data[0] | (data[1] << 8) | (data[2] << 16)) != data.Length)
                return -1;
            if ((data[5] | (data[6] << 8)) != data.Length - Constants.HEADER_LEN)
                return -1;
            // buf is set only after all checks pass; a -1 leaves it as it was.
            base.Initialise(data);
            return Constants.HEADER_LEN;
        }

        public virtual bool Matches(GenericPacket received) {
            if (received == null)
                return false;
            return received.ServiceId == ServiceId && received.OpCode == OpCode;
        }

        public virtual List<string> Debug() {
            return new List<string>();
        }

        public List<string> DebugGenericPacket() {
            return new List<string>() {
                "Service ID: " + String.Format("0x{0:x2}", ServiceId),
                "OpCode: " + String.Format("0x{0:x2}", OpCode),
            };
        }
    }
}
