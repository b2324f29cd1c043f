/*
 * Integration tests run the update check and download, the show-package library, package download
 * and loading, and telemetry against LocalServer. Each test first awaits
 * LocalServer.EnsureStartedAsync, then writes the files a call should see into
 * LocalServer.ContentFolder and checks what the service returns or leaves on disk. Package folders
 * are created under the temporary HOME, and the collection attribute makes xUnit run these tests
 * one after another with the others that share the sound archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Services;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>Updates, the show-package library and telemetry against stubs/LocalServer (see LocalServer).</summary>
    // These share the sound archive in the test home, which the built-in catalogue writes once.
    [Collection("Sound archive")]
    public class UpdateGamesTelemetryTests
    {
        /// <summary>
        /// Creates the named folder under HOME, or returns the existing one; each test uses its own
        /// name so local listings don't mix.
        /// </summary>
        private static string GamesFolder(string name) =>
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, name)).FullName;

        /// <summary>
        /// Collects every reported percentage so the test can check the final value.
        /// </summary>
        private sealed class Percentages : List<int>, IProgress<int>
        {
            public void Report(int value) => Add(value);
        }

        [Fact]
        public async Task UpdateIsFoundAndItsSetupDownloaded_NoneWhenTheServerIsNotNewer()
        {
            await LocalServer.EnsureStartedAsync();
            var service = new UpdateService();
            byte[] setup = LocalServer.AddFile("update/setup.exe", 300000);
            string versionFile = Path.Combine(LocalServer.ContentFolder, "update", "version.txt");
            // First line is the version, the remaining non-empty lines the changelog; the blank
            // line must be dropped, as the assertion on the next lines shows.
            File.WriteAllText(versionFile, "v1.1\nYeni sahne ekranı\n\nDaha hızlı açılış\n");

            var update = await service.CheckForUpdateAsync();
            Assert.Equal("v1.1", update!.Version);
            Assert.Equal(new[] { "Yeni sahne ekranı", "Daha hızlı açılış" }, update.Changelog);
            var progress = new Percentages();
            string path = await service.DownloadSetupAsync(update, progress);
            try
            {
                // GetTempPath ends with a separator and GetDirectoryName does not, so the
                // separator is trimmed before comparing.
                Assert.Equal(Path.TrimEndingDirectorySeparator(Path.GetTempPath()), Path.GetDirectoryName(path));
                Assert.Equal(setup, File.ReadAllBytes(path));
                Assert.Equal(100, progress.Last());
            }
            finally
            {
                // Removes the downloaded setup even when an assertion fails.
                File.Delete(path);
            }

            // This program is 1.0.0; "1.0.0.0" is the same version, not a newer one.
            File.WriteAllText(versionFile, "1.0.0.0\nEski");
            Assert.Null(await service.CheckForUpdateAsync());

            // A server without a feed is an error, not "up to date".
            File.Delete(versionFile);
            await Assert.ThrowsAsync<HttpRequestException>(() => service.CheckForUpdateAsync());
        }

        [Fact]
        public async Task LibraryListsLocalCloudAndServerPackages_AndTheServerRefusesAWrongPassword()
        {
            string url = await LocalServer.EnsureStartedAsync();
            string folder = GamesFolder("Oyunlar-Liste");
            // Both local files are 50 bytes; Hamlet is also on the server at 3000 bytes, which
            // shows whose entry wins when they merge.
            File.WriteAllBytes(Path.Combine(folder, "Yerel_Oyun.plato.zip"), new byte[50]);
            File.WriteAllBytes(Path.Combine(folder, "Hamlet.plato.zip"), new byte[50]);
            LocalServer.AddFile("shows/Bulut_Oyunu.plato.zip", 2000);
            LocalServer.AddFile("games/Hamlet.plato.zip", 3000);
            string server = url + "/sunucu/kutuphane/";

            // A wrong password must raise UnauthorizedAccessException, while a path where no
            // library exists raises HttpRequestException.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => GamesLibraryService.FetchServerListAsync(server, "yanlis", folder));
            await Assert.ThrowsAsync<HttpRequestException>(() => GamesLibraryService.FetchServerListAsync(url + "/kurulmamis/", "12345", folder));

            var serverShows = await GamesLibraryService.FetchServerListAsync(server, "12345", folder);
            // Only the first element of the catalogue tuple, the cloud shows, is used here.
            var (cloudShows, _, _, _) = await new LibraryCatalogService().FetchUnifiedCatalogAsync(string.Empty, folder);
            var library = GamesLibraryService.ComposeLibrary(cloudShows.Concat(serverShows), GamesLibraryService.ListLocalPackages(folder));

            var cloud = library.Single(x => x.Name == "Bulut_Oyunu");
            Assert.False(cloud.IsDownloadedLocally);
            // A package both on the server and in the folder is listed once, as the server's, marked local.
            var hamlet = library.Single(x => x.FileName == "Hamlet.plato.zip");
            // Size and RemoteUrl come from the server entry, while the local path and flag come
            // from the folder copy.
            Assert.Equal((3000L, true, Path.Combine(folder, "Hamlet.plato.zip")), (hamlet.SizeBytes, hamlet.IsDownloadedLocally, hamlet.FullPath));
            Assert.Contains("/sunucu/kutuphane/download.php", hamlet.RemoteUrl);
            var local = library.Single(x => x.Name == "Yerel_Oyun");
            Assert.Equal((true, string.Empty), (local.IsDownloadedLocally, local.RemoteUrl));
        }

        [Fact]
        public async Task ServerPackageIsDownloadedIntoTheGamesFolderAndLoads()
        {
            string url = await LocalServer.EnsureStartedAsync();
            string source = Directory.CreateTempSubdirectory("package_").FullName;
            // One cue whose tone file is written to a temporary folder; after bundling, that
            // folder is deleted, so the loaded cue can only find its audio inside the package.
            var project = new ProjectData { ProjectName = "Martı", Cues = { new CueItem { Title = "Açılış", FilePath = AudioAnalyzerTests.WriteToneWav(source, 0, 0.3, 0) } } };
            Directory.CreateDirectory(Path.Combine(LocalServer.ContentFolder, "games"));
            await new MediaBundler().ExportZipPackageAsync(project, Path.Combine(LocalServer.ContentFolder, "games", "Marti.plato.zip"), numberFiles: false);
            Directory.Delete(source, true);
            string folder = GamesFolder("Oyunlar-Indir");

            // No trailing slash here, unlike the library test, so both forms of the address must
            // work.
            var item = (await GamesLibraryService.FetchServerListAsync(url + "/sunucu/kutuphane", "12345", folder)).Single(x => x.FileName == "Marti.plato.zip");
            Assert.False(item.IsDownloadedLocally);
            string path = await GamesLibraryService.DownloadPackageAsync(item, folder);

            // DownloadPackageAsync updates the item passed in, so its path and local flag change
            // in place.
            Assert.Equal((Path.Combine(folder, "Marti.plato.zip"), true), (item.FullPath, item.IsDownloadedLocally));
            Assert.Equal(new[] { path }, Directory.GetFiles(folder));
            var loaded = await new ProjectService().LoadProjectAsync(path);
            Assert.Equal("Martı", loaded.ProjectName);
            Assert.True(loaded.Cues.Single().FileExists);

            // Without the right password the server keeps the package back; no partial file is left.
            var refused = new GameLibraryItem { FileName = "Baska.plato.zip", RemoteUrl = item.RemoteUrl.Replace("password=12345", "password=0") };
            await Assert.ThrowsAsync<HttpRequestException>(() => GamesLibraryService.DownloadPackageAsync(refused, folder));
            // The folder still holds only the first package after the refused download.
            Assert.Equal(new[] { path }, Directory.GetFiles(folder));
        }

        [Fact]
        public async Task TelemetrySignalIsReceivedByTheServer()
        {
            await LocalServer.EnsureStartedAsync();

            // SendSignalAsync reports success as true; the server appends each received event to
            // received.jsonl.
            Assert.True(await TelemetryService.SendSignalAsync("startup"));

            string received = File.ReadAllText(Path.Combine(LocalServer.ContentFolder, "telemetry", "received.jsonl"));
            // The device id must be the one GetOrCreateDeviceId returns, and the fields must
            // appear in this order with the program version 1.0.0.
            Assert.Contains($"\"deviceId\":\"{TelemetryService.GetOrCreateDeviceId()}\",\"eventName\":\"startup\",\"appVersion\":\"1.0.0\"", received);
        }
    }
}
