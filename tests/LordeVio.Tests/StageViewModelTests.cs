/*
 * Runs PlaylistEditor over a PlaylistManager to cover undo and redo, split, act dividers and
 * removal. Runs MasterControlViewModel and ChannelViewModel over an AudioEngine, with cues that
 * are sine-wave WAV files written into a temporary folder for each test. Each test collects its
 * toasts in _toasts and mostly checks the latest one. Audio time moves only by the seconds handed
 * to Rms, so a run of Rms calls sets the timing each assertion depends on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using LordeVio.Audio;
using LordeVio.Cues;
using LordeVio.Models;
using LordeVio.Playback;
using LordeVio.Playlist;
using LordeVio.Services;
using LordeVio.ViewModels;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>
    /// The stage view models as far as they run without WPF: the playlist's undo / redo and
    /// split (PlaylistEditor, which PlaylistViewModel runs), the master transport and the decks.
    /// The engine opens no sound card; reading its stage mix moves the sound on.
    /// </summary>
    public class StageViewModelTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance; Dispose deletes it together with every WAV that Cue
        /// wrote.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("lordevio-stage").FullName;
        /// <summary>
        /// Holds every toast in order, already translated, so assertions compare against the
        /// English runtime text.
        /// </summary>
        private readonly List<string> _toasts = new List<string>();

        public void Dispose() => Directory.Delete(_dir, recursive: true);

        /// <summary>
        /// The toast type is dropped; only the translated message is kept.
        /// </summary>
        private void Toast(string message, ToastType type) => _toasts.Add(LocalizationService.TranslateRuntimeMessage(message));

        /// <summary>
        /// The cue's title is its name, which is the text the toasts quote. Its file is a sine wave
        /// of the given length.
        /// </summary>
        private CueItem Cue(string name, double seconds) => new CueItem { Title = name, FilePath = AudioAnalyzerTests.WriteSineWav(_dir, name, seconds) };

        /// <summary>
        /// Measures the stage output over the given seconds and, in doing so, moves playback on by
        /// that much.
        /// </summary>
        private static double Rms(AudioEngine engine, double seconds) => AudioAnalyzerTests.Rms(engine.StageOutput, seconds);

        // Without a stage visual to prepare, a start completes at once.
        private static void Play(AudioChannelPlayer channel, CueItem cue) => channel.PlayCueAsync(cue).GetAwaiter().GetResult();

        /// <summary>
        /// Builds the master with no-op callbacks unless a test passes its own. The foyer-tab check
        /// defaults to false, so GO is allowed. The cut defaults to engine.StopAll, so StopAll
        /// still silences the engine.
        /// </summary>
        private MasterControlViewModel Master(AudioEngine engine, CueManager cues, Action? onFirstGo = null, Action? toFoyer = null, Func<bool>? onFoyerTab = null, Action? cutStopAll = null) =>
            new MasterControlViewModel(engine, cues, Toast, onFirstGo ?? (() => { }), () => { }, cutStopAll ?? engine.StopAll,
                hotkeyManager: null!, fadeOutIncludesChannels: false, _ => { }, stage: null!,
                onFinalCompleteGoToFuaye: toFoyer ?? (() => { }), isFuayeTabActive: onFoyerTab ?? (() => false));

        /// <summary>
        /// Undo returns false once the history is empty. Each toast reports how many steps remain
        /// in that direction.
        /// </summary>
        [Fact]
        public void UndoAndRedoWalkTheHistoryWithTheirToasts()
        {
            var editor = new PlaylistEditor(new PlaylistManager(), Toast);
            var cue = new CueItem { Title = "Overture" };
            cue.Title = "Intro";
            // Records an edit that is already done: the title is already "Intro". Undo and redo
            // are the closures that set it back and forth.
            editor.PushUndoAction("\"Intro\" düzenlendi", undo: () => cue.Title = "Overture", redo: () => cue.Title = "Intro");

            Assert.True(editor.Undo());
            Assert.Equal("Overture", cue.Title);
            Assert.Equal("↩ Undone: \"Intro\" düzenlendi (Undo remaining: 0)", _toasts.Last());
            Assert.False(editor.Undo());

            Assert.True(editor.Redo());
            Assert.Equal("Intro", cue.Title);
            Assert.Equal("↪ Redone: \"Intro\" düzenlendi (Redo remaining: 0)", _toasts.Last());

            // A new edit after an undo ends the redo chain.
            editor.Undo();
            // Pushing a new action after an undo clears the redo history.
            editor.PushUndoAction("other", () => { }, () => { });
            Assert.False(editor.CanRedo);
        }

        [Fact]
        public void SplitMakesTwoPartsAtTheTimeAndUndoJoinsThem()
        {
            // Starts at 10 s, with a loop from 120 to 130 s, a hotkey, the finale flag and
            // auto-follow, so every field the split has to share out is set.
            var manager = new PlaylistManager();
            var cue = new CueItem { Title = "Storm", FilePath = "storm.wav", StartTimeSeconds = 10, Hotkey = "Q", IsFinaleTrack = true, AutoFollow = true, LoopStartSeconds = 120, LoopEndSeconds = 130 };
            // Without a duration, a split is refused as "too short", as with the unknown cue in
            // SplitRefusesATrackOrRangeTooShort.
            cue.Duration = TimeSpan.FromSeconds(200);
            var after = new CueItem { Title = "Calm" };
            manager.LoadCues(new[] { cue, after });
            var editor = new PlaylistEditor(manager, Toast);

            // 105 s gives part 1 the range 10 to 105 s and part 2 the range 105 s onward; the
            // toast shows 105 s as 01:45. The hotkey stays on part 1, while the finale flag and
            // auto-follow move to part 2.
            var second = editor.SplitCueAtSeconds(cue, 105);

            Assert.NotNull(second);
            Assert.Equal(new[] { cue, second!, after }, manager.Items);
            Assert.Equal(("Storm [Part 1]", 10.0, 105.0, "Q", false, false), (cue.Title, cue.StartTimeSeconds, cue.EndTimeSeconds, cue.Hotkey, cue.IsFinaleTrack, cue.AutoFollow));
            Assert.Equal(("Storm [Part 2]", 105.0, 0.0, "", true, true), (second!.Title, second.StartTimeSeconds, second.EndTimeSeconds, second.Hotkey, second.IsFinaleTrack, second.AutoFollow));
            // The loop lies after 105 s, so part 1 loses its loop end and part 2 keeps the loop
            // start of 120.
            Assert.Equal((0.0, 120.0), (cue.LoopEndSeconds, second.LoopStartSeconds));
            // The new part gets its own Id and the next cue number, and is inserted directly after
            // the original.
            Assert.NotEqual(cue.Id, second.Id);
            Assert.Equal("2", second.CueNumber);
            Assert.Equal("✂ \"Storm\" 01:45 split into [Part 1] and [Part 2]!", _toasts.Last());

            // Undo removes part 2 and restores the title, end, finale flag and loop end of the
            // original. Redo cuts it again at 105 s.
            editor.Undo();
            Assert.Equal(new[] { cue, after }, manager.Items);
            Assert.Equal(("Storm", 0.0, true, 130.0), (cue.Title, cue.EndTimeSeconds, cue.IsFinaleTrack, cue.LoopEndSeconds));
            editor.Redo();
            Assert.Equal(new[] { cue, second, after }, manager.Items);
            Assert.Equal(105.0, cue.EndTimeSeconds);
        }

        [Fact]
        public void ActDividersTakeNoNumberAndARemovedCueComesBackInItsPlace()
        {
            var manager = new PlaylistManager();
            var (a, b, c) = (new CueItem { Title = "A" }, new CueItem { Title = "B" }, new CueItem { Title = "C" });
            manager.LoadCues(new[] { a, b, c });
            var editor = new PlaylistEditor(manager, Toast);

            // Passing 1 places "ACT 1" after a. The divider takes no cue number, so b is still
            // number 2.
            var act = editor.AddSectionHeader(1);
            Assert.Equal(new[] { a, act, b, c }, manager.Items);
            Assert.Equal(("ACT 1", true, "", "2"), (act.Title, act.IsSectionHeader, act.CueNumber, b.CueNumber));

            // After b is removed, c takes number 2. Removing b a second time returns false.
            Assert.True(editor.RemoveCue(b));
            Assert.Equal(new[] { a, act, c }, manager.Items);
            Assert.Equal("2", c.CueNumber);
            Assert.Equal("🗑 \"B\" removed (Press Ctrl+Z to undo)", _toasts.Last());
            Assert.False(editor.RemoveCue(b));

            // Undo puts b back in its old place, and the numbers become 2 and 3 again.
            editor.Undo();
            Assert.Equal(new[] { a, act, b, c }, manager.Items);
            Assert.Equal(("2", "3"), (b.CueNumber, c.CueNumber));
            editor.Redo();
            Assert.Equal(new[] { a, act, c }, manager.Items);
        }

        [Fact]
        public void SplitRefusesATrackOrRangeTooShort()
        {
            var manager = new PlaylistManager();
            var unknown = new CueItem { Title = "Unknown" };
            // The trim range is 50 to 50.5 s, so a cut at 50.25 s would leave two parts of 0.25 s
            // each.
            var trimmed = new CueItem { Title = "Trimmed", FilePath = "t.wav", StartTimeSeconds = 50, EndTimeSeconds = 50.5 };
            trimmed.Duration = TimeSpan.FromSeconds(100);
            manager.LoadCues(new[] { unknown, trimmed });
            var editor = new PlaylistEditor(manager, Toast);

            Assert.Null(editor.SplitCueAtSeconds(unknown, 30));
            Assert.Equal("Track is too short to split into two.", _toasts.Last());
            Assert.Null(editor.SplitCueAtSeconds(trimmed, 50.25));
            Assert.Equal("Selected start/end trim range is too short to split.", _toasts.Last());
            Assert.Equal(2, manager.Items.Count);
            // Refused splits change no items and leave nothing to undo.
            Assert.False(editor.CanUndo);
        }

        [Fact]
        public void GoStartsTheShowOnceAndTheFinalesSecondPressGoesToTheFoyer()
        {
            var opening = Cue("opening", 2);
            var finale = Cue("finale", 2);
            finale.IsFinaleTrack = true;
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { opening, finale });
            int firstGo = 0, toFoyer = 0;
            bool foyerTab = true;
            // Each callback counts its calls. foyerTab is read at every GO, so changing the local
            // variable switches the tab.
            var master = Master(engine, cues, () => firstGo++, () => toFoyer++, () => foyerTab);

            // On the foyer tab, GO starts nothing and only shows the refusal toast.
            master.GoCommand.Execute(null);
            Assert.Null(engine.SequentialChannel.CurrentCue);
            Assert.StartsWith("🚫 Play Next (SPACE) is disabled on the Foyer tab!", _toasts.Last());

            foyerTab = false;
            master.GoCommand.Execute(null);
            Assert.Same(opening, engine.SequentialChannel.CurrentCue);
            Assert.Equal("▶ \"opening\" started on Sequential Stage · Next: finale", _toasts.Last());
            master.GoCommand.Execute(null);
            Assert.Same(finale, engine.SequentialChannel.CurrentCue);
            // Only the first GO that starts the show calls onFirstGo; the GO that moves on to the
            // finale does not.
            Assert.Equal(1, firstGo);

            // A GO while the finale plays calls the foyer callback once and fades out the stage
            // channel.
            master.GoCommand.Execute(null);
            Assert.Equal(1, toFoyer);
            Assert.Equal(ChannelPlaybackState.FadingOut, engine.SequentialChannel.Model.State);
        }

        [Fact]
        public void GoPlaysTheSelectedCueAndGoesOnAfterIt()
        {
            var first = Cue("first", 3);
            var third = Cue("third", 0.5);
            var act = new CueItem { Title = "ACT 2", IsSectionHeader = true };
            var fourth = Cue("fourth", 3);
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { first, Cue("second", 3), third, act, fourth });
            var master = Master(engine, cues);

            // PlaylistViewModel.SelectedCue hands every pick to CueUp; an act divider is passed over.
            cues.CueUp(third);
            cues.CueUp(act);
            master.GoCommand.Execute(null);

            Assert.Same(third, engine.SequentialChannel.CurrentCue);
            Assert.Same(fourth, cues.NextCue);
            // The third cue is half a second long: the first would still sound after it.
            Assert.True(Rms(engine, 0.4) > 0.2);
            // Measured so far: 0.4 s plus 0.2 s. The window from 0.6 to 0.8 s must be silent, so
            // neither the first nor the fourth cue has started.
            Rms(engine, 0.2);
            Assert.Equal(0, Rms(engine, 0.2));
        }

        [Fact]
        public void ACueCuedOnTheGoDeckIsTheOneGoStarts()
        {
            var last = Cue("last", 3);
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { Cue("first", 3), Cue("second", 3), last });
            var master = Master(engine, cues);
            // The deck's picker returns the last cue. CueSelectedCommand cues it on the sequential
            // channel, and the state becomes Cued.
            var goDeck = new ChannelViewModel(engine.SequentialChannel, () => last, Toast, cues);

            goDeck.CueSelectedCommand.Execute(null);
            Assert.Equal(ChannelPlaybackState.Cued, engine.SequentialChannel.Model.State);
            master.GoCommand.Execute(null);

            Assert.Same(last, engine.SequentialChannel.CurrentCue);
            Assert.True(Rms(engine, 0.2) > 0.2);
            // "Next: —" because the last cue has nothing after it.
            Assert.Equal("▶ \"last\" started on Sequential Stage · Next: —", _toasts.Last());
        }

        [Fact]
        public void ReleasingTheBridgeLoopRunsTheCueToItsEndAndItsAutoFollow()
        {
            var vamp = Cue("vamp", 1);
            // A 1 s cue looping between 0.2 and 0.4 s, with auto-follow on.
            vamp.LoopStartSeconds = 0.2;
            vamp.LoopEndSeconds = 0.4;
            vamp.AutoFollow = true;
            var after = Cue("after", 2);
            var engine = new AudioEngine(4);
            var cues = new CueManager(engine, new ObservableCollection<CueItem> { vamp, after });
            var master = Master(engine, cues);
            var goDeck = new ChannelViewModel(engine.SequentialChannel, () => null, Toast, cues);

            master.GoCommand.Execute(null);
            // After 2 s the 1 s cue is still current and the loop is still engaged, so the loop is
            // holding it.
            Rms(engine, 2.0);
            Assert.Same(vamp, engine.SequentialChannel.CurrentCue);
            Assert.True(goDeck.Channel.IsLoopEngaged);

            goDeck.ReleaseBridgeLoopCommand.Execute(null);
            Assert.False(goDeck.Channel.IsLoopEngaged);
            Assert.Equal("Exiting bridge loop — Track flowing into Outro!", _toasts.Last());
            // From inside the loop (0.2–0.4 s) the outro runs out within 0.8 s; the follow comes after it.
            Rms(engine, 0.9);
            Assert.Same(after, engine.SequentialChannel.CurrentCue);
            Assert.True(Rms(engine, 0.2) > 0.2);
        }

        [Fact]
        public void MasterFadeLeavesTheMixerChannelsUnlessIncludedAndCanBrake()
        {
            var engine = new AudioEngine(4);
            var master = Master(engine, new CueManager(engine, new ObservableCollection<CueItem>()));
            // A 2 s fade, which also appears in the toast.
            master.MasterFadeOutSeconds = 2;
            Play(engine.SequentialChannel, Cue("stage", 5));
            Play(engine.Channels[0], Cue("bed", 5));

            // With channels excluded, the stage fades while mixer channel 0 keeps playing.
            master.FadeOutCommand.Execute(null);
            Assert.Equal(ChannelPlaybackState.FadingOut, engine.SequentialChannel.Model.State);
            Assert.Equal(ChannelPlaybackState.Playing, engine.Channels[0].Model.State);
            Assert.Equal("📉 Fading out Sequential Stage audio (2s) — Mixer channels 1..9 preserved", _toasts.Last());

            // With both flags set, mixer channel 0 goes to Stopping rather than keeping its play
            // state.
            master.FadeOutIncludesChannels = true;
            master.UseVinylBrakeOnMasterFadeOut = true;
            master.FadeOutCommand.Execute(null);
            Assert.Equal(ChannelPlaybackState.Stopping, engine.Channels[0].Model.State);
        }

        [Fact]
        public void TalkoverDucksTheStageAndBringsItBack()
        {
            var engine = new AudioEngine(4);
            var master = Master(engine, new CueManager(engine, new ObservableCollection<CueItem>()));
            Play(engine.Channels[0], Cue("bed", 4));
            // The level with no ducking, used as the reference for both ratios.
            double full = Rms(engine, 0.2);

            master.ToggleTalkoverCommand.Execute(null);
            // One second lets any change in level settle before measuring.
            Rms(engine, 1.0);
            Assert.True(master.IsTalkoverActive);
            // The window 0.18 to 0.22 brackets the 20 % master volume the toast names.
            Assert.InRange(Rms(engine, 0.2) / full, 0.18, 0.22);
            Assert.Equal("🎙️ Talkover (Ducking) ON: Master volume %20 (K)", _toasts.Last());

            master.ToggleTalkoverCommand.Execute(null);
            Rms(engine, 1.0);
            // Turning talkover off again brings the level back to within 5 % of the reference.
            Assert.InRange(Rms(engine, 0.2) / full, 0.95, 1.05);
        }

        [Fact]
        public void ClearAllEjectsEveryChannelAndRecoverLoadsThemBack()
        {
            var engine = new AudioEngine(4);
            var master = Master(engine, new CueManager(engine, new ObservableCollection<CueItem>()));
            var bed = Cue("bed", 5);
            var sting = Cue("sting", 5);
            Play(engine.Channels[1], bed);
            // Channel 2 holds a track without playing it, so recovery must restore it paused.
            engine.Channels[2].LoadTrack(sting, autoPlay: false);
            // Channel 1 has now played for 1 s; recovery should resume near that point.
            Rms(engine, 1.0);

            // Clears without the confirmation step. Every channel is emptied, the output goes
            // silent, and quick recovery becomes available.
            master.ExecuteClearAllChannelsConfirmed();
            Assert.All(engine.Channels, c => Assert.Null(c.CurrentCue));
            Assert.Equal(0, Rms(engine, 0.1));
            Assert.Equal("⚡ All channels cleared and ejected!", _toasts.Last());
            Assert.True(master.IsQuickRecoveryAvailable);

            // Recovery reloads each channel with the same cue and play state, then turns itself
            // off.
            master.QuickRecoverCommand.Execute(null);
            Assert.False(master.IsQuickRecoveryAvailable);
            Assert.Same(bed, engine.Channels[1].CurrentCue);
            Assert.Same(sting, engine.Channels[2].CurrentCue);
            Assert.False(engine.Channels[2].IsPlaying);
            Assert.True(engine.Channels[1].IsPlaying);
            Rms(engine, 0.2);
            // Roughly 1 s played before the clear plus 0.2 s after recovery, giving the 1.15 to
            // 1.3 s window.
            Assert.InRange(engine.Channels[1].Position.TotalSeconds, 1.15, 1.3);
        }

        [Fact]
        public void StopAllCutsAndShiftEscResumesFromWhereItStopped()
        {
            var engine = new AudioEngine(4);
            int cuts = 0;
            // Counts calls to the cut callback and still stops the engine, so the test can check
            // that StopAll goes through it.
            var master = Master(engine, new CueManager(engine, new ObservableCollection<CueItem>()), cutStopAll: () => { cuts++; engine.StopAll(); });
            Play(engine.SequentialChannel, Cue("stage", 5));
            Rms(engine, 1.0);

            master.StopAllCommand.Execute(null);
            Assert.Equal(1, cuts);
            Assert.False(engine.SequentialChannel.IsPlaying);
            Assert.True(master.IsQuickRecoveryAvailable);

            // Resume makes recovery unavailable again and restarts the stage at about the 1 s
            // where it stopped, since no time has passed since.
            master.ResumeLastStoppedCommand.Execute(null);
            Assert.False(master.IsQuickRecoveryAvailable);
            Assert.True(engine.SequentialChannel.IsPlaying);
            Assert.InRange(engine.SequentialChannel.Position.TotalSeconds, 0.95, 1.05);
        }

        [Fact]
        public void ChannelKeyPlaysTheSelectedTrackThenPausesAndResumes()
        {
            var engine = new AudioEngine(4);
            CueItem? selected = null;
            // Engine channel index 2 shows in its toasts as CHANNEL 3. The picker is read at each
            // press, so assigning selected later takes effect.
            var deck = new ChannelViewModel(engine.Channels[2], () => selected, Toast);

            // With nothing selected, the key only shows a hint.
            deck.PlayPauseCommand.Execute(null);
            Assert.Equal("Select a track from the playlist or drag it onto the channel to play.", _toasts.Last());

            selected = Cue("waltz", 3);
            deck.PlayPauseCommand.Execute(null);
            Assert.True(deck.Model.IsPlaying);
            Assert.Equal("▶ CHANNEL 3 playing: waltz", _toasts.Last());

            // Further presses toggle pause and play on the same cue instead of loading it again.
            deck.PlayPauseCommand.Execute(null);
            Assert.Equal(ChannelPlaybackState.Paused, deck.Model.State);
            deck.PlayPauseCommand.Execute(null);
            Assert.True(deck.Model.IsPlaying);
            Assert.Same(selected, deck.Channel.CurrentCue);
        }
    }
}
