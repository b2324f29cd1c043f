using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using LordeVio.Projects;

namespace LordeVio.Services
{
    /// <summary>
    /// This PC's identity towards the library server, and the AI authorization the server last
    /// reported for it. The device id is what the operator enters in the admin panel; the catalogue
    /// fetch fills the server fields. Also sends the program's usage signals (startup, heartbeat).
    /// </summary>
    public static class TelemetryService
    {
        // The signals go to the product's own site; LORDEVIO_SERVER_URL replaces its scheme and
        // host.
        public const string TelemetryUrl = "https://www.stagedesk.example/rejiprogrami/telemetry.php";

        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly object IdLock = new object();
        private static string? _deviceId;

        /// <summary>True only while the last catalogue answer granted this PC the server's ElevenLabs quota.</summary>
        public static bool IsDeviceServerAiAuthorized { get; set; }
        public static int ServerAiMonthlyLimit { get; set; }
        public static int ServerAiUsedChars { get; set; }
        public static string ServerDeviceAlias { get; set; } = string.Empty;

        private static string DeviceIdFilePath => Path.Combine(ProjectService.GetAppDataFolder(), "device_id.txt");

        /// <summary>
        /// Returns the id kept in the app-data folder, creating it on first use, so the PC keeps the
        /// same id across starts. If the file cannot be written, the new id still holds for this run.
        /// </summary>
        public static string GetOrCreateDeviceId()
        {
            lock (IdLock)
            {
                if (!string.IsNullOrEmpty(_deviceId)) return _deviceId;

                try
                {
                    if (File.Exists(DeviceIdFilePath))
                    {
                        var stored = File.ReadAllText(DeviceIdFilePath).Trim();
                        if (!string.IsNullOrWhiteSpace(stored)) return _deviceId = stored;
                    }
                }
                catch { }

                _deviceId = Guid.NewGuid().ToString("D").ToUpperInvariant();
                try { File.WriteAllText(DeviceIdFilePath, _deviceId); } catch { }
                return _deviceId;
            }
        }

        /// <summary>
        /// Sends one signal with this PC's device id and the program version. Returns whether the
        /// server took it; it never throws, since a signal is fire-and-forget and the next
        /// heartbeat simply tries again.
        /// </summary>
        public static async Task<bool> SendSignalAsync(string eventName)
        {
            try
            {
                var signal = new
                {
                    deviceId = GetOrCreateDeviceId(),
                    eventName,
                    appVersion = UpdateService.GetCurrentVersionString(),
                    os = Environment.OSVersion.VersionString,
                    timestampUtc = DateTime.UtcNow
                };
                using var resp = await Http.PostAsJsonAsync(ServerAddress.Resolve(TelemetryUrl), signal).ConfigureAwait(false);
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
    }
}
