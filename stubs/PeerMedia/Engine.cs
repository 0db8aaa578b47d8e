// Stand-in for the PeerMedia media engine's managed wrapper (a renderer, device and network server
// that cannot be had here): the player, its managers and the playback controllers. Nothing is
// rendered, scanned or sent. The classes keep what the program hands them (handlers, observers,
// executors, delegates, jobs) and hand it back; anything that needs a peer, the network or a device
// answers failure: no peer ever connects here, so there is no joiner, no PBC link and no incoming job.
using System;
using System.Collections.Generic;
using System.Diagnostics;

// Some settings are only kept: the program never reads them back.
#pragma warning disable 414

namespace PeerMedia
{
    public class PMPlayerManaged
    {
        private string m_HostName;
        private BelongingsManagerManaged m_BelongingsManager = new BelongingsManagerManaged();
        private CommandManagerManaged m_CommandManager = new CommandManagerManaged();

        public void Init()
        {
        }

        public void SetHostName(string HostName)
        {
            m_HostName = HostName;
        }

        // Joining a LAN domain needs the network: the failure is posted to the status notification
        // the caller named.
        public void LoginDomain(string Domain, string UserName, string Password, string StatusNotification)
        {
            Dictionary<string, object> status = new Dictionary<string, object>();
            status["STATE"] = PMDomainStatus.LoginFail;
            NotificationManagerManaged.defaultNotificationManager().PostNotification(StatusNotification, status);
        }

        // The player's network service cannot listen here.
        public bool StartService()
        {
            return false;
        }

        public void StopService()
        {
        }

        public PMPlayerError Connect(BelongingsRecordManaged Record, string ControllerName, ref PMPBCManaged PBC)
        {
            if (Record == null)
                return PMPlayerError.ERR_PMPLAYER_NULL_INPUT_VALUE;
            return PMPlayerError.ERR_PMPLAYER_CONNECT_FAILED;
        }

        // The controller reports itself stopped to its delegate, as on any disconnect.
        public void Disconnect(PMPBCManaged PBC)
        {
            if (PBC != null)
                PBC.OnStopped();
        }

        public BelongingsManagerManaged GetBelongingsManager()
        {
            return m_BelongingsManager;
        }

        public CommandManagerManaged GetCommandManager()
        {
            return m_CommandManager;
        }
    }

    // Scanning and domain probing need the LAN: they start and stop, and never report a device.
    public class BelongingsManagerManaged
    {
        private bool m_bScanning = false;
        private IntPtr m_ProbingDomain = IntPtr.Zero;

        public void StartScanBelongings()
        {
            m_bScanning = true;
        }

        public void StopScanBelongings()
        {
            m_bScanning = false;
        }

        public void StartProbeDomain(IntPtr DomainHandle)
        {
            m_ProbingDomain = DomainHandle;
        }

        public void StopProbeDomain(IntPtr DomainHandle)
        {
            m_ProbingDomain = IntPtr.Zero;
        }
    }

    public class BelongingsRecordManaged
    {
        public bool m_bValid;
        public string m_Name;
        public string m_Password;
        public string m_Address;
        public string m_Options;
        public int m_Port;
        public int m_DeviceType;
        public int m_Attr;
        public uint m_SupportedFeatures;
        public uint m_WantedFeature;
        public uint m_FeatureOptions;
        public uint m_Version;
        public BelongingsState m_DiscoveringState;
        public DiscoveryWay m_CommWay;
        public int m_UIDLength;
        public IntPtr m_UID;
        public int m_MACLength;
        public IntPtr m_MAC;
        public string jid;
        public string serverType;
        public bool xmppSupport;
        public int xfOptions;
        public uint wanIP;
        public ushort wanAuthPort;
        public ushort wanAudioPort;
        public ushort wanVideoPort;
        public IntPtr DomainHandle;
        public uint VideoWidth;
        public uint VideoHeight;

