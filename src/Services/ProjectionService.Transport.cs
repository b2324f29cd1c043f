/*
 * Provides the state of the transport panel (status text and colour, title, elapsed and remaining
 * time, progress, volume, mute, loop and cued start) and sends the user's changes to the right
 * target. IsLiveVideoOnStage picks that target. When it is true, changes go to the _liveVideo
 * fields, to _lastActiveStageRequest, to the stage host and to the mini monitor, and are written
 * back to _activeStageItem. Otherwise they go to _selectedItem and set a cued start override keyed
 * by item Id. Playback reports its position through UpdateLiveVideoTiming, which works out the
 * ending-soon badge and keeps the cued-start text in step. A scrub runs Begin, then Update, then
 * Commit: updates only move the displayed time, and only the commit seeks.
 */
namespace LordeVio.Services;

using System;
using System.Linq;
using LordeVio.Models;
using LordeVio.Views;

public sealed partial class ProjectionService
{
    #region Hybrid Transport & Seek/Volume Control (Stage Video Master Control)

    /// <summary>
    /// Perdede gerçekten bir Video (Live Stage Video) oynuyor mu?
    /// </summary>
    public bool IsLiveVideoOnStage => _lastActiveStageRequest is not null && 
                                      !_isShowingIdleMediaOnStage && 
                                      LordeVio.Models.ProjectionMediaHelper.IsVideoFile(_lastActiveStageRequest.FilePath);

    /// <summary>
    /// Ana listede o an odaktaki (CUED) seçili bir video var mı?
    /// </summary>
    public bool IsSelectedCuedVideo => !IsLiveVideoOnStage && _selectedItem is not null && _selectedItem.IsVideo;

    /// <summary>
    /// LiveStagePanel transport kontrolleri (Seek, Volume, Cued Start Input, Şuana Getir) etkin olsun mu?
    /// Hem canlı sahnede video oynuyorken hem de CUED video seçiliyken AÇIK olmalıdır.
    /// </summary>
    public bool IsTransportVideoControllable => IsLiveVideoOnStage || IsSelectedCuedVideo;

    /// <summary>
    /// Playing means not paused, and paused counts only while a live video is on stage. The
    /// ending-soon flag and badge are returned as stored.
    /// </summary>
    public bool IsLiveVideoPlaying => IsLiveVideoOnStage && _isLiveVideoPlaying && !_isLiveVideoPaused;
    public bool IsLiveVideoPaused => IsLiveVideoOnStage && _isLiveVideoPaused;
    public bool IsLiveVideoEndingSoon => _isLiveVideoEndingSoon;
    public string EndingSoonBadgeText => _endingSoonBadgeText;

    /// <summary>
    /// Order of precedence: blackout, paused, playing, an image item on stage, cued, idle. The
    /// image check uses _activeStageItem only, so an image shown by a cue reads as CUED or IDLE.
    /// </summary>
    public string TransportStatusText
    {
        get
        {
            if (_isBlackoutActive)
            {
                return LocalizationService.Instance.IsEnglish ? "⬛ BLACKOUT [B]" : "⬛ KARARTILDI [B]";
            }
            if (IsLiveVideoPaused)
            {
                return LocalizationService.Instance.IsEnglish ? "ll PAUSED" : "ll DURAKLATILDI";
            }
            if (IsLiveVideoOnStage)
            {
                return LocalizationService.Instance.IsEnglish ? "● PLAYING" : "● OYNUYOR";
            }
            if (_activeStageItem?.IsImage == true)
            {
                return LocalizationService.Instance.IsEnglish ? "🖼 ON STAGE" : "🖼 SAHNEDE";
            }
            if (IsSelectedCuedVideo)
            {
                return LocalizationService.Instance.IsEnglish ? "• CUED" : "• HAZIR";
            }
            return LocalizationService.Instance.IsEnglish ? "• IDLE" : "• BOŞTA";
        }
    }

