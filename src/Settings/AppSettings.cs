namespace LordeVio.Settings
{
    /// <summary>
    /// Everything the program remembers between starts; saved as Settings.json by SettingsManager.
    /// </summary>
    public class AppSettings
    {
    }
}
