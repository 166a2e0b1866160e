using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VallaVio;
using Xunit;

namespace EasySPP.Tests
{
    // The module stand-in of stubs/ on its pseudo-terminal, and the library objects joined as RenbeliaUI joins them.
    // A RenbeliaSpp reception worker runs until the process ends, so the port stays open and the stand-in runs till then.
    sealed class Module
    {
        static readonly List<Process> Running = new List<Process>();

        static Module()
        {
            // Each stub outlives its test because a reception worker keeps the port open, so all
            // of them are killed on process exit; a stub already gone is ignored.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                lock (Running)
                    foreach (var p in Running)
                        try { p.Kill(); } catch { }
            };
        }

        // a process that prints a port name, then keeps it
        internal static Process StartPort(string program, string arguments, out string port)
        {
            var p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            lock (Running)
                Running.Add(p);
            // The first stdout line is the port name. An empty or missing line means the start
            // failed, and stderr gives the reason.
            port = p.StandardOutput.ReadLine(); if (string.IsNullOrEmpty(port)) throw new Exception(p.StandardError.ReadToEnd()); return p;
        }

        // a pseudo-terminal that nothing answers on
        internal static string SilentPort()
        {
            string port;
            // The slave's name is printed and the master is held for 60 seconds, so the port
            // exists for that long with nothing answering on it.
            StartPort("python3", "-c \"import os, pty, time; m, s = pty.openpty(); print(os.ttyname(s), flush=True); time.sleep(60)\"", out port);
            return port;
        }

        public readonly string Port;
        readonly Process Stub;
        public readonly RenbeliaUart Uart = new RenbeliaUart();
        public readonly RenbeliaHci Hci;
        public readonly RenbeliaSpp Spp;
        public readonly List<string> Log = new List<string>();
        readonly List<GenericPacket> Events = new List<GenericPacket>();

