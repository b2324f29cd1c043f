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

        // Projection: stage calibration (zoom %, offsets in full-HD pixels, edge masks in %).
        public double ProjectionZoomPercent { get; set; } = 100;
        public double ProjectionOffsetX { get; set; }
        public double ProjectionOffsetY { get; set; }
        public double ProjectionMaskTopPercent { get; set; }
        public double ProjectionMaskBottomPercent { get; set; }
        public double ProjectionMaskLeftPercent { get; set; }
        public double ProjectionMaskRightPercent { get; set; }

        // Projection: blackout [B] fade (0.1–5 s), ESC/stop-all clears the stage, the idle and
        // blackout pictures, the crossfade of newly added items, and auto-converting 4K videos.
        public double ProjectionBlackoutFadeSeconds { get; set; } = 1.0;
        public bool BlackoutOnStopAllEsc { get; set; }
        public string? DefaultStageIdleMediaPath { get; set; }
        public string? CustomBlackoutImagePath { get; set; }
        public double ProjectionDefaultCrossfadeSeconds { get; set; } = 1.2;
        public bool AutoOptimize4KVideos { get; set; }

        // Projection: monitors the operator disabled or chose as stage output, by device key.
        public System.Collections.Generic.List<string>? DisabledProjectionDisplayKeys { get; set; }
        public System.Collections.Generic.List<string>? EnabledProjectionDisplayKeys { get; set; }

        // Projection: the mini monitor's last bounds; the position starts off every desktop, so
        // the first opening uses the bottom-right corner of the work area.
        public double MiniMonitorLeft { get; set; } = -32000;
        public double MiniMonitorTop { get; set; } = -32000;
        public double MiniMonitorWidth { get; set; }
        public double MiniMonitorHeight { get; set; }

        // Mixer channels: several may sound at once; in single play the previous one fades out.
        public bool IsMultiPlayEnabled { get; set; } = true;
        public bool IsSinglePlaySlowClose { get; set; } = true;

        // Sound cards by endpoint id ("" = the system default): the stage channels, the 3rd (aux)
        // output and the headphone preview.
        public string StageOutputDeviceId { get; set; } = string.Empty;
        public string AuxOutputDeviceId { get; set; } = string.Empty;
        public string PreviewOutputDeviceId { get; set; } = string.Empty;

        // The UI language chosen in the stage settings ("tr", "en", "ru"); blank means the
        // system language is detected at start.
        public string LanguageCode { get; set; } = string.Empty;

        // Effect pads: slight pitch and level variation on every trigger.
        public bool AntiRoboticEffectsEnabled { get; set; } = true;

        // Stage settings (StageProtectionService): the master fade-out time, whether the master
        // fade takes the mixer channels too, 01_, 02_ … names on export, and the time machine's
        // instant session backup.
        public double DefaultFadeOutSeconds { get; set; } = 3.0;
        public bool FadeOutIncludesChannels { get; set; }
        public bool NumberExportedMediaFiles { get; set; }
        public bool TimeMachineEnabled { get; set; } = true;

        // Foyer (FuayeService): the music level (0–1), the minutes before the show at which an
        // announcement plays (0 = at the start; 10, 5 and 0 have built-in sounds), and the
        // operator's own announcement files by minute.
        public double FuayeVolume { get; set; } = 0.4;
        public System.Collections.Generic.List<int> EnabledAnnouncementMinutes { get; set; } = new() { 10, 5, 0 };
        public System.Collections.Generic.Dictionary<int, string> CustomAnnouncementFiles { get; set; } = new();
    }
}
