/*
 * Carries one stage playback's file, transition, timing, volume and end settings as an immutable
 * record compared by value.
 */
using LordeVio.Models;

namespace LordeVio.Views;

public sealed record StagePlaybackRequest(
    string FilePath,
    string TransitionType,
    double FadeSeconds,
    bool Loop,
    string FitMode,
    double StartTimeSeconds,
    double EndTimeSeconds,
    float TargetVolume,
    double AudioFadeInSeconds,
    ProjectionEndBehavior EndBehavior);
