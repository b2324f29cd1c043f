using System.Windows.Input;

namespace LordeVio.Hotkeys
{
    /// <summary>
    /// The gesture of one numbered target: a mixer channel ("Channel:{n}") or an effect pad
    /// ("Effect:{n}"), numbered 1 to 9. Key.None means it has no shortcut.
    /// </summary>
    public sealed class NumberedHotkeyBinding
    {
        public NumberedHotkeyBinding(string targetId, int number)
        {
            TargetId = targetId;
            Number = number;
        }

        public string TargetId { get; }
        public int Number { get; }
        public Key Key { get; internal set; } = Key.None;
        public ModifierKeys Modifiers { get; internal set; } = ModifierKeys.None;

        public string DisplayString => Key == Key.None ? string.Empty : HotkeyManager.FormatDisplayGesture(Key, Modifiers);
    }
}
