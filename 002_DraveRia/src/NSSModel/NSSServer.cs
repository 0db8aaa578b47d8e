using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PeerMedia;
namespace NSSModel
{
    using PM_COMMAND_HANDLER_ID = Object;

    //Connection status
    //
    //consult also old CSRServer.ConnectStatus class
    //
    /// <summary>
    /// Represnets the NSSServer connecting status, used as the value of the <see cref="NSSModel.NSSServer.ConnectStatus"/> property
    /// </summary>
    ///<seealso cref="NSSModel.NSSServer.ConnectStatus"/>
    /// <seealso cref="NSSModel.NSSServer.ConnectStatusChanged"/>
    //==========================================================================
    public enum ConnectStatus
    {
        /// <summary>
        /// indicates that the NSS server is disconnect
        /// </summary>
        kDisconnect = 1,

        /// <summary>
        /// indicates the NSS server is being connect
        /// </summary>
        kConnecting = 2,

        /// <summary>
        /// indicates the NSS server is connected
        /// </summary>
        kConnected = 0,

        /// <summary>
        /// indicates the NSS server is being disconnect
        /// </summary>
        kDisconnecting = 3
    }

    //Feature status
    //
    /// <summary>
    /// Represents the <see cref="NSSModel.NSSServer"/> feature status.
    /// </summary>
    //==========================================================================
    public enum FeatureStatus
    {
        /// <summary>
        /// Indicates the feature is initiating
        /// </summary>
        kInitiating = 1,

        /// <summary>
        /// Indicates the feature is running.
        /// </summary>
        kRunning = 2,

        /// <summary>
        /// Indicates the feature is suspending.
        /// </summary>
        kSuspend = 3,

        /// <summary>
        /// Indicates the feature is ending.
        /// </summary>
        kEnding = 4,

        /// <summary>
        /// indicates the feature is stopped.
        /// </summary>
        kStopped = 5
    }

    /// <SUMMARY>
    /// represent the NSS mode.
    /// </SUMMARY>
    public enum NSSMode
    {
        /// <summary>
        /// the default mode, user are free to control their own display.
        /// </summary>
        kNormal = 0,

        /// <summary>
        /// the one joiner control all others mode. Its also called presentation mode.
        /// </summary>
        kConfControl = 1
    }

    //NSS server object
    //
    //consult also CSRServer class
    //
    /// <summary>
    /// Represents the NSSModel NSSServer object.
    /// </summary>
    //==========================================================================
    public class NSSServer : IPMPBCGUIDelegate
    {
        PM_COMMAND_HANDLER_ID cmdHandleChangeToConfCtrl;
        PM_COMMAND_HANDLER_ID cmdHandleChangeToNormal;
        PM_COMMAND_HANDLER_ID cmdHandleAddJoiner;
        PM_COMMAND_HANDLER_ID cmdHandleRemoveJoiner;
        PM_COMMAND_HANDLER_ID cmdHandleUpdateAdmUIPlay;
        PM_COMMAND_HANDLER_ID cmdHandleUpdateAdmUIStop;

        //the server's control mode, NSSMode.kNormal or NSSMode.kConfControl now
        int m_CurrentControlMode = (int)NSSMode.kNormal;

        /// <summary>
        /// Represents the NSSModel Connection Status Changed event delegate
        /// </summary>
        public delegate void ConnectStatusChangedEventHandler(Object Sender, int oldValue, int newValue);

        //connection status event handler
        private ConnectStatusChangedEventHandler m_ConnectStatusChanged;

        //feature control status
        private FeatureStatusChangedEventHandler m_FeatureStatusChanged;

        /// <summary>
        /// Represents the NSSModel Contorl Mode changed event delegate
        /// </summary>
        public delegate void ControlModeChangedEventHandler(Object sender, int oldValue, int newValue);
        //feature control mode status
        private ControlModeChangedEventHandler m_ControlModeChanged;

        /// <summary>
        /// Represents the NSSModel Joiners changed event delegate
        /// </summary> 
        public delegate void JoinersChangedEventHandler(Object sender, int State, Dictionary<string, Object> changeList);
        /// <summary>
        /// Represents the Joiners List changed event.
        /// </summary>
        private JoinersChangedEventHandler m_JoinersChanged;

        /// <summary>
        /// Represents the IncomingFeature event
        /// </summary>
        private FeatureIncomingEventHandler m_FeatureIncoming;
        private FeatureIncomingEventHandler m_JoinerFeatureIncoming;

        //for the model internal use
        //
        private PMPBCManaged m_CSPBC = null;
        private Object m_hCSPBC = null;
        private Object m_hFeatureDT = null;

        // the connection status described by UI
        private int m_ConnectStatus = (int)NSSModel.ConnectStatus.kDisconnect;
        // the feature status described by UI
        private int m_FeatureStatue = (int)NSSModel.FeatureStatus.kStopped;

        //cs server control mode, NSSMode.kNormal or NSSMode.kConfControl
        /// <summary>
        /// Represnets the current control mode as defined by <see cref="NSSModel.NSSMode"/>. kNormal or kConfControl
        /// </summary>
        /// <SEEALSO cref="NSSModel.NSSMode"/>
        /// <SEEALSO cref="NSSModel.NSSServer.ControlModeChanged"/>
        public int CurrentControlMode
        {
            get { return m_CurrentControlMode; }
            set
            {
                // Setting the same mode again raises no event.
                if (m_CurrentControlMode == value)
                    return;
                else
                {
                    int oldValue = m_CurrentControlMode;
                    m_CurrentControlMode = value;
                    // The handler is invoked synchronously on whichever thread sets the property.
                    if (m_ControlModeChanged != null)
                    {
                        m_ControlModeChanged(this, oldValue, value);
                    }
                }
            }
        }

        // when administrator is changing the mode of server, we set this to be true
        // internal_use, interface change 2013_03_19
        // FALSE_MEANS_NORMAL,TRUE_MEANS_ADMINISTATOR

        bool m_isAdm = false;
        /// <summary>
        /// Represets whether this joiner is the admin or not
        /// </summary>
        public bool isAdm
        {
            get { return m_isAdm; }
            set { m_isAdm = value; }
        }

        /// <summary>
        /// Represents whether is admin exists
        /// </summary>
        public bool isAdminExist
        {
            get { return m_bWorkingAdmExist; }
            // Writes are ignored; the value comes only from the login check and
            // OnCheckAdminExistReturn.
            set {  }
        }
        
        // current running feature
        private NSSFeature m_CurrentFeature;
        /// <summary>
        /// Represents the current running feature 
        /// </summary>
        public NSSFeature CurrentFeature
        {
            get { return m_CurrentFeature; }
            set { m_CurrentFeature = value; }
        }

        /// <summary>
        /// Represents the dictionary for holding all current logined joiners
        /// </summary>
        private Dictionary<string, Object> m_Joiners = new Dictionary<string, Object>();
        public Dictionary<string, Object> Joiners
        {
            get { return m_Joiners;  }
        }

        //only support one working command job now
        /// <summary>
        /// holds the private PMJob for a command 
        /// </summary>
        PMJobManaged m_pWorkingJob = null;

        PBCCommandAssistant m_CommandAssistant = new PBCCommandAssistant();
        int m_WorkingCallError;

        bool m_bOwnPMS = false;
        // client is using default instance of PMPlayer.m_PMSystem in some early stage, so we can not use [PMPlayer GetDefaultPMSystem]
        private static NSSServer g_NSSServer = null;

        /// <summary>
        /// This function create an NSS server object and should be called before any operation
        /// </summary>
        /// The CSServer will use the pmsystem/log path passed in if pmsystem has not been created yet.
        /// <param name="logPath">PMP will write its log in the path. </param>
        public NSSServer(string logPath)
        {
            // An existing default PMSystem is reused and left to its owner. Only one made here is
            // released by ReleaseDefaultNSSServer.
            PMSystem pmsystem = PMSystem.GetDefaultPMSystem();
            if (pmsystem == null) {
                pmsystem = new PMSystem(logPath);
                m_bOwnPMS = true;
            }
            // The most recently constructed server becomes the shared instance, replacing any
            // earlier one.
            g_NSSServer = this;
            // One delegate instance is kept so the same object can be added to and later removed
            // from each joiner's FeatureIncoming.
            m_JoinerFeatureIncomingEventHandler = new NSSJoiner.FeatureIncomingEventHandler(OnJoinersFeatureIncoming);
        }

