using System.Collections.Generic;
using System.IO;
using LordeVio.Settings;
using Xunit;

namespace LordeVio.Tests
{
    /// <summary>
    /// Tests that write Settings.json share this collection, so they never run at the same time.
    /// </summary>
    [Collection("Settings.json")]
    public class ShortcutSettingsTests
    {
        [Fact]
        public void ShortcutMapsSavedByTheStudioAreReadBackAtTheNextStart()
        {
            File.Delete(SettingsManager.SettingsFilePath);

            // First start: no file, so the maps are empty and HotkeyManager keeps its defaults.
            var firstStart = new SettingsManager();
            Assert.Empty(firstStart.Current.ActionShortcuts);
            Assert.Empty(firstStart.Current.ChannelShortcuts);
            Assert.Empty(firstStart.Current.EffectShortcuts);

            // The maps as HotkeyManager.SyncToAppSettings writes them: a moved GO, a cleared
            // channel (empty text) and a pad on a letter key.
            firstStart.Current.ActionShortcuts = new Dictionary<string, string> { ["PlayPause"] = "Shift+Space", ["ClearAllChannels"] = "" };
            firstStart.Current.ChannelShortcuts = new Dictionary<string, string> { ["1"] = "F1", ["2"] = "" };
            firstStart.Current.EffectShortcuts = new Dictionary<string, string> { ["1"] = "Q" };
            firstStart.Save();

            var nextStart = new SettingsManager();
            Assert.Equal(firstStart.Current.ActionShortcuts, nextStart.Current.ActionShortcuts);
            Assert.Equal(firstStart.Current.ChannelShortcuts, nextStart.Current.ChannelShortcuts);
            Assert.Equal(firstStart.Current.EffectShortcuts, nextStart.Current.EffectShortcuts);
        }
    }
}