    /// <summary>
    /// The order differs from TransportStatusText: ending-soon red comes first, and blackout has no
    /// colour of its own.
    /// </summary>
    public string TransportStatusForeground
    {
        get
        {
            if (_isLiveVideoEndingSoon)
            {
                return "#FF453A"; // Kırmızı
            }
            if (IsLiveVideoPaused)
            {
                return "#FF9F0A"; // Turuncu
            }
            if (IsLiveVideoOnStage)
            {
                return "#30D158"; // Yeşil
            }
            if (_activeStageItem?.IsImage == true)
            {
                return "#30D158"; // Yeşil
            }
            if (IsSelectedCuedVideo)
            {
                return "#64B5FF"; // Açık Mavi
            }
            return "#8E8E93"; // Gri (Idle)
        }
    }

    /// <summary>
    /// An active item shows its plain title, a cue owner is shown with a film prefix, and the
    /// selected item is the fallback.
    /// </summary>
    public string TransportDisplayTitle
    {
        get
        {
            if (_activeStageItem is not null)
            {
                return _activeStageItem.Title;
            }
            if (_activeVisualOwnerCue is not null)
            {
                return $"🎬 {_activeVisualOwnerCue.Title}";
            }
            if (_selectedItem is not null)
            {
                return _selectedItem.Title;
            }
            return LocalizationService.Instance.IsEnglish ? "Select a video or project onto stage" : "Listeden bir video seçin veya perdeye yansıtın";
        }
    }

    /// <summary>
    /// For a live video this falls back from the reported duration to the item's duration and then
    /// to the cue's. For example, if playback has not reported yet (0) and the item has a duration
    /// of 120 s, the result is 120.
    /// </summary>
    public double EffectiveTransportDurationSeconds
    {
        get
        {
            if (IsLiveVideoOnStage)
            {
                if (_liveVideoDurationSec > 0.1)
                {
                    return _liveVideoDurationSec;
                }
                if (_activeStageItem is not null && _activeStageItem.Duration.TotalSeconds > 0.1)
                {
                    return _activeStageItem.Duration.TotalSeconds;
                }
                return _activeVisualOwnerCue?.Duration.TotalSeconds ?? 0.0;
            }
            if (IsSelectedCuedVideo && _selectedItem is not null)
            {
                return Math.Max(0.0, _selectedItem.Duration.TotalSeconds);
            }
            return 0.0;
        }
    }

    /// <summary>
    /// The item's end time trims the end only when it lies between 0.1 s and the duration. With a
    /// duration of 120 s, an end of 90 gives 90, while an end of 0 or 150 gives 120. Cue visuals
    /// send an end of 0, so they use the full duration.
    /// </summary>
    public double EffectiveTransportEndSeconds
    {
        get
        {
            double dur = EffectiveTransportDurationSeconds;
            if (dur <= 0.1)
            {
                return 0.0;
            }

            double itemEnd = IsLiveVideoOnStage
                ? _lastActiveStageRequest?.EndTimeSeconds ?? 0.0
                : _selectedItem?.EndTimeSeconds ?? 0.0;

            if (itemEnd > 0.1 && itemEnd < dur)
            {
                return itemEnd;
            }
            return dur;
        }
    }

    /// <summary>
    /// A scrub preview takes priority over the live position, and the live position over the cued
    /// start.
    /// </summary>
    public double CurrentTransportDisplaySeconds
    {
        get
        {
            if (_isUserScrubbingTransport)
            {
                return Math.Max(0.0, _scrubPreviewSeconds);
            }
            if (IsLiveVideoOnStage)
            {
                return Math.Max(0.0, _liveVideoPositionSec);
            }
            if (IsSelectedCuedVideo && _selectedItem is not null)
            {
                return GetEffectiveCuedStartSeconds(_selectedItem);
            }
            return 0.0;
        }
    }

