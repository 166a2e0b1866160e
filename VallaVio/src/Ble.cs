/*
 * Connects a native BLE stack library to a UART-attached device. The library sends through the
 * Send callback and pulls responses through Receive, while two background workers started by Init
 * read frames from the UART and pass unsolicited ones to Renbelia50xProcess. Routing depends on
 * the shared thisLock: while a library call holds it, incoming frames go to ReceiveQueue for
 * Receive to claim, otherwise to EvtQueue for the event worker. Every locked library call ends
 * with Cleanup, which moves unclaimed frames from ReceiveQueue to EvtQueue. Init has to be called
 * first; Advertise alone returns true without acting when it has not been.
 */
using System;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Timers;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using System.Collections.Concurrent;
using Microsoft.Win32;


namespace VallaVio {
	/// <summary>
	/// Derives from DependencyObject so its Dispatcher can deliver error reports on the thread that
	/// created the instance.
	/// </summary>
	public class RenbeliaBle : DependencyObject {

		/// <summary>
		/// Registers the five callbacks with the native library and returns 0 on success, which
		/// Init checks before it starts any worker.
		/// </summary>
		[DllImport("Renbelia50x.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern int Renbelia50xBleInit(
				SendFunction Send,
				ReceiveFunction Receive,
				LogFunction Log,
				ConnectHandlerFunction Connect,
				DisconnectHandlerFunction Disconnect
				);
		[DllImport("Renbelia50x.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern int Renbelia50xBleDemo(string ManufacturerName, string DeviceName);
		[DllImport("Renbelia50x.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern int Renbelia50xBleAdvertiseStart(string AdvertiseName);
		[DllImport("Renbelia50x.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern int Renbelia50xBleAdvertiseStop();
		[DllImport("Renbelia50x.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern int Renbelia50xBleUpdate(int value);
		/// <summary>
		/// Hands one complete received frame to the native library; it is called only from the
		/// event worker while thisLock is held.
		/// </summary>
		[DllImport("Renbelia50x.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern int Renbelia50xProcess([Out] byte[] b);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate int SendFunction(Int32 id, IntPtr b, ref Int32 len, Int32 timeout);
		/// <summary>
		/// exp_event carries the expected values of frame bytes 3 and 4 in its top two bytes; see
		/// Receive.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate int ReceiveFunction(Int32 id, IntPtr b, ref Int32 len, Int32 timeout, UInt32 exp_event);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate int LogFunction(Int32 id, Int32 type, IntPtr b, ref Int32 len);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void ConnectHandlerFunction(le_conn_evt_st e);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void DisconnectHandlerFunction(le_disconnect_st e);

		/// <summary>
		/// Receives a direction prefix, a message name and three optional string lists, any of
		/// which the callers here may pass as null.
		/// </summary>
		public delegate void fLogger(string prefix, string name, List<string> p, List<string> g, List<string> u);
		public event fLogger Logger;
		public delegate void fError(string msg);
		public event fError ErrorHandler;
		public event ConnectHandlerFunction ConnectHandler = null;
		public event DisconnectHandlerFunction DisconnectHandler = null;

		/// <summary>
		/// Held for every native call except the callback registration in Init; the reader thread
		/// only tries it, to choose the queue for a frame.
		/// </summary>
		private object thisLock = new object();
        /// <summary>
        /// Keeping the callback delegates in fields keeps them reachable, so the garbage collector
        /// does not reclaim them while the native library holds pointers to them.
        /// </summary>
        SendFunction SendDelegate = null;
		ReceiveFunction ReceiveDelegate = null;
		LogFunction LogDelegate = null;
		/// <summary>
		/// Frames that arrived while a native call was running; Receive, the event worker and
		/// Cleanup take from it.
		/// </summary>
		BlockingCollection<byte[]> ReceiveQueue = new BlockingCollection<byte[]>();
        /// <summary>
        /// Frames waiting for Renbelia50xProcess; a null entry tells the event worker to take the
        /// next frame from ReceiveQueue instead.
        /// </summary>
        BlockingCollection<byte[]> EvtQueue = new BlockingCollection<byte[]>();

		RenbeliaUart Uart = null;

		/// <summary>
		/// Returns a failed RenbeliaError if registering the callbacks throws or returns nonzero,
		/// in which case no worker has started, or if the demo setup call returns nonzero.
		/// </summary>
		public RenbeliaError Init(RenbeliaUart Uart, string ManufacturerName, string DeviceName)
		{
			int ret;

			this.Uart = Uart;
			SendDelegate = Send;
			ReceiveDelegate  = Receive;
            LogDelegate = Log;

			try {
				ret = Renbelia50xBleInit(SendDelegate, ReceiveDelegate, LogDelegate, ConnectHandler, DisconnectHandler);
			} catch (System.Exception e) {
				return new RenbeliaError(false, "Error: " + e.Message);
			}

			if (ret != 0)
            {
				return new RenbeliaError(false, "Initialisation of BLE DLL failed");
            }

			// wait until thread waiting on Uart receive has started
			System.Threading.EventWaitHandle StartEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
			BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (object obj, DoWorkEventArgs e) =>
			{
				StartEvent.Set();
				byte[] b;
				bool retb;

				while (true)
                {
					Uart.ReadTimeout = -1;
					b = null;
					retb = ReceiveBuffer(ref b);
					// A failed read reports through ErrorHandler on the dispatcher thread and ends
					// this reader for good, so no later frame is read.
					if (!retb) {
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, 
								(Action)(() => { this.ErrorHandler("Cannot access Renbelia (any more). Was it removed?"); }));
						return;
					}
                    // Frames with 0xD5 at index 3 never reach the native library; HandleSmp
                    // answers them right here on the reader thread.
                    if (b[3] == 0xD5)
                    {
                        HandleSmp(b);
                        continue;
                    }                    
                    // A busy lock means a native call may be blocked in Receive waiting for this
                    // very frame, so the frame is offered there first.
                    if (!Monitor.TryEnter(thisLock))
                    {
                        ReceiveQueue.Add(b);
                        // the lock holder may have cleaned up already: then the event worker takes the frame
                        EvtQueue.Add(null);
                    } else
                    {
                        // Holding the lock while adding keeps a native call from starting between
                        // the check and the add.
                        EvtQueue.Add(b);
                        Monitor.Exit(thisLock);
                    }
				}
			};
			worker.RunWorkerAsync();
			StartEvent.WaitOne();

			// wait until thread waiting on mutex has started
			worker = new BackgroundWorker();
			worker.DoWork += (object obj, DoWorkEventArgs e) =>
			{
				StartEvent.Set();
				byte[] b;
				bool retb;

				while (true)
				{
					// Waits without limit for the next entry; processing and Cleanup run under the
					// lock, so library processing never overlaps another native call.
					retb = EvtQueue.TryTake(out b, -1);
					if (retb)
					{
						lock (thisLock)
						{
							// A null entry means the frame went to ReceiveQueue; if Receive has
							// already consumed it, TryTake finds nothing and only Cleanup runs.
							if (b != null || ReceiveQueue.TryTake(out b))
								Renbelia50xProcess(b);
							Cleanup();
						}
					}
				}
			};
			worker.RunWorkerAsync();
			StartEvent.WaitOne();

            // The demo setup runs under the lock so its responses are routed to Receive, and
            // Cleanup then requeues any frame it did not claim.
            lock (thisLock)
            {
                ret = Renbelia50xBleDemo(ManufacturerName, DeviceName);

                Cleanup();
            }
			if (ret != 0)
					return new RenbeliaError(false, "Initialisation failed");
			return new RenbeliaError();
		}

        /// <summary>
        /// Called only with thisLock held, right after a native call. Drains ReceiveQueue without
        /// waiting and appends each leftover frame to EvtQueue, where the event worker processes it
        /// once the lock is released.
        /// </summary>
        private void Cleanup()
        {
            while (true)
            {
                byte[] b = null;
                bool ret = ReceiveQueue.TryTake(out b);
                if (!ret)
                {
                    break;
                }
                else
                {
                    EvtQueue.Add(b);
                }
            }
        }
        /// <summary>
        /// Returns true only if the start or stop call returns 0, or at once when no Uart has been
        /// stored by Init.
        /// </summary>
        public bool Advertise(bool enable, string AdvertisingName)
        {
            int ret = 0;
            if (Uart == null) {
                return true;
            }
            
            lock (thisLock)
            {
                if (enable)
                {
                    ret = Renbelia50xBleAdvertiseStart(AdvertisingName);
                }
                else
                {
                    ret = Renbelia50xBleAdvertiseStop();
                }
               
                Cleanup();
            }
            if (ret != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Unlike Advertise, this calls the library even before Init and reports success when it
        /// returns 0.
        /// </summary>
        public bool Update(int Value)
        {
            int ret = 0;
            lock (thisLock)
            {
                ret = Renbelia50xBleUpdate(Value);
                Cleanup();
            }
            if (ret != 0)
                return false;
            return true;
        }

		private void DebugByteArray(string s, byte[] b, int len)
		{
		}

        /// <summary>
        /// Sends the bytes straight to the UART, bypassing the native library and thisLock; they
        /// are logged first as hex, e.g. {0x01, 0x0c} as "0x01 0x0c ".
        /// </summary>
        public RenbeliaError TCU_MNG_CUSTOM_COMMAND(byte[] bytes)
        {
            DebugByteArray("-->", bytes, bytes.Length);

            string str = "";

            for (int i = 0; i < bytes.Length; i++)
                str += String.Format("0x{0:x2} ", bytes[i]);

            List<string> p = new List<string> { str };
            Logger("-->", "Custom command", null, null, p);

            if (!Uart.Send(bytes))
            {
                return new RenbeliaError(false, "Sending bytes failed.");
            }
            return new RenbeliaError();
        }

        /// <summary>
        /// Copies len bytes out of the native buffer and writes them to the UART; returns 0 on
        /// success and -1 if the UART send fails.
        /// </summary>
        int Send(Int32 id, IntPtr b, ref Int32 len, Int32 timeout)
        {
            byte[] bytes = new byte[len];
            Marshal.Copy(b, bytes, 0, len);

			DebugByteArray("-->", bytes, bytes.Length);

            if (!Uart.Send(bytes))
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Waits for a frame whose bytes 3 and 4 match the top two bytes of exp_event; for example,
        /// exp_event 0x12340000 accepts 0x12 at index 3 and 0x34 at index 4. Frames that do not
        /// match are moved to EvtQueue, and the wait restarts with the full timeout.
        /// </summary>
        int Receive(Int32 id, IntPtr b, ref Int32 len, Int32 timeout, uint exp_event)
        {
            byte[] bytes;
            while (true)
            {
                bool ret;
                // A timeout of -1 makes TryTake wait without limit; an expired wait returns -1 to
                // the library.
                if (timeout == -1)
                    ret = ReceiveQueue.TryTake(out bytes, -1);
                else
                    ret = ReceiveQueue.TryTake(out bytes, timeout);
                if (!ret)
                {
                    return -1;
                }
                else
                {
                    if ((bytes[3] == (byte)((exp_event >> 24) & 0xFF)) && (bytes[4] == (byte)((exp_event >> 16) & 0xFF)))
                    {
                        break;
                    }
                    else
                    {
                        EvtQueue.Add(bytes);
                    }
                }
            }
            // A matched frame longer than the caller's len is dropped and -1 returned; otherwise
            // it is copied whole and len is left as passed.
            if (bytes.Length > len)
            {
                Trace.WriteLine("ReceiveAny(): len is too small");
                return -1;
            }
            Marshal.Copy(bytes, 0, b, bytes.Length);
            return 0;
        }

        /// <summary>
        /// Reads one frame: a 3-byte little-endian length that counts the header itself, then the
        /// rest. Header 0x10 0x00 0x00 gives 16, so 13 body bytes are read and a 16-byte frame is
        /// returned; a failed read returns false with b unchanged.
        /// </summary>
        private bool ReceiveBuffer(ref byte[] b)
        {
            byte[] hdr = new byte[3];
            bool ret = Uart.Receive(hdr);
            if (!ret) return false;
            int LengthIndicator = (hdr[2] << 16) | (hdr[1] << 8) | (hdr[0]);
            byte[] body = new byte[LengthIndicator - 3];
            ret = Uart.Receive(body);
            if (!ret)
                return false;
            b = new byte[LengthIndicator];
            Array.Copy(hdr, b, hdr.Length);
            Array.Copy(body, 0, b, 3, body.Length);

            DebugByteArray("<--", b, b.Length);
            return true;
        }

        /// <summary>
        /// Only frames with 193 at index 4 get a reply: a fixed request is sent and a 10-byte
        /// answer is read and not used; a UART failure just returns.
        /// </summary>
        private void HandleSmp(byte[] bytes)
        {
            if (bytes[4] == 193) {
                bool ret;
                byte [] smp_req = {0x10, 0x00, 0x00, 0xd5, 0x01, 0x09,0x00, 0x01, 0x00, 0x00, 0x03, 0x00, 0x00, 0x10, 0x01, 0x01};
                ret = Uart.Send(smp_req);
                if(!ret) return;
                byte[] smp_resp = new byte[10];
                ret = Uart.Receive(smp_resp);
                if (!ret) return;
            }
        }

		private enum RenbeliaEvent
		{
			LogRequest = 4,
			LogResponse = 5,
			LogEvent = 6,
		}

		/// <summary>
		/// Decodes the text as ASCII and splits it on '/'. Part 0, if not empty, becomes a one-item
		/// list, part 1 is the name, and part 2, if not empty, is split on '|'. The text must hold
		/// at least two '/' separators; "abc/Reset/x|y" gives name Reset, lists [x, y] and [abc].
		/// </summary>
		private int LogGeneric(string Prefix, IntPtr b, Int32 len)
		{
			string str;
			byte[] bytes = new byte[len];
			Marshal.Copy(b, bytes, 0, len);

			str = ASCIIEncoding.ASCII.GetString(bytes);

			string[] lines = str.Split('/');
			List<string> p = null;
			if (!String.IsNullOrEmpty(lines[0]))
			{
				p = new List<string>();
				p.Add(lines[0]);
			}
			List<string> g = null;
			if (!String.IsNullOrEmpty(lines[2]))
			{
				g = new List<string>();
				foreach (var s in lines[2].Split('|'))
					g.Add(s);
			}
			// The '|'-split list goes in Logger's third argument and part 0 in its fifth.
			Logger(Prefix, lines[1], g, null, p);

			return 0;
		}

		/// <summary>
		/// Type 4 logs as "--&gt;", 5 as "&lt;--" and 6 as "&lt;!-"; any other type returns -1
		/// without logging.
		/// </summary>
		int Log(Int32 id, Int32 type, IntPtr b, ref Int32 len)
		{
			RenbeliaEvent evt = (RenbeliaEvent)type;

			if (evt == RenbeliaEvent.LogRequest)
			{
				return LogGeneric("-->", b, len);
			}
			else if (evt == RenbeliaEvent.LogResponse)
			{
				return LogGeneric("<--", b, len);
			}
			else if (evt == RenbeliaEvent.LogEvent)
			{
				return LogGeneric("<!-", b, len);
			}
			else
				return -1;
		}
	}
}
