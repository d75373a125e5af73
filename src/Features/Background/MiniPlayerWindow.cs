using System.Drawing;
using LorsaLio.LocalSound.Features.Themes;
using Photino.NET;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Native window helpers for the mini player.
/// </summary>
public static class MiniPlayerWindow
{
    public static bool CanPin() => throw new NotImplementedException("[start]");

    public static void SetTopMost(PhotinoWindow window, bool topMost) => throw new NotImplementedException("[start]");

    public static Size GetMinimumSize(nint handle, int contentHeight) => throw new NotImplementedException("[windows]");

    public static uint GetDpi(nint handle) => throw new NotImplementedException("[windows]");

    public static int GetContentHeight(Theme theme) => throw new NotImplementedException("[start]");
}
