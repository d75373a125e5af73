using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Features.Radio;

namespace LorsaLio.LocalSound.Features.Library;

public class LibraryService : ILibraryService
{
    private readonly IUserSettingsService _userSettingsService;
    private int _computerDrivesChanged;
    private bool _readingShownOpticalDrive;
    private bool _reorganizing;

    public LibraryService(IUserSettingsService userSettingsService)
    {
        _userSettingsService = userSettingsService;
        LibraryViewSource = userSettingsService.UserSettings.LibraryViewSource ?? new LibraryViewSource();
        CurrentViewSource = LibraryViewSource;
    }

    /// <summary>
    /// Paths compare by case on Linux only, as MediaFolderWatcher.PathComparison does.
    /// </summary>
    public static StringComparer FolderPathComparer { get; } = OperatingSystem.IsLinux() ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;

    public static string DefaultFileName => "LocalSound.library.json";

    /// <summary>
    /// The full path of a folder without a trailing separator; false for a blank or malformed path.
    /// </summary>
    public static bool TryNormalizeFolderPath(string? path, out string normalized)
    {
        normalized = "";
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            string full = Path.GetFullPath(path.Trim());
            string root = Path.GetPathRoot(full) ?? "";
            normalized = full.Length > root.Length ? Path.TrimEndingDirectorySeparator(full) : full;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    public LibraryViewSource LibraryViewSource { get; set; }
    public PlayQueue PlayQueue { get; set; } = new();
    /// <summary>
    /// The view the content shows; the library view until another is chosen.
    /// </summary>
    public ViewSource? CurrentViewSource { get; set; }
    public ArtistsViewSource ArtistsViewSource => throw new NotImplementedException("[views]");
    public AlbumsViewSource AlbumsViewSource => throw new NotImplementedException("[views]");
    public GenresViewSource GenresViewSource => throw new NotImplementedException("[views]");
    public InternetRadioViewSource InternetRadioViewSource => throw new NotImplementedException("[radio]");
    public ComputerViewSource ComputerViewSource => throw new NotImplementedException("[computer]");
    public bool IsLibraryTrack(Guid id) => Library?.Tracks.Any(track => track.ID == id) == true;
    public bool IsLooseComputerTrack(Track track) => throw new NotImplementedException("[computer]");
    public bool TrySelectComputerFolder(string path) => throw new NotImplementedException("[computer]");
    public bool TrySelectOpticalDrive(string path) => throw new NotImplementedException("[computer]");
    public void ReadSelectedOpticalDrive() => throw new NotImplementedException("[computer]");
    public void BeginReadSelectedOpticalDrive() => throw new NotImplementedException("[computer]");
    public bool ComputerFolderExists(string path) => throw new NotImplementedException("[computer]");
    public bool ComputerFolderCanAddToLibrary(string path) => throw new NotImplementedException("[computer]");
    public bool ComputerFolderCanCopyToLibrary(string path) => throw new NotImplementedException("[computer]");
    public bool ComputerFolderHasAudioCd(string path) => throw new NotImplementedException("[computer]");
    public bool CanEjectComputerDrive(string path) => throw new NotImplementedException("[computer]");
    public bool TryEjectComputerDrive(string path) => throw new NotImplementedException("[computer]");
    public List<ComputerFolderEntry> ListComputerFolders(string path) => throw new NotImplementedException("[computer]");
    public void RefreshComputerDrives(bool rescanOptical) => throw new NotImplementedException("[computer]");
    public bool ConsumeComputerDrivesChanged() => Interlocked.Exchange(ref _computerDrivesChanged, 0) == 1;
    public bool IsReadingShownOpticalDrive() => _readingShownOpticalDrive;
    public Track? CurrentPlayQueueTrack => CurrentPlayQueueIndex >= 0 && CurrentPlayQueueIndex < PlayQueue.Tracks.Count ? PlayQueue.Tracks[CurrentPlayQueueIndex] : null;
    public int CurrentPlayQueueIndex { get; set; } = -1;
    public bool MovePrevious() => throw new NotImplementedException("[playback]");
    public bool MoveNext() => throw new NotImplementedException("[playback]");
    public List<Track> GetFilteredAndSortedTracks(ViewSource viewSource, int skip, int take, out int total) => throw new NotImplementedException("[views]");
    public List<Track> GetFilteredAndSortedTracks(ViewSource viewSource) => throw new NotImplementedException("[views]");
    public List<ArtistCard> GetArtistCards(ViewSource viewSource, int skip, int take, out int total, string? genre = null, bool unknownGenre = false) => throw new NotImplementedException("[views]");
    public ArtistCard? GetArtistCard(ViewSource viewSource, string name, bool unknownArtist) => throw new NotImplementedException("[views]");
    public List<AlbumCard> GetAlbumCards(ViewSource viewSource, int skip, int take, out int total) => throw new NotImplementedException("[views]");
    public List<AlbumCard> GetAlbumCards(ViewSource viewSource, string? artist, bool unknownArtist, int skip, int take, out int total) => throw new NotImplementedException("[views]");
    public AlbumCard? GetAlbumCard(string? artist, bool unknownArtist, string? album, bool unknownAlbum, bool anyArtist = false) => throw new NotImplementedException("[views]");
    public List<Track> GetOpenAlbumTracks() => throw new NotImplementedException("[views]");
    public List<GenreCard> GetGenreCards(ViewSource viewSource, int skip, int take, out int total) => throw new NotImplementedException("[views]");
    public GenreCard? GetGenreCard(ViewSource viewSource, string name, bool unknownGenre) => throw new NotImplementedException("[views]");
    public LibraryTrackFocus TrackFocus => throw new NotImplementedException("[views]");
    public void RememberCurrentView() => throw new NotImplementedException("[views]");
    public void OpenTrackFocus(bool byArtist, string? artist, bool unknownArtist, bool byGenre, string? genre, bool unknownGenre, bool byAlbum = false, string? album = null, bool unknownAlbum = false) => throw new NotImplementedException("[views]");
    public void ClearTrackFocus() => throw new NotImplementedException("[views]");
    public void ClearTrackFocus(FieldType field) => throw new NotImplementedException("[views]");
    public bool IsColumnFilterActive(ViewSource viewSource, FieldType fieldType) => throw new NotImplementedException("[views]");
    public ContentColumnFilter? GetDisplayedColumnFilter(ViewSource viewSource, FieldType fieldType) => throw new NotImplementedException("[views]");
    public ContentViewFilter GetContentViewFilter(ViewSourceType type) => throw new NotImplementedException("[views]");
    public void SetContentColumnFilter(ViewSourceType type, FieldType fieldType, ContentColumnFilter filter) => throw new NotImplementedException("[views]");
    public void SetContentSearch(ViewSourceType type, string search) => throw new NotImplementedException("[views]");
    public void SyncContentFilterPage(ViewSourceType type) => throw new NotImplementedException("[views]");
    public bool SetContentColumns(ViewSourceType type, IList<FieldType> columns) => throw new NotImplementedException("[views]");
    public bool MergeContentColumns(ViewSourceType type, IList<FieldType> selected) => throw new NotImplementedException("[views]");
    public List<Track> GetSortedTracks(List<Track> fromTrackList, FieldType sortFieldType, SortDirection sortDirection) => throw new NotImplementedException("[views]");
    public void CopyCurrentViewSourceToPlayQueue(Guid? firstTrackID = null, int? viewIndex = null) => throw new NotImplementedException("[playback]");
    public TrackSelection KeepSelection(IReadOnlyList<Guid> trackIDs, IReadOnlyList<int> indexes) => throw new NotImplementedException("[views]");
    public TrackSelection KeepAllTracksInView() => throw new NotImplementedException("[views]");
    public TrackSelection GetSelection(int number) => throw new NotImplementedException("[views]");
    public IReadOnlyList<Guid> SelectedTrackIDs(int? selection, string? ids) => throw new NotImplementedException("[views]");
    public List<int> SelectedIndexes(int? selection, string? indexes) => throw new NotImplementedException("[views]");
    public bool TryGetPlayListViewSort(PlayList playList, out FieldType field, out SortDirection direction) => throw new NotImplementedException("[playlists]");
    public bool IsPlayListManualOrder(PlayList playList) => throw new NotImplementedException("[playlists]");
    public void SetPlayListViewSort(string playListId, FieldType field, SortDirection direction) => throw new NotImplementedException("[playlists]");
    public void ClearPlayListViewSort(string playListId) => throw new NotImplementedException("[playlists]");
    public PlayList CreatePlayList(string name, IEnumerable<Guid> trackIds) => throw new NotImplementedException("[playlists]");
    public PlayList ImportM3uPlayList(string filePath, out int imported, out int skipped) => throw new NotImplementedException("[playlists]");
    public bool TryGetPlayListExportTracks(string id, out IReadOnlyList<Track> tracks, out int skipped) => throw new NotImplementedException("[playlists]");
    public PlayList SaveDynamicPlayList(string? id, string name, IReadOnlyList<ContentColumnFilter> rules, bool limitEnabled, int limitQuantity, PlayListLimitUnit limitUnit, PlayListPickMethod pickMethod) => throw new NotImplementedException("[playlists]");
    public bool RecalculateDynamicPlayList(string id) => throw new NotImplementedException("[playlists]");
    public bool RenamePlayList(string id, string name) => throw new NotImplementedException("[playlists]");
    public bool DeletePlayList(string id) => throw new NotImplementedException("[playlists]");
    public bool AddTracksToPlayList(string id, IEnumerable<Guid> trackIds) => throw new NotImplementedException("[playlists]");
    public bool RemovePlayListTracks(IList<int> indexes) => throw new NotImplementedException("[playlists]");
    public bool MovePlayListTracks(IList<int> indexes, int insertBefore) => throw new NotImplementedException("[playlists]");
    public void ReShufflePlayQueue() => throw new NotImplementedException("[playback]");
    public void SavePlayQueue() => throw new NotImplementedException("[playback]");
    public void RemoveFromPlayQueue(IEnumerable<Track> tracks) => throw new NotImplementedException("[playback]");
    public bool RemoveFromPlayQueue(IList<int> indexes) => throw new NotImplementedException("[playback]");
    public bool MovePlayQueueTracks(IList<int> indexes, int insertBefore) => throw new NotImplementedException("[playback]");
    public Library? Library { get; private set; }
    public bool HasLibrary => Library != null;
    public bool TakeStartupWelcome() => throw new NotImplementedException("[library]");
    public string? CurrentPath { get; private set; }
    public IReadOnlyList<string> RecentLibraryPaths => _userSettingsService.UserSettings.RecentLibraryPaths;
    public bool Open(string path) => throw new NotImplementedException("[library]");
    public void CreateNew(string path, IReadOnlyList<TracksSourceFolder> folders) => throw new NotImplementedException("[library]");
    public bool UpdateTracksSourceFolders(IReadOnlyList<TracksSourceFolder> folders) => throw new NotImplementedException("[library]");
    public void MoveLibraryFile(string path) => throw new NotImplementedException("[library]");
    public void Close() => throw new NotImplementedException("[library]");
    public void Load() => throw new NotImplementedException("[library]");
    public void FillMissingFolderCovers(Library library, CancellationToken cancellationToken) => throw new NotImplementedException("[edit]");
    public void Save() => throw new NotImplementedException("[library]");
    public void SaveNow() => throw new NotImplementedException("[library]");
    public bool RenameAndMoveTrackByFilePathSavePattern(Track track) => throw new NotImplementedException("[edit]");
    public Track AddOrRefreshTrack(FileInfo file) => throw new NotImplementedException("[library]");
    public List<Track> DeleteTracks(IEnumerable<Track> tracks, bool alsoFromDisk) => throw new NotImplementedException("[library]");
    public bool IsReorganizing => _reorganizing;
    public ReorganizePlan PlanReorganize(IEnumerable<string> selectedFolderPaths) => throw new NotImplementedException("[edit]");
    public bool QueueReorganize(IReadOnlyList<string> folderPaths) => throw new NotImplementedException("[edit]");
    public void CancelReorganize() => throw new NotImplementedException("[edit]");
    public void ReorganizeFiles(IReadOnlyList<string> folderPaths, CancellationToken stoppingToken) => throw new NotImplementedException("[edit]");
    public void RollbackInterruptedReorganize(string journalPath, CancellationToken stoppingToken) => throw new NotImplementedException("[edit]");
}
