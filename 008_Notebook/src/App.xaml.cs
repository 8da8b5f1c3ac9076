using System.Windows;

namespace Notebook {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
		// Application-level events, such as Startup, Exit, and DispatcherUnhandledException
		// can be handled in this file.
    }
}
