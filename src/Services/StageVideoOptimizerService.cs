using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LordeVio.Projects;

namespace LordeVio.Services
{
    /// <summary>
    /// Checks whether a video plays smoothly in the stage player (WPF's MediaElement on Windows
    /// Media Foundation) and makes a stage copy that does: H.264 8-bit 4:2:0 video with AAC audio in
    /// an MP4, optionally brought down to 2K. Reading uses ffprobe and converting uses ffmpeg, found
    /// next to the program (or in its "ffmpeg" folder) or on the PATH. Copies go to the
    /// "OptimizedVideos" folder of the app data, and a source already converted is not converted
    /// again.
    /// </summary>
    public static class StageVideoOptimizerService
    {
        /// <summary>
        /// Codecs the stage player decodes without extra codec packs.
        /// </summary>
        private static readonly string[] StageVideoCodecs = { "h264", "mpeg4", "msmpeg4v3", "wmv1", "wmv2", "wmv3", "vc1" };

        /// <summary>
        /// Containers the stage player cannot open whatever they carry.
        /// </summary>
        private static readonly Dictionary<string, string> UnsupportedContainers = new(StringComparer.OrdinalIgnoreCase)
        {
            [".mxf"] = "MXF",
            [".mts"] = "AVCHD"
        };

        private static readonly ConcurrentDictionary<string, ProbedVideoMetadata> MetadataCache = new(StringComparer.OrdinalIgnoreCase);

        private sealed record ProbeResult(string Codec, string PixelFormat, int Width, int Height, TimeSpan Duration);

        private static string OptimizedVideosFolder => Path.Combine(ProjectService.GetAppDataFolder(), "OptimizedVideos");

        /// <summary>
        /// Reads the first video stream and applies the stage rules. A file ffprobe cannot read
        /// counts as unsupported; when ffprobe itself is missing nothing can be told, and the report
        /// says only "no conversion needed".
        /// </summary>
        public static VideoCompatibilityReport InspectVideoCompatibility(string filePath)
        {
            if (!TryProbe(filePath, out ProbeResult? probe, out bool toolMissing))
            {
                return toolMissing
                    ? new VideoCompatibilityReport(false, false, false, string.Empty, 0, 0, TimeSpan.Zero)
                    : new VideoCompatibilityReport(true, true, false, LocalizationService.Instance.IsEnglish ? "UNREADABLE" : "OKUNAMADI", 0, 0, TimeSpan.Zero);
            }

            string reason = UnsupportedReason(filePath, probe!);
            bool is4K = new ProbedVideoMetadata(probe!.Duration, probe.Width, probe.Height).Is4KOrHigher;
            bool unsupported = reason.Length > 0;
            return new VideoCompatibilityReport(
                unsupported || is4K,
                unsupported,
                is4K,
                unsupported ? reason : (is4K ? "4K" : string.Empty),
                probe.Width,
                probe.Height,
                probe.Duration);
        }

