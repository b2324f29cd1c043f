using System;
using System.Windows.Input;
using LordeVio.Cues;
using LordeVio.Models;
using LordeVio.Playback;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// One deck of the stage: a mixer channel (F1–F9) or the sequential stage channel. It plays,
    /// pauses and cues the track the operator picked in the playlist; its meter and state are the
    /// channel's Model.
    /// </summary>
    public class ChannelViewModel : ViewModelBase
    {
        private readonly Func<CueItem?> _selectedCueGetter;
        private readonly Action<string, ToastType> _showToast;
        private readonly CueManager? _cueManager;
        private string _hotkeyBadge = string.Empty;

        /// <param name="cueManager">Given for the GO deck: a cue cued on it becomes the one GO plays next.</param>
        public ChannelViewModel(AudioChannelPlayer channel, Func<CueItem?> selectedCueGetter, Action<string, ToastType> showToast, CueManager? cueManager = null)
        {
            Channel = channel;
            _selectedCueGetter = selectedCueGetter;
            _showToast = showToast;
            _cueManager = cueManager;

            PlayPauseCommand = new RelayCommand(PlayPause);
            CueSelectedCommand = new RelayCommand(() =>
            {
                var cue = SelectedPlayableCue();
                if (cue == null)
                {
                    _showToast("Önce çalma listesinden bir ses parçası seçin!", ToastType.Warning);
                    return;
                }
                LoadCue(cue, autoPlay: false);
            });
            ReleaseBridgeLoopCommand = new RelayCommand(() =>
            {
                Channel.IsLoopEngaged = false;
                _showToast("Köprü döngüsünden çıkılıyor — Parça doğal finaline (Outro) ilerliyor!", ToastType.Info);
            });
        }

        public AudioChannelPlayer Channel { get; }

        public AudioChannelModel Model => Channel.Model;

        /// <summary>
        /// The key shown on the deck ("F1" … or the operator's own shortcut); set by MainViewModel
        /// from the channel bindings.
        /// </summary>
        public string HotkeyBadge
        {
            get => _hotkeyBadge;
            set => SetProperty(ref _hotkeyBadge, value ?? string.Empty);
        }

        /// <summary>
        /// The channel key (F1–F9) and the deck's play button: pauses a sounding track, starts or
        /// resumes the loaded one, and on an empty deck plays the track selected in the playlist.
        /// </summary>
        public ICommand PlayPauseCommand { get; }

        /// <summary>
        /// "ll HAZIRLA": loads the selected playlist track silently, ready to play.
        /// </summary>
        public ICommand CueSelectedCommand { get; }

        /// <summary>
        /// "⏭ Döngüden Çık (Outro)": the cue leaves its bridge loop and plays on through its outro
        /// to its end, where it follows as its settings say.
        /// </summary>
        public ICommand ReleaseBridgeLoopCommand { get; }

        /// <summary>
        /// Puts a cue on this deck: playing at once, or cued to wait for play.
        /// </summary>
        public void LoadCue(CueItem cue, bool autoPlay)
        {
            if (autoPlay)
            {
                _ = Channel.PlayCueAsync(cue);
                _showToast($"▶ {ChannelName} oynatılıyor: {cue.Title}", ToastType.Info);
            }
            else
            {
                Channel.LoadTrack(cue, autoPlay: false);
                _cueManager?.CueUp(cue);
                _showToast($"ll {ChannelName} hazırlandı: {cue.Title}", ToastType.Info);
            }
        }

        // The name the toasts use; LocalizationService.TranslateRuntimeMessage turns both into
        // English ("SEQUENTIAL STAGE", "CHANNEL 3").
        private string ChannelName => Channel.IsSequential ? "SIRALI SAHNE" : $"KANAL {Model.ChannelNumber}";

        private void PlayPause()
        {
            if (Channel.IsPlaying)
            {
                Channel.Pause();
                _showToast($"⏸ {ChannelName} duraklatıldı", ToastType.Info);
                return;
            }

            if (Channel.CurrentCue != null)
            {
                _ = Channel.PlayAsync();
                _showToast($"▶ {ChannelName} oynatılıyor: {Channel.CurrentCue.Title}", ToastType.Info);
                return;
            }

            var cue = SelectedPlayableCue();
            if (cue == null)
            {
                _showToast("Oynatmak için listeden bir parça seçin veya kanala sürükleyin.", ToastType.Warning);
                return;
            }
            LoadCue(cue, autoPlay: true);
        }

        // A section header is only a divider and has nothing to play.
        private CueItem? SelectedPlayableCue()
        {
            var cue = _selectedCueGetter();
            return cue == null || cue.IsSectionHeader ? null : cue;
        }
    }
}
