/*
 * WPF window that model code drives through an explicit NSSModel.IConferenceWindow implementation
 * forwarding to Window members.
 */
namespace DraveRia
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class ConferenceWindow : Window, NSSModel.IConferenceWindow
    {
        public ConferenceWindow()
        {
            InitializeComponent();
        }

        #region NSSModel.IConferenceWindow

        bool NSSModel.IConferenceWindow.Show()
        {
            // Resolves to Window.Show, since explicit interface members aren't reachable through
            // this, so no recursion occurs.
            this.Show();
            // Always reports success.
            return true;
        }

        bool NSSModel.IConferenceWindow.Hide()
        {
            this.Hide();
            return true;
        }

        bool NSSModel.IConferenceWindow.isActive
        {
            get { return this.IsActive; }
        }

        #endregion
    }
}
