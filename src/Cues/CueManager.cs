using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using LordeVio.Audio;
using LordeVio.Models;
using LordeVio.Playback;

namespace LordeVio.Cues
{
    /// <summary>
    /// The GO order of the playlist: NextCue is the cue GO plays next on the sequential channel.
    /// Section headers are passed over. When the sequential channel starts a cue by any way,
    /// NextCue moves to the cue after it; when a cue asks to be followed, GO runs by itself.
    /// </summary>
    public class CueManager : ObservableObject
    {
        private readonly IAudioEngine _audioEngine;
        private readonly ObservableCollection<CueItem> _items;
        private CueItem? _nextCue;

        public CueManager(IAudioEngine audioEngine, ObservableCollection<CueItem> items)
        {
            _audioEngine = audioEngine;
            _items = items;
            _nextCue = FirstPlayableFrom(0);

            _items.CollectionChanged += OnItemsChanged;
            _audioEngine.SequentialChannel.PlaybackStarted += (_, cue) => NextCue = GetCueAfter(cue);
            // This handler is attached when the engine is new, so it runs before any handler
            // attached later: the follow has started by the time those run.
            _audioEngine.AutoFollowTriggered += (_, cue) =>
                _ = GoAsync(cue.AutoFollowCrossfade ? AudioChannelPlayer.EffectiveFadeOutSeconds(cue) : 0);
        }

        /// <summary>
        /// The cue the next GO plays; null past the end of the list. The operator may set it.
        /// </summary>
        public CueItem? NextCue
        {
            get => _nextCue;
            set => SetProperty(ref _nextCue, value);
        }

        /// <summary>
        /// Plays NextCue on the sequential channel and moves NextCue on. False when there is
        /// nothing left to play or the cue's file can't be opened (NextCue has moved on anyway).
        /// </summary>
        public Task<bool> GoAsync() => GoAsync(0);

        /// <summary>
        /// The operator's pick (the cue selected in the stage playlist, or the one cued on the GO
        /// deck) is what the next GO plays. A section header has nothing to play and changes nothing.
        /// </summary>
        public void CueUp(CueItem? cue)
        {
            if (cue != null && !cue.IsSectionHeader) NextCue = cue;
        }

        /// <summary>
        /// The first cue after the given one that GO can play; null when there is none or the
        /// cue is not in the list.
        /// </summary>
        public CueItem? GetCueAfter(CueItem cue)
        {
            int index = _items.IndexOf(cue);
            return index < 0 ? null : FirstPlayableFrom(index + 1);
        }

        private async Task<bool> GoAsync(double crossfadeSeconds)
        {
            var cue = NextCue;
            if (cue == null) return false;
            NextCue = GetCueAfter(cue);
            return await _audioEngine.SequentialChannel.PlayCueAsync(cue, crossfadeSeconds);
        }

        private CueItem? FirstPlayableFrom(int index)
        {
            for (int i = index; i < _items.Count; i++)
            {
                if (!_items[i].IsSectionHeader) return _items[i];
            }
            return null;
        }

        // A removed next cue gives way to the cue that took its place. Otherwise, when there is
        // no next cue (or it left the list another way), it is found again: after the cue on
        // the sequential channel, or from the top.
        private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (_nextCue != null && _items.Contains(_nextCue)) return;

            if (_nextCue != null && e.Action is NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Replace)
            {
                NextCue = FirstPlayableFrom(e.OldStartingIndex);
                return;
            }

            var current = _audioEngine.SequentialChannel.CurrentCue;
            NextCue = current != null && _items.Contains(current) ? GetCueAfter(current) : FirstPlayableFrom(0);
        }
    }
}
