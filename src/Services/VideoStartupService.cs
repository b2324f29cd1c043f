/*
 * Derives resolution tiers and a display badge from probed video dimensions, and lets a
 * compatibility report decide whether a video's original resolution can be kept.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Windows;

namespace LordeVio.Services;

public readonly record struct ProbedVideoMetadata(
    TimeSpan Duration,
    int Width,
    int Height)
{
    /// <summary>
    /// Effectively any width over 2560 or height over 1440 counts, so 2560×1600 is 4K.
    /// </summary>
    public bool Is4KOrHigher =>
        Width >= 3200 || Height >= 1800 ||
        Width > 2560 || Height > 1440;

    public bool Is2KOrHigher =>
        Width >= 2200 || Height >= 1300;

    public string ResolutionBadge
    {
        get
        {
            if (Width <= 0 || Height <= 0) return string.Empty;
            // Tiers are checked from highest down, so each size gets the first badge it meets;
            // 640×480 falls through to "640×480".
            if (Is4KOrHigher) return "4K";
            if (Is2KOrHigher) return "2K";
            if (Height >= 1000 || Width >= 1800) return "1080p";
            if (Height >= 700) return "720p";
            return $"{Width}×{Height}";
        }
    }
}

public readonly record struct VideoCompatibilityReport(
    bool NeedsConversion,
    bool IsUnsupportedFormat,
    bool Is4KOrHigher,
    string ReasonBadge,
    int Width,
    int Height,
    TimeSpan Duration)
{
    /// <summary>
    /// These are exactly the positive sizes that Is4KOrHigher rejects.
    /// </summary>
    public bool ShouldPreserveOriginalResolution =>
        Width > 0 && Height > 0 && Width <= 2560 && Height <= 1440;
}
