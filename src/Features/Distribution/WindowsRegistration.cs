using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using LorsaLio.LocalSound.Controllers;
using LorsaLio.LocalSound.Features.Background;
using Microsoft.Win32;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// What the installer hooks register with Windows for the app's executable, per user as Velopack installs:
/// the name and icon behind the app's AppUserModelID (the taskbar and the media controls show the window
/// under it), and "Open with" for the audio files it plays when they're handed to it on the command line.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsRegistration
{
    private const string AppUserModelIdKey = @"Software\Classes\AppUserModelId\" + Program.WindowsAppUserModelId;
    private const string ApplicationKey = @"Software\Classes\Applications\LocalSound.exe";
    private const int SHCNE_ASSOCCHANGED = 0x08000000;

    public static void Register(string exePath)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(AppUserModelIdKey))
        {
            key.SetValue("DisplayName", NowPlaying.AppName);
            // The window's icon file, beside the program.
            key.SetValue("IconUri", Path.Combine(Path.GetDirectoryName(exePath)!, "LocalSound.ico"));
        }
        using (var key = Registry.CurrentUser.CreateSubKey(ApplicationKey))
        {
            key.SetValue("FriendlyAppName", NowPlaying.AppName);
            using (var command = key.CreateSubKey(@"shell\open\command"))
                command.SetValue(null, $"\"{exePath}\" \"%1\"");
            // The types the library takes in, e.g. "*.mp3" as ".mp3".
            using var types = key.CreateSubKey("SupportedTypes");
            foreach (var pattern in LibraryController.DefaultExtensions.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
                types.SetValue(pattern.TrimStart('*'), "");
        }
        SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
    }

    public static void Unregister()
    {
        Registry.CurrentUser.DeleteSubKeyTree(AppUserModelIdKey, throwOnMissingSubKey: false);
        Registry.CurrentUser.DeleteSubKeyTree(ApplicationKey, throwOnMissingSubKey: false);
        SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
    }

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags, nint item1, nint item2);
}
