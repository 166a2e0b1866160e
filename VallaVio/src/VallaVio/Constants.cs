using System;

namespace VallaVio
{
    /// <summary>
    /// ¿7FD_divH:F±d䅤L.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Header length
        /// </summary>
        public const Int32 HEADER_LEN = 7;
    }
}
