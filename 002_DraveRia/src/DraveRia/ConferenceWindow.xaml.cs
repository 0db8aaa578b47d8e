/*
 * Applies the shared font style to a WPF window and exposes it through IConferenceWindow. That
 * interface's Show and Hide forward to the window's own methods and report true, and its isActive
 * reports IsActive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Forms;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// ConferenceWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConferenceWindow : Window, IConferenceWindow, IComponentConnector
    {
        public ConferenceWindow()
        {
            InitializeComponent();

            object category = this.FindResource("GlobalFontStyle");

            if (category != null)
            {
                this.Style = (Style)category;
            }
        }

        /// <summary>
        /// Explicit implementation is needed because Window.Show returns void while the interface
        /// member of the same name returns bool.
        /// </summary>
        bool IConferenceWindow.Show()
        {
            Show();
            return true;
        }

        bool IConferenceWindow.Hide()
        {
            Hide();
            return true;
        }

        bool IConferenceWindow.isActive
        {
            get
            {
                return IsActive;
            }
        }
    }
}
