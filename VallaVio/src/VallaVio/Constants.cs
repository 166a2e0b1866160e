using System;

namespace VallaVio
{
    /// <summary>
    /// Renbelia Library: TCU frame constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Header length
        /// </summary>
        public const Int32 HEADER_LEN = 7;
    }
}
