/*
 * Holds the status the page polls for: queued messages shown one at a time, progress entries keyed
 * by Guid, an optional lock, and the tracks and areas the page must redraw. Each mutator changes
 * this shared state under _gate and then calls NotifyChanged, which sets the changed flag and
 * completes the current wait handle after swapping in a fresh one. A poller calls
 * WaitForChangeAsync and then GetStatusViewModel. That call reads the player, library and feature
 * states from services resolved at that moment, then copies and clears the pending refreshes under
 * the lock.
 */
using LorsaLio.LocalSound.Controllers;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Distribution;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UsbExport;
using LorsaLio.LocalSound.Features.UsbImport;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.Status;

/// <summary>
/// The live status the page draws: messages, progress, lock, and what the page must refresh.
/// The services it reads are resolved when asked, as most of them report to it.
/// </summary>
public class StatusService(IServiceProvider serviceProvider) : IStatusService
{
    /// <summary>
    /// A queued message; ShownSince is set the first time CurrentMessage picks it, and its display
    /// time is counted from then.
    /// </summary>
    private sealed class Message
    {
        /// <summary>
        /// Taken from the pre-incremented _lastMessageId, so the first message gets 1 and 0 can
        /// stand for no message in the status.
        /// </summary>
        public long Id { get; init; }
        public MessageType Type { get; init; }
        public string Text { get; init; } = "";
        public int MinSeconds { get; init; }
        public int MaxSeconds { get; init; }
        public DateTime? ShownSince { get; set; }
    }

    /// <summary>
    /// One running task's entry; CancelUrl is empty when AddProgress got none.
    /// </summary>
    private sealed class Progress
    {
        public string Caption { get; set; } = "";
        public float Percent { get; set; }
        public string CancelUrl { get; init; } = "";
    }

