using System;
using System.Collections.Generic;
using System.IO;
using LordeVio.Services;

namespace LordeVio.Models
{
    /// <summary>
    /// One picture or video of the projection list: its file, how it goes on stage (transition,
    /// fit, trim, loop), its sound and end behaviour, and the live, played and conversion state the
    /// list shows.
    /// </summary>
    public class ProjectionMediaItem : ObservableObject
    {
        private string _title = string.Empty;
        private string _cueNote = string.Empty;
        private string _filePath = string.Empty;
        private TimeSpan _duration;
        private string _resolutionBadge = string.Empty;
        private string _transitionType = "Crossfade";
        private double _fadeSeconds = 1.2;
        private bool _loop;
        private string _fitMode = "Uniform";
        private double _startTimeSeconds;
        private double _endTimeSeconds;
        private ProjectionAudioMode _audioMode = ProjectionAudioMode.Muted;
        private float _volume;
        private double _audioFadeInSeconds = 0.5;
        private ProjectionStageAudioInteraction _stageAudioInteraction = ProjectionStageAudioInteraction.None;
        private bool _fadeIncludesMixerChannels;
        private ProjectionEndBehavior _endBehavior = ProjectionEndBehavior.HoldOnScreen;
        private bool _isPlayed;
        private bool _isSelected;
        private bool _isLiveOnStage;
        private bool _isLivePaused;
        private bool _isLiveEndingSoon;
        private string _liveRemainingBadgeText = string.Empty;
        private bool _isPreviewing;
        private int _indexNumber;
        private bool _isOptimizing;
        private double _optimizeProgressPercent;
        private bool _isStageOptimizedCopy;
        private bool _isUnsupportedFormat;
        private string _compatibilityWarningBadge = string.Empty;

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Title { get => _title; set => SetProperty(ref _title, value ?? string.Empty); }

        public string CueNote { get => _cueNote; set => SetProperty(ref _cueNote, value ?? string.Empty); }

        /// <summary>
        /// Rewritten when the item is relinked to its stage-optimised copy; the name and the kind
        /// of media follow it.
        /// </summary>
        public string FilePath
        {
            get => _filePath;
            set
            {
                if (SetProperty(ref _filePath, value ?? string.Empty))
                {
                    OnPropertyChanged(nameof(FileName));
                    OnPropertyChanged(nameof(IsVideo));
                    OnPropertyChanged(nameof(IsImage));
                }
            }
        }

        public string FileName => Path.GetFileName(_filePath);

        public bool IsVideo => ProjectionMediaHelper.IsVideoFile(_filePath);

        public bool IsImage => ProjectionMediaHelper.IsVisualMediaFile(_filePath) && !IsVideo;

        public TimeSpan Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        /// <summary>
        /// "4K", "2K", "1080p" … as ProbedVideoMetadata gives it; empty for images.
        /// </summary>
        public string ResolutionBadge
        {
            get => _resolutionBadge;
            set
            {
                if (SetProperty(ref _resolutionBadge, value ?? string.Empty))
                {
                    OnPropertyChanged(nameof(Is4KResolution));
                    OnPropertyChanged(nameof(OptimizeMenuHeaderText));
                }
            }
        }

        public bool Is4KResolution => _resolutionBadge == "4K";

        /// <summary>"Crossfade" or "Cut".</summary>
        public string TransitionType { get => _transitionType; set => SetProperty(ref _transitionType, value ?? "Crossfade"); }

        public double FadeSeconds { get => _fadeSeconds; set => SetProperty(ref _fadeSeconds, value); }

        public bool Loop
        {
            get => _loop;
            set { if (SetProperty(ref _loop, value)) OnPropertyChanged(nameof(SummaryBadgesText)); }
        }

        /// <summary>"Uniform", "UniformToFill" or "Fill".</summary>
        public string FitMode { get => _fitMode; set => SetProperty(ref _fitMode, value ?? "Uniform"); }

        public double StartTimeSeconds { get => _startTimeSeconds; set => SetProperty(ref _startTimeSeconds, value); }

