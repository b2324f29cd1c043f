using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace LordeVio.Tests
{
    internal static class TestCulture
    {
        /// <summary>
        /// LocalizationService picks its language once, from the UI culture, when it is first
        /// used; switching it later needs WPF's dispatcher. The tests run it in English.
        /// </summary>
        [ModuleInitializer]
        internal static void UseEnglish()
        {
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        }

        /// <summary>
        /// App-data and Documents (Environment.SpecialFolder) point into a fresh temp folder, so no
        /// test reads or writes the real user's settings, vault or show folders. The folders must
        /// exist, or GetFolderPath returns an empty path. The folder goes when the test run ends.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryUserFolders()
        {
            string home = Path.Combine(Path.GetTempPath(), "lordevio_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try { Directory.Delete(home, true); } catch (IOException) { }
            };
        }
    }
}
