using System.Windows;

namespace MultipleChoice {
    public partial class App : Application {
    }
}
