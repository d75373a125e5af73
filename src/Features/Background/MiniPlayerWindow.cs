using System.Drawing;
using LorsaLio.LocalSound.Features.Themes;
using Photino.NET;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Native window helpers for the mini player.
/// </summary>
public static class MiniPlayerWindow
{
    private const int DefaultContentHeight = 120;

    // The player's height in CSS px per theme code; the themes' paddings and fonts differ.
    private static readonly Dictionary<string, int> ContentHeights = new()
    {
        ["dark"] = 120,
        ["ambient"] = 120,
        ["eighties"] = 132,
        ["nineties"] = 128,
        ["light"] = 120,
    };

    /// <summary>Whether the window can be kept on top. Touches no window system: it runs with no display too.</summary>
    public static bool CanPin() => OperatingSystem.IsLinux() || OperatingSystem.IsWindows();

    /// <summary>Keeps the window above the others or lets it go, through Photino.</summary>
    public static void SetTopMost(PhotinoWindow window, bool topMost) => window.SetTopMost(topMost);

    public static Size GetMinimumSize(nint handle, int contentHeight) => throw new NotImplementedException("[windows]");

    public static uint GetDpi(nint handle) => throw new NotImplementedException("[windows]");

    /// <summary>The mini player's content height in CSS px for the theme.</summary>
    public static int GetContentHeight(Theme theme) =>
        ContentHeights.GetValueOrDefault(theme.Code, DefaultContentHeight);
}
