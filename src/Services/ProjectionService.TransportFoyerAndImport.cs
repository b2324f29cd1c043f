/*
 * Drives the stage transport (play, pause, resume and seek) for the live video and the selected
 * cued item, runs the Fuaye slide projection, and imports media into the Fuaye slide list and the
 * projection Items list. The transport and Fuaye methods share state fields such as
 * _isLiveVideoPaused, _activeStageItem, _isFuayeCurrentlyShowingOnStage and
 * _currentFuayeSlideIndex. Each mutating method sets those fields first, then pushes the new state
 * to the stage host and mini monitor, and then raises property-change notifications so bound views
 * read the updated values. Imports probe files on the thread pool and then add items on the
 * calling context. Videos that are unsupported, or 4K when auto-optimize is on, are converted in
 * the background; a stage decode failure can also start that conversion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NAudio.Wave;
using LordeVio.Models;
using LordeVio.Views;

namespace LordeVio.Services
{
    public sealed partial class ProjectionService : ObservableObject, IDisposable
    {
        // ======================================================================
        // UNIFIED TRANSPORT — Live Video + Cued Video Universal Controls
        // ======================================================================

        /// <summary>
        /// Global "Oynat" (Play) button logic. Works for Live+Cued/Paused videos,
        /// Live-Paused (Smart Resume) videos, and Cued images/videos.
        /// </summary>
        public void PlayOrResumeTransport()
        {
            // With live video on stage, a paused video is resumed. Otherwise the selected item is
            // played only if it is not already the live item, so pressing play on the running live
            // item does nothing.
            if (IsLiveVideoOnStage)
            {
                if (_isLiveVideoPaused)
                {
                    ResumeLiveStageVideo();
                }
                else if (_selectedItem != null && !_selectedItem.IsLiveOnStage)
                {
                    PlayProjectionItemOnStage(_selectedItem);
                }
            }
            else if (_selectedItem != null)
            {
                // With no live video, the selected image or video is sent to the stage. With
                // nothing selected the call does nothing.
                PlayProjectionItemOnStage(_selectedItem);
            }
        }

        /// <summary>
        /// Freeze / unfreeze playback exactly at current playhead seconds.
        /// </summary>
        public void TogglePauseLiveStageVideo()
        {
            // This is a no-op unless a live video is on stage. The current paused flag alone
            // decides between resume and pause.
            if (!IsLiveVideoOnStage) return;
            
            if (_isLiveVideoPaused)
            {
                ResumeLiveStageVideo();
            }
            else
            {
                PauseLiveStageVideo();
            }
        }

        /// <summary>
        /// Freezes the live video and clears the ending-soon state and badge, both on the service
        /// and on the active item. ResumeLiveStageVideo recomputes them from the stored position.
        /// </summary>
        public void PauseLiveStageVideo()
        {
            if (!IsLiveVideoOnStage) return;
            
            _isLiveVideoPaused = true;
            _isLiveVideoPlaying = false;
            // The stage host and mini monitor are optional here, so the pause state is still
            // recorded when either window is absent.
            _stageHost?.PauseStageVideo();
            _miniMonitorWindow?.SetVideoPaused(true);

            _isLiveVideoEndingSoon = false;
            _endingSoonBadgeText = string.Empty;
            if (_activeStageItem != null)
            {
                _activeStageItem.IsLivePaused = true;
                _activeStageItem.IsLiveEndingSoon = false;
                _activeStageItem.LiveRemainingBadgeText = string.Empty;
            }
            // The label and notifications come last, so every bound property is re-read after the
            // flags above have changed.
            UpdateLiveStageStatusLabel();
            NotifyTransportPropertiesChanged();
        }

        public void ResumeLiveStageVideo()
        {
            if (!IsLiveVideoOnStage) return;

            _isLiveVideoPaused = false;
            // While blackout is active the video is marked neither paused nor playing. It is
            // un-paused but not counted as playing.
            _isLiveVideoPlaying = !_isBlackoutActive;
            _stageHost?.ResumeStageVideo();
            _miniMonitorWindow?.SetVideoPaused(false);

            if (_activeStageItem != null)
            {
                _activeStageItem.IsLivePaused = false;
            }
            // Recomputes timing from the last known position and duration. This restores the
            // ending-soon flag and badge that PauseLiveStageVideo cleared.
            UpdateLiveVideoTiming(_liveVideoPositionSec, _liveVideoDurationSec);
            UpdateLiveStageStatusLabel();
            NotifyTransportPropertiesChanged();
        }

        /// <summary>
        /// Forward (+) or Rewind (-) seconds handling for Live stage and Staged thumbnails.
        /// </summary>
        public void StepTransportSeconds(double deltaSeconds)
        {
            // Steps are relative to the live playhead, or to the effective cued start for a
            // selected cued video; otherwise nothing happens. The target is passed on unclamped:
            // position 42.5 with delta -10 seeks to 32.5, and position 4 with delta -10 passes -6.
            if (IsLiveVideoOnStage)
            {
                SeekLiveOrCuedSeconds(_liveVideoPositionSec + deltaSeconds);
            }
            else if (IsSelectedCuedVideo && _selectedItem != null)
            {
                SeekLiveOrCuedSeconds(GetEffectiveCuedStartSeconds(_selectedItem) + deltaSeconds);
            }
        }

        /// <summary>
        /// Parses typed clock in "Başlangıç (Start)" text box or triggers immediate Seek.
        /// </summary>
        public void ApplyTypedStartOrSeek()
        {
            // The start box text is parsed as a clock or as plain seconds. The result is used only
            // when live video is on stage or when the selected item is a video.
            double typedSeconds = CueItem.ParseClockOrSeconds(_cuedStartInputText);
            
            // Live video context: apply immediate precise seek
            if (IsLiveVideoOnStage)
            {
                // With live video on stage, the typed time only seeks the running video and does
                // not restart or replace it.
                SeekLiveOrCuedSeconds(typedSeconds);
                return;
            }

            // Selected video context: guarantee precise timecode jumping and playback trigger
            var sel = _selectedItem;
            if (sel != null && sel.IsVideo)
            {
                // For a selected video, the seek is issued before PlayProjectionItemOnStage is
                // called. For a non-video selection the typed value is ignored and the item is
                // simply played.
                SeekLiveOrCuedSeconds(typedSeconds);
                PlayProjectionItemOnStage(sel);
            }
            else if (_selectedItem != null)
            {
                PlayProjectionItemOnStage(_selectedItem);
            }
        }

        /// <summary>
        /// Re-announces every transport-derived property at once. Callers invoke it after changing
        /// any transport field, so computed getters such as progress and remaining text are
        /// re-evaluated together.
        /// </summary>
        private void NotifyTransportPropertiesChanged()
        {
            OnPropertyChanged(nameof(IsLiveVideoOnStage));
            OnPropertyChanged(nameof(IsSelectedCuedVideo));
            OnPropertyChanged(nameof(IsTransportVideoControllable));
            OnPropertyChanged(nameof(IsLiveVideoPlaying));
            OnPropertyChanged(nameof(IsLiveVideoPaused));
            OnPropertyChanged(nameof(IsLiveVideoEndingSoon));
            OnPropertyChanged(nameof(EndingSoonBadgeText));
            OnPropertyChanged(nameof(TransportStatusText));
            OnPropertyChanged(nameof(TransportStatusForeground));
            OnPropertyChanged(nameof(TransportDisplayTitle));
            OnPropertyChanged(nameof(EffectiveTransportDurationSeconds));
            OnPropertyChanged(nameof(EffectiveTransportEndSeconds));
            OnPropertyChanged(nameof(TransportProgress));
            OnPropertyChanged(nameof(TransportElapsedText));
            OnPropertyChanged(nameof(TransportRemainingText));
            OnPropertyChanged(nameof(TransportActionButtonText));
            OnPropertyChanged(nameof(TransportIsMuted));
            OnPropertyChanged(nameof(TransportVolume));
            OnPropertyChanged(nameof(TransportVolumePercentText));
            OnPropertyChanged(nameof(TransportLoop));
        }

        /// <summary>
        /// Ducking is released only if the active item requested it. The flag is cleared before the
        /// request, so a second call sends no extra release.
        /// </summary>
        private void ReleaseActiveDuckingIfNeeded()
        {
            if (_activeItemTriggeredDucking)
            {
                _activeItemTriggeredDucking = false;
                RequestSetStageDucking?.Invoke(false);
            }
        }

        /// <summary>
        /// Stops and drops the delayed cue timer and forgets the pending cue, so a previously
        /// scheduled visual cannot fire after the stage content changes.
        /// </summary>
        private void CancelPendingDelayedCueVisual()
        {
            if (_delayedCueVisualTimer != null)
            {
                _delayedCueVisualTimer.Stop();
                _delayedCueVisualTimer = null;
            }
            _pendingDelayedCue = null;
        }

        /// <summary>
        /// Picks the label by priority: blackout, then the active stage item, then the active
        /// visual owner cue, then Fuaye, then idle media, then black. A paused video shows the "ll"
        /// prefix instead of the icon.
        /// </summary>
        private void UpdateLiveStageStatusLabel()
        {
            if (_isBlackoutActive)
            {
                LiveStageStatusText = "⬛ PERDE KARARTILDI [B]";
                return;
            }

            if (_activeStageItem != null)
            {
                LiveStageStatusText = _isLiveVideoPaused
                    ? $"ll {_activeStageItem.Title}"
                    : $"🟢 {_activeStageItem.Title}";
            }
            else if (_activeVisualOwnerCue != null)
            {
                LiveStageStatusText = _isLiveVideoPaused
                    ? $"ll {_activeVisualOwnerCue.Title}"
                    : $"🎬 {_activeVisualOwnerCue.Title}";
            }
            else if (_isFuayeCurrentlyShowingOnStage)
            {
                LiveStageStatusText = "☕ FUAYE KARŞILAMA PERDESİ";
            }
            else if (HasDefaultStageIdleMedia)
            {
                // The idle labels follow LocalizationService.Instance.IsEnglish and show only the
                // file name of the idle media path.
                LiveStageStatusText = LocalizationService.Instance.IsEnglish
                    ? $"🖼 Stage Idle ({Path.GetFileName(DefaultStageIdleMediaPath)})"
                    : $"🖼 Perde Hazır ({Path.GetFileName(DefaultStageIdleMediaPath)})";
            }
            else
            {
                LiveStageStatusText = LocalizationService.Instance.IsEnglish
                    ? "⬛ Stage Idle (Black)"
                    : "⬛ Perde Hazır (Siyah)";
            }
        }

        /// <summary>
        /// Stops rotation and clears the Fuaye flags without hiding the Fuaye layer or restoring
        /// the idle visual, unlike StopFuayeProjectionFromStage. The toggle-button notifications
        /// fire only if one of the flags was set.
        /// </summary>
        private void MarkFuayeStoppedSilently()
        {
            StopFuayeRotationTimer();
            foreach (var slide in FuayeSlides) slide.IsActiveSlide = false;

            if (_isFuayeCurrentlyShowingOnStage || _isFuayeProjectionEnabled)
            {
                _isFuayeCurrentlyShowingOnStage = false;
                _isFuayeProjectionEnabled = false;
                OnPropertyChanged(nameof(IsFuayeProjectionEnabled));
                OnPropertyChanged(nameof(FuayeLiveToggleButtonText));
                OnPropertyChanged(nameof(FuayeLiveToggleBg));
                OnPropertyChanged(nameof(FuayeLiveToggleFg));
                OnPropertyChanged(nameof(FuayeLiveToggleBorder));
            }
        }

        /// <summary>
        /// When the countdown is inactive, `changed` compares against an empty string, because that
        /// is what will be stored. Example: inactive, stored "" and incoming "00:05:00" compares ""
        /// with "" and counts as unchanged, so inactive ticks never trigger refreshes.
        /// </summary>
        public void UpdateFuayeCountdownTick(string formattedCountdown, bool isCountdownActive, string currentProjectName)
        {
            bool changed = _isFuayeCountdownRunning != isCountdownActive ||
                           !string.Equals(_latestFuayeCountdownClock, isCountdownActive ? formattedCountdown : string.Empty, StringComparison.Ordinal);
            _isFuayeCountdownRunning = isCountdownActive;
            _latestFuayeCountdownClock = isCountdownActive ? formattedCountdown : string.Empty;

            // The welcome title is filled from the project name at most once: only while unedited
            // and blank. Setting _hasUserEditedFuayeTitle afterwards stops later ticks from
            // overwriting it.
            if (!_hasUserEditedFuayeTitle &&
                string.IsNullOrWhiteSpace(_fuayeWelcomeTitle) &&
                !string.IsNullOrWhiteSpace(currentProjectName))
            {
                _fuayeWelcomeTitle = currentProjectName;
                _hasUserEditedFuayeTitle = true;
                OnPropertyChanged(nameof(FuayeWelcomeTitle));
                RefreshFuayePreviewBindings();
            }

            // Preview clock bindings are refreshed only on a real change while the settings modal
            // is open on tab index 2.
            if (changed && _isSettingsModalOpen && _selectedSettingsTabIndex == 2)
            {
                OnPropertyChanged(nameof(FuayePreviewClockDisplay));
                OnPropertyChanged(nameof(FuayeCountdownStatusHint));
            }

            // The stage and mini monitor overlays are redrawn only when Fuaye is on stage and the
            // clock state actually changed.
            if (_isFuayeCurrentlyShowingOnStage && changed)
            {
                RefreshFuayeOverlayOnCanvases();
            }
        }

        /// <summary>
        /// Reaching showtime ends the Fuaye projection if either Fuaye flag is set; otherwise it
        /// does nothing.
        /// </summary>
        public void NotifyFuayeShowtimeReached()
        {
            if (_isFuayeCurrentlyShowingOnStage || _isFuayeProjectionEnabled)
            {
                StopFuayeProjectionFromStage();
            }
        }

        public void StartFuayeProjectionOnStage()
        {
            // Opens the stage output automatically only when neither the stage output nor the mini
            // monitor is open and the UI dispatcher is usable.
            if (!_isStageOutputOpen && !_isMiniMonitorOpen && CanUseUiDispatcher)
            {
                OpenStageOutputInternal(silentToast: false);
            }

            // Blackout state is captured before the Fuaye setup; Fuaye starts regardless, and a
            // warning is raised at the end.
            bool wasBlackout = _isBlackoutActive;

            // Clears all live stage state so the transport reads as idle before Fuaye takes over.
            // That covers the pending delayed cue, ducking, the live flag on every item, the
            // active item and cue, idle media and the video flags.
            CancelPendingDelayedCueVisual();
            ReleaseActiveDuckingIfNeeded();
            foreach (var item in Items) item.IsLiveOnStage = false;
            _activeStageItem = null;
            _activeVisualOwnerCue = null;
            _lastActiveStageRequest = null;
            _isShowingIdleMediaOnStage = false;
            _isLiveVideoPlaying = false;
            _isLiveVideoPaused = false;
            _isLiveVideoEndingSoon = false;
            _endingSoonBadgeText = string.Empty;

            // Transport notifications go out before the Fuaye flags are set, so transport bindings
            // already see the idle state.
            NotifyTransportPropertiesChanged();

            _isFuayeCurrentlyShowingOnStage = true;
            _isFuayeProjectionEnabled = true;
            OnPropertyChanged(nameof(IsFuayeProjectionEnabled));
            OnPropertyChanged(nameof(FuayeLiveToggleButtonText));
            OnPropertyChanged(nameof(FuayeLiveToggleBg));
            OnPropertyChanged(nameof(FuayeLiveToggleFg));
            OnPropertyChanged(nameof(FuayeLiveToggleBorder));

            // Fuaye starts from the first slide, or from -1 when the list is empty.
            _currentFuayeSlideIndex = FuayeSlides.Count > 0 ? 0 : -1;
            // This order relies on _isFuayeCurrentlyShowingOnStage being set above, because the
            // slide and overlay methods return early without it. The slide is shown first, then
            // the overlay, then the rotation timer.
            ShowCurrentFuayeSlideOnCanvases();
            RefreshFuayeOverlayOnCanvases();
            ConfigureFuayeRotationTimer();

            UpdateLiveStageStatusLabel();
            OnPropertyChanged(nameof(MiniMonitorStatusColor));

            if (wasBlackout)
            {
                NotifyBlackoutShutterBlockingWarning();
            }
        }

        public void StopFuayeProjectionFromStage()
        {
            StopFuayeRotationTimer();
            foreach (var slide in FuayeSlides) slide.IsActiveSlide = false;

            // Whether anything was showing is captured before the flags are cleared. Hiding and
            // notifying happen only in that case, so repeated stops are quiet.
            bool wasShowing = _isFuayeCurrentlyShowingOnStage || _isFuayeProjectionEnabled;
            _isFuayeCurrentlyShowingOnStage = false;
            _isFuayeProjectionEnabled = false;

            if (wasShowing)
            {
                _stageHost?.HideFuayeLayer(0.9);

                OnPropertyChanged(nameof(IsFuayeProjectionEnabled));
                OnPropertyChanged(nameof(FuayeLiveToggleButtonText));
                OnPropertyChanged(nameof(FuayeLiveToggleBg));
                OnPropertyChanged(nameof(FuayeLiveToggleFg));
                OnPropertyChanged(nameof(FuayeLiveToggleBorder));

                // With no live item or cue left, the idle stage visual is faded back in. Otherwise
                // live content already owns the stage, and only the label and status colour are
                // refreshed.
                if (_activeStageItem == null && _activeVisualOwnerCue == null)
                {
                    ApplyIdleStageVisualToCanvases(smoothFade: true);
                }
                else
                {
                    UpdateLiveStageStatusLabel();
                    OnPropertyChanged(nameof(MiniMonitorStatusColor));
                }
            }
        }

        /// <summary>
        /// Marks only the current slide active and clamps an out-of-range index back to 0. With no
        /// slides, a null media path is sent with the single-loop flag still true.
        /// </summary>
        private void ShowCurrentFuayeSlideOnCanvases()
        {
            if (!_isFuayeCurrentlyShowingOnStage || !CanUseUiDispatcher)
            {
                return;
            }

            foreach (var slide in FuayeSlides) slide.IsActiveSlide = false;

            string? activeMediaPath = null;
            bool isSingleLoopVideo = true;

            if (FuayeSlides.Count > 0)
            {
                if (_currentFuayeSlideIndex < 0 || _currentFuayeSlideIndex >= FuayeSlides.Count)
                {
                    _currentFuayeSlideIndex = 0;
                }

                var currentSlide = FuayeSlides[_currentFuayeSlideIndex];
                currentSlide.IsActiveSlide = true;
                activeMediaPath = currentSlide.FilePath;
                // A slide loops on its own only when it is the sole slide and a video. One video
                // slide gives true; two slides, one of them a video, give false.
                isSingleLoopVideo = FuayeSlides.Count == 1 && currentSlide.IsVideo;
            }

            if (_isStageOutputOpen)
            {
                // EnsureStageHost is used only when the stage output is open. The mini monitor
                // gets the full state, including the overlay texts and the countdown.
                EnsureStageHost().ShowFuayeSlide(activeMediaPath, _fuayeVideoMuted, isSingleLoopVideo);
            }

            if (_isMiniMonitorOpen && _miniMonitorWindow != null)
            {
                _miniMonitorWindow.ShowFuayeState(
                    activeMediaPath,
                    isSingleLoopVideo,
                    _showFuayeWelcomeText,
                    _fuayeWelcomeTitle,
                    _fuayeWelcomeSubtitle,
                    _showFuayeCountdown,
                    _latestFuayeCountdownClock);
            }
        }

        /// <summary>
        /// Updates only the welcome text and countdown overlay without changing the media, and does
        /// nothing while Fuaye is not on stage.
        /// </summary>
        private void RefreshFuayeOverlayOnCanvases()
        {
            if (!_isFuayeCurrentlyShowingOnStage)
            {
                return;
            }

            _stageHost?.UpdateFuayeOverlay(
                _showFuayeWelcomeText,
                _fuayeWelcomeTitle,
                _fuayeWelcomeSubtitle,
                _showFuayeCountdown,
                _latestFuayeCountdownClock,
                _fuayeOverlayPosition);

            if (_isMiniMonitorOpen && _miniMonitorWindow != null)
            {
                _miniMonitorWindow.UpdateFuayeOverlayOnly(
                    _showFuayeWelcomeText,
                    _fuayeWelcomeTitle,
                    _fuayeWelcomeSubtitle,
                    _showFuayeCountdown,
                    _latestFuayeCountdownClock);
            }
        }

        /// <summary>
        /// Any previous timer is always discarded first. A new one is created only while Fuaye
        /// shows more than one slide and an Application exists.
        /// </summary>
        private void ConfigureFuayeRotationTimer()
        {
            StopFuayeRotationTimer();

            if (!_isFuayeCurrentlyShowingOnStage ||
                FuayeSlides.Count <= 1 ||
                Application.Current == null)
            {
                return;
            }

            var currentSlideObj = _currentFuayeSlideIndex >= 0 && _currentFuayeSlideIndex < FuayeSlides.Count
                ? FuayeSlides[_currentFuayeSlideIndex]
                : null;
            // No timer is created while the current slide is a video, so rotation does not advance
            // past a video slide from here.
            if (currentSlideObj is { IsVideo: true }) return;

            // The interval has a floor of 3 seconds: a slide duration of 1.5 gives 3 s, and 8
            // gives 8 s.
            _fuayeSlideRotationTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(Math.Max(3d, _fuayeSlideDurationSeconds))
            };
            // Each tick advances one slide. AdvanceToNextFuayeSlide then rebuilds the timer, so
            // every slide gets a fresh interval and landing on a video stops the rotation.
            _fuayeSlideRotationTimer.Tick += (_, _) => AdvanceToNextFuayeSlide();
            _fuayeSlideRotationTimer.Start();
        }

        private void AdvanceToNextFuayeSlide()
        {
            if (!_isFuayeCurrentlyShowingOnStage || FuayeSlides.Count == 0)
            {
                return;
            }

            // The index wraps around: with 3 slides, index 2 advances to 0, and -1 advances to 0.
            _currentFuayeSlideIndex = (_currentFuayeSlideIndex + 1) % FuayeSlides.Count;
            ShowCurrentFuayeSlideOnCanvases();
            ConfigureFuayeRotationTimer();
        }

        private void StopFuayeRotationTimer()
        {
            if (_fuayeSlideRotationTimer != null)
            {
                _fuayeSlideRotationTimer.Stop();
                _fuayeSlideRotationTimer = null;
            }
        }

        /// <summary>
        /// Opens a multi-select dialog. Cancelling or picking nothing returns before any slide is
        /// added.
        /// </summary>
        private async Task BrowseAndAddFuayeSlidesAsync()
        {
            var selectedFiles = _dialogService.ShowOpenFileDialog(
                "Fuaye Perdesi İçin Görsel / Video Seçin",
                "Görsel & Video Dosyaları (*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Görseller (*.jpg;*.jpeg;*.png;*.webp;*.bmp)|*.jpg;*.jpeg;*.png;*.webp;*.bmp|Videolar (*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Tüm Dosyalar (*.*)|*.*",
                true);

            if (selectedFiles == null || selectedFiles.Length == 0) return;
            await AddFuayeSlidesAsync(selectedFiles);
        }

        /// <summary>
        /// Skips blank, missing and non-visual paths. It does not check for duplicates, so the same
        /// file can become two slides. It returns how many slides were added.
        /// </summary>
        public async Task<int> AddFuayeSlidesAsync(IEnumerable<string> paths)
        {
            int added = 0;
            foreach (var path in paths)
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || !ProjectionMediaHelper.IsVisualMediaFile(path)) continue;

                // Pre-load thumbnail into UI cache eagerly
                ProjectionStageCanvasControl.PrecacheImageInBackgroundAsync(path);

                FuayeSlides.Add(new FuayeProjectionSlideItem
                {
                    Title = Path.GetFileNameWithoutExtension(path),
                    FilePath = path
                });
                added++;
            }

            // The yield, binding refresh, stage refresh, data-mutation event and toast happen only
            // when at least one slide was added.
            if (added > 0)
            {
                // Yield to let WPF process pending dispatcher rendering frames and Bind controls smoothly
                await Task.Yield();
                RefreshFuayePreviewBindings();

                if (_isFuayeCurrentlyShowingOnStage)
                {
                    // If Fuaye started with an empty list (index -1), the first added slide
                    // becomes current.
                    if (_currentFuayeSlideIndex < 0) _currentFuayeSlideIndex = 0;
                    ShowCurrentFuayeSlideOnCanvases();
                    ConfigureFuayeRotationTimer();
                }

                OnProjectDataMutated?.Invoke();
                _showToast($"☕ {added} görsel/video Fuaye Perdesine eklendi.", ToastType.Success);
            }
            return added;
        }

        /// <summary>
        /// Removing any slide while Fuaye is showing restarts from slide 0. An empty list results
        /// in a null media path being shown.
        /// </summary>
        private void RemoveFuayeSlide(FuayeProjectionSlideItem slide)
        {
            FuayeSlides.Remove(slide);
            RefreshFuayePreviewBindings();

            if (_isFuayeCurrentlyShowingOnStage)
            {
                _currentFuayeSlideIndex = 0;
                ShowCurrentFuayeSlideOnCanvases();
                ConfigureFuayeRotationTimer();
            }
            OnProjectDataMutated?.Invoke();
        }

        /// <summary>
        /// After clearing, the canvases are re-shown with no slide, meaning a null path. The timer
        /// is stopped directly because no rotation is possible.
        /// </summary>
        private void ClearFuayeSlides()
        {
            FuayeSlides.Clear();
            RefreshFuayePreviewBindings();

            if (_isFuayeCurrentlyShowingOnStage)
            {
                ShowCurrentFuayeSlideOnCanvases();
                StopFuayeRotationTimer();
            }
            OnProjectDataMutated?.Invoke();
        }

        /// <summary>
        /// The stage lock is checked before the dialog opens, so nothing can be imported while it
        /// is engaged.
        /// </summary>
        private async Task BrowseAndAddMediaFilesAsync()
        {
            if (_isStageLockedFunc())
            {
                _showToast("🔒 Sahne Kilidi açık! Yeni medya eklenemez.", ToastType.Warning);
                return;
            }

            var selectedFiles = _dialogService.ShowOpenFileDialog(
                "Projeksiyon İçin Görsel / Video Seçin",
                "Görsel & Video Dosyaları (*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Görseller (*.jpg;*.jpeg;*.png;*.webp;*.bmp)|*.jpg;*.jpeg;*.png;*.webp;*.bmp|Videolar (*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Tüm Dosyalar (*.*)|*.*",
                true);

            if (selectedFiles == null || selectedFiles.Length == 0) return;
            int count = await AddMediaFilesAsync(selectedFiles);
            if (count > 0)
            {
                _showToast($"📽️ {count} görsel/video Projeksiyon listesine eklendi (GPU ön-yükleme hazır).", ToastType.Success);
            }
        }

        /// <summary>
        /// Keeps only existing visual media files, probes them off the UI thread, then adds one
        /// item per valid path. The return value equals the number of valid paths.
        /// </summary>
        public async Task<int> AddMediaFilesAsync(IEnumerable<string> paths)
        {
            var validPaths = paths.Where(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p) && ProjectionMediaHelper.IsVisualMediaFile(p)).ToList();
            if (validPaths.Count == 0) return 0;

            // Video inspection and image decoding run on the thread pool. Items and the selection
            // are changed only after the await, on the calling context.
            var results = await Task.Run(() =>
            {
                var outList = new List<(string Path, ProbedVideoMetadata Metadata, VideoCompatibilityReport Report)>();
                foreach (var path in validPaths)
                {
                    if (ProjectionMediaHelper.IsVideoFile(path))
                    {
                        var report = StageVideoOptimizerService.InspectVideoCompatibility(path);
                        var info = new ProbedVideoMetadata(report.Duration, report.Width, report.Height);
                        outList.Add((path, info, report));
                    }
                    else
                    {
                        // Images are decoded at full resolution and at mini resolution to fill the
                        // canvas cache before they are first shown.
                        ProjectionStageCanvasControl.GetOrDecodeBitmap(path, false);
                        ProjectionStageCanvasControl.GetOrDecodeBitmap(path, miniResolution: true);
                        // Images get zero metadata and a compatibility report with every flag
                        // false, so they are never queued for optimization.
                        outList.Add((path, new ProbedVideoMetadata(TimeSpan.Zero, 0, 0), new VideoCompatibilityReport(false, false, false, string.Empty, 0, 0, TimeSpan.Zero)));
                    }
                }
                return outList;
            });

            var unsupportedVideosToOptimize = new List<ProjectionMediaItem>();

            foreach (var res in results)
            {
                var path = res.Path;
                var info = res.Metadata;
                var report = res.Report;
                bool isVideo = ProjectionMediaHelper.IsVideoFile(path);

                // The badge is "⚠ " plus the report reason, falling back to "⚠ UYUMSUZ" when the
                // reason is blank, and empty for supported files.
                string warningBadge = report.IsUnsupportedFormat
                    ? (string.IsNullOrWhiteSpace(report.ReasonBadge) ? "⚠ UYUMSUZ" : $"⚠ {report.ReasonBadge}")
                    : string.Empty;

                // New items start muted at volume 0 with a Crossfade of the configured default
                // length. Videos black out when they end, and images hold on screen.
                var item = new ProjectionMediaItem
                {
                    Title = Path.GetFileNameWithoutExtension(path),
                    FilePath = path,
                    Duration = info.Duration,
                    ResolutionBadge = info.ResolutionBadge,
                    IsUnsupportedFormat = report.IsUnsupportedFormat,
                    CompatibilityWarningBadge = warningBadge,
                    TransitionType = "Crossfade",
                    FadeSeconds = _settingsManager.Current.ProjectionDefaultCrossfadeSeconds,
                    Loop = false,
                    FitMode = "Uniform",
                    AudioMode = ProjectionAudioMode.Muted,
                    Volume = 0,
                    StageAudioInteraction = ProjectionStageAudioInteraction.None,
                    EndBehavior = isVideo ? ProjectionEndBehavior.BlackoutOnEnd : ProjectionEndBehavior.HoldOnScreen
                };
                Items.Add(item);

                // Only videos are queued: unsupported ones always, and 4K-or-higher ones only when
                // AutoOptimize4KVideos is on.
                if (isVideo && (report.IsUnsupportedFormat || (report.Is4KOrHigher && AutoOptimize4KVideos)))
                {
                    unsupportedVideosToOptimize.Add(item);
                }
            }

            // Renumbering and rebuilding the filtered view happen once, after the whole batch has
            // been added.
            RenumberItems();
            RebuildFilteredItems();

            // The first item is selected only if nothing was selected before the import.
            if (SelectedItem == null && Items.Count > 0)
            {
                SelectedItem = Items[0];
            }

            PrewarmNextAutoCandidate();
            OnProjectDataMutated?.Invoke();

            // Background automatic conversion queue for 4K/Unsupported files
            foreach (var uhdItem in unsupportedVideosToOptimize)
            {
                // Conversions are started without being awaited, so this method returns while they
                // are still running.
                _ = OptimizeVideoItemForStageAsync(uhdItem, forceTriggeredByDecodeError: false);
            }

            return results.Count;
        }

        /// <summary>
        /// Returns early when the service is disposed, the item is not a video, a conversion is
        /// already running, or the file no longer exists.
        /// </summary>
        public async Task OptimizeVideoItemForStageAsync(ProjectionMediaItem item, bool forceTriggeredByDecodeError = false)
        {
            if (_disposed || !item.IsVideo || item.IsOptimizing || !File.Exists(item.FilePath))
            {
                return;
            }

            // Marked before the inspection is awaited, so a decode failure arriving meanwhile
            // does not start a second conversion of the same file.
            item.IsOptimizing = true;
            var report = await Task.Run(() => StageVideoOptimizerService.InspectVideoCompatibility(item.FilePath));
            // Disposal is checked again after the inspection await. IsOptimizing is left set on
            // this path.
            if (_disposed) return;

            // Downscaling applies when either the fresh report or the item reports 4K or higher.
            // maxSize is then 1440, otherwise 0, and the toast's target mode text is chosen
            // alongside.
            var downscaleTo2K = report.Is4KOrHigher || item.Is4KResolution;
            int maxSize = downscaleTo2K ? 1440 : 0;
            string targetMode = downscaleTo2K ? "akıcı 2K H.264" : "orijinal çözünürlüklü sahne H.264";

            // Progress is shown at 5 before the converter reports anything.
            item.OptimizeProgressPercent = 5;

            // The toast wording follows the trigger: a decode failure takes precedence, then an
            // unsupported format, then plain optimization.
            if (forceTriggeredByDecodeError)
            {
                _showToast($"⚠ \"{item.Title}\" sahne oynatıcısında açılamadı — {targetMode} formatına otomatik dönüştürülüyor...", ToastType.Warning);
            }
            else if (report.IsUnsupportedFormat)
            {
                var reason = string.IsNullOrWhiteSpace(report.ReasonBadge) ? "Uyumsuz Kodek" : report.ReasonBadge;
                _showToast($"🎬 \"{item.Title}\" kamera/uzman formatı ({reason}) — {targetMode} MP4'e dönüştürülüyor...", ToastType.Info);
            }
            else
            {
                _showToast($"⚡ \"{item.Title}\" sahne için {targetMode} formatına dönüştürülüyor...", ToastType.Info);
            }

            try
            {
                // Progress updates are posted to the application dispatcher with BeginInvoke and
                // are skipped once the service is disposed. The disposal token can cancel the
                // conversion.
                var (success, outPath, msg) = await StageVideoOptimizerService.OptimizeVideoForStageAsync(
                    item.FilePath,
                    maxSize,
                    progress: (pct) =>
                    {
                        if (!_disposed)
                        {
                            Application.Current?.Dispatcher?.BeginInvoke(() => item.OptimizeProgressPercent = pct);
                        }
                    },
                    cancellationToken: _disposeCts.Token);

                // Disposal during the conversion stops here before the item is touched; the
                // finally block still clears IsOptimizing.
                if (_disposed) return;

                // On success, the output is re-probed and the item is repointed at the new file.
                // Duration is replaced only when the probe returns a positive value. The badge
                // uses the probe result, or "2K" when downscaled, or keeps the old badge.
                if (success && File.Exists(outPath))
                {
                    var copyInfo = await Task.Run(() => StageVideoOptimizerService.ProbeVideoMetadataSafe(outPath));
                    item.FilePath = outPath;
                    if (copyInfo.Duration > TimeSpan.Zero)
                    {
                        item.Duration = copyInfo.Duration;
                    }
                    item.ResolutionBadge = string.IsNullOrWhiteSpace(copyInfo.ResolutionBadge)
                        ? (downscaleTo2K ? "2K" : item.ResolutionBadge)
                        : copyInfo.ResolutionBadge;
                    item.IsStageOptimizedCopy = true;
                    item.IsUnsupportedFormat = false;
                    item.CompatibilityWarningBadge = string.Empty;

                    // These editing-panel properties are re-announced because the converted item
                    // may be the one open in the editor.
                    OnPropertyChanged(nameof(EditingItemFileName));
                    OnPropertyChanged(nameof(EditingItemResolutionBadge));
                    OnPropertyChanged(nameof(EditingItemOptimizeButtonText));

                    PrewarmNextAutoCandidate();
                    OnProjectDataMutated?.Invoke();
                    _showToast($"✅ \"{item.Title}\" sahne uyumlu {item.ResolutionBadge} MP4 formatına dönüştürüldü ve bağlandı!", ToastType.Success);
                }
                else
                {
                    // On failure, the item stays flagged unsupported, an existing warning badge is
                    // kept, and a default badge is set only if none exists.
                    item.IsUnsupportedFormat = true;
                    if (string.IsNullOrWhiteSpace(item.CompatibilityWarningBadge))
                    {
                        item.CompatibilityWarningBadge = "⚠ UYUMSUZ";
                    }
                    _showToast($"⚠ {msg}", ToastType.Warning);
                }
            }
            finally
            {
                // The flag is cleared on every path that reaches the try, including exceptions, so
                // a later decode failure can retry the conversion.
                item.IsOptimizing = false;
            }
        }

        /// <summary>
        /// Ignores blank or missing paths. A failure on a listed item marks that item and converts
        /// it through OptimizeVideoItemForStageAsync, unless a conversion is already running.
        /// </summary>
        public async Task HandleStageDecodeFailureAsync(string failedFilePath)
        {
            if (string.IsNullOrWhiteSpace(failedFilePath) || !File.Exists(failedFilePath))
            {
                return;
            }

            // Matching is case-insensitive on the full path, and only the first matching item is
            // used.
            var matchingItem = Items.FirstOrDefault(x => string.Equals(x.FilePath, failedFilePath, StringComparison.OrdinalIgnoreCase));
            if (matchingItem != null)
            {
                matchingItem.IsUnsupportedFormat = true;
                if (string.IsNullOrWhiteSpace(matchingItem.CompatibilityWarningBadge))
                {
                    matchingItem.CompatibilityWarningBadge = "⚠ UYUMSUZ";
                }

                if (!matchingItem.IsOptimizing)
                {
                    await OptimizeVideoItemForStageAsync(matchingItem, forceTriggeredByDecodeError: true);
                }
                return;
            }

            // A file not in Items is converted directly at maxSize 0, with no progress callback
            // and no cancellation token. The result only appears in a toast and is not attached to
            // any item.
            _showToast($"⚠ Bu video dosyası sahne oynatıcısında açılamadı; uyumlu H.264 MP4 formatına dönüştürülüyor...", ToastType.Warning);
            var (success, outPath, msg) = await StageVideoOptimizerService.OptimizeVideoForStageAsync(failedFilePath, 0);
            if (success && File.Exists(outPath))
            {
                _showToast($"✅ Video dönüştürüldü: {Path.GetFileName(outPath)}", ToastType.Success);
            }
            else
            {
                _showToast($"⚠ {msg}", ToastType.Warning);
            }
        }
    }
}
