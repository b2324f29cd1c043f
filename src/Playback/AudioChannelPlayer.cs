using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LordeVio.Audio;
using LordeVio.Models;
using LordeVio.Services;
using NAudio.Wave;

namespace LordeVio.Playback
{
    /// <summary>
    /// One channel of the engine: the sequential (GO) channel, a mixer channel (F1–F9) or the
    /// headphone preview player. It holds the loaded cue and plays it into the engine's mix;
    /// when a new cue replaces a sounding one, the old one fades out underneath. Time runs on the
    /// mix: fades, the end of a cue and the auto-follow delay advance as the output reads the
    /// channel. Events and Model changes reach the UI thread when the engine was built on one.
    /// </summary>
    public class AudioChannelPlayer : ObservableObject, IMediaPlayer
    {
        private readonly AudioEngine _engine;
        private readonly object _sync = new object();
        private readonly List<CueVoice> _outgoing = new List<CueVoice>();
        private readonly List<Action> _notifications = new List<Action>();
        private CueVoice? _voice;
        private CueItem? _currentCue;
        private ChannelPlaybackState _state;
        private bool _loopEngaged;
        private float[] _auxBlock = Array.Empty<float>();
        private float _lastPeak;

        // A pending auto-follow of the cue that ended, counted down in output frames.
        private CueItem? _followCue;
        private long _followFramesLeft;

        // Talkover ducking of this channel.
        private float _duckGain = 1f;
        private float _duckTarget = 1f;
        private float _duckStep;
        private int _duckFramesLeft;

