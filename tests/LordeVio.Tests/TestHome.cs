using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LordeVio.Tests
{
    internal static class TestHome
    {
        /// <summary>
        /// The code keeps its files under Environment.SpecialFolder paths (Documents, application
        /// data), which on Linux come from HOME and the XDG variables and count only when the folder
        /// exists. The tests point them at a temporary home, removed when the run ends, so no test
        /// touches the real user folders.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            string home = Directory.CreateTempSubdirectory("lordevio-home-").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            foreach (var dir in new[] { "Documents", ".config", Path.Combine(".local", "share") })
                Directory.CreateDirectory(Path.Combine(home, dir));
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try { Directory.Delete(home, true); } catch { }
            };
        }
    }
}
