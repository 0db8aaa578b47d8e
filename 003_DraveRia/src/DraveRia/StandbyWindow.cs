using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Management;
using System.Net;
using System.Net.Sockets;
using IxroVo;
using NSSModel;

namespace DraveRia
{
	public partial class StandbyWindow : Window, NSSModel.IStandbyWindow
	{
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
                Uri fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Standby_Background.png", UriKind.Absolute);
                ImageSource imgSource = new BitmapImage(fileUri);
                imBackground.Source = imgSource;

                imDeviceName.Content = "nScreenShareRx " + InitWindow.HostName;
                // Display IP
                IPAddress myIpAddr = GetIPAddress();
                // The IP label keeps its XAML content when no usable address is found.
                if (myIpAddr != null)
                    imIPAddress.Content = myIpAddr.ToString();

                // icon
                fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Connect_Icon.png", UriKind.Absolute);
                imgSource = new BitmapImage(fileUri);
                imConnectIcon.Source = imgSource;

                fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\AppDownload_Icon.png", UriKind.Absolute);
                imgSource = new BitmapImage(fileUri);
                imDownloadIcon.Source = imgSource;
            }
            catch
            {
            }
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