        /// <summary>0 means no end trim: the video plays to its natural end.</summary>
        public double EndTimeSeconds { get => _endTimeSeconds; set => SetProperty(ref _endTimeSeconds, value); }

        public ProjectionAudioMode AudioMode
        {
            get => _audioMode;
            set { if (SetProperty(ref _audioMode, value)) OnPropertyChanged(nameof(SummaryBadgesText)); }
        }

        public float Volume
        {
            get => _volume;
            set { if (SetProperty(ref _volume, value)) OnPropertyChanged(nameof(SummaryBadgesText)); }
        }

        public double AudioFadeInSeconds { get => _audioFadeInSeconds; set => SetProperty(ref _audioFadeInSeconds, value); }

        public ProjectionStageAudioInteraction StageAudioInteraction
        {
            get => _stageAudioInteraction;
            set { if (SetProperty(ref _stageAudioInteraction, value)) OnPropertyChanged(nameof(SummaryBadgesText)); }
        }

        public bool FadeIncludesMixerChannels { get => _fadeIncludesMixerChannels; set => SetProperty(ref _fadeIncludesMixerChannels, value); }

        public ProjectionEndBehavior EndBehavior
        {
            get => _endBehavior;
            set { if (SetProperty(ref _endBehavior, value)) OnPropertyChanged(nameof(SummaryBadgesText)); }
        }

        public bool IsPlayed { get => _isPlayed; set => SetProperty(ref _isPlayed, value); }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public bool IsLiveOnStage { get => _isLiveOnStage; set => SetProperty(ref _isLiveOnStage, value); }

        public bool IsLivePaused { get => _isLivePaused; set => SetProperty(ref _isLivePaused, value); }

        public bool IsLiveEndingSoon { get => _isLiveEndingSoon; set => SetProperty(ref _isLiveEndingSoon, value); }

        public string LiveRemainingBadgeText { get => _liveRemainingBadgeText; set => SetProperty(ref _liveRemainingBadgeText, value ?? string.Empty); }

        public bool IsPreviewing { get => _isPreviewing; set => SetProperty(ref _isPreviewing, value); }

        /// <summary>1-based position in the list, set by ProjectionService.RenumberItems.</summary>
        public int IndexNumber { get => _indexNumber; set => SetProperty(ref _indexNumber, value); }

        public bool IsOptimizing
        {
            get => _isOptimizing;
            set { if (SetProperty(ref _isOptimizing, value)) OnPropertyChanged(nameof(OptimizeMenuHeaderText)); }
        }

        public double OptimizeProgressPercent
        {
            get => _optimizeProgressPercent;
            set { if (SetProperty(ref _optimizeProgressPercent, value)) OnPropertyChanged(nameof(OptimizeMenuHeaderText)); }
        }

        /// <summary>True once the item points at a copy made by StageVideoOptimizerService.</summary>
        public bool IsStageOptimizedCopy
        {
            get => _isStageOptimizedCopy;
            set { if (SetProperty(ref _isStageOptimizedCopy, value)) OnPropertyChanged(nameof(OptimizeMenuHeaderText)); }
        }

        public bool IsUnsupportedFormat { get => _isUnsupportedFormat; set => SetProperty(ref _isUnsupportedFormat, value); }

        /// <summary>"⚠ UYUMSUZ" or "⚠ " and the reason; empty while the file plays on stage as it is.</summary>
        public string CompatibilityWarningBadge { get => _compatibilityWarningBadge; set => SetProperty(ref _compatibilityWarningBadge, value ?? string.Empty); }

