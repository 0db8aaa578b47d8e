/*
 * Tracks one joiner of an NSS host session and the state of that joiner's desktop-sharing feature.
 * IPMPBCGUIDelegate callbacks hand desktop feature changes to the WPF dispatcher. There the
 * feature handle, display and feature ID are recorded or cleared, and FeatureStatus moves between
 * connected, running and suspended, raising FeatureStatusChanged on each change. Separately,
 * ObserveJoinerStatus subscribes this object to the service's join and leave events, so each
 * arrival or departure of another joiner is forwarded to this joiner's PBC as an AddJoiner or
 * RemoveJoiner command.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using PeerMedia;

namespace NSSModel
{
    public class NSSHostJoiner : IPMPBCGUIDelegate
    {
        public int RoleType = 0;
        public string JoinerID;
        public string UserName;
        /// <summary>
        /// Starts as connected, and because the setter raises FeatureStatusChanged only on a real
        /// change, this initial value never produces an event.
        /// </summary>
        private int m_FeatureStatue = (int)NssFeatureStatus.FEATURE_ST_CONNECTED;
        public uint DefaultFeature = 0;
        public uint CurrentFeatureID = 0;
        public PMPBCManaged JoinerPBC;
        public long LastPresentTime;

        public event FeatureStatusChangedEventHandler FeatureStatusChanged;
        
        /// <summary>
        /// Holds NssFeatureStatus values as int. Setting the current value does nothing. Otherwise
        /// the field is updated before handlers run, so a handler reading FeatureStatus sees the
        /// new value and also receives the old one, e.g. CONNECTED then RUNNING.
        /// </summary>
        public int FeatureStatus
        {
            get
            {
                return m_FeatureStatue;
            }
            set
            {
                if (m_FeatureStatue == value)
                    return;

                int oldStatus = m_FeatureStatue;
                m_FeatureStatue = value;
                if (FeatureStatusChanged != null)
                    FeatureStatusChanged(this, oldStatus, value);
            }
        }

        /// <summary>
        /// -1 while no mirroring runs; set from the DisplayID entry of the first running callback's
        /// Info and reset to -1 on stop.
        /// </summary>
        public int DisplayID = -1;
        /// <summary>
        /// Handle of the desktop feature currently tracked, null when none; stop and suspend
        /// callbacks carrying any other handle are ignored.
        /// </summary>
        private object m_hFeatureDT;

        /// <summary>
        /// The handler delegates are created once here so the same instances can later be removed
        /// from the service's events.
        /// </summary>
        public NSSHostJoiner(NSSService theService)
        {
            m_Service = theService;
            m_HandlerJoinerEnter = new NSSService.JoinerEnterEventHandler(OnJoinersEntered);
            m_HandlerJoinerLeave = new NSSService.JoinerLeaveEventHandler(OnJoinerLeaving);
        }
        /// <summary>
        /// Detaches from the service only if ObserveJoinerStatus left the subscription switched on.
        /// </summary>
        ~NSSHostJoiner()
        {
            if (m_bObserveJoinerStatus)
            {
                m_Service.JoinersEntered -= m_HandlerJoinerEnter;
                m_Service.JoinerLeaving -= m_HandlerJoinerLeave;
                m_HandlerJoinerEnter = null;
                m_HandlerJoinerLeave = null;
            }
        }

        /// <summary>
        /// Running is dispatched whatever the handle, because the first running callback is what
        /// sets m_hFeatureDT, while stopped and suspend need a matching stored handle. Invoke
        /// blocks until the GUI thread has run the handler, and without an Application nothing is
        /// done. Any other state falls through with no effect.
        /// </summary>
        private void HandleScreenMirrorFeature(string FeatureName, object FeatureHandle, int State,
            Dictionary<string, object> Info)
        {
            if (State == (int)(PbcFeatureSessionState.PM_FEATURE_RUNNING))
            {
                if (Application.Current == null)
                    return;

                Application.Current.Dispatcher.Invoke(
                    new SetFeatureRunningContextInGUIThread(execSetScreenMirroringContextInGUIThread), FeatureName,
                    FeatureHandle, Info);
                return;
            }

            if (m_hFeatureDT == null)
                return;

            if (!m_hFeatureDT.Equals(FeatureHandle))
                return;
            if (State == (int)(PbcFeatureSessionState.PM_FEATURE_STOPPED))
            {
                if (Application.Current == null)
                    return;

                Application.Current.Dispatcher.Invoke(
                    new SetFeatureStoppedContextInGUIThread(execSetScreenMirrorStoppedContextInGUIThread), FeatureName,
                    FeatureHandle);
                return;
            }
            if (State == (int)(PbcFeatureSessionState.PM_FEATURE_SUSPEND))
            {
                if (Application.Current == null)
                    return;

                Application.Current.Dispatcher.Invoke(
                    new SetFeatureSuspendContextInGUIThread(execSetScreenSuspendContextInGUIThread), FeatureName,
                    FeatureHandle);
                return;
            }
        }

        bool IPMPBCGUIDelegate.CanFeatureStart(string FeatureName)
        {
            return true;
        }

        void IPMPBCGUIDelegate.BeforeFeatureStart(string FeatureName, object FeatureHandle)
        {
        }

        /// <summary>
        /// Only the desktop feature is handled; any other feature name, the camera included, is
        /// dropped here.
        /// </summary>
        void IPMPBCGUIDelegate.OnFeatureStatusChanged(string FeatureName, object FeatureHandle, int State,
            Dictionary<string, object> Info)
        {
            if (FeatureName == "PM_Feature_Desktop")
                HandleScreenMirrorFeature(FeatureName, FeatureHandle, State, Info);
            return;
        }

        void IPMPBCGUIDelegate.OnPBCStatusChanged(object PBCHandle, int State, Dictionary<string, object> Info)
        {
        }


        /// <summary>
        /// Unknown names map to 0, the same value CurrentFeatureID holds when nothing is running.
        /// </summary>
        private uint FeatureName2ID(string FeatureName)
        {
            if (FeatureName == "PM_Feature_Desktop")
                return (uint)ConferenceFeatureID.PM_Conf_Desktop;
            if (FeatureName == "PM_Feature_Cam")
                return (uint)ConferenceFeatureID.PM_Conf_VideoCapture;
            return 0;
        }
        /// <summary>
        /// A running callback for a different handle while one is tracked is logged and ignored. On
        /// the first one the feature ID, handle and display are stored; Info must hold a DisplayID
        /// entry convertible to int, else an exception is thrown before FeatureStatus changes. A
        /// repeated callback for the same handle only sets RUNNING again.
        /// </summary>
        private void execSetScreenMirroringContextInGUIThread(string FeatureName, object hFeature,
            Dictionary<string, object> Info)
        {
            if (m_hFeatureDT != null && !m_hFeatureDT.Equals(hFeature))
            {
                PMSystem.OutputDebugMessage(
                    "Logic error, new running feautre is not the same as the current feature. running feature:{0}, new feature:{1}",
                    m_hFeatureDT, hFeature);
                return;
            }

            if (m_hFeatureDT == null)
            {
                CurrentFeatureID = FeatureName2ID(FeatureName);
                m_hFeatureDT = hFeature;
                DisplayID = Convert.ToInt32(Info["DisplayID"]);
                PMSystem.OutputDebugMessage(
                    "execSetScreenMirroringContextInGUIThread - Mirroring start, feature handle:0x{0}", m_hFeatureDT);
            }
            FeatureStatus = (int)NssFeatureStatus.FEATURE_ST_RUNNING;
        }

        private void execSetScreenMirrorStoppedContextInGUIThread(string FeatureName, object hFeature)
        {
            if (!(m_hFeatureDT.Equals(hFeature)))
                return;
            PMSystem.OutputDebugMessage("execSetScreenMirrorStoppedContextInGUIThread - Mirroring stop, feature handle:0x{0}", m_hFeatureDT);
            
            // Status is reset before the display and handle are cleared, so FeatureStatusChanged
            // handlers still see the old DisplayID and handle.
            FeatureStatus = (int)NssFeatureStatus.FEATURE_ST_CONNECTED;
            DisplayID = -1;
            
            
            m_hFeatureDT = null;
            CurrentFeatureID = 0;
            
        }

        private void execSetScreenSuspendContextInGUIThread(string FeatureName, object hFeature)
        {
            if (!(m_hFeatureDT.Equals(hFeature)))
                return;
            // Suspend changes only the status: handle, display and feature ID stay, so a later
            // running callback for the same handle returns to RUNNING without reading Info again.
            FeatureStatus = (int)NssFeatureStatus.FEATURE_ST_SUSPEND;
        }

        #region joiner update
        
        /// <summary>
        /// The flag makes repeated calls with the same value harmless; subscribing twice would
        /// attach the handlers twice and send every AddJoiner or RemoveJoiner twice.
        /// </summary>
        public void ObserveJoinerStatus(bool bEnable)
        {
            if (bEnable && !m_bObserveJoinerStatus)
            {
                m_Service.JoinersEntered += m_HandlerJoinerEnter;
                m_Service.JoinerLeaving += m_HandlerJoinerLeave;
            }

            if (!bEnable && m_bObserveJoinerStatus)
            {
                m_Service.JoinersEntered -= m_HandlerJoinerEnter;
                m_Service.JoinerLeaving -= m_HandlerJoinerLeave;
            }
            m_bObserveJoinerStatus = bEnable;
        }

        private void OnJoinersEntered(object Sender, NSSHostJoiner info)
        {
            // The command goes to the PBC of this object's own JoinerID and names the entering
            // joiner passed as info. Without a PBC for that ID nothing is sent.
            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(JoinerID);
            if (pbc == null)
                return;
            pbc.IssueCommand2Peer("AddJoiner", new Dictionary<string, object> {{ "JoinerID", info.JoinerID }}, null, 0);
            
            
        }

        private void OnJoinerLeaving(object Sender, string JoinerID)
        {
            PMPBCManaged pbc = PMConferenceHostManaged.defaultConferenceHost().GetJoinerPBC(this.JoinerID);
            if (pbc == null)
                return;
            // The JoinerID parameter hides the field: the PBC is this observer's, the payload names
            // the leaving joiner.
            pbc.IssueCommand2Peer("RemoveJoiner", new Dictionary<string, object> { { "JoinerID", JoinerID } }, null, 0);
        }



        private NSSService m_Service;
        private NSSService.JoinerEnterEventHandler m_HandlerJoinerEnter;
        private NSSService.JoinerLeaveEventHandler m_HandlerJoinerLeave;
        /// <summary>
        /// True while the handlers are attached to m_Service; the finalizer reads it to decide
        /// whether to detach.
        /// </summary>
        private bool m_bObserveJoinerStatus = false;


        #endregion
    }
}
