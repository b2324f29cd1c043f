using System.Collections.Generic;

namespace LordeVio.Projects
{
    /// <summary>
    /// The foyer screen's settings and slides as the project file stores them.
    /// </summary>
    public class FuayeProjectionDto
    {
        public bool EnabledOnFuaye { get; set; }
        public bool ShowWelcomeText { get; set; }
        public string WelcomeTitle { get; set; } = string.Empty;
        public string WelcomeSubtitle { get; set; } = string.Empty;
        public bool ShowCountdown { get; set; }
        public string OverlayPosition { get; set; } = "Center";
        public double SlideDurationSeconds { get; set; }
        public bool VideoMuted { get; set; }
        public List<FuayeProjectionSlideDto> Slides { get; set; } = new();
    }

    /// <summary>
    /// One foyer slide; resolved on load like a projection item (stored path, then the project's
    /// "gorseller" folder, then the vault).
    /// </summary>
    public class FuayeProjectionSlideDto
    {
        public string Title { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
        public string RelativePath { get; set; } = string.Empty;
    }
}
