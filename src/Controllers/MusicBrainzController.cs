/*
 * Drives MusicBrainz lookups and cover searches for one library track, found by its ID among the
 * library's tracks. Release asks the service for candidates and stores them, together with a
 * snapshot of the track's tags, under a cache key that goes out with the candidate list. ManualTag
 * and ManualTagAlbum get that key back and take the pending entry, so a Release call must come
 * before either of them. The GET and POST of Cover share SearchCoverAsync, which fills the release
 * and release group ids that a later save downloads with. The POST actions answer with the status
 * view model, which carries their messages.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// MusicBrainz in the edit tracks popup: a track's or album's release candidates and tagging from
/// the chosen one, the cover popup, and the find missing covers popup.
/// </summary>
public class MusicBrainzController(ILibraryService libraryService, IMusicBrainzService musicBrainzService, IMissingCoversService missingCoversService,
    IStatusService statusService, IMultiLanguageService multiLanguageService) : Controller
{
    public const string CoverPopupID = "cover";
    /// <summary>
    /// Button values the posted forms are compared against to choose an action.
    /// </summary>
    public const string SaveButton = "save";
    public const string StartButton = "start";
    public const string CancelButton = "cancel";

    /// <summary>
    /// The release candidates for the track (album false) or its album, kept for the choice.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Release(Guid id, bool album, CancellationToken cancellationToken)
    {
        // An unknown id answers 404 before any remote call is made.
        if (Find(id) is not { } track)
        {
            return NotFound();
        }

        // Action and FormClass choose where the candidate list's form posts: with album true it
        // goes to /manualtagalbum, which tags the whole album rather than the one track.
        var model = new ReleaseMatchesViewModel
        {
            Action = album ? "/manualtagalbum" : "/manualtag",
            FormClass = album ? "manualtagalbum-form" : "manualtag-form",
            TrackId = track.ID.ToString("N"),
            EmptyMessage = multiLanguageService.GetValue("musicBrainz/noCandidates"),
        };
        try
        {
            model.Candidates = (await musicBrainzService.QueryAsync(ReleaseQuery.For(track, album), cancellationToken)).Candidates;
        }
        catch (HttpRequestException ex)
        {
            // On a network failure the empty message becomes the unreachable text with the
            // exception's message, and Candidates keeps the model's own value.
            model.EmptyMessage = multiLanguageService.GetValue("musicBrainz/unreachable", ex.Message);
        }
        // The entry is stored even after a failed query, so CacheKey is always set. The snapshot
        // holds the tags as they were at lookup time, and TagAsync matches the looked-up track by
        // these values.
        model.CacheKey = musicBrainzService.StorePending(model.Candidates, TagSnapshot.Of(track), track.ID);
        return PartialView("ReleaseMatches", model);
    }

    /// <summary>
    /// Writes the chosen release's data into the looked-up track's tags.
    /// </summary>
    [HttpPost("/manualtag")]
    [NotWhileReorganizing]
    public Task<IActionResult> ManualTag(string cacheKey, string releaseId, CancellationToken cancellationToken) => TagAsync(cacheKey, releaseId, false, cancellationToken);

    /// <summary>
    /// Writes the chosen release's data into the tags of every track of the looked-up album.
    /// </summary>
    [HttpPost("/manualtagalbum")]
    [NotWhileReorganizing]
    public Task<IActionResult> ManualTagAlbum(string cacheKey, string releaseId, CancellationToken cancellationToken) => TagAsync(cacheKey, releaseId, true, cancellationToken);

    /// <summary>
    /// The cover popup, searched at once by the track's release id, album and album artist.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Cover(Guid id, bool album, CancellationToken cancellationToken)
    {
        if (Find(id) is not { } track)
        {
            return NotFound();
        }

        var model = new CoverPopupViewModel
        {
            PopupID = CoverPopupID, TrackId = track.ID.ToString("N"), AlbumCover = album, Title = album ? track.Album : track.Title,
            Artist = ReleaseQuery.AlbumArtistOf(track), Album = track.Album, ReleaseId = track.MusicBrainzReleaseID,
        };
        // The popup opens with a search already done, so it can show a cover at once.
        return PartialView(await SearchCoverAsync(model, cancellationToken));
    }

    /// <summary>
    /// Searches again with the typed fields, or with the save button writes the found cover as the
    /// folder's cover file of the track, or of each folder of the album's tracks.
    /// </summary>
    [HttpPost]
    [NotWhileReorganizing]
    public async Task<IActionResult> Cover(CoverPopupViewModel form, string? button, CancellationToken cancellationToken)
    {
        // TrackId comes back as the "N" formatted string the popup was given; a bad Guid or a
        // track that is gone answers 404.
        if (!Guid.TryParse(form.TrackId, out Guid id) || Find(id) is not { } track)
        {
            return NotFound();
        }
        if (button != SaveButton)
        {
            // Any button other than save is a new search. ReleaseGroupId is cleared because
            // SearchCoverAsync only sets it on Found, so a failed search would otherwise keep the
            // previous result's group id.
            form.ReleaseGroupId = "";
            return PartialView(await SearchCoverAsync(form, cancellationToken));
        }

        byte[] image;
        try
        {
            // The ids are those the last search filled in, posted back by the form.
            image = await musicBrainzService.DownloadCoverAsync(form.ReleaseId ?? "", form.ReleaseGroupId, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            form.Message = multiLanguageService.GetValue("musicBrainz/unreachable", ex.Message);
            return PartialView(form);
        }
        // For an album cover, every library track of the album and album artist is reduced to one
        // track per folder. For example, twelve tracks in two folders give two writes.
        List<Track> folders = (form.AlbumCover ? AlbumTracks(track.Album, ReleaseQuery.AlbumArtistOf(track)) : [track])
            .DistinctBy(inFolder => inFolder.AbsolutePath, LibraryService.FolderPathComparer).ToList();
        // An empty download counts as nothing saved; otherwise only writes that return Saved are
        // counted.
        int saved = image.Length == 0 ? 0 : folders.Count(inFolder => libraryService.WriteFolderCover(inFolder, image, true) == CoverWriteResult.Saved);
        // Success only when every folder was written; 1 of 2 gives a warning with "1" and "2".
        statusService.AddMessage(saved == folders.Count ? MessageType.Success : MessageType.Warning,
            multiLanguageService.GetValue(saved == folders.Count ? "cover/saved" : "cover/notSaved", saved.ToString(), folders.Count.ToString()));
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The popup shows whether a run is going on and the service's plan.
    /// </summary>
    [HttpGet]
    public IActionResult MissingCovers() =>
        PartialView(new MissingCoversViewModel { IsRunning = missingCoversService.IsRunning, Plan = missingCoversService.Plan() });

    /// <summary>
    /// Starts or cancels the run; the status shows its progress and, at the end, what it found.
    /// </summary>
    [HttpPost]
    [NotWhileReorganizing]
    public IActionResult MissingCovers(MissingCoversForm form, string? button)
    {
        // A missing or unknown button changes nothing and only returns the status.
        if (button == StartButton)
            missingCoversService.Start();
        else if (button == CancelButton)
            missingCoversService.Cancel();
        return Ok(statusService.GetStatusViewModel());
    }

    public IActionResult CancelMissingCovers()
    {
        missingCoversService.Cancel();
        return Ok(statusService.GetStatusViewModel());
    }

    private async Task<IActionResult> TagAsync(string cacheKey, string releaseId, bool album, CancellationToken cancellationToken)
    {
        // A null key is looked up as "". A missing entry, or a track deleted since the lookup,
        // gives a warning and no remote call.
        if (musicBrainzService.TakePending(cacheKey ?? "") is not { } pending || Find(pending.TrackId) is not { } track)
        {
            statusService.AddMessage(MessageType.Warning, multiLanguageService.GetValue("musicBrainz/lookupGone"));
            return Ok(statusService.GetStatusViewModel());
        }

        ReleaseDetail release;
        try
        {
            release = await musicBrainzService.LookupAsync(releaseId ?? "", cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("musicBrainz/unreachable", ex.Message), 0, 0);
            return Ok(statusService.GetStatusViewModel());
        }

        TagSnapshot snapshot = pending.Snapshot;
        // With album and a non-empty snapshot album, the tracks of the snapshot's album and artist
        // are used. The looked-up track is appended in case its current tags no longer match, and
        // Distinct drops it when they do. An empty album falls back to the one track, so it does
        // not take in every track without an album.
        List<Track> tracks = album && snapshot.Album.Length > 0 ? AlbumTracks(snapshot.Album, snapshot.AlbumArtist).Append(track).Distinct().ToList() : [track];
        int unmatched = 0;
        foreach (Track each in tracks)
        {
            // The looked-up track is matched by its snapshot values, the others by their current
            // tags.
            ReleaseTrack? releaseTrack = each == track ? release.Match(snapshot.Title, snapshot.DiscNumber, snapshot.NbrOnAlbum)
                : release.Match(each.Title, each.DiscNumber, each.NbrOnAlbum);
            // An unmatched track is counted but still goes to WriteTo, with a null release track.
            unmatched += releaseTrack == null ? 1 : 0;
            release.WriteTo(each, releaseTrack);
            try
            {
                each.SaveTags();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or TagLib.UnsupportedFormatException or TagLib.CorruptFileException)
            {
                // When saving fails, the track is read again from its file, and it is neither
                // organized nor refreshed.
                each.ReadFile(each.CoverImageFileName);
                statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("editTracks/saveFailed", each.FileName), 0, 0);
                continue;
            }
            // Renamed and moved by the save pattern only when its source folder asks for it; a
            // null library or an unknown folder skips this.
            if (MediaFolderWatcher.FindSourceFolder(libraryService.Library?.TracksSourceFolders, each.FullFilePath)?.OrganizeWhenTrackDataAvailable == true)
            {
                libraryService.RenameAndMoveTrackByFilePathSavePattern(each);
            }
            statusService.RefreshTrack(each);
        }
        // The library is saved once after all tracks.
        libraryService.Save();
        // The count includes tracks whose save failed; five tracks with one unmatched give a
        // warning with "5", the release title and "1".
        statusService.AddMessage(unmatched == 0 ? MessageType.Success : MessageType.Warning,
            multiLanguageService.GetValue(unmatched == 0 ? "musicBrainz/tagged" : "musicBrainz/taggedUnmatched", tracks.Count.ToString(), release.Title, unmatched.ToString()));
        return Ok(statusService.GetStatusViewModel());
    }

    private async Task<CoverPopupViewModel> SearchCoverAsync(CoverPopupViewModel model, CancellationToken cancellationToken)
    {
        // Cleared first, so a failed or empty search shows no earlier image.
        model.Image = "";
        try
        {
            CoverSearchResult result = await musicBrainzService.FindCoverAsync((model.ReleaseId ?? "").Trim(), model.Album ?? "", model.Artist ?? "", cancellationToken);
            // The message key is the outcome's name in lower case, so Found reads "cover/found".
            model.Message = multiLanguageService.GetValue("cover/" + result.Outcome.ToString().ToLowerInvariant(), result.Title, result.Artist);
            if (result.Outcome == CoverSearchOutcome.Found)
            {
                model.ReleaseId = result.ReleaseId;
                model.ReleaseGroupId = result.ReleaseGroupId;
                // A PNG file has "PNG" at bytes 1 to 3, so those bytes give image/png. Anything
                // else is labelled image/jpeg in the data URL.
                model.Image = "data:" + (result.Image.AsSpan(1).StartsWith("PNG"u8) ? "image/png" : "image/jpeg") + ";base64," + Convert.ToBase64String(result.Image);
            }
        }
        catch (HttpRequestException ex)
        {
            model.Message = multiLanguageService.GetValue("musicBrainz/unreachable", ex.Message);
        }
        return model;
    }

    /// <summary>
    /// Null when the id matches no library track.
    /// </summary>
    private Track? Find(Guid id) => libraryService.GetLibraryTracks().FirstOrDefault(track => track.ID == id);

    /// <summary>
    /// The library's tracks of that album by that album artist.
    /// </summary>
    private List<Track> AlbumTracks(string album, string artist) => libraryService.GetLibraryTracks()
        .Where(track => string.Equals(track.Album, album, StringComparison.CurrentCultureIgnoreCase)
            && string.Equals(ReleaseQuery.AlbumArtistOf(track), artist, StringComparison.CurrentCultureIgnoreCase)).ToList();
}
