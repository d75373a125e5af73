using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The library's file tools: the reorganize popup and its cancel, and filling in folder covers.
/// </summary>
public partial class LibraryController
{
    /// <summary>
    /// The popup with every media folder selected.
    /// </summary>
    [HttpGet]
    public IActionResult Reorganize()
    {
        IEnumerable<string> folders = libraryService.Library?.TracksSourceFolders.Select(folder => folder.AbsoluteFolderPath) ?? [];
        return PartialView(new ReorganizeViewModel { Plan = libraryService.PlanReorganize(folders) });
    }

    /// <summary>
    /// Preview plans the selected folders again; run queues them and closes the popup, or shows the
    /// preview when nothing is to move.
    /// </summary>
    [HttpPost]
    [NotWhileReorganizing]
    public IActionResult Reorganize(ReorganizeForm form)
    {
        List<string> selected = form.SelectedFolderPaths;
        if (form.Button == ReorganizeForm.RunButton && libraryService.QueueReorganize(selected))
        {
            return Ok(statusService.GetStatusViewModel());
        }
        return PartialView(new ReorganizeViewModel { Plan = libraryService.PlanReorganize(selected) });
    }

    /// <summary>
    /// The lock's cancel while a reorganize runs: what was moved goes back.
    /// </summary>
    public IActionResult CancelReorganize()
    {
        libraryService.CancelReorganize();
        return Ok(statusService.GetStatusViewModel());
    }

    [NotWhileReorganizing]
    public IActionResult FillFolderCovers()
    {
        if (libraryService.HasLibrary)
        {
            backgroundJobsService.AddJob(new BackgroundJob(BackgroundJobType.FillMissingFolderCovers));
        }
        return Ok(statusService.GetStatusViewModel());
    }
}