        internal AudioChannelPlayer(AudioEngine engine, int channelNumber, bool isSequential, bool isPreview)
        {
            _engine = engine;
            IsSequential = isSequential;
            IsPreview = isPreview;
            Model = new AudioChannelModel(channelNumber);
            Model.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(AudioChannelModel.IsPlaying) or nameof(AudioChannelModel.Position)
                    or nameof(AudioChannelModel.Duration))
                {
                    OnPropertyChanged(e.PropertyName);
                }
            };
            Output = new ChannelOutput(this);
            AuxTap = isPreview ? null : new AuxTapSampleProvider();
        }

        public event EventHandler<ChannelPlaybackState>? StateChanged;

        /// <summary>
        /// A cue began to play from its start (not a resume from pause).
        /// </summary>
        public event EventHandler<CueItem>? PlaybackStarted;

        /// <summary>
        /// A cue that had started went silent: it ended, was stopped, faded out, braked, replaced
        /// or ejected.
        /// </summary>
        public event EventHandler<CueItem>? PlaybackEnded;

        public AudioChannelModel Model { get; }

        public bool IsSequential { get; }

        public bool IsPreview { get; }

        public CueItem? CurrentCue => _currentCue;

        public CueItem? CurrentTrack => _currentCue;

        public bool IsPlaying => Model.IsPlaying;

        public TimeSpan Position => Model.Position;

        public TimeSpan Duration => Model.Duration;

        public ChannelPlaybackState State => _state;

        /// <summary>
        /// Where the last stop, fade-out or brake left the cue, for resuming it from there.
        /// </summary>
        public TimeSpan LastStoppedPosition { get; private set; }

        /// <summary>
        /// While on, the cue's bridge loop repeats (a cue without one repeats its trimmed range);
        /// off, it runs on to its end. A cue with a bridge loop loads with it on.
        /// </summary>
        public bool IsLoopEngaged
        {
            get => _loopEngaged;
            set
            {
                lock (_sync)
                {
                    _loopEngaged = value;
                    if (_voice != null) _voice.LoopEngaged = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// What the channel adds to its bus mix (the stage bus; the preview bus for the preview
        /// player).
        /// </summary>
        internal ISampleProvider Output { get; }

        /// <summary>
        /// What the channel sends to the aux bus; none for the preview player.
        /// </summary>
        internal AuxTapSampleProvider? AuxTap { get; }

        /// <summary>
        /// The cue's own fade-in, or the global default when it is 0.
        /// </summary>
        public static double EffectiveFadeInSeconds(CueItem cue) =>
            cue.FadeInSeconds > 0 ? cue.FadeInSeconds : CueItem.GlobalDefaultFadeInSeconds;

        /// <summary>
        /// The cue's own fade-out, or the global default when it is 0.
        /// </summary>
        public static double EffectiveFadeOutSeconds(CueItem cue) =>
            cue.FadeOutSeconds > 0 ? cue.FadeOutSeconds : CueItem.GlobalDefaultFadeOutSeconds;

        public void LoadTrack(CueItem cue, bool autoPlay)
        {
            if (autoPlay)
            {
                _ = PlayCueAsync(cue);
                return;
            }

            var voice = OpenVoice(cue);
            if (voice == null) return;
            lock (_sync)
            {
                _followCue = null;
                RetireCurrentVoice(0);
                SetCurrent(voice);
                SetState(ChannelPlaybackState.Cued);
            }
            Flush();
        }

        /// <summary>
        /// Plays the cue from its start trim. A cue with a stage visual first waits for the
        /// engine's PrepareStageVisualBeforePlayAsync. A sounding cue fades out underneath: over
        /// crossfadeSeconds when given (the new cue then fades in as long), else over its own
        /// fade-out, or with its vinyl brake when it has one. Without a crossfade the new cue
        /// fades in only when it has AutoFadeInOnPlay. False when the file can't be opened.
        /// </summary>
        public async Task<bool> PlayCueAsync(CueItem cue, double crossfadeSeconds = 0)
        {
            var voice = OpenVoice(cue);
            if (voice == null) return false;

            await PrepareVisualAsync(cue);
            if (!IsSequential && !IsPreview) _engine.OnChannelStarting(this);

            lock (_sync)
            {
                _followCue = null;
                RetireCurrentVoice(crossfadeSeconds);
                SetCurrent(voice);
                double fadeIn = crossfadeSeconds > 0 ? crossfadeSeconds : (cue.AutoFadeInOnPlay ? EffectiveFadeInSeconds(cue) : 0);
                StartVoice(voice, fadeIn);
            }
            Flush();
            return true;
        }

        /// <summary>
        /// Starts the loaded cue, or resumes it after a pause, fading in over the given time.
        /// </summary>
        public async Task PlayAsync(double fadeInSeconds = 0)
        {
            CueVoice? voice;
            lock (_sync)
            {
                voice = _voice;
                if (voice == null || !voice.IsPaused) return;
            }

            if (!voice.HasStarted) await PrepareVisualAsync(voice.Cue);
            if (!IsSequential && !IsPreview) _engine.OnChannelStarting(this);

            lock (_sync)
            {
                if (_voice != voice || !voice.IsPaused) return;
                if (voice.HasStarted)
                {
                    voice.IsPaused = false;
                    if (fadeInSeconds > 0) voice.StartFadeIn(fadeInSeconds);
                    SetState(fadeInSeconds > 0 ? ChannelPlaybackState.FadingIn : ChannelPlaybackState.Playing);
                }
                else
                {
                    StartVoice(voice, fadeInSeconds);
                }
            }
            Flush();
        }

        public void Pause()
        {
            lock (_sync)
            {
                if (_voice == null || _voice.IsPaused) return;
                _voice.IsPaused = true;
                SetState(ChannelPlaybackState.Paused);
            }
            Flush();
        }

        public void Seek(TimeSpan position)
        {
            lock (_sync)
            {
                if (_voice == null) return;
                _voice.Seek(position);
                QueueModelPosition(_voice.Position, Model.PeakLevel);
            }
            Flush();
        }

        /// <summary>
        /// Cuts the channel at once. The cue stays loaded (cued at its start) and the stop point
        /// is kept in LastStoppedPosition; a pending auto-follow is dropped.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _followCue = null;
                bool sounding = _outgoing.Count > 0 || (_voice != null && _voice.HasStarted);
                if (sounding) SetState(ChannelPlaybackState.Stopping);
                foreach (var old in _outgoing)
                {
                    QueueEnded(old.Cue);
                    old.Dispose();
                }
                _outgoing.Clear();
                if (_voice != null && _voice.HasStarted)
                {
                    LastStoppedPosition = _voice.Position;
                    QueueEnded(_voice.Cue);
                    _voice.Rewind();
                }
                SetState(_voice != null ? ChannelPlaybackState.Cued : ChannelPlaybackState.Stopped);
                if (_voice != null) QueueModelPosition(_voice.Position, 0f);
            }
            Flush();
        }

        /// <summary>
        /// Fades the playing cue to silence, then stops it as Stop does. 0 or less uses the
        /// cue's own fade-out (its global default when that is 0). A paused cue just stops.
        /// </summary>
        public void FadeOut(double seconds)
        {
            bool paused;
            lock (_sync)
            {
                if (_voice == null || !_voice.HasStarted || _voice.IsStopping) return;
                paused = _voice.IsPaused;
                if (!paused)
                {
                    _followCue = null;
                    _voice.StartFadeOut(seconds > 0 ? seconds : EffectiveFadeOutSeconds(_voice.Cue));
                    SetState(ChannelPlaybackState.FadingOut);
                }
            }
            if (paused) Stop();
            else Flush();
        }

        /// <summary>
        /// Slows the playing cue down like a turntable until it stops. 0 or less uses the cue's
        /// own brake time (1 s when unset).
        /// </summary>
        public void BrakeStop(double seconds)
        {
            lock (_sync)
            {
                if (_voice == null || !_voice.HasStarted || _voice.IsPaused || _voice.IsStopping) return;
                _followCue = null;
                _voice.BeginBrake(seconds > 0 ? seconds : BrakeSeconds(_voice.Cue));
                SetState(ChannelPlaybackState.Stopping);
            }
            Flush();
        }

        /// <summary>
        /// Stops the channel and unloads its cue.
        /// </summary>
        public void Eject()
        {
            Stop();
            lock (_sync)
            {
                _voice?.Dispose();
                _voice = null;
                SetCurrentCue(null, TimeSpan.Zero);
                SetState(ChannelPlaybackState.Stopped);
            }
            Flush();
        }

        /// <summary>
        /// Ramps the channel's talkover level (1 = full) over the given time.
        /// </summary>
        internal void SetDuckLevel(float level, double seconds)
        {
            lock (_sync)
            {
                _duckTarget = Math.Clamp(level, 0f, 1f);
                _duckFramesLeft = Math.Max(1, (int)(seconds * AudioEngine.MixFormat.SampleRate));
                _duckStep = (_duckTarget - _duckGain) / _duckFramesLeft;
            }
        }

        /// <summary>
        /// The channel's next block, read by its bus mix on the output's thread.
        /// </summary>
        private int Read(Span<float> buffer)
        {
            int frames = buffer.Length / 2;
            lock (_sync)
            {
                buffer.Clear();
                if (_auxBlock.Length != frames * 2) _auxBlock = new float[frames * 2];
                else Array.Clear(_auxBlock);
                var aux = _auxBlock.AsSpan();
                bool sounding = (_voice != null && !_voice.IsPaused) || _outgoing.Count > 0;

                if (_voice != null && !_voice.IsPaused)
                {
                    var result = _voice.Render(buffer, aux, frames, IsPreview);
                    if (result == VoiceResult.Playing)
                    {
                        if (_state == ChannelPlaybackState.FadingIn && !_voice.IsFadingIn) SetState(ChannelPlaybackState.Playing);
                        CheckEarlyFollow(_voice);
                    }
                    else
                    {
                        OnVoiceFinished(_voice, result == VoiceResult.EndedNaturally);
                    }
                }

                for (int i = _outgoing.Count - 1; i >= 0; i--)
                {
                    if (_outgoing[i].Render(buffer, aux, frames, IsPreview) != VoiceResult.Playing)
                    {
                        QueueEnded(_outgoing[i].Cue);
                        _outgoing[i].Dispose();
                        _outgoing.RemoveAt(i);
                    }
                }

                if (_followCue != null)
                {
                    _followFramesLeft -= frames;
                    if (_followFramesLeft <= 0)
                    {
                        var cue = _followCue;
                        _followCue = null;
                        _notifications.Add(() => _engine.RaiseAutoFollow(cue));
                    }
                }

                float peak = ApplyDuckAndMeasure(buffer, aux);
                AuxTap?.Write(aux);
                // An idle channel sends the UI nothing until something changes.
                if (sounding || peak != _lastPeak)
                {
                    _lastPeak = peak;
                    QueueModelPosition(_voice?.Position ?? TimeSpan.Zero, peak);
                }
            }
            Flush();
            return buffer.Length;
        }

        private void OnVoiceFinished(CueVoice voice, bool endedNaturally)
        {
            // A fade-out or brake that runs into the cue's end was a stop: it follows nothing.
            bool followRaised = voice.FollowRaised || voice.IsStopping;
            if (!endedNaturally) LastStoppedPosition = voice.Position;
            QueueEnded(voice.Cue);
            voice.Rewind();
            SetState(ChannelPlaybackState.Cued);
            if (endedNaturally && !followRaised) ScheduleFollow(voice.Cue);
        }

        // The follow point, in seconds from the cue's end: its delay, less the crossfade time
        // when it crossfades. Below 0 the follow comes before the end, so the next cue can fade
        // in while this one fades out.
        private static double FollowOffsetSeconds(CueItem cue)
        {
            double delay = cue.AutoFollowDelaySeconds > 0.05 ? cue.AutoFollowDelaySeconds : 0;
            return cue.AutoFollowCrossfade ? delay - EffectiveFadeOutSeconds(cue) : delay;
        }

        private void CheckEarlyFollow(CueVoice voice)
        {
            if (!IsSequential || !voice.Cue.AutoFollow || voice.FollowRaised || voice.IsStopping) return;
            double offset = FollowOffsetSeconds(voice.Cue);
            if (offset < 0 && voice.RemainingSeconds <= -offset)
            {
                voice.FollowRaised = true;
                var cue = voice.Cue;
                _notifications.Add(() => _engine.RaiseAutoFollow(cue));
            }
        }

        private void ScheduleFollow(CueItem cue)
        {
            if (!IsSequential || !cue.AutoFollow) return;
            _followCue = cue;
            _followFramesLeft = (long)(Math.Max(0, FollowOffsetSeconds(cue)) * AudioEngine.MixFormat.SampleRate);
        }

        private float ApplyDuckAndMeasure(Span<float> main, Span<float> aux)
        {
            float peak = 0f;
            for (int i = 0; i < main.Length; i += 2)
            {
                if (_duckFramesLeft > 0)
                {
                    _duckGain += _duckStep;
                    if (--_duckFramesLeft == 0) _duckGain = _duckTarget;
                }
                for (int c = i; c < i + 2; c++)
                {
                    if (_duckGain != 1f)
                    {
                        main[c] *= _duckGain;
                        aux[c] *= _duckGain;
                    }
                    peak = Math.Max(peak, Math.Max(Math.Abs(main[c]), Math.Abs(aux[c])));
                }
            }
            return peak;
        }

        private CueVoice? OpenVoice(CueItem cue)
        {
            try
            {
                return new CueVoice(cue);
            }
            catch (Exception ex)
            {
                _engine.ReportError(LocalizationService.Instance.IsEnglish
                    ? $"Could not open audio file: {cue.Title} ({ex.Message})"
                    : $"Ses dosyası açılamadı: {cue.Title} ({ex.Message})");
                return null;
            }
        }

        private async Task PrepareVisualAsync(CueItem cue)
        {
            bool hasVisual = cue.IsStandaloneVideoCue || !string.IsNullOrWhiteSpace(cue.VisualMediaPath);
            var prepare = _engine.PrepareStageVisualBeforePlayAsync;
            if (IsPreview || !hasVisual || prepare == null) return;
            await prepare(cue);
        }

        // A sounding cue leaves as the new one comes: it fades out (over the crossfade when
        // given) or, without a crossfade, brakes when the cue asks for its vinyl brake. A cue that
        // isn't sounding just goes.
        private void RetireCurrentVoice(double crossfadeSeconds)
        {
            var old = _voice;
            _voice = null;
            if (old == null) return;

            if (old.HasStarted && !old.IsPaused)
            {
                if (!old.IsStopping)
                {
                    if (crossfadeSeconds <= 0 && old.Cue.UseVinylBrakeOnStop) old.BeginBrake(BrakeSeconds(old.Cue));
                    else old.StartFadeOut(crossfadeSeconds > 0 ? crossfadeSeconds : EffectiveFadeOutSeconds(old.Cue));
                }
                _outgoing.Add(old);
                return;
            }

            if (old.HasStarted) QueueEnded(old.Cue);
            old.Dispose();
        }

        private void SetCurrent(CueVoice voice)
        {
            _voice = voice;
            _loopEngaged = voice.Cue.LoopEndSeconds > voice.Cue.LoopStartSeconds + 0.05;
            voice.LoopEngaged = _loopEngaged;
            _notifications.Add(() => OnPropertyChanged(nameof(IsLoopEngaged)));
            SetCurrentCue(voice.Cue, voice.EndPosition);
            QueueModelPosition(voice.Position, 0f);
        }

        private void StartVoice(CueVoice voice, double fadeInSeconds)
        {
            voice.IsPaused = false;
            voice.HasStarted = true;
            if (fadeInSeconds > 0) voice.StartFadeIn(fadeInSeconds);
            SetState(fadeInSeconds > 0 ? ChannelPlaybackState.FadingIn : ChannelPlaybackState.Playing);
            var cue = voice.Cue;
            _notifications.Add(() => PlaybackStarted?.Invoke(this, cue));
        }

        // A brake time of 0.2 s or less is unset and brakes for 1 s, as the track editor shows it.
        private static double BrakeSeconds(CueItem cue) => cue.VinylBrakeSeconds > 0.2 ? cue.VinylBrakeSeconds : 1.0;

        private void SetCurrentCue(CueItem? cue, TimeSpan duration)
        {
            _currentCue = cue;
            _notifications.Add(() =>
            {
                Model.Title = cue?.Title ?? string.Empty;
                Model.Duration = duration;
                OnPropertyChanged(nameof(CurrentCue));
                OnPropertyChanged(nameof(CurrentTrack));
            });
        }

        private void SetState(ChannelPlaybackState state)
        {
            if (_state == state) return;
            _state = state;
            _notifications.Add(() =>
            {
                Model.State = state;
                StateChanged?.Invoke(this, state);
            });
        }

        private void QueueEnded(CueItem cue) => _notifications.Add(() => PlaybackEnded?.Invoke(this, cue));

        private void QueueModelPosition(TimeSpan position, float peak) => _notifications.Add(() =>
        {
            Model.Position = position;
            Model.PeakLevel = peak;
        });

        // Notifications gathered under the lock go out after it is released, so a handler may
        // call back into the channel.
        private void Flush()
        {
            List<Action> pending;
            lock (_sync)
            {
                if (_notifications.Count == 0) return;
                pending = new List<Action>(_notifications);
                _notifications.Clear();
            }
            _engine.Dispatch(pending);
        }

        private sealed class ChannelOutput : ISampleProvider
        {
            private readonly AudioChannelPlayer _owner;

            public ChannelOutput(AudioChannelPlayer owner)
            {
                _owner = owner;
            }

            public WaveFormat WaveFormat => AudioEngine.MixFormat;

            public int Read(Span<float> buffer) => _owner.Read(buffer);
        }
    }
}