        // m_Version holds the major version in its high 16 bits and the minor in its low 16 bits.
        public bool IsVersionGreaterThan_EqualTo(int Major, int Minor)
        {
            return m_Version >= (((uint)Major << 16) | (uint)(Minor & 0xFFFF));
        }
    }

    public class CommandManagerManaged
    {
        private Dictionary<string, List<KeyValuePair<object, CommandHandler>>> m_Handlers = new Dictionary<string, List<KeyValuePair<object, CommandHandler>>>();

        // The returned object identifies this handler to RemoveCommandHandler.
        public object AddCommandHandler(string Command, CommandHandler Handler)
        {
            List<KeyValuePair<object, CommandHandler>> handlers;
            if (!m_Handlers.TryGetValue(Command, out handlers))
            {
                handlers = new List<KeyValuePair<object, CommandHandler>>();
                m_Handlers[Command] = handlers;
            }
            object id = new object();
            handlers.Add(new KeyValuePair<object, CommandHandler>(id, Handler));
            return id;
        }

        public void RemoveCommandHandler(string Command, object HandlerID)
        {
            List<KeyValuePair<object, CommandHandler>> handlers;
            if (m_Handlers.TryGetValue(Command, out handlers))
                handlers.RemoveAll(entry => entry.Key == HandlerID);
        }
    }

    public class NotificationManagerManaged
    {
        private static NotificationManagerManaged g_Default = new NotificationManagerManaged();
        private Dictionary<string, List<NotificationHandler>> m_Handlers = new Dictionary<string, List<NotificationHandler>>();

        public static NotificationManagerManaged defaultNotificationManager()
        {
            return g_Default;
        }

        public void AddNotification(string Name, NotificationHandler Handler)
        {
            List<NotificationHandler> handlers;
            if (!m_Handlers.TryGetValue(Name, out handlers))
            {
                handlers = new List<NotificationHandler>();
                m_Handlers[Name] = handlers;
            }
            handlers.Add(Handler);
        }

        // The handlers registered under Name are called on the posting thread.
        public void PostNotification(string Name, Dictionary<string, object> Data)
        {
            List<NotificationHandler> handlers;
            if (Name == null || !m_Handlers.TryGetValue(Name, out handlers))
                return;
            foreach (NotificationHandler handler in handlers.ToArray())
                handler(Data);
        }
    }

    public class OperationManagerManaged
    {
        private static OperationManagerManaged g_Default = new OperationManagerManaged();
        private Dictionary<string, IPMOperationExecutor> m_Executors = new Dictionary<string, IPMOperationExecutor>();
        private Dictionary<string, ExecRequestHandler> m_RequestHandlers = new Dictionary<string, ExecRequestHandler>();

        public static OperationManagerManaged defaultOperationManager()
        {
            return g_Default;
        }

        public void RegisterExecutor(string Name, IPMOperationExecutor Executor)
        {
            m_Executors[Name] = Executor;
        }

        public void RegisterExecutor(string Name, ExecRequestHandler Handler)
        {
            m_RequestHandlers[Name] = Handler;
        }
    }

    // An operation the engine asks an executor to run (a peer's HID event, a media request, ...).
    // Only the engine makes them, so none is made here.
    public class OperationManaged
    {
        private string m_Name;
        private bool m_bExecutorDef;
        private Action<Dictionary<string, object>, Dictionary<string, object>> m_Work;

        internal OperationManaged(string Name, bool bExecutorDef, Action<Dictionary<string, object>, Dictionary<string, object>> Work)
        {
            m_Name = Name;
            m_bExecutorDef = bExecutorDef;
            m_Work = Work;
        }

        public string GetOperationName()
        {
            return m_Name;
        }

        public bool DoesExecutorDef()
        {
            return m_bExecutorDef;
        }

        public void ExecOperation()
        {
            Dictionary<string, object> outData = null;
            ExecOperation(new Dictionary<string, object>(), ref outData);
        }