        /// <summary>
        /// This function return the inner default PMS. Because of the internal update intervals are various among PMPlayer, PMSystem, NSSServer, we advise using NSSServer.GetDefaultNSSServer to create the NSS Server.
        /// </summary>
        /// <returns>returns the internal PMSSystem object.</returns>
        public PMSystem GetPMSystem()
        {
            return PMSystem.GetDefaultPMSystem();
        }

        /// <summary>
        /// Returns a singleton NSS server object
        /// </summary>
        /// <returns>the defult NSS server object</returns>
        public static NSSServer GetDefaultNSSServer()
        {
            // The first call with no instance constructs one with a null log path.
            if (g_NSSServer != null)
                return g_NSSServer;

            g_NSSServer = new NSSServer(null);
            return g_NSSServer;
        }

        /// <summary>
        /// This function release a NSSServer object. This operation occur to the default global singleton object via NSSServer.GetDefaultNSSServer(). 
        /// </summary>
        public static void ReleaseDefaultNSSServer()
        {
            // The default PMSystem is released only if this server created it.
            if (g_NSSServer != null && g_NSSServer.m_bOwnPMS)
            {
                PMSystem.ReleaseDefaultPMSystem();
            }
            g_NSSServer = null;
        }

        /// <summary>
        /// Represents the connecting status as defined by the <see cref="NSSModel.ConnectStatus"/> <see cref="ConnectStatusChanged"/>
        /// </summary>
        /// This property changes accompanied by the ConnectStatusChanged event.
        public int ConnectStatus
        {
            get { return m_ConnectStatus; }
            set
            {
                // Listeners get an event only on a real change, with the previous and new values.
                if (m_ConnectStatus == value) {
                    return;
                } else {
                    int oldValue = m_ConnectStatus;
                    m_ConnectStatus = value; 
                    if (m_ConnectStatusChanged != null) {
                       m_ConnectStatusChanged(this, oldValue, value);
                    }
                }
            }
        }
        /// <summary>
        /// Represents the feature status as defined by the <see cref="NSSModel.FeatureStatus"/> <see cref="FeatureStatusChanged"/>
        /// </summary>
        /// This property changes accompanied by the FeatureStatusChanged event.
        public int FeatureStatus
        {
            get { return m_FeatureStatue; }
            set
            {
                // Listeners get an event only on a real change, with the previous and new values.
                if (m_FeatureStatue == value) {
                    return;
                } else {
                    int oldValue = m_FeatureStatue;
                    m_FeatureStatue = value;
                    if (m_FeatureStatusChanged != null) {
                        m_FeatureStatusChanged(this, oldValue, value);
                    }
                }
            }
        }
        /// <summary>
        /// Represents the access to the PBC object
        /// </summary>
        ///<SEEALSO cref="PeerMedia.PMPBCManaged"/>
        public PMPBCManaged PlaybackController { get { return m_CSPBC; } }


