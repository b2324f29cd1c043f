/*
 * Tests for TheaterDspSampleProvider, each wrapping fresh NAudio sine generators at 44.1 kHz
 * stereo and amplitude 0.5, reading whole buffers through Read(Span<float>) and judging the result
 * by RMS level, per-sample bounds, ordering or the number of source floats consumed. The tests
 * cover the acoustic filter, loudness gain with its limiter, the vinyl brake with its completion
 * event, and playback speed. Every test builds its own providers, so no state is shared between
 * them.
 */
using System;
using System.Linq;
using LordeVio.Audio.SampleProviders;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Xunit;

namespace LordeVio.Tests
{
    public class TheaterDspTests
    {
        private static ISampleProvider Tone(double frequency) =>
            new SignalGenerator(44100, 2) { Frequency = frequency, Gain = 0.5, Type = SignalGeneratorType.Sin };

        /// <summary>
        /// Root mean square over only the first count floats; Math.Max keeps a zero count from
        /// dividing by zero, giving 0 instead of NaN. A sine of amplitude 0.5 gives 0.5/√2 ≈
        /// 0.3536, the figure the assertions below use.
        /// </summary>
        private static double Rms(float[] buffer, int count)
        {
            double sum = 0;
            for (int i = 0; i < count; i++) sum += buffer[i] * buffer[i];
            return Math.Sqrt(sum / Math.Max(1, count));
        }

        /// <summary>
        /// Only the count the provider reports as read is measured, so a short read adds no
        /// trailing zeros that would pull the RMS down.
        /// </summary>
        private static double ReadRms(ISampleProvider provider, int samples)
        {
            var buffer = new float[samples];
            int read = provider.Read(buffer.AsSpan());
            return Rms(buffer, read);
        }

        [Fact]
        public void TelephoneFilterCutsLowFrequenciesThatPlainPlaybackKeeps()
        {
            // Three providers over identical 100 Hz tones: unfiltered, the filter name as written,
            // and the same name in lower case, which must work equally.
            var plain = new TheaterDspSampleProvider(Tone(100));
            var telephone = new TheaterDspSampleProvider(Tone(100)) { AcousticFilter = "Telephone" };
            var lowerCase = new TheaterDspSampleProvider(Tone(100)) { AcousticFilter = "telephone" };

            double plainRms = ReadRms(plain, 44100);
            double filteredRms = ReadRms(telephone, 44100);
            double lowerCaseRms = ReadRms(lowerCase, 44100);

            Assert.InRange(plainRms, 0.3, 0.4);
            Assert.True(filteredRms < plainRms * 0.5, $"telephone {filteredRms} vs plain {plainRms}");
            Assert.True(lowerCaseRms < plainRms * 0.5, $"telephone in lower case {lowerCaseRms} vs plain {plainRms}");
        }

        [Fact]
        public void LoudnessGainScalesTheSignalAndLimitsPeaks()
        {
            // 0.5 × 6 dB stays below the limiter; 0.5 × 12 dB would peak at 2 and is held under 1.
            double boosted = ReadRms(new TheaterDspSampleProvider(Tone(440)) { LufsGainDb = 6f }, 44100);
            var limited = new float[44100];
            new TheaterDspSampleProvider(Tone(440)) { LufsGainDb = 12f }.Read(limited.AsSpan());

            // 6 dB is about ×1.995, so the expected RMS is near 0.3536 × 2 ≈ 0.705; the lower
            // bound 0.566 leaves room for the limiter softening the peaks.
            Assert.InRange(boosted, 0.3536 * 1.6, 0.3536 * 2.0);
            Assert.All(limited, s => Assert.InRange(s, -1f, 1f));
        }

        [Fact]
        public void LimiterOutputRisesWithItsInputAcrossItsKnee()
        {
            // 0.5 × 6 dB peaks just under 1, across the knee at 0.92.
            var input = new float[4410];
            Tone(440).Read(input.AsSpan());
            var output = new float[4410];
            new TheaterDspSampleProvider(Tone(440)) { LufsGainDb = 6f }.Read(output.AsSpan());

            // Output samples are ordered by their input value; since both generators start at the
            // same phase, index i matches in both buffers, and a non-decreasing sequence shows the
            // limiter never maps a larger input to a smaller output.
            var byInput = Enumerable.Range(0, input.Length).OrderBy(i => input[i]).Select(i => output[i]).ToArray();
            for (int i = 1; i < byInput.Length; i++) Assert.True(byInput[i] >= byInput[i - 1], $"{byInput[i]} after {byInput[i - 1]}");
            Assert.InRange(output.Max(), 0.95f, 1f);
        }

        [Fact]
        public void VinylBrakeFadesToSilenceAndRaisesCompleted()
        {
            var dsp = new TheaterDspSampleProvider(Tone(440));
            bool completed = false;
            dsp.VinylBrakeCompleted += (_, _) => completed = true;
            dsp.BeginVinylBrake(0.5);

            // 0.5 s at 44.1 kHz stereo is 44100 floats; the brake ends inside the third block.
            var output = new float[3 * 22050];
            // Each block is 22050 floats, 0.25 s of stereo; the loop stops reading once the event
            // has fired.
            for (int block = 0; block < 3 && !completed; block++)
            {
                dsp.Read(output.AsSpan(block * 22050, 22050));
            }

            Assert.True(completed);
            Assert.False(dsp.IsVinylBraking);
            // The first 4410 floats (0.05 s) are still near full level, while the last 882 floats
            // (10 ms) before the 0.5 s mark must be almost silent.
            Assert.True(Rms(output, 4410) > 0.2);
            Assert.True(Rms(output.AsSpan(44100 - 882, 882).ToArray(), 882) < 0.01);
        }

        [Fact]
        public void HalfSpeedConsumesHalfAsMuchSource()
        {
            var source = new CountingProvider(Tone(440));
            var dsp = new TheaterDspSampleProvider(source) { PlaybackSpeed = 0.5f };
            var buffer = new float[8820];
            for (int i = 0; i < 10; i++) dsp.Read(buffer.AsSpan());

            // Ten reads of 8820 floats give 88200 output floats, so about 44100 source floats;
            // ±4096 allows for reading ahead inside the provider.
            Assert.InRange(source.SamplesRead, 8820 * 10 / 2 - 4096, 8820 * 10 / 2 + 4096);
        }

        /// <summary>
        /// Passes reads straight through and totals the floats the inner provider actually
        /// returned.
        /// </summary>
        private sealed class CountingProvider : ISampleProvider
        {
            private readonly ISampleProvider _inner;
            public CountingProvider(ISampleProvider inner) => _inner = inner;
            public long SamplesRead { get; private set; }
            public WaveFormat WaveFormat => _inner.WaveFormat;
            public int Read(Span<float> buffer)
            {
                int read = _inner.Read(buffer);
                SamplesRead += read;
                return read;
            }
        }
    }
}
