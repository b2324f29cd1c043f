/*
 * Stores one projection list item as plain settable properties for the project's JSON. When a show
 * is compiled, MediaBundler finds the item by its FilePath and sets RelativePath to gorseller/
 * plus the copy's name.
 */
using System;

namespace LordeVio.Projects
{
    /// <summary>
    /// A projection list item as the project file stores it. Enums are kept by name;
    /// RelativePath points into the project's "gorseller" folder.
    /// </summary>
    public class ProjectionItemDto
    {
        public Guid GuidId { get; set; }
        public int Index { get; set; }
        public string Title { get; set; } = string.Empty;
        public string CueNote { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        /// <summary>
        /// The lookup key when copying visuals, compared without regard to case; if this file did
        /// not exist, RelativePath keeps its stored value.
        /// </summary>
        public string FilePath { get; set; } = string.Empty;
        public string RelativePath { get; set; } = string.Empty;
        public double DurationSeconds { get; set; }
        /// <summary>
        /// A file without this property loads as "Crossfade", just as FitMode loads as "Uniform";
        /// the other names stay empty.
        /// </summary>
        public string TransitionType { get; set; } = "Crossfade";
        public double FadeSeconds { get; set; }
        public bool Loop { get; set; }
        public string FitMode { get; set; } = "Uniform";
        public double StartTimeSeconds { get; set; }
        public double EndTimeSeconds { get; set; }
        public string AudioMode { get; set; } = string.Empty;
        public float Volume { get; set; }
        public double AudioFadeInSeconds { get; set; }
        public string StageAudioInteraction { get; set; } = string.Empty;
        public bool FadeIncludesMixerChannels { get; set; }
        public string EndBehavior { get; set; } = string.Empty;
        public bool IsPlayed { get; set; }
    }
}