    /// <summary>
    /// Progress divides by the full duration, not the trimmed end. For example, position 90 of 120
    /// gives 0.75.
    /// </summary>
    public double TransportProgress
    {
        get
        {
            double dur = EffectiveTransportDurationSeconds;
            if (dur <= 0.1)
            {
                return 0.0;
            }
            return Math.Clamp(CurrentTransportDisplaySeconds / dur, 0.0, 1.0);
        }
    }

    public string TransportElapsedText
    {
        get => FormatClock(TimeSpan.FromSeconds(CurrentTransportDisplaySeconds));
    }

    /// <summary>
    /// Remaining time counts down to the trimmed end. With an end of 90 and a position of 30, it
    /// shows 60 s left.
    /// </summary>
    public string TransportRemainingText
    {
        get
        {
            double end = EffectiveTransportEndSeconds;
            if (end <= 0.1)
            {
                return "-00:00";
            }
            double rem = Math.Max(0.0, end - CurrentTransportDisplaySeconds);
            return $"-{FormatClock(TimeSpan.FromSeconds(rem))}";
        }
    }

    /// <summary>
    /// Only user edits made while a cued video is selected, not the silent updates, create an
    /// override. The value is clamped to 0.05 s before the duration, so input that parses to 300 s
    /// on a 120 s video is stored as 119.95.
    /// </summary>
    public string CuedStartInputText
    {
        get => _cuedStartInputText;
        set
        {
            string newValue = value ?? string.Empty;
            if (SetProperty(ref _cuedStartInputText, newValue))
            {
                if (!_suppressCuedInputSync && IsSelectedCuedVideo && _selectedItem is not null)
                {
                    double parsedSec = CueItem.ParseClockOrSeconds(newValue);
                    double dur = EffectiveTransportDurationSeconds;
                    if (dur > 0.1)
                    {
                        parsedSec = Math.Clamp(parsedSec, 0.0, Math.Max(0.0, dur - 0.05));
                    }

                    _cuedStartOverrideItemId = _selectedItem.Id;
                    _cuedStartOverrideSeconds = Math.Max(0.0, parsedSec);
                    OnPropertyChanged(nameof(TransportProgress));
                    OnPropertyChanged(nameof(TransportElapsedText));
                    OnPropertyChanged(nameof(TransportRemainingText));
                }
            }
        }
    }

    /// <summary>
    /// With a live video the button seeks; otherwise it sets where the cued video will start.
    /// </summary>
    public string TransportActionButtonText => IsLiveVideoOnStage
        ? (LocalizationService.Instance.IsEnglish ? "🎯 Seek" : "🎯 Git")
        : (LocalizationService.Instance.IsEnglish ? "▶ Start Here" : "▶ Buradan");

