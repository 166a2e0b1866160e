// Stand-in for the Renbelia Bluetooth module, TCU phase (after the HCI set mode): management, SPP and
// vendor requests, and the simulated remote devices behind them (see ModuleStub.cs).
using System;
using System.Linq;
using System.Text;

namespace RenbeliaModuleStub
{
    partial class Module
    {
        const byte MNG = 0xE1, SPP = 0xE5, VEN = 0xEF;
        const byte ClassOfDevice = 0x1F; // uncategorised: 00 1F 00 in either byte order

        byte ScanMode;
        int Discovery;              // changes when a discovery starts or is cancelled
        Remote Acl;                 // remote with an ACL link
        bool Authenticated;         // that link is authenticated
        Remote Spp;                 // remote with an SPP connection
        Remote Pairing;             // remote being paired
        Action Paired;
        Action<byte> PairingFailed;

        void ResetTcu()
        {
            ScanMode = 0;
            Discovery++;
            Acl = Spp = Pairing = null;
            Authenticated = false;
        }

        void Frame(byte service, byte opcode, params object[] parameters)
        {
            byte[] p = Cat(parameters);
            int len = 7 + p.Length;
            Send(Cat(len & 0xFF, (len >> 8) & 0xFF, len >> 16, service, opcode, p.Length & 0xFF, p.Length >> 8, p));
        }

        void Accept(byte[] request, byte status = 0x00)
        {
            Frame(MNG, 0xF1, status, request[3], request[4]);
        }

        static byte[] Name(Remote r)
        {
            byte[] name = Encoding.UTF8.GetBytes(r.Name);
            return Cat(name.Length, name);
        }

        static byte[] LinkKeyOf(byte[] p, int at)
        {
            return p.Length >= at + 17 && p[at] == 1 ? p.Skip(at + 1).Take(16).ToArray() : null;
        }

        // TCU frame: length (3), service ID, opcode, parameter length (2), parameters
        void Tcu(byte[] f)
        {
            byte service = f[3], op = f[4];
            byte[] p = f.Skip(7).ToArray();
            if (service == MNG)
                Management(f, op, p);
            else if (service == SPP)
                SerialPortProfile(f, op, p);
            else if (service == VEN && (op == 0x01 || op == 0x02) && p.Length >= 5)
            {
                // M2 message: 14, information ID, FF, 10, length, data
                Accept(f);
                Frame(VEN, (byte)(op | 0x40), 0x14, p[1], M2Answer(p[1], p.Skip(5).ToArray()));
            }
            else if (service == LE)
                LowEnergy(op, p);
            else if (service == SMP && op == 0x01 && LeConnected)
                SecurityReply();
            // no answer to other services
        }

