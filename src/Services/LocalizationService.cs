/*
 * Supplies user-facing strings at run time from three in-memory tables (Turkish, English and
 * Russian) through one shared instance, reached by Instance, the static Get and Format helpers, or
 * the indexer used by bindings. At construction the tables are built, the Russian one is then
 * patched from an INI-style text found on disk or embedded in the assembly, and the active code is
 * picked from the Windows UI cultures without raising events. Lookups fall back from Russian to
 * English to Turkish and finally to the key itself. LoadLanguage, also reached through the
 * CurrentLanguageCode setter, normalizes a code, stores it and raises change notifications on the
 * WPF dispatcher so bound text refreshes at once. TranslateRuntimeMessage separately turns Turkish
 * status messages built elsewhere into English, by exact sentence match or by phrase substitution.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace LordeVio.Services
{
    /// <summary>
    /// Uygulama çalışma zamanı dil (çeviri) servisi.
    /// Gömülü Türkçe, İngilizce ve Rusça sözlüklerden çeviri sağlar.
    /// Rusça çeviriler açılışta Languages/ru.ini dosyası (veya gömülü kaynağı) ile ezilebilir.
    /// </summary>
    public sealed class LocalizationService : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The single shared instance. The constructor is private, so every lookup, the static Get
        /// and Format helpers and TranslateRuntimeMessage all read the same tables and the same
        /// current language code. It is created by the type initializer the first time the type is
        /// touched. That first access therefore also builds all three tables and reads the Russian
        /// INI override, and it pays the whole setup cost, including any file or resource access.
        /// </summary>
        public static LocalizationService Instance { get; } = new LocalizationService();

        /// <summary>
        /// Turkish table, the last stop in the GetValue fallback chain: a key found nowhere,
        /// including here, comes back as the key text itself. It is built with an ordinal
        /// case-insensitive comparer, so "topbar.savebutton" and "TopBar.SaveButton" reach the same
        /// entry. It is filled once in the constructor, and nothing in this class writes to it
        /// afterwards.
        /// </summary>
        private readonly Dictionary<string, string> _trDict;
        /// <summary>
        /// English table, consulted for both English and Russian because IsEnglish is also true
        /// while Russian is active. It uses the same case-insensitive comparer as the others, and
        /// the INI override pass never touches it, so its text comes only from the builder below.
        /// </summary>
        private readonly Dictionary<string, string> _enDict;
        /// <summary>
        /// Russian table, consulted first while Russian is active. It holds fewer keys than the
        /// other two. It is the only table that LoadIniOverridesInto writes into, so entries from
        /// the INI text either replace the built values or add keys that the builder never defines.
        /// </summary>
        private readonly Dictionary<string, string> _ruDict;

        /// <summary>
        /// Fixed list of the three language choices offered to the user. The first argument of each
        /// entry is one of "tr", "en" or "ru", exactly the three codes LoadLanguage can store, so a
        /// selection taken from this list passes through normalization unchanged. As an
        /// ObservableCollection it would update bound lists on change, but nothing in this class
        /// adds or removes entries after construction.
        /// </summary>
        public ObservableCollection<LanguagePackItem> AvailableLanguages { get; } = new()
        {
            new LanguagePackItem("tr", "Turkish",  "Türkçe",  "🇹🇷"),
            new LanguagePackItem("en", "English",  "English", "🇬🇧"),
            new LanguagePackItem("ru", "Russian",  "Русский", "🇷🇺")
        };

        /// <summary>
        /// Raised only through RaisePropertyChanged, which the NotifyAll helper inside LoadLanguage
        /// calls. Bindings to CurrentLanguageCode, IsEnglish, IsRussian and the indexer listen
        /// here. They are refreshed only when LoadLanguage runs with notify true.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raised once per notifying language switch, after all PropertyChanged notifications. It
        /// serves code that builds text outside bindings and has to re-read it. It fires on the UI
        /// thread when LoadLanguage was called from another thread, and it does not fire at all
        /// when notify is false or during construction.
        /// </summary>
        public event System.EventHandler? LanguageChanged;

        /// <summary>
        /// Computed from the stored code on every read rather than stored, so it has no change
        /// notification of its own, and NotifyAll raises its name explicitly. The comparison
        /// ignores case, although the constructor and LoadLanguage only ever store lowercase codes.
        /// </summary>
        public bool IsRussian => string.Equals(_currentLanguageCode, "ru", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True for English and also for Russian. GetValue depends on this to fall back from a
        /// missing Russian entry to the English one before Turkish. TranslateRuntimeMessage also
        /// depends on it, which is why Russian users receive English status messages. A check meant
        /// for English alone has to combine IsEnglish with !IsRussian.
        /// </summary>
        public bool IsEnglish => string.Equals(_currentLanguageCode, "en", StringComparison.OrdinalIgnoreCase) || IsRussian;

        /// <summary>
        /// Read-write entry point for the language code, suited to two-way bindings and settings
        /// screens. Reading returns the stored normalized code; writing hands the raw value to
        /// LoadLanguage with notifications on.
        /// </summary>
        public string CurrentLanguageCode
        {
            // After construction the stored value is always "tr", "en" or "ru", because the
            // constructor and LoadLanguage assign nothing else.
            get => _currentLanguageCode;
            set
            {
                // A null, empty or blank value is ignored outright. The setter therefore cannot
                // request auto-detection with an empty string, although LoadLanguage itself would
                // treat blank as auto; passing "auto" does that instead.
                if (string.IsNullOrWhiteSpace(value)) return;
                // The comparison uses the raw incoming value, not its normalized form. Setting
                // "ru-RU" while "ru" is active still counts as a change: it reaches LoadLanguage,
                // stores "ru" again and raises every notification. Setting "auto" never equals a
                // stored code, so it always re-runs detection and notifies.
                if (!string.Equals(_currentLanguageCode, value, StringComparison.OrdinalIgnoreCase))
                {
                    // The bool result is discarded, and LoadLanguage returns true for every input
                    // anyway.
                    LoadLanguage(value);
                }
            }
        }

        /// <summary>
        /// Declared as "tr" but overwritten at the end of the constructor. The static builders and
        /// the INI loader that run before that assignment do not read it.
        /// </summary>
        private string _currentLanguageCode = "tr";

        /// <summary>
        /// Indexer for XAML bindings that pass a key as an indexer path; it gives the same result
        /// as GetValue, including the key itself when nothing is found. WPF refreshes indexer
        /// bindings when it receives an "Item[]" property-change notification, so NotifyAll raises
        /// that name on every notifying switch.
        /// </summary>
        public string this[string key] => GetValue(key);

        /// <summary>
        /// Runs exactly once, from the Instance initializer, so the table building and the file or
        /// resource read below happen once per process.
        /// </summary>
        private LocalizationService()
        {
            // Each builder is a static method that returns a new dictionary. Their order only
            // matters in that the Russian table must exist before the override pass below writes
            // into it.
            _trDict = BuildTurkishDictionary();
            _enDict = BuildEnglishDictionary();
            // Built before the override pass, so INI entries win over the values compiled into the
            // builder.
            _ruDict = BuildRussianDictionary();

            // Disk üzerindeki veya gömülü ru.ini dosyasındaki çevirilerle Rusça sözlüğü ezelim
            LoadIniOverridesInto("ru", _ruDict);

            // Assigned straight to the field instead of through LoadLanguage, so no
            // PropertyChanged or LanguageChanged fires during construction, when no handler can be
            // attached yet. Any language the user chose earlier has to be applied afterwards
            // through LoadLanguage or the setter, and that call also triggers the UI refresh.
            _currentLanguageCode = DetectSystemLanguageCode();
        }

        /// <summary>
        /// Windows bölge ve UI dili üzerinden sistem dilini otomatik algılar.
        /// </summary>
        public static string DetectSystemLanguageCode()
        {
            // Any exception while reading culture information falls through to the catch below,
            // which picks Turkish.
            try
            {
                // CurrentUICulture is the UI culture of the calling thread.
                // TwoLetterISOLanguageName reduces names such as "ru-RU" or "tr-TR" to "ru" or
                // "tr", so region variants do not matter.
                var currentUi = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // InstalledUICulture is the UI culture the operating system was installed with,
                // which can differ from the language the current user has switched Windows to.
                var installedUi = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                // Turkish is tested first, and either culture is enough. With current UI "ru" and
                // installed UI "tr" the result is "tr". With current "en" and installed "ru" it is
                // "ru". Only when neither culture is Turkish or Russian does the method reach
                // "en", so German, French and every other language map to English.
                if (string.Equals(currentUi, "tr", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(installedUi, "tr", StringComparison.OrdinalIgnoreCase))
                {
                    return "tr";
                }
                if (string.Equals(currentUi, "ru", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(installedUi, "ru", StringComparison.OrdinalIgnoreCase))
                {
                    return "ru";
                }
                return "en";
            }
            catch
            {
                // The failure fallback is Turkish rather than English, the same value the field is
                // declared with.
                return "tr";
            }
        }

        /// <summary>
        /// Arayüzde gösterilmek üzere algılanan bilgisayar bölgesi ve dilini özetler.
        /// </summary>
        public static string GetDetectedSystemRegionSummary(bool isEnglish)
        {
            // The whole summary is guarded. If region or culture data cannot be read, the catch
            // returns a fixed sentence without any names.
            try
            {
                // CurrentRegion follows the Windows region setting, which is separate from the UI
                // language used for detection. The summary can therefore show, for example, a
                // Turkish region beside an English UI culture.
                var region = System.Globalization.RegionInfo.CurrentRegion;
                var uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
                // Detection runs again here instead of reading the stored code. The label shows
                // what "auto" would pick right now, not the language currently in use.
                var autoCode = DetectSystemLanguageCode();
                // Only the Turkish label depends on isEnglish; the Russian and English labels are
                // identical in both modes. For example, auto code "tr" gives "Türkçe (TR)" when
                // isEnglish is false and "Turkish (TR)" when it is true, while auto code "de" is
                // impossible and anything not Turkish or Russian shows "English (EN)".
                string autoLabel = autoCode == "tr"
                    ? (isEnglish ? "Turkish (TR)" : "Türkçe (TR)")
                    : (autoCode == "ru" ? "Русский (RU)" : "English (EN)");

                // The caller's argument, not the service's own state, chooses the sentence
                // language. Passing Instance.IsEnglish therefore also gives the English sentence
                // while Russian is active.
                if (isEnglish)
                {
                    // The English sentence uses EnglishName for both the region and the culture,
                    // alongside the two-letter region code.
                    return $"📍 Detected Computer Region & OS Language: {region.EnglishName} ({region.TwoLetterISORegionName}) • {uiCulture.EnglishName}  ➔  Auto: {autoLabel}";
                }
                return $"📍 Algılanan Bilgisayar Bölgesi & Dili: {region.DisplayName} ({region.TwoLetterISORegionName}) • {uiCulture.DisplayName}  ➔  Otomatik: {autoLabel}";
            }
            catch
            {
                // Returned on any exception. The text carries no region or culture name, only a
                // note that auto-detection is active.
                return isEnglish ? "📍 Computer Region & Language Auto-Detection Active" : "📍 Bilgisayar Bölge & Dil Otomatik Algılama Aktif";
            }
        }

        /// <summary>
        /// Statik erişim.
        /// </summary>
        public static string Get(string key) => Instance.GetValue(key);

        /// <summary>
        /// Looks up the template through GetValue, so the same language fallback applies, and then
        /// fills its numbered placeholders. For an unknown key the template is the key itself,
        /// which has no braces and comes back unchanged.
        /// </summary>
        public static string Format(string key, params object[] args)
        {
            string template = Instance.GetValue(key);
            // string.Format throws on malformed braces, on a placeholder index beyond the supplied
            // arguments, or on a null argument array, and the catch then returns the unfilled
            // template. For example, the Turkish "BottomBar.TalkoverNormal" with argument 30 gives
            // "🎙️ KONUŞMA ALTI (%30) [K]". Called with no argument, it returns the text with "{0}"
            // still in it.
            try { return string.Format(template, args); }
            catch { return template; }
        }

        /// <summary>
        /// Resolves a key against the active language with a three-step fallback, returning the
        /// first non-empty value found.
        /// </summary>
        public string GetValue(string key)
        {
            // Null, empty or blank keys give an empty string rather than the key, so a binding
            // with an unset key shows nothing instead of a placeholder.
            if (string.IsNullOrWhiteSpace(key)) return string.Empty;

            // Russian is tried first, and only while Russian is active. An entry whose value is
            // empty counts as missing and falls through exactly like an absent key.
            if (IsRussian && _ruDict.TryGetValue(key, out var ruVal) && !string.IsNullOrEmpty(ruVal))
            {
                return ruVal;
            }
            // Reached for English, and for Russian when the Russian table had nothing usable. For
            // example, with Russian active, "TopBar.ShowTimerStartPauseTooltip" has no Russian
            // entry, so the English "Start / Pause Stage Stopwatch" is returned. The Russian table
            // holds no "Settings." keys, so the settings texts appear in English for Russian
            // users.
            if (IsEnglish && _enDict.TryGetValue(key, out var enVal) && !string.IsNullOrEmpty(enVal))
            {
                return enVal;
            }
            // Turkish is consulted for every language, so a key defined only in the Turkish table
            // shows Turkish text to English and Russian users before the bare key would be
            // returned.
            if (_trDict.TryGetValue(key, out var trVal) && !string.IsNullOrEmpty(trVal))
            {
                return trVal;
            }
            // Hiçbir sözlükte bulunamazsa anahtarın kendisi döner
            return key;
        }

        /// <summary>
        /// Etkin dili (tr, en, ru veya otomatik) ayarlar ve UI'ı anında tazeler.
        /// </summary>
        public bool LoadLanguage(string code, bool notify = true)
        {
            // A local function, so the same notification sequence can either run directly or be
            // queued on the dispatcher as one delegate. It captures no arguments and only raises
            // names, so bindings that refresh when it runs read whatever code is stored at that
            // moment.
            void NotifyAll()
            {
                // These three names are raised even when their values did not change, because
                // IsEnglish and IsRussian are computed and have no setter of their own.
                RaisePropertyChanged(nameof(CurrentLanguageCode));
                RaisePropertyChanged(nameof(IsEnglish));
                RaisePropertyChanged(nameof(IsRussian));
                // "Item[]" is the property name WPF listens for to refresh every binding that goes
                // through an indexer. It is what makes text bound through this[string] switch
                // language.
                RaisePropertyChanged("Item[]");
                // An empty property name tells WPF listeners that every property of the object may
                // have changed, a broad refresh on top of the named ones.
                RaisePropertyChanged(string.Empty);

                // Fired last, after bindings have been notified, so handlers that rebuild text in
                // code see the same state the bindings do.
                LanguageChanged?.Invoke(this, System.EventArgs.Empty);
            }

            string selectedCode;
            // A null, blank or "auto" code (any case, surrounding spaces ignored) means "follow
            // the system". Detection runs again at this point, so a change of Windows display
            // language since start-up is picked up.
            if (string.IsNullOrWhiteSpace(code) || string.Equals(code.Trim(), "auto", StringComparison.OrdinalIgnoreCase))
            {
                selectedCode = DetectSystemLanguageCode();
            }
            else
            {
                // Only the first two letters decide. "TR-tr" and "tr_TR" become "tr", and "ru-RU"
                // and even "russian" become "ru". "turkish", "de" or any other text becomes "en",
                // so unknown codes never fail; they silently select English.
                var normalized = code.Trim().ToLowerInvariant();
                if (normalized.StartsWith("tr", StringComparison.OrdinalIgnoreCase)) selectedCode = "tr";
                else if (normalized.StartsWith("ru", StringComparison.OrdinalIgnoreCase)) selectedCode = "ru";
                else selectedCode = "en";
            }

            // Stored before any notification is raised or queued. GetValue on any thread returns
            // the new language immediately, even while a queued NotifyAll has not run yet.
            _currentLanguageCode = selectedCode;

            // With notify false the code changes silently. Existing bindings keep showing the old
            // text until some later notification, such as the next LoadLanguage call with notify
            // true.
            if (notify)
            {
                // Application.Current is null outside a running WPF application, and then
                // notifications run directly on the calling thread. CheckAccess returns false only
                // when the caller is not on the dispatcher's thread, the one case where the call
                // is queued.
                if (System.Windows.Application.Current?.Dispatcher is not null &&
                    !System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    // BeginInvoke queues NotifyAll and returns at once, so LoadLanguage does not
                    // wait for the UI to refresh. PropertyChanged and LanguageChanged then run on
                    // the UI thread, where WPF bindings expect change notifications.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(NotifyAll));
                }
                else
                {
                    // Already on the UI thread, or no WPF application: all handlers run
                    // synchronously before LoadLanguage returns.
                    NotifyAll();
                }
            }

            // Always true, because every input, including null and unknown codes, maps to one of
            // the three codes.
            return true;
        }

        /// <summary>
        /// Reads translations for one language code from INI-style text and writes them into the
        /// given table, overwriting built-in values and adding new keys. The shown code calls it
        /// only with "ru", so the Turkish and English tables cannot be overridden this way.
        /// </summary>
        private static void LoadIniOverridesInto(string code, Dictionary<string, string> target)
        {
            // Every failure, from file access to parsing, is swallowed by the empty catch. A
            // missing, locked or malformed source leaves the built-in translations in place, and
            // entries already written before an exception stay written.
            try
            {
                string? iniContent = null;
                // The file is looked up in a Languages folder under the AppDomain base directory,
                // next to the application binaries; for "ru" the file name is ru.ini.
                var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", code + ".ini");
                // A file on disk replaces the embedded resource entirely; the two are never
                // merged. A disk file that lacks some keys therefore leaves those keys at their
                // compiled values rather than the resource's values.
                if (File.Exists(filePath))
                {
                    // Read as UTF-8, which Cyrillic text requires; File.ReadAllText also honours a
                    // byte-order mark when one is present.
                    iniContent = File.ReadAllText(filePath, Encoding.UTF8);
                }
                else
                {
                    // The manifest resource name must be exactly "Lang_ru.ini" for "ru".
                    // GetManifestResourceStream returns null when no resource of that name exists,
                    // and the using declaration disposes the stream when this block ends.
                    using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Lang_" + code + ".ini");
                    if (stream is not null)
                    {
                        // The reader wraps the same stream, and both are disposed when the else
                        // block ends, after ReadToEnd has copied the text out.
                        using var reader = new StreamReader(stream, Encoding.UTF8);
                        iniContent = reader.ReadToEnd();
                    }
                }

                // No file, no resource, or only whitespace: the table is left untouched.
                if (string.IsNullOrWhiteSpace(iniContent)) return;

                // Keys that appear before any section header are stored without a prefix.
                var currentSection = string.Empty;
                // Splitting on both CR and LF and dropping empty entries handles Windows, Unix and
                // old Mac line endings alike. The empty piece a CRLF pair produces is removed
                // here, so blank lines never reach the loop.
                var lines = iniContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var rawLine in lines)
                {
                    // Trimmed first, so indentation and trailing spaces affect neither headers,
                    // comments nor keys.
                    var line = rawLine.Trim();
                    // Lines starting with ';' or '#' are comments, but only at the start of the
                    // line. A ';' later in a line stays part of the value.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith(';') || line.StartsWith('#')) continue;

                    // A header needs both brackets after trimming. "[TopBar" without the closing
                    // bracket is treated as an ordinary line, and, having no '=', it is ignored.
                    if (line.StartsWith('[') && line.EndsWith(']'))
                    {
                        // The range strips the first and last characters and the result is
                        // trimmed, so "[ TopBar ]" gives "TopBar". "[]" gives an empty section,
                        // after which keys are stored unprefixed again.
                        currentSection = line[1..^1].Trim();
                        continue;
                    }

                    // Everything under a [Meta] section (matched in any case) is skipped until the
                    // next header, so metadata lines never become translations.
                    if (string.Equals(currentSection, "Meta", StringComparison.OrdinalIgnoreCase)) continue;

                    // Only the first '=' splits the line, so values may themselves contain '='.
                    var eqIdx = line.IndexOf('=');
                    // Index 0 means an empty key and -1 means no '=' at all; both kinds of line
                    // are ignored.
                    if (eqIdx > 0)
                    {
                        var key = line[..eqIdx].Trim();
                        // The two-character sequence backslash-n written in the file becomes a
                        // real line break, which lets multi-line messages fit on one INI line. No
                        // other escape sequence is translated.
                        var val = line[(eqIdx + 1)..].Trim().Replace("\\n", "\n");
                        // Section and key are joined with a dot to match the "Section.Key" naming
                        // of the tables. For example, the line "SaveButton = 💾 X" under [TopBar]
                        // writes the key "TopBar.SaveButton" with the value "💾 X". Key case does
                        // not matter, because the target table uses a case-insensitive comparer.
                        var fullKey = string.IsNullOrEmpty(currentSection) ? key : currentSection + "." + key;
                        // An empty value is skipped, so the INI text cannot blank out a built-in
                        // string; the compiled value survives.
                        if (!string.IsNullOrEmpty(val))
                        {
                            // Indexer assignment replaces an existing entry or adds a new key.
                            // When a key appears twice in the file, the later line wins.
                            target[fullKey] = val;
                        }
                    }
                }
            }
            catch { /* Sessizce geç */ }
        }

        public void ScanAvailableLanguages()
        {
            // AvailableLanguages zaten tr, en, ru olarak hardcoded hazır gelir.
        }

        /// <summary>
        /// Raises the event synchronously on the calling thread. LoadLanguage is the only caller,
        /// and it routes the call to the UI thread when needed.
        /// </summary>
        private void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Builds the Turkish table, the final fallback in GetValue for all three languages.
        /// </summary>
        private static Dictionary<string, string> BuildTurkishDictionary()
        {
            // Indexer-style initializers call the dictionary's setter, so a key listed twice keeps
            // the later value silently instead of throwing. With the case-insensitive comparer,
            // two keys that differ only in letter case collide the same way. Several keys here are
            // aliases with identical text, such as the two stage-lock button pairs, so that either
            // name resolves.
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // === ÜST PANEL & KIRMIZI SES KARTI (TOP BAR) ===
                ["TopBar.AppSubtitle"] = "PROFESYONEL TİYATRO & SAHNE SES OTOMASYONU",
                ["TopBar.ShowLabel"] = "OYUN:",
                ["TopBar.ClockBadge"] = "🕒 SAAT",
                ["TopBar.ShowTimerLabel"] = "⏱ SAHNE SÜRESİ",
                ["TopBar.ShowTimerStartPauseTooltip"] = "Sahne Kronometresini Başlat / Duraklat",
                ["TopBar.ShowTimerResetTooltip"] = "Sahne Kronometresini Sıfırla",
                ["TopBar.SystemClockLabel"] = "Canlı Sistem Saati",
                ["TopBar.StageUnlockedButton"] = "🔓 SAHNE AÇIK",
                ["TopBar.StageLockedButton"] = "🔒 SAHNE KİLİTLİ",
                ["TopBar.StageLockUnlocked"] = "🔓 SAHNE AÇIK",
                ["TopBar.StageLockLocked"] = "🔒 SAHNE KİLİTLİ",
                ["TopBar.StageLockTooltip"] = "Canlı Sahne Kilidi: Açıkken liste/ayar değiştirmeyi ve pencerenin yanlışlıkla kapatılmasını (Alt+F4 / X) engeller",
                ["TopBar.MasterVolumeLabel"] = "ANA SES",
                ["TopBar.MasterMuteButton"] = "🔇 SESSİZ",
                ["TopBar.EffectsLabel"] = "⚡ EFEKT",
                ["TopBar.EffectsHoldCheckbox"] = "🖐 Basılı Tut Çal",
                ["TopBar.ProjectMenuButton"] = "📁 PROJE İŞLEMLERİ",
                ["TopBar.SaveButton"] = "💾 KAYDET",
                ["TopBar.GamesButton"] = "📚 KÜTÜPHANE",
                ["TopBar.GamesTooltip"] = "Kütüphane Merkezi: Bilgisayardaki ve buluttaki oyun paketlerini, hazır tören/tiyatro seslerini ve size özel içerikleri aç",
                ["TopBar.SettingsButton"] = "⚙️ SAHNE AYARLARI",
                ["TopBar.SettingsTooltip"] = "Ses & geçiş süreleri, fuaye anonsları, görünüm/dil, sahne güvenliği ve sistem check-up ayarları",
                ["TopBar.AboutButton"] = "ℹ HAKKINDA",
                ["TopBar.AboutTooltip"] = "GalnoVan Pro Studio sürüm bilgisi, kısayollar ve sistem detayları",
                ["TopBar.UndoTooltip"] = "Son işlemi geri al (Ctrl+Z)",
                ["TopBar.RedoTooltip"] = "Geri alınan işlemi ileri al (Ctrl+Y)",
                ["TopBar.ShortcutsTitle"] = "⌨️ HIZLI SAHNE KISAYOLLARI",
                ["TopBar.ShortcutSpaceDesc"] = "Sıradaki sahne müziğini başlat / duraklat",
                ["TopBar.ShortcutEscDesc"] = "Tüm sahne ve kanal seslerini anında durdur (Shift+ESC: Kurtar)",
                ["TopBar.ShortcutKDesc"] = "Konuşma Altı (oyuncu repliği sırasında müziği yumuşak kısar)",
                ["TopBar.ShortcutFDesc"] = "Sıralı sahne müziğini yavaşça sustur (Fade-Out)",
                ["TopBar.ShortcutF1F9Desc"] = "1'den 9'a kadar olan bağımsız sahne kanallarını oynat / duraklat",
                ["TopBar.Shortcut19Desc"] = "Üst bardaki 1–9 anlık sahne efekt pedlerini tetikle",
                ["TopBar.ShortcutUndoRedoDesc"] = "Çalma listesi işlemlerini Geri Al (Ctrl+Z) / İleri Al (Ctrl+Y)",

                // === PROJE & PAKET MENÜSÜ ===
                ["ProjectMenu.Header"] = "PROJE VE PAKET YÖNETİMİ",
                ["ProjectMenu.NewProject"] = "✨  Yeni Proje Başlat",
                ["ProjectMenu.NewProjectSub"] = "Sahneyi ve listeyi temizleyip yeni oyun açar",
                ["ProjectMenu.OpenProject"] = "📂  Proje Aç (.plato / .json)",
                ["ProjectMenu.SaveProject"] = "💾  Projeyi Kaydet (.plato)",
                ["ProjectMenu.SaveProjectAs"] = "💾  Farklı Kaydet...",
                ["ProjectMenu.SaveProjectSub"] = "Mevcut sahne kurgusunu dosyaya kaydeder",
                ["ProjectMenu.LoadProject"] = "📂  Proje Yükle (.plato)",
                ["ProjectMenu.LoadProjectSub"] = "Kayıtlı bir .plato proje dosyasını açar",
                ["ProjectMenu.BundleFolder"] = "📁  Oyun Klasörünü Paketle (Tüm Seslerle)",
                ["ProjectMenu.ExportZip"] = "📦  Taşınabilir Paket İndir (.ZIP)",
                ["ProjectMenu.ExportZipSub"] = "Tüm müzikleri ve ayarları tek dosyada toplar",
                ["ProjectMenu.ImportZip"] = "📥  Paket Yükle (.ZIP)",
                ["ProjectMenu.ImportZipSub"] = "Paketlenmiş oyunu bilgisayarınıza kurar",
                ["ProjectMenu.RenameTooltip"] = "Oyun / Proje adını değiştir",

                // === ÇALMA LİSTESİ & FUAYE (PLAYLIST) ===
                ["Playlist.TabTitle"] = "🎵 ÇALMA LİSTESİ",
                ["Playlist.FuayeTabTitle"] = "☕ FUAYE",
                ["Playlist.TabStagePlaylist"] = "🎭 ÇALMA LİSTESİ",
                ["Playlist.TabFuaye"] = "☕ FUAYE",
                ["Playlist.TrackCountSuffix"] = "parça",
                ["Playlist.SearchPlaceholder"] = "🔍 Şarkı veya reji notu ara...",
                ["Playlist.PreviewBadge"] = "🎧 ÖN DİNLEME",
                ["Playlist.PreviewPlayingBadge"] = "🎧 ÇALIYOR",
                ["Playlist.SequentialBadge"] = "🎬 SIRALI SAHNE",
                ["Playlist.AddSectionButton"] = "➕ AYRAÇ",
                ["Playlist.AddSectionTooltip"] = "Listeye yeni Perde / Bölüm ayracı ekle",
                ["Playlist.AddFilesTooltip"] = "Çalma listesine ses dosyaları ekle (.mp3, .wav, .flac, .ogg, .m4a)",
                ["Playlist.AddFolderTooltip"] = "Klasör içindeki tüm ses dosyalarını çalma listesine ekle",
                ["Playlist.ClearPlaylistTooltip"] = "Çalma listesindeki tüm parçaları temizle",
                ["Playlist.ColTitleAndNote"] = "PARÇA ADI / SAHNE REPLİĞİ & REJİ NOTU (SPACE = SIRADAKİ)",
                ["Playlist.NextCueBadge"] = "SIRADAKİ [SPACE]",
                ["Playlist.ColDuration"] = "SÜRE",
                ["Playlist.ColActions"] = "İŞLEM",
                ["Playlist.EmptyTitle"] = "Sahne Çalma Listesi Boş",
                ["Playlist.EmptySubtitle"] = "Ses dosyalarını veya klasörleri buraya sürükleyip bırakın ya da üstteki 🎵＋ butonuna tıklayın",
                ["Playlist.EmptyFormats"] = "Desteklenen Formatlar: MP3 • WAV • FLAC • OGG • M4A • AAC",
                ["Playlist.MenuPreview"] = "▶ Oynat / Duraklat (Ön Dinleyici)",
                ["Playlist.MenuEdit"] = "✏ Düzenle (Ad, Reji Notu, Kırpma & Fade)...",
                ["Playlist.MenuDuplicate"] = "📋 Kopyala / Çoğalt (Ctrl+D veya Alt+Sürükle)",
                ["Playlist.MenuPlayOnStage"] = "🎬 Sıralı Sahne Kanalında Başlat",
                ["Playlist.MenuDelete"] = "🗑 Listeden Sil",
                ["Playlist.AddSoundButton"] = "➕ SES EKLE",
                ["Playlist.AddActButton"] = "🗂️ PERDE EKLE",
                ["Playlist.PreviewHeader"] = "🎧 ÖN DİNLEME",
                ["Playlist.PlayPauseTooltip"] = "Ön Dinleme Başlat / Duraklat",
                ["Playlist.StopTooltip"] = "Ön Dinlemeyi Durdur",
                ["Playlist.SafeClickLabel"] = "🛡️ Sahne Koruması: 1-Tık Seçer • 2-Tık Ön Dinler • Sahneye SPACE Verir",
                ["Fuaye.AddStartDividerBtn"] = "🌅＋Başlangıç",
                ["Fuaye.AddStartDividerTooltip"] = "🌅 Fuaye Başlangıç Ayracı Ekle — Oyun öncesi ve perde arası çalacak Fuaye müziklerini gruplar",
                ["Fuaye.AddEndDividerBtn"] = "🌙＋Bitiş",
                ["Fuaye.AddEndDividerTooltip"] = "🌙 Fuaye Bitiş Ayracı Ekle — Final şarkısında 2. kez SPACE'e basıldığında Fuaye müziği doğrudan bu ayracın altındaki ilk şarkıdan Fade-In ile başlar!",

                // === MİKSER KANALLARI (MIXER) ===
                ["Mixer.HeaderTitle"] = "🎛️ SAHNE KANALLARI",
                ["Mixer.Title"] = "🎛️ SAHNE KANALLARI",
                ["Mixer.ChannelOutputLabel"] = "🔊 KANAL ÇIKIŞI:",
                ["Mixer.ChannelOutputTooltip"] = "Sahne kanallarının ve ana yayının gideceği ses kartı / hoparlör çıkışı",
                ["Mixer.RefreshDevicesTooltip"] = "Ses kartı / hoparlör listesini yenile",
                ["Mixer.SinglePlaySlowButton"] = "📉 Tek Çal: Slow Kapat",
                ["Mixer.SlowCloseLabel"] = "Slow Kapat",
                ["Mixer.SlowCloseTooltip"] = "Tek Çal modunda yeni bir kanal başlatıldığında önceki çalan kanalı aniden kesmek yerine yumuşakça (Fade-Out ile) kapatır",
                ["Mixer.MultiPlayOnText"] = "🔀 Çoklu Çal: ON",
                ["Mixer.MultiPlayOffText"] = "🔒 Çoklu Çal: OFF",
                ["Mixer.MultiPlayOn"] = "🔀 Çoklu Çal: AÇIK",
                ["Mixer.MultiPlayOff"] = "🔒 Tek Çal Modu",
                ["Mixer.FadeAllChannelsButton"] = "📉 KANALLARI SUSTUR [SHIFT+F]",
                ["Mixer.MuteChannelsButton"] = "📉 KANALLARI SUSTUR",
                ["Mixer.AddChannelButton"] = "＋ KANAL EKLE",
                ["Mixer.MaxChannelButton"] = "✔ MAKS KANAL",
                ["Mixer.AddChannelTooltip"] = "Sahne mikserine yeni bağımsız kanal ekle (Maksimum 9 kanal)",
                ["Mixer.RemoveChannelButton"] = "－ KANAL ÇIKAR",
                ["Mixer.CleanChannelsButton"] = "🧹 KANALLARI TEMİZLE",
                ["Mixer.CrossfadeDurationLabel"] = "Süre:",
                ["Mixer.StartCrossfadeButton"] = "⇄ GEÇİŞİ BAŞLAT (CROSSFADE)",

                // === MİKSER KANAL TİPLERİ (TOPLU İSİM VE DURUM AYIRIŞTIRMA) ===
                ["Channels.ChannelPrefix"] = "KANAL",
                ["Channels.SequentialChannelName"] = "SIRALI SAHNE KANALI",
                ["Channels.StateStopped"] = "BOŞTA",
                ["Channels.StateCued"] = "HAZIR (CUED)",
                ["Channels.StatePlaying"] = "▶ ÇALIYOR",
                ["Channels.StatePaused"] = "⏸ DURAKLATILDI",
                ["Channels.StateFadingIn"] = "📈 YAVAŞ GİRİYOR",
                ["Channels.StateFadingOut"] = "📉 YAVAŞ SUSUYOR",
                ["Channels.CueButton"] = "ll HAZIRLA",
                ["Channels.FadeInDefault"] = "📈 Yavaş Başlat",
                ["Channels.FadeOutDefault"] = "📉 Yavaş Sustur",
                ["Channels.CueNoteLabel"] = "💬 Reji: ",
                ["Channels.EndingSoonPrefix"] = "⚠️ BİTİYOR: ",
                ["Channels.DropZoneCueTitle"] = "ll HAZIRLA (CUE)",
                ["Channels.DropZoneCueSub"] = "Sessizce kanala yükle",
                ["Channels.DropZonePlayTitle"] = "▶ HEMEN ÇAL",
                ["Channels.DropZonePlaySub"] = "Yükle ve anında başlat",

                // === PLAYER BAR (ALT KONTROL) ===
                ["BottomBar.SelectedTrackBadge"] = "🎯 SIRADAKİ PARÇA",
                ["BottomBar.GoNextButton"] = "▶ SIRADAKİNİ ÇAL",
                ["BottomBar.FadeOutButton"] = "📉 YAVAŞ SUSTUR",
                ["BottomBar.IncludeChannelsLabel"] = "Kanallar Dahil",
                ["BottomBar.StopAllButton"] = "■ TÜMÜNÜ DURDUR",
                ["BottomBar.ClearChannelsTooltip"] = "Tüm kanallardaki parçaları boşalt / temizle",
                ["BottomBar.TalkoverNormal"] = "🎙️ KONUŞMA ALTI (%{0}) [K]",
                ["BottomBar.TalkoverActive"] = "🔊 KONUŞMA ALTI AKTİF (%{0}) [K]",
                ["BottomBar.ResumeStoppedButton"] = "↩ Kurtar",
                ["BottomBar.ResumeStoppedTooltip"] = "Son yapılan işlem hatalı ise geri al",

                // === TRANSPORT (SIRALI SAHNE OYNATICI) ===
                ["Transport.SequentialTitle"] = "🎬 SIRALI SAHNE KANAL (OTOMATİK AKIŞ)",
                ["Transport.GoPlayButton"] = "▶ BAŞLAT [SPACE]",
                ["Transport.GoPauseButton"] = "⏸ DURAKLAT [SPACE]",
                ["Transport.RestartTooltip"] = "Parçayı Baştan Başlat",
                ["Transport.PrevCueTooltip"] = "Önceki Parçaya Geç",
                ["Transport.NextCueTooltip"] = "Sıradaki Parçaya Geç",
                ["Transport.LoopButton"] = "🔁 LOOP",
                ["Transport.FadeOutButton"] = "📉 YAVAŞ SUSTUR [F]",
                ["Transport.IncludeChannelsCheck"] = "Kanallar Dahil",
                ["Transport.StopAllButton"] = "■ TÜMÜNÜ DURDUR [ESC]",
                ["Transport.StopAllTooltip"] = "Sol Tık / ESC: Tüm sesleri anında durdurur • Sağ Tık / Shift+ESC: Son durdurulan sahne müziğini kaldığı saniyeden yumuşak geçişle geri getirir",
                ["Transport.ResumeLastStopMenu"] = "↩ Kaldığı Yerden Kurtar (Shift+ESC)",

                // === SAHNE AYARLARI MODALI (SETTINGS) ===
                ["Settings.ModalTitle"] = "SAHNE AYARLARI & REJİ KONFİGÜRASYONU",
                ["Settings.ModalSubtitle"] = "Kategori bazlı sade ve anlaşılır kontrol merkezi: Ses geçişleri, fuaye anonsları, ekran/dil, güvenlik ve sistem check-up",
                ["Settings.CategoriesHeader"] = "AYAR KATEGORİLERİ",
                ["Settings.TabAudioTitle"] = "Ses & Geçiş Süreleri",
                ["Settings.TabAudioSub"] = "Fade-In/Out, Slow Kapat & Kulaklık",
                ["Settings.TabFuayeTitle"] = "Fuaye & Anonslar",
                ["Settings.TabFuayeSub"] = "Oyun Saati Otomatik Anonslar",
                ["Settings.TabDisplayTitle"] = "Görünüm, Ekran & Dil",
                ["Settings.TabDisplaySub"] = "Ekran Ölçekleme & Arayüz Dili",
                ["Settings.TabSecurityTitle"] = "Sahne Güvenliği",
                ["Settings.TabSecuritySub"] = "Şarj, Bildirim & Kaza Kalkanları",
                ["Settings.TabCheckUpTitle"] = "Sistem Check-Up",
                ["Settings.TabCheckUpSub"] = "Oyun Öncesi Hazırlık Testi",
                ["Settings.CloseSettingsButton"] = "✔ TAMAM / KAPAT",
                ["Settings.AutoSavedFooterNote"] = "💡 Ayarlarınız otomatik olarak kaydedilir ve bir sonraki açılışta hatırlanır.",

                // Ses & Geçiş Süreleri
                ["Settings.AudioSectionTitle"] = "🎚️ SES GEÇİŞ SÜRELERİ & ÖN DİNLEME SES KARTI",
                ["Settings.AudioSectionDesc"] = "Yeni eklenen şarkıların varsayılan Fade-In / Fade-Out sürelerini, Tek Çal modunda diğer kanalın kapanma süresini ve kulaklık ön dinleme çıkışını buradan ayarlayabilirsiniz.",
                ["Settings.DefaultFadeInLabel"] = "🎚️ Varsayılan Yavaş Başlat (Fade-In) Süresi",
                ["Settings.DefaultFadeInDesc"] = "Sıralı sahnede ve kanallarda yeni eklenen parçaların sesi sıfırdan yükselerek başlarken kullanacağı varsayılan süre.",
                ["Settings.DefaultFadeOutLabel"] = "🎚️ Varsayılan Yavaş Sustur (Fade-Out) Süresi",
                ["Settings.DefaultFadeOutDesc"] = "Kanallarda 'Yavaş Sustur', Sıralı Sahnede veya [F] tuşu ile yumuşak susturma yapıldığında kullanılacak varsayılan süre.",
                ["Settings.SlowCloseDurationLabel"] = "⏱️ Slow Kapat Süresi (Tek Çal Modu)",
                ["Settings.SlowCloseDurationDesc"] = "'Çoklu Çal: OFF' ve 'Slow Kapat' seçiliyken, yeni bir kanal başlatıldığında önceki çalan müziğin kaç saniyede azalarak kapanacağını belirler.",
                ["Settings.TalkoverPercentLabel"] = "🎙️ [K] Konuşma Altı Ses Seviyesi",
                ["Settings.TalkoverPercentDesc"] = "Oyuncu diyaloğu başladığında [K] tuşuna basınca aktif müziğin ineceği hedef ses yüzdesi.",
                ["Settings.TalkoverFadeLabel"] = "⏱️ [K] Konuşma Altı Yumuşak Geçiş Süresi",
                ["Settings.PreviewDeviceLabel"] = "🎧 Ön Dinleme (Liste Çıkışı) Ses Kartı / Kulaklık Aygıtı",
                ["Settings.PreviewDeviceDesc"] = "Çalma listesindeki bir parçayı Ön Dinleme (🎧) barında dinlediğinizde sesin gideceği kulaklık veya ikinci ses kartı. Sahne kanallarından bağımsızdır.",

                // Fuaye & Otomatik Anonsları
                ["Settings.FuayeSectionTitle"] = "☕ FUAYE MÜZİĞİ & 📢 OTOMATİK ANONS SİSTEMİ",
                ["Settings.FuayeSectionDesc"] = "Fuaye ses seviyesi (%40 varsayılan) ve oyun başlama saatine göre otomatik fona çekmeli (%10) anons ayarları",
                ["Settings.FuayeSectionSubtitle"] = "Fuaye ses seviyesi (%40 varsayılan) ve oyun başlama saatine göre otomatik fona çekmeli (%10) anons ayarları",
                ["Settings.OpenFuayeFolderBtn"] = "☕ Fuaye Klasörünü Aç",
                ["Settings.OpenAnonsFolderBtn"] = "📂 Anons Klasörünü Aç",
                ["Settings.OpenAnnouncementsFolderBtn"] = "📂 Anons Klasörünü Aç",
                ["Settings.DefaultFuayeVolTitle"] = "🔊  Varsayılan Fuaye Müziği Ses Seviyesi",
                ["Settings.DefaultFuayeVolumeTitle"] = "🔊  Varsayılan Fuaye Müziği Ses Seviyesi",
                ["Settings.DefaultFuayeVolDesc"] = "Anons girdiğinde Fuaye müziği 2 sn fade-out ile otomatik %10'a düşer, anons %100 sesle yapılır ve bitince 2 sn fade-in ile bu seviyeye döner.",
                ["Settings.DefaultFuayeVolumeDesc"] = "Anons girdiğinde Fuaye müziği 2 sn fade-out ile otomatik %10'a düşer, anons %100 sesle yapılır ve bitince 2 sn fade-in ile bu seviyeye döner.",
                ["Settings.AutoAnnounceToggleTitle"] = "📢  Oyun Saati Otomatik Anonslarını Aç / Aktif Et",
                ["Settings.AnonsSlotsHeader"] = "⏰ ANONS SÜRELERİ VE SES DOSYALARI (İşaretli dakikalarda otomatik anons yapılır)",
                ["Settings.AnnouncementSlotsHeader"] = "⏰ ANONS SÜRELERİ VE SES DOSYALARI (İşaretli dakikalarda otomatik anons yapılır)",
                ["Settings.LoadAnonsSoundBtn"] = "📂 Ses Yükle",
                ["Settings.LoadAudioBtn"] = "📂 Ses Yükle",

                // Görünüm / Ekran / Dil
                ["Settings.DisplaySectionTitle"] = "🖥️ GÖRÜNÜM, EKRAN ÖLÇEKLEME & DİL AYARLARI",
                ["Settings.DisplaySectionDesc"] = "Küçük ekranlı notebook'larda tüm menülerin ekrana tam sığmasını sağlayabilir ve uygulama arayüz dilini değiştirebilirsiniz.",
                ["Settings.LanguageCardTitle"] = "🌐 Uygulama Dili / Language",
                ["Settings.LanguageCardDesc"] = "Uygulama arayüz dilini seçin. Seçtiğiniz dil programı kapatıp açmaya gerek kalmadan anında uygulanır.",
                ["Settings.ActiveScaleLabel"] = "🔍 Arayüz Ölçeği",
                ["Settings.QuickScaleSub"] = "Hızlı Ölçek Seçimi (Seçili ölçek etrafındaki renkli çerçeve ile gösterilir, tıkladığınızda anında uygulanır):",
                ["Settings.ScaleAutoButton"] = "✨ Otomatik (Önerilen)",
                ["Settings.Scale75Button"] = "%75 (Çok Küçük Notebook)",
                ["Settings.Scale80Button"] = "%80 (1366x768 Notebook)",
                ["Settings.Scale85Button"] = "%85 (14\"-15.6\" Laptop)",
                ["Settings.Scale90Button"] = "%90 (Kompakt Görünüm)",
                ["Settings.Scale95Button"] = "%95",
                ["Settings.Scale100Button"] = "%100 (Standart Masaüstü)",
                ["Settings.Scale110Button"] = "%110 (Büyük Monitör)",
                ["Settings.ScaleTip"] = "💡 İpucu: 'Otomatik' seçiliyken program ekranınızın çalışma alanını algılar; masaüstü büyük monitörlerde %100 orijinal boyutta, küçük notebook ekranlarında ise tüm butonlar ekrana tam sığacak şekilde otomatik küçültülmüş açılır.",

                // Sahne Güvenliği & Koruma
                ["Settings.SecuritySectionTitle"] = "🛡️ SAHNE GÜVENLİĞİ & KORUMA AYARLARI",
                ["Settings.UnpluggedWarnTitle"] = "🔌  Prizde olmayınca ana ekranda uyarı ver (Laptop Şarj Koruması)",
                ["Settings.PowerPlugWarningTitle"] = "🔌  Prizde olmayınca ana ekranda uyarı ver (Laptop Şarj Koruması)",
                ["Settings.UnpluggedWarnDesc"] = "Açık olduğunda; bilgisayar şarja (prize) takılı değilse veya oyun esnasında adaptör prizden çıkarsa ana ekranda yanıp sönen, üstündeki ufak ✕ ile kapatılabilen uyarı balonu gösterir.",
                ["Settings.PowerPlugWarningDesc"] = "Açık olduğunda; bilgisayar şarja (prize) takılı değilse veya oyun esnasında adaptör prizden çıkarsa ana ekranda yanıp sönen, üstündeki ufak ✕ ile kapatılabilen uyarı balonu gösterir.",
                ["Settings.MuteOtherAppsTitle"] = "🔇  Diğer programların ve bildirimlerin sesini sustur (Sadece GalnoVan çalsın)",
                ["Settings.MuteAllAppsRadio"] = "Tüm diğer programları sustur (WhatsApp, Tarayıcılar, Spotify, Windows Uyarı Sesleri vb.)",
                ["Settings.MuteAllAppsOption"] = "Tüm diğer programları sustur (WhatsApp, Tarayıcılar, Spotify, Windows Uyarı Sesleri vb.)",
                ["Settings.MuteSystemOnlyRadio"] = "Sadece Windows sistem bildirim / uyarı seslerini sustur",
                ["Settings.MuteSystemSoundsOnlyOption"] = "Sadece Windows sistem bildirim / uyarı seslerini sustur",
                ["Settings.ExcludeYouTubeCheck"] = "▶  Tarayıcıda YouTube açıkken tarayıcı sesini hariç tut (YouTube müziğini susturma)",
                ["Settings.ExcludeYouTubeOption"] = "▶  Tarayıcıda YouTube açıkken tarayıcı sesini hariç tut (YouTube müziğini susturma)",
                ["Settings.MuteOtherAppsDesc"] = "Oyun esnasında arkada açık unutulan WhatsApp Web veya Windows bildirim seslerinin salondaki hoparlörlere gitmesini bloke eder. Program kapatıldığında tüm sesler otomatik eski haline döner.",
                ["Settings.ResetAppAudioLocksBtn"] = "🔊 Tüm Uygulama ve Sistem Ses Kilitlerini Şimdi Aç (Sıfırla)",
                ["Settings.ResetAudioSessionsBtn"] = "🔊 Tüm Uygulama ve Sistem Ses Kilitlerini Şimdi Aç (Sıfırla)",
                ["Settings.PreventSleepTitle"] = "🌙  Bilgisayarın Uykuya Geçmesini ve Ekran Kapatmasını Engelle",
                ["Settings.DoublePressTitle"] = "🚦  Çift Basım (Titreyen El) Koruması (1.5 Saniye)",
                ["Settings.DoublePressProtectionTitle"] = "🚦  Çift Basım (Titreyen El) Koruması (1.5 Saniye)",
                ["Settings.BackgroundHotkeysTitle"] = "🛡️  Odak Kaybı (Alt+Tab) Kalkanı — Arka Planda Kısayol Çalıştır",
                ["Settings.BackgroundHotkeysDesc"] = "Oyun sırasında yanlışlıkla masaüstüne veya başka pencereye tıklansa bile SPACE, K, F, ESC, F1-F9 ve 1-9 tuşları kesintisiz çalışmaya devam eder.",
                ["Settings.AlwaysOnTopTitle"] = "📌  Pencereyi Her Zaman Üstte Tut (Always on Top)",
                ["Settings.AlwaysOnTopDesc"] = "Açık olduğunda; GalnoVan Pro Studio penceresi diğer tüm pencerelerin üzerinde sabit kalır, sahne sırasında arkaya düşmez.",
                ["Settings.AutoVaultTitle"] = "🗄️  Güvenli Kasa (USB Çıkması & Silinen Dosya Koruması)",
                ["Settings.AutoVaultDesc"] = "Listeye eklenen ses dosyalarını otomatik olarak yerel Güvenli Kasa klasörüne yedekler; USB bellek çıkarılsa veya masaüstündeki dosya silinse bile sahnede kesintisiz çalar.",
                ["Settings.OpenVaultFolderBtn"] = "📂 Güvenli Kasa Klasörünü Aç",
                ["Settings.TimeMachineTitle"] = "⏮️  Zaman Makinesi (Anlık Yedekleme & Kesinti Kurtarma)",
                ["Settings.TimeMachineDesc"] = "Provada ve oyunda yapılan her değişikliği, aktif perdeyi ve sıradaki şarkıyı anlık yedekler; elektrik kesilse bile açılışta kaldığı yerden devam eder.",
                ["Settings.QuickRecoveryTitle"] = "↩  Anlık Hata Kurtarma Butonu (\"↩ Kurtar\")",
                ["Settings.QuickRecoveryDesc"] = "ESC (Tümünü Durdur), kanal/liste temizleme, yanlışlıkla parça/kanal silme veya program çalarken kapanma durumlarında alt barda \"↩ Kurtar\" butonu çıkar. Seçilen süre içinde tıklanmazsa otomatik kaybolur.",
                ["Settings.QuickRecoveryDurationLabel"] = "⏱️ Butonun Ekranda Kalma Süresi (Varsayılan: 5 sn):",
                ["Settings.QuickRecoverySec5"] = "5 sn",
                ["Settings.QuickRecoverySec10"] = "10 sn",
                ["Settings.QuickRecoverySec15"] = "15 sn",
                ["Settings.QuickRecoverySec20"] = "20 sn",

                // Sistem Check-Up (Ayarlar içindeki kapakta)
                ["Settings.CheckUpSectionTitle"] = "🩺 OYUN ÖNCESİ SİSTEM CHECK-UP",
                ["Settings.RunCheckUpBtn"] = "🔍 CHECK-UP BAŞLAT (SİSTEMİ KONTROL ET)",

                // === FUAYE EKRANI ===
                ["Fuaye.VolLabel"] = "🔊 Fuaye:",
                ["Fuaye.ShowStartTimeLabel"] = "⏰ OYUN BAŞLAMA SAATİ:",
                ["Fuaye.ColTracksHeader"] = "☕ FUAYE MÜZİKLERİ (BİRİ BİTİNCE SIRADAKİNE OTOMATİK GEÇER)",
                ["Fuaye.NowPlayingBadge"] = "🎶 ŞU AN ÇALIYOR",
                ["Fuaye.EmptyTitle"] = "Fuaye müziklerini buraya sürükleyin",
                ["Fuaye.EmptySub1"] = "Şarkılardan biri bittiğinde durmaz; otomatik olarak sıradaki şarkıya geçer.",
                ["Fuaye.EmptySub2"] = "Oyun saati sıfırlandığında Fuaye müziği kapanır ve Sahne Çalma Listesi otomatik açılır!",

                // Proje Menü Ek Öğeleri
                ["ProjectMenu.OpenFolderProject"] = "📁  Klasörden Proje Aç (sesler/)",
                ["ProjectMenu.PortableSection"] = "TAŞINABİLİR PAKETLEME",

                // Efekt Menüsü (Mixer Kanalları)
                ["Effects.MenuSelectCustom"] = "🎵 Özel Ses Dosyası Seç (.wav / .mp3)...",
                ["Effects.MenuResetDefault"] = "↺ Varsayılan Efekte Sıfırla",
                ["Effects.MenuOpenFolder"] = "📂 Efektler Klasörünü Aç",

                // === ORTAK MODAL BUTONLARI ===
                ["Modals.CancelBtn"] = "İPTAL",
                ["Modals.SaveBtn"] = "✔ KAYDET",
                ["Modals.CloseBtn"] = "KAPAT",
                ["Modals.RenameTitle"] = "✏ PROJE ADINI DEĞİŞTİR",

                // === PARÇA DÜZENLEME (TRACK EDIT) ===
                ["TrackEdit.LabelTitle"] = "BAŞLIK / İSİM:",
                ["TrackEdit.LabelNote"] = "SAHNE REPLİĞİ / REJİ NOTU (Çok satırlı yazabilirsiniz — Örn: '1. Kapı kapanınca gir'):",
                ["TrackEdit.TrimHeader"] = "✂ BAŞLANGIÇ VE BİTİŞ SÜRESİ (dk:sn veya saniye — Örn: 00:12 / 01:45)",
                ["TrackEdit.ResetTrimBtn"] = "↺ Süreleri Sıfırla",
                ["TrackEdit.StartTimeLabel"] = "▶ BAŞLANGIÇ SÜRESİ (Örn: 00:05):",
                ["TrackEdit.EndTimeLabel"] = "⏹ BİTİŞ SÜRESİ (Boş = Sonuna Kadar):",
                ["TrackEdit.CustomFadeHeader"] = "📈 PARÇA BAŞINA ÖZEL FADE-IN (YAVAŞ BAŞLAT) & FADE-OUT (YAVAŞ SUSTUR) SÜRESİ",
                ["TrackEdit.FadeInLabel"] = "📈 Giriş (Fade-In) Süresi (sn):",
                ["TrackEdit.FadeOutLabel"] = "📉 Çıkış (Fade-Out) Süresi (sn):",
                ["TrackEdit.AutoFadeInCheck"] = "📈 Bu parçayı başlatırken (▶ veya SPACE ile) otomatik olarak Yavaş Başlat (Fade-In) ile gir",
                ["TrackEdit.CustomHotkeyLabel"] = "ÖZEL KISAYOL TUŞU (İsteğe bağlı, Örn: Q, W, E, A, S, D):",

                // === OYUN MODÜLÜ (GAMES LIBRARY) ===
                ["Games.ModalHeader"] = "📚 KÜTÜPHANE MERKEZİ (OYUNLAR & HAZIR SES PAKETLERİ)",
                ["Games.LoadingText"] = "🔄 Kütüphane senkronize ediliyor...",
                ["Games.LocalFolderLabel"] = "📂 YEREL KÜTÜPHANE KLASÖRÜ:",
                ["Games.OpenFolderBtn"] = "📂 KLASÖRÜ AÇ",
                ["Games.ChangeFolderBtn"] = "⚙ KLASÖR DEĞİŞTİR",
                ["Games.ServerAddressLabel"] = "🌐 ÖZEL SUNUCU:",
                ["Games.ServerUrlPlaceholder"] = "siteadi.com/sunucu/kutuphane/",
                ["Games.PasswordLabel"] = "🔑 ŞİFRE:",
                ["Games.PasswordPlaceholder"] = "Şifre...",
                ["Games.ConnectBtn"] = "🔗 ÖZEL SUNUCUYA BAĞLAN",
                ["Games.DisconnectBtn"] = "🔌 SIFIRLA",
                ["Games.ServerHelpNote"] = "💡 stagecloud.example Bulut Kütüphanesi ve Cihaz Kodunuza özel içerikler otomatik yüklenir. Harici sunucu rehberi:",
                ["Games.ServerDocsBtn"] = "📘 SUNUCU KURULUM DÖKÜMANI (.ZIP)",
                ["Games.RefreshLocalBtn"] = "🔄 KÜTÜPHANEYİ YENİLE",

                // === ANA SAHNE ONAY MODALI (CLEAR CHANNELS MODAL) ===
                ["ClearModal.Title"] = "⚡ TÜM KANALLARI TEMİZLE — EMİN MİSİNİZ?",
                ["ClearModal.Body"] = "Sahnedeki tüm kanallarda çalan sesler anında kesilecek ve kanallara yüklenmiş olan parçalar boşaltılacaktır. (Çalma listeniz silinmez.)",
                ["ClearModal.Tip"] = "İpucu: Sadece çalan sesleri durdurup kanallardaki parçaları HAZIR bırakmak istiyorsanız '■ TÜMÜNÜ DURDUR' butonunu kullanabilirsiniz.",
                ["ClearModal.CancelBtn"] = "VAZGEÇ [ESC]",
                ["ClearModal.ConfirmBtn"] = "⚡ EVET, KANALLARI TEMİZLE [ENTER]",

                // === YAZILIM GÜNCELLEME MODALI (UPDATE MODAL) ===
                ["UpdateModal.Title"] = "🚀 LORDEVIO — YAZILIM GÜNCELLEME MERKEZİ",
                ["UpdateModal.CheckingText"] = "🔄 Kontrol ediliyor...",
                ["UpdateModal.WhatsNewHeader"] = "📋 BU SÜRÜMDEKİ YENİLİKLER VE GÜNCELLEMELER:",
                ["UpdateModal.CheckAgainBtn"] = "🔄 TEKRAR KONTROL ET",
                ["UpdateModal.OpenWebBtn"] = "🌐 İNDİRME SAYFASI",
                ["UpdateModal.StartUpdateBtn"] = "🚀 OTOMATİK İNDİR VE ŞİMDİ GÜNCELLE",

                // === HAKKINDA MODALI (ABOUT MODAL) ===
                ["AboutModal.Subtitle"] = "PROFESYONEL TİYATRO & SAHNE SES SİSTEMİ",
                ["AboutModal.CurrentVerLabel"] = "✔ MEVCUT SÜRÜM:",
                ["AboutModal.UpToDateBadge"] = "GÜNCEL",
                ["AboutModal.WebLabel"] = "🌐 Web / Yapım:",
                ["AboutModal.DeveloperLabel"] = "👨‍💻 Kodlayan:",
                ["AboutModal.EmailLabel"] = "✉️ E-Posta:",
                ["AboutModal.PhoneLabel"] = "✉️ E-Posta:",
                ["AboutModal.DigitalSolutions"] = "Dijital Sahne & Yazılım Çözümleri",
                ["AboutModal.CheckUpdateBtn"] = "🔄 GÜNCELLEMELERİ KONTROL ET",

                // === KODDAN GELEN ÇALIŞMA ZAMANI MESAJLARI & TOAST UYARILARI (RUNTIME MESSAGES) ===
                ["Messages.StageLockedCloseBlocked"] = "🔒 CANLI SAHNE KİLİDİ AÇIK!\n\nGösteri devam ederken programın yanlışlıkla kapatılması (Alt+F4 veya X) engellendi.\n\nProgramı kapatmak için önce üst bardaki '🔒 SAHNE KİLİTLİ' butonuna tıklayarak kilidi açın.",
                ["Messages.StageLockedCloseTitle"] = "Canlı Sahne Koruması — Kapatma Engellendi",
                ["Messages.CorruptFileDetected"] = "⚠️ '{0}' dosyası bozuk veya 0 saniye uzunluğunda olduğu için listeye eklenemedi.",
                
                // Sağ Tık Bağlam Menüsü & Akustik Spice-Up
                ["Playlist.MenuAcousticFilter"] = "🎭 Hızlı Akustik Filtre",
                ["Playlist.MenuFilterNone"] = "🔊 Normal (Filtre Yok)",
                ["Playlist.MenuFilterMuffled"] = "🚪 Kapı Arkası / Yan Oda (Boğuk)",
                ["Playlist.MenuFilterPhone"] = "📞 Telefon / Telsiz Sesi",
                ["Playlist.MenuFilterRadio"] = "📻 Eski Radyo / Gramofon",
                ["Playlist.MenuFilterReverb"] = "🕳️ İç Ses / Mağara Yankısı",
                ["Playlist.MenuPanDirection"] = "🔊 Hoparlör Yönü (Pan)",
                ["Playlist.MenuPanLeft"] = "◀ %100 Sol Hoparlör (L)",
                ["Playlist.MenuPanCenter"] = "⦿ Merkez (C - Varsayılan)",
                ["Playlist.MenuPanRight"] = "▶ %100 Sağ Hoparlör (R)",
                ["Playlist.MenuNormalizeTrack"] = "⚖️ Ses Seviyesini Eşitle (Normalize)",
                ["Playlist.MenuNormalizeAll"] = "⚖️ Tüm Listedeki Sesleri Eşitle (Normalize)",
                ["Playlist.MenuAutoTrimSilence"] = "⚡ Baştaki/Sondaki Boşluğu Otomatik Kırp",
                ["Playlist.ActiveFeaturesHeader"] = "🎛️ AKTİF PARÇA ÖZELLİKLERİ",

                // Parça Düzenle Modalındaki Çoklu Çıkış ve Akustik Bölümleri
                ["TrackEdit.Tab1Title"] = "📝 1. TEMEL & ZAMANLAMA",
                ["TrackEdit.Tab2Title"] = "🎛️ 2. SES & AKUSTİK",
                ["TrackEdit.AutoTrimBtn"] = "⚡ Boşluğu Kırp",
                ["TrackEdit.PanHeader"] = "🔊 1. HOPARLÖR YÖNÜ (SAHNE PAN: SOL / MERKEZ / SAĞ)",
                ["TrackEdit.PanLeftBtn"] = "◀ %100 Sol (L)",
                ["TrackEdit.PanCenterBtn"] = "⦿ Merkez (C)",
                ["TrackEdit.PanRightBtn"] = "%100 Sağ (R) ▶",
                ["TrackEdit.OutputBusHeader"] = "📻 2. ÇIKIŞ KANAL ROTASI (SAHNE İÇİ / 3. BAĞIMSIZ ÇIKIŞ)",
                ["TrackEdit.Bus0Btn"] = "🔊 Ana Sahne Hoparlörü",
                ["TrackEdit.Bus1Btn"] = "📻 3. Bağımsız Çıkış (Sahne İçi)",
                ["TrackEdit.Bus2Btn"] = "🔊+📻 Her İkisinden Çal",
                ["TrackEdit.FilterHeader"] = "🎭 3. TİYATRO AKUSTİK MEKÂN FİLTRESİ (CANLI DSP)",
                ["TrackEdit.FilterNoneBtn"] = "🔊 Normal (Filtre Yok)",
                ["TrackEdit.FilterMuffledBtn"] = "🚪 Kapı Arkası / Yan Oda",
                ["TrackEdit.FilterPhoneBtn"] = "📞 Telefon / Telsiz Sesi",
                ["TrackEdit.FilterRadioBtn"] = "📻 Eski Radyo / Gramofon",
                ["TrackEdit.FilterReverbBtn"] = "🕳️ İç Ses / Mağara Yankısı",
                ["TrackEdit.SpeedHeader"] = "🏃 4. OYNATMA HIZI & TEMPO",
                ["TrackEdit.LufsHeader"] = "⚖️ 5. SES SEVİYESİ DENGELEME",
                ["TrackEdit.NormalizeBtn"] = "⚖️ Ses Seviyesini Otomatik Eşitle",
                ["TrackEdit.VinylBrakeCheck"] = "💿 Plak Freni (Vinyl Brake): Bu şarkıyı durdururken bozuk plak / kaset sarar gibi yavaşlayarak durdur",
                ["TrackEdit.ResetTimingBtn"] = "↺ Temel & Zamanlama Ayarlarını Varsayılana Sıfırla",
                ["TrackEdit.ResetAudioAcousticBtn"] = "↺ Tüm Ses & Akustik Ayarlarını Varsayılana Sıfırla",

                // Parçayı İkiye Bölme (Song Splitter)
                ["TrackEdit.TrimHeaderShort"] = "✂️ BAŞLANGIÇ VE BİTİŞ SÜRESİ (dk:sn)",
                ["TrackEdit.SplitHeader"] = "✂️ Parçayı İkiye Böl (1. Bölüm & 2. Bölüm)",
                ["TrackEdit.SplitSub"] = "Bölünecek süreyi girin (Örn: 00:45) ve İkiye Böl'e tıklayın:",
                ["TrackEdit.SplitBtn"] = "✂️ Bu Süreden İkiye Böl",

                // Zincir, Döngü & Final
                ["TrackEdit.ChainLoopFinaleHeader"] = "⛓️ OTOMATİK ZİNCİR, 🔁 KÖPRÜ DÖNGÜSÜ (VAMP) VE 👏 FİNAL",
                ["TrackEdit.ResetLoopBtn"] = "Döngüyü Sıfırla",
                ["TrackEdit.AutoFollowCheck"] = "⛓️ Bitişte Sıradakini Otomatik Çal",
                ["TrackEdit.CrossfadeCheck"] = "🌊 Fade-In / Fade-Out ile Geçiş Yap",
                ["TrackEdit.FinaleCheck"] = "👏 Final Şarkısı Yap",
                ["TrackEdit.LoopStartLabel"] = "🔁 Köprü Döngü Başlangıcı (00:15)",
                ["TrackEdit.LoopEndLabel"] = "🔁 Köprü Döngü Bitişi (00:45)",
                ["TrackEdit.ChainDelayLabel"] = "Zincir Bekleme (sn)",

                // Yan eklenen yeni etiketler
                ["Playlist.ReleaseBridgeLoopBtn"] = "⏭ Döngüden Çık (Outro)",
                ["Playlist.FinaleBadge"] = "[FİNAL ŞARKISI]",
                ["Settings.VinylBrakeLabel"] = "💿 Plak Freni (Vinyl Brake) Durdurma Süresi",
                ["Settings.VinylBrakeDesc"] = "Kanallarda durdur (■) butonuna sağ tıklandığında veya Plak Freni açık bir şarkı durdurulduğunda sesin kaç saniyede plak gibi yavaşlayarak duracağını belirler (Varsayılan: 1 sn).",
                ["Settings.AuxDeviceLabel"] = "📻 3. Bağımsız Sahne İçi Hoparlör Çıkışı (Aux / Stage Prop)",
                ["Settings.AuxDeviceDesc"] = "Parça düzenleme ekranından '3. Bağımsız Çıkış' seçilen seslerin (sahne üstündeki radyo, telefon, kulis hoparlörü vb.) gideceği üçüncü ses kartı veya Bluetooth hoparlör.",
                ["Settings.AuxCardTitle"] = "📻 3. Çıkış (Sahne İçi Hoparlör / Dekor İçi Efekt Çıkışı)",
                ["Settings.AuxCardDesc"] = "Parça Düzenle -> Ses & Akustik sekmesinde '3. Çıkış' seçilen telefon zili, radyo veya kapı zili seslerinin gönderileceği bağımsız Bluetooth/USB hoparlörü seçin.",

                // Master EQ
                ["Settings.MasterEqTitle"] = "🎚️ SALON AKUSTİĞİ MASTER 3-BANT EŞİTLEYİCİ (EQ)",
                ["Settings.MasterEqDesc"] = "Gittiğiniz tiyatro salonunun akustiğine göre ana sahne çıkışının Bas, Orta (Vokal) ve Tiz dengesini tek tıkla ayarlayın.",
                ["Settings.MasterEqCardTitle"] = "🎚️ Salon Akustiği Kurtarıcı — Master 3-Bant EQ (Bas / Mid / Tiz)",
                ["Settings.MasterEqCardDesc"] = "Turnede uğultulu salonlarda basları tek tıkla kısın veya repliklerin anlaşılırlığı için orta/tiz frekansları parlatın.",
                ["Settings.MasterEqPresetFlat"] = "⚖️ Dengeli (0 dB Flat)",
                ["Settings.MasterEqPresetAntiBoomy"] = "🏢 Uğultulu Salon (Bas Kes -6 dB)",
                ["Settings.MasterEqPresetVocal"] = "🗣️ Net Replik / Vokal (+3.5 dB Mid)",
                ["Settings.MasterEqLowLabel"] = "BAS (110 Hz)",
                ["Settings.MasterEqMidLabel"] = "MİD / VOKAL (1.2 kHz)",
                ["Settings.MasterEqHighLabel"] = "TİZ / PARLAKLIK (6.5 kHz)",

                // Otomatik Boşluk Kırpma & Doğal Çeşitleme Ayarları
                ["Settings.AutoTrimOnAddTitle"] = "⚡ Yeni Eklenen Seslerde Baştaki/Sondaki Boşluğu Otomatik Kırp",
                ["Settings.AutoTrimCardTitle"] = "⚡ Yeni Eklenen Seslerde Baştaki/Sondaki Boşluğu Otomatik Kırp",
                ["Settings.AutoTrimCardDesc"] = "Açık olduğunda çalma listesine yeni eklenen ses dosyalarının başındaki ölü sessizlik (-44 dB altı) otomatik algılanıp kırpılır; GO tuşuna basıldığı salisede ses gecikmesiz girer.",
                ["Settings.AntiRoboticTitle"] = "🎲 1–9 Efektlerde Doğal Çeşitleme (Anti-Robotic Micro-Pitch)",
                ["Settings.AntiRoboticCardTitle"] = "🎲 1–9 Hazır Efektlerde Doğal Çeşitleme (Anti-Robotic)",
                ["Settings.AntiRoboticCardDesc"] = "Kapı tıklaması, silah veya alkış gibi 1–9 efekt tuşlarına üst üste basıldığında sese mikroskobik ton/seviye farkı katarak makineli tüfek gibi yapay duyulmasını önler.",

                // Sistem Check-Up
                ["TopBar.CheckUpButton"] = "🩺 CHECK-UP",
                ["TopBar.CheckUpTooltip"] = "Sahne öncesi 7 aşamalı sistem, dosya, ses kartı ve kanal kontrolünü başlat",
                
                // Yeni Eklenen Kullanıcı Kriterleri UI/UX Etiketleri
                ["Settings.FadeIncludeChannelsTitle"] = "Yavaş Sustur [F] Kanalları da Dahil Etsin",
                ["Settings.FadeIncludeChannelsDesc"] = "Kapalıyken [F] sadece Sıralı Sahneyi susturur; kanalları susturmak için [Shift+F] kullanılır. ([F] butonuna sağ tıklayarak da değiştirebilirsiniz)",
                ["Settings.DoubleClickGroupHeader"] = "Çalma Listesi & Ön Dinleme (PFL) Davranışı",
                ["Settings.DoubleClickTitle"] = "Çalma Listesinde Çift Tıklama İşlevi",
                ["Settings.DoubleClickDesc"] = "Varsayılan olarak çift tıklama şarkıyı Ön Dinleme (PFL) oynatıcısında çalar; Sıralı Sahne ise [SPACE] veya [▶ Sıradaki] ile başlar.",
                ["Settings.DoubleClickPreviewBtn"] = "🎧 Ön Dinlemede Çal (Varsayılan)",
                ["Settings.DoubleClickStageBtn"] = "🎬 Çalma Listesini Sahnede Başlat",
                ["CheckUp.SpeakerTestTitle"] = "🔊 Hızlı Hoparlör Yön Testi (Sol / Merkez / Sağ):",
                ["CheckUp.LeftBtn"] = "◀ Sol (L)",
                ["CheckUp.CenterBtn"] = "● Merkez (C)",
                ["CheckUp.RightBtn"] = "Sağ (R) ▶",
                ["Channels.NoTrackLoaded"] = "Parça sürükleyin veya seçin",

                // === YENİ EKLENEN EKSİKSİZ ÜST BAR, KISAYOL, SEKME VE PENCERE ARAYÜZ ÇEVİRİLERİ ===
                ["TopBar.ProStudioSubtitle"] = "Pro Studio • Windows",
                ["TopBar.ProjectCompactBtn"] = "Proje",
                ["TopBar.GamesCompactBtn"] = "Kütüphane",
                ["TopBar.StudioCompactBtn"] = "AI Stüdyo",
                ["TopBar.SettingsCompactBtn"] = "Ayarlar",
                ["TopBar.CheckUpCompactBtn"] = "Check-Up",
                ["TopBar.AboutCompactBtn"] = "Hakkında",
                ["TopBar.EffectsBarTitle"] = "EFEKTLER 1–9",
                ["TopBar.ShortcutsBtn"] = "⌨ Kısayollar",
                ["TopBar.ShortcutsBtnTooltip"] = "Sahne ve kanal klavye kısayolları rehberini aç",

                ["ShortcutsModal.Title"] = "Klavye Kısayolları",
                ["ShortcutsModal.Space"] = "Seçili / Sıradaki Parçayı Oynat (GO)",
                ["ShortcutsModal.Esc"] = "Acil Tümünü Durdur (Panik)",
                ["ShortcutsModal.ShiftEsc"] = "Durdurulan Sesi Kurtar",
                ["ShortcutsModal.CueC"] = "Seçili Parçayı Sıralı Sahneye Hazırla (Cue)",
                ["ShortcutsModal.FadeF"] = "Yavaş Sustur (Sıralı Sahne)",
                ["ShortcutsModal.ShiftF"] = "1–9 Mikser Kanallarını Yavaş Sustur",
                ["ShortcutsModal.TalkoverK"] = "Konuşma Altı (Talkover)",
                ["ShortcutsModal.Pads19"] = "Hazır Efekt Pad'leri",
                ["ShortcutsModal.ChannelsF19"] = "1–9 Mikser Kanalları",
                ["ShortcutsModal.UndoRedo"] = "Geri Al / İleri Al",
                ["ShortcutsModal.OkBtn"] = "Tamam",

                ["Playlist.PflPopupHeader"] = "🎧 ÖN DİNLEME (PFL) ÇIKIŞ AYGITI",
                ["Playlist.NotePopoverHeader"] = "💬 Sahne Repliği / Reji Notu",

                ["QuickPopup.TalkoverHeader"] = "🎙 KONUŞMA ALTI [K] HIZLI AYARI",
                ["QuickPopup.TalkoverTargetLabel"] = "Fona Çekme Hedef Ses Seviyesi:",
                ["QuickPopup.TalkoverFadeLabel"] = "Yumuşak Geçiş Süresi (İniş / Çıkış):",
                ["QuickPopup.MasterFadeHeader"] = "📉 YAVAŞ SUSTUR [F] HIZLI AYAR",
                ["QuickPopup.MasterFadeDurLabel"] = "Susturma Süresi (Fade-Out):",
                ["QuickPopup.IncludeChannelsCheck"] = "1–9 Sahne Kanallarını da Birlikte Sustur",
                ["QuickPopup.VinylBrakeCheck"] = "💿 Plak Freni (Vinyl Brake) ile Durdur",

                ["Effects.MenuLoadTail"] = "🎯 Bitiş (Kuyruk) Sesi Yükle (.wav / .mp3)...",
                ["Effects.MenuClearTail"] = "✕ Bitiş (Kuyruk) Sesini Kaldır",

                ["Settings.GroupTimingsTitle"] = "Süreler & Yavaş Susturma [F] Davranışı",
                ["Settings.FadeInRowTitle"] = "Varsayılan Fade-In Süresi",
                ["Settings.FadeInRowSub"] = "Yumuşak giriş (↗In) için başlangıç süresi",
                ["Settings.FadeOutRowTitle"] = "Varsayılan Fade-Out Süresi",
                ["Settings.FadeOutRowSub"] = "Yumuşak çıkış (↘Out) için sönümlenme süresi",
                ["Settings.VinylRowTitle"] = "Plak Freni (Vinyl Brake) Durdurma Süresi",
                ["Settings.VinylRowSub"] = "Sağ tıkla durdurma plak freni geçiş süresi",
                ["Settings.Sec05"] = "0.5sn",
                ["Settings.Sec10"] = "1.0sn",
                ["Settings.Sec15"] = "1.5sn",
                ["Settings.Sec20"] = "2.0sn",
                ["Settings.Sec30"] = "3.0sn",
                ["Settings.Sec1"] = "1 sn",
                ["Settings.Sec2"] = "2 sn",
                ["Settings.Sec3"] = "3 sn",
                ["Settings.Sec5"] = "5 sn",
                ["Settings.Sec8"] = "8 sn",
                ["Settings.Vinyl1"] = "💿 1sn",
                ["Settings.Vinyl15"] = "💿 1.5sn",
                ["Settings.Vinyl2"] = "💿 2sn",
                ["Settings.Vinyl3"] = "💿 3sn",

                ["Settings.GroupTalkoverEqTitle"] = "Konuşma Altı [K] & Akustik Master EQ",
                ["Settings.TalkoverRowTitle"] = "Konuşma Altı [K] Kısılma Oranı",
                ["Settings.TalkoverRowSub"] = "Replik sırasında müziğin çekileceği hedef seviye",
                ["Settings.EqRowTitle"] = "Salon Master EQ Hazır Ayarları",
                ["Settings.EqFlat"] = "Düz (Flat)",
                ["Settings.EqAntiBoomy"] = "Uğultu Kesici",
                ["Settings.EqVocal"] = "Replik Netleştirici",

                ["Settings.GroupVaultRecoveryTitle"] = "Güvenli Kasa, Zaman Makinesi & Hata Kurtarma",

                ["Fuaye.MenuSelectCustomAnons"] = "📂 Özel Anons Ses Dosyası Seç (.mp3 / .wav)...",
                ["Fuaye.MenuTestAnons"] = "▶ Anonsu Dinle / Test Et",
                ["Fuaye.MenuResetAnons"] = "↺ Varsayılana Sıfırla / Temizle",

                // === YAŞAYAN KÜTÜPHANE, AKUSTİK MAKAS VE SATIR İÇİ DÜZENLEME ÇEVİRİLERİ ===
                ["Playlist.AutoRelinkTooltip"] = "Taşınmış veya eksik görünen tüm ses dosyalarını seçeceğiniz klasörde (alt klasörler dahil) otomatik bulup bağla",
                ["Playlist.TeleprompterTooltip"] = "📜 Mini Akan Tekst / Replik Suflör Şeridini Aç / Gizle [T]",
                ["ProjectMenu.AutoRelinkFolder"] = "🔗  Eksik Sesleri Klasörden Toplu Bağla...",
                ["ProjectMenu.NumberExportedCheck"] = "🔢  Dışa Aktarımda Sıralı Numaralandır (01_...)",
                ["TrackEdit.OpenKeyboardStudioBtn"] = "⌨ Klavye Haritasında Gör",

                // === GÖRSEL KLAVYE STÜDYOSU & EKLENTİ MOTORU ÇEVİRİLERİ ===
                ["Settings.TabKeyboardTitle"] = "Klavye & Kısayollar",
                ["Settings.TabKeyboardSub"] = "Görsel Kısayol Stüdyosu",
                ["Settings.TabAddonsTitle"] = "Eklentiler",
                ["Settings.TabAddonsSub"] = "Modüler Motor & İçe Aktarıcı",

                ["KeyboardStudio.ModalSubtitle"] = "Görsel Canlı Klavye Haritası, Sürükle-Bırak Tuş Atama & Çakışma Dedektörü",
                ["KeyboardStudio.LegendCmd"] = "Komutlar",
                ["KeyboardStudio.LegendCh"] = "Kanallar (1–9)",
                ["KeyboardStudio.LegendSfx"] = "Efektler (1–9)",
                ["KeyboardStudio.LegendCue"] = "Parça Tuşları",
                ["KeyboardStudio.ImportTooltip"] = "Kayıtlı Klavye Kısayol Profilini Yükle (.json)",
                ["KeyboardStudio.ExportTooltip"] = "Mevcut Klavye Kısayol Profilini Dışa Aktar (.json)",
                ["KeyboardStudio.ResetBtn"] = "↺ Varsayılana Sıfırla",
                ["KeyboardStudio.ConflictReplaceBtn"] = "⚡ Eskisini Boşalt ve Ata",
                ["KeyboardStudio.BindSelectedToKeyBtn"] = "✔ Seçili Satırı Bu Tuşa Ata",
                ["KeyboardStudio.TabAll"] = "Tümü",
                ["KeyboardStudio.TabCmd"] = "🎬 Sahne Komutları",
                ["KeyboardStudio.TabCh"] = "🎛️ Kanallar (1–9)",
                ["KeyboardStudio.TabSfx"] = "⚡ Efektler (1–9)",
                ["KeyboardStudio.TabCue"] = "🎵 Parça Tuşları",
                ["KeyboardStudio.SearchPlaceholder"] = "🔍 Komut, kanal, efekt veya parça ara...",
                ["KeyboardStudio.FooterHint"] = "💡 Satırları doğrudan üstteki klavye tuşlarının üzerine sürükleyip bırakabilir veya [⌨ Tuş Ata] ile tuşa basarak atayabilirsiniz.",

                ["Teleprompter.InlineEditPlayingTooltip"] = "Çalan parçanın replik notunu pencere açmadan doğrudan burada düzenle",
                ["Teleprompter.InlineEditNextTooltip"] = "Sıradaki parçanın replik notunu pencere açmadan doğrudan burada düzenle",
                ["Teleprompter.ClickToEditHint"] = "💡 Doğrudan burada düzenlemek veya yeni replik eklemek için tıklayın",
                ["Teleprompter.InlineEditSubHint"] = "Enter: Kaydet  •  Shift+Enter: Yeni Satır  •  ESC: Vazgeç",
                ["Teleprompter.AddLineBtn"] = "＋ Satır",
                ["Teleprompter.ClearNoteBtn"] = "🗑 Sil",
                ["Teleprompter.SaveNoteBtn"] = "✔ Kaydet",

                // === KÜTÜPHANE MERKEZİ VE STÜDYO ÇEVİRİLERİ ===
                ["Library.TabShows"] = "🎭 Oyun & Proje Kütüphanesi",
                ["Library.TabSounds"] = "🎵 Hazır Tören & Tiyatro Sesleri",
                ["Library.DeviceIdLabel"] = "💻 Cihaz Kodu:",
                ["Library.CopyDeviceIdBtn"] = "📋 Kopyala",
                ["Library.DeviceIdTooltip"] = "Yönetim panelinden sadece bu bilgisayara özel kütüphane veya ElevenLabs AI yetkisi tanımlamak için bu kodu kullanın",
                ["Library.CatAll"] = "🌟 Tümü",
                ["Library.CatPrivate"] = "🔒 Size Özel",
                ["Library.CatCeremony"] = "🇹🇷 Resmi Tören & Anons",
                ["Library.CatNature"] = "🌧️ Doğa & Atmosfer",
                ["Library.CatClassic"] = "🎭 Dönem & Sahne Efektleri",
                ["Library.CatComedy"] = "😂 Komedi & Vurgu",
                ["Library.SearchPlaceholder"] = "🔍 Tören sesi, anons, efekt veya oyun ara...",
                ["Library.PreviewBtn"] = "🎧 Dinle",
                ["Library.StopPreviewBtn"] = "■ Durdur",
                ["Library.AddToStageBtn"] = "➕ Sahneye Ekle",
                ["Library.AddToFuayeBtn"] = "☕ Fuayeye Ekle",
                ["Library.DownloadBtn"] = "⬇ Arşive İndir",
                ["Library.OpenSoundFolderBtn"] = "📂 Ses Arşivini Aç",

                ["Studio.OpenBtn"] = "Kayıt & Anons",
                ["Studio.OpenTooltip"] = "Uygulama içi Mikrofon Ses Kaydedici ve Anons Seslendirme Spikeri",
                ["Studio.ModalTitle"] = "🎙️ SES KAYDEDİCİ & 🗣️ ANONS SPİKERİ",
                ["Studio.TabRecorder"] = "🎙️ Mikrofon Kaydedici",
                ["Studio.TabTts"] = "🗣️ Anons Seslendirme",
                ["Studio.TabAiSfxMusic"] = "✨ Efekt",
                ["Studio.MicDeviceLabel"] = "🎙️ Kayıt Mikrofonu:",
                ["Studio.RecordTitleLabel"] = "📝 Kayıt Adı:",
                ["Studio.AcousticFilterLabel"] = "🎭 Akustik Sahne Filtresi:",
                ["Studio.AutoTrimCheck"] = "⚡ Baştaki ve sondaki sessiz boşluğu otomatik kırp",
                ["Studio.StartRecBtn"] = "⏺ KAYDI BAŞLAT",
                ["Studio.StopRecBtn"] = "■ KAYDI BİTİR",
                ["Studio.PreviewBtn"] = "🎧 Ön Dinle",
                ["Studio.AddToStageBtn"] = "🎭 Sahneye Ekle",
                ["Studio.AddToFuayeBtn"] = "☕ Fuayeye Ekle",
                ["Studio.AssignAnonsSlotLabel"] = "📢 Fuaye Anons Slotu:",
                ["Studio.AssignAnonsBtn"] = "📢 Seçili Slota Ata",
                ["Studio.AssignPadLabel"] = "⚡ Efekt Pad:",
                ["Studio.AssignPadBtn"] = "⚡ Ata",
                ["Studio.TtsVoiceLabel"] = "🗣️ Spiker Seçimi:",
                ["Studio.OfflineVoiceNotice"] = "📡 İnternet bağlantısı bulunamadı. Çevrimdışı modda yalnızca bilgisayarınızdaki [YEREL] spikerler kullanılabilir.",
                ["Studio.TtsTextLabel"] = "📜 Seslendirilecek Anons Metni:",
                ["Studio.EmotionTagsHint"] = "💡 [ElevenLabs v4] spikerlerinde Türkçe etiketler (ör. [fısıltı], [kızgın]) seslendirme sırasında otomatik olarak orijinal komuta çevrilir.",
                ["Studio.IncludeGongCheck"] = "🔔 Başına Tiyatro Gongu (Ding-Dong) Sesi Ekle",
                ["Studio.GenerateTtsBtn"] = "🗣️ ANONSU SESLENDİR",
                ["Studio.AiModeSfx"] = "",
                ["Studio.AiModeMusic"] = "",
                ["Studio.AiPromptLabel"] = "",
                ["Studio.AiDurationLabel"] = "",
                ["Studio.GenerateAiBtn"] = "",
                ["Studio.CustomApiKeyLabel"] = "🔑 Kişisel ElevenLabs API Anahtarı (Cihazınız panelden yetkili değilse anahtar girip doğrulayabilirsiniz):",
                ["Studio.VerifyApiBtn"] = "🔑 Kaydet & Doğrula",
                ["Studio.OpenFolderBtn"] = "📂 Kayıt & Anons Klasörünü Aç",

                // === PROJEKSİYON (PROJECTION SCREEN) ===
                ["Playlist.TabProjection"] = "📽️ PROJEKSİYON",
                ["Fuaye.ProjectionBtn"] = "📽️ Fuaye Perdesi",
                ["TrackEdit.Tab3ProjectionTitle"] = "📽️ 3. Projeksiyon",
                ["Projection.BlackoutIdleBtn"] = "⬛ Perde Karart [B]",
                ["Projection.BlackoutActiveBtn"] = "🔴 KARARTILDI [B]",
                ["Projection.BlackoutBtnTooltip"] = "Sahne projektörünü sesi kesmeden yumuşak geçişle karartır / geri açar [B]",
                ["Projection.MiniMonitorBtnTooltip"] = "Canlı Sahne Perde Monitörü: Sürüklenebilir ve istediğiniz boyutta büyütülüp küçültülebilen canlı ön izleme penceresini aç / gizle",
                ["Projection.AddMediaBtn"] = "➕ Görsel / Video",
                ["Projection.StageScreenOpenBtn"] = "📽️ Perdeyi Aç",
                ["Projection.StageScreenCloseBtn"] = "🟢 Perde Açık",
                ["Projection.SettingsBtn"] = "⚙️ Perde Ayarları",
                ["Projection.EmptyTitle"] = "Sahne Projeksiyon Listesi Boş",
                ["Projection.EmptySubtitle"] = "Müziği kesmeden perdeye yansıtmak istediğiniz görsel ve videoları buraya sürükleyip bırakın veya üstteki ➕ Görsel / Video butonuna tıklayın"
            };
            // Returned as a new table, which the constructor keeps in _trDict.
            return d;
        }

        /// <summary>
        /// Builds the English table, which is also the first fallback for Russian. Its keys
        /// parallel the Turkish ones section by section. Any key missing here would show Turkish
        /// text to English users, and English text is what Russian users see for keys absent from
        /// the Russian table.
        /// </summary>
        private static Dictionary<string, string> BuildEnglishDictionary()
        {
            // Same case-insensitive comparer as the other tables, so a lookup behaves the same
            // whichever table answers it.
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // === TOP BAR & CONTROL PANEL ===
                ["TopBar.AppSubtitle"] = "PROFESSIONAL THEATER & STAGE SOUND AUTOMATION",
                ["TopBar.ShowLabel"] = "SHOW:",
                ["TopBar.ClockBadge"] = "🕒 CLOCK",
                ["TopBar.ShowTimerLabel"] = "⏱ STAGE TIMER",
                ["TopBar.ShowTimerStartPauseTooltip"] = "Start / Pause Stage Stopwatch",
                ["TopBar.ShowTimerResetTooltip"] = "Reset Stage Stopwatch",
                ["TopBar.SystemClockLabel"] = "Live System Clock",
                ["TopBar.StageUnlockedButton"] = "🔓 STAGE UNLOCKED",
                ["TopBar.StageLockedButton"] = "🔒 STAGE LOCKED",
                ["TopBar.StageLockUnlocked"] = "🔓 STAGE UNLOCKED",
                ["TopBar.StageLockLocked"] = "🔒 STAGE LOCKED",
                ["TopBar.StageLockTooltip"] = "Live Stage Lock: Prevents accidental playlist/setting changes and blocks window closing (Alt+F4 / X) during live shows",
                ["TopBar.MasterVolumeLabel"] = "MASTER VOL",
                ["TopBar.MasterMuteButton"] = "🔇 MUTE",
                ["TopBar.EffectsLabel"] = "⚡ SFX",
                ["TopBar.EffectsHoldCheckbox"] = "🖐 Hold to Play",
                ["TopBar.ProjectMenuButton"] = "📁 PROJECT MENU",
                ["TopBar.SaveButton"] = "💾 SAVE",
                ["TopBar.GamesButton"] = "📚 LIBRARY",
                ["TopBar.GamesTooltip"] = "Library Center: Browse local & cloud shows, ceremony/theater sound packs, and private content assigned to this PC",
                ["TopBar.SettingsButton"] = "⚙️ STAGE SETTINGS",
                ["TopBar.SettingsTooltip"] = "Audio & fade timings, foyer announcements, display/language, stage protection & system check-up",
                ["TopBar.AboutButton"] = "ℹ ABOUT",
                ["TopBar.AboutTooltip"] = "GalnoVan Pro Studio version info, shortcuts & system details",
                ["TopBar.UndoTooltip"] = "Undo last action (Ctrl+Z)",
                ["TopBar.RedoTooltip"] = "Redo action (Ctrl+Y)",
                ["TopBar.ShortcutsTitle"] = "⌨️ QUICK STAGE SHORTCUTS",
                ["TopBar.ShortcutSpaceDesc"] = "Start / pause the next sequential stage track",
                ["TopBar.ShortcutEscDesc"] = "Immediately stop all stage and channel audio (Shift+ESC: Resume)",
                ["TopBar.ShortcutKDesc"] = "Talkover ducking (smoothly lowers music during actor dialogue)",
                ["TopBar.ShortcutFDesc"] = "Smoothly fade out the sequential stage player",
                ["TopBar.ShortcutF1F9Desc"] = "Play / pause independent stage channels 1 through 9",
                ["TopBar.Shortcut19Desc"] = "Trigger instant stage SFX pads 1–9 on the top bar",
                ["TopBar.ShortcutUndoRedoDesc"] = "Undo (Ctrl+Z) / Redo (Ctrl+Y) playlist actions",

                // === PROJECT & PACKAGE MENU ===
                ["ProjectMenu.Header"] = "PROJECT & PACKAGE MANAGEMENT",
                ["ProjectMenu.NewProject"] = "✨  New Show Project",
                ["ProjectMenu.NewProjectSub"] = "Clears stage and playlist to start a fresh show",
                ["ProjectMenu.OpenProject"] = "📂  Open Project (.plato / .json)",
                ["ProjectMenu.SaveProject"] = "💾  Save Project (.plato)",
                ["ProjectMenu.SaveProjectAs"] = "💾  Save Project As...",
                ["ProjectMenu.SaveProjectSub"] = "Saves current stage setup and cues to file",
                ["ProjectMenu.LoadProject"] = "📂  Load Project (.plato)",
                ["ProjectMenu.LoadProjectSub"] = "Opens a saved .plato show file",
                ["ProjectMenu.BundleFolder"] = "📁  Bundle Show Folder (With All Audio)",
                ["ProjectMenu.ExportZip"] = "📦  Export Portable Package (.ZIP)",
                ["ProjectMenu.ExportZipSub"] = "Bundles all audio files and settings into a single ZIP",
                ["ProjectMenu.ImportZip"] = "📥  Import Package (.ZIP)",
                ["ProjectMenu.ImportZipSub"] = "Installs a packaged show onto this computer",
                ["ProjectMenu.RenameTooltip"] = "Rename current show / project",

                // === PLAYLIST & FOYER ===
                ["Playlist.TabTitle"] = "🎵 CUE PLAYLIST",
                ["Playlist.FuayeTabTitle"] = "☕ FOYER",
                ["Playlist.TabStagePlaylist"] = "🎭 CUE PLAYLIST",
                ["Playlist.TabFuaye"] = "☕ FOYER",
                ["Playlist.TrackCountSuffix"] = "tracks",
                ["Playlist.SearchPlaceholder"] = "🔍 Search cue or stage note...",
                ["Playlist.PreviewBadge"] = "🎧 PREVIEW",
                ["Playlist.PreviewPlayingBadge"] = "🎧 PLAYING",
                ["Playlist.SequentialBadge"] = "🎬 SEQUENTIAL STAGE",
                ["Playlist.AddSectionButton"] = "➕ ACT / SECTION",
                ["Playlist.AddSectionTooltip"] = "Add a new Act / Section divider to the playlist",
                ["Playlist.AddFilesTooltip"] = "Add audio files to the playlist (.mp3, .wav, .flac, .ogg, .m4a)",
                ["Playlist.AddFolderTooltip"] = "Add all audio files inside a folder to the playlist",
                ["Playlist.ClearPlaylistTooltip"] = "Clear all tracks from the playlist",
                ["Playlist.ColTitleAndNote"] = "TRACK TITLE / STAGE CUE & NOTE (SPACE = NEXT)",
                ["Playlist.NextCueBadge"] = "NEXT [SPACE]",
                ["Playlist.ColDuration"] = "TIME",
                ["Playlist.ColActions"] = "ACTIONS",
                ["Playlist.EmptyTitle"] = "Stage Cue Playlist is Empty",
                ["Playlist.EmptySubtitle"] = "Drag & drop audio files or folders here, or click the 🎵＋ button above",
                ["Playlist.EmptyFormats"] = "Supported Formats: MP3 • WAV • FLAC • OGG • M4A • AAC",
                ["Playlist.MenuPreview"] = "▶ Play / Pause (Preview Player)",
                ["Playlist.MenuEdit"] = "✏ Edit (Title, Note, Trim & Fade)...",
                ["Playlist.MenuDuplicate"] = "📋 Duplicate / Copy (Ctrl+D or Alt+Drag)",
                ["Playlist.MenuPlayOnStage"] = "🎬 Play on Sequential Stage Channel",
                ["Playlist.MenuDelete"] = "🗑 Remove from Playlist",
                ["Playlist.AddSoundButton"] = "➕ ADD AUDIO",
                ["Playlist.AddActButton"] = "🗂️ ADD ACT",
                ["Playlist.PreviewHeader"] = "🎧 HEADPHONE PREVIEW",
                ["Playlist.PlayPauseTooltip"] = "Play / Pause Preview",
                ["Playlist.StopTooltip"] = "Stop Preview",
                ["Playlist.SafeClickLabel"] = "🛡️ Stage Guard: 1-Click Selects • 2-Click Previews • SPACE Plays on Stage",
                ["Fuaye.AddStartDividerBtn"] = "🌅＋Start",
                ["Fuaye.AddStartDividerTooltip"] = "🌅 Add Foyer Start Divider — Groups pre-show and intermission foyer tracks",
                ["Fuaye.AddEndDividerBtn"] = "🌙＋End",
                ["Fuaye.AddEndDividerTooltip"] = "🌙 Add Foyer Ending Divider — When pressing SPACE a 2nd time on the Finale track, Foyer music automatically fades in from the first song below this divider!",

                // === MIXER CHANNELS ===
                ["Mixer.HeaderTitle"] = "🎛️ STAGE CHANNELS",
                ["Mixer.Title"] = "🎛️ STAGE CHANNELS",
                ["Mixer.ChannelOutputLabel"] = "🔊 STAGE OUTPUT:",
                ["Mixer.ChannelOutputTooltip"] = "Audio output device / sound card for stage channels and main playback",
                ["Mixer.RefreshDevicesTooltip"] = "Refresh audio output devices",
                ["Mixer.SinglePlaySlowButton"] = "📉 Single Play: Auto-Fade",
                ["Mixer.SlowCloseLabel"] = "Auto-Fade",
                ["Mixer.SlowCloseTooltip"] = "In Single-Play mode, smoothly fades out the previously playing channel when a new channel is started",
                ["Mixer.MultiPlayOnText"] = "🔀 Multi-Play: ON",
                ["Mixer.MultiPlayOffText"] = "🔒 Multi-Play: OFF",
                ["Mixer.MultiPlayOn"] = "🔀 Multi-Play: ON",
                ["Mixer.MultiPlayOff"] = "🔒 Single-Play Mode",
                ["Mixer.FadeAllChannelsButton"] = "📉 FADE CHANNELS [SHIFT+F]",
                ["Mixer.MuteChannelsButton"] = "📉 FADE CHANNELS",
                ["Mixer.AddChannelButton"] = "＋ ADD CHANNEL",
                ["Mixer.MaxChannelButton"] = "✔ MAX CHANNELS",
                ["Mixer.AddChannelTooltip"] = "Add a new independent channel to the stage mixer (Max 9 channels)",
                ["Mixer.RemoveChannelButton"] = "－ REMOVE CHANNEL",
                ["Mixer.CleanChannelsButton"] = "🧹 CLEAR CHANNELS",
                ["Mixer.CrossfadeDurationLabel"] = "Time:",
                ["Mixer.StartCrossfadeButton"] = "⇄ START CROSSFADE",

                // === MIXER CHANNEL TYPES ===
                ["Channels.ChannelPrefix"] = "CHANNEL",
                ["Channels.SequentialChannelName"] = "SEQUENTIAL STAGE CHANNEL",
                ["Channels.StateStopped"] = "IDLE",
                ["Channels.StateCued"] = "CUED / READY",
                ["Channels.StatePlaying"] = "▶ PLAYING",
                ["Channels.StatePaused"] = "⏸ PAUSED",
                ["Channels.StateFadingIn"] = "📈 FADING IN",
                ["Channels.StateFadingOut"] = "📉 FADING OUT",
                ["Channels.CueButton"] = "ll CUE",
                ["Channels.FadeInDefault"] = "📈 Fade In",
                ["Channels.FadeOutDefault"] = "📉 Fade Out",
                ["Channels.CueNoteLabel"] = "💬 Cue: ",
                ["Channels.EndingSoonPrefix"] = "⚠️ ENDING: ",
                ["Channels.DropZoneCueTitle"] = "ll CUE TRACK",
                ["Channels.DropZoneCueSub"] = "Load silently into channel",
                ["Channels.DropZonePlayTitle"] = "▶ PLAY NOW",
                ["Channels.DropZonePlaySub"] = "Load and start immediately",

                // === PLAYER BAR (BOTTOM CONTROL) ===
                ["BottomBar.SelectedTrackBadge"] = "🎯 NEXT CUE",
                ["BottomBar.GoNextButton"] = "▶ PLAY NEXT",
                ["BottomBar.FadeOutButton"] = "📉 FADE OUT",
                ["BottomBar.IncludeChannelsLabel"] = "Include Channels",
                ["BottomBar.StopAllButton"] = "■ STOP ALL",
                ["BottomBar.ClearChannelsTooltip"] = "Eject / clear all loaded mixer channels",
                ["BottomBar.TalkoverNormal"] = "🎙️ TALKOVER (%{0}) [K]",
                ["BottomBar.TalkoverActive"] = "🔊 TALKOVER ON (%{0}) [K]",
                ["BottomBar.ResumeStoppedButton"] = "↩ Recover",
                ["BottomBar.ResumeStoppedTooltip"] = "Undo the last action if it was accidental",

                // === TRANSPORT (SEQUENTIAL STAGE PLAYER) ===
                ["Transport.SequentialTitle"] = "🎬 SEQUENTIAL STAGE PLAYER (AUTO-FLOW)",
                ["Transport.GoPlayButton"] = "▶ PLAY [SPACE]",
                ["Transport.GoPauseButton"] = "⏸ PAUSE [SPACE]",
                ["Transport.RestartTooltip"] = "Restart Track from Beginning",
                ["Transport.PrevCueTooltip"] = "Previous Cue",
                ["Transport.NextCueTooltip"] = "Next Cue",
                ["Transport.LoopButton"] = "🔁 LOOP",
                ["Transport.FadeOutButton"] = "📉 FADE OUT [F]",
                ["Transport.IncludeChannelsCheck"] = "Include Channels",
                ["Transport.StopAllButton"] = "■ STOP ALL [ESC]",
                ["Transport.StopAllTooltip"] = "Left Click / ESC: Stops all audio immediately • Right Click / Shift+ESC: Resumes last stopped track from exact position with smooth fade-in",
                ["Transport.ResumeLastStopMenu"] = "↩ Resume Last Stopped Cue (Shift+ESC)",

                // === SETTINGS MODAL ===
                ["Settings.ModalTitle"] = "STAGE SETTINGS & CONTROL CENTER",
                ["Settings.ModalSubtitle"] = "Category-based control center: Audio fade timings, foyer announcements, display/language, stage protection & check-up",
                ["Settings.CategoriesHeader"] = "SETTING CATEGORIES",
                ["Settings.TabAudioTitle"] = "Audio & Fade Timings",
                ["Settings.TabAudioSub"] = "Fade-In/Out, Auto-Fade & Headphones",
                ["Settings.TabFuayeTitle"] = "Foyer & Announcements",
                ["Settings.TabFuayeSub"] = "Showtime Auto Announcements",
                ["Settings.TabDisplayTitle"] = "Display, Scale & Language",
                ["Settings.TabDisplaySub"] = "Screen Scaling & UI Language",
                ["Settings.TabSecurityTitle"] = "Stage Protection",
                ["Settings.TabSecuritySub"] = "Power, Mute & Safety Shields",
                ["Settings.TabCheckUpTitle"] = "System Check-Up",
                ["Settings.TabCheckUpSub"] = "Pre-Show Readiness Test",
                ["Settings.CloseSettingsButton"] = "✔ DONE / CLOSE",
                ["Settings.AutoSavedFooterNote"] = "💡 Your settings are saved automatically and remembered on next launch.",

                // Audio & Fade
                ["Settings.AudioSectionTitle"] = "🎚️ AUDIO FADE TIMINGS & PREVIEW OUTPUT DEVICE",
                ["Settings.AudioSectionDesc"] = "Configure default Fade-In / Fade-Out durations for newly added tracks, Single-Play auto fade-out duration, and headphone preview audio device.",
                ["Settings.DefaultFadeInLabel"] = "🎚️ Default Fade-In Duration",
                ["Settings.DefaultFadeInDesc"] = "Default duration used when tracks start with a smooth fade-in on the sequential player or mixer channels.",
                ["Settings.DefaultFadeOutLabel"] = "🎚️ Default Fade-Out Duration",
                ["Settings.DefaultFadeOutDesc"] = "Default duration used when fading out via channel buttons, sequential player, or the [F] key.",
                ["Settings.SlowCloseDurationLabel"] = "⏱️ Single-Play Auto Fade-Out Duration",
                ["Settings.SlowCloseDurationDesc"] = "When 'Multi-Play: OFF' and 'Auto-Fade' are active, sets how many seconds the previous channel takes to fade out when a new channel starts.",
                ["Settings.TalkoverPercentLabel"] = "🎙️ [K] Talkover (Ducking) Target Level",
                ["Settings.TalkoverPercentDesc"] = "Target volume percentage when pressing [K] during actor dialogue on stage.",
                ["Settings.TalkoverFadeLabel"] = "⏱️ [K] Talkover Smooth Transition Duration",
                ["Settings.PreviewDeviceLabel"] = "🎧 Headphone Preview (Cue List) Audio Device",
                ["Settings.PreviewDeviceDesc"] = "Select the headphone or secondary sound card used when previewing tracks in the Headphone Preview (🎧) bar, independent of stage speakers.",

                // Foyer & Announcements
                ["Settings.FuayeSectionTitle"] = "☕ FOYER MUSIC & 📢 AUTO ANNOUNCEMENT SYSTEM",
                ["Settings.FuayeSectionDesc"] = "Foyer volume (40% default) and automatic showtime countdown announcements with 10% background music ducking",
                ["Settings.FuayeSectionSubtitle"] = "Foyer volume (40% default) and automatic showtime countdown announcements with 10% background music ducking",
                ["Settings.OpenFuayeFolderBtn"] = "☕ Open Foyer Folder",
                ["Settings.OpenAnonsFolderBtn"] = "📂 Open Announcements Folder",
                ["Settings.OpenAnnouncementsFolderBtn"] = "📂 Open Announcements Folder",
                ["Settings.DefaultFuayeVolTitle"] = "🔊  Default Foyer Music Volume",
                ["Settings.DefaultFuayeVolumeTitle"] = "🔊  Default Foyer Music Volume",
                ["Settings.DefaultFuayeVolDesc"] = "When an announcement starts, foyer music fades down to 10% in 2s, plays the announcement at 100%, then fades back to this level in 2s.",
                ["Settings.DefaultFuayeVolumeDesc"] = "When an announcement starts, foyer music fades down to 10% in 2s, plays the announcement at 100%, then fades back to this level in 2s.",
                ["Settings.AutoAnnounceToggleTitle"] = "📢  Enable Showtime Automatic Announcements",
                ["Settings.AnonsSlotsHeader"] = "⏰ ANNOUNCEMENT SCHEDULE & AUDIO FILES (Plays automatically at checked minutes)",
                ["Settings.AnnouncementSlotsHeader"] = "⏰ ANNOUNCEMENT SCHEDULE & AUDIO FILES (Plays automatically at checked minutes)",
                ["Settings.LoadAnonsSoundBtn"] = "📂 Load Audio",
                ["Settings.LoadAudioBtn"] = "📂 Load Audio",

                // Display, Scale & Language
                ["Settings.DisplaySectionTitle"] = "🖥️ DISPLAY, SCREEN SCALING & LANGUAGE SETTINGS",
                ["Settings.DisplaySectionDesc"] = "Fit all menus on smaller notebook screens and switch the application interface language instantly.",
                ["Settings.LanguageCardTitle"] = "🌐 Application Language / Uygulama Dili",
                ["Settings.LanguageCardDesc"] = "Select the application interface language. Your selection is applied immediately and saved automatically.",
                ["Settings.ActiveScaleLabel"] = "🔍 Interface Scale",
                ["Settings.QuickScaleSub"] = "Quick Scale Selection (Active scale is highlighted with a colored border and applied immediately):",
                ["Settings.ScaleAutoButton"] = "✨ Automatic (Recommended)",
                ["Settings.Scale75Button"] = "75% (Compact Netbook)",
                ["Settings.Scale80Button"] = "80% (1366x768 Notebook)",
                ["Settings.Scale85Button"] = "85% (14\"-15.6\" Laptop)",
                ["Settings.Scale90Button"] = "90% (Compact View)",
                ["Settings.Scale95Button"] = "95%",
                ["Settings.Scale100Button"] = "100% (Standard Desktop)",
                ["Settings.Scale110Button"] = "110% (Large Monitor)",
                ["Settings.ScaleTip"] = "💡 Tip: When 'Automatic' is selected, the app detects your screen workspace — opening at 100% on desktop monitors and automatically scaling down on smaller notebooks so every button fits on screen.",

                // Stage Protection & Safety
                ["Settings.SecuritySectionTitle"] = "🛡️ STAGE PROTECTION & SAFETY SHIELDS",
                ["Settings.UnpluggedWarnTitle"] = "🔌  Warn on main screen when unplugged (Laptop Battery Guard)",
                ["Settings.PowerPlugWarningTitle"] = "🔌  Warn on main screen when unplugged (Laptop Battery Guard)",
                ["Settings.UnpluggedWarnDesc"] = "When enabled, displays a dismissible warning banner on the main screen if the laptop is running on battery or if the power adapter is unplugged during a show.",
                ["Settings.PowerPlugWarningDesc"] = "When enabled, displays a dismissible warning banner on the main screen if the laptop is running on battery or if the power adapter is unplugged during a show.",
                ["Settings.MuteOtherAppsTitle"] = "🔇  Mute other applications and system notifications (Only GalnoVan plays)",
                ["Settings.MuteAllAppsRadio"] = "Mute all other applications (WhatsApp, Browsers, Spotify, Windows Notification Sounds, etc.)",
                ["Settings.MuteAllAppsOption"] = "Mute all other applications (WhatsApp, Browsers, Spotify, Windows Notification Sounds, etc.)",
                ["Settings.MuteSystemOnlyRadio"] = "Mute Windows system notification / alert sounds only",
                ["Settings.MuteSystemSoundsOnlyOption"] = "Mute Windows system notification / alert sounds only",
                ["Settings.ExcludeYouTubeCheck"] = "▶  Exclude browser audio when YouTube is open in browser (Do not mute YouTube music)",
                ["Settings.ExcludeYouTubeOption"] = "▶  Exclude browser audio when YouTube is open in browser (Do not mute YouTube music)",
                ["Settings.MuteOtherAppsDesc"] = "Blocks background WhatsApp Web or Windows notification sounds from reaching stage speakers during a performance. All app volumes are restored automatically on exit.",
                ["Settings.ResetAppAudioLocksBtn"] = "🔊 Unmute & Reset All Application Audio Sessions Now",
                ["Settings.ResetAudioSessionsBtn"] = "🔊 Unmute & Reset All Application Audio Sessions Now",
                ["Settings.PreventSleepTitle"] = "🌙  Prevent Computer Sleep & Screen Turn-Off During Show",
                ["Settings.DoublePressTitle"] = "🚦  Double-Press (Trembling Hand) Protection (1.5 Seconds)",
                ["Settings.DoublePressProtectionTitle"] = "🚦  Double-Press (Trembling Hand) Protection (1.5 Seconds)",
                ["Settings.BackgroundHotkeysTitle"] = "🛡️  Focus Loss (Alt+Tab) Shield — Background Global Hotkeys",
                ["Settings.BackgroundHotkeysDesc"] = "Even if you accidentally click the desktop or another window during a show, SPACE, K, F, ESC, F1-F9 and 1-9 keys continue working seamlessly.",
                ["Settings.AlwaysOnTopTitle"] = "📌  Keep Window Always on Top",
                ["Settings.AlwaysOnTopDesc"] = "Keeps the GalnoVan Pro Studio window pinned above all other windows during live performance.",
                ["Settings.AutoVaultTitle"] = "🗄️  Safe Vault (USB Unplug & Deleted File Protection)",
                ["Settings.AutoVaultDesc"] = "Automatically backs up added audio files into the local Safe Vault folder so playback never fails even if a USB drive is removed or a desktop file is deleted.",
                ["Settings.OpenVaultFolderBtn"] = "📂 Open Safe Vault Folder",
                ["Settings.TimeMachineTitle"] = "⏮️  Time Machine (Instant Snapshot & Power-Loss Recovery)",
                ["Settings.TimeMachineDesc"] = "Instantly backs up every change, active act, and next cue during rehearsal and live show; resumes right where you left off after power loss.",
                ["Settings.QuickRecoveryTitle"] = "↩  Instant Action Recovery Button (\"↩ Recover\")",
                ["Settings.QuickRecoveryDesc"] = "Shows the \"↩ Recover\" button on the bottom bar after accidental Stop All (ESC), channel/playlist clear, track/channel deletion, or app closure while playing. Automatically disappears if not clicked within the selected duration.",
                ["Settings.QuickRecoveryDurationLabel"] = "⏱️ Recovery Button Display Duration (Default: 5s):",
                ["Settings.QuickRecoverySec5"] = "5s",
                ["Settings.QuickRecoverySec10"] = "10s",
                ["Settings.QuickRecoverySec15"] = "15s",
                ["Settings.QuickRecoverySec20"] = "20s",

                // System Check-Up
                ["Settings.CheckUpSectionTitle"] = "🩺 PRE-SHOW SYSTEM CHECK-UP",
                ["Settings.RunCheckUpBtn"] = "🔍 RUN CHECK-UP (VERIFY SYSTEM)",

                // === FOYER SCREEN ===
                ["Fuaye.VolLabel"] = "🔊 Foyer:",
                ["Fuaye.ShowStartTimeLabel"] = "⏰ SHOW START TIME:",
                ["Fuaye.ColTracksHeader"] = "☕ FOYER MUSIC (AUTO-ADVANCES TO NEXT TRACK WHEN FINISHED)",
                ["Fuaye.NowPlayingBadge"] = "🎶 NOW PLAYING",
                ["Fuaye.EmptyTitle"] = "Drag & drop foyer music tracks here",
                ["Fuaye.EmptySub1"] = "Playback continues seamlessly; automatically advancing to the next track.",
                ["Fuaye.EmptySub2"] = "When showtime reaches 00:00, foyer music fades out and the Stage Cue Playlist opens automatically!",

                // === PROJECT MENU ===
                ["ProjectMenu.OpenFolderProject"] = "📁  Open Folder Project (sesler/)",
                ["ProjectMenu.PortableSection"] = "PORTABLE PACKAGING",

                // Effects Menu (Mixer Channels)
                ["Effects.MenuSelectCustom"] = "🎵 Select Custom Audio File (.wav / .mp3)...",
                ["Effects.MenuResetDefault"] = "↺ Reset to Default Effect",
                ["Effects.MenuOpenFolder"] = "📂 Open Effects Folder",

                // === COMMON MODAL BUTTONS ===
                ["Modals.CancelBtn"] = "CANCEL",
                ["Modals.SaveBtn"] = "✔ SAVE",
                ["Modals.CloseBtn"] = "CLOSE",
                ["Modals.RenameTitle"] = "✏ RENAME SHOW / PROJECT",

                // === TRACK EDIT MODAL ===
                ["TrackEdit.LabelTitle"] = "TITLE / NAME:",
                ["TrackEdit.LabelNote"] = "STAGE CUE / DIRECTOR NOTE (Multi-line supported — e.g. 'Enter after door closes'):",
                ["TrackEdit.TrimHeader"] = "✂ START & END TRIM RANGE (mm:ss or seconds — e.g. 00:12 / 01:45)",
                ["TrackEdit.ResetTrimBtn"] = "↺ Reset Times",
                ["TrackEdit.StartTimeLabel"] = "▶ START TIME (e.g. 00:05):",
                ["TrackEdit.EndTimeLabel"] = "⏹ END TIME (Blank = Until End):",
                ["TrackEdit.CustomFadeHeader"] = "📈 PER-TRACK CUSTOM FADE-IN & FADE-OUT DURATION",
                ["TrackEdit.FadeInLabel"] = "📈 Fade-In Duration (sec):",
                ["TrackEdit.FadeOutLabel"] = "📉 Fade-Out Duration (sec):",
                ["TrackEdit.AutoFadeInCheck"] = "📈 Automatically start this track with Fade-In when triggered (▶ or SPACE)",
                ["TrackEdit.CustomHotkeyLabel"] = "CUSTOM HOTKEY (Optional, e.g. Q, W, E, A, S, D):",

                // === GAMES LIBRARY ===
                ["Games.ModalHeader"] = "📚 LIBRARY CENTER (SHOWS & THEATER SOUND PACKS)",
                ["Games.LoadingText"] = "🔄 Syncing library...",
                ["Games.LocalFolderLabel"] = "📂 LOCAL LIBRARY FOLDER:",
                ["Games.OpenFolderBtn"] = "📂 OPEN FOLDER",
                ["Games.ChangeFolderBtn"] = "⚙ CHANGE FOLDER",
                ["Games.ServerAddressLabel"] = "🌐 CUSTOM SERVER:",
                ["Games.ServerUrlPlaceholder"] = "yoursite.com/server/library/",
                ["Games.PasswordLabel"] = "🔑 PASSWORD:",
                ["Games.PasswordPlaceholder"] = "Password...",
                ["Games.ConnectBtn"] = "🔗 CONNECT CUSTOM SERVER",
                ["Games.DisconnectBtn"] = "🔌 RESET",
                ["Games.ServerHelpNote"] = "💡 Cloud Library & private content assigned to your Device ID load automatically. Custom server guide:",
                ["Games.ServerDocsBtn"] = "📘 SERVER SETUP GUIDE (.ZIP)",
                ["Games.RefreshLocalBtn"] = "🔄 REFRESH LIBRARY",

                // === CLEAR CHANNELS MODAL ===
                ["ClearModal.Title"] = "⚡ CLEAR ALL CHANNELS — ARE YOU SURE?",
                ["ClearModal.Body"] = "All audio playing on stage channels will stop immediately and loaded tracks will be ejected from the channels. (Your playlist will not be deleted.)",
                ["ClearModal.Tip"] = "Tip: If you only want to stop playing audio while keeping tracks CUED in channels, use the '■ STOP ALL' button instead.",
                ["ClearModal.CancelBtn"] = "CANCEL [ESC]",
                ["ClearModal.ConfirmBtn"] = "⚡ YES, CLEAR CHANNELS [ENTER]",

                // === UPDATE MODAL ===
                ["UpdateModal.Title"] = "🚀 LORDEVIO — SOFTWARE UPDATE CENTER",
                ["UpdateModal.CheckingText"] = "🔄 Checking...",
                ["UpdateModal.WhatsNewHeader"] = "📋 WHAT'S NEW IN THIS VERSION:",
                ["UpdateModal.CheckAgainBtn"] = "🔄 CHECK AGAIN",
                ["UpdateModal.OpenWebBtn"] = "🌐 DOWNLOAD PAGE",
                ["UpdateModal.StartUpdateBtn"] = "🚀 AUTO-DOWNLOAD & UPDATE NOW",

                // === ABOUT MODAL ===
                ["AboutModal.Subtitle"] = "PROFESSIONAL THEATER & STAGE SOUND SYSTEM",
                ["AboutModal.CurrentVerLabel"] = "✔ CURRENT VERSION:",
                ["AboutModal.UpToDateBadge"] = "UP TO DATE",
                ["AboutModal.WebLabel"] = "🌐 Website:",
                ["AboutModal.DeveloperLabel"] = "👨‍💻 Developer:",
                ["AboutModal.EmailLabel"] = "✉️ E-Mail:",
                ["AboutModal.PhoneLabel"] = "✉️ E-Mail:",
                ["AboutModal.DigitalSolutions"] = "Digital Stage & Software Solutions",
                ["AboutModal.CheckUpdateBtn"] = "🔄 CHECK FOR UPDATES",

                // === RUNTIME MESSAGES & TOAST WARNINGS ===
                ["Messages.StageLockedCloseBlocked"] = "🔒 LIVE STAGE LOCK IS ACTIVE!\n\nAccidental closing (Alt+F4 or X) is blocked while a show is in progress.\n\nTo exit the application, first unlock the stage using the '🔒 STAGE LOCKED' button in the top bar.",
                ["Messages.StageLockedCloseTitle"] = "Live Stage Protection — Close Blocked",
                ["Messages.CorruptFileDetected"] = "⚠️ '{0}' could not be added because the file is corrupted or has 0 duration.",
                
                // Playlist Context Menu & Acoustic Spice-Up
                ["Playlist.MenuAcousticFilter"] = "🎭 Quick Acoustic Filter",
                ["Playlist.MenuFilterNone"] = "🔊 Normal (No Filter)",
                ["Playlist.MenuFilterMuffled"] = "🚪 Behind Door / Next Room (Muffled)",
                ["Playlist.MenuFilterPhone"] = "📞 Telephone / Walkie-Talkie",
                ["Playlist.MenuFilterRadio"] = "📻 Vintage Radio / Gramophone",
                ["Playlist.MenuFilterReverb"] = "🕳️ Inner Voice / Cave Reverb",
                ["Playlist.MenuPanDirection"] = "🔊 Speaker Pan (L / C / R)",
                ["Playlist.MenuPanLeft"] = "◀ 100% Left Speaker (L)",
                ["Playlist.MenuPanCenter"] = "⦿ Center (C - Default)",
                ["Playlist.MenuPanRight"] = "▶ 100% Right Speaker (R)",
                ["Playlist.MenuNormalizeTrack"] = "⚖️ Normalize Track Volume (LUFS)",
                ["Playlist.MenuNormalizeAll"] = "⚖️ Normalize All Tracks in Playlist",
                ["Playlist.MenuAutoTrimSilence"] = "⚡ Auto-Trim Leading/Trailing Silence",
                ["Playlist.ActiveFeaturesHeader"] = "🎛️ ACTIVE TRACK EFFECTS",

                // Track Edit Modal — Per-Track Output Routing & Acoustic Sections
                ["TrackEdit.Tab1Title"] = "📝 1. GENERAL & TIMING",
                ["TrackEdit.Tab2Title"] = "🎛️ 2. AUDIO & ACOUSTICS",
                ["TrackEdit.AutoTrimBtn"] = "⚡ Auto-Trim Silence",
                ["TrackEdit.PanHeader"] = "🔊 1. SPEAKER PAN (STAGE LEFT / CENTER / RIGHT)",
                ["TrackEdit.PanLeftBtn"] = "◀ 100% Left (L)",
                ["TrackEdit.PanCenterBtn"] = "⦿ Center (C)",
                ["TrackEdit.PanRightBtn"] = "100% Right (R) ▶",
                ["TrackEdit.OutputBusHeader"] = "📻 2. OUTPUT BUS ROUTING (MAIN STAGE / 3RD AUX OUTPUT)",
                ["TrackEdit.Bus0Btn"] = "🔊 Main Stage Speakers",
                ["TrackEdit.Bus1Btn"] = "📻 3rd Aux Output (On-Stage)",
                ["TrackEdit.Bus2Btn"] = "🔊+📻 Play on Both Outputs",
                ["TrackEdit.FilterHeader"] = "🎭 3. THEATER ACOUSTIC SPACE FILTER (LIVE DSP)",
                ["TrackEdit.FilterNoneBtn"] = "🔊 Normal (No Filter)",
                ["TrackEdit.FilterMuffledBtn"] = "🚪 Behind Door / Next Room",
                ["TrackEdit.FilterPhoneBtn"] = "📞 Telephone / Walkie-Talkie",
                ["TrackEdit.FilterRadioBtn"] = "📻 Vintage Radio / Gramophone",
                ["TrackEdit.FilterReverbBtn"] = "🕳️ Inner Voice / Cave Reverb",
                ["TrackEdit.SpeedHeader"] = "🏃 4. PLAYBACK SPEED & TEMPO",
                ["TrackEdit.LufsHeader"] = "⚖️ 5. LOUDNESS NORMALIZATION",
                ["TrackEdit.NormalizeBtn"] = "⚖️ Auto-Normalize Loudness",
                ["TrackEdit.VinylBrakeCheck"] = "💿 Vinyl Brake: Slow down like a turntable / tape stop when stopping this track",
                ["TrackEdit.ResetTimingBtn"] = "↺ Reset Timing & Transition Settings to Default",
                ["TrackEdit.ResetAudioAcousticBtn"] = "↺ Reset All Audio & Acoustic Settings to Default",

                // Song Splitter
                ["TrackEdit.TrimHeaderShort"] = "✂️ START & END TRIM RANGE (mm:ss)",
                ["TrackEdit.SplitHeader"] = "✂️ Split Track into Two (Part 1 & Part 2)",
                ["TrackEdit.SplitSub"] = "Enter the split timestamp (e.g. 00:45) and click Split Track:",
                ["TrackEdit.SplitBtn"] = "✂️ Split Track at Time",

                // Chain, Loop & Finale
                ["TrackEdit.ChainLoopFinaleHeader"] = "⛓️ AUTO-FOLLOW CHAIN, 🔁 BRIDGE LOOP (VAMP) & 👏 FINALE",
                ["TrackEdit.ResetLoopBtn"] = "Reset Loop",
                ["TrackEdit.AutoFollowCheck"] = "⛓️ Auto-Play Next Track on Finish",
                ["TrackEdit.CrossfadeCheck"] = "🌊 Crossfade Transition (Fade-In / Fade-Out)",
                ["TrackEdit.FinaleCheck"] = "👏 Set as Finale Track",
                ["TrackEdit.LoopStartLabel"] = "🔁 Bridge Loop Start (00:15)",
                ["TrackEdit.LoopEndLabel"] = "🔁 Bridge Loop End (00:45)",
                ["TrackEdit.ChainDelayLabel"] = "Chain Delay (sec)",

                // Newly added labels
                ["Playlist.ReleaseBridgeLoopBtn"] = "⏭ Exit Loop (Outro)",
                ["Playlist.FinaleBadge"] = "[FINALE TRACK]",
                ["Settings.VinylBrakeLabel"] = "💿 Vinyl Brake Stop Duration",
                ["Settings.VinylBrakeDesc"] = "Sets how many seconds audio takes to slow down like a turntable when right-clicking Stop (■) on any channel or stopping a track with Vinyl Brake enabled (Default: 1s).",
                ["Settings.AuxDeviceLabel"] = "📻 3rd Independent On-Stage Speaker Output (Aux / Stage Prop)",
                ["Settings.AuxDeviceDesc"] = "Third sound card or Bluetooth speaker for cues routed to '3rd Aux Output' (on-stage radio prop, telephone, backstage monitor, etc.).",
                ["Settings.AuxCardTitle"] = "📻 3rd Output (On-Stage Speaker / Stage Prop Audio Output)",
                ["Settings.AuxCardDesc"] = "Select the independent Bluetooth/USB speaker for cues routed to '3rd Output' (telephone ring, on-stage radio, doorbell, etc.) in Track Edit -> Audio & Acoustics.",

                // Master EQ
                ["Settings.MasterEqTitle"] = "🎚️ VENUE ACOUSTICS MASTER 3-BAND EQUALIZER (EQ)",
                ["Settings.MasterEqDesc"] = "Fine-tune Low, Mid (Vocal), and High frequencies of the main stage output to match the venue's acoustics.",
                ["Settings.MasterEqCardTitle"] = "🎚️ Venue Acoustics Saver — Master 3-Band EQ (Bass / Mid / Treble)",
                ["Settings.MasterEqCardDesc"] = "Cut boomy low frequencies in reverberant venues with one click, or boost mid/high clarity for crisp stage dialogue.",
                ["Settings.MasterEqPresetFlat"] = "⚖️ Balanced (0 dB Flat)",
                ["Settings.MasterEqPresetAntiBoomy"] = "🏢 Boomy Hall (Bass Cut -6 dB)",
                ["Settings.MasterEqPresetVocal"] = "🗣️ Clear Dialogue / Vocal (+3.5 dB Mid)",
                ["Settings.MasterEqLowLabel"] = "BASS (110 Hz)",
                ["Settings.MasterEqMidLabel"] = "MID / VOCAL (1.2 kHz)",
                ["Settings.MasterEqHighLabel"] = "TREBLE / CLARITY (6.5 kHz)",

                // New Auto-Trim & Anti-Robotic
                ["Settings.AutoTrimOnAddTitle"] = "⚡ Auto-Trim Leading/Trailing Silence on Newly Added Tracks",
                ["Settings.AutoTrimCardTitle"] = "⚡ Auto-Trim Leading/Trailing Silence on Newly Added Tracks",
                ["Settings.AutoTrimCardDesc"] = "When enabled, leading/trailing dead silence (below -44 dB) on newly added tracks is automatically trimmed so audio starts instantaneously when GO is pressed.",
                ["Settings.AntiRoboticTitle"] = "🎲 Natural Variation on 1–9 SFX Pads (Anti-Robotic Micro-Pitch)",
                ["Settings.AntiRoboticCardTitle"] = "🎲 Natural Variation on 1–9 SFX Pads (Anti-Robotic)",
                ["Settings.AntiRoboticCardDesc"] = "Adds subtle micro-pitch/level variation when triggering 1–9 SFX pads repeatedly (door knock, gunshot, applause) to prevent a robotic machine-gun sound.",

                // System Check-Up
                ["TopBar.CheckUpButton"] = "🩺 CHECK-UP",
                ["TopBar.CheckUpTooltip"] = "Run live 7-stage pre-show system, audio file, sound card, and channel diagnostic",
                
                // New User Criteria UI/UX Labels
                ["Settings.FadeIncludeChannelsTitle"] = "Fade-Out [F] Includes Mixer Channels",
                ["Settings.FadeIncludeChannelsDesc"] = "When off, [F] fades only Sequential Stage; use [Shift+F] to fade mixer channels. (You can also right-click the [F] button to toggle)",
                ["Settings.DoubleClickGroupHeader"] = "Cue Playlist & Headphone Preview (PFL) Behavior",
                ["Settings.DoubleClickTitle"] = "Playlist Double-Click Action",
                ["Settings.DoubleClickDesc"] = "By default, double-clicking plays the cue in the Preview (PFL) player while [SPACE] or [▶ Play Next] starts Sequential Stage.",
                ["Settings.DoubleClickPreviewBtn"] = "🎧 Play in Preview (Default)",
                ["Settings.DoubleClickStageBtn"] = "🎬 Start Playlist on Stage",
                ["CheckUp.SpeakerTestTitle"] = "🔊 Quick Speaker Direction Test (Left / Center / Right):",
                ["CheckUp.LeftBtn"] = "◀ Left (L)",
                ["CheckUp.CenterBtn"] = "● Center (C)",
                ["CheckUp.RightBtn"] = "Right (R) ▶",
                ["Channels.NoTrackLoaded"] = "Drag & drop or select a track",

                // === COMPLETE MISSING TOP BAR, SHORTCUTS, TABS, AND WINDOW UI TRANSLATIONS ===
                ["TopBar.ProStudioSubtitle"] = "Pro Studio • Windows",
                ["TopBar.ProjectCompactBtn"] = "Project",
                ["TopBar.GamesCompactBtn"] = "Library",
                ["TopBar.StudioCompactBtn"] = "AI Studio",
                ["TopBar.SettingsCompactBtn"] = "Settings",
                ["TopBar.CheckUpCompactBtn"] = "Check-Up",
                ["TopBar.AboutCompactBtn"] = "About",
                ["TopBar.EffectsBarTitle"] = "EFFECTS 1–9",
                ["TopBar.ShortcutsBtn"] = "⌨ Shortcuts",
                ["TopBar.ShortcutsBtnTooltip"] = "Open keyboard shortcuts reference window",

                ["ShortcutsModal.Title"] = "Keyboard Shortcuts",
                ["ShortcutsModal.Space"] = "Play Selected / Next Cue (GO)",
                ["ShortcutsModal.Esc"] = "Emergency Stop All (Panic)",
                ["ShortcutsModal.ShiftEsc"] = "Recover Last Stopped Audio",
                ["ShortcutsModal.CueC"] = "Cue Selected Track on Sequential Stage",
                ["ShortcutsModal.FadeF"] = "Master Fade Out (Sequential Stage)",
                ["ShortcutsModal.ShiftF"] = "Fade Out Mixer Channels 1–9",
                ["ShortcutsModal.TalkoverK"] = "Talkover Ducking",
                ["ShortcutsModal.Pads19"] = "Instant SFX Pads 1–9",
                ["ShortcutsModal.ChannelsF19"] = "Mixer Channels 1–9",
                ["ShortcutsModal.UndoRedo"] = "Undo / Redo",
                ["ShortcutsModal.OkBtn"] = "Done",

                ["Playlist.PflPopupHeader"] = "🎧 HEADPHONE PREVIEW (PFL) OUTPUT DEVICE",
                ["Playlist.NotePopoverHeader"] = "💬 Stage Cue / Director Note",

                ["QuickPopup.TalkoverHeader"] = "🎙 TALKOVER [K] QUICK SETTINGS",
                ["QuickPopup.TalkoverTargetLabel"] = "Target Ducking Volume Level:",
                ["QuickPopup.TalkoverFadeLabel"] = "Smooth Transition Time (In / Out):",
                ["QuickPopup.MasterFadeHeader"] = "📉 MASTER FADE [F] QUICK SETTINGS",
                ["QuickPopup.MasterFadeDurLabel"] = "Fade-Out Duration:",
                ["QuickPopup.IncludeChannelsCheck"] = "Include Mixer Channels 1–9",
                ["QuickPopup.VinylBrakeCheck"] = "💿 Stop with Vinyl Brake",

                ["Effects.MenuLoadTail"] = "🎯 Load Release / Tail Audio (.wav / .mp3)...",
                ["Effects.MenuClearTail"] = "✕ Remove Release / Tail Audio",

                ["Settings.GroupTimingsTitle"] = "Fade Timings & Master Fade [F] Behavior",
                ["Settings.FadeInRowTitle"] = "Default Fade-In Duration",
                ["Settings.FadeInRowSub"] = "Initial ramp-up time for smooth entry (↗In)",
                ["Settings.FadeOutRowTitle"] = "Default Fade-Out Duration",
                ["Settings.FadeOutRowSub"] = "Fade-down duration for smooth exit (↘Out)",
                ["Settings.VinylRowTitle"] = "Vinyl Brake Stop Duration",
                ["Settings.VinylRowSub"] = "Turntable slowdown duration on right-click stop",
                ["Settings.Sec05"] = "0.5s",
                ["Settings.Sec10"] = "1.0s",
                ["Settings.Sec15"] = "1.5s",
                ["Settings.Sec20"] = "2.0s",
                ["Settings.Sec30"] = "3.0s",
                ["Settings.Sec1"] = "1s",
                ["Settings.Sec2"] = "2s",
                ["Settings.Sec3"] = "3s",
                ["Settings.Sec5"] = "5s",
                ["Settings.Sec8"] = "8s",
                ["Settings.Vinyl1"] = "💿 1s",
                ["Settings.Vinyl15"] = "💿 1.5s",
                ["Settings.Vinyl2"] = "💿 2s",
                ["Settings.Vinyl3"] = "💿 3s",

                ["Settings.GroupTalkoverEqTitle"] = "Talkover [K] & Acoustic Master EQ",
                ["Settings.TalkoverRowTitle"] = "Talkover [K] Ducking Level",
                ["Settings.TalkoverRowSub"] = "Target music level during actor dialogue",
                ["Settings.EqRowTitle"] = "Hall Master EQ Presets",
                ["Settings.EqFlat"] = "Flat (0 dB)",
                ["Settings.EqAntiBoomy"] = "Anti-Boomy Hall",
                ["Settings.EqVocal"] = "Dialogue Clarity",

                ["Settings.GroupVaultRecoveryTitle"] = "Safe Vault, Time Machine & Instant Recovery",

                ["Fuaye.MenuSelectCustomAnons"] = "📂 Select Custom Announcement Audio (.mp3 / .wav)...",
                ["Fuaye.MenuTestAnons"] = "▶ Preview / Test Announcement",
                ["Fuaye.MenuResetAnons"] = "↺ Reset to Default / Clear",

                // === LIVING LIBRARY, ACOUSTIC SNIPER & INLINE EDITING ENGLISH TRANSLATIONS ===
                ["Playlist.AutoRelinkTooltip"] = "Automatically locate and relink all missing/moved audio files from a chosen folder (subfolders included)",
                ["Playlist.TeleprompterTooltip"] = "📜 Show / Hide Mini Dialogue Cue Teleprompter Bar [T]",
                ["ProjectMenu.AutoRelinkFolder"] = "🔗  Auto-Relink Missing Audio From Folder...",
                ["ProjectMenu.NumberExportedCheck"] = "🔢  Number Exported Audio Sequentially (01_...)",
                ["TrackEdit.OpenKeyboardStudioBtn"] = "⌨ View on Keyboard Map",

                // === VISUAL KEYBOARD STUDIO & ADDON ENGINE ENGLISH TRANSLATIONS ===
                ["Settings.TabKeyboardTitle"] = "Keyboard & Shortcuts",
                ["Settings.TabKeyboardSub"] = "Visual Shortcut Studio",
                ["Settings.TabAddonsTitle"] = "Addons",
                ["Settings.TabAddonsSub"] = "Modular Engines & Importers",

                ["KeyboardStudio.ModalSubtitle"] = "Live Visual Keyboard Map, Drag & Drop Key Assignment & Conflict Detector",
                ["KeyboardStudio.LegendCmd"] = "Commands",
                ["KeyboardStudio.LegendCh"] = "Channels (1–9)",
                ["KeyboardStudio.LegendSfx"] = "SFX Pads (1–9)",
                ["KeyboardStudio.LegendCue"] = "Track Hotkeys",
                ["KeyboardStudio.ImportTooltip"] = "Import Keyboard Shortcut Profile (.json)",
                ["KeyboardStudio.ExportTooltip"] = "Export Current Keyboard Shortcut Profile (.json)",
                ["KeyboardStudio.ResetBtn"] = "↺ Reset Defaults",
                ["KeyboardStudio.ConflictReplaceBtn"] = "⚡ Unassign Old & Bind",
                ["KeyboardStudio.BindSelectedToKeyBtn"] = "✔ Bind Selected Row Here",
                ["KeyboardStudio.TabAll"] = "All",
                ["KeyboardStudio.TabCmd"] = "🎬 Stage Commands",
                ["KeyboardStudio.TabCh"] = "🎛️ Channels (1–9)",
                ["KeyboardStudio.TabSfx"] = "⚡ SFX Pads (1–9)",
                ["KeyboardStudio.TabCue"] = "🎵 Track Hotkeys",
                ["KeyboardStudio.SearchPlaceholder"] = "🔍 Search command, channel, SFX or track...",
                ["KeyboardStudio.FooterHint"] = "💡 Drag & drop any row directly onto a keycap above, or click [⌨ Assign Key] and press your desired shortcut.",

                ["Teleprompter.InlineEditPlayingTooltip"] = "Edit playing track's cue note directly inline without opening a modal",
                ["Teleprompter.InlineEditNextTooltip"] = "Edit next track's cue note directly inline without opening a modal",
                ["Teleprompter.ClickToEditHint"] = "💡 Click directly on this text to add or edit cue notes inline",
                ["Teleprompter.InlineEditSubHint"] = "Enter: Save  •  Shift+Enter: New Line  •  ESC: Cancel",
                ["Teleprompter.AddLineBtn"] = "＋ Line",
                ["Teleprompter.ClearNoteBtn"] = "🗑 Clear",
                ["Teleprompter.SaveNoteBtn"] = "✔ Save",

                // === LIBRARY CENTER & STUDIO ENGLISH TRANSLATIONS ===
                ["Library.TabShows"] = "🎭 Show & Project Library",
                ["Library.TabSounds"] = "🎵 Ceremony & Theater Sound Packs",
                ["Library.DeviceIdLabel"] = "💻 Device ID:",
                ["Library.CopyDeviceIdBtn"] = "📋 Copy",
                ["Library.DeviceIdTooltip"] = "Use this Device ID in the Admin Panel to assign private libraries or ElevenLabs AI access to this PC",
                ["Library.CatAll"] = "🌟 All",
                ["Library.CatPrivate"] = "🔒 Assigned to This PC",
                ["Library.CatCeremony"] = "🇹🇷 Ceremony & Announcements",
                ["Library.CatNature"] = "🌧️ Nature & Ambience",
                ["Library.CatClassic"] = "🎭 Classic Stage SFX",
                ["Library.CatComedy"] = "😂 Comedy & Audience",
                ["Library.SearchPlaceholder"] = "🔍 Search ceremony audio, announcement, SFX or show...",
                ["Library.PreviewBtn"] = "🎧 Preview",
                ["Library.StopPreviewBtn"] = "■ Stop",
                ["Library.AddToStageBtn"] = "➕ Add to Stage",
                ["Library.AddToFuayeBtn"] = "☕ Add to Foyer",
                ["Library.DownloadBtn"] = "⬇ Download",
                ["Library.OpenSoundFolderBtn"] = "📂 Open Sound Archive",

                ["Studio.OpenBtn"] = "Record & Announce",
                ["Studio.OpenTooltip"] = "In-App Microphone Recorder and Announcement Speaker",
                ["Studio.ModalTitle"] = "🎙️ AUDIO RECORDER & 🗣️ ANNOUNCEMENT SPEAKER",
                ["Studio.TabRecorder"] = "🎙️ Mic Recorder",
                ["Studio.TabTts"] = "🗣️ Announcement Voiceover",
                ["Studio.TabAiSfxMusic"] = "✨ SFX",
                ["Studio.MicDeviceLabel"] = "🎙️ Input Microphone:",
                ["Studio.RecordTitleLabel"] = "📝 Recording Name:",
                ["Studio.AcousticFilterLabel"] = "🎭 Acoustic Stage Filter:",
                ["Studio.AutoTrimCheck"] = "⚡ Auto-trim leading and trailing silence",
                ["Studio.StartRecBtn"] = "⏺ START RECORDING",
                ["Studio.StopRecBtn"] = "■ STOP RECORDING",
                ["Studio.PreviewBtn"] = "🎧 Preview",
                ["Studio.AddToStageBtn"] = "🎭 Add to Stage",
                ["Studio.AddToFuayeBtn"] = "☕ Add to Foyer",
                ["Studio.AssignAnonsSlotLabel"] = "📢 Foyer Slot:",
                ["Studio.AssignAnonsBtn"] = "📢 Assign to Slot",
                ["Studio.AssignPadLabel"] = "⚡ SFX Pad:",
                ["Studio.AssignPadBtn"] = "⚡ Assign",
                ["Studio.TtsVoiceLabel"] = "🗣️ Speaker Voice:",
                ["Studio.OfflineVoiceNotice"] = "📡 No internet connection detected. Only offline [LOCAL] speakers on this computer are available.",
                ["Studio.TtsTextLabel"] = "📜 Announcement Text:",
                ["Studio.EmotionTagsHint"] = "💡 Expressive delivery tags (e.g. [whispering], [angry]) are interpreted natively by [ElevenLabs v4] voices.",
                ["Studio.IncludeGongCheck"] = "🔔 Prepend Classic Theater Chime (Ding-Dong)",
                ["Studio.GenerateTtsBtn"] = "🗣️ GENERATE ANNOUNCEMENT",
                ["Studio.AiModeSfx"] = "",
                ["Studio.AiModeMusic"] = "",
                ["Studio.AiPromptLabel"] = "",
                ["Studio.AiDurationLabel"] = "",
                ["Studio.GenerateAiBtn"] = "",
                ["Studio.CustomApiKeyLabel"] = "🔑 Personal ElevenLabs API Key (Enter and verify if this PC is not server-authorized):",
                ["Studio.VerifyApiBtn"] = "🔑 Save & Verify",
                ["Studio.OpenFolderBtn"] = "📂 Open Recordings & Announcements Folder",

                // === PROJECTION SCREEN ENGLISH TRANSLATIONS ===
                ["Playlist.TabProjection"] = "📽️ PROJECTION",
                ["Fuaye.ProjectionBtn"] = "📽️ Foyer Screen",
                ["TrackEdit.Tab3ProjectionTitle"] = "📽️ 3. Projection",
                ["Projection.BlackoutIdleBtn"] = "⬛ Blackout [B]",
                ["Projection.BlackoutActiveBtn"] = "🔴 BLACKOUT ON [B]",
                ["Projection.BlackoutBtnTooltip"] = "Smoothly fades the stage projector to black and back without affecting audio [B]",
                ["Projection.MiniMonitorBtnTooltip"] = "Live Stage Monitor: Show / hide the draggable & resizable live projector mirror window",
                ["Projection.AddMediaBtn"] = "➕ Image / Video",
                ["Projection.StageScreenOpenBtn"] = "📽️ Open Stage",
                ["Projection.StageScreenCloseBtn"] = "🟢 Stage Live",
                ["Projection.SettingsBtn"] = "⚙️ Stage Settings",
                ["Projection.EmptyTitle"] = "Stage Projection List is Empty",
                ["Projection.EmptySubtitle"] = "Drag & drop backdrop images or videos here to project independently without interrupting stage music"
            };
            // Stored in _enDict; no INI pass ever touches it.
            return d;
        }

        /// <summary>
        /// Builds the compiled Russian table, a smaller set covering the top bar, playlist tabs,
        /// library, studio and projection texts. Every other key falls back to English. Any entry
        /// here can still be replaced, and new keys added, by the INI overrides applied right after
        /// construction.
        /// </summary>
        private static Dictionary<string, string> BuildRussianDictionary()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // === ВЕРХНЯЯ ПАНЕЛЬ ===
                ["TopBar.AppSubtitle"] = "ПРОФЕССИОНАЛЬНАЯ ТЕАТРАЛЬНАЯ И СЦЕНИЧЕСКАЯ АУДИОСИСТЕМА",
                ["TopBar.ProStudioSubtitle"] = "Pro Studio • Windows",
                ["TopBar.ShowLabel"] = "СПЕКТАКЛЬ:",
                ["TopBar.ClockBadge"] = "🕒 ЧАСЫ",
                ["TopBar.ShowTimerLabel"] = "⏱ ТАЙМЕР СЦЕНЫ",
                ["TopBar.StageUnlockedButton"] = "🔓 СЦЕНА ОТКРЫТА",
                ["TopBar.StageLockedButton"] = "🔒 СЦЕНА ЗАБЛОКИРОВАНА",
                ["TopBar.StageLockUnlocked"] = "🔓 СЦЕНА ОТКРЫТА",
                ["TopBar.StageLockLocked"] = "🔒 ЗАБЛОКИРОВАНО",
                ["TopBar.MasterVolumeLabel"] = "МАСТЕР",
                ["TopBar.MasterMuteButton"] = "🔇 БЕЗ ЗВУКА",
                ["TopBar.EffectsLabel"] = "⚡ ЭФФЕКТЫ",
                ["TopBar.EffectsBarTitle"] = "ЭФФЕКТЫ 1–9",
                ["TopBar.EffectsHoldCheckbox"] = "🖐 Удерживать",
                ["TopBar.ProjectMenuButton"] = "📁 ПРОЕКТ",
                ["TopBar.ProjectCompactBtn"] = "Проект",
                ["TopBar.SaveButton"] = "💾 СОХРАНИТЬ",
                ["TopBar.GamesButton"] = "📚 БИБЛИОТЕКА",
                ["TopBar.GamesCompactBtn"] = "Библиотека",
                ["TopBar.StudioCompactBtn"] = "AI Студия",
                ["TopBar.GamesTooltip"] = "Центр библиотеки: локальные и облачные спектакли, готовые звуковые пакеты и личные материалы для этого ПК",
                ["TopBar.SettingsButton"] = "⚙\uFE0F НАСТРОЙКИ",
                ["TopBar.SettingsCompactBtn"] = "Настройки",
                ["TopBar.CheckUpButton"] = "🩺 ПРОВЕРКА",
                ["TopBar.CheckUpCompactBtn"] = "Проверка",
                ["TopBar.AboutButton"] = "ℹ О ПРОГРАММЕ",
                ["TopBar.AboutCompactBtn"] = "О прогр.",
                ["TopBar.ShortcutsBtn"] = "⌨ Клавиши",

                // === ПЛЕЙЛИСТ ===
                ["Playlist.TabStagePlaylist"] = "🎭 СЦЕНИЧЕСКИЙ ПЛЕЙЛИСТ",
                ["Playlist.TabFuaye"] = "☕ ФОЙЕ",
                ["Playlist.SearchPlaceholder"] = "🔍 Поиск трека, акта или реплики...",
                ["Playlist.AddSectionButton"] = "➕ АКТ / РАЗДЕЛ",
                ["Playlist.SequentialBadge"] = "🎬 ПОСЛЕДОВАТЕЛЬНАЯ СЦЕНА",
                ["Playlist.NextCueBadge"] = "⏭ СЛЕДУЮЩИЙ [SPACE]",
                ["Channels.NoTrackLoaded"] = "Перетащите или выберите трек",
                ["Modals.CloseBtn"] = "ЗАКРЫТЬ",

                // === БИБЛИОТЕКА ===
                ["Games.ModalHeader"] = "📚 ЦЕНТР БИБЛИОТЕКИ (СПЕКТАКЛИ И ЗВУКОВЫЕ ПАКЕТЫ)",
                ["Games.LoadingText"] = "🔄 Синхронизация библиотеки...",
                ["Games.LocalFolderLabel"] = "📂 ЛОКАЛЬНАЯ ПАПКА БИБЛИОТЕКИ:",
                ["Games.OpenFolderBtn"] = "📂 ОТКРЫТЬ ПАПКУ",
                ["Games.ChangeFolderBtn"] = "⚙ ИЗМЕНИТЬ ПАПКУ",
                ["Games.ServerAddressLabel"] = "🌐 СВОЙ СЕРВЕР:",
                ["Games.ServerUrlPlaceholder"] = "site.com/server/library/",
                ["Games.PasswordLabel"] = "🔑 ПАРОЛЬ:",
                ["Games.PasswordPlaceholder"] = "Пароль...",
                ["Games.ConnectBtn"] = "🔗 ПОДКЛЮЧИТЬ СЕРВЕР",
                ["Games.DisconnectBtn"] = "🔌 СБРОС",
                ["Games.ServerHelpNote"] = "💡 Облачная библиотека stagecloud.example и материалы для вашего кода ПК загружаются автоматически.",
                ["Games.ServerDocsBtn"] = "📘 ДОКУМЕНТАЦИЯ СЕРВЕРА (.ZIP)",
                ["Games.RefreshLocalBtn"] = "🔄 ОБНОВИТЬ БИБЛИОТЕКУ",
                ["Library.TabShows"] = "🎭 Библиотека спектаклей",
                ["Library.TabSounds"] = "🎵 Церемонии и звуковые эффекты",
                ["Library.DeviceIdLabel"] = "💻 Код ПК:",
                ["Library.CopyDeviceIdBtn"] = "📋 Копировать",
                ["Library.DeviceIdTooltip"] = "Используйте этот код ПК в панели управления для назначения личных библиотек или доступа к ElevenLabs AI",
                ["Library.CatAll"] = "🌟 Все",
                ["Library.CatPrivate"] = "🔒 Личные для ПК",
                ["Library.CatCeremony"] = "🇹🇷 Церемонии и объявления",
                ["Library.CatNature"] = "🌧\uFE0F Природа и атмосфера",
                ["Library.CatClassic"] = "🎭 Сценические эффекты",
                ["Library.CatComedy"] = "😂 Комедия и аплодисменты",
                ["Library.SearchPlaceholder"] = "🔍 Поиск объявлений, эффектов или спектаклей...",
                ["Library.PreviewBtn"] = "🎧 Слушать",
                ["Library.StopPreviewBtn"] = "■ Стоп",
                ["Library.AddToStageBtn"] = "➕ На сцену",
                ["Library.AddToFuayeBtn"] = "☕ В фойе",
                ["Library.DownloadBtn"] = "⬇ Скачать",
                ["Library.OpenSoundFolderBtn"] = "📂 Папка звуков",

                // === СТУДИЯ ===
                ["Studio.OpenBtn"] = "Запись и анонс",
                ["Studio.OpenTooltip"] = "Запись с микрофона и озвучивание театральных объявлений",
                ["Studio.ModalTitle"] = "🎙\uFE0F ЗАПИСЬ ЗВУКА И 🗣\uFE0F ДИКТОР ОБЪЯВЛЕНИЙ",
                ["Studio.TabRecorder"] = "🎙\uFE0F Запись с микрофона",
                ["Studio.TabTts"] = "🗣\uFE0F Озвучка объявлений",
                ["Studio.MicDeviceLabel"] = "🎙\uFE0F Микрофон:",
                ["Studio.RecordTitleLabel"] = "📝 Название записи:",
                ["Studio.AutoTrimCheck"] = "⚡ Автообрезка тишины в начале и конце",
                ["Studio.StartRecBtn"] = "⏺ НАЧАТЬ ЗАПИСЬ",
                ["Studio.StopRecBtn"] = "■ ОСТАНОВИТЬ",
                ["Studio.PreviewBtn"] = "🎧 Слушать",
                ["Studio.AddToStageBtn"] = "🎭 На сцену",
                ["Studio.AddToFuayeBtn"] = "☕ В фойе",
                ["Studio.AssignAnonsSlotLabel"] = "📢 Слот фойе:",
                ["Studio.AssignAnonsBtn"] = "📢 Назначить в слот",
                ["Studio.TtsVoiceLabel"] = "🗣\uFE0F Выбор диктора:",
                ["Studio.OfflineVoiceNotice"] = "📡 Подключение к интернету отсутствует. В офлайн-режиме доступны только встроенные [ЛОКАЛЬНЫЙ] дикторы.",
                ["Studio.TtsTextLabel"] = "📜 Текст объявления:",
                ["Studio.EmotionTagsHint"] = "💡 Эмоциональные теги (напр. [шёпотом], [сердито]) автоматически передаются в [ElevenLabs v4].",
                ["Studio.IncludeGongCheck"] = "🔔 Добавить театральный гонг (Дин-Дон) в начало",
                ["Studio.GenerateTtsBtn"] = "🗣\uFE0F ОЗВУЧИТЬ ОБЪЯВЛЕНИЕ",
                ["Studio.CustomApiKeyLabel"] = "🔑 Личный API-ключ ElevenLabs (введите и проверьте, если ПК не авторизован):",
                ["Studio.VerifyApiBtn"] = "🔑 Сохранить и проверить",
                ["Studio.OpenFolderBtn"] = "📂 Открыть папку записей и анонсов",

                // === ПРОЕКЦИЯ ===
                ["Playlist.TabProjection"] = "📽\uFE0F ПРОЕКЦИЯ",
                ["Fuaye.ProjectionBtn"] = "📽\uFE0F Экран фойе",
                ["TrackEdit.Tab3ProjectionTitle"] = "📽\uFE0F 3. Проекция",
                ["Projection.BlackoutIdleBtn"] = "⬛ Затемнить [B]",
                ["Projection.BlackoutActiveBtn"] = "🔴 ЗАТЕМНЕНО [B]",
                ["Projection.BlackoutBtnTooltip"] = "Плавно затемняет проектор сцены без остановки звука [B]",
                ["Projection.MiniMonitorBtnTooltip"] = "Живой монитор сцены: показать / скрыть перетаскиваемое окно предпросмотра проектора",
                ["Projection.AddMediaBtn"] = "➕ Фото / Видео",
                ["Projection.StageScreenOpenBtn"] = "📽\uFE0F Открыть экран",
                ["Projection.StageScreenCloseBtn"] = "🟢 Экран активен",
                ["Projection.SettingsBtn"] = "⚙\uFE0F Настройки экрана",
                ["Projection.EmptyTitle"] = "Список проекции сцены пуст",
                ["Projection.EmptySubtitle"] = "Перетащите сюда изображения или видео для вывода на проектор без прерывания музыки"
            };
            // Returned to the constructor, which applies the INI overrides to this table before
            // any lookup can use it.
            return d;
        }

        /// <summary>
        /// Turns a Turkish status or toast message, built elsewhere, into English when the English
        /// or Russian interface is active. Known whole sentences are looked up in the switch, and
        /// anything else goes through a fixed chain of phrase substitutions.
        /// </summary>
        public static string TranslateRuntimeMessage(string message)
        {
            // In Turkish mode, or for a null or blank message, the input is returned unchanged,
            // without trimming. In English and Russian mode the result is always based on the
            // trimmed text.
            if (string.IsNullOrWhiteSpace(message) || !Instance.IsEnglish)
            {
                return message;
            }

            // Trimming only makes the exact cases tolerant of whitespace at both ends. A single
            // changed character, emoji or punctuation mark inside the sentence misses its case and
            // falls to the substitution chain instead.
            string trimmed = message.Trim();
            // Cases compare ordinally and case-sensitively, so each label must be the literal
            // sentence the caller produces. Where callers produce two wordings of one message, two
            // labels share one return.
            switch (trimmed)
            {
                // A match requires the entire trimmed message, including the leading emoji and the
                // final punctuation.
                case "🔒 CANLI SAHNE KİLİDİ AKTİF: Yanlışlıkla silme, düzenleme ve pencereyi kapatma (Alt+F4 / ✕) engellendi.":
                    return "🔒 LIVE STAGE LOCK ACTIVE: Accidental deletion, editing, and window closing (Alt+F4 / ✕) are blocked.";
                case "🔓 Sahne kilidi kaldırıldı: Düzenleme ve kapatma kilidi açıldı.":
                    return "🔓 Stage unlocked: Editing and window close lock disabled.";
                case "🔊 ÇOKLU ÇAL: ON — Birden fazla kanal aynı anda üst üste çalabilir.":
                    return "🔊 MULTI-PLAY: ON — Multiple stage channels can play simultaneously.";
                case "🎯 ÇOKLU ÇAL: OFF (TEK ÇAL) — Yeni kanal başladığında önceki kanallar anında kapatılır.":
                    return "🎯 MULTI-PLAY: OFF (SINGLE PLAY) — Starting a new channel immediately stops previous channels.";
                case "⏹ Slow Kapat Pasif: Tek çal modunda önceki çalan müzik anında kapatılır.":
                    return "⏹ Auto-Fade OFF: In Single-Play mode, the previously playing track stops immediately.";
                case "✔ Parça başında veya sonunda kırpılacak sessiz boşluk bulunamadı.":
                    return "✔ No leading or trailing silence found to trim on this track.";
                case "↺ Temel ve zamanlama ayarları varsayılan değerlere sıfırlandı (Şarkı adı ve reji notu korundu).":
                    return "↺ General & timing settings reset to defaults (Track title and cue note preserved).";
                case "↺ Ses ve akustik ayarlar varsayılan değerlere sıfırlandı.":
                    return "↺ Audio & acoustic settings reset to defaults.";
                case "🔒 Sahne kilidi açıkken parça bilgileri düzenlenemez.":
                    return "🔒 Track details cannot be edited while Stage Lock is active.";
                case "🔒 Sahne kilidi açıkken proje adı değiştirilemez.":
                    return "🔒 Project name cannot be changed while Stage Lock is active.";
                case "🔒 Sahne kilidi açıkken kanallar temizlenemez! Önce üstten kilidi açın.":
                    return "🔒 Channels cannot be cleared while Stage Lock is active! Unlock the stage first.";
                case "🔒 Sahne kilidi açıkken kanal silinemez!":
                    return "🔒 Channels cannot be removed while Stage Lock is active!";
                case "🔒 Sahne kilidi açıkken dışarıdan yeni proje açılamaz!":
                    return "🔒 Cannot open an external project while Stage Lock is active!";
                case "🔒 Sahne kilidi açıkken başka bir oyun yüklenemez!":
                    return "🔒 Cannot load another show while Stage Lock is active!";
                // The three-channel and four-channel wordings both map to the same English
                // sentence, which names four channels.
                case "İlk 3 kanal sabit sahne kanalıdır, silinemez!":
                case "İlk 4 kanal sabit sahne kanalıdır, silinemez!":
                    return "The first 4 channels are fixed stage channels and cannot be removed!";
                case "Maksimum 9 kanal eklenebilir!":
                    return "Maximum of 9 stage channels reached!";
                case "Temizlenecek yüklü veya aktif bir kanal bulunmuyor.":
                    return "No loaded or active channels to clear.";
                // The two labels differ only in small wording details and the final period; both
                // give the same English text.
                case "■ TÜMÜ DURDURULDU (Cut) — Tüm kanal ve çalma listesi sesleri anında kesildi (Parçalar HAZIR bekliyor).":
                case "■ TÜMÜ DURDURULDU — Tüm kanallar ve çalma listesi sesleri anında kesildi (Parçalar HAZIR bekliyor)":
                    return "■ ALL STOPPED (Cut) — All channel and playlist audio stopped immediately (Tracks remain CUED/READY).";
                case "⚡ Tüm kanallar temizlendi ve boşaltıldı!":
                    return "⚡ All channels cleared and ejected!";
                case "☕ Sahne müziği başlatıldığı için Fuaye 2 sn Fade-Out ile kapatıldı.":
                case "☕ Sahne müziği başlatıldığı için Fuaye müziği 2 sn Fade-Out ile otomatik durduruldu.":
                    return "☕ Foyer music automatically faded out (2s) because stage audio started.";
                case "🚫 Sıradakini Çal (SPACE) Fuaye müzik alanında çalışmaz! Sahne parçalarını başlatmak için 🎭 Çalma Listesi sekmesine geçin.":
                    return "🚫 Play Next (SPACE) is disabled on the Foyer tab! Switch to the 🎭 Cue Playlist tab to trigger stage cues.";
                case "Başlatmak için çalma listesinden bir ses parçası seçin!":
                    return "Select an audio track from the cue playlist to start!";
                case "Önce çalma listesinden bir ses parçası seçin!":
                    return "Please select an audio track from the playlist first!";
                case "Oynatmak için listeden bir parça seçin veya kanala sürükleyin.":
                    return "Select a track from the playlist or drag it onto the channel to play.";
                case "Yavaş başlatmak için önce bir parça seçin veya hazırlayın.":
                    return "Select or cue a track first to start with Fade-In.";
                case "Durdurulacak aktif çalan bir ses yok.":
                    return "No actively playing audio to stop.";
                case "Susturulacak aktif çalan bir ses yok.":
                    return "No actively playing audio to fade out.";
                case "Sıralı Sahne şu anda çalmıyor.":
                    return "Sequential Stage is not currently playing.";
                case "Sıralı Sahne şu an çalmıyor. (Sağdaki kanalları da susturmak için 'Kanallar Dahil' kutusunu işaretleyin veya 'Kanalları Sustur'a basın)":
                    return "Sequential Stage is not playing. (Check 'Include Channels' or click 'Fade Channels' to fade out mixer channels)";
                case "Sağdaki 1..9 mikser kanallarında şu an çalan bir ses yok.":
                    return "No audio is currently playing on mixer channels 1..9.";
                case "Crossfade için kaynak ve hedef kanal farklı olmalıdır!":
                    return "Source and target channels must be different for Crossfade!";
                case "🎧 Ön Dinleme SOLO aktif (Sahne kanalları geçici susturuldu)":
                    return "🎧 Headphone Preview SOLO active (Stage channels temporarily muted)";
                case "🎧 Ön Dinleme SOLO kapatıldı":
                    return "🎧 Headphone Preview SOLO disabled";
                case "🗑 Çalma listesi temizlendi (Çalan sesi kurtarmak için '↩ Kurtar' veya Ctrl+Z)":
                    return "🗑 Playlist cleared (Click '↩ Recover' or press Ctrl+Z to restore playing audio)";
                case "🗑 Çalma listesi temizlendi (Geri almak için Ctrl+Z)":
                    return "🗑 Playlist cleared (Press Ctrl+Z to undo)";
                case "Dosya açılamadı veya geçersiz format.":
                    return "Could not open file or unsupported audio format.";
                case "Parça ikiye bölünmek için çok kısa.":
                    return "Track is too short to split into two.";
                case "Seçili başlangıç ve bitiş aralığı ikiye bölünmek için çok kısa.":
                    return "Selected start/end trim range is too short to split.";
                case "🔌 Sunucu bağlantısı kapatıldı.":
                    return "🔌 Disconnected from server.";
                case "Proje kaydedilemedi!":
                    return "Failed to save project!";
                case "Derlemek için önce çalma listesine veya Fuaye'ye ses dosyaları ekleyin!":
                    return "Add audio files to the playlist or Foyer first before bundling!";
                case "📁 Proje, sahne ve fuaye ses dosyaları klasöre derleniyor...":
                    return "📁 Bundling project, stage, and foyer audio files into folder...";
                case "Klasöre derleme sırasında bir hata oluştu!":
                    return "An error occurred while bundling project to folder!";
                case "Paketlemek için önce çalma listesine veya Fuaye'ye ses dosyaları ekleyin!":
                    return "Add audio files to the playlist or Foyer first before exporting a package!";
                case "📦 .plato.zip oyun paketi hazırlanıyor...":
                    return "📦 Preparing .plato.zip portable show package...";
                case "ZIP paketi oluşturulurken hata oluştu!":
                    return "An error occurred while creating the ZIP package!";
                case "Lütfen bağlanmak istediğiniz sunucu adresini (URL) girin!":
                    return "Please enter the server URL you want to connect to!";
                case "🔐 Lütfen sunucu şifresini girin! (Varsayılan: 12345)":
                    return "🔐 Please enter the server password! (Default: 12345)";
                case "❌ Sunucu bağlantı şifresi hatalı!":
                    return "❌ Incorrect server password!";
                case "Sunucuya bağlanılamadı veya sunucu kurulum dosyaları (list.php / oyunlar.json) eksik!":
                    return "Could not connect to server or server files (list.php / oyunlar.json) are missing!";
                case "Oyun dosyası bulunamadı!":
                    return "Show file not found!";
                case "Güncelleme sunucusuna şu an ulaşılamadı.":
                    return "Could not reach the update server at the moment.";
                case "Güncelleme paketi indirilemedi!":
                    return "Failed to download the update package!";
                case "👏 Final tamamlandı — Otomatik olarak ☕ Fuaye listesine geçildi ve Fuaye müziği başlatıldı.":
                    return "👏 Finale completed — Automatically switched to ☕ Foyer playlist and started Foyer music.";
                case "👏 Final tamamlandı — Otomatik olarak ☕ Fuaye listesine geçildi.":
                    return "👏 Finale completed — Automatically switched to ☕ Foyer playlist.";
                case "⚡ Otomatik Boşluk Kırpıcı aktif: Yeni eklenen seslerin başındaki/sonundaki ölü sessizlik otomatik kırpılacak.":
                    return "⚡ Auto-Trim Silence ON: Leading/trailing dead silence on newly added tracks will be trimmed automatically.";
                case "⚡ Yeni eklenen seslerde otomatik boşluk kırpma kapatıldı.":
                    return "⚡ Auto-Trim Silence on newly added tracks turned OFF.";
                case "🎲 Efektlerde Doğal Çeşitleme (Anti-Robotic) aktif.":
                case "🎲 1–9 Efektlerde Doğal Çeşitleme (Anti-Robotic) aktif edildi.":
                    return "🎲 Natural Variation on 1–9 SFX Pads (Anti-Robotic) enabled.";
                case "🎲 Efektlerde Doğal Çeşitleme (Anti-Robotic) kapatıldı.":
                case "🎲 1–9 Efektlerde Doğal Çeşitleme kapatıldı.":
                    return "🎲 Natural Variation on 1–9 SFX Pads (Anti-Robotic) disabled.";
                case "🔇 Sahne dışı ses koruması aktif edildi.":
                    return "🔇 External app audio guard enabled.";
                case "🔊 Diğer uygulamaların sesleri eski haline döndürüldü.":
                    return "🔊 External application volumes restored.";
                case "☕ Uyku ve Ekran Koruyucu Engelleyici aktif edildi.":
                    return "☕ Sleep & Screen Saver Guard enabled.";
                case "☕ Uyku ve Ekran Koruyucu Engelleyici kapatıldı.":
                    return "☕ Sleep & Screen Saver Guard disabled.";
                case "🚦 Çift basım koruması: Arka arkaya yanlışlıkla basım engellendi (1.5 sn).":
                    return "🚦 Double-press guard: Accidental repeated press blocked (1.5s).";
                case "🚦 Çift Basım Koruması (1.5 sn) aktif edildi.":
                    return "🚦 Double-Press Protection (1.5s) enabled.";
                case "🚦 Çift Basım Koruması kapatıldı.":
                    return "🚦 Double-Press Protection disabled.";
                case "📌 Her Zaman Üstte Tut aktif: GalnoVan tüm pencerelerin önünde kalacak.":
                    return "📌 Always on Top enabled: GalnoVan will stay in front of all windows.";
                case "📌 Her Zaman Üstte Tut kapatıldı.":
                    return "📌 Always on Top disabled.";
                case "🛡️ Odak Kaybı (Alt+Tab) Kalkanı aktif: Pencere odakta olmasa bile sahne kısayolları çalışır.":
                    return "🛡️ Focus Loss (Alt+Tab) Shield enabled: Stage hotkeys work even when the window is unfocused.";
                case "🛡️ Odak Kaybı (Alt+Tab) Kalkanı kapatıldı.":
                    return "🛡️ Focus Loss (Alt+Tab) Shield disabled.";
                case "🔐 Güvenli Kasa aktif: Eklenen sesler otomatik olarak proje kasasına yedeklenecek.":
                    return "🔐 Safe Vault enabled: Added audio files will be automatically backed up to the project vault.";
                case "🔐 Güvenli Kasa otomatik yedekleme kapatıldı.":
                    return "🔐 Safe Vault automatic backup disabled.";
                case "🗄️ Güvenli Kasa klasörü zaten boş (0 dosya).":
                    return "🗄️ Safe Vault folder is already empty (0 files).";
                case "⏱️ Zaman Makinesi aktif: Her değişiklik anlık yedekleniyor.":
                    return "⏱️ Time Machine enabled: Every change is backed up instantly.";
                case "⏱️ Zaman Makinesi anlık yedekleme kapatıldı.":
                    return "⏱️ Time Machine instant backup disabled.";
                case "🎚️ Master EQ: Uğultulu Salon (Bas Kes: -6 dB, Tiz: +1.5 dB) uygulandı.":
                    return "🎚️ Master EQ: Boomy Hall preset (Low: -6 dB, High: +1.5 dB) applied.";
                case "🎚️ Master EQ: Net Replik / Vokal (Mid: +3.5 dB, Tiz: +2.0 dB) uygulandı.":
                    return "🎚️ Master EQ: Clear Dialogue / Vocal preset (Mid: +3.5 dB, High: +2.0 dB) applied.";
                case "🎚️ Master EQ: Dengeli (0 dB Flat) konumuna sıfırlandı.":
                    return "🎚️ Master EQ: Reset to Flat (0 dB).";
                case "🔊 Tüm tarayıcı, uygulama ve sistem ses kilitleri sıfırlandı ve açıldı.":
                    return "🔊 All browser, app, and system audio mute locks have been reset and unmuted.";
                case "☕ Fuaye listesi boş! Önce '+ DOSYA EKLE' ile fuaye müziği ekleyin.":
                    return "☕ Foyer playlist is empty! Add foyer music using '+ ADD AUDIO' first.";
                case "🗑 Fuaye çalma listesi temizlendi (Ctrl+Z ile geri alabilirsiniz)":
                    return "🗑 Foyer playlist cleared (Press Ctrl+Z to undo)";
                case "🎭 Oyun saati geldi! Fuaye kapatıldı ve Çalma Listesi otomatik olarak açıldı.":
                    return "🎭 Show time reached! Foyer closed and Stage Cue Playlist opened automatically.";
                case "⏰ Lütfen geçerli bir oyun başlama saati girin (Örn: 20:30 veya 21:00).":
                    return "⏰ Please enter a valid show start time (e.g. 20:30 or 21:00).";
                // A chain of ordinal, case-sensitive Replace calls applied in order, each working
                // on the previous result, which is why "İçin" and "için" need separate rules.
                // Longer phrases come before shorter ones they contain. "olarak ayarlandı. Geri
                // sayım başladı!" is replaced before "olarak ayarlandı"; otherwise ". Geri sayım
                // başladı!" would stay Turkish. "KANAL 3 oynatılıyor" becomes "CHANNEL 3 playing".
                // Words no rule covers stay Turkish, so mixed-language output is possible.
                default:
                    // Generic token translation for common Turkish sentence pieces
                    return trimmed
                        .Replace("SIRALI SAHNE", "SEQUENTIAL STAGE", StringComparison.Ordinal)
                        .Replace("Sıralı Sahne'de başlatıldı", "started on Sequential Stage", StringComparison.Ordinal)
                        .Replace("Sıralı Sahne müziği yavaşça susturuluyor", "Fading out Sequential Stage audio", StringComparison.Ordinal)
                        .Replace("Sıralı Sahne ve tüm aktif kanallar yavaşça susturuluyor", "Fading out Sequential Stage and all active channels", StringComparison.Ordinal)
                        .Replace("Sıralı Sahne ve tüm aktif kanallar Plak Freni", "Stopping Sequential Stage and all active channels with Vinyl Brake", StringComparison.Ordinal)
                        .Replace("Sıralı Sahne Plak Freni", "Stopping Sequential Stage with Vinyl Brake", StringComparison.Ordinal)
                        .Replace("Sağdaki 1..9 kanallar korundu", "Mixer channels 1..9 preserved", StringComparison.Ordinal)
                        .Replace("KANAL ", "CHANNEL ", StringComparison.Ordinal)
                        .Replace("Kanal Çıkışı yönlendirildi:", "Stage Channel Output routed to:", StringComparison.Ordinal)
                        .Replace("3. Çıkış (Sahne İçi Hoparlör) yönlendirildi:", "3rd Aux Output (On-Stage Speaker) routed to:", StringComparison.Ordinal)
                        .Replace("Liste Çıkışı (Ön Dinleme) yönlendirildi:", "Preview Output (Headphones) routed to:", StringComparison.Ordinal)
                        .Replace("Varsayılan Ses Çıkışı", "Default Audio Output", StringComparison.Ordinal)
                        .Replace("Ses çıkış aygıtları yenilendi", "Audio output devices refreshed", StringComparison.Ordinal)
                        .Replace("aktif ses kartı/kulaklık algılandı", "active audio devices detected", StringComparison.Ordinal)
                        .Replace("bilgileri güncellendi", "details updated", StringComparison.Ordinal)
                        .Replace("oto-zincir açıldı.", "Auto-Follow enabled.", StringComparison.Ordinal)
                        .Replace("oto-zincir kapatıldı.", "Auto-Follow disabled.", StringComparison.Ordinal)
                        .Replace("geçişli zincir kapatıldı.", "Crossfade Chain disabled.", StringComparison.Ordinal)
                        .Replace("geçişli zincir (", "Crossfade Chain (", StringComparison.Ordinal)
                        .Replace("sn Fade-In/Out) açıldı.", "s Fade-In/Out) enabled.", StringComparison.Ordinal)
                        .Replace("Final Şarkısı yapıldı.", "set as Finale Track.", StringComparison.Ordinal)
                        .Replace("Final Şarkısı iptal edildi.", "removed as Finale Track.", StringComparison.Ordinal)
                        .Replace("boşlukları kırpıldı", "silence trimmed", StringComparison.Ordinal)
                        .Replace("başında veya sonunda kırpılacak sessiz boşluk bulunamadı.", "has no leading or trailing silence to trim.", StringComparison.Ordinal)
                        .Replace("standart sahne seviyesine eşitlendi", "normalized to standard stage loudness", StringComparison.Ordinal)
                        .Replace("analiz edilemedi.", "could not be analyzed.", StringComparison.Ordinal)
                        .Replace("parça analiz ediliyor ve ses seviyeleri dengeleniyor...", "tracks being analyzed and normalized...", StringComparison.Ordinal)
                        .Replace("Çalma listesindeki ", "Normalized ", StringComparison.Ordinal)
                        .Replace(" parçanın ses seviyesi standart sahne dengesine eşitlendi!", " tracks in playlist to standard stage loudness!", StringComparison.Ordinal)
                        .Replace("Hoparlör Yönü:", "Speaker Pan:", StringComparison.Ordinal)
                        .Replace("⦿ Merkez (C)", "⦿ Center (C)", StringComparison.Ordinal)
                        .Replace("Sol (L)", "Left (L)", StringComparison.Ordinal)
                        .Replace("Sağ (R)", "Right (R)", StringComparison.Ordinal)
                        .Replace("🚪 Kapı Arkası / Yan Oda", "🚪 Behind Door / Next Room", StringComparison.Ordinal)
                        .Replace("☎️ Telefon / Telsiz", "☎️ Telephone / Walkie-Talkie", StringComparison.Ordinal)
                        .Replace("📻 Eski Radyo / Gramofon", "📻 Vintage Radio / Gramophone", StringComparison.Ordinal)
                        .Replace("🏛️ İç Ses / Mağara Yankısı", "🏛️ Inner Voice / Cave Reverb", StringComparison.Ordinal)
                        .Replace("🎵 Normal (Filtresiz)", "🎵 Normal (No Filter)", StringComparison.Ordinal)
                        .Replace("dosyası başarıyla bağlandı", "file relinked successfully", StringComparison.Ordinal)
                        .Replace("ses dosyası listeye eklendi", "audio files added to playlist", StringComparison.Ordinal)
                        .Replace("Klasörden ", "Added ", StringComparison.Ordinal)
                        .Replace(" ses dosyası eklendi", " audio files from folder", StringComparison.Ordinal)
                        .Replace("bölüm ayracı eklendi (✂ ile adını değiştirebilir, 🎨 ile rengini seçebilirsiniz)", "act/section divider added (Use ✏ to rename, 🎨 to change color)", StringComparison.Ordinal)
                        .Replace("silindi (Çalan sesi kurtarmak için '↩ Kurtar' veya Ctrl+Z)", "removed (Click '↩ Recover' or Ctrl+Z to restore playing audio)", StringComparison.Ordinal)
                        .Replace("silindi (Geri almak için Ctrl+Z)", "removed (Press Ctrl+Z to undo)", StringComparison.Ordinal)
                        .Replace("↩ Geri Alındı:", "↩ Undone:", StringComparison.Ordinal)
                        .Replace("↪ İleri Alındı:", "↪ Redone:", StringComparison.Ordinal)
                        .Replace("Kalan Geri Al:", "Undo remaining:", StringComparison.Ordinal)
                        .Replace("Kalan İleri Al:", "Redo remaining:", StringComparison.Ordinal)
                        .Replace("🔒 Sahne Kilidi açık!", "🔒 Stage Lock is active!", StringComparison.Ordinal)
                        .Replace("işlemi kilitliyken engellendi", "action blocked while locked", StringComparison.Ordinal)
                        .Replace("hazırlandı", "cued & ready", StringComparison.Ordinal)
                        .Replace("oynatılıyor", "playing", StringComparison.Ordinal)
                        .Replace("duraklatıldı", "paused", StringComparison.Ordinal)
                        .Replace("boşaltıldı", "ejected", StringComparison.Ordinal)
                        .Replace("kaldırıldı", "removed", StringComparison.Ordinal)
                        .Replace("eklendi (", "added (", StringComparison.Ordinal)
                        .Replace("yavaşça başlatılıyor", "fading in", StringComparison.Ordinal)
                        .Replace("yavaşça susturuluyor", "fading out", StringComparison.Ordinal)
                        .Replace("şu anda çalmıyor.", "is not currently playing.", StringComparison.Ordinal)
                        .Replace("döngü: AÇIK", "Loop: ON", StringComparison.Ordinal)
                        .Replace("döngü: KAPALI", "Loop: OFF", StringComparison.Ordinal)
                        .Replace("Köprü döngüsünden çıkılıyor — Parça doğal finaline (Outro) ilerliyor!", "Exiting bridge loop — Track flowing into Outro!", StringComparison.Ordinal)
                        .Replace("Plak Freni (Vinyl Brake) durdurma süresi", "Vinyl Brake stop duration set to", StringComparison.Ordinal)
                        .Replace("Plak Freni (", "Vinyl Brake (", StringComparison.Ordinal)
                        .Replace(") ile durduruluyor...", ") stopping...", StringComparison.Ordinal)
                        .Replace("saniye olarak ayarlandı.", "seconds.", StringComparison.Ordinal)
                        .Replace("olarak ayarlandı. Geri sayım başladı!", "set. Countdown started!", StringComparison.Ordinal)
                        .Replace("olarak ayarlandı", "set", StringComparison.Ordinal)
                        .Replace("Proje kaydedildi:", "Project saved:", StringComparison.Ordinal)
                        .Replace("Proje adı ", "Project renamed to ", StringComparison.Ordinal)
                        .Replace(" olarak güncellendi", "", StringComparison.Ordinal)
                        .Replace("Zaman Makinesi: Son oturum kaldığı parçadan geri yüklendi", "Time Machine: Previous session restored from last active cue", StringComparison.Ordinal)
                        .Replace("yüklendi (", "loaded (", StringComparison.Ordinal)
                        .Replace(" parça)", " tracks)", StringComparison.Ordinal)
                        .Replace("· Sıradaki:", "· Next:", StringComparison.Ordinal)
                        .Replace("⏭ Sıradaki parça:", "⏭ Next cue:", StringComparison.Ordinal)
                        .Replace("Otomatik Zincir:", "Auto-Follow Chain:", StringComparison.Ordinal)
                        .Replace("otomatik başlatıldı", "started automatically", StringComparison.Ordinal)
                        .Replace("Geçişli Zincir (Crossfade):", "Crossfade Chain:", StringComparison.Ordinal)
                        .Replace("Standart Sahne Seviyesi hesaplandı:", "Standard Stage Loudness calculated:", StringComparison.Ordinal)
                        .Replace("Boşluk algılandı ve dolduruldu: Başlangıç", "Silence detected & applied: Start", StringComparison.Ordinal)
                        .Replace("• Bitiş", "• End", StringComparison.Ordinal)
                        .Replace("noktasından [1. Bölüm] ve [2. Bölüm] olarak ikiye bölündü!", "split into [Part 1] and [Part 2]!", StringComparison.Ordinal)
                        .Replace("Konuşma Altı (Fona Çekme) aktif: Genel ses", "Talkover (Ducking) ON: Master volume", StringComparison.Ordinal)
                        .Replace("Konuşma Altı kapatıldı: Genel ses", "Talkover OFF: Master volume", StringComparison.Ordinal)
                        .Replace("sn içinde", "in", StringComparison.Ordinal)
                        .Replace("'ye çekiliyor (K)", " (K)", StringComparison.Ordinal)
                        .Replace("'e yükseltiliyor (K)", " (K)", StringComparison.Ordinal)
                        .Replace("Konuşma Altı [K] hedef ses seviyesi:", "Talkover [K] target level:", StringComparison.Ordinal)
                        .Replace("Konuşma Altı [K] geçiş süresi:", "Talkover [K] fade time:", StringComparison.Ordinal)
                        .Replace("Yavaş Sustur [F] süresi:", "Fade Out [F] duration:", StringComparison.Ordinal)
                        .Replace("Güvenli Kasa temizlendi (", "Safe Vault cleared (", StringComparison.Ordinal)
                        .Replace(" yedek dosya silindi).", " backup files deleted).", StringComparison.Ordinal)
                        .Replace("sunucudan Oyunlar klasörüne indiriliyor...", "downloading from server to Shows folder...", StringComparison.Ordinal)
                        .Replace("sunucudan indirilemedi! İnternet bağlantınızı kontrol edin.", "failed to download from server! Check your internet connection.", StringComparison.Ordinal)
                        .Replace("Oyunlar klasörüne indirildi ve sahneye yükleniyor!", "downloaded to Shows folder and loading to stage!", StringComparison.Ordinal)
                        .Replace("sahneye yükleniyor...", "loading to stage...", StringComparison.Ordinal)
                        .Replace("İndirme hatası:", "Download error:", StringComparison.Ordinal)
                        .Replace("Oyunlar klasörü değiştirildi:", "Shows folder changed:", StringComparison.Ordinal)
                        .Replace("müzik Fuaye çalma listesine eklendi", "tracks added to Foyer playlist", StringComparison.Ordinal)
                        .Replace("müzik Fuaye listesine eklendi", "tracks added to Foyer playlist", StringComparison.Ordinal)
                        .Replace("başlatılıyor (Fuaye müziği %10 seviyesine çekiliyor)...", "starting (Foyer music ducking to 10%)...", StringComparison.Ordinal)
                        .Replace("varsayılan anons sesine sıfırlandı.", "reset to default announcement audio.", StringComparison.Ordinal)
                        .Replace("Anonslar klasörüne yüklendi ve aktif edildi.", "loaded to Announcements folder and enabled.", StringComparison.Ordinal)
                        .Replace("İçin henüz bir ses dosyası seçilmemiş!", "has no audio file selected yet!", StringComparison.Ordinal)
                        .Replace("için henüz bir ses dosyası seçilmemiş!", "has no audio file selected yet!", StringComparison.Ordinal)
                        .Replace("Oyun saati ", "Show time ", StringComparison.Ordinal)
                        .Replace(" sn)", "s)", StringComparison.Ordinal)
                        .Replace(" sn ", "s ", StringComparison.Ordinal);
            }
        }
    }
}
