/*
 * Colors the help panel's three sections from the NewStandby color entries in Position.ini. These
 * are device name, router connection and login code, each with a title and a value. The work is
 * done once in the constructor. This control has no OnHidden, so any showing or hiding is done
 * from outside it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.ServiceModel;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// UserControlHelp.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlHelp : UserControl
    {
        public UserControlHelp()
        {
            // Creates the named fields used below, so it has to come before them.
            this.InitializeComponent();

            // Same file and sections as the Android and HDMI panels, so one ini edit recolors all
            // three panels alike.
            GetIniFile mIni = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");
            //imDeviceNameTitle
            int DeviceAlpha = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255);
            int DeviceRed = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);
            int DeviceGreen = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);
            int DeviceBlue = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);
            // The byte casts wrap values above 255, for example 260 becomes 4.
            Color TitleMakerColor = Color.FromArgb((byte)DeviceAlpha, (byte)DeviceRed, (byte)DeviceGreen, (byte)DeviceBlue);

            //imDeviceName
            int FontAlpha = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255);
            int FontRed = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);
            int FontGreen = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);
            int FontBlue = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);
            Color FontColor = Color.FromArgb((byte)FontAlpha, (byte)FontRed, (byte)FontGreen, (byte)FontBlue);
            // The value texts take the body font color. The matching titles below take the title
            // color.
            imDeviceName.Foreground = new SolidColorBrush(FontColor);
            imConnectRouter.Foreground = new SolidColorBrush(FontColor);
            imLoginCode.Foreground = new SolidColorBrush(FontColor);

            //imDeviceNameTitle
            imDeviceNameTitle.Foreground = new SolidColorBrush(TitleMakerColor);
            imConnectRouterTitle.Foreground = new SolidColorBrush(TitleMakerColor);
            imLoginCodeTitle.Foreground = new SolidColorBrush(TitleMakerColor);

            //Line
            int LineAlpha = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255);
            int LineRed = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);
            int LineGreen = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);
            int LineBlue = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);
            Color LineF = Color.FromArgb((byte)LineAlpha, (byte)LineRed, (byte)LineGreen, (byte)LineBlue);
            // Here the divider color is applied as Stroke, the outline brush of a Shape, rather
            // than as Background.
            line1.Stroke = new SolidColorBrush(LineF);
            line2.Stroke = new SolidColorBrush(LineF);
        }
    }
}
