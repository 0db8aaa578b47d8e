/*
 * Backs a two-tab settings window. The Settings tab is filled from the AppSetting object, the
 * registry, the config data and two ini files. The Paired Devices tab is built from
 * InitWindow.PairingData. The constructor runs a fixed chain: create the combo items, load saved
 * values, apply the ini-driven layout and styles, set localized labels, then fill the paired list.
 * Apply reads the controls back into AppSetting, saves it and offers a restart, while the soft AP,
 * pairing, update, log and transfer buttons each act at once. Soft AP state lives in static fields
 * so it outlives the window, and the pairing flow steps through WarningWindow callbacks keyed on
 * the mMessageType string.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using Validator;
using TalviVel;
using PeerMedia;
using NSSModel;
using Newtonsoft;


using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

using System.Collections.Generic;

namespace DraveRia
{
    /// <summary>
    /// TabSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TabSettingWindow : Window, WarningWindow.Callback
    {
        /// <summary>
        /// Win32 lookup of a top-level window by class and/or title. The handle comes back as an
        /// int, and CheckUpdateBtn_Click treats a positive value as a match.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Win32 message send, used only to reach the window that FindWindow located in
        /// CheckUpdateBtn_Click.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Because AP_Status is static, every instance of this window gives the same answer, and
        /// the value persists after the window closes.
        /// </summary>
        public static bool get_APStatus() { return AP_Status; }
        /// <summary>
        /// Lets other code seed the shared soft AP state. LoadSetting reads these statics, so a
        /// window opened afterwards shows Disable plus the stored SSID and password when status is
        /// true.
        /// </summary>
        public static void set_SoftAPdata(bool status, string s_ssid, string s_pwd)
        {
            SSID = s_ssid;
            PWD = s_pwd;
            AP_Status = status;

        }

        /// <summary>
        /// Returns the SSID last stored by set_SoftAPdata or by a successful enable in
        /// EnableSfotAPBtn_Click. It is null until one of those runs.
        /// </summary>
        public static string get_SSID() { return SSID; }
        /// <summary>
        /// Static soft AP state shared by all instances. ApplyBtn_Click saves these three statics
        /// rather than the text boxes, so only an SSID and password that went through a successful
        /// enable, or came in through set_SoftAPdata, are saved.
        /// </summary>
        private static bool AP_Status = false;
        private static string SSID;
        private static string PWD;
        /// <summary>
        /// Paired entries already added to the list box whose item containers have not yet been
        /// filled in. OnPairedListBoxGeneratorStatusChanged drains this list once the generator has
        /// built the containers.
        /// </summary>
        private List<PairedInfoForListBox> m_UnvisualPairedInfoInListBox = new List<PairedInfoForListBox>();
        /// <summary>
        /// Holds at most one pairing window. It is created on demand by the callback flow, reused
        /// while open, and reset to null in pairingWindow_Closed.
        /// </summary>
        private PairingWindow pairingWindow;

        /// <summary>
        /// Read by the constructor, the checkbox handlers and SetLoginCodeStatus to decide whether
        /// state changes also recolour labels and borders.
        /// </summary>
        private bool isBRISALIO = false;
        /// <summary>
        /// Warning dialog created lazily in PairingBtn_Click; the same instance shows every step of
        /// the pairing flow.
        /// </summary>
        private WarningWindow warningWindow = null;
        /// <summary>
        /// Names the pairing step the warning dialog currently shows: empty, "warning",
        /// "pairing_type" or "show_pairing_information". OnFinish branches on it, so each place
        /// that shows the dialog sets it first.
        /// </summary>
        private string mMessageType = "";
        /// <summary>
        /// Set true only in video pairing mode. When the pairing_type step finishes, it makes
        /// OnFinish insert the hold-button instruction step before opening the pairing window.
        /// </summary>
        private bool showMessageToUser = false;

        /// <summary>
        /// The order of these calls matters. Combo items must exist before LoadSetting selects
        /// saved values. LoadSetting must run before InitLayout, which reads the connecting-name
        /// box's enabled state. ResetLanguage runs after InitLayout, so its localized attendee
        /// label replaces the one read from Position.ini.
        /// </summary>
        public TabSettingWindow()
        {
            InitializeComponent();
            // FindResource throws when the key is missing rather than returning null. The null
            // check only covers a resource that exists but holds null, and a value that isn't a
            // Style yields a null Style.
            object node = this.FindResource("GlobalFontStyle");
            if (node != null)
            {
                this.Style = node as Style;
            }

            LoadSwitchComboBox();
            // Four characters match the four-digit rule that ApplyBtn_Click enforces when the code
            // switch is On.
            LoginCodeTextBox.MaxLength = 4;
            LoadSetting();
            // InitLayout sets isBRISALIO, so it must run before the colour block below, which
            // reads that flag.
            InitLayout();
            ResetLanguage();
            string sClientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            VersionTextBox.Text = sClientVersion;

            // Items are ordered On, Off, Random, so any index other than 0 means the code is not
            // used and the box is disabled. For example, a saved m_codeSwitch of 2 selects Random
            // at index 2 and disables the box.
            if (CodeSwitchComboBox.SelectedIndex != 0)
            {
                this.LoginCodeTextBox.IsEnabled = false;
                if (this.isBRISALIO)
                {
                    BrushConverter tempBrushConverter = new BrushConverter();
                    // #FFD0D0D0 is the grey 208,208,208 that SetLoginCodeStatus also uses for the
                    // disabled login code.
                    this.LoginCodeTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FFD0D0D0");
                    this.LoginCodeLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("#FFD0D0D0");
                }
            }
            else
            {
                if (this.isBRISALIO)
                {
                    BrushConverter tempBrushConverter = new BrushConverter();
                    // The enabled look: #FF1474A4 equals the ARGB 255,20,116,164 border in
                    // SetLoginCodeStatus, with a black label.
                    this.LoginCodeTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    this.LoginCodeLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                }
            }
            // The update button stays enabled only when ConfigSetting reports a config. Otherwise
            // it is disabled, and greyed in the BRISALIO style.
            if (!ConfigSetting.CheckConfig())
            {
                this.CheckUpdateBtn.IsEnabled = false;
                if (this.isBRISALIO)
                {
                    this.CheckUpdateBtn.Foreground = new SolidColorBrush(Color.FromArgb(255, 136, 136, 136));
                }
            }

            // The close image is wired in code: hovering swaps its picture, and a mouse press
            // closes the window.
            WindowClose.MouseEnter += WindowClose_Eneter;
            WindowClose.MouseLeave += WindowClose_Leave;
            WindowClose.MouseDown += WindowClose_Click;

            PairedDeviceList.SelectionChanged += PairedDeviceList_SelectionChanged;
            PairedDeviceList.MouseLeftButtonDown += PairedDeviceList_MouseLeftButtonDown;
            PairedDeviceList.MouseLeftButtonUp += PairedDeviceList_MouseLeftButtonUp;
            // Fires as the list box builds item containers. The named parts inside each paired
            // item's template can only be filled after that; see
            // OnPairedListBoxGeneratorStatusChanged.
            PairedDeviceList.ItemContainerGenerator.StatusChanged += OnPairedListBoxGeneratorStatusChanged;
            // Clears first so the list box and the pending list start out in step, then adds one
            // entry per pairing record.
            CleanPairedDeviceList();
            AddPairedInfoToPairedDeviceList();
        }

        /// <summary>
        /// Sets the idle close-button image; WindowClose_Leave restores the same file after a
        /// hover.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BitmapImage bimg = new BitmapImage();
            bimg.BeginInit();
            bimg.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            bimg.EndInit();
            WindowClose.Source = bimg;
        }

        /// <summary>
        /// DragMove throws InvalidOperationException unless the left button is down, for example
        /// when the border is pressed with the right button, so the exception is swallowed.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }
        /// <summary>
        /// Hover image for the close button; WindowClose_Leave switches back to the idle image.
        /// </summary>
        private void WindowClose_Eneter(object sender, RoutedEventArgs e)
        {
            BitmapImage bimg = new BitmapImage();
            bimg.BeginInit();
            bimg.UriSource = new Uri(InitWindow.UiFolder + "X2.png");
            bimg.EndInit();
            WindowClose.Source = bimg;
        }
        private void WindowClose_Leave(object sender, RoutedEventArgs e)
        {
            BitmapImage bimg = new BitmapImage();
            bimg.BeginInit();
            bimg.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            bimg.EndInit();
            WindowClose.Source = bimg;
        }
        /// <summary>
        /// Closes only this window. Soft AP state lives in statics and is not changed.
        /// </summary>
        private void WindowClose_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Builds the item lists from localized strings. Later code selects and compares items by
        /// those same strings, so stored values are mapped to and from text rather than indexes.
        /// The indexes set here are defaults for any value LoadSetting does not override.
        /// </summary>
        private void LoadSwitchComboBox()
        {
            List<string> LoginCodeList = new List<string>();
            LoginCodeList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            LoginCodeList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            LoginCodeList.Add(GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_DATA_RANDOM", "SettingWindow", "Random"));
            CodeSwitchComboBox.ItemsSource = LoginCodeList;
            CodeSwitchComboBox.SelectedIndex = 0;

            // Attendee preview choices, shown next to the (Sec.) unit label. ApplyBtn_Click parses
            // the chosen text back with int.TryParse.
            List<string> AttendeeComboBoxList = new List<string>();
            AttendeeComboBoxList.Add("0");
            AttendeeComboBoxList.Add("1");
            AttendeeComboBoxList.Add("3");
            AttendeeComboBoxList.Add("5");
            AttendeeComboBoxList.Add("10");
            AttendeeComboBoxList.Add("20");
            AttendeeComboBoxList.Add("30");
            AttendeeComboBoxList.Add("60");
            AttendeeComboBox.ItemsSource = AttendeeComboBoxList;
            AttendeeComboBox.SelectedIndex = 0;

            List<string> OverwriteComboBoxList = new List<string>();
            OverwriteComboBoxList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            OverwriteComboBoxList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            OverwriteComboBox.ItemsSource = OverwriteComboBoxList;
            OverwriteComboBox.SelectedIndex = 0;

            List<string> HardwareDecodeList = new List<string>();
            HardwareDecodeList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            HardwareDecodeList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            HardwareDecodeComboBox.ItemsSource = HardwareDecodeList;
            // Index 1 is Off. LoadSetting then selects from m_bHardwareDecodeEnable.
            HardwareDecodeComboBox.SelectedIndex = 1;

            // The display order HotSpot, Ethernet, WiFi differs from the stored codes (0 Ethernet,
            // 1 WiFi, 2 HotSpot). The default index 1 (Ethernet) therefore corresponds to stored
            // code 0.
            List<string> NetworkPriorityList = new List<string>();
            NetworkPriorityList.Add(GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_HOTSPOT", "SettingWindow", "HotSpot"));
            NetworkPriorityList.Add(GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_ETHERNET", "SettingWindow", "Ethernet"));
            NetworkPriorityList.Add(GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_WIFI", "SettingWindow", "WiFi"));
            NetworkPriorityComboBox.ItemsSource = NetworkPriorityList;
            NetworkPriorityComboBox.SelectedIndex = 1;

            List<string> AirViewList = new List<string>();
            AirViewList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            AirViewList.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            AirViewComboBox.ItemsSource = AirViewList;
            // Index 1 is Off. LoadSetting then selects from m_bAirViewEnable.
            AirViewComboBox.SelectedIndex = 1;
        }
        /// <summary>
        /// Fills the controls from several sources. The config data supplies the serial key. The
        /// registry key named by AppSetting.RegistryKey supplies the names, login code, overwrite
        /// and attendee values. The AppSetting object supplies the code switch, network priority,
        /// hardware decode and AirView values. The static soft AP state is shown last.
        /// </summary>
        private void LoadSetting()
        {
            #region Version / Key Binding
            // When a config exists and hw_param is set, the key text comes from the config. When
            // hw_param is null, or there is no config at all, the trial information fills the key
            // box. A config that loads as null leaves the key box as XAML set it.
            if (ConfigSetting.CheckConfig())
            {
                ConfigData tempConfigData = ConfigSetting.LoadConfig();
                if (tempConfigData != null)
                {
                    if (tempConfigData.hw_param != null)
                    {
                        // A null or empty key leaves the box empty.
                        string sKeyText = string.Empty;
                        if (tempConfigData.key != null && tempConfigData.key != string.Empty)
                        {
                            sKeyText = tempConfigData.key;
                        }
                        if (tempConfigData.available_time != null && tempConfigData.available_time != string.Empty)
                        {
                            Convert.ToDateTime(tempConfigData.available_time);
                        }
                        KeyTextBox.Text = sKeyText;
                    }
                    else
                    {
                        LoadTrialVersionInfo();
                    }
                }
            }
            else
            {
                LoadTrialVersionInfo();
            }
            #endregion

            AppSetting tempSetting = AppSetting.GetDefaultSetting();
            // Opened writable. GetValue is called on the result with no null check, so this key
            // has to exist under HKCU before the window is built.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(tempSetting.RegistryKey, true);

            // A missing ServerName falls back to this machine's host name.
            this.ServerNameTextBox.Text = Convert.ToString(regKey.GetValue("ServerName", System.Net.Dns.GetHostName()));
            this.LoginCodeTextBox.Text = Convert.ToString(regKey.GetValue("LoginCode", string.Empty));
            // Asks the input method for half-width alphanumeric entry in the login code box.
            System.Windows.Input.InputScope inputScope = new System.Windows.Input.InputScope();
            System.Windows.Input.InputScopeName inputScopeName = new System.Windows.Input.InputScopeName();
            inputScopeName.NameValue = System.Windows.Input.InputScopeNameValue.AlphanumericHalfWidth;
            inputScope.Names.Add(inputScopeName);
            LoginCodeTextBox.InputScope = inputScope;
            this.ConnectingNameTextBox.Text = Convert.ToString(regKey.GetValue("ConnectingName", ""));

            // The default 1 means a missing value shows the box checked and the name box disabled.
            // Values other than 0 and 1 leave both controls as XAML set them.
            int nConnectNameSwitch = Convert.ToInt32(regKey.GetValue("ConnectingNameSwitch", 1));
            switch (nConnectNameSwitch)
            {
                case 0:
                    this.ConnectingNameTextBox.IsEnabled = true;
                    cbConnectingNameSwitch.IsChecked = false;
                    break;
                case 1:
                    this.ConnectingNameTextBox.IsEnabled = false;
                    cbConnectingNameSwitch.IsChecked = true;
                    break;
                default:
                    break;
            }
            try
            {
                // Stored codes are 0 Off, 1 On and 2 Random. Only On keeps the login code read
                // from the registry; the other two clear the box. An unknown code keeps the On
                // default from LoadSwitchComboBox.
                int switch_code = tempSetting.m_codeSwitch;
                switch (switch_code)
                {
                    case 0:
                        this.LoginCodeTextBox.Text = string.Empty;
                        CodeSwitchComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
                        break;
                    case 1:
                        CodeSwitchComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
                        break;
                    case 2:
                        this.LoginCodeTextBox.Text = string.Empty;
                        CodeSwitchComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_DATA_RANDOM", "SettingWindow", "Random");
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // Fallback when reading the code switch throws. The registry LoginSwitch value is
                // used directly as the item text, and anything but the localized On clears the
                // login code.
                string sSwitchData = Convert.ToString(regKey.GetValue("LoginSwitch"));
                CodeSwitchComboBox.SelectedItem = sSwitchData;
                if (sSwitchData != GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
                {
                    this.LoginCodeTextBox.Text = string.Empty;
                }
            }
            try
            {
                // Stored priority codes are 0 Ethernet, 1 WiFi and 2 HotSpot. An unknown code
                // keeps the Ethernet default.
                int nNetPriority = tempSetting.m_netPrioritySwitch;
                switch (nNetPriority)
                {
                    case 0:
                        NetworkPriorityComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_ETHERNET", "SettingWindow", "Ethernet");
                        break;
                    case 1:
                        NetworkPriorityComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_WIFI", "SettingWindow", "WiFi");
                        break;
                    case 2:
                        NetworkPriorityComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_HOTSPOT", "SettingWindow", "HotSpot");
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // Fallback reads NetPrioritySwitch as display text and selects it directly.
                string EnetPrioritySwictData = Convert.ToString(regKey.GetValue("NetPrioritySwitch"));
                NetworkPriorityComboBox.SelectedItem = EnetPrioritySwictData;
            }
            // OverwriteEnable defaults to true when missing, so a setting never saved shows On.
            bool bOverwrite = Convert.ToBoolean(regKey.GetValue("OverwriteEnable", true));
            if(bOverwrite)
            {
                OverwriteComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
            }
            else
            {
                OverwriteComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
            }
            // Sets Text rather than SelectedItem, so the registry number is shown as its string;
            // the default is 3.
            AttendeeComboBox.Text = Convert.ToString(regKey.GetValue("AttendeePreview", 3));

            bool bHardwareDecode = tempSetting.m_bHardwareDecodeEnable;
            if (bHardwareDecode)
            {
                HardwareDecodeComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
            }
            else
            {
                HardwareDecodeComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
            }

            // Because this state is static, reopening the window after a successful enable shows
            // Disable and the SSID and password that were used.
            if (AP_Status == true)
            {
                EnableSfotAPBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_DISABLE_BTN", "SettingWindow", "Disable");
                PwdBox.Text = PWD;
                SsidTextBox.Text = SSID;

            }
            bool bAirView = tempSetting.m_bAirViewEnable;
            if (false == bAirView)
            {
                AirViewComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
            }
            else
            {
                AirViewComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
            }
        }
        /// <summary>
        /// Shows trial status when HKCU\SOFTWARE\UUID exists and "No data" otherwise. The Tag value
        /// is passed through Encryption.DecryptFile and parsed as a date. The key box shows the
        /// localized trial text.
        /// </summary>
        private void LoadTrialVersionInfo()
        {
            // The key is opened only as an existence test and is disposed by the using block. The
            // Tag value itself is read through Registry.GetValue with the full path, with "No
            // Data" as the default when Tag is missing.
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("SOFTWARE\\UUID"))
            {
                if (software != null)
                {
                    //取得時間
                    string strDefaultValue = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\UUID", "Tag", "No Data");
                    string decryptDefaultValue = Encryption.DecryptFile(strDefaultValue);
                    DateTime mDateInit = Convert.ToDateTime(decryptDefaultValue);
                    //到期時間

                    DateTime dtExpired = mDateInit.AddDays(30);

                    TimeZone CurTimeZone = TimeZone.CurrentTimeZone;
                    CurTimeZone.ToLocalTime(Convert.ToDateTime(dtExpired));
                    KeyTextBox.Text = GuiService.GetDefaultGuiService().GetLanuageString("KEY_TEXTBOX", "SettingWindow", "Trial Version");
                }
                else
                {
                    KeyTextBox.Text = "No data";
                }
            }
        }
        /// <summary>
        /// Applies the ini-driven layout. Position.ini controls the title, soft AP panel, attendee
        /// label and pairing button. Functions.ini's Newi3Standby flag restyles the whole window,
        /// and within that block Position.ini's Button_Style 1 switches to the BRISALIO look. When
        /// Position.ini is missing, the early return skips all of this, including the Newi3Standby
        /// block.
        /// </summary>
        private void InitLayout()
        {
            try
            {
                //Initial Title
                if (System.IO.File.Exists(InitWindow.UiFolder + "\\Position.ini"))
                {
                    TalviVel.GetIniFile myIni = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Position.ini");

                    // The title is empty when the ini has no entry.
                    this.Title = myIni.GetStrValue("Title", "TabSettingWindow", "");

                    bool bSoftAPModePanel = true;
                    // An ini value of 1, which is also the default, shows the panel, and 0
                    // collapses it. Convert.ToBoolean on an int is true for any nonzero value.
                    bSoftAPModePanel = Convert.ToBoolean(myIni.GetIntValue("SettingWindow_SoftAPModePanel", "Visible", 1));
                    if (bSoftAPModePanel)
                    {
                        this.SoftAPModePanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.SoftAPModePanel.Visibility = Visibility.Collapsed;
                    }
                    //Hardware Decode
                    PropertyManagerManaged tempPMPMgr = PropertyManagerManaged.defaultPropertyManager();
                    // Starts as false, so the hardware decode panel is hidden unless the property
                    // manager writes true. A non-bool value makes the cast throw, and the outer
                    // catch absorbs it.
                    object tempObjHardware = false;
                    tempPMPMgr.GetProperty("PM_Property_Decoder_HasQS264", ref tempObjHardware);
                    if (!(bool)tempObjHardware)
                    {
                        this.HardwareDecodePanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.HardwareDecodePanel.Visibility = Visibility.Visible;
                    }
                    //Attendee...
                    string sAttendee = myIni.GetStrValue("SettingWindow_Attendee", "Label", "Attendee Preview");
                    this.AttendeeLabel.Content = sAttendee;

                    bool bPairingBtn = true;
                    // The default 0 hides the pairing button unless the ini enables it.
                    bPairingBtn = Convert.ToBoolean(myIni.GetIntValue("SettingWindow_PairingBtn", "Visible", 0));
                    if (bPairingBtn)
                    {
                        this.PairingBtn.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.PairingBtn.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Returning here skips the Functions.ini styling below. Only an exception
                    // inside the block falls through to it.
                    return;
                }
            }
            catch
            {
                // Do nothing
            }

            // Reached whenever Position.ini exists, even if reading part of it threw above.
            bool _bNewi3Basic = false;
            TalviVel.GetIniFile myFunctionIni = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            // A nonzero Newi3Standby selects the restyled layout. With 0, the XAML look stays and
            // isBRISALIO stays false.
            _bNewi3Basic = Convert.ToBoolean(myFunctionIni.GetIntValue("Functions", "Newi3Standby", 0));
            if (_bNewi3Basic)
            {
                DropShadowEffect tempEffect = new DropShadowEffect();
                brBase.Effect = tempEffect;
                BrushConverter tempBrushConverter = new BrushConverter();

                //Base (Border)
                brBase.Background = (Brush)tempBrushConverter.ConvertFrom("#FF484848");
                brBase.CornerRadius = new CornerRadius(14.0);
                brBase.BorderThickness = new Thickness(0.0);
                brBase.Margin = new Thickness(5.0, 5.0, 5.0, 5.0);
                brBase.Opacity = 1.0;

                //Grid_Image
                brBase1.Height = new GridLength(1,GridUnitType.Star);

                //Grid_Setting
                brBase2.Height = new GridLength(14, GridUnitType.Star);

                //Grid_Button
                brBase3.Height = new GridLength(1, GridUnitType.Star);

                //SettingTabControl (TabControl)
                SettingTabControl.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                SettingTabControl.Margin = new Thickness(-4.0, 0, -6.0, 0);
                SettingTabControl.Opacity = 1.0;

                //TabItem
                BasicTab.Width = 336;
                BasicTab.Opacity = 1.0;
                PairedDeviceTab.Width = 336;
                PairedDeviceTab.Opacity = 1.0;

                //ApplyBtn1
                ApplyBtn1.Visibility = Visibility.Visible;
                ApplyBtn.Visibility = Visibility.Collapsed;

                //Software Server Name
                ServerNameLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                ServerNameLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                ServerNameLabel.FontWeight = FontWeights.Normal;

                ServerNameTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                ServerNameTextBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                ServerNameTextBox.FontWeight = FontWeights.Normal;

                //Login Code
                LoginCodeLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                LoginCodeLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                LoginCodeLabel.FontWeight = FontWeights.Normal;

                LoginCodeTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                LoginCodeTextBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                LoginCodeTextBox.FontWeight = FontWeights.Normal;

                //Login Code Switch
                CodeSwitchLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                CodeSwitchLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                CodeSwitchLabel.FontWeight = FontWeights.Normal;

                //Mode Overwrite
                OverwriteLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                OverwriteLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                OverwriteLabel.FontWeight = FontWeights.Normal;

                //Attendee Preview
                AttendeeLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                AttendeeLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                AttendeeLabel.FontWeight = FontWeights.Normal;

                //Log
                Loglabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                Loglabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                Loglabel.FontWeight = FontWeights.Normal;

                //Version
                VersionTextLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                VersionTextLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                VersionTextLabel.FontWeight = FontWeights.Normal;
                VersionTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                VersionTextBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                VersionTextBox.FontWeight = FontWeights.Normal;

                //Serial Number
                KeyTextLbel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                KeyTextLbel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                KeyTextLbel.FontWeight = FontWeights.Normal;
                KeyTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                KeyTextBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                KeyTextBox.FontWeight = FontWeights.Normal;

                //Set SoftAP Password
                PwdBoxLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                PwdBoxLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                PwdBoxLabel.FontWeight = FontWeights.Normal;

                //Hardware Decode
                HardwareDecodeLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                HardwareDecodeLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                HardwareDecodeLabel.FontWeight = FontWeights.Normal;

                //Connecting Name
                ConnectingNameLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                ConnectingNameLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                ConnectingNameLabel.FontWeight = FontWeights.Normal;
                cbConnectingNameSwitch.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                cbConnectingNameSwitch.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                cbConnectingNameSwitch.FontWeight = FontWeights.Normal;

                // NetworkPriority
                NetworkPriorityLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                NetworkPriorityLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                NetworkPriorityLabel.FontWeight = FontWeights.Normal;

                // AirView
                AirViewLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                AirViewLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                AirViewLabel.FontWeight = FontWeights.Normal;

                // SSID
                SsidTextLabel1.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                SsidTextLabel1.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                SsidTextLabel1.FontWeight = FontWeights.Normal;
                SsidTextLabel2.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                SsidTextLabel2.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                SsidTextLabel2.FontWeight = FontWeights.Normal;
                SsidTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                SsidTextBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                SsidTextBox.FontWeight = FontWeights.Normal;


                AttendeeLabel_Unit.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                AttendeeLabel_Unit.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                AttendeeLabel_Unit.FontWeight = FontWeights.Normal;

                PairedDeviceLabel.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                PairedDeviceLabel.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                PairedDeviceLabel.FontWeight = FontWeights.Normal;

                //PWD
                PwdBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                PwdBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                PwdBox.FontWeight = FontWeights.Normal;
                //Connecting Name TextBox
                ConnectingNameTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                ConnectingNameTextBox.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                ConnectingNameTextBox.FontWeight = FontWeights.Normal;
                //Check Update
                CheckUpdateBtn.Background = (Brush)tempBrushConverter.ConvertFrom("#EBEBEB");
                CheckUpdateBtn.Foreground = (Brush)tempBrushConverter.ConvertFrom("Black");
                CheckUpdateBtn.FontWeight = FontWeights.Normal;

                // The colour defaults 255,72,72,72 equal #FF484848, the base colour set earlier in
                // this block.
                TalviVel.GetIniFile myPositionIni = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Position.ini");
                int nButtonStyle = myPositionIni.GetIntValue("TabSetting_Setting", "Button_Style", 0);
                int nBgColorA = myPositionIni.GetIntValue("TabSetting_Setting", "Bg_Color_A", 255);
                int nBgColorR = myPositionIni.GetIntValue("TabSetting_Setting", "Bg_Color_R", 72);
                int nBgColorG = myPositionIni.GetIntValue("TabSetting_Setting", "Bg_Color_G", 72);
                int nBgColorB = myPositionIni.GetIntValue("TabSetting_Setting", "Bg_Color_B", 72);
                // Each channel is cast to byte without a range check. In C#'s default unchecked
                // context an ini value of 300 becomes 44 (300 − 256).
                Color tempColor = Color.FromArgb((byte)nBgColorA, (byte)nBgColorR, (byte)nBgColorG, (byte)nBgColorB);

                #region BRISALIO UI
                // Button style 1 turns on the BRISALIO look. The isBRISALIO flag set here also
                // drives the colours in the checkbox and login-code handlers for the rest of the
                // window's life.
                if (nButtonStyle == 1)
                {
                    //Base (Border)
                    brBase3.Height = new GridLength(0.5, GridUnitType.Star);
                    isBRISALIO = true;
                    //Base (Border)
                    brBase.Background = (Brush)tempBrushConverter.ConvertFrom("#FF484848");
                    brBase.CornerRadius = new CornerRadius(6.0);
                    brBase.BorderThickness = new Thickness(0.0);
                    brBase.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                    brBase.Opacity = 1.0;

                    // Replaces the background set a few lines up, so the Position.ini colour is
                    // the one shown.
                    brBase.Background = new SolidColorBrush(tempColor);

                    //SettingTabControl (TabControl)
                    SettingTabControl.Background = (Brush)tempBrushConverter.ConvertFrom("White");
                    // Casting with as yields null if the resource is not a Style; FindResource
                    // itself throws when the key is absent.
                    Style TextBoxBRISALIOStyle = this.FindResource("TextBoxBRISALIO") as Style;
                    this.VersionTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    this.VersionTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    this.VersionTextBox.FontSize = 14;
                    this.KeyTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    this.KeyTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    this.KeyTextBox.FontSize = 14;
                    LoginCodeTextBox.Style = TextBoxBRISALIOStyle;
                    // InitLayout runs before the constructor decides whether the login code box is
                    // enabled, so this sees the XAML state. The constructor's colour block
                    // afterwards sets the final border and label colours.
                    if (LoginCodeTextBox.IsEnabled)
                    {
                        LoginCodeTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    }
                    else
                    {
                        LoginCodeTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FFF0F0F0");
                    }

                    LoginCodeTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    LoginCodeTextBox.FontSize = 14;
                    ServerNameTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    ServerNameTextBox.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    ServerNameTextBox.FontSize = 14;

                    ConnectingNameTextBox.Style = TextBoxBRISALIOStyle;
                    ConnectingNameTextBoxBorder.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    ConnectingNameTextBox.BorderBrush = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    ConnectingNameTextBox.FontSize = 14;
                    // LoadSetting has already run, so this reflects the registry
                    // ConnectingNameSwitch value. The checkbox handlers repeat these same two
                    // colour sets on later toggles.
                    if (ConnectingNameTextBox.IsEnabled)
                    {
                        ConnectingNameLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                        ConnectingNameTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));
                        ConnectingNameTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    }

                    else
                    {
                        ConnectingNameLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 208, 208, 208));
                        ConnectingNameTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(208, 208, 208, 208));
                        ConnectingNameTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    }

                    Style ComboBoxBRISALIOStyle = this.FindResource("ComboBoxBRISALIO") as Style;
                    HardwareDecodeComboBox.Style = ComboBoxBRISALIOStyle;
                    CodeSwitchComboBox.Style = ComboBoxBRISALIOStyle;
                    NetworkPriorityComboBox.Style = ComboBoxBRISALIOStyle;
                    AirViewComboBox.Style = ComboBoxBRISALIOStyle;
                    AttendeeComboBox.Style = ComboBoxBRISALIOStyle;
                    OverwriteComboBox.Style = ComboBoxBRISALIOStyle;

                    HardwareDecodeComboBox.FontSize = 14;
                    CodeSwitchComboBox.FontSize = 14;
                    NetworkPriorityComboBox.FontSize = 14;
                    AirViewComboBox.FontSize = 14;
                    AttendeeComboBox.FontSize = 14;
                    OverwriteComboBox.FontSize = 14;
                    Style CheckBoxBRISALIOStyle = this.FindResource("CheckBoxBRISALIO") as Style;
                    this.cbConnectingNameSwitch.Style = CheckBoxBRISALIOStyle;

                    CheckUpdateBtn.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    CheckUpdateBtn.Foreground = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    PairingBtn.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    PairingBtn.Foreground = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    LogBtn.Background = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    LogBtn.Foreground = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");


                    ApplyBtn1.Visibility = Visibility.Collapsed;
                    ApplyBtn.Visibility = Visibility.Visible;

                    ApplyBtn.Background = (Brush)tempBrushConverter.ConvertFrom("#FF1474A4");
                    ApplyBtn.Foreground = (Brush)tempBrushConverter.ConvertFrom("#FFFFFFFF");
                    ApplyBtn.Margin = new Thickness(530.0, 40.0, 0.0, 0.0);
                    Style TabItemBrisalioStyle = this.FindResource("TabItemBRISALIO") as Style;
                    this.BasicTab.Style = TabItemBrisalioStyle;
                    this.PairedDeviceTab.Style = TabItemBrisalioStyle;
                }
                #endregion
            }
        }
        /// <summary>
        /// Sets every label, button and tab header through GuiService. Each call passes a key, the
        /// SettingWindow section and an English default.
        /// </summary>
        private void ResetLanguage()
        {
            this.ServerNameLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("SERVER_NAME", "SettingWindow", "Software Server Name");
            this.PairingBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_BTN", "SettingWindow", "WiFi HDMI Tx Pairing");
            this.LoginCodeLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("LOGIN_CODE_NAME", "SettingWindow", "Login Code");
            this.CodeSwitchLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_NAME", "SettingWindow", "Login Code Switch");
            this.OverwriteLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("MODE_OVERRIDE_NAME", "SettingWindow", "Basic mode overwrite");
            this.AttendeeLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("ATTENDEE_NAME", "SettingWindow", "Attendee Preview");
            this.AttendeeLabel_Unit.Content = GuiService.GetDefaultGuiService().GetLanuageString("ATTENDEE_UNIT", "SettingWindow", "(Sec.)");
            this.Loglabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("LOG_NAME", "SettingWindow", "Log Output");
            this.LogBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("LOG_BTN", "SettingWindow", "Send To Desktope");
            this.VersionTextLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("VERSION_NAME", "SettingWindow", "Version");
            this.CheckUpdateBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("CHECK_UPDATE_BTN_UPDATE", "SettingWindow", "Update");
            this.KeyTextLbel.Content = GuiService.GetDefaultGuiService().GetLanuageString("SERIAL_NUMBER_NAME", "SettingWindow", "Serial Number");
            this.HardwareDecodeLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("HARDWAE_DECODE_NAME", "SettingWindow", "Hardware Decode");
            this.ConnectingNameLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("CONNECTING_NAME", "SettingWindow", "Connect To");
            this.NetworkPriorityLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_NAME", "SettingWindow", "Network Priority");
            this.AirViewLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("AIR_VIEW_NAME", "SettingWindow", "AirView");
            this.ApplyBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("APPLY_BTN", "SettingWindow", "Apply");
            this.BasicTab.Header = GuiService.GetDefaultGuiService().GetLanuageString("BASIC_TAB", "SettingWindow", "Settings");
            this.PairedDeviceTab.Header = GuiService.GetDefaultGuiService().GetLanuageString("PAIR_TAB", "SettingWindow", "Paired Devices");
            this.PairedDeviceLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIR_TAB_TITLE", "SettingWindow", "Currently paired with:");
        }
        /// <summary>
        /// Toggles the soft AP through the helper service broker. Disabling needs no input.
        /// Enabling needs a non-empty SSID and a password of at least eight characters, and on
        /// success stores both in the statics. A null broker returns before anything happens,
        /// including the standby update at the end.
        /// </summary>
        private void EnableSfotAPBtn_Click(object sender, RoutedEventArgs e)
        {
            HelperServiceBrokerManaged tempBroker = HelperServiceBrokerManaged.defaultHelperServiceBroker();
            Dictionary<string, object> inData = new Dictionary<string, object>();
            Dictionary<string, object> outData = new Dictionary<string, object>();
            // Checked after the dictionaries are built but before any UI change.
            if (tempBroker == null) return;
            if (AP_Status == true)
            {
                // Output is passed as null; only the command's boolean result decides whether the
                // button text and state go back to Enable.
                bool tempIssue = tempBroker.IssueCommand("PM_HS_CMD_Disable_SoftAP", inData, null);
                if (tempIssue)
                {
                    EnableSfotAPBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_ENABLE_BTN", "SettingWindow", "Enable");
                    AP_Status = false;
                }
            }
            else
            {
                // If either field is empty, no command is issued and no message appears. The
                // standby window still receives the unchanged state.
                if (SsidTextBox.Text != "" && PwdBox.Text != "")
                {
                    // A 7-character password is rejected and an 8-character one passes. This
                    // return also skips the standby update.
                    if (PwdBox.Text.Length < 8)
                    {
                        MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOGIN_CODE_INVALID", "SettingWindow", "Password must be at least eight characters long"));
                        return;
                    }
                    inData["PM_HS_CMD_Set_SoftAP_SSID"] = SsidTextBox.Text;
                    inData["PM_HS_CMD_Set_SoftAP_PWD"] = PwdBox.Text;
                    bool tempIssue = tempBroker.IssueCommand("PM_HS_CMD_Enable_SoftAP", inData, outData);
                    int code = -1;
                    if (tempIssue)
                    {
                        // The broker must have stored a boxed int under ErrorCode for this
                        // unboxing cast to succeed.
                        code = (int)outData["ErrorCode"];

                        // The low nibble is the status and the high nibble selects an adapter
                        // note. For example, 0x12 gives boundary 0x10 and status 0x02, the
                        // not-supported warning. 0x20 gives status 0 and boundary 0x20, which is
                        // success plus the built-in adapter note.
                        int command_boundary = code & 0xf0;
                        int status_code = code & 0xf;
                        string sMsg = "";
                        string sMsgTitle = "";
                        if (status_code == 0x02)
                        {
                            sMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_NOT_SUPPORT_SOFT_AP", "SettingWindow", "Wifi adapter not support SoftAP");
                            sMsgTitle = GuiService.GetDefaultGuiService().GetLanuageString("WARNING", "SettingWindow", "Warning");
                        }
                        else if (status_code == 0x01)
                        {
                            sMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ACTIVATE_AP_FAIL", "SettingWindow", "Active SoftAP Error.");
                            sMsgTitle = GuiService.GetDefaultGuiService().GetLanuageString("ERROR", "SettingWindow", "Error");
                        }
                        else if (status_code == 0x00)
                        {
                            sMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ACTIVATE_AP_SUCCESS", "SettingWindow", "Active SoftAP successfully.");
                            sMsgTitle = GuiService.GetDefaultGuiService().GetLanuageString("SUCCESS", "SettingWindow", "Success");
                        }
                        // Adapter notes are appended only on success, after the success text.
                        if (status_code == 0x00)
                        {
                            if (command_boundary == 0x10)
                            {
                                sMsg += GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_EXTRA_MESSAGE_1", "SettingWindow", "We find that there is a recommended wifi adapter on the system and we suggest that you can disable another wifi adapter manually, and then then re-active SoftAP mode.");
                            }
                            else if (command_boundary == 0x20)
                            {
                                sMsg += GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_EXTRA_MESSAGE_2", "SettingWindow", "It's using a built-in wifi adapter.");
                            }
                            else if (command_boundary == 0x00)
                            {
                                sMsg += GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_EXTRA_MESSAGE_3", "SettingWindow", "It's using a recommended wifi adapter.");
                            }
                        }
                        // Only status 0 changes state. The text box values become the shared
                        // statics that ApplyBtn_Click later saves.
                        if (status_code == 0x00)
                        {
                            EnableSfotAPBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_DISABLE_BTN", "SettingWindow", "Disable");
                            SSID = SsidTextBox.Text;
                            PWD = PwdBox.Text;
                            AP_Status = true;
                        }
                        MessageBox.Show(sMsg, sMsgTitle);
                    }
                }
            }
            // The standby window gets the current AP state whatever the outcome. m_StandbyWin is
            // used when present, otherwise m_StandbyWinNewi3.
            if (InitWindow.m_StandbyWin != null)
            {
                InitWindow.m_StandbyWin.set_softap_status(AP_Status);
            }
            else if (InitWindow.m_StandbyWinNewi3 != null)
            {
                InitWindow.m_StandbyWinNewi3.set_softap_status(AP_Status);
            }

        }
        /// <summary>
        /// Checked means the connecting name is not used: the box is disabled, and in BRISALIO it
        /// is greyed.
        /// </summary>
        private void cbConnectingNameSwitch_Checked(object sender, RoutedEventArgs e)
        {
            this.ConnectingNameTextBox.IsEnabled = false;
            if (this.isBRISALIO)
            {                
                this.ConnectingNameLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 208, 208, 208));
                this.ConnectingNameTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(208, 208, 208, 208));
                this.ConnectingNameTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }
        /// <summary>
        /// Unchecked enables the name box. In BRISALIO the label returns to black and the border to
        /// blue.
        /// </summary>
        private void cbConnectingNameSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ConnectingNameTextBox.IsEnabled = true;
            if (this.isBRISALIO)
            {                
                this.ConnectingNameLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                this.ConnectingNameTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));
                this.ConnectingNameTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }
        /// <summary>
        /// Reads each control back into AppSetting, mapping display strings to the stored codes
        /// that LoadSetting uses, saves it, then asks to restart. The login code is checked only
        /// when the switch is On. A bad code shows a warning and returns before anything is saved.
        /// </summary>
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            string tempServerName = this.ServerNameTextBox.Text;
            string tempLoginCode = this.LoginCodeTextBox.Text;
            int tempLoginSwitchCode = -1;
            string connectingName = this.ConnectingNameTextBox.Text;
            // IsChecked is a bool?, so an indeterminate null leaves 0.
            int connectingNameSwitch = 0;
            bool overwrite = false;
            int attendee_Preview = -1;
            bool bHardwareDecode = false;
            bool bAirView = true;
            int netP = -1;

            if (this.cbConnectingNameSwitch.IsChecked == true)
            {
                connectingNameSwitch = 1;
            }
            else if (this.cbConnectingNameSwitch.IsChecked == false)
            {
                connectingNameSwitch = 0;
            }
            // The combo items and these strings come from the same GuiService calls, so a match
            // holds as long as those calls return the same text.
            if (OverwriteComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                overwrite = true;
            }
            else
            {
                overwrite = false;
            }
            // The mapping is Off 0, On 1 and Random 2, mirroring LoadSetting. No match leaves -1,
            // which is saved as is.
            if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"))
            {
                tempLoginSwitchCode = 0;
            }
            else if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                tempLoginSwitchCode = 1;
            }
            else if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_DATA_RANDOM", "SettingWindow", "Random"))
            {
                tempLoginSwitchCode = 2;
            }

            // Stored codes are 0 Ethernet, 1 WiFi and 2 HotSpot, independent of the display order.
            // No match leaves -1.
            if (NetworkPriorityComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_ETHERNET", "SettingWindow", "Ethernet"))
            {
                netP = 0;
            }
            else if (NetworkPriorityComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_WIFI", "SettingWindow", "WiFi"))
            {
                netP = 1;
            }
            else if (NetworkPriorityComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_HOTSPOT", "SettingWindow", "HotSpot"))
            {
                netP = 2;
            }
            if (HardwareDecodeComboBox.SelectedItem.ToString() ==
                GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                bHardwareDecode = true;
            }
            else
            {
                bHardwareDecode = false;
            }

            if (AirViewComboBox.SelectedItem.ToString() ==
                GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                bAirView = true;
            }
            else
            {
                bAirView = false;
            }


            // For example, the text "10" gives 10, which is saved because the guard below stores
            // only values of 0 or more.
            int.TryParse(AttendeeComboBox.Text, out attendee_Preview);
            AppSetting tempSetting = AppSetting.GetDefaultSetting();
            if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                int tempCode;
                // Requires four characters that parse as an int; "0420" passes, while "42" or
                // "12a4" fails. With the switch Off or Random, the existing m_loginCode is left
                // unchanged.
                if (int.TryParse(tempLoginCode, out tempCode) && tempLoginCode.Length == 4)
                {
                    tempSetting.m_loginCode = tempLoginCode;
                }
                else
                {
                    MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOGIN_CODE_FOUR_DIGITS", "SettingWindow", "ogin Code needs to be 4 digits"), GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOGIN_CODE_TITLE", "SettingWindow", "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            tempSetting.m_serverName = tempServerName;
            tempSetting.m_ConnectingName = connectingName;
            tempSetting.m_ConnectingNameSwitch = connectingNameSwitch;
            tempSetting.m_codeSwitch = tempLoginSwitchCode;
            tempSetting.m_netPrioritySwitch = netP;
            tempSetting.OverwriteEnable = overwrite;
            // A negative attendee value is not stored, so the previous setting is kept.
            if (attendee_Preview >= 0) tempSetting.m_attendeePreview = attendee_Preview;
            // The soft AP fields come from the statics, not from SsidTextBox and PwdBox, so text
            // typed without a successful enable is not saved.
            tempSetting.m_SoftAP_isenable = AP_Status;
            tempSetting.m_SoftAP_SSID = SSID;
            tempSetting.m_SoftAP_PWD = PWD;

            tempSetting.m_bHardwareDecodeEnable = bHardwareDecode;
            tempSetting.m_bAirViewEnable = bAirView;

            // Saved before the restart prompt, so choosing Postpone still keeps the new settings;
            // the prompt only asks whether to restart now.
            AppSetting.SaveSetting(tempSetting);
            MessageWindow _MessageWindow = new MessageWindow();
            _MessageWindow.Topmost = true;

            MessageWindow.CustomMessageResult _Result = _MessageWindow.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_RESTART", "SettingWindow", "Apply setting need to restart the program,\nDo you want to restart now ?"), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.Full, GuiService.GetDefaultGuiService().GetLanuageString("WARNING_RESTART_CABCEl_BTN", "SettingWindow", "Restart now"), GuiService.GetDefaultGuiService().GetLanuageString("WARNING_RESTART_OK_BTN", "SettingWindow", "Postpone"));
            switch (_Result)
            {
                // Restart path: disable the soft AP, save the pairing data, mark Restart in the
                // registry, start the new instance, end the helper processes by name, then end
                // this process.
                case MessageWindow.CustomMessageResult.Yes:
                    {
                        HelperServiceBrokerManaged tempBroker = HelperServiceBrokerManaged.defaultHelperServiceBroker();
                        Dictionary<string, object> inData1 = new Dictionary<string, object>();
                        if (tempBroker != null)
                        {
                            // The result is ignored, so the restart goes ahead whether or not the
                            // disable command succeeds.
                            tempBroker.IssueCommand("PM_HS_CMD_Disable_SoftAP", inData1, null);
                        }
                        // Runs before the process ends, so changes made to InitWindow.PairingData
                        // on the paired-device tab, such as removed entries, reach
                        // SavePairingData.
                        InitWindow.SavePairingData();

                        RegistryKey regKey = null;
                        regKey = Registry.CurrentUser.OpenSubKey(tempSetting.RegistryKey, true);
                        // Opens the same registry key as LoadSetting and needs it to exist.
                        // Restart is written before the process ends.
                        regKey.SetValue("Restart", true);

                        System.Windows.Forms.Application.Restart();
                        // Every process with this name is ended before this process ends itself.
                        Process[] tempProcess = Process.GetProcessesByName("CivetWeb32");
                        foreach (Process p in tempProcess)
                        {
                            p.Kill();
                        }
                        PMSystem.OutputDebugMessage("Exit");
                        // Ends the process at once, without the normal WPF shutdown sequence.
                        Process.GetCurrentProcess().Kill();
                        Close();
                    }
                    break;
                case MessageWindow.CustomMessageResult.No:
                    {
                        // Postpone only closes the prompt; the saved settings stay.
                        _MessageWindow.Close();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Unregisters the product through Validator.Examination.UnregProduct. On success it shows
        /// a message, ends the helper processes by name, then ends this process. On any other
        /// result it shows the failure message and the app keeps running.
        /// </summary>
        private void TransferBtn_Click(object sender, RoutedEventArgs e)
        {
            Validator.unregResultParam tempResult = Validator.Examination.UnregProduct();
            MessageWindow tempMessage = new MessageWindow();

            if (tempResult == Validator.unregResultParam.UNREG_SUCCESS)
            {
                tempMessage.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TRANSFER_SUCCESS", "SettingWindow", "Transfer Successfully!!"), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK, null, null);

                Process[] tempProcess = Process.GetProcessesByName("CivetWeb32");
                foreach (Process p in tempProcess)
                {
                    p.Kill();
                }
                PMSystem.OutputDebugMessage("Exit");
                Process.GetCurrentProcess().Kill();
                Close();

            }
            else
            {
                tempMessage.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TRANSFER_FAIL", "SettingWindow", "Transfer Fail!!\nPlease check your valid date and internet access. It requires to get authorize from license server to complete."), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK, null, null);
            }
        }
        #region WarningWindow.Callback
        /// <summary>
        /// Called by the warning dialog when its button finishes. "warning" returns to this window.
        /// "pairing_type" either shows the hold-button instruction step (video mode) or opens the
        /// pairing window. "show_pairing_information" opens the pairing window. An empty type does
        /// nothing.
        /// </summary>
        void WarningWindow.Callback.OnFinish()
        {
            Console.WriteLine("20181219 - SettingWindow - WarningWindow.Callback.OnFinish is called");
            if (!mMessageType.Equals(""))
            {
                if (mMessageType.Equals("warning"))
                {
                    if (warningWindow != null)
                    {
                        warningWindow.Visibility = Visibility.Hidden;
                    }
                    this.Show();
                }
                else if (mMessageType.Equals("pairing_type"))
                {
                    if (warningWindow != null)
                    {
                        warningWindow.Visibility = Visibility.Hidden;
                    }

                    // Video mode adds a second dialog step. Changing the type makes the next
                    // OnFinish take the show_pairing_information branch.
                    if (showMessageToUser == true)
                    {
                        this.mMessageType = "show_pairing_information";
                        this.warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                        this.warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_MESSAGE", "SettingWindow", "Please hold down button for 4 sec until the white LED appears");
                        this.warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_NEXT_BTN", "SettingWindow", "Next");
                        this.warningWindow.registryCallBack(this);
                        this.warningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        this.warningWindow.Visibility = Visibility.Visible;
                        this.warningWindow.Topmost = true;
                    }
                    else
                    {
                        // Reuses an open pairing window, or else creates one and subscribes to
                        // Closed so that this window reappears when it closes.
                        if (pairingWindow != null)
                        {
                            pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                            pairingWindow.Show();
                            pairingWindow.Topmost = true;
                        }
                        if (pairingWindow == null)
                        {
                            pairingWindow = new PairingWindow();
                            pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                            pairingWindow.Closed += pairingWindow_Closed;
                            pairingWindow.Show();
                            pairingWindow.Topmost = true;
                        }
                    }
                }
                else if (mMessageType.Equals("show_pairing_information"))
                {
                    if (warningWindow != null)
                    {
                        warningWindow.Visibility = Visibility.Hidden;
                    }

                    if (pairingWindow != null)
                    {
                        pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                        pairingWindow.Show();
                        pairingWindow.Topmost = true;
                    }
                    if (pairingWindow == null)
                    {
                        pairingWindow = new PairingWindow();
                        pairingWindow.Closed += pairingWindow_Closed;
                        pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                        pairingWindow.Show();
                        pairingWindow.Topmost = true;
                    }
                }
            }
        }
        /// <summary>
        /// Cancel only logs; it does not show this window again.
        /// </summary>
        void WarningWindow.Callback.OnCancel()
        {
            Console.WriteLine("20181219 - SettingWindow - WarningWindow.Callback.OnCancel is called");
        }

        /// <summary>
        /// Hides the dialog and brings this window back, as the "warning" finish does. Nothing
        /// happens if no dialog was ever created.
        /// </summary>
        void WarningWindow.Callback.onClose()
        {
            Console.WriteLine("20181219 - SettingWindow - WarningWindow.Callback.onClose is called");
            if (warningWindow != null)
            {
                this.warningWindow.Visibility = Visibility.Hidden;
                this.Show();
            }
        }
        #endregion
        /// <summary>
        /// Starts pairing. The window hides first and is shown again by the dialog callbacks or by
        /// pairingWindow_Closed. Failed checks show a warning whose finish returns to this window,
        /// and passing checks show the pairing-type step.
        /// </summary>
        private void PairingBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            AppSetting tempSetting = AppSetting.GetDefaultSetting();
            // A connected HID device selects wired pairing (kUsbHID), otherwise video pairing. The
            // chosen mode is written to the shared AppSetting object.
            bool hidExit = UpdateTxChecker.checkForHIDDevice();
            if (hidExit == true)
            {
                tempSetting.NetworkPairingMode = (int)NetworkPairingMode.kUsbHID;
            }
            else
            {
                tempSetting.NetworkPairingMode = (int)NetworkPairingMode.kVideo;
            }
            int pairingMode = tempSetting.NetworkPairingMode;
            bool returnValue = false;
            int nMsgType = 0;
            showMessageToUser = false;
            switch (pairingMode)
            {
                case (int)NetworkPairingMode.kAudio:
                    returnValue = false;
                    break;
                case (int)NetworkPairingMode.kVideo:
                    {
                        // In video mode, reaching the pairing_type step leads to the extra
                        // instruction step in OnFinish.
                        showMessageToUser = true;

                        int nNum = 0;
                        DongleControl.Init();
                        nNum = DongleControl.GetWifiInterfaceCount();
                        // No Wi-Fi interface, or one that GetWifiInterface reports as not
                        // connected, gives message 2 (enable Wi-Fi). A connected interface while
                        // the network monitor reports kNS_NotConnect gives message 1 (check
                        // network).
                        if (nNum == 0)
                        {
                            returnValue = true;
                            nMsgType = 2;
                        }
                        else
                        {
                            bool bIsWifiConnect = DongleControl.GetWifiInterface();
                            if (bIsWifiConnect == false)
                            {
                                returnValue = true;
                                nMsgType = 2;
                            }
                            else
                            {
                                NetworkMonitor tempNetworkMonitor = InitWindow.m_NetworkMonitor;
                                int nNetworkState = tempNetworkMonitor.getNetworkStatus();
                                if (nNetworkState == (int)NetworkMonitor.NetwordState.kNS_NotConnect)
                                {
                                    returnValue = true;
                                    nMsgType = 1;
                                }
                            }
                        }
                    }
                    break;
                case (int)NetworkPairingMode.kUsbHID:
                    {
                        bool hidResult = false;
                        // Checks for the HID device a second time; a false result here gives
                        // message type 3.
                        hidResult = UpdateTxChecker.checkForHIDDevice();
                        if (hidResult == false)
                        {
                            returnValue = true;
                            nMsgType = 3;
                        }
                    }
                    break;
                default:
                    break;
            }
            if (returnValue == true)
            {
                if (nMsgType == 0)
                {
                    // The dialog is created once and reused. Each step rewrites its title,
                    // message, button text and callback before showing it.
                    if (warningWindow == null)
                    {
                        int _nreserved = 0;
                        this.warningWindow = new WarningWindow(_nreserved);
                    }
                    this.mMessageType = "warning";
                    this.warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                    this.warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING_UNPLUG_LAN", "SettingWindow", "Please unplug lan and restart app.");
                    this.warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_OK_BTN", "SettingWindow", "OK");
                    this.warningWindow.registryCallBack(this);
                    this.warningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.warningWindow.Visibility = Visibility.Visible;
                    this.warningWindow.Topmost = true;
                }
                else if (nMsgType == 1)
                {
                    if (warningWindow == null)
                    {
                        int _nreserved = 0;
                        this.warningWindow = new WarningWindow(_nreserved);
                    }
                    this.mMessageType = "warning";
                    this.warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                    this.warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING_CHECK_NETWORK", "SettingWindow", "Please check network.");
                    this.warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_OK_BTN", "SettingWindow", "OK");
                    this.warningWindow.registryCallBack(this);
                    this.warningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.warningWindow.Visibility = Visibility.Visible;
                    this.warningWindow.Topmost = true;
                }
                else if (nMsgType == 2)
                {
                    if (warningWindow == null)
                    {
                        int _nreserved = 0;
                        this.warningWindow = new WarningWindow(_nreserved);
                    }
                    this.mMessageType = "warning";
                    this.warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                    this.warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING_CHECK_WIFI", "SettingWindow", "Please enable wifi module.");
                    this.warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_OK_BTN", "SettingWindow", "OK");
                    this.warningWindow.registryCallBack(this);
                    this.warningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.warningWindow.Visibility = Visibility.Visible;
                    this.warningWindow.Topmost = true;
                }
            }
            else
            {
                // The checks passed. The dialog names the pairing type, and its Next button leads
                // on through OnFinish's pairing_type branch.
                string strWarning = "";
                if (pairingMode == (int)NetworkPairingMode.kUsbHID)
                {
                    strWarning = GuiService.GetDefaultGuiService().GetLanuageString("WIRED_PAIRIN", "SettingWindow", "Wired pairing");
                }
                else if (pairingMode == (int)NetworkPairingMode.kVideo)
                {
                    strWarning = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING", "SettingWindow", "Wireless pairing");
                }

                if (warningWindow == null)
                {
                    int _nreserved = 0;
                    this.warningWindow = new WarningWindow(_nreserved);
                }
                this.mMessageType = "pairing_type";
                this.warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE", "SettingWindow", "Pairing Setup");
                this.warningWindow.tbkMsg.Text = strWarning;
                this.warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_NEXT_BTN", "SettingWindow", "Next");
                this.warningWindow.registryCallBack(this);
                this.warningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.warningWindow.Visibility = Visibility.Visible;
                this.warningWindow.Topmost = true;
            }
        }

        /// <summary>
        /// Unsubscribes and clears the field so the next pairing run builds a new PairingWindow,
        /// then shows this window again.
        /// </summary>
        private void pairingWindow_Closed(object sender, EventArgs e)
        {
            pairingWindow.Closed -= pairingWindow_Closed;
            pairingWindow = null;
            this.Show();
        }

        /// <summary>
        /// In video pairing mode, collects the DeviceId of every LAN adapter whose NetEnabled is 1.
        /// It passes that list with the enabled flag to Utility.SetNetworkAdapterEnable. In any
        /// other mode, or with no such adapter, it does nothing.
        /// </summary>
        private void SetNetworkAdapterEnable_Lan(int enabled)
        {
            AppSetting tempSetting = AppSetting.GetDefaultSetting();
            int nWorkMode = tempSetting.NetworkPairingMode;

            switch (nWorkMode)
            {
                case (int)NetworkPairingMode.kAudio:
                    return;
                case (int)NetworkPairingMode.kVideo:
                    {
                        List<NetworkMonitor.NetworkAdapter> networkList = NetworkMonitor.GetDefaultNetworkMonitor().getNetworkAdapter_Lan();
                        if (networkList.Count > 0)
                        {
                            List<int> tempIDs = new List<int>();
                            foreach (NetworkMonitor.NetworkAdapter tempAdapter in networkList)
                            {
                                int nStatus = tempAdapter.NetEnabled;
                                if (nStatus == 1)
                                {
                                    tempIDs.Add(tempAdapter.DeviceId);
                                }
                            }
                            if (tempIDs.Count > 0)
                            {
                                Utility.SetNetworkAdapterEnable(tempIDs, enabled);
                            }
                        }
                    }
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Reads UpdateUrl from Functions.ini. With a URL, it closes this window, sets the DLL
        /// directory to the startup path, and configures and starts win_sparkle with a UI check. It
        /// then messages a window titled "Software Update" if one is found.
        /// </summary>
        private void CheckUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            AppSetting tempSetting = AppSetting.GetDefaultSetting();
            TalviVel.GetIniFile myFunctionIni = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            tempSetting.m_strUpdateUrl = myFunctionIni.GetStrValue("Functions", "UpdateUrl", string.Empty);
            if (string.IsNullOrEmpty(tempSetting.m_strUpdateUrl))
            {
                {
                    // With no URL, the ini file is checked separately. With the file present an
                    // error box appears; without it the click just returns.
                    if (System.IO.File.Exists(InitWindow.UiFolder + "\\Functions.ini"))
                    {
                        TalviVel.GetIniFile objGetIniFile = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");

                        string sMessageTitle = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFTWARE_UPDATE_TITLE", "SettingWindow", "Warning");
                        string sMessageString = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFTWARE_UPDATE_LATEST_VERSION", "SettingWindow", "No software update setting!");
                        objGetIniFile.Dispose();
                        MessageBox.Show(sMessageString, sMessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    return;
                }
            }
            // This window is closed before the update check starts, so nothing after this line
            // relies on it being open.
            this.Close();

            Utility.SetDllDirectory(System.Windows.Forms.Application.StartupPath);
            Utility.win_sparkle_set_appcast_url(tempSetting.m_strUpdateUrl);
            Utility.win_sparkle_init();

            Utility.win_sparkle_check_update_with_ui();

            // Only a positive handle counts as found; FindWindow returns 0 when no window matches.
            int hWnd = FindWindow(null, "Software Update");
            if (hWnd > 0)
            {
                SendMessage(hWnd, -1, 0, 0);
            }
        }
        /// <summary>
        /// Copies each .log file from LogBackup under the settings folder to the desktop under the
        /// same file name, and shows one result box per file. A missing folder does nothing. Any
        /// exception, for instance File.Copy refusing to overwrite an existing desktop file, ends
        /// the loop with no message.
        /// </summary>
        private void LogBtn_Click(object sender, RoutedEventArgs e)
        {
            string sLogFolder = InitWindow.SettingFolder;
            string sLogDir = sLogFolder + "LogBackup\\";
            string sDeskTopDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString() + "\\";

            try
            {
                if (Directory.Exists(sLogDir))
                {
                    string[] sLogList = Directory.GetFiles(sLogDir, "*.log");
                    foreach (string sLogFile in sLogList)
                    {
                        // The last path segment is the file name, so ...\LogBackup\x.log yields
                        // x.log.
                        string[] splitString = sLogFile.Split(System.IO.Path.DirectorySeparatorChar);
                        
                        File.Copy(sLogFile, sDeskTopDir + splitString[splitString.Length - 1]);
                        if (File.Exists(sDeskTopDir + splitString[splitString.Length - 1]))
                        {
                            MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_SUCCESS", "SettingWindow", "Log is already move to desktop"), GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_TITLE", "SettingWindow", "Result"), MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_FAIL", "SettingWindow", "Log move to desktop fail, plaease try again"), GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_TITLE", "SettingWindow", "Result"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// The colours change only in the BRISALIO style. The default style relies on IsEnabled
        /// alone to show the state.
        /// </summary>
        private void SetLoginCodeStatus()
        {
            if (this.isBRISALIO)
            {
                if (LoginCodeTextBox.IsEnabled)
                {
                    this.LoginCodeLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    this.LoginCodeTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 20, 116, 164));
                }
                else
                {
                    this.LoginCodeLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 208, 208, 208));
                    this.LoginCodeTextBoxBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 208, 208, 208));
                }
            }
        }
        /// <summary>
        /// This handler is shared by the login-code, hardware-decode and AirView combos. Whichever
        /// of them closed, the login-code combo's selection decides whether the login code box is
        /// enabled or is cleared and disabled.
        /// </summary>
        private void CodeSwitch_DropDownClosed(object sender, EventArgs e)
        {
            // Only the localized On enables the box. Off and Random clear and disable it, as
            // LoadSetting and ApplyBtn_Click treat those choices.
            if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                this.LoginCodeTextBox.IsEnabled = true;
                SetLoginCodeStatus();
            }
            else
            {
                this.LoginCodeTextBox.Text = string.Empty;
                this.LoginCodeTextBox.IsEnabled = false;
                SetLoginCodeStatus();
            }
        }



        /// <summary>
        /// Each PairingData value must be a Dictionary&lt;string, object&gt; with "name" and "ip"
        /// entries; otherwise the cast or lookup throws. Items go to both the list box and the
        /// pending list, and their template parts are filled once containers exist.
        /// </summary>
        private void AddPairedInfoToPairedDeviceList()
        {
            Console.WriteLine("TabSettingWindow - AddPairedInfoToPairedDeviceList is called");
            foreach (KeyValuePair<string, object> item in InitWindow.PairingData)
            {
                Dictionary<string, object> temp_info = (Dictionary<string, object>)item.Value;
                PairedInfoForListBox _pairedItemInfo = new PairedInfoForListBox();

                _pairedItemInfo.PairedName = temp_info["name"].ToString();
                // The "IP: " prefix becomes part of PairedIP, and BindCanvasFromPairedList shows
                // that text unchanged.
                _pairedItemInfo.PairedIP = "IP: " + temp_info["ip"].ToString();

                m_UnvisualPairedInfoInListBox.Add(_pairedItemInfo);
                PairedDeviceList.Items.Add(_pairedItemInfo);
            }
        }

        /// <summary>
        /// Both lists are cleared together, so the pending list holds no item missing from the list
        /// box.
        /// </summary>
        private void CleanPairedDeviceList()
        {
            Console.WriteLine("TabSettingWindow - CleanPairedDeviceList is called");
            m_UnvisualPairedInfoInListBox.Clear();
            PairedDeviceList.Items.Clear();
        }

        /// <summary>
        /// Only logs; a left-button press on the paired list changes no state.
        /// </summary>
        private void PairedDeviceList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - PairedDeviceList_MouseLeftButtonDown is called");
        }

        private void PairedDeviceList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - PairedDeviceList_MouseLeftButtonUp is called");

        }

        private void PairedDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - PairedDeviceList_SelectionChanged is called");
        }

        private void PairedDeviceListScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - PairedDeviceListScrollChanged is called");
        }

        /// <summary>
        /// Once containers are generated, fills each pending item's template and removes the item
        /// from the pending list. Items whose container or presenter is not ready stay pending for
        /// the next status change. A copy is iterated because removing from a List inside its own
        /// foreach throws InvalidOperationException.
        /// </summary>
        private void OnPairedListBoxGeneratorStatusChanged(object sender, EventArgs e)
        {
            Console.WriteLine("TabSettingWindow - OnPairedListBoxGeneratorStatusChanged is called");

            if (PairedDeviceList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                List<PairedInfoForListBox> cloneList = new List<PairedInfoForListBox>(m_UnvisualPairedInfoInListBox);

                foreach (PairedInfoForListBox item in cloneList)
                {
                    bool bBindSuccess = BindCanvasFromPairedList(item);
                    if (bBindSuccess == true)
                    {
                        m_UnvisualPairedInfoInListBox.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the item's container and its ContentPresenter, then looks up the template parts
        /// imIcon, imName, imIP and imClose by name and fills them. If either lookup fails it
        /// returns false before changing anything, so the item stays pending. A missing named part
        /// throws NullReferenceException instead.
        /// </summary>
        private bool BindCanvasFromPairedList(PairedInfoForListBox item)
        {
            Console.WriteLine("TabSettingWindow - BindCanvasFromPairedList is called");
            var listBoxItem = PairedDeviceList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (listBoxItem == null) return false;

            var myContentPresenter = FindVisualChild<ContentPresenter>(listBoxItem);
            if (myContentPresenter == null) return false;

            DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;

            System.Windows.Controls.Image tempIcon = (System.Windows.Controls.Image)myDataTemplate.FindName("imIcon", myContentPresenter);

            // Absolute URI under the UI folder; every entry gets the same icon.
            Uri _iconUri = new Uri(InitWindow.UiFolder + "AppDownload_Icon.png", UriKind.Absolute);
            ImageSource _iconImageSource = new BitmapImage(_iconUri);

            tempIcon.Source = _iconImageSource;

            System.Windows.Controls.Label tempName = (System.Windows.Controls.Label)myDataTemplate.FindName("imName", myContentPresenter);
            tempName.Content = item.PairedName.ToString();

            System.Windows.Controls.Label tempIP = (System.Windows.Controls.Label)myDataTemplate.FindName("imIP", myContentPresenter);
            tempIP.Content = item.PairedIP.ToString();

            System.Windows.Controls.Image tempClose = (System.Windows.Controls.Image)myDataTemplate.FindName("imClose", myContentPresenter);

            Uri _closeImgUri = new Uri(InitWindow.UiFolder + "X2.png", UriKind.Absolute);
            ImageSource _closeImgSource = new BitmapImage(_closeImgUri);

            tempClose.Source = _closeImgSource;
            // Attached once per item, because a bound item leaves the pending list and is not
            // bound again.
            tempClose.MouseLeftButtonDown += PairingList_CloseButtonClick;

            //displaying
            BrushConverter tempBrushConverter = new BrushConverter();
            tempName.Background = (System.Windows.Media.Brush)tempBrushConverter.ConvertFrom("White");
            tempName.Foreground = (System.Windows.Media.Brush)tempBrushConverter.ConvertFrom("Black");
            tempName.FontWeight = System.Windows.FontWeights.Normal;

            tempIP.Background = (System.Windows.Media.Brush)tempBrushConverter.ConvertFrom("White");
            tempIP.Foreground = (System.Windows.Media.Brush)tempBrushConverter.ConvertFrom("Black");
            tempIP.FontWeight = System.Windows.FontWeights.Normal;

            return true;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type. It tests each child before descending into it, and returns null when there is no
        /// match.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
        where childItem : DependencyObject
        {
            Console.WriteLine("TabSettingWindow - FindVisualChild is called");
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the entry keyed by name from the shared PairingData. A null or empty name, a
        /// null dictionary, or a name that is not present is ignored.
        /// </summary>
        private void deletePairingData(string name)
        {
            Console.WriteLine("TabSettingWindow - deletePairingData is called");
            if (name == null)
            {
                return;
            }
            if (name.Equals(""))
            {
                return;
            }
            if (InitWindow.PairingData == null)
            {
                return;
            }
            if (InitWindow.PairingData != null)
            {
                if (InitWindow.PairingData.ContainsKey(name))
                {
                    InitWindow.PairingData.Remove(name);
                }
            }
            
            
        }

        /// <summary>
        /// Removes the clicked entry. The close image sits inside the item template, so its
        /// DataContext is the PairedInfoForListBox, and the selected item is the fallback. The
        /// dictionary removal uses PairedName as the key, so it takes effect only when the
        /// PairingData key equals the value stored under "name".
        /// </summary>
        private void PairingList_CloseButtonClick(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - PairingList_CloseButtonClick is called");

            PairedInfoForListBox tempItem = null;
            FrameworkElement tempElement = sender as FrameworkElement;
            if (tempElement != null)
            {
                tempItem = tempElement.DataContext as PairedInfoForListBox;
            }
            if (tempItem == null)
            {
                tempItem = (PairedInfoForListBox)PairedDeviceList.SelectedItem;
            }

            if (tempItem != null)
            {
                PairedDeviceList.Items.Remove(tempItem);
                deletePairingData(tempItem.PairedName);
            }

        }

        /// <summary>
        /// Only logs which tab is selected; switching tabs changes no state.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - TabControl_SelectionChanged is called");
            if (BasicTab.IsSelected)
            {
                Console.WriteLine("TabSettingWindow - TabControl_SelectionChanged is called - BasicTab is selected");
                return;
            }
            else if (PairedDeviceTab.IsSelected)
            {
                Console.WriteLine("TabSettingWindow - TabControl_SelectionChanged is called - PairedDeviceTab is selected");

            }
        }

        /// <summary>
        /// Only logs. The sender is compared with the two tab items by reference.
        /// </summary>
        private void OnTabSelected(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("TabSettingWindow - OnTabSelected is called");
            TabItem tabItem = sender as TabItem;

            if (tabItem != null)
            {
                if (tabItem == BasicTab)
                {
                    Console.WriteLine("TabSettingWindow - OnTabSelected is called - BasicTab is selected");

                    return;
                }
                else if (tabItem == PairedDeviceTab)
                {
                    Console.WriteLine("TabSettingWindow - OnTabSelected is called - PairedDeviceTab is selected");
                }
            }

        }
    }
}
