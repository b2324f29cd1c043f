using LordeVio.Models;

namespace LordeVio.Services
{
    /// <summary>
    /// One sound of the library: a built-in starter, a cloud catalogue entry or a file found in
    /// the archive folder. Download state and progress are set from worker threads, so every
    /// changing value notifies.
    /// </summary>
    public sealed class LibrarySoundItem : ObservableObject
    {
        private string _title = string.Empty;
        private string _description = string.Empty;
        private string _category = string.Empty;
        private string _icon = string.Empty;
        private string _localFilePath = string.Empty;
        private long _sizeBytes;
        private string _sizeFormatted = string.Empty;
        private string _downloadUrl = string.Empty;
        private string _previewUrl = string.Empty;
        private bool _isPrivateForDevice;
        private bool _isDownloaded;
        private bool _isDownloading;
        private double _downloadProgress;
        private bool _isPreviewPlaying;

        public string Id { get; init; } = string.Empty;
        public string FileName { get; init; } = string.Empty;
        public double DurationSeconds { get; init; }

        /// <summary>
        /// Manifest name of the sound shipped inside the program; empty for sounds that come from
        /// the server or the disk.
        /// </summary>
        public string EmbeddedResourceName { get; init; } = string.Empty;

        // The server may send null texts; they are kept as empty strings so search and filter
        // can compare them.
        public string Title { get => _title; set => SetProperty(ref _title, value ?? string.Empty); }
        public string Description { get => _description; set => SetProperty(ref _description, value ?? string.Empty); }
        public string Category { get => _category; set => SetProperty(ref _category, value ?? string.Empty); }
        public string Icon { get => _icon; set => SetProperty(ref _icon, value ?? string.Empty); }
        public string DownloadUrl { get => _downloadUrl; set => SetProperty(ref _downloadUrl, value ?? string.Empty); }
        public string PreviewUrl { get => _previewUrl; set => SetProperty(ref _previewUrl, value ?? string.Empty); }
        public long SizeBytes { get => _sizeBytes; set => SetProperty(ref _sizeBytes, value); }
        public string SizeFormatted { get => _sizeFormatted; set => SetProperty(ref _sizeFormatted, value ?? string.Empty); }
        public bool IsPrivateForDevice { get => _isPrivateForDevice; set => SetProperty(ref _isPrivateForDevice, value); }

        /// <summary>
        /// Path of the copy in the offline archive. Setting a path marks the sound as downloaded,
        /// since every code path that stores a path here has just put the file there.
        /// </summary>
        public string LocalFilePath
        {
            get => _localFilePath;
            set
            {
                if (SetProperty(ref _localFilePath, value ?? string.Empty))
                    IsDownloaded = !string.IsNullOrWhiteSpace(_localFilePath);
            }
        }

        public bool IsDownloaded { get => _isDownloaded; set => SetProperty(ref _isDownloaded, value); }
        public bool IsDownloading { get => _isDownloading; set => SetProperty(ref _isDownloading, value); }

        /// <summary>Percent of the download received, 0 to 100.</summary>
        public double DownloadProgress { get => _downloadProgress; set => SetProperty(ref _downloadProgress, value); }

        public bool IsPreviewPlaying { get => _isPreviewPlaying; set => SetProperty(ref _isPreviewPlaying, value); }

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
