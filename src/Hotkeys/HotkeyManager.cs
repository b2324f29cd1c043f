using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows.Input;
using LordeVio.Models;
using LordeVio.Services;
using LordeVio.Settings;

namespace LordeVio.Hotkeys
{
    /// <summary>
    /// The one registry of stage shortcuts: stage commands, mixer channels 1–9, effect pads 1–9 and
    /// the cue hotkeys (which live on the cues themselves). Key presses that reach it raise
    /// CommandTriggered, ChannelHotkeyTriggered or SpecificHotkeyTriggered; every change of a
    /// binding raises BindingsChanged. The three shortcut maps of Settings.json are read by
    /// ApplyCustomShortcuts and written by SyncToAppSettings.
    /// </summary>
    public class HotkeyManager
    {
        private const int NumberedTargetCount = 9;

        private readonly List<CommandHotkeyBinding> _bindings = new();
        private readonly List<NumberedHotkeyBinding> _channelBindings = new();
        private readonly List<NumberedHotkeyBinding> _effectBindings = new();

        public IReadOnlyList<CommandHotkeyBinding> Bindings => _bindings;
        public IReadOnlyList<NumberedHotkeyBinding> ChannelBindings => _channelBindings;
        public IReadOnlyList<NumberedHotkeyBinding> EffectBindings => _effectBindings;

        public event EventHandler<TheaterCommand>? CommandTriggered;
        /// <summary>Carries the channel number, 1 to 9.</summary>
        public event EventHandler<int>? ChannelHotkeyTriggered;
        /// <summary>A cue hotkey or an effect pad key was pressed.</summary>
        public event EventHandler<SpecificHotkeyEventArgs>? SpecificHotkeyTriggered;
        public event EventHandler? BindingsChanged;

        // Display names of keys whose enum name is not what is printed on the keycap. Parsing uses
        // the same table backwards, so every formatted gesture parses again.
        private static readonly Dictionary<Key, string> KeyDisplayNames = new()
        {
            [Key.D0] = "0", [Key.D1] = "1", [Key.D2] = "2", [Key.D3] = "3", [Key.D4] = "4",
            [Key.D5] = "5", [Key.D6] = "6", [Key.D7] = "7", [Key.D8] = "8", [Key.D9] = "9",
            [Key.Escape] = "Esc",
            [Key.Return] = "Enter",
            [Key.Back] = "Backspace",
            [Key.Prior] = "PageUp",
            [Key.Next] = "PageDown",
            [Key.Capital] = "CapsLock",
            [Key.Oem3] = "`",
            [Key.OemMinus] = "-",
            [Key.OemPlus] = "=",
            [Key.Oem4] = "[",
            [Key.Oem6] = "]",
            [Key.Oem5] = "\\",
            [Key.Oem1] = ";",
            [Key.Oem7] = "'",
            [Key.OemComma] = ",",
            [Key.OemPeriod] = ".",
            [Key.Oem2] = "/"
        };

        private static readonly Dictionary<string, Key> KeyNameAliases = BuildKeyNameAliases();

        private static Dictionary<string, Key> BuildKeyNameAliases()
        {
            var aliases = new Dictionary<string, Key>(StringComparer.OrdinalIgnoreCase)
            {
                ["Escape"] = Key.Escape,
                ["Return"] = Key.Return,
                ["Del"] = Key.Delete,
                ["PgUp"] = Key.Prior,
                ["PgDn"] = Key.Next
            };
            foreach (var pair in KeyDisplayNames)
                aliases[pair.Value] = pair.Key;
            return aliases;
        }

        public HotkeyManager()
        {
            foreach (TheaterCommand command in Enum.GetValues<TheaterCommand>())
                _bindings.Add(new CommandHotkeyBinding(command));
            for (int n = 1; n <= NumberedTargetCount; n++)
            {
                _channelBindings.Add(new NumberedHotkeyBinding($"Channel:{n}", n));
                _effectBindings.Add(new NumberedHotkeyBinding($"Effect:{n}", n));
            }
            SetDefaults();
        }

