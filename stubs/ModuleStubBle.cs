// Stand-in for the Renbelia Bluetooth module, LE side (TCU phase): it answers the LE commands of the
// Renbelia50x stand-in (service D1) and, once advertising is on, plays a central that connects,
// asks for security (SMP, service D5, as Ble.cs expects) and later disconnects (see ModuleStub.cs).
namespace RenbeliaModuleStub
{
    partial class Module
    {
        const byte LE = 0xD1, SMP = 0xD5;
        const byte LeHandle = 0x40;
        static readonly byte[] Central = Address("00:1B:DC:00:00:10");

        bool LeReady, Advertising, LeConnected;

        // LE commands: 01 init, 02 GATT demo service, 03 advertise start, 04 advertise stop, 05 update value
        void LowEnergy(byte op, byte[] p)
        {
            byte status = 0x00;
            if (op < 0x01 || op > 0x05)
                status = 0x01; // parameter failure
            else if (op != 0x01 && !LeReady)
                status = 0x03; // no device initialisation
            Frame(LE, (byte)(op | 0x80), status);
            if (status != 0x00)
                return;

            if (op == 0x01)
                LeReady = true;
            if (op == 0x04)
                Advertising = false;
            if (op == 0x03)
            {
                Advertising = true;
                After(100, () =>
                {
                    if (!Advertising || LeConnected)
                        return;
                    LeConnected = true;
                    Frame(LE, 0x41, 0x00, LeHandle, 0x00, Central);
                    Frame(SMP, 0xC1, LeHandle, 0x00, 0x01); // security request: bonding
                });
            }
        }

        // the SMP reply Ble.cs sends: answered, then the central disconnects
        void SecurityReply()
        {
            Frame(SMP, 0x81, 0x00, LeHandle, 0x00);
            After(300, () =>
            {
                LeConnected = false;
                Frame(LE, 0x42, 0x00, LeHandle, 0x00, 0x13); // remote user terminated connection
            });
        }
    }
}
