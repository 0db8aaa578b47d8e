/*
 * Hosts a conference session on a display wall: it tracks joiners reported by the conference host,
 * answers display-view requests with an inform-wall manager, and runs mirroring and feature jobs
 * one at a time. Callbacks from the conference host, the command manager and the job runner can
 * arrive on other threads, so most work is moved onto the GUI thread with a synchronous
 * Dispatcher.Invoke before it touches shared state. The joiner map is shared between those
 * callbacks and the public queries. The single job slot m_pOfferJob is filled by StartMirror,
 * StopMirror or OnNewJob and freed only in OnJobFinish. The asynchronous wall-manager calls are
 * made to look synchronous through one AutoResetEvent and one error field. Init must run before
 * the other members and SetInformWallWindow before any display-view callback, because those
 * callbacks use the wall manager and window it stores.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using IxroVo;

namespace NSSModel
{
    /// <summary>
    /// One object plays three roles at once: conference observer, display-view controller and job
    /// delegate. Init registers it for all three with the shared default managers.
    /// </summary>
    public class NSSService : IPMConferenceObserver, IPMGUIDisplayViewController, IPMJobDelegate
    {
        /// <summary>
        /// Handlers receive the previous and the new mode, so they can react to the transition
        /// itself rather than only to the final state.
        /// </summary>
        public delegate void ConferenceControlModeChangedEventHandler(Object Sender, int oldValue, int newValue);
        public delegate void JoinerEnterEventHandler(Object Sender, NSSHostJoiner info);
        public delegate void JoinerLeaveEventHandler(Object Sender, String JoinerID);

        /// <summary>
        /// These delegates exist so that Dispatcher.Invoke can call methods with ref parameters;
        /// the updated ref values come back through the args array passed to Invoke.
        /// </summary>
        private delegate void AcquireDisplayViewInGUIThread(int ViewID, ref bool bSuccess, ref Object ViewHandle);
        private delegate void ReleaseDisplayViewInGUIThread(int ViewID);

        private ConferenceControlModeChangedEventHandler m_ConferenceControlModeChanged;
        public event ConferenceControlModeChangedEventHandler ConferenceControlModeChanged
        {
            add
            {
                // Lock-free add: take a snapshot, build the combined list, and publish it only if
                // the field still holds the snapshot. If another thread swapped in its own list in
                // between, CompareExchange returns that list, which differs from original, so the
                // loop repeats on it and neither handler is lost.
                ConferenceControlModeChangedEventHandler current, original, combined;
                current = m_ConferenceControlModeChanged;
                do
                {
                    original = current;
                    combined = (ConferenceControlModeChangedEventHandler)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref m_ConferenceControlModeChanged, combined, original);
                } while (current != original);
            }
            remove
            {
                // Same retry loop as add. Removing a handler that was never attached gives back
                // the list unchanged, so the exchange succeeds on the first pass and nothing
                // changes.
                ConferenceControlModeChangedEventHandler current, original, combined;
                current = m_ConferenceControlModeChanged;
                do
                {
                    original = current;
                    combined = (ConferenceControlModeChangedEventHandler)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref m_ConferenceControlModeChanged, combined, original);
                } while (current != original);
            }
        }
        private JoinerEnterEventHandler m_JoinersEntered;
        /// <summary>
        /// Raised from execJoinerNew only when a handler is attached.
        /// </summary>
        public event JoinerEnterEventHandler JoinersEntered
        {
            add
            {
                JoinerEnterEventHandler current, original, combined;
                current = m_JoinersEntered;
                do
                {
                    original = current;
                    combined = (JoinerEnterEventHandler)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref m_JoinersEntered, combined, original);
                } while (current != original);
            }
            remove
            {
                JoinerEnterEventHandler current, original, combined;
                current = m_JoinersEntered;
                do
                {
                    original = current;
                    combined = (JoinerEnterEventHandler)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref m_JoinersEntered, combined, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Only the ID is passed because execJoinerLeave has already removed the joiner from
        /// m_Joiners before raising this event.
        /// </summary>
        private JoinerLeaveEventHandler m_JoinerLeaving;
        public event JoinerLeaveEventHandler JoinerLeaving
        {
            add
            {
                JoinerLeaveEventHandler current, original, combined;
                current = m_JoinerLeaving;
                do
                {
                    original = current;
                    combined = (JoinerLeaveEventHandler)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref m_JoinerLeaving, combined, original);
                } while (current != original);
            }
            remove
            {
                JoinerLeaveEventHandler current, original, combined;
                current = m_JoinerLeaving;
                do
                {
                    original = current;
                    combined = (JoinerLeaveEventHandler)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref m_JoinerLeaving, combined, original);
                } while (current != original);
            }
        }

        public Thread m_GuiThread;
        /// <summary>
        /// Created and started by SetInformWallWindow. It is disposed and set to null when that
        /// setup fails or when a null window is passed in.
        /// </summary>
        public NSInformWallManagerManaged m_InformWallManager;

        /// <summary>
        /// True only when Init had to create the PMSystem itself. ReleaseDefaultNSSService stops
        /// and releases the system only in that case.
        /// </summary>
        private bool               m_bOwnPMS = false;

        private int m_ConferenceControlMode = 0;
        /// <summary>
        /// The setter writes the field first and then raises ConferenceControlModeChanged
        /// synchronously on the calling thread. For example, moving from DEFAULT_MOD to
        /// ONDEMAND_MOD raises (this, DEFAULT_MOD, ONDEMAND_MOD).
        /// </summary>
        public int ConferenceControlMode
        {
            get
            {
                return m_ConferenceControlMode;
            }
            set
            {
                // Assigning the mode it already has is a no-op: no event is raised, so listeners
                // are not told about repeats.
                if (m_ConferenceControlMode == value)
                {
                    return;
                }
                int oldValue = m_ConferenceControlMode;
                m_ConferenceControlMode = value;
                if (m_ConferenceControlModeChanged != null)
                {
                    m_ConferenceControlModeChanged(this, oldValue, value);
                }
            }
        }

        /// <summary>
        /// Joiner ID of the current admin, set when a joiner's role update reports the admin role.
        /// SendCMD2Admin sends to this ID, and execJoinerLeave and OnStopJobFinish compare against
        /// it.
        /// </summary>
        private String m_AdminName = "";

        /// <summary>
        /// Guards m_Joiners in execJoinerNew, execJoinerLeave, isJoinerExist and
        /// GetJoinerDefaultFeature.
        /// </summary>
        private object m_csJoiner = new Object ();
        /// <summary>
        /// Keyed by joiner ID. The values are NSSHostJoiner instances stored as Object, so every
        /// read casts them back.
        /// </summary>
        private Dictionary<String, Object> m_Joiners = new Dictionary<String, Object>();
        
        /// <summary>
        /// Singleton slot, filled either by GetDefaultNSSService or by any Init call.
        /// </summary>
        private static NSSService g_NSSService = null;
        private PMJobRunnerManaged m_JobRunner = null;
        /// <summary>
        /// The single active job. Non-null means busy: every start path refuses new work with
        /// ERR_NSS_JOB_OCCUPIED until OnJobFinish disposes the job and clears this slot.
        /// </summary>
        private NSSOfferJob        m_pOfferJob = null;

        private IInformWallWindow m_InformWallWindow = null;
        private IStandbyWindow m_StandbyWindow = null;

        /// <summary>
        /// Result channel for asynchronous wall-manager calls. The caller sets it to -1, the return
        /// callback overwrites it with the reported ErrorCode, and the caller reads it after
        /// waiting on m_CMDReturnEvent.
        /// </summary>
        private int m_WorkingCallError = (int)NSS_ERROR_CODE.NO_ERR;
        /// <summary>
        /// Starts unsignaled. Each Set from a return callback releases exactly one waiter, and the
        /// event then resets on its own for the next call.
        /// </summary>
        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent (false);

        /// <summary>
        /// Attached to every new joiner's FeatureStatusChanged and detached when that joiner
        /// leaves. Init assigns it to MirrorStatusChanged.
        /// </summary>
        private FeatureStatusChangedEventHandler m_FeatureStatusChangedHandler = null;

        public NSSService()
        {
            m_GuiThread = Thread.CurrentThread;
        }

        public PMSystem GetPMSystem()
        {
            return PMSystem.GetDefaultPMSystem();
        }

        /// <summary>
        /// Lazily creates the instance and calls Init(null). The null log path is used only if no
        /// default PMSystem exists yet.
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
        /// Stops the player service and releases the PMSystem only if this service created it. The
        /// singleton reference is cleared in either case.
        /// </summary>
        public static void ReleaseDefaultNSSService()
        {
            if (g_NSSService != null && g_NSSService.m_bOwnPMS == true)
            {
                PMSystem.GetDefaultPMSystem().m_PMPlayer.StopService();
                PMSystem.ReleaseDefaultPMSystem();
            }
            g_NSSService = null;
        }

        /// <summary>
        /// Init sets things up in a fixed order. It finds or creates the PMSystem, posts
        /// preferences and credentials, and registers as conference observer and display
        /// controller. It then adds command handlers and creates the job runner with its job names.
        /// The player service is started last, once all handlers are in place. The returned value
        /// comes from runner creation and then from StartService.
        /// </summary>
        public bool Init(String logPath)
        {
            bool ret = true;

            PMSystem sys = PMSystem.GetDefaultPMSystem();
            if (sys == null)
            {
                sys = new PMSystem(logPath);
                // Marks ownership so that ReleaseDefaultNSSService later tears down only a system
                // this service created.
                m_bOwnPMS = true;
            }

            SetPreference();
            SetupLoginCode();
            SetupAdminPassword();

            PMConferenceHostManaged conferenceHost = PMConferenceHostManaged.defaultConferenceHost();
            // From here on OnStatusChange receives joiner arrival, departure and update notices.
            conferenceHost.AddObserver(this);

            PMDisplayViewManagerManaged displayViewManager = PMDisplayViewManagerManaged.defaultDisplayViewManager();
            displayViewManager.SetDisplayMode(-1);
            // Routes AcquireDisplayView, ReleaseDisplayView, ChangeAppearance, ChangeDisplayMode
            // and GetDisplayMode requests to this object.
            displayViewManager.SetDisplayViewController(this);

            CommandManagerManaged cmdManager = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            // Each handler receives the command's InData and fills OutData in place.
            cmdManager.AddCommandHandler("GetResolution", OnGetResolution);
            cmdManager.AddCommandHandler("SetResolution", OnSetResolution);
            cmdManager.AddCommandHandler("GetJoinerList", OnGetJoinerList);
            cmdManager.AddCommandHandler("CheckAdminExist", OnCheckAdmExist);
            cmdManager.AddCommandHandler("SetAdminPassword", OnSetAdmPassword);
            cmdManager.AddCommandHandler("ResetAdminPassword", OnResetAdmPassword);

            ret = PMJobRunnerManaged.CreateJobRunnerManaged(ref m_JobRunner);
            if (ret == true)
            {
                ret = m_JobRunner.Init(cmdManager);
                // These four names match the branches in OnNewJob. A job with any other name is
                // accepted there without an implementation.
                m_JobRunner.AddNewJob("NS_CMD_Transfer");
                m_JobRunner.AddNewJob("NSS_CMD_StopFeature");
                m_JobRunner.AddNewJob("NSS_CMD_SuspendFeature");
                m_JobRunner.AddNewJob("NSS_CMD_ResumeFeature");
                // Once the delegate is set, incoming jobs are announced through
                // IPMJobDelegate.OnNewJob.
                m_JobRunner.SetJobDelegate(this);

                ret = sys.m_PMPlayer.StartService();

                m_FeatureStatusChangedHandler = MirrorStatusChanged;
            }

            // Makes this the singleton even when the object was constructed directly instead of
            // through GetDefaultNSSService.
            g_NSSService = this;
            return ret;
        }

        public bool SetStandbyWindow(IStandbyWindow win)
        {
            m_StandbyWindow = win;
            return true;
        }

        /// <summary>
        /// Starts a local desktop transfer to the given joiner. NO_ERR means the job was started,
        /// not that it finished. OnJobFinish and OnTransferJobFinish later record the joiner's
        /// DisplayID.
        /// </summary>
        public int StartMirror(NSSHostJoiner joiner)
        {
            if (m_pOfferJob != null)
            {
                return (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
            }

            Dictionary<String,Object> pJobArg = new Dictionary<String,Object> ();
            // The target goes under "NextName", which is the key OnTransferJobFinish reads back to
            // find the joiner.
            pJobArg["NextName"] = joiner.JoinerID;
            pJobArg["FeatureID"] = (UInt32)PM_FEATURE_ID.PM_Feature_Desktop;
            NSSOfferJob pTransferJob = new NSSOfferJob();
            // The null job argument marks a locally started job that is not bound to a job object
            // from the job runner.
            pTransferJob.Init("NS_CMD_Transfer", null, this);
            // The slot is filled before DoJob, so the slot already holds this job if DoJob reports
            // completion through OnJobFinish, which disposes and clears it.
            m_pOfferJob = pTransferJob;
            m_pOfferJob.DoJob(pJobArg);

            return (int)NSS_ERROR_CODE.NO_ERR;
        }

        /// <summary>
        /// Stops the desktop feature for a joiner through the same one-job slot. Its argument key
        /// is "JoinerID", not "NextName".
        /// </summary>
        public int StopMirror(NSSHostJoiner joiner)
        {
            if (m_pOfferJob != null)
            {
                return (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
            }

            Dictionary<String, Object> pJobArg = new Dictionary<String, Object>();
            pJobArg["JoinerID"] = joiner.JoinerID;
            pJobArg["FeatureID"] = (UInt32)PM_FEATURE_ID.PM_Feature_Desktop;
            NSSOfferJob pStopJob = new NSSOfferJob();
            pStopJob.Init("NSS_CMD_StopFeature", null, this);
            m_pOfferJob = pStopJob;
            m_pOfferJob.DoJob(pJobArg);

            return (int)NSS_ERROR_CODE.NO_ERR;
        }

        /// <summary>
        /// Finds the joiner that shows on the given display, using the DisplayID that
        /// OnTransferJobFinish records. It stops at the first match and returns
        /// ERR_NSS_JOINER_NOTEXIST when no joiner holds that display.
        /// </summary>
        public int StopMirror(UInt32 displayID)
        {
            if (m_pOfferJob != null)
            {
                return (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
            }


            NSSHostJoiner joiner = null ;
            NSSHostJoiner temp = null;
            foreach (KeyValuePair<String, Object> pair in m_Joiners)
            {
                temp = (NSSHostJoiner)pair.Value;
                if (temp.DisplayID == displayID)
                {
                    joiner = temp;
                    break;
                }
            }

            if (joiner == null)
            {
                return (int)NSS_ERROR_CODE.ERR_NSS_JOINER_NOTEXIST;
            }
            
            Dictionary<String, Object> pJobArg = new Dictionary<String, Object>();
            pJobArg["JoinerID"] = joiner.JoinerID;
            pJobArg["FeatureID"] = (UInt32)PM_FEATURE_ID.PM_Feature_Desktop;
            NSSOfferJob pStopJob = new NSSOfferJob();
            pStopJob.Init("NSS_CMD_StopFeature", null, this);
            m_pOfferJob = pStopJob;
            m_pOfferJob.DoJob(pJobArg);

            return (int)NSS_ERROR_CODE.NO_ERR;
        }

        /// <summary>
        /// On the GUI thread the work runs directly. From any other thread the arguments travel in
        /// an object array, because Invoke writes the ref outputs back into that array. args[1] and
        /// args[2] are therefore read only after Invoke returns.
        /// </summary>
        bool IPMGUIDisplayViewController.AcquireDisplayView(int ViewID, ref Object ViewHandle)
        {
            bool bSuccess = true;
            if (Thread.CurrentThread == m_GuiThread)
            {
                execAcquireDisplayView(ViewID, ref bSuccess, ref ViewHandle);
                return bSuccess;
            }

            Object[] args = new Object[] { ViewID, bSuccess, ViewHandle };
            Application.Current.Dispatcher.Invoke(new AcquireDisplayViewInGUIThread(execAcquireDisplayView), args);
            bSuccess = (bool)args[1];
            ViewHandle = args[2];
            return bSuccess;
        }

        /// <summary>
        /// Same thread routing as AcquireDisplayView. The lambda writes the result into a captured
        /// local, which can be read once the synchronous Invoke has returned.
        /// </summary>
        bool IPMGUIDisplayViewController.ChangeAppearance(int ViewID, Dictionary<String, Object> Info)
        {
            bool noerr = true;
            if (Thread.CurrentThread == m_GuiThread)
            {
                return m_InformWallManager.ChangeAppearance(ViewID, Info);
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                noerr = m_InformWallManager.ChangeAppearance(ViewID, Info);
            }));
            return noerr;
        }

        /// <summary>
        /// Marks the call as pending with -1, starts the asynchronous mode change, then blocks on
        /// m_CMDReturnEvent until OnChangeDisplayModeReturn stores the real code. It fails if the
        /// start call returns false or the reported code is below NO_ERR. Either way the waiting
        /// happens on the GUI thread.
        /// </summary>
        bool IPMGUIDisplayViewController.ChangeDisplayMode(int NewModeID)
        {
            bool noerr = true;
            if (Thread.CurrentThread == m_GuiThread)
            {
                m_WorkingCallError = -1;
                noerr = m_InformWallManager.ChangeDisplayMode(NewModeID, OnChangeDisplayModeReturn);
                NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                if (noerr == false || m_WorkingCallError < (int)NSS_ERROR_CODE.NO_ERR)
                {
                    PMSystem.OutputDebugMessage("Change display mode failed!!!");
                    return false;
                }
                return true;
            }

            // Runs the same sequence inside the dispatcher. The outcome returns through the
            // captured noerr, because a return statement inside the lambda would not reach the
            // caller.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                m_WorkingCallError = -1;
                noerr = m_InformWallManager.ChangeDisplayMode(NewModeID, OnChangeDisplayModeReturn);
                NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                if (noerr == false || m_WorkingCallError < (int)NSS_ERROR_CODE.NO_ERR)
                {
                    PMSystem.OutputDebugMessage("Change display mode failed!!!");
                    noerr = false;
                }
            }));
            return noerr;
        }

        /// <summary>
        /// Expects InData["ErrorCode"] to hold a boxed int. The code is stored before Set so the
        /// woken waiter reads the final value.
        /// </summary>
        private void OnChangeDisplayModeReturn(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnChangeDisplayModeReturn");
            m_WorkingCallError = (int)InData["ErrorCode"];
            m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Release is routed like acquire, but nothing flows back, so ViewID is passed straight to
        /// Invoke.
        /// </summary>
        void IPMGUIDisplayViewController.ReleaseDisplayView(int ViewID)
        {
            if (Thread.CurrentThread == m_GuiThread)
            {
                execReleaseDisplayView(ViewID);
                return;
            }
            Application.Current.Dispatcher.Invoke(new ReleaseDisplayViewInGUIThread(execReleaseDisplayView), ViewID);
        }

        /// <summary>
        /// Unlike the other controller calls, this one reads the wall manager directly on whatever
        /// thread calls it.
        /// </summary>
        int IPMGUIDisplayViewController.GetDisplayMode()
        {
            int mode = m_InformWallManager.GetCurrentLayout();
            return mode;
        }

        /// <summary>
        /// Shows the wall window first if it is not active. When Show fails, bSuccess becomes false
        /// and ViewHandle is left untouched. Otherwise both take the wall manager's result.
        /// </summary>
        private void execAcquireDisplayView(int ViewID, ref bool bSuccess, ref Object ViewHandle)
        {
            bool bRet = true;
            if (!m_InformWallWindow.isActive)
            {
                bRet = m_InformWallWindow.Show();
            }

            if (bRet == true)
            {
                bRet = m_InformWallManager.AcquireDisplayView(ViewID, ref ViewHandle);
                bSuccess = bRet;
                return;
            }
            else
            {
                bSuccess = false;
            }
        }

        /// <summary>
        /// Waits for OnReleaseDisplayViewReturn, then logs a failure but does not stop on it. The
        /// window is hidden only once the manager reports zero remaining views, so it stays up
        /// while any view is still in use.
        /// </summary>
        private void execReleaseDisplayView(int ViewID)
        {
            m_InformWallManager.ReleaseDisplayView(ViewID, OnReleaseDisplayViewReturn);
            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
            if (m_WorkingCallError < (int)NSS_ERROR_CODE.NO_ERR)
            {
                PMSystem.OutputDebugMessage("ReleaseDisplayView failed!!!");
            }

            int viewCount = m_InformWallManager.GetInformViewCount();
            if (viewCount > 0) { return; }
            m_InformWallWindow.Hide();
        }

        /// <summary>
        /// A null window with an existing manager only disposes the manager. Otherwise a new
        /// manager goes through create, init, attach wall, enable auto layout and start, and each
        /// step runs only if the previous one succeeded. A false result at any step disposes the
        /// manager and returns false.
        /// </summary>
        public bool SetInformWallWindow(IInformWallWindow informWallWindow)
        {
            if (null == informWallWindow && m_InformWallManager != null)
            {
                m_InformWallManager.Dispose();
                m_InformWallManager = null;
                return true;
            }

            bool ret = true;
            // The manager reference itself is checked next, so a null instance counts as failure
            // whatever CreateInstance returned.
            ret = NSInformWallManagerManaged.CreateInstance(ref m_InformWallManager);
            if (m_InformWallManager == null)
            {
                ret = false;
            }
            else
            {
                ret = m_InformWallManager.Init();
                if (ret == true)
                {
                    IInformWall infowall = informWallWindow.GetIInformWall();
                    ret = m_InformWallManager.SetInformWall(infowall);
                    if (ret == true)
                    {
                        ret = m_InformWallManager.EnableAutoChangeLayout(true);
                        if (ret == true)
                        {
                            ret = m_InformWallManager.Start();
                            // The window is stored only after the earlier steps have succeeded,
                            // since execAcquireDisplayView and execReleaseDisplayView call into
                            // it.
                            m_InformWallWindow = informWallWindow;
                        }
                    }
                }
            }

            if (ret == false && m_InformWallManager != null)
            {
                m_InformWallManager.Dispose();
                m_InformWallManager = null;
            }

            return ret;
        }

        /// <summary>
        /// Shares m_WorkingCallError and m_CMDReturnEvent with the display-mode callback, so each
        /// wait pairs with whichever return callback fires next.
        /// </summary>
        private void OnReleaseDisplayViewReturn(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
            PMSystem.OutputDebugMessage("OnReleaseDisplayViewReturn");
            m_WorkingCallError = (int)InData["ErrorCode"];
            m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Missing keys fall back to "" or 0. The values read here are used for logging and for the
        /// leave and update handlers, while a new joiner receives the whole DetailInfo. Invoke is
        /// synchronous, so the notifying thread waits until the GUI thread has handled the change,
        /// and notices are handled one at a time in arrival order.
        /// </summary>
        void IPMConferenceObserver.OnStatusChange(UInt32 Status, Dictionary<String, Object> DetailInfo)
        {
            String meetingName = "";
            if (DetailInfo.ContainsKey("UserName"))
            {
                meetingName = (String)DetailInfo["UserName"];
            }
            String JoinerID = "";
            if (DetailInfo.ContainsKey("JoinerID"))
            {
                JoinerID = (String)DetailInfo["JoinerID"];
            }
            int RoleType = 0;
            if (DetailInfo.ContainsKey("RoleType"))
            {
                RoleType = (int)DetailInfo["RoleType"];
            }
            int feature = 0;
            if (DetailInfo.ContainsKey("DefaultFeature"))
            {
                feature = (int)DetailInfo["DefaultFeature"];
            }

            switch (Status)
            {
            case (UInt32)PM_CONFERENCE_HOST_STATUS.PM_CHOST_STATUS_JOINER_NEW:
                {
                    PMSystem.OutputDebugMessage("Joiner:{0}, RoleType:{1}, DefaultFeature:{2} join!!!", JoinerID, RoleType, feature);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        execJoinerNew(DetailInfo);
                    }));
                    break;
                }
            case (UInt32)PM_CONFERENCE_HOST_STATUS.PM_CHOST_STATUS_JOINER_OFF:
                {
                    PMSystem.OutputDebugMessage("Joiner:{0}, RoleType:{1} leave!!!", JoinerID, RoleType);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        execJoinerLeave(JoinerID, RoleType);
                    }));
                    break;
                }
            case (UInt32)PM_CONFERENCE_HOST_STATUS.PM_CHOST_STATUS_JOINER_UPDATE:
                {
                    PMSystem.OutputDebugMessage("Joiner:{0}, RoleType:{1} leave!!!", JoinerID, RoleType);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        execJoinerAttributeChanged(JoinerID, RoleType);
                    }));
                    break;
                }
            default:
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Reads the same keys again with the same defaults and builds the joiner record.
        /// Dictionary.Add throws ArgumentException if the ID is already in the map. In ONDEMAND_MOD
        /// the admin is sent "AddJoiner". The joiner is wired to its PBC before JoinersEntered is
        /// raised, so handlers get a fully set-up object.
        /// </summary>
        private void execJoinerNew(Dictionary<String, Object> InfoData)
        {
            PMSystem.OutputDebugMessage("Pc2TvServer::execOnJoinerNew");
            
            String meetingName = "";
            if (InfoData.ContainsKey("UserName"))
            {
                meetingName = (String)InfoData["UserName"];
            }
            String JoinerID = "";
            if (InfoData.ContainsKey("JoinerID"))
            {
                JoinerID = (String)InfoData["JoinerID"];
            }
            int RoleType = 0;
            if (InfoData.ContainsKey("RoleType"))
            {
                RoleType = (int)InfoData["RoleType"];
            }
            int feature = 0;
            if (InfoData.ContainsKey("DefaultFeature"))
            {
                feature = (int)InfoData["DefaultFeature"];
            }

            NSSHostJoiner joiner = new NSSHostJoiner();
            joiner.JoinerID = JoinerID;
            joiner.RoleType = RoleType;
            joiner.UserName = meetingName;
            joiner.DefaultFeature = (UInt32)feature;
            // The status handler is attached before the joiner is added to the map and before it
            // gets its PBC.
            joiner.FeatureStatusChanged += m_FeatureStatusChangedHandler;

            lock (m_csJoiner)
            {
                m_Joiners.Add(JoinerID, joiner);
            }

            if (m_ConferenceControlMode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD)
            {
                String cmdName = "AddJoiner";
                Dictionary<String, Object> InData = new Dictionary<String, Object>();
                InData["JoinerID"] = JoinerID;
                SendCMD2Admin(cmdName, InData);
            }

            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
            pbc.SetGUIDelegate(joiner);
            joiner.JoinerPBC = pbc;

            if (m_JoinersEntered != null)
            {
                m_JoinersEntered(this, joiner);
            }

        }

        /// <summary>
        /// Looking up an unknown ID with the indexer throws KeyNotFoundException. The status
        /// handler is detached inside the lock before removal, so MirrorStatusChanged does not
        /// handle later status changes from this joiner.
        /// </summary>
        private void execJoinerLeave(String JoinerID, int RoleType)
        {
            PMSystem.OutputDebugMessage("Pc2TvServer::execJoinerLeave");

            NSSHostJoiner joiner;
            lock (m_csJoiner)
            {
                joiner = (NSSHostJoiner)m_Joiners[JoinerID];
                joiner.FeatureStatusChanged -= m_FeatureStatusChangedHandler;
                m_Joiners.Remove(JoinerID);
            }
            

            // Send out joiner leave Joiners
            if (m_ConferenceControlMode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD)
            {
                // If a regular joiner leaves in on-demand mode, the admin is told about it. If the
                // admin leaves, the conference falls back to DEFAULT_MOD and every remaining
                // joiner gets "ChangeToNormal". The leaver is already out of the map, so it gets
                // no message.
                if (m_AdminName != JoinerID)
                {
                    String cmdName = "RemoveJoiner";
                    Dictionary<String, Object> InData = new Dictionary<String, Object>();
                    InData["JoinerID"] = JoinerID;
                    SendCMD2Admin(cmdName, InData);
                }
                else
                {
                    ConferenceControlMode = (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD;

                    Dictionary<String, Object> InData = new Dictionary<String, Object>();
                    foreach (KeyValuePair<String, Object> pair in m_Joiners)
                    {
                        SendCMD2Joiner(pair.Key, "ChangeToNormal", InData);
                    }
                }

            }


            if (m_JoinerLeaving != null)
            {
                m_JoinerLeaving(this, JoinerID);
            }
        }

        /// <summary>
        /// A joiner reported as admin becomes m_AdminName, the mode switches to ONDEMAND_MOD and
        /// every other joiner is sent "ChangeToConfCtrl". An update with any other role returns the
        /// whole conference to DEFAULT_MOD and sends "ChangeToNormal" to all joiners, including the
        /// one that was updated.
        /// </summary>
        private void execJoinerAttributeChanged(String JoinerID, int RoleType)
        {
            PMSystem.OutputDebugMessage("Pc2TvServer::execOnJoinerAttributeChange");

            if (RoleType == (int)PM_CONF_ROLE.PM_CONF_ROLE_ADMIN)
            {
                m_AdminName = JoinerID;
                ConferenceControlMode = (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD;

                Dictionary<String, Object> InData = new Dictionary<String, Object>();
                foreach (KeyValuePair<String, Object> pair in m_Joiners)
                {
                    if (pair.Key == JoinerID) { continue; }
                    SendCMD2Joiner(pair.Key, "ChangeToConfCtrl", InData);
                }
            }
            else
            {
                ConferenceControlMode = (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD;

                Dictionary<String, Object> InData = new Dictionary<String, Object>();
                foreach (KeyValuePair<String, Object> pair in m_Joiners)
                {
                    SendCMD2Joiner(pair.Key, "ChangeToNormal", InData);
                }
            }
        }

        /// <summary>
        /// Fills OutData on the GUI thread with keys numbered from 1. For example, joiners "A" and
        /// "B" give Item1 = "A" and Item2 = "B", in the map's enumeration order. An empty map
        /// leaves OutData empty.
        /// </summary>
        private void OnGetJoinerList(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
            PMSystem.OutputDebugMessage("Command - GetJoinerList");

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                String strKeyPre = "Item";
                String strKey;
                int nCount = 1;
                foreach (KeyValuePair<String, Object> pair in m_Joiners)
                {
                    strKey = strKeyPre + nCount;
                    OutData.Add(strKey, pair.Key);
                    ++nCount;
                }
            }));
            
        }
        /// <summary>
        /// Any mode whose numeric value is greater than DEFAULT_MOD is reported as AdminExist =
        /// true.
        /// </summary>
        private void OnCheckAdmExist(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
            PMSystem.OutputDebugMessage("Command - OnCheckAdmExist");
            if (m_ConferenceControlMode > (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD)
            {
                OutData["AdminExist"] = (bool)true;
            }
            else
            {
                OutData["AdminExist"] = (bool)false;
            }
        }
        private void OnSetAdmPassword(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
        }
        private void OnResetAdmPassword(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
        }
        /// <summary>
        /// Takes the joiner lock so the check does not overlap an add or remove made under the same
        /// lock.
        /// </summary>
        public bool isJoinerExist(String JoinerID)
        {
            bool ret= false;
            lock (m_csJoiner)
            {
                if (m_Joiners.ContainsKey(JoinerID))
                {
                    ret = true;
                }
            }
            return ret;
        } 
        /// <summary>
        /// Returns 0 for an unknown ID. A caller cannot tell that apart from a joiner whose default
        /// feature really is 0.
        /// </summary>
        public UInt32 GetJoinerDefaultFeature(String JoinerID)
        {
            UInt32 ret = 0;
            NSSHostJoiner joiner;
            lock (m_csJoiner)
            {
                if (m_Joiners.ContainsKey(JoinerID))
                {
                    joiner = (NSSHostJoiner)m_Joiners[JoinerID];
                    ret = joiner.DefaultFeature;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sender is the joiner whose feature status changed. A move to NS_STOP sends
        /// "UpdateAdmUIStop" to the admin in on-demand mode. NS_PAUSED to NS_PLAYING is a resume
        /// and is ignored, so the admin gets no second play notice. Any other move into NS_PLAYING
        /// sends "UpdateAdmUIPlay". All other transitions do nothing.
        /// </summary>
        private void MirrorStatusChanged(Object Sender, int oldValue, int newValue)
        {
            NSSHostJoiner joiner = (NSSHostJoiner)Sender;

            if (newValue == (int)NSS_JOINER_FEATURE_STATUS.NS_STOP)
            {
                if (m_ConferenceControlMode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD)
                {
                    string cmdName = "UpdateAdmUIStop";
                    Dictionary<string, Object> InData = new Dictionary<string, Object>();
                    InData["Presenter"] = joiner.JoinerID;
                    // The feature name comes from the joiner's current feature; idle or unknown
                    // IDs produce "".
                    InData["FeatureName"] = FeatureID2Name(joiner.CurrentFeatureID);
                    SendCMD2Admin(cmdName, InData);
                }
                return;
            }
            else if (oldValue == (int)NSS_JOINER_FEATURE_STATUS.NS_PAUSED && newValue == (int)NSS_JOINER_FEATURE_STATUS.NS_PLAYING)
            {
                return;
            }

            if (newValue == (int)NSS_JOINER_FEATURE_STATUS.NS_PLAYING)
            {
                if (m_ConferenceControlMode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD)
                {
                    string cmdName = "UpdateAdmUIPlay";
                    Dictionary<string, Object> InData = new Dictionary<string, Object>();
                    InData["Presenter"] = joiner.JoinerID;
                    InData["FeatureName"] = FeatureID2Name(joiner.CurrentFeatureID);
                    SendCMD2Admin(cmdName, InData);
                }
            }
        }

        /// <summary>
        /// Allowed transitions and their results. DEFAULT_MOD succeeds from DEFAULT_MOD (nothing to
        /// do) or from ONDEMAND_MOD_WITH_HOST (host drops admin, joiners get "ChangeToNormal").
        /// ONDEMAND_MOD succeeds only from DEFAULT_MOD and sends nothing. ONDEMAND_MOD_WITH_HOST
        /// succeeds from DEFAULT_MOD (host becomes admin, joiners get "ChangeToConfCtrl") or when
        /// already active. Every other pair, including an unknown requested mode, returns false.
        /// </summary>
        public bool SetConferenceControlMode(int mode)
        {
            if (mode == (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD)
            {
                switch (m_ConferenceControlMode)
                {
                    case (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD:
                        // do nothing here 
                        return true;
                    case (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD:
                        // this mode need host
                        return false;
                    case (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD_WITH_HOST:
                        {
                            PMConferenceHostManaged pConference = PMConferenceHostManaged.defaultConferenceHost();
                            bool bHostasNormal = pConference.SetHostAsAdmin(false);
                            // The mode changes and the joiners are notified only after the
                            // conference host accepts the role change. If the host refuses,
                            // nothing changes and false is returned.
                            if (bHostasNormal == true)
                            {
                                ConferenceControlMode = (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD;

                                Dictionary<String, Object> InData = new Dictionary<String, Object>();
                                foreach (KeyValuePair<String, Object> pair in m_Joiners)
                                {
                                    SendCMD2Joiner(pair.Key, "ChangeToNormal", InData);
                                }
                                return true;
                            }
                            return false;
                        }
                    default:
                        return false;
                }
            }
            else if (mode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD)
            {
                switch (m_ConferenceControlMode)
                {
                    case (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD:
                        // Assigning through the property raises ConferenceControlModeChanged. No
                        // joiner command is sent in this case.
                        ConferenceControlMode = (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD;
                        return true;
                    case (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD:
                        return false;
                    case (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD_WITH_HOST:
                        return false;
                    default:
                        return false;
                }

            }

            else if (mode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD_WITH_HOST)
            {
                switch (m_ConferenceControlMode)
                {
                    case (int)NSS_CONF_CONTROL_MODE.DEFAULT_MOD:
                        PMConferenceHostManaged pConference = PMConferenceHostManaged.defaultConferenceHost();
                        // As in the reverse case, the host must accept admin status before the
                        // mode changes and joiners are moved to conference control.
                        bool bHostasAdm = pConference.SetHostAsAdmin(true);
                        if (bHostasAdm == true)
                        {
                            ConferenceControlMode = (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD_WITH_HOST;

                            Dictionary<String, Object> InData = new Dictionary<String, Object>();
                            foreach (KeyValuePair<String, Object> pair in m_Joiners)
                            {
                                SendCMD2Joiner(pair.Key, "ChangeToConfCtrl", InData);
                            }
                            return true;
                        }
                        return false;
                    case (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD:
                        // this mode need host
                        return false;
                    case (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD_WITH_HOST:
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts four notifications and reuses one dictionary for all of them. Clearing it before
        /// each Add is required, because Dictionary.Add throws when "VALUE" is already present.
        /// </summary>
        private void SetPreference()
        {
            NotificationManagerManaged pm = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<String , Object> notify_info = new Dictionary<String , Object>();

            notify_info.Add("VALUE", (String)"VS_Audio_Receiver_Active");
            pm.PostNotification("PM_VSC_VSAudioReceiver_Name", notify_info);

            notify_info.Clear();
            notify_info.Add("VALUE", (String)"Decoder_AAC");
            pm.PostNotification("PM_VSC_VSAudioDecoder_Name", notify_info);

            notify_info.Clear();
            notify_info.Add("VALUE", (String)"PM_VS_Mode_Push");
            pm.PostNotification("PM_VS_Audio_Mode", notify_info);

            notify_info.Clear();
            // Posted as a UInt32 rather than an int, so the boxed type that receivers see stays
            // UInt32.
            UInt32 feature = 8192;
            notify_info.Add("VALUE", feature);
            pm.PostNotification("PM_Feature_Requirement", notify_info);
        }

        /// <summary>
        /// Posts the desktop password notification from Init, before the player service starts.
        /// </summary>
        private void SetupLoginCode()
        {
            NotificationManagerManaged pm = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<String, Object> notify_info = new Dictionary<String, Object>();
            notify_info.Add("VALUE", (String)"<LOGIN_CODE>");
            pm.PostNotification("PM_Desktop_Password", notify_info);
        }

        /// <summary>
        /// Sends one host command that carries both the admin role type and its password. No output
        /// dictionary is requested.
        /// </summary>
        private void SetupAdminPassword()
        {
            Dictionary<String, Object> inData = new Dictionary<String, Object>();
            inData.Add("PM_PBC_CMD_Set_Host_RoleType", (int)PM_CONF_ROLE.PM_CONF_ROLE_ADMIN);
            inData.Add("PM_PBC_CMD_Set_Host_Password", "<ADMIN_PASSWORD>");
            PMConferenceHostManaged host = PMConferenceHostManaged.defaultConferenceHost();
            host.Command("PM_PBC_CMD_Set_Host_RoleInfo", inData, null);
        }

        /// <summary>
        /// Runs its decision on the GUI thread, where the job slot is also handled. If the slot is
        /// busy, the incoming job gets an "EventDone" with ERR_NSS_JOB_OCCUPIED and is refused.
        /// Otherwise a new NSSOfferJob bound to the runner's job becomes its implementation and
        /// fills the slot. The return statements inside the lambda leave only the lambda. bCancel
        /// is read after the synchronous Invoke, and unknown job names are accepted.
        /// </summary>
        bool IPMJobDelegate.OnNewJob(String JobName, PMJobManaged Job)
        {
            bool bCancel = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PMSystem.OutputDebugMessage("JobName:{0}", JobName);
                if (JobName == "NS_CMD_Transfer")
                {
                    if (m_pOfferJob != null)
                    {
                        Dictionary<String, Object> jobResult = new Dictionary<String, Object>();
                        jobResult["EventName"] = "EventDone";
                        jobResult["ErrorCode"] = (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
                        Job.RaiseEvent(jobResult);
                        bCancel = true;
                        return;
                    }

                    PMSystem.OutputDebugMessage("Setup transfer job");
                    NSSOfferJob pTransferJob = new NSSOfferJob();
                    pTransferJob.Init("NS_CMD_Transfer", Job, this);
                    Job.SetJobImpl(pTransferJob);
                    m_pOfferJob = pTransferJob;
                }
                else if (JobName == "NSS_CMD_StopFeature")
                {
                    if (m_pOfferJob != null)
                    {
                        Dictionary<String, Object> jobResult = new Dictionary<String, Object>();
                        jobResult["EventName"] = "EventDone";
                        jobResult["ErrorCode"] = (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
                        Job.RaiseEvent(jobResult);
                        bCancel = true;
                        return;
                    }

                    PMSystem.OutputDebugMessage("Setup stop job");
                    NSSOfferJob pStopJob = new NSSOfferJob();
                    pStopJob.Init("NSS_CMD_StopFeature", Job, this);
                    Job.SetJobImpl(pStopJob);
                    m_pOfferJob = pStopJob;
                }
                else if (JobName == "NSS_CMD_SuspendFeature")
                {
                    if (m_pOfferJob != null)
                    {
                        Dictionary<String, Object> jobResult = new Dictionary<String, Object>();
                        jobResult["EventName"] = "EventDone";
                        jobResult["ErrorCode"] = (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
                        Job.RaiseEvent(jobResult);
                        bCancel = true;
                        return;
                    }

                    PMSystem.OutputDebugMessage("Setup suspend job");
                    NSSOfferJob pSuspendJob = new NSSOfferJob();
                    pSuspendJob.Init("NSS_CMD_SuspendFeature", Job, this);
                    Job.SetJobImpl(pSuspendJob);
                    m_pOfferJob = pSuspendJob;
                }
                else if (JobName == "NSS_CMD_ResumeFeature")
                {
                    if (m_pOfferJob != null)
                    {
                        Dictionary<String, Object> jobResult = new Dictionary<String, Object>();
                        jobResult["EventName"] = "EventDone";
                        jobResult["ErrorCode"] = (int)NSS_ERROR_CODE.ERR_NSS_JOB_OCCUPIED;
                        Job.RaiseEvent(jobResult);
                        bCancel = true;
                        return;
                    }

                    PMSystem.OutputDebugMessage("Setup resume job");
                    NSSOfferJob pResumeJob = new NSSOfferJob();
                    pResumeJob.Init("NSS_CMD_ResumeFeature", Job, this);
                    Job.SetJobImpl(pResumeJob);
                    m_pOfferJob = pResumeJob;
                }
            }));
            return !bCancel;
        }

        /// <summary>
        /// Dispatches to the finish handler for transfer or stop jobs; suspend and resume jobs have
        /// no extra handling. The slot is disposed and cleared after every job, so the next start
        /// request can succeed.
        /// </summary>
        public void OnJobFinish(NSSOfferJob Job, int Result, Dictionary<String, Object> ResultDic, String JobName)
        {
            PMSystem.OutputDebugMessage("{0} is finished", JobName);
            if (JobName == "NS_CMD_Transfer")
            {
                OnTransferJobFinish(Job, Result, ResultDic);
            }
            else if (JobName == "NSS_CMD_StopFeature")
            {
                OnStopJobFinish(Job, Result, ResultDic);
            }

            m_pOfferJob.Dispose();
            m_pOfferJob = null;
        }

        /// <summary>
        /// Idle and unknown IDs map to an empty string, so admin notices then carry an empty
        /// FeatureName.
        /// </summary>
        private String FeatureID2Name(UInt32 id)
        {
            switch (id)
            {
                case (UInt32)PM_FEATURE_ID.PM_Feature_Idle:
                    return "";
                case (UInt32)PM_FEATURE_ID.PM_Feature_Desktop:
                    return "PM_Feature_Desktop";
                case (UInt32)PM_FEATURE_ID.PM_Feature_Cam:
                    return "PM_Feature_Cam";
                default :
                    return "";
            }
        }

        /// <summary>
        /// Looks up the PBC for m_AdminName and returns false when the host gives none back, for
        /// example while no admin has been recorded. Otherwise it returns the result of
        /// IssueCommand2Peer.
        /// </summary>
        private bool SendCMD2Admin(String cmd, Dictionary<String, Object> InData)
        {
            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(m_AdminName);
            if (pbc == null) { return false; }
            return pbc.IssueCommand2Peer(cmd, InData, null, 0);
        }

        /// <summary>
        /// Same as SendCMD2Admin but sent to an explicit joiner. A missing PBC makes it return
        /// false instead of sending.
        /// </summary>
        private bool SendCMD2Joiner(String JoinerID, String cmd, Dictionary<String, Object> InData)
        {
            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
            if (pbc == null) { return false; }
            return pbc.IssueCommand2Peer(cmd, InData, null, 0);
        }

        /// <summary>
        /// On success with an assigned display (m_DisplayID not -1), the display is stored on the
        /// joiner named in "NextName", so StopMirror(UInt32) can later find that joiner by display.
        /// On failure in on-demand mode, the admin is sent "UpdateAdmUIStop" with the presenter and
        /// feature name, and the error is logged.
        /// </summary>
        private void OnTransferJobFinish(NSSOfferJob Job, int Result, Dictionary<String, Object> ResultDic)
        {
            if (Result == (int)NSS_ERROR_CODE.NO_ERR)
            {
                if (Job.m_DisplayID != -1)
                {
                    Dictionary<String, Object> JobParam = Job.GetJobParameters();
                    String JoinerID = "";
                    if (JobParam.ContainsKey("NextName"))
                    {
                        JoinerID = (String)JobParam["NextName"];
                    }
                    if (JoinerID != "")
                    {
                        // A joiner that left before the transfer finished is skipped.
                        Object pJoinerObj;
                        if (m_Joiners.TryGetValue(JoinerID, out pJoinerObj))
                        {
                            NSSHostJoiner pJoiner = (NSSHostJoiner)pJoinerObj;
                            pJoiner.DisplayID = Job.m_DisplayID;
                        }
                    }
                }
            }
            else
            {
                if (m_ConferenceControlMode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD)
                {
                    String featureName = "";
                    Dictionary<String, Object> JobParam = Job.GetJobParameters();
                    if (JobParam.ContainsKey("FeatureID"))
                    {
                        // The direct unboxing requires "FeatureID" to be stored as a boxed UInt32,
                        // which is how StartMirror stores it.
                        featureName = FeatureID2Name((UInt32)JobParam["FeatureID"]);
                    }

                    String presenter = "";
                    if (JobParam.ContainsKey("NextName"))
                    {
                        presenter = (String)JobParam["NextName"];
                    }

                    string cmdName = "UpdateAdmUIStop";
                    Dictionary<string, Object> InData = new Dictionary<string, Object>();
                    InData["Presenter"] = presenter;
                    InData["FeatureName"] = featureName;
                    SendCMD2Admin(cmdName, InData);
                }
                PMSystem.OutputDebugMessage("Transfer failed! error:{0}", Result);
            }
        }

        /// <summary>
        /// On success in on-demand mode, the admin is notified unless the job's "Requester" equals
        /// m_AdminName. A missing Requester reads as "". A failed stop is only logged.
        /// </summary>
        private void OnStopJobFinish(NSSOfferJob Job, int Result, Dictionary<String, Object> ResultDic)
        {
            if (Result == (int)NSS_ERROR_CODE.NO_ERR)
            {
                Dictionary<String, Object> JobParam = Job.GetJobParameters();
                String requester = "";
                if (JobParam.ContainsKey("Requester"))
                {
                    requester = (String)JobParam["Requester"];
                }

                if (m_ConferenceControlMode == (int)NSS_CONF_CONTROL_MODE.ONDEMAND_MOD && requester != m_AdminName)
                {
                    String featureName = "";
                    if (JobParam.ContainsKey("FeatureID"))
                    {
                        // Convert.ToUInt32 accepts any boxed numeric type here, unlike the direct
                        // unboxing in OnTransferJobFinish.
                        featureName = FeatureID2Name(Convert.ToUInt32(JobParam["FeatureID"]));
                    }

                    String presenter = "";
                    if (JobParam.ContainsKey("NextName"))
                    {
                        presenter = (String)JobParam["NextName"];
                    }

                    string cmdName = "UpdateAdmUIStop";
                    Dictionary<string, Object> InData = new Dictionary<string, Object>();
                    InData["Presenter"] = presenter;
                    InData["FeatureName"] = featureName;
                    SendCMD2Admin(cmdName, InData);
                }
            }
            else
            {
                PMSystem.OutputDebugMessage("Stop failed! error:{0}", Result);
            }
        }


        private void OnGetResolution(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
        }

        private void OnSetResolution(Dictionary<String, Object> InData, Dictionary<String, Object> OutData)
        {
        }
    }
}
