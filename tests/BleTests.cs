using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using VallaVio;
using Xunit;
using static EasySPP.Tests.Module;

namespace EasySPP.Tests
{
    // RenbeliaBle through the stand-in of the native Renbelia50x library, on the module stand-in
    public class BleTests
    {
        readonly List<string> Log = new List<string>();

        RenbeliaError Init(RenbeliaBle ble, RenbeliaUart uart)
        {
            // The logger may be called from the library's worker threads, so every access to Log,
            // here and in Logged, takes its lock.
            ble.Logger += (prefix, name, p, g, u) => { lock (Log) Log.Add(prefix + " " + name + " " + string.Join("|", p ?? new List<string>())); };
            // RenbeliaBle starts BackgroundWorkers; xunit's synchronization context would wait for them
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            RenbeliaError e = ble.Init(uart, "Renbelia", "EasySPP demo");
            SynchronizationContext.SetSynchronizationContext(context);
            return e;
        }

        bool Logged(string text)
        {
            lock (Log)
                return Log.Exists(l => l.StartsWith(text));
        }

        [Fact]
        public void DemoAdvertisesAndACentralConnectsSecurelyAndDisconnects()
        {
            var m = new Module();
            string firmware;
            Ok(m.Hci.Init(m.Select(out firmware)));
            var ble = new RenbeliaBle();
            var connected = new BlockingCollection<le_conn_evt_st>();
            var disconnected = new BlockingCollection<le_disconnect_st>();
            ble.ConnectHandler += e => connected.Add(e);
            ble.DisconnectHandler += e => disconnected.Add(e);

            Ok(Init(ble, m.Uart));
            Assert.True(ble.Advertise(true, "EasySPP"));

            le_conn_evt_st connection;
            Assert.True(connected.TryTake(out connection, 3000));
            Assert.Equal(new BdAddress("00:1B:DC:00:00:10").Data, connection.peer_addr);
            le_disconnect_st disconnection;
            Assert.True(disconnected.TryTake(out disconnection, 3000));
            Assert.Equal(connection.handle, disconnection.handle);

            Assert.True(ble.Advertise(false, "EasySPP"));
            Assert.True(ble.Update(42));
            Ok(ble.TCU_MNG_CUSTOM_COMMAND(PacketTests.Frame(0xD1, 0x05, 42, 0, 0, 0)));
            Thread.Sleep(300);

            Assert.True(Logged("<-- GATT demo service status 0x00"));
            Assert.True(Logged("<-- update status 0x00"));
            Assert.True(Logged("<!- event service 0xd1|opcode 0x85"));
        }

        [Fact]
        public void InitFailsWithNoModuleAnswering()
        {
            var uart = new RenbeliaUart();
            uart.Init(SilentPort(), 115200);

            Assert.False(Init(new RenbeliaBle(), uart).Code);
        }
    }
}
