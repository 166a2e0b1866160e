/*
 * Wraps a SerialPort for byte-level exchanges with the device. Init opens the port and probes it
 * with a fixed four-byte command, keeping the port open only if a seven-byte reply with the
 * expected markers comes back. Send, Receive, GetChar and Flush then report failure by returning
 * false rather than throwing, and Exit or Close end the session. ReadTimeout bounds every blocking
 * read.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace VallaVio
{
    public class RenbeliaUart
    {
        private SerialPort Port;

        public int ReadTimeout
        {
            get
            {
                return Port.ReadTimeout;
            }
            set
            {
                Port.ReadTimeout = value;
            }
        }

        public void Close()
        {
            if (Port.IsOpen)
                Port.Close();
        }

        /// <summary>
        /// Opens the port at 8 data bits, no parity and one stop bit, with DTR and RTS asserted.
        /// Reads time out after 1000 ms, or after 5000 ms at 9600 baud. The buffers are cleared
        /// before the probe and again after its reply. Every failure closes the port, and success
        /// leaves it open for RenbeliaHci.Select.
        /// </summary>
        public RenbeliaError Init(string ComPort, int BaudRate)
        {
            Port = new SerialPort(ComPort, BaudRate, Parity.None, 8, StopBits.One);
            Port.ReadTimeout = 1000;

            if (BaudRate == 9600)
                Port.ReadTimeout = 5000;

            Port.DtrEnable = true;
            Port.RtsEnable = true;


            try
            {
                Port.Open();
            }
            catch
            {
                return new RenbeliaError(false, "Serial port cannot be opened");
            }

            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();

            byte[] send = { 0x01, 0x03, 0x0c, 0x00 };
            bool retcode = Send(send);
            if (!retcode)
            {
                Port.Close();
                return new RenbeliaError(false, "Cannot write to serial port.");
            }

            byte[] recv = new byte[7];
            retcode = Receive(recv);
            if (!retcode)
            {
                Port.Close();
                return new RenbeliaError(false, "Renbelia not found.");
            }
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();

            // The reply must start with 4, carry the command complete code in byte 1 and have 4 in
            // byte 3; the other bytes are not checked.
            if (recv[0] != 4 || recv[1] != (byte)GenericHciPacket.Events.Command_Complete || recv[3] != 4)
            {
                Port.Close();
                return new RenbeliaError(false, "Unknown response from Renbelia.");
            }

            return new RenbeliaError();
        }

        /// <summary>
        /// Probes a port without keeping it: the port is closed again whether or not Init
        /// succeeded.
        /// </summary>
        public RenbeliaError Check(string ComPort, int BaudRate)
        {
            RenbeliaError e = Init(ComPort, BaudRate);
            Exit();
            return e;
        }

        public void Exit()
        {
            Port.Close();
        }

        public bool Flush()
        {
            if (!Port.IsOpen)
            {
                Console.WriteLine("Send(): serial port not open");
                return false;
            }

            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
            return true;
        }

        /// <summary>
        /// An empty buffer counts as sent even when the port is closed.
        /// </summary>
        public bool Send(byte[] buf)
        {
            if (buf.Length == 0)
                return true;

            if (!Port.IsOpen)
            {
                Console.WriteLine("Send(): serial port not open");
                return false;
            }

            try
            {
                Port.Write(buf, 0, buf.Length);
            }
            catch
            {
                Console.WriteLine("Send(): Write() failed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than requested, so the loop keeps reading into
        /// the rest of buf until it is full. A timeout or other read error returns false, and any
        /// bytes already read stay in buf.
        /// </summary>
        public bool Receive(byte[] buf)
        {
            if (!Port.IsOpen)
            {
                Console.WriteLine("Receive(): serial port not open");
                return false;
            }

            int len;
            int buflen = buf.Length;
            int offset = 0;
            while (true)
            {
                try
                {
                    len = Port.Read(buf, offset, buflen);
                }
                catch
                {
                    return false;
                }
                offset += len;
                buflen -= len;

                if (buflen == 0)
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one byte into c. On a timeout or error, c is left unchanged and false is returned.
        /// </summary>
        public bool GetChar(ref byte c)
        {
            if (!Port.IsOpen)
            {
                Console.WriteLine("Send(): serial port not open");
                return false;
            }

            try
            {
                c = (byte)Port.ReadByte();
            }
            catch
            {
                Console.WriteLine("uart_get_a_char(): Read() failed");
                return false;
            }

            return true;
        }
    }
}
