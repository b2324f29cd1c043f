using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using LordeVio.Models;

namespace LordeVio.Projects
{
    /// <summary>
    /// What a project file (.plato) holds. The stage playlist is stored as the cues themselves, so
    /// every stored CueItem field travels with it. The foyer and the projection add their own
    /// properties to this class; a file without them still loads (missing properties keep their
    /// defaults), and an older program ignores the ones it does not know.
    /// </summary>
    public class ProjectData
    {
        public string ProjectName { get; set; } = string.Empty;

        public List<CueItem> Cues { get; set; } = new List<CueItem>();

        /// <summary>
        /// The foyer playlist and the show's start time text ("20:30"), written and read by
        /// FuayeService.ExportToProjectData / LoadFromProjectData.
        /// </summary>
        public List<CueItem> FuayeCues { get; set; } = new List<CueItem>();

        public string FuayeShowStartTime { get; set; } = string.Empty;

        /// <summary>
        /// The projection list (ProjectionService.ExportProjectionDtos).
        /// </summary>
        public List<ProjectionItemDto> ProjectionItems { get; set; } = new List<ProjectionItemDto>();

        /// <summary>
        /// The foyer screen: welcome text, countdown and slides (ProjectionService.ExportFuayeProjectionDto).
        /// </summary>
        public FuayeProjectionDto? FuayeProjection { get; set; }

        // The time machine's session only (project files leave them out): the cue GO plays next,
        // the show time so far, and the project file the show came from.
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Guid? SessionNextCueId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public double SessionShowTimerSeconds { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? SessionProjectFilePath { get; set; }

        /// <summary>
        /// The folder the project was loaded from (relative media paths are under it); not saved.
        /// The projection's LoadFromProjectDtos takes it as its base folder.
        /// </summary>
        [JsonIgnore]
        public string BaseFolder { get; set; } = string.Empty;
    }
}
