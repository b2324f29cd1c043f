/*
 * Backs the sound library and the recording and text-to-speech studio screens. It keeps a master
 * list of catalog sounds and a filtered view of it, lists microphones, records, generates spoken
 * announcements, and hands finished files to the stage playlist, the foyer list or an announcement
 * slot. Which voices are offered depends on three inputs: whether this device is
 * server-authorized, whether a personal ElevenLabs key has been verified, and a connectivity flag
 * fed by a gateway check, HTTP probes and system network events. Most code paths that change those
 * inputs then call RebuildAvailableVoices and RefreshAiStatusBadge, so the voice list and the
 * bound status properties stay in step. Background network and catalog work returns to the WPF
 * dispatcher before it touches bound state. Dispose detaches the static network and language
 * handlers.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LordeVio.Audio;
using LordeVio.Models;
using LordeVio.Playlist;
using LordeVio.Services;
using LordeVio.Settings;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// Studyo & Kütüphane Merkezi ViewModel'ı.
    /// Dinamik içerik kataloğu, canlı test doğrulamalı API anahtarı, mikrofon kayıt, AI Seslendirme ve Anons yönetimini koordine eder.
    /// Çevrimdışı / SSS kapalı / aktivasyonsuz durumlarda yerel Windows sistem seslerine güvenli otomatik geçiş yapar.
    /// </summary>
    public sealed class StudioAndLibraryViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Only its PreviewPlayer is used. Library previews and replays of the last generated file
        /// all share this one player.
        /// </summary>
        private readonly LordeVio.Audio.IAudioEngine _audioEngine;
        private readonly PlaylistManager _playlistManager;
        private readonly FuayeService _fuayeService;
        private readonly SettingsManager _settingsManager;
        /// <summary>
        /// Callback used for every user-facing success, warning and error message. Failures are
        /// reported through it rather than thrown.
        /// </summary>
        private readonly Action<string, ToastType> _showToast;
        private readonly LibraryCatalogService _catalogService = new LibraryCatalogService();
        /// <summary>
        /// Owned by this view model. It raises the level and duration events wired in the
        /// constructor and is disposed in Dispose.
        /// </summary>
        private readonly StudioVoiceAndRecorderService _studioService = new StudioVoiceAndRecorderService();
        /// <summary>
        /// Master list that is replaced on load and on cloud sync. FilteredSoundItems is always
        /// rebuilt from it and never edited on its own.
        /// </summary>
        private readonly List<LibrarySoundItem> _allSoundItems = new List<LibrarySoundItem>();
        /// <summary>
        /// The library item whose preview is playing, if any. The preview player's stop handler
        /// uses it to clear the item's playing flag.
        /// </summary>
        private LibrarySoundItem? _currentlyPreviewingItem;
        /// <summary>
        /// In-memory verification state of the personal key. It feeds HasElevenLabsAccess, and it
        /// is reset whenever the key text changes away from the saved value.
        /// </summary>
        private bool _isUserApiKeyVerified;
        /// <summary>
        /// When this has a value it wins over the detected state in IsInternetAvailable.
        /// GenerateTtsAsync also skips its live gateway check while it is set.
        /// </summary>
        private bool? _internetAvailabilityOverride;
        /// <summary>
        /// Kept so that Dispose can remove it from the LocalizationService singleton.
        /// </summary>
        private readonly EventHandler _languageChangedHandler;

        // Yansıtılan yerel cihaz kimliği
        public string DeviceIdText => TelemetryService.GetOrCreateDeviceId();

        // ElevenLabs Buluttan (SSS) çekilen ses seçenekleri
        private List<ElevenLabsVoiceOption> _cloudElevenLabsVoices = LibraryCatalogService.GetDefaultCuratedVoices();

        // Sadece kullanıcının kendi API anahtarı test ediliyor, arama filtreleri ve bağlantı/devir durumu takibi
        private string _selectedSoundCategory = "all";
        private string _soundSearchText = string.Empty;
        private string _busyStatusText = string.Empty;
        private string _recordingTitle = "Ses Kaydı";
        private bool _autoTrimRecorded = true;
        private string _recordingTimerText = "00:00";
        private string _ttsText = "Sayın izleyicilerimiz, oyunumuz başlamak üzeredir. Lütfen cep telefonlarınızı sessize alınız. İyi seyirler dileriz.";
        private bool _includeTheaterGong = true;
        private string _userElevenLabsApiKey = string.Empty;
        /// <summary>
        /// Runs the synchronous gateway check once at construction. Later updates come from network
        /// events, the studio modal opening and generation.
        /// </summary>
        private bool _isInternetAvailable = DetectPhysicalNetworkWithGateway();
        private string _lastGeneratedFilePath = string.Empty;
        private string _lastGeneratedTitle = string.Empty;
        private string _lastGeneratedEngineBadge = string.Empty;

        #region Collections and Observables
        /// <summary>
        /// Rebuilt from scratch by ApplySoundCatalogFilter whenever the category, the search text
        /// or the master list changes.
        /// </summary>
        public ObservableCollection<LibrarySoundItem> FilteredSoundItems { get; } = new();
        public ObservableCollection<AudioInputDeviceItem> InputDevices { get; } = new();
        /// <summary>
        /// Cloud entries, when present, come first and the local system voices follow. See
        /// RebuildAvailableVoices.
        /// </summary>
        public ObservableCollection<ElevenLabsVoiceOption> Voices { get; } = new();
        /// <summary>
        /// The minute values in these options become the MinutesBefore argument used when a
        /// generated file is assigned to an announcement slot.
        /// </summary>
        public ObservableCollection<AnnouncementSlotOption> AnnouncementSlotOptions { get; } = new();
        public ObservableCollection<TtsEmotionTagOption> EmotionTags { get; } = new();

        /// <summary>Gerçek internet + gateway varlığı, arka plan sistem olayları ve canlı senkronizasyon tabanlı ana bağlantı durumu.</summary>
        public bool IsInternetAvailable => _internetAvailabilityOverride ?? _isInternetAvailable;

        /// <summary>Cihaz sunucu yetkisi ya da kullanıcının kendi kaydettiği (ve canlı doğruladığı) ElevenLabs API anahtarı mevcutsa true.</summary>
        public bool HasElevenLabsAccess => TelemetryService.IsDeviceServerAiAuthorized || (_isUserApiKeyVerified && !string.IsNullOrWhiteSpace(_userElevenLabsApiKey));

        /// <summary>Buluttan SSS üretimi şu an yapılabilir mi? (Kaynak, bağlantı ve ElevenLabs anahtarı uygunluğu)</summary>
        public bool CanUseElevenLabsVoices => HasElevenLabsAccess && IsInternetAvailable;

        /// <summary>Yetki var ancak gerçek bağlantı yoksa özel çevrimdışı yönlendirme gösterilir.</summary>
        public bool ShowOfflineVoiceNotice => HasElevenLabsAccess && !IsInternetAvailable;

        /// <summary>Sunucu onaylıysa kişisel anahtar bölümünü gizle.</summary>
        public bool ShowPersonalApiKeySection => !TelemetryService.IsDeviceServerAiAuthorized;

        /// <summary>Aktif yetkilendirme kaynağı ve erişim durumu.</summary>
        public string ServerAiStatusBadgeText
        {
            // The order of checks sets priority. Lost connectivity with access wins first, then
            // device authorization, then a verified personal key, and otherwise only local voices
            // are reported.
            get
            {
                if (HasElevenLabsAccess && !IsInternetAvailable)
                {
                    return LocalizationService.Instance.IsRussian ? "📡 Нет подключения к интернету — Активны офлайн [ЛОКАЛЬНЫЙ] дикторы" :
                           LocalizationService.Instance.IsEnglish ? "📡 No Internet Connection — Offline [LOCAL] Speakers Active" :
                           "📡 İnternet Bağlantısı Yok — Çevrimdışı [YEREL] Spikerler Aktif";
                }

                if (TelemetryService.IsDeviceServerAiAuthorized)
                {
                    return LocalizationService.Instance.IsRussian ? "🟢 [ElevenLabs] и [ЛОКАЛЬНЫЙ] дикторы активны для этого ПК" :
                           LocalizationService.Instance.IsEnglish ? "🟢 [ElevenLabs] & [LOCAL] Speakers Active for This PC" :
                           "🟢 Bu Bilgisayar İçin [ElevenLabs] ve [YEREL] Spikerler Aktif";
                }

                // This matches the personal-key half of HasElevenLabsAccess. It is reached only
                // when the device is not server-authorized and the machine is online.
                if (_isUserApiKeyVerified && !string.IsNullOrWhiteSpace(_userElevenLabsApiKey))
                {
                    return LocalizationService.Instance.IsRussian ? "🟢 Личный API-ключ ElevenLabs подтверждён — Все дикторы активны" :
                           LocalizationService.Instance.IsEnglish ? "🟢 Personal ElevenLabs API Key Verified — All Speakers Active" :
                           "🟢 Kişisel ElevenLabs API Doğrulandı — Tüm Spikerler Aktif";
                }
                
                return LocalizationService.Instance.IsRussian ? "🗣️ Активны [ЛОКАЛЬНЫЙ] дикторы (для ElevenLabs введите и проверьте ключ)" :
                       LocalizationService.Instance.IsEnglish ? "🗣️ [LOCAL] Speakers Active (Verify API key or authorize Device ID for ElevenLabs)" :
                       "🗣️ Şu An Sadece [YEREL] Spikerler Aktif (ElevenLabs için Panelden yetki verin veya API doğrulayın)";
            }
        }

        public string ServerAiStatusColor
        {
            get
            {
                // The order here mirrors the badge text. Offline-with-access gets orange, access
                // gets green, and no access gets yellow.
                if (ShowOfflineVoiceNotice) return "#F59E0B"; // Turuncu
                if (HasElevenLabsAccess) return "#30D158";    // Yeşil
                return "#FFD60A";                             // Sarı
            }
        }

        /// <summary>
        /// Any integer is stored, but only 0 and 1 turn on one of the two active-tab flags. Both
        /// dependents are re-raised because they are computed from the backing field.
        /// </summary>
        public int SelectedLibraryTabIndex
        {
            get => _selectedLibraryTabIndex;
            set
            {
                if (SetProperty(ref _selectedLibraryTabIndex, value))
                {
                    OnPropertyChanged(nameof(IsShowsLibraryTabActive));
                    OnPropertyChanged(nameof(IsSoundsLibraryTabActive));
                }
            }
        }
        private int _selectedLibraryTabIndex;

        public bool IsShowsLibraryTabActive => _selectedLibraryTabIndex == 0;
        public bool IsSoundsLibraryTabActive => _selectedLibraryTabIndex == 1;

        public string SelectedSoundCategory
        {
            get => _selectedSoundCategory;
            // Null becomes "all". A real change re-runs the filter immediately, so every keystroke
            // or category click rebuilds FilteredSoundItems.
            set { if (SetProperty(ref _selectedSoundCategory, value ?? "all")) ApplySoundCatalogFilter(); }
        }

        public string SoundSearchText
        {
            get => _soundSearchText;
            // Null is stored as an empty string, which the filter treats as "no search".
            set { if (SetProperty(ref _soundSearchText, value ?? string.Empty)) ApplySoundCatalogFilter(); }
        }

        public bool IsStudioModalOpen
        {
            get => _isStudioModalOpen;
            set
            {
                // Refresh work runs only when the modal changes to open. Closing, or setting true
                // while it is already open, does nothing here.
                if (SetProperty(ref _isStudioModalOpen, value) && value)
                {
                    // This order matters. Devices are listed first, then a lost gateway can lower
                    // the connectivity flag, then voices and the badge are rebuilt from that flag.
                    // The slower cloud check runs last.
                    RefreshInputDevices();
                    SyncNetworkInterfaceState();
                    RebuildAvailableVoices();
                    RefreshAiStatusBadge();
                    // The task is not awaited. The method catches its own exceptions, so opening
                    // the modal never waits on the network or fails because of it.
                    _ = RefreshCloudAuthInBackgroundAsync();
                }
            }
        }
        private bool _isStudioModalOpen;

        public int SelectedStudioTabIndex
        {
            get => _selectedStudioTabIndex;
            set
            {
                // Clamps to the two studio tabs. 1 stays 1 and every other value, such as 2 or -1,
                // becomes 0 (the recorder tab).
                int safeIdx = value == 1 ? 1 : 0;
                if (SetProperty(ref _selectedStudioTabIndex, safeIdx))
                {
                    OnPropertyChanged(nameof(IsRecorderTabActive));
                    OnPropertyChanged(nameof(IsTtsTabActive));
                }
            }
        }
        private int _selectedStudioTabIndex;

        public bool IsRecorderTabActive => _selectedStudioTabIndex == 0;
        public bool IsTtsTabActive => _selectedStudioTabIndex == 1;

        /// <summary>
        /// Used as a reentrancy guard by key verification and announcement generation, and set
        /// during recording saves, so one long operation blocks the next from starting.
        /// </summary>
        public bool IsBusyGenerating
        {
            get => _isBusyGenerating;
            set => SetProperty(ref _isBusyGenerating, value);
        }
        private bool _isBusyGenerating;

        public string BusyStatusText
        {
            get => _busyStatusText;
            set => SetProperty(ref _busyStatusText, value);
        }

        public AudioInputDeviceItem? SelectedInputDevice
        {
            get => _selectedInputDevice;
            set => SetProperty(ref _selectedInputDevice, value);
        }
        private AudioInputDeviceItem? _selectedInputDevice;

        public string RecordingTitle
        {
            get => _recordingTitle;
            set => SetProperty(ref _recordingTitle, value);
        }

        public bool AutoTrimRecorded
        {
            get => _autoTrimRecorded;
            set
            {
                if (SetProperty(ref _autoTrimRecorded, value))
                {
                    // The choice is saved to settings at once. The constructor reads it back on
                    // the next launch, and it is passed to the recorder when a recording is
                    // stopped.
                    _settingsManager.Current.AutoTrimRecordedAudio = value;
                    _settingsManager.Save();
                }
            }
        }

        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                // The button text and colour are computed from this flag, so both are re-raised
                // when it changes.
                if (SetProperty(ref _isRecording, value))
                {
                    OnPropertyChanged(nameof(RecordButtonText));
                    OnPropertyChanged(nameof(RecordButtonBackground));
                }
            }
        }
        private bool _isRecording;

        /// <summary>
        /// The text is looked up each time it is read. The language handler raises this property so
        /// the button relabels after a language switch.
        /// </summary>
        public string RecordButtonText => _isRecording ? LocalizationService.Get("Studio.StopRecBtn") : LocalizationService.Get("Studio.StartRecBtn");
        public string RecordButtonBackground => _isRecording ? "#D70015" : "#1E7F45";

        public double MicLevelPercent
        {
            get => _micLevelPercent;
            set => SetProperty(ref _micLevelPercent, value);
        }
        private double _micLevelPercent;

        public string RecordingTimerText
        {
            get => _recordingTimerText;
            set => SetProperty(ref _recordingTimerText, value);
        }

        public ElevenLabsVoiceOption? SelectedVoice
        {
            get => _selectedVoice;
            set
            {
                if (SetProperty(ref _selectedVoice, value))
                {
                    OnPropertyChanged(nameof(IsSelectedVoiceElevenLabs));
                    // The preference is saved only for user-driven selections.
                    // RebuildAvailableVoices sets the suppress flag when it falls back to the
                    // first voice, so a temporary fallback does not overwrite the stored
                    // preference.
                    if (value != null && !_suppressVoicePreferenceSave)
                    {
                        _settingsManager.Current.PreferredElevenLabsVoiceId = value.Id;
                        _settingsManager.Save();
                    }
                }
            }
        }
        private ElevenLabsVoiceOption? _selectedVoice;
        /// <summary>
        /// True only inside RebuildAvailableVoices' fallback branch. The try/finally there always
        /// resets it.
        /// </summary>
        private bool _suppressVoicePreferenceSave;

        /// <summary>
        /// Voice ids starting with "local_" (any case) mark local system voices. Every other id is
        /// treated as a cloud voice, both here and in GenerateTtsAsync.
        /// </summary>
        public bool IsSelectedVoiceElevenLabs => _selectedVoice != null && !_selectedVoice.Id.StartsWith("local_", StringComparison.OrdinalIgnoreCase);

        public string TtsText
        {
            get => _ttsText;
            set => SetProperty(ref _ttsText, value);
        }

        public bool IncludeTheaterGong
        {
            get => _includeTheaterGong;
            set
            {
                if (SetProperty(ref _includeTheaterGong, value))
                {
                    _settingsManager.Current.IncludeTheaterGongOnTts = value;
                    // Saved immediately and read back in the constructor. GenerateTtsAsync passes
                    // the current value to the generator.
                    _settingsManager.Save();
                }
            }
        }

        public string UserElevenLabsApiKey
        {
            get => _userElevenLabsApiKey;
            set
            {
                // Null is stored as empty, so later Trim and IsNullOrWhiteSpace calls on the field
                // never see null.
                var safe = value ?? string.Empty;
                if (SetProperty(ref _userElevenLabsApiKey, safe))
                {
                    // A blank key clears both the saved key and the verified flag in settings. The
                    // voice list then drops the cloud entries, unless the device itself is
                    // authorized and online.
                    if (string.IsNullOrWhiteSpace(safe))
                    {
                        _isUserApiKeyVerified = false;
                        _settingsManager.Current.UserElevenLabsApiKey = string.Empty;
                        _settingsManager.Current.IsUserElevenLabsKeyVerified = false;
                        _settingsManager.Save();
                        RebuildAvailableVoices();
                        RefreshAiStatusBadge();
                    }
                    else if (safe.Trim() != (_settingsManager.Current.UserElevenLabsApiKey ?? string.Empty))
                    {
                        // A key that differs from the saved one (after trimming) is marked
                        // unverified in memory only, and settings keep the previously saved key.
                        // Typing the saved value back in takes this path's else branch, so
                        // verification is not restored until the verify command runs again.
                        _isUserApiKeyVerified = false;
                        RebuildAvailableVoices();
                        RefreshAiStatusBadge();
                    }
                }
            }
        }

        public string LastGeneratedFilePath
        {
            get => _lastGeneratedFilePath;
            // Both derived properties depend on the path, so both are re-raised together.
            set { if (SetProperty(ref _lastGeneratedFilePath, value)) { OnPropertyChanged(nameof(HasGeneratedOutput)); OnPropertyChanged(nameof(LastGeneratedFileName)); } }
        }

        /// <summary>
        /// This checks the disk every time it is read. A path to a file that no longer exists
        /// counts as having no output, which makes the preview and add commands return early.
        /// </summary>
        public bool HasGeneratedOutput => !string.IsNullOrWhiteSpace(_lastGeneratedFilePath) && File.Exists(_lastGeneratedFilePath);
        public string LastGeneratedFileName => !string.IsNullOrWhiteSpace(_lastGeneratedFilePath) ? Path.GetFileName(_lastGeneratedFilePath) : string.Empty;

        public string LastGeneratedTitle
        {
            get => _lastGeneratedTitle;
            set => SetProperty(ref _lastGeneratedTitle, value);
        }

        public string LastGeneratedEngineBadge
        {
            get => _lastGeneratedEngineBadge;
            set => SetProperty(ref _lastGeneratedEngineBadge, value);
        }

        public AnnouncementSlotOption? SelectedAnnouncementSlot
        {
            get => _selectedAnnouncementSlot;
            set => SetProperty(ref _selectedAnnouncementSlot, value);
        }
        private AnnouncementSlotOption? _selectedAnnouncementSlot;
        #endregion

        #region Commands
        public ICommand SelectShowsLibraryTabCommand { get; }
        public ICommand SelectSoundsLibraryTabCommand { get; }
        public ICommand SelectSoundCategoryCommand { get; }
        public ICommand CopyDeviceIdCommand { get; }
        public ICommand PreviewLibrarySoundCommand { get; }
        public ICommand DownloadLibrarySoundCommand { get; }
        public ICommand AddLibrarySoundToStageCommand { get; }
        public ICommand AddLibrarySoundToFuayeCommand { get; }
        public ICommand OpenSoundArchiveFolderCommand { get; }

        public ICommand OpenStudioModalCommand { get; }
        public ICommand CloseStudioModalCommand { get; }
        public ICommand SelectStudioTabCommand { get; }
        public ICommand RefreshMicDevicesCommand { get; }
        public ICommand StartOrStopRecordingCommand { get; }

        public ICommand VerifyAndSaveApiKeyCommand { get; }

        public ICommand GenerateTtsCommand { get; }
        public ICommand InsertEmotionTagCommand { get; }
        public ICommand PreviewLastGeneratedCommand { get; }
        public ICommand AddLastGeneratedToStageCommand { get; }
        public ICommand AddLastGeneratedToFuayeCommand { get; }
        public ICommand AssignLastGeneratedToAnonsCommand { get; }
        public ICommand OpenGeneratedArchiveFolderCommand { get; }
        #endregion

        /// <summary>
        /// Settings are copied into the backing fields before the voice list is built, because
        /// RebuildAvailableVoices reads HasElevenLabsAccess, which depends on the key and verified
        /// flag. The key counts as verified only if the stored flag is set and the stored key is
        /// non-blank.
        /// </summary>
        public StudioAndLibraryViewModel(
            IAudioEngine audioEngine,
            PlaylistManager playlistManager,
            FuayeService fuayeService,
            Audio.StageEffectsPlayer stageEffects,
            SettingsManager settingsManager,
            Action<string, ToastType> showToast)
        {
            _audioEngine = audioEngine;
            _playlistManager = playlistManager;
            _fuayeService = fuayeService;
            _settingsManager = settingsManager;
            _showToast = showToast;
            _userElevenLabsApiKey = _settingsManager.Current.UserElevenLabsApiKey ?? string.Empty;
            _isUserApiKeyVerified = _settingsManager.Current.IsUserElevenLabsKeyVerified && !string.IsNullOrWhiteSpace(_userElevenLabsApiKey);
            _includeTheaterGong = _settingsManager.Current.IncludeTheaterGongOnTts;
            _autoTrimRecorded = _settingsManager.Current.AutoTrimRecordedAudio;

            // Fills the slot and emotion-tag lists, then the voice list. Both depend on the
            // current language and on the access state set just above.
            PopulateStaticOptions();
            RebuildAvailableVoices();

            // Son çalan ses butonu durmuşsa sıfırla
            _audioEngine.PreviewPlayer.PropertyChanged += (_, e) =>
            {
                // Reacts only to the preview player stopping. At that point the item that was
                // being previewed has its playing flag cleared.
                if (e.PropertyName == nameof(IMediaPlayer.IsPlaying) && !_audioEngine.PreviewPlayer.IsPlaying)
                {
                    if (_currentlyPreviewingItem != null)
                    {
                        // The item is copied to a local before the field is cleared, so the queued
                        // dispatcher call still has the right item to reset.
                        var prev = _currentlyPreviewingItem;
                        _currentlyPreviewingItem = null;
                        Application.Current?.Dispatcher?.BeginInvoke(() => prev.IsPreviewPlaying = false);
                    }
                }
            };

            _studioService.InputLevelChanged += (_, level) =>
            {
                // The level is scaled to a percentage with one decimal. For example, 0.4567
                // becomes 45.7. The event may be raised off the UI thread, so the update goes
                // through the dispatcher.
                Application.Current?.Dispatcher?.BeginInvoke(() => MicLevelPercent = Math.Round(level * 100.0, 1));
            };
            _studioService.RecordingDurationChanged += (_, span) =>
            {
                // For example, 75 seconds is shown as "01:15". Like the level, it is marshalled to
                // the UI thread before touching a bound property.
                Application.Current?.Dispatcher?.BeginInvoke(() => RecordingTimerText = span.ToString(@"mm\:ss"));
            };

            // Dil değiştiğinde seçenekleri ve metinleri yenile
            _languageChangedHandler = (_, _) =>
            {
                // After a language switch, the tag and slot lists are rebuilt in the new language.
                // The voice list is rebuilt, each sound item refreshes its own texts, and the
                // status and button texts are re-raised.
                PopulateStaticOptions();
                RebuildAvailableVoices();
                foreach (var soundItem in _allSoundItems)
                    soundItem.RefreshLocalizedTexts();
                RefreshAiStatusBadge();
                OnPropertyChanged(nameof(RecordButtonText));
            };
            // The handler is stored in a field so Dispose can remove it from the singleton.
            // Without that, the singleton would keep this instance reachable.
            LocalizationService.Instance.LanguageChanged += _languageChangedHandler;

            // Komutlar
            SelectShowsLibraryTabCommand = new RelayCommand(() => SelectedLibraryTabIndex = 0);
            SelectSoundsLibraryTabCommand = new RelayCommand(() => SelectedLibraryTabIndex = 1);
            SelectSoundCategoryCommand = new RelayCommand(p =>
            {
                // A null parameter selects "all". Other values go through the
                // SelectedSoundCategory setter, which re-filters.
                string cat = p?.ToString() ?? "all";
                SelectedSoundCategory = cat;
            });
            CopyDeviceIdCommand = new RelayCommand(CopyDeviceIdToClipboard);
            // Parameters that are not LibrarySoundItem are silently ignored. The same pattern
            // applies to the three library commands below.
            PreviewLibrarySoundCommand = new AsyncRelayCommand(async p => { if (p is LibrarySoundItem item) await PreviewSoundItemAsync(item); });
            DownloadLibrarySoundCommand = new AsyncRelayCommand(async p => { if (p is LibrarySoundItem item) await DownloadSoundItemToArchiveAsync(item); });
            AddLibrarySoundToStageCommand = new AsyncRelayCommand(async p => { if (p is LibrarySoundItem item) await AddSoundItemToStageAsync(item); });
            AddLibrarySoundToFuayeCommand = new AsyncRelayCommand(async p => { if (p is LibrarySoundItem item) await AddSoundItemToFuayeAsync(item); });
            OpenSoundArchiveFolderCommand = new RelayCommand(() => OpenFolderInExplorer(LibraryCatalogService.GetSoundsArchiveFolder()));

            OpenStudioModalCommand = new RelayCommand(() => IsStudioModalOpen = true);
            CloseStudioModalCommand = new RelayCommand(ForceCloseStudioModal);
            // Non-numeric parameters are ignored. Numeric ones go through the setter's clamp, so
            // anything except 1 selects the recorder tab.
            SelectStudioTabCommand = new RelayCommand(p => { if (int.TryParse(p?.ToString(), out int tab)) SelectedStudioTabIndex = tab; });
            RefreshMicDevicesCommand = new RelayCommand(RefreshInputDevices);
            StartOrStopRecordingCommand = new AsyncRelayCommand(ToggleRecordingAsync);

            VerifyAndSaveApiKeyCommand = new AsyncRelayCommand(VerifyAndSaveApiKeyAsync);

            GenerateTtsCommand = new AsyncRelayCommand(GenerateTtsAsync);
            InsertEmotionTagCommand = new RelayCommand(p =>
            {
                if (p is TtsEmotionTagOption tag)
                    InsertEmotionTagIntoText(tag);
            });
            PreviewLastGeneratedCommand = new RelayCommand(PreviewLastGenerated);
            AddLastGeneratedToStageCommand = new AsyncRelayCommand(AddLastGeneratedToStageAsync);
            AddLastGeneratedToFuayeCommand = new AsyncRelayCommand(AddLastGeneratedToFuayeAsync);
            AssignLastGeneratedToAnonsCommand = new RelayCommand(AssignLastGeneratedToAnons);
            OpenGeneratedArchiveFolderCommand = new RelayCommand(() => OpenFolderInExplorer(LibraryCatalogService.GetAiGeneratedArchiveFolder()));

            // These are static events. They are removed in Dispose, and each one triggers a
            // background re-detection through HandleSystemNetworkChange.
            NetworkChange.NetworkAvailabilityChanged += OnSystemNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += OnSystemNetworkAddressChanged;

            // This runs last, so the first filter pass uses the default "all" category and an
            // empty search.
            LoadInitialBuiltInSounds();
        }

        #region Settings, Static Options & Voice Management
        /// <summary>
        /// Called from the constructor and on every language change. The slot labels stay the same
        /// in every language, while the emotion tags are chosen per language.
        /// </summary>
        private void PopulateStaticOptions()
        {
            AnnouncementSlotOptions.Clear();
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(0, "🔔 00:00 — Oyun Başlamak Üzeredir"));
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(1, "⏱ 1 Dakika Kala Anonsu"));
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(5, "⏱ 5 Dakika Kala Anonsu"));
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(10, "⏱ 10 Dakika Kala Anonsu"));
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(15, "⏱ 15 Dakika Kala Anonsu"));
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(20, "⏱ 20 Dakika Kala Anonsu"));
            AnnouncementSlotOptions.Add(new AnnouncementSlotOption(30, "⏱ 30 Dakika Kala Anonsu"));

            // The first slot is picked only when nothing is selected yet, so the 00:00 option is
            // the default on the first call.
            if (SelectedAnnouncementSlot == null)
                SelectedAnnouncementSlot = AnnouncementSlotOptions[0];

            // Each language gets the same seven tags in the same order. The boolean argument is
            // true only for the sigh entry, which makes it the one vocal cue; all others are tone
            // tags.
            EmotionTags.Clear();
            if (LocalizationService.Instance.IsRussian)
            {
                EmotionTags.Add(new TtsEmotionTagOption("😊 Тепло", "[тепло]", "[warmly]", false, "Тёплый и приветливый тон (ElevenLabs v4: [warmly])"));
                EmotionTags.Add(new TtsEmotionTagOption("🧘 Спокойно", "[спокойно]", "[calmly]", false, "Мягкий и спокойный тон (ElevenLabs v4: [calmly])"));
                EmotionTags.Add(new TtsEmotionTagOption("🎭 Драматично", "[драматично]", "[dramatically]", false, "Театральная выразительная подача (ElevenLabs v4: [dramatically])"));
                EmotionTags.Add(new TtsEmotionTagOption("🤫 Шёпот", "[шёпотом]", "[whispering]", false, "Шёпот / внутренний голос (ElevenLabs v4: [whispering])"));
                EmotionTags.Add(new TtsEmotionTagOption("✨ Восторженно", "[восторженно]", "[excited]", false, "Энергичный восторженный тон (ElevenLabs v4: [excited])"));
                EmotionTags.Add(new TtsEmotionTagOption("😮‍💨 Вздох", "[вздох]", "[sighs]", true, "Естественный вздох перед фразой (ElevenLabs v4: [sighs])"));
                EmotionTags.Add(new TtsEmotionTagOption("😠 Сердито", "[сердито]", "[angry]", false, "Строгий / сердитый тон (ElevenLabs v4: [angry])"));
            }
            else if (LocalizationService.Instance.IsEnglish)
            {
                EmotionTags.Add(new TtsEmotionTagOption("😊 Warm", "[warmly]", "[warmly]", false, "Warm and welcoming delivery ([warmly])"));
                EmotionTags.Add(new TtsEmotionTagOption("🧘 Calm", "[calmly]", "[calmly]", false, "Soft and calm delivery ([calmly])"));
                EmotionTags.Add(new TtsEmotionTagOption("🎭 Dramatic", "[dramatically]", "[dramatically]", false, "Theatrical dramatic delivery ([dramatically])"));
                EmotionTags.Add(new TtsEmotionTagOption("🤫 Whisper / Inner", "[whispering]", "[whispering]", false, "Whispering / inner voice ([whispering])"));
                EmotionTags.Add(new TtsEmotionTagOption("✨ Excited", "[excited]", "[excited]", false, "Energetic and excited tone ([excited])"));
                EmotionTags.Add(new TtsEmotionTagOption("😮‍💨 Sigh", "[sighs]", "[sighs]", true, "Natural sigh vocal cue ([sighs])"));
                EmotionTags.Add(new TtsEmotionTagOption("😠 Angry", "[angry]", "[angry]", false, "Fierce / angry delivery ([angry])"));
            }
            else
            {
                EmotionTags.Add(new TtsEmotionTagOption("😊 Sıcak", "[sıcak]", "[warmly]", false, "Metnin başına [sıcak] ekler — ElevenLabs v4'e [warmly] olarak gönderilir"));
                EmotionTags.Add(new TtsEmotionTagOption("🧘 Sakin", "[sakin]", "[calmly]", false, "Metnin başına [sakin] ekler — ElevenLabs v4'e [calmly] olarak gönderilir"));
                EmotionTags.Add(new TtsEmotionTagOption("🎭 Dramatik", "[dramatik]", "[dramatically]", false, "Metnin başına [dramatik] ekler — ElevenLabs v4'e [dramatically] olarak gönderilir"));
                EmotionTags.Add(new TtsEmotionTagOption("🤫 Fısıltı / İç Ses", "[fısıltı]", "[whispering]", false, "Metnin başına [fısıltı] ekler — ElevenLabs v4'e [whispering] olarak gönderilir"));
                EmotionTags.Add(new TtsEmotionTagOption("✨ Coşkulu", "[coşkulu]", "[excited]", false, "Metnin başına [coşkulu] ekler — ElevenLabs v4'e [excited] olarak gönderilir"));
                EmotionTags.Add(new TtsEmotionTagOption("😮‍💨 İç Çekiş", "[iç çekiş]", "[sighs]", true, "Metnin başına [iç çekiş] ekler — ElevenLabs v4'e [sighs] olarak gönderilir"));
                EmotionTags.Add(new TtsEmotionTagOption("😠 Kızgın", "[kızgın]", "[angry]", false, "Metnin başına [kızgın] ekler — ElevenLabs v4'e [angry] olarak gönderilir"));
            }
        }

        public void InsertEmotionTagIntoText(TtsEmotionTagOption option)
        {
            // A null option or a blank tag leaves the text unchanged.
            if (option == null || string.IsNullOrWhiteSpace(option.BracketTag))
                return;

            // Leading whitespace is dropped before any prefix check, so "  [tag] text" is treated
            // the same as "[tag] text".
            string current = (TtsText ?? string.Empty).TrimStart();
            const StringComparison cmp = StringComparison.OrdinalIgnoreCase;
            string bracket = option.BracketTag.Trim();

            // Zaten ikinci kez etiket ekleme (Duplikasyonu önle)
            if (current.StartsWith(bracket, cmp))
                return;

            // A tone tag replaces a leading tone tag. For example, "[A] Hello" with tone B becomes
            // "[B] Hello", and "Hello" becomes "[B] Hello".
            if (!option.IsVocalCue)
            {
                // Duygu tonu (Tepe etiketi: Sadece metnin en başına konur, diğer duygu etiketlerini temizler)
                foreach (var toneTag in EmotionTags.Where(t => !t.IsVocalCue))
                {
                    if (current.StartsWith(toneTag.BracketTag, cmp))
                    {
                        current = current.Substring(toneTag.BracketTag.Length).TrimStart();
                        // Only the first matching tone tag at the start is removed. A second tone
                        // tag right after it would stay in the text.
                        break;
                    }
                }

                // Duygu etiketi mutlaka en son metnin en başına eklenir
                TtsText = string.IsNullOrEmpty(current) ? bracket + " " : bracket + " " + current;
            }
            else
            {
                // Ton ifadesi (Inline Vocal Cue: İç Çekiş): Varsa başındaki duygu tonunu atla, cümlenin başına veya duygu tonundan hemen sonraya yerleştir
                foreach (var toneTag in EmotionTags.Where(t => !t.IsVocalCue))
                {
                    // A vocal cue goes after a leading tone tag. For example, "[A] Hello" with cue
                    // C becomes "[A] [C] Hello", and "[A]" alone becomes "[A] [C] ".
                    if (current.StartsWith(toneTag.BracketTag, cmp))
                    {
                        string afterTone = current.Substring(toneTag.BracketTag.Length).TrimStart();
                        // Only the position directly after the tone tag is checked. So "[A] [C]
                        // Hello" is left as it is when C is inserted again.
                        if (afterTone.StartsWith(bracket, cmp))
                            return; // Zaten aynı ton ifadesi var

                        TtsText = string.IsNullOrEmpty(afterTone) ? toneTag.BracketTag + " " + bracket + " " : $"{toneTag.BracketTag} {bracket} {afterTone}";
                        return;
                    }
                }

                // Başlangıçta herhangi bir duygu tonu yoksa direkt cümlenin en başına ekle
                TtsText = string.IsNullOrEmpty(current) ? bracket + " " : bracket + " " + current;
            }
        }

        /// <summary>
        /// The preferred id comes from settings, or from the current selection if settings hold
        /// none. Cloud voices are listed only when access and connectivity both hold, and local
        /// voices are always appended. If the preferred id is found it is selected; otherwise the
        /// first voice is chosen without saving it as the preference.
        /// </summary>
        public void RebuildAvailableVoices()
        {
            string preferredId = _settingsManager.Current.PreferredElevenLabsVoiceId;
            if (string.IsNullOrWhiteSpace(preferredId))
                preferredId = SelectedVoice?.Id ?? string.Empty;

            var localVoices = LibraryCatalogService.GetLocalSystemVoiceOptions();

            Voices.Clear();
            if (CanUseElevenLabsVoices)
            {
                foreach (var ev in _cloudElevenLabsVoices)
                {
                    // Cloud names are prefixed with "[ElevenLabs] " unless they already start with
                    // "[". This keeps them apart from the local entries in one list.
                    string listedName = ev.Name.StartsWith("[", StringComparison.Ordinal) ? ev.Name : "[ElevenLabs] " + ev.Name;
                    // New option objects are created here, so the cached cloud list keeps its
                    // original names and repeated rebuilds do not stack prefixes.
                    Voices.Add(new ElevenLabsVoiceOption(ev.Id, listedName, ev.Style));
                }
            }
            foreach (var lv in localVoices)
                Voices.Add(lv);

            // Exact, case-sensitive id match. For example, a saved cloud voice while offline is
            // not in the list, so the fallback branch runs and the saved preference survives for
            // when the cloud list returns.
            var preferred = !string.IsNullOrWhiteSpace(preferredId) ? Voices.FirstOrDefault(v => v.Id == preferredId) : null;
            if (preferred != null)
            {
                SelectedVoice = preferred;
            }
            else
            {
                // The fallback selection is kept out of settings. Without this, going offline once
                // would replace the stored cloud voice with a local one.
                _suppressVoicePreferenceSave = true;
                try
                {
                    SelectedVoice = Voices.FirstOrDefault();
                }
                finally
                {
                    _suppressVoicePreferenceSave = false;
                }
            }
        }
        #endregion

        #region Internet Connectivity & API Authorization Guards
        /// <summary>
        /// Passing null removes the override and returns to the detected state. True or false
        /// forces IsInternetAvailable and immediately rebuilds voices and the badge.
        /// </summary>
        public void SetInternetAvailabilityForTesting(bool? overrideAvailable)
        {
            _internetAvailabilityOverride = overrideAvailable;
            RebuildAvailableVoices();
            RefreshAiStatusBadge();
        }

        /// <summary>
        /// This can only lower the connectivity flag. A positive gateway result does not raise it;
        /// raising is left to the probe-based paths.
        /// </summary>
        private void SyncNetworkInterfaceState()
        {
            // Cihaz açıldığında senkron olarak fiziksel ve gateway'siz asılı bağlantı durumunu kontrol et
            if (!DetectPhysicalNetworkWithGateway())
            {
                SetDetectedInternetState(false);
            }
        }

        private void SetDetectedInternetState(bool available)
        {
            // Returns early when the value has not changed, so repeated events do not rebuild the
            // voice list for nothing.
            if (_isInternetAvailable == available) return;
            _isInternetAvailable = available;
            RebuildAvailableVoices();
            RefreshAiStatusBadge();
        }

        /// <summary>
        /// Kablo takılı olsa bile ucunda internet trafiğini cihaza taşıyan modem / aktif
        /// gateway (ağ geçidi) bulunan asıl fiziksel WAN bağlantısını denetler.
        /// </summary>
        private static bool DetectPhysicalNetworkWithGateway()
        {
            // Any exception while enumerating interfaces is swallowed and reported as offline.
            try
            {
                // Fails fast when the operating system reports no network at all, before walking
                // individual adapters.
                if (!NetworkInterface.GetIsNetworkAvailable()) return false;

                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only adapters that are up and are neither loopback nor tunnel are
                    // considered.
                    if (nic.OperationalStatus == OperationalStatus.Up &&
                        (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
                    {
                        // A gateway counts only when its address is non-null and not the
                        // unspecified address for IPv4 or IPv6. Adapters without such a gateway
                        // are skipped.
                        var props = nic.GetIPProperties();

                        // KATMAN 1 & 2: Gerçek, asılı olmayan ve boş olmayan çıkış/ağ geçidi varlığı zorunlu!
                        bool hasGateway = props.GatewayAddresses.Any(g =>
                            g?.Address != null &&
                            !g.Address.Equals(IPAddress.Any) &&
                            !g.Address.Equals(IPAddress.IPv6Any));

                        if (!hasGateway) continue;

                        // KATMAN 3: Gerçek Global/Özel IP (APIPA hariç)
                        bool hasActiveIp = props.UnicastAddresses.Any(u =>
                        {
                            // Loopback addresses never count. IPv4 addresses whose first two bytes
                            // are 169 and 254 are rejected as self-assigned. Other IPv4 addresses,
                            // and all non-loopback IPv6 addresses, are accepted.
                            if (u?.Address == null || IPAddress.IsLoopback(u.Address)) return false;
                            if (u.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                byte[] bytes = u.Address.GetAddressBytes();
                                if (bytes.Length == 4 && bytes[0] == 169 && bytes[1] == 254) return false; // APIPA
                            }
                            return true;
                        });

                        // The first adapter with both a gateway and a usable address makes the
                        // whole check succeed. If none qualifies, the result is false.
                        if (hasGateway && hasActiveIp) return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>Gerçek WAN üzerinden hızlı ve hafif harici ping/probe doğrulaması.</summary>
        private static readonly HttpClient ConnectivityProbeHttp = new() { Timeout = TimeSpan.FromSeconds(2.5) };

        /// <summary>
        /// Sends a HEAD request through ServerAddress.Resolve. The shared client has a 2.5-second
        /// timeout, so two failed attempts can take about five seconds. An exception on the first
        /// URL triggers one attempt at a second URL, and false comes back only if both throw.
        /// </summary>
        private static async Task<bool> ProbeWanInternetAsync()
        {
            try
            {
                using var req = new HttpRequestMessage(HttpMethod.Head, ServerAddress.Resolve("https://api.elevenlabs.io/v1/models"));
                using var resp = await ConnectivityProbeHttp.SendAsync(req, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                // Any HTTP status counts as reachable, including error codes, because only the
                // round trip is being tested, not the response.
                return (int)resp.StatusCode > 0;
            }
            catch
            {
                try
                {
                    using var req2 = new HttpRequestMessage(HttpMethod.Head, ServerAddress.Resolve("https://www.cloudflare.com/cdn-cgi/trace"));
                    using var resp2 = await ConnectivityProbeHttp.SendAsync(req2, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    return (int)resp2.StatusCode > 0;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Both system events lead to the same re-detection, so availability and address changes
        /// are handled the same way.
        /// </summary>
        private void OnSystemNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            HandleSystemNetworkChange();
        }

        private void OnSystemNetworkAddressChanged(object? sender, EventArgs e)
        {
            HandleSystemNetworkChange();
        }

        /// <summary>
        /// The detection runs on the thread pool so blocking interface queries and HTTP probes stay
        /// off the UI thread. The probe runs only when the gateway check passes, because the
        /// &amp;&amp; short-circuits.
        /// </summary>
        private void HandleSystemNetworkChange()
        {
            _ = Task.Run(async () =>
            {
                bool pcNetworkOk = DetectPhysicalNetworkWithGateway();
                bool online = pcNetworkOk && await ProbeWanInternetAsync().ConfigureAwait(false);
                // The result is applied on the dispatcher when there is one. Without an
                // application dispatcher it is applied on the background thread directly.
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher != null)
                    dispatcher.BeginInvoke(() => SetDetectedInternetState(online));
                else
                    SetDetectedInternetState(online);
            });
        }

        /// <summary>Studio Modalı açıldığında bağlantı ve bulut yetki durumunu arka planda sessizce günceller.</summary>
        private async Task RefreshCloudAuthInBackgroundAsync()
        {
            // Exceptions anywhere in the refresh are swallowed, because the caller starts this
            // method without awaiting it.
            try
            {
                // Without a gateway, the flag is lowered right away and no catalog or probe
                // request is made.
                if (!DetectPhysicalNetworkWithGateway())
                {
                    Application.Current?.Dispatcher?.Invoke(() => SetDetectedInternetState(false));
                    return;
                }

                // The authorization value is captured before the fetch, so a change caused by the
                // fetch can be detected afterwards.
                bool prevAuth = TelemetryService.IsDeviceServerAiAuthorized;

                // Passing null as the folder argument means no local folder is supplied. Only the
                // voice list and the online result are used from this fetch here.
                var (cloudShows, sounds, voices, onlineOk) = await _catalogService.FetchUnifiedCatalogAsync(
                    _settingsManager.Current.LibraryAccessCode, null).ConfigureAwait(false);

                bool wanReachable = onlineOk;
                // When the catalog fetch did not report success, a direct probe decides
                // reachability instead.
                if (!wanReachable)
                    wanReachable = await ProbeWanInternetAsync().ConfigureAwait(false);

                var dispatcher = Application.Current?.Dispatcher;
                dispatcher?.Invoke(() =>
                {
                    // The field is written directly, bypassing SetDetectedInternetState. So a
                    // rebuild happens only when the condition below holds.
                    _isInternetAvailable = wanReachable;
                    // Cloud voices are replaced only when the fetch succeeded and returned at
                    // least one voice. Otherwise the cached or curated list is kept.
                    if (onlineOk && voices.Count > 0)
                        _cloudElevenLabsVoices = voices;
                    // Rebuilds when authorization flipped, when any access exists, or when the
                    // service is reachable. Only the case of no access, no change and no
                    // connection skips the refresh.
                    if (prevAuth != TelemetryService.IsDeviceServerAiAuthorized ||
                        HasElevenLabsAccess || wanReachable)
                    {
                        RebuildAvailableVoices();
                        RefreshAiStatusBadge();
                    }
                });
            }
            catch { }
        }

        private async Task VerifyAndSaveApiKeyAsync()
        {
            // Returns without effect while another busy operation runs.
            if (IsBusyGenerating) return;
            // The key is trimmed before testing and saving, so surrounding spaces never reach the
            // service or the settings file.
            var candidate = (_userElevenLabsApiKey ?? string.Empty).Trim();
            // Verifying a blank key clears the saved key and flag and reports that local voices
            // are active, without any network call.
            if (string.IsNullOrWhiteSpace(candidate))
            {
                _isUserApiKeyVerified = false;
                _settingsManager.Current.UserElevenLabsApiKey = string.Empty;
                _settingsManager.Current.IsUserElevenLabsKeyVerified = false;
                _settingsManager.Save();
                RebuildAvailableVoices();
                RefreshAiStatusBadge();
                _showToast("🔑 Kişisel API anahtarı temizlendi; yerel spikerler aktif.", ToastType.Info);
                return;
            }

            IsBusyGenerating = true;
            BusyStatusText = "🔑 ElevenLabs API anahtarı canlı test ediliyor...";

            try
            {
                var (ok, msg) = await _studioService.VerifyPersonalElevenLabsApiKeyAsync(candidate);
                _isUserApiKeyVerified = ok;
                // On failure the saved key is blanked while the typed text stays in the field. A
                // later launch therefore starts with no key rather than an unverified one.
                _settingsManager.Current.UserElevenLabsApiKey = ok ? candidate : string.Empty;
                _settingsManager.Current.IsUserElevenLabsKeyVerified = ok;
                _settingsManager.Save();
                RebuildAvailableVoices();
                RefreshAiStatusBadge();

                if (ok)
                {
                    // After success, the first cloud voice is selected, which saves it as the
                    // preference. If the machine is offline the list has no cloud voices and the
                    // selection is unchanged.
                    var cloudSample = Voices.FirstOrDefault(v => !v.Id.StartsWith("local_", StringComparison.OrdinalIgnoreCase));
                    if (cloudSample != null) SelectedVoice = cloudSample;
                    _showToast(msg, ToastType.Success);
                }
                else
                {
                    _showToast(msg, ToastType.Error);
                }
            }
            finally
            {
                // The finally block clears the busy flag even if the verification call throws.
                IsBusyGenerating = false;
            }
        }
        #endregion

        #region Sound Library Catalog Loading & Filtering
        /// <summary>
        /// Shows the bundled starter catalog before any cloud sync replaces it.
        /// </summary>
        private void LoadInitialBuiltInSounds()
        {
            _allSoundItems.Clear();
            _allSoundItems.AddRange(_catalogService.GetBuiltInStarterSoundCatalog());
            ApplySoundCatalogFilter();
        }

        /// <summary>Uygulama açılırken veya kütüphane sekmesine geçince çağrılan üçlü kaynaklı senkronizasyon.</summary>
        public async Task<List<Projects.GameLibraryItem>> SyncCloudCatalogAsync(string localShowsFolder)
        {
            // The catalog fetch may include cloud, local-folder and built-in sources. Shows are
            // returned to the caller, while sounds and voices are applied to this view model.
            var (cloudShows, mergedSounds, voices, onlineOk) =
                await _catalogService.FetchUnifiedCatalogAsync(_settingsManager.Current.LibraryAccessCode, localShowsFolder);

            // Invoke runs the updates on the UI thread, whichever thread resumes after the await.
            // The collections are bound to the UI.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                _allSoundItems.Clear();
                // The merged sound list replaces the master list whether or not the fetch reported
                // being online.
                _allSoundItems.AddRange(mergedSounds);
                ApplySoundCatalogFilter();

                // An empty voice result keeps the current cloud voice list, so a failed fetch does
                // not empty it.
                if (voices.Count > 0)
                    _cloudElevenLabsVoices = voices;

                RebuildAvailableVoices();
                RefreshAiStatusBadge();
            });

            return cloudShows;
        }

        /// <summary>
        /// Raises every derived access and status property. The values are computed on read, so
        /// listeners must be told after any change to connectivity, keys or authorization.
        /// </summary>
        public void RefreshAiStatusBadge()
        {
            OnPropertyChanged(nameof(IsInternetAvailable));
            OnPropertyChanged(nameof(HasElevenLabsAccess));
            OnPropertyChanged(nameof(CanUseElevenLabsVoices));
            OnPropertyChanged(nameof(ShowOfflineVoiceNotice));
            OnPropertyChanged(nameof(ShowPersonalApiKeySection));
            OnPropertyChanged(nameof(ServerAiStatusBadgeText));
            OnPropertyChanged(nameof(ServerAiStatusColor));
        }

        private void ApplySoundCatalogFilter()
        {
            // The category is normalized to lowercase. "private" is a special value that filters
            // by the per-device flag instead of by category name.
            string targetCat = (_selectedSoundCategory ?? "all").Trim().ToLowerInvariant();
            string search = (_soundSearchText ?? string.Empty).Trim();

            FilteredSoundItems.Clear();
            foreach (var item in _allSoundItems)
            {
                // For example, with category "all" and search "gong", only items whose title,
                // description or file name contain "gong" in any case are kept. The master list
                // order is preserved.
                if (targetCat == "private")
                {
                    if (!item.IsPrivateForDevice) continue;
                }
                else if (targetCat != "all" && !string.Equals(item.Category, targetCat, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(search))
                {
                    bool match = item.Title.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                 item.Description.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                 item.FileName.Contains(search, StringComparison.OrdinalIgnoreCase);
                    if (!match) continue;
                }

                FilteredSoundItems.Add(item);
            }
        }

        private void CopyDeviceIdToClipboard()
        {
            try
            {
                var id = DeviceIdText;
                // Any clipboard failure is swallowed, and no toast is shown in that case.
                Clipboard.SetText(id);
                _showToast($"📋 Cihaz Kodu panoya kopyalandı: {id}", ToastType.Success);
            }
            catch { }
        }

        // === Çevrimiçi / Çevrimdışı Ses Yönetimi ===
        private async Task PreviewSoundItemAsync(LibrarySoundItem item)
        {
            // Pressing preview on the item that is already playing stops it and clears its flag,
            // so the same command toggles playback.
            if (item.IsPreviewPlaying)
            {
                _audioEngine.PreviewPlayer.Stop();
                item.IsPreviewPlaying = false;
                _currentlyPreviewingItem = null;
                return;
            }

            // Only the flag of the previously previewed item is reset here. The player itself is
            // given a new track below.
            if (_currentlyPreviewingItem != null)
            {
                _currentlyPreviewingItem.IsPreviewPlaying = false;
                _currentlyPreviewingItem = null;
            }

            // Passes true as previewOnly when the item is not yet downloaded, and false otherwise.
            string localPath = await _catalogService.EnsureSoundDownloadedAsync(item, !item.IsDownloaded);
            // A blank path or a missing file ends the preview with a warning and leaves nothing
            // marked as playing.
            if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
            {
                _showToast("⚠ Ses ön dinleme dosyasına ulaşılamadı.", ToastType.Warning);
                return;
            }

            var cue = new CueItem { Title = item.Title, FilePath = localPath };
            // The item is recorded as previewing before loading, so the stop handler registered in
            // the constructor can find and reset it when playback ends.
            _currentlyPreviewingItem = item;
            item.IsPreviewPlaying = true;
            _audioEngine.PreviewPlayer.LoadTrack(cue, autoPlay: true);
        }

        private async Task DownloadSoundItemToArchiveAsync(LibrarySoundItem item)
        {
            // Requests the full file, not a preview, and reports success by checking that the file
            // actually exists on disk.
            string localPath = await _catalogService.EnsureSoundDownloadedAsync(item, previewOnly: false);
            if (!string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath))
                _showToast($"✅ \"{item.Title}\" çevrimdışı Kütüphane arşivine kaydedildi.", ToastType.Success);
            else
                _showToast($"❌ \"{item.Title}\" indirilemedi.", ToastType.Error);
        }

        private async Task AddSoundItemToStageAsync(LibrarySoundItem item)
        {
            string localPath = await _catalogService.EnsureSoundDownloadedAsync(item);
            if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
            {
                _showToast("❌ Ses dosyası indirilemedi.", ToastType.Error);
                return;
            }

            // Adding to the stage counts as successful only when the playlist reports at least one
            // file added. A zero count shows no toast.
            int added = await _playlistManager.AddFilesAsync(new[] { localPath });
            if (added > 0)
            {
                // The last non-header item is taken to be the one just added, and it is renamed
                // from the file name to the catalog title.
                var newest = _playlistManager.Items.LastOrDefault(x => !x.IsSectionHeader);
                if (newest != null) newest.Title = item.Title;
                _showToast($"🎭 \"{item.Title}\" Sahne Çalma Listesine eklendi!", ToastType.Success);
            }
        }

        private async Task AddSoundItemToFuayeAsync(LibrarySoundItem item)
        {
            string localPath = await _catalogService.EnsureSoundDownloadedAsync(item);
            if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
            {
                _showToast("❌ Ses dosyası indirilemedi.", ToastType.Error);
                return;
            }

            // Unlike the stage path, no item is renamed here.
            int added = await _fuayeService.AddFilesDirectlyAsync(new[] { localPath });
            if (added > 0)
                _showToast($"☕ \"{item.Title}\" Fuaye listesine eklendi!", ToastType.Success);
        }
        #endregion

        #region Studio & Mic Recorder
        public void RefreshInputDevices()
        {
            InputDevices.Clear();
            // Rebuilding the device list drops the previous selection and always selects the first
            // device, or null when there are none.
            foreach (var d in StudioVoiceAndRecorderService.GetRecordingDevices())
                InputDevices.Add(d);
            SelectedInputDevice = InputDevices.FirstOrDefault();
        }

        private async Task ToggleRecordingAsync()
        {
            if (!IsRecording)
            {
                // -1 is passed when no device is selected.
                int devIndex = SelectedInputDevice?.Index ?? -1;
                // If the recorder cannot start, it reports an error message, which is shown as a
                // toast, and the view model stays in the not-recording state.
                if (_studioService.StartRecording(devIndex, out string err))
                {
                    RecordingTimerText = "00:00";
                    IsRecording = true;
                    _showToast("🎙️ Mikrofon ses kaydı başladı...", ToastType.Info);
                }
                else
                {
                    _showToast($"❌ {err}", ToastType.Error);
                }
            }
            else
            {
                // Saving can take time, so the busy flag blocks generation and key checks until it
                // ends.
                IsBusyGenerating = true;
                BusyStatusText = "🎙️ Ses kaydı kaydediliyor...";
                try
                {
                    // The title and the auto-trim setting are passed to the recorder. A blank or
                    // missing result path is reported as a recording that was too short or empty.
                    var path = await _studioService.StopAndSaveRecordingAsync(RecordingTitle, AutoTrimRecorded);
                    IsRecording = false;
                    MicLevelPercent = 0;

                    if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    {
                        LastGeneratedFilePath = path;
                        // A blank recording title falls back to the default label.
                        LastGeneratedTitle = string.IsNullOrWhiteSpace(RecordingTitle) ? "Ses Kaydı" : RecordingTitle;
                        LastGeneratedEngineBadge = "🎙️ Mikrofon Kaydı (WAV)";
                        _showToast($"✅ Ses kaydı hazır: {Path.GetFileName(path)}", ToastType.Success);
                    }
                    else
                    {
                        _showToast("⚠ Kayıt çok kısa veya boş olduğu için kaydedilmedi.", ToastType.Warning);
                    }
                }
                finally
                {
                    // This is repeated in finally so the button and state reset even when saving
                    // throws.
                    IsRecording = false;
                    IsBusyGenerating = false;
                }
            }
        }

        public void ForceCloseStudioModal()
        {
            // Checks both the view model flag and the service's own flag, so a recording is
            // cancelled even if the two disagree.
            if (_isRecording || _studioService.IsRecording)
            {
                // The recording is cancelled, not saved, so closing the modal in the middle of a
                // recording discards it.
                _studioService.CancelRecording();
                IsRecording = false;
                MicLevelPercent = 0;
            }
            // Closing does not trigger any refresh. The setter's refresh branch runs only when the
            // modal opens.
            IsStudioModalOpen = false;
        }
        #endregion

        #region Generation & Preview Commands
        private async Task GenerateTtsAsync()
        {
            // Returns without effect while another busy operation runs.
            if (IsBusyGenerating) return;
            // KATMAN 4: Canlı cihazın anlık internet fiziksel & gateway'li durumu (Yönetici değişikliği öncelikli!)
            if (!_internetAvailabilityOverride.HasValue)
            {
                // Unless the connectivity flag is forced by the testing override, a missing
                // gateway lowers the flag before the voice decision below.
                bool detectedLive = DetectPhysicalNetworkWithGateway();
                if (!detectedLive)
                    SetDetectedInternetState(false);
            }
            IsBusyGenerating = true;
            BusyStatusText = "🗣️ Anons seslendiriliyor...";

            try
            {
                // With no voice selected, generation uses "local_male".
                string selId = SelectedVoice?.Id ?? "local_male";

                // Çevrimdışı usulü otomatik yumuşak geçiş: Cihaz offline veya SSS erişimi yoksa, seçili olan ElevenLabs'i yerel spikere düşür!
                if (!CanUseElevenLabsVoices && !selId.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
                {
                    // A cloud voice is replaced by "local_male" when access or connectivity is
                    // missing, so generation still produces audio locally instead of failing.
                    selId = "local_male";
                }
                // The personal key is passed only when it is verified and the machine is online.
                // Otherwise null is passed.
                string? activeCustomApiKey = _isUserApiKeyVerified && IsInternetAvailable ? _userElevenLabsApiKey : null;

                var (path, engine, err) = await _studioService.GenerateTtsAnnouncementAsync(
                    TtsText,
                    selId,
                    IncludeTheaterGong,
                    activeCustomApiKey);

                // A blank or missing output path counts as failure, and the error text from the
                // generator is shown.
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    LastGeneratedFilePath = path;
                    // The title comes from StripEmotionTagsForLocalSpeech's result on the text. If
                    // that result is blank, the trimmed raw text is used instead.
                    string speechTitle = StudioVoiceAndRecorderService.StripEmotionTagsForLocalSpeech(TtsText);
                    if (string.IsNullOrWhiteSpace(speechTitle))
                        speechTitle = (TtsText ?? string.Empty).Trim();
                    // Titles longer than 42 characters are cut to the first 42, trimmed, and given
                    // "...". For example, a 60-character sentence becomes 42 characters or fewer
                    // plus the ellipsis.
                    LastGeneratedTitle = speechTitle.Length > 42 ? speechTitle.Substring(0, 42).Trim() + "..." : speechTitle;
                    LastGeneratedEngineBadge = engine;
                    _showToast($"✅ Anons seslendirmesi hazır ({engine})!", ToastType.Success);
                }
                else
                {
                    _showToast($"❌ {err}", ToastType.Error);
                }
            }
            finally
            {
                // The finally block clears the busy flag even if generation throws.
                IsBusyGenerating = false;
            }
        }

        private void PreviewLastGenerated()
        {
            if (!HasGeneratedOutput) return;
            // With a blank title, the file name is used as the cue title.
            var cue = new CueItem { Title = string.IsNullOrWhiteSpace(LastGeneratedTitle) ? LastGeneratedFileName : LastGeneratedTitle, FilePath = LastGeneratedFilePath };
            _audioEngine.PreviewPlayer.LoadTrack(cue, autoPlay: true);
        }

        private async Task AddLastGeneratedToStageAsync()
        {
            if (!HasGeneratedOutput) return;
            // As with library sounds, the last non-header playlist item is assumed to be the new
            // one and gets the generated title, unless that title is blank.
            int added = await _playlistManager.AddFilesAsync(new[] { LastGeneratedFilePath });
            if (added > 0)
            {
                var newest = _playlistManager.Items.LastOrDefault(x => !x.IsSectionHeader);
                if (newest != null && !string.IsNullOrWhiteSpace(LastGeneratedTitle))
                    newest.Title = LastGeneratedTitle;
                _showToast($"🎭 \"{LastGeneratedTitle}\" Sıralı Sahne listesine eklendi!", ToastType.Success);
            }
        }

        private async Task AddLastGeneratedToFuayeAsync()
        {
            if (!HasGeneratedOutput) return;
            // Returns early if the file is gone. Only a positive added count produces a toast.
            int added = await _fuayeService.AddFilesDirectlyAsync(new[] { LastGeneratedFilePath });
            if (added > 0)
                _showToast($"☕ \"{LastGeneratedTitle}\" Fuaye listesine eklendi!", ToastType.Success);
        }

        private void AssignLastGeneratedToAnons()
        {
            // Needs an existing output file and a selected slot. For example, the five-minute slot
            // passes 5 as MinutesBefore.
            if (!HasGeneratedOutput || SelectedAnnouncementSlot == null) return;
            _fuayeService.AssignCustomAnnouncementFile(SelectedAnnouncementSlot.MinutesBefore, LastGeneratedFilePath);
        }

        private static void OpenFolderInExplorer(string folder)
        {
            try
            {
                // The folder is created first so there is always something to open. Shell
                // execution is what opens a directory path in the file explorer.
                Directory.CreateDirectory(folder);
                // Any failure to create or open the folder is swallowed, with no message.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = folder, UseShellExecute = true });
            }
            catch { }
        }
        #endregion

        public void Dispose()
        {
            // The static network events and the language singleton would otherwise keep this
            // instance reachable and keep calling its handlers after the window goes away.
            NetworkChange.NetworkAvailabilityChanged -= OnSystemNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= OnSystemNetworkAddressChanged;
            LocalizationService.Instance.LanguageChanged -= _languageChangedHandler;
            // Disposes the recorder and voice service that this view model created and owns.
            _studioService.Dispose();
        }
    }
}
