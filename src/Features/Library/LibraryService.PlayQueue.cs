using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The play queue: its tracks in play order, the current one, the shuffled order random play
/// follows, and the queue kept for the next start.
/// </summary>
public partial class LibraryService
{
    /// <summary>
    /// Held while the queue or its cursor changes; nothing outside is called while it is held.
    /// </summary>
    private readonly object _playQueueGate = new();
    /// <summary>
    /// The queue's tracks in the order random play takes them.
    /// </summary>
    private List<Track> _shuffledTracks = [];
    private int _currentPlayQueueIndex = -1;

    public PlayQueue PlayQueue { get; set; } = new();

    public Track? CurrentPlayQueueTrack
    {
        get
        {
            lock (_playQueueGate)
            {
                int index = _currentPlayQueueIndex;
                return index >= 0 && index < PlayQueue.Tracks.Count ? PlayQueue.Tracks[index] : null;
            }
        }
    }

    /// <summary>
    /// -1 when no track is current; the settings keep it for the next start.
    /// </summary>
    public int CurrentPlayQueueIndex
    {
        get => _currentPlayQueueIndex;
        set
        {
            _currentPlayQueueIndex = value;
            _userSettingsService.UserSettings.CurrentPlayQueueIndex = value;
        }
    }

    public bool MoveNext() => Move(1);

    public bool MovePrevious() => Move(-1);

    /// <summary>
    /// Replaces the queue with the current view's tracks, filtered and sorted as shown, and makes
    /// the chosen row current: viewIndex when it holds firstTrackID, else that track, else the first.
    /// Playing a row of the play queue itself only moves the cursor.
    /// </summary>
    public void CopyCurrentViewSourceToPlayQueue(Guid? firstTrackID = null, int? viewIndex = null)
    {
        if (CurrentViewSource is not { } source)
        {
            return;
        }

        List<Track> tracks = ShownTracks(source);
        int start = viewIndex is int index && index >= 0 && index < tracks.Count && (firstTrackID == null || tracks[index].ID == firstTrackID)
            ? index
            : Math.Max(0, tracks.FindIndex(track => track.ID == firstTrackID));
        lock (_playQueueGate)
        {
            if (source.Type == ViewSourceType.PlayQueue)
            {
                if (tracks.Count > 0)
                {
                    CurrentPlayQueueIndex = PlayQueue.Tracks.IndexOf(tracks[start]);
                }
            }
            else
            {
                PlayQueue = new PlayQueue { ID = source.ID, Tracks = [.. tracks] };
                CurrentPlayQueueIndex = tracks.Count > 0 ? start : -1;
            }
        }
        ReShufflePlayQueue();
        SavePlayQueue();
    }

    /// <summary>
    /// A new random order that starts with the current track.
    /// </summary>
    public void ReShufflePlayQueue()
    {
        lock (_playQueueGate)
        {
            Track[] rest = PlayQueue.Tracks.Where((_, index) => index != _currentPlayQueueIndex).ToArray();
            Random.Shared.Shuffle(rest);
            _shuffledTracks = CurrentPlayQueueTrack is { } current ? [current, .. rest] : [.. rest];
        }
    }

    /// <summary>
    /// Keeps the queue's tracks by id and path, and the cursor, for the next start.
    /// </summary>
    public void SavePlayQueue()
    {
        SavedPlayQueue saved;
        lock (_playQueueGate)
        {
            saved = new SavedPlayQueue
            {
                TrackIDs = PlayQueue.Tracks.Select(track => track.ID).ToArray(),
                Paths = PlayQueue.Tracks.DistinctBy(track => track.ID).ToDictionary(track => track.ID, track => track.FullFilePath),
            };
        }
        _userSettingsService.SavePlayQueue(saved);
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        settings.CurrentPlayQueueIndex = _currentPlayQueueIndex;
        // The older settings kept the queue themselves; the saved queue replaces them.
        settings.CurrentPlayQueue = null;
        settings.CurrentPlayQueuePaths = null;
        _userSettingsService.Save();
    }

    public void RemoveFromPlayQueue(IEnumerable<Track> tracks)
    {
        var ids = tracks.Select(track => track.ID).ToHashSet();
        List<int> indexes;
        lock (_playQueueGate)
        {
            indexes = Enumerable.Range(0, PlayQueue.Tracks.Count).Where(index => ids.Contains(PlayQueue.Tracks[index].ID)).ToList();
        }
        RemovePlayQueueRows(indexes);
    }

    /// <summary>
    /// False when no index is a row, or when all rows would go: the queue is never emptied here.
    /// </summary>
    public bool RemoveFromPlayQueue(IList<int> indexes)
    {
        List<int> rows;
        lock (_playQueueGate)
        {
            rows = indexes.Where(index => index >= 0 && index < PlayQueue.Tracks.Count).Distinct().ToList();
            if (rows.Count == 0 || rows.Count == PlayQueue.Tracks.Count)
            {
                return false;
            }
        }
        RemovePlayQueueRows(rows);
        return true;
    }

