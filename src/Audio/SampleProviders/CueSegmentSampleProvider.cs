using System;
using System.Threading;
using LordeVio.Models;
using NAudio.Wave;

namespace LordeVio.Audio.SampleProviders
{
    /// <summary>
    /// Reads a cue's file between its start and end trim, and repeats its bridge loop while the
    /// loop is engaged. The trim and loop points are read from the cue on every read, so an edit
    /// made while the cue plays takes effect at once.
    /// </summary>
    public sealed class CueSegmentSampleProvider : ISampleProvider
    {
        private readonly AudioFileReader _reader;
        private readonly CueItem _cue;
        private readonly int _channels;
        private readonly int _sampleRate;
        private readonly long _totalFrames;
        private long _frame;

        public CueSegmentSampleProvider(AudioFileReader reader, CueItem cue)
        {
            _reader = reader;
            _cue = cue;
            _channels = Math.Max(1, reader.WaveFormat.Channels);
            _sampleRate = reader.WaveFormat.SampleRate;
            _totalFrames = reader.Length / reader.WaveFormat.BlockAlign;
            SeekToStart();
        }

        public WaveFormat WaveFormat => _reader.WaveFormat;

        /// <summary>
        /// While true, the bridge loop repeats; a cue without a bridge loop then repeats its whole
        /// trimmed range. Turning it off lets the cue run on to its end.
        /// </summary>
        public bool LoopEngaged { get; set; }

        public TimeSpan Position => TimeSpan.FromSeconds((double)Interlocked.Read(ref _frame) / _sampleRate);

        public TimeSpan EndPosition => TimeSpan.FromSeconds((double)EndFrame() / _sampleRate);

        /// <summary>
        /// Seconds of file left to play before the end trim; infinite while an engaged loop lies
        /// ahead.
        /// </summary>
        public double RemainingSeconds
        {
            get
            {
                if (LoopEngaged && TryGetLoop(out _, out long loopEnd) && _frame <= loopEnd) return double.PositiveInfinity;
                return Math.Max(0, EndFrame() - _frame) / (double)_sampleRate;
            }
        }

        public void SeekToStart() => Seek(StartFrame());

        public void Seek(long frame)
        {
            frame = Math.Clamp(frame, 0, _totalFrames);
            _reader.Position = frame * _reader.WaveFormat.BlockAlign;
            Interlocked.Exchange(ref _frame, frame);
        }

        public long SecondsToFrame(double seconds) => (long)(seconds * _sampleRate);

        public int Read(Span<float> buffer)
        {
            int written = 0;
            bool justLooped = false;
            while (written < buffer.Length)
            {
                long end = EndFrame();
                long loopStart = 0, loopEnd = 0;
                bool looping = LoopEngaged && TryGetLoop(out loopStart, out loopEnd) && _frame <= loopEnd;
                long limit = looping ? Math.Min(loopEnd, end) : end;

                long framesLeft = limit - _frame;
                if (framesLeft <= 0)
                {
                    // At the loop end the read goes on from the loop start in the same buffer. A
                    // second jump without any frame read in between means the loop is empty.
                    if (!looping || justLooped) break;
                    Seek(loopStart);
                    justLooped = true;
                    continue;
                }

                int want = (int)Math.Min(framesLeft * _channels, buffer.Length - written);
                want -= want % _channels;
                if (want <= 0) break;
                int read = _reader.Read(buffer.Slice(written, want));
                if (read <= 0)
                {
                    // The file ended before its reported length; a loop starts over, anything
                    // else ends here.
                    if (!looping || justLooped) break;
                    Seek(loopStart);
                    justLooped = true;
                    continue;
                }
                justLooped = false;
                written += read;
                Interlocked.Add(ref _frame, read / _channels);
            }
            return written;
        }

        // A start trim of 0.05 s or less is unset.
        private long StartFrame() => _cue.StartTimeSeconds > 0.05 ? Math.Min(SecondsToFrame(_cue.StartTimeSeconds), _totalFrames) : 0;

        // An end trim of 0.05 s or less, or past the file, plays to the natural end.
        private long EndFrame()
        {
            long end = _cue.EndTimeSeconds > 0.05 ? SecondsToFrame(_cue.EndTimeSeconds) : _totalFrames;
            return Math.Min(end, _totalFrames);
        }

        // The bridge loop counts when it is longer than 0.05 s; without one, an engaged loop
        // repeats the trimmed range.
        private bool TryGetLoop(out long loopStart, out long loopEnd)
        {
            if (_cue.LoopEndSeconds > _cue.LoopStartSeconds + 0.05)
            {
                loopStart = SecondsToFrame(_cue.LoopStartSeconds);
                loopEnd = SecondsToFrame(_cue.LoopEndSeconds);
            }
            else
            {
                loopStart = StartFrame();
                loopEnd = EndFrame();
            }
            return loopEnd > loopStart;
        }
    }
}
