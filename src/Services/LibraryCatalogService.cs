/*
 * Builds the sound, show and voice catalog for the library screens by merging three sources: a
 * fixed starter sound list, an online catalog fetched over HTTP, and audio files found in the
 * local sound archive folder. GetBuiltInStarterSoundCatalog first makes sure three synthesized WAV
 * files exist, then marks which starter entries already have a file on disk.
 * FetchUnifiedCatalogAsync starts from that list, overlays server metadata matched by sound Id,
 * and then appends archive files no entry claims. EnsureSoundDownloadedAsync later turns one entry
 * into a local path, trying an existing file, then an embedded resource, then an HTTP download.
 * Most file and network failures are swallowed, so callers get partial or default results rather
 * than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using LordeVio.Projects;

namespace LordeVio.Services;

/// <summary>
/// Instances hold no state of their own; the only shared state is the two static fields below and
/// the static TelemetryService properties written during a catalog fetch.
/// </summary>
public sealed class LibraryCatalogService
{
    /// <summary>
    /// One client is shared by the catalog request and every sound download, so the 25-second
    /// timeout applies to each of them.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(25) };
    /// <summary>
    /// Case-insensitive binding lets camelCase or lowercase keys in the server's JSON fill the
    /// PascalCase DTO properties.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };

    // Centralized catalog provider endpoint
    public const string CloudCatalogApiUrl = "https://www.lordevio.example/rejiprogrami/kutuphane/api.php";

    /// <summary>
    /// Kullanıcı dokümantasyon klasöründeki dinamik Ses Arşivi dizinini döndürür.
    /// </summary>
    public static string GetSoundsArchiveFolder()
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GalnoVan Kütüphane", "Sesler");
        // CreateDirectory does nothing if the folder already exists, so it is safe to call on
        // every lookup; any error is ignored and the path is returned anyway, leaving later file
        // operations to fail on their own.
        try { Directory.CreateDirectory(root); } catch { }
        return root;
    }

    public static string GetRecordingsArchiveFolder()
    {
        // Same pattern as the sounds folder: build the path under My Documents, try to create it,
        // and return it even if creation failed.
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GalnoVan Kütüphane", "Kayitlar");
        try { Directory.CreateDirectory(root); } catch { }
        return root;
    }

    public static string GetAiGeneratedArchiveFolder()
    {
        // Same create-and-return pattern, for a separate sibling folder.
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GalnoVan Kütüphane", "AI_Sesler");
        try { Directory.CreateDirectory(root); } catch { }
        return root;
    }

    public static string GetPreviewTempCacheFolder()
    {
        // Preview downloads land under app data, not in the sounds archive, so the archive scan in
        // FetchUnifiedCatalogAsync never lists them as user files.
        var root = Path.Combine(ProjectService.GetAppDataFolder(), "LibraryPreviewCache");
        try { Directory.CreateDirectory(root); } catch { }
        return root;
    }

    /// <summary>
    /// Studio Pro Sahne Yönetimi & Prodüksiyon standartlarında ElevenLabs 
    /// "Fuaye Anons, Akustik Sahne Zili ve Resmi Tören" listesi.
    /// </summary>
    public static List<ElevenLabsVoiceOption> GetDefaultCuratedVoices()
    {
        // This is the fallback voice list; FetchUnifiedCatalogAsync replaces it entirely when the
        // server returns at least one voice. Each entry is (voice id, display label, style group).
        return new List<ElevenLabsVoiceOption>
        {
            new("a7szPDUwPb1k04sfgVRx", "[ElevenLabs] Dilay — Türk Kadın Spiker (Zarif & Net)", "Türkçe Kadın"),
            new("NNn9dv8zq2kUo7d3JSGG", "[ElevenLabs] Derya — Türk Kadın Spiker (Canlı & Samimi)", "Türkçe Kadın"),
            new("KAGDtM2gzDrjWlUp2KNe", "[ElevenLabs] Deniz — Türk Kadın Spiker (Sıcak Fuaye Sesi)", "Türkçe Kadın"),
            new("fZEjvS1BvpajAoOmWcEO", "[ElevenLabs] Fatih — Türk Erkek Spiker (Tok & Kurumsal)", "Türkçe Erkek"),
            new("DpEiQMnL9WxMsymCsjPY", "[ElevenLabs] Emrullah — Türk Erkek Spiker (Akıcı Anlatıcı)", "Türkçe Erkek"),
            new("ctoYieZ4J7WwcdhujpMq", "[ElevenLabs] Doğa — Türk Erkek Spiker (Tören & Salon)", "Türkçe Erkek"),
            new("EXAVITQu4vr4xnSDxMaL", "[ElevenLabs] Sarah — Uluslararası Kadın Spiker", "Kadın"),
            new("JBFqnCBsd6RMkjVDRZzb", "[ElevenLabs] George — Uluslararası Erkek Spiker", "Erkek")
        };
    }

    /// <summary>
    /// İnternet bağlantısı bulunmadığında (offline) devreye giren hoparlör seçenekleri.
    /// Sistemde kurulu .NET SpeechSynthesizer (Microsoft Sematik) kadın/erkek seslerini hedefler.
    /// </summary>
    public static List<ElevenLabsVoiceOption> GetLocalSystemVoiceOptions()
    {
        // Russian is checked before English, and Turkish is the default. The ids "local_female"
        // and "local_male" are the same in every language and only the labels and style text
        // change; the Turkish list puts the male voice first.
        if (LordeVio.Services.LocalizationService.Instance.CurrentLanguageCode == "ru")
        {
            return new List<ElevenLabsVoiceOption>
            {
                new("local_female", "[ЛОКАЛЬНЫЙ] Женский диктор системы (Офлайн)", "Local"),
                new("local_male", "[ЛОКАЛЬНЫЙ] Мужской диктор системы (Офлайн)", "Local")
            };
        }
        if (LordeVio.Services.LocalizationService.Instance.IsEnglish)
        {
            return new List<ElevenLabsVoiceOption>
            {
                new("local_female", "[LOCAL] System Female Speaker (Offline)", "Local"),
                new("local_male", "[LOCAL] System Male Speaker (Offline)", "Local")
            };
        }

        return new List<ElevenLabsVoiceOption>
        {
            new("local_male", "[YEREL] Türkçe Erkek Spiker (Çevrimdışı Sistem Sesi)", "Yerel"),
            new("local_female", "[YEREL] Türkçe Kadın Spiker (Çevrimdışı Sistem Sesi)", "Yerel")
        };
    }

    /// <summary>
    /// Uygulama paketine gömülü (Embedded Resources) profesyonel tiyatro, tören ve fuaye efektleri.
    /// İnternet olmasa bile 100% offline kullanıma hazır premium tiyatro ses arşividir.
    /// </summary>
    public List<LibrarySoundItem> GetBuiltInStarterSoundCatalog()
    {
        // The synthesized WAVs must be written before the existence check at the end of this
        // method; otherwise the three entries without an embedded resource would not get a
        // LocalFilePath on first run.
        var archiveDir = GetSoundsArchiveFolder();
        EnsureSynthesizedStarterWavs(archiveDir);

        // Entries with an EmbeddedResourceName are copied out only when EnsureSoundDownloadedAsync
        // asks for them. The three without one are the files synthesized above. DurationSeconds
        // values are fixed here and are not read from the audio.
        var catalog = new List<LibrarySoundItem>
        {
            new()
            {
                Id = "ceremony_anons_10dk",
                Title = "Fuaye Anonsu — Oyun 10 Dakika Sonra Başlayacaktır",
                Description = "Tiyatro salonu ve kültür merkezleri için hazır 10. dakika izleyici bilgilendirme anonsu.",
                Category = "ceremony",
                Icon = "🇹🇷",
                FileName = "toren_10_dakika_anonsu.mp3",
                DurationSeconds = 8.0,
                EmbeddedResourceName = "DefaultAnons_10.mp3"
            },
            new()
            {
                Id = "ceremony_anons_5dk",
                Title = "Fuaye Anonsu — Oyun 5 Dakika Sonra Başlayacaktır",
                Description = "Fuaye geri sayımı için hazır 5. dakika izleyici salona davet anonsu.",
                Category = "ceremony",
                Icon = "🇹🇷",
                FileName = "toren_5_dakika_anonsu.mp3",
                DurationSeconds = 8.0,
                EmbeddedResourceName = "DefaultAnons_5.mp3"
            },
            new()
            {
                Id = "ceremony_anons_basliyor",
                Title = "Salon Anonsu — Oyunumuz Başlamak Üzeredir",
                Description = "Cep telefonu hatırlatmalı perde açılış öncesi son salon anonsu.",
                Category = "ceremony",
                Icon = "📢",
                FileName = "toren_oyun_basliyor_anonsu.mp3",
                DurationSeconds = 9.0,
                EmbeddedResourceName = "DefaultAnons_0.mp3"
            },
            new()
            {
                Id = "ceremony_saygi_ti",
                Title = "Resmi Tören — Saygı Duruşu (Ti Borusu & Gong)",
                Description = "Anma programları ve resmi törenler için standart saygı duruşu başlangıç sinyali.",
                Category = "ceremony",
                Icon = "🎺",
                FileName = "toren_saygi_durusu_sinyali.wav",
                DurationSeconds = 8.0
            },
            new()
            {
                Id = "ceremony_tiyatro_gongu",
                Title = "Klasik Üçlü Tiyatro Zili / Fuaye Gongu (Ding-Dong)",
                Description = "Anons öncesi veya perde açılışı için sıcak akustik salon gongu.",
                Category = "ceremony",
                Icon = "🔔",
                FileName = "toren_salon_gongu.wav",
                DurationSeconds = 3.2
            },
            new()
            {
                Id = "nature_firtina_ruzgar",
                Title = "Gece Rüzgarı & Dramatik Sahne Atmosferi",
                Description = "Dış mekan ve gece sahneleri için döngüsel (Loop) kullanıma uygun atmosfer.",
                Category = "nature",
                Icon = "🌧️",
                FileName = "doga_gece_ambiyansi.wav",
                DurationSeconds = 6.0
            },
            new()
            {
                Id = "classic_ahsap_kapi",
                Title = "Klasik Sahne — Ahşap Kapı Çalma",
                Description = "Geleneksel tiyatro oyunları için net akustik kapı tıklatma efekti.",
                Category = "classic",
                Icon = "🚪",
                FileName = "klasik_kapi_efekti.mp3",
                DurationSeconds = 3.0,
                EmbeddedResourceName = "DefaultEffect_1.mp3"
            },
            new()
            {
                Id = "classic_eski_telefon",
                Title = "Dönem Tiyatrosu — Klasik Telefon Zili",
                Description = "Sahne içi 3. hoparlör (Aux) yönlendirmesine uygun dönem telefonu zili.",
                Category = "classic",
                Icon = "☎️",
                FileName = "klasik_telefon_zili.mp3",
                DurationSeconds = 4.0,
                EmbeddedResourceName = "DefaultEffect_5.mp3"
            },
            new()
            {
                Id = "classic_okul_toren_zili",
                Title = "Sahne & Fuaye Uyarı Zili",
                Description = "Klasik mekanik zil efekti.",
                Category = "classic",
                Icon = "🔔",
                FileName = "klasik_sahne_zili.mp3",
                DurationSeconds = 3.0,
                EmbeddedResourceName = "DefaultEffect_4.mp3"
            },
            new()
            {
                Id = "classic_cam_kirilma",
                Title = "Dramatik Efekt — Cam Kırılması",
                Description = "Yüksek dinamik aralıklı anlık cam kırılma sahne efekti.",
                Category = "classic",
                Icon = "🪟",
                FileName = "klasik_cam_kirilma.mp3",
                DurationSeconds = 2.5,
                EmbeddedResourceName = "DefaultEffect_8.mp3"
            },
            new()
            {
                Id = "classic_kalp_atisi",
                Title = "Gerilim & İç Ses — Derin Kalp Atışı",
                Description = "Monolog ve gerilim sahnelerinde döngüsel (Loop) kullanılabilir kalp ritmi.",
                Category = "classic",
                Icon = "💓",
                FileName = "klasik_kalp_atisi.mp3",
                DurationSeconds = 4.0,
                EmbeddedResourceName = "DefaultEffect_9.mp3"
            },
            new()
            {
                Id = "comedy_salon_alkis",
                Title = "Coşkulu Salon Alkışı",
                Description = "Selamlama ve perde sonları için sıcak tiyatro salonu alkışı.",
                Category = "comedy",
                Icon = "👏",
                FileName = "komedi_salon_alkis.mp3",
                DurationSeconds = 5.0,
                EmbeddedResourceName = "DefaultEffect_2.mp3"
            },
            new()
            {
                Id = "comedy_seyirci_kahkaha",
                Title = "Komedi Vurgu — Seyirci Kahkahası",
                Description = "Vodvil ve komedi oyunları için doğal salon kahkaha efekti.",
                Category = "comedy",
                Icon = "😂",
                FileName = "komedi_kahkaha.mp3",
                DurationSeconds = 4.0,
                EmbeddedResourceName = "DefaultEffect_3.mp3"
            }
        };

        // Mevcut diskte bulunan dosyaların durumunu güncelle
        foreach (var item in catalog)
        {
            // Only entries whose file already exists in the archive get a path and size; the rest
            // keep no LocalFilePath until EnsureSoundDownloadedAsync provides one.
            var path = Path.Combine(archiveDir, item.FileName);
            if (File.Exists(path))
            {
                var fi = new FileInfo(path);
                item.LocalFilePath = path;
                item.SizeBytes = fi.Length;
                item.SizeFormatted = FormatBytes(fi.Length);
            }
        }

        return catalog;
    }

    /// <summary>
    /// Kayıtlı profilden çevrimiçi katalog uç noktasını çekerek güncel şovları, özel anonsları ve ElevenLabs sesleri indirir.
    /// İnternet sağlanamıyorsa bile yerel arşivi ve gömülü değerleri döndürerek arayüzün kırılmasını önler.
    /// </summary>
    public async Task<(List<GameLibraryItem> cloudShows, List<LibrarySoundItem> sounds, List<ElevenLabsVoiceOption> voices, bool onlineOk)> FetchUnifiedCatalogAsync(string accessCode = null, string localShowsFolder = null)
    {
        // A new list is built on each call, so the merges below change only this call's result.
        var starterSounds = GetBuiltInStarterSoundCatalog();
        // ToDictionary would throw on duplicate Ids; the starter Ids are all distinct. Server Ids
        // are matched to them without regard to case.
        var soundMap = starterSounds.ToDictionary(x => x.Id, StringComparer.OrdinalIgnoreCase);
        var cloudShows = new List<GameLibraryItem>();
        var voices = GetDefaultCuratedVoices();

        bool onlineOk = false;
        // The device id goes into the query string, and the Device block of the response feeds AI
        // quota state for this device.
        string deviceId = TelemetryService.GetOrCreateDeviceId();
        string archiveDir = GetSoundsArchiveFolder();
        // The shows folder is used only to check whether each cloud show has already been
        // downloaded.
        string showsDir = string.IsNullOrWhiteSpace(localShowsFolder) ? ProjectService.GetDefaultGamesLibraryFolder() : localShowsFolder;

        try
        {
            // Both query values are URL-escaped, and the access code is trimmed first, so spaces
            // or '&' in it cannot break the query string.
            string url = ServerAddress.Resolve(CloudCatalogApiUrl) + "?action=catalog&deviceId=" + Uri.EscapeDataString(deviceId);
            if (!string.IsNullOrWhiteSpace(accessCode))
            {
                url += "&accessCode=" + Uri.EscapeDataString(accessCode.Trim());
            }

            using var resp = await Http.GetAsync(url).ConfigureAwait(false);
            if (resp.IsSuccessStatusCode)
            {
                string json = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                var dto = JsonSerializer.Deserialize<LibraryCatalogResponseDto>(json, JsonOpts);

                // A non-success status, a null body or Ok == false all leave onlineOk false and
                // the defaults untouched.
                if (dto != null && dto.Ok)
                {
                    // The flag is set before the merge steps, so an exception during them still
                    // returns true along with whatever was merged up to that point.
                    onlineOk = true;

                    // 1. Cihaz AI Yetki ve Kota Bilgilerini Senkronize Et
                    if (dto.Device != null)
                    {
                        // These are static properties, so the values apply app-wide. They change
                        // only when the response includes a Device block.
                        TelemetryService.IsDeviceServerAiAuthorized = dto.Device.AiAuthorized;
                        TelemetryService.ServerAiMonthlyLimit = dto.Device.AiMonthlyLimit;
                        TelemetryService.ServerAiUsedChars = dto.Device.AiUsedChars;
                        TelemetryService.ServerDeviceAlias = dto.Device.Alias ?? string.Empty;
                    }

                    // 2. Prodüksiyon ElevenLabs Seslerini Çek
                    if (dto.Voices is { Count: > 0 })
                    {
                        // Voices with a blank Id are dropped. If every server voice is blank, the
                        // result is an empty list and not the curated defaults.
                        voices = dto.Voices.Where(v => !string.IsNullOrWhiteSpace(v.Id))
                            .Select(v => new ElevenLabsVoiceOption(v.Id, v.Name, v.Style))
                            .ToList();
                    }

                    // 3. Koyu Oyun Kütüphanesi (Cloud Shows - Bölüm 1)
                    if (dto.Shows != null)
                    {
                        foreach (var show in dto.Shows)
                        {
                            // With no FileName from the server, the name is the sanitized title
                            // plus the package extension; a server-supplied name is combined with
                            // the folder as given.
                            string fileName = string.IsNullOrWhiteSpace(show.FileName)
                                ? ProjectService.SanitizeFileName(show.Title) + ProjectService.PackageExtension
                                : show.FileName;

                            string localPath = Path.Combine(showsDir, fileName);
                            // IsDownloadedLocally and FullPath reflect the disk state only at
                            // fetch time; FullPath is empty when the file is absent.
                            bool exists = File.Exists(localPath);

                            cloudShows.Add(new GameLibraryItem
                            {
                                Name = show.Title,
                                Description = show.Description,
                                FileName = fileName,
                                FullPath = exists ? localPath : string.Empty,
                                RemoteUrl = show.DownloadUrl,
                                SizeBytes = show.SizeBytes,
                                SizeText = show.SizeFormatted,
                                DateText = show.Date,
                                IsDownloadedLocally = exists,
                                IsPrivateForDevice = show.IsPrivateForDevice
                            });
                        }
                    }

                    // 4. Ses Arşivi Kütüphanesi (Cloud Sounds - Bölüm 2)
                    if (dto.Sounds != null)
                    {
                        foreach (var remoteSound in dto.Sounds)
                        {
                            // Path.GetFileName removes any directory part, so the file always sits
                            // directly in the archive folder; with no name, Id "bell_2" becomes
                            // "bell_2.mp3".
                            string fileName = string.IsNullOrWhiteSpace(remoteSound.FileName) ? remoteSound.Id + ".mp3" : Path.GetFileName(remoteSound.FileName);
                            string localPath = Path.Combine(archiveDir, fileName);

                            // A server entry whose Id matches an existing item updates that item
                            // in place. It keeps its FileName, EmbeddedResourceName and
                            // DurationSeconds, and overwrites Title, Description and Category even
                            // when the server sends them blank.
                            if (soundMap.TryGetValue(remoteSound.Id, out var existingLocal))
                            {
                                // Bulut metadata'sı ile yerel metadata'yı senkronize et
                                existingLocal.Title = remoteSound.Title;
                                existingLocal.Description = remoteSound.Description;
                                existingLocal.Category = remoteSound.Category;
                                // Icon is replaced only by a non-blank server icon.
                                existingLocal.Icon = string.IsNullOrWhiteSpace(remoteSound.Icon) ? existingLocal.Icon : remoteSound.Icon;
                                existingLocal.DownloadUrl = remoteSound.DownloadUrl;
                                existingLocal.PreviewUrl = remoteSound.PreviewUrl;
                                existingLocal.IsPrivateForDevice = remoteSound.IsPrivateForDevice;

                                // A server size of zero or less keeps the size already read from
                                // disk.
                                if (remoteSound.SizeBytes > 0)
                                {
                                    existingLocal.SizeBytes = remoteSound.SizeBytes;
                                    existingLocal.SizeFormatted = remoteSound.SizeFormatted;
                                }

                                // The check uses the name derived from the server entry, which can
                                // differ from the item's own FileName. If that file is absent, any
                                // earlier LocalFilePath is kept.
                                if (File.Exists(localPath)) existingLocal.LocalFilePath = localPath;
                            }
                            else
                            {
                                // Yeni bulut sesi oluştur
                                var newItem = new LibrarySoundItem
                                {
                                    Id = remoteSound.Id,
                                    Title = remoteSound.Title,
                                    Description = remoteSound.Description,
                                    Category = string.IsNullOrWhiteSpace(remoteSound.Category) ? "ceremony" : remoteSound.Category,
                                    Icon = string.IsNullOrWhiteSpace(remoteSound.Icon) ? "🎵" : remoteSound.Icon,
                                    FileName = fileName,
                                    SizeBytes = remoteSound.SizeBytes,
                                    SizeFormatted = remoteSound.SizeFormatted,
                                    DurationSeconds = remoteSound.DurationSeconds,
                                    IsPrivateForDevice = remoteSound.IsPrivateForDevice,
                                    DownloadUrl = remoteSound.DownloadUrl,
                                    PreviewUrl = remoteSound.PreviewUrl,
                                    LocalFilePath = File.Exists(localPath) ? localPath : string.Empty
                                };

                                // Device-private sounds go to the front of the list. Because each
                                // one is inserted at index 0, several private sounds end up in
                                // reverse server order.
                                if (newItem.IsPrivateForDevice)
                                    starterSounds.Insert(0, newItem);
                                else
                                    starterSounds.Add(newItem);

                                // Registering the new item means a later server entry with the
                                // same Id updates it instead of adding a duplicate.
                                soundMap[newItem.Id] = newItem;
                            }
                        }
                    }
                }
            }
        }
        catch { }

        // Disk'te bulunan kullanıcı özel dosyalarını (Archive klasöründen) bul ve dahil et
        try
        {
            // The set is built after the merge, so both starter and cloud file names are excluded
            // from the scan. Names are compared without regard to case.
            var definedFileNames = new HashSet<string>(starterSounds.Select(x => x.FileName), StringComparer.OrdinalIgnoreCase);
            // Only these extensions are picked up, so ".part" files left by interrupted downloads
            // are skipped.
            var extSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".mp3", ".wav", ".ogg", ".flac", ".m4a" };

            foreach (var file in Directory.EnumerateFiles(archiveDir))
            {
                string ext = Path.GetExtension(file);
                string fName = Path.GetFileName(file);
                if (extSet.Contains(ext) && !definedFileNames.Contains(fName))
                {
                    var fi = new FileInfo(file);
                    // An unclaimed "my_cue.wav" becomes Id "local_my_cue.wav" with title "my cue",
                    // and is marked as downloaded because it already lives on disk.
                    starterSounds.Add(new LibrarySoundItem
                    {
                        Id = "local_" + fName,
                        Title = Path.GetFileNameWithoutExtension(file).Replace('_', ' '),
                        Description = "Yerel Kütüphane Ses Arşivi",
                        Category = "classic",
                        Icon = "📂",
                        FileName = fName,
                        SizeBytes = fi.Length,
                        SizeFormatted = FormatBytes(fi.Length),
                        LocalFilePath = file,
                        IsDownloaded = true
                    });
                }
            }
        }
        catch { }

        // If enumerating the archive fails partway, the files added before the failure are still
        // returned.
        return (cloudShows, starterSounds, voices, onlineOk);
    }

    /// <summary>Kaynak ses dosyasını yerel arşive indirir (İlerleme durumunu raporlar).</summary>
    public async Task<string> EnsureSoundDownloadedAsync(LibrarySoundItem item, bool previewOnly = false)
    {
        // Zaten yerelde varsa direkt yolu dön
        if (!string.IsNullOrWhiteSpace(item.LocalFilePath) && File.Exists(item.LocalFilePath))
            return item.LocalFilePath;

        // The steps run in this order: the item's own LocalFilePath, a file already at destPath,
        // the embedded resource, and finally HTTP. Only the HTTP and existing-file steps use the
        // preview cache folder when previewOnly is set.
        string folder = previewOnly ? GetPreviewTempCacheFolder() : GetSoundsArchiveFolder();
        // With no FileName, the sanitized title plus ".mp3" is used; otherwise any directory part
        // of FileName is removed.
        string fileName = string.IsNullOrWhiteSpace(item.FileName) ? ProjectService.SanitizeFileName(item.Title) + ".mp3" : Path.GetFileName(item.FileName);
        string destPath = Path.Combine(folder, fileName);

        if (File.Exists(destPath))
        {
            var info = new FileInfo(destPath);
            // A file of 128 bytes or less is not accepted and is fetched again. A preview hit
            // returns the path without setting LocalFilePath, so the item is not treated as
            // archived.
            if (info.Length > 128) // Geçerli dosya boyutu
            {
                if (!previewOnly) item.LocalFilePath = destPath;
                return destPath;
            }
        }

        // Gömülü assembly kaynağından kopyala
        if (!string.IsNullOrWhiteSpace(item.EmbeddedResourceName))
        {
            try
            {
                using var resStream = typeof(LibraryCatalogService).Assembly.GetManifestResourceStream(item.EmbeddedResourceName);
                if (resStream != null)
                {
                    // The embedded copy always goes to the archive folder and sets LocalFilePath,
                    // even when previewOnly is true.
                    string permanentPath = Path.Combine(GetSoundsArchiveFolder(), fileName);
                    // FileMode.Create overwrites any too-small file left at that path.
                    using (var fs = new FileStream(permanentPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        await resStream.CopyToAsync(fs).ConfigureAwait(false);
                    }

                    item.LocalFilePath = permanentPath;
                    item.SizeBytes = new FileInfo(permanentPath).Length;
                    item.SizeFormatted = FormatBytes(item.SizeBytes);
                    return permanentPath;
                }
            }
            catch { }
        }

        // Bulut üzerinden HTTP indirmesi
        string downloadUrl = (previewOnly && !string.IsNullOrWhiteSpace(item.PreviewUrl)) ? item.PreviewUrl : item.DownloadUrl;
        // Reached when there is no embedded resource, the resource is missing, or copying it
        // threw. With no URL, the result is null.
        if (string.IsNullOrWhiteSpace(downloadUrl))
            return null;

        try
        {
            // The finally block resets this flag on every exit, including the early return for a
            // failed status.
            item.IsDownloading = true;
            // ResponseHeadersRead returns once the headers arrive, so the body can be read in
            // chunks below and progress reported instead of buffering the whole file first.
            using var resp = await Http.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;

            // The value is -1 when the server sends no Content-Length; progress is then never
            // updated.
            long total = resp.Content.Headers.ContentLength ?? -1;
            using var stream = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false);
            // Data goes to a ".part" file that is renamed only after the loop finishes, so
            // destPath never holds a half-written file that the size check above could accept.
            string partPath = destPath + ".part";

            using (var fs = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = new byte[32768];
                long readTotal = 0;
                int read;
                while ((read = await stream.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    await fs.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                    readTotal += read;
                    if (total > 0)
                    {
                        // For 49152 of 131072 bytes, progress is 37.5. Math.Min caps it at 100 if
                        // the body is longer than the declared length.
                        item.DownloadProgress = Math.Min(100, (readTotal * 100.0) / total);
                    }
                }
            }

            // File.Move without the overwrite flag throws if the target exists, so any old file is
            // deleted first.
            if (File.Exists(destPath)) File.Delete(destPath);
            File.Move(partPath, destPath);

            // A preview download returns its cache path without marking the item as archived.
            if (!previewOnly)
            {
                item.LocalFilePath = destPath;
                item.SizeBytes = new FileInfo(destPath).Length;
                item.SizeFormatted = FormatBytes(item.SizeBytes);
            }
            return destPath;
        }
        catch
        {
            // Any failure during the request, copy or rename makes the result null.
            return null;
        }
        finally
        {
            item.IsDownloading = false;
        }
    }

    /// <summary>
    /// Each file is written only when missing, so a file of the same name already in the folder is
    /// kept. All three writes share one try, so an error in an earlier one skips the later ones.
    /// </summary>
    public static void EnsureSynthesizedStarterWavs(string folder)
    {
        try
        {
            Directory.CreateDirectory(folder);

            var gongPath = Path.Combine(folder, "toren_salon_gongu.wav");
            if (!File.Exists(gongPath))
                Services.StudioVoiceAndRecorderService.WriteClassicTheaterGongWav(gongPath);

            var saygiDurusuPath = Path.Combine(folder, "toren_saygi_durusu_sinyali.wav");
            if (!File.Exists(saygiDurusuPath))
                WriteSaygiDurusuWav(saygiDurusuPath);

            var ambiencePath = Path.Combine(folder, "doga_gece_ambiyansi.wav");
            if (!File.Exists(ambiencePath))
                WriteNightWindAmbienceWav(ambiencePath);
        }
        catch { }
    }

    private static void WriteSaygiDurusuWav(string outputPath)
    {
        const int sampleRate = 44100;
        double durationSec = 8.0;
        // 44100 × 8.0 = 352800 samples of 16-bit mono audio.
        int totalFrames = (int)(sampleRate * durationSec);
        using var writer = new NAudio.Wave.WaveFileWriter(outputPath, new NAudio.Wave.WaveFormat(sampleRate, 16, 1));
        var buffer = new short[totalFrames];
        for (int i = 0; i < totalFrames; i++)
        {
            double t = (double)i / sampleRate;
            // The volume rises linearly over the first 80 ms, holds at 1.0, then falls from 6.6 s
            // to zero at 8.0 s; at t = 7.3 the factor is (8.0 − 7.3) / 1.4 = 0.5.
            double windowVol = (t < 0.08) ? (t / 0.08) : (t > 6.6) ? Math.Max(0, (8.0 - t) / 1.4) : 1.0;
            // A 440 Hz tone with its second and third harmonics at weights 0.5, 0.2 and 0.08.
            double f1 = Math.Sin(2 * Math.PI * 440 * t) * 0.5;
            double f2 = Math.Sin(2 * Math.PI * 880 * t) * 0.2;
            double f3 = Math.Sin(2 * Math.PI * 1320 * t) * 0.08;
            double sample = (f1 + f2 + f3) * windowVol;
            // The summed wave is at most 0.78 in magnitude, so 0.78 × 28000 = 21840 stays within
            // the 16-bit range.
            buffer[i] = (short)Math.Clamp(sample * 28000, short.MinValue, short.MaxValue);
        }
        writer.WriteSamples(buffer, 0, buffer.Length);
    }

    private static void WriteNightWindAmbienceWav(string outputPath)
    {
        const int sampleRate = 44100;
        double durationSec = 6.0;
        // 44100 × 6.0 = 264600 mono samples.
        int totalFrames = (int)(sampleRate * durationSec);
        using var writer = new NAudio.Wave.WaveFileWriter(outputPath, new NAudio.Wave.WaveFormat(sampleRate, 16, 1));
        // The fixed seed makes the noise, and so the written file, the same each time it is
        // generated.
        var rnd = new Random(42);
        double z1 = 0, z2 = 0;
        var buffer = new short[totalFrames];
        for (int i = 0; i < totalFrames; i++)
        {
            double t = (double)i / sampleRate;
            double white = rnd.NextDouble() * 2.0 - 1.0;
            // The coefficient swings between 0.01 and 0.04 at 0.35 Hz; a larger value lets more
            // high-frequency noise through, which makes the level rise and fall in gusts.
            double c = 0.025 + 0.015 * Math.Sin(2 * Math.PI * 0.35 * t);
            // Two one-pole low-pass stages in series smooth the white noise; z2, the output of the
            // second stage, is the sample.
            z1 += c * (white - z1);
            z2 += c * (z1 - z2);
            // 0.4 s linear fade-in, and a 0.6 s fade-out from 5.4 s to 6.0 s.
            double win = (t < 0.4) ? (t / 0.4) : (t > 5.4) ? Math.Max(0, (6.0 - t) / 0.6) : 1.0;
            // Scaled by 26000 and clamped so that any filter overshoot cannot wrap around the
            // short range.
            buffer[i] = (short)Math.Clamp(z2 * win * 26000, short.MinValue, short.MaxValue);
        }
        writer.WriteSamples(buffer, 0, buffer.Length);
    }

    private static string FormatBytes(long bytes)
    {
        // 1048576 bytes is one MiB; 2500000 bytes gives "2.38 MB". The decimal separator follows
        // the current culture.
        if (bytes >= 1048576) return $"{bytes / 1048576.0:0.00} MB";
        // Integer division rounds down and Math.Max lifts small files, so 5000 bytes gives "4 KB"
        // and 700 bytes gives "1 KB".
        if (bytes > 0) return $"{Math.Max(1, bytes / 1024)} KB";
        // Zero or negative sizes give an empty string rather than "0 KB".
        return string.Empty;
    }
}
