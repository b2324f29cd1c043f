/*
 * Decides what is shown on the stage output: it starts a media list item or a cue's visual, holds
 * back a cue visual behind a start-delay timer, clears the stage or returns it to the idle visual,
 * and reacts when stage media finishes. Both start paths unmark every item as live, store the
 * request in _lastActiveStageRequest, seed the live-video transport fields, and then send the
 * request to whichever of the stage host and mini monitor are open. _activeStageItem and
 * _activeVisualOwnerCue record who owns the stage: starting an item clears the cue owner, and
 * starting a cue clears the active item. Most entry points first call
 * CancelPendingDelayedCueVisual, so a delayed cue visual cannot land after a newer action.
 */
namespace LordeVio.Services;

using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using LordeVio.Models;
using LordeVio.Views;

public sealed partial class ProjectionService
{
    #region Stage Content Logic

    /// <summary>
    /// Walks a fixed priority list and prewarms the first candidate that qualifies: the next stage
    /// cue, then the selected item if it is not live, then the item after the active stage item,
    /// then the selected audio cue's media, and last the first item whose file exists. If none
    /// qualifies, nothing is prewarmed.
    /// </summary>
    private void PrewarmNextAutoCandidate()
    {
        // 1) Sıradaki sahne cue'su varsa önce onu ısıt!
        if (_nextStageCueForPrewarm != null)
        {
            // Standalone video cues project their own file, while other cues project their
            // VisualMediaPath.
            string path = _nextStageCueForPrewarm.IsStandaloneVideoCue ? _nextStageCueForPrewarm.FilePath : _nextStageCueForPrewarm.VisualMediaPath;
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                // Only standalone video cues carry their own start offset; cue visuals start at 0,
                // which matches the request built in ExecuteCueVisualNow.
                double startSeconds = _nextStageCueForPrewarm.IsStandaloneVideoCue ? _nextStageCueForPrewarm.StartTimeSeconds : 0;
                PrewarmSpecificMedia(path, startSeconds, _nextStageCueForPrewarm.VisualFitMode);
                return;
            }
        }

        // 2) Sonra manuel seçili/odaktaki Visual parçası
        if (_selectedItem != null && !_selectedItem.IsLiveOnStage && File.Exists(_selectedItem.FilePath))
        {
            PrewarmSpecificMedia(_selectedItem.FilePath, _selectedItem.StartTimeSeconds, _selectedItem.FitMode);
            return;
        }

        // 3) Odaktaki bir sonraki Visual parçası
        if (_activeStageItem != null)
        {
            // IndexOf returns -1 when the active item is no longer in Items, and the range check
            // then skips this step.
            int currentIndex = Items.IndexOf(_activeStageItem);
            if (currentIndex >= 0 && currentIndex + 1 < Items.Count)
            {
                var nextItem = Items[currentIndex + 1];
                if (File.Exists(nextItem.FilePath))
                {
                    PrewarmSpecificMedia(nextItem.FilePath, nextItem.StartTimeSeconds, nextItem.FitMode);
                    return;
                }
            }
        }

