/*
 * Tests the stage video optimizer on real files made by the ffmpeg command-line tool, and the
 * rules of projection items and display screens. MakeVideo runs ffmpeg from the PATH, waits for it
 * to finish, and fails the test with ffmpeg's error output on a non-zero exit. The optimizer tests
 * inspect a file, convert it, and then inspect the result. The item tests need no files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Services;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>
    /// The stage video optimizer on small videos that ffmpeg generates here.
    /// </summary>
    public class StageVideoOptimizerTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temporary folder, which Dispose removes along with its contents.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("projection_").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// A 1 s test picture with a tone, encoded with the given video options.
        /// </summary>
        private string MakeVideo(string name, string size, params string[] videoOptions)
        {
            string path = Path.Combine(_folder, name);
            var psi = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, UseShellExecute = false };
            // Two lavfi inputs generate a test picture and a 440 Hz sine wave, each one second
            // long. The caller's options go between the inputs and the audio codec, and -shortest
            // ends the file at the shorter stream.
            foreach (string arg in new[] { "-v", "error", "-f", "lavfi", "-i", $"testsrc=size={size}:rate=25:duration=1", "-f", "lavfi", "-i", "sine=frequency=440:duration=1" }
                         .Concat(videoOptions).Concat(new[] { "-c:a", "aac", "-shortest", path }))
            {
                psi.ArgumentList.Add(arg);
            }
            using var process = Process.Start(psi)!;
            // Reading stderr to the end before WaitForExit keeps ffmpeg from blocking on a full
            // pipe.
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, error);
            return path;
        }

        [Fact]
        public async Task ProResCameraFileBecomesAStageCopyThatPlays()
        {
            // 640×360 is 16:9, so a short side limited to 180 gives a copy of 320×180.
            string source = MakeVideo("kamera.mov", "640x360", "-c:v", "prores_ks");
            var report = StageVideoOptimizerService.InspectVideoCompatibility(source);
            // ProRes is flagged both as unsupported and as needing conversion.
            Assert.True(report.IsUnsupportedFormat && report.NeedsConversion);
            Assert.Equal("ProRes", report.ReasonBadge);
            Assert.Equal((640, 360), (report.Width, report.Height));
            Assert.InRange(report.Duration.TotalSeconds, 0.9, 1.1);

            var reported = new List<double>();
            // The progress callback collects every reported value, so the last one can be checked.
            var (success, outPath, message) = await StageVideoOptimizerService.OptimizeVideoForStageAsync(source, 180, progress: p => reported.Add(p));

            Assert.True(success, message);
            // Stage copies are written under an OptimizedVideos folder, the same folder the last
            // test lists.
            Assert.Contains("OptimizedVideos", outPath);
            Assert.Equal(".mp4", Path.GetExtension(outPath));
            // The final progress report is exactly 100.
            Assert.Equal(100, reported.Last());
            var copy = StageVideoOptimizerService.InspectVideoCompatibility(outPath);
            // The converted copy passes the same inspection without needing another conversion.
            Assert.False(copy.NeedsConversion);
            // The short side is limited to 180, the long side follows the aspect ratio.
            Assert.Equal((320, 180), (copy.Width, copy.Height));
        }

        /// <summary>
        /// Only 8-bit 4:2:0 H.264 gets an empty reason, while 10-bit depth and 4:2:2 chroma each
        /// get their own badge.
        /// </summary>
        [Theory]
        [InlineData("h264.mp4", "yuv420p", "")]
        [InlineData("h264_10bit.mp4", "yuv420p10le", "10-bit")]
        [InlineData("h264_422.mp4", "yuv422p", "4:2:2")]
        public void EightBit420H264IsTheOnlyH264TheStagePlays(string name, string pixelFormat, string reason)
        {
            string source = MakeVideo(name, "64x64", "-c:v", "libx264", "-pix_fmt", pixelFormat);
            var report = StageVideoOptimizerService.InspectVideoCompatibility(source);
            Assert.Equal(reason, report.ReasonBadge);
            // In these three cases, an empty reason always goes with a supported format, and a
            // non-empty reason with an unsupported one.
            Assert.Equal(reason.Length > 0, report.IsUnsupportedFormat);
        }

        [Fact]
        public async Task UnreadableMissingOrCancelledConversionsFailAndLeaveNoFile()
        {
            string notVideo = Path.Combine(_folder, "notes.mp4");
            File.WriteAllText(notVideo, "not a video");
            // A text file with a video extension is reported as unreadable instead of throwing.
            var report = StageVideoOptimizerService.InspectVideoCompatibility(notVideo);
            Assert.True(report.IsUnsupportedFormat);
            Assert.Equal("UNREADABLE", report.ReasonBadge);
            // The safe probe returns the default value instead of throwing on a file it cannot
            // read.
            Assert.Equal(default, StageVideoOptimizerService.ProbeVideoMetadataSafe(notVideo));

            var broken = await StageVideoOptimizerService.OptimizeVideoForStageAsync(notVideo, 0);
            Assert.False(broken.Success);
            // The failure message names the source file.
            Assert.Contains("notes.mp4", broken.Message);

            var missing = await StageVideoOptimizerService.OptimizeVideoForStageAsync(Path.Combine(_folder, "gone.mp4"), 0);
            Assert.False(missing.Success);

            string source = MakeVideo("clip.mp4", "64x64", "-c:v", "libx264");
            // A token that is already cancelled makes the conversion report failure.
            var cancelled = await StageVideoOptimizerService.OptimizeVideoForStageAsync(source, 0, cancellationToken: new CancellationToken(true));
            Assert.False(cancelled.Success);

            string copies = Path.Combine(ProjectService.GetAppDataFolder(), "OptimizedVideos");
            // No output or .part file from these runs may be left behind, and outputs are
            // recognized by their source name followed by an underscore.
            Assert.DoesNotContain(Directory.GetFiles(copies), f => f.Contains("notes_") || f.Contains("clip_") || f.EndsWith(".part"));
        }
    }

    public class ProjectionItemTests
    {
        [Fact]
        public void MutedPlaysSilentAndOtherModesPlayTheClampedVolume()
        {
            var item = new ProjectionMediaItem { AudioMode = ProjectionAudioMode.Muted, Volume = 0.8f };
            // Muted gives zero whatever the volume is set to.
            Assert.Equal(0f, item.GetEffectiveVolume());
            item.AudioMode = ProjectionAudioMode.BackgroundLow;
            Assert.Equal(0.8f, item.GetEffectiveVolume());
            item.Volume = 1.5f;
            // A volume above 1 is clamped to 1 in modes that play sound.
            Assert.Equal(1f, item.GetEffectiveVolume());
        }

        [Fact]
        public void ADuplicateIsANewUnplayedEntryWithTheSameSettings()
        {
            var item = new ProjectionMediaItem
            {
                Title = "Orman", FilePath = "/show/orman.mp4", Loop = true, FitMode = "Fill", StartTimeSeconds = 3, EndTimeSeconds = 9,
                AudioMode = ProjectionAudioMode.FullVolume, Volume = 0.6f, EndBehavior = ProjectionEndBehavior.BlackoutOnEnd,
                StageAudioInteraction = ProjectionStageAudioInteraction.DuckStageAudio, IsPlayed = true, IsLiveOnStage = true
            };
            // The clone gets a new Id and has its played and live flags cleared, while all the
            // other settings checked below are copied.
            var copy = item.CloneAsNew();
            Assert.NotEqual(item.Id, copy.Id);
            Assert.Equal((item.Title, item.FilePath, item.Loop, item.FitMode, item.StartTimeSeconds, item.EndTimeSeconds),
                (copy.Title, copy.FilePath, copy.Loop, copy.FitMode, copy.StartTimeSeconds, copy.EndTimeSeconds));
            Assert.Equal((item.AudioMode, item.Volume, item.EndBehavior, item.StageAudioInteraction),
                (copy.AudioMode, copy.Volume, copy.EndBehavior, copy.StageAudioInteraction));
            Assert.False(copy.IsPlayed || copy.IsLiveOnStage);
        }

        [Fact]
        public void OnlyTheOperatorsRoleChangesReachTheCallback()
        {
            var reported = new List<DisplayScreenItem>();
            // The constructor takes the callback, and each reported change passes the screen
            // itself.
            var screen = new DisplayScreenItem(reported.Add) { DeviceKey = "K2" };
            // The role is set without a callback, and the test then expects IsSelectedForStage to
            // be true with nothing reported.
            screen.InitializeRoleSilently(false, true);
            Assert.Empty(reported);
            Assert.True(screen.IsSelectedForStage);

            // Setting the value it already holds reports nothing.
            screen.IsSelectedForStage = true;
            Assert.Empty(reported);
            screen.IsDisabled = true;
            // A real change, here disabling the screen, reaches the callback exactly once.
            Assert.Equal(new[] { screen }, reported);
        }
    }
}
