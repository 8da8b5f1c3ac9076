using System.Windows;

namespace Puzzle {
    public partial class App : Application {
    }
}
