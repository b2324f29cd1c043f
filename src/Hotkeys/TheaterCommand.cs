namespace LordeVio.Hotkeys
{
    /// <summary>
    /// The stage commands a shortcut can start. The names are stored in Settings.json and in
    /// keyboard profiles (ActionShortcuts), and form the target ids "Command:{name}".
    /// </summary>
    public enum TheaterCommand
    {
        PlayPause,
        StopAll,
        ResumeLastStopped,
        FadeOut,
        FadeOutChannels,
        Talkover,
        CueSelected,
        ToggleTeleprompter,
        ToggleBlackout,
        ClearAllChannels
    }
}
