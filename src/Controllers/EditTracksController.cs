using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The tag editor popup for one or several library tracks, and the delete tracks dialog.
/// </summary>
public class EditTracksController(ILibraryService libraryService, IStatusService statusService, IMultiLanguageService multiLanguageService) : Controller
{
    public const string PopupID = "editTracks";
    public const string DeletePopupID = "deleteTracks";
    public const string SelectedButton = "selected";
    public const string LibraryOnlyButton = "library";
    public const string FromDiskButton = "disk";

    private string Various => multiLanguageService.GetValue("editTracks/various");

    /// <summary>
    /// ids are hex ids one after another (hyphens allowed), or selection a kept selection's number.
    /// </summary>
    [HttpGet]
    public IActionResult Index(string? ids, int? selection)
    {
        List<Track> tracks = LibraryTracks(libraryService.SelectedTrackIDs(selection, ids?.Replace("-", "")));
        if (tracks.Count == 0)
        {
            return NotFound();
        }

        var model = new EditTracksViewModel { MultiMode = tracks.Count > 1, IDs = string.Concat(tracks.Select(track => track.ID.ToString("N"))) };
        model.Init(tracks[0]);
        foreach (Track track in tracks.Skip(1))
        {
            model.Merge(track, Various);
        }
        return PartialView(model);
    }

    /// <summary>
    /// Writes every field, or with the "selected" button the ticked ones (fields), into each
    /// track's file; a value left at the various placeholder keeps each track's own.
    /// </summary>
    [HttpPost]
    [NotWhileReorganizing]
    public IActionResult Index(EditTracksForm form, string[]? fields)
    {
        bool all = form.Button != SelectedButton;
        bool Takes(string field) => all || fields?.Contains(field) == true;
        foreach (Track track in LibraryTracks(libraryService.SelectedTrackIDs(null, form.IDs)))
        {
            if (Takes(nameof(form.Title))) track.Title = Text(form.Title, track.Title);
            if (Takes(nameof(form.Performers))) track.Performers = List(form.Performers, track.Performers);
            if (Takes(nameof(form.AlbumArtists))) track.AlbumArtists = List(form.AlbumArtists, track.AlbumArtists);
            if (Takes(nameof(form.Album))) track.Album = Text(form.Album, track.Album);
            if (Takes(nameof(form.NbrOnAlbum))) track.NbrOnAlbum = Number(form.NbrOnAlbum, track.NbrOnAlbum);
            if (Takes(nameof(form.DiscNumber))) track.DiscNumber = Number(form.DiscNumber, track.DiscNumber);
            if (Takes(nameof(form.Composers))) track.Composers = List(form.Composers, track.Composers);
            if (Takes(nameof(form.Year))) track.Year = Number(form.Year, track.Year);
            if (Takes(nameof(form.Genres))) track.Genres = List(form.Genres, track.Genres);
            if (Takes(nameof(form.MusicBrainzReleaseID))) track.MusicBrainzReleaseID = Text(form.MusicBrainzReleaseID, track.MusicBrainzReleaseID);
            if (Takes(nameof(form.Rating)) && form.Rating is >= 0 and <= 5) track.Rating = form.Rating;
            try
            {
                track.SaveTags();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or TagLib.UnsupportedFormatException or TagLib.CorruptFileException)
            {
                track.ReadFile(track.CoverImageFileName);
                statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("editTracks/saveFailed", track.FileName), 0, 0);
                continue;
            }

            bool organizes = MediaFolderWatcher.FindSourceFolder(libraryService.Library?.TracksSourceFolders, track.FullFilePath)?.OrganizeWhenTrackDataAvailable == true;
            if ((form.RenameAndMoveFile || organizes) && !libraryService.RenameAndMoveTrackByFilePathSavePattern(track) && form.RenameAndMoveFile)
            {
                statusService.AddMessage(MessageType.Warning, multiLanguageService.GetValue("editTracks/notMoved", track.FileName));
            }
            statusService.RefreshTrack(track);
        }
        libraryService.Save();
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The dialog for the tracks of ids or of a kept selection.
    /// </summary>
    [HttpGet]
    public IActionResult Delete(string? ids, int? selection)
    {
        List<Track> tracks = LibraryTracks(libraryService.SelectedTrackIDs(selection, ids?.Replace("-", "")));
        return PartialView(new DeleteTracksDialogViewModel
        {
            PopupID = DeletePopupID,
            IDs = string.Join(",", tracks.Select(track => track.ID)),
            Selection = selection,
            Count = tracks.Count,
            FirstCaption = tracks.FirstOrDefault()?.Caption ?? "",
            OfferLibraryOnly = true,
        });
    }

    /// <summary>
    /// Removes the tracks of IDs (comma separated) from the library, and with the "disk" button
    /// deletes their files too; the status removes their rows.
    /// </summary>
    [HttpPost]
    [NotWhileReorganizing]
    public IActionResult Delete(string? ids, string? button)
    {
        if (button is LibraryOnlyButton or FromDiskButton)
        {
            libraryService.DeleteTracks(LibraryTracks(TrackSelection.ParseIDs(ids)), button == FromDiskButton);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    private List<Track> LibraryTracks(IReadOnlyList<Guid> ids)
    {
        var tracks = libraryService.GetLibraryTracks();
        return ids.Distinct().Select(id => tracks.FirstOrDefault(track => track.ID == id)).OfType<Track>().ToList();
    }

    /// <summary>
    /// The posted text; the placeholder or nothing keeps the current one.
    /// </summary>
    private string Text(string? posted, string current) => posted == null || posted == Various ? current : posted.Trim();

    private int Number(string? posted, int current) =>
        posted == null || posted == Various ? current : string.IsNullOrWhiteSpace(posted) ? 0 : int.TryParse(posted.Trim(), out int number) && number >= 0 ? number : current;

    /// <summary>
    /// Names separated by ";" in one or several posted values; a placeholder keeps the track's name
    /// at that place.
    /// </summary>
    private string[] List(string[]? posted, string[] current)
    {
        if (posted == null)
        {
            return current;
        }
        return posted.SelectMany(value => (value ?? "").Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            .Select((name, index) => name != Various ? name : index < current.Length ? current[index] : null)
            .OfType<string>().ToArray();
    }
}
