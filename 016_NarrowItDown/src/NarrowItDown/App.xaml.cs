/*
 * Starts the WPF application: Main runs on a single-threaded apartment thread, creates the App,
 * sets Window1.xaml as the start window through InitializeComponent, and then enters the message
 * loop with Run.
 */
using System;
using System.Windows;

namespace NarrowItDown {
    using System;
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
		}
		
		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
		}
    }
}
