using System.Windows;

namespace ImageReveal
{
    public partial class App : Application
    {
    }
}
