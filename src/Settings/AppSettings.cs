namespace LordeVio.Settings
{
    /// <summary>
    /// Everything the program remembers between starts; saved as Settings.json by SettingsManager.
    /// </summary>
    public class AppSettings
    {
        // Sound library and studio voice
        public string LibraryAccessCode { get; set; } = string.Empty;
        public string UserElevenLabsApiKey { get; set; } = string.Empty;
        public bool IsUserElevenLabsKeyVerified { get; set; }
        public string PreferredElevenLabsVoiceId { get; set; } = string.Empty;
        public bool IncludeTheaterGongOnTts { get; set; } = true;
        public bool AutoTrimRecordedAudio { get; set; } = true;
    }
}
