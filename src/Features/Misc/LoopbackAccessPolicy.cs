using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Browser access allowed: the root address itself hands out the cookie, so a browser on this
/// machine opening it is admitted; otherwise only the splash address does.
/// </summary>
public class LoopbackAccessPolicy(IUserSettingsService userSettingsService) : ILoopbackAccessPolicy
{
    public bool AllowCookieOnRoot => userSettingsService.UserSettings.AllowBrowserAccess;
}
