using System.Windows;
using LordeVio.Services;

namespace LordeVio.Views
{
    /// <summary>
    /// The foyer tab. Its DataContext is the FuayeService; the handler here passes files dropped
    /// on the list on to it.
    /// </summary>
    public partial class FuayePanelView : System.Windows.Controls.UserControl
    {
        public FuayePanelView()
        {
            InitializeComponent();
        }

        private void FuayeList_Drop(object sender, DragEventArgs e)
        {
            // AddFilesDirectlyAsync refuses, with a warning, any file that is not readable audio,
            // so the dropped files can be passed as they are.
            if (DataContext is FuayeService fuaye && e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                _ = fuaye.AddFilesDirectlyAsync(paths);
            }
        }
    }
}
