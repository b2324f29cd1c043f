using System.Windows;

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
        }
    }
}
