/*
 * Builds the initialisation request. Its payload is a profile mask fixed at 0x04, a pairing-store
 * flag fixed at 0, the UTF-8 byte length of the name, and the name bytes. Debug reads the first
 * three values back from the buffer rather than from the fields.
 */
using System;
using System.Text;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_INIT_REQ : BmiPacket {
        private byte Supported_Profiles;
        private int Length_of_Device_Name;
        private string Device_Name;

        public TCU_MNG_INIT_REQ(string name)
            : base(Constant_BmiOpCodes.TCU_MNG_INIT_REQ) {

            Supported_Profiles = 0x04; // SPP Only supported
            // The limit counts UTF-8 bytes, not characters. For example, a 100-character name made
            // of 3-byte characters is 300 bytes and throws.
            Length_of_Device_Name = Encoding.UTF8.GetByteCount(name);
            if (Length_of_Device_Name > 248) // Max 256 byte total size
                throw new ArgumentException("Length_of_Device_Name out of bounds");
            Device_Name = name;
            
            // 3 fixed bytes come before the name, so the buffer length matches the byte count
            // checked above.
            offset = base.Initialise(3+Length_of_Device_Name);

            buf[offset] = Supported_Profiles;
            buf[offset + 1] = 0; // don't save pairing information for safety
            buf[offset + 2] = (byte)Length_of_Device_Name;
            // Encodes the whole string, and its byte output equals the length already written at
            // offset + 2.
            Encoding.UTF8.GetBytes(Device_Name, 0, Device_Name.Length, buf, offset + 3);
        }

        public override List<string> Debug() {
            List<string> l = new List<string>();

            string s = "Supported profiles: ";
            // Any byte other than 0x04 is reported as invalid.
            if (buf[offset] != 4) {
                s += "invalid";
            } else {
                s += "SPP";
            }
            s += String.Format(" (0x{0:x2})", buf[offset]);
            l.Add(s);

            s = "Paired information stored: ";
            if (buf[offset + 1] == 0) {
                s += "Disabled";
            } else {
                s += "Enabled";
            }
            s += String.Format(" (0x{0:x2})", buf[offset + 1]);
            l.Add(s);

            int _Length_of_Device_Name = buf[offset + 2];
            l.Add("Length of device name: " + Length_of_Device_Name + String.Format(" (0x{0:x2})", Length_of_Device_Name));
            s = "Device Name: ";
            if (_Length_of_Device_Name == 0)
                s += "(unset)";
            else {
                s += Device_Name;
            }
            l.Add(s);

            return l;
        }
    }
}