        void Management(byte[] f, byte op, byte[] p)
        {
            Remote r;
            switch (op)
            {
                case 0x01: // init: profiles, paired information stored, name length, name
                    Frame(MNG, 0x81, 0x00, BdAddress);
                    break;
                case 0x0C: // set scan: bit 0 inquiry scan, bit 1 page scan
                    bool pageScanOn = (ScanMode & 2) == 0 && (p[0] & 2) != 0;
                    ScanMode = p[0];
                    Frame(MNG, 0x8C, 0x00);
                    if (pageScanOn && Caller != null && Spp == null)
                        After(50, () => Frame(MNG, 0x55, Caller.Address, 0x00, ClassOfDevice, 0x00));
                    break;
                case 0x03: // discover remote devices: maximum number of reports
                    Accept(f);
                    int discovery = ++Discovery;
                    var found = Remotes.Take(p[0]).ToList();
                    for (int i = 0; i < found.Count; i++)
                    {
                        Remote d = found[i];
                        After(200 * i + 100, () =>
                        {
                            if (Discovery != discovery) return;
                            Frame(MNG, 0x44, d.Address, 0x00, ClassOfDevice, 0x00, 0x00);
                            Frame(MNG, 0x6E, d.Address, Name(d));
                        });
                    }
                    After(200 * found.Count + 100, () => { if (Discovery == discovery) Frame(MNG, 0x43); });
                    break;
                case 0x06: // cancel discovery
                    Accept(f);
                    Discovery++;
                    Frame(MNG, 0x46);
                    break;
                case 0x05: // discover remote service: security mode, address[, link key present, link key]
                    Accept(f);
                    byte[] address = p.Skip(1).Take(6).ToArray();
                    r = Find(address);
                    if (r == null)
                    {
                        Frame(MNG, 0x45, 0x80, address, 0x00); // page time-out
                        break;
                    }
                    // legacy (PIN) pairing happens here, SSP when the SPP connection is made
                    Connect(r, LinkKeyOf(p, 7), r.Kind == "pin",
                        () => Frame(MNG, 0x45, 0x00, r.Address, 0x01, 0x04, 0x04, 0x02, 0x01, r.Channel),
                        status => Frame(MNG, 0x45, status, r.Address, 0x00));
                    break;
                case 0x09: // PIN write: address, PIN length, PIN (none: rejected)
                    Frame(MNG, 0x89, 0x00, p.Take(6));
                    if (Pairing != null && Pairing.Kind == "pin" && p.Take(6).SequenceEqual(Pairing.Address))
                    {
                        if (p[6] == 0)
                            PairingEnd(0x85);
                        else
                            PairingEnd(Encoding.UTF8.GetString(p, 7, p[6]) == Pairing.Secret ? (byte)0x00 : (byte)0x84);
                    }
                    break;
                case 0x13: // connection accept: response type, address, link key present[, link key]
                    Frame(MNG, 0x93, 0x00);
                    r = Find(p.Skip(1).Take(6).ToArray());
                    if (r != null && p[0] == 0x00)
                        Connect(r, LinkKeyOf(p, 7), true, () => SppConnected(r), status => { });
                    break;
                case 0x15: // remote connect cancel
                    Accept(f);
                    break;
                case 0x0D: // read RSSI: address
                    bool linked = Spp != null && Spp.Address.SequenceEqual(p);
                    int rssi = linked ? -100 * (40 + 5 * Remotes.IndexOf(Spp)) : 0; // in 1/100 dBm
                    Frame(MNG, 0x8D, linked ? 0x00 : 0x0C, p, rssi & 0xFF, (rssi >> 8) & 0xFF);
                    break;
                case 0x3D: // standard HCI command: opcode (2), parameter length, parameters
                    StandardHci(p[0] | (p[1] << 8), p.Skip(3).ToArray());
                    break;
                default:
                    Frame(MNG, (byte)(op | 0x80), 0x01); // parameter failure
                    break;
            }
        }

        // answer of a standard HCI command: its Command Complete event; the pairing goes on from there
        void StandardHci(int opcode, byte[] h)
        {
            if (opcode == 0x0C24) // write class of device
            {
                Frame(MNG, 0xBD, 0x00, 0x06, 0x0E, 0x04, 0x01, 0x24, 0x0C, 0x00);
                return;
            }
            byte[] address = h.Take(6).ToArray();
            bool known = (opcode >= 0x042B && opcode <= 0x042F) || opcode == 0x0434;
            Frame(MNG, 0xBD, 0x00, 0x0C, 0x0E, 0x0A, 0x01, opcode & 0xFF, opcode >> 8, known ? 0x00 : 0x01, address);
            if (!known || Pairing == null || Pairing.Kind == "pin" || !address.SequenceEqual(Pairing.Address))
                return;
            bool ok = false;
            switch (opcode)
            {
                case 0x042B: // IO capability reply: address, IO capability, OOB, authentication requirement
                    Frame(MNG, 0x7D, 0x32, 0x09, address, Pairing.Kind == "confirm" ? 0x01 : 0x00, 0x00, h[8]);
                    if (Pairing.Kind == "confirm")
                        Frame(MNG, 0x7D, 0x33, 0x0A, address, BitConverter.GetBytes(Random.Next(1000000)));
                    else
                        Frame(MNG, 0x7D, 0x34, 0x06, address);
                    return;
                case 0x042C: // user confirmation reply
                    ok = true;
                    break;
                case 0x042E: // passkey reply: address, passkey (4)
                    ok = BitConverter.ToUInt32(h, 6) == uint.Parse(Pairing.Secret);
                    break;
            }
            Frame(MNG, 0x7D, 0x36, 0x07, ok ? 0x00 : 0x05, address); // simple pairing complete
            PairingEnd(ok ? (byte)0x00 : (byte)0x05);
        }

