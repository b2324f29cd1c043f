using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Playback;
using NAudio.Wave;

namespace LordeVio.Audio
{
    /// <summary>
    /// The show's sound engine: the sequential (GO) channel, the mixer channels, the headphone
    /// preview player, the effect voices, and the output device of each bus.
    /// </summary>
    public interface IAudioEngine
    {
        /// <summary>
        /// The mixer channel list changed (a channel was added).
        /// </summary>
        event EventHandler? ChannelsChanged;

        /// <summary>
        /// A problem the operator should see: a file that can't be opened, an output that fails.
        /// </summary>
        event EventHandler<string>? ErrorOccurred;

        /// <summary>
        /// A cue with AutoFollow on the sequential channel reached its follow point (its end plus
        /// its delay, or its crossfade point before the end). The argument is that cue. CueManager
        /// answers it with GO; a stop, fade-out or new cue on the channel cancels a pending one.
        /// </summary>
        event EventHandler<CueItem>? AutoFollowTriggered;

        AudioChannelPlayer SequentialChannel { get; }

        IReadOnlyList<AudioChannelPlayer> Channels { get; }

        IMediaPlayer PreviewPlayer { get; }

        bool CanAddChannel { get; }

        /// <summary>
        /// On: mixer channels play over each other. Off (single play): starting a mixer channel
        /// stops the others, with a fade when IsSinglePlaySlowClose is on.
        /// </summary>
        bool IsMultiPlayEnabled { get; set; }

        bool IsSinglePlaySlowClose { get; set; }

        double SinglePlaySlowCloseSeconds { get; set; }

        /// <summary>
        /// Awaited before a cue with a stage visual starts, so the picture is ready with the sound.
        /// </summary>
        Func<CueItem, Task>? PrepareStageVisualBeforePlayAsync { get; set; }

        /// <summary>
        /// Adds a mixer channel, up to AudioEngine.MaxChannels (false then).
        /// </summary>
        bool AddChannel();

        /// <summary>
        /// Cuts the sequential channel and every mixer channel; the cues stay loaded.
        /// </summary>
        void StopAll();

        /// <summary>
        /// Stops and unloads the sequential channel and every mixer channel.
        /// </summary>
        void ClearAllChannels();

        /// <summary>
        /// Talkover: ramps the sequential and mixer channels to the given level (1 = full) over
        /// the given time. Effects and the preview are not ducked.
        /// </summary>
        void SetTalkoverLevel(float level, double fadeSeconds);

        /// <summary>
        /// Plays a bus through a sound card: deviceIndex is an AudioOutputDeviceItem.Index
        /// (-1 = system default). False, with ErrorOccurred, when it can't be opened.
        /// </summary>
        bool SetOutputDevice(AudioOutputRole role, int deviceIndex);

        /// <summary>
        /// Adds an effect voice (in AudioEngine.MixFormat) to the stage mix; it leaves the mix by
        /// itself when it ends.
        /// </summary>
        void PlayEffect(ISampleProvider voice);
    }
}
