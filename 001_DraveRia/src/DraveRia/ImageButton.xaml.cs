/*
 * Image-and-label button control whose look is driven by four flags (enabled, pressed, hovered,
 * type). The mouse handlers update these flags, and ChangeBtnState turns them into an image source
 * and a label colour. Logo buttons ignore the mouse entirely. Normal buttons raise Click on
 * release after a press that stayed inside the control, while toggle buttons flip and raise Click
 * on press. StartSpin and StopSpin swap the image style between the one captured at construction
 * and the BusyImage resource. The image setters other than ImageLoad only store their value, so
 * set ImageLoad last or call ChangeBtnState to refresh the display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraveRia
{
    public partial class ImageButton : UserControl
    {
        /// <summary>
        /// Type stores these values as an int, and the handlers compare against the casts. Any
        /// other number hovers and shows pressed like a normal button, but no Click path fires for
        /// it.
        /// </summary>
        public enum eImgBtnType
        {
            LOGO_BUTTON = 0,
            NORMAL_BUTTON = 1,
            TOGGLE_BUTTON = 2
        };

        /// <summary>
        /// Raised with null event args, so handlers must not read e.
        /// </summary>
        public event RoutedEventHandler Click;

        /* ============ Properties ============= */
        private bool isPressed = false;
        private bool isEntered = false;
        private bool isEnable = true;
        private int isGroup = 1;
        private int isType = (int)eImgBtnType.NORMAL_BUTTON;

        /// <summary>
        /// ImageLoad, not ImageUp, is the idle image that ChangeBtnState shows. ImageUp is applied
        /// only when a normal button is released.
        /// </summary>
        private ImageSource imageLoad;
        private ImageSource imageUp;
        private ImageSource imageHover;
        private ImageSource imageDown;
        private ImageSource imageDisable;

        private string text = "";
        private FontFamily textFamily;
        private double textSize;
        private Brush textColor;
        private Brush textColorHover;

        private Style m_StillImageStyle;
        private Style m_SpinImageStyle;

        public ImageButton()
        {
            this.InitializeComponent();

            // The style is read after InitializeComponent so StopSpin can restore the XAML style.
            // FindResource throws if BusyImage cannot be resolved.
            m_StillImageStyle = ImageBtn.Style;
            m_SpinImageStyle = (Style)this.FindResource("BusyImage");
        }

        public int Group
        {
            get { return isGroup; }
            set { isGroup = value; }
        }

        public int Type
        {
            get { return isType; }
            set { isType = value; }
        }

        /// <summary>
        /// Setting this refreshes the visuals immediately. While it is false, every mouse handler
        /// leaves the press and hover state untouched.
        /// </summary>
        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                this.isEnable = value;
                this.ChangeBtnState();
            }
        }

        public bool IsPressed
        {
            get { return isPressed; }
            set
            {
                this.isPressed = value;
                this.ChangeBtnState();
            }
        }

        /// <summary>
        /// Clears press and hover but keeps IsEnable and Type, so an enabled button returns to its
        /// ImageLoad idle look.
        /// </summary>
        public void Reset()
        {
            isPressed = false;
            isEntered = false;
            ChangeBtnState();
        }

        public ImageSource ImageLoad
        {
	        get { return imageLoad; }
	        set { imageLoad = value;ChangeBtnState();}
        }

        public ImageSource ImageUp
        {
            get { return imageUp; }
            set { imageUp = value; }
        }

        public ImageSource ImageHover
        {
            get { return imageHover; }
            set { imageHover = value; }
        }

        public ImageSource ImageDown
        {
            get { return imageDown; }
            set { imageDown = value; }
        }

        public ImageSource ImageDisable
        {
            get { return imageDisable; }
            set { imageDisable = value; }
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                LabelBtn.Content = text;
            }
        }

        public FontFamily TextFamily
        {
            get { return this.textFamily; }
            set
            {
                this.textFamily = value;
                LabelBtn.FontFamily = this.textFamily;
            }
        }

        public double TextSize
        {
            get { return this.textSize; }
            set
            {
                this.textSize = value;
                LabelBtn.FontSize = this.textSize;
            }
        }

        /// <summary>
        /// Applied to the label at once, but ChangeBtnState rewrites the foreground on every state
        /// change and uses this value only in the idle state.
        /// </summary>
        public Brush TextColor
        {
            get { return this.textColor; }
            set
            {
                this.textColor = value;
                LabelBtn.Foreground = this.textColor;
            }
        }

        /// <summary>
        /// Only stored here. It reaches the label the next time ChangeBtnState runs for a pressed
        /// or hovered state.
        /// </summary>
        public Brush TextColorHover
        {
            get { return textColorHover; }
            set { textColorHover = value; }
        }

        public void StartSpin()
        {
            this.ImageBtn.Style = m_SpinImageStyle;
        }

        public void StopSpin()
        {
            this.ImageBtn.Style = m_StillImageStyle;
        }
 
        /// <summary>
        /// While a toggle button is latched on, hover is ignored so the down image stays.
        /// </summary>
        private void ImageBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Type == (int)eImgBtnType.LOGO_BUTTON)
                return;

            if (this.isEnable)
            {
                if (this.Type == (int)eImgBtnType.TOGGLE_BUTTON && this.isPressed)
                {
                    return;
                }
                this.isEntered = true;
                this.ChangeBtnState();
            }
        }

        /// <summary>
        /// For a normal button, leaving clears isPressed, so dragging out after a press cancels the
        /// pending Click even if the pointer returns before release. A latched toggle keeps its
        /// state.
        /// </summary>
        private void ImageBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Type == (int)eImgBtnType.LOGO_BUTTON)
                return;

            if (this.isEnable)
            {
                if (this.Type == (int)eImgBtnType.TOGGLE_BUTTON && this.isPressed)
                {
                    return;
                }
                this.isPressed = false;
                this.isEntered = false;
                this.ChangeBtnState();
            }
        }

        /// <summary>
        /// For a toggle, each press flips isPressed and raises Click before the image refresh, so
        /// handlers see the new IsPressed but the old image. For a normal button, the press only
        /// arms isPressed, and Click waits for the button-up handler.
        /// </summary>
        private void ImageBtn_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.Type == (int)eImgBtnType.LOGO_BUTTON)
                return;

            if (this.isEnable)
            {
                if (this.Type == (int)eImgBtnType.TOGGLE_BUTTON)
                {
                    this.isPressed = !this.isPressed;
                    if (Click != null)
                    {
                        Click(this, null);
                    }
                }
                else
                {
                    this.isPressed = true;
                }
                this.ChangeBtnState();
            }
        }

        /// <summary>
        /// Click fires only if the press was armed in this control and not cancelled by MouseLeave.
        /// Toggle buttons just refresh here.
        /// </summary>
        private void ImageBtn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.Type == (int)eImgBtnType.LOGO_BUTTON)
                return;

            if (this.isEnable)
            {
                if (this.Type == (int)eImgBtnType.NORMAL_BUTTON)
                {
                    if (this.isPressed == true)
                    {
                        this.isPressed = false;
                        this.ImageBtn.Source = this.imageUp;

                        if (Click != null)
                        {
                            Click(this, null);
                        }
                    }
                }
                this.ChangeBtnState();
            }
        }

        /// <summary>
        /// Priority is disabled, then pressed, then hovered, then idle. For example, an enabled
        /// button with both isPressed and isEntered true shows ImageDown with TextColorHover. The
        /// disabled label uses a fixed opaque grey (100,100,100) regardless of TextColor.
        /// </summary>
        public void ChangeBtnState()
        {
            if (this.isEnable == false)
            {
                ImageBtn.Source = this.imageDisable;
                LabelBtn.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 100, 100, 100));
            }
            else
            {
                if (this.isPressed == true)
                {
                    ImageBtn.Source = this.imageDown;
                    LabelBtn.Foreground = this.textColorHover;
                }
                else if (this.isEntered == true)
                {
                    ImageBtn.Source = this.imageHover;
                    LabelBtn.Foreground = this.textColorHover;
                }
                else
                {
                    ImageBtn.Source = this.imageLoad;
                    LabelBtn.Foreground = this.textColor;
                }
            }
        }
    }
}
