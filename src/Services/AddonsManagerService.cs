using System;
using LordeVio.Models;

namespace LordeVio.Services
{
    /// <summary>
    /// The add-ons manager (modular engines and importers): one shared instance, given the main
    /// window's toast and file picker at start, so that add-ons can report and ask for files.
    /// </summary>
    public sealed class AddonsManagerService
    {
        private AddonsManagerService()
        {
        }

        public static AddonsManagerService Instance { get; } = new AddonsManagerService();

        public Action<string, ToastType>? ShowToast { get; private set; }

        /// <summary>
        /// (title, filter) → the chosen paths, or null when cancelled.
        /// </summary>
        public Func<string, string, string[]?>? OpenFileDialog { get; private set; }

        public void AttachUiCallbacks(Action<string, ToastType> showToast, Func<string, string, string[]?> openFileDialog)
        {
            ShowToast = showToast;
            OpenFileDialog = openFileDialog;
        }
    }
}
