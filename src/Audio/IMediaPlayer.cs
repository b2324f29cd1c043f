using System;
using System.ComponentModel;
using System.Threading.Tasks;
using LordeVio.Models;

namespace LordeVio.Audio
{
    /// <summary>
    /// A player of one track at a time, such as the headphone preview player. PropertyChanged
    /// reports IsPlaying, Position, Duration and CurrentTrack.
    /// </summary>
    public interface IMediaPlayer : INotifyPropertyChanged
    {
        CueItem? CurrentTrack { get; }

        TimeSpan Position { get; }

        TimeSpan Duration { get; }

        bool IsPlaying { get; }

        /// <summary>
        /// Loads the cue from its start trim; with autoPlay it starts at once, otherwise it waits
        /// cued.
        /// </summary>
        void LoadTrack(CueItem cue, bool autoPlay);

        /// <summary>
        /// Starts or resumes the loaded track.
        /// </summary>
        Task PlayAsync(double fadeInSeconds = 0);

        void Pause();

        void Seek(TimeSpan position);

        void Stop();
    }
}
