/*
 * Switches video decoding between QuickSync and ffmpeg, runs a helper annotator process, confirms
 * window exit, and writes status updates from the player into per-view text boxes. Both the toggle
 * command and EnableQuickSync read the decoder capability and render type from the property
 * manager. They post the chosen decoder name as a notification and keep m_bEnableQuickSync and the
 * OSD label in step. The property-change handlers re-run EnableQuickSync(true) when hardware
 * decoding is on in settings. AnnotatorController launches the annotator executable and polls with
 * a DispatcherTimer until the process appears, then shows it, while ExecSelfOperation moves status
 * updates onto the UI thread before touching controls.
 */
using NSSModel;
using PeerMedia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

namespace DraveRia
{
    /// <summary>
    /// OverlayWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OverlayWindow : System.Windows.Window, IPMOperationExecutor
    {
        /// <summary>
        /// Runs when the QuickSync capability property changes; with hardware decoding enabled in
        /// settings it retries switching QuickSync on, which only takes effect if QuickSync is off
        /// and the current values now allow it.
        /// </summary>
        private void OnHasQuickSyncPropertyChanged(object oldValue, object NewValue)
        {
            bool oldState = (bool)oldValue;
            bool newState = (bool)NewValue;
            if (AppSetting.GetDefaultSetting().m_bHardwareDecodeEnable == true)
                EnableQuickSync(AppSetting.GetDefaultSetting().m_bHardwareDecodeEnable);
        }

        /// <summary>
        /// Same retry as the capability handler, for render type changes; EnableQuickSync(true)
        /// returns unchanged when QuickSync is already on, so this call can only switch it on.
        /// </summary>
        private void OnRenderTypePropertyChanged(object oldValue, object NewValue)
        {
            int oldState = (int)oldValue;
            int newState = (int)NewValue;

            if (AppSetting.GetDefaultSetting().m_bHardwareDecodeEnable == true)
                EnableQuickSync(AppSetting.GetDefaultSetting().m_bHardwareDecodeEnable);
        }
        /// <summary>
        /// Command handler that flips QuickSync. Turning it on needs HasQS264 true and render type
        /// 0, while turning it off needs no check. Unlike EnableQuickSync, an unsupported request
        /// shows a localized warning instead of returning silently.
        /// </summary>
        private void scToggleQuickSync(object sender, ExecutedRoutedEventArgs e)
        {
            PropertyManagerManaged propertyManager = PropertyManagerManaged.defaultPropertyManager();
            // The defaults are boxed so the casts below see false and 0 when GetProperty leaves
            // the reference unchanged; the unboxing casts need the property values to be exactly
            // bool and int.
            Object hasIntelQSPro = (Object)false;
            propertyManager.GetProperty("PM_Property_Decoder_HasQS264", ref hasIntelQSPro);
            Object renderType = (Object)0;
            propertyManager.GetProperty("PM_Property_RenderType", ref renderType);


            if (m_bEnableQuickSync == false) // QuickSync disable
            {
                // Example: HasQS264 true but render type 1 still fails this test and shows the
                // warning.
                if ((bool)hasIntelQSPro == false || (int)renderType != 0)
                {
                    System.Windows.MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_NOT_SUPPORT_QUICKSYNC", "OverlayWindow", "QuickSync not support"),
                           GuiService.GetDefaultGuiService().GetLanuageString("WARNING", "OverlayWindow", "Warning"));
                    return;
                }
            }


            // After the guard above, this branch is reached exactly when QuickSync is off and
            // supported.
            if ((m_bEnableQuickSync == false) && // QuickSync disable
                ((bool)hasIntelQSPro == true) && ((int)renderType == 0))  // Check Target support QuickSync, in this case can enable 
            {
                Dictionary<String, Object> param = new Dictionary<string, Object>();
                NotificationManagerManaged notification_manager = NotificationManagerManaged.defaultNotificationManager();
                param.Add("VALUE", "Video_Decoder_QuickSync");
                // The decoder is chosen by name through a notification; the flag and label change
                // right after posting, without waiting for any reply.
                notification_manager.PostNotification("PM_VSC_VSVideoDecoder_Name", param);
                m_bEnableQuickSync = true;
                imOSDBarHWDecodeStatus.Content = "Enable";
            }
            else if (m_bEnableQuickSync == true) // Disable QuickSync
            {
                Dictionary<String, Object> param = new Dictionary<string, Object>();
                NotificationManagerManaged notification_manager = NotificationManagerManaged.defaultNotificationManager();
                param.Add("VALUE", "Video_Decoder_ffmpeg");
                notification_manager.PostNotification("PM_VSC_VSVideoDecoder_Name", param);
                m_bEnableQuickSync = false;
                imOSDBarHWDecodeStatus.Content = "Disable";
            }
        }
        /// <summary>
        /// Sets QuickSync to the requested state without prompting the user, so property handlers
        /// can call it. It returns early when enabling is unsupported or the state already matches,
        /// so repeated calls post no duplicate notifications.
        /// </summary>
        private void EnableQuickSync(bool enable)
        {
            PropertyManagerManaged propertyManager = PropertyManagerManaged.defaultPropertyManager();
            Object hasIntelQSPro = (Object)false;
            propertyManager.GetProperty("PM_Property_Decoder_HasQS264", ref hasIntelQSPro);
            Object renderType = (Object)0;
            propertyManager.GetProperty("PM_Property_RenderType", ref renderType);


            if ((enable == true) && (m_bEnableQuickSync == false)) // QuickSync disable
            {
                if ((bool)hasIntelQSPro == false || (int)renderType != 0)
                {
                    return;
                }
            }

            // Skips posting when nothing would change, e.g. enable false while already off.
            if (enable == m_bEnableQuickSync)
                return;

            if (enable == true &&
                ((bool)hasIntelQSPro == true) && ((int)renderType == 0))  // Check Target support QuickSync, in this case can enable 
            {
                Dictionary<String, Object> param = new Dictionary<string, Object>();
                NotificationManagerManaged notification_manager = NotificationManagerManaged.defaultNotificationManager();
                param.Add("VALUE", "Video_Decoder_QuickSync");
                notification_manager.PostNotification("PM_VSC_VSVideoDecoder_Name", param);
                m_bEnableQuickSync = true;
                imOSDBarHWDecodeStatus.Content = "Enable";
            }
            else if (enable == false) // Disable QuickSync
            {
                Dictionary<String, Object> param = new Dictionary<string, Object>();
                NotificationManagerManaged notification_manager = NotificationManagerManaged.defaultNotificationManager();
                param.Add("VALUE", "Video_Decoder_ffmpeg");
                notification_manager.PostNotification("PM_VSC_VSVideoDecoder_Name", param);
                m_bEnableQuickSync = false;
                imOSDBarHWDecodeStatus.Content = "Disable";
            }
        }

