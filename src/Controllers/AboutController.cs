using System.ComponentModel;
using System.Diagnostics;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The main nav's Help menu, the about dialog, and the website links, which open in the system
/// browser only when AboutViewModel.FindWebsite knows them.
/// </summary>
public class AboutController(IMultiLanguageService multiLanguageService, IStatusService statusService) : Controller
{
    public IActionResult MainNav()
    {
        string language = multiLanguageService.CurrentLanguageCode;
        PlayerMenuItem Website(string key, string icon, string url) =>
            new() { Text = multiLanguageService.GetValue(key), Icon = icon, Href = "/about/website?url=" + Uri.EscapeDataString(url) };

        var menu = new PlayerMenuViewModel();
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/help/about"), Icon = "fa-info-circle", Href = "/about", OpenInPopup = true });
        menu.Items.Add(PlayerMenuItem.NewSeparator());
        menu.Items.Add(Website("mainNav/help/support", "fa-life-ring", AboutViewModel.WebsiteUrl(AboutViewModel.SupportPath, language)));
        menu.Items.Add(Website("mainNav/help/releaseHistory", "fa-history", AboutViewModel.WebsiteUrl(AboutViewModel.ReleaseHistoryPath, language)));
        menu.Items.Add(Website("mainNav/help/featureRequests", "fa-lightbulb", AboutViewModel.WebsiteUrl(AboutViewModel.FeatureRequestsPath, language)));
        menu.Items.Add(Website("mainNav/help/website", "fa-globe", AboutViewModel.Url));
        return PartialView("~/Views/Player/MainNavSound.cshtml", menu);
    }

    public IActionResult Index() => PartialView(new AboutViewModel { PopupID = Popup.About, Version = Program.GetFullVersion() });

    /// <summary>
    /// Opens a website page in the system browser; any other address is refused.
    /// </summary>
    [HttpPost]
    public IActionResult Website(string url)
    {
        if (!OpenWebsite(url, multiLanguageService, statusService))
        {
            return BadRequest(new { message = multiLanguageService.GetValue("about/websiteRefused") });
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Starts the system browser (xdg-open on Linux) on the address FindWebsite gives; false when it
    /// knows none.
    /// </summary>
    public static bool OpenWebsite(string? url, IMultiLanguageService multiLanguageService, IStatusService statusService)
    {
        string? website = AboutViewModel.FindWebsite(url);
        if (website == null)
        {
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo(website) { UseShellExecute = true })?.Dispose();
        }
        catch (Win32Exception)
        {
            // No browser to hand it to: the user gets the address instead.
            statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("about/noBrowser", website), 0, 0);
        }
        return true;
    }
}
