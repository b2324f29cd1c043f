/*
 * Drives an on-screen keyboard editor for shortcut bindings. It builds a fixed grid of keycaps and
 * a flat list of bindable entries: stage commands, two read-only editor entries, mixer channels,
 * effect pads and cue hotkeys. The user binds a key to an entry by clicking a keycap, dropping an
 * entry on a keycap, or pressing a key while capture is on. Every one of these paths ends in
 * TryAssignGestureToEntry. It either writes the binding through HotkeyManager or parks the request
 * as a pending conflict, which ResolveConflictReplaceCommand or DismissConflictCommand then
 * settles. After each change, PersistAndRefreshAll copies the bindings into settings, saves them
 * and calls RefreshAll, and a single active modifier layer decides which bindings the keycaps
 * display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LordeVio.Audio;
using LordeVio.Hotkeys;
using LordeVio.Models;
using LordeVio.Services;
using LordeVio.Settings;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// Keeps three kinds of shared state: the active modifier layer, the selected keycap and entry
    /// with any capture in progress, and a pending conflict. Most setters trigger a partial redraw
    /// of the keycaps, the inspector line or the filtered list.
    /// </summary>
    public sealed class KeyboardStudioViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the command, channel and effect bindings read and written here; cue bindings
        /// are passed to it together with the current cue list on every call.
        /// </summary>
        private readonly HotkeyManager _hotkeyManager;
        /// <summary>
        /// Its Current settings receive the bindings through SyncToAppSettings before Save is
        /// called in PersistAndRefreshAll.
        /// </summary>
        private readonly SettingsManager _settingsManager;
        /// <summary>
        /// Used only to look up a pad's icon and title by pad number, for effect entry titles and
        /// keycap labels.
        /// </summary>
        private readonly StageEffectsPlayer _stageEffects;
        /// <summary>
        /// Supplies the reset confirmation and the save and open file dialogs used by export and
        /// import.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Called again wherever cues are needed rather than cached, so each rebuild, conflict
        /// check and assignment works on the cue list as it stands at that moment.
        /// </summary>
        private readonly System.Func<IReadOnlyList<CueItem>> _cuesProvider;
        /// <summary>
        /// Optional; every toast goes through ?.Invoke, so with a null callback the messages are
        /// simply dropped while the binding work still happens.
        /// </summary>
        private readonly Action<string, ToastType>? _toastCallback;
        /// <summary>
        /// Optional hook run after each persisted change and before the view is rebuilt.
        /// </summary>
        private readonly Action? _onShortcutsChangedCallback;

        // --- Visual Layer State ---
        private ModifierKeys _activeModifierLayer = ModifierKeys.None;
        /// <summary>
        /// Switching the layer notifies the four layer flags, recolors every keycap for the new
        /// layer and rewrites the inspector line; these run only when SetProperty reports a change.
        /// </summary>
        public ModifierKeys ActiveModifierLayer
        {
            get => _activeModifierLayer;
            set
            {
                if (SetProperty(ref _activeModifierLayer, value))
                {
                    OnPropertyChanged(nameof(IsLayerNormal));
                    OnPropertyChanged(nameof(IsLayerShift));
                    OnPropertyChanged(nameof(IsLayerCtrl));
                    OnPropertyChanged(nameof(IsLayerAlt));
                    RefreshKeycapVisuals();
                    UpdateInspectorText();
                }
            }
        }

        /// <summary>
        /// SetModifierLayerCommand and the modifier keycaps only set one of these four single
        /// values, so through those paths exactly one flag is true at a time.
        /// </summary>
        public bool IsLayerNormal  => _activeModifierLayer == ModifierKeys.None;
        public bool IsLayerShift  => _activeModifierLayer == ModifierKeys.Shift;
        public bool IsLayerCtrl   => _activeModifierLayer == ModifierKeys.Control;
        public bool IsLayerAlt    => _activeModifierLayer == ModifierKeys.Alt;

        // --- Filter & Search Selection State ---
        private string _selectedCategoryFilter = "ALL";
        /// <summary>
        /// A null value is stored as "ALL". A value other than the five known codes reaches the
        /// default arm in RebuildFilteredEntries, so every category is shown while no IsFilter flag
        /// is true.
        /// </summary>
        public string SelectedCategoryFilter
        {
            get => _selectedCategoryFilter;
            set
            {
                if (SetProperty(ref _selectedCategoryFilter, value ?? "ALL"))
                {
                    OnPropertyChanged(nameof(IsFilterAll));
                    OnPropertyChanged(nameof(IsFilterCmd));
                    OnPropertyChanged(nameof(IsFilterCh));
                    OnPropertyChanged(nameof(IsFilterSfx));
                    OnPropertyChanged(nameof(IsFilterCue));
                    RebuildFilteredEntries();
                }
            }
        }

        /// <summary>
        /// Each flag compares against the same codes that the switch in RebuildFilteredEntries
        /// checks.
        /// </summary>
        public bool IsFilterAll => _selectedCategoryFilter == "ALL";
        public bool IsFilterCmd => _selectedCategoryFilter == "CMD";
        public bool IsFilterCh  => _selectedCategoryFilter == "CH";
        public bool IsFilterSfx => _selectedCategoryFilter == "SFX";
        public bool IsFilterCue => _selectedCategoryFilter == "CUE";

        private string _searchText = string.Empty;
        /// <summary>
        /// A null value is stored as empty. A change re-filters the existing _allEntries without
        /// rebuilding them.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value ?? string.Empty))
                    RebuildFilteredEntries();
            }
        }

        // --- Selected Target & Capture State ---
        private VisualKeycapItem? _selectedKeycap;
        /// <summary>
        /// Non-null means capture mode is on; this is the entry whose IsCapturing is true, and at
        /// most one entry is in capture at a time because each start first cancels the previous
        /// capture.
        /// </summary>
        private BindableShortcutEntry? _capturingEntry;
        
        /// <summary>
        /// Built once in the constructor. Later refreshes change the keycap objects in place and
        /// never replace the rows.
        /// </summary>
        public ObservableCollection<VisualKeyboardRow> KeyboardRows { get; } = new();
        /// <summary>
        /// Subset of _allEntries that passes the category filter and the search text; it is cleared
        /// and refilled on each filter change.
        /// </summary>
        public ObservableCollection<BindableShortcutEntry> FilteredEntries { get; } = new();
        /// <summary>
        /// Master list of every entry, recreated from scratch by RebuildAllEntries on each refresh.
        /// </summary>
        private readonly List<BindableShortcutEntry> _allEntries = new();

        private BindableShortcutEntry? _selectedEntry;
        /// <summary>
        /// A change re-raises CanAssignSelectedEntryToKeycap, because the assign button depends on
        /// both the selected entry and the selected keycap.
        /// </summary>
        public BindableShortcutEntry? SelectedEntry
        {
            get => _selectedEntry;
            set
            {
                if (SetProperty(ref _selectedEntry, value))
                {
                    OnPropertyChanged(nameof(CanAssignSelectedEntryToKeycap));
                }
            }
        }

        public bool IsCapturingAnyKey => _capturingEntry != null;
        /// <summary>
        /// True only when a real key is selected (not a modifier toggle or a spacer) and the
        /// selected entry is not one of the reserved read-only entries.
        /// </summary>
        public bool CanAssignSelectedEntryToKeycap =>
            _selectedKeycap != null && !_selectedKeycap.IsModifierKeycap && !_selectedKeycap.IsSpacer &&
            _selectedEntry != null && !_selectedEntry.IsReadOnlyReserved;

        // --- Editor Handoff UI State ---
        private bool _hasPendingConflict = false;
        /// <summary>
        /// True while a conflicting assignment waits for the user's decision. The pending fields
        /// below matter only while this is true.
        /// </summary>
        public bool HasPendingConflict
        {
            get => _hasPendingConflict;
            private set => SetProperty(ref _hasPendingConflict, value);
        }

        private string _pendingConflictMessage = string.Empty;
        public string PendingConflictMessage
        {
            get => _pendingConflictMessage;
            private set => SetProperty(ref _pendingConflictMessage, value);
        }

        /// <summary>
        /// Captured when the conflict is detected, so a later replace uses that exact key and
        /// modifiers even if the user has changed the layer since.
        /// </summary>
        private string _pendingTargetId = string.Empty;
        private string _pendingConflictingTargetId = string.Empty;
        private Key _pendingKey = Key.None;
        private ModifierKeys _pendingModifiers = ModifierKeys.None;
        /// <summary>
        /// Set when the conflicting owner's id starts with "Reserved:"; a replace is then refused,
        /// and the UI can hide the replace option through CanForceReplaceConflict.
        /// </summary>
        private bool _isPendingConflictReserved = false;
        /// <summary>
        /// Reads a field that is not set through a property, so TryAssignGestureToEntry raises this
        /// notification by hand after setting it.
        /// </summary>
        public bool CanForceReplaceConflict => !_isPendingConflictReserved;

        // --- Dynamic Duplicate Tracker ---
        private int _totalConflictsCount = 0;
        /// <summary>
        /// Counts distinct gestures that two or more entries share, not the entries involved. For
        /// example, three entries on F5 plus two on Ctrl+Q give a count of 2.
        /// </summary>
        public int TotalConflictsCount
        {
            get => _totalConflictsCount;
            private set
            {
                if (SetProperty(ref _totalConflictsCount, value))
                {
                    OnPropertyChanged(nameof(HasAnyActiveConflict));
                    OnPropertyChanged(nameof(ConflictDetectorBadgeText));
                }
            }
        }
        public bool HasAnyActiveConflict => _totalConflictsCount > 0;
        
        /// <summary>
        /// Text is chosen from the language at read time, but it is re-read only when
        /// TotalConflictsCount changes, so a language switch alone refreshes it only if the count
        /// also changes.
        /// </summary>
        public string ConflictDetectorBadgeText
        {
            get
            {
                var loc = LocalizationService.Instance;
                if (loc.IsEnglish)
                    return _totalConflictsCount != 0 ? $"⚠️ {_totalConflictsCount} Shortcut Conflict(s)!" : "✓ 0 Conflicts Detected";
                else
                    return _totalConflictsCount != 0 ? $"⚠️ {_totalConflictsCount} Tuş Çakışması Var!" : "✓ Çakışma Yok (Temiz)";
            }
        }

        private string _inspectorSummaryText = string.Empty;
        /// <summary>
        /// One line listing what the selected key does on each of the four layers, or a usage hint
        /// when no keycap is selected.
        /// </summary>
        public string InspectorSummaryText
        {
            get => _inspectorSummaryText;
            private set => SetProperty(ref _inspectorSummaryText, value);
        }

        // --- Commands ---
        public ICommand SetModifierLayerCommand { get; }
        public ICommand SetCategoryFilterCommand { get; }
        public ICommand ClickKeycapCommand { get; }
        public ICommand AssignSelectedEntryToKeycapCommand { get; }
        public ICommand StartCaptureShortcutCommand { get; }
        public ICommand CancelCaptureShortcutCommand { get; }
        public ICommand ClearEntryShortcutCommand { get; }
        public ICommand ResolveConflictReplaceCommand { get; }
        public ICommand DismissConflictCommand { get; }
        public ICommand ResetDefaultsCommand { get; }
        public ICommand ExportProfileCommand { get; }
        public ICommand ImportProfileCommand { get; }

        /// <summary>
        /// All collaborators are required except the two callbacks. The constructor ends by
        /// subscribing to language changes and filling every list once.
        /// </summary>
        public KeyboardStudioViewModel(
            HotkeyManager hotkeyManager,
            SettingsManager settingsManager,
            StageEffectsPlayer stageEffects,
            IDialogService dialogService,
            System.Func<IReadOnlyList<CueItem>> cuesProvider,
            Action<string, ToastType>? toastCallback = null,
            Action? onShortcutsChangedCallback = null)
        {
            _hotkeyManager = hotkeyManager;
            _settingsManager = settingsManager;
            _stageEffects = stageEffects;
            _dialogService = dialogService;
            _cuesProvider = cuesProvider;
            _toastCallback = toastCallback;
            _onShortcutsChangedCallback = onShortcutsChangedCallback;

            // The keycap grid has to exist before the RefreshAll call at the end of the
            // constructor, because RefreshKeycapVisuals iterates KeyboardRows.
            BuildPhysicalKeyboardLayout();

            // The command parameter is a plain string. "Ctrl" maps to Control, and null or any
            // unknown text maps to the normal layer.
            SetModifierLayerCommand = new RelayCommand(param =>
            {
                string modStr = param?.ToString() ?? "None";
                ActiveModifierLayer = modStr switch
                {
                    "Shift" => ModifierKeys.Shift,
                    "Ctrl" => ModifierKeys.Control,
                    "Alt" => ModifierKeys.Alt,
                    _ => ModifierKeys.None
                };
            });

            // A null parameter selects "ALL"; any other text goes to the property as it is.
            SetCategoryFilterCommand = new RelayCommand(param => SelectedCategoryFilter = param?.ToString() ?? "ALL");

            // A keycap click does one of three things, in this order of priority: toggles a layer
            // for a modifier keycap, binds the key to the capturing entry when capture is on, or
            // otherwise makes the key the selected keycap.
            ClickKeycapCommand = new RelayCommand(param =>
            {
                if (param is not VisualKeycapItem keycap || keycap.IsSpacer) return;

                // Clicking the active layer's modifier turns it off. Clicking another modifier
                // switches to it. For example, clicking Ctrl while Shift is active gives the
                // Control layer, and clicking either Shift keycap while Shift is active returns to
                // None.
                if (keycap.IsModifierKeycap)
                {
                    ActiveModifierLayer = (ActiveModifierLayer == keycap.ToggleModifierValue) 
                        ? ModifierKeys.None 
                        : keycap.ToggleModifierValue;
                    return;
                }

                // Capture mode active: assign the clicked key directly
                if (_capturingEntry != null)
                {
                    // Capture ends first, as after a key press, so the next key is not captured too.
                    var entryToAssign = _capturingEntry;
                    CancelActiveCapture();
                    TryAssignGestureToEntry(entryToAssign, keycap.Key, _activeModifierLayer);
                    return;
                }

                // Clears the highlight on the previously selected keycap so that only one keycap
                // shows as selected.
                if (_selectedKeycap != null)
                    _selectedKeycap.IsSelected = false;

                _selectedKeycap = keycap;
                _selectedKeycap.IsSelected = true;
                // The keycap selection has no setter of its own, so the dependent flag and the
                // inspector line are refreshed by hand.
                OnPropertyChanged(nameof(CanAssignSelectedEntryToKeycap));
                UpdateInspectorText();
            });

            // The click action repeats the CanAssignSelectedEntryToKeycap checks on the entry, and
            // the key is combined with the currently shown layer.
            AssignSelectedEntryToKeycapCommand = new RelayCommand(() =>
            {
                if (_selectedKeycap != null && _selectedEntry != null && !_selectedEntry.IsReadOnlyReserved)
                {
                    TryAssignGestureToEntry(_selectedEntry, _selectedKeycap.Key, _activeModifierLayer);
                }
            });

            // Reserved entries cannot enter capture mode, and a non-entry parameter is ignored.
            StartCaptureShortcutCommand = new RelayCommand(param =>
            {
                if (param is not BindableShortcutEntry entry || entry.IsReadOnlyReserved) return;
                
                // Ends any earlier capture and clears a leftover conflict prompt, so that only
                // this entry is waiting for a key.
                CancelActiveCapture();
                HasPendingConflict = false;
                
                _capturingEntry = entry;
                // Capture also selects the entry. The backing field is written directly, so
                // SelectedEntry is notified explicitly below.
                _selectedEntry = entry;
                entry.IsCapturing = true;
                OnPropertyChanged(nameof(IsCapturingAnyKey));
                OnPropertyChanged(nameof(SelectedEntry));
            });

            // Leaves any pending conflict as it is; only capture mode ends.
            CancelCaptureShortcutCommand = new RelayCommand(() => CancelActiveCapture());

            // Removes the binding of any non-reserved entry, cancelling a running capture first.
            ClearEntryShortcutCommand = new RelayCommand(param =>
            {
                if (param is not BindableShortcutEntry entry || entry.IsReadOnlyReserved) return;
                
                CancelActiveCapture();
                var cues = _cuesProvider();
                // Nothing is saved or announced when the manager reports that nothing was cleared.
                if (_hotkeyManager.ClearBindingByTargetId(entry.TargetId, cues))
                {
                    PersistAndRefreshAll();
                    _toastCallback?.Invoke(LocalizationService.Instance.IsEnglish
                        ? $"⌨ Shortcut cleared: {entry.Title}" : $"⌨ Kısayol boşaltıldı: {entry.Title}", ToastType.Info);
                }
            });

            // Does nothing unless a conflict is pending, its owner is not reserved, and a target
            // was recorded.
            ResolveConflictReplaceCommand = new RelayCommand(() =>
            {
                if (!HasPendingConflict || _isPendingConflictReserved || string.IsNullOrEmpty(_pendingTargetId)) return;
                
                var cues = _cuesProvider();
                
                // 1. Unassign from conflicting target
                _hotkeyManager.ClearBindingByTargetId(_pendingConflictingTargetId, cues);
                
                // 2. Assign to new target
                _hotkeyManager.AssignBindingByTargetId(_pendingTargetId, _pendingKey, _pendingModifiers, cues);
                
                // The prompt is closed before PersistAndRefreshAll, so the rebuilt view no longer
                // shows it.
                HasPendingConflict = false;
                PersistAndRefreshAll();
                
                // Uses the pending key and modifiers, which still hold the gesture just assigned.
                string shortcutDisplay = HotkeyManager.FormatDisplayGesture(_pendingKey, _pendingModifiers);
                _toastCallback?.Invoke(LocalizationService.Instance.IsEnglish
                    ? $"⚡ Reassigned [{shortcutDisplay}] (previous shortcut cleared)"
                    : $"⚡ [{shortcutDisplay}] tuşu eski sahibinden alınıp yeni hedefe atandı!", ToastType.Success);
            });

            // Hides the prompt only. The pending fields keep their values but stay inert, because
            // the replace command checks HasPendingConflict first.
            DismissConflictCommand = new RelayCommand(() => HasPendingConflict = false);

            // Nothing changes unless the user confirms the dialog.
            ResetDefaultsCommand = new RelayCommand(() =>
            {
                var loc = LocalizationService.Instance;
                bool confirmed = _dialogService.ShowConfirmation(loc.IsEnglish ? "Reset Keyboard Shortcuts" : "Klavye Kısayollarını Sıfırla",
                    loc.IsEnglish
                        ? "Reset all Stage Commands, Mixer Channels (F1–F9), and SFX Pads (1–9) back to factory theater defaults?"
                        : "Tüm Sahne Komutlarını, Mikser Kanallarını (F1–F9) ve Efekt Pedlerini (1–9) fabrika tiyatro varsayılanlarına döndürmek istiyor musunuz?");

                if (confirmed)
                {
                    // Capture and any pending conflict are dropped before the reset, because both
                    // refer to bindings the reset replaces.
                    CancelActiveCapture();
                    HasPendingConflict = false;
                    _hotkeyManager.ResetAllToDefaults();
                    PersistAndRefreshAll();
                    _toastCallback?.Invoke(loc.IsEnglish
                        ? "↺ Keyboard shortcuts restored to factory defaults."
                        : "↺ Klavye kısayolları varsayılan tiyatro düzenine sıfırlandı.", ToastType.Success);
                }
            });

            // A cancelled or blank path leaves the file system untouched.
            ExportProfileCommand = new RelayCommand(() =>
            {
                var loc = LocalizationService.Instance;
                string? path = _dialogService.ShowSaveFileDialog(
                    loc.IsEnglish ? "Export Keyboard Profile" : "Klavye Kısayol Profilini Dışa Aktar",
                    "JSON Profile (*.json)|*.json", ".json", "LordeVio_Klavye_Profili.json");

                if (!string.IsNullOrWhiteSpace(path))
                {
                    // Any write failure, such as a locked file or a denied folder, is shown as an
                    // error toast with the exception message instead of being thrown.
                    try
                    {
                        System.IO.File.WriteAllText(path, _hotkeyManager.ExportProfileJson("GalnoVan Klavye Profili"));
                        _toastCallback?.Invoke(loc.IsEnglish
                            ? $"📤 Keyboard profile saved: {System.IO.Path.GetFileName(path)}" : $"📤 Klavye profili kaydedildi: {System.IO.Path.GetFileName(path)}", ToastType.Success);
                    }
                    catch (Exception ex)
                    {
                        _toastCallback?.Invoke($"❌ {ex.Message}", ToastType.Error);
                    }
                }
            });

            // Only the first selected path is read, and only if the file exists at the time of the
            // check.
            ImportProfileCommand = new RelayCommand(() =>
            {
                var loc = LocalizationService.Instance;
                var paths = _dialogService.ShowOpenFileDialog(
                    loc.IsEnglish ? "Import Keyboard Profile" : "Klavye Kısayol Profili Yükle",
                    "JSON Profile (*.json)|*.json", multiSelect: false);

                if (paths != null && paths.Length > 0 && System.IO.File.Exists(paths[0]))
                {
                    try
                    {
                        string json = System.IO.File.ReadAllText(paths[0]);
                        // A false result from the manager means the text was read but not accepted
                        // as a profile, so nothing is saved and a warning is shown.
                        if (_hotkeyManager.ImportProfileJson(json))
                        {
                            PersistAndRefreshAll();
                            _toastCallback?.Invoke(loc.IsEnglish
                                ? $"📥 Keyboard profile loaded: {System.IO.Path.GetFileName(paths[0])}" : $"📥 Klavye profili yüklendi: {System.IO.Path.GetFileName(paths[0])}", ToastType.Success);
                        }
                        else
                        {
                            _toastCallback?.Invoke(loc.IsEnglish
                                ? "⚠️ Invalid keyboard profile file." : "⚠️ Geçersiz klavye profili dosyası.", ToastType.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        _toastCallback?.Invoke($"❌ {ex.Message}", ToastType.Error);
                    }
                }
            });

            // All entry titles, badges and keycap labels are built as localized strings during a
            // refresh, so a language switch rebuilds everything.
            LocalizationService.Instance.LanguageChanged += (_, _) => RefreshAll();
            // First fill of entries, filter results, keycap colors and inspector text.
            RefreshAll();
        }

        /// <summary>
        /// Does nothing when no capture is running. Every assignment path calls it first, so the
        /// capturing entry's IsCapturing flag is cleared before any binding changes.
        /// </summary>
        public void CancelActiveCapture()
        {
            if (_capturingEntry != null)
            {
                _capturingEntry.IsCapturing = false;
                _capturingEntry = null;
                OnPropertyChanged(nameof(IsCapturingAnyKey));
            }
        }
        /// <summary>
        /// Returns false when no capture is running, so the caller can handle the key normally.
        /// While capturing, it marks every key as handled and returns true.
        /// </summary>
        public bool HandleCapturedKeyDown(KeyEventArgs e)
        {
            if (_capturingEntry == null) return false;

            // WPF reports Key.System when Alt is involved and puts the real key in SystemKey;
            // without this, an Alt combination would be captured as the System key.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // A press of only Ctrl, Shift, Alt or a similar key is swallowed and capture stays on,
            // so the user can hold modifiers and then press the main key.
            if (key == Key.None || HotkeyManager.IsPureModifierKey(key))
            {
                e.Handled = true;
                return true;
            }

            // Read from the live keyboard state, so it can be a combination such as Control|Shift,
            // unlike the single-modifier layers of the on-screen keyboard.
            ModifierKeys mods = Keyboard.Modifiers;
            // For the stop and resume commands, a bare Escape does not cancel; it falls through
            // and is offered as the binding itself, so those commands can be put on Escape.
            bool isStopCmd = _capturingEntry.TargetId == "Command:StopAll" || _capturingEntry.TargetId == "Command:ResumeLastStopped";

            // ESC cancels capture
            if (key == Key.Escape && mods == ModifierKeys.None && !isStopCmd)
            {
                CancelActiveCapture();
                e.Handled = true;
                return true;
            }

            // Kept in a local variable because CancelActiveCapture sets the field to null before
            // the assignment uses the entry.
            var entryToAssign = _capturingEntry;
            CancelActiveCapture();

            TryAssignGestureToEntry(entryToAssign, key, mods);
            e.Handled = true;
            return true;
        }

        /// <summary>
        /// Drag-and-drop target. Reserved entries, modifier toggles and spacers are ignored, and
        /// the key is combined with the layer currently shown.
        /// </summary>
        public void HandleDropEntryOntoKeycap(BindableShortcutEntry entry, VisualKeycapItem keycap)
        {
            if (entry == null || keycap == null || entry.IsReadOnlyReserved || keycap.IsModifierKeycap || keycap.IsSpacer)
                return;

            CancelActiveCapture();
            TryAssignGestureToEntry(entry, keycap.Key, _activeModifierLayer);
        }

        /// <summary>
        /// Shared end point of clicking, dropping and key capture. It either binds right away and
        /// saves, or records the request as a pending conflict and returns without changing any
        /// binding.
        /// </summary>
        private void TryAssignGestureToEntry(BindableShortcutEntry entry, Key key, ModifierKeys modifiers)
        {
            // The manager gets the current cues because cue hotkeys can be the owners of a
            // conflicting gesture.
            var cues = _cuesProvider();
            
            // Check conflict against central HotkeyManager registry
            var conflict = _hotkeyManager.DetectConflict(key, modifiers, cues, entry.TargetId);
            // Everything needed to finish the assignment later is copied into the pending fields,
            // because the prompt may be answered after other state has changed.
            if (conflict != null)
            {
                _pendingTargetId = entry.TargetId;
                _pendingConflictingTargetId = conflict.TargetId;
                _pendingKey = key;
                _pendingModifiers = modifiers;
                // Uses the same "Reserved:" prefix as the read-only editor entries created in
                // RebuildAllEntries; the comparison ignores case.
                _isPendingConflictReserved = conflict.TargetId.StartsWith("Reserved:", StringComparison.OrdinalIgnoreCase);
                OnPropertyChanged(nameof(CanForceReplaceConflict));

                bool isEn = LocalizationService.Instance.IsEnglish;
                // A reserved owner gets a message that offers no replacement, while any other
                // owner gets a yes/no question naming both the current owner and the new target.
                PendingConflictMessage = _isPendingConflictReserved
                    ? (isEn ? $"⚠️ [{conflict.FormattedGesture}] is reserved for \"{conflict.DisplayName}\" and cannot be overwritten."
                            : $"⚠️ [{conflict.FormattedGesture}] tuşu sistemde \"{conflict.DisplayName}\" için ayrılmıştır ve değiştirilemez.")
                    : (isEn ? $"⚠️ CONFLICT DETECTED: [{conflict.FormattedGesture}] is currently assigned to \"{conflict.DisplayName}\". Unassign it and bind to \"{entry.Title}\"?"
                            : $"⚠️ ÇAKIŞMA TESPİT EDİLDİ: [{conflict.FormattedGesture}] tuşu şu anda \"{conflict.DisplayName}\" için kayıtlı! Eskisini boşaltıp \"{entry.Title}\" hedefine atamak ister misiniz?");

                // Returns without binding, so the registry stays unchanged until the user chooses
                // replace.
                HasPendingConflict = true;
                return;
            }

            // Clears a prompt left from an earlier attempt. If the manager rejects the assignment,
            // nothing is saved and no toast is shown.
            HasPendingConflict = false;
            if (_hotkeyManager.AssignBindingByTargetId(entry.TargetId, key, modifiers, cues))
            {
                PersistAndRefreshAll();
                string shortcutDisplay = HotkeyManager.FormatDisplayGesture(key, modifiers);
                _toastCallback?.Invoke(LocalizationService.Instance.IsEnglish
                    ? $"⌨ Assigned [{shortcutDisplay}] ➔ {entry.Title}"
                    : $"⌨ [{shortcutDisplay}] tuşu ➔ \"{entry.Title}\" için atandı!", ToastType.Success);
            }
        }

        /// <summary>
        /// Order matters: the bindings must be copied into settings before Save writes them. The
        /// external callback runs before the local rebuild, and RefreshAll then redraws from the
        /// updated registry.
        /// </summary>
        private void PersistAndRefreshAll()
        {
            _hotkeyManager.SyncToAppSettings(_settingsManager.Current);
            _settingsManager.Save();
            _onShortcutsChangedCallback?.Invoke();
            RefreshAll();
        }

        /// <summary>
        /// RebuildAllEntries must come before RebuildFilteredEntries, because the filter reads
        /// _allEntries. The keycaps and the inspector read the registry directly.
        /// </summary>
        public void RefreshAll()
        {
            RebuildAllEntries();
            RebuildFilteredEntries();
            RefreshKeycapVisuals();
            UpdateInspectorText();
        }

        /// <summary>
        /// Lays out a fixed six-row US-style grid. Width units are relative to a standard key of
        /// 1.0, and spacers only add gaps.
        /// </summary>
        private void BuildPhysicalKeyboardLayout()
        {
            KeyboardRows.Clear();

            // Row 1: Function Keys (F-Keys)
            var row1 = new VisualKeyboardRow();
            // ESC gets 1.15 units and is followed by a 0.45-unit gap before F1.
            row1.Keys.Add(MakeKey(Key.Escape, "ESC", 1.15));
            row1.Keys.Add(MakeSpacer(0.45));
            row1.Keys.Add(MakeKey(Key.F1, "F1")); row1.Keys.Add(MakeKey(Key.F2, "F2")); row1.Keys.Add(MakeKey(Key.F3, "F3")); row1.Keys.Add(MakeKey(Key.F4, "F4"));
            row1.Keys.Add(MakeSpacer(0.35));
            row1.Keys.Add(MakeKey(Key.F5, "F5")); row1.Keys.Add(MakeKey(Key.F6, "F6")); row1.Keys.Add(MakeKey(Key.F7, "F7")); row1.Keys.Add(MakeKey(Key.F8, "F8"));
            row1.Keys.Add(MakeSpacer(0.35));
            row1.Keys.Add(MakeKey(Key.F9, "F9")); row1.Keys.Add(MakeKey(Key.F10, "F10")); row1.Keys.Add(MakeKey(Key.F11, "F11")); row1.Keys.Add(MakeKey(Key.F12, "F12"));
            KeyboardRows.Add(row1);

            // Row 2: Numbers
            var row2 = new VisualKeyboardRow();
            row2.Keys.Add(MakeKey(Key.Oem3, "`"));
            row2.Keys.Add(MakeKey(Key.D1, "1")); row2.Keys.Add(MakeKey(Key.D2, "2")); row2.Keys.Add(MakeKey(Key.D3, "3")); row2.Keys.Add(MakeKey(Key.D4, "4"));
            row2.Keys.Add(MakeKey(Key.D5, "5")); row2.Keys.Add(MakeKey(Key.D6, "6")); row2.Keys.Add(MakeKey(Key.D7, "7"));
            row2.Keys.Add(MakeKey(Key.D8, "8")); row2.Keys.Add(MakeKey(Key.D9, "9")); row2.Keys.Add(MakeKey(Key.D0, "0"));
            row2.Keys.Add(MakeKey(Key.OemMinus, "-")); row2.Keys.Add(MakeKey(Key.OemPlus, "=")); row2.Keys.Add(MakeKey(Key.Back, "⌫ BACK", 1.7));
            KeyboardRows.Add(row2);

            // Row 3: QWERTY
            var row3 = new VisualKeyboardRow();
            row3.Keys.Add(MakeKey(Key.Tab, "TAB ⇥", 1.4));
            row3.Keys.Add(MakeKey(Key.Q, "Q")); row3.Keys.Add(MakeKey(Key.W, "W")); row3.Keys.Add(MakeKey(Key.E, "E")); row3.Keys.Add(MakeKey(Key.R, "R"));
            row3.Keys.Add(MakeKey(Key.T, "T")); row3.Keys.Add(MakeKey(Key.Y, "Y")); row3.Keys.Add(MakeKey(Key.U, "U")); row3.Keys.Add(MakeKey(Key.I, "I"));
            row3.Keys.Add(MakeKey(Key.O, "O")); row3.Keys.Add(MakeKey(Key.P, "P"));
            row3.Keys.Add(MakeKey(Key.OemOpenBrackets, "["));
            row3.Keys.Add(MakeKey(Key.OemCloseBrackets, "]"));
            // OemPipe carries the backslash label and is widened to 1.3 units to end the row.
            row3.Keys.Add(MakeKey(Key.OemPipe, "\\", 1.3));
            KeyboardRows.Add(row3);

            // Row 4: ASDF
            var row4 = new VisualKeyboardRow();
            row4.Keys.Add(MakeKey(Key.CapsLock, "CAPS", 1.65));
            row4.Keys.Add(MakeKey(Key.A, "A")); row4.Keys.Add(MakeKey(Key.S, "S")); row4.Keys.Add(MakeKey(Key.D, "D")); row4.Keys.Add(MakeKey(Key.F, "F"));
            row4.Keys.Add(MakeKey(Key.G, "G")); row4.Keys.Add(MakeKey(Key.H, "H")); row4.Keys.Add(MakeKey(Key.J, "J")); row4.Keys.Add(MakeKey(Key.K, "K")); row4.Keys.Add(MakeKey(Key.L, "L"));
            row4.Keys.Add(MakeKey(Key.OemSemicolon, ";"));
            row4.Keys.Add(MakeKey(Key.OemQuotes, "'"));
            row4.Keys.Add(MakeKey(Key.Enter, "ENTER ↵", 2.05));
            KeyboardRows.Add(row4);

            // Row 5: ZXCV
            var row5 = new VisualKeyboardRow();
            // Both Shift keycaps toggle the same Shift layer, so clicking either one highlights
            // both in RefreshKeycapVisuals.
            row5.Keys.Add(MakeModifier(Key.LeftShift, "⇧ SHIFT", 2.15, ModifierKeys.Shift));
            row5.Keys.Add(MakeKey(Key.Z, "Z")); row5.Keys.Add(MakeKey(Key.X, "X")); row5.Keys.Add(MakeKey(Key.C, "C")); row5.Keys.Add(MakeKey(Key.V, "V"));
            row5.Keys.Add(MakeKey(Key.B, "B")); row5.Keys.Add(MakeKey(Key.N, "N")); row5.Keys.Add(MakeKey(Key.M, "M"));
            row5.Keys.Add(MakeKey(Key.OemComma, ","));
            row5.Keys.Add(MakeKey(Key.OemPeriod, "."));
            row5.Keys.Add(MakeKey(Key.OemQuestion, "/"));
            row5.Keys.Add(MakeModifier(Key.RightShift, "⇧ SHIFT", 2.55, ModifierKeys.Shift));
            KeyboardRows.Add(row5);

            // Row 6: Bottom modifiers & Space (GO Button)
            var row6 = new VisualKeyboardRow();
            // Only one Alt keycap exists, while Ctrl has a left and a right keycap; both Ctrl
            // keycaps toggle the Control layer.
            row6.Keys.Add(MakeModifier(Key.LeftCtrl, "⌃ CTRL", 1.45, ModifierKeys.Control));
            row6.Keys.Add(MakeModifier(Key.LeftAlt, "⌥ ALT", 1.45, ModifierKeys.Alt));
            // The Space label is a fixed non-English string and is not switched by the language
            // setting.
            row6.Keys.Add(MakeKey(Key.Space, "SPACE — SIRADAKİNİ ÇAL", 6.50));
            row6.Keys.Add(MakeModifier(Key.RightCtrl, "⌃ CTRL", 1.30, ModifierKeys.Control));
            row6.Keys.Add(MakeKey(Key.Left, "←"));
            row6.Keys.Add(MakeKey(Key.Up, "↑"));
            row6.Keys.Add(MakeKey(Key.Down, "↓"));
            row6.Keys.Add(MakeKey(Key.Right, "→"));
            KeyboardRows.Add(row6);
        }

        /// <summary>
        /// Plain bindable key with a default width of one unit.
        /// </summary>
        private static VisualKeycapItem MakeKey(Key key, string label, double widthUnits = 1.0)
            => new() { Key = key, PrimaryLabel = label, WidthUnits = widthUnits };

        /// <summary>
        /// Creates a layer toggle; ToggleModifierValue is the layer it switches on, and the Key
        /// value is not used for binding.
        /// </summary>
        private static VisualKeycapItem MakeModifier(Key key, string label, double widthUnits, ModifierKeys mod)
            => new() { Key = key, PrimaryLabel = label, WidthUnits = widthUnits, IsModifierKeycap = true, ToggleModifierValue = mod };

        /// <summary>
        /// Empty gap with Key.None that clicks, drops and coloring all skip.
        /// </summary>
        private static VisualKeycapItem MakeSpacer(double widthUnits)
            => new() { Key = Key.None, WidthUnits = widthUnits, IsSpacer = true };

        /// <summary>
        /// Builds every entry in a fixed order: commands, two reserved editor entries, channels,
        /// effect pads, then cues. It then counts gestures shared by two or more entries and flags
        /// those entries.
        /// </summary>
        private void RebuildAllEntries()
        {
            // Every entry object is created anew here, so conflict flags set on objects from an
            // earlier pass do not carry into this one.
            _allEntries.Clear();
            bool isEn = LocalizationService.Instance.IsEnglish;
            var cues = _cuesProvider();

            // Command entries get the id "Command:" plus the enum name, the same form that the
            // stop and resume check in HandleCapturedKeyDown compares against.
            foreach (var bind in _hotkeyManager.Bindings)
            {
                string localizedTitle = GetLocalizedCommandTitle(bind.Command, isEn);
                string localizedSubtitle = GetLocalizedCommandSubtitle(bind.Command, isEn);

                _allEntries.Add(new BindableShortcutEntry
                {
                    TargetId = $"Command:{bind.Command}",
                    Category = ShortcutCategory.SystemCommand,
                    CategoryBadgeText = isEn ? "STAGE CMD" : "KOMUT",
                    CategoryColorHex = "#D8B4FE",
                    CategoryBgHex = "#2E1A47",
                    Title = localizedTitle,
                    Subtitle = localizedSubtitle,
                    ShortcutBadge = bind.DisplayString
                });
            }

            // Read-only entry whose badge is the fixed text "Ctrl+Z"; it takes part in the
            // duplicate scan below like any other badge, so a command also bound to Ctrl+Z would
            // count as a conflict.
            _allEntries.Add(new BindableShortcutEntry
            {
                TargetId = "Reserved:Z",
                Category = ShortcutCategory.SystemCommand,
                CategoryBadgeText = isEn ? "EDITOR" : "EDİTÖR",
                CategoryColorHex = "#94A3B8",
                CategoryBgHex = "#1E293B",
                Title = isEn ? "Undo Last Playlist Action" : "Son Çalma Listesi İşlemini Geri Al",
                Subtitle = isEn ? "Built-in Undo History" : "Dahili Geri Al Geçmişi",
                ShortcutBadge = "Ctrl+Z",
                IsReadOnlyReserved = true
            });

            // Same read-only pattern as the undo entry, with "Ctrl+Y" as its fixed badge.
            _allEntries.Add(new BindableShortcutEntry
            {
                TargetId = "Reserved:Y",
                Category = ShortcutCategory.SystemCommand,
                CategoryBadgeText = isEn ? "EDITOR" : "EDİTÖR",
                CategoryColorHex = "#94A3B8",
                CategoryBgHex = "#1E293B",
                Title = isEn ? "Redo Playlist Action" : "Çalma Listesi İşlemini İleri Al",
                Subtitle = isEn ? "Built-in Redo History" : "Dahili İleri Al Geçmişi",
                ShortcutBadge = "Ctrl+Y",
                IsReadOnlyReserved = true
            });

            // Channel entries take their ids and display strings from the manager, and the badge
            // number comes from the channel's Number.
            foreach (var ch in _hotkeyManager.ChannelBindings)
            {
                _allEntries.Add(new BindableShortcutEntry
                {
                    TargetId = ch.TargetId,
                    Category = ShortcutCategory.MixerChannel,
                    CategoryBadgeText = isEn ? $"CH {ch.Number}" : $"KANAL {ch.Number}",
                    CategoryColorHex = "#60A5FA",
                    CategoryBgHex = "#152945",
                    Title = isEn ? $"🎛️ Mixer Channel {ch.Number} (Play / Pause)" : $"🎛️ Sahne Mikser Kanalı {ch.Number} (Oynat / Duraklat)",
                    Subtitle = isEn ? $"Independent Stage Deck #{ch.Number}" : $"Bağımsız Sahne Mikser Kanalı #{ch.Number}",
                    ShortcutBadge = ch.DisplayString
                });
            }

            // The pad is matched by number; when none matches, the title falls back to a generic
            // label with the number.
            foreach (var fx in _hotkeyManager.EffectBindings)
            {
                var pad = _stageEffects.Pads.FirstOrDefault(p => p.PadNumber == fx.Number);
                string padTitle = pad != null ? $"{pad.Icon} {pad.Title}" : $"Efekt {fx.Number}";

                _allEntries.Add(new BindableShortcutEntry
                {
                    TargetId = fx.TargetId,
                    Category = ShortcutCategory.StageEffect,
                    CategoryBadgeText = isEn ? $"SFX {fx.Number}" : $"EFEKT {fx.Number}",
                    CategoryColorHex = "#FBBF24",
                    CategoryBgHex = "#382610",
                    Title = isEn ? $"⚡ Instant SFX Pad {fx.Number}: {padTitle}" : $"⚡ Anlık Efekt Pedi {fx.Number}: {padTitle}",
                    Subtitle = isEn ? "Tap: Play/Stop • Hold: Sustain & Tail" : "Kısa Bas: Çal/Durdur • Basılı Tut: Döngü/Kuyruk",
                    ShortcutBadge = fx.DisplayString
                });
            }

            // Section headers are skipped, so only playable cues become entries.
            foreach (var cue in cues)
            {
                if (cue.IsSectionHeader) continue;
                
                string gestureStr = string.Empty;
                // A parseable hotkey is shown in the manager's display format. An unparseable one
                // is still shown, upper-cased, and is counted in the duplicate scan only if that
                // text parses there.
                if (!string.IsNullOrWhiteSpace(cue.Hotkey) && HotkeyManager.TryParseGesture(cue.Hotkey, out var k, out var m))
                {
                    gestureStr = HotkeyManager.FormatDisplayGesture(k, m);
                }
                else if (!string.IsNullOrWhiteSpace(cue.Hotkey))
                {
                    gestureStr = cue.Hotkey.ToUpperInvariant();
                }

                // The cue's group color is used when it has one; otherwise a fixed green is used.
                string colorHex = cue.HasGroupColor ? cue.GroupColorHex : "#34D399";
                // The subtitle is the first note line when the cue has notes, otherwise a generic
                // description.
                _allEntries.Add(new BindableShortcutEntry
                {
                    TargetId = $"Cue:{cue.Id}",
                    Category = ShortcutCategory.CueHotkey,
                    CategoryBadgeText = isEn ? "TRACK " + cue.CueNumber : "PARÇA " + cue.CueNumber,
                    CategoryColorHex = colorHex,
                    CategoryBgHex = "#132F23",
                    Title = "🎵 " + cue.CueNumber + " · " + cue.Title,
                    Subtitle = (cue.CueNoteLines.Count > 0 ? "💬 " + cue.CueNoteLines[0] : (isEn ? "Instant Sequential Stage Trigger" : "Anında Sıralı Sahnede Başlatır")),
                    ShortcutBadge = gestureStr
                });
            }

            // Groups entries by gesture under a key of modifiers plus key. For example, Ctrl+Z
            // gives "Control+Z", so badges in different text forms that parse to the same gesture
            // land in one group.
            var map = new Dictionary<string, List<BindableShortcutEntry>>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in _allEntries)
            {
                // Entries whose badge does not parse are left out of conflict counting entirely.
                if (entry.HasShortcut && HotkeyManager.TryParseGesture(entry.ShortcutBadge, out var k, out var m))
                {
                    string mapKey = $"{m}+{k}";
                    if (!map.TryGetValue(mapKey, out var list))
                    {
                        list = new List<BindableShortcutEntry>();
                        map[mapKey] = list;
                    }
                    list.Add(entry);
                }
            }

            // Each group of two or more is one conflict. All members are flagged, so a gesture
            // shared by three entries adds 1 to the count and flags three entries.
            int conflictCounter = 0;
            foreach (var kv in map)
            {
                if (kv.Value.Count > 1)
                {
                    conflictCounter++;
                    foreach (var item in kv.Value)
                    {
                        item.HasConflict = true;
                    }
                }
            }
            // Goes through the property so the badge text and the any-conflict flag update.
            TotalConflictsCount = conflictCounter;
        }

        /// <summary>
        /// Rebuilds the visible list from _allEntries, in their original order, without creating
        /// new entries.
        /// </summary>
        private void RebuildFilteredEntries()
        {
            FilteredEntries.Clear();
            // The search is trimmed, so a search of only spaces shows everything the category
            // allows.
            string search = _searchText.Trim();

            foreach (var entry in _allEntries)
            {
                // "ALL" and any unknown code reach the default arm and let every category through.
                bool isCategoryMatch = _selectedCategoryFilter switch
                {
                    "CMD" => entry.Category == ShortcutCategory.SystemCommand,
                    "CH"  => entry.Category == ShortcutCategory.MixerChannel,
                    "SFX" => entry.Category == ShortcutCategory.StageEffect,
                    "CUE" => entry.Category == ShortcutCategory.CueHotkey,
                    _ => true
                };

                if (!isCategoryMatch)
                    continue;

                // The text must appear, ignoring case, in the title, subtitle, shortcut badge or
                // category badge; for example, "f5" matches any entry whose badge contains F5.
                if (!string.IsNullOrEmpty(search))
                {
                    bool matchesText = entry.Title.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                        entry.Subtitle.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                        entry.ShortcutBadge.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                        entry.CategoryBadgeText.Contains(search, StringComparison.OrdinalIgnoreCase);
                    if (!matchesText)
                        continue;
                }

                // Items are added one by one, so a bound view receives a change notification per
                // entry.
                FilteredEntries.Add(entry);
            }
        }

        /// <summary>
        /// Recolors each keycap in place for the active layer. Modifier toggles show layer state,
        /// and other keys show nothing, one binding, or a conflict of several bindings.
        /// </summary>
        private void RefreshKeycapVisuals()
        {
            var cues = _cuesProvider();
            bool isEn = LocalizationService.Instance.IsEnglish;

            foreach (var row in KeyboardRows)
            {
                foreach (var keycap in row.Keys)
                {
                    if (keycap.IsSpacer)
                        continue;

                    // Modifier keycaps never show bindings; they are lit only when their layer is
                    // active, and their conflict flag is reset.
                    if (keycap.IsModifierKeycap)
                    {
                        bool isActiveLayer = (_activeModifierLayer == keycap.ToggleModifierValue);
                        keycap.BackgroundHex = isActiveLayer ? "#1D4ED8" : "#181A22"; // Bright Theater Blue for active layout toggle
                        keycap.BorderHex = isActiveLayer ? "#60A5FA" : "#303340";
                        keycap.ForegroundHex = isActiveLayer ? "#FFFFFF" : "#9CA3AF";
                        keycap.AssignedTitle = isActiveLayer ? (isEn ? "LAYER ON" : "KATMAN AÇIK") : string.Empty;
                        keycap.AssignedCategoryBadge = string.Empty;
                        keycap.IsAssigned = isActiveLayer;
                        keycap.HasConflict = false;
                        keycap.TooltipText = isEn ? "Click to view/assign shortcuts on this modifier layer" : "Bu yardımcı tuş katmanındaki atamaları görmek/değiştirmek için tıklayın";
                        continue;
                    }

                    // Search all bindings and filter exactly by Key + Active Modifier Layer
                    var matches = FindMatchesForKey(keycap.Key, _activeModifierLayer, cues, isEn);

                    // Fixed labels for Tab, Ctrl+Z, Ctrl+Y and Ctrl+D are shown only when nothing
                    // is bound there. These labels are not counted as conflicts and cannot be
                    // changed from this screen.
                    if (matches.Count == 0)
                    {
                        // Check fallback custom keys in this layer
                        if (_activeModifierLayer == ModifierKeys.None && keycap.Key == Key.Tab) 
                        {
                            matches.Add((ShortcutCategory.SystemCommand, isEn ? "Edit Track" : "Parça Düzenle", "#A78BFA", "#261B38", "#6D28D9"));
                        }
                        else if (_activeModifierLayer == ModifierKeys.Control && keycap.Key == Key.Z)
                        {
                            matches.Add((ShortcutCategory.SystemCommand, isEn ? "Undo" : "Geri Al", "#A78BFA", "#261B38", "#6D28D9"));
                        }
                        else if (_activeModifierLayer == ModifierKeys.Control && keycap.Key == Key.Y)
                        {
                            matches.Add((ShortcutCategory.SystemCommand, isEn ? "Redo" : "İleri Al", "#A78BFA", "#261B38", "#6D28D9"));
                        }
                        else if (_activeModifierLayer == ModifierKeys.Control && keycap.Key == Key.D)
                        {
                            matches.Add((ShortcutCategory.SystemCommand, isEn ? "Duplicate" : "Çoğalt", "#A78BFA", "#261B38", "#6D28D9"));
                        }
                    }

                    // Unbound key: grey styling, and a tooltip inviting a click or drop for the
                    // gesture on this layer.
                    if (matches.Count == 0)
                    {
                        keycap.IsAssigned = false;
                        keycap.HasConflict = false;
                        keycap.AssignedTitle = string.Empty;
                        keycap.AssignedCategoryBadge = string.Empty;
                        keycap.BackgroundHex = "#1B1D24";
                        keycap.BorderHex = "#2C2F3A";
                        keycap.ForegroundHex = "#9CA3AF";
                        keycap.SubForegroundHex = "#6B7280";
                        keycap.TooltipText = isEn 
                            ? $"[{HotkeyManager.FormatDisplayGesture(keycap.Key, _activeModifierLayer)}] — Available (Click or drop a command/track here)"
                            : $"[{HotkeyManager.FormatDisplayGesture(keycap.Key, _activeModifierLayer)}] — Boşta (Atamak için tıklayın veya listeden sürükleyip bırakın)";
                    }
                    else if (matches.Count > 1)
                    {
                        // Multiple overlapping assignments = Conflict!
                        keycap.IsAssigned = true;
                        // More than one match on this key and layer means several targets share
                        // one gesture; the title shows the count, such as "3 CONFLICTS".
                        keycap.HasConflict = true;
                        keycap.AssignedTitle = isEn ? $"⚠️ {matches.Count} CONFLICTS" : $"⚠️ {matches.Count} ÇAKIŞMA";
                        keycap.AssignedCategoryBadge = "!";
                        keycap.BackgroundHex = "#3F131A"; // Deep theater error red
                        keycap.BorderHex = "#FF453A";
                        keycap.ForegroundHex = "#FCA5A5";
                        keycap.SubForegroundHex = "#FECACA";
                        // The tooltip lists every conflicting title on its own line.
                        keycap.TooltipText = string.Join(Environment.NewLine, matches.Select(m => $"⚠️ {m.Title}"));
                    }
                    else
                    {
                        // Exactly one match: the keycap takes that binding's title and its
                        // background and border colors.
                        var top = matches[0];
                        keycap.IsAssigned = true;
                        keycap.HasConflict = false;
                        keycap.AssignedTitle = top.Title;
                        keycap.AssignedCategoryBadge = string.Empty;
                        keycap.BackgroundHex = top.BgHex;
                        keycap.BorderHex = top.BorderHex;
                        keycap.ForegroundHex = "#FFFFFF";
                        keycap.SubForegroundHex = top.ColorHex;
                        keycap.TooltipText = $"[{HotkeyManager.FormatDisplayGesture(keycap.Key, _activeModifierLayer)}] ➔ {top.Title}";
                    }
                }
            }
        }

        /// <summary>
        /// Collects every command, channel, effect and cue binding whose key and modifiers both
        /// equal the given pair exactly. A Ctrl+Shift binding therefore never appears on the plain
        /// Ctrl layer.
        /// </summary>
        private List<(ShortcutCategory Cat, string Title, string ColorHex, string BgHex, string BorderHex)> FindMatchesForKey(
            Key key, ModifierKeys mods, IReadOnlyList<CueItem> cues, bool isEn)
        {
            var matches = new List<(ShortcutCategory, string, string, string, string)>();

            // Command labels are the short keycap forms, not the long entry titles.
            foreach (var bind in _hotkeyManager.Bindings)
            {
                if (bind.Key == key && bind.Modifiers == mods)
                {
                    string shortCmd = GetShortKeycapCommandLabel(bind.Command, isEn);
                    matches.Add((ShortcutCategory.SystemCommand, shortCmd, "#E9D5FF", "#321B4D", "#A855F7"));
                }
            }

            foreach (var ch in _hotkeyManager.ChannelBindings)
            {
                if (ch.Key == key && ch.Modifiers == mods)
                {
                    matches.Add((ShortcutCategory.MixerChannel, isEn ? $"CH {ch.Number}" : $"KANAL {ch.Number}", "#93C5FD", "#152C4A", "#3B82F6"));
                }
            }

            foreach (var fx in _hotkeyManager.EffectBindings)
            {
                if (fx.Key == key && fx.Modifiers == mods)
                {
                    // Same pad lookup by number as in RebuildAllEntries, with a shorter fallback
                    // label.
                    var pad = _stageEffects.Pads.FirstOrDefault(p => p.PadNumber == fx.Number);
                    string padTitle = pad != null ? $"{pad.Icon} {pad.Title}" : $"SFX {fx.Number}";
                    matches.Add((ShortcutCategory.StageEffect, padTitle, "#FDE68A", "#3B260E", "#F59E0B"));
                }
            }

            // Cue hotkeys are stored as text and parsed again on every call; headers, blank
            // hotkeys and unparseable text produce no match.
            foreach (var cue in cues)
            {
                if (!cue.IsSectionHeader && !string.IsNullOrWhiteSpace(cue.Hotkey))
                {
                    if (HotkeyManager.TryParseGesture(cue.Hotkey, out var k, out var m) && k == key && m == mods)
                    {
                        string colorHex = cue.HasGroupColor ? cue.GroupColorHex : "#10B981";
                        matches.Add((ShortcutCategory.CueHotkey, $"🎵 {cue.Title}", "#A7F3D0", "#113024", colorHex));
                    }
                }
            }

            // An empty list means the key is free on that layer.
            return matches;
        }

        /// <summary>
        /// Shows what the selected key does on every layer at once, independent of the active
        /// layer.
        /// </summary>
        private void UpdateInspectorText()
        {
            bool isEn = LocalizationService.Instance.IsEnglish;
            // Without a selected keycap, a usage hint is shown instead.
            if (_selectedKeycap == null)
            {
                InspectorSummaryText = isEn
                    ? "💡 Shortcut Studio: Click any key above to inspect all modifier layers, drag a row onto a keycap, or click [⌨ Assign Key]."
                    : "💡 Kısayol Stüdyosu: Üstteki bir tuşa tıklayarak katmanlarını inceleyebilir, aşağıdaki satırlardan tuşun üstüne sürükleyip bırakabilir veya [⌨ Tuş Ata] butonunu kullanabilirsiniz.";
                return;
            }

            var cues = _cuesProvider();
            // Only the four single-modifier layers are listed, so combined gestures such as
            // Ctrl+Shift on this key are not shown here.
            var layers = new[] { ModifierKeys.None, ModifierKeys.Shift, ModifierKeys.Control, ModifierKeys.Alt };
            var lines = new List<string>();

            foreach (var mod in layers)
            {
                string modLabel = HotkeyManager.FormatDisplayGesture(_selectedKeycap.Key, mod);
                var found = FindMatchesForKey(_selectedKeycap.Key, mod, cues, isEn);
                // All matches on a layer are joined with commas, so a conflict shows as several
                // titles on one layer; a free layer shows the localized word for empty.
                string assigned = found.Count > 0 
                    ? string.Join(", ", found.Select(x => x.Title)) 
                    : (isEn ? "Empty" : "Boş");
                
                lines.Add($"[{modLabel}]: {assigned}");
            }

            // The per-layer parts are joined with a bullet separator into one line.
            InspectorSummaryText = $"🔍 {string.Join("   •   ", lines)}";
        }

        /// <summary>
        /// Short labels sized for keycaps. A command with no case here falls back to its enum name.
        /// </summary>
        private static string GetShortKeycapCommandLabel(TheaterCommand cmd, bool isEn)
        {
            return cmd switch
            {
                TheaterCommand.PlayPause => isEn ? "▶ GO / NEXT" : "▶ SIRADAKİ",
                TheaterCommand.StopAll => isEn ? "■ STOP ALL" : "■ DURDUR",
                TheaterCommand.ResumeLastStopped => isEn ? "↩ RECOVER" : "↩ KURTAR",
                TheaterCommand.FadeOut => isEn ? "↘ FADE OUT" : "↘ SUSTUR",
                TheaterCommand.FadeOutChannels => isEn ? "↘ CH FADE" : "↘ KANAL SUSTUR",
                TheaterCommand.Talkover => isEn ? "🎙 TALKOVER" : "🎙 FONA ÇEK",
                TheaterCommand.CueSelected => isEn ? "ll CUE" : "ll HAZIRLA",
                TheaterCommand.ToggleTeleprompter => isEn ? "📜 PROMPTER" : "📜 SUFLÖR",
                TheaterCommand.ToggleBlackout => isEn ? "⬛ BLACKOUT" : "⬛ KARART",
                TheaterCommand.ClearAllChannels => isEn ? "🧹 CLEAR CH" : "🧹 TEMİZLE",
                _ => cmd.ToString()
            };
        }

        /// <summary>
        /// Long titles for the entry list; an unlisted command falls back to its enum name.
        /// </summary>
        private static string GetLocalizedCommandTitle(TheaterCommand cmd, bool isEn)
        {
            return cmd switch
            {
                TheaterCommand.PlayPause => isEn ? "▶ Play Next Stage Cue (GO)" : "▶ Sıradaki Sahne Parçasını Başlat (SIRADAKİ)",
                TheaterCommand.StopAll => isEn ? "■ Stop All Audio (Instant Cut)" : "■ Tüm Sesleri Anında Durdur (Panik / Cut)",
                TheaterCommand.ResumeLastStopped => isEn ? "↩ Recover / Resume Last Stopped Audio" : "↩ Yanlışlıkla Durdurulan Sesleri Kurtar / Devam Ettir",
                TheaterCommand.FadeOut => isEn ? "↘ Smooth Fade-Out (Sequential Stage)" : "↘ Yavaş Sustur (Sıralı Sahne Fade-Out)",
                TheaterCommand.FadeOutChannels => isEn ? "↘ Smooth Fade-Out All Mixer Channels (1–9)" : "↘ Tüm Sahne Kanallarını Yavaş Sustur (1–9)",
                TheaterCommand.Talkover => isEn ? "🎙 Talkover Ducking (20% <-> 100%)" : "🎙 Konuşma Altı / Fona Çekme (%20 <-> %100)",
                TheaterCommand.CueSelected => isEn ? "ll Load Selected Track to Free Channel (Cue)" : "ll Seçili Parçayı Boş Kanala Hazırla (Cue)",
                TheaterCommand.ToggleTeleprompter => isEn ? "📜 Toggle Mini Teleprompter Bar" : "📜 Mini Akan Tekst / Replik Suflör Şeridini Aç/Kapat",
                TheaterCommand.ToggleBlackout => isEn ? "⬛ Stage Projection Smooth Blackout (v6.2 Ready)" : "⬛ Sahne Projeksiyon Ekranı Karartma (Blackout)",
                TheaterCommand.ClearAllChannels => isEn ? "🧹 Clear All Loaded Channels (With Confirmation)" : "🧹 Yüklü Tüm Kanalları Boşalt (Onaylı)",
                _ => cmd.ToString()
            };
        }

        /// <summary>
        /// An unlisted command gets an empty subtitle.
        /// </summary>
        private static string GetLocalizedCommandSubtitle(TheaterCommand cmd, bool isEn)
        {
            return cmd switch
            {
                TheaterCommand.PlayPause => isEn ? "Main theater GO button & Finale 2-step sequence" : "Ana sahne sıradaki parça tetikleyicisi ve Final 2 aşamalı geçişi",
                TheaterCommand.StopAll => isEn ? "Cuts stage, channels, SFX & foyer while keeping tracks cued" : "Tüm sahne, kanal, efekt ve fuaye seslerini keser (Parçalar HAZIR bekler)",
                TheaterCommand.ResumeLastStopped => isEn ? "Restores channels stopped by accidental ESC" : "Yanlışlıkla ESC basıldığında kesilen kanalları kaldığı saniyeden kurtarır",
                TheaterCommand.FadeOut => isEn ? "Fades out Sequential Stage smoothly" : "Sıralı Sahne müziğini ayarlanan sürede yumuşakça kısarak kapatır",
                TheaterCommand.FadeOutChannels => isEn ? "Fades out all playing mixer channels 1..9" : "Sağdaki 1..9 mikser kanallarının tamamını yumuşakça susturur",
                TheaterCommand.Talkover => isEn ? "Ducks music under live actor/MC speech" : "Oyuncu veya sunucu konuşurken müziği yumuşakça fona çeker",
                TheaterCommand.CueSelected => isEn ? "Prepares selected playlist track on an available deck" : "Çalma listesindeki seçili parçayı çalmadan boş bir mikser kanalına yükler",
                TheaterCommand.ToggleTeleprompter => isEn ? "Shows/hides large dialogue cue strip above Sequential Stage" : "Sıralı Sahne üstündeki büyük puntolu replik takip şeridini açar/gizler",
                TheaterCommand.ToggleBlackout => isEn ? "1-second smooth projector blackout toggle" : "Projeksiyon / LED sahne ekranını 1 saniyede yumuşakça karartır",
                TheaterCommand.ClearAllChannels => isEn ? "Opens confirmation dialog to eject all channels" : "Onay penceresiyle tüm kanallardaki parçaları çıkarır",
                _ => string.Empty
            };
        }
    }
}
