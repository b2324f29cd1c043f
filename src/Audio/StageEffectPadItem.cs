using LordeVio.Models;

namespace LordeVio.Audio
{
    /// <summary>
    /// One of the nine effect pads (SFX 1–9): its title and icon, its sound (a built-in default
    /// or the operator's own file) and an optional tail sound played when a held pad is let go.
    /// </summary>
    public class StageEffectPadItem : ObservableObject
    {
        private string _title = string.Empty;
        private string _icon = string.Empty;
        private bool _isCustom;
        private bool _hasTailAudio;
        private bool _isTailEnabled;
        private bool _isPlaying;
        private string _hotkeyBadge = string.Empty;

        public StageEffectPadItem(int padNumber)
        {
            PadNumber = padNumber;
        }

        public int PadNumber { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value ?? string.Empty);
        }

        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value ?? string.Empty);
        }

        /// <summary>
        /// True while the pad plays the operator's own file instead of its default.
        /// </summary>
        public bool IsCustom
        {
            get => _isCustom;
            set => SetProperty(ref _isCustom, value);
        }

        public bool HasTailAudio
        {
            get => _hasTailAudio;
            set => SetProperty(ref _hasTailAudio, value);
        }

        public bool IsTailEnabled
        {
            get => _isTailEnabled;
            set => SetProperty(ref _isTailEnabled, value);
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }

        /// <summary>
        /// The key shown on the pad ("1" … "9" or the operator's own shortcut).
        /// </summary>
        public string HotkeyBadge
        {
            get => _hotkeyBadge;
            set => SetProperty(ref _hotkeyBadge, value ?? string.Empty);
        }

        // The pad's sound files: the operator's copy in the effects folder (empty for the
        // default) and the tail; the decoded sounds are kept once read.
        internal string CustomFilePath { get; set; } = string.Empty;
        internal string TailFilePath { get; set; } = string.Empty;
        internal float[]? Sound { get; set; }
        internal float[]? TailSound { get; set; }
        internal bool SoundLoaded { get; set; }
    }
}
