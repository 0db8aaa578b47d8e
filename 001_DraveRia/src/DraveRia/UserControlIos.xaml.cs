/*
 * Colors the standby screen's text and divider lines from settings in Position.ini in the UI
 * folder. The constructor reads three ARGB colors, one each for titles, body text and lines, and
 * falls back to built-in defaults for any missing key. It then gives each named XAML element its
 * own SolidColorBrush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace DraveRia
{
    /// <summary>
    /// UserControlIos.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserControlIos : System.Windows.Controls.UserControl
    {
        public UserControlIos()
        {
            // This must run first because it creates the named elements from the XAML; before it
            // they are null and every assignment below would throw a NullReferenceException.
            this.InitializeComponent();
            // The path is built by plain string concatenation, so UiFolder is expected to have no
            // trailing backslash.
            TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");
            // A missing key falls back to the third argument, so the default title color is fully
            // opaque (A=255) with R=G=B=64.
            int TitleColor_A = iniFile.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255);
            int TitleColor_R = iniFile.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);
            int TitleColor_G = iniFile.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);
            int TitleColor_B = iniFile.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);
            // The byte casts are unchecked by default, so values outside 0..255 keep only their
            // low 8 bits; for example 256 becomes 0 and -1 becomes 255.
            System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb((byte)TitleColor_A, (byte)TitleColor_R, (byte)TitleColor_G, (byte)TitleColor_B);

            // The default body-text color is A=255, R=G=B=0, which is opaque black.
            int FontColor_A = iniFile.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255);
            int FontColor_R = iniFile.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);
            int FontColor_G = iniFile.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);
            int FontColor_B = iniFile.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);
            System.Windows.Media.Color step1Color = System.Windows.Media.Color.FromArgb((byte)FontColor_A, (byte)FontColor_R, (byte)FontColor_G, (byte)FontColor_B);

            // The device name value uses the body-text color, while its label imDeviceNameTitle
            // gets the title color further down.
            this.imDeviceName.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);

            this.step11.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step12.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step21.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step22.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step23.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step24.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step25.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step26.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step27.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step28.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step31.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step32.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step33.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step34.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);
            this.step35.Foreground = new System.Windows.Media.SolidColorBrush(step1Color);

            this.step1Title.Foreground = new System.Windows.Media.SolidColorBrush(color);
            this.step2Title.Foreground = new System.Windows.Media.SolidColorBrush(color);
            this.step3Title.Foreground = new System.Windows.Media.SolidColorBrush(color);
            // step10 is colored like the section titles, not like the other step texts.
            this.step10.Foreground = new System.Windows.Media.SolidColorBrush(color);
            this.imDeviceNameTitle.Foreground = new System.Windows.Media.SolidColorBrush(color);

            // The default line color is opaque, with R=G=B=169.
            int LineColor_A = iniFile.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255);
            int LineColor_R = iniFile.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);
            int LineColor_G = iniFile.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);
            int LineColor_B = iniFile.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);
            System.Windows.Media.Color LineColor = System.Windows.Media.Color.FromArgb((byte)LineColor_A, (byte)LineColor_R, (byte)LineColor_G, (byte)LineColor_B);

            // Lines take the color through Background instead of Foreground, so they show as
            // filled elements.
            this.line1.Background = new System.Windows.Media.SolidColorBrush(LineColor);
            this.line2.Background = new System.Windows.Media.SolidColorBrush(LineColor);
            this.line3.Background = new System.Windows.Media.SolidColorBrush(LineColor);
        }
    }
}
