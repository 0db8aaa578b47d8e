using System;
using System.Windows;
using System.Windows.Controls;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DraveRia.Tests")]

namespace DraveRia {
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("InitWindow.xaml", System.UriKind.Relative);
            // The windows take this style with FindResource("GlobalFontStyle") and set it as their
            // own Style, so it must exist before the first window is created.
            this.Resources.Add("GlobalFontStyle", new Style(typeof(Window)));
            // The styles the windows set on their controls under Position.ini Button_Style=1 and a
            // .dat layout's ButtonStyle key.
            this.Resources.Add("NormalButtonStyle", new Style(typeof(Button)));
            this.Resources.Add("RoundedButtonStyle1", new Style(typeof(Button)));
            this.Resources.Add("RoundedButtonStyle2", new Style(typeof(Button)));
            this.Resources.Add("TextBoxTPV", new Style(typeof(TextBox)));
            this.Resources.Add("TextBoxBRISALIO", new Style(typeof(TextBox)));
            this.Resources.Add("ComboBoxBRISALIO", new Style(typeof(ComboBox)));
            this.Resources.Add("CheckBoxBRISALIO", new Style(typeof(CheckBox)));
            this.Resources.Add("TabItemBRISALIO", new Style(typeof(TabItem)));
        }

        public void AddActivatedHandler(EventHandler handler) {
            this.Activated += handler;
        }

        public void AddDeactivatedHandler(EventHandler handler) {
            this.Deactivated += handler;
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
