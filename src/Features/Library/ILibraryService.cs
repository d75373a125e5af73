using LorsaLio.LocalSound.Features.Radio;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The library, its views, playlists, play queue, Computer section and reorganize, all behind one
/// service.
/// </summary>
public interface ILibraryService
{
    // Active views
    LibraryViewSource LibraryViewSource { get; set; }
    PlayQueue PlayQueue { get; set; }
    ViewSource? CurrentViewSource { get; set; } //active view source
    ArtistsViewSource ArtistsViewSource { get; }
    AlbumsViewSource AlbumsViewSource { get; }
    GenresViewSource GenresViewSource { get; }
    InternetRadioViewSource InternetRadioViewSource { get; }
    ComputerViewSource ComputerViewSource { get; }

    // Look up a library track's id in TrackPaths — false for files opened from disk
    bool IsLibraryTrack(Guid id);

    // A computer track that is a loose file on disk, not a track-source one.
    bool IsLooseComputerTrack(Track track);

    // Transient Computer section navigation; does not reset the remembered main-library view.
    bool TrySelectComputerFolder(string path);

    // Selects a listed optical drive without starting its read.
    bool TrySelectOpticalDrive(string path);

    // Reads the selected optical drive completely before opening its CD columns.
    void ReadSelectedOpticalDrive();

    // Starts the selected optical drive read without blocking the cooperative scheduler.
    void BeginReadSelectedOpticalDrive();

    // Whether a Computer path names a real folder right now — false when it was deleted or unplugged since the routes that remembered it.
    bool ComputerFolderExists(string path);
    // Whether the path is a folder the user can add to the library — a music folder, or any folder under one, excluded ones included.
    bool ComputerFolderCanAddToLibrary(string path);
    // Whether the path is a folder the user can copy into the library — any real folder qualifies; the selected destination decides afterwards.
    bool ComputerFolderCanCopyToLibrary(string path);
    // Whether the folder holds an audio CD, decided by the disc's own file system the way the window shows it — false for a missing or unreachable drive.
    bool ComputerFolderHasAudioCd(string path);
    /// <summary>
    /// Only asks and ejects nothing; TryEjectComputerDrive below makes the attempt.
    /// </summary>
    bool CanEjectComputerDrive(string path);
    // Nothing on disk changed; false — ejecting during a playback or rip, or an unreachable drive.
    bool TryEjectComputerDrive(string path);
    // The folders and media drives in a path's folder — the rail's chevron submenu.
    List<ComputerFolderEntry> ListComputerFolders(string path);
    // The mounted removable drives with what they call themselves and their space.
    List<RemovableDeviceInfo> RemovableDevices();
    // Rebuilds the Computer rail's drive list; only a real CD read spins the tray up.
    void RefreshComputerDrives(bool rescanOptical);
    // Whether the drive list changed since it was last asked — feeds the polled Computer state.
    bool ConsumeComputerDrivesChanged();
    // Whether the open Computer section was opened on this drive.
    bool IsReadingShownOpticalDrive();

    Track? CurrentPlayQueueTrack { get; }
    int CurrentPlayQueueIndex { get; set; }

    // Shuffle-order navigation; false at a queue end.
    bool MovePrevious();
    bool MoveNext();

    // Returns all hydrated tracks of the current list after applying active filters and sorting
    List<Track> GetFilteredAndSortedTracks(ViewSource viewSource, int skip, int take, out int total);
    /// <summary>
    /// The overload without paging returns the whole filtered, sorted list and no total.
    /// </summary>
    List<Track> GetFilteredAndSortedTracks(ViewSource viewSource);

    // Returns the Artists/Albums/Genres cards of the given view source, filtered by its text search
    // (tracks among cards) and sorted by its sort field, widest or union-oldest first where a date sort asks.
    // genre and unknownGenre narrow the cards to one genre's artists; unknownArtist selects the Unknown artist.
    // take and total are only used in progressive mode (when no active filter).
    List<ArtistCard> GetArtistCards(ViewSource viewSource, int skip, int take, out int total,
        string? genre = null, bool unknownGenre = false);
    ArtistCard? GetArtistCard(ViewSource viewSource, string name, bool unknownArtist);
    // Albums carry their covers; the second narrows them to the artist's own.
    List<AlbumCard> GetAlbumCards(ViewSource viewSource, int skip, int take, out int total);
    /// <summary>
    /// unknownArtist selects the Unknown artist in place of a name, as for the artist cards.
    /// </summary>
    List<AlbumCard> GetAlbumCards(ViewSource viewSource, string? artist, bool unknownArtist, int skip, int take, out int total);
    AlbumCard? GetAlbumCard(string? artist, bool unknownArtist, string? album, bool unknownAlbum, bool anyArtist = false);
    // The open track page's album, in the order the album view narrowed to it.
    List<Track> GetOpenAlbumTracks();
    /// <summary>
    /// Uses the same skip, take and total paging as the album cards.
    /// </summary>
    List<GenreCard> GetGenreCards(ViewSource viewSource, int skip, int take, out int total);
    /// <summary>
    /// unknownGenre picks the Unknown genre card in place of name.
    /// </summary>
    GenreCard? GetGenreCard(ViewSource viewSource, string name, bool unknownGenre);

