using System;
using System.IO;
using System.Text.Json;
using LordeVio.Projects;

namespace LordeVio.Settings
{
    /// <summary>
    /// Loads the settings from Settings.json in the app-data folder at construction and writes
    /// them back on Save(). A missing or unreadable file gives the defaults.
    /// </summary>
    public class SettingsManager
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        public AppSettings Current { get; }

        public static string SettingsFilePath => Path.Combine(ProjectService.GetAppDataFolder(), "Settings.json");

        public SettingsManager()
        {
            Current = Load();
        }

        private static AppSettings Load()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFilePath), JsonOptions) ?? new AppSettings();
                }
            }
            catch { }
            return new AppSettings();
        }

        public void Save()
        {
            try
            {
                File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(Current, JsonOptions));
            }
            catch { }
        }
    }
}