        /// <summary>
        /// The theatre layout: SPACE GO, ESC stop all, Shift+ESC recover, F fade, Shift+F fade the
        /// channels, K talkover, C cue the selected track, T teleprompter, B blackout, F1–F9 the
        /// channels and 1–9 the pads. Clearing all channels has no default key.
        /// </summary>
        private void SetDefaults()
        {
            foreach (var bind in _bindings)
            {
                (bind.Key, bind.Modifiers) = bind.Command switch
                {
                    TheaterCommand.PlayPause => (Key.Space, ModifierKeys.None),
                    TheaterCommand.StopAll => (Key.Escape, ModifierKeys.None),
                    TheaterCommand.ResumeLastStopped => (Key.Escape, ModifierKeys.Shift),
                    TheaterCommand.FadeOut => (Key.F, ModifierKeys.None),
                    TheaterCommand.FadeOutChannels => (Key.F, ModifierKeys.Shift),
                    TheaterCommand.Talkover => (Key.K, ModifierKeys.None),
                    TheaterCommand.CueSelected => (Key.C, ModifierKeys.None),
                    TheaterCommand.ToggleTeleprompter => (Key.T, ModifierKeys.None),
                    TheaterCommand.ToggleBlackout => (Key.B, ModifierKeys.None),
                    _ => (Key.None, ModifierKeys.None)
                };
            }
            foreach (var ch in _channelBindings)
            {
                ch.Key = Key.F1 + (ch.Number - 1);
                ch.Modifiers = ModifierKeys.None;
            }
            foreach (var fx in _effectBindings)
            {
                fx.Key = Key.D1 + (fx.Number - 1);
                fx.Modifiers = ModifierKeys.None;
            }
        }

        // === GESTURES AS TEXT ===

        /// <summary>
        /// The canonical text of a gesture, modifiers first in the order Ctrl, Alt, Shift, Win:
        /// "Space", "Shift+Esc", "Ctrl+1", "Shift+F1". TryParseGesture reads it back.
        /// </summary>
        public static string FormatDisplayGesture(Key key, ModifierKeys modifiers)
        {
            var parts = new List<string>();
            if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
            parts.Add(KeyDisplayNames.TryGetValue(key, out var name) ? name : key.ToString());
            return string.Join("+", parts);
        }

        /// <summary>
        /// Reads a gesture such as "Q", "shift+a", "Ctrl+1", "Control+D1" or "Shift+ESC". It needs
        /// exactly one key that is not a modifier; "", "None" and a lone "Ctrl" are refused.
        /// </summary>
        public static bool TryParseGesture(string? text, out Key key, out ModifierKeys modifiers)
        {
            key = Key.None;
            modifiers = ModifierKeys.None;
            if (string.IsNullOrWhiteSpace(text)) return false;

            foreach (var rawPart in text.Split('+'))
            {
                string part = rawPart.Trim();
                if (part.Length == 0) return false;

                switch (part.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        modifiers |= ModifierKeys.Control;
                        continue;
                    case "alt":
                        modifiers |= ModifierKeys.Alt;
                        continue;
                    case "shift":
                        modifiers |= ModifierKeys.Shift;
                        continue;
                    case "win":
                    case "windows":
                        modifiers |= ModifierKeys.Windows;
                        continue;
                }

                // A second key in one gesture is not a gesture.
                if (key != Key.None || !TryParseKeyName(part, out key))
                {
                    key = Key.None;
                    modifiers = ModifierKeys.None;
                    return false;
                }
            }

            if (key == Key.None)
            {
                modifiers = ModifierKeys.None;
                return false;
            }
            return true;
        }

        private static bool TryParseKeyName(string name, out Key key)
        {
            if (KeyNameAliases.TryGetValue(name, out key)) return true;

            // Enum.TryParse would also take any number ("44") as a raw key value.
            if (int.TryParse(name, out _) || !Enum.TryParse(name, true, out key) || !Enum.IsDefined(key))
            {
                key = Key.None;
                return false;
            }
            return key != Key.None && key != Key.System && !IsPureModifierKey(key);
        }

        /// <summary>
        /// Ctrl, Alt, Shift and Windows keys on their own; they only ever complete a gesture.
        /// </summary>
        public static bool IsPureModifierKey(Key key) => key is
            Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or
            Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin;

        // === LIVE KEY PRESSES ===

