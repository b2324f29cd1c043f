using System.Collections.Generic;

namespace LordeVio.Services
{
    /// <summary>
    /// The library server's answer to api.php?action=catalog: this PC's AI authorization, the
    /// ElevenLabs voices, the show packages and the sounds. Read with case-insensitive names, so
    /// the server's camelCase fields map onto these properties.
    /// </summary>
    public sealed class LibraryCatalogResponseDto
    {
        public bool Ok { get; set; }
        public DeviceDto? Device { get; set; }
        public List<VoiceDto>? Voices { get; set; }
        public List<ShowDto>? Shows { get; set; }
        public List<SoundDto>? Sounds { get; set; }

        /// <summary>What the server has assigned to the device id sent with the request.</summary>
        public sealed class DeviceDto
        {
            public bool AiAuthorized { get; set; }
            public int AiMonthlyLimit { get; set; }
            public int AiUsedChars { get; set; }
            public string? Alias { get; set; }
        }

        public sealed class VoiceDto
        {
            public string? Id { get; set; }
            public string? Name { get; set; }
            public string? Style { get; set; }
        }

        /// <summary>A show package (.plato.zip) offered for download.</summary>
        public sealed class ShowDto
        {
            public string? Title { get; set; }
            public string? Description { get; set; }
            public string? FileName { get; set; }
            public string? DownloadUrl { get; set; }
            public long SizeBytes { get; set; }
            public string? SizeFormatted { get; set; }
            public string? Date { get; set; }
            public bool IsPrivateForDevice { get; set; }
        }

        public sealed class SoundDto
        {
            public string? Id { get; set; }
            public string? Title { get; set; }
            public string? Description { get; set; }
            public string? Category { get; set; }
            public string? Icon { get; set; }
            public string? FileName { get; set; }
            public long SizeBytes { get; set; }
            public string? SizeFormatted { get; set; }
            public double DurationSeconds { get; set; }
            public bool IsPrivateForDevice { get; set; }
            public string? DownloadUrl { get; set; }
            public string? PreviewUrl { get; set; }
        }
    }
}
