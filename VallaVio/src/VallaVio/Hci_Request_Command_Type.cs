using System;


namespace VallaVio
{
    /// <summary>
    /// 커멘드의 Type을 정의한 Class
    /// </summary>
    public static class Hci_Request_Command_Type
    {
        /// <summary>
        /// 정보를 설정하기 위한 커멘드 Type
        /// </summary>
        public const Byte InformationSettingRequestCommand = 0xA0;


        /// <summary>
        /// 정보를 획득하기 위한 커멘드 Type
        /// </summary>
        public const Byte InformationGettingRequestCommand = 0xA1;
    }
}
