using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using LordeVio.Audio;
using LordeVio.Cues;
using LordeVio.Models;
using LordeVio.Playback;
using LordeVio.Playlist;
using LordeVio.Services;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// The stage playlist panel: the cues (filtered by the search box), the selected cue, the
    /// next and the playing cue, the headphone preview player and its output, the teleprompter
    /// strip, and the undo / redo of playlist edits.
    /// </summary>
    public class PlaylistViewModel : ViewModelBase
    {
        private readonly PlaylistManager _playlistManager;
        private readonly CueManager _cueManager;
        private readonly IAudioEngine _audioEngine;
        private readonly IDialogService _dialogService;
        private readonly Action<string, ToastType> _showToast;
        private readonly Action<int> _onPreviewAudioDeviceSelected;
        private readonly PlaylistEditor _editor;

        private CueItem? _selectedCue;
        private CueItem? _playingCue;
        private string _searchText = string.Empty;
        private int _selectedPreviewDeviceIndex = -1;
        private bool _isTeleprompterVisible;
        private CueItem? _teleprompterCurrentCue;
        private CueItem? _teleprompterNextCue;
        private string _teleprompterRemainingText = string.Empty;
        private bool _isTeleprompterEndingSoon;

        public PlaylistViewModel(
            PlaylistManager playlistManager,
            CueManager cueManager,
            IAudioEngine audioEngine,
            IDialogService dialogService,
            FuayeService fuaye,
            StageProtectionService stageProtection,
            Action<string, ToastType> showToast,
            ObservableCollection<AudioOutputDeviceItem> audioOutputDevices,
            Action<int> onPreviewAudioDeviceSelected,
            Action refreshAudioDevices)
        {
            _playlistManager = playlistManager;
            _cueManager = cueManager;
            _audioEngine = audioEngine;
            _dialogService = dialogService;
            Fuaye = fuaye;
            StageProtection = stageProtection;
            _showToast = showToast;
            AudioOutputDevices = audioOutputDevices;
            _onPreviewAudioDeviceSelected = onPreviewAudioDeviceSelected;
            _editor = new PlaylistEditor(playlistManager, showToast);

            // A view of its own, so the search filter does not reach other lists bound to Items.
            CuesView = new ListCollectionView(Items) { Filter = MatchesSearch };
            SequentialChannelVM = new ChannelViewModel(audioEngine.SequentialChannel, () => SelectedCue, showToast, cueManager);

            _cueManager.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(CueManager.NextCue))
                {
                    OnPropertyChanged(nameof(NextCue));
                    OnPropertyChanged(nameof(GoShortcutBadge));
                }
            };

            UndoCommand = new RelayCommand(() =>
            {
                if (_editor.Undo()) AfterHistoryStep();
            }, () => _editor.CanUndo);
            RedoCommand = new RelayCommand(() =>
            {
                if (_editor.Redo()) AfterHistoryStep();
            }, () => _editor.CanRedo);

            ToggleTeleprompterCommand = new RelayCommand(() =>
            {
                IsTeleprompterVisible = !IsTeleprompterVisible;
                if (IsTeleprompterVisible) RefreshTeleprompterState();
            });

            PreviewPlayPauseCommand = new RelayCommand(p =>
            {
                var cue = p as CueItem ?? SelectedCue;
                if (cue == null || cue.IsSectionHeader)
                {
                    _showToast("Önce çalma listesinden bir ses parçası seçin!", ToastType.Warning);
                    return;
                }
                if (PreviewPlayer.CurrentTrack != cue) PreviewPlayer.LoadTrack(cue, autoPlay: true);
                else if (PreviewPlayer.IsPlaying) PreviewPlayer.Pause();
                else _ = PreviewPlayer.PlayAsync();
            });
            PreviewStopCommand = new RelayCommand(() => PreviewPlayer.Stop());

            SelectPreviewAudioDeviceCommand = new RelayCommand(p =>
            {
                if (p is not AudioOutputDeviceItem device) return;
                SelectedPreviewDeviceIndex = device.Index;
                _onPreviewAudioDeviceSelected(device.Index);
            });
            RefreshAudioDevicesCommand = new RelayCommand(refreshAudioDevices);

            EditCueCommand = new RelayCommand(p =>
            {
                var cue = p as CueItem ?? SelectedCue;
                if (cue != null) OpenTrackEditRequested?.Invoke(cue);
            });
            AutoRelinkFolderCommand = new AsyncRelayCommand(() => AutoRelinkFolderRequested?.Invoke() ?? Task.CompletedTask);

            AddFilesCommand = new AsyncRelayCommand(AddFilesAsync);
            AddSectionHeaderCommand = new RelayCommand(() =>
            {
                if (IsRefusedByStageLock()) return;
                int index = SelectedCue != null ? Items.IndexOf(SelectedCue) + 1 : Items.Count;
                SelectedCue = _editor.AddSectionHeader(index);
            });
            RemoveSelectedCueCommand = new RelayCommand(() =>
            {
                var cue = SelectedCue;
                if (cue == null || IsRefusedByStageLock()) return;
                int index = Items.IndexOf(cue);
                if (_editor.RemoveCue(cue))
                {
                    // The selection moves to the cue that took the removed one's place.
                    SelectedCue = Items.Count == 0 ? null : Items[Math.Min(index, Items.Count - 1)];
                }
            });
        }

        /// <summary>
        /// Asked after every playlist edit, so the time machine keeps a snapshot.
        /// </summary>
        public Action? TimeMachineSnapshotRequested { get; init; }

        /// <summary>
        /// Offers the "↩ Kurtar" button for a playlist action (its description and how to undo it).
        /// </summary>
        public Action<string, Action>? QuickRecoveryRequested { get; init; }

        public Func<Task>? AutoRelinkFolderRequested { get; init; }

        public Action<CueItem>? OpenTrackEditRequested { get; init; }

        /// <summary>
        /// The live stage lock; while it is on, the playlist's buttons add and remove nothing, as
        /// the track editor edits nothing.
        /// </summary>
        public Func<bool>? IsStageLockedGetter { get; init; }

        /// <summary>
        /// The key of GO, shown on the next cue's badge.
        /// </summary>
        public Func<string>? GoShortcutBadgeGetter { get; init; }

        public ProjectionService? Projection { get; init; }

        /// <summary>
        /// The foyer playlist, the panel's second tab.
        /// </summary>
        public FuayeService Fuaye { get; }

        public StageProtectionService StageProtection { get; }

        public ObservableCollection<CueItem> Items => _playlistManager.Items;

        /// <summary>
        /// The cues as the list shows them: those whose title or note holds the search text.
        /// </summary>
        public ICollectionView CuesView { get; }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value ?? string.Empty)) CuesView.Refresh();
            }
        }

        /// <summary>
        /// The cue selected in the list; a playable one becomes the cue GO plays next.
        /// </summary>
        public CueItem? SelectedCue
        {
            get => _selectedCue;
            set
            {
                if (!SetProperty(ref _selectedCue, value)) return;
                OnPropertyChanged(nameof(HasSelectedCue));
                _cueManager.CueUp(value);
            }
        }

        public bool HasSelectedCue => _selectedCue != null;

        public CueItem? NextCue => _cueManager.NextCue;

        /// <summary>
        /// The cue sounding on the sequential stage channel, or null.
        /// </summary>
        public CueItem? PlayingCue
        {
            get => _playingCue;
            private set => SetProperty(ref _playingCue, value);
        }

        public string GoShortcutBadge => GoShortcutBadgeGetter?.Invoke() ?? string.Empty;

        /// <summary>
        /// The headphone (PFL) player: the operator listens to a cue without it reaching the stage.
        /// </summary>
        public IMediaPlayer PreviewPlayer => _audioEngine.PreviewPlayer;

        public ChannelViewModel SequentialChannelVM { get; }

        /// <summary>
        /// The output devices, shared with the main window's device pickers.
        /// </summary>
        public ObservableCollection<AudioOutputDeviceItem> AudioOutputDevices { get; }

        /// <summary>
        /// The device the preview plays through (-1 is the system default).
        /// </summary>
        public int SelectedPreviewDeviceIndex
        {
            get => _selectedPreviewDeviceIndex;
            set => SetProperty(ref _selectedPreviewDeviceIndex, value);
        }

        public bool IsTeleprompterVisible
        {
            get => _isTeleprompterVisible;
            private set => SetProperty(ref _isTeleprompterVisible, value);
        }

        /// <summary>
        /// The cue on the stage channel, whose lines the teleprompter shows large.
        /// </summary>
        public CueItem? TeleprompterCurrentCue
        {
            get => _teleprompterCurrentCue;
            private set => SetProperty(ref _teleprompterCurrentCue, value);
        }

        public CueItem? TeleprompterNextCue
        {
            get => _teleprompterNextCue;
            private set => SetProperty(ref _teleprompterNextCue, value);
        }

        /// <summary>
        /// The time left of the playing cue ("-01:05"); empty when nothing plays.
        /// </summary>
        public string TeleprompterRemainingText
        {
            get => _teleprompterRemainingText;
            private set => SetProperty(ref _teleprompterRemainingText, value);
        }

        /// <summary>
        /// The playing cue has 10 s or less left.
        /// </summary>
        public bool IsTeleprompterEndingSoon
        {
            get => _isTeleprompterEndingSoon;
            private set => SetProperty(ref _isTeleprompterEndingSoon, value);
        }

        /// <summary>
        /// Ctrl+Z.
        /// </summary>
        public ICommand UndoCommand { get; }

        /// <summary>
        /// Ctrl+Y.
        /// </summary>
        public ICommand RedoCommand { get; }

        /// <summary>
        /// T: shows or hides the teleprompter strip.
        /// </summary>
        public ICommand ToggleTeleprompterCommand { get; }

        /// <summary>
        /// Plays the given (or selected) cue in the headphones, or pauses / resumes it there.
        /// </summary>
        public ICommand PreviewPlayPauseCommand { get; }

        public ICommand PreviewStopCommand { get; }

        /// <summary>
        /// Sends the preview to the given AudioOutputDeviceItem.
        /// </summary>
        public ICommand SelectPreviewAudioDeviceCommand { get; }

        public ICommand RefreshAudioDevicesCommand { get; }

        /// <summary>
        /// Opens the track editor on the given (or selected) cue.
        /// </summary>
        public ICommand EditCueCommand { get; }

        /// <summary>
        /// Relinks missing audio files from a folder the operator picks.
        /// </summary>
        public ICommand AutoRelinkFolderCommand { get; }

        /// <summary>
        /// Adds audio files the operator picks (several at once) at the end of the playlist.
        /// </summary>
        public ICommand AddFilesCommand { get; }

        /// <summary>
        /// Adds an act divider after the selected cue (at the end when none is selected).
        /// </summary>
        public ICommand AddSectionHeaderCommand { get; }

        /// <summary>
        /// Removes the selected cue; Ctrl+Z brings it back.
        /// </summary>
        public ICommand RemoveSelectedCueCommand { get; }

        /// <summary>
        /// Records an edit for Ctrl+Z / Ctrl+Y; undo and redo run on the UI thread.
        /// </summary>
        public void PushUndoAction(string description, Action undo, Action redo)
        {
            _editor.PushUndoAction(description, undo, redo);
        }

        /// <summary>
        /// Drops the undo and redo steps when another show is loaded.
        /// </summary>
        public void ClearHistory()
        {
            _editor.ClearHistory();
        }

        /// <summary>
        /// Splits the cue at the given time in its file into two parts (undoable). When the cue
        /// is the one on the stage channel, its second part becomes the next cue, so GO carries
        /// on from the split. False, with a warning, when the split can't be made.
        /// </summary>
        public bool SplitCueTrackAtSeconds(CueItem cue, double seconds)
        {
            bool onStage = _audioEngine.SequentialChannel.CurrentCue == cue;
            var secondPart = _editor.SplitCueAtSeconds(cue, seconds);
            if (secondPart == null) return false;

            if (onStage) _cueManager.NextCue = secondPart;
            CuesView.Refresh();
            NotifySelectedBannerUpdated();
            Projection?.NotifyNextStageCueChanged(_cueManager.NextCue);
            return true;
        }

        /// <summary>
        /// The selected cue's fields changed in place; the banner reads them again.
        /// </summary>
        public void NotifySelectedBannerUpdated()
        {
            OnPropertyChanged(nameof(SelectedCue));
            OnPropertyChanged(nameof(HasSelectedCue));
        }

        /// <summary>
        /// Called when a stage shortcut was moved, so the next cue's badge shows GO's new key.
        /// </summary>
        public void RefreshShortcutBadges()
        {
            OnPropertyChanged(nameof(GoShortcutBadge));
        }

        /// <summary>
        /// The stage channel's state, as MainViewModel passes it on (settled, or Stopping at once).
        /// </summary>
        public void OnSequentialChannelStateChanged(ChannelPlaybackState state)
        {
            bool sounding = state is ChannelPlaybackState.Playing or ChannelPlaybackState.FadingIn or ChannelPlaybackState.FadingOut;
            PlayingCue = sounding ? _audioEngine.SequentialChannel.CurrentCue : null;
            if (IsTeleprompterVisible) RefreshTeleprompterState();
        }

        /// <summary>
        /// Reads the teleprompter's cues and the time left again; MainViewModel's clock calls it
        /// while the strip is shown.
        /// </summary>
        public void RefreshTeleprompterState()
        {
            var stageChannel = _audioEngine.SequentialChannel;
            TeleprompterCurrentCue = stageChannel.CurrentCue;
            TeleprompterNextCue = _cueManager.NextCue;

            if (stageChannel.IsPlaying && stageChannel.CurrentCue != null)
            {
                var left = stageChannel.Duration - stageChannel.Position;
                if (left < TimeSpan.Zero) left = TimeSpan.Zero;
                TeleprompterRemainingText = $"-{(int)left.TotalMinutes:00}:{left.Seconds:00}";
                IsTeleprompterEndingSoon = left.TotalSeconds <= 10;
            }
            else
            {
                TeleprompterRemainingText = string.Empty;
                IsTeleprompterEndingSoon = false;
            }
        }

        private async Task AddFilesAsync()
        {
            if (IsRefusedByStageLock()) return;
            var files = _dialogService.ShowOpenFileDialog(
                LocalizationService.Instance.IsEnglish ? "Add Audio Files to the Playlist" : "Çalma Listesine Ses Dosyası Ekle",
                "Ses Dosyaları (*.mp3;*.wav;*.flac;*.ogg;*.m4a;*.aac)|*.mp3;*.wav;*.flac;*.ogg;*.m4a;*.aac|Tüm Dosyalar (*.*)|*.*",
                multiSelect: true);
            if (files == null || files.Length == 0) return;

            int added = await _playlistManager.AddFilesAsync(files);
            if (added > 0) _showToast($"🎵 {added} ses dosyası listeye eklendi", ToastType.Success);
        }

        private bool IsRefusedByStageLock()
        {
            if (IsStageLockedGetter?.Invoke() != true) return false;
            _showToast(LocalizationService.Instance.IsEnglish
                ? "🔒 The playlist cannot be changed while Stage Lock is active."
                : "🔒 Sahne kilidi açıkken çalma listesi değiştirilemez.", ToastType.Warning);
            return true;
        }

        // An undone or redone edit may have changed any cue, the next one's visual too.
        private void AfterHistoryStep()
        {
            CuesView.Refresh();
            NotifySelectedBannerUpdated();
            Projection?.NotifyNextStageCueChanged(_cueManager.NextCue);
            TimeMachineSnapshotRequested?.Invoke();
        }

        private bool MatchesSearch(object item)
        {
            if (string.IsNullOrWhiteSpace(_searchText)) return true;
            string query = _searchText.Trim();
            return item is CueItem cue
                && (cue.Title.Contains(query, StringComparison.CurrentCultureIgnoreCase)
                    || cue.CueNote.Contains(query, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
