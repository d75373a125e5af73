namespace LorsaLio.LocalSound.Features.Misc;

public static class EnvironmentHelper
{
    /// <summary>
    /// True in a Debug build: the window then offers its context menu and developer tools.
    /// </summary>
#if DEBUG
    public static bool IsDebug => true;
#else
    public static bool IsDebug => false;
#endif
}
