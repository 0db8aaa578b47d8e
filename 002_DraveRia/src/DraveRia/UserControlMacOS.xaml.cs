/*
 * Fills in and colours a three-step instruction layout from Position.ini. The constructor first
 * puts the configured app name and web address into three step texts. It then reads the title,
 * body-text and line colours from the same NewStandby_* sections the other standby controls use
 * and applies them as brushes. All values are read only once, so editing the ini later does not
 * update an existing instance.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DraveRia
{
    /// <summary>
    /// UserControlMacOS.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlMacOS : UserControl
    {
        public UserControlMacOS()
        {
            // InitializeComponent has to run before the step12, step15 and step31 text assignments
            // and the colour assignments, because it assigns those named elements.
            InitializeComponent();
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");

            // The NewStandby_String section supplies two strings. String1 is placed in the
            // app-name slots and String2 goes to step12. ScreenLink and screenlink.example are
            // passed as the fallback arguments.
            string APPName = ini.GetStrValue("NewStandby_String", "String1", "ScreenLink");
            string WebSITE = ini.GetStrValue("NewStandby_String", "String2", "screenlink.example");
            step12.Text = WebSITE;
            // Traced with the fallbacks, step15 reads "download the ScreenLink app" and step31
            // reads "Open ScreenLink and select device".
            step15.Text = "download the " + APPName + " app";
            step31.Text = "Open " + APPName + " and select device";

            //======(--標題字串顏色--)======
            int iTitleColorA = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255); //顏色-透明度
            int iTitleColorR = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);  //顏色
            int iTitleColorG = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);  //顏色
            int iTitleColorB = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);  //顏色
            // The (byte) casts keep only the low 8 bits, so 300 becomes 44 instead of raising an
            // error. The fallback numbers give opaque dark grey.
            Color cTitleColor = Color.FromArgb((byte)iTitleColorA, (byte)iTitleColorR, (byte)iTitleColorG, (byte)iTitleColorB);

            //======(--字串顏色--)======
            int iFontColorA = ini.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255); //顏色-透明度
            int iFontColorR = ini.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);  //顏色
            int iFontColorG = ini.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);  //顏色
            int iFontColorB = ini.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);  //顏色
            Color cFontColor = Color.FromArgb((byte)iFontColorA, (byte)iFontColorR, (byte)iFontColorG, (byte)iFontColorB);

            // Foreground does not depend on Text, so colouring these texts after the strings were
            // set leaves the inserted app name and address intact.
            imDeviceName.Foreground = new SolidColorBrush(cFontColor);
            step11.Foreground = new SolidColorBrush(cFontColor);
            step12.Foreground = new SolidColorBrush(cFontColor);
            step13.Foreground = new SolidColorBrush(cFontColor);
            step14.Foreground = new SolidColorBrush(cFontColor);
            step15.Foreground = new SolidColorBrush(cFontColor);
            step21.Foreground = new SolidColorBrush(cFontColor);
            step22.Foreground = new SolidColorBrush(cFontColor);
            step31.Foreground = new SolidColorBrush(cFontColor);
            step32.Foreground = new SolidColorBrush(cFontColor);
            step33.Foreground = new SolidColorBrush(cFontColor);
            step34.Foreground = new SolidColorBrush(cFontColor);

            step1Title.Foreground = new SolidColorBrush(cTitleColor);
            step2Title.Foreground = new SolidColorBrush(cTitleColor);
            step3Title.Foreground = new SolidColorBrush(cTitleColor);
            // step20 and step30 are coloured like the headings, unlike the other numbered step
            // texts.
            step20.Foreground = new SolidColorBrush(cTitleColor);
            step30.Foreground = new SolidColorBrush(cTitleColor);
            imDeviceNameTitle.Foreground = new SolidColorBrush(cTitleColor);

            //======(--線段顏色--)======
            int iLineColorA = ini.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255); //顏色-透明度
            int iLineColorR = ini.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);  //顏色
            int iLineColorG = ini.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);  //顏色
            int iLineColorB = ini.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);  //顏色

            //---------(--iOS共用--)----------
            Color cGridSplitterColor = Color.FromArgb((byte)iLineColorA, (byte)iLineColorR, (byte)iLineColorG, (byte)iLineColorB);

            // Each of the three dividers gets its own brush in the line colour, applied through
            // Background. By fallback this is opaque grey (169, 169, 169).
            line1.Background = new SolidColorBrush(cGridSplitterColor);
            line2.Background = new SolidColorBrush(cGridSplitterColor);
            line3.Background = new SolidColorBrush(cGridSplitterColor);
        }
    }
}
