using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LordeVio.Audio;
using LordeVio.Cues;
using LordeVio.Hotkeys;
using LordeVio.Models;
using LordeVio.Playback;
using LordeVio.Services;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// The master transport of the stage: GO (with the show's first GO and the finale's second
    /// press that hands over to the foyer), stop all and its recovery, the master fade, talkover,
    /// clearing every channel, the "↩ Kurtar" quick recovery button and the master meter.
    /// </summary>
    public class MasterControlViewModel : ViewModelBase
    {
        // A recovered track comes back from where it stopped with this short fade-in.
        private const double RecoveryFadeInSeconds = 1.0;

        // Talkover [K] ducks the stage to 20 % and back ("%20 <-> %100"), over a second.
        private const int TalkoverLevelPercent = 20;
        private const double TalkoverFadeSeconds = 1.0;

        // The "↩ Kurtar" button stays this long (the settings' default of 5 s).
        private const int QuickRecoverySeconds = 5;

        private readonly IAudioEngine _audioEngine;
        private readonly CueManager _cueManager;
        private readonly Action<string, ToastType> _showToast;
        private readonly Action _onFirstGoTriggered;
        private readonly Action _requestClearAllChannelsConfirmation;
        private readonly Action _executeCutStopAll;
        private readonly HotkeyManager _hotkeyManager;
        private readonly Action<bool> _onFadeOutIncludesChannelsChanged;
        private readonly StageProtectionService _stage;
        private readonly Action _onFinalCompleteGoToFuaye;
        private readonly Func<bool> _isFuayeTabActive;

        private bool _fadeOutIncludesChannels;
        private double _masterFadeOutSeconds = 3.0;
        private bool _useVinylBrakeOnMasterFadeOut;
        private bool _isTalkoverActive;
        private float _masterPeakLevel;

        private bool _firstGoDone;
        // The finale cue GO started last; the next GO while it is still on the stage channel
        // ends the show and goes to the foyer.
        private CueItem? _armedFinaleCue;
        // What ESC cut, for Shift+ESC and "↩ Kurtar" to bring back.
        private List<ChannelState>? _lastStopped;

        private Action? _pendingRecovery;
        private string _quickRecoveryDescription = string.Empty;
        private bool _isQuickRecoveryAvailable;
        private int _quickRecoverySecondsLeft;
        private int _recoveryVersion;

        public MasterControlViewModel(
            IAudioEngine audioEngine,
            CueManager cueManager,
            Action<string, ToastType> showToast,
            Action onFirstGoTriggered,
            Action requestClearAllChannelsConfirmation,
            Action executeCutStopAll,
            HotkeyManager hotkeyManager,
            bool fadeOutIncludesChannels,
            Action<bool> onFadeOutIncludesChannelsChanged,
            StageProtectionService stage,
            Action onFinalCompleteGoToFuaye,
            Func<bool> isFuayeTabActive)
        {
            _audioEngine = audioEngine;
            _cueManager = cueManager;
            _showToast = showToast;
            _onFirstGoTriggered = onFirstGoTriggered;
            _requestClearAllChannelsConfirmation = requestClearAllChannelsConfirmation;
            _executeCutStopAll = executeCutStopAll;
            _hotkeyManager = hotkeyManager;
            _fadeOutIncludesChannels = fadeOutIncludesChannels;
            _onFadeOutIncludesChannelsChanged = onFadeOutIncludesChannelsChanged;
            _stage = stage;
            _onFinalCompleteGoToFuaye = onFinalCompleteGoToFuaye;
            _isFuayeTabActive = isFuayeTabActive;

            // Every start on the stage channel counts, so a finale reached by auto-follow or a
            // recovery is armed as well as one started by GO.
            _audioEngine.SequentialChannel.PlaybackStarted += (_, cue) => _armedFinaleCue = cue.IsFinaleTrack ? cue : null;

            GoCommand = new AsyncRelayCommand(GoAsync);
            StopAllCommand = new RelayCommand(StopAll);
            ResumeLastStoppedCommand = new RelayCommand(ResumeLastStopped);
            FadeOutCommand = new RelayCommand(FadeOut);
            FadeOutChannelsCommand = new RelayCommand(FadeOutChannels);
            ToggleTalkoverCommand = new RelayCommand(ToggleTalkover);
            ClearAllChannelsCommand = new RelayCommand(() => _requestClearAllChannelsConfirmation());
            QuickRecoverCommand = new RelayCommand(() =>
            {
                var action = _pendingRecovery;
                ClearRecovery();
                action?.Invoke();
            });
        }

        /// <summary>
        /// "Kanallar Dahil": the master fade takes the playing mixer channels along with the
        /// stage channel. A change is handed on to the stage settings.
        /// </summary>
        public bool FadeOutIncludesChannels
        {
            get => _fadeOutIncludesChannels;
            set
            {
                if (SetProperty(ref _fadeOutIncludesChannels, value)) _onFadeOutIncludesChannelsChanged(value);
            }
        }

        /// <summary>
        /// The length of the master fade [F] and of the fade of the mixer channels [Shift+F].
        /// </summary>
        public double MasterFadeOutSeconds
        {
            get => _masterFadeOutSeconds;
            set => SetProperty(ref _masterFadeOutSeconds, value);
        }

        /// <summary>
        /// The master fade stops the sound like a turntable slowing down, over the same time.
        /// </summary>
        public bool UseVinylBrakeOnMasterFadeOut
        {
            get => _useVinylBrakeOnMasterFadeOut;
            set => SetProperty(ref _useVinylBrakeOnMasterFadeOut, value);
        }

        public bool IsTalkoverActive
        {
            get => _isTalkoverActive;
            private set => SetProperty(ref _isTalkoverActive, value);
        }

        /// <summary>
        /// The loudest stage channel (0 to 1), read every meter tick.
        /// </summary>
        public float MasterPeakLevel
        {
            get => _masterPeakLevel;
            private set => SetProperty(ref _masterPeakLevel, value);
        }

        public bool IsQuickRecoveryAvailable
        {
            get => _isQuickRecoveryAvailable;
            private set => SetProperty(ref _isQuickRecoveryAvailable, value);
        }

        /// <summary>
        /// What "↩ Kurtar" brings back, in the UI language.
        /// </summary>
        public string QuickRecoveryText => LocalizationService.TranslateRuntimeMessage(_quickRecoveryDescription);

        /// <summary>
        /// Seconds before the "↩ Kurtar" button goes away.
        /// </summary>
        public int QuickRecoverySecondsLeft
        {
            get => _quickRecoverySecondsLeft;
            private set => SetProperty(ref _quickRecoverySecondsLeft, value);
        }

        /// <summary>
        /// The key of each stage command by its name ("PlayPause" → "Space"), for the transport's
        /// buttons.
        /// </summary>
        public IReadOnlyDictionary<string, string> ShortcutBadges =>
            Enum.GetValues<TheaterCommand>().ToDictionary(c => c.ToString(), c => _hotkeyManager.GetShortcutBadge(c));

        /// <summary>
        /// SPACE: plays the next cue on the stage channel. Refused on the foyer tab; the first one
        /// starts the show; on a finale that is still on the stage it ends the show and goes to
        /// the foyer.
        /// </summary>
        public ICommand GoCommand { get; }

        /// <summary>
        /// ESC: cuts all sound at once (the tracks stay cued) and offers to bring it back.
        /// </summary>
        public ICommand StopAllCommand { get; }

        /// <summary>
        /// Shift+ESC: brings back what the last ESC cut, from where it stopped.
        /// </summary>
        public ICommand ResumeLastStoppedCommand { get; }

        /// <summary>
        /// F: the master fade of the stage channel, with the mixer channels when they are included.
        /// </summary>
        public ICommand FadeOutCommand { get; }

        /// <summary>
        /// Shift+F: fades every playing mixer channel 1–9.
        /// </summary>
        public ICommand FadeOutChannelsCommand { get; }

        /// <summary>
        /// K: ducks the stage under a speaking voice and back.
        /// </summary>
        public ICommand ToggleTalkoverCommand { get; }

        /// <summary>
        /// "🧹 KANALLARI TEMİZLE": asks for confirmation, which then runs
        /// ExecuteClearAllChannelsConfirmed.
        /// </summary>
        public ICommand ClearAllChannelsCommand { get; }

        /// <summary>
        /// "↩ Kurtar": runs the pending recovery.
        /// </summary>
        public ICommand QuickRecoverCommand { get; }

        /// <summary>
        /// Ejects every channel, the stage channel too, after the operator confirmed it; "↩ Kurtar"
        /// then loads them back as they were.
        /// </summary>
        public void ExecuteClearAllChannelsConfirmed()
        {
            var loaded = CaptureStageChannels(playingOnly: false);
            _audioEngine.ClearAllChannels();
            _showToast("⚡ Tüm kanallar temizlendi ve boşaltıldı!", ToastType.Success);
            if (loaded.Count > 0)
            {
                TriggerCustomRecovery("⚡ Tüm kanallar temizlendi ve boşaltıldı!", () => RestoreStageChannels(loaded));
            }
        }

        /// <summary>
        /// Shows the "↩ Kurtar" button for a few seconds; pressing it runs the action. A
        /// newer recovery replaces a pending one.
        /// </summary>
        public void TriggerCustomRecovery(string description, Action recoveryAction)
        {
            _pendingRecovery = recoveryAction;
            _quickRecoveryDescription = description ?? string.Empty;
            OnPropertyChanged(nameof(QuickRecoveryText));
            IsQuickRecoveryAvailable = true;
            _ = RunRecoveryCountdownAsync(++_recoveryVersion);
        }

        public void RefreshMasterMeters()
        {
            float peak = _audioEngine.SequentialChannel.Model.PeakLevel;
            foreach (var channel in _audioEngine.Channels)
            {
                peak = Math.Max(peak, channel.Model.PeakLevel);
            }
            MasterPeakLevel = peak;
        }

        public void NotifyLanguageChanged()
        {
            OnPropertyChanged(nameof(QuickRecoveryText));
        }

        /// <summary>
        /// Called when a stage shortcut was moved, so the transport's buttons show the new keys.
        /// </summary>
        public void RefreshShortcutBadges()
        {
            OnPropertyChanged(nameof(ShortcutBadges));
        }

        private async Task GoAsync()
        {
            if (_isFuayeTabActive())
            {
                _showToast("🚫 Sıradakini Çal (SPACE) Fuaye müzik alanında çalışmaz! Sahne parçalarını başlatmak için 🎭 Çalma Listesi sekmesine geçin.", ToastType.Warning);
                return;
            }

            // The finale's second press: the finale fades out and the foyer takes over.
            var stageChannel = _audioEngine.SequentialChannel;
            if (_armedFinaleCue != null && stageChannel.CurrentCue == _armedFinaleCue)
            {
                _armedFinaleCue = null;
                if (stageChannel.IsPlaying) stageChannel.FadeOut(EffectiveFadeSeconds);
                _onFinalCompleteGoToFuaye();
                return;
            }

            var cue = _cueManager.NextCue;
            if (cue == null)
            {
                _showToast("Başlatmak için çalma listesinden bir ses parçası seçin!", ToastType.Warning);
                return;
            }

            if (!_firstGoDone)
            {
                _firstGoDone = true;
                _onFirstGoTriggered();
            }

            if (await _cueManager.GoAsync())
            {
                string next = _cueManager.NextCue?.Title ?? "—";
                _showToast($"▶ \"{cue.Title}\" Sıralı Sahne'de başlatıldı · Sıradaki: {next}", ToastType.Info);
            }
        }

        private void StopAll()
        {
            var playing = CaptureStageChannels(playingOnly: true);
            _executeCutStopAll();
            if (playing.Count > 0)
            {
                _lastStopped = playing;
                TriggerCustomRecovery("■ TÜMÜ DURDURULDU — Tüm kanallar ve çalma listesi sesleri anında kesildi (Parçalar HAZIR bekliyor)", ResumeLastStopped);
            }
        }

        private void ResumeLastStopped()
        {
            var stopped = _lastStopped;
            _lastStopped = null;
            if (stopped == null) return;
            // Shift+ESC does what the button would, so the button goes.
            if (_pendingRecovery == (Action)ResumeLastStopped) ClearRecovery();
            RestoreStageChannels(stopped);
        }

        private void FadeOut()
        {
            var stageChannel = _audioEngine.SequentialChannel;
            var channels = FadeOutIncludesChannels ? _audioEngine.Channels.Where(c => c.IsPlaying).ToList() : new List<AudioChannelPlayer>();
            if (!stageChannel.IsPlaying && channels.Count == 0)
            {
                _showToast(FadeOutIncludesChannels
                    ? "Susturulacak aktif çalan bir ses yok."
                    : "Sıralı Sahne şu an çalmıyor. (Sağdaki kanalları da susturmak için 'Kanallar Dahil' kutusunu işaretleyin veya 'Kanalları Sustur'a basın)", ToastType.Info);
                return;
            }

            double seconds = EffectiveFadeSeconds;
            if (stageChannel.IsPlaying) channels.Insert(0, stageChannel);
            foreach (var channel in channels)
            {
                if (UseVinylBrakeOnMasterFadeOut) channel.BrakeStop(seconds);
                else channel.FadeOut(seconds);
            }

            string time = seconds.ToString("0.#", CultureInfo.InvariantCulture);
            string message = (UseVinylBrakeOnMasterFadeOut, FadeOutIncludesChannels) switch
            {
                (true, true) => $"💿 Sıralı Sahne ve tüm aktif kanallar Plak Freni ({time} sn) ile durduruluyor...",
                (true, false) => $"💿 Sıralı Sahne Plak Freni ({time} sn) ile durduruluyor...",
                (false, true) => $"📉 Sıralı Sahne ve tüm aktif kanallar yavaşça susturuluyor ({time} sn)",
                _ => $"📉 Sıralı Sahne müziği yavaşça susturuluyor ({time} sn) — Sağdaki 1..9 kanallar korundu"
            };
            _showToast(message, ToastType.Info);
        }

        private void FadeOutChannels()
        {
            var channels = _audioEngine.Channels.Where(c => c.IsPlaying).ToList();
            if (channels.Count == 0)
            {
                _showToast("Sağdaki 1..9 mikser kanallarında şu an çalan bir ses yok.", ToastType.Info);
                return;
            }

            double seconds = EffectiveFadeSeconds;
            foreach (var channel in channels) channel.FadeOut(seconds);
            string names = string.Join(", ", channels.Select(c => $"KANAL {c.Model.ChannelNumber}"));
            _showToast($"📉 {names} yavaşça susturuluyor ({seconds.ToString("0.#", CultureInfo.InvariantCulture)} sn)", ToastType.Info);
        }

        private void ToggleTalkover()
        {
            IsTalkoverActive = !IsTalkoverActive;
            int percent = IsTalkoverActive ? TalkoverLevelPercent : 100;
            _audioEngine.SetTalkoverLevel(percent / 100f, TalkoverFadeSeconds);
            _showToast(IsTalkoverActive
                ? $"🎙️ Konuşma Altı (Fona Çekme) aktif: Genel ses %{percent}'ye çekiliyor (K)"
                : "🎙️ Konuşma Altı kapatıldı: Genel ses %100'e yükseltiliyor (K)", ToastType.Info);
        }

        // A master fade of 0.1 s or less falls back to the stage default, and that to 3 s.
        private double EffectiveFadeSeconds =>
            MasterFadeOutSeconds > 0.1 ? MasterFadeOutSeconds
            : _stage.DefaultFadeOutSeconds > 0.1 ? _stage.DefaultFadeOutSeconds : 3.0;

        private List<ChannelState> CaptureStageChannels(bool playingOnly) =>
            new[] { _audioEngine.SequentialChannel }.Concat(_audioEngine.Channels)
                .Where(c => c.CurrentCue != null && (!playingOnly || c.IsPlaying))
                .Select(c => new ChannelState(c, c.CurrentCue!, c.Position, c.IsPlaying))
                .ToList();

        // Each channel gets its cue back at the same place; what was sounding plays on from there.
        private static void RestoreStageChannels(List<ChannelState> states)
        {
            foreach (var state in states)
            {
                if (state.Channel.CurrentCue != state.Cue) state.Channel.LoadTrack(state.Cue, autoPlay: false);
                state.Channel.Seek(state.Position);
                if (state.WasPlaying) _ = state.Channel.PlayAsync(RecoveryFadeInSeconds);
            }
        }

        // The countdown runs on the caller's (UI) thread between the awaits; a newer recovery or
        // a press of the button ends it by moving the version on.
        private async Task RunRecoveryCountdownAsync(int version)
        {
            for (int left = QuickRecoverySeconds; left > 0; left--)
            {
                QuickRecoverySecondsLeft = left;
                await Task.Delay(1000);
                if (version != _recoveryVersion) return;
            }
            ClearRecovery();
        }

        private void ClearRecovery()
        {
            _recoveryVersion++;
            _pendingRecovery = null;
            IsQuickRecoveryAvailable = false;
            QuickRecoverySecondsLeft = 0;
        }

        private sealed record ChannelState(AudioChannelPlayer Channel, CueItem Cue, TimeSpan Position, bool WasPlaying);
    }
}