        // a link to a remote, authenticated when asked for: by the link key of the last pairing, else by pairing
        void Connect(Remote r, byte[] linkKey, bool authenticate, Action ok, Action<byte> fail)
        {
            if (Acl != r)
            {
                Acl = r;
                Authenticated = false;
            }
            if (authenticate && !Authenticated && linkKey != null && r.LinkKey != null && linkKey.SequenceEqual(r.LinkKey))
                Authenticated = true;
            if (!authenticate || Authenticated)
            {
                ok();
                return;
            }
            if (linkKey != null)
                Frame(MNG, 0x47, 0x87, r.Address, 0x02); // link key failure
            Pairing = r;
            Paired = ok;
            PairingFailed = fail;
            if (r.Kind == "pin")
                Frame(MNG, 0x48, r.Address, Name(r));
            else
                Frame(MNG, 0x7D, 0x31, 0x06, r.Address); // IO capability request
        }

        // end of a pairing: the new link key in the connection status, or the failure
        void PairingEnd(byte status)
        {
            Remote r = Pairing;
            Pairing = null;
            if (status != 0x00)
            {
                Frame(MNG, 0x47, status, r.Address, 0x02); // connection failure
                PairingFailed(status);
                return;
            }
            r.LinkKey = new byte[16];
            Random.NextBytes(r.LinkKey);
            Authenticated = true;
            Frame(MNG, 0x47, 0x00, r.Address, 0x03, r.LinkKey, r.Kind == "pin" ? 0x00 : 0x05);
            Paired();
        }

        void SppConnected(Remote r)
        {
            Spp = r;
            Frame(SPP, 0x43, 0x00, r.Address, 0x02, 0x00, Name(r)); // frame size 512
        }

        void SerialPortProfile(byte[] f, byte op, byte[] p)
        {
            switch (op)
            {
                case 0x01: // setup
                case 0x02: // shutdown
                    Frame(SPP, (byte)(op | 0x80), 0x00);
                    break;
                case 0x03: // connect: address, baud rate, 16, 00 x5, 01, server channel, link key present[, link key]
                    Accept(f);
                    Remote r = Find(p.Take(6).ToArray());
                    if (r == null || p[14] != r.Channel)
                    {
                        Frame(SPP, 0x43, r == null ? 0x80 : 0xD3, p.Take(6), 0x00, 0x00, 0x00);
                        break;
                    }
                    Connect(r, LinkKeyOf(p, 15), true, () => SppConnected(r),
                        status => Frame(SPP, 0x43, status, r.Address, 0x00, 0x00, 0x00));
                    break;
                case 0x04: // disconnect
                    Accept(f);
                    if (Spp == null)
                    {
                        Frame(SPP, 0x44, 0x44, new byte[6], 0x00); // no SPP connection
                        break;
                    }
                    Frame(SPP, 0x44, 0x00, Spp.Address, 0x16);
                    Frame(MNG, 0x47, 0x00, Spp.Address, 0x01);
                    Spp = Acl = null;
                    Authenticated = false;
                    break;
                case 0x08: // data: length (2), data; the remote sends it back
                    if (Spp == null)
                    {
                        Accept(f, 0x44);
                        break;
                    }
                    Accept(f);
                    Frame(SPP, 0xF1);
                    Frame(SPP, 0x48, p);
                    break;
                default:
                    Frame(SPP, (byte)(op | 0x80), 0x01);
                    break;
            }
        }
    }
}
