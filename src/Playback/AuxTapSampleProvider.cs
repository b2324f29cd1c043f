using System;
using LordeVio.Audio;
using NAudio.Wave;

namespace LordeVio.Playback
{
    /// <summary>
    /// Carries what a channel sends to the aux ("3rd output") bus over to that bus's own output,
    /// which reads at its own pace: the channel writes each block here, the aux mixer reads it
    /// back. It holds at most one second; older sound is dropped, and a read with nothing
    /// waiting gives silence.
    /// </summary>
    internal sealed class AuxTapSampleProvider : ISampleProvider
    {
        private readonly float[] _ring = new float[AudioEngine.MixFormat.SampleRate * 2];
        private readonly object _sync = new object();
        private int _readIndex;
        private int _count;

        public WaveFormat WaveFormat => AudioEngine.MixFormat;

        public void Write(ReadOnlySpan<float> block)
        {
            lock (_sync)
            {
                foreach (float sample in block)
                {
                    int writeIndex = (_readIndex + _count) % _ring.Length;
                    _ring[writeIndex] = sample;
                    if (_count < _ring.Length) _count++;
                    else _readIndex = (_readIndex + 1) % _ring.Length;
                }
            }
        }

        public int Read(Span<float> buffer)
        {
            lock (_sync)
            {
                int n = Math.Min(buffer.Length, _count);
                for (int i = 0; i < n; i++)
                {
                    buffer[i] = _ring[_readIndex];
                    _readIndex = (_readIndex + 1) % _ring.Length;
                }
                _count -= n;
                buffer.Slice(n).Clear();
            }
            // The aux mixer drops an input that returns a short block, so the block is always full.
            return buffer.Length;
        }
    }
}
