/*
 * Runs conference-host feature commands for a joiner on behalf of a job passed in through Init,
 * and reports each outcome to the owning NSSService. The commands are transfer/start, stop,
 * suspend and resume. DoJob moves work onto the WPF dispatcher unless it is already on the
 * service's GUI thread; execDoJob then picks a branch by job name, builds a parameter dictionary
 * and issues an asynchronous Command. Each command callback goes back to the dispatcher,
 * translates the error code, raises EventDone on the job and calls OnJobFinish; a timeout finishes
 * through OnJobFinish with PM_TIMEOUT. Init must run before any of this, since every path
 * dereferences m_Service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using Validator;
using System.Windows.Threading;
using PeerMedia;

namespace NSSModel
{
    /// <summary>
    /// Holds one job's identity and service link, but the copied parameters live in a static
    /// dictionary that every instance shares.
    /// </summary>
    public class NSSOfferJob : IPMJobImpl, IDisposable
    {
        public NSSOfferJob()
        {
        }
        /// <summary>
        /// Runs only if Dispose was never called; it passes false, so the service and name
        /// references are left alone while the job is still disposed.
        /// </summary>
        ~NSSOfferJob()
        {
            Dispose(false);
        }
        /// <summary>
        /// Must be called before DoJob, OnTimeOut or any command callback, because they all read
        /// m_Service; it always returns true.
        /// </summary>
        public bool Init(string JobName, PMJobManaged Job, NSSService Service)
        {
            m_Job = Job;
            m_Service = Service;
            m_JobName = JobName;
            return true;
        }
        /// <summary>
        /// disposing is true from Dispose and false from the finalizer. The managed references are
        /// cleared only when it is true, but m_Job is disposed and nulled in both cases. Nulling it
        /// makes a second call skip it, and the callbacks test it for null before use.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Service = null;
                m_JobName = null;
            }
            if (null != m_Job)
            {
                m_Job.Dispose();
                m_Job = null;
            }
        }

        /// <summary>
        /// Suppressing finalization after the explicit cleanup stops the finalizer from running
        /// Dispose(false) again later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Returns the static dictionary, so it holds the parameters copied by the most recent
        /// execDoJob of any NSSOfferJob, not necessarily this instance's.
        /// </summary>
        public Dictionary<string, object> GetJobParameters()
        {
            return m_JobParameters;
        }

        /// <summary>
        /// Delegate type used to queue execDoJob on the dispatcher together with its argument.
        /// </summary>
        private delegate void DoJobInGUIThread(Dictionary<string, object> JobParameters);
        /// <summary>
        /// Runs the job inline when called on the service's GUI thread. Otherwise it queues the job
        /// with BeginInvoke and returns at once, so the work and any OnJobFinish happen later on
        /// the dispatcher thread.
        /// </summary>
        public void DoJob(Dictionary<string, object> JobParameters)
        {
            Thread current = Thread.CurrentThread;

            if (current == m_Service.m_GuiThread)
            {
                // 在main UI thread上
                execDoJob(JobParameters);
            }
            else
            {
                // 必须切换到GUI thread环境
                Application.Current.Dispatcher.BeginInvoke(new DoJobInGUIThread(execDoJob), JobParameters);
            }
        }
        /// <summary>
        /// Callers going through IPMJobImpl reach this explicit implementation instead of the
        /// public DoJob; the thread check and the dispatch are the same.
        /// </summary>
        void IPMJobImpl.DoJob(Dictionary<string, object> JobParameters)
        {
            var current = Thread.CurrentThread;
            if (current == m_Service.m_GuiThread)
            {
                // 在main UI thread上
                execDoJob(JobParameters);
            }
            else
            {
                // 必须切换到GUI thread环境
                Application.Current.Dispatcher.BeginInvoke(new DoJobInGUIThread(execDoJob), JobParameters);
            }
        }
        /// <summary>
        /// Control requests are accepted and ignored, and OutData is left unchanged.
        /// </summary>
        void IPMJobImpl.OnControl(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
        }

        /// <summary>
        /// The timeout is queued to the dispatcher, the same thread the command callbacks finish
        /// on, so a timeout report and a command result never run concurrently.
        /// </summary>
        void IPMJobImpl.OnTimeOut(uint cms)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                m_Service.OnJobFinish(this, (int)INDICATOR.PM_TIMEOUT, null, m_JobName);
            }));
        }

        /// <summary>
        /// Always returns the 1080p resolution index; nothing is measured or compared.
        /// </summary>
        private int GetNearestVideoResolution()
        {
            return (int)INDICATOR.VCSEL_VIDEO_1080P_INDEX;  // HD1080p
        }

        /// <summary>
        /// Runs on the GUI thread. A "JobName" entry in the parameters overrides the name from Init
        /// and alone selects the branch. An unknown name copies the parameters and does nothing
        /// else, without calling OnJobFinish.
        /// </summary>
        private void execDoJob(Dictionary<string, object> JobParameters)
        {

            string JobName = m_JobName;
            if (JobParameters.ContainsKey("JobName"))
            {
                JobName = (string)JobParameters["JobName"];
            }
            PMSystem.OutputDebugMessage("NSSOfferJob::execDoJob --{0}", JobName);
            // The shared copy is cleared and refilled before branching. Add cannot meet a
            // duplicate key, because the source is itself a dictionary and the copy was just
            // cleared.
            m_JobParameters.Clear();
            if (null != JobParameters)
            {
                foreach (KeyValuePair<string, object> kv in JobParameters)
                {
                    m_JobParameters.Add(kv.Key, kv.Value);
                }
            }

            #region PBC CMD
            // Transfer checks the joiner, reserves a display view and then issues StartFeature;
            // the result arrives later in OnStartFeatureReturn. A missing NextName leaves JoinerID
            // empty, and isJoinerExist checks it like any other id.
            if (JobName == "NS_CMD_Transfer")
            {
                string JoinerID = "";
                if (JobParameters.ContainsKey("NextName"))
                    JoinerID = (string)JobParameters["NextName"];
                PMSystem.OutputDebugMessage("Transfer - to transfer to {0}", JoinerID);
                // An unknown joiner ends the job at once with -3, before any display view is
                // acquired, so nothing needs releasing.
                if (!m_Service.isJoinerExist(JoinerID))
                {
                    m_Service.OnJobFinish(this, -3, null, m_JobName);
                    return;
                }
                uint FeatureId = 0;
                // An explicit FeatureID wins; otherwise the joiner's default feature is used.
                // Convert.ToUInt32 throws on negative or out-of-range values.
                if (JobParameters.ContainsKey("FeatureID"))
                { FeatureId = Convert.ToUInt32(JobParameters["FeatureID"]); }
                else
                {
                    FeatureId = m_Service.GetJoinerDefaultFeature(JoinerID);
                }
                int DisplayMode = 0; // Default mode
                uint DisplayID = 0; // Decide by NSSService

                uint width = 0, height = 0;
                int format = 0;
                if (JobParameters.ContainsKey("DisplayMode"))
                {
                    DisplayMode = Convert.ToInt32(JobParameters["DisplayMode"]);
                }
                if (JobParameters.ContainsKey("DisplayID"))
                {
                    DisplayID = Convert.ToUInt32(JobParameters["DisplayID"]);
                }
                bool bNewLayout = false;           
                // bNewLayout is passed by ref for the service to set, but its value is not read
                // here. A null view means no display could be acquired, and the job ends with
                // PM_TVUNSUPPORT.
                NSInformViewInformManaged iv = m_Service.Get_AcquireNewDisplayView2(DisplayMode, (int)DisplayID, ref bNewLayout);
                if (null == iv)
                {
                    PMSystem.OutputDebugMessage("Enable auto layout failed!!!");
                    m_Service.OnJobFinish(this, (int)INDICATOR.PM_TVUNSUPPORT, null, m_JobName);
                    return;
                }

                // The view returned by the service decides the final display id, size and format,
                // replacing the requested DisplayID. Only these values are kept; the view object
                // itself is disposed right after.
                DisplayID = iv.ID;
                NSRectManaged rect = iv.Rect;
                width = (uint)rect.width;
                height = (uint)rect.height;
                format = iv.Format;
                PMSystem.OutputDebugMessage("Get available inform view, viewID:{0}, width:{1}, height:{2}, format:{3}",
                    DisplayID, width, height, format);
                if (null != iv)
                {
                    iv.Dispose();
                    iv = null;
                }
                // Step 1: Start feature
                NSInformWallManagerManaged IWM = m_Service.m_InformWallManager;
                PMSystem.OutputDebugMessage("Feature to start, feature id:{0}", FeatureId);
                bool bRes = true;

                Dictionary<string, object> param = new Dictionary<string, object>();
                param["FeatureID"] = FeatureId;
                param["UseHostResolution"] = true;
                param["DisplayMode"] = DisplayMode;
                param["DisplayID"] = DisplayID;
                
                if(IWM.GetCurrentLayout() != (int)PM_PBC_FormatMode.PBC_LAYOUT_FULL)
                {
                    param["InitAudioSuspend"] = true; // For any embedded form mode, audio will not play
                }

                // For the later CMD scenario
                m_DisplayMode = DisplayMode;
                // m_DisplayID is what both failure paths later release, so it must be set before
                // the command is issued.
                m_DisplayID = (int)DisplayID;
                // A zero dimension is left out of the command rather than sent as 0.
                if (width != 0)
                {
                    param["Width"] = width;
                }
                if (height != 0)
                {
                    param["Height"] = height;
                }
                
                int resIndex = GetNearestVideoResolution();
                param["RTD1185_ResIndex"] = resIndex;
                uint req = (uint)INDICATOR.VIDEO_ATTACH_REQ;
                // Example: an embedded-format view sends VIDEO_ATTACH_REQ | PM_PBC_SET_EMBEDDED,
                // and any other format sends VIDEO_ATTACH_REQ alone.
                if (format == (int)PM_PBC_FormatMode.PBC_LAYOUT_EMBEDDED)
                {                    
                    req |= (uint)INDICATOR.PM_PBC_SET_EMBEDDED;
                }
            
                param["Requirement"] = req;

                param["JoinerID"] = JoinerID;

                // Command reports whether the request was issued; the feature's actual outcome
                // comes later through OnStartFeatureReturn.
                bRes = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_StartFeature", param, OnStartFeatureReturn);               

                // When the issue fails, the job is finished here with -1 and the view reserved
                // above is released.
                if (!bRes)
                {
                    PMSystem.OutputDebugMessage("Start Feature commnad failed!!! Set wall layout as previous one");
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    m_Service.Release_AcquiredDisplayView(m_DisplayID);
                    return;
                }

                PMSystem.OutputDebugMessage("execDoJob - job, {0} has issued command success", JobName);
            }
            #endregion
            else if (JobName == "NSS_CMD_StopFeature")
            {
                // JoinerID is required here, because the indexer throws KeyNotFoundException when
                // the key is missing; Transfer instead falls back to an empty id. A missing
                // FeatureID sends 0.
                string JoinerID = (string)JobParameters["JoinerID"];
                PMSystem.OutputDebugMessage("StopFeature - to stop {0}", JoinerID);
                string Requester = string.Empty;
                if (JobParameters.ContainsKey("Requester"))
                 Requester = (string)JobParameters["Requester"];

                uint FeatureId = 0;

                if (JobParameters.ContainsKey("FeatureID"))
                { FeatureId = Convert.ToUInt32(JobParameters["FeatureID"]); }

                PMSystem.OutputDebugMessage("Feature to stop, feature id:{0}", FeatureId);

                Dictionary<string, object> param = new Dictionary<string, object>();
                param["FeatureID"] = FeatureId;
                param["JoinerID"] = JoinerID;
                // The outcome arrives in OnStopFeatureReturn; only a failed issue finishes the job
                // here, with -1.
                bool bRes = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_StopFeature", param, OnStopFeatureReturn);
                PMSystem.OutputDebugMessage("Issue stop feature command to conf host");               

                if (!bRes)
                {
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    return;
                }
            }
            else if (JobName == "NSS_CMD_SuspendFeature")
            {
                // Same shape as the stop branch: JoinerID is required, FeatureID defaults to 0,
                // and the result goes to OnSuspendFeatureReturn.
                string JoinerID = (string)JobParameters["JoinerID"];
                PMSystem.OutputDebugMessage("SuspendFeature - to suspend {0}", JoinerID);
                string Requester = string.Empty;
                if (JobParameters.ContainsKey("Requester"))
                    Requester = (string)JobParameters["Requester"];

                uint FeatureId = 0;
                if (JobParameters.ContainsKey("FeatureID"))
                { FeatureId = Convert.ToUInt32(JobParameters["FeatureID"]); }
                PMSystem.OutputDebugMessage("Feature to suspend, feature id:{0}", FeatureId);

                Dictionary<string, object> param = new Dictionary<string, object>();
                param["FeatureID"] = FeatureId;               
                param["JoinerID"] = JoinerID;
                bool bRes = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_SuspendFeature", param, OnSuspendFeatureReturn);
                PMSystem.OutputDebugMessage("Issue suspend feature command to conf host");

                if (!bRes)
                {
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    return;
                }
            }
            else if (JobName == "NSS_CMD_ResumeFeature")
            {
                // Mirrors the suspend branch but sends the result to OnResumeFeatureReturn.
                string JoinerID = (string)JobParameters["JoinerID"];
                PMSystem.OutputDebugMessage("ResumeFeature - to resume {0}", JoinerID);
                string Requester = string.Empty;
                if (JobParameters.ContainsKey("Requester"))
                    Requester = (string)JobParameters["Requester"];

                uint FeatureId = 0;
                if (JobParameters.ContainsKey("FeatureID"))
                { FeatureId = Convert.ToUInt32(JobParameters["FeatureID"]); }
                PMSystem.OutputDebugMessage("Feature to resume, feature id:{0}", FeatureId);

                Dictionary<string, object> param = new Dictionary<string, object>();
                param["FeatureID"] = FeatureId;                
                param["JoinerID"] = JoinerID;
                bool bRes = PMConferenceHostManaged.defaultConferenceHost().Command("PM_PBC_CMD_ResumeFeature", param, OnResumeFeatureReturn);
                PMSystem.OutputDebugMessage("Issue suspend feature command to conf host");

                if (!bRes)
                {
                    m_Service.OnJobFinish(this, -1, null, m_JobName);
                    return;
                }
            }

        }

        /// <summary>
        /// Records the callback's error code and then signals m_CMDReturnEvent. As an
        /// AutoResetEvent it releases one waiting thread and resets, so the code is written before
        /// Set for that waiter to see it.
        /// </summary>
        private void OnSetWallLayoutReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            PMSystem.OutputDebugMessage("OnSetWallLayoutReturn");
            m_WorkingCallError = (int)InData["ErrorCode"];
            m_CMDReturnEvent.Set();
        }
       
        /// <summary>
        /// Maps two PBC lookup errors onto NS codes: joiner-not-found becomes PM_NSREMOTENOTFOUND
        /// and feature-not-found becomes PM_LAYOUTNOTSET. Any other code, success included, passes
        /// through unchanged.
        /// </summary>
        private int TranslateErrorCode(int errorCode)
        {
            switch (errorCode)
            {
                case (int)INDICATOR.PM_PBC_ERROR_JOINER_NOT_FOUND:
                    return (int)INDICATOR.PM_NSREMOTENOTFOUND;
                case (int)INDICATOR.PM_PBC_ERROR_FEATURE_NOT_FOUND:
                    return (int)INDICATOR.PM_LAYOUTNOTSET;                
                default:
                    return errorCode;
            }
        }

        /// <summary>
        /// The host invokes this on its own thread, so all the work is queued to the dispatcher.
        /// The timeout is set to 0 and the error code translated. EventDone is then raised on the
        /// job before OnJobFinish receives the translated code and the raw InData.
        /// </summary>
        private void OnStartFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (null != m_Job)
                    m_Job.SetTimeOut(0);
                // The (int) unbox needs ErrorCode to be a boxed int; a missing key or another type
                // throws inside the dispatcher callback.
                int rc = (int)InData["ErrorCode"];
                rc = TranslateErrorCode(rc);
                PMSystem.OutputDebugMessage("OfferJob - Get return from StartFeature!!!,error code:{0}", rc);
                // Only negative non-success codes release the display view; a positive code other
                // than PM_NSEXECSUCCESS keeps it reserved.
                if (rc != (int)INDICATOR.PM_NSEXECSUCCESS && rc < 0)
                {
                    m_Service.Release_AcquiredDisplayView(m_DisplayID);
                }
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["ErrorCode"] = rc;
                param["EventName"] = "EventDone";

                // m_Job is null after Dispose, so a late callback skips the event but still
                // reports to the service.
                if (null != m_Job)
                    m_Job.RaiseEvent(param);
                m_Service.OnJobFinish(this, rc, InData, m_JobName);
            }));           
        }

        /// <summary>
        /// Same sequence as OnStartFeatureReturn without the display-view release, since the stop
        /// branch never acquires a view.
        /// </summary>
        private void OnStopFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (null != m_Job)
                    m_Job.SetTimeOut(0);
                int rc = (int)InData["ErrorCode"];
                rc = TranslateErrorCode(rc);
                PMSystem.OutputDebugMessage("Get return from StopFeature!!!,error code:{0}", rc);
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["ErrorCode"] = rc;
                param["EventName"] = "EventDone";

                if (null != m_Job)
                    m_Job.RaiseEvent(param);
       
                m_Service.OnJobFinish(this, rc, InData, m_JobName);
            }));
        }


        /// <summary>
        /// Identical to the stop callback apart from the log text; both EventDone and OnJobFinish
        /// receive the translated code.
        /// </summary>
        private void OnSuspendFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (null != m_Job)
                    m_Job.SetTimeOut(0);
                int rc = (int)InData["ErrorCode"];
                rc = TranslateErrorCode(rc);
                PMSystem.OutputDebugMessage("Get return from SuspendFeature!!!,error code:{0}", rc);
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["ErrorCode"] = rc;
                param["EventName"] = "EventDone";

                if (null != m_Job)
                    m_Job.RaiseEvent(param);

                m_Service.OnJobFinish(this, rc, InData, m_JobName);
            }));
        }
        /// <summary>
        /// Identical to the suspend callback. Every command callback reports with m_JobName, not
        /// the name execDoJob may have taken from the parameters.
        /// </summary>
        private void OnResumeFeatureReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (null != m_Job)
                    m_Job.SetTimeOut(0);
                int rc = (int)InData["ErrorCode"];
                rc = TranslateErrorCode(rc);
                PMSystem.OutputDebugMessage("Get return from ResumeFeature!!!,error code:{0}", rc);
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["ErrorCode"] = rc;
                param["EventName"] = "EventDone";

                if (null != m_Job)
                    m_Job.RaiseEvent(param);

                m_Service.OnJobFinish(this, rc, InData, m_JobName);
            }));
        }
        public int m_DisplayMode;
        /// <summary>
        /// Stays -1 until a Transfer has acquired a view; the failure paths pass this value to
        /// Release_AcquiredDisplayView.
        /// </summary>
        public int m_DisplayID = -1;

        private PMJobManaged m_Job;
        private NSSService m_Service;
        private string m_JobName;
        private bool m_bNeedToRestoreWallLayout;
        /// <summary>
        /// Static, so all instances share one copy, and each execDoJob overwrites it.
        /// </summary>
        private static Dictionary<string, object> m_JobParameters = new Dictionary<string, object>();
        /// <summary>
        /// Starts unsignalled; OnSetWallLayoutReturn sets it after storing m_WorkingCallError.
        /// </summary>
        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        private int m_WorkingCallError = 0;
    }
}
