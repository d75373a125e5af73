using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Forms;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// Playing a row of a track table, and the play queue table's reorder and remove; each answers the
/// status.
/// </summary>
public class PlayQueueController(ILibraryService libraryService, IPlayerService playerService, IStatusService statusService) : Controller
{
    /// <summary>
    /// Plays the shown table from the row: the track id and its index in the table.
    /// </summary>
    [HttpPost]
    [NotWhileReorganizing]
    public IActionResult Play(Guid? id, int? viewIndex)
    {
        libraryService.CopyCurrentViewSourceToPlayQueue(id, viewIndex);
        playerService.PlayCurrentQueueTrack();
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Move(PlayQueueOrderForm form)
    {
        // The page posts the dragged rows as one comma-separated value.
        List<int> indexes = form.Indexes is { Count: > 0 } ? form.Indexes : TrackSelection.ParseIndexes(Request.Form["Indexes"]);
        libraryService.MovePlayQueueTracks(indexes, form.InsertBefore);
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Remove(TrackSelectionForm form)
    {
        libraryService.RemoveFromPlayQueue(TrackSelection.ParseIndexes(form.Indexes));
        return Ok(statusService.GetStatusViewModel());
    }
}
