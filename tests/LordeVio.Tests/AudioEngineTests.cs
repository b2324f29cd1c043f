/*
 * Tests that drive the playback engine through the cue manager, the channels, the preview player
 * and the effect pads, then check both state and sound. Every test builds its own AudioEngine with
 * four channels and makes its sounds as sine WAVs in a temporary folder. Whether a bus carries
 * sound is judged by its RMS over a stretch of reads. Reading is also what moves time on, so the
 * amount read between calls sets where each fade, end or follow has got to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordeVio.Audio;
using LordeVio.Cues;
using LordeVio.Models;
using LordeVio.Playback;
using Xunit;
using static LordeVio.Tests.AudioAnalyzerTests;

namespace LordeVio.Tests
{
    /// <summary>
    /// The engine opens no sound card here: each test reads a bus mix as its output would, in
    /// 10 ms blocks, which is also what moves fades, cue ends and auto-follow on.
    /// </summary>
    public class AudioEngineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into its own folder, and
        /// Dispose removes it with all its files.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("lordevio-engine").FullName;

        public void Dispose() => Directory.Delete(_dir, recursive: true);

        /// <summary>
        /// A sine of amplitude 0.5 has an RMS of about 0.354, which is why the checks below treat
        /// more than 0.2 as a tone and 0 as silence.
        /// </summary>
        private string Wav(string name, double toneSeconds, double frequency = 440, double silenceSeconds = 0) =>
            WriteSineWav(_dir, name, toneSeconds, frequency, silenceSeconds);

        private CueItem Cue(string name, double toneSeconds, double frequency = 440, double silenceSeconds = 0) =>
            new CueItem { Title = name, FilePath = Wav(name, toneSeconds, frequency, silenceSeconds) };

        // Without a stage visual to prepare, starting a cue completes at once.
        private static bool Done(Task<bool> start) => start.GetAwaiter().GetResult();

        /// <summary>
        /// The section header at the top of the list is passed over, so the first Go plays the
        /// first real cue on the sequential channel and moves NextCue to the second.
        /// </summary>
        [Fact]
        public void GoPlaysTheNextCueOnTheSequentialChannelAndMovesNextCue()
        {
            var first = Cue("first", 2);
            var second = Cue("second", 2);
            var items = new ObservableCollection<CueItem> { new CueItem { Title = "Act 1", IsSectionHeader = true }, first, second };
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, items);
            var changed = new List<string?>();
            cues.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            Assert.Same(first, cues.NextCue);
            Assert.True(Done(cues.GoAsync()));

            Assert.Same(first, engine.SequentialChannel.CurrentCue);
            Assert.Same(second, cues.NextCue);
            Assert.Contains(nameof(CueManager.NextCue), changed);
            Assert.True(Rms(engine.StageOutput, 0.2) > 0.2);
            Assert.True(engine.SequentialChannel.Model.IsPlaying);
        }

        /// <summary>
        /// Trace: 0.1 s at full level, then a 0.5 s fade. The 0.25 s read sits inside the fade and
        /// the 0.3 s read runs past its end (0.1 + 0.5 = 0.6 s into the file). That is why the stop
        /// position is expected between 0.55 and 0.65 s and the channel goes back to Cued.
        /// </summary>
        [Fact]
        public void FadeOutReachesSilenceAndStopsTheChannel()
        {
            var cue = Cue("bed", 3);
            var engine = new AudioEngine(4);
            var channel = engine.Channels[0];
            CueItem? ended = null;
            channel.PlaybackEnded += (_, c) => ended = c;
            Done(channel.PlayCueAsync(cue));
            double full = Rms(engine.StageOutput, 0.1);

            channel.FadeOut(0.5);
            Assert.Equal(ChannelPlaybackState.FadingOut, channel.Model.State);
            double halfway = Rms(engine.StageOutput, 0.25);
            Rms(engine.StageOutput, 0.3);

            // Partway through the fade the level must already be under 90% of full but still
            // clearly above silence.
            Assert.InRange(halfway, 0.05, full * 0.9);
            Assert.Equal(0, Rms(engine.StageOutput, 0.1));
            Assert.Equal(ChannelPlaybackState.Cued, channel.Model.State);
            Assert.False(channel.IsPlaying);
            Assert.Same(cue, ended);
            Assert.InRange(channel.LastStoppedPosition.TotalSeconds, 0.55, 0.65);
        }

        /// <summary>
        /// The first cue lasts 0.3 s and waits 0.2 s before following, so the second should start
        /// at 0.5 s. After 0.4 s the first has ended and the follow is still waiting. After 0.55 s
        /// the second plays and no cue is left after it.
        /// </summary>
        [Fact]
        public void AutoFollowStartsTheFollowingCueAfterItsDelay()
        {
            var first = Cue("first", 0.3);
            first.AutoFollow = true;
            first.AutoFollowDelaySeconds = 0.2;
            var second = Cue("second", 1);
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { first, second });

            Done(cues.GoAsync());
            Rms(engine.StageOutput, 0.4);
            Assert.Same(first, engine.SequentialChannel.CurrentCue);
            Assert.False(engine.SequentialChannel.IsPlaying);

            Rms(engine.StageOutput, 0.15);
            Assert.Same(second, engine.SequentialChannel.CurrentCue);
            Assert.Null(cues.NextCue);
            Assert.True(Rms(engine.StageOutput, 0.1) > 0.2);
        }

        /// <summary>
        /// With a crossfade follow and a 0.4 s fade-out on a 1 s cue, the second cue must take over
        /// between the 0.5 s and 0.65 s reads, before the first cue's end. 1.0 − 0.4 = 0.6 s falls
        /// inside that window.
        /// </summary>
        [Fact]
        public void CrossfadeFollowStartsBeforeTheEndAndAStopCancelsAPendingFollow()
        {
            var first = Cue("first", 1);
            first.AutoFollow = first.AutoFollowCrossfade = true;
            first.FadeOutSeconds = 0.4;
            var second = Cue("second", 1);
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { first, second });

            Done(cues.GoAsync());
            Rms(engine.StageOutput, 0.5);
            Assert.Same(first, engine.SequentialChannel.CurrentCue);
            Rms(engine.StageOutput, 0.15);
            Assert.Same(second, engine.SequentialChannel.CurrentCue);

            // A stop during the delay after the end drops the follow.
            second.AutoFollow = true;
            // The second cue started between 0.5 and 0.65 s, so after the next 1.0 s read it has
            // ended. Its 0.3 s follow cannot fire before 1.8 s, so the Stop at about 1.65 s lands
            // while the follow is still pending.
            second.AutoFollowDelaySeconds = 0.3;
            var third = Cue("third", 1);
            // NextCue is set back to the third cue so that the assertions can show it was not
            // taken.
            cues.NextCue = third;
            Rms(engine.StageOutput, 1.0);
            engine.SequentialChannel.Stop();
            Rms(engine.StageOutput, 0.5);
            Assert.Same(second, engine.SequentialChannel.CurrentCue);
            Assert.Same(third, cues.NextCue);

            // So does a fade-out that runs into the cue's end.
            second.AutoFollowDelaySeconds = 0;
            // With no delay, a plain end would follow at once. Here a 0.5 s fade started 0.8 s in
            // is still running at the 1 s end.
            Done(engine.SequentialChannel.PlayCueAsync(second));
            cues.NextCue = third;
            Rms(engine.StageOutput, 0.8);
            engine.SequentialChannel.FadeOut(0.5);
            Rms(engine.StageOutput, 0.5);
            Assert.Same(second, engine.SequentialChannel.CurrentCue);
            Assert.Same(third, cues.NextCue);
        }

        /// <summary>
        /// The file has one second of silence and then a 100 Hz tone. The untrimmed run reads only
        /// the silence. The trimmed run starts at the tone, and its 0.6 s of reading passes the 0.5
        /// s trim end, so the channel is back to Cued. The filtered run must come out under half
        /// the plain level.
        /// </summary>
        [Fact]
        public void TrimAndAcousticFilterChangeWhatIsPlayed()
        {
            // One second of silence, then one second of a 100 Hz tone.
            string path = Wav("late", 1, frequency: 100, silenceSeconds: 1);
            // A new engine for each run keeps the three plays from mixing. The 0.2 s read after
            // the measured 0.4 s moves playback past a 0.5 s trim end.
            double PlayFirst(CueItem cue, out AudioChannelPlayer channel)
            {
                var engine = new AudioEngine(4);
                channel = engine.SequentialChannel;
            Done(channel.PlayCueAsync(cue));
                double rms = Rms(engine.StageOutput, 0.4);
                Rms(engine.StageOutput, 0.2);
                return rms;
            }

            double untrimmed = PlayFirst(new CueItem { FilePath = path }, out _);
            double trimmed = PlayFirst(new CueItem { FilePath = path, StartTimeSeconds = 1.0, EndTimeSeconds = 1.5 }, out var trimmedChannel);
            double telephone = PlayFirst(new CueItem { FilePath = path, StartTimeSeconds = 1.0, AcousticFilter = "Telephone" }, out _);

            Assert.Equal(0, untrimmed);
            Assert.InRange(trimmed, 0.3, 0.4);
            Assert.Equal(ChannelPlaybackState.Cued, trimmedChannel.Model.State);
            Assert.True(telephone < trimmed * 0.5, $"telephone {telephone} vs plain {trimmed}");
        }

        /// <summary>
        /// The 1.5 s read goes well past the 1 s file, yet the channel still plays inside 0.2–0.4
        /// s. Once the loop is released, at most 0.8 s is left, so 1.0 s of reading reaches the
        /// end.
        /// </summary>
        [Fact]
        public void BridgeLoopRepeatsUntilItIsReleased()
        {
            var cue = Cue("vamp", 1);
            cue.LoopStartSeconds = 0.2;
            cue.LoopEndSeconds = 0.4;
            var engine = new AudioEngine(4);
            var channel = engine.SequentialChannel;
            Done(channel.PlayCueAsync(cue));

            Assert.True(channel.IsLoopEngaged);
            Rms(engine.StageOutput, 1.5);
            Assert.True(channel.IsPlaying);
            Assert.InRange(channel.Position.TotalSeconds, 0.2, 0.4);

            channel.IsLoopEngaged = false;
            Rms(engine.StageOutput, 1.0);
            Assert.False(channel.IsPlaying);
        }

        /// <summary>
        /// OutputBus 1 sends the cue to the aux bus only, and the preview player feeds its own bus,
        /// so the stage bus stays silent.
        /// </summary>
        [Fact]
        public void CuesReachTheBusTheyAreRoutedTo()
        {
            var engine = new AudioEngine(4);
            var aux = Cue("phone", 1);
            aux.OutputBus = 1;
            Done(engine.Channels[0].PlayCueAsync(aux));
            engine.PreviewPlayer.LoadTrack(Cue("preview", 1), autoPlay: true);

            Assert.Equal(0, Rms(engine.StageOutput, 0.2));
            Assert.True(Rms(engine.AuxOutput, 0.2) > 0.2);
            Assert.True(Rms(engine.PreviewOutput, 0.2) > 0.2);
            Assert.True(engine.PreviewPlayer.IsPlaying);
        }

        /// <summary>
        /// With multi-play off, starting a second channel stops the first at once. With slow close
        /// on, the one playing is set fading out instead.
        /// </summary>
        [Fact]
        public void SinglePlayStopsOrFadesTheOtherChannels()
        {
            var engine = new AudioEngine(4) { IsMultiPlayEnabled = false, IsSinglePlaySlowClose = false };
            Done(engine.Channels[0].PlayCueAsync(Cue("one", 3)));
            Done(engine.Channels[1].PlayCueAsync(Cue("two", 3)));
            Assert.False(engine.Channels[0].IsPlaying);

            engine.IsSinglePlaySlowClose = true;
            Done(engine.Channels[2].PlayCueAsync(Cue("three", 3)));
            Assert.Equal(ChannelPlaybackState.FadingOut, engine.Channels[1].Model.State);
            Assert.True(engine.Channels[2].IsPlaying);
        }

        /// <summary>
        /// The default sound's level is recorded first so that, after the reset, the default can be
        /// shown to sound the same to three decimals. A second player that reads "knock" on pad 1
        /// shows that the assignment is kept outside the player. The last assertion checks that the
        /// copied file is removed from the effects folder on reset.
        /// </summary>
        [Fact]
        public void EffectPadPlaysItsCustomSoundAndResetBringsBackItsDefault()
        {
            var engine = new AudioEngine(4);
            var toasts = new List<(string Message, ToastType Type)>();
            var effects = new StageEffectsPlayer(engine, (m, t) => toasts.Add((m, t)));
            var pad = effects.Pads.Single(p => p.PadNumber == 1);
            string defaultTitle = pad.Title;
            effects.TriggerPad(1);
            double before = Rms(engine.StageOutput, 0.2);
            effects.StopAllEffects();

            effects.AssignCustomEffectFile(1, Wav("knock", 1));
            effects.TriggerPad(1);
            Assert.Equal("knock", pad.Title);
            Assert.True(Rms(engine.StageOutput, 0.2) > 0.2);
            Assert.Equal("knock", new StageEffectsPlayer(engine, (_, _) => { }).Pads[0].Title);

            effects.ResetPadToDefault(1);
            Rms(engine.StageOutput, 0.05);
            effects.TriggerPad(1);
            Assert.Equal(defaultTitle, pad.Title);
            Assert.False(pad.IsCustom);
            Assert.Equal(before, Rms(engine.StageOutput, 0.2), 3);
            Assert.False(File.Exists(Path.Combine(StageEffectsPlayer.GetEffectsFolderPath(), "Pad1_knock.wav")));
        }

        /// <summary>
        /// The bell lasts 0.5 s and its tail 0.3 s. A tap plays 0.5 s of sound and then silence,
        /// with no tail. The hold sleeps 450 ms of wall-clock time with the key down before any
        /// reads. A 1.0 s read, longer than the bell, still ends in sound, which shows the repeat.
        /// </summary>
        [Fact]
        public void AKeyTapPlaysThePadOutAndAHoldSustainsItThenPlaysItsTail()
        {
            var engine = new AudioEngine(4);
            var effects = new StageEffectsPlayer(engine, (_, _) => { });
            var pad = effects.Pads.Single(p => p.PadNumber == 3);
            effects.AssignCustomEffectFile(3, Wav("bell", 0.5));
            effects.AssignTailEffectFile(3, Wav("bell-tail", 0.3));

            // A tap: the sound plays out once, without the tail.
            effects.TriggerPad(3, holdToPlay: true);
            effects.ReleasePad(3);
            Assert.True(pad.IsPlaying);
            Assert.True(Rms(engine.StageOutput, 0.4) > 0.2);
            Rms(engine.StageOutput, 0.1);
            Assert.Equal(0, Rms(engine.StageOutput, 0.3));
            Assert.False(pad.IsPlaying);

            // A hold: the sound repeats while the key is down, then the tail plays once.
            effects.TriggerPad(3, holdToPlay: true);
            Thread.Sleep(450);
            Rms(engine.StageOutput, 1.0);
            Assert.True(Rms(engine.StageOutput, 0.2) > 0.2);
            effects.ReleasePad(3);
            Assert.True(Rms(engine.StageOutput, 0.25) > 0.2);
            Rms(engine.StageOutput, 0.1);
            Assert.Equal(0, Rms(engine.StageOutput, 0.2));
            Assert.False(pad.IsPlaying);
            // The custom files are kept beyond this player, so the pad is reset to leave its
            // default for later tests.
            effects.ResetPadToDefault(3);
        }

        /// <summary>
        /// A missing cue makes Go return false and report one error. The cursor still moves on to
        /// the next cue, and no cue is loaded. A non-audio file on a pad gives one error toast and
        /// leaves the pad's title and default state as they were.
        /// </summary>
        [Fact]
        public void FilesThatCannotBeOpenedAreReportedAndChangeNothing()
        {
            string broken = Path.Combine(_dir, "broken.wav");
            File.WriteAllText(broken, "not audio");
            var engine = new AudioEngine(4);
            var errors = new List<string>();
            engine.ErrorOccurred += (_, message) => errors.Add(message);
            var missing = new CueItem { Title = "gone", FilePath = Path.Combine(_dir, "gone.wav") };
            var next = Cue("next", 1);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { missing, next });

            Assert.False(Done(cues.GoAsync()));
            Assert.Single(errors);
            Assert.Same(next, cues.NextCue);
            Assert.Null(engine.SequentialChannel.CurrentCue);

            var toasts = new List<ToastType>();
            var effects = new StageEffectsPlayer(engine, (_, t) => toasts.Add(t));
            string title = effects.Pads[1].Title;
            effects.AssignCustomEffectFile(2, broken);
            Assert.Equal(new[] { ToastType.Error }, toasts);
            Assert.Equal(title, effects.Pads[1].Title);
            Assert.False(effects.Pads[1].IsCustom);
        }
    }
}
