using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The Computer section: the Devices tree, a folder's or a CD's tracks, the folders' context menu,
/// refresh and eject.
/// </summary>
public partial class SourcesController
{
    /// <summary>
    /// A folder's audio files, or the audio CD of an optical drive (read in the background).
    /// </summary>
    public IActionResult Computer(string path, int skip = 0)
    {
        if (libraryService.ComputerFolderHasAudioCd(path) && libraryService.TrySelectOpticalDrive(path))
        {
            if (libraryService.ComputerViewSource.Tracks.Count == 0 && !libraryService.IsReadingShownOpticalDrive())
                libraryService.BeginReadSelectedOpticalDrive();
        }
        else if (!libraryService.TrySelectComputerFolder(path))
        {
            return NotFound();
        }
        statusService.RefreshArea(Area.Sources);
        return PartialView("Tracks", TrackTable(libraryService.ComputerViewSource, skip));
    }

    /// <summary>
    /// The entries under a path of the Devices tree; the top ones for none.
    /// </summary>
    public IActionResult ComputerFolders(string? path) => PartialView(new ComputerFoldersViewModel
    {
        CurrentPath = (libraryService.CurrentViewSource as ComputerViewSource)?.FolderPath,
        Folders = libraryService.ListComputerFolders(path ?? ""),
    });

    /// <summary>
    /// The folder's context menu; a removable drive's also offers the export (through its
    /// CopyToLibraryNav partial, which reads UsbExportPath).
    /// </summary>
    public IActionResult ComputerContextNav(string path)
    {
        ViewData["UsbExportPath"] = libraryService.HasLibrary && libraryService.RemovableDevices().Any(device => LibraryService.FolderPathComparer.Equals(device.Root, path)) ? path : null;
        return PartialView(new ComputerContextNavViewModel
        {
            Path = path,
            CanAddToLibrary = libraryService.ComputerFolderCanAddToLibrary(path),
            CanRip = libraryService.ComputerFolderHasAudioCd(path),
            CopyToLibraryFolders = libraryService.ComputerFolderCanCopyToLibrary(path) ? CopyToLibraryFolders() : [],
        });
    }

    /// <summary>
    /// Reads the drives again, and the shown folder.
    /// </summary>
    [HttpPost]
    public IActionResult ComputerRefresh()
    {
        libraryService.RefreshComputerDrives(true);
        if (libraryService.CurrentViewSource is ComputerViewSource { IsAudioCd: false } shown && libraryService.TrySelectComputerFolder(shown.FolderPath))
            statusService.RefreshArea(Area.Content);
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Ejects the drive; where Content shows a folder of it, the answer is the library's table at its
    /// own address.
    /// </summary>
    [HttpPost]
    public IActionResult ComputerEject(string path)
    {
        bool shown = libraryService.CurrentViewSource is ComputerViewSource view && MediaFolderWatcher.IsUnder(view.FolderPath, path);
        if (!libraryService.TryEjectComputerDrive(path))
            statusService.AddMessage(MessageType.Warning, multiLanguageService.GetValue("sources/computer/ejectFailed"));
        else if (shown)
            return Redirect("/sources/library");
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The library folders files can be copied into: those whose folder and pattern are fine.
    /// </summary>
    private List<string> CopyToLibraryFolders() =>
        (libraryService.Library?.TracksSourceFolders.ToList() ?? []).Where(folder => CdRipService.FolderError(folder, null, multiLanguageService) == null)
            .Select(folder => folder.AbsoluteFolderPath).ToList();
}
