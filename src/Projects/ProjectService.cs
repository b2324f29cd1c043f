using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using LordeVio.Models;

namespace LordeVio.Projects
{
    /// <summary>
    /// Project files and the folders the program keeps its own data in.
    /// </summary>
    public class ProjectService
    {
        public const string ProjectExtension = ".plato";
        public const string PackageExtension = ".plato.zip";

        // Turkish titles and notes stay readable in the file.
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".flac", ".m4a", ".aac" };

        /// <summary>
        /// The program's data folder under the user's application data (settings, vault, caches);
        /// created on first use.
        /// </summary>
        public static string GetAppDataFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LordeVio");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Documents\GalnoVan Oyunlar: where show packages (.plato.zip) are kept; created on first use.
        /// </summary>
        public static string GetDefaultGamesLibraryFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GalnoVan Oyunlar");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The Safe Vault: one subfolder per project holding copies of the media the show uses, so a
        /// removed USB drive or a deleted desktop file does not stop a cue.
        /// </summary>
        public static string GetVaultFolder()
        {
            var folder = Path.Combine(GetAppDataFolder(), "Vault");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A name that is safe as a file name on Windows: forbidden characters become '_', and
        /// trailing dots and spaces go. A blank name gives "Adsiz".
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*"));
            var sb = new StringBuilder();
            foreach (char c in (name ?? string.Empty).Trim())
            {
                sb.Append(invalid.Contains(c) || char.IsControl(c) ? '_' : c);
            }
            string clean = sb.ToString().TrimEnd('.', ' ');
            return clean.Length == 0 ? "Adsiz" : clean;
        }

        private static string CustomServerUrlFilePath => Path.Combine(GetAppDataFolder(), "CustomServerUrl.txt");