        // 4) Seçili ses cue'sunun mediası
        if (_selectedAudioCueForPrewarm != null)
        {
            string path = _selectedAudioCueForPrewarm.IsStandaloneVideoCue ? _selectedAudioCueForPrewarm.FilePath : _selectedAudioCueForPrewarm.VisualMediaPath;
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                // This step always prewarms from 0, even for a standalone video cue that has its
                // own StartTimeSeconds.
                PrewarmSpecificMedia(path, 0, _selectedAudioCueForPrewarm.VisualFitMode);
                return;
            }
        }

        // 5) Son çare ilk geçerli medya
        var firstExisting = Items.FirstOrDefault(x => File.Exists(x.FilePath));
        // Only the first item with an existing file is considered. If that item is already live,
        // this step does nothing and does not move on to later items.
        if (firstExisting != null && !firstExisting.IsLiveOnStage)
        {
            PrewarmSpecificMedia(firstExisting.FilePath, firstExisting.StartTimeSeconds, firstExisting.FitMode);
        }
    }

    /// <summary>
    /// Acts as a toggle: a live item is cleared with a fade, and any other item is played.
    /// </summary>
    public void TriggerOrClearStageItem(ProjectionMediaItem item)
    {
        if (item.IsLiveOnStage)
        {
            ClearStageVisual(smoothFade: true);
            return;
        }

        PlayProjectionItemOnStage(item);
    }

    public void PlayProjectionItemOnStage(ProjectionMediaItem item)
    {
        // If the file check fails, the error toast is shown and the stage, flags and selection
        // stay as they were.
        if (!item.VerifyFile())
        {
            _showToast($"❌ Görsel/video dosyası bulunamadı: {item.FileName}", ToastType.Error);
            return;
        }

        // Cancelling the pending delayed cue stops its timer from replacing this item a moment
        // later. Ducking is released so that only this item's StageAudioInteraction decides
        // whether stage audio is ducked again.
        CancelPendingDelayedCueVisual();
        ReleaseActiveDuckingIfNeeded();

        // Perde veya önizleme kapalıysa otomatik olarak Stage Output penceresini aç
        if (!_isStageOutputOpen && !_isMiniMonitorOpen && CanUseUiDispatcher)
        {
            OpenStageOutputInternal(silentToast: false);
        }

        // Blackout is read once, so every step below works from the same value.
        var isBlackoutLive = _isBlackoutActive;

        // All items are unmarked before this one is marked, so at most one item is flagged live.
        foreach (var projectionMediaItem in Items)
        {
            projectionMediaItem.IsLiveOnStage = false;
        }

        item.IsLiveOnStage = true;
        item.IsPlayed = true;
        SelectedItem = item;
        _activeStageItem = item;
        // The item takes over the stage, so a cue that owned the visual no longer does.
        _activeVisualOwnerCue = null;
        _isShowingIdleMediaOnStage = false;
        MarkFuayeStoppedSilently();
        OnPropertyChanged(nameof(HasAnyPlayedItems));
        OnProjectDataMutated?.Invoke();

        // 🎵 PERDE SES AKSİYONLARI (Fade Out / Stop / Duck)
        switch (item.StageAudioInteraction)
        {
            case ProjectionStageAudioInteraction.FadeOutPlaylist:
                RequestFadeOutStageAudio?.Invoke(item.FadeIncludesMixerChannels);
                break;
            case ProjectionStageAudioInteraction.StopPlaylistImmediate:
                RequestStopStageAudioImmediate?.Invoke(item.FadeIncludesMixerChannels);
                break;
            case ProjectionStageAudioInteraction.DuckStageAudio:
                _activeItemTriggeredDucking = true;
                RequestSetStageDucking?.Invoke(true);
                break;
        }

        // A cued start override applies only when it was set for this item's Id. The seconds are
        // cleared right after use, so the next trigger falls back to StartTimeSeconds. For
        // example, with an override of 42 s on item A, A starts at 42 s once, and after that it
        // starts at its StartTimeSeconds.
        var effectiveStart = _cuedStartOverrideItemId == item.Id && _cuedStartOverrideSeconds.HasValue
                             ? _cuedStartOverrideSeconds.Value
                             : item.StartTimeSeconds;

        var request = new StagePlaybackRequest(
            FilePath: item.FilePath,
            TransitionType: item.TransitionType,
            FadeSeconds: item.FadeSeconds,
            Loop: item.Loop,
            FitMode: item.FitMode,
            StartTimeSeconds: effectiveStart,
            EndTimeSeconds: item.EndTimeSeconds,
            TargetVolume: item.GetEffectiveVolume(),
            AudioFadeInSeconds: item.AudioFadeInSeconds,
            EndBehavior: item.EndBehavior
        );
        _lastActiveStageRequest = request;
        _cuedStartOverrideSeconds = null;

        bool isVideo = item.IsVideo;
        // Under blackout a video is recorded as paused rather than playing, so the transport shows
        // PAUSED.
        _isLiveVideoPlaying = isVideo && !isBlackoutLive;
        _isLiveVideoPaused = isVideo && isBlackoutLive;
        _isLiveVideoEndingSoon = false;
        _endingSoonBadgeText = string.Empty;
        _liveVideoPositionSec = isVideo ? effectiveStart : 0;
        _liveVideoDurationSec = isVideo ? item.Duration.TotalSeconds : 0;
        _liveVideoVolume = request.TargetVolume;
        // A target volume at or below 0.001 counts as muted.
        _liveVideoMuted = request.TargetVolume <= 0.001f;
        _liveVideoLoop = request.Loop;

        if (isVideo)
        {
            item.IsLivePaused = _isLiveVideoPaused;
            // The cued-start box shows the start clock without creating a new override.
            SetCuedInputSilently(CueItem.FormatSecondsToClock(effectiveStart));
        }

        if (CanUseUiDispatcher)
        {
            if (_isStageOutputOpen)
            {
                EnsureStageHost().PlayStageVisual(request, isBlackoutLive);
            }

            if (_isMiniMonitorOpen && _miniMonitorWindow is not null)
            {
                // The mini monitor plays on its own only when there is no stage output and no
                // blackout; otherwise it follows the stage.
                _miniMonitorWindow.ShowStageMedia(request, request.StartTimeSeconds, _isStageOutputOpen, enableStandaloneMonitor: !_isStageOutputOpen && !isBlackoutLive);
                if (isBlackoutLive)
                {
                    // Queued at Loaded priority so the snap runs after the monitor has processed
                    // ShowStageMedia; it parks the video at the start position without playing.
                    _miniMonitorWindow.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => _miniMonitorWindow?.SnapVideoToLiveStagePosition(request.StartTimeSeconds, shouldPlay: false)));
                }
            }

            // Prewarming runs after the request has gone out, so the next candidate never delays
            // the current start.
            PrewarmNextAutoCandidate();
        }

        UpdateLiveStageStatusLabel();
        OnPropertyChanged(nameof(MiniMonitorStatusColor));

        if (isVideo)
        {
            UpdateLiveVideoTiming(_liveVideoPositionSec, _liveVideoDurationSec);
        }

        NotifyTransportPropertiesChanged();

        if (isBlackoutLive)
        {
            NotifyBlackoutShutterBlockingWarning();
        }
    }

    public void TriggerCueProjection(CueItem cue)
    {
        CancelPendingDelayedCueVisual();

        string? mediaPath = cue.IsStandaloneVideoCue ? cue.FilePath : cue.VisualMediaPath;

        if (string.IsNullOrWhiteSpace(mediaPath) || !File.Exists(mediaPath))
        {
            // A cue with no usable media still stops another cue's visual that owns the stage; if
            // the same cue owns the stage, its visual is left in place.
            if (_activeVisualOwnerCue is not null && _activeVisualOwnerCue.Id != cue.Id)
            {
                NotifySequentialCueStopped(_activeVisualOwnerCue);
            }
            return;
        }

        // Only non-standalone cues honour a start delay. Delays of 0.08 s or less, or any delay
        // when the UI dispatcher is unavailable, play at once.
        double delaySec = cue.IsStandaloneVideoCue ? 0.0 : cue.VisualStartDelaySeconds;

        // ⏳ Başlangıç Gecikmeli Sahne Medyası (Start Delay) Senkronizasyonu!
        if (delaySec > 0.08 && CanUseUiDispatcher)
        {
            // The media is prewarmed from 0 so it is ready when the timer fires.
            PrewarmSpecificMedia(mediaPath, 0.0, cue.VisualFitMode);
            
            // Eski görseli hemen durdur ki, ses başlarken sahnedeki eski görsel yarım yamalak kalmasın!
            if (_activeVisualOwnerCue is not null && _activeVisualOwnerCue.Id != cue.Id)
            {
                NotifySequentialCueStopped(_activeVisualOwnerCue);
            }

            // The tick reads the pending cue into p before CancelPendingDelayedCueVisual runs. It
            // then checks the file again, because it may have gone missing during the delay.
            _pendingDelayedCue = cue;
            _delayedCueVisualTimer = new DispatcherTimer
            {
                Interval = System.TimeSpan.FromSeconds(delaySec)
            };
            _delayedCueVisualTimer.Tick += (_, _) =>
            {
                var p = _pendingDelayedCue;
                CancelPendingDelayedCueVisual();

                if (p is not null)
                {
                    string? mp = p.IsStandaloneVideoCue ? p.FilePath : p.VisualMediaPath;
                    if (!string.IsNullOrWhiteSpace(mp) && File.Exists(mp))
                    {
                        ExecuteCueVisualNow(p, mp);
                    }
                }
            };
            _delayedCueVisualTimer.Start();
            return;
        }

        ExecuteCueVisualNow(cue, mediaPath);
    }

    private void ExecuteCueVisualNow(CueItem cue, string visualPath)
    {
        // Every item is unmarked and the cue becomes the owner, so TransportDisplayTitle and the
        // end handling follow the cue.
        ReleaseActiveDuckingIfNeeded();

        foreach (var projectionMediaItem in Items)
        {
            projectionMediaItem.IsLiveOnStage = false;
        }

        _activeStageItem = null;
        _activeVisualOwnerCue = cue;
        _isShowingIdleMediaOnStage = false;
        MarkFuayeStoppedSilently();

        // Perde penceresi açık değilse otomatik aç
        if (!_isStageOutputOpen && !_isMiniMonitorOpen && CanUseUiDispatcher)
        {
            OpenStageOutputInternal(silentToast: false);
        }

        var isBlackoutLive = _isBlackoutActive;
        // The end behaviour string is compared without regard to case; any other value, null
        // included, gives BlackoutOnEnd.
        var endBehavior = string.Equals(cue.VisualEndBehavior, "HoldOnScreen", StringComparison.OrdinalIgnoreCase) 
                          ? LordeVio.Models.ProjectionEndBehavior.HoldOnScreen 
                          : LordeVio.Models.ProjectionEndBehavior.BlackoutOnEnd;

        // Standalone video cues are projected with volume 0, while cue visuals use VisualVolume.
        float targetVol = cue.IsStandaloneVideoCue ? 0f : cue.VisualVolume;

        var request = new StagePlaybackRequest(
            FilePath: visualPath,
            TransitionType: cue.VisualTransitionType,
            FadeSeconds: cue.VisualFadeSeconds,
            Loop: cue.IsStandaloneVideoCue ? cue.LoopTrack : cue.VisualLoop,
            FitMode: cue.VisualFitMode,
            StartTimeSeconds: cue.IsStandaloneVideoCue ? cue.StartTimeSeconds : 0,
            EndTimeSeconds: cue.IsStandaloneVideoCue ? cue.EndTimeSeconds : 0,
            TargetVolume: targetVol,
            AudioFadeInSeconds: 0.3,
            EndBehavior: endBehavior
        );
        _lastActiveStageRequest = request;

        bool isVideo = LordeVio.Models.ProjectionMediaHelper.IsVideoFile(visualPath);
        _isLiveVideoPlaying = isVideo && !isBlackoutLive;
        _isLiveVideoPaused = isVideo && isBlackoutLive;
        _isLiveVideoEndingSoon = false;
        _endingSoonBadgeText = string.Empty;
        _liveVideoPositionSec = isVideo ? request.StartTimeSeconds : 0;
        // The duration comes from cue.Duration, not from the media file.
        _liveVideoDurationSec = isVideo ? cue.Duration.TotalSeconds : 0;
        _liveVideoVolume = request.TargetVolume;
        _liveVideoMuted = request.TargetVolume <= 0.001f;
        _liveVideoLoop = request.Loop;

        if (isVideo)
        {
            SetCuedInputSilently(CueItem.FormatSecondsToClock(request.StartTimeSeconds));
        }

        // This path does not prewarm a next candidate, unlike PlayProjectionItemOnStage.
        if (CanUseUiDispatcher)
        {
            if (_isStageOutputOpen)
            {
                EnsureStageHost().PlayStageVisual(request, isBlackoutLive);
            }

            if (_isMiniMonitorOpen && _miniMonitorWindow is not null)
            {
                _miniMonitorWindow.ShowStageMedia(request, request.StartTimeSeconds, _isStageOutputOpen, enableStandaloneMonitor: !_isStageOutputOpen && !isBlackoutLive);
                if (isBlackoutLive)
                {
                    _miniMonitorWindow.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => _miniMonitorWindow?.SnapVideoToLiveStagePosition(request.StartTimeSeconds, shouldPlay: false)));
                }
            }
        }

        UpdateLiveStageStatusLabel();
        OnPropertyChanged(nameof(MiniMonitorStatusColor));

        if (isVideo)
        {
            UpdateLiveVideoTiming(_liveVideoPositionSec, _liveVideoDurationSec);
        }

        NotifyTransportPropertiesChanged();

        if (isBlackoutLive)
        {
            NotifyBlackoutShutterBlockingWarning();
        }
    }

    /// <summary>
    /// A null stoppedCue stops whatever cue owns the stage. A pending delayed cue that matches by
    /// reference is cancelled so it cannot appear later. The owner stays on screen only when it is
    /// set to HoldOnScreen and is not a standalone video cue.
    /// </summary>
    public void NotifySequentialCueStopped(CueItem? stoppedCue)
    {
        if (stoppedCue is not null && ReferenceEquals(_pendingDelayedCue, stoppedCue))
        {
            CancelPendingDelayedCueVisual();
        }

        if (_activeVisualOwnerCue is not null)
        {
            if (stoppedCue is null || _activeVisualOwnerCue.Id == stoppedCue.Id)
            {
                // Eğer bu medya HoldOnScreen ile tuttuysa perdede kalmaya devam et!
                bool isHolding = string.Equals(_activeVisualOwnerCue.VisualEndBehavior, "HoldOnScreen", StringComparison.OrdinalIgnoreCase);
                
                if (!(isHolding && !_activeVisualOwnerCue.IsStandaloneVideoCue))
                {
                    _activeVisualOwnerCue = null;
                    ApplyIdleStageVisualToCanvases(smoothFade: true);
                }
            }
        }
    }

    /// <summary>
    /// Cancelling and releasing ducking always happen. The stage is cut to idle without a fade only
    /// when BlackoutOnStopAllEsc is set.
    /// </summary>
    public void HandlePanicStopAll()
    {
        CancelPendingDelayedCueVisual();
        ReleaseActiveDuckingIfNeeded();

        if (BlackoutOnStopAllEsc)
        {
            ClearStageVisual(smoothFade: false);
        }
    }

    /// <summary>
    /// Besides clearing both owners and every live flag, this also stops the fuaye projection.
    /// </summary>
    public void ClearStageVisual(bool smoothFade = true)
    {
        CancelPendingDelayedCueVisual();
        ReleaseActiveDuckingIfNeeded();
        StopFuayeProjectionFromStage();

        foreach (var projectionMediaItem in Items)
        {
            projectionMediaItem.IsLiveOnStage = false;
        }

        _activeStageItem = null;
        _activeVisualOwnerCue = null;
        ApplyIdleStageVisualToCanvases(smoothFade: smoothFade);
    }

    /// <summary>
    /// The checks run in order. An item with BlackoutOnEnd goes to idle. A cue owner without
    /// HoldOnScreen goes to idle, and this includes a standalone video cue. If neither applies and
    /// a video is still on stage, it is marked as paused, so an item or cue set to HoldOnScreen
    /// stays visible.
    /// </summary>
    private void HandleActiveStageMediaCompleted()
    {
        // Hangi bitiş davranışı olursa olsun, medya bittiğinde ducking'i serbest bırak!
        ReleaseActiveDuckingIfNeeded();

        // Sahne öğesi bitişi: Eğer BlackoutOnEnd ise ekranı karart
        if (_activeStageItem is not null && _activeStageItem.EndBehavior == LordeVio.Models.ProjectionEndBehavior.BlackoutOnEnd)
        {
            _activeStageItem.IsLiveOnStage = false;
            _activeStageItem = null;
            ApplyIdleStageVisualToCanvases(smoothFade: true);
            return;
        }

        // Sahne Odak parçaları (Cue), eğer HoldOnScreen özelliği işaretlenmemişse kapansın!
        if (_activeVisualOwnerCue is not null && !string.Equals(_activeVisualOwnerCue.VisualEndBehavior, "HoldOnScreen", StringComparison.OrdinalIgnoreCase))
        {
            _activeVisualOwnerCue = null;
            ApplyIdleStageVisualToCanvases(smoothFade: true);
            return;
        }

        // The media stays in place and is only flagged as paused, with the ending-soon badge
        // cleared on both the service and the item.
        if (IsLiveVideoOnStage)
        {
            _isLiveVideoPlaying = false;
            _isLiveVideoPaused = true;
            _isLiveVideoEndingSoon = false;
            _endingSoonBadgeText = string.Empty;

            if (_activeStageItem is not null)
            {
                _activeStageItem.IsLivePaused = true;
                _activeStageItem.IsLiveEndingSoon = false;
                _activeStageItem.LiveRemainingBadgeText = string.Empty;
            }

            UpdateLiveStageStatusLabel();
            NotifyTransportPropertiesChanged();
        }
    }
    #endregion
}
