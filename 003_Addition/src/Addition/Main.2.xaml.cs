/*
 * Entry point that creates the WPF application, points its startup window at Main.xaml and runs
 * the message loop on an STA thread.
 */
using System;
using System.Windows;

namespace Addition
{
    /// <summary>
    /// Application class.
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("Main.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.STAThread()]
        public static void Main() {
            Addition.App app = new Addition.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
