/*
 * Exercises the sound library service end to end: the built-in catalogue and its archive files,
 * merging a catalogue served by the local stub server, downloads of full sounds and previews, and
 * the device's server voice authorization. The tests that need the server call
 * LocalServer.EnsureStartedAsync before using the service, because that call is what points the
 * service at the stub's address. The tests also read shared static state: the archive folder under
 * HOME, the device id from TelemetryService, and TelemetryService.IsDeviceServerAiAuthorized. The
 * last test sets that flag and restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LordeVio.Services;
using NAudio.Wave;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>The sound library against stubs/LocalServer (see LocalServer).</summary>
    // These share the sound archive in the test home, which the built-in catalogue writes once.
    [Collection("Sound archive")]
    public class LibraryCatalogTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own service
        /// object. Anything the tests share lives in static state or on disk.
        /// </summary>
        private readonly LibraryCatalogService _service = new LibraryCatalogService();

        [Fact]
        public async Task BuiltInCatalogueWritesTheSynthesizedSoundsAndCopiesEmbeddedOnesToTheArchive()
        {
            // The ids below are looked up with Single, so each one must appear exactly once among
            // the catalogue entries.
            var catalog = _service.GetBuiltInStarterSoundCatalog();
            string archive = LibraryCatalogService.GetSoundsArchiveFolder();

            // Thirteen is the full count of built-in entries, so adding or removing a starter
            // sound means changing this number.
            Assert.Equal(13, catalog.Count);
            // The archive path is rooted at HOME, and this check fails if the archive moves
            // anywhere else.
            Assert.StartsWith(Environment.GetEnvironmentVariable("HOME")!, archive);
            // Each pair is an id and the expected length of its synthesized file in seconds.
            foreach (var (id, seconds) in new[] { ("ceremony_tiyatro_gongu", 2.8), ("ceremony_saygi_ti", 8.0), ("nature_firtina_ruzgar", 6.0) })
            {
                var item = catalog.Single(x => x.Id == id);
                // A synthesized sound's local path is the archive folder joined with its FileName,
                // with no subfolder between them.
                Assert.Equal(Path.Combine(archive, item.FileName), item.LocalFilePath);
                Assert.True(item.IsDownloaded);
                using var wav = new WaveFileReader(item.LocalFilePath);
                // The synthesized files must be 44.1 kHz, 16-bit, mono WAV, and the tuple compares
                // all three format values at once.
                Assert.Equal((44100, 16, 1), (wav.WaveFormat.SampleRate, wav.WaveFormat.BitsPerSample, wav.WaveFormat.Channels));
                // Precision 2 rounds both values to two decimals before comparing them. So 2.8
                // passes for any actual duration from 2.795 up to just below 2.805 seconds.
                Assert.Equal(seconds, wav.TotalTime.TotalSeconds, 2);
            }

            // An announcement shipped inside the program is copied out on first use.
            var announcement = catalog.Single(x => x.EmbeddedResourceName == "DefaultAnons_10.mp3");
            // Besides returning the local path, the call updates LocalFilePath and IsDownloaded on
            // the same item, which the next asserts check.
            string path = await _service.EnsureSoundDownloadedAsync(announcement);
            // The copied file is named after the item's FileName, not after its embedded resource
            // name.
            Assert.Equal(Path.Combine(archive, "toren_10_dakika_anonsu.mp3"), path);
            Assert.Equal(path, announcement.LocalFilePath);
            Assert.True(announcement.IsDownloaded);
            // 128 bytes is the bound that the download test treats as a broken leftover, so the
            // copy must be larger than that.
            Assert.True(new FileInfo(path).Length > 128);
        }

        [Fact]
        public async Task CloudCatalogueIsMergedIntoTheBuiltInOne()
        {
            // The stub is started first so that the catalogue fetch below goes to the stub's
            // address.
            await LocalServer.EnsureStartedAsync();
            // The device id decides which private/<id>/ folder on the server counts as this PC's
            // own.
            string deviceId = TelemetryService.GetOrCreateDeviceId();
            LocalServer.AddFile("sounds/classic/ahsap_kapi.mp3", 3000);
            LocalServer.AddFile("sounds/nature/yagmur_sesi.wav", 2000);
            // One private file sits under this device's id and one under another id, which tests
            // the filtering by device.
            LocalServer.AddFile($"private/{deviceId}/comedy/ozel_alkis.mp3", 1500);
            LocalServer.AddFile("private/BASKA-CIHAZ/comedy/baskasinin.mp3", 1500);
            // The server copy of the show is 4000 bytes, while the local copy written below is
            // only 10 bytes.
            LocalServer.AddFile("shows/Kral_Lear.plato.zip", 4000);
            string showsFolder = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "Oyunlar")).FullName;
            File.WriteAllBytes(Path.Combine(showsFolder, "Kral_Lear.plato.zip"), new byte[10]);
            // This archive file is not named by any catalogue entry, so it should appear as a
            // local item whose id is local_ plus its file name.
            File.WriteAllBytes(Path.Combine(LibraryCatalogService.GetSoundsArchiveFolder(), "kendi_zilim.wav"), new byte[300]);

            // The returned tuple holds shows, sounds, voices and whether the online fetch worked.
            var (shows, sounds, voices, onlineOk) = await _service.FetchUnifiedCatalogAsync(string.Empty, showsFolder);

            Assert.True(onlineOk);
            // The last test starts from this false state.
            Assert.False(TelemetryService.IsDeviceServerAiAuthorized);
            Assert.Equal(LibraryCatalogService.GetDefaultCuratedVoices(), voices);
            // Private sounds of this PC come first; another device's are not listed.
            Assert.Equal("comedy_ozel_alkis", sounds[0].Id);
            Assert.True(sounds[0].IsPrivateForDevice);
            Assert.DoesNotContain(sounds, x => x.Id == "comedy_baskasinin");
            // A cloud sound with a built-in id updates that entry and keeps its icon.
            var door = sounds.Single(x => x.Id == "classic_ahsap_kapi");
            // Title comes from the cloud file name with the underscore turned into a space, while
            // Icon and FileName stay those of the built-in entry.
            Assert.Equal(("ahsap kapi", "🚪", "klasik_kapi_efekti.mp3"), (door.Title, door.Icon, door.FileName));
            // DownloadUrl is the stub's /files/ route followed by the file's path under the
            // content folder.
            Assert.EndsWith("/files/sounds/classic/ahsap_kapi.mp3", door.DownloadUrl);
            // New cloud sounds follow the built-in ones; unlisted archive files follow as local items.
            int lastStarter = sounds.FindIndex(x => x.Id == "comedy_seyirci_kahkaha");
            var rain = sounds.Single(x => x.Id == "nature_yagmur_sesi");
            Assert.True(sounds.IndexOf(rain) > lastStarter);
            // A new cloud sound takes its category from its server folder, gets the default icon,
            // and starts out not downloaded.
            Assert.Equal(("nature", "🎵", false), (rain.Category, rain.Icon, rain.IsDownloaded));
            var own = sounds.Single(x => x.Id == "local_kendi_zilim.wav");
            Assert.True(own.IsDownloaded);
            var show = shows.Single(x => x.FileName == "Kral_Lear.plato.zip");
            // Name drops the .plato.zip ending. SizeBytes is the server's 4000, not the 10-byte
            // local file. IsDownloadedLocally is true because a file of that name exists in the
            // shows folder.
            Assert.Equal(("Kral_Lear", 4000L, true), (show.Name, show.SizeBytes, show.IsDownloadedLocally));
            Assert.Equal(Path.Combine(showsFolder, "Kral_Lear.plato.zip"), show.FullPath);
        }

        [Fact]
        public async Task SoundDownloadsIntoTheArchiveAndItsPreviewIntoTheCache()
        {
            await LocalServer.EnsureStartedAsync();
            // AddFile fills the bytes from a Random seeded with the size, so the content checks
            // below compare exact bytes.
            byte[] full = LocalServer.AddFile("sounds/comedy/davul_vurusu.mp3", 40000);
            // The preview lives under previews/ with the same file name as the full sound.
            byte[] preview = LocalServer.AddFile("previews/davul_vurusu.mp3", 5000);
            // The shows folder argument is empty here, since only the sound list is used.
            var (_, sounds, _, _) = await _service.FetchUnifiedCatalogAsync(string.Empty, string.Empty);
            var drum = sounds.Single(x => x.Id == "comedy_davul_vurusu");

            // With previewOnly set, the file goes to the temporary preview cache and the item's
            // downloaded state stays unchanged.
            string previewPath = await _service.EnsureSoundDownloadedAsync(drum, previewOnly: true);
            Assert.Equal(LibraryCatalogService.GetPreviewTempCacheFolder(), Path.GetDirectoryName(previewPath));
            Assert.Equal(preview, File.ReadAllBytes(previewPath));
            Assert.False(drum.IsDownloaded);

            // A leftover file of 128 bytes or less counts as broken and is fetched again.
            string archivePath = Path.Combine(LibraryCatalogService.GetSoundsArchiveFolder(), "davul_vurusu.mp3");
            // 100 bytes is under the 128-byte bound, so the service must fetch the file again
            // rather than return this path as it is.
            File.WriteAllBytes(archivePath, new byte[100]);
            string path = await _service.EnsureSoundDownloadedAsync(drum);
            Assert.Equal(archivePath, path);
            Assert.Equal(full, File.ReadAllBytes(path));
            // After a finished download the item shows progress 100, no running download, and a
            // SizeBytes equal to the 40000-byte file.
            Assert.Equal((path, true, false, 100.0, 40000L), (drum.LocalFilePath, drum.IsDownloaded, drum.IsDownloading, drum.DownloadProgress, drum.SizeBytes));

            // A sound the server no longer has gives no file.
            File.Delete(Path.Combine(LocalServer.ContentFolder, "sounds/comedy/davul_vurusu.mp3"));
            // A fresh item reuses the deleted file's URL, so the request reaches the server for a
            // file it no longer has.
            var gone = new LibrarySoundItem { Id = "gone", FileName = "yok.mp3", DownloadUrl = drum.DownloadUrl };
            // A failed download gives null instead of throwing.
            Assert.Null(await _service.EnsureSoundDownloadedAsync(gone));
            // IsDownloading is cleared even when the download fails.
            Assert.False(gone.IsDownloading);
        }

        [Fact]
        public async Task ServerVoiceQuotaStaysClosedToThisDevice()
        {
            await LocalServer.EnsureStartedAsync();
            // Fetching the catalogue leaves IsDeviceServerAiAuthorized false, which is the state
            // the first call below needs.
            await _service.FetchUnifiedCatalogAsync(string.Empty, string.Empty);
            var studio = new StudioVoiceAndRecorderService();

            // Not authorized by the catalogue: the proxy is not asked at all.
            var (path, _, error) = await studio.GenerateTtsAnnouncementAsync("Hoş geldiniz.", "a7szPDUwPb1k04sfgVRx", false, null);
            Assert.Null(path);
            // StartsWith is used because the error text may continue past this prefix.
            Assert.StartsWith("ElevenLabs bağlantısı kurulamadı", error);

            // A PC that thinks it is authorized is still refused by the server.
            TelemetryService.IsDeviceServerAiAuthorized = true;
            // The finally block puts the static flag back, so later tests start unauthorized
            // whether or not these asserts pass.
            try
            {
                (path, _, error) = await studio.GenerateTtsAnnouncementAsync("Hoş geldiniz.", "a7szPDUwPb1k04sfgVRx", false, null);
                Assert.Null(path);
                Assert.Equal("Bu cihaz için sunucu AI seslendirme yetkisi tanımlı değil.", error);
            }
            finally
            {
                TelemetryService.IsDeviceServerAiAuthorized = false;
            }
        }
    }
}