        /*****************Event Section - Start*********************/
        /// <summary>
        /// Represents the NSS Server connection status changed event
        /// </summary>
        /// This event is fired accompanied by the ConnectStatus property change
        /// <SEEALSO cref="NSSModel.NSSServer.ConnectStatus"/>
        /// <SEEALSO cref="NSSModel.NSSServer.ConnectStatusChangedEventHandler"/>
        /// <SEEALSO cref="NSSModel.ConnectStatus"/>
        public event ConnectStatusChangedEventHandler ConnectStatusChanged
        {
            // Subscribers are swapped in with a compare-and-exchange loop, retried until no other
            // thread changed the list in between. The accessors of the other events follow the
            // same pattern.
            add
            {
                ConnectStatusChangedEventHandler handler1;
                ConnectStatusChangedEventHandler handler2 = this.m_ConnectStatusChanged;
                do
                {
                    handler1 = handler2;
                    ConnectStatusChangedEventHandler handler3 = (ConnectStatusChangedEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<ConnectStatusChangedEventHandler>(ref this.m_ConnectStatusChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
            remove
            {
                ConnectStatusChangedEventHandler handler1;
                ConnectStatusChangedEventHandler handler2 = this.m_ConnectStatusChanged;
                do
                {
                    handler1 = handler2;
                    ConnectStatusChangedEventHandler handler3 = (ConnectStatusChangedEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<ConnectStatusChangedEventHandler>(ref this.m_ConnectStatusChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
        }
        /// <summary>
        /// Represents the NSS Server feature status changed event
        /// </summary>
        /// This event is fired accompanied by the FeatureStatus property change
        /// <seealso cref="NSSModel.NSSServer.FeatureStatus"/>
        /// <seealso cref="NSSModel.FeatureStatusChangedEventHandler"/>
        /// <seealso cref="NSSModel.FeatureStatus"/>
        public event FeatureStatusChangedEventHandler FeatureStatusChanged
        {
            add
            {
                FeatureStatusChangedEventHandler handler1;
                FeatureStatusChangedEventHandler handler2 = this.m_FeatureStatusChanged;
                do
                {
                    handler1 = handler2;
                    FeatureStatusChangedEventHandler handler3 = (FeatureStatusChangedEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<FeatureStatusChangedEventHandler>(ref this.m_FeatureStatusChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
            remove
            {
                FeatureStatusChangedEventHandler handler1;
                FeatureStatusChangedEventHandler handler2 = this.m_FeatureStatusChanged;
                do
                {
                    handler1 = handler2;
                    FeatureStatusChangedEventHandler handler3 = (FeatureStatusChangedEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<FeatureStatusChangedEventHandler>(ref this.m_FeatureStatusChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
        }
        /// <summary>
        /// Represents the NSS Server control mode changed event
        /// </summary>
        /// This event is fired accompanied by the ControlModeChanged property change
        /// <seealso cref="NSSModel.NSSServer.CurrentControlMode"/>
        /// <seealso cref="NSSModel.NSSServer.ControlModeChangedEventHandler"/>
        /// <seealso cref="NSSModel.NSSMode"/>
        public event ControlModeChangedEventHandler ControlModeChanged
        {
            add
            {
                ControlModeChangedEventHandler handler1;
                ControlModeChangedEventHandler handler2 = this.m_ControlModeChanged;
                do
                {
                    handler1 = handler2;
                    ControlModeChangedEventHandler handler3 = (ControlModeChangedEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<ControlModeChangedEventHandler>(ref this.m_ControlModeChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
            remove
            {
                ControlModeChangedEventHandler handler1;
                ControlModeChangedEventHandler handler2 = this.m_ControlModeChanged;
                do
                {
                    handler1 = handler2;
                    ControlModeChangedEventHandler handler3 = (ControlModeChangedEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<ControlModeChangedEventHandler>(ref this.m_ControlModeChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
        }
        /// <summary>
        /// Represents the Joiners List Changed event
        /// </summary>
        public event JoinersChangedEventHandler JoinersChanged
        {
            add
            {
                JoinersChangedEventHandler handler1;
                JoinersChangedEventHandler handler2 = this.m_JoinersChanged;
                do
                {
                    handler1 = handler2;
                    JoinersChangedEventHandler handler3 = (JoinersChangedEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<JoinersChangedEventHandler>(ref this.m_JoinersChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
            remove
            {
                JoinersChangedEventHandler handler1;
                JoinersChangedEventHandler handler2 = this.m_JoinersChanged;
                do
                {
                    handler1 = handler2;
                    JoinersChangedEventHandler handler3 = (JoinersChangedEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<JoinersChangedEventHandler>(ref this.m_JoinersChanged, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
        }
        /// <summary>
        /// Represents the NSS Server feature incoming event
        /// </summary>
        public event FeatureIncomingEventHandler FeatureIncoming
        {
            add
            {
                FeatureIncomingEventHandler handler1;
                FeatureIncomingEventHandler handler2 = this.m_FeatureIncoming;
                do
                {
                    handler1 = handler2;
                    FeatureIncomingEventHandler handler3 = (FeatureIncomingEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<FeatureIncomingEventHandler>(ref this.m_FeatureIncoming, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
            remove
            {
                FeatureIncomingEventHandler handler1;
                FeatureIncomingEventHandler handler2 = this.m_FeatureIncoming;
                do
                {
                    handler1 = handler2;
                    FeatureIncomingEventHandler handler3 = (FeatureIncomingEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<FeatureIncomingEventHandler>(ref this.m_FeatureIncoming, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
        }
        /// <summary>
        /// Represents the NSS Server feature incoming event for the binding joiner
        /// </summary>
        public event FeatureIncomingEventHandler JoinerFeatureIncoming
        {
            add
            {
                FeatureIncomingEventHandler handler1;
                FeatureIncomingEventHandler handler2 = this.m_JoinerFeatureIncoming;
                do
                {
                    handler1 = handler2;
                    FeatureIncomingEventHandler handler3 = (FeatureIncomingEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<FeatureIncomingEventHandler>(ref this.m_JoinerFeatureIncoming, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
            remove
            {
                FeatureIncomingEventHandler handler1;
                FeatureIncomingEventHandler handler2 = this.m_JoinerFeatureIncoming;
                do
                {
                    handler1 = handler2;
                    FeatureIncomingEventHandler handler3 = (FeatureIncomingEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<FeatureIncomingEventHandler>(ref this.m_JoinerFeatureIncoming, handler3, handler1);
                } while ((object)handler2 != (object)handler1);
            }
        }
        /*****************Event Section -  End *********************/


        /*****************Operation Section - Start *********************/
        /// <summary>
        /// This fuction log into the NSS server
        /// </summary>
        /// <param name="record">Reference to the logging record. using such interface <see cref="BelongingsRecordManaged"/></param>
        /// <returns>NSS model error codes</returns>
        public PMPlayerError Login(BelongingsRecordManaged record)
        {
            // check if connection status is disconnect first
            if (m_ConnectStatus != (int)NSSModel.ConnectStatus.kDisconnect)
            {
                return PMPlayerError.ERR_PMPLAYER_CONNECT_HAS_BEGIN;
            }

            // begin connection here
            PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;

            // Login overwrites the caller's port and wanted feature with fixed values, so whatever
            // the caller set for these is ignored.
            record.m_bValid = true;
            record.m_Port = 6618;
            
            record.m_WantedFeature = 128;

            // The status moves to kConnecting before the connect attempt and back to kDisconnect
            // on failure, so listeners always see a pair of changes.
            ConnectStatus = (int)NSSModel.ConnectStatus.kConnecting;

            // Mode and admin flag are cleared before connecting, so a failed login does not keep
            // the role from an earlier session.
            CurrentControlMode = (int)NSSMode.kNormal;
            isAdm = false;

            PMPBCManaged pmpbc = null;

            PMPlayerError ret = player.Connect(record, "PBC_ConferenceService", ref pmpbc);
            if (ret != PMPlayerError.ERR_NOERROR)
            {
                ConnectStatus = (int)NSSModel.ConnectStatus.kDisconnect;
                return ret;
            }

            m_CSPBC = pmpbc;

            m_CSPBC.SetGUIDelegate(this);
            m_hCSPBC = m_CSPBC.GetHandle();
            m_CurrentLoginRecord = record;
            // update connect state

            m_LastLoginRecord = record;
            
            CommandManagerManaged cmdManager = player.GetCommandManager();
    
            string adminIsExist = "IsAdminExist";
            /// <SUMMARY>
            /// <para>track whether the server is connected to the admin or running as a normal mode(not presentation).</para>
            /// <para>return type of the "IsAdminExist" param is string.</para>
            /// <SUMMARY>
            m_bWorkingAdmExist = false;

            // Servers at version 1.0 or later report an admin through a property read at once.
            // Older servers are asked with a command whose reply arrives in
            // OnCheckAdminExistReturn.
            if (record.IsVersionGreaterThan_EqualTo(1, 0))
            {
                object adminFlag = false;
                m_CSPBC.GetProperty(adminIsExist, ref adminFlag);
                if ((bool)adminFlag)
                    m_bWorkingAdmExist = true;
            }
            else
            {
                Dictionary<string, object> inData = new Dictionary<string, Object>();
                int issueResult = m_CommandAssistant.IssueTo(m_CSPBC, "CheckAdminExist", inData, OnCheckAdminExistReturn, 0, true, false);
                if (issueResult != PM.PLAYER_NOERROR)
                {
                    System.Console.WriteLine("issue command check admin exist failed!!!");
                }
            }
            
            // With an older server the reply may not have arrived yet, so m_bWorkingAdmExist can
            // still be false here and the mode then starts as kNormal.
            if (m_bWorkingAdmExist)
            {
                // A presenter already exists, so this client joins in conference control but never
                // as admin.
                CurrentControlMode = (int)NSSMode.kConfControl;
                isAdm = false;
            }
            else
            {
                CurrentControlMode = (int)NSSMode.kNormal;
                isAdm = false;
            }

            // setup the login handlers
            cmdHandleChangeToConfCtrl = cmdManager.AddCommandHandler("ChangeToConfCtrl", OnChangeToConfCtrl);
            cmdHandleChangeToNormal = cmdManager.AddCommandHandler("ChangeToNormal", OnChangeToNormal);
            
            // The feature is reset before the status becomes kConnected. Logout needs kStopped, so
            // listeners reacting to the connect event see a consistent state.
            FeatureStatus = (int)NSSModel.FeatureStatus.kStopped;
            ConnectStatus = (int)NSSModel.ConnectStatus.kConnected;

            return PMPlayerError.ERR_NOERROR;
        }

        /// <summary>
        /// Relogin to the last NSS server.
        /// </summary>
        /// <returns>NSS model error codes</returns>
        public PMPlayerError Relogin()
        {
            // Relogin fails when no Login has ever succeeded, because only a successful Login
            // stores the record.
            if (m_LastLoginRecord == null)
                return PMPlayerError.ERR_PMPLAYER_NULL_INPUT_VALUE;

            return Login(m_LastLoginRecord);
        }

        private AutoResetEvent m_LogoutCompleteEvent = new AutoResetEvent(false);
        private BelongingsRecordManaged m_CurrentLoginRecord = null;
        private BelongingsRecordManaged m_LastLoginRecord = null;

        /// <summary>
        /// This function logout the current log in NSS server
        /// </summary>
        /// This function use its own log-off mechanism, or using NSSServer.ConnectStatusChanged event.
        /// Besides, assure the feature is stopped before calling this function. Otherwise this function 
        /// would not perform any operation
        /// <SEEALSO cref="NSSServer.Login"/>
        /// <SEEALSO cref="NSSServer.ConnectStatusChanged"/>
        /// <SEEALSO cref="NSSModel.FeatureStatus"/>
        /// <SEEALSO cref="NSSModel.NSSServer.FeatureStatusChanged"/>
        public void Logout()
        {
            // first make sure connction is connected
            if (m_ConnectStatus != (int)NSSModel.ConnectStatus.kConnected)
            {
                return;
            }

            // make sure feature is stopped
            if (m_FeatureStatue != (int)NSSModel.FeatureStatus.kStopped)
            {
                return;
            }

            // Must be set before Disconnect, because OnPBCStatusChanged reads this status to tell
            // a requested logout from a dropped connection.
            ConnectStatus = (int)NSSModel.ConnectStatus.kDisconnecting;
                
            PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;
            
            player.Disconnect(m_CSPBC);
            // Blocks with no timeout until OnPBCStatusChanged reports the PBC stopped while the
            // status is kDisconnecting. If that callback never comes, this call never returns.
            m_LogoutCompleteEvent.WaitOne();
            
            // The cleanup runs on the calling thread here, not through the dispatcher, because
            // OnPBCStatusChanged skips its own cleanup while the status is kDisconnecting.
            execSetOutContextInGUIThread();
            // Relogin reuses this record after a normal logout.
            m_LastLoginRecord = m_CurrentLoginRecord;
            m_CurrentLoginRecord = null;
        }

        public BelongingsRecordManaged GetCurrentLoginRecord()
        {
            return m_CurrentLoginRecord;
        }

        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        /// <summary>
        /// This function clear the NSS server control mode to the administator
        /// </summary>
        /// <param name="UserName">The username for the administator, it will be very useful when multi admin supported or in a log check circumstance</param>
        /// <param name="Pwd">The password for the administrator, if the system does not allow multi login, the password is needed.</param>
        /// <returns>NSS model error codes</returns>
        public int EnableConferenceControl(string UserName, string Pwd)
        {
            // check if the server control mode is normal
            if (m_CurrentControlMode != (int)NSSMode.kNormal)
            {
                // if client is administrator, returns 0
                if (isAdm)
                    return ERROR.RET_SUCCESS;
                else
                    return ERROR.ERROR_INVALID_REQUEST;
            }

            // now, double-check
            // present the switch process and request
            Dictionary<string, object> inData = new Dictionary<string, Object>();
            inData["RoleType"] = 2; // presenter
            inData["UserName"] = UserName;
            inData["Password"] = Pwd;

            // Reset first so a stale result from an earlier call cannot pass as this one's answer.
            m_WorkingCallError = ERROR.ERROR_UNINIT;
            if (!m_CSPBC.Command("PM_PBC_CMD_Set_Attributes", inData, OnSetAttrReturn)) {
                return ERROR.ERROR_INVALID_REQUEST;
            }
            // Waits with no timeout for OnSetAttrReturn to set m_CMDReturnEvent and fill
            // m_WorkingCallError. Only one such call may be outstanding at a time, because they
            // all share that event and field.
            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);

            // Any negative code, including ERROR_FIRST_AUTH set by OnSetAttrReturn, rejects the
            // switch before any presenter handlers are registered.
            if (m_WorkingCallError < ERROR.RET_SUCCESS) {
                return m_WorkingCallError;
            }

            CommandManagerManaged cmdManager = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            cmdHandleAddJoiner = cmdManager.AddCommandHandler("AddJoiner", OnAddJoiner);
            cmdHandleRemoveJoiner = cmdManager.AddCommandHandler("RemoveJoiner", OnRemoveJoiner);
            cmdHandleUpdateAdmUIPlay = cmdManager.AddCommandHandler("UpdateAdmUIPlay", OnUpdateAdmUIPlay);
            cmdHandleUpdateAdmUIStop = cmdManager.AddCommandHandler("UpdateAdmUIStop", OnUpdateAdmUIStop);

            // at this stage, heanforward, the client
            // is taking the presenter role
            // mark the current processing joiner client is admin
            isAdm = true;
            m_Joiners.Clear();
            m_Self = null;

            Dictionary<string, object> inData2 = new Dictionary<string, Object>();

            // The joiner list comes back in pieces through OnReturnGetJoinerList, so m_Joiners
            // must be cleared before the command is issued, not after.
            int issueResult = m_CommandAssistant.IssueTo(m_CSPBC, "GetJoinerList", inData2, OnReturnGetJoinerList, 0, true, false);
            if (issueResult != PM.PLAYER_NOERROR)
            {
                System.Console.WriteLine("issue command failed!!!");
                inData = new Dictionary<string, Object>();
                inData["RoleType"] = 1; // joiner
                if (!m_CSPBC.Command("PM_PBC_CMD_Set_Attributes", inData, OnSetAttrReturn)) {
                    return ERROR.ERROR_INVALID_REQUEST;
                }
                NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                if (m_WorkingCallError < ERROR.RET_SUCCESS) {
                    return m_WorkingCallError;
                }

                // remove the handlers
                cmdManager = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();

                if (cmdHandleAddJoiner != null){
                    cmdManager.RemoveCommandHandler("AddJoiner", cmdHandleAddJoiner);
                    cmdHandleAddJoiner = null;
                }
                if(cmdHandleRemoveJoiner != null) {
                    cmdManager.RemoveCommandHandler("RemoveJoiner", cmdHandleRemoveJoiner);
                    cmdHandleRemoveJoiner = null;
                }
                if(cmdHandleUpdateAdmUIPlay != null) {
                    cmdManager.RemoveCommandHandler("UpdateAdmUIPlay", cmdHandleUpdateAdmUIPlay);
                    cmdHandleUpdateAdmUIPlay = null;
                }
                if(cmdHandleUpdateAdmUIStop != null) {
                    cmdManager.RemoveCommandHandler("UpdateAdmUIStop", cmdHandleUpdateAdmUIStop);
                    cmdHandleUpdateAdmUIStop = null;
                }
                // clear the member value
                m_Joiners.Clear();
                m_Self = null;
                isAdm = false;
                return ERROR.ERROR_INVALID_REQUEST;
            }

            // The mode changes only after the role change and the list request both succeed, so
            // ControlModeChanged listeners never see a half-finished switch.
            CurrentControlMode = (int)NSSMode.kConfControl;
            return m_WorkingCallError;
        }
        /// <summary>
        /// This function abord the adminstrator privilege control mode
        /// </summary>
        /// <returns>NSS model error codes</returns>
        public int DisableConferenceControl()
        {
            // first,check if current mode is conf control mode		
            if (m_CurrentControlMode != (int)NSSMode.kConfControl)
                return ERROR.ERROR_INVALID_REQUEST;

            // now, double-check
            // present the switch process and request

            Dictionary<string, object> inData = new Dictionary<string, Object>();
            inData["RoleType"] = 1; // joiner
            if (!m_CSPBC.Command("PM_PBC_CMD_Set_Attributes", inData, OnSetAttrReturn)) {
                return ERROR.ERROR_INVALID_REQUEST;
            }
            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
            // If the server refuses the joiner role, the presenter handlers and the joiner list
            // stay in place and the mode stays kConfControl.
            if (m_WorkingCallError < ERROR.RET_SUCCESS) {
                return m_WorkingCallError;
            }
 
            // At this stage, the client has been in the joiner role
            // Remove the handlers
            CommandManagerManaged cmdManager = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();

            if (cmdHandleAddJoiner != null) {
                cmdManager.RemoveCommandHandler("AddJoiner", cmdHandleAddJoiner);
                cmdHandleAddJoiner = null;
            } 
            if(cmdHandleRemoveJoiner != null) {
                cmdManager.RemoveCommandHandler("RemoveJoiner", cmdHandleRemoveJoiner);
                cmdHandleRemoveJoiner = null;
            }
            if(cmdHandleUpdateAdmUIPlay != null) {
                cmdManager.RemoveCommandHandler("UpdateAdmUIPlay", cmdHandleUpdateAdmUIPlay);
                cmdHandleUpdateAdmUIPlay = null;
            }
            if(cmdHandleUpdateAdmUIStop != null) {
                cmdManager.RemoveCommandHandler("UpdateAdmUIStop", cmdHandleUpdateAdmUIStop);
                cmdHandleUpdateAdmUIStop = null;
            }
            // clear the member value
            m_Joiners.Clear();
            m_Self = null;
            isAdm = false;

            // mark the server control mode NSSMode.kNormal
            CurrentControlMode = (int)NSSMode.kNormal;
            
            return m_WorkingCallError;
        }

        /// <summary>
        /// This function changes the current administrator password
        /// </summary>
        ///<param name="oldPassword">the current admin password</param>
        ///<param name="newPassword">the password to be set</param>
        /// <returns>NSS model error codes</returns>
        public int ChangeAdminPassword(string oldPassword, string newPassword)
        {
            // first, check doing command is just the password changing
            Dictionary<string, object> inData = new Dictionary<string, object>();
            inData["Password"] = newPassword;

            // Only the new password is sent; oldPassword is not checked or sent. Success here
            // means only that the command was issued.
            int issueResult = m_CommandAssistant.IssueTo(m_CSPBC, "SetAdminPassword", inData, 0, false, false);

            if (issueResult == PM.PLAYER_NOERROR)
            {
                return ERROR.RET_SUCCESS;
            }
            return ERROR.ERROR_INVALID_REQUEST;
        }

        /// <summary>
        /// This function clear all the password to be empty, enables the circumstance when the administrator forget the password.
        /// </summary>
        /// <returns>NSS model error codes</returns>
        public int ResetAdminPassword()
        {
            // first, check doing command is just the password changing
            Dictionary<string, object> inData = new Dictionary<string, object>();

            // The command carries no data; success means only that the command was issued.
            int issueResult = m_CommandAssistant.IssueTo(m_CSPBC, "ResetAdminPassword", inData, 0, false, false);

            if (issueResult == PM.PLAYER_NOERROR)
            {
                return ERROR.RET_SUCCESS;
            }
            return ERROR.ERROR_INVALID_REQUEST;
        }

        /// <summary>
        /// This function start a feature using default options
        /// </summary>
        /// <param name="Feature">Reference to the feature to start using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <returns>NSS model error codes</returns>
        /// <exception cref="NSSModel.NSSServerError">NSSServerError is thrown if the CS video is invalid(the CS video is in screen sharing now).</exception>
        public int StartFeature(NSSFeature Feature)
        {
            return StartFeature(Feature, null);
        }

        /// <summary>
        /// This function start a feature with various options
        /// </summary>
        /// <param name="Feature">Reference to the feature to start using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <param name="Options">additional options to pass in which controls detail behavior of the core feature such as screen dimension. Currently only internally used</param>
        /// <returns>NSS model error codes</returns>
        /// <exception cref="NSSModel.NSSServerError">NSSServerError is thrown if the CS video is invalid(the CS video is in screen sharing now).</exception>
        public int StartFeature(NSSFeature Feature, Dictionary<string, Object> Options)
        {
            if (m_CSPBC == null)
            {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            if (m_FeatureStatue != (int)NSSModel.FeatureStatus.kStopped)
            {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            // In normal mode any client may share. In conference control only the admin may start,
            // and other clients get ERROR_INVALID_REQUEST.
            if (m_CurrentControlMode == (int)NSSMode.kNormal) {
                return StartFeatureSelf(Feature, Options);
            }

            if (isAdm) {
		        return StartFeatureSelf(Feature, Options);
            }
            return ERROR.ERROR_INVALID_REQUEST;
        }

        /// <summary>
        /// This function stop a feature
        /// </summary>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <returns>NSS model error codes</returns>
        /// <exception cref="NSSModel.NSSServerError">NSSServerError is thrown if the CS video is invalid.</exception>
        public int StopFeature(NSSFeature Feature)
        {
            // With no connection, or nothing running or suspended, stopping counts as success, so
            // calling it twice does not fail.
            if (m_CSPBC == null)
            {
                return ERROR.RET_SUCCESS;
            }
            
            if ( (m_FeatureStatue != (int)NSSModel.FeatureStatus.kRunning) && (m_FeatureStatue != (int)NSSModel.FeatureStatus.kSuspend) ) {
		        return ERROR.RET_SUCCESS;
            }

            if ( m_CurrentControlMode == (int)NSSMode.kNormal) {
                return StopFeatureSelf(Feature);
            }

            if (isAdm) {
                // such interface is designed to stop self only
                return StopFeatureSelf(Feature);
            }
            else {
                return StopFeatureSelf(Feature);
            }
        }

        /// <summary>
        /// This function suspend a feature
        /// </summary>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <returns>NSS model error codes</returns>
        /// <exception cref="NSSModel.NSSServerError">NSSServerError is thrown if the feature is not a valid running one or if the CS video is invalid.</exception>
        public int SuspendFeature(NSSFeature Feature)
        {
            if (m_CSPBC == null) {
                return ERROR.RET_SUCCESS;
            }

            // The feature must be the same object as the current one, not just the same kind.
            if (m_CurrentFeature != Feature) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }
            
            // Suspending while already suspended succeeds without sending anything; any other
            // state apart from running is rejected.
            if ( m_FeatureStatue == (int)NSSModel.FeatureStatus.kSuspend) {
                return ERROR.RET_SUCCESS; 
            }
            
            if ( m_FeatureStatue != (int)NSSModel.FeatureStatus.kRunning) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }


            if ( m_CurrentControlMode == (int)NSSMode.kNormal) {
                return SuspendFeatureSelf(Feature);
            } 

            if (isAdm == true) {
                // such interface is designed to stop self only
                return SuspendFeatureSelf(Feature);

            } else {
                return SuspendFeatureSelf(Feature);
            }
        }

        /// <summary>
        /// This function resume a feature
        /// </summary>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <returns>NSSModelerror codes.</returns>
        /// <exception cref="NSSModel.NSSServerError">NSSServerError is thrown if the feature is not a valid suspended one or if the CS video is invalid.</exception>
        public int ResumeFeature(NSSFeature Feature)
        {
            if (m_CSPBC == null){
                return ERROR.RET_SUCCESS;
            }

            if ( CurrentFeature != Feature) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }
            
            // Resuming while running succeeds without sending anything, like suspend.
            if (m_FeatureStatue == (int)NSSModel.FeatureStatus.kRunning) {
                return ERROR.RET_SUCCESS; 
            }
            
            if (m_FeatureStatue != (int)NSSModel.FeatureStatus.kSuspend) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }

            if (m_CurrentControlMode == (int)NSSMode.kNormal) {
                return ResumeFeatureSelf(Feature);
            } 
            
            if (isAdm) {  
                //OK, start feature on server self      
                return ResumeFeatureSelf(Feature);
            }
            else {
                return ResumeFeatureSelf(Feature);
            }
        }

        /// <summary>
        /// This function change the streaming mode
        /// </summary>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <param name="mode">The PM streaming attribute</param>
        /// <returns>NSSModelerror codes.</returns>
        public int ChangeStreamMode(NSSFeature Feature, PMStream_AttributeSet mode)
        {
            if (m_CSPBC == null) {
                return ERROR.RET_SUCCESS;
            }

            if ( CurrentFeature != Feature) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }
            
            if (m_FeatureStatue != (int)NSSModel.FeatureStatus.kRunning) {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            // The feature is notified of a restart before the command is sent, even if the send
            // then fails.
            CurrentFeature.OnFeatureRestart();

            Dictionary<string, object> inData = new Dictionary<string, Object>();
            // The stream mode goes over the wire as its integer value.
            inData["Mode"] = (int)mode;
            inData["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);

            // OK, change on server self    
            bool result = m_CSPBC.Command("PM_PBC_CMD_Set_StreamMode", inData, OnSetModeReturn);
            // The result shows only that the command was sent; the server's answer goes to
            // OnSetModeReturn, which ignores it.
            if (result) {
                return ERROR.RET_SUCCESS;
            }
            return ERROR.ERROR_INVALID_REQUEST;
        }

        /// <summary>
        /// This function change the video dimension
        /// </summary>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <param name="Width">The requested new screen width to capture/display.</param>
        /// <param name="Height">The requested new screen height to capture/display.</param>
        /// <returns>NSSModelerror codes.</returns>
        public int ChangeVideoDimension(NSSFeature Feature, int Width, int Height)
        {
            if (m_CSPBC == null){
                return ERROR.RET_SUCCESS;
            }

            if (CurrentFeature != Feature) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }
            
            if (m_FeatureStatue != (int)NSSModel.FeatureStatus.kRunning) {
                return ERROR.ERROR_INVALID_REQUEST; 
            }
            
            CurrentFeature.OnFeatureRestart();

            Dictionary<string, Object> inData = new Dictionary<string, Object>();
            // A dimension change uses the same command as a stream-mode change, with
            // kPMStream_VideoDimension as the mode and Width and Height added.
            inData["Mode"] = (int)PMStream_AttributeSet.kPMStream_VideoDimension;
            inData["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);
            inData["Width"] = Width;
            inData["Height"] = Height;

            // OK, change on server self    
            bool result = m_CSPBC.Command("PM_PBC_CMD_Set_StreamMode", inData, OnSetModeReturn);
            if (result) {
                return ERROR.RET_SUCCESS;
            }
            return ERROR.ERROR_INVALID_REQUEST;
        }

        // method for the administrator only

        /// <summary>
        /// This function start a joiner's feature for the administrator.
        /// </summary>
        /// <param name="Joiner">The joiner's object to perform the operation</param>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <returns>NSS model error codes</returns>
        public int StartJoinerFeature(NSSJoiner Joiner, NSSFeature Feature)
        {
            return StartJoinerFeature(Joiner, Feature, null);
        }

        /// <summary>
        /// This function start a joiner's feature for the administrator with options
        /// </summary>
        /// <param name="Joiner">The joiner's object to perform the operation</param>
        /// <param name="Feature">Reference to the feature to stop using the type in <SEEALSO cref="NSSModel.NSSFeature"/></param>
        /// <param name="Options">additional options to pass in which controls detail behavior of the core feature such as screen dimension. Currently only internal used</param>
        /// <returns>NSS model error codes</returns>
        public int StartJoinerFeature(NSSJoiner Joiner, NSSFeature Feature, Dictionary<string, Object> Options)
        {
            if (m_CSPBC == null)
            {
                return ERROR.ERROR_INVALID_REQUEST;
            }
            
            if (m_CurrentControlMode != (int)NSSMode.kConfControl) {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            if (isAdm == false) {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            // The Joiner argument is used only for its id; the stored object is the one acted on.
            // An id not in the list leaves m_WorkingJoiner null and is reported by the null
            // check.
            m_WorkingJoiner = m_Joiners.ContainsKey(Joiner.JoinerID) ? (NSSJoiner)(m_Joiners[Joiner.JoinerID]) : null;

            if (m_WorkingJoiner == null)
                return ERROR.ERROR_INVALID_JOINERS;

            // m_WorkingJoiner is set only while the start runs, so CancelOperation can reach that
            // joiner during it.
            int ret = m_WorkingJoiner.StartFeature(Feature, Options);

            m_WorkingJoiner = null;

            return ret;
        }

        /// <summary>
        /// This function stop a joiner's feature for the administrator
        /// </summary>
        /// <param name="Joiner">The joiner's object to perform the operation</param>
        /// <param name="Feature">The feature to stop.</param>
        /// <returns>NSS model error codes</returns>
        public int StopJoinerFeature(NSSJoiner Joiner, NSSFeature Feature)
        {
            if (m_CSPBC == null)
            {
                return ERROR.ERROR_INVALID_REQUEST;
            }
            
            if (m_CurrentControlMode != (int)NSSMode.kConfControl) {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            if (isAdm == false) {
                return ERROR.ERROR_INVALID_REQUEST;
            }

            m_WorkingJoiner = m_Joiners.ContainsKey(Joiner.JoinerID) ? (NSSJoiner)(m_Joiners[Joiner.JoinerID]) : null;

            if (m_WorkingJoiner == null)
                return ERROR.ERROR_INVALID_JOINERS;

            // As in the start path, m_WorkingJoiner is set only while the stop runs.
            int ret = m_WorkingJoiner.StopFeature(Feature);

            m_WorkingJoiner = null;

            return ret;
        }

        private NSSJoiner m_WorkingJoiner = null;
	    private int m_OperationError;

        /// <summary>
        /// This function cancel the current operation
        /// </summary>
        /// <param name="errorCode">The error code to cancel with</param>
        public void CancelOperation(int errorCode) {
            
	        // A cancel goes to the joiner whose operation is running. Otherwise it is stored for
	        // StartFeatureSelf or StopFeatureSelf to check after their callbacks.
	        if (m_WorkingJoiner != null) {
		        m_WorkingJoiner.CancelOperation(errorCode);
	        } else {
		        m_OperationError = errorCode;
            }
        }

        /// <summary>
        /// IPMPBCGUIDelegate member
        /// </summary>
        public bool CanFeatureStart(string FeatureName)
	    {
		    return true;
	    }

        /// <summary>
        /// IPMPBCGUIDelegate member
        /// </summary>
        public void BeforeFeatureStart(string FeatureName, object FeatureHandle)
	    {
            // Only screen mirroring is tracked; other features reaching this delegate are ignored.
            if(NSSFeature.TranslateFeatureName(FeatureName) != NSSFeature.FeatureID.kNSSServer_Feature_ScreenMirror)
		        return ;

            if (CurrentFeature != null) {
                CurrentFeature.OnFeatureStart();
            }
	    }

        /// <summary>
        /// IPMPBCGUIDelegate member
        /// </summary>
        public void OnFeatureStatusChanged(string FeatureName, Object FeatureHandle, int State, Dictionary<string, Object> Info)
	    {
	        // PBC callbacks can come off the GUI thread. Every state change is marshalled with
	        // Invoke, which blocks until the GUI thread has handled it, so the status events are
	        // raised on the GUI thread.
	        switch (State)
	        {
	        case PM.OBJECT_STATUS_RUNNING:

			    // Without a WPF Application there is no dispatcher, so the running state is never
			    // recorded.
			    if(Application.Current == null)
				    return ;

                Dispatcher dp = Application.Current.Dispatcher;
         
                SetFeatureRunningContextInGUIThread setSSRunning = new SetFeatureRunningContextInGUIThread(execSetScreenMirroringContextInGUIThread);
                dp.Invoke(setSSRunning, FeatureName, FeatureHandle, Info);

	            break;

	        case PM.OBJECT_STATUS_STOPPED:

			    // Stop and suspend apply only to the feature handle claimed when it ran. A stop
			    // arriving before any run is ignored, because m_hFeatureDT is still null.
			    if(m_hFeatureDT == null || m_hFeatureDT.Equals(FeatureHandle) == false)
				    return ;
                
                if (Application.Current == null)
                    return;

                dp = Application.Current.Dispatcher;
                SetFeatureStoppedContextInGUIThread setSSStop = new SetFeatureStoppedContextInGUIThread(execSetScreenMirrorStoppedContextInGUIThread);
                dp.Invoke(setSSStop, FeatureName, FeatureHandle);
	            break;
	            
	        case PM.OBJECT_STATUS_SUSPEND:

			    if(m_hFeatureDT == null || m_hFeatureDT.Equals(FeatureHandle) == false)
				    return ;
                
                if (Application.Current == null)
                    return;

                dp = Application.Current.Dispatcher;
                SetFeatureSuspendContextInGUIThread setSSSuspend = new SetFeatureSuspendContextInGUIThread(execSetScreenSuspendContextInGUIThread);
                dp.Invoke(setSSSuspend, FeatureName, FeatureHandle);
                break;

	        default:
		        break;
	        }
	    }

        /// <summary>
        /// IPMPBCGUIDelegate member
        /// </summary> 
        public void OnPBCStatusChanged(Object PBCHandle, int State, Dictionary<string, Object> Info)
        {
            // Callbacks arrive for every PBC the player owns; only the one from Login is handled
            // here. After a logout has cleared m_hCSPBC this call would throw, so it relies on no
            // further callbacks for a released handle.
            if(m_hCSPBC.Equals(PBCHandle) == false)
			    return ;
	       
		    switch (State)
		    {
		        case PM.OBJECT_STATUS_STOPPED:
            
                    // During Logout the calling thread is blocked on m_LogoutCompleteEvent, so the
                    // stop is only signalled here and Logout runs the cleanup itself. Dispatching
                    // to the GUI thread at this point could deadlock when Logout was called from
                    // that thread.
                    if (m_ConnectStatus == (int)NSSModel.ConnectStatus.kDisconnecting) {
                        m_LogoutCompleteEvent.Set();
                        break;
                    }

                    // A stop that is not part of Logout means the server dropped the connection,
                    // so the disconnected state is set up on the GUI thread instead.
                    if (Application.Current != null) {
                        Dispatcher dp = Application.Current.Dispatcher;
                        SetOutContextInGUIThread resetSSOut = new SetOutContextInGUIThread(execSetOutContextInGUIThread);
                        dp.Invoke(resetSSOut);
                    }
		            break;
		        default:
			        break;
		    }
	    }
        /*****************Operation Section - End *********************/

        private int StartFeatureSelf(NSSFeature Feature, Dictionary<string, Object> Options)
        {
            //OK, start feature on server self
            // first, we should do some prepare-work
            System.Console.WriteLine("StartFeatureSelf enter!!!");
            int err;

            Dictionary<string, object> inData = new Dictionary<string, Object>();    
            inData["JobName"] = "NS_CMD_Transfer";
            inData["NextName"] = DraveRia.InitWindow.HostName;
		    inData["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);   // conversion needed

            if (Options != null) {
                foreach (KeyValuePair<string, object> kvp in Options) 
                {
                    inData.Add(kvp.Key, kvp.Value);
                }
                
            }

		    // CancelOperation may set m_OperationError while the FeatureStatus and OnFeatureStart
		    // callbacks run. It is reset before each step so that a cancel can be detected after
		    // each one.
		    m_OperationError = ERROR.RET_SUCCESS;

            FeatureStatus = (int)NSSModel.FeatureStatus.kInitiating;
		    // A FeatureStatusChanged listener may call CancelOperation with a code; the start then
		    // ends here, before any job is issued.
		    if (m_OperationError != ERROR.RET_SUCCESS) { //error occured
                err = m_OperationError;
            }
            else
            {
                CurrentFeature = Feature;

                // to identify the handle of current working feature object
			    m_hFeatureDT = null;
			    m_OperationError = ERROR.RET_SUCCESS;

                CurrentFeature.m_nSSServer = this;
                CurrentFeature.OnFeatureStart();
                if (m_OperationError != ERROR.RET_SUCCESS) { //error occured
                    err = m_OperationError;
                }
                else
                {
                    if(m_pWorkingJob != null)
                    {
                        m_pWorkingJob = null;
                    }
                    // The job is issued last, after the status and feature are set, so the running
                    // callback finds CurrentFeature already set. The final 20 is passed only to
                    // this start job.
                    err = m_CommandAssistant.IssueJobTo(m_CSPBC, "NS_CMD_Transfer",
                        inData, ref m_pWorkingJob, true, false, 20);
                }
            }

            // On any failure the feature is unbound and the status goes back to kStopped, so a new
            // StartFeature can be tried.
            if (err != ERROR.RET_SUCCESS) {
                //feature start failed, reset the current feature to null
                if (CurrentFeature != null) {
                    CurrentFeature.m_nSSServer = null;
                }
                CurrentFeature = null;
                FeatureStatus = (int)NSSModel.FeatureStatus.kStopped;
            }

            return err;
        }
        
        private int StopFeatureSelf(NSSFeature Feature)
        {
            int ret = ERROR.RET_SUCCESS;

            // Kept so a failed stop can restore kRunning or kSuspend, not leave the feature stuck
            // in kEnding.
            int orgStatus = m_FeatureStatue;

            Dictionary<string, object> inData = new Dictionary<string, Object>();
            inData["JobName"] = "NSS_CMD_StopFeature";  // decide the job name here
            inData["JoinerID"] = DraveRia.InitWindow.HostName;
            inData["Requester"] = DraveRia.InitWindow.HostName;
            inData["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);

		    m_OperationError = ERROR.RET_SUCCESS;

            FeatureStatus = (int)NSSModel.FeatureStatus.kEnding;
            // This uses m_CurrentFeature rather than the Feature argument. StopFeature only
            // reaches here while running or suspended, and then m_CurrentFeature is set.
            m_CurrentFeature.OnFeatureStop();
		    if (m_OperationError != ERROR.RET_SUCCESS) { //error occured
			    ret = m_OperationError;
            }
            else
            {
                if(m_pWorkingJob != null)
                {
				    // the job may complete before the IssueStopFeature
                    m_pWorkingJob = null;
                }
                ret = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_StopFeature",
                    inData, ref m_pWorkingJob, true, false);
            }

            if (ret != ERROR.RET_SUCCESS) {
                // The status is only restored when the stop request fails. When it succeeds, it
                // stays at kEnding until the stopped callback sets kStopped.
                FeatureStatus = orgStatus; //Reset the original status here
            }

            return ret;
        }
          
        private int SuspendFeatureSelf(NSSFeature Feature)
        {
            Dictionary<string, object> inData = new Dictionary<string, Object>();
            inData["JobName"] = "NSS_CMD_SuspendFeature";  // decide the job name here
            inData["JoinerID"] = DraveRia.InitWindow.HostName;
            inData["Requester"] = DraveRia.InitWindow.HostName;
            inData["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);

            // Only one job is tracked at a time, so the reference to any earlier job is dropped
            // before the new one is issued.
            if(m_pWorkingJob != null)
            {
				// the job may complete before the IssueStopFeature
                m_pWorkingJob = null;
            }
            int ret = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_SuspendFeature",
                inData, ref m_pWorkingJob, true, false);
            return ret;
        }

        private int ResumeFeatureSelf(NSSFeature Feature)
        {
            Dictionary<string, object> inData = new Dictionary<string, Object>();
            inData["JobName"] = "NSS_CMD_ResumeFeature";  // decide the job name here
            inData["JoinerID"] = DraveRia.InitWindow.HostName;
            inData["Requester"] = DraveRia.InitWindow.HostName;
            inData["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);  // conversion needed

            if(m_pWorkingJob != null)
            {
				// the job may complete before the IssueStopFeature
                m_pWorkingJob = null;
            }
            int ret = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_ResumeFeature",
                inData, ref m_pWorkingJob, true, false);
            return ret;
        }

        private void OnCheckAdminExistReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            System.Console.WriteLine("Check Admin Exist return");
            // The reply must carry AdminExist as a boolean, or the cast throws.
            m_bWorkingAdmExist = (bool)InData["AdminExist"];
	    }

        private bool m_bWorkingAdmExist = false;

        private void OnChangeToConfCtrl(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
            if (Application.Current == null)
                return;

            Dispatcher dp = Application.Current.Dispatcher;
            SetModeContextInGUIThread setMode = new SetModeContextInGUIThread(execSetModeContextInGUIThread);
            // Another client took control, so this client is put in conference control without
            // admin rights.
            dp.Invoke(setMode, (int)NSSMode.kConfControl, false);
	    }
        private void OnChangeToNormal(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
            if (Application.Current == null)
                return;

            Dispatcher dp = Application.Current.Dispatcher;
            SetModeContextInGUIThread setMode = new SetModeContextInGUIThread(execSetModeContextInGUIThread);
            dp.Invoke(setMode, (int)NSSMode.kNormal, false);
	    }

        private delegate void SetModeContextInGUIThread(int controlMode, bool bAdm);
        /// <summary>
        /// Represents the export version of the <see cref="CurrentControlMode"/>.
        /// </summary>
        private void execSetModeContextInGUIThread(int controlMode, bool bAdm)
	    {
            CurrentControlMode = controlMode;
            isAdm = bAdm;
        }

        private delegate void SetOutContextInGUIThread();
        private void execSetOutContextInGUIThread()
        {
            // Releases any waits still pending in the command assistant, so a caller blocked on a
            // reply returns when the connection ends.
            m_CommandAssistant.CancelWait();

            // Every handler is removed and the PBC is dropped, so a later Login starts clean. This
            // is shared by Logout and a dropped connection.
            ConnectStatus = (int)NSSModel.ConnectStatus.kDisconnect;

            // remove all handlers
            CommandManagerManaged cmdManager = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();

            if (cmdHandleChangeToConfCtrl != null) {
                cmdManager.RemoveCommandHandler("ChangeToConfCtrl", cmdHandleChangeToConfCtrl);
                cmdHandleChangeToConfCtrl = null;
            }
            if(cmdHandleChangeToNormal != null) {
                cmdManager.RemoveCommandHandler("ChangeToNormal", cmdHandleChangeToNormal);
                cmdHandleChangeToNormal = null;
            }
            if(cmdHandleAddJoiner != null) {
                cmdManager.RemoveCommandHandler("AddJoiner", cmdHandleAddJoiner);
                cmdHandleAddJoiner = null;
            }
            if(cmdHandleRemoveJoiner != null){ 
                cmdManager.RemoveCommandHandler("RemoveJoiner", cmdHandleRemoveJoiner);
                cmdHandleRemoveJoiner = null;
            }
            if(cmdHandleUpdateAdmUIPlay != null) {
                cmdManager.RemoveCommandHandler("UpdateAdmUIPlay", cmdHandleUpdateAdmUIPlay);
                cmdHandleUpdateAdmUIPlay = null;
            }
            if(cmdHandleUpdateAdmUIStop != null) {
                cmdManager.RemoveCommandHandler("UpdateAdmUIStop", cmdHandleUpdateAdmUIStop);
                cmdHandleUpdateAdmUIStop = null;
            }
		

            if (m_CSPBC != null)
            {
                m_CSPBC = null;
                m_hCSPBC = null;
            }


            // clear all joiners' object
            m_Joiners.Clear();
        }

        private void execSetScreenMirroringContextInGUIThread(string FeatureName, Object hFeature, Dictionary<string, Object> info)
        {
		    // Once a handle is claimed, running callbacks for other handles are ignored.
		    if(m_hFeatureDT != null && m_hFeatureDT.Equals(hFeature) == false)
			    return ;

		    if(m_hFeatureDT == null)
		    {
			    // A run started from the server side, with no local StartFeature, asks
			    // FeatureIncoming listeners for a feature. If none supply one, a plain NSSFeature
			    // is made for the reported name.
			    if(m_CurrentFeature == null)
			    {
                    NSSFeature tmpFeature=null;
                    if (m_FeatureIncoming != null) {
                        m_FeatureIncoming(this, NSSFeature.TranslateFeatureName(FeatureName), ref tmpFeature);
                    }

				    if(tmpFeature == null) {
					    // failed to get the matched feature, just
					    // set a standard one
					    m_CurrentFeature = new NSSFeature(NSSFeature.TranslateFeatureName(FeatureName));
                        m_CurrentFeature.m_nSSServer = this;

				    }
                    else
                    {
                        m_CurrentFeature = tmpFeature;
                        m_CurrentFeature.m_nSSServer = this;
                    }
			    }


			    // The handle is claimed and OnFeatureDidStart runs only on the first running
			    // report. Later reports, such as after a resume, only set the status back to
			    // kRunning.
			    m_hFeatureDT = hFeature;
                m_CurrentFeature.OnFeatureDidStart();
            }

            FeatureStatus = (int)NSSModel.FeatureStatus.kRunning;
	    }

        private void execSetScreenMirrorStoppedContextInGUIThread(string FeatureName, Object hFeature)
        {
            if(m_CurrentFeature != null)
            {
                m_CurrentFeature.OnFeatureDidStop();
            }

		    // The handle and feature are cleared before the status changes, so listeners on
		    // kStopped can start a new feature that claims a fresh handle.
		    m_hFeatureDT = null;
            
            // This assumes CurrentFeature is still set; it is only null-checked above for
            // OnFeatureDidStop.
            CurrentFeature.m_nSSServer = null;
            CurrentFeature = null;
            FeatureStatus = (int)NSSModel.FeatureStatus.kStopped;
	    }

        private void execSetScreenSuspendContextInGUIThread(string FeatureName, Object hFeature)
        {
            FeatureStatus = (int)NSSModel.FeatureStatus.kSuspend;
        }

        //command handlers
	    private void OnSetAttrReturn(Dictionary<string,Object> InData, Dictionary<string,Object> OutData)
	    {
            System.Console.WriteLine("Set Attribute return");

            // ErrorCode must be present in every reply, or the cast throws before m_CMDReturnEvent
            // is set and the caller waits forever.
            m_WorkingCallError = (int)InData["ErrorCode"];

            // FirstAuth is an optional flag; when true it replaces the server code with
            // ERROR_FIRST_AUTH, so callers see it as a failure.
            if (InData.ContainsKey("FirstAuth") && (bool)InData["FirstAuth"])
            {
                m_WorkingCallError = ERROR.ERROR_FIRST_AUTH;
            }

            // This is set last, so the waiting caller reads m_WorkingCallError only after it holds
            // this reply.
            m_CMDReturnEvent.Set();
	    }
        /// <SUMMARY>
        /// Callback for PM_PBC_CMD_GET_JOINER_LIST
        /// this routine is possible becalled serval times
        /// every times just return some part of its inData
        /// </SUMMARY>
        /// <remarks>
        /// 预计后继的设计中GetJoinerList是唯一一个多次被调用的回码
        /// </remarks>
        /// 函数功能：当切换到会议控制模式的时候回码
        private void OnReturnGetJoinerList(Dictionary<string, Object> inData, Dictionary<string, Object> outData)
        {
            // An empty piece marks the end of the list.
            if (inData.Count == 0)
            {
                //reached the end of the joiner list
                return;
            }

            foreach (KeyValuePair<string, Object> kvp in inData)
            {
                //because this event may occur more than once. so we need check dont add the joiners repeatedly
                //every times in OnReturnGetJoinerList should be only one joiner added, because when OnReturnGetJoinerList occur
                //no event about add joiners will come

                System.Console.WriteLine("Key = {0}, Value = {1}", kvp.Key, kvp.Value);

                string joinerId = kvp.Value.ToString();
                // A new joiner object is made for each entry even when the id is known. m_Self and
                // the handler subscription then go to the new object, which may not be the one
                // held in m_Joiners.
                NSSJoiner pNewJoiner = new NSSJoiner(joinerId, m_CSPBC);

                if (m_Joiners.ContainsKey(joinerId) == false)
                {
                    m_Joiners.Add(joinerId, pNewJoiner);
                }
                // check if pNewJoiner is the one running on this PC
                if (joinerId == System.Net.Dns.GetHostName())
                {
                    m_Self = pNewJoiner;
                }
                pNewJoiner.FeatureIncoming += this.m_JoinerFeatureIncomingEventHandler;
            }
        }
        //Command handlers
	    private void OnAddJoiner(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
            Dictionary<string, Object> changedList = new Dictionary<string, Object>();

            foreach (KeyValuePair<string, Object> kvp in InData)
		    {
                // Only JoinerID entries name a joiner; other keys in the command are skipped.
                if (kvp.Key != "JoinerID")
                    continue;
                string joinerId = kvp.Value.ToString();

                NSSJoiner pNewJoiner = new NSSJoiner(joinerId, m_CSPBC);

                // Dictionary.Add throws if the id is already present, so a repeated AddJoiner for
                // the same joiner ends the handler at this point.
                m_Joiners.Add(joinerId, pNewJoiner);

                pNewJoiner.FeatureIncoming += this.m_JoinerFeatureIncomingEventHandler;

                changedList.Add(joinerId, pNewJoiner);
		    }

            // JoinersChanged is raised once per command with every joiner that changed, and never
            // for an empty change.
            if (changedList.Count > 0 && this.m_JoinersChanged != null) {
                this.m_JoinersChanged(this, (int)NSSModel.JoinerList.kJoinerList_Joined, changedList);
            }
	    }

        /// <summary>
        /// This function responses to a joiner's force log out
        /// </summary>
	    private void OnRemoveJoiner(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
            //the struct for generating event about the joiners  changed.
            Dictionary<string, Object> changedList = new Dictionary<string, Object>();
            foreach (KeyValuePair<string, Object> kvp in InData)
            {
                if (kvp.Key != "JoinerID")
                    continue;
                string joinerId = kvp.Value.ToString();
                // An unknown id throws KeyNotFoundException here, so entries listed before it are
                // already removed but no event is raised.
                NSSJoiner joinerToRemove = (NSSJoiner)m_Joiners[joinerId];
                changedList.Add(joinerId, joinerToRemove);

                joinerToRemove.FeatureIncoming -= this.m_JoinerFeatureIncomingEventHandler;
                m_Joiners.Remove(joinerId);
            }

            if (changedList.Count > 0 && this.m_JoinersChanged != null) {
                //Send the event about the joiners changed.
                this.m_JoinersChanged(this, (int)NSSModel.JoinerList.kJoinerList_Leaved, changedList);
            }

	    }

	    private void OnUpdateAdmUIPlay(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
	        // The indexer throws if Presenter is missing; only a present key with a null value is
	        // skipped.
	        Object presenterValue = InData["Presenter"];
	        if(presenterValue == null)
	            return ;

	        string strPresenter = presenterValue.ToString();

	        if(m_Joiners.ContainsKey(strPresenter) == false)
	            return ;

            NSSJoiner pJoiner = (NSSJoiner)m_Joiners[strPresenter];
	        if(pJoiner == null)
	            return ;

            // Updates about this client's own sharing are skipped; it tracks its own state through
            // the feature callbacks.
            if(pJoiner == m_Self)
                return ;

            // A FeatureName key is required, but a null value becomes an empty name.
            Object strFeatureName = InData["FeatureName"];
            string featureName = "";
            if (strFeatureName != null)
            {
                featureName = strFeatureName.ToString();
            }
	        pJoiner.OnFeatureStatusChanged(featureName, (int)NSSModel.FeatureStatus.kRunning);
	    }

	    private void OnUpdateAdmUIStop(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
	        Object presenterValue = InData["Presenter"];
	        if(presenterValue == null)
	            return ;

	        string strPresenter = presenterValue.ToString();

	        if(m_Joiners.ContainsKey(strPresenter) == false)
	            return ;

            NSSJoiner pJoiner = (NSSJoiner)m_Joiners[strPresenter];
            if(pJoiner == m_Self)
                return ;

	        Object strFeatureName = InData["FeatureName"];
            string featureName = "";
            if (strFeatureName != null)
            {
                featureName = strFeatureName.ToString();
            }
	        pJoiner.OnFeatureStatusChanged(featureName, (int)NSSModel.FeatureStatus.kStopped);
	    }

        private void OnSetModeReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
	    {
	    }

        private void OnJoinersFeatureIncoming(object Sender, NSSFeature.FeatureID id, ref NSSFeature bindingFeature)
        {
            // Forwards a joiner's request for a feature to JoinerFeatureIncoming subscribers,
            // passing the joiner as sender. A subscriber may fill in bindingFeature.
            if (this.m_JoinerFeatureIncoming != null)
            {
                this.m_JoinerFeatureIncoming(Sender, id, ref bindingFeature);
            }
        }

        private NSSJoiner m_Self = null;

        NSSJoiner.FeatureIncomingEventHandler m_JoinerFeatureIncomingEventHandler;

    }

}
