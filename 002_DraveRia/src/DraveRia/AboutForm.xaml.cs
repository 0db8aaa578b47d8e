/*
 * Shows an About window with the assembly version, the current login record's name and address,
 * and contact text that opens a mail client or browser when clicked. The constructor applies the
 * shared font style, wires the mouse and window events, then sets font sizes and localized
 * captions. Loaded positions the contact labels and loads the close image, and every Activated
 * refreshes the version and login values. Clicking the close image only hides the window, so the
 * same instance can be shown again and is refreshed on its next activation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Markup;
using NSSModel;
using PeerMedia;
using TalviVel;
using Wlan;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Win32.SafeHandles;

namespace DraveRia
{
    public partial class AboutForm : Window, IComponentConnector
    {
        public AboutForm()
        {
            InitializeComponent();

            // FindResource searches this window and then the application resources for the shared
            // style, and the cast assumes that resource is a Style.
            object category = this.FindResource("GlobalFontStyle");

            if (category != null)
            {
                this.Style = (Style)category;
            }
            // Activated fires each time the window gains focus, not only on first show, so its
            // handler reruns on every activation.
            this.Activated += new EventHandler(AboutForm_Activated);
            this.Loaded += new RoutedEventHandler(Source_Loaded);
            this.MouseDown += new MouseButtonEventHandler(AboutForm_MouseDown);
            tbWeb.MouseDown += new MouseButtonEventHandler(tbWeb_MouseDown);
            tbWeb.MouseEnter += new MouseEventHandler(tbWeb_MouseEnter);
            tbWeb.MouseLeave += new MouseEventHandler(tbWeb_MouseLeave);
            tbEmail.MouseDown += new MouseButtonEventHandler(tbEmail_MouseDown);
            tbEmail.MouseEnter += new MouseEventHandler(tbEmail_MouseEnter);
            tbEmail.MouseLeave += new MouseEventHandler(tbEmail_MouseLeave);
            imClose.MouseLeftButtonDown += new MouseButtonEventHandler(imClose_MouseLeftButtonDown);

            ChangeFontSize();
            ResetLanguage(); 
        }

        /// <summary>
        /// These fixed sizes override whatever GlobalFontStyle or the markup gave these labels,
        /// because they are assigned after the style is applied.
        /// </summary>
        private void ChangeFontSize()
        {
            lbCompany.FontSize = 36;

            lbProduct.FontSize = 20;
            lbTel.FontSize = 20;
            tbEmail.FontSize = 20;
            tbWeb.FontSize = 20;
            tbAddress.FontSize = 20;
        }

        private void imClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hide rather than Close keeps the window object usable for a later Show.
            this.Hide();
        }
         
        void tbEmail_MouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            this.Cursor = Cursors.Arrow;
        }

        void tbEmail_MouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            // The hand cursor appears only when there is an address to open, while the leave
            // handler resets the cursor to the arrow either way.
            if (tbEmail.Text != string.Empty)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        void tbEmail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (tbEmail.Text != string.Empty)
            {
                try
                {
                    // The mailto: prefix makes the shell pass the address to the default mail
                    // client, and any launch failure, such as having no registered handler, is
                    // swallowed so the click does nothing.
                    System.Diagnostics.Process.Start("mailto:" + tbEmail.Text.ToString());
                }
                catch { }
            }
        }

        void tbWeb_MouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            this.Cursor = Cursors.Arrow;
        }

        void tbWeb_MouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            if (tbWeb.Text != string.Empty)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        void tbWeb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (tbWeb.Text != string.Empty)
            {
                try
                {
                    // The text itself goes to the shell, which opens it with whatever program is
                    // associated with it, typically a browser for a URL.
                    System.Diagnostics.Process.Start(tbWeb.Text.ToString());
                }
                catch { }
            }
        }

        void AboutForm_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove needs the left button held down, which this check ensures, and it lets
                // the window be moved by dragging anywhere the click reaches the window.
                this.DragMove();
            }
        }

        private void Source_Loaded(object sender, RoutedEventArgs e)
        {
            LoadImage();

            try
            {
                // Labels are stacked at a left inset of 17 with top offsets 70, 120, 160, 200, 240
                // and 280, so the larger company line gets a 50-unit gap and the others get 40.
                lbCompany.Margin = new Thickness(17, 70, 0, 0);
                lbProduct.Margin = new Thickness(17, 120, 0, 0);
                lbTel.Margin = new Thickness(17, 160, 0, 0);
                tbEmail.Margin = new Thickness(17, 200, 0, 0);
                tbWeb.Margin = new Thickness(17, 240, 0, 0);
                tbAddress.Margin = new Thickness(17, 280, 0, 0);
            }
            catch
            {
            }
        }

        void AboutForm_Activated(object sender, EventArgs e)
        {
            string sVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lbVersionNum.Content = sVer;
            
            NSSServer nssServer = NSSServer.GetDefaultNSSServer();
            // The login record may be null, and then the adapter name and IP labels keep whatever
            // they showed before.
            BelongingsRecordManaged info = nssServer.GetCurrentLoginRecord();

            AppSetting _setting = AppSetting.GetDefaultSetting();
            
            if (info != null)
            {
                lbSSIDName.Content = info.m_Name.ToString();
                lbIPAddress.Content = info.m_Address.ToString();
            }
            
            // Height is forced to 150 on every activation, overriding any size from the markup or
            // from an earlier resize.
            this.Height = 150;
        }

        public void ResetLanguage()
        {
            //Place Logic in here to control controls on GUI
            String WindowName = "AboutForm";

            // Without Functions.ini the method returns before Position.ini is read, so the title
            // also stays as the markup set it.
            if (File.Exists(InitWindow.UiFolder + "\\Functions.ini") == false)
            {
                return;
            }

            GetIniFile FunctionIniFile = new GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            try
            {
                // Each caption is resolved in two steps: Functions.ini maps a setting in the
                // AboutForm section to a language key, with a default such as TITLE, and then the
                // language file is searched for that key under the same section, falling back to
                // the English text given here. If no GuiService has been constructed, the call
                // throws and the catch leaves this and the remaining captions unchanged.
                Title = GuiService.GetDefaultGuiService().GetLanuageString(FunctionIniFile.GetStrValue(WindowName, "WINDOW_TITLE", "TITLE"), WindowName, CustomerInfo.m_NssProductionName);
                lbSSID.Content = GuiService.GetDefaultGuiService().GetLanuageString(FunctionIniFile.GetStrValue(WindowName, "LABEL_SSID", "SSID"), WindowName, "Adapter name :");
                lbIPAddr.Content = GuiService.GetDefaultGuiService().GetLanuageString(FunctionIniFile.GetStrValue(WindowName, "LABEL_IPADDR", "IPADDR"), WindowName, "IP Address :");
                lbRadioBand.Content = GuiService.GetDefaultGuiService().GetLanuageString(FunctionIniFile.GetStrValue(WindowName, "LABEL_RADIO_BAND", "RADIO_BAND"), WindowName, "Radio Band :");
                lbVersion.Content = GuiService.GetDefaultGuiService().GetLanuageString(FunctionIniFile.GetStrValue(WindowName, "LABEL_VERSION", "VERSION"), WindowName, "Version :");
            }
            catch
            {
            }
            FunctionIniFile.Dispose();

            if (File.Exists(InitWindow.UiFolder + "\\Position.ini") == false)
            {
                return;
            }

            GetIniFile PositionIniFile = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");

            try
            {
                // A Position.ini title replaces the localized title set above; when the entry is
                // absent, the default passed here is used instead.
                Title = PositionIniFile.GetStrValue("Title", "AboutWindow", "");
                this.Title = Title;
            }
            catch
            {
            }

            PositionIniFile.Dispose();
        }


        public void LoadImage()
        {
            try
            {
                System.Uri uri = new System.Uri(InitWindow.UiFolder + "Buttons\\Exit.png", System.UriKind.Absolute);
                ImageSource btnHangUp_Mute = new BitmapImage(uri);
                imClose.Source = btnHangUp_Mute;
            }
            catch (Exception error)
            {
                // The failure is logged and swallowed, which leaves the close control without an
                // image, but its click handler still hides the window.
                PMSystem.OutputDebugMessage("LoadImage failed - {0}", error.Message);
            }
        }
    }
}
