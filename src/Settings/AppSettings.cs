namespace LordeVio.Settings
{
    /// <summary>
    /// Everything the program remembers between starts; saved as Settings.json by SettingsManager.
    /// </summary>
    public class AppSettings
    {
        // Mixer channels: several may sound at once; in single play the previous one fades out.
        public bool IsMultiPlayEnabled { get; set; } = true;
        public bool IsSinglePlaySlowClose { get; set; } = true;

        // Effect pads: slight pitch and level variation on every trigger.
        public bool AntiRoboticEffectsEnabled { get; set; } = true;
    }
}
