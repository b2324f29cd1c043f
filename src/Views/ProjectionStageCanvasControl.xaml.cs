/*
 * Plays stage visuals on two alternating decks. Each PlayStageVisual call loads an image or video
 * into the deck that is not active, then reveals it either by fading out the old deck or by fading
 * away a black veil, and finally resets the old deck to a collapsed, empty standby state. Separate
 * generation counters for deck transitions, blackout and the Fuaye layer are captured by each
 * call, so a late animation Completed handler or open callback from a superseded call does
 * nothing. While a video is active, a render-priority timer drives its audio fade-in, a stall
 * watchdog, end-time and loop handling, and position events. The same control also runs a blackout
 * curtain, zoom, offset and mask calibration, and a Fuaye layer with a text overlay, while static
 * caches share decoded bitmaps and video warm-up times across instances.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LordeVio.Models;

namespace LordeVio.Views
{
    public partial class ProjectionStageCanvasControl : UserControl
    {
        /// <summary>
        /// Static, so every instance shares these caches, keyed by full path ignoring case. Stage
        /// and mini decodes are cached separately because they are decoded at different widths
        /// (2560 and 640 pixels).
        /// </summary>
        private static readonly ConcurrentDictionary<string, BitmapSource> StageBitmapCache = new(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, BitmapSource> MiniBitmapCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the last warm-up time per video path, so WarmVideoFileInOsCacheAsync rereads a
        /// file at most once every 5 minutes.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> WarmedVideoOsCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Mirror mode mutes and zeroes all audio, decodes 640-pixel bitmaps, scales calibration
        /// offsets by its own width, and raises no position, completion or Fuaye-ended events.
        /// StandbyDeckBecameIdle is still raised.
        /// </summary>
        public bool IsMiniMonitorMirror { get; init; } = false;

        /// <summary>
        /// PlayStageVisual flips this flag on every call, so the incoming deck is always the
        /// opposite one. It starts false, so the first visual goes to deck A.
        /// </summary>
        private bool _activeDeckIsA;
        /// <summary>
        /// Null means nothing is playing. The monitor tick and the video-end handler return early
        /// in that case.
        /// </summary>
        private StagePlaybackRequest? _activeRequest;
        private readonly DispatcherTimer _mediaMonitorTimer;
        /// <summary>
        /// Each transition-starting call increments its counter and keeps the new value. Completed
        /// handlers compare that value with the current counter. Example: a 2 s fade starts with
        /// generation 5, and another PlayStageVisual at 1 s makes it 6, so the first fade's
        /// Completed sees 5 != 6 and leaves the decks alone.
        /// </summary>
        private long _transitionGeneration = 0;
        private long _blackoutGeneration = 0;
        private long _fuayeGeneration = 0;
        /// <summary>
        /// True while ClearStageVisual's veil is fading to black. PlayStageVisual reads and resets
        /// it, so an interrupted clear dims the outgoing deck instead of restarting the veil.
        /// </summary>
        private bool _isClearingStageWithVeil = false;
        /// <summary>
        /// Reveals an incoming video every 120 ms until MediaOpened or the first tick calls
        /// RevealOnce, which stops it.
        /// </summary>
        private DispatcherTimer? _pendingOpenFallbackTimer;

        /// <summary>
        /// Percentages already clamped to 0..45. They are kept so UpdateMaskPixelSizes can
        /// recompute pixel sizes after a resize.
        /// </summary>
        private double _maskTopPct = 0; private double _maskBottomPct = 0; private double _maskLeftPct = 0; private double _maskRightPct = 0;
        private double _activeVideoTargetVolume;
        private double _activeVideoFadeInDuration;
        /// <summary>
        /// Start time is the base for the audio fade-in and is reset at reveal. Open time is the
        /// base for the watchdog delays. The advanced flag ends the watchdog once the position
        /// moves. The kick count caps the watchdog at two retries.
        /// </summary>
        private DateTime _activeVideoStartedUtc;
        private DateTime _activeVideoOpenedUtc;
        private bool _activeVideoOpened = false;
        private bool _hasActiveVideoAdvanced = false;
        private int _activeVideoWatchdogKicks = 0;
        /// <summary>
        /// One-shot reveal callbacks, one per deck. They are cleared each time a deck is reloaded,
        /// so a MediaOpened from an earlier load cannot reuse an old callback.
        /// </summary>
        private Action? _pendingDeckAMediaOpenedCallback;
        private Action? _pendingDeckBMediaOpenedCallback;

        /// <summary>
        /// Reads the live animated opacity, so mid-fade this returns a value between 0 and 1.
        /// </summary>
        public double CurrentBlackoutOpacity => BlackoutCurtainBorder.Opacity;

        /// <summary>
        /// Returns zero when the active deck's video is hidden or has no source, for example while
        /// an image is showing.
        /// </summary>
        public TimeSpan ActiveVideoPosition
        {
            get
            {
                var media = _activeDeckIsA ? DeckAVideo : DeckBVideo;
                if (media.Visibility != Visibility.Visible || media.Source is null)
                {
                    return TimeSpan.Zero;
                }
                return media.Position;
            }
        }

        /// <summary>
        /// PlaybackPositionUpdated fires on every monitor tick with IsRunning true. It fires with
        /// zero values and false when an image starts or the stage is cleared.
        /// </summary>
        public event EventHandler? ActiveMediaCompleted;
        public event EventHandler? FuayeVideoEnded;
        public event EventHandler? StandbyDeckBecameIdle;
        public event EventHandler<(TimeSpan Position, TimeSpan Duration, bool IsRunning)>? PlaybackPositionUpdated;

        /// <summary>
        /// Exposes the root grid. Its size also drives the mask pixel sizes and the mirror's offset
        /// scaling.
        /// </summary>
        public FrameworkElement VisualSurface => RootViewportGrid;

        /// <summary>
        /// Set by each ShowFuayeSlide and read when the Fuaye video ends.
        /// </summary>
        private bool _fuayeVideoLoop = true;

        public ProjectionStageCanvasControl()
        {
            // The named elements exist only after InitializeComponent, so all handlers are wired
            // after it.
            InitializeComponent();

            // MediaOpened runs whatever one-shot callback is pending for that deck. MediaEnded
            // goes to HandleDeckVideoEnded, which ignores the deck that is not active.
            DeckAVideo.MediaOpened += (_, _) => OnDeckMediaOpened(isDeckA: true);
            DeckBVideo.MediaOpened += (_, _) => OnDeckMediaOpened(isDeckA: false);
            DeckAVideo.MediaEnded += (_, _) => HandleDeckVideoEnded(isDeckA: true);
            DeckBVideo.MediaEnded += (_, _) => HandleDeckVideoEnded(isDeckA: false);
            FuayeVideo.MediaEnded += (_, _) => HandleFuayeVideoEnded();

            // A 120ms monitor tick is visually smooth for the programme timer.
            _mediaMonitorTimer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromMilliseconds(120)
            };
            // The timer is started only for videos. It stops when an image transition finishes,
            // when the stage is cleared, or when a non-looping video ends.
            _mediaMonitorTimer.Tick += MediaMonitorTimer_Tick;
        }

        /// <summary>
        /// Reads the callback and clears the field before invoking it, so each assigned callback
        /// runs at most once even if MediaOpened fires again.
        /// </summary>
        private void OnDeckMediaOpened(bool isDeckA)
        {
            if (isDeckA)
            {
                var cb = _pendingDeckAMediaOpenedCallback;
                _pendingDeckAMediaOpenedCallback = null;
                cb?.Invoke();
            }
            else
            {
                var cb = _pendingDeckBMediaOpenedCallback;
                _pendingDeckBMediaOpenedCallback = null;
                cb?.Invoke();
            }
        }

        private void RootViewportGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The mirror's calibration offsets were scaled to its old width (full HD before
            // layout), as ApplyCalibration does, so they follow the new width.
            if (IsMiniMonitorMirror)
            {
                // Widths at or below 10 count as scale 1, so the first layout from zero size does
                // not divide by a tiny number. Example: going from 1920 to 480 wide gives a factor
                // of 0.25, so an offset X of 100 becomes 25.
                double oldScale = e.PreviousSize.Width > 10.0 ? e.PreviousSize.Width / 1920.0 : 1.0;
                double newScale = e.NewSize.Width > 10.0 ? e.NewSize.Width / 1920.0 : 1.0;
                StageTranslateTransform.X *= newScale / oldScale;
                StageTranslateTransform.Y *= newScale / oldScale;
            }
            // Masks are stored as percentages, so their pixel sizes must be recomputed on every
            // resize.
            UpdateMaskPixelSizes();
        }

        /// <summary>
        /// Removing an animation makes the property fall back to its base value, so the animated
        /// value is read first and written back as the local value. This prevents a visible jump.
        /// The clamped value is returned as the From of the next animation, so a reversed fade
        /// continues from where it was.
        /// </summary>
        private static double FreezeCurrentOpacity(UIElement element)
        {
            double current = Math.Clamp(element.Opacity, 0, 1);
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.Opacity = current;
            return current;
        }

        /// <summary>
        /// Clamps zoom to 40..160 percent, so 200 gives a scale of 1.6. Offsets are clamped to ±800
        /// and scaled for the mirror, so on a 480-wide mirror an offsetX of 300 becomes 75. Before
        /// layout, when the width is at most 10, the scale is 1 and RootViewportGrid_SizeChanged
        /// rescales later.
        /// </summary>
        public void ApplyCalibration(double zoomPercent, double offsetX, double offsetY, double maskTopPct, double maskBottomPct, double maskLeftPct, double maskRightPct)
        {
            double zoomScale = Math.Clamp(zoomPercent, 40, 160) / 100.0;
            StageScaleTransform.ScaleX = zoomScale;
            StageScaleTransform.ScaleY = zoomScale;
            // Calibration offsets are authored in full-HD pixel space. The mini preview renders the same
            // scene into a much smaller WPF viewport, so scale the translation by the real render ratio.
            double miniSceneScale = IsMiniMonitorMirror && RootViewportGrid.ActualWidth > 10.0 ? RootViewportGrid.ActualWidth / 1920.0 : 1.0;
            StageTranslateTransform.X = Math.Clamp(offsetX, -800, 800) * miniSceneScale;
            StageTranslateTransform.Y = Math.Clamp(offsetY, -800, 800) * miniSceneScale;
            _maskTopPct = Math.Clamp(maskTopPct, 0, 45); _maskBottomPct = Math.Clamp(maskBottomPct, 0, 45);
            _maskLeftPct = Math.Clamp(maskLeftPct, 0, 45); _maskRightPct = Math.Clamp(maskRightPct, 0, 45);
            UpdateMaskPixelSizes();
        }

        /// <summary>
        /// Does nothing until the grid has a real size. SizeChanged calls it again later. Example:
        /// a grid 1080 high with a 5 percent top mask gives a 54-pixel band.
        /// </summary>
        private void UpdateMaskPixelSizes()
        {
            double actW = RootViewportGrid.ActualWidth; double actH = RootViewportGrid.ActualHeight;
            if (actW <= 1 || actH <= 1) return;
            TopMaskBorder.Height = Math.Round(actH * (_maskTopPct / 100.0));
            BottomMaskBorder.Height = Math.Round(actH * (_maskBottomPct / 100.0));
            LeftMaskBorder.Width = Math.Round(actW * (_maskLeftPct / 100.0));
            RightMaskBorder.Width = Math.Round(actW * (_maskRightPct / 100.0));
        }

        /// <summary>
        /// Clamps the fade to 0.08..6 s, so even a zero request animates for 0.08 s. Both
        /// directions start from the current opacity, so reversing mid-fade continues smoothly. The
        /// generation check stops an older fade's Completed from forcing its end state after a
        /// newer call.
        /// </summary>
        public void SetBlackout(bool blackout, double fadeSeconds)
        {
            long myGen = ++_blackoutGeneration;
            fadeSeconds = Math.Clamp(fadeSeconds, 0.08, 6.0);

            if (blackout)
            {
                // A hidden curtain starts from 0, whatever opacity value it still stores.
                double currentOpacity = BlackoutCurtainBorder.Visibility == Visibility.Visible ? FreezeCurrentOpacity(BlackoutCurtainBorder) : 0.0;
                BlackoutCurtainBorder.BeginAnimation(UIElement.OpacityProperty, null);
                BlackoutCurtainBorder.Opacity = currentOpacity;
                BlackoutCurtainBorder.Visibility = Visibility.Visible;
                var fadeIn = new DoubleAnimation(currentOpacity, 1.0, TimeSpan.FromSeconds(fadeSeconds)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } };
                // On completion the animation is removed and 1.0 is set locally, so the curtain
                // stays fully black without a running clock.
                fadeIn.Completed += (_, _) => { if (myGen != _blackoutGeneration) return; BlackoutCurtainBorder.BeginAnimation(UIElement.OpacityProperty, null); BlackoutCurtainBorder.Opacity = 1.0; };
                BlackoutCurtainBorder.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            }
            else
            {
                // An already hidden curtain only has its opacity reset to 0, and no animation
                // runs.
                if (BlackoutCurtainBorder.Visibility != Visibility.Visible) { BlackoutCurtainBorder.Opacity = 0.0; return; }
                double currentOpacity = FreezeCurrentOpacity(BlackoutCurtainBorder);
                // A curtain that is already nearly clear collapses at once instead of running an
                // invisible fade.
                if (currentOpacity <= 0.01) { BlackoutCurtainBorder.Opacity = 0.0; BlackoutCurtainBorder.Visibility = Visibility.Collapsed; return; }
                var fadeOut = new DoubleAnimation(currentOpacity, 0.0, TimeSpan.FromSeconds(fadeSeconds)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } };
                fadeOut.Completed += (_, _) => { if (myGen != _blackoutGeneration) return; BlackoutCurtainBorder.BeginAnimation(UIElement.OpacityProperty, null); BlackoutCurtainBorder.Opacity = 0.0; BlackoutCurtainBorder.Visibility = Visibility.Collapsed; };
                BlackoutCurtainBorder.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
        }

        /// <summary>
        /// Decodes both the stage and mini versions on the thread pool into the shared caches. The
        /// bitmaps are frozen, so the UI thread can use them later. Blank, missing or video paths
        /// return a completed task, and decode errors are swallowed.
        /// </summary>
        public static Task PrecacheImageInBackgroundAsync(string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath) || ProjectionMediaHelper.IsVideoFile(filePath)) return Task.CompletedTask;
            return Task.Run(() => { try { GetOrDecodeBitmap(filePath, false); GetOrDecodeBitmap(filePath, true); } catch { } });
        }

        /// <summary>
        /// Background OS-cache priming for video files. Opening a file with shared read access and a
        /// sequential-scan hint hands the kernel a pre-read so the MediaElement's first real read does not
        /// race a cold disk path mid-show. Safe to call from the programme UI thread; never throws and
        /// skips non-existent files or non-video files.
        /// </summary>
        public static Task WarmVideoFileInOsCacheAsync(string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath) || !ProjectionMediaHelper.IsVideoFile(filePath)) return Task.CompletedTask;

            // Uses the full path as key, so relative and absolute spellings share one entry.
            string fullKey = Path.GetFullPath(filePath);
            if (WarmedVideoOsCache.TryGetValue(fullKey, out DateTime lastWarmUtc))
            {
                if ((DateTime.UtcNow - lastWarmUtc).TotalMinutes < 5.0) return Task.CompletedTask;
            }

            // The time is stamped before the read starts, so concurrent calls for the same file
            // within 5 minutes skip. Above 48 entries the whole table is cleared, keeping only
            // this key.
            WarmedVideoOsCache[fullKey] = DateTime.UtcNow;
            if (WarmedVideoOsCache.Count > 48)
            {
                WarmedVideoOsCache.Clear();
                WarmedVideoOsCache[fullKey] = DateTime.UtcNow;
            }

            return Task.Run(() =>
            {
                try
                {
                    // Sequential read of up to 8 MB head + 2 MB tail — enough to prime the container header,
                    // first GOP, and the muxer's trailing chunk tables on both ends of a file.
                    using var stream = new FileStream(fullKey, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, bufferSize: 65_536, FileOptions.SequentialScan);
                    byte[] buffer = new byte[65_536];
                    // Example: for a 100 MB file, 8 MB are read in 64 KB chunks (128 reads), then
                    // the stream seeks to the 98 MB mark and reads the last 2 MB. The tail is read
                    // only when the file is longer than 10 MB, so the tail never overlaps the
                    // head.
                    long length = stream.Length;
                    long headReadTotal = Math.Min(length, 8L * 1024 * 1024);
                    long readSoFar = 0;
                    while (readSoFar < headReadTotal)
                    {
                        int ask = (int)Math.Min(buffer.Length, headReadTotal - readSoFar);
                        int got = stream.Read(buffer, 0, ask);
                        // A read returning 0 means end of stream, which stops the loop early if
                        // the file is shorter than expected.
                        if (got <= 0) break;
                        readSoFar += got;
                    }
                    if (length > headReadTotal + (2L * 1024 * 1024))
                    {
                        long tailStart = length - (2L * 1024 * 1024);
                        stream.Seek(tailStart, SeekOrigin.Begin);
                        // The bytes are discarded, since the reads themselves do the warming.
                        while (stream.Read(buffer, 0, buffer.Length) > 0) { }
                    }
                }
                catch { }
            });
        }

        public void PrewarmMedia(string filePath, double startTimeSeconds = 0.0, string fitMode = "Uniform")
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return;
            // Starts the matching warm-up without awaiting it, so the caller returns at once.
            if (ProjectionMediaHelper.IsVideoFile(filePath)) { _ = WarmVideoFileInOsCacheAsync(filePath); }
            else { _ = PrecacheImageInBackgroundAsync(filePath); }
        }

        /// <summary>
        /// A blank or missing path returns without changing anything. Otherwise the Fuaye layer
        /// fades out over 0.6 s, the new visual loads into the other deck, and the reveal is a
        /// crossfade if the old deck still shows something, or a veil fade if not. Images reveal at
        /// once. Videos wait for MediaOpened or a 120 ms fallback.
        /// </summary>
        public void PlayStageVisual(StagePlaybackRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.FilePath) || !File.Exists(request.FilePath)) return;

            // An old fallback timer's RevealOnce returns on its generation check before it can
            // stop itself, so it is stopped here.
            CancelPendingOpenFallbackTimer();
            HideFuayeLayer(0.6);

            long gen = ++_transitionGeneration;
            bool useA = !_activeDeckIsA;
            bool isVideo = ProjectionMediaHelper.IsVideoFile(request.FilePath);

            UIElement incomingContainer = useA ? DeckAContainer : DeckBContainer;
            Image incomingImage = useA ? DeckAImage : DeckBImage;
            MediaElement incomingVideo = useA ? DeckAVideo : DeckBVideo;
            Grid outgoingContainer = useA ? DeckBContainer : DeckAContainer;
            Image outgoingImage = useA ? DeckBImage : DeckAImage;
            MediaElement outgoingVideo = useA ? DeckBVideo : DeckAVideo;

            // Drops any callback left from this deck's previous load. A new one is assigned below
            // for videos.
            if (useA)
            {
                _pendingDeckAMediaOpenedCallback = null;
            }
            else
            {
                _pendingDeckBMediaOpenedCallback = null;
            }

            double incomingVeilOpacity = StageTransitionVeilBorder.Visibility == Visibility.Visible ? FreezeCurrentOpacity(StageTransitionVeilBorder) : 0.0;
            bool wasClearingWithVeil = _isClearingStageWithVeil;
            _isClearingStageWithVeil = false;
            double outgoingOpacity = outgoingContainer.Visibility == Visibility.Visible ? FreezeCurrentOpacity(outgoingContainer) : 0.0;
            // If a clear was fading in the veil, the outgoing deck is multiplied by the veil's
            // remaining transparency, because the veil is hidden for the crossfade. Example: deck
            // at 1.0 with the veil at 0.6 becomes 0.4, so the brightness carries over.
            if (wasClearingWithVeil && outgoingOpacity > 0.02)
            {
                outgoingOpacity = Math.Clamp(outgoingOpacity * (1.0 - incomingVeilOpacity), 0.0, 1.0);
                outgoingContainer.Opacity = outgoingOpacity;
            }
            // A crossfade needs a visible container above 0.02 opacity that shows either a visible
            // image or a visible video with a source.
            bool hadOutgoingVisual = outgoingContainer.Visibility == Visibility.Visible && outgoingOpacity > 0.02 && (outgoingImage.Visibility == Visibility.Visible || (outgoingVideo.Visibility == Visibility.Visible && outgoingVideo.Source is not null));

            _activeDeckIsA = useA;
            _activeRequest = request;
            Stretch resolvedStretch = ParseStretch(request.FitMode);
            // "Cut" forces a zero fade; otherwise the fade is 0..15 s. RevealIncomingVisual treats
            // anything up to 0.04 s as instant.
            double fadeSec = string.Equals(request.TransitionType, "Cut", StringComparison.OrdinalIgnoreCase) ? 0.0 : Math.Clamp(request.FadeSeconds, 0, 15);

            // The incoming deck sits fully opaque at z 2, under the outgoing deck at z 3. The
            // crossfade fades the outgoing deck away rather than fading the incoming one in.
            incomingContainer.BeginAnimation(UIElement.OpacityProperty, null);
            incomingContainer.Opacity = 1.0;
            incomingContainer.Visibility = Visibility.Visible;
            Panel.SetZIndex(incomingContainer, 2);
            if (hadOutgoingVisual)
            {
                outgoingContainer.BeginAnimation(UIElement.OpacityProperty, null);
                outgoingContainer.Opacity = outgoingOpacity;
                outgoingContainer.Visibility = Visibility.Visible;
                Panel.SetZIndex(outgoingContainer, 3);
                HideTransitionVeilImmediate();
            }
            else
            {
                // With nothing to crossfade from, the old deck is reset now and the veil covers
                // the stage. For a video, the veil goes up even on a cut and covers the deck until
                // RevealOnce runs.
                CleanupDeckToStandby(outgoingContainer, outgoingImage, outgoingVideo);
                if (fadeSec > 0.04 || isVideo)
                {
                    StageTransitionVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
                    // A partly visible veil is reused as it is, unless it belonged to a clear in
                    // progress. Otherwise the veil starts fully black.
                    StageTransitionVeilBorder.Opacity = incomingVeilOpacity > 0.02 && !wasClearingWithVeil ? incomingVeilOpacity : 1.0;
                    StageTransitionVeilBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    HideTransitionVeilImmediate();
                }
            }

            if (!isVideo)
            {
                StopMediaElementSafe(incomingVideo);
                incomingVideo.Visibility = Visibility.Collapsed;
                incomingImage.Stretch = resolvedStretch;
                // Images load synchronously from the cache or a fresh decode, and are revealed in
                // the same call.
                incomingImage.Source = GetOrDecodeBitmap(request.FilePath, IsMiniMonitorMirror);
                incomingImage.Visibility = Visibility.Visible;
                _activeVideoTargetVolume = 0.0;

                if (!IsMiniMonitorMirror)
                {
                    PlaybackPositionUpdated?.Invoke(this, (TimeSpan.Zero, TimeSpan.Zero, false));
                }
                RevealIncomingVisual(gen, hadOutgoingVisual, outgoingContainer, outgoingImage, outgoingVideo, fadeSec, isVideo: false);
            }
            else
            {
                incomingImage.Source = null;
                incomingImage.Visibility = Visibility.Collapsed;
                StopMediaElementSafe(incomingVideo);
                incomingVideo.Stretch = resolvedStretch;
                // Mirror volume is always 0. Example: with a target of 0.8 and a 2 s fade-in, the
                // video starts at volume 0 and the monitor tick raises it to 0.4 after 1 s. A
                // target at or below 0.001 mutes the video.
                float safeTargetVol = IsMiniMonitorMirror ? 0.0f : Math.Clamp(request.TargetVolume, 0f, 1f);
                _activeVideoTargetVolume = safeTargetVol;
                _activeVideoFadeInDuration = request.AudioFadeInSeconds;
                double initialVol = (_activeVideoFadeInDuration > 0.05 && _activeVideoTargetVolume > 0.001) ? 0.0 : _activeVideoTargetVolume;
                incomingVideo.IsMuted = IsMiniMonitorMirror || _activeVideoTargetVolume <= 0.001;
                incomingVideo.Volume = initialVol;
                incomingVideo.Visibility = Visibility.Visible;
                // Resets the per-video state read by MediaMonitorTimer_Tick.
                _activeVideoOpened = false;
                _hasActiveVideoAdvanced = false;
                _activeVideoWatchdogKicks = 0;
                _activeVideoStartedUtc = DateTime.UtcNow;
                _activeVideoOpenedUtc = DateTime.UtcNow;
                bool revealStarted = false;
                // Called from both MediaOpened and the fallback timer. The generation check drops
                // calls from superseded loads. Only MediaOpened marks the video opened and seeks
                // to the start time, even if the fallback already revealed. The reveal itself runs
                // once.
                void RevealOnce(bool fromMediaOpened)
                {
                    if (gen != _transitionGeneration) return;
                    if (fromMediaOpened)
                    {
                        _activeVideoOpened = true;
                        _activeVideoOpenedUtc = DateTime.UtcNow;
                        if (request.StartTimeSeconds > 0.05) { try { incomingVideo.Position = TimeSpan.FromSeconds(request.StartTimeSeconds); } catch { } }
                    }
                    if (revealStarted) return;
                    revealStarted = true;
                    CancelPendingOpenFallbackTimer();
                    // The audio fade-in is timed from the reveal, not from the load.
                    _activeVideoStartedUtc = DateTime.UtcNow;
                    _mediaMonitorTimer.Start();
                    RevealIncomingVisual(gen, hadOutgoingVisual, outgoingContainer, outgoingImage, outgoingVideo, fadeSec, isVideo: true);
                }

                if (useA) _pendingDeckAMediaOpenedCallback = () => RevealOnce(fromMediaOpened: true);
                else _pendingDeckBMediaOpenedCallback = () => RevealOnce(fromMediaOpened: true);

                _pendingOpenFallbackTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(120) };
                _pendingOpenFallbackTimer.Tick += (_, _) => RevealOnce(fromMediaOpened: false);
                _pendingOpenFallbackTimer.Start();

                // The source is set only after the callback and fallback exist, so both are in
                // place when MediaOpened fires.
                incomingVideo.Source = new Uri(request.FilePath, UriKind.Absolute);
                incomingVideo.Play();
                // The monitor runs from the load onward, so the watchdog and position events work
                // before the reveal.
                _mediaMonitorTimer.Start();
            }
        }

        private void CancelPendingOpenFallbackTimer()
        {
            if (_pendingOpenFallbackTimer is not null) { _pendingOpenFallbackTimer.Stop(); _pendingOpenFallbackTimer = null; }
        }

        private void HideTransitionVeilImmediate()
        {
            StageTransitionVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
            StageTransitionVeilBorder.Opacity = 0.0;
            StageTransitionVeilBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles three cases. An instant fade cleans up at once. If an old visual exists, its
        /// opacity and audio fade over fadeSec while the incoming deck waits opaque underneath.
        /// Otherwise the veil fades from its current value to 0. Each finished path resets the old
        /// deck, stops the monitor for images, and raises StandbyDeckBecameIdle; superseded
        /// generations skip this.
        /// </summary>
        private void RevealIncomingVisual(long gen, bool hadOutgoingVisual, Grid outgoingContainer, Image outgoingImage, MediaElement outgoingVideo, double fadeSec, bool isVideo)
        {
            if (fadeSec <= 0.04)
            {
                HideTransitionVeilImmediate();
                CleanupDeckToStandby(outgoingContainer, outgoingImage, outgoingVideo);
                if (!isVideo) _mediaMonitorTimer.Stop();
                StandbyDeckBecameIdle?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (hadOutgoingVisual)
            {
                HideTransitionVeilImmediate();
                double outgoingOpacity = FreezeCurrentOpacity(outgoingContainer);
                // Audio fades only when the outgoing video is audible. Its running volume
                // animation is removed first, so a half-finished fade continues from the current
                // volume.
                if (!IsMiniMonitorMirror && outgoingVideo.Visibility == Visibility.Visible && outgoingVideo.Volume > 0.001)
                {
                    double currentVol = outgoingVideo.Volume;
                    outgoingVideo.BeginAnimation(MediaElement.VolumeProperty, null);
                    outgoingVideo.Volume = currentVol;
                    outgoingVideo.BeginAnimation(MediaElement.VolumeProperty, new DoubleAnimation(currentVol, 0.0, TimeSpan.FromSeconds(fadeSec)));
                }

                var fadeOut = new DoubleAnimation(outgoingOpacity, 0, TimeSpan.FromSeconds(fadeSec)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } };
                fadeOut.Completed += (_, _) =>
                {
                    if (gen != _transitionGeneration) return;
                    CleanupDeckToStandby(outgoingContainer, outgoingImage, outgoingVideo);
                    if (!isVideo) _mediaMonitorTimer.Stop();
                    StandbyDeckBecameIdle?.Invoke(this, EventArgs.Empty);
                };
                outgoingContainer.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
            else
            {
                CleanupDeckToStandby(outgoingContainer, outgoingImage, outgoingVideo);
                // A hidden veil counts as fully black, so the fade starts from 1.0.
                double currentVeil = StageTransitionVeilBorder.Visibility == Visibility.Visible ? FreezeCurrentOpacity(StageTransitionVeilBorder) : 1.0;
                StageTransitionVeilBorder.Opacity = currentVeil;
                StageTransitionVeilBorder.Visibility = Visibility.Visible;
                var veilFade = new DoubleAnimation(currentVeil, 0.0, TimeSpan.FromSeconds(fadeSec)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } };
                veilFade.Completed += (_, _) =>
                {
                    if (gen != _transitionGeneration) return;
                    HideTransitionVeilImmediate();
                    if (!isVideo) _mediaMonitorTimer.Stop();
                    StandbyDeckBecameIdle?.Invoke(this, EventArgs.Empty);
                };
                StageTransitionVeilBorder.BeginAnimation(UIElement.OpacityProperty, veilFade);
            }
        }

        /// <summary>
        /// Increments the generation, so pending reveals and fades from PlayStageVisual are
        /// ignored. It clears at once when no deck is visible or the fade is at most 0.04 s.
        /// Otherwise it fades the veil to black with EaseOut and fades out the audio, then resets
        /// both decks and hides the veil. fadeSeconds is used unclamped here.
        /// </summary>
        public void ClearStageVisual(double fadeSeconds = 0.8)
        {
            CancelPendingOpenFallbackTimer();
            long gen = ++_transitionGeneration;
            _activeRequest = null;
            _mediaMonitorTimer.Stop();
            if (!IsMiniMonitorMirror) PlaybackPositionUpdated?.Invoke(this, (TimeSpan.Zero, TimeSpan.Zero, false));

            // A deck counts as showing only if it is visible and above 0.01 opacity.
            bool isDeckVisible = (DeckAContainer.Visibility == Visibility.Visible && DeckAContainer.Opacity > 0.01) || (DeckBContainer.Visibility == Visibility.Visible && DeckBContainer.Opacity > 0.01);
            if (!isDeckVisible || fadeSeconds <= 0.04)
            {
                _isClearingStageWithVeil = false;
                HideTransitionVeilImmediate();
                CleanupDeckToStandby(DeckAContainer, DeckAImage, DeckAVideo);
                CleanupDeckToStandby(DeckBContainer, DeckBImage, DeckBVideo);
                return;
            }

            FadeOutDeckAudioIfPlaying(DeckAVideo, fadeSeconds);
            FadeOutDeckAudioIfPlaying(DeckBVideo, fadeSeconds);
            // Lets a PlayStageVisual that interrupts this fade carry the veil's darkness over to
            // the outgoing deck.
            _isClearingStageWithVeil = true;
            double currentVeilOpacity = StageTransitionVeilBorder.Visibility == Visibility.Visible ? FreezeCurrentOpacity(StageTransitionVeilBorder) : 0.0;
            StageTransitionVeilBorder.Opacity = currentVeilOpacity;
            StageTransitionVeilBorder.Visibility = Visibility.Visible;
            var fadeToBlack = new DoubleAnimation(currentVeilOpacity, 1.0, TimeSpan.FromSeconds(fadeSeconds)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } };
            fadeToBlack.Completed += (_, _) =>
            {
                if (gen != _transitionGeneration) return;
                _isClearingStageWithVeil = false;
                CleanupDeckToStandby(DeckAContainer, DeckAImage, DeckAVideo);
                CleanupDeckToStandby(DeckBContainer, DeckBImage, DeckBVideo);
                HideTransitionVeilImmediate();
            };
            StageTransitionVeilBorder.BeginAnimation(UIElement.OpacityProperty, fadeToBlack);
        }

        /// <summary>
        /// Starts from the current volume after removing any running volume animation, so repeated
        /// calls do not jump. Mirrors and silent videos are left alone.
        /// </summary>
        private void FadeOutDeckAudioIfPlaying(MediaElement vid, double fadeSeconds)
        {
            if (!IsMiniMonitorMirror && vid.Visibility == Visibility.Visible && vid.Volume > 0.001)
            {
                double currentVol = vid.Volume;
                vid.BeginAnimation(MediaElement.VolumeProperty, null);
                vid.Volume = currentVol;
                vid.BeginAnimation(MediaElement.VolumeProperty, new DoubleAnimation(currentVol, 0.0, TimeSpan.FromSeconds(fadeSeconds)));
            }
        }

        /// <summary>
        /// Returns a deck to its standby state: empty, transparent, collapsed and at z 0. The
        /// opacity animation is removed first, or it would override the 0.
        /// </summary>
        private static void CleanupDeckToStandby(Grid container, Image img, MediaElement vid)
        {
            container.BeginAnimation(UIElement.OpacityProperty, null);
            container.Opacity = 0.0;
            container.Visibility = Visibility.Collapsed;
            Panel.SetZIndex(container, 0);
            img.Source = null;
            img.Visibility = Visibility.Collapsed;
            vid.BeginAnimation(MediaElement.VolumeProperty, null);
            StopMediaElementSafe(vid);
            vid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Removes the volume animation, stops, closes and clears the source. Exceptions are
        /// swallowed so the remaining cleanup steps still run.
        /// </summary>
        private static void StopMediaElementSafe(MediaElement media)
        {
            try
            {
                media.BeginAnimation(MediaElement.VolumeProperty, null);
                media.Stop();
                media.Close();
                media.Source = null;
            }
            catch { }
        }

        /// <summary>
        /// Runs every 120 ms while a video deck is active. Each tick applies the audio fade-in,
        /// runs the stall watchdog, reports position, and handles the request's end time.
        /// </summary>
        private void MediaMonitorTimer_Tick(object? sender, EventArgs e)
        {
            if (_activeRequest is not { } active) return;
            var activeVideo = _activeDeckIsA ? DeckAVideo : DeckBVideo;
            if (activeVideo.Visibility != Visibility.Visible || activeVideo.Source is null) return;

            // The volume is the target times the elapsed fraction. Example: target 0.8, fade 2 s
            // and 0.5 s elapsed give 0.2.
            if (!IsMiniMonitorMirror && _activeVideoTargetVolume > 0.001 && _activeVideoFadeInDuration > 0.05)
            {
                double elapsed = (DateTime.UtcNow - _activeVideoStartedUtc).TotalSeconds;
                double fade = Math.Clamp(elapsed / _activeVideoFadeInDuration, 0.0, 1.0);
                activeVideo.Volume = _activeVideoTargetVolume * fade;
            }

            var pos = activeVideo.Position;
            var dur = activeVideo.NaturalDuration.HasTimeSpan ? activeVideo.NaturalDuration.TimeSpan : TimeSpan.Zero;

            // The video counts as moving once its position passes the start by 40 ms. Until then,
            // once it is opened or has a known duration, the watchdog pauses it, seeks to start+16
            // ms and plays. It does this after 280 ms, then after 650 ms, at most twice.
            if (!_hasActiveVideoAdvanced && pos.TotalSeconds > active.StartTimeSeconds + 0.04) _hasActiveVideoAdvanced = true;
            else if (!_hasActiveVideoAdvanced && (_activeVideoOpened || dur.TotalSeconds > 0.05))
            {
                if (_activeVideoWatchdogKicks < 2)
                {
                    double elapsedMs = (DateTime.UtcNow - _activeVideoOpenedUtc).TotalMilliseconds;
                    double delayMs = _activeVideoWatchdogKicks == 0 ? 280 : 650;
                    if (elapsedMs >= delayMs)
                    {
                        _activeVideoWatchdogKicks++;
                        try
                        {
                            double safeStart = Math.Max(0.016, active.StartTimeSeconds + 0.016);
                            // A start at or past a known duration restarts from zero. Example:
                            // start 10 s and duration 8 s give 10.016 ≥ 8, so 0 is used.
                            if (dur.TotalSeconds > 0.1 && safeStart >= dur.TotalSeconds) safeStart = 0;
                            activeVideo.Pause(); activeVideo.Position = TimeSpan.FromSeconds(safeStart); activeVideo.Play();
                        }
                        catch { }
                    }
                }
            }

            if (!IsMiniMonitorMirror) PlaybackPositionUpdated?.Invoke(this, (pos, dur, true));

            // An end time applies only above 0.1 s. Looping seeks back to the start; otherwise the
            // request ends as if the media had finished.
            if (active.EndTimeSeconds > 0.1 && pos.TotalSeconds >= active.EndTimeSeconds)
            {
                if (active.Loop) { activeVideo.Position = TimeSpan.FromSeconds(Math.Max(0, active.StartTimeSeconds)); activeVideo.Play(); }
                else HandleDeckVideoEnded(_activeDeckIsA);
            }
        }

        /// <summary>
        /// Ignores the standby deck and calls with no active request. A looping request restarts
        /// from its start time. Otherwise the monitor stops, and BlackoutOnEnd clears the stage
        /// with at least a 0.6 s fade, while other behaviours pause the video where it is. The
        /// request is captured first because ClearStageVisual sets it to null.
        /// </summary>
        private void HandleDeckVideoEnded(bool isDeckA)
        {
            if (isDeckA != _activeDeckIsA || _activeRequest is null) return;
            var vidNode = isDeckA ? DeckAVideo : DeckBVideo;
            var active = _activeRequest;

            if (active.Loop) { try { vidNode.Position = TimeSpan.FromSeconds(Math.Max(0, active.StartTimeSeconds)); vidNode.Play(); } catch { } return; }

            _mediaMonitorTimer.Stop();
            if (active.EndBehavior == ProjectionEndBehavior.BlackoutOnEnd) ClearStageVisual(Math.Max(0.6, active.FadeSeconds));
            else { try { vidNode.Pause(); } catch { } }

            if (!IsMiniMonitorMirror) ActiveMediaCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts the Fuaye layer at z 5, above the decks, which sit at z 0..3 here. It then loads
        /// the image or video and fades its veil out over 0.65 s. The new generation voids a
        /// pending HideFuayeLayer completion, so a slide shown during a hide stays up. A blank or
        /// missing path brings the layer up with no media.
        /// </summary>
        public void ShowFuayeSlide(string? mediaPath, bool videoMuted, bool loopSingleVideo)
        {
            long fGen = ++_fuayeGeneration;
            _fuayeVideoLoop = loopSingleVideo;
            Panel.SetZIndex(FuayeStageLayer, 5);

            // A layer coming up from hidden starts behind a solid veil; otherwise the current veil
            // opacity is frozen and carried over into the new fade.
            double currentVeilOpacity = FuayeStageLayer.Visibility != Visibility.Visible ? 1.0 : (FuayeFadeVeilBorder.Visibility == Visibility.Visible ? FreezeCurrentOpacity(FuayeFadeVeilBorder) : 0.0);

            FuayeStageLayer.BeginAnimation(UIElement.OpacityProperty, null);
            FuayeStageLayer.Opacity = 1.0;
            FuayeStageLayer.Visibility = Visibility.Visible;

            // Now safely wipe and load the new incoming media
            StopMediaElementSafe(FuayeVideo);
            FuayeVideo.Visibility = Visibility.Collapsed;
            FuayeImage.Source = null;
            FuayeImage.Visibility = Visibility.Collapsed;

            if (!string.IsNullOrWhiteSpace(mediaPath) && File.Exists(mediaPath))
            {
                if (ProjectionMediaHelper.IsVideoFile(mediaPath))
                {
                    bool muteFuaye = IsMiniMonitorMirror || videoMuted;
                    FuayeVideo.IsMuted = muteFuaye;
                    // An unmuted Fuaye video always plays at a fixed volume of 0.70.
                    FuayeVideo.Volume = muteFuaye ? 0.0 : 0.70;
                    FuayeVideo.Visibility = Visibility.Visible;
                    FuayeVideo.Source = new Uri(mediaPath, UriKind.Absolute);
                    FuayeVideo.Play();
                }
                else
                {
                    FuayeImage.Source = GetOrDecodeBitmap(mediaPath, IsMiniMonitorMirror);
                    FuayeImage.Visibility = Visibility.Visible;
                }
            }

            // Apply and fade out the veil smoothly
            if (currentVeilOpacity > 0.02)
            {
                // The veil starts from the carried-over opacity, so a slide change during a fade
                // continues without a flash.
                FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
                FuayeFadeVeilBorder.Opacity = currentVeilOpacity;
                FuayeFadeVeilBorder.Visibility = Visibility.Visible;
                var veilFadeOut = new DoubleAnimation(currentVeilOpacity, 0.0, TimeSpan.FromSeconds(0.65)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } };
                veilFadeOut.Completed += (_, _) =>
                {
                    if (fGen != _fuayeGeneration) return;
                    FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
                    FuayeFadeVeilBorder.Opacity = 0.0;
                    FuayeFadeVeilBorder.Visibility = Visibility.Collapsed;
                };
                FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, veilFadeOut);
            }
            else
            {
                FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
                FuayeFadeVeilBorder.Opacity = 0.0;
                FuayeFadeVeilBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The box is shown only if the welcome is enabled with a non-blank title or subtitle, or a
        /// countdown has text. Each line is then toggled on its own. Example: a blank title with
        /// subtitle "x" shows the box with only the subtitle. Unknown position strings fall back to
        /// the centre.
        /// </summary>
        public void UpdateFuayeOverlay(bool showWelcomeText, string welcomeTitle, string welcomeSubtitle, bool showCountdown, string countdownText, string overlayPosition)
        {
            bool hasWelcome = showWelcomeText && (!string.IsNullOrWhiteSpace(welcomeTitle) || !string.IsNullOrWhiteSpace(welcomeSubtitle));
            bool hasCountdown = showCountdown && !string.IsNullOrWhiteSpace(countdownText);
            bool showOverlay = hasWelcome || hasCountdown;

            FuayeOverlayPositionBox.Visibility = showOverlay ? Visibility.Visible : Visibility.Collapsed;
            if (!showOverlay) return;

            FuayeWelcomeTitleText.Text = welcomeTitle ?? string.Empty;
            FuayeWelcomeTitleText.Visibility = showWelcomeText && !string.IsNullOrWhiteSpace(welcomeTitle) ? Visibility.Visible : Visibility.Collapsed;
            FuayeWelcomeSubText.Text = welcomeSubtitle ?? string.Empty;
            FuayeWelcomeSubText.Visibility = showWelcomeText && !string.IsNullOrWhiteSpace(welcomeSubtitle) ? Visibility.Visible : Visibility.Collapsed;
            FuayeCountdownClockText.Text = countdownText ?? string.Empty;
            FuayeCountdownClockText.Visibility = hasCountdown ? Visibility.Visible : Visibility.Collapsed;

            (HorizontalAlignment hAlign, VerticalAlignment vAlign) = overlayPosition switch
            {
                "TopCenter" => (HorizontalAlignment.Center, VerticalAlignment.Top),
                "BottomCenter" => (HorizontalAlignment.Center, VerticalAlignment.Bottom),
                "BottomLeft" => (HorizontalAlignment.Left, VerticalAlignment.Bottom),
                "BottomRight" => (HorizontalAlignment.Right, VerticalAlignment.Bottom),
                _ => (HorizontalAlignment.Center, VerticalAlignment.Center)
            };
            FuayeOverlayPositionBox.HorizontalAlignment = hAlign;
            FuayeOverlayPositionBox.VerticalAlignment = vAlign;
        }

        /// <summary>
        /// Does nothing when the layer is hidden, and then the generation is not incremented, so a
        /// running show is not voided. It collapses at once when the fade is at most 0.05 s or the
        /// veil is already at least 0.98. Otherwise the veil fades to black before the media is
        /// released and the layer collapses.
        /// </summary>
        public void HideFuayeLayer(double fadeSeconds = 1.0)
        {
            if (FuayeStageLayer.Visibility != Visibility.Visible) return;
            long fGen = ++_fuayeGeneration;
            
            double currentVeilOpacity = (FuayeFadeVeilBorder.Visibility == Visibility.Visible) ? FreezeCurrentOpacity(FuayeFadeVeilBorder) : 0.0;
            
            if (fadeSeconds <= 0.05 || currentVeilOpacity >= 0.98)
            {
                StopMediaElementSafe(FuayeVideo);
                FuayeImage.Source = null;
                FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
                FuayeFadeVeilBorder.Opacity = 0.0;
                FuayeFadeVeilBorder.Visibility = Visibility.Collapsed;
                FuayeStageLayer.Visibility = Visibility.Collapsed;
                return;
            }

            FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
            FuayeFadeVeilBorder.Opacity = currentVeilOpacity;
            FuayeFadeVeilBorder.Visibility = Visibility.Visible;
            var veilFadeIn = new DoubleAnimation(currentVeilOpacity, 1.0, TimeSpan.FromSeconds(fadeSeconds)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } };
            veilFadeIn.Completed += (_, _) =>
            {
                if (fGen != _fuayeGeneration) return;
                StopMediaElementSafe(FuayeVideo);
                FuayeImage.Source = null;
                FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, null);
                FuayeFadeVeilBorder.Opacity = 0.0;
                FuayeFadeVeilBorder.Visibility = Visibility.Collapsed;
                FuayeStageLayer.Visibility = Visibility.Collapsed;
            };
            FuayeFadeVeilBorder.BeginAnimation(UIElement.OpacityProperty, veilFadeIn);
        }

        /// <summary>
        /// Looping restarts the video from zero. Otherwise FuayeVideoEnded is raised, except in
        /// mirror mode.
        /// </summary>
        private void HandleFuayeVideoEnded()
        {
            if (_fuayeVideoLoop) { try { FuayeVideo.Position = TimeSpan.Zero; FuayeVideo.Play(); } catch { } }
            else if (!IsMiniMonitorMirror) FuayeVideoEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Null or any other text gives Uniform.
        /// </summary>
        private static Stretch ParseStretch(string? fitMode) => fitMode switch { "UniformToFill" => Stretch.UniformToFill, "Fill" => Stretch.Fill, _ => Stretch.Uniform };

        /// <summary>
        /// Returns null for blank or missing paths. Results are cached per resolution by full path.
        /// When a cache reaches 24 entries it is emptied before the new entry is added. A failed
        /// decode is not cached, so the next call tries again.
        /// </summary>
        public static BitmapSource? GetOrDecodeBitmap(string? filePath, bool miniResolution)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return null;
            var cache = miniResolution ? MiniBitmapCache : StageBitmapCache;
            string fullKey = Path.GetFullPath(filePath);
            if (cache.TryGetValue(fullKey, out var cached)) return cached;
            if (cache.Count >= 24) cache.Clear();
            var decoded = LoadBitmapNoLock(fullKey, miniResolution ? 640 : 2560);
            if (decoded is not null) cache[fullKey] = decoded;
            return decoded;
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit, and Freeze makes the bitmap usable from any
        /// thread. A width of 0 or less decodes at full size. If the first attempt throws, it
        /// retries without the colour-profile option or the decode width, and returns null if that
        /// also fails.
        /// </summary>
        public static BitmapImage? LoadBitmapNoLock(string filePath, int maxDecodeWidth = 2560)
        {
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                if (maxDecodeWidth > 0) bi.DecodePixelWidth = maxDecodeWidth;
                bi.UriSource = new Uri(filePath, UriKind.Absolute);
                bi.EndInit(); bi.Freeze();
                return bi;
            }
            catch
            {
                try { var bi = new BitmapImage(); bi.BeginInit(); bi.CacheOption = BitmapCacheOption.OnLoad; bi.UriSource = new Uri(filePath, UriKind.Absolute); bi.EndInit(); bi.Freeze(); return bi; } catch { return null; }
            }
        }
    }
}
