namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Brings the window to front on Linux desktops with the launch's startup id.
/// </summary>
public static class GtkActivation
{
    public static string LaunchStartupId() => throw new NotImplementedException("[start]");

    public static bool Present(string? startupId) => throw new NotImplementedException("[start]");
}
