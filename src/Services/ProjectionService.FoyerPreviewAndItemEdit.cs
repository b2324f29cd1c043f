/*
 * Provides the bindable state behind two panels: a foyer (fuaye) preview card and a modal that
 * edits one media item's playback settings. The preview properties have no setters. They are
 * computed on each read from private fields held elsewhere in the class, so
 * RefreshFuayePreviewBindings must raise their change notifications in one batch whenever those
 * fields change. Each edit-form setter stores its value through SetProperty. When that call
 * reports a change, the setter also notifies the boolean flags derived from the same field, so
 * controls bound to those flags stay in step. Every command property is get-only and can therefore
 * be assigned only during construction.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LordeVio.Models;
using LordeVio.Views;

namespace LordeVio.Services
{
    public sealed partial class ProjectionService
    {
        /// <summary>
        /// The overlay position string decides the alignment. "TopCenter" gives Top and the three
        /// Bottom positions give Bottom. Any other string, including null, falls to the default and
        /// gives Center.
        /// </summary>
        public VerticalAlignment FuayePreviewVerticalAlignment
        {
            get
            {
                switch (_fuayeOverlayPosition)
                {
                    case "TopCenter":
                        return VerticalAlignment.Top;
                    case "BottomCenter":
                    case "BottomLeft":
                    case "BottomRight":
                        return VerticalAlignment.Bottom;
                    default:
                        return VerticalAlignment.Center;
                }
            }
        }

        /// <summary>
        /// The countdown alone is enough to show the card. Welcome text needs the flag plus at
        /// least one non-blank line. For example, with welcome text on, a title of spaces, an empty
        /// subtitle and the countdown off, the card is hidden.
        /// </summary>
        public bool IsFuayePreviewCardVisible =>
            (_showFuayeWelcomeText && (!string.IsNullOrWhiteSpace(_fuayeWelcomeTitle) || !string.IsNullOrWhiteSpace(_fuayeWelcomeSubtitle)))
            || _showFuayeCountdown;

        public bool IsFuayePreviewTitleVisible => _showFuayeWelcomeText && !string.IsNullOrWhiteSpace(_fuayeWelcomeTitle);

        public bool IsFuayePreviewSubtitleVisible => _showFuayeWelcomeText && !string.IsNullOrWhiteSpace(_fuayeWelcomeSubtitle);

        public string FuayePreviewClockDisplay
        {
            get
            {
                // A sample value is returned whenever the countdown is stopped or has produced no
                // clock text yet, so the preview never shows an empty clock.
                if (!_isFuayeCountdownRunning || string.IsNullOrWhiteSpace(_latestFuayeCountdownClock))
                {
                    return "10:00 (Örnek)";
                }
                return _latestFuayeCountdownClock;
            }
        }

        public string FuayeCountdownStatusHint
        {
            get
            {
                if (!_isFuayeCountdownRunning)
                {
                    return "💡 Not: Fuaye sekmesinden oyun başlama sayacını başlattığınızda gerçek geri sayım perdede canlı akar.";
                }
                // If the running flag is set before any clock text arrives, the null clock
                // concatenates as an empty string and the hint shows empty parentheses.
                return "🟢 Fuaye sayacı aktif çalışıyor (" + _latestFuayeCountdownClock + ")";
            }
        }

        public ImageSource FuayePreviewBackgroundSource
        {
            get
            {
                // Video slides and slides whose file no longer exists are skipped, so the first
                // usable still image becomes the background. The File.Exists check runs on every
                // read of this property.
                FuayeProjectionSlideItem slide = FuayeSlides.FirstOrDefault(s => !s.IsVideo && File.Exists(s.FilePath));
                if (slide == null)
                {
                    // With no usable still image the background is null, and the preview shows no
                    // image.
                    return null;
                }
                return ProjectionStageCanvasControl.GetOrDecodeBitmap(slide.FilePath, true);
            }
        }

        /// <summary>
        /// Unlike the background lookup, this counts video slides even when their files are
        /// missing.
        /// </summary>
        public bool HasFuayeVideoSlide => FuayeSlides.Any(s => s.IsVideo);

        /// <summary>
        /// Call this after changing any field that the computed preview properties read. Those
        /// properties cannot raise their own notifications, so the view would keep showing stale
        /// values.
        /// </summary>
        private void RefreshFuayePreviewBindings()
        {
            OnPropertyChanged(nameof(FuayePreviewHorizontalAlignment));
            OnPropertyChanged(nameof(FuayePreviewVerticalAlignment));
            OnPropertyChanged(nameof(IsFuayePreviewCardVisible));
            OnPropertyChanged(nameof(IsFuayePreviewTitleVisible));
            OnPropertyChanged(nameof(IsFuayePreviewSubtitleVisible));
            OnPropertyChanged(nameof(FuayePreviewClockDisplay));
            OnPropertyChanged(nameof(FuayeCountdownStatusHint));
            OnPropertyChanged(nameof(FuayePreviewBackgroundSource));
            OnPropertyChanged(nameof(HasFuayeVideoSlide));
        }

        public double FuayeSlideDurationSeconds
        {
            get => _fuayeSlideDurationSeconds;
            set
            {
                // The value is rounded to whole seconds and then clamped to 3–120 before the
                // change comparison. For example, 2.4 becomes 3, 47.6 becomes 48 and 500 becomes
                // 120. Setting 150 when the value is already 120 therefore counts as no change,
                // and nothing fires.
                if (SetProperty(ref _fuayeSlideDurationSeconds, Math.Clamp(Math.Round(value, 0), 3d, 120d), nameof(FuayeSlideDurationSeconds)))
                {
                    // A timer that already exists picks up the new interval at once. The null
                    // check covers the state before any rotation timer has been created.
                    if (_fuayeSlideRotationTimer != null)
                    {
                        _fuayeSlideRotationTimer.Interval = TimeSpan.FromSeconds(_fuayeSlideDurationSeconds);
                    }
                    // Listeners hear about the project change only when the stored value actually
                    // changed.
                    OnProjectDataMutated?.Invoke();
                }
            }
        }

        public bool FuayeVideoMuted
        {
            get => _fuayeVideoMuted;
            set
            {
                if (SetProperty(ref _fuayeVideoMuted, value, nameof(FuayeVideoMuted)))
                {
                    // The current slide is re-rendered only while the foyer is on stage, so the
                    // new mute state applies immediately. Otherwise the value is just stored.
                    if (_isFuayeCurrentlyShowingOnStage)
                    {
                        ShowCurrentFuayeSlideOnCanvases();
                    }
                    OnProjectDataMutated?.Invoke();
                }
            }
        }

        /// <summary>
        /// Closing the modal through this setter only flips the flag. No edit fields are cleared
        /// here.
        /// </summary>
        public bool IsItemEditModalOpen
        {
            get => _isItemEditModalOpen;
            set => SetProperty(ref _isItemEditModalOpen, value, nameof(IsItemEditModalOpen));
        }

        public ProjectionMediaItem EditingItem => _editingItem;

        /// <summary>
        /// With no item being edited, this flag and the name and badge texts below fall back to
        /// false or empty. The button text falls back to a fixed label instead.
        /// </summary>
        public bool IsEditingVideoItem => _editingItem != null && _editingItem.IsVideo;

        public string EditingItemFileName => _editingItem?.FileName ?? string.Empty;

        public string EditingItemResolutionBadge => _editingItem?.ResolutionBadge ?? string.Empty;

        public string EditingItemOptimizeButtonText => _editingItem?.OptimizeMenuHeaderText ?? "⚡ Akıcı Sahne Kopyasına Dönüştür";

        public string EditTitle
        {
            get => _editTitle;
            set => SetProperty(ref _editTitle, value, nameof(EditTitle));
        }

        public string EditCueNote
        {
            get => _editCueNote;
            set => SetProperty(ref _editCueNote, value, nameof(EditCueNote));
        }

        public string EditTransitionType
        {
            get => _editTransitionType;
            set
            {
                // The two transition flags are derived from the same field, so both are renotified
                // together.
                if (SetProperty(ref _editTransitionType, value, nameof(EditTransitionType)))
                {
                    OnPropertyChanged(nameof(IsEditCrossfade));
                    OnPropertyChanged(nameof(IsEditCut));
                }
            }
        }

        /// <summary>
        /// Any value other than "Cut", including null, counts as crossfade, so exactly one of the
        /// two flags is always true.
        /// </summary>
        public bool IsEditCrossfade => _editTransitionType != "Cut";

        public bool IsEditCut => _editTransitionType == "Cut";

        /// <summary>
        /// The fade, start and end fields are kept as raw text. These setters do no parsing or
        /// range checks.
        /// </summary>
        public string EditFadeSecondsText
        {
            get => _editFadeSecondsText;
            set => SetProperty(ref _editFadeSecondsText, value, nameof(EditFadeSecondsText));
        }

        public bool EditLoop
        {
            get => _editLoop;
            set => SetProperty(ref _editLoop, value, nameof(EditLoop));
        }

        public string EditFitMode
        {
            get => _editFitMode;
            set
            {
                // All three fit flags read the same field, so one change renotifies each of them.
                if (SetProperty(ref _editFitMode, value, nameof(EditFitMode)))
                {
                    OnPropertyChanged(nameof(IsEditFitUniform));
                    OnPropertyChanged(nameof(IsEditFitCover));
                    OnPropertyChanged(nameof(IsEditFitStretch));
                }
            }
        }

        /// <summary>
        /// The three strings match the names of the WPF Stretch values. Any other fit mode leaves
        /// all three flags false.
        /// </summary>
        public bool IsEditFitUniform => _editFitMode == "Uniform";

        public bool IsEditFitCover => _editFitMode == "UniformToFill";

        public bool IsEditFitStretch => _editFitMode == "Fill";

        public string EditStartTimeText
        {
            get => _editStartTimeText;
            set => SetProperty(ref _editStartTimeText, value, nameof(EditStartTimeText));
        }

        public string EditEndTimeText
        {
            get => _editEndTimeText;
            set => SetProperty(ref _editEndTimeText, value, nameof(EditEndTimeText));
        }

        public ProjectionAudioMode EditAudioMode
        {
            get => _editAudioMode;
            set
            {
                if (SetProperty(ref _editAudioMode, value, nameof(EditAudioMode)))
                {
                    // Changing the audio mode can also adjust the volume, always through
                    // EditVolume so the percent text updates. Muted forces 0. BackgroundLow resets
                    // to 0.25 only when the volume lies outside 0.02–0.8, so 0.5 is kept but 1.0
                    // becomes 0.25. FullVolume raises to 1 only when the volume is below 0.5, so
                    // 0.7 is kept but 0.25 becomes 1.
                    if (value == ProjectionAudioMode.Muted)
                    {
                        EditVolume = 0f;
                    }
                    else if (value == ProjectionAudioMode.BackgroundLow && (_editVolume < 0.02f || _editVolume > 0.8f))
                    {
                        EditVolume = 0.25f;
                    }
                    else if (value == ProjectionAudioMode.FullVolume && _editVolume < 0.5f)
                    {
                        EditVolume = 1f;
                    }
                    // These flags are raised after any volume adjustment, so the mode and volume
                    // notifications arrive in that order.
                    OnPropertyChanged(nameof(IsEditAudioMuted));
                    OnPropertyChanged(nameof(IsEditAudioLow));
                    OnPropertyChanged(nameof(IsEditAudioFull));
                }
            }
        }

        public bool IsEditAudioMuted => _editAudioMode == ProjectionAudioMode.Muted;

        public bool IsEditAudioLow => _editAudioMode == ProjectionAudioMode.BackgroundLow;

        public bool IsEditAudioFull => _editAudioMode == ProjectionAudioMode.FullVolume;

        public float EditVolume
        {
            get => _editVolume;
            set
            {
                // Values are clamped to 0–1 before the comparison, so out-of-range input is stored
                // as the nearest bound. Setting 1.5 when the volume is already 1 changes nothing.
                if (SetProperty(ref _editVolume, Math.Clamp(value, 0f, 1f), nameof(EditVolume)))
                {
                    OnPropertyChanged(nameof(EditVolumePercentText));
                }
            }
        }

        /// <summary>
        /// The percent sign comes before the number. For example, 0.25 gives "%25" and 0.333 gives
        /// 33.3, rounded to "%33".
        /// </summary>
        public string EditVolumePercentText => $"%{(int)Math.Round(_editVolume * 100f)}";

        public string EditAudioFadeInText
        {
            get => _editAudioFadeInText;
            set => SetProperty(ref _editAudioFadeInText, value, nameof(EditAudioFadeInText));
        }

        public ProjectionStageAudioInteraction EditStageInteraction
        {
            get => _editStageInteraction;
            set
            {
                // The four interaction flags each compare against the single stored interaction,
                // so at most one of them is true.
                if (SetProperty(ref _editStageInteraction, value, nameof(EditStageInteraction)))
                {
                    OnPropertyChanged(nameof(IsEditIntNone));
                    OnPropertyChanged(nameof(IsEditIntFadeOut));
                    OnPropertyChanged(nameof(IsEditIntDuck));
                    OnPropertyChanged(nameof(IsEditIntStop));
                }
            }
        }

        public bool IsEditIntNone => _editStageInteraction == ProjectionStageAudioInteraction.None;

        public bool IsEditIntFadeOut => _editStageInteraction == ProjectionStageAudioInteraction.FadeOutPlaylist;

        public bool IsEditIntDuck => _editStageInteraction == ProjectionStageAudioInteraction.DuckStageAudio;

        public bool IsEditIntStop => _editStageInteraction == ProjectionStageAudioInteraction.StopPlaylistImmediate;

        public bool EditFadeIncludesChannels
        {
            get => _editFadeIncludesChannels;
            set => SetProperty(ref _editFadeIncludesChannels, value, nameof(EditFadeIncludesChannels));
        }

        public ProjectionEndBehavior EditEndBehavior
        {
            get => _editEndBehavior;
            set
            {
                // Any end behavior other than these two leaves both flags false.
                if (SetProperty(ref _editEndBehavior, value, nameof(EditEndBehavior)))
                {
                    OnPropertyChanged(nameof(IsEditEndHold));
                    OnPropertyChanged(nameof(IsEditEndBlackout));
                }
            }
        }

        public bool IsEditEndHold => _editEndBehavior == ProjectionEndBehavior.HoldOnScreen;

        public bool IsEditEndBlackout => _editEndBehavior == ProjectionEndBehavior.BlackoutOnEnd;

        /// <summary>
        /// These get-only command properties keep the instances set at construction, so bindings
        /// never need a change notification for them.
        /// </summary>
        public ICommand SelectProjectionTabCommand { get; }
        public ICommand ToggleStageOutputCommand { get; }
        public ICommand ToggleMiniMonitorCommand { get; }
        public ICommand ToggleBlackoutCommand { get; }
        public ICommand ClearStageVisualCommand { get; }

        public ICommand OpenSettingsModalCommand { get; }
        public ICommand OpenFuayeSettingsModalCommand { get; }
        public ICommand ToggleFuayeProjectionCommand { get; }
        public ICommand CloseSettingsModalCommand { get; }
        public ICommand SelectSettingsTabCommand { get; }
        public ICommand RefreshScreensCommand { get; }
        public ICommand IdentifyScreensCommand { get; }
        public ICommand ResetCalibrationCommand { get; }
        public ICommand BrowseDefaultStageIdleMediaCommand { get; }
        public ICommand ResetDefaultStageIdleMediaCommand { get; }
        public ICommand BrowseCustomBlackoutImageCommand { get; }
        public ICommand ResetCustomBlackoutImageCommand { get; }

        public ICommand TransportPlayCommand { get; }
        public ICommand TransportPauseCommand { get; }
        public ICommand TransportStopCommand { get; }
        public ICommand TransportStepBackCommand { get; }
        public ICommand TransportStepForwardCommand { get; }
        public ICommand ApplyTypedStartOrSeekCommand { get; }

        public ICommand AddMediaFilesCommand { get; }
        public ICommand ClearAllItemsCommand { get; }
        public ICommand TriggerStageItemCommand { get; }
        public ICommand SafePreviewItemCommand { get; }
        public ICommand CloseSafePreviewCommand { get; }
        public ICommand OpenItemEditModalCommand { get; }
        public ICommand SaveItemEditModalCommand { get; }
        public ICommand CloseItemEditModalCommand { get; }
        public ICommand OptimizeEditingVideoCommand { get; }
        public ICommand OptimizeItemCommand { get; }

        /// <summary>
        /// The SetEdit commands sit beside the edit fields above. The Quick commands that follow
        /// form a separate group.
        /// </summary>
        public ICommand SetEditTransitionCommand { get; }
        public ICommand SetEditFitModeCommand { get; }
        public ICommand SetEditAudioModeCommand { get; }
        public ICommand SetEditInteractionCommand { get; }
        public ICommand SetEditEndBehaviorCommand { get; }

        public ICommand QuickSetAudioModeCommand { get; }
        public ICommand QuickSetInteractionCommand { get; }
        public ICommand QuickToggleLoopCommand { get; }
        public ICommand QuickSetFitModeCommand { get; }

        public ICommand ToggleItemPlayedCommand { get; }
        public ICommand ResetPlayedMarksCommand { get; }
        public ICommand DuplicateItemCommand { get; }
        public ICommand MoveItemUpCommand { get; }
        public ICommand MoveItemDownCommand { get; }
        public ICommand OpenItemFileLocationCommand { get; }
        public ICommand DeleteItemCommand { get; }

        /// <summary>
        /// The foyer slide commands act on FuayeSlides, which the background and video-slide
        /// properties above read, so changes to that list need a preview refresh.
        /// </summary>
        public ICommand AddFuayeSlidesCommand { get; }
        public ICommand RemoveFuayeSlideCommand { get; }
        public ICommand ClearFuayeSlidesCommand { get; }
        public ICommand SetFuayeOverlayPositionCommand { get; }
    }
}
