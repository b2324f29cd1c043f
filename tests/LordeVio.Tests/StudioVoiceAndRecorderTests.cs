using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LordeVio.Services;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>
    /// Studio voice against stubs/LocalServer (see LocalServer), and the recorder's save step.
    /// The device-based proxy's refusal is in LibraryCatalogTests.
    /// </summary>
    // These share the sound archive in the test home, which the built-in catalogue writes once.
    [Collection("Sound archive")]
    public class StudioVoiceAndRecorderTests
    {
        private const string LibraryVoice = "a7szPDUwPb1k04sfgVRx";
        private readonly StudioVoiceAndRecorderService _studio = new StudioVoiceAndRecorderService();

        [Fact]
        public async Task PersonalKeyIsVerifiedAndItsSpeechIsSavedToTheAiArchive()
        {
            await LocalServer.EnsureStartedAsync();
            byte[] speech = LocalServer.AddFile("speech.mp3", 4000);

            Assert.True((await _studio.VerifyPersonalElevenLabsApiKeyAsync(LocalServer.ElevenLabsKey)).success);
            var (path, engine, error) = await _studio.GenerateTtsAnnouncementAsync("[sıcak] Perde açılıyor.", LibraryVoice, false, LocalServer.ElevenLabsKey);

            Assert.Null(error);
            Assert.Equal("[ElevenLabs] Spiker", engine);
            Assert.Equal(LibraryCatalogService.GetAiGeneratedArchiveFolder(), Path.GetDirectoryName(path));
            Assert.Equal(speech, File.ReadAllBytes(path!));
        }

        [Fact]
        public async Task WrongPersonalKeyIsRefused()
        {
            await LocalServer.EnsureStartedAsync();

            Assert.Equal((false, "❌ API anahtarı doğrulanamadı (HTTP 401)."), await _studio.VerifyPersonalElevenLabsApiKeyAsync("yanlis-anahtar"));
            var (path, _, error) = await _studio.GenerateTtsAnnouncementAsync("Perde açılıyor.", LibraryVoice, false, "yanlis-anahtar");
            Assert.Null(path);
            Assert.Equal("HTTP 401", error);
        }

        [Theory]
        [InlineData("Prova_iki_ucta_sessizlik", 0.5, 1.08)]
        [InlineData("Prova_sona_kadar_ses", 0.0, 1.04)]
        public async Task RecordingIsSavedAt44100Hz16BitStereoWithItsSilenceTrimmed(string title, double trailingSilence, double trimmedSeconds)
        {
            // The microphone is a device and is not opened here. The fields are set as StartRecording
            // and the capture callbacks leave them for a 48 kHz mono float microphone (the format
            // WASAPI hands over in shared mode): 0.5 s of silence, 1 s of tone, then the given
            // silence. The capture object was never opened, so stopping and disposing it do nothing.
            var samples = new float[(int)(48000 * (0.5 + 1.0 + trailingSilence))];
            for (int i = 0; i < 48000; i++)
                samples[24000 + i] = 0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 48000.0);
            var raw = new byte[samples.Length * 4];
            Buffer.BlockCopy(samples, 0, raw, 0, raw.Length);
            SetField("_capture", RuntimeHelpers.GetUninitializedObject(typeof(WasapiCapture)));
            SetField("_captureFormat", WaveFormat.CreateIeeeFloatWaveFormat(48000, 1));
            SetField("_rawCaptureStream", new MemoryStream(raw));
            SetField("_isRecording", true);

            string? path = await _studio.StopAndSaveRecordingAsync(title, autoTrimSilence: true);

            Assert.False(_studio.IsRecording);
            Assert.Equal(LibraryCatalogService.GetRecordingsArchiveFolder(), Path.GetDirectoryName(path));
            using var wav = new WaveFileReader(path!);
            Assert.Equal((44100, 16, 2), (wav.WaveFormat.SampleRate, wav.WaveFormat.BitsPerSample, wav.WaveFormat.Channels));
            // The tone with 40 ms kept before it, and 40 ms after it where silence follows.
            Assert.InRange(wav.TotalTime.TotalSeconds, trimmedSeconds - 0.01, trimmedSeconds + 0.01);
        }

        private void SetField(string name, object value) =>
            typeof(StudioVoiceAndRecorderService).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.SetValue(_studio, value);
    }
}
