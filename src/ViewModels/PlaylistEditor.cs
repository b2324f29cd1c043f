using System;
using System.Collections.Generic;
using System.Linq;
using LordeVio.Models;
using LordeVio.Playlist;
using LordeVio.Services;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// The playlist's undoable edits: the undo / redo history behind Ctrl+Z and Ctrl+Y, the
    /// split of a cue in two, and the act dividers and removals of the playlist's buttons.
    /// PlaylistViewModel runs them; they are kept apart from it because its list view needs WPF,
    /// and these need nothing of it.
    /// </summary>
    public class PlaylistEditor
    {
        /// <summary>
        /// The oldest step is dropped once the history holds this many.
        /// </summary>
        public const int MaxUndoSteps = 50;

        // A part must be longer than this on each side of the split, as the track editor checks.
        private const double MinPartSeconds = 0.3;

        private readonly PlaylistManager _playlistManager;
        private readonly Action<string, ToastType> _showToast;
        private readonly LinkedList<UndoStep> _undoSteps = new LinkedList<UndoStep>();
        private readonly Stack<UndoStep> _redoSteps = new Stack<UndoStep>();

        public PlaylistEditor(PlaylistManager playlistManager, Action<string, ToastType> showToast)
        {
            _playlistManager = playlistManager;
            _showToast = showToast;
        }

        public bool CanUndo => _undoSteps.Count > 0;

        public bool CanRedo => _redoSteps.Count > 0;

        /// <summary>
        /// Records an edit that has just been made. A new edit ends the redo chain, as in any
        /// editor.
        /// </summary>
        public void PushUndoAction(string description, Action undo, Action redo)
        {
            _undoSteps.AddLast(new UndoStep(description, undo, redo));
            if (_undoSteps.Count > MaxUndoSteps) _undoSteps.RemoveFirst();
            _redoSteps.Clear();
        }

        /// <summary>
        /// Forgets every step, when another show replaces the playlist: its steps would act on
        /// the old show's cues (an undone delete would put one of them into the new show).
        /// </summary>
        public void ClearHistory()
        {
            _undoSteps.Clear();
            _redoSteps.Clear();
        }

        /// <summary>
        /// Takes back the last edit; false when there is none.
        /// </summary>
        public bool Undo()
        {
            if (_undoSteps.Last == null) return false;
            var step = _undoSteps.Last.Value;
            _undoSteps.RemoveLast();
            step.Undo();
            _redoSteps.Push(step);
            _showToast($"↩ Geri Alındı: {step.Description} (Kalan Geri Al: {_undoSteps.Count})", ToastType.Info);
            return true;
        }

        /// <summary>
        /// Makes the last undone edit again; false when there is none.
        /// </summary>
        public bool Redo()
        {
            if (_redoSteps.Count == 0) return false;
            var step = _redoSteps.Pop();
            step.Redo();
            _undoSteps.AddLast(step);
            _showToast($"↪ İleri Alındı: {step.Description} (Kalan İleri Al: {_redoSteps.Count})", ToastType.Info);
            return true;
        }

        /// <summary>
        /// Splits a cue at a time in its file: the cue keeps the part before it as "[1. Bölüm]",
        /// and a copy placed right after it plays the rest as "[2. Bölüm]". The cue's hotkey stays
        /// with the first part; the finale mark and the auto-follow chain, which belong to the
        /// track's end, go to the second; a bridge loop stays with the part that holds it whole.
        /// Returns the second part, or null (with a warning) when the track or its trimmed range
        /// is too short or the time is not inside it.
        /// </summary>
        public CueItem? SplitCueAtSeconds(CueItem cue, double seconds)
        {
            if (cue.IsSectionHeader) return null;

            // The trimmed range, read as the track editor reads it: a bound of 0.05 s or less,
            // or an end past the file, is unset.
            double duration = cue.Duration.TotalSeconds;
            double start = cue.StartTimeSeconds > 0.05 ? cue.StartTimeSeconds : 0.0;
            double end = cue.EndTimeSeconds > 0.05 && cue.EndTimeSeconds < duration ? cue.EndTimeSeconds : duration;

            if (duration <= 2 * MinPartSeconds)
            {
                _showToast("Parça ikiye bölünmek için çok kısa.", ToastType.Warning);
                return null;
            }
            if (seconds <= start + MinPartSeconds || seconds >= end - MinPartSeconds)
            {
                _showToast("Seçili başlangıç ve bitiş aralığı ikiye bölünmek için çok kısa.", ToastType.Warning);
                return null;
            }

            bool isEnglish = LocalizationService.Instance.IsEnglish;
            string title = cue.Title;
            var before = cue.CloneForUndo();

            var second = cue.CloneForUndo();
            second.Id = Guid.NewGuid();
            second.Title = title + (isEnglish ? " [Part 2]" : " [2. Bölüm]");
            second.StartTimeSeconds = seconds;
            second.Hotkey = string.Empty;

            cue.Title = title + (isEnglish ? " [Part 1]" : " [1. Bölüm]");
            cue.EndTimeSeconds = seconds;
            cue.IsFinaleTrack = false;
            cue.AutoFollow = false;
            cue.AutoFollowCrossfade = false;
            cue.AutoFollowDelaySeconds = 0;

            bool hasLoop = cue.LoopEndSeconds > cue.LoopStartSeconds + 0.05;
            if (hasLoop && cue.LoopEndSeconds > seconds)
            {
                cue.LoopStartSeconds = 0;
                cue.LoopEndSeconds = 0;
            }
            if (hasLoop && second.LoopStartSeconds < seconds)
            {
                second.LoopStartSeconds = 0;
                second.LoopEndSeconds = 0;
            }
            cue.RefreshFeatureBadges();

            var after = cue.CloneForUndo();
            var items = _playlistManager.Items;
            items.Insert(items.IndexOf(cue) + 1, second);
            _playlistManager.RenumberCues();

            PushUndoAction($"\"{title}\" bölündü",
                undo: () =>
                {
                    items.Remove(second);
                    cue.CopySettingsFrom(before);
                    _playlistManager.RenumberCues();
                },
                redo: () =>
                {
                    cue.CopySettingsFrom(after);
                    items.Insert(items.IndexOf(cue) + 1, second);
                    _playlistManager.RenumberCues();
                });

            _showToast($"✂ \"{title}\" {CueItem.FormatSecondsToClock(seconds)} noktasından [1. Bölüm] ve [2. Bölüm] olarak ikiye bölündü!", ToastType.Success);
            return second;
        }

        /// <summary>
        /// Puts an act divider at the index (the end when it is past it), titled by its place
        /// among the dividers: "2. PERDE" / "ACT 2". Dividers take no cue number.
        /// </summary>
        public CueItem AddSectionHeader(int index)
        {
            var items = _playlistManager.Items;
            int number = items.Count(c => c.IsSectionHeader) + 1;
            var header = new CueItem
            {
                IsSectionHeader = true,
                Title = LocalizationService.Instance.IsEnglish ? $"ACT {number}" : $"{number}. PERDE"
            };
            items.Insert(Math.Clamp(index, 0, items.Count), header);
            _playlistManager.RenumberCues();
            _showToast(LocalizationService.Instance.IsEnglish
                ? $"🗂️ \"{header.Title}\" act divider added (rename it with ✏)"
                : $"🗂️ \"{header.Title}\" bölüm ayracı eklendi (✏ ile adını değiştirebilirsiniz)", ToastType.Success);
            return header;
        }

        /// <summary>
        /// Takes a cue out of the playlist; Ctrl+Z puts it back at its place. A channel that has
        /// it loaded keeps it.
        /// </summary>
        public bool RemoveCue(CueItem cue)
        {
            var items = _playlistManager.Items;
            int index = items.IndexOf(cue);
            if (index < 0) return false;

            items.RemoveAt(index);
            _playlistManager.RenumberCues();
            PushUndoAction($"\"{cue.Title}\" silindi",
                undo: () =>
                {
                    items.Insert(Math.Min(index, items.Count), cue);
                    _playlistManager.RenumberCues();
                },
                redo: () =>
                {
                    items.Remove(cue);
                    _playlistManager.RenumberCues();
                });
            _showToast($"🗑 \"{cue.Title}\" silindi (Geri almak için Ctrl+Z)", ToastType.Info);
            return true;
        }

        private sealed record UndoStep(string Description, Action Undo, Action Redo);
    }
}
