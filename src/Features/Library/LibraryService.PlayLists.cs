/*
 * Keeps the library's playlists: static ones whose TrackIDs are kept in the user's order, dynamic
 * ones whose TrackIDs are rebuilt from their active rules, a pick order and an optional limit,
 * plus M3U import and export. Changes to the playlist list itself happen under _libraryGate. After
 * a playlist's content changes, FollowInQueue lets a play queue carrying the same ID take the new
 * content, and PlayListsChanged saves and redraws the sources area. A remembered sort is kept in
 * the settings' ContentViewFilters. With no remembered sort, a static playlist is in manual order,
 * and only then can rows be moved.
 */
using System.Text;
using LorsaLio.LocalSound.Features.Status;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// Playlists: static ones in the user's order, dynamic ones rebuilt from their rules, M3U import
/// and export.
/// </summary>
public partial class LibraryService
{
    /// <summary>
    /// A playlist's remembered sort is kept with the views' filters, under its own key.
    /// </summary>
    private ContentViewFilter? PlayListViewFilter(string playListId, bool create)
    {
        var filters = _userSettingsService.UserSettings.ContentViewFilters;
        // The filters dictionary belongs to the shared user settings, so lookups and inserts for
        // it happen under its own lock.
        lock (filters)
        {
            // The enum's name joined to the id, so each playlist gets a key apart from the views'
            // own filters.
            string key = ViewSourceType.PlayList + ":" + playListId;
            // With create false, a missing entry gives null and nothing is added.
            if (!filters.TryGetValue(key, out ContentViewFilter? filter) && create)
            {
                filters[key] = filter = new ContentViewFilter();
            }
            return filter;
        }
    }

    private PlayList? FindPlayList(string id) => Library?.PlayLists.FirstOrDefault(playList => playList.ID == id);

    public bool TryGetPlayListViewSort(PlayList playList, out FieldType field, out SortDirection direction)
    {
        ContentViewFilter? filter = PlayListViewFilter(playList.ID, false);
        // A field of 0 means no sort was stored, so the method answers true only for a stored,
        // nonzero field.
        field = filter?.SortField ?? 0;
        direction = filter?.SortDirection ?? SortDirection.Ascending;
        return field != 0;
    }

    /// <summary>
    /// Manual order: a static playlist with no remembered sort, so its rows follow TrackIDs as
    /// stored.
    /// </summary>
    public bool IsPlayListManualOrder(PlayList playList) => !playList.IsDynamic && !TryGetPlayListViewSort(playList, out _, out _);

    public void SetPlayListViewSort(string playListId, FieldType field, SortDirection direction)
    {
        // With create true the filter always exists, so the null-forgiving operator holds.
        ContentViewFilter filter = PlayListViewFilter(playListId, true)!;
        filter.SortField = field;
        filter.SortDirection = direction;
        SyncContentFilterPage(ViewSourceType.PlayList);
    }

    public void ClearPlayListViewSort(string playListId)
    {
        // Dropping the entry puts a static playlist back in manual order.
        _userSettingsService.UserSettings.ContentViewFilters.Remove(ViewSourceType.PlayList + ":" + playListId);
        SyncContentFilterPage(ViewSourceType.PlayList);
    }

    public PlayList CreatePlayList(string name, IEnumerable<Guid> trackIds)
    {
        // Ids that IsLibraryTrack rejects are dropped, and the name is trimmed.
        var playList = new PlayList { Name = name.Trim(), TrackIDs = trackIds.Where(IsLibraryTrack).ToList() };
        lock (_libraryGate)
        {
            Library!.PlayLists.Add(playList);
        }
        PlayListsChanged();
        return playList;
    }

    public bool RenamePlayList(string id, string name)
    {
        // An unknown id or a blank name changes nothing and answers false.
        if (FindPlayList(id) is not { } playList || string.IsNullOrWhiteSpace(name))
        {
            return false;
        }
        playList.Name = name.Trim();
        // The content area is only redrawn when the renamed playlist is the one shown.
        if (CurrentViewSource is PlayList shown && shown.ID == id)
        {
            _statusService.RefreshArea(Area.Content);
        }
        PlayListsChanged();
        return true;
    }