        public void ExecOperation(Dictionary<string, object> InData, ref Dictionary<string, object> OutData)
        {
            if (OutData == null)
                OutData = new Dictionary<string, object>();
            if (m_Work != null)
                m_Work(InData, OutData);
        }
    }

    // The properties describe the decoders and renderer found at run time; none is found here, so
    // the caller's value is left as it is.
    public class PropertyManagerManaged
    {
        private static PropertyManagerManaged g_Default = new PropertyManagerManaged();

        public static PropertyManagerManaged defaultPropertyManager()
        {
            return g_Default;
        }

        public void GetProperty(string Name, ref object Value)
        {
        }
    }

    // The helper service is a separate Windows service; there is none here to take a command.
    public class HelperServiceBrokerManaged
    {
        private static HelperServiceBrokerManaged g_Default = new HelperServiceBrokerManaged();

        public static HelperServiceBrokerManaged defaultHelperServiceBroker()
        {
            return g_Default;
        }

        public bool IssueCommand(string Command, Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            return false;
        }
    }

    public static class WrapperUtil
    {
        public static void OutputLog(int Level, string Message)
        {
            Trace.WriteLine(Message, "PeerMedia" + Level);
        }
    }

    public class PMDisplayViewManagerManaged
    {
        private static PMDisplayViewManagerManaged g_Default = new PMDisplayViewManagerManaged();
        private int m_DisplayMode = 0;
        private IPMGUIDisplayViewController m_Controller;

        public static PMDisplayViewManagerManaged defaultDisplayViewManager()
        {
            return g_Default;
        }

        public void SetDisplayMode(int Mode)
        {
            m_DisplayMode = Mode;
        }

        public void SetDisplayViewController(IPMGUIDisplayViewController Controller)
        {
            m_Controller = Controller;
        }
    }

    public class PMConferenceHostManaged
    {
        private static PMConferenceHostManaged g_Default = new PMConferenceHostManaged();
        private List<IPMConferenceObserver> m_Observers = new List<IPMConferenceObserver>();
        private Dictionary<string, Dictionary<string, object>> m_HostSettings = new Dictionary<string, Dictionary<string, object>>();
        private bool m_bHostAsAdmin = false;
        private bool m_bRxControlBackChannel = false;

        public static PMConferenceHostManaged defaultConferenceHost()
        {
            return g_Default;
        }

        public void AddObserver(IPMConferenceObserver Observer)
        {
            m_Observers.Add(Observer);
        }

        public bool SetHostAsAdmin(bool bAdmin)
        {
            m_bHostAsAdmin = bAdmin;
            return true;
        }

        public void SetRxControlBackChannel(bool bEnable)
        {
            m_bRxControlBackChannel = bEnable;
        }

        // A joiner has a PBC while it is connected; no joiner connects here.
        public PMPBCManaged GetJoinerPBC(string JoinerID)
        {
            return null;
        }

        // A command naming a joiner goes to that joiner, and fails, as none is connected. A command
        // for the host itself (role, password) is kept and answered with ErrorCode 0.
        public bool Command(string Command, Dictionary<string, object> Data, PBCReturnHandler Handler)
        {
            if (Data != null && Data.ContainsKey("JoinerID"))
                return false;

            m_HostSettings[Command] = Data;
            if (Handler != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                result["ErrorCode"] = 0;
                Reply.Post(() => Handler(result, new Dictionary<string, object>()));
            }
            return true;
        }
    }

    // The playback controller of a link with one peer. The engine makes one per connection; none is
    // made here, so every command to the peer fails.
    public class PMPBCManaged
    {
        private IPMPBCGUIDelegate m_GUIDelegate;
        private Dictionary<string, object> m_ServiceProviders = new Dictionary<string, object> { { "PlayerService_DataService", new DataServiceManaged() } };

        public void SetGUIDelegate(IPMPBCGUIDelegate GUIDelegate)
        {
            m_GUIDelegate = GUIDelegate;
        }

