using System;
using System.Windows;
using System.Windows.Controls;

namespace DraveRia {
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("InitWindow.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            // InitializeComponent sets InitWindow.xaml as the startup URI, so it must run before
            // Run for Run to open the InitWindow.
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
