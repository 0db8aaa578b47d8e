/*
 * Colours this control's labels and divider lines from Position.ini in the UI folder. The
 * constructor reads three ARGB colours (title, body text and line) from the NewStandby_* sections
 * and applies each one through new solid brushes. This happens only once, at construction, so
 * later edits to the ini do not change an instance that already exists.
 */
using System.Management;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraveRia
{
    /// <summary>
    /// UserControlHome.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlHome : UserControl
    {
        public UserControlHome()
        {
            // InitializeComponent must run first. It assigns the named XAML elements
            // (imDeviceName, line1 and the others), which are null until it runs, and the lines
            // below would then throw.
            InitializeComponent();
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");

            //======(--標題字串顏色--)======
            int iTitleColorA = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255); //顏色-透明度
            int iTitleColorR = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);  //顏色
            int iTitleColorG = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);  //顏色
            int iTitleColorB = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);  //顏色
            // Each (byte) cast keeps only the low 8 bits in an unchecked context, so an ini value
            // of 300 becomes 44 and -1 becomes 255 instead of failing. With the fallback numbers
            // the title colour is opaque dark grey (255, 64, 64, 64).
            Color cTitleColor = Color.FromArgb((byte)iTitleColorA, (byte)iTitleColorR, (byte)iTitleColorG, (byte)iTitleColorB);

            //======(--字串顏色--)======
            int iFontColorA = ini.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255); //顏色-透明度
            int iFontColorR = ini.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);  //顏色
            int iFontColorG = ini.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);  //顏色
            int iFontColorB = ini.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);  //顏色
            Color cFontColor = Color.FromArgb((byte)iFontColorA, (byte)iFontColorR, (byte)iFontColorG, (byte)iFontColorB);

            // Each control gets its own brush, but all of them share cFontColor. With the fallback
            // numbers that colour is opaque black.
            imDeviceName.Foreground = new SolidColorBrush(cFontColor);
            imConnectRouter.Foreground = new SolidColorBrush(cFontColor);
            imLoginCode.Foreground = new SolidColorBrush(cFontColor);

            imDeviceNameTitle.Foreground = new SolidColorBrush(cTitleColor);
            imConnectRouterTitle.Foreground = new SolidColorBrush(cTitleColor);
            imLoginCodeTitle.Foreground = new SolidColorBrush(cTitleColor);

            //======(--線段顏色--)======
            int iLineColorA = ini.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255); //顏色-透明度
            int iLineColorR = ini.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);  //顏色
            int iLineColorG = ini.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);  //顏色
            int iLineColorB = ini.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);  //顏色

            //---------(--iOS共用--)----------
            Color cLineColor = Color.FromArgb((byte)iLineColorA, (byte)iLineColorR, (byte)iLineColorG, (byte)iLineColorB);
            // Here the two lines are coloured through Stroke, in light grey (169, 169, 169) by
            // fallback.
            line1.Stroke = new SolidColorBrush(cLineColor);
            line2.Stroke = new SolidColorBrush(cLineColor);
        }
    }
}
