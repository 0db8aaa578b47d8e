/*
 * Shows product, version and connection details in a borderless window that the user drags by
 * holding the left button. The constructor wires the mouse handlers, sets fixed font sizes and
 * fills the labels with localized text from Functions.ini under InitWindow.UiFolder. On Loaded it
 * loads the close image and places the labels at fixed margins. Each activation rereads the
 * assembly version, the current login record and the radio band. The email and web text blocks act
 * as links: a hand cursor appears over them when they hold text, and a click passes that text to
 * the shell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using TalviVel;
using NSSModel;

namespace DraveRia {
    /// <summary>
    /// AboutForm.xaml 的互動邏輯
    /// </summary>
    public partial class AboutForm : Window {
        public AboutForm() {
            InitializeComponent();

            // Activated rather than Loaded, so the version and connection fields are read again
            // every time the hidden window is shown.
            this.Activated += new EventHandler(AboutForm_Activated);
            this.Loaded += new RoutedEventHandler(Source_Loaded);
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(AboutForm_MouseDown);
            this.tbWeb.MouseDown += new MouseButtonEventHandler(tbWeb_MouseDown);
            this.tbWeb.MouseEnter += new MouseEventHandler(tbWeb_MouseEnter);
            this.tbWeb.MouseLeave += new MouseEventHandler(tbWeb_MouseLeave);
            this.tbEmail.MouseDown += new MouseButtonEventHandler(tbEmail_MouseDown);
            this.tbEmail.MouseEnter += new MouseEventHandler(tbEmail_MouseEnter);
            this.tbEmail.MouseLeave += new MouseEventHandler(tbEmail_MouseLeave);
            this.imClose.MouseLeftButtonDown += new MouseButtonEventHandler(imClose_MouseLeftButtonDown);
            // Set after InitializeComponent, so these sizes replace whatever the XAML declares.
            ChangeFontSize();

            // Keeps the XAML text when Functions.ini is absent.
            ResetLanguage();
        }
        /// <summary>
        /// Change label fontSize
        /// </summary>
        private void ChangeFontSize() {
            lbCompany.FontSize = 36;
            lbProduct.FontSize = 20;
            lbTel.FontSize = 20;
            tbEmail.FontSize = 20;
            tbWeb.FontSize = 20;
            tbAddress.FontSize = 20;

        }
        private void imClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Hide instead of Close keeps this instance usable; a closed WPF Window cannot be
            // shown again.
            this.Hide();
        }
        private void tbEmail_MouseLeave(object sender, MouseEventArgs e) {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void tbEmail_MouseEnter(object sender, MouseEventArgs e) {
            // The hand cursor appears only when there is an address to open, while MouseLeave
            // resets to the arrow in every case.
            if (tbEmail.Text != string.Empty) {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void tbEmail_MouseDown(object sender, MouseButtonEventArgs e) {
            if (tbEmail.Text != string.Empty) {
                try {
                    // The mailto: prefix makes the shell open the default mail handler; any
                    // exception, such as no handler being registered, is swallowed, so the click
                    // then does nothing.
                    System.Diagnostics.Process.Start("mailto:" + tbEmail.Text.ToString());
                } catch { }
            }
        }
        private void tbWeb_MouseLeave(object sender, MouseEventArgs e) {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void tbWeb_MouseEnter(object sender, MouseEventArgs e) {
            if (tbWeb.Text != string.Empty) {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void tbWeb_MouseDown(object sender, MouseButtonEventArgs e) {
            if (tbWeb.Text != string.Empty) {
                try {
                    // The text goes to the shell unchanged; if it cannot be opened, the exception
                    // is swallowed.
                    System.Diagnostics.Process.Start(tbWeb.Text.ToString());
                } catch { }
            }
        }
        private void AboutForm_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                // DragMove throws unless the left button is down, hence the check.
                this.DragMove();
            }
        }
        private void Source_Loaded(object sender, RoutedEventArgs e) {
            LoadImage();
            try {
                // Rows sit 40 px apart below the 50 px taller company line, e.g. product at 120,
                // telephone at 160.
                lbCompany.Margin = new Thickness(17, 70, 0, 0);
                lbProduct.Margin = new Thickness(17, 120, 0, 0);
                lbTel.Margin = new Thickness(17, 160, 0, 0);
                tbEmail.Margin = new Thickness(17, 200, 0, 0);
                tbWeb.Margin = new Thickness(17, 240, 0, 0);
                tbAddress.Margin = new Thickness(17, 280, 0, 0);
            } catch {

            }
        }
        private void AboutForm_Activated(object sender, EventArgs e) {
            string vString = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.lbVersionNum.Content = vString;

            NSSModel.NSSServer nss = NSSModel.NSSServer.GetDefaultNSSServer();
            PeerMedia.BelongingsRecordManaged rec = nss.GetCurrentLoginRecord();
            AppSetting oAppSetting = AppSetting.GetDefaultSetting();
            // The cast to object compares references, bypassing any == overload on the record
            // type; with no login record the three labels keep their previous text.
            if ((object)rec != null) {
                this.lbSSIDName.Content = rec.m_Name.ToString();
                this.lbIPAddress.Content = rec.m_Address.ToString();
                this.lbBand.Content = oAppSetting.m_RadioBand;
            }
            
            this.Height = 150;
            
            

        }
        #region Resset Language and apply
        public void ResetLanguage() {
            string wndName="AboutForm";
            if (!File.Exists(DraveRia.InitWindow.UiFolder + "\\Functions.ini")) {
                return;
            }

            GetIniFile inFile_Function = new GetIniFile(DraveRia.InitWindow.UiFolder + "\\Functions.ini");
            try {
                // Functions.ini maps a control to a string id (second argument is its fallback);
                // GuiService turns that id into text, falling back to the third argument. A throw
                // stops the remaining labels but keeps those already set.
                this.Title = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "WINDOW_TITLE", "TITLE"), wndName, CustomerInfo.m_NssProductionName);
                this.lbSSID.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "LABEL_SSID", "SSID"), wndName, "Adapter name :");
                this.lbIPAddr.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "LABEL_IPADDR", "IPADDR"), wndName, "IP Address :");
                this.lbRadioBand.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "LABEL_RADIO_BAND", "RADIO_BAND"), wndName, "Radio Band :");
                this.lbVersion.Content = GuiService.GetDefaultGuiService().GetLanuageString(inFile_Function.GetStrValue(wndName, "LABEL_VERSION", "VERSION"), wndName, "Version :");

            } catch {
            }
            // Runs after the catch, so the ini file is released even when a lookup fails.
            inFile_Function.Dispose();
        }
        #endregion

        public void LoadImage() {
            try {
                // UiFolder ends with a backslash by default, so the name is appended directly; a
                // bad path is only logged and the close image stays empty.
                Uri uri = new Uri(InitWindow.UiFolder + "Buttons\\Exit.png", UriKind.Absolute);
                ImageSource closeSrc = new System.Windows.Media.Imaging.BitmapImage(uri);
                imClose.Source = closeSrc;
            } catch (Exception ex) {
                NSSModel.PMSystem.OutputDebugMessage("LoadImage failed - {0}", ex.Message);
            }
        }
    }
}
