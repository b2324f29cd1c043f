using System;
using LordeVio.Models;

namespace LordeVio.Playback
{
    /// <summary>
    /// The bindable face of one channel: its state, the loaded track, the play position and the
    /// meter. The channel player writes it; the UI reads it.
    /// </summary>
    public class AudioChannelModel : ObservableObject
    {
        private ChannelPlaybackState _state;
        private string _title = string.Empty;
        private TimeSpan _position;
        private TimeSpan _duration;
        private float _peakLevel;

        public AudioChannelModel(int channelNumber)
        {
            ChannelNumber = channelNumber;
        }

        /// <summary>
        /// 1 to 9 for the mixer channels; 0 for the sequential (GO) channel and the preview player.
        /// </summary>
        public int ChannelNumber { get; }

        public ChannelPlaybackState State
        {
            get => _state;
            set
            {
                if (SetProperty(ref _state, value)) OnPropertyChanged(nameof(IsPlaying));
            }
        }

        /// <summary>
        /// True while sound comes out: playing, fading in or out, or braking to a stop.
        /// </summary>
        public bool IsPlaying => _state is ChannelPlaybackState.Playing or ChannelPlaybackState.FadingIn
            or ChannelPlaybackState.FadingOut or ChannelPlaybackState.Stopping;

        /// <summary>
        /// The title of the loaded cue; empty when the channel is empty.
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value ?? string.Empty);
        }

        public TimeSpan Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        /// <summary>
        /// Where the loaded cue ends in the file (its end trim, or the file's length).
        /// </summary>
        public TimeSpan Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        /// <summary>
        /// The highest sample level (0 to 1) of the last block played.
        /// </summary>
        public float PeakLevel
        {
            get => _peakLevel;
            set
            {
                if (SetProperty(ref _peakLevel, value)) OnPropertyChanged(nameof(VuPeak));
            }
        }

        /// <summary>
        /// The level the VU meter shows; it follows PeakLevel, so clearing PeakLevel clears the
        /// meter.
        /// </summary>
        public float VuPeak => _peakLevel;
    }
}
