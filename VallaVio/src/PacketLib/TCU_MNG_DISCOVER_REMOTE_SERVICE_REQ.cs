/*
 * Builds a remote-service discovery request. Its payload is a security-mode byte, the 6-byte
 * address, a key-present flag, and then the 16-byte key only when a valid key is given. The
 * two-argument constructor always writes flag 0 and keeps Link_Key null, so Debug omits the key
 * line.
 */
using System;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ : BmiPacket {
        private byte Security_Mode;
        private BdAddress Bd_Addr;
        private LinkKey Link_Key;

        public TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(byte Security_Mode, BdAddress Bd_Addr, LinkKey Link_Key)
            : base(Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ)
        {
            this.Security_Mode = Security_Mode;
            this.Bd_Addr = Bd_Addr;
            this.Link_Key = Link_Key;

            // The payload is 1 mode byte + 6 address bytes + 1 flag byte = 8 bytes, and a valid
            // key adds 16 for 24. Link_Key is dereferenced here, so this constructor needs a
            // non-null key.
            int len = 1 + Bd_Addr.Length + 1;
            if (Link_Key.isValid)
                len += Link_Key.Length;

            offset = base.Initialise(len);

            buf[offset] = Security_Mode;
            // Copies Data in its stored order, which is the reverse of the order the address
            // string was written in.
            Array.Copy(Bd_Addr.Data, 0, buf, offset + 1, Bd_Addr.Length);
            // An invalid key is not sent but is still kept in the field, so Debug prints it.
            if (!Link_Key.isValid) {
                buf[offset + 1 + Bd_Addr.Length] = 0; // Link Key not valid
            } else {
                buf[offset + 1 + Bd_Addr.Length] = 1; // Link Key valid
                Array.Copy(Link_Key.Data, 0, buf, offset + 1 + Bd_Addr.Length + 1, Link_Key.Length);
            }
        }

        public TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(byte Security_Mode, BdAddress Bd_Addr)
            : base(Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ)
        {
            this.Security_Mode = Security_Mode;
            this.Bd_Addr = Bd_Addr;
            Link_Key = null;

            int len = 1 + Bd_Addr.Length + 1;

            offset = base.Initialise(len);

            buf[offset] = Security_Mode;
            Array.Copy(Bd_Addr.Data, 0, buf, offset + 1, Bd_Addr.Length);
            buf[offset + 1 + Bd_Addr.Length] = 0; // Link Key not valid
        }

        public override List<string> Debug()
        {
            List<string> l = new List<string>() {
                "Security_Mode: " + String.Format("0x{0:x2}", Security_Mode),
                "Bd_Addr: " + Bd_Addr.ToString()
            };
            if (Link_Key != null)
                l.Add("Link_Key: " + Link_Key.ToString());

            return l;
        }
    }
}