        public Module(params string[] args)
        {
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Module).Assembly.Location), "RenbeliaModuleStub.exe");
            // Each argument is quoted, so values with spaces such as "8.00.72A-01 ROM=500" stay
            // one argument.
            Stub = StartPort("mono", string.Join(" ", new[] { stub }.Concat(args).Select(a => "\"" + a + "\"")), out Port);

            // as in RenbeliaUI: the Pan1026 device, the loggers and the event handlers
            Hci = new RenbeliaHci(new RenbeliaDevice { Name = "Pan1026", DeviceAddress = 160, EepromSize = 1, NumberOfWritableInWriteCycle = 0, MaximumBytesPerWriteCycle = 0, AddressBitLength = 1 });
            Hci.Logger += Logger;
            Spp = new RenbeliaSpp(Hci);
            Spp.Logger += Logger;
            Spp.hTCU_MNG_CONNECTION_STATUS_EVENT += Add;
            Spp.hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT += Add;
            Spp.hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT += Add;
            Spp.hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT += Add;
            Spp.hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT += Add;
            Spp.hTCU_MNG_PIN_REQUEST_EVENT += Add;
            Spp.hTCU_MNG_CONNECTION_REQUEST_EVENT += Add;
            Spp.hHCI_IO_Capability_Request_Event += Add;
            Spp.hHCI_IO_Capability_Response_Event += Add;
            Spp.hHCI_IO_User_Confirmation_Request_Event += Add;
            Spp.hHCI_IO_User_Passkey_Request_Event += Add;
            Spp.hHCI_Simple_Pairing_Complete_Event += Add;
            Spp.hTCU_SPP_CONNECT_EVENT += Add;
            Spp.hTCU_SPP_DISCONNECT_EVENT += Add;
            Spp.hTCU_SPP_DATA_RECEIVE_EVENT += Add;
            Spp.hTCU_SPP_DATA_SEND_EVENT += Add;
        }

        void Logger(string prefix, string name, List<string> p, List<string> g, List<string> u)
        {
            lock (Log)
                Log.Add(prefix + " " + name + (p == null ? "" : " " + string.Join(", ", p)));
        }

        public bool Logged(string text)
        {
            lock (Log)
                return Log.Any(l => l.Contains(text));
        }

        // events reach the handlers on the reception worker; the test takes them here, like RenbeliaUI's dispatcher
        void Add(GenericPacket e)
        {
            lock (Events)
            {
                Events.Add(e);
                // This wakes any Next call waiting for an event.
                Monitor.PulseAll(Events);
            }
        }

        /// <summary>
        /// Takes the oldest event of type T and leaves the others for later calls. Each call waits
        /// at most five seconds, then throws naming the type.
        /// </summary>
        public T Next<T>() where T : GenericPacket
        {
            DateTime until = DateTime.Now.AddSeconds(5);
            lock (Events)
                while (true)
                {
                    T e = Events.OfType<T>().FirstOrDefault();
                    if (e != null)
                    {
                        Events.Remove(e);
                        return e;
                    }
                    TimeSpan left = until - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("no " + typeof(T).Name);
                    // It waits only for the time left and re-checks after each added event.
                    Monitor.Wait(Events, left);
                }
        }

        /// <summary>
        /// This does not wait; it sees only events that have arrived and were not yet taken.
        /// </summary>
        public bool Has<T>() where T : GenericPacket
        {
            lock (Events)
                return Events.OfType<T>().Any();
        }

        public static void Ok(RenbeliaError e)
        {
            Assert.True(e.Code, e.Msg);
        }

        // RenbeliaUart.Exit; returns once the stand-in has taken it as a power cycle
        public void PowerCycle()
        {
            Uart.Exit();
            // Blocks until the stub prints this line.
            Assert.Equal("power cycle", Stub.StandardOutput.ReadLine());
        }

        // the stand-in is stopped during the action, as a module too busy to answer; then it answers what came meanwhile
        public void Stall(Action action)
        {
            // WaitForExit makes the stop take effect before the action runs. The continue
            // afterwards lets the stub answer whatever arrived meanwhile.
            Process.Start("kill", "-STOP " + Stub.Id).WaitForExit();
            action();
            Process.Start("kill", "-CONT " + Stub.Id).WaitForExit();
        }

        // RenbeliaUI.Select
        public BdAddress Select(out string firmware)
        {
            // The port is opened on every call, as needed after a power cycle.
            Ok(Uart.Init(Port, 115200));
            BdAddress address;
            Ok(Hci.Select(Uart, out firmware, out address));
            return address;
        }

        // RenbeliaUI.Init with the device name and class of device it starts with
        public void Init(BdAddress address)
        {
            // The order follows RenbeliaUI: Hci.Init, then Spp.Init, then the init request, the
            // class of device and the SPP setup.
            Ok(Hci.Init(address));
            // on RenbeliaUI's BackgroundWorker there is no synchronization context; xunit's would wait for the reception worker
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Ok(Spp.Init(Uart));
            SynchronizationContext.SetSynchronizationContext(context);
            Ok(Spp.TCU_MNG_INIT_REQ("Toshiba Renbelia"));
            Ok(Spp.TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device(0xC01118));
            Ok(Spp.TCU_SPP_SETUP_REQ());
        }

        public static Module Initialised(params string[] args)
        {
            var m = new Module(args);
            string firmware;
            m.Init(m.Select(out firmware));
            return m;
        }

        public static readonly BdAddress Sensor = new BdAddress("00:1B:DC:00:00:01");   // PIN 1234, channel 1
        public static readonly BdAddress Phone = new BdAddress("00:1B:DC:00:00:02");    // SSP numeric comparison, channel 3
        public static readonly BdAddress Terminal = new BdAddress("00:1B:DC:00:00:03"); // SSP passkey 123456, channel 2

        // RenbeliaUI.Connect to the phone, with the user confirming the number; returns the new link key
        public LinkKey ConnectPhone()
        {
            Ok(Spp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Phone, new LinkKey()));
            var service = Next<TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>();
            Ok(Spp.TCU_SPP_CONNECT_REQ(Phone, service.Spp_Server_Channel[0], new LinkKey(), 115200));
            Ok(Spp.TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(Next<HCI_IO_Capability_Request_Event>().Bd_addr, 1, 3));
            Ok(Spp.TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(Next<HCI_IO_User_Confirmation_Request_Event>().Bd_addr));
            // The status event carrying the key comes before the connect event.
            LinkKey key = Next<TCU_MNG_CONNECTION_STATUS_EVENT>().Link_Key;
            Assert.True(Next<TCU_SPP_CONNECT_EVENT>().Status.IsEqual(RenbeliaStatus.ErrorCode.Successful));
            return key;
        }
    }
}
