namespace LordeVio.Hotkeys
{
    /// <summary>
    /// The current owner of a gesture someone else asked for, as DetectConflict reports it.
    /// </summary>
    public sealed class HotkeyConflictInfo
    {
        public HotkeyConflictInfo(string targetId, string formattedGesture, string displayName)
        {
            TargetId = targetId;
            FormattedGesture = formattedGesture;
            DisplayName = displayName;
        }

        /// <summary>
        /// "Command:{name}", "Channel:{n}", "Effect:{n}", "Cue:{id}" or "Reserved:Z" / "Reserved:Y".
        /// </summary>
        public string TargetId { get; }
        public string FormattedGesture { get; }
        public string DisplayName { get; }
    }
}
