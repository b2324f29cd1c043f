using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using LordeVio.Audio.SampleProviders;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Services;
using NAudio.Wave;

namespace LordeVio.Audio
{
    /// <summary>
    /// The nine instant effect pads (SFX 1–9) on the stage bus. Each pad plays its built-in
    /// sound (the embedded DefaultEffect_N.mp3) or a file the operator chose, which is copied
    /// into the effects folder and remembered there (EffectPads.json). Tap: play / stop. Hold
    /// (holdToPlay): the sound repeats while held, and on release the pad's tail sound plays
    /// when it is switched on. With anti-robotic variation, every trigger gets a slightly
    /// different pitch and level. A pad's IsPlaying follows its sound, which ends on the audio
    /// output's thread; the pads are changed on the thread the player was built on (the UI).
    /// </summary>
    public class StageEffectsPlayer
    {
        private const string StateFileName = "EffectPads.json";

        // A key held down longer than this is a hold (sustain, then the tail); a shorter press is
        // a tap, whose sound plays out once.
        private const long HoldMilliseconds = 400;

        // Title (Turkish, English) and icon of each pad's built-in sound, pads 1 to 9.
        private static readonly (string Tr, string En, string Icon)[] DefaultPads =
        {
            ("Ahşap Kapı Çalma", "Wooden Door Knock", "🚪"),
            ("Salon Alkışı", "Audience Applause", "👏"),
            ("Seyirci Kahkahası", "Audience Laughter", "😂"),
            ("Sahne Zili", "Stage Bell", "🔔"),
            ("Klasik Telefon Zili", "Classic Phone Ring", "☎️"),
            ("Silah Sesi", "Gunshot", "🔫"),
            ("Gök Gürültüsü", "Thunder", "⛈️"),
            ("Cam Kırılması", "Glass Break", "🪟"),
            ("Kalp Atışı", "Heartbeat", "💓")
        };

        private readonly IAudioEngine _audioEngine;
        private readonly Action<string, ToastType>? _showToast;
        private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;
        // The sound each pad started last, and when (Environment.TickCount64).
        private readonly Dictionary<int, (EffectVoiceSampleProvider Voice, long StartedAt)> _active =
            new Dictionary<int, (EffectVoiceSampleProvider, long)>();

        public StageEffectsPlayer(IAudioEngine audioEngine, Action<string, ToastType> showToast)
        {
            _audioEngine = audioEngine;
            _showToast = showToast;
            Pads = new ObservableCollection<StageEffectPadItem>();
            for (int n = 1; n <= DefaultPads.Length; n++)
            {
                var pad = new StageEffectPadItem(n) { HotkeyBadge = n.ToString() };
                ApplyDefault(pad);
                Pads.Add(pad);
            }
            LoadState();
            // Every pad's sound is read now, so the first press of a pad starts without delay.
            foreach (var pad in Pads) EnsureSoundLoaded(pad);
        }

        public ObservableCollection<StageEffectPadItem> Pads { get; }

        /// <summary>
        /// Gives each trigger a slight random change of pitch (±3%) and level (±1 dB), so a pad
        /// pressed again and again does not sound mechanical.
        /// </summary>
        public bool IsAntiRoboticEnabled { get; set; }