    /// <summary>
    /// A queue that plays the playlist plays on, but no longer follows it.
    /// </summary>
    public bool DeletePlayList(string id)
    {
        bool removed;
        lock (_libraryGate)
        {
            // With no library, the lifted comparison null > 0 is false, so nothing counts as
            // removed.
            removed = Library?.PlayLists.RemoveAll(playList => playList.ID == id) > 0;
        }
        if (!removed)
        {
            return false;
        }
        // Clearing the queue's ID keeps its tracks but stops FollowInQueue from matching it.
        if (PlayQueue.ID == id)
        {
            PlayQueue.ID = "";
        }
        if (CurrentViewSource is PlayList shown && shown.ID == id)
        {
            // The page shows the library at its own address, now and after a reload.
            CurrentViewSource = LibraryViewSource;
            RememberCurrentView();
            _statusService.RefreshArea(Area.Body);
        }
        // The deleted playlist's remembered sort is dropped with it.
        _userSettingsService.UserSettings.ContentViewFilters.Remove(ViewSourceType.PlayList + ":" + id);
        PlayListsChanged();
        return true;
    }

    public bool AddTracksToPlayList(string id, IEnumerable<Guid> trackIds)
    {
        // Dynamic and unknown playlists are refused.
        if (FindPlayList(id) is not { IsDynamic: false } playList)
        {
            return false;
        }
        // Ids already in the playlist are appended again, so a track can be listed twice; true
        // only when at least one id was added.
        List<Guid> added = trackIds.Where(IsLibraryTrack).ToList();
        playList.TrackIDs.AddRange(added);
        FollowInQueue(playList);
        PlayListsChanged();
        return added.Count > 0;
    }

    /// <summary>
    /// The rows of the shown playlist, as its table shows them.
    /// </summary>
    public bool RemovePlayListTracks(IList<int> indexes)
    {
        if (CurrentViewSource is not PlayList { IsDynamic: false } playList)
        {
            return false;
        }
        // Indexes count rows of the table as shown, so they are mapped through the same filtered
        // and sorted list.
        List<Track> shown = GetFilteredAndSortedTracks(playList);
        var ids = indexes.Where(index => index >= 0 && index < shown.Count).Select(index => shown[index].ID).ToHashSet();
        // Only with manual order, no search text and no column filters does row n stand for entry
        // n of TrackIDs.
        if (IsPlayListManualOrder(playList) && GetContentViewFilter(ViewSourceType.PlayList) is { Search.Length: 0, ColumnFilters.Count: 0 })
        {
            // In file order the rows are the entries themselves, so a twice-listed track loses only the chosen entry.
            foreach (int index in indexes.Where(index => index >= 0 && index < playList.TrackIDs.Count).Distinct().OrderDescending())
                playList.TrackIDs.RemoveAt(index);
        }
        else
        {
            // Otherwise every entry of each chosen track goes, duplicates included.
            playList.TrackIDs.RemoveAll(ids.Contains);
        }
        FollowInQueue(playList);
        PlayListsChanged();
        return ids.Count > 0;
    }

    public bool MovePlayListTracks(IList<int> indexes, int insertBefore)
    {
        if (CurrentViewSource is not PlayList playList || !IsPlayListManualOrder(playList))
        {
            return false;
        }
        // Out-of-range and repeated indexes are dropped; ascending order keeps the moved entries
        // in their playlist order.
        List<int> moved = indexes.Where(index => index >= 0 && index < playList.TrackIDs.Count).Distinct().Order().ToList();
        if (moved.Count == 0)
        {
            return false;
        }
        List<Guid> entries = moved.Select(index => playList.TrackIDs[index]).ToList();
        // The insert point is shifted back by the moved entries that stood before it. Example: 5
        // entries, moved [1,3], insertBefore 5 gives 5 − 2 = 3, the end of the 3 remaining
        // entries.
        int target = Math.Clamp(insertBefore, 0, playList.TrackIDs.Count) - moved.Count(index => index < insertBefore);
        // Removing from the highest index down keeps the lower indexes valid.
        foreach (int index in moved.OrderDescending())
            playList.TrackIDs.RemoveAt(index);
        playList.TrackIDs.InsertRange(target, entries);
        FollowInQueue(playList);
        PlayListsChanged();
        SaveNow();
        return true;
    }

