using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LordeVio.Models;
using LordeVio.Views;

namespace LordeVio.Services
{
    /// <summary>
    /// The full-screen stage output: one borderless ProjectionStageWindow per chosen monitor. The
    /// first monitor's window hosts the one live ProjectionStageCanvasControl; the others mirror it
    /// through a VisualBrush, so every screen shows the same picture from one set of players. The
    /// host forwards ProjectionService's calls to the canvas and its events back, adds the
    /// custom blackout picture and the decode-failure report, and shows nothing until
    /// ShowOnMonitors.
    /// </summary>
    public sealed class DedicatedStageHost : IDisposable
    {
        private readonly ProjectionStageCanvasControl _canvas = new();
        private readonly Dictionary<string, ProjectionStageWindow> _windows = new(StringComparer.OrdinalIgnoreCase);
        private ProjectionStageWindow? _masterWindow;
        private bool _isVideoPlaying;

        public event EventHandler? ActiveMediaCompleted;
        public event EventHandler? FuayeVideoEnded;
        public event EventHandler<(TimeSpan Position, TimeSpan Duration, bool IsRunning)>? PlaybackPositionUpdated;
        public event EventHandler<(string FilePath, int ErrorCode)>? StageMediaDecodeFailed;

        public DedicatedStageHost()
        {
            _canvas.ActiveMediaCompleted += (_, e) =>
            {
                _isVideoPlaying = false;
                ActiveMediaCompleted?.Invoke(this, e);
            };
            _canvas.FuayeVideoEnded += (_, e) => FuayeVideoEnded?.Invoke(this, e);
            _canvas.PlaybackPositionUpdated += (_, info) => PlaybackPositionUpdated?.Invoke(this, info);

            // The canvas has no failure event of its own; a deck that cannot open its file reports
            // the file and the decoder's error code here.
            _canvas.DeckAVideo.MediaFailed += OnMediaFailed;
            _canvas.DeckBVideo.MediaFailed += OnMediaFailed;
            _canvas.FuayeVideo.MediaFailed += OnMediaFailed;
        }

        public double CurrentVideoPositionSeconds => _canvas.ActiveVideoSecondsOrPendingStart;

        public bool IsVideoCurrentlyPlaying => _isVideoPlaying;

        public static Task PrecacheImageInBackgroundAsync(string filePath) => ProjectionStageCanvasControl.PrecacheImageInBackgroundAsync(filePath);

        /// <summary>
        /// Opens, moves and closes stage windows so there is exactly one per target. The first
        /// target hosts the live canvas; a window that stops being the first one becomes a mirror.
        /// </summary>
        public void ShowOnMonitors(IReadOnlyList<StageMonitorTarget> targets)
        {
            var wanted = new HashSet<string>(targets.Select(t => t.DeviceKey), StringComparer.OrdinalIgnoreCase);
            foreach (var key in _windows.Keys.Where(k => !wanted.Contains(k)).ToList())
            {
                var window = _windows[key];
                _windows.Remove(key);
                if (window == _masterWindow)
                {
                    window.DetachMasterCanvas(_canvas);
                    _masterWindow = null;
                }
                window.CloseProgrammatically();
            }

            for (int i = 0; i < targets.Count; i++)
            {
                var target = targets[i];
                if (!_windows.TryGetValue(target.DeviceKey, out var window))
                {
                    window = new ProjectionStageWindow(target.DeviceKey, target.LeftPx, target.TopPx, target.WidthPx, target.HeightPx)
                    {
                        WindowStyle = WindowStyle.None,
                        ResizeMode = ResizeMode.NoResize,
                        ShowInTaskbar = false,
                        ShowActivated = false,
                        Topmost = true,
                        Background = Brushes.Black
                    };
                    _windows[target.DeviceKey] = window;
                }
                else
                {
                    window.UpdatePhysicalBounds(target.LeftPx, target.TopPx, target.WidthPx, target.HeightPx);
                }

                if (i == 0)
                {
                    if (_masterWindow != window)
                    {
                        _masterWindow?.DetachMasterCanvas(_canvas);
                        _masterWindow = window;
                        window.AttachMasterCanvas(_canvas);
                    }
                }
                else
                {
                    window.AttachCloneMirror(_canvas.VisualSurface);
                }

                if (!window.IsVisible) window.Show();
            }
        }

        /// <summary>
        /// Hides every stage window and stops what the stage plays, so a hidden stage is never
        /// heard; the windows are kept for the next ShowOnMonitors.
        /// </summary>
        public void HideStageWindows()
        {
            _canvas.ClearStageVisual(0);
            _canvas.HideFuayeLayer(0);
            _isVideoPlaying = false;
            foreach (var window in _windows.Values) window.Hide();
        }

