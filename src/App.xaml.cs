using System.Windows;

namespace LordeVio
{
    /// <summary>
    /// The program's start: WPF opens MainWindow through StartupUri.
    /// </summary>
    public partial class App : Application
    {
    }
}
