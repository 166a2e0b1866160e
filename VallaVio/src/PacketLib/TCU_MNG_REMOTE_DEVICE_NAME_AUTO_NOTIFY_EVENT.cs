/*
 * Parses a remote-device name notification made of a 6-byte address, a name-length byte and a
 * UTF-8 name. The event is valid only for a payload of 7 to 255 bytes whose declared name fits in
 * the bytes that remain.
 */
using System.Collections.Generic;
using System.Text;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT : BmiAnswerPacket {
        public BdAddress Bd_addr { get; private set; }
        public int Length_of_Device_Name { get; private set; } // max 248
        public string Device_Name { get; private set; }

        public TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT) {

            // 7 is the minimum: 6 address bytes plus 1 length byte with an empty name.
            if (data.Length - Constants.HEADER_LEN < 7 || data.Length - Constants.HEADER_LEN > 255)
                return;

            offset = base.Initialise(data);
            if (offset < 0) return;

            int i = 0;
            Bd_addr = new BdAddress(buf, offset + i);
            i += Bd_addr.Length;
            Length_of_Device_Name = buf[offset + i];
            i++;
            // For example, a 10-byte payload leaves 3 name bytes, so a length byte of 5 leaves the
            // event invalid.
            if (buf.Length - (offset + i) < Length_of_Device_Name)
                return;
            // An empty name becomes "(unnamed)", and Debug then skips the name line.
            if (Length_of_Device_Name != 0)
                Device_Name = Encoding.UTF8.GetString(buf, offset + i, Length_of_Device_Name);
            else
                Device_Name = "(unnamed)";

            isValid = true;
        }

        public override List<string> Debug() {
            List<string> l = new List<string>() {
                "Bd_addr: " + Bd_addr.ToString(),
                "Length_of_Device_Name: " + Length_of_Device_Name,
            };

            if (Length_of_Device_Name != 0)
                l.Add("Device_Name: '" + Device_Name + "'");

            return l;
        }
    }
}
