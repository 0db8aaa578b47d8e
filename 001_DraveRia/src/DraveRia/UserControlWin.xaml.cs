/*
 * Standby panel that walks the user through three setup steps. It fills in the host name and
 * application name from the NewStandby_String section of Position.ini. It colours body text, step
 * titles and separator lines from three ARGB sections of the same file. OnHidden then switches the
 * panel between visible and hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TalviVel;
using System.Windows.Markup;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for UserControlWin.xaml
    /// </summary>
    public partial class UserControlWin : UserControl
    {
        public UserControlWin()
        {
            this.InitializeComponent();

            TalviVel.GetIniFile ini = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Position.ini");
            String nssName = ini.GetStrValue("NewStandby_String", "String1", "ScreenLink");
            String nssHost = ini.GetStrValue("NewStandby_String", "String2", "screenlink.example");

            //Set string
            this.step11.Text = "Go to";
            // The configured host is placed between the fixed phrases of step 1, and step 3 embeds
            // the configured application name.
            this.step12.Text = nssHost;
            this.step13.Text = "on your windows device";
            this.step14.Text = "and";
            this.step15.Text = "download the software";

            this.step21.Text = "Connect to the WiFi-network:";
            this.step31.Text = "Open " + nssName + " and select device:";

            //Set color
            int A = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 0xFF);
            // Each channel is read as an int and cast to byte, which in an unchecked context keeps
            // the low 8 bits: 300 becomes 44 and -1 becomes 255. The defaults give opaque dark
            // grey titles (0x40), black body text and mid-grey lines (0xA9).
            int R = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 0x40);
            int G = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 0x40);
            int B = ini.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 0x40);
            Color TitleColor = Color.FromArgb((byte)A, (byte)R, (byte)G, (byte)B);

            A = ini.GetIntValue("NewStandby_FontColor", "ForeColor_A", 0xFF);
            R = ini.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0x00);
            G = ini.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0x00);
            B = ini.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0x00);
            Color FontColor = Color.FromArgb((byte)A, (byte)R, (byte)G, (byte)B);

            // Every element gets its own SolidColorBrush built from the same colour.
            imDeviceName.Foreground = new SolidColorBrush(FontColor);
            step11.Foreground = new SolidColorBrush(FontColor);
            step12.Foreground = new SolidColorBrush(FontColor);
            step13.Foreground = new SolidColorBrush(FontColor);
            step14.Foreground = new SolidColorBrush(FontColor);
            step15.Foreground = new SolidColorBrush(FontColor);

            step21.Foreground = new SolidColorBrush(FontColor);
            step22.Foreground = new SolidColorBrush(FontColor);

            step31.Foreground = new SolidColorBrush(FontColor);
            step32.Foreground = new SolidColorBrush(FontColor);
            step33.Foreground = new SolidColorBrush(FontColor);
            step34.Foreground = new SolidColorBrush(FontColor);

            // Step headings and the device-name heading use the title colour instead of the body
            // colour.
            step20.Foreground = new SolidColorBrush(TitleColor);
            step30.Foreground = new SolidColorBrush(TitleColor);
            step1Title.Foreground = new SolidColorBrush(TitleColor);
            step2Title.Foreground = new SolidColorBrush(TitleColor);
            step3Title.Foreground = new SolidColorBrush(TitleColor);
            imDeviceNameTitle.Foreground = new SolidColorBrush(TitleColor);

            //Set line color
            A = ini.GetIntValue("NewStandby_LineColor", "ForeColor_A", 0xFF);
            R = ini.GetIntValue("NewStandby_LineColor", "ForeColor_R", 0xA9);
            G = ini.GetIntValue("NewStandby_LineColor", "ForeColor_G", 0xA9);
            B = ini.GetIntValue("NewStandby_LineColor", "ForeColor_B", 0xA9);
            Color LineColor = Color.FromArgb((byte)A, (byte)R, (byte)G, (byte)B);

            // The separators take the line colour as Background, not Foreground.
            line1.Background = new SolidColorBrush(LineColor);
            line2.Background = new SolidColorBrush(LineColor);
            line3.Background = new SolidColorBrush(LineColor);
        }

        /// <summary>
        /// Passing true uses Hidden, which keeps the panel's layout space, rather than Collapsed.
        /// Passing false shows the panel again.
        /// </summary>
        public void OnHidden(bool b)
        {
            if (b)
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
