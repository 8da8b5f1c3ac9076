#pragma warning disable 1591

namespace AdditionPlus {
    
    /// <summary>
    /// App
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("AdditionPlusMain.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            AdditionPlus.App app = new AdditionPlus.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
