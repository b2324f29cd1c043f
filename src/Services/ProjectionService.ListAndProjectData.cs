/*
 * Manages the projection media list: editing, reordering, duplicating, removing, searching,
 * previewing, saving and loading items, plus the foyer slide settings. Items is the master list,
 * and FilteredItems is rebuilt from it after every change to match the search text.
 * LoadFromProjectDtos is the entry point for a project. It resolves each saved path, probes video
 * metadata and fills Items. It then starts a background pass that inspects each loaded video and
 * converts the incompatible ones. Mutating methods are refused while the stage lock is on, and
 * most of them end by renumbering, refiltering and raising OnProjectDataMutated.
 */
using Microsoft.Win32;
using NAudio.Wave;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LordeVio.Services
{
    public sealed partial class ProjectionService : ObservableObject, IDisposable
    {
        // ARKA PLAN TEMİZ KOPYALAMA (AUTO-HEAL)
        private async Task VerifyAndAutoHealLoadedVideosAsync(IReadOnlyList<ProjectionMediaItem> loadedItems)
        {
            // Returns at once if the service was already disposed, so no probing starts after
            // teardown.
            if (_disposed) return;

            try
            {
                // SMIL/XML belge okuma ve FFmpeg/FFprobe araçlarının başlatma senkronizasyonunu bekle
                await Task.Delay(1200, _disposeCts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The service may have been disposed during the delay, so the flag is checked again.
            if (_disposed) return;

            // Yalnızca dosyası bilgisayarda var olan videoları denetime al
            var videos = loadedItems.Where(x => x.IsVideo && File.Exists(x.FilePath)).ToList();
            if (videos.Count == 0) return;

            // 🖥️ UI THREAD SIZDIRMAZ TASARIM: CPU yoğun uzunluk ve codec sorgulamalarını tamamen arka plana (Task.Run) alır
            var probeResults = await Task.Run(() =>
            {
                // Each entry pairs an item with its compatibility report so the loop below can
                // update the right item.
                var inspectList = new List<(ProjectionMediaItem Item, VideoCompatibilityReport Report)>();
                foreach (var item in videos)
                {
                    // Disposal is checked between files, so the list handed back may cover only
                    // some of the videos.
                    if (_disposed) break;
                    
                    // Inspection runs one file at a time inside Task.Run, so a slow probe never
                    // holds the caller's thread.
                    var report = StageVideoOptimizerService.InspectVideoCompatibility(item.FilePath);
                    inspectList.Add((item, report));
                }
                return inspectList;
            });

            // Disposal during probing skips every badge update and conversion below.
            if (_disposed) return;

            // 🎯 İŞLEM 2: FFprobe'dan okunan gerçek süre ve çözünürlükle ResolutionBadge metni güncellenir
            var suspects = new List<ProjectionMediaItem>();

            foreach (var res in probeResults)
            {
                ProjectionMediaItem item = res.Item;
                var report = res.Report;

                // 1. GERÇEK VİDEO SÜRESİNİ VE ÇÖZÜNÜRLÜĞÜ OKUT VE BADGE DİNAMİĞİNE İŞLE
                var probedMeta = new ProbedVideoMetadata(report.Duration, report.Width, report.Height);
                // A badge is written only when the probe yields one, so an existing badge survives
                // a probe with no width or height.
                if (!string.IsNullOrWhiteSpace(probedMeta.ResolutionBadge))
                {
                    item.ResolutionBadge = probedMeta.ResolutionBadge;
                }

                // 2. HATALI BAYRAĞI ATAMASI: Yüklü video StageVideoOptimizerService incelemesinden geçirilir
                item.IsUnsupportedFormat = report.IsUnsupportedFormat;
                // An unsupported video with reason "X" gets "⚠ X", one with a blank reason gets "⚠
                // UYUMSUZ", and a supported one gets an empty string, which clears an earlier
                // warning.
                item.CompatibilityWarningBadge = report.IsUnsupportedFormat
                    ? (string.IsNullOrWhiteSpace(report.ReasonBadge) ? "⚠ UYUMSUZ" : "⚠ " + report.ReasonBadge)
                    : string.Empty;

                if (report.IsUnsupportedFormat)
                {
                    // Flagged items are gathered first and converted only after every badge is
                    // updated, so all warnings show before any long conversion starts.
                    suspects.Add(item);
                }
            }

            // 3. ⚠️ HATALI İZ SÜRÜLEN TÜM VİDEOLARI OTOMATİK OLARAK SAHNE UYUMLU KOPYAYA DÖNÜŞTÜR
            foreach (var item in suspects)
            {
                // Conversions are awaited one after another, and disposal stops the queue before
                // the next file.
                if (_disposed) break;
                await OptimizeVideoItemForStageAsync(item, false);
            }
        }

        // Süre bilgisini önbellek kataloğu (StageVideoOptimizerService) üzerinden okur.
        public static TimeSpan ProbeVideoDurationSafe(string filePath)
        {
            // Only the duration is taken from the probe result, and the width, height and badge
            // are discarded.
            var meta = StageVideoOptimizerService.ProbeVideoMetadataSafe(filePath);
            return meta.Duration;
        }

        // PENCERESİZ ÖNİZLEME
        public void ToggleSafePreview(ProjectionMediaItem item)
        {
            // The clicked item becomes selected even when the call ends up closing the preview.
            SelectedItem = item;
            // Clicking the item that is already previewing while the panel is visible acts as a
            // toggle and closes it.
            if (PreviewingItem == item && IsSafePreviewVisible)
            {
                StopSafePreview();
                return;
            }

            // Every flag is cleared first so only the new item is marked as previewing.
            foreach (var x in Items)
            {
                x.IsPreviewing = false;
            }

            item.IsPreviewing = true;
            PreviewingItem = item;
            IsSafePreviewVisible = true;
        }

        public void StopSafePreview()
        {
            // Every item's flag is cleared, not just PreviewingItem's, so no stale marker remains
            // after stopping.
            foreach (var x in Items)
            {
                x.IsPreviewing = false;
            }
            PreviewingItem = null;
            IsSafePreviewVisible = false;
        }

        // ÇOCUK PENCERESİ İŞLEMLERİ
        public void OpenItemEditModal(ProjectionMediaItem item)
        {
            SelectedItem = item;
            // While the stage is locked the modal never opens, and the edit fields keep their
            // previous values.
            if (_isStageLockedFunc())
            {
                _showToast("🔒 Sahne Kilidi açıkken görsel/video ayarları düzenlenemez.", ToastType.Warning);
                return;
            }

            // The edit fields are copies, so the item is not changed until SaveItemEditModal
            // writes them back.
            _editingItem = item;
            EditTitle = item.Title;
            EditCueNote = item.CueNote;
            EditTransitionType = item.TransitionType;
            // Invariant culture with "0.#" turns 1.2 into "1.2" and 2.0 into "2", always with a
            // dot, which the save path parses back.
            EditFadeSecondsText = item.FadeSeconds.ToString("0.#", CultureInfo.InvariantCulture);
            EditLoop = item.Loop;
            EditFitMode = item.FitMode;
            EditStartTimeText = CueItem.FormatSecondsToClock(item.StartTimeSeconds);
            // An end time of 0.05 seconds or less means no end point and is shown as an empty box.
            EditEndTimeText = item.EndTimeSeconds > 0.05 ? CueItem.FormatSecondsToClock(item.EndTimeSeconds) : string.Empty;

            EditAudioMode = item.AudioMode;
            EditVolume = item.Volume;
            EditAudioFadeInText = item.AudioFadeInSeconds.ToString("0.#", CultureInfo.InvariantCulture);
            EditStageInteraction = item.StageAudioInteraction;
            EditFadeIncludesChannels = item.FadeIncludesMixerChannels;
            EditEndBehavior = item.EndBehavior;

            // Properties derived from the editing item are raised by hand before the modal opens,
            // so it shows the new item rather than the last one.
            OnPropertyChanged(nameof(EditingItem));
            OnPropertyChanged(nameof(IsEditingVideoItem));
            OnPropertyChanged(nameof(EditingItemFileName));
            OnPropertyChanged(nameof(EditingItemResolutionBadge));
            OnPropertyChanged(nameof(EditingItemOptimizeButtonText));
            IsItemEditModalOpen = true;
        }

        private void SaveItemEditModal()
        {
            // Saving with nothing being edited just closes the modal.
            if (_editingItem == null)
            {
                IsItemEditModalOpen = false;
                return;
            }

            // A blank title falls back to the file name. A non-blank one is trimmed.
            _editingItem.Title = string.IsNullOrWhiteSpace(_editTitle) ? _editingItem.FileName : _editTitle.Trim();
            _editingItem.CueNote = (_editCueNote ?? string.Empty).Trim();
            _editingItem.TransitionType = _editTransitionType;

            // Commas become dots, so "1,5" parses as 1.5. If parsing fails, the item keeps its old
            // fade value. Null text is treated as "1.2".
            if (double.TryParse((_editFadeSecondsText ?? "1.2").Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double fs))
            {
                _editingItem.FadeSeconds = fs;
            }

            _editingItem.Loop = _editLoop;
            _editingItem.FitMode = _editFitMode;
            // A blank end time goes through the same clock parser, and the open method treats a
            // result of 0.05 or less as no end point.
            _editingItem.StartTimeSeconds = CueItem.ParseClockOrSeconds(_editStartTimeText);
            _editingItem.EndTimeSeconds = CueItem.ParseClockOrSeconds(_editEndTimeText);
            
            _editingItem.AudioMode = _editAudioMode;
            // Muted mode stores a volume of 0 whatever the slider shows.
            _editingItem.Volume = _editAudioMode == ProjectionAudioMode.Muted ? 0f : _editVolume;
            
            // Same comma handling as the fade above, with "0.5" used when the text is null.
            if (double.TryParse((_editAudioFadeInText ?? "0.5").Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double afi))
            {
                _editingItem.AudioFadeInSeconds = afi;
            }
            
            _editingItem.StageAudioInteraction = _editStageInteraction;
            _editingItem.FadeIncludesMixerChannels = _editFadeIncludesChannels;
            _editingItem.EndBehavior = _editEndBehavior;
            
            // Badges are refreshed after all fields are written, so they reflect the new settings
            // together.
            _editingItem.RefreshBadges();
            IsItemEditModalOpen = false;

            // ⏱️ SÜRE VE AYARLAR GÜNCELLENDİĞİNDE: Kütüphane listesini (Grid/Satır) anında yenile ve ön-yüklemeyi tazele
            RebuildFilteredItems();
            // Timing or order changes can change which item plays next, so the preload is
            // refreshed after refiltering.
            PrewarmNextAutoCandidate();
            
            OnProjectDataMutated?.Invoke();
            _showToast($"✅ \"{_editingItem.Title}\" projeksiyon ayarları kaydedildi.", ToastType.Success);
        }

        // LİSTE YÖNETİMİ METOTLARI
        private void DuplicateItem(ProjectionMediaItem item)
        {
            // Under the stage lock the duplicate is dropped with no toast, unlike remove and
            // clear.
            if (_isStageLockedFunc()) return;

            int idx = Items.IndexOf(item);
            var clone = item.CloneAsNew();
            // The resolution badge and optimized-copy flag are set from the source after cloning,
            // so the copy shows the same state without probing again.
            clone.ResolutionBadge = item.ResolutionBadge;
            clone.IsStageOptimizedCopy = item.IsStageOptimizedCopy;

            // A found item gets its clone right below it, and an item not in the list gets its
            // clone appended at the end.
            if (idx >= 0 && idx + 1 <= Items.Count)
            {
                Items.Insert(idx + 1, clone);
            }
            else
            {
                Items.Add(clone);
            }

            // Renumbering must follow the insert so the clone and every item after it get their
            // new positions.
            RenumberItems();
            RebuildFilteredItems();
            OnProjectDataMutated?.Invoke();
        }

        private void MoveItem(ProjectionMediaItem item, int delta)
        {
            if (_isStageLockedFunc()) return;

            int idx = Items.IndexOf(item);
            int newIdx = idx + delta;
            // Moves past either end are ignored. For example, the first item (idx 0) with delta -1
            // gives newIdx -1, and nothing happens.
            if (idx < 0 || newIdx < 0 || newIdx >= Items.Count) return;

            Items.Move(idx, newIdx);
            RenumberItems();
            RebuildFilteredItems();
            OnProjectDataMutated?.Invoke();
        }

        public void RemoveItem(ProjectionMediaItem item)
        {
            if (_isStageLockedFunc())
            {
                _showToast("🔒 Sahne Kilidi açıkken silme yapılamaz!", ToastType.Warning);
                return;
            }

            // Clears the stage without a fade when the item is live, so it is not left on screen
            // after it leaves the list.
            if (item.IsLiveOnStage)
            {
                ClearStageVisual(smoothFade: false);
            }

            // An open preview of the item is closed before removal so PreviewingItem never points
            // at a removed item.
            if (PreviewingItem == item)
            {
                StopSafePreview();
            }

            Items.Remove(item);
            // Selection moves to the new first item, or to null when the list is now empty.
            if (_selectedItem == item)
            {
                SelectedItem = Items.FirstOrDefault();
            }

            RenumberItems();
            RebuildFilteredItems();
            OnProjectDataMutated?.Invoke();
        }

        private void ClearAllItems()
        {
            if (_isStageLockedFunc())
            {
                _showToast("🔒 Sahne Kilidi açıkken liste temizlenemez!", ToastType.Warning);
                return;
            }

            // Preview and stage output are cleared before the list, so neither still refers to an
            // item that is gone.
            StopSafePreview();
            ClearStageVisual(smoothFade: true);
            Items.Clear();
            SelectedItem = null;
            RenumberItems();
            RebuildFilteredItems();
            OnProjectDataMutated?.Invoke();
        }

        /// <summary>
        /// Gives 1-based display numbers that match the list order, and raises the count properties
        /// the view binds to.
        /// </summary>
        private void RenumberItems()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].IndexNumber = i + 1;
            }
            OnPropertyChanged(nameof(ItemCount));
            OnPropertyChanged(nameof(IsListEmpty));
        }

        // Kütüphane listesi (Listbox) üzerinde isim veya notlara göre anlık arama ve filtreleme uygular
        public void RebuildFilteredItems()
        {
            // A null search text counts as empty, and surrounding spaces are ignored.
            string q = (_searchText ?? string.Empty).Trim();
            FilteredItems.Clear();

            foreach (var item in Items)
            {
                // With an empty query every item passes. Otherwise, a case-insensitive substring
                // match in the title, cue note or file name is needed, so "intro" finds
                // "Intro.mp4".
                if (!string.IsNullOrWhiteSpace(q))
                {
                    bool match = item.Title.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                                 item.CueNote.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                                 item.FileName.Contains(q, StringComparison.OrdinalIgnoreCase);
                    if (!match) continue;
                }
                FilteredItems.Add(item);
            }

            // The count properties are raised again here because refiltering can run alone, for
            // example after a search change.
            OnPropertyChanged(nameof(ItemCount));
            OnPropertyChanged(nameof(IsListEmpty));
        }

        public List<ProjectionItemDto> ExportProjectionDtos()
        {
            // Export follows the current list order, and Index is taken from the position rather
            // than from IndexNumber.
            var list = new List<ProjectionItemDto>(Items.Count);
            for (int i = 0; i < Items.Count; i++)
            {
                var m = Items[i];
                // Enums are written as their names, and LoadFromProjectDtos parses them back
                // without regard to case. RelativePath assumes the file sits in the project's
                // "gorseller" folder, which ResolveVisualPath tries on load.
                list.Add(new ProjectionItemDto
                {
                    GuidId = m.Id,
                    Index = i + 1,
                    Title = m.Title,
                    CueNote = m.CueNote,
                    FileName = m.FileName,
                    FilePath = m.FilePath,
                    RelativePath = string.IsNullOrEmpty(m.FileName) ? string.Empty : $"gorseller/{m.FileName}",
                    DurationSeconds = m.Duration.TotalSeconds,
                    TransitionType = m.TransitionType,
                    FadeSeconds = m.FadeSeconds,
                    Loop = m.Loop,
                    FitMode = m.FitMode,
                    StartTimeSeconds = m.StartTimeSeconds,
                    EndTimeSeconds = m.EndTimeSeconds,
                    AudioMode = m.AudioMode.ToString(),
                    Volume = m.Volume,
                    AudioFadeInSeconds = m.AudioFadeInSeconds,
                    StageAudioInteraction = m.StageAudioInteraction.ToString(),
                    FadeIncludesMixerChannels = m.FadeIncludesMixerChannels,
                    EndBehavior = m.EndBehavior.ToString(),
                    IsPlayed = m.IsPlayed
                });
            }
            return list;
        }

        public FuayeProjectionDto ExportFuayeProjectionDto()
        {
            // Copies the current foyer settings and slides into a save object, giving each slide
            // the same "gorseller/" relative path as the cue items.
            return new FuayeProjectionDto
            {
                EnabledOnFuaye = _isFuayeProjectionEnabled,
                ShowWelcomeText = _showFuayeWelcomeText,
                WelcomeTitle = _fuayeWelcomeTitle,
                WelcomeSubtitle = _fuayeWelcomeSubtitle,
                ShowCountdown = _showFuayeCountdown,
                OverlayPosition = _fuayeOverlayPosition,
                SlideDurationSeconds = _fuayeSlideDurationSeconds,
                VideoMuted = _fuayeVideoMuted,
                Slides = FuayeSlides.Select(s => new FuayeProjectionSlideDto
                {
                    Title = s.Title,
                    FileName = s.FileName,
                    FilePath = s.FilePath,
                    RelativePath = string.IsNullOrEmpty(s.FileName) ? string.Empty : $"gorseller/{s.FileName}"
                }).ToList()
            };
        }

        public void LoadFromProjectDtos(List<ProjectionItemDto> items, FuayeProjectionDto? fuayeDto, string? baseDir = null)
        {
            // The preview and stage are cleared before Items is replaced, so neither keeps showing
            // an item from the previous project.
            StopSafePreview();
            ClearStageVisual(smoothFade: true);

            Items.Clear();
            // Reset here, and set again below only when the loaded foyer title is non-blank.
            _hasUserEditedFuayeTitle = false;
            if (items != null)
            {
                foreach (var dto in items)
                {
                    // Each item tries the saved absolute path first, then paths under baseDir,
                    // then the vault lookup. See ResolveVisualPath.
                    string resolved = ResolveVisualPath(dto.FilePath, dto.RelativePath, dto.FileName, baseDir);
                    // An unknown or missing mode name falls back to the enum's default value.
                    var audioMode = Enum.TryParse<ProjectionAudioMode>(dto.AudioMode, true, out var am) ? am : default;
                    var stageInteraction = Enum.TryParse<ProjectionStageAudioInteraction>(dto.StageAudioInteraction, true, out var si) ? si : default;
                    
                    var parsedEndBehavior = ProjectionEndBehavior.HoldOnScreen;
                    if (!Enum.TryParse(dto.EndBehavior, true, out parsedEndBehavior))
                    {
                        parsedEndBehavior = ProjectionEndBehavior.HoldOnScreen;
                    }

                    // Caching starts per item and is not awaited, so loading is not held up.
                    ProjectionStageCanvasControl.PrecacheImageInBackgroundAsync(resolved);

                    // 🎬 ✅ CANLI VİDEO SÜRE HATASI DÜZELTMESİ: Açılış / Arşiv Yükleme Anında Gerçek FFprobe Ölçümü
                    ProbedVideoMetadata probedMetadata = (!ProjectionMediaHelper.IsVideoFile(resolved) || !File.Exists(resolved))
                        ? default
                        : StageVideoOptimizerService.ProbeVideoMetadataSafe(resolved);

                    // An empty Guid gets a fresh one, and a blank title falls back to the file
                    // name without its extension.
                    var mediaItem = new ProjectionMediaItem
                    {
                        Id = dto.GuidId != Guid.Empty ? dto.GuidId : Guid.NewGuid(),
                        Title = string.IsNullOrWhiteSpace(dto.Title) ? Path.GetFileNameWithoutExtension(dto.FileName) : dto.Title,
                        CueNote = dto.CueNote ?? string.Empty,
                        FilePath = resolved,
                        Duration = dto.DurationSeconds > 0.1 ? TimeSpan.FromSeconds(dto.DurationSeconds) : probedMetadata.Duration,
                        ResolutionBadge = probedMetadata.ResolutionBadge, // ⚡ FFprobe okuduğu anki çözünürlük rozeti
                        IsStageOptimizedCopy = resolved.Contains("OptimizedVideos", StringComparison.OrdinalIgnoreCase), // 👑 ÖNBELLEK BAĞLAMASI
                        TransitionType = dto.TransitionType,
                        FadeSeconds = dto.FadeSeconds,
                        Loop = dto.Loop,
                        FitMode = dto.FitMode,
                        StartTimeSeconds = dto.StartTimeSeconds,
                        EndTimeSeconds = dto.EndTimeSeconds,
                        AudioMode = audioMode,
                        Volume = dto.Volume,
                        AudioFadeInSeconds = dto.AudioFadeInSeconds,
                        StageAudioInteraction = stageInteraction,
                        FadeIncludesMixerChannels = dto.FadeIncludesMixerChannels,
                        EndBehavior = parsedEndBehavior,
                        IsPlayed = dto.IsPlayed
                    };
                    Items.Add(mediaItem);
                }
            }

            // Renumbering, refiltering and selection happen only after all items are added, so
            // each runs once for the whole load.
            RenumberItems();
            RebuildFilteredItems();

            SelectedItem = Items.FirstOrDefault();
            OnPropertyChanged(nameof(HasAnyPlayedItems));

            PrewarmNextAutoCandidate();

            // Kullanıcı arayüzünü bloklamadan arka planda sessiz dönüştürücü çalıştır
            _ = VerifyAndAutoHealLoadedVideosAsync(Items.ToList());

            // The slides are cleared even when fuayeDto is null, and in that case the other foyer
            // settings keep their previous values.
            FuayeSlides.Clear();
            if (fuayeDto != null)
            {
                _showFuayeWelcomeText = fuayeDto.ShowWelcomeText;
                _fuayeWelcomeTitle = fuayeDto.WelcomeTitle ?? string.Empty;
                // A saved non-blank title counts as user-edited.
                if (!string.IsNullOrWhiteSpace(_fuayeWelcomeTitle)) _hasUserEditedFuayeTitle = true;
                _fuayeWelcomeSubtitle = fuayeDto.WelcomeSubtitle ?? string.Empty;
                _showFuayeCountdown = fuayeDto.ShowCountdown;
                _fuayeOverlayPosition = string.IsNullOrWhiteSpace(fuayeDto.OverlayPosition) ? "Center" : fuayeDto.OverlayPosition;
                // A zero or negative value becomes 8 seconds, and the result is held between 3 and
                // 120. For example, 0 gives 8, 2 gives 3 and 200 gives 120.
                _fuayeSlideDurationSeconds = Math.Clamp(fuayeDto.SlideDurationSeconds <= 0 ? 8.0 : fuayeDto.SlideDurationSeconds, 3, 120);
                _fuayeVideoMuted = fuayeDto.VideoMuted;

                if (fuayeDto.Slides != null)
                {
                    foreach (var sDto in fuayeDto.Slides)
                    {
                        // Foyer slides use the same path resolution and background caching as the
                        // cue items.
                        string resolved = ResolveVisualPath(sDto.FilePath, sDto.RelativePath, sDto.FileName, baseDir);
                        ProjectionStageCanvasControl.PrecacheImageInBackgroundAsync(resolved);
                        FuayeSlides.Add(new FuayeProjectionSlideItem
                        {
                            Title = string.IsNullOrWhiteSpace(sDto.Title) ? Path.GetFileNameWithoutExtension(sDto.FileName) : sDto.Title,
                            FilePath = resolved
                        });
                    }
                }

                // The backing fields were set directly, so each bound property is raised here,
                // including the derived position flags.
                OnPropertyChanged(nameof(ShowFuayeWelcomeText));
                OnPropertyChanged(nameof(FuayeWelcomeTitle));
                OnPropertyChanged(nameof(FuayeWelcomeSubtitle));
                OnPropertyChanged(nameof(ShowFuayeCountdown));
                OnPropertyChanged(nameof(FuayeOverlayPosition));
                OnPropertyChanged(nameof(IsFuayePosCenter));
                OnPropertyChanged(nameof(IsFuayePosTop));
                OnPropertyChanged(nameof(IsFuayePosBottom));
                OnPropertyChanged(nameof(IsFuayePosBottomLeft));
                OnPropertyChanged(nameof(IsFuayePosBottomRight));
                OnPropertyChanged(nameof(FuayeSlideDurationSeconds));
                OnPropertyChanged(nameof(FuayeVideoMuted));

                RefreshFuayePreviewBindings();

                // The foyer projection always starts off after a load, whatever EnabledOnFuaye
                // says.
                _isFuayeProjectionEnabled = false;
                _isFuayeCurrentlyShowingOnStage = false;
                OnPropertyChanged(nameof(IsFuayeProjectionEnabled));
                OnPropertyChanged(nameof(FuayeLiveToggleButtonText));
            }
        }

        public static string ResolveVisualPath(string rawPath, string relativePath, string fileName, string? baseDir)
        {
            // A saved absolute path that still exists wins over every other candidate.
            if (!string.IsNullOrWhiteSpace(rawPath) && File.Exists(rawPath)) return rawPath;

            // 🔍 YAPISAL KALICI KASA ÇÖZÜCÜ
            if (!string.IsNullOrWhiteSpace(baseDir))
            {
                if (!string.IsNullOrWhiteSpace(relativePath))
                {
                    // Forward slashes become the platform separator. For example, baseDir
                    // "C:\show" with "gorseller/a.mp4" gives "C:\show\gorseller\a.mp4".
                    string combined = Path.Combine(baseDir, relativePath.Replace('/', Path.DirectorySeparatorChar));
                    if (File.Exists(combined)) return combined;
                }
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    // Next tried are the "gorseller" subfolder and then the project folder itself,
                    // using just the file name.
                    string inVault = Path.Combine(baseDir, "gorseller", fileName);
                    if (File.Exists(inVault)) return inVault;
                    
                    string fallback = Path.Combine(baseDir, fileName);
                    if (File.Exists(fallback)) return fallback;
                }
            }

            // When no candidate exists, the raw path, or the file name if the path is blank, is
            // passed to the vault lookup. If that yields nothing, the key itself is returned even
            // though no file exists there.
            string lookupKey = string.IsNullOrWhiteSpace(rawPath) ? (fileName ?? string.Empty) : rawPath;
            string? mapped = LordeVio.Projects.ProjectService.TryResolveFromVault(lookupKey, null);
            return string.IsNullOrWhiteSpace(mapped) ? lookupKey : mapped;
        }

        private static string FormatClock(TimeSpan ts)
            => ts.TotalHours >= 1 ? ts.ToString(@"hh\:mm\:ss") : ts.ToString(@"mm\:ss");

        private static void OpenFileInExplorer(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    // The /select argument makes Explorer open the folder with the file
                    // highlighted. Any launch error is swallowed, and missing files are ignored.
                    Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
                }
            }
            catch { }
        }

        public void Dispose()
        {
            if (_disposed) return;
            // The flag is set first, so the background inspection loops stop at their next check.
            _disposed = true;

            // 🎬 Arka plan asenkron sorgulamalarını sonlandır
            try
            {
                // Cancelling ends the pending start-up delay in the auto-heal pass.
                _disposeCts.Cancel();
            }
            catch { }

            // The display-settings handler is removed only while an application instance exists.
            if (Application.Current != null)
            {
                try
                {
                    Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
                }
                catch { }
            }
            // The timer is stopped and released before the stage output closes.
            _monitorTopologyWatchTimer?.Stop(); _monitorTopologyWatchTimer = null;

            CancelPendingDelayedCueVisual();
            StopFuayeRotationTimer();
            CloseStageOutput();
            
            // Each window and host disposal is wrapped separately, so one failure does not leave
            // the others open.
            try { _stageHost?.Dispose(); } catch { }
            _stageHost = null;
            
            try { _miniMonitorWindow?.ClosePermanently(); } catch { }
            _miniMonitorWindow = null;
        }
    }

    /// <summary>
    /// Holds one check-up result card. All properties are init-only and have green "ready" defaults
    /// that a caller overrides for warnings.
    /// </summary>
    public sealed class CheckUpReportItem : ObservableObject
    {
        public string Icon { get; init; } = "✅";
        public string Title { get; init; } = string.Empty;
        public string Detail { get; init; } = string.Empty;
        public string StatusBadge { get; init; } = "HAZIR";
        public string AccentColor { get; init; } = "#30D158";
        public string CardBackground { get; init; } = "#152820";
        public string CardBorder { get; init; } = "#255E42";
        public string ActionButtonText { get; init; } = string.Empty;
        public ICommand? FixActionCommand { get; init; }

        /// <summary>
        /// The action button shows only when both a label and a command are set, so a label alone
        /// stays hidden.
        /// </summary>
        public bool HasActionButton => !string.IsNullOrWhiteSpace(ActionButtonText) && FixActionCommand != null;
    }
}
