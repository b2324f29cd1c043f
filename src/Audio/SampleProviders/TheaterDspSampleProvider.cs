/*
 * Wraps an NAudio ISampleProvider and reshapes its float samples on every Read. When the speed is
 * not 1.0 or a brake is running, frames first pass through a linear-interpolation resampler, which
 * also drives the slow-to-a-stop brake. Each frame then gets, in order, loudness gain, one
 * acoustic preset (biquad chains, a comb/all-pass reverb, or noise plus saturation), a three-band
 * EQ and a soft peak limiter. The EQ gains are static and shared by all instances through a
 * version counter. Filter coefficients are rebuilt lazily at the start of Read, and all filter and
 * resampler history lives in instance fields carried from one Read to the next.
 */
using System;
using System.Linq;
using System.Threading;
using NAudio.Wave;

namespace LordeVio.Audio.SampleProviders;

/// <summary>
/// NAudio sample provider that applies:
/// 1. Acoustic Simulation Filters (Cave Reverb comb filter networks, Vintage Radio 310Hz-3.6kHz biquad band-pass with saturation & crackle, Muffled Room 420Hz LPF, Telephone 3-stage mid-band with soft clipping).
/// 2. 3-Band Parametric Master Equalizer (Low shelf 110Hz, Mid peak 1.1kHz, High shelf 7.5kHz biquad filters, +/- 12dB per band).
/// 3. Proportional Playback Speed Resampling (varispeed from 0.5x to 2.0x, linear interpolation).
/// 4. Parabolic (Quadratic) Kinetic Vinyl Brake slowing the rotation to a stop.
/// </summary>
public sealed class TheaterDspSampleProvider : ISampleProvider
{
    private readonly ISampleProvider _source;
    /// <summary>
    /// Both values are floored in the constructor; _sampleRate sizes delay lines and filter
    /// coefficients only, while WaveFormat still reports the source's own format.
    /// </summary>
    private readonly int             _channels;
    private readonly int             _sampleRate;

    // Static 3-band master Equalizer settings (-12.0dB to +12.0dB) — Thread-safe atomic sync
    private static float _globalEqLowDb;
    private static float _globalEqMidDb;
    private static float _globalEqHighDb;
    /// <summary>
    /// Bumped by every accepted EQ setter; each instance compares it with _appliedEqVersion at the
    /// start of Read, so one change reaches every instance on its next Read.
    /// </summary>
    private static int   _globalEqVersion;

    // Local playback settings
    private string _acousticFilter = "None";
    private float  _playbackSpeed  = 1.0f;
    private float  _lufsGainDb;
    /// <summary>
    /// The LufsGainDb setter converts the dB value to linear gain and caches it here, so the
    /// per-sample loop multiplies instead of calling Math.Pow.
    /// </summary>
    private float  _linearGain     = 1.0f;

    // Recalculate filter coefficients if settings change
    private bool _filterDirty  = true;
    /// <summary>
    /// Starts at -1, below the counter's initial 0, so the first Read builds EQ coefficients.
    /// </summary>
    private int  _appliedEqVersion = -1;

    // Vinyl Brake tracking
    private volatile bool _isVinylBraking = false;
    /// <summary>
    /// Speed captured when the brake began; the brake curve scales from this value rather than from
    /// the live PlaybackSpeed.
    /// </summary>
    private float         _vinylBrakeStartSpeed = 1.0f;
    /// <summary>
    /// Brake progress is _vinylBrakeCurrentFrame / _vinylBrakeTotalFrames, advanced by one per
    /// output frame in ReadResampled.
    /// </summary>
    private int           _vinylBrakeTotalFrames;
    private int           _vinylBrakeCurrentFrame;

    // Scratch read buffer
    private float[] _sourceReadBuffer = new float[4096]; 

    // Resampling state
    private readonly float[] _prevFrame;
    /// <summary>
    /// The two source frames the resampler interpolates between; _resamplePhase in [0,1) is the
    /// position between them, and _hasBufferedFrames says whether both are loaded.
    /// </summary>
    private readonly float[] _currFrame;
    private bool   _hasBufferedFrames;
    private double _resamplePhase;

    // Biquad State per stage
    private BiQuadState _acousticStage1L, _acousticStage1R;
    /// <summary>
    /// Each stage keeps separate left and right history because a biquad's output depends on its
    /// own earlier inputs and outputs; one shared state would mix the channels.
    /// </summary>
    private BiQuadState _acousticStage2L, _acousticStage2R;
    private BiQuadState _acousticStage3L, _acousticStage3R;

    /// <summary>
    /// EQ history is per instance even though the gains are global, because the history belongs to
    /// this instance's stream.
    /// </summary>
    private BiQuadState _eqLowL, _eqLowR;
    private BiQuadState _eqMidL, _eqMidR;
    private BiQuadState _eqHighL, _eqHighR;

    // Biquad Coefficients
    private BiQuadCoeffs _acousticCoeffs1 = BiQuadCoeffs.Identity;
    /// <summary>
    /// Identity (b0 = 1, the rest 0) passes input through unchanged until the first Read rebuilds
    /// the coefficients.
    /// </summary>
    private BiQuadCoeffs _acousticCoeffs2 = BiQuadCoeffs.Identity;
    private BiQuadCoeffs _acousticCoeffs3 = BiQuadCoeffs.Identity;

    private BiQuadCoeffs _eqLowCoeffs = BiQuadCoeffs.Identity;
    private BiQuadCoeffs _eqMidCoeffs = BiQuadCoeffs.Identity;
    private BiQuadCoeffs _eqHighCoeffs = BiQuadCoeffs.Identity;

