/*
 * Connects a Bluetooth serial-port module, driven through RenbeliaHci, RenbeliaSpp and
 * RenbeliaUart, to a WPF user interface. Settings and status are exposed as dependency properties,
 * and known remote devices as a bindable list. A Stateless machine over string state names tracks
 * progress: public calls such as Select, Init, Scan, Connect and the pairing replies send module
 * requests, RenbeliaSpp callbacks report the outcomes, and both drive triggers through
 * UpdateState. Slow work runs on BackgroundWorker threads, and bound values they produce are
 * written back through the dispatcher. The expected order is Check or Select to reach Init, then
 * Init to reach Idle; Close saves settings and devices to per-address XML files that Select
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using Stateless;
using VallaVio;


namespace EasySPP
{
  /// <summary>
  /// As a DependencyObject, its properties belong to the thread that created it, so worker code
  /// copies values such as Baudrate and DeviceName into locals before starting and writes results
  /// back through Dispatch.
  /// </summary>
  public class RenbeliaUI : DependencyObject
  {
    /// <summary>
    /// Mirrors the state machine's current state name; written only by HandleStateChange, never
    /// directly by callers.
    /// </summary>
    public string State                   { get { return (string)     GetValue(StateProperty); }                      set { SetValue(StateProperty, value); } }
    public string Title                   { get { return (string)     GetValue(TitleProperty); }                      set { SetValue(TitleProperty, value); } }
    /// <summary>
    /// Holds the number to compare during SSP numeric comparison, or an empty string when the peer
    /// asks for a passkey to be typed.
    /// </summary>
    public string NumericValue            { get { return (string)     GetValue(NumericValueProperty); }               set { SetValue(NumericValueProperty, value); } }
    /// <summary>
    /// True while a chunked transfer is in progress; both Send overloads refuse to start while it
    /// is set.
    /// </summary>
    public bool IsSending                 { get { return (bool)       GetValue(IsSendingProperty); }                  set { SetValue(IsSendingProperty, value); } }
    public String Version                 { get { return (String)     GetValue(VersionProperty); }                    set { SetValue(VersionProperty, value); } }
    /// <summary>
    /// Local controller address returned by RenbeliaHci.Select; it also names the files that Select
    /// loads and Close writes.
    /// </summary>
    public BdAddress Address              { get { return (BdAddress)  GetValue(AddressProperty); }                    set { SetValue(AddressProperty, value); } }
    /// <summary>
    /// Counts seconds while a scan runs, incremented by ProgressTimer and reset to 0 by Scan.
    /// </summary>
    public int Progress                   { get { return (int)        GetValue(ProgressProperty); }                   set { SetValue(ProgressProperty, value); } }
    public String DeviceName              { get { return (String)     GetValue(DeviceNameProperty); }                 set { SetValue(DeviceNameProperty, value); } }
    public String ClassOfDevice           { get { return (String)     GetValue(ClassOfDeviceProperty); }              set { SetValue(ClassOfDeviceProperty, value); } }
    /// <summary>
    /// Changing this or IsDiscoverable sends a new scan-mode request, but only while the machine is
    /// Idle.
    /// </summary>
    public Boolean AllowIncoming          { get { return (Boolean)    GetValue(AllowIncomingProperty); }              set { SetValue(AllowIncomingProperty, value); } }
    public Boolean IsDiscoverable         { get { return (Boolean)    GetValue(IsDiscoverableProperty); }             set { SetValue(IsDiscoverableProperty, value); } }
    public Boolean GpioControl            { get { return (Boolean)    GetValue(GpioControlProperty); }                set { SetValue(GpioControlProperty, value); } }
    public Boolean Gpio0State             { get { return (Boolean)    GetValue(Gpio0StateProperty); }                 set { SetValue(Gpio0StateProperty, value); } }
    public Boolean Gpio1State             { get { return (Boolean)    GetValue(Gpio1StateProperty); }                 set { SetValue(Gpio1StateProperty, value); } }
    public Int32 Baudrate                 { get { return (Int32)      GetValue(BaudrateProperty); }                   set { SetValue(BaudrateProperty, value); } }

    /// <summary>
    /// Known remote devices, at most one entry per BdAddr when added by the discovery and link-key
    /// handlers; Close saves the list and Select appends the saved entries.
    /// </summary>
    public BindingList<Entry> Devices { get { return _Devices; } }
    private BindingList<Entry> _Devices = new BindingList<Entry>();

    /// <summary>
    /// The default "None" matches the state the machine is constructed in, so the bound State is
    /// correct before the first transition.
    /// </summary>
    public static readonly DependencyProperty StateProperty       = DependencyProperty.Register("State",              typeof(string),    typeof(RenbeliaUI), new UIPropertyMetadata("None"));
    /// <summary>
    /// Init appends the device name and address to this value once initialisation succeeds.
    /// </summary>
    public static readonly DependencyProperty TitleProperty       = DependencyProperty.Register("Title",              typeof(string),    typeof(RenbeliaUI), new UIPropertyMetadata("EasySPP"));
    public static readonly DependencyProperty NumericValueProperty= DependencyProperty.Register("NumericValue",       typeof(string),    typeof(RenbeliaUI), new UIPropertyMetadata("(unset)"));
    public static readonly DependencyProperty IsSendingProperty   = DependencyProperty.Register("IsSending",          typeof(bool),      typeof(RenbeliaUI), new UIPropertyMetadata(false));
    public static readonly DependencyProperty VersionProperty     = DependencyProperty.Register("Version",            typeof(string),    typeof(RenbeliaUI), new UIPropertyMetadata("(unknown)"));
    public static readonly DependencyProperty AddressProperty     = DependencyProperty.Register("Address",            typeof(BdAddress), typeof(RenbeliaUI), new UIPropertyMetadata(null));
    public static readonly DependencyProperty ProgressProperty    = DependencyProperty.Register("Progress",           typeof(int),       typeof(RenbeliaUI), new UIPropertyMetadata(0));
    public static readonly DependencyProperty DeviceNameProperty  = DependencyProperty.Register("DeviceName",         typeof(string),    typeof(RenbeliaUI), new UIPropertyMetadata("Toshiba Renbelia"));
    public static readonly DependencyProperty ClassOfDeviceProperty=DependencyProperty.Register("ClassOfDevice",      typeof(string),    typeof(RenbeliaUI), new UIPropertyMetadata("c0:11:18"));
    /// <summary>
    /// These two scan-mode properties register change callbacks; the GPIO properties below register
    /// callbacks as well.
    /// </summary>
    public static readonly DependencyProperty AllowIncomingProperty=DependencyProperty.Register("AllowIncoming",      typeof(Boolean),   typeof(RenbeliaUI), new UIPropertyMetadata(false, AllowIncomingChangedCallback));
    public static readonly DependencyProperty IsDiscoverableProperty=DependencyProperty.Register("IsDiscoverable",    typeof(Boolean),   typeof(RenbeliaUI), new UIPropertyMetadata(false, IsDiscoverableChangedCallback));
    public static readonly DependencyProperty GpioControlProperty = DependencyProperty.Register("GpioControl",        typeof(Boolean),   typeof(RenbeliaUI), new UIPropertyMetadata(false, GpioControlChangedCallback));
    public static readonly DependencyProperty Gpio0StateProperty  = DependencyProperty.Register("Gpio0State",         typeof(Boolean),   typeof(RenbeliaUI), new UIPropertyMetadata(false, Gpio0StateChangedCallback));
    public static readonly DependencyProperty Gpio1StateProperty  = DependencyProperty.Register("Gpio1State",         typeof(Boolean),   typeof(RenbeliaUI), new UIPropertyMetadata(false, Gpio1StateChangedCallback));
    /// <summary>
    /// Read on the UI thread by Check, Select and Connect, then passed to the UART or SPP layer.
    /// </summary>
    public static readonly DependencyProperty BaudrateProperty    = DependencyProperty.Register("Baudrate",           typeof(Int32),     typeof(RenbeliaUI), new UIPropertyMetadata(115200));

    /// <summary>
    /// Sends both scan flags, the new AllowIncoming value and the current IsDiscoverable, because
    /// TCU_MNG_SET_SCAN_REQ sets them together.
    /// </summary>
    public static void AllowIncomingChangedCallback(DependencyObject doj, DependencyPropertyChangedEventArgs dp)
    {
      Boolean v = false;
      // A null or non-Boolean new value falls through as false.
      if (dp.NewValue as Boolean? == true) v = true;
      var cui = (RenbeliaUI)doj;
      // Outside Idle the module is not ready for management requests; Init sends the stored flags
      // itself right after reaching Idle, so changes made earlier are not lost.
      if (!cui.RenbeliaStateMachine.IsInState("Idle")) return;
      var r = cui.RenbeliaSpp.TCU_MNG_SET_SCAN_REQ( cui.IsDiscoverable, v );
      if (!r.Code)
        cui.updateStatusBar(r.Msg);
    }
    /// <summary>
    /// Mirror of AllowIncomingChangedCallback, with the new value in the discoverable position.
    /// </summary>
    public static void IsDiscoverableChangedCallback(DependencyObject doj, DependencyPropertyChangedEventArgs dp)
    {
      Boolean v = false;
      if (dp.NewValue as Boolean? == true) v = true;
      var cui = (RenbeliaUI)doj;
      if (!cui.RenbeliaStateMachine.IsInState("Idle")) return;
      var r = cui.RenbeliaSpp.TCU_MNG_SET_SCAN_REQ( v, cui.AllowIncoming );
      if (!r.Code)
        cui.updateStatusBar(r.Msg);
    }

    /// <summary>
    /// Raised by Check once for each port whose UART check succeeds, carrying that port name.
    /// </summary>
    public delegate void fAutoDetectEvent(string Port);
    public event fAutoDetectEvent AutoDetectEvent;

    public List<CheckedItem> IoCapabilityList { get { return _IoCapabilityList; } }
    /// <summary>
    /// Returns the Parameter of the first checked item, or 1 when nothing is checked.
    /// </summary>
    public byte IoCapability { get { foreach (var b in IoCapabilityList) if (b.Checked) return b.Parameter; return 1; } }
    /// <summary>
    /// DisplayYesNo is checked by default, so IoCapability starts as 1.
    /// </summary>
    private List<CheckedItem> _IoCapabilityList = new List<CheckedItem> ()
      { new CheckedItem { Parameter = 0, Header = "DisplayOnly"          , Checked = false }
      , new CheckedItem { Parameter = 1, Header = "DisplayYesNo"         , Checked = true  }
      , new CheckedItem { Parameter = 2, Header = "KeyboardOnly"         , Checked = false }
      , new CheckedItem { Parameter = 3, Header = "NoInputNoOutput"      , Checked = false }
      };
    public List<CheckedItem> AuthenticationRequirementList { get { return _AuthenticationRequirement; } }
    /// <summary>
    /// Same selection rule as IoCapability: first checked item wins, and 1 is the fallback even
    /// though the default checked item is 3.
    /// </summary>
    public byte AuthenticationRequirement { get { foreach (var b in AuthenticationRequirementList) if (b.Checked) return b.Parameter; return 1; } }
    private List<CheckedItem> _AuthenticationRequirement = new List<CheckedItem> ()
      { new CheckedItem { Parameter = 0, Header = "MITM Protection Not Required - No Bonding"          , Checked = false }
      , new CheckedItem { Parameter = 1, Header = "MITM Protection Required - No Bonding"             , Checked = false }
      , new CheckedItem { Parameter = 2, Header = "MITM Protection Not Required - Dedicated Bonding"  , Checked = false }
      , new CheckedItem { Parameter = 3, Header = "MITM Protection Required - Dedicated Bonding"      , Checked = true  }
      , new CheckedItem { Parameter = 4, Header = "MITM Protection Not Required - General Bonding"    , Checked = false }
      , new CheckedItem { Parameter = 5, Header = "MITM Protection Required - General Bonding"        , Checked = false }
      };
    /// <summary>
    /// Receives short human-readable progress and error messages; UpdateState sends every
    /// transition message here too.
    /// </summary>
    public event updateStatusBarEventHandler updateStatusBar;
    public delegate void updateStatusBarEventHandler(string message);
    /// <summary>
    /// Receives each block of bytes that arrives over the SPP connection, raised on the dispatcher.
    /// </summary>
    public event ReceiveCharactersEventHandler ReceiveCharacters;
    public delegate void ReceiveCharactersEventHandler(byte[] c);

    /// <summary>
    /// Triggers for the state machine; each one is fired only through UpdateState.
    /// </summary>
    private enum RenbeliaEvent
    { Checking
    , InitHci
    , InitDone
    , CmdSuccess
    , CmdFail
    , MngDisconnect
    , DiscoverRemoteDeviceStart
    , DiscoverRemoteDeviceComplete
    , DiscoverRemoteServiceStart
    , DiscoverRemoteServiceFail
    , PinRequest
    , PinRequestSuccess
    , PinRequestFail
    , PairingSsp
    , PairingSspEnter
    , PairingSspDone
    , PairingSspSuccess
    , PairingSspFail
    , SspComplete
    , SppConnectStart
    , SppConnectSuccess
    , SppConnectFail
    , SppDisconnectStart
    , SppDisconnectSuccess
    , SppDataReceive
    , SppDataSent
    , ConnectionRequest
    }

    /// <summary>
    /// Ticks once a second while a device scan is running, driving Progress; enabled by Scan and
    /// disabled by the complete handler or ScanAbort.
    /// </summary>
    private readonly DispatcherTimer ProgressTimer = new DispatcherTimer();

    /// <summary>
    /// RenbeliaHci and RenbeliaSpp are created once in the constructor, while RenbeliaUart is
    /// replaced on every Check or Select.
    /// </summary>
    private RenbeliaHci  RenbeliaHci = null;
    private RenbeliaSpp  RenbeliaSpp = null;
    private RenbeliaUart RenbeliaUart= null;

    /// <summary>
    /// States are plain strings, so every Configure, IsInState and Permit target must spell them
    /// exactly as configured below.
    /// </summary>
    private StateMachine<string, RenbeliaEvent> RenbeliaStateMachine= new StateMachine<string, RenbeliaEvent>("None");

    /// <summary>
    /// A BlockingCollection so the Connect worker can wait on it while the SPP event thread adds
    /// results.
    /// </summary>
    private BlockingCollection<VallaVio.TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT> ServiceDiscoveryQueue = new BlockingCollection<VallaVio.TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT>();
    /// <summary>
    /// Peer currently being paired; set by the PIN and SSP request handlers, used by the reply
    /// methods, and reset when leaving either PairingProcess state.
    /// </summary>
    private BdAddress PairingAddress= new BdAddress();
    /// <summary>
    /// Peer of the live SPP link, set on a successful connect event and reset on leaving Connected;
    /// GetRSSI queries it.
    /// </summary>
    private BdAddress ConnectedAddress = new BdAddress();
    /// <summary>
    /// False for pairing started by our own connect (entering Connecting), true for pairing started
    /// by a remote peer (entering Incoming); the PairingProcessSSP guards read it.
    /// </summary>
    private Boolean PassiveSsp = false;
    /// <summary>
    /// Device description handed to the RenbeliaHci constructor.
    /// </summary>
    private RenbeliaDevice Pan1026 = new RenbeliaDevice()
      { Name = "Pan1026"
      , DeviceAddress = 160
      , EepromSize = 1
      , NumberOfWritableInWriteCycle = 0
      , MaximumBytesPerWriteCycle = 0
      , AddressBitLength = 1
      };

    /// <summary>
    /// Wires every RenbeliaSpp and RenbeliaHci callback to the handlers below and configures the
    /// state machine; no port is opened until Check or Select.
    /// </summary>
    public RenbeliaUI()
    {
      // Progress is a dependency property, and DispatcherTimer ticks on the dispatcher, so it can
      // be incremented here without Dispatch.
      ProgressTimer.Tick += (sender, e) => { Progress++; };
      ProgressTimer.Interval = TimeSpan.FromMilliseconds(1000);
      // RenbeliaSpp is built on top of the RenbeliaHci instance, so the HCI object must exist
      // first.
      RenbeliaHci = new RenbeliaHci(Pan1026);
      RenbeliaHci.Logger += new RenbeliaHci.fLogger(Logger);
      RenbeliaSpp = new RenbeliaSpp(RenbeliaHci);
      RenbeliaSpp.hTCU_MNG_CONNECTION_STATUS_EVENT += new RenbeliaSpp.fTCU_MNG_CONNECTION_STATUS_EVENT(hTCU_MNG_CONNECTION_STATUS_EVENT);
      RenbeliaSpp.hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT += new RenbeliaSpp.fTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT);
      RenbeliaSpp.hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT += new RenbeliaSpp.fTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT(hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT);
      RenbeliaSpp.hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT += new RenbeliaSpp.fTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT(hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT);
      RenbeliaSpp.hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT += new RenbeliaSpp.fTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT(hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT);
      RenbeliaSpp.hTCU_MNG_PIN_REQUEST_EVENT += new RenbeliaSpp.fTCU_MNG_PIN_REQUEST_EVENT(hTCU_MNG_PIN_REQUEST_EVENT);
      RenbeliaSpp.hTCU_MNG_CONNECTION_REQUEST_EVENT += new RenbeliaSpp.fTCU_MNG_CONNECTION_REQUEST_EVENT(hTCU_MNG_CONNECTION_REQUEST_EVENT);
      RenbeliaSpp.hHCI_IO_Capability_Request_Event += new RenbeliaSpp.fHCI_IO_Capability_Request_Event(hHCI_IO_Capability_Request_Event);
      RenbeliaSpp.hHCI_IO_Capability_Response_Event += new RenbeliaSpp.fHCI_IO_Capability_Response_Event(hHCI_IO_Capability_Response_Event);
      RenbeliaSpp.hHCI_IO_User_Confirmation_Request_Event += new RenbeliaSpp.fHCI_IO_User_Confirmation_Request_Event(hHCI_IO_User_Confirmation_Request_Event);
      RenbeliaSpp.hHCI_IO_User_Passkey_Request_Event += new RenbeliaSpp.fHCI_IO_User_Passkey_Request_Event(hHCI_IO_User_Passkey_Request_Event);
      RenbeliaSpp.hHCI_Simple_Pairing_Complete_Event += new RenbeliaSpp.fHCI_Simple_Pairing_Complete_Event(hHCI_Simple_Pairing_Complete_Event);
      RenbeliaSpp.hTCU_SPP_CONNECT_EVENT += new RenbeliaSpp.fTCU_SPP_CONNECT_EVENT(hTCU_SPP_CONNECT_EVENT);
      RenbeliaSpp.hTCU_SPP_DISCONNECT_EVENT += new RenbeliaSpp.fTCU_SPP_DISCONNECT_EVENT(hTCU_SPP_DISCONNECT_EVENT);
      RenbeliaSpp.hTCU_SPP_DATA_RECEIVE_EVENT += new RenbeliaSpp.fTCU_SPP_DATA_RECEIVE_EVENT(hTCU_SPP_DATA_RECEIVE_EVENT);
      RenbeliaSpp.hTCU_SPP_DATA_SEND_EVENT += new RenbeliaSpp.fTCU_SPP_DATA_SEND_EVENT(hTCU_SPP_DATA_SEND_EVENT);
      RenbeliaSpp.Logger += new RenbeliaSpp.fLogger(Logger);
      Devices.Clear();

      // state machine description
      RenbeliaStateMachine.Configure("None"                   ).OnEntry(()     => HandleStateChange())
        .PermitReentry(RenbeliaEvent.CmdFail)
        .Permit       (RenbeliaEvent.Checking,                      "Checking");
      // Start-up runs None, Checking, Init, Initializing, Idle. CmdFail from Checking or
      // Initializing drops back to None, while None, Init and Idle re-enter themselves on CmdFail,
      // which re-runs HandleStateChange but keeps the state.
      RenbeliaStateMachine.Configure("Checking"               ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "None")
        .Permit       (RenbeliaEvent.CmdSuccess,                    "Init");
      RenbeliaStateMachine.Configure("Init"                   ).OnEntry(()     => HandleStateChange())
        .PermitReentry(RenbeliaEvent.CmdFail)
        .Permit       (RenbeliaEvent.InitHci,                       "Initializing");
      RenbeliaStateMachine.Configure("Initializing"           ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "None")
        .Permit       (RenbeliaEvent.InitDone,                      "Idle");
      // Idle ignores stray management disconnects and service-discovery failures instead of
      // throwing; a peer's ConnectionRequest moves it to Incoming.
      RenbeliaStateMachine.Configure("Idle"                   ).OnEntry(()     => HandleStateChange())
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .Ignore       (RenbeliaEvent.DiscoverRemoteServiceFail)
        .PermitReentry(RenbeliaEvent.CmdFail)
        .Permit       (RenbeliaEvent.ConnectionRequest,             "Incoming")
        .Permit       (RenbeliaEvent.DiscoverRemoteDeviceStart,     "Scanning")
        .Permit       (RenbeliaEvent.DiscoverRemoteServiceStart,    "Discovering");
      // Both a completed or aborted scan and a failed discovery request return to Idle.
      RenbeliaStateMachine.Configure("Scanning"               ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.DiscoverRemoteDeviceComplete,  "Idle");
      // Service discovery on an unpaired peer can raise a PIN request, hence the path to
      // PairingPIN; a started SPP connect moves on to Connecting.
      RenbeliaStateMachine.Configure("Discovering"           ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .Permit       (RenbeliaEvent.DiscoverRemoteServiceFail,     "Idle")
        .Permit       (RenbeliaEvent.PinRequest,                    "PairingPIN")
        .Permit       (RenbeliaEvent.SppConnectStart,               "Connecting");
      // Connecting only supports SSP pairing; a PIN request arriving here has no transition and is
      // reported by UpdateState as an inconsistent state.
      RenbeliaStateMachine.Configure("Connecting"             ).OnEntry(()     => HandleStateChange())
        .OnEntry      (                () => { PassiveSsp = false; })
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.PairingSsp,                    "PairingSSP")
        .Permit       (RenbeliaEvent.SppConnectFail,                "Idle")
        .Permit       (RenbeliaEvent.SppConnectSuccess,             "Connected");
      // Leaving Connected by any route clears ConnectedAddress, so GetRSSI cannot reach a stale
      // peer.
      RenbeliaStateMachine.Configure("Connected"              ).OnEntry(()     => HandleStateChange())
        .OnExit       (                () => { ConnectedAddress = new BdAddress(); } )
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.SppDisconnectStart,            "Disconnecting")
        .Permit       (RenbeliaEvent.SppDisconnectSuccess,          "Idle");
      // A disconnect event can move Connected straight to Idle, or end this Disconnecting state
      // started by Disconnect().
      RenbeliaStateMachine.Configure("Disconnecting"          ).OnEntry(()     => HandleStateChange())
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.SppDisconnectSuccess,          "Idle");

      // PairingSSP (numeric comparison) and PairingSspEnter (passkey entry) allow the same
      // transitions; they differ only in the name exposed through State.
      RenbeliaStateMachine.Configure("PairingSSP"             ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.PairingSspFail,                "Idle")
        .Permit       (RenbeliaEvent.PairingSspDone,                "PairingProcessSSP");
      RenbeliaStateMachine.Configure("PairingSspEnter"        ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.PairingSspFail,                "Idle")
        .Permit       (RenbeliaEvent.PairingSspDone,                "PairingProcessSSP");
      // Pair_PIN drives this state: an empty or rejected PIN fails to Idle, an accepted PIN moves
      // on to PairingProcessPIN.
      RenbeliaStateMachine.Configure("PairingPIN"             ).OnEntry(()     => HandleStateChange())
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.PinRequestFail,                "Idle")
        .Permit       (RenbeliaEvent.PinRequestSuccess,             "PairingProcessPIN");
      // After the PIN is given, the pending discovery or connect can continue or fail; either way
      // PairingAddress is cleared on exit.
      RenbeliaStateMachine.Configure("PairingProcessPIN"      ).OnEntry(()     => HandleStateChange())
        .OnExit       (                () => { PairingAddress = new BdAddress(); } )
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.DiscoverRemoteServiceFail,     "Idle")
        .Permit       (RenbeliaEvent.PinRequestFail,                "Idle")
        .Permit       (RenbeliaEvent.SppConnectFail,                "Idle")
        .Permit       (RenbeliaEvent.SppConnectStart,               "Connecting")
        .Permit       (RenbeliaEvent.SppConnectSuccess,             "Connected");
      // Guards split the two flows by PassiveSsp. Outgoing (false): PairingSspSuccess is ignored
      // and SppConnectSuccess leads to Connected. Incoming (true): the SPP connect events are
      // ignored and PairingSspSuccess returns to Incoming to wait for the peer's connect.
      RenbeliaStateMachine.Configure("PairingProcessSSP"      ).OnEntry(()     => HandleStateChange())
        .OnExit       (                () => { PairingAddress = new BdAddress(); } )
        .Ignore       (RenbeliaEvent.MngDisconnect)
        .IgnoreIf     (RenbeliaEvent.PairingSspSuccess,             ()=>{return PassiveSsp==false;} )
        .IgnoreIf     (RenbeliaEvent.PairingSspFail,                ()=>{return PassiveSsp==false;} )
        .IgnoreIf     (RenbeliaEvent.SppConnectSuccess,             ()=>{return PassiveSsp==true; } )
        .IgnoreIf     (RenbeliaEvent.SppConnectFail,                ()=>{return PassiveSsp==true; } )
        .PermitIf     (RenbeliaEvent.PairingSspSuccess,             "Incoming",                   ()=>{return PassiveSsp==true; } )
        .PermitIf     (RenbeliaEvent.PairingSspFail,                "Idle",                       ()=>{return PassiveSsp==true; } )
        .PermitIf     (RenbeliaEvent.SppConnectSuccess,             "Connected",                  ()=>{return PassiveSsp==false;} )
        .PermitIf     (RenbeliaEvent.SppConnectFail,                "Idle",                       ()=>{return PassiveSsp==false;} )
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle");

      // A remote peer may go straight to an SPP connection, pair by PIN or by either SSP mode, or
      // drop the management link back to Idle.
      RenbeliaStateMachine.Configure("Incoming"               ).OnEntry(()     => HandleStateChange())
        .OnEntry      (                () => { PassiveSsp = true; } )
        .Permit       (RenbeliaEvent.CmdFail,                       "Idle")
        .Permit       (RenbeliaEvent.PinRequest,                    "PairingPIN")
        .Permit       (RenbeliaEvent.PairingSspEnter,               "PairingSspEnter")
        .Permit       (RenbeliaEvent.PairingSsp,                    "PairingSSP")
        .Permit       (RenbeliaEvent.PairingSspFail,                "Idle")
        .Permit       (RenbeliaEvent.SppConnectSuccess,             "Connected")
        .Permit       (RenbeliaEvent.MngDisconnect,                 "Idle");
    }

    public static void GpioControlChangedCallback(DependencyObject doj, DependencyPropertyChangedEventArgs dp)
    {
    }
    public static void Gpio0StateChangedCallback(DependencyObject doj, DependencyPropertyChangedEventArgs dp)
    {
    }
    public static void Gpio1StateChangedCallback(DependencyObject doj, DependencyPropertyChangedEventArgs dp)
    {
    }

    /// <summary>
    /// The trace reads State before it is overwritten, so it shows the old and new names; the
    /// machine has already changed when OnEntry runs.
    /// </summary>
    private void HandleStateChange()
    {
      Trace.WriteLine("HandleStateChange(): from '"+State+"' to '"+RenbeliaStateMachine.State+"'");
      State = RenbeliaStateMachine.State;
    }

    /// <summary>
    /// Single route for every transition: it traces the message, shows it in the status bar and
    /// fires the trigger. Callers use it from both the UI thread and worker threads.
    /// </summary>
    private void UpdateState(RenbeliaEvent ev, string s2)
    {
      // Wrapped in Dispatch, like every other property write from a worker in this class, because
      // the OnEntry handlers set the State dependency property.
      this.Dispatch(() =>
      {
        Trace.WriteLine(s2);
        updateStatusBar(s2);
        // Stateless throws when a trigger is not permitted in the current state; the exception is
        // shown to the user and the machine stays where it was.
        try
        { RenbeliaStateMachine.Fire(ev);
        }
        catch (Exception e)
        { MessageBox.Show("We are sorry. EasySPP has run into an inconsistent state.\nYou may continue, but EasySPP may not work as expected. The exception that got caught was:\n'"+e.Message+"'\n", "Oops", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      });
    }

    /// <summary>
    /// Scan results may repeat for the same peer, so an address already in Devices is skipped and
    /// the first reported name is kept.
    /// </summary>
    private void hTCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT(VallaVio.TCU_MNG_DISCOVER_REMOTE_DEVICE_RESULT_EVENT ev)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      {
        foreach (var de in Devices)
          if (de.BdAddr.Equals(ev.Bd_addr)) return;
        Devices.Add(new Entry(ev.Bd_addr, ev.Device_Name));
        updateStatusBar("Found device '" + ev.Device_Name + "'");
      }));
    }

    /// <summary>
    /// The timer is stopped before the transition so Progress stops counting at the moment scanning
    /// ends.
    /// </summary>
    private void hTCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT(VallaVio.TCU_MNG_DISCOVER_REMOTE_DEVICE_COMPLETE_EVENT ev)
    {
      ProgressTimer.IsEnabled = false;
      UpdateState(RenbeliaEvent.DiscoverRemoteDeviceComplete, "Device scanning complete");
    }

    /// <summary>
    /// Sorts management-level connection reports: link-key failure, plain disconnect, PIN failure,
    /// or a new link key. Other combinations are not handled here.
    /// </summary>
    private void hTCU_MNG_CONNECTION_STATUS_EVENT(VallaVio.TCU_MNG_CONNECTION_STATUS_EVENT ev)
    { if (ev.Status.IsEqual(RenbeliaStatus.ErrorCode.LinkKeyFailure))
      {
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
        {
          foreach (var de in Devices)
            if (de.BdAddr.Equals(ev.Bd_addr))
          { de.LinkKey = new LinkKey();
              System.Diagnostics.Trace.WriteLine("link key for "+de.BdAddr.ToString()+" invalidated");
              return;
        } } ));
      }
      else if (ev.Connection_Status.Status==RenbeliaConnectionStatus.Code.Disconnected)
      { UpdateState (RenbeliaEvent.MngDisconnect, "Disconnect on management layer");
      }
      else if (ev.Connection_Status.Status==RenbeliaConnectionStatus.Code.ConnectionFailure)
      { if (ev.Status.IsEqual (RenbeliaStatus.ErrorCode.PinCodeFailure))
        {
          // Only PIN-code failures are mapped to a trigger; other connection failures fall through
          // with no state change.
          UpdateState (RenbeliaEvent.PinRequestFail, "PIN code failure");
          return;
      } }
      else if (ev.Connection_Status.Status == RenbeliaConnectionStatus.Code.LinkKey)
      {
        // Stores the key from a completed bonding against the matching entry, which lets Scan keep
        // that entry.
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
        {
          foreach (var de in Devices)
            if (de.BdAddr.Equals(ev.Bd_addr))
          { de.LinkKey = ev.Link_Key;
              System.Diagnostics.Trace.WriteLine("link key for "+de.BdAddr.ToString()+" found");
              return;
          }
          // A peer that bonded without being scanned, such as an incoming one, gets a placeholder
          // name until a name notification replaces it.
          var ent = new Entry(ev.Bd_addr, "(unnamed)", ev.Link_Key);
          Devices.Add(ent);
        }));
      }
    }

    // service discovery results are queued and consumed by Connect(...)
    private void hTCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT(VallaVio.TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT ev)
    {
      // Runs on the SPP event thread without Dispatch, since BlockingCollection allows adding from
      // any thread.
      ServiceDiscoveryQueue.Add(ev);
    }

    /// <summary>
    /// Updates the first matching entry's name, or adds the peer when it is not yet listed.
    /// </summary>
    private void hTCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT( VallaVio.TCU_MNG_REMOTE_DEVICE_NAME_AUTO_NOTIFY_EVENT ev)
    { Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      {
      foreach (var de in Devices)
        if (de.BdAddr.Equals(ev.Bd_addr))
      { de.Name = ev.Device_Name;
          updateStatusBar("Updated device name to '"+ev.Device_Name+"'");
          return;
      }
      Devices.Add(new Entry(ev.Bd_addr, ev.Device_Name));
      updateStatusBar("Gather informations for device '"+ev.Device_Name+"'");
    })); }

    /// <summary>
    /// Updates the name on every matching entry (the loop does not stop), then records the peer for
    /// Pair_PIN and moves Discovering or Incoming to PairingPIN.
    /// </summary>
    private void hTCU_MNG_PIN_REQUEST_EVENT(VallaVio.TCU_MNG_PIN_REQUEST_EVENT ev)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      { foreach (var de in Devices)
        { if (de.BdAddr.Equals(ev.Bd_addr))
          { de.Name = ev.Device_Name;
            updateStatusBar("Updated device name to '"+ev.Device_Name+"'");
        } }
        PairingAddress = ev.Bd_addr;
        UpdateState(RenbeliaEvent.PinRequest, "PIN pairing in process");
      }));
    }

    private void hTCU_MNG_CONNECTION_REQUEST_EVENT( VallaVio.TCU_MNG_CONNECTION_REQUEST_EVENT ev)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      {
        var link_key = new LinkKey(); // invalid by default
        // With several matching entries, the last one's key is used.
        foreach (var de in Devices)
          if (de.BdAddr.Equals(ev.Bd_addr))
            link_key = de.LinkKey;
        // Fired before the accept is sent, so the machine is already in Incoming, with PassiveSsp
        // set, for any pairing events that follow.
        UpdateState(RenbeliaEvent.ConnectionRequest, "Incoming connection");
        // A failed accept sends the machine from Incoming back to Idle through CmdFail.
        var ret = RenbeliaSpp.TCU_MNG_CONNECTION_ACCEPT_REQ(0, ev.Bd_addr, link_key);
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
        }
      }));
    }

    /// <summary>
    /// Answers the peer with the IoCapability and AuthenticationRequirement selected in the two
    /// checked lists at the time of the request.
    /// </summary>
    private void hHCI_IO_Capability_Request_Event( VallaVio.HCI_IO_Capability_Request_Event ev)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      { RenbeliaSpp.TCU_MNG_SSP_SET_REQ_HCI_IO_Capability_Request_Reply( ev.Bd_addr, IoCapability, AuthenticationRequirement);
      }));
    }

    private void hHCI_IO_Capability_Response_Event( VallaVio.HCI_IO_Capability_Response_Event ev)
    {
    }

    /// <summary>
    /// The numeric value is published for display before the state change, so it is already set
    /// when State becomes PairingSSP.
    /// </summary>
    private void hHCI_IO_User_Confirmation_Request_Event( VallaVio.HCI_IO_User_Confirmation_Request_Event ev)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      { PairingAddress = ev.Bd_addr;
        NumericValue = ev.Numeric_Value.ToString();
        UpdateState(RenbeliaEvent.PairingSsp, "SSP pairing in process");
      }));
    }

    /// <summary>
    /// Clears any earlier numeric value, since the user has to type a passkey here rather than
    /// compare one.
    /// </summary>
    private void hHCI_IO_User_Passkey_Request_Event( VallaVio.HCI_IO_User_Passkey_Request_Event ev)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      { PairingAddress = ev.Bd_addr;
        NumericValue = "";
        UpdateState(RenbeliaEvent.PairingSspEnter, "SSP pairing in process");
      }));
    }

    /// <summary>
    /// Status 0 counts as success and any other value as failure; the PairingProcessSSP guards
    /// decide whether either trigger changes state.
    /// </summary>
    private void hHCI_Simple_Pairing_Complete_Event( VallaVio.HCI_Simple_Pairing_Complete_Event ev)
    { if (ev.Status!=0)
            UpdateState (RenbeliaEvent.PairingSspFail, "Pairing failed");
      else  UpdateState (RenbeliaEvent.PairingSspSuccess, "Pairing succeeeded");
    }

    /// <summary>
    /// ConnectedAddress is set before the trigger so GetRSSI can use it as soon as Connected is
    /// entered.
    /// </summary>
    private void hTCU_SPP_CONNECT_EVENT( VallaVio.TCU_SPP_CONNECT_EVENT ev)
    { if (ev.Status.IsEqual (RenbeliaStatus.ErrorCode.Successful))
      { ConnectedAddress = ev.Bd_addr;
        UpdateState( RenbeliaEvent.SppConnectSuccess, "SPP connection succeeeded");
      }
      else
        UpdateState( RenbeliaEvent.SppConnectFail, "SPP connection failed");
}

    /// <summary>
    /// Every SPP disconnect event counts as success, whether it ends Connected or Disconnecting.
    /// </summary>
    private void hTCU_SPP_DISCONNECT_EVENT( VallaVio.TCU_SPP_DISCONNECT_EVENT ev)
    {
      UpdateState( RenbeliaEvent.SppDisconnectSuccess, "SPP disconnection succeeeded");
    }

    /// <summary>
    /// Forwards received bytes on the dispatcher, so ReceiveCharacters handlers can touch bound UI
    /// state.
    /// </summary>
    private void hTCU_SPP_DATA_RECEIVE_EVENT( VallaVio.TCU_SPP_DATA_RECEIVE_EVENT ev)
    { Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      { ReceiveCharacters(ev.Data);
      } ));
    }

    private void hTCU_SPP_DATA_SEND_EVENT( VallaVio.TCU_SPP_DATA_SEND_EVENT ev)
    { Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      {
        // Set to null after a failed chunk, so any late completion events are ignored.
        if (xfer_buf==null) return;
        var todo = xfer_buf.Length-xfer_offset;
        if (todo==0) { IsSending = false; return; }
        // Chunk size is the smaller of what remains and the controller's MaxDataLength.
        var len  = todo>RenbeliaHci.Version.MaxDataLength ? RenbeliaHci.Version.MaxDataLength : todo;
        Trace.WriteLine("todo "+todo+", len "+len);
        var ret = RenbeliaSpp.TCU_SPP_DATA_TRANSFER_REQ( xfer_buf, xfer_offset, len);
        if (!ret.Code)
        { xfer_buf = null;
          updateStatusBar("TCU_SPP_DATA_TRANSFER_REQ() failed");
          IsSending = false; return;
        }
        // The offset advances only after the request is accepted, so it always marks the end of
        // the last chunk handed to the module.
        xfer_offset += len;
      }));
    }

    /// <summary>
    /// Shared by the HCI and SPP layers; their log calls are forwarded to LogMessage through
    /// Dispatch.
    /// </summary>
    private void Logger(string prefix, string name, List<String> p, List<String> g, List<String> u)
    { this.Dispatch(() =>
      { LogMessage(prefix, name, p, g, u);
      });
    }

    public delegate void fLogger(string prefix, string name, List<String> p, List<String> g, List<String> u);
    public event fLogger LogMessage;

    /// <summary>
    /// Runs the probes on a worker so the UI stays responsive while each port is tried in turn.
    /// </summary>
    public void Check(List<string> Ports)
    {
      UpdateState(RenbeliaEvent.Checking, "Checking for Renbelia");
      var bw = new BackgroundWorker();
      // Baudrate is read here on the owning thread because the worker must not read a dependency
      // property.
      var Rate = Baudrate;
      bw.DoWork += delegate (object sender, DoWorkEventArgs e)
      { VallaVio.RenbeliaError ret;
        foreach (var p in Ports)
        { var port = p;
          // A fresh UART object per port, so each probe starts unopened.
          RenbeliaUart = new RenbeliaUart();
          ret = RenbeliaUart.Check(port, Rate);
          if (!ret.Code) continue;
          // The port variable is copied per iteration so the dispatched lambda reports the port
          // that passed, not the loop's final value.
          this.Dispatch(()=>{AutoDetectEvent(port);}); // try to connect via UI
        }
        // Fired whatever the results, taking Checking back to None so that a following Select can
        // fire Checking again.
        UpdateState(RenbeliaEvent.CmdFail, "Checking finished");
      };
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Opens the chosen port, identifies the controller, reloads saved data and, on success, leaves
    /// the machine in Init, ready for Init().
    /// </summary>
    public void Select(string ComPort)
    {
      UpdateState(RenbeliaEvent.Checking, "Checking for Renbelia");
      var bw = new BackgroundWorker();
      var BaudRate = Baudrate;
      bw.DoWork += delegate (object sender, DoWorkEventArgs e)
      {
        {
          VallaVio.RenbeliaError ret;
          var V = "";
          var B = new VallaVio.BdAddress();
          RenbeliaUart = new RenbeliaUart();
          ret = RenbeliaUart.Init(ComPort, BaudRate);
          if (!ret.Code)
          { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
            return;
          }
          // Fills V with the controller version and B with its address; any failure moves Checking
          // back to None.
          ret = RenbeliaHci.Select(RenbeliaUart, out V, out B);
          if (!ret.Code)
          { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
            return;
          }
          // Version and Address are set before the load below because the file names are built
          // from Address.
          this.Dispatch (()=>
          { Version = V;
            Address = B;
          });
          // load databases if present
          this.Dispatch (()=>
          { try
            { string a = Address.ToString().Replace(':','_');
              string f = Helper.GetUserAppDataPath()+a+"_devices.xml";
              using (var fs = new FileStream(f, FileMode.Open))
              {
                XmlDictionaryReader r = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());
                DataContractSerializer s = new DataContractSerializer(typeof(BindingList<Entry>));
                BindingList<Entry> devs = (BindingList<Entry>) s.ReadObject(r, true);
                foreach (var d in devs)
                  Devices.Add(d);
              }
              // Both files are read in one try block, so a missing or unreadable devices file also
              // skips loading the properties.
              f = Helper.GetUserAppDataPath()+a+"_properties.xml";
              RenbeliaProperties prop = new RenbeliaProperties();
              using (var fs = new FileStream(f, FileMode.Open))
              {
                XmlDictionaryReader r = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());
                DataContractSerializer s = new DataContractSerializer(typeof(RenbeliaProperties));
                prop = (RenbeliaProperties)s.ReadObject(r, true);
              }
              DeviceName = prop.DeviceName;
              ClassOfDevice = prop.ClassOfDevice;
              // The machine is still in Checking here, so the change callbacks return early; Init
              // sends these scan flags once Idle is reached.
              AllowIncoming = prop.AllowIncoming;
              IsDiscoverable = prop.IsDiscoverable;
              GpioControl = prop.GpioControl;
            } catch {};
          });
          // Reached only after the UART and HCI steps succeed; the file loading above cannot stop
          // it.
          UpdateState(RenbeliaEvent.CmdSuccess, "Initialisation succeeded");
        }
      };
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Update requests an address change through RenbeliaHci.UpdateAddress before the normal HCI
    /// init.
    /// </summary>
    public void Init(Boolean Update)
    {
      var Name = DeviceName;
      byte[] c;
      // An unparsable class-of-device string stops Init before any transition, leaving the machine
      // in Init.
      try { c = HexEncoding.GetBytes(ClassOfDevice); }
      catch (Exception ex) when (ex is FormatException || ex is OverflowException)
      { updateStatusBar("Class of device: hex bytes separated by ':'");
        return;
      }
      // Packs the first three bytes big-endian; bytes 0xC0, 0x11, 0x18 give 0xC01118.
      var xClassOfDevice = (c[0] << 16) | (c[1] << 8) | c[2];
      UpdateState(RenbeliaEvent.InitHci, "Renbelia initialisation started");
      var bw = new BackgroundWorker();
      bw.DoWork += (object sender, DoWorkEventArgs e) =>
      { BdAddress addr = e.Argument as BdAddress;
        VallaVio.RenbeliaError ret;
        if (Update)
        { ret = RenbeliaHci.UpdateAddress(addr);
          if (!ret.Code)
          { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
            return;
          }
        }
        // The steps run in a fixed order: HCI init, SPP init on the current UART, management init
        // with the name, class of device, then SPP setup. The first failure fires CmdFail, moving
        // Initializing back to None.
        ret = RenbeliaHci.Init(addr);
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
          return;
        }
        ret = RenbeliaSpp.Init(RenbeliaUart);
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
          return;
        }
        ret = RenbeliaSpp.TCU_MNG_INIT_REQ(Name);
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
          return;
        }
        ret = RenbeliaSpp.TCU_MNG_STANDARD_HCI_SET_REQ_Write_Class_of_Device(xClassOfDevice);
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
          return;
        }
        ret = RenbeliaSpp.TCU_SPP_SETUP_REQ();
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
          return;
        }
        this.Dispatch(() =>
        {
          Title += " @ '"+Name+"' ("+Address+")";
        });
        // Once Idle is reached, later changes to the scan flags are applied at once by their
        // change callbacks.
        UpdateState(RenbeliaEvent.InitDone, "Initialisation succeeded");
        this.Dispatch(() =>
        {
          // Sends the flags loaded by Select or set earlier, which their callbacks skipped because
          // the machine was not yet Idle.
          if (IsDiscoverable || AllowIncoming)
          {
            ret = RenbeliaSpp.TCU_MNG_SET_SCAN_REQ( IsDiscoverable, AllowIncoming);
            if (!ret.Code)
              updateStatusBar(ret.Msg);
          }
        });
      };
      bw.RunWorkerAsync(Address);
    }

    /// <summary>
    /// Writes the properties file, then the devices file, both keyed by controller address; errors
    /// are swallowed so closing never fails here.
    /// </summary>
    public void Close()
    { try
      { string a = Address.ToString().Replace(':','_');
        var f = Helper.GetUserAppDataPath()+a+"_properties.xml";
        RenbeliaProperties prop = new RenbeliaProperties(this);
        using (FileStream fs = new FileStream(f, FileMode.Create))
        {
          DataContractSerializer s = new DataContractSerializer(typeof(RenbeliaProperties));
          s.WriteObject(fs, prop);
        }
      } catch {};
      if (Address==null)
      {
      }
      else
      { try
        { string a = Address.ToString().Replace(':','_');
          string f = Helper.GetUserAppDataPath()+a+"_devices.xml";
          using (FileStream fs = new FileStream(f, FileMode.Create))
          {
            DataContractSerializer s = new DataContractSerializer(typeof(BindingList<Entry>));
            s.WriteObject(fs, Devices);
          }
        } catch {};
      }
    }

    /// <summary>
    /// State and timer are touched only if the cancel request succeeds; otherwise the scan is still
    /// running.
    /// </summary>
    public void ScanAbort()
    {
      var ret = RenbeliaSpp.TCU_MNG_CANCEL_DISCOVER_REMOTE_DEVICE_REQ();
      if (!ret.Code)
        return;
      ProgressTimer.IsEnabled = false;
      UpdateState(RenbeliaEvent.DiscoverRemoteDeviceComplete, "Device scanning aborted");
    }

    /// <summary>
    /// Called from Idle; moves to Scanning before any request is sent.
    /// </summary>
    public void Scan()
    {
      Progress = 0;
      UpdateState(RenbeliaEvent.DiscoverRemoteDeviceStart, "Device scan started");

      // Before each scan, entries without a valid link key are dropped, so only bonded peers
      // persist from earlier scans.
      foreach (Entry d in Devices.ToList())
      { if (!d.LinkKey.isValid)
          Devices.Remove(d);
      }
      // A failed start fires CmdFail, moving Scanning back to Idle, and the timer is never
      // started.
      var ret = RenbeliaSpp.TCU_MNG_DISCOVER_REMOTE_DEVICE_REQ(10);
      if (!ret.Code)
      { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
        return;
      }
      ProgressTimer.IsEnabled = true;
    }

    /// <summary>
    /// Two paths: a controller reporting version 500 takes the SPP channel from a dialog on the
    /// calling thread, while others discover it on the worker. Either way the connect request runs
    /// on the worker.
    /// </summary>
    public void Connect(Entry Entry)
    {
      var bw = new BackgroundWorker();
      var Rate = Baudrate;
      if (RenbeliaHci.Version.Version==500)
      {
        UpdateState(RenbeliaEvent.DiscoverRemoteServiceStart, "Service discovery started");
        var Window_ChannelSelection = new Window_ChannelSelection();
        bool? result = Window_ChannelSelection.ShowDialog();
        // A dismissed dialog (null) and a cancelled one (false) both end discovery as a failure,
        // returning Discovering to Idle.
        if (!result.HasValue)
        {
          UpdateState(RenbeliaEvent.DiscoverRemoteServiceFail, "Service discovery failed");
          return;
        }
        if (!(bool)result)
        {
          UpdateState(RenbeliaEvent.DiscoverRemoteServiceFail, "Service discovery failed");
          return;
        }
        Entry.Channels = new List<byte>() { (byte)Window_ChannelSelection.Channel };
      }

      bw.DoWork += (object sender, DoWorkEventArgs e) =>
      {
        // Everything inside this block runs on the worker because the queue wait below blocks.
        if (RenbeliaHci.Version.Version!=500)
        {
          UpdateState(RenbeliaEvent.DiscoverRemoteServiceStart, "Service discovery started");
          var ret = RenbeliaSpp.TCU_MNG_DISCOVER_REMOTE_SERVICE_REQ(Entry.BdAddr, Entry.LinkKey);
          if (!ret.Code)
          {
            UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
            return;
          }
          TCU_MNG_DISCOVER_REMOTE_SERVICE_EVENT ev;
          // A timeout of -1 waits without limit until the service event handler queues a result.
          ServiceDiscoveryQueue.TryTake(out ev, -1);
          if (!ev.Status.IsEqual(RenbeliaStatus.ErrorCode.Successful))
          { UpdateState(RenbeliaEvent.DiscoverRemoteServiceFail, "Service discovery failed");
            return;
          }
          // A result for a different peer than the one requested is also treated as failure.
          if (!Entry.BdAddr.Equals(ev.Bd_addr))
          { UpdateState(RenbeliaEvent.DiscoverRemoteServiceFail, "Service discovery failed");
            return;
          }
          Entry.Channels = ev.Spp_Server_Channel;
        }
        UpdateState(RenbeliaEvent.SppConnectStart, "Device connect started");
        // Only the first reported server channel is used.
        var ret1 = RenbeliaSpp.TCU_SPP_CONNECT_REQ(Entry.BdAddr, Entry.Channels[0], Entry.LinkKey, Rate);
        if (!ret1.Code)
        {
          UpdateState(RenbeliaEvent.CmdFail, ret1.Msg);
        }
      };
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Sends the PIN for PairingAddress; an empty PIN is passed on to the module and then treated
    /// as a cancel.
    /// </summary>
    public void Pair_PIN(string pin_code)
    {
      var ret = RenbeliaSpp.TCU_MNG_PIN_WRITE_REQ( PairingAddress, pin_code);
      if (!ret.Code)
      { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
        updateStatusBar(ret.Msg);
        return;
      }
      // Empty or null takes PairingPIN back to Idle, and anything else moves on to
      // PairingProcessPIN.
      if (string.IsNullOrEmpty(pin_code))
      { UpdateState(RenbeliaEvent.PinRequestFail, "PIN code cancelled");
      }
      else
      { UpdateState(RenbeliaEvent.PinRequestSuccess, "PIN code confirmed");
      }
    }

    /// <summary>
    /// A failed request is only reported in the status bar, leaving the machine in its pairing
    /// state so the user can try again.
    /// </summary>
    public void UserPassKeyReply(string PassKey)
    { var ret = RenbeliaSpp.TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Reply(PairingAddress, PassKey);
      if (!ret.Code)
      { updateStatusBar(ret.Msg);
        return;
      }
      UpdateState(RenbeliaEvent.PairingSspDone, "SSP pairing accepted");
    }

    /// <summary>
    /// Either answer, accept or refuse, fires PairingSspDone; the final outcome comes later from
    /// the simple-pairing-complete event.
    /// </summary>
    public void UserPassKeyNegativeReply()
    { var ret = RenbeliaSpp.TCU_MNG_SSP_SET_REQ_HCI_User_Passkey_Request_Negative_Reply(PairingAddress);
      if (!ret.Code)
      { updateStatusBar(ret.Msg);
        return;
      }
      UpdateState(RenbeliaEvent.PairingSspDone, "SSP pairing cancelled");
    }

    /// <summary>
    /// Answers a numeric-comparison request; like the passkey replies, a failed request leaves the
    /// state unchanged.
    /// </summary>
    public void Pair_SSP(bool accept)
    { RenbeliaError ret;
      if (accept)
      { ret = RenbeliaSpp.TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Request_Reply(PairingAddress);
        if (!ret.Code)
        { updateStatusBar(ret.Msg);
          return;
        }
        UpdateState(RenbeliaEvent.PairingSspDone, "SSP pairing accepted");
      }
      else
      { ret = RenbeliaSpp.TCU_MNG_SSP_SET_REQ_HCI_User_Confirmation_Negative_Reply(PairingAddress);
        if (!ret.Code)
        { updateStatusBar(ret.Msg);
          return;
        }
        UpdateState(RenbeliaEvent.PairingSspDone, "SSP pairing cancelled");
      }
    }

    /// <summary>
    /// Fires SppDisconnectStart (Connected to Disconnecting) before the request; the disconnect
    /// event later finishes the move to Idle.
    /// </summary>
    public void Disconnect()
    {
      var bw = new BackgroundWorker();
      bw.DoWork += (object obj, DoWorkEventArgs e) =>
      {
        UpdateState(RenbeliaEvent.SppDisconnectStart, "Device disconnect started");

        var ret = RenbeliaSpp.TCU_SPP_DISCONNECT_REQ();
        if (!ret.Code)
        { UpdateState(RenbeliaEvent.CmdFail, ret.Msg);
        }
      };
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Shared by both Send overloads and the send-complete handler; xfer_offset marks the end of
    /// the last chunk already requested.
    /// </summary>
    private byte[] xfer_buf = null;
    private int    xfer_offset;

    public bool Send(string Filename)
    {
      if (IsSending)
        return false;
      // Any read error is treated as a missing file.
      try { xfer_buf = File.ReadAllBytes(Filename); } catch { xfer_buf = null; }
      if (xfer_buf==null)
      { updateStatusBar("Cannot open file '"+Filename+"' for sending");
      }
      else
      {
        IsSending = true;
        var len = xfer_buf.Length>RenbeliaHci.Version.MaxDataLength ? RenbeliaHci.Version.MaxDataLength : xfer_buf.Length;
        // The offset is set to the end of the first chunk before the request, so the send-complete
        // event continues from the right place.
        xfer_offset = len;
        var ret = RenbeliaSpp.TCU_SPP_DATA_TRANSFER_REQ( xfer_buf, 0, len);
        if (!ret.Code)
        { updateStatusBar("TCU_SPP_DATA_TRANSFER_REQ() failed");
        }
        else return true;
      }
      // Reached when the file cannot be read or the first chunk fails; it releases the IsSending
      // guard.
      IsSending = false;
      return false;
    }

    public bool Send(byte[] s)
    {
      // Same chunking as the file overload, applied to the caller's array.
      if (IsSending)
        return false;
      IsSending = true;
      xfer_buf = s;
      xfer_offset = 0;
      var len = xfer_buf.Length>RenbeliaHci.Version.MaxDataLength ? RenbeliaHci.Version.MaxDataLength : xfer_buf.Length;
      xfer_offset = len;
      var ret = RenbeliaSpp.TCU_SPP_DATA_TRANSFER_REQ( xfer_buf, 0, len);
      if (!ret.Code)
      { updateStatusBar("TCU_SPP_DATA_TRANSFER_REQ() failed");
      }
      else return true;
      IsSending = false;
      return false;
    }

    /// <summary>
    /// Returns false, with rssi 0, unless the machine is Connected and the RSSI request succeeds.
    /// </summary>
    public bool GetRSSI( out int rssi)
    {
      rssi = 0;
      if (!RenbeliaStateMachine.IsInState ("Connected")) return false;
      var ret = RenbeliaSpp.TCU_MNG_READ_RSSI_REQ( ConnectedAddress, out rssi);
      if (!ret.Code)
      { return false;
      }
      return true;
    }

    /// <summary>
    /// With add_packet_length, prefixes a 3-byte little-endian length that includes those 3 bytes;
    /// a 5-byte command becomes 8 bytes, starting 0x08, 0x00, 0x00.
    /// </summary>
    public bool ExecuteCommand( byte[] command, bool add_packet_length)
    { if (add_packet_length)
      { var com = new byte[command.Length+3];
        com[0] = (byte)((command.Length+3)   &0xFF);
        com[1] = (byte)(((command.Length+3)>>8) &0xFF);
        com[2] = (byte)(((command.Length+3)>>16)&0xFF);
        System.Buffer.BlockCopy( command, 0, com, 3, command.Length);
        command = com;
      }
      RenbeliaError ret;
      // In Init the management layer is not set up yet, so the command goes to the HCI layer; in
      // every other state it goes to the SPP management layer.
      if (RenbeliaStateMachine.IsInState("Init"))
      { ret = RenbeliaHci.TCU_HCI_CUSTOM_COMMAND(command);
      }
      else
      { ret = RenbeliaSpp.TCU_MNG_CUSTOM_COMMAND(command);
      }
      if (!ret.Code)
      { updateStatusBar (ret.Msg);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Requests the baud-rate change through the HCI layer; a failure is shown in the status bar
    /// and returns false.
    /// </summary>
    public bool ChangeBaudrate()
    {
      var ret = RenbeliaHci.TCU_HCI_M2_BTL_SET_BAUDRATE();
      if (!ret.Code)
      { updateStatusBar (ret.Msg);
        return false;
      }
      return true;
    }

  } // class RenbeliaUI

} // namespace EasySPP
