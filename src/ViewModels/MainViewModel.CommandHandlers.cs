/*
 * Command and event handlers for the main view model, covering stage-effect pad file assignment,
 * project renaming, shortcut and localisation refreshes, and the track edit modal.
 * ExecuteOpenCueEditor stores the chosen cue in _editingCueItem and copies its values into the
 * TrackEdit* properties. Preset, reset, analysis and split handlers then read or overwrite those
 * properties, or act on _editingCueItem directly. The two analysis handlers run the audio scan on
 * a worker task and write the results back after the await. Event handlers from the playlist,
 * audio engine and protection settings re-raise property changes so bound texts and grids rebuild.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using LordeVio.Audio;
using LordeVio.Models;
using LordeVio.Playlist;
using LordeVio.Projects;
using LordeVio.Services;

namespace LordeVio.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        private IReadOnlyList<CueItem> GetStageCueSnapshot()
        {
            // Hands back _playlistManager.Items as the stage cue list with no filtering or
            // reordering.
            return _playlistManager.Items;
        }

        private void SyncFadeOutIncludesChannelsToProtection(bool val)
        {
            StageProtection.SyncFadeOutIncludesChannelsFromExternal(val);
        }

        private void OnFinaleCompleted()
        {
            // The Fuaye tab is selected before music is attempted, so the switch happens even when
            // starting the music fails and only the info toast is shown.
            Fuaye.IsFuayeTabSelected = true;
            // 3.0 is passed as the fade-in length; the returned bool picks between the success
            // toast and the plain switch notice.
            if (Fuaye.StartEndingFuayeWithFadeIn(3.0))
            {
                ShowToast("👏 Final tamamlandı — Otomatik olarak ☕ Fuaye listesine geçildi ve Fuaye müziği başlatıldı.", ToastType.Success);
                return;
            }
            ShowToast("👏 Final tamamlandı — Otomatik olarak ☕ Fuaye listesine geçildi.", ToastType.Info);
        }

        private bool IsFuayeTabActive()
        {
            return Fuaye.IsFuayeTabSelected;
        }

        /// <summary>
        /// Writes the master control flag only when it differs, so an equal value triggers no
        /// assignment and nothing its setter might raise.
        /// </summary>
        private void ApplyFadeOutIncludesChannels(bool val)
        {
            if (MasterControlVM.FadeOutIncludesChannels != val)
            {
                MasterControlVM.FadeOutIncludesChannels = val;
            }
        }

        private MasterControlViewModel GetMasterControl()
        {
            return MasterControlVM;
        }

        /// <summary>
        /// Refreshes every language-dependent text: computed button and header properties, device
        /// names, cue numbering, per-cue texts, master control texts, game library entries and the
        /// server status line.
        /// </summary>
        private void OnStageProtectionSettingsChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(StageLockButtonText));
            OnPropertyChanged(nameof(MultiPlayButtonText));
            OnPropertyChanged(nameof(AddChannelButtonText));
            OnPropertyChanged(nameof(TrackEditModalHeaderText));
            OnPropertyChanged(nameof(TrackEditPanStatusText));
            OnPropertyChanged(nameof(TrackEditLufsStatusText));
            // forceAppend is false here, unlike the manual hardware refresh command, which passes
            // true.
            RefreshAudioOutputDevices(forceAppend: false);
            _playlistManager.RenumberCues();
            foreach (var cue in _playlistManager.Items) { cue.NotifyLanguageChanged(); }
            MasterControlVM.NotifyLanguageChanged();
            foreach (var g in GamesLibrary) { g.RefreshLocalizedTexts(); }

            // The status line counts only library entries with IsDownloadedLocally set, e.g. 5
            // games of which 3 are downloaded reports 3; an empty library gets the no-shows
            // message instead.
            if (GamesLibrary.Count > 0)
            {
                var localCount = GamesLibrary.Count(x => x.IsDownloadedLocally);
                ServerConnectionStatusText = LordeVio.Services.LocalizationService.Instance.IsEnglish
                    ? $"📂 Found {localCount} saved show packages in your local Shows folder."
                    : $"📂 Belgelerim\\GalnoVan Oyunlar klasöründe {localCount} kayıtlı oyun paketi bulundu.";
            }
            else
            {
                ServerConnectionStatusText = LordeVio.Services.LocalizationService.Instance.IsEnglish
                    ? "📂 No saved shows found in your local folder yet. Connect to a server URL above to download shows."
                    : "📂 Belgelerim\\GalnoVan Oyunlar klasöründe henüz kayıtlı oyun yok. Üstten bir sunucu adresine bağlanarak oyun indirebilirsiniz.";
            }
        }

        private void OnPlaylistSelectionChanged(object? sender, EventArgs e)
        {
            SyncChannelAndEffectHotkeyBadges();
        }

        private void OnPlaylistItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            KeyboardStudioVM?.RefreshAll();
        }

        /// <summary>
        /// Channel view models are rebuilt before hotkey badges are synced, so the badges attach to
        /// the new set; the grid size and add-channel properties are then re-raised.
        /// </summary>
        private void OnPlaylistChannelsChanged(object? sender, EventArgs e)
        {
            RebuildChannelViewModels();
            SyncChannelAndEffectHotkeyBadges();
            OnPropertyChanged(nameof(CanAddChannel));
            OnPropertyChanged(nameof(AddChannelButtonText));
            OnPropertyChanged(nameof(MixerGridColumns));
            OnPropertyChanged(nameof(MixerGridRows));
        }

        private void OnAudioEngineLog(object? sender, string err)
        {
            // Engine errors go both to the persistent status line, with a warning prefix, and to a
            // transient error toast.
            StatusMessage = $"UYARI: {err}";
            ShowToast(err, ToastType.Error);
        }

        private void ExecuteToggleExportNumbering()
        {
            // The flag is flipped first, so the toast below reads and reports the new state.
            StageProtection.NumberExportedMediaFiles = !StageProtection.NumberExportedMediaFiles;
            ShowToast(LordeVio.Services.LocalizationService.Instance.IsEnglish
                ? (StageProtection.NumberExportedMediaFiles ? "🔢 Sequential Export ON: Exported audio will be named 01_..., 02_..." : "🔢 Sequential Export OFF: Original filenames will be preserved on export")
                : (StageProtection.NumberExportedMediaFiles ? "🔢 Sıralı Dışa Aktarım AÇIK: Paketlenen sesler 01_..., 02_... şeklinde numaralandırılacak." : "🔢 Sıralı Dışa Aktarım KAPALI: Paketlemede orijinal dosya adları korunacak."), ToastType.Info);
        }

        private void ExecuteOpenShortcutStudio()
        {
            // Closes the track edit modal before opening the shortcuts modal and preselects the
            // CUE category, refreshing the list so it reflects that filter.
            IsTrackEditModalOpen = false;
            KeyboardStudioVM.SelectedCategoryFilter = "CUE";
            KeyboardStudioVM.RefreshAll();
            IsShortcutsModalOpen = true;
        }

        private bool CanExecuteAddChannel()
        {
            return CanAddChannel;
        }

        private void ExecuteRefreshAudioHardware()
        {
            RefreshAudioOutputDevices(forceAppend: true);
        }

        private void ExecuteToggleStageLock()
        {
            IsStageLocked = !IsStageLocked;
        }

        private void ExecuteSelectPadFxFile(object? param)
        {
            // Ignores any parameter that is not a pad item; the dialog is single-select, so only
            // the first returned path is used, and a cancelled dialog changes nothing.
            if (param is not StageEffectPadItem pad) return;

            var paths = _dialogService.ShowOpenFileDialog(
                $"Efekt [{pad.PadNumber} - {pad.Title}] İçin Ses Dosyası Seç (.wav / .mp3)",
                "Ses Dosyaları (*.wav;*.mp3;*.ogg;*.flac;*.m4a)|*.wav;*.mp3;*.ogg;*.flac;*.m4a|Tüm Dosyalar (*.*)|*.*",
                false);

            if (paths != null && paths.Length > 0)
            {
                StageEffects.AssignCustomEffectFile(pad.PadNumber, paths[0]);
            }
        }

        private void ExecuteSelectPadTailFxFile(object? param)
        {
            if (param is not StageEffectPadItem pad) return;

            var paths = _dialogService.ShowOpenFileDialog(
                $"Efekt [{pad.PadNumber} - {pad.Title}] İçin Bitiş (Kuyruk) Sesi Seç (.wav / .mp3)",
                "Ses Dosyaları (*.wav;*.mp3;*.ogg;*.flac;*.m4a)|*.wav;*.mp3;*.ogg;*.flac;*.m4a|Tüm Dosyalar (*.*)|*.*",
                false);

            if (paths != null && paths.Length > 0)
            {
                StageEffects.AssignTailEffectFile(pad.PadNumber, paths[0]);
            }
        }

        /// <summary>
        /// With no tail audio yet, toggling runs the tail file picker command instead, so the first
        /// click assigns a file rather than enabling an empty tail.
        /// </summary>
        private void ExecuteToggleTailFxEnabled(object? param)
        {
            if (param is not StageEffectPadItem pad) return;

            if (!pad.HasTailAudio)
            {
                SelectPadTailEffectFileCommand.Execute(pad);
            }
            else
            {
                StageEffects.ToggleTailEffectEnabled(pad.PadNumber);
            }
        }

        private void ExecuteClearTailFxFile(object? param)
        {
            if (param is not StageEffectPadItem pad) return;
            StageEffects.ClearTailEffectFile(pad.PadNumber);
        }

        private void ExecuteResetPadFxToFactory(object? param)
        {
            if (param is not StageEffectPadItem pad) return;
            StageEffects.ResetPadToDefault(pad.PadNumber);
        }

        /// <summary>
        /// Blocked with a warning while IsStageLocked is true; otherwise the modal opens prefilled
        /// with the current project name.
        /// </summary>
        private void ExecuteRenameProject()
        {
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken proje adı değiştirilemez.", ToastType.Warning);
                return;
            }
            RenameModalText = ProjectName;
            IsRenameModalOpen = true;
        }

        private void ExecuteConfirmRenameProject()
        {
            // Empty or whitespace-only input leaves the name unchanged, but the modal closes in
            // both cases; accepted names are trimmed, e.g. "  Act 2 " becomes "Act 2".
            if (!string.IsNullOrWhiteSpace(RenameModalText))
            {
                ProjectName = RenameModalText.Trim();
                ShowToast($"✏ Proje adı \"{ProjectName}\" olarak güncellendi", ToastType.Success);
            }
            IsRenameModalOpen = false;
        }

        private void ExecuteCancelRenameProject()
        {
            IsRenameModalOpen = false;
        }

        private void ExecuteSelectTrackBasicsTab()
        {
            // Tab indices are 0 basics, 1 audio, 2 visuals; opening the cue editor always starts
            // on 0.
            SelectedTrackEditTab = 0;
        }

        private void ExecuteSelectTrackAudioTab()
        {
            SelectedTrackEditTab = 1;
        }

        private void ExecuteSelectTrackVisualsTab()
        {
            SelectedTrackEditTab = 2;
        }

        private void ExecuteBrowseVisualMedia()
        {
            var paths = _dialogService.ShowOpenFileDialog(
                "Bu Şarkıyla Birlikte Perdeye Girecek Görsel / Video Seç",
                "Görsel & Video Dosyaları (*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Görseller (*.jpg;*.jpeg;*.png;*.webp;*.bmp)|*.jpg;*.jpeg;*.png;*.webp;*.bmp|Videolar (*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf)|*.mp4;*.mov;*.wmv;*.m4v;*.avi;*.mkv;*.webm;*.mts;*.mxf|Tüm Dosyalar (*.*)|*.*",
                false);

            // A cancelled dialog or blank path leaves the current media path untouched.
            if (paths != null && paths.Length > 0 && !string.IsNullOrWhiteSpace(paths[0]))
            {
                TrackEditVisualMediaPath = paths[0];
                // When AutoVaultEnabled is set, the chosen file is also handed to a background
                // backup keyed by the project name.
                if (StageProtection.AutoVaultEnabled)
                    LordeVio.Projects.ProjectService.BackupFileToVaultInBackground(paths[0], ProjectName);
            }
        }

        private void ExecuteClearVisualMedia()
        {
            TrackEditVisualMediaPath = string.Empty;
        }

        private void ExecuteSetVisualTransition(object? param)
        {
            // A null parameter falls back to the same default that the cue editor and visual reset
            // use.
            TrackEditVisualTransitionType = param?.ToString() ?? "Crossfade";
        }

        private void ExecuteSetVisualFitMode(object? param)
        {
            TrackEditVisualFitMode = param?.ToString() ?? "Uniform";
        }

        private void ExecuteSetVisualEndBehavior(object? param)
        {
            TrackEditVisualEndBehavior = param?.ToString() ?? "BlackoutOnEnd";
        }

        private void ExecuteResetVisualMapOnly()
        {
            // Restores every visual field to its default in one step, independent of the audio and
            // timing fields.
            TrackEditVisualMediaPath = string.Empty;
            TrackEditVisualTransitionType = "Crossfade";
            TrackEditVisualFadeText = "1.0";
            TrackEditVisualLoop = true;
            TrackEditVisualFitMode = "Uniform";
            TrackEditVisualDelayText = "0";
            TrackEditVisualEndBehavior = "BlackoutOnEnd";
            TrackEditVisualVolume = 0f;
        }

        private async Task ExecuteAutoTrimSilenceAsync()
        {
            // Does nothing without an editing cue, for section headers, or when the cue's file is
            // missing.
            if (_editingCueItem == null || _editingCueItem.IsSectionHeader || !_editingCueItem.FileExists) return;

            // The analysis runs on a worker task with the fixed -44.0 argument so the UI thread is
            // not blocked; the fields below are set after the await.
            var silence = await Task.Run(() => AudioAnalyzer.AnalyzeSilenceBounds(_editingCueItem.FilePath, -44.0));

            // Bounds of 0.05 s or less count as no trim: the start shows "00:00" and the end stays
            // empty, meaning play to the end.
            TrackEditStartTimeText = silence.StartSeconds > 0.05 ? CueItem.FormatSecondsToClock(silence.StartSeconds) : "00:00";
            TrackEditEndTimeText = silence.EndSeconds > 0.05 ? CueItem.FormatSecondsToClock(silence.EndSeconds) : string.Empty;

            // The success toast appends the end time only when one was set.
            if (silence.FoundLeadingSilence || silence.FoundTrailingSilence)
            {
                ShowToast($"⚡ Boşluk algılandı ve dolduruldu: Başlangıç {TrackEditStartTimeText}{(string.IsNullOrEmpty(TrackEditEndTimeText) ? "" : $" • Bitiş {TrackEditEndTimeText}")}", ToastType.Success);
            }
            else
            {
                ShowToast("✔ Parça başında veya sonunda kırpılacak sessiz boşluk bulunamadı.", ToastType.Info);
            }
        }

        private void ExecuteSetPanPreset(object? param)
        {
            if (param == null) return;
            // Commas are turned into dots and parsed with the invariant culture, so "-0,5" and
            // "-0.5" both give -0.5; unparseable input is ignored.
            if (float.TryParse(param.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float val))
            {
                TrackEditPan = val;
            }
        }

        private void ExecuteSetOutputBus(object? param)
        {
            if (param == null) return;
            // Non-integer parameters are ignored and leave the bus as it was.
            if (int.TryParse(param.ToString(), out int bus))
            {
                TrackEditOutputBus = bus;
            }
        }

        private void ExecuteSetAcousticFilter(object? param)
        {
            // Only string parameters are accepted; anything else is silently ignored.
            if (param is string filter)
            {
                TrackEditAcousticFilter = filter;
            }
        }

        private void ExecuteSetPlaybackSpeed(object? param)
        {
            if (param == null) return;
            // Parsed the same comma-tolerant way as the pan preset, e.g. "1,25" gives 1.25.
            if (float.TryParse(param.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float val))
            {
                TrackEditPlaybackSpeed = val;
            }
        }

        private void ExecuteSetVinylBrakeSeconds(object? param)
        {
            if (param == null) return;
            if (double.TryParse(param.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                // Choosing a brake length also switches the vinyl brake on.
                TrackEditVinylBrakeSeconds = val;
                TrackEditUseVinylBrake = true;
            }
        }

        private async Task ExecuteAnalyzeLufsGainAsync()
        {
            if (_editingCueItem == null || _editingCueItem.IsSectionHeader || !_editingCueItem.FileExists) return;

            // Runs on a worker task with fixed -16.0 and -1.0 arguments; only RecommendedGainDb is
            // kept from the result.
            var analysis = await Task.Run(() => AudioAnalyzer.AnalyzeNormalizeGainDb(_editingCueItem.FilePath, -16.0f, -1.0f));

            TrackEditLufsGainDb = analysis.RecommendedGainDb;

            // A plus sign is added for zero or positive gain, e.g. 2.34 shows "+2.3 dB"; negatives
            // carry their own minus, e.g. "-3.0 dB".
            string gainStr = analysis.RecommendedGainDb >= 0 ? "+" : "";
            ShowToast($"⚖️ Standart Sahne Seviyesi hesaplandı: {gainStr}{analysis.RecommendedGainDb:0.0} dB", ToastType.Success);
        }

        /// <summary>
        /// Resets basics and timing only; the title and note fields are left as they are.
        /// </summary>
        private void ExecuteResetTrackTimingToDefault()
        {
            TrackEditStartTimeText = "00:00";
            TrackEditEndTimeText = string.Empty;
            var total = _editingCueItem?.Duration.TotalSeconds ?? 0.0;
            // The split point defaults to the midpoint, e.g. a 240 s track gives 02:00; with no
            // cue or a length of 1 s or less it shows "00:30".
            TrackEditSplitTimeText = total > 1.0 ? CueItem.FormatSecondsToClock(total / 2.0) : "00:30";

            // Fade texts use the global defaults with "0.#" formatting, e.g. 3.0 shows "3" and 2.5
            // shows "2.5".
            TrackEditFadeInText = CueItem.GlobalDefaultFadeInSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            TrackEditFadeOutText = CueItem.GlobalDefaultFadeOutSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

            TrackEditAutoFadeIn = false;
            TrackEditAutoFollow = false;
            TrackEditAutoFollowCrossfade = false;
            TrackEditIsFinaleTrack = false;
            TrackEditLoopStartText = string.Empty;
            TrackEditLoopEndText = string.Empty;
            TrackEditAutoFollowDelayText = string.Empty;
            TrackEditHotkeyText = string.Empty;

            ShowToast("↺ Temel ve zamanlama ayarları varsayılan değerlere sıfırlandı (Şarkı adı ve reji notu korundu).", ToastType.Info);
        }

        private void ExecuteResetTrackAudioToDefault()
        {
            // Restores audio fields to neutral values: centred pan, bus 0, no filter, normal
            // speed, brake off at 1.0 s, full volume and no gain offset.
            TrackEditPan = 0f;
            TrackEditOutputBus = 0;
            TrackEditAcousticFilter = "None";
            TrackEditPlaybackSpeed = 1.0f;
            TrackEditUseVinylBrake = false;
            TrackEditVinylBrakeSeconds = 1.0;
            TrackEditVolume = 1f;
            TrackEditLufsGainDb = 0f;
            ShowToast("↺ Ses ve akustik ayarlar varsayılan değerlere sıfırlandı.", ToastType.Info);
        }

        /// <summary>
        /// Loads a cue into the edit fields and opens the modal; refused with a warning while the
        /// stage is locked.
        /// </summary>
        private void ExecuteOpenCueEditor(object? param)
        {
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken parça bilgileri düzenlenemez.", ToastType.Warning);
                return;
            }

            // A CueItem parameter takes priority; otherwise the playlist's selected cue is used,
            // and with neither nothing happens.
            var cue = param as CueItem ?? PlaylistVM.SelectedCue;
            if (cue == null) return;

            // _editingCueItem is set before the computed properties are re-raised, so bindings
            // re-read them against the new cue.
            _editingCueItem = cue;
            SelectedTrackEditTab = 0;
            OnPropertyChanged(nameof(IsEditingSectionHeader));
            OnPropertyChanged(nameof(IsEditingNormalTrack));
            OnPropertyChanged(nameof(CanResetTrackEditTiming));
            OnPropertyChanged(nameof(CanEditTrackBeMarkedFinale));
            OnPropertyChanged(nameof(TrackEditModalHeaderText));

            TrackEditTitleText = cue.Title;
            TrackEditNoteText = cue.CueNote;
            TrackEditHotkeyText = cue.Hotkey;

            // As with auto-trim, stored times of 0.05 s or less display as "00:00" for the start
            // and empty for the end.
            TrackEditStartTimeText = cue.StartTimeSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.StartTimeSeconds) : "00:00";
            TrackEditEndTimeText = cue.EndTimeSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.EndTimeSeconds) : string.Empty;

            // The playable window is the trim range, where an unset or out-of-range end falls back
            // to the full duration.
            var total = cue.Duration.TotalSeconds;
            var startBound = cue.StartTimeSeconds > 0.05 ? cue.StartTimeSeconds : 0.0;
            var endBound = cue.EndTimeSeconds > 0.05 && cue.EndTimeSeconds < total ? cue.EndTimeSeconds : total;

            // The split suggestion defaults to the window midpoint. If this cue is the one loaded
            // in the preview player or the sequential channel and that player is more than 0.5 s
            // inside the window, its position is used instead. For example, start 10, end unset
            // and total 200 give a midpoint of 105, but a preview position of 50 gives 50.
            double playhead = (startBound + endBound) / 2.0;
            if (PlaylistVM.PreviewPlayer.CurrentTrack == cue &&
                PlaylistVM.PreviewPlayer.Position.TotalSeconds > startBound + 0.5 &&
                PlaylistVM.PreviewPlayer.Position.TotalSeconds < endBound - 0.5)
            {
                playhead = PlaylistVM.PreviewPlayer.Position.TotalSeconds;
            }
            else if (_audioEngine.SequentialChannel.CurrentCue == cue &&
                     _audioEngine.SequentialChannel.Model.Position.TotalSeconds > startBound + 0.5 &&
                     _audioEngine.SequentialChannel.Model.Position.TotalSeconds < endBound - 0.5)
            {
                playhead = _audioEngine.SequentialChannel.Model.Position.TotalSeconds;
            }

            // A playhead of 0.5 s or less shows "00:30" instead.
            TrackEditSplitTimeText = playhead > 0.5 ? CueItem.FormatSecondsToClock(playhead) : "00:30";
            TrackEditDurationInfoText = cue.Duration > TimeSpan.Zero ? $"{(LordeVio.Services.LocalizationService.Instance.IsEnglish ? "Total Duration: " : "Toplam Süre: ")}{cue.DurationString}" : string.Empty;

            // A zero or negative stored fade shows the global default instead.
            TrackEditFadeInText = (cue.FadeInSeconds > 0.0 ? cue.FadeInSeconds : CueItem.GlobalDefaultFadeInSeconds).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            TrackEditFadeOutText = (cue.FadeOutSeconds > 0.0 ? cue.FadeOutSeconds : CueItem.GlobalDefaultFadeOutSeconds).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

            TrackEditAutoFadeIn = cue.AutoFadeInOnPlay;
            TrackEditAutoFollow = cue.AutoFollow;
            TrackEditAutoFollowCrossfade = cue.AutoFollowCrossfade;
            TrackEditIsFinaleTrack = cue.IsFinaleTrack;

            TrackEditLoopStartText = cue.LoopStartSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.LoopStartSeconds) : string.Empty;
            TrackEditLoopEndText = cue.LoopEndSeconds > 0.05 ? CueItem.FormatSecondsToClock(cue.LoopEndSeconds) : string.Empty;
            TrackEditAutoFollowDelayText = cue.AutoFollowDelaySeconds > 0.05 ? cue.AutoFollowDelaySeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            TrackEditPan = cue.Pan;
            TrackEditOutputBus = cue.OutputBus;
            // Out-of-range stored values display as defaults: speed of 0.2 or less and brake of
            // 0.2 s or less show 1.0, and volume of 0.01 or less shows 1.0.
            TrackEditAcousticFilter = string.IsNullOrWhiteSpace(cue.AcousticFilter) ? "None" : cue.AcousticFilter;
            TrackEditPlaybackSpeed = cue.PlaybackSpeed > 0.2f ? cue.PlaybackSpeed : 1.0f;
            TrackEditUseVinylBrake = cue.UseVinylBrakeOnStop;
            TrackEditVinylBrakeSeconds = cue.VinylBrakeSeconds > 0.2 ? cue.VinylBrakeSeconds : 1.0;
            TrackEditVolume = cue.Volume > 0.01f ? cue.Volume : 1.0f;
            TrackEditLufsGainDb = cue.LufsGainDb;

            // A null media path and blank visual mode strings show the same defaults as the visual
            // reset command.
            TrackEditVisualMediaPath = cue.VisualMediaPath ?? string.Empty;
            TrackEditVisualTransitionType = string.IsNullOrWhiteSpace(cue.VisualTransitionType) ? "Crossfade" : cue.VisualTransitionType;
            TrackEditVisualFadeText = cue.VisualFadeSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            TrackEditVisualLoop = cue.VisualLoop;
            TrackEditVisualFitMode = string.IsNullOrWhiteSpace(cue.VisualFitMode) ? "Uniform" : cue.VisualFitMode;
            TrackEditVisualDelayText = cue.VisualStartDelaySeconds > 0.05 ? cue.VisualStartDelaySeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) : "0";
            TrackEditVisualEndBehavior = string.IsNullOrWhiteSpace(cue.VisualEndBehavior) ? "BlackoutOnEnd" : cue.VisualEndBehavior;
            TrackEditVisualVolume = cue.VisualVolume;

            // The modal opens only after every field is loaded, so it never shows the previous
            // cue's values.
            IsTrackEditModalOpen = true;
        }

        private void ExecuteClearTrackTrimRange()
        {
            // Clears only the trim range, leaving fades, loops and the split point as they are.
            TrackEditStartTimeText = "00:00";
            TrackEditEndTimeText = string.Empty;
        }

        private void ExecuteResetTrackLoopTimes()
        {
            TrackEditLoopStartText = string.Empty;
            TrackEditLoopEndText = string.Empty;
        }

        private void ExecuteConfirmSplitTrack()
        {
            // Splitting uses the cue's stored trim bounds, not the unsaved start and end texts in
            // the modal.
            if (_editingCueItem == null || _editingCueItem.IsSectionHeader) return;

            var total = _editingCueItem.Duration.TotalSeconds;
            var startBound = _editingCueItem.StartTimeSeconds > 0.05 ? _editingCueItem.StartTimeSeconds : 0.0;
            var endBound = _editingCueItem.EndTimeSeconds > 0.05 && _editingCueItem.EndTimeSeconds < total ? _editingCueItem.EndTimeSeconds : total;

            var splitSec = CueItem.ParseClockOrSeconds(TrackEditSplitTimeText);
            // The split must fall more than 0.3 s inside the window, e.g. start 0 and end 180
            // accept only 0.3 < s < 179.7. The end check is skipped when endBound is 1.0 or less.
            // The warning suggests the narrower start+1 to end-1 range.
            if (splitSec <= startBound + 0.3 || (endBound > 1.0 && splitSec >= endBound - 0.3))
            {
                ShowToast($"⚠️ Bölünecek süre {CueItem.FormatSecondsToClock(startBound + 1.0)} ile {CueItem.FormatSecondsToClock(Math.Max(1.0, endBound - 1.0))} arasında olmalıdır (Örn: 00:45).", ToastType.Warning);
                return;
            }

            // The modal closes and the project is marked dirty only when the playlist reports a
            // successful split; otherwise it stays open.
            if (PlaylistVM.SplitCueTrackAtSeconds(_editingCueItem, splitSec))
            {
                IsTrackEditModalOpen = false;
                MarkProjectDirty();
            }
        }
    }
}
