using System;
using System.IO;
using System.Linq;

namespace LordeVio.Models
{
    /// <summary>
    /// Tells stage media apart by file extension, with the same extension sets as the file dialogs
    /// of the projection list.
    /// </summary>
    public static class ProjectionMediaHelper
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".webp", ".bmp" };
        private static readonly string[] VideoExtensions = { ".mp4", ".mov", ".wmv", ".m4v", ".avi", ".mkv", ".webm", ".mts", ".mxf" };

        public static bool IsVideoFile(string? path) => HasExtension(path, VideoExtensions);

        /// <summary>
        /// True for a still image or a video; anything else cannot go on the stage.
        /// </summary>
        public static bool IsVisualMediaFile(string? path) => HasExtension(path, ImageExtensions) || HasExtension(path, VideoExtensions);

        private static bool HasExtension(string? path, string[] extensions)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            string ext = Path.GetExtension(path.Trim());
            return extensions.Contains(ext, StringComparer.OrdinalIgnoreCase);
        }
    }
}
