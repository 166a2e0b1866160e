/*
 * Drives a Bluetooth controller over a UART. Command methods encode a request, send it and wait
 * for the matching reply. A background loop started by Init reads length-prefixed frames and sorts
 * them by service byte and opcode. Command replies reach the waiting caller through the Done
 * queue, and EEPROM maintenance results go through two dedicated queues. Unsolicited SPP,
 * management and pairing events are raised to subscribers on the reception thread, and requests,
 * replies and unrecognised frames are reported through the optional Logger event. Init must run
 * before any command, because it supplies the UART and starts the reader.
 */
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Threading;
using System.Collections.Concurrent;

namespace VallaVio
{
    /// <summary>
    /// Each instance owns one UART link, one reader and the queues between them. Commands are meant
    /// to run one at a time, since Execute first clears and then waits on the single Done queue
    /// that every command shares.
    /// </summary>
    public class RenbeliaSpp
    {
        /// <summary>
        /// Set only by Init. Every command and the reception loop use it, so nothing can be sent or
        /// received before Init has run.
        /// </summary>
        RenbeliaUart Uart = null;

        /// <summary>
        /// Taken from the Hci object in the constructor. The EEPROM commands read the target device
        /// address and address bit length from it on each call.
        /// </summary>
        RenbeliaDevice Device = null;

        /// <summary>
        /// Worker to retrieve SPP data and events from Renbelia
        /// </summary>
        BackgroundWorker ReceptionWorker = null;

        BlockingCollection<GenericPacket> Todo = new BlockingCollection<GenericPacket>();

        /// <summary>
        /// Responses to outgoing commands are placed in this queue
        /// </summary>
        BlockingCollection<GenericPacket> Done = new BlockingCollection<GenericPacket>();


        /// <summary>
        /// Filled by the reception loop with read results that arrive as vendor maintenance events.
        /// Only TCU_MNG_M2_GENERAL_READ_EEPROM takes from it, after its command has been accepted.
        /// </summary>
        BlockingCollection<TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT> TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT_Queue = new BlockingCollection<TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT>();


        /// <summary>
        /// Counterpart of the read queue for write results. Only TCU_MNG_M2_GENERAL_WRITE_EEPROM
        /// takes from it, and it checks only that an event arrived.
        /// </summary>
        BlockingCollection<TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT> TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT_Queue = new BlockingCollection<TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT>();

        /// <summary>
        /// Keeps only the device settings. The UART is supplied later by Init, so a freshly built
        /// instance cannot send anything yet.
        /// </summary>
        public RenbeliaSpp(RenbeliaHci Hci)
        {
            Device = Hci.Device;
        }


        //
        // private helpers
        //

        /// <summary>
        /// Execute a command, waiting for the response from Renbelia for up to 1250milliseconds
        /// </summary>
        /// <param name="request">instance of command to be sent to Renbelia</param>
        /// <param name="response">instance of response from Renbelia</param>
        private RenbeliaError Execute(GenericPacket request, ref GenericPacket response)
        {
            // a response that came after its request had timed out answers no request
            GenericPacket stale;
            while (Done.TryTake(out stale)) { }
            LogRequest(request);
                                                            // When Send returns false the call ends here without
                                                            // waiting, so Done is never consulted for a request
                                                            // that did not go out.
                                                            bool ret = Uart.Send(request.ToBytes());
                                                            if (!ret)
                                                                return new RenbeliaError(false, "Sending data via uart failed");
            // block here until the response is recieved from worker thread or until timeout
            GenericPacket received;
            // TryTake with a 1250 ms timeout blocks this thread while the reception loop, the only
            // producer, adds the next reply it decodes.
            ret = Done.TryTake(out received, 1250);
                                                            if (!ret)
                                                            {
                                                                // response still holds the expected instance the
                                                                // caller built, or null for a custom command, so the
                                                                // timeout log names the reply that was awaited.
                                                                LogResponseTimeout(response);
                                                                return new RenbeliaError(false, "Timeout waiting for response from Renbelia");
                                                            }
                                                            // A null expected response, as passed by
                                                            // TCU_MNG_CUSTOM_COMMAND, accepts whatever reply
                                                            // arrives first. Otherwise Matches on the expected
                                                            // instance decides, and on a mismatch the caller's
                                                            // instance is left unchanged.
                                                            if ((null != response) && (!response.Matches(received)))
                                                                return new RenbeliaError(false, "Incorrect response opcode (Internal error)");

            // The decoded packet replaces the caller's placeholder only on success. On every
            // failure path the caller still holds the empty instance it passed in.
            response = received;
            LogResponse(response);

            // Returned as the success result. The EEPROM methods test its Code field to decide
            // whether to go on to their second stage.
            return new RenbeliaError();
        }

