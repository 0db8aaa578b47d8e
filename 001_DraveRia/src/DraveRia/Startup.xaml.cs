/*
 * Splash window shown while the application starts, styled from Position.ini and labelled from
 * Functions.ini in InitWindow.UiFolder. When either file is missing, the matching step returns
 * early and the XAML defaults stay. The constructor runs ChangeLocation, LoadImage and
 * ResetLanguage in that order, and the order matters. A background image in LoadImage turns the
 * border and grid transparent, replacing the Company colour that ChangeLocation set just before.
 * The Loaded handler fetches the default AppSetting, Cancel ends the whole process, and the user
 * drags the borderless window by its base border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TalviVel;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using Newtonsoft.Json;
using NSSModel;
using INIFile;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for Startup.xaml
    /// </summary>
    public partial class Startup : Window
    {
        /// <summary>
        /// Stays null until the window's Loaded event fires.
        /// </summary>
        private AppSetting m_Setting = null;

        public Startup()
        {
            this.InitializeComponent();

            // Applies the shared GlobalFontStyle. FindResource throws if the key cannot be found
            // anywhere up the resource chain.
            object windowFont = this.FindResource("GlobalFontStyle");
            if (windowFont != null)
            {
                this.Style = (Style)windowFont;
            }

            this.ChangeLocation();
            this.LoadImage();
            this.ResetLanguage();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_Setting = AppSetting.GetDefaultSetting();
        }

        /// <summary>
        /// Each Startup flag is an int, and any non-zero value counts as true. Title defaults to 1
        /// (shown) and the others default to 0 (off). Image paths are joined straight onto UiFolder
        /// and parsed as absolute URIs, so a relative UiFolder makes the Uri constructor throw.
        /// </summary>
        public void LoadImage()
        {
            if (File.Exists(InitWindow.UiFolder + @"\Position.ini") == false)
            {
                return;
            }
            Uri uri;
            ImageSource imageSource;
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");
            bool b = false;
            b = Convert.ToBoolean(ini.GetIntValue("Startup", "Logo", 0));
            if (b == true)
            {
                uri = new Uri(InitWindow.UiFolder + @"Company_logo_name.png", UriKind.Absolute);
                imageSource = new BitmapImage(uri);
                imCompanyLogo.Source = imageSource;
            }

            b = Convert.ToBoolean(ini.GetIntValue("Startup", "Background", 0));
            if (b == true)
            {
                uri = new Uri(InitWindow.UiFolder + @"Startup_bg.png", UriKind.Absolute);
                imageSource = new BitmapImage(uri);
                imBackground.Source = imageSource;
                // The window takes the bitmap's size. The fully transparent #00FFFFFF brushes
                // leave the image as the window's only visible surface.
                this.Width = imageSource.Width;
                this.Height = imageSource.Height;
                BrushConverter bc = new BrushConverter();
                this.brBase.BorderBrush = (Brush)bc.ConvertFrom("#00FFFFFF");
                brBase.Background = (Brush)bc.ConvertFrom("#00FFFFFF");
                this.grBase.Background = (Brush)bc.ConvertFrom("#00FFFFFF");

                this.btnCancel.Margin = new Thickness(250, 130, 0, 0);
            }
            b = Convert.ToBoolean(ini.GetIntValue("Startup", "Title", 1));
            if (b == false)
            {
                this.lbProductName.Visibility = System.Windows.Visibility.Hidden;
            }

            b = Convert.ToBoolean(ini.GetIntValue("Startup", "Message", 0));
            if (b == true)
            {
                BrushConverter bc = new BrushConverter();
                // Colour, size and margin are overridden only when Message is enabled; otherwise
                // the XAML values stay.
                this.tbkMsg.Foreground = (Brush)bc.ConvertFrom(ini.GetStrValue("Startup", "MsgFontColor", "#FFFFFFFF"));
                this.tbkMsg.FontSize = ini.GetIntValue("Startup", "MsgFontSize", 12);
                this.tbkMsg.Margin = Utility.String2Thickness(ini.GetStrValue("Startup", "MsgMargin", "0,60,0,0"));
            }
        }

        /// <summary>
        /// Each entry in the Startup section of Functions.ini names a key (defaulting to TITLE,
        /// PRODUCT_NAME and so on). GuiService resolves that key together with the section name and
        /// a literal text. All four lookups share one try block, so the first one that throws
        /// leaves that label and every label after it unchanged.
        /// </summary>
        public void ResetLanguage()
        {
            const string LABEL_LANGUAGE_DESCRIPTION = "Startup";
            if (File.Exists(InitWindow.UiFolder + @"\Functions.ini") == false)
            {
                return;
            }
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Functions.ini");

            try
            {
                this.Title = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(LABEL_LANGUAGE_DESCRIPTION, "WINDOW_TITLE", "TITLE"), LABEL_LANGUAGE_DESCRIPTION, CustomerInfo.m_NssProductionName);
                this.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(LABEL_LANGUAGE_DESCRIPTION, "LABEL_PRODUCT_NAME", "PRODUCT_NAME"), LABEL_LANGUAGE_DESCRIPTION, "ScreenShare");
                this.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(LABEL_LANGUAGE_DESCRIPTION, "LABEL_START_MESSAGE", "START_MESSAGE"), LABEL_LANGUAGE_DESCRIPTION, "Please wait...");
                this.btnCancel.Content = GuiService.GetDefaultGuiService().GetLanuageString(ini.GetStrValue(LABEL_LANGUAGE_DESCRIPTION, "BUTTON_CANCEL", "CANCEL"), LABEL_LANGUAGE_DESCRIPTION, "Cancel");
            }
            catch { }
            ini.Dispose();
            if (File.Exists(InitWindow.UiFolder + @"\Position.ini") == false)
            {
                return;
            }
            TalviVel.GetIniFile pini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");
            try
            {

                this.Title = ini.GetStrValue("Title", "WarningWindow", "");                
                this.Title = this.Title;
            }
            catch { }
            pini.Dispose();
        }
        /// <summary>
        /// Reads the Company section: base colour (default #FFF0F0F0), logo visibility (0 collapses
        /// it), logo size 113x30 and top-left offset (10,4), unless overridden. A bad value, such
        /// as a colour string BrushConverter cannot parse, aborts the remaining settings, but the
        /// catch still lets Dispose run.
        /// </summary>
        public void ChangeLocation()
        {
            if (File.Exists(InitWindow.UiFolder + @"\Position.ini") == false)
            {
                return;
            }
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");

            try
            {
                BrushConverter bc = new BrushConverter();
                String strColor = ini.GetStrValue("Company", "Color", "#FFF0F0F0");
                brBase.Background = (Brush)bc.ConvertFrom(strColor);
                grBase.Background = (Brush)bc.ConvertFrom(strColor);
                
                if (Convert.ToBoolean(ini.GetIntValue("Company", "Visible", 0)))
                {
                    imCompanyLogo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    imCompanyLogo.Visibility = System.Windows.Visibility.Collapsed;
                }

                imCompanyLogo.Height = ini.GetIntValue("Company", "Height", 30);
                imCompanyLogo.Width = ini.GetIntValue("Company", "Width", 113);
                imCompanyLogo.Margin = new Thickness(ini.GetIntValue("Company", "Left", 10), 
                                                    ini.GetIntValue("Company", "Top", 4),0,0);
            }
            catch { }
            ini.Dispose();
        }

        /// <summary>
        /// Environment.Exit ends the whole process with code 0, not just this window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            System.Environment.Exit(0);
        }

        private void brBase_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // DragMove throws unless the left button is down, hence the check. This is what lets
            // the user move the window by its base border.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void brBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs only while resizing is still allowed. It switches the window to NoResize on the
            // first left press and does nothing on later presses. UpdateLayout forces a layout
            // pass with the new mode right away.
            if (e.LeftButton == MouseButtonState.Pressed && this.ResizeMode != ResizeMode.NoResize)
            {
                this.ResizeMode = ResizeMode.NoResize;
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Activate brings the window to the foreground each time it becomes visible.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Activate();
            }
        }
    }
}
