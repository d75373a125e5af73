namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// Checks for, downloads and applies updates of an installed app.
/// </summary>
public class AppUpdateService
{
    public void Begin() => throw new NotImplementedException("[settings]");
}
