namespace LordeVio.ViewModels
{
    /// <summary>
    /// The four kinds of rows in the shortcut studio; the CMD / CH / SFX / CUE filters pick one.
    /// </summary>
    public enum ShortcutCategory
    {
        SystemCommand,
        MixerChannel,
        StageEffect,
        CueHotkey
    }
}
