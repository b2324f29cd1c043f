using System;
using System.IO;

namespace LordeVio.Projects
{
    /// <summary>
    /// Project files and the folders the program keeps its own data in.
    /// </summary>
    public class ProjectService
    {
        /// <summary>
        /// The program's data folder under the user's application data (settings, vault, caches);
        /// created on first use.
        /// </summary>
        public static string GetAppDataFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LordeVio");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