        public object GetHandle()
        {
            return this;
        }

        // The properties are the peer's; without a peer the caller's value is left as it is.
        public void GetProperty(string Name, ref object Value)
        {
        }

        public bool GetServiceProvider(string Name, ref object Provider)
        {
            object provider;
            if (!m_ServiceProviders.TryGetValue(Name, out provider))
                return false;
            Provider = provider;
            return true;
        }

        public bool Command(string Command, Dictionary<string, object> Data, PBCReturnHandler Handler)
        {
            return false;
        }

        public bool IssueCommand2Peer(string Command, Dictionary<string, object> Data, PBCReturnHandler Handler, uint ExchangeID)
        {
            return false;
        }

        public bool IssueCommand2Peer(string Command, Dictionary<string, object> Data, PBCReturnHandler Handler, uint ExchangeID, PBCReturnHandler UserHandler)
        {
            return false;
        }

        public PMJobManaged IssueJob2Peer(string JobName, Dictionary<string, object> Parameters, JobEventHandler Handler)
        {
            return null;
        }

        internal void OnStopped()
        {
            if (m_GUIDelegate != null)
                m_GUIDelegate.OnPBCStatusChanged(GetHandle(), PM.OBJECT_STATUS_STOPPED, new Dictionary<string, object>());
        }
    }

    // Receivers of the data a peer streams; no peer sends any here.
    public class DataServiceManaged
    {
        private Dictionary<uint, DataHandler> m_Receivers = new Dictionary<uint, DataHandler>();
        private uint m_LastTicket = 0;

        public uint RegisterDataReceiver(int DataType, DataHandler Receiver)
        {
            m_Receivers[++m_LastTicket] = Receiver;
            return m_LastTicket;
        }

        public void UnregisterDataReceiver(uint Ticket)
        {
            m_Receivers.Remove(Ticket);
        }
    }

    // A job a peer issues (run here by the job delegate's IPMJobImpl) or one issued to a peer. Only
    // the engine makes them, so none is made here.
    public class PMJobManaged : IDisposable
    {
        private Dictionary<string, object> m_Parameters;
        private JobEventHandler m_EventHandler;
        private IPMJobImpl m_Impl;
        private int m_TimeOut = 0;

        internal PMJobManaged(Dictionary<string, object> Parameters, JobEventHandler EventHandler)
        {
            m_Parameters = Parameters ?? new Dictionary<string, object>();
            m_EventHandler = EventHandler;
        }

        public Dictionary<string, object> GetJobParameters()
        {
            return m_Parameters;
        }

        public void SetJobImpl(IPMJobImpl Impl)
        {
            m_Impl = Impl;
        }

        public void SetTimeOut(int TimeOut)
        {
            m_TimeOut = TimeOut;
        }

        public void RaiseEvent(Dictionary<string, object> Event)
        {
            if (m_EventHandler != null)
                m_EventHandler(Event, new Dictionary<string, object>());
        }

        public void Dispose()
        {
            m_Impl = null;
            m_EventHandler = null;
        }
    }

    // Keeps the job names it accepts and the delegate asked about each new job. Jobs come from
    // peers, so none arrives here.
    public class PMJobRunnerManaged
    {
        private CommandManagerManaged m_CommandManager;
        private List<string> m_JobNames = new List<string>();
        private IPMJobDelegate m_JobDelegate;

        public static bool CreateJobRunnerManaged(ref PMJobRunnerManaged Runner)
        {
            Runner = new PMJobRunnerManaged();
            return true;
        }

        public bool Init(CommandManagerManaged CommandManager)
        {
            m_CommandManager = CommandManager;
            return CommandManager != null;
        }

        public void AddNewJob(string JobName)
        {
            m_JobNames.Add(JobName);
        }

        public void SetJobDelegate(IPMJobDelegate JobDelegate)
        {
            m_JobDelegate = JobDelegate;
        }
    }
}
