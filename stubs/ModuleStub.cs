// Stand-in for the Renbelia Bluetooth module (a device: not rebuilt). It simulates the module on a
// pseudo-terminal and answers the HCI and TCU frames of the VallaVio library in the library's own wire
// format, computed from what it receives; its remote devices are simulated too.
// Closing the port is taken as a power cycle: the module starts again in the HCI phase, and prints "power cycle".
//
//   mono RenbeliaModuleStub.exe [--link PATH] [--firmware TEXT] [--address XX:XX:XX:XX:XX:XX]
//                               [--remote ADDRESS,NAME,KIND,CHANNEL]... [--incoming ADDRESS]
//
// KIND is pin:CODE, confirm (SSP numeric comparison) or passkey:NUMBER (SSP passkey entry).
// The remote named by --incoming connects to the module when page scan is switched on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RenbeliaModuleStub
{
    class Remote
    {
        public byte[] Address;      // wire order, least significant byte first
        public string Name;
        public string Kind;         // pin, confirm or passkey
        public string Secret;       // the PIN, or the passkey the remote shows
        public byte Channel;
        public byte[] LinkKey;      // from the last pairing
    }

    partial class Module
    {
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }
        const short POLLIN = 1, POLLHUP = 0x10;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string linkpath);

        int Master;
        readonly List<byte> Input = new List<byte>();
        readonly Stopwatch Clock = Stopwatch.StartNew();
        readonly List<KeyValuePair<long, Action>> Timers = new List<KeyValuePair<long, Action>>();
        readonly Random Random = new Random();

        // configuration
        string Firmware = "9.00.62P-07";
        byte[] FactoryAddress = Address("00:1B:DC:0F:00:01");
        readonly List<Remote> Remotes = new List<Remote>();
        Remote Caller;

        // module state; all but the EEPROM is lost at a power cycle
        readonly byte[] Eeprom = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();
        readonly byte[] Ram = new byte[0x100];
        bool TcuMode, I2cEnabled, EepromWritable;
        byte[] BdAddress;

        static int Main(string[] args)
        {
            var m = new Module();
            string link = null, caller = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--link": link = v; break;
                    case "--firmware": m.Firmware = v; break;
                    case "--address": m.FactoryAddress = Address(v); break;
                    case "--remote": m.Remotes.Add(ParseRemote(v)); break;
                    case "--incoming": caller = v; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (m.Remotes.Count == 0)
                foreach (var r in new[] { "00:1B:DC:00:00:01,Sensor,pin:1234,1", "00:1B:DC:00:00:02,Phone,confirm,3", "00:1B:DC:00:00:03,Terminal,passkey:123456,2" })
                    m.Remotes.Add(ParseRemote(r));
            if (caller != null)
                m.Caller = m.Find(Address(caller));

            m.Master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            if (m.Master < 0 || grantpt(m.Master) != 0 || unlockpt(m.Master) != 0)
            {
                Console.Error.WriteLine("cannot open a pseudo-terminal");
                return 1;
            }
            string path = Marshal.PtrToStringAnsi(ptsname(m.Master));
            if (link != null)
            {
                File.Delete(link);
                symlink(path, link);
            }
            Console.WriteLine(path);
            Console.Out.Flush();
            m.PowerCycle();
            m.Run();
            return 0;
        }

        static byte[] Address(string s)
        {
            return s.Split(':').Select(x => Convert.ToByte(x, 16)).Reverse().ToArray();
        }

        static Remote ParseRemote(string s)
        {
            string[] f = s.Split(',');
            string[] kind = f[2].Split(':');
            return new Remote { Address = Address(f[0]), Name = f[1], Kind = kind[0], Secret = kind.Length > 1 ? kind[1] : null, Channel = byte.Parse(f[3]) };
        }

        Remote Find(byte[] address)
        {
            return Remotes.FirstOrDefault(r => r.Address.SequenceEqual(address));
        }

        void Run()
        {
            var fds = new PollFd[1];
            var chunk = new byte[4096];
            bool open = false;
            while (true)
            {
                long due = Timers.Count == 0 ? -1 : Math.Max(0, Timers.Min(t => t.Key) - Clock.ElapsedMilliseconds);
                fds[0] = new PollFd { fd = Master, events = POLLIN };
                poll(fds, 1, (int)due);
                if ((fds[0].revents & POLLHUP) != 0)
                {
                    // no process has the port open
                    if (open)
                    {
                        PowerCycle();
                        Console.WriteLine("power cycle");
                        Console.Out.Flush();
                    }
                    open = false;
                    Thread.Sleep(20);
                    continue;
                }
                if ((fds[0].revents & POLLIN) != 0)
                {
                    int n = (int)read(Master, chunk, (IntPtr)chunk.Length);
                    if (n > 0)
                    {
                        open = true;
                        Input.AddRange(chunk.Take(n));
                        Parse();
                    }
                }
                foreach (var t in Timers.Where(t => t.Key <= Clock.ElapsedMilliseconds).ToList())
                {
                    Timers.Remove(t);
                    t.Value();
                }
            }
        }

        void After(int milliseconds, Action action)
        {
            Timers.Add(new KeyValuePair<long, Action>(Clock.ElapsedMilliseconds + milliseconds, action));
        }

        void Send(byte[] b)
        {
            for (int done = 0; done < b.Length;)
            {
                int n = (int)write(Master, b.Skip(done).ToArray(), (IntPtr)(b.Length - done));
                if (n <= 0)
                    return;
                done += n;
            }
        }

        void PowerCycle()
        {
            Input.Clear();
            Timers.Clear();
            TcuMode = false;
            Reset();
            ResetTcu();
            LeReady = Advertising = LeConnected = false;
        }

        // HCI reset: the BD address comes from the EEPROM when one is stored there
        void Reset()
        {
            I2cEnabled = EepromWritable = false;
            byte[] stored = Eeprom.Take(6).ToArray();
            BdAddress = stored.All(b => b == 0xFF) ? FactoryAddress : stored;
        }

        void Parse()
        {
            while (Input.Count > 0)
            {
                int len;
                if (!TcuMode)
                {
                    if (Input[0] != 0x01) { Input.RemoveAt(0); continue; }
                    if (Input.Count < 4) return;
                    len = 4 + Input[3];
                }
                else
                {
                    if (Input.Count < 3) return;
                    len = Input[0] | (Input[1] << 8) | (Input[2] << 16);
                    if (len < 7 || len > 0x10000) { Input.RemoveAt(0); continue; }
                }
                if (Input.Count < len) return;
                byte[] frame = Input.Take(len).ToArray();
                Input.RemoveRange(0, len);
                if (TcuMode)
                    Tcu(frame);
                else
                    Hci(frame);
            }
        }

        static byte[] Cat(params object[] parts)
        {
            var l = new List<byte>();
            foreach (var p in parts)
            {
                if (p is byte[]) l.AddRange((byte[])p);
                else if (p is IEnumerable<byte>) l.AddRange((IEnumerable<byte>)p);
                else l.Add(Convert.ToByte(p));
            }
            return l.ToArray();
        }

        // HCI phase: 01, opcode (2), parameter length, parameters
        void Hci(byte[] cmd)
        {
            int opcode = cmd[1] | (cmd[2] << 8);
            byte[] p = cmd.Skip(4).ToArray();
            if (opcode == 0x0C03)
            {
                Reset();
                CommandComplete(opcode, 0x00);
            }
            else if (opcode == 0x1013 && p.Length == 6)
            {
                BdAddress = p;
                CommandComplete(opcode, 0x00);
            }
            else if (opcode == 0x1009)
                CommandComplete(opcode, 0x00, BdAddress);
            else if (opcode == 0xFC08 && p.Length >= 3 && p[1] == 0x99)
            {
                VendorEvent(0x08, 0x99, 0x00, 0x01);
                TcuMode = true;
            }
            else if (opcode == 0xFC08 && p.Length >= 3 && p[1] == 0x93)
                VendorEvent(0x08, 0x93, 0x00, p[2]);
            else if (opcode == 0xFC08 && p.Length >= 9 && (p[1] == 0xA0 || p[1] == 0xA1))
                M2(p[1], p[6], p.Skip(p[8] == 0x10 ? 10 : 9).ToArray());
            else if (opcode == 0xFC03 && p.Length == 5 && p[1] == 0xC2)
            {
                Send(Cat(0x04, 0x0F, 0x04, 0x00, 0x04, 0x03, 0xFC));
                VendorEvent(0x03, 0xC2, 0x00);
            }
            else
                CommandComplete(opcode, 0x01); // unknown HCI command
        }

        void CommandComplete(int opcode, byte status, byte[] more = null)
        {
            byte[] p = Cat(0x04, opcode & 0xFF, opcode >> 8, status, more ?? new byte[0]);
            Send(Cat(0x04, 0x0E, p.Length, p));
        }

        void VendorEvent(byte ocf, byte command, params byte[] rest)
        {
            byte[] p = Cat(ocf, 0x00, command, rest);
            Send(Cat(0x04, 0xFF, p.Length, p));
        }

        // M2 message over HCI: the answer repeats type and information ID, then result, data type and data
        void M2(byte type, byte id, byte[] data)
        {
            byte[] answer = M2Answer(id, data);
            VendorEvent(0x08, type, Cat(0x00, 0x00, 0x00, 0x14, id, answer));
        }

        // result, data type and data of a M2 message (over HCI or TCU)
        byte[] M2Answer(byte id, byte[] d)
        {
            const byte Ok = 0x00, Failed = 0x01;
            switch (id)
            {
                case 0x0D:
                    return Cat(Ok, 0x08, Encoding.ASCII.GetBytes(Firmware), 0x00);
                case 0x5B:
                    I2cEnabled = true;
                    return Cat(Ok, 0x00);
                case 0x83:
                    EepromWritable = I2cEnabled;
                    return Cat(I2cEnabled ? Ok : Failed, 0x00);
                case 0x42:
                    return Cat(Ok, 0x00);
                case 0x5E: // RAM offset, bytes
                    Array.Copy(d, 1, Ram, d[0], d.Length - 1);
                    return Cat(Ok, 0x00);
                case 0x5C: // device, writable per cycle, RAM start (also the EEPROM address), size
                    if (!EepromWritable)
                        return Cat(Failed, 0x00);
                    Array.Copy(Ram, d[2], Eeprom, d[2], d[3]);
                    return Cat(Ok, 0x00);
                case 0x5D: // device, size, start
                    if (!I2cEnabled)
                        return Cat(Failed, 0x00);
                    return Cat(Ok, 0x10, 0x80, Eeprom.Skip(d[2]).Take(0x80));
                case 0x88: // device, address length, 01, count, address (2)
                    if (!I2cEnabled)
                        return Cat(Failed, 0x00);
                    return Cat(Ok, 0x10, d[3], Eeprom.Skip(d[4] | (d[5] << 8)).Take(d[3]));
                case 0x89: // HCI: device, bytes per cycle, address length, count, address (2), bytes
                           // TCU: device, address length, 01, count, address (2), bytes
                    if (!EepromWritable)
                        return Cat(Failed, 0x00);
                    Array.Copy(d, 6, Eeprom, d[4] | (d[5] << 8), d[3]);
                    return Cat(Ok, 0x00);
                default:
                    return Cat(Ok, 0x00);
            }
        }
    }
}