    public PlayList SaveDynamicPlayList(string? id, string name, IReadOnlyList<ContentColumnFilter> rules, bool limitEnabled, int limitQuantity,
        PlayListLimitUnit limitUnit, PlayListPickMethod pickMethod)
    {
        // A null or unknown id creates a new dynamic playlist.
        PlayList? playList = id == null ? null : FindPlayList(id);
        if (playList == null)
        {
            playList = new PlayList();
            lock (_libraryGate)
            {
                Library!.PlayLists.Add(playList);
            }
        }
        playList.Name = name.Trim();
        playList.IsDynamic = true;
        // Inactive rules are not stored.
        playList.Rules = rules.Where(rule => rule.IsActive).ToList();
        playList.LimitEnabled = limitEnabled;
        playList.LimitQuantity = limitQuantity;
        playList.LimitUnit = limitUnit;
        playList.PickMethod = pickMethod;
        // Each save draws a new seed, so random pick order changes on save but stays the same
        // across recalculations.
        playList.RandomSeed = Random.Shared.Next(1, int.MaxValue);
        RecalculateDynamicPlayList(playList.ID);
        PlayListsChanged();
        return playList;
    }

    /// <summary>
    /// The library's tracks that pass every rule, in the pick method's order, up to the limit.
    /// </summary>
    public bool RecalculateDynamicPlayList(string id)
    {
        if (FindPlayList(id) is not { IsDynamic: true } playList)
        {
            return false;
        }
        // With no rules, All is true for every track, so the whole library qualifies.
        List<Track> tracks = (Library?.Tracks.ToList() ?? []).Where(track => (playList.Rules ?? []).All(rule => rule.Matches(track, 0))).ToList();
        var random = new Random(playList.RandomSeed);
        // For random pick, tracks are first put in path order, so a given seed gives each path the
        // same random key whatever order the library holds them in.
        tracks = playList.PickMethod switch
        {
            PlayListPickMethod.Rating => tracks.OrderByDescending(track => track.Rating).ToList(),
            PlayListPickMethod.NewInLibrary => tracks.OrderByDescending(track => track.AddedToLibraryDateTime).ToList(),
            PlayListPickMethod.OldInLibrary => tracks.OrderBy(track => track.AddedToLibraryDateTime).ToList(),
            PlayListPickMethod.NewFileDate => tracks.OrderByDescending(track => track.FileModificationDateTime).ToList(),
            PlayListPickMethod.OldFileDate => tracks.OrderBy(track => track.FileModificationDateTime).ToList(),
            _ => tracks.OrderBy(track => track.FullFilePath, StringComparer.Ordinal).OrderBy(_ => random.Next()).ToList(),
        };
        // A zero or negative quantity applies no limit, even when the limit is enabled.
        if (playList.LimitEnabled && playList.LimitQuantity > 0)
        {
            tracks = Limit(tracks, playList.LimitUnit, playList.LimitQuantity);
        }
        List<Guid> ids = tracks.Select(track => track.ID).ToList();
        // Unchanged content skips following the queue and redrawing, but still answers true.
        if (ids.SequenceEqual(playList.TrackIDs))
        {
            return true;
        }
        playList.TrackIDs = ids;
        FollowInQueue(playList);
        if (CurrentViewSource is PlayList shown && shown.ID == id)
        {
            _statusService.RefreshArea(Area.Content);
        }
        return true;
    }

    private void RecalculateDynamicPlayLists()
    {
        // The dynamic playlists are copied into a list before the loop, which recalculates each
        // one.
        foreach (PlayList playList in Library?.PlayLists.Where(playList => playList.IsDynamic).ToList() ?? [])
            RecalculateDynamicPlayList(playList.ID);
    }

    /// <summary>
    /// The first tracks that fit in the quantity of the unit.
    /// </summary>
    private static List<Track> Limit(List<Track> tracks, PlayListLimitUnit unit, int quantity)
    {
        // Other units keep tracks in the order given.
        if (unit == PlayListLimitUnit.Tracks)
            return tracks.Take(quantity).ToList();
        if (unit == PlayListLimitUnit.Albums)
        {
            // Albums are keyed by lowercased artist and album. The first N keys in pick order are
            // chosen, and every track of those albums is kept, even tracks placed later in the
            // list.
            var albums = tracks.Select(track => ArtistOf(track).ToLowerInvariant() + "\n" + track.Album.ToLowerInvariant()).Distinct().Take(quantity).ToHashSet();
            return tracks.Where(track => albums.Contains(ArtistOf(track).ToLowerInvariant() + "\n" + track.Album.ToLowerInvariant())).ToList();
        }

        // Time limits are in seconds and size limits in bytes. Any unit other than Minutes, Hours
        // or Megabytes is counted as gigabytes.
        double limit = unit switch
        {
            PlayListLimitUnit.Minutes => quantity * 60.0,
            PlayListLimitUnit.Hours => quantity * 3600.0,
            PlayListLimitUnit.Megabytes => quantity * 1024.0 * 1024,
            _ => quantity * 1024.0 * 1024 * 1024,
        };
        bool bySize = unit is PlayListLimitUnit.Megabytes or PlayListLimitUnit.Gigabytes;
        double used = 0;
        var kept = new List<Track>();
        foreach (Track track in tracks)
        {
            double size = bySize ? track.FileSize : track.LengthSeconds;
            // A track that does not fit is skipped, but later, smaller ones can still fit.
            // Example: limit 600 s, tracks of 400, 300 and 150 s keep 400 and 150 (550 s).
            if (used + size > limit)
                continue;
            used += size;
            kept.Add(track);
        }
        return kept;
    }

