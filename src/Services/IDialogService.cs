namespace LordeVio.Services
{
    /// <summary>
    /// The file pickers and questions the view models ask the user through.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Returns the chosen paths, or null when the user cancels.
        /// </summary>
        string[]? ShowOpenFileDialog(string title, string filter, bool multiSelect = false);

        /// <summary>
        /// Returns the chosen path, or null when the user cancels.
        /// </summary>
        string? ShowSaveFileDialog(string title, string filter, string defaultExt, string defaultFileName);

        /// <summary>
        /// A Yes / No question; true when the user answers Yes.
        /// </summary>
        bool ShowConfirmation(string title, string message);

        /// <summary>
        /// Returns the chosen folder, or null when the user cancels.
        /// </summary>
        string? ShowFolderDialog(string title);
    }
}
