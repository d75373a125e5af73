using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.SignalR;

namespace LorsaLio.LocalSound.Features.Status;

/// <summary>
/// These are the regions a client can be asked to redraw through RefreshArea.
/// </summary>
public enum Area
{ 
    Html,
    Body,
    MainNav,
    Player,
    Sources,
    Content,
    TrackRows
}

/// <summary>
/// Numbering starts at 1, so default(MessageType), which is 0, matches none of the named kinds.
/// </summary>
public enum MessageType
{
    Information = 1,
    Warning = 2,
    Error = 3,
    Success = 4
}

/// <summary>
/// Message durations are in seconds, and 0 means shown until closed. With the AddMessage defaults
/// of 2 and 5, a message stays at least 2 seconds and goes after at most 5. Progress entries are
/// keyed by the caller's Guid, and removing one counts as success.
/// </summary>
public interface IStatusService
{
    #region Methods

    /// <summary>
    /// Adds a message to the status.
    /// </summary>
    /// <param name="messageType">What kind of message is it: What should its visuals be?</param>
    /// <param name="minShowDurationSeconds">Time in seconds the message will always be shown, set
    /// to 0 to show the message until closed.</param>
    /// <param name="maxShowDurationSeconds">Time in seconds the message will at most be shown.
    /// Will disappear before if the user closes it. set to 0 to show the message until closed.</param>
    void AddMessage(MessageType messageType, string text, int minShowDurationSeconds = 2, int maxShowDurationSeconds = 5);

    /// <summary>
    /// Closes the message with the specified id.
    /// </summary>
    void DismissMessage(long id);

    /// <summary>
    /// Adds a new progress to the status view model.
    /// </summary>
    void AddProgress(Guid id, string caption, float initialPercent, string? cancelUrl = null);

    /// <summary>
    /// Updates the progress with the specified id.
    /// </summary>
    void UpdateProgress(Guid id, float percent, string? caption = null);

    /// <summary>
    /// Removes the progress from the current status.
    /// This is considered to mean the requested action was successful.
    /// </summary>
    void RemoveProgress(Guid id);

    /// <summary>
    /// Locks the user interface until the lock is removed.
    /// Specify 'percent' if known otherwise it will show a spinner.
    /// </summary>
    void SetLock(string title, string caption, float? percent, bool canCancel);

    /// <summary>
    /// Removes the user interface lock that was previously set.
    /// </summary>
    void RemoveLock();

    /// <summary>
    /// Sends to the client which is watching a track that this track has changed, and the client
    /// should ask for it again.
    /// </summary>
    void RefreshTrack(Track track);

    /// <summary>
    /// Sends to the client which is watching a track that this track is gone, and the client should
    /// remove it from the view.
    /// </summary>
    void RemoveTrack(Track track);

    /// <summary>
    /// Asks the client to refresh the specified area.
    /// </summary>
    void RefreshArea(Area area);

    /// <summary>
    /// Notifies that the library has been changed
    /// </summary>
    void NotifyChanged();

    /// <summary>
    /// Asynchronously waits indefinately until... something is changed. With sinceStatusTaken (the
    /// page's poll) it is done at once when something changed since a status was last taken.
    /// </summary>
    Task WaitForChangeAsync(CancellationToken cancellationToken, bool sinceStatusTaken = false);

    /// <summary>
    /// Gathers messages, progress and lock state into one model for the client to draw.
    /// </summary>
    StatusViewModel GetStatusViewModel();
    
    #endregion

    #region Properties

    /// <summary>
    /// True if a status message or progress is currently showing, or if there are still messages that
    /// disappear after a certain amount of time, or if the user interface is locked by a running operation.
    /// </summary>
    bool HasTransientStatus { get; }

    // Counts last seen on the client.
    int LastViewTrackCount { get; set; }

    /// <summary>
    /// Like LastViewTrackCount, this is a count last seen on the client, here for cards in the
    /// view.
    /// </summary>
    int LastViewCardCount { get; set; }

    /// <summary>
    /// Like LastViewTrackCount, this is a count last seen on the client, here for library cards.
    /// </summary>
    int LastLibraryCardCount { get; set; }

    #endregion
}
