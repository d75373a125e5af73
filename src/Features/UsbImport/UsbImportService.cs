/*
 * Imports audio files from a source folder, or from a chosen list, into one of the library's track
 * folders. Each copy is named by the folder's save pattern, filled from the file's tags. Scan and
 * SourceError let a caller preview a source. Start checks the request under a lock, fills in the
 * library folder and pattern, and remembers the folder in the user settings before launching Run
 * on a background task. Only one import runs at a time: _running marks it and Run clears it at the
 * end, while Run and GetStatus share _status under _gate.
 */
using LorsaLio.LocalSound.Controllers;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UsbImport;

/// <summary>
/// Copies a folder's audio files, or chosen files, into a library folder at the paths its pattern
/// gives from their tags, one at a time in the background; files already there are left, and the
/// copies are added to the library.
/// </summary>
public class UsbImportService(ILibraryService libraryService, IStatusService statusService, IMultiLanguageService multiLanguageService,
    IUserSettingsService userSettingsService, ILogger<UsbImportService> logger) : IUsbImportService
{
    /// <summary>
    /// Guards _running, _stop, _task and _status, which Start, Stop, GetStatus and the background
    /// Run share.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// The request being imported; null when idle, set by Start and cleared at the end of Run.
    /// </summary>
    private UsbImportRequest? _running;
    /// <summary>
    /// Replaced with a fresh source on each Start, so a Stop aimed at an earlier run can't cancel
    /// the next one.
    /// </summary>
    private CancellationTokenSource _stop = new();
    /// <summary>
    /// Starts out completed, so StopAndWait returns at once when no import has run.
    /// </summary>
    private Task _task = Task.CompletedTask;
    /// <summary>
    /// The running or last import's progress and counts.
    /// </summary>
    private StatusViewModel_UsbImport _status = new();

    /// <summary>
    /// Groups the source's files by format, ordered by ordinal comparison; for example, a.mp3,
    /// b.mp3 and c.flac give FLAC: 1 then MP3: 2. A missing or unreadable folder gives an empty
    /// list.
    /// </summary>
    public UsbImportScan Scan(string sourcePath, TracksSourceFolder folder, bool recursive) => new()
    {
        Formats = SourceFiles(sourcePath, folder, recursive).GroupBy(FormatOf).OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => new UsbImportFormatCount { Format = group.Key, Files = group.Count() }).ToList(),
    };

    /// <summary>
    /// Returns the translated reason the source can't be imported, or null when it exists and holds
    /// at least one file of the folder's types.
    /// </summary>
    public string? SourceError(string sourcePath, TracksSourceFolder folder, bool recursive) =>
        !Directory.Exists(sourcePath) ? multiLanguageService.GetValue("usbImport/noFolder")
        : SourceFiles(sourcePath, folder, recursive).Count == 0 ? multiLanguageService.GetValue("usbImport/noFiles")
        : null;

    /// <summary>
    /// Without a library folder the remembered one is taken, else the first that can take files;
    /// without a pattern the folder's own.
    /// </summary>
    public void Start(UsbImportRequest request)
    {
        // The busy check and setting _running happen in one lock, so two concurrent calls can't
        // both start.
        lock (_gate)
        {
            if (_running != null)
                throw new UsbImportException(multiLanguageService.GetValue("usbImport/busy"));
            // Without a loaded library the list is empty, and the lookup below ends in the
            // noLibrary error.
            List<TracksSourceFolder> folders = libraryService.Library?.TracksSourceFolders.ToList() ?? [];
            string? wanted = string.IsNullOrEmpty(request.LibraryFolder) ? userSettingsService.UserSettings.UsbImportLibraryFolder : request.LibraryFolder;
            // Tries the named or remembered folder by normalized path. Only when no folder was
            // named does it fall back to the first folder for which FolderError, given no pattern,
            // returns no message.
            TracksSourceFolder folder = folders.FirstOrDefault(folder => SamePath(folder.AbsoluteFolderPath, wanted))
                ?? (string.IsNullOrEmpty(request.LibraryFolder) ? folders.FirstOrDefault(folder => CdRipService.FolderError(folder, null, multiLanguageService) == null) : null)
                ?? throw new UsbImportException(multiLanguageService.GetValue("usbImport/noLibrary"));
            string pattern = string.IsNullOrWhiteSpace(request.FilePathSavePattern) ? folder.FilePathSavePattern : request.FilePathSavePattern;
            // Checks the folder again with the pattern actually used, so an unusable request
            // pattern stops the import here.
            if (CdRipService.FolderError(folder, pattern, multiLanguageService) is { } error)
                throw new UsbImportException(error);
            // Chosen files that no longer exist are dropped without a message; otherwise the
            // source folder is listed with the library folder's extensions.
            List<FileInfo> files = request.Files != null
                ? request.Files.Select(file => new FileInfo(file)).Where(file => file.Exists).ToList()
                : SourceFiles(request.SourcePath, folder, request.Recursive);
            // For a folder source, SourceError names the reason (missing folder or no matching
            // files); for a file list, the noFiles message is used.
            if (files.Count == 0)
                throw new UsbImportException((request.Files == null ? SourceError(request.SourcePath, folder, request.Recursive) : null) ?? multiLanguageService.GetValue("usbImport/noFiles"));

            // Writes the resolved folder and pattern back into the request, which Run reads and
            // RunningRequest exposes.
            request.LibraryFolder = folder.AbsoluteFolderPath;
            request.FilePathSavePattern = pattern;
            // Remembered so the next request without a folder reuses this one.
            userSettingsService.UserSettings.UsbImportLibraryFolder = folder.AbsoluteFolderPath;
            userSettingsService.Save();
            // Set before the task starts, so IsRunning is already true when Start returns.
            _running = request;
            _stop = new CancellationTokenSource();
            // Each format entry starts at zero imported, skipped and failed. Run looks up every
            // file's format here, so the entries come from the same file list Run gets.
            _status = new StatusViewModel_UsbImport
            {
                ImportKey = request.ImportKey,
                Running = true,
                Text = multiLanguageService.GetValue("usbImport/progress", "0", files.Count.ToString()),
                Formats = files.GroupBy(FormatOf).OrderBy(group => group.Key, StringComparer.Ordinal)
                    .Select(group => new UsbImportFormatCount { Format = group.Key, Files = group.Count() }).ToList(),
            };
            // The token is taken inside the lock, so Run keeps this run's token even if a later
            // Start replaces _stop.
            CancellationToken stop = _stop.Token;
            _task = Task.Run(() => Run(request, files, stop));
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            // Cancel only sets the token. Run checks it before each file, so a file already being
            // copied still finishes.
            _stop.Cancel();
        }
    }

    public void StopAndWait(TimeSpan timeout)
    {
        Stop();
        // Returns after the timeout even if the run goes on; the result of WaitAny is ignored.
        Task.WaitAny([_task], timeout);
    }

    public StatusViewModel_UsbImport GetStatus()
    {
        lock (_gate)
        {
            // Returns a deep copy made under the lock, so the caller never sees counts that Run is
            // changing. Total is summed from the same snapshot.
            return new StatusViewModel_UsbImport
            {
                ImportKey = _status.ImportKey,
                Running = _status.Running,
                Percent = _status.Percent,
                Text = _status.Text,
                Formats = _status.Formats.Select(format => new UsbImportFormatCount
                {
                    Format = format.Format, Files = format.Files, Imported = format.Imported, Skipped = format.Skipped, Failed = format.Failed,
                }).ToList(),
                Total = UsbImportFormatCount.Sum(_status.Formats),
            };
        }
    }

    /// <summary>
    /// True from Start until Run's finally block clears _running.
    /// </summary>
    public bool IsRunning => _running != null;

    public UsbImportRequest? RunningRequest => _running;

    /// <summary>
    /// Copies file by file, stopping between files when asked.
    /// </summary>
    private void Run(UsbImportRequest request, List<FileInfo> files, CancellationToken stop)
    {
        // Each run gets its own progress id in the status service, removed in finally.
        var progress = Guid.NewGuid();
        statusService.AddProgress(progress, _status.Text, 0, "/usbimport/stop");
        try
        {
            // The stop token is checked only between files.
            for (int index = 0; index < files.Count && !stop.IsCancellationRequested; index++)
            {
                FileInfo file = files[index];
                Action<UsbImportFormatCount> counted;
                try
                {
                    string target = TargetPath(request.LibraryFolder, request.FilePathSavePattern, file);
                    // An existing target is skipped unless overwriting was asked for. It is also
                    // skipped when the target is the source file itself, so copying a file onto
                    // itself is never tried.
                    if (File.Exists(target) && (!request.OverwriteExisting || LibraryService.FolderPathComparer.Equals(target, file.FullName)))
                    {
                        counted = format => format.Skipped++;
                    }
                    else
                    {
                        // Creates any folders the pattern's path needs.
                        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                        File.Copy(file.FullName, target, true);
                        // The copy, not the source, is added to the library.
                        libraryService.AddOrRefreshTrack(new FileInfo(target), false);
                        counted = format => format.Imported++;
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    logger.LogWarning(ex, "Couldn't import {File}", file.FullName);
                    counted = format => format.Failed++;
                }

                lock (_gate)
                {
                    // The file's format entry was made in Start from this same list, and _status
                    // isn't replaced while _running is set, so First always finds it.
                    counted(_status.Formats.First(format => format.Format == FormatOf(file)));
                    // Integer percent: the 3rd of 7 files gives 3 * 100 / 7 = 42, and 100 is
                    // reached only on the last file.
                    _status.Percent = (index + 1) * 100 / files.Count;
                    _status.Text = multiLanguageService.GetValue("usbImport/progress", (index + 1).ToString(), files.Count.ToString());
                }
                statusService.UpdateProgress(progress, _status.Percent, _status.Text);
            }
        }
        catch (Exception ex)
        {
            // Any other error ends the import, and finally still reports what was counted so far.
            logger.LogError(ex, "The import stopped");
        }
        finally
        {
            UsbImportFormatCount total;
            // _running is cleared in the same lock that marks the status done, so a new Start is
            // accepted as soon as GetStatus shows the run stopped.
            lock (_gate)
            {
                _status.Running = false;
                total = UsbImportFormatCount.Sum(_status.Formats);
                _running = null;
            }
            statusService.RemoveProgress(progress);
            // Warning when any file failed or a stop was asked for; success otherwise, even when
            // every file was skipped.
            statusService.AddMessage(total.Failed > 0 || stop.IsCancellationRequested ? MessageType.Warning : MessageType.Success,
                multiLanguageService.GetValue("usbImport/done", total.Imported.ToString(), total.Skipped.ToString(), total.Failed.ToString()));
            // The content area is refreshed only when at least one file was copied.
            if (total.Imported > 0)
                statusService.RefreshArea(Area.Content);
        }
    }

    /// <summary>
    /// The file's path in the library folder: the pattern filled with its tags, and its own extension.
    /// </summary>
    private string TargetPath(string libraryFolder, string pattern, FileInfo file) =>
        UsbExport.UsbExportService.TargetPath(libraryFolder, pattern, Track.FromFile(file, null), file.Extension.ToLowerInvariant(), null, false, multiLanguageService);

    /// <summary>
    /// The source's files of the types the library folder takes in (the usual audio types when
    /// none is given), and those of its subfolders when recursive.
    /// </summary>
    private static List<FileInfo> SourceFiles(string? sourcePath, TracksSourceFolder? folder, bool recursive)
    {
        // A folder with no extension list of its own, or no folder, uses
        // LibraryController.DefaultExtensions.
        string extensions = folder?.IncludeExtensionWildCardList is { Length: > 0 } own ? own : LibraryController.DefaultExtensions;
        try
        {
            // Hidden and system files are left out, and ordering by full path with ordinal
            // comparison sets the copy order.
            return new DirectoryInfo(sourcePath!).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = recursive, AttributesToSkip = FileAttributes.Hidden | FileAttributes.System })
                .Where(file => MediaFolderWatcher.MatchesExtension(file.Name, extensions)).OrderBy(file => file.FullName, StringComparer.Ordinal).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // A null, empty, missing or unreadable path gives no files instead of an exception.
            return [];
        }
    }

    /// <summary>
    /// Upper-case extension without the dot, e.g. song.Mp3 gives MP3; a file without an extension
    /// gives an empty format.
    /// </summary>
    private static string FormatOf(FileInfo file) => file.Extension.TrimStart('.').ToUpperInvariant();

    /// <summary>
    /// Paths that don't normalize never match.
    /// </summary>
    private static bool SamePath(string? left, string? right) =>
        LibraryService.TryNormalizeFolderPath(left, out string a) && LibraryService.TryNormalizeFolderPath(right, out string b) && LibraryService.FolderPathComparer.Equals(a, b);
}