        /// <summary>
        /// The games-server address the operator last connected to; empty when none. It is kept in
        /// its own file, so it does not race with the settings that SettingsManager holds in memory.
        /// </summary>
        public static string GetSavedCustomServerUrl()
        {
            try
            {
                return File.Exists(CustomServerUrlFilePath) ? File.ReadAllText(CustomServerUrlFilePath).Trim() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static void SaveCustomServerUrl(string url)
        {
            try
            {
                File.WriteAllText(CustomServerUrlFilePath, (url ?? string.Empty).Trim());
            }
            catch { }
        }

        /// <summary>
        /// Copies a media file into the project's vault folder on a worker thread. A copy of the
        /// same size already there is kept. The returned task is only for callers that must wait.
        /// </summary>
        public static Task BackupFileToVaultInBackground(string filePath, string projectName)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return;
                    string folder = Path.Combine(GetVaultFolder(), SanitizeFileName(projectName));
                    Directory.CreateDirectory(folder);
                    string target = Path.Combine(folder, Path.GetFileName(filePath));
                    if (File.Exists(target) && new FileInfo(target).Length == new FileInfo(filePath).Length) return;
                    File.Copy(filePath, target, true);
                }
                catch { }
            });
        }

        /// <summary>
        /// Finds the vault copy of a file by its name (the key may be a full path or a file name).
        /// With no project name every project's vault is searched, newest copy first. Null when
        /// there is none.
        /// </summary>
        public static string? TryResolveFromVault(string lookupKey, string? projectName)
        {
            try
            {
                string fileName = Path.GetFileName((lookupKey ?? string.Empty).Replace('\\', '/'));
                if (string.IsNullOrWhiteSpace(fileName)) return null;
                string vault = GetVaultFolder();
                if (!string.IsNullOrWhiteSpace(projectName))
                {
                    string candidate = Path.Combine(vault, SanitizeFileName(projectName), fileName);
                    if (File.Exists(candidate)) return candidate;
                }
                return Directory.GetDirectories(vault)
                    .Select(d => Path.Combine(d, fileName))
                    .Where(File.Exists)
                    .OrderByDescending(File.GetLastWriteTimeUtc)
                    .FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The show as a snapshot for a project file, with copies of the cues (so a later export
        /// can rewrite their paths without touching the live playlist).
        /// </summary>
        public ProjectData CreateProjectData(string projectName, IEnumerable<CueItem> cues)
        {
            return new ProjectData
            {
                ProjectName = projectName ?? string.Empty,
                Cues = cues.Select(c => c.CloneForUndo()).ToList()
            };
        }

        /// <summary>
        /// Writes the project as JSON (.plato). Throws when the file cannot be written, so the
        /// caller can tell the operator.
        /// </summary>
        public async Task SaveProjectAsync(string filePath, ProjectData project)
        {
            string? folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(filePath, JsonSerializer.Serialize(project, JsonOptions));
        }

        /// <summary>
        /// Reads a .plato project, a legacy .json one (the same object, or a bare list of cues), or
        /// a .plato.zip package (installed first under the app-data Packages folder). Cue paths
        /// are resolved against the project's folder and the vault; BaseFolder is that folder.
        /// Throws on an unreadable file.
        /// </summary>
        public async Task<ProjectData> LoadProjectAsync(string filePath)
        {
            if (filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                string installed = await Task.Run(() => InstallPackage(filePath));
                string inner = FindProjectFile(installed)
                    ?? throw new InvalidDataException("The package holds no project file.");
                return await LoadProjectAsync(inner);
            }

            string json = await File.ReadAllTextAsync(filePath);
            ProjectData project;
            using (var doc = JsonDocument.Parse(json))
            {
                project = doc.RootElement.ValueKind == JsonValueKind.Array
                    ? new ProjectData { Cues = JsonSerializer.Deserialize<List<CueItem>>(json, JsonOptions) ?? new List<CueItem>() }
                    : JsonSerializer.Deserialize<ProjectData>(json, JsonOptions) ?? new ProjectData();
            }
            project.Cues ??= new List<CueItem>();
            project.FuayeCues ??= new List<CueItem>();
            if (string.IsNullOrWhiteSpace(project.ProjectName))
            {
                project.ProjectName = StripProjectExtension(Path.GetFileName(filePath));
            }
            project.BaseFolder = Path.GetDirectoryName(Path.GetFullPath(filePath)) ?? string.Empty;
            ResolveCuePaths(project);
            return project;
        }

        /// <summary>
        /// Opens a show folder: its project file when it has one, otherwise a new project of the
        /// audio files in its sesler/ subfolder (or in the folder itself), in name order, named
        /// after the folder.
        /// </summary>
        public async Task<ProjectData> LoadFolderProjectAsync(string folder)
        {
            string? projectFile = FindProjectFile(folder);
            if (projectFile != null) return await LoadProjectAsync(projectFile);

            string audioFolder = Path.Combine(folder, MediaBundler.AudioFolderName);
            if (!Directory.Exists(audioFolder)) audioFolder = folder;
            var cues = Directory.GetFiles(audioFolder)
                .Where(f => AudioExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => new CueItem { Title = Path.GetFileNameWithoutExtension(f), FilePath = f })
                .ToList();
            return new ProjectData
            {
                ProjectName = Path.GetFileName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder))),
                Cues = cues,
                BaseFolder = folder
            };
        }

        /// <summary>
        /// Unpacks a .plato.zip into app-data\Packages\(name), replacing an earlier install of
        /// the same package (or beside it while its files are in use), and returns that folder.
        /// </summary>
        private static string InstallPackage(string zipPath)
        {
            string name = SanitizeFileName(StripProjectExtension(Path.GetFileName(zipPath)));
            string target = Path.Combine(GetAppDataFolder(), "Packages", name);
            try
            {
                if (Directory.Exists(target)) Directory.Delete(target, true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // The show loaded from the earlier install still holds its files open (a cue on a
                // channel, a stage video), so this install goes into a folder of its own.
                target += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            }
            ZipFile.ExtractToDirectory(zipPath, target);
            return target;
        }

        private static string? FindProjectFile(string folder)
        {
            return Directory.GetFiles(folder, "*" + ProjectExtension).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).FirstOrDefault()
                ?? Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
        }

        private static string StripProjectExtension(string fileName)
        {
            foreach (var ext in new[] { PackageExtension, ".zip", ProjectExtension, ".json" })
            {
                if (fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) return fileName.Substring(0, fileName.Length - ext.Length);
            }
            return fileName;
        }

        /// <summary>
        /// Points every cue (the foyer's too) at a file that exists: the stored path, else the
        /// relative path (saved with '/') under the project folder, else the file of that name in
        /// sesler/ or gorseller/ or the project folder, else the vault copy. When nothing is found
        /// the path stays as stored, so the cue shows as missing and can be relinked.
        /// </summary>
        private static void ResolveCuePaths(ProjectData project)
        {
            foreach (var cue in project.Cues.Concat(project.FuayeCues))
            {
                if (cue.IsSectionHeader) continue;
                cue.FilePath = ResolveMediaPath(cue.FilePath, MediaBundler.AudioFolderName, project);
                cue.VisualMediaPath = ResolveMediaPath(cue.VisualMediaPath, MediaBundler.VisualFolderName, project);
            }
        }

        private static string ResolveMediaPath(string storedPath, string mediaFolderName, ProjectData project)
        {
            if (string.IsNullOrWhiteSpace(storedPath)) return storedPath;
            string path = storedPath.Replace('/', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(project.BaseFolder))
            {
                path = Path.Combine(project.BaseFolder, path);
            }
            if (File.Exists(path)) return path;

            string fileName = Path.GetFileName(storedPath.Replace('\\', '/'));
            if (!string.IsNullOrEmpty(project.BaseFolder))
            {
                foreach (var candidate in new[] { Path.Combine(project.BaseFolder, mediaFolderName, fileName), Path.Combine(project.BaseFolder, fileName) })
                {
                    if (File.Exists(candidate)) return candidate;
                }
            }
            return TryResolveFromVault(fileName, project.ProjectName) ?? path;
        }
    }
}
