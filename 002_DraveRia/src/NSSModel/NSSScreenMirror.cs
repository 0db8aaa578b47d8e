/*
 * Implements the screen-mirroring feature, turning mode, display and mirror-area settings into
 * notifications posted through the default NotificationManagerManaged. The lifecycle hooks
 * inherited from NSSFeature share one status field: OnFeatureDidStart marks it running and records
 * the mirrored screen's size, and OnFeatureDidStop marks it stopped. While the status is running,
 * OnScreenChanged measures the size again and, if it differs, passes the new size to the server
 * taken from the base constructor. Changing CurrentMode or CurrentDisplayID reposts the
 * display-mode pair at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using PeerMedia;

namespace NSSModel
{
    public class NSSScreenMirror : NSSFeature
    {
        /// <summary>
        /// Mode and display together choose both the flags posted by SetDisplayMode2Core and the
        /// screen whose size is measured.
        /// </summary>
        public enum MirrorMode
        {
            kSM_MirrorMode = 0,
            kSM_ExtendedMode = 1
        }

        public enum DisplayID
        {
            kSM_MainDisplay = 0,
            kSM_SecondDisplay = 1
        }

        // Event Delegation
        public delegate void ScreenChangedEventHandler(object Sender);
        public event ScreenChangedEventHandler ScreenChanged;

        /// <summary>
        /// OnScreenChanged compares resolutions only while this is kRunning.
        /// </summary>
        private int m_CurrentStatus;
        private MirrorMode m_CurrentMode;
        private DisplayID m_CurrentDisplayID;
        /// <summary>
        /// Last measured size of the mirrored screen, used to detect a resolution change.
        /// </summary>
        private int m_iScreenWidth;
        private int m_iScreenHeight;
        private bool m_bMirrorArea;
        /// <summary>
        /// Starts true and no code in this class changes it, so OnFeatureStop posts true.
        /// </summary>
        private bool m_hasVirtualDisplay = true;

        public NSSScreenMirror() :
            base(FeatureID.kNSSServer_Feature_ScreenMirror)
        {
            m_CurrentStatus = (int)NSSModel.FeatureStatus.kStopped;
        }

        public MirrorMode CurrentMode
        {
            get
            {
                return m_CurrentMode;
            }
            set
            {
                // Assigning the current value posts nothing; because the field starts at
                // kSM_MirrorMode, a first assignment of that value also posts nothing.
                if (m_CurrentMode == value)
                    return;
                m_CurrentMode = value;
                SetDisplayMode2Core();
            }
        }

        public DisplayID CurrentDisplayID
        {
            get
            {
                return m_CurrentDisplayID;
            }
            set
            {
                // Same rule as CurrentMode: the field starts at kSM_MainDisplay, and only a real
                // change reposts the pair.
                if (m_CurrentDisplayID == value)
                    return;
                m_CurrentDisplayID = value;
                SetDisplayMode2Core();
            }
        }

        public bool isMirrorArea
        {
            get 
            {
                return m_bMirrorArea;
            }

        }
        public bool hasVirtualDisplay {
            get {
                return m_hasVirtualDisplay;
            }
        }

        /// <summary>
        /// Posts true and records the area as active; it returns true whatever happens to the
        /// notification.
        /// </summary>
        public bool StartMirrorArea()
        {
NotificationManagerManaged notiManager = NotificationManagerManaged.defaultNotificationManager();
Dictionary<string, object> param1 = new Dictionary<string,object>();
param1.Add("VALUE", true);
notiManager.PostNotification("PM_Desktop_MirrorArea", param1);
            m_bMirrorArea = true;
            return true;
        }

        /// <summary>
        /// Clearing the flag here keeps OnFeatureStop from posting the stop a second time.
        /// </summary>
        public void StopMirrorArea()
        {
NotificationManagerManaged notiManager = NotificationManagerManaged.defaultNotificationManager();
Dictionary<string, object> param1 = new Dictionary<string,object>();
param1.Add("VALUE", false);
notiManager.PostNotification("PM_Desktop_MirrorArea", param1);
            m_bMirrorArea = false;
        }

        /// <summary>
        /// Each edge goes out as its own notification, and the Change flag is posted only after all
        /// four values; isMirrorArea is not touched.
        /// </summary>
        public void ChangeMirrorArea(int left, int top, int width, int height)
        {
            NotificationManagerManaged notiManager = NotificationManagerManaged.defaultNotificationManager();

            Dictionary<string, object> param1 = new Dictionary<string, object>();
            param1.Add("VALUE", left);
            notiManager.PostNotification("PM_Desktop_MirrorArea_Left", param1);

            Dictionary<string, object> param2 = new Dictionary<string, object>();
            param2.Add("VALUE", top);
            notiManager.PostNotification("PM_Desktop_MirrorArea_Top", param2);

            Dictionary<string, object> param3 = new Dictionary<string, object>();
            param3.Add("VALUE", width);
            notiManager.PostNotification("PM_Desktop_MirrorArea_Width", param3);

            Dictionary<string, object> param4 = new Dictionary<string, object>();
            param4.Add("VALUE", height);
            notiManager.PostNotification("PM_Desktop_MirrorArea_Height", param4);

            Dictionary<string, object> param5 = new Dictionary<string, object>();
            param5.Add("VALUE", true);
            notiManager.PostNotification("PM_Desktop_MirrorArea_Change", param5);
        }

        public override void OnFeatureStart()
        {
        }

        /// <summary>
        /// Mirror mode on the main display uses the primary monitor size. Otherwise one screen also
        /// gives the primary size, more screens give the second entry of Screen.AllScreens, and no
        /// screens leave 0 by 0. For example, extended mode with AllScreens 1920x1080 then
        /// 1280x1024 records 1280x1024.
        /// </summary>
        public override void OnFeatureDidStart()
        {
            m_CurrentStatus = (int)NSSModel.FeatureStatus.kRunning;
            int width = 0;
            int height = 0;

            if (m_CurrentMode == MirrorMode.kSM_MirrorMode && m_CurrentDisplayID == DisplayID.kSM_MainDisplay)
            {
                width = SystemInformation.PrimaryMonitorSize.Width;
                height = SystemInformation.PrimaryMonitorSize.Height;
            }
            else
            {
                Screen[] screens = Screen.AllScreens;
                if (screens.Length == 1)
                {
                    width = SystemInformation.PrimaryMonitorSize.Width;
                    height = SystemInformation.PrimaryMonitorSize.Height;
                }
                else if (screens.Length > 1)
                {
                    width = screens[1].Bounds.Width;
                    height = screens[1].Bounds.Height;
                }
            }
            m_iScreenWidth = width;
            m_iScreenHeight = height;
        }

        /// <summary>
        /// Posts PM_Desktop_Reconstruct with true in mirror mode and false in extended mode.
        /// </summary>
        public override void OnFeatureRestart()
        {
            bool hasExtend = false;
            if (CurrentMode == MirrorMode.kSM_MirrorMode) {
                hasExtend = true;
            }
            Dictionary<string, object> notiInfo = new Dictionary<string, object>();
            notiInfo.Add("VALUE", hasExtend);

NotificationManagerManaged noti = NotificationManagerManaged.defaultNotificationManager();
            noti.PostNotification("PM_Desktop_Reconstruct", notiInfo);
        }

        public override void OnFeatureDidRestart()
        {
        }

        /// <summary>
        /// The reconstruct notification is posted before an active mirror area is stopped.
        /// </summary>
        public override void OnFeatureStop()
        {
            // Notify Monitor Manager to remove virtual Display
            Dictionary<string, object> notiInfo = new Dictionary<string, object>();
            notiInfo.Add("VALUE", hasVirtualDisplay);

NotificationManagerManaged noti = NotificationManagerManaged.defaultNotificationManager();
            noti.PostNotification("PM_Desktop_Reconstruct", notiInfo);

            if( isMirrorArea == true)
                StopMirrorArea();

        }
        public override void OnFeatureDidStop()
        {
            // After this, OnScreenChanged only raises ScreenChanged and no longer measures.
            m_CurrentStatus = (int)NSSModel.FeatureStatus.kStopped;
        }

        // Screen Changed Handle
        public void OnScreenChanged()
        {
            // Only valid when Status == Running
            if (m_CurrentStatus == (int)NSSModel.FeatureStatus.kRunning)
            {
                // Uses the same screen choice as OnFeatureDidStart, except that with no screens
                // the primary size is used instead of 0 by 0. ScreenChanged is raised after this
                // block whatever the status.
                int width = 0;
                int height = 0;

                if (m_CurrentMode == MirrorMode.kSM_MirrorMode && m_CurrentDisplayID == DisplayID.kSM_MainDisplay)
                {
                    width = SystemInformation.PrimaryMonitorSize.Width;
                    height = SystemInformation.PrimaryMonitorSize.Height;
                }
                else
                {
                    Screen[] screens = Screen.AllScreens;
                    if (screens.Length > 1)
                    {
                        width = screens[1].Bounds.Width;
                        height = screens[1].Bounds.Height;
                    }
                    else
                    {
                        width = SystemInformation.PrimaryMonitorSize.Width;
                        height = SystemInformation.PrimaryMonitorSize.Height;
                    }
                }

                // Only a real change is sent: a stored 1920x1080 and a measured 1280x720 update
                // both fields and call ChangeVideoDimension once, while equal sizes send nothing.
                if ((width != m_iScreenWidth) ||
                    (height != m_iScreenHeight))
                {
                    Console.WriteLine("Resolution Change!");
                    m_iScreenWidth = width;
                    m_iScreenHeight = height;
                    m_nSSServer.ChangeVideoDimension(this, width, height);
                }
            }
            // Send Even to Controller (GUI)
            if (ScreenChanged != null)
                ScreenChanged(this);
        }

        // Private Method
        private void SetDisplayMode2Core()
        {
            // Mirror mode on the main display posts extended false and main true, mirror mode on
            // the second display posts false and false, and extended mode posts true and false for
            // either display. PM_Desktop_Extended is posted before PM_Desktop_MirrorMain.
            bool isMain = true;
bool isExtend = false;
            // Cache the value in case that Client want to change the value after Joiner-host connection 
            if (m_CurrentMode == MirrorMode.kSM_MirrorMode && m_CurrentDisplayID != DisplayID.kSM_MainDisplay)
            {
                isMain = false;
            }
            else if (m_CurrentMode == MirrorMode.kSM_ExtendedMode)
            {
                isExtend = true;
                isMain = false;
            }

NotificationManagerManaged noti = NotificationManagerManaged.defaultNotificationManager();
Dictionary<string, object> notiInfo_ex = new Dictionary<string, object>();
notiInfo_ex.Add("VALUE", isExtend);
noti.PostNotification("PM_Desktop_Extended", notiInfo_ex);

Dictionary<string, object> notiInfo = new Dictionary<string, object>();
notiInfo.Add("VALUE", isMain);
noti.PostNotification("PM_Desktop_MirrorMain", notiInfo);
        }
    }
}