        /// <summary>
        /// The caption of the "convert" action: the progress while a conversion runs, otherwise
        /// what a conversion would make of this file.
        /// </summary>
        public string OptimizeMenuHeaderText
        {
            get
            {
                bool en = LocalizationService.Instance.IsEnglish;
                if (_isOptimizing) return en ? $"⏳ Converting… %{_optimizeProgressPercent:0}" : $"⏳ Dönüştürülüyor… %{_optimizeProgressPercent:0}";
                if (_isStageOptimizedCopy) return en ? "✅ Smooth Stage Copy (Convert Again)" : "✅ Akıcı Sahne Kopyası (Yeniden Dönüştür)";
                if (Is4KResolution) return en ? "⚡ Convert 4K to a Smooth 2K Stage Copy" : "⚡ 4K → Akıcı 2K Sahne Kopyasına Dönüştür";
                return en ? "⚡ Convert to a Smooth Stage Copy" : "⚡ Akıcı Sahne Kopyasına Dönüştür";
            }
        }

        /// <summary>
        /// One line of the item's sound, loop, stage-music and end settings, e.g. "🔉 %25 • 🔁 Döngü • ⬛ Bitince Karart".
        /// </summary>
        public string SummaryBadgesText
        {
            get
            {
                bool en = LocalizationService.Instance.IsEnglish;
                var parts = new List<string>
                {
                    _audioMode switch
                    {
                        ProjectionAudioMode.Muted => en ? "🔇 Muted" : "🔇 Sessiz",
                        _ => $"{(_audioMode == ProjectionAudioMode.FullVolume ? "🔊" : "🔉")} %{(int)Math.Round(GetEffectiveVolume() * 100f)}"
                    }
                };
                if (_loop) parts.Add(en ? "🔁 Loop" : "🔁 Döngü");
                switch (_stageAudioInteraction)
                {
                    case ProjectionStageAudioInteraction.FadeOutPlaylist: parts.Add(en ? "🎵 Fade music" : "🎵 Müziği Kıs-Kapat"); break;
                    case ProjectionStageAudioInteraction.DuckStageAudio: parts.Add(en ? "🎵 Duck music" : "🎵 Müziği Alçalt"); break;
                    case ProjectionStageAudioInteraction.StopPlaylistImmediate: parts.Add(en ? "🎵 Stop music" : "🎵 Müziği Durdur"); break;
                }
                if (_endBehavior == ProjectionEndBehavior.BlackoutOnEnd) parts.Add(en ? "⬛ Black at end" : "⬛ Bitince Karart");
                return string.Join(" • ", parts);
            }
        }

        /// <summary>
        /// The level the stage plays at: 0 when muted, otherwise the volume within 0–1.
        /// </summary>
        public float GetEffectiveVolume() => _audioMode == ProjectionAudioMode.Muted ? 0f : Math.Clamp(_volume, 0f, 1f);

        /// <summary>
        /// Whether the file is still on disk; a missing file never goes on stage.
        /// </summary>
        public bool VerifyFile() => !string.IsNullOrWhiteSpace(_filePath) && File.Exists(_filePath);

        /// <summary>
        /// Raises every derived badge and caption after several settings changed at once.
        /// </summary>
        public void RefreshBadges()
        {
            OnPropertyChanged(nameof(SummaryBadgesText));
            OnPropertyChanged(nameof(OptimizeMenuHeaderText));
        }

        /// <summary>
        /// A new list entry with a new Id and the same file and settings. Played, live and
        /// conversion state are not copied; the caller copies the resolution badge and the
        /// optimised-copy flag itself.
        /// </summary>
        public ProjectionMediaItem CloneAsNew() => new()
        {
            Title = _title,
            CueNote = _cueNote,
            FilePath = _filePath,
            Duration = _duration,
            TransitionType = _transitionType,
            FadeSeconds = _fadeSeconds,
            Loop = _loop,
            FitMode = _fitMode,
            StartTimeSeconds = _startTimeSeconds,
            EndTimeSeconds = _endTimeSeconds,
            AudioMode = _audioMode,
            Volume = _volume,
            AudioFadeInSeconds = _audioFadeInSeconds,
            StageAudioInteraction = _stageAudioInteraction,
            FadeIncludesMixerChannels = _fadeIncludesMixerChannels,
            EndBehavior = _endBehavior,
            IsUnsupportedFormat = _isUnsupportedFormat,
            CompatibilityWarningBadge = _compatibilityWarningBadge
        };
    }
}
