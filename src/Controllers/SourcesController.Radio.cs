using System.ComponentModel;
using System.Diagnostics;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The Internet radio page: the listener's stations and the directory's, with search, filters,
/// sort, add, remove, reorder and play; and the radio links of the player, opened in the system
/// browser.
/// </summary>
public partial class SourcesController
{
    private IRadioService Radio => HttpContext.RequestServices.GetRequiredService<IRadioService>();

    public IActionResult InternetRadio()
    {
        Show(libraryService.InternetRadioViewSource);
        return PartialView("InternetRadio", Radio.Page());
    }

    [HttpPost]
    public IActionResult RadioSearch(RadioSearchForm form)
    {
        Radio.Search(form.Search ?? "");
        return RadioChanged();
    }

    [HttpPost]
    public IActionResult RadioMore()
    {
        Radio.More();
        return RadioChanged();
    }

    [HttpGet]
    public IActionResult RadioAdd() => PartialView(new RadioAddViewModel());

    /// <summary>
    /// A refused station shows the popup again with its error.
    /// </summary>
    [HttpPost]
    public IActionResult RadioAdd(RadioAddForm form)
    {
        InternetRadioPageViewModel page = Radio.Add(form.Name, form.Url);
        if (page.AddErrorKey.Length > 0)
        {
            return PartialView(new RadioAddViewModel { Name = form.Name ?? "", Url = form.Url ?? "", ErrorKey = page.AddErrorKey });
        }
        return RadioChanged();
    }

    [HttpPost]
    public IActionResult RadioAddFromDirectory(string uuid)
    {
        InternetRadioPageViewModel page = Radio.AddFromDirectory(uuid ?? "");
        if (page.AddErrorKey.Length > 0)
        {
            statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue(page.AddErrorKey));
        }
        return RadioChanged();
    }

    [HttpPost]
    public IActionResult RadioRemove(Guid id)
    {
        Radio.Remove(id);
        return RadioChanged();
    }

    [HttpGet]
    public IActionResult RadioFilter(string table, string column) =>
        PartialView(Radio.FilterForm(table ?? "", column ?? "", null, null, null, null, null, false, false, false));

    [HttpPost]
    public IActionResult RadioFilter(RadioFilterForm form)
    {
        string table = form.Table ?? "", column = form.Column ?? "";
        if (string.Equals(form.Button, "clear", StringComparison.OrdinalIgnoreCase))
        {
            Radio.ClearFilter(table, column);
        }
        else if (!Radio.TryApplyFilter(table, column, form.Text, form.Exact, form.From, form.To, out string errorKey, out bool exactInvalid, out bool fromInvalid, out bool toInvalid))
        {
            return PartialView(Radio.FilterForm(table, column, form.Text ?? "", form.Exact ?? "", form.From ?? "", form.To ?? "", errorKey, exactInvalid, fromInvalid, toInvalid));
        }
        return RadioChanged();
    }

    [HttpPost]
    public IActionResult RadioSort(string table, string column)
    {
        Radio.Sort(table ?? "", column ?? "");
        return RadioChanged();
    }

    /// <summary>
    /// A move that no longer fits shows the list as it is.
    /// </summary>
    [HttpPost]
    public IActionResult RadioMove(RadioOrderForm form)
    {
        Radio.Move(form.Indexes is { Count: > 0 } ? form.Indexes : TrackSelection.ParseIndexes(Request.Form["Indexes"]), form.InsertBefore);
        return RadioChanged();
    }

    /// <summary>
    /// The table is in the path, as the page's rows post their id and index in the query.
    /// </summary>
    [HttpPost("/sources/radioplay/{table}")]
    public IActionResult RadioPlay(RadioPlayForm form)
    {
        Radio.Play(form.Table ?? "", form.Id ?? "");
        return RadioChanged();
    }

    public IActionResult RadioContextNav(string table, string id) => PartialView(Radio.ContextNav(table ?? "", id ?? ""));

    /// <summary>
    /// Opens a station's website, or the search for what it plays, in the system browser: an
    /// address of a station known here, on the playing station's own site, or the player's YouTube
    /// search for its title.
    /// </summary>
    [HttpPost]
    public IActionResult RadioWebsite(string url)
    {
        bool allowed = Uri.TryCreate(url, UriKind.Absolute, out Uri? address) && address.Scheme is ("http" or "https")
            && (Radio.IsKnownHomepage(url)
                || (Uri.TryCreate(playerService.RadioHomepage, UriKind.Absolute, out Uri? homepage) && string.Equals(homepage.Host, address.Host, StringComparison.OrdinalIgnoreCase))
                || (playerService.RadioNowPlaying.Length > 0 && url == "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(playerService.RadioNowPlaying)));
        if (!allowed)
        {
            return BadRequest(new { message = multiLanguageService.GetValue("radio/websiteRefused") });
        }
        try
        {
            Process.Start(new ProcessStartInfo(address!.AbsoluteUri) { UseShellExecute = true })?.Dispose();
        }
        catch (Win32Exception)
        {
            statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("about/noBrowser", address!.AbsoluteUri), 0, 0);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The page shows the change.
    /// </summary>
    private IActionResult RadioChanged()
    {
        statusService.RefreshArea(Area.Content);
        return Ok(statusService.GetStatusViewModel());
    }
}