    /// <summary>
    /// Guards the lists, both dictionaries, _areasToRefresh, _lock and _lastMessageId; each mutator
    /// calls NotifyChanged only after leaving the lock.
    /// </summary>
    private readonly object _gate = new();
    private readonly List<Message> _messages = [];
    /// <summary>
    /// A list rather than a dictionary keeps insertion order, and the status shows only the entry
    /// at index 0.
    /// </summary>
    private readonly List<(Guid Id, Progress Progress)> _progress = [];
    /// <summary>
    /// Keyed by track ID, so several refreshes of one track collapse into the latest Track object.
    /// </summary>
    private readonly Dictionary<Guid, Track> _tracksToRefresh = [];
    private readonly Dictionary<Guid, Track> _tracksToRemove = [];
    private readonly HashSet<Area> _areasToRefresh = [];
    private StatusViewModel_Lock? _lock;
    private long _lastMessageId;
    /// <summary>
    /// RunContinuationsAsynchronously keeps waiters from resuming inline on the thread that calls
    /// TrySetResult in NotifyChanged.
    /// </summary>
    private TaskCompletionSource _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);
    // Whether anything changed since the page last had the status; at start it has had none.
    private volatile bool _changedSinceTaken = true;

    // The page's status line shows the counts, so a new count is a change.
    public int LastViewTrackCount { get; set { field = value; NotifyChanged(); } }

    /// <summary>
    /// Picked instead of LastViewTrackCount when the current view is a card view.
    /// </summary>
    public int LastViewCardCount { get; set { field = value; NotifyChanged(); } }

    public int LastLibraryCardCount { get; set { field = value; NotifyChanged(); } }

    /// <summary>
    /// True while anything would still show or still has to be handed to the page.
    /// </summary>
    public bool HasTransientStatus
    {
        get
        {
            lock (_gate)
            {
                // Refreshes not yet handed to the page count too: they must reach it soon.
                return _messages.Count > 0 || _progress.Count > 0 || _lock != null
                    || _areasToRefresh.Count > 0 || _tracksToRefresh.Count > 0 || _tracksToRemove.Count > 0;
            }
        }
    }

    /// <summary>
    /// With the defaults, a message stays 2 to 5 seconds; CurrentMessage applies the limits.
    /// </summary>
    public void AddMessage(MessageType messageType, string text, int minShowDurationSeconds = 2, int maxShowDurationSeconds = 5)
    {
        lock (_gate)
        {
            _messages.Add(new Message { Id = ++_lastMessageId, Type = messageType, Text = text, MinSeconds = minShowDurationSeconds, MaxSeconds = maxShowDurationSeconds });
        }
        NotifyChanged();
    }

    /// <summary>
    /// An unknown id removes nothing, but a change is still signalled.
    /// </summary>
    public void DismissMessage(long id)
    {
        lock (_gate)
        {
            _messages.RemoveAll(message => message.Id == id);
        }
        NotifyChanged();
    }

    /// <summary>
    /// An existing entry with the same id is replaced and moves to the end, so it loses its place
    /// as the shown first entry.
    /// </summary>
    public void AddProgress(Guid id, string caption, float initialPercent, string? cancelUrl = null)
    {
        lock (_gate)
        {
            _progress.RemoveAll(entry => entry.Id == id);
            _progress.Add((id, new Progress { Caption = caption, Percent = initialPercent, CancelUrl = cancelUrl ?? "" }));
        }
        NotifyChanged();
    }

    /// <summary>
    /// An unknown id updates nothing; a null caption keeps the old one.
    /// </summary>
    public void UpdateProgress(Guid id, float percent, string? caption = null)
    {
        lock (_gate)
        {
            // Progress is a class, so changing it through the tuple copy changes the stored entry.
            foreach (var (entryId, progress) in _progress.Where(entry => entry.Id == id))
            {
                progress.Percent = percent;
                progress.Caption = caption ?? progress.Caption;
            }
        }
        NotifyChanged();
    }

    public void RemoveProgress(Guid id)
    {
        lock (_gate)
        {
            _progress.RemoveAll(entry => entry.Id == id);
        }
        NotifyChanged();
    }

    /// <summary>
    /// Only one lock is kept, and a new call replaces it. A null percent is stored as -1, the same
    /// "no percent" value the status uses for ProgressPercent.
    /// </summary>
    public void SetLock(string title, string caption, float? percent, bool canCancel)
    {
        lock (_gate)
        {
            _lock = new StatusViewModel_Lock { Title = title, Caption = caption, Percent = percent ?? -1, CanCancel = canCancel };
        }
        NotifyChanged();
    }

    public void RemoveLock()
    {
        lock (_gate)
        {
            _lock = null;
        }
        NotifyChanged();
    }

    public void RefreshTrack(Track track)
    {
        lock (_gate)
        {
            _tracksToRefresh[track.ID] = track;
        }
        NotifyChanged();
    }

    /// <summary>
    /// Drops any pending refresh of the same track, so one answer does not carry the track as both
    /// refreshed and removed.
    /// </summary>
    public void RemoveTrack(Track track)
    {
        lock (_gate)
        {
            _tracksToRefresh.Remove(track.ID);
            _tracksToRemove[track.ID] = track;
        }
        NotifyChanged();
    }

    public void RefreshArea(Area area)
    {
        lock (_gate)
        {
            _areasToRefresh.Add(area);
        }
        NotifyChanged();
    }

    /// <summary>
    /// Exchange installs a fresh handle and completes the old one. Waiters holding the old handle
    /// wake, and later waiters wait for the next change. No lock is taken, so it can be called from
    /// anywhere.
    /// </summary>
    public void NotifyChanged()
    {
        _changedSinceTaken = true;
        Interlocked.Exchange(ref _changed, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult();
    }

    /// <summary>
    /// The handle is read before the flag, so that a change between two polls is not lost.
    /// </summary>
    public Task WaitForChangeAsync(CancellationToken cancellationToken, bool sinceStatusTaken = false)
    {
        Task changed = Volatile.Read(ref _changed).Task;
        // Example: a change after the last GetStatusViewModel has set the flag, so a poller
        // passing sinceStatusTaken gets a completed task instead of waiting for a further change.
        // The token cancels only this wait.
        return sinceStatusTaken && _changedSinceTaken ? Task.CompletedTask : changed.WaitAsync(cancellationToken);
    }

    /// <summary>
    /// The tracks and areas to refresh are handed out once: the answer that carries them clears them.
    /// </summary>
    public StatusViewModel GetStatusViewModel()
    {
        // Cleared before any state is read, so a change made while the answer is being built sets
        // the flag again and the next wait returns at once.
        _changedSinceTaken = false;
        var libraryService = serviceProvider.GetRequiredService<ILibraryService>();
        // The card views count cards, the others tracks.
        bool cards = libraryService.CurrentViewSource?.Type is ViewSourceType.Artists or ViewSourceType.Albums or ViewSourceType.Genres;
        // Built before _gate is taken, so none of these service calls runs under this service's
        // lock.
        var status = new StatusViewModel
        {
            Player = GetPlayer(libraryService.CurrentPlayQueueTrack),
            Library = new StatusViewModel_Library
            {
                CountKind = !libraryService.HasLibrary ? "" : cards ? "cards" : "tracks",
                ViewCount = cards ? LastViewCardCount : LastViewTrackCount,
                LibraryCount = cards ? LastLibraryCardCount : libraryService.Library?.Tracks.Count ?? 0,
                CurrentPlayQueueTrack = libraryService.CurrentPlayQueueTrack,
                CurrentPlayQueueTrackEditable = libraryService.CurrentPlayQueueTrack is { } current && libraryService.IsLibraryTrack(current.ID),
                CurrentPlayQueueIndex = libraryService.CurrentPlayQueueTrack == null ? -1 : libraryService.CurrentPlayQueueIndex,
            },
            Source = new StatusViewModel_Source
            {
                CurrentViewSourceType = libraryService.CurrentViewSource?.Type ?? 0,
                ComputerDrivesChanged = libraryService.ConsumeComputerDrivesChanged(),
                ReadingOpticalDrive = libraryService.IsReadingShownOpticalDrive(),
            },
            CdRip = serviceProvider.GetRequiredService<ICdRipService>().GetStatus(),
            UsbImport = serviceProvider.GetRequiredService<IUsbImportService>().GetStatus(),
            UsbExport = serviceProvider.GetRequiredService<IUsbExportService>().GetStatus(),
            HasLibrary = libraryService.HasLibrary,
            PendingNotice = serviceProvider.GetRequiredService<NoticeService>().HasPendingNotice,
            OpenPopup = libraryService.TakeStartupWelcome() ? LibraryController.PopupID : "",
        };

        lock (_gate)
        {
            // Expired messages are removed here, so taking the status is what moves the message
            // queue on.
            Message? message = CurrentMessage();
            (Guid Id, Progress Progress)? progress = _progress.Count > 0 ? _progress[0] : null;
            // A message's text wins over the progress caption. Type is empty with no message, and
            // ProgressPercent is -1 with no progress.
            status.Status = new StatusViewModel_Status
            {
                Type = message?.Type.ToString() ?? "",
                Caption = message?.Text ?? progress?.Progress.Caption ?? "",
                MessageId = message?.Id ?? 0,
                ProgressPercent = progress?.Progress.Percent ?? -1,
                ProgressCancelUrl = progress?.Progress.CancelUrl ?? "",
                TracksToRefresh = _tracksToRefresh.Values.ToArray(),
                TracksToRemove = _tracksToRemove.Values.ToArray(),
                AreasToRefresh = _areasToRefresh.ToArray(),
            };
            // The page always gets a lock object, an empty one when none is set.
            status.Lock = _lock ?? new StatusViewModel_Lock();
            // Cleared under the same lock as the copy, so a refresh added concurrently lands
            // either in this answer or in the next.
            _tracksToRefresh.Clear();
            _tracksToRemove.Clear();
            _areasToRefresh.Clear();
        }

        return status;
    }

    /// <summary>
    /// The oldest message still showing. A shown message goes after its longest time, or after its
    /// shortest once another waits; 0 keeps it until it is closed.
    /// </summary>
    private Message? CurrentMessage()
    {
        DateTime now = DateTime.UtcNow;
        while (_messages.Count > 0)
        {
            Message message = _messages[0];
            // The clock starts when a message first becomes current, not when it is added, so a
            // queued message still gets its full time.
            message.ShownSince ??= now;
            double shown = (now - message.ShownSince.Value).TotalSeconds;
            // Example with the defaults 2 and 5: a lone message stays until 5 seconds, and one
            // with another waiting behind it leaves after 2. If either limit is 0, the message
            // stays until DismissMessage.
            bool expired = message.MinSeconds > 0 && message.MaxSeconds > 0
                && (shown >= message.MaxSeconds || (_messages.Count > 1 && shown >= message.MinSeconds));
            if (!expired)
            {
                return message;
            }
            // The next message is then checked, and its clock starts at this same now.
            _messages.RemoveAt(0);
        }
        return null;
    }

    /// <summary>
    /// Radio takes the player's background and a track takes the theme's; with neither, the view
    /// gets an empty style and default AmbientColors.
    /// </summary>
    private StatusViewModel_Player GetPlayer(Track? track)
    {
        var playerService = serviceProvider.GetRequiredService<IPlayerService>();
        var settings = serviceProvider.GetRequiredService<IUserSettingsService>().UserSettings;
        PlayerBackground? background = playerService.IsRadio
            ? playerService.RadioBackground
            : track != null ? serviceProvider.GetRequiredService<IThemesService>().GetPlayerBackground(track) : null;
        // Each formatted time is passed the length, so position and length use the same hour or
        // minute form.
        return new StatusViewModel_Player
        {
            IsPlaying = playerService.IsPlaying,
            IsRadio = playerService.IsRadio,
            RadioCaption = playerService.RadioCaption,
            RadioNowPlaying = playerService.RadioNowPlaying,
            RadioFaviconUrl = playerService.RadioFaviconUrl,
            RadioHomepage = playerService.RadioHomepage,
            RadioStationId = playerService.RadioStationId,
            RadioStationUuid = playerService.RadioStationUuid,
            LengthSeconds = playerService.LengthSeconds,
            LengthFormated = FormatSeconds(playerService.LengthSeconds, playerService.LengthSeconds),
            PositionSeconds = playerService.PositionSeconds,
            PositionFormated = FormatSeconds(playerService.PositionSeconds, playerService.LengthSeconds),
            PositionPercent = playerService.PositionPercent,
            Loop = settings.PlayerLoop,
            Random = settings.PlayerRandom,
            Mute = playerService.Mute,
            VolumePercent = playerService.VolumePercent,
            BackgroundStyle = background?.Style ?? "",
            AmbientColors = background?.AmbientColors ?? new AmbientColors(),
        };
    }

    /// <summary>
    /// "m:ss", or "h:mm:ss" for a track of an hour or more, as the player view writes them.
    /// </summary>
    public static string FormatSeconds(float seconds, float lengthSeconds)
    {
        // Negative values clamp to 0. Example: 75 seconds of a 200-second track gives "1:15"; of a
        // 4000-second track, "0:01:15".
        return TimeSpan.FromSeconds(Math.Max(0, seconds)).ToString(lengthSeconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss");
    }
}
