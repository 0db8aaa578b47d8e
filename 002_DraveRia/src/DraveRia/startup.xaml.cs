/*
 * Startup window, skinned from ini files. The constructor applies layout colors, then optional
 * images, then localized text. The order matters: LoadImage can overwrite the background brushes
 * that ChangeLocation sets. The window can be dragged by its border, is made non-resizable on the
 * first left click, and brings itself to the front whenever it turns visible. Cancel ends the
 * whole process.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scale;
using System.Windows.Media;
using System.ServiceModel;
using System.Windows.Media.Imaging;
using TalviVel;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// Startup.xaml 的互動邏輯
    /// </summary>
    public partial class Startup : Window
    {
        /// <summary>
        /// Filled only in Window_Loaded, so it is null while the constructor runs.
        /// </summary>
        AppSetting m_Setting;
        public Startup()
        {
            InitializeComponent();
            
            System.Windows.Style globalstyle;
            // FindResource throws when the key is missing, so the null check only covers a
            // resource that exists but is null.
            object obj = this.FindResource("GlobalFontStyle");
            if (obj != null)
            {
                globalstyle = (System.Windows.Style)obj;
                this.Style = globalstyle;
            }

            // Must come before LoadImage: with Background=1, LoadImage replaces these base brushes
            // with transparent ones.
            ChangeLocation();
            LoadImage();
            ResetLanguage();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetched on Loaded, after the constructor has finished.
            m_Setting = AppSetting.GetDefaultSetting();
        }

        public void LoadImage()
        {
            // With no Position.ini the XAML defaults stay and no image is loaded.
            if (!File.Exists(InitWindow.UiFolder + "\\Position.ini"))
            {
                return;
            }
            GetIniFile iniFileSetting = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");

            Uri uri;
            BitmapImage bitmapImage;
            bool TorF = false;

            // Convert.ToBoolean turns any nonzero int into true, so Logo=2 enables the logo just
            // like Logo=1.
            TorF = Convert.ToBoolean(iniFileSetting.GetIntValue("Startup", "Logo", 0));
            if (TorF)
            {
                uri = new Uri(InitWindow.UiFolder + "Company_logo_name.png", UriKind.Absolute);
                bitmapImage = new BitmapImage(uri);
                imCompanyLogo.Source = bitmapImage;
            }

            TorF = Convert.ToBoolean(iniFileSetting.GetIntValue("Startup", "Background", 0));
            if (TorF)
            {
                uri = new Uri(InitWindow.UiFolder + "Startup_bg.png", UriKind.Absolute);
                bitmapImage = new BitmapImage(uri);
                imBackground.Source = bitmapImage;
                // The window takes the bitmap's size in device-independent units.
                this.Width = bitmapImage.Width;
                this.Height = bitmapImage.Height;

                BrushConverter ToBrush = new BrushConverter();

                // #00FFFFFF has alpha 0, so the border and grid become fully transparent and the
                // image shows through.
                brBase.BorderBrush = (Brush)ToBrush.ConvertFrom("#00FFFFFF");
                brBase.Background = (Brush)ToBrush.ConvertFrom("#00FFFFFF");
                grBase.Background = (Brush)ToBrush.ConvertFrom("#00FFFFFF");
                btnCancel.Margin = new Thickness(250, 130, 0, 0);
            }

            // The third argument here is 1 while the other flags use 0, and the product name is
            // hidden only when the value read is 0.
            TorF = Convert.ToBoolean(iniFileSetting.GetIntValue("Startup", "Title", 1));
            if (!TorF)
            {
                lbProductName.Visibility = System.Windows.Visibility.Hidden;
            }

            //Message
            TorF = Convert.ToBoolean(iniFileSetting.GetIntValue("Startup", "Message", 0));
            if (TorF)
            {
                BrushConverter ToBrush = new BrushConverter();
                // ConvertFrom parses strings such as #AARRGGBB. There is no try block around this,
                // so a bad color string propagates out of the constructor.
                tbkMsg.Foreground = (Brush)ToBrush.ConvertFrom(iniFileSetting.GetStrValue("Startup", "MsgFontColor", "#FFFFFFFF"));
                tbkMsg.FontSize = (double)iniFileSetting.GetIntValue("Startup", "MsgFontSize", 12);
                tbkMsg.Margin = Utility.String2Thickness(iniFileSetting.GetStrValue("Startup", "MsgMargin", "0,60,0,0"));
            }
        }

        public void ResetLanguage()
        {
            string section = "Startup";
            if (!File.Exists(InitWindow.UiFolder + "\\Functions.ini"))
            {
                return;
            }
            GetIniFile iniFileSetting = new GetIniFile(InitWindow.UiFolder + "\\Functions.ini");

            // Each text is looked up by a key name read from Functions.ini, then passed with the
            // section and a literal to GetLanuageString. If any call throws, the later controls
            // keep their XAML text.
            try
            {
                this.Title = GuiService.GetDefaultGuiService()
                    .GetLanuageString(iniFileSetting.GetStrValue(section, "WINDOW_TITLE", "TITLE"),
                        section, CustomerInfo.m_NssProductionName);
                lbProductName.Content = GuiService.GetDefaultGuiService()
                    .GetLanuageString(iniFileSetting.GetStrValue(section, "LABEL_PRODUCT_NAME", "PRODUCT_NAME"),
                        section, "ScreenShare");
                tbkMsg.Text = GuiService.GetDefaultGuiService()
                    .GetLanuageString(iniFileSetting.GetStrValue(section, "LABEL_START_MESSAGE", "START_MESSAGE"),
                        section, "Please wait...");
                btnCancel.Content = GuiService.GetDefaultGuiService()
                    .GetLanuageString(iniFileSetting.GetStrValue(section, "BUTTON_CANCEL", "CANCEL"),
                        section, "Cancel");
            }
            catch
            {
            }
            iniFileSetting.Dispose();

            // Returns early without Position.ini, after the localized texts are already applied.
            if (!File.Exists(InitWindow.UiFolder + "\\Position.ini"))
            {
                return;
            }
            GetIniFile PositionSetting = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");
            try
            {
                this.Title = iniFileSetting.GetStrValue("Title", "WarningWindow", "");
                this.Title = this.Title;
            }
            catch
            {
            }
            PositionSetting.Dispose();
        }


        public void ChangeLocation()
        {
            if (!File.Exists(InitWindow.UiFolder + "\\Position.ini"))
            {
                return;
            }
            GetIniFile mIni = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");
            try
            {
                BrushConverter ToBrush = new BrushConverter();
                // The same color string paints both brBase and grBase, for example #FFF0F0F0.
                string sColor = mIni.GetStrValue("Company", "Color", "#FFF0F0F0");
                brBase.Background = (Brush)ToBrush.ConvertFrom(sColor);
                grBase.Background = (Brush)ToBrush.ConvertFrom(sColor);

                // Company Visible=0 collapses the logo, so it gives up its layout space as well.
                if (Convert.ToBoolean(mIni.GetIntValue("Company", "Visible", 0)))
                {
                    imCompanyLogo.Visibility = Visibility.Visible;
                }
                else
                {
                    imCompanyLogo.Visibility = Visibility.Collapsed;
                }
                imCompanyLogo.Height = mIni.GetIntValue("Company", "Height", 30);
                imCompanyLogo.Width = mIni.GetIntValue("Company", "Width", 113);
                // Left and Top become the logo's left and top margins, for example 10 and 4. Right
                // and bottom stay at 0.
                imCompanyLogo.Margin = new Thickness(mIni.GetIntValue("Company", "Left", 10), mIni.GetIntValue("Company", "Top", 4), 0, 0);
            }
            catch
            {

            }
            // Reached even after an exception, because the catch above swallows it.
            mIni.Dispose();
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process at once with code 0, not just this window.
            Environment.Exit(0);
        }

        private void brBase_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // DragMove throws unless the left button is down, so the check has to come before the
            // call.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void brBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The first left press turns resizing off. Nothing in this class sets it back.
            if (e.LeftButton == MouseButtonState.Pressed && ResizeMode != ResizeMode.NoResize)
            {
                this.ResizeMode = ResizeMode.NoResize;
                this.UpdateLayout();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checks the Visibility property, so Activate runs only when it is Visible, not when
            // it changes to Hidden or Collapsed.
            if (this.Visibility == Visibility.Visible)
            {
                this.Activate();
            }
        }
    }
}
