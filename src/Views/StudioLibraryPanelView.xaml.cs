namespace LordeVio.Views
{
    /// <summary>
    /// The library centre and the studio. Its DataContext is the StudioAndLibraryViewModel; every
    /// control is bound to it, so nothing is handled here.
    /// </summary>
    public partial class StudioLibraryPanelView : System.Windows.Controls.UserControl
    {
        public StudioLibraryPanelView()
        {
            InitializeComponent();
        }
    }
}
