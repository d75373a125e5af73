/*
 * Finds covers for album folders that have none: Start builds a plan from the library's tracks and
 * runs RunAsync on the thread pool, which asks MusicBrainz for each album's cover in turn, writes
 * any found through the library service and records a verdict on the album. Plan reports progress
 * by returning the running plan itself, and afterwards merges the last run's verdicts into a
 * freshly computed plan. _last, _cancel and _run are swapped under _gate, while Cancel and
 * CancelAndWait only signal and wait.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// Find missing covers: searches MusicBrainz album by album for the library's album folders whose
/// tracks show no cover, and writes each cover found as the folder's cover file.
/// </summary>
public class MissingCoversService(ILibraryService libraryService, IMusicBrainzService musicBrainzService, IStatusService statusService,
    IMultiLanguageService multiLanguageService, ILogger<MissingCoversService> logger) : IMissingCoversService
{
    /// <summary>
    /// The address shown with the progress entry for cancelling the run.
    /// </summary>
    public const string CancelUrl = "/musicbrainz/cancelmissingcovers";

    /// <summary>
    /// Guards the swap of _last, _cancel and _run, and Plan's merge with them.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// The plan of the latest run, the same object RunAsync fills in, so verdicts appear as each
    /// album finishes.
    /// </summary>
    private MissingCoversPlan? _last;
    private CancellationTokenSource? _cancel;
    /// <summary>
    /// Starts completed, so IsRunning is false until the first Start.
    /// </summary>
    private Task _run = Task.CompletedTask;

    public bool IsRunning => !_run.IsCompleted;

    /// <summary>
    /// While running, the run's plan; else the albums still without a cover, with the last run's
    /// verdicts, after the albums the last run found.
    /// </summary>
    public MissingCoversPlan Plan()
    {
        lock (_gate)
        {
            if (IsRunning)
            {
                // Start sets _last before _run, so it is never null here.
                return _last!;
            }
            MissingCoversPlan plan = NewPlan();
            if (_last == null)
            {
                return plan;
            }
            foreach (MissingCoverAlbum album in plan.Albums)
            {
                // Albums the last run did not see get a null verdict; folders are matched with
                // FolderPathComparer, not by exact string.
                album.Outcome = _last.Albums.FirstOrDefault(last => LibraryService.FolderPathComparer.Equals(last.Folder, album.Folder))?.Outcome;
            }
            // An album found last time now has a cover and drops out of the new plan, so it is put
            // back first. For example, if the last run found A and the new plan is B, C, the
            // result is A (Found), B, C.
            plan.Albums.InsertRange(0, _last.Albums.Where(last => last.Outcome == CoverSearchOutcome.Found
                && !plan.Albums.Any(album => LibraryService.FolderPathComparer.Equals(last.Folder, album.Folder))));
            return plan;
        }
    }

    public bool Start()
    {
        lock (_gate)
        {
            // At most one run at a time; nothing starts without a library.
            if (IsRunning || !libraryService.HasLibrary)
            {
                return false;
            }
            _last = NewPlan();
            _cancel = new CancellationTokenSource();
            // Locals are captured so the task keeps this run's plan and token even if the fields
            // are later replaced.
            MissingCoversPlan plan = _last;
            CancellationToken token = _cancel.Token;
            _run = Task.Run(() => RunAsync(plan, token));
            return true;
        }
    }

    /// <summary>
    /// Only signals the token and does not wait for the run to end.
    /// </summary>
    public void Cancel() => _cancel?.Cancel();

    public void CancelAndWait(TimeSpan timeout)
    {
        Cancel();
        // Returns when the run ends or the timeout passes, whichever comes first.
        Task.WhenAny(_run, Task.Delay(timeout)).Wait();
    }

    /// <summary>
    /// One album per folder whose tracks all share one album title and show no cover, where the
    /// folder's media folder names a cover file.
    /// </summary>
    private MissingCoversPlan NewPlan()
    {
        var library = libraryService.Library;
        var plan = new MissingCoversPlan();
        foreach (var folder in libraryService.GetLibraryTracks().GroupBy(track => track.AbsolutePath, LibraryService.FolderPathComparer))
        {
            Track first = folder.First();
            // A folder whose tracks carry different album titles, or where any track has a cover
            // file or embedded picture, is skipped.
            if (first.Album.Length > 0 && folder.All(track => track.CoverImageFileName.Length == 0 && !track.HasEmbeddedPictures
                    && string.Equals(track.Album, first.Album, StringComparison.CurrentCultureIgnoreCase))
                && MediaFolderWatcher.FindSourceFolder(library!.TracksSourceFolders, folder.Key) is { AlbumCoverFileName.Length: > 0 })
            {
                plan.Albums.Add(new MissingCoverAlbum
                {
                    Folder = folder.Key,
                    Album = first.Album,
                    Artist = ReleaseQuery.AlbumArtistOf(first),
                    ReleaseId = folder.Select(track => track.MusicBrainzReleaseID).FirstOrDefault(id => id.Length > 0) ?? "",
                    TrackId = first.ID,
                });
            }
        }
        return plan;
    }

    private async Task RunAsync(MissingCoversPlan plan, CancellationToken cancellationToken)
    {
        var progressId = Guid.NewGuid();
        statusService.AddProgress(progressId, multiLanguageService.GetValue("missingCovers/running"), 0, CancelUrl);
        try
        {
            for (int index = 0; index < plan.Albums.Count; index++)
            {
                MissingCoverAlbum album = plan.Albums[index];
                CoverSearchResult result = await musicBrainzService.FindCoverAsync(album.ReleaseId, album.Album, album.Artist, cancellationToken);
                // The track is looked up again, since the library may have changed during the
                // search.
                Track? track = libraryService.GetLibraryTracks().FirstOrDefault(known => known.ID == album.TrackId);
                // Found stands only if the cover was saved or the folder already had one; a failed
                // write becomes Unclear.
                album.Outcome = result.Outcome != CoverSearchOutcome.Found || track == null ? result.Outcome
                    : libraryService.WriteFolderCover(track, result.Image, false) is CoverWriteResult.Saved or CoverWriteResult.HasCover ? CoverSearchOutcome.Found
                    : CoverSearchOutcome.Unclear;
                // With 4 albums, the first finished one gives 25.
                statusService.UpdateProgress(progressId, (index + 1) * 100f / plan.Albums.Count);
            }
            statusService.AddMessage(MessageType.Success, multiLanguageService.GetValue("missingCovers/done", plan.Count(CoverSearchOutcome.Found).ToString(),
                plan.Count(CoverSearchOutcome.NotFound).ToString(), plan.Count(CoverSearchOutcome.Unclear).ToString()), 2, 10);
        }
        catch (HttpRequestException ex)
        {
            // A network failure ends the whole run; the remaining albums keep a null verdict.
            statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("musicBrainz/unreachable", ex.Message), 0, 0);
        }
        catch (OperationCanceledException)
        {
            logger.LogInformation("Find missing covers was cancelled");
        }
        finally
        {
            // The progress entry goes however the run ends.
            statusService.RemoveProgress(progressId);
        }
    }
}