    /// <summary>
    /// Moves the rows, in queue order, to stand before the row insertBefore; the cursor stays on its
    /// track.
    /// </summary>
    public bool MovePlayQueueTracks(IList<int> indexes, int insertBefore)
    {
        lock (_playQueueGate)
        {
            List<Track> tracks = PlayQueue.Tracks;
            List<int> moved = indexes.Where(index => index >= 0 && index < tracks.Count).Distinct().Order().ToList();
            insertBefore = Math.Clamp(insertBefore, 0, tracks.Count);
            List<int> order = Enumerable.Range(0, tracks.Count).Except(moved).ToList();
            order.InsertRange(insertBefore - moved.Count(index => index < insertBefore), moved);
            if (order.SequenceEqual(Enumerable.Range(0, tracks.Count)))
            {
                return false;
            }

            PlayQueue.Tracks = order.Select(index => tracks[index]).ToList();
            if (_currentPlayQueueIndex >= 0)
            {
                CurrentPlayQueueIndex = order.IndexOf(_currentPlayQueueIndex);
            }
        }
        SavePlayQueue();
        RefreshPlayQueueView();
        return true;
    }

    /// <summary>
    /// One step through the play order (the shuffled one for random play); at an end it wraps when
    /// the player loops, else it stays and answers false.
    /// </summary>
    private bool Move(int step)
    {
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        lock (_playQueueGate)
        {
            List<Track> tracks = PlayQueue.Tracks;
            if (tracks.Count == 0)
            {
                return false;
            }
            if (settings.PlayerRandom && _shuffledTracks.Count != tracks.Count)
            {
                ReShufflePlayQueue();
            }

            List<Track> order = settings.PlayerRandom ? _shuffledTracks : tracks;
            Track? current = CurrentPlayQueueTrack;
            int position = current == null ? -1 : settings.PlayerRandom ? order.IndexOf(current) : _currentPlayQueueIndex;
            int target = position < 0 ? (step > 0 ? 0 : tracks.Count - 1) : position + step;
            if (target < 0 || target >= tracks.Count)
            {
                if (!settings.PlayerLoop)
                {
                    return false;
                }
                target = (target + tracks.Count) % tracks.Count;
            }
            CurrentPlayQueueIndex = settings.PlayerRandom ? tracks.IndexOf(order[target]) : target;
            return true;
        }
    }

    /// <summary>
    /// Takes the rows out; when the current track goes, the one after it becomes current and the
    /// player stops.
    /// </summary>
    private void RemovePlayQueueRows(List<int> rows)
    {
        if (rows.Count == 0)
        {
            return;
        }

        bool currentRemoved;
        lock (_playQueueGate)
        {
            var removed = rows.ToHashSet();
            List<Track> tracks = PlayQueue.Tracks;
            foreach (int row in removed)
            {
                _shuffledTracks.Remove(tracks[row]);
            }
            int current = _currentPlayQueueIndex;
            currentRemoved = removed.Contains(current);
            PlayQueue.Tracks = tracks.Where((_, index) => !removed.Contains(index)).ToList();
            if (current >= 0)
            {
                CurrentPlayQueueIndex = Math.Min(current - removed.Count(row => row < current), PlayQueue.Tracks.Count - 1);
            }
        }
        if (currentRemoved)
        {
            _serviceProvider.GetRequiredService<IPlayerService>().Stop();
        }
        SavePlayQueue();
        RefreshPlayQueueView();
    }

    /// <summary>
    /// The rows of a shown play queue are redrawn.
    /// </summary>
    public void RefreshPlayQueueView()
    {
        if (CurrentViewSource?.Type == ViewSourceType.PlayQueue)
        {
            _statusService.RefreshArea(Area.TrackRows);
        }
    }

    /// <summary>
    /// The queue kept by the last run (or by older settings): library tracks by id, the others
    /// read again from their files.
    /// </summary>
    private void RestorePlayQueue()
    {
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        SavedPlayQueue saved = _userSettingsService.PlayQueue;
        bool older = saved.TrackIDs.Length == 0;
        Guid[] ids = (older ? settings.CurrentPlayQueue : saved.TrackIDs) ?? [];
        Dictionary<Guid, string> paths = (older ? settings.CurrentPlayQueuePaths : saved.Paths) ?? [];
        Dictionary<Guid, Track> known = Library?.Tracks.DistinctBy(track => track.ID).ToDictionary(track => track.ID) ?? [];

        List<Track> tracks = [];
        int current = -1;
        for (int index = 0; index < ids.Length; index++)
        {
            if (index == settings.CurrentPlayQueueIndex)
            {
                current = tracks.Count;
            }
            if (known.TryGetValue(ids[index], out Track? track))
            {
                tracks.Add(track);
            }
            else if (paths.TryGetValue(ids[index], out string? path) && File.Exists(path))
            {
                Track loose = Track.FromFile(new FileInfo(path), null);
                loose.ID = ids[index];
                tracks.Add(loose);
            }
        }

        PlayQueue = new PlayQueue { Tracks = tracks };
        CurrentPlayQueueIndex = Math.Min(current, tracks.Count - 1);
        ReShufflePlayQueue();
    }
}
