using System.Runtime.Versioning;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// What the installer hooks register with Windows for the app's executable.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsRegistration
{
    public static void Register(string exePath) => throw new NotImplementedException("[windows]");

    public static void Unregister() => throw new NotImplementedException("[windows]");
}
