using System;

namespace VallaVio
{
    /// <summary>
    /// Renbelia Library: Command/Response & Event Service ID
    /// </summary>
    public static class Constants_ServiceID
    {
        /// <summary>
        /// Bluetooth Manegent Interface ID
        /// </summary>
        public const Byte BluetoothManagementInterface = 0xE1;

        /// <summary>
        /// OpCode Base: RFCOMM - Spp (0xE5)
        /// </summary>
        public const Byte SPP = 0xE5;

        /// <summary>
        /// OpCode Base: OpenUI - Vendor (0xEF)
        /// </summary>
        public const Byte Vendor = 0xEF;
    }
}
