using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LordeVio.Audio;
using LordeVio.Cues;
using LordeVio.Hotkeys;
using LordeVio.Models;
using LordeVio.Playback;
using LordeVio.Playlist;
using LordeVio.Projects;
using LordeVio.Services;
using LordeVio.Settings;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// The state the main window binds to and the handlers the constructor (MainViewModel.cs)
    /// wires up: toasts, the project files and the time machine, the live hotkeys, the channels
    /// and the sound cards, and the track editor's fields.
    /// </summary>
    public partial class MainViewModel
    {
        // How long a toast stays on screen when the caller gives no time of its own.
        private const double DefaultToastSeconds = 4.0;

        private const string NewProjectName = "Yeni Proje";

        private readonly Stopwatch _showStopwatch;
        private readonly IDialogService _dialogService;
        private readonly SettingsManager _settingsManager;
        private readonly AudioEngine _audioEngine;
        private readonly PlaylistManager _playlistManager;
        private readonly CueManager _cueManager;
        private readonly ProjectService _projectService;
        private readonly MediaBundler _mediaBundler;
        private readonly HotkeyManager _hotkeyManager;

        private readonly DispatcherTimer _uiMeterTimer;
        private readonly DispatcherTimer _clockAndShowTimer;
        // Null until the end of the constructor, while the handlers that mark the project dirty
        // are already attached.
        private readonly DispatcherTimer? _timeMachineDebounceTimer;
        private readonly DispatcherTimer _autoSaveTimer;
        private readonly DispatcherTimer _updateCheckTimer;
        private readonly DispatcherTimer _telemetryTimer;

        private int _autoFollowCancelVersion;
        private double _restoredShowTimerOffsetSeconds;
        private bool _isLoadingProjectOrSession;
        private bool _isSavingSession;
        private CueItem? _editingCueItem;

        // The .plato file Save writes to; null for a new show, a show folder or a package, which
        // Save first asks a place for.
        private string? _currentProjectFilePath;

        private string _projectName;
        private string _statusMessage;
        private string _currentClockText;
        private string _showTimerText;
        private bool _isStageLocked;
        private int _selectedAudioDevice;
        private int _selectedAuxAudioDevice;
        private string _customServerUrlText;
        private string _customServerPasswordText;
        private string _serverConnectionStatusText;
        private string _renameModalText;

        private bool _isRenameModalOpen;
        private bool _isTrackEditModalOpen;
        private bool _isShortcutsModalOpen;
        private bool _isAboutModalOpen;
        private bool _isUpdateModalOpen;
        private bool _isGamesModalOpen;
        private bool _isClearConfirmModalOpen;
        private bool _isSettingsModalOpen;
        private int _selectedTrackEditTab;

        private string _trackEditTitleText;
        private string _trackEditNoteText;
        private string _trackEditHotkeyText;
        private string _trackEditStartTimeText;
        private string _trackEditEndTimeText;
        private string _trackEditSplitTimeText;
        private string _trackEditDurationInfoText;
        private string _trackEditFadeInText;
        private string _trackEditFadeOutText;
        private string _trackEditLoopStartText;
        private string _trackEditLoopEndText;
        private string _trackEditAutoFollowDelayText;
        private bool _trackEditAutoFadeIn;
        private bool _trackEditAutoFollow;
        private bool _trackEditAutoFollowCrossfade;
        private bool _trackEditIsFinaleTrack;
        private float _trackEditPan;
        private int _trackEditOutputBus;
        private string _trackEditAcousticFilter;
        private float _trackEditPlaybackSpeed;
        private bool _trackEditUseVinylBrake;
        private double _trackEditVinylBrakeSeconds;
        private float _trackEditVolume;
        private float _trackEditLufsGainDb;
        private string _trackEditVisualMediaPath;
        private string _trackEditVisualTransitionType;
        private string _trackEditVisualFadeText;
        private bool _trackEditVisualLoop;
        private string _trackEditVisualFitMode;
        private string _trackEditVisualDelayText;
        private string _trackEditVisualEndBehavior;
        private float _trackEditVisualVolume;

        // The time machine's copy of the show, kept in the app-data folder.
        private static string SessionFilePath => Path.Combine(ProjectService.GetAppDataFolder(), "LastSession" + ProjectService.ProjectExtension);

        // === SERVICES AND SUB VIEW MODELS ===

        public ObservableCollection<AudioOutputDeviceItem> AudioOutputDevices { get; }
        public ObservableCollection<ChannelViewModel> ChannelViewModels { get; }
        public ObservableCollection<ToastMessage> Toasts { get; }
        public ObservableCollection<GameLibraryItem> GamesLibrary { get; }

        public StageEffectsPlayer StageEffects { get; }
        public StageProtectionService StageProtection { get; }
        public FuayeService Fuaye { get; }
        public ProjectionService Projection { get; }
        public PlaylistViewModel PlaylistVM { get; }
        public KeyboardStudioViewModel KeyboardStudioVM { get; }
        public StudioAndLibraryViewModel StudioLibraryVM { get; }
        public MasterControlViewModel MasterControlVM { get; }

        // === SHOW STATE ===

        /// <summary>
        /// The show's name. The playlist files its vault copies under it, so the two change
        /// together.
        /// </summary>
        public string ProjectName
        {
            get => _projectName;
            set
            {
                if (SetProperty(ref _projectName, value ?? string.Empty))
                {
                    _playlistManager.ActiveProjectName = _projectName;
                    MarkProjectDirty();
                }
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public string CurrentClockText
        {
            get => _currentClockText;
            set => SetProperty(ref _currentClockText, value);
        }

        public string ShowTimerText
        {
            get => _showTimerText;
            set => SetProperty(ref _showTimerText, value);
        }

        /// <summary>
        /// The live stage lock: while on, renaming, editing tracks, opening another show and
        /// clearing the channels are refused, and the window will not close.
        /// </summary>
        public bool IsStageLocked
        {
            get => _isStageLocked;
            set
            {
                if (SetProperty(ref _isStageLocked, value))
                {
                    OnPropertyChanged(nameof(StageLockButtonText));
                    ShowToast(value
                        ? "🔒 CANLI SAHNE KİLİDİ AKTİF: Yanlışlıkla silme, düzenleme ve pencereyi kapatma (Alt+F4 / ✕) engellendi."
                        : "🔓 Sahne kilidi kaldırıldı: Düzenleme ve kapatma kilidi açıldı.",
                        value ? ToastType.Warning : ToastType.Info);
                }
            }
        }

        public string StageLockButtonText => LocalizationService.Get(IsStageLocked ? "TopBar.StageLockLocked" : "TopBar.StageLockUnlocked");

        public string MultiPlayButtonText => LocalizationService.Get(_audioEngine.IsMultiPlayEnabled ? "Mixer.MultiPlayOnText" : "Mixer.MultiPlayOffText");

        private ICommand? _toggleMultiPlayCommand;

        /// <summary>
        /// The button that shows MultiPlayButtonText: switches between several channels sounding
        /// at once and single play, where a new channel stops the others. Saved at once.
        /// </summary>
        public ICommand ToggleMultiPlayCommand => _toggleMultiPlayCommand ??= new RelayCommand(() =>
        {
            _audioEngine.IsMultiPlayEnabled = !_audioEngine.IsMultiPlayEnabled;
            _settingsManager.Current.IsMultiPlayEnabled = _audioEngine.IsMultiPlayEnabled;
            _settingsManager.Save();
            OnPropertyChanged(nameof(MultiPlayButtonText));
            ShowToast(_audioEngine.IsMultiPlayEnabled
                ? "🔊 ÇOKLU ÇAL: ON — Birden fazla kanal aynı anda üst üste çalabilir."
                : "🎯 ÇOKLU ÇAL: OFF (TEK ÇAL) — Yeni kanal başladığında önceki kanallar anında kapatılır.", ToastType.Info);
        });

        /// <summary>
        /// The "Slow Kapat" check beside the multi-play button: in single play the channel playing
        /// before fades out instead of stopping at once. Saved at once.
        /// </summary>
        public bool IsSinglePlaySlowClose
        {
            get => _audioEngine.IsSinglePlaySlowClose;
            set
            {
                _audioEngine.IsSinglePlaySlowClose = value;
                _settingsManager.Current.IsSinglePlaySlowClose = value;
                _settingsManager.Save();
            }
        }

        // === MIXER CHANNELS ===

        public bool CanAddChannel => _audioEngine.CanAddChannel;

        public string AddChannelButtonText => LocalizationService.Get(CanAddChannel ? "Mixer.AddChannelButton" : "Mixer.MaxChannelButton");

        /// <summary>
        /// The channel grid stays close to square: 4 channels give 2 × 2, 5 or 6 give 3 × 2, and
        /// 7 to 9 give 3 × 3.
        /// </summary>
        public int MixerGridColumns => Math.Max(1, (int)Math.Ceiling(Math.Sqrt(_audioEngine.Channels.Count)));

        public int MixerGridRows => Math.Max(1, (int)Math.Ceiling(_audioEngine.Channels.Count / (double)MixerGridColumns));

        // === SOUND CARDS (positions in AudioOutputDevices' Index, -1 = system default) ===

        /// <summary>
        /// The card the stage channels play through. Choosing one routes the stage bus at once
        /// and remembers the card for the next start.
        /// </summary>
        public int SelectedAudioDevice
        {
            get => _selectedAudioDevice;
            set
            {
                if (SetProperty(ref _selectedAudioDevice, value))
                {
                    RouteAudioOutput(AudioOutputRole.Stage, value, "🔊 Kanal Çıkışı yönlendirildi:");
                }
            }
        }

        /// <summary>
        /// The card of the 3rd (aux) output, the on-stage speaker that cues routed to bus 1 or 2
        /// play on.
        /// </summary>
        public int SelectedAuxAudioDevice
        {
            get => _selectedAuxAudioDevice;
            set
            {
                if (SetProperty(ref _selectedAuxAudioDevice, value))
                {
                    RouteAudioOutput(AudioOutputRole.Aux, value, "📻 3. Çıkış (Sahne İçi Hoparlör) yönlendirildi:");
                }
            }
        }

        // === MODALS ===

        public bool IsRenameModalOpen
        {
            get => _isRenameModalOpen;
            set => SetProperty(ref _isRenameModalOpen, value);
        }

        public string RenameModalText
        {
            get => _renameModalText;
            set => SetProperty(ref _renameModalText, value);
        }

        public bool IsTrackEditModalOpen
        {
            get => _isTrackEditModalOpen;
            set => SetProperty(ref _isTrackEditModalOpen, value);
        }

        public bool IsShortcutsModalOpen
        {
            get => _isShortcutsModalOpen;
            set => SetProperty(ref _isShortcutsModalOpen, value);
        }

        public bool IsAboutModalOpen
        {
            get => _isAboutModalOpen;
            set => SetProperty(ref _isAboutModalOpen, value);
        }

        public bool IsUpdateModalOpen
        {
            get => _isUpdateModalOpen;
            set => SetProperty(ref _isUpdateModalOpen, value);
        }

        public bool IsGamesModalOpen
        {
            get => _isGamesModalOpen;
            set => SetProperty(ref _isGamesModalOpen, value);
        }

        public bool IsClearConfirmModalOpen
        {
            get => _isClearConfirmModalOpen;
            set => SetProperty(ref _isClearConfirmModalOpen, value);
        }

        public bool IsSettingsModalOpen
        {
            get => _isSettingsModalOpen;
            set => SetProperty(ref _isSettingsModalOpen, value);
        }

        // === GAMES LIBRARY ===

        public string CustomServerUrlText
        {
            get => _customServerUrlText;
            set => SetProperty(ref _customServerUrlText, value);
        }

        public string CustomServerPasswordText
        {
            get => _customServerPasswordText;
            set => SetProperty(ref _customServerPasswordText, value);
        }

        public string ServerConnectionStatusText
        {
            get => _serverConnectionStatusText;
            set => SetProperty(ref _serverConnectionStatusText, value);
        }

        // === TRACK EDITOR ===

        /// <summary>
        /// 0 = general and timing, 1 = audio and acoustics, 2 = projection.
        /// </summary>
        public int SelectedTrackEditTab
        {
            get => _selectedTrackEditTab;
            set => SetProperty(ref _selectedTrackEditTab, value);
        }

        public bool IsEditingSectionHeader => _editingCueItem?.IsSectionHeader == true;

        public bool IsEditingNormalTrack => _editingCueItem != null && !_editingCueItem.IsSectionHeader;

        // Timing, the finale mark and the other track settings apply to tracks, not to section
        // headers (act dividers), which only have a title and a note.
        public bool CanResetTrackEditTiming => IsEditingNormalTrack;

        public bool CanEditTrackBeMarkedFinale => IsEditingNormalTrack;

        public string TrackEditModalHeaderText
        {
            get
            {
                if (_editingCueItem == null) return string.Empty;
                bool isEn = LocalizationService.Instance.IsEnglish;
                if (_editingCueItem.IsSectionHeader) return isEn ? "✏ EDIT SECTION DIVIDER" : "✏ BÖLÜM AYRACINI DÜZENLE";
                return isEn ? $"✏ TRACK PROPERTIES: {_editingCueItem.Title}" : $"✏ PARÇA ÖZELLİKLERİ: {_editingCueItem.Title}";
            }
        }

        /// <summary>
        /// For example "Hoparlör Yönü: ⦿ Merkez (C)", or "Hoparlör Yönü: ◀ %50 Sol (L)" for a pan
        /// of -0.5.
        /// </summary>
        public string TrackEditPanStatusText
        {
            get
            {
                bool isEn = LocalizationService.Instance.IsEnglish;
                int percent = (int)Math.Round(Math.Abs(TrackEditPan) * 100);
                if (percent == 0) return isEn ? "Speaker Pan: ⦿ Center (C)" : "Hoparlör Yönü: ⦿ Merkez (C)";
                if (TrackEditPan < 0) return isEn ? $"Speaker Pan: ◀ {percent}% Left (L)" : $"Hoparlör Yönü: ◀ %{percent} Sol (L)";
                return isEn ? $"Speaker Pan: {percent}% Right (R) ▶" : $"Hoparlör Yönü: %{percent} Sağ (R) ▶";
            }
        }

        /// <summary>
        /// The loudness gain with its sign, for example "+3.2 dB" or "-1.5 dB".
        /// </summary>
        public string TrackEditLufsStatusText
        {
            get
            {
                string gain = (TrackEditLufsGainDb >= 0 ? "+" : "") + TrackEditLufsGainDb.ToString("0.0", CultureInfo.InvariantCulture) + " dB";
                return LocalizationService.Instance.IsEnglish ? $"Loudness gain: {gain}" : $"Ses seviyesi kazancı: {gain}";
            }
        }

        public string TrackEditTitleText
        {
            get => _trackEditTitleText;
            set => SetProperty(ref _trackEditTitleText, value);
        }

        public string TrackEditNoteText
        {
            get => _trackEditNoteText;
            set => SetProperty(ref _trackEditNoteText, value);
        }

        public string TrackEditHotkeyText
        {
            get => _trackEditHotkeyText;
            set => SetProperty(ref _trackEditHotkeyText, value);
        }

        public string TrackEditStartTimeText
        {
            get => _trackEditStartTimeText;
            set => SetProperty(ref _trackEditStartTimeText, value);
        }

        public string TrackEditEndTimeText
        {
            get => _trackEditEndTimeText;
            set => SetProperty(ref _trackEditEndTimeText, value);
        }

        public string TrackEditSplitTimeText
        {
            get => _trackEditSplitTimeText;
            set => SetProperty(ref _trackEditSplitTimeText, value);
        }

        public string TrackEditDurationInfoText
        {
            get => _trackEditDurationInfoText;
            set => SetProperty(ref _trackEditDurationInfoText, value);
        }

        public string TrackEditFadeInText
        {
            get => _trackEditFadeInText;
            set => SetProperty(ref _trackEditFadeInText, value);
        }

        public string TrackEditFadeOutText
        {
            get => _trackEditFadeOutText;
            set => SetProperty(ref _trackEditFadeOutText, value);
        }

        public string TrackEditLoopStartText
        {
            get => _trackEditLoopStartText;
            set => SetProperty(ref _trackEditLoopStartText, value);
        }

        public string TrackEditLoopEndText
        {
            get => _trackEditLoopEndText;
            set => SetProperty(ref _trackEditLoopEndText, value);
        }

        public string TrackEditAutoFollowDelayText
        {
            get => _trackEditAutoFollowDelayText;
            set => SetProperty(ref _trackEditAutoFollowDelayText, value);
        }

        public bool TrackEditAutoFadeIn
        {
            get => _trackEditAutoFadeIn;
            set => SetProperty(ref _trackEditAutoFadeIn, value);
        }

        public bool TrackEditAutoFollow
        {
            get => _trackEditAutoFollow;
            set => SetProperty(ref _trackEditAutoFollow, value);
        }

        public bool TrackEditAutoFollowCrossfade
        {
            get => _trackEditAutoFollowCrossfade;
            set => SetProperty(ref _trackEditAutoFollowCrossfade, value);
        }

        public bool TrackEditIsFinaleTrack
        {
            get => _trackEditIsFinaleTrack;
            set => SetProperty(ref _trackEditIsFinaleTrack, value);
        }

        public float TrackEditPan
        {
            get => _trackEditPan;
            set
            {
                if (SetProperty(ref _trackEditPan, value)) OnPropertyChanged(nameof(TrackEditPanStatusText));
            }
        }

        /// <summary>
        /// 0 = main stage speakers, 1 = the 3rd (aux) output, 2 = both.
        /// </summary>
        public int TrackEditOutputBus
        {
            get => _trackEditOutputBus;
            set => SetProperty(ref _trackEditOutputBus, value);
        }

        public string TrackEditAcousticFilter
        {
            get => _trackEditAcousticFilter;
            set => SetProperty(ref _trackEditAcousticFilter, value);
        }

        public float TrackEditPlaybackSpeed
        {
            get => _trackEditPlaybackSpeed;
            set => SetProperty(ref _trackEditPlaybackSpeed, value);
        }

        public bool TrackEditUseVinylBrake
        {
            get => _trackEditUseVinylBrake;
            set => SetProperty(ref _trackEditUseVinylBrake, value);
        }

        public double TrackEditVinylBrakeSeconds
        {
            get => _trackEditVinylBrakeSeconds;
            set => SetProperty(ref _trackEditVinylBrakeSeconds, value);
        }

        public float TrackEditVolume
        {
            get => _trackEditVolume;
            set => SetProperty(ref _trackEditVolume, value);
        }

        public float TrackEditLufsGainDb
        {
            get => _trackEditLufsGainDb;
            set
            {
                if (SetProperty(ref _trackEditLufsGainDb, value)) OnPropertyChanged(nameof(TrackEditLufsStatusText));
            }
        }

        public string TrackEditVisualMediaPath
        {
            get => _trackEditVisualMediaPath;
            set => SetProperty(ref _trackEditVisualMediaPath, value);
        }

        public string TrackEditVisualTransitionType
        {
            get => _trackEditVisualTransitionType;
            set => SetProperty(ref _trackEditVisualTransitionType, value);
        }

        public string TrackEditVisualFadeText
        {
            get => _trackEditVisualFadeText;
            set => SetProperty(ref _trackEditVisualFadeText, value);
        }

        public bool TrackEditVisualLoop
        {
            get => _trackEditVisualLoop;
            set => SetProperty(ref _trackEditVisualLoop, value);
        }

        public string TrackEditVisualFitMode
        {
            get => _trackEditVisualFitMode;
            set => SetProperty(ref _trackEditVisualFitMode, value);
        }

        public string TrackEditVisualDelayText
        {
            get => _trackEditVisualDelayText;
            set => SetProperty(ref _trackEditVisualDelayText, value);
        }

        public string TrackEditVisualEndBehavior
        {
            get => _trackEditVisualEndBehavior;
            set => SetProperty(ref _trackEditVisualEndBehavior, value);
        }

        public float TrackEditVisualVolume
        {
            get => _trackEditVisualVolume;
            set => SetProperty(ref _trackEditVisualVolume, value);
        }

        // === COMMANDS (created in the constructor) ===

        public ICommand NewProjectCommand { get; }
        public ICommand OpenProjectCommand { get; }
        public ICommand OpenFolderProjectCommand { get; }
        public ICommand SaveProjectCommand { get; }
        public ICommand SaveProjectAsCommand { get; }
        public ICommand CompileToFolderCommand { get; }
        public ICommand ExportZipPackageCommand { get; }
        public ICommand BundleMediaCommand { get; }
        public ICommand AutoRelinkFolderCommand { get; }
        public ICommand ToggleNumberExportedMediaCommand { get; }
        public ICommand OpenKeyboardStudioFromTrackEditCommand { get; }
        public ICommand AddChannelCommand { get; }
        public ICommand RefreshAudioDevicesCommand { get; }
        public ICommand ToggleShowTimerCommand { get; }
        public ICommand ResetShowTimerCommand { get; }
        public ICommand ToggleStageLockCommand { get; }
        public ICommand SelectCustomEffectFileCommand { get; }
        public ICommand SelectPadTailEffectFileCommand { get; }
        public ICommand TogglePadTailEffectCommand { get; }
        public ICommand ClearPadTailEffectCommand { get; }
        public ICommand ResetEffectPadCommand { get; }
        public ICommand OpenEffectsFolderCommand { get; }
        public ICommand OpenRenameModalCommand { get; }
        public ICommand ConfirmRenameProjectCommand { get; }
        public ICommand CloseRenameModalCommand { get; }
        public ICommand SelectTrackEditTab0Command { get; }
        public ICommand SelectTrackEditTab1Command { get; }
        public ICommand SelectTrackEditTab2Command { get; }
        public ICommand BrowseTrackEditVisualCommand { get; }
        public ICommand ClearTrackEditVisualCommand { get; }
        public ICommand SetTrackEditVisualTransitionCommand { get; }
        public ICommand SetTrackEditVisualFitCommand { get; }
        public ICommand SetTrackEditVisualEndCommand { get; }
        public ICommand ResetTrackEditVisualCommand { get; }
        public ICommand AutoTrimTrackEditSilenceCommand { get; }
        public ICommand SetTrackEditPanPresetCommand { get; }
        public ICommand SetTrackEditOutputBusCommand { get; }
        public ICommand SetTrackEditAcousticFilterCommand { get; }
        public ICommand SetTrackEditSpeedPresetCommand { get; }
        public ICommand SetTrackEditVinylBrakePresetCommand { get; }
        public ICommand NormalizeTrackEditCommand { get; }
        public ICommand ResetTrackEditTimingCommand { get; }
        public ICommand ResetTrackEditAudioAcousticCommand { get; }
        public ICommand OpenTrackEditModalCommand { get; }
        public ICommand ClearTrackTrimRangeCommand { get; }
        public ICommand ClearTrackBridgeLoopCommand { get; }
        public ICommand SplitEditingTrackCommand { get; }
        public ICommand ConfirmTrackEditModalCommand { get; }
        public ICommand CloseTrackEditModalCommand { get; }
        public ICommand ConfirmClearAllChannelsCommand { get; }
        public ICommand CloseClearConfirmModalCommand { get; }
        public ICommand OpenGamesModalCommand { get; }
        public ICommand CloseGamesModalCommand { get; }
        public ICommand OpenSettingsModalCommand { get; }
        public ICommand CloseSettingsModalCommand { get; }
        public ICommand RefreshGamesLibraryCommand { get; }
        public ICommand ConnectToGamesServerCommand { get; }
        public ICommand DisconnectGamesServerCommand { get; }
        public ICommand OpenServerSetupGuideCommand { get; }
        public ICommand OpenGamesFolderInExplorerCommand { get; }
        public ICommand ChangeGamesFolderCommand { get; }
        public ICommand OpenAboutModalCommand { get; }
        public ICommand CloseAboutModalCommand { get; }
        public ICommand OpenShortcutsModalCommand { get; }
        public ICommand CloseShortcutsModalCommand { get; }
        public ICommand OpenWebSiteCommand { get; }
        public ICommand OpenEmailCommand { get; }
        public ICommand OpenInstagramCommand { get; }
        public ICommand OpenUpdateModalCommand { get; }
        public ICommand CloseUpdateModalCommand { get; }
        public ICommand CheckForUpdatesCommand { get; }
        public ICommand StartAutoUpdateCommand { get; }
        public ICommand OpenDownloadWebPageCommand { get; }

        // === TOASTS ===

        public void ShowToast(string message, ToastType type)
        {
            ShowTimedToast(message, type, DefaultToastSeconds);
        }

        /// <summary>
        /// Adds a toast for the given time. Services call this from worker threads too, so it
        /// moves to the UI thread first. Turkish text is shown in English when the UI is English.
        /// </summary>
        public void ShowTimedToast(string message, ToastType type, double seconds)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(() => ShowTimedToast(message, type, seconds));
                return;
            }

            var toast = new ToastMessage(LocalizationService.TranslateRuntimeMessage(message), type, seconds > 0 ? seconds : DefaultToastSeconds);
            Toasts.Add(toast);
            var expiry = new DispatcherTimer { Interval = TimeSpan.FromSeconds(toast.DurationSeconds) };
            expiry.Tick += (_, _) =>
            {
                expiry.Stop();
                Toasts.Remove(toast);
            };
            expiry.Start();
        }

        // === PROJECT FILES ===

        /// <summary>
        /// Restarts the time machine's 800 ms wait, so a burst of changes is saved once, after the
        /// last of them.
        /// </summary>
        private void MarkProjectDirty()
        {
            if (_timeMachineDebounceTimer == null) return;
            _timeMachineDebounceTimer.Stop();
            _timeMachineDebounceTimer.Start();
        }

        private Task OnNewProjectAsync()
        {
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken dışarıdan yeni proje açılamaz!", ToastType.Warning);
                return Task.CompletedTask;
            }

            _isLoadingProjectOrSession = true;
            try
            {
                ApplyProjectData(new ProjectData { ProjectName = NewProjectName });
                _currentProjectFilePath = null;
            }
            finally
            {
                _isLoadingProjectOrSession = false;
            }
            ShowToast(LocalizationService.Instance.IsEnglish
                ? "📄 New show started: stage and playlist cleared."
                : "📄 Yeni proje başlatıldı: Sahne ve çalma listesi temizlendi.", ToastType.Info);
            return Task.CompletedTask;
        }

        private async Task OnOpenProjectAsync()
        {
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken dışarıdan yeni proje açılamaz!", ToastType.Warning);
                return;
            }

            var files = _dialogService.ShowOpenFileDialog(
                LocalizationService.Instance.IsEnglish ? "Open Project or Show Package" : "Proje veya Oyun Paketi Aç",
                "GalnoVan Projeleri (*.plato;*.json;*.zip)|*.plato;*.json;*.zip|Tüm Dosyalar (*.*)|*.*");
            if (files == null || files.Length == 0) return;
            await OpenProjectFileAsync(files[0]);
        }

        /// <summary>
        /// Loads a .plato project, a legacy .json list or a .plato.zip package as the show. Only
        /// a .plato file is saved back in place; the others get a new file at the next save.
        /// </summary>
        private Task OpenProjectFileAsync(string path)
        {
            return LoadShowAsync(() => _projectService.LoadProjectAsync(path),
                path.EndsWith(ProjectService.ProjectExtension, StringComparison.OrdinalIgnoreCase) ? path : null);
        }

        private async Task OnOpenFolderProjectAsync()
        {
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken dışarıdan yeni proje açılamaz!", ToastType.Warning);
                return;
            }

            var folder = _dialogService.ShowFolderDialog(LocalizationService.Instance.IsEnglish
                ? "Choose a show folder (its sesler folder holds the audio)"
                : "Oyun Klasörü Seç (sesler klasöründeki ses dosyalarıyla)");
            if (string.IsNullOrWhiteSpace(folder)) return;
            await LoadShowAsync(() => _projectService.LoadFolderProjectAsync(folder), null);
        }

        private async Task LoadShowAsync(Func<Task<ProjectData>> load, string? projectFilePath)
        {
            // The time machine does not save while the show is replaced.
            _isLoadingProjectOrSession = true;
            try
            {
                var project = await load();
                ApplyProjectData(project);
                _currentProjectFilePath = projectFilePath;
                ShowToast($"📂 \"{ProjectName}\" yüklendi ({project.Cues.Count(c => !c.IsSectionHeader)} parça)", ToastType.Success);
            }
            catch (Exception ex)
            {
                ShowToast(LocalizationService.Instance.IsEnglish
                    ? $"The project could not be opened: {ex.Message}"
                    : $"Proje açılamadı: {ex.Message}", ToastType.Error);
            }
            finally
            {
                _isLoadingProjectOrSession = false;
            }
        }

        /// <summary>
        /// Makes a loaded project the show: its name, cues, projection list and foyer screen, and
        /// its foyer playlist. What the channels held and the undo steps belong to the old show,
        /// so they are dropped.
        /// </summary>
        private void ApplyProjectData(ProjectData project)
        {
            _audioEngine.ClearAllChannels();
            _audioEngine.PreviewPlayer.Stop();

            ProjectName = string.IsNullOrWhiteSpace(project.ProjectName) ? NewProjectName : project.ProjectName;
            _playlistManager.LoadCues(project.Cues);
            PlaylistVM.ClearHistory();
            Projection.LoadFromProjectDtos(project.ProjectionItems ?? new List<ProjectionItemDto>(), project.FuayeProjection, project.BaseFolder);
            Fuaye.LoadFromProjectData(project);
            PlaylistVM.SelectedCue = _cueManager.NextCue;
        }

        private ProjectData BuildProjectData()
        {
            var project = _projectService.CreateProjectData(ProjectName, _playlistManager.Items);
            project.ProjectionItems = Projection.ExportProjectionDtos();
            project.FuayeProjection = Projection.ExportFuayeProjectionDto();
            Fuaye.ExportToProjectData(project);
            return project;
        }

        private async Task OnSaveProjectAsync()
        {
            if (string.IsNullOrEmpty(_currentProjectFilePath))
            {
                await OnSaveProjectAsAsync();
                return;
            }
            await SaveProjectToAsync(_currentProjectFilePath);
        }

        private async Task OnSaveProjectAsAsync()
        {
            var path = _dialogService.ShowSaveFileDialog(
                LocalizationService.Instance.IsEnglish ? "Save Project As" : "Projeyi Farklı Kaydet",
                "GalnoVan Projesi (*.plato)|*.plato",
                ProjectService.ProjectExtension,
                ProjectService.SanitizeFileName(ProjectName) + ProjectService.ProjectExtension);
            if (string.IsNullOrWhiteSpace(path)) return;
            await SaveProjectToAsync(path);
        }

        private async Task SaveProjectToAsync(string path)
        {
            try
            {
                await _projectService.SaveProjectAsync(path, BuildProjectData());
                _currentProjectFilePath = path;
                ShowToast($"💾 Proje kaydedildi: {ProjectName}", ToastType.Success);
            }
            catch
            {
                ShowToast("Proje kaydedilemedi!", ToastType.Error);
            }
        }

        private bool HasMediaToBundle()
        {
            return _playlistManager.Items.Concat(Fuaye.Items).Any(c => !c.IsSectionHeader);
        }

        // The projection's list items and foyer slides travel in gorseller/ with the cue visuals.
        private static IEnumerable<string> ExtraVisualPaths(ProjectData project)
        {
            return project.ProjectionItems.Select(i => i.FilePath)
                .Concat(project.FuayeProjection?.Slides.Select(s => s.FilePath) ?? Enumerable.Empty<string>());
        }

        private async Task OnCompileToFolderAsync()
        {
            if (!HasMediaToBundle())
            {
                ShowToast("Derlemek için önce çalma listesine veya Fuaye'ye ses dosyaları ekleyin!", ToastType.Warning);
                return;
            }

            var folder = _dialogService.ShowFolderDialog(LocalizationService.Instance.IsEnglish
                ? "Choose where to create the show folder"
                : "Oyun Klasörünün Oluşturulacağı Yeri Seç");
            if (string.IsNullOrWhiteSpace(folder)) return;

            ShowToast("📁 Proje, sahne ve fuaye ses dosyaları klasöre derleniyor...", ToastType.Info);
            try
            {
                // The show gets a folder of its own, named after it, so its files do not mix
                // with what the chosen folder already holds.
                var project = BuildProjectData();
                string target = Path.Combine(folder, ProjectService.SanitizeFileName(ProjectName));
                await _mediaBundler.CompileToFolderAsync(project, target, StageProtection.NumberExportedMediaFiles, ExtraVisualPaths(project));
                ShowToast(LocalizationService.Instance.IsEnglish
                    ? $"📁 Show folder ready: {target}"
                    : $"📁 Oyun klasörü hazır: {target}", ToastType.Success);
            }
            catch
            {
                ShowToast("Klasöre derleme sırasında bir hata oluştu!", ToastType.Error);
            }
        }

        private async Task OnExportZipPackageAsync()
        {
            if (!HasMediaToBundle())
            {
                ShowToast("Paketlemek için önce çalma listesine veya Fuaye'ye ses dosyaları ekleyin!", ToastType.Warning);
                return;
            }

            var path = _dialogService.ShowSaveFileDialog(
                LocalizationService.Instance.IsEnglish ? "Export Show Package (.plato.zip)" : "Oyun Paketini Dışa Aktar (.plato.zip)",
                "GalnoVan Oyun Paketi (*.plato.zip)|*.plato.zip",
                ".zip",
                ProjectService.SanitizeFileName(ProjectName) + ProjectService.PackageExtension);
            if (string.IsNullOrWhiteSpace(path)) return;

            ShowToast("📦 .plato.zip oyun paketi hazırlanıyor...", ToastType.Info);
            try
            {
                var project = BuildProjectData();
                await _mediaBundler.ExportZipPackageAsync(project, path, StageProtection.NumberExportedMediaFiles, ExtraVisualPaths(project));
                ShowToast(LocalizationService.Instance.IsEnglish
                    ? $"📦 Show package ready: {Path.GetFileName(path)}"
                    : $"📦 Oyun paketi hazır: {Path.GetFileName(path)}", ToastType.Success);
            }
            catch
            {
                ShowToast("ZIP paketi oluşturulurken hata oluştu!", ToastType.Error);
            }
        }

        /// <summary>
        /// Copies the show's media next to its project file (sesler/, gorseller/), points the
        /// stage and foyer tracks at the copies and saves the project. A show with no file yet
        /// is saved first.
        /// </summary>
        private async Task OnBundleMediaAsync()
        {
            if (!HasMediaToBundle())
            {
                ShowToast("Derlemek için önce çalma listesine veya Fuaye'ye ses dosyaları ekleyin!", ToastType.Warning);
                return;
            }
            if (string.IsNullOrEmpty(_currentProjectFilePath))
            {
                await OnSaveProjectAsAsync();
                if (string.IsNullOrEmpty(_currentProjectFilePath)) return;
            }

            string projectFile = _currentProjectFilePath;
            try
            {
                int repointed = await _mediaBundler.BundleMediaAsync(_playlistManager.Items.Concat(Fuaye.Items).ToList(), Path.GetDirectoryName(projectFile)!,
                    StageProtection.NumberExportedMediaFiles, ExtraVisualPaths(BuildProjectData()));
                await _projectService.SaveProjectAsync(projectFile, BuildProjectData());
                MarkProjectDirty();
                ShowToast(LocalizationService.Instance.IsEnglish
                    ? $"🗂 Media of {repointed} tracks gathered into the project folder and saved."
                    : $"🗂 {repointed} parçanın medyası proje klasörüne toplandı ve kaydedildi.", ToastType.Success);
            }
            catch
            {
                ShowToast("Klasöre derleme sırasında bir hata oluştu!", ToastType.Error);
            }
        }

        /// <summary>
        /// Relinks every missing audio or visual file of the playlist to a file of the same name
        /// in a folder the operator picks (subfolders included).
        /// </summary>
        private async Task OnAutoRelinkFolderAsync()
        {
            var folder = _dialogService.ShowFolderDialog(LocalizationService.Instance.IsEnglish
                ? "Choose the folder to search for missing files"
                : "Eksik Dosyaların Aranacağı Klasörü Seç");
            if (string.IsNullOrWhiteSpace(folder)) return;

            try
            {
                int relinked = await _playlistManager.RelinkMissingFilesAsync(folder);
                bool isEn = LocalizationService.Instance.IsEnglish;
                if (relinked > 0)
                {
                    MarkProjectDirty();
                    ShowToast(isEn ? $"🔗 {relinked} missing files relinked successfully." : $"🔗 {relinked} eksik dosya başarıyla bağlandı.", ToastType.Success);
                }
                else
                {
                    ShowToast(isEn ? "🔗 No missing file of the playlist was found in that folder." : "🔗 Bu klasörde çalma listesinin eksik dosyalarından hiçbiri bulunamadı.", ToastType.Info);
                }
            }
            catch (Exception ex)
            {
                ShowToast(LocalizationService.Instance.IsEnglish ? $"Relink failed: {ex.Message}" : $"Yeniden bağlama başarısız: {ex.Message}", ToastType.Error);
            }
        }

        // === TIME MACHINE ===

        /// <summary>
        /// Saves the show as it stands (playlist, foyer, projection, the next cue and the show
        /// time) for the next start. Both save timers call this, and the 4 s one has no guard of
        /// its own, so the load guard and the time-machine switch are checked here: a half-loaded
        /// show must not overwrite the last session. Only one save runs at a time.
        /// </summary>
        private async Task SaveCurrentSessionAsync()
        {
            if (_isLoadingProjectOrSession || _isSavingSession || !StageProtection.TimeMachineEnabled) return;
            _isSavingSession = true;
            try
            {
                var session = BuildProjectData();
                session.SessionNextCueId = _cueManager.NextCue?.Id;
                session.SessionShowTimerSeconds = _showStopwatch.Elapsed.TotalSeconds + _restoredShowTimerOffsetSeconds;
                session.SessionProjectFilePath = _currentProjectFilePath;
                await _projectService.SaveProjectAsync(SessionFilePath, session);
            }
            catch { }
            finally
            {
                _isSavingSession = false;
            }
        }

        /// <summary>
        /// At start: brings back the last session when the time machine is on, then sends the
        /// startup signal. Its task is not awaited, so it catches everything itself.
        /// </summary>
        private async Task InitializeStartupAndTelemetryAsync()
        {
            // The guard is raised before the first await, so neither save timer can write the
            // empty new show over the session while it is read back.
            _isLoadingProjectOrSession = true;
            try
            {
                if (StageProtection.TimeMachineEnabled && File.Exists(SessionFilePath))
                {
                    var session = await _projectService.LoadProjectAsync(SessionFilePath);
                    ApplyProjectData(session);
                    _currentProjectFilePath = session.SessionProjectFilePath;

                    var next = _playlistManager.Items.FirstOrDefault(c => c.Id == session.SessionNextCueId);
                    if (next != null)
                    {
                        _cueManager.NextCue = next;
                        PlaylistVM.SelectedCue = next;
                    }

                    // The show time goes on from where it stood; the stopwatch starts again with
                    // the first GO.
                    _restoredShowTimerOffsetSeconds = session.SessionShowTimerSeconds;
                    var shown = TimeSpan.FromSeconds(_restoredShowTimerOffsetSeconds);
                    ShowTimerText = $"{(int)shown.TotalHours:D2}:{shown.Minutes:D2}:{shown.Seconds:D2}";

                    if (session.Cues.Count > 0)
                    {
                        ShowToast($"⏱️ Zaman Makinesi: Son oturum kaldığı parçadan geri yüklendi{(next != null ? $" · Sıradaki: {next.Title}" : "")}", ToastType.Success);
                    }
                }
            }
            catch { }
            finally
            {
                _isLoadingProjectOrSession = false;
            }

            try
            {
                await SendTelemetrySignalAsync("startup");
            }
            catch { }
        }

        // === SHOW TIMER ===

        private void EnsureShowTimerStarted()
        {
            if (!_showStopwatch.IsRunning) _showStopwatch.Start();
        }

        private void OnToggleShowTimer()
        {
            if (_showStopwatch.IsRunning) _showStopwatch.Stop();
            else _showStopwatch.Start();
        }

        private void OnResetShowTimer()
        {
            _showStopwatch.Reset();
            _restoredShowTimerOffsetSeconds = 0;
            ShowTimerText = "00:00:00";
        }

        // === TRANSPORT (MasterControlViewModel's callbacks) ===

        // The first GO of the show starts the show timer.
        private void OnFirstGoTriggered()
        {
            EnsureShowTimerStarted();
        }

        private void RequestClearAllChannelsConfirmation()
        {
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken kanallar temizlenemez! Önce üstten kilidi açın.", ToastType.Warning);
                return;
            }
            if (_audioEngine.SequentialChannel.CurrentCue == null && _audioEngine.Channels.All(c => c.CurrentCue == null))
            {
                ShowToast("Temizlenecek yüklü veya aktif bir kanal bulunmuyor.", ToastType.Info);
                return;
            }
            IsClearConfirmModalOpen = true;
        }

        /// <summary>
        /// STOP ALL (ESC), after MasterControlViewModel noted what was sounding for its recovery:
        /// cuts the stage, the channels, the effects and the foyer at once. The cues stay loaded
        /// and cued, and the projection drops a pending visual (and clears the stage when set to).
        /// </summary>
        private void ExecuteCutStopAll()
        {
            Interlocked.Increment(ref _autoFollowCancelVersion);
            _audioEngine.StopAll();
            StageEffects.StopAllEffects();
            Fuaye.StopActiveAnnouncementAndRestoreFuaye();
            Fuaye.StopFuayeImmediate(false);
            Projection.HandlePanicStopAll();
            ShowToast("■ TÜMÜ DURDURULDU (Cut) — Tüm kanal ve çalma listesi sesleri anında kesildi (Parçalar HAZIR bekliyor).", ToastType.Warning);
        }

        /// <summary>
        /// CueManager has already started the follow by the time this runs (its handler comes
        /// first); this only tells the operator.
        /// </summary>
        private void OnAutoFollowTriggered(object? sender, CueItem cue)
        {
            var followed = _cueManager.GetCueAfter(cue);
            if (followed == null) return;
            string message = cue.AutoFollowCrossfade
                ? $"🌊 Geçişli Zincir (Crossfade): \"{followed.Title}\" otomatik başlatıldı"
                : $"⛓️ Otomatik Zincir: \"{followed.Title}\" otomatik başlatıldı";
            StatusMessage = LocalizationService.TranslateRuntimeMessage(message);
            ShowToast(message, ToastType.Info);
        }

        // A cue that starts on the sequential channel brings its visual to the stage (at once or
        // after its visual delay).
        private void OnAnyStageChannelPlaybackStarted(object? sender, CueItem cue)
        {
            Projection.TriggerCueProjection(cue);
        }

        // The projection takes the visual down unless the cue holds it on screen.
        private void OnAnyStageChannelPlaybackEnded(object? sender, CueItem cue)
        {
            Projection.NotifySequentialCueStopped(cue);
        }

        /// <summary>
        /// The stage settings' fade-out time serves the master fade [F] and every cue whose own
        /// fade-out is 0; a time of 0.1 s or less falls back to 3 s, as the projection's fade
        /// does. StageProtectionService calls this when the time changes, and could before the
        /// master control exists.
        /// </summary>
        private void SyncAudioTimingsFromSettings()
        {
            double fadeOut = StageProtection.DefaultFadeOutSeconds > 0.1 ? StageProtection.DefaultFadeOutSeconds : 3.0;
            CueItem.GlobalDefaultFadeOutSeconds = fadeOut;
            if (MasterControlVM != null) MasterControlVM.MasterFadeOutSeconds = fadeOut;
        }

        // === LIVE HOTKEYS ===

        /// <summary>
        /// A key pressed in the main window: the stage command, channel, pad or cue that owns the
        /// gesture runs. False when none owns it, so the key goes on to the focused control.
        /// </summary>
        public bool HandleWindowKeyDown(Key key, ModifierKeys modifiers)
        {
            return _hotkeyManager.ProcessKeyDown(key, modifiers, _playlistManager.Items);
        }

        /// <summary>
        /// A key released in the main window: a held effect pad stops and plays its tail.
        /// </summary>
        public void HandleWindowKeyUp(Key key)
        {
            int pad = _hotkeyManager.TryGetEffectPadNumberOnKeyUp(key);
            if (pad > 0) StageEffects.ReleasePad(pad);
        }

        /// <summary>
        /// A stage key: each command does what its button does.
        /// </summary>
        private void OnTheaterCommandTriggered(object? sender, TheaterCommand command)
        {
            switch (command)
            {
                case TheaterCommand.PlayPause:
                    MasterControlVM.GoCommand.Execute(null);
                    break;
                case TheaterCommand.StopAll:
                    MasterControlVM.StopAllCommand.Execute(null);
                    break;
                case TheaterCommand.ResumeLastStopped:
                    MasterControlVM.ResumeLastStoppedCommand.Execute(null);
                    break;
                case TheaterCommand.FadeOut:
                    MasterControlVM.FadeOutCommand.Execute(null);
                    break;
                case TheaterCommand.FadeOutChannels:
                    MasterControlVM.FadeOutChannelsCommand.Execute(null);
                    break;
                case TheaterCommand.Talkover:
                    MasterControlVM.ToggleTalkoverCommand.Execute(null);
                    break;
                case TheaterCommand.CueSelected:
                    CueSelectedTrackOnFreeChannel();
                    break;
                case TheaterCommand.ToggleTeleprompter:
                    PlaylistVM.ToggleTeleprompterCommand.Execute(null);
                    break;
                case TheaterCommand.ToggleBlackout:
                    Projection.ToggleBlackout();
                    break;
                case TheaterCommand.ClearAllChannels:
                    RequestClearAllChannelsConfirmation();
                    break;
            }
        }

        /// <summary>
        /// Cue (C): loads the selected track onto the first empty mixer channel without playing
        /// it.
        /// </summary>
        private void CueSelectedTrackOnFreeChannel()
        {
            var deck = ChannelViewModels.FirstOrDefault(c => c.Channel.CurrentCue == null);
            if (deck == null)
            {
                ShowToast(LocalizationService.Instance.IsEnglish ? "No empty channel is left to cue the track on." : "Parçayı hazırlamak için boş kanal kalmadı.", ToastType.Warning);
                return;
            }
            deck.CueSelectedCommand.Execute(null);
        }

        // F1–F9: the channel's play / pause.
        private void OnChannelHotkeyTriggered(object? sender, int channelNumber)
        {
            ChannelViewModels.FirstOrDefault(c => c.Model.ChannelNumber == channelNumber)?.PlayPauseCommand.Execute(null);
        }

        // A cue's own key starts it on the sequential channel; a pad key plays its effect, held
        // until the key comes up (HandleWindowKeyUp), so a hold sustains and ends with the tail.
        private void OnSpecificHotkeyTriggered(object? sender, SpecificHotkeyEventArgs e)
        {
            if (e.Cue != null)
            {
                PlaylistVM.SequentialChannelVM.LoadCue(e.Cue, autoPlay: true);
            }
            else if (e.EffectPadNumber > 0)
            {
                StageEffects.TriggerPad(e.EffectPadNumber, holdToPlay: true);
            }
        }

        /// <summary>
        /// Writes the current shortcuts onto the channel decks and effect pads, and has the
        /// transport and the playlist read their keys again.
        /// </summary>
        private void SyncChannelAndEffectHotkeyBadges()
        {
            foreach (var deck in ChannelViewModels)
            {
                deck.HotkeyBadge = _hotkeyManager.ChannelBindings.FirstOrDefault(b => b.Number == deck.Model.ChannelNumber)?.DisplayString ?? string.Empty;
            }
            foreach (var pad in StageEffects.Pads)
            {
                pad.HotkeyBadge = _hotkeyManager.EffectBindings.FirstOrDefault(b => b.Number == pad.PadNumber)?.DisplayString ?? string.Empty;
            }
            MasterControlVM.RefreshShortcutBadges();
            PlaylistVM.RefreshShortcutBadges();
        }

        // === CHANNELS AND SOUND CARDS ===

        private void OnAddChannel()
        {
            if (!_audioEngine.AddChannel())
            {
                ShowToast("Maksimum 9 kanal eklenebilir!", ToastType.Warning);
            }
        }

        // One deck per mixer channel of the engine; a deck plays the track selected in the
        // playlist.
        private void RebuildChannelViewModels()
        {
            ChannelViewModels.Clear();
            foreach (var channel in _audioEngine.Channels)
            {
                ChannelViewModels.Add(new ChannelViewModel(channel, () => PlaylistVM.SelectedCue, ShowToast));
            }
        }

        private void OnPreviewAudioDeviceSelected(int deviceIndex)
        {
            RouteAudioOutput(AudioOutputRole.Preview, deviceIndex, "🎧 Liste Çıkışı (Ön Dinleme) yönlendirildi:");
        }

        /// <summary>
        /// Plays a bus through the chosen card and remembers the card by its id for the next
        /// start. When the card can't be opened the engine reports it and nothing is saved.
        /// </summary>
        private void RouteAudioOutput(AudioOutputRole role, int deviceIndex, string toastPrefix)
        {
            if (!_audioEngine.SetOutputDevice(role, deviceIndex)) return;

            var device = AudioOutputDevices.FirstOrDefault(d => d.Index == deviceIndex);
            string deviceId = device?.DeviceId ?? string.Empty;
            switch (role)
            {
                case AudioOutputRole.Stage:
                    _settingsManager.Current.StageOutputDeviceId = deviceId;
                    break;
                case AudioOutputRole.Aux:
                    _settingsManager.Current.AuxOutputDeviceId = deviceId;
                    break;
                default:
                    _settingsManager.Current.PreviewOutputDeviceId = deviceId;
                    break;
            }
            _settingsManager.Save();
            ShowToast($"{toastPrefix} {device?.DisplayName ?? "Varsayılan Ses Çıkışı"}", ToastType.Success);
        }

        // The position of a saved card in the current list; -1 (system default) when it is not
        // connected or none was chosen.
        private int FindAudioDeviceIndex(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId)) return -1;
            return AudioOutputDevices.FirstOrDefault(d => d.DeviceId == deviceId)?.Index ?? -1;
        }

        /// <summary>
        /// Opens the stage, aux and preview outputs on the saved cards (the system default for a
        /// card that is not there). Nothing sounds before this.
        /// </summary>
        private void RestoreSavedAudioOutputDevices()
        {
            var settings = _settingsManager.Current;
            _selectedAudioDevice = FindAudioDeviceIndex(settings.StageOutputDeviceId);
            _selectedAuxAudioDevice = FindAudioDeviceIndex(settings.AuxOutputDeviceId);
            PlaylistVM.SelectedPreviewDeviceIndex = FindAudioDeviceIndex(settings.PreviewOutputDeviceId);
            _audioEngine.SetOutputDevice(AudioOutputRole.Stage, _selectedAudioDevice);
            _audioEngine.SetOutputDevice(AudioOutputRole.Aux, _selectedAuxAudioDevice);
            _audioEngine.SetOutputDevice(AudioOutputRole.Preview, PlaylistVM.SelectedPreviewDeviceIndex);
            OnPropertyChanged(nameof(SelectedAudioDevice));
            OnPropertyChanged(nameof(SelectedAuxAudioDevice));
        }

        /// <summary>
        /// Lists the sound cards again, in the same collection (PlaylistViewModel shares it). With
        /// forceAppend (the refresh button) the list is refilled and counted in a toast;
        /// otherwise (a language switch) only a list that differs is refilled. Cards keep their
        /// choice by id; a bus whose card moved or went away is opened again on its place in the
        /// new list, the system default for a card that is gone.
        /// </summary>
        private void RefreshAudioOutputDevices(bool forceAppend)
        {
            var devices = AudioDeviceManager.GetOutputDevices();
            if (forceAppend || !devices.SequenceEqual(AudioOutputDevices))
            {
                AudioOutputDevices.Clear();
                foreach (var device in devices) AudioOutputDevices.Add(device);

                var settings = _settingsManager.Current;
                _selectedAudioDevice = ReopenMovedOutput(AudioOutputRole.Stage, settings.StageOutputDeviceId, _selectedAudioDevice);
                _selectedAuxAudioDevice = ReopenMovedOutput(AudioOutputRole.Aux, settings.AuxOutputDeviceId, _selectedAuxAudioDevice);
                PlaylistVM.SelectedPreviewDeviceIndex = ReopenMovedOutput(AudioOutputRole.Preview, settings.PreviewOutputDeviceId, PlaylistVM.SelectedPreviewDeviceIndex);
                OnPropertyChanged(nameof(SelectedAudioDevice));
                OnPropertyChanged(nameof(SelectedAuxAudioDevice));
            }

            if (forceAppend)
            {
                ShowToast($"🔄 Ses çıkış aygıtları yenilendi — {devices.Count - 1} aktif ses kartı/kulaklık algılandı", ToastType.Info);
            }
        }

        private int ReopenMovedOutput(AudioOutputRole role, string deviceId, int currentIndex)
        {
            int index = FindAudioDeviceIndex(deviceId);
            if (index != currentIndex) _audioEngine.SetOutputDevice(role, index);
            return index;
        }

        // === TRACK EDITOR HELPERS ===

        /// <summary>
        /// A loaded cue plays its trims, fades, loop points and sound settings from the cue
        /// itself on every block, so an edit already sounds. What a channel took from the cue
        /// when it loaded is refreshed here: the loop switch (a removed bridge loop would
        /// otherwise repeat the whole track), and the title and end shown on the channel.
        /// </summary>
        private void SyncCueSettingsToLoadedChannels(CueItem cue)
        {
            var players = new List<AudioChannelPlayer> { _audioEngine.SequentialChannel };
            players.AddRange(_audioEngine.Channels);
            if (_audioEngine.PreviewPlayer is AudioChannelPlayer preview) players.Add(preview);

            double fileSeconds = cue.Duration.TotalSeconds;
            double endSeconds = cue.EndTimeSeconds > 0.05 && cue.EndTimeSeconds < fileSeconds ? cue.EndTimeSeconds : fileSeconds;
            foreach (var player in players.Where(p => p.CurrentCue == cue))
            {
                player.IsLoopEngaged = cue.LoopTrack;
                player.Model.Title = cue.Title;
                player.Model.Duration = TimeSpan.FromSeconds(endSeconds);
            }
        }

        private static void ApplyCueSnapshotProperties(CueItem target, CueItem snapshot)
        {
            target.CopySettingsFrom(snapshot);
        }
    }
}