    LibraryTrackFocus TrackFocus { get; }
    // Stores the direct view as the library state it was clicked from, by the just-refreshed current view source.
    void RememberCurrentView();
    void OpenTrackFocus(bool byArtist, string? artist, bool unknownArtist, bool byGenre, string? genre, bool unknownGenre,
        bool byAlbum = false, string? album = null, bool unknownAlbum = false);
    /// <summary>
    /// Clears the whole focus; the overload below clears one column.
    /// </summary>
    void ClearTrackFocus();
    // Drops the one column of a derived scope — Return on a cell clears just its column, for a field the focus did not set it comes back unchanged.
    void ClearTrackFocus(FieldType field);
    // Per active view.
    bool IsColumnFilterActive(ViewSource viewSource, FieldType fieldType);
    // Null unless the filter is a selection list, which cell Ctrl+L checks include.
    ContentColumnFilter? GetDisplayedColumnFilter(ViewSource viewSource, FieldType fieldType);
    // The Content views' filters, stored per view type and kept across the views.
    ContentViewFilter GetContentViewFilter(ViewSourceType type);
    void SetContentColumnFilter(ViewSourceType type, FieldType fieldType, ContentColumnFilter filter); // inactive clears it
    void SetContentSearch(ViewSourceType type, string search);
    void SyncContentFilterPage(ViewSourceType type);
    // True when the columns actually changed, and kept them; columns must be an ordered list of visible columns.
    bool SetContentColumns(ViewSourceType type, IList<FieldType> columns);
    // Shift+L; ignores columns that are not visible columns, and sorts the result in the table's order.
    bool MergeContentColumns(ViewSourceType type, IList<FieldType> selected);

    // Sorted version of a track list, used by Track Page's per-album sort.
    List<Track> GetSortedTracks(List<Track> fromTrackList, FieldType sortFieldType, SortDirection sortDirection);
    void CopyCurrentViewSourceToPlayQueue(Guid? firstTrackID = null, int? viewIndex = null);

    // Indices and ids are viewport-relative; selected rows are kept (ctrl+click)
    TrackSelection KeepSelection(IReadOnlyList<Guid> trackIDs, IReadOnlyList<int> indexes);
    // Keeps every track in the view and moves the playback cursor to the first one.
    TrackSelection KeepAllTracksInView();
    // Previous locate-by-id lookups
    TrackSelection GetSelection(int number);

    // With no selection, the onscreen range: the same viewport the track lists show.
    // A selection sends its own ids back — ctrl+click rows the list loaded since would miss a fresher lookup.
    // ids is a hyphenless hex concatenation; each item is verified to be that id's hyphenless hex.
    IReadOnlyList<Guid> SelectedTrackIDs(int? selection, string? ids);
    /// <summary>
    /// The index counterpart of SelectedTrackIDs, taking the same selection number.
    /// </summary>
    List<int> SelectedIndexes(int? selection, string? indexes);

