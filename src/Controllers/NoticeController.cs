using LorsaLio.LocalSound.Features.Distribution;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The notice popup the page opens when the status says a notice is pending.
/// </summary>
public class NoticeController(NoticeService noticeService, IUserSettingsService userSettingsService, IStatusService statusService,
    IMultiLanguageService multiLanguageService) : Controller
{
    /// <summary>
    /// The pending notice, shown once; nothing when none is pending.
    /// </summary>
    [HttpGet]
    public IActionResult Index()
    {
        NoticeViewModel? notice = noticeService.TakeNotice();
        return notice == null ? NoContent() : PartialView(notice);
    }

    /// <summary>
    /// Closes the notice, keeping its hide news choice; a site link of the notice posts its url.
    /// </summary>
    [HttpPost]
    public IActionResult Index(NoticeNewsForm form, string? url)
    {
        if (form.HideNews)
        {
            userSettingsService.UserSettings.ShowNews = false;
            userSettingsService.Save();
        }
        if (url != null && !AboutController.OpenWebsite(url, multiLanguageService, statusService))
        {
            return BadRequest(new { message = multiLanguageService.GetValue("about/websiteRefused") });
        }
        return Ok(statusService.GetStatusViewModel());
    }
}
