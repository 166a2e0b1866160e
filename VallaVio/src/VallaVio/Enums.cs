namespace VallaVio
{
    /// <summary>
    /// Header of the HCI Command Complete event inside a TCU_MNG_SSP_SET_RESP (BD address answers)
    /// </summary>
    public enum SspSetRespHciEvent
    {
        Length = 0x0C,                  // length of the HCI event
        /// <summary>
        /// 0x0A = 1 packet count + 2 opcode + 1 status + 6 BD address bytes.
        /// </summary>
        ParameterLength = 0x0A,         // HCI parameter length
        NumHciCommandPackets = 0x01,    // HCI command packets allowed
    }

    /// <summary>
    /// Byte before the information ID of a M2 message
    /// </summary>
    public enum Information_IdEnum { TCU_Configure_Single_Instance = 0x14 }

    /// <summary>
    /// Link key present flag
    /// </summary>
    public enum BondingEnum { NOT_BONDED = 0, BONDED = 1 }
}
