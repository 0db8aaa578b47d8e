/*
 * Colours a step-by-step instruction layout from Position.ini. The constructor reads the title,
 * body-text and line colours from the NewStandby_* sections and paints the device-name labels, the
 * numbered step texts, the step headings and three dividers. It uses the same sections and keys as
 * the home and macOS controls, so one edit to the ini recolours all three alike. The colours are
 * read only at construction.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DraveRia
{
    /// <summary>
    /// UserControlIos.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlIos : UserControl
    {
        public UserControlIos()
        {
            // InitializeComponent creates and assigns every named element used below, so it has to
            // run before any of them is touched.
            InitializeComponent();
            // The ini path is built from InitWindow.UiFolder, so that folder must be set before
            // this control is constructed.
            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + @"\Position.ini");

            //======(--標題字串顏色--)======
            int iTitleColorA = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255); //顏色-透明度
            int iTitleColorR = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);  //顏色
            int iTitleColorG = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);  //顏色
            int iTitleColorB = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);  //顏色
            // The (byte) casts wrap out-of-range numbers in an unchecked context. For example, 256
            // gives 0 and -1 gives 255. Alpha 255 means fully opaque.
            Color cTitleColor = Color.FromArgb((byte)iTitleColorA, (byte)iTitleColorR, (byte)iTitleColorG, (byte)iTitleColorB);

            //======(--字串顏色--)======
            int iFontColorA = ini.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255); //顏色-透明度
            int iFontColorR = ini.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);  //顏色
            int iFontColorG = ini.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);  //顏色
            int iFontColorB = ini.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);  //顏色
            Color cFontColor = Color.FromArgb((byte)iFontColorA, (byte)iFontColorR, (byte)iFontColorG, (byte)iFontColorB);

            // The device name and every stepNN text from step11 to step35 share the body colour.
            // With the fallbacks that colour is black.
            imDeviceName.Foreground = new SolidColorBrush(cFontColor);
            step11.Foreground = new SolidColorBrush(cFontColor);
            step12.Foreground = new SolidColorBrush(cFontColor);
            step21.Foreground = new SolidColorBrush(cFontColor);
            step22.Foreground = new SolidColorBrush(cFontColor);
            step23.Foreground = new SolidColorBrush(cFontColor);
            step24.Foreground = new SolidColorBrush(cFontColor);
            step25.Foreground = new SolidColorBrush(cFontColor);
            step26.Foreground = new SolidColorBrush(cFontColor);
            step27.Foreground = new SolidColorBrush(cFontColor);
            step28.Foreground = new SolidColorBrush(cFontColor);
            step31.Foreground = new SolidColorBrush(cFontColor);
            step32.Foreground = new SolidColorBrush(cFontColor);
            step33.Foreground = new SolidColorBrush(cFontColor);
            step34.Foreground = new SolidColorBrush(cFontColor);
            step35.Foreground = new SolidColorBrush(cFontColor);

            // The three step headings, step10 and the device-name title take the title colour
            // instead of the body colour.
            step1Title.Foreground = new SolidColorBrush(cTitleColor);
            step2Title.Foreground = new SolidColorBrush(cTitleColor);
            step3Title.Foreground = new SolidColorBrush(cTitleColor);
            step10.Foreground = new SolidColorBrush(cTitleColor);
            imDeviceNameTitle.Foreground = new SolidColorBrush(cTitleColor);

            //======(--線段顏色--)======
            int iLineColorA = ini.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255); //顏色-透明度
            int iLineColorR = ini.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);  //顏色
            int iLineColorG = ini.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);  //顏色
            int iLineColorB = ini.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);  //顏色

            //---------(--iOS共用--)----------
            Color cGridSplitterColor = Color.FromArgb((byte)iLineColorA, (byte)iLineColorR, (byte)iLineColorG, (byte)iLineColorB);

            // The three dividers are coloured through Background, not through Stroke, and each
            // gets a new brush. By fallback they are opaque grey (169, 169, 169).
            line1.Background = new SolidColorBrush(cGridSplitterColor);
            line2.Background = new SolidColorBrush(cGridSplitterColor);
            line3.Background = new SolidColorBrush(cGridSplitterColor);
        }
    }
}
