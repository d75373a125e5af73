namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Brings the window to front on Linux desktops with the launch's startup id.
/// </summary>
public static class GtkActivation
{
    // X11 startup notification, then Wayland's xdg-activation.
    private static readonly string[] StartupIdVariables = ["DESKTOP_STARTUP_ID", "XDG_ACTIVATION_TOKEN"];

    /// <summary>
    /// The desktop's startup id for this launch, or "" when it gave none. Both variables are
    /// removed, so processes started from here don't claim the launch as theirs.
    /// </summary>
    public static string LaunchStartupId()
    {
        string id = "";
        foreach (string name in StartupIdVariables)
        {
            if (id.Length == 0)
                id = Environment.GetEnvironmentVariable(name) ?? "";
            Environment.SetEnvironmentVariable(name, null);
        }
        return id;
    }

    /// <summary>
    /// Presents the app's GTK window; call it on the GTK thread. True only when it was presented with
    /// a startup id, which lets the desktop give it the focus; without one GTK's request may be
    /// refused, so the caller raises the window itself too. False where there's no GTK or no window.
    /// </summary>
    public static bool Present(string? startupId)
    {
        if (!OperatingSystem.IsLinux())
            return false;
        try
        {
            nint window = GtkNative.FindAppWindow();
            if (window == 0)
                return false;
            bool hasId = !string.IsNullOrEmpty(startupId);
            if (hasId)
                GtkNative.gtk_window_set_startup_id(window, startupId!);
            GtkNative.gtk_window_present(window);
            return hasId;
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            return false;
        }
    }
}
