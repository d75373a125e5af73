using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Forms;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The play queue table's reorder and remove. The rows are those of the table as shown, which its
/// search, filters and sort may set apart from the queue's order; each answers the status.
/// </summary>
public class PlayQueueController(ILibraryService libraryService, IStatusService statusService) : Controller
{
    [HttpPost]
    public IActionResult Move(PlayQueueOrderForm form)
    {
        // The page posts the dragged rows as one comma-separated value.
        List<int> rows = form.Indexes is { Count: > 0 } ? form.Indexes : TrackSelection.ParseIndexes(Request.Form["Indexes"]);
        List<int> before = QueueIndexes([form.InsertBefore]);
        libraryService.MovePlayQueueTracks(QueueIndexes(rows), before.Count > 0 ? before[0] : libraryService.PlayQueue.Tracks.Count);
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The rows of a kept selection, else the posted ones.
    /// </summary>
    [HttpPost]
    public IActionResult Remove(int? selection, string? indexes)
    {
        libraryService.RemoveFromPlayQueue(QueueIndexes(libraryService.SelectedIndexes(selection, indexes)));
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Where the shown rows stand in the queue.
    /// </summary>
    private List<int> QueueIndexes(IEnumerable<int> rows)
    {
        List<Track> shown = libraryService.GetFilteredAndSortedTracks(libraryService.PlayQueue);
        return rows.Where(row => row >= 0 && row < shown.Count).Select(row => libraryService.PlayQueue.Tracks.IndexOf(shown[row])).ToList();
    }
}
