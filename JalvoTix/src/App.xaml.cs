using System.Windows;

namespace JalvoTix
{
    /// <summary>
    /// App.xaml: starts with MainWindow
    /// </summary>
    public partial class App : Application
    {
    }
}
