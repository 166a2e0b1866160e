namespace VallaVio
{
    /// <summary>
    /// Renbelia Library: Bluetooth Management-Command/Event-OpCode
    /// </summary>
    public static class Constant_BmiOpCodes
    {
        #region TCU_MNG_INIT_REQ T
        /// <summary>
        /// TCU management initialize request base code
        /// </summary>
        public const byte TCU_MNG_INIT_REQ = 0x01;
        #endregion

        #region TCU_MNG_INIT_RESP R
        /// <summary>
        /// TCU management initialize response base code
        /// </summary>
        public const byte TCU_MNG_INIT_RESP = 0x81;
        #endregion

        #region TCU_MNG_SET_SCAN_REQ
        /// <summary>
        /// TCU management set scan request base code
        /// </summary>
        public const byte TCU_MNG_SET_SCAN_REQ = 0x0C;
        #endregion

        #region TCU_MNG_SET_SCAN_RESP R
        /// <summary>
        /// TCU management set scan response base code
        /// </summary>
        public const byte TCU_MNG_SET_SCAN_RESP = 0x8C;
        #endregion

        #region TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ
        /// <summary>
        /// TCU management discover remote device base code
        /// </summary>
        public const byte TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ = 0x03;
        #endregion

        #region TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ 
        /// <summary>
        /// TCU management cancel discover remote device request base code
        /// </summary>
        public const byte TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ = 0x06;
        #endregion

        #region TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT
        /// <summary>
        /// TCU management cancel discover remote device result event base code
        /// </summary>
        public const byte TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT = 0x46;
        #endregion

        #region TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT E
        /// <summary>
        /// TCU management discover remote device complete event base code
        /// </summary>
        public const byte TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT = 0x43;
        #endregion

        #region TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT E
        /// <summary>
        /// TCU management discover remote device result event base code
        /// </summary>
        public const byte TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT = 0x44;
        #endregion

        #region TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT E
        /// <summary>
        /// TCU management discover remote service event base code
        /// </summary>
        public const byte TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT = 0x45;
        #endregion

        #region TCU_MNG_SSP_SET_REQ 
        /// <summary>
        /// TCU management SSP set request base code
        /// </summary>
        public const byte TCU_MNG_SSP_SET_REQ = 0x3D;
        #endregion

        #region TCU_MNG_SSP_SET_RESP R
        /// <summary>
        /// TCU management SSP set response base code
        /// </summary>
        public const byte TCU_MNG_SSP_SET_RESP = 0xBD;
        #endregion
        
        #region TCU_MNG_CONNECTION_STATUS_EVENT E
        /// <summary>
        /// TCU management connection status event base code
        /// </summary>
        public const byte TCU_MNG_CONNECTION_STATUS_EVENT = 0x47;
        #endregion

        #region TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ T
        /// <summary>
        /// TCU management discover remote service request base code
        /// </summary>
        public const byte TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ = 0x05;
        #endregion

        #region TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT E
        /// <summary>
        /// TCU management remote device name auto notify event base code
        /// </summary>
        public const byte TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT = 0x6E;
        #endregion

        #region TCU_MNG_SSP_INFO_EVENT E
        /// <summary>
        /// TCU management SSP information event base code
        /// </summary>
        public const byte TCU_MNG_SSP_INFO_EVENT = 0x7D;
        #endregion

        #region Acceptable Response
        /// <summary>
        /// Acceptable response base code
        /// </summary>
        public const byte TCU_ACCEPT = 0xF1;
        #endregion

        #region TCU_MNG_PIN_REQUEST_EVENT
        /// <summary>
        /// TCU management PIN request event base code
        /// </summary>
        public const byte TCU_MNG_PIN_REQUEST_EVENT = 0x48;
        #endregion

        #region TCU_MNG_PIN_WRITE_REQ
        /// <summary>
        /// TCU management PIN write request base code
        /// </summary>
        public const byte TCU_MNG_PIN_WRITE_REQ = 0x09;
        #endregion

        #region TCU_MNG_PIN_WRITE_RESP R
        /// <summary>
        /// TCU management PIN write response base code
        /// </summary>
        public const byte TCU_MNG_PIN_WRITE_RESP = 0x89;
        #endregion

        #region TCU_MNG_CONNECTION_REQUEST_EVENT
        /// <summary>
        /// TCU management connection request event base code
        /// </summary>
        public const byte TCU_MNG_CONNECTION_REQUEST_EVENT = 0x55;
        #endregion

        #region TCU_MNG_CONNECTION_ACCEPT_REQ
        /// <summary>
        /// TCU management connection accept request base code
        /// </summary>
        public const byte TCU_MNG_CONNECTION_ACCEPT_REQ = 0x13;
        #endregion

        #region TCU_MNG_CONNECTION_ACCEPT_RESP
        /// <summary>
        /// TCU management connection accept response base code
        /// </summary>
        public const byte TCU_MNG_CONNECTION_ACCEPT_RESP = 0x93;
        #endregion

        #region TCU_MNG_REMOTE_CONNECT_CANCEL_REQ
        /// <summary>
        /// TCU management remote connection cancel request base code
        /// </summary>
        public const byte TCU_MNG_REMOTE_CONNECT_CANCEL_REQ = 0x15;
        #endregion
        
        #region TCU_MNG_READ_RSSI_REQ
        /// <summary>
        /// TCU management read RSSI request base code
        /// </summary>
        public const byte TCU_MNG_READ_RSSI_REQ = 0x0D;
        #endregion

        #region TCU_MNG_READ_RSSI_RESP
        /// <summary>
        /// TCU management read RSSI response base code
        /// </summary>
        public const byte TCU_MNG_READ_RSSI_RESP = 0x8D;
        #endregion

        #region TCU_VEN_GET_MODULE_MAINTENANCE_EVENT
        /// <summary>
        /// TCU VEN get module maintenance event base code
        /// </summary>
        public const byte TCU_VEN_GET_MODULE_MAINTENANCE_EVENT = 0x42;
        #endregion
    }
}
