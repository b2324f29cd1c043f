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
        private readonly string _folder = Directory.CreateTempSubdirectory("show_").FullName;
        private readonly ProjectService _service = new ProjectService();

        public void Dispose() => Directory.Delete(_folder, true);

        private string File3(string name)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        // What BuildProjectData puts together before a save.
        private ProjectData Show(string picture)
        {
            var project = _service.CreateProjectData("Hamlet", new[] { new CueItem { Title = "Uvertür", FilePath = File3("a.wav") } });
            project.FuayeCues.Add(new CueItem { Title = "Fuaye 1", FilePath = File3("fuaye.mp3") });
            project.FuayeShowStartTime = "20:30";
            project.ProjectionItems.Add(new ProjectionItemDto
            {
                GuidId = Guid.NewGuid(), Index = 1, Title = "Afiş", FileName = Path.GetFileName(picture), FilePath = picture,
                RelativePath = "gorseller/" + Path.GetFileName(picture), EndBehavior = nameof(ProjectionEndBehavior.HoldOnScreen)
            });
            project.FuayeProjection = new FuayeProjectionDto { WelcomeTitle = "Hoş geldiniz", ShowCountdown = true };
            return project;
        }

        [Fact]
        public async Task ProjectFileHoldsEveryPartAndOnlyTheSessionKeepsWhereTheShowStood()
        {
            var project = Show(File3("afis.png"));
            string file = Path.Combine(_folder, "Hamlet.plato");
            await _service.SaveProjectAsync(file, project);

            Assert.DoesNotContain("Session", File.ReadAllText(file));
            var loaded = await _service.LoadProjectAsync(file);
            Assert.Equal("Uvertür", Assert.Single(loaded.Cues).Title);
            Assert.Equal("Fuaye 1", Assert.Single(loaded.FuayeCues).Title);
            Assert.Equal("20:30", loaded.FuayeShowStartTime);
            Assert.Equal("Afiş", Assert.Single(loaded.ProjectionItems).Title);
            Assert.Equal("Hoş geldiniz", loaded.FuayeProjection!.WelcomeTitle);
            Assert.Null(loaded.SessionNextCueId);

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
        public async Task CompiledShowFolderBringsTheProjectionPicturesAlong()
        {
            string picture = File3("afis.png");
            var project = Show(picture);
            string compiled = Path.Combine(_folder, "Hamlet");
            await new MediaBundler().CompileToFolderAsync(project, compiled, numberFiles: false,
                project.ProjectionItems.Select(i => i.FilePath));

            string moved = Path.Combine(_folder, "tasindi");
            Directory.Move(compiled, moved);
            File.Delete(picture);
            var loaded = await _service.LoadFolderProjectAsync(moved);
            var item = Assert.Single(loaded.ProjectionItems);

            Assert.Equal(Path.Combine(moved, "gorseller", "afis.png"),
                ProjectionService.ResolveVisualPath(item.FilePath, item.RelativePath, item.FileName, loaded.BaseFolder));
        }
    }
}
