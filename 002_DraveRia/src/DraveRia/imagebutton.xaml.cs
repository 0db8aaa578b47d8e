/*
 * Makes an image plus a text label act as a mouse-driven button, with a converter that hides
 * elements bound to blank text. The mouse handlers update the private pressed and hover flags,
 * then call ChangeBtnState, which picks the image and label colour from the enabled, pressed and
 * hover state in that order of priority. Type selects the behaviour: logo buttons ignore the
 * mouse, normal buttons raise Click on release, and toggle buttons flip their pressed state and
 * raise Click on press. StartSpin and StopSpin swap the image's style between the one set in XAML
 * and the "BusyImage" resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DraveRia
{
	/// <summary>
	/// Interaction logic for ImageButton.xaml
	/// </summary>
	public partial class ImageButton : UserControl
	{
		public ImageButton()
		{
			// InitializeComponent has to run first, because the next lines read ImageBtn and look
			// up resources that exist only after the XAML has loaded.
			this.InitializeComponent();

			// Keeps the XAML-defined style so StopSpin can put it back; FindResource on the next
			// line throws if "BusyImage" cannot be found.
			m_StillImageStyle = ImageBtn.Style;
			m_SpinImageStyle = (Style)FindResource("BusyImage");
		}

		/// <summary>
		/// Hover flag, set only by the mouse handlers and cleared by Reset or MouseLeave.
		/// </summary>
		private bool isEntered;
		private Style m_StillImageStyle;
		private Style m_SpinImageStyle;

		private bool isEnable = true;
		/// <summary>
		/// Stored only; nothing in this class reads Group.
		/// </summary>
		private int isGroup = 1;
		/// <summary>
		/// Held as an int and compared against casts of eImgBtnType; it defaults to a normal
		/// button.
		/// </summary>
		private int isType = (int)eImgBtnType.NORMAL_BUTTON;
		private string text = "";
		public int Group
		{
			get { return isGroup; }
			set { isGroup = value; }
		}

		/// <summary>
		/// 按鈕類型 eImgBtnType { LOGO_BUTTON, NORMAL_BUTTON, TOGGLE_BUTTON }
		/// </summary>
		public int Type
		{
			get { return isType; }
			// Changing Type does not redraw the button; the new behaviour takes effect on the next
			// mouse event.
			set { isType = value; }
		}

		/// <summary>
		/// 按鈕是否啟動
		/// </summary>
		public bool IsEnable
		{
			get { return isEnable; }
			set { isEnable = value; ChangeBtnState(); }
		}

		private bool isPressed;
		/// <summary>
		/// 按鈕是否按下狀態
		/// </summary>
		public bool IsPressed
		{
			get { return isPressed; }
			set { isPressed = value; ChangeBtnState(); }
		}

		/// <summary>
		/// 按鈕重置
		/// </summary>
		public void Reset()
		{
			isPressed = false;
			isEntered = false;
			ChangeBtnState();
		}

		private ImageSource imageLoad;
		/// <summary>
		/// 按鈕初始圖片
		/// </summary>
		public ImageSource ImageLoad
		{
			get { return imageLoad; }
			set { imageLoad = value; ChangeBtnState(); }
		}

		private ImageSource imageUp;
		/// <summary>
		/// 按鈕Up圖片
		/// </summary>
		public ImageSource ImageUp
		{
			get { return imageUp; }
			// Unlike ImageLoad, the setters for the up, hover, down and disabled images do not
			// redraw, so a new image shows only after the next state change.
			set { imageUp = value; }
		}

		private ImageSource imageHover;
		/// <summary>
		/// 按鈕滑鼠Hover圖片
		/// </summary>
		public ImageSource ImageHover
		{
			get { return imageHover; }
			set { imageHover = value; }
		}

		private ImageSource imageDown;
		/// <summary>
		/// 按鈕滑鼠Down圖片
		/// </summary>
		public ImageSource ImageDown
		{
			get { return imageDown; }
			set { imageDown = value; }
		}

		private ImageSource imageDisable;
		/// <summary>
		/// 按鈕啟用False圖片
		/// </summary>
		public ImageSource ImageDisable
		{
			get { return imageDisable; }
			set { imageDisable = value; }
		}

		/// <summary>
		/// 按鈕顯示文字
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; LabelBtn.Content = text; }
		}

		private FontFamily textFamily;
		public FontFamily TextFamily
		{
			get { return textFamily; }
			set { textFamily = value; LabelBtn.FontFamily = textFamily; }
		}

		private double textSize;
		public double TextSize
		{
			get { return textSize; }
			set { textSize = value; LabelBtn.FontSize = textSize; }
		}

		private Brush textColor;
		public Brush TextColor
		{
			get { return textColor; }
			// The next ChangeBtnState overwrites this brush: with the hover brush while pressed or
			// hovered, or with a fixed gray when disabled.
			set { textColor = value; LabelBtn.Foreground = textColor; }
		}

		private Brush textColorHover;
		public Brush TextColorHover
		{
			get { return textColorHover; }
			// Used for both the hover state and the pressed state.
			set { textColorHover = value; }
		}

		public enum eImgBtnType
		{
			LOGO_BUTTON, NORMAL_BUTTON, TOGGLE_BUTTON
		}

		/// <summary>
		/// Raised with null event args, so handlers must not read the args.
		/// </summary>
		public event RoutedEventHandler Click;

		public void StartSpin()
		{
			ImageBtn.Style = m_SpinImageStyle;
		}

		public void StopSpin()
		{
			ImageBtn.Style = m_StillImageStyle;
		}

		private void ImageBtn_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Type == (int)eImgBtnType.LOGO_BUTTON) return;

			if (isEnable)
			{
				// A pressed toggle ignores hover, so its down image stays in place.
				if (Type == (int)eImgBtnType.TOGGLE_BUTTON && isPressed)
					return;

				isEntered = true;
				ChangeBtnState();
			}
		}

		private void ImageBtn_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Type == (int)eImgBtnType.LOGO_BUTTON) return;

			if (isEnable)
			{
				if (Type == (int)eImgBtnType.TOGGLE_BUTTON && isPressed)
					return;

				// Leaving a normal button clears the press, so releasing the mouse outside it
				// later raises no Click.
				isPressed = false;
				isEntered = false;
				ChangeBtnState();
			}
		}

		private void ImageBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Type == (int)eImgBtnType.LOGO_BUTTON) return;

			if (isEnable)
			{
				if (Type == (int)eImgBtnType.TOGGLE_BUTTON)
				{
					// Click fires before ChangeBtnState, so handlers already see the flipped
					// IsPressed value but the old image.
					isPressed = !isPressed;
					if (Click != null)
						Click(this, null);
				}
				else
				{
					isPressed = true;

				}
				ChangeBtnState();
			}
		}

		private void ImageBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Type == (int)eImgBtnType.LOGO_BUTTON) return;

			if (isEnable)
			{
				// Fires only when the press began on this button and the pointer never left it.
				if (Type == (int)eImgBtnType.NORMAL_BUTTON && isPressed == true)
				{
					isPressed = false;
					// ChangeBtnState replaces this image straight away, with imageHover while
					// hovered and imageLoad otherwise.
					ImageBtn.Source = imageUp;
					if (Click != null)
						Click(this, null);
				}
				ChangeBtnState();
			}
		}

		public void ChangeBtnState()
		{
			// Priority is disabled, then pressed, then hovered, then the resting image; for
			// example, a pressed button under the pointer shows imageDown.
			if (isEnable == false)
			{
				ImageBtn.Source = imageDisable;
				LabelBtn.Foreground = new SolidColorBrush(Color.FromArgb(255, 100, 100, 100));
			}
			else
			{
				if (isPressed)
				{
					ImageBtn.Source = imageDown;
					LabelBtn.Foreground = textColorHover;
				}
				else if (isEntered)
				{
					ImageBtn.Source = imageHover;
					LabelBtn.Foreground = textColorHover;
				}
				else
				{
					ImageBtn.Source = imageLoad;
					LabelBtn.Foreground = textColor;
				}
			}
		}

	}

	public class TextToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A non-string value throws on the cast; null, "" and whitespace-only text such as "
			// " all collapse.
			if (value == null || ((string)value).Trim().Length == 0)
				return Visibility.Collapsed;
			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; any two-way binding through this converter throws.
			throw new NotSupportedException("error!");
		}

		#endregion
	}

}
