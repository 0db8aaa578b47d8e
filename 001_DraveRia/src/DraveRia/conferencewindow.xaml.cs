/*
 * Conference window that applies the shared global font style when it is built and serves the
 * NSSModel conference-window interface, whose explicit members pass show, hide and active state
 * through to the WPF window.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

using CastEngine;
using NSSModel;
using QuateRenRecLogManager;
using KeyListener;


namespace DraveRia
{
    /// <summary>
    /// ConferenceWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConferenceWindow : Window, NSSModel.IConferenceWindow
    {
        public ConferenceWindow()
        {

            InitializeComponent();

            // Global 글꼴 반영
            object resource = FindResource("GlobalFontStyle");
            // FindResource throws when the key is missing, so this check only skips a resource
            // whose value is null.
            if (resource != null)
            {
                Style = (System.Windows.Style)resource;
            }

        }

        /// <summary>
        /// Both show and hide return true without checking anything.
        /// </summary>
        bool NSSModel.IConferenceWindow.Show()
        {
            Show();
            return true;
        }
        bool NSSModel.IConferenceWindow.Hide()
        {
            Hide();
            return true;
        }
        /// <summary>
        /// Reports the Window's own IsActive state.
        /// </summary>
        bool NSSModel.IConferenceWindow.isActive
        {
            get
            {
                return IsActive;
            }
        }
    }
}
