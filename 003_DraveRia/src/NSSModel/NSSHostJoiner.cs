/*
 * Tracks one joiner in a session and the state of its one mirroring feature. The peer media layer
 * calls OnFeatureStatusChanged on whatever thread it uses, and Running, Stopped and Suspend states
 * are passed through Dispatcher.Invoke to the WPF GUI thread. There the exec methods update the
 * stored feature handle, CurrentFeatureID, DisplayID and FeatureStatus. A Running notification
 * must come first to record the handle; Stopped and Suspend for any other handle are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeerMedia;

namespace NSSModel
{
    // record the joiners in a single session.
    public class NSSHostJoiner : PeerMedia.IPMPBCGUIDelegate
    {
        public int RoleType;
        public string JoinerID;
        public string UserName;  // windows user name.
        public uint DefaultFeature;
        public uint CurrentFeatureID;

        private int m_FeatureStatue = (int)NSSFeatureStatus.NSS_Feature_Stopped;
        public int FeatureStatus
        {
            get { return this.m_FeatureStatue; }
            set
            {
                // Setting the same value again raises no event, so a repeated Running for one
                // handle notifies listeners only once.
                if (m_FeatureStatue == value) return;
                int oldStatus = m_FeatureStatue;
                m_FeatureStatue = value;
                // The event fires after the field is updated, so handlers that read FeatureStatus
                // see the new value and get the old one as an argument.
                if (null != FeatureStatusChanged)
                {
                    FeatureStatusChanged(this, oldStatus, value);
                }
            }
        }

        public PMPBCManaged JoinerPBC = null;
        public event FeatureStatusChangedEventHandler FeatureStatusChanged;
        /// <summary>
        /// Null means no feature is running; this is the value stop and suspend notifications are
        /// compared against.
        /// </summary>
        private object m_hFeatureDT = null;  // desktop mirror feature handle

        /// <summary>
        /// Stays -1 while nothing is mirrored and goes back to -1 when the feature stops.
        /// </summary>
        public int DisplayID = -1;

        public NSSHostJoiner()
        {
            RoleType = (int)PMPBCRole.JoinerRole;
            DefaultFeature = 0; // no default feature
        }

        #region Interface IPMPBCGUIDelegate 
        bool PeerMedia.IPMPBCGUIDelegate.CanFeatureStart(string FeatureName)
        {
            return true;
        }

        void PeerMedia.IPMPBCGUIDelegate.OnFeatureStatusChanged(string FeatureName, object FeatureHandle, int State, Dictionary<string, object> Info)
        {
            // Running is checked before the handle filter below, because the first Running
            // notification is what records the handle.
            if (State == (int)PMFeatureStatus.PM_Feature_Running)
            {
                // With no WPF application there is no dispatcher, so the notification is dropped.
                if (null == System.Windows.Application.Current) return;
                // Invoke blocks this caller until the GUI thread has run the handler.
                System.Windows.Application.Current.Dispatcher.Invoke(new SetFeatureRunningContextInGUIThread(this.execSetScreenMirroringContextInGUIThread), new object[] { FeatureName, FeatureHandle });
                return;
            }

            if (null == m_hFeatureDT) return;
            if (!m_hFeatureDT.Equals(FeatureHandle)) return;

            if (State == (int)PMFeatureStatus.PM_Feature_Stopped)
            {
                if (null == System.Windows.Application.Current) return;
                System.Windows.Application.Current.Dispatcher.Invoke(new SetFeatureStoppedContextInGUIThread(this.execSetScreenMirrorStoppedContextInGUIThread), new object[] { FeatureName, FeatureHandle });
                return;
            }

            if (State == (int)PMFeatureStatus.PM_Feature_Suspend)
            {
                if (null == System.Windows.Application.Current) return;
                System.Windows.Application.Current.Dispatcher.Invoke(new SetFeatureSuspendContextInGUIThread(this.execSetScreenSuspendContextInGUIThread), new object[] { FeatureName, FeatureHandle });
                return;
            }
        }

        void PeerMedia.IPMPBCGUIDelegate.OnPBCStatusChanged(object PBCHandle, int State, Dictionary<string, object> Info)
        {
        }
        #endregion
        #region Private methods

        /// <summary>
        /// For example, "PM_Feature_Cam" gives 2, and an unrecognised name gives 0.
        /// </summary>
        private uint FeatureName2ID(string FeatureName)
        {
            if ("PM_Feature_Desktop" == FeatureName)

                return 1; // NSS_Desktop_Mirror;

            else if ("PM_Feature_Cam" == FeatureName)

                return 2; // NSS_Camera_Mirror;

            else

                return 0; // NSS_Unknown_Feature;
        }

        void execSetScreenMirroringContextInGUIThread(string FeatureName, object hFeature)
        {
            // If a different handle is already recorded, the call is logged and all state is left
            // unchanged.
            if (null != m_hFeatureDT)
            {
                if(!m_hFeatureDT.Equals(hFeature))
                {
                    PMSystem.OutputDebugMessage("Logic error, new running feautre is not the same as the current feature. running feature:{0}, new feature:{1}", m_hFeatureDT, hFeature);
                    return;
                }
            }

            // Only the first Running for a handle records its ID; a later Running for the same
            // handle only sets the status again.
            if (null == m_hFeatureDT)
            {
                CurrentFeatureID = FeatureName2ID(FeatureName);
                m_hFeatureDT = hFeature;
                PMSystem.OutputDebugMessage("Mirroring start, feature handle:0x{0}", m_hFeatureDT);
            }
            FeatureStatus = (int)NSSFeatureStatus.NSS_Feature_Running;
        }

        // in GUI thread.
        // hFeature should be an object of from GetRunningFeature(), 
        // which is a pointer to the current running feautre inside PMP, 
        // so we only need to compare the pointer value here.
        void execSetScreenMirrorStoppedContextInGUIThread(string FeatureName, object hFeature)
        {
            if (!m_hFeatureDT.Equals(hFeature)) return; // it is not the running feature, nothing to do.
            PMSystem.OutputDebugMessage("Mirroring stop, feature handle:0x{0}", m_hFeatureDT);
            // All fields are cleared before FeatureStatus changes, so handlers of the stop event
            // already see DisplayID -1 and an unknown feature ID.
            DisplayID = -1;
            m_hFeatureDT = null;
            CurrentFeatureID = (uint)NSSFeature.NSS_Unknown_Feature;
            FeatureStatus = (int)NSSFeatureStatus.NSS_Feature_Stopped;
        }

        void execSetScreenSuspendContextInGUIThread(string FeatureName, object hFeature)
        {
            if (!m_hFeatureDT.Equals(hFeature)) return; // it is not the running feature, nothing to do.
            // The handle and ID are kept, so a later Running with the same handle resumes without
            // recording them again.
            FeatureStatus = (int)NSSFeatureStatus.NSS_Feature_Suspend;
        }


        #endregion
    }
}
