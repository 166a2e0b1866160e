/*
 * Packet classes are built straight from byte frames and requests are turned into bytes, with no
 * port or module behind them. Frame gives each test a received frame, and the facts check which
 * class takes it as valid, how an accept matches its request, how a custom command is refused, how
 * long requests are, and how addresses compare.
 */
using System;
using System.Collections.Generic;
using VallaVio;
using Xunit;

namespace EasySPP.Tests
{
    // Packet rules that need no module
    public class PacketTests
    {
        /// <summary>
        /// Byte 0 holds the whole frame length, bytes 3 and 4 the service and opcode, byte 5 the
        /// parameter count, and the parameters start at byte 7. Bytes 1, 2 and 6 stay zero. For
        /// example, Frame(0xE1, 0x8C, 0x00) gives the eight bytes 08 00 00 E1 8C 01 00 00.
        /// </summary>
        internal static byte[] Frame(byte service, byte opcode, params byte[] parameters)
        {
            var f = new byte[7 + parameters.Length];
            f[0] = (byte)f.Length;
            f[3] = service;
            f[4] = opcode;
            f[5] = (byte)parameters.Length;
            Array.Copy(parameters, 0, f, 7, parameters.Length);
            return f;
        }

        [Fact]
        public void ReceivedFrameIsTakenOnlyByItsPacketClass()
        {
            var ok = new TCU_MNG_SET_SCAN_RESP(Frame(0xE1, 0x8C, 0x00));
            Assert.True(ok.isValid);
            Assert.True(ok.Status.IsEqual(RenbeliaStatus.ErrorCode.Successful));

            // The service and opcode of a setup response with two parameter bytes is not taken.
            Assert.False(new TCU_SPP_SETUP_RESP(Frame(0xE5, 0x81, 0x00, 0x00)).isValid);
            var shortened = Frame(0xE1, 0x8C, 0x00);
            // The frame now declares nine bytes but holds eight, so the length check fails.
            shortened[0]++;
            Assert.False(new TCU_MNG_SET_SCAN_RESP(shortened).isValid);

            // Opcode 0x81 under service 0xE1 belongs to neither class.
            Assert.False(new TCU_MNG_SET_SCAN_RESP(Frame(0xE1, 0x81, 0x00)).isValid);
            Assert.False(new TCU_SPP_SETUP_RESP(Frame(0xE1, 0x81, 0x00)).isValid);
        }

        [Fact]
        public void AcceptMatchesTheAcceptOfItsOwnRequestOnly()
        {
            var expected = new TCU_ACCEPT(new TCU_SPP_DISCONNECT_REQ());

            // The accept's parameters are a status, then the service and opcode of the request it
            // accepts. Here they are E5 04, and the next two frames change only the opcode or only
            // the service.
            Assert.True(expected.Matches(new TCU_ACCEPT(Frame(0xE1, 0xF1, 0x00, 0xE5, 0x04))));
            Assert.False(expected.Matches(new TCU_ACCEPT(Frame(0xE1, 0xF1, 0x00, 0xE5, 0x03))));
            Assert.False(expected.Matches(new TCU_ACCEPT(Frame(0xE1, 0xF1, 0x00, 0xE1, 0x04))));
            Assert.False(expected.Matches(new TCU_SPP_SETUP_RESP(Frame(0xE5, 0x81, 0x00))));
            Assert.False(expected.Matches(null));
        }

        [Fact]
        public void CustomCommandThatIsNoFrameIsRefusedWithAMessage()
        {
            var spp = new RenbeliaSpp(new RenbeliaHci(new RenbeliaDevice()));

            // This command is five bytes, too short to hold a frame. The next one declares nine
            // bytes but has eight.
            var tooShort = spp.TCU_MNG_CUSTOM_COMMAND(new byte[] { 0x05, 0x00, 0x00, 0xE1, 0x0C });
            var wrongLength = spp.TCU_MNG_CUSTOM_COMMAND(new byte[] { 0x09, 0x00, 0x00, 0xE1, 0x0C, 0x01, 0x00, 0x03 });

            Assert.False(tooShort.Code);
            Assert.False(wrongLength.Code);
            Assert.Contains("length", wrongLength.Msg);
        }

        [Fact]
        public void RequestsAreAsLongAsTheyDeclare()
        {
            // a user confirmation reply: opcode (2), the parameter length it declares, then the parameters
            foreach (GenericPacket reply in new GenericPacket[] { new TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(Module.Phone), new TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply(Module.Phone) })
            {
                byte[] b = reply.ToBytes();
                Assert.Equal(10 + b[9], b.Length);
            }
            // without a link key, service discovery says that no valid link key follows
            Assert.Equal(new TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(0, Module.Phone, new LinkKey()).ToBytes(), new TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(0, Module.Phone).ToBytes());
        }

        [Fact]
        public void AddressesWithTheSameBytesAreOneKey()
        {
            // The set finds a second instance built from the same text, so BdAddress must compare
            // and hash by its bytes.
            var paired = new HashSet<BdAddress> { new BdAddress("00:1B:DC:00:00:02") };

            Assert.Contains(new BdAddress("00:1B:DC:00:00:02"), paired);
            Assert.DoesNotContain(new BdAddress("00:1B:DC:00:00:03"), paired);
        }
    }
}
