/*
 * Drives a Renbelia device over a RenbeliaUart by exchanging HCI request and response packets.
 * Each public wrapper builds a request object and a placeholder response. ExecuteHCI then flushes
 * the port, logs and sends the request, and ReceiveHciResponse reads the reply byte by byte,
 * replacing the placeholder with a packet class picked from the received bytes. Select must run
 * first: it stores the UART, resets the device, reads the firmware string to choose a
 * version-specific object, and reads the device address through that object. Results come back as
 * RenbeliaError values, and failures in Select, UpdateAddress and Init close the UART.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
    public class RenbeliaHci
    {
        /// <summary>
        /// Reads Version, which stays null until Select has assigned it. A version number of 500
        /// gives false, and 501 or higher gives true.
        /// </summary>
        public bool SupportsBle
        {
            get
            {
                if (Version.Version < 501)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Assigned by Select. Every exchange reads and writes through it, so the wrappers need
        /// Select to have run and the port to still be open.
        /// </summary>
        private RenbeliaUart Uart = null;
        /// <summary>
        /// Supplies the EEPROM parameters (device address, size, write-cycle limits, address bit
        /// length) that the M2 EEPROM wrappers copy into their requests.
        /// </summary>
        public RenbeliaDevice Device = null;
        /// <summary>
        /// Chosen by Select from the firmware string. SupportsBle, UpdateAddress and the address
        /// read all depend on it.
        /// </summary>
        public RenbeliaVersion Version = null;

        public RenbeliaHci(RenbeliaDevice Device)
        {
            this.Device = Device;
        }

        /// <summary>
        /// Reads one reply: a leading byte that must be 4, an event code, a length byte and that
        /// many payload bytes. The event code and payload bytes pick the packet class, which
        /// replaces whatever object response referenced; the caller's placeholder type plays no
        /// part in the choice. Issuer only labels failure messages. A read failure, an unknown code
        /// or an exception from a packet constructor returns a failed RenbeliaError and leaves
        /// response unchanged.
        /// </summary>
        private RenbeliaError ReceiveHciResponse(string Issuer, ref GenericHciPacket response)
        {
            bool retcode;
            byte d1 = 0;
            byte len = 0;

            retcode = Uart.GetChar(ref d1);
            if (!retcode)
                return LogHciResponseFail(Issuer, "data reception failed");

            if (d1 != 4)
                return LogHciResponseFail(Issuer, string.Format("invalid id {0} received", d1));

            byte event_code = 0;
            retcode = Uart.GetChar(ref event_code);
            if (!retcode)
                return LogHciResponseFail(Issuer, "data reception @ event_code failed");

            // For event code 0xff, payload byte 2 selects the class, and for the information
            // setting and getting command types payload byte 7 narrows the choice further.
            if (event_code == 0xff)
            {
                retcode = Uart.GetChar(ref len);
                if (!retcode)
                    return LogHciResponseFail(Issuer, "data reception @ len failed");

                // Receive blocks until all len bytes have arrived or a port read times out.
                byte[] data = new byte[len];
                retcode = Uart.Receive(data);
                if (!retcode)
                    return LogHciResponseFail(Issuer, "data reception @ data failed");

                byte ocf = data[2];

                #region pass on to chlid classes
                // Constructors that reject the payload throw, and the catch below turns that into
                // a failed result so the exception does not reach the caller.
                try
                {
                    if (ocf == 0x99)
                    {
                        response = new TCU_HCI_SET_MODE_RESP(data);
                    }
                    else if (ocf == Hci_Information_Id.LocDbusWrite)
                    {
                        response = new TCU_HCI_LOC_DBUS_WRITE_RESP(data);
                    }
                    else if (ocf == 0x93)
                    {
                        response = new TCU_HCI_UART_RTSCTS_CONTROL_RESP(data);
                    }

                    else if (ocf == Hci_Request_Command_Type.InformationSettingRequestCommand)
                    {
                        // Byte 7 holds the information id. Ids without a dedicated class fall back
                        // to the generic TCU_HCI_M2_MESSAGE_xET_RESP parse.
                        byte info_id = data[7];

                        if (info_id == Hci_Information_Id.BtlEepromWriteProtectionEnable)
                            response = new TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlSetI2cEnable)
                            response = new TCU_HCI_M2_BTL_SET_I2C_ENABLE_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlSetWriteRam)
                            response = new TCU_HCI_M2_BTL_SET_WRITE_RAM_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlSetWriteEeprom)
                            response = new TCU_HCI_M2_BTL_SET_WRITE_EEPROM_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlGeneralWriteEeprom)
                            response = new TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlSetBaudRate)
                            response = new TCU_HCI_M2_BTL_SET_BAUDRATE_RESP(data);

                        else
                            response = new TCU_HCI_M2_MESSAGE_xET_RESP(data);
                    }

                    else if (ocf == Hci_Request_Command_Type.InformationGettingRequestCommand)
                    {
                        // Same fallback as for setting commands: only the firmware version and the
                        // two EEPROM reads have their own classes here.
                        byte info_id = data[7];

                        if (info_id == Hci_Information_Id.GetFirmwareVersion)
                            response = new TCU_HCI_GET_FIRMWARE_VERSION_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlGetAlldataReadEeprom)
                            response = new TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_RESP(data);

                        else if (info_id == Hci_Information_Id.BtlGeneralReadEeprom)
                            response = new TCU_HCI_M2_GENERAL_READ_EEPROM_RESP(data);

                        else
                            response = new TCU_HCI_M2_MESSAGE_xET_RESP(data);
                    }
                    else
                        return LogHciResponseFail(Issuer, "unknown response received");
                }
                catch
                {
                    return LogHciResponseFail(Issuer, "unexpected response received");
                }
                #endregion
            }
            else if (event_code == (byte)GenericHciPacket.Events.Command_Complete)
            {
                retcode = Uart.GetChar(ref len);
                if (!retcode)
                    return LogHciResponseFail(Issuer, "data reception @ len failed");

                byte[] data1 = new byte[len];
                retcode = Uart.Receive(data1);
                if (!retcode)
                    return LogHciResponseFail(Issuer, "data reception @ data failed");

                byte ogf = data1[1];
                byte ocf = data1[2];

                #region pass on to child classes
                try
                {
                    if (ogf == 0x03 && ocf == 0x0c)
                        response = new TCU_HCI_RESET_RESP(data1);
                    else if (ogf == 0x13 && ocf == 0x10)
                        response = new TCU_HCI_WRITE_BD_ADDR_RESP(data1);
                    else if (ogf == 0x09 && ocf == 0x10)
                        response = new TCU_HCI_READ_BD_ADDR_RESP(data1);
                    else
                        return LogHciResponseFail(Issuer, "unknown response received");
                }
                catch
                {
                    return LogHciResponseFail(Issuer, "unexpected response received");
                }
                #endregion

            }
            else if (event_code == (byte)GenericHciPacket.Events.Command_Status)
            {
                retcode = Uart.GetChar(ref len);
                if (!retcode)
                    return LogHciResponseFail(Issuer, "data reception @ len failed");

                if (len != 0x04)
                    return LogHciResponseFail(Issuer, "len != expected len 4");

                byte[] data = new byte[len];
                retcode = Uart.Receive(data);
                if (!retcode)
                    return LogHciResponseFail(Issuer, "data reception @ data failed");

                if (data[1] != 0x04)
                    return LogHciResponseFail(Issuer, "malformed data received");

                response = new TCU_HCI_COMMAND_STATUS_EVENT(data);
            }
            else
            {
                return LogHciResponseFail(Issuer, string.Format("unexpected event_code {0} received", event_code));
            }

            // Only successful receptions are logged here, because failures were already reported
            // through LogHciResponseFail.
            LogHciResponse(response);

            return new RenbeliaError();
        }

        /// <summary>
        /// Performs one request/response round trip. Flushing first discards leftover bytes from an
        /// earlier or aborted exchange, which would otherwise be read as the start of this reply.
        /// The issuer label is the second dot-separated part of request.ToString(); for a name such
        /// as VallaVio.TCU_HCI_RESET_REQ it is TCU_HCI_RESET_REQ.
        /// </summary>
        private RenbeliaError ExecuteHCI(GenericHciPacket request, ref GenericHciPacket response)
        {
            bool retcode = Uart.Flush();
            if (!retcode)
                return new RenbeliaError(false, "Flushing UART failed");

            LogHciRequest(request);

            retcode = Uart.Send(request.ToBytes());
            if (!retcode)
                return new RenbeliaError(false, "Sending data via UART failed");

            return ReceiveHciResponse(request.ToString().Split('.')[1], ref response);
        }



        /**********************************************************************
		 * EXPOSED FUNCTIONS
		 * *********************************************************************/
        public delegate void fLogger(
            string prefix,
            string name,
            List<string> p,
            List<string> g,
            List<string> u);
        /// <summary>
        /// Raised only when someone has subscribed. Receives each logged request, response and
        /// failure: prefix is "H-&gt;" for requests and "&lt;-H" for replies and failures, and name
        /// is the packet label or the failure text. p holds the packet's Debug fields, the other
        /// two lists are always empty, and for failures p is empty too.
        /// </summary>
        public event fLogger Logger;

        private void LogHciRequest(GenericHciPacket p)
        {
            List<string> fields = p.Debug();
            List<string> l1 = new List<string>();
            List<string> l2 = new List<string>();

            if (null != Logger)
                Logger("H->", p.ToString().Split('.')[1], fields, l1, l2);
        }
        private void LogHciResponse(GenericHciPacket p)
        {
            List<string> fields = p.Debug();
            List<string> l1 = new List<string>();
            List<string> l2 = new List<string>();

            if (null != Logger)
                Logger("<-H", p.ToString().Split('.')[1], fields, l1, l2);
        }
        /// <summary>
        /// Always returns a failure whose message is s followed by " for " and Issuer, for example
        /// "len != expected len 4 for TCU_HCI_RESET_REQ". The same text goes to Logger with three
        /// empty lists.
        /// </summary>
        private RenbeliaError LogHciResponseFail(string Issuer, string s)
        {
            List<string> l = new List<string>();

            string s1 = s + " for " + Issuer;
            if (null != Logger)
                Logger("<-H", s1, l, l, l);

            return new RenbeliaError(false, s1);
        }

        /// <summary>
        /// Binds the given UART, which must already be open, for example after RenbeliaUart.Init,
        /// and identifies the device. The order is fixed: reset, read the firmware string, map it
        /// to a version object, let that object initialise with this instance, then read the device
        /// address through it. The version object can only be chosen once the string is known, and
        /// the address read goes through that object. On any failure the UART is closed and an
        /// error naming the failed step is returned.
        /// </summary>
        public RenbeliaError Select(RenbeliaUart Uart,
            out string FwVersion,
            out BdAddress BdAddr)
        {
            FwVersion = "(unknown)";
            BdAddr = new BdAddress();

            this.Uart = Uart;

            RenbeliaError e = TCU_HCI_RESET();
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "HCI reset failed");
            }

            e = TCU_HCI_GET_FIRMWARE_VERSION(out FwVersion);
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "HCI get firmware version failed");
            }


            // Only exact string matches select a known version. Any other string, including one
            // with extra spaces, falls to Renbelia_Unknown, and the returned FwVersion gets "
            // (unknown)" appended.
            if (string.Equals(FwVersion, "9.00.62O-01"))
                Version = new Renbelia_V202();

            else if (string.Equals(FwVersion, "9.00.62P-07"))
                Version = new Renbelia_V203();

            else if (string.Equals(FwVersion, "8.00.72A-01 ROM=500"))
                Version = new Renbelia_V500();

            else if (string.Equals(FwVersion, "8.00.72B-06 ROM=501"))
                Version = new Renbelia_V501();

            else
            {
                Version = new Renbelia_Unknown();
                FwVersion = FwVersion + " (unknown)";
            }

            e = Version.Init(this);
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "Initialising version specific Renbelia features failed");
            }

            e = Version.READ_BD_ADDR(out BdAddr);
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "READ_BD_ADDR() failed");
            }



            return new RenbeliaError(true, "Found Renbelia device");
        }

        /// <summary>
        /// Writes the address through the version object's ToEeprom, so Select must have set
        /// Version. On failure the UART is closed, and the port must be reopened and Select run
        /// again before further exchanges.
        /// </summary>
        public RenbeliaError UpdateAddress(BdAddress Address)
        {
            RenbeliaError e;

            e = Version.ToEeprom(Address);
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "HCI writing bd address failed");
            }

            return new RenbeliaError();
        }

        /// <summary>
        /// Sends the address write and then the set-mode command. The mode command is not sent if
        /// the address write fails, and either failure closes the UART. Unlike UpdateAddress, this
        /// calls the HCI wrapper directly rather than the version object.
        /// </summary>
        public RenbeliaError Init(BdAddress Address)
        {
            RenbeliaError e;
            e = TCU_HCI_WRITE_BD_ADDR(Address);
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "HCI set device address failed");
            }

            e = TCU_HCI_SET_MODE();
            if (!e.Code)
            {
                Uart.Exit();
                return new RenbeliaError(false, "HCI set mode to complete failed");
            }

            return new RenbeliaError();
        }

        /************************************************************************
		 * HCI PACKET EXCHANGE WRAPPERS
		 * *********************************************************************/
        public RenbeliaError TCU_HCI_CUSTOM_COMMAND(byte[] command)
        {
            GenericHciRequest request;
            try
            {
                request = new GenericHciRequest(command);
            }
            catch (Exception e)
            {
                return new RenbeliaError(false, e.Message);
            }


            GenericHciPacket response = null;
            return ExecuteHCI(request, ref response);
        }

        /// <summary>
        /// Typical wrapper shape: the placeholder only fills the ref slot before ReceiveHciResponse
        /// replaces it. Here the outcome is visible only through the returned RenbeliaError and the
        /// log.
        /// </summary>
        public RenbeliaError TCU_HCI_RESET()
        {
            TCU_HCI_RESET_REQ request = new TCU_HCI_RESET_REQ();
            TCU_HCI_RESET_RESP response = new TCU_HCI_RESET_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        public RenbeliaError TCU_HCI_WRITE_BD_ADDR(BdAddress Address)
        {
            TCU_HCI_WRITE_BD_ADDR_REQ request = new TCU_HCI_WRITE_BD_ADDR_REQ(Address);
            TCU_HCI_WRITE_BD_ADDR_RESP response = new TCU_HCI_WRITE_BD_ADDR_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        public RenbeliaError TCU_HCI_SET_MODE()
        {
            TCU_HCI_SET_MODE_REQ request = new TCU_HCI_SET_MODE_REQ();
            TCU_HCI_SET_MODE_RESP response = new TCU_HCI_SET_MODE_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Casts the reply back to the firmware version type to read Version. If the exchange
        /// fails, packet still refers to the placeholder, so Version comes from an unfilled
        /// response; callers must check the returned error first, as Select does.
        /// </summary>
        public RenbeliaError TCU_HCI_GET_FIRMWARE_VERSION(out string Version)
        {
            TCU_HCI_GET_FIRMWARE_VERSION_REQ request = new TCU_HCI_GET_FIRMWARE_VERSION_REQ();
            TCU_HCI_GET_FIRMWARE_VERSION_RESP response = new TCU_HCI_GET_FIRMWARE_VERSION_RESP();
            GenericHciPacket packet = response;

            RenbeliaError e = ExecuteHCI(request, ref packet);
            response = (TCU_HCI_GET_FIRMWARE_VERSION_RESP)packet;
            Version = response.Version;

            return e;
        }

        /// <summary>
        /// Same pattern as the firmware version read: when the exchange fails, BdAddr comes from
        /// the placeholder, so only the returned error tells whether it is meaningful.
        /// </summary>
        public RenbeliaError TCU_HCI_READ_BD_ADDR(out BdAddress BdAddr)
        {
            TCU_HCI_READ_BD_ADDR_REQ request = new TCU_HCI_READ_BD_ADDR_REQ();
            TCU_HCI_READ_BD_ADDR_RESP response = new TCU_HCI_READ_BD_ADDR_RESP();
            GenericHciPacket packet = response;

            RenbeliaError e = ExecuteHCI(request, ref packet);
            response = (TCU_HCI_READ_BD_ADDR_RESP)packet;
            BdAddr = response.BdAddr;

            return e;
        }

        /// <summary>
        /// The reply is accepted only if TCU_HCI_UART_RTSCTS_CONTROL_RESP validates its fixed
        /// header bytes; otherwise the exchange reports an unexpected response.
        /// </summary>
        public RenbeliaError TCU_HCI_UART_RTSCTS_CONTROL(bool enable)
        {
            TCU_HCI_UART_RTSCTS_CONTROL_REQ request = new TCU_HCI_UART_RTSCTS_CONTROL_REQ(enable);
            TCU_HCI_UART_RTSCTS_CONTROL_RESP response = new TCU_HCI_UART_RTSCTS_CONTROL_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }



        /// <summary>
        /// The three overloads differ only in how the request's Init is called (no payload, a byte
        /// array or a ushort), and all of them expect the generic set-message reply.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_MESSAGE_SET(byte information_id)
        {
            TCU_HCI_M2_MESSAGE_SET_REQ request = new TCU_HCI_M2_MESSAGE_SET_REQ();
            request.Init(information_id);

            TCU_HCI_M2_MESSAGE_xET_RESP response = new TCU_HCI_M2_MESSAGE_xET_RESP();
            GenericHciPacket packet = response;
            return ExecuteHCI(request, ref packet);
        }

        public RenbeliaError TCU_HCI_M2_MESSAGE_SET(byte information_id, byte[] data)
        {
            TCU_HCI_M2_MESSAGE_SET_REQ request = new TCU_HCI_M2_MESSAGE_SET_REQ();
            request.Init(information_id, data);

            TCU_HCI_M2_MESSAGE_xET_RESP response = new TCU_HCI_M2_MESSAGE_xET_RESP();
            GenericHciPacket packet = response;
            return ExecuteHCI(request, ref packet);
        }

        public RenbeliaError TCU_HCI_M2_MESSAGE_SET(byte information_id, ushort data)
        {
            TCU_HCI_M2_MESSAGE_SET_REQ request = new TCU_HCI_M2_MESSAGE_SET_REQ();
            request.Init(information_id, data);

            TCU_HCI_M2_MESSAGE_xET_RESP response = new TCU_HCI_M2_MESSAGE_xET_RESP();
            GenericHciPacket packet = response;
            return ExecuteHCI(request, ref packet);
        }

        public RenbeliaError TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE()
        {
            TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_REQ request = new TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_REQ();
            TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_RESP response = new TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Always sends the fixed settings 0x03 and 0x01; callers cannot choose other values.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_BTL_SET_I2C_ENABLE()
        {
            byte SclFrequencySetting = 0x03;
            byte SetSpikeRemovalFilterNumber = 0x01;

            TCU_HCI_M2_BTL_SET_I2C_ENABLE_REQ request = new TCU_HCI_M2_BTL_SET_I2C_ENABLE_REQ(SclFrequencySetting, SetSpikeRemovalFilterNumber);
            TCU_HCI_M2_BTL_SET_I2C_ENABLE_RESP response = new TCU_HCI_M2_BTL_SET_I2C_ENABLE_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Reads from address 0 using the size in Device.EepromSize. The returned data is not
        /// handed back to the caller, so only Logger sees it.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM()
        {
            byte DeviceAddress = Device.DeviceAddress;
            byte EepromSize = Device.EepromSize;
            byte ReadStartAddress = 0;

            TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_REQ request = new TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_REQ(
                DeviceAddress,
                EepromSize,
                ReadStartAddress);

            TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_RESP response = new TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        public RenbeliaError TCU_HCI_M2_BTL_SET_WRITE_RAM(byte offset, byte[] buf)
        {
            TCU_HCI_M2_BTL_SET_WRITE_RAM_REQ request = new TCU_HCI_M2_BTL_SET_WRITE_RAM_REQ(offset, buf);
            TCU_HCI_M2_BTL_SET_WRITE_RAM_RESP response = new TCU_HCI_M2_BTL_SET_WRITE_RAM_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Combines the device's EEPROM address and per-write-cycle limit with the caller's offset
        /// and len. No data bytes travel with this request.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_BTL_SET_WRITE_EEPROM(byte offset, byte len)
        {
            byte EepromDeviceAddress = Device.DeviceAddress;
            byte NumberOfWritableInWriteCycle = Device.NumberOfWritableInWriteCycle;

            TCU_HCI_M2_BTL_SET_WRITE_EEPROM_REQ request = new TCU_HCI_M2_BTL_SET_WRITE_EEPROM_REQ(
                    EepromDeviceAddress,
                    NumberOfWritableInWriteCycle,
                    offset,
                    len);
            TCU_HCI_M2_BTL_SET_WRITE_EEPROM_RESP response = new TCU_HCI_M2_BTL_SET_WRITE_EEPROM_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Device supplies the EEPROM address, the maximum bytes per write cycle and the address
        /// bit length. Address and Data come from the caller and are packed by the request class.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_GENERAL_WRITE_EEPROM(ushort Address, byte[] Data)
        {
            byte EepromDeviceAddress = Device.DeviceAddress;
            byte MaximumBytesPerWriteCycle = Device.MaximumBytesPerWriteCycle;
            byte AddressBitLength = Device.AddressBitLength;

            TCU_HCI_M2_GENERAL_WRITE_EEPROM_REQ request = new TCU_HCI_M2_GENERAL_WRITE_EEPROM_REQ(
                EepromDeviceAddress,
                MaximumBytesPerWriteCycle,
                AddressBitLength,
                Address,
                Data);
            TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP response = new TCU_HCI_M2_GENERAL_WRITE_EEPROM_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Data is both input and output, and must not be null: its length sets how many bytes are
        /// requested, and on success it is replaced by the reply's Data array. If the exchange
        /// fails, Data is left as passed in. If the reply's result is nonzero or its marker byte
        /// differs, Data becomes null.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_GENERAL_READ_EEPROM(ushort Address, ref byte[] Data)
        {
            byte EepromDeviceAddress = Device.DeviceAddress;
            byte AddressBitLength = Device.AddressBitLength;

            TCU_HCI_M2_GENERAL_READ_EEPROM_REQ request = new TCU_HCI_M2_GENERAL_READ_EEPROM_REQ(
                EepromDeviceAddress,
                AddressBitLength,
                Address,
                Data);
            TCU_HCI_M2_GENERAL_READ_EEPROM_RESP response = new TCU_HCI_M2_GENERAL_READ_EEPROM_RESP();
            GenericHciPacket packet = response;

            RenbeliaError e = ExecuteHCI(request, ref packet);

            if (!e.Code)
                return e;

            response = (TCU_HCI_M2_GENERAL_READ_EEPROM_RESP)packet;
            Data = response.Data;
            return e;
        }



        /// <summary>
        /// Only sends the fixed request built by TCU_HCI_M2_BTL_SET_BAUDRATE_REQ; the serial port's
        /// own rate is not changed here.
        /// </summary>
        public RenbeliaError TCU_HCI_M2_BTL_SET_BAUDRATE()
        {
            TCU_HCI_M2_BTL_SET_BAUDRATE_REQ request = new TCU_HCI_M2_BTL_SET_BAUDRATE_REQ();
            TCU_HCI_M2_BTL_SET_BAUDRATE_RESP response = new TCU_HCI_M2_BTL_SET_BAUDRATE_RESP();
            GenericHciPacket packet = response;

            return ExecuteHCI(request, ref packet);
        }

        /// <summary>
        /// Expects two replies to one request. ExecuteHCI reads the command status event, then a
        /// second ReceiveHciResponse call reads the next reply without sending anything; the second
        /// read is skipped if the first fails.
        /// </summary>
        public RenbeliaError TCU_HCI_LOC_DBUS_WRITE(byte address, byte lsb, byte msb)
        {
            RenbeliaError e;

            TCU_HCI_LOC_DBUS_WRITE_REQ request = new TCU_HCI_LOC_DBUS_WRITE_REQ(address, lsb, msb);

            /* receive TCU_HCI_COMMAND_STATUS_EVENT
             * */
            TCU_HCI_COMMAND_STATUS_EVENT event1 = new TCU_HCI_COMMAND_STATUS_EVENT();
            GenericHciPacket response = event1;

            e = ExecuteHCI(request, ref response);
            if (!e.Code)
                return e;

            /* receive TCU_HCI_LOC_DBUS_WRITE_RESP
			* */
            TCU_HCI_LOC_DBUS_WRITE_RESP event2 = new TCU_HCI_LOC_DBUS_WRITE_RESP();
            response = event2;
            // No Flush runs between the two reads, so a second reply that is already buffered is
            // kept and parsed here.
            e = ReceiveHciResponse(request.ToString().Split('.')[1], ref response);
            return e;
        }

    }
}
