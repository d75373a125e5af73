using System;

namespace LorsaLio.LocalSound.Features.Themes;

/// <summary>
/// Where the player scene's backdrop comes from: a theme style class, or the
/// ambient extraction.
/// </summary>
public class PlayerBackground
{
    public string Style { get; init; }

    /// <summary>
    /// Style and AmbientColors are both init-only and fixed once constructed.
    /// </summary>
    public AmbientColors AmbientColors { get; init; }
}

/// <summary>
/// Two sets of colors extracted from the scene image: <c>Frequent</c> colors are
/// the dominant, distinctive ones, <c>Contrasting</c> colors are picked for
/// contrast against those rather than for dominance.
/// </summary>
public class AmbientColors
{
    /// <summary>
    /// Both color sets default to empty arrays rather than null.
    /// </summary>
    public string[] Frequent { get; init; } = Array.Empty<string>();

    public string[] Contrasting { get; init; } = Array.Empty<string>();
}