        /// <summary>
        /// Reads one frame: a three-byte little-endian length that counts the whole frame including
        /// itself, then the remaining bytes, returned joined in complete. It returns false and
        /// leaves complete untouched when either UART read fails or the length is under 3.
        /// </summary>
        private bool ReceiveComplete(ref byte[] complete)
        {
            byte[] header = new byte[3];
                                                            bool ret = Uart.Receive(header);
                                                            if (!ret)
                                                            {
                                                                return false;
                                                            }

            // Example: header bytes 0x0A 0x00 0x00 give len 10, so 7 body bytes follow and
            // complete is 10 bytes long. Bytes 0x00 0x01 0x00 give 256.
            UInt32 len = (UInt32)(header[0] | (header[1] << 8) | (header[2] << 16));
                                                            // A length under 3 cannot even cover the header, and
                                                            // len - 3 would wrap around as an unsigned value.
                                                            // Such a frame is reported and dropped.
                                                            if (len < header.Length)
                                                            {
                                                                Console.WriteLine("ReceiveComplete(): invalid length " + len);
                                                                return false;
                                                            }
            // A length of exactly 3 gives an empty body. The reception loop then discards the
            // frame because it is shorter than 5 bytes.
            byte[] body = new byte[len - 3];

                                                            ret = Uart.Receive(body);
                                                            if (!ret)
                                                            {
                                                                Console.WriteLine("ReceiveComplete(): Receive() @ complete failed");
                                                                return false;
                                                            }

            // The returned array still begins with the three length bytes, which is why the loop
            // finds the service ID at index 3 and the opcode at index 4.
            complete = new byte[len];
            Buffer.BlockCopy(header, 0, complete, 0, header.Length);
            Buffer.BlockCopy(body, 0, complete, header.Length, body.Length);

            Console.WriteLine("ReceiveComplete(): len " + complete.Length);

            return true;
        }
    
        /// <summary>
        /// Reports a frame the loop could not classify, with prefix "!!!". The packet and
        /// generic-packet lists are passed empty because the frame was never decoded into a packet
        /// class; only the UART transport view is filled.
        /// </summary>
        private void LogMessage(string s, UartTransportPacket p)
        {
            System.Collections.Generic.List<string> empty = new System.Collections.Generic.List<string>();
                                                            if (null != Logger) Logger("!!!", s, empty, empty, p.DebugUartTransportPacket());
        }

        /// <summary>
        /// Prefix "--&gt;" marks outgoing packets. The name is the second dot-separated part of
        /// ToString(): when that yields the namespace-qualified type name,
        /// "VallaVio.TCU_MNG_INIT_REQ" gives "TCU_MNG_INIT_REQ".
        /// </summary>
        private void LogRequest(GenericPacket p)
        {
                                                            if (null != Logger) Logger("-->", p.ToString().Split('.')[1], p.Debug(), p.DebugGenericPacket(), p.DebugUartTransportPacket());
        }

        /// <summary>
        /// Prefix "&lt;--" covers both command replies and unsolicited events. Execute calls it on
        /// the caller's thread for replies, and the reception loop calls it on its own thread for
        /// events.
        /// </summary>
        private void LogResponse(GenericPacket p)
        {
                                                            if (null != Logger) Logger("<--", p.ToString().Split('.')[1], p.Debug(), p.DebugGenericPacket(), p.DebugUartTransportPacket());
        }

        /// <summary>
        /// Receives the expected reply instance, which is null for a custom command; the message
        /// then omits the packet name.
        /// </summary>
        private void LogResponseTimeout(GenericPacket p)
        {
            System.Collections.Generic.List<string> empty = new System.Collections.Generic.List<string>();
            string reason = "timeout waiting for response";
                                                            if (p != null) reason += " to " + p.ToString().Split('.')[1];
                                                            if (null != Logger) Logger("<--", reason, empty, empty, empty);
        }

