using System.Windows;
using LordeVio.ViewModels;

namespace LordeVio
{
    /// <summary>
    /// The main window of the show-control desk.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }
    }
}
