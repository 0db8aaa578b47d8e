/*
 * Hosts the receiver side of a screen-mirroring conference. It tracks joiners reported by the
 * conference host and decides which of them may present. It starts and stops their presentations
 * through one pending offer job at a time, and lends inform-wall display views to the player while
 * switching the standby, projection, inform-wall and overlay windows. Init must run first: it
 * wires this object into the conference host, display view manager, command manager, job runner
 * and operation manager. Library callbacks are marshalled onto the GUI thread with
 * Dispatcher.Invoke, and asynchronous native replies are awaited on AutoResetEvents. A pairing
 * passcode window is driven by static fields and a one-second DispatcherTimer.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PeerMedia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Reflection;
using DraveRia;
using WOSI.Utilities;

namespace NSSModel
{
  
    /// <summary>
    /// One instance serves as conference observer, display view controller, job delegate, operation
    /// executor and passcode window callback, so every registration in Init points back here. Most
    /// state is per instance, but the singleton, the projection flag and all passcode state are
    /// static and shared across instances.
    /// </summary>
    public class NSSService : IPMConferenceObserver, IPMGUIDisplayViewController, IPMJobDelegate, IPMOperationExecutor, PassCodeWindow.Callback
    {
        /// <summary>
        /// Locates a native top-level window by title; callers pass a null class name and the title
        /// "ProjectionWindow".
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string strclassName, string strWindowName);

        /// <summary>
        /// The show commands passed to ShowWindow: the release path hides the projection and
        /// inform-wall windows with SW_HIDE, and the acquire path shows them with SW_SHOW.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        /// <summary>
        /// Takes the window handle as an int, so every caller casts its IntPtr handle to int before
        /// the call.
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);

        /// <summary>
        /// Used after the projection window has been raised, to bring the overlay window to the
        /// foreground with the Alt-Tab style switch.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// Static flag exposed by GetProjectionState. It is set false when the first inform view is
        /// shown and set true at the start of every display view release.
        /// </summary>
        static bool ProjectionState = false;

        /// <summary>
        /// SetWindowPos flag and the HWND_TOP insert-after value (zero). Together they put the
        /// projection window at the top of the Z order, sized to the native primary screen.
        /// </summary>
        static readonly uint SWP_NOSENDCHANGING = 0x0400;
        static readonly IntPtr HWND_TOP = new IntPtr(0);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(int hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Process-wide instance returned by the Create/Get factories. Init also assigns it, so a
        /// directly constructed service that calls Init becomes the default too.
        /// </summary>
        private static NSSService g_NSSService = null;

        /// <summary>
        /// Raised only by the ConferenceControlMode setter, and only when the value really changes,
        /// with the old and new mode values.
        /// </summary>
        public delegate void ConferenceControlModeChangedEventHandler(Object Sender, int oldValue, int newValue);
        public event ConferenceControlModeChangedEventHandler ConferenceControlModeChanged;

        /// <summary>
        /// Raised on the GUI thread by execJoinerNew, after the joiner is stored and its control
        /// channel is attached.
        /// </summary>
        public delegate void JoinerEnterEventHandler(Object Sender, NSSHostJoiner info);
        public event JoinerEnterEventHandler JoinersEntered;

        /// <summary>
        /// Raised by execJoinerLeave after the joiner has been removed from m_Joiners and the
        /// admin-related commands have been sent.
        /// </summary>
        public delegate void JoinerLeaveEventHandler(Object Sender, string JoinerID);
        public event JoinerLeaveEventHandler JoinerLeaving;

        /// <summary>
        /// Derived from the inform view count by the displayStage property: zero views means
        /// standby, and any other count means the inform wall.
        /// </summary>
        public enum DisplayStage : int
        {
            kDS_StandBy = 0,
            kDS_InformWall = 1,
        }

        /// <summary>
        /// Cache entry created by AcquireDisplayViewToCache. It holds a pre-acquired view until the
        /// display view manager claims it through AcquireDisplayView, or until PlayMedia gives it
        /// back on failure.
        /// </summary>
        private class DisplayViewData
        {
            public NSInformViewInformManaged InformView;
            public object ViewHandle;
        }

        /// <summary>
        /// Captured in the constructor. Marshalling helpers compare it with the current thread to
        /// choose between a direct call and Dispatcher.Invoke, so the service has to be constructed
        /// on the WPF UI thread.
        /// </summary>
        public Thread m_GuiThread;
        /// <summary>
        /// Created by SetInformWallWindow and stays null until then. displayStage,
        /// UpdateAirViewStatus and the display-view paths dereference it without a null check.
        /// </summary>
        public NSInformWallManagerManaged m_InformWallManager;
        /// <summary>
        /// Keyed by inform view ID. An entry is added when a view is pre-acquired, and removed when
        /// execAcquireDisplayView hands its handle out or Release_AcquiredDisplayView gives the
        /// view back.
        /// </summary>
        Dictionary<int, DisplayViewData> m_DisplayViewCache = new Dictionary<int, DisplayViewData>();

        /// <summary>
        /// True only when Init had to create the PM system itself. ReleaseDefaultNSSService stops
        /// the player and releases the system only in that case.
        /// </summary>
        private bool m_bOwnPMS;
        /// <summary>
        /// Joiner ID of the current admin, set when a joiner gains the conference role.
        /// SendCMD2Admin looks up the control channel by this ID and returns false when no channel
        /// exists for it.
        /// </summary>
        string m_AdminName = "";
        /// <summary>
        /// Lock object taken by execJoinerNew, execJoinerLeave, the observer handlers and the
        /// lookup helpers whenever they touch m_Joiners.
        /// </summary>
        object m_csJoiner = new object();
        /// <summary>
        /// Joiner ID to NSSHostJoiner, for every connected joiner. Values are stored as Object and
        /// cast back by every reader.
        /// </summary>
        Dictionary<string, Object> m_Joiners = new Dictionary<string, Object>();
        /// <summary>
        /// Joiners whose mirroring has reached PLAY, kept up to date by MirrorStatusChanged. Its
        /// count decides which presenter has audio and what view layout is announced. It is
        /// separate from GetCurrentPresenters, which reads each joiner's FeatureStatus instead.
        /// </summary>
        Dictionary<string, Object> m_Presenters = new Dictionary<string, Object>();
        private PMJobRunnerManaged m_JobRunner;
        /// <summary>
        /// The single in-flight offer job. While it is non-null, every start, stop and play request
        /// is refused with a still-running code. OnJobFinish disposes it and clears it.
        /// </summary>
        private NSSOfferJob m_pOfferJob = null;
        /// <summary>
        /// Set by OnChangeDisplayModeReturn and OnSetWallLayoutReturn after they store
        /// m_WorkingCallError. ChangeDisplayMode resets it before issuing the command and then
        /// waits on it.
        /// </summary>
        AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        private int m_ConferenceControlMode = NSSConferenceControlMode.MODE_FREE_CONTROL;
        /// <summary>
        /// Signalled by this class's own OnAcquireDisplayViewReturn and OnReleaseDisplayViewReturn.
        /// The helper classes use events of their own instead.
        /// </summary>
        AutoResetEvent m_AcquireDisplayViewEvent = new AutoResetEvent(false);
        AutoResetEvent m_ReleaseDisplayViewEvent = new AutoResetEvent(false);
        /// <summary>
        /// HID operations and attribute operations keyed by binding ID. SetOperation fills them,
        /// RemoveOperation clears both for an ID, and they are exposed through the HIDOperations
        /// and HIDAttributes properties.
        /// </summary>
        Dictionary<uint, Object> m_HIDOperations = new Dictionary<uint, Object>();
        Dictionary<uint, Object> m_HIDAttributes = new Dictionary<uint, Object>();
        /// <summary>
        /// Reset just before a stop job starts and set by OnStopJobFinish whether the stop
        /// succeeded or failed. StopMirror with bWait blocks on it.
        /// </summary>
        AutoResetEvent m_StopMirrorFinishEvent = new AutoResetEvent(false);

        /// <summary>
        /// Supplied by SetInformWallWindow and SetStandbyWindow. The window-switching code calls
        /// Show and Hide on them without null checks.
        /// </summary>
        private IInformWallWindow m_InformWallWindow = null;
        private IStandbyWindow m_StandbyWindow = null;
        /// <summary>
        /// Registered through SetOperation under "PM_OP_AirView_Control". UpdateAirViewStatus only
        /// pushes the enabled state while this is set.
        /// </summary>
        private OperationManaged m_AirViewOperation;

        /// <summary>
        /// The one pairing or activation window shown at a time. Opening a new one closes the
        /// previous window first.
        /// </summary>
        private static PassCodeWindow mPassCodeWindow = null;
        private static DispatcherTimer m_CheckPassCode_Timer = null;
        /// <summary>
        /// Pass code and request code of the active pairing; -1 on either means no pairing is open,
        /// and OnCheckPairingPassCode then rejects every attempt. Both are reset to -1 when the
        /// window is hidden, when the timer expires or when the window is closed.
        /// </summary>
        private static int mPassCode = -1;
        private static int mRequestCode = -1;
        /// <summary>
        /// Seconds left in the current pairing window. It is copied from mPassCodeTime when the
        /// window opens and decremented once per timer tick.
        /// </summary>
        private static int mPassCodeCount = 180;
        /// <summary>
        /// Countdown length, in seconds, applied to the next pairing window; the default of 180
        /// gives three minutes.
        /// </summary>
        private int mPassCodeTime = 180;

        /// <summary>
        /// Setter ignores a value equal to the current one. Otherwise it stores the new mode before
        /// raising the event, so a handler that reads the property sees the new value; going from
        /// free to auto control raises (free, auto).
        /// </summary>
        public int ConferenceControlMode
        {
            get { return this.m_ConferenceControlMode; }
            set
            {
                if (this.m_ConferenceControlMode == value) return;
                int oldValue = this.m_ConferenceControlMode;
                this.m_ConferenceControlMode = value;
                if (this.ConferenceControlModeChanged != null) this.ConferenceControlModeChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Recomputed on every read from the live view count, so it follows views acquired or
        /// released on any path.
        /// </summary>
        public DisplayStage displayStage
        {
            get
            {
                int count = m_InformWallManager.GetInformViewCount();
                if (count == 0)
                {
                    return DisplayStage.kDS_StandBy;
                }
                return DisplayStage.kDS_InformWall;
            }
        }

        /// <summary>
        /// Error slots written by the asynchronous return handlers and read after the matching
        /// wait. ChangeDisplayMode seeds m_WorkingCallError with the general error before waiting,
        /// so a reply without a usable code still counts as failure.
        /// </summary>
        private int m_WorkingCallError = 0;
        private int m_WorkingAcquireDisplayViewError = 0;
        private object m_WorkingViewHandle = null;
        private int m_WorkingReleaseDisplayViewError = 0;

        /// <summary>
        /// Created once in Init and used both to subscribe and to unsubscribe each joiner's
        /// FeatureStatusChanged. Using the same delegate instance is what lets the later -= find
        /// and remove it.
        /// </summary>
        private FeatureStatusChangedEventHandler m_FeatureStatusChangedHandler;

        /// <summary>
        /// Returns the library's default PM system on every call, not one cached by this service.
        /// </summary>
        public PMSystem GetPMSystem()
        {
            return PMSystem.GetDefaultPMSystem();
        }

        public NSSService()
        {
            m_GuiThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Returns the existing singleton unchanged and ignores logPath when one already exists.
        /// Only the first call creates the service and runs Init with the given log path.
        /// </summary>
        public static NSSService CreateDefaultNSSService(string logPath)
        {
            if (g_NSSService != null)
            {
                return g_NSSService;
            }

            g_NSSService = new NSSService();
            g_NSSService.Init(logPath);
            return g_NSSService;
        }

        /// <summary>
        /// Same as CreateDefaultNSSService but always initialises with a null log path, so
        /// whichever factory runs first decides the log path.
        /// </summary>
        public static NSSService GetDefaultNSSService()
        {
            if (g_NSSService != null)
            {
                return g_NSSService;
            }

            g_NSSService = new NSSService();
            g_NSSService.Init(null);
            return g_NSSService;
        }

        /// <summary>
        /// Clears the singleton in every case, but stops the player service and releases the PM
        /// system only when this service created that system in Init.
        /// </summary>
        public static void ReleaseDefaultNSSService()
        {
            if(g_NSSService != null)
            {
                if(g_NSSService.m_bOwnPMS)
                {
                    PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;
                    player.StopService();

                    PMSystem.ReleaseDefaultPMSystem();
                }
            }

            g_NSSService = null;
        }

        private AppSetting m_Setting;

        /// <summary>
        /// Order matters: the PM system is created first, then settings and preference
        /// notifications, login code and admin password; after that the observer, view controller,
        /// command handlers and job runner are registered; the player service is started and
        /// executors are registered last. The returned flag is whichever step assigned it last. If
        /// the job runner cannot be created, the player service is never started and no executors
        /// are registered.
        /// </summary>
        public bool Init(string logPath)
        {
            bool bSuccess = true;
            // When no default PM system exists, one is created with logPath. m_bOwnPMS marks this
            // service as responsible for releasing it later.
            PMSystem PMSystem = PMSystem.GetDefaultPMSystem();
            if(PMSystem == null)
            {
                PMSystem = new PMSystem(logPath);
                this.m_bOwnPMS = true;
            }

            // Settings must be loaded before SetPreference and the login code setup, because both
            // read m_Setting.
            m_Setting = AppSetting.GetDefaultSetting();
            SetPreference();

            // A zero code switch posts an empty desktop password. Any other value posts the stored
            // login code.
            if (m_Setting.m_codeSwitch == 0)
            {
                SetupLoginCode("");
            }
            else
            {
                SetupLoginCode(m_Setting.m_loginCode);
            }

            SetupAdminPassword();

            // Registering as observer routes joiner arrival, exit and role notifications into
            // IPMConferenceObserver.OnStatusChange.
            PMConferenceHostManaged host = PMConferenceHostManaged.defaultConferenceHost();
            host.AddObserver(this);
            host.SetRxControlBackChannel(true);

            // Makes this service the display view controller, so the view manager calls
            // AcquireDisplayView, ReleaseDisplayView and the other controller methods below.
            PMDisplayViewManagerManaged viewMgr = PMDisplayViewManagerManaged.defaultDisplayViewManager();
            viewMgr.SetDisplayMode(-1);
            viewMgr.SetDisplayViewController(this);

            // Each name is a command peers can issue. The handler receives the peer's input
            // dictionary and fills the output dictionary that goes back; several handlers marshal
            // onto the GUI thread themselves.
            CommandManagerManaged localcmdMgr = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            localcmdMgr.AddCommandHandler("GetResolution", this.OnGetResolution);        
            localcmdMgr.AddCommandHandler("SetResolution", this.OnSetResolution);
            localcmdMgr.AddCommandHandler("GetJoinerList", this.OnGetJoinerList);
            localcmdMgr.AddCommandHandler("CheckAdminExist", this.OnCheckAdmExist);
            localcmdMgr.AddCommandHandler("SetAdminPassword", this.OnSetAdmPassword);
            localcmdMgr.AddCommandHandler("ResetAdminPassword", this.OnResetAdmPassword);
            localcmdMgr.AddCommandHandler("AddJoinerStatusObserver", this.OnAddJoinerStatusObserver);
            localcmdMgr.AddCommandHandler("RemoveJoinerStatusObserver", this.OnRemoveJoinerStatusObserver);
            localcmdMgr.AddCommandHandler("NotifyDS_ShareSessionStarted", this.OnNotify_DS_ShareSessionStarted);
            localcmdMgr.AddCommandHandler("NotifyDS_ShareSessionStopped", this.OnNotify_DS_ShareSessionStopped);
            localcmdMgr.AddCommandHandler("GetAudioMute", this.OnGetAudioMute);
            localcmdMgr.AddCommandHandler("SetAudioMute", this.OnSetAudioMute);
            localcmdMgr.AddCommandHandler("GetAudioVolume", this.OnGetAudioVolume);
            localcmdMgr.AddCommandHandler("SetAudioVolume", this.OnSetAudioVolume);
            localcmdMgr.AddCommandHandler("GetPlayerAttributes", this.OnGetPlayerAttributes);
			localcmdMgr.AddCommandHandler("GetAirViewAddress", this.OnGetAirViewAddress);

            // The pairing and activation commands are registered only when Tx pairing is allowed.
            // Each of those handlers checks the flag again before doing anything.
            if (InitWindow.mAllowTxPairing)
            {
                localcmdMgr.AddCommandHandler("RequestPairingPassCode", this.OnRequestPairingPassCode);
                localcmdMgr.AddCommandHandler("CheckPairingPassCode", this.OnCheckPairingPassCode);
                localcmdMgr.AddCommandHandler("CheckPairingData", this.OnCheckPairingData);
                localcmdMgr.AddCommandHandler("CheckReceiverActivate", this.OnCheckReceiverActivate);
                localcmdMgr.AddCommandHandler("RequestClosingPassCodeWindow", this.OnClosingPassCodeWindow);
            }

            // The four job names registered here are the only ones IPMJobDelegate.OnNewJob turns
            // into NSSOfferJob instances. The delegate is set after the names are added.
            bSuccess = PMJobRunnerManaged.CreateJobRunnerManaged(ref m_JobRunner);
            if(bSuccess == true)
            {
                bSuccess = m_JobRunner.Init(localcmdMgr);
                m_JobRunner.AddNewJob("NS_CMD_Transfer");
                m_JobRunner.AddNewJob("NSS_CMD_StopFeature");
                m_JobRunner.AddNewJob("NSS_CMD_SuspendFeature");
                m_JobRunner.AddNewJob("NSS_CMD_ResumeFeature");

                m_JobRunner.SetJobDelegate(this);
              
                bSuccess = PMSystem.m_PMPlayer.StartService();
                // The same handler instance is later attached to every new joiner in
                // execJoinerNew, which calls MirrorStatusChanged on each mirroring status change.
                m_FeatureStatusChangedHandler = new FeatureStatusChangedEventHandler(MirrorStatusChanged);

                // All four executor names route to this object. ExecSelfOperation then tells the
                // operations apart by operation name, and SetOperation records the HID and AirView
                // bindings.
                OperationManagerManaged opMgr = OperationManagerManaged.defaultOperationManager();
                opMgr.RegisterExecutor("GUIHIDExecutor", this);
                opMgr.RegisterExecutor("GUIPlayMediaExecutor", this);
                opMgr.RegisterExecutor("GUIPlayRtspExecutor", this);
                opMgr.RegisterExecutor("GUIAirViewExecutor", this);
            }

            // Makes a directly constructed and initialised instance the default returned by
            // GetDefaultNSSService.
            g_NSSService = this;
            return bSuccess;
        }

        public bool SetStandbyWindow(IStandbyWindow win)
        {
            m_StandbyWindow = win;

            return true;
        }

        /// <summary>
        /// Starts a desktop transfer to the joiner unless it already holds a display or another
        /// offer job is pending. At the presenter limit with overwrite enabled, the presenter with
        /// the oldest LastPresentTime is stopped and awaited first. With overwrite disabled the
        /// method returns 11 instead. The job itself finishes asynchronously, in OnJobFinish.
        /// </summary>
        public int StartMirror(NSSHostJoiner joiner)
        {
            if (joiner.DisplayID >= 0) return (int) NSS_ERRORCODE.NSS_HOST_JOINER_OCCUPIED_DISPLAY;
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;

            List<NSSHostJoiner> presenters = this.GetCurrentPresenters();
            if (presenters.Count >= m_Setting.MaxConcurrentPresenter)
            {
                if (m_Setting.OverwriteEnable)
                {
                    NSSHostJoiner presenter = this.GetLongestPresenter(presenters);
                    if (presenter != null)
                    {
                        this.StopMirror(presenter, true);
                    }
                }
                else
                {
                    // Returned as a plain number rather than a named error code.
                    return 11;
                }
            }

            // "NextName" carries the target joiner ID for a transfer. OnTransferJobFinish reads it
            // back to record the joiner's display ID.
            Dictionary<string, Object> jobData = new Dictionary<string, Object>();
            jobData["NextName"] = joiner.JoinerID;
            jobData["FeatureID"] = (uint)FeatureDefinition.FEATURE_DESKTOP;

            NSSOfferJob offerJob = new NSSOfferJob();
            offerJob.Init("NS_CMD_Transfer", null, this);
            this.m_pOfferJob = offerJob;
            this.m_pOfferJob.DoJob(jobData);

            return (int)NSS_ERRORCODE.NSS_OK;
        }

        /// <summary>
        /// Starts a desktop stop job for the joiner without checking whether it holds a display,
        /// and returns without waiting for the result.
        /// </summary>
        public int StopMirror(NSSHostJoiner joiner)
        {
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;

            Dictionary<string, Object> jobData = new Dictionary<string, Object>();
            jobData["JoinerID"] = joiner.JoinerID;
            jobData["FeatureID"] = (uint)FeatureDefinition.FEATURE_DESKTOP;

            NSSOfferJob offerJob = new NSSOfferJob();
            offerJob.Init("NSS_CMD_StopFeature", null, this);
            this.m_pOfferJob = offerJob;
            this.m_pOfferJob.DoJob(jobData);

            return (int)NSS_ERRORCODE.NSS_OK;
        }

        /// <summary>
        /// Joiners without a display (DisplayID below zero) return OK at once with no job started.
        /// With bWait the caller blocks until OnStopJobFinish signals, however long the stop takes.
        /// </summary>
        public int StopMirror(NSSHostJoiner joiner, bool bWait)
        {
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;
            if (joiner.DisplayID < 0) return (int)NSS_ERRORCODE.NSS_OK;
            Dictionary<string, Object> jobData = new Dictionary<string, Object>();
            jobData["JoinerID"] = joiner.JoinerID;
            jobData["FeatureID"] = (uint)FeatureDefinition.FEATURE_DESKTOP;

            NSSOfferJob offerJob = new NSSOfferJob();
            offerJob.Init("NSS_CMD_StopFeature", null, this);
            this.m_pOfferJob = offerJob;
            // The event is reset before DoJob, so a signal left over from an earlier stop cannot
            // release this wait early.
            this.m_StopMirrorFinishEvent.Reset();
            this.m_pOfferJob.DoJob(jobData);

            if (bWait == false)
            {
                return (int)NSS_ERRORCODE.NSS_OK;
            }

            NSSModelUtils.Wait(this.m_StopMirrorFinishEvent, NSSModelUtils.InfiniteTimeout);
            return (int)NSS_ERRORCODE.NSS_OK;
        }

        /// <summary>
        /// Finds the joiner by its current display ID with a linear scan and stops it without
        /// waiting. It returns the not-found code when no joiner shows that display.
        /// </summary>
        public int StopMirror(uint displayID)
        {
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;
            NSSHostJoiner joiner = null;
            foreach (var entry in this.m_Joiners)
            {
                NSSHostJoiner item = (NSSHostJoiner)entry.Value;
                if (item.DisplayID == displayID)
                {
                    joiner = item;
                    break;
                }
            }

            if (joiner == null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_NOT_FOUND;

            Dictionary<string, Object> jobData = new Dictionary<string, Object>();
            jobData["JoinerID"] = joiner.JoinerID;
            jobData["FeatureID"] = (uint)FeatureDefinition.FEATURE_DESKTOP;

            NSSOfferJob offerJob = new NSSOfferJob();
            offerJob.Init("NSS_CMD_StopFeature", null, this);
            this.m_pOfferJob = offerJob;
            this.m_pOfferJob.DoJob(jobData);

            return (int)NSS_ERRORCODE.NSS_OK;
        }

        /// <summary>
        /// Stops every joiner one after another, waiting for each stop before moving on. The first
        /// non-OK result is returned and the remaining joiners are left untouched. Joiners without
        /// a display are skipped inside StopMirror.
        /// </summary>
        public int StopAllMirror()
        {
            int err = (int)NSS_ERRORCODE.NSS_OK;
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;

            // Iterates a snapshot, so changes to m_Joiners while a stop is being awaited cannot
            // break the enumeration.
            Dictionary<string, Object> joiners = new Dictionary<string, Object>(m_Joiners);
            foreach (var entry in joiners)
            {
                NSSHostJoiner joiner = (NSSHostJoiner)entry.Value;
                err = this.StopMirror(joiner, true);
                if (err != (int)NSS_ERRORCODE.NSS_OK) return err;
            }

            return err;
        }

        /// <summary>
        /// Asks the peer to resume desktop audio and then announces full view for this joiner with
        /// the current presenter count. The notification is posted even when the command fails; the
        /// -1 return only reports the command result.
        /// </summary>
        public int ResumeSound(NSSHostJoiner joiner)
        {
            PMSystem.OutputDebugMessage("ResumeSound - joiner id:{0}", joiner.JoinerID);
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
            commandData["FeatureID"] = (uint)FeatureDefinition.FEATURE_DESKTOP;
            commandData["JoinerID"] = joiner.JoinerID;
            bool bOK = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_ResumeFeatureAudio", commandData, null);

            NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<string, Object> viewState = new Dictionary<string, Object>();
            viewState["Count"] = (uint)m_Presenters.Count;
            viewState["Full_View_Mode"] = true;
            viewState["Full_View_ID"] = joiner.JoinerID;
            notifMgr.PostNotification("PM_Notify_View_Change", viewState);
            PMSystem.OutputDebugMessage("Issue resume feature audio command to peer");
            if (bOK == false) return -1;
            return 0;
        }

        /// <summary>
        /// Mirror of ResumeSound: it suspends the joiner's desktop audio and announces non-full
        /// view with an empty full-view ID. MirrorStatusChanged uses it when a second presenter
        /// starts.
        /// </summary>
        public int SuspendSound(NSSHostJoiner joiner)
        {
            PMSystem.OutputDebugMessage("SuspendSound - joiner id:{0}", joiner.JoinerID);
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
            commandData["FeatureID"] = (uint)FeatureDefinition.FEATURE_DESKTOP;
            commandData["JoinerID"] = joiner.JoinerID;
            bool bOK = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_SuspendFeatureAudio", commandData, null);

            NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<string, Object> viewState = new Dictionary<string, Object>();
            viewState["Count"] = (uint)m_Presenters.Count;
            viewState["Full_View_Mode"] = false;
            viewState["Full_View_ID"] = "";
            notifMgr.PostNotification("PM_Notify_View_Change", viewState);
            PMSystem.OutputDebugMessage("Issue suspend feature audio command to peer");
            if (bOK == false) return -1;
            return 0;
        }

        /// <summary>
        /// Plays local media on a freshly acquired inform view through the player. It returns 13
        /// when an offer job is pending, 11 at the presenter limit without overwrite, and 14
        /// outside free control or when no view can be acquired. Otherwise it returns the player's
        /// connect result as an int.
        /// </summary>
        public int PlayMedia(string ControllerName, uint FeatureID)
        {
            if (m_pOfferJob != null) return 13;

            List<NSSHostJoiner> presenters = this.GetCurrentPresenters();
            // The presenter limit applies only in free control. In other modes the check is
            // skipped and the method returns 14 a few lines later.
            if (this.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL && presenters.Count >= m_Setting.MaxConcurrentPresenter)
            {
                if (m_Setting.OverwriteEnable)
                {
                    // bForce is set true here, so at the limit with overwrite enabled the
                    // longest-running presenter is always stopped and awaited before playing.
                    bool bForce = true;
                    if (bForce)
                    {
                        NSSHostJoiner presenter = this.GetLongestPresenter(presenters);
                        if (presenter != null)
                        {
                            this.StopMirror(presenter, true);
                        }
                    }
                    else
                    {
                        return 11;
                    }
                }
                else
                {
                    return 11;
                }
            }

            if (this.ConferenceControlMode != NSSConferenceControlMode.MODE_FREE_CONTROL) return 14;

            int DisplayMode = 0;
            int DisplayID = -1;
            NSRectManaged viewSize = null;

            bool bNewLayout = false;
            // With DisplayMode 0, a view is acquired and cached only if 0 equals the auto display
            // mode constant. Otherwise Get_AcquireNewDisplayView2 returns null and PlayMedia
            // returns 14.
            NSInformViewInformManaged info = this.Get_AcquireNewDisplayView2(DisplayMode, DisplayID, ref bNewLayout);
            if (info == null)
            {
                return 14;
            }

            DisplayID = (int)info.ID;
            NSRectManaged rc = info.Rect;
            viewSize = rc;
            int format = info.Format;
            PMSystem.OutputDebugMessage("Get available inform view, viewID:{0}, width:{1}, height:{2}, format:{3}"
                , info.ID, viewSize.width, viewSize.height, info.Format);

            /* connect to video capturer */
            BelongingsRecordManaged belongingsData = new BelongingsRecordManaged();

            belongingsData.m_bValid = true;
            belongingsData.m_Port = 6618;
            belongingsData.m_WantedFeature = FeatureID;
            belongingsData.m_DiscoveringState = BelongingsState.BS_HoldingDiscovered;
            // Packs the options: the low 16 bits are all set, the display mode starts at bit 16
            // and the display ID at bit 20. For DisplayID 3 and mode 0 the value is 0xFFFF | (0 <<
            // 16) | (3 << 20) = 0x0030FFFF.
            UInt32 featureOptions = ((UInt32)0xFFFF);
            featureOptions |= (UInt32)(DisplayMode << 16);
            featureOptions |= (UInt32)(DisplayID << 20);
            belongingsData.m_FeatureOptions = featureOptions;

            belongingsData.VideoWidth = (uint)viewSize.width;
            belongingsData.VideoHeight = (uint)viewSize.height;

            PMPBCManaged pbcMgr = null;
            PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;
            PMPlayerError PlayerError = player.Connect(belongingsData, ControllerName, ref pbcMgr);

            // On a failed connect the pre-acquired view is given back with
            // Release_AcquiredDisplayView, so it does not stay in the cache or on the wall.
            if (PlayerError != PMPlayerError.PMPE_NO_ERROR)
            {
                m_WorkingCallError = (int)NSS_ERRORCODE.NSS_GENERAL_ERROR;
                Release_AcquiredDisplayView(DisplayID);
            }

            return (int)PlayerError;
        }

        /// <summary>
        /// Opens an RTSP stream through the player under the same presenter-limit rules as
        /// PlayMedia. It does not check the control mode and acquires no view, so the options carry
        /// only the low 0xFFFF bits and a failed connect has nothing to give back.
        /// </summary>
        public int OpenRtsp(string ControllerName, uint FeatureID)
        {
            if (m_pOfferJob != null) return 13;

            List<NSSHostJoiner> presenters = this.GetCurrentPresenters();
            if (this.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL && presenters.Count >= m_Setting.MaxConcurrentPresenter)
            {
                if (m_Setting.OverwriteEnable)
                {
                    bool bForce = true;
                    if (bForce)
                    {
                        NSSHostJoiner presenter = this.GetLongestPresenter(presenters);
                        if (presenter != null)
                        {
                            this.StopMirror(presenter, true);
                        }
                    }
                    else
                    {
                        return 11;
                    }
                }
                else
                {
                    return 11;
                }
            }

            BelongingsRecordManaged belongingsData = new BelongingsRecordManaged();
            belongingsData.m_bValid = true;
            belongingsData.m_Port = 6618;
            belongingsData.m_WantedFeature = FeatureID;
            belongingsData.m_DiscoveringState = BelongingsState.BS_HoldingDiscovered;
            UInt32 featureOptions = ((UInt32)0xFFFF);
            belongingsData.m_FeatureOptions = featureOptions;

            PMPBCManaged pbcMgr = null;
            PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;
            PMPlayerError PlayerError = player.Connect(belongingsData, ControllerName, ref pbcMgr);

            if (PlayerError != PMPlayerError.PMPE_NO_ERROR)
            {
                m_WorkingCallError = (int)NSS_ERRORCODE.NSS_GENERAL_ERROR;
            }

            return (int)PlayerError;
        }

        /// <summary>
        /// Same as StartMirror, but for an RTSP device, with a caller-supplied feature and without
        /// the display or presenter-limit checks. The device ID goes in the "NextName" key.
        /// </summary>
        public int StartRtspMirror(string DeviceID, uint FeatureID)
        {
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;

            Dictionary<string, Object> jobData = new Dictionary<string, Object>();
            jobData["NextName"] = DeviceID;
            jobData["FeatureID"] = FeatureID;

            NSSOfferJob offerJob = new NSSOfferJob();
            offerJob.Init("NS_CMD_Transfer", null, this);
            this.m_pOfferJob = offerJob;
            this.m_pOfferJob.DoJob(jobData);

            return (int)NSS_ERRORCODE.NSS_OK;
        }

        /// <summary>
        /// Stops the device's feature through a stop job and returns at once. OnStopJobFinish still
        /// sets the stop event when it completes.
        /// </summary>
        public int StopRtspMirror(string DeviceID, uint FeatureID)
        {
            if (m_pOfferJob != null) return (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;

            Dictionary<string, Object> jobData = new Dictionary<string, Object>();
            jobData["JoinerID"] = DeviceID;
            jobData["FeatureID"] = FeatureID;

            NSSOfferJob offerJob = new NSSOfferJob();
            offerJob.Init("NSS_CMD_StopFeature", null, this);
            this.m_pOfferJob = offerJob;
            this.m_pOfferJob.DoJob(jobData);

            return (int)NSS_ERRORCODE.NSS_OK;
        }
        
        /// <summary>
        /// Return handler for a wall layout command. It stores the reported error code before
        /// signalling m_CMDReturnEvent, so the waiter reads the code only after it has been
        /// written.
        /// </summary>
        private void OnSetWallLayoutReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnSetWallLayoutReturn");
            this.m_WorkingCallError = (int)InData["ErrorCode"];
            this.m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Only in auto control does this tell the admin which joiner is now full screen, using
        /// Status 1. It returns silently when no joiner holds the given display ID.
        /// </summary>
        public void SendEnterFullViewModeCMD2Admin(uint displayID)
        {
            if (this.ConferenceControlMode != NSSConferenceControlMode.MODE_AUTO_CONTROL) return;

            NSSHostJoiner joiner = null;
            foreach (var entry in this.m_Joiners)
            {
                NSSHostJoiner item = (NSSHostJoiner)entry.Value;
                if (item.DisplayID == displayID)
                {
                    joiner = item;
                    break;
                }
            }

            if (joiner == null)
            {
                return;
            }
            string commandName = "UpdateAdmUIFullScreen";
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
            commandData["Presenter"] = joiner.JoinerID;
            commandData["Status"] = 1;
            this.SendCMD2Admin(commandName, commandData);
        }

        /// <summary>
        /// Tells the admin that full-screen mode has ended (Status 0, Presenter 0). Like the enter
        /// variant it does nothing outside auto control.
        /// </summary>
        public void SendLeaveFullViewModeCMD2Admin()
        {
            if (this.ConferenceControlMode != NSSConferenceControlMode.MODE_AUTO_CONTROL) return;

            string commandName = "UpdateAdmUIFullScreen";
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
            commandData["Presenter"] = 0;
            commandData["Status"] = 0;
            this.SendCMD2Admin(commandName, commandData);
        }

        /// <summary>
        /// Pushes the AirView enabled state to the registered AirView operation. It is enabled only
        /// while at least one inform view exists, the overlay window is maximised and AirView is
        /// enabled in the settings. For example, two views with a minimised overlay send Enabled
        /// false.
        /// </summary>
        public void UpdateAirViewStatus() {
            Dictionary<string, Object> param = new Dictionary<string, Object>();
            Dictionary<string, Object> output = null;

            int nInformViewCount = m_InformWallManager.GetInformViewCount();
            // SingleOrDefault throws if more than one window is named "Overlay", and gives null
            // when there is none.
            Window w = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "Overlay");
            if (nInformViewCount > 0
                && w.WindowState == WindowState.Maximized
                && m_Setting.m_bAirViewEnable){
                param["Enabled"] = true;
            }
            else
            {
                param["Enabled"] = false;
            }

            if (m_AirViewOperation != null) {
                m_AirViewOperation.ExecOperation(param, ref output);
            }
        }

        /// <summary>
        /// Lets execAcquireDisplayView run through Dispatcher.Invoke while still returning its two
        /// out values.
        /// </summary>
        private delegate void AcquireDisplayViewInGUIThread(int ViewID, ref bool bSuccess, ref object ViewHandle);
        /// <summary>
        /// Called by the display view manager to claim a view. On the GUI thread it runs directly;
        /// from other threads it blocks until the GUI thread has run the acquire.
        /// </summary>
        bool IPMGUIDisplayViewController.AcquireDisplayView(int ViewID, ref object ViewHandle)
        {
            bool bSuccess = true;

            if (Thread.CurrentThread == m_GuiThread)
            {
                this.execAcquireDisplayView(ViewID, ref bSuccess, ref ViewHandle);
            }
            else
            {
                AcquireDisplayViewInGUIThread acquire = new AcquireDisplayViewInGUIThread(this.execAcquireDisplayView);
                // Lambdas cannot capture ref parameters, so the values are copied into locals,
                // updated inside the synchronous Invoke and copied back afterwards.
                bool success = bSuccess;
                object handle = ViewHandle;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    acquire(ViewID, ref success, ref handle);
                }));
                bSuccess = success;
                ViewHandle = handle;
            }

            return bSuccess;
        }

        /// <summary>
        /// Forwards the appearance change to the inform wall manager on the GUI thread and returns
        /// its result, blocking callers on other threads until it is done.
        /// </summary>
        bool IPMGUIDisplayViewController.ChangeAppearance(int ViewID, Dictionary<string, Object> Info)
        {
            bool noerr = true;
            if (Thread.CurrentThread == m_GuiThread)
            {
                return this.m_InformWallManager.ChangeAppearance(ViewID, Info);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    noerr = this.m_InformWallManager.ChangeAppearance(ViewID, Info);
                }));
            }

            return noerr;
        }

        /// <summary>
        /// Both branches do the same thing: seed the general error, reset the event, issue the mode
        /// change and wait without limit for OnChangeDisplayModeReturn. The result is false when
        /// the call itself failed or the reply code is negative.
        /// </summary>
        bool IPMGUIDisplayViewController.ChangeDisplayMode(int NewModeID)
        {
            bool noerr = true;
            if (Thread.CurrentThread == m_GuiThread)
            {
                this.m_WorkingCallError = (int)NSS_ERRORCODE.NSS_GENERAL_ERROR;
                this.m_CMDReturnEvent.Reset();
                noerr = this.m_InformWallManager.ChangeDisplayMode(NewModeID, new NSIWReturnHandler(OnChangeDisplayModeReturn));
                // This wait ends only after OnChangeDisplayModeReturn sets the event. When running
                // on the GUI thread, the manager must therefore deliver that reply without needing
                // this dispatcher.
                NSSModelUtils.Wait(this.m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                if (noerr == false || m_WorkingCallError < (int)NSS_ERRORCODE.NSS_OK)
                {
                    PMSystem.OutputDebugMessage("Change display mode failed!!!");
                    return false;
                }

                return true;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.m_WorkingCallError = (int)NSS_ERRORCODE.NSS_GENERAL_ERROR;
                    this.m_CMDReturnEvent.Reset();
                    noerr = this.m_InformWallManager.ChangeDisplayMode(NewModeID, new NSIWReturnHandler(OnChangeDisplayModeReturn));
                    NSSModelUtils.Wait(this.m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                    if (noerr == false || m_WorkingCallError < (int)NSS_ERRORCODE.NSS_OK)
                    {
                        PMSystem.OutputDebugMessage("Change display mode failed!!!");
                        noerr = false;
                    }
                }));
            }

            return noerr;
        }

        private void OnChangeDisplayModeReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnChangeDisplayModeReturn");
            this.m_WorkingCallError = (int)InData["ErrorCode"];
            this.m_CMDReturnEvent.Set();
        }

        private delegate void ReleaseDisplayViewInGUIThread(int ViewID);
        /// <summary>
        /// Releases a view on the GUI thread. Callers on other threads block in Dispatcher.Invoke
        /// until the release, including its own wait for the native reply, has finished.
        /// </summary>
        void IPMGUIDisplayViewController.ReleaseDisplayView(int ViewID)
        {
            if (Thread.CurrentThread == m_GuiThread)
            {
                this.execReleaseDisplayView(ViewID);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new ReleaseDisplayViewInGUIThread(this.execReleaseDisplayView), ViewID);
            }
        }

        /// <summary>
        /// Reports 0 while automatic layout changes are on, and the manager's current layout number
        /// otherwise.
        /// </summary>
        int IPMGUIDisplayViewController.GetDisplayMode()
        {
            if (m_InformWallManager.IsAutoChangeLayout())
            {
                return 0;
            }
            return m_InformWallManager.GetCurrentLayout();
        }

        /// <summary>
        /// Switches from standby to the inform-wall windows when no view exists yet, then hands out
        /// the handle of a view that was pre-acquired into the cache and removes that entry. A view
        /// ID missing from the cache, or cached as null, fails with a null handle. AirView status
        /// is refreshed in every case.
        /// </summary>
        private void execAcquireDisplayView(int ViewID, ref bool bSuccess, ref object ViewHandle)
        {
            PMSystem.OutputDebugMessage("execAcquireDisplayView enter");
            bool bRet = true;
            ViewHandle = null;

            #region switch windwow
            // AcquireDisplayViewToCache has normally already raised the count and switched windows
            // for the first view. That makes this branch run only for a claim when no view exists,
            // and such a claim then misses the cache.
            int count = m_InformWallManager.GetInformViewCount();
            if (count == 0)
            {
                #region switch windows
                // Clears the static projection flag before the windows change.
                // ReleaseDisplayHelper sets it again at the start of every release.
                this.SetProjectionState(false);

                //set InformWall size at here
                Window InformWall = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "InformWall");
                // Starts from the WPF primary-screen size and lets DpiConverter replace both
                // values using the InformWall window. The result sizes the projection window
                // below.
                double finalScreenWidth = SystemParameters.PrimaryScreenWidth;
                double finalScreenHeight = SystemParameters.PrimaryScreenHeight;
                DpiConverter.GetNativePrimaryScreenSize(InformWall, ref finalScreenWidth, ref finalScreenHeight);

                // Its result decides the whole acquire. If Show fails, no cached handle is handed
                // out and bSuccess is false.
                bRet = m_InformWallWindow.Show();

                Window StanbyWin = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "Standby");
                StanbyWin.WindowState = WindowState.Maximized;
                IntPtr hwndStandby = new WindowInteropHelper(StanbyWin).Handle;
                

                /* for new design for showup standb window */
                if (InitWindow.mLaunchedByHelperService)
                {
                    // The standby window is shown here only when the application was launched by
                    // the helper service. Otherwise it is just maximised.
                    m_StandbyWindow.Show();
                    ShowWindow((int)hwndStandby, SW_SHOW);
                }

                // The projection window is a native window found by title. It is shown and then
                // placed at the top, covering the screen size computed above.
                IntPtr hProjectionWnd = FindWindow(null, "ProjectionWindow");
                ShowWindow((int)hProjectionWnd, SW_SHOW);
                SetWindowPos((int)hProjectionWnd, HWND_TOP, 0, 0, (int)finalScreenWidth, (int)finalScreenHeight, SWP_NOSENDCHANGING);

                // The overlay is maximised and brought to the foreground last, so it sits above
                // the projection window for interaction.
                Window OverlayWnd = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "Overlay");
                OverlayWnd.WindowState = WindowState.Maximized;
                OverlayWnd.Show();
                IntPtr hwndOverlay = new WindowInteropHelper(OverlayWnd).Handle;
                SwitchToThisWindow(hwndOverlay, true);
                #endregion switch windows
            }

            // Whether the window switch succeeded, or was not needed because views already exist,
            // determines whether the cache is consulted at all.
            if (bRet) {
                DisplayViewData cacheElement = null;
                if (m_DisplayViewCache.ContainsKey(ViewID))
                {
                    if ((cacheElement = m_DisplayViewCache[ViewID]) != null)
                    {
                        ViewHandle = cacheElement.ViewHandle;
                        m_DisplayViewCache.Remove(ViewID);
                        bRet = true;
                        PMSystem.OutputDebugMessage("Find view handle in cache:{0}", ViewHandle);
                    }
                    else
                    {
                        bRet = false;
                        PMSystem.OutputDebugMessage("Not Find view handle in cache");
                    }
                }
                else
                {
                    bRet = false;
                    PMSystem.OutputDebugMessage("Not Find view handle in cache");
                }
                            
                bSuccess = bRet;
            }
            else {
                bSuccess = false;
                PMSystem.OutputDebugMessage("Switch windwow failed!!!");
            }



            #endregion switch windwow
            this.UpdateAirViewStatus();
        }

        /// <summary>
        /// Each release uses a fresh ReleaseDisplayHelper, so the event and error slot it waits on
        /// belong to that release alone.
        /// </summary>
        private void execReleaseDisplayView(int ViewID)
        {
            PMSystem.OutputDebugMessage("execReleaseDisplayView enter");
            ReleaseDisplayHelper helper = new ReleaseDisplayHelper(this, m_InformWallManager);
            helper.ReleaseDisplayView(ViewID);
            helper = null;
        }

        /* ********************************************************************************** */

        public static bool GetProjectionState()
        {
            // Static, so any caller can read the flag without holding the service instance.
            return ProjectionState;
        }

        public void SetProjectionState(bool state)
        {
            ProjectionState = state;
        }

        /// <summary>
        /// A null window tears down the current manager and returns true. Otherwise a new manager
        /// is created, initialised, bound to the window's inform wall, switched to automatic layout
        /// and started; a failure at any step disposes the manager and leaves the field null. The
        /// window is recorded once every step before Start succeeds, even if Start itself then
        /// fails.
        /// </summary>
        public bool SetInformWallWindow(IInformWallWindow informWallWindow)
        {
            if (informWallWindow == null && m_InformWallManager != null)
            {
                m_InformWallManager.Dispose();
                m_InformWallManager = null;
                return true;
            }

            bool noerr = true;
            // CreateInstance writes the new manager into the field through the ref argument,
            // replacing any earlier value.
            noerr = NSInformWallManagerManaged.CreateInstance(ref this.m_InformWallManager);
            if (m_InformWallManager == null)
            {
                noerr = false;
            }
            else
            {
                noerr = m_InformWallManager.Init();
                if (noerr)
                {
                    PeerMedia.IInformWall informWall = informWallWindow.GetIInformWall();

                    noerr = this.m_InformWallManager.SetInformWall(informWall);
                    if (noerr)
                    {
                        noerr = this.m_InformWallManager.EnableAutoChangeLayout(true);
                        if (noerr)
                        {
                            noerr = this.m_InformWallManager.Start();
                            this.m_InformWallWindow = informWallWindow;
                        }
                    }
                }
            }

            // Disposing on failure keeps the field null, never half-initialised, which the
            // view-count reads elsewhere depend on.
            if (noerr == false && m_InformWallManager != null)
            {
                m_InformWallManager.Dispose();
                m_InformWallManager = null;
            }
            return noerr;
        }
        
        /// <summary>
        /// Instance-level release reply: it stores the code, then signals
        /// m_ReleaseDisplayViewEvent. Releases started through ReleaseDisplayHelper deliver their
        /// replies to the helper's own handler instead.
        /// </summary>
        private void OnReleaseDisplayViewReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            this.m_WorkingReleaseDisplayViewError = (int)InData["ErrorCode"];
            PMSystem.OutputDebugMessage("OnReleaseDisplayViewReturn, ret:{0}", m_WorkingReleaseDisplayViewError);
            this.m_ReleaseDisplayViewEvent.Set();
        }

        /// <summary>
        /// Runs one release with its own event and error slot. When the last view is gone, it
        /// switches the windows back from the inform wall to standby.
        /// </summary>
        private class ReleaseDisplayHelper
        {
            NSSService m_Service;
            NSInformWallManagerManaged m_InformWallManager;
            AutoResetEvent m_ReleaseDisplayViewEvent = new AutoResetEvent(false);
            int m_WorkingReleaseDisplayViewError = 0;

            public ReleaseDisplayHelper(NSSService service, NSInformWallManagerManaged informWallManager)
            {
                this.m_Service = service;
                this.m_InformWallManager = informWallManager;
            }

            /// <summary>
            /// Marks the projection state, asks the manager to release the view, and waits without
            /// limit for the reply. A negative reply code only turns the result false; the window
            /// switch below still runs whenever no views remain.
            /// </summary>
            public bool ReleaseDisplayView(int ViewID)
            {
                bool bRet = true;
                PMSystem.OutputDebugMessage("execReleaseDisplayView enter");
                m_Service.SetProjectionState(true);
                this.m_WorkingReleaseDisplayViewError = 0;
                this.m_ReleaseDisplayViewEvent.Reset();
                this.m_InformWallManager.ReleaseDisplayView(ViewID, new NSIWReturnHandler(OnReleaseDisplayViewReturn));
                /* wait for return */

                NSSModelUtils.Wait(this.m_ReleaseDisplayViewEvent, NSSModelUtils.InfiniteTimeout);
                if (this.m_WorkingReleaseDisplayViewError < 0)
                {
                    PMSystem.OutputDebugMessage("ReleaseDisplayView failed!!!");
                    bRet = false;
                }

                // Windows change back only when this release emptied the wall. With two views,
                // releasing one returns here and leaves both the projection and inform-wall
                // windows visible.
                int count = this.m_InformWallManager.GetInformViewCount();
                if (count > 0)
                {
                    return bRet;
                }

                #region switch windwows

                // Maximising standby before hiding the projection and inform-wall windows leaves
                // standby showing once they disappear.
                Window StanbyWin = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "Standby");
                IntPtr hwndStandby = new WindowInteropHelper(StanbyWin).Handle;
                StanbyWin.WindowState = WindowState.Maximized;

                IntPtr hProjectionWnd = NSSService.FindWindow(null, "ProjectionWindow");
                NSSService.ShowWindow((int)hProjectionWnd, SW_HIDE);

                Window InformWallWin = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "InformWall");
                IntPtr hwndInformWall = new WindowInteropHelper(InformWallWin).Handle;
                // The inform wall is hidden both through its interface and through a direct native
                // SW_HIDE on its handle.
                m_Service.m_InformWallWindow.Hide();
                NSSService.ShowWindow((int)hwndInformWall, SW_HIDE);

                #endregion switch windows
                m_Service.UpdateAirViewStatus();
                return bRet;
            }

            private void OnReleaseDisplayViewReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
            {
                this.m_WorkingReleaseDisplayViewError = (int)InData["ErrorCode"];
                PMSystem.OutputDebugMessage("OnReleaseDisplayViewReturn, ret:{0}", m_WorkingReleaseDisplayViewError);
                this.m_ReleaseDisplayViewEvent.Set();
            }
        }

        /// <summary>
        /// Stores the handle only when the reply code is non-negative and a "ViewHandle" key is
        /// present, then signals the instance acquire event.
        /// </summary>
        private void OnAcquireDisplayViewReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnAcquireDisplayViewReturn");
            this.m_WorkingAcquireDisplayViewError = (int)InData["ErrorCode"];
            if (this.m_WorkingAcquireDisplayViewError >= (int)NSS_ERRORCODE.NSS_OK && InData.ContainsKey("ViewHandle"))
            {
                /* On Windows, the ViewHandle is a HWND which is the same as int */
                m_WorkingViewHandle = (IntPtr)InData["ViewHandle"];
            }

            this.m_AcquireDisplayViewEvent.Set();
        }

        /// <summary>
        /// Acquires one view from the inform wall manager and waits for the reply. Each call gets
        /// its own event and result slots, separate from the service's fields.
        /// </summary>
        private class AcquireDisplayHelper
        {
            private AutoResetEvent m_AcquireDisplayViewEvent = new AutoResetEvent(false);
            private int m_WorkingAcquireDisplayViewError = 0;
            private object m_WorkingViewHandle = null;
            NSSService m_Service;
            NSInformWallManagerManaged m_InformWallManager;
            public AcquireDisplayHelper(NSSService service, NSInformWallManagerManaged informWallManager)
            {
                this.m_Service = service;
                this.m_InformWallManager = informWallManager;
            }

            /// <summary>
            /// Asks for view ID -1 and blocks without limit until the reply arrives. A negative
            /// code gives null; a success reply without a "ViewHandle" key also leaves null.
            /// </summary>
            public object AcquireDisplayView()
            {
                this.m_WorkingAcquireDisplayViewError = 0;
                this.m_WorkingViewHandle = null;
                this.m_AcquireDisplayViewEvent.Reset();
                this.m_InformWallManager.AcquireDisplayView(-1, new NSIWReturnHandler(OnAcquireDisplayViewReturn));
                /* wait for return */
                NSSModelUtils.Wait(this.m_AcquireDisplayViewEvent, NSSModelUtils.InfiniteTimeout);
                if (this.m_WorkingAcquireDisplayViewError < (int)NSS_ERRORCODE.NSS_OK)
                {
                    PMSystem.OutputDebugMessage("AcquireDisplayView failed!!!");
                    return null;
                }

                return this.m_WorkingViewHandle;
            }

            /// <summary>
            /// Runs on whatever thread the manager uses for replies. It writes the results before
            /// setting the event, so AcquireDisplayView reads them only after they exist.
            /// </summary>
            private void OnAcquireDisplayViewReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
            {
                PMSystem.OutputDebugMessage("OnAcquireDisplayViewReturn");
                this.m_WorkingAcquireDisplayViewError = (int)InData["ErrorCode"];
                if (this.m_WorkingAcquireDisplayViewError >= (int)NSS_ERRORCODE.NSS_OK
                    && InData.ContainsKey("ViewHandle"))
                {
                    /* On Windows, the ViewHandle is a HWND which is the same as int */
                    this.m_WorkingViewHandle = (IntPtr)InData["ViewHandle"];
                }

                this.m_AcquireDisplayViewEvent.Set();
            }
        }

        /// <summary>
        /// Switches automatic layout on for the auto mode and off for any other mode; failing to
        /// switch returns null. A view is acquired and cached only in auto mode, so every other
        /// mode ends with null after the layout switch. DisplayID and bNewLayout are not read or
        /// set here.
        /// </summary>
        public NSInformViewInformManaged Get_AcquireNewDisplayView2(int DisplayMode, int DisplayID, ref bool bNewLayout)
        {
            PMSystem.OutputDebugMessage("Get_AcquireNewDisplayView");

            /* set to auto change layout if it's required */
            if (DisplayMode == (int)NSS_DisplayMode.NSS_DISPLAY_MODE_AUTO
                && m_InformWallManager.EnableAutoChangeLayout(true) == false)
            {
                PMSystem.OutputDebugMessage("Enable auto layout failed!!!");
                return null;
            }

            if (DisplayMode != (int)NSS_DisplayMode.NSS_DISPLAY_MODE_AUTO
                && m_InformWallManager.EnableAutoChangeLayout(false) == false)
            {
                PMSystem.OutputDebugMessage("Disable auto layout failed!!!");
                return null;
            }

            if (DisplayMode == (int)NSS_DisplayMode.NSS_DISPLAY_MODE_AUTO)
            {
                NSInformViewInformManaged info = null;
                object viewHandle = null;
                info = AcquireDisplayViewToCache(ref viewHandle);
                if (info == null) return null;
                PMSystem.OutputDebugMessage("Get available inform view, viewID:{0}, width:{1}, height:{2}, format:{3}"
                    , info.ID, info.Rect.width, info.Rect.height, info.Format);
                return info;
            }

            return null;
        }

        /// <summary>
        /// Gives back a view that was pre-acquired but never claimed by the display view manager.
        /// IDs that are missing, already claimed (removed from the cache) or cached as null are
        /// ignored.
        /// </summary>
        public void Release_AcquiredDisplayView(int ViewID)
        {
            if (this.m_DisplayViewCache.ContainsKey(ViewID) == false) return;
            DisplayViewData viewData = m_DisplayViewCache[ViewID];
            if (viewData == null) return;

            // The release runs before the cache entry is removed. If it is the last view, the
            // windows switch back to standby.
            ReleaseDisplayView(ViewID);
            this.m_DisplayViewCache.Remove(ViewID);
        }

        /// <summary>
        /// Private counterpart of the interface ReleaseDisplayView with the same GUI-thread
        /// marshalling, used for views this service acquired itself.
        /// </summary>
        private void ReleaseDisplayView(int ViewID)
        {
            if (Thread.CurrentThread == this.m_GuiThread)
            {
                this.execReleaseDisplayView(ViewID);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new ReleaseDisplayViewInGUIThread(this.execReleaseDisplayView), ViewID);
            }
        }

        /// <summary>
        /// Acquires a view, looks up its info, caches the handle under the view ID, and performs
        /// the standby-to-inform-wall window switch when this made the count go from 0 to 1. The
        /// returned info lets PlayMedia learn the view's ID, size and format before connecting.
        /// </summary>
        private NSInformViewInformManaged AcquireDisplayViewToCache(ref object ViewHandle)
        {
            // The count before the acquire separates the first view from later ones. With one view
            // already shown, oldCount is 1 and the window switch is skipped.
            int oldCount = m_InformWallManager.GetInformViewCount();
            AcquireDisplayHelper helper = new AcquireDisplayHelper(this, m_InformWallManager);
            ViewHandle = helper.AcquireDisplayView();
            helper = null;
            if (ViewHandle == null) return null;
            NSInformViewInformManaged info = m_InformWallManager.GetInformViewInform(ViewHandle);
            DisplayViewData dvData = new DisplayViewData();
            dvData.InformView = info;
            dvData.ViewHandle = ViewHandle;
            // Dictionary.Add throws if a view with the same ID is already cached and not yet
            // claimed.
            m_DisplayViewCache.Add((int)info.ID, dvData);

            /* switch windows if it's first one */
            int count = m_InformWallManager.GetInformViewCount();
            // Same window sequence as in execAcquireDisplayView. The count change it causes is
            // what makes that method skip its own switch later.
            if (count == 1 && oldCount == 0)
            {
                #region switch windows
                this.SetProjectionState(false);

                //set InformWall size at here
                Window InformWall = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "InformWall");
                double finalScreenWidth = SystemParameters.PrimaryScreenWidth;
                double finalScreenHeight = SystemParameters.PrimaryScreenHeight;
                DpiConverter.GetNativePrimaryScreenSize(InformWall, ref finalScreenWidth, ref finalScreenHeight);

                m_InformWallWindow.Show();

                Window StanbyWin = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "Standby");
                StanbyWin.WindowState = WindowState.Maximized;
                IntPtr hwndStandby = new WindowInteropHelper(StanbyWin).Handle;
                

                /* for new design for showup standb window */
                if (InitWindow.mLaunchedByHelperService)
                {
                    m_StandbyWindow.Show();
                    ShowWindow((int)hwndStandby, SW_SHOW);
                }

                IntPtr hProjectionWnd = FindWindow(null, "ProjectionWindow");
                ShowWindow((int)hProjectionWnd, SW_SHOW);
                SetWindowPos((int)hProjectionWnd, HWND_TOP, 0, 0, (int)finalScreenWidth, (int)finalScreenHeight, SWP_NOSENDCHANGING);

                /* for InformWall interactive */
                Window OverlayWin = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.Name == "Overlay");
                OverlayWin.WindowState = WindowState.Maximized;
                OverlayWin.Show();
                IntPtr handlOverlay = new WindowInteropHelper(OverlayWin).Handle;
                SwitchToThisWindow(handlOverlay, true);
                #endregion switch windows
            }

            return info;
        }

        /************************************************************
         * NSSService::IPMConferenceObserver::OnStatusChange methods
         * **********************************************************/
        void IPMConferenceObserver.OnStatusChange(uint Status, Dictionary<string, Object> DetailInfo)
        {
            // These fields are read only for the log lines; the GUI-thread handlers take what they
            // need either from DetailInfo itself or from the extracted ID and role.
            if (DetailInfo.ContainsKey("UserName") == true)
            {
                string userName = (string)DetailInfo["UserName"];
            }
            string JoinerID = "";
            if (DetailInfo.ContainsKey("JoinerID"))
            {
                JoinerID = (string)DetailInfo["JoinerID"];
            }

            // Defaults stand in for missing keys: the normal role and the null feature. A
            // notification without "JoinerID" is handled with an empty ID.
            int RoleType = (int)PMJoinerRoleId.PM_JOINER_ID_NORMAL;
            if (DetailInfo.ContainsKey("RoleType"))
            {
                RoleType = (int)DetailInfo["RoleType"];
            }

            int DefaultFeature = (int)FeatureDefinition.FEATURE_NULL;
            if (DetailInfo.ContainsKey("DefaultFeature"))
            {
                DefaultFeature = (int)DetailInfo["DefaultFeature"];
            }

            // Each handled status is dispatched synchronously onto the GUI thread, so joiner
            // bookkeeping and events always run there, and the library thread waits until they
            // finish. Other status values are ignored.
            switch (Status)
            {
                case (uint)PMConferenceHostNotifyMessage.PM_PBC_NTFY_JoinerNew:
                    PMSystem.OutputDebugMessage("Joiner:{0}, RoleType:{1}, DefaultFeature:{2} join!!!", JoinerID, RoleType, DefaultFeature);
                    Application.Current.Dispatcher.Invoke(
                            new System.Action(() =>
                            {
                                this.execJoinerNew(DetailInfo);
                            })
                        );
                    break;
                case (uint)PMConferenceHostNotifyMessage.PM_PBC_NTFY_JoinerExit:
                    PMSystem.OutputDebugMessage("Joiner:{0}, RoleType:{1} leave!!!", JoinerID, RoleType);
                    Application.Current.Dispatcher.Invoke(
                            new System.Action(() =>
                            {
                                this.execJoinerLeave(JoinerID, RoleType);
                            })
                        );
                    break;
                case (uint)PMConferenceHostNotifyMessage.PM_PBC_NTFY_JoinerRoleInfo:
                    PMSystem.OutputDebugMessage("Joiner:{0}, RoleType:{1} leave!!!", JoinerID, RoleType);
                    Application.Current.Dispatcher.Invoke(
                            new System.Action(() =>
                            {
                                this.execJoinerAttributeChanged(JoinerID, RoleType);
                            })
                        );
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds an NSSHostJoiner from the notification, subscribes the shared status handler,
        /// stores it, tells the admin in restricted mode, attaches the joiner's control channel and
        /// finally raises JoinersEntered. Missing keys fall back to an empty name and ID, the
        /// normal role and the null feature.
        /// </summary>
        private void execJoinerNew(Dictionary<string, Object> InfoData)
        {
            PMSystem.OutputDebugMessage("Pc2TvServer::execOnJoinerNew");

            String userName = "";
            if (InfoData.ContainsKey("UserName"))
            {
                userName = (string)InfoData["UserName"];
            }

            String JoinerID = "";
            if (InfoData.ContainsKey("JoinerID"))
            {
                JoinerID = (String)InfoData["JoinerID"];
            }

            int RoleType = (int)PMJoinerRoleId.PM_JOINER_ID_NORMAL;
            if (InfoData.ContainsKey("RoleType"))
            {
                RoleType = (int)InfoData["RoleType"];
            }

            int DefaultFeature = (int)FeatureDefinition.FEATURE_NULL;
            if (InfoData.ContainsKey("DefaultFeature"))
            {
                DefaultFeature = (int)InfoData["DefaultFeature"];
            }

            /* create joiner object */
            NSSHostJoiner Joiner = new NSSHostJoiner(this);
            // The joiner is subscribed before it becomes visible in m_Joiners, so no status change
            // can arrive unhandled once other code can find it.
            Joiner.JoinerID = JoinerID;
            Joiner.RoleType = RoleType;
            Joiner.UserName = userName;
            Joiner.DefaultFeature = (uint)DefaultFeature;
            Joiner.FeatureStatusChanged += this.m_FeatureStatusChangedHandler;

            // Add throws if a joiner with the same ID is already present.
            lock (this.m_csJoiner)
            {
                this.m_Joiners.Add(JoinerID, Joiner);
            }

            /* notify the admin of the new join */
            if (m_ConferenceControlMode == (int)NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_RESTRICTED)
            {
                // Only in restricted mode is the admin told of the new joiner, through the
                // AddJoiner command.
                String commandName = "AddJoiner";
                Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                commandData["JoinerID"] = JoinerID;
                this.SendCMD2Admin(commandName, commandData);
            }

            Console.WriteLine("Pc2TvServer::execOnJoinerNew - joiner name:{0}, type:{1}, user name:{2}", JoinerID, RoleType, userName);

            /* get joiner control channel */
            PMPBCManaged pbcMgr = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
            // The joiner becomes the GUI delegate of its own control channel before subscribers of
            // JoinersEntered see it.
            pbcMgr.SetGUIDelegate(Joiner);
            Joiner.JoinerPBC = pbcMgr;
            
            /* notify GUI the session is complete */
            if (this.JoinersEntered != null)
            {
                this.JoinersEntered(this, Joiner);
            }
        }

        /// <summary>
        /// Removes the joiner and unsubscribes its status handler under the lock. In restricted
        /// mode it then either tells the admin about the departure or, when the admin itself left,
        /// returns everyone to normal mirroring. JoinerLeaving is raised last.
        /// </summary>
        private void execJoinerLeave(string JoinerID, int RoleType)
        {
            PMSystem.OutputDebugMessage("Pc2TvServer::execJoinerLeave");

            // The indexer expects the joiner to be present. The handler is detached before removal
            // so a late status change no longer reaches MirrorStatusChanged.
            lock (this.m_csJoiner)
            {
                NSSHostJoiner Joiner = (NSSHostJoiner)this.m_Joiners[JoinerID];
                Joiner.FeatureStatusChanged -= this.m_FeatureStatusChangedHandler;
                this.m_Joiners.Remove(JoinerID);
            }
            
            if (m_ConferenceControlMode == (int)NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_RESTRICTED)
            {
                /* notify other joiners when admin exited */
                if (m_AdminName != JoinerID)
                {
                    // A non-admin leaving is reported to the admin with RemoveJoiner.
                    String commandName = "RemoveJoiner";
                    Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                    commandData["JoinerID"] = JoinerID;
                    this.SendCMD2Admin(commandName, commandData);
                }
                else
                {
                    // When the admin leaves, all mirrors are stopped and awaited before the mode
                    // returns to free control. Only then is each remaining joiner sent
                    // ChangeToNormal; the departed admin is already out of m_Joiners.
                    this.StopAllMirror();
                    this.ConferenceControlMode = NSSConferenceControlMode.MODE_FREE_CONTROL;
                    /* notify all joiners the admin exit and return to mirror mode*/
                    Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                    foreach (var entry in this.m_Joiners)
                    {
                        this.SendCMD2Joiner(entry.Key, "ChangeToNormal", commandData);
                    }
                }
            }


            /* notify gui leave */
            if (this.JoinerLeaving != null)
            {
                this.JoinerLeaving(this, JoinerID);
            }
        }

        /// <summary>
        /// The conference role makes this joiner the admin and switches to auto control. Any other
        /// role value is treated as losing admin status and switches back to free control. Both
        /// paths stop and await every mirror before changing the mode.
        /// </summary>
        private void execJoinerAttributeChanged(string JoinerID, int RoleType)
        {
            PMSystem.OutputDebugMessage("Pc2TvServer::execOnJoinerAttributeChange");
            if (RoleType == (int)PMJoinerRoleId.PM_JOINER_ID_CONFERENCE)
            {
                /* joiner become admin */
                this.m_AdminName = JoinerID;
                // Stopping first means no presentation started under the old mode survives the
                // switch. The ConferenceControlMode setter then raises its event.
                this.StopAllMirror();
                this.ConferenceControlMode = NSSConferenceControlMode.MODE_AUTO_CONTROL;
                /* notify other joiners restricted mirror mode are turned on*/
                Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                // The new admin is excluded, and every other joiner is sent ChangeToConfCtrl.
                foreach (var entry in this.m_Joiners)
                {
                    if (entry.Key != JoinerID) this.SendCMD2Joiner(entry.Key, "ChangeToConfCtrl", commandData);
                }
            }
            else
            {
                /* joiner lose admin status */
                this.StopAllMirror();
                this.ConferenceControlMode = NSSConferenceControlMode.MODE_FREE_CONTROL;
                /* notify all joiners restricted mirror mode are leaved */
                Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                // Every joiner, including the one whose role changed, is sent ChangeToNormal.
                foreach (var entry in this.m_Joiners)
                {
                    this.SendCMD2Joiner(entry.Key, "ChangeToNormal", commandData);
                }
            }
        }

        /*********************************************
         * NSSService::IPMOperationExecutor methods
         * *******************************************/

        bool IPMOperationExecutor.ExecOperation(OperationManaged Operation, bool bWait)
        {
            // Queued operations are never executed here. Only ExecSelfOperation does any work for
            // this executor.
            return false;
        }

        /// <summary>
        /// Returns false when no WPF application exists. Otherwise it runs the named operation
        /// synchronously on the GUI thread and stores its code under "ErrorCode". Names other than
        /// the four handled ones leave OutData untouched and return true.
        /// </summary>
        bool IPMOperationExecutor.ExecSelfOperation(string OperationName, Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            if (Application.Current == null)
            {
                return false;
            }
            bool noerr = true;
            // Each branch reads its inputs with direct casts and Convert.ToUInt32. A missing key
            // or a non-string controller or device ID throws inside the dispatched call.
            Application.Current.Dispatcher.Invoke(
               (System.Action)(() =>
               {
                  if (OperationName == "PM_OP_PlayMedia")
                   {
                       string ControllerName = (string)InData["ControllerName"];
                       UInt32 FeatureID = Convert.ToUInt32(InData["FeatureID"]);
                       int ops_ret = this.PlayMedia(ControllerName, FeatureID);
                       if (ops_ret != (int)NSS_ERRORCODE.NSS_OK)
                       {
                           noerr = false;
                       }
                       OutData["ErrorCode"] = ops_ret;
                   }

                   if (OperationName == "PM_OP_PlayRtsp_Open")
                   {
                       string ControllerName = (string)InData["ControllerName"];
                       UInt32 FeatureID = Convert.ToUInt32(InData["FeatureID"]);
                       int ops_ret = this.OpenRtsp(ControllerName, FeatureID);
                       if (ops_ret != (int)NSS_ERRORCODE.NSS_OK)
                       {
                           noerr = false;
                       }
                       OutData["ErrorCode"] = ops_ret;
                   }

                   if (OperationName == "PM_OP_PlayRtsp_Start")
                   {
                       string DeviceID = (string)InData["DeviceID"];
                       UInt32 FeatureID = Convert.ToUInt32(InData["FeatureID"]);
                       int ops_ret = this.StartRtspMirror(DeviceID, FeatureID);
                       if (ops_ret != (int)NSS_ERRORCODE.NSS_OK)
                       {
                           noerr = false;
                       }
                       OutData["ErrorCode"] = ops_ret;
                   }

                   if (OperationName == "PM_OP_PlayRtsp_Stop")
                   {
                       string DeviceID = (string)InData["DeviceID"];
                       UInt32 FeatureID = Convert.ToUInt32(InData["FeatureID"]);
                       int ops_ret = this.StopRtspMirror(DeviceID, FeatureID);
                       if (ops_ret != (int)NSS_ERRORCODE.NSS_OK)
                       {
                           noerr = false;
                       }
                       OutData["ErrorCode"] = ops_ret;
                   }
               }
               )
           );

            return noerr;
        }

        /// <summary>
        /// Removes the binding ID from both HID maps. Dictionary.Remove on a missing key does
        /// nothing, so the result is always true.
        /// </summary>
        bool IPMOperationExecutor.RemoveOperation(UInt32 BindindID)
        {
            this.m_HIDOperations.Remove(BindindID);
            this.m_HIDAttributes.Remove(BindindID);
            return true;
        }

        /// <summary>
        /// Records operations by name: HID event and HID attribute operations per binding ID, and
        /// the AirView control operation in a single slot, where a later registration replaces the
        /// earlier one. Other operation names are accepted and ignored.
        /// </summary>
        bool IPMOperationExecutor.SetOperation(OperationManaged Operation, UInt32 BindindID)
        {
            string opName = Operation.GetOperationName();
            if (Operation.GetOperationName() == "PMDT_OP_SendHIDEvent")
            {
                this.m_HIDOperations[BindindID] = Operation;
            }
            if (Operation.GetOperationName() == "PMDT_OP_SendHIDEvent_Attribute") {
                this.m_HIDAttributes[BindindID] = Operation;
            }

            if(Operation.GetOperationName() == "PM_OP_AirView_Control")
            {
                this.m_AirViewOperation = Operation;
            }

            return true;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Callers iterating it see, and can collide with,
        /// changes made by the joiner handlers.
        /// </summary>
        public Dictionary<string,Object> Joiners
        {
            get
            {
                return m_Joiners;
            }
        }

        public Dictionary<uint ,Object> HIDOperations
        {
            get
            {
                return m_HIDOperations;
            }
        }

        public Dictionary<uint, Object> HIDAttributes
        {
            get
            {
                return m_HIDAttributes;
            }
        }

        /**************************************************************************
         * NSSService::IPMJobDelegate methods
         ***************************************************************************/
       
        bool IPMJobDelegate.OnNewJob(string JobName, PMJobManaged Job)
        {
            // Decides on the GUI thread whether the job runner may start a job, and binds an
            // NSSOfferJob to each accepted one. A rejection raises an EventDone event with an
            // error code on the job and returns false. Unknown job names are accepted without an
            // implementation.
            bool bCancel = false;
            Application.Current.Dispatcher.Invoke(
                   (System.Action)(() =>
                   {
                       PMSystem.OutputDebugMessage("IPMJobDelegate.OnNewJob - JobName:{0}", JobName);

                       // Transfers are refused while another offer job is pending. At the
                       // presenter limit, overwrite must be enabled and the job must carry a true
                       // "Force" parameter to push out the longest presenter. Without Force it is
                       // refused with no-resource: for example, a limit of 1, one presenter,
                       // overwrite on and Force missing rejects the transfer.
                       if (JobName == "NS_CMD_Transfer")
                       {
                           if (this.m_pOfferJob != null)
                           {
                               Dictionary<string, Object> returnDic = new Dictionary<string, Object>();
                               returnDic["EventName"] = "EventDone";
                               returnDic["ErrorCode"] = (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;
                               Job.RaiseEvent(returnDic);
                               bCancel = true;
                               return;
                           }

                           List<NSSHostJoiner> presenters = this.GetCurrentPresenters();
                           if (presenters.Count >= m_Setting.MaxConcurrentPresenter)
                           {
                               if (m_Setting.OverwriteEnable)
                               {
                                   Boolean bForce = false;
                                   Dictionary<string, Object> jobData = Job.GetJobParameters();
                                   if (jobData.ContainsKey("Force"))
                                   {
                                       bForce = Convert.ToBoolean(jobData["Force"]);
                                   }

                                   // A forced transfer stops and awaits the longest presenter
                                   // first. That stop job occupies m_pOfferJob until OnJobFinish
                                   // clears it, and only then is the transfer job bound.
                                   if (bForce)
                                   {
                                       NSSHostJoiner presenter = this.GetLongestPresenter(presenters);
                                       if (presenter != null)
                                       {
                                           this.StopMirror(presenter, true);
                                       }
                                   }
                                   else
                                   {
                                       Dictionary<string, Object> returnDic = new Dictionary<string, Object>();
                                       returnDic["EventName"] = "EventDone";
                                       returnDic["ErrorCode"] = (int)NSS_ERRORCODE.NSS_HOST_JOINER_NO_RESOURCE;
                                       Job.RaiseEvent(returnDic);
                                       bCancel = true;
                                       return;
                                   }
                               }
                               else
                               {
                                   Dictionary<string, Object> returnDic = new Dictionary<string, Object>();
                                   returnDic["EventName"] = "EventDone";
                                   returnDic["ErrorCode"] = (int)NSS_ERRORCODE.NSS_HOST_JOINER_NO_RESOURCE;
                                   Job.RaiseEvent(returnDic);
                                   bCancel = true;
                                   return;
                               }
                           }

                           // The offer job is bound to the runner's job and becomes the single
                           // pending job. Further requests are refused until OnJobFinish clears
                           // it.
                           PMSystem.OutputDebugMessage("IPMJobDelegate.OnNewJob - Setup transfer job");
                           NSSOfferJob offerJob = new NSSOfferJob();
                           offerJob.Init("NS_CMD_Transfer", Job, this);
                           Job.SetJobImpl(offerJob);
                           this.m_pOfferJob = offerJob;
                           return;
                       }

                       // Stop, suspend and resume jobs are accepted whenever no offer job is
                       // pending. They skip the presenter limit.
                       if (JobName == "NSS_CMD_StopFeature")
                       {
                           if (this.m_pOfferJob != null)
                           {
                               Dictionary<string, Object> returnDic = new Dictionary<string, Object>();
                               returnDic["EventName"] = "EventDone";
                               returnDic["ErrorCode"] = (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;
                               Job.RaiseEvent(returnDic);
                               bCancel = true;
                               return;
                           }

                           PMSystem.OutputDebugMessage("IPMJobDelegate.OnNewJob - Setup stop job");
                           NSSOfferJob offerJob = new NSSOfferJob();
                           offerJob.Init("NSS_CMD_StopFeature", Job, this);
                           Job.SetJobImpl(offerJob);
                           this.m_pOfferJob = offerJob;
                           return;
                       }

                       if (JobName == "NSS_CMD_SuspendFeature")
                       {
                           if (this.m_pOfferJob != null)
                           {
                               Dictionary<string, Object> returnDic = new Dictionary<string, Object>();
                               returnDic["EventName"] = "EventDone";
                               returnDic["ErrorCode"] = (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;
                               Job.RaiseEvent(returnDic);
                               bCancel = true;
                               return;
                           }

                           PMSystem.OutputDebugMessage("IPMJobDelegate.OnNewJob - Setup suspend job");
                           NSSOfferJob offerJob = new NSSOfferJob();
                           offerJob.Init("NSS_CMD_SuspendFeature", Job, this);
                           Job.SetJobImpl(offerJob);
                           this.m_pOfferJob = offerJob;
                           return;
                       }

                       if (JobName == "NSS_CMD_ResumeFeature")
                       {
                           if (this.m_pOfferJob != null)
                           {
                               Dictionary<string, Object> returnDic = new Dictionary<string, Object>();
                               returnDic["EventName"] = "EventDone";
                               returnDic["ErrorCode"] = (int)NSS_ERRORCODE.NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING;
                               Job.RaiseEvent(returnDic);
                               bCancel = true;
                               return;
                           }

                           PMSystem.OutputDebugMessage("IPMJobDelegate.OnNewJob - Setup resume job");
                           NSSOfferJob offerJob = new NSSOfferJob();
                           offerJob.Init("NSS_CMD_ResumeFeature", Job, this);
                           Job.SetJobImpl(offerJob);
                           this.m_pOfferJob = offerJob;
                       }
                   }
                   )
               );

            // True lets the runner go ahead; false means the job was already answered with
            // EventDone.
            return !bCancel;
        }

        /* ************************************************
         * NSSofferJob related methods
         * ***********************************************/
        public void OnJobFinish(NSSOfferJob Job, int Result, Dictionary<string, Object> ResultDic, string JobName)
        {
            // Called when an offer job completes. Transfers update the joiner's display and
            // present time, and stops release any waiting StopMirror; suspend and resume need
            // nothing further. In every case the pending job is disposed and cleared, which allows
            // the next start or stop.
            PMSystem.OutputDebugMessage("OnJobFinish - {0} is finished", JobName);
            if (JobName == "NS_CMD_Transfer")
            {
                this.OnTransferJobFinish(Job, Result, ResultDic);
            }
            else
                if (JobName == "NSS_CMD_StopFeature")
                {
                    this.OnStopJobFinish(Job, Result, ResultDic);
                }
                else
                    if (JobName == "NSS_CMD_SuspendFeature")
                    {

                    }
                    else
                        if (JobName == "NSS_CMD_ResumeFeature")
                        {

                        }

            // Disposes the service's pending job rather than the Job argument. Clearing the field
            // is what lets the next request pass the still-running checks.
            this.m_pOfferJob.Dispose();
            this.m_pOfferJob = null;
        }
        
        /// <summary>
        /// Maps the desktop and camera feature IDs to the names sent to the admin UI. Zero and
        /// unknown IDs give an empty string.
        /// </summary>
        private string FeatureID2Name(UInt32 id)
        {
            switch (id)
            {
                case 0: return "";
                case (uint)FeatureDefinition.FEATURE_DESKTOP: return "PM_Feature_Desktop";
                case (uint)FeatureDefinition.FEATURE_CAM: return "PM_Feature_Cam";
                default: return "";
            }
        }

        /// <summary>
        /// Sends a command to the current admin's peer and returns false when no channel exists for
        /// m_AdminName, for example while no admin has been set.
        /// </summary>
        private bool SendCMD2Admin(string cmd, Dictionary<string, Object> InData)
        {
            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(m_AdminName);
            if (pbc == null)
            {
                return false;
            }

            return pbc.IssueCommand2Peer(cmd, InData, null, 0);
        }

        /// <summary>
        /// Same as SendCMD2Admin for any joiner. The result is false when the host has no control
        /// channel for that ID.
        /// </summary>
        private bool SendCMD2Joiner(string JoinerID, string cmd, Dictionary<string, Object> InData)
        {
            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
            if (pbc == null)
            {
                return false;
            }

            return pbc.IssueCommand2Peer(cmd, InData, null, 0);
        }

        /// <summary>
        /// On success with a real display, records the display ID and the current time on the
        /// joiner; GetLongestPresenter later picks the joiner whose recorded time is oldest. On
        /// failure in restricted mode, it tells the admin with UpdateAdmUIStop, naming the
        /// presenter and feature.
        /// </summary>
        private void OnTransferJobFinish(NSSOfferJob Job, int Result, Dictionary<string, Object> ResultDic)
        {
            if (Result == (int)NSS_ERRORCODE.NSS_OK)
            {
                // A display ID of -1 means the transfer did not take a display, so no joiner state
                // changes.
                if (Job.m_DisplayID != -1)
                {
                    Dictionary<string, Object> jobParams = Job.GetJobParameters();
                    string JoinerID = "";
                    if (jobParams.ContainsKey("NextName")) JoinerID = (String)jobParams["NextName"];
                    if (JoinerID != "")
                    {
                        // A joiner that left before the transfer finished is skipped.
                        Object joinerObj;
                        if (this.m_Joiners.TryGetValue(JoinerID, out joinerObj))
                        {
                            NSSHostJoiner joiner = (NSSHostJoiner)joinerObj;
                            joiner.DisplayID = Job.m_DisplayID;
                            joiner.LastPresentTime = NSSModelUtils.CurrentTimeStamp;
                        }
                    }
                }
            }
            else
            {
                // The feature name falls back to an empty string when the job carried no FeatureID
                // or an unknown one, and the presenter to an empty ID when NextName is missing.
                if (m_ConferenceControlMode == (int)NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_RESTRICTED)
                {
                    string featureName = "";
                    Dictionary<string, Object> jobParams = Job.GetJobParameters();
                    if (jobParams.ContainsKey("FeatureID"))
                    {
                        featureName = FeatureID2Name(Convert.ToUInt32(jobParams["FeatureID"]));
                    }

                    string JoinerID = "";
                    if (jobParams.ContainsKey("NextName")) JoinerID = (String)jobParams["NextName"];
                    string commandName = "UpdateAdmUIStop";
                    Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                    commandData["Presenter"] = JoinerID;
                    commandData["FeatureName"] = featureName;
                    this.SendCMD2Admin(commandName, commandData);
                }
                PMSystem.OutputDebugMessage("Transfer failed! error:{0}", Result);
            }
        }

        /// <summary>
        /// Success and failure both end by setting the stop event, so a StopMirror waiting with
        /// bWait always wakes once the job finishes. A failure is only logged.
        /// </summary>
        private void OnStopJobFinish(NSSOfferJob Job, int Result, Dictionary<string, Object> ResultDic)
        {
            if (Result == (int)NSS_ERRORCODE.NSS_OK)
            {
                Dictionary<string, Object> jobParams = Job.GetJobParameters();
                if (jobParams.ContainsKey("Requester"))
                {
                    string JoinerID = (string)jobParams["Requester"];
                }
            }
            else
            {
                PMSystem.OutputDebugMessage("Stop failed! error:{0}", Result);
            }

            // StopMirror and StopAllMirror can block forever without this signal, so it must stay
            // outside both branches.
            this.m_StopMirrorFinishEvent.Set();
        }

        /* ************************************************
         * Export funtions
         * ***********************************************/

        private void SetPreference()
        {
            /* setup audio output mode */
            NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
            // Posts the fixed player preferences as a sequence of notifications. These cover the
            // audio receiver, decoder and mode, the feature mask, desktop options, the
            // AirplayService_* and RTSPService_* enable and attribute settings, and the video
            // render name. The dictionary is cleared between posts, so each notification carries
            // only the keys added since the previous one.
            Dictionary<string, object> notifData = new Dictionary<string, object>();
            notifData.Add("VALUE", "VS_Audio_Receiver_Active");
            notifMgr.PostNotification("PM_VSC_VSAudioReceiver_Name", notifData);

            notifData.Clear();
            notifData.Add("VALUE", "Decoder_AAC");
            notifMgr.PostNotification("PM_VSC_VSAudioDecoder_Name", notifData);

            notifData.Clear();
            notifData.Add("VALUE", "PM_VS_Mode_Push");
            notifMgr.PostNotification("PM_VS_Audio_Mode", notifData);

            notifData.Clear();
            UInt32 featureMask = 0x2000;  /* PM_FEATURE_MASK_AUDIO_ADE */
            notifData.Add("VALUE", featureMask);
            notifMgr.PostNotification("PM_Feature_Requirement", notifData);

            #region desktop size
            notifData.Clear();
            UInt32 desktopOptions = 12086;
            notifData.Add("VALUE", desktopOptions);
            notifMgr.PostNotification("PM_Desktop_SupportOptions", notifData);
            #endregion

            /* AirPlay server */
            notifData.Clear();
            // The enable flag is always posted, false as well as true, so the service state
            // follows the setting on every start.
            if (m_Setting.AllowAirplay)
            {
                notifData.Add("VALUE", true);
            }
            else
            {
                notifData.Add("VALUE", false);
            }
            notifMgr.PostNotification("AirplayService_Enable", notifData);

            // The passcode and YouTube keys are added only when their settings are on. When a
            // setting is off the key is simply absent.
            notifData.Clear();
            notifData.Add("DeviceName", InitWindow.HostName);
            notifData.Add("MacAddress", "auto");
            notifData.Add("IPAddress", "auto");
            notifData.Add("ScreenWidth", 1920);  /* these two para are used in test mode */
            notifData.Add("ScreenHeight", 1080);
            if (m_Setting.AllowAirplayPasscode)
            {
                notifData.Add("EnablePassCode", true);
            }

            if (m_Setting.AllowAirplayYoutube)
            {
                notifData.Add("EnableYoutube", true);
            }
            notifMgr.PostNotification("AirplayService_Attributes", notifData);

            /* RTSP server */
            notifData.Clear();
            if (m_Setting.AllowRTSP)
            {
                notifData.Add("VALUE", true);
            }
            else
            {
                notifData.Add("VALUE", false);
            }
            notifMgr.PostNotification("RTSPService_Enable", notifData);

            // The RTSP attributes carry the executing assembly's version, the machine's DNS host
            // name and the company and product strings from settings.
            string myVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            notifData.Clear();
            notifData.Add("DeviceName", System.Net.Dns.GetHostName());
            notifData.Add("Verson", myVersion);
            notifData.Add("Company", m_Setting.m_Company);
            notifData.Add("Product", m_Setting.m_Product);
            notifMgr.PostNotification("RTSPService_Attributes", notifData);

            notifData.Clear();
            notifData.Add("VALUE", m_Setting.m_InformWallVideoRender);
            notifMgr.PostNotification("InformWall_VideoRender_Name", notifData);
        }

        /// <summary>
        /// Sets the desktop password through a notification. An empty string is posted when the
        /// code switch is off.
        /// </summary>
        private void SetupLoginCode(string LoginCode)
        {
            NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<string, object> notifData = new Dictionary<string, object>();
            notifData.Add("VALUE", LoginCode);
            notifMgr.PostNotification("PM_Desktop_Password", notifData);
        }

        /// <summary>
        /// Loads the admin password from the settings registry key, falling back to a fixed default
        /// when no value exists. It then tells the conference host that the conference role uses
        /// this password. OnSetAdmPassword and OnResetAdmPassword keep the stored value in step.
        /// </summary>
        private void SetupAdminPassword()
        {
            string adminPassword;
            RegistryKey rk = null;
            // The key is opened writable and is expected to exist already.
            rk = Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            if (rk.GetValue("AdminPassword") != null)
            {
                adminPassword = System.Convert.ToString(rk.GetValue("AdminPassword"));
            }
            else
            {
                adminPassword = "adminpwd";
            }
            /* notify the JoinerManager with new setting*/
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
            commandData.Add("PM_PBC_CMD_Set_Host_RoleType", (int)PMJoinerRoleId.PM_JOINER_ID_CONFERENCE);
            commandData.Add("PM_PBC_CMD_Set_Host_Password", adminPassword);
            PMConferenceHostManaged ConferenceHost = PMConferenceHostManaged.defaultConferenceHost();
            ConferenceHost.Command("PM_PBC_CMD_Set_Host_RoleInfo", commandData, null);
        }

        /// <summary>
        /// Collects joiners whose FeatureStatus is PLAY at this moment. It reads the joiner objects
        /// directly rather than m_Presenters, and returns an empty list when none are playing.
        /// </summary>
        private List<NSSHostJoiner> GetCurrentPresenters()
        {
            List<NSSHostJoiner> presenters = new List<NSSHostJoiner>();
            foreach (var entry in m_Joiners)
            {
                NSSHostJoiner joiner = (NSSHostJoiner)entry.Value;
                if (joiner.FeatureStatus == (int)NSS_MIRRORINGSTATUS.MIRRORINGSTATUS_PLAY)
                {
                    presenters.Add(joiner);
                }
            }
            return presenters;
        }

        /// <summary>
        /// Returns the presenter with the smallest LastPresentTime, keeping the first one on ties,
        /// or null for an empty list. With times 50, 20 and 20, the first joiner stamped 20 is
        /// chosen.
        /// </summary>
        private NSSHostJoiner GetLongestPresenter(List<NSSHostJoiner> presenters)
        {
            NSSHostJoiner presenter = null;
            foreach (NSSHostJoiner joiner in presenters)
            {
                if (presenter == null)
                {
                    presenter = joiner;
                }
                else
                {
                    if (joiner.LastPresentTime < presenter.LastPresentTime)
                    {
                        presenter = joiner;
                    }
                }
            }
            return presenter;
        }

        /// <summary>
        /// Applies the allowed control-mode transitions. Free from grid drops host admin status and
        /// returns joiners to normal; auto is allowed only from free; grid from free makes the host
        /// admin and puts joiners under conference control. Requests for the current free or grid
        /// mode return true without changes, and every other combination returns false.
        /// </summary>
        public bool SetConferenceControlMode(int mode)
        {
            if (mode == NSSConferenceControlMode.MODE_FREE_CONTROL)
            {
                switch (this.m_ConferenceControlMode)
                {
                    case NSSConferenceControlMode.MODE_FREE_CONTROL:
                        return true;
                    case NSSConferenceControlMode.MODE_AUTO_CONTROL:
                        return false;
                    case NSSConferenceControlMode.MODE_GRID_CONTROL:
                        {
                            // All mirrors are stopped before the host admin switch is attempted.
                            // If SetHostAsAdmin then fails, the mode stays grid but the
                            // presentations are already gone.
                            this.StopAllMirror();
                            PMConferenceHostManaged ConferenceHost = PMConferenceHostManaged.defaultConferenceHost();
                            bool noerr = ConferenceHost.SetHostAsAdmin(false);
                            if (noerr)
                            {
                                this.ConferenceControlMode = NSSConferenceControlMode.MODE_FREE_CONTROL;
                                /* notify all joiners the admin exit and return to mirror mode*/
                                Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                                foreach (var entry in this.m_Joiners)
                                {
                                    this.SendCMD2Joiner(entry.Key, "ChangeToNormal", commandData);
                                }
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    default: return false;
                }
            }
            else
                if (mode == NSSConferenceControlMode.MODE_AUTO_CONTROL)
                {
                    // Entering auto control from free stops and awaits every mirror and changes
                    // the mode. It sends no joiner notifications and does not change the host
                    // admin state.
                    switch (this.m_ConferenceControlMode)
                    {
                        case NSSConferenceControlMode.MODE_FREE_CONTROL:
                            this.StopAllMirror();
                            this.ConferenceControlMode = NSSConferenceControlMode.MODE_AUTO_CONTROL;
                            return true;
                        case NSSConferenceControlMode.MODE_AUTO_CONTROL:
                            return false;
                        case NSSConferenceControlMode.MODE_GRID_CONTROL:
                            return false;
                        default: return false;
                    }
                }
                else
                    if (mode == NSSConferenceControlMode.MODE_GRID_CONTROL)
                    {
                        // Entering grid from free stops every mirror and requires the host to
                        // become admin. Only after that succeeds does the mode change and each
                        // joiner get ChangeToConfCtrl.
                        switch (this.m_ConferenceControlMode)
                        {
                            case NSSConferenceControlMode.MODE_FREE_CONTROL:
                                {
                                    this.StopAllMirror();
                                    PMConferenceHostManaged ConferenceHost = PMConferenceHostManaged.defaultConferenceHost();
                                    bool noerr = ConferenceHost.SetHostAsAdmin(true);
                                    if (noerr)
                                    {
                                        this.ConferenceControlMode = NSSConferenceControlMode.MODE_GRID_CONTROL;
                                        /* notify all joiners the conference control mode is turned on */
                                        Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                                        foreach (var entry in this.m_Joiners)
                                        {
                                            this.SendCMD2Joiner(entry.Key, "ChangeToConfCtrl", commandData);
                                        }
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                            case NSSConferenceControlMode.MODE_AUTO_CONTROL:
                                return false;
                            case NSSConferenceControlMode.MODE_GRID_CONTROL:
                                return true;
                            default:
                                return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
        }


        /// <summary>
        /// Forwards a share-session start to the listed joiners. Input keys File0 to
        /// File(FileCount-1) and Joiner0 to Joiner(JoinerCount-1) are indexed from zero; for
        /// example, JoinerCount 2 reads Joiner0 and Joiner1. A missing or non-positive JoinerCount
        /// returns before anything is sent.
        /// </summary>
        private void OnNotify_DS_ShareSessionStarted(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnNotify_DS_ShareSessionStarted");
            if (InData.ContainsKey("JoinerCount") == false) return;
            int joinerCount = (int)InData["JoinerCount"];
            if (joinerCount <= 0) return;

            Application.Current.Dispatcher.Invoke(
                   (System.Action)(() =>
                   {
                       /* forward notification to all joiners */
                       Dictionary<string, Object> notifData = new Dictionary<string, Object>();
                       // The forwarded data holds the file entries, the file count, the session ID
                       // and the sender, in the same keys the input used.
                       int fileCount = (int)InData["FileCount"];
                       for (int i = 0; i < fileCount; i++)
                       {
                           string label = "File" + i;
                           notifData[label] = InData[label];
                       }
                       notifData["FileCount"] = fileCount;
                       UInt32 sessionID = Convert.ToUInt32(InData["SessionID"]);
                       notifData["SessionID"] = sessionID;
                       string fromJoinerID = (string)InData["FromJoinerID"];
                       notifData["FromJoinerID"] = fromJoinerID;

                       // Joiners without a control channel are skipped, and the others still
                       // receive the notification.
                       for (int i = 0; i < joinerCount; i++)
                       {
                           string label = "Joiner" + i;
                           string JoinerID = (string)InData[label];
                           PMPBCManaged joinerPBC = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
                           if (joinerPBC != null)
                           {
                               joinerPBC.IssueCommand2Peer("NotifyDS_ShareSessionStarted", notifData, null, 0);
                           }
                       }
                   }
                   )
               );
        }

        /// <summary>
        /// Same forwarding as the start notification, without the file entries: only the session ID
        /// and the sender are passed on.
        /// </summary>
        private void OnNotify_DS_ShareSessionStopped(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnNotify_DS_ShareSessionStopped");
            if (InData.ContainsKey("JoinerCount") == false) return;
            int joinerCount = (int)InData["JoinerCount"];
            if (joinerCount <= 0) return;

            Application.Current.Dispatcher.Invoke(
                   (System.Action)(() =>
                   {
                       /* forward notification to all joiners */
                       Dictionary<string, Object> notifData = new Dictionary<string, Object>();
                       UInt32 sessionID = Convert.ToUInt32(InData["SessionID"]);
                       notifData["SessionID"] = sessionID;
                       string fromJoinerID = (string)InData["FromJoinerID"];
                       notifData["FromJoinerID"] = fromJoinerID;

                       for (int i = 0; i < joinerCount; i++)
                       {
                           string label = "Joiner" + i;
                           string JoinerID = (string)InData[label];
                           PMPBCManaged joinerPBC = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
                           if (joinerPBC != null)
                           {
                               joinerPBC.IssueCommand2Peer("NotifyDS_ShareSessionStopped", notifData, null, 0);
                           }
                       }
                   }
               )
           );
        }

        /// <summary>
        /// Lists every joiner ID under keys Item1, Item2 and so on, numbered from 1 and built on
        /// the GUI thread. Add throws if OutData already holds one of those keys.
        /// </summary>
        private void OnGetJoinerList(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("Command - GetJoinerList");
            Application.Current.Dispatcher.Invoke(
               (System.Action)(() =>
               {
                   string baseLabel = "Item";
                   int count = 1;
                   foreach (var entry in m_Joiners)
                   {
                       string label = baseLabel + count;
                       OutData.Add(label, entry.Key);
                       count++;
                   }
               }
               )
           );
        }

        /// <summary>
        /// Reports an admin as present whenever the control mode value is greater than the
        /// normal-mirror mode constant, so every mode above it counts.
        /// </summary>
        private void OnCheckAdmExist(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("Command - OnCheckAdmExist");
            if (this.m_ConferenceControlMode > (int)NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_NORMALMIRROR)
            {
                OutData["AdminExist"] = true;
            }
            else
            {
                OutData["AdminExist"] = false;
            }
        }

        /// <summary>
        /// Sends the new admin password to the conference host and stores it in the registry, where
        /// SetupAdminPassword reads it on the next Init.
        /// </summary>
        private void OnSetAdmPassword(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            string adminPassword = (String)InData["Password"];
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
            commandData.Add("PM_PBC_CMD_Set_Host_Password", adminPassword);

            PMConferenceHostManaged ConferenceHost = PMConferenceHostManaged.defaultConferenceHost();
            ConferenceHost.Command("SetAdminPassword", commandData, null);
            RegistryKey rk = null;
            rk = Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            rk.SetValue("AdminPassword", adminPassword);
        }

        /// <summary>
        /// Resets the host password and stores the same fixed default that SetupAdminPassword falls
        /// back to, so a restart keeps the reset.
        /// </summary>
        private void OnResetAdmPassword(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Dictionary<string, Object> commandData = new Dictionary<string, Object>();

            PMConferenceHostManaged ConferenceHost = PMConferenceHostManaged.defaultConferenceHost();
            ConferenceHost.Command("ResetAdminPassword", commandData, null);
            RegistryKey rk = null;
            rk = Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            rk.SetValue("AdminPassword", "adminpwd");
        }

        /// <summary>
        /// Turns on status observation for the requesting joiner and returns the full joiner list
        /// as Item1 to ItemN. An observer ID that is not a connected joiner returns from the
        /// dispatched call with OutData empty.
        /// </summary>
        private void OnAddJoinerStatusObserver(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("Command - AddJoinerStatusObserver");
            Application.Current.Dispatcher.Invoke(
               (System.Action)(() =>
               {
                   String observerID = (string)InData["ObserverID"];
                   lock (this.m_csJoiner)
                   {
                       if (this.m_Joiners.ContainsKey(observerID))
                       {
                           NSSHostJoiner joiner = (NSSHostJoiner)m_Joiners[observerID];
                           joiner.ObserveJoinerStatus(true);
                       }
                       else
                       {
                           return;
                       }
                   }

                   string baseLabel = "Item";
                   int count = 1;
                   foreach (var entry in m_Joiners)
                   {
                       string label = baseLabel + count;
                       OutData.Add(label, entry.Key);
                       count++;
                   }
               }
               )
           );
        }

        /// <summary>
        /// Turns off status observation for the joiner. Unknown IDs are ignored and nothing is
        /// returned.
        /// </summary>
        private void OnRemoveJoinerStatusObserver(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("Command - RemoveJoinerStatusObserver");
            Application.Current.Dispatcher.Invoke(
               (System.Action)(() =>
               {
                   String observerID = (string)InData["ObserverID"];
                   lock (this.m_csJoiner)
                   {
                       if (this.m_Joiners.ContainsKey(observerID))
                       {
                           NSSHostJoiner joiner = (NSSHostJoiner)m_Joiners[observerID];
                           joiner.ObserveJoinerStatus(false);
                       }
                   }
               }
               )
           );
        }

        /// <summary>
        /// Checks presence under the joiner lock, so it can be called from non-GUI threads while
        /// joiners are being added or removed.
        /// </summary>
        public bool isJoinerExist(string JoinerID)
        {
            bool ret = false;
            lock (this.m_csJoiner)
            {
                if (this.m_Joiners.ContainsKey(JoinerID))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the joiner's default feature read under the lock, or 0 when the joiner is
        /// unknown.
        /// </summary>
        public UInt32 GetJoinerDefaultFeature(string JoinerID)
        {
            UInt32 defaultFeature = 0;
            lock (this.m_csJoiner)
            {
                if (this.m_Joiners.ContainsKey(JoinerID))
                {
                    NSSHostJoiner joiner = (NSSHostJoiner)m_Joiners[JoinerID];
                    defaultFeature = joiner.DefaultFeature;
                }
            }
            return defaultFeature;
        }

        /// <summary>
        /// Keeps m_Presenters and the audio focus in step with each joiner's mirroring status. For
        /// example, with A alone in full view, B starting suspends A's audio and announces two
        /// views. When B stops, A is alone again, so its audio resumes in full view. Transitions
        /// into states other than IDLE and PLAY do nothing.
        /// </summary>
        private void MirrorStatusChanged(Object Sender, int oldValue, int newValue)
        {
            NSSHostJoiner joiner = (NSSHostJoiner)Sender;
            // IDLE removes the joiner from the presenters, which is a no-op if it was absent, and
            // tells the admin in restricted mode. The count that remains then decides between
            // resuming the last presenter and announcing the new count.
            if (newValue == (int)NSS_MIRRORINGSTATUS.MIRRORINGSTATUS_IDLE)
            {
                if (m_ConferenceControlMode == (int)NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_RESTRICTED)
                {
                    string commandName = "UpdateAdmUIStop";
                    Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                    commandData["Presenter"] = joiner.JoinerID;
                    commandData["FeatureName"] = FeatureID2Name(joiner.CurrentFeatureID);
                    this.SendCMD2Admin(commandName, commandData);
                }
                this.m_Presenters.Remove(joiner.JoinerID);
                // ResumeSound posts the full-view notification itself, so this branch does not
                // post a separate one.
                if (this.m_Presenters.Count == 1)
                {
                    KeyValuePair<string, Object> entry = this.m_Presenters.First();
                    NSSHostJoiner remainingPresenter = (NSSHostJoiner)entry.Value;
                    this.ResumeSound(remainingPresenter);
                }
                else
                    if (this.m_Presenters.Count > 1)
                    {
                        NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
                        Dictionary<string, Object> viewState = new Dictionary<string, Object>();
                        viewState["Count"] = (uint)m_Presenters.Count;
                        viewState["Full_View_Mode"] = false;
                        viewState["Full_View_ID"] = "";
                        notifMgr.PostNotification("PM_Notify_View_Change", viewState);
                    }
                    else
                        if (this.m_Presenters.Count == 0)
                        {
                            NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
                            Dictionary<string, Object> viewState = new Dictionary<string, Object>();
                            viewState["Count"] = (uint)m_Presenters.Count;
                            viewState["Full_View_Mode"] = false;
                            viewState["Full_View_ID"] = "";
                            notifMgr.PostNotification("PM_Notify_View_Change", viewState);
                        }
            }
            else
                if (oldValue == (int)NSS_MIRRORINGSTATUS.MIRRORINGSTATUS_PAUSE && newValue == (int)NSS_MIRRORINGSTATUS.MIRRORINGSTATUS_PLAY)
                {
                    // Resuming from pause leaves the presenter set and the notifications as they
                    // are, since the joiner never left m_Presenters.
                    return;
                }
                else
                    if (newValue == (int)NSS_MIRRORINGSTATUS.MIRRORINGSTATUS_PLAY)
                    {
                        // Any other move into PLAY counts as a new presenter. The admin is told in
                        // restricted mode before the presenter set changes.
                        if (m_ConferenceControlMode == (int)NSS_ConferenceControlMode.NSS_CONFERENCE_CTRLMODE_RESTRICTED)
                        {
                            string commandName = "UpdateAdmUIPlay";
                            Dictionary<string, Object> commandData = new Dictionary<string, Object>();
                            commandData["Presenter"] = joiner.JoinerID;
                            commandData["FeatureName"] = FeatureID2Name(joiner.CurrentFeatureID);
                            this.SendCMD2Admin(commandName, commandData);
                        }

                        // The sole presenter is captured before the add, because after it the set
                        // holds two and the earlier one can no longer be told apart.
                        NSSHostJoiner prevPlaying = null;
                        if (this.m_Presenters.Count == 1)
                        {
                            KeyValuePair<string, Object> entry = this.m_Presenters.First();
                            prevPlaying = (NSSHostJoiner)entry.Value;
                        }
                        // Dictionary.Add throws if this joiner is already listed as a presenter.
                        this.m_Presenters.Add(joiner.JoinerID, joiner);

                        // Going from one presenter to two suspends the earlier one's audio, and
                        // SuspendSound posts the view change. Going beyond two posts the non-full
                        // view directly. A first presenter gets full view.
                        if (this.m_Presenters.Count > 1)
                        {
                            if (prevPlaying != null)
                            {
                                this.SuspendSound(prevPlaying);
                            }
                            else
                            {
                                NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
                                Dictionary<string, Object> viewState = new Dictionary<string, Object>();
                                viewState["Count"] = (uint)m_Presenters.Count;
                                viewState["Full_View_Mode"] = false;
                                viewState["Full_View_ID"] = "";
                                notifMgr.PostNotification("PM_Notify_View_Change", viewState);
                            }
                        }
                        else
                            if (this.m_Presenters.Count == 1)
                            {
                                NotificationManagerManaged notifMgr = NotificationManagerManaged.defaultNotificationManager();
                                Dictionary<string, Object> viewState = new Dictionary<string, Object>();
                                viewState["Count"] = (uint)m_Presenters.Count;
                                viewState["Full_View_Mode"] = true;
                                viewState["Full_View_ID"] = joiner.JoinerID;
                                notifMgr.PostNotification("PM_Notify_View_Change", viewState);
                            }
                    }
        }

        /// <summary>
        /// Applies to the next pairing window. A countdown already running keeps the value copied
        /// into mPassCodeCount when it started.
        /// </summary>
        public int PassCodeTime
        {
            get { return mPassCodeTime; }
            set { mPassCodeTime = value; }
        }

        /// <summary>
        /// The resolution commands are registered but leave OutData empty.
        /// </summary>
        private void OnGetResolution(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
        }

        private void OnSetResolution(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
        }

        /// <summary>
        /// Adds "AirViewAddress" only when the active standby window variant has a non-empty
        /// current IP. The classic standby window is preferred whenever it exists; otherwise the
        /// Newi3 variant is used. The address is a fixed AirView page on that IP, and no key is
        /// added when there is no address.
        /// </summary>
        private void OnGetAirViewAddress(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Console.WriteLine("OnGetAirViewAddress is called");

            bool bHasIPAddr = false;
            if (InitWindow.m_StandbyWin != null)
            {
                if (StandbyWindow.m_CurrentIPAddress != null && !StandbyWindow.m_CurrentIPAddress.Equals(""))
                {
                    bHasIPAddr = true;
                }
            }
            else
            {
                if (InitWindow.m_StandbyWinNewi3 != null
                    && StandbyWindowNewi3.m_CurrentIPAddress != null && !StandbyWindowNewi3.m_CurrentIPAddress.Equals(""))
                {
                    bHasIPAddr = true;
                }
            }

            if (bHasIPAddr)
            {
                if (InitWindow.m_StandbyWin != null)
                {
                    OutData.Add("AirViewAddress", "http://" + StandbyWindow.m_CurrentIPAddress + "/AirView.html");
                }
                else if (InitWindow.m_StandbyWinNewi3 != null)
                {
                    OutData.Add("AirViewAddress", "http://" + StandbyWindowNewi3.m_CurrentIPAddress + "/AirView.html");
                }
            }
        }

        /// <summary>
        /// Opens a pairing session only when none is pending, meaning the request code is -1. The
        /// request code goes back to the caller at once; the window, pass code and countdown are
        /// set up afterwards on the GUI thread. A second request while one is pending returns an
        /// empty OutData.
        /// </summary>
        private void OnRequestPairingPassCode(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("20181210 - OnShowPairingPassCode is called");

            if (!InitWindow.mAllowTxPairing) return;

            if (mRequestCode == -1)
            {

                // The request code comes from Random.Next(0, 9999), whose upper bound is
                // exclusive, so it lies in 0 to 9998.
                Random re = new Random(Guid.NewGuid().GetHashCode());
                int passcode = re.Next(0, 9999);
                mRequestCode = passcode;
                Console.WriteLine("20181210 - OnShowPairingPassCode is called - " + passcode.ToString());
                OutData.Add("RequestCode", passcode);
                // BeginInvoke queues the window setup. Until it runs, mPassCode is still -1, so a
                // check that arrives in between fails.
                Application.Current.Dispatcher.BeginInvoke(
                        new System.Action(() =>
                        {

                    // Any window left from an earlier pairing or activation is closed, not just
                    // hidden, before the new one is created.
                    if (mPassCodeWindow != null)
                    {
                        mPassCodeWindow.Close();
                        mPassCodeWindow = null;
                    }

                    int mode = (int)PassCodeWindow.passCodeWindowMode.TxPairing;
                    mPassCodeWindow = new PassCodeWindow(mode);

                    // The label starts at the full countdown, for example "03 : 00" for 180
                    // seconds.
                    Dictionary<string, string> Time = calculateTimerUnit(mPassCodeTime);
                    mPassCodeWindow.lbTimerCount.Content = Time["Min"] + " : " + Time["Sec"];
                    mPassCodeWindow.registryCallBack(this);
                    mPassCodeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    mPassCodeWindow.Visibility = Visibility.Visible;
                    mPassCodeWindow.Topmost = true;
                    mPassCodeWindow.Show();
                    Utility.RedrawUi();

                    byte[] randomBytes = new byte[4];
                    using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                    {
                        rng.GetBytes(randomBytes);
                    }
                    // Reduces a cryptographically random 32-bit value modulo 8999 and adds 1000,
                    // giving 1000 to 9998. A random value of 9000 gives 9000 % 8999 = 1, so the
                    // code is 1001.
                    int pairingCode = 1000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 8999);
                    mPassCode = pairingCode;
                    mPassCodeWindow.tbPassCode.Text = pairingCode.ToString();
                    mPassCodeWindow.Show();

                    // A timer left from an earlier session is stopped before a new one takes its
                    // place, so only one countdown ticks at a time.
                    if (m_CheckPassCode_Timer != null)
                    {
                        m_CheckPassCode_Timer.Stop();
                    }
                    mPassCodeCount = mPassCodeTime;
                    m_CheckPassCode_Timer = new DispatcherTimer();
                    m_CheckPassCode_Timer.Tick += new EventHandler(CheckPassCode_Timeout);
                    // Ticks once per second on the dispatcher, so CheckPassCode_Timeout runs on
                    // the GUI thread.
                    m_CheckPassCode_Timer.Interval = new TimeSpan(0, 0, 1);
                    m_CheckPassCode_Timer.Start();
                })
            );
            }
        }

        /// <summary>
        /// Cancels the pairing on the GUI thread: it clears both codes, hides the window (it is not
        /// closed) and stops the countdown. The codes are cleared only when a window exists.
        /// </summary>
        private void OnClosingPassCodeWindow(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            PMSystem.OutputDebugMessage("20181210 - OnClosingPassCodeWindow is called");

            if (!InitWindow.mAllowTxPairing) return;

            Application.Current.Dispatcher.BeginInvoke(
             new System.Action(() =>
             {
                 if (mPassCodeWindow != null)
                 {
                     mPassCode = -1;
                     mRequestCode = -1;
                     mPassCodeWindow.Hide();
                 }

                 if (m_CheckPassCode_Timer != null)
                 {
                     m_CheckPassCode_Timer.Stop();
                     m_CheckPassCode_Timer = null;
                 }
             })
         );
        }

        /// <summary>
        /// Splits seconds into zero-padded minute and second strings. For example, 180 gives
        /// "03"/"00", 75 gives "01"/"15" and 45 gives "00"/"45". Minutes of 100 or more keep all
        /// their digits. A negative input takes the under-a-minute branch unpadded, so -5 gives
        /// "00"/"-5".
        /// </summary>
        private Dictionary<string, string> calculateTimerUnit(int sec)
        {
            Dictionary<string, string> tmpDict = new Dictionary<string, string>();
            if (sec >= 60)
            {
                int min = sec / 60;
                if (0 <= min && min < 10)
                {
                    tmpDict.Add("Min", "0" + min.ToString());
                }
                else
                {
                    tmpDict.Add("Min", min.ToString());
                }

                int rest_sec = sec - (min * 60);
                if (0 <= rest_sec && rest_sec < 10)
                {
                    tmpDict.Add("Sec", "0" + rest_sec.ToString());
                }
                else
                {
                    tmpDict.Add("Sec", rest_sec.ToString());
                }
            }
            else
            {
                tmpDict.Add("Min", "00");
                if (0 <= sec && sec < 10)
                {
                    tmpDict.Add("Sec", "0" + sec.ToString());
                }
                else
                {
                    tmpDict.Add("Sec", sec.ToString());
                }
            }

            return tmpDict;
        }

        /// <summary>
        /// Accepts only when a pairing is open and both the request code and the pass code match,
        /// then stores the sender in the pairing data. A failed recheck (ReCheck 1) returns with no
        /// ErrorCode and leaves the window and countdown running, so the user can try again. Every
        /// other outcome returns the result and closes the session.
        /// </summary>
        private void OnCheckPairingPassCode(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Console.WriteLine("20181210 - OnCheckPairingPassCode is called");

            if (!InitWindow.mAllowTxPairing) return;

            int passcode = (int)InData["PassCode"];
            int requestcode = (int)InData["RequestCode"];
            String name = (string)InData["Name"];
            String ip = (string)InData["IP"];
            int rechecked = (int)InData["ReCheck"];

            Console.WriteLine("20181210 - OnCheckPairingPassCode is called - rechecked = " + rechecked);

            bool result = false;

            // Both stored codes must be set. Otherwise a pending request whose pass code has not
            // been generated yet could match a sender that sends -1.
            if (mRequestCode != -1 && mPassCode != -1 && requestcode == mRequestCode && passcode == mPassCode)
            {
                result = true;
            }

            if (result)
            {
                Console.WriteLine("20181210 - OnCheckPairingPassCode is called - Pairing success");
                saveData(name, "", ip);
            }
            else
            {
                Console.WriteLine("20181210 - OnCheckPairingPassCode is called - Pairing fail");
                Console.WriteLine("20181210 - OnCheckPairingPassCode is called - Pairing fail - rechecked = " + rechecked);

                if (rechecked == 1) {
                    Console.WriteLine("20181210 - OnCheckPairingPassCode is called - rechecked = " + rechecked.ToString() + " return");
                    return;
                }
            }

            OutData.Add("ErrorCode", result);

            

            //hide the passcode window.
            Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(() =>
                    {
                        // Clearing the codes here ends the session: any later check fails until a
                        // new request opens one.
                        if (mPassCodeWindow != null)
                        {
                            mPassCode = -1;
                            mRequestCode = -1;
                            mPassCodeWindow.Hide();
                        }

                        if (m_CheckPassCode_Timer != null)
                        {
                            m_CheckPassCode_Timer.Stop();
                            m_CheckPassCode_Timer = null;
                        }

                    })
                );
        }

        /// <summary>
        /// Adds or replaces the pairing entry for name, storing its name and IP. An existing entry
        /// whose stored name already equals name is left as it is, IP included. Nothing happens
        /// when pairing is disabled or the pairing table is null.
        /// </summary>
        private void saveData(String name, string mac_address, String ip)
        {
            Console.WriteLine("20181210 - saveData is called");

            if (!InitWindow.mAllowTxPairing) return;

            if (InitWindow.PairingData != null)
            {
                bool status = false;
                if (InitWindow.PairingData.ContainsKey(name))
                {
                    Dictionary<string, Object> tmpData = (Dictionary<string, Object>)InitWindow.PairingData[name];
                    if (tmpData != null)
                    {
                        // Only an entry stored under this key with a different "name" value, or a
                        // null entry, is removed and rebuilt.
                        if (!((String)tmpData["name"]).Equals(name))
                        {
                            status = true;
                            InitWindow.PairingData.Remove(name);
                        }
                    }
                    else
                    {
                        status = true;
                        InitWindow.PairingData.Remove(name);
                    }
                } else {

                    status = true;
                }

                if (status)
                {
                    Dictionary<string, Object> colume = new Dictionary<string, Object>();
                    colume["name"] = name;
                    colume["ip"] = ip;
                    InitWindow.PairingData.Add(name, colume);
                }
            }
        }

        /// <summary>
        /// Counts the pairing session down once per second. At zero it clears both codes, hides the
        /// window and stops the timer; otherwise it refreshes the visible label. With 180 seconds
        /// the first tick shows "02 : 59" and the session ends on the 180th tick.
        /// </summary>
        private void CheckPassCode_Timeout(object sender, EventArgs e)
        {
            Console.WriteLine("20181210 - CheckPassCode_Timeout is called");

            if (!InitWindow.mAllowTxPairing) return;
            mPassCodeCount--;

            if (mPassCodeCount == 0)
            {
                if (mPassCodeWindow != null)
                {
                    mPassCode = -1;
                    mRequestCode = -1;
                    mPassCodeWindow.Hide();
                }

                if (m_CheckPassCode_Timer != null)
                {
                    m_CheckPassCode_Timer.Stop();
                    m_CheckPassCode_Timer = null;
                }

            }
            else
            {
                if (mPassCodeWindow != null && mPassCodeWindow.lbTimerCount.Visibility == Visibility.Visible)
                {
                    Dictionary<string, string> Time = calculateTimerUnit(mPassCodeCount);
                    mPassCodeWindow.lbTimerCount.Content = Time["Min"] + " : " + Time["Sec"];
                }
            }


            
        }

        /// <summary>
        /// Reports whether name is already paired, meaning the table has an entry for it whose
        /// stored name matches. A match goes through saveData, which leaves that entry unchanged.
        /// The result is returned whenever pairing is enabled, false included.
        /// </summary>
        private void OnCheckPairingData(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Console.WriteLine("20181210 - OnCheckPairingData is called");

            if (!InitWindow.mAllowTxPairing) return;

            String name = (string)InData["Name"];
            String ip = (string)InData["IP"];

            bool result = false;

            if (InitWindow.PairingData != null)
            {
                Dictionary<string, Object> tmpData = null;
                if (InitWindow.PairingData.ContainsKey(name))
                {
                    tmpData = (Dictionary<string, Object>)InitWindow.PairingData[name];
                }

                if (tmpData != null)
                {
                    if (((String)tmpData["name"]).Equals(name))
                        result = true;

                    if (result)
                    {
                        Console.WriteLine("20181210 - OnCheckPairingData is called - Vaild Data");
                        saveData(name, "", ip);
                    }
                    else
                    {
                        Console.WriteLine("20181210 - OnCheckPairingData is called - unVaild Data");
                    }

                }
            }

            OutData.Add("ErrorCode", result);
        }

        /// <summary>
        /// When the receiver is not activated, remembers the requesting joiner and shows an
        /// accept/decline window with localised buttons. The peer gets the answer later through
        /// OnFinish or OnCancel. The immediate ErrorCode only reports whether the receiver was
        /// already activated.
        /// </summary>
        private void OnCheckReceiverActivate(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Console.WriteLine("20181210 - OnCheckReceiverActivate is called");

            if (!InitWindow.mAllowTxPairing) return;
            if (!InitWindow.mActivated)
            {
                // Stored for sendPermitMirroringResult, which looks the joiner up again when the
                // user answers.
                InitWindow.mActivateJoinerID = (String)InData["Name"];

                Application.Current.Dispatcher.BeginInvoke(
                        new System.Action(() =>
                        {

                    if (mPassCodeWindow != null)
                    {
                        mPassCodeWindow.Close();
                        mPassCodeWindow = null;
                    }

                    int mode = (int)PassCodeWindow.passCodeWindowMode.ReceiverActivate;
                    mPassCodeWindow = new PassCodeWindow(mode);
                    mPassCodeWindow.btnCancel.Content = GuiService.GetDefaultGuiService().GetLanuageString("BtCancel", "TxActivateWindow", "Decline");
                    mPassCodeWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("BtOK", "TxActivateWindow", "Accept");
                    mPassCodeWindow.registryCallBack(this);
                    mPassCodeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    mPassCodeWindow.Visibility = Visibility.Visible;
                    mPassCodeWindow.Topmost = true;
                    mPassCodeWindow.Show();
                    Utility.RedrawUi();
                })
            );
            }
            else
            {
                InitWindow.mActivateJoinerID = null;
            }

            OutData.Add("ErrorCode", InitWindow.mActivated);
        }

        /// <summary>
        /// Sends the accept or decline result to the joiner recorded in mActivateJoinerID, if it is
        /// still connected. The recorded ID is cleared in every case, so only the first answer is
        /// sent.
        /// </summary>
        private void sendPermitMirroringResult(bool permited)
        {
            Console.WriteLine("20181210 - sendPermitMirroringResult is called");

            if (!InitWindow.mAllowTxPairing) return;
            
            PMPBCManaged joinerPBC = null;

            foreach (var entry in Joiners)
            {
                NSSHostJoiner info = (NSSHostJoiner)entry.Value;
                String name = info.JoinerID;

                if (name.Equals(InitWindow.mActivateJoinerID))
                {
                    joinerPBC = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(name);
                    break;
                }
            }

            if (joinerPBC != null)
            {
                Dictionary<string, Object> results = new Dictionary<string, Object>();
                results["ErrorCode"] = permited;
                joinerPBC.IssueCommand2Peer("ReceiverPermitMirroring", results, null, 0);
            }

            InitWindow.mActivateJoinerID = null;
        }


        /// <summary>
        /// Reports the system volume multiplied by 30, so a volume of 0.5 is reported as 15.
        /// </summary>
        private void OnGetAudioVolume(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Console.WriteLine("OnGetAudioVolume is called");
            float vol = SoundUtils.GetVolume();
            OutData.Add("Volume", vol * 30);
        }

        /// <summary>
        /// Converts the peer's index back by dividing by 30, so index 15 becomes 0.5. The change is
        /// applied asynchronously on the GUI thread. The input must be a boxed int for the cast to
        /// succeed.
        /// </summary>
        private void OnSetAudioVolume(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            Console.WriteLine("OnSetAudioVolume is called");
            int iVolume = (int)InData["Index"];
            float volume = (float)iVolume / 30;

            Application.Current.Dispatcher.BeginInvoke(
                (System.Action)(() =>
                {
                    SoundUtils.Volume(volume);
                }
                )
            );
        }

        /// <summary>
        /// Reports mute as 1 or 0 rather than as a boolean.
        /// </summary>
        private void OnGetAudioMute(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            bool bMute = SoundUtils.GetMute();
            if (bMute)
            {
                OutData.Add("Mute", 1);
            }
            else
            {
                OutData.Add("Mute", 0);
            }
        }

        /// <summary>
        /// Any non-zero index mutes, and zero unmutes. The change is queued onto the GUI thread.
        /// </summary>
        private void OnSetAudioMute(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            int iMute = (int)InData["Index"];

            bool bMute = (iMute == 0 ? false : true);
            Application.Current.Dispatcher.BeginInvoke(
                (System.Action)(() =>
                {
                    SoundUtils.Mute(bMute);
                }
                )
            );
        }

        /// <summary>
        /// Combines mute, a fixed RadioBand of 0, the AirView address and the scaled volume in one
        /// reply. The address follows the same rules as OnGetAirViewAddress, and the volume is
        /// scaled by 30 as in OnGetAudioVolume.
        /// </summary>
        private void OnGetPlayerAttributes(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            bool bMute = SoundUtils.GetMute();
            if (bMute)
            {
                OutData.Add("Mute", 1);
            }
            else
            {
                OutData.Add("Mute", 0);
            }

            OutData.Add("RadioBand", 0);

            bool bHasIPAddr = false;
            if (InitWindow.m_StandbyWin != null)
            {
                if (StandbyWindow.m_CurrentIPAddress != null && !StandbyWindow.m_CurrentIPAddress.Equals(""))
                {
                    bHasIPAddr = true;
                }
            }
            else
            {
                if (InitWindow.m_StandbyWinNewi3 != null
                    && StandbyWindowNewi3.m_CurrentIPAddress != null && !StandbyWindowNewi3.m_CurrentIPAddress.Equals(""))
                {
                    bHasIPAddr = true;
                }
            }


            if (bHasIPAddr)
            {
                if (InitWindow.m_StandbyWin != null)
                {
                    OutData.Add("AirViewAddress", "http://" + StandbyWindow.m_CurrentIPAddress + "/AirView.html");
                }
                else if(InitWindow.m_StandbyWinNewi3 != null)
                {
                    OutData.Add("AirViewAddress", "http://" + StandbyWindowNewi3.m_CurrentIPAddress + "/AirView.html");
                }
            }
            

            float vol = SoundUtils.GetVolume();
            Console.WriteLine("qoo = " + vol);
            OutData.Add("Volume", vol * 30);
        }

        /***********************************************************
         * PassCodeWindow::Callback methods
         * *********************************************************/
        void PassCodeWindow.Callback.OnFinish()
        {
            // Hides the window and, if an activation is pending, sends the accept result. The
            // pairing codes and timer are left untouched here.
            PMSystem.OutputDebugMessage("20190127 - NSSService - PassCodeWindow.Callback.OnFinish is called");
            if (mPassCodeWindow != null)
            {
                mPassCodeWindow.Hide();
            }

            if (InitWindow.mActivateJoinerID != null)
            {
                sendPermitMirroringResult(true);
            }
            
        }

        void PassCodeWindow.Callback.OnCancel()
        {
            // Hides the window and, if an activation is pending, sends the decline result to the
            // joiner.
            PMSystem.OutputDebugMessage("20190127 - NSSService - PassCodeWindow.Callback.OnCancel is called");
            if (mPassCodeWindow != null)
            {
                mPassCodeWindow.Hide();
            }

            if (InitWindow.mActivateJoinerID != null)
            {
                sendPermitMirroringResult(false);
            }
        }

        void PassCodeWindow.Callback.onClose()
        {
            // Closing ends any pairing session: both codes are cleared and the countdown stops. A
            // pending activation answer is not sent, so mActivateJoinerID keeps its value.
            PMSystem.OutputDebugMessage("20190127 - NSSService - PassCodeWindow.Callback.onClose is called");
            if (mPassCodeWindow != null)
            {
                mPassCode = -1;
                mRequestCode = -1;
                mPassCodeWindow.Hide();
            }

            if (m_CheckPassCode_Timer != null)
            {
                m_CheckPassCode_Timer.Stop();
                m_CheckPassCode_Timer = null;
            }
        }
    }
}
