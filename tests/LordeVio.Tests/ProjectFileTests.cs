/*
 * Round-trips show data through ProjectService, MediaBundler and PlaylistManager using real files
 * in a temporary folder for each test. It covers saving and loading a project, a legacy JSON list
 * whose paths have moved, compiling to a folder and to a zip package, gathering media twice, and
 * adding and relinking files. Wav places a short tone file from AudioAnalyzerTests at any relative
 * path, and Picture writes a small file with an image name. AssertSameStoredFields compares cues
 * by reflection, so a newly stored CueItem property is covered without editing the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Playlist;
using LordeVio.Projects;
using Xunit;

namespace LordeVio.Tests
{
    public class ProjectFileTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("project_").FullName;
        private readonly ProjectService _service = new ProjectService();

        /// <summary>
        /// A recursive delete is needed because tests leave subfolders such as compiled, moved and
        /// unpacked copies.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        private string Wav(string relativePath)
        {
            string path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The helper writes the tone under _folder and it is then moved, so the path passed in
            // decides the final name and subfolder.
            File.Move(AudioAnalyzerTests.WriteToneWav(_folder, 0.2, 0.5, 0.2), path);
            return path;
        }

        private string Picture(string name)
        {
            string path = Path.Combine(_folder, name);
            // Three bytes are enough because the tests only copy and relocate these files and
            // never decode them.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        /// <summary>
        /// Every stored field gets a non-default value, so any field lost in saving or bundling
        /// shows up as a mismatch.
        /// </summary>
        private static CueItem FullCue(string audio, string visual) => new CueItem
        {
            Title = "Uvertür", FilePath = audio, CueNote = "Işık 1\nPerde aç", Hotkey = "Ctrl+1", GroupColorHex = "#FF8800",
            IsFinaleTrack = true, StartTimeSeconds = 0.25, EndTimeSeconds = 0.75, FadeInSeconds = 2.5, FadeOutSeconds = 4,
            AutoFadeInOnPlay = true, AutoFollow = true, AutoFollowCrossfade = true, AutoFollowDelaySeconds = 1.5,
            LoopStartSeconds = 0.3, LoopEndSeconds = 0.6, Pan = -0.5f, OutputBus = 2, AcousticFilter = "Telephone",
            PlaybackSpeed = 1.25f, UseVinylBrakeOnStop = true, VinylBrakeSeconds = 2, Volume = 0.8f, LufsGainDb = 3.2f,
            VisualMediaPath = visual, VisualTransitionType = "Cut", VisualFadeSeconds = 2.5, VisualLoop = false,
            VisualFitMode = "Fill", VisualStartDelaySeconds = 1.5, VisualEndBehavior = "HoldLastFrame", VisualVolume = 0.7f
        };

        /// <summary>
        /// Every field a project file stores (public, settable, not JsonIgnore) is equal.
        /// </summary>
        private static void AssertSameStoredFields(CueItem expected, CueItem actual)
        {
            foreach (var p in typeof(CueItem).GetProperties().Where(p => p.CanWrite && p.GetCustomAttribute<JsonIgnoreAttribute>() == null))
            {
                // Equals compares the boxed values, so floats and doubles must come back exactly,
                // not merely close.
                Assert.True(Equals(p.GetValue(expected), p.GetValue(actual)), $"{p.Name}: {p.GetValue(expected)} vs {p.GetValue(actual)}");
            }
        }

        [Fact]
        public async Task SavedProjectLoadsWithEveryCueFieldAndItsName()
        {
            var playlist = new PlaylistManager();
            // A section header comes first, so the saved list holds both kinds of entry in order.
            playlist.LoadCues(new[] { new CueItem { IsSectionHeader = true, Title = "1. Perde", GroupColorHex = "#123456" }, FullCue(Wav("a.wav"), Picture("pic.png")) });
            string file = Path.Combine(_folder, "Hamlet.plato");

            // The display name is passed separately from the file name, and the loaded ProjectName
            // must match the display name, not the file.
            await _service.SaveProjectAsync(file, _service.CreateProjectData("Hamlet Prova", playlist.Items));
            var loaded = await _service.LoadProjectAsync(file);

            Assert.Equal("Hamlet Prova", loaded.ProjectName);
            Assert.Equal(2, loaded.Cues.Count);
            // The comparison uses the items as the playlist holds them after LoadCues.
            AssertSameStoredFields(playlist.Items[0], loaded.Cues[0]);
            AssertSameStoredFields(playlist.Items[1], loaded.Cues[1]);
        }

        [Fact]
        public async Task LegacyListFindsMovedFilesInItsFolderAndTheVault()
        {
            // a.wav and b.wav are placed under old/sesler, next to the legacy list written below.
            Wav(Path.Combine("old", "sesler", "a.wav"));
            Wav(Path.Combine("old", "sesler", "b.wav"));
            string gone = Wav("c.wav");
            // The vault copy is made before the original is deleted, so the only place the loader
            // can find C is the vault.
            await ProjectService.BackupFileToVaultInBackground(gone, "eski");
            File.Delete(gone);
            string legacy = Path.Combine(_folder, "old", "eski.json");
            // A has a relative path, B has a Windows absolute path that does not exist here, and C
            // has the absolute path of the deleted file. The list stores no project name.
            File.WriteAllText(legacy, "[{\"Title\":\"A\",\"FilePath\":\"sesler/a.wav\"},{\"Title\":\"B\",\"FilePath\":\"D:\\\\Show\\\\b.wav\"},"
                + "{\"Title\":\"C\",\"FilePath\":" + System.Text.Json.JsonSerializer.Serialize(gone) + "}]");

            var loaded = await _service.LoadProjectAsync(legacy);

            // With no stored name, the project is named after the JSON file without its extension.
            Assert.Equal("eski", loaded.ProjectName);
            // The relative path resolves against the list's own folder.
            Assert.Equal(Path.Combine(_folder, "old", "sesler", "a.wav"), loaded.Cues[0].FilePath);
            // For the foreign absolute path, the file is found by name in the sesler folder beside
            // the list.
            Assert.Equal(Path.Combine(_folder, "old", "sesler", "b.wav"), loaded.Cues[1].FilePath);
            // The deleted file resolves to its vault copy, and FileExists confirms that copy is
            // present.
            Assert.StartsWith(ProjectService.GetVaultFolder(), loaded.Cues[2].FilePath);
            Assert.True(loaded.Cues[2].FileExists);
        }

        [Fact]
        public async Task CompiledFolderAndZipPackageLoadAgain()
        {
            var playlist = new PlaylistManager();
            // The last cue points at the same a.wav as the full cue, which checks that one source
            // file yields one copy.
            playlist.LoadCues(new[]
            {
                new CueItem { IsSectionHeader = true, Title = "1. Perde" },
                FullCue(Wav("a.wav"), Picture("pic.png")),
                new CueItem { Title = "B", FilePath = Wav("b.wav") },
                new CueItem { Title = "A tekrar", FilePath = Path.Combine(_folder, "a.wav") }
            });
            string slide = Picture("slide.jpg");
            var bundler = new MediaBundler();

            string compiled = Path.Combine(_folder, "derleme");
            // numberFiles prefixes the gathered audio with its order. The extra slide goes into
            // the pictures folder next to the cue's picture.
            await bundler.CompileToFolderAsync(_service.CreateProjectData("Hamlet", playlist.Items), compiled, numberFiles: true, new[] { slide });
            // Three audio cues give only two files, because both a.wav cues share 01_a.wav.
            Assert.Equal(new[] { "01_a.wav", "02_b.wav" }, Directory.GetFiles(Path.Combine(compiled, "sesler")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "pic.png", "slide.jpg" }, Directory.GetFiles(Path.Combine(compiled, "gorseller")).Select(Path.GetFileName).OrderBy(n => n));
            // Compiling leaves the playlist's own paths unchanged.
            Assert.Equal(Path.Combine(_folder, "a.wav"), playlist.Items[1].FilePath);

            // The folder works wherever it is moved to.
            string moved = Path.Combine(_folder, "tasindi");
            // Moving the whole folder checks that the compiled project finds its files relative to
            // where it now is.
            Directory.Move(compiled, moved);
            var fromFolder = await _service.LoadFolderProjectAsync(moved);
            Assert.Equal("Hamlet", fromFolder.ProjectName);
            Assert.Equal(Path.Combine(moved, "sesler", "01_a.wav"), fromFolder.Cues[1].FilePath);
            Assert.Equal(Path.Combine(moved, "gorseller", "pic.png"), fromFolder.Cues[1].VisualMediaPath);
            Assert.Equal(Path.Combine(moved, "sesler", "02_b.wav"), fromFolder.Cues[2].FilePath);
            // The repeated a.wav cue points at the same numbered copy as the first one.
            Assert.Equal(Path.Combine(moved, "sesler", "01_a.wav"), fromFolder.Cues[3].FilePath);

            string zip = Path.Combine(_folder, "Hamlet.plato.zip");
            // Without numbering, the copies keep their plain names, as the a.wav path below shows.
            await bundler.ExportZipPackageAsync(_service.CreateProjectData("Hamlet", playlist.Items), zip, numberFiles: false);
            // A loaded zip gets a BaseFolder where the package was unpacked, and cue paths resolve
            // inside it.
            var fromZip = await _service.LoadProjectAsync(zip);
            Assert.Equal("Hamlet", fromZip.ProjectName);
            Assert.Equal(Path.Combine(fromZip.BaseFolder, "sesler", "a.wav"), fromZip.Cues[1].FilePath);
            // Skip(1) leaves out the section header, which has no file.
            Assert.True(fromZip.Cues.Skip(1).All(c => c.FileExists));
        }

        [Fact]
        public async Task GatheringTwiceWithNumberingKeepsOneCopyOfEachSource()
        {
            var cues = new[] { new CueItem { Title = "A", FilePath = Wav("a.wav") }, new CueItem { Title = "B", FilePath = Wav("b.wav") } };
            string show = Path.Combine(_folder, "oyun");
            var bundler = new MediaBundler();

            await bundler.BundleMediaAsync(cues, show, numberFiles: true);
            // The second call runs on cues that already point into the show folder, and it must
            // not create a second numbered copy.
            await bundler.BundleMediaAsync(cues, show, numberFiles: true);

            Assert.Equal(new[] { "01_a.wav", "02_b.wav" }, Directory.GetFiles(Path.Combine(show, "sesler")).Select(Path.GetFileName).OrderBy(n => n));
            // Gathering rewrites each cue's FilePath to point at its gathered copy.
            Assert.Equal(Path.Combine(show, "sesler", "02_b.wav"), cues[1].FilePath);
        }

        [Fact]
        public async Task AddingFilesRefusesUnreadableAudioAndRelinkFindsMovedFiles()
        {
            var playlist = new PlaylistManager();
            playlist.LoadCues(new[] { new CueItem { IsSectionHeader = true, Title = "1. Perde" } });
            var warnings = new System.Collections.Generic.List<string>();
            // Rejected files are reported through this event rather than by an exception.
            playlist.CorruptOrEmptyFileDetected += (_, msg) => warnings.Add(msg);
            string broken = Path.Combine(_folder, "bozuk.wav");
            File.WriteAllText(broken, "not audio");

            // The return value counts only the files actually added, so the broken one is left
            // out.
            int added = await playlist.AddFilesAsync(new[] { Wav("gong.wav"), broken });

            Assert.Equal(1, added);
            // The header keeps an empty cue number, and numbering starts at 1 with the first real
            // cue.
            Assert.Equal(new[] { "", "1" }, playlist.Items.Select(c => c.CueNumber));
            // The title comes from the file name without its extension.
            Assert.Equal("gong", playlist.Items[1].Title);
            Assert.Equal("⚠️ 'bozuk.wav' could not be added because the file is corrupted or has 0 duration.", Assert.Single(warnings));

            string moved = Path.Combine(_folder, "usb", "alt", "gong.wav");
            Directory.CreateDirectory(Path.GetDirectoryName(moved)!);
            File.Move(playlist.Items[1].FilePath, moved);
            // Relinking finds the file in the usb/alt subfolder and returns how many cues it
            // fixed.
            Assert.Equal(1, await playlist.RelinkMissingFilesAsync(Path.Combine(_folder, "usb")));
            Assert.Equal(moved, playlist.Items[1].FilePath);
        }
    }
}
