/*
 * Styles the HDMI connection steps. It reads the same three NewStandby color sections from
 * Position.ini as the Android panel, but sets no text of its own. Title and body colors go to the
 * step labels and the divider color to three lines. OnHidden toggles visibility for the whole
 * control.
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
	/// UserControlHdmi.xaml 的互動邏輯
	/// </summary>
	public partial class UserControlHdmi : UserControl
	{
		public UserControlHdmi()
		{
			// Runs before any named element is touched, since those fields are created by this
			// call.
			this.InitializeComponent();

			// Each section uses four keys, ForeColor_A/R/G/B, and the third argument of every call
			// is the literal the code supplies alongside the key.
			GetIniFile mIni = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");
			//imDeviceNameTitle
			int DeviceAlpha = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_A", 255);
			int DeviceRed = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_R", 64);
			int DeviceGreen = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_G", 64);
			int DeviceBlue = mIni.GetIntValue("NewStandby_TitleColor", "ForeColor_B", 64);
			// The byte casts wrap out-of-range ints: 256 becomes 0, so an ini value of 256 gives
			// no red at all.
			Color TitleMakerColor = Color.FromArgb((byte)DeviceAlpha, (byte)DeviceRed, (byte)DeviceGreen, (byte)DeviceBlue);

			//imDeviceName
			int FontAlpha = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_A", 255);
			int FontRed = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_R", 0);
			int FontGreen = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_G", 0);
			int FontBlue = mIni.GetIntValue("NewStandby_FontColor", "ForeColor_B", 0);
			Color FontColor = Color.FromArgb((byte)FontAlpha, (byte)FontRed, (byte)FontGreen, (byte)FontBlue);
			imDeviceName.Foreground = new SolidColorBrush(FontColor);
			// Step1 to Step31 hold the body text. Each one gets a separate brush, so later
			// per-element changes stay local.
			Step1.Foreground = new SolidColorBrush(FontColor);
			Step11.Foreground = new SolidColorBrush(FontColor);
			Step2.Foreground = new SolidColorBrush(FontColor);
			Step21.Foreground = new SolidColorBrush(FontColor);
			Step3.Foreground = new SolidColorBrush(FontColor);
			Step31.Foreground = new SolidColorBrush(FontColor);

			// The step titles and imDeviceNameTitle share one title color.
			imDeviceNameTitle.Foreground = new SolidColorBrush(TitleMakerColor);
			Step1Title.Foreground = new SolidColorBrush(TitleMakerColor);
			Step2Title.Foreground = new SolidColorBrush(TitleMakerColor);
			Step3Title.Foreground = new SolidColorBrush(TitleMakerColor);

			//Line
			int LineAlpha = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_A", 255);
			int LineRed = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_R", 169);
			int LineGreen = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_G", 169);
			int LineBlue = mIni.GetIntValue("NewStandby_LineColor", "ForeColor_B", 169);
			Color LineF = Color.FromArgb((byte)LineAlpha, (byte)LineRed, (byte)LineGreen, (byte)LineBlue);
			// line1 to line3 are colored through Background.
			line1.Background = new SolidColorBrush(LineF);
			line2.Background = new SolidColorBrush(LineF);
			line3.Background = new SolidColorBrush(LineF);
		}

		public void OnHidden(bool b)
		{
			if (b)
			{
				// Hidden rather than Collapsed, so the surrounding layout keeps its space.
				this.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				this.Visibility = System.Windows.Visibility.Visible;
			}
		}
	}
}
