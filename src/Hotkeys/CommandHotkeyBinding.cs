using System.Windows.Input;

namespace LordeVio.Hotkeys
{
    /// <summary>
    /// The gesture of one stage command. Key.None means the command has no shortcut.
    /// </summary>
    public sealed class CommandHotkeyBinding
    {
        public CommandHotkeyBinding(TheaterCommand command)
        {
            Command = command;
        }

        public TheaterCommand Command { get; }
        public Key Key { get; internal set; } = Key.None;
        public ModifierKeys Modifiers { get; internal set; } = ModifierKeys.None;

        /// <summary>
        /// Empty when unbound, so unbound rows never share a gesture in the duplicate scan.
        /// </summary>
        public string DisplayString => Key == Key.None ? string.Empty : HotkeyManager.FormatDisplayGesture(Key, Modifiers);
    }
}
