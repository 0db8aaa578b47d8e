/*
 * Runs screen-share feature commands for a conference and sets up the media player runtime they
 * depend on. NSSOfferJob takes a job's parameter dictionary and always does its work on the GUI
 * thread. For a transfer it may first reserve a display view on the wall, then sends start, stop,
 * suspend or resume commands to the default conference host. The host's replies come back through
 * callbacks that are queued onto the dispatcher, raise an EventDone event on the job and report
 * the final code to the service through OnJobFinish. PMSystem creates and logs in the player,
 * turns domain and scan notifications into observer calls, and runs posted operations on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using NSSModel;
using NSSUtils;
using PeerMedia;
using PMSystemDefines = PeerMedia.PMSystemDefines;
namespace NSSModel
{   
    /// <summary>
    /// The service must call Init before DoJob, because DoJob reads m_Service to check the thread.
    /// Results come back asynchronously: early failures report straight to OnJobFinish, and command
    /// outcomes arrive later through the On…Return callbacks.
    /// </summary>
    public class NSSOfferJob : IPMJobImpl, IDisposable 
    {
        /// <summary>
        /// This field is static, so every NSSOfferJob instance shares one dictionary, and each
        /// execDoJob clears it and refills it with its own parameters.
        /// </summary>
        static Dictionary<string, object> m_JobParameters = new Dictionary<string, object>();
        /// <summary>
        /// Only the transfer path sets this, just before the start command is issued.
        /// </summary>
        public      int         m_DisplayMode;
        /// <summary>
        /// Stays at -1 until a transfer has chosen a display ID.
        /// </summary>
        public      int         m_DisplayID = -1;
        private     PMJobManaged   m_Job; 
        private     NSSService  m_Service;
        private     string      m_JobName;
        /// <summary>
        /// Blocks execDoJob or the start callback until OnSetWallLayoutReturn calls Set; being
        /// auto-reset, each Set releases only one Wait.
        /// </summary>
        private     AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set to true once a transfer has changed the wall layout, so that any later failure calls
        /// SetWallLayout(-1) and clears the flag again.
        /// </summary>
        private     bool        m_bNeedToRestoreWallLayout;
        /// <summary>
        /// Set to -1 before each SetWallLayout call so that the value read after the wait is the
        /// callback's ErrorCode, or still -1 if no callback ran.
        /// </summary>
        private     int         m_WorkingCallError;
        public NSSOfferJob()  
        {
        }
        /// <summary>
        /// The finalizer passes false, so only m_Job is disposed; m_Service and m_JobName are left
        /// as they are.
        /// </summary>
        ~NSSOfferJob()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only stores the three references, and always returns true.
        /// </summary>
        public bool  Init(string JobName, PMJobManaged Job, NSSService Service)
        {
            m_Job   = Job;
            m_Service = Service;
            m_JobName = JobName;    
            return true;
        }       
        /// <summary>
        /// With disposing true the service and name references are dropped too; m_Job is disposed
        /// and nulled on both paths, and later callbacks check it for null.
        /// </summary>
        protected virtual void Dispose (bool disposing) 
        {
            if ( disposing ) 
            {
                m_Service = null;
                m_JobName = null;
            }
            if (m_Job != null)
            {
                m_Job.Dispose();
                m_Job = null;           
            }           
        }

        /// <summary>
        /// Suppressing finalization keeps the finalizer from disposing m_Job a second time.
        /// </summary>
        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Returns the shared static dictionary, so it holds the parameters of whichever job ran
        /// execDoJob last.
        /// </summary>
        public Dictionary<string, object> GetJobParameters()
        {
            return m_JobParameters;
        }
        /// <summary>
        /// On the GUI thread the job runs synchronously; from any other thread BeginInvoke queues
        /// it, so this call returns before the work starts.
        /// </summary>
        public void DoJob(Dictionary<string, object> JobParameters)
        {
            if (Thread.CurrentThread == m_Service.m_GuiThread)
            {
                execDoJob(JobParameters);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke (new DoJobInGUIThread(execDoJob), new object[] {JobParameters});
            }
        }
        /// <summary>
        /// Explicit IPMJobImpl implementation with the same body as the public DoJob; calls made
        /// through the interface land here.
        /// </summary>
        void IPMJobImpl.DoJob(Dictionary<string, object> JobParameters) 
        {
            if (Thread.CurrentThread == m_Service.m_GuiThread)
            {
                execDoJob(JobParameters);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke (new DoJobInGUIThread(execDoJob), new object[] {JobParameters});
            }
        }
        void IPMJobImpl.OnControl(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
        }

        /// <summary>
        /// On timeout the job is reported finished with code 1, queued onto the dispatcher because
        /// OnJobFinish is always called from the GUI thread here.
        /// </summary>
        void IPMJobImpl.OnTimeOut(uint cms)  {
            Application.Current.Dispatcher.BeginInvoke (new Action(() => {
                        m_Service.OnJobFinish(this, 1, null, m_JobName);}));
        }



        /// <summary>
        /// Matches execDoJob's signature so that BeginInvoke can marshal it with its argument
        /// array.
        /// </summary>
        private delegate void DoJobInGUIThread(Dictionary<string, object> JobParameters);

        /// <summary>
        /// The command comes from the "JobName" parameter if present, otherwise from the name given
        /// to Init; a name matching none of the four branches does nothing and reports nothing.
        /// </summary>
        private void execDoJob(Dictionary<string, object> JobParameters)
        {
            string sCMDName = m_JobName;
            if (JobParameters.ContainsKey("JobName") == true)
            {
                sCMDName = (string)JobParameters["JobName"];
            }
            PMSystem.OutputDebugMessage("NSSOfferJob::execDoJob --{0}", sCMDName);
            // Copies the caller's parameters into the shared dictionary that GetJobParameters
            // returns.
            m_JobParameters.Clear();
            if(JobParameters != null)
            {
                foreach (KeyValuePair<string, object> kvp in JobParameters)
                {
                    m_JobParameters.Add(kvp.Key, kvp.Value);
                }
            }
            // Transfer: checks the target joiner, picks a feature, optionally reserves a wall
            // view, then sends PM_PBC_CMD_StartFeature.
            if (sCMDName == "NS_CMD_Transfer")
            {
                string sNextName = "";
                if (JobParameters.ContainsKey("NextName") == true)
                {
                    sNextName = (string)JobParameters["NextName"];
                }
                PMSystem.OutputDebugMessage("Transfer - to transfer to {0}", sNextName);
                // An unknown joiner ends the job at once with code -3, before any wall layout is
                // touched.
                if (m_Service.isJoinerExist(sNextName) == false)
                {
                    // no joiner exist
                    m_Service.OnJobFinish(this, -3, null, m_JobName);
                    return;
                }
                // FeatureID goes through Convert, so any boxed numeric type is accepted; without
                // it, the joiner's default feature is used.
                uint nFeatureID = 0;
                if (JobParameters.ContainsKey("FeatureID") == true)
                {
                    nFeatureID = Convert.ToUInt32(JobParameters["FeatureID"]);
                } else {
                    nFeatureID = m_Service.GetJoinerDefaultFeature(sNextName);
                }
                int nDispMode = 0;
                uint nDispalyID = 0, nWidth = 0, nHeight = 0;
                int nFormat = 0;
                // DisplayMode must be a boxed int and DisplayID a boxed uint, because these are
                // direct unboxing casts that throw InvalidCastException for other types.
                if (JobParameters.ContainsKey("DisplayMode") == true)
                {
                    nDispMode = (int)JobParameters["DisplayMode"];
                }
                if (JobParameters.ContainsKey("DisplayID") == true)
                {
                    nDispalyID = (uint)JobParameters["DisplayID"];
                }
                PMSystem.OutputDebugMessage("Feature to start, feature id:{0}", nFeatureID);
                bool blret = true;
                NSInformWallManagerManaged m_InformWallManager = m_Service.m_InformWallManager;
                // Mode 0 turns automatic layout change on and any other mode turns it off; if the
                // wall manager rejects either call, the job finishes with -12.
                if (nDispMode == 0 && m_InformWallManager.EnableAutoChangeLayout(true) == false)
                {
                    PMSystem.OutputDebugMessage("Enable auto layout failed!!!");
                    m_Service.OnJobFinish(this, -12, null, m_JobName);
                    return;
                }
                if (nDispMode != 0 && m_InformWallManager.EnableAutoChangeLayout(false) == false)
                {
                    PMSystem.OutputDebugMessage("Disable auto layout failed!!!");
                    m_Service.OnJobFinish(this, -12, null, m_JobName);
                    return;
                }
                
                // Mode 0 asks the wall for a free view; if there is none, it switches the layout
                // with -2, waits for the callback and asks again.
                if (nDispMode == 0)
                {
                    NSInformViewManaged availabeview = null;
                    blret = m_InformWallManager.GetAvailableView(ref availabeview);
                    if (blret == false)
                    {
                        int iRet;
                        m_WorkingCallError = -1;
                        iRet = m_InformWallManager.SetWallLayout(-2, OnSetWallLayoutReturn);
                        // The wait happens only if SetWallLayout accepted the call (iRet >= 0); a
                        // negative iRet skips the wait and fails with -11 below.
                        if (iRet >= 0)
                            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                        if (iRet < 0 || m_WorkingCallError < 0)
                        {
                            PMSystem.OutputDebugMessage("Change wall layout failed!!!");
                            m_Service.OnJobFinish(this, -11, null, m_JobName);
                            return;
                        }
                        // From this point the layout has been changed, so later failures must put
                        // it back.
                        m_bNeedToRestoreWallLayout = true;
                        blret = m_InformWallManager.GetAvailableView(ref availabeview);
                        // If the second lookup also fails, the layout is set with -1 before
                        // reporting -11, and the restore flag is cleared so it is not applied
                        // twice.
                        if (blret == false || availabeview == null)
                        {
                            PMSystem.OutputDebugMessage("Get available view failed!!!");
                            m_WorkingCallError = -1;
                            iRet = m_InformWallManager.SetWallLayout(-1, OnSetWallLayoutReturn);
                            if (iRet >= 0)
                                NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                            m_bNeedToRestoreWallLayout = false;
                            m_Service.OnJobFinish(this, -11, null, m_JobName);
                            return;
                        }
                    }
                    // nDispMode is replaced by the wall's current layout, so the request carries
                    // that value rather than the 0 passed in.
                    nDispMode = m_InformWallManager.GetCurrentLayout();
                    nDispalyID = availabeview.ID;
                    // Width and height are truncated from the view rectangle to uint.
                    nWidth = (uint)availabeview.Rect.width;
                    nHeight = (uint)availabeview.Rect.height;
                    nFormat = availabeview.Format;
                    PMSystem.OutputDebugMessage("Get available inform view, viewID:{0}, width:{1}, height:{2}, format:{3}", 
                                            nDispalyID, nWidth, nHeight, nFormat);
                    // The view is disposed once its ID, size and format have been copied out.
                    if (availabeview != null)
                    {
                        availabeview.Dispose();
                        availabeview = null;
                    }
                }
                // Keys sent to the conference host; UseHostResolution is always true.
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["FeatureID"] = nFeatureID;
                data["UseHostResolution"] = true;
                data["DisplayMode"] = nDispMode;
                data["DisplayID"] = nDispalyID;
                // Remembered on the job so callers can see which display the transfer used.
                m_DisplayMode = nDispMode;
                m_DisplayID = (int)nDispalyID;
                // Width and Height are only added when nonzero; a nonzero DisplayMode leaves both
                // at 0, so they are left out.
                if (nWidth != 0)
                {
                    data["Width"]  = nWidth;
                }
                if (nHeight != 0)
                {
                    data["Height"] = nHeight;
                }
                // Trace: a view with Format 2 sends Requirement 8196; any other format, or any
                // nonzero display mode, sends 8192.
                uint nRequirement = 8192;
                if (nFormat == 2)
                {
                    nRequirement = 8196;
                }
                data["Requirement"] = nRequirement;
                data["JoinerID"] = sNextName;
                // A true result only means the command was accepted; the outcome arrives later in
                // OnStartFeatureReturn.
                blret = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_StartFeature", data, OnStartFeatureReturn);
                // On synchronous rejection, -1 is reported first and then any layout change is
                // undone with SetWallLayout(-1).
                if (blret == false)
                {
                    PMSystem.OutputDebugMessage("Start Feature commnad failed!!! Set wall layout as previous one");
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    if (m_bNeedToRestoreWallLayout)
                    {
                        int iRet;
                        m_WorkingCallError = -1;
                        iRet = m_InformWallManager.SetWallLayout(-1, OnSetWallLayoutReturn);
                        NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                        if (iRet < 0 || m_WorkingCallError < 0)
                        {
                            PMSystem.OutputDebugMessage("Restore layout failed!!!");
                        }
                        m_bNeedToRestoreWallLayout = false;
                    }
                    return;
                }
            }
            else if(sCMDName == "NSS_CMD_StopFeature")
            {
                // JoinerID is required here: the indexer throws KeyNotFoundException when it is
                // missing. A missing FeatureID is sent as 0.
                string sJoinerID = (string)JobParameters["JoinerID"];
                PMSystem.OutputDebugMessage("StopFeature - to stop {0}", sJoinerID);
                string sRequester = "";
                if (JobParameters.ContainsKey("Requester") == true)
                {
                    sRequester = (string)JobParameters["Requester"];
                }
                uint nFeatureID = 0;
                if (JobParameters.ContainsKey("FeatureID") == true)
                {
                    nFeatureID = Convert.ToUInt32(JobParameters["FeatureID"]);
                }
                PMSystem.OutputDebugMessage("Feature to stop, feature id:{0}", nFeatureID);
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["FeatureID"] = nFeatureID;
                data["JoinerID"] = sJoinerID;
                // The outcome arrives in OnStopFeatureReturn; only a synchronous rejection is
                // reported here, as -1.
                bool blret = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_StopFeature", data, OnStopFeatureReturn);
                PMSystem.OutputDebugMessage("Issue stop feature command to conf host");
                if (blret == false)
                {
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    return;
                }

            }
            else if(sCMDName == "NSS_CMD_SuspendFeature")
            {
                // Unlike stop, FeatureID is unboxed straight to uint here, so it must be stored as
                // a boxed uint; a boxed int would throw InvalidCastException.
                string sJoinerID = (string)JobParameters["JoinerID"];
                PMSystem.OutputDebugMessage("SuspendFeature - to suspend {0}", sJoinerID);
                string sRequester = "";
                if (JobParameters.ContainsKey("Requester") == true)
                {
                    sRequester = (string)JobParameters["Requester"];
                }
                uint nFeatureID = 0;
                if (JobParameters.ContainsKey("FeatureID") == true)
                {
                    nFeatureID = (uint)JobParameters["FeatureID"];
                }
                PMSystem.OutputDebugMessage("Feature to suspend, feature id:{0}", nFeatureID);
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["FeatureID"] = nFeatureID;
                data["JoinerID"] = sJoinerID;
                // The reply is handled in OnSuspendFeatureReturn; a false return is reported at
                // once as -1.
                bool blret = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_SuspendFeature", data, OnSuspendFeatureReturn);
                PMSystem.OutputDebugMessage("Issue suspend feature command to conf host");
                if (blret == false)
                {
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    return;
                }

            }
            else if(sCMDName == "NSS_CMD_ResumeFeature")
            {
                // Resume follows the suspend path: JoinerID is required, FeatureID must be a boxed
                // uint and defaults to 0.
                string sJoinerID = (string)JobParameters["JoinerID"];
                PMSystem.OutputDebugMessage("ResumeFeature - to resume {0}", sJoinerID);
                string sRequester = "";
                if (JobParameters.ContainsKey("Requester") == true)
                {
                    sRequester = (string)JobParameters["Requester"];
                }
                uint nFeatureID = 0;
                if (JobParameters.ContainsKey("FeatureID") == true)
                {
                    nFeatureID = (uint)JobParameters["FeatureID"];
                }
                PMSystem.OutputDebugMessage("Feature to resume, feature id:{0}", nFeatureID);
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["FeatureID"] = nFeatureID;
                data["JoinerID"] = sJoinerID;
                // The reply is handled in OnResumeFeatureReturn; a false return is reported at
                // once as -1.
                bool blret = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_ResumeFeature", data, OnResumeFeatureReturn);
                PMSystem.OutputDebugMessage("Issue suspend feature command to conf host");
                if (blret == false)
                {
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the wall manager's ErrorCode before signalling, so the waiting code reads the new
        /// value once Wait returns.
        /// </summary>
        private void OnSetWallLayoutReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            PMSystem.OutputDebugMessage("OnSetWallLayoutReturn");
            m_WorkingCallError = (int)InData["ErrorCode"];
            m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Trace: a host code of -3 becomes -5 and -4 becomes -6; 0, other negatives and positives
        /// pass through unchanged.
        /// </summary>
        int TranslateErrorCode(int errorCode)
        {
            switch(errorCode)
            {
            case -3:
                return -5;
            case -4:
                return -6;
            default:
                return errorCode;
            }
        }

        /// <summary>
        /// The host reply is queued onto the dispatcher. The job's timeout is cleared with
        /// SetTimeOut(0), so OnTimeOut should not also report.
        /// </summary>
        private void OnStartFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(()=> {
                if (m_Job != null)
                    m_Job.SetTimeOut(0);
                int ErrorCode = (int) InData["ErrorCode"];
                ErrorCode = TranslateErrorCode(ErrorCode);
                PMSystem.OutputDebugMessage("Get return from StartFeature!!!,error code:{0}", ErrorCode);

                // Any negative translated code undoes a layout change this job made; for example,
                // a host code of -3 becomes -5 and triggers the restore.
                if (ErrorCode != 0 && ErrorCode < 0 && m_bNeedToRestoreWallLayout)
                {
                    NSInformWallManagerManaged m_InformWallManager = m_Service.m_InformWallManager;
                    int iRet;
                    m_WorkingCallError = -1;
                    iRet = m_InformWallManager.SetWallLayout(-1, OnSetWallLayoutReturn);
                    // This wait blocks the dispatcher thread until OnSetWallLayoutReturn signals
                    // the event.
                    NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                    if (iRet < 0 || m_WorkingCallError < 0)
                    {
                        PMSystem.OutputDebugMessage("Change wall layout failed!!!");
                    }
                    m_bNeedToRestoreWallLayout = false;
                }

                // The same ErrorCode goes both to the job's EventDone event and to OnJobFinish,
                // together with the host's own InData.
                Dictionary<string, object> data = new Dictionary<string, object>();
                        data["ErrorCode"] = ErrorCode;
                data["EventName"] = "EventDone";
                if(null != m_Job)
                {
                    m_Job.RaiseEvent(data);
                }
                m_Service.OnJobFinish(this, ErrorCode, (Dictionary<string, object>)InData, m_JobName);
            }));
        }

        /// <summary>
        /// Same reply handling as start, but with no wall layout to restore.
        /// </summary>
        private void OnStopFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(()=> {
                if (m_Job != null)
                    m_Job.SetTimeOut(0);
                int ErrorCode = (int) InData["ErrorCode"];
                ErrorCode = TranslateErrorCode(ErrorCode);
                PMSystem.OutputDebugMessage("Get return from StopFeature!!!,error code:{0}", ErrorCode);

                Dictionary<string, object> data = new Dictionary<string, object>();
                        data["ErrorCode"] = ErrorCode;
                data["EventName"] = "EventDone";
                if(null != m_Job)
                {
                    m_Job.RaiseEvent(data);
                }
                m_Service.OnJobFinish(this, ErrorCode, (Dictionary<string, object>)InData, m_JobName);
            }));
        }
        /// <summary>
        /// Same reply handling as stop, logged as a suspend result.
        /// </summary>
        private void OnSuspendFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(()=> {
                if (m_Job != null)
                    m_Job.SetTimeOut(0);
                int ErrorCode = (int) InData["ErrorCode"];
                ErrorCode = TranslateErrorCode(ErrorCode);
                PMSystem.OutputDebugMessage("Get return from SuspendFeature!!!,error code:{0}", ErrorCode);

                Dictionary<string, object> data = new Dictionary<string, object>();
                        data["ErrorCode"] = ErrorCode;
                data["EventName"] = "EventDone";
                if(null != m_Job)
                {
                    m_Job.RaiseEvent(data);
                }
                m_Service.OnJobFinish(this, ErrorCode, (Dictionary<string, object>)InData, m_JobName);
            }));
        }

        /// <summary>
        /// Same reply handling as stop, logged as a resume result.
        /// </summary>
        private void OnResumeFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(()=> {
                if (m_Job != null)
                    m_Job.SetTimeOut(0);
                int ErrorCode = (int) InData["ErrorCode"];
                ErrorCode = TranslateErrorCode(ErrorCode);
                PMSystem.OutputDebugMessage("Get return from ResumeFeature!!!,error code:{0}", ErrorCode);

                Dictionary<string, object> data = new Dictionary<string, object>();
                        data["ErrorCode"] = ErrorCode;
                data["EventName"] = "EventDone";
                if(null != m_Job)
                {
                    m_Job.RaiseEvent(data);
                }
                m_Service.OnJobFinish(this, ErrorCode, (Dictionary<string, object>)InData, m_JobName);
            }));
        }
    };

    /// <summary>
    /// The constructor stores the instance in g_PMSystem, so GetDefaultPMSystem returns null before
    /// the first construction and after ReleaseDefaultPMSystem.
    /// </summary>
    public class PMSystem
    {
        public  PMPlayerManaged   m_PMPlayer;
        public  BelongingsScanObserver m_BelongingsScanObserver;
        public  BelongingsManagerManaged m_BelongingsManager;
        public  CommandManagerManaged m_CommandManager;
        /// <summary>
        /// Stays IntPtr.Zero until a PM_DOMAIN_LOGIN notification supplies a handle.
        /// </summary>
        public    IntPtr  m_DomainHandle = IntPtr.Zero;
        /// <summary>
        /// The operation name that OnExecOperation looks for when an operation has its executor
        /// defined.
        /// </summary>
        private         string  PM_EXECUTOR_GUITHREAD_OP_PROCESSHIDEVENT = "ProcessHIDEvent";
        static private  PMSystem       g_PMSystem;
        static public PMSystem GetDefaultPMSystem()
        {
            return g_PMSystem;
        }
        static public void ReleaseDefaultPMSystem()
        {
            g_PMSystem = null;
        }
        /// <summary>
        /// A non-null log path is posted as a logfile setting before the player is created and
        /// initialized; a null path skips that step.
        /// </summary>
        public PMSystem(string LogPath)
        {
            NotificationManagerManaged nM = NotificationManagerManaged.defaultNotificationManager();
            if (LogPath != null)
            {               
                Dictionary<string, object> cfg = new Dictionary<string, object>();
                cfg.Add("VALUE", LogPath); 
                nM.PostNotification(PMSystemDefines.PM_PLAYER_CONFIG_LOGFILE, cfg);
            }

            m_PMPlayer = new PMPlayerManaged();
            m_PMPlayer.Init();
            m_PMPlayer.SetHostName(DraveRia.InitWindow.HostName);
            m_BelongingsManager = m_PMPlayer.GetBelongingsManager();
            m_CommandManager = m_PMPlayer.GetCommandManager();

            // The status handler is registered before LoginDomain, which is given the same
            // notification name.
            nM.AddNotification(PMSystemDefines.PM_NOTIFICATION_DOMAIN_STATUS_CHANGE, OnLanDomainStatusChange);
        
            // The LAN domain credentials are read from the default settings and passed to
            // LoginDomain.
            string szUserName = NSSUtils.NSSDefaultSetting.LanDomainUserName;
            string szPassword = NSSUtils.NSSDefaultSetting.LanDomainUserPassword;
            m_PMPlayer.LoginDomain(PMSystemDefines.PM_LIVEDOMAIN_LAN, szUserName, szPassword, PMSystemDefines.PM_NOTIFICATION_DOMAIN_STATUS_CHANGE);


            nM.AddNotification(PMSystemDefines.PM_NOTIFICATION_BELONGINGS_SCAN_STATUS, OnBelongingsScanReport);

            string sExecutorName = "GUIThreadExecutor";
            OperationManagerManaged igor = OperationManagerManaged.defaultOperationManager();
            // Registers OnExecOperation as the handler for operations sent to the executor named
            // "GUIThreadExecutor".
            igor.RegisterExecutor( sExecutorName, OnExecOperation);
            
            g_PMSystem = this;
        }

        /// <summary>
        /// Only a login stores the domain handle; logout, failure and NA leave the previous handle
        /// in place.
        /// </summary>
        private void  OnLanDomainStatusChange(Dictionary<string, object> theData)
        {
            PMDomainStatus nStatus = (PMDomainStatus)theData["STATE"];
            switch (nStatus)
            {
            case PMDomainStatus.PM_DOMAIN_LOGIN:  
                {
                    m_DomainHandle = (IntPtr)theData["DOMAINHANDLE"];
                }
                break;
            case PMDomainStatus.PM_DOMAIN_NA:  
            case PMDomainStatus.PM_DOMAIN_LOGOUT:  
            case PMDomainStatus.PM_DOMAIN_LOGIN_FAILED:  
                break;
            }
        }

        /// <summary>
        /// Always returns true; any failure inside the belongings manager is not reflected here.
        /// </summary>
        public bool   StartScanBelongings()
        {
            m_BelongingsManager.StartScanBelongings();
            return true;
        }
        public void   StopScanBelongings()
        {
            m_BelongingsManager.StopScanBelongings();
        }

        /// <summary>
        /// Uses the handle from the last login, which is IntPtr.Zero if no login notification has
        /// arrived yet.
        /// </summary>
        public bool   StartProbeLanDomain()
        {
            m_BelongingsManager.StartProbeDomain(m_DomainHandle);
            return true;
        }
        public void   StopProbeLanDomain()
        {
            m_BelongingsManager.StopProbeDomain(m_DomainHandle);
        }
        /// <summary>
        /// Unknown statuses return at once. Every known status is passed to the observer, if one is
        /// set.
        /// </summary>
        private void OnBelongingsScanReport(Dictionary<string, object> theData)
        {
            int nStatus = (int)theData["Status"];
            bool bAddToArray = true;
            switch (nStatus)
            {
            case (int)PMBelongingsScanStatus.BELONGINGS_SCAN_START:
                Console.WriteLine("Domain Scan Start");
                break;
            case (int)PMBelongingsScanStatus.BELONGINGS_SCAN:
                bAddToArray = false;
                break;
            case (int)PMBelongingsScanStatus.BELONGINGS_SCAN_STOP:
                Console.WriteLine("Domain Scan stopped");
                break;
            case (int)PMBelongingsScanStatus.BELONGINGS_SCAN_PROBE_START:
                Console.WriteLine("Domain probing Start, change UI");
                break;
            case (int)PMBelongingsScanStatus.BELONGINGS_SCAN_PROBE_INPROGRESS:
                Console.WriteLine("Domain probing Inprogress");
                bAddToArray = false;
                break;
            case (int)PMBelongingsScanStatus.BELONGINGS_SCAN_PROBE_STOP:
                Console.WriteLine("Domain probing Stopped, change UI");
                break;
            default:
                return;
            }
            if(null != m_BelongingsScanObserver)
            {                   
                m_BelongingsScanObserver.OnScanEvent(nStatus);
            }
            // Despite its name, bAddToArray true means stop here: the start and stop statuses
            // return, and only BELONGINGS_SCAN and PROBE_INPROGRESS go on to build a record.
            if (bAddToArray)
            {
                return;
            }

            //我们要把一个字典结构的数据，也就是theData转换成BelongingsRecordManaged的数据       
            BelongingsRecordManaged r = new BelongingsRecordManaged();
            // Each key must be present with the exact boxed type cast to; only the three ports go
            // through Convert, so any numeric type works for them.
            r.m_bValid = true;
            r.m_SupportedFeatures = (uint)theData["m_SupportedFeatures"];
            r.m_WantedFeature = (uint)theData["m_WantedFeature"];
            r.m_Name = (string)theData["m_Name"];
            r.m_Password = (string)theData["m_Password"];
            r.m_Address = (string)theData["m_Address"];
            r.m_Options = (string)theData["m_Options"];
            r.m_Port = (int)theData["m_Port"];
            r.m_DeviceType = (int)theData["m_DeviceType"];
            r.m_DiscoveringState = (BelongingsState)theData["m_DiscoveringState"];
            r.m_CommWay = (DiscoveryWay)theData["m_CommWay"];
            r.m_Attr = (int)theData["m_Attr"];
            r.m_UIDLength = (int)theData["m_UIDLength"];
            r.m_UID = (IntPtr)theData["m_UID"];
            r.m_MACLength = (int)theData["m_MACLength"];
            r.m_MAC = (IntPtr)theData["m_MAC"];
            r.jid = (string)theData["jid"];
            r.serverType = (string)theData["serverType"];
            r.xmppSupport = (bool)theData["xmppSupport"];
            r.xfOptions = (int)theData["xfOptions"];
            r.wanIP = (uint)theData["wanIP"];
            r.wanAuthPort = Convert.ToUInt16(theData["wanAuthPort"]);
            r.wanAudioPort = Convert.ToUInt16(theData["wanAudioPort"]);
            r.wanVideoPort = Convert.ToUInt16(theData["wanVideoPort"]);
            r.DomainHandle = (IntPtr)theData["DomainHandle"];
            r.m_Version = (uint)theData["m_Version"];
                                    
            // A responded device is added to the observer and an offline one removed; any other
            // discovering state builds the record but does nothing with it.
            if(r.m_DiscoveringState == BelongingsState.BELONGINGS_STATE_RESPONSED)
            {               
                if( null != m_BelongingsScanObserver)
                {                   
                    m_BelongingsScanObserver.addDiscoverBelongingRecord(r);
                }
            }
            else if(r.m_DiscoveringState == BelongingsState.BELONGINGS_STATE_OFFLINE)
            {
                if( null != m_BelongingsScanObserver)

                {
                    m_BelongingsScanObserver.delDiscoverBelongingRecord(r);
                }
            }
        }
        
        /// <summary>
        /// Formats with string.Format and logs at level 2, so a placeholder without a matching
        /// argument throws FormatException.
        /// </summary>
        public static void OutputDebugMessage(string sFotmat, params object[] objects)
        {
            string message = string.Format(sFotmat, objects);
            WrapperUtil.OutputLog(2, message);
        }

        /// <summary>
        /// With an executor defined, the operation is not run here: ProcessHIDEvent returns early
        /// and other names fall through to the end. Otherwise it runs on the dispatcher,
        /// synchronously when bWait is true and queued when false, and is skipped when no
        /// Application exists.
        /// </summary>
        void OnExecOperation(OperationManaged Operation, bool bWait)
        {
            if (Operation.DoesExecutorDef())
            {
                if(Operation.GetOperationName() == PM_EXECUTOR_GUITHREAD_OP_PROCESSHIDEVENT)
                {
                    return;
                }
            }
            else
            {
                if (Application.Current == null)
                    return;
                if (bWait)
                {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Operation.ExecOperation();
                        }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Operation.ExecOperation();
                    }));
                }
            }
        }
    }
}
