/*
 * Floating preview window that mirrors the stage. Still images show in a WPF Image, and videos
 * play through a native DXGI player hosted in a child HWND. A Fuaye state shows a slide with
 * welcome and countdown overlays. Callers drive it through ShowStageMedia, ShowFuayeState,
 * ClearMiniStage and the seek, pause, volume and loop setters, and the _isVideoActive,
 * _currentVideoReq and _isBlackoutActive fields carry state between those calls. A 200 ms clock
 * reports position and enforces trimmed end times, and a 450 ms debounce reports moved or resized
 * bounds once a drag has ended. A close only hides the window unless ClosePermanently is called,
 * and that call also disposes the native host.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LordeVio.Services;
using LordeVio.Models;

namespace LordeVio.Views
{
    public partial class ProjectionMiniMonitorWindow : Window
    {
        /// <summary>
        /// Win32 messages sent when an interactive move or resize of the window starts and ends;
        /// WndProc uses them to bracket the drag state.
        /// </summary>
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        /// Set only by ClosePermanently. While it is false, the Closing handler cancels the close
        /// and raises HideRequested instead.
        /// </summary>
        private bool _allowRealClose;
        /// <summary>
        /// True between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE. While it is set, bounds saves and
        /// viewport syncs on size changes are skipped.
        /// </summary>
        private bool _isInteractiveDragging;
        public bool IsInteractiveDragging => _isInteractiveDragging;

        /// <summary>
        /// Stored so that media switched in later starts hidden while blackout is on.
        /// </summary>
        private bool _isBlackoutActive;
        /// <summary>
        /// True while the DXGI player owns the viewport, for stage video or Fuaye video. It guards
        /// the player calls in the public methods.
        /// </summary>
        private bool _isVideoActive;
        /// <summary>
        /// The stage request now playing, with its trim, loop, fit and volume. It is null for Fuaye
        /// video and stills, and then the clock tick does nothing.
        /// </summary>
        private StagePlaybackRequest? _currentVideoReq;

        /// <summary>
        /// Created lazily by EnsureDxgiHostCreated and released in ClosePermanently. Its Player
        /// exists only once the host's HWND has been built.
        /// </summary>
        private MiniDxgiHwndHost? _dxgiHost;

        private readonly DispatcherTimer _boundsDebounceTimer;
        private readonly DispatcherTimer _standaloneClockTimer;

        public event EventHandler? BoundsPersisted;
        public event EventHandler? HideRequested;
        public event EventHandler? InteractiveDragCompleted;
        public event EventHandler? StandaloneMediaEnded;
        public event EventHandler<(string FilePath, int ErrorCode)>? StandaloneMediaDecodeFailed;
        public event EventHandler<(TimeSpan Position, TimeSpan Duration, bool IsStandalone)>? StandalonePositionUpdated;

        public ProjectionMiniMonitorWindow()
        {
            InitializeComponent();

            // Restarted on every move or size change, so BoundsPersisted fires once, 450 ms after
            // the last change, and only if no drag is running and the window is visible.
            _boundsDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
            _boundsDebounceTimer.Tick += (_, _) =>
            {
                _boundsDebounceTimer.Stop();
                if (!_isInteractiveDragging && IsVisible)
                {
                    BoundsPersisted?.Invoke(this, EventArgs.Empty);
                }
            };

            // Polls the player every 200 ms to report position and to handle trimmed end times.
            _standaloneClockTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _standaloneClockTimer.Tick += OnStandaloneClockTick;

            SourceInitialized += OnWindowSourceInitialized;
            LocationChanged += (_, _) => ScheduleDebouncedBoundsSave();
            SizeChanged += (_, _) => ScheduleDebouncedBoundsSave();
            // A user close becomes a hide request. Only ClosePermanently lets the window really
            // close.
            Closing += (_, e) =>
            {
                if (!_allowRealClose)
                {
                    e.Cancel = true;
                    HideRequested?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        private void OnWindowSourceInitialized(object? sender, EventArgs e)
        {
            // The hook needs the window's HWND, which exists only from SourceInitialized onward,
            // so the hook and the native host are both set up here.
            if (PresentationSource.FromVisual(this) is HwndSource source)
            {
                source.AddHook(WndProc);
            }
            EnsureDxgiHostCreated();
        }

        private void EnsureDxgiHostCreated()
        {
            // ShowStageMedia and ShowFuayeState call this again, and only the first call builds
            // the host.
            if (_dxgiHost != null)
            {
                return;
            }

            _dxgiHost = new MiniDxgiHwndHost();
            _dxgiHost.MediaEnded += (_, _) =>
            {
                // The handler marshals to the dispatcher so that the fields and events below are
                // used on the UI thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A loop that the player does not run itself (one with a start trim) goes
                    // back to its start trim at the file's end, as the stage's decks do.
                    if (_isVideoActive && _currentVideoReq is { Loop: true } loopReq && _dxgiHost?.Player != null)
                    {
                        _dxgiHost.Player.SeekSeconds(loopReq.StartTimeSeconds);
                        _dxgiHost.Player.Resume();
                        return;
                    }
                    StandaloneMediaEnded?.Invoke(this, EventArgs.Empty);
                }));
            };
            // Decode errors are forwarded with the loaded file path and the player's error code.
            _dxgiHost.MediaError += (_, info) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    StandaloneMediaDecodeFailed?.Invoke(this, info);
                }));
            };

            // Placing the host in the container lets WPF build its HWND, which is when Player is
            // created.
            MiniDxgiContainer.Child = _dxgiHost;
        }

        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            // The video is paused for the length of a drag. Nothing in this window resumes it on
            // exit; resuming is left to calls such as SnapVideoToLiveStagePosition or
            // SetVideoPaused.
            if (msg == WM_ENTERSIZEMOVE)
            {
                _isInteractiveDragging = true;
                _boundsDebounceTimer.Stop();
                if (_isVideoActive)
                {
                    _dxgiHost?.Player?.Pause();
                }
            }
            else if (msg == WM_EXITSIZEMOVE)
            {
                // Size changes during the drag skipped the viewport sync. It is done once here,
                // before listeners are told and the bounds save is scheduled.
                _isInteractiveDragging = false;
                SyncDxgiPixelViewport();
                InteractiveDragCompleted?.Invoke(this, EventArgs.Empty);
                ScheduleDebouncedBoundsSave();
            }
            // The hook only observes messages and never marks them handled.
            return IntPtr.Zero;
        }

        private void ScheduleDebouncedBoundsSave()
        {
            if (_isInteractiveDragging || !IsVisible)
            {
                return;
            }
            // Stop followed by Start restarts the 450 ms countdown from zero.
            _boundsDebounceTimer.Stop();
            _boundsDebounceTimer.Start();
        }

        private void ViewportOuterBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fits a 16:9 slot inside the border, less one unit on each side, with floors of 16 by
            // 9. Example: a 402 by 202 border gives 400 by 200. Its ratio of 2.0 is above 1.78, so
            // the height stays 200 and the width becomes round(355.6) = 356.
            double availableWidth = Math.Max(16, e.NewSize.Width - 2);
            double availableHeight = Math.Max(9, e.NewSize.Height - 2);

            double targetRatio = 16.0 / 9.0;
            double currentRatio = availableWidth / availableHeight;

            if (currentRatio > targetRatio)
            {
                DirectCanvasSlot.Height = availableHeight;
                DirectCanvasSlot.Width = Math.Round(availableHeight * targetRatio);
            }
            else
            {
                DirectCanvasSlot.Width = availableWidth;
                DirectCanvasSlot.Height = Math.Round(availableWidth / targetRatio);
            }

            // During a drag the slot is resized, but the native viewport is synced only on
            // WM_EXITSIZEMOVE.
            if (!_isInteractiveDragging)
            {
                SyncDxgiPixelViewport();
            }
        }

        private void SyncDxgiPixelViewport()
        {
            if (_dxgiHost?.Player == null)
            {
                return;
            }

            // Converts the slot's device-independent size to physical pixels. A DPI scale at or
            // below 0.1 counts as invalid and is replaced by 1. At 150% scaling a 356 by 200 slot
            // becomes 534 by 300 pixels, with a floor of 32 by 18.
            double dpiScaleX = 1.0, dpiScaleY = 1.0;
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            if (dpi.DpiScaleX > 0.1)
            {
                dpiScaleX = dpi.DpiScaleX;
            }
            if (dpi.DpiScaleY > 0.1)
            {
                dpiScaleY = dpi.DpiScaleY;
            }

            int pixelWidth = Math.Max(32, (int)Math.Round(DirectCanvasSlot.Width * dpiScaleX));
            int pixelHeight = Math.Max(18, (int)Math.Round(DirectCanvasSlot.Height * dpiScaleY));

            // Stage video keeps its requested fit, and Fuaye video uses Uniform. Scale is always
            // 100 with no offset.
            string fit = _currentVideoReq?.FitMode ?? "Uniform";
            _dxgiHost.Player.UpdateViewportAndCalibration(pixelWidth, pixelHeight, fit, 100, 0, 0);
        }

        public double GetLivePlaybackSeconds()
        {
            // Returns 0 for stills or when there is no player, and never returns a negative time.
            if (!_isVideoActive || _dxgiHost?.Player == null)
            {
                return 0;
            }
            return Math.Max(0, _dxgiHost.Player.GetCurrentTimeSeconds());
        }

        public void SetCustomBlackoutImage(string? imagePath)
        {
            // Accepts only an existing non-video file that decodes. Any other path, including null
            // or blank, falls back to the default label with no corner pill.
            if (!string.IsNullOrWhiteSpace(imagePath) && System.IO.File.Exists(imagePath) && !ProjectionMediaHelper.IsVideoFile(imagePath))
            {
                BitmapSource? bitmap = ProjectionStageCanvasControl.GetOrDecodeBitmap(imagePath, true);
                if (bitmap != null)
                {
                    MiniBlackoutCustomImage.Source = bitmap;
                    MiniBlackoutCustomImage.Visibility = Visibility.Visible;
                    MiniBlackoutDefaultLabel.Visibility = Visibility.Collapsed;
                    MiniBlackoutCornerPill.Visibility = Visibility.Visible;
                    return;
                }
            }

            MiniBlackoutCustomImage.Source = null;
            MiniBlackoutCustomImage.Visibility = Visibility.Collapsed;
            MiniBlackoutDefaultLabel.Visibility = Visibility.Visible;
            MiniBlackoutCornerPill.Visibility = Visibility.Collapsed;
        }

        public void ShowBlackoutState(bool blackout)
        {
            _isBlackoutActive = blackout;

            // The banner shows in every state, but only video needs extra work here: the native
            // HWND draws above WPF content, so it must be hidden for the banner to show.
            MiniBlackoutBanner.Visibility = blackout ? Visibility.Visible : Visibility.Collapsed;

            if (_isVideoActive)
            {
                if (blackout)
                {
                    MiniDxgiContainer.Visibility = Visibility.Collapsed;
                    _dxgiHost?.Player?.HideHwnd();
                }
                else
                {
                    MiniDxgiContainer.Visibility = Visibility.Visible;
                    // The viewport is synced first so the reshown video matches the current slot
                    // size.
                    SyncDxgiPixelViewport();
                    _dxgiHost?.Player?.ShowHwndTop();
                }
            }
        }

        public void ShowStageMedia(StagePlaybackRequest req, double livePositionSeconds, bool muteAudio, bool enableStandaloneMonitor)
        {
            EnsureDxgiHostCreated();

            // Any Fuaye content is cleared first, since a stage item replaces it.
            MiniFuayeRoot.Visibility = Visibility.Collapsed;
            MiniFuayeImage.Source = null;

            bool isVideo = ProjectionMediaHelper.IsVideoFile(req.FilePath);

            if (!isVideo)
            {
                // A still stops and resets the player and the clock. Blackout is then reapplied so
                // the banner matches the stored flag.
                _isVideoActive = false;
                _currentVideoReq = null;
                _standaloneClockTimer.Stop();
                _dxgiHost?.Player?.StopAndReset();

                MiniDxgiContainer.Visibility = Visibility.Collapsed;

                // Unknown or null fit modes fall back to Uniform.
                MiniStillImage.Stretch = req.FitMode switch
                {
                    "UniformToFill" => Stretch.UniformToFill,
                    "Fill" => Stretch.Fill,
                    _ => Stretch.Uniform
                };

                MiniStillImage.Source = ProjectionStageCanvasControl.GetOrDecodeBitmap(req.FilePath, true);
                MiniStillImage.Visibility = Visibility.Visible;
                ShowBlackoutState(_isBlackoutActive);
                return;
            }

            // State is set now, but playback waits for Loaded priority so the slot's layout is
            // current before the viewport is synced. The guard skips playback if a still or
            // ClearMiniStage turned video off in between.
            _isVideoActive = true;
            _currentVideoReq = req;

            MiniStillImage.Visibility = Visibility.Collapsed;
            MiniStillImage.Source = null;

            MiniDxgiContainer.Visibility = _isBlackoutActive ? Visibility.Collapsed : Visibility.Visible;

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (!_isVideoActive || _dxgiHost?.Player == null)
                    return;

                SyncDxgiPixelViewport();

                // Volumes at or below 0.001 count as muted, and a muted start passes a volume of
                // 0.
                bool suppressHardwareAudio = muteAudio || req.TargetVolume <= 0.001;

                // The player loops natively only when no start or end trim is set. Trimmed loops
                // seek back on the clock tick at an end trim, or at the file's end. Playback
                // starts at the later of trim start and live position: start 5 with live 12
                // starts at 12, live 0 starts at 5.
                _dxgiHost.Player.PlayNow(
                    filePath: req.FilePath,
                    loop: req.Loop && req.EndTimeSeconds <= 0.05 && req.StartTimeSeconds <= 0.05,
                    muted: suppressHardwareAudio,
                    targetVolume: suppressHardwareAudio ? 0d : req.TargetVolume,
                    startAtSeconds: Math.Max(req.StartTimeSeconds, livePositionSeconds),
                    fitMode: req.FitMode ?? "Uniform",
                    scalePercent: 100d,
                    offsetX: 0d,
                    offsetY: 0d,
                    playFromBeginning: false);

                // With blackout on, the HWND is hidden right after PlayNow so no video shows
                // during blackout.
                if (_isBlackoutActive)
                {
                    _dxgiHost.Player.HideHwnd();
                }

                // Without the standalone clock, this window sends no position events and does no
                // trimmed-end handling. A natural file end still goes through MediaEnded.
                if (enableStandaloneMonitor)
                {
                    _standaloneClockTimer.Start();
                }
                else
                {
                    _standaloneClockTimer.Stop();
                }
            }));
        }

        public void SnapVideoToLiveStagePosition(double liveStageSeconds, bool shouldPlay)
        {
            // Aligns the preview to the stage. A negative time skips the seek and only changes
            // play state and visibility.
            if (!_isVideoActive || _dxgiHost?.Player == null) return;
            SyncDxgiPixelViewport();

            if (liveStageSeconds >= 0)
            {
                _dxgiHost.Player.SeekSeconds(liveStageSeconds);
            }

            if (!_isBlackoutActive)
            {
                MiniDxgiContainer.Visibility = Visibility.Visible;
                _dxgiHost.Player.ShowHwndTop();
            }

            if (shouldPlay)
            {
                _dxgiHost.Player.Resume();
            }
            else
            {
                _dxgiHost.Player.Pause();
            }
        }

        public void SetVideoPaused(bool paused)
        {
            if (!_isVideoActive || _dxgiHost?.Player == null)
            {
                return;
            }

            // Pausing also stops the clock. Unpausing during blackout does nothing, so the video
            // stays paused until a later call resumes it.
            if (paused)
            {
                _dxgiHost.Player.Pause();
                _standaloneClockTimer.Stop();
            }
            else
            {
                if (!_isBlackoutActive)
                {
                    _dxgiHost.Player.Resume();
                    if (_currentVideoReq != null)
                    {
                        _standaloneClockTimer.Start();
                    }
                }
            }
        }

        public void SeekVideoSeconds(double targetSeconds, bool shouldPlay)
        {
            if (!_isVideoActive || _dxgiHost?.Player == null)
            {
                return;
            }

            // Negative targets clamp to 0. The reported position is the requested time, not a
            // value read back from the player.
            double safeSeconds = Math.Max(0, targetSeconds);
            _dxgiHost.Player.SeekSeconds(safeSeconds);

            if (shouldPlay && !_isBlackoutActive)
            {
                _dxgiHost.Player.Resume();
                // A pause stopped the clock, so it starts again with playback, as in SetVideoPaused.
                if (_currentVideoReq != null)
                {
                    _standaloneClockTimer.Start();
                }
            }
            else
            {
                _dxgiHost.Player.Pause();
            }

            double duration = _dxgiHost.Player.GetDurationSeconds();
            StandalonePositionUpdated?.Invoke(this, (TimeSpan.FromSeconds(safeSeconds), TimeSpan.FromSeconds(duration), true));
        }

        public void SetVideoVolume(float volume, bool muted)
        {
            // The volume is clamped to 0..1, and the stored request is updated to match, with 0
            // when muted.
            float normalized = Math.Clamp(volume, 0f, 1f);

            if (_currentVideoReq != null)
            {
                _currentVideoReq = _currentVideoReq with { TargetVolume = muted ? 0f : normalized };
            }

            _dxgiHost?.Player?.SetVolume(muted ? 0d : normalized, muted);
        }

        public void SetVideoLoop(bool loop)
        {
            // Only the stored request changes, not the player's native loop. The clock tick reads
            // this flag when a trimmed end time is reached, and the player's end handler when the
            // file ends.
            if (_currentVideoReq != null)
            {
                _currentVideoReq = _currentVideoReq with { Loop = loop };
            }
        }

        public void ShowFuayeState(string? slidePath, bool loopSingleVideo, bool showWelcomeText, string welcomeTitle, string welcomeSubtitle, bool showCountdown, string countdownText)
        {
            // Switching to Fuaye drops any stage request, which also leaves the clock tick and
            // trimmed-loop handling inactive.
            EnsureDxgiHostCreated();
            _standaloneClockTimer.Stop();
            _currentVideoReq = null;

            MiniStillImage.Visibility = Visibility.Collapsed;
            MiniStillImage.Source = null;

            bool hasSlide = !string.IsNullOrWhiteSpace(slidePath) && System.IO.File.Exists(slidePath);
            bool isSlideVideo = hasSlide && ProjectionMediaHelper.IsVideoFile(slidePath);

            // A video slide plays muted from 0 with Uniform fit through the same deferred path as
            // stage video. A still slide, or no slide, stops the player and shows the WPF layers.
            if (isSlideVideo)
            {
                _isVideoActive = true;

                MiniFuayeRoot.Visibility = Visibility.Collapsed;
                MiniDxgiContainer.Visibility = _isBlackoutActive ? Visibility.Collapsed : Visibility.Visible;

                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    if (!_isVideoActive || _dxgiHost?.Player == null)
                        return;

                    SyncDxgiPixelViewport();

                    _dxgiHost.Player.PlayNow(
                        filePath: slidePath!,
                        loop: loopSingleVideo,
                        muted: true,
                        targetVolume: 0d,
                        startAtSeconds: 0,
                        fitMode: "Uniform",
                        scalePercent: 100d,
                        offsetX: 0d,
                        offsetY: 0d,
                        playFromBeginning: false);

                    if (_isBlackoutActive)
                    {
                        _dxgiHost.Player.HideHwnd();
                    }
                }));
            }
            else
            {
                _isVideoActive = false;
                _dxgiHost?.Player?.StopAndReset();

                MiniDxgiContainer.Visibility = Visibility.Collapsed;

                if (hasSlide)
                {
                    MiniFuayeImage.Source = ProjectionStageCanvasControl.GetOrDecodeBitmap(slidePath!, true);
                    MiniFuayeImage.Visibility = Visibility.Visible;
                }
                else
                {
                    MiniFuayeImage.Source = null;
                    MiniFuayeImage.Visibility = Visibility.Collapsed;
                }

                // Overlay text is set before the root is shown, and blackout is reapplied to keep
                // the banner in step.
                UpdateFuayeOverlayOnly(showWelcomeText, welcomeTitle, welcomeSubtitle, showCountdown, countdownText);
                MiniFuayeRoot.Visibility = Visibility.Visible;
                ShowBlackoutState(_isBlackoutActive);
            }
        }

        public void UpdateFuayeOverlayOnly(bool showWelcomeText, string welcomeTitle, string welcomeSubtitle, bool showCountdown, string countdownText)
        {
            // Each line shows only when its switch is on and its text is not blank, and the card
            // hides when all three are hidden. Texts are assigned even when hidden, with null
            // becoming empty.
            bool hasTitle = showWelcomeText && !string.IsNullOrWhiteSpace(welcomeTitle);
            bool hasSub = showWelcomeText && !string.IsNullOrWhiteSpace(welcomeSubtitle);
            bool hasClock = showCountdown && !string.IsNullOrWhiteSpace(countdownText);

            MiniFuayeTitleText.Text = welcomeTitle ?? string.Empty;
            MiniFuayeTitleText.Visibility = hasTitle ? Visibility.Visible : Visibility.Collapsed;

            MiniFuayeClockText.Text = countdownText ?? string.Empty;
            MiniFuayeClockText.Visibility = hasClock ? Visibility.Visible : Visibility.Collapsed;

            MiniFuayeSubText.Text = welcomeSubtitle ?? string.Empty;
            MiniFuayeSubText.Visibility = hasSub ? Visibility.Visible : Visibility.Collapsed;

            MiniFuayeCard.Visibility = (hasTitle || hasSub || hasClock) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ClearMiniStage()
        {
            // Resets to an empty preview. The blackout flag and banner are left as they are.
            _isVideoActive = false;
            _currentVideoReq = null;
            _standaloneClockTimer.Stop();

            _dxgiHost?.Player?.StopAndReset();
            MiniDxgiContainer.Visibility = Visibility.Collapsed;

            MiniStillImage.Source = null;
            MiniStillImage.Visibility = Visibility.Collapsed;

            MiniFuayeImage.Source = null;
            MiniFuayeRoot.Visibility = Visibility.Collapsed;
        }

        private void OnStandaloneClockTick(object? sender, EventArgs e)
        {
            if (!_isVideoActive || _dxgiHost?.Player == null || _currentVideoReq == null)
            {
                return;
            }

            double currentSeconds = _dxgiHost.Player.GetCurrentTimeSeconds();
            double dur = _dxgiHost.Player.GetDurationSeconds();

            StandalonePositionUpdated?.Invoke(this, (TimeSpan.FromSeconds(currentSeconds), TimeSpan.FromSeconds(dur), true));

            // End times of 0.1 s or less mean no end trim, so a natural end is left to the
            // MediaEnded handler. Example: start 5, end 30, loop on: a tick reading 30.1 seeks
            // back to 5. With loop off, the clock stops and StandaloneMediaEnded fires once.
            if (_currentVideoReq.EndTimeSeconds > 0.1 && currentSeconds >= _currentVideoReq.EndTimeSeconds)
            {
                if (_currentVideoReq.Loop)
                {
                    _dxgiHost.Player.SeekSeconds(_currentVideoReq.StartTimeSeconds);
                }
                else
                {
                    _standaloneClockTimer.Stop();
                    StandaloneMediaEnded?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void HeaderBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a Button inside the header is found by walking up the visual tree as far
            // as the header, and it is left to that button.
            if (e.OriginalSource is DependencyObject originalSource)
            {
                DependencyObject? current = originalSource;
                while (current != null && current != sender)
                {
                    if (current is Button)
                    {
                        return;
                    }
                    current = VisualTreeHelper.GetParent(current);
                }
            }

            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // DragMove throws if the left button is no longer down, and such failures are
                // ignored.
                try
                {
                    DragMove();
                }
                catch
                {
                }
                // Focus returns to the main window after the drag.
                RestoreMainWindowFocus();
            }
        }

        private void CloseMiniMonitor_Click(object sender, RoutedEventArgs e)
        {
            HideRequested?.Invoke(this, EventArgs.Empty);
            RestoreMainWindowFocus();
        }

        private static void RestoreMainWindowFocus()
        {
            try
            {
                System.Windows.Application.Current?.MainWindow?.Activate();
            }
            catch
            {
            }
        }

        public void ClosePermanently()
        {
            // The flag must be set before Close, or the Closing handler would cancel it. The
            // timers stop so no tick runs after the window closes.
            _allowRealClose = true;
            _boundsDebounceTimer.Stop();
            _standaloneClockTimer.Stop();

            try
            {
                // Each step is wrapped so that a failure in native teardown still lets the window
                // close.
                MiniDxgiContainer.Child = null;
                _dxgiHost?.Dispose();
                _dxgiHost = null;
            }
            catch
            {
            }

            try
            {
                Close();
            }
            catch
            {
            }
        }

        private sealed class MiniDxgiHwndHost : HwndHost
        {
            /// <summary>
            /// The child HWND created for the player; reset to zero once it is destroyed.
            /// </summary>
            private IntPtr _hostHwnd;
            public NativeDxgiVideoPlayer? Player { get; private set; }

            public event EventHandler? MediaEnded;
            public event EventHandler<(string FilePath, int ErrorCode)>? MediaError;

            protected override HandleRef BuildWindowCore(HandleRef hwndParent)
            {
                // Creates a 320 by 180 child window under WPF's parent HWND and a player bound to
                // it, hidden until media is shown. The player's events are re-raised, with the
                // loaded file path added to errors.
                _hostHwnd = NativeDxgiVideoPlayer.NativeWin32.CreateChildVideoWindow(hwndParent.Handle, 320, 180);
                Player = new NativeDxgiVideoPlayer(_hostHwnd, 320, 180, false);
                Player.HideHwnd();

                Player.MediaEnded += (_, _) => MediaEnded?.Invoke(this, EventArgs.Empty);
                Player.MediaError += (_, errCode) => MediaError?.Invoke(this, (Player?.LoadedFilePath ?? string.Empty, errCode));

                return new HandleRef(this, _hostHwnd);
            }

            protected override void DestroyWindowCore(HandleRef hwnd)
            {
                // The player is disposed before its window is destroyed. Dispose failures are
                // ignored so that the HWND is still destroyed.
                try { Player?.Dispose(); } catch { }
                Player = null;

                if (hwnd.Handle != IntPtr.Zero)
                {
                    NativeDxgiVideoPlayer.NativeWin32.DestroyWindow(hwnd.Handle);
                }
                _hostHwnd = IntPtr.Zero;
            }
        }
    }
}
