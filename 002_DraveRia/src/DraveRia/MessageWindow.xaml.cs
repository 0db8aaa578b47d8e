/*
 * A modal message box that reports which button closed it. The caller builds the window, may call
 * InitLayout to set a localized title, then calls CustomMessageShow. That method labels the
 * buttons, sets the text, blocks on ShowDialog and returns the result field that the button
 * handlers or the close image set. On load, two ini files decide whether to restyle the window.
 * The alternate style hides yesBtn and noBtn and shows yesBtn1 and noBtn1 with fixed OK and Cancel
 * labels, so in that style the labels passed to CustomMessageShow are not the ones displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// MessageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageWindow : Window
    {
        public enum CustomMessageResult
        {
            None,
            Yes,
            No
        }

        public enum TextBoxAlignment
        {
            Left,
            Center,
            Right
        }

		public enum CustomMessageCondition
		{
			Full,
			OnlyOK
		}

        /// <summary>
        /// The working directory's parent with Resource appended, computed once when the type
        /// initializes. For example, C:\App\bin gives C:\App\Resource\.
        /// </summary>
        static readonly string resourcePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), @"..\")) + @"Resource\";
        /// <summary>
        /// Starts as None, the enum's zero value. CustomMessageShow returns whatever this holds
        /// once the dialog closes.
        /// </summary>
        private CustomMessageResult customMessageResult;
        public MessageWindow()
        {
            InitializeComponent();
            object obj = FindResource("GlobalFontStyle");
            if (obj != null)
                this.Style = (Style)obj;
            // Hovering swaps the close image, and pressing it closes the window.
            WindowClose.MouseEnter += new MouseEventHandler(WindowClose_Eneter);
            WindowClose.MouseLeave += new MouseEventHandler(WindowClose_Leave);
            WindowClose.MouseDown += new MouseButtonEventHandler(WindowClose_Click);
        }

        /// <summary>
        /// Sets Title only when Position.ini exists. Any exception during the lookup leaves the
        /// title from the markup.
        /// </summary>
        public void InitLayout()
        {
            try
            {
                if (!System.IO.File.Exists(InitWindow.UiFolder + @"\Position.ini"))
                    return;

                GetIniFile ini = new GetIniFile(InitWindow.UiFolder + @"\Position.ini");

                Title = GuiService.GetDefaultGuiService().GetLanuageString("TITLE"
                                                                , "WarningWindow"
                                                                , "Title");
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// new Uri(string) rejects relative strings, so UiFolder plus the file name must form an
        /// absolute path or this handler throws.
        /// </summary>
        private void WindowClose_Eneter(object sender, RoutedEventArgs e)
        {
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.UriSource = new Uri(InitWindow.UiFolder + @"X2.png");
            bitmapimage.EndInit();
            WindowClose.Source = bitmapimage;
        }
        private void WindowClose_Leave(object sender, RoutedEventArgs e)
        {
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.UriSource = new Uri(InitWindow.UiFolder + @"X13.png");
            bitmapimage.EndInit();
            WindowClose.Source = bitmapimage;
        }
        private void WindowClose_Click(object sender, MouseButtonEventArgs e)
		{
			// Closing through the X counts as No unless a button has already chosen a result.
			if(customMessageResult == CustomMessageResult.None)
				customMessageResult = CustomMessageResult.No;

            Close();
        }

        /// <summary>
        /// DragMove throws when the left button is not held down. That exception is swallowed so
        /// other clicks on the border do nothing.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Sets the default close image first, then reads two settings that default to 0 when
        /// absent. It returns without changes unless Newi3Standby is nonzero.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.UriSource = new Uri(InitWindow.UiFolder + @"X13.png");
            bitmapimage.EndInit();
            WindowClose.Source = bitmapimage;

            bool i3Style = false;
            GetIniFile funINI = new GetIniFile(InitWindow.UiFolder + @"\Functions.ini");
            // Convert.ToBoolean on an int is true for any nonzero value, so 0 or a missing key
            // keeps the markup's look.
            i3Style = Convert.ToBoolean(funINI.GetIntValue("Functions", "Newi3Standby", 0));
            GetIniFile pos = new GetIniFile(InitWindow.UiFolder + @"\Position.ini");
            int Button_Style = pos.GetIntValue("TabSetting_Setting", "Button_Style", 0);

            if(i3Style)
            {
                System.Windows.Media.Effects.DropShadowEffect shadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
                var bc = new BrushConverter();
                brBase.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FF484848");
                brBase.BorderThickness = new Thickness(0);

                // Button_Style 0 keeps the dark grey base. Any other value makes the base black
                // and brBase1 white. Both variants get the rounded corners and the drop shadow.
                if (Button_Style == 0)
                {
                    brBase.CornerRadius = new CornerRadius(14);
                    brBase.Margin = new Thickness(5, 5, 5, 5);
                    brBase.Effect = shadowEffect;
                }
                else
                {
                    brBase.CornerRadius = new CornerRadius(14);
                    brBase.Margin = new Thickness(5, 5, 5, 5);
                    brBase.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FF000000");
                    brBase1.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FFFFFFFF");
                    brBase.Effect = shadowEffect;
                }
                brBase.Opacity = 1;
                brContent.Background = (System.Windows.Media.Brush)bc.ConvertFrom("White");
                brContent.Opacity = 1;

                messageTextBlock.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("Black");

                // Either style swaps to the second button pair with fixed English labels.
                if (Button_Style == 0)
                {
                    yesBtn.Visibility = System.Windows.Visibility.Collapsed;
                    noBtn.Visibility = System.Windows.Visibility.Collapsed;

                    yesBtn1.Visibility = Visibility.Visible;
                    noBtn1.Visibility = Visibility.Visible;
                    yesBtn1.Content = "OK";
                    noBtn1.Content = "Cancel";
                }
                else
                {

                    // FindResource throws if the key is missing, and as yields null if the
                    // resource is not a Style.
                    Style yesBtnStyle = this.FindResource("RoundedButtonStyle2") as Style;

                    yesBtn.Visibility = System.Windows.Visibility.Collapsed;
                    noBtn.Visibility = System.Windows.Visibility.Collapsed;

                    yesBtn1.Visibility = Visibility.Visible;
                    noBtn1.Visibility = Visibility.Visible;

                    noBtn1.Background = new SolidColorBrush(Color.FromArgb(0xFF,0xFF,0xFF,0xFF));
                    noBtn1.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x14, 0x74, 0xA4));

                    yesBtn1.Style = yesBtnStyle;
                    yesBtn1.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
                    yesBtn1.Content = "OK";
                    noBtn1.Content = "Cancel";
                }
            }
            else
                return;
        }

        /// <summary>
        /// Each instance can be shown only once, because a closed WPF window cannot be shown again.
        /// </summary>
        public CustomMessageResult CustomMessageShow(string message, TextBoxAlignment textAlignment, CustomMessageCondition condition, string confirmString = null, string cancelString = null)
        {
			switch(condition)
			{
				case CustomMessageCondition.Full:
					yesBtn.Content = confirmString;
					noBtn.Content = cancelString;
					break;
				case CustomMessageCondition.OnlyOK:
					// Hidden rather than Collapsed, so noBtn keeps its layout space while the 250
					// left margin moves yesBtn across.
					noBtn.Visibility = Visibility.Hidden;
					yesBtn.Content = confirmString;
					yesBtn.Margin = new Thickness(250, 0, 0, 0);
					break;
				default:
					yesBtn.Content = confirmString;
					noBtn.Content = cancelString;
					break;

			}

            switch (textAlignment)
            {
                case TextBoxAlignment.Left:
                    messageTextBlock.TextAlignment = TextAlignment.Left;
                    break;
                case TextBoxAlignment.Center:
                    messageTextBlock.TextAlignment = TextAlignment.Center;
                    break;
                case TextBoxAlignment.Right:
                    messageTextBlock.TextAlignment = TextAlignment.Right;
                    break;
            }

			// These defaults are applied after the switch, so they cover every condition. In
			// OnlyOK the hidden noBtn still receives Cancel.
			if (confirmString == null)
			{
				yesBtn.Content = "OK";
			}
			if (cancelString == null)
			{
				noBtn.Content = "Cancel";
			}

            messageTextBlock.Text = message;

            // Blocks until a handler calls Close, which fixes the returned value.
            ShowDialog();

            return customMessageResult;
        }

        /// <summary>
        /// Records Yes before closing so CustomMessageShow can return it.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            customMessageResult = CustomMessageResult.Yes;
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            customMessageResult = CustomMessageResult.No;
            Close();
        }
    }


}