        /// <summary>
        /// The folder the pads' own sound files are kept in; created when missing.
        /// </summary>
        public static string GetEffectsFolderPath()
        {
            var folder = Path.Combine(ProjectService.GetAppDataFolder(), "Efektler");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Key down (or a click) on a pad: a pad that sounds stops, otherwise it starts. With
        /// holdToPlay (a key) its sound repeats until ReleasePad.
        /// </summary>
        public void TriggerPad(int padNumber, bool holdToPlay = false)
        {
            var pad = FindPad(padNumber);
            if (pad == null) return;

            if (_active.TryGetValue(padNumber, out var running) && !running.Voice.IsFinished)
            {
                running.Voice.Stop();
                _active.Remove(padNumber);
                return;
            }

            EnsureSoundLoaded(pad);
            if (pad.Sound == null)
            {
                _showToast?.Invoke(LocalizationService.Instance.IsEnglish
                    ? $"⚡ SFX {padNumber} has no playable sound."
                    : $"⚡ Efekt {padNumber} için çalınabilir bir ses yok.", ToastType.Warning);
                return;
            }
            Play(pad, pad.Sound, holdToPlay);
        }

        /// <summary>
        /// Key up on a pad started with holdToPlay. After a hold its repeating sound stops and
        /// the tail sound plays when the pad has one switched on; after a tap the sound plays out
        /// once.
        /// </summary>
        public void ReleasePad(int padNumber)
        {
            var pad = FindPad(padNumber);
            if (pad == null || !_active.TryGetValue(padNumber, out var running) || !running.Voice.Loop) return;

            if (Environment.TickCount64 - running.StartedAt < HoldMilliseconds)
            {
                running.Voice.Loop = false;
                return;
            }
            running.Voice.Stop();
            _active.Remove(padNumber);
            if (pad.IsTailEnabled && pad.TailSound != null)
            {
                Play(pad, pad.TailSound, loop: false);
            }
        }

        public void StopAllEffects()
        {
            foreach (var running in _active.Values) running.Voice.Stop();
            _active.Clear();
        }

        public void AssignCustomEffectFile(int padNumber, string filePath)
        {
            var pad = FindPad(padNumber);
            if (pad == null) return;
            var sound = DecodeFile(filePath);
            string? copy = sound == null ? null : CopyIntoEffectsFolder(filePath, $"Pad{padNumber}_");
            if (copy == null)
            {
                _showToast?.Invoke("Dosya açılamadı veya geçersiz format.", ToastType.Error);
                return;
            }

            StopPad(padNumber);
            if (!string.Equals(pad.CustomFilePath, copy, StringComparison.OrdinalIgnoreCase)) DeleteQuietly(pad.CustomFilePath);
            pad.CustomFilePath = copy;
            pad.Sound = sound;
            pad.SoundLoaded = true;
            pad.Title = Path.GetFileNameWithoutExtension(filePath);
            pad.Icon = "🎵";
            pad.IsCustom = true;
            SaveState();
            _showToast?.Invoke(LocalizationService.Instance.IsEnglish
                ? $"⚡ SFX {padNumber}: '{pad.Title}' assigned."
                : $"⚡ Efekt {padNumber}: '{pad.Title}' sesi atandı.", ToastType.Success);
        }

        public void AssignTailEffectFile(int padNumber, string filePath)
        {
            var pad = FindPad(padNumber);
            if (pad == null) return;
            var sound = DecodeFile(filePath);
            string? copy = sound == null ? null : CopyIntoEffectsFolder(filePath, $"Pad{padNumber}_Tail_");
            if (copy == null)
            {
                _showToast?.Invoke("Dosya açılamadı veya geçersiz format.", ToastType.Error);
                return;
            }

            if (!string.Equals(pad.TailFilePath, copy, StringComparison.OrdinalIgnoreCase)) DeleteQuietly(pad.TailFilePath);
            pad.TailFilePath = copy;
            pad.TailSound = sound;
            pad.HasTailAudio = true;
            pad.IsTailEnabled = true;
            SaveState();
            _showToast?.Invoke(LocalizationService.Instance.IsEnglish
                ? $"🎯 SFX {padNumber}: release / tail audio '{Path.GetFileNameWithoutExtension(filePath)}' loaded."
                : $"🎯 Efekt {padNumber}: bitiş (kuyruk) sesi '{Path.GetFileNameWithoutExtension(filePath)}' yüklendi.", ToastType.Success);
        }

        public void ToggleTailEffectEnabled(int padNumber)
        {
            var pad = FindPad(padNumber);
            if (pad == null || !pad.HasTailAudio) return;
            pad.IsTailEnabled = !pad.IsTailEnabled;
            SaveState();
            _showToast?.Invoke(LocalizationService.Instance.IsEnglish
                ? $"🎯 SFX {padNumber}: tail audio {(pad.IsTailEnabled ? "ON" : "OFF")}."
                : $"🎯 Efekt {padNumber}: bitiş (kuyruk) sesi {(pad.IsTailEnabled ? "AÇIK" : "KAPALI")}.", ToastType.Info);
        }

        public void ClearTailEffectFile(int padNumber)
        {
            var pad = FindPad(padNumber);
            if (pad == null || !pad.HasTailAudio) return;
            ClearTail(pad);
            SaveState();
            _showToast?.Invoke(LocalizationService.Instance.IsEnglish
                ? $"✕ SFX {padNumber}: tail audio removed."
                : $"✕ Efekt {padNumber}: bitiş (kuyruk) sesi kaldırıldı.", ToastType.Info);
        }

        /// <summary>
        /// Puts the pad back to its built-in sound, title and icon, without a tail; the pad's own
        /// files are deleted from the effects folder.
        /// </summary>
        public void ResetPadToDefault(int padNumber)
        {
            var pad = FindPad(padNumber);
            if (pad == null) return;
            StopPad(padNumber);
            DeleteQuietly(pad.CustomFilePath);
            ClearTail(pad);
            ApplyDefault(pad);
            SaveState();
            _showToast?.Invoke(LocalizationService.Instance.IsEnglish
                ? $"↺ SFX {padNumber} reset to its default effect."
                : $"↺ Efekt {padNumber} varsayılan efekte sıfırlandı.", ToastType.Info);
        }

        private StageEffectPadItem? FindPad(int padNumber) => Pads.FirstOrDefault(p => p.PadNumber == padNumber);

        private void Play(StageEffectPadItem pad, float[] sound, bool loop)
        {
            var voice = new EffectVoiceSampleProvider(sound) { Loop = loop };
            // The pad shows it sounds until its last sound ends (a tail replaces the held sound).
            voice.Finished = () => RunOnUiThread(() =>
            {
                if (!_active.TryGetValue(pad.PadNumber, out var latest) || latest.Voice == voice) pad.IsPlaying = false;
            });
            var dsp = new TheaterDspSampleProvider(voice);
            if (IsAntiRoboticEnabled)
            {
                dsp.PlaybackSpeed = 1f + (float)(Random.Shared.NextDouble() * 2 - 1) * 0.03f;
                dsp.LufsGainDb = (float)(Random.Shared.NextDouble() * 2 - 1);
            }
            _active[pad.PadNumber] = (voice, Environment.TickCount64);
            pad.IsPlaying = true;
            _audioEngine.PlayEffect(dsp);
        }

        private void RunOnUiThread(Action action)
        {
            if (_uiContext == null || SynchronizationContext.Current == _uiContext) action();
            else _uiContext.Post(_ => action(), null);
        }

        private void StopPad(int padNumber)
        {
            if (_active.Remove(padNumber, out var running)) running.Voice.Stop();
        }

        private static void ApplyDefault(StageEffectPadItem pad)
        {
            var (tr, en, icon) = DefaultPads[pad.PadNumber - 1];
            pad.Title = LocalizationService.Instance.IsEnglish ? en : tr;
            pad.Icon = icon;
            pad.IsCustom = false;
            pad.CustomFilePath = string.Empty;
            pad.Sound = null;
            pad.SoundLoaded = false;
        }

        private static void ClearTail(StageEffectPadItem pad)
        {
            DeleteQuietly(pad.TailFilePath);
            pad.TailFilePath = string.Empty;
            pad.TailSound = null;
            pad.HasTailAudio = false;
            pad.IsTailEnabled = false;
        }

        // A sound is read once and kept. A default whose resource is missing or can't be decoded
        // leaves the pad silent.
        private static void EnsureSoundLoaded(StageEffectPadItem pad)
        {
            if (pad.SoundLoaded) return;
            pad.SoundLoaded = true;
            if (pad.IsCustom)
            {
                pad.Sound = DecodeFile(pad.CustomFilePath);
                return;
            }
            using var stream = typeof(StageEffectsPlayer).Assembly.GetManifestResourceStream($"DefaultEffect_{pad.PadNumber}.mp3");
            pad.Sound = stream == null ? null : Decode(() => new AudioFileReader(stream));
        }

        private static float[]? DecodeFile(string path) =>
            string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : Decode(() => new AudioFileReader(path));

        // The whole sound is read into memory in the mix format, so a pad starts without delay.
        // Anything that can't be read, or holds no sound, gives null.
        private static float[]? Decode(Func<AudioFileReader> open)
        {
            try
            {
                using var reader = open();
                var source = AudioEngine.ToMixFormat(reader);
                var samples = new List<float>();
                var buffer = new float[AudioEngine.MixFormat.AverageBytesPerSecond / 4];
                int read;
                while ((read = source.Read(buffer.AsSpan())) > 0)
                {
                    samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
                return samples.Count > 0 ? samples.ToArray() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string? CopyIntoEffectsFolder(string filePath, string prefix)
        {
            try
            {
                string target = Path.Combine(GetEffectsFolderPath(), prefix + Path.GetFileName(filePath));
                if (!string.Equals(Path.GetFullPath(filePath), target, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(filePath, target, overwrite: true);
                }
                return target;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void DeleteQuietly(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path)) File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        private void LoadState()
        {
            try
            {
                string file = Path.Combine(GetEffectsFolderPath(), StateFileName);
                if (!File.Exists(file)) return;
                var saved = JsonSerializer.Deserialize<List<PadState>>(File.ReadAllText(file)) ?? new List<PadState>();
                foreach (var state in saved)
                {
                    var pad = FindPad(state.PadNumber);
                    if (pad == null) continue;
                    string custom = Path.Combine(GetEffectsFolderPath(), state.CustomFile ?? string.Empty);
                    if (!string.IsNullOrEmpty(state.CustomFile) && File.Exists(custom))
                    {
                        pad.CustomFilePath = custom;
                        pad.Title = state.Title ?? Path.GetFileNameWithoutExtension(custom);
                        pad.Icon = "🎵";
                        pad.IsCustom = true;
                    }
                    string tail = Path.Combine(GetEffectsFolderPath(), state.TailFile ?? string.Empty);
                    if (!string.IsNullOrEmpty(state.TailFile) && File.Exists(tail))
                    {
                        pad.TailFilePath = tail;
                        pad.TailSound = DecodeFile(tail);
                        pad.HasTailAudio = true;
                        pad.IsTailEnabled = state.TailEnabled;
                    }
                }
            }
            catch { }
        }

        private void SaveState()
        {
            try
            {
                var states = Pads.Where(p => p.IsCustom || p.HasTailAudio).Select(p => new PadState
                {
                    PadNumber = p.PadNumber,
                    Title = p.IsCustom ? p.Title : null,
                    CustomFile = p.IsCustom ? Path.GetFileName(p.CustomFilePath) : null,
                    TailFile = p.HasTailAudio ? Path.GetFileName(p.TailFilePath) : null,
                    TailEnabled = p.IsTailEnabled
                }).ToList();
                File.WriteAllText(Path.Combine(GetEffectsFolderPath(), StateFileName), JsonSerializer.Serialize(states));
            }
            catch { }
        }

        private sealed class PadState
        {
            public int PadNumber { get; set; }
            public string? Title { get; set; }
            public string? CustomFile { get; set; }
            public string? TailFile { get; set; }
            public bool TailEnabled { get; set; }
        }
    }
}
