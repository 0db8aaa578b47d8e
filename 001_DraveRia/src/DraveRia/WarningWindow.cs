/*
 * Shows a warning dialog whose layout is built at run time from a layout file rather than fixed in
 * markup. The constructor pairs named controls with config sections. InitLayout then parses the
 * file chosen by the type number, loads a grid skeleton from XAML text into gdBase, detaches the
 * paired controls and hands each one to ApplyConfig2Control, which places and styles it from its
 * section. The close image and its hover handlers are set up afterwards, because both depend on
 * the visibility the layout gave the close control. OK, Cancel and close clicks go to the one
 * Callback set through registryCallBack.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for WarningWindow.xaml
    /// </summary>
    public partial class WarningWindow : Window
    {
        /// <summary>
        /// Single receiver for the OK, Cancel and close clicks. While it is null, those clicks only
        /// write a log message.
        /// </summary>
        private Callback m_Callback = null;
        /// <summary>
        /// Layout variant from the constructor or from the latest ResetLayout call. InitLayout maps
        /// 0, 1 and 2 to layout files.
        /// </summary>
        private int mType = 0;

        /// <summary>
        /// Pairs of control and config section name, rebuilt by PrepareControlList. InitLayout
        /// walks the list in insertion order, first to detach each control and then to restyle it.
        /// </summary>
        private List<UIControlConfigInfo> m_ControlList = new List<UIControlConfigInfo>();

        /// <summary>
        /// Builds the dialog for one layout type. Each step below depends on the state that the
        /// steps before it leave behind.
        /// </summary>
        public WarningWindow(int type)
        {
            InitializeComponent();
            // Adopts the shared font style from resources as the window's own style before any
            // layout is applied.
            Object obj = this.FindResource("GlobalFontStyle");
            if (null != obj)
            {
                this.Style = obj as Style;
            }

            // PrepareControlList must run before InitLayout, since InitLayout only touches
            // controls already in m_ControlList.
            mType = type;

            // Prepare control list
            PrepareControlList();

            // Init layout
            InitLayout(mType);

            ChangeLocation();

            // LoadImage and AddEventHandler come after InitLayout because both test the close
            // control's visibility. A Visible entry in its section may have switched that
            // visibility to Hidden.
            LoadImage();


            // Reset language
            ResetLanguage();

            // Add event handler
            AddEventHandler();
        }

        /// <summary>
        /// Puts the normal close picture on the close control, but only when that control is
        /// visible and the file exists. The path is a plain string join onto InitWindow.UiFolder,
        /// so UiFolder must already end with a separator for the file to be found there.
        /// </summary>
        public void LoadImage()
        {
            if (WindowClose.Visibility == Visibility.Visible && File.Exists((InitWindow.UiFolder + "X13.png")))
            {
                BitmapImage p_image = new BitmapImage();
                p_image.BeginInit();
                p_image.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
                p_image.EndInit();
                WindowClose.Source = p_image;
            }
        }

        public void ChangeLocation()
        {
        }

        #region Public Method
        #endregion

        #region Event Handler
        /// <summary>
        /// Forwards a click on the close control to the callback's onClose. The dialog does not
        /// close itself here, so hiding or closing it is left to the callback.
        /// </summary>
        private void WindowClose_Click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("20181219 - WarningWindow - WindowClose_Click is called");
            if (m_Callback != null)
            {
                m_Callback.onClose();
            }
        }

        /// <summary>
        /// Cancel maps to OnCancel on the registered callback. With no callback, the click only
        /// writes a debug message.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            NSSModel.PMSystem.OutputDebugMessage("20181219 - WarningWindow - btnCancel_Click is called");
            if (m_Callback != null)
            {
                m_Callback.OnCancel();
            }
        }

        /// <summary>
        /// OK maps to OnFinish rather than to a method named after OK, so a callback implementer
        /// handles confirmation there.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            NSSModel.PMSystem.OutputDebugMessage("WarningWindow - btnOK_Click is called");
            if (m_Callback != null)
            {
                m_Callback.OnFinish();
            }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnTry_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Private Method
        /// <summary>
        /// Hooks up the hover image swap only when the layout left the close control visible. Only
        /// the constructor calls this, and ResetLayout does not, so the handlers are never added
        /// twice.
        /// </summary>
        private void AddEventHandler()
        {
            if (WindowClose.Visibility == Visibility.Visible)
            {
                WindowClose.MouseEnter += WindowClose_Eneter;
                WindowClose.MouseLeave += WindowClose_Leave;
            }
        }

        /// <summary>
        /// Detaches every registered control from the Grid it sits in. A WPF element can have only
        /// one parent, so the RefGrid step would otherwise throw when it adds the control to its
        /// new grid. Entries whose parent is not a Grid, such as the window itself, are skipped.
        /// </summary>
        private void RemoveFromParent()
        {
            foreach (UIControlConfigInfo info in m_ControlList)
            {
                Grid parent = info.Control.Parent as Grid;
                if (parent != null)
                {
                    parent.Children.Remove(info.Control);
                }
            }
        }

        /// <summary>
        /// Switches an existing dialog to another layout type by rerunning InitLayout on the same
        /// controls. It does not rebuild the control list, reload the close image or re-add hover
        /// handlers, and it discards the layout result.
        /// </summary>
        public void ResetLayout(int type)
        {
            mType = type;
            InitLayout(type);
        }

        /// <summary>
        /// Reads the section named by info.SectionName and applies each recognised key to
        /// info.Control, then loads the registered image path if there is one. Unknown keys, and
        /// values that a branch does not recognise, are passed over silently. Returns false when
        /// the section is missing or when any step throws. In the second case, keys applied before
        /// the exception stay in effect and the later ones are skipped.
        /// </summary>
        private bool ApplyConfig2Control(CTCConfigReader configReader, UIControlConfigInfo info, UIElement rootElement)
        {
            Dictionary<string, object> configList = new Dictionary<string, object>();
            bool bRet = true;
            // A false result skips all styling, so a control whose section is absent from the
            // layout file stays detached from every grid.
            bRet = configReader.GetSession(info.SectionName, configList);
            if (bRet)
            {
                try
                {
                    // Keys are handled in the dictionary's enumeration order, and each key is
                    // handled on its own.
                    foreach (KeyValuePair<string, object> data in configList)
                    {
                        // RefGrid names a Grid inside the loaded skeleton, and FindLogicalNode
                        // searches for that x:Name starting from rootElement. A name with no
                        // matching Grid yields null. The Add call then throws, and this control's
                        // setup ends with false.
                        if (data.Key == "RefGrid")
                        {
                            Grid parentGrid = System.Windows.LogicalTreeHelper.FindLogicalNode(rootElement, data.Value.ToString()) as Grid;
                            parentGrid.Children.Add(info.Control);
                        }
                        else if (data.Key == "RefGridRow")
                        {
                            // Row and column indexes are Grid attached properties, so they take
                            // effect only while the control sits in a Grid. A value of 2 places
                            // the control in the third row.
                            Grid.SetRow(info.Control, Convert.ToInt32(data.Value));
                        }
                        else if (data.Key == "RefGridColume")
                        {
                            // The key must be spelled RefGridColume exactly, because the
                            // comparison is case-sensitive.
                            Grid.SetColumn(info.Control, Convert.ToInt32(data.Value));
                        }
                        else if (data.Key == "Visible")
                        {
                            // Convert.ToBoolean accepts true or false text in any letter case,
                            // while text such as 1 throws FormatException. False maps to Hidden,
                            // so the control keeps taking up its space in the grid.
                            if (Convert.ToBoolean(data.Value))
                            {
                                info.Control.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                info.Control.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (data.Key == "Width")
                        {
                            string tGraphWidth = Convert.ToString(data.Value);
                            string GraphWidth = null;
                            // A null or empty value leaves the width unchanged, and AUTO in any
                            // letter case becomes NaN, which WPF treats as size-to-content. Any
                            // other value must be a whole number: 120 works, but 120.5 throws and
                            // fails the whole control. On the WarningPanel entry, this sets the
                            // window's own width.
                            if (!(tGraphWidth == null || tGraphWidth.Equals("")))
                            {
                                GraphWidth = tGraphWidth.ToUpper();
                            }

                            if (GraphWidth != null)
                            {
                                if (GraphWidth.Equals("AUTO"))
                                {
                                    info.Control.Width = double.NaN;
                                }
                                else
                                {
                                    info.Control.Width = Convert.ToInt32(GraphWidth);
                                }
                            }
                        }
                        else if (data.Key == "Height")
                        {
                            // Height follows the same rules as Width: blank is ignored, AUTO
                            // becomes NaN and other values must be whole numbers.
                            string tGraphHeight = Convert.ToString(data.Value);
                            string GraphHeight = null;
                            if (!(tGraphHeight == null || tGraphHeight.Equals("")))
                            {
                                GraphHeight = tGraphHeight.ToUpper();
                            }

                            if (GraphHeight != null)
                            {
                                if (GraphHeight.Equals("AUTO"))
                                {
                                    info.Control.Height = double.NaN;
                                }
                                else
                                {
                                    info.Control.Height = Convert.ToInt32(GraphHeight);
                                }
                            }
                        }
                        else if (data.Key == "MinWidth")
                        {
                            // Minimum sizes have no AUTO handling, so they must convert to whole
                            // numbers.
                            info.Control.MinWidth = Convert.ToInt32(data.Value);
                        }
                        else if (data.Key == "MinHeight")
                        {
                            info.Control.MinHeight = Convert.ToInt32(data.Value);
                        }
                        else if (data.Key == "BackColor")
                        {
                            // BrushConverter accepts named colours and hex forms such as #RRGGBB
                            // or #AARRGGBB. Unparsable colour text throws and fails the control.
                            BrushConverter bc = new BrushConverter();
                            Type type = info.Control.GetType();
                            // These type tests compare exact runtime types, so a subclass of
                            // Border, Separator, Label or TextBlock gets no background from this
                            // key.
                            if (type == typeof(Border))
                            {
                                Border border = info.Control as Border;
                                border.Background = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                            else if (type == typeof(Separator))
                            {
                                Separator separator = info.Control as Separator;
                                separator.Background = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                            else if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                label.Background = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                            else if (type == typeof(TextBlock))
                            {
                                TextBlock textBlock = info.Control as TextBlock;
                                textBlock.Background = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                        }
                        else if (data.Key == "Stretch")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(Image))
                            {
                                Image graph = info.Control as Image;
                                string cString = Convert.ToString(data.Value);
                                // Stretch names are matched case-sensitively against the enum
                                // names. Any other text leaves the image's current stretch in
                                // place.
                                if (cString == "None")
                                {
                                    graph.Stretch = Stretch.None;
                                }
                                else if (cString == "Fill")
                                {
                                    graph.Stretch = Stretch.Fill;
                                }
                                else if (cString == "Uniform")
                                {
                                    graph.Stretch = Stretch.Uniform;
                                }
                                else if (cString == "UniformToFill")
                                {
                                    graph.Stretch = Stretch.UniformToFill;
                                }
                            }

                        }
                        else if (data.Key == "TextColor")
                        {
                            // Foreground colour applies only to Label, TextBlock and Button, and
                            // every other control ignores TextColor.
                            BrushConverter bc = new BrushConverter();
                            Type type = info.Control.GetType();
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                label.Foreground = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                            else if (type == typeof(TextBlock))
                            {
                                TextBlock textBlock = info.Control as TextBlock;
                                textBlock.Foreground = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                            else if (type == typeof(Button))
                            {
                                Button button = info.Control as Button;
                                button.Foreground = bc.ConvertFrom(data.Value.ToString()) as SolidColorBrush;
                            }
                        }
                        else if (data.Key == "TextSize")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                string tTextSize = Convert.ToString(data.Value);

                                try
                                {
                                    double TextSize = Convert.ToDouble(tTextSize);
                                    label.FontSize = TextSize;
                                }
                                catch (Exception)
                                {

                                }
                            }
                            else if (type == typeof(TextBlock))
                            {
                                TextBlock textBlock = info.Control as TextBlock;
                                string tTextSize = Convert.ToString(data.Value);

                                try
                                {
                                    double TextSize = Convert.ToDouble(tTextSize);
                                    textBlock.FontSize = TextSize;
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        else if (data.Key == "VerticalAlign")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                string tVAlign = Convert.ToString(data.Value);
                                string VAlign = null;
                                // The value is upper-cased before comparison, so top and Top both
                                // match. A null or empty value leaves the alignment unchanged.
                                if (!(tVAlign == null || tVAlign.Equals("")))
                                {
                                    VAlign = tVAlign.ToUpper();
                                }

                                if (VAlign != null)
                                {
                                    // Only TOP, CENTER, BOTTOM and the spelling STRECH are
                                    // recognised. Any other text is ignored, and the Label,
                                    // TextBlock and Button branches all use the same words.
                                    if (VAlign.Equals("TOP"))
                                    {
                                        label.VerticalAlignment = VerticalAlignment.Top;
                                    }
                                    else if (VAlign.Equals("CENTER"))
                                    {
                                        label.VerticalAlignment = VerticalAlignment.Center;
                                    }
                                    else if (VAlign.Equals("BOTTOM"))
                                    {
                                        label.VerticalAlignment = VerticalAlignment.Bottom;
                                    }
                                    else if (VAlign.Equals("STRECH"))
                                    {
                                        label.VerticalAlignment = VerticalAlignment.Stretch;
                                    }
                                }
                            }
                            else if (type == typeof(TextBlock))
                            {
                                TextBlock textBlock = info.Control as TextBlock;
                                string tVAlign = Convert.ToString(data.Value);
                                string VAlign = null;
                                if (!(tVAlign == null || tVAlign.Equals("")))
                                {
                                    VAlign = tVAlign.ToUpper();
                                }

                                if (VAlign != null)
                                {
                                    if (VAlign.Equals("TOP"))
                                    {
                                        textBlock.VerticalAlignment = VerticalAlignment.Top;
                                    }
                                    else if (VAlign.Equals("CENTER"))
                                    {
                                        textBlock.VerticalAlignment = VerticalAlignment.Center;
                                    }
                                    else if (VAlign.Equals("BOTTOM"))
                                    {
                                        textBlock.VerticalAlignment = VerticalAlignment.Bottom;
                                    }
                                    else if (VAlign.Equals("STRECH"))
                                    {
                                        textBlock.VerticalAlignment = VerticalAlignment.Stretch;
                                    }
                                }
                            }
                            else if (type == typeof(Button))
                            {
                                Button button = info.Control as Button;
                                string tVAlign = Convert.ToString(data.Value);
                                string VAlign = null;
                                if (!(tVAlign == null || tVAlign.Equals("")))
                                {
                                    VAlign = tVAlign.ToUpper();
                                }

                                if (VAlign != null)
                                {
                                    if (VAlign.Equals("TOP"))
                                    {
                                        button.VerticalAlignment = VerticalAlignment.Top;
                                    }
                                    else if (VAlign.Equals("CENTER"))
                                    {
                                        button.VerticalAlignment = VerticalAlignment.Center;
                                    }
                                    else if (VAlign.Equals("BOTTOM"))
                                    {
                                        button.VerticalAlignment = VerticalAlignment.Bottom;
                                    }
                                    else if (VAlign.Equals("STRECH"))
                                    {
                                        button.VerticalAlignment = VerticalAlignment.Stretch;
                                    }
                                }
                            }
                        }
                        else if (data.Key == "HorizontalAlign")
                        {
                            Type type = info.Control.GetType();
                            // HorizontalAlign follows the same pattern for Label, TextBlock and
                            // Button. Its recognised words are LEFT, CENTER, RIGHT and STRECH, in
                            // any letter case.
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                string tHAlign = Convert.ToString(data.Value);
                                string HAlign = null;
                                if (!(tHAlign == null || tHAlign.Equals("")))
                                {
                                    HAlign = tHAlign.ToUpper();
                                }

                                if (HAlign != null)
                                {
                                    if (HAlign.Equals("LEFT"))
                                    {
                                        label.HorizontalAlignment = HorizontalAlignment.Left;
                                    }
                                    else if (HAlign.Equals("CENTER"))
                                    {
                                        label.HorizontalAlignment = HorizontalAlignment.Center;
                                    }
                                    else if (HAlign.Equals("RIGHT"))
                                    {
                                        label.HorizontalAlignment = HorizontalAlignment.Right;
                                    }
                                    else if (HAlign.Equals("STRECH"))
                                    {
                                        label.HorizontalAlignment = HorizontalAlignment.Stretch;
                                    }
                                }
                            }
                            else if (type == typeof(TextBlock))
                            {
                                TextBlock textBlock = info.Control as TextBlock;
                                string tHAlign = Convert.ToString(data.Value);
                                string HAlign = null;
                                if (!(tHAlign == null || tHAlign.Equals("")))
                                {
                                    HAlign = tHAlign.ToUpper();
                                }

                                if (HAlign != null)
                                {
                                    if (HAlign.Equals("LEFT"))
                                    {
                                        textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                                    }
                                    else if (HAlign.Equals("CENTER"))
                                    {
                                        textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                                    }
                                    else if (HAlign.Equals("RIGHT"))
                                    {
                                        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
                                    }
                                    else if (HAlign.Equals("STRECH"))
                                    {
                                        textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                                    }
                                }
                            }
                            else if (type == typeof(Button))
                            {
                                Button button = info.Control as Button;
                                string tHAlign = Convert.ToString(data.Value);
                                string HAlign = null;
                                if (!(tHAlign == null || tHAlign.Equals("")))
                                {
                                    HAlign = tHAlign.ToUpper();
                                }

                                if (HAlign != null)
                                {
                                    if (HAlign.Equals("LEFT"))
                                    {
                                        button.HorizontalAlignment = HorizontalAlignment.Left;
                                    }
                                    else if (HAlign.Equals("CENTER"))
                                    {
                                        button.HorizontalAlignment = HorizontalAlignment.Center;
                                    }
                                    else if (HAlign.Equals("RIGHT"))
                                    {
                                        button.HorizontalAlignment = HorizontalAlignment.Right;
                                    }
                                    else if (HAlign.Equals("STRECH"))
                                    {
                                        button.HorizontalAlignment = HorizontalAlignment.Stretch;
                                    }
                                }
                            }
                        }
                        else if (data.Key == "VerticalContentAlign")
                        {
                            // Content alignment positions the text inside the control rather than
                            // the control inside its cell. Only Label handles it, and other types
                            // ignore this key and HorizontalContentAlign.
                            Type type = info.Control.GetType();
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                string tVAlign = Convert.ToString(data.Value);
                                string VAlign = null;
                                if (!(tVAlign == null || tVAlign.Equals("")))
                                {
                                    VAlign = tVAlign.ToUpper();
                                }

                                if (VAlign != null)
                                {
                                    if (VAlign.Equals("TOP"))
                                    {
                                        label.VerticalContentAlignment = VerticalAlignment.Top;
                                    }
                                    else if (VAlign.Equals("CENTER"))
                                    {
                                        label.VerticalContentAlignment = VerticalAlignment.Center;
                                    }
                                    else if (VAlign.Equals("BOTTOM"))
                                    {
                                        label.VerticalContentAlignment = VerticalAlignment.Bottom;
                                    }
                                    else if (VAlign.Equals("STRECH"))
                                    {
                                        label.VerticalContentAlignment = VerticalAlignment.Stretch;
                                    }
                                }
                            }
                        }
                        else if (data.Key == "HorizontalContentAlign")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                string tHAlign = Convert.ToString(data.Value);
                                string HAlign = null;
                                if (!(tHAlign == null || tHAlign.Equals("")))
                                {
                                    HAlign = tHAlign.ToUpper();
                                }

                                if (HAlign != null)
                                {
                                    if (HAlign.Equals("LEFT"))
                                    {
                                        label.HorizontalContentAlignment = HorizontalAlignment.Left;
                                    }
                                    else if (HAlign.Equals("CENTER"))
                                    {
                                        label.HorizontalContentAlignment = HorizontalAlignment.Center;
                                    }
                                    else if (HAlign.Equals("RIGHT"))
                                    {
                                        label.HorizontalContentAlignment = HorizontalAlignment.Right;
                                    }
                                    else if (HAlign.Equals("STRECH"))
                                    {
                                        label.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                    }
                                }
                            }
                        }
                        else if (data.Key == "TextWeight")
                        {
                            // Only NORMAL and BOLD are recognised, in any letter case, and only
                            // for Label and TextBlock.
                            Type type = info.Control.GetType();
                            if (type == typeof(Label))
                            {
                                Label label = info.Control as Label;
                                string tWeight = Convert.ToString(data.Value);
                                string Weight = null;
                                if (!(tWeight == null || tWeight.Equals("")))
                                {
                                    Weight = tWeight.ToUpper();
                                }

                                if (Weight != null)
                                {
                                    if (Weight.Equals("NORMAL"))
                                    {
                                        label.FontWeight = FontWeights.Normal;
                                    }
                                    else if (Weight.Equals("BOLD"))
                                    {
                                        label.FontWeight = FontWeights.Bold;
                                    }
                                }
                            }
                            else if (type == typeof(TextBlock))
                            {
                                TextBlock textBlock = info.Control as TextBlock;
                                string tWeight = Convert.ToString(data.Value);
                                string Weight = null;
                                if (!(tWeight == null || tWeight.Equals("")))
                                {
                                    Weight = tWeight.ToUpper();
                                }

                                if (Weight != null)
                                {
                                    if (Weight.Equals("NORMAL"))
                                    {
                                        textBlock.FontWeight = FontWeights.Normal;
                                    }
                                    else if (Weight.Equals("BOLD"))
                                    {
                                        textBlock.FontWeight = FontWeights.Bold;
                                    }
                                }
                            }
                        }
                        else if (data.Key == "Margin")
                        {
                            string oMargin = Convert.ToString(data.Value);
                            // The Margin text lists left, top, right and bottom separated by
                            // commas. For example, 10,5.5,10,0 gives a Thickness with 10 left, 5.5
                            // top, 10 right and 0 bottom. Any count of parts other than four
                            // leaves the margin unchanged.
                            string[] margins = oMargin.Split(',');
                            if (margins.Length == 4)
                            {
                                string tTop = margins[1];
                                double top = Convert.ToDouble(tTop);
                                // Each part is parsed with the invariant culture, so the dot is
                                // the decimal separator on every machine, and spaces around a
                                // number are accepted.
                                info.Control.Margin = new Thickness(doubleStringToDouble(margins[0]), doubleStringToDouble(margins[1]), doubleStringToDouble(margins[2]), doubleStringToDouble(margins[3]));
                            }
                        }
                        else if (data.Key == "ButtonStyle")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(Button))
                            {
                                Button button = info.Control as Button;
                                string tBS = Convert.ToString(data.Value);
                                string BS = null;
                                if (!(tBS == null || tBS.Equals("")))
                                {
                                    BS = tBS.ToUpper();
                                }

                                if (BS != null)
                                {
                                    // NORMAL and ROUND select named button styles from resources.
                                    // FindResource throws when a name is missing, which fails this
                                    // control.
                                    if (BS.Equals("NORMAL"))
                                    {
                                        Style style = this.FindResource("NormalButtonStyle") as Style;
                                        button.Style = style;
                                    }
                                    else if (BS.Equals("ROUND"))
                                    {
                                        Style style = this.FindResource("RoundedButtonStyle1") as Style;
                                        button.Style = style;
                                    }
                                }
                            }
                        }

                        else if (data.Key == "ButtonBack")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(Button))
                            {
                                BrushConverter bc = new BrushConverter();
                                Button button = info.Control as Button;
                                string tBack = Convert.ToString(data.Value);
                                // Buttons are not handled by BackColor, so this key is the only
                                // way for a layout section to set a button's background.
                                button.Background = bc.ConvertFrom(tBack) as Brush;

                            }
                        }
                        else if (data.Key == "FontSize")
                        {
                            Type type = info.Control.GetType();
                            if (type == typeof(TextBlock))
                            {
                                tbkMsg.FontSize = 20;
                            }
                        }

                        else if (data.Key == "Shadow")
                        {
                            Type type = info.Control.GetType();
                            // Shadow applies only to the entry whose control is this window
                            // itself, and only when the value is true. It uses a DropShadowEffect
                            // with default settings, and false leaves any existing effect in
                            // place.
                            if (type == typeof(WarningWindow) && Convert.ToBoolean(data.Value))
                            {
                                System.Windows.Media.Effects.DropShadowEffect TitleWindowShadow = new System.Windows.Media.Effects.DropShadowEffect();
                                this.Effect = TitleWindowShadow;
                            }

                        }
                    }

                    //load normal graph
                    if (info.NormalGraphPath != null)
                    {
                        // The image path is joined to InitWindow.UiFolder and must form an
                        // absolute URI, or the Uri constructor throws and the control fails. Only
                        // a control whose exact type is Image receives the picture.
                        Uri uri = new Uri(InitWindow.UiFolder + info.NormalGraphPath, UriKind.Absolute);
                        ImageSource image = new BitmapImage(uri);
                        Type type = info.Control.GetType();
                        if (type == typeof(Image))
                        {
                            Image graph = info.Control as Image;
                            graph.Source = image;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception from any value stops the remaining keys for this control, and
                    // it is reported only on the console.
                    Console.WriteLine("Apply config to control failed!!! error msg:" + e.Message);
                    bRet = false;
                }
            }

            return bRet;
        }

        private void PrepareControlList()
        {
            
            // Clearing first keeps entries from piling up if the list is built again.
            if (m_ControlList.Count > 0)
            {
                m_ControlList.Clear();
            }
            // The window itself is registered under WarningPanel, so window-level keys in that
            // section, such as Width, Height and Shadow, apply to the dialog.
            m_ControlList.Add(new UIControlConfigInfo("WarningPanel", this));
            m_ControlList.Add(new UIControlConfigInfo("WarningPanel_lbProductName", lbProductName));

            // The close entry gets an image path only when the picture file is present when the
            // list is built, so the layout step is not asked to load a file that was absent then.
            if (File.Exists(InitWindow.UiFolder + "X13.png"))
            {
                m_ControlList.Add(new UIControlConfigInfo("WarningPanel_WindowClose", WindowClose, "X13.png"));
            }
            else
            {
                m_ControlList.Add(new UIControlConfigInfo("WarningPanel_WindowClose", WindowClose));
            }

            m_ControlList.Add(new UIControlConfigInfo("WarningPanel_tbPassCode", tbkMsg));
            m_ControlList.Add(new UIControlConfigInfo("WarningPanel_btnCancel", btnCancel));
            m_ControlList.Add(new UIControlConfigInfo("WarningPanel_btnOK", btnOK));
            // tbkMsg is registered under two sections, so settings from both apply to it. Where
            // both sections set the same key, the later section wins.
            m_ControlList.Add(new UIControlConfigInfo("WarningPanel_tbk", tbkMsg));

        }

        private bool InitLayout(int type)
        {
            CTCConfigReader configReader = new CTCConfigReader();
            string strGridCoordinate = GetDefaultGridCoordinate();
            bool bRet = true;

            // Each type number picks one layout file. Any other number parses no file, leaves bRet
            // true and carries on with the default skeleton.
            if (type == 0)
            {
                bRet = configReader.ParseConfig(InitWindow.UiFolder + @"\Layout\Warning\Setting_Warning_Position.dat");
            }
            else if (type == 1) 
            {
                bRet = configReader.ParseConfig(InitWindow.UiFolder + @"\Layout\Warning\Pairing_Warning_Position.dat");
            }
            else if (type == 2)
            {
                bRet = configReader.ParseConfig(InitWindow.UiFolder + @"\Layout\Warning\Pairing_Warning_Button_Position.dat");
            }

            if (!bRet)
            {
                Console.WriteLine("InitLayout failed!!! Config error");
            }
            else
            {
                // Get grid coordinate
                if (configReader.isAttributeExist("_Value_", "GridCoordinate"))
                {
                    // A non-empty GridCoordinate value in the _Value_ section replaces the default
                    // skeleton. Its root must be a Grid that declares the WPF namespace; otherwise
                    // loading throws or yields null, and the Add below fails.
                    string strTmp = configReader.stringValueForAttribute("_Value_", "GridCoordinate", "");
                    if ((strTmp != null) && (strTmp != ""))
                    {
                        strGridCoordinate = strTmp;
                    }
                }

                try
                {
                    ParserContext context = new ParserContext();
                    Grid gridContainer;
                    // Set global grid
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    // ASCIIEncoding turns each non-ASCII character into a question mark, so the
                    // skeleton XAML must be plain ASCII to load as written.
                    byte[] byteArray = encoding.GetBytes(strGridCoordinate);
                    gridContainer = XamlReader.Load(new MemoryStream(byteArray), context) as Grid;
                    // The old skeleton is dropped before the new one is added, so after a
                    // successful pass gdBase holds a single container grid.
                    gdBase.Children.Clear();
                    gdBase.Children.Add(gridContainer);

                    // Controls still belong to grids inside the old skeleton even after that
                    // skeleton leaves gdBase, so they are detached here before being re-added.
                    RemoveFromParent();
                    

                    // Apply config to each UI control
                    foreach (UIControlConfigInfo info in m_ControlList)
                    {
                        // gdBase is the search root for RefGrid names, so every grid named in a
                        // section must exist in the logical tree under gdBase.
                        bRet = ApplyConfig2Control(configReader, info, gdBase);
                        if (!bRet)
                        {
                            // The first failing control stops the loop, so the controls after it
                            // in m_ControlList stay detached and unstyled.
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("InitLayout failed!!! error msg:" + e.Message);
                    bRet = false;
                }
            }

            // The reader is released after the layout pass, whether that pass succeeded or not.
            configReader.Dispose();
            configReader = null;
            return bRet;



        }


        /// <summary>
        /// Fallback skeleton: an empty, auto-sized Grid named gdWinContainer with a zero margin,
        /// used when the layout file gives no GridCoordinate. With it, the only grid a RefGrid
        /// entry can find by name is gdWinContainer.
        /// </summary>
        private string GetDefaultGridCoordinate()
        {
            string strGridCoordinate = "<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' x:Name='gdWinContainer' Width='auto' Height='auto' Margin='0,0,0,0'>"
                                     + "\r\n    </Grid>";
            return strGridCoordinate;
        }

        #endregion

        #region New Event handle
        public void ResetLanguage()
        {
        }
        #endregion New Event handler

        #region UI Handler
        private void brBase_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // DragMove is only valid while the left button is down, which is why the button state
            // is checked first. Holding the button while moving drags the whole window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

        }

        private void brBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The first left press turns resizing off for good. Later presses find NoResize
            // already set and do nothing, and UpdateLayout applies the change at once.
            if (e.LeftButton == MouseButtonState.Pressed && this.ResizeMode != System.Windows.ResizeMode.NoResize)
            {
                this.ResizeMode = System.Windows.ResizeMode.NoResize;
                this.UpdateLayout();
            }
        }

        #region Button Eneter and Leave
        /// <summary>
        /// Fixed hover colours for btnOK. Whenever they run, they replace any ButtonBack colour the
        /// layout gave that button.
        /// </summary>
        private void OK_Eneter(object sender, RoutedEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
            btnOK.Background = bc.ConvertFrom("#B4B4B4") as SolidColorBrush;
        }

        private void OK_Leave(object sender, RoutedEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
            btnOK.Background = bc.ConvertFrom("#EBEBEB") as SolidColorBrush;
        }


        /// <summary>
        /// Shows the hover picture while the pointer is over the close control, and the leave
        /// handler below restores X13.png. Only AddEventHandler attaches these, so a close control
        /// that was hidden at construction never swaps pictures.
        /// </summary>
        private void WindowClose_Eneter(object sender, RoutedEventArgs e)
        {
            BitmapImage p_image = new BitmapImage();
            p_image.BeginInit();
            p_image.UriSource = new Uri(InitWindow.UiFolder + "X2.png");
            p_image.EndInit();
            WindowClose.Source = p_image;
        }

        private void WindowClose_Leave(object sender, RoutedEventArgs e)
        {
            BitmapImage p_image = new BitmapImage();
            p_image.BeginInit();
            p_image.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            p_image.EndInit();
            WindowClose.Source = p_image;
        }
        #endregion
        #endregion

        /// <summary>
        /// An implementer must provide all three methods. The lower-case onClose is the one the
        /// close control calls.
        /// </summary>
        public interface Callback
        {
            void OnFinish();
            void OnCancel();
            void onClose();
        }

        /// <summary>
        /// Holds one callback at a time: a new registration replaces the old one, and passing null
        /// leaves the buttons with nothing to notify.
        /// </summary>
        public void registryCallBack(Callback call_back)
        {
            if (m_Callback != null)
            {
                m_Callback = null;
            }
            m_Callback = call_back;
        }

        public double doubleStringToDouble(string text)
        {
            // Parses with the invariant culture so layout files read the same on any locale. Null
            // text throws ArgumentNullException and non-numeric text throws FormatException, and
            // ApplyConfig2Control's catch turns either into a failed control.
            double value = double.Parse(text, CultureInfo.InvariantCulture);
            return value;
        }
    }

}