    // The view sort a playlist remembers, or where nothing changed the file order.
    bool TryGetPlayListViewSort(PlayList playList, out FieldType field, out SortDirection direction);
    /// <summary>
    /// True when the playlist keeps its file order rather than a remembered view sort.
    /// </summary>
    bool IsPlayListManualOrder(PlayList playList);
    void SetPlayListViewSort(string playListId, FieldType field, SortDirection direction);
    /// <summary>
    /// Drops the remembered sort, after which TryGetPlayListViewSort reports none.
    /// </summary>
    void ClearPlayListViewSort(string playListId);
    PlayList CreatePlayList(string name, IEnumerable<Guid> trackIds);
    /// <summary>
    /// imported and skipped count the M3U entries taken and left out.
    /// </summary>
    PlayList ImportM3uPlayList(string filePath, out int imported, out int skipped);
    // The playlist's tracks in playlist order, and how many plus the missing ones left out; false when missing from the library.
    bool TryGetPlayListExportTracks(string id, out IReadOnlyList<Track> tracks, out int skipped);
    // An id saves the playlist in place as a dynamic one otherwise; the result is the saved playlist.
    PlayList SaveDynamicPlayList(string? id, string name, IReadOnlyList<ContentColumnFilter> rules, bool limitEnabled, int limitQuantity,
        PlayListLimitUnit limitUnit, PlayListPickMethod pickMethod);
    // Rebuild a dynamic playlist's track ids from the live library; false when not one.
    bool RecalculateDynamicPlayList(string id);
    bool RenamePlayList(string id, string name);
    bool DeletePlayList(string id); // Also clears the playing queue if it was playing this playlist
    bool AddTracksToPlayList(string id, IEnumerable<Guid> trackIds);
    // The selected rows by playlist order; the queue follows when it plays the playlist.
    bool RemovePlayListTracks(IList<int> indexes);
    // Moves it and persists within this request.
    bool MovePlayListTracks(IList<int> indexes, int insertBefore);
    void ReShufflePlayQueue();
    // Persists it; for saves without a queue change below the length rule.
    void SavePlayQueue();
    // Asks the page to redraw the rows of a shown play queue.
    void RefreshPlayQueueView();
    /// <summary>
    /// The Track overload; the index overload below reports whether anything was removed.
    /// </summary>
    void RemoveFromPlayQueue(IEnumerable<Track> tracks);
    // Ignores negatives and duplicates and never empties the queue; the removed rows, in queue order, or none.
    bool RemoveFromPlayQueue(IList<int> indexes);
    // Follows the cursor, which counts unplayable rows, and persists; false when nothing moves.
    bool MovePlayQueueTracks(IList<int> indexes, int insertBefore);

    /// <summary>
    /// Nullable: read it after checking HasLibrary, or through ?.
    /// </summary>
    Library? Library { get; }
    // The library's tracks as they are now, copied under the lock a sync adds them under; none without a library.
    List<Track> GetLibraryTracks();
    bool HasLibrary { get; }
    bool TakeStartupWelcome();
    string? CurrentPath { get; }
    IReadOnlyList<string> RecentLibraryPaths { get; }
    bool Open(string path);
    /// <summary>
    /// folders are the track source folders the new library starts with.
    /// </summary>
    void CreateNew(string path, IReadOnlyList<TracksSourceFolder> folders);
    bool UpdateTracksSourceFolders(IReadOnlyList<TracksSourceFolder> folders);
    void MoveLibraryFile(string path);
    void Close();
    void Load();
    // Only ever assigns a cover its album folder's reorganize pattern agrees corresponds to the album, writes nothing when the folder
    // cannot be reaffirmed, deletes an emptied search folder the same way, and covers just the tracks already in the library.
    void FillMissingFolderCovers(Library library, CancellationToken cancellationToken);
    // The found cover as the track's folder's cover file; without replace only into an album folder without one. Null when not written.
    CoverWriteResult? WriteFolderCover(Track track, byte[] image, bool replace);
    void Save();
    void SaveNow();
    // Moves the track's file to its natural disk place by the source folder pattern, writing the new
    // path into the track (persisted).
    bool RenameAndMoveTrackByFilePathSavePattern(Track track);
    // Adds the scanner's read of the file, or refreshes it when already present; never reorders the list.
    // A new track is moved by its folder's pattern (when the folder asks for that) unless organize is false.
    Track AddOrRefreshTrack(FileInfo file, bool organize = true);
    // Removes the tracks from the library and every list, recording their source file paths; alsoFromDisk also deletes the files. Returns the tracks that were removed.
    List<Track> DeleteTracks(IEnumerable<Track> tracks, bool alsoFromDisk);

    // Reorganize, driven from the native Files workspace's Reorganize tool.
    bool IsReorganizing { get; }
    /// <summary>
    /// Only returns a plan; the moves themselves go through QueueReorganize.
    /// </summary>
    ReorganizePlan PlanReorganize(IEnumerable<string> selectedFolderPaths);
    bool QueueReorganize(IReadOnlyList<string> folderPaths);
    void CancelReorganize();
    // Services only; the UI goes through QueueReorganize.
    void ReorganizeFiles(IReadOnlyList<string> folderPaths, CancellationToken stoppingToken);
    /// <summary>
    /// journalPath names a reorganize journal whose entries are the kinds in
    /// ReorganizeJournalEntryType.
    /// </summary>
    void RollbackInterruptedReorganize(string journalPath, CancellationToken stoppingToken);
}
