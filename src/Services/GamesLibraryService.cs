using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using LordeVio.Projects;

namespace LordeVio.Services
{
    /// <summary>
    /// The show-package (games) library: the packages (.plato.zip) in the local games folder, the
    /// list of a custom show server (its list.php, asked with the server's password) and the
    /// download of a listed package into the games folder.
    /// </summary>
    public static class GamesLibraryService
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(25) };
        private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };

        /// <summary>The packages in the games folder, in name order; none when the folder is missing.</summary>
        public static List<GameLibraryItem> ListLocalPackages(string folder)
        {
            if (!Directory.Exists(folder)) return new List<GameLibraryItem>();
            return Directory.EnumerateFiles(folder, "*" + ProjectService.PackageExtension)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(file =>
                {
                    var info = new FileInfo(file);
                    return new GameLibraryItem
                    {
                        Name = info.Name.Substring(0, info.Name.Length - ProjectService.PackageExtension.Length),
                        FileName = info.Name,
                        FullPath = file,
                        SizeBytes = info.Length,
                        SizeText = $"{info.Length / 1048576.0:0.00} MB",
                        DateText = info.LastWriteTime.ToString("yyyy-MM-dd"),
                        IsDownloadedLocally = true
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Reads the custom server's list (the address as the operator typed it, e.g.
        /// "siteadi.com/sunucu/kutuphane/", or its list.php) with the password. A refused password
        /// throws UnauthorizedAccessException; an unreachable server or a missing list.php throws
        /// HttpRequestException. Packages already in the local folder are marked downloaded.
        /// </summary>
        public static async Task<List<GameLibraryItem>> FetchServerListAsync(string serverUrl, string password, string localFolder)
        {
            string url = serverUrl.Trim();
            // The address field's placeholder has no scheme.
            if (!url.Contains("://", StringComparison.Ordinal)) url = "https://" + url;
            if (!url.EndsWith("list.php", StringComparison.OrdinalIgnoreCase)) url = url.TrimEnd('/') + "/list.php";

            using var resp = await Http.GetAsync(url + "?password=" + Uri.EscapeDataString(password ?? string.Empty));
            if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                throw new UnauthorizedAccessException("The server refused the password.");
            resp.EnsureSuccessStatusCode();
            var dto = JsonSerializer.Deserialize<LibraryCatalogResponseDto>(await resp.Content.ReadAsStringAsync(), JsonOpts);
            if (dto == null || !dto.Ok) throw new InvalidDataException("The server's list is unreadable.");

            return (dto.Shows ?? new List<LibraryCatalogResponseDto.ShowDto>()).Select(show =>
            {
                // As in the cloud catalogue: a blank file name falls back to the title.
                string fileName = string.IsNullOrWhiteSpace(show.FileName)
                    ? ProjectService.SanitizeFileName(show.Title) + ProjectService.PackageExtension
                    : Path.GetFileName(show.FileName);
                string localPath = Path.Combine(localFolder, fileName);
                bool exists = File.Exists(localPath);
                return new GameLibraryItem
                {
                    Name = show.Title ?? string.Empty,
                    Description = show.Description ?? string.Empty,
                    FileName = fileName,
                    FullPath = exists ? localPath : string.Empty,
                    RemoteUrl = show.DownloadUrl ?? string.Empty,
                    SizeBytes = show.SizeBytes,
                    SizeText = show.SizeFormatted ?? string.Empty,
                    DateText = show.Date ?? string.Empty,
                    IsDownloadedLocally = exists,
                    IsPrivateForDevice = show.IsPrivateForDevice
                };
            }).ToList();
        }

        /// <summary>
        /// The library as shown: the cloud and custom-server packages, then the packages found
        /// only in the local folder. A local file that a server also lists is shown once, as that
        /// server's entry (already marked downloaded).
        /// </summary>
        public static List<GameLibraryItem> ComposeLibrary(IEnumerable<GameLibraryItem> remoteItems, IEnumerable<GameLibraryItem> localItems)
        {
            var library = remoteItems.ToList();
            var listed = new HashSet<string>(library.Select(x => x.FileName), StringComparer.OrdinalIgnoreCase);
            library.AddRange(localItems.Where(x => listed.Add(x.FileName)));
            return library;
        }

        /// <summary>
        /// Downloads a listed package into the games folder and marks it local; returns its path.
        /// The transfer goes to a ".part" file that is moved into place only once complete, so a
        /// broken download leaves no package behind. Throws on failure.
        /// </summary>
        public static async Task<string> DownloadPackageAsync(GameLibraryItem item, string folder)
        {
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(item.FileName));
            string part = target + ".part";
            try
            {
                using (var resp = await Http.GetAsync(item.RemoteUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    resp.EnsureSuccessStatusCode();
                    using var fs = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None);
                    await resp.Content.CopyToAsync(fs);
                }
                File.Move(part, target, true);
            }
            catch
            {
                try { File.Delete(part); } catch { }
                throw;
            }

            item.FullPath = target;
            item.IsDownloadedLocally = true;
            return target;
        }
    }
}
