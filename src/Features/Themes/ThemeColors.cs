/*
 * Maps a theme code to a fixed pair of window colors, a background and a foreground hex string,
 * through a single switch.
 */
namespace LorsaLio.LocalSound.Features.Themes;

/// <summary>
/// The two window colors of each theme: its base and its text.
/// </summary>
public static class ThemeColors
{
    /// <summary>
    /// Matching is exact and case-sensitive; both out parameters are assigned on every path.
    /// </summary>
    public static void GetWindowColors(string themeCode, out string background, out string foreground)
    {
        switch (themeCode)
        {
            case "dark":
                background = "#191c21";
                foreground = "#ffffff";
                break;
            case "ambient":
                background = "#121418";
                foreground = "#ffffff";
                break;
            case "eighties":
                background = "#0a0f13";
                foreground = "#ffffff";
                break;
            case "nineties":
                background = "#bcb5bf";
                foreground = "#2b2a30";
                break;
            case "light":
                background = "#e8e7eb";
                foreground = "#0c0c0d";
                break;
            // Unknown codes, mismatched case and null all land here and get white with black text.
            default:
                background = "#ffffff";
                foreground = "#000000";
                break;
        }
    }
}
