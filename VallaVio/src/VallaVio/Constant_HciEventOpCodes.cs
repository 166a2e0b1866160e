namespace VallaVio
{
    /// <summary>
    /// Renbelia Library: Hci Event-OpCode
    /// </summary>
    public static class Constant_HciEventOpCodes
    {
        #region HCI_IO_Capability_Request_Event E
        /// <summary>
        /// HCI Information I/O Capability Request Event base code
        /// </summary>
        public const byte HCI_IO_Capability_Request_Event = 0x31;
        #endregion

        #region HCI_IO_Capability_Response_Event E
        /// <summary>
        /// HCI Information I/O Capability Response Event base code
        /// </summary>
        public const byte HCI_IO_Capability_Response_Event = 0x32;
        #endregion

        #region HCI_IO_User_Confirmation_Request_Event E
        /// <summary>
        /// HCI Information I/O User Confirmation Request Event base code
        /// </summary>
        public const byte HCI_IO_User_Confirmation_Request_Event = 0x33;
        #endregion

        #region HCI_IO_User_Passkey_Request_Event E
        /// <summary>
        /// HCI Information I/O User Passkey Request Event base code
        /// </summary>
        public const byte HCI_IO_User_Passkey_Request_Event = 0x34;
        #endregion

        #region HCI_Simple_Pairing_Complete_Event E
        /// <summary>
        /// HCI Information Simple Pairing Complete Event base code
        /// </summary>
        public const byte HCI_Simple_Pairing_Complete_Event = 0x36;
        #endregion
    }
}