    // Cave Reverb comb filter arrays
    private readonly CombFilter[] _combsL;
    /// <summary>
    /// Four comb and two all-pass delays per side, with slightly longer right-side lengths, give
    /// the two reverb outputs different echo patterns from the same mono input.
    /// </summary>
    private readonly CombFilter[] _combsR;
    private readonly AllPassFilter[] _allPassL;
    private readonly AllPassFilter[] _allPassR;

    // Vintage Radio state
    private float _radioHissState;
    /// <summary>
    /// _crackleImpulse collects pops and decays every sample, and the two filter states shape it.
    /// _vinylRotationPhase in [0,1) slowly modulates the hiss and micro-pop level.
    /// </summary>
    private float _crackleImpulse;
    private float _crackleFilterState1;
    private float _crackleFilterState2;
    private double _vinylRotationPhase;
    /// <summary>
    /// Xorshift state. It must never be zero, because zero maps to zero forever, so
    /// NextRandomSigned replaces a zero result with this seed.
    /// </summary>
    private uint _rngState = 2654435769u;

    /// <summary>
    /// Raised from inside Read, on the thread that pulls audio, once the brake's final buffer has
    /// been produced.
    /// </summary>
    public event EventHandler? VinylBrakeCompleted;

    /// <summary>
    /// The output format equals the source's: resampling changes the speed of the content, not the
    /// sample rate or channel count.
    /// </summary>
    public WaveFormat WaveFormat => _source.WaveFormat;

    /// <summary>
    /// Static global master equalizer low shelf gain in dB (-12.0 to +12.0).
    /// </summary>
    public static float GlobalMasterEqLowDb
    {
        get => _globalEqLowDb;
        set
        {
            float val = Math.Clamp(value, -12f, 12f);
            // Changes of 0.01 dB or less are dropped without a version bump, so tiny slider jitter
            // does not make every instance rebuild its coefficients.
            if (Math.Abs(_globalEqLowDb - val) > 0.01f)
            {
                _globalEqLowDb = val;
                // Interlocked.Increment keeps concurrent setters on different bands from losing a
                // version bump.
                Interlocked.Increment(ref _globalEqVersion);
            }
        }
    }

    /// <summary>
    /// Static global master equalizer mid peak gain in dB (-12.0 to +12.0).
    /// </summary>
    public static float GlobalMasterEqMidDb
    {
        get => _globalEqMidDb;
        set
        {
            float val = Math.Clamp(value, -12f, 12f);
            // Same clamp, threshold and version bump as the low band.
            if (Math.Abs(_globalEqMidDb - val) > 0.01f)
            {
                _globalEqMidDb = val;
                Interlocked.Increment(ref _globalEqVersion);
            }
        }
    }

    /// <summary>
    /// Static global master equalizer high shelf gain in dB (-12.0 to +12.0).
    /// </summary>
    public static float GlobalMasterEqHighDb
    {
        get => _globalEqHighDb;
        set
        {
            float val = Math.Clamp(value, -12f, 12f);
            if (Math.Abs(_globalEqHighDb - val) > 0.01f)
            {
                _globalEqHighDb = val;
                Interlocked.Increment(ref _globalEqVersion);
            }
        }
    }

    /// <summary>
    /// Instance acoustic surround filter (None, CaveReverb, Telephone, VintageRadio, MuffledRoom).
    /// </summary>
    public string AcousticFilter
    {
        get => _acousticFilter;
        set
        {
            // Null, empty or whitespace names become "None". The comparison ignores case, so
            // setting "telephone" after "Telephone" neither marks the filter dirty nor resets its
            // state.
            string val = string.IsNullOrWhiteSpace(value) ? "None" : value;
            if (!string.Equals(_acousticFilter, val, StringComparison.OrdinalIgnoreCase))
            {
                _acousticFilter = val;
                // Only a flag is set here; the coefficients are rebuilt on the audio side at the
                // next Read, and that rebuild also clears the filter history.
                _filterDirty = true;
            }
        }
    }

    /// <summary>
    /// Instance playback speed multiplier (0.5 to 2.0) with proportional pitch varispeed shifting.
    /// </summary>
    public float PlaybackSpeed
    {
        get => _playbackSpeed;
        // No dirty flag is needed: ReadResampled reads the speed for every output frame, and Read
        // takes the resampling path when the speed differs from 1.0 by more than 0.005.
        set => _playbackSpeed = Math.Clamp(value, 0.5f, 2.0f);
    }

    /// <summary>
    /// LUFS normalization gain offset in dB (-24.0 to +24.0).
    /// </summary>
    public float LufsGainDb
    {
        get => _lufsGainDb;
        set
        {
            float val = Math.Clamp(value, -24f, 24f);
            _lufsGainDb = val;
            // A magnitude under 0.05 dB is treated as exactly 1.0 so Read can skip the multiply;
            // otherwise the gain is 10^(dB/20). For example, -6 dB gives about 0.501 and +24 dB
            // about 15.85.
            _linearGain = Math.Abs(val) < 0.05f ? 1.0f : (float)Math.Pow(10.0, val / 20.0);
        }
    }

    public bool IsVinylBraking => _isVinylBraking;

    public TheaterDspSampleProvider(ISampleProvider source)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        // Channel count and sample rate are floored so later divisions and array sizes never
        // become zero.
        _channels = Math.Max(1, source.WaveFormat.Channels);
        _sampleRate = Math.Max(8000, source.WaveFormat.SampleRate);

        _prevFrame = new float[_channels];
        _currFrame = new float[_channels];

