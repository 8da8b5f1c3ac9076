/*
 * Starts the WPF application: Main builds an App, InitializeComponent sets StartupUri so that
 * Main.xaml opens first, and Run starts the message loop on the STA thread that the attribute
 * requests.
 */
#pragma warning disable 1591

namespace HotSpots {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            
            #line 4 "..\..\App.xaml"
            this.StartupUri = new System.Uri("Main.xaml", System.UriKind.Relative);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            HotSpots.App app = new HotSpots.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
