using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Management;
using System.Net;
using System.Net.Sockets;
using PeerMedia;
using NSSModel;

namespace DraveRia
{
	public partial class StandbyWindow : Window, NSSModel.IStandbyWindow
	{
        /// <summary>
        /// The address and network shown on the standby screen. The overlay's information bar and
        /// NSSService (AirView address) read them.
        /// </summary>
        public static string m_CurrentIPAddress = "";
        public static string m_CurrentConnectRouter = "";

        private bool m_bSoftAPEnable = AppSetting.GetDefaultSetting().m_SoftAP_isenable;

		public StandbyWindow()
		{
			InitializeComponent();
            InitLayout();
        }

        #region IStandbyWindow

        bool IStandbyWindow.Show()
        {
            Show();
            return true;
        }

        bool IStandbyWindow.Hide()
        {
            Hide();
            return true;
        }

        bool IStandbyWindow.isActive
        {
            get
            {
                return IsActive;
            }
        }

        #endregion IStandbyWindow

        /// <summary>
        /// Any failure, such as a missing image file, is swallowed, and the window keeps whatever
        /// was set before the failure.
        /// </summary>
        public void InitLayout()
        {
            try
            {
                GuiService gui = GuiService.GetDefaultGuiService();
                imIPLabel.Content = gui.GetLanuageString("IP_ADDRESS", "StandbyWindow", "IP Address:");
                imConnectLabel.Content = gui.GetLanuageString("CONNECTED_NETWORK", "StandbyWindow", "Connected Network:");
                imLoginCodeLabel.Content = gui.GetLanuageString("LOGIN_CODE", "StandbyWindow", "Login Code:");
                // The code senders log in with; the area is collapsed while the login code is off.
                imLoginCode.Content = AppSetting.GetDefaultSetting().m_loginCode;
                imOtherInfoArea.Visibility = AppSetting.GetDefaultSetting().m_codeSwitch == 0 ? Visibility.Collapsed : Visibility.Visible;

                Uri fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Standby_Background.png", UriKind.Absolute);
                ImageSource imgSource = new BitmapImage(fileUri);
                imBackground.Source = imgSource;

                imDeviceName.Content = "nScreenShareRx " + InitWindow.HostName;
                // Display IP
                IPAddress myIpAddr = GetIPAddress();
                // The IP label keeps its XAML content when no usable address is found.
                if (myIpAddr != null)
                {
                    m_CurrentIPAddress = myIpAddr.ToString();
                    imIPAddress.Content = m_CurrentIPAddress;
                }

                // icon
                fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Connect_Icon.png", UriKind.Absolute);
                imgSource = new BitmapImage(fileUri);
                imConnectIcon.Source = imgSource;

                fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\AppDownload_Icon.png", UriKind.Absolute);
                imgSource = new BitmapImage(fileUri);
                imDownloadIcon.Source = imgSource;

                ShowNetwork();
            }
            catch
            {
            }
        }

        /// <summary>
        /// With true the window is shown maximized. With false it is only created: shown minimized
        /// and inactive, then hidden, so that it can own other windows and be shown later.
        /// </summary>
        public void Load(bool bShow)
        {
            Utility.LoadWindow(this, bShow);
        }

        /// <summary>
        /// The overlay passes the conference control mode: 0 basic, 1 annotator, 2 moderator. Only
        /// the one background (Standby_Background.png) is known, so every mode keeps it.
        /// </summary>
        public void SetBackgroundMode(int mode)
        {
        }

        /// <summary>
        /// The settings windows report whether the soft AP is on; the network shown follows.
        /// </summary>
        public void set_softap_status(bool bEnable)
        {
            m_bSoftAPEnable = bEnable;
            ShowNetwork();
        }

        /// <summary>
        /// Shows the network senders join and this PC's address on it: the soft AP while it is on,
        /// otherwise the wired network ("LAN") or the Wi-Fi network. With none found the router is
        /// empty and the address stays as it was.
        /// </summary>
        private void ShowNetwork()
        {
            NetworkMonitor monitor = NetworkMonitor.GetDefaultNetworkMonitor();
            if ((m_bSoftAPEnable && monitor.CheckNetworkStatus_SoftAP())
                || monitor.CheckNetworkStatus_Ethernet() || monitor.CheckNetworkStatus_WiFi())
            {
                m_CurrentConnectRouter = monitor.getRouterName();
                m_CurrentIPAddress = monitor.getLocalIpAddress();
                imIPAddress.Content = m_CurrentIPAddress;
            }
            else
            {
                m_CurrentConnectRouter = "";
            }
            imConnectRouter.Content = m_CurrentConnectRouter;
        }

        /// <summary>
        /// Returns the first IPv4 address of the local host that is not a loopback address and not
        /// link-local in the 169.254.x.x range, or null if there is none.
        /// </summary>
        public static IPAddress GetIPAddress()
        {
            IPAddress[] ips;
            ips = Dns.GetHostAddresses("");
      
            foreach (IPAddress ip in ips)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork &&
                    !IPAddress.IsLoopback(ip) && (ip.ToString().StartsWith("169.254.") == false))
                {
                    return ip;
                }
            }
            return null;
        }



	}
}
