using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using LordeVio.Models;

namespace LordeVio.Projects
{
    /// <summary>
    /// Gathers a show's media into one folder: the cue audio into sesler/, the visuals into
    /// gorseller/. With numbering on, the cue audio is named 01_, 02_ … in playlist order, so the
    /// files sort as the show runs; visuals keep their names, a second of one name becomes
    /// "name (2).ext", and the projection's saved items point at gorseller/(the copy's name).
    /// </summary>
    public class MediaBundler
    {
        public const string AudioFolderName = "sesler";
        public const string VisualFolderName = "gorseller";

        private readonly ProjectService _projectService = new ProjectService();

        /// <summary>
        /// Writes a self-contained show folder: the media, and (project name).plato whose cues
        /// point at them by relative paths, so the folder can be moved or copied to another
        /// computer. The project's cues are rewritten (ProjectService.CreateProjectData gives
        /// copies). Extra visuals (projection and foyer media) are copied into gorseller/ too.
        /// Returns the path of the project file.
        /// </summary>
        public async Task<string> CompileToFolderAsync(ProjectData project, string targetFolder, bool numberFiles, IEnumerable<string>? extraVisualPaths = null)
        {
            // The foyer playlist's audio goes into sesler/ with the stage cues' (numbered after them).
            var allCues = project.Cues.Concat(project.FuayeCues).ToList();
            var (audio, visuals) = await Task.Run(() => CopyMedia(allCues, targetFolder, numberFiles, extraVisualPaths));
            foreach (var cue in allCues.Where(c => !c.IsSectionHeader))
            {
                if (audio.TryGetValue(cue.FilePath, out var audioName)) cue.FilePath = AudioFolderName + "/" + audioName;
                if (visuals.TryGetValue(cue.VisualMediaPath, out var visualName)) cue.VisualMediaPath = VisualFolderName + "/" + visualName;
            }
            // Two pictures of one name are copied as "name (2).ext": each entry points at its own copy.
            foreach (var item in project.ProjectionItems)
            {
                if (visuals.TryGetValue(item.FilePath, out var visualName)) item.RelativePath = VisualFolderName + "/" + visualName;
            }
            foreach (var slide in project.FuayeProjection?.Slides ?? new List<FuayeProjectionSlideDto>())
            {
                if (visuals.TryGetValue(slide.FilePath, out var visualName)) slide.RelativePath = VisualFolderName + "/" + visualName;
            }
            string projectFile = Path.Combine(targetFolder, ProjectService.SanitizeFileName(project.ProjectName) + ProjectService.ProjectExtension);
            await _projectService.SaveProjectAsync(projectFile, project);
            return projectFile;
        }

        /// <summary>
        /// The same show folder packed into one .plato.zip (the show-package format of the games
        /// library). An existing file at zipPath is replaced.
        /// </summary>
        public async Task ExportZipPackageAsync(ProjectData project, string zipPath, bool numberFiles, IEnumerable<string>? extraVisualPaths = null)
        {
            string staging = Path.Combine(Path.GetTempPath(), "lordevio_package_" + Guid.NewGuid().ToString("N"));
            try
            {
                await CompileToFolderAsync(project, staging, numberFiles, extraVisualPaths);
                await Task.Run(() =>
                {
                    if (File.Exists(zipPath)) File.Delete(zipPath);
                    ZipFile.CreateFromDirectory(staging, zipPath);
                });
            }
            finally
            {
                try { if (Directory.Exists(staging)) Directory.Delete(staging, true); } catch { }
            }
        }