        /// <summary>
        /// Stores the UART, starts the reception loop on a BackgroundWorker and returns only after
        /// the loop has signalled that it has started.
        /// </summary>
        public RenbeliaError Init(RenbeliaUart Uart)
        {
            this.Uart = Uart;
            // An AutoReset handle that the worker sets as its first action. Init waits on it so
            // that commands issued right after Init find the reader already running.
            var workerEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                                                            ReceptionWorker = new BackgroundWorker();
                                                            // The reader's loop body. All decoding, logging and
                                                            // event dispatch below run on the worker thread, not
                                                            // on the thread that called Init.
                                                            ReceptionWorker.DoWork += delegate(object obj, DoWorkEventArgs e)
                                                            {
                                                                // Signalled before the first read, which lets Init
                                                                // return while this loop is running.
                                                                workerEvent.Set();
                                                                // Runs until cancellation is requested on the
                                                                // worker, reading exactly one frame per pass. Every
                                                                // failure or unrecognised frame ends the pass with
                                                                // continue, so reading resumes at the next frame.
                                                                while (!ReceptionWorker.CancellationPending)
                                                                {
                                                                    byte[] input = new byte[] { };
                                                                    // Stays null unless a command-reply case assigns it.
                                                                    // Only passes that leave the if chain through a
                                                                    // break, which is only the reply cases, reach
                                                                    // Done.Add with it.
                                                                    GenericPacket response = null;

                                                                    // A failed read is dropped, and the next pass reads
                                                                    // a fresh length header.
                                                                    bool ret = ReceiveComplete(ref input);
                                                                    if (!ret)
                                                                    {
                                                                        continue;
                                                                    }

                                                                    // Five bytes is the minimum needed to index the
                                                                    // service ID at 3 and the opcode at 4 after the
                                                                    // three length bytes.
                                                                    if (input.Length < 5)
                                                                    {
                                        // not valid
                                                                        continue;
                                                                    }

                                                                    // SPP: events are passed to the upper layer via callbacks
                                    if (input[3] == Constants_ServiceID.SPP)
                                    {
                                        // Inside a switch, break leaves only the switch and falls
                                        // through to Done.Add below, while continue starts the
                                        // next frame. Event cases use continue so that an event is
                                        // never taken as a command reply.
                                        switch (input[4])
                                                                        {
                                                                            // Handlers run synchronously on this reception
                                                                            // thread, so no further frame is read until a
                                                                            // handler returns. A handler that issues a command
                                                                            // and waits for its reply blocks the very loop that
                                                                            // would deliver it, and that command then times out
                                                                            // after 1250 ms.
                                                                            case Constant_SppOpCodes.TCU_SPP_CONNECT_EVENT:
                                                    TCU_SPP_CONNECT_EVENT Tsce = new TCU_SPP_CONNECT_EVENT(input);
                                                    LogResponse(Tsce);
                                                    if (null != hTCU_SPP_CONNECT_EVENT) hTCU_SPP_CONNECT_EVENT(Tsce);
                                                    continue;
                                                                            case Constant_SppOpCodes.TCU_SPP_DISCONNECT_EVENT:
                                                    TCU_SPP_DISCONNECT_EVENT Tsde = new TCU_SPP_DISCONNECT_EVENT(input);
                                                    LogResponse(Tsde);
                                                    if (null != hTCU_SPP_DISCONNECT_EVENT) hTCU_SPP_DISCONNECT_EVENT(Tsde);
                                                    continue;
                                                                            case Constant_SppOpCodes.TCU_SPP_DATA_RECEIVE_EVENT:
                                                    TCU_SPP_DATA_RECEIVE_EVENT Tsdre = new TCU_SPP_DATA_RECEIVE_EVENT(input);
                                                    LogResponse(Tsdre);
                                                    if (null != hTCU_SPP_DATA_RECEIVE_EVENT) hTCU_SPP_DATA_RECEIVE_EVENT(Tsdre);
                                                    continue;
                                                                            case Constant_SppOpCodes.TCU_SPP_DATA_SEND_EVENT:
                                                    TCU_SPP_DATA_SEND_EVENT Tsdse = new TCU_SPP_DATA_SEND_EVENT(input);
                                                    LogResponse(Tsdse);
                                                    if (null != hTCU_SPP_DATA_SEND_EVENT) hTCU_SPP_DATA_SEND_EVENT(Tsdse);
                                                    continue;
                                            // response to command above
                                                                            case Constant_SppOpCodes.TCU_SPP_SETUP_RESP:
                                                    // SPP replies go to the thread waiting in Execute,
                                                    // which checks them against the reply it expects.
                                                    response = new TCU_SPP_SETUP_RESP(input);
                                                    break;
                                                                            case Constant_SppOpCodes.TCU_SPP_SHUTDOWN_RESP:
                                                    response = new TCU_SPP_SHUTDOWN_RESP(input);
                                                    break;
                                                                            default:
                                                    // Unknown SPP opcodes are logged with the raw frame
                                                    // and dropped. Nothing is queued, so a command
                                                    // waiting for such a reply ends in Execute's
                                                    // timeout.
                                                    UartTransportPacket utp0 = new UartTransportPacket();
                                                    utp0.Initialise(input);
                                                    LogMessage("Unknown SPP event " + string.Format("0x{0:x2}", input[4]) + "received", utp0);
                                                    continue;
                                                                        }
                                                                    }
                                                                    else
                                                                    // VEN
                                    if (input[3] == Constants_ServiceID.Vendor)
                                    {
                                        switch (input[4])
                                                                        {
                                                                            // Vendor maintenance events carry an information ID
                                                                            // at index 8, so frames shorter than 9 bytes are
                                                                            // dropped before it is read.
                                                                            case Constant_VendorOpCodes.TCU_VEN_GET_MODULE_MAINTENANCE_EVENT:
                                                    if (input.Length < 9)
                                                        continue;
                                                    switch (input[8]) 
                                                                                {
                                                                                    case Hci_Information_Id.BtlGeneralReadEeprom:
                                                    TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT readEvent = new TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT(input);
                                                    LogResponse(readEvent);
                                                    // Queued rather than passed to a handler, because
                                                    // TCU_MNG_M2_GENERAL_READ_EEPROM waits on this queue
                                                    // after its command has been accepted.
                                                    TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT_Queue.Add(readEvent);
                                                    continue;
                                                                                    default:
                                                    UartTransportPacket utp1 = new UartTransportPacket();
                                                    utp1.Initialise(input);
                                                    LogMessage("Unknown TCU_VEN_GET_MODULE_MAINTENANCE_EVENT event " + string.Format("0x{0:x2} ", input[8]) + " received", utp1);
                                                    continue;
                                                                                }
                                                                            // Same layout as the get case, with index 8 again
                                                                            // selecting the result type; write results go to the
                                                                            // write queue.
                                                                            case Constant_VendorOpCodes.TCU_VEN_SET_MODULE_MAINTENANCE_EVENT:
                                                    if (input.Length < 9)
                                                        continue;
                                                    switch (input[8])
                                                                                {
                                                                                    case Hci_Information_Id.BtlGeneralWriteEeprom:
                                                    TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT writeEvent = new TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT(input);
                                                    LogResponse(writeEvent);
                                                    TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT_Queue.Add(writeEvent);
                                                    continue;
                                                                                    default:
                                                    UartTransportPacket utp2 = new UartTransportPacket();
                                                    utp2.Initialise(input);
                                                    LogMessage("Unknown TCU_VEN_SET_MODULE_MAINTENANCE_EVENT event " + string.Format("0x{0:x2} ", input[8]) + " received", utp2);
                                                    continue;
                                                                                }
                                                                            default:
                                                    UartTransportPacket utp3 = new UartTransportPacket();
                                                    utp3.Initialise(input);
                                                    LogMessage("Unknown VEN event " + string.Format("0x{0:x2} ", input[4]) + " received", utp3);
                                                    continue;
                                                                        }
                                                                    }
                                                                    else
                                                                    // MNG event
                                    if (input[3] == Constants_ServiceID.BluetoothManagementInterface)
                                                                    {
                                        // events
                                        switch (input[4])
                                                                        {
                                            // forward event to upper layer
                                                                            case Constant_BmiOpCodes.TCU_MNG_PIN_REQUEST_EVENT:
                                                    // Management-service pairing and connection events
                                                    // go only to subscribers. None of them can satisfy a
                                                    // command waiting in Execute.
                                                    TCU_MNG_PIN_REQUEST_EVENT Pe = new TCU_MNG_PIN_REQUEST_EVENT(input);
                                                    LogResponse(Pe);
                                                    if (null != hTCU_MNG_PIN_REQUEST_EVENT) hTCU_MNG_PIN_REQUEST_EVENT(Pe);
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_CONNECTION_REQUEST_EVENT:
                                                    TCU_MNG_CONNECTION_REQUEST_EVENT Ce = new TCU_MNG_CONNECTION_REQUEST_EVENT(input);
                                                    LogResponse(Ce);
                                                    if (null != hTCU_MNG_CONNECTION_REQUEST_EVENT) hTCU_MNG_CONNECTION_REQUEST_EVENT(Ce);
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_CONNECTION_STATUS_EVENT:
                                                    TCU_MNG_CONNECTION_STATUS_EVENT ctrs = new TCU_MNG_CONNECTION_STATUS_EVENT(input);
                                                    LogResponse(ctrs);
                                                    if (null != hTCU_MNG_CONNECTION_STATUS_EVENT) hTCU_MNG_CONNECTION_STATUS_EVENT(ctrs);
                                                    continue;
                                                                            // This result is only logged, since no handler
                                                                            // exists for it. Callers see the completion of a
                                                                            // cancel only through the logger.
                                                                            case Constant_BmiOpCodes.TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT:
                                                    TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT cdrdre = new TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(input);
                                                    LogResponse(cdrdre);
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT:
                                                    TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT drdre = new TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(input);
                                                    LogResponse(drdre);
                                                    if (null != hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT) hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(drdre);
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT:
                                                    TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT drdce = new TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT(input);
                                                    LogResponse(drdce);
                                                    if (null != hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT) hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT(drdce);
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT:
                                                    TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT drse = new TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT(input);
                                                    LogResponse(drse);
                                                    if (null != hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT) hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT(drse);    
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT:
                                                    TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT rdnane = new TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT(input);
                                                    LogResponse(rdnane); 
                                                    if (null != hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT) hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT(rdnane);    
                                                    continue;
                                                                            case Constant_BmiOpCodes.TCU_MNG_SSP_INFO_EVENT:
                                                    // Secure simple pairing info events name their
                                                    // sub-event at index 7, so at least 8 bytes are
                                                    // required before that byte is read.
                                                    if (input.Length < 8)
                                                        continue;
                                                    switch (input[7])
                                                                                {
                                                                                    case Constant_HciEventOpCodes.HCI_IO_Capability_Request_Event:
                                                    HCI_IO_Capability_Request_Event hciiocre = new HCI_IO_Capability_Request_Event(input);
                                                    LogResponse(hciiocre);
                                                    if (null != hHCI_IO_Capability_Request_Event) hHCI_IO_Capability_Request_Event(hciiocre);    
                                                    continue;
                                                                                    case Constant_HciEventOpCodes.HCI_IO_Capability_Response_Event:
                                                    HCI_IO_Capability_Response_Event iocre = new HCI_IO_Capability_Response_Event(input);
                                                    LogResponse(iocre);
                                                    if (null != hHCI_IO_Capability_Response_Event) hHCI_IO_Capability_Response_Event(iocre);    
                                                    continue;
                                                                                    case Constant_HciEventOpCodes.HCI_IO_User_Confirmation_Request_Event:
                                                    HCI_IO_User_Confirmation_Request_Event iucre = new HCI_IO_User_Confirmation_Request_Event(input);
                                                    LogResponse(iucre);
                                                    if (null != hHCI_IO_User_Confirmation_Request_Event) hHCI_IO_User_Confirmation_Request_Event(iucre);    
                                                    continue;
                                                                                    case Constant_HciEventOpCodes.HCI_IO_User_Passkey_Request_Event:
                                                    HCI_IO_User_Passkey_Request_Event iupre = new HCI_IO_User_Passkey_Request_Event(input);
                                                    LogResponse(iupre);
                                                    if (null != hHCI_IO_User_Passkey_Request_Event) hHCI_IO_User_Passkey_Request_Event(iupre);    
                                                    continue;
                                                                                    case Constant_HciEventOpCodes.HCI_Simple_Pairing_Complete_Event:
                                                    HCI_Simple_Pairing_Complete_Event sipce = new HCI_Simple_Pairing_Complete_Event(input);
                                                    LogResponse(sipce);
                                                    if (null != hHCI_Simple_Pairing_Complete_Event) hHCI_Simple_Pairing_Complete_Event(sipce);    
                                                    continue;
                                                                                    default:
                                                    UartTransportPacket utp5 = new UartTransportPacket();
                                                    utp5.Initialise(input);
                                                    LogMessage("Unknown TCU_MNG_SSP_INFO_EVENT " + string.Format("0x{0:x2}", input[7]) + " received", utp5);
                                                    continue;
                                                                                }
                                            // response to command above
                                                                            case Constant_BmiOpCodes.TCU_MNG_INIT_RESP:
                                                    // Management replies, including the generic
                                                    // TCU_ACCEPT, all leave the switch with break and
                                                    // are added to Done.
                                                    response = new TCU_MNG_INIT_RESP(input);
                                                    break;
                                                                            case Constant_BmiOpCodes.TCU_MNG_SET_SCAN_RESP:
                                                    response = new TCU_MNG_SET_SCAN_RESP(input);
                                                    break;
                                                                            case Constant_BmiOpCodes.TCU_MNG_PIN_WRITE_RESP:
                                                    response = new TCU_MNG_PIN_WRITE_RESP(input);
                                                    break;
                                                                            case Constant_BmiOpCodes.TCU_MNG_CONNECTION_ACCEPT_RESP:
                                                    response = new TCU_MNG_CONNECTION_ACCEPT_RESP(input);
                                                    break;
                                                                            case Constant_BmiOpCodes.TCU_MNG_READ_RSSI_RESP:
                                                    response = new TCU_MNG_READ_RSSI_RESP(input);
                                                    break;
                                                                            case Constant_BmiOpCodes.TCU_ACCEPT:
                                                    response = new TCU_ACCEPT(input);
                                                    break;
                                                                            // TCU_MNG_SSP_SET_RESP is shared by several
                                                                            // commands. Bytes 12 and 13 together select which
                                                                            // reply class to build, so frames shorter than 14
                                                                            // bytes are dropped.
                                                                            case Constant_BmiOpCodes.TCU_MNG_SSP_SET_RESP:
                                                    if (input.Length < 14)
                                                        continue;
                                                    // The pairs are tested in order, and each maps to
                                                    // exactly one reply class. For example, 0x2B
                                                    // followed by 0x04 builds the reply that
                                                    // TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply
                                                    // expects.
                                                    if (input[12] == 0x2B && input[13] == 0x04)
                                                        response = new TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Reply(input);
                                                    else if (input[12] == 0x34 && input[13] == 0x04)
                                                        response = new TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Negative_Reply(input);
                                                    else if (input[12] == 0x2E && input[13] == 0x04)
                                                        response = new TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Reply(input);
                                                    else if (input[12] == 0x2F && input[13] == 0x04)
                                                        response = new TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Negative_Reply(input);
                                                    else if (input[12] == 0x2C && input[13] == 0x04)
                                                        response = new TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Reply(input);
                                                    else if (input[12] == 0x2D && input[13] == 0x04)
                                                        response = new TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Negative_Reply(input);
                                                    else if (input[12] == 0x24 && input[13] == 0x0C)
                                                        response = new TCU_MNG_STANDARD_HCI_SET_RESP_Write_Class_of_Device(input);
                                                    else
                                                                                {
                                                    // An unmatched pair is logged with both bytes and
                                                    // dropped, so the command waiting for it times out.
                                                    UartTransportPacket utp6 = new UartTransportPacket();
                                                    utp6.Initialise(input);
                                                    LogMessage("Unknown TCU_MNG_SSP_SET_RESP " + string.Format("0x{0:x2}", input[12]) + " " + string.Format("0x{0:x2}", input[13]) + " received", utp6);
                                                    continue;
                                                                                }
                                                    // Reached only after one of the recognised pairs has
                                                    // assigned response. It leaves the switch so the
                                                    // reply is added to Done.
                                                    break;
                                                                            default:
                                                    UartTransportPacket utp4 = new UartTransportPacket();
                                                    utp4.Initialise(input);
                                                    LogMessage("Unknown MNG event " + string.Format("0x{0:x2} ", input[4]) + " received", utp4);
                                                    continue;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                    // Frames whose service byte is none of SPP, vendor
                                                    // or management are logged and skipped.
                                                    UartTransportPacket utp7 = new UartTransportPacket();
                                                    utp7.Initialise(input);
                                                    LogMessage("Unknown service ID " + string.Format("0x{0:x2} ", input[3]) + " received", utp7);
                                                    continue;
                                                                    }
                                                                    // Only reply cases get here, so response is never
                                                                    // null at this point, and Execute, blocked in
                                                                    // TryTake, consumes it. A reply that arrives after
                                                                    // its command timed out stays queued until the next
                                                                    // Execute drains it.
                                                                    Done.Add(response);
                                                                }
                                                            };
                                                            // Runs the loop body on a thread-pool thread. Init
                                                            // continues at once and then waits for the start
                                                            // signal.
                                                            ReceptionWorker.RunWorkerAsync();

            // wait until worker is running
            int i = WaitHandle.WaitAny(new WaitHandle[] { workerEvent });
                                                            if (0 != i)
                                                            {
                                                                Uart.Exit();
                                                                return new RenbeliaError(false, "Starting helper thread failed");
                                                            }

            // Success here means only that the reader has started; no command has been exchanged
            // with the module yet.
            return new RenbeliaError(true, "Renbelia intitialisation ok");
        }
        //
        // TCU API
        //

        public RenbeliaError TCU_MNG_CUSTOM_COMMAND(byte[] command)
        {
            // The raw bytes are parsed into a packet. Any exception from parsing is returned as a
            // failed result carrying its message, instead of propagating.
            GenericPacket request;
                                                            try
                                                            {
                                                                request = new GenericPacket(command);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                return new RenbeliaError(false, ex.Message);
                                                            }

            // A null expected reply makes Execute accept the first reply that arrives, whatever
            // its type.
            GenericPacket response = null;

            return Execute(request, ref response);
        }

        /// <summary>
        /// Like the command methods below, this builds its request and an empty instance of the
        /// reply it expects, then lets Execute send, wait and compare. Execute's result is returned
        /// unchanged.
        /// </summary>
        public RenbeliaError TCU_MNG_INIT_REQ(string name)
        {
            TCU_MNG_INIT_REQ request = new TCU_MNG_INIT_REQ(name);
            GenericPacket response = new TCU_MNG_INIT_RESP();

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_SET_SCAN_REQ(bool inquiry_scan, bool page_scan)
        {
            TCU_MNG_SET_SCAN_REQ request = new TCU_MNG_SET_SCAN_REQ(inquiry_scan, page_scan);
            GenericPacket response = new TCU_MNG_SET_SCAN_RESP();

            return Execute(request, ref response);
        }

        /// <summary>
        /// These four discovery-related events are raised on the reception thread whenever the
        /// module sends the matching frames.
        /// </summary>
        public delegate void fTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT ev);
        public event fTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT;

        public delegate void fTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT(TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT ev);
        public event fTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT;

        public delegate void fTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT(TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT ev);
        public event fTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT;

        public delegate void fTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT(TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT ev);
        public event fTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT;

        /// <summary>
        /// Execute waits only for the TCU_ACCEPT reply built from this request, so success does not
        /// include any discovery results. Those arrive, if at all, as separate events raised by the
        /// reception loop.
        /// </summary>
        public RenbeliaError TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ(byte max_number_of_reports)
        {
            TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ request = new TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ(max_number_of_reports);
            GenericPacket response = new TCU_ACCEPT(request);

            return Execute(request, ref response);
        }

        /// <summary>
        /// Cancel a previous discovery request
        /// </summary>
        public RenbeliaError TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ()
        {
            // Like the discovery request, this waits only for acceptance. The cancel result event
            // is logged by the reception loop but raised to no handler.
            TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ request = new TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ();
            GenericPacket response = new TCU_ACCEPT(request);

            return Execute(request, ref response);
        }

        /// <summary>
        /// Both overloads fix Inquiry_Mode at 0x00. This one also passes a link key, while the
        /// other leaves the key out of the request constructor.
        /// </summary>
        public RenbeliaError TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(BdAddress Bd_Addr, LinkKey Link_Key) 
        {
            byte Inquiry_Mode = 0x00;
            TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ request = new TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Inquiry_Mode, Bd_Addr, Link_Key);
            GenericPacket response = new TCU_ACCEPT(request); 

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(BdAddress Bd_Addr)
        {
            byte Inquiry_Mode = 0x00;
            TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ request = new TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Inquiry_Mode, Bd_Addr);
            GenericPacket response = new TCU_ACCEPT(request); 

            return Execute(request, ref response);
        }

