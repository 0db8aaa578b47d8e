/*
 * Wraps the native player and publishes itself as the shared instance once set up. The constructor
 * configures logging, creates and initializes the player and takes its belongings and command
 * managers. It then logs into the LAN domain, subscribes to domain and scan notifications, and
 * registers a GUI-thread operation executor. Domain login delivers a handle that the probe methods
 * pass back, and scan reports are unpacked into records and forwarded to m_BelongingsScanObserver.
 * Operations without their own executor run on the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PeerMedia;

namespace NSSModel
{
    public class PMSystem
    {
        #region singleton
        /// <summary>
        /// Set only at the end of the constructor and cleared by ReleaseDefaultPMSystem, so
        /// GetDefaultPMSystem returns null before construction finishes or after release; a later
        /// constructor replaces the earlier instance.
        /// </summary>
        private static PMSystem g_PMSystem = null;
        public static PMSystem GetDefaultPMSystem()
        {
            return g_PMSystem;
        }
        public static void ReleaseDefaultPMSystem()
        {
            g_PMSystem = null;
        }
        #endregion



        public PMPlayerManaged m_PMPlayer;
        public BelongingsScanObserver m_BelongingsScanObserver;

        public PeerMedia.BelongingsManagerManaged m_BelongingsManager;
        public PeerMedia.CommandManagerManaged m_CommandManager;
        /// <summary>
        /// Zero until a Login domain status arrives; probing before then passes a zero handle.
        /// </summary>
        public IntPtr m_DomainHandle = (IntPtr)0;

        public Boolean StartScanBelongings()
        {
            m_BelongingsManager.StartScanBelongings();
            return true;
        }

        public void StopScanBelongings()
        {
            m_BelongingsManager.StopScanBelongings();
        }

        public Boolean StartProbeLanDomain()
        {
            m_BelongingsManager.StartProbeDomain(m_DomainHandle);
            return true;
        }

        public void StopProbeLanDomain()
        {
            m_BelongingsManager.StopProbeDomain(m_DomainHandle);
        }

        /// <summary>
        /// Only Login changes state, storing the handle from DOMAINHANDLE; logout, failure and
        /// timeout leave the previous handle in place.
        /// </summary>
        private void OnLanDomainStatusChange(Dictionary<String, Object> theData)
        {
            PMDomainStatus status = (PMDomainStatus)theData["STATE"];
            switch (status)
            {
                case PMDomainStatus.Login:
                    {
                        m_DomainHandle = (IntPtr)theData["DOMAINHANDLE"];
                        break;
                    }
                case PMDomainStatus.Logout:
                    { break; }
                case PMDomainStatus.LoginFail:
                    { break; }
                case PMDomainStatus.Timeout:
                    { break; }
            }
        }

        /// <summary>
        /// Forwards every known scan status to the observer. Only the progress statuses, where
        /// bNoRecord is false, carry a device record to unpack. Unknown statuses return before the
        /// observer is notified.
        /// </summary>
        private void OnBelongingsScanReport(Dictionary<String, Object> theData)
        {
            // Status arrives as a boxed int and is compared against the enum values cast to int.
            int status = (int)theData["Status"];
            Boolean bNoRecord = true;
            switch (status)
            {
                case (int)BelongingsScanStatus.Start:
                    {
                        Console.WriteLine("Domain Scan Start");
                        break;
                    }
                case (int)BelongingsScanStatus.Progress:
                    {
                        bNoRecord = false;
                        break;
                    }
                case (int)BelongingsScanStatus.Stop:
                    {
                        Console.WriteLine("Domain Scan stopped");
                        break;
                    }
                case (int)BelongingsScanStatus.ProbeDomainStart:
                    {
                        Console.WriteLine("Domain probing Start, change UI");
                        break;
                    }
                case (int)BelongingsScanStatus.ProbeDomainInprogress:
                    {
                        Console.WriteLine("Domain probing Inprogress");
                        bNoRecord = false;
                        break;
                    }
                case (int)BelongingsScanStatus.ProbeDomainStop:
                    {
                        Console.WriteLine("Domain probing Stopped, change UI");
                        break;
                    }
                default:
                    return;
            }

            // The observer hears every known status, including those without a record, before any
            // record is built.
            if (m_BelongingsScanObserver != null)
            {
                m_BelongingsScanObserver.OnScanEvent(status);
            }

            if (bNoRecord == true)
            {
                return;
            }

            // Every field is unboxed by exact type, so a missing key or a differently typed value
            // throws.
            BelongingsRecordManaged newRecord = new BelongingsRecordManaged();

            newRecord.m_bValid = true;
            newRecord.m_SupportedFeatures = (UInt32)theData["m_SupportedFeatures"];
            newRecord.m_WantedFeature = (UInt32)theData["m_WantedFeature"];
            newRecord.m_Name = (string)theData["m_Name"];
            newRecord.m_Password = (string)theData["m_Password"];
            newRecord.m_Address = (string)theData["m_Address"];
            newRecord.m_Options = (string)theData["m_Options"];
            newRecord.m_Port = (Int32)theData["m_Port"];
            newRecord.m_DeviceType = (Int32)theData["m_DeviceType"];
            newRecord.m_DiscoveringState = (BelongingsState)theData["m_DiscoveringState"];
            newRecord.m_CommWay = (DiscoveryWay)theData["m_CommWay"];
            newRecord.m_Attr = (Int32)theData["m_Attr"];
            newRecord.m_UIDLength = (Int32)theData["m_UIDLength"];
            newRecord.m_UID = (IntPtr)theData["m_UID"];
            newRecord.m_MACLength = (Int32)theData["m_MACLength"];
            newRecord.m_MAC = (IntPtr)theData["m_MAC"];
            newRecord.jid = (string)theData["jid"];
            newRecord.serverType = (string)theData["serverType"];
            newRecord.xmppSupport = (bool)theData["xmppSupport"];
            newRecord.xfOptions = (int)theData["xfOptions"];
            newRecord.wanIP = (uint)theData["wanIP"];
            // Ports go through Convert.ToUInt16, which accepts any numeric boxed type but throws
            // OverflowException above 65535.
            newRecord.wanAuthPort = Convert.ToUInt16(theData["wanAuthPort"]);
            newRecord.wanAudioPort = Convert.ToUInt16(theData["wanAudioPort"]);
            newRecord.wanVideoPort = Convert.ToUInt16(theData["wanVideoPort"]);
            newRecord.DomainHandle = (IntPtr)theData["DomainHandle"];
            newRecord.m_Version = (UInt32)theData["m_Version"];

            // Discovered records are added and RecordUpdate records are passed to
            // delDiscoverBelongingRecord; records in any other state are dropped.
            if (newRecord.m_DiscoveringState == BelongingsState.Discovered)
            {
                if (m_BelongingsScanObserver != null)
                {
                    m_BelongingsScanObserver.addDiscoverBelongingRecord(newRecord);
                }
            }
            else if (newRecord.m_DiscoveringState == BelongingsState.RecordUpdate)
            {
                if (m_BelongingsScanObserver != null)
                {
                    m_BelongingsScanObserver.delDiscoverBelongingRecord(newRecord);
                }
            }


        }

        //==============================================================================
        String PM_EXECUTOR_GUITHREAD_OP_PROCESSHIDEVENT = "ProcessHIDEvent";

        /// <summary>
        /// Executor callback. Operations that define their own executor are not run here, and
        /// ProcessHIDEvent returns early among them. The others run on the UI dispatcher: with
        /// bWait the call blocks until done, otherwise it is queued. With no Application they are
        /// dropped.
        /// </summary>
        private void OnExecOperation(OperationManaged Operation, Boolean bWait)
        {
            if (Operation.DoesExecutorDef())
            {
                if (Operation.GetOperationName() == PM_EXECUTOR_GUITHREAD_OP_PROCESSHIDEVENT)
                {
                    return;
                }
            }
            else
            {
                if (System.Windows.Application.Current == null)
                    return;

                if (bWait)
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => { Operation.ExecOperation(); }));
                else
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => { Operation.ExecOperation(); }));
            }
        }

        /// <summary>
        /// Logging is configured first, before the player exists. The domain status handler is
        /// registered before LoginDomain so a status posted for that login finds it. Scan
        /// notifications and the executor are hooked up before the instance is published.
        /// </summary>
        public unsafe PMSystem(String LogPath)
        {
            PeerMedia.NotificationManagerManaged notification_manager = PeerMedia.NotificationManagerManaged.defaultNotificationManager();

            if (LogPath != null)
            {
                // Initializing for LOG File
                Dictionary<String, Object> param = new Dictionary<string, Object>();
                param.Add("VALUE", LogPath);
                notification_manager.PostNotification(PMSystemDefines.PM_PLAYER_CONFIG_LOGFILE, param);
            }

            m_PMPlayer = new PMPlayerManaged();
            m_PMPlayer.Init();

            m_PMPlayer.SetHostName(DraveRia.InitWindow.HostName);

            m_BelongingsManager = m_PMPlayer.GetBelongingsManager();
            m_CommandManager = m_PMPlayer.GetCommandManager();


            notification_manager.AddNotification(PMSystemDefines.PM_NOTIFICATION_DOMAIN_STATUS_CHANGE, new PeerMedia.NotificationHandler(OnLanDomainStatusChange));
            m_PMPlayer.LoginDomain(PMSystemDefines.PM_LIVEDOMAIN_LAN, NSSDefaultSetting.LanDomainUserName, NSSDefaultSetting.LanDomainUserPassword, PMSystemDefines.PM_NOTIFICATION_DOMAIN_STATUS_CHANGE);


            notification_manager.AddNotification(PMSystemDefines.PM_NOTIFICATION_BELONGINGS_SCAN_STATUS, new PeerMedia.NotificationHandler(OnBelongingsScanReport));

            String sExecutor = "GUIThreadExecutor";
            OperationManagerManaged operation_manager = OperationManagerManaged.defaultOperationManager();
            operation_manager.RegisterExecutor(sExecutor, new PeerMedia.ExecRequestHandler(OnExecOperation));

            g_PMSystem = this;
        }

        /// <summary>
        /// Formats with String.Format, so literal braces in the format must be doubled, and
        /// forwards the text to the native log with 2 as the first argument.
        /// </summary>
        public static void OutputDebugMessage(String sFotmat, params object[] objects)
        {
            String newOutput = String.Format(sFotmat, objects);
            PeerMedia.WrapperUtil.OutputLog(2, newOutput);
        }
    }
}
