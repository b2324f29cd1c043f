namespace LordeVio.Services;

/// <summary>
/// A tone or vocal-cue button of the announcement editor: the tag inserted into the text in the
/// UI language, the English tag sent to ElevenLabs, and whether it is a vocal cue (a sigh) that
/// goes after the tone tag.
/// </summary>
public sealed record TtsEmotionTagOption(string Label, string BracketTag, string WireTag, bool IsVocalCue, string Tooltip);
