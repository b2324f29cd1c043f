using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Services;

namespace LordeVio.Playlist
{
    /// <summary>
    /// The stage playlist: the cues in show order, their numbers, and the adding of audio files
    /// (each checked for a readable length, and copied to the Safe Vault when that is on).
    /// </summary>
    public class PlaylistManager
    {
        public ObservableCollection<CueItem> Items { get; } = new ObservableCollection<CueItem>();

        /// <summary>
        /// The project the vault copies are filed under; kept in step with the project name.
        /// </summary>
        public string ActiveProjectName { get; set; } = string.Empty;

        public bool AutoVaultEnabled { get; set; }

        /// <summary>
        /// Raised with a ready-to-show warning for each file that could not be added because it
        /// cannot be read or has no length.
        /// </summary>
        public event EventHandler<string>? CorruptOrEmptyFileDetected;

        /// <summary>
        /// Appends a cue for each file, titled with its name, in the given order. Audio whose
        /// length cannot be read (corrupt, missing or 0 s) is refused with a warning; a video
        /// plays on the stage screen, so its length is not required. Returns how many were added.
        /// </summary>
        public async Task<int> AddFilesAsync(IEnumerable<string> paths)
        {
            var files = paths.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
            // Reading the lengths opens every file, so it runs on a worker thread; the cues are
            // added afterwards on the caller's (UI) thread.
            var cues = await Task.Run(() => files.Select(path =>
            {
                var cue = new CueItem { Title = Path.GetFileNameWithoutExtension(path), FilePath = path };
                return (path, cue, ok: cue.FileExists && (cue.IsStandaloneVideoCue || cue.Duration > TimeSpan.Zero));
            }).ToList());

            int added = 0;
            foreach (var (path, cue, ok) in cues)
            {
                if (!ok)
                {
                    CorruptOrEmptyFileDetected?.Invoke(this, string.Format(LocalizationService.Get("Messages.CorruptFileDetected"), Path.GetFileName(path)));
                    continue;
                }
                Items.Add(cue);
                added++;
                if (AutoVaultEnabled) ProjectService.BackupFileToVaultInBackground(path, ActiveProjectName);
            }
            if (added > 0) RenumberCues();
            return added;
        }

        /// <summary>
        /// Replaces the whole playlist (a project was opened or a new one started).
        /// </summary>
        public void LoadCues(IEnumerable<CueItem> cues)
        {
            Items.Clear();
            foreach (var cue in cues) Items.Add(cue);
            RenumberCues();
        }

        /// <summary>
        /// Numbers the cues 1, 2, 3 … in show order; section headers (act dividers) take no
        /// number and do not break the count.
        /// </summary>
        public void RenumberCues()
        {
            int number = 0;
            foreach (var cue in Items)
            {
                cue.CueNumber = cue.IsSectionHeader ? string.Empty : (++number).ToString();
            }
        }

        /// <summary>
        /// Points every cue whose audio or visual file is missing at a file of the same name found
        /// in the folder or its subfolders. Returns how many files were relinked.
        /// </summary>
        public async Task<int> RelinkMissingFilesAsync(string folder)
        {
            var found = await Task.Run(() =>
            {
                var byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    byName.TryAdd(Path.GetFileName(file), file);
                }
                return byName;
            });

            int relinked = 0;
            foreach (var cue in Items.Where(c => !c.IsSectionHeader))
            {
                if (!string.IsNullOrWhiteSpace(cue.FilePath) && !File.Exists(cue.FilePath)
                    && found.TryGetValue(Path.GetFileName(cue.FilePath.Replace('\\', '/')), out var audio))
                {
                    cue.FilePath = audio;
                    relinked++;
                }
                if (!string.IsNullOrWhiteSpace(cue.VisualMediaPath) && !File.Exists(cue.VisualMediaPath)
                    && found.TryGetValue(Path.GetFileName(cue.VisualMediaPath.Replace('\\', '/')), out var visual))
                {
                    cue.VisualMediaPath = visual;
                    relinked++;
                }
            }
            return relinked;
        }
    }
}
