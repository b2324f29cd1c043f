/*
 * Routes the stage picture either to dedicated stage windows on the chosen non-primary screens or,
 * when no such screen is usable, to the mini preview monitor. Opening, closing, screen hot-plug
 * and immediate cue GO all refresh the screen list and pick targets the same way: selected,
 * non-primary, not disabled, else the first non-primary enabled screen. ReconcileOpenStageWindows
 * places the lazily created stage host on those targets, and EnsureStageHost routes the host's
 * events back onto the UI thread. Shared fields such as _lastActiveStageRequest, the blackout flag
 * and the Fuaye state decide what is replayed on the stage and mirrored in the preview by
 * SyncMiniMonitorToCurrentState. Blackout, calibration and prewarming of the next cue's media push
 * their state to both outputs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using LordeVio.Models;
using LordeVio.Settings;
using LordeVio.Views;

namespace LordeVio.Services;

public sealed partial class ProjectionService : ObservableObject, IDisposable
{
    /// <summary>
    /// Re-decides the output after screens change. The open state, HasExternalMonitor and the stage
    /// position are read before RefreshConnectedScreens, because the refresh rewrites Screens and
    /// HasExternalMonitor, and the old values are what tell a loss from a new connection.
    /// </summary>
    public void HandleMonitorTopologyChangeNow()
    {
        bool wasOpen = _isStageOutputOpen;
        bool hadExternal = HasExternalMonitor;
        // Position of the picture at the moment the screen went away, later used so the preview
        // carries on from there rather than from the cue start.
        double rescueTimeSeconds = wasOpen && _stageHost != null ? _stageHost.CurrentVideoPositionSeconds : 0;

        RefreshConnectedScreens();

        // When screens exist but none is ticked for the stage, the first non-primary enabled one
        // is ticked here, and that choice stays on the screen object for later calls.
        var externals = Screens.Where(s => !s.IsPrimary && s.IsSelectedForStage && !s.IsDisabled).ToList();
        if (externals.Count == 0 && HasExternalMonitor)
        {
            var firstExt = Screens.FirstOrDefault(s => !s.IsPrimary && !s.IsDisabled);
            if (firstExt != null)
            {
                firstExt.IsSelectedForStage = true;
                externals.Add(firstExt);
            }
        }

        // No usable external screen: a stage that was open falls back to the preview. A closed
        // stage needs nothing, so the method just returns.
        if (externals.Count == 0)
        {
            if (wasOpen)
            {
                _stageHost?.HideStageWindows();
                IsStageOutputOpen = false;
                // Setting this flag lets a later reconnect move the picture back to the stage,
                // through the auto-transfer branch below.
                _autoTransferToExternalWhenConnected = true;

                OpenMiniMonitor();

                if (_lastActiveStageRequest != null && CanUseUiDispatcher && _miniMonitorWindow != null)
                {
                    // The preview resumes at the later of the cue start and the captured position.
                    // For example, start 12 s and stage at 47.3 s gives 47.3 s; with no host the
                    // captured value is 0, giving 12 s. Under blackout the preview gets no
                    // standalone playback.
                    _miniMonitorWindow.ShowStageMedia(
                        _lastActiveStageRequest,
                        Math.Max(_lastActiveStageRequest.StartTimeSeconds, rescueTimeSeconds),
                        muteAudio: false,
                        enableStandaloneMonitor: !_isBlackoutActive);
                }

                _showToast("⚠ 2. ekran bağlantısı kesildi — Görüntü otomatik olarak Önizleme Monitörüne alındı.", ToastType.Warning);
            }
            return;
        }

        // Perdeyi yenile
        if (wasOpen)
        {
            // Stage already open: the window set is matched to the current screen selection, which
            // may have grown or shrunk.
            ReconcileOpenStageWindows();
        }
        else if (!hadExternal && (_autoTransferToExternalWhenConnected || _isMiniMonitorOpen || _activeStageItem != null || _activeVisualOwnerCue != null || _isFuayeCurrentlyShowingOnStage))
        {
            // Only a change from no external screen to some external screen triggers an automatic
            // transfer, and only when something is pending or showing. The resume point comes from
            // the preview's live playback if it is open, else from the last request's start.
            double rescueTime = _miniMonitorWindow != null && _isMiniMonitorOpen
                ? _miniMonitorWindow.GetLivePlaybackSeconds()
                : _lastActiveStageRequest?.StartTimeSeconds ?? 0;

            // Cleared first so this transfer happens once per disconnect.
            _autoTransferToExternalWhenConnected = false;
            IsStageOutputOpen = true;

            if (CanUseUiDispatcher)
            {
                ReconcileOpenStageWindows();

                if (_isFuayeCurrentlyShowingOnStage)
                {
                    ShowCurrentFuayeSlideOnCanvases();
                    RefreshFuayeOverlayOnCanvases();
                }
                else if (_lastActiveStageRequest != null &&
                         File.Exists(_lastActiveStageRequest.FilePath))
                {
                    // A with-copy keeps _lastActiveStageRequest unchanged. Cut with zero fade puts
                    // the picture up at once at the resume point instead of fading in from black.
                    var resumedRequest = _lastActiveStageRequest with
                    {
                        StartTimeSeconds = Math.Max(_lastActiveStageRequest.StartTimeSeconds, rescueTime),
                        TransitionType = "Cut",
                        FadeSeconds = 0.0
                    };

                    // The preview is resynced afterwards so it mirrors the stage muted, as the
                    // stage now carries the audio.
                    EnsureStageHost().PlayStageVisual(resumedRequest, _isBlackoutActive);
                    SyncMiniMonitorToCurrentState();
                }
                else
                {
                    // Nothing to resume, so the idle visual (or an empty stage) goes up.
                    ApplyIdleStageVisualToCanvases(false);
                }
            }

            // externals has at least one entry here, since the zero case returned above.
            _showToast(
                $"🔌 2. ekran algılandı — Görüntü otomatik olarak Sahne Perdesine ({externals[0].FriendlyName}) aktarıldı!",
                ToastType.Success);
        }
    }

    /// <summary>
    /// Shows screen-number overlays on every screen. It does nothing without a WPF application and
    /// is refused while the stage lock is on, because the overlays would land on the projected
    /// screens.
    /// </summary>
    private void ShowIdentifyOverlays()
    {
        if (Application.Current == null)
        {
            return;
        }

        if (_isStageLockedFunc())
        {
            _showToast("🔒 Canlı Sahne Kilidi açıkken ekran numaraları sahneye yansıtılmaz.", ToastType.Warning);
            return;
        }

        RefreshConnectedScreens();
        DisplayMonitorService.ShowScreenIdentifyOverlays(Screens);
    }

    /// <summary>
    /// Creates the stage host on first use only, so its four event subscriptions are attached
    /// exactly once. Later calls return the same instance even after HideStageWindows.
    /// </summary>
    private DedicatedStageHost EnsureStageHost()
    {
        if (_stageHost != null)
        {
            return _stageHost;
        }

        _stageHost = new DedicatedStageHost();

        // Completion handling and prewarming of the next candidate run together on the UI thread,
        // in that order, so the prewarm sees the state left by completion.
        _stageHost.ActiveMediaCompleted += (_, _) =>
        {
            MarshalToUiIfAvailable(() =>
            {
                HandleActiveStageMediaCompleted();
                PrewarmNextAutoCandidate();
            });
        };

        _stageHost.FuayeVideoEnded += (_, _) =>
        {
            MarshalToUiIfAvailable(AdvanceToNextFuayeSlide);
        };

        // Item1 and Item2 are position and duration. The live timing is only updated for non-idle
        // media when Item3 is true and the duration exceeds 0.1 s; otherwise the time text is
        // blanked unless a live video owns the stage.
        _stageHost.PlaybackPositionUpdated += (_, info) =>
        {
            MarshalToUiIfAvailable(() =>
            {
                if (!_isShowingIdleMediaOnStage && info.Item3 && info.Item2.TotalSeconds > 0.1)
                {
                    UpdateLiveVideoTiming(info.Item1.TotalSeconds, info.Item2.TotalSeconds);
                }
                else if (!IsLiveVideoOnStage)
                {
                    LiveMediaTimeText = string.Empty;
                }
            });
        };

        _stageHost.StageMediaDecodeFailed += (_, info) =>
        {
            MarshalToUiIfAvailable(() =>
            {
                // The async failure handler is started and not awaited, so the event thread is
                // never held.
                _ = HandleStageDecodeFailureAsync(info.Item1);
            });
        };

        // A new host starts with the current blackout image and calibration, since it was not
        // there when those settings were last pushed.
        _stageHost.SetCustomBlackoutImage(CustomBlackoutImagePath);
        PushCalibrationToCanvases();
        return _stageHost;
    }

    /// <summary>
    /// Runs the action inline when there is no dispatcher or it is shutting down, so handlers still
    /// run during exit. It also runs inline when already on the UI thread, which keeps the call
    /// order. From other threads it is queued with BeginInvoke and not waited on.
    /// </summary>
    private static void MarshalToUiIfAvailable(System.Action action)
    {
        Dispatcher? dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
        {
            action();
            return;
        }

        if (dispatcher.CheckAccess())
        {
            action();
            return;
        }

        dispatcher.BeginInvoke(action);
    }

    /// <summary>
    /// Closing is refused while the stage lock is on; opening is always allowed.
    /// </summary>
    public void ToggleStageOutput()
    {
        if (_isStageOutputOpen)
        {
            if (_isStageLockedFunc())
            {
                _showToast("🔒 Sahne Kilidi açıkken Sahne Perdesi kapatılamaz! Karartmak için [B] kullanın.", ToastType.Warning);
                return;
            }

            CloseStageOutput();
        }
        else
        {
            OpenStageOutput();
        }
    }

    public void OpenStageOutput()
    {
        OpenStageOutputInternal(silentToast: false);

        // Closing emptied the stage host (HideStageWindows), so what still owns the stage goes
        // back on it: the foyer screen, or the live picture as a cut where it is now.
        if (!_isStageOutputOpen || !CanUseUiDispatcher) return;
        if (_isFuayeCurrentlyShowingOnStage)
        {
            ShowCurrentFuayeSlideOnCanvases();
            RefreshFuayeOverlayOnCanvases();
        }
        else if (_lastActiveStageRequest != null && File.Exists(_lastActiveStageRequest.FilePath))
        {
            // Resume point is the later of the cue start and the live position, e.g. start 10 s
            // with live video at 63 s resumes at 63 s; without live video it restarts at 10 s.
            double resumeAt = Math.Max(_lastActiveStageRequest.StartTimeSeconds, IsLiveVideoOnStage ? _liveVideoPositionSec : 0);
            EnsureStageHost().PlayStageVisual(_lastActiveStageRequest with { StartTimeSeconds = resumeAt, TransitionType = "Cut", FadeSeconds = 0.0 }, _isLiveVideoPaused);
            SyncMiniMonitorToCurrentState();
        }
    }

    /// <summary>
    /// Shared by the public open, which shows toasts, and by PrepareForImmediateCueGoAsync, which
    /// passes silentToast so a GO does not raise a message. Unlike the topology handler, the
    /// fallback screen is picked whenever none is selected.
    /// </summary>
    private void OpenStageOutputInternal(bool silentToast)
    {
        RefreshConnectedScreens();

        var externals = Screens.Where(s => !s.IsPrimary && s.IsSelectedForStage && !s.IsDisabled).ToList();
        if (externals.Count == 0)
        {
            var firstExt = Screens.FirstOrDefault(s => !s.IsPrimary && !s.IsDisabled);
            if (firstExt != null)
            {
                firstExt.IsSelectedForStage = true;
                externals.Add(firstExt);
            }
        }

        // No screen for the stage: the preview takes over, and the auto-transfer flag makes
        // HandleMonitorTopologyChangeNow move the picture out once a screen is plugged in.
        if (externals.Count == 0)
        {
            IsStageOutputOpen = false;
            _autoTransferToExternalWhenConnected = true;
            OpenMiniMonitor();

            // The idle visual is only applied when no stage item, visual owner cue or Fuaye
            // display owns the output, so an ongoing picture is not replaced.
            if (_activeStageItem == null && _activeVisualOwnerCue == null && !_isFuayeCurrentlyShowingOnStage)
            {
                ApplyIdleStageVisualToCanvases(false);
            }

            if (!silentToast)
            {
                _showToast("⚠ 2. ekran algılanmadı — Önizleme ekranında gösteriliyor (2. ekran takıldığında otomatik aktarılır).", ToastType.Info);
            }

            PrewarmNextAutoCandidate();
            return;
        }

        _autoTransferToExternalWhenConnected = false;
        IsStageOutputOpen = true;

        // Without a UI dispatcher only the open state is recorded; no windows are created.
        if (!CanUseUiDispatcher)
        {
            return;
        }

        ReconcileOpenStageWindows();

        if (_activeStageItem == null && _activeVisualOwnerCue == null && !_isFuayeCurrentlyShowingOnStage)
        {
            ApplyIdleStageVisualToCanvases(false);
        }

        PrewarmNextAutoCandidate();

        if (!silentToast)
        {
            // Lists every target, e.g. screens 2 and 3 give "Ekran 2 + Ekran 3".
            _showToast($"📽️ Sahne Perdesi aktif edildi ({string.Join(" + ", externals.Select(t => $"Ekran {t.ScreenNumber}"))})!", ToastType.Success);
        }
    }

    /// <summary>
    /// A manual close clears the auto-transfer flag so a reconnect does not reopen the stage. The
    /// host is hidden, not disposed, and the preview is resynced so it becomes the unmuted
    /// standalone output.
    /// </summary>
    public void CloseStageOutput()
    {
        _autoTransferToExternalWhenConnected = false;
        _stageHost?.HideStageWindows();
        IsStageOutputOpen = false;

        if (_miniMonitorWindow != null && _isMiniMonitorOpen)
        {
            SyncMiniMonitorToCurrentState();
        }
    }

    /// <summary>
    /// Rebuilds the stage window set from the selected screens' device keys and pixel bounds. An
    /// empty selection closes the stage instead. After the windows are shown, activation goes back
    /// to the main window.
    /// </summary>
    private void ReconcileOpenStageWindows()
    {
        if (!CanUseUiDispatcher)
        {
            return;
        }

        var externals = Screens.Where(s => !s.IsPrimary && s.IsSelectedForStage && !s.IsDisabled).ToList();
        if (externals.Count == 0)
        {
            CloseStageOutput();
            return;
        }

        var stageHost = EnsureStageHost();
        var targets = externals.Select(s => new StageMonitorTarget(s.DeviceKey, s.LeftPx, s.TopPx, s.WidthPx, s.HeightPx)).ToList();
        stageHost.ShowOnMonitors(targets);

        if (_miniMonitorWindow != null && _isMiniMonitorOpen)
        {
            SyncMiniMonitorToCurrentState();
        }

        Application.Current?.MainWindow?.Activate();
    }

    /// <summary>
    /// Returns null when no default idle media is configured. Otherwise it builds a request for the
    /// idle file, using a 0.7 s crossfade or a cut, Uniform fit and HoldOnScreen at the end.
    /// </summary>
    private StagePlaybackRequest? CreateIdleStagePlaybackRequest(bool smoothFade)
    {
        if (!HasDefaultStageIdleMedia)
        {
            return null;
        }

        return new StagePlaybackRequest(
            DefaultStageIdleMediaPath,
            smoothFade ? "Crossfade" : "Cut",
            smoothFade ? 0.7 : 0.0,
            true,
            "Uniform",
            0.0,
            0.0,
            0f,
            0.0,
            ProjectionEndBehavior.HoldOnScreen);
    }

    /// <summary>
    /// Resets all live transport state first, so timing text and ending-soon badges clear even when
    /// there is no idle media. Idle media then plays on the stage only if it is open, and in the
    /// preview muted and without standalone playback.
    /// </summary>
    private void ApplyIdleStageVisualToCanvases(bool smoothFade)
    {
        _lastActiveStageRequest = null;
        _isLiveVideoPlaying = false;
        _isLiveVideoPaused = false;
        _isLiveVideoEndingSoon = false;
        _endingSoonBadgeText = string.Empty;
        _liveVideoPositionSec = 0;
        _liveVideoDurationSec = 0;
        _isUserScrubbingTransport = false;
        LiveMediaTimeText = string.Empty;

        var idleRequest = CreateIdleStagePlaybackRequest(smoothFade);
        if (idleRequest != null)
        {
            _isShowingIdleMediaOnStage = true;

            if (CanUseUiDispatcher)
            {
                if (_isStageOutputOpen)
                {
                    EnsureStageHost().PlayStageVisual(idleRequest, _isBlackoutActive);
                }

                if (_isMiniMonitorOpen && _miniMonitorWindow != null)
                {
                    _miniMonitorWindow.ShowStageMedia(idleRequest, 0, muteAudio: true, enableStandaloneMonitor: false);
                }
            }
        }
        else
        {
            // No idle media: both outputs are emptied, the stage with a 0.8 s fade when smoothFade
            // is set.
            _isShowingIdleMediaOnStage = false;
            _stageHost?.ClearStageVisual(smoothFade ? 0.8 : 0);
            _miniMonitorWindow?.ClearMiniStage();
        }

        // The cued time field is reset to the selected video's effective start as a clock, or to
        // 00:00 when the selection is not a video.
        if (_selectedItem != null && _selectedItem.IsVideo)
        {
            SetCuedInputSilently(CueItem.FormatSecondsToClock(GetEffectiveCuedStartSeconds(_selectedItem)));
        }
        else
        {
            SetCuedInputSilently("00:00");
        }

        UpdateLiveStageStatusLabel();
        OnPropertyChanged(nameof(MiniMonitorStatusColor));
        NotifyTransportPropertiesChanged();
    }

    /// <summary>
    /// Makes the preview mirror the current output, with blackout applied first. Fuaye display
    /// takes priority over media and returns early.
    /// </summary>
    private void SyncMiniMonitorToCurrentState()
    {
        if (_miniMonitorWindow == null || !_isMiniMonitorOpen)
        {
            return;
        }

        _miniMonitorWindow.SetCustomBlackoutImage(CustomBlackoutImagePath);
        _miniMonitorWindow.ShowBlackoutState(_isBlackoutActive);

        if (_isFuayeCurrentlyShowingOnStage)
        {
            // A stale or -1 index yields no slide rather than an out-of-range access.
            FuayeProjectionSlideItem? currentFuayeSlide = (_currentFuayeSlideIndex >= 0 && _currentFuayeSlideIndex < FuayeSlides.Count)
                ? FuayeSlides[_currentFuayeSlideIndex]
                : null;

            // The countdown is shown under Fuaye only when there is exactly one slide and it is a
            // video.
            bool showCountdownUnderFuaye = FuayeSlides.Count == 1 && (currentFuayeSlide?.IsVideo ?? false);

            _miniMonitorWindow.ShowFuayeState(
                currentFuayeSlide?.FilePath,
                showCountdownUnderFuaye,
                _showFuayeWelcomeText,
                _fuayeWelcomeTitle,
                _fuayeWelcomeSubtitle,
                _showFuayeCountdown,
                _latestFuayeCountdownClock);
            return;
        }

        if (_lastActiveStageRequest != null && File.Exists(_lastActiveStageRequest.FilePath))
        {
            // Position source, in order: the open stage host, the last live position, then the cue
            // start.
            double playbackSeconds = _isStageOutputOpen && _stageHost != null
                ? _stageHost.CurrentVideoPositionSeconds
                : IsLiveVideoOnStage
                    ? _liveVideoPositionSec
                    : _lastActiveStageRequest.StartTimeSeconds;

            // Audio is muted while the stage is open, since the stage carries it. Standalone
            // playback is on only when the preview is the sole output, not blacked out and not
            // paused.
            _miniMonitorWindow.ShowStageMedia(
                _lastActiveStageRequest,
                playbackSeconds,
                muteAudio: _isStageOutputOpen,
                enableStandaloneMonitor: !_isStageOutputOpen && !_isBlackoutActive && !_isLiveVideoPaused);

            if (_isLiveVideoPaused)
            {
                // Queued behind ShowStageMedia's deferred start, which would otherwise undo it.
                _miniMonitorWindow.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => _miniMonitorWindow?.SetVideoPaused(true)));
            }
        }
        else
        {
            // No current media: the idle request muted, or an empty preview when no idle media
            // exists.
            var idleRequest = CreateIdleStagePlaybackRequest(false);
            if (idleRequest != null)
            {
                _miniMonitorWindow.ShowStageMedia(idleRequest, 0, muteAudio: true, enableStandaloneMonitor: false);
            }
            else
            {
                _miniMonitorWindow.ClearMiniStage();
            }
        }
    }

    public void ToggleMiniMonitor()
    {
        if (_isMiniMonitorOpen)
        {
            HideMiniMonitor();
        }
        else
        {
            OpenMiniMonitor();
        }
    }

    /// <summary>
    /// Without a UI dispatcher only the open flag is set. The window is built once, with its
    /// handlers, and later calls just show it again.
    /// </summary>
    public void OpenMiniMonitor()
    {
        if (!CanUseUiDispatcher)
        {
            IsMiniMonitorOpen = true;
            return;
        }

        if (_miniMonitorWindow == null)
        {
            _miniMonitorWindow = new ProjectionMiniMonitorWindow { DataContext = this };

            // A saved size is used only if it is at least 220 by 156; smaller values keep the
            // window's own size.
            if (_settingsManager.Current.MiniMonitorWidth >= 220 && _settingsManager.Current.MiniMonitorHeight >= 156)
            {
                _miniMonitorWindow.Width = _settingsManager.Current.MiniMonitorWidth;
                _miniMonitorWindow.Height = _settingsManager.Current.MiniMonitorHeight;
            }

            // The virtual desktop is treated as at least 640 by 480. A saved spot is kept only if
            // a 120 by 80 area at it fits, e.g. Left 1850 on a 1920-wide desktop fails (1970 >
            // 1920).
            double virtualMinX = SystemParameters.VirtualScreenLeft;
            double virtualMinY = SystemParameters.VirtualScreenTop;
            double virtualMaxX = virtualMinX + Math.Max(640, SystemParameters.VirtualScreenWidth);
            double virtualMaxY = virtualMinY + Math.Max(480, SystemParameters.VirtualScreenHeight);

            double targetX = _settingsManager.Current.MiniMonitorLeft;
            double targetY = _settingsManager.Current.MiniMonitorTop;
            bool hasValidSavedPosition = targetX >= virtualMinX &&
                                         targetY >= virtualMinY &&
                                         (targetX + 120) <= virtualMaxX &&
                                         (targetY + 80) <= virtualMaxY;

            _miniMonitorWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            if (hasValidSavedPosition)
            {
                _miniMonitorWindow.Left = targetX;
                _miniMonitorWindow.Top = targetY;
            }
            else
            {
                // Fallback to near the bottom-right of the work area: width 480 on a work area
                // ending at 1920 gives Left 1412, never below 40.
                _miniMonitorWindow.Left = Math.Max(40, SystemParameters.WorkArea.Right - _miniMonitorWindow.Width - 28);
                _miniMonitorWindow.Top = Math.Max(60, SystemParameters.WorkArea.Bottom - _miniMonitorWindow.Height - 76);
            }

            // Bounds are saved only while the window is visible and not mid-drag, so a drag writes
            // settings once at its end rather than at each step.
            _miniMonitorWindow.BoundsPersisted += (_, _) =>
            {
                if (_miniMonitorWindow == null || !_miniMonitorWindow.IsVisible || _miniMonitorWindow.IsInteractiveDragging)
                {
                    return;
                }

                _settingsManager.Current.MiniMonitorLeft = _miniMonitorWindow.Left;
                _settingsManager.Current.MiniMonitorTop = _miniMonitorWindow.Top;
                _settingsManager.Current.MiniMonitorWidth = _miniMonitorWindow.Width;
                _settingsManager.Current.MiniMonitorHeight = _miniMonitorWindow.Height;
                _settingsManager.Save();
            };

            // After a drag the preview video is snapped to the stage host's position and playing
            // state when the stage is open; otherwise -1 is passed with the paused state.
            _miniMonitorWindow.InteractiveDragCompleted += (_, _) =>
            {
                if (_miniMonitorWindow == null || !_isMiniMonitorOpen)
                {
                    return;
                }

                if (_isStageOutputOpen && _stageHost != null)
                {
                    _miniMonitorWindow.SnapVideoToLiveStagePosition(_stageHost.CurrentVideoPositionSeconds, _stageHost.IsVideoCurrentlyPlaying);
                }
                else
                {
                    _miniMonitorWindow.SnapVideoToLiveStagePosition(-1, !_isLiveVideoPaused);
                }
            };

            // Standalone timing only matters while the preview is the sole output. Idle media
            // never drives the live time text.
            _miniMonitorWindow.StandalonePositionUpdated += (_, info) =>
            {
                if (_isStageOutputOpen)
                {
                    return;
                }

                if (_isShowingIdleMediaOnStage)
                {
                    if (!IsLiveVideoOnStage)
                    {
                        LiveMediaTimeText = string.Empty;
                    }

                    return;
                }

                if (info.Item3 && info.Item2.TotalSeconds > 0.1)
                {
                    UpdateLiveVideoTiming(info.Item1.TotalSeconds, info.Item2.TotalSeconds);
                }
                else if (!IsLiveVideoOnStage)
                {
                    LiveMediaTimeText = string.Empty;
                }
            };

            _miniMonitorWindow.StandaloneMediaEnded += (_, _) =>
            {
                if (_isStageOutputOpen)
                {
                    return;
                }

                // The preview is the only output, so the end of a foyer video slide moves the
                // rotation on, as the stage's FuayeVideoEnded does.
                if (_isFuayeCurrentlyShowingOnStage)
                {
                    AdvanceToNextFuayeSlide();
                    return;
                }

                // BlackoutOnEnd empties the preview before the shared completion handling runs.
                if (_lastActiveStageRequest != null && _lastActiveStageRequest.EndBehavior == ProjectionEndBehavior.BlackoutOnEnd)
                {
                    _miniMonitorWindow?.ClearMiniStage();
                }

                HandleActiveStageMediaCompleted();
            };

            // Preview decode failures go through the same handler as stage failures.
            _miniMonitorWindow.StandaloneMediaDecodeFailed += (_, info) =>
            {
                MarshalToUiIfAvailable(() =>
                {
                    _ = HandleStageDecodeFailureAsync(info.Item1);
                });
            };

            _miniMonitorWindow.HideRequested += (_, _) => HideMiniMonitor();
        }

        // The flag is set before the sync, because the sync returns early when the preview is not
        // marked open.
        _miniMonitorWindow.Show();
        IsMiniMonitorOpen = true;

        SyncMiniMonitorToCurrentState();
        PrewarmNextAutoCandidate();

        Application.Current?.MainWindow?.Activate();
    }

    /// <summary>
    /// Content is cleared before hiding so a hidden preview keeps nothing playing. The window
    /// object is kept for reuse.
    /// </summary>
    public void HideMiniMonitor()
    {
        if (_miniMonitorWindow != null)
        {
            _miniMonitorWindow.ClearMiniStage();
            _miniMonitorWindow.Hide();
        }

        IsMiniMonitorOpen = false;
    }

    public void ToggleBlackout()
    {
        SetBlackout(!_isBlackoutActive, silentToast: false);
    }

    /// <summary>
    /// The host fades by BlackoutFadeSeconds. On lift, an open preview showing a video is snapped
    /// to the stage position, or to the last live position when the stage is closed.
    /// </summary>
    public void SetBlackout(bool active, bool silentToast = false)
    {
        IsBlackoutActive = active;
        _stageHost?.SetBlackout(active, BlackoutFadeSeconds);

        if (_miniMonitorWindow != null && _isMiniMonitorOpen)
        {
            _miniMonitorWindow.ShowBlackoutState(active);

            if (!active && _lastActiveStageRequest != null && ProjectionMediaHelper.IsVideoFile(_lastActiveStageRequest.FilePath))
            {
                double livePlaybackSeconds = _isStageOutputOpen && _stageHost != null
                    ? _stageHost.CurrentVideoPositionSeconds
                    : _liveVideoPositionSec;

                _miniMonitorWindow.SnapVideoToLiveStagePosition(livePlaybackSeconds, !_isLiveVideoPaused);
            }
        }

        // Blackout hides the ending-soon badge. Lifting it restores the playing flag unless the
        // video is paused, and recomputes timing so the badge can return.
        if (active)
        {
            _isLiveVideoEndingSoon = false;
            _endingSoonBadgeText = string.Empty;
            if (_activeStageItem != null)
            {
                _activeStageItem.IsLiveEndingSoon = false;
                _activeStageItem.LiveRemainingBadgeText = string.Empty;
            }
        }
        else
        {
            if (IsLiveVideoOnStage)
            {
                if (!_isLiveVideoPaused)
                {
                    _isLiveVideoPlaying = true;
                }

                UpdateLiveVideoTiming(_liveVideoPositionSec, _liveVideoDurationSec);
            }
            else if (_isShowingIdleMediaOnStage)
            {
                // An idle video put up under blackout was held paused; it runs again with the
                // picture.
                _stageHost?.ResumeStageVideo();
            }
        }

        NotifyTransportPropertiesChanged();

        if (!silentToast)
        {
            _showToast(
                active
                    ? $"⬛ PERDE KARARTILDI [B] — Sahne projektörü {BlackoutFadeSeconds:0.#} sn yumuşak geçişle karartılıyor."
                    : $"📽️ PERDE AÇILDI [B] — Sahne projektör görüntüsü {BlackoutFadeSeconds:0.#} sn yumuşak geçişle (Fade-In) geri açılıyor.",
                active ? ToastType.Warning : ToastType.Success);
        }
    }

    /// <summary>
    /// Picks Russian, English or the default text from the localization flags. A timed toast of 2.2
    /// s is used when that callback is set, else the plain toast.
    /// </summary>
    private void NotifyBlackoutShutterBlockingWarning()
    {
        string primaryWarning = LocalizationService.Instance.IsRussian
            ? "⬛ Затемнение экрана [B] активно — Нажмите [B], чтобы снять затемнение и вывести изображение на сцену."
            : LocalizationService.Instance.IsEnglish
                ? "⬛ Stage Blackout [B] is active — Lift blackout with [B] to project the visual onto stage."
                : "⬛ Perde Karartma [B] aktif — Görüntünün perdeye yansıması için [B] tuşuyla karartmayı kaldırın.";

        if (ShowTimedToastCallback != null)
        {
            ShowTimedToastCallback(primaryWarning, ToastType.Warning, 2.2);
            return;
        }

        _showToast(primaryWarning, ToastType.Warning);
    }

    /// <summary>
    /// Restores zoom 100 % with zero offsets and masks, and saves them. It then raises change
    /// notifications for each value and its text form so bound controls refresh.
    /// </summary>
    public void ResetCalibration()
    {
        _settingsManager.Current.ProjectionZoomPercent = 100;
        _settingsManager.Current.ProjectionOffsetX = 0;
        _settingsManager.Current.ProjectionOffsetY = 0;
        _settingsManager.Current.ProjectionMaskTopPercent = 0;
        _settingsManager.Current.ProjectionMaskBottomPercent = 0;
        _settingsManager.Current.ProjectionMaskLeftPercent = 0;
        _settingsManager.Current.ProjectionMaskRightPercent = 0;
        _settingsManager.Save();

        OnPropertyChanged(nameof(ZoomPercent));
        OnPropertyChanged(nameof(ZoomPercentText));
        OnPropertyChanged(nameof(OffsetX));
        OnPropertyChanged(nameof(OffsetXText));
        OnPropertyChanged(nameof(OffsetY));
        OnPropertyChanged(nameof(OffsetYText));
        OnPropertyChanged(nameof(MaskTopPercent));
        OnPropertyChanged(nameof(MaskTopText));
        OnPropertyChanged(nameof(MaskBottomPercent));
        OnPropertyChanged(nameof(MaskBottomText));
        OnPropertyChanged(nameof(MaskLeftPercent));
        OnPropertyChanged(nameof(MaskLeftText));
        OnPropertyChanged(nameof(MaskRightPercent));
        OnPropertyChanged(nameof(MaskRightText));

        PushCalibrationToCanvases();
        _showToast("📐 Perde sığdırma, kaydırma ve maskeleme ayarları varsayılana sıfırlandı.", ToastType.Info);
    }

    /// <summary>
    /// No host means nothing to push; EnsureStageHost pushes the current values when it creates
    /// one.
    /// </summary>
    private void PushCalibrationToCanvases()
    {
        _stageHost?.ApplyCalibration(ZoomPercent, OffsetX, OffsetY, MaskTopPercent, MaskBottomPercent, MaskLeftPercent, MaskRightPercent);
    }

    /// <summary>
    /// Remembers the next stage cue and preloads its media. Standalone video cues use FilePath and
    /// their start time; other cues use VisualMediaPath from 0 s. Missing files are skipped.
    /// </summary>
    public void NotifyNextStageCueChanged(CueItem? nextCue)
    {
        _nextStageCueForPrewarm = nextCue;

        if (nextCue == null)
        {
            return;
        }

        string candidatePath = nextCue.IsStandaloneVideoCue ? nextCue.FilePath : nextCue.VisualMediaPath;
        if (!string.IsNullOrWhiteSpace(candidatePath) && File.Exists(candidatePath))
        {
            double startSec = nextCue.IsStandaloneVideoCue ? nextCue.StartTimeSeconds : 0.0;
            PrewarmSpecificMedia(candidatePath, startSec, nextCue.VisualFitMode);
        }
    }

    /// <summary>
    /// Same prewarm as for the next stage cue, but the cue is stored as the selected audio cue.
    /// </summary>
    public void NotifySelectedAudioCueChanged(CueItem? nextCue)
    {
        _selectedAudioCueForPrewarm = nextCue;

        if (nextCue == null)
        {
            return;
        }

        string candidatePath = nextCue.IsStandaloneVideoCue ? nextCue.FilePath : nextCue.VisualMediaPath;
        if (!string.IsNullOrWhiteSpace(candidatePath) && File.Exists(candidatePath))
        {
            double startSec = nextCue.IsStandaloneVideoCue ? nextCue.StartTimeSeconds : 0.0;
            PrewarmSpecificMedia(candidatePath, startSec, nextCue.VisualFitMode);
        }
    }

    /// <summary>
    /// Gets media ready just before a GO. A visual delay over 0.08 s leaves time to load, so only a
    /// prewarm is started; e.g. 1.5 s prewarms, while 0.05 s takes the immediate path.
    /// </summary>
    public async Task PrepareForImmediateCueGoAsync(CueItem cue)
    {
        if (_disposed || !CanUseUiDispatcher)
        {
            return;
        }

        string candidatePath = cue.IsStandaloneVideoCue ? cue.FilePath : cue.VisualMediaPath;
        if (string.IsNullOrWhiteSpace(candidatePath) || !File.Exists(candidatePath))
        {
            return;
        }

        double delaySec = cue.IsStandaloneVideoCue ? 0.0 : cue.VisualStartDelaySeconds;
        double mediaStartSec = cue.IsStandaloneVideoCue ? cue.StartTimeSeconds : 0.0;

        if (delaySec > 0.08)
        {
            PrewarmSpecificMedia(candidatePath, mediaStartSec, cue.VisualFitMode);
            return;
        }

        // With no output open, the stage is opened silently; if no screen is found this opens the
        // preview instead.
        if (!_isStageOutputOpen && !_isMiniMonitorOpen)
        {
            OpenStageOutputInternal(silentToast: true);
        }

        if (_isStageOutputOpen)
        {
            // Preload is awaited only when the stage is open; with only the preview open the
            // method returns without preloading.
            await EnsureStageHost().PreloadMediaAsync(candidatePath, mediaStartSec, 320);
        }
    }

    /// <summary>
    /// Videos are preloaded on the stage host, which is created only if a UI dispatcher exists or a
    /// host already exists. Images are cached in the background. Neither task is awaited.
    /// </summary>
    private void PrewarmSpecificMedia(string filePath, double startTimeSeconds, string fitMode)
    {
        if (_disposed || string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return;
        }

        if (ProjectionMediaHelper.IsVideoFile(filePath))
        {
            if (CanUseUiDispatcher || _stageHost != null)
            {
                _ = EnsureStageHost().PreloadMediaAsync(filePath, startTimeSeconds, 0);
            }
        }
        else
        {
            _ = DedicatedStageHost.PrecacheImageInBackgroundAsync(filePath);
        }
    }
}