        /// <summary>
        /// Asks for exit confirmation. Yes kills every process named CivetWeb32 and then this
        /// process itself, so no further closing logic runs. No cancels the close, and any other
        /// result lets the window close normally.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            MessageWindow window = new MessageWindow();
            MessageWindow.CustomMessageResult res = window.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("CLOSE", "HotKey", "Are you sure you want to exit?"), MessageWindow.TextBoxAlignment.Center, MessageWindow.CustomMessageCondition.Full);
            switch (res)
            {
                case MessageWindow.CustomMessageResult.Yes:
                    {
                        foreach (Process proc in Process.GetProcessesByName("CivetWeb32"))
                        {
                            proc.Kill();
                        }
                        PMSystem.OutputDebugMessage("Exit");
                        Process.GetCurrentProcess().Kill();
                    }
                    break;
                case MessageWindow.CustomMessageResult.No: e.Cancel = true; break;
            }
        }

        public static RoutedCommand scShowFPSCommand = new RoutedCommand();
        public static RoutedCommand scTestQuickSync = new RoutedCommand();

        /// <summary>
        /// Finds, launches and shows a helper process named mName under the startup directory.
        /// mType picks how it is shown: true sends a message over a loopback socket, false hands
        /// the process to OverlayWindow.HandleRunningInstance.
        /// </summary>
        private class AnnotatorController
        {
            private bool mType;
            private string mName = "PMAnnotator";
            private string mPath = "\\Annotator";
            private string mProcessPath = "";

            private Process AnnotatorProcess;

            /// <summary>
            /// Polls for the launched process: m_StartAnnotatorIndex counts ticks up to
            /// m_StartAnnotatorCount, and m_StartAnnotatorTime is the tick interval in seconds.
            /// </summary>
            private DispatcherTimer m_StartAnnotatorTimer;
            private int m_StartAnnotatorIndex = 1;
            private int m_StartAnnotatorCount = 5;
            private int m_StartAnnotatorTime = 2;

            public AnnotatorController(bool type, string path, string name)
            {
                mType = type;
                mPath = path;
                mName = name;
                // Example: startup path D with path \Annotator and name PMAnnotator gives
                // D\Annotator\PMAnnotator.exe; path must begin with a backslash because no
                // separator is inserted before it.
                mProcessPath = System.Windows.Forms.Application.StartupPath + mPath + "\\" + mName + ".exe";
            }

            /// <summary>
            /// Stores the first process with the name in AnnotatorProcess and reports whether one
            /// was found; GetProcessesByName already filters by name, so the first entry matches.
            /// </summary>
            private Boolean Find()
            {
                Boolean flag = false;

                Process[] plist = Process.GetProcessesByName(mName);

                foreach (Process theProcess in plist)
                {
                    if (theProcess.ProcessName == mName)
                    {
                        this.AnnotatorProcess = theProcess;
                        flag = true;
                        break;
                    }
                }
                return flag;
            }

            /// <summary>
            /// Returns true only when the process is already running. After a launch it returns
            /// false and leaves the timer to show the window once the process appears. A missing
            /// executable shows a warning and starts no timer.
            /// </summary>
            public Boolean Start()
            {
                Boolean flag = false;
                if (Find())
                {
                    flag = true;
                }
                else
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    Process[] plist = Process.GetProcessesByName(mName);
                    info.FileName = mProcessPath;
                    // If a process with the name appeared since Find, no second copy is launched,
                    // but the timer still starts so it gets picked up.
                    if (plist.Length == 0)
                    {
                        if (File.Exists(info.FileName))
                        {
                            Process.Start(info);
                        }
                        else
                        {
                            String msg1 = GuiService.GetDefaultGuiService().GetLanuageString("WARNING", "OverlayWindow", "Warning");
                            String msg2 = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ANNOTATOR_UNAVAILABLE", "OverlayWindow", "Annotator.exe is not available");
                            String msg3 = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ANNOTATOR_RUNNING", "OverlayWindow", "nnotator.exe is running");
                            System.Windows.MessageBox.Show(msg2, msg1);
                            return flag;
                        }
                    }

                    // Replacing an active timer keeps a single poller; m_StartAnnotatorIndex is
                    // not reset here, so the new timer continues the old count.
                    if (m_StartAnnotatorTimer != null)
                    {
                        m_StartAnnotatorTimer.Stop();
                        m_StartAnnotatorTimer = null;
                    }
                    m_StartAnnotatorTimer = new DispatcherTimer();
                    m_StartAnnotatorTimer.Tick += new EventHandler(Start_Timeout);
                    m_StartAnnotatorTimer.Interval = new TimeSpan(0, 0, m_StartAnnotatorTime);
                    m_StartAnnotatorTimer.Start();

                }
                return flag;
            }

            public Boolean Stop()
            {
                Boolean flag = false;
                return flag;
            }

            /// <summary>
            /// Returns false when the process isn't running. For mType false, success only means
            /// the process was passed on.
            /// </summary>
            public Boolean Show()
            {
                Boolean flag = false;
                if (Find())
                {
                    if (mType == true)
                    {
                        flag = Show_i3();
                    }
                    else
                    {
                        if (this.AnnotatorProcess != null)
                        {
                            OverlayWindow.HandleRunningInstance(this.AnnotatorProcess);
                            flag = true;
                        }
                    }
                }
                return flag;
            }

            private Boolean Show_i3()
            {
                try
                {
                    Dns.GetHostEntry("localhost");
                    IPAddress loopbackAddress = IPAddress.Parse("127.0.0.1");
                    IPEndPoint remoteEP = new IPEndPoint(loopbackAddress, 6002);

                    Socket s = new Socket(loopbackAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    s.Connect(remoteEP);
                    String msg = "{\"data\":\"{\\\"action\\\":\\\"switch_to_pen\\\"}\",\"type\":\"message\"}\f";
                    Byte[] b = Encoding.UTF8.GetBytes(msg);
                    int i = s.Send(b);

                    s.Shutdown(SocketShutdown.Both);
                    s.Close();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// With index starting at 1, count 5 and a 2-second interval, the ticks at 2, 4, 6 and
            /// 8 seconds look for the process and the tick at 10 seconds gives up. A successful
            /// find shows the window and stops early. Stopping resets the index for the next
            /// launch.
            /// </summary>
            private void Start_Timeout(Object sender, EventArgs e)
            {
                bool stop = false;
                m_StartAnnotatorIndex++;
                if (m_StartAnnotatorIndex > m_StartAnnotatorCount)
                {
                    stop = true;
                }
                else
                {
                    if (Find() == true)
                    {
                        Show();
                        stop = true;
                    }
                }
                if (stop == true)
                {
                    m_StartAnnotatorIndex = 1;
                    m_StartAnnotatorTimer.Stop();
                    m_StartAnnotatorTimer = null;
                }
            }
        }


        #region IPMOperationExecutor interface

        /// <summary>
        /// Runs no operation and reports false for each one.
        /// </summary>
        Boolean IPMOperationExecutor.ExecOperation(OperationManaged Operation, Boolean bWait)
        {
            return false;
        }

        /// <summary>
        /// Handles only PM_OP_StatusInfo_Update; any other name is ignored but still returns true.
        /// It returns false only when there is no WPF Application.
        /// </summary>
        Boolean IPMOperationExecutor.ExecSelfOperation(String OperationName, Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            Boolean bReturn = true;

            if (System.Windows.Application.Current == null)
                return false;

            // Invoke blocks until the lambda finishes on the UI thread, where the text boxes must
            // be touched. An exception inside it, such as a missing key or a wrongly typed value,
            // propagates to the caller.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
           {
               if (OperationName == "PM_OP_StatusInfo_Update")
               {
                   // Each unboxing cast needs the exact stored type, e.g. FPS must be a boxed
                   // float; RTT is logged but not displayed.
                   uint DisplayViewID = (uint)InData["DisplayViewID"];
                   float fFPS = (float)InData["FPS"];
                   float fBPS = (float)InData["BPS"];
                   float fFPSMax = (float)InData["FPS_MAX"];
                   float fBPSMax = (float)InData["BPS_MAX"];
                   int rssi_dB = (int)InData["RSSI_dB"];
                   int rssi_percent = (int)InData["RSSI_Percent"];
                   float nRTT = (float)InData["RTT"];

                   NSSModel.PMSystem.OutputDebugMessage("OP_StatusInfo_Update ViewID= {0} FPS = {1} BPS = {2} FPS MAX = {3} BPS MAX = {4} RSSI_dB = {5} RSSI_Percent = {6} RTT = {7}\n", DisplayViewID, fFPS, fBPS, fFPSMax, fBPSMax, rssi_dB, rssi_percent, nRTT);
                   // Only the first border whose view ID matches is updated; if it has no element
                   // named StatusInfo, the loop ends without writing.
                   foreach (KeyValuePair<System.Windows.Controls.Border, NSInformViewInformManaged> entry in m_dicViewBorders)
                   {
                       if (entry.Value.ID == DisplayViewID)
                       {
                           System.Windows.Controls.TextBox textBox = (System.Windows.Controls.TextBox)entry.Key.FindName("StatusInfo");
                           if (textBox == null)
                               break;

                           // Example: FPS 30, BPS 4.5, FPS_MAX 60, BPS_MAX 8 and RSSI 80 and -50
                           // give the lines FPS : 30, BPS : 4.5Mb, FPS_MAX : 60, BPS_MAX : 8Mb and
                           // RSSI : 80% / -50dB.
                           textBox.Text = "FPS : " + fFPS + "\r\nBPS : " + fBPS + "Mb\r\nFPS_MAX : " + fFPSMax + "\r\nBPS_MAX : " + fBPSMax + "Mb\r\nRSSI : " + rssi_percent + "% / " + rssi_dB + "dB\r\n";
                           break;
                       }
                   }
               }
           }));


            return bReturn;
        }

        /// <summary>
        /// Accepts every binding removal, like SetOperation below, without keeping any record.
        /// </summary>
        Boolean IPMOperationExecutor.RemoveOperation(UInt32 BindindID)
        {
            return true;
        }

        Boolean IPMOperationExecutor.SetOperation(OperationManaged Operation, UInt32 BindindID)
        {
            return true;
        }
        #endregion

    }
}
