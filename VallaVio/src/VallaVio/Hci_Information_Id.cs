using System;


namespace VallaVio
{
    /// <summary>
    /// HCI Information Id를 Define한 Class
    /// </summary>
    public static class Hci_Information_Id
    {
        /// <summary>
        /// Firmware Version을 획득하기 위한 Id
        /// </summary>
        public const Byte GetFirmwareVersion = 0x0D;

        /// <summary>
        /// Eeprom Write Protection을 Enabl 시키기 위한 커멘드의 Information Id    
        /// </summary>
        public const Byte BtlEepromWriteProtectionEnable = 0x83;

        /// <summary>
        /// I2C Enable 시키기 위한 커맨드의 Infomation Id
        /// </summary>
        public const Byte BtlSetI2cEnable = 0x5B;

        /// <summary>
        /// Eeprom Write하기 위한 커맨드의 Information Id
        /// </summary>
        public const Byte BtlSetWriteEeprom = 0x5C;

        /// <summary>
        /// GPIO Out 값 설정하기 위한 커멘드의 Information ID
        /// </summary>
        public const Byte BtlGpioControl = 0x29;

        /// <summary>
        /// GPIO 출력 Mode를 Control 하기 위한 커멘드의 Information ID
        /// </summary>
        public const Byte BtlGpioOutput = 0x2A;


        /// <summary>
        /// BaudRate를 변경하기 위한 Information Id
        /// </summary>
        public const Byte BtlSetBaudRate = 0x42;

        /// <summary>
        /// Eeprom 전체를 Read하기 위한 커멘드의 Information Id
        /// </summary>
        public const Byte BtlGetAlldataReadEeprom = 0x5D;

        /// <summary>
        /// RAM Write하기 위한 커맨드의 Information Id
        /// </summary>
        public const Byte BtlSetWriteRam = 0x5E;

        /// <summary>
        /// 단일 ram을 Read하기 위한 커맨드의 Information Id
        /// </summary>
        public const Byte BtlGetReadRam = 0x5F;

        /// <summary>
        /// Eeprom Write하기 위한 커맨드의 Information Id
        /// </summary>
        public const Byte BtlGeneralWriteEeprom = 0x89;

        /// <summary>
        /// Eeprom 전체를 Read하기 위한 커멘드의 Information Id
        /// </summary>
        public const Byte BtlGeneralReadEeprom = 0x88;

        /// <summary>
        /// Specific한 Loc_Dbus Write
        /// </summary>
        public const Byte LocDbusWrite = 0xC2;

    }
}
