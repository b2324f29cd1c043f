using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using LordeVio.Services;

namespace LordeVio.Models
{
    /// <summary>
    /// One cue of the show: an audio file (or a stand-alone video) with its trim, fades, chain,
    /// loop, routing, acoustic settings and the visual that goes on stage with it. A section
    /// header is a cue without a file that only splits the playlist into acts.
    /// </summary>
    public class CueItem : ObservableObject
    {
        /// <summary>
        /// The fades used by every cue whose own fade is 0; set from the settings.
        /// </summary>
        public static double GlobalDefaultFadeInSeconds { get; set; } = 3.0;
        public static double GlobalDefaultFadeOutSeconds { get; set; } = 3.0;

        private string _title = string.Empty;
        private string _filePath = string.Empty;
        private string _cueNote = string.Empty;
        private string _hotkey = string.Empty;
        private string _cueNumber = string.Empty;
        private string _groupColorHex = string.Empty;
        private bool _isFinaleTrack;
        private TimeSpan? _duration;

        public Guid Id { get; set; } = Guid.NewGuid();

        public bool IsSectionHeader { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value ?? string.Empty);
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                if (SetProperty(ref _filePath, value ?? string.Empty))
                {
                    _duration = null;
                    OnPropertyChanged(nameof(FileExists));
                    OnPropertyChanged(nameof(Duration));
                    OnPropertyChanged(nameof(DurationString));
                    OnPropertyChanged(nameof(IsStandaloneVideoCue));
                }
            }
        }

        public string CueNote
        {
            get => _cueNote;
            set
            {
                if (SetProperty(ref _cueNote, value ?? string.Empty))
                {
                    OnPropertyChanged(nameof(CueNoteLines));
                    OnPropertyChanged(nameof(CueNoteDisplayLines));
                }
            }
        }

        public string Hotkey
        {
            get => _hotkey;
            set => SetProperty(ref _hotkey, value ?? string.Empty);
        }

        /// <summary>
        /// The number shown before the title ("1", "2" …); section headers have none. Set by
        /// PlaylistManager.RenumberCues.
        /// </summary>
        [JsonIgnore]
        public string CueNumber
        {
            get => _cueNumber;
            set => SetProperty(ref _cueNumber, value ?? string.Empty);
        }

        /// <summary>
        /// The colour of the act (section) the cue belongs to, as "#RRGGBB"; empty for none.
        /// </summary>
        public string GroupColorHex
        {
            get => _groupColorHex;
            set
            {
                if (SetProperty(ref _groupColorHex, value ?? string.Empty)) OnPropertyChanged(nameof(HasGroupColor));
            }
        }

        [JsonIgnore]
        public bool HasGroupColor => !string.IsNullOrWhiteSpace(_groupColorHex);

        public bool IsFinaleTrack
        {
            get => _isFinaleTrack;
            set
            {
                if (SetProperty(ref _isFinaleTrack, value)) RefreshFeatureBadges();
            }
        }

        // Trim: a bound of 0.05 s or less is unset; an end of 0 plays to the natural end.
        public double StartTimeSeconds { get; set; }
        public double EndTimeSeconds { get; set; }

        // Fades: 0 means the global default.
        public double FadeInSeconds { get; set; }
        public double FadeOutSeconds { get; set; }
        public bool AutoFadeInOnPlay { get; set; }

        // Auto-follow chain: when this cue ends, the next one starts after the delay.
        public bool AutoFollow { get; set; }
        public bool AutoFollowCrossfade { get; set; }
        public double AutoFollowDelaySeconds { get; set; }

        // Bridge loop (vamp): 0 / 0 is none.
        public double LoopStartSeconds { get; set; }
        public double LoopEndSeconds { get; set; }

        // Routing and acoustics.
        public float Pan { get; set; }
        public int OutputBus { get; set; }
        public string AcousticFilter { get; set; } = "None";
        public float PlaybackSpeed { get; set; } = 1.0f;
        public bool UseVinylBrakeOnStop { get; set; }
        public double VinylBrakeSeconds { get; set; } = 1.0;
        public float Volume { get; set; } = 1.0f;
        public float LufsGainDb { get; set; }

        // The visual that goes on stage with the cue.
        public string VisualMediaPath { get; set; } = string.Empty;
        public string VisualTransitionType { get; set; } = "Crossfade";
        public double VisualFadeSeconds { get; set; } = 1.0;
        public bool VisualLoop { get; set; } = true;
        public string VisualFitMode { get; set; } = "Uniform";
        public double VisualStartDelaySeconds { get; set; }
        public string VisualEndBehavior { get; set; } = "BlackoutOnEnd";
        public float VisualVolume { get; set; }

        /// <summary>
        /// A stand-alone video looping on stage loops while the cue has a bridge loop set.
        /// </summary>
        [JsonIgnore]
        public bool LoopTrack => LoopEndSeconds > LoopStartSeconds + 0.05;

        /// <summary>
        /// A cue whose file is a video plays on the stage screen itself, not on a sound channel.
        /// </summary>
        [JsonIgnore]
        public bool IsStandaloneVideoCue => !IsSectionHeader && ProjectionMediaHelper.IsVideoFile(_filePath);

        [JsonIgnore]
        public bool FileExists => !string.IsNullOrWhiteSpace(_filePath) && File.Exists(_filePath);

        /// <summary>
        /// The length of the file, read once from it; zero when it can't be read.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Duration
        {
            get
            {
                _duration ??= ReadDuration(_filePath);
                return _duration.Value;
            }
            set
            {
                _duration = value;
                OnPropertyChanged(nameof(Duration));
                OnPropertyChanged(nameof(DurationString));
            }
        }

        [JsonIgnore]
        public string DurationString => FormatSecondsToClock(Duration.TotalSeconds);

        /// <summary>
        /// The non-blank lines of the operator note.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<string> CueNoteLines =>
            (_cueNote ?? string.Empty).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();

        /// <summary>
        /// The note as the playlist shows it: the first line after the note marker, the rest as
        /// its continuation.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<CueNoteDisplayLine> CueNoteDisplayLines =>
            CueNoteLines.Select((line, i) => new CueNoteDisplayLine(i == 0 ? "💬" : string.Empty, line, i > 0)).ToList();

        /// <summary>
        /// The effective fades as the playlist row shows them, e.g. "↗3s ↘2.5s".
        /// </summary>
        [JsonIgnore]
        public string FadeBadgeText
        {
            get
            {
                double fadeIn = FadeInSeconds > 0 ? FadeInSeconds : GlobalDefaultFadeInSeconds;
                double fadeOut = FadeOutSeconds > 0 ? FadeOutSeconds : GlobalDefaultFadeOutSeconds;
                return $"↗{fadeIn.ToString("0.#", CultureInfo.InvariantCulture)}s ↘{fadeOut.ToString("0.#", CultureInfo.InvariantCulture)}s";
            }
        }

        /// <summary>
        /// One short badge for each feature the cue has switched on.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<string> FeatureBadges
        {
            get
            {
                bool en = LocalizationService.Instance.IsEnglish;
                var badges = new List<string>();
                if (IsFinaleTrack) badges.Add(LocalizationService.Get("Playlist.FinaleBadge"));
                if (AutoFollow) badges.Add(AutoFollowDelaySeconds > 0.05 ? $"⛓️ +{AutoFollowDelaySeconds.ToString("0.#", CultureInfo.InvariantCulture)}s" : "⛓️");
                if (LoopEndSeconds > LoopStartSeconds + 0.05) badges.Add(en ? "🔁 LOOP" : "🔁 DÖNGÜ");
                if (!string.IsNullOrWhiteSpace(AcousticFilter) && !string.Equals(AcousticFilter, "None", StringComparison.OrdinalIgnoreCase)) badges.Add("🎭 " + AcousticFilter);
                if (Pan < -0.05f) badges.Add(en ? "◀ L" : "◀ SOL");
                if (Pan > 0.05f) badges.Add(en ? "R ▶" : "SAĞ ▶");
                if (OutputBus == 1) badges.Add("📻 AUX");
                if (OutputBus == 2) badges.Add("🔊+📻");
                if (Math.Abs(PlaybackSpeed - 1.0f) > 0.005f && PlaybackSpeed > 0.2f) badges.Add("×" + PlaybackSpeed.ToString("0.##", CultureInfo.InvariantCulture));
                if (UseVinylBrakeOnStop) badges.Add("💿");
                if (Math.Abs(LufsGainDb) >= 0.05f) badges.Add($"⚖️ {LufsGainDb:+0.0;-0.0} dB");
                if (!string.IsNullOrWhiteSpace(VisualMediaPath)) badges.Add("🎬");
                return badges;
            }
        }

        public void RefreshFadeBadges()
        {
            OnPropertyChanged(nameof(FadeBadgeText));
        }

        public void RefreshFeatureBadges()
        {
            OnPropertyChanged(nameof(FeatureBadges));
        }

        /// <summary>
        /// Re-reads every text of the row that depends on the UI language.
        /// </summary>
        public void NotifyLanguageChanged()
        {
            RefreshFadeBadges();
            RefreshFeatureBadges();
            OnPropertyChanged(nameof(DurationString));
        }

        /// <summary>
        /// A detached copy (same Id, no listeners) holding every field, for undo and redo.
        /// </summary>
        public CueItem CloneForUndo()
        {
            var copy = new CueItem { Id = Id, IsSectionHeader = IsSectionHeader };
            copy.CopySettingsFrom(this);
            copy._duration = _duration;
            return copy;
        }

        /// <summary>
        /// Takes over every stored field of another cue except Id and the section flag.
        /// </summary>
        public void CopySettingsFrom(CueItem source)
        {
            Title = source.Title;
            FilePath = source.FilePath;
            CueNote = source.CueNote;
            Hotkey = source.Hotkey;
            GroupColorHex = source.GroupColorHex;
            IsFinaleTrack = source.IsFinaleTrack;
            StartTimeSeconds = source.StartTimeSeconds;
            EndTimeSeconds = source.EndTimeSeconds;
            FadeInSeconds = source.FadeInSeconds;
            FadeOutSeconds = source.FadeOutSeconds;
            AutoFadeInOnPlay = source.AutoFadeInOnPlay;
            AutoFollow = source.AutoFollow;
            AutoFollowCrossfade = source.AutoFollowCrossfade;
            AutoFollowDelaySeconds = source.AutoFollowDelaySeconds;
            LoopStartSeconds = source.LoopStartSeconds;
            LoopEndSeconds = source.LoopEndSeconds;
            Pan = source.Pan;
            OutputBus = source.OutputBus;
            AcousticFilter = source.AcousticFilter;
            PlaybackSpeed = source.PlaybackSpeed;
            UseVinylBrakeOnStop = source.UseVinylBrakeOnStop;
            VinylBrakeSeconds = source.VinylBrakeSeconds;
            Volume = source.Volume;
            LufsGainDb = source.LufsGainDb;
            VisualMediaPath = source.VisualMediaPath;
            VisualTransitionType = source.VisualTransitionType;
            VisualFadeSeconds = source.VisualFadeSeconds;
            VisualLoop = source.VisualLoop;
            VisualFitMode = source.VisualFitMode;
            VisualStartDelaySeconds = source.VisualStartDelaySeconds;
            VisualEndBehavior = source.VisualEndBehavior;
            VisualVolume = source.VisualVolume;
            RefreshFadeBadges();
            RefreshFeatureBadges();
        }

        /// <summary>
        /// "mm:ss", with the fraction of a second kept ("00:45", "02:00", "01:05.5"), so that
        /// ParseClockOrSeconds reads back the same time.
        /// </summary>
        public static string FormatSecondsToClock(double seconds)
        {
            if (double.IsNaN(seconds) || seconds <= 0) return "00:00";
            double total = Math.Round(seconds, 2);
            int minutes = (int)(total / 60);
            double rest = Math.Round(total - minutes * 60, 2);
            return minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + rest.ToString("00.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "mm:ss", "h:mm:ss" or plain seconds ("200", "1.5"); blank or unreadable text is 0.
        /// </summary>
        public static double ParseClockOrSeconds(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0.0;
            double total = 0.0;
            foreach (var part in text.Trim().Replace(',', '.').Split(':'))
            {
                if (!double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return 0.0;
                total = total * 60 + value;
            }
            return total;
        }

        private static TimeSpan ReadDuration(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return TimeSpan.Zero;
            try
            {
                using var reader = new NAudio.Wave.AudioFileReader(path);
                return reader.TotalTime;
            }
            catch (Exception)
            {
                return TimeSpan.Zero;
            }
        }
    }
}
