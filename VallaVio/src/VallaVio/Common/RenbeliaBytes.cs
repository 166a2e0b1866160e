/*
 * A serialisable fixed-length byte value used for addresses and keys. ToString prints the bytes in
 * reverse order as colon-separated upper-case hex. FromString parses that format and reverses it
 * back, so the text and Data are in opposite orders. Equality compares bytes, and the hash XORs
 * them.
 */
using System;
using System.Runtime.Serialization;

namespace VallaVio {
    // BD ADDRESS / LinkKey
    [DataContract]
    public class RenbeliaBytes {
        [DataMember]
        public byte[] Data;
        [DataMember]
        public bool isValid { get; set; }

        public int Length {
            get {
                return Data.Length;
            }
        }

        /// <summary>
        /// Zero-filled and invalid until FromString or FromArray succeeds.
        /// </summary>
        public RenbeliaBytes(int len) {
            Data = new byte[len];
            isValid = false;
        }

        public RenbeliaBytes(int len, string s) {
            Data = new byte[len];
            isValid = false;
            FromString(s);
        }

        /// <summary>
        /// Throws IndexOutOfRangeException if b has fewer than len bytes from offset. isValid
        /// becomes true only after every byte is copied.
        /// </summary>
        private void FromArray(int len, byte[] b, int offset) {
            Data = new byte[len];
            isValid = false;
            for (int i = 0; i < Data.Length; i++) {
                Data[i] = b[i + offset];
            }
            isValid = true;
        }

        public RenbeliaBytes(int len, byte[] b, int offset) {
            FromArray(len, b, offset);
        }

        /// <summary>
        /// Works on a copy so Data keeps its order. For example, Data 01 02 03 04 05 06 prints as
        /// "06:05:04:03:02:01".
        /// </summary>
        public override string ToString() {
            byte[] ba = new byte[Data.Length];
            Array.Copy(Data, ba, Data.Length);
            Array.Reverse(ba);
            string s = "";
            for (int i = 0; i < ba.Length - 1; i++) {
                s += String.Format("{0:X2}:", ba[i]);
            }
            s += String.Format("{0:X2}", ba[ba.Length - 1]);
            return s;
        }

        /*
         * Length of s must be zero or a multiple of 3-1;
         *  Empty strings result in a silently failing opertion.
         */
        protected void FromString(string s) {
            if (String.IsNullOrEmpty(s))
                return;
            for (int i = 0; i < Data.Length; i++) {
                // Each byte takes 2 hex digits at positions 0, 3, 6 and so on, and the separators
                // are never checked. A 6-byte value needs 17 characters; shorter text throws from
                // Substring.
                Data[i] = byte.Parse(s.Substring(i * 3, 2), System.Globalization.NumberStyles.HexNumber);
            }
            // The first byte in the text ends up last in Data, which inverts ToString.
            Array.Reverse(Data);
            isValid = true;
        }

        /// <summary>
        /// Compares only over this object's length, so c needs at least as many bytes.
        /// </summary>
        public bool Equals(RenbeliaBytes c) {
            for (int i = 0; i < Data.Length; i++) {
                if (c.Data[i] != Data[i])
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) {
            RenbeliaBytes c = obj as RenbeliaBytes;
            return c != null && Equals(c);
        }

        public override int GetHashCode() {
            // The XOR of all bytes gives a hash in 0 to 255, and any reordering of the same bytes
            // hashes equally.
            int hash = Data[0];
            for (int i = 1; i < Data.Length; i++) {
                hash ^= Data[i];
            }
            return hash;
        }
    }
}
