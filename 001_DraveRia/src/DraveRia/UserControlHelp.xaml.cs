/*
 * Applies the same Position.ini color scheme as the HDMI panel to the help panel. The title and
 * body text colors go to the device name, router connection and login code entries and their
 * titles. The line color goes to two separator strokes. The control has no other behavior once it
 * is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// UserControlHelp.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlHelp : UserControl
    {
        public UserControlHelp()
        {
            InitializeComponent();
            // As in the HDMI panel, InitWindow.UiFolder must hold the UI folder before
            // construction.
            string sCurrentUiPath = InitWindow.UiFolder + "\\Position.ini";
            GetIniFile filter = new GetIniFile(sCurrentUiPath);

            // Reads the same section names, key names and defaults as the HDMI panel, so editing
            // one ini entry recolors both panels alike.
            int nForColorA_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255);
            int nForColorR_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);
            int nForColorG_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);
            int nForColorB_NewStandby_Title = filter.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);
            // The byte casts do not clamp. A value above 255 keeps only its low byte in an
            // unchecked context.
            System.Windows.Media.Color ForColor_NewStandby_Title = System.Windows.Media.Color.FromArgb((byte)nForColorA_NewStandby_Title, (byte)nForColorR_NewStandby_Title, 
                (byte)nForColorG_NewStandby_Title, (byte)nForColorB_NewStandby_Title);

            int nForColorFontA_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255);
            int nForColorFontR_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);
            int nForColorFontG_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);
            int nForColorFontB_NewStandby = filter.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);
            System.Windows.Media.Color ForColorFont_NewStandby = System.Windows.Media.Color.FromArgb((byte)nForColorFontA_NewStandby, (byte)nForColorFontR_NewStandby, (byte)nForColorFontG_NewStandby,
                (byte)nForColorFontB_NewStandby);

            // Each element receives its own brush instance built from the same color.
            imDeviceName.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            imConnectRouter.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            imLoginCode.Foreground = new System.Windows.Media.SolidColorBrush(ForColorFont_NewStandby);
            imDeviceNameTitle.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);
            imConnectRouterTitle.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);
            imLoginCodeTitle.Foreground = new System.Windows.Media.SolidColorBrush(ForColor_NewStandby_Title);


            // Line color defaults to opaque gray with 169 in each color channel.
            int nLineColorA_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255);
            int nLineColorR_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);
            int nLineColorG_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);
            int nLineColorB_NewStandby = filter.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);
            System.Windows.Media.Color LineColor_NewStandby = System.Windows.Media.Color.FromArgb((byte)nLineColorA_NewStandby, (byte)nLineColorR_NewStandby, (byte)nLineColorG_NewStandby,
                (byte)nLineColorB_NewStandby);

            // These separators take the color through Stroke, the outline brush of a shape, rather
            // than through Background as in the HDMI panel.
            line2.Stroke = new System.Windows.Media.SolidColorBrush(LineColor_NewStandby);
            line1.Stroke = new System.Windows.Media.SolidColorBrush(LineColor_NewStandby);
        }
    }
}
