using System.Windows;

namespace TableOverlay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// No startup logic of its own; it relies only on the base Application.
        /// </summary>
        public App()
            : base()
        {
        }
    }
}
