using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordeVio.Models;
using LordeVio.Playback;
using LordeVio.Services;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace LordeVio.Audio
{
    /// <summary>
    /// The show's sound engine. It builds three mixes at 44.1 kHz stereo: the stage bus (the
    /// sequential channel, the mixer channels and the effect pads), the aux bus (what cues send
    /// to the "3rd output") and the preview bus (the headphone player). A bus sounds once an
    /// output device is chosen for it with SetOutputDevice; the output's reads drive the
    /// channels, so fades, cue ends and auto-follow advance with the sound. The events of the
    /// engine and its channels are raised on the thread (synchronization context) the engine was
    /// built on.
    /// </summary>
    public class AudioEngine : IAudioEngine, IDisposable
    {
        public const int MaxChannels = 9;

        public static readonly WaveFormat MixFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

        private readonly SynchronizationContext? _uiContext;
        private readonly MixingSampleProvider _stageMixer = new MixingSampleProvider(MixFormat) { ReadFully = true };
        private readonly MixingSampleProvider _auxMixer = new MixingSampleProvider(MixFormat) { ReadFully = true };
        private readonly MixingSampleProvider _previewMixer = new MixingSampleProvider(MixFormat) { ReadFully = true };
        private readonly List<AudioChannelPlayer> _channels = new List<AudioChannelPlayer>();
        private readonly Dictionary<AudioOutputRole, IWavePlayer> _outputs = new Dictionary<AudioOutputRole, IWavePlayer>();
        private readonly AudioChannelPlayer _previewPlayer;

        public AudioEngine(int channelCount)
        {
            _uiContext = SynchronizationContext.Current;
            channelCount = Math.Clamp(channelCount, 1, MaxChannels);

            SequentialChannel = new AudioChannelPlayer(this, 0, isSequential: true, isPreview: false);
            AttachStageChannel(SequentialChannel);
            for (int i = 0; i < channelCount; i++)
            {
                var channel = new AudioChannelPlayer(this, i + 1, isSequential: false, isPreview: false);
                _channels.Add(channel);
                AttachStageChannel(channel);
            }

            _previewPlayer = new AudioChannelPlayer(this, 0, isSequential: false, isPreview: true);
            _previewMixer.AddMixerInput(_previewPlayer.Output);
        }

        public event EventHandler? ChannelsChanged;
        public event EventHandler<string>? ErrorOccurred;
        public event EventHandler<CueItem>? AutoFollowTriggered;

        public ISampleProvider StageOutput => _stageMixer;

        public ISampleProvider AuxOutput => _auxMixer;

        public ISampleProvider PreviewOutput => _previewMixer;

        public AudioChannelPlayer SequentialChannel { get; }

        public IReadOnlyList<AudioChannelPlayer> Channels => _channels;

        public IMediaPlayer PreviewPlayer => _previewPlayer;

        public bool CanAddChannel => _channels.Count < MaxChannels;

        public bool IsMultiPlayEnabled { get; set; } = true;

        public bool IsSinglePlaySlowClose { get; set; } = true;

        public double SinglePlaySlowCloseSeconds { get; set; } = 2.0;

        public Func<CueItem, Task>? PrepareStageVisualBeforePlayAsync { get; set; }

        public bool AddChannel()
        {
            if (!CanAddChannel) return false;
            var channel = new AudioChannelPlayer(this, _channels.Count + 1, isSequential: false, isPreview: false);
            _channels.Add(channel);
            AttachStageChannel(channel);
            ChannelsChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void StopAll()
        {
            SequentialChannel.Stop();
            foreach (var channel in _channels) channel.Stop();
        }

        public void ClearAllChannels()
        {
            SequentialChannel.Eject();
            foreach (var channel in _channels) channel.Eject();
        }

        public void SetTalkoverLevel(float level, double fadeSeconds)
        {
            SequentialChannel.SetDuckLevel(level, fadeSeconds);
            foreach (var channel in _channels) channel.SetDuckLevel(level, fadeSeconds);
        }

        public bool SetOutputDevice(AudioOutputRole role, int deviceIndex)
        {
            ISampleProvider mix = role switch
            {
                AudioOutputRole.Aux => _auxMixer,
                AudioOutputRole.Preview => _previewMixer,
                _ => _stageMixer
            };

            lock (_outputs)
            {
                if (_outputs.Remove(role, out var old)) old.Dispose();
                try
                {
                    var output = OpenOutput(deviceIndex, mix);
                    output.PlaybackStopped += (_, e) =>
                    {
                        if (e.Exception != null)
                        {
                            ReportError(LocalizationService.Instance.IsEnglish
                                ? $"Audio output stopped: {e.Exception.Message}"
                                : $"Ses çıkışı durdu: {e.Exception.Message}");
                        }
                    };
                    output.Play();
                    _outputs[role] = output;
                    return true;
                }
                catch (Exception ex)
                {
                    ReportError(LocalizationService.Instance.IsEnglish
                        ? $"Audio output could not be opened: {ex.Message}"
                        : $"Ses çıkışı açılamadı: {ex.Message}");
                    return false;
                }
            }
        }

        public void PlayEffect(ISampleProvider voice) => _stageMixer.AddMixerInput(voice);

        public void Dispose()
        {
            lock (_outputs)
            {
                foreach (var output in _outputs.Values) output.Dispose();
                _outputs.Clear();
            }
        }

        /// <summary>
        /// Brings any source to the mix format: stereo (a mono source on both sides, a
        /// multichannel one by its first two channels) at 44.1 kHz.
        /// </summary>
        internal static ISampleProvider ToMixFormat(ISampleProvider source)
        {
            if (source.WaveFormat.Channels == 1) source = new MonoToStereoSampleProvider(source);
            else if (source.WaveFormat.Channels > 2) source = new MultiplexingSampleProvider(new[] { source }, 2);
            if (source.WaveFormat.SampleRate != MixFormat.SampleRate) source = new WdlResamplingSampleProvider(source, MixFormat.SampleRate);
            return source;
        }

        /// <summary>
        /// In single play, a mixer channel that starts stops the other mixer channels (fading
        /// them with slow close).
        /// </summary>
        internal void OnChannelStarting(AudioChannelPlayer starting)
        {
            if (IsMultiPlayEnabled) return;
            foreach (var channel in _channels.Where(c => c != starting && c.IsPlaying))
            {
                if (IsSinglePlaySlowClose) channel.FadeOut(SinglePlaySlowCloseSeconds);
                else channel.Stop();
            }
        }

        internal void RaiseAutoFollow(CueItem cue) => AutoFollowTriggered?.Invoke(this, cue);

        internal void ReportError(string message) => Dispatch(new List<Action> { () => ErrorOccurred?.Invoke(this, message) });

        /// <summary>
        /// Runs channel notifications on the engine's thread: at once when already on it (or
        /// when the engine has none), otherwise posted there in order.
        /// </summary>
        internal void Dispatch(List<Action> actions)
        {
            if (_uiContext == null || SynchronizationContext.Current == _uiContext)
            {
                foreach (var action in actions) action();
            }
            else
            {
                _uiContext.Post(_ =>
                {
                    foreach (var action in actions) action();
                }, null);
            }
        }

        private void AttachStageChannel(AudioChannelPlayer channel)
        {
            _stageMixer.AddMixerInput(channel.Output);
            _auxMixer.AddMixerInput(channel.AuxTap!);
        }

        // WASAPI in shared mode on the chosen endpoint (or the default one); where WASAPI can't
        // be used, WinMM's default output.
        private static IWavePlayer OpenOutput(int deviceIndex, ISampleProvider mix)
        {
            try
            {
                WasapiOut output;
                if (deviceIndex >= 0)
                {
                    using var enumerator = new MMDeviceEnumerator();
                    var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).ToList();
                    if (deviceIndex >= devices.Count) throw new ArgumentOutOfRangeException(nameof(deviceIndex));
                    output = new WasapiOut(devices[deviceIndex], AudioClientShareMode.Shared, true, 100);
                }
                else
                {
                    output = new WasapiOut(AudioClientShareMode.Shared, true, 100);
                }
                output.Init(mix.ToWaveProvider());
                return output;
            }
            catch (Exception) when (deviceIndex < 0)
            {
                var fallback = new WaveOutEvent();
                fallback.Init(mix.ToWaveProvider());
                return fallback;
            }
        }
    }
}
