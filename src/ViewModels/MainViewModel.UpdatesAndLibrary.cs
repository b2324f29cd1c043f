using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LordeVio.Models;
using LordeVio.Projects;
using LordeVio.Services;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// MainViewModel: software updates, the show-package (games) library and telemetry. The work
    /// itself is done by UpdateService, GamesLibraryService and TelemetryService.
    /// </summary>
    public partial class MainViewModel
    {
        private readonly UpdateService _updateService;
        private UpdateInfo? _availableUpdate;
        private ICommand? _loadGameFromLibraryCommand;

        private bool _isUpdateAvailable;
        private bool _isCheckingUpdate;
        private bool _isDownloadingUpdate;
        private string _updateDownloadStatusText;
        private string _updateBannerButtonText;
        private string _updateInfoVersionText;
        private string _updateInfoMetaText;

        /// <summary>What the offered update changes, one line each (the update modal's list).</summary>
        public ObservableCollection<string> UpdateChangelogItems { get; private set; }

        public bool IsUpdateAvailable { get => _isUpdateAvailable; private set => SetProperty(ref _isUpdateAvailable, value); }
        public bool IsCheckingUpdate { get => _isCheckingUpdate; private set => SetProperty(ref _isCheckingUpdate, value); }
        public bool IsDownloadingUpdate { get => _isDownloadingUpdate; private set => SetProperty(ref _isDownloadingUpdate, value); }
        public string UpdateDownloadStatusText { get => _updateDownloadStatusText; private set => SetProperty(ref _updateDownloadStatusText, value); }
        public string UpdateBannerButtonText { get => _updateBannerButtonText; private set => SetProperty(ref _updateBannerButtonText, value); }
        public string UpdateInfoVersionText { get => _updateInfoVersionText; private set => SetProperty(ref _updateInfoVersionText, value); }
        public string UpdateInfoMetaText { get => _updateInfoMetaText; private set => SetProperty(ref _updateInfoMetaText, value); }

        /// <summary>Loads the package given as the command parameter (a GameLibraryItem of GamesLibrary).</summary>
        public ICommand LoadGameFromLibraryCommand =>
            _loadGameFromLibraryCommand ??= new AsyncRelayCommand(p => LoadGameFromLibraryAsync(p as GameLibraryItem));

        /// <summary>
        /// Asks the update server for a newer version. When there is one, its version, date, size
        /// and changes fill the update modal and IsUpdateAvailable shows the banner. Toasts (up to
        /// date, server unreachable) appear only when the operator asked; the automatic checks at
        /// start and every 15 minutes stay silent.
        /// </summary>
        private async Task CheckForUpdatesInternalAsync(bool showToastIfUpToDate)
        {
            if (IsCheckingUpdate || IsDownloadingUpdate) return;
            IsCheckingUpdate = true;
            bool en = LocalizationService.Instance.IsEnglish;
            string current = UpdateService.GetCurrentVersionString();
            try
            {
                var update = await _updateService.CheckForUpdateAsync();
                _availableUpdate = update;
                IsUpdateAvailable = update != null;
                if (update != null)
                {
                    UpdateChangelogItems.Clear();
                    foreach (var line in update.Changelog) UpdateChangelogItems.Add(line);
                    UpdateInfoVersionText = (en ? "Current Version: v" : "Mevcut Sürüm: v") + current
                        + (en ? "  →  New Version: v" : "  →  Yeni Sürüm: v") + update.Version.Trim().TrimStart('v', 'V');
                    UpdateInfoMetaText = string.Join(" · ", new[] { update.Date, update.SizeFormatted, "stagedesk.example/rejiprogrami/indir/" }
                        .Where(x => !string.IsNullOrWhiteSpace(x)));
                }
                else if (showToastIfUpToDate)
                {
                    ShowToast(en ? $"✔ You are using the latest version (v{current})." : $"✔ En güncel sürümü kullanıyorsunuz (v{current}).", ToastType.Success);
                }
            }
            catch
            {
                if (showToastIfUpToDate) ShowToast("Güncelleme sunucusuna şu an ulaşılamadı.", ToastType.Warning);
            }
            finally
            {
                IsCheckingUpdate = false;
            }
        }

        /// <summary>
        /// Downloads the offered setup into the temporary folder with its progress in the update
        /// modal (which cannot be closed meanwhile), then starts it and closes the program so the
        /// setup can replace it.
        /// </summary>
        private async Task ExecuteAutoUpdateAsync()
        {
            if (IsDownloadingUpdate) return;
            if (_availableUpdate == null)
            {
                await CheckForUpdatesInternalAsync(showToastIfUpToDate: true);
                if (_availableUpdate == null) return;
            }

            bool en = LocalizationService.Instance.IsEnglish;
            string readyText = UpdateDownloadStatusText;
            IsDownloadingUpdate = true;
            try
            {
                var progress = new Progress<int>(p => UpdateDownloadStatusText = en ? $"⬇ Downloading update... {p}%" : $"⬇ Güncelleme indiriliyor... %{p}");
                string setupPath = await _updateService.DownloadSetupAsync(_availableUpdate, progress);
                UpdateDownloadStatusText = en ? "✔ Download complete. Starting the setup..." : "✔ İndirme tamamlandı. Kurulum başlatılıyor...";
                _updateService.StartInstaller(setupPath);
                Application.Current?.Shutdown();
            }
            catch
            {
                UpdateDownloadStatusText = readyText;
                ShowToast("Güncelleme paketi indirilemedi!", ToastType.Error);
            }
            finally
            {
                IsDownloadingUpdate = false;
            }
        }

        /// <summary>The games folder the operator chose, or Documents\GalnoVan Oyunlar when none is set or it is gone.</summary>
        private string GetGamesLibraryFolder()
        {
            string custom = _settingsManager.Current.CustomGamesLibraryFolder;
            return !string.IsNullOrWhiteSpace(custom) && Directory.Exists(custom) ? custom : ProjectService.GetDefaultGamesLibraryFolder();
        }

        /// <summary>
        /// Lists the games library: the cloud catalogue's packages (the studio library syncs with the
        /// same answer), the custom server's when an address and password are given, then the
        /// packages found only in the games folder. A server that does not answer leaves just the
        /// others; ConnectToGamesServerAsync is where server errors are reported.
        /// </summary>
        private async Task RefreshGamesLibraryAsync()
        {
            string folder = GetGamesLibraryFolder();
            var remote = new List<GameLibraryItem>(await StudioLibraryVM.SyncCloudCatalogAsync(folder));
            if (!string.IsNullOrWhiteSpace(CustomServerUrlText) && !string.IsNullOrWhiteSpace(CustomServerPasswordText))
            {
                try { remote.AddRange(await GamesLibraryService.FetchServerListAsync(CustomServerUrlText, CustomServerPasswordText, folder)); }
                catch { }
            }

            GamesLibrary.Clear();
            foreach (var item in GamesLibraryService.ComposeLibrary(remote, GamesLibraryService.ListLocalPackages(folder)))
            {
                GamesLibrary.Add(item);
            }

            // The same texts as the language switch writes, so a switch keeps the meaning.
            if (GamesLibrary.Count > 0)
            {
                int localCount = GamesLibrary.Count(x => x.IsDownloadedLocally);
                ServerConnectionStatusText = LocalizationService.Instance.IsEnglish
                    ? $"📂 Found {localCount} saved show packages in your local Shows folder."
                    : $"📂 Belgelerim\\GalnoVan Oyunlar klasöründe {localCount} kayıtlı oyun paketi bulundu.";
            }
            else
            {
                ServerConnectionStatusText = LocalizationService.Instance.IsEnglish
                    ? "📂 No saved shows found in your local folder yet. Connect to a server URL above to download shows."
                    : "📂 Belgelerim\\GalnoVan Oyunlar klasöründe henüz kayıtlı oyun yok. Üstten bir sunucu adresine bağlanarak oyun indirebilirsiniz.";
            }
        }

        /// <summary>
        /// Connects to the custom show server the operator typed: asks for its list with the
        /// password and, once it answers, saves the address (never the password) and lists the
        /// library with the server's packages.
        /// </summary>
        private async Task ConnectToGamesServerAsync()
        {
            string url = (CustomServerUrlText ?? string.Empty).Trim();
            if (url.Length == 0)
            {
                ShowToast("Lütfen bağlanmak istediğiniz sunucu adresini (URL) girin!", ToastType.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(CustomServerPasswordText))
            {
                ShowToast("🔐 Lütfen sunucu şifresini girin! (Varsayılan: 12345)", ToastType.Warning);
                return;
            }

            List<GameLibraryItem> serverShows;
            try
            {
                serverShows = await GamesLibraryService.FetchServerListAsync(url, CustomServerPasswordText, GetGamesLibraryFolder());
            }
            catch (UnauthorizedAccessException)
            {
                ShowToast("❌ Sunucu bağlantı şifresi hatalı!", ToastType.Error);
                return;
            }
            catch
            {
                ShowToast("Sunucuya bağlanılamadı veya sunucu kurulum dosyaları (list.php / oyunlar.json) eksik!", ToastType.Error);
                return;
            }

            ProjectService.SaveCustomServerUrl(url);
            await RefreshGamesLibraryAsync();
            ShowToast(LocalizationService.Instance.IsEnglish
                ? $"🔗 Connected to the server: {serverShows.Count} show packages listed."
                : $"🔗 Sunucuya bağlanıldı: {serverShows.Count} oyun paketi listelendi.", ToastType.Success);
        }

        private void OnOpenGamesFolderInExplorer()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = GetGamesLibraryFolder(),
                    UseShellExecute = true
                });
            }
            catch { }
        }

        /// <summary>The chosen folder is kept in the settings and the library is listed from it.</summary>
        private async Task OnChangeGamesFolderAsync()
        {
            string? folder = _dialogService.ShowFolderDialog(LocalizationService.Instance.IsEnglish ? "Select the Shows folder" : "Oyunlar klasörünü seçin");
            if (string.IsNullOrWhiteSpace(folder)) return;

            _settingsManager.Current.CustomGamesLibraryFolder = folder;
            _settingsManager.Save();
            ShowToast("📂 Oyunlar klasörü değiştirildi: " + folder, ToastType.Success);
            await RefreshGamesLibraryAsync();
        }

        /// <summary>
        /// Loads a package of the games library as the current project; one that is not in the
        /// games folder yet is downloaded there first. Refused while the stage is locked.
        /// </summary>
        private async Task LoadGameFromLibraryAsync(GameLibraryItem? item)
        {
            if (item == null) return;
            if (IsStageLocked)
            {
                ShowToast("🔒 Sahne kilidi açıkken başka bir oyun yüklenemez!", ToastType.Warning);
                return;
            }

            string path = item.FullPath;
            if (!item.IsDownloadedLocally || !File.Exists(path))
            {
                if (string.IsNullOrWhiteSpace(item.RemoteUrl))
                {
                    ShowToast("Oyun dosyası bulunamadı!", ToastType.Error);
                    return;
                }

                ShowToast($"⬇ '{item.Name}' sunucudan Oyunlar klasörüne indiriliyor...", ToastType.Info);
                try
                {
                    path = await GamesLibraryService.DownloadPackageAsync(item, GetGamesLibraryFolder());
                }
                catch
                {
                    ShowToast($"'{item.Name}' sunucudan indirilemedi! İnternet bağlantınızı kontrol edin.", ToastType.Error);
                    return;
                }
                ShowToast($"✔ '{item.Name}' Oyunlar klasörüne indirildi ve sahneye yükleniyor!", ToastType.Success);
            }
            else
            {
                ShowToast($"🎭 '{item.Name}' sahneye yükleniyor...", ToastType.Info);
            }

            IsGamesModalOpen = false;
            await OpenProjectFileAsync(path);
        }

        /// <summary>Sends a usage signal (startup, heartbeat); a failed one is dropped, as the next heartbeat follows.</summary>
        private async Task SendTelemetrySignalAsync(string eventName)
        {
            await TelemetryService.SendSignalAsync(eventName);
        }
    }
}
