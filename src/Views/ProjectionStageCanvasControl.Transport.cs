using System;
using System.Windows.Controls;

namespace LordeVio.Views
{
    /// <summary>
    /// Transport on the video of the deck that is live now, for the operator's pause, resume,
    /// seek, volume and loop controls that DedicatedStageHost forwards.
    /// </summary>
    public partial class ProjectionStageCanvasControl
    {
        private MediaElement ActiveDeckVideo => _activeDeckIsA ? DeckAVideo : DeckBVideo;

        private bool HasActiveVideo => _activeRequest is not null && ActiveDeckVideo.Source is not null;

        /// <summary>
        /// The live video's position; while its deck is still opening (it reads 0 until MediaOpened
        /// applies the start), the start the request asked for.
        /// </summary>
        public double ActiveVideoSecondsOrPendingStart => HasActiveVideo && !_activeVideoOpened ? _activeRequest!.StartTimeSeconds : ActiveVideoPosition.TotalSeconds;

        public void PauseActiveVideo()
        {
            if (!HasActiveVideo) return;
            // Counted as advanced, so the start watchdog never kicks a held video back into play.
            _hasActiveVideoAdvanced = true;
            ActiveDeckVideo.Pause();
        }

        public void ResumeActiveVideo()
        {
            if (!HasActiveVideo) return;
            ActiveDeckVideo.Play();
            _mediaMonitorTimer.Start();
        }

        public void SeekActiveVideo(double seconds, bool play)
        {
            if (!HasActiveVideo) return;
            _hasActiveVideoAdvanced = true;
            ActiveDeckVideo.Position = TimeSpan.FromSeconds(Math.Max(0, seconds));
            if (play) ResumeActiveVideo();
            else ActiveDeckVideo.Pause();
        }

        /// <summary>
        /// Sets the level at once; a running audio fade-in is ended so it does not override it.
        /// </summary>
        public void SetActiveVideoVolume(float volume, bool muted)
        {
            if (!HasActiveVideo) return;
            _activeVideoFadeInDuration = 0;
            _activeVideoTargetVolume = IsMiniMonitorMirror || muted ? 0.0 : Math.Clamp(volume, 0f, 1f);
            var video = ActiveDeckVideo;
            video.BeginAnimation(MediaElement.VolumeProperty, null);
            video.IsMuted = _activeVideoTargetVolume <= 0.001;
            video.Volume = _activeVideoTargetVolume;
        }

        /// <summary>
        /// The end handling reads the request's loop flag, so changing it there takes effect at
        /// the next end.
        /// </summary>
        public void SetActiveVideoLoop(bool loop)
        {
            if (_activeRequest is not null) _activeRequest = _activeRequest with { Loop = loop };
        }
    }
}
