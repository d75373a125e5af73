namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Facts about the build the program runs from.
/// </summary>
public static class EnvironmentHelper
{
    /// <summary>True in a Debug build: the window then offers its context menu and developer tools.</summary>
#if DEBUG
    public static bool IsDebug => true;
#else
    public static bool IsDebug => false;
#endif
}