        /// <summary>
        /// Expects the reply class that the reception loop builds for the 0x2B, 0x04 pair of
        /// TCU_MNG_SSP_SET_RESP.
        /// </summary>
        public RenbeliaError TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(BdAddress Bd_Addr, byte IO_Capability, byte Authentication_Requirement)
        {
            TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply request = new TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply(Bd_Addr, IO_Capability, Authentication_Requirement);
            GenericPacket response = new TCU_MNG_SSP_SET_RESP_HCI_IO_Capability_Request_Reply();

            return Execute(request, ref response);
        }

        /// <summary>
        /// Raised from the SSP info switch in the reception loop, with one delegate for each
        /// sub-event selected by index 7.
        /// </summary>
        public delegate void fHCI_IO_Capability_Request_Event(HCI_IO_Capability_Request_Event ev);
        public event fHCI_IO_Capability_Request_Event hHCI_IO_Capability_Request_Event;
        public delegate void fHCI_IO_Capability_Response_Event(HCI_IO_Capability_Response_Event ev);
        public event fHCI_IO_Capability_Response_Event hHCI_IO_Capability_Response_Event;
        public delegate void fHCI_IO_User_Confirmation_Request_Event(HCI_IO_User_Confirmation_Request_Event ev);
        public event fHCI_IO_User_Confirmation_Request_Event hHCI_IO_User_Confirmation_Request_Event;
        public delegate void fHCI_IO_User_Passkey_Request_Event(HCI_IO_User_Passkey_Request_Event ev);
        public event fHCI_IO_User_Passkey_Request_Event hHCI_IO_User_Passkey_Request_Event;
        public delegate void fHCI_Simple_Pairing_Complete_Event(HCI_Simple_Pairing_Complete_Event ev);
        public event fHCI_Simple_Pairing_Complete_Event hHCI_Simple_Pairing_Complete_Event;

