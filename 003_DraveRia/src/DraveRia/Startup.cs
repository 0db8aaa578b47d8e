/*
 * A startup window whose look and text come from two optional ini files in the UI folder:
 * Position.ini sets colours, logo placement, the background image and message styling, and
 * Functions.ini names the keys used to look up localized strings. The constructor runs
 * ChangeLocation, LoadImage and ResetLanguage in that order. When a file is missing, its step
 * returns early and the XAML defaults stay. Ctrl+Alt+D flips the debug flag in the shared
 * AppSetting, Cancel ends the process, and dragging the border moves the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using NSSModel;
using PeerMedia;
using System.IO;
using TalviVel;
using System;

namespace DraveRia
{
	public partial class Startup : Window
	{
        /// <summary>
        /// Assigned in Window_Loaded; the debug command handler reads and writes it.
        /// </summary>
        AppSetting m_Setting;

		public Startup()
		{
            this.InitializeComponent();
            // ChangeLocation comes before LoadImage because LoadImage, when Background is on,
            // overwrites the brBase and grBase backgrounds that ChangeLocation sets.
            ChangeLocation();
            LoadImage();

            ResetLanguage();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_Setting = AppSetting.GetDefaultSetting();

            // DebugMode
            scDebugModeCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Alt));
            // Ties the command, and so its Ctrl+Alt+D gesture, to scDebugMode for this window.
            this.CommandBindings.Add(new CommandBinding(scDebugModeCommand, scDebugMode));
        }

        private void scDebugMode(object sender, ExecutedRoutedEventArgs e)
        {
            // Both messages describe the same transition, one built from the value before the flip
            // and one from the value after it.
            PMSystem.OutputDebugMessage("DebugMode: {0} -> {1}", m_Setting.m_bDebug, !m_Setting.m_bDebug);

            m_Setting.m_bDebug = !m_Setting.m_bDebug;

            PMSystem.OutputDebugMessage("DebugMode: {0} -> {1}", !m_Setting.m_bDebug, m_Setting.m_bDebug);
        }

        /// <summary>
        /// Each flag is an int read through Convert.ToBoolean, so 0 means off and any other value
        /// means on; the defaults leave the logo, background and message off and the title shown.
        /// </summary>
        public void LoadImage()
        {
            // check position.ini file.
            if( !File.Exists(InitWindow.UiFolder + @"\Position.ini") )
                return;

            Uri fileUri = null;
            ImageSource imgSource = null;

            GetIniFile IniFile = new GetIniFile(InitWindow.UiFolder + @"\Position.ini");

            bool bShow = false;

            // Logo 
            bShow = Convert.ToBoolean(IniFile.GetIntValue("Startup", "Logo", 0));
            if (bShow)
            {
                fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Company_logo_name.png", UriKind.Absolute);
                imgSource = new BitmapImage(fileUri);
                imCompanyLogo.Source = imgSource;
            }

            // Background
            bShow = Convert.ToBoolean(IniFile.GetIntValue("Startup", "Background", 0));
            if (bShow)
            {
                fileUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Startup_bg.png", UriKind.Absolute);
                imgSource = new BitmapImage(fileUri);
                imBackground.Source = imgSource;

                // The window takes the bitmap's size in device-independent units, so it matches
                // the image.
                Width = imgSource.Width;
                Height = imgSource.Height;

                BrushConverter brsCvr = new System.Windows.Media.BrushConverter();
                // Alpha 00 makes these fully transparent, so only the background image shows.
                brBase.BorderBrush = (Brush)brsCvr.ConvertFrom("#00FFFFFF");
                brBase.Background = (Brush)brsCvr.ConvertFrom("#00FFFFFF");
                grBase.Background = (Brush)brsCvr.ConvertFrom("#00FFFFFF");

                // Moves the cancel button to a fixed offset of 250,130 from the top left for the
                // image layout.
                btnCancel.Margin = new Thickness(250, 130, 0, 0);
            }

            // Title
            bShow = Convert.ToBoolean(IniFile.GetIntValue("Startup", "Title", 1));
            // Only an explicit Title=0 hides the product name; Hidden keeps the space it takes in
            // the layout.
            if (!bShow)
            {
                lbProductName.Visibility = Visibility.Hidden;
            }

            // Message
            bShow = Convert.ToBoolean(IniFile.GetIntValue("Startup", "Message", 0));
            if (bShow)
            {
                BrushConverter brsCvr = new System.Windows.Media.BrushConverter();
                // The colour string is parsed by BrushConverter, and nothing in this method
                // catches a string it cannot parse.
                tbkMsg.Foreground = (Brush)brsCvr.ConvertFrom(IniFile.GetStrValue("Startup", "MsgFontColor", "#FFFFFFFF"));
                tbkMsg.FontSize = IniFile.GetIntValue("Startup", "MsgFontSize", 12);
                tbkMsg.Margin = Utility.String2Thickness(IniFile.GetStrValue("Startup", "MsgMargin", "0,60,0,0"));
            }
        }

        public void ResetLanguage()
        {
            // Two lookups are chained: Functions.ini gives the key name, for example WINDOW_TITLE
            // falls back to "TITLE", and GuiService then translates that key in section Startup,
            // falling back to the given text.
            string strSection = "Startup";

            // check Functions.ini file.
            if( !File.Exists(InitWindow.UiFolder + @"\Functions.ini") )
                return;

            GetIniFile IniFile = new GetIniFile(InitWindow.UiFolder + @"\Functions.ini");
            
            try
            {
                Title = GuiService.GetDefaultGuiService().GetLanuageString(IniFile.GetStrValue(strSection, "WINDOW_TITLE", "TITLE"),
                    strSection, CustomerInfo.m_NssProductionName);

                lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString(IniFile.GetStrValue(strSection, "LABEL_PRODUCT_NAME", "PRODUCT_NAME"),
                    strSection, "ScreenShare");

                tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString(IniFile.GetStrValue(strSection, "LABEL_START_MESSAGE", "START_MESSAGE"),
                    strSection, "Please wait...");

                btnCancel.Content = GuiService.GetDefaultGuiService().GetLanuageString(IniFile.GetStrValue(strSection, "BUTTON_CANCEL", "CANCEL"),
                    strSection, "Cancel");
            }
            catch
            {
            }

            // Reached even when a lookup throws, because the catch above swallows the exception.
            IniFile.Dispose();
        }
        
        public void ChangeLocation()
        {
            // check position.ini file.
            if( !File.Exists(InitWindow.UiFolder + @"\Position.ini") )
                return;

            GetIniFile IniFile = new GetIniFile(InitWindow.UiFolder + @"\Position.ini");

            try
            {
                // Color
                BrushConverter brsCvr = new System.Windows.Media.BrushConverter();
                // One colour, light grey by default, fills both the border and the grid.
                string eColor = IniFile.GetStrValue("Company", "Color", "#FFF0F0F0");
                brBase.Background = (Brush)brsCvr.ConvertFrom(eColor);
                grBase.Background = (Brush)brsCvr.ConvertFrom(eColor);

                // Company Logo
                if (Convert.ToBoolean(IniFile.GetIntValue("Company", "Visible", 0)))
                {
                    imCompanyLogo.Visibility = Visibility.Visible;
                }
                else
                {
                    imCompanyLogo.Visibility = Visibility.Collapsed;
                }

                // Defaults give a 113 by 30 logo placed 10 from the left and 4 from the top.
                imCompanyLogo.Height = IniFile.GetIntValue("Company", "Height", 30);
                imCompanyLogo.Width = IniFile.GetIntValue("Company", "Width", 113);
                imCompanyLogo.Margin = new Thickness(IniFile.GetIntValue("Company", "Left", 10),
                    IniFile.GetIntValue("Company", "Top", 4), 0, 0);
            }
            catch
            {
            }

            IniFile.Dispose();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process at once with exit code 0, without closing the window first.
            Environment.Exit(0);
        }

        private void brBase_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove only starts while the left button is down, and it moves the window
                // until the button is released.
                DragMove();
            }
        }

        // for Active Window State
        private void brBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The first left press sets NoResize; later presses find it already set and skip
                // the layout update.
                if (this.ResizeMode != ResizeMode.NoResize)
                {
                    this.ResizeMode = ResizeMode.NoResize;
                    this.UpdateLayout();
                }
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on hide as well, so the check limits activation to the window
            // becoming visible.
            if (this.Visibility == Visibility.Visible)
            {
                Activate();
            }
        }

        #region Shortcut Command Key

        // debug mode
        public static RoutedCommand scDebugModeCommand = new RoutedCommand();

        #endregion Shortcut Command Key

    }
}
