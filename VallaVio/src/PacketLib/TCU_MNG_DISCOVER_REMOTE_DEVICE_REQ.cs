/*
 * Builds a discovery request whose single payload byte is the maximum number of reports. The value
 * is kept in a field so that Debug can print it.
 */
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ : BmiPacket {
        private byte Max_Number_of_Reports;

        public TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ(byte Max_Number_of_Reports)
            : base(Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ)
        {
            this.Max_Number_of_Reports = Max_Number_of_Reports;

            // The buffer is sized for one payload byte, and the returned offset is where that byte
            // goes.
            offset = base.Initialise(1);

            buf[offset] = Max_Number_of_Reports;
        }


        public override List<string> Debug()
        {
            return new List<string>() {
                "Max number of reports: " + Max_Number_of_Reports,
            };
        }
    }
}
