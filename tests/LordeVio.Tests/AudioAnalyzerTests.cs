using System;
using System.IO;
using LordeVio.Audio;
using NAudio.Wave;
using Xunit;

namespace LordeVio.Tests
{
    public class AudioAnalyzerTests : IDisposable
    {
        private const int Rate = 48000;

        private readonly string _folder = Directory.CreateTempSubdirectory("analyzer_").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// A mono WAV: silence, a 1 kHz tone of the given peak, silence; optionally one spike
        /// in the middle of the tone.
        /// </summary>
        internal static string WriteToneWav(string folder, double leadSeconds, double toneSeconds, double tailSeconds, float amplitude = 0.1f, float spike = 0f)
        {
            string path = Path.Combine(folder, $"tone_{Guid.NewGuid():N}.wav");
            int lead = (int)(leadSeconds * Rate), tone = (int)(toneSeconds * Rate), tail = (int)(tailSeconds * Rate);
            var samples = new float[lead + tone + tail];
            for (int i = 0; i < tone; i++) samples[lead + i] = amplitude * (float)Math.Sin(2 * Math.PI * 1000 * i / Rate);
            if (spike > 0) samples[lead + tone / 2] = spike;
            using (var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(Rate, 1)))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
            return path;
        }

        /// <summary>
        /// A mono 44.1 kHz WAV named name.wav: silenceSeconds of silence, then a sine of amplitude
        /// 0.5 (RMS 0.354); a frequency of 0 writes silence throughout.
        /// </summary>
        internal static string WriteSineWav(string folder, string name, double toneSeconds, double frequency = 440, double silenceSeconds = 0)
        {
            string path = Path.Combine(folder, name + ".wav");
            using var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(44100, 1));
            int silent = (int)(silenceSeconds * 44100);
            var samples = new float[silent + (int)(toneSeconds * 44100)];
            for (int i = silent; i < samples.Length; i++) samples[i] = (float)(0.5 * Math.Sin(2 * Math.PI * frequency * i / 44100));
            writer.WriteSamples(samples, 0, samples.Length);
            return path;
        }

        /// <summary>
        /// Reads an engine mix as its output would, in 10 ms blocks (which is also what moves
        /// fades and cue ends on), and returns the RMS of what it read.
        /// </summary>
        internal static double Rms(ISampleProvider mix, double seconds)
        {
            var block = new float[882];
            double sum = 0;
            int count = 0;
            for (int i = 0; i < (int)Math.Round(seconds * 100); i++)
            {
                mix.Read(block.AsSpan());
                foreach (float s in block) sum += s * s;
                count += block.Length;
            }
            return Math.Sqrt(sum / count);
        }

        [Fact]
        public void SilenceBoundsAndNormalizeGainOfSilenceToneSilence()
        {
            string path = WriteToneWav(_folder, 1.0, 2.0, 1.5);
            var bounds = AudioAnalyzer.AnalyzeSilenceBounds(path);
            Assert.True(bounds.FoundLeadingSilence && bounds.FoundTrailingSilence);
            Assert.Equal(1.0, bounds.StartSeconds, 2);
            Assert.Equal(3.0, bounds.EndSeconds, 2);

            // A 1 kHz sine of peak -20 dBFS alone measures -23.0 LUFS; the gated blocks that
            // straddle its edges put this file at -23.6 (ffmpeg's ebur128 agrees), so -16 LUFS
            // needs +7.6 dB, and the peak stays far under the -1 dB ceiling.
            Assert.Equal(7.6f, AudioAnalyzer.AnalyzeNormalizeGainDb(path).RecommendedGainDb, 1);
        }

        [Fact]
        public void BoundsAndGainFollowTheirLimits()
        {
            // Sound up to the very end: no trailing trim, so the end bound is 0 ("play to end").
            var noTail = AudioAnalyzer.AnalyzeSilenceBounds(WriteToneWav(_folder, 0.5, 1.0, 0.0));
            Assert.True(noTail.FoundLeadingSilence);
            Assert.False(noTail.FoundTrailingSilence);
            Assert.Equal(0.0, noTail.EndSeconds);

            // One -0.9 dBFS spike holds the gain under the -1 dB ceiling, though loudness asks +7.
            Assert.Equal(-0.1f, AudioAnalyzer.AnalyzeNormalizeGainDb(WriteToneWav(_folder, 0.5, 2.0, 0.5, spike: 0.9f)).RecommendedGainDb, 1);

            // A very quiet tone asks +37 dB; the cue gain stops at +24.
            Assert.Equal(24f, AudioAnalyzer.AnalyzeNormalizeGainDb(WriteToneWav(_folder, 0.5, 2.0, 0.5, amplitude: 0.001f)).RecommendedGainDb, 1);

            // All silence: nothing to trim, nothing to gain.
            string silent = WriteToneWav(_folder, 1.0, 0.0, 0.0);
            Assert.Equal(default, AudioAnalyzer.AnalyzeSilenceBounds(silent));
            Assert.Equal(0f, AudioAnalyzer.AnalyzeNormalizeGainDb(silent).RecommendedGainDb);
        }
    }
}
