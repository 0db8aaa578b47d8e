using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// The standby window InitWindow opens when Functions.ini sets [Functions] Newi3Standby=1.
    /// It is the StandbyWindow (its name, loading, background mode and the static address and
    /// router it shares) with the new standby pages in place of its layout: UserControlHome with
    /// the device name, network and login code, beside one help page at a time, chosen with the
    /// buttons below them.
    /// </summary>
    public class StandbyWindowNewi3 : StandbyWindow
    {
        private UserControl[] m_Pages;

        public StandbyWindowNewi3()
        {
            UserControl home = new UserControlHome();
            UserControl[] helpPages = { new UserControlWin(), new UserControlMacOS(), new UserControlIos(),
                new UserControlAndroid(), new UserControlHdmi(), new UserControlHelp() };
            String[] helpNames = { "Windows", "macOS", "iOS", "Android", "HDMI",
                GuiService.GetDefaultGuiService().GetLanuageString("HELP", "StandbyWindow", "Help") };
            m_Pages = new UserControl[] { home }.Concat(helpPages).ToArray();

            Grid host = new Grid();
            host.ColumnDefinitions.Add(new ColumnDefinition());
            host.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            host.RowDefinitions.Add(new RowDefinition());
            host.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            host.Children.Add(home);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetRow(buttons, 1);
            Grid.SetColumnSpan(buttons, 2);
            host.Children.Add(buttons);
            for (int i = 0; i < helpPages.Length; i++)
            {
                UserControl page = helpPages[i];
                Grid.SetColumn(page, 1);
                host.Children.Add(page);

                Button button = new Button { Content = helpNames[i], Margin = new Thickness(5), Padding = new Thickness(10, 2, 10, 2) };
                button.Click += (sender, e) => ShowHelpPage(helpPages, page);
                buttons.Children.Add(button);
            }
            ShowHelpPage(helpPages, helpPages[0]);

            // The pages take the place of the StandbyWindow layout; its background stays.
            gdWinContainer.Children.Remove((UIElement)imIDInfo.Parent);
            gdWinContainer.Children.Add(host);
            ShowInfo();
        }

        /// <summary>
        /// The settings windows report whether the soft AP is on; the pages show the network that
        /// StandbyWindow finds for it.
        /// </summary>
        public new void set_softap_status(bool bEnable)
        {
            base.set_softap_status(bEnable);
            ShowInfo();
        }

        /// <summary>
        /// Fills the fields each page exposes: the device name (as StandbyWindow shows it), the
        /// connected network and the login code, with their captions.
        /// </summary>
        private void ShowInfo()
        {
            GuiService gui = GuiService.GetDefaultGuiService();
            String deviceNameTitle = gui.GetLanuageString("DEVICE_NAME", "StandbyWindow", "Device Name:");
            String routerTitle = gui.GetLanuageString("CONNECTED_NETWORK", "StandbyWindow", "Connected Network:");
            String loginCodeTitle = gui.GetLanuageString("LOGIN_CODE", "StandbyWindow", "Login Code:");
            foreach (UserControl page in m_Pages)
            {
                ((Label)page.FindName("imDeviceNameTitle")).Content = deviceNameTitle;
                ((TextBlock)page.FindName("imDeviceName")).Text = "nScreenShareRx " + InitWindow.HostName;
                if (page.FindName("imConnectRouter") is TextBlock router)
                {
                    ((Label)page.FindName("imConnectRouterTitle")).Content = routerTitle;
                    router.Text = m_CurrentConnectRouter;
                    ((Label)page.FindName("imLoginCodeTitle")).Content = loginCodeTitle;
                    ((Label)page.FindName("imLoginCode")).Content = AppSetting.GetDefaultSetting().m_loginCode;
                }
            }
        }

        /// <summary>
        /// Shows the one help page and hides the others, keeping their place.
        /// </summary>
        private static void ShowHelpPage(UserControl[] helpPages, UserControl shown)
        {
            foreach (UserControl page in helpPages)
            {
                bool bHide = page != shown;
                if (page is UserControlWin win)
                    win.OnHidden(bHide);
                else if (page is UserControlAndroid android)
                    android.OnHidden(bHide);
                else if (page is UserControlHdmi hdmi)
                    hdmi.OnHidden(bHide);
                else
                    page.Visibility = bHide ? Visibility.Hidden : Visibility.Visible;
            }
        }
    }
}
