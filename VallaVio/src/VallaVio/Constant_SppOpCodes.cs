namespace VallaVio
{
    /// <summary>
    /// VallaVio，SPP-Command/Event-OpCode
    /// </summary>
    public static class Constant_SppOpCodes
    {
        #region TCU_SPP_SETUP_REQ T
        /// <summary>
        /// TCU spp setup request base code
        /// </summary>
        public const byte TCU_SPP_SETUP_REQ = 0x01;
        #endregion

        #region TCU_SPP_SETUP_RESP R
        /// <summary>
        /// TCU spp setup response base code
        /// </summary>
        public const byte TCU_SPP_SETUP_RESP = 0x81;
        #endregion

        #region TCU_SPP_SHUTDOWN_REQ
        /// <summary>
        /// TCU spp shutdown request base code
        /// </summary>
        public const byte TCU_SPP_SHUTDOWN_REQ = 0x02;
        #endregion

        #region TCU_SPP_SHUTDOWN_RESP R
        /// <summary>
        /// TCU spp shutdown response base code
        /// </summary>
        public const byte TCU_SPP_SHUTDOWN_RESP = 0x82;
        #endregion

        #region TCU_SPP_CONNECT_REQ T
        /// <summary>
        /// TCU spp connect request base code
        /// </summary>
        public const byte TCU_SPP_CONNECT_REQ = 0x03;
        #endregion

        #region TCU_SPP_CONNECT_EVENT E
        /// <summary>
        /// TCU spp connect event base code
        /// </summary>
        public const byte TCU_SPP_CONNECT_EVENT = 0x43;
        #endregion

        #region TCU_SPP_DISCONNECT_REQ T
        /// <summary>
        /// TCU spp disconnect request base code
        /// </summary>
        public const byte TCU_SPP_DISCONNECT_REQ = 0x04;
        #endregion

        #region TCU_SPP_DISCONNECT_EVENT E
        /// <summary>
        /// TCU spp disconnect event base code
        /// </summary>
        public const byte TCU_SPP_DISCONNECT_EVENT = 0x44;
        #endregion
        
        #region TCU_SPP_DATA_TRANSFER_REQ
        /// <summary>
        /// TCU spp data transfer request base code
        /// </summary>
        public const byte TCU_SPP_DATA_TRANSFER_REQ = 0x08;
        #endregion

        #region TCU_SPP_DATA_RECEIVE_EVENT
        /// <summary>
        /// TCU spp data receive event base code
        /// </summary>
        public const byte TCU_SPP_DATA_RECEIVE_EVENT = 0x48;
        #endregion

        #region TCU_SPP_DATA_SEND_EVENT
        /// <summary>
        /// TCU spp data send event base code
        /// </summary>
        public const byte TCU_SPP_DATA_SEND_EVENT = 0xF1;
        #endregion
    }
}
