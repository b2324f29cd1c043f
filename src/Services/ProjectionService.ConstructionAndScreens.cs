/*
 * Builds the projection service: it wires every UI command to its handler and keeps the list of
 * connected screens, with each screen's projection role, in step with the monitors actually
 * attached. The constructor creates the commands, fills Screens once and then, when a UI
 * dispatcher is present, watches for monitor changes in two ways: the system display-settings
 * event and a two-second polling timer. Both compare or react to a topology signature string,
 * which RefreshConnectedScreens records so that its own refresh is not seen as a change. Screen
 * roles come from the disabled and enabled device-key lists in settings, and a user's role change
 * writes those lists back and saves them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using LordeVio.Models;
using LordeVio.Settings;
using LordeVio.Themes.Templates.Projection;
using LordeVio.ViewModels;

namespace LordeVio.Services;

public sealed partial class ProjectionService : ObservableObject, IDisposable
{
    /// <summary>
    /// Signature of the monitor set seen by the last refresh; the polling timer compares each new
    /// signature against it with an ordinal comparison.
    /// </summary>
    private string _lastMonitorTopologySignature = string.Empty;

    private readonly CancellationTokenSource _disposeCts = new();
    private string _endingSoonBadgeText = string.Empty;
    private bool _liveVideoMuted = true;
    private string _cuedStartInputText = "00:00";
    /// <summary>
    /// Holds -1 before any foyer slide index has been set, one below the first valid index of 0.
    /// </summary>
    private int _currentFuayeSlideIndex = -1;
    private string _latestFuayeCountdownClock = string.Empty;
    private string _searchText = string.Empty;
    private string _liveStageStatusText = "⬛ Perde Hazır (Siyah)";
    private string _liveMediaTimeText = string.Empty;
    private string _editTitle = string.Empty;
    private string _editCueNote = string.Empty;
    private string _editTransitionType = "Crossfade";
    private string _editFadeSecondsText = "1.2";
    private string _editFitMode = "Uniform";
    private string _editStartTimeText = "0:00";
    private string _editEndTimeText = string.Empty;
    private string _editAudioFadeInText = "0.5";
    private bool _showFuayeWelcomeText = true;
    private string _fuayeWelcomeTitle = string.Empty;
    private string _fuayeWelcomeSubtitle = "Lütfen cep telefonlarınızı sessize alınız • İyi seyirler dileriz";
    private bool _showFuayeCountdown = true;
    private string _fuayeOverlayPosition = "Center";
    private double _fuayeSlideDurationSeconds = 8;
    private bool _fuayeVideoMuted = true;

    public ObservableCollection<ProjectionMediaItem> Items { get; } = [];
    public ObservableCollection<ProjectionMediaItem> FilteredItems { get; } = [];
    public ObservableCollection<DisplayScreenItem> Screens { get; } = [];
    public ObservableCollection<FuayeProjectionSlideItem> FuayeSlides { get; } = [];

    /// <summary>
    /// The stage-lock check is a delegate, so it is read afresh on each call rather than captured
    /// once.
    /// </summary>
    public ProjectionService(
        SettingsManager settingsManager,
        IDialogService dialogService,
        Action<string, ToastType> showToast,
        Func<bool> isStageLockedFunc)
    {
        _settingsManager = settingsManager;
        _dialogService = dialogService;
        _showToast = showToast;
        _isStageLockedFunc = isStageLockedFunc;
        SelectProjectionTabCommand = new RelayCommand(() => OnProjectionTabRequested?.Invoke());
        ToggleStageOutputCommand = new RelayCommand(ToggleStageOutput);
        ToggleMiniMonitorCommand = new RelayCommand(ToggleMiniMonitor);
        ToggleBlackoutCommand = new RelayCommand(ToggleBlackout);
        ClearStageVisualCommand = new RelayCommand(() => ClearStageVisual(true));

        // Tab index 0 is the general settings page; the foyer command below opens the same modal
        // on index 2 instead.
        OpenSettingsModalCommand = new RelayCommand(() =>
        {
            SelectedSettingsTabIndex = 0;
            IsSettingsModalOpen = true;
        });
        OpenFuayeSettingsModalCommand = new RelayCommand(() =>
        {
            SelectedSettingsTabIndex = 2;
            IsSettingsModalOpen = true;
        });
        ToggleFuayeProjectionCommand = new RelayCommand(() => IsFuayeProjectionEnabled = !IsFuayeProjectionEnabled);
        CloseSettingsModalCommand = new RelayCommand(() => IsSettingsModalOpen = false);
        // A parameter that does not parse as an integer, or is null, leaves the selected tab as it
        // was.
        SelectSettingsTabCommand = new RelayCommand(p => { if (int.TryParse(p?.ToString(), out int idx)) SelectedSettingsTabIndex = idx; });
        RefreshScreensCommand = new RelayCommand(RefreshConnectedScreens);
        IdentifyScreensCommand = new RelayCommand(ShowIdentifyOverlays);
        ResetCalibrationCommand = new RelayCommand(ResetCalibration);
        BrowseDefaultStageIdleMediaCommand = new RelayCommand(BrowseDefaultStageIdleMedia);
        ResetDefaultStageIdleMediaCommand = new RelayCommand(() =>
        {
            DefaultStageIdleMediaPath = string.Empty;
            _showToast.Invoke("⬛ Varsayılan perde açılış görüntüsü Siyah Ekran olarak ayarlandı.", ToastType.Info);
        });
        BrowseCustomBlackoutImageCommand = new RelayCommand(BrowseCustomBlackoutImage);
        ResetCustomBlackoutImageCommand = new RelayCommand(() =>
        {
            CustomBlackoutImagePath = string.Empty;
            _showToast.Invoke("⬛ Perde Karartma [B] görüntüsü Zifiri Siyah olarak ayarlandı.", ToastType.Info);
        });
        TransportPlayCommand = new RelayCommand(PlayOrResumeTransport);
        TransportPauseCommand = new RelayCommand(TogglePauseLiveStageVideo);
        TransportStopCommand = new RelayCommand(() => ClearStageVisual(true));
        TransportStepBackCommand = new RelayCommand(() => StepTransportSeconds(-5));
        TransportStepForwardCommand = new RelayCommand(() => StepTransportSeconds(5));
        ApplyTypedStartOrSeekCommand = new RelayCommand(ApplyTypedStartOrSeek);

        AddMediaFilesCommand = new AsyncRelayCommand(BrowseAndAddMediaFilesAsync);
        ClearAllItemsCommand = new RelayCommand(ClearAllItems);

        TriggerStageItemCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) TriggerOrClearStageItem(it); });
        SafePreviewItemCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) ToggleSafePreview(it); });
        CloseSafePreviewCommand = new RelayCommand(StopSafePreview);

        OpenItemEditModalCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) OpenItemEditModal(it); });
        SaveItemEditModalCommand = new RelayCommand(SaveItemEditModal);
        CloseItemEditModalCommand = new RelayCommand(() => IsItemEditModalOpen = false);

        OptimizeItemCommand = new AsyncRelayCommand(async p =>
        {
            if (p is ProjectionMediaItem it)
            {
                await OptimizeVideoItemForStageAsync(it, false);
            }
        });
        OptimizeEditingVideoCommand = new AsyncRelayCommand(async () =>
        {
            if (_editingItem is not null)
            {
                await OptimizeVideoItemForStageAsync(_editingItem, false);
            }
        });

        // A null parameter falls back to the same defaults that the edit fields start with.
        SetEditTransitionCommand = new RelayCommand(p => EditTransitionType = p?.ToString() ?? "Crossfade");
        SetEditFitModeCommand = new RelayCommand(p => EditFitMode = p?.ToString() ?? "Uniform");
        SetEditAudioModeCommand = new RelayCommand(p => { if (Enum.TryParse(p?.ToString(), true, out ProjectionAudioMode res)) EditAudioMode = res; });
        SetEditInteractionCommand = new RelayCommand(p => { if (Enum.TryParse(p?.ToString(), true, out ProjectionStageAudioInteraction res)) EditStageInteraction = res; });
        SetEditEndBehaviorCommand = new RelayCommand(p => { if (Enum.TryParse(p?.ToString(), true, out ProjectionEndBehavior res)) EditEndBehavior = res; });

        // The parameter is a tuple of the item and the mode name; the name is parsed
        // case-insensitively, and an unknown name changes nothing.
        QuickSetAudioModeCommand = new RelayCommand(p =>
        {
            if (p is Tuple<ProjectionMediaItem, string> t && Enum.TryParse(t.Item2, true, out ProjectionAudioMode mode))
            {
                t.Item1.AudioMode = mode;
                // The volume follows the mode as in the edit dialog, so a fresh item (volume 0) set
                // to low or full is heard.
                t.Item1.Volume = mode switch { ProjectionAudioMode.BackgroundLow when t.Item1.Volume < 0.02f || t.Item1.Volume > 0.8f => 0.25f, ProjectionAudioMode.FullVolume when t.Item1.Volume < 0.5f => 1f, _ => t.Item1.Volume };
                OnProjectDataMutated?.Invoke();
            }
        });
        QuickSetInteractionCommand = new RelayCommand(p =>
        {
            if (p is Tuple<ProjectionMediaItem, string> t && Enum.TryParse(t.Item2, true, out ProjectionStageAudioInteraction mode))
            {
                t.Item1.StageAudioInteraction = mode;
                OnProjectDataMutated?.Invoke();
            }
        });

        QuickToggleLoopCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) { it.Loop = !it.Loop; OnProjectDataMutated?.Invoke(); } });
        QuickSetFitModeCommand = new RelayCommand(p => { if (p is Tuple<ProjectionMediaItem, string> t) { t.Item1.FitMode = t.Item2; OnProjectDataMutated?.Invoke(); } });

        ToggleItemPlayedCommand = new RelayCommand(p =>
        {
            if (p is ProjectionMediaItem it)
            {
                it.IsPlayed = !it.IsPlayed;
                // HasAnyPlayedItems is derived from the items, so it has to be raised by hand
                // whenever a played mark changes.
                OnPropertyChanged(nameof(HasAnyPlayedItems));
                OnProjectDataMutated?.Invoke();
            }
        });
        // Notifications, the mutation callback and the toast all run only if at least one mark was
        // actually cleared, so resetting an already clean list stays silent.
        ResetPlayedMarksCommand = new RelayCommand(() =>
        {
            bool changed = false;
            foreach (var it in Items)
            {
                if (it.IsPlayed)
                {
                    it.IsPlayed = false;
                    changed = true;
                }
            }
            if (changed)
            {
                OnPropertyChanged(nameof(HasAnyPlayedItems));
                OnProjectDataMutated?.Invoke();
                _showToast.Invoke("↺ Projeksiyon oynatıldı (✓) tik işaretleri sıfırlandı.", ToastType.Info);
            }
        });
        DuplicateItemCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) DuplicateItem(it); });
        MoveItemUpCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) MoveItem(it, -1); });
        MoveItemDownCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) MoveItem(it, 1); });
        OpenItemFileLocationCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) OpenFileInExplorer(it.FilePath); });
        DeleteItemCommand = new RelayCommand(p => { if (p is ProjectionMediaItem it) RemoveItem(it); });

        AddFuayeSlidesCommand = new AsyncRelayCommand(BrowseAndAddFuayeSlidesAsync);
        RemoveFuayeSlideCommand = new RelayCommand(p => { if (p is FuayeProjectionSlideItem it) RemoveFuayeSlide(it); });
        ClearFuayeSlidesCommand = new RelayCommand(ClearFuayeSlides);
        SetFuayeOverlayPositionCommand = new RelayCommand(p => FuayeOverlayPosition = p?.ToString() ?? "Center");

        // Screens are filled before the watchers start, so the first timer tick already has a
        // signature to compare against.
        RefreshConnectedScreens();

        // Without a UI dispatcher, as in tests, no display event is subscribed, no timer runs and
        // no stage host is created.
        if (CanUseUiDispatcher)
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            // The timer polls for topology changes every two seconds, alongside the system
            // display-settings event.
            _monitorTopologyWatchTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            _monitorTopologyWatchTimer.Tick += (_, _) => CheckMonitorTopologyChangedOnTimer();
            _monitorTopologyWatchTimer.Start();
            EnsureStageHost();
        }
    }

    /// <summary>
    /// Single-file picker; a cancelled dialog, a blank path or a file that no longer exists returns
    /// without changing the setting or showing a toast.
    /// </summary>
    private void BrowseDefaultStageIdleMedia()
    {
        string[]? paths = _dialogService.ShowOpenFileDialog(
            "Varsayılan Perde Açılış / Bekleme Görüntüsü (Fotoğraf veya Video) Seçin",
            "Görsel & Video Dosyaları (*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Görseller (*.jpg;*.jpeg;*.png;*.webp;*.bmp)|*.jpg;*.jpeg;*.png;*.webp;*.bmp|Videolar (*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Tüm Dosyalar (*.*)|*.*", false);
        if (paths is not { Length: > 0 } || string.IsNullOrWhiteSpace(paths[0]) || !File.Exists(paths[0]))
        {
            return;
        }

        DefaultStageIdleMediaPath = paths[0];
        _showToast.Invoke($"🖼 Varsayılan perde görüntüsü tanımlandı: {Path.GetFileName(paths[0])}", ToastType.Success);
    }

    /// <summary>
    /// Same picker flow as above, but video files are rejected with a warning, because blackout
    /// accepts only a still image.
    /// </summary>
    private void BrowseCustomBlackoutImage()
    {
        string[]? paths = _dialogService.ShowOpenFileDialog(
            "Perde Karartma [B] İçin Sabit Görsel Seçin",
            "Sabit Görseller (*.png;*.jpg;*.jpeg;*.webp;*.bmp)|*.png;*.jpg;*.jpeg;*.webp;*.bmp|Tüm Dosyalar (*.*)|*.*", false);
        if (paths is not { Length: > 0 } || string.IsNullOrWhiteSpace(paths[0]) || !File.Exists(paths[0]))
        {
            return;
        }

        if (ProjectionMediaHelper.IsVideoFile(paths[0]))
        {
            _showToast.Invoke("⚠ Perde Karartma [B] için yalnızca sabit bir görsel (PNG, JPG, WEBP) seçilebilir.", ToastType.Warning);
            return;
        }

        CustomBlackoutImagePath = paths[0];
        _showToast.Invoke($"⬛ Perde Karartma [B] görseli tanımlandı: {Path.GetFileName(paths[0])}", ToastType.Success);
    }

    /// <summary>
    /// Refused with a warning while the stage is locked; otherwise it sets the mode, reports the
    /// mutation and echoes the item's badge summary in a toast.
    /// </summary>
    public void SetItemQuickAudioMode(ProjectionMediaItem item, ProjectionAudioMode mode)
    {
        if (_isStageLockedFunc.Invoke())
        {
            _showToast.Invoke("🔒 Sahne Kilidi açık! Düzenleme engellendi.", ToastType.Warning);
            return;
        }

        item.AudioMode = mode;
        OnProjectDataMutated?.Invoke();
        _showToast.Invoke($"🔊 \"{item.Title}\" ses modu güncellendi: {item.SummaryBadgesText}", ToastType.Info);
    }

    /// <summary>
    /// Same lock check and flow as the audio-mode setter, for the stage-audio interaction.
    /// </summary>
    public void SetItemQuickInteraction(ProjectionMediaItem item, ProjectionStageAudioInteraction interaction)
    {
        if (_isStageLockedFunc.Invoke())
        {
            _showToast.Invoke("🔒 Sahne Kilidi açık! Düzenleme engellendi.", ToastType.Warning);
            return;
        }

        item.StageAudioInteraction = interaction;
        OnProjectDataMutated?.Invoke();
        _showToast.Invoke($"🎬 \"{item.Title}\" sahne müziği davranışı güncellendi.", ToastType.Info);
    }

    /// <summary>
    /// Replaces the monitor source and refreshes at once, so Screens reflects the injected
    /// snapshots straight away.
    /// </summary>
    public void SetMonitorEnumeratorForTesting(Func<List<DisplayMonitorService.MonitorSnapshot>> customEnumerator)
    {
        _monitorEnumeratorOverride = customEnumerator;
        RefreshConnectedScreens();
    }

    /// <summary>
    /// All monitor queries go through here so that the testing override also covers the polling
    /// timer.
    /// </summary>
    private List<DisplayMonitorService.MonitorSnapshot> QueryMonitorSnapshots()
    {
        if (_monitorEnumeratorOverride != null)
        {
            return _monitorEnumeratorOverride();
        }
        return DisplayMonitorService.EnumerateMonitors();
    }

    /// <summary>
    /// Joins one entry per monitor in enumeration order, for example
    /// "A:True:0,0,1920x1080|B:False:1920,0,1280x720"; a change in key, primary flag, position,
    /// size, count or order changes the string.
    /// </summary>
    private static string BuildTopologySignature(IReadOnlyList<DisplayMonitorService.MonitorSnapshot> snaps)
    {
        return string.Join("|", snaps.Select(s => $"{s.DeviceKey}:{s.IsPrimary}:{s.LeftPx},{s.TopPx},{s.WidthPx}x{s.HeightPx}"));
    }

    /// <summary>
    /// Rebuilds Screens from scratch from the current snapshots and gives each one a role from the
    /// saved key lists. The flag makes a nested call return at once, and also blocks role-change
    /// callbacks fired while items are being set up.
    /// </summary>
    public void RefreshConnectedScreens()
    {
        if (_isRefreshingScreens)
        {
            return;
        }

        _isRefreshingScreens = true;
        try
        {
            List<DisplayMonitorService.MonitorSnapshot> snaps = QueryMonitorSnapshots();
            // Recording the signature here keeps the timer from treating this refresh's own result
            // as a new change.
            _lastMonitorTopologySignature = BuildTopologySignature(snaps);

            // Device keys are matched case-insensitively; a missing list in settings counts as
            // empty.
            var disabledKeys = new HashSet<string>(_settingsManager.Current.DisabledProjectionDisplayKeys ?? [], StringComparer.OrdinalIgnoreCase);
            var enabledKeys = new HashSet<string>(_settingsManager.Current.EnabledProjectionDisplayKeys ?? [], StringComparer.OrdinalIgnoreCase);

            // True only if some extra (non-primary) monitor that is connected now is saved as
            // enabled and not disabled; saved keys for monitors that are gone do not count.
            bool hasHealthyExtraSaved = snaps.Any(x => !x.IsPrimary && !disabledKeys.Contains(x.DeviceKey) && enabledKeys.Contains(x.DeviceKey));

            Screens.Clear();
            foreach (DisplayMonitorService.MonitorSnapshot snap in snaps)
            {
                var item = new DisplayScreenItem(OnScreenRoleChangedByUser)
                {
                    ScreenNumber = snap.ScreenNumber,
                    DeviceKey = snap.DeviceKey,
                    FriendlyName = snap.FriendlyName,
                    IsPrimary = snap.IsPrimary,
                    LeftPx = snap.LeftPx,
                    TopPx = snap.TopPx,
                    WidthPx = snap.WidthPx,
                    HeightPx = snap.HeightPx
                };

                // The primary monitor, or a lone monitor even if it is not flagged primary, is
                // never disabled and never routed to the stage.
                if (snap.IsPrimary || snaps.Count <= 1)
                {
                    item.InitializeRoleSilently(false, false);
                    Screens.Add(item);
                }
                else
                {
                    bool isKeyDisabled = disabledKeys.Contains(snap.DeviceKey);
                    // If a saved enabled monitor is present, only enabled keys get the stage.
                    // Otherwise the first extra monitor that is not disabled takes it, because the
                    // check looks at items already added. Example: primary, B, C with no saved
                    // keys gives B the stage and not C; with C saved as enabled, only C gets it.
                    bool shouldAutoRouteAudience = !isKeyDisabled && (
                        hasHealthyExtraSaved 
                            ? enabledKeys.Contains(snap.DeviceKey) 
                            : !Screens.Any(s => s.IsSelectedForStage));
                    item.InitializeRoleSilently(isKeyDisabled, shouldAutoRouteAudience);
                    Screens.Add(item);
                }
            }
        }
        finally
        {
            // The flag is cleared even if enumeration throws, so later refreshes and user role
            // changes are not blocked for good.
            _isRefreshingScreens = false;
        }

        // These notifications run only after a real refresh, not when a nested call returns early.
        OnPropertyChanged(nameof(HasExternalMonitor));
        OnPropertyChanged(nameof(ShowSingleScreenPreviewWarning));
        OnPropertyChanged(nameof(SingleScreenPreviewWarningText));
        OnPropertyChanged(nameof(ActiveScreensSummaryText));
    }

    /// <summary>
    /// Callback from each DisplayScreenItem when the user changes its role; it is ignored during a
    /// refresh so that silent setup does not overwrite the saved lists.
    /// </summary>
    private void OnScreenRoleChangedByUser(DisplayScreenItem changed)
    {
        if (_isRefreshingScreens)
        {
            return;
        }

        // Both lists are rebuilt from every screen, not just the one that changed, and the primary
        // is always left out. A screen counts as enabled only if it is selected for the stage and
        // not disabled.
        _settingsManager.Current.DisabledProjectionDisplayKeys = [.. Screens.Where(s => !s.IsPrimary && s.IsDisabled).Select(s => s.DeviceKey)];
        _settingsManager.Current.EnabledProjectionDisplayKeys = [.. Screens.Where(s => !s.IsPrimary && s.IsSelectedForStage && !s.IsDisabled).Select(s => s.DeviceKey)];
        _settingsManager.Save();

        OnPropertyChanged(nameof(ActiveScreensSummaryText));

        // Open stage windows are brought in line with the new roles right away; with output
        // closed, the saved lists are used the next time it opens.
        if (_isStageOutputOpen)
        {
            ReconcileOpenStageWindows();
        }
    }

    /// <summary>
    /// Timer tick: skipped after disposal or while a refresh is running; otherwise any difference
    /// in the signature hands off to the same change handler used by the system event.
    /// </summary>
    private void CheckMonitorTopologyChangedOnTimer()
    {
        if (_disposed || _isRefreshingScreens)
        {
            return;
        }

        List<DisplayMonitorService.MonitorSnapshot> snaps = QueryMonitorSnapshots();
        string currentSignature = BuildTopologySignature(snaps);
        if (!string.Equals(currentSignature, _lastMonitorTopologySignature, StringComparison.Ordinal))
        {
            HandleMonitorTopologyChangeNow();
        }
    }

    /// <summary>
    /// The system display event is not guaranteed to arrive on the UI thread, so the shared handler
    /// is marshalled to it when a dispatcher is available.
    /// </summary>
    private void OnDisplaySettingsChanged(object? sender, EventArgs e)
    {
        MarshalToUiIfAvailable(HandleMonitorTopologyChangeNow);
    }
}