    public bool TransportIsMuted
    {
        get
        {
            if (IsLiveVideoOnStage)
            {
                return _liveVideoMuted;
            }
            // When not live, the control reads as muted if nothing is selected, the selection is
            // not a video, its mode is Muted, or its effective volume is 0.001 or less.
            return _selectedItem is null || !_selectedItem.IsVideo || _selectedItem.AudioMode == ProjectionAudioMode.Muted || _selectedItem.GetEffectiveVolume() <= 0.001f;
        }
        set
        {
            if (IsLiveVideoOnStage)
            {
                _liveVideoMuted = value;
                // Unmuting at 0.02 or below brings the volume back to 0.75 so the unmute can be
                // heard.
                float liveVol = value ? 0.0f : (_liveVideoVolume > 0.02f ? _liveVideoVolume : 0.75f);
                if (!value && _liveVideoVolume <= 0.02f)
                {
                    _liveVideoVolume = 0.75f;
                }

                if (_lastActiveStageRequest is not null)
                {
                    // The stored request is replaced by a copy with the new volume, so it stays in
                    // step with what is playing.
                    _lastActiveStageRequest = _lastActiveStageRequest with { TargetVolume = liveVol };
                }
                _stageHost?.SetStageVideoVolume(liveVol, value);
                _miniMonitorWindow?.SetVideoVolume(liveVol, value);

                if (_activeStageItem is not null)
                {
                    // Live mute changes are written back to the active item and saved. A volume
                    // below 0.5 maps to BackgroundLow, so 0.3 gives BackgroundLow at 0.3. A mute
                    // keeps the item's own volume, which an unmute or a reload brings back.
                    _activeStageItem.AudioMode = value ? ProjectionAudioMode.Muted : (liveVol < 0.5f ? ProjectionAudioMode.BackgroundLow : ProjectionAudioMode.FullVolume);
                    if (!value) _activeStageItem.Volume = liveVol;
                    OnProjectDataMutated?.Invoke();
                }
            }
            else if (_selectedItem is not null && _selectedItem.IsVideo)
            {
                // Muting a cued video only changes its mode and keeps Volume. Unmuting restores
                // that volume, or 0.75 if it is 0.02 or below.
                if (value)
                {
                    _selectedItem.AudioMode = ProjectionAudioMode.Muted;
                }
                else
                {
                    float restoredVol = _selectedItem.Volume > 0.02f ? _selectedItem.Volume : 0.75f;
                    _selectedItem.AudioMode = restoredVol < 0.5f ? ProjectionAudioMode.BackgroundLow : ProjectionAudioMode.FullVolume;
                    _selectedItem.Volume = restoredVol;
                }
                OnProjectDataMutated?.Invoke();
            }

            OnPropertyChanged(nameof(TransportIsMuted));
            OnPropertyChanged(nameof(TransportVolume));
            OnPropertyChanged(nameof(TransportVolumePercentText));
        }
    }

    public float TransportVolume
    {
        get
        {
            if (IsLiveVideoOnStage)
            {
                return _liveVideoMuted ? 0.0f : _liveVideoVolume;
            }
            return _selectedItem is not null && _selectedItem.IsVideo ? _selectedItem.GetEffectiveVolume() : 0.0f;
        }
        set
        {
            // The value is clamped to 0–1, and 0.005 or below counts as muted. For example, 0.3
            // gives BackgroundLow at 0.3, while 0.004 gives Muted with 0.004 stored as Volume.
            float newVol = Math.Clamp(value, 0f, 1f);
            bool isMuted = newVol <= 0.005f;

            if (IsLiveVideoOnStage)
            {
                _liveVideoVolume = newVol;
                _liveVideoMuted = isMuted;

                if (_lastActiveStageRequest is not null)
                {
                    // The request stores 0 when muted, while the outputs receive the raw volume
                    // together with the mute flag.
                    _lastActiveStageRequest = _lastActiveStageRequest with { TargetVolume = isMuted ? 0.0f : newVol };
                }
                _stageHost?.SetStageVideoVolume(newVol, isMuted);
                _miniMonitorWindow?.SetVideoVolume(newVol, isMuted);

                if (_activeStageItem is not null)
                {
                    _activeStageItem.AudioMode = isMuted ? ProjectionAudioMode.Muted : (newVol < 0.5f ? ProjectionAudioMode.BackgroundLow : ProjectionAudioMode.FullVolume);
                    _activeStageItem.Volume = newVol;
                    OnProjectDataMutated?.Invoke();
                }
            }
            else if (_selectedItem is not null && _selectedItem.IsVideo)
            {
                _selectedItem.AudioMode = isMuted ? ProjectionAudioMode.Muted : (newVol < 0.5f ? ProjectionAudioMode.BackgroundLow : ProjectionAudioMode.FullVolume);
                _selectedItem.Volume = newVol;
                OnProjectDataMutated?.Invoke();
            }

            OnPropertyChanged(nameof(TransportVolume));
            OnPropertyChanged(nameof(TransportIsMuted));
            OnPropertyChanged(nameof(TransportVolumePercentText));
        }
    }

    /// <summary>
    /// Rounds to a whole percent with a leading sign, so 0.75 gives "%75".
    /// </summary>
    public string TransportVolumePercentText => $"%{(int)Math.Round(TransportVolume * 100)}";

