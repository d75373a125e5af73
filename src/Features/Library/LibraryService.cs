/*
 * Keeps the open library in memory, reads it from one JSON file, and writes it back either after a
 * short delay or at once, through a temporary file that then replaces it. _libraryGate guards
 * changes to the track and playlist lists and the write itself. Opening, creating, moving or
 * closing a library also updates the current and recent paths in the settings and the folder
 * watcher, and queues a background sync. The constructor reopens the last library and then
 * restores the play queue.
 */
using System.Text.Json;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Features.Radio;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The open library and everything shown of it. The library is one JSON file; the tracks are read
/// from the files of its source folders.
/// </summary>
public partial class LibraryService : ILibraryService
{
    /// <summary>
    /// Each Save call restarts this delay, so calls less than a second apart lead to one write, a
    /// second after the last of them.
    /// </summary>
    private const int SaveDelayMilliseconds = 1000;
    private static readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = false };

    private readonly IUserSettingsService _userSettingsService;
    private readonly IStatusService _statusService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly MediaFolderWatcher _mediaFolderWatcher;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<LibraryService> _logger;
    /// <summary>
    /// Held while the library's lists change and while it is written.
    /// </summary>
    private readonly object _libraryGate = new();
    /// <summary>
    /// Created stopped; when it fires it recalculates the dynamic playlists and then writes the
    /// library.
    /// </summary>
    private readonly Timer _saveTimer;
    /// <summary>
    /// A 0 or 1 flag read and reset atomically by ConsumeComputerDrivesChanged.
    /// </summary>
    private int _computerDrivesChanged;
    private bool _readingShownOpticalDrive;
    /// <summary>
    /// Set by Load when there was no library to reopen; cleared by TakeStartupWelcome.
    /// </summary>
    private bool _startupWelcome;

    public LibraryService(IUserSettingsService userSettingsService, IStatusService statusService, IMultiLanguageService multiLanguageService,
        MediaFolderWatcher mediaFolderWatcher, IServiceProvider serviceProvider, ILogger<LibraryService> logger)
    {
        _userSettingsService = userSettingsService;
        _statusService = statusService;
        _multiLanguageService = multiLanguageService;
        _mediaFolderWatcher = mediaFolderWatcher;
        _serviceProvider = serviceProvider;
        _logger = logger;
        // A change to the library may change what the dynamic playlists hold.
        _saveTimer = new Timer(_ => { RecalculateDynamicPlayLists(); SaveNow(); }, null, Timeout.Infinite, Timeout.Infinite);
        // The library view comes from the settings, or a new one when none was kept; it is also
        // the first current view.
        LibraryViewSource = userSettingsService.UserSettings.LibraryViewSource ?? new LibraryViewSource();
        CurrentViewSource = LibraryViewSource;
        Load();
        RestorePlayQueue();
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
        // normalized is "" on every path that returns false.
        normalized = "";
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            string full = Path.GetFullPath(path.Trim());
            string root = Path.GetPathRoot(full) ?? "";
            // A root stays as it is, keeping its separator; a longer path loses its trailing one.
            // For example, "/music/" becomes "/music" while "/" stays "/".
            normalized = full.Length > root.Length ? Path.TrimEndingDirectorySeparator(full) : full;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    public LibraryViewSource LibraryViewSource { get; set; }
    /// <summary>
    /// The view the content shows; the library view until another is chosen.
    /// </summary>
    public ViewSource? CurrentViewSource { get; set; }
    public bool IsLibraryTrack(Guid id) => Library?.Tracks.Any(track => track.ID == id) == true;
    /// <summary>
    /// Exchange returns the old value and leaves 0, so one change is reported once.
    /// </summary>
    public bool ConsumeComputerDrivesChanged() => Interlocked.Exchange(ref _computerDrivesChanged, 0) == 1;
    public bool IsReadingShownOpticalDrive() => _readingShownOpticalDrive;
    public Library? Library { get; private set; }
    public List<Track> GetLibraryTracks()
    {
        lock (_libraryGate)
        {
            // A copy taken under the gate, so callers can enumerate it while the library's list
            // changes; empty when no library is open.
            return Library?.Tracks.ToList() ?? [];
        }
    }
    public bool HasLibrary => Library != null;
    public string? CurrentPath { get; private set; }
    public IReadOnlyList<string> RecentLibraryPaths => _userSettingsService.UserSettings.RecentLibraryPaths;

    #region Library

    /// <summary>
    /// True once, when the program started without a library to reopen.
    /// </summary>
    public bool TakeStartupWelcome()
    {
        bool welcome = _startupWelcome;
        _startupWelcome = false;
        return welcome;
    }

    /// <summary>
    /// Reopens the last library at start and syncs it as the settings say.
    /// </summary>
    public void Load()
    {
        QueueInterruptedReorganizeRollback();
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        string? path = settings.CurrentLibraryFilePath;
        // No path in the settings, a missing file or a file that won't open all lead to the
        // welcome and skip the startup sync.
        if (string.IsNullOrEmpty(path) || !File.Exists(path) || !OpenFile(path))
        {
            _startupWelcome = true;
            return;
        }

        if (settings.LibrarySyncModeAtStartup != LibrarySyncMode.None)
        {
            // The settings choose a full sync, a delta sync or none at all.
            QueueJob(settings.LibrarySyncModeAtStartup == LibrarySyncMode.Full ? BackgroundJobType.FullSyncLibrary : BackgroundJobType.DeltaSyncLibrary);
        }
    }

    public bool Open(string path)
    {
        // OpenFile fails before it closes anything, so on failure the library that was open stays
        // open.
        if (!File.Exists(path) || !OpenFile(path))
        {
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("library/openFailed", path));
            return false;
        }

        QueueJob(BackgroundJobType.DeltaSyncLibrary);
        _statusService.RefreshArea(Area.Body);
        return true;
    }

    public void CreateNew(string path, IReadOnlyList<TracksSourceFolder> folders)
    {
        // The current library is saved and closed first. The new one is saved at once so its file
        // exists before the full sync fills it.
        CloseLibrary();
        Library = new Library { TracksSourceFolders = folders.ToList() };
        CurrentPath = Path.GetFullPath(path);
        SaveNow();
        RememberCurrentPath();
        ApplyWatch();
        QueueJob(BackgroundJobType.FullSyncLibrary);
        _statusService.RefreshArea(Area.Body);
    }

    /// <summary>
    /// Takes the new folders, drops the tracks no folder holds any more and syncs the rest; false
    /// when nothing changed.
    /// </summary>
    public bool UpdateTracksSourceFolders(IReadOnlyList<TracksSourceFolder> folders)
    {
        if (Library is not { } library)
        {
            return false;
        }

        // Compares the two lists as JSON. The same folders in another order, or any changed
        // setting, count as a change.
        if (JsonSerializer.Serialize(library.TracksSourceFolders) == JsonSerializer.Serialize(folders))
        {
            return false;
        }

        List<Track> outside;
        lock (_libraryGate)
        {
            library.TracksSourceFolders = folders.ToList();
            // Tracks under none of the new folders are collected under the gate and removed from
            // the library afterwards; their files stay on disk.
            outside = library.Tracks.Where(track => MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, track.FullFilePath) == null).ToList();
        }
        DeleteTracks(outside, false);
        Save();
        ApplyWatch();
        QueueJob(BackgroundJobType.DeltaSyncLibrary);
        _statusService.RefreshArea(Area.Sources);
        return true;
    }

    public void MoveLibraryFile(string path)
    {
        if (CurrentPath is not { } oldPath)
        {
            return;
        }

        // The library is written to the new path before the old file is deleted; the old file is
        // kept when both paths are the same for FolderPathComparer.
        CurrentPath = Path.GetFullPath(path);
        SaveNow();
        if (!FolderPathComparer.Equals(oldPath, CurrentPath))
        {
            File.Delete(oldPath);
        }
        RememberCurrentPath();
    }

    public void Close()
    {
        CloseLibrary();
        _userSettingsService.UserSettings.CurrentLibraryFilePath = null;
        _userSettingsService.Save();
        ApplyWatch();
        _statusService.RefreshArea(Area.Body);
    }

    /// <summary>
    /// Saves a moment later, so a run of changes is written once.
    /// </summary>
    public void Save()
    {
        // Restarts the delay without writing; the timer's callback writes.
        _saveTimer.Change(SaveDelayMilliseconds, Timeout.Infinite);
    }

    public void SaveNow()
    {
        // Stops a pending delayed save first, so the same changes are not written again by the
        // timer.
        _saveTimer.Change(Timeout.Infinite, Timeout.Infinite);
        lock (_libraryGate)
        {
            if (Library == null || CurrentPath == null)
            {
                return;
            }

            string temporary = CurrentPath + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(CurrentPath)!);
            // The data is written beside the target and then moved over it, so the library file is
            // replaced in one step.
            File.WriteAllText(temporary, JsonSerializer.Serialize(Library, _jsonOptions));
            File.Move(temporary, CurrentPath, true);
        }
    }

    /// <summary>
    /// Reads the file's tags into its library track, adding the track when the library has none for it.
    /// </summary>
    public Track AddOrRefreshTrack(FileInfo file, bool organize = true)
    {
        // Throws when no library is open.
        Library library = Library ?? throw new InvalidOperationException("No library is open.");
        // The cover file name comes from the source folder that holds the file; it is null when no
        // folder does.
        string? coverFileName = MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, file.FullName)?.AlbumCoverFileName;
        Track? track;
        lock (_libraryGate)
        {
            // Finds the track by path, comparing case on Linux only.
            track = library.Tracks.FirstOrDefault(known => FolderPathComparer.Equals(known.FullFilePath, file.FullName));
        }

        if (track != null)
        {
            track.ReadFile(coverFileName);
            _statusService.RefreshTrack(track);
        }
        else
        {
            // A new track is added to the library, optionally organized, and queued for a cover
            // fetch; a known track is only read again.
            track = Track.FromFile(file, coverFileName);
            lock (_libraryGate)
            {
                library.Tracks.Add(track);
            }
            if (organize)
            {
                OrganizeNewTrack(track);
            }
            QueueCoverFetch(track);
        }
        Save();
        return track;
    }

    public List<Track> DeleteTracks(IEnumerable<Track> tracks, bool alsoFromDisk)
    {
        // Tracks are matched by ID and removed from the library and from every playlist, all under
        // the gate.
        var ids = tracks.Select(track => track.ID).ToHashSet();
        List<Track> removed;
        lock (_libraryGate)
        {
            removed = Library?.Tracks.Where(track => ids.Contains(track.ID)).ToList() ?? [];
            Library?.Tracks.RemoveAll(track => ids.Contains(track.ID));
            foreach (PlayList playList in Library?.PlayLists ?? [])
            {
                playList.TrackIDs.RemoveAll(ids.Contains);
            }
        }

        foreach (Track track in removed)
        {
            if (alsoFromDisk && File.Exists(track.FullFilePath))
            {
                // Files are deleted only when asked and only if they exist, through
                // MusicFileWrites.Shared.
                MusicFileWrites.Shared.Run(() => File.Delete(track.FullFilePath));
            }
            _statusService.RemoveTrack(track);
        }
        // The queue is trimmed and a save is scheduled only when something was removed.
        if (removed.Count > 0)
        {
            RemoveFromPlayQueue(removed);
            Save();
        }
        // The rows leave the shown table in place; the status line counts the table as it now is.
        if (CurrentViewSource is { Type: not (ViewSourceType.Genres or ViewSourceType.Artists or ViewSourceType.Albums) } shown)
        {
            _statusService.LastViewTrackCount = GetFilteredAndSortedTracks(shown).Count;
        }
        return removed;
    }

    private bool OpenFile(string path)
    {
        Library? library;
        try
        {
            // The file is read and checked before the current library is touched, so a failure
            // leaves it open.
            library = JsonSerializer.Deserialize<Library>(File.ReadAllText(path), _jsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Can't open the library {Path}", path);
            return false;
        }
        if (library == null)
        {
            return false;
        }

        foreach (PlayList playList in library.PlayLists)
        {
            // Every playlist adopts its legacy tracks before the library becomes the open one.
            playList.AdoptLegacyTracks();
        }
        CloseLibrary();
        Library = library;
        CurrentPath = Path.GetFullPath(path);
        RememberCurrentPath();
        ApplyWatch();
        return true;
    }

    private void CloseLibrary()
    {
        // Saves only when a library is open; SaveNow also does nothing without a path.
        if (Library != null)
        {
            SaveNow();
        }
        lock (_libraryGate)
        {
            Library = null;
            CurrentPath = null;
        }
    }

    /// <summary>
    /// The open library becomes the one to reopen and heads the recent ones.
    /// </summary>
    private void RememberCurrentPath()
    {
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        settings.CurrentLibraryFilePath = CurrentPath;
        // Any earlier entry of the same path is removed, the path goes first, and the list is
        // trimmed in the settings.
        settings.RecentLibraryPaths.RemoveAll(recent => FolderPathComparer.Equals(recent, CurrentPath));
        settings.RecentLibraryPaths.Insert(0, CurrentPath!);
        settings.TrimRecentLibraries();
        _userSettingsService.Save();
    }

    /// <summary>
    /// Watches the open library's folders, as far as the settings allow.
    /// </summary>
    private void ApplyWatch()
    {
        _mediaFolderWatcher.Apply(Library, _userSettingsService.UserSettings.WatchMediaFolders);
    }

    private void QueueJob(BackgroundJobType type)
    {
        // The jobs service is resolved from the service provider on each call.
        _serviceProvider.GetRequiredService<BackgroundJobsService>().AddJob(new BackgroundJob(type));
    }

    #endregion
}
