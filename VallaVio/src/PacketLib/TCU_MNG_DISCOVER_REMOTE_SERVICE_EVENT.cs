/*
 * Parses a remote-service discovery event. It always reads a status, a 6-byte address and a
 * service count. When the count is nonzero, it goes on to read one type byte per service, three
 * SPP info bytes (profile, length and channel count) and one byte per server channel. Each
 * variable-length part is checked against the remaining buffer before it is read, and a shortfall
 * leaves the event invalid.
 */
using System;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT : BmiAnswerPacket {
        public RenbeliaStatus Status { get; private set; }
        public BdAddress Bd_addr { get; private set; }
        public int Service_Count { get; private set; }
        
        // Only valid if Service_Count > 0
        public List<int> Service_Type { get; private set; }
        public int SPP_Ext_Info_Profile { get; private set; }
        public int SPP_Ext_Info_Length { get; private set; }
        public int Number_of_ServerChannel { get; private set; }
        public List<byte> Spp_Server_Channel { get; private set; }

        public TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT(byte[] data)
            : base(Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT) {
            
            offset = base.Initialise(data);
            if (offset < 0) return;

            int i = 0;
            // 8 fixed bytes are needed: status, 6-byte address and service count.
            if (buf.Length - offset < 8)
                return;
            Status = new RenbeliaStatus(buf[offset + i]);
            i++;
            Bd_addr = new BdAddress(buf, offset + i);
            i += Bd_addr.Length;
            Service_Count = buf[offset + i];
            // With zero services nothing more is read. Service_Type and Spp_Server_Channel stay
            // null, and the SPP fields stay 0, which Debug still prints.
            if (Service_Count == 0) {
                // no service
            } else {
                // The index moves past the count byte only in this branch.
                i++;
                // One type byte is needed per service plus the three SPP info bytes; for example,
                // a count of 2 needs 5 bytes.
                if (buf.Length - (offset + i) < Service_Count + 3)
                    return;
                Service_Type = new List<int>();
                for (int j = 0; j < Service_Count; j++) {
                    Service_Type.Add(buf[offset + i]);
                    i++;
                }
                SPP_Ext_Info_Profile = buf[offset + i];
                i++;
                SPP_Ext_Info_Length = buf[offset + i];
                i++;
                Number_of_ServerChannel = buf[offset + i];
                i++;
                // The channel list is sized by its own count byte, not by SPP_Ext_Info_Length.
                if (buf.Length - (offset + i) < Number_of_ServerChannel)
                    return;
                Spp_Server_Channel = new List<byte>();
                for (int j = 0; j < Number_of_ServerChannel; j++) {
                    Spp_Server_Channel.Add(buf[offset + i]);
                    i++;
                }
            }

            isValid = true;
        }

        public override List<string> Debug() {
            List<string> l = new List<string>() {
                "Status: " + Status.ToString() + " (" + Status.ToStringHex() + ")",
                "Bd_addr: " + Bd_addr.ToString(),
                "Service_Count: " + Service_Count,
            };
            for (int j = 0; j < Service_Count; j++) {
                l.Add(j + ": type " + String.Format("0x{0:x2}", Service_Type[j]));
            }
            l.Add("SPP_Ext_Info_Profile: " + String.Format("0x{0:x2}", SPP_Ext_Info_Profile));
            l.Add("SPP_Ext_Info_Length: " + String.Format("0x{0:x2}", SPP_Ext_Info_Length));
            l.Add("Number_of_ServerChannel: " + Number_of_ServerChannel);
            for (int j = 0; j < Number_of_ServerChannel; j++) {
                l.Add(j + ": channel " + Spp_Server_Channel[j]);
            }

            return l;
        }
    }
}