        /// <summary>
        /// Expects the reply class built for the 0x2C, 0x04 pair.
        /// </summary>
        public RenbeliaError TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(BdAddress Bd_Addr)
        {
            TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply request = new TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(Bd_Addr);
            GenericPacket response = new TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Reply();

            return Execute(request, ref response);
        }

        /// <summary>
        /// Expects the reply class built for the 0x2D, 0x04 pair.
        /// </summary>
        public RenbeliaError TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply(BdAddress Bd_Addr)
        {
            TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply request = new TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply(Bd_Addr);
            GenericPacket response = new TCU_MNG_SSP_SET_RESP_HCI_User_Confirmation_Request_Negative_Reply();

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply(BdAddress Bd_Addr, string PassKey)
        {
            uint pk;
                                                            // uint.TryParse rejects null, empty or non-numeric
                                                            // text, negative values and values above 4294967295
                                                            // before anything is sent. For example, "123456"
                                                            // becomes 123456.
                                                            if (!uint.TryParse(PassKey, out pk))
                                                                return new RenbeliaError(false, "Passkey must be a number");
            TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply request = new TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply(Bd_Addr, pk);
            GenericPacket response = new TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Reply();

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply(BdAddress Bd_Addr)
        {
            TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply request = new TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply(Bd_Addr);
            GenericPacket response = new TCU_MNG_SSP_SET_RESP_HCI_User_Passkey_Request_Negative_Reply();

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_PIN_WRITE_REQ(BdAddress Bd_Addr, String PIN_Code)
        {
            TCU_MNG_PIN_WRITE_REQ request = new TCU_MNG_PIN_WRITE_REQ(Bd_Addr, PIN_Code);
            GenericPacket response = new TCU_MNG_PIN_WRITE_RESP();

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_CONNECTION_ACCEPT_REQ(byte Response_Type, BdAddress Bd_Addr, LinkKey Link_Key)
        { 
            TCU_MNG_CONNECTION_ACCEPT_REQ request = new TCU_MNG_CONNECTION_ACCEPT_REQ(Response_Type, Bd_Addr, Link_Key);
            GenericPacket response = new TCU_MNG_CONNECTION_ACCEPT_RESP();

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_REMOTE_CONNECT_CANCEL_REQ()
        {
            TCU_MNG_REMOTE_CONNECT_CANCEL_REQ request = new TCU_MNG_REMOTE_CONNECT_CANCEL_REQ();
            GenericPacket response = new TCU_ACCEPT(request);

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_MNG_READ_RSSI_REQ(BdAddress Bd_Addr, out int value)
        {
            TCU_MNG_READ_RSSI_REQ request = new TCU_MNG_READ_RSSI_REQ(Bd_Addr);
            GenericPacket response = new TCU_MNG_READ_RSSI_RESP();

            RenbeliaError err = Execute(request, ref response);

            // value is read from the reply instance even when Execute fails. In that case response
            // is still the empty TCU_MNG_READ_RSSI_RESP built here, so callers should check the
            // returned result before using value.
            TCU_MNG_READ_RSSI_RESP rssiResponse = (TCU_MNG_READ_RSSI_RESP)response;
            value = rssiResponse.Rssi;

            return err;
        }

        /// <summary>
        /// Expects the reply class built for the 0x24, 0x0C pair.
        /// </summary>
        public RenbeliaError TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device(int ClassOfDevice)
        {
            TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device request = new TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device(ClassOfDevice);
            GenericPacket response = new TCU_MNG_STANDARD_HCI_SET_RESP_Write_Class_of_Device();

            return Execute(request, ref response);
        }

        /// <summary>
        /// TCU_MNG_M2_GENERAL_READ_EEPROM execute command and wait for response
        /// </summary>
        /// <param name="Address">address of eeprom to read</param>
        /// <param name="Data">data read from eeprom</param>
        public RenbeliaError TCU_MNG_M2_GENERAL_READ_EEPROM(ushort Address, ref byte[] Data)
        {
            // The device address and address bit length come from the device settings at call
            // time, not from parameters.
            byte DeviceAddress = Device.DeviceAddress;
            byte BitLength = Device.AddressBitLength;

            // Data goes into the request and also receives the result. Its length is what the
            // final check compares against: a 16-byte array requires an event carrying exactly 16
            // bytes.
            TCU_MNG_M2_GENERAL_READ_EEPROM_REQ request = new TCU_MNG_M2_GENERAL_READ_EEPROM_REQ(DeviceAddress, BitLength, Address, Data);
            // Works in two stages. Execute waits up to 1250 ms for the module to accept the
            // command, then the result is awaited separately as a maintenance event.
            GenericPacket response = new TCU_ACCEPT(request);

            // an event that came after its request had timed out belongs to no read
            TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT stale;
            while (TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT_Queue.TryTake(out stale)) { }
            RenbeliaError err = Execute(request, ref response);
            if (!err.Code)
                return err;

            // block here until the response is recieved from worker thread or until timeout
            TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT ev;
            // The 1000 ms wait starts only after acceptance, so a read can take up to about 2250
            // ms in all.
            var ret = TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT_Queue.TryTake(out ev, 1000);

                                                            if(!ret)
                                                            {
                                                                return new RenbeliaError(false, "Waiting for TCU_MNG_M2_GENERAL_READ_EEPROM_EVENT failed\n");
                                                            }
                                                            // On a size mismatch Data is left as it was; nothing
                                                            // is copied partially.
                                                            if (Data.Length != ev.Data.Length)
                                                            {
                                                                return new RenbeliaError(false, "Array sizes do not match\n");
                                                            }
            // Copies into the caller's existing array; the ref parameter is never pointed at a new
            // array.
            Array.Copy(ev.Data, Data, Data.Length);

            return new RenbeliaError();
        }

        /// <summary>
        /// TCU_MNG_M2_GENERAL_WRITE_EEPROM execute command and prepare to wait for response
        /// </summary>
        /// <param name="Address">address of eeprom to write</param>
        /// <param name="Data">data to write at location</param>
        public RenbeliaError TCU_MNG_M2_GENERAL_WRITE_EEPROM(ushort Address, byte[] Data)
        {
            byte DeviceAddress = Device.DeviceAddress;
            byte BitLength = Device.AddressBitLength;

            TCU_MNG_M2_GENERAL_WRITE_EEPROM_REQ request = new TCU_MNG_M2_GENERAL_WRITE_EEPROM_REQ(DeviceAddress, BitLength, Address, Data);
            GenericPacket response = new TCU_ACCEPT(request);

            // an event that came after its request had timed out belongs to no write
            TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT stale;
            while (TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT_Queue.TryTake(out stale)) { }
            RenbeliaError err = Execute(request, ref response);
            if (!err.Code)
                return err;

            TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT ev;
            // Only the arrival of the event within 1000 ms is checked. Its contents are not
            // inspected here.
            var ret = TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT_Queue.TryTake(out ev, 1000);

                                                            if (!ret)
                                                            {
                                                                return new RenbeliaError(false, "Waiting for TCU_MNG_M2_GENERAL_WRITE_EEPROM_EVENT failed\n");
                                                            }

            return new RenbeliaError();
        }

        public RenbeliaError TCU_SPP_SETUP_REQ()
        {
            TCU_SPP_SETUP_REQ request = new TCU_SPP_SETUP_REQ();
            GenericPacket response = new TCU_SPP_SETUP_RESP();

            return Execute(request, ref response);
        }

        /// <summary>
        /// Success means the request was accepted with TCU_ACCEPT. SPP connect and disconnect
        /// events, if sent, are raised separately by the reception loop.
        /// </summary>
        public RenbeliaError TCU_SPP_CONNECT_REQ(BdAddress Bd_Addr, byte Server_Channel, LinkKey Link_Key, int Baudrate)
        {
            TCU_SPP_CONNECT_REQ request = new TCU_SPP_CONNECT_REQ(Bd_Addr, Server_Channel, Link_Key, Baudrate);
            GenericPacket response = new TCU_ACCEPT(request);

            return Execute(request, ref response);
        }

        public RenbeliaError TCU_SPP_DISCONNECT_REQ()
        {
            TCU_SPP_DISCONNECT_REQ request = new TCU_SPP_DISCONNECT_REQ();
            GenericPacket response = new TCU_ACCEPT(request);

            return Execute(request, ref response);
        }

        /// <summary>
        /// b, offset and len go to the request unchanged. Execute waits only for TCU_ACCEPT, and
        /// the SPP data send and receive events are raised separately by the reception loop.
        /// </summary>
        public RenbeliaError TCU_SPP_DATA_TRANSFER_REQ(byte[] b, int offset, int len)
        {
            TCU_SPP_DATA_TRANSFER_REQ request = new TCU_SPP_DATA_TRANSFER_REQ(b, offset, len);
            GenericPacket response = new TCU_ACCEPT(request);

            return Execute(request, ref response);
        }

        /// <summary>
        /// Each of these is raised synchronously on the reception thread, and only when a
        /// subscriber is attached. Frames that arrive with no subscriber are still logged.
        /// </summary>
        public event fTCU_MNG_CONNECTION_STATUS_EVENT hTCU_MNG_CONNECTION_STATUS_EVENT;
        public event fTCU_MNG_CONNECTION_REQUEST_EVENT hTCU_MNG_CONNECTION_REQUEST_EVENT;
        public event fTCU_MNG_PIN_REQUEST_EVENT hTCU_MNG_PIN_REQUEST_EVENT;
        public event fTCU_SPP_CONNECT_EVENT hTCU_SPP_CONNECT_EVENT;
        public event fTCU_SPP_DISCONNECT_EVENT hTCU_SPP_DISCONNECT_EVENT;
        public event fTCU_SPP_DATA_RECEIVE_EVENT hTCU_SPP_DATA_RECEIVE_EVENT;
        public event fTCU_SPP_DATA_SEND_EVENT hTCU_SPP_DATA_SEND_EVENT;

        public delegate void fTCU_MNG_CONNECTION_STATUS_EVENT(TCU_MNG_CONNECTION_STATUS_EVENT ev);
        public delegate void fTCU_MNG_CONNECTION_REQUEST_EVENT(TCU_MNG_CONNECTION_REQUEST_EVENT ev);
        public delegate void fTCU_MNG_PIN_REQUEST_EVENT(TCU_MNG_PIN_REQUEST_EVENT ev);
        public delegate void fTCU_SPP_CONNECT_EVENT(TCU_SPP_CONNECT_EVENT ev);
        public delegate void fTCU_SPP_DISCONNECT_EVENT(TCU_SPP_DISCONNECT_EVENT ev);
        public delegate void fTCU_SPP_DATA_RECEIVE_EVENT(TCU_SPP_DATA_RECEIVE_EVENT ev);
        public delegate void fTCU_SPP_DATA_SEND_EVENT(TCU_SPP_DATA_SEND_EVENT ev);

        /// <summary>
        /// Receives a direction prefix ("--&gt;", "&lt;--" or "!!!"), a packet name or message, and
        /// three lists of text lines from the packet's own, generic and UART transport debug views.
        /// The first two lists, or all three, are empty when no decoded packet exists.
        /// </summary>
        public delegate void fLogger(string prefix, string name,
                System.Collections.Generic.List<string> p,
                System.Collections.Generic.List<string> g,
                System.Collections.Generic.List<string> u);

        /// <summary>
        /// Optional, since every log helper checks it for null first; leaving it unsubscribed turns
        /// off all tracing. It is invoked both from the reception thread and from the threads of
        /// command callers.
        /// </summary>
        public event fLogger Logger;
    }
}
