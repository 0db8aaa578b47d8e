/*
 * A confirmation dialog: Confirm asks Windows Forms to restart the application, kills any
 * CivetWeb32 processes and then kills the current process; Cancel only closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace DraveRia
{
    /// <summary>
    /// SettingConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingConfirmWindow : Window
    {
        public SettingConfirmWindow()
        {
            InitializeComponent();
            var resource2 = this.FindResource("GlobalFontStyle");
            if (resource2 != null)
            {
                this.Style = (Style)resource2;//此行应该是最后执行 否则可能没有效果
            }
	}

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // Restart is requested first because the current process is killed a few lines later.
            System.Windows.Forms.Application.Restart();
            // Kill CivetWeb process
            Process[] processes = System.Diagnostics.Process.GetProcessesByName("CivetWeb32");
            foreach (Process process in processes) process.Kill();

            NSSModel.PMSystem.OutputDebugMessage("Exit");
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
