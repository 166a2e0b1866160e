using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VallaVio;
using Xunit;
using static EasySPP.Tests.Module;

namespace EasySPP.Tests
{
    // The program's jobs through the library calls RenbeliaUI makes, in its order, on the module stand-in
    public class LibraryJobTests
    {
        static readonly RenbeliaStatus.ErrorCode Successful = RenbeliaStatus.ErrorCode.Successful;

        [Theory]
        [InlineData("9.00.62P-07", "9.00.62P-07", 203)]
        [InlineData("8.00.72A-01 ROM=500", "8.00.72A-01 ROM=500", 500)]
        [InlineData("7.77.77X-00", "7.77.77X-00 (unknown)", 0)]
        public void CheckAndSelectFindTheModuleItsFirmwareAndAddress(string firmware, string shown, int version)
        {
            var m = new Module("--firmware", firmware, "--address", "00:1B:DC:0F:00:99");

            Ok(new RenbeliaUart().Check(m.Port, 115200));
            string found;
            BdAddress address = m.Select(out found);

            Assert.Equal(shown, found);
            Assert.Equal(version, m.Hci.Version.Version);
            Assert.False(m.Hci.SupportsBle);
            Assert.Equal("00:1B:DC:0F:00:99", address.ToString());
        }

        [Fact]
        public void InitWritesTheAddressAndUpdateInEepromKeepsItForTheNextSelect()
        {
            var m = new Module();
            string firmware;
            BdAddress factory = m.Select(out firmware);
            var chosen = new BdAddress("00:1B:DC:0F:00:42");

            // Init alone changes the address only until the power cycle, so Select then still
            // finds the factory address; only after UpdateAddress does the chosen one survive.
            Ok(m.Hci.Init(chosen));
            m.PowerCycle();
            Assert.Equal(factory.ToString(), m.Select(out firmware).ToString());

            Ok(m.Hci.UpdateAddress(chosen));
            Ok(m.Hci.Init(chosen));
            m.PowerCycle();
            Assert.Equal(chosen.ToString(), m.Select(out firmware).ToString());

            m.Init(chosen);
            // The name holds a non-ASCII character; the expected log lines show the init answer
            // carrying the chosen address, followed by a class-of-device write and an SPP setup.
            Ok(m.Spp.TCU_MNG_INIT_REQ("Lötstation"));
            Assert.True(m.Logged("<-- TCU_MNG_INIT_RESP Status: successful (0x00), BD addr: 00:1B:DC:0F:00:42"));
            Assert.True(m.Logged("<-- TCU_MNG_STANDARD_HCI_SET_RESP_Write_Class_of_Device"));
            Assert.True(m.Logged("<-- TCU_SPP_SETUP_RESP"));
        }