        /// <summary>
        /// Shows the request; a video started under blackout is held paused at its start.
        /// </summary>
        public void PlayStageVisual(StagePlaybackRequest request, bool startUnderBlackout)
        {
            _canvas.PlayStageVisual(request);
            bool isVideo = ProjectionMediaHelper.IsVideoFile(request.FilePath);
            _isVideoPlaying = isVideo && !startUnderBlackout;
            if (isVideo && startUnderBlackout)
            {
                _canvas.PauseActiveVideo();
            }
        }

        public void ClearStageVisual(double fadeSeconds)
        {
            _isVideoPlaying = false;
            _canvas.ClearStageVisual(fadeSeconds);
        }

        public void SetBlackout(bool active, double fadeSeconds) => _canvas.SetBlackout(active, fadeSeconds);

        /// <summary>
        /// The blackout curtain shows this still picture over black; a blank, missing or video path
        /// leaves the curtain plain black.
        /// </summary>
        public void SetCustomBlackoutImage(string? imagePath)
        {
            bool usable = !string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath) && !ProjectionMediaHelper.IsVideoFile(imagePath);
            var bitmap = usable ? ProjectionStageCanvasControl.GetOrDecodeBitmap(imagePath, false) : null;
            _canvas.BlackoutCurtainBorder.Child = bitmap == null ? null : new Image { Source = bitmap, Stretch = Stretch.Uniform };
        }

        public void ApplyCalibration(double zoomPercent, double offsetX, double offsetY, double maskTopPercent, double maskBottomPercent, double maskLeftPercent, double maskRightPercent)
        {
            _canvas.ApplyCalibration(zoomPercent, offsetX, offsetY, maskTopPercent, maskBottomPercent, maskLeftPercent, maskRightPercent);
        }

        /// <summary>
        /// Warms the file (a video into the OS file cache, an image into the bitmap cache) and
        /// waits for the video at most waitBudgetMs, so an immediate GO is not held up by a cold
        /// disk.
        /// </summary>
        public async Task PreloadMediaAsync(string filePath, double startTimeSeconds, int waitBudgetMs)
        {
            if (!ProjectionMediaHelper.IsVideoFile(filePath))
            {
                _canvas.PrewarmMedia(filePath, startTimeSeconds);
                return;
            }

            var warm = ProjectionStageCanvasControl.WarmVideoFileInOsCacheAsync(filePath);
            if (waitBudgetMs > 0)
            {
                await Task.WhenAny(warm, Task.Delay(waitBudgetMs));
            }
        }

        public void PauseStageVideo()
        {
            _isVideoPlaying = false;
            _canvas.PauseActiveVideo();
        }

        public void ResumeStageVideo()
        {
            _isVideoPlaying = true;
            _canvas.ResumeActiveVideo();
        }

        public void SeekStageVideo(double seconds, bool play)
        {
            _isVideoPlaying = play;
            _canvas.SeekActiveVideo(seconds, play);
        }

        public void SetStageVideoVolume(float volume, bool muted) => _canvas.SetActiveVideoVolume(volume, muted);

        public void SetStageVideoLoop(bool loop) => _canvas.SetActiveVideoLoop(loop);

        /// <summary>
        /// The foyer screen takes the stage alone: what the decks held under its layer stops, so no
        /// sound, position report or end of it carries on behind the foyer picture.
        /// </summary>
        public void ShowFuayeSlide(string? mediaPath, bool muted, bool loopSingleVideo)
        {
            ClearStageVisual(0);
            _canvas.ShowFuayeSlide(mediaPath, muted, loopSingleVideo);
        }

        public void UpdateFuayeOverlay(bool showWelcomeText, string welcomeTitle, string welcomeSubtitle, bool showCountdown, string countdownText, string overlayPosition)
        {
            _canvas.UpdateFuayeOverlay(showWelcomeText, welcomeTitle, welcomeSubtitle, showCountdown, countdownText, overlayPosition);
        }

        public void HideFuayeLayer(double fadeSeconds) => _canvas.HideFuayeLayer(fadeSeconds);

        private void OnMediaFailed(object? sender, ExceptionRoutedEventArgs e)
        {
            string path = (sender as MediaElement)?.Source?.LocalPath ?? string.Empty;
            StageMediaDecodeFailed?.Invoke(this, (path, e.ErrorException?.HResult ?? -1));
        }

        public void Dispose()
        {
            _canvas.ClearStageVisual(0);
            _canvas.HideFuayeLayer(0);
            _masterWindow?.DetachMasterCanvas(_canvas);
            _masterWindow = null;
            foreach (var window in _windows.Values) window.CloseProgrammatically();
            _windows.Clear();
        }
    }
}
