/*
 * Builds a scan-mode request with one payload byte. The two flags are packed into that byte as
 * bits.
 */
using System;
using System.Collections.Generic;

using VallaVio;

namespace VallaVio
{
    public class TCU_MNG_SET_SCAN_REQ : BmiPacket {
        private byte Scan_Mode;

        public TCU_MNG_SET_SCAN_REQ(bool inquiry_scan, bool page_scan)
            : base(Constant_BmiOpCodes.TCU_MNG_SET_SCAN_REQ)
        {
            offset = base.Initialise(1);

            // Construct scan mode
            Scan_Mode = 0;
            // Bit 0 is inquiry scan and bit 1 is page scan. Both true gives 0x03, and page scan
            // alone gives 0x02.
            if (inquiry_scan)
                Scan_Mode |= 1;
            if (page_scan)
                Scan_Mode |= 2;

            buf[offset] = Scan_Mode;
        }

        public override List<string> Debug()
        {
            List<string> l = new List<string>() {
                "Scan_Mode: " + String.Format("0x{0:x2}", Scan_Mode),
            };
            return l;
        }
    }
}
