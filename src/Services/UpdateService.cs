using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using LordeVio.Projects;

namespace LordeVio.Services
{
    /// <summary>
    /// Software updates: reads the update feed, tells whether it offers a newer version than this
    /// program, downloads its setup file to a temporary file and starts it.
    /// </summary>
    public class UpdateService
    {
        // The feed sits beside the download page on the product's own site; LORDEVIO_SERVER_URL
        // replaces its scheme and host.
        public const string UpdateFeedUrl = "https://www.stagedesk.example/rejiprogrami/indir/version.json";

        // The timeout covers the feed and the start of a download; a setup file streams past it.
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(25) };
        private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };

        /// <summary>The program's version as "major.minor.build", e.g. "1.0.0".</summary>
        public static string GetCurrentVersionString()
        {
            var v = typeof(UpdateService).Assembly.GetName().Version ?? new Version(1, 0, 0);
            return $"{v.Major}.{v.Minor}.{Math.Max(0, v.Build)}";
        }

        /// <summary>
        /// True when the offered version is higher than the current one. Missing parts count as 0,
        /// so "1.2" equals "1.2.0"; an unreadable version is never newer.
        /// </summary>
        public static bool IsNewerVersion(string? offered, string current)
        {
            static Version? Parse(string? text) => Version.TryParse((text ?? string.Empty).Trim().TrimStart('v', 'V'), out var v)
                ? new Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision))
                : null;

            var o = Parse(offered);
            var c = Parse(current);
            return o != null && c != null && o > c;
        }

        /// <summary>
        /// Reads the feed and returns the update it offers when that is newer than this program,
        /// null when the program is up to date. Throws when the server cannot be reached or the
        /// feed is unreadable, so the caller can tell that apart from "up to date".
        /// </summary>
        public async Task<UpdateInfo?> CheckForUpdateAsync()
        {
            using var resp = await Http.GetAsync(ServerAddress.Resolve(UpdateFeedUrl)).ConfigureAwait(false);
            resp.EnsureSuccessStatusCode();
            string json = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            var info = JsonSerializer.Deserialize<UpdateInfo>(json, JsonOpts) ?? throw new InvalidDataException("The update feed is empty.");
            return IsNewerVersion(info.Version, GetCurrentVersionString()) ? info : null;
        }

        /// <summary>
        /// Downloads the update's setup file into the temporary folder, reporting 0–100 per cent
        /// when the size is known, and returns its path. Throws on failure; a partial file is
        /// removed, so it is never started.
        /// </summary>
        public async Task<string> DownloadSetupAsync(UpdateInfo update, IProgress<int>? progress = null)
        {
            string target = Path.Combine(Path.GetTempPath(), $"LordeVio_Setup_v{ProjectService.SanitizeFileName(update.Version)}.exe");
            try
            {
                using var resp = await Http.GetAsync(update.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
                resp.EnsureSuccessStatusCode();
                long total = resp.Content.Headers.ContentLength ?? update.SizeBytes;
                using var stream = await resp.Content.ReadAsStreamAsync();
                using var fs = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None);
                var buffer = new byte[81920];
                long done = 0;
                int read, lastPercent = -1;
                while ((read = await stream.ReadAsync(buffer)) > 0)
                {
                    await fs.WriteAsync(buffer.AsMemory(0, read));
                    done += read;
                    int percent = total > 0 ? (int)Math.Min(100, done * 100 / total) : -1;
                    // Each percent is reported once, so the status text is not rewritten per block.
                    if (percent > lastPercent) progress?.Report(lastPercent = percent);
                }
            }
            catch
            {
                try { File.Delete(target); } catch { }
                throw;
            }
            return target;
        }

        /// <summary>Starts the downloaded setup; the caller then closes the program so it can be replaced.</summary>
        public void StartInstaller(string setupPath)
        {
            Process.Start(new ProcessStartInfo { FileName = setupPath, UseShellExecute = true });
        }
    }
}
