/*
 * Colors the HDMI guide panel from Position.ini in the UI folder. It reads three ARGB colors, one
 * for step titles, one for body text and one for the separator lines, and paints each named
 * element with its own new brush. After construction, OnHidden lets the owner show or hide the
 * whole panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// UserControlHdmi.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlHdmi : UserControl
    {
        public UserControlHdmi()
        {
            InitializeComponent();
            // The settings path is InitWindow.UiFolder joined to Position.ini with a backslash, so
            // UiFolder must already hold the folder when this control is constructed.
            string sCurrentUiPath = InitWindow.UiFolder + "\\Position.ini";
            GetIniFile filter = new GetIniFile(sCurrentUiPath);

            // Title color, passing opaque dark gray (255, 64, 64, 64) as the default for each
            // channel.
            int nForColorA_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255);
            int nForColorR_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);
            int nForColorG_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);
            int nForColorB_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);
            // Each int is cast to byte with no range check. In an unchecked context only the low
            // eight bits are kept, so a stored 300 becomes 44 and -1 becomes 255.
            System.Windows.Media.Color ForColor_NewStandby_Title = System.Windows.Media.Color.FromArgb((byte)nForColorA_NewStandby_Title, (byte)nForColorR_NewStandby_Title,
                (byte)nForColorG_NewStandby_Title, (byte)nForColorB_NewStandby_Title);

            // Body text color, with opaque black (255, 0, 0, 0) passed as the default.
            int nForColorFontA_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255);
            int nForColorFontR_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);
            int nForColorFontG_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);
            int nForColorFontB_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);
            System.Windows.Media.Color ForColorFont_NewStandby = System.Windows.Media.Color.FromArgb((byte)nForColorFontA_NewStandby, (byte)nForColorFontR_NewStandby, (byte)nForColorFontG_NewStandby,
                (byte)nForColorFontB_NewStandby);

            // The device name and every step description share the body color. The four Title
            // elements below take the title color instead.
            imDeviceName.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            Step1.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            Step11.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            Step2.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            Step21.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            Step3.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            Step31.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            imDeviceNameTitle.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);
            Step1Title.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);
            Step2Title.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);
            Step3Title.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);


            // Separator color, with opaque gray (255, 169, 169, 169) passed as the default.
            int nLineColorA_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255);
            int nLineColorR_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);
            int nLineColorG_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);
            int nLineColorB_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);
            System.Windows.Media.Color LineColor_NewStandby = System.Windows.Media.Color.FromArgb((byte)nLineColorA_NewStandby, (byte)nLineColorR_NewStandby, (byte)nLineColorG_NewStandby,
                (byte)nLineColorB_NewStandby);

            // In this panel the separators are colored through their Background brush.
            line1.Background = new System.Windows.Media.SolidColorBrush(LineColor_NewStandby);
            line2.Background = new System.Windows.Media.SolidColorBrush(LineColor_NewStandby);
            line3.Background = new System.Windows.Media.SolidColorBrush(LineColor_NewStandby);
        }

        /// <summary>
        /// Passing true sets Hidden, which keeps the panel's layout space while hiding it. Passing
        /// false makes it Visible again.
        /// </summary>
        public void OnHidden(bool b)
        {
            if (b == true)
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }
        }
    }
}
