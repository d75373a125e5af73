/*
 * Runs the CD rip popup over a draft that cdRipService keeps under a DraftKey. The GET makes a
 * draft from the tracks the computer view shows for the drive. If the view doesn't show that CD,
 * the GET reads the drive first. The POST copies the posted fields into the draft, stores a cover,
 * then looks up, applies a release or starts the rip, as the button asks. Both end in Model, which
 * joins the draft with the request or the saved settings. When the status refers to this draft,
 * Model also adds each track's rip state. While a rip runs, its draft takes the place of any new
 * one.
 */
using ImageMagick;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The rip popup: the CD's tracks and album data, the MusicBrainz lookup and choice of release,
/// the cover, and starting and stopping the rip. The popup stays open while the rip runs; its rows
/// follow the status.
/// </summary>
public class CdRipController(ICdRipService cdRipService, ILibraryService libraryService, IStatusService statusService,
    IMultiLanguageService multiLanguageService, IUserSettingsService userSettingsService) : Controller
{
    /// <summary>
    /// A new draft of the drive's CD from the tracks the window shows (the CD is shown and read
    /// first when it isn't); the running rip's draft while one runs from that drive.
    /// </summary>
    [HttpGet]
    public IActionResult Index(string path)
    {
        LibraryService.TryNormalizeFolderPath(path, out string drive);
        // A running rip holds the popup. An empty path or the same drive (by FolderPathComparer)
        // reopens the running draft with its request, so the rows keep showing progress. Any other
        // drive gets the busy message.
        if (cdRipService.RunningDraft is { } running)
            return string.IsNullOrEmpty(path) || LibraryService.FolderPathComparer.Equals(running.DrivePath, drive)
                ? PartialView(Model(running, cdRipService.RunningRequest)) : Failed("cdRip/busy");
        // The rip needs a library folder to write into, so a missing library or one with no source
        // folders stops here.
        if ((libraryService.Library?.TracksSourceFolders.Count ?? 0) == 0)
            return Failed("usbImport/noLibrary");
        if (!libraryService.ComputerFolderHasAudioCd(drive))
            return Failed("cdRip/noCd");

        ComputerViewSource shown = libraryService.ComputerViewSource;
        // If the view isn't this drive's audio CD, or shows no tracks, the drive is selected and
        // read. The sources area is then refreshed, so the window lists the same tracks the draft
        // is built from.
        if (!shown.IsAudioCd || !LibraryService.FolderPathComparer.Equals(shown.FolderPath, drive) || shown.Tracks.Count == 0)
        {
            libraryService.TrySelectOpticalDrive(drive);
            libraryService.ReadSelectedOpticalDrive();
            statusService.RefreshArea(Area.Sources);
            shown = libraryService.ComputerViewSource;
        }
        // Each shown track becomes a new CdTrack with its album number, length and title. Edits in
        // the popup change these copies, not the shown tracks.
        CdRipDraft draft = cdRipService.CreateDraft(drive, shown.Tracks.Select(track => new CdTrack
        {
            Number = track.NbrOnAlbum, LengthSeconds = track.LengthSeconds, Title = track.Title,
        }).ToList());
        return PartialView(Model(draft, null));
    }

    /// <summary>
    /// Takes what was typed into the draft, a chosen cover file, then does what the button asks:
    /// lookup, release (apply the chosen one) or run.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Index(CdRipForm form, string? button, IFormFile? coverFile, CancellationToken cancellationToken)
    {
        // A key the service doesn't return a draft for gives the no-CD message.
        if (cdRipService.GetDraft(form.DraftKey) is not { } draft)
            return Failed("cdRip/noCd");
        // A post against the running draft is ignored. The popup only redraws with the running
        // request, so its rows go on following the rip.
        if (cdRipService.RunningDraft == draft)
            return PartialView(Model(draft, cdRipService.RunningRequest));
        // The request is built from the form before Take. An unknown format falls back to Mp3. A
        // bitrate not in Mp3Bitrates falls back to the saved CdRipMp3Bitrate, so a posted 999
        // becomes the user's setting.
        var request = new CdRipRequest
        {
            DraftKey = draft.Key,
            Format = Enum.TryParse(form.Format, out CdRipFormat format) ? format : CdRipFormat.Mp3,
            Mp3Bitrate = CdRipEncoder.Mp3Bitrates.Contains(form.Mp3Bitrate) ? form.Mp3Bitrate : userSettingsService.UserSettings.CdRipMp3Bitrate,
            LibraryFolder = form.LibraryFolder ?? "",
            FilePathSavePattern = form.FilePathSavePattern ?? "",
            OverwriteExisting = form.OverwriteExisting,
        };
        // Take runs for every button, so text typed in the popup survives a lookup or a redraw
        // with an error.
        Take(form, draft);

        string? error = null;
        try
        {
            // Any image ImageMagick can read is stored again as JPEG, which lets Cover serve it as
            // image/jpeg. An unreadable file throws MagickException and ends as badCover.
            if (coverFile is { Length: > 0 })
            {
                using var image = new MagickImage(coverFile.OpenReadStream());
                cdRipService.SetCover(draft.Key, image.ToByteArray(MagickFormat.Jpeg));
            }
            switch (button)
            {
                case "lookup":
                    // With exactly one release, that release is applied at once. With several,
                    // nothing is applied here; the "release" button later applies the id the form
                    // posts.
                    List<ReleaseDetail> releases = await cdRipService.LookupAsync(draft.Key, cancellationToken);
                    if (releases.Count == 0)
                        error = multiLanguageService.GetValue("cdRip/notFound");
                    else if (releases.Count == 1)
                        await cdRipService.ApplyReleaseAsync(draft.Key, releases[0].Id, cancellationToken);
                    break;
                case "release":
                    await cdRipService.ApplyReleaseAsync(draft.Key, form.MusicBrainzReleaseId ?? "", cancellationToken);
                    break;
                case "run":
                    // Year, disc number and disc count may be left blank. Any text that isn't
                    // blank after trimming but that CdRipService.Number turns into 0 blocks the
                    // run. So "" and "  " pass, while text Number can't read stops it.
                    if (new[] { draft.Year, draft.DiscNumber, draft.DiscCount }.Any(text => text.Trim().Length > 0 && CdRipService.Number(text) == 0))
                        error = multiLanguageService.GetValue("cdRip/notANumber");
                    else
                        cdRipService.Start(request);
                    break;
            }
        }
        catch (InvalidOperationException ex)
        {
            // The exception's own message is shown as the popup's error.
            error = ex.Message;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // A failed HTTP call or a cancelled task during the lookup or release both show the
            // same lookup message.
            error = multiLanguageService.GetValue("cdRip/lookupFailed");
        }
        catch (MagickException)
        {
            error = multiLanguageService.GetValue("cdRip/badCover");
        }
        // The popup is redrawn in every case with the request, so format, bitrate, folder and
        // pattern keep what was posted.
        CdRipViewModel model = Model(draft, request);
        model.Error = error;
        return PartialView(model);
    }

    [HttpPost]
    public IActionResult Stop()
    {
        cdRipService.Stop();
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// An unknown key, a draft with no cover or an empty cover all give 404.
    /// </summary>
    public IActionResult Cover(string key) => cdRipService.GetDraft(key)?.Cover is { Length: > 0 } cover ? File(cover, "image/jpeg") : NotFound();

    /// <summary>
    /// Null fields become empty strings. Posted tracks are matched to the draft's tracks by number:
    /// a TrackIndex with no such track is skipped, and draft tracks that weren't posted keep their
    /// values.
    /// </summary>
    private static void Take(CdRipForm form, CdRipDraft draft)
    {
        (draft.AlbumArtist, draft.Album, draft.Genre) = (form.AlbumArtist ?? "", form.Album ?? "", form.Genre ?? "");
        (draft.Year, draft.DiscNumber, draft.DiscCount) = (form.Year ?? "", form.DiscNumber ?? "", form.DiscCount ?? "");
        draft.MusicBrainzReleaseId = form.MusicBrainzReleaseId ?? "";
        foreach (CdRipTrackForm posted in form.Tracks)
        {
            if (draft.Tracks.FirstOrDefault(track => track.Number == posted.TrackIndex) is { } track)
                (track.Selected, track.Title, track.Performer) = (posted.Selected, posted.Title ?? "", posted.Performer ?? "");
        }
    }

    /// <summary>
    /// The popup of a draft: the request's choices, else the remembered ones; the rows' states
    /// when the draft is the running or last rip's.
    /// </summary>
    private CdRipViewModel Model(CdRipDraft draft, CdRipRequest? request)
    {
        UserSettings settings = userSettingsService.UserSettings;
        StatusViewModel_CdRip status = cdRipService.GetStatus();
        // The status holds a single draft key. Only when it matches this draft are Running and the
        // rows' states taken from it.
        bool ripped = status.DraftKey == draft.Key;
        List<TracksSourceFolder> folders = libraryService.Library?.TracksSourceFolders.ToList() ?? [];
        var model = new CdRipViewModel
        {
            PopupID = Popup.CdRip,
            DraftKey = draft.Key,
            Running = ripped && status.Running,
            HasCover = draft.Cover?.Length > 0,
            MusicBrainzReleaseId = draft.MusicBrainzReleaseId,
            AlbumArtist = draft.AlbumArtist,
            Album = draft.Album,
            Genre = draft.Genre,
            Year = draft.Year,
            DiscNumber = draft.DiscNumber,
            DiscCount = draft.DiscCount,
            Format = request?.Format ?? settings.CdRipFormat,
            Mp3Bitrate = request?.Mp3Bitrate ?? settings.CdRipMp3Bitrate,
            OverwriteExisting = request?.OverwriteExisting ?? false,
            Folders = folders.Select(folder => new CdRipFolderOption
            {
                Path = folder.AbsoluteFolderPath, Pattern = folder.FilePathSavePattern, Recursive = folder.Recursive,
                Error = CdRipService.FolderError(folder, null, multiLanguageService),
            }).ToList(),
            Tracks = draft.Tracks.Select(track =>
            {
                // Rows find their state by track number. Rows without one get an empty state, 0
                // percent and no text.
                StatusViewModel_CdRipTrack? state = ripped ? status.Tracks.FirstOrDefault(row => row.TrackIndex == track.Number) : null;
                return new CdRipTrackRow
                {
                    TrackIndex = track.Number, Selected = track.Selected, Performer = track.Performer, Title = track.Title,
                    Length = new Track { LengthSeconds = track.LengthSeconds }.LengthFormated,
                    State = state?.State ?? "", Percent = state?.Percent ?? 0, StateText = state?.Text ?? "",
                };
            }).ToList(),
        };

        // The folder is chosen in this order. First comes the posted folder, else the saved
        // CdRipLibraryFolder, if it normalizes to one of the library's folders. Next comes the
        // first folder FolderError has no error for, then the first folder at all. The result is
        // null only when the library has no folders.
        string? wanted = request?.LibraryFolder is { Length: > 0 } posted ? posted : settings.CdRipLibraryFolder;
        TracksSourceFolder? folder = folders.FirstOrDefault(folder => LibraryService.TryNormalizeFolderPath(wanted, out string path)
                && LibraryService.FolderPathComparer.Equals(folder.AbsoluteFolderPath, path))
            ?? folders.FirstOrDefault(folder => CdRipService.FolderError(folder, null, multiLanguageService) == null) ?? folders.FirstOrDefault();
        model.LibraryFolder = folder?.AbsoluteFolderPath ?? "";
        // A non-empty posted pattern wins. An empty one falls back to the chosen folder's pattern,
        // or "" with no folder.
        model.Pattern = request?.FilePathSavePattern is { Length: > 0 } pattern ? pattern : folder?.FilePathSavePattern ?? "";
        // With no folder, the no-library message stands in as the pattern error.
        model.PatternError = folder == null ? multiLanguageService.GetValue("usbImport/noLibrary") : CdRipService.FolderError(folder, model.Pattern, multiLanguageService);
        return model;
    }

    /// <summary>
    /// The error popup carries no DraftKey, only the popup ID and the message.
    /// </summary>
    private PartialViewResult Failed(string messageKey) =>
        PartialView(new CdRipViewModel { PopupID = Popup.CdRip, Error = multiLanguageService.GetValue(messageKey) });
}
