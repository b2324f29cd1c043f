namespace LordeVio.Services;

/// <summary>
/// One speaker in the studio's voice list: an ElevenLabs voice id, or "local_male" /
/// "local_female" for the Windows voices.
/// </summary>
public sealed record ElevenLabsVoiceOption(string Id, string Name, string Style);
