/*
 * Holds the bindable state of the projection panel: the selected media item, whether stage output,
 * mini monitor and blackout are active, the idle and blackout imagery, and the settings modal's
 * screen, calibration and foyer controls. Most setters follow one pattern. They change a backing
 * field or a value in _settingsManager.Current and save settings when the value lives there. They
 * raise change notifications for the property and for each derived display property. Then they
 * push the change out to the stage host, the mini monitor or the canvases. Derived text, colour
 * and flag properties are recomputed from the same fields on every read, so a setter that skips a
 * notification leaves bound views showing stale values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Threading;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime;
using System.Text.Json;
using System.Text.Json.Serialization;
using LordeVio.Models;
using LordeVio.Settings;
using LordeVio.ViewModels;
using LordeVio.Views;
using NAudio.CoreAudioApi;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace LordeVio.Services
{
    public sealed partial class ProjectionService : ObservableObject, IDisposable
    {
        /// <summary>
        /// Backing store for every persisted option here; each setter that writes
        /// _settingsManager.Current calls Save right after the write, so an accepted change is
        /// stored at once rather than batched.
        /// </summary>
        private readonly SettingsManager _settingsManager;
        private readonly IDialogService _dialogService;
        private readonly Action<string, ToastType> _showToast;
        private readonly Func<bool> _isStageLockedFunc;
        
        /// <summary>
        /// Null when no stage host exists; calls go through the null-conditional operator, so a
        /// change made without a host only reaches the mini monitor and the bindings.
        /// </summary>
        private DedicatedStageHost? _stageHost;
        private ProjectionMiniMonitorWindow? _miniMonitorWindow;
        private DispatcherTimer? _monitorTopologyWatchTimer;
        private Func<List<DisplayMonitorService.MonitorSnapshot>>? _monitorEnumeratorOverride;

        private bool _autoTransferToExternalWhenConnected = false;
        private bool _isShowingIdleMediaOnStage = false;
        private bool _isRefreshingScreens = false;
        private bool _disposed;

        // Cued Visual Fire: Timer for delayed visual for Non-linear audio cues (Start Delay)
        private DispatcherTimer? _delayedCueVisualTimer;
        private CueItem? _pendingDelayedCue;
        /// <summary>
        /// Together with _activeStageItem and _isFuayeCurrentlyShowingOnStage, this decides whether
        /// the stage counts as idle: MiniMonitorStatusColor and DefaultStageIdleMediaPath both
        /// treat the stage as idle only when all three are empty or false.
        /// </summary>
        private CueItem? _activeVisualOwnerCue = null;
        private CueItem? _nextStageCueForPrewarm;
        private CueItem? _selectedAudioCueForPrewarm;

        private ProjectionMediaItem? _activeStageItem;
        private StagePlaybackRequest? _lastActiveStageRequest;
        private bool _activeItemTriggeredDucking;

        private bool _isLiveVideoPlaying;
        private bool _isLiveVideoPaused;
        private bool _isLiveVideoEndingSoon;
        private double _liveVideoPositionSec;
        private double _liveVideoDurationSec;
        private float _liveVideoVolume;
        private bool _liveVideoLoop;
        private bool _isUserScrubbingTransport;
        private double _scrubPreviewSeconds;

        /// <summary>
        /// The outward request hooks are invoked with the null-conditional operator, so a hook
        /// nobody assigned is simply skipped.
        /// </summary>
        public Action<bool>? RequestFadeOutStageAudio { get; set; }
        public Action<bool>? RequestStopStageAudioImmediate { get; set; }
        public Action<bool>? RequestSetStageDucking { get; set; }
        /// <summary>
        /// Raised after each accepted foyer setting change, and by IsFuayeProjectionEnabled, so the
        /// owner learns that project data changed.
        /// </summary>
        public Action? OnProjectDataMutated { get; set; }
        public Action? OnProjectionTabRequested { get; set; }

        public DedicatedStageHost? DebugStageHost => _stageHost;
        
        // =================================================================================
        // CUED START RESUME OVERRIDE LEDGER
        // =================================================================================
        private Guid _cuedStartOverrideItemId = Guid.Empty;
        /// <summary>
        /// Null means no override; when set, it belongs to the item whose Id is in
        /// _cuedStartOverrideItemId, and SelectedItem clears it as soon as a different item is
        /// selected.
        /// </summary>
        private double? _cuedStartOverrideSeconds = null;

        // Atomic transport input sync guard to permit Enter key to validate empty states without UI Reset spam
        private bool _suppressCuedInputSync = false;

        private DispatcherTimer? _fuayeSlideRotationTimer;
        private bool _isFuayeCountdownRunning;
        /// <summary>
        /// Set to true by every FuayeWelcomeTitle assignment, even one that writes the same text,
        /// because the flag is set before SetProperty compares values.
        /// </summary>
        private bool _hasUserEditedFuayeTitle;

        private bool _isItemEditModalOpen;
        private ProjectionMediaItem? _editingItem;
        private bool _editLoop;
        private ProjectionAudioMode _editAudioMode;
        private float _editVolume;
        private ProjectionStageAudioInteraction _editStageInteraction;
        private bool _editFadeIncludesChannels;
        private ProjectionEndBehavior _editEndBehavior;

        // =================================================================================
        // MEDIA LIST COLLECTIONS & RUNTIME SELECTION
        // =================================================================================

        private ProjectionMediaItem? _selectedItem;
        /// <summary>
        /// The setter has no early exit: even re-selecting the same item re-marks the item flags,
        /// raises the notification and prewarms again. Only a real change resets the cued-start
        /// override and resyncs the cued clock and transport.
        /// </summary>
        public ProjectionMediaItem? SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Computed before the field is overwritten; after the assignment the comparison
                // would always be false.
                bool changed = _selectedItem != value;
                _selectedItem = value;
                // Keeps each item's IsSelected flag in step with the selection, so only the item
                // equal to value is marked, and a null selection clears them all.
                foreach (var item in Items) item.IsSelected = item == value;

                OnPropertyChanged(nameof(SelectedItem));

                if (changed)
                {
                    // CUED START RESET LOGIC:
                    // If the selected media item switches to a different file, discard the temporary resume point override.
                    // Selecting a file from the list must use its own original Start Offset value!
                    if (_cuedStartOverrideItemId != (value?.Id ?? Guid.Empty))
                    {
                        _cuedStartOverrideSeconds = null;
                    }

                    // Update the active Cued text clock to match the selected / resumed item's original start
                    if (!IsLiveVideoOnStage)
                    {
                        // Skipped while a live video is on stage so the clock field is not
                        // overwritten during playback; a null selection writes zero seconds
                        // formatted as a clock.
                        double cueStart = value != null ? GetEffectiveCuedStartSeconds(value) : 0.0;
                        SetCuedInputSilently(CueItem.FormatSecondsToClock(cueStart));
                    }

                    // Odak değiştiğinde alt bar ve playhead her zaman Cued Start'a göre senkronize edilir
                    NotifyTransportPropertiesChanged();
                }

                // Selecting a pending media item in Live or Preview Mode starts pre-loading / pre-encoding 
                // it directly into the selected target display screens in the background!
                if (value != null && !value.IsLiveOnStage)
                {
                    // Uses the same effective start the cued clock shows, so the prewarmed
                    // position matches where playback will begin; items already live on stage are
                    // not prewarmed.
                    double prewarmOffset = GetEffectiveCuedStartSeconds(value);
                    PrewarmSpecificMedia(value.FilePath, prewarmOffset, value.FitMode);
                }
            }
        }

        public int ItemCount => Items.Count;
        public bool IsListEmpty => Items.Count == 0;

        /// <summary>True when at least one item in the active timeline cue has already played since the last Cue Reset.</summary>
        public bool HasAnyPlayedItems => Items.Any(x => x.IsPlayed);

        public string SearchText
        {
            get => _searchText;
            // Null is stored as an empty string, and the filtered list is only rebuilt when
            // SetProperty reports an actual change.
            set { if (SetProperty(ref _searchText, value ?? string.Empty)) RebuildFilteredItems(); }
        }

        private bool _isProjectionTabSelected;
        public bool IsProjectionTabSelected { get => _isProjectionTabSelected; set => SetProperty(ref _isProjectionTabSelected, value); }
        
        // =================================================================================
        // STAGE SCREEN CONTROL (FULLSCREEN OUTPUT OPEN / CLOSE)
        // =================================================================================

        public Action<string, LordeVio.Models.ToastType, double>? ShowTimedToastCallback { get; set; }

        private bool _isStageOutputOpen;
        public bool IsStageOutputOpen
        {
            get => _isStageOutputOpen;
            // Private, so only this class opens or closes the output; on change it re-raises the
            // button text and colour strings, the status colour and the screen summary, which are
            // all derived from the same field.
            private set
            {
                if (SetProperty(ref _isStageOutputOpen, value))
                {
                    OnPropertyChanged(nameof(StageOutputButtonText));
                    OnPropertyChanged(nameof(StageOutputButtonBg));
                    OnPropertyChanged(nameof(StageOutputButtonFg));
                    OnPropertyChanged(nameof(StageOutputButtonBorder));
                    OnPropertyChanged(nameof(MiniMonitorStatusColor));
                    OnPropertyChanged(nameof(ActiveScreensSummaryText));
                }
            }
        }

        public string StageOutputButtonText => _isStageOutputOpen ? LocalizationService.Get("Projection.StageScreenCloseBtn") : LocalizationService.Get("Projection.StageScreenOpenBtn");
        public string StageOutputButtonBg => _isStageOutputOpen ? "#153624" : "#22242C";
        public string StageOutputButtonFg => _isStageOutputOpen ? "#30D158" : "#E5E5EA";
        public string StageOutputButtonBorder => _isStageOutputOpen ? "#30D158" : "#383B46";

        private bool _isMiniMonitorOpen;
        public bool IsMiniMonitorOpen { get => _isMiniMonitorOpen; private set => SetProperty(ref _isMiniMonitorOpen, value); }
        
        private bool _isBlackoutActive;
        public bool IsBlackoutActive 
        { 
            get => _isBlackoutActive; 
            private set 
            { 
                // A change also refreshes the top-bar text, the status colour and the live status
                // label, since all three read the blackout flag.
                if (SetProperty(ref _isBlackoutActive, value))
                {
                    OnPropertyChanged(nameof(BlackoutTopBarText));
                    OnPropertyChanged(nameof(MiniMonitorStatusColor));
                    UpdateLiveStageStatusLabel();
                }
            } 
        }

        public string BlackoutTopBarText => _isBlackoutActive ? LocalizationService.Get("Projection.BlackoutActiveBtn") : LocalizationService.Get("Projection.BlackoutIdleBtn");

        public string MiniMonitorStatusColor
        {
            // Checked in priority order: blackout wins over everything, then the idle test (no
            // active item, no visual-owning cue, no foyer on stage), and any other state returns
            // the third value.
            get
            {
                if (_isBlackoutActive) return "#FF453A";
                if (_activeStageItem == null && _activeVisualOwnerCue == null && !_isFuayeCurrentlyShowingOnStage) return "#64B5FF";
                return "#30D158";
            }
        }
        
        public string LiveStageStatusText { get => _liveStageStatusText; private set => SetProperty(ref _liveStageStatusText, value); }

        public string LiveMediaTimeText { get => _liveMediaTimeText; private set => SetProperty(ref _liveMediaTimeText, value); }

        /// <summary>
        /// Counts every non-primary screen, whether or not it is selected or disabled; with an
        /// empty Screens collection this is false and the single-screen warning shows.
        /// </summary>
        public bool HasExternalMonitor => Screens.Any(s => !s.IsPrimary);
        public bool ShowSingleScreenPreviewWarning => !HasExternalMonitor;
        
        /// <summary>
        /// Russian is tested before English, and any other language falls through to the Turkish
        /// text.
        /// </summary>
        public string SingleScreenPreviewWarningText =>
            LocalizationService.Instance.IsRussian ? "⚠ 2-й экран не обнаружен — Показ в окне предпросмотра." :
            LocalizationService.Instance.IsEnglish ? "⚠ 2nd screen not detected — Showing on preview monitor." :
            "⚠ 2. ekran algılanmadı — Önizleme ekranında gösteriliyor.";

        public string ActiveScreensSummaryText
        {
            get
            {
                // Only non-primary, stage-selected, enabled screens count, so the primary screen
                // never appears in the summary even if flagged for stage.
                var selected = Screens.Where(s => !s.IsPrimary && s.IsSelectedForStage && !s.IsDisabled).ToList();
                
                // 1. Output aktif mi? (Gerçekten sahne dışarı veriyorsa)
                if (_isStageOutputOpen && selected.Count > 0)
                {
                    // Only the first selected screen's resolution is shown. Example: screens 2 and
                    // 3 selected with output open gives both screen numbers joined by a plus,
                    // followed by screen 2's resolution.
                    return $"📽\uFE0F {string.Join(" + ", selected.Select(s => $"Ekran {s.ScreenNumber}"))} ({selected[0].ResolutionText})";
                }
                
                // 2. Seçili dışarı ekran var ama output henüz kapalı
                if (selected.Count > 0)
                {
                    // Same screen list without a resolution, marking the targets as ready while
                    // output is still closed.
                    return $"🔌 Hedef: {string.Join(" + ", selected.Select(s => $"Ekran {s.ScreenNumber}"))} (Hazır)";
                }
                
                // 3. Hiç seçili dışarı ekran yok
                if (HasExternalMonitor)
                {
                    // External monitors exist, but none is selected and enabled for the stage.
                    return LocalizationService.Instance.IsEnglish ? "⚠ Select HDMI Screen in Settings" :
                           "⚠ Ayarlardan HDMI Ekran Seçin";
                }
                
                // No non-primary screen was found at all.
                return LocalizationService.Instance.IsEnglish ? "💻 2nd Screen Not Detected (Preview Monitor)" :
                       "💻 2. Ekran Algılanmadı (Önizleme Modu)";
            }
        }
        
        public string DefaultStageIdleMediaPath
        {
            get => _settingsManager.Current.DefaultStageIdleMediaPath ?? string.Empty;
            set
            {
                // Trimmed, and compared ignoring case, so changing only the letter case or
                // surrounding spaces of the same path neither saves nor refreshes anything.
                var val = (value ?? string.Empty).Trim();
                if (!string.Equals(_settingsManager.Current.DefaultStageIdleMediaPath ?? string.Empty, val, StringComparison.OrdinalIgnoreCase))
                {
                    _settingsManager.Current.DefaultStageIdleMediaPath = val;
                    _settingsManager.Save();
                    
                    // 1. Proactive background prewarm for background-native performance
                    if (!string.IsNullOrWhiteSpace(val) && File.Exists(val))
                    {
                        // Only an existing file is prewarmed, from zero seconds with a uniform
                        // fit; a blank or missing path leaves the idle state as black.
                        PrewarmSpecificMedia(val, 0.0, "Uniform");
                    }
                    // 2. State machine: if stage output is idle and empty, refresh Preview, Output and MiniMonitor instantly
                    RefreshDefaultIdleAndBlackoutBindings();
                    // The new idle visual is applied only when nothing else owns the stage;
                    // otherwise the current stage picture is left untouched.
                    if (_activeStageItem == null && _activeVisualOwnerCue == null && !_isFuayeCurrentlyShowingOnStage)
                    {
                        ApplyIdleStageVisualToCanvases(smoothFade: false);
                    }
                }
            }
        }

        /// <summary>
        /// File.Exists runs on every read, so deleting the file makes the idle state fall back to
        /// black without any setter running. The four flags below are mutually exclusive: exactly
        /// one of Black, Video or Photo is true.
        /// </summary>
        public bool HasDefaultStageIdleMedia => !string.IsNullOrWhiteSpace(DefaultStageIdleMediaPath) && File.Exists(DefaultStageIdleMediaPath);
        public bool IsDefaultStageIdleBlack => !HasDefaultStageIdleMedia;
        public bool IsDefaultStageIdleVideo => HasDefaultStageIdleMedia && ProjectionMediaHelper.IsVideoFile(DefaultStageIdleMediaPath);
        public bool IsDefaultStageIdlePhoto => HasDefaultStageIdleMedia && !IsDefaultStageIdleVideo;

        public string DefaultStageIdleSummaryText
        {
            get
            {
                if (!HasDefaultStageIdleMedia) return "⬛ Siyah Ekran (Varsayılan)";
                // Video idle media is labelled as a silent loop, and any other existing file as a
                // fixed image.
                string prefix = IsDefaultStageIdleVideo ? "🎬 Video (Sessiz Döngü)" : "🖼 Sabit Görsel";
                return $"{prefix}: {Path.GetFileName(DefaultStageIdleMediaPath)}";
            }
        }

        public ImageSource? DefaultStageIdlePreviewImage
        {
            get
            {
                // Only photo idle media gets a preview; video and black return null, and photos
                // are decoded at reduced resolution through the canvas control's shared bitmap
                // cache.
                if (!IsDefaultStageIdlePhoto) return null;
                return Views.ProjectionStageCanvasControl.GetOrDecodeBitmap(DefaultStageIdleMediaPath, miniResolution: true);
            }
        }

        public string CustomBlackoutImagePath
        {
            get => _settingsManager.Current.CustomBlackoutImagePath ?? string.Empty;
            set
            {
                var val = (value ?? string.Empty).Trim();
                // Same trim and case-insensitive comparison as the idle path, so an equivalent
                // path is a no-op.
                if (!string.Equals(_settingsManager.Current.CustomBlackoutImagePath ?? string.Empty, val, StringComparison.OrdinalIgnoreCase))
                {
                    _settingsManager.Current.CustomBlackoutImagePath = val;
                    _settingsManager.Save();

                    // Proactive RAM prewarm for background custom image cache warming
                    if (!string.IsNullOrWhiteSpace(val) && File.Exists(val) && !ProjectionMediaHelper.IsVideoFile(val))
                    {
                        DedicatedStageHost.PrecacheImageInBackgroundAsync(val);
                    }

                    // Apply visual changes to living engines
                    _stageHost?.SetCustomBlackoutImage(val);
                    _miniMonitorWindow?.SetCustomBlackoutImage(val);
                    RefreshDefaultIdleAndBlackoutBindings();
                }
            }
        }

        /// <summary>
        /// A video path is treated as no image, so the blackout falls back to pure black for the
        /// bindings even though the path is stored.
        /// </summary>
        public bool HasCustomBlackoutImage => !string.IsNullOrWhiteSpace(CustomBlackoutImagePath) && File.Exists(CustomBlackoutImagePath) && !ProjectionMediaHelper.IsVideoFile(CustomBlackoutImagePath);
        public bool IsBlackoutPureBlack => !HasCustomBlackoutImage;

        public string CustomBlackoutSummaryText
        {
            get
            {
                if (!HasCustomBlackoutImage) return "⬛ Zifiri Siyah Perde (Varsayılan)";
                return $"🖼 Özel Sabit Görsel: {Path.GetFileName(CustomBlackoutImagePath)}";
            }
        }

        public ImageSource? CustomBlackoutPreviewImage
        {
            get
            {
                if (!HasCustomBlackoutImage) return null;
                return Views.ProjectionStageCanvasControl.GetOrDecodeBitmap(CustomBlackoutImagePath, miniResolution: true);
            }
        }

        /// <summary>
        /// Shared by both path setters; it re-raises every derived property of both the idle and
        /// blackout groups, whichever one changed, and then rebuilds the live status label.
        /// </summary>
        private void RefreshDefaultIdleAndBlackoutBindings()
        {
            OnPropertyChanged(nameof(DefaultStageIdleMediaPath));
            OnPropertyChanged(nameof(HasDefaultStageIdleMedia));
            OnPropertyChanged(nameof(IsDefaultStageIdleBlack));
            OnPropertyChanged(nameof(IsDefaultStageIdleVideo));
            OnPropertyChanged(nameof(IsDefaultStageIdlePhoto));
            OnPropertyChanged(nameof(DefaultStageIdleSummaryText));
            OnPropertyChanged(nameof(DefaultStageIdlePreviewImage));
            
            OnPropertyChanged(nameof(CustomBlackoutImagePath));
            OnPropertyChanged(nameof(HasCustomBlackoutImage));
            OnPropertyChanged(nameof(IsBlackoutPureBlack));
            OnPropertyChanged(nameof(CustomBlackoutSummaryText));
            OnPropertyChanged(nameof(CustomBlackoutPreviewImage));
            
            UpdateLiveStageStatusLabel();
        }

        public bool AutoOptimize4KVideos
        {
            get => _settingsManager.Current.AutoOptimize4KVideos;
            set
            {
                // Saves and notifies only on an actual change, so rebinding the same value does
                // not write settings.
                if (_settingsManager.Current.AutoOptimize4KVideos != value)
                {
                    _settingsManager.Current.AutoOptimize4KVideos = value;
                    _settingsManager.Save();
                    OnPropertyChanged(nameof(AutoOptimize4KVideos));
                }
            }
        }
        
        private ProjectionMediaItem? _previewingItem;
        public ProjectionMediaItem? PreviewingItem
        {
            get => _previewingItem;
            // Private setter; a change also notifies the three derived preview flags, which read
            // _previewingItem directly.
            private set
            {
                if (SetProperty(ref _previewingItem, value))
                {
                    OnPropertyChanged(nameof(HasPreviewItem));
                    OnPropertyChanged(nameof(IsPreviewItemVideo));
                    OnPropertyChanged(nameof(IsPreviewItemImage));
                }
            }
        }

        private bool _isSafePreviewVisible = true; // Preview Drawer shrunk height fix
        public bool IsSafePreviewVisible
        {
            get => _isSafePreviewVisible;
            set => SetProperty(ref _isSafePreviewVisible, value);
        }

        public bool HasPreviewItem => _previewingItem != null;
        public bool IsPreviewItemVideo => _previewingItem?.IsVideo == true;
        public bool IsPreviewItemImage => _previewingItem?.IsImage == true;

        // =================================================================================
        // SETTINGS MODAL: CONNECTED SCREENS, V-MASK CALIBRATION & FUAYE CONTROLS
        // =================================================================================

        private bool _isSettingsModalOpen;
        public bool IsSettingsModalOpen
        {
            get => _isSettingsModalOpen;
            set
            {
                // Screens and foyer preview are refreshed only when the modal changes to open;
                // closing it runs nothing else.
                if (SetProperty(ref _isSettingsModalOpen, value) && value)
                {
                    RefreshConnectedScreens();
                    RefreshFuayePreviewBindings();
                }
            }
        }

        private int _selectedSettingsTabIndex;
        public int SelectedSettingsTabIndex
        {
            get => _selectedSettingsTabIndex;
            set
            {
                // Out-of-range indices are clamped, so 5 selects the foyer tab (2) and -1 selects
                // the screens tab (0).
                var clamped = Math.Clamp(value, 0, 2);
                if (SetProperty(ref _selectedSettingsTabIndex, clamped))
                {
                    OnPropertyChanged(nameof(IsSettingsScreensTab));
                    OnPropertyChanged(nameof(IsSettingsCalibrationTab));
                    OnPropertyChanged(nameof(IsSettingsFuayeTab));
                    
                    // The foyer preview is refreshed on entering that tab so it reflects the
                    // current overlay settings.
                    if (clamped == 2)
                    {
                        RefreshFuayePreviewBindings();
                    }
                }
            }
        }

        public bool IsSettingsScreensTab => _selectedSettingsTabIndex == 0;
        public bool IsSettingsCalibrationTab => _selectedSettingsTabIndex == 1;
        public bool IsSettingsFuayeTab => _selectedSettingsTabIndex == 2;

        public double ZoomPercent
        {
            get => _settingsManager.Current.ProjectionZoomPercent;
            // Rounded to a whole percent, then clamped to 50–140; example: 149.6 rounds to 150 and
            // clamps to 140. The 0.01 tolerance skips saving and notifying when the stored value
            // is effectively unchanged, and accepted values are pushed to the canvases.
            set { value = Math.Clamp(Math.Round(value, 0), 50.0, 140.0); if (Math.Abs(_settingsManager.Current.ProjectionZoomPercent - value) > 0.01) { _settingsManager.Current.ProjectionZoomPercent = value; _settingsManager.Save(); OnPropertyChanged(nameof(ZoomPercent)); OnPropertyChanged(nameof(ZoomPercentText)); PushCalibrationToCanvases(); } }
        }
        public string ZoomPercentText => $"%{ZoomPercent:0}";

        public double OffsetX
        {
            get => _settingsManager.Current.ProjectionOffsetX;
            // Rounded to whole pixels and clamped to ±600 before the same compare, save, notify
            // and push sequence.
            set { value = Math.Clamp(Math.Round(value, 0), -600.0, 600.0); if (Math.Abs(_settingsManager.Current.ProjectionOffsetX - value) > 0.01) { _settingsManager.Current.ProjectionOffsetX = value; _settingsManager.Save(); OnPropertyChanged(nameof(OffsetX)); OnPropertyChanged(nameof(OffsetXText)); PushCalibrationToCanvases(); } }
        }
        /// <summary>
        /// The three-part format always signs non-zero values: 12 gives "+12 px", -5 gives "-5 px"
        /// and 0 gives "0 px".
        /// </summary>
        public string OffsetXText => $"{OffsetX:+0;-0;0} px";

        public double OffsetY
        {
            get => _settingsManager.Current.ProjectionOffsetY;
            set { value = Math.Clamp(Math.Round(value, 0), -600.0, 600.0); if (Math.Abs(_settingsManager.Current.ProjectionOffsetY - value) > 0.01) { _settingsManager.Current.ProjectionOffsetY = value; _settingsManager.Save(); OnPropertyChanged(nameof(OffsetY)); OnPropertyChanged(nameof(OffsetYText)); PushCalibrationToCanvases(); } }
        }
        public string OffsetYText => $"{OffsetY:+0;-0;0} px";

        public double MaskTopPercent
        {
            get => _settingsManager.Current.ProjectionMaskTopPercent;
            // Mask edges are rounded to one decimal and clamped to 0–40 percent; example: 12.34
            // becomes 12.3, and 40.06 rounds to 40.1 and clamps to 40.
            set { value = Math.Clamp(Math.Round(value, 1), 0.0, 40.0); if (Math.Abs(_settingsManager.Current.ProjectionMaskTopPercent - value) > 0.01) { _settingsManager.Current.ProjectionMaskTopPercent = value; _settingsManager.Save(); OnPropertyChanged(nameof(MaskTopPercent)); OnPropertyChanged(nameof(MaskTopText)); PushCalibrationToCanvases(); } }
        }
        /// <summary>
        /// "0.#" shows at most one decimal and drops a trailing zero, so 12.0 displays as "%12" and
        /// 12.3 as "%12.3".
        /// </summary>
        public string MaskTopText => $"%{MaskTopPercent:0.#}";

        public double MaskBottomPercent
        {
            get => _settingsManager.Current.ProjectionMaskBottomPercent;
            set { value = Math.Clamp(Math.Round(value, 1), 0.0, 40.0); if (Math.Abs(_settingsManager.Current.ProjectionMaskBottomPercent - value) > 0.01) { _settingsManager.Current.ProjectionMaskBottomPercent = value; _settingsManager.Save(); OnPropertyChanged(nameof(MaskBottomPercent)); OnPropertyChanged(nameof(MaskBottomText)); PushCalibrationToCanvases(); } }
        }
        public string MaskBottomText => $"%{MaskBottomPercent:0.#}";

        public double MaskLeftPercent
        {
            get => _settingsManager.Current.ProjectionMaskLeftPercent;
            set { value = Math.Clamp(Math.Round(value, 1), 0.0, 40.0); if (Math.Abs(_settingsManager.Current.ProjectionMaskLeftPercent - value) > 0.01) { _settingsManager.Current.ProjectionMaskLeftPercent = value; _settingsManager.Save(); OnPropertyChanged(nameof(MaskLeftPercent)); OnPropertyChanged(nameof(MaskLeftText)); PushCalibrationToCanvases(); } }
        }
        public string MaskLeftText => $"%{MaskLeftPercent:0.#}";

        public double MaskRightPercent
        {
            get => _settingsManager.Current.ProjectionMaskRightPercent;
            set { value = Math.Clamp(Math.Round(value, 1), 0.0, 40.0); if (Math.Abs(_settingsManager.Current.ProjectionMaskRightPercent - value) > 0.01) { _settingsManager.Current.ProjectionMaskRightPercent = value; _settingsManager.Save(); OnPropertyChanged(nameof(MaskRightPercent)); OnPropertyChanged(nameof(MaskRightText)); PushCalibrationToCanvases(); } }
        }
        public string MaskRightText => $"%{MaskRightPercent:0.#}";

        public double BlackoutFadeSeconds
        {
            get => _settingsManager.Current.ProjectionBlackoutFadeSeconds;
            // Rounded to tenths and clamped to 0.1–5 s, so 0.04 rounds to 0.0 and becomes 0.1;
            // unlike the calibration values, it is not pushed to the canvases.
            set { value = Math.Clamp(Math.Round(value, 1), 0.1, 5.0); if (Math.Abs(_settingsManager.Current.ProjectionBlackoutFadeSeconds - value) > 0.01) { _settingsManager.Current.ProjectionBlackoutFadeSeconds = value; _settingsManager.Save(); OnPropertyChanged(nameof(BlackoutFadeSeconds)); } }
        }

        public bool BlackoutOnStopAllEsc
        {
            get => _settingsManager.Current.BlackoutOnStopAllEsc;
            set
            {
                // Persisted and notified only when the flag really changes.
                if (_settingsManager.Current.BlackoutOnStopAllEsc != value)
                {
                    _settingsManager.Current.BlackoutOnStopAllEsc = value;
                    _settingsManager.Save();
                    OnPropertyChanged(nameof(BlackoutOnStopAllEsc));
                }
            }
        }

        private bool _isFuayeProjectionEnabled;
        /// <summary>
        /// _isFuayeProjectionEnabled is the requested state, while _isFuayeCurrentlyShowingOnStage
        /// is what the toggle button and the idle checks read.
        /// </summary>
        private bool _isFuayeCurrentlyShowingOnStage;
        public bool IsFuayeProjectionEnabled
        {
            get => _isFuayeProjectionEnabled;
            set
            {
                // Returns early only when both the request and the actual stage state already
                // match, so setting true while enabled but not showing calls start again.
                if (_isFuayeProjectionEnabled == value && _isFuayeCurrentlyShowingOnStage == value) return;
                _isFuayeProjectionEnabled = value;
                OnPropertyChanged(nameof(IsFuayeProjectionEnabled));
                OnPropertyChanged(nameof(FuayeLiveToggleButtonText));
                OnPropertyChanged(nameof(FuayeLiveToggleBg));
                OnPropertyChanged(nameof(FuayeLiveToggleFg));
                OnPropertyChanged(nameof(FuayeLiveToggleBorder));

                // Start or stop runs after the notifications are raised, and OnProjectDataMutated
                // fires for every call that passes the guard.
                if (value)
                {
                    StartFuayeProjectionOnStage();
                }
                else
                {
                    StopFuayeProjectionFromStage();
                }

                OnProjectDataMutated?.Invoke();
            }
        }

        /// <summary>
        /// The button text follows the actual on-stage state, not the requested flag, so the label
        /// shows what the audience sees.
        /// </summary>
        public string FuayeLiveToggleButtonText => !_isFuayeCurrentlyShowingOnStage 
            ? (LocalizationService.Instance.IsEnglish ? "▶ Project Foyer Screen Now" : "▶ Fuaye Perdesini Şimdi Yansıt") 
            : (LocalizationService.Instance.IsEnglish ? "🟢 Foyer Screen LIVE (Stop)" : "🟢 Fuaye Perdesi YAYINDA (Kapat)");
        
        public string FuayeLiveToggleBg => !_isFuayeCurrentlyShowingOnStage ? "#2B2010" : "#153624";
        public string FuayeLiveToggleFg => !_isFuayeCurrentlyShowingOnStage ? "#FF9F0A" : "#30D158";
        public string FuayeLiveToggleBorder => !_isFuayeCurrentlyShowingOnStage ? "#8A5A19" : "#30D158";

        public bool ShowFuayeWelcomeText
        {
            get => _showFuayeWelcomeText;
            // Overlay, preview and project mutation hook run only when SetProperty reports a
            // change.
            set { if (SetProperty(ref _showFuayeWelcomeText, value)) { RefreshFuayeOverlayOnCanvases(); RefreshFuayePreviewBindings(); OnProjectDataMutated?.Invoke(); } }
        }

        public string FuayeWelcomeTitle
        {
            get => _fuayeWelcomeTitle;
            // Null is stored as an empty string; the edited flag is set before the comparison, so
            // even a same-value assignment counts as edited.
            set { _hasUserEditedFuayeTitle = true; if (SetProperty(ref _fuayeWelcomeTitle, value ?? string.Empty)) { RefreshFuayeOverlayOnCanvases(); RefreshFuayePreviewBindings(); OnProjectDataMutated?.Invoke(); } }
        }

        public string FuayeWelcomeSubtitle
        {
            get => _fuayeWelcomeSubtitle;
            set { if (SetProperty(ref _fuayeWelcomeSubtitle, value ?? string.Empty)) { RefreshFuayeOverlayOnCanvases(); RefreshFuayePreviewBindings(); OnProjectDataMutated?.Invoke(); } }
        }

        public bool ShowFuayeCountdown
        {
            get => _showFuayeCountdown;
            set { if (SetProperty(ref _showFuayeCountdown, value)) { RefreshFuayeOverlayOnCanvases(); RefreshFuayePreviewBindings(); OnProjectDataMutated?.Invoke(); } }
        }

        public string FuayeOverlayPosition
        {
            get => _fuayeOverlayPosition;
            set
            {
                // Any unrecognized value, including null, maps to "Center"; example: "TopLeft" is
                // stored as "Center".
                var normalized = value switch
                {
                    "TopCenter" => "TopCenter",
                    "BottomCenter" => "BottomCenter",
                    "BottomLeft" => "BottomLeft",
                    "BottomRight" => "BottomRight",
                    _ => "Center"
                };
                // On change, all five position flags are re-raised so exactly one reads true in
                // the view.
                if (SetProperty(ref _fuayeOverlayPosition, normalized))
                {
                    OnPropertyChanged(nameof(IsFuayePosCenter));
                    OnPropertyChanged(nameof(IsFuayePosTop));
                    OnPropertyChanged(nameof(IsFuayePosBottom));
                    OnPropertyChanged(nameof(IsFuayePosBottomLeft));
                    OnPropertyChanged(nameof(IsFuayePosBottomRight));
                    RefreshFuayeOverlayOnCanvases();
                    RefreshFuayePreviewBindings();
                    OnProjectDataMutated?.Invoke();
                }
            }
        }

        public bool IsFuayePosCenter => _fuayeOverlayPosition == "Center";
        public bool IsFuayePosTop => _fuayeOverlayPosition == "TopCenter";
        public bool IsFuayePosBottom => _fuayeOverlayPosition == "BottomCenter";
        public bool IsFuayePosBottomLeft => _fuayeOverlayPosition == "BottomLeft";
        public bool IsFuayePosBottomRight => _fuayeOverlayPosition == "BottomRight";

        // Horizontal alignment mapping for the WPF preview display
        public System.Windows.HorizontalAlignment FuayePreviewHorizontalAlignment
        {
            get
            {
                // Only the two bottom corners align left or right; the centered top and bottom
                // positions share Center with the default.
                return _fuayeOverlayPosition switch
                {
                    "BottomLeft" => System.Windows.HorizontalAlignment.Left,
                    "BottomRight" => System.Windows.HorizontalAlignment.Right,
                    _ => System.Windows.HorizontalAlignment.Center
                };
            }
        }

        private static bool CanUseUiDispatcher
        {
            get
            {
                var app = Application.Current;
                // Returns false when there is no application, or its dispatcher has started or
                // finished shutting down; the property pattern also covers a null
                // Application.Current.
                if (app?.Dispatcher is not { } d || d.HasShutdownStarted || d.HasShutdownFinished)
                    return false;

                // Otherwise true only when called on the dispatcher's own thread.
                return d.CheckAccess();
            }
        }
    }
}
