/*
 * Confirmation dialog for a settings change. Confirm restarts the application, ends every running
 * CivetWeb32 process and then kills this process; Cancel only closes the dialog.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// SettingConfirmWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingConfirmWindow : Window
    {
        public SettingConfirmWindow()
        {
            InitializeComponent();
            var resource = this.FindResource("GlobalFontStyle");
            if (resource != null)
            {
                this.Style = (Style)resource;
            }
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // The restart is requested first, so the new instance is already launched before the
            // kill below ends this process.
            System.Windows.Forms.Application.Restart();
            Process[] civetWebProcesses = Process.GetProcessesByName("CivetWeb32");
            foreach (Process process in civetWebProcesses)
            {
                process.Kill();
            }
            PMSystem.OutputDebugMessage("Exit");
            // Killing the current process ends it immediately, without the normal application
            // shutdown.
            Process.GetCurrentProcess().Kill();
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
