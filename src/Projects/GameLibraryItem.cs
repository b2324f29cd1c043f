using LordeVio.Models;

namespace LordeVio.Projects
{
    /// <summary>
    /// One show package (.plato.zip) of the games library: from the local shows folder, the cloud
    /// catalogue or a custom server. Path and local state change when the package is downloaded.
    /// </summary>
    public class GameLibraryItem : ObservableObject
    {
        private string _fullPath = string.Empty;
        private bool _isDownloadedLocally;

        public string Name { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
        public string FileName { get; init; } = string.Empty;

        /// <summary>Download address; empty for packages found only on disk.</summary>
        public string RemoteUrl { get; init; } = string.Empty;

        public long SizeBytes { get; init; }
        public string SizeText { get; init; } = string.Empty;
        public string DateText { get; init; } = string.Empty;
        public bool IsPrivateForDevice { get; init; }

        /// <summary>Path of the package in the local shows folder; empty until it is there.</summary>
        public string FullPath { get => _fullPath; set => SetProperty(ref _fullPath, value ?? string.Empty); }

        public bool IsDownloadedLocally { get => _isDownloadedLocally; set => SetProperty(ref _isDownloadedLocally, value); }

        /// <summary>
        /// Called after a language switch: an empty property name tells the bindings to read every
        /// text of the item again, including the labels the view takes from LocalizationService.
        /// </summary>
        public void RefreshLocalizedTexts()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
