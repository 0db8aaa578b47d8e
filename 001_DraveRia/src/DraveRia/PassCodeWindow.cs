/*
 * Shows a small draggable window that either displays a pairing code with a countdown (mode 0) or
 * asks the user to accept a screen-sharing request (mode 1), and reports the button choice to one
 * registered Callback. The constructor records the mode and lists every configurable control with
 * its config section name. It then loads the layout file for that mode, builds a XAML Grid inside
 * gdBase and lets ApplyConfig2Control place and style each listed control from its section. After
 * layout it sets the close icon, fills in the texts for the mode and hooks up the close-icon hover
 * swap. ResetLayout detaches the listed controls and rebuilds the layout for another mode on the
 * same window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using NSSModel;

namespace DraveRia
{
    public partial class PassCodeWindow : System.Windows.Window
    {
        /// <summary>
        /// Contract the owner implements to learn the user's choice: btnOK maps to OnFinish,
        /// btnCancel to OnCancel and WindowClose_Click to onClose. None of the shown handlers close
        /// or hide the window themselves, so the implementer decides what happens next.
        /// </summary>
        public interface Callback
        {
            void OnFinish();
            void OnCancel();
            void onClose();
        }

        /// <summary>
        /// Stays null until registryCallBack is called; every click handler checks for null first,
        /// so clicks made before registration do nothing.
        /// </summary>
        Callback m_Callback;

        /// <summary>
        /// Pairs each control with its config section name. InitLayout applies the entries in list
        /// order and stops at the first one that fails, so every entry after a failing one keeps
        /// its XAML defaults. RemoveFromParent walks the same list.
        /// </summary>
        List<UIControlConfigInfo> m_ControlList = new List<UIControlConfigInfo>();
        /// <summary>
        /// A value other than 0 or 1 makes InitLayout skip ParseConfig while ok stays true, and
        /// ResetLanguage then leaves every text as it is.
        /// </summary>
        private int mType = 0; //0:PassCode, 1:ActivateWindow
        /// <summary>
        /// The int mType is compared against these values through casts, so the numbers here must
        /// stay 0 and 1.
        /// </summary>
        public enum passCodeWindowMode { TxPairing = 0, ReceiverActivate = 1 }

        /// <summary>
        /// The call order matters. mType is set before InitLayout and ResetLanguage because both
        /// branch on it. PrepareControlList must fill m_ControlList before InitLayout iterates it.
        /// LoadImage, ResetLanguage and AddEventHandler run after layout because they test
        /// Visibility, which a config "Visible" key can set to Collapsed. InitLayout's false result
        /// is only logged, and the window is still built.
        /// </summary>
        public PassCodeWindow(int type)
        {
            InitializeComponent();

            //Window.
            object windowStyle = this.FindResource("GlobalFontStyle");
            // Gives the whole window the shared font style from the application resources before
            // any per-control settings are applied.
            if (windowStyle != null)
            {
                Style gs = (Style)windowStyle;
                this.Style = gs;
            }

            mType = type;

            PrepareControlList();

            // init layout
            InitLayout(mType);

            // change location
            ChangeLocation();

            // load images
            LoadImage();

            // modify language
            ResetLanguage();

            //event;
            AddEventHandler();
        }

        /// <summary>
        /// A WPF element can have only one logical parent, so each control is detached here before
        /// InitLayout adds it to a newly loaded grid; otherwise Children.Add would throw. The
        /// window entry has no parent, so the cast yields null and that entry is skipped.
        /// </summary>
        private void RemoveFromParent()
        {
            foreach (UIControlConfigInfo ctrlInfo in m_ControlList)
            {
                // Casts the parent to Grid because only Grids receive these controls through the
                // RefGrid key; any other kind of parent would throw InvalidCastException.
                Grid pGrid = (Grid)ctrlInfo.Control.Parent;
                if (pGrid != null)
                    pGrid.Children.Remove(ctrlInfo.Control);
            }
        }

        /// <summary>
        /// Reads the section named info.SectionName into a key/value dictionary and applies each
        /// known key to info.Control; unknown keys are ignored. It returns false if the section is
        /// missing or any step throws. Keys are applied in dictionary order, so a failure partway
        /// through keeps the keys already applied. Type tests compare GetType() exactly, so a
        /// subclass of Label or Button does not match and its key is skipped.
        /// </summary>
        private bool ApplyConfig2Control(CTCConfigReader configReader, UIControlConfigInfo info, UIElement rootElement)
        {
            Dictionary<string, Object> session = new Dictionary<string, object>();

            bool ok = true;
            ok = configReader.GetSession(info.SectionName, session);
            if (ok)
            {
                try
                {

                    foreach (KeyValuePair<string, Object> pair in session)
                    {
                        // The value is the x:Name of a Grid searched for in rootElement's logical
                        // tree, which includes the grid just loaded from GridCoordinate. An
                        // unknown name gives null, and Add then throws; that exception is caught
                        // and the method returns false.
                        if (pair.Key == "RefGrid")
                        {
                            Grid control = (Grid)LogicalTreeHelper.FindLogicalNode(rootElement, pair.Value.ToString());
                            control.Children.Add(info.Control);
                        }
                        else if (pair.Key == "RefGridRow")
                        {
                            // Row and column are attached properties, so they take effect whether
                            // this key comes before or after RefGrid.
                            Grid.SetRow(info.Control, Convert.ToInt32(pair.Value));
                        }
                        else if (pair.Key == "RefGridColume")
                        {
                            // The config key must be spelled exactly "RefGridColume" to be
                            // recognised.
                            Grid.SetColumn(info.Control, Convert.ToInt32(pair.Value));
                        }
                        else if (pair.Key == "Visible")
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any case; other text
                            // throws FormatException and fails the control. Collapsed removes the
                            // control from layout, and the visibility checks in LoadImage,
                            // AddEventHandler and ResetLanguage later see this value.
                            if (Convert.ToBoolean(pair.Value) == true)
                                info.Control.Visibility = Visibility.Visible;
                            else
                                info.Control.Visibility = Visibility.Collapsed;
                        }
                        else if (pair.Key == "Width")
                        {
                            // "auto" in any case becomes Double.NaN, which WPF treats as automatic
                            // size. An empty value leaves the width unchanged. Other values go
                            // through Convert.ToInt32, so "120" sets 120, but "120.5" throws and
                            // fails the whole control.
                            String tempStr = Convert.ToString(pair.Value);
                            String upperCaseStr = null;
                            if ((tempStr != null) && (tempStr != ""))
                                upperCaseStr = tempStr.ToUpper();

                            if (upperCaseStr != null)
                            {
                                if (upperCaseStr.Equals("AUTO"))
                                    info.Control.Width = Double.NaN;
                                else
                                    info.Control.Width = Convert.ToInt32(upperCaseStr);
                            }
                        }
                        else if (pair.Key == "Height")
                        {
                            // Follows the same rules as Width: "AUTO" gives NaN, an empty value
                            // changes nothing, and only whole numbers parse.
                            String tempStr = Convert.ToString(pair.Value);
                            String upperCaseStr = null;
                            if ((tempStr != null) && (tempStr != ""))
                                upperCaseStr = tempStr.ToUpper();

                            if (upperCaseStr != null)
                            {
                                if (upperCaseStr.Equals("AUTO"))
                                    info.Control.Height = Double.NaN;
                                else
                                    info.Control.Height = Convert.ToInt32(upperCaseStr);
                            }
                        }
                        else if (pair.Key == "MinWidth")
                        {
                            // Only whole numbers are accepted here; a decimal value throws and
                            // fails the control.
                            info.Control.MinWidth = Convert.ToInt32(pair.Value);
                        }
                        else if (pair.Key == "MinHeight")
                        {
                            info.Control.MinHeight = Convert.ToInt32(pair.Value);
                        }
                        else if (pair.Key == "BackColor")
                        {
                            // BrushConverter turns the text into a brush, for example a named
                            // colour or a "#RRGGBB" hex string, and throws on text it cannot
                            // parse. Only exact Border, Separator, Label and TextBlock controls
                            // are coloured; for any other type the key is silently ignored.
                            BrushConverter bc = new BrushConverter();
                            Type ct = info.Control.GetType();

                            if (ct == typeof(Border))
                            {
                                Border bd = info.Control as Border;
                                bd.Background = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                            else if (ct == typeof(Separator))
                            {
                                Separator sp = info.Control as Separator;
                                sp.Background = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                            else if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                l.Background = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                            else if (ct == typeof(TextBlock))
                            {
                                TextBlock l = info.Control as TextBlock;
                                l.Background = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                        }
                        else if (pair.Key == "Stretch")
                        {
                            // Only Image controls use this key. Matching is case-sensitive, unlike
                            // the keys that upper-case their values, so "fill" leaves the stretch
                            // unchanged.
                            Type ct = info.Control.GetType();

                            if (ct == typeof(Image))
                            {
                                Image ig = info.Control as Image;
                                String value = Convert.ToString(pair.Value);
                                if (value == "None")
                                {
                                    ig.Stretch = Stretch.None;
                                }
                                else if (value == "Fill")
                                {
                                    ig.Stretch = Stretch.Fill;
                                }
                                else if (value == "Uniform")
                                {
                                    ig.Stretch = Stretch.Uniform;
                                }
                                else if (value == "UniformToFill")
                                {
                                    ig.Stretch = Stretch.UniformToFill;
                                }
                            }
                        }
                        else if (pair.Key == "TextColor")
                        {
                            // Sets the foreground brush for Label, TextBlock and Button controls;
                            // other types ignore the key.
                            BrushConverter bc = new BrushConverter();
                            Type ct = info.Control.GetType();

                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                l.Foreground = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                            else if (ct == typeof(TextBlock))
                            {
                                TextBlock l = info.Control as TextBlock;
                                l.Foreground = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                            else if (ct == typeof(Button))
                            {
                                Button l = info.Control as Button;
                                l.Foreground = (Brush)bc.ConvertFrom(pair.Value.ToString());
                            }
                        }
                        else if (pair.Key == "TextSize")
                        {
                            Type ct = info.Control.GetType();
                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                String value = Convert.ToString(pair.Value);
                                try
                                {
                                    double dValue = Convert.ToDouble(value);
                                    l.FontSize = dValue;
                                }
                                catch (Exception)
                                {
                                  
                                }
                            }
                            else if (ct == typeof(TextBlock))
                            {
                                TextBlock l = info.Control as TextBlock;
                                String value = Convert.ToString(pair.Value);
                                try
                                {
                                    double dValue = Convert.ToDouble(value);
                                    l.FontSize = dValue;
                                }
                                catch (Exception)
                                {
                                    
                                }
                            }
                        }
                        else if (pair.Key == "VerticalAlign")
                        {
                            // The value is upper-cased, so case does not matter. The stretch
                            // option must be written "STRECH"; any other text, including
                            // "Stretch", leaves the alignment unchanged.
                            Type ct = info.Control.GetType();
                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("TOP"))
                                        l.VerticalAlignment = VerticalAlignment.Top;
                                    else if (upperCaseStr.Equals("CENTER"))
                                        l.VerticalAlignment = VerticalAlignment.Center;
                                    else if (upperCaseStr.Equals("BOTTOM"))
                                        l.VerticalAlignment = VerticalAlignment.Bottom;
                                    else if (upperCaseStr.Equals("STRECH"))
                                        l.VerticalAlignment = VerticalAlignment.Stretch;
                                }
                            }
                            else if (ct == typeof(TextBlock))
                            {
                                TextBlock l = info.Control as TextBlock;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("TOP"))
                                        l.VerticalAlignment = VerticalAlignment.Top;
                                    else if (upperCaseStr.Equals("CENTER"))
                                        l.VerticalAlignment = VerticalAlignment.Center;
                                    else if (upperCaseStr.Equals("BOTTOM"))
                                        l.VerticalAlignment = VerticalAlignment.Bottom;
                                    else if (upperCaseStr.Equals("STRECH"))
                                        l.VerticalAlignment = VerticalAlignment.Stretch;
                                }
                            }
                        }
                        else if (pair.Key == "HorizontalAlign")
                        {
                            // Uses the same case-insensitive matching as VerticalAlign, with LEFT,
                            // CENTER, RIGHT and the spelling "STRECH" as the accepted values.
                            Type ct = info.Control.GetType();
                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("LEFT"))
                                        l.HorizontalAlignment = HorizontalAlignment.Left;
                                    else if (upperCaseStr.Equals("CENTER"))
                                        l.HorizontalAlignment = HorizontalAlignment.Center;
                                    else if (upperCaseStr.Equals("RIGHT"))
                                        l.HorizontalAlignment = HorizontalAlignment.Right;
                                    else if (upperCaseStr.Equals("STRECH"))
                                        l.HorizontalAlignment = HorizontalAlignment.Stretch;
                                }
                            }
                            else if (ct == typeof(TextBlock))
                            {
                                TextBlock l = info.Control as TextBlock;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("LEFT"))
                                        l.HorizontalAlignment = HorizontalAlignment.Left;
                                    else if (upperCaseStr.Equals("CENTER"))
                                        l.HorizontalAlignment = HorizontalAlignment.Center;
                                    else if (upperCaseStr.Equals("RIGHT"))
                                        l.HorizontalAlignment = HorizontalAlignment.Right;
                                    else if (upperCaseStr.Equals("STRECH"))
                                        l.HorizontalAlignment = HorizontalAlignment.Stretch;
                                }
                            }
                        }
                        else if (pair.Key == "VerticalContentAlign")
                        {
                            // Aligns the content inside a Label only; TextBlock has no content
                            // alignment, so it is not handled.
                            Type ct = info.Control.GetType();
                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("TOP"))
                                        l.VerticalContentAlignment = VerticalAlignment.Top;
                                    else if (upperCaseStr.Equals("CENTER"))
                                        l.VerticalContentAlignment = VerticalAlignment.Center;
                                    else if (upperCaseStr.Equals("BOTTOM"))
                                        l.VerticalContentAlignment = VerticalAlignment.Bottom;
                                    else if (upperCaseStr.Equals("STRECH"))
                                        l.VerticalContentAlignment = VerticalAlignment.Stretch;
                                }
                            }
                        }
                        else if (pair.Key == "HorizontalContentAlign")
                        {
                            // Applies to Labels only and accepts the same four words as
                            // HorizontalAlign.
                            Type ct = info.Control.GetType();
                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("LEFT"))
                                        l.HorizontalContentAlignment = HorizontalAlignment.Left;
                                    else if (upperCaseStr.Equals("CENTER"))
                                        l.HorizontalContentAlignment = HorizontalAlignment.Center;
                                    else if (upperCaseStr.Equals("RIGHT"))
                                        l.HorizontalContentAlignment = HorizontalAlignment.Right;
                                    else if (upperCaseStr.Equals("STRECH"))
                                        l.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                }
                            }
                        }
                        else if (pair.Key == "TextWeight")
                        {
                            // Only "NORMAL" and "BOLD" are recognised; other weight names are
                            // ignored.
                            Type ct = info.Control.GetType();
                            if (ct == typeof(Label))
                            {
                                Label l = info.Control as Label;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("NORMAL"))
                                        l.FontWeight = FontWeights.Normal;
                                    else if (upperCaseStr.Equals("BOLD"))
                                        l.FontWeight = FontWeights.Bold;
                                }
                            }
                            else if (ct == typeof(TextBlock))
                            {
                                TextBlock l = info.Control as TextBlock;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("NORMAL"))
                                        l.FontWeight = FontWeights.Normal;
                                    else if (upperCaseStr.Equals("BOLD"))
                                        l.FontWeight = FontWeights.Bold;
                                }
                            }
                        }
                        else if (pair.Key == "Margin")
                        {
                            // Expects four comma-separated numbers in the order left, top, right,
                            // bottom, for example "10,5,10,0", which gives Thickness(10,5,10,0).
                            // Any other count of parts leaves the margin unchanged. Because the
                            // comma separates the parts, decimals must use '.'.
                            Type ct = info.Control.GetType();

                            String sizeStr = Convert.ToString(pair.Value);
                            String[] sizeArray = sizeStr.Split(',');

                            if (sizeArray.Length == 4)
                            {
                                double l = Convert.ToDouble(sizeArray[1]);
                                info.Control.Margin = new Thickness(doubleStringToDouble(sizeArray[0]), doubleStringToDouble(sizeArray[1]), doubleStringToDouble(sizeArray[2]), doubleStringToDouble(sizeArray[3]));
                            }
                        }
                        else if (pair.Key == "ButtonStyle")
                        {
                            // "NORMAL" and "ROUND" select two named styles from the resources.
                            // FindResource throws if a style is missing, and that exception fails
                            // the control.
                            Type ct = info.Control.GetType();

                            if (ct == typeof(Button))
                            {
                                Button l = info.Control as Button;
                                String tempStr = Convert.ToString(pair.Value);
                                String upperCaseStr = null;
                                if ((tempStr != null) && (tempStr != ""))
                                    upperCaseStr = tempStr.ToUpper();

                                if (upperCaseStr != null)
                                {
                                    if (upperCaseStr.Equals("NORMAL"))
                                    {
                                        Style s = this.FindResource("NormalButtonStyle") as Style;
                                        l.Style = s;
                                    }
                                    else if (upperCaseStr.Equals("ROUND"))
                                    {
                                        Style s = this.FindResource("RoundedButtonStyle1") as Style;
                                        l.Style = s;
                                    }
                                }
                            }
                        }
                        else if (pair.Key == "Shadow")
                        {
                            // Takes effect only for the entry whose control is this window, the
                            // "PassCodePanel" entry, and then adds a default drop shadow. A false
                            // value does not remove a shadow that is already set.
                            Type ct = info.Control.GetType();

                            if (ct == typeof(PassCodeWindow))
                            {
                                if (Convert.ToBoolean(pair.Value))
                                {
                                    System.Windows.Media.Effects.DropShadowEffect windowShadow = new System.Windows.Media.Effects.DropShadowEffect();
                                    this.Effect = windowShadow;
                                }
                            }
                        }
                    }   // end of foreach

                    // Only entries created with an image file name reach this step; in this window
                    // that is the close icon, and only when X13.png exists. The path is UiFolder
                    // joined by plain concatenation and must form an absolute URI. The bitmap is
                    // created before the type check, but only an Image control receives it.
                    if (info.NormalGraphPath != null)
                    {
                        Uri imagePath = new Uri(InitWindow.UiFolder + info.NormalGraphPath, UriKind.Absolute);
                        ImageSource imageSource = new BitmapImage(imagePath);

                        Type ct = info.Control.GetType();

                        if (ct == typeof(Image))
                        {
                            Image imageAtr = info.Control as Image;
                            imageAtr.Source = imageSource;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure marks the control as failed, and InitLayout then stops
                    // configuring the remaining entries.
                    Console.WriteLine("Apply config to control failed!!! error msg:" + e.Message);
                    ok = false;
                }
            }   // end of if

            return ok;
        }

        // Prepare control list for config
        private void PrepareControlList()
        {
            // The window itself is registered under the section "PassCodePanel" so that
            // window-level keys such as Shadow reach it. Every section name must match a section
            // in the layout file, or GetSession fails for that entry.
            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel", this, null));
            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_lbProductName", lbProductName, null));

            // The close icon is given an image path only when X13.png exists, so a missing file
            // leaves the icon defined in XAML instead of pointing at a file that is not there.
            if (System.IO.File.Exists((InitWindow.UiFolder) + "X13.png"))
                m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_WindowClose", imWindowClose, "X13.png"));
            else
                m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_WindowClose", imWindowClose, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_Separator", Separator, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_lbContent", lbContent, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_tbPassCode", tbPassCode, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_lbTimerTitle", lbTimerTitle, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_lbTimerCount", lbTimerCount, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_btnCancel", btnCancel, null));

            m_ControlList.Add(new UIControlConfigInfo("PassCodePanel_btnOK", btnOK, null));
        }

        /// <summary>
        /// Switches the window to another mode: the listed controls are detached from the old grid,
        /// then re-placed from the new mode's layout file. Texts are not refreshed here;
        /// ResetLanguage reads the already-updated mType. AddEventHandler is not run again, so
        /// hover handlers are attached only if the close icon was visible at construction.
        /// </summary>
        public void ResetLayout(int type)
        {
            mType = type;
            RemoveFromParent();
            InitLayout(type);
        }

        /// <summary>
        /// A new reader is used for each call and disposed at the end. The layout file depends on
        /// the mode; both paths sit under the same TxPairing folder and differ only in file name.
        /// It returns false if parsing, grid loading or any control's configuration fails.
        /// </summary>
        private bool InitLayout(int type)
        {
            CTCConfigReader configReader = new CTCConfigReader();

            // set default value
            string gridCoordinate = GetDefaultGridCoordinate();

            bool ok = true;
            if (type == (int)passCodeWindowMode.TxPairing)
                ok = configReader.ParseConfig((InitWindow.UiFolder) + "\\Layout\\TxPairing\\PassCode_Window_Position.dat");
            else if (type == (int)passCodeWindowMode.ReceiverActivate)
                ok = configReader.ParseConfig((InitWindow.UiFolder) + "\\Layout\\TxPairing\\Activated_Window_Position.dat");
            if (ok == false)
            {
                Console.WriteLine("InitLayout failed!!! Config error");
            }
            else
            {
                // The "_Value_" section may carry a GridCoordinate attribute holding a XAML Grid.
                // An absent or empty value keeps the default empty grid.
                if (configReader.isAttributeExist("_Value_", "GridCoordinate"))
                {
                    String tempStr = configReader.stringValueForAttribute("_Value_", "GridCoordinate", "");
                    if ((tempStr != null) && (tempStr != ""))
                        gridCoordinate = tempStr;
                }

                try
                {
                    ParserContext pc = new ParserContext();

                    // ASCIIEncoding replaces every non-ASCII character with '?', so the
                    // GridCoordinate XAML must stay within ASCII.
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] textarray = encoding.GetBytes(gridCoordinate);

                    // The root element must be a Grid and must declare the WPF XAML namespaces, as
                    // the default string does; otherwise the cast or the parse throws and
                    // InitLayout returns false. Names declared inside it become targets for
                    // RefGrid.
                    Grid control = (Grid)XamlReader.Load(new System.IO.MemoryStream(textarray), pc);


                    // Clearing first drops any grid left by an earlier InitLayout call; the listed
                    // controls were already detached by RemoveFromParent, so they can be added to
                    // the new grid.
                    gdBase.Children.Clear();
                    gdBase.Children.Add(control);

                    // binding styles to controls

                    foreach (UIControlConfigInfo info in m_ControlList)
                    {
                        // gdBase is the search root, so RefGrid names are looked up only inside
                        // the grid that was just loaded and its children.
                        ok = ApplyConfig2Control(configReader, info, gdBase);
                        if (ok == false)
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("InitLayout failed!!! error msg:" + e.Message);
                    ok = false;
                }

            }

            // Runs on every path, including a failed parse, so the reader is disposed whenever
            // InitLayout returns.
            configReader.Dispose();
            configReader = null;
            return ok;
        }

        /// <summary>
        /// Fallback layout: one empty, auto-sized Grid named gdWinContainer, which a layout file
        /// without GridCoordinate can still name in its RefGrid values.
        /// </summary>
        private string GetDefaultGridCoordinate()
        {
            string defaultStr = "<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' x:Name='gdWinContainer' Width='auto' Height='auto' Margin='0,0,0,0'>\n    </Grid>";

            return defaultStr;
        }

        // load image
        public void LoadImage()
        {
            // Loads the normal close icon only when the icon is visible and X13.png exists;
            // otherwise the current Source stays.
            if (imWindowClose.Visibility == Visibility.Visible && System.IO.File.Exists((InitWindow.UiFolder) + "X13.png"))
            {
                BitmapImage bi = new BitmapImage();
                // BitmapImage.UriSource must be in a BeginInit/EndInit block
                bi.BeginInit();
                bi.UriSource = new Uri((InitWindow.UiFolder) + "X13.png");
                bi.EndInit();
                // Set the image source.
                imWindowClose.Source = bi;
            }
        }

        public void ChangeLocation()
        {
        }

        /// <summary>
        /// Forwards the close request to the callback; the window itself stays open unless the
        /// callback acts.
        /// </summary>
        private void WindowClose_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("20181219 - PassCodeWindow - WindowClose_Click is called");
            if(m_Callback != null)
            {
                m_Callback.onClose();
            }
        }

        /// <summary>
        /// The user declined, so OnCancel is forwarded; nothing happens if no callback has been
        /// registered.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            PMSystem.OutputDebugMessage("20181219 - PassCodeWindow - btnCancel_Click is called");
            if (m_Callback != null)
            {
                m_Callback.OnCancel();
            }
        }

        /// <summary>
        /// The user accepted, so OnFinish is forwarded; nothing happens if no callback has been
        /// registered.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            PMSystem.OutputDebugMessage("20181219 - PassCodeWindow - btnOK_Click is called");
            if(m_Callback != null)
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

        /// <summary>
        /// Attaches the hover image swap only if the close icon was visible after the first layout.
        /// A later ResetLayout that changes its visibility does not add or remove these handlers.
        /// </summary>
        private void AddEventHandler()
        {
            if (imWindowClose.Visibility == Visibility.Visible)
            {
                imWindowClose.MouseEnter += WindowClose_Eneter;
                imWindowClose.MouseLeave += WindowClose_Leave;
            }
        }

        /// <summary>
        /// Texts depend on mType, and each one is set only for a control that exists and is visible
        /// after layout. A Collapsed control keeps whatever content it had.
        /// </summary>
        public void ResetLanguage()
        {
            if (lbProductName != null && lbProductName.Visibility == Visibility.Visible)
            {
                if (mType == (int)passCodeWindowMode.TxPairing)
                    lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("TITLE", "TxPassCodeWindow", "PAIR");
                else if (mType == (int)passCodeWindowMode.ReceiverActivate)
                    lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("TITLE", "TxActivateWindow", "PRESENT");
            }

            if (lbContent != null && lbContent.Visibility == Visibility.Visible)
            {
                // For a mode other than 0 or 1 this stays empty, so lbContent is cleared.
                String oriString = "";
                if (mType == (int)passCodeWindowMode.TxPairing)
                    oriString = GuiService.GetDefaultGuiService().GetLanuageString("Content", "TxPassCodeWindow", "Enter the code below on&nbsp;the Orbisview screen to pair&nbsp;and start sharing");
                else if (mType == (int)passCodeWindowMode.ReceiverActivate)
                    oriString = GuiService.GetDefaultGuiService().GetLanuageString("Content", "TxActivateWindow", "Orbisview would like to share &nbsp;its screen.");

                // Each "&nbsp;" marker becomes a line break, for example "share &nbsp;its screen."
                // becomes "share " followed by a newline and "its screen.".
                if (oriString.Contains("&nbsp;"))
                    lbContent.Content = oriString.Replace("&nbsp;", "\n");
                else
                    lbContent.Content = oriString;
            }

            if (lbTimerTitle != null && lbTimerTitle.Visibility == Visibility.Visible)
            {
                // The timer title always comes from the TxPassCodeWindow section, and both button
                // texts always come from TxActivateWindow, whatever the mode.
                lbTimerTitle.Content = GuiService.GetDefaultGuiService().GetLanuageString("TimerTitle", "TxPassCodeWindow", "Time remaining");
            }


            if (btnCancel != null && btnCancel.Visibility == Visibility.Visible)
            {
                btnCancel.Content = GuiService.GetDefaultGuiService().GetLanuageString("BtCancel", "TxActivateWindow", "Decline");
            }

            if (btnOK != null && btnOK.Visibility == Visibility.Visible)
            {
                btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("BtOK", "TxActivateWindow", "Accept");
            }
        }

        /// <summary>
        /// Lets the user drag the window by its base element. DragMove throws unless the left
        /// button is down, which is why the button state is checked first.
        /// </summary>
        private void brBase_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Runs on mouse down, before any drag starts. Nothing in this window sets ResizeMode back
        /// afterwards, so it stays NoResize from the first press on.
        /// </summary>
        private void brBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (System.Windows.ResizeMode.NoResize != this.ResizeMode)
                {
                    //必须在Resize之前设置，否则会引发Resize行为。 
                    this.ResizeMode = System.Windows.ResizeMode.NoResize;
                    // Applies the new ResizeMode to the layout at once, so the change is in effect
                    // before a drag begins.
                    this.UpdateLayout();
                }
            }
        }

        private void OK_Eneter(object sender, RoutedEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
        }

        private void OK_Leave(object sender, RoutedEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
        }

        /// <summary>
        /// Shows the hover image X2.png while the mouse is over the close icon; if that file is
        /// missing, the current image stays.
        /// </summary>
        private void WindowClose_Eneter(object sender, RoutedEventArgs e)
        {
            if (imWindowClose.Visibility == Visibility.Visible && System.IO.File.Exists((InitWindow.UiFolder) + "X2.png"))
            {
                BitmapImage bi = new BitmapImage();
                // BitmapImage.UriSource must be in a BeginInit/EndInit block
                bi.BeginInit();
                bi.UriSource = new Uri((InitWindow.UiFolder) + "X2.png");
                bi.EndInit();
                // Set the image source.
                imWindowClose.Source = bi;
            }
        }

        /// <summary>
        /// Puts back the normal X13.png image when the mouse leaves, matching the image LoadImage
        /// sets.
        /// </summary>
        private void WindowClose_Leave(object sender, RoutedEventArgs e)
        {
            if (imWindowClose.Visibility == Visibility.Visible && System.IO.File.Exists((InitWindow.UiFolder) + "X13.png"))
            {
                BitmapImage bi = new BitmapImage();
                // BitmapImage.UriSource must be in a BeginInit/EndInit block
                bi.BeginInit();
                bi.UriSource = new Uri((InitWindow.UiFolder) + "X13.png");
                bi.EndInit();
                // Set the image source.
                imWindowClose.Source = bi;
            }
        }

        /// <summary>
        /// Holds a single listener: a new registration replaces the old one, and passing null
        /// unregisters so that later clicks do nothing.
        /// </summary>
        public void registryCallBack(Callback call_back)
        {
            if(m_Callback != null)
            {
                m_Callback = null;
            }
            m_Callback = call_back;
        }
        /// <summary>
        /// Parses with the invariant culture, so "2.5" always gives 2.5 whatever the system locale
        /// is. Bad text throws FormatException, which ApplyConfig2Control catches as a failed
        /// control.
        /// </summary>
        public Double doubleStringToDouble(String inputStr)
        {
            Double l = Double.Parse(inputStr, System.Globalization.CultureInfo.InvariantCulture);

            return l;
        }
    }
}
