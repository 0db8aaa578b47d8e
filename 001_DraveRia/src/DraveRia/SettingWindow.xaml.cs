/*
 * Shows a settings dialog that loads stored options from the registry, an app settings object and
 * a license config into localized combo boxes, and writes them back when Apply is pressed. Combo
 * boxes hold localized strings and are read back by comparing those strings, so a stored code
 * switch of 2 is shown by selecting the Random text and turned back into 2 on Apply. Static fields
 * hold the SoftAP state, SSID and password so they outlive one window: the SoftAP button updates
 * them, Apply saves them, and the button pushes the state to whichever standby window exists.
 * Pairing runs as a chain of WarningWindow prompts, with mMessageType naming the prompt on screen
 * so the OnFinish callback can pick the next step, and the settings window stays hidden until that
 * chain ends or the pairing window closes. Other handlers revoke the license, start an update
 * check, copy logs to the desktop, and restart or exit the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using NSSModel;
using Microsoft.Win32;
using Validator;
using System.Net;
using TalviVel;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using PeerMedia;

namespace DraveRia
{
    public partial class SettingWindow : Window , WarningWindow.Callback
    {
        /// <summary>
        /// Static, so the SoftAP state survives closing and reopening this window; it starts false
        /// and changes only through set_SoftAPdata or a successful enable or disable in
        /// EnableSfotAPBtn_Click.
        /// </summary>
        private static bool AP_Status = false;
        /// <summary>
        /// SSID and PWD are likewise static and stay null until set_SoftAPdata or a successful
        /// SoftAP enable assigns them; ApplyBtn_Click saves whatever they hold, including null.
        /// </summary>
        private static string SSID;
        private static string PWD;
        /// <summary>
        /// Kept between prompts so a second pairing request shows the existing window again;
        /// pairingWindow_Closed sets it back to null.
        /// </summary>
        private PairingWindow pairingWindow;
        /// <summary>
        /// Created lazily the first time any pairing prompt is needed and then reused for every
        /// later prompt, with only its texts and callback replaced.
        /// </summary>
        private WarningWindow warningWindow;
        /// <summary>
        /// Set true only for video pairing; OnFinish reads it to decide whether an extra
        /// instruction prompt comes before the pairing window.
        /// </summary>
        private bool showMessageToUser;
        /// <summary>
        /// Names the prompt currently shown in warningWindow: "warning", "pairing_type" or
        /// "show_pairing_information". The empty start value makes OnFinish do nothing.
        /// </summary>
        private string mMessageType = "";

        /// <summary>
        /// Win32 calls used by the update check to find the update dialog by its title and send it
        /// a message; window handles are carried as int here.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Lets code outside this window ask whether SoftAP is currently on, as recorded in the
        /// static field.
        /// </summary>
        public static bool get_APStatus()
        {
            return AP_Status;
        }

        /// <summary>
        /// Records SoftAP data without issuing any command to the helper service; a SettingWindow
        /// built afterwards shows the Disable caption and the given SSID and password when status
        /// is true.
        /// </summary>
        public static void set_SoftAPdata(bool status , string s_ssid , string s_pwd)
        {
            SSID = s_ssid;
            PWD = s_pwd;
            AP_Status = status;
        }

        /// <summary>
        /// Returns the SSID last recorded, or null if none has been set yet.
        /// </summary>
        public static string get_SSID()
        {
            return SSID;
        }

        /// <summary>
        /// The call order matters: labels are localized, then combo lists are filled, and only then
        /// does LoadSetting select items, because selection works by matching the localized strings
        /// already in the lists.
        /// </summary>
        public SettingWindow()
        {
            InitializeComponent();

            // The "as Style" cast yields null when the resource is not a Style, and the check
            // keeps the window's own style in that case.
            var res = this.FindResource("GlobalFontStyle");
            if (res != null)
            {
                this.Style = res as Style;
            }

            ResetLanguage();
            LoadSwitchComboBox();
            // Four characters matches the four-digit check ApplyBtn_Click performs before saving a
            // login code.
            LoginCodeTextBox.MaxLength = 4;
            LoadSetting();
            InitLayout();
            var VersionInfo = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            String str_version = VersionInfo.ToString();
            VersionTextBox.Text = str_version;
            // Index 0 is On in the code switch list, so Off and Random both leave the login code
            // box disabled when the window opens.
            if (CodeSwitchComboBox.SelectedIndex != 0)
            {
                LoginCodeTextBox.IsEnabled = false;
            }
            // The update button is disabled when no config exists. With a config, it is enabled
            // only when available_time is set and lies before the time from Time.GetNtpTime(0);
            // otherwise it keeps its state from the XAML.
            if (!ConfigSetting.CheckConfig())
            {
                CheckUpdateBtn.IsEnabled = false;
            }
            else
            {
                ConfigData configData = ConfigSetting.LoadConfig();
                
                if (configData.available_time != null && configData.available_time != string.Empty)
                {
                    DateTime dtNow = Time.GetNtpTime(0);
                    DateTime dtAvailable = Convert.ToDateTime(configData.available_time);
                    // CompareTo gives a negative result when dtAvailable is earlier than dtNow,
                    // e.g. an available time one day before now enables the button, while one day
                    // after leaves it as it was.
                    int compare=dtAvailable.CompareTo(dtNow);
                    if (compare < 0)
                    {
                        CheckUpdateBtn.IsEnabled = true;
                    }
                }
            }
            // The close image swaps its picture on hover and closes the window on any mouse button
            // press.
            WindowClose.MouseEnter += WindowClose_Eneter;
            WindowClose.MouseLeave += WindowClose_Leave;
            WindowClose.MouseDown += WindowClose_Click;
        }
        /// <summary>
        /// Fills every combo box and picks a default index. These defaults only last until
        /// LoadSetting overwrites them from stored values.
        /// </summary>
        private void LoadSwitchComboBox()
        {
            // Order is On, Off, Random, so indexes 0, 1, 2 do not match the stored code switch
            // values 1, 0, 2; conversion always goes through the text, never the index.
            List<string> list_status = new List<string>();
            list_status.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            list_status.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            list_status.Add(GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_DATA_RANDOM", "SettingWindow", "Random"));
            CodeSwitchComboBox.ItemsSource = list_status;
            CodeSwitchComboBox.SelectedIndex = 0;

            // Attendee preview choices are plain numbers, so they need no localization and are
            // later parsed back with Int32.TryParse.
            List<string> list_attendee = new List<string>();
            list_attendee.Add("0");
            list_attendee.Add("1");
            list_attendee.Add("3");
            list_attendee.Add("5");
            list_attendee.Add("10");
            list_attendee.Add("20");
            list_attendee.Add("30");
            list_attendee.Add("60");
            AttendeeComboBox.ItemsSource = list_attendee;
            AttendeeComboBox.SelectedIndex = 0;

            List<string> list_overwrite = new List<string>();
            list_overwrite.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            list_overwrite.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            OverwriteComboBox.ItemsSource = list_overwrite;
            OverwriteComboBox.SelectedIndex = 0;

            List<string> list_hwdecode = new List<string>();
            list_hwdecode.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            list_hwdecode.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            HardwareDecodeComboBox.ItemsSource = list_hwdecode;
            HardwareDecodeComboBox.SelectedIndex = 1;

            // List order is HotSpot, Ethernet, WiFi while the stored values are 0 Ethernet, 1
            // WiFi, 2 HotSpot; index 1 here therefore shows Ethernet, the item for stored value 0.
            List<string> list_netpriority = new List<string>();
            list_netpriority.Add(GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_HOTSPOT", "SettingWindow", "HotSpot"));
            list_netpriority.Add(GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_ETHERNET", "SettingWindow", "Ethernet"));
            list_netpriority.Add(GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_WIFI", "SettingWindow", "WiFi"));
            NetworkPriorityComboBox.ItemsSource = list_netpriority;
            NetworkPriorityComboBox.SelectedIndex = 1;

            List<string> list_airview = new List<string>();
            list_airview.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"));
            list_airview.Add(GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"));
            AirViewComboBox.ItemsSource = list_airview;
            AirViewComboBox.SelectedIndex = 1;
        }
        /// <summary>
        /// Reads license data from the config and user options from the registry and the AppSetting
        /// object, then puts them into the controls. Login code and network priority fall back to
        /// registry text when reading the AppSetting values throws.
        /// </summary>
        private void LoadSetting()
        {
            // Four cases: config with hw_param enables Transfer and shows the key; config without
            // hw_param disables Transfer and shows trial info; a null config only disables
            // Transfer and leaves the key box alone; no config disables Transfer and shows trial
            // info.
            if (ConfigSetting.CheckConfig())
            {
                ConfigData configData = ConfigSetting.LoadConfig();

                if (configData != null)
                {
                    if (configData.hw_param != null)
                    {
                        TransferBtn.IsEnabled = true;
                        string http_key = string.Empty;

                        // An empty or null key leaves http_key empty, so the key box is cleared
                        // rather than showing stale text.
                        if (configData.key != null && configData.key != string.Empty)
                        {
                            http_key = configData.key;
                        }
                        if (configData.available_time != null && configData.available_time != string.Empty)
                        {
                            DateTime dt = Convert.ToDateTime(configData.available_time);
                        }

                        KeyTextBox.Text = http_key;
                    }
                    else
                    {
                        TransferBtn.IsEnabled = false;
                        LoadTrialVersionInfo();
                    }
                }
                else
                {
                    TransferBtn.IsEnabled = false;
                }
            }
            else
            {
                TransferBtn.IsEnabled = false;
                LoadTrialVersionInfo();
            }

            AppSetting setting = AppSetting.GetDefaultSetting();
            // The key is opened writable under the path given by the settings object; every value
            // below is read from it with a default for when the value is absent.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(setting.RegistryKey, true);
            // Without a stored server name the machine's DNS host name is shown.
            string strServerName = Convert.ToString(rk.GetValue("ServerName", Dns.GetHostName()));
            ServerNameTextBox.Text = strServerName;
            string strLoginCode = Convert.ToString(rk.GetValue("LoginCode", string.Empty));
            LoginCodeTextBox.Text = strLoginCode;
            // Asks input methods for half-width alphanumeric entry in the login code box.
            InputScope scope = new InputScope();
            InputScopeName name = new InputScopeName();
            name.NameValue = InputScopeNameValue.AlphanumericHalfWidth;
            scope.Names.Add(name);
            LoginCodeTextBox.InputScope = scope;

            ConnectingNameTextBox.Text = Convert.ToString(rk.GetValue("ConnectingName", ""));
            // Default 1 means the connecting name box starts disabled with the checkbox ticked. A
            // stored value other than 0 or 1 leaves both controls as the XAML set them.
            int connectingNameSwitch = Convert.ToInt32(rk.GetValue("ConnectingNameSwitch", 1));
            if (connectingNameSwitch == 0)
            {
                ConnectingNameTextBox.IsEnabled = true;
                cbConnectingNameSwitch.IsChecked = false;
            }
            else if (connectingNameSwitch == 1)
            {
                ConnectingNameTextBox.IsEnabled = false;
                cbConnectingNameSwitch.IsChecked = true;
            }

            // Stored codes map 0 Off, 1 On, 2 Random. Off and Random clear the login code box,
            // because only the On mode uses a fixed code; the code read from the registry above
            // survives only for On.
            try
            {
                int switch_code = setting.m_codeSwitch;
                if (switch_code == 0)
                {
                    LoginCodeTextBox.Text = string.Empty;
                    CodeSwitchComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
                }
                else if (switch_code == 1)
                {
                    CodeSwitchComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
                }
                else if (switch_code == 2)
                {
                    LoginCodeTextBox.Text = string.Empty;
                    CodeSwitchComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_DATA_RANDOM", "SettingWindow", "Random");
                }
            }
            catch
            {
                // Fallback path: the registry holds the displayed text itself, which is selected
                // directly, and any value other than the localized On text clears the login code.
                string strLoginSwitch = Convert.ToString(rk.GetValue("LoginSwitch"));
                CodeSwitchComboBox.SelectedItem = strLoginSwitch;
                if (strLoginSwitch != GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
                {
                    LoginCodeTextBox.Text = string.Empty;
                }
            }
            try
            {
                // Stored values map 0 Ethernet, 1 WiFi, 2 HotSpot; any other number leaves the
                // default Ethernet selection from LoadSwitchComboBox.
                int switch_netpriority = setting.m_netPrioritySwitch;
                if (switch_netpriority == 0)
                {
                    NetworkPriorityComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_ETHERNET", "SettingWindow", "Ethernet");
                }
                else if (switch_netpriority == 1)
                {
                    NetworkPriorityComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_WIFI", "SettingWindow", "WiFi");
                }
                else if (switch_netpriority == 2)
                {
                    NetworkPriorityComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_HOTSPOT", "SettingWindow", "HotSpot");
                }
            }
            catch
            {
                // Fallback path: the registry value is the localized item text and is selected as
                // is.
                string strNetPrioritySwitch = Convert.ToString(rk.GetValue("NetPrioritySwitch"));
                NetworkPriorityComboBox.SelectedItem = strNetPrioritySwitch;
            }
            // Overwrite comes from the registry with a default of true, unlike hardware decode and
            // AirView below, which come from the AppSetting object.
            bool m_blOver = Convert.ToBoolean(rk.GetValue("OverwriteEnable", true));
            if (m_blOver) OverwriteComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
            else OverwriteComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
            // Setting Text rather than SelectedItem lets a stored number that is not in the list
            // still appear; the default shown is 3.
            AttendeeComboBox.Text = Convert.ToString(rk.GetValue("AttendeePreview", 3));
            bool m_bHWDecEnable = setting.m_bHardwareDecodeEnable;
            if (m_bHWDecEnable) HardwareDecodeComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
            else HardwareDecodeComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
            // When SoftAP is already on, the button offers Disable and the fields show the SSID
            // and password recorded in the static fields.
            if (AP_Status)
            {
                EnableSfotAPBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_DISABLE_BTN", "SettingWindow", "Disable");
                PwdBox.Text = PWD;
                SsidTextBox.Text = SSID;
            }
            bool m_bAirViewEnable = setting.m_bAirViewEnable;
            if (m_bAirViewEnable) AirViewComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On");
            else AirViewComboBox.SelectedItem = GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off");
        }
        /// <summary>
        /// Shows the trial caption in the key box when the UUID key exists under the current user,
        /// and "No data" when it does not. The stored tag is decrypted and parsed as a date on the
        /// way.
        /// </summary>
        private void LoadTrialVersionInfo()
        {
            using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\UUID"))
            {
                if (myKey != null)
                {
                    // Registry.GetValue returns the "No Data" default when the Tag value is
                    // missing, and that string then goes to Encryption.DecryptFile.
                    string str_EncryptTag = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\UUID", "Tag", "No Data");
                    string str_EncrptTime = Encryption.DecryptFile(str_EncryptTag);
                    DateTime EncrptDT = Convert.ToDateTime(str_EncrptTime);
                    DateTime UpdatedDT = EncrptDT.AddDays(30);

                    TimeZone CurrentTimeZone =  TimeZone.CurrentTimeZone;
                    CurrentTimeZone.ToLocalTime(UpdatedDT);

                    KeyTextBox.Text = GuiService.GetDefaultGuiService().GetLanuageString("KEY_TEXTBOX", "SettingWindow", "Trial Version");
                }else
                {
                    KeyTextBox.Text = "No data";
                }
            }


        }
        /// <summary>
        /// Puts the resting close image in place once the window has loaded; WindowClose_Leave
        /// restores the same image after a hover.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BitmapImage logoImage = new BitmapImage();
            logoImage.BeginInit();
            logoImage.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            logoImage.EndInit();
            WindowClose.Source = logoImage;
        }
        /// <summary>
        /// Adjusts which panels show, based on two ini files in the UI folder and a
        /// property-manager query. Any exception falls into the empty catch, which silently skips
        /// every step after the one that threw.
        /// </summary>
        private void InitLayout()
        {
            try
            {
                // Without Position.ini the method returns here, so the hardware decode panel and
                // the attendee label also keep their XAML and ResetLanguage states.
                if (!File.Exists(InitWindow.UiFolder + "\\Position.ini"))
                {
                    return;
                }
                TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Position.ini");
                bool m_blFunctionVisable = true;

                // The SoftAP panel is visible by default (value 1), while the pairing button
                // further down is hidden by default (value 0); any nonzero value counts as
                // visible.
                m_blFunctionVisable = Convert.ToBoolean(iniFile.GetIntValue("SettingWindow_SoftAPModePanel", "Visible", 1));
                if (m_blFunctionVisable)
                {
                    this.SoftAPModePanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.SoftAPModePanel.Visibility = System.Windows.Visibility.Collapsed;
                }

                // pmvalue starts as false so that a property lookup that leaves it unchanged hides
                // the hardware decode panel; a non-Boolean value would make the cast throw and end
                // the method through the catch.
                PropertyManagerManaged pmproperty = PropertyManagerManaged.defaultPropertyManager();
                object pmvalue = false;

                pmproperty.GetProperty("PM_Property_Decoder_HasQS264", ref pmvalue);
                if (((Boolean)pmvalue) == false)
                {
                    this.HardwareDecodePanel.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.HardwareDecodePanel.Visibility = System.Windows.Visibility.Visible;
                }

                string languageString_attendee = GuiService.GetDefaultGuiService().GetLanuageString("ATTENDEE_NAME", "SettingWindow", "Attendee Preview");

                this.AttendeeLabel.Content = languageString_attendee;

                m_blFunctionVisable = Convert.ToBoolean(iniFile.GetIntValue("SettingWindow_PairingBtn", "Visible", 0));
                if (m_blFunctionVisable)
                {
                    this.PairingBtn.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.PairingBtn.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Functions.ini is optional; without it the Transfer button keeps its visibility.
                if (!File.Exists(InitWindow.UiFolder + "\\Functions.ini"))
                {
                    return;
                }
                iniFile = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
                // Revoke defaults to 1, so the Transfer button is hidden only when the ini sets it
                // to 0. Hidden keeps its space in the layout, unlike Collapsed.
                bool TransferBtnMode = Convert.ToBoolean(iniFile.GetIntValue("Functions", "Revoke", 1));
                if (!TransferBtnMode)
                {
                    this.TransferBtn.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sets every label and button caption from the SettingWindow language section, each with
        /// an English fallback used when no translation is found.
        /// </summary>
        private void ResetLanguage()
        {
            ServerNameLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("SERVER_NAME", "SettingWindow", "Software Server Name");
            PairingBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_BTN", "SettingWindow", "WiFi HDMI Tx Pairing");
            LoginCodeLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("LOGIN_CODE_NAME", "SettingWindow", "Login Code");
            CodeSwitchLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_NAME", "SettingWindow", "Login Code Switch");
            OverwriteLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("MODE_OVERRIDE_NAME", "SettingWindow", "Basic mode overwrite");
            AttendeeLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("ATTENDEE_NAME", "SettingWindow", "Attendee Preview");
            AttendeeLabel_Unit.Content = GuiService.GetDefaultGuiService().GetLanuageString("ATTENDEE_UNIT", "SettingWindow", "(Sec.)");
            Loglabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("LOG_NAME", "SettingWindow", "Log Output");
            LogBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("LOG_BTN", "SettingWindow", "Send To Desktope");
            VersionTextLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("VERSION_NAME", "SettingWindow", "Version");
            CheckUpdateBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("CHECK_UPDATE_BTN_UPDATE", "SettingWindow", "Update");
            KeyTextLbel.Content = GuiService.GetDefaultGuiService().GetLanuageString("SERIAL_NUMBER_NAME", "SettingWindow", "Serial Number");
            HardwareDecodeLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("HARDWAE_DECODE_NAME", "SettingWindow", "Hardware Decode");
            ConnectingNameLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("CONNECTING_NAME", "SettingWindow", "Connect To");
            NetworkPriorityLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_NAME", "SettingWindow", "Network Priority");
            AirViewLabel.Content = GuiService.GetDefaultGuiService().GetLanuageString("AIR_VIEW_NAME", "SettingWindow", "AirView");

            ApplyBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("APPLY_BTN", "SettingWindow", "Apply");
            TransferBtn.Content= GuiService.GetDefaultGuiService().GetLanuageString("TRANSFER_BTN", "SettingWindow", "Revoke");
        }
        /// <summary>
        /// Toggles SoftAP through the helper service broker. Disabling needs only the command to
        /// succeed; enabling needs an SSID, a password of at least eight characters and an error
        /// code of 0 in the result. The final state is then pushed to the standby window.
        /// </summary>
        private void EnableSfotAPBtn_Click(object sender, RoutedEventArgs e)
        {
            HelperServiceBrokerManaged pmhelperservicebroker = HelperServiceBrokerManaged.defaultHelperServiceBroker();
            Dictionary<string, object> Parameters = new Dictionary<string, object>();
            Dictionary<string, object> Result = new Dictionary<string, object>();

            // A missing broker returns before anything changes, including the standby window
            // update at the end.
            if (pmhelperservicebroker == null) return;
            // If the disable command fails, the state stays true and the caption stays Disable.
            if (AP_Status)
            {
                bool result = pmhelperservicebroker.IssueCommand("PM_HS_CMD_Disable_SoftAP", Parameters, null);
                if (result == true)
                {
                    EnableSfotAPBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_ENABLE_BTN", "SettingWindow", "Enable");
                    AP_Status = false;
                }
            }
            else
            {
                // With either field empty nothing is sent, but the standby window is still told
                // the unchanged state.
                if (SsidTextBox.Text != "" && PwdBox.Text != "")
                {
                    // A short password returns here, so the standby window is not updated on this
                    // path.
                    if (PwdBox.Text.Length < 8)
                    {
                        MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOGIN_CODE_INVALID", "SettingWindow", "Password must be at least eight characters long"));
                        return;
                    }
                    else
                    {
                        Parameters["PM_HS_CMD_Set_SoftAP_SSID"] = SsidTextBox.Text;
                        Parameters["PM_HS_CMD_Set_SoftAP_PWD"] = PwdBox.Text;
                        // The SSID and password go to the broker as named parameters; the result
                        // dictionary is filled by the call and is read only when it reports
                        // success.
                        bool result = pmhelperservicebroker.IssueCommand("PM_HS_CMD_Enable_SoftAP", Parameters, Result);

                        int errorCode = -1;
                        if (result == true)
                        {
                            // The unboxing cast requires the stored value to be a boxed Int32.
                            errorCode = (Int32)Result["ErrorCode"];
                            int Massage_Type, Err_Code;
                            string strWarnMsg = "";
                            string strCaption = "";
                            // The low four bits give the outcome and the next four give the
                            // adapter note. For example 0x21 gives type 0x20 and code 1, an error
                            // with no note; 0x10 gives type 0x10 and code 0, a success with the
                            // first extra note appended.
                            Massage_Type = errorCode & (0xf0);
                            Err_Code = errorCode & (0xf);

                            if (Err_Code == 2)
                            {
                                strWarnMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_NOT_SUPPORT_SOFT_AP", "SettingWindow", "Wifi adapter not support SoftAP");
                                strCaption = GuiService.GetDefaultGuiService().GetLanuageString("WARNING", "SettingWindow", "Warning");
                            }
                            else if (Err_Code == 1)
                            {
                                strWarnMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ACTIVATE_AP_FAIL", "SettingWindow", "Active SoftAP Error.");
                                strCaption = GuiService.GetDefaultGuiService().GetLanuageString("ERROR", "SettingWindow", "Error");
                            }
                            else if (Err_Code == 0)
                            {
                                strWarnMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_ACTIVATE_AP_SUCCESS", "SettingWindow", "Active SoftAP successfully.");
                                strCaption = GuiService.GetDefaultGuiService().GetLanuageString("SUCCESS", "SettingWindow", "Success");
                            }

                            // The adapter note is appended only on success; types other than 0,
                            // 0x10 and 0x20 add nothing.
                            if (Err_Code == 0)
                            {
                                if (Massage_Type == 0x10)
                                {
                                    strWarnMsg = strWarnMsg + GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_EXTRA_MESSAGE_1", "SettingWindow", "We find that there is a recommended wifi adapter on the system and we suggest that you can disable another wifi adapter manually, and then then re-active SoftAP mode.");
                                }
                                else if (Massage_Type == 0x20)
                                {
                                    strWarnMsg = strWarnMsg + GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_EXTRA_MESSAGE_2", "SettingWindow", "It's using a built-in wifi adapter.");
                                }
                                else if (Massage_Type == 0)
                                {
                                    strWarnMsg = strWarnMsg + GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_EXTRA_MESSAGE_3", "SettingWindow", "It's using a recommended wifi adapter.");
                                }
                            }

                            // Only a code of 0 records the new SSID and password and marks SoftAP
                            // on; codes 1 and 2 show their message and leave the state unchanged.
                            if (Err_Code == 0)
                            {
                                EnableSfotAPBtn.Content = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFT_AP_DISABLE_BTN", "SettingWindow", "Disable");
                                SSID = SsidTextBox.Text;
                                PWD = PwdBox.Text;
                                AP_Status = true;
                            }

                            // A code other than 0, 1 or 2 shows a box with empty text and caption.
                            MessageBox.Show(strWarnMsg, strCaption);
                        }
                    }

                }
            }
            // Only one standby window is updated: m_StandbyWin wins when both exist.
            if (InitWindow.m_StandbyWin != null)
            {
                (InitWindow.m_StandbyWin).set_softap_status(AP_Status);
            }
            else if (InitWindow.m_StandbyWinNewi3 != null)
            {
                (InitWindow.m_StandbyWinNewi3).set_softap_status(AP_Status);
            }
        }
        /// <summary>
        /// Ticking the box means the connecting name is not typed by hand, so the text box is
        /// locked; unticking unlocks it.
        /// </summary>
        private void cbConnectingNameSwitch_Checked(object sender, RoutedEventArgs e)
        {
            this.ConnectingNameTextBox.IsEnabled = false;
        }

        private void cbConnectingNameSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ConnectingNameTextBox.IsEnabled = true;
        }

        /// <summary>
        /// Turns each control back into its stored form, validates the login code when the code
        /// switch is On, saves the AppSetting object, then asks whether to restart now.
        /// </summary>
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            int m_intAttendeePreview = -1;
            String m_serverName = ServerNameTextBox.Text;
            String m_loginCode = LoginCodeTextBox.Text;
            int m_loginSwitch = -1;
            String m_ConnectingName = ConnectingNameTextBox.Text;
            Int32 m_ConnectingNameSwitch = 0;
            Boolean m_blOver = false;
            bool m_bHWDecodeEnable = false;
            bool m_bAirViewEnable = true;
            int m_netPrioritySwitch = -1;

            // Saved as 1 when ticked and 0 when not, matching the values LoadSetting reads back.
            if (cbConnectingNameSwitch.IsChecked == true)
            {
                m_ConnectingNameSwitch = 1;
            }
            else
            {
                m_ConnectingNameSwitch = 0;
            }
            if (OverwriteComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                m_blOver = true;
            }
            else
            {
                m_blOver = false;
            }
            
            // If the selected text matches none of the three localized strings, m_loginSwitch
            // stays -1 and is saved that way.
            if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_OFF", "SettingWindow", "Off"))
            {
                m_loginSwitch = 0;
            }
            else if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                m_loginSwitch = 1;
            }
            else if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("CODE_SWITCH_DATA_RANDOM", "SettingWindow", "Random"))
            {
                m_loginSwitch = 2;
            }
            // Same mapping as LoadSetting: Ethernet 0, WiFi 1, HotSpot 2, and -1 if nothing
            // matches.
            if (NetworkPriorityComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_ETHERNET", "SettingWindow", "Ethernet"))
            {
                m_netPrioritySwitch = 0;
            }
            else if (NetworkPriorityComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_WIFI", "SettingWindow", "WiFi"))
            {
                m_netPrioritySwitch = 1;
            }
            else if (NetworkPriorityComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("NETWORK_PRIORITY_HOTSPOT", "SettingWindow", "HotSpot"))
            {
                m_netPrioritySwitch = 2;
            }
            if (HardwareDecodeComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                m_bHWDecodeEnable = true;
            }
            else
            {
                m_bHWDecodeEnable = false;

            }
            if (AirViewComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                m_bAirViewEnable = true;
            }
            else
            {
                m_bAirViewEnable = false;
            }
            // TryParse sets the out value to 0 when the text is not a number, so such text is
            // saved as 0; a typed negative number fails the check below and leaves the stored
            // value unchanged.
            Int32.TryParse(AttendeeComboBox.Text, out m_intAttendeePreview);

            AppSetting setting = AppSetting.GetDefaultSetting();
            // The code is checked only for the On mode; Off and Random save whatever the text box
            // holds without checks.
            if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                Int32 temp;
                // The code must parse as an integer and be exactly four characters, e.g. "0042"
                // passes while "123" or "12a4" show the warning and abort the save.
                if (Int32.TryParse(m_loginCode, out temp) && m_loginCode.Length == 4)
                {
                    setting.m_loginCode = m_loginCode;
                }
                else
                {
                    MessageBox.Show(
                        GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOGIN_CODE_FOUR_DIGITS", "SettingWindow", "ogin Code needs to be 4 digits"),
                        GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOGIN_CODE_TITLE", "SettingWindow", "Warning"), 
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            // Nothing is saved before this point, so a failed login code check leaves every stored
            // setting untouched.
            setting.m_serverName = m_serverName;
            setting.m_ConnectingName = m_ConnectingName;
            setting.m_ConnectingNameSwitch = m_ConnectingNameSwitch;
            setting.m_codeSwitch = m_loginSwitch;
            setting.m_netPrioritySwitch = m_netPrioritySwitch;
            setting.OverwriteEnable = m_blOver;

            if (m_intAttendeePreview >= 0)
                setting.m_attendeePreview = m_intAttendeePreview;
            // SoftAP data comes from the static fields, not from the text boxes, so a typed SSID
            // is saved only after a successful enable has copied it.
            setting.m_SoftAP_isenable = AP_Status;
            setting.m_SoftAP_SSID = SSID;
            setting.m_SoftAP_PWD = PWD;
            setting.m_bHardwareDecodeEnable = m_bHWDecodeEnable;
            setting.m_bAirViewEnable = m_bAirViewEnable;
            // The save happens before the restart prompt, so choosing to postpone still keeps the
            // new settings.
            AppSetting.SaveSetting(setting);

            MessageWindow apply_warning_msg=new MessageWindow();
            apply_warning_msg.Topmost = true;
            MessageWindow.CustomMessageResult result_1 = apply_warning_msg.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_RESTART", "SettingWindow", "Apply setting need to restart the program,\nDo you want to restart now ?"), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.Full,
            GuiService.GetDefaultGuiService().GetLanuageString("WARNING_RESTART_CABCEl_BTN", "SettingWindow", "Restart now"),
            GuiService.GetDefaultGuiService().GetLanuageString("WARNING_RESTART_OK_BTN", "SettingWindow", "Postpone"));
            switch (result_1)
            {
                // Disables SoftAP, asks the Windows Forms application to restart, kills every
                // process named CivetWeb32, and finally kills the current process so this instance
                // ends even if a window or thread is still open.
                case MessageWindow.CustomMessageResult.Yes:
                    HelperServiceBrokerManaged pmhelperservicebroker = HelperServiceBrokerManaged.defaultHelperServiceBroker();
                    Dictionary<string, object> Parameters = new Dictionary<string, object>();
                    if (pmhelperservicebroker != null)
                    {
                        pmhelperservicebroker.IssueCommand("PM_HS_CMD_Disable_SoftAP", Parameters, null);
                    }
                    System.Windows.Forms.Application.Restart();

                    foreach (Process proc in Process.GetProcessesByName("CivetWeb32"))
                    {
                        proc.Kill();
                    }
                    NSSModel.PMSystem.OutputDebugMessage("Exit");
                    Process.GetCurrentProcess().Kill();

                    Close();
                    break;

                // Closes only the prompt; the saved settings stay in effect for the next start.
                case MessageWindow.CustomMessageResult.No:
                    apply_warning_msg.Close();
                    break;
            }
        }

        /// <summary>
        /// Revokes the license through Examination.UnregProduct after a confirmation. This window
        /// is hidden while the dialogs are up and shown again unless the revoke succeeds, in which
        /// case the process exits.
        /// </summary>
        private void TransferBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            MessageWindow imessageWindow = new MessageWindow();
            // Two dialog instances are used, one for the confirmation and one for the outcome, so
            // the first does not need reuse after it returns.
            MessageWindow imessageWindow1 = new MessageWindow();
            imessageWindow.Topmost = true;
            imessageWindow1.Topmost = true;
            
            MessageWindow.CustomMessageResult result_1 = imessageWindow1.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TRANSFER_CHECK", "SettingWindow", "Are you sure you want to cancel your license ?\n Please make sure you have a copy of your key before confirming."), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.Full, null, null);
            if (result_1 == MessageWindow.CustomMessageResult.Yes)
            {
                // On success the helper processes and this process are killed, so the user must
                // start the program again with a new key.
                unregResultParam unregResult = Examination.UnregProduct();
                if (unregResult == unregResultParam.UNREG_SUCCESS)
                {
                    imessageWindow.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TRANSFER_SUCCESS", "SettingWindow", "Transfer Successfully!!"), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK, null, null);
                    foreach (Process proc in Process.GetProcessesByName("CivetWeb32"))
                    {
                        proc.Kill();
                    }
                    NSSModel.PMSystem.OutputDebugMessage("Exit");
                    Process.GetCurrentProcess().Kill();
                    Close();
                }
                else
                {
                    imessageWindow.CustomMessageShow(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_TRANSFER_FAIL", "SettingWindow", "Transfer Fail!!\nPlease check your valid date and internet access. It requires to get authorize from license server to complete."), MessageWindow.TextBoxAlignment.Left, MessageWindow.CustomMessageCondition.OnlyOK, null, null);
                    // After a failed revoke, the settings window comes back so the user can retry
                    // or close it.
                    Show();
                }
            }
            else
            {
                Show();
            }
        }
        #region WarningWindow.Callback
        /// <summary>
        /// Advances the pairing prompt chain according to mMessageType; each step hides the warning
        /// window before showing the next thing. An empty type does nothing.
        /// </summary>
        void WarningWindow.Callback.OnFinish()
        {
            System.Console.WriteLine("20181219 - SettingWindow - WarningWindow.Callback.OnFinish is called");
            if (!mMessageType.Equals(""))
            {
                // A plain warning ends the chain: the settings window hidden by PairingBtn_Click
                // is shown again.
                if (mMessageType.Equals("warning"))
                {
                    if (warningWindow != null)
                    {
                        warningWindow.Visibility = Visibility.Collapsed;
                    }

                    this.Show();
                }
                else if (mMessageType.Equals("pairing_type"))
                {
                    if (warningWindow != null)
                    {
                        warningWindow.Visibility = Visibility.Collapsed;
                    }

                    // Video pairing first shows an instruction prompt and changes the type, so the
                    // next OnFinish lands in the show_pairing_information branch; wired pairing
                    // skips straight to the pairing window.
                    if (showMessageToUser)
                    {
                        mMessageType = "show_pairing_information";
                        warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                        "SettingWindow", "Pairing Setup");
                        warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_MESSAGE", "SettingWindow", "Please hold down button for 4 sec until the white LED appears");
                        warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_NEXT_BTN", "SettingWindow", "Next");
                        warningWindow.registryCallBack(this);
                        warningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        warningWindow.Visibility = Visibility.Visible;
                        warningWindow.Topmost = true;
                    }
                    else
                    {
                        // An existing pairing window is shown and raised again; a new one is
                        // created only when the field is null, and it gets the Closed handler that
                        // brings this window back.
                        if (pairingWindow != null)
                        {
                            pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                            "SettingWindow", "Pairing Setup");
                            pairingWindow.Show();
                            pairingWindow.Topmost = true;
                        }

                        if (pairingWindow == null)
                        {
                            pairingWindow = new PairingWindow();
                            pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                            "SettingWindow", "Pairing Setup");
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
                        warningWindow.Visibility = Visibility.Collapsed;
                    }

                    // Same reuse-or-create step as in the wired branch, reached after the user
                    // confirms the instruction prompt.
                    if (pairingWindow != null)
                    {
                        pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                        "SettingWindow", "Pairing Setup");
                        pairingWindow.Show();
                        pairingWindow.Topmost = true;
                    }

                    if (pairingWindow == null)
                    {
                        pairingWindow = new PairingWindow();
                        pairingWindow.Closed += pairingWindow_Closed;
                        pairingWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                        "SettingWindow", "Pairing Setup");
                        pairingWindow.Show();
                        pairingWindow.Topmost = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only writes a console line; the settings window stays hidden.
        /// </summary>
        void WarningWindow.Callback.OnCancel()
        {
            System.Console.WriteLine("20181219 - SettingWindow - WarningWindow.Callback.OnCancel is called");
        }

        /// <summary>
        /// Closing the warning window aborts the chain and shows this window again, whatever step
        /// was in progress.
        /// </summary>
        void WarningWindow.Callback.onClose()
        {
            System.Console.WriteLine("20181219 - SettingWindow - WarningWindow.Callback.onClose is called");
            if (warningWindow != null)
            {
                warningWindow.Visibility = Visibility.Collapsed;
                this.Show();
            }
        }
        #endregion

        /// <summary>
        /// Picks wired or wireless pairing by whether a HID device is present, checks the
        /// prerequisites for that mode, and then shows either a warning or the first prompt of the
        /// pairing chain. This window is hidden first and comes back through the WarningWindow
        /// callbacks or pairingWindow_Closed.
        /// </summary>
        private void PairingBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            AppSetting setting = AppSetting.GetDefaultSetting();
            // The mode is assigned to the object returned by GetDefaultSetting; SaveSetting is not
            // called here.
            bool result = UpdateTxChecker.checkForHIDDevice();
            if (result)
            {
                setting.NetworkPairingMode = (int)NetworkPairingMode.kUsbHID;
            }
            else
            {
                setting.NetworkPairingMode = (int)NetworkPairingMode.kVideo;
            }

            int networkPairingType = setting.NetworkPairingMode;

            bool pairingWithNotNormal = false;
            int pairingWithNotNormalErrorCode = 0;
            showMessageToUser = false;

            // Video pairing needs a WiFi interface and a connected network: no interface or a
            // missing one gives code 2, a disconnected network gives code 1.
            if (networkPairingType == (int)NetworkPairingMode.kVideo)
            {
                showMessageToUser = true;
                int WifiCount = 0;
                // DongleControl.Init is called before the interface count is queried.
                DongleControl.Init();
                WifiCount = DongleControl.GetWifiInterfaceCount();

                if (WifiCount == 0)
                {
                    pairingWithNotNormal = true;
                    pairingWithNotNormalErrorCode = 2;
                }
                else
                {
                    bool WifiExistence = DongleControl.GetWifiInterface();
                    
                    if (!WifiExistence)
                    {
                        pairingWithNotNormal = true;
                        pairingWithNotNormalErrorCode = 2;
                    }
                    else
                    {
                        // Network status comes from the monitor held by InitWindow; only the
                        // not-connected state counts as a failure here.
                        NetworkMonitor myMonitor = InitWindow.m_NetworkMonitor;
                        int networkStatus = myMonitor.getNetworkStatus();

                        if (networkStatus == (int)NetworkMonitor.NetwordState.kNS_NotConnect)
                        {
                            pairingWithNotNormal = true;
                            pairingWithNotNormalErrorCode = 1;
                        }
                    }
                }
            }
            else if (networkPairingType == (int)NetworkPairingMode.kUsbHID)
            {
                // The HID check runs a second time here, so a device removed between the two calls
                // gives code 3.
                bool hidFound = false;

                hidFound = UpdateTxChecker.checkForHIDDevice();

                if (!hidFound)
                {
                    pairingWithNotNormal = true;
                    pairingWithNotNormalErrorCode = 3;
                }
            }

            // Each failure code picks its own message in the reused warning window with an OK
            // button and the "warning" type, so OnFinish later simply shows this window again.
            if (pairingWithNotNormal)
            {
                if (pairingWithNotNormalErrorCode == 0)
                {
                    if (warningWindow == null)
                    {
                        int layoutType = 0;
                        warningWindow = new WarningWindow(layoutType);
                    }

                    mMessageType = "warning";
                    warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                    "SettingWindow", "Pairing Setup");
                    warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING_UNPLUG_LAN", "SettingWindow", "Please unplug lan and restart app."); 
                    warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_OK_BTN", "SettingWindow", "OK");
                    warningWindow.registryCallBack(this);
                    warningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    warningWindow.Visibility = Visibility.Visible;
                    warningWindow.Topmost = true;
                }
                else if (pairingWithNotNormalErrorCode == 1)
                {
                    if (warningWindow == null)
                    {
                        int layoutType = 0;
                        warningWindow = new WarningWindow(layoutType);
                    }
                    mMessageType = "warning";
                    warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                    "SettingWindow", "Pairing Setup");
                    warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING_CHECK_NETWORK", "SettingWindow", "Please check network."); 
                    warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_OK_BTN", "SettingWindow", "OK");
                    warningWindow.registryCallBack(this);
                    warningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    warningWindow.Visibility = Visibility.Visible;
                    warningWindow.Topmost = true;
                }
                else if (pairingWithNotNormalErrorCode == 2)
                {
                    if (warningWindow == null)
                    {
                        int layoutType = 0;
                        warningWindow = new WarningWindow(layoutType);
                    }

                    mMessageType = "warning";
                    warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                    "SettingWindow", "Pairing Setup");
                    warningWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING_CHECK_WIFI", "SettingWindow", "Please enable wifi module.");  
                    warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_OK_BTN", "SettingWindow", "OK");
                    warningWindow.registryCallBack(this);
                    warningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    warningWindow.Visibility = Visibility.Visible;
                    warningWindow.Topmost = true;
                }
                return;
            }
            else
            {
                // All checks passed: the prompt names the pairing mode and offers Next, and the
                // "pairing_type" type tells OnFinish to continue the chain.
                string PairingMsg = "";
                if (networkPairingType == (int)NetworkPairingMode.kUsbHID)
                {
                    PairingMsg = GuiService.GetDefaultGuiService().GetLanuageString("WIRED_PAIRIN", "SettingWindow", "Wired pairing");
                }
                else if (networkPairingType == (int)NetworkPairingMode.kVideo)
                {
                    PairingMsg = GuiService.GetDefaultGuiService().GetLanuageString("WIRELESS_PAIRING", "SettingWindow", "Wireless pairing");
                }

                if (warningWindow == null)
                {
                    int layoutType = 0;
                    warningWindow = new WarningWindow(layoutType);
                }

                mMessageType = "pairing_type";
                warningWindow.lbProductName.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_TITLE",
                "SettingWindow", "Pairing Setup");
                warningWindow.tbkMsg.Text = PairingMsg;
                warningWindow.btnOK.Content = GuiService.GetDefaultGuiService().GetLanuageString("PAIRING_WARNING_NEXT_BTN", "SettingWindow", "Next");
                warningWindow.registryCallBack(this);
                warningWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                warningWindow.Visibility = Visibility.Visible;
                warningWindow.Topmost = true;
            }
        }

        /// <summary>
        /// Unhooks the handler and drops the reference so the next pairing request builds a fresh
        /// window, then brings the settings window back.
        /// </summary>
        private void pairingWindow_Closed(object sender, EventArgs e)
        {
            pairingWindow.Closed -= pairingWindow_Closed;
            pairingWindow = null;
            Show();
        }

        /// <summary>
        /// In video pairing mode, collects the LAN adapters that report NetEnabled as 1 and passes
        /// their device ids with the enabled value to Utility.SetNetworkAdapterEnable. Audio mode
        /// returns at once, and other modes do nothing.
        /// </summary>
        private void SetNetworkAdapterEnable_Lan(int enabled)
        {
            AppSetting setting = AppSetting.GetDefaultSetting();
            int networkPairingType = setting.NetworkPairingMode;
            if (networkPairingType == (int)NetworkPairingMode.kAudio)
            {
                return;
            }
            else if (networkPairingType == (int)NetworkPairingMode.kVideo)
            {
                List<NetworkMonitor.NetworkAdapter> adapterList_Lan = NetworkMonitor.GetDefaultNetworkMonitor().getNetworkAdapter_Lan();
                if (adapterList_Lan.Count > 0)
                {
                    List<int> devList = new List<int>();
                    foreach (NetworkMonitor.NetworkAdapter item in adapterList_Lan)
                    {
                        int NetEnabled = item.NetEnabled;
                        // Only adapters currently enabled are collected, and nothing is called
                        // when that list is empty.
                        if (NetEnabled == 1)
                            devList.Add(item.DeviceId);
                    }

                    if (devList.Count > 0)
                    {
                        Utility.SetNetworkAdapterEnable(devList, enabled);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the update URL from Functions.ini. With no URL it shows an error, or returns
        /// silently when the ini file is missing; with a URL it closes this window and starts the
        /// update check with its own UI.
        /// </summary>
        private void CheckUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            AppSetting setting = AppSetting.GetDefaultSetting();

            TalviVel.GetIniFile UpdateIni = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            // The URL is stored on the shared setting object, and an empty value decides the
            // branch below.
            setting.m_strUpdateUrl = UpdateIni.GetStrValue("Functions", "UpdateUrl", string.Empty);
            if (string.IsNullOrEmpty(setting.m_strUpdateUrl))
            {
                if (!File.Exists(InitWindow.UiFolder + "\\Functions.ini"))
                {
                    return;
                }
                TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
                string strWarnTitle = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFTWARE_UPDATE_TITLE", "SettingWindow", "Warning");
                string strWarnMsg = GuiService.GetDefaultGuiService().GetLanuageString("WARNING_SOFTWARE_UPDATE_LATEST_VERSION", "SettingWindow", "No software update setting!");
                iniFile.Dispose();
                MessageBox.Show(strWarnMsg, strWarnTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                this.Close();
                // The DLL search directory is set to the application start folder before the first
                // update call, so the native update library is loaded from there.
                Utility.SetDllDirectory(System.Windows.Forms.Application.StartupPath);
                Utility.win_sparkle_set_appcast_url(setting.m_strUpdateUrl);
                Utility.win_sparkle_init();
                Utility.win_sparkle_check_update_with_ui();

                // FindWindow returns 0 when no window has that title, so the message is sent only
                // when the update dialog was found.
                int hWnd = FindWindow(null, "Software Update");
                if (hWnd > 0)
                {
                    SendMessage(hWnd, -1, 0, 0);
                }
            }
        }

        /// <summary>
        /// Copies every .log file from the LogBackup folder under the settings folder to the
        /// desktop, with one result box per file. Nothing is shown when the folder is missing or
        /// holds no logs.
        /// </summary>
        private void LogBtn_Click(object sender, RoutedEventArgs e)
        {
            string strLogPath = InitWindow.SettingFolder;
            string strRenamePath = strLogPath + "LogBackup\\";
            string strDestopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).ToString() + "\\";

            try
            {
                if (Directory.Exists(strRenamePath))
                {
                    string[] filesArray = Directory.GetFiles(strRenamePath, "*.log");
                    foreach (var item in filesArray)
                    {
                        string[] pathParts = item.Split(Path.DirectorySeparatorChar);
                        // The file name is the last path segment. File.Copy does not overwrite, so
                        // a log already on the desktop throws, and the empty catch then stops the
                        // remaining copies without a message.
                        File.Copy(item, strDestopPath + pathParts[pathParts.Length - 1]);
                        if (System.IO.File.Exists(strDestopPath + pathParts[pathParts.Length - 1]))
                        {
                            MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_SUCCESS", "SettingWindow", "Log is already move to desktop"),
                            GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_TITLE", "SettingWindow", "Result"),
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show(GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_FAIL", "SettingWindow", "Log move to desktop fail, plaease try again"),
                            GuiService.GetDefaultGuiService().GetLanuageString("WARNING_LOG_TO_DESKTOP_TITLE", "SettingWindow", "Result"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The XAML attaches this handler to the code switch, hardware decode and AirView combo
        /// boxes. Whichever of them closes, the code switch's On/Off choice enables or clears the
        /// login code box. It fires only when a drop-down closes, so changing the selection with
        /// arrow keys on a closed box does not touch the login code box.
        /// </summary>
        private void CodeSwitch_DropDownClosed(object sender, EventArgs e)
        {
            // Random is not the On text, so it clears and disables the login code box just as Off
            // does.
            if (CodeSwitchComboBox.SelectedItem.ToString() == GuiService.GetDefaultGuiService().GetLanuageString("SWITCH_DATA_ON", "SettingWindow", "On"))
            {
                LoginCodeTextBox.IsEnabled = true; 
            }
            else
            {
                LoginCodeTextBox.Text = string.Empty;
                LoginCodeTextBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// DragMove throws when the primary mouse button is not down, e.g. on a right-click on the
        /// border, and the catch ignores that case.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            { } 
        }
        /// <summary>
        /// Shows the hover picture of the close image while the pointer is over it.
        /// </summary>
        private void WindowClose_Eneter(object sender, RoutedEventArgs e)
        {
            BitmapImage logoImage = new BitmapImage();
            logoImage.BeginInit();
            logoImage.UriSource = new Uri(InitWindow.UiFolder + "X2.png");
            logoImage.EndInit();
            WindowClose.Source = logoImage;
        }
        /// <summary>
        /// Restores the resting picture that Window_Loaded first set.
        /// </summary>
        private void WindowClose_Leave(object sender, RoutedEventArgs e)
        {
            BitmapImage logoImage = new BitmapImage();
            logoImage.BeginInit();
            logoImage.UriSource = new Uri(InitWindow.UiFolder + "X13.png");
            logoImage.EndInit();
            WindowClose.Source = logoImage;
        }
        /// <summary>
        /// Any mouse button pressed on the close image closes the window without saving.
        /// </summary>
        private void WindowClose_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

    }
}
