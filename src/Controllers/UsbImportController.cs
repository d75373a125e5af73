/*
 * Runs the import window that copies audio files from a chosen folder into one of the library's
 * track-source folders, and the two context-menu copy actions that start the same import. Index
 * builds the window. It reconnects to an import that is already running, refuses when a different
 * source is busy or the library has no track-source folders, and otherwise fills in the settings
 * and a first scan summary. Start, CopyFolder and CopyTracks build a UsbImportRequest for the
 * import service and answer with the status view model. Every path comparison goes through
 * SamePath, which normalizes both sides first.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Features.UsbImport;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

public class UsbImportController : Controller
{
    private readonly IUsbImportService _usbImportService;
    private readonly ILibraryService _libraryService;
    private readonly IStatusService _statusService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IUserSettingsService _userSettingsService;

    public UsbImportController(IUsbImportService usbImportService, ILibraryService libraryService, IStatusService statusService,
        IMultiLanguageService multiLanguageService, IUserSettingsService userSettingsService)
    {
        _usbImportService = usbImportService;
        _libraryService = libraryService;
        _statusService = statusService;
        _multiLanguageService = multiLanguageService;
        _userSettingsService = userSettingsService;
    }

    /// <summary>
    /// The checks run in order. A running import wins when no path is given or the path names the
    /// same source, so a reopened window shows its progress; any other path gets the busy message.
    /// Only with no import running is the library checked and the path normalized.
    /// </summary>
    public IActionResult Index(string path, string popupId)
    {
        UsbImportViewModel model = new() { PopupID = popupId };

        var running = _usbImportService.RunningRequest;
        // One import at a time — a second window asking for a source already being imported reconnects.
        if (running != null && (string.IsNullOrEmpty(path) || SamePath(running.SourcePath, path)))
            return PartialView(RunningModel(model, running));
        if (running != null)
            return PartialView(Failed(model, "usbImport/busy"));

        // A missing library, a null folder list and an empty folder list all count as zero
        // folders.
        if (!_libraryService.HasLibrary || (_libraryService.Library.TracksSourceFolders?.Count ?? 0) == 0)
            return PartialView(Failed(model, "usbImport/noLibrary"));
        if (!LibraryService.TryNormalizeFolderPath(path, out var sourcePath))
            return PartialView(Failed(model, "usbImport/noFolder"));

        // Each fresh window gets its own key, written as 32 hex digits with no hyphens ("N"
        // format).
        model.ImportKey = Guid.NewGuid().ToString("N");
        model.SourcePath = sourcePath;
        // A null request lets the remembered user setting pick the destination folder, with that
        // folder's pattern and overwrite off.
        AddSettings(model, null);
        // This reads model.LibraryFolder, so AddSettings must run first. When no folder matches,
        // Folder gives null.
        model.Summary = Summary(sourcePath, Folder(model.LibraryFolder), model.Recursive);
        return PartialView(model);
    }

    // The summary under the source path — rerun whenever the path or its two options change.
    [HttpGet]
    public IActionResult Summary(string path, string libraryFolder, bool recursive)
    {
        // The public overload takes the folder as a path string and resolves it with Folder before
        // calling the private overload, which scans.
        return PartialView(Summary(path, Folder(libraryFolder), recursive));
    }

    [HttpPost]
    [Features.Misc.NotWhileReorganizing]
    public IActionResult Start(UsbImportForm form)
    {
        try
        {
            // The form's values go through unchanged. Only a UsbImportException becomes a 400
            // carrying its message; any other exception propagates.
            _usbImportService.Start(new UsbImportRequest
            {
                ImportKey = form.ImportKey,
                SourcePath = form.SourcePath,
                LibraryFolder = form.LibraryFolder,
                FilePathSavePattern = form.FilePathSavePattern,
                OverwriteExisting = form.OverwriteExisting,
                Recursive = form.Recursive,
            });
        }
        catch (UsbImportException exception)
        {
            return BadRequest(new { message = exception.Message });
        }

        return Ok(_statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Stop()
    {
        _usbImportService.Stop();
        return Ok(_statusService.GetStatusViewModel());
    }

    // The browser's folder context menu. path is always a folder; libraryFolder, when given, picks the destination too.
    [HttpPost]
    [Features.Misc.NotWhileReorganizing]
    public IActionResult CopyFolder(string path, string libraryFolder)
    {
        // No Files list is set, so the request carries only the folder.
        return StartCopy(new UsbImportRequest { SourcePath = path, LibraryFolder = libraryFolder });
    }

    // The computer track list's context menu — the selected tracks that are true loose files, whatever folder they came from.
    [HttpPost]
    [Features.Misc.NotWhileReorganizing]
    public IActionResult CopyTracks(string? ids, string? libraryFolder, int? selection)
    {
        // This works only while the Computer view is active; otherwise it returns a bare 400.
        if (_libraryService.CurrentViewSource is not ComputerViewSource source)
            return BadRequest();

        // A set, so each track in the view is checked against the selection in a single lookup.
        HashSet<Guid> wanted = _libraryService.SelectedTrackIDs(selection, ids).ToHashSet();
        // SourcePath is the view's folder, while Files holds only the selected tracks that are
        // loose files. The list may be empty and is passed on as it is.
        return StartCopy(new UsbImportRequest
        {
            SourcePath = source.FolderPath,
            Files = source.Tracks.Where(track => wanted.Contains(track.ID) && _libraryService.IsLooseComputerTrack(track))
                .Select(track => track.FullFilePath).ToList(),
            LibraryFolder = libraryFolder,
        });
    }

    /// <summary>
    /// Unlike Start, a failure here becomes an error message in the status and the response is
    /// still 200 with the status view model.
    /// </summary>
    private IActionResult StartCopy(UsbImportRequest request)
    {
        // Each copy gets its own key; callers never supply one.
        request.ImportKey = Guid.NewGuid().ToString("N");
        try
        {
            if (!_libraryService.HasLibrary)
                throw new UsbImportException(_multiLanguageService.GetValue("usbImport/noLibrary"));
            _usbImportService.Start(request);
        }
        catch (UsbImportException exception)
        {
            _statusService.AddMessage(MessageType.Error, exception.Message);
        }

        return Ok(_statusService.GetStatusViewModel());
    }

    // The window is running (or has run) an import — the summary's totals stay frozen and only the action part reflects live state.
    private UsbImportViewModel RunningModel(UsbImportViewModel model, UsbImportRequest request)
    {
        // The status may be null. The defaults are then 0 percent, no progress text and an empty
        // format list.
        var status = _usbImportService.GetStatus();
        model.ImportKey = request.ImportKey;
        model.Running = true;
        model.SourcePath = request.SourcePath;
        model.Recursive = request.Recursive;
        model.Percent = status?.Percent ?? 0;
        model.ProgressText = status?.Text;
        // The summary carries only the formats from the live status, with no source error and no
        // new scan.
        model.Summary = new UsbImportSummaryViewModel
        {
            Formats = status?.Formats ?? new(),
            ShowResults = true,
        };
        // Passing the running request makes its folder, pattern and overwrite choice win over the
        // user settings.
        AddSettings(model, request);
        return model;
    }

    private void AddSettings(UsbImportViewModel model, UsbImportRequest? request)
    {
        // One option per track-source folder, each carrying its folder error checked with no
        // pattern given.
        model.Folders = (_libraryService.Library?.TracksSourceFolders ?? new()).Select(folder => new CdRipFolderOption
        {
            Path = folder.AbsoluteFolderPath,
            Pattern = folder.FilePathSavePattern,
            Recursive = folder.Recursive,
            Error = Features.CdRip.CdRipService.FolderError(folder, null, _multiLanguageService),
        }).ToList();

        // The request's folder wins, then the remembered setting.
        var wanted = request?.LibraryFolder ?? _userSettingsService.UserSettings.UsbImportLibraryFolder;
        // The folder is picked in order: the one matching wanted, else the first with no error,
        // else the first listed, else null when there are none. For example, if wanted matches no
        // folder and folder one has an error, folder two is picked.
        model.LibraryFolder = model.Folders.FirstOrDefault(folder => SamePath(folder.Path, wanted))?.Path
            ?? model.Folders.FirstOrDefault(folder => folder.Error == null)?.Path
            ?? model.Folders.FirstOrDefault()?.Path;

        var folder = Folder(model.LibraryFolder);
        // The pattern is the request's, else the chosen folder's, else an empty string.
        model.Pattern = request?.FilePathSavePattern ?? folder?.FilePathSavePattern ?? "";
        model.OverwriteExisting = request?.OverwriteExisting ?? false;
        // The pattern is checked only when the chosen path resolves to a track-source folder.
        model.PatternError = folder == null ? null : Features.CdRip.CdRipService.FolderError(folder, model.Pattern, _multiLanguageService);
    }

    // The scan behind the summary.
    private UsbImportSummaryViewModel Summary(string? path, TracksSourceFolder? folder, bool recursive)
    {
        // The scan runs only when the source has no error; otherwise the summary shows the error
        // with an empty format list.
        string? sourceError = _usbImportService.SourceError(path, folder, recursive);
        return new UsbImportSummaryViewModel
        {
            SourceError = sourceError,
            Formats = sourceError == null ? _usbImportService.Scan(path, folder, recursive).Formats : new(),
        };
    }

    private TracksSourceFolder? Folder(string? path)
    {
        // Gives null when there is no library or no folder matches.
        return _libraryService.Library?.TracksSourceFolders?.FirstOrDefault(folder => SamePath(folder.AbsoluteFolderPath, path));
    }

    private UsbImportViewModel Failed(UsbImportViewModel model, string messageKey)
    {
        model.Error = _multiLanguageService.GetValue(messageKey);
        return model;
    }

    private static bool SamePath(string? left, string? right)
    {
        // Either side failing to normalize makes the result false, even when both sides fail.
        return LibraryService.TryNormalizeFolderPath(left, out var a) && LibraryService.TryNormalizeFolderPath(right, out var b)
            && LibraryService.FolderPathComparer.Equals(a, b);
    }
}
