/*
 * Round-trips a show project through ProjectService's save and load, and through MediaBundler's
 * compile to a folder. Both tests build the same project with Show, pointing it at small media
 * files written into a temporary folder that Dispose deletes. The first test checks that a plain
 * save carries every part and no session fields, and that a second save with the session fields
 * set keeps them. The second test compiles to a folder, moves it, deletes the source media, and
 * checks that ResolveVisualPath finds each picture inside the moved folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Services;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>
    /// The project file as MainViewModel's save, open and time machine fill it: the stage cues,
    /// the foyer playlist, the projection list and foyer screen, and (for the session only) where
    /// the show stood.
    /// </summary>
    public class ShowProjectTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own "show_" folder and
        /// service.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("show_").FullName;
        private readonly ProjectService _service = new ProjectService();

        /// <summary>
        /// Runs after each test; the recursive delete also removes the saved projects and compiled
        /// folders written inside.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The media must exist on disk for saving and compiling. The three bytes {1, 2, 3} also
        /// tell this file apart from the one-byte {9} picture in the compile test.
        /// </summary>
        private string ThreeByteFile(string name)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        // What BuildProjectData puts together before a save.
        private ProjectData Show(string picture)
        {
            // One stage cue and one foyer cue; their titles are checked after loading.
            var project = _service.CreateProjectData("Hamlet", new[] { new CueItem { Title = "Uvertür", FilePath = ThreeByteFile("a.wav") } });
            project.FuayeCues.Add(new CueItem { Title = "Fuaye 1", FilePath = ThreeByteFile("fuaye.mp3") });
            project.FuayeShowStartTime = "20:30";
            // Every value and text property gets a value other than its default. If the round trip
            // lost one, AssertSameProperties would report a difference.
            project.ProjectionItems.Add(new ProjectionItemDto
            {
                GuidId = Guid.NewGuid(), Index = 1, Title = "Afiş", CueNote = "Işık 3", FileName = Path.GetFileName(picture), FilePath = picture,
                RelativePath = "gorseller/" + Path.GetFileName(picture), DurationSeconds = 42.5, TransitionType = "Cut", FadeSeconds = 0.8,
                Loop = true, FitMode = "UniformToFill", StartTimeSeconds = 1.5, EndTimeSeconds = 40,
                AudioMode = nameof(ProjectionAudioMode.BackgroundLow), Volume = 0.25f, AudioFadeInSeconds = 2,
                StageAudioInteraction = nameof(ProjectionStageAudioInteraction.FadeOutPlaylist), FadeIncludesMixerChannels = true,
                EndBehavior = nameof(ProjectionEndBehavior.BlackoutOnEnd), IsPlayed = true
            });
            // The Slides = { ... } initializer calls Add on the list the DTO already holds; it
            // does not assign a new list.
            project.FuayeProjection = new FuayeProjectionDto
            {
                EnabledOnFuaye = true, ShowWelcomeText = true, WelcomeTitle = "Hoş geldiniz", WelcomeSubtitle = "İyi seyirler",
                ShowCountdown = true, OverlayPosition = "BottomLeft", SlideDurationSeconds = 12, VideoMuted = true,
                Slides = { new FuayeProjectionSlideDto { Title = "Afiş", FileName = "afis.png", FilePath = picture, RelativePath = "gorseller/afis.png" } }
            };
            return project;
        }

        /// <summary>
        /// Every value and text property is equal.
        /// </summary>
        private static void AssertSameProperties<T>(T expected, T actual)
        {
            // Only public value-type and string properties are compared. Lists and nested objects
            // such as Slides are skipped, so the slide is checked on its own in the first test.
            foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
            {
                // Equals on the boxed values compares 42.5 with 42.5, and 0.25f with 0.25f, by
                // value. The message names the property and shows both values.
                Assert.True(Equals(p.GetValue(expected), p.GetValue(actual)), $"{p.Name}: {p.GetValue(expected)} vs {p.GetValue(actual)}");
            }
        }

        [Fact]
        public async Task ProjectFileHoldsEveryPartAndOnlyTheSessionKeepsWhereTheShowStood()
        {
            var project = Show(ThreeByteFile("afis.png"));
            string file = Path.Combine(_folder, "Hamlet.plato");
            await _service.SaveProjectAsync(file, project);

            // A plain text search, so any "Session" anywhere in the file fails the test while the
            // session fields are unset.
            Assert.DoesNotContain("Session", File.ReadAllText(file));
            var loaded = await _service.LoadProjectAsync(file);
            Assert.Equal("Uvertür", Assert.Single(loaded.Cues).Title);
            Assert.Equal("Fuaye 1", Assert.Single(loaded.FuayeCues).Title);
            Assert.Equal("20:30", loaded.FuayeShowStartTime);
            AssertSameProperties(project.ProjectionItems[0], Assert.Single(loaded.ProjectionItems));
            AssertSameProperties(project.FuayeProjection, loaded.FuayeProjection);
            AssertSameProperties(project.FuayeProjection!.Slides[0], Assert.Single(loaded.FuayeProjection!.Slides));
            // A project saved without session data loads with no next cue.
            Assert.Null(loaded.SessionNextCueId);

            // Fills the session fields as for LastSession.plato: the next cue, a show timer of
            // 3725.5 s (1 h 2 min 5.5 s) and the project's own file.
            project.SessionNextCueId = project.Cues[0].Id;
            project.SessionShowTimerSeconds = 3725.5;
            project.SessionProjectFilePath = file;
            string session = Path.Combine(_folder, "LastSession.plato");
            await _service.SaveProjectAsync(session, project);
            var restored = await _service.LoadProjectAsync(session);
            Assert.Equal(project.Cues[0].Id, restored.SessionNextCueId);
            Assert.Equal(3725.5, restored.SessionShowTimerSeconds);
            Assert.Equal(file, restored.SessionProjectFilePath);
        }

        [Fact]
        public async Task CompiledShowFolderBringsEachProjectionPictureAlongUnderItsOwnName()
        {
            // Show points the projection item at this file, and Show's slide starts out pointing
            // at it too.
            string picture = ThreeByteFile("afis.png");
            var project = Show(picture);
            // A second picture of the same name, from another folder, on the foyer screen.
            string other = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "diger")).FullName, "afis.png");
            File.WriteAllBytes(other, new byte[] { 9 });
            // The slide now points at a different one-byte file with the same name, afis.png, from
            // the "diger" subfolder.
            project.FuayeProjection!.Slides[0].FilePath = other;
            string compiled = Path.Combine(_folder, "Hamlet");
            // numberFiles: false keeps the file names. The last argument lists the two pictures to
            // bring along: the projection item's and the other one.
            await new MediaBundler().CompileToFolderAsync(project, compiled, numberFiles: false,
                project.ProjectionItems.Select(i => i.FilePath).Append(other));

            // Moving the folder and deleting both sources means a stale absolute FilePath cannot
            // be found. Each path must resolve through RelativePath or FileName against the loaded
            // BaseFolder.
            string moved = Path.Combine(_folder, "tasindi");
            Directory.Move(compiled, moved);
            File.Delete(picture);
            File.Delete(other);
            var loaded = await _service.LoadFolderProjectAsync(moved);
            var item = Assert.Single(loaded.ProjectionItems);
            var slide = Assert.Single(loaded.FuayeProjection!.Slides);

            // The projection picture resolves under gorseller in the moved folder.
            Assert.Equal(Path.Combine(moved, "gorseller", "afis.png"),
                ProjectionService.ResolveVisualPath(item.FilePath, item.RelativePath, item.FileName, loaded.BaseFolder));
            // The slide resolves to a file whose content is the single byte 9. So the second
            // afis.png was stored apart from the first and did not overwrite it.
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(
                ProjectionService.ResolveVisualPath(slide.FilePath, slide.RelativePath, slide.FileName, loaded.BaseFolder)));
        }
    }
}