        [Fact]
        public void PageScanLetsAnIncomingConnectionIn()
        {
            var m = Initialised("--incoming", "00:1B:DC:00:00:02");

            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(true, false));
            Thread.Sleep(300);
            Assert.False(m.Has<TCU_MNG_CONNECTION_REQUEST_EVENT>());

            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(true, true));
            Assert.Equal(Phone.ToString(), m.Next<TCU_MNG_CONNECTION_REQUEST_EVENT>().Bd_addr.ToString());
        }

        [Fact]
        public void ScanFindsTheDevicesWithTheirNamesAndCanBeAborted()
        {
            var m = Initialised();

            Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ(10));
            var found = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                var result = m.Next<TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT>();
                var name = m.Next<TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT>();
                Assert.Equal(result.Bd_addr.ToString(), name.Bd_addr.ToString());
                found.Add(name.Bd_addr + " " + name.Device_Name);
            }
            m.Next<TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT>();
            Assert.Equal(new[] { "00:1B:DC:00:00:01 Sensor", "00:1B:DC:00:00:02 Phone", "00:1B:DC:00:00:03 Terminal" }, found);

            Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ(10));
            Ok(m.Spp.TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ());
            Thread.Sleep(1000);
            Assert.False(m.Has<TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT>());
            Assert.True(m.Logged("<-- TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT"));
        }

        [Fact]
        public void ConnectUsesTheDiscoveredChannelAndTheKeptLinkKeySparesPairing()
        {
            var m = Initialised();

            // The Phone pairs by SSP, so service discovery needs no authentication and returns
            // channel 3 at once; pairing starts only with the SPP connect, whose empty link key
            // cannot match, hence the IO capability request.
            Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Phone, new LinkKey()));
            var service = m.Next<TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>();
            Assert.True(service.Status.IsEqual(Successful));
            Assert.Equal(new byte[] { 3 }, service.Spp_Server_Channel);
            Ok(m.Spp.TCU_SPP_CONNECT_REQ(Phone, service.Spp_Server_Channel[0], new LinkKey(), 115200));
            // IO capability 1 takes the numeric comparison path; confirming ends the pairing with
            // a fresh random 16-byte key in the connection status event, sent before the SPP
            // connect event.
            Ok(m.Spp.TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(m.Next<HCI_IO_Capability_Request_Event>().Bd_addr, 1, 3));
            Ok(m.Spp.TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(m.Next<HCI_IO_User_Confirmation_Request_Event>().Bd_addr));
            var status = m.Next<TCU_MNG_CONNECTION_STATUS_EVENT>();
            Assert.Equal(RenbeliaConnectionStatus.Code.LinkKey, status.Connection_Status.Status);
            Assert.True(status.Link_Key.isValid);
            var connected = m.Next<TCU_SPP_CONNECT_EVENT>();
            Assert.True(connected.Status.IsEqual(Successful));
            Assert.Equal("Phone", connected.Device_Name);

            Ok(m.Spp.TCU_SPP_DISCONNECT_REQ());
            m.Next<TCU_SPP_DISCONNECT_EVENT>();
            Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Phone, status.Link_Key));
            m.Next<TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>();
            Ok(m.Spp.TCU_SPP_CONNECT_REQ(Phone, 3, status.Link_Key, 115200));
            Assert.True(m.Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(Successful));
            Assert.False(m.Has<HCI_IO_Capability_Request_Event>());
        }

        [Fact]
        public void PinPairingFailsOnAWrongPinAndSucceedsOnTheRightOne()
        {
            var m = Initialised();

            // a PIN may hold characters of more than one UTF-8 byte
            foreach (string wrong in new[] { "0000", "12ä4" })
            {
                Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Sensor, new LinkKey()));
                var request = m.Next<TCU_MNG_PIN_REQUEST_EVENT>();
                Assert.Equal("Sensor", request.Device_Name);
                Ok(m.Spp.TCU_MNG_PIN_WRITE_REQ(request.Bd_addr, wrong));
                var failed = m.Next<TCU_MNG_CONNECTION_STATUS_EVENT>();
                Assert.True(failed.Status.IsEqual(RenbeliaStatus.ErrorCode.PinCodeFailure));
                Assert.Equal(RenbeliaConnectionStatus.Code.ConnectionFailure, failed.Connection_Status.Status);
                Assert.False(m.Next<TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>().Status.IsEqual(Successful));
            }

            // With the right PIN the status carries the new key and discovery succeeds; the SPP
            // connect after it needs no further PIN, as the link is already authenticated.
            Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Sensor, new LinkKey()));
            Ok(m.Spp.TCU_MNG_PIN_WRITE_REQ(m.Next<TCU_MNG_PIN_REQUEST_EVENT>().Bd_addr, "1234"));
            Assert.True(m.Next<TCU_MNG_CONNECTION_STATUS_EVENT>().Link_Key.isValid);
            var service = m.Next<TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>();
            Assert.True(service.Status.IsEqual(Successful));
            Ok(m.Spp.TCU_SPP_CONNECT_REQ(Sensor, service.Spp_Server_Channel[0], new LinkKey(), 115200));
            Assert.True(m.Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(Successful));
        }

        [Fact]
        public void SspPairingRejectedByTheUserFailsAndAPasskeyIsChecked()
        {
            var m = Initialised("--incoming", "00:1B:DC:00:00:03");

            Ok(m.Spp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Phone, new LinkKey()));
            m.Next<TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>();
            Ok(m.Spp.TCU_SPP_CONNECT_REQ(Phone, 3, new LinkKey(), 115200));
            Ok(m.Spp.TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(m.Next<HCI_IO_Capability_Request_Event>().Bd_addr, 1, 3));
            var comparison = m.Next<HCI_IO_User_Confirmation_Request_Event>();
            Assert.True(comparison.Numeric_Value < 1000000);
            Ok(m.Spp.TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply(comparison.Bd_addr));
            Assert.NotEqual(0, m.Next<HCI_Simple_Pairing_Complete_Event>().Status);
            Assert.False(m.Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(Successful));

            // passkey entry, as RenbeliaUI offers it: on an incoming connection
            foreach (string passkey in new[] { null, "123456" })
            {
                // Scan goes off and on so the page-scan bit rises and the --incoming device,
                // 00:1B:DC:00:00:03, asks to connect anew.
                Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, false));
                Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, true));
                Ok(m.Spp.TCU_MNG_CONNECTION_ACCEPT_REQ(0, m.Next<TCU_MNG_CONNECTION_REQUEST_EVENT>().Bd_addr, new LinkKey()));
                Ok(m.Spp.TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(m.Next<HCI_IO_Capability_Request_Event>().Bd_addr, 2, 3));
                BdAddress remote = m.Next<HCI_IO_User_Passkey_Request_Event>().Bd_addr;
                Assert.False(m.Spp.TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply(remote, "").Code);
                Ok(passkey == null
                    ? m.Spp.TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply(remote)
                    : m.Spp.TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply(remote, passkey));
                // A failed pairing after a connection accept sends no SPP connect event, as that
                // failure handler does nothing, so the single connect event read after the loop
                // belongs to the successful round.
                Assert.Equal(passkey == null, m.Next<HCI_Simple_Pairing_Complete_Event>().Status != 0);
            }
            Assert.True(m.Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(Successful));
        }

        [Fact]
        public void IncomingConnectionIsAcceptedAndPairedOnceThenTheStoredKeySuffices()
        {
            var m = Initialised("--incoming", "00:1B:DC:00:00:01");

            // The incoming Sensor pairs by PIN: accepting with no key starts the PIN request, and
            // the status after the right PIN holds the key kept for the second round.
            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, true));
            Ok(m.Spp.TCU_MNG_CONNECTION_ACCEPT_REQ(0, m.Next<TCU_MNG_CONNECTION_REQUEST_EVENT>().Bd_addr, new LinkKey()));
            Ok(m.Spp.TCU_MNG_PIN_WRITE_REQ(m.Next<TCU_MNG_PIN_REQUEST_EVENT>().Bd_addr, "1234"));
            LinkKey stored = m.Next<TCU_MNG_CONNECTION_STATUS_EVENT>().Link_Key;
            Assert.True(m.Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(Successful));
            Ok(m.Spp.TCU_SPP_DISCONNECT_REQ());
            m.Next<TCU_SPP_DISCONNECT_EVENT>();

            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, false));
            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, true));
            // After the disconnect the link is unauthenticated, but the stored key equals the
            // Sensor's, so the accept connects at once without a PIN request.
            Ok(m.Spp.TCU_MNG_CONNECTION_ACCEPT_REQ(0, m.Next<TCU_MNG_CONNECTION_REQUEST_EVENT>().Bd_addr, stored));
            Assert.True(m.Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(Successful));
            Assert.False(m.Has<TCU_MNG_PIN_REQUEST_EVENT>());
        }

        [Fact]
        public void DataLongerThanOneTransferComesBackWholeAndInOrder()
        {
            var m = Initialised();
            m.ConnectPhone();
            int max = m.Hci.Version.MaxDataLength;
            // Two full chunks plus 100 bytes, so three transfers go out; the i * 7 pattern makes
            // any loss or reordering show in the comparison.
            byte[] data = Enumerable.Range(0, 2 * max + 100).Select(i => (byte)(i * 7)).ToArray();

            // RenbeliaUI.Send: the first chunk, then the next one on each data send event
            int offset = max;
            Ok(m.Spp.TCU_SPP_DATA_TRANSFER_REQ(data, 0, max));
            while (offset < data.Length)
            {
                m.Next<TCU_SPP_DATA_SEND_EVENT>();
                int len = Math.Min(max, data.Length - offset);
                Ok(m.Spp.TCU_SPP_DATA_TRANSFER_REQ(data, offset, len));
                offset += len;
            }
            var received = new List<byte>();
            // Receive events are collected until every byte is back rather than counting one per
            // transfer.
            while (received.Count < data.Length)
                received.AddRange(m.Next<TCU_SPP_DATA_RECEIVE_EVENT>().Data);

            Assert.Equal(data, received.ToArray());
        }

        [Fact]
        public void DisconnectEndsTheSppAndTheManagementConnection()
        {
            var m = Initialised();
            m.ConnectPhone();

            Ok(m.Spp.TCU_SPP_DISCONNECT_REQ());

            var disconnected = m.Next<TCU_SPP_DISCONNECT_EVENT>();
            Assert.True(disconnected.Status.IsEqual(Successful));
            Assert.Equal(Phone.ToString(), disconnected.Bd_addr.ToString());
            Assert.Equal(RenbeliaConnectionStatus.Code.Disconnected, m.Next<TCU_MNG_CONNECTION_STATUS_EVENT>().Connection_Status.Status);
        }

        [Fact]
        public void RssiOfTheConnectedDevice()
        {
            var m = Initialised();
            m.ConnectPhone();

            int rssi;
            Ok(m.Spp.TCU_MNG_READ_RSSI_REQ(Phone, out rssi));

            Assert.Equal(-45, rssi);
        }

        [Fact]
        public void CustomCommandsGoToHciBeforeInitAndToTcuAfter()
        {
            var m = new Module();
            string firmware;
            BdAddress address = m.Select(out firmware);

            // A raw HCI command packet: type 01, opcode 0x1009 (Read BD_ADDR) little-endian, no
            // parameters.
            Ok(m.Hci.TCU_HCI_CUSTOM_COMMAND(new byte[] { 0x01, 0x09, 0x10, 0x00 }));
            Assert.True(m.Logged("<-H TCU_HCI_READ_BD_ADDR_RESP"));

            m.Init(address);
            // RenbeliaUI.ExecuteCommand adds the packet length on request
            byte[] command = { 0xE1, 0x0C, 0x01, 0x00, 0x00 };
            var com = new byte[command.Length + 3];
            com[0] = (byte)((command.Length + 3) & 0xFF);
            Buffer.BlockCopy(command, 0, com, 3, command.Length);
            Ok(m.Spp.TCU_MNG_CUSTOM_COMMAND(com));
            Assert.True(m.Logged("<-- TCU_MNG_SET_SCAN_RESP Status: successful"));
        }

        [Fact]
        public void ChangeBaudrate()
        {
            var m = new Module();
            string firmware;
            m.Select(out firmware);

            Ok(m.Hci.TCU_HCI_M2_BTL_SET_BAUDRATE());

            Assert.True(m.Logged("<-H TCU_HCI_M2_BTL_SET_BAUDRATE_RESP"));
        }

        [Fact]
        public void EepromWrittenIsReadBackThroughHciAndTcu()
        {
            var m = new Module();
            string firmware;
            BdAddress address = m.Select(out firmware);

            // Bytes go straight to EEPROM at 0x40, and through RAM at 0x50 then a two-byte copy to
            // EEPROM; 0x40 is read back only after Init, over TCU.
            Ok(m.Hci.TCU_HCI_M2_GENERAL_WRITE_EEPROM(0x40, new byte[] { 1, 2, 3 }));
            Ok(m.Hci.TCU_HCI_M2_BTL_SET_WRITE_RAM(0x50, new byte[] { 9, 8 }));
            Ok(m.Hci.TCU_HCI_M2_BTL_SET_WRITE_EEPROM(0x50, 2));
            var data = new byte[2];
            Ok(m.Hci.TCU_HCI_M2_GENERAL_READ_EEPROM(0x50, ref data));
            Assert.Equal(new byte[] { 9, 8 }, data);
            Ok(m.Hci.TCU_HCI_M2_BTL_GET_ALLDATA_READ_E2PROM());

            m.Init(address);
            Ok(m.Spp.TCU_MNG_M2_GENERAL_WRITE_EEPROM(0x60, new byte[] { 7, 6 }));
            Ok(m.Spp.TCU_MNG_M2_GENERAL_READ_EEPROM(0x60, ref data));
            Assert.Equal(new byte[] { 7, 6 }, data);
            data = new byte[3];
            Ok(m.Spp.TCU_MNG_M2_GENERAL_READ_EEPROM(0x40, ref data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
        }

        [Fact]
        public void HciAndTcuMaintenance()
        {
            var m = new Module();
            string firmware;
            BdAddress address = m.Select(out firmware);

            Ok(m.Hci.TCU_HCI_UART_RTSCTS_CONTROL(true));
            Ok(m.Hci.TCU_HCI_LOC_DBUS_WRITE(0x10, 0x01, 0x00));
            Ok(m.Hci.TCU_HCI_M2_MESSAGE_SET(Hci_Information_Id.BtlGpioControl, new byte[] { 0x01 }));
            m.Init(address);
            Ok(m.Spp.TCU_MNG_REMOTE_CONNECT_CANCEL_REQ());

            Assert.True(m.Logged("<-H TCU_HCI_UART_RTSCTS_CONTROL_RESP"));
            Assert.True(m.Logged("<-H TCU_HCI_LOC_DBUS_WRITE_RESP"));
        }
    }

    // What the jobs rest on when the module does not answer as asked
    public class LibraryErrorTests
    {
        [Fact]
        public void NoModuleOnThePort()
        {
            string port = SilentPort();

            var e = new RenbeliaUart().Init(port, 115200);

            Assert.False(e.Code);
            Assert.Equal("Renbelia not found.", e.Msg);
        }

        [Fact]
        public void UnansweredRequestAndUnknownEventTimeOutAndTheWorkerGoesOn()
        {
            var m = Initialised();

            var unanswered = m.Spp.TCU_MNG_CUSTOM_COMMAND(PacketTests.Frame(0xE9, 0x01));
            var unknown = m.Spp.TCU_MNG_CUSTOM_COMMAND(PacketTests.Frame(0xE1, 0x0B));
            var unknownService = m.Spp.TCU_MNG_CUSTOM_COMMAND(PacketTests.Frame(0xD1, 0x01));
            var unknownHciCommand = m.Spp.TCU_MNG_CUSTOM_COMMAND(PacketTests.Frame(0xE1, 0x3D, 0x03, 0x0C, 0x00));

            Assert.False(unanswered.Code);
            Assert.Contains("Timeout", unanswered.Msg);
            Assert.False(unknown.Code);
            Assert.True(m.Logged("!!! Unknown MNG event 0x8b"));
            Assert.Contains("Timeout", unknownService.Msg);
            Assert.Contains("Timeout", unknownHciCommand.Msg);
            // A normal request afterwards must still succeed, showing the event worker survived
            // all four.
            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, false));
        }

        [Fact]
        public void AnswerThatComesAfterItsTimeoutIsNotTakenForTheNextRequest()
        {
            var m = Initialised();
            Ok(m.Spp.TCU_MNG_M2_GENERAL_WRITE_EEPROM(0x40, new byte[] { 1, 2 }));
            Ok(m.Spp.TCU_MNG_M2_GENERAL_WRITE_EEPROM(0x60, new byte[] { 7, 6 }));
            var data = new byte[2];

            m.Stall(() => Assert.False(m.Spp.TCU_MNG_M2_GENERAL_READ_EEPROM(0x60, ref data).Code));
            Thread.Sleep(500);

            Ok(m.Spp.TCU_MNG_M2_GENERAL_READ_EEPROM(0x40, ref data));
            Assert.Equal(new byte[] { 1, 2 }, data);
            Ok(m.Spp.TCU_MNG_SET_SCAN_REQ(false, false));
        }
    }
}
