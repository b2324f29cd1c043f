using System.Collections.Generic;

namespace LordeVio.Services
{
    /// <summary>
    /// The update feed's answer: the newest version, what it changes (one line per item) and its
    /// setup file. Read with case-insensitive names, so the server's camelCase fields map here.
    /// </summary>
    public sealed class UpdateInfo
    {
        public string Version { get; set; } = string.Empty;
        public List<string> Changelog { get; set; } = new List<string>();
        public string DownloadUrl { get; set; } = string.Empty;
        public long SizeBytes { get; set; }
        public string SizeFormatted { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
    }
}
