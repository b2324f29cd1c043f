/*
 * Tests of the foyer service (its playlist, its fade against stage music, the showtime countdown,
 * timed announcements and carrying the foyer with a compiled show folder) and of the stage
 * settings service. Each test gets a fresh engine and temporary folder, and every toast the
 * services raise is collected so its text can be checked. Settings made here are read back through
 * new SettingsManager and service instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordeVio.Audio;
using LordeVio.Models;
using LordeVio.Playlist;
using LordeVio.Projects;
using LordeVio.Services;
using LordeVio.Settings;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>
    /// The foyer and the stage settings. The foyer plays into the engine's stage bus, which each
    /// test reads as the output would (10 ms blocks); that moves fades and track ends on. The
    /// countdown runs on the wall clock. These tests write Settings.json, so they share its
    /// collection, and each starts from the default settings.
    /// </summary>
    [Collection("Settings.json")]
    public class FoyerAndStageTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("lordevio-foyer").FullName;
        private readonly ConcurrentQueue<string> _toasts = new ConcurrentQueue<string>();
        private readonly AudioEngine _engine = new AudioEngine(4);

        /// <summary>
        /// Deleting the settings file before any SettingsManager is made gives each test the
        /// default settings. File.Delete does nothing when the file is absent.
        /// </summary>
        public FoyerAndStageTests()
        {
            File.Delete(SettingsManager.SettingsFilePath);
        }

        public void Dispose() => Directory.Delete(_dir, recursive: true);

        /// <summary>
        /// silent asks for frequency 0, which WriteSineWav writes as zeros. A silent stage or
        /// announcement file therefore leaves the bus carrying only foyer music.
        /// </summary>
        private string Wav(string name, double seconds, bool silent = false) => AudioAnalyzerTests.WriteSineWav(_dir, name, seconds, silent ? 0 : 440);

        private FuayeService Foyer(Action? onShowtime = null) =>
            new FuayeService(new SettingsManager(), _engine, null!, (msg, _) => _toasts.Enqueue(msg), onShowtime ?? (() => { }));

        // A sine of amplitude 0.5 has an RMS of 0.354; at the default foyer level (40%) 0.141.
        private double Rms(double seconds) => AudioAnalyzerTests.Rms(_engine.StageOutput, seconds);

        /// <summary>
        /// Polls for up to 200 × 25 ms = 5 s. The closing assertion fails the test if the condition
        /// never came true.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
            Assert.True(condition());
        }

        /// <summary>
        /// The foyer's first track lasts 0.5 s. The 0.2 s and 0.4 s reads take playback to 0.6 s,
        /// past that end, so the second track must be current and playing.
        /// </summary>
        [Fact]
        public async Task FoyerPlaylistPlaysAtItsLevelMovesOnAndStopsWithAFade()
        {
            var foyer = Foyer();
            int changes = 0;
            foyer.PlaylistChanged += () => changes++;
            File.WriteAllText(Path.Combine(_dir, "broken.wav"), "not audio");

            // The file holding text is rejected with a toast naming it. Each accepted file raises
            // PlaylistChanged once, so two additions give two changes.
            int added = await foyer.AddFilesDirectlyAsync(new[] { Wav("first", 0.5), Path.Combine(_dir, "broken.wav"), Wav("second", 3) });

            Assert.Equal(2, added);
            Assert.Equal(2, changes);
            Assert.Contains(_toasts, t => t.Contains("broken.wav"));
            Assert.True(await foyer.PlayFuayeAsync());
            Assert.InRange(Rms(0.2), 0.12, 0.16);

            // The first track ends and the second follows by itself.
            Rms(0.4);
            Assert.Same(foyer.Items[1], foyer.CurrentFuayeCue);
            Assert.True(foyer.IsFuayePlaying);

            // A 0.5 s stop fade: the 0.3 s read lands inside it, and the next 0.3 s passes its
            // end. The current track is kept after the stop.
            foyer.StopFuaye(0.5);
            double fading = Rms(0.3);
            Assert.InRange(fading, 0.01, 0.12);
            Rms(0.3);
            Assert.Equal(0, Rms(0.2));
            Assert.False(foyer.IsFuayePlaying);
            Assert.Same(foyer.Items[1], foyer.CurrentFuayeCue);
        }

        /// <summary>
        /// An empty playlist starts neither way and raises a toast. With music loaded, a stage cue
        /// starting on the sequential channel must leave the foyer stopped and the bus silent
        /// within 2.1 s.
        /// </summary>
        [Fact]
        public async Task StageMusicStartingFadesTheFoyerOutAndAnEmptyFoyerDoesNotStart()
        {
            var foyer = Foyer();
            Assert.False(await foyer.PlayFuayeAsync());
            Assert.False(foyer.StartEndingFuayeWithFadeIn(3.0));
            Assert.Contains(_toasts, t => t.Contains("Fuaye listesi boş"));

            await foyer.AddFilesDirectlyAsync(new[] { Wav("foyer", 5) });
            Assert.True(foyer.StartEndingFuayeWithFadeIn(1.0));
            Assert.True(foyer.IsFuayePlaying);
            Assert.True(await _engine.SequentialChannel.PlayCueAsync(new CueItem { Title = "stage", FilePath = Wav("stage", 5, silent: true) }));

            Rms(2.1);
            Assert.False(foyer.IsFuayePlaying);
            Assert.Equal(0, Rms(0.2));
            Assert.Contains(_toasts, t => t.Contains("Sahne müziği başlatıldığı için"));
        }

        /// <summary>
        /// Ten minutes less half a second still shows "10:00", and the half second leaves room for
        /// the time the calls take. From one hour up, the text carries hours.
        /// </summary>
        [Fact]
        public void CountdownTextForAShowtime()
        {
            var foyer = Foyer();
            Assert.False(foyer.IsCountdownActive);
            Assert.Equal("00:00", foyer.CountdownRemainingClockText);

            foyer.StartCountdown(DateTime.Now.AddMinutes(10).AddSeconds(-0.5));
            Assert.True(foyer.IsCountdownActive);
            Assert.Equal("10:00", foyer.CountdownRemainingClockText);
            foyer.StartCountdown(DateTime.Now.AddHours(1).AddMinutes(5).AddSeconds(-0.5));
            Assert.Equal("01:05:00", foyer.CountdownRemainingClockText);

            // A start time is typed as a time of day.
            foyer.ShowStartTimeText = "25:00";
            Assert.False(foyer.StartCountdown());
            Assert.Contains(_toasts, t => t.Contains("geçerli bir oyun başlama saati"));
            foyer.ShowStartTimeText = DateTime.Now.AddHours(2).ToString("HH:mm");
            Assert.True(foyer.StartCountdown());
            Assert.Matches(@"^0(1:59:\d\d|2:00:00)$", foyer.CountdownRemainingClockText);
            // Its toast reads whole in English, as the main window shows it.
            Assert.Contains($"⏰ Show time {foyer.ShowStartTimeText} set. Countdown started!",
                _toasts.Select(LocalizationService.TranslateRuntimeMessage));
        }

        /// <summary>
        /// The show time is 0.6 s away. Once the callback has run, the countdown is off, the foyer
        /// tab is deselected and the music has faded to silence within 2.1 s. The extra 600 ms
        /// sleep shows the callback runs only once.
        /// </summary>
        [Fact]
        public async Task ShowtimeClosesTheFoyerAndRunsTheCallback()
        {
            int showtimes = 0;
            var foyer = Foyer(() => Interlocked.Increment(ref showtimes));
            await foyer.AddFilesDirectlyAsync(new[] { Wav("foyer", 5) });
            Assert.True(await foyer.PlayFuayeAsync());
            foyer.IsFuayeTabSelected = true;

            foyer.StartCountdown(DateTime.Now.AddSeconds(0.6));
            WaitFor(() => showtimes > 0);

            Assert.False(foyer.IsCountdownActive);
            Assert.False(foyer.IsFuayeTabSelected);
            Assert.Contains(_toasts, t => t.Contains("Oyun saati geldi"));
            Rms(2.1);
            Assert.Equal(0, Rms(0.2));
            Thread.Sleep(600);
            Assert.Equal(1, showtimes);
        }

        /// <summary>
        /// Assigning the minute-5 announcement copies the file and saves its path in the settings,
        /// which a new SettingsManager reads back.
        /// </summary>
        [Fact]
        public async Task AnnouncementPlaysAtItsMinuteWhileTheFoyerMusicDipsAndComesBack()
        {
            var foyer = Foyer();
            foyer.AssignCustomAnnouncementFile(5, Wav("announcement", 3, silent: true));
            Assert.Contains(_toasts, t => t.Contains("Anonslar klasörüne yüklendi ve aktif edildi"));
            Assert.True(File.Exists(new SettingsManager().Current.CustomAnnouncementFiles[5]));

            await foyer.AddFilesDirectlyAsync(new[] { Wav("foyer", 9) });
            Assert.True(await foyer.PlayFuayeAsync());
            Assert.InRange(Rms(0.2), 0.12, 0.16);

            // Five minutes before the show the announcement starts (the 10-minute one has passed
            // already and is not played late).
            foyer.StartCountdown(DateTime.Now.AddMinutes(5).AddSeconds(0.4));
            // The announcement is silent, so the bus carries only the lowered music. The
            // 0.025–0.045 range is roughly a quarter of the usual 0.141.
            WaitFor(() => foyer.IsAnnouncementPlaying);
            Thread.Sleep(50);
            Rms(2.2);
            Assert.InRange(Rms(0.3), 0.025, 0.045);
            Assert.True(foyer.IsAnnouncementPlaying);

            // The announcement ends at 3 s and the music is back at its level 2 s later.
            Rms(2.6);
            Assert.False(foyer.IsAnnouncementPlaying);
            Assert.InRange(Rms(0.2), 0.12, 0.16);
        }

        /// <summary>
        /// The source folder is deleted after compiling, so the reopened foyer can only find the
        /// track in the bundle's audio folder. With numberFiles off, the track keeps its own name,
        /// lobby.wav.
        /// </summary>
        [Fact]
        public async Task FoyerPlaylistAndStartTimeTravelWithACompiledShowFolder()
        {
            var foyer = Foyer();
            string source = Path.Combine(_dir, "source");
            Directory.CreateDirectory(source);
            string track = Path.Combine(source, "lobby.wav");
            File.Move(Wav("lobby", 0.2), track);
            await foyer.AddFilesDirectlyAsync(new[] { track });
            foyer.ShowStartTimeText = "20:30";

            var project = new ProjectService().CreateProjectData("Show", Array.Empty<CueItem>());
            foyer.ExportToProjectData(project);
            string projectFile = await new MediaBundler().CompileToFolderAsync(project, Path.Combine(_dir, "bundle"), numberFiles: false);
            Directory.Delete(source, true);

            var loaded = await new ProjectService().LoadProjectAsync(projectFile);
            var reopened = Foyer();
            reopened.LoadFromProjectData(loaded);

            Assert.Equal("20:30", reopened.ShowStartTimeText);
            var cue = Assert.Single(reopened.Items);
            Assert.Equal(Path.Combine(_dir, "bundle", MediaBundler.AudioFolderName, "lobby.wav"), cue.FilePath);
            Assert.True(cue.FileExists);
        }

        /// <summary>
        /// A change that comes in from the master control is saved without raising
        /// FadeOutIncludesChangesChanged. A local change raises it, but setting the same value
        /// twice raises it only once.
        /// </summary>
        [Fact]
        public void StageSettingsAreSavedAndReadBackAndFadeIncludesChannelsStaysInStep()
        {
            var playlist = new PlaylistManager();
            int timingSyncs = 0;
            var reported = new List<bool>();
            var antiRobotic = new List<bool>();
            var stage = new StageProtectionService(new SettingsManager(), _engine, playlist, (_, _) => { }, () => timingSyncs++);
            stage.FadeOutIncludesChannelsChanged += reported.Add;
            stage.AntiRoboticEffectsChanged += antiRobotic.Add;

            // From the master control: saved, and not reported back.
            stage.SyncFadeOutIncludesChannelsFromExternal(true);
            Assert.True(stage.FadeOutIncludesChannels);
            Assert.True(new SettingsManager().Current.FadeOutIncludesChannels);
            Assert.Empty(reported);
            // Changed here: reported to the master control, once per real change.
            stage.FadeOutIncludesChannels = false;
            stage.FadeOutIncludesChannels = false;
            Assert.Equal(new[] { false }, reported);

            // Together these five sets cause exactly one timing-sync callback. They push AutoVault
            // into the playlist manager and report the anti-robotic change once.
            stage.DefaultFadeOutSeconds = 4.5;
            stage.NumberExportedMediaFiles = true;
            stage.AutoVaultEnabled = true;
            stage.TimeMachineEnabled = false;
            stage.AntiRoboticEffectsEnabled = false;
            Assert.Equal(1, timingSyncs);
            Assert.True(playlist.AutoVaultEnabled);
            Assert.Equal(new[] { false }, antiRobotic);

            // New instances read every value back from the saved file, and the stored AutoVault
            // setting is applied to a new playlist manager at construction.
            var nextPlaylist = new PlaylistManager();
            var next = new StageProtectionService(new SettingsManager(), _engine, nextPlaylist, (_, _) => { }, () => { });
            Assert.Equal(4.5, next.DefaultFadeOutSeconds);
            Assert.False(next.FadeOutIncludesChannels);
            Assert.True(next.NumberExportedMediaFiles);
            Assert.True(next.AutoVaultEnabled);
            Assert.True(nextPlaylist.AutoVaultEnabled);
            Assert.False(next.TimeMachineEnabled);
            Assert.False(next.AntiRoboticEffectsEnabled);
        }
    }
}
