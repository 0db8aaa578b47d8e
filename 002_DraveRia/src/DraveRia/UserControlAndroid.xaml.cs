/*
 * Fills in the Android connection steps from Position.ini. The constructor reads two strings from
 * NewStandby_String into the step texts. It then builds three ARGB colors, for titles, body text
 * and divider lines, and paints the named XAML elements with them. Everything is read once at
 * construction, so ini edits only reach a newly created control. OnHidden switches the whole
 * control between shown and hidden.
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
	/// UserControlAndroid.xaml 的互動邏輯
	/// </summary>
	public partial class UserControlAndroid : UserControl
	{
		public UserControlAndroid()
		{
			// Must come first: the stepNN, title and line fields are set by the XAML load and are
			// null before it.
			this.InitializeComponent();
			GetIniFile mIni = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");
			// One ini value fills two sentences, so with String1 = X, step16 reads "download the X
			// app" and step31 reads "Open X and select device:".
			string progamName = mIni.GetStrValue("NewStandby_String", "String1", "ShareMate");
			string androidHelpWeb = mIni.GetStrValue("NewStandby_String", "String2", "sharemate.example");
			step12.Text = androidHelpWeb;
			step16.Text = "download the " + progamName + " app";
			step31.Text = "Open " +  progamName + " and select device:";

			//imDeviceNameTitle
			int DeviceAlpha = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255);
			int DeviceRed = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);
			int DeviceGreen = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);
			int DeviceBlue = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);
			// Each int goes through a byte cast, which wraps in the default unchecked context
			// instead of clamping: 300 becomes 44 and -1 becomes 255.
			Color TitleMakerColor = Color.FromArgb((byte)DeviceAlpha, (byte)DeviceRed, (byte)DeviceGreen, (byte)DeviceBlue);

			//imDeviceName
			int FontAlpha = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255);
			int FontRed = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);
			int FontGreen = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);
			int FontBlue = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);
			Color FontColor = Color.FromArgb((byte)FontAlpha, (byte)FontRed, (byte)FontGreen, (byte)FontBlue);
			// Every element gets its own brush, so changing one Foreground later leaves the others
			// as they are.
			imDeviceName.Foreground = new SolidColorBrush(FontColor);
			step11.Foreground = new SolidColorBrush(FontColor);
			step12.Foreground = new SolidColorBrush(FontColor);
			step13.Foreground = new SolidColorBrush(FontColor);
			step14.Foreground = new SolidColorBrush(FontColor);
			step15.Foreground = new SolidColorBrush(FontColor);
			step16.Foreground = new SolidColorBrush(FontColor);
			step21.Foreground = new SolidColorBrush(FontColor);
			step22.Foreground = new SolidColorBrush(FontColor);
			step31.Foreground = new SolidColorBrush(FontColor);
			step32.Foreground = new SolidColorBrush(FontColor);
			step33.Foreground = new SolidColorBrush(FontColor);
			step34.Foreground = new SolidColorBrush(FontColor);

			// step20 and step30 take the title color rather than the body color, along with
			// imDeviceNameTitle and the three step titles.
			imDeviceNameTitle.Foreground = new SolidColorBrush(TitleMakerColor);
			step1Title.Foreground = new SolidColorBrush(TitleMakerColor);
			step2Title.Foreground = new SolidColorBrush(TitleMakerColor);
			step3Title.Foreground = new SolidColorBrush(TitleMakerColor);
			step20.Foreground = new SolidColorBrush(TitleMakerColor);
			step30.Foreground = new SolidColorBrush(TitleMakerColor);

			//Line
			int LineAlpha = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255);
			int LineRed = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);
			int LineGreen = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);
			int LineBlue = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);
			Color LineF = Color.FromArgb((byte)LineAlpha, (byte)LineRed, (byte)LineGreen, (byte)LineBlue);
			// The divider color goes to Background here, whereas the help panel sets Stroke on its
			// lines.
			line1.Background = new SolidColorBrush(LineF);
			line2.Background = new SolidColorBrush(LineF);
			line3.Background = new SolidColorBrush(LineF);
		}

		public void OnHidden(bool b)
		{
			// true hides the control and false shows it again.
			if (b)
			{
				// Hidden keeps the control's layout slot, so neighbouring elements do not shift
				// the way they would with Collapsed.
				this.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				this.Visibility = System.Windows.Visibility.Visible;
			}
		}
	}
}