        /// <summary>
        /// Collects the media of the live playlist next to the project (projectFolder\sesler and
        /// \gorseller) and points the cues at those copies, so the project no longer depends on
        /// files scattered over other drives. Call it on the UI thread; the copying runs on a
        /// worker. Returns how many cues were repointed.
        /// </summary>
        public async Task<int> BundleMediaAsync(IList<CueItem> cues, string projectFolder, bool numberFiles, IEnumerable<string>? extraVisualPaths = null)
        {
            var (audio, visuals) = await Task.Run(() => CopyMedia(cues, projectFolder, numberFiles, extraVisualPaths));
            int repointed = 0;
            foreach (var cue in cues.Where(c => !c.IsSectionHeader))
            {
                bool changed = false;
                if (audio.TryGetValue(cue.FilePath, out var audioName))
                {
                    cue.FilePath = Path.Combine(projectFolder, AudioFolderName, audioName);
                    changed = true;
                }
                if (visuals.TryGetValue(cue.VisualMediaPath, out var visualName))
                {
                    cue.VisualMediaPath = Path.Combine(projectFolder, VisualFolderName, visualName);
                    changed = true;
                }
                if (changed) repointed++;
            }
            return repointed;
        }

        /// <summary>
        /// Copies every existing cue audio file into folder\sesler and every visual (the cues' and
        /// the extra ones) into folder\gorseller; a file used by several cues is copied once.
        /// Returns, for audio and for visuals, each source path with the file name it got there.
        /// Missing files are left out.
        /// </summary>
        private static (Dictionary<string, string> Audio, Dictionary<string, string> Visuals) CopyMedia(IEnumerable<CueItem> cues, string folder, bool numberFiles, IEnumerable<string>? extraVisualPaths)
        {
            var cueList = cues.Where(c => !c.IsSectionHeader).ToList();
            var audioSources = cueList.Select(c => c.FilePath).Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var visualSources = cueList.Select(c => c.VisualMediaPath)
                .Concat(extraVisualPaths ?? Enumerable.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            var audioNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var visualNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string audioFolder = Path.Combine(folder, AudioFolderName);
            Directory.CreateDirectory(audioFolder);
            // Two digits at least, more when the show has 100 or more files, so names still sort.
            int width = Math.Max(2, audioSources.Count.ToString().Length);
            // A file an earlier run gathered here keeps its place and name (no second number), and
            // its name is taken first, so no copy from elsewhere overwrites it.
            var takenAudio = new HashSet<string>(audioSources.Where(s => IsIn(s, audioFolder)).Select(Path.GetFileName)!, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < audioSources.Count; i++)
            {
                string name = Path.GetFileName(audioSources[i]);
                if (!IsIn(audioSources[i], audioFolder))
                {
                    name = UniqueName(numberFiles ? (i + 1).ToString("D" + width) + "_" + name : name, takenAudio);
                    CopyIfOther(audioSources[i], Path.Combine(audioFolder, name));
                }
                audioNames[audioSources[i]] = name;
            }

            if (visualSources.Count > 0)
            {
                string visualFolder = Path.Combine(folder, VisualFolderName);
                Directory.CreateDirectory(visualFolder);
                var takenVisual = new HashSet<string>(visualSources.Where(s => IsIn(s, visualFolder)).Select(Path.GetFileName)!, StringComparer.OrdinalIgnoreCase);
                foreach (var source in visualSources)
                {
                    string name = IsIn(source, visualFolder) ? Path.GetFileName(source) : UniqueName(Path.GetFileName(source), takenVisual);
                    CopyIfOther(source, Path.Combine(visualFolder, name));
                    visualNames[source] = name;
                }
            }
            return (audioNames, visualNames);
        }

        /// <summary>
        /// The name itself, or "name (2).ext", "name (3).ext" … when another file took it already.
        /// </summary>
        private static string UniqueName(string name, HashSet<string> taken)
        {
            string candidate = name;
            for (int n = 2; !taken.Add(candidate); n++)
            {
                candidate = $"{Path.GetFileNameWithoutExtension(name)} ({n}){Path.GetExtension(name)}";
            }
            return candidate;
        }

        private static bool IsIn(string path, string folder)
        {
            return string.Equals(Path.GetFullPath(Path.GetDirectoryName(path)!), Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)), StringComparison.OrdinalIgnoreCase);
        }

        private static void CopyIfOther(string source, string target)
        {
            if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)) return;
            File.Copy(source, target, true);
        }
    }
}
