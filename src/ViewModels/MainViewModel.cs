/*
 * Builds the whole main window model in one constructor pass. It gives every bound string and
 * collection a non-null default, loads saved settings and language, and creates the four-channel
 * audio engine, playlist, cue manager, hotkeys and the stage, foyer and projection services. It
 * then wires these together with callbacks and event handlers, so toasts, dirty-marking and
 * stage-lock checks all come back through this view model. Creation order matters, because
 * constructors and immediately-run code need the services made before them, while lambdas read
 * fields only when they run. Commands are assigned next, and the UI timers start last so their
 * first ticks find every dependency in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LordeVio.Audio;
using LordeVio.Playback;
using LordeVio.Models;
using LordeVio.Cues;
using LordeVio.Playlist;
using LordeVio.Projects;
using LordeVio.Settings;
using LordeVio.Hotkeys;
using LordeVio.Services;
using System.Diagnostics;

namespace LordeVio.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs on the UI thread, because the DispatcherTimers it creates and starts belong to the
        /// dispatcher of the thread that constructs them; every handler subscribed here lives as
        /// long as the services it is attached to.
        /// </summary>
        public MainViewModel()
        {
            // Created but not started here; the clock tick below only formats it while IsRunning
            // is true, so the show timer text stays at its initial value until something starts
            // the stopwatch.
            _updateService = new UpdateService();
            _showStopwatch = new Stopwatch();

            // 1. Servisleri Başlat
            _projectName = NewProjectName;
            _statusMessage = "Sistem hazır. 4 kanal aktif.";
            _currentClockText = DateTime.Now.ToString("HH:mm:ss");
            _showTimerText = "00:00:00";
            
            // Starts at -1, outside any list index, so no output device counts as chosen until the
            // saved devices are restored further down.
            _selectedAudioDevice = -1;
            _selectedAuxAudioDevice = -1;

            // 2. KRİTİK VERİ YÜKLEMELERİ (Defensive Startup İçin En Başta, Null-Hatasız)
            // ObservableCollection ve stringler null kalırsa XAML binding çökmesine neden olur.
            _customServerUrlText = ProjectService.GetSavedCustomServerUrl();
            _customServerPasswordText = string.Empty;
            // The initial status line is chosen from the language active at this moment, and the
            // language-change handler below rewrites it whenever the language switches.
            _serverConnectionStatusText = LocalizationService.Instance.IsEnglish 
                ? "Listing local show packages from your Local Shows Folder." 
                : "Yalnızca Belgelerim\\GalnoVan Oyunlar klasöründeki yerel oyunlar listeleniyor.";

            // Every track-edit field gets a non-null value before the modal is ever opened, so
            // bindings have a value to show while no cue is being edited.
            _renameModalText = string.Empty;
            _trackEditTitleText = string.Empty;
            _trackEditNoteText = string.Empty;
            _trackEditHotkeyText = string.Empty;
            _trackEditStartTimeText = "00:00";
            _trackEditEndTimeText = string.Empty;
            _trackEditSplitTimeText = string.Empty;
            _trackEditDurationInfoText = string.Empty;
            // These fade defaults are fixed strings, while ResetTrackEditTimingCommand and opening
            // the modal take their fades from CueItem's global defaults instead.
            _trackEditFadeInText = "3";
            _trackEditFadeOutText = "3";
            _trackEditLoopStartText = string.Empty;
            _trackEditLoopEndText = string.Empty;
            _trackEditAutoFollowDelayText = string.Empty;
            _trackEditAcousticFilter = "None";
            _trackEditPlaybackSpeed = 1f;
            _trackEditVinylBrakeSeconds = 1.0;
            _trackEditVolume = 1f;
            _trackEditVisualMediaPath = string.Empty;
            // The visual defaults here match the ones ResetTrackEditVisualCommand writes back, so
            // a reset modal looks the same as an untouched one.
            _trackEditVisualTransitionType = "Crossfade";
            _trackEditVisualFadeText = "1.0";
            _trackEditVisualLoop = true;
            _trackEditVisualFitMode = "Uniform";
            _trackEditVisualDelayText = "0";
            _trackEditVisualEndBehavior = "BlackoutOnEnd";

            _updateDownloadStatusText = "Sunucudaki en güncel kurulum paketi (setup.exe) hazır.";
            _updateBannerButtonText = "🚀 YENİ GÜNCELLEME VAR!";
            // The version line is built once from UpdateService's current-version string and is
            // not refreshed later in this constructor.
            _updateInfoVersionText = "Mevcut Sürüm: v" + UpdateService.GetCurrentVersionString();
            _updateInfoMetaText = "stagedesk.example/rejiprogrami/indir/";

            // The same collection instances must stay for the object's lifetime:
            // AudioOutputDevices is filled below and then handed to PlaylistViewModel by
            // reference, so replacing it later would leave the child holding the old list.
            AudioOutputDevices = new ObservableCollection<AudioOutputDeviceItem>();
            UpdateChangelogItems = new ObservableCollection<string>();
            ChannelViewModels = new ObservableCollection<ChannelViewModel>();
            Toasts = new ObservableCollection<ToastMessage>();
            GamesLibrary = new ObservableCollection<GameLibraryItem>();

            // 3. Diğer temel servisleri başlat
            _dialogService = new DialogService();
            // Settings are loaded before anything else is configured, because almost every service
            // created after this reads _settingsManager.Current during construction.
            _settingsManager = new SettingsManager();
            // A language chosen in the stage settings replaces the detected system language.
            if (!string.IsNullOrWhiteSpace(_settingsManager.Current.LanguageCode))
            {
                // Applied before any localized text is produced further down, so the child view
                // models are built in the chosen language.
                LocalizationService.Instance.CurrentLanguageCode = _settingsManager.Current.LanguageCode;
            }
            // The 4 matches the four-channel count shown in the startup status message; the
            // multi-play and slow-close flags come from saved settings.
            _audioEngine = new AudioEngine(4)
            {
                IsMultiPlayEnabled = _settingsManager.Current.IsMultiPlayEnabled,
                IsSinglePlaySlowClose = _settingsManager.Current.IsSinglePlaySlowClose
            };
            // The playlist manager takes the starting project name and the auto-vault flag, so it
            // must be created after _projectName and the settings have been set.
            _playlistManager = new PlaylistManager()
            {
                ActiveProjectName = _projectName,
                AutoVaultEnabled = _settingsManager.Current.AutoVaultEnabled
            };
            // Corrupt or empty file warnings raised by the playlist manager are only shown as
            // warning toasts; nothing else reacts to them here.
            _playlistManager.CorruptOrEmptyFileDetected += (_, warnMsg) =>
            {
                ShowToast(warnMsg, ToastType.Warning);
            };

            // CueManager, AudioEngine ve playlist items ile başlatılır
            _cueManager = new CueManager(_audioEngine, _playlistManager.Items);
            _projectService = new ProjectService();
            _mediaBundler = new MediaBundler();
            _hotkeyManager = new HotkeyManager();
            
            // Settings.json'dan kaydedilmiş tüm özel kısayolları yükle
            _hotkeyManager.ApplyCustomShortcuts(
                _settingsManager.Current.ActionShortcuts,
                _settingsManager.Current.ChannelShortcuts,
                _settingsManager.Current.EffectShortcuts
            );
            
            // ShowToast is passed as a method group, so effect errors appear in the same toast
            // list as everything else.
            StageEffects = new StageEffectsPlayer(_audioEngine, ShowToast)
            {
                IsAntiRoboticEnabled = _settingsManager.Current.AntiRoboticEffectsEnabled
            };
            // StageProtection gets SyncAudioTimingsFromSettings as a callback, so it can push
            // timing changes back through this view model after the constructor has finished.
            StageProtection = new StageProtectionService(_settingsManager, _audioEngine, _playlistManager, ShowToast, SyncAudioTimingsFromSettings);
            // Keeps the effects player's anti-robotic flag in step whenever StageProtection
            // changes it, after the initial value taken from settings above.
            StageProtection.AntiRoboticEffectsChanged += (val) => StageEffects.IsAntiRoboticEnabled = val;

            // Arkaplan/Background hotkey'lerinin ana pencereden aktif takibi için proxy eşleştiricileri
            StageProtection.DynamicBackgroundKeyMatcher = (key, mods) => 
            {
                // Reads _playlistManager.Items on every call instead of capturing a copy, so cues
                // added later take part in background hotkey matching.
                return _hotkeyManager.IsAnyBackgroundActiveKey(key, mods, _playlistManager.Items);
            };
            StageProtection.DynamicBackgroundEffectKeyMatcher = (key) => 
            {
                // A pad number greater than zero counts as a match, and zero or a negative value
                // means the released key is bound to no effect pad.
                return _hotkeyManager.TryGetEffectPadNumberOnKeyUp(key) > 0;
            };
            StageProtection.BackgroundHotkeyManager = _hotkeyManager;

            // Otomatik yeniden bağlama (relink) klasörü geri çağırımı
            StageProtection.AutoRelinkFolderCallback = OnAutoRelinkFolderAsync;

            // Addons Manager Arayüz/Modal (UI) Geri Çağırımlarının Bağlanması
            AddonsManagerService.Instance.AttachUiCallbacks(ShowToast, (title, filter) => _dialogService.ShowOpenFileDialog(title, filter));

            // The final lambda runs when the foyer's showtime is reached: it starts the show
            // timer, tells the projection, and selects a cue only if none is selected yet.
            Fuaye = new FuayeService(_settingsManager, _audioEngine, _dialogService, ShowToast, () => 
            {
                EnsureShowTimerStarted();
                // Projection is null-checked because it is only assigned after this lambda is
                // built, even though by the time the callback fires it normally exists.
                Projection?.NotifyFuayeShowtimeReached();
                // Otomatik ilk cue seçimi (hiçbir zaman seçili cue yoksa ilkini seç)
                if (PlaylistVM != null && PlaylistVM.Items.Count > 0 && PlaylistVM.SelectedCue == null)
                {
                    // FirstOrDefault skips section headers; if every item is a header it returns
                    // null and the selection stays empty. PlaylistVM is also null-checked above
                    // because it is created after Fuaye.
                    PlaylistVM.SelectedCue = PlaylistVM.Items.FirstOrDefault(c => !c.IsSectionHeader);
                }
            });

            Fuaye.PlaylistChanged += MarkProjectDirty;
            // Any add, remove, move or replace on the cue list marks the project dirty, in
            // addition to foyer playlist changes.
            _playlistManager.Items.CollectionChanged += (_, _) => MarkProjectDirty();

            // The stage-lock check is passed as a lambda so the projection service reads the
            // current IsStageLocked at each call, not the value at construction.
            Projection = new ProjectionService(_settingsManager, _dialogService, ShowToast, () => IsStageLocked)
            {
                OnProjectDataMutated = MarkProjectDirty,
                OnProjectionTabRequested = () => Fuaye.IsProjectionTabSelected = true,
                ShowTimedToastCallback = (msg, tType, sec) => ShowTimedToast(msg, tType, sec),
                RequestFadeOutStageAudio = (inclCh) => 
                {
                    // Falls back to 3 seconds when the stage default is 0.1 or less; for example a
                    // default of 0 gives 3.0, while 2.5 is kept as 2.5.
                    double fadeSec = StageProtection.DefaultFadeOutSeconds > 0.1 ? StageProtection.DefaultFadeOutSeconds : 3.0;
                    // The sequential channel is faded whenever it is playing, and the numbered
                    // channels are faded only when the caller asks for them.
                    if (_audioEngine.SequentialChannel.Model.IsPlaying) _audioEngine.SequentialChannel.FadeOut(fadeSec);
                    if (inclCh)
                    {
                        foreach (var ch in _audioEngine.Channels)
                            if (ch.Model.IsPlaying) ch.FadeOut(fadeSec);
                    }
                },
                RequestStopStageAudioImmediate = (inclCh) =>
                {
                    // Stop is called on the sequential channel unconditionally, while StopAll for
                    // the other channels runs only when requested.
                    _audioEngine.SequentialChannel.Stop();
                    if (inclCh) _audioEngine.StopAll();
                },
                RequestSetStageDucking = (duck) =>
                {
                    // ToggleTalkoverCommand flips the state, so it runs only when the current
                    // state differs from the requested one; MasterControlVM is null until created
                    // further down, and a request before then is ignored.
                    if (MasterControlVM != null && MasterControlVM.IsTalkoverActive != duck)
                    {
                        MasterControlVM.ToggleTalkoverCommand.Execute(null);
                    }
                }
            };

            // Ses çalmadan önce perdenin görselini hazırlar (await)
            _audioEngine.PrepareStageVisualBeforePlayAsync = (cue) => Projection.PrepareForImmediateCueGoAsync(cue);

            // Projektörün beklediği sıradaki (hazırlanan) cue'yu anlık olarak bildir
            _cueManager.PropertyChanged += (_, e) => 
            {
                // Only changes to NextCue are forwarded to the projection; other cue-manager
                // property changes are ignored here.
                if (e.PropertyName == nameof(_cueManager.NextCue))
                {
                    Projection.NotifyNextStageCueChanged(_cueManager.NextCue);
                }
            };
            // The handler above reacts only to later changes, so the current next cue is pushed
            // once by hand to start the projection in sync.
            Projection.NotifyNextStageCueChanged(_cueManager.NextCue);

            // Devices are listed once at this point; later rescans happen through
            // RefreshAudioOutputDevices from the command and the language handler.
            foreach (var dev in AudioDeviceManager.GetOutputDevices())
            {
                AudioOutputDevices.Add(dev);
            }

            // Alt ViewModel'leri Başlat
            PlaylistVM = new PlaylistViewModel(
                _playlistManager, _cueManager, _audioEngine, _dialogService, Fuaye, StageProtection,
                ShowToast, AudioOutputDevices,
                OnPreviewAudioDeviceSelected,
                () => RefreshAudioOutputDevices(true))
            {
                TimeMachineSnapshotRequested = MarkProjectDirty,
                QuickRecoveryRequested = (desc, action) => MasterControlVM?.TriggerCustomRecovery(desc, action),
                AutoRelinkFolderRequested = OnAutoRelinkFolderAsync,
                OpenTrackEditRequested = (cue) => OpenTrackEditModalCommand?.Execute(cue),
                IsStageLockedGetter = () => IsStageLocked,
                GoShortcutBadgeGetter = () => _hotkeyManager.GetShortcutBadge(TheaterCommand.PlayPause),
                Projection = Projection
            };

            // The keyboard studio reads cues through a provider lambda, so it always sees the live
            // playlist, and it calls back to resync badges whenever shortcuts change.
            KeyboardStudioVM = new KeyboardStudioViewModel(
                _hotkeyManager,
                _settingsManager,
                StageEffects,
                _dialogService,
                cuesProvider: () => _playlistManager.Items,
                toastCallback: ShowToast,
                onShortcutsChangedCallback: SyncChannelAndEffectHotkeyBadges
            );

            StudioLibraryVM = new StudioAndLibraryViewModel(
                _audioEngine,
                _playlistManager,
                Fuaye,
                StageEffects,
                _settingsManager,
                ShowToast
            );

            // Audio Engine'e kaydedilmiş ana cihazlarını set et
            RestoreSavedAudioOutputDevices();

            // Read once and reused below, so the constructor argument and the later explicit
            // assignment use the same value.
            bool fadeOutIncludesChannelsOnStart = _settingsManager.Current.FadeOutIncludesChannels;
            // The master control gets the engine, the cue manager and callbacks for first GO,
            // clear-all confirmation and cut-stop; its fade-out-includes-channels changes are
            // passed on to StageProtection.
            MasterControlVM = new MasterControlViewModel(
                _audioEngine,
                _cueManager,
                ShowToast,
                OnFirstGoTriggered,
                RequestClearAllChannelsConfirmation,
                ExecuteCutStopAll,
                _hotkeyManager,
                fadeOutIncludesChannelsOnStart,
                val => StageProtection.SyncFadeOutIncludesChannelsFromExternal(val),
                stage: StageProtection,
                onFinalCompleteGoToFuaye: () =>
                {
                    // On finale completion the foyer tab is selected first, then a 3-second
                    // fade-in of foyer music is attempted, and the toast says whether the music
                    // actually started.
                    Fuaye.IsFuayeTabSelected = true;
                    if (Fuaye.StartEndingFuayeWithFadeIn(3.0))
                    {
                        ShowToast("👏 Final tamamlandı — Otomatik olarak ☕ Fuaye listesine geçildi ve Fuaye müziği başlatıldı.", 
                            ToastType.Success);
                    }
                    else
                    {
                        ShowToast("👏 Final tamamlandı — Otomatik olarak ☕ Fuaye listesine geçildi.", 
                            ToastType.Info);
                    }
                },
                isFuayeTabActive: () => Fuaye.IsFuayeTabSelected
            );
            StageProtection.FadeOutIncludesChannelsChanged += (val) =>
            {
                // Assigns only when the value differs, so a change that came from MasterControlVM
                // and echoed back through StageProtection does not set it again.
                if (MasterControlVM.FadeOutIncludesChannels != val) MasterControlVM.FadeOutIncludesChannels = val;
            };
            // MasterControlVM is passed through a getter, so StageProtection always reaches the
            // current instance instead of a captured one.
            StageProtection.AttachShowServices(Fuaye, StageEffects, _audioEngine.PreviewPlayer, () => MasterControlVM);

            // Sıralı kanal auto-follow ateşlenme notify
            _audioEngine.AutoFollowTriggered += OnAutoFollowTriggered;

            // Sıralı kanal state-change takibi (400ms debounce ile smooth/pürüzsüz UI senkronizasyonu)
            System.Windows.Threading.DispatcherTimer seqStopDebounceTimer = null;
            _audioEngine.SequentialChannel.StateChanged += (_, state) =>
            {
                // Stopping is passed on at once with no delay, and it neither stops nor replaces a
                // timer that is still pending from an earlier state.
                if (state == ChannelPlaybackState.Stopping)
                {
                    PlaylistVM.OnSequentialChannelStateChanged(state);
                    return;
                }

                // Any other state stops the pending timer and starts a new one, so within a burst
                // only the last state reaches PlaylistVM; for example Playing then Stopped 100 ms
                // apart delivers only Stopped, about 400 ms after it arrives.
                seqStopDebounceTimer?.Stop();
                // ApplicationIdle priority lets pending UI work finish before the state is applied
                // to the playlist view.
                seqStopDebounceTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ApplicationIdle)
                {
                    Interval = TimeSpan.FromMilliseconds(400)
                };
                seqStopDebounceTimer.Tick += (s, e) =>
                {
                    // Stops the current timer, which is this one because any earlier timer was
                    // already stopped, so each timer fires only once.
                    seqStopDebounceTimer?.Stop();
                    PlaylistVM.OnSequentialChannelStateChanged(state);
                };
                seqStopDebounceTimer.Start();
            };

            // Playback start and end on the sequential channel go to shared handlers that, going
            // by their names, serve every stage channel.
            _audioEngine.SequentialChannel.PlaybackStarted += OnAnyStageChannelPlaybackStarted;
            _audioEngine.SequentialChannel.PlaybackEnded += OnAnyStageChannelPlaybackEnded;

            // Timings are synced from settings before DefaultFadeOutSeconds is copied into the
            // master control, so it receives the synced value.
            SyncAudioTimingsFromSettings();
            MasterControlVM.MasterFadeOutSeconds = StageProtection.DefaultFadeOutSeconds;
            // Set again even though the constructor argument carried the same value, along with
            // vinyl brake on master fade-out turned off for every new session.
            MasterControlVM.FadeOutIncludesChannels = fadeOutIncludesChannelsOnStart;
            MasterControlVM.UseVinylBrakeOnMasterFadeOut = false;


            // Dil değişim bildirimini dinle
            LocalizationService.Instance.LanguageChanged += (_, _) =>
            {
                // Only the stage settings' language choice switches the language after start, so
                // it is kept for the next start here.
                _settingsManager.Current.LanguageCode = LocalizationService.Instance.CurrentLanguageCode;
                // The language code is saved whenever the language changes, so the next start
                // reads it in the language check near the top of this constructor.
                _settingsManager.Save();

                // These computed texts have no backing field that changes, so their bindings only
                // refresh when PropertyChanged is raised by hand.
                OnPropertyChanged(nameof(StageLockButtonText));
                OnPropertyChanged(nameof(MultiPlayButtonText));
                OnPropertyChanged(nameof(AddChannelButtonText));
                OnPropertyChanged(nameof(TrackEditModalHeaderText));
                OnPropertyChanged(nameof(TrackEditPanStatusText));
                OnPropertyChanged(nameof(TrackEditLufsStatusText));

                // Passing false asks the refresh to run without the behaviour the command path
                // requests with true.
                RefreshAudioOutputDevices(false);

                // Cues are renumbered before each item refreshes its own texts, so item texts are
                // rebuilt after the numbering.
                _playlistManager.RenumberCues();
                foreach (var item in _playlistManager.Items)
                {
                    item.NotifyLanguageChanged();
                }

                MasterControlVM.NotifyLanguageChanged();

                foreach (var gameItem in GamesLibrary)
                {
                    gameItem.RefreshLocalizedTexts();
                }

                // Eğer oyun listesindeyse dinamik yereli metni de anında güncelle
                if (GamesLibrary.Count > 0)
                {
                    // Counts only packages marked as downloaded locally; for example 5 listed
                    // items of which 3 are local give a count of 3 in the status line.
                    int localCount = GamesLibrary.Count(x => x.IsDownloadedLocally);
                    ServerConnectionStatusText = LocalizationService.Instance.IsEnglish
                        ? $"📂 Found {localCount} saved show packages in your local Shows folder."
                        : $"📂 Belgelerim\\GalnoVan Oyunlar klasöründe {localCount} kayıtlı oyun paketi bulundu.";
                }
                else
                {
                    // An empty library replaces the status with the no-saved-shows message in the
                    // new language.
                    ServerConnectionStatusText = LocalizationService.Instance.IsEnglish
                        ? "📂 No saved shows found in your local folder yet. Connect to a server URL above to download shows."
                        : "📂 Belgelerim\\GalnoVan Oyunlar klasöründe henüz kayıtlı oyun yok. Üstten bir sunucu adresine bağlanarak oyun indirebilirsiniz.";
                }
            };

            // The channel view models are built first and their hotkey badges synced after; the
            // ChannelsChanged handler below repeats the same order.
            RebuildChannelViewModels();
            SyncChannelAndEffectHotkeyBadges();

            // Any change to the hotkey bindings resyncs channel and effect badges.
            _hotkeyManager.BindingsChanged += (_, _) => SyncChannelAndEffectHotkeyBadges();
            // A second handler on the cue list keeps the keyboard studio's cue list current; it is
            // null-checked in case the event fires before the studio exists.
            _playlistManager.Items.CollectionChanged += (_, _) => KeyboardStudioVM?.RefreshAll();

            // When the engine adds or removes channels, the mixer view models are rebuilt, badges
            // resynced, and the add-channel and grid-size bindings told to re-read.
            _audioEngine.ChannelsChanged += (s, e) => 
            {
                RebuildChannelViewModels();
                SyncChannelAndEffectHotkeyBadges();
                OnPropertyChanged(nameof(CanAddChannel));
                OnPropertyChanged(nameof(AddChannelButtonText));
                OnPropertyChanged(nameof(MixerGridColumns));
                OnPropertyChanged(nameof(MixerGridRows));
            };

            _audioEngine.ErrorOccurred += (s, err) => 
            {
                // Engine errors both replace the status line, with a warning prefix, and show as
                // an error toast.
                StatusMessage = $"UYARI: {err}";
                ShowToast(err, ToastType.Error);
            };

            // Global Hotkey Binding Bağlantıları
            _hotkeyManager.CommandTriggered += OnTheaterCommandTriggered;
            _hotkeyManager.ChannelHotkeyTriggered += OnChannelHotkeyTriggered;
            _hotkeyManager.SpecificHotkeyTriggered += OnSpecificHotkeyTriggered;


            // Project file operations run as async commands and are bound to their handler methods
            // here.
            NewProjectCommand = new AsyncRelayCommand(OnNewProjectAsync);
            OpenProjectCommand = new AsyncRelayCommand(OnOpenProjectAsync);
            OpenFolderProjectCommand = new AsyncRelayCommand(OnOpenFolderProjectAsync);
            SaveProjectCommand = new AsyncRelayCommand(OnSaveProjectAsync);
            SaveProjectAsCommand = new AsyncRelayCommand(OnSaveProjectAsAsync);
            CompileToFolderCommand = new AsyncRelayCommand(OnCompileToFolderAsync);
            ExportZipPackageCommand = new AsyncRelayCommand(OnExportZipPackageAsync);
            BundleMediaCommand = new AsyncRelayCommand(OnBundleMediaAsync);
            AutoRelinkFolderCommand = new AsyncRelayCommand(OnAutoRelinkFolderAsync);
            
            ToggleNumberExportedMediaCommand = new RelayCommand(() =>
            {
                // Flips the export numbering flag held by StageProtection and shows a toast in the
                // current language describing the new state.
                StageProtection.NumberExportedMediaFiles = !StageProtection.NumberExportedMediaFiles;
                ShowToast(LocalizationService.Instance.IsEnglish 
                    ? (StageProtection.NumberExportedMediaFiles 
                        ? "🔢 Sequential Export ON: Exported audio will be named 01_..., 02_..." 
                        : "🔢 Sequential Export OFF: Original filenames will be preserved on export")
                    : (StageProtection.NumberExportedMediaFiles 
                        ? "🔢 Sıralı Dışa Aktarım AÇIK: Paketlenen sesler 01_..., 02_... şeklinde numaralandırılacak." 
                        : "🔢 Sıralı Dışa Aktarım KAPALI: Paketlemede orijinal dosya adları korunacak."),
                    ToastType.Info);
            });
            
            OpenKeyboardStudioFromTrackEditCommand = new RelayCommand(() =>
            {
                // Closes the track editor before opening the shortcut studio, filtered to the CUE
                // category and refreshed, so the two modals never show at once.
                IsTrackEditModalOpen = false;
                KeyboardStudioVM.SelectedCategoryFilter = "CUE";
                KeyboardStudioVM.RefreshAll();
                IsShortcutsModalOpen = true;
            });

            // The add-channel button is enabled by CanAddChannel, which the ChannelsChanged
            // handler above re-announces after every change.
            AddChannelCommand = new RelayCommand(OnAddChannel, () => CanAddChannel);
            RefreshAudioDevicesCommand = new RelayCommand(() => RefreshAudioOutputDevices(true));
            ToggleShowTimerCommand = new RelayCommand(OnToggleShowTimer);
            ResetShowTimerCommand = new RelayCommand(OnResetShowTimer);
            // The lock toggle just flips IsStageLocked; the rename and track-edit commands check
            // it before they open.
            ToggleStageLockCommand = new RelayCommand(() => IsStageLocked = !IsStageLocked);

            SelectCustomEffectFileCommand = new RelayCommand((param) =>
            {
                if (param is StageEffectPadItem pad)
                {
                    // The dialog filter accepts wav, mp3, ogg, flac and m4a, plus an all-files
                    // option.
                    var files = _dialogService.ShowOpenFileDialog(
                        $"Efekt [{pad.PadNumber} - {pad.Title}] İçin Ses Dosyası Seç (.wav / .mp3)",
                        "Ses Dosyaları (*.wav;*.mp3;*.ogg;*.flac;*.m4a)|*.wav;*.mp3;*.ogg;*.flac;*.m4a|Tüm Dosyalar (*.*)|*.*");
                    
                    // A null or empty result means the dialog was cancelled and the pad stays as
                    // it was; only the first selected file is used.
                    if (files != null && files.Length > 0)
                    {
                        StageEffects.AssignCustomEffectFile(pad.PadNumber, files[0]);
                    }
                }
            });

            SelectPadTailEffectFileCommand = new RelayCommand((param) =>
            {
                if (param is StageEffectPadItem pad)
                {
                    var files = _dialogService.ShowOpenFileDialog(
                        $"Efekt [{pad.PadNumber} - {pad.Title}] İçin Bitiş (Kuyruk) Sesi Seç (.wav / .mp3)",
                        "Ses Dosyaları (*.wav;*.mp3;*.ogg;*.flac;*.m4a)|*.wav;*.mp3;*.ogg;*.flac;*.m4a|Tüm Dosyalar (*.*)|*.*");
                    
                    if (files != null && files.Length > 0)
                    {
                        StageEffects.AssignTailEffectFile(pad.PadNumber, files[0]);
                    }
                }
            });

            TogglePadTailEffectCommand = new RelayCommand((param) =>
            {
                if (param is StageEffectPadItem pad)
                {
                    // A pad without tail audio opens the tail file picker instead of toggling, so
                    // enabling a tail always needs a file first.
                    if (!pad.HasTailAudio)
                    {
                        SelectPadTailEffectFileCommand.Execute(pad);
                    }
                    else
                    {
                        StageEffects.ToggleTailEffectEnabled(pad.PadNumber);
                    }
                }
            });

            ClearPadTailEffectCommand = new RelayCommand((param) =>
            {
                if (param is StageEffectPadItem pad)
                {
                    StageEffects.ClearTailEffectFile(pad.PadNumber);
                }
            });

            ResetEffectPadCommand = new RelayCommand((param) =>
            {
                if (param is StageEffectPadItem pad)
                {
                    StageEffects.ResetPadToDefault(pad.PadNumber);
                }
            });

            OpenEffectsFolderCommand = new RelayCommand(() =>
            {
                try
                {
                    // Opens the effects folder through the shell; any failure to launch is
                    // swallowed and nothing is shown to the user.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = StageEffectsPlayer.GetEffectsFolderPath(),
                        UseShellExecute = true
                    });
                }
                catch { }
            });


            // Proje Yeniden Adlandırma / Rename Modalı
            OpenRenameModalCommand = new RelayCommand(() =>
            {
                // Renaming is refused with a warning toast while the stage is locked, and the
                // modal does not open.
                if (IsStageLocked)
                {
                    ShowToast("🔒 Sahne kilidi açıkken proje adı değiştirilemez.", ToastType.Warning);
                    return;
                }
                RenameModalText = ProjectName;
                IsRenameModalOpen = true;
            });
            ConfirmRenameProjectCommand = new RelayCommand(() =>
            {
                // Blank or whitespace-only names are ignored, but the modal still closes; accepted
                // names are trimmed first.
                if (!string.IsNullOrWhiteSpace(RenameModalText))
                {
                    ProjectName = RenameModalText.Trim();
                    ShowToast($"✏ Proje adı \"{ProjectName}\" olarak güncellendi", ToastType.Success);
                }
                IsRenameModalOpen = false;
            });
            CloseRenameModalCommand = new RelayCommand(() =>
            {
                IsRenameModalOpen = false;
            });

            // Parça Özellikleri Modalı
            SelectTrackEditTab0Command = new RelayCommand(() => SelectedTrackEditTab = 0);
            SelectTrackEditTab1Command = new RelayCommand(() => SelectedTrackEditTab = 1);
            SelectTrackEditTab2Command = new RelayCommand(() => SelectedTrackEditTab = 2);

            BrowseTrackEditVisualCommand = new RelayCommand(() =>
            {
                var files = _dialogService.ShowOpenFileDialog(
                    "Bu Şarkıyla Birlikte Perdeye Girecek Görsel / Video Seç",
                    "Görsel & Video Dosyaları (*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Görseller (*.jpg;*.jpeg;*.png;*.webp;*.bmp)|*.jpg;*.jpeg;*.png;*.webp;*.bmp|Videolar (*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Tüm Dosyalar (*.*)|*.*");
                // Requires a non-blank first path; a cancelled dialog leaves the current visual
                // unchanged.
                if (files != null && files.Length > 0 && !string.IsNullOrWhiteSpace(files[0]))
                {
                    TrackEditVisualMediaPath = files[0];
                    // With auto-vault on, the chosen media is also backed up for the current
                    // project name in the background.
                    if (StageProtection.AutoVaultEnabled)
                    {
                        ProjectService.BackupFileToVaultInBackground(files[0], ProjectName);
                    }
                }
            });
            ClearTrackEditVisualCommand = new RelayCommand(() =>
            {
                TrackEditVisualMediaPath = string.Empty;
            });
            // A null parameter falls back to the same default value used by the reset command.
            SetTrackEditVisualTransitionCommand = new RelayCommand((p) => TrackEditVisualTransitionType = p?.ToString() ?? "Crossfade");
            SetTrackEditVisualFitCommand = new RelayCommand((p) => TrackEditVisualFitMode = p?.ToString() ?? "Uniform");
            SetTrackEditVisualEndCommand = new RelayCommand((p) => TrackEditVisualEndBehavior = p?.ToString() ?? "BlackoutOnEnd");
            ResetTrackEditVisualCommand = new RelayCommand(() =>
            {
                TrackEditVisualMediaPath = string.Empty;
                TrackEditVisualTransitionType = "Crossfade";
                TrackEditVisualFadeText = "1.0";
                TrackEditVisualLoop = true;
                TrackEditVisualFitMode = "Uniform";
                TrackEditVisualDelayText = "0";
                TrackEditVisualEndBehavior = "BlackoutOnEnd";
                // Reset sets the visual volume to 0, which differs from the audio volume reset to
                // 1.
                TrackEditVisualVolume = 0f;
            });

            AutoTrimTrackEditSilenceCommand = new AsyncRelayCommand(async () =>
            {
                // Does nothing when no cue is being edited, when it is a section header, or when
                // its file is missing.
                if (_editingCueItem == null || _editingCueItem.IsSectionHeader || !_editingCueItem.FileExists) return;
                
                // The silence scan runs on a worker thread, and the awaited result is applied back
                // on the UI thread.
                var result = await Task.Run(() => AudioAnalyzer.AnalyzeSilenceBounds(_editingCueItem.FilePath));
                
                // A start of 0.05 s or less shows as "00:00", and an end of 0.05 s or less shows
                // as empty, meaning no end trim.
                TrackEditStartTimeText = result.StartSeconds > 0.05 ? CueItem.FormatSecondsToClock(result.StartSeconds) : "00:00";
                TrackEditEndTimeText = result.EndSeconds > 0.05 ? CueItem.FormatSecondsToClock(result.EndSeconds) : string.Empty;
                
                if (result.FoundLeadingSilence || result.FoundTrailingSilence)
                {
                    ShowToast($"⚡ Boşluk algılandı ve dolduruldu: Başlangıç {TrackEditStartTimeText}{(string.IsNullOrEmpty(TrackEditEndTimeText) ? "" : $" • Bitiş {TrackEditEndTimeText}")}", ToastType.Success);
                }
                else
                {
                    ShowToast("✔ Parça başında veya sonunda kırpılacak sessiz boşluk bulunamadı.", ToastType.Info);
                }
            });

            SetTrackEditPanPresetCommand = new RelayCommand((param) =>
            {
                // Commas become dots before an invariant parse, so "-0,5" becomes -0.5; input that
                // cannot be parsed leaves the pan unchanged.
                if (param != null && float.TryParse(param.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var val))
                {
                    TrackEditPan = val;
                }
            });

            SetTrackEditOutputBusCommand = new RelayCommand((param) =>
            {
                // Non-integer parameters are ignored, leaving the output bus as it was.
                if (param != null && int.TryParse(param.ToString(), out var val))
                {
                    TrackEditOutputBus = val;
                }
            });

            SetTrackEditAcousticFilterCommand = new RelayCommand((param) =>
            {
                if (param is string filterName)
                {
                    TrackEditAcousticFilter = filterName;
                }
            });

            SetTrackEditSpeedPresetCommand = new RelayCommand((param) =>
            {
                if (param != null && float.TryParse(param.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var val))
                {
                    TrackEditPlaybackSpeed = val;
                }
            });

            SetTrackEditVinylBrakePresetCommand = new RelayCommand((param) =>
            {
                // Choosing a vinyl brake preset also switches the brake on, so the preset takes
                // effect without a second click.
                if (param != null && double.TryParse(param.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var val))
                {
                    TrackEditVinylBrakeSeconds = val;
                    TrackEditUseVinylBrake = true;
                }
            });

            NormalizeTrackEditCommand = new AsyncRelayCommand(async () =>
            {
                // The same guard as auto-trim: the cue must exist, not be a header, and have its
                // file on disk.
                if (_editingCueItem == null || _editingCueItem.IsSectionHeader || !_editingCueItem.FileExists) return;
                
                var result = await Task.Run(() => AudioAnalyzer.AnalyzeNormalizeGainDb(_editingCueItem.FilePath));
                
                TrackEditLufsGainDb = result.RecommendedGainDb;
                // Negative values already print their own minus sign, so only zero and positive
                // values get "+"; for example 2.34 shows as "+2.3 dB".
                string signStr = result.RecommendedGainDb >= 0 ? "+" : "";
                ShowToast($"⚖️ Standart Sahne Seviyesi hesaplandı: {signStr}{result.RecommendedGainDb:0.0} dB", ToastType.Success);
            });

            ResetTrackEditTimingCommand = new RelayCommand(() =>
            {
                TrackEditStartTimeText = "00:00";
                TrackEditEndTimeText = string.Empty;
                // Timing reset fades come from CueItem's global defaults, formatted with at most
                // one decimal in invariant culture.
                TrackEditFadeInText = CueItem.GlobalDefaultFadeInSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                TrackEditFadeOutText = CueItem.GlobalDefaultFadeOutSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                TrackEditAutoFadeIn = false;
                TrackEditAutoFollow = false;
                TrackEditAutoFollowCrossfade = false;
                TrackEditIsFinaleTrack = false;
                TrackEditLoopStartText = string.Empty;
                TrackEditLoopEndText = string.Empty;
                TrackEditAutoFollowDelayText = string.Empty;
                ShowToast("↺ Zamanlamalar, bağlama seçeneği ve döngü ayarları sıfırlandı.", ToastType.Info);
            });

            ResetTrackEditAudioAcousticCommand = new RelayCommand(() =>
            {
                TrackEditPan = 0f;
                // Audio reset returns pan, bus, filter, speed, brake, volume and gain to neutral
                // values; only the editor fields change until Confirm applies them.
                TrackEditOutputBus = 0;
                TrackEditAcousticFilter = "None";
                TrackEditPlaybackSpeed = 1f;
                TrackEditUseVinylBrake = false;
                TrackEditVinylBrakeSeconds = 1.0;
                TrackEditVolume = 1f;
                TrackEditLufsGainDb = 0f;
                ShowToast("↺ Ses ve akustik ayarlar varsayılan değerlere sıfırlandı.", ToastType.Info);
            });

            OpenTrackEditModalCommand = new RelayCommand((p) =>
            {
                // Editing is refused while the stage is locked.
                if (IsStageLocked)
                {
                    ShowToast("🔒 Sahne kilidi açıkken parça bilgileri düzenlenemez.", ToastType.Warning);
                    return;
                }
                // A CueItem passed as the parameter wins; otherwise the playlist's selected cue is
                // edited, and with neither, nothing opens.
                var cue = p as CueItem ?? PlaylistVM.SelectedCue;
                if (cue == null) return;
                
                // The edited cue is stored before the computed properties are raised, so their
                // bindings re-read against the new cue.
                _editingCueItem = cue;
                SelectedTrackEditTab = 0;

                OnPropertyChanged(nameof(IsEditingSectionHeader));
                OnPropertyChanged(nameof(IsEditingNormalTrack));
                OnPropertyChanged(nameof(CanResetTrackEditTiming));
                OnPropertyChanged(nameof(CanEditTrackBeMarkedFinale));
                OnPropertyChanged(nameof(TrackEditModalHeaderText));
                
                TrackEditTitleText = cue.Title;
                TrackEditNoteText = cue.CueNote;
                TrackEditHotkeyText = cue.Hotkey;
                
                // Values of 0.05 s or less count as unset: the start shows "00:00" and the end is
                // left empty.
                TrackEditStartTimeText = cue.StartTimeSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.StartTimeSeconds) : "00:00";
                TrackEditEndTimeText = cue.EndTimeSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.EndTimeSeconds) : string.Empty;

                // Split ve Kırpma Otomatik Süre Zekası (Parça çalıyorsa çalan saniyeyi koru, durmuşsa Orta nokta)
                double durSec = cue.Duration.TotalSeconds;
                double valStart = (cue.StartTimeSeconds > 0.05) ? cue.StartTimeSeconds : 0.0;
                // An end time that is unset or not below the duration falls back to the full
                // duration.
                double valEnd = (cue.EndTimeSeconds > 0.05 && cue.EndTimeSeconds < durSec) ? cue.EndTimeSeconds : durSec;

                // The split defaults to the middle of the trimmed range; for example start 10 s
                // and end 150 s give 80 s.
                double splitAuto = (valStart + valEnd) / 2.0;
                
                // When the preview player is on this cue and its position is more than 0.5 s
                // inside both ends, that position is used; the preview player is checked before
                // the sequential channel.
                if (PlaylistVM.PreviewPlayer.CurrentTrack == cue
                    && PlaylistVM.PreviewPlayer.Position.TotalSeconds > valStart + 0.5
                    && PlaylistVM.PreviewPlayer.Position.TotalSeconds < valEnd - 0.5)
                {
                    splitAuto = PlaylistVM.PreviewPlayer.Position.TotalSeconds;
                }
                else if (_audioEngine.SequentialChannel.CurrentCue == cue)
                {
                    // Otherwise, when the sequential channel holds this cue, its position is used
                    // under the same 0.5 s margin rule.
                    double curPos = _audioEngine.SequentialChannel.Model.Position.TotalSeconds;
                    if (curPos > valStart + 0.5 && curPos < valEnd - 0.5)
                    {
                        splitAuto = curPos;
                    }
                }

                // A split point of 0.5 s or less, such as on a cue with zero duration, falls back
                // to "00:30".
                TrackEditSplitTimeText = splitAuto > 0.5 ? CueItem.FormatSecondsToClock(splitAuto) : "00:30";
                
                TrackEditDurationInfoText = cue.Duration > TimeSpan.Zero
                    ? (LocalizationService.Instance.IsEnglish ? $"Total Duration: {cue.DurationString}" : $"Toplam Süre: {cue.DurationString}")
                    : string.Empty;

                // A fade of zero or less shows the global default instead of 0.
                TrackEditFadeInText = (cue.FadeInSeconds > 0 ? cue.FadeInSeconds : CueItem.GlobalDefaultFadeInSeconds).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                TrackEditFadeOutText = (cue.FadeOutSeconds > 0 ? cue.FadeOutSeconds : CueItem.GlobalDefaultFadeOutSeconds).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                TrackEditAutoFadeIn = cue.AutoFadeInOnPlay;
                TrackEditAutoFollow = cue.AutoFollow;
                TrackEditAutoFollowCrossfade = cue.AutoFollowCrossfade;
                TrackEditIsFinaleTrack = cue.IsFinaleTrack;
                TrackEditLoopStartText = cue.LoopStartSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.LoopStartSeconds) : string.Empty;
                TrackEditLoopEndText = cue.LoopEndSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.LoopEndSeconds) : string.Empty;
                TrackEditAutoFollowDelayText = cue.AutoFollowDelaySeconds > 0.05 ? cue.AutoFollowDelaySeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

                TrackEditPan = cue.Pan;
                TrackEditOutputBus = cue.OutputBus;
                TrackEditAcousticFilter = string.IsNullOrWhiteSpace(cue.AcousticFilter) ? "None" : cue.AcousticFilter;
                // Speed at or below 0.2, brake at or below 0.2 s, and volume at or below 0.01 all
                // show as 1.0 in the editor.
                TrackEditPlaybackSpeed = cue.PlaybackSpeed > 0.2f ? cue.PlaybackSpeed : 1.0f;
                TrackEditUseVinylBrake = cue.UseVinylBrakeOnStop;
                TrackEditVinylBrakeSeconds = cue.VinylBrakeSeconds > 0.2 ? cue.VinylBrakeSeconds : 1.0;
                TrackEditVolume = cue.Volume > 0.01f ? cue.Volume : 1.0f;
                TrackEditLufsGainDb = cue.LufsGainDb;


                TrackEditVisualMediaPath = cue.VisualMediaPath ?? string.Empty;
                TrackEditVisualTransitionType = string.IsNullOrWhiteSpace(cue.VisualTransitionType) ? "Crossfade" : cue.VisualTransitionType;
                TrackEditVisualFadeText = cue.VisualFadeSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                TrackEditVisualLoop = cue.VisualLoop;
                TrackEditVisualFitMode = string.IsNullOrWhiteSpace(cue.VisualFitMode) ? "Uniform" : cue.VisualFitMode;
                TrackEditVisualDelayText = cue.VisualStartDelaySeconds > 0.05 ? cue.VisualStartDelaySeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) : "0";
                TrackEditVisualEndBehavior = string.IsNullOrWhiteSpace(cue.VisualEndBehavior) ? "BlackoutOnEnd" : cue.VisualEndBehavior;
                TrackEditVisualVolume = cue.VisualVolume;

                // The modal opens only after every field has been filled, so it never shows values
                // left over from a previous cue.
                IsTrackEditModalOpen = true;
            });

            ClearTrackTrimRangeCommand = new RelayCommand(() =>
            {
                TrackEditStartTimeText = "00:00";
                TrackEditEndTimeText = string.Empty;
            });

            ClearTrackBridgeLoopCommand = new RelayCommand(() =>
            {
                TrackEditLoopStartText = string.Empty;
                TrackEditLoopEndText = string.Empty;
            });

            SplitEditingTrackCommand = new RelayCommand(() =>
            {
                if (_editingCueItem == null || _editingCueItem.IsSectionHeader) return;
                
                double totalSec = _editingCueItem.Duration.TotalSeconds;
                double curStart = _editingCueItem.StartTimeSeconds > 0.05 ? _editingCueItem.StartTimeSeconds : 0.0;
                double curEnd = (_editingCueItem.EndTimeSeconds > 0.05 && _editingCueItem.EndTimeSeconds < totalSec) ? _editingCueItem.EndTimeSeconds : totalSec;
                
                double splitPt = CueItem.ParseClockOrSeconds(TrackEditSplitTimeText);
                
                // The split must lie more than 0.3 s after the start and, when the end exceeds 1
                // s, more than 0.3 s before it; for start 0 and end 180 that allows 0.3 to 179.7 s
                // exclusive.
                if (splitPt <= curStart + 0.3 || (curEnd > 1.0 && splitPt >= curEnd - 0.3))
                {
                    // The warning shows a narrower range, from start+1 to max(1, end−1) seconds,
                    // than the check above actually enforces.
                    ShowToast($"⚠️ Bölünecek süre {CueItem.FormatSecondsToClock(curStart + 1)} ile {CueItem.FormatSecondsToClock(Math.Max(1.0, curEnd - 1.0))} arasında olmalıdır (Örn: 00:45).", ToastType.Warning);
                    return;
                }
                
                // Only a successful split closes the modal and marks the project dirty; on failure
                // the modal stays open.
                if (PlaylistVM.SplitCueTrackAtSeconds(_editingCueItem, splitPt))
                {
                    IsTrackEditModalOpen = false;
                    MarkProjectDirty();
                }
            });

            ConfirmTrackEditModalCommand = new RelayCommand(() =>
            {
                if (_editingCueItem != null)
                {
                    var editedTarget = _editingCueItem;

                    // 1. SNAPSHOT: Değişiklikten öncekini yedekle (Custom Undo / Redo)
                    var beforeSnapshot = editedTarget.CloneForUndo();
                    var prevFinaleTracks = _playlistManager.Items.Where(x => !x.IsSectionHeader && x.IsFinaleTrack && x != editedTarget).ToList();

                    // Hotkey Validation & Reservation Check
                    if (!editedTarget.IsSectionHeader)
                    {
                        // Hotkey checks come before any field is written, so each early return
                        // leaves the cue untouched and the modal open.
                        var hkInput = TrackEditHotkeyText?.Trim() ?? string.Empty;
                        if (!string.IsNullOrEmpty(hkInput))
                        {
                            // Unparseable text stops the whole confirm with a warning toast.
                            if (!HotkeyManager.TryParseGesture(hkInput, out var key, out var mods))
                            {
                                ShowToast(LocalizationService.Instance.IsEnglish 
                                    ? "⚠️ Invalid custom hotkey! Please enter a valid key like Q, W, or Shift+A." 
                                    : "⚠️ Geçersiz özel kısayol tuşu! Lütfen Q, W veya Shift+A gibi geçerli bir tuş girin.", 
                                    ToastType.Warning);
                                return;
                            }
                            
                            // The cue's own target id is passed, so its current binding does not
                            // count as a conflict with itself.
                            var conflict = _hotkeyManager.DetectConflict(key, mods, _playlistManager.Items, $"Cue:{editedTarget.Id}");
                            if (conflict != null)
                            {
                                // Reserved targets can never be taken over; the user is warned and
                                // the confirm stops.
                                if (conflict.TargetId.StartsWith("Reserved:", StringComparison.OrdinalIgnoreCase))
                                {
                                    ShowToast(LocalizationService.Instance.IsEnglish 
                                        ? $"⚠️ [{conflict.FormattedGesture}] is reserved for \"{conflict.DisplayName}\"!" 
                                        : $"⚠️ [{conflict.FormattedGesture}] tuşu \"{conflict.DisplayName}\" için ayrılmıştır!", 
                                        ToastType.Warning);
                                    return;
                                }

                                bool isEn = LocalizationService.Instance.IsEnglish;
                                // For any other conflict the user must agree to move the shortcut;
                                // declining stops the confirm with nothing changed.
                                if (!_dialogService.ShowConfirmation(
                                    isEn ? "Shortcut Conflict Detected" : "Kısayol Çakışması Tespit Edildi", 
                                    isEn 
                                        ? $"[{conflict.FormattedGesture}] is currently assigned to \"{conflict.DisplayName}\".\n\nDo you want to clear the previous shortcut and assign [{conflict.FormattedGesture}] to \"{editedTarget.Title}\"?"
                                        : $"[{conflict.FormattedGesture}] tuşu şu anda \"{conflict.DisplayName}\" için kayıtlı!\n\nEski kısayolu boşaltıp [{conflict.FormattedGesture}] tuşunu \"{editedTarget.Title}\" parçasına atamak istiyor musunuz?"))
                                {
                                    return; // Kullanıcı eski kısayolu korumak istedi, değişikliği durdur
                                }

                                // The old binding is cleared and the settings saved straight away,
                                // before the rest of the edit is applied.
                                _hotkeyManager.ClearBindingByTargetId(conflict.TargetId, _playlistManager.Items);
                                _hotkeyManager.SyncToAppSettings(_settingsManager.Current);
                                _settingsManager.Save();
                            }
                            
                            // The cue stores the formatted gesture from the parsed key and
                            // modifiers, not the raw typed text.
                            editedTarget.Hotkey = HotkeyManager.FormatDisplayGesture(key, mods);
                        }
                        else
                        {
                            // An empty hotkey field removes the cue's hotkey.
                            editedTarget.Hotkey = string.Empty;
                        }
                        KeyboardStudioVM.RefreshAll();
                    }

                    // Title
                    if (!string.IsNullOrWhiteSpace(TrackEditTitleText))
                    {
                        // A blank title is ignored, so the previous title stays; the note, by
                        // contrast, is always overwritten, with empty text when null.
                        editedTarget.Title = TrackEditTitleText.Trim();
                    }

                    // Operator Not
                    editedTarget.CueNote = TrackEditNoteText?.Trim() ?? string.Empty;

                    if (!editedTarget.IsSectionHeader)
                    {
                        // Start & End Time Limits & Crossing Validation
                        double sVal = CueItem.ParseClockOrSeconds(TrackEditStartTimeText);
                        double eVal = CueItem.ParseClockOrSeconds(TrackEditEndTimeText);
                        double dur = editedTarget.Duration.TotalSeconds;

                        // With a known duration above 0.5 s, the start is clamped to 0..dur−0.5
                        // and a set end to start+0.5..dur; for example dur 180, start 190, end 100
                        // gives start 179.5 and end 180.
                        if (dur > 0.5)
                        {
                            sVal = Math.Clamp(sVal, 0, Math.Max(0, dur - 0.5));
                            if (eVal > 0.05)
                            {
                                eVal = Math.Clamp(eVal, sVal + 0.5, dur);
                            }
                        }
                        else
                        {
                            // Without a usable duration only one rule applies: an end at or before
                            // the start is cleared to 0.
                            if (eVal > 0.05 && eVal <= sVal) eVal = 0.0;
                        }

                        editedTarget.StartTimeSeconds = sVal;
                        editedTarget.EndTimeSeconds = eVal;

                        // Fade In / Out Validation
                        if (double.TryParse((TrackEditFadeInText ?? CueItem.GlobalDefaultFadeInSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)).Trim().Replace(',', '.'),
                            System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var fi) && fi >= 0.1)
                        {
                            editedTarget.FadeInSeconds = Math.Clamp(Math.Round(fi, 1), 0.1, 60.0);
                        }
                        else
                        {
                            editedTarget.FadeInSeconds = CueItem.GlobalDefaultFadeInSeconds;
                        }

                        if (double.TryParse((TrackEditFadeOutText ?? CueItem.GlobalDefaultFadeOutSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)).Trim().Replace(',', '.'),
                            System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var fo) && fo >= 0.1)
                        {
                            editedTarget.FadeOutSeconds = Math.Clamp(Math.Round(fo, 1), 0.1, 60.0);
                        }
                        else
                        {
                            editedTarget.FadeOutSeconds = CueItem.GlobalDefaultFadeOutSeconds;
                        }

                        editedTarget.AutoFadeInOnPlay = TrackEditAutoFadeIn;
                        editedTarget.AutoFollow = TrackEditAutoFollow;
                        // Crossfade is stored only when auto-follow is also on.
                        editedTarget.AutoFollowCrossfade = TrackEditAutoFollow && TrackEditAutoFollowCrossfade;
                        
                        // Marking this cue as finale clears the flag on every other track, keeping
                        // at most one finale after the edit.
                        if (TrackEditIsFinaleTrack)
                        {
                            foreach (var otherFinale in prevFinaleTracks)
                            {
                                otherFinale.IsFinaleTrack = false;
                            }
                        }
                        editedTarget.IsFinaleTrack = TrackEditIsFinaleTrack;

                        // Loop Zaman Doğrulaması
                        double lStart = CueItem.ParseClockOrSeconds(TrackEditLoopStartText);
                        double lEnd = CueItem.ParseClockOrSeconds(TrackEditLoopEndText);

                        // A loop is kept only when its end is more than 0.3 s after its start; for
                        // example 10 s to 10.2 s clears both loop fields to 0.
                        if (lEnd > lStart + 0.3)
                        {
                            if (dur > 0.5)
                            {
                                // With a known duration, a kept loop is clamped into the track, so
                                // an end of 200 s on a 180 s track becomes 180 s.
                                lStart = Math.Clamp(lStart, 0, Math.Max(0, dur - 0.5));
                                lEnd = Math.Clamp(lEnd, lStart + 0.3, dur);
                            }
                            editedTarget.LoopStartSeconds = lStart;
                            editedTarget.LoopEndSeconds = lEnd;
                        }
                        else
                        {
                            editedTarget.LoopStartSeconds = 0;
                            editedTarget.LoopEndSeconds = 0;
                        }

                        // A delay of 0.1 s or more is rounded to one decimal and capped at 60 s;
                        // anything smaller or unparseable stores 0.
                        if (double.TryParse((TrackEditAutoFollowDelayText ?? "").Trim().Replace(',', '.'),
                            System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var afd) && afd >= 0.1)
                        {
                            editedTarget.AutoFollowDelaySeconds = Math.Clamp(Math.Round(afd, 1), 0.0, 60.0);
                        }
                        else
                        {
                            editedTarget.AutoFollowDelaySeconds = 0.0;
                        }

                        // Hot-Set Motor Ayarları
                        editedTarget.Pan = TrackEditPan;
                        editedTarget.OutputBus = TrackEditOutputBus;
                        editedTarget.AcousticFilter = TrackEditAcousticFilter;
                        editedTarget.PlaybackSpeed = TrackEditPlaybackSpeed;
                        editedTarget.UseVinylBrakeOnStop = TrackEditUseVinylBrake;
                        editedTarget.VinylBrakeSeconds = TrackEditVinylBrakeSeconds;
                        editedTarget.Volume = TrackEditVolume;
                        editedTarget.LufsGainDb = TrackEditLufsGainDb;

                        editedTarget.VisualMediaPath = (TrackEditVisualMediaPath ?? string.Empty).Trim();
                        editedTarget.VisualTransitionType = TrackEditVisualTransitionType;
                        // Visual fade has no lower threshold and is clamped to 0–30 s; unparseable
                        // text keeps the cue's previous value.
                        if (double.TryParse((TrackEditVisualFadeText ?? "1.0").Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var vf))
                        {
                            editedTarget.VisualFadeSeconds = Math.Clamp(vf, 0.0, 30.0);
                        }
                        editedTarget.VisualLoop = TrackEditVisualLoop;
                        editedTarget.VisualFitMode = TrackEditVisualFitMode;
                        editedTarget.VisualStartDelaySeconds = CueItem.ParseClockOrSeconds(TrackEditVisualDelayText);
                        editedTarget.VisualEndBehavior = TrackEditVisualEndBehavior;
                        editedTarget.VisualVolume = TrackEditVisualVolume;

                        // Badges are rebuilt from the new values before the live channel sync.
                        editedTarget.RefreshFadeBadges();
                        editedTarget.RefreshFeatureBadges();

                        // Yüklü ses kanallarının canlı senkronizasyonu
                        // Eğer parça şu anda bir kanalda yüklü/çalıyorsa, değişiklikleri anında yansıt
                        SyncCueSettingsToLoadedChannels(editedTarget);
                    }

                    // Taken after every change, hotkey included, so redo restores the complete
                    // edited state.
                    var afterSnapshot = editedTarget.CloneForUndo();

                    // 2. Geri Al / İleri Al (Redo) İşlemini Oluştur ve Kuyruğa Ekle
                    PlaylistVM.PushUndoAction(
                        $"\"{afterSnapshot.Title}\" düzenlendi",
                        undo: () =>
                        {
                            // Undo restores the before-snapshot and gives the finale flag back to
                            // the other tracks only when this edit was what made the cue the
                            // finale.
                            ApplyCueSnapshotProperties(editedTarget, beforeSnapshot);
                            if (afterSnapshot.IsFinaleTrack && !beforeSnapshot.IsFinaleTrack)
                            {
                                foreach (var otherFinale in prevFinaleTracks)
                                {
                                    otherFinale.IsFinaleTrack = true;
                                }
                            }
                            SyncCueSettingsToLoadedChannels(editedTarget);
                            _playlistManager.RenumberCues();
                            PlaylistVM.CuesView.Refresh();
                            PlaylistVM.NotifySelectedBannerUpdated();
                        },
                        redo: () =>
                        {
                            // Redo clears the other finale flags again whenever the after-state is
                            // a finale, and then applies the after-snapshot.
                            if (afterSnapshot.IsFinaleTrack)
                            {
                                foreach (var otherFinale in prevFinaleTracks)
                                {
                                    otherFinale.IsFinaleTrack = false;
                                }
                            }
                            ApplyCueSnapshotProperties(editedTarget, afterSnapshot);
                            SyncCueSettingsToLoadedChannels(editedTarget);
                            _playlistManager.RenumberCues();
                            PlaylistVM.CuesView.Refresh();
                            PlaylistVM.NotifySelectedBannerUpdated();
                        }
                    );

                    // Renumbering, refreshing the view and the banner, and updating the
                    // projection's next cue run after every confirm, header edits included.
                    _playlistManager.RenumberCues();
                    PlaylistVM.CuesView.Refresh();
                    PlaylistVM.NotifySelectedBannerUpdated();
                    Projection.NotifyNextStageCueChanged(_cueManager.NextCue);
                    
                    MarkProjectDirty();
                    ShowToast($"✔ \"{editedTarget.Title}\" bilgileri güncellendi", ToastType.Success);
                }
                // Closes the modal even when no cue was being edited.
                IsTrackEditModalOpen = false;
            });
            CloseTrackEditModalCommand = new RelayCommand(() =>
            {
                IsTrackEditModalOpen = false;
            });

            // Sıfırlama/Devam Onay Modalı Komutları
            ConfirmClearAllChannelsCommand = new RelayCommand(() =>
            {
                // Incremented atomically before anything stops, so code comparing against an
                // earlier captured _autoFollowCancelVersion sees a changed value.
                Interlocked.Increment(ref _autoFollowCancelVersion);
                IsClearConfirmModalOpen = false;
                // Clearing runs in a fixed order: effects, then the announcement and foyer, then
                // the stage visual, and the channels last through the master control.
                StageEffects.StopAllEffects();
                Fuaye.StopActiveAnnouncementAndRestoreFuaye();
                Fuaye.StopFuayeImmediate(false);
                Projection.ClearStageVisual(false);
                MasterControlVM.ExecuteClearAllChannelsConfirmed();
            });
            CloseClearConfirmModalCommand = new RelayCommand(() =>
            {
                IsClearConfirmModalOpen = false;
            });

            // Sahne Oyunu Seçimi ve Protokol Hazırlık Motoru Komutları
            OpenGamesModalCommand = new AsyncRelayCommand(async () =>
            {
                // The modal opens before the library refresh is awaited, so it is already visible
                // while the list loads.
                IsGamesModalOpen = true;
                await RefreshGamesLibraryAsync();
            });
            CloseGamesModalCommand = new RelayCommand(() =>
            {
                IsGamesModalOpen = false;
            });
            OpenSettingsModalCommand = new RelayCommand(() => IsSettingsModalOpen = true);
            CloseSettingsModalCommand = new RelayCommand(() => IsSettingsModalOpen = false);
            RefreshGamesLibraryCommand = new AsyncRelayCommand(RefreshGamesLibraryAsync);
            ConnectToGamesServerCommand = new AsyncRelayCommand(ConnectToGamesServerAsync);
            DisconnectGamesServerCommand = new AsyncRelayCommand(async () =>
            {
                // Disconnecting clears both fields, saves an empty URL and re-lists the games
                // library before the toast appears.
                CustomServerUrlText = string.Empty;
                CustomServerPasswordText = string.Empty;
                ProjectService.SaveCustomServerUrl(string.Empty);
                await RefreshGamesLibraryAsync();
                ShowToast("🔌 Sunucu bağlantısı kapatıldı.", ToastType.Info);
            });
            OpenServerSetupGuideCommand = new RelayCommand(() =>
            {
                try
                {
                    // Opens the server guide page in the default browser; launch failures are
                    // swallowed.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "https://www.stagedesk.example/rejiprogrami/sunucu/",
                        UseShellExecute = true
                    });
                }
                catch { }
            });
            OpenGamesFolderInExplorerCommand = new RelayCommand(OnOpenGamesFolderInExplorer);
            ChangeGamesFolderCommand = new AsyncRelayCommand(OnChangeGamesFolderAsync);

            // Hakkında ve Kısayollar Komutları
            OpenAboutModalCommand = new RelayCommand(() =>
            {
                // The about, update and shortcuts modals close each other, so only one of them is
                // open at a time.
                IsUpdateModalOpen = false;
                IsShortcutsModalOpen = false;
                IsAboutModalOpen = true;
            });
            CloseAboutModalCommand = new RelayCommand(() => IsAboutModalOpen = false);

            OpenShortcutsModalCommand = new RelayCommand(() =>
            {
                IsAboutModalOpen = false;
                IsUpdateModalOpen = false;
                KeyboardStudioVM.RefreshAll();
                IsShortcutsModalOpen = true;
            });
            CloseShortcutsModalCommand = new RelayCommand(() =>
            {
                // Any key capture in progress is cancelled before the shortcuts modal closes, so
                // it does not outlive the modal.
                KeyboardStudioVM.CancelActiveCapture();
                IsShortcutsModalOpen = false;
            });

            OpenWebSiteCommand = new RelayCommand(() =>
            {
                try { Process.Start(new ProcessStartInfo { FileName = "https://www.stagedesk.example", UseShellExecute = true }); } catch { }
            });
            OpenEmailCommand = new RelayCommand(() =>
            {
                // Copying to the clipboard and launching the mail handler each have their own try,
                // so a clipboard failure still attempts the mail link.
                try 
                { 
                    Clipboard.SetText("contact@stagedesk.example");
                    ShowToast(LocalizationService.Instance.IsEnglish ? "✉️ E-Mail copied to clipboard: contact@stagedesk.example" : "✉️ E-Posta adresi panoya kopyalandı: contact@stagedesk.example", ToastType.Info);
                } 
                catch { }
                
                try { Process.Start(new ProcessStartInfo { FileName = "mailto:contact@stagedesk.example", UseShellExecute = true }); } catch { }
            });
            OpenInstagramCommand = new RelayCommand(() =>
            {
                try { Process.Start(new ProcessStartInfo { FileName = "https://www.instagram.com/stagedesk.team/", UseShellExecute = true }); } catch { }
            });

            // Güncelleme Komutları
            OpenUpdateModalCommand = new AsyncRelayCommand(async () =>
            {
                IsAboutModalOpen = false;
                IsUpdateModalOpen = true;
                // Opening the update modal always runs a check that reports even when the app is
                // already up to date.
                await CheckForUpdatesInternalAsync(showToastIfUpToDate: true);
            });
            CloseUpdateModalCommand = new RelayCommand(() =>
            {
                // The modal cannot be closed while an update download is running.
                if (!IsDownloadingUpdate) IsUpdateModalOpen = false;
            });
            CheckForUpdatesCommand = new AsyncRelayCommand(() => CheckForUpdatesInternalAsync(showToastIfUpToDate: true));
            StartAutoUpdateCommand = new AsyncRelayCommand(ExecuteAutoUpdateAsync);
            OpenDownloadWebPageCommand = new RelayCommand(() =>
            {
                try { Process.Start(new ProcessStartInfo { FileName = "https://www.stagedesk.example/rejiprogrami/indir/", UseShellExecute = true }); } catch { }
            });

            // UI Meter Timer başlat (VU yenilemesi)
            _uiMeterTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(45) };
            _uiMeterTimer.Tick += (s, e) =>
            {
                MasterControlVM.RefreshMasterMeters();

                // StateChanged eventi kuyruk/async farkları sebebiyle kaçırılsa bile,
                // UI durduğunda peak seviyesi 0'a sıfırlanır ve VU hapsolmaz.
                if (!PlaylistVM.SequentialChannelVM.Model.IsPlaying && PlaylistVM.SequentialChannelVM.Model.VuPeak > 0)
                {
                    PlaylistVM.SequentialChannelVM.Model.PeakLevel = 0;
                }

                foreach (var ch in ChannelViewModels)
                {
                    if (!ch.Model.IsPlaying && ch.Model.VuPeak > 0)
                    {
                        ch.Model.PeakLevel = 0;
                    }
                }
            };
            _uiMeterTimer.Start();

            // Ticks every 250 ms for the wall clock, the show timer, the teleprompter and the
            // foyer countdown on the projection.
            _clockAndShowTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _clockAndShowTimer.Tick += (s, e) =>
            {
                CurrentClockText = DateTime.Now.ToString("HH:mm:ss");
                if (_showStopwatch.IsRunning)
                {
                    // The restored offset is added to the elapsed time; for example 10 minutes
                    // elapsed plus a 3600 s offset shows "01:10:00", and hours past 99 simply
                    // print more digits.
                    var total = _showStopwatch.Elapsed + TimeSpan.FromSeconds(_restoredShowTimerOffsetSeconds);
                    ShowTimerText = $"{(int)total.TotalHours:D2}:{total.Minutes:D2}:{total.Seconds:D2}";
                }

                if (PlaylistVM.IsTeleprompterVisible)
                {
                    // The teleprompter is refreshed only while it is visible.
                    PlaylistVM.RefreshTeleprompterState();
                }

                Projection.UpdateFuayeCountdownTick(Fuaye.CountdownRemainingClockText, Fuaye.IsCountdownActive, ProjectName);
            };
            _clockAndShowTimer.Start();

            // Zaman makinesi, otomatik kayıt, güncelleme denetimi ve telemetry heartbeat timer'ları
            _timeMachineDebounceTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            _timeMachineDebounceTimer.Tick += async (s, e) =>
            {
                _timeMachineDebounceTimer.Stop();
                if (!_isLoadingProjectOrSession && StageProtection.TimeMachineEnabled)
                {
                    await SaveCurrentSessionAsync();
                }
            };

            // Saves the session every 4 s without checking the time machine flag.
            _autoSaveTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            _autoSaveTimer.Tick += async (s, e) => await SaveCurrentSessionAsync();
            _autoSaveTimer.Start();

            _updateCheckTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(15) };
            _updateCheckTimer.Tick += async (s, e) => 
            { 
                // The periodic check is skipped while an update is already known, a check is
                // running or a download is in progress, and it never shows an up-to-date toast.
                if (!IsUpdateAvailable && !IsCheckingUpdate && !IsDownloadingUpdate)
                {
                    await CheckForUpdatesInternalAsync(showToastIfUpToDate: false);
                }
            };
            _updateCheckTimer.Start();

            _telemetryTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(3) };
            // Sends a "heartbeat" telemetry signal every 3 minutes.
            _telemetryTimer.Tick += async (s, e) => await SendTelemetrySignalAsync("heartbeat");
            _telemetryTimer.Start();

            // Fire-and-forget: the returned task is discarded so the constructor does not wait for
            // startup or telemetry work.
            _ = InitializeStartupAndTelemetryAsync();

            // An initial silent update check starts alongside, before the first 15-minute tick.
            _ = CheckForUpdatesInternalAsync(showToastIfUpToDate: false);
        }
    }
}