        /// <summary>
        /// A key press from the window (or from the background hook). The first owner of the exact
        /// gesture gets its event, in the order commands, channels, pads, cues. Returns false when
        /// no binding owns it, so the caller can let the key go on. Alt gestures must be passed with
        /// the real key (KeyEventArgs.SystemKey), not Key.System.
        /// </summary>
        public bool ProcessKeyDown(Key key, ModifierKeys modifiers, IEnumerable<CueItem> cues)
        {
            if (key == Key.None) return false;

            var command = _bindings.FirstOrDefault(b => b.Key == key && b.Modifiers == modifiers);
            if (command != null)
            {
                CommandTriggered?.Invoke(this, command.Command);
                return true;
            }

            var channel = _channelBindings.FirstOrDefault(b => b.Key == key && b.Modifiers == modifiers);
            if (channel != null)
            {
                ChannelHotkeyTriggered?.Invoke(this, channel.Number);
                return true;
            }

            var effect = _effectBindings.FirstOrDefault(b => b.Key == key && b.Modifiers == modifiers);
            if (effect != null)
            {
                SpecificHotkeyTriggered?.Invoke(this, new SpecificHotkeyEventArgs(null, effect.Number));
                return true;
            }

            var cue = FindCueByGesture(key, modifiers, cues, null);
            if (cue != null)
            {
                SpecificHotkeyTriggered?.Invoke(this, new SpecificHotkeyEventArgs(cue, 0));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whether the background hook must catch this gesture while the window is not focused:
        /// true for every stage command, channel, pad and cue key.
        /// </summary>
        public bool IsAnyBackgroundActiveKey(Key key, ModifierKeys modifiers, IEnumerable<CueItem> cues)
        {
            if (key == Key.None) return false;
            return _bindings.Any(b => b.Key == key && b.Modifiers == modifiers)
                || _channelBindings.Any(b => b.Key == key && b.Modifiers == modifiers)
                || _effectBindings.Any(b => b.Key == key && b.Modifiers == modifiers)
                || FindCueByGesture(key, modifiers, cues, null) != null;
        }

        /// <summary>
        /// The pad whose key was released (a held pad sustains until its key comes up), or 0. Only
        /// the key is matched, because the modifiers may already be up by then. Changes nothing.
        /// </summary>
        public int TryGetEffectPadNumberOnKeyUp(Key key)
        {
            if (key == Key.None) return 0;
            return _effectBindings.FirstOrDefault(b => b.Key == key)?.Number ?? 0;
        }

        /// <summary>
        /// The text shown next to a command's button, for example "Space" on GO; empty if unbound.
        /// </summary>
        public string GetShortcutBadge(TheaterCommand command)
            => _bindings.FirstOrDefault(b => b.Command == command)?.DisplayString ?? string.Empty;

        // === EDITING BINDINGS ===

        /// <summary>
        /// The current owner of a gesture other than ownerTargetId, or null when it is free.
        /// Ctrl+Z and Ctrl+Y belong to undo and redo ("Reserved:Z", "Reserved:Y").
        /// </summary>
        public HotkeyConflictInfo? DetectConflict(Key key, ModifierKeys modifiers, IReadOnlyList<CueItem> cues, string ownerTargetId)
        {
            bool isEn = LocalizationService.Instance.IsEnglish;
            string gesture = FormatDisplayGesture(key, modifiers);
            HotkeyConflictInfo? Found(string targetId, string name)
                => targetId == ownerTargetId ? null : new HotkeyConflictInfo(targetId, gesture, name);

            if (modifiers == ModifierKeys.Control && key == Key.Z)
                return Found("Reserved:Z", isEn ? "Undo" : "Geri Al");
            if (modifiers == ModifierKeys.Control && key == Key.Y)
                return Found("Reserved:Y", isEn ? "Redo" : "İleri Al");

            foreach (var b in _bindings.Where(b => b.Key == key && b.Modifiers == modifiers))
            {
                var conflict = Found(CommandTargetId(b.Command), GetCommandDisplayName(b.Command, isEn));
                if (conflict != null) return conflict;
            }
            foreach (var ch in _channelBindings.Where(b => b.Key == key && b.Modifiers == modifiers))
            {
                var conflict = Found(ch.TargetId, isEn ? $"Mixer Channel {ch.Number}" : $"Mikser Kanalı {ch.Number}");
                if (conflict != null) return conflict;
            }
            foreach (var fx in _effectBindings.Where(b => b.Key == key && b.Modifiers == modifiers))
            {
                var conflict = Found(fx.TargetId, isEn ? $"SFX Pad {fx.Number}" : $"Efekt Pedi {fx.Number}");
                if (conflict != null) return conflict;
            }
            var cue = FindCueByGesture(key, modifiers, cues, ownerTargetId);
            return cue != null ? Found(CueTargetId(cue), cue.Title) : null;
        }

        /// <summary>
        /// Gives the gesture to one target. A cue keeps it in its Hotkey, in the canonical text.
        /// It does not take the gesture from another owner; DetectConflict and
        /// ClearBindingByTargetId are for that. False for an unknown or reserved target.
        /// </summary>
        public bool AssignBindingByTargetId(string targetId, Key key, ModifierKeys modifiers, IReadOnlyList<CueItem> cues)
        {
            if (key == Key.None) return false;

            if (targetId.StartsWith("Cue:", StringComparison.Ordinal))
            {
                var cue = cues.FirstOrDefault(c => CueTargetId(c) == targetId);
                if (cue == null) return false;
                cue.Hotkey = FormatDisplayGesture(key, modifiers);
            }
            else if (!TrySetBinding(targetId, key, modifiers))
            {
                return false;
            }

            BindingsChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Removes the gesture of one target (a cue's Hotkey becomes empty). True only when there
        /// was a gesture to remove.
        /// </summary>
        public bool ClearBindingByTargetId(string targetId, IReadOnlyList<CueItem> cues)
        {
            if (targetId.StartsWith("Cue:", StringComparison.Ordinal))
            {
                var cue = cues.FirstOrDefault(c => CueTargetId(c) == targetId);
                if (cue == null || string.IsNullOrWhiteSpace(cue.Hotkey)) return false;
                cue.Hotkey = string.Empty;
            }
            else
            {
                if (!TryGetBinding(targetId, out var currentKey, out _) || currentKey == Key.None) return false;
                TrySetBinding(targetId, Key.None, ModifierKeys.None);
            }

            BindingsChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Back to the theatre layout for commands, channels and pads; cue hotkeys stay.
        /// </summary>
        public void ResetAllToDefaults()
        {
            SetDefaults();
            BindingsChanged?.Invoke(this, EventArgs.Empty);
        }

        // === SETTINGS.JSON AND PROFILES ===

        /// <summary>
        /// Applies the saved maps (command name → gesture, channel or pad number → gesture) over
        /// the current bindings. An empty gesture means the user cleared it; a name or gesture that
        /// cannot be read leaves that binding as it is.
        /// </summary>
        public void ApplyCustomShortcuts(Dictionary<string, string>? actionShortcuts, Dictionary<string, string>? channelShortcuts, Dictionary<string, string>? effectShortcuts)
        {
            foreach (var pair in actionShortcuts ?? new())
            {
                if (Enum.TryParse<TheaterCommand>(pair.Key, true, out var command) && Enum.IsDefined(command))
                    ApplySavedGesture(CommandTargetId(command), pair.Value);
            }
            foreach (var pair in channelShortcuts ?? new())
                ApplySavedGesture($"Channel:{pair.Key.Trim()}", pair.Value);
            foreach (var pair in effectShortcuts ?? new())
                ApplySavedGesture($"Effect:{pair.Key.Trim()}", pair.Value);

            BindingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplySavedGesture(string targetId, string? gesture)
        {
            if (string.IsNullOrWhiteSpace(gesture))
                TrySetBinding(targetId, Key.None, ModifierKeys.None);
            else if (TryParseGesture(gesture, out var key, out var modifiers))
                TrySetBinding(targetId, key, modifiers);
        }

        /// <summary>
        /// Writes every command, channel and pad gesture into the three maps (empty text for an
        /// unbound one), so the next start finds exactly this layout. The caller saves the file.
        /// </summary>
        public void SyncToAppSettings(AppSettings settings)
        {
            settings.ActionShortcuts = BuildActionMap();
            settings.ChannelShortcuts = BuildNumberedMap(_channelBindings);
            settings.EffectShortcuts = BuildNumberedMap(_effectBindings);
        }

        private Dictionary<string, string> BuildActionMap()
            => _bindings.ToDictionary(b => b.Command.ToString(), b => b.DisplayString);

        private static Dictionary<string, string> BuildNumberedMap(IEnumerable<NumberedHotkeyBinding> bindings)
            => bindings.ToDictionary(b => b.Number.ToString(), b => b.DisplayString);

        /// <summary>
        /// A keyboard profile: its name and the same three maps Settings.json keeps. Cue hotkeys
        /// belong to the project's cues and are not part of it.
        /// </summary>
        public string ExportProfileJson(string profileName)
        {
            var profile = new KeyboardProfile
            {
                ProfileName = profileName,
                ActionShortcuts = BuildActionMap(),
                ChannelShortcuts = BuildNumberedMap(_channelBindings),
                EffectShortcuts = BuildNumberedMap(_effectBindings)
            };
            // Relaxed escaping keeps "Shift+Esc" readable in the file instead of "Shift\u002BEsc".
            return JsonSerializer.Serialize(profile, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>
        /// Applies a profile written by ExportProfileJson. False, with nothing changed, when the text
        /// is not such a profile (not JSON, or none of the three maps in it).
        /// </summary>
        public bool ImportProfileJson(string json)
        {
            KeyboardProfile? profile;
            try
            {
                profile = JsonSerializer.Deserialize<KeyboardProfile>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException)
            {
                return false;
            }

            if (profile == null || (profile.ActionShortcuts == null && profile.ChannelShortcuts == null && profile.EffectShortcuts == null))
                return false;

            ApplyCustomShortcuts(profile.ActionShortcuts, profile.ChannelShortcuts, profile.EffectShortcuts);
            return true;
        }

        private sealed class KeyboardProfile
        {
            public string? ProfileName { get; set; }
            public Dictionary<string, string>? ActionShortcuts { get; set; }
            public Dictionary<string, string>? ChannelShortcuts { get; set; }
            public Dictionary<string, string>? EffectShortcuts { get; set; }
        }

        // === LOOKUPS ===

        private static string CommandTargetId(TheaterCommand command) => $"Command:{command}";

        private static string CueTargetId(CueItem cue) => $"Cue:{cue.Id}";

        private bool TryGetBinding(string targetId, out Key key, out ModifierKeys modifiers)
        {
            var command = _bindings.FirstOrDefault(b => CommandTargetId(b.Command) == targetId);
            if (command != null)
            {
                (key, modifiers) = (command.Key, command.Modifiers);
                return true;
            }
            var numbered = _channelBindings.Concat(_effectBindings).FirstOrDefault(b => b.TargetId == targetId);
            if (numbered != null)
            {
                (key, modifiers) = (numbered.Key, numbered.Modifiers);
                return true;
            }
            (key, modifiers) = (Key.None, ModifierKeys.None);
            return false;
        }

        private bool TrySetBinding(string targetId, Key key, ModifierKeys modifiers)
        {
            var command = _bindings.FirstOrDefault(b => CommandTargetId(b.Command) == targetId);
            if (command != null)
            {
                (command.Key, command.Modifiers) = (key, modifiers);
                return true;
            }
            var numbered = _channelBindings.Concat(_effectBindings).FirstOrDefault(b => b.TargetId == targetId);
            if (numbered != null)
            {
                (numbered.Key, numbered.Modifiers) = (key, modifiers);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first playable cue whose hotkey reads as this gesture, leaving out excludeTargetId.
        /// </summary>
        private static CueItem? FindCueByGesture(Key key, ModifierKeys modifiers, IEnumerable<CueItem> cues, string? excludeTargetId)
        {
            foreach (var cue in cues)
            {
                if (cue.IsSectionHeader || string.IsNullOrWhiteSpace(cue.Hotkey)) continue;
                if (excludeTargetId != null && CueTargetId(cue) == excludeTargetId) continue;
                if (TryParseGesture(cue.Hotkey, out var k, out var m) && k == key && m == modifiers)
                    return cue;
            }
            return null;
        }

        private static string GetCommandDisplayName(TheaterCommand command, bool isEn) => command switch
        {
            TheaterCommand.PlayPause => isEn ? "GO / Next Cue" : "Sıradakini Çal (GO)",
            TheaterCommand.StopAll => isEn ? "Stop All" : "Tümünü Durdur",
            TheaterCommand.ResumeLastStopped => isEn ? "Recover Stopped Audio" : "Durdurulan Sesi Kurtar",
            TheaterCommand.FadeOut => isEn ? "Fade Out" : "Yavaş Sustur",
            TheaterCommand.FadeOutChannels => isEn ? "Fade Out Channels" : "Kanalları Yavaş Sustur",
            TheaterCommand.Talkover => isEn ? "Talkover" : "Konuşma Altı",
            TheaterCommand.CueSelected => isEn ? "Cue Selected Track" : "Seçili Parçayı Hazırla",
            TheaterCommand.ToggleTeleprompter => isEn ? "Teleprompter" : "Suflör Şeridi",
            TheaterCommand.ToggleBlackout => isEn ? "Blackout" : "Perde Karart",
            TheaterCommand.ClearAllChannels => isEn ? "Clear All Channels" : "Tüm Kanalları Boşalt",
            _ => command.ToString()
        };
    }
}