    /// <summary>
    /// Reads an M3U file: entries found in the library, or in its folders, are imported; the
    /// others are skipped.
    /// </summary>
    public PlayList ImportM3uPlayList(string filePath, out int imported, out int skipped)
    {
        // Relative entries are resolved against the M3U file's own folder.
        string folder = Path.GetDirectoryName(Path.GetFullPath(filePath))!;
        var ids = new List<Guid>();
        skipped = 0;
        // Blank lines and lines starting with # are skipped.
        foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith('#')))
        {
            // A file URI gives its local path. Anything else has backslashes turned into the
            // platform separator and is resolved against the folder; an absolute path stays as it
            // is.
            string path = Uri.TryCreate(line, UriKind.Absolute, out Uri? uri) && uri.IsFile ? uri.LocalPath : Path.GetFullPath(line.Replace('\\', Path.DirectorySeparatorChar), folder);
            Track? track = Library?.Tracks.FirstOrDefault(known => FolderPathComparer.Equals(known.FullFilePath, path));
            // A file missing from the library is added only if it exists and lies under one of the
            // library's source folders.
            if (track == null && File.Exists(path) && MediaFolderWatcher.FindSourceFolder(Library?.TracksSourceFolders ?? [], path) != null)
            {
                track = AddOrRefreshTrack(new FileInfo(path));
            }
            if (track == null)
                skipped++;
            else
                ids.Add(track.ID);
        }
        // Repeated entries each count as imported.
        imported = ids.Count;
        // The playlist takes the file name without its extension.
        return CreatePlayList(Path.GetFileNameWithoutExtension(filePath), ids);
    }

    public bool TryGetPlayListExportTracks(string id, out IReadOnlyList<Track> tracks, out int skipped)
    {
        tracks = [];
        skipped = 0;
        if (FindPlayList(id) is not { } playList)
        {
            return false;
        }
        var byId = (Library?.Tracks.ToList() ?? []).ToDictionary(track => track.ID);
        // Only tracks in the library whose files still exist are exported, in playlist order with
        // repeats kept.
        tracks = playList.TrackIDs.Where(byId.ContainsKey).Select(trackId => byId[trackId]).Where(track => File.Exists(track.FullFilePath)).ToList();
        // Unknown ids and missing files both count as skipped.
        skipped = playList.TrackIDs.Count - tracks.Count;
        return true;
    }

    /// <summary>
    /// A queue playing the playlist takes its new content, keeping the playing track.
    /// </summary>
    private void FollowInQueue(PlayList playList)
    {
        // Only a queue that follows this playlist and still holds tracks is updated.
        if (PlayQueue.ID != playList.ID || PlayQueue.Tracks.Count == 0)
        {
            return;
        }
        // The current track is taken before the queue's tracks are replaced.
        Track? current = CurrentPlayQueueTrack;
        // The queue takes the playlist as its view shows it, filtered and sorted.
        List<Track> tracks = GetFilteredAndSortedTracks(playList);
        lock (_playQueueGate)
        {
            PlayQueue.Tracks = tracks;
            CurrentPlayQueueIndex = current == null ? -1 : tracks.FindIndex(track => track.ID == current.ID);
            // If the playing track left the playlist, it is put at the front and stays current, so
            // playback does not jump.
            if (current != null && CurrentPlayQueueIndex < 0)
            {
                tracks.Insert(0, current);
                CurrentPlayQueueIndex = 0;
            }
        }
        // The shuffled order is rebuilt because the queue's tracks changed.
        ReShufflePlayQueue();
        SavePlayQueue();
    }

    private void PlayListsChanged()
    {
        Save();
        _statusService.RefreshArea(Area.Sources);
    }
}
