/*
 * Tracks one joiner's feature session as an integer status and issues the start and stop commands
 * for it through a PBCCommandAssistant on the joiner's PMPBCManaged. StartFeature and StopFeature
 * check the current status, move it to an intermediate state, and then issue a job; a failed issue
 * rolls the status back. Status reports that arrive later go through OnFeatureStatusChanged, which
 * hands them to the WPF dispatcher to set Running or Stopped. Every real status change raises
 * FeatureStatusChanged, and a handler of that event may call CancelOperation to abort the start or
 * stop in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PeerMedia;

namespace NSSModel
{
    public class NSSJoiner
    {
        // Event Delegation
        public delegate void FeatureStatusChangedEventHandler(object Sender, int oldStatus, int newStatus);
        /// <summary>
        /// A handler may assign Feature to supply its own feature object for an incoming report; if
        /// it stays null, a plain NSSFeature with the translated ID is created.
        /// </summary>
        public delegate void FeatureIncomingEventHandler(object Sender, NSSFeature.FeatureID FeatureID, ref NSSFeature Feature);

        public event FeatureStatusChangedEventHandler FeatureStatusChanged;
        public event FeatureIncomingEventHandler FeatureIncoming;

        // Private member
        private string m_JoinerID;
        private PMPBCManaged m_CSPBC;
        /// <summary>
        /// Job handle filled in by IssueJobTo through ref; it is cleared before each start or stop
        /// so the new job replaces the previous one.
        /// </summary>
        private PMJobManaged m_pWorkingJob;
        private NSSFeature m_CurrentFeature = null;

        /// <summary>
        /// Holds an int cast of NSSModel.FeatureStatus and starts at kStopped, the only state
        /// StartFeature accepts.
        /// </summary>
        private int m_FeatureStatue = (int)NSSModel.FeatureStatus.kStopped;
        /// <summary>
        /// StartFeature and StopFeature reset this to 0 and read it right after changing status, so
        /// only a CancelOperation made during that change takes effect.
        /// </summary>
        private int m_OperationError;
        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        private PBCCommandAssistant m_CommandAssistant = new PBCCommandAssistant();

        public NSSJoiner(string ID, PMPBCManaged pbc)
        {
            m_CSPBC = pbc;
            m_JoinerID = ID;
        }

        public string JoinerID
        {
            get
            {
                return m_JoinerID;
            }
        }

        public NSSFeature CurrentFeature
        {
            get
            {
                return m_CurrentFeature;
            }
            set
            {
                m_CurrentFeature = value;
            }

        }

        public int FeatureStatus
        {
            get
            {
                return m_FeatureStatue;
            }
            set
            {
                // Setting the same value does nothing, so the event fires only on a real change;
                // for example, kStopped to kInitiating raises it with those old and new values,
                // synchronously before the setter returns.
                if (m_FeatureStatue == value)
                    return;
                int oldStatus = m_FeatureStatue;
                m_FeatureStatue = value;
                if (FeatureStatusChanged != null)
                {
                    FeatureStatusChanged(this, oldStatus, value);
                }
            }
        }

        /// <summary>
        /// Returns -1 unless the joiner is stopped; otherwise it returns the CancelOperation code
        /// or the IssueJobTo result, with 0 meaning the job was issued. Feature must not be null.
        /// </summary>
        public int StartFeature(NSSFeature Feature, Dictionary<string,object> Options)
        {
            int retValue = 0;
            
            if( m_FeatureStatue != (int)NSSModel.FeatureStatus.kStopped)
            {
                // Busy
                return -1;
            }

            Dictionary<string, object> cmdInfo = new Dictionary<string, object>();
            cmdInfo["JobName"] = "NS_CMD_Transfer";
            cmdInfo["NextName"] = m_JoinerID;
            cmdInfo["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);

            // Options are merged with Add, so a key equal to JobName, NextName or FeatureID throws
            // ArgumentException instead of overriding that value.
            if (Options != null)
            {
                foreach (KeyValuePair<string, object> item in Options)
                {
                    cmdInfo.Add(item.Key, item.Value);
                }
            }

            m_OperationError = 0;
            // Raising the change here lets a FeatureStatusChanged handler call CancelOperation
            // before any job is issued.
            FeatureStatus = (int)NSSModel.FeatureStatus.kInitiating;

            if (m_OperationError != 0)
            {
                // something wrong
                retValue = m_OperationError;
            }
            else
            {
                // Set before issuing, so a later Running report finds this object and does not
                // create another one through FeatureIncoming.
                CurrentFeature = Feature;
                if (m_pWorkingJob != null)
                {
                    m_pWorkingJob = null;
                }
                retValue = m_CommandAssistant.IssueJobTo(m_CSPBC, "NS_CMD_Transfer", cmdInfo, ref m_pWorkingJob, true, false, 20);
            }

            // Any nonzero result, whether from a cancel or a failed issue, returns the joiner to
            // kStopped with no feature, so StartFeature can be called again.
            if (retValue != 0)
            {
                CurrentFeature = null;
                FeatureStatus = (int)NSSModel.FeatureStatus.kStopped;
            }

            return retValue;

        }

        /// <summary>
        /// Returns -1 unless the status is kRunning. On success the stopped state is applied at
        /// once; on failure the prior status is restored.
        /// </summary>
        public int StopFeature(NSSFeature Feature)
        {
            // 1. Request Streaming Stop ==> Client::OnFeatureStatusChanged()
            // 2. Client receive Stopping => Client::m_CurrentFeature.OnFeatureStop()
            // 3. Wait for Server response (OnFeatureDidStop The last normal!!) => Client received (CMD_PM_FEATURE_DID_DETACH_FROM_CHANNEL)
            // 3. Client receive Stopped => Client::m_CurrentFeature.OnFeatureDidStop() => reset the state and the feature

            int retValue = 0;

            if (m_FeatureStatue != (int)NSSModel.FeatureStatus.kRunning) 
            {
                // Busy
                return -1;
            }
            int oldStatus = m_FeatureStatue;
            Dictionary<string, object> cmdInfo = new Dictionary<string, object>();
            cmdInfo["JobName"] = "NSS_CMD_StopFeature";
            cmdInfo["JoinerID"] = m_JoinerID;
            cmdInfo["Requester"] = DraveRia.InitWindow.HostName;
            cmdInfo["FeatureID"] = NSSFeature.TranslateFeatureID(Feature.m_FeatureID);

            m_OperationError = 0;
            // As in StartFeature, a handler of this change may cancel before the stop job is
            // issued.
            FeatureStatus = (int)NSSModel.FeatureStatus.kEnding;

            if (m_OperationError != 0)
            {
                // something wrong
                retValue = m_OperationError;
            }
            else
            {
                if (m_pWorkingJob != null)
                {
                    m_pWorkingJob = null;
                }
                retValue = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_StopFeature", cmdInfo, ref m_pWorkingJob, true, false);
            }

            if (retValue != 0)
            {
                // Something wrong 
                FeatureStatus = oldStatus;
            }
            else
            {
                // This runs directly on the calling thread, not through the dispatcher, so the
                // joiner is kStopped with no current feature before StopFeature returns.
                execSetScreenMirrorStoppedContextInGUIThread(null, null);
            }

            return retValue;
        }

        // NSS_SetScreenMirroring Response
        public void OnFeatureStatusChanged(string FeatureName, int State)
        {
            // 1. execSetScreenMirroringContextInGUIThread while MirrorServer is starting ( Joiner Accept )
            // 2. execSetScreenMirrorStoppedContextInGUIThread while MirrorServer is Stop ( Triggered by Host Stop()) 
            // 3. execSetScreenMirroringContextInGUIThread the result when we restart the mirroring ( Triggered by Current Modification )
    
            if (State == (int)NSSModel.FeatureStatus.kRunning)
            {
                // With no WPF application there is no dispatcher, so the report is dropped and the
                // status is left unchanged.
                if (System.Windows.Application.Current == null)
                    return;
                // Dispatcher.Invoke runs the handler on the GUI thread and blocks until it
                // finishes.
                System.Windows.Application.Current.Dispatcher.Invoke((SetFeatureRunningContextInGUIThread)(execSetScreenMirroringContextInGUIThread), new object[3] { FeatureName, null, null });
            }
            else
            {
                // A stop is applied only when it names the current feature and says kStopped; for
                // example, a stop for PM_Feature_Cam while screen mirroring runs is ignored.
                if (m_CurrentFeature != null &&
                    m_CurrentFeature.m_FeatureID == NSSFeature.TranslateFeatureName(FeatureName) &&
                    State == (int)NSSModel.FeatureStatus.kStopped)
                {
                    if (System.Windows.Application.Current == null)
                        return;
                    System.Windows.Application.Current.Dispatcher.Invoke((SetFeatureStoppedContextInGUIThread)(execSetScreenMirrorStoppedContextInGUIThread), new object[2] { FeatureName, null });
                }
            }
        }

        /// <summary>
        /// A code set at any other time is overwritten by the next reset to 0.
        /// </summary>
        public void CancelOperation(int errorCode)
        {
            m_OperationError = errorCode;
        }

        // Private Method
        private void execSetScreenMirroringContextInGUIThread(string FeatureName, object hFeature, Dictionary<string, object> Info)
        {
            // Create Feature Object
            if (m_CurrentFeature !=null && m_CurrentFeature.m_FeatureID != NSSFeature.TranslateFeatureName(FeatureName))
            {
                // Someone else also start Mirror
                return;
            }

            // A report for a feature other than the current one was rejected above; with no
            // current feature, FeatureIncoming handlers may supply the object.
            if (m_CurrentFeature == null)
            {
                NSSFeature newFeature = null;

                if(FeatureIncoming != null)
                {
                    FeatureIncoming(this, NSSFeature.TranslateFeatureName(FeatureName), ref newFeature);
                }
                if( newFeature == null)
                    m_CurrentFeature = new NSSFeature(NSSFeature.TranslateFeatureName(FeatureName));
                else
                    m_CurrentFeature = newFeature; // Usually we will use NSSScreenMirror
            }
            // Reached when the current feature matches or was just created.
            FeatureStatus = (int)NSSModel.FeatureStatus.kRunning;
        }

        private void execSetScreenMirrorStoppedContextInGUIThread(string FeatureName, object hFeature)
        {
            // Status is set before the feature is cleared, so FeatureStatusChanged handlers still
            // see the feature that stopped.
            FeatureStatus = (int)NSSModel.FeatureStatus.kStopped;
            CurrentFeature = null;
        }
    }
}