        /// <summary>
        /// Length and size of a video; default when it cannot be read. Results are kept per file
        /// (path, size and write time), so a list load probes each file once.
        /// </summary>
        public static ProbedVideoMetadata ProbeVideoMetadataSafe(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return default;
                var file = new FileInfo(filePath);
                string key = $"{file.FullName}|{file.Length}|{file.LastWriteTimeUtc.Ticks}";
                if (MetadataCache.TryGetValue(key, out var cached)) return cached;

                if (!TryProbe(filePath, out ProbeResult? probe, out _)) return default;
                var meta = new ProbedVideoMetadata(probe!.Duration, probe.Width, probe.Height);
                MetadataCache[key] = meta;
                return meta;
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Converts the video to a stage copy. maxSize limits the short side (1440 gives 2K from a
        /// 4K source; 0 keeps the size). Progress is reported in percent of the source length. On
        /// cancellation ffmpeg is stopped and the partial file removed.
        /// </summary>
        public static async Task<(bool Success, string OutputPath, string Message)> OptimizeVideoForStageAsync(
            string inputPath,
            int maxSize,
            Action<double>? progress = null,
            CancellationToken cancellationToken = default)
        {
            bool en = LocalizationService.Instance.IsEnglish;
            if (string.IsNullOrWhiteSpace(inputPath) || !File.Exists(inputPath))
            {
                return (false, string.Empty, en ? $"Video file not found: {inputPath}" : $"Video dosyası bulunamadı: {inputPath}");
            }

            var source = new FileInfo(inputPath);
            Directory.CreateDirectory(OptimizedVideosFolder);
            // The name carries a hash of the source's path, size and write time, so the same
            // source maps to the same copy and a changed source to a new one.
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{source.FullName}|{source.Length}|{source.LastWriteTimeUtc.Ticks}|{maxSize}")))[..10];
            string baseName = string.Concat(Path.GetFileNameWithoutExtension(inputPath).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            string outputPath = Path.Combine(OptimizedVideosFolder, $"{baseName}_stage{(maxSize > 0 ? $"_{maxSize}p" : string.Empty)}_{hash}.mp4");
            if (File.Exists(outputPath))
            {
                progress?.Invoke(100);
                return (true, outputPath, en ? "Stage copy already exists." : "Sahne kopyası zaten hazır.");
            }

            string partPath = outputPath + ".part";
            double totalSeconds = ProbeVideoMetadataSafe(inputPath).Duration.TotalSeconds;
            // Even sizes are required by 4:2:0 H.264; -2 keeps the aspect ratio on the long side.
            string scale = maxSize > 0
                ? $"scale=w='if(gte(iw,ih),-2,trunc(min(iw,{maxSize})/2)*2)':h='if(gte(iw,ih),trunc(min(ih,{maxSize})/2)*2,-2)'"
                : "scale=trunc(iw/2)*2:trunc(ih/2)*2";

            var psi = new ProcessStartInfo(ResolveTool("ffmpeg"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            foreach (string arg in new[]
            {
                "-hide_banner", "-nostdin", "-y", "-i", inputPath,
                "-map", "0:v:0", "-map", "0:a:0?", "-vf", scale,
                "-c:v", "libx264", "-preset", "veryfast", "-crf", "20", "-pix_fmt", "yuv420p",
                "-c:a", "aac", "-b:a", "192k", "-ac", "2",
                "-movflags", "+faststart", "-progress", "pipe:1", "-nostats", "-f", "mp4", partPath
            })
            {
                psi.ArgumentList.Add(arg);
            }

            var errorTail = new ConcurrentQueue<string>();
            using var process = new Process { StartInfo = psi };
            process.OutputDataReceived += (_, e) =>
            {
                // "-progress" writes key=value lines; out_time_us is the encoded position.
                if (progress != null && totalSeconds > 0.1 && e.Data != null && e.Data.StartsWith("out_time_us=", StringComparison.Ordinal)
                    && long.TryParse(e.Data.AsSpan("out_time_us=".Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out long us))
                {
                    progress(Math.Clamp(us / 1_000_000.0 / totalSeconds * 100.0, 0, 99));
                }
            };
            process.ErrorDataReceived += (_, e) =>
            {
                if (string.IsNullOrWhiteSpace(e.Data)) return;
                errorTail.Enqueue(e.Data.Trim());
                while (errorTail.Count > 5) errorTail.TryDequeue(out string? _);
            };

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                return (false, string.Empty, en ? $"ffmpeg could not be started, the video was not converted: {ex.Message}" : $"ffmpeg başlatılamadı, video dönüştürülemedi: {ex.Message}");
            }

            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            try
            {
                await process.WaitForExitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                try { process.Kill(entireProcessTree: true); process.WaitForExit(5000); } catch { }
                TryDelete(partPath);
                return (false, string.Empty, en ? "Conversion cancelled." : "Dönüştürme iptal edildi.");
            }

            if (process.ExitCode != 0 || !File.Exists(partPath))
            {
                TryDelete(partPath);
                return (false, string.Empty, en
                    ? $"\"{Path.GetFileName(inputPath)}\" could not be converted: {errorTail.LastOrDefault()}"
                    : $"\"{Path.GetFileName(inputPath)}\" dönüştürülemedi: {errorTail.LastOrDefault()}");
            }

            File.Move(partPath, outputPath, overwrite: true);
            progress?.Invoke(100);
            return (true, outputPath, en ? "Stage copy ready." : "Sahne kopyası hazır.");
        }

        /// <summary>
        /// The short reason ("ProRes", "10-bit", "MXF" …) why the stage player cannot play the
        /// file smoothly; empty when it can.
        /// </summary>
        private static string UnsupportedReason(string filePath, ProbeResult probe)
        {
            if (UnsupportedContainers.TryGetValue(Path.GetExtension(filePath), out string? container)) return container;
            if (!StageVideoCodecs.Contains(probe.Codec))
            {
                return probe.Codec switch
                {
                    "prores" => "ProRes",
                    "dnxhd" => "DNxHD",
                    "hevc" => "HEVC",
                    "mpeg2video" => "MPEG-2",
                    _ => probe.Codec.ToUpperInvariant()
                };
            }
            // Hardware decoding on the stage machine covers only 8-bit 4:2:0 pictures.
            if (probe.PixelFormat.Contains("10") || probe.PixelFormat.Contains("12")) return "10-bit";
            if (probe.PixelFormat.Contains("422")) return "4:2:2";
            if (probe.PixelFormat.Contains("444")) return "4:4:4";
            return string.Empty;
        }

        private static bool TryProbe(string filePath, out ProbeResult? result, out bool toolMissing)
        {
            result = null;
            toolMissing = false;
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return false;

            var psi = new ProcessStartInfo(ResolveTool("ffprobe"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            foreach (string arg in new[] { "-v", "error", "-select_streams", "v:0", "-show_entries", "stream=codec_name,pix_fmt,width,height,duration:format=duration", "-of", "json", filePath })
            {
                psi.ArgumentList.Add(arg);
            }

            string json;
            try
            {
                using var process = Process.Start(psi)!;
                // Both pipes are read while the time limit runs: a blocking read of stdout would
                // wait for a hung ffprobe for ever.
                var stderr = process.StandardError.ReadToEndAsync();
                var stdout = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(30_000))
                {
                    try { process.Kill(); } catch { }
                    return false;
                }
                json = stdout.Result;
                _ = stderr.Result;
                if (process.ExitCode != 0) return false;
            }
            catch (Exception)
            {
                toolMissing = true;
                return false;
            }

            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                if (!root.TryGetProperty("streams", out var streams) || streams.GetArrayLength() == 0) return false;
                var video = streams[0];
                double seconds = ReadSeconds(root.TryGetProperty("format", out var format) ? format : default);
                if (seconds <= 0) seconds = ReadSeconds(video);
                result = new ProbeResult(
                    video.TryGetProperty("codec_name", out var codec) ? codec.GetString() ?? string.Empty : string.Empty,
                    video.TryGetProperty("pix_fmt", out var pix) ? pix.GetString() ?? string.Empty : string.Empty,
                    video.TryGetProperty("width", out var w) ? w.GetInt32() : 0,
                    video.TryGetProperty("height", out var h) ? h.GetInt32() : 0,
                    TimeSpan.FromSeconds(Math.Max(0, seconds)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static double ReadSeconds(JsonElement element)
        {
            return element.ValueKind == JsonValueKind.Object
                   && element.TryGetProperty("duration", out var d)
                   && double.TryParse(d.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds)
                ? seconds
                : 0;
        }

        private static string ResolveTool(string name)
        {
            string exe = OperatingSystem.IsWindows() ? name + ".exe" : name;
            foreach (string dir in new[] { AppContext.BaseDirectory, Path.Combine(AppContext.BaseDirectory, "ffmpeg") })
            {
                string candidate = Path.Combine(dir, exe);
                if (File.Exists(candidate)) return candidate;
            }
            return exe;
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }
    }
}
