using System;
using LordeVio.Audio;
using LordeVio.Audio.SampleProviders;
using LordeVio.Models;
using NAudio.Wave;

namespace LordeVio.Playback
{
    /// <summary>
    /// How a voice's block ended: still playing, at the end of its cue, or stopped by a fade-out
    /// or vinyl brake.
    /// </summary>
    internal enum VoiceResult
    {
        Playing,
        EndedNaturally,
        Stopped
    }

    /// <summary>
    /// One cue sounding on a channel: its file between the trims and around the bridge loop,
    /// through the theatre DSP (acoustic filter, speed, loudness gain, vinyl brake), then the
    /// fade envelope, volume, pan and output bus. The cue's fields are read on every block, so
    /// edits reach a playing cue at once.
    /// </summary>
    internal sealed class CueVoice : IDisposable
    {
        private readonly AudioFileReader _reader;
        private readonly CueSegmentSampleProvider _segment;
        private readonly TheaterDspSampleProvider _dsp;
        private float[] _scratch = Array.Empty<float>();

        private float _fadeGain = 1f;
        private float _fadeTarget = 1f;
        private float _fadeStep;
        private int _fadeFramesLeft;
        private bool _stopAfterFade;
        private bool _brakeDone;

        public CueVoice(CueItem cue)
        {
            Cue = cue;
            _reader = new AudioFileReader(cue.FilePath);
            try
            {
                _segment = new CueSegmentSampleProvider(_reader, cue);
                _dsp = new TheaterDspSampleProvider(AudioEngine.ToMixFormat(_segment));
                // The DSP raises this on the reading thread, inside Render.
                _dsp.VinylBrakeCompleted += (_, _) => _brakeDone = true;
            }
            catch
            {
                _reader.Dispose();
                throw;
            }
        }

        public CueItem Cue { get; }

        /// <summary>
        /// A voice is paused while cued or paused; it renders nothing then.
        /// </summary>
        public bool IsPaused { get; set; } = true;

        /// <summary>
        /// Set when the voice starts playing; cleared when it is rewound.
        /// </summary>
        public bool HasStarted { get; set; }

        /// <summary>
        /// Set once the auto-follow of this run has been raised, so it is raised only once.
        /// </summary>
        public bool FollowRaised { get; set; }

        public bool IsFadingIn => _fadeFramesLeft > 0 && !_stopAfterFade;

        public bool IsStopping => _stopAfterFade || _dsp.IsVinylBraking;

        public bool LoopEngaged
        {
            get => _segment.LoopEngaged;
            set => _segment.LoopEngaged = value;
        }

        public TimeSpan Position => _segment.Position;

        public TimeSpan EndPosition => _segment.EndPosition;

        /// <summary>
        /// Seconds of sound left at the cue's speed; infinite while an engaged loop lies ahead.
        /// </summary>
        public double RemainingSeconds => _segment.RemainingSeconds / Speed;

        // A speed of 0.2 or less is unset and plays at 1.0, as the track editor shows it.
        private float Speed => Cue.PlaybackSpeed > 0.2f ? Math.Clamp(Cue.PlaybackSpeed, 0.5f, 2.0f) : 1.0f;

        /// <summary>
        /// Ramps the gain from silence up to full over the given time.
        /// </summary>
        public void StartFadeIn(double seconds)
        {
            _fadeGain = 0f;
            FadeTo(1f, seconds, stopAtEnd: false);
        }

        /// <summary>
        /// Ramps the gain down to silence; the voice stops when it gets there.
        /// </summary>
        public void StartFadeOut(double seconds) => FadeTo(0f, seconds, stopAtEnd: true);

        public void BeginBrake(double seconds) => _dsp.BeginVinylBrake(seconds);

        public void Seek(TimeSpan position) => _segment.Seek(_segment.SecondsToFrame(position.TotalSeconds));

        /// <summary>
        /// Back to the start trim, paused, at full gain: the cue is cued again.
        /// </summary>
        public void Rewind()
        {
            _segment.SeekToStart();
            _dsp.ResetVinylBrake();
            _brakeDone = false;
            _fadeGain = 1f;
            _fadeFramesLeft = 0;
            _stopAfterFade = false;
            IsPaused = true;
            HasStarted = false;
            FollowRaised = false;
        }

        /// <summary>
        /// Adds the voice's next block into the stage and aux buffers (stereo, mix format). The
        /// cue's output bus picks the buffer: 0 stage, 1 aux, 2 both; routeAllToMain sends
        /// everything to the first buffer (the preview player has one output).
        /// </summary>
        public VoiceResult Render(Span<float> main, Span<float> aux, int frames, bool routeAllToMain)
        {
            if (IsPaused) return VoiceResult.Playing;

            _dsp.AcousticFilter = Cue.AcousticFilter;
            _dsp.PlaybackSpeed = Speed;
            _dsp.LufsGainDb = Cue.LufsGainDb;

            int samples = frames * 2;
            if (_scratch.Length < samples) _scratch = new float[samples];
            // The resampling stages may return a short block before the end, so the read goes on
            // until the block is full or the source gives nothing.
            int read = 0;
            while (read < samples)
            {
                int n = _dsp.Read(_scratch.AsSpan(read, samples - read));
                if (n <= 0) break;
                read += n;
            }

            // A volume of 0.01 or less is unset and plays at full volume, as the track editor
            // shows it. Pan is a balance: -1 leaves only the left side, +1 only the right.
            float volume = Cue.Volume > 0.01f ? Cue.Volume : 1.0f;
            float pan = Math.Clamp(Cue.Pan, -1f, 1f);
            float panLeft = pan > 0 ? 1f - pan : 1f;
            float panRight = pan < 0 ? 1f + pan : 1f;
            bool toMain = routeAllToMain || Cue.OutputBus != 1;
            bool toAux = !routeAllToMain && (Cue.OutputBus == 1 || Cue.OutputBus == 2);

            int framesRead = read / 2;
            bool fadeFinished = false;
            for (int i = 0; i < framesRead; i++)
            {
                if (_fadeFramesLeft > 0)
                {
                    _fadeGain += _fadeStep;
                    if (--_fadeFramesLeft == 0)
                    {
                        _fadeGain = _fadeTarget;
                        if (_stopAfterFade)
                        {
                            fadeFinished = true;
                            break;
                        }
                    }
                }

                float gain = _fadeGain * volume;
                float left = _scratch[2 * i] * gain * panLeft;
                float right = _scratch[2 * i + 1] * gain * panRight;
                if (toMain)
                {
                    main[2 * i] += left;
                    main[2 * i + 1] += right;
                }
                if (toAux)
                {
                    aux[2 * i] += left;
                    aux[2 * i + 1] += right;
                }
            }

            if (fadeFinished || _brakeDone) return VoiceResult.Stopped;
            return read < samples ? VoiceResult.EndedNaturally : VoiceResult.Playing;
        }

        public void Dispose() => _reader.Dispose();

        private void FadeTo(float target, double seconds, bool stopAtEnd)
        {
            int frames = Math.Max(1, (int)(seconds * AudioEngine.MixFormat.SampleRate));
            _fadeTarget = target;
            _fadeStep = (target - _fadeGain) / frames;
            _fadeFramesLeft = frames;
            _stopAfterFade = stopAtEnd;
        }
    }
}
