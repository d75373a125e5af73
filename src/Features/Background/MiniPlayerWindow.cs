using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using LorsaLio.LocalSound.Features.Themes;
using Photino.NET;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Native window helpers for the mini player.
/// </summary>
public static class MiniPlayerWindow
{
    private const int DefaultContentHeight = 120;
    // The player's narrowest content in CSS px, on every theme.
    private const int MinimumContentWidth = 300;
    private const uint DefaultDpi = 96;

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

    /// <summary>
    /// The smallest window that shows the player's content whole. On Windows (a real handle) that is the
    /// outer window at the window's DPI; elsewhere (handle 0) Photino sizes the content itself.
    /// </summary>
    public static Size GetMinimumSize(nint handle, int contentHeight)
    {
        if (!OperatingSystem.IsWindows() || handle == 0)
            return new Size(MinimumContentWidth, contentHeight);
        uint dpi = GetDpi(handle);
        var rect = new NativeMethods.Rect { Right = Scale(MinimumContentWidth, dpi), Bottom = Scale(contentHeight, dpi) };
        // The frame and title bar around that content, as this window's styles draw them at this DPI.
        uint style = (uint)NativeMethods.GetWindowLongPtrW(handle, NativeMethods.GWL_STYLE);
        uint exStyle = (uint)NativeMethods.GetWindowLongPtrW(handle, NativeMethods.GWL_EXSTYLE);
        if (!NativeMethods.AdjustWindowRectExForDpi(ref rect, style, false, exStyle, dpi))
            throw new Win32Exception();
        return new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);
    }

    /// <summary>The window's DPI on Windows; 96 elsewhere and without a handle.</summary>
    public static uint GetDpi(nint handle)
    {
        if (!OperatingSystem.IsWindows() || handle == 0)
            return DefaultDpi;
        uint dpi = NativeMethods.GetDpiForWindow(handle);
        return dpi == 0 ? DefaultDpi : dpi;
    }

    /// <summary>CSS px to device pixels, rounded up so the content is never cut.</summary>
    private static int Scale(int cssPixels, uint dpi) => (int)Math.Ceiling(cssPixels * dpi / (double)DefaultDpi);

    /// <summary>The mini player's content height in CSS px for the theme.</summary>
    public static int GetContentHeight(Theme theme) =>
        ContentHeights.GetValueOrDefault(theme.Code, DefaultContentHeight);

    [SupportedOSPlatform("windows")]
    private static class NativeMethods
    {
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;

        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        public static extern uint GetDpiForWindow(nint hwnd);

        [DllImport("user32.dll")]
        public static extern nint GetWindowLongPtrW(nint hwnd, int index);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AdjustWindowRectExForDpi(ref Rect rect, uint style, bool menu, uint exStyle, uint dpi);
    }
}
