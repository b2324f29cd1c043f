namespace LordeVio.Settings
{
    /// <summary>
    /// Everything the program remembers between starts; saved as Settings.json by SettingsManager.
    /// </summary>
    public class AppSettings
    {
        // Shortcut maps written by HotkeyManager.SyncToAppSettings: command name, channel number or
        // pad number → gesture text ("" = cleared). Empty maps mean the default theatre layout.
        public System.Collections.Generic.Dictionary<string, string> ActionShortcuts { get; set; } = new();
        public System.Collections.Generic.Dictionary<string, string> ChannelShortcuts { get; set; } = new();
        public System.Collections.Generic.Dictionary<string, string> EffectShortcuts { get; set; } = new();

        // Copies every audio file added to the playlist into the Safe Vault (ProjectService).
        public bool AutoVaultEnabled { get; set; }

        // The show-package folder the operator chose; blank means ProjectService.GetDefaultGamesLibraryFolder().
        public string CustomGamesLibraryFolder { get; set; } = string.Empty;

        // Sound library and studio voice
        public string LibraryAccessCode { get; set; } = string.Empty;
        public string UserElevenLabsApiKey { get; set; } = string.Empty;
        public bool IsUserElevenLabsKeyVerified { get; set; }
        public string PreferredElevenLabsVoiceId { get; set; } = string.Empty;
        public bool IncludeTheaterGongOnTts { get; set; } = true;
        public bool AutoTrimRecordedAudio { get; set; } = true;
    }
}
