/*
 * A RenbeliaBytes of exactly 6 bytes, built from a buffer slice, from hex text, or zeroed.
 */
using System;

namespace VallaVio {
    // 6 Byte BD address
    public class BdAddress : RenbeliaBytes {
        public BdAddress(byte[] b, int offset) : base(6,b,offset) {}
        public BdAddress(string s) : base(6, s) {}
        public BdAddress() : base(6) {}
    }
}
