using System.Windows;
using Microsoft.Win32;

namespace LordeVio.Services
{
    /// <summary>
    /// IDialogService on WPF's Win32 file dialogs and message box.
    /// </summary>
    public class DialogService : IDialogService
    {
        public string[]? ShowOpenFileDialog(string title, string filter, bool multiSelect = false)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = filter, Multiselect = multiSelect };
            // ShowDialog returns a nullable bool. Cancelling or closing gives null here rather
            // than an empty array, so callers test for null only.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        public string? ShowSaveFileDialog(string title, string filter, string defaultExt, string defaultFileName)
        {
            var dialog = new SaveFileDialog { Title = title, Filter = filter, DefaultExt = defaultExt, FileName = defaultFileName };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public bool ShowConfirmation(string title, string message)
        {
            // Any answer but Yes gives false.
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public string? ShowFolderDialog(string title)
        {
            var dialog = new OpenFolderDialog { Title = title };
            // Cancelling gives null, never an empty folder name.
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }
    }
}
