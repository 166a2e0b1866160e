namespace VallaVio
{
    /// <summary>
    /// VallaVio，Vendor-Command/Event-OpCode
    /// </summary>
    public static class Constant_VendorOpCodes
    {
        #region TCU_VEN_SET_MODULE_MAINTENANCE_REQ T
        /// <summary>
        /// TCU ven set module maintenance request base code
        /// </summary>
        public const byte TCU_VEN_SET_MODULE_MAINTENANCE_REQ = 0x01;
        #endregion

        #region TCU_VEN_GET_MODULE_MAINTENANCE_REQ T
        /// <summary>
        /// TCU ven get module maintenance request base code
        /// </summary>
        public const byte TCU_VEN_GET_MODULE_MAINTENANCE_REQ = 0x02;
        #endregion
        
        #region TCU_VEN_SET_MODULE_MAINTENANCE_EVENT
        /// <summary>
        /// TCU ven set module maintenance event base code
        /// </summary>
        public const byte TCU_VEN_SET_MODULE_MAINTENANCE_EVENT = 0x41;
        #endregion

        #region TCU_VEN_GET_MODULE_MAINTENANCE_EVENT
        /// <summary>
        /// TCU ven get module maintenance event base code
        /// </summary>
        public const byte TCU_VEN_GET_MODULE_MAINTENANCE_EVENT = 0x42;
        #endregion
    }
}
