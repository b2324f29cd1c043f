namespace LordeVio.Models;

/// <summary>
/// A single rendered line of a cue note. <c>Prefix</c> is the marker
/// shown before the text; <c>IsContinuation</c> marks a line that
/// continues the previous one.
/// </summary>
public sealed record CueNoteDisplayLine(string Prefix, string Text, bool IsContinuation);
