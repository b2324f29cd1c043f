using System;
using NAudio.Wave;

namespace LordeVio.Audio.SampleProviders
{
    /// <summary>
    /// Plays a decoded effect sound (mix format) once, or over and over while Loop is on. Stop
    /// fades it out in a few milliseconds, so a cut does not click. Once finished it returns
    /// nothing, which takes it out of the mix, and calls Finished (on the reading thread).
    /// </summary>
    public sealed class EffectVoiceSampleProvider : ISampleProvider
    {
        private const int StopFadeFrames = 1323; // 30 ms at 44.1 kHz

        private readonly float[] _samples;
        private int _position;
        private int _stopFramesLeft = -1;
        private volatile bool _isFinished;

        public EffectVoiceSampleProvider(float[] samples)
        {
            _samples = samples;
        }

        public WaveFormat WaveFormat => AudioEngine.MixFormat;

        public bool Loop { get; set; }

        public bool IsFinished => _isFinished;

        public Action? Finished { get; set; }

        public void Stop()
        {
            if (_stopFramesLeft < 0) _stopFramesLeft = StopFadeFrames;
        }

        public int Read(Span<float> buffer)
        {
            if (_isFinished) return 0;
            int written = 0;
            while (written < buffer.Length)
            {
                if (_position >= _samples.Length)
                {
                    if (!Loop || _samples.Length == 0) break;
                    _position = 0;
                }
                int n = Math.Min(buffer.Length - written, _samples.Length - _position);
                _samples.AsSpan(_position, n).CopyTo(buffer.Slice(written, n));
                _position += n;
                written += n;
            }

            if (_stopFramesLeft >= 0)
            {
                for (int i = 0; i + 1 < written; i += 2)
                {
                    float gain = Math.Max(0, _stopFramesLeft) / (float)StopFadeFrames;
                    buffer[i] *= gain;
                    buffer[i + 1] *= gain;
                    if (_stopFramesLeft > 0) _stopFramesLeft--;
                }
                if (_stopFramesLeft == 0) _isFinished = true;
            }

            if (written < buffer.Length) _isFinished = true;
            if (_isFinished) Finished?.Invoke();
            return written;
        }
    }
}