    public bool TransportLoop
    {
        get
        {
            if (IsLiveVideoOnStage)
            {
                return _liveVideoLoop;
            }
            return _selectedItem is not null && _selectedItem.IsVideo && _selectedItem.Loop;
        }
        set
        {
            if (IsLiveVideoOnStage)
            {
                _liveVideoLoop = value;
                if (_lastActiveStageRequest is not null)
                {
                    _lastActiveStageRequest = _lastActiveStageRequest with { Loop = value };
                }
                _stageHost?.SetStageVideoLoop(value);
                _miniMonitorWindow?.SetVideoLoop(value);
                
                if (_activeStageItem is not null)
                {
                    _activeStageItem.Loop = value;
                    OnProjectDataMutated?.Invoke();
                }
                // Timing is worked out again because a looping video never shows the ending-soon
                // badge.
                UpdateLiveVideoTiming(_liveVideoPositionSec, _liveVideoDurationSec);
            }
            else if (_selectedItem is not null && _selectedItem.IsVideo)
            {
                _selectedItem.Loop = value;
                OnProjectDataMutated?.Invoke();
            }
            OnPropertyChanged(nameof(TransportLoop));
        }
    }

    /// <summary>
    /// The override is used only for the item whose Id it was set for; a null item gives 0.
    /// </summary>
    public double GetEffectiveCuedStartSeconds(ProjectionMediaItem item)
    {
        if (item is null)
        {
            return 0.0;
        }
        if (_cuedStartOverrideItemId == item.Id && _cuedStartOverrideSeconds.HasValue)
        {
            return _cuedStartOverrideSeconds.Value;
        }
        return item.StartTimeSeconds;
    }

    /// <summary>
    /// The suppress flag stops the CuedStartInputText setter from turning program-made updates into
    /// an override. The finally block resets the flag even if the setter throws, and identical text
    /// returns early.
    /// </summary>
    private void SetCuedInputSilently(string clockText)
    {
        if (string.Equals(_cuedStartInputText, clockText, StringComparison.Ordinal))
        {
            return;
        }

        _suppressCuedInputSync = true;
        try
        {
            CuedStartInputText = clockText;
        }
        finally
        {
            _suppressCuedInputSync = false;
        }
    }

    public void UpdateLiveVideoTiming(double posSec, double durSec)
    {
        _liveVideoPositionSec = Math.Max(0.0, posSec);
        // A reported duration of 0.1 s or less keeps the earlier duration.
        if (durSec > 0.1)
        {
            _liveVideoDurationSec = durSec;
        }

        double endPoint = EffectiveTransportEndSeconds;
        double rem = endPoint > 0.1 ? Math.Max(0.0, endPoint - _liveVideoPositionSec) : 0.0;

        bool itemLoops = _lastActiveStageRequest?.Loop ?? false;
        // The badge shows only for a live video that is not paused, not blacked out and not
        // looping, with an end above 1 s and between 0.05 and 10 s left. For example, an end of 90
        // and a position of 82.4 leave 7.6 s, and the badge reads SON 8 sn.
        bool endingSoon = IsLiveVideoOnStage && !_isLiveVideoPaused && !_isBlackoutActive && !itemLoops && endPoint > 1.0 && rem > 0.05 && rem <= 10.0;

        _isLiveVideoEndingSoon = endingSoon;
        _endingSoonBadgeText = endingSoon ? $"⏳ SON {(int)Math.Ceiling(rem)} sn" : string.Empty;

        if (_activeStageItem is not null)
        {
            _activeStageItem.IsLiveEndingSoon = endingSoon;
            _activeStageItem.LiveRemainingBadgeText = _endingSoonBadgeText;
        }

        LiveMediaTimeText = endPoint > 0.1 ? $"{FormatClock(TimeSpan.FromSeconds(_liveVideoPositionSec))} / -{FormatClock(TimeSpan.FromSeconds(rem))}" : string.Empty;

        // During a scrub the position is not written to the cued input, so the preview time is not
        // overwritten.
        if (!_isUserScrubbingTransport)
        {
            SetCuedInputSilently(CueItem.FormatSecondsToClock(_liveVideoPositionSec));
        }

        NotifyTransportPropertiesChanged();
    }

