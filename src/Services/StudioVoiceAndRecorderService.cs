/*
 * Records microphone audio and produces spoken announcements. Recording uses NAudio WASAPI
 * capture, which writes raw device-format bytes into an in-memory stream. On stop, those bytes are
 * converted to a 44.1 kHz 16-bit stereo WAV and can have leading and trailing silence trimmed.
 * Announcements come either from local Windows speech, run through a generated PowerShell script,
 * or from ElevenLabs TTS, trying the user's own key first and then a server proxy; a synthesized
 * two-strike bell can be prepended. Bracketed emotion tags are translated to English wire tags for
 * ElevenLabs and removed for local speech. The caller thread and the capture callback thread share
 * the recording fields under _recLock, and StartRecording must succeed before
 * StopAndSaveRecordingAsync has anything to save.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

using LordeVio.Audio;
using LordeVio.Projects;

namespace LordeVio.Services
{
    /// <summary>
    /// Reji Programı Stüdyo Servisi:
    /// - NAudio ile WDL resampling kullanan mikrofon kaydı
    /// - Köşeli parantezli duygu etiketleri ([fısıltı], [sıcak], [coşkulu]) ile server-side proxy veya doğrudan ElevenLabs TTS
    /// - Windows sistemindeki yerleşik Erkek/Kadın spiker sesleri
    /// - Anons başına eklenen 2 vuruşlu stüdyo zili
    /// </summary>
    public sealed class StudioVoiceAndRecorderService : IDisposable
    {
        /// <summary>
        /// One static client serves both the proxy and the direct ElevenLabs calls, so the
        /// 60-second timeout applies to every TTS request made here.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// The same model id goes into the direct request body and into the proxy payload.
        /// </summary>
        private const string ElevenLabsModelId = "eleven_v4";
        /// <summary>
        /// Matches one bracketed run that contains no inner brackets, and group 1 is the inner
        /// text. In "[a [b] c]", only "[b]" matches.
        /// </summary>
        private static readonly Regex BracketEmotionTagRegex = new Regex(@"\[([^\[\]]+)\]", RegexOptions.Compiled);
        /// <summary>
        /// Lowercasing with Turkish rules turns "SICAK" into "sıcak" with a dotless ı, which is a
        /// key in the map below. Invariant rules would turn it into "sicak" instead.
        /// </summary>
        private static readonly CultureInfo TurkishCulture = new CultureInfo("tr-TR");
        /// <summary>
        /// Keys are compared with OrdinalIgnoreCase and cover Turkish spellings with and without
        /// diacritics, plus English and Russian spellings. Many keys share one value, and each
        /// value is one of the English tags that is sent to ElevenLabs.
        /// </summary>
        private static readonly Dictionary<string, string> EmotionTagWireMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["sıcak"] = "warmly",
            ["sicak"] = "warmly",
            ["samimi"] = "warmly",
            ["warmly"] = "warmly",
            ["warm"] = "warmly",
            ["тепло"] = "warmly",

            ["sakin"] = "calmly",
            ["huzurlu"] = "calmly",
            ["calmly"] = "calmly",
            ["calm"] = "calmly",
            ["спокойно"] = "calmly",

            ["dramatik"] = "dramatically",
            ["tiyatral"] = "dramatically",
            ["dramatically"] = "dramatically",
            ["dramatic"] = "dramatically",
            ["драматично"] = "dramatically",

            ["fısıltı"] = "whispering",
            ["fisilti"] = "whispering",
            ["fısıldayarak"] = "whispering",
            ["fisildayarak"] = "whispering",
            ["iç ses"] = "whispering",
            ["ic ses"] = "whispering",
            ["whispering"] = "whispering",
            ["whispers"] = "whispering",
            ["whisper"] = "whispering",
            ["шёпотом"] = "whispering",
            ["шепотом"] = "whispering",

            ["coşkulu"] = "excited",
            ["coskulu"] = "excited",
            ["heyecanlı"] = "excited",
            ["heyecanli"] = "excited",
            ["excited"] = "excited",
            ["восторженно"] = "excited",

            ["iç çekiş"] = "sighs",
            ["ic cekis"] = "sighs",
            ["iç çeker"] = "sighs",
            ["ic ceker"] = "sighs",
            ["iç çekerek"] = "sighs",
            ["sighs"] = "sighs",
            ["sigh"] = "sighs",
            ["вздох"] = "sighs",

            ["kızgın"] = "angry",
            ["kizgin"] = "angry",
            ["öfkeli"] = "angry",
            ["ofkeli"] = "angry",
            ["sinirli"] = "angry",
            ["angry"] = "angry",
            ["angrily"] = "angry",
            ["сердито"] = "angry",

            ["üzgün"] = "sad",
            ["uzgun"] = "sad",
            ["hüzünlü"] = "sad",
            ["huzunlu"] = "sad",
            ["sad"] = "sad",
            ["грустно"] = "sad",

            ["gülerek"] = "laughs",
            ["gulerek"] = "laughs",
            ["kahkaha"] = "laughs",
            ["laughs"] = "laughs",
            ["смех"] = "laughs",

            ["ağlayarak"] = "crying",
            ["aglayarak"] = "crying",
            ["crying"] = "crying",
        };
        /// <summary>
        /// Taken both by the public recording methods and by the capture callback, so the stream
        /// and capture fields never change while another thread is writing to them or reading them.
        /// </summary>
        private readonly object _recLock = new object();
        private WasapiCapture? _capture;
        /// <summary>
        /// Holds the captured bytes in the device's native format until stop. It is null whenever
        /// no recording is active.
        /// </summary>
        private MemoryStream? _rawCaptureStream;
        /// <summary>
        /// Kept so the VU meter can decode samples and so the saved bytes can be wrapped back into
        /// a wave stream at stop.
        /// </summary>
        private WaveFormat? _captureFormat;
        /// <summary>
        /// Base time for the elapsed duration reported with each captured buffer.
        /// </summary>
        private DateTime _recordStartedUtc;
        private bool _isRecording;
        private bool _disposed;

        /// <summary>
        /// Read without taking the lock, so a caller can see a value that is just about to change.
        /// </summary>
        public bool IsRecording => _isRecording;
        /// <summary>
        /// Raised on the capture thread with the buffer's peak level, clamped to 0..1. It is also
        /// raised with 0 when capture stops or is cancelled.
        /// </summary>
        public event EventHandler<float>? InputLevelChanged;
        /// <summary>
        /// Raised once per captured buffer, on the capture thread.
        /// </summary>
        public event EventHandler<TimeSpan>? RecordingDurationChanged;

        /// <summary>
        /// Index -1 stands for the system default. Every other index is a position in the
        /// active-capture enumeration taken at call time, and StartRecording enumerates again, so
        /// an index points to the same device only if the device list has not changed in between.
        /// Enumeration errors are swallowed, which leaves a list holding only the default entry.
        /// </summary>
        public static List<AudioInputDeviceItem> GetRecordingDevices()
        {
            // Russian is checked before English, and any other UI language gets the Turkish label.
            string defaultLabel = LocalizationService.Instance.IsRussian 
                ? "🎙️ Микрофон по умолчанию" 
                : (LocalizationService.Instance.IsEnglish ? "🎙️ Default System Microphone" : "🎙️ Varsayılan Sistem Mikrofonu");

            // The default entry carries index -1 and an empty device ID.
            var items = new List<AudioInputDeviceItem> { new AudioInputDeviceItem(-1, defaultLabel, "") };

            try
            {
                using var enumerator = new MMDeviceEnumerator();
                var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToList();
                for (int i = 0; i < devices.Count; i++)
                {
                    items.Add(new AudioInputDeviceItem(i, "🎙️ " + devices[i].FriendlyName, devices[i].ID));
                }
            }
            catch { }

            return items;
        }

        /// <summary>
        /// Aktif arayüz dilini ElevenLabs için standart ISO 639-1 dil koduna çevirir.
        /// </summary>
        public static string ResolveActiveLanguageCode()
        {
            // A null code becomes "tr". For example, "en-US" gives "en", "ru-RU" gives "ru", and
            // anything else, such as "de", falls back to "tr".
            string lang = (LocalizationService.Instance.CurrentLanguageCode ?? "tr").Trim().ToLowerInvariant();
            if (lang.StartsWith("ru")) return "ru";
            if (lang.StartsWith("en")) return "en";
            return "tr";
        }

        #region Mikrofon Kaydı (WDL Resampling)

        /// <summary>
        /// Ham ses verisini doğrudan diske kaydetmek yerine bellekte stream olarak yakalar.
        /// Daha sonra NAudio.Wave.WdlResamplingSampleProvider kullanarak
        /// 44.1 kHz, 16-bit Stereo WAV'a dönüştürür.
        /// </summary>
        public bool StartRecording(int deviceIndex, out string errorMessage)
        {
            // If already recording, the method returns true without changes and ignores the new
            // deviceIndex.
            errorMessage = string.Empty;
            lock (_recLock)
            {
                if (_isRecording) return true;
                try
                {
                    using var enumerator = new MMDeviceEnumerator();
                    MMDevice? device = null;

                    // A negative or out-of-range index leaves device null, which selects the
                    // default endpoint below.
                    if (deviceIndex >= 0)
                    {
                        var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToList();
                        if (deviceIndex < devices.Count)
                            device = devices[deviceIndex];
                    }

                    // Otomatik varsayılan mikrofon kurtarma sistemi
                    if (device == null)
                        device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications);

                    if (device == null)
                    {
                        errorMessage = "Takılı veya aktif bir kayıt mikrofonu bulunamadı.";
                        return false;
                    }

                    _capture = new WasapiCapture(device);
                    // The capture format is stored as the device delivers it, and no conversion is
                    // requested at capture time.
                    _captureFormat = _capture.WaveFormat;

                    // The initial capacity of 1 MB is only a starting size, and the stream grows
                    // as buffers arrive.
                    _rawCaptureStream = new MemoryStream(1024 * 1024); // 1MB Init capacity
                    _recordStartedUtc = DateTime.UtcNow;

                    // The handlers are attached before capture starts, so the first buffer is not
                    // missed.
                    _capture.DataAvailable += OnCaptureDataAvailable;
                    _capture.RecordingStopped += OnCaptureStopped;

                    _capture.StartRecording();
                    // The flag is set only after StartRecording returns. If it throws, the catch
                    // below releases the half-built capture.
                    _isRecording = true;

                    return true;
                }
                catch (Exception ex)
                {
                    // The lock is already held here, as CleanupCaptureUnsafe requires.
                    CleanupCaptureUnsafe();
                    errorMessage = "Mikrofon başlatılamadı: " + ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs on the capture thread for each buffer. It appends the bytes, then computes a peak
        /// level outside the lock.
        /// </summary>
        private void OnCaptureDataAvailable(object? sender, WaveInEventArgs e)
        {
            if (e.BytesRecorded <= 0) return;

            // Locking keeps this write from racing with the ToArray in StopAndSaveRecordingAsync
            // and with cleanup. The ?. covers a buffer that arrives after cleanup has nulled the
            // stream.
            lock (_recLock)
            {
                _rawCaptureStream?.Write(e.Buffer, 0, e.BytesRecorded);
            }

            // VU Meter
            float maxVal = 0f;
            // A local copy is used because the meter runs outside the lock.
            var fmt = _captureFormat;
            if (fmt != null)
            {
                // For 32-bit float, every 4 bytes is one sample, and channels are interleaved, so
                // the peak is taken across all channels together.
                if (fmt.Encoding == WaveFormatEncoding.IeeeFloat && fmt.BitsPerSample == 32)
                {
                    for (int i = 0; i + 3 < e.BytesRecorded; i += 4)
                    {
                        float sample = Math.Abs(BitConverter.ToSingle(e.Buffer, i));
                        if (sample > maxVal) maxVal = sample;
                    }
                }
                else if (fmt.BitsPerSample == 16)
                {
                    // For 16-bit PCM, dividing by 32768 maps -32768 to 1.0 and 16384 to 0.5. Any
                    // other format, such as 24-bit, leaves the level at 0.
                    for (int i = 0; i + 1 < e.BytesRecorded; i += 2)
                    {
                        float sample = Math.Abs(BitConverter.ToInt16(e.Buffer, i) / 32768f);
                        if (sample > maxVal) maxVal = sample;
                    }
                }
            }

            // Float samples can exceed 1.0, so the level is clamped before it is reported.
            InputLevelChanged?.Invoke(this, Math.Clamp(maxVal, 0f, 1f));
            RecordingDurationChanged?.Invoke(this, DateTime.UtcNow - _recordStartedUtc);
        }

        /// <summary>
        /// Drops the meter to zero once the device reports that capture has stopped.
        /// </summary>
        private void OnCaptureStopped(object? sender, StoppedEventArgs e)
        {
            InputLevelChanged?.Invoke(this, 0f);
        }

        /// <summary>
        /// Returns null when nothing is being recorded or fewer than 1024 bytes were captured.
        /// Otherwise it returns the path of the saved WAV. Conversion errors are not caught here
        /// and surface through the returned task.
        /// </summary>
        public async Task<string?> StopAndSaveRecordingAsync(string recordingTitle, bool autoTrimSilence)
        {
            byte[] rawBytes;
            WaveFormat format;

            lock (_recLock)
            {
                if (!_isRecording || _capture == null || _rawCaptureStream == null || _captureFormat == null)
                    return null;

                // Errors from stopping are ignored. The bytes buffered so far are taken, and
                // cleanup detaches the handlers, so any later buffer never reaches the stream.
                try { _capture.StopRecording(); } catch { }

                // A copy is taken so the stream can be disposed while the lock is still held,
                // before conversion starts.
                rawBytes = _rawCaptureStream.ToArray();
                format = _captureFormat;
                CleanupCaptureUnsafe();
            }

            // For example, at 48 kHz stereo float (384000 bytes per second), 1024 bytes is about
            // 2.7 ms of audio.
            if (rawBytes.Length < 1024) return null;

            return await Task.Run(() =>
            {
                string recFolder = LibraryCatalogService.GetRecordingsArchiveFolder();
                // A blank title becomes "Ses_Kaydi". The local timestamp keeps names distinct from
                // one second to the next, and the temp file gets a GUID so parallel saves do not
                // collide.
                string baseName = ProjectService.SanitizeFileName(string.IsNullOrWhiteSpace(recordingTitle) ? "Ses_Kaydi" : recordingTitle);
                string outPath = Path.Combine(recFolder, $"{baseName}_{DateTime.Now:yyyyMMdd_HHmmss}.wav");
                string tempRawWav = Path.Combine(Path.GetTempPath(), "plato_rec_raw_" + Guid.NewGuid().ToString("N") + ".wav");

                try
                {
                    // 1. Ham stream'i RawSourceWaveStream üzerinden sampla:
                    using (var memStream = new MemoryStream(rawBytes))
                    using (var rawReader = new RawSourceWaveStream(memStream, format))
                    {
                        // Converts the raw bytes to float samples, whatever the capture encoding
                        // was, so the providers below all work in float.
                        ISampleProvider chain = rawReader.ToSampleProvider();

                        // Mono - Stereo Dönüşümü
                        if (chain.WaveFormat.Channels == 1)
                        {
                            // Only mono is widened, by copying it to both channels. Sources with
                            // more than two channels pass through unchanged.
                            chain = new MonoToStereoSampleProvider(chain);
                        }

                        // WDL Resampling (44100 Hz)
                        if (chain.WaveFormat.SampleRate != 44100)
                        {
                            // Resampling is added only when the rate differs from 44100.
                            chain = new WdlResamplingSampleProvider(chain, 44100);
                        }

                        // 16-bit PCM Stereo WAV kaydı
                        WaveFileWriter.CreateWaveFile16(tempRawWav, chain);
                    }

                    // 2. Sessizlik Kırpma (Trim) ve Final Kayıt
                    if (autoTrimSilence)
                    {
                        // Reads the temp file and writes either a trimmed copy or an exact copy to
                        // outPath.
                        TrimWavSilenceToFile(tempRawWav, outPath);
                    }
                    else
                    {
                        File.Copy(tempRawWav, outPath, true);
                    }

                    // Returns null if the final file was not produced.
                    return File.Exists(outPath) ? outPath : null;
                }
                finally
                {
                    // The temp file is removed on both success and failure, and delete errors are
                    // ignored.
                    try { if (File.Exists(tempRawWav)) File.Delete(tempRawWav); } catch { }
                }
            }).ConfigureAwait(false);
        }

        private static void TrimWavSilenceToFile(string inputWav, string outputWav)
        {
            // -44 is the threshold handed to AudioAnalyzer, in the dB scale it uses.
            var bounds = AudioAnalyzer.AnalyzeSilenceBounds(inputWav, -44.0);
            // AudioAnalyzer reports an end of 0 when the sound runs to the end of the file. The
            // span check and the cut below measure to the real end.
            if (!bounds.FoundTrailingSilence)
            {
                using var probe = new AudioFileReader(inputWav);
                bounds = bounds with { EndSeconds = probe.TotalTime.TotalSeconds };
            }
            // The file is copied unchanged when no silence was found at either edge, or when 0.15
            // s or less would remain. For example, start 0.50 and end 0.60 gives 0.60 <= 0.65, so
            // the file is copied.
            if (!(bounds.FoundLeadingSilence || bounds.FoundTrailingSilence) || bounds.EndSeconds <= bounds.StartSeconds + 0.15)
            {
                File.Copy(inputWav, outputWav, true);
                return;
            }

            using (var reader = new AudioFileReader(inputWav))
            {
                // Keeps 40 ms before the detected start and 40 ms after the detected end, with at
                // least 0.20 s taken. For example, start 1.00 and end 3.50 gives a skip of 0.96 s
                // and a take of 2.58 s. A start below 0.04 skips nothing.
                var cut = new OffsetSampleProvider(reader)
                {
                    SkipOver = TimeSpan.FromSeconds(Math.Max(0.0, bounds.StartSeconds - 0.04)),
                    Take = TimeSpan.FromSeconds(Math.Max(0.20, bounds.EndSeconds - bounds.StartSeconds + 0.08))
                };
                // AudioFileReader yields float samples, and they are written back as 16-bit PCM.
                WaveFileWriter.CreateWaveFile16(outputWav, cut);
            }
        }

        /// <summary>
        /// Discards the captured audio without saving it. When nothing is recording, it only resets
        /// the fields and the meter.
        /// </summary>
        public void CancelRecording()
        {
            lock (_recLock)
            {
                if (_capture != null)
                {
                    try { _capture.StopRecording(); } catch { }
                }
                CleanupCaptureUnsafe();
            }
            // Raised outside the lock, so a UI handler does not run while the lock is held.
            InputLevelChanged?.Invoke(this, 0f);
        }

        /// <summary>
        /// The caller must hold _recLock. The handlers are removed before Dispose so that no
        /// DataAvailable or RecordingStopped reaches this instance afterwards. Dispose joins the
        /// capture thread, which may be waiting for _recLock in OnCaptureDataAvailable, so it runs
        /// off the lock on the thread pool.
        /// </summary>
        private void CleanupCaptureUnsafe()
        {
            // The flag is cleared first, so IsRecording reads false from the start of teardown.
            _isRecording = false;
            if (_capture != null)
            {
                var capture = _capture;
                capture.DataAvailable -= OnCaptureDataAvailable;
                capture.RecordingStopped -= OnCaptureStopped;
                // The local copy lets the background dispose proceed after the field is nulled
                // below.
                Task.Run(() => { try { capture.Dispose(); } catch { } });
                _capture = null;
            }

            // Disposing the stream drops the captured bytes, so anyone who needs them must take a
            // copy beforehand, as StopAndSaveRecordingAsync does.
            try { _rawCaptureStream?.Dispose(); } catch { }
            _rawCaptureStream = null;
        }

        #endregion

        #region ElevenLabs API Doğrulaması

        /// <summary>
        /// Checks the key by synthesizing the short phrase "Ok." with a fixed voice id.
        /// CallDirectElevenLabsTtsAsync only returns bytes when there are more than 256, so the
        /// 200-byte test passes whenever audio comes back. The key is not stored here.
        /// </summary>
        public async Task<(bool success, string feedback)> VerifyPersonalElevenLabsApiKeyAsync(string apiKey)
        {
            var key = (apiKey ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(key))
                return (false, "Lütfen geçerli bir ElevenLabs API anahtarı girin.");

            var (mp3, err) = await CallDirectElevenLabsTtsAsync("Ok.", "a7szPDUwPb1k04sfgVRx", "tr", key).ConfigureAwait(false);
            if (mp3 != null && mp3.Length > 200)
                return (true, "✅ ElevenLabs API anahtarı doğrulandı! [ElevenLabs] spikerleri aktif edildi.");
            return (false, "❌ API anahtarı doğrulanamadı (" + (err ?? "Geçersiz anahtar") + ").");
        }

        #endregion

        #region TTS Tag Wire Translation

        /// <summary>
        /// Anons metnindeki köşeli parantezli duygu işaretleyicilerini ([fısıltı], [sıcak], [coşkulu], [sakin]...)
        /// ElevenLabs'in anladığı İngilizce etiketlere (Wire Tags) çevirir.
        /// Tanınmayan etiketler olduğu gibi bırakılır.
        /// </summary>
        public static string TranslateEmotionTagsForElevenLabs(string text)
        {
            // Null or whitespace input gives an empty string.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            return BracketEmotionTagRegex.Replace(text, match =>
            {
                // The inner text is trimmed, so "[ sıcak ]" is still recognized. A tag holding
                // only spaces trims to empty and is kept as written.
                string tagVal = match.Groups[1].Value.Trim();
                if (string.IsNullOrEmpty(tagVal)) return match.Value;

                // Turkish lowercasing is tried first. For example, "FISILTI" becomes "fısıltı", a
                // key that maps to "whispering".
                string normalized = tagVal.ToLower(TurkishCulture);

                // 1. DOĞRUDAN MAP LOOKUP DENEMESİ
                if (EmotionTagWireMap.TryGetValue(normalized, out var wireTag))
                    return $"[{wireTag}]";

                // 2. İNVARIANT NORMALİZASYON FALLBACK'İ
                string invariantNormalized = tagVal.ToLowerInvariant();
                // If the Turkish form is not a key, the invariant lowercase form is tried, for
                // example "fisilti".
                if (EmotionTagWireMap.TryGetValue(invariantNormalized, out wireTag))
                    return $"[{wireTag}]";

                // 3. EŞLEŞMEDİĞİ TAKTİRDE ETİKETİ OLDUĞU GİBİ BIRAK
                return match.Value;
            }).Trim();
        }

        /// <summary>
        /// Yerel sistem spikeri ile okumada köşeli parantez etiketlerinin (örn. "[fısıltı]")
        /// sesli okunarak kelime tekrarı (fısıltı, fısıltı...) üretmesini engeller.
        /// </summary>
        public static string StripEmotionTagsForLocalSpeech(string text)
        {
            // Null or whitespace input gives an empty string.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            // Every bracketed run is removed, recognized or not, and is replaced by a space so
            // that neighbouring words do not join.
            string noTags = BracketEmotionTagRegex.Replace(text, " ");
            // Collapses any run of two or more whitespace characters to one space. For example,
            // "Merhaba [fısıltı] dünya" becomes "Merhaba dünya".
            return Regex.Replace(noTags, @"\s{2,}", " ").Trim();
        }

        #endregion

        #region Anons Dalga Üretimi (TTS)

        /// <summary>
        /// Anonsu ElevenLabs Spikeri (İnsan) veya Yerel Sistem Spikeri ile üreterek MP3/WAV kaydeder.
        /// Önemli: voiceId "local_" ile başlıyorsa ("local_male" veya "local_female"), her zaman Windows Local TTS ile üretilir.
        /// </summary>
        public async Task<(string? savedAudioPath, string generatedEngineLabel, string? errorMsg)> GenerateTtsAnnouncementAsync(string text, string voiceId, bool prependTheaterGong, string? verifiedUserApiKey, string? titleHint = null)
        {
            // Null text is treated as empty.
            string rawInputText = (text ?? string.Empty).Trim();
            // Emptiness is judged on the tag-stripped text, so input made only of tags is
            // rejected.
            string localCleanText = StripEmotionTagsForLocalSpeech(rawInputText);
            if (string.IsNullOrWhiteSpace(localCleanText)) return (null, "", "Lütfen seslendirilecek anons metnini yazın.");

            string elevenLabsWireText = TranslateEmotionTagsForElevenLabs(rawInputText);
            // A blank voice id falls back to the local male voice.
            string selectedVoice = string.IsNullOrWhiteSpace(voiceId) ? "local_male" : voiceId.Trim();
            string langCode = ResolveActiveLanguageCode();

            string outDir = LibraryCatalogService.GetAiGeneratedArchiveFolder();
            // The file name comes from titleHint if it is given, otherwise from the first 28
            // characters of the cleaned text.
            string baseName = ProjectService.SanitizeFileName(!string.IsNullOrWhiteSpace(titleHint) ? titleHint : (localCleanText.Length > 28 ? localCleanText.Substring(0, 28) : localCleanText));
            string localWav;

            // A) YEREL SİSTEM SPİKERİ SEÇİLMİŞSE DOĞRUDAN SİSTEMDEN ÜRET
            if (selectedVoice.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
            {
                bool preferFemale = selectedVoice.Equals("local_female", StringComparison.OrdinalIgnoreCase);
                localWav = Path.Combine(outDir, "YerelAnons_" + baseName + "_" + DateTime.Now.ToString("HHmmss") + ".wav");

                // Local speech gets the text with its tags removed, not the translated wire text.
                bool localOk = await SynthesizeLocalSystemSpeechWavAsync(localCleanText, langCode, preferFemale, localWav).ConfigureAwait(false);
                if (!localOk || !File.Exists(localWav)) return (null, "", "Yerel sistem seslendirme motoru yanıt vermedi.");

                string localLabel = preferFemale ? "[YEREL] Kadın Spiker" : "[YEREL] Erkek Spiker";

                if (prependTheaterGong)
                {
                    string gongWav = Path.Combine(outDir, "Gonglu_Yerel_" + baseName + "_" + DateTime.Now.ToString("HHmmss") + ".wav");
                    // If adding the gong fails, the plain file without the gong is returned
                    // instead.
                    if (PrependTheaterGongToAudio(localWav, gongWav))
                    {
                        // The file without the gong is deleted only once the version with the gong
                        // exists.
                        try { File.Delete(localWav); } catch { }
                        return (gongWav, localLabel + " + 🔔 Gong", null);
                    }
                }

                return (localWav, localLabel, null);
            }

            // B) İNSAN SESİ (ELEVENLABS) SPİKERİ SEÇİLMİŞSE İLGİLİ MOTORDAN ÜRET

            // 1. Öncelikli: Kullanıcının girmiş olduğu kendi Personal ElevenLabs anahtarı [BYOK]
            byte[]? mp3Bytes = null;
            string engineLabel = "";
            string? lastError = null;

            // The user's own key is tried first, and its error is kept if it fails.
            if (!string.IsNullOrWhiteSpace(verifiedUserApiKey))
            {
                var directRes = await CallDirectElevenLabsTtsAsync(elevenLabsWireText, selectedVoice, langCode, verifiedUserApiKey!.Trim()).ConfigureAwait(false);
                if (directRes.mp3 != null)
                {
                    mp3Bytes = directRes.mp3;
                    engineLabel = "[ElevenLabs] Spiker";
                }
                else lastError = directRes.err;
            }

            // 2. İkincil: Proxy gateway üzerinden server ElevenLabs quota
            if (mp3Bytes == null && TelemetryService.IsDeviceServerAiAuthorized)
            {
                var payload = new Dictionary<string, object?>
                {
                    ["deviceId"] = TelemetryService.GetOrCreateDeviceId(),
                    ["text"] = elevenLabsWireText,
                    ["voiceId"] = selectedVoice,
                    ["modelId"] = ElevenLabsModelId,
                    ["languageCode"] = langCode
                };

                var proxyRes = await CallServerProxyTtsAsync(payload).ConfigureAwait(false);
                if (proxyRes.mp3 != null)
                {
                    mp3Bytes = proxyRes.mp3;
                    engineLabel = "[ElevenLabs] Spiker";
                }
                else if (string.IsNullOrWhiteSpace(lastError)) lastError = proxyRes.err;
            }

            // Eğer Elevenlabs MP3 buldu ise kaydet ve gong ver
            if (mp3Bytes != null && mp3Bytes.Length > 256)
            {
                // The response bytes are MP3, so this file has an .mp3 extension even though the
                // variable is named localWav.
                localWav = Path.Combine(outDir, "Anons_" + baseName + "_" + DateTime.Now.ToString("HHmmss") + ".mp3");
                await File.WriteAllBytesAsync(localWav, mp3Bytes).ConfigureAwait(false);

                if (prependTheaterGong)
                {
                    string gongWav = Path.Combine(outDir, "Gonglu_Anons_" + baseName + "_" + DateTime.Now.ToString("HHmmss") + ".wav");
                    // AudioFileReader decodes the MP3, and the file with the gong is written as
                    // WAV.
                    if (PrependTheaterGongToAudio(localWav, gongWav))
                    {
                        try { File.Delete(localWav); } catch { }
                        return (gongWav, engineLabel + " + 🔔 Gong", null);
                    }
                }

                return (localWav, engineLabel, null);
            }

            // Hiçbiri başarılı değil ise açıklayıcı hata döndür
            return (null, "", lastError ?? "ElevenLabs bağlantısı kurulamadı. Listeden [YEREL] spiker seçerek çevrimdışı üretebilirsiniz.");
        }

        /// <summary>
        /// Success requires a 2xx status, more than 256 bytes, and a media type containing "audio".
        /// Otherwise the method tries to read a JSON "error" string and then falls back to the
        /// status code. Transport exceptions return their message.
        /// </summary>
        private static async Task<(byte[]? mp3, string? err)> CallServerProxyTtsAsync(Dictionary<string, object?> body)
        {
            try
            {
                // The device id is sent both in the query string and inside the JSON body.
                string endpoint = ServerAddress.Resolve("https://www.regie-library.example/rejiprogrami/kutuphane/api.php?action=tts&deviceId=" + Uri.EscapeDataString(TelemetryService.GetOrCreateDeviceId()));
                string jsonPayload = JsonSerializer.Serialize(body);
                using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                using var resp = await Http.PostAsync(endpoint, content).ConfigureAwait(false);
                var respBytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                if (resp.IsSuccessStatusCode && respBytes.Length > 256)
                {
                    var contentType = resp.Content.Headers.ContentType?.MediaType ?? "";
                    if (contentType.Contains("audio"))
                        return (respBytes, null);
                }

                string respText = Encoding.UTF8.GetString(respBytes);
                try
                {
                    // If the body is not JSON, or "error" is not a string, the exception is
                    // swallowed and the status-code message is used.
                    using var doc = JsonDocument.Parse(respText);
                    if (doc.RootElement.TryGetProperty("error", out var errEl))
                        return (null, errEl.GetString());
                }
                catch { }

                return (null, $"Sunucu yanıtı ({(int)resp.StatusCode})");
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Posts to the voice's text-to-speech endpoint, asking for 44.1 kHz 128 kbps MP3 and
        /// sending the key in the xi-api-key header. Success needs a 2xx status and more than 256
        /// bytes, and the content type is not checked.
        /// </summary>
        private static async Task<(byte[]? mp3, string? err)> CallDirectElevenLabsTtsAsync(string text, string voiceId, string languageCode, string apiKey)
        {
            try
            {
                string endpoint = ServerAddress.Resolve("https://api.elevenlabs.io/v1/text-to-speech/" + Uri.EscapeDataString(voiceId) + "?output_format=mp3_44100_128");
                var payload = new
                {
                    text = text,
                    model_id = ElevenLabsModelId,
                    language_code = string.IsNullOrWhiteSpace(languageCode) ? "tr" : languageCode,
                    voice_settings = new
                    {
                        stability = 0.55,
                        similarity_boost = 0.8,
                        style = 0.1,
                        use_speaker_boost = true
                    }
                };

                using var req = new HttpRequestMessage(HttpMethod.Post, endpoint);
                req.Headers.Add("xi-api-key", apiKey);
                req.Headers.Add("Accept", "audio/mpeg");
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");

                using var resp = await Http.SendAsync(req).ConfigureAwait(false);
                var respBytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (resp.IsSuccessStatusCode && respBytes.Length > 256)
                    return (respBytes, null);

                return (null, $"HTTP {(int)resp.StatusCode}");
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Stüdyo anonsu için gong vuruşu (Bölüm içi paydos/başlangıç etkinlikleri için 2-vuruşlu zil).
        /// </summary>
        public static void WriteClassicTheaterGongWav(string outputPath)
        {
            const int sr = 44100;
            double durationSec = 2.8;
            // 44100 × 2.8 gives 123480 mono samples, all starting at zero.
            var bellBuffer = new short[(int)(sr * durationSec)];

            // 2 vuruşlu zil frekans dağılımları
            AddBellChime(bellBuffer, sr, startSec: 0.05, durationSec: 1.35, fundamentalHz: 783.99, gain: 0.55);
            // The second strike starts at 0.92 s, before the first one ends at 1.40 s, so the two
            // are summed over that overlap. The second strike ends at 2.72 s, inside the 2.8 s
            // buffer.
            AddBellChime(bellBuffer, sr, startSec: 0.92, durationSec: 1.80, fundamentalHz: 659.25, gain: 0.58);

            // Written as mono 16-bit at 44.1 kHz, so PrependTheaterGongToAudio widens it to
            // stereo.
            using var writer = new WaveFileWriter(outputPath, new WaveFormat(sr, 16, 1));
            writer.WriteSamples(bellBuffer, 0, bellBuffer.Length);
        }

        /// <summary>
        /// Adds one strike onto the buffer: three partials at 1×, 2× and 3.01× the fundamental,
        /// where the higher partials are quieter and die faster. The loop stops at the buffer's
        /// end, so a strike that runs past it is cut off.
        /// </summary>
        private static void AddBellChime(short[] buffer, int sr, double startSec, double durationSec, double fundamentalHz, double gain)
        {
            int startIdx = (int)(startSec * sr);
            int sampleCount = (int)(durationSec * sr);
            for (int i = 0; i < sampleCount && startIdx + i < buffer.Length; i++)
            {
                double t = (double)i / sr;
                // A linear fade-in over 8 ms, about 353 samples at 44.1 kHz, ramps the strike from
                // 0 to 1.
                double attack = t < 0.008 ? (t / 0.008) : 1.0;
                // Decay rates are 2.4, 4.8 and 8 per second. After one second, the fundamental is
                // at e^-2.4, about 0.09.
                double decay1 = Math.Exp(-t * 2.40);
                double decay2 = Math.Exp(-t * 4.80);
                double decay3 = Math.Exp(-t * 8.00);

                // The partial weights 0.65, 0.24 and 0.11 sum to 1.0, so a single strike peaks
                // near gain × 30000. With gain 0.58, that is about 17400.
                double val = Math.Sin(2 * Math.PI * fundamentalHz * t) * 0.65 * decay1
                           + Math.Sin(2 * Math.PI * (fundamentalHz * 2.0) * t) * 0.24 * decay2
                           + Math.Sin(2 * Math.PI * (fundamentalHz * 3.01) * t) * 0.11 * decay3;

                // Existing samples are read back divided by 32768 but written multiplied by 30000,
                // so the earlier strike is scaled by about 0.92 wherever strikes overlap. For
                // example, 16384 becomes 15000 before the new strike is added.
                var existing = buffer[startIdx + i] / 32768.0;
                var blended = existing + (val * attack * gain);
                // Clamping keeps overlapping strikes from wrapping around the 16-bit range.
                buffer[startIdx + i] = (short)Math.Clamp(blended * 30000, short.MinValue, short.MaxValue);
            }
        }

        /// <summary>
        /// Builds the gong in a temp file, brings both the gong and the speech to stereo 44.1 kHz,
        /// and writes the gong, then 180 ms of silence, then the speech as 16-bit WAV. Any
        /// exception returns false, and the temp gong file is always removed.
        /// </summary>
        public static bool PrependTheaterGongToAudio(string speechAudioPath, string outputWavPath)
        {
            string tempGong = Path.Combine(Path.GetTempPath(), "plato_gong_" + Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                WriteClassicTheaterGongWav(tempGong);

                using var gongReader = new AudioFileReader(tempGong);
                using var voiceReader = new AudioFileReader(speechAudioPath);

                ISampleProvider gongStereo = gongReader.WaveFormat.Channels == 1 ? new MonoToStereoSampleProvider(gongReader) : gongReader;
                if (gongStereo.WaveFormat.SampleRate != 44100) gongStereo = new WdlResamplingSampleProvider(gongStereo, 44100);

                // Speech with more than two channels stays as it is. If the two formats still
                // differ after this, NAudio's concatenation rejects them and the method returns
                // false.
                ISampleProvider voiceStereo = voiceReader.WaveFormat.Channels == 1 ? new MonoToStereoSampleProvider(voiceReader) : voiceReader;
                if (voiceStereo.WaveFormat.SampleRate != 44100) voiceStereo = new WdlResamplingSampleProvider(voiceStereo, 44100);

                // 180ms sessizlik ekleyerek gongu anonsla birleştir
                var concatenated = gongStereo.FollowedBy(TimeSpan.FromMilliseconds(180), voiceStereo);
                WaveFileWriter.CreateWaveFile16(outputWavPath, concatenated);
                return File.Exists(outputWavPath);
            }
            catch { return false; }
            finally
            {
                try { if (File.Exists(tempGong)) File.Delete(tempGong); } catch { }
            }
        }

        /// <summary>
        /// Yerel Windows Spikerlerini (Erkek/Kadın) kullanarak PowerShell üzerinden (Windows.Media veya System.Speech) WAV oluşturur.
        /// </summary>
        private static async Task<bool> SynthesizeLocalSystemSpeechWavAsync(string text, string langCode, bool preferFemale, string outputWavPath)
        {
            // The text goes through a UTF-8 temp file rather than being embedded in the script, so
            // its quotes and non-ASCII characters do not have to be escaped as PowerShell source.
            string tempTextFile = Path.Combine(Path.GetTempPath(), "plato_tts_" + Guid.NewGuid().ToString("N") + ".txt");
            string tempPsFile = Path.Combine(Path.GetTempPath(), "plato_tts_" + Guid.NewGuid().ToString("N") + ".ps1");

            try
            {
                await File.WriteAllTextAsync(tempTextFile, text, Encoding.UTF8).ConfigureAwait(false);

                // The culture name is used in the SSML only when no voice could be chosen.
                string safeLang = langCode switch
                {
                    "ru" => "ru-RU",
                    "en" => "en-US",
                    _ => "tr-TR"
                };

                string targetGender = preferFemale ? "Female" : "Male";
                // The pitch shift is applied only when no voice of the requested gender exists, to
                // bring the fallback voice closer to that gender.
                string prosodyPitch = preferFemale ? "+22%" : "-4%";

                // Braces are doubled because this is an interpolated string, and paths are
                // single-quoted with ' doubled, which is how PowerShell escapes single-quoted
                // strings. The WinRT synthesizer filters voices by a language prefix such as
                // "tr*", falling back to all voices, then prefers a gender match. It speaks
                // XML-escaped SSML at rate -4% and waits on the WinRT calls through a reflected
                // AsTask. On any error, the catch block uses System.Speech with its default voice
                // instead, with no gender choice.
                string psScript = $@"
$ErrorActionPreference = 'Stop'
$rawText = [System.IO.File]::ReadAllText('{tempTextFile.Replace("'", "''")}', [System.Text.Encoding]::UTF8)
$outWav = '{outputWavPath.Replace("'", "''")}'

try {{
    Add-Type -AssemblyName System.Runtime.WindowsRuntime
    $asTaskGen = ([System.WindowsRuntimeSystemExtensions].GetMethods() | Where-Object {{ $_.Name -eq 'AsTask' -and $_.GetParameters().Count -eq 1 -and $_.GetParameters()[0].ParameterType.Name -eq 'IAsyncOperation`1' }})[0]
    function AwaitResult($op, $t) {{
        $m = $asTaskGen.MakeGenericMethod($t)
        $nt = $m.Invoke($null, @($op))
        $nt.Wait(-1) | Out-Null
        return $nt.Result
    }}

    $null = [Windows.Media.SpeechSynthesis.SpeechSynthesizer, Windows.Media.SpeechSynthesis, ContentType=WindowsRuntime]
    $null = [Windows.Storage.Streams.DataReader, Windows.Storage.Streams, ContentType=WindowsRuntime]

    $synth = New-Object Windows.Media.SpeechSynthesis.SpeechSynthesizer
    $all = [Windows.Media.SpeechSynthesis.SpeechSynthesizer]::AllVoices
    $langVoices = @($all | Where-Object {{ $_.Language -like '{langCode}*' }})
    if ($langVoices.Count -eq 0) {{ $langVoices = @($all) }}

    $exactGender = $langVoices | Where-Object {{ $_.Gender.ToString() -eq '{targetGender}' }} | Select-Object -First 1
    $pitchAttr = '0%'
    if ($exactGender) {{
        $synth.Voice = $exactGender
    }} elseif ($langVoices.Count -gt 0) {{
        $synth.Voice = $langVoices[0]
        $pitchAttr = '{prosodyPitch}'
    }}

    $escapedXml = [System.Security.SecurityElement]::Escape($rawText)
    $vLang = if ($synth.Voice) {{ $synth.Voice.Language }} else {{ '{safeLang}' }}
    $ssml = ""<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='$vLang'><prosody pitch='$pitchAttr' rate='-4%'>$escapedXml</prosody></speak>""

    $stream = AwaitResult ($synth.SynthesizeSsmlToStreamAsync($ssml)) ([Windows.Media.SpeechSynthesis.SpeechSynthesisStream])
    $sz = [uint32]$stream.Size
    $dr = New-Object Windows.Storage.Streams.DataReader($stream.GetInputStreamAt(0))
    $null = AwaitResult ($dr.LoadAsync($sz)) ([uint32])

    $bytes = New-Object byte[] $sz
    $dr.ReadBytes($bytes)
    [System.IO.File]::WriteAllBytes($outWav, $bytes)

    $dr.Dispose()
    $stream.Dispose()
    $synth.Dispose()
}} catch {{
    Add-Type -AssemblyName System.Speech
    $s = New-Object System.Speech.Synthesis.SpeechSynthesizer
    $s.Rate = -1
    $s.SetOutputToWaveFile($outWav)
    $s.Speak($rawText)
    $s.Dispose()
}}
";
                // The script is written to its own temp file and run with -File.
                await File.WriteAllTextAsync(tempPsFile, psScript, Encoding.UTF8).ConfigureAwait(false);

                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + tempPsFile + "\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                using var proc = new Process { StartInfo = psi };
                proc.Start();
                // The exit code is not read. The output file alone decides success.
                await proc.WaitForExitAsync().ConfigureAwait(false);

                // A file of 512 bytes or fewer, such as a bare 44-byte WAV header, counts as
                // failure.
                return File.Exists(outputWavPath) && new FileInfo(outputWavPath).Length > 512;
            }
            catch { return false; }
            finally
            {
                // Both temp files are removed on every path, and delete errors are ignored.
                try { if (File.Exists(tempTextFile)) File.Delete(tempTextFile); } catch { }
                try { if (File.Exists(tempPsFile)) File.Delete(tempPsFile); } catch { }
            }
        }

        #endregion

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_disposed) return;
            _disposed = true;
            // Stops any active capture and discards its unsaved audio, the same way
            // CancelRecording does.
            lock (_recLock) { CleanupCaptureUnsafe(); }
        }
    }
}
