using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;

namespace LordeVio.Audio
{
    /// <summary>
    /// Where the sound in a file starts and ends (for auto-trim). A bound is 0 when that end has
    /// no silence to cut, which the track editor shows as "no trim".
    /// </summary>
    public readonly record struct SilenceBoundsResult(double StartSeconds, double EndSeconds, bool FoundLeadingSilence, bool FoundTrailingSilence);

    /// <summary>
    /// The gain that brings a file to the target loudness without its peak passing the ceiling.
    /// </summary>
    public readonly record struct NormalizeGainResult(float RecommendedGainDb);

    /// <summary>
    /// Offline analysis of audio files, read through NAudio. Synchronous and free of shared
    /// state, so callers run it on a worker thread.
    /// </summary>
    public static class AudioAnalyzer
    {
        // Silence shorter than this at an end is not worth trimming (the editor's "unset" bound).
        private const double MinSilenceSeconds = 0.05;

        // The cue gain the DSP accepts.
        private const float MaxGainDb = 24f;

        /// <summary>
        /// Finds the first and last sample louder than the threshold (dBFS, any channel). An
        /// unreadable or silent file gives no bounds.
        /// </summary>
        public static SilenceBoundsResult AnalyzeSilenceBounds(string path, double thresholdDb = -44.0)
        {
            try
            {
                using var reader = new AudioFileReader(path);
                int channels = reader.WaveFormat.Channels;
                double rate = reader.WaveFormat.SampleRate;
                float threshold = (float)Math.Pow(10.0, thresholdDb / 20.0);
                var buffer = new float[reader.WaveFormat.SampleRate * channels];
                long frames = 0, firstLoud = -1, lastLoud = -1;
                int read;
                while ((read = reader.Read(buffer.AsSpan())) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (Math.Abs(buffer[i]) < threshold) continue;
                        long frame = frames + i / channels;
                        if (firstLoud < 0) firstLoud = frame;
                        lastLoud = frame;
                    }
                    frames += read / channels;
                }
                if (firstLoud < 0) return default;

                double start = firstLoud / rate;
                double end = (lastLoud + 1) / rate;
                bool leading = start > MinSilenceSeconds;
                bool trailing = frames / rate - end > MinSilenceSeconds;
                return new SilenceBoundsResult(leading ? start : 0.0, trailing ? end : 0.0, leading, trailing);
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Measures the integrated loudness (ITU-R BS.1770: K-weighting, 400 ms blocks with 75 %
        /// overlap, absolute gate -70 LUFS, relative gate -10 LU) and the sample peak, and returns
        /// the gain to the target, lowered so the peak stays under the ceiling, within ±24 dB.
        /// A silent or unreadable file gives 0 dB.
        /// </summary>
        public static NormalizeGainResult AnalyzeNormalizeGainDb(string path, float targetLufs = -16f, float ceilingDb = -1f)
        {
            try
            {
                using var reader = new AudioFileReader(path);
                int channels = reader.WaveFormat.Channels;
                int rate = reader.WaveFormat.SampleRate;
                var filters = Enumerable.Range(0, channels).Select(_ => new KWeightingFilter(rate)).ToArray();

                // Mean square of each 100 ms step, summed over the channels (all weighted 1).
                int stepFrames = rate / 10;
                var steps = new List<double>();
                double stepSum = 0.0, totalSum = 0.0, peak = 0.0;
                long stepFill = 0, totalFrames = 0;
                var buffer = new float[stepFrames * channels];
                int read;
                while ((read = reader.Read(buffer.AsSpan())) > 0)
                {
                    for (int i = 0; i + channels <= read; i += channels)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            float sample = buffer[i + c];
                            peak = Math.Max(peak, Math.Abs(sample));
                            double y = filters[c].Process(sample);
                            stepSum += y * y;
                        }
                        if (++stepFill == stepFrames)
                        {
                            steps.Add(stepSum / stepFrames);
                            totalSum += stepSum;
                            totalFrames += stepFrames;
                            stepSum = 0.0;
                            stepFill = 0;
                        }
                    }
                }
                totalSum += stepSum;
                totalFrames += stepFill;
                if (peak <= 0.0 || totalFrames == 0) return default;

                // 400 ms blocks every 100 ms; a file shorter than one block is one block.
                var blocks = new List<double>();
                for (int j = 0; j + 4 <= steps.Count; j++) blocks.Add((steps[j] + steps[j + 1] + steps[j + 2] + steps[j + 3]) / 4.0);
                if (blocks.Count == 0) blocks.Add(totalSum / totalFrames);

                var aboveAbsolute = blocks.Where(z => Loudness(z) > -70.0).ToList();
                if (aboveAbsolute.Count == 0) return default;
                double relativeGate = Loudness(aboveAbsolute.Average()) - 10.0;
                var gated = aboveAbsolute.Where(z => Loudness(z) > relativeGate).ToList();
                double integrated = Loudness(gated.Average());

                double gain = targetLufs - integrated;
                double peakDb = 20.0 * Math.Log10(peak);
                gain = Math.Min(gain, ceilingDb - peakDb);
                gain = Math.Clamp(gain, -MaxGainDb, MaxGainDb);
                return new NormalizeGainResult((float)Math.Round(gain, 1));
            }
            catch
            {
                return default;
            }
        }

        private static double Loudness(double meanSquare) => meanSquare > 0.0 ? -0.691 + 10.0 * Math.Log10(meanSquare) : double.NegativeInfinity;

        /// <summary>
        /// The BS.1770 K-weighting (a high shelf, then a high pass) for one channel, with its
        /// coefficients worked out for the file's sample rate.
        /// </summary>
        private sealed class KWeightingFilter
        {
            private readonly Biquad _shelf;
            private readonly Biquad _highPass;

            public KWeightingFilter(int sampleRate)
            {
                double k = Math.Tan(Math.PI * 1681.974450955533 / sampleRate);
                double q = 0.7071752369554196;
                double vh = Math.Pow(10.0, 3.999843853973347 / 20.0);
                double vb = Math.Pow(vh, 0.4996667741545416);
                double a0 = 1.0 + k / q + k * k;
                _shelf = new Biquad(
                    (vh + vb * k / q + k * k) / a0, 2.0 * (k * k - vh) / a0, (vh - vb * k / q + k * k) / a0,
                    2.0 * (k * k - 1.0) / a0, (1.0 - k / q + k * k) / a0);

                k = Math.Tan(Math.PI * 38.13547087602444 / sampleRate);
                q = 0.5003270373238773;
                a0 = 1.0 + k / q + k * k;
                _highPass = new Biquad(1.0, -2.0, 1.0, 2.0 * (k * k - 1.0) / a0, (1.0 - k / q + k * k) / a0);
            }

            public double Process(double x) => _highPass.Process(_shelf.Process(x));
        }

        private sealed class Biquad
        {
            private readonly double _b0, _b1, _b2, _a1, _a2;
            private double _z1, _z2;

            public Biquad(double b0, double b1, double b2, double a1, double a2)
            {
                _b0 = b0; _b1 = b1; _b2 = b2; _a1 = a1; _a2 = a2;
            }

            public double Process(double x)
            {
                double y = _b0 * x + _z1;
                _z1 = _b1 * x - _a1 * y + _z2;
                _z2 = _b2 * x - _a2 * y;
                return y;
            }
        }
    }
}
