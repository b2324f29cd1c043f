namespace LordeVio.Settings
{
    /// <summary>
    /// Everything the program remembers between starts; saved as Settings.json by SettingsManager.
    /// </summary>
    public class AppSettings
    {
        // Copies every audio file added to the playlist into the Safe Vault (ProjectService).
        public bool AutoVaultEnabled { get; set; }

        // The show-package folder the operator chose; blank means ProjectService.GetDefaultGamesLibraryFolder().
        public string CustomGamesLibraryFolder { get; set; } = string.Empty;
    }
}