    public void BeginUserScrub(double initialRatio)
    {
        // A scrub does not start when neither a live nor a cued video can be controlled.
        if (!IsTransportVideoControllable)
        {
            return;
        }

        _isUserScrubbingTransport = true;
        UpdateUserScrubPreview(initialRatio);
    }

    public void UpdateUserScrubPreview(double ratio)
    {
        if (!IsTransportVideoControllable)
        {
            return;
        }

        double dur = EffectiveTransportDurationSeconds;
        // The ratio maps onto the duration minus 0.05 s so the target stays short of the end. With
        // 120 s, a ratio of 1 gives 119.95 and a ratio of 0.5 gives 59.975.
        double targetSec = dur > 0.1 ? Math.Clamp(ratio, 0.0, 1.0) * Math.Max(0.0, dur - 0.05) : 0.0;
        _scrubPreviewSeconds = targetSec;

        SetCuedInputSilently(CueItem.FormatSecondsToClock(targetSec));
        OnPropertyChanged(nameof(TransportProgress));
        OnPropertyChanged(nameof(TransportElapsedText));
        OnPropertyChanged(nameof(TransportRemainingText));
    }

    public void CommitUserScrub(double finalRatio)
    {
        // The scrub flag is cleared before the check, so a drag cannot stay stuck in preview if
        // the video left the stage during the drag.
        _isUserScrubbingTransport = false;
        if (!IsTransportVideoControllable)
        {
            return;
        }

        double dur = EffectiveTransportDurationSeconds;
        double targetSec = dur > 0.1 ? Math.Clamp(finalRatio, 0.0, 1.0) * Math.Max(0.0, dur - 0.05) : 0.0;
        SeekLiveOrCuedSeconds(targetSec);
    }

    /// <summary>
    /// Canlı olarak perdedeki videoyu (Live Stage Video) veya Cued Input metnindeki pozisyonu atlatan Hard-Seek metodu!
    /// </summary>
    public void SeekLiveOrCuedSeconds(double targetSeconds)
    {
        double dur = EffectiveTransportDurationSeconds;
        // Without a known duration, only negative targets are clamped.
        double safeSec = dur > 0.1 ? Math.Clamp(targetSeconds, 0.0, Math.Max(0.0, dur - 0.05)) : Math.Max(0.0, targetSeconds);

        if (IsLiveVideoOnStage)
        {
            // The mini monitor stays still during blackout, while the stage host is passed only
            // the paused state.
            bool shouldPlay = !_isLiveVideoPaused && !_isBlackoutActive;

            // 1. Asıl Sahne Projeksiyon Penceresindeki videoyu atlat!
            _stageHost?.SeekStageVideo(safeSec, !_isLiveVideoPaused);

            // 2. Mini Monitördeki videoyu da atlat
            if (_isMiniMonitorOpen && _miniMonitorWindow is not null)
            {
                _miniMonitorWindow.SeekVideoSeconds(safeSec, shouldPlay);
            }

            UpdateLiveVideoTiming(safeSec, dur);
            SetCuedInputSilently(CueItem.FormatSecondsToClock(safeSec));
        }
        else if (_selectedItem is not null && _selectedItem.IsVideo)
        {
            // For a cued video, seeking stores an override and prewarms at that point. Nothing
            // shows on stage until the item is played, and PlayProjectionItemOnStage then uses the
            // override once.
            _cuedStartOverrideItemId = _selectedItem.Id;
            _cuedStartOverrideSeconds = safeSec;
            SetCuedInputSilently(CueItem.FormatSecondsToClock(safeSec));

            PrewarmSpecificMedia(_selectedItem.FilePath, safeSec, _selectedItem.FitMode);
            NotifyTransportPropertiesChanged();
        }
    }

    #endregion
}