        // Delay lengths are sample counts at 44.1 kHz, scaled to the actual rate so the echo times
        // in seconds stay the same. At 48 kHz the 1557 comb becomes (int)(1557 * 1.0884) = 1694
        // samples.
        double sampleRateRatio = _sampleRate / 44100.0;
        int[] combLengthsL = new int[] { (int)(1557 * sampleRateRatio), (int)(1617 * sampleRateRatio), (int)(1491 * sampleRateRatio), (int)(1422 * sampleRateRatio) };
        int[] combLengthsR = new int[] { (int)(1580 * sampleRateRatio), (int)(1640 * sampleRateRatio), (int)(1514 * sampleRateRatio), (int)(1445 * sampleRateRatio) };
        int[] allPassLengthsL = new int[] { (int)(225 * sampleRateRatio), (int)(556 * sampleRateRatio) };
        int[] allPassLengthsR = new int[] { (int)(248 * sampleRateRatio), (int)(579 * sampleRateRatio) };

        // Every comb uses feedback 0.84 and damping 0.22, and every all-pass uses 0.5. The
        // Math.Max floors keep each delay line at least 64 or 32 samples long.
        _combsL = combLengthsL.Select(d => new CombFilter(Math.Max(64, d), 0.84f, 0.22f)).ToArray();
        _combsR = combLengthsR.Select(d => new CombFilter(Math.Max(64, d), 0.84f, 0.22f)).ToArray();
        _allPassL = allPassLengthsL.Select(d => new AllPassFilter(Math.Max(32, d), 0.5f)).ToArray();
        _allPassR = allPassLengthsR.Select(d => new AllPassFilter(Math.Max(32, d), 0.5f)).ToArray();
    }

    /// <summary>
    /// Starts a parabolic kinetic vinyl brake stop.
    /// </summary>
    /// <param name="durationSeconds">Brake duration, clamped to 0.25 - 10 seconds.</param>
    public void BeginVinylBrake(double durationSeconds = 1.0)
    {
        // The current speed is captured so the brake starts from wherever playback is; from 1.5x,
        // for example, the curve falls from 1.5 rather than 1.0.
        _vinylBrakeStartSpeed    = _playbackSpeed;
        // The duration is clamped to 0.25–10 s and converted to output frames; 1 s at 44100 Hz
        // gives 44100 frames.
        _vinylBrakeTotalFrames   = Math.Max(1000, (int)(_sampleRate * Math.Clamp(durationSeconds, 0.25, 10.0)));
        _vinylBrakeCurrentFrame  = 0;
        // This forces Read onto the resampling path even when PlaybackSpeed is 1.0.
        _isVinylBraking          = true;
    }

    /// <summary>
    /// Advances a 32-bit xorshift generator (shifts 13, 17, 5) and maps its low 24 bits to a float.
    /// A value of 0 gives -1.0 and 16777215 gives about 0.99999988, so results lie in [-1, 1).
    /// </summary>
    private float NextRandomSigned()
    {
        uint x = _rngState;
        x ^= x << 13;
        x ^= x >> 17;
        x ^= x << 5;
        _rngState = x == 0 ? 2654435769u : x;

        return (x & 0x00FFFFFF) / 8388608.0f - 1.0f;
    }

    /// <summary>
    /// Called once per processed frame, so every constant here is per sample. It returns a slowly
    /// pulsing filtered hiss plus decaying, band-shaped pops.
    /// </summary>
    private float GenerateVintageRadioCrackleAndHiss()
    {
        float wideNoise = NextRandomSigned();

        // 1. Slow record rotation pulse modulating the noise
        _vinylRotationPhase += 0.555 / _sampleRate;
        if (_vinylRotationPhase >= 1.0) _vinylRotationPhase -= 1.0;
        float rotationPulse = 0.82f + 0.18f * (float)Math.Sin(_vinylRotationPhase * 2.0 * Math.PI);

        // 2. Authentic vintage turntable broadband needle surface-hiss (smoothed & attenuated)
        _radioHissState = (_radioHissState * 0.86f) + (wideNoise * 0.14f);
        float surfaceHiss = _radioHissState * 0.0085f * rotationPulse;

        // 3. Sparse statistical Poisson crackle impulses
        uint x = _rngState;
        if ((x & 0x1FF) == 0) // ~1 in 512 samples (~86/sec micro-pops)
        {
            _crackleImpulse += NextRandomSigned() * 0.032f * rotationPulse;
        }
        if ((x & 0x3FFF) == 0) // ~1 in 16384 samples (~2.6/sec loud pops)
        {
            _crackleImpulse += NextRandomSigned() * 0.095f;
        }
        // Each pop loses 10% per sample, so its amplitude drops below 1% within about 44 samples.
        _crackleImpulse *= 0.9f; // Decay

        // 4. Single-pole high-pass, then smoothing of the crackle
        _crackleFilterState1 = (_crackleFilterState1 * 0.68f) + (_crackleImpulse * 0.32f);
        // Subtracting the low-passed copy leaves only the fast edges, turning pops into clicks;
        // the second one-pole then rounds them slightly.
        float hpOut = _crackleImpulse - _crackleFilterState1;
        _crackleFilterState2 = (_crackleFilterState2 * 0.45f) + (hpOut * 0.55f);

        return surfaceHiss + _crackleFilterState2;
    }

    /// <summary>
    /// Stops braking at once without raising VinylBrakeCompleted. It also drops the interpolation
    /// frames, so the next resampled read starts from two fresh source frames at phase 0.
    /// </summary>
    public void ResetVinylBrake()
    {
        _isVinylBraking = false;
        _vinylBrakeCurrentFrame = 0;
        _hasBufferedFrames = false;
        _resamplePhase = 0.0;
    }

    /// <summary>
    /// Pulls from the source, either directly or through ReadResampled, then processes each frame
    /// in place in the order gain, acoustic filter, EQ, limiter. Only the first two channels of a
    /// frame are processed; with one channel the same sample feeds both paths and only the left
    /// result is written back.
    /// </summary>
    public int Read(Span<float> buffer)
    {
        // Rebuild Feature Filters if dirty state changed
        // The flag is cleared before the rebuild, so a filter set while it runs is rebuilt on
        // the next Read.
        if (_filterDirty)
        {
            _filterDirty = false;
            RebuildAcousticFilterCoeffs();
        }

        // Recalculate master EQ coefficients if global settings changed
        int globalVersion = _globalEqVersion;
        if (_appliedEqVersion != globalVersion)
        {
            RebuildMasterEqCoeffs();
            _appliedEqVersion = globalVersion;
        }

        // Frames, not floats: a 1023-float stereo buffer asks for 511 frames, and the trailing
        // float is left untouched.
        int framesRequested = buffer.Length / _channels;
        if (framesRequested <= 0) return 0;

        // A speed within 0.005 of 1.0 is treated as exactly 1.0 and read straight through, with no
        // interpolation.
        bool useResampling = _isVinylBraking || Math.Abs(_playbackSpeed - 1.0f) > 0.005f;
        int floatsRead;
        bool brakeFinished = false;

        if (!useResampling)
        {
            // Leaving the resampling path discards the buffered frames, so returning to it later
            // re-primes from the source instead of interpolating from old audio.
            _hasBufferedFrames = false;
            floatsRead = _source.Read(buffer);
        }
        else
        {
            floatsRead = ReadResampled(buffer, framesRequested, out brakeFinished);
        }

        // Zero means the source ended, or ran out before two frames could be primed; nothing is
        // processed.
        if (floatsRead <= 0)
        {
            if (brakeFinished)
            {
                _isVinylBraking = false;
                VinylBrakeCompleted?.Invoke(this, EventArgs.Empty);
            }
            return 0;
        }

        // The filter name and flags are taken once, so the whole buffer uses one filter even if
        // the property changes during the loop.
        int framesFilled = floatsRead / _channels;
        string filter = _acousticFilter;
        bool useAcousticFilter = !string.Equals(filter, "None", StringComparison.OrdinalIgnoreCase);
        bool isCave = string.Equals(filter, "CaveReverb", StringComparison.OrdinalIgnoreCase);
        bool isTelephone = string.Equals(filter, "Telephone", StringComparison.OrdinalIgnoreCase);
        bool isVintage = string.Equals(filter, "VintageRadio", StringComparison.OrdinalIgnoreCase);

        // EQ activity is judged from the live gains with the same 0.05 dB threshold
        // RebuildMasterEqCoeffs uses. With every band near 0 the EQ biquads are skipped and their
        // history does not advance.
        bool hasMasterEq = Math.Abs(_globalEqLowDb) > 0.05f || Math.Abs(_globalEqMidDb) > 0.05f || Math.Abs(_globalEqHighDb) > 0.05f;
        bool hasLufsGain = Math.Abs(_linearGain - 1.0f) > 0.005f;

        // Fast path: the samples are returned exactly as read. The brake event still has to fire
        // here, because the loop and the final check below are skipped.
        if (!useAcousticFilter && !hasMasterEq && !hasLufsGain)
        {
            if (brakeFinished)
            {
                _isVinylBraking = false;
                VinylBrakeCompleted?.Invoke(this, EventArgs.Empty);
            }
            return floatsRead;
        }

        for (int i = 0; i < framesFilled; i++)
        {
            int offset = i * _channels;
            int ch1 = offset;
            // With a single channel ch2 equals ch1, so both paths read the same sample; channels
            // past the second are not touched by this loop.
            int ch2 = _channels > 1 ? offset + 1 : offset;

            float inL = buffer[ch1];
            float inR = buffer[ch2];

            // 1. LUFS Loudness gain scaling
            if (hasLufsGain)
            {
                inL *= _linearGain;
                inR *= _linearGain;
            }

            // 2. Simulation Surround Acoustic Feature Filter
            if (useAcousticFilter)
            {
                // Cave: both sides are low-passed, summed to mono and fed to all combs in
                // parallel. The summed comb output runs through the all-passes in series, then 24%
                // of it is mixed with 72% of the filtered dry signal.
                if (isCave)
                {
                    // Cave Stage 1: Brutal high-frequency damping (5.4kHz LPF)
                    float filteredL = _acousticCoeffs1.Process(inL, ref _acousticStage1L);
                    float filteredR = _acousticCoeffs1.Process(inR, ref _acousticStage1R);

                    float mono = (filteredL + filteredR) * 0.5f;
                    float wetL = 0f, wetR = 0f;

                    // _combsL and _combsR hold four filters each, and the all-pass arrays two
                    // each, so one index covers both sides.
                    for (int c = 0; c < _combsL.Length; c++)
                    {
                        wetL += _combsL[c].Process(mono);
                        wetR += _combsR[c].Process(mono);
                    }

                    for (int c = 0; c < _allPassL.Length; c++)
                    {
                        wetL = _allPassL[c].Process(wetL);
                        wetR = _allPassR[c].Process(wetR);
                    }

                    inL = filteredL * 0.72f + wetL * 0.24f;
                    inR = filteredR * 0.72f + wetR * 0.24f;
                }
                else
                {
                    // The other presets run the three stage biquads in series. For MuffledRoom the
                    // chain ends here, and an unrecognised name runs three identity stages and
                    // passes through unchanged.
                    inL = _acousticCoeffs1.Process(inL, ref _acousticStage1L);
                    inR = _acousticCoeffs1.Process(inR, ref _acousticStage1R);

                    inL = _acousticCoeffs2.Process(inL, ref _acousticStage2L);
                    inR = _acousticCoeffs2.Process(inR, ref _acousticStage2R);

                    inL = _acousticCoeffs3.Process(inL, ref _acousticStage3L);
                    inR = _acousticCoeffs3.Process(inR, ref _acousticStage3R);

                    if (isTelephone)
                    {
                        // Telephone micro-audio quantization dither noise
                        float dither = NextRandomSigned() * 0.0022f;
                        // Soft transmitter clipping
                        inL = (float)Math.Tanh((inL + dither) * 1.85) * 0.85f;
                        inR = (float)Math.Tanh((inR + dither) * 1.85) * 0.85f;
                    }
                    else if (isVintage)
                    {
                        // Vintage Valve transformer saturation + vinyl micro-crackle/needle hiss
                        float mono = (inL + inR) * 0.5f;
                        float crackle = GenerateVintageRadioCrackleAndHiss();
                        float sat = (float)Math.Tanh((mono + crackle) * 1.45) * 0.88f;
                        inL = inR = sat;
                    }
                }
            }

            // 3. Static 3-Band Master Parametric Equalizer (+/- 12dB)
            if (hasMasterEq)
            {
                // Low shelf, mid peak and high shelf run in series per side; a band at 0 dB has
                // identity coefficients and leaves the sample unchanged.
                inL = _eqLowCoeffs.Process(inL, ref _eqLowL);
                inR = _eqLowCoeffs.Process(inR, ref _eqLowR);

                inL = _eqMidCoeffs.Process(inL, ref _eqMidL);
                inR = _eqMidCoeffs.Process(inR, ref _eqMidR);

                inL = _eqHighCoeffs.Process(inL, ref _eqHighL);
                inR = _eqHighCoeffs.Process(inR, ref _eqHighR);
            }

            // Soft limiting of peaks above 0.92
            // The knee bends from 0.92 towards 1.0 without a step, so a louder peak never comes out quieter.
            if (Math.Abs(inL) > 0.92f) inL = MathF.Sign(inL) * (0.92f + 0.08f * MathF.Tanh((Math.Abs(inL) - 0.92f) / 0.08f));
            // For example, 1.0 becomes 0.92 + 0.08 * tanh(1) ≈ 0.981; larger inputs approach 1.0
            // but never exceed it.
            if (Math.Abs(inR) > 0.92f) inR = MathF.Sign(inR) * (0.92f + 0.08f * MathF.Tanh((Math.Abs(inR) - 0.92f) / 0.08f));

            buffer[ch1] = inL;
            // Written back only for two or more channels; with one channel ch2 equals ch1 and the
            // left result is already there.
            if (_channels > 1)
            {
                buffer[ch2] = inR;
            }
        }

        // The event fires after the brake's final buffer, whose tail ReadResampled zero-filled,
        // has been processed.
        if (brakeFinished)
        {
            _isVinylBraking = false;
            VinylBrakeCompleted?.Invoke(this, EventArgs.Empty);
        }

        return floatsRead;
    }

    /// <summary>
    /// Interpolates linearly between _prevFrame and _currFrame at _resamplePhase, advances the
    /// phase by the current speed, and shifts in one source frame per whole step. It returns the
    /// floats written; fewer than requested means the source ran out.
    /// </summary>
    private int ReadResampled(Span<float> outBuffer, int framesRequested, out bool brakeFinishedNow)
    {
        brakeFinishedNow = false;

        if (!_hasBufferedFrames)
        {
            // Priming needs two whole frames; if the source has fewer, nothing is written and the
            // next call tries again.
            if (!ReadOneSourceFrame(_prevFrame) || !ReadOneSourceFrame(_currFrame))
            {
                return 0;
            }
            _hasBufferedFrames = true;
            _resamplePhase = 0.0;
        }

        int totalFloatsWritten = 0;

        for (int outFrame = 0; outFrame < framesRequested; outFrame++)
        {
            float currentSpeed = _playbackSpeed;
            float brakeMultiplier = 1.0f;

            if (_isVinylBraking)
            {
                // Progress runs from 0 to 1 over the brake. Speed follows start × (1 − progress)²,
                // so halfway gives a quarter of the starting speed, floored at 0.04 so the phase
                // keeps moving. The fade stays at 1.0 until about 13% in, then falls linearly,
                // reaching 0.575 at halfway.
                float progress = Math.Clamp((float)_vinylBrakeCurrentFrame / _vinylBrakeTotalFrames, 0f, 1f);
                float remaining = 1.0f - progress;
                // True quadratic (parabolic) kinetic vinyl rotational deceleration
                currentSpeed = Math.Max(0.04f, _vinylBrakeStartSpeed * (remaining * remaining));
                brakeMultiplier = Math.Clamp(remaining * 1.15f, 0f, 1f);
                
                _vinylBrakeCurrentFrame++;
                if (_vinylBrakeCurrentFrame >= _vinylBrakeTotalFrames)
                {
                    // Set on the frame that reaches the total; that frame is still written before
                    // the method returns.
                    brakeFinishedNow = true;
                }
            }

            float ratio = (float)_resamplePhase;
            int dstOffset = outFrame * _channels;

            for (int ch = 0; ch < _channels; ch++)
            {
                // Linear interpolation resampling with vinyl brake fade envelope
                float val = _prevFrame[ch] + ratio * (_currFrame[ch] - _prevFrame[ch]);
                outBuffer[dstOffset + ch] = val * brakeMultiplier;
            }
            totalFloatsWritten += _channels;

            if (brakeFinishedNow)
            {
                // After the brake's last frame the rest of the buffer is zeroed and reported as
                // filled, so the caller gets a full buffer ending in silence rather than a short
                // read.
                for (int fill = totalFloatsWritten; fill < framesRequested * _channels; fill++)
                {
                    outBuffer[fill] = 0f;
                }
                return framesRequested * _channels;
            }

            // At speed 1.5: phase 0 outputs the previous frame; the phase then reaches 1.5, one
            // frame shifts in and 0.5 remains, so the next output lies halfway between two frames.
            // At 2.0 the loop below shifts twice per output frame.
            _resamplePhase += currentSpeed;

            while (_resamplePhase >= 1.0)
            {
                _resamplePhase -= 1.0;
                Array.Copy(_currFrame, _prevFrame, _channels);

                // A short read ends the call with what has been written and clears the buffered
                // flag, so the incomplete interpolation pair is not reused.
                if (!ReadOneSourceFrame(_currFrame))
                {
                    _hasBufferedFrames = false;
                    return totalFloatsWritten;
                }
            }
        }

        return totalFloatsWritten;
    }

    /// <summary>
    /// Reads exactly one frame; a partial frame counts as end of stream and its samples are
    /// dropped.
    /// </summary>
    private bool ReadOneSourceFrame(float[] frameDest)
    {
        // The scratch buffer grows only when a frame is wider than it.
        if (_sourceReadBuffer.Length < _channels)
        {
            _sourceReadBuffer = new float[_channels];
        }

        int read = _source.Read(_sourceReadBuffer.AsSpan(0, _channels));
        if (read < _channels)
        {
            return false;
        }

        for (int ch = 0; ch < _channels; ch++)
        {
            frameDest[ch] = _sourceReadBuffer[ch];
        }
        return true;
    }

    /// <summary>
    /// Runs on the audio side from Read. All stage histories are cleared so the old filter's state
    /// does not feed the new coefficients, and the Cave case also empties its delay lines so an old
    /// tail is not replayed.
    /// </summary>
    private void RebuildAcousticFilterCoeffs()
    {
        _acousticStage1L = default; _acousticStage1R = default;
        _acousticStage2L = default; _acousticStage2R = default;
        _acousticStage3L = default; _acousticStage3R = default;

        // The setter and Read take the name in any letter case, so the match does too.
        switch (_acousticFilter.ToLowerInvariant())
        {
            case "muffledroom":
                _acousticCoeffs1 = BiQuadCoeffs.CreateLowPass(_sampleRate, 420.0f, 0.707f);
                _acousticCoeffs2 = BiQuadCoeffs.CreateLowPass(_sampleRate, 540.0f, 0.85f);
                // Two stacked low-passes at 420 and 540 Hz give a steep roll-off, with a +3.5 dB
                // bump at 135 Hz.
                _acousticCoeffs3 = BiQuadCoeffs.CreatePeakingEq(_sampleRate, 135.0f, 0.9f, 3.5f);
                break;

            case "telephone":
                // Telephone and VintageRadio are band-passes built from a high-pass followed by a
                // low-pass, with a boost inside the band: 450–2900 Hz with +6.5 dB at 1350 Hz, and
                // 310–3600 Hz with +5.5 dB at 920 Hz.
                _acousticCoeffs1 = BiQuadCoeffs.CreateHighPass(_sampleRate, 450.0f, 0.85f);
                _acousticCoeffs2 = BiQuadCoeffs.CreateLowPass(_sampleRate, 2900.0f, 0.85f);
                _acousticCoeffs3 = BiQuadCoeffs.CreatePeakingEq(_sampleRate, 1350.0f, 1.4f, 6.5f);
                break;

            case "vintageradio":
                _acousticCoeffs1 = BiQuadCoeffs.CreateHighPass(_sampleRate, 310.0f, 0.75f);
                _acousticCoeffs2 = BiQuadCoeffs.CreateLowPass(_sampleRate, 3600.0f, 0.8f);
                _acousticCoeffs3 = BiQuadCoeffs.CreatePeakingEq(_sampleRate, 920.0f, 1.2f, 5.5f);
                break;

            case "cavereverb":
                _acousticCoeffs1 = BiQuadCoeffs.CreateLowPass(_sampleRate, 5400.0f, 0.707f);
                // Cave uses stage 1 only; the Cave branch in Read never calls stages 2 and 3.
                _acousticCoeffs2 = BiQuadCoeffs.Identity;
                _acousticCoeffs3 = BiQuadCoeffs.Identity;

                // Clear comb filter history buffers
                foreach (var comb in _combsL) comb.Clear();
                foreach (var comb in _combsR) comb.Clear();
                foreach (var ap in _allPassL) ap.Clear();
                foreach (var ap in _allPassR) ap.Clear();
                break;

            default:
                _acousticCoeffs1 = BiQuadCoeffs.Identity;
                _acousticCoeffs2 = BiQuadCoeffs.Identity;
                _acousticCoeffs3 = BiQuadCoeffs.Identity;
                break;
        }
    }

    /// <summary>
    /// Each band is built only when its gain exceeds 0.05 dB in magnitude, otherwise it is
    /// identity. Unlike the acoustic rebuild, the history is kept, so EQ changes apply without
    /// clearing state.
    /// </summary>
    private void RebuildMasterEqCoeffs()
    {
        _eqLowCoeffs  = Math.Abs(_globalEqLowDb) > 0.05f  ? BiQuadCoeffs.CreateLowShelf(_sampleRate, 110.0f, 0.707f, _globalEqLowDb)   : BiQuadCoeffs.Identity;
        _eqMidCoeffs  = Math.Abs(_globalEqMidDb) > 0.05f  ? BiQuadCoeffs.CreatePeakingEq(_sampleRate, 1100.0f, 0.85f, _globalEqMidDb)  : BiQuadCoeffs.Identity;
        _eqHighCoeffs = Math.Abs(_globalEqHighDb) > 0.05f ? BiQuadCoeffs.CreateHighShelf(_sampleRate, 7500.0f, 0.707f, _globalEqHighDb) : BiQuadCoeffs.Identity;
    }

    // BiQuad Coefficient structure
    private readonly struct BiQuadCoeffs
    {
        /// <summary>
        /// Coefficients are stored already divided by a0, so Process needs no division and a0 is
        /// implicitly 1.
        /// </summary>
        public static readonly BiQuadCoeffs Identity = new BiQuadCoeffs(1f, 0f, 0f, 0f, 0f);

        public readonly float B0, B1, B2, A1, A2;

        public BiQuadCoeffs(float b0, float b1, float b2, float a1, float a2)
        {
            B0 = b0; B1 = b1; B2 = b2; A1 = a1; A2 = a2;
        }

        /// <summary>
        /// Direct form I: y = b0·x + b1·x[n-1] + b2·x[n-2] − a1·y[n-1] − a2·y[n-2]. The history
        /// lives in the caller's BiQuadState passed by ref, so one coefficient set serves both
        /// channels.
        /// </summary>
        public float Process(float x, ref BiQuadState s)
        {
            float y = B0 * x + B1 * s.X1 + B2 * s.X2 - A1 * s.Y1 - A2 * s.Y2;

            // NaN / Infinity safety crash protection
            if (float.IsNaN(y) || float.IsInfinity(y))
            {
                // A non-finite result clears the history and returns the input unfiltered, so one
                // bad value cannot keep the recursive terms non-finite on later samples.
                s = default;
                return x;
            }

            s.X2 = s.X1; s.X1 = x;
            s.Y2 = s.Y1; s.Y1 = y;
            return y;
        }

        public static BiQuadCoeffs CreateLowPass(int sampleRate, float freq, float q)
        {
            // The frequency is clamped to 20 Hz – 0.45 × sample rate so w0 stays below π, and Q is
            // floored at 0.1 to keep alpha finite; a lower Q gives a wider, softer corner.
            double w0 = 2.0 * Math.PI * Math.Clamp(freq, 20.0f, sampleRate * 0.45f) / sampleRate;
            double cosw0 = Math.Cos(w0);
            double sinw0 = Math.Sin(w0);
            double alpha = sinw0 / (2.0 * Math.Max(0.1, q));

            // DC gain is exactly 1, since the b terms sum to 2(1 − cos w0), the same as the a
            // terms. At Nyquist b0 − b1 + b2 = 0, so the highest frequency is removed completely.
            double b0 = (1.0 - cosw0) / 2.0;
            double b1 = 1.0 - cosw0;
            double b2 = (1.0 - cosw0) / 2.0;
            double a0 = 1.0 + alpha;
            double a1 = -2.0 * cosw0;
            double a2 = 1.0 - alpha;

            return new BiQuadCoeffs((float)(b0 / a0), (float)(b1 / a0), (float)(b2 / a0), (float)(a1 / a0), (float)(a2 / a0));
        }

        public static BiQuadCoeffs CreateHighPass(int sampleRate, float freq, float q)
        {
            double w0 = 2.0 * Math.PI * Math.Clamp(freq, 20.0f, sampleRate * 0.45f) / sampleRate;
            double cosw0 = Math.Cos(w0);
            double sinw0 = Math.Sin(w0);
            double alpha = sinw0 / (2.0 * Math.Max(0.1, q));

            // The mirror of the low-pass: b0 + b1 + b2 = 0, so DC is removed completely.
            double b0 = (1.0 + cosw0) / 2.0;
            double b1 = -(1.0 + cosw0);
            double b2 = (1.0 + cosw0) / 2.0;
            double a0 = 1.0 + alpha;
            double a1 = -2.0 * cosw0;
            double a2 = 1.0 - alpha;

            return new BiQuadCoeffs((float)(b0 / a0), (float)(b1 / a0), (float)(b2 / a0), (float)(a1 / a0), (float)(a2 / a0));
        }

        public static BiQuadCoeffs CreatePeakingEq(int sampleRate, float freq, float q, float gainDb)
        {
            // A is the square root of the linear gain, since it uses dB/40. +6 dB gives A ≈ 1.413
            // and a response of A² ≈ 2 at the centre frequency; at 0 dB A = 1 and the numerator
            // equals the denominator.
            double A = Math.Pow(10.0, gainDb / 40.0);
            double w0 = 2.0 * Math.PI * Math.Clamp(freq, 20.0f, sampleRate * 0.45f) / sampleRate;
            double cosw0 = Math.Cos(w0);
            double sinw0 = Math.Sin(w0);
            double alpha = sinw0 / (2.0 * Math.Max(0.1, q));

            double b0 = 1.0 + alpha * A;
            double b1 = -2.0 * cosw0;
            double b2 = 1.0 - alpha * A;
            double a0 = 1.0 + alpha / A;
            double a1 = -2.0 * cosw0;
            double a2 = 1.0 - alpha / A;

            return new BiQuadCoeffs((float)(b0 / a0), (float)(b1 / a0), (float)(b2 / a0), (float)(a1 / a0), (float)(a2 / a0));
        }

        public static BiQuadCoeffs CreateLowShelf(int sampleRate, float freq, float q, float gainDb)
        {
            double A = Math.Pow(10.0, gainDb / 40.0);
            double w0 = 2.0 * Math.PI * Math.Clamp(freq, 20.0f, sampleRate * 0.45f) / sampleRate;
            double cosw0 = Math.Cos(w0);
            double sinw0 = Math.Sin(w0);
            double alpha = sinw0 / (2.0 * Math.Max(0.1, q));
            // beta sets the shelf's transition slope. At 0 dB A = 1, so b0..b2 equal a0..a2 and
            // the shelf passes the signal unchanged.
            double beta = 2.0 * Math.Sqrt(A) * alpha;

            // The gain at DC works out to A², the full requested boost; +12 dB gives about 3.98.
            double b0 = A * ((A + 1.0) - (A - 1.0) * cosw0 + beta);
            double b1 = 2.0 * A * ((A - 1.0) - (A + 1.0) * cosw0);
            double b2 = A * ((A + 1.0) - (A - 1.0) * cosw0 - beta);
            double a0 = (A + 1.0) + (A - 1.0) * cosw0 + beta;
            double a1 = -2.0 * ((A - 1.0) + (A + 1.0) * cosw0);
            double a2 = (A + 1.0) + (A - 1.0) * cosw0 - beta;

            return new BiQuadCoeffs((float)(b0 / a0), (float)(b1 / a0), (float)(b2 / a0), (float)(a1 / a0), (float)(a2 / a0));
        }

        public static BiQuadCoeffs CreateHighShelf(int sampleRate, float freq, float q, float gainDb)
        {
            double A = Math.Pow(10.0, gainDb / 40.0);
            double w0 = 2.0 * Math.PI * Math.Clamp(freq, 20.0f, sampleRate * 0.45f) / sampleRate;
            double cosw0 = Math.Cos(w0);
            double sinw0 = Math.Sin(w0);
            double alpha = sinw0 / (2.0 * Math.Max(0.1, q));
            double beta = 2.0 * Math.Sqrt(A) * alpha;

            // The sign changes against the low shelf move the A² gain to the top of the band,
            // reached at Nyquist.
            double b0 = A * ((A + 1.0) + (A - 1.0) * cosw0 + beta);
            double b1 = -2.0 * A * ((A - 1.0) + (A + 1.0) * cosw0);
            double b2 = A * ((A + 1.0) + (A - 1.0) * cosw0 - beta);
            double a0 = (A + 1.0) - (A - 1.0) * cosw0 + beta;
            double a1 = 2.0 * ((A - 1.0) - (A + 1.0) * cosw0);
            double a2 = (A + 1.0) - (A - 1.0) * cosw0 - beta;

            return new BiQuadCoeffs((float)(b0 / a0), (float)(b1 / a0), (float)(b2 / a0), (float)(a1 / a0), (float)(a2 / a0));
        }
    }

    /// <summary>
    /// A feedback comb with a one-pole low-pass inside the loop, so each trip through the delay
    /// loses high frequencies and the tail darkens as it decays. Each output is the value written
    /// size samples earlier.
    /// </summary>
    private sealed class CombFilter
    {
        private readonly float[] _buffer;
        private readonly float _feedback;
        private readonly float _damp1;
        private readonly float _damp2;
        private int _index;
        private float _filterStore;

        public CombFilter(int size, float feedback, float damp)
        {
            _buffer = new float[size];
            _feedback = feedback;
            _damp1 = damp;
            _damp2 = 1.0f - damp;
        }

        public float Process(float input)
        {
            float output = _buffer[_index];
            // _damp2 = 1 − damp, so with damp 0.22 the store takes 78% of the delayed sample and
            // keeps 22% of its previous value. Loop gain stays at or below 0.84, so the echoes
            // decay.
            _filterStore = (output * _damp2) + (_filterStore * _damp1);
            _buffer[_index] = input + _filterStore * _feedback;
            if (++_index >= _buffer.Length) _index = 0;
            return output;
        }

        /// <summary>
        /// Empties the delay line and damping state, so a re-selected Cave preset starts silent.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_buffer, 0, _buffer.Length);
            _filterStore = 0f;
            _index = 0;
        }
    }

    /// <summary>
    /// A delay-line diffuser. The output is the delayed value minus the input, and the input plus
    /// half the delayed value is stored back, which scatters the comb echoes in time.
    /// </summary>
    private sealed class AllPassFilter
    {
        private readonly float[] _buffer;
        private readonly float _feedback;
        private int _index;

        public AllPassFilter(int size, float feedback)
        {
            _buffer = new float[size];
            _feedback = feedback;
        }

        public float Process(float input)
        {
            float bufferOut = _buffer[_index];
            float output = -input + bufferOut;
            _buffer[_index] = input + (bufferOut * _feedback);
            if (++_index >= _buffer.Length) _index = 0;
            return output;
        }

        public void Clear()
        {
            Array.Clear(_buffer, 0, _buffer.Length);
            _index = 0;
        }
    }

    /// <summary>
    /// Per-channel biquad history: the last two inputs (X1 newest) and the last two outputs. The
    /// default is silence.
    /// </summary>
    private struct BiQuadState
    {
        public float X1, X2;
        public float Y1, Y2;
    }
}
