using System.Windows;

namespace Media
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
