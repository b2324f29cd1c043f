/*
 * Holds one entry of the foyer rotation as a bindable object: a title and a file path, from which
 * the file name and the video flag are derived, plus a flag for the slide on screen now; null text
 * is stored as empty.
 */
using System.IO;

namespace LordeVio.Models
{
    /// <summary>
    /// One picture or video of the foyer screen's rotation.
    /// </summary>
    public class FuayeProjectionSlideItem : ObservableObject
    {
        private string _title = string.Empty;
        private string _filePath = string.Empty;
        private bool _isActiveSlide;

        public string Title { get => _title; set => SetProperty(ref _title, value ?? string.Empty); }

        public string FilePath
        {
            get => _filePath;
            set
            {
                if (SetProperty(ref _filePath, value ?? string.Empty))
                {
                    // FileName and IsVideo are computed from the path, so they are raised only
                    // when the path actually changed.
                    OnPropertyChanged(nameof(FileName));
                    OnPropertyChanged(nameof(IsVideo));
                }
            }
        }

        public string FileName => Path.GetFileName(_filePath);

        public bool IsVideo => ProjectionMediaHelper.IsVideoFile(_filePath);

        /// <summary>True for the slide the foyer screen shows now.</summary>
        public bool IsActiveSlide { get => _isActiveSlide; set => SetProperty(ref _isActiveSlide, value); }
    }
}
