using LordeVio.Models;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// One row of the shortcut studio's list. The rows are rebuilt from HotkeyManager after every
    /// change, so only the conflict and capture flags change on a live row.
    /// </summary>
    public sealed class BindableShortcutEntry : ObservableObject
    {
        /// <summary>"Command:{name}", "Reserved:Z", "Channel:{n}", "Effect:{n}" or "Cue:{id}".</summary>
        public string TargetId { get; init; } = string.Empty;
        public ShortcutCategory Category { get; init; }
        public string CategoryBadgeText { get; init; } = string.Empty;
        public string CategoryColorHex { get; init; } = string.Empty;
        public string CategoryBgHex { get; init; } = string.Empty;
        public string Title { get; init; } = string.Empty;
        public string Subtitle { get; init; } = string.Empty;
        public string ShortcutBadge { get; init; } = string.Empty;
        /// <summary>Built-in editor keys (undo / redo): shown, never edited.</summary>
        public bool IsReadOnlyReserved { get; init; }

        public bool HasShortcut => !string.IsNullOrWhiteSpace(ShortcutBadge);

        private bool _hasConflict;
        /// <summary>Another row uses the same gesture.</summary>
        public bool HasConflict
        {
            get => _hasConflict;
            set => SetProperty(ref _hasConflict, value);
        }

        private bool _isCapturing;
        /// <summary>The row waits for the operator to press its new shortcut.</summary>
        public bool IsCapturing
        {
            get => _isCapturing;
            set => SetProperty(ref _isCapturing, value);
        }
    }
}
