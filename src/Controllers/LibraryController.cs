/*
 * Builds the Library menu and runs the library settings popup. Open, Move and Close hand the paths
 * picked in native dialogs to libraryService. The settings GET fills a LibrarySettingsForm from
 * the library's folders together with a hash stamp of them. The POST compares that stamp to refuse
 * changes made to the folders meanwhile, then validates each folder card. It then either creates a
 * library at a path from AskNewLibraryPath or replaces the folders. Each action answers with the
 * status view model or the redrawn popup.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The library's main nav entries and its settings popup.
/// </summary>
public partial class LibraryController(ILibraryService libraryService, IUserSettingsService userSettingsService, IStatusService statusService,
    IMultiLanguageService multiLanguageService, INativeDialogService nativeDialogService, PhotinoAppWindow appWindow,
    BackgroundJobsService backgroundJobsService) : Controller
{
    public const string PopupID = "librarySettings";
    /// <summary>
    /// The wildcard list each new folder card starts with.
    /// </summary>
    public const string DefaultExtensions = "*.mp3, *.flac, *.ogg, *.oga, *.opus, *.m4a, *.aac, *.wma, *.wav, *.aiff";
    /// <summary>
    /// The single filter offered by the open and save dialogs, limiting them to json files.
    /// </summary>
    private static readonly (string Name, string[] Extensions)[] _libraryFilters = [("LocalSound library", ["json"])];

    /// <summary>
    /// The main nav's Library menu.
    /// </summary>
    public IActionResult MainNav()
    {
        var menu = new PlayerMenuViewModel();
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/new"), Icon = "fa-plus", Href = "/library/settings?intent=create", OpenInPopup = true });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/open"), Icon = "fa-folder-open", Href = "/library/open" });
        // Each recent path becomes a submenu entry that opens it with the path escaped. The open
        // library is marked by comparing paths with FolderPathComparer.
        var recent = libraryService.RecentLibraryPaths.Select(path => new PlayerMenuItem
        {
            Text = path,
            Href = "/library/open?path=" + Uri.EscapeDataString(path),
            Selected = libraryService.CurrentPath != null && LibraryService.FolderPathComparer.Equals(path, libraryService.CurrentPath),
        }).ToList();
        // With no recent paths, the submenu entry is disabled rather than hidden.
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/recent"), Icon = "fa-history", Children = recent, Disabled = recent.Count == 0 });
        menu.Items.Add(PlayerMenuItem.NewSeparator());
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/settings"), Icon = "fa-cog", Href = "/library/settings", OpenInPopup = true, Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/reorganize"), Icon = "fa-sitemap", Href = "/library/reorganize", OpenInPopup = true, Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/usbExport"), Icon = "fa-sd-card", Href = "/usbexport", OpenInPopup = true, Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/fillFolderCovers"), Icon = "fa-image", Href = "/library/fillfoldercovers", Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/missingCovers"), Icon = "fa-images", Href = "/musicbrainz/missingcovers", OpenInPopup = true, Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/move"), Icon = "fa-file-export", Href = "/library/move", Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/library/close"), Icon = "fa-times", Href = "/library/close", Disabled = !libraryService.HasLibrary });
        menu.Items.Add(PlayerMenuItem.NewSeparator());
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("playList/newDynamic"), Icon = "fa-magic", Href = "/playlist/dynamic", OpenInPopup = true, Disabled = !libraryService.HasLibrary });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("playList/import"), Icon = "fa-file-import", Href = "/playlist/import", Disabled = !libraryService.HasLibrary });
        // Export is enabled only while the current view is a playlist, and doesn't depend on
        // HasLibrary.
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("playList/export"), Icon = "fa-file-export", Href = "/playlist/export", Disabled = libraryService.CurrentViewSource is not PlayList });
        return PartialView("~/Views/Player/MainNavSound.cshtml", menu);
    }

    /// <summary>
    /// Opens the given library, or the one the user picks.
    /// </summary>
    public IActionResult Open(string? path)
    {
        // Without a path, the open dialog asks, starting at the current library's path. A null
        // answer leaves the library as it is and only returns the status.
        path ??= nativeDialogService.ShowOpenFile(multiLanguageService.GetValue("mainNav/library/open"), libraryService.CurrentPath ?? "", _libraryFilters);
        if (path != null)
        {
            libraryService.Open(path);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    public IActionResult Move()
    {
        // The save dialog picks where the library file moves to; a null answer moves nothing.
        string? path = nativeDialogService.ShowSaveFile(multiLanguageService.GetValue("mainNav/library/move"), libraryService.CurrentPath ?? "", _libraryFilters);
        if (path != null)
        {
            libraryService.MoveLibraryFile(path);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    public IActionResult Close()
    {
        libraryService.Close();
        return Ok(statusService.GetStatusViewModel());
    }

    public IActionResult CancelJob()
    {
        backgroundJobsService.CancelCurrentJob();
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The folder the user picks for a folder card: {"path": ...}, null when none.
    /// </summary>
    public IActionResult BrowseFolder(string? path)
    {
        // Whatever the folder dialog returns, null included, is sent back as the path. The dialog
        // starts at the card's current path.
        return Json(new { path = nativeDialogService.ShowOpenFolder(multiLanguageService.GetValue("librarySettings/browse"), path ?? "") });
    }

    /// <summary>
    /// The popup: a new library (intent create), or the open library's folders; addFolder adds a
    /// folder card for that path.
    /// </summary>
    [HttpGet]
    public IActionResult Settings(string? intent, string? addFolder)
    {
        // The popup creates a library when asked to, and also whenever none is open, so the "!"
        // uses below run only with an open library.
        bool create = string.Equals(intent, LibrarySettingsForm.CreateIntent, StringComparison.OrdinalIgnoreCase) || !libraryService.HasLibrary;
        // The stamp is posted back with the form, so the POST can tell whether the folders changed
        // while the popup was open.
        var form = new LibrarySettingsForm
        {
            PopupID = PopupID,
            Intent = create ? LibrarySettingsForm.CreateIntent : LibrarySettingsForm.EditIntent,
            LibraryFilePath = create ? "" : libraryService.CurrentPath,
            FolderStamp = create ? "" : FolderStamp(libraryService.Library!.TracksSourceFolders),
            WatchOffOnThisComputer = !userSettingsService.UserSettings.WatchMediaFolders,
        };
        if (!create)
        {
            form.Folders = libraryService.Library!.TracksSourceFolders.Select(ToForm).ToList();
        }
        // An empty list gets one blank card, so a new library always starts with a folder to fill.
        // An addFolder path adds a card with that path instead.
        if (addFolder != null || form.Folders.Count == 0)
        {
            form.Folders.Add(NewFolder(addFolder ?? ""));
            form.AddedFolder = addFolder != null;
        }
        return PartialView(form);
    }

    [HttpPost]
    [NotWhileReorganizing]
    public IActionResult Settings(LibrarySettingsForm form)
    {
        form.PopupID = PopupID;
        // The popup ID and the watch flag are set again on each post, whatever was posted.
        form.WatchOffOnThisComputer = !userSettingsService.UserSettings.WatchMediaFolders;
        // The add button only appends a blank card and redraws; nothing is validated or saved.
        if (string.Equals(form.Button, "addFolder", StringComparison.OrdinalIgnoreCase))
        {
            form.Folders.Add(NewFolder(""));
            form.AddedFolder = true;
            return PartialView(form);
        }
        // The buttons PopupSave.Closes accepts return without saving.
        if (PopupSave.Closes(form.Button))
        {
            return Ok(statusService.GetStatusViewModel());
        }

        // Edits are refused when the library was closed or its folders' stamp no longer matches. A
        // changed folder list since the GET gives changedMeanwhile.
        if (!form.IsCreate && (!libraryService.HasLibrary || form.FolderStamp != FolderStamp(libraryService.Library!.TracksSourceFolders)))
        {
            form.ErrorKey = "librarySettings/changedMeanwhile";
            return PartialView(form);
        }
        if (!Validate(form))
        {
            return PartialView(form);
        }

        List<TracksSourceFolder> folders = form.Folders.Select(ToFolder).ToList();
        if (form.IsCreate)
        {
            // A null path (no file chosen) keeps the popup open, and nothing is created.
            string? path = AskNewLibraryPath();
            if (path == null)
            {
                return PartialView(form);
            }
            libraryService.CreateNew(path, folders);
        }
        else
        {
            libraryService.UpdateTracksSourceFolders(folders);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Sets each folder card's errors; false when any has one.
    /// </summary>
    private bool Validate(LibrarySettingsForm form)
    {
        // Normalized paths go into this set, so a second card whose path equals an earlier one
        // under FolderPathComparer gets pathTwice.
        var paths = new HashSet<string>(LibraryService.FolderPathComparer);
        char[] invalidNameCharacters = PathHelper.InvalidFileNameChars(false);
        foreach (LibraryFolderForm folder in form.Folders)
        {
            // Only the first error applies: missing, then not found, then twice. A path that
            // doesn't exist never enters the set, so two cards with the same missing path both get
            // pathNotFound.
            folder.PathErrorKey = !LibraryService.TryNormalizeFolderPath(folder.AbsoluteFolderPath, out string path) ? "librarySettings/pathMissing"
                : !Directory.Exists(path) ? "librarySettings/pathNotFound"
                : !paths.Add(path) ? "librarySettings/pathTwice"
                : null;
            folder.ExtensionsErrorKey = string.IsNullOrWhiteSpace(folder.IncludeExtensionWildCardList) ? "librarySettings/extensionsMissing" : null;
            // An empty cover name passes; only names with characters invalid in a file name are
            // rejected.
            folder.CoverFileNameErrorKey = !string.IsNullOrEmpty(folder.AlbumCoverFileName) && folder.AlbumCoverFileName.IndexOfAny(invalidNameCharacters) >= 0
                ? "librarySettings/coverFileNameInvalid" : null;
            // The pattern is checked only when the path is valid and a pattern is given, using a
            // folder built from this card.
            folder.PatternError = folder.PathErrorKey == null && !string.IsNullOrWhiteSpace(folder.FilePathSavePattern)
                ? CdRipService.FolderError(ToFolder(folder), folder.FilePathSavePattern, multiLanguageService) : null;
        }
        // A form with no cards fails even though no card carries an error.
        return form.Folders.Count > 0 && form.Folders.All(folder => folder.PathErrorKey == null && folder.ExtensionsErrorKey == null
            && folder.CoverFileNameErrorKey == null && folder.PatternError == null);
    }

    /// <summary>
    /// The save dialog's choice; with no window to show it, the file goes where it would have
    /// proposed, under a name no file has yet.
    /// </summary>
    private string? AskNewLibraryPath()
    {
        // With a window, the save dialog proposes the default file name in the user folder.
        string folder = UserSettingsService.GetUserFolder();
        if (appWindow.HasWindow)
        {
            return nativeDialogService.ShowSaveFile(multiLanguageService.GetValue("mainNav/library/new"), Path.Combine(folder, LibraryService.DefaultFileName), _libraryFilters);
        }

        string name = Path.GetFileNameWithoutExtension(LibraryService.DefaultFileName);
        string path = Path.Combine(folder, LibraryService.DefaultFileName);
        // With no window, the default name is used if it is free; otherwise " (2)", " (3)" and so
        // on are added before its extension, and the first name no file has is taken.
        for (int number = 2; System.IO.File.Exists(path); number++)
        {
            path = Path.Combine(folder, $"{name} ({number}){Path.GetExtension(LibraryService.DefaultFileName)}");
        }
        return path;
    }

    /// <summary>
    /// Tells whether the library's folders changed since the popup opened.
    /// </summary>
    private static string FolderStamp(List<TracksSourceFolder> folders) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(folders))));

    /// <summary>
    /// Folder cards start recursive with the default extensions, an empty pattern and folder.jpg as
    /// cover name; the watch and organize flags keep their defaults.
    /// </summary>
    private static LibraryFolderForm NewFolder(string path) => new()
    {
        AbsoluteFolderPath = path,
        Recursive = true,
        IncludeExtensionWildCardList = DefaultExtensions,
        FilePathSavePattern = "",
        AlbumCoverFileName = "folder.jpg",
    };

    private static LibraryFolderForm ToForm(TracksSourceFolder folder) => new()
    {
        AbsoluteFolderPath = folder.AbsoluteFolderPath,
        Recursive = folder.Recursive,
        IncludeExtensionWildCardList = folder.IncludeExtensionWildCardList,
        FilePathSavePattern = folder.FilePathSavePattern,
        AlbumCoverFileName = folder.AlbumCoverFileName,
        WatchForNewFiles = folder.WatchForNewFiles,
        OrganizeWhenTrackDataAvailable = folder.OrganizeWhenTrackDataAvailable,
    };

    /// <summary>
    /// The normalized path is used when normalizing succeeds, else the raw text, else "". Other
    /// null texts become "". Validate uses this too, to check a card's pattern.
    /// </summary>
    private static TracksSourceFolder ToFolder(LibraryFolderForm folder) => new()
    {
        AbsoluteFolderPath = LibraryService.TryNormalizeFolderPath(folder.AbsoluteFolderPath, out string path) ? path : folder.AbsoluteFolderPath ?? "",
        Recursive = folder.Recursive,
        IncludeExtensionWildCardList = folder.IncludeExtensionWildCardList ?? "",
        FilePathSavePattern = folder.FilePathSavePattern ?? "",
        AlbumCoverFileName = folder.AlbumCoverFileName ?? "",
        WatchForNewFiles = folder.WatchForNewFiles,
        OrganizeWhenTrackDataAvailable = folder.OrganizeWhenTrackDataAvailable,
    };
}
