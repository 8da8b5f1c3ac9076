using System.Windows;

namespace ActivityCenter
{
    /// <summary>
    /// Table Activities: starts ApplicationSwitcherWindow (StartupUri), which sets everything else
    /// going.
    /// </summary>
    public partial class App : Application
    {
    }
}
