using System;
using LordeVio.Models;

namespace LordeVio.Services
{
    /// <summary>
    /// The add-ons manager (modular engines and importers): one shared instance. The main window
    /// hands it its toast and file picker at start; no add-on reads them yet, so none is kept.
    /// </summary>
    public sealed class AddonsManagerService
    {
        private AddonsManagerService()
        {
        }

        public static AddonsManagerService Instance { get; } = new AddonsManagerService();

        public void AttachUiCallbacks(Action<string, ToastType> showToast, Func<string, string, string[]?> openFileDialog)
        {
        }
    }
}
