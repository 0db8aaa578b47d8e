/*
 * Runs a borderless, draggable warning dialog whose look and texts come from ini files in
 * InitWindow.UiFolder. The constructor first applies the Company layout from Position.ini, then
 * the Startup images and message style, then the localized texts from Functions.ini. Each step
 * returns early if its ini file is absent, so the XAML defaults stay. Cancel and Try Again both
 * end the whole process. Try Again first posts a message to another window found by its title.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NSS;
using NSSModel;
using TalviVel;

using Application = System.Windows.Forms.Application;
namespace DraveRia
{
    /// <summary>
    /// WarningWindow.xaml 的互動邏輯
    /// </summary>
    public partial class WarningWindow : Window
    {
        /// <summary>
        /// The order matters: LoadImage runs after ChangeLocation, so when the Background flag is
        /// set its transparent brushes replace the Company colour on brBase and grBase.
        /// </summary>
        public WarningWindow()
        {
            InitializeComponent();
            ChangeLocation();
            LoadImage();
            ResetLanguage();
        }

        public void LoadImage()
        {
            if (!File.Exists(InitWindow.UiFolder + @"\Position.ini"))
            {
                return;
            }

            Uri uri;
            ImageSource ims;
            GetIniFile ini = new GetIniFile(InitWindow.UiFolder + @"\Position.ini");
            bool bOK = false;
            // Flags are stored as integers, and Convert.ToBoolean treats any non-zero value as
            // true. A missing key gives 0, so the logo stays off.
            bOK = System.Convert.ToBoolean(ini.GetIntValue("Startup", "Logo", 0));
            if (bOK)
            {
                uri = new Uri(Application.StartupPath + @"\UI\Default\Company_logo_name.png", UriKind.Absolute);
                ims = new BitmapImage(uri);
                imCompanyLogo.Source = ims;
            }

            bOK = System.Convert.ToBoolean(ini.GetIntValue("Startup", "Background", 0));
            if (bOK)
            {
                uri = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"\UI\Default\Startup_bg.png", UriKind.Absolute);
                ims = new BitmapImage(uri);
                imBackground.Source = ims;
                // The window takes the image's size, so the background fills it exactly.
                this.Width = ims.Width;
                this.Height = ims.Height;

                var brushConverter = new BrushConverter();
                // An alpha of 00 makes the border and grid fully transparent, so only the
                // background image shows.
                brBase.BorderBrush = (Brush)brushConverter.ConvertFrom("#00FFFFFF");
                brBase.Background = (Brush)brushConverter.ConvertFrom("#00FFFFFF");
                grBase.Background = (Brush)brushConverter.ConvertFrom("#00FFFFFF");
            }

            // Unlike the other flags, Title defaults to 1. The product label is hidden only when
            // the ini sets it to 0.
            bOK = System.Convert.ToBoolean(ini.GetIntValue("Startup", "Title", 1));
            if (!bOK)
            {
                lbProductName.Visibility = System.Windows.Visibility.Hidden;
            }

            bOK = System.Convert.ToBoolean(ini.GetIntValue("Startup", "Message", 0));
            if (bOK)
            {
                var brushConverter = new BrushConverter();
                // Message styling applies only when the Message flag is non-zero. The defaults are
                // an opaque white colour, size 12 and the margin text "0,60,0,0", which is passed
                // to Utility.String2Thickness.
                tbkMsg.Foreground = (Brush)brushConverter.ConvertFrom(ini.GetStrValue("Startup", "MsgFontColor", "#FFFFFFFF"));
                tbkMsg.FontSize = ini.GetIntValue("Startup", "MsgFontSize", 12);
                tbkMsg.Margin = Utility.String2Thickness(ini.GetStrValue("Startup", "MsgMargin", "0,60,0,0"));
            }
        }

        public void ChangeLocation()
        {
            if (!File.Exists(InitWindow.UiFolder + @"\Position.ini"))
            {
                return;
            }

            GetIniFile ini = new GetIniFile(InitWindow.UiFolder + @"\Position.ini");
            // Any exception, such as an unparsable colour string, is swallowed. Assignments made
            // before it stay, and ini is still disposed below.
            try
            {
                var brushConverter = new BrushConverter();
                // One colour fills both brBase and grBase. The default "#FFF0F0F0" is an opaque
                // light grey.
                string sBlock = ini.GetStrValue("Company", "Color", "#FFF0F0F0");
                brBase.Background = (Brush)brushConverter.ConvertFrom(sBlock);
                grBase.Background = (Brush)brushConverter.ConvertFrom(sBlock);

                if (System.Convert.ToBoolean(ini.GetIntValue("Company", "Visible", 0)))
                {
                    imCompanyLogo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Collapsed, unlike Hidden, frees the logo's layout space.
                    imCompanyLogo.Visibility = System.Windows.Visibility.Collapsed;
                }
                imCompanyLogo.Height = ini.GetIntValue("Company", "Height", 30);
                imCompanyLogo.Width = ini.GetIntValue("Company", "Width", 113);
                // Only left and top come from the ini; right and bottom are 0. With no keys set
                // this gives Thickness(10,4,0,0).
                imCompanyLogo.Margin = new Thickness(ini.GetIntValue("Company", "Left", 10),
                                                     ini.GetIntValue("Company", "Top", 4),
                                                     0, 0);
            }
            catch
            {
            }
            ini.Dispose();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process, not just this window.
            Environment.Exit(0);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            string sHelpFile = Application.StartupPath + @"\TroubleShooting.pdf";
            // If the PDF is missing, the click does nothing.
            if (!File.Exists(sHelpFile))
                return;

            Process.Start(new ProcessStartInfo(sHelpFile));
        }

        private void btnTry_Click(object sender, RoutedEventArgs e)
        {
            Utility.OutputDebugMessage("In");
            // FindWindow is called with a null class name and an exact title. A result above 0
            // means a window was found.
            int nHwnd = Utility.FindWindow(null, "GoShareMonitor#");
            if (nHwnd > 0)
            {
                // PostMessage queues the message without waiting for it to be handled. The process
                // then exits whether or not a window was found.
                Utility.PostMessage(nHwnd, 8193u, 0, 0);
                Utility.OutputDebugMessage("Send recall nScreenShare command!");
            }
            Environment.Exit(0);
        }

        public void ResetLanguage()
        {
            // sPage serves as both the ini section name and the page argument to GetLanuageString.
            string sPage = "WarningWindow";
            if (!File.Exists(InitWindow.UiFolder + @"\Functions.ini"))
                return;

            GetIniFile ini = new GetIniFile(InitWindow.UiFolder + @"\Functions.ini");
            try
            {
                // Each text follows the same path. The ini maps a key to an ID (for example
                // "TITLE" by default), and GetLanuageString receives that ID, the page and a
                // literal text.
                this.Title = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sPage, "WINDOW_TITLE", "TITLE"), sPage, CustomerInfo.m_NssProductionName);
                lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sPage, "LABEL_PRODUCT_NAME", "PRODUCT_NAME"), sPage, "ScreenShare");
                tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sPage, "LABEL_CONNECT_MESSAGE", "CONNECT_MESSAGE"), sPage, "Connection Failed");
                btnHelp.Content = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sPage, "BUTTON_HELP", "HELP"), sPage, "Help");
                btnCancel.Content = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sPage, "BUTTON_CANCEL", "CANCEL"), sPage, "Cancel");
                // The ini key must use this exact three-T spelling, "BUTTTON_TRY", or the default
                // "TRY" is used.
                btnTry.Content = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(sPage, "BUTTTON_TRY", "TRY"), sPage, "Try Again");
            }
            catch
            {
            }
            ini.Dispose();

        }

        private void brBase_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // DragMove is only valid while the left button is down; otherwise it throws an
            // InvalidOperationException.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        private void brBase_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // The first left press switches resizing off and refreshes the layout. Later
                // presses skip this because the mode is already NoResize.
                if (ResizeMode != System.Windows.ResizeMode.NoResize)
                {
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    this.UpdateLayout();
                }
            }
        }
    }
}
